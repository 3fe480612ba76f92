/*
 * Tests for the documento class and its detail rows. Most tests go through the Carico helper,
 * which saves a real load document into the central schema and store negozio1. Those documents are
 * then reloaded, cancelled or modified, and stock, latest cost, IMEI links, document numbering and
 * journal renumbering are checked. The other tests seed tables directly to exercise inventory
 * comparison, lookup tables, a client's open documents and detail rows read from the central
 * schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class B_DocumentoTests : B_Base
{
    public B_DocumentoTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Seeds the 'BFT' load type once, with every stock effect '+', and returns its row. Documents
    /// need it as dtr_tipoMov to know how to move stock.
    /// </summary>
    static DataRow TipoCarico()
    {
        BaseDati.Esegui("npuntocassa", "insert into tipo_movimenti(codice,descrizione,tipo,schermata,carico,esistenza,dispo,valcarico) select 'BFT','Carico test','C','C','+','+','+','+' from dual where not exists (select 1 from tipo_movimenti where codice='BFT')");
        return BaseDati.Leggi("npuntocassa", "select * from tipo_movimenti where codice='BFT'").Rows[0];
    }

    /// <summary>
    /// Makes sure the article (flagged imei=1, cost 0) and a zero stock row exist in both schemas,
    /// then saves one load line at cost 100. The header totals 244 gross and 200 net match a 200
    /// net amount plus 22% VAT. inserisciDocumento sets d.id, which later tests use to reload the
    /// document.
    /// </summary>
    documento Carico(string numero, string data, string codice, int qta, string imei)
    {
        foreach (string s in new[] { "npuntocassa", "negozio1" })
        {
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione,costoultimo,imei) select '" + codice + "','Telefono " + codice + "',0,1 from dual where not exists (select 1 from articolo where codice='" + codice + "')");
            BaseDati.Esegui(s, "insert into magazzino(codice,disponibilita,esistenza) select '" + codice + "',0,0 from dual where not exists (select 1 from magazzino where codice='" + codice + "')");
        }
        documento d = new documento(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { tipo = "BFT", numero = numero, data = data, operatore = "mario", idoperatore = "3", piva = "0123", dtr_tipoMov = TipoCarico(), TotLordo = 244, TotNetto = 200 };
        d.dettagli.Add(new dettagli_doc(fx.negozi, BaseDati.ip) { cod_articolo = codice, QTA = qta, costo_ultimo = 100, prezzo_acq = 100, codice_iva = "22", iva = 22, imei_caricati = imei, IDRIGA = 1 });
        d.inserisciDocumento(null, null, false);
        return d;
    }

    [Fact]
    public void Documento_di_carico_salvato_con_imei_e_magazzino_e_riletto()
    {
        documento d = Carico("31", "20450310", "DOC1", 2, "IMEIA1;IMEIA2");
        Assert.Equal(2, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='DOC1'")));
        // Saving a load writes the line's cost 100 into the article's costoultimo, which was
        // seeded as 0.
        Assert.Equal(100m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select costoultimo from articolo where codice='DOC1'")));
        Assert.Equal(2, d.imei_associati_aldoc_carico(d.id.ToString(), "0", "DOC1", ""));

        // Reloading needs id, id_centro and cod_magazzino set before caricaDocumento.
        documento letto = new documento(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { id = d.id, id_centro = 0, cod_magazzino = "1" };
        letto.caricaDocumento();
        Assert.Equal("BFT", letto.tipo);
        // The date saved as "20450310" is read back as dd/MM/yyyy.
        Assert.Equal("10/03/2045", letto.data);
        Assert.Equal(244, letto.TotLordo);
        Assert.Single(letto.dettagli);
        Assert.True(letto.esiste_numeroDoc("BFT", 2045, "31", "", "AZIENDA"));
        // The next free number for BFT in 2045 is the highest saved (31) plus one.
        Assert.Equal(32, letto.dammi_numero_documento("BFT", "", 2045, "AZIENDA", false));
    }

    [Fact]
    public void Documento_cancellato_archiviato_con_magazzino_ripristinato()
    {
        documento d = Carico("41", "20450320", "DOC2", 3, "");
        // Three journal rows are seeded for 2045 with id_anno 1-3. Only 93001 points to the
        // document through id_carscar.
        BaseDati.Esegui("npuntocassa", "insert into primanota(id,anno,id_anno,id_carscar,data_movimento,ragionesociale) values (93001,2045,1," + d.id + ",'2045-01-01','NEGOZIO 1 SRL'),(93002,2045,2,0,'2045-01-01 00:00:01','NEGOZIO 1 SRL'),(93003,2045,3,0,'2045-01-02','NEGOZIO 1 SRL')");
        documento c = new documento(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { id = d.id, id_centro = 0, dtr_tipoMov = TipoCarico() };
        // Cancelling takes operator name, operator id and a reason. It needs dtr_tipoMov so it can
        // reverse the stock movement.
        Assert.True(c.cancellaDocumento("mario", "3", "errato"));
        Assert.Equal(1L, BaseDati.Valore("npuntocassa", "select count(*) from primanota_cancellazioni where id=93001"));
        // The linked journal row is archived and the remaining rows of the year are renumbered
        // from 1 in id order.
        Assert.Equal("1,2", BaseDati.Valore("npuntocassa", "select group_concat(id_anno order by id) from primanota where id in (93002,93003)"));
        Assert.Equal(0L, BaseDati.Valore("negozio1", "select count(*) from carscar where id=" + d.id));
        Assert.Equal("41", BaseDati.Valore("npuntocassa", "select numerodoc from doc_cancellati where id=" + d.id));
        // The load of 3 is reversed, so availability returns to 0.
        Assert.Equal(0, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='DOC2'")));
    }

    [Fact]
    public void Documento_modificato_ricalcola_righe_e_magazzino()
    {
        documento d = Carico("51", "20460401", "DOC3", 2, "");
        documento m = new documento(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { id = d.id, id_centro = 0 };
        m.caricaDocumento();
        // dtr_tipoMov is set after caricaDocumento, because modificaDocumento needs it to reverse
        // the old quantities and apply the new ones.
        m.dtr_tipoMov = TipoCarico();
        m.data = "20460402";
        // The detail list is replaced by a new line with quantity 5 and cost 90 for the same
        // article and IDRIGA.
        m.dettagli = new List<dettagli_doc> { new dettagli_doc(fx.negozi, BaseDati.ip) { cod_articolo = "DOC3", QTA = 5, costo_ultimo = 90, prezzo_acq = 90, codice_iva = "22", iva = 22, IDRIGA = 1, obj_magazzino = fx.negozio1, idDocumento = d.id } };
        m.modificaDocumento(new System.Collections.ArrayList(), false);
        // Availability is 5, not 2 + 5 = 7: the original load of 2 is reversed before the new
        // quantity is applied.
        Assert.Equal(5, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='DOC3'")));
        Assert.Equal(5, Convert.ToInt32(BaseDati.Valore("negozio1", "select qta from dettagli_carscar where codiceordine=" + d.id + " and idcentro=0")));
        Assert.Equal(new DateTime(2046, 4, 2), Convert.ToDateTime(BaseDati.Valore("npuntocassa", "select datadoc from carscar where id=" + d.id)));
    }

    [Fact]
    public void Documento_modificato_nelle_sue_righe_ripristina_le_quantita_originali_e_tiene_il_cliente()
    {
        documento d = Carico("52", "20460403", "DOC4", 2, "");
        foreach (string s in new[] { "npuntocassa", "negozio1" })
            BaseDati.Esegui(s, "update carscar set c_codice_cliente='CL52' where id=" + d.id);
        documento m = new documento(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { id = d.id, id_centro = 0 };
        m.caricaDocumento();
        m.dtr_tipoMov = TipoCarico();
        m.dettagli[0].QTA = 5;
        m.modificaDocumento(new System.Collections.ArrayList(), false);
        Assert.Equal(5, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='DOC4'")));
        Assert.Equal("CL52", BaseDati.Valore("npuntocassa", "select c_codice_cliente from carscar where id=" + d.id));
    }

    [Fact]
    public void Inventario_confrontato_con_il_suo_azzeramento()
    {
        // Only the 2047 inventory falls in the searched year. The 2048 one is outside.
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,numerodoc,datadoc) values (64101,0,'INV','1','2047-06-30'),(64102,0,'INV','2','2048-06-30')");
        BaseDati.Esegui("negozio2", "insert into carscar(id,idcentro,documento,numerodoc,datadoc) values (64100,5,'AZZ','1','2047-06-29'),(64101,0,'INV','1','2047-06-30')");
        BaseDati.Esegui("negozio2", "insert into articolo(codice,descrizione) values ('INV1','Custodia'),('INV2','Pellicola')");
        BaseDati.Esegui("negozio2", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,costo_ultimo) values (64100,5,1,'INV1',2,10),(64101,0,1,'INV1',3,10),(64101,0,2,'INV2',1,5)");
        documento d = new documento(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.Single(d.cercaInventari("20470101", "20471231", "").Rows);
        // The reset paired with inventory 64101 is the AZZ document 64100 (centre 5) in negozio2.
        Assert.Equal("64100", d.cercaaIdAzzeramentoInventario("64101", "NEGOZIO2"));
        // The arguments are inventory id, reset id, store, inventory centre and reset centre. The
        // result has one row per article counted in the inventory.
        DataTable diff = d.cercaDettInventario("64101", "64100", "NEGOZIO2", "0", "5");
        Assert.Equal(2, diff.Rows.Count);
        DataRow r = diff.Select("codice='INV1'")[0];
        Assert.Equal(2, Convert.ToInt32(r["qta_azz"]));
        // For INV1, qta_azz comes from the reset (2), and valore is the inventory quantity 3 ×
        // cost 10 = 30.
        Assert.Equal(30m, Convert.ToDecimal(r["valore"]));
    }

    [Fact]
    public void Documento_tabelle_di_supporto_e_documenti_aperti_del_cliente()
    {
        BaseDati.Esegui("npuntocassa", "insert into causali_ritenuta(codice,descrizione) values ('RA1','Lavoro autonomo')");
        BaseDati.Esegui("npuntocassa", "insert into tabella_campi_articolo(codice,descrizione) values ('COL','Colore')");
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,c_codice_cliente) values (64201,1,'DDT','7','2049-01-01','CL82'),(64202,1,'DDT','8','2049-01-02','CL82')");
        BaseDati.Esegui("npuntocassa", "insert into documenti_ordini(iddocmaster,idmaster,iddoccentro,idcentro) values (64202,1,64900,1)");
        documento d = new documento(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.Equal("Lavoro autonomo", d.getCausaleRitenutaByCod("RA1"));
        Assert.Equal("Colore", d.getCampoByCod("COL"));
        // The fixture's companies list yields two rows named AZIENDA.
        Assert.Equal(2, d.caricaDtAziende().Select("azienda='AZIENDA'").Length);
        // Document types are passed as a semicolon-separated list.
        DataTable aperti = d.dammi_docapert_docdifferito_new("CL82", "DDT;BF");
        Assert.Single(aperti.Rows);
        Assert.Equal("7", aperti.Rows[0]["numerodoc"]);
    }

    [Fact]
    public void Righe_del_documento_lette_dalla_sede_con_quantita_arrivate()
    {
        BaseDati.Esegui("npuntocassa", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,qtaarr,costo_ultimo,iva,prezzo) values (64301,0,1,'RD1',4,3,12,22,20)");
        // getDettDoc reads the rows of the document from the central schema and exposes qtaarr as
        // qta_arrivata.
        DataTable righe = new dettagli_doc(fx.negozi, BaseDati.ip) { idDocumento = 64301 }.getDettDoc();
        Assert.Single(righe.Rows);
        Assert.Equal(3, Convert.ToInt32(righe.Rows[0]["qta_arrivata"]));
    }
}
