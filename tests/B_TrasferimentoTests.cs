/*
 * Tests shop-to-shop stock transfers end to end against the shared MySQL fixture. Each test seeds
 * movement types, articles and stock through BaseDati, drives a trasferimento object, then reads
 * the central and both shop schemas back. The checks cover stock counters, tr rows, carscar
 * documents and imei records. Prepara must run before Genera, because the transfer works on the
 * DDTR and OF movement types and the magazzino rows that Prepara inserts. Each test uses its own
 * article code or document numbers, because every class in the db collection shares one database
 * built once by the fixture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

/// <summary>
/// Joining the db collection hands the constructor the single shared BaseDati instance and keeps
/// these tests from running in parallel with the other classes that write to the same schemas.
/// </summary>
[Collection("db")]
public class B_TrasferimentoTests : B_Base
{
    /// <summary>
    /// Passes the shared fixture on to B_Base, which provides the fx used by Genera and the last
    /// test.
    /// </summary>
    public B_TrasferimentoTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Seeds what a transfer of one article needs. The DDTR and OF movement types go into the
    /// central schema, guarded by not exists so that calls from several tests add them only once.
    /// Every schema gets an articolo row with cost 150 and price 300, plus a magazzino row. codice
    /// is pasted between quotes, so it must not contain a quote.
    /// </summary>
    internal static void Prepara(string codice, int dispo)
    {
        BaseDati.Esegui("npuntocassa", "insert into tipo_movimenti(codice,descrizione,tipo,schermata,trasferimento,scarico,esistenza,dispo,valscarico) select 'DDTR','Ddt trasferimento','S','S','1','+','-','-','+' from dual where not exists (select 1 from tipo_movimenti where codice='DDTR')");
        BaseDati.Esegui("npuntocassa", "insert into tipo_movimenti(codice,descrizione,tipo,schermata,arrivo,valarrivo) select 'OF','Ordine fornitore','O','C','+','+' from dual where not exists (select 1 from tipo_movimenti where codice='OF')");
        foreach (string s in BaseDati.schemi)
        {
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione,costoultimo,prezzo,iva_acquisto,iva) values ('" + codice + "','Tablet " + codice + "',150,300,'22','22')");
            // Only negozio1, the departing shop in Genera, gets dispo as both availability and
            // stock, and arrivo starts at 0 everywhere. For example, Prepara("TRA1", 5) leaves
            // negozio1 at 5 and negozio2 at 0.
            BaseDati.Esegui(s, "insert into magazzino(codice,disponibilita,esistenza,arrivo) values ('" + codice + "'," + (s == "negozio1" ? dispo : 0) + "," + (s == "negozio1" ? dispo : 0) + ",0)");
        }
    }

    /// <summary>
    /// Runs one single-line transfer from NEGOZIO1 to NEGOZIO2 with VAT code 22, using the
    /// fixture's shop table for all three table arguments. The returned object carries the assigned
    /// numero, which the tests use to find the tr row and its documents.
    /// </summary>
    trasferimento Genera(string codice, int qta, string imei)
    {
        trasferimento t = new trasferimento(BaseDati.ip, fx.negozi, new daticentri(fx.negozi), new daticentri(fx.negozi));
        t.genera_trasferimento("NEGOZIO1", "NEGOZIO2", new List<dettagli_trasferimento> { new dettagli_trasferimento { codice = codice, qta = qta, imei = imei, iva_vendita = "22" } }, "mario", "urgente", "", false, "", "", "");
        return t;
    }

    [Fact]
    public void Trasferimento_tra_negozi_crea_ddt_ordine_e_riga_tr()
    {
        // Starting from 5 in negozio1 and moving 2, the expected state is 5 - 2 = 3 available at
        // departure and 2 arriving in negozio2.
        Prepara("TRA1", 5);
        trasferimento t = Genera("TRA1", 2, "");
        Assert.NotEqual("", t.numero);
        Assert.Equal(3, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='TRA1'")));
        Assert.Equal(2, Convert.ToInt32(BaseDati.Valore("negozio2", "select arrivo from magazzino where codice='TRA1'")));

        DataRow tr = BaseDati.Leggi("negozio2", "select * from tr where numero='" + t.numero + "'").Rows[0];
        Assert.Equal("NEGOZIO1", tr["centro_partenza"]);
        Assert.Equal("NEGOZIO2", tr["centro_arrivo"]);
        // The tr row in negozio2 links the departure document and the arrival order, and each id
        // is then looked up in carscar of the shop it belongs to.
        string scarico = tr["id_doc_partenza"].ToString(), ordine = tr["id_ordine_arrivo"].ToString();
        // The same transfer must also be recorded in the central schema with the arrival centre.
        Assert.Equal("NEGOZIO2", BaseDati.Valore("npuntocassa", "select centro_arrivo from tr where numero=" + t.numero));
        Assert.Equal("DDTR", BaseDati.Valore("negozio1", "select documento from carscar where id=" + scarico));
        Assert.Equal("OF", BaseDati.Valore("negozio2", "select documento from carscar where id=" + ordine));
        // The order note must begin with the transfer number, which ties the arrival order back to
        // its transfer.
        Assert.StartsWith("Trasferimento n°" + t.numero, BaseDati.Valore("negozio2", "select note from carscar where id=" + ordine).ToString());
        // Reads the lines back through the library from the departure document in negozio1,
        // checking that the quantity of 2 was stored on the line.
        DataTable righe = t.getDettagli_Trasferimento(scarico, BaseDati.ip, "negozio1");
        Assert.Equal(2, Convert.ToInt32(righe.Rows[0]["qta"]));
    }

    [Fact]
    public void Trasferimento_di_imei_conserva_la_data_di_primo_acquisto()
    {
        Prepara("TRA2", 1);
        // The imei starts with state 1 and full first-purchase data in negozio1, and with state 0
        // and no purchase data in negozio2.
        BaseDati.Esegui("negozio1", "insert into imei_caricati(codice,imei,stato,id_doc_carico,idcentro_carico,data_primoacquisto,id_primoacquisto,idcentro_primoacquisto,costo_primoacquisto,mag_primoacquisto) values ('TRA2','IMTR2',1,1,0,'2046-01-15 15:30:00',1,1,150,'NEGOZIO1')");
        BaseDati.Esegui("negozio2", "insert into imei_caricati(codice,imei,stato) values ('TRA2','IMTR2',0)");
        trasferimento t = Genera("TRA2", 1, "IMTR2");
        // After the transfer, the departure row must drop to state 0, and the arrival row must
        // carry the same first-purchase timestamp seeded at departure.
        Assert.Equal("0", BaseDati.Valore("negozio1", "select stato from imei_caricati where imei='IMTR2'").ToString());
        Assert.Equal(new DateTime(2046, 1, 15, 15, 30, 0), Convert.ToDateTime(BaseDati.Valore("negozio2", "select data_primoacquisto from imei_caricati where imei='IMTR2'")));
    }

    [Fact]
    public void Richiesta_annullata_e_trasferimento_eliminato()
    {
        // A suspended request with id 64951 is seeded as APERTO in the central schema and
        // negozio1. A tr row numbered 64961 goes into all three schemas, and numero and the centre
        // ids are set directly instead of being generated.
        foreach (string s in new[] { "npuntocassa", "negozio1" }) BaseDati.Esegui(s, "insert into documenti_sospesi(id,idcentro,stato) values (64951,1,'APERTO')");
        foreach (string s in BaseDati.schemi) BaseDati.Esegui(s, "insert into tr(numero,idcentro,idcentrodestinatario,data_trasferimento) values ('64961',1,2,'2052-01-01')");
        trasferimento t = new trasferimento(BaseDati.ip, fx.negozi, new daticentri(fx.negozi), new daticentri(fx.negozi)) { numero = "64961", id_centro_mitt = "1", id_centro_dest = "2" };
        t.annulla_trasferimento("64951", "1");
        Assert.Equal("ANNULLATO", BaseDati.Valore("negozio1", "select stato from documenti_sospesi where id=64951"));
        Assert.Equal("ANNULLATO", BaseDati.Valore("npuntocassa", "select stato from documenti_sospesi where id=64951"));
        // The test expects 1 from elimina_tr_new. The deletion must then be logged centrally as a
        // TRA document, and the tr row must be gone from negozio2. count(*) comes back as a long,
        // hence 0L.
        Assert.Equal(1, t.elimina_tr_new("3", "mario", "errato"));
        Assert.Equal("TRA", BaseDati.Valore("npuntocassa", "select documento from doc_cancellati where id=64961"));
        Assert.Equal(0L, BaseDati.Valore("negozio2", "select count(*) from tr where numero='64961'"));
    }

    [Fact]
    public void Trasferimento_tra_aziende_diverse_prezzato_con_la_formula_configurata()
    {
        Prepara("TRA3", 2);
        // Delete followed by insert leaves exactly one configurazioni row per schema, which prices
        // DDTR transfers between different companies by the formula C*1,1.
        foreach (string s in BaseDati.schemi) BaseDati.Esegui(s, "delete from configurazioni; insert into configurazioni(tr_ragsoc_diverse,prezzo_tr_ragsoc_diverse) values ('DDTR','C*1,1')");
        // The edit is made on a copy, so fx.negozi keeps NEGOZIO2 in the same company for the
        // other tests.
        DataTable negozi = fx.negozi.Copy();
        negozi.Select("nomecentro='NEGOZIO2'")[0]["azienda"] = "ALTRA AZIENDA";
        trasferimento t = new trasferimento(BaseDati.ip, negozi, new daticentri(negozi), new daticentri(negozi));
        t.genera_trasferimento("NEGOZIO1", "NEGOZIO2", new List<dettagli_trasferimento> { new dettagli_trasferimento { codice = "TRA3", qta = 1, imei = "", iva_vendita = "22" } }, "mario", "", "", false, "", "", "");

        string scarico = BaseDati.Valore("negozio1", "select id_doc_partenza from tr where numero='" + t.numero + "'").ToString();
        // The 150 cost price raised by the formula is expected as 150 × 1.1 = 165 on the line of
        // the departure document, which is found through codiceordine.
        Assert.Equal(165m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select prezzo from dettagli_carscar where codiceordine=" + scarico + " and codice='TRA3'")));
    }
}
