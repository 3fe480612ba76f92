/*
 * Tests two library queries. The first compares a shop's stock journal for a period against
 * inventory counts taken at the start and end of that period. The second searches for an IMEI
 * across the other shops. Each test seeds rows whose ids and codes are in the 92000s before
 * calling the library.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;

/// <summary>Stock-journal comparison of a shop (magazzino) and the search of an IMEI in the other shops (imei).</summary>
[Collection("db")]
public class R_ArticoliMagazzinoTests : IDisposable
{
    readonly BaseDati fx;
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    /// <summary>
    /// Italian culture is set for each test, and Dispose restores the saved one. Any
    /// culture-dependent formatting in the library therefore runs as Italian without leaking into
    /// the next test.
    /// </summary>
    public R_ArticoliMagazzinoTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    [Fact]
    public void R_Confronto_del_giornale_con_gli_inventari_di_inizio_e_fine_periodo()
    {
        // Inventories: R92001 in NEGOZIO1 counts 5 at the end of January and 7 at the end of
        // February. R92002 counts 9, but only in NEGOZIO2. R92003 is a service article.
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(id,idcentro,magazzino,documento,datadoc,codice,qta) values " +
            "(92001,1,'NEGOZIO1','INV','2026-01-31','R92001',5),(92002,1,'NEGOZIO1','INV','2026-02-28','R92001',7),(92003,1,'NEGOZIO2','INV','2026-02-28','R92002',9);" +
            "insert into articolo(codice,descrizione,artservizio) values ('R92003','SERVIZIO R',1)");
        DataTable giornale = new DataTable();
        foreach (string c in new[] { "codice", "qta_carichi", "qta_scarichi" }) giornale.Columns.Add(c);
        // Journal lines: R92001 loads 3 and unloads 1, R92002 loads 2, and R92003 loads 4. Blank
        // cells are empty quantities.
        giornale.Rows.Add("R92001", "3", "");
        giornale.Rows.Add("R92001", "", "1");
        giornale.Rows.Add("R92002", "2", "");
        giornale.Rows.Add("R92003", "4", "");

        new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1).salva_confronto_giornalemagazzino(giornale, new DateTime(2026, 2, 1), new DateTime(2026, 2, 28), fx.negozio1);

        DataTable dt = BaseDati.Leggi("npuntocassa", "select codice,i2022,i2023,giornale from gm_finale order by codice");
        // Worked result: R92003 is absent because it is a service article. R92001 gets 5 from the
        // inventory before the period start, 7 from the one at its end, and 3 − 1 = 2 from the
        // journal. R92002 gets 0 and 0 because its only inventory belongs to the other shop.
        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal(new object[] { "R92001", 5, 7, 2 }, new object[] { dt.Rows[0][0], Convert.ToInt32(dt.Rows[0][1]), Convert.ToInt32(dt.Rows[0][2]), Convert.ToInt32(dt.Rows[0][3]) });
        Assert.Equal(new object[] { "R92002", 0, 0, 2 }, new object[] { dt.Rows[1][0], Convert.ToInt32(dt.Rows[1][1]), Convert.ToInt32(dt.Rows[1][2]), Convert.ToInt32(dt.Rows[1][3]) });
    }

    [Fact]
    public void R_Imei_trovato_negli_altri_negozi_con_il_documento_di_carico()
    {
        BaseDati.Esegui("negozio1", "insert into imei_caricati(codice,imei,stato,id_doc_carico,idcentro_carico) values ('R92004','359200000000011',1,92001,1)");
        imei i = new imei(fx.negozi, fx.negozi, BaseDati.ip);

        // The shop passed is the one searching. The result lists where else the IMEI was loaded,
        // with its load document id and centre returned as text.
        DataTable dt = i.cerca_imei_nonpresenteinmagazzino("359200000000011", "NEGOZIO2");

        Assert.Single(dt.Rows);
        Assert.Equal("NEGOZIO1", dt.Rows[0]["magazzino"]);
        Assert.Equal("92001", dt.Rows[0]["numerodocumento"]);
        Assert.Equal("1", dt.Rows[0]["idcentro"]);
        // From NEGOZIO1 itself the search is empty, since the only match is in that shop.
        Assert.Empty(i.cerca_imei_nonpresenteinmagazzino("359200000000011", "NEGOZIO1").Rows);
    }
}
