/*
 * Runs RegistroCorrispettivi end to end: insert a register header, add detail rows from a table,
 * read them back, list registers and list years per shop and centrally. It also checks that ids
 * above 32767 survive, in the shop table and in the central `sql` log.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class B_RegistroCorrispettiviTests : B_Base
{
    public B_RegistroCorrispettiviTests(BaseDati fx) : base(fx) { }

    [Fact]
    public void Registro_corrispettivi_stampato_salvato_e_riletto()
    {
        DataTable dt = new DataTable();
        foreach (string c in new[] { "totale", "iva", "datadoc2", "fattureda", "fatturea" }) dt.Columns.Add(c);
        dt.Rows.Add("24,00", "22", "20310203", "", "");
        // The second row carries VAT code "22 FATTURE" and invoice range 1 to 3, and its "30,00"
        // is read back as importo 30 under that code.
        dt.Rows.Add("30,00", "22 FATTURE", "20310203", "1", "3");
        RegistroCorrispettivi reg = new RegistroCorrispettivi(BaseDati.ip, fx.negozi);
        long id = reg.InserisciRegistro(fx.negozio2, "20310201", "20310228", new DateTime(2031, 3, 1), "mario", 1, 2, "2", "2031");
        Assert.True(id > 0);
        reg.InserisciRegistroDettaglio(fx.negozio2, id, dt);
        DataTable righe = reg.GetRegistroCorrispettivi(fx.negozio2, id);
        Assert.Equal(2, righe.Rows.Count);
        Assert.Equal("20310203", righe.Rows[0]["datadoc2"].ToString());
        Assert.Equal(30m, Convert.ToDecimal(righe.Select("codiceiva='22 FATTURE'")[0]["importo"]));
        Assert.Single(reg.Elenco(fx.negozio2).Select("id=" + id));
        Assert.True(Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from `sql` where `sql` like '%registro_corrispettivi_dettagli%'")) >= 2);
        // GetAnni_pdv reads years from the shop's carscar (2033), and GetAnni reads them from the
        // central one (2034).
        BaseDati.Esegui("negozio2", "insert into carscar(id,idcentro,documento,datadoc) values (64901,2,'CO','2033-04-04')");
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,datadoc) values (64902,2,'CO','2034-04-04')");
        Assert.Single(reg.GetAnni_pdv(fx.negozio2).Select("anno=2033"));
        Assert.Single(reg.GetAnni().Select("anno=2034"));

        // registers of a shop whose tables are past 32767 rows keep their ids and their copies
        BaseDati.Esegui("negozio1", "alter table registro_corrispettivi auto_increment=40000;alter table registro_corrispettivi_dettagli auto_increment=40000");
        long grande = reg.InserisciRegistro(fx.negozio1, "20310301", "20310331", new DateTime(2031, 4, 1), "mario", 1, 1, "3", "2031");
        Assert.True(grande >= 40000);
        reg.InserisciRegistroDettaglio(fx.negozio1, grande, dt);
        Assert.Equal(2, reg.GetRegistroCorrispettivi(fx.negozio1, grande).Rows.Count);
        // Exactly one logged insert for the large id is expected in the central `sql` table.
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from `sql` where `sql` like 'insert into registro_corrispettivi (id,%" + grande + "%'")));
    }
}
