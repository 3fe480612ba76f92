using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

/// <summary>
/// Every class in the "db" collection shares one BaseDati instance. Their tests run one at a time
/// against the same databases, and rows they insert stay there for later tests.
/// </summary>
[Collection("db")]
public class B_JitTests : B_Base
{
    /// <summary>
    /// The fixture goes to B_Base, and the tests reach it as fx, mainly for its shop table negozi.
    /// </summary>
    public B_JitTests(BaseDati fx) : base(fx) { }

    [Fact]
    public void Fattura_jit_registrata_cercata_e_cambiata_di_stato()
    {
        fattura_jit f = new fattura_jit(BaseDati.ip, fx.negozi);
        // The new invoice id comes back as a string and is pasted into the SQL checks that follow.
        // "1" matches the numcodice the fixture gave NEGOZIO1, and the amount uses a comma decimal
        // with a dot for thousands.
        string id = f.inserisciFatturaJit("1", "FJ100", "2040-07-31", "2040-07-01", "2040-07-31", "NEGOZIO1", "1.234,50", "fj100.pdf", "NEGOZIO 1 SRL");
        Assert.Equal("CHIUSO...?", BaseDati.Valore("npuntocassa", "select stato from fatture_jit where id=" + id));
        // The invoice is also written into negozio1's own schema, and that copy holds state
        // CHIUSO.
        Assert.Equal("CHIUSO", BaseDati.Valore("negozio1", "select stato from fatture_jit where id=" + id));
        // Both existence checks use "NEGOZIO 1 SRL", the ragionesociale the fixture stored for
        // NEGOZIO1, so they find the invoice just inserted.
        Assert.True(f.controllaFatturaEsistente("FJ100", "2040", "NEGOZIO 1 SRL"));
        Assert.True(f.controllaFatturaEsistentePeriodo("2040-07-01", "2040-07-31", "NEGOZIO 1 SRL"));

        // The false flags leave the dates unused: DateTime.Now still finds an invoice dated 2040.
        // The period comes back as the two dates joined in dd/MM/yyyy form.
        DataRow r = f.getFattureJit("", "FJ100", DateTime.Now, false, DateTime.Now, false, "NEGOZIO 1 SRL", "", "TUTTI").Rows[0];
        Assert.Equal("01/07/2040 - 31/07/2040", r["periodo"]);
        // The shop-name filter matches on NEGOZIO1 and finds nothing on NEGOZIO2.
        Assert.Single(f.getFattureJit("", "FJ100", DateTime.Now, false, DateTime.Now, false, "", "NEGOZIO1", "TUTTI").Rows);
        Assert.Empty(f.getFattureJit("", "FJ100", DateTime.Now, false, DateTime.Now, false, "", "NEGOZIO2", "TUTTI").Rows);
        // "---" is no company chosen
        Assert.Single(f.getFattureJit("", "FJ100", DateTime.Now, false, DateTime.Now, false, "---", "---", "TUTTI").Rows);

        // The call returns 1 here. The new state then shows up both in the PAGATO search, with the
        // dates switched on for 2040-07-01 to 2040-08-01, and in negozio1's copy.
        Assert.Equal(1, f.modificaStatoFatturaJit(id, "1", "PAGATO", ""));
        Assert.Single(f.getFattureJit("", "FJ100", new DateTime(2040, 7, 1), true, new DateTime(2040, 8, 1), true, "", "", "PAGATO").Rows);
        Assert.Equal("PAGATO", BaseDati.Valore("negozio1", "select stato from fatture_jit where id=" + id));

        // The detail quantity and price are strings. "28,5" is stored as 28.5 in totale, in both
        // the central and the negozio1 table, keyed by the invoice id as codiceordine.
        Assert.Equal(1, f.inserimentoDettagliFattureJit("1", id, "1", "RIC10", "3", "28,5", "3"));
        Assert.Equal(28.5m, Convert.ToDecimal(BaseDati.Valore("npuntocassa", "select totale from dettagli_fatture_jit where codiceordine='" + id + "'")));
        Assert.Equal(28.5m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select totale from dettagli_fatture_jit where codiceordine='" + id + "'")));

        // central server out of reach: the checks answer true, the list is empty, nothing is written
        fattura_jit spenta = new fattura_jit("127.0.0.1:1", fx.negozi);
        Assert.True(spenta.controllaFatturaEsistente("FJ101", "2040", "NEGOZIO 1 SRL"));
        Assert.True(spenta.controllaFatturaEsistentePeriodo("2040-08-01", "2040-08-31", "NEGOZIO 1 SRL"));
        Assert.Empty(spenta.getFattureJit("", "FJ100", DateTime.Now, false, DateTime.Now, false, "", "", "TUTTI").Rows);
        // Against the unreachable server, both writing calls report 0 instead of throwing.
        Assert.Equal(0, spenta.modificaStatoFatturaJit(id, "1", "APERTO", ""));
        Assert.Equal(0, spenta.inserimentoDettagliFattureJit("1", id, "2", "RIC10", "1", "9,5", "1"));
    }

    [Fact]
    public void Fattura_jit_in_revisione_se_il_negozio_ha_scarichi_nel_periodo()
    {
        // Sets up an SC movement dated 2041-03-10 in negozio2, inside the invoice period of March
        // 2041. caricaDettOrdine for shop "2" confirms the movement is visible before the invoice
        // is inserted.
        BaseDati.Esegui("negozio2", "insert into articolo(codice,descrizione) values ('RIC20','Ricarica 20')");
        BaseDati.Esegui("negozio2", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (64501,0,'SC','2041-03-10','NO')");
        BaseDati.Esegui("negozio2", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,operatore) values (64501,0,1,'RIC20',2,'mario')");
        Assert.Single(new ordini(BaseDati.ip, false, fx.negozi).caricaDettOrdine("2", "2041-03-01", "2041-03-31").Rows);
        string id = new fattura_jit(BaseDati.ip, fx.negozi).inserisciFatturaJit("2", "FJ200", "2041-03-31", "2041-03-01", "2041-03-31", "NEGOZIO2", "20", "", "OPERATORE SPA");
        // With that movement present, the new invoice is stored as REVISIONE, where the first
        // test's invoice, for a shop without such rows, got CHIUSO.
        Assert.Equal("REVISIONE", BaseDati.Valore("npuntocassa", "select stato from fatture_jit where id=" + id));
    }

    [Fact]
    public void Gruppi_jit_creati_letti_modificati_ed_eliminati()
    {
        // Both articles are flagged jit='SI' in the central schema before they are grouped.
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,descrizione,jit) values ('JG1','Ricarica 5','SI'),('JG2','Ricarica 10','SI')");
        Jit j = new Jit(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.True(j.crea_gruppo_jit("RICARICHE", new List<string> { "JG1", "JG2" }));
        // The group is read once from negozio1 and once through the call with no schema argument.
        // Each call returns one row per article, and one of them carries the description "Ricarica
        // 10".
        Assert.Single(j.dammi_gruppi_jit("negozio1").Select("gruppo='RICARICHE'"));
        DataRow[] gruppo = j.dammi_gruppi_jit().Select("gruppo='RICARICHE'");
        Assert.Contains(gruppo, r => r["descrizione"].ToString() == "Ricarica 10");

        // The group is narrowed to JG2 and then deleted. Reading negozio1 again confirms no
        // RICARICHE rows remain there.
        Assert.True(j.modifica_gruppo_jit("RICARICHE", new List<string> { "JG2" }));
        Assert.True(j.elimina_gruppo_jit("RICARICHE"));
        Assert.Empty(j.dammi_gruppi_jit("negozio1").Select("gruppo='RICARICHE'"));
    }

    [Fact]
    public void Template_jit_creati_letti_modificati_ed_eliminati()
    {
        Jit j = new Jit(BaseDati.ip, fx.negozi, fx.negozi);
        // The dictionary maps file column numbers to field names. Two entries give two rows under
        // TPL W3, and both rows carry the same id_template and the separator ";".
        Assert.True(j.crea_template_jit("TPL W3", new Dictionary<int, string> { { 1, "data" }, { 4, "numero" } }, 2, ";"));
        DataRow[] righe = j.dammi_template_jit(false, false).Select("nome_template='TPL W3'");
        Assert.Equal(2, righe.Length);
        Assert.Equal(";", righe[0]["separatore"]);
        string id = righe[0]["id_template"].ToString();

        // The template is changed by its id to map column 2 to "importo", and the read with (null,
        // true) shows the new column name.
        Assert.True(j.modifica_template_jit(id, new Dictionary<int, string> { { 2, "importo" } }));
        Assert.Equal("importo", j.dammi_template_jit(null, true).Select("nome_template='TPL W3'")[0]["nome_colonna"]);
        Assert.True(j.elimina_template_jit(id));
        // MySQL COUNT(*) comes back as a long, hence 0L. The deletion also reaches negozio2.
        Assert.Equal(0L, BaseDati.Valore("negozio2", "select count(*) from tabella_template_jit where id=" + id));
    }

    [Fact]
    public void Stato_jit_vendite_controllate_e_sospesi()
    {
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,descrizione,jit) values ('JS1','Ricarica 15','SI')");
        // A CO sale on centre 1 in May 2042, plus its processing row for JS1, is what dammi_jit
        // finds for the list of centres { 1 }.
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,datadoc,annullato,idcentro_altropdv) values (64601,1,'CO','2042-05-10','NO',0)");
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(id,idcentro,id_riga,documento,target,datadoc,codice) values (64601,1,1,'CO',0,'2042-05-10','JS1')");
        Jit j = new Jit(BaseDati.ip, fx.negozi, fx.negozi);
        DataTable vendite = j.dammi_jit(new DateTime(2042, 5, 1), new DateTime(2042, 5, 31), new List<int> { 1 }, "", "");
        Assert.Single(vendite.Rows);

        // Keeps only the key columns id, idcentro and id_riga. Clone then gives an empty table
        // with those same columns for the second argument.
        DataTable controllati = vendite.DefaultView.ToTable(false, "id", "idcentro", "id_riga");
        DataTable sospesi = new DataTable();
        foreach (string c in new[] { "data_file", "codice_file", "importo_file", "numtel_file", "magazzino_file", "operatore_file" }) sospesi.Columns.Add(c);
        sospesi.Rows.Add("2042-05-11", "X1", "15", "3331234567", "NEGOZIO1", "anna");
        DateTime chiusura = new DateTime(2042, 6, 1, 10, 0, 0);
        // The same fixed closing time is used to close the sales and to read the suspended rows
        // back, and "FJ9" becomes the filter for the reread.
        Assert.True(j.aggiorna_stato_jit(controllati, controllati.Clone(), sospesi, new DataTable(), "4", "mario", "FJ9", null, chiusura));
        DataRow r = j.dammi_jit(new DateTime(2042, 5, 1), new DateTime(2042, 5, 31), new List<int> { 1 }, "", "FJ9").Rows[0];
        Assert.Equal("mario", r["operatore_chiusura"]);
        // The suspended row built above comes back with its phone number.
        DataTable s = j.dammi_jit_sospesi(chiusura);
        Assert.Equal("3331234567", s.Rows[0]["numtel_file"]);
    }
}
