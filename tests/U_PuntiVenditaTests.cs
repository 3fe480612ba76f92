/*
 * Checks a shop's day figures from puntiVendita: two receipts and their promotion rows are seeded
 * in negozio1, then the DK pair and the premi value are read over a shop connection under Italian
 * culture.
 */
using System;
using System.Collections;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;
using static BaseDati;

/// <summary>A shop's day: promotion contributions of its sales (DK and discounts given).</summary>
[Collection("db")]
public class U_PuntiVenditaTests : IDisposable
{
    readonly BaseDati fx;
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    /// <summary>
    /// xUnit builds a new instance for each test, so Italian culture is set before every test and
    /// restored by Dispose afterwards.
    /// </summary>
    public U_PuntiVenditaTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    [Fact]
    public void U_Dk_e_premi_della_giornata()
    {
        // Receipt 94052 is annulled ('SI'), so the expected figures come from receipt 94051 alone.
        Esegui("negozio1", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (94051,1,'CO','2094-05-10','NO'),(94052,1,'CO','2094-05-10','SI')");
        Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,prezzo,sconto,costo_ultimo,id_premio,id_sotto_premio) values "
            + "(94051,1,'U94051',2,100,10,30,94051,94051),(94051,1,'U94052',1,0,0,0,94051,94052),(94052,1,'U94051',5,100,0,30,94051,94051),(94052,1,'U94052',1,0,0,0,94051,94052)");
        Esegui("negozio1", "insert into contributo_premio(id,id_premio,titolo,valore,dk) values (94051,94051,'U DK',5,'SI'),(94052,94051,'U SCONTO',-7,'NO')");
        puntiVendita pv = new puntiVendita(ip, fx.negozi, fx.negozi);
        using (MySqlConnection conn = new Connessione().connect_shop(ip, "negozio1"))
        {
            ArrayList dk = pv.get_situazione_dk_("2094-05-10", conn);
            // Two units at 100 with sconto 10 give 180, and two units at costo_ultimo 30 give 60.
            Assert.Equal(180d, Convert.ToDouble(dk[0]));
            Assert.Equal(60d, Convert.ToDouble(dk[1]));
            // This matches the -7 of the dk 'NO' row, returned as a positive 7.
            Assert.Equal(7d, Convert.ToDouble(pv.get_situazione_premi("2094-05-10", conn)));
        }
    }
}
