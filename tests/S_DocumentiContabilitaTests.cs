/*
 * Checks that documents and accounting entries are written to the central database and each shop
 * schema, and that the matching statements are queued in the `sql` table. The checks cover
 * outgoing-goods documents with stock updates and their reversal, single shop order lines, and
 * journal entries with an automatic payment row. The tests share one database through the "db"
 * collection, so seed rows use distinctive codes. The tests switch the current culture to it-IT so
 * that dates read back as dd/MM/yyyy, and restore the saved culture on dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;

/// <summary>Documents and accounting jobs: outgoing goods, shop order lines, journal entries with a payment.</summary>
[Collection("db")]
public class S_DocumentiContabilitaTests : IDisposable
{
    readonly BaseDati fx;
    /// <summary>
    /// Captured before the constructor changes the culture, so Dispose can put back whatever the
    /// test runner had.
    /// </summary>
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    /// <summary>
    /// it-IT makes a stored 2045-05-07 come back as "07/05/2045" and makes "05/01/2047" parse
    /// day-first.
    /// </summary>
    public S_DocumentiContabilitaTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    /// <summary>
    /// Counts queued statements in the central `sql` table whose text matches a LIKE pattern;
    /// callers embed % wildcards to match fragments of the queued SQL.
    /// </summary>
    static long Coda(string simile)
    {
        return Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from `sql` where `sql` like '" + simile + "'"));
    }

    [Fact]
    public void S_Documento_di_scarico_con_due_righe_salvato_riletto_e_accodato_ai_negozi()
    {
        // Starting stock is 10 for S93001 and 5 for S93002; the assertions below are derived from
        // these numbers.
        BaseDati.Esegui("negozio1", "insert into magazzino(codice,disponibilita,totscaricati) values ('S93001',10,0),('S93002',5,0)");
        // The header exists only centrally and names the shop NEGOZIO1, whose stock the document
        // later moves.
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,pi,magazzino) values (93001,0,'S93','7','2045-05-07','0193','NEGOZIO1')");
        using (MySqlConnection conn = new Connessione().connect_master(BaseDati.ip))
        using (MySqlConnection connMag = new Connessione().connect_shop(BaseDati.ip, "negozio1"))
        {
            // Each detail insert receives both transactions, one on the central connection and one
            // on the shop connection; nothing is visible until both commit below.
            MySqlTransaction trans = conn.BeginTransaction();
            MySqlTransaction transMag = connMag.BeginTransaction();
            int riga = 1;
            // IDRIGA takes 1 then 2 because of the post-increment, giving each line a distinct row
            // number.
            foreach (string codice in new[] { "S93001", "S93002" })
                new dettagli_doc_scar(BaseDati.ip, fx.negozi) { idDocumento = 93001, cod_articolo = codice, descrizione = "Cover " + codice, QTA = 2, IDRIGA = riga++, prezzo_vendita = 12.5, codice_iva = "22", iva = 22, cod_magazzino = "1" }.inserisciDettagliDocumentoScarico(trans, transMag);
            transMag.Commit();
            trans.Commit();
        }
        // One queued insert per line, so two statements mention document 93001.
        Assert.Equal(2, Coda("insert into dettagli_carscar(CodiceOrdine,Codice,desc_articolo,%93001%"));

        // Both flags are set so that the stock pass updates availability and the total unloaded in
        // negozio1.
        documento_scarico d = new documento_scarico(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { id = 93001, cod_magazzino = "1", db_magazzino = "negozio1", aggiornaScaricati = true, aggiornaDispo = true };
        d.caricaDocumento();
        // The date stored as 2045-05-07 is formatted back under it-IT.
        Assert.Equal("07/05/2045", d.data);
        Assert.Equal(2, d.dettagli.Count);
        Assert.Contains(d.dettagli, r => r.cod_articolo == "S93002" && r.descrizione == "Cover S93002" && r.prezzo_vendita == 12.5);
        Assert.True(d.controllaDocEsistente());

        // Even with an empty list, each loaded line is applied: S93001 goes 10-2=8 and S93002 goes
        // 5-2=3.
        d.operazioniMagazzino(new List<dettagli_doc_scar>());
        Assert.Equal(8, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='S93001'")));
        Assert.Equal(3, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='S93002'")));
        // A single TotScaricati increment of 2 is queued for each article.
        Assert.Equal(1, Coda("update magazzino set TotScaricati=TotScaricati+2%S93001%"));
        Assert.Equal(1, Coda("update magazzino set TotScaricati=TotScaricati+2%S93002%"));

        // Reversing the loaded lines gives stock back: S93002 goes 3+2=5.
        d.ripristinaMagazzino(d.dettagli);
        Assert.Equal(5, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='S93002'")));
        // The pattern S9300% matches both articles, so two decrement statements are expected.
        Assert.Equal(2, Coda("update magazzino set TotScaricati=TotScaricati-2%S9300%"));
    }

    [Fact]
    public void S_Riga_di_scarico_scritta_una_volta_nel_negozio_e_accodata()
    {
        BaseDati.Esegui("negozio2", "insert into articolo(codice,descrizione) values ('S93101','Ricarica S')");
        // The header lives in the shop schema, is not cancelled, and its date falls inside the
        // range queried below.
        BaseDati.Esegui("negozio2", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (93101,0,'SC','2046-06-10','NO')");
        ordini o = new ordini(BaseDati.ip, false, fx.negozi);

        // The call returns 1 for the one line written.
        Assert.Equal(1, o.inserimentoDettagliOrdine("2", "93101", "1", "S93101", "2", "5", "10", "mario"));

        // Exactly one row, so the line is not written twice in the shop.
        Assert.Equal(1L, BaseDati.Valore("negozio2", "select count(*) from dettagli_carscar where codiceordine=93101"));
        // The range 2046-06-01 to 2046-06-30 covers the header date; the operator passed to the
        // insert is read back.
        Assert.Equal("mario", o.caricaDettOrdine("2", "2046-06-01", "2046-06-30", "S93101").Rows[0]["operatore"]);
        Assert.Equal(1, Coda("insert into dettagli_carscar%S93101%"));
    }

    [Fact]
    public void S_Prima_nota_con_pagamento_senza_data_documento_filtrata_per_conto_e_controparte()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_causali_conti(codice,descrizione,effetto_contabile,effetto_scadenzario) values ('S9F','Fattura S','+','+')");
        // Adds the PA causal only when missing, because other tests on the shared database insert
        // it too.
        BaseDati.Esegui("npuntocassa", "insert into tabella_causali_conti(codice,descrizione,effetto_contabile,effetto_scadenzario) select 'PA','Pagamento','-','-' from dual where not exists (select 1 from tabella_causali_conti where codice='PA')");
        prima_nota pn = new prima_nota(BaseDati.ip);
        // The returned id is the new journal row; this document carries no payment.
        int altra = pn.inserisci_documento("S9F", "20470105", "Fattura aperta", "2", "", "", "93701", "1", "CLIENTE", "S93702", "93702", 50, 11, "", "S93AZ", "BB", "", null, "NEGOZIO1", "+", "05/01/2047");
        // An empty document date leaves datadoc NULL, and the payment produces an extra PA row
        // against account 93701.
        int pagata = pn.inserisci_documentoConPagamento("S9F", "20470110", "Fattura pagata", "1", "", "", "93701", "1", "CLIENTE", "S93701", "93701", 100, 22, "", "S93AZ", "BB", "", null, "NEGOZIO1", "+", "", null);

        Assert.Equal(DBNull.Value, BaseDati.Valore("npuntocassa", "select datadoc from primanota where id=" + pagata));
        // Numbering within the year starts at 1 for this company's first row.
        Assert.Equal(1, Convert.ToInt32(BaseDati.Valore("npuntocassa", "select id_anno from primanota where id=" + altra)));
        Assert.Equal(93701, Convert.ToInt32(BaseDati.Valore("npuntocassa", "select conto_pagamento from primanota where tipo_movimento='PA' and codice_anagrafica='S93701'")));

        // Three rows: two documents plus the automatic payment.
        Assert.Equal(3, pn.dammi_primanota("S93AZ", "", "", "", "93701", "", "", "2047", "").Rows.Count);
        // Filtering on "pagata" and counterpart S93701 keeps the paid invoice and its payment;
        // both show importo_dare 100.
        DataTable filtrate = pn.dammi_primanota("S93AZ", "pagata", "", "", "93701", "S93701", "", "2047", "");
        Assert.Equal(2, filtrate.Rows.Count);
        Assert.All(filtrate.Rows.Cast<DataRow>(), r => Assert.Equal(100m, Convert.ToDecimal(r["importo_dare"])));

        pn.update_documento(altra, "S9F", "05/01/2047", "Fattura aperta", "2", "", "", "93701", "1", "CLIENTE", "S93702", "93702", 50, 11, "", "S93AZ", "BB", "", null, "NEGOZIO1", "", "+");
        // After the update every row for S93AZ has datadoc NULL, including the document first
        // saved with a date.
        Assert.Equal(3L, BaseDati.Valore("npuntocassa", "select count(*) from primanota where ragionesociale='S93AZ' and datadoc is null"));
        // The dd/MM/yyyy date "05/01/2047" becomes movement date 2047-01-05 and year 2047.
        Assert.Equal("2047-01-05|2047", BaseDati.Valore("npuntocassa", "select concat(date(data_movimento),'|',anno) from primanota where codice_anagrafica='S93702'"));
        // The update keeps the in-year numbers 1, 2 and 3 unchanged.
        Assert.Equal("1,2,3", BaseDati.Valore("npuntocassa", "select group_concat(id_anno order by id_anno) from primanota where ragionesociale='S93AZ'"));

        BaseDati.Esegui("npuntocassa", "update primanota set id_carscar=93702 where codice_anagrafica='S93702'");
        // The instalment of 61 equals 50 taxable plus 11 VAT of the open document, linked through
        // its journal id.
        BaseDati.Esegui("npuntocassa", "insert into scadenzario(codice_anagrafica,iddoc,isprimanota,importo_rata,residuo) select codice_anagrafica,93702,id,61,61 from primanota where codice_anagrafica='S93702'");
        // The document-based query finds the open invoice by description and counterpart once it
        // is tied to a document and an instalment.
        Assert.Equal("S93702", pn.dammi_primanota_doc("S93AZ", "aperta", "", "", "93701", "S93702", "", "2047", "").Rows.Cast<DataRow>().Single()["codice_anagrafica"]);
        Assert.Equal("S93702", pn.dammi_primanota_docPrimanota("S93AZ", "aperta", "", "", "93701", "S93702", "", "2047", "").Rows.Cast<DataRow>().Single()["codice_anagrafica"]);
        // Without the description and account filters, the counterpart alone still yields one row.
        Assert.Single(pn.dammi_primanota_doc("S93AZ", "", "", "", "", "S93702", "", "2047", "").Rows);
    }

    [Fact]
    public void S_Documento_dk_con_pagamento_che_salda_registrato_sul_conto_del_pagamento()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_conti(id,descrizione) values (93711,'CASSA S')");
        // The payment settles the document and names 93711 as its default account.
        BaseDati.Esegui("npuntocassa", "insert into tabella_pagamenti(codice,pagamento,salda_documento,tipo,id_conto_predefinito) values ('S93C','CONTANTI S','1','CASSA',93711)");
        BaseDati.Esegui("npuntocassa", "insert into tabella_causali_conti(codice,descrizione,effetto_contabile,effetto_scadenzario) values ('S9D','Nota DK S','-','-')");
        BaseDati.Esegui("npuntocassa", "insert into tabella_causali_conti(codice,descrizione,effetto_contabile,effetto_scadenzario) select 'PA','Pagamento','-','-' from dual where not exists (select 1 from tabella_causali_conti where codice='PA')");
        DataTable causale = new DataTable();
        causale.Columns.Add("causale");
        causale.Rows.Add("S9D");
        DataTable salvadanai = new DataTable();
        salvadanai.Columns.Add("puntovendita_");
        DataTable righe = new DataTable();
        // Columns are added by name; the row values below follow this order.
        foreach (string c in new[] { "codice", "codice_iva", "iva", "prezzo", "qta", "id_riga", "imei", "descrizione" }) righe.Columns.Add(c);
        righe.Rows.Add("S93711", "22", "22", "100", "1", "1", "", "Premio S");
        DataTable nonsalvati = new DataTable();
        nonsalvati.Columns.Add("numero");
        // TotLordo 122 is 100 plus 22% VAT on the single line.
        documento d = new documento(BaseDati.ip, fx.negozi, fx.negozi) { tipo = "DK", numero = "93711", data = "20470301", piva = "0193", operatore = "mario", idoperatore = "1", TotLordo = 122, magazzino = "NEGOZIO1", codice_pagamento = "S93C" };

        // nonsalvati is passed by reference.
        d.inserisciDocumento_DK(salvadanai, "", righe, causale.Rows[0], "S93F1", ref nonsalvati, new DataTable());

        // The automatic payment row uses the payment's default account 93711.
        Assert.Equal(93711, Convert.ToInt32(BaseDati.Valore("npuntocassa", "select conto_pagamento from primanota where tipo_movimento='PA' and codice_anagrafica='S93F1'")));
        // The automatic-closing query returns exactly one row for counterpart S93F1 in 2047.
        DataRow chiusura = new prima_nota(BaseDati.ip).dammi_primanota_chiusuraautomatica_dadoc("NEGOZIO 1 SRL", "", "", "", "93711", "S93F1", "", "2047", "").Rows.Cast<DataRow>().Single();
        Assert.Equal("PA", chiusura["tipo_movimento"]);
    }
}
