/*
 * Exercises the classification, promotion, extra-field, transport, IMEI and CSV export classes of
 * the AlraLix library against live MySQL schemas reached through the shared BaseDati fixture. Each
 * test seeds rows with raw SQL through BaseDati.Esegui and calls one library object built from
 * BaseDati.ip and the fixture's shop list. It then reads the outcome back with BaseDati.Valore or
 * Leggi, usually in every schema of BaseDati.schemi, so that replication to the shops is checked
 * together with the central write. The culture is switched to Italian for each test and put back
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;

/// <summary>Classification master data, promotion product rows, extra line fields, transport data, IMEI lists.</summary>
[Collection("db")]
public class A_AnagraficheTests : IDisposable
{
    /// <summary>
    /// Shared database fixture that xUnit injects for the "db" collection; it supplies the shop
    /// list (negozi) and the negozio1 and negozio2 descriptors whose ip and nomedb open shop
    /// connections.
    /// </summary>
    readonly BaseDati fx;
    /// <summary>
    /// The field initializer runs before the constructor body, so this holds the culture that was
    /// in force before the switch to it-IT.
    /// </summary>
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    // the shops run the library under the Italian culture (dates dd/MM/yyyy, decimal comma)
    public A_AnagraficheTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    /// <summary>
    /// xUnit builds a new instance for each test and calls this after it, so no test leaves the
    /// thread under the Italian culture.
    /// </summary>
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    /// <summary>
    /// Each classification test works through a fresh object bound to the central address, with the
    /// fixture's shop list passed for both list parameters.
    /// </summary>
    cls_gruppo_sottogruppo_marche Classi() { return new cls_gruppo_sottogruppo_marche(BaseDati.ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Gruppo_e_sottogruppo_creati_con_lo_stesso_id_nei_negozi()
    {
        cls_gruppo_sottogruppo_marche c = Classi();
        // insertGruppo returns the new group id, and the subgroup is attached by passing that id
        // as text.
        int idg = c.insertGruppo("A TELEFONIA", true);
        int ids = c.insertSottoGruppo("A SMARTPHONE", idg.ToString(), false);

        // The same id must identify the group in every schema, and the subgroup row in each schema
        // must point at it through id_famiglia.
        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal("A TELEFONIA", BaseDati.Valore(s, "select famiglia from famiglia where id=" + idg));
            Assert.Equal(idg, Convert.ToInt32(BaseDati.Valore(s, "select id_famiglia from categorie where id=" + ids)));
        }
        string id = "";
        // gruppoEsistente matches by name and writes the found id into the ref argument as text,
        // which must equal the id returned at creation.
        Assert.True(c.gruppoEsistente("A TELEFONIA", ref id));
        Assert.Equal(idg.ToString(), id);
        DataTable sg = c.sottoGruppi(idg.ToString());
        // sottoGruppi returns a table with a Categoria column, and DataTable.Select narrows it to
        // the one subgroup created here.
        Assert.Single(sg.Select("Categoria='A SMARTPHONE'"));
    }

    [Fact]
    public void Gruppo_cancellato_svuota_la_classificazione_degli_articoli()
    {
        cls_gruppo_sottogruppo_marche c = Classi();
        int idg = c.insertGruppo("A DA TOGLIERE", false);
        // An article that refers to the group both by name and by id is seeded in each schema, so
        // the delete has classification data to clear.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into articolo(codice,famiglia,categoria,idgruppo,idsottogruppo) values ('A-CLS1','A DA TOGLIERE','X'," + idg + ",5)");
        Assert.True(c.deleteGruppo(idg.ToString()) > 0);
        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from famiglia where id=" + idg)));
            // concat gives "00" when both text columns are empty and both ids are zero, and
            // Replace strips that pair. The expected empty string therefore means names and ids
            // were all reset; a kept subgroup id 5 would leave "05" and fail.
            Assert.Equal("", BaseDati.Valore(s, "select concat(famiglia,categoria,idgruppo,idsottogruppo) from articolo where codice='A-CLS1'").ToString().Replace("00", ""));
        }
    }

    [Fact]
    public void Marca_creata_rinominata_e_cancellata()
    {
        cls_gruppo_sottogruppo_marche c = Classi();
        c.insertMarca("A MARCA");
        Assert.True(c.marcaEsistente("A MARCA"));
        // updateMarca takes the new name first and the old one second, and returns 1 for the
        // single renamed brand. The negozio2 count confirms the rename reached a shop.
        Assert.Equal(1, c.updateMarca("A MARCA 2", "A MARCA"));
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("negozio2", "select count(*) from marche where marca='A MARCA 2'")));
        // The LIKE prefix in the check covers both the old and the new name, so neither may
        // survive in any schema.
        Assert.Equal(1, c.deleteMarca("A MARCA 2"));
        foreach (string s in BaseDati.schemi)
            Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from marche where marca like 'A MARCA%'")));
    }

    [Fact]
    public void Articoli_di_un_insieme_sostituiti_e_letti()
    {
        cls_gruppo_sottogruppo_marche c = Classi();
        c.insertInsieme("A OFFERTE");
        // insertInsieme's result is not used; the set id is read back from the central schema and
        // passed as text to the calls that follow.
        string id = BaseDati.Valore("npuntocassa", "select id from insiemi where titolo='A OFFERTE'").ToString();
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,descrizione) values ('A-INS1','UNO'),('A-INS2','DUE')");
        articolo a1 = new articolo(); a1.codice = "A-INS1";
        articolo a2 = new articolo(); a2.codice = "A-INS2";
        // Both articles are added, then one is removed; rimuoviArticoloInsiemi takes a list of set
        // ids together with one article code.
        c.inserisciArticoliInsiemi(id, new List<articolo> { a1, a2 });
        c.rimuoviArticoloInsiemi(new List<string> { id }, "A-INS1");

        DataTable dt = c.getArticoliInsieme(id);
        // Only the remaining article is listed, and negozio1 holds the same single link, so both
        // the insert and the removal reached the shop.
        Assert.Single(dt.Rows);
        Assert.Equal("A-INS2", dt.Rows[0]["codice"].ToString());
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("negozio1", "select count(*) from insiemi_articoli where id_insieme=" + id)));
    }

    [Fact]
    public void Aliquote_iva_visibili_per_la_combo()
    {
        // One visible ('1') and one hidden ('0') rate are seeded centrally. comboIva must return
        // only the visible one, and the LIKE 'A%' filter ignores any other rates in the table.
        BaseDati.Esegui("npuntocassa", "insert into tabella_iva(codice,aliquota,visibile) values ('A22',22,'1'),('A04',4,'0')");
        DataTable dt = new cls_combobox(BaseDati.ip).comboIva();
        Assert.Single(dt.Select("codice like 'A%'"));
    }

    [Fact]
    public void Prodotti_di_una_promozione_salvati_con_i_valori_dei_salvadanai()
    {
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,descrizione) values ('A-PRM1','TARIFFA')");
        articoli_contributi p = new articoli_contributi();
        // The product row links contribution 801 and prize 901 and is marked principale. Its
        // valori list carries the amount for salvadanaio 3 as text written with a point.
        p.codice = "A-PRM1"; p.id_contributo = 801; p.id_premio = 901; p.principale = 1;
        p.valori.Add(new valore_articoli_salvadanai { codice = "A-PRM1", id_salvadanaio = 3, id_contributo = 801, valore = "12.5" });
        // Built with an empty company argument, unlike the later test that passes a company name.
        // id_contributo is set on this object because getArticoliContributo takes no arguments.
        articoli_contributi ac = new articoli_contributi(BaseDati.ip, "", fx.negozi, fx.negozi);
        ac.id_contributo = 801;
        ac.inserisciArticoli(new List<articoli_contributi> { p }, true, "901");

        DataTable dt = ac.getArticoliContributo();
        Assert.Single(dt.Rows);
        Assert.Equal("A-PRM1", dt.Rows[0]["codice"].ToString());
        // decimal.Parse runs under it-IT, where the point is a group separator, so 12.5 only comes
        // out if the returned text uses the comma as its decimal mark.
        Assert.Equal(12.5m, decimal.Parse(ac.getValoreSalvadanaio("3", "A-PRM1")));
        // Replication is checked only in the two shop schemas, each of which must hold one
        // articoli_premi_salvadanai row for contribution 801.
        foreach (string s in new[] { "negozio1", "negozio2" })
            Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from articoli_premi_salvadanai where idcontributo=801")));
    }

    [Fact]
    public void Codice_nudo_creato_ovunque()
    {
        // inserisciCodice must create both the article row and its magazzino row in every schema;
        // the join counts 1 only when both exist.
        new articoli_contributi(BaseDati.ip, "", fx.negozi, fx.negozi).inserisciCodice("A-NUDO1", "SOLO CODICE");
        foreach (string s in BaseDati.schemi)
            Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from articolo a join magazzino m on a.codice=m.codice where a.codice='A-NUDO1'")));
    }

    [Fact]
    public void Campi_aggiuntivi_di_riga_scritti_letti_e_cancellati()
    {
        // The field code A_COL is registered in each schema's tabella_campi_articolo before the
        // row field is written.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into tabella_campi_articolo(codice,descrizione) values ('A_COL','COLORE')");
        dettagli_campi d = new dettagli_campi { ip_server = BaseDati.ip, idDocumento = 6001, IDRIGA = 2, cod_articolo = "A-CMP1", cod_campo = "A_COL", valore_campo = "NERO", cod_magazzino = "1", id_centro = 1 };
        ArrayList script = new ArrayList();
        // Two connections are opened, one to negozio1 and one to the central server, each with its
        // own transaction. inserisciCampiDettAggiunt writes through both and appends to script,
        // and the test commits shop then central before reading.
        using (MySqlConnection cs = new Connessione().connect_shop(fx.negozio1.ip, fx.negozio1.nomedb))
        using (MySqlConnection cm = new Connessione().connect_master(BaseDati.ip))
        {
            MySqlTransaction ts = cs.BeginTransaction(), tm = cm.BeginTransaction();
            d.inserisciCampiDettAggiunt(fx.negozi, tm, ts, ref script);
            ts.Commit(); tm.Commit();
        }
        // Exactly one statement is collected in script for this single field.
        Assert.Single(script);
        // A fresh object carrying only the document, row, article, warehouse and centre keys reads
        // the field back. The value and row number therefore come from the database, not from d.
        List<dettagli_campi> letti = new dettagli_campi { ip_server = BaseDati.ip, idDocumento = 6001, IDRIGA = 2, cod_articolo = "A-CMP1", cod_magazzino = "1", id_centro = 1 }.getDettCampiDoc(fx.negozi);
        Assert.Single(letti);
        Assert.Equal("NERO", letti[0].valore_campo);
        Assert.Equal(2, letti[0].IDRIGA);
        // codiceordine and idcentro are the negozio1 columns holding idDocumento 6001 and
        // id_centro 1.
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("negozio1", "select count(*) from dettagli_carscar_campi where codiceordine=6001 and idcentro=1")));

        using (MySqlConnection cs = new Connessione().connect_shop(fx.negozio1.ip, fx.negozio1.nomedb))
        using (MySqlConnection cm = new Connessione().connect_master(BaseDati.ip))
        {
            MySqlTransaction ts = cs.BeginTransaction(), tm = cm.BeginTransaction();
            // The same object d, still holding the keys, drives the delete through a fresh pair of
            // transactions.
            d.cancellaCampiDett(tm, ts);
            ts.Commit(); tm.Commit();
        }
        Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore("negozio1", "select count(*) from dettagli_carscar_campi where codiceordine=6001")));
    }

    [Fact]
    public void Dati_di_trasporto_di_un_trasferimento()
    {
        // peso is Italian-format text with a decimal comma. magazzino_dest is expected in the tr
        // column nomeCentro, and idCarscar 6101 is the key the row is looked up by.
        campi_tr tr = new campi_tr { cod_magazzino = "1", numero = 44, codMagD = 2, colli = 3, porto = "FRANCO", trasporto = "MITTENTE", idCarscar = 6101, magazzino_dest = "NEGOZIO2", peso = "4,5" };
        using (MySqlConnection cs = new Connessione().connect_shop(fx.negozio1.ip, fx.negozio1.nomedb))
        {
            MySqlTransaction ts = cs.BeginTransaction();
            // inserisciCampiTR receives only the shop transaction, so only negozio1 is checked.
            tr.inserisciCampiTR(ts);
            ts.Commit();
        }
        DataTable dt = BaseDati.Leggi("negozio1", "select * from tr where idCarscar=6101");
        Assert.Equal(3, Convert.ToInt32(dt.Rows[0]["colli"]));
        Assert.Equal("NEGOZIO2", dt.Rows[0]["nomeCentro"].ToString());
    }

    [Fact]
    public void Elenco_imei_importato_aggiornato_ed_eliminato()
    {
        imei_galrotro g = new imei_galrotro(BaseDati.ip, fx.negozi);
        DataTable imp = new DataTable();
        // The import table has code, model, IMEI and sale date columns, with the date empty at
        // first.
        imp.Columns.Add("codice"); imp.Columns.Add("modello"); imp.Columns.Add("imei"); imp.Columns.Add("data_vendita");
        imp.Rows.Add("A-GAL", "MODELLO 1", "350000000000011", "");
        imp.Rows.Add("A-GAL", "MODELLO 1", "350000000000029", "");
        // inserisci_imei also receives the IMEIs already recorded for centre 1 of negozio1,
        // fetched just before the call. Against an empty list both rows are new, and the result is
        // {2, 0}.
        List<int> n = g.inserisci_imei(imp, "negozio1", "1", g.dammi_imei_by_pdv("negozio1", "1"));
        Assert.Equal(new List<int> { 2, 0 }, n);

        imp.Rows[0]["data_vendita"] = "15/03/2026";
        // With both IMEIs now present the counts flip to {0, 2}. The second figure covers both
        // existing rows, not only the one whose date was filled in.
        n = g.inserisci_imei(imp, "negozio1", "1", g.dammi_imei_by_pdv("negozio1", "1"));
        Assert.Equal(new List<int> { 0, 2 }, n);
        DataTable presenti = g.dammi_imei_by_pdv("negozio1", "1");
        // The dd/MM/yyyy text set on the first row must be read back as the same day, and the
        // total of two rows shows that no duplicates were added.
        Assert.Equal(new DateTime(2026, 3, 15), Convert.ToDateTime(presenti.Select("imei='350000000000011'")[0]["data_vendita"]));
        Assert.Equal(2, presenti.Rows.Count);
    }

    [Fact]
    public void Categoria_web_di_un_gruppo_creata_e_aggiornata_solo_in_centrale()
    {
        cls_gruppo_sottogruppo_marche c = Classi();
        // insertGruppoWeb takes the web name, the group id and the web id. updateGruppoWeb is
        // keyed by the same group id 5501 and replaces both the name and the web id (77 becomes
        // 78).
        Assert.True(c.insertGruppoWeb("A WEB TEL", "5501", "77"));
        Assert.True(c.updateGruppoWeb("A WEB TELEFONI", "5501", "78"));
        DataTable dt = c.dammi_gruppo_web("5501");
        Assert.Equal("A WEB TELEFONI", dt.Rows[0]["nome"].ToString());
        Assert.Equal(78, Convert.ToInt32(dt.Rows[0]["idweb"]));
        // The row must exist only centrally; negozio1's famiglia_web has none for group 5501.
        Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore("negozio1", "select count(*) from famiglia_web where idfamiglia=5501")));
    }

    [Fact]
    public void Marca_usata_in_un_movimento()
    {
        // Esegui is given two statements separated by a semicolon. Both articles and the movement
        // exist only in the central schema, and only A-MMV1 has a dettagli_carscar row.
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,marca) values ('A-MMV1','A MARCA MOSSA'),('A-MMV2','A MARCA FERMA');insert into dettagli_carscar(codiceordine,idcentro,codice,qta) values (5601,0,'A-MMV1',1)");
        cls_gruppo_sottogruppo_marche c = Classi();
        // A brand counts as moved when one of its articles has a movement row; the other brand has
        // an article but no movement.
        Assert.True(c.marca_movimentoCarscar_esistente("A MARCA MOSSA"));
        Assert.False(c.marca_movimentoCarscar_esistente("A MARCA FERMA"));
    }

    [Fact]
    public void Imei_importato_eliminato_con_registro()
    {
        // The IMEI is seeded directly as an added one in negozio2 for centre 2, the same centre
        // passed to elimina_imei and dammi_imei_by_pdv.
        BaseDati.Esegui("negozio2", "insert into imei_galrotro_aggiunti(codice,imei,id_centro) values ('A-GAL2','350000000000037',2)");
        imei_galrotro g = new imei_galrotro(BaseDati.ip, fx.negozi);
        // elimina_imei takes schema, centre, IMEI, operator name and a further code. It must
        // return true, drop the IMEI from the list and log it in imei_galrotro_eliminati under
        // that operator.
        Assert.True(g.elimina_imei("negozio2", "2", "350000000000037", "MARIO", "4"));
        Assert.Empty(g.dammi_imei_by_pdv("negozio2", "2").Rows);
        Assert.Equal("MARIO", BaseDati.Valore("negozio2", "select operatore_eliminazione from imei_galrotro_eliminati where imei='350000000000037'"));
    }

    [Fact]
    public void Griglia_esportata_in_csv_con_le_sole_colonne_visibili()
    {
        TenTec.Windows.iGridLib.iGrid g = new TenTec.Windows.iGridLib.iGrid();
        // There are four columns, and the third is hidden. The first column, ID, is visible yet is
        // also expected to be left out of the export.
        g.Cols.Add("ID"); g.Cols.Add("CODICE"); g.Cols.Add("NASCOSTA").Visible = false; g.Cols.Add("QTA");
        TenTec.Windows.iGridLib.iGRow r = g.Rows.Add();
        r.Cells[0].Value = 1; r.Cells[1].Value = "A-CSV1"; r.Cells[2].Value = "X"; r.Cells[3].Value = 5;
        // The file lives in the temp folder and is overwritten by the second export in this test.
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "A_export.csv");
        // salva_in_csv returns true and writes a header line, one line per grid row and a closing
        // TOTALE line. Every field is followed by a semicolon, including the last.
        Assert.True(new export().salva_in_csv(g, file, 1));
        string[] righe = System.IO.File.ReadAllLines(file);
        Assert.Equal("CODICE;QTA;", righe[0]);
        Assert.Equal("A-CSV1;5;", righe[1]);
        Assert.Equal("TOTALE;", righe[2]);

        // a code with a semicolon and a quote stays one field
        r.Cells[1].Value = "A;CSV\"2";
        Assert.True(new export().salva_in_csv(g, file, 1));
        // The field is wrapped in double quotes and its inner quote is doubled, so A;CSV"2 becomes
        // "A;CSV""2" and its semicolon no longer splits it.
        Assert.Equal("\"A;CSV\"\"2\";5;", System.IO.File.ReadAllLines(file)[1]);
    }

    [Fact]
    public void Promozione_legge_l_articolo_dal_negozio_dell_azienda_e_toglie_i_prodotti_target()
    {
        // The article exists only in negozio1. Built with a company name, articoli_contributi must
        // read it from there and return its description.
        BaseDati.Esegui("negozio1", "insert into articolo(codice,descrizione,prezzo) values ('A-TGT1','DAL NEGOZIO 1',9)");
        articoli_contributi ac = new articoli_contributi(BaseDati.ip, "AZIENDA", fx.negozi, fx.negozi);
        DataTable art = ac.getArticolo("A-TGT1");
        Assert.Equal("DAL NEGOZIO 1", art.Rows[0]["descrizione"].ToString());

        // Each schema gets a target product row for prize 61 and contribution 62, plus a
        // salvadanaio row for contribution 62. The ids are text in articoli_premi and numbers in
        // articoli_premi_salvadanai.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into articoli_premi(id_contributo,codice,id_premio_target,id_contributo_target) values (802,'A-TGT1','61','62');insert into articoli_premi_salvadanai(idcontributo,codice,valore) values (62,'A-TGT1',3)");
        ac.elimina_articoloTarget_dallaPromo("61", "62");
        // The two counts are summed, so a leftover row of either kind in any schema fails the
        // check.
        foreach (string s in BaseDati.schemi)
            Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from articoli_premi where id_contributo_target='62'")) + Convert.ToInt64(BaseDati.Valore(s, "select count(*) from articoli_premi_salvadanai where idcontributo=62")));
    }
}
