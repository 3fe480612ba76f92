using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class B_RegistroCorrispettiviTests
{
    readonly BaseDati fx;
    public B_RegistroCorrispettiviTests(BaseDati fx) { this.fx = fx; }

    static void Vendita(int id, string data, string codice, int qta, decimal prezzo, decimal sconto)
    {
        BaseDati.Esegui("negozio2", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,annullato,magazzino) values (" + id + ",2,'CO','" + id + "','" + data + "','NO','NEGOZIO2')");
        BaseDati.Esegui("negozio2", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,prezzo,sconto,codice_iva,iva,scontrino) values (" + id + ",2,1,'" + codice + "'," + qta + "," + prezzo + "," + sconto + ",'22',22,'SI')");
    }

    [Fact]
    public void Corrispettivi_calcolati_per_giorno_e_iva_poi_registrati()
    {
        BaseDati.Esegui("negozio2", "insert into articolo(codice,descrizione,artservizio,scontrino,famiglia) values ('RC1','Cover',0,'SI','ACCESSORI')");
        Vendita(7701, "2031-02-03", "RC1", 2, 10, 1);
        Vendita(7702, "2031-02-03", "RC1", 1, 5, 0);
        Vendita(7703, "2031-02-03", "RC1", 1, 30, 0);
        BaseDati.Esegui("negozio2", "insert into fc(idco,idcentro) values (7703,2)");
        RegistroCorrispettivi reg = new RegistroCorrispettivi(BaseDati.ip, fx.negozi);

        DataTable dt = reg.Elenco("20310201", "20310228", fx.negozio2, false);
        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal("22", dt.Rows[0]["iva"].ToString());
        Assert.Equal(24m, Convert.ToDecimal(dt.Rows[0]["totale"]));
        Assert.Equal("22 FATTURE", dt.Rows[1]["iva"].ToString());
        Assert.Equal(30m, Convert.ToDecimal(dt.Rows[1]["totale"]));

        dt.Columns.Add("fattureda"); dt.Columns.Add("fatturea");
        long id = reg.InserisciRegistro(fx.negozio2, "20310201", "20310228", new DateTime(2031, 3, 1), "mario", 1, 2, "2", "2031");
        Assert.True(id > 0);
        reg.InserisciRegistroDettaglio(fx.negozio2, id, dt);
        DataTable righe = reg.GetRegistroCorrispettivi(fx.negozio2, id);
        Assert.Equal(2, righe.Rows.Count);
        Assert.Equal("20310203", righe.Rows[0]["datadoc2"].ToString());
        Assert.Single(reg.Elenco(fx.negozio2).Select("id=" + id));
        Assert.Single(reg.GetAnni_pdv(fx.negozio2).Select("anno=2031"));
        Assert.True(Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from `sql` where `sql` like '%registro_corrispettivi_dettagli%'")) >= 2);
    }

    [Fact]
    public void Corrispettivi_saltati_dopo_avvio_registratore_telematico()
    {
        BaseDati.Esegui("negozio1", "insert into configurazioni(start_rt) values ('2032-07-01')");
        BaseDati.Esegui("negozio1", "insert into articolo(codice,descrizione,artservizio,scontrino) values ('RC2','Vetro',0,'SI')");
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,annullato) values (7801,1,'CO','1','2032-07-05','NO')");
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,prezzo,sconto,codice_iva,iva,scontrino) values (7801,1,1,'RC2',1,8,0,'22',22,'SI')");
        RegistroCorrispettivi reg = new RegistroCorrispettivi(BaseDati.ip, fx.negozi);
        Assert.Single(reg.Elenco("20320701", "20320731", fx.negozio1, false).Rows);
        Assert.False(reg.rt_presente);
        Assert.Empty(reg.Elenco("20320702", "20320731", fx.negozio1, false).Rows);
        Assert.True(reg.rt_presente);
        Assert.Single(reg.Elenco("20320702", "20320731", fx.negozio1, true).Rows);
    }
}
