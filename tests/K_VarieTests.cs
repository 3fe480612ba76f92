/*
 * Single checks of several classes against the test schemas. They cover stock summed over shops
 * for a promo, the next gift card codes, invoice and document searches, and the updates that
 * follow a credit note or a new IMEI purchase cost. Each test writes its own rows, calls one
 * method and reads back either the returned table or the rows that method changed.
 */
using System;
using System.Collections;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class K_VarieTests : B_Base
{
    public K_VarieTests(BaseDati fx) : base(fx) { }

    [Fact]
    public void Ordini_da_promo_somma_le_giacenze_dei_negozi()
    {
        BaseDati.Esegui("npuntocassa", "insert into premi(id,titolo,target,visibile) values (81301,'Promo K',0,'SI')");
        BaseDati.Esegui("npuntocassa", "insert into articoli_premi(id_premio,id_premio_target,codice) values (81301,'0','KOP1')");
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,descrizione) values ('KOP1','Router K')");
        foreach (string s in new[] { "negozio1", "negozio2" })
        {
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione) values ('KOP1','Router K')");
            // negozio1 gets disponibilita 5 and negozio2 gets 3, each with arrivo 1.
            BaseDati.Esegui(s, "insert into magazzino(codice,disponibilita,arrivo) values ('KOP1'," + (s == "negozio1" ? 5 : 3) + ",1)");
        }
        DataRow r = new ordini_da_promo(BaseDati.ip, fx.negozi).creDtMag("81301").Rows[0];
        Assert.Equal("KOP1", r["codArt"]);
        // Totals are compared as strings: totGiac 5 + 3 = 8, and totInOrd 1 + 1 = 2.
        Assert.Equal("8", r["totGiac"]);
        Assert.Equal("2", r["totInOrd"]);
    }

    [Fact]
    public void Codici_gift_card_proseguono_dal_progressivo_piu_alto()
    {
        // Installation code '81' is given to negozio2, whose id "2" is passed below. The finally
        // block removes it even when the assertion fails.
        BaseDati.Esegui("negozio2", "insert into version(codice_installazione) values ('81')");
        BaseDati.Esegui("npuntocassa", "insert into giftcard_caricate(idgiftcard) values ('9900081000415')");
        try
        {
            // Asks for 2 codes and expects both to come after the highest stored code
            // 9900081000415, joined by a semicolon.
            Assert.Equal("9900081000429;9900081000436", new giftCard(BaseDati.ip, fx.negozi, fx.negozi).genera_idGiftCard("2", 2));
        }
        finally { BaseDati.Esegui("negozio2", "delete from version where codice_installazione='81'"); }
    }

    [Fact]
    public void Ricerca_fatture_immediate_con_i_dati_del_cliente()
    {
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,totlordo,concluso) values (81311,1,'FC','81311','2045-06-01',122,'SI')");
        BaseDati.Esegui("negozio1", "insert into fc(idfc,idco,idcentro,ragione_sociale,pi) values (81311,7,1,'Rossi Srl','01234567890')");
        // The document filter is passed as SQL text with a trailing space. Customer name and VAT
        // number come from the fc row that shares the invoice's id.
        DataRow r = new ordini(BaseDati.ip, false, fx.negozi).cerca_fc("81311", "", "", "SI", "01234567890", "carscar.documento='FC' ", "", "FC", "1", "P1", "NEGOZIO1").Rows[0];
        Assert.Equal("Rossi Srl", r["ragione_sociale"]);
        Assert.Equal("NEGOZIO1", r["nome_centro"]);
    }

    [Fact]
    public void Ricerca_documenti_del_negozio()
    {
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,c_ragionesociale,pagamento,concluso) values (81321,1,'DDT','81321','2045-07-02','Bianchi Spa','contanti','NO')");
        // Dates are yyyyMMdd strings, and 2045-07-02 falls inside 20450701–20450731. The filter is
        // again raw SQL text.
        DataTable dt = new ordini(BaseDati.ip, false, fx.negozi).cerca_doc_pdv("", "20450701", "20450731", "NO", "", "documento='DDT' ", "", "1", "P1", "NEGOZIO1");
        DataRow r = (DataRow)Assert.Single(dt.Rows);
        Assert.Equal("Bianchi Spa", r["c_ragionesociale"]);
        Assert.Equal("contanti", r["pagamento"]);
    }

    [Fact]
    public void Nota_di_credito_legata_ai_salvadanai_della_vendita()
    {
        BaseDati.Esegui("negozio1", "insert into salvadanai_vendite(codiceordine,idcentro,id_riga,id_salvadanaio) values (81331,1,1,4)");
        DataTable dt = new DataTable();
        // The column names end with an underscore. The row names shop, sale 81331, row 1 and
        // salvadanaio 4.
        foreach (string c in new[] { "puntovendita_", "codiceordine_", "id_riga_", "id_salvadanaio_" }) dt.Columns.Add(c);
        dt.Rows.Add("NEGOZIO1", "81331", "1", "4");
        new dettagli_doc(fx.negozi, BaseDati.ip).update_Dett_Documento_DK(dt, "81332");
        // The salvadanaio row of the sale is expected to carry the credit note id 81332 passed to
        // the method.
        Assert.Equal(81332, Convert.ToInt32(BaseDati.Valore("negozio1", "select id_notacredito from salvadanai_vendite where codiceordine=81331")));
    }

    [Fact]
    public void Costo_imei_venduto_aggiornato_sulla_vendita_e_sui_salvadanai()
    {
        BaseDati.Esegui("negozio1", "insert into imei_caricati(codice,imei,stato,id_doc,idcentro) values ('KCI1','IMKCI1',0,81341,1)");
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,datadoc) values (81341,1,'CO','2045-08-01')");
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,costo_ultimo,prezzo) values (81341,1,1,'KCI1',1,150,300)");
        // The formula 'C*0,1' with value 15 matches cost 150 × 0.1.
        BaseDati.Esegui("negozio1", "insert into salvadanai_vendite(codiceordine,idcentro,id_riga,id_salvadanaio,formula,valore) values (81341,1,1,6,'C*0,1',15)");
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(id,idcentro,id_riga,codice) values (81341,1,1,'KCI1')");

        ArrayList script = new ArrayList(), pdv = new ArrayList();
        // The IMEI list ends with a semicolon. The new cost of 200 is set on the instance before
        // the call, and script and pdv are passed by reference.
        new dettagli_doc(fx.negozi, BaseDati.ip) { cod_articolo = "KCI1", prezzo_acq = 200 }.aggiorna_costoimei("NEGOZIO1", "IMKCI1;", ref script, ref pdv);
        Assert.Equal(200m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select costo_ultimo from dettagli_carscar where codiceordine=81341")));
        // The sale row now costs 200, the salvadanaio is recomputed as 200 × 0.1 = 20, and the
        // sale's row in vendite_elaborazione_dettagli is expected to be removed.
        Assert.Equal(20m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select valore from salvadanai_vendite where codiceordine=81341")));
        Assert.Equal(0L, BaseDati.Valore("npuntocassa", "select count(*) from vendite_elaborazione_dettagli where id=81341"));
    }
}
