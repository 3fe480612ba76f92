/*
 * Exercises Zalrovia_APP on transfer requests between shops, the day's takings per shop and
 * takings grouped by article family. Each test first makes sure an operator exists through App. It
 * then seeds rows in the head-office schema npuntocassa and the shop schemas negozio1 and
 * negozio2, and checks the tables the methods return.
 */
using System;
using System.Configuration;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;

[Collection("db")]
public class O_AppTests
{
    readonly BaseDati fx;
    public O_AppTests(BaseDati fx) { this.fx = fx; }

    static Zalrovia_APP App(string idop)
    {
        // Using insert ... select from dual where not exists makes App idempotent: calling it
        // again with the same idop adds no second operator row and no second company link.
        Esegui("npuntocassa", "insert into operatori(idDip,software,nome,cognome,mansione,inservizio) select " + idop + ",1,'APP','O','VENDITORE','SI' from dual where not exists (select 1 from operatori where idDip=" + idop + ")");
        Esegui("npuntocassa", "insert into operatori_aziende(idDip,cod_azienda,azienda) select " + idop + ",'AZIENDA','AZIENDA' from dual where not exists (select 1 from operatori_aziende where idDip=" + idop + ")");
        // The port comes from the mysql_port key of the test configuration.
        return new Zalrovia_APP(ip, ConfigurationManager.AppSettings["mysql_port"]);
    }

    [Fact]
    public void Richiesta_di_trasferimento_vista_nel_dettaglio_e_annullata_dall_app()
    {
        Zalrovia_APP app = App("85001");
        // The request header is written both at head office and in the sending shop negozio2, with
        // source centre 2 and destination centre 1.
        foreach (string s in new[] { "npuntocassa", "negozio2" })
            Esegui(s, "insert into documenti_sospesi(id,idcentro,idcentrodestinazione,datadoc,stato) values (85001,2,1,'2085-01-02','APERTO')");
        Esegui("negozio2", "insert into dettagli_docsospesi(codiceordine,idcentro,codice,qta) values (85001,2,'O85001',3)");
        Esegui("negozio2", "insert into articolo(codice,descrizione) values ('O85001','CUFFIE O')");
        // Stock 4 is put in the destination shop negozio1. The detail row reports that stock, not
        // the requested quantity 3.
        Esegui("negozio1", "insert into magazzino(codice,disponibilita) values ('O85001',4)");

        // Destination centre 1 is shown by its shop name NEGOZIO1, not by its number.
        Assert.Equal("NEGOZIO1", app.dammi_richieste_trasferimento("85001").Select("id=85001")[0]["centroDest"]);
        DataRow riga = app.dammi_dettagli_richiestatrasferimento("85001", "85001", "2", "1").Rows[0];
        Assert.Equal("CUFFIE O", riga["descrizione"]);
        Assert.Equal(4, Convert.ToInt32(riga["disponibilita"]));
        // The cancel call returns the string 'True'. The new state is then checked in negozio2,
        // the shop that raised the request.
        Assert.Equal("True", app.annulla_richiesta_trasferimento("85001", "2", "85001"));
        Assert.Equal("ANNULLATO", Valore("negozio2", "select stato from documenti_sospesi where id=85001"));
    }

    [Fact]
    public void Incasso_del_giorno_dei_negozi_dell_operatore()
    {
        Zalrovia_APP app = App("85002");
        // Each shop gets one configurazioni row, with an empty tipo_prezzo, only if it has none
        // yet.
        foreach (string s in new[] { "negozio1", "negozio2" })
            Esegui(s, "insert into configurazioni(tipo_prezzo) select '' from dual where not exists (select * from configurazioni)");
        // Quantities are negative but totale is stored positive and already discounted. The
        // expected totals per shop, 19 and 7, are exactly these stored totale values.
        Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(idcentro,documento,codice,qta,prezzo,sconto,totale,datadoc) values (1,'CO','O85002',-2,10,1,19,'2085-01-03'),(2,'CO','O85002',-1,7,0,7,'2085-01-03')");

        DataTable incasso = app.dammi_incasso("85002", "03/01/2085");
        Assert.Equal(19d, Convert.ToDouble(incasso.Select("pdv='NEGOZIO1'")[0]["totale"]));
        Assert.Equal(7d, Convert.ToDouble(incasso.Select("pdv='NEGOZIO2'")[0]["totale"]));
    }

    [Fact]
    public void Incassato_per_famiglia_dei_negozi()
    {
        Esegui("negozio2", "insert into articolo(codice,descrizione,famiglia,target) values ('O85003','COVER O','COVER',0)");
        Esegui("negozio2", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (85003,2,'CO','2085-01-04','NO')");
        Esegui("negozio2", "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,prezzo,sconto) values (85003,2,'O85003',2,15,1)");

        // The sale exists only in negozio2, so the TOTALI row for IDCENTRO 2 carries the family
        // COVER of its single article.
        DataSet ds = App("85003").dammi_incassato_negozi_perclassificazione(fx.negozi, "04/01/2085");
        DataRow tot = ds.Tables["TOTALI"].Select("IDCENTRO='2'")[0];
        Assert.Equal("COVER", tot["famiglia"]);
        // 2 pieces at 15 with sconto 1 give 2 x 15 - 1 = 29, so the discount is taken once for the
        // line.
        Assert.Equal(29d, Convert.ToDouble(tot["totale"]));
        Assert.Equal("COVER O", ds.Tables["DETTAGLI"].Select("IDCENTRO='2'")[0]["descrizione"]);
    }
}
