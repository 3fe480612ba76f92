/*
 * Covers target_statistiche, namely production per target over a period, reloading a saved
 * elaboration, and evaluating a prize formula. The same file also holds the pivot table of
 * targetdipendenti_statistiche. Each target_statistiche test seeds its own rows in npuntocassa
 * with ids used nowhere else, then checks the values read back. The formula test needs no data.
 * The pivot test works on a DataTable built in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;

[Collection("db")]
public class E_TargetStatisticheTests
{
    readonly BaseDati fx;
    readonly target_statistiche ts;

    public E_TargetStatisticheTests(BaseDati fx)
    {
        this.fx = fx;
        E_Dati.Italiano();
        ts = new target_statistiche(BaseDati.ip, fx.negozi, fx.negozi);
    }

    [Fact]
    public void Produzione_premi_per_periodo_e_negozio()
    {
        // Target 9041 lies inside April; target 9042 runs into May.
        BaseDati.Esegui("npuntocassa", "insert into premi set id=9041,titolo='TARGET APRILE',target=1,data_dal='2024-04-01',data_al='2024-04-30'");
        BaseDati.Esegui("npuntocassa", "insert into premi set id=9042,titolo='TARGET APRILE-MAGGIO',target=1,data_dal='2024-04-01',data_al='2024-05-31'");
        BaseDati.Esegui("npuntocassa", "insert into gruppi_target set id=94101,id_target=9041,gruppo='MOBILE',id_gruppo_padre=94100");
        // Target 9041 produces 300 for magazzino 1 and 100 for magazzino 2. Target 9042 produces
        // 50 for magazzino 1.
        BaseDati.Esegui("npuntocassa", "insert into target_elaborazione_produzione set id_elaborazione=9410,id_target=9041,id_magazzino=1,id_pista=94101,totale_produzione=300");
        BaseDati.Esegui("npuntocassa", "insert into target_elaborazione_produzione set id_elaborazione=9410,id_target=9041,id_magazzino=2,id_pista=94101,totale_produzione=100");
        BaseDati.Esegui("npuntocassa", "insert into target_elaborazione_produzione set id_elaborazione=9420,id_target=9042,id_magazzino=1,id_pista=94101,totale_produzione=50");

        // The test expects one row. The list {1} drops the 100 of magazzino 2, and target 9042 is
        // left out because its span goes past the requested period. The parent group 94100 comes
        // from gruppi_target through pista 94101.
        DataTable dt = ts.dammi_produzione_target("01/04/2024", "30/04/2024", new List<int> { 1 });

        DataRow r = Assert.Single(dt.Rows.Cast<DataRow>());
        Assert.Equal("TARGET APRILE", r["target"]);
        Assert.Equal(300.0, Convert.ToDouble(r["totale_produzione"]));
        Assert.Equal("94100", r["id_gruppo_padre"].ToString());
    }

    [Fact]
    public void Rilettura_di_una_elaborazione_salvata()
    {
        BaseDati.Esegui("npuntocassa", "insert into premi set id=9051,titolo='TARGET MAGGIO',target=1,data_dal='2024-05-01',data_al='2024-05-31'");
        BaseDati.Esegui("npuntocassa", "insert into target_elaborazione set id=9510,id_premio=9051,ultima_elaborazione='2024-05-15 08:00:00',azienda='AZIENDA'");
        // Pista totals are stored as formatted text with thousands dot, decimal comma and euro
        // sign.
        BaseDati.Esegui("npuntocassa", "insert into target_elaborazione_dtcalcolo set id_elaborazione=9510,idcentro='1',idgruppo='95101',is_gruppo='',pista='MOBILE',totalepista='1.250,00 €'");
        BaseDati.Esegui("npuntocassa", "insert into target_elaborazione_dtcalcolo set id_elaborazione=9510,idcentro='2',idgruppo='95101',is_gruppo='',pista='MOBILE',totalepista='80,00 €'");
        BaseDati.Esegui("npuntocassa", "insert into target_elaborazione_totalipiste set id_elaborazione=9510,idcentro=1,pdv='NEGOZIO1',idgruppo=95102,id_gruppo_padre=95101,totale=4,valenza_servizio='2,5'");
        BaseDati.Esegui("npuntocassa", "insert into target_elaborazione_totalipiste set id_elaborazione=9510,idcentro=1,pdv='NEGOZIO1',idgruppo=95101,id_gruppo_padre=0,totale=2,valenza_servizio='1'");

        DataRow r = Assert.Single(ts.carica_datatable_elaborazione("9510", "1", false, true).Rows.Cast<DataRow>());
        Assert.Equal("TARGET MAGGIO", r["titolo"]);
        Assert.Equal("1.250,00", r["totale_pista"]);
        // Both totalipiste rows of elaboration 9510 are returned.
        Assert.Equal(2, ts.carica_elaborazione_macro_target("9510", "").Rows.Count);
        // Mode 0 sums the totale of group 95101 and of its child 95102: 2 + 4 = 6.
        Assert.Equal(6.0, Convert.ToDouble(ts.carica_pdv_macro_target("9510", "95101", 0).Rows[0]["attivazioni"]));
        // Mode 1 weights each total by its comma-decimal valenza_servizio: 4 × 2,5 + 2 × 1 = 12.
        Assert.Equal(12.0, Convert.ToDouble(ts.carica_pdv_macro_target("9510", "95101", 1).Rows[0]["valenza"]));
    }

    [Fact]
    public void Formula_del_premio_con_le_costanti_del_target()
    {
        // CB base, CN activations, CNP (written CP) projected activations, PS threshold prize
        Assert.Equal(47.5, ts.calcola_formula_target("CB*CN+PS/2", 4, 10, 0, 15), 6);
        // The constant name is accepted in lower case: CNP 10 / 4 = 2.5.
        Assert.Equal(2.5, ts.calcola_formula_target("cnp/4", 0, 0, 10, 0), 6);
        // a formula that does not parse gives 0
        Assert.Equal(0.0, ts.calcola_formula_target("CB*(", 4, 10, 0, 15));
    }
}

/// <summary>
/// Tests the pivot that turns one row per operator and service into one row per service with a
/// column for each operator.
/// </summary>
[Collection("db")]
public class E_TargetDipendentiTests
{
    readonly BaseDati fx;

    public E_TargetDipendentiTests(BaseDati fx)
    {
        this.fx = fx;
    }

    [Fact]
    public void Attivazioni_per_pista_con_una_colonna_per_operatore()
    {
        DataTable dt = new DataTable();
        foreach (string c in new[] { "id_operatore", "operatore", "id_pista", "id_servizio", "id_pista_padre", "pista_padre", "pista", "servizio", "attivazioni" })
            dt.Columns.Add(c);
        // ANNA VERDI has only SIM 10 (3 activations). LUCA NERI has SIM 10 (1) and SIM 20 (0).
        dt.Rows.Add("7", "ANNA VERDI", "61", "611", "60", "MOBILE", "VOCE", "SIM 10", "3");
        dt.Rows.Add("8", "LUCA NERI", "61", "611", "60", "MOBILE", "VOCE", "SIM 10", "1");
        dt.Rows.Add("8", "LUCA NERI", "61", "612", "60", "MOBILE", "VOCE", "SIM 20", "0");
        targetdipendenti_statistiche t = new targetdipendenti_statistiche(BaseDati.ip, fx.negozi, fx.negozi);

        // With false every service keeps its row. With true, a service whose activations are all
        // zero is dropped.
        DataTable tutte = t.costruisci_datatable_operatore(dt, false);
        DataTable senza0 = t.costruisci_datatable_operatore(dt, true);

        // The three fixed columns come first, then one column per operator. Each operator column
        // is named with a line break between the two words of the name.
        Assert.Equal(new[] { "GRUPPO", "PISTA", "SERVIZIO", "ANNA\nVERDI", "LUCA\nNERI" }, tutte.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
        Assert.Equal(2, tutte.Rows.Count);
        // ANNA VERDI has no SIM 20 row, so her cell in that row is filled with "0".
        Assert.Equal("0", tutte.Rows[1]["ANNA\nVERDI"]);
        DataRow r = Assert.Single(senza0.Rows.Cast<DataRow>());
        // Only SIM 10 survives the zero filter, keeping both operators' counts.
        Assert.Equal("SIM 10|3|1", r["SERVIZIO"] + "|" + r["ANNA\nVERDI"] + "|" + r["LUCA\nNERI"]);
    }
}
