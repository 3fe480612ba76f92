/*
 * Xunit tests in the shared "db" collection that seed rows with BaseDati.Esegui and then check the
 * readers in vendite_precalcolate against them. They cover the daily closing built from
 * pre-processed sales, one shop's voids, cash float, vouchers and withdrawals, and the sales
 * search with its customer and IMEI filters. The constructor sets the it-IT culture before each
 * test, so every date passed to the readers is a dd/MM/yyyy string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlraLix;
using AlraLix.vendite_precalcolate;
using Xunit;

[Collection("db")]
public class E_VenditePrecalcolateTests
{
    readonly BaseDati fx;

    /// <summary>
    /// Xunit supplies the collection fixture and builds a new instance for each test, so the
    /// culture is set again before every test.
    /// </summary>
    public E_VenditePrecalcolateTests(BaseDati fx)
    {
        this.fx = fx;
        E_Dati.Italiano();
    }

    /// <summary>
    /// Adds one pre-processed sale line to npuntocassa for shop 1 (idcentro 1, NEGOZIO1), with
    /// numerodoc equal to id. The extra argument is always appended after a comma, so every call
    /// must pass at least one column. Quantity and price are concatenated with the current it-IT
    /// culture, and each call passes whole numbers, so no decimal comma reaches the SQL.
    /// </summary>
    static void Elaborata(int id, int riga, string doc, string data, string codice, double qta, double prezzo, string extra)
    {
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=" + id + ",idcentro=1,id_riga=" + riga + ",magazzino='NEGOZIO1',documento='" + doc +
            "',numerodoc='" + id + "',datadoc='" + data + "',codice='" + codice + "',qta=" + qta + ",prezzo=" + prezzo + "," + extra);
    }

    [Fact]
    public void Chiusura_del_giorno_dal_registro_corrispettivi()
    {
        BaseDati.Esegui("npuntocassa", "insert into articolo set codice='E3101',descrizione='COVER',scontrino='SI'");
        // Receipt 3101 has two lines that both carry the receipt total of 50 and the 30 cash plus
        // 20 debit-card split. 3102 is a return on the same day, and 3103 falls on 2 March,
        // outside the range queried below.
        Elaborata(3101, 1, "CO", "2024-03-01", "E3101", -2, 10, "totale=50,pag1='contanti',tot_pag1=30,pag2='bancomat',tot_pag2=20,scontrino=1,codiva='22',iva=22");
        Elaborata(3101, 2, "CO", "2024-03-01", "E3101", -1, 30, "totale=50,pag1='contanti',tot_pag1=30,pag2='bancomat',tot_pag2=20,scontrino=1,codiva='22',iva=22");
        Elaborata(3102, 1, "RC", "2024-03-01", "E3101", 1, 10, "totale=-10,scontrino=1,codiva='22',iva=22");
        Elaborata(3103, 1, "CO", "2024-03-02", "E3101", -1, 99, "totale=99,pag1='contanti',tot_pag1=99,scontrino=1,codiva='22',iva=22");
        BaseDati.Esegui("negozio1", "insert into cassaeffettiva set id=3101,data='2024-03-01',importo=130,importoPC=130,fondocassa=100,prelievo=30");

        // Three rows are expected for 1 March: the two lines of 3101 and the return 3102.
        Assert.Equal(3, new vendite_(BaseDati.ip, fx.negozi).dammi_corrispettivi("01/03/2024", "01/03/2024", new List<string> { "NEGOZIO1" }).Rows.Count);

        List<vendite_calcolo> giorni = new vendite_calcolo(BaseDati.ip, fx.negozi).calcola_vendite_giorno("01/03/2024", "01/03/2024",
            new List<string> { "NEGOZIO1" }, null, null, null, new vendite_calcolo_colonne());

        vendite_calcolo g = Assert.Single(giorni);
        Assert.Equal("01/03/2024", g.data);
        // 3101 counts as one operation although it has two lines, and the return 3102 counts once
        // in numresi.
        Assert.Equal(1, g.numoperazioni);
        Assert.Equal(1, g.numresi);
        // The header total of 50 is counted once, not once for each of its two lines.
        Assert.Equal(50.0, g.totincassi);
        Assert.Equal(30.0, g.contanti);
        Assert.Equal(20.0, g.bancomat);
        // The pos figure is expected to equal the 20 paid by debit card.
        Assert.Equal(20.0, g.pos);
        Assert.Equal(50.0, g.totale_corrispettivi);
        // Both figures are checked against the seeded cassaeffettiva row (importo 130, fondocassa
        // 100, prelievo 30).
        Assert.Equal(130.0, g.fondocassa_confermato);
        Assert.Equal(100.0, g.fondocassa_finale);
        // An empty DataTable in the fifth argument is expected to give the same total as null.
        Assert.Equal(50.0, Assert.Single(new vendite_calcolo(BaseDati.ip, fx.negozi).calcola_vendite_giorno("01/03/2024", "01/03/2024",
            new List<string> { "NEGOZIO1" }, null, new DataTable(), null, new vendite_calcolo_colonne())).totincassi);

        // a second payment without its amount stops the report instead of leaving the day out
        Elaborata(3104, 1, "CO", "2024-03-04", "E3101", -1, 10, "totale=10,pag1='contanti',tot_pag1=5,pag2='bancomat',tot_pag2=null,scontrino=1,codiva='22',iva=22");
        // Only receipt 3104 is dated 4 March, so the exception can come only from its missing
        // tot_pag2.
        Assert.ThrowsAny<Exception>(() => new vendite_calcolo(BaseDati.ip, fx.negozi).calcola_vendite_giorno("04/03/2024", "04/03/2024",
            new List<string> { "NEGOZIO1" }, null, null, null, new vendite_calcolo_colonne()));
    }

    [Fact]
    public void Annulli_fondocassa_buoni_e_prelievi_di_un_negozio()
    {
        // The receipt is dated 5 March, and its void is logged the next day in log_annulliresi.
        E_Dati.Testata("negozio2", 3201, 2, "CO", "2024-03-05", "annullato='SI',totlordo=40,fiscale_annullato=40");
        E_Dati.Riga("negozio2", 3201, 2, 1, "E3201", 1, 40, 0);
        BaseDati.Esegui("negozio2", "insert into log_annulliresi set data_movimento='2024-03-06 10:00:00',tipo='A',totale=40,id_carscar=3201,idcentro_carscar=2");
        BaseDati.Esegui("negozio2", "insert into cassaeffettiva set id=3201,data='2024-03-05',importo=90,fondocassa=60");
        BaseDati.Esegui("negozio2", "insert into prelievi set data='2024-03-05 18:00:00',importo=30,idcassaeffettiva=0");
        BaseDati.Esegui("negozio2", "insert into rc set cbuono='B3201',invalidato_data='2024-03-05 12:00:00'");
        BaseDati.Esegui("negozio2", "insert into rc set cbuono='B3202',invalidato_data='2024-03-06 17:30:00'");
        DataTable annullati = new DataTable(), dettagli = new DataTable(), cassa = new DataTable(), buoni = new DataTable(), prelievi = new DataTable();

        // The caller creates the five tables, and the method fills them in place.
        new vendite_(BaseDati.ip, fx.negozi).dammi_annullati_fondocassa_buoni("05/03/2024", "06/03/2024", "negozio2", "NEGOZIO2", annullati, dettagli, cassa, buoni, prelievi);

        DataRow a = Assert.Single(annullati.Rows.Cast<DataRow>());
        // Both dates come back as yyyyMMdd strings: the void date from the log and the sale date
        // from the receipt header.
        Assert.Equal("20240306", a["dataannullo"].ToString());
        Assert.Equal("20240305", a["datavendita"].ToString());
        Assert.Single(dettagli.Rows.Cast<DataRow>());
        DataRow c = Assert.Single(cassa.Rows.Cast<DataRow>());
        // The 30 withdrawn on 5 March shows up on the day's cash row, tagged with the shop's
        // magazzino.
        Assert.Equal(30.0, Convert.ToDouble(c["prelievi"]));
        Assert.Equal("NEGOZIO2", c["magazzino"]);
        // Both vouchers count, since they were invalidated on 5 and 6 March, both within the
        // range.
        Assert.Equal(2, buoni.Rows.Count);
        Assert.Equal(30.0, Convert.ToDouble(Assert.Single(prelievi.Rows.Cast<DataRow>())["importo"]));
    }

    [Fact]
    public void Ricerca_vendite_con_i_dati_del_cliente()
    {
        BaseDati.Esegui("npuntocassa", "insert into articolo set codice='E3301',descrizione='AURICOLARI',famiglia='AUDIO'");
        BaseDati.Esegui("npuntocassa", "insert into contatti set id=3301,idcentro=1,nome='GINO',cognome='NERI',cf='NREGNI'");
        // Sale 3302 points to contact 3399, which is never inserted, so the surname filter must
        // leave it out.
        Elaborata(3301, 1, "CO", "2024-03-10", "E3301", -1, 25, "target=0,idcontatto=3301,idcentro_contatto=1,idoperatore='4'");
        Elaborata(3302, 1, "CO", "2024-03-10", "E3302", -1, 25, "target=0,idcontatto=3399,idcentro_contatto=1");
        vendite_ricerca r = new vendite_ricerca(BaseDati.ip, fx.negozi);
        r.da = "10/03/2024";
        r.a = "10/03/2024";
        r.cliente = "NERI";

        // The customer filter on "NERI" keeps only sale 3301.
        DataRow v = Assert.Single(r.dammi_vendite(true, null).Rows.Cast<DataRow>());

        // The customer column joins first name and surname with a space.
        Assert.Equal("GINO NERI", v["cliente"]);
        Assert.Equal(25.0, Convert.ToDouble(v["prezzo"]));

        // the IMEI filter keeps a line's matching codes, and none when the match spans two codes
        Elaborata(3303, 1, "CO", "2024-03-11", "E3301", -1, 25, "target=0,imei='AB12;CD34;AB56'");
        vendite_ricerca per_imei = new vendite_ricerca(BaseDati.ip, fx.negozi);
        per_imei.da = "11/03/2024";
        per_imei.a = "11/03/2024";
        // The lowercase "ab" still matches AB12 and AB56, and CD34 is dropped from the returned
        // codes.
        per_imei.imei = "ab";
        Assert.Equal("AB12;AB56", Assert.Single(per_imei.dammi_vendite(true, null).Rows.Cast<DataRow>())["imei"]);
        // "12;CD" crosses the separator between AB12 and CD34, so the row is still returned but
        // its IMEI text is empty.
        per_imei.imei = "12;CD";
        Assert.Equal("", Assert.Single(per_imei.dammi_vendite(true, null).Rows.Cast<DataRow>())["imei"]);
    }
}
