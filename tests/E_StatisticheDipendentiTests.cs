/*
 * Checks the per-employee sales statistics of statistiche_dipendenti against a few receipts for
 * operator 21 seeded into negozio2. Each test first calls Vendite_operatore_21, which inserts its
 * rows only once, so the three tests read the same data whatever order they run in. The
 * constructor sets Italian culture before building the service. The tests pass dates as dd/MM/yyyy
 * strings and expect the average receipt as "50,00". Sharing the "db" collection keeps these tests
 * from running in parallel with the other database tests.
 */
using System;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;

[Collection("db")]
public class E_StatisticheDipendentiTests
{
    readonly BaseDati fx;
    readonly statistiche_dipendenti s;

    public E_StatisticheDipendentiTests(BaseDati fx)
    {
        this.fx = fx;
        E_Dati.Italiano();
        s = new statistiche_dipendenti(BaseDati.ip, fx.negozi, fx.negozi);
    }

    // Operator 21 of NEGOZIO2 in February 2024: a receipt with accessories, one with a target service.
    void Vendite_operatore_21()
    {
        // Receipt 2101 is the marker that the data is already there. Without this early return, a
        // second test would insert the same ids again.
        if (Convert.ToInt64(BaseDati.Valore("negozio2", "select count(*) from carscar where id=2101")) > 0) return;
        E_Dati.Articolo("negozio2", "E2101", "CUSTODIA", "famiglia='ACCESSORI',idgruppo=21,target=0,costoultimo=5");
        E_Dati.Articolo("negozio2", "E2102", "ATTIVAZIONE", "target=1");
        BaseDati.Esegui("negozio2", "insert into contributo_premio set id=2101,id_premio=21,idgruppo=2101,gruppo='PISTA MOBILE',titolo='MOBILE 5',valenza=5");
        BaseDati.Esegui("negozio2", "insert into gruppi_target set id=2101,id_target=21,gruppo='PISTA MOBILE',id_gruppo_padre=0");
        BaseDati.Esegui("negozio2", "insert into tabella_salvadanai set id=2101,titolo='CONTO ASSICURAZIONI',valore='+'");
        E_Dati.Testata("negozio2", 2101, 2, "CO", "2024-02-01", "idoperatore='21',operatore='ANNA',totlordo=100");
        E_Dati.Riga("negozio2", 2101, 2, 1, "E2101", 2, 50, 0, "costo_ultimo=10");
        BaseDati.Esegui("negozio2", "insert into salvadanai_vendite set codiceordine=2101,idcentro=2,id_riga=1,id_salvadanaio=2101,valore=8");
        E_Dati.Testata("negozio2", 2102, 2, "CO", "2024-02-02", "idoperatore='21',operatore='ANNA',totlordo=50");
        E_Dati.Riga("negozio2", 2102, 2, 1, "E2102", 3, 0, 0, "id_premio=21,id_sotto_premio=2101");
        // Receipt 2103 is flagged annullato='SI'. The assertions below expect its 70 to appear in
        // no total.
        E_Dati.Testata("negozio2", 2103, 2, "CO", "2024-02-02", "idoperatore='21',operatore='ANNA',totlordo=70,annullato='SI'");
        E_Dati.Riga("negozio2", 2103, 2, 1, "E2101", 1, 70, 0);
        // The operator row lets the statistics show operator 21 as ANNA VERDI.
        BaseDati.Esegui("negozio2", "insert into operatori set iddip=21,nome='ANNA',cognome='VERDI',software=0,inservizio='si'");
    }

    [Fact]
    public void Riepilogo_vendite_per_dipendente()
    {
        Vendite_operatore_21();

        DataSet ds = s.dammi_statistichevenditenegozio_perdipendente("NEGOZIO2", "01/02/2024", "29/02/2024", "21");

        DataRow op = ds.Tables["OPERAZIONI"].Rows[0];
        // Receipts 2101 and 2102 count, 2103 does not. The expected total is the two totlordo
        // values, 100 + 50 = 150.
        Assert.Equal(2L, Convert.ToInt64(op["totoperazioni"]));
        Assert.Equal(150.0, Convert.ToDouble(op["val_scontrinato"]));
        DataRow rep = Assert.Single(ds.Tables["REPARTI"].Rows.Cast<DataRow>());
        Assert.Equal("ACCESSORI", rep["famiglia"]);
        // Only receipt 2101 counts here: 2 custodie at 50 each give 100, and the 70 of the
        // cancelled receipt is left out.
        Assert.Equal(100.0, Convert.ToDouble(rep["vendutofamiglia"]));
        DataRow salv = Assert.Single(ds.Tables["SALVADANAI"].Rows.Cast<DataRow>());
        Assert.Equal(8.0, Convert.ToDouble(salv["totsalv"]));
        DataRow t = Assert.Single(ds.Tables["TARGET"].Rows.Cast<DataRow>());
        // Receipt 2102 sells 3 units linked through id_sotto_premio 2101 to a contributo_premio
        // worth 5. That gives 3 × 5 = 15 for att and 3 for num_att.
        Assert.Equal(15.0, Convert.ToDouble(t["att"]));
        Assert.Equal(3.0, Convert.ToDouble(t["num_att"]));
    }

    [Fact]
    public void Dettaglio_di_reparto_e_di_pista_di_un_dipendente()
    {
        Vendite_operatore_21();

        // The family drill-down must return only the CUSTODIA line of the valid receipt, not the
        // one on the cancelled receipt.
        DataRow rep = Assert.Single(s.dammi_dettaglio_venditereaparto("21", "NEGOZIO2", "01/02/2024", "29/02/2024", "ACCESSORI", "21").Rows.Cast<DataRow>());
        Assert.Equal("CUSTODIA", rep["descrizione"]);
        // For pista 2101 the total is the same 3 × 5 = 15, and the description is the
        // contributo_premio titolo.
        DataRow pista = Assert.Single(s.dammi_dettaglio_pista("21", "NEGOZIO2", "01/02/2024", "29/02/2024", "2101").Rows.Cast<DataRow>());
        Assert.Equal(15.0, Convert.ToDouble(pista["totale"]));
        Assert.Equal("MOBILE 5", pista["descrizione"]);
    }

    [Fact]
    public void Scontrino_medio_per_dipendente()
    {
        Vendite_operatore_21();

        DataRow r = Assert.Single(s.get_mediaScontrino_dipendenti("01/02/2024", "29/02/2024", "si", BaseDati.ip, "negozio2").Rows.Cast<DataRow>());

        // 100 of accessories over the 2 receipts with a total
        Assert.Equal("2", r["qtascontrini"]);
        // The service returns both values as text, with the average formatted using the Italian
        // decimal comma.
        Assert.Equal("50,00", r["mediascontrini"]);
    }
}
