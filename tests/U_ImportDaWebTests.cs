/*
 * Tests how importDaWeb reads an order page's HTML into date, number, total and a row table.
 * Pagina builds one page around a number fragment, with a date span, a total heading and a two-row
 * table. The same page can therefore be read once as an order link and once as a request heading.
 * Italian culture is set per test and restored in Dispose.
 */
using System;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;

/// <summary>Reading a WindTre order page (the inner HTML of its body) into date, number, total and rows.</summary>
[Collection("db")]
public class U_ImportDaWebTests : IDisposable
{
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    public U_ImportDaWebTests(BaseDati fx) { System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    static string Pagina(string numero)
    {
        // The number fragment goes between the date and the total, where the parser looks for
        // either form.
        return "<div class=\"testata\"><span _ngcontent-c3=\"\">Data: 03/06/2094</span>" + numero
            + "<h1 _ngcontent-c3=\"\">Totale richiesta: € 1.234,50</h1></div>"
            + "<table class=\"ordine\"><thead><tr><th _ngcontent-c3=\"\">cod.</th><th _ngcontent-c3=\"\">descrizione</th><th _ngcontent-c3=\"\">qta ord</th>"
            + "<th _ngcontent-c3=\"\">Prezzo sing.</th><th _ngcontent-c3=\"\">Costo totale</th></tr></thead><tbody>"
            + "<tr class=\"riga\"><td _ngcontent-c3=\"\">U94041</td><td _ngcontent-c3=\"\">CAVO USB-C</td><td _ngcontent-c3=\"\">2</td><td _ngcontent-c3=\"\">€ 5.00</td><td _ngcontent-c3=\"\">€ 10.00</td></tr>"
            + "<tr class=\"riga\"><td _ngcontent-c3=\"\">U94042</td><td _ngcontent-c3=\"\">COVER</td><td _ngcontent-c3=\"\">1</td><td _ngcontent-c3=\"\">€ 1,224.50</td><td _ngcontent-c3=\"\">€ 1,224.50</td></tr>"
            + "</tbody></table>";
    }

    [Fact]
    public void U_Ordine_e_richiesta_di_credito_letti_dalla_pagina()
    {
        string data = "", numero = "", totale = "";
        // Date, number and total come back through the ref arguments; the returned table holds the
        // rows.
        DataTable dt = new importDaWeb(BaseDati.ip).elabora_html_wind3_orma(
            Pagina("<a ng-reflect-router-link=\"/display/orders/94041\" _ngcontent-c3=\"\">94041</a>"), ref data, ref numero, ref totale);
        Assert.Equal("03/06/2094", data);
        Assert.Equal("94041", numero);
        // The total keeps its Italian formatting, without the euro sign.
        Assert.Equal("1.234,50", totale);
        // Columns take the header cells' text, in page order.
        Assert.Equal(new[] { "cod.", "descrizione", "qta ord", "Prezzo sing.", "Costo totale" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(2, dt.Rows.Count);
        // Cells come back as the page's text unchanged, including the euro sign and the
        // English-style separators.
        Assert.Equal(new object[] { "U94042", "COVER", "1", "€ 1,224.50", "€ 1,224.50" }, dt.Rows[1].ItemArray);

        // When the number comes from a heading's title ("Richiesta - n. 94043"), it is returned
        // with an R prefix.
        new importDaWeb(BaseDati.ip).elabora_html_wind3_orma(Pagina("<h2 _ngcontent-c3=\"\" title=\"Richiesta - n. 94043\">Richiesta</h2>"), ref data, ref numero, ref totale);
        Assert.Equal("R94043", numero);
    }
}
