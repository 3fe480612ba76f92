/*
 * Checks two readers of the savings pots recorded on sales: the app's per-shop totals and details,
 * and the HTML of the day's closings. Vendita seeds one sale with its pot. It uses the same id for
 * the pot and the document, and "G" plus that id as the article code.
 */
using System;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;

/// <summary>Jobs that read the savings pots (salvadanai) of the sales.</summary>
[Collection("db")]
public class G_SalvadanaiTests
{
    readonly BaseDati fx;
    public G_SalvadanaiTests(BaseDati fx) { this.fx = fx; E_Dati.Italiano(); }

    static void Vendita(int id, string data, string titolo, double valore)
    {
        // The pot is defined in both databases, while the sale and the pot's value exist only in
        // negozio1.
        foreach (string s in new[] { "npuntocassa", "negozio1" })
            BaseDati.Esegui(s, "insert into tabella_salvadanai set id=" + id + ",titolo='" + titolo + "',valore='+'");
        E_Dati.Testata("negozio1", id, 1, "CO", data, "idoperatore=3,operatore='ANNA'");
        E_Dati.Riga("negozio1", id, 1, 1, "G" + id, 1, 50, 0);
        BaseDati.Esegui("negozio1", "insert into salvadanai_vendite set codiceordine=" + id + ",idcentro=1,id_riga=1,id_salvadanaio=" + id + ",valore=" + valore + ",datavendita='" + data + "'");
    }

    [Fact]
    public void Salvadanai_delle_vendite_per_negozio_nell_app()
    {
        Vendita(97301, "2061-06-03", "G97 ASSICURAZIONI", 8);

        // Dates are passed day first, and the MySQL port is read from the app settings.
        DataSet ds = new Zalrovia_APP(BaseDati.ip, System.Configuration.ConfigurationManager.AppSettings["mysql_port"]).dammi_salvadanaivendite("03/06/2061", "03/06/2061", fx.negozi);

        DataRow tot = Assert.Single(ds.Tables["TOTALI"].Select("id_salvadanaio=97301"));
        // The totals row must show one movement of value 8, for NEGOZIO1.
        Assert.Equal("G97 ASSICURAZIONI|8|1|NEGOZIO1", tot["salvadanaio"] + "|" + Convert.ToDouble(tot["totale"]) + "|" + tot["movimenti"] + "|" + tot["magazzino"]);
        DataRow det = Assert.Single(ds.Tables["DETTAGLI"].Select("id_salvadanaio=97301"));
        // The detail row carries the article code written by Riga and the operator set on the
        // header.
        Assert.Equal("G97301|ANNA", det["codice"] + "|" + det["operatore"]);
    }

    [Fact]
    public void Chiusure_del_giorno_con_una_colonna_per_salvadanaio()
    {
        Vendita(97311, "2061-06-04", "G97 FINANZIAMENTI", 12);

        string html = new UtilityServer(BaseDati.ip, fx.negozi, fx.negozi).prepara_html_chiusure(new DateTime(2061, 6, 4), 0, true);

        Assert.Contains("<td><strong> G97 FINANZIAMENTI</strong></td>", html);
        // The pot's value of 12 appears with two decimals and a comma.
        Assert.Contains("<td  align='right'> 12,00</td>", html);
    }
}
