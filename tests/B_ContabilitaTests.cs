/*
 * Tests for journal entries (prima_nota) and the payment schedule (scadenzario) in the central
 * schema. They use two helpers: Rate builds instalment tables and Causali seeds the movement
 * causes and payment methods. Documents are inserted, reloaded, listed, partly paid and deleted,
 * with checks on per-year numbering (id_anno), debit and credit sides, automatic payment rows and
 * the VAT summary.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class B_ContabilitaTests : B_Base
{
    public B_ContabilitaTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Builds an instalment table from the arguments taken three at a time: amount, amount still
    /// due, due date. Rate(200, 200, "2024-04-30") gives one row, and nine arguments give three.
    /// Every row gets the fixed method MP05, BONIFICO and code BB. An argument count that is not a
    /// multiple of three throws an index error.
    /// </summary>
    static DataTable Rate(params object[] rate)
    {
        DataTable dt = new DataTable();
        foreach (string c in new[] { "codicepagamento_fe", "importo_rata", "dapagare", "data_rata", "pagamento", "idpagamento" }) dt.Columns.Add(c);
        for (int i = 0; i < rate.Length; i += 3) dt.Rows.Add("MP05", rate[i], rate[i + 1], rate[i + 2], "BONIFICO", "BB");
        return dt;
    }

    /// <summary>
    /// The inserts use "where not exists", so every test can call this again without duplicate-key
    /// errors. FT has sign '+', PA '-'. BB does not settle the document, while CT does and posts to
    /// default account 93721.
    /// </summary>
    static void Causali()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_causali_conti(codice,descrizione,effetto_contabile,effetto_scadenzario) select 'FT','Fattura','+','+' from dual where not exists (select 1 from tabella_causali_conti where codice='FT')");
        BaseDati.Esegui("npuntocassa", "insert into tabella_causali_conti(codice,descrizione,effetto_contabile,effetto_scadenzario) select 'PA','Pagamento','-','-' from dual where not exists (select 1 from tabella_causali_conti where codice='PA')");
        BaseDati.Esegui("npuntocassa", "insert into tabella_pagamenti(codice,pagamento,salda_documento,tipo) select 'BB','BONIFICO','0','BANCA' from dual where not exists (select 1 from tabella_pagamenti where codice='BB')");
        BaseDati.Esegui("npuntocassa", "insert into tabella_conti(id,descrizione) select 93721,'CASSA CT' from dual where not exists (select 1 from tabella_conti where id=93721)");
        BaseDati.Esegui("npuntocassa", "insert into tabella_pagamenti(codice,pagamento,salda_documento,tipo,id_conto_predefinito) select 'CT','CONTANTI','1','CASSA',93721 from dual where not exists (select 1 from tabella_pagamenti where codice='CT')");
    }

    [Fact]
    public void Prima_nota_registrata_numerata_letta_ed_eliminata()
    {
        Causali();
        BaseDati.Esegui("npuntocassa", "insert into anagrafica(codice,ragionesociale,tipo,pi) values ('C701','CLIENTE 701','CLIENTE','0701')");
        prima_nota pn = new prima_nota(BaseDati.ip);
        // The later-dated invoice is inserted first on purpose, to show that id_anno follows
        // movement date and not insertion order.
        int id2 = pn.inserisci_documento("FT", "20240320", "Fattura 2", "2", "", "", "", "1", "CLIENTE", "C701", "0701", 200, 44, "", "AZPN1", "BB", "", Rate(200, 200, "2024-04-30"), "NEGOZIO1", "+", "20240320");
        int id1 = pn.inserisci_documento("FT", "20240310", "Fattura 1", "1", "", "", "", "1", "CLIENTE", "C701", "0701", 100, 22, "", "AZPN1", "BB", "", null, "NEGOZIO1", "+", "20240310");

        pn.caricaDocumento(id2);
        // Once the earlier invoice 1 exists, the 20 March invoice is number 2 in the year.
        Assert.Equal(2, pn.id_anno);
        Assert.Equal(200, pn.importo_dare);
        // The single schedule row comes from the one instalment passed through Rate. id1 passed
        // null, so it has none.
        Assert.Single(pn.scadenzario.Rows);
        DataTable elenco = pn.dammi_primanota("AZPN1", "", "", "", "", "", "", "2024", "NON SALDATI");
        Assert.Equal(2, elenco.Rows.Count);
        // desc_movimento is the cause's description "Fattura", not the document's own description.
        Assert.Equal("Fattura", elenco.Rows[0]["desc_movimento"].ToString());
        Assert.True(pn.esiste_documento(2024, "FT", "C701", "1"));

        pn.elimina_documento(id1.ToString(), 0, 100, "20240310", "AZPN1", "mario");
        Assert.Equal(1L, BaseDati.Valore("npuntocassa", "select count(*) from primanota_cancellazioni where id=" + id1));
        Assert.Equal(1, Convert.ToInt32(BaseDati.Valore("npuntocassa", "select id_anno from primanota where id=" + id2)));
    }

    [Fact]
    public void Prima_nota_lati_dare_avere_e_pagamento_contanti_che_salda()
    {
        Causali();
        prima_nota pn = new prima_nota(BaseDati.ip);
        int fornitore = pn.inserisci_documento("FT", "20240401", "Fattura fornitore", "9", "", "", "", "1", "FORNITORE", "F702", "0702", 50, 11, "", "AZPN2", "BB", "", null, "NEGOZIO1", "-", "20240401");
        pn.caricaDocumento(fornitore);
        Assert.Equal(50, pn.importo_avere);

        // Payment code CT settles the document (salda_documento '1'). Inserting it also writes a
        // PA movement on CT's default account 93721, with the 30 on the credit side.
        int contanti = pn.inserisci_documento("FT", "20240402", "Vendita", "10", "", "", "", "1", "CLIENTE", "C702", "0702", 30, 0, "", "AZPN2", "CT", "", null, "NEGOZIO1", "+", "20240402");
        DataTable righe = BaseDati.Leggi("npuntocassa", "select tipo_movimento,importo_dare,importo_avere,data_pagamento,conto_pagamento from primanota where ragionesociale='AZPN2' and codice_anagrafica='C702' order by id");
        Assert.Equal(2, righe.Rows.Count);
        Assert.Equal("PA", righe.Rows[1]["tipo_movimento"]);
        Assert.Equal(93721, Convert.ToInt32(righe.Rows[1]["conto_pagamento"]));
        Assert.Equal(30m, Convert.ToDecimal(righe.Rows[1]["importo_avere"]));
    }

    [Fact]
    public void Scadenzario_rate_aperte_pagamento_parziale_e_eliminazione()
    {
        Causali();
        BaseDati.Esegui("npuntocassa", "insert into anagrafica(codice,ragionesociale,tipo,pi) values ('C703','CLIENTE 703','CLIENTE','0703')");
        BaseDati.Esegui("npuntocassa", "insert into primanota(id,tipo_movimento,data_movimento,ragionesociale) values (64703,'FT','20240501','AZSC')");
        scadenzario s = new scadenzario(BaseDati.ip);
        // Three instalments are written for primanota id 64703: 60, 40, and 10 with 5 still due.
        s.inserisci_scadenziario_documento_("CLIENTE 703", "0703", "C703", Rate(60, 60, "2024-06-30", 40, 40, "2024-07-31", 10, 5, "2024-08-31"), 0, 64703);

        // For the client only two open instalments come back, ordered with the 60 first.
        DataTable aperte = s.dammi_scadenzario("", "CLIENTE", "C703", "", "", "", "");
        Assert.Equal(2, aperte.Rows.Count);
        Assert.Equal(60m, Convert.ToDecimal(aperte.Rows[0]["importo"]));
        // Filtering on FORNITORE excludes a client code even when the code matches.
        Assert.Empty(s.dammi_scadenzario("", "FORNITORE", "C703", "", "", "", "").Rows);
        BaseDati.Esegui("npuntocassa", "insert into anagrafica(codice,ragionesociale,tipo,pi) values ('F703','FORNITORE 703','FORNITORE','1703')");
        s.inserisci_scadenziario_documento_("FORNITORE 703", "1703", "F703", Rate(25, 25, "2024-06-15"), 0, 64703);
        // Supplier instalments are reported with a negative sign: 25 reads back as -25.
        Assert.Equal(-25m, Convert.ToDecimal(s.dammi_scadenzario("", "FORNITORE", "F703", "", "", "", "").Rows[0]["importo"]));

        // getScadenziarioDoc(-1, id) lists the instalments of the journal entry 64703.
        DataTable rate = s.getScadenziarioDoc(-1, 64703);
        s.update_riga(rate.Rows[0]["id"].ToString(), 20);
        Assert.Equal(1, s.dammi_scadenzario("", "", "C703", "", "20240601", "20240630", "").Rows.Count);
        Assert.Equal(20m, Convert.ToDecimal(s.dammi_scadenzario("", "", "C703", "", "20240601", "20240630", "").Rows[0]["importo"]));

        prima_nota pn = new prima_nota(BaseDati.ip);
        pn.caricaDareAvere("C703");
        Assert.Equal(40, pn.totale_dare);

        // Removing by journal entry id clears every instalment linked to 64703.
        s.elimina_scadenziario_documento_(64703);
        Assert.Empty(s.getScadenziarioDoc(-1, 64703).Rows);
    }

    [Fact]
    public void Prima_nota_riepilogo_iva_e_tabelle_di_scelta()
    {
        Causali();
        BaseDati.Esegui("npuntocassa", "insert into tabella_conti(id,descrizione) values (64741,'CASSA PN')");
        prima_nota pn = new prima_nota(BaseDati.ip);
        pn.inserisci_documento("FT", "20250505", "Con iva", "1", "", "", "64741", "1", "CLIENTE", "C704", "0704", 61, 11, "", "AZPN3", "BB", "", null, "NEGOZIO1", "+", "20250505");
        pn.inserisci_documento("FT", "20250506", "Senza iva", "2", "", "", "64741", "1", "CLIENTE", "C704", "0704", 50, 0, "", "AZPN3", "BB", "", null, "NEGOZIO1", "+", "20250506");
        // This query takes dates as dd/MM/yyyy, while documents are inserted as yyyyMMdd.
        DataTable iva = pn.dammi_RiepilogoIva("AZPN3", "01/05/2025", "31/05/2025");
        // Only the invoice with VAT 11 produces a summary row. The one with VAT 0 does not appear.
        Assert.Single(iva.Rows);
        Assert.Equal(11m, Convert.ToDecimal(iva.Rows[0]["iva_dare"]));
        Assert.Equal("CASSA PN", iva.Rows[0]["conto"]);
        Assert.Single(pn.dammi_causali().Select("codice='FT'"));
        Assert.Single(pn.dammi_anni().Select("anno=2025"));
    }
}
