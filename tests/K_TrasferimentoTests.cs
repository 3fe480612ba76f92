/*
 * Exercises trasferimento moving stock from NEGOZIO1 to NEGOZIO2. A transfer is started from a
 * request, from an IMEI reservation or directly, then its articles are removed, its IMEIs are
 * linked and it is listed. B_TrasferimentoTests.Prepara receives an article code and a quantity,
 * which the checks treat as the sender's starting disponibilita. Results are read from magazzino
 * (disponibilita for the sender, arrivo for the receiver) and from the tr row. That row's
 * id_doc_partenza and id_ordine_arrivo point to the sender's and receiver's carscar documents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class K_TrasferimentoTests : B_Base
{
    public K_TrasferimentoTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Each call builds a new instance with its own daticentri objects over the same shop table.
    /// </summary>
    trasferimento Nuovo() { return new trasferimento(BaseDati.ip, fx.negozi, new daticentri(fx.negozi), new daticentri(fx.negozi)); }

    /// <summary>
    /// Transfers qta of one article with no IMEI from NEGOZIO1 to NEGOZIO2. It returns the
    /// instance, whose numero then finds the tr row.
    /// </summary>
    trasferimento Genera(string codice, int qta)
    {
        trasferimento t = Nuovo();
        t.genera_trasferimento("NEGOZIO1", "NEGOZIO2", new List<dettagli_trasferimento> { new dettagli_trasferimento { codice = codice, qta = qta, imei = "", iva_vendita = "22" } }, "mario", "", "", false, "", "", "");
        return t;
    }

    /// <summary>
    /// campo chooses the magazzino column, disponibilita by default or arrivo. The code is pasted
    /// into the SQL text, so it must hold no quote.
    /// </summary>
    static int Dispo(string schema, string codice, string campo = "disponibilita")
    {
        return Convert.ToInt32(BaseDati.Valore(schema, "select " + campo + " from magazzino where codice='" + codice + "'"));
    }

    [Fact]
    public void Richiesta_sbloccata_diventa_trasferimento_e_si_chiude()
    {
        B_TrasferimentoTests.Prepara("KTR1", 4);
        // The request goes from centre 2 to centre 1 and is written both in npuntocassa and in
        // negozio2. Only negozio2 holds its detail row for 3 pieces.
        BaseDati.Esegui("npuntocassa", "insert into documenti_sospesi(id,idcentro,idcentrodestinazione,stato) values (81201,2,1,'APERTO')");
        BaseDati.Esegui("negozio2", "insert into documenti_sospesi(id,idcentro,idcentrodestinazione,stato) values (81201,2,1,'APERTO')");
        BaseDati.Esegui("negozio2", "insert into dettagli_docsospesi(codiceordine,idcentro,codice,qta) values (81201,2,'KTR1',3)");

        Assert.True(Nuovo().sblocco_richiesta_trasferimento("81201", "2", "mario", "da richiesta"));
        // 4 prepared minus 3 requested leaves 1 at the sender. The 3 show as arrivo at the
        // receiver, and negozio2's copy of the request is closed.
        Assert.Equal(1, Dispo("negozio1", "KTR1"));
        Assert.Equal(3, Dispo("negozio2", "KTR1", "arrivo"));
        Assert.Equal("CHIUSO", BaseDati.Valore("negozio2", "select stato from documenti_sospesi where id=81201"));
    }

    [Fact]
    public void Prenotazione_imei_diventa_trasferimento_parziale()
    {
        B_TrasferimentoTests.Prepara("KTR2", 1);
        // The reserved IMEI sits in the sender's stock with stato 1, and the reservation asks it
        // for centre 2.
        BaseDati.Esegui("negozio1", "insert into imei_caricati(codice,imei,stato) values ('KTR2','IMKTR2',1)");
        BaseDati.Esegui("npuntocassa", "insert into prenotazione_imei(id,idcentro_destinazione,idcentro_prenota,codice,imei_prenotato,operatore,idoperatore_prenota) values (81211,1,2,'KTR2','IMKTR2','anna',3)");

        trasferimento t = Nuovo();
        Assert.True(t.genera_trasferimento_daprenotazione("81211"));
        DataRow tr = BaseDati.Leggi("negozio1", "select * from tr where numero='" + t.numero + "'").Rows[0];
        // A transfer of one reserved IMEI is expected to leave the sender's document PARZIALE and
        // carry that IMEI on its detail row.
        Assert.Equal("PARZIALE", BaseDati.Valore("negozio1", "select concluso from carscar where id=" + tr["id_doc_partenza"]));
        Assert.Equal("IMKTR2", BaseDati.Valore("negozio1", "select imei from dettagli_carscar where codiceordine=" + tr["id_doc_partenza"]));
        Assert.Equal(1, Dispo("negozio2", "KTR2", "arrivo"));
    }

    [Fact]
    public void Articoli_tolti_dal_trasferimento_tornano_al_mittente()
    {
        B_TrasferimentoTests.Prepara("KTR3", 5);
        trasferimento t = Genera("KTR3", 2);
        DataRow tr = BaseDati.Leggi("negozio1", "select * from tr where numero='" + t.numero + "'").Rows[0];
        string riga = BaseDati.Valore("negozio1", "select id_riga from dettagli_carscar where codiceordine=" + tr["id_doc_partenza"]).ToString();

        // Each list entry joins article code, row id, 0 and quantity with semicolons. Here it
        // removes both transferred pieces.
        Assert.True(t.elimina_articoli_trasferimento(t.numero, tr["id_doc_partenza"].ToString(), tr["id_ordine_arrivo"].ToString(), fx.negozio1, fx.negozio2, new List<string> { "KTR3;" + riga + ";0;2" }));
        // With every piece removed, the sender is back to 5 and arrivo to 0. The tr row and the
        // receiver's document are expected to be deleted too.
        Assert.Equal(5, Dispo("negozio1", "KTR3"));
        Assert.Equal(0, Dispo("negozio2", "KTR3", "arrivo"));
        Assert.Equal(0L, BaseDati.Valore("npuntocassa", "select count(*) from tr where numero='" + t.numero + "'"));
        Assert.Equal(0L, BaseDati.Valore("negozio2", "select count(*) from carscar where id=" + tr["id_ordine_arrivo"]));
    }

    [Fact]
    public void Imei_del_mittente_legati_al_ddt_di_trasferimento()
    {
        B_TrasferimentoTests.Prepara("KTR4", 2);
        trasferimento t = Genera("KTR4", 1);
        // Before the call the IMEI points to document 5 with stato 1. Afterwards it must point to
        // the transfer's sender document with stato 0.
        BaseDati.Esegui("negozio1", "insert into imei_caricati(codice,imei,stato,id_doc) values ('KTR4','IMKTR4',1,5)");
        t.inserisci_imei_mittente(fx.negozio1, new[] { "IMKTR4" }, "KTR4");
        DataRow r = BaseDati.Leggi("negozio1", "select * from imei_caricati where imei='IMKTR4'").Rows[0];
        Assert.Equal(BaseDati.Valore("negozio1", "select id_doc_partenza from tr where numero='" + t.numero + "'").ToString(), r["id_doc"].ToString());
        Assert.Equal("0", r["stato"].ToString());
    }

    [Fact]
    public void Elenco_trasferimenti_con_lo_stato_dei_documenti()
    {
        B_TrasferimentoTests.Prepara("KTR5", 3);
        trasferimento t = Genera("KTR5", 1);
        // Only the numero filter is set, so the row returned is this transfer. The document
        // prefixes DDTR and OF are the sender's and receiver's documents.
        DataRow r = Nuovo().getTrasferimenti_new("", "", "", "", t.numero, "", "").Rows[0];
        Assert.Equal("NEGOZIO1", r["centro_partenza"]);
        Assert.Equal("NEGOZIO2", r["centro_arrivo"]);
        Assert.StartsWith("DDTR", r["doc_mitt"].ToString());
        Assert.StartsWith("OF", r["doc_dest"].ToString());
    }
}
