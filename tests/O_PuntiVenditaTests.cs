/*
 * Exercises puntiVendita on shop cash reports: till deposits, the takings safe and its
 * withdrawals, cash closures, payments by another method, returns and notes, cost of goods and
 * savings pots, and shop groups. Shops are named either by centre name (NEGOZIO1, NEGOZIO2) or by
 * schema. Dates are passed as yyyy-MM-dd or dd/MM/yyyy depending on the method.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;
using static BaseDati;

[Collection("db")]
public class O_PuntiVenditaTests
{
    readonly BaseDati fx;
    public O_PuntiVenditaTests(BaseDati fx) { this.fx = fx; }

    puntiVendita Pdv() { return new puntiVendita(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Versamenti_di_cassa_del_giorno()
    {
        Esegui("negozio2", "insert into versamenti(data,importo,misuratore,note) values ('2085-02-01 10:00:00',40,'RT1','O85021'),('2085-02-01 18:00:00',25.5,'RT2','O85022'),('2085-02-02 09:00:00',99,'RT1','O85023')");
        puntiVendita pv = Pdv();
        // The range covers one day, so only two of the three deposits are listed.
        Assert.Equal(2, pv.getElencoVersamentiCassa("2085-02-01", "2085-02-01", "NEGOZIO2").Rows.Count);
        // The day total with no till filter is 40 + 25.5 = 65.5. Passing RT1 keeps only the 40.
        Assert.Equal(65.5, pv.getTotVersamentiCassa("01/02/2085", "NEGOZIO2", ""));
        Assert.Equal(40d, pv.getTotVersamentiCassa("01/02/2085", "NEGOZIO2", "RT1"));
    }

    [Fact]
    public void Residuo_del_deposito_incassi_dopo_l_ultimo_prelievo()
    {
        // The first withdrawal comes from the drawer (daCassetto '1') with residuo 50. The second
        // is tied to closure 85002. The third, 12, has neither.
        Esegui("negozio2", "insert into prelievi(data,importo,idcassaeffettiva,idversamento,daCassetto,residuo) values ('2085-02-03 10:00:00',200,0,0,'1',50),('2085-02-03 19:00:00',30,85002,0,'0',0),('2085-02-03 19:10:00',12,0,0,'0',0)");
        puntiVendita pv = Pdv();
        Assert.Equal(80d, pv.getResiduo_DepositoIncassi("NEGOZIO2"));
        Assert.Equal(2, pv.getElencoPrelieviDeposito("NEGOZIO2", false, false).Rows.Count);
        // The last flag set to true adds one row to the list, going from 2 to 3.
        Assert.Equal(3, pv.getElencoPrelieviDeposito("NEGOZIO2", false, true).Rows.Count);
        Assert.Equal(2, pv.getMovimentiDepositoIncassi("2085-02-03", "2085-02-03", "NEGOZIO2", false, 0).Rows.Count);
        // Only the 12 withdrawal has daCassetto '0' and no closure id, and it is the single row
        // returned.
        Assert.Equal(12d, Convert.ToDouble(Assert.Single(pv.getElencoPrelieviCassa("03/02/2085", "03/02/2085", "NEGOZIO2", true, 0).Rows.Cast<DataRow>())["importo"]));
    }

    [Fact]
    public void Chiusura_successiva_e_prima_utile_dopo_un_prelievo()
    {
        Esegui("negozio2", "insert into cassaeffettiva(id,data) values (85141,'2085-04-01'),(85143,'2085-04-03')");
        puntiVendita pv = Pdv();
        // Closures exist on two days with a gap between them. The one after 85141 is 85143, and
        // asking for the first usable closure from the gap day also gives 85143.
        Assert.Equal(85143, Convert.ToInt32(pv.get_CassaEffettiva_successiva("NEGOZIO2", 85141).Rows[0]["id"]));
        Assert.Equal(85143, Convert.ToInt32(pv.get_primaCassaEffettiva_utile_("NEGOZIO2", "02/04/2085").Rows[0]["id"]));
    }

    [Fact]
    public void Corrispettivo_di_un_altro_pagamento_nella_giornata()
    {
        Esegui("negozio2", "insert into carscar(id,idcentro,documento,datadoc,pagamento,totalepag,pagamento2,totalepag2,altro_pagamento) values (85151,2,'CO','2085-04-05','altro pagamento',20,'',0,'satispay'),(85152,2,'CO','2085-04-05','contanti',5,'altro pagamento',15,'SATISPAY'),(85153,2,'CO','2085-04-05','altro pagamento',9,'',0,'PAYPAL')");
        // The method name is matched regardless of case and in both payment slots. 20 from the
        // first receipt plus 15 from the second slot of the second receipt gives 35, and the 9
        // paid by another method is left out.
        Assert.Equal(35f, Pdv().get_tot_corrispettivo_altro_pagamento_giornata(new DateTime(2085, 4, 5), ip, "negozio2", "SATISPAY"));
    }

    [Fact]
    public void Chiusura_di_cassa_con_prelievo_versato()
    {
        Esegui("negozio1", "insert into cassaeffettiva(id,data,fiscale_cassa) values (85031,'2085-02-04',120)");
        Esegui("negozio1", "insert into versamenti_chiusura(id,data,importo,note) values (85031,'2085-02-05 09:00:00',100,'BANCA O')");
        Esegui("negozio1", "insert into prelievi(data,importo,idcassaeffettiva,idversamento,daCassetto) values ('2085-02-04 20:00:00',100,85031,85031,'0')");
        // The withdrawal ties closure 85031 to deposit 85031 through idversamento, so the
        // deposit's note and amount show up in the closure row.
        DataRow r = Assert.Single(Pdv().getCassaEffettiva("", "", "NEGOZIO1", 85031).Rows.Cast<DataRow>());
        Assert.Equal("BANCA O", r["note_versamento"]);
        Assert.Equal(100d, Convert.ToDouble(r["importo_versamento"]));
    }

    [Fact]
    public void Resi_annullati_e_note_della_giornata()
    {
        foreach (string s in new[] { "npuntocassa", "negozio1" }) Esegui(s, "insert into articolo(codice,descrizione) values ('O85041','CAVO O')");
        Esegui("negozio1", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (85041,1,'RC','2085-02-06','NO'),(85042,1,'CO','2085-02-06','SI')");
        Esegui("negozio1", "insert into rc(idcarscar,nomeCognome,totbuono) values (85041,'ROSSI O',9.9)");
        Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,prezzo) values (85041,1,'O85041',1,9.9)");
        Esegui("negozio1", "insert into cassaeffettiva(data,nota) values ('2085-02-06','CASSETTO O')");
        puntiVendita pv = Pdv();
        // getResi returns the RC receipt with the name taken from rc. getAnnullati returns the one
        // receipt marked annullato SI.
        Assert.Equal("ROSSI O", Assert.Single(pv.getResi("2085-02-06", new VodaPcConnection.Connessione().connect_shop(ip, "negozio1")).Rows.Cast<DataRow>())["nomeCognome"]);
        Assert.Single(pv.getAnnullati("2085-02-06", new VodaPcConnection.Connessione().connect_shop(ip, "negozio1")).Rows);
        // The closure notes of the day come back as an ArrayList.
        Assert.Equal(new ArrayList { "CASSETTO O" }, pv.getNote("2085-02-06", ip, "negozio1"));
        // Position 1 of the returned list holds the article description of the return.
        Assert.Equal("CAVO O", pv.getDettResi("85041", ip, "negozio1")[1]);
    }

    [Fact]
    public void Costo_del_venduto_e_salvadanai_della_giornata()
    {
        Esegui("negozio1", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (85161,1,'CO','2085-04-10','NO'),(85162,1,'CO','2085-04-10','SI')");
        Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo) values (85161,1,'O85161',2,30),(85162,1,'O85161',1,99)");
        Esegui("negozio1", "insert into cassaeffettiva(data,importo) values ('2085-04-10',140)");
        Esegui("negozio1", "insert into salvadanai_vendite(codiceordine,idcentro,id_salvadanaio,salvadanaio,valore) values (85161,1,851,'O CASSETTO',4),(85161,1,851,'O CASSETTO',6),(85162,1,851,'O CASSETTO',50)");
        puntiVendita pv = Pdv();
        // Index 1 holds the closure amount 140. Index 2 holds the cost of goods, 2 x 30 = 60 from
        // the valid receipt, leaving out the 99 of the cancelled one.
        ArrayList cu = pv.get_cassa_totcu("2085-04-10", new VodaPcConnection.Connessione().connect_shop(ip, "negozio1"));
        Assert.Equal(140d, Convert.ToDouble(cu[1]));
        Assert.Equal(60d, Convert.ToDouble(cu[2]));
        // Pot values 4 and 6 of the valid receipt are summed to 10 in a single row. The 50 on the
        // cancelled receipt is excluded.
        DataRow promo = Assert.Single(pv.get_promo("2085-04-10", new VodaPcConnection.Connessione().connect_shop(ip, "negozio1")).Rows.Cast<DataRow>());
        Assert.Equal(10d, Convert.ToDouble(promo["valore"]));
    }

    [Fact]
    public void Negozi_attivi_dei_gruppi()
    {
        puntiVendita pv = Pdv();
        // inserisciGruppoPDV returns the new group id as a string, which is used in the filter
        // expressions below.
        string id = pv.inserisciGruppoPDV("", "O SUD", "2", "NEGOZIO2");
        Assert.Single(pv.dammi_gruppi().Select("id_gruppo=" + id));
        Assert.Equal("NEGOZIO2", Assert.Single(pv.get_pdv_gruppo(id, false).Rows.Cast<DataRow>())["nomecentro"]);
        // The group is removed at the end so it does not stay in the shared schema.
        pv.elimina_gruppopdv(id);
    }
}
