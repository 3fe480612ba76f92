/*
 * Checks how Jit measures the consumption of articles flagged jit from NEGOZIO1's sales, and how
 * articolo lowers availability by it. Consumption over a period is read two ways, by shop list
 * with yyyyMMdd bounds and by company with DateTime bounds. Then getConsumo counts from a date and
 * updateDispo_articoloJit subtracts that count from stock.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class K_JitTests : B_Base
{
    public K_JitTests(BaseDati fx) : base(fx) { }

    [Fact]
    public void Consumo_jit_per_negozio_nel_periodo()
    {
        // The same jit article with last cost 24 in the central schema and in the shop.
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,descrizione,jit,costoultimo) values ('KJ1','Ricarica K 25','SI',24)");
        BaseDati.Esegui("negozio1", "insert into articolo(codice,descrizione,jit,costoultimo) values ('KJ1','Ricarica K 25','SI',24)");
        // A CO sale in February and an SC document in March.
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (81001,1,'CO','2043-02-10','NO'),(81002,1,'SC','2043-03-10','NO')");
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta) values (81001,1,1,'KJ1',3),(81002,1,1,'KJ1',5)");
        Jit j = new Jit(BaseDati.ip, fx.negozi, fx.negozi);

        // February only, for NEGOZIO1: 3 pieces, valued 3×24=72.
        DataRow r = j.getArticoliJit("20430201", "20430228", false, fx.negozi.Select("nomecentro='NEGOZIO1'").CopyToDataTable(), "").Select("codArt='KJ1'")[0];
        Assert.Equal(3, r["consumo0"]);
        Assert.Equal(72m, r["valore0"]);

        // By company over February and March: 3+5=8 pieces; importo holds the last cost 24.
        r = j.getArticoliJit("NEGOZIO 1 SRL", new DateTime(2043, 2, 1), new DateTime(2043, 3, 31), true).Select("codArt='KJ1'")[0];
        Assert.Equal(8, r["consumo0"]);
        Assert.Equal(24d, r["importo"]);

        // a cancelled receipt of the same day is not consumption
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (81003,1,'CO',curdate(),'NO'),(81004,1,'CO',curdate(),'SI')");
        // Of today's two receipts only 81003, not cancelled, counts: 4, not 4+2.
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta) values (81003,1,1,'KJ1',4),(81004,1,1,'KJ1',2)");
        Assert.Equal(4, j.getConsumo("1", "KJ1", DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy")));

        // the availability is the stock less the consumption
        BaseDati.Esegui("negozio1", "insert into magazzino(codice,Esistenza,Disponibilita) values ('KJ1',10,10)");
        // Stock 10 less consumption 4 leaves availability 6.
        new articolo(BaseDati.ip, fx.negozi, fx.negozi).updateDispo_articoloJit("1", "KJ1", "0", DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy"));
        Assert.Equal(6, Convert.ToInt32(BaseDati.Valore("negozio1", "select Disponibilita from magazzino where codice='KJ1'")));
    }
}
