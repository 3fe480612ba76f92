/*
 * Tests loading a supplier delivery note (document type BF) for the W3 supplier, once through a
 * shop and once through the head office. Prepara seeds one schema with three things: the supplier
 * registry row (added only if no row has its pi value yet), the article, and a stock row at zero.
 * Righe builds the one-row grid that both load methods read: quantity 2, cost 10,50 and rate code
 * O22.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;

[Collection("db")]
public class O_W3Tests
{
    readonly BaseDati fx;
    public O_W3Tests(BaseDati fx) { this.fx = fx; }

    static DataTable Righe(string codice)
    {
        DataTable righe = new DataTable();
        foreach (string c in new[] { "codice", "descrizione", "iva_acquisto", "costo", "qta", "imei" }) righe.Columns.Add(c);
        righe.Rows.Add(codice, "ROUTER W3", "O22", "10,50", "2", "");
        return righe;
    }

    static void Prepara(string schema, string codice)
    {
        Esegui(schema, "insert into anagrafica(codice,tipo,RagioneSociale,pi) select '85001.0.1','FORNITORE','W3 SPA','13378520152' from dual where not exists (select 1 from anagrafica where pi='13378520152')");
        Esegui(schema, "insert into articolo(codice,descrizione) values ('" + codice + "','ROUTER W3')");
        Esegui(schema, "insert into magazzino(codice,disponibilita) values ('" + codice + "',0)");
    }

    [Fact]
    public void Bolla_w3_caricata_nel_negozio()
    {
        Prepara("negozio2", "O85011");
        string id = "";
        W3 w = new W3(ip, fx.negozi);
        // An empty return means the load succeeded. The id argument receives the new document's
        // id, which the next query uses. The number is passed as "W3/85011".
        Assert.Equal("", w.carica_documento_pdv("2", "NEGOZIO2", "negozio2", "W3/85011", "05/01/2085", Righe("O85011"), "5", "MARIO", null, true, ref id));
        // The slash in the supplier's number is stored as a dash.
        Assert.Equal("W3-85011", Valore("negozio2", "select numerodoc from carscar where documento='BF' and id=" + id));
        Assert.Equal(2, Convert.ToInt32(Valore("negozio2", "select disponibilita from magazzino where codice='O85011'")));
        // Loading the stored form "W3-85011" again is refused with the duplicate message, and
        // stock is not touched further.
        Assert.Equal("IMPOSSIBILE CONTINUARE - DOCUMENTO GIA' PRESENTE", w.carica_documento_pdv("2", "NEGOZIO2", "negozio2", "W3-85011", "05/01/2085", Righe("O85011"), "5", "MARIO", null, true, ref id));
    }

    [Fact]
    public void Bolla_w3_caricata_dalla_sede()
    {
        // The article and its zero stock row must exist in every schema, not just the receiving
        // shop.
        foreach (string s in schemi) Prepara(s, "O85012");
        // Both rows are inserted only when missing, so other tests that already created them are
        // not broken.
        Esegui("npuntocassa", "insert into tabella_iva(codice,aliquota) select 'O22',22 from dual where not exists (select 1 from tabella_iva where codice='O22')");
        Esegui("npuntocassa", "insert into tipo_movimenti(codice,descrizione,tipo,schermata,carico,esistenza,dispo,valcarico) select 'BF','Bolla fornitore','C','C','+','+','+','+' from dual where not exists (select 1 from tipo_movimenti where codice='BF')");
        string id = "", idcentro = "";
        Assert.Equal("", new W3(ip, fx.negozi).carica_documento_gest("NEGOZIO1", "W3-85012", "06/01/2085", Righe("O85012"), ref id, ref idcentro));
        DataRow doc = Leggi("npuntocassa", "select * from carscar where id=" + id + " and idcentro=" + idcentro).Rows[0];
        Assert.Equal("W3 SPA", doc["c_ragionesociale"]);
        // 2 × 10,50 = 21,00, plus 22 percent from rate O22 (4,62), gives the asserted gross total
        // of 25,62.
        Assert.Equal(25.62, Convert.ToDouble(doc["totlordo"]), 2);
        Assert.Equal(2, Convert.ToInt32(Valore("negozio1", "select disponibilita from magazzino where codice='O85012'")));
    }
}
