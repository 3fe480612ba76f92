/*
 * Integration tests for the employee-target calculation. Each test seeds a target, its tracks and
 * services, an operator and a March 2024 sale across the head-office schema npuntocassa and the
 * shop schema negozio1. It then runs avvia_calcolo on a targetdipendenti_statistiche and checks
 * the in-memory result tables, and in one case the rows saved in the database. Each test uses its
 * own id range (83001…, 83171…, 83201…, 83271…), so their rows do not collide in the shared
 * database. The threshold rows in soglie_target_dipendenti decide the tier and the formula, and
 * the assertions give the worked numbers.
 */
using System;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;

/// <summary>
/// Classes in the xUnit collection "db" run one after another and share the BaseDati fixture that
/// is injected into the constructor.
/// </summary>
[Collection("db")]
public class M_TargetDipendentiTests
{
    /// <summary>
    /// The fixture supplies the shop list (negozi) that every calculation object is built with.
    /// </summary>
    readonly BaseDati fx;

    public M_TargetDipendentiTests(BaseDati fx)
    {
        this.fx = fx;
        // xUnit creates a new instance for each test, so this call runs before every test.
        E_Dati.Italiano();
    }

    [Fact]
    public void Calcolo_ripetuto_dei_risultati_dipendenti_con_soglie_su_pista_e_rilettura()
    {
        // target 83001 (sale code M83001), track 83011, service 83021 worth 2; operator 83041 sells 3 in March 2024
        BaseDati.Esegui("npuntocassa", "insert into premi set id=83001,titolo='TARGET M',target=1,codice_target='M83001',data_dal='2024-03-01',data_al='2024-03-31'");
        // The track and the service are written with the same ids into both schemas, so both hold
        // matching rows.
        foreach (string db in new[] { "npuntocassa", "negozio1" })
        {
            BaseDati.Esegui(db, "insert into gruppi_target set id=83011,id_target=83001,gruppo='MOBILE M',id_gruppo_padre=0");
            BaseDati.Esegui(db, "insert into contributo_premio set id=83021,id_premio=83001,idgruppo=83011,gruppo='MOBILE M',titolo='SIM M',valenza=2");
        }
        BaseDati.Esegui("npuntocassa", "insert into operatori set iddip=83041,nome='MARA',cognome='BIANCHI',inservizio='SI',magazzino='NEGOZIO1'");
        // The sale is dated 2024-03-05, inside the target's window of 2024-03-01 to 2024-03-31,
        // and belongs to operator 83041.
        E_Dati.Testata("negozio1", 83031, 1, "CO", "2024-03-05", "idoperatore='83041',operatore='MARA BIANCHI'");
        // The line carries the sale code M83001 and links to target 83001 and service 83021. Its
        // quantity of 3 is what the assertions count as 3 activations.
        E_Dati.Riga("negozio1", 83031, 1, 1, "M83001", 3, 0, 0, "id_premio=83001,id_sotto_premio=83021,canone=10");
        // every operator: tier 1 from 2 activations pays A*10, tier 2 from 5 pays A*20
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_dipendenti set id_dipendente=0,id_pista='83011',id_servizio=null,s1='2',s2='5',c1='A*10',c2='A*20',soglie_suattivazioni=1,id_target=83001,id_target_riferimento=83001");
        // The first run uses a separate instance. The next line reads the id it recorded, to check
        // later that the second run removed its rows.
        new targetdipendenti_statistiche(BaseDati.ip, fx.negozi, fx.negozi).avvia_calcolo("83001", "", "", "", "");
        string primo = BaseDati.Valore("npuntocassa", "select id from target_dipendenti_elaborazione where id_target=83001").ToString();
        targetdipendenti_statistiche t = new targetdipendenti_statistiche(BaseDati.ip, fx.negozi, fx.negozi);

        // the run again, as the nightly batch does: it replaces the first one
        t.avvia_calcolo("83001", "", "", "", "");
        // carica_target_dipendenti fills the result tables asserted below, which are read from the
        // same instance t.
        t.carica_target_dipendenti("83001", "", "", false);

        // Replacing the first run means none of its track or service rows are left under its
        // elaboration id.
        Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from target_dipendenti_pisteservizi where id_elaborazione=" + primo)));

        DataRow calcolo = Assert.Single(t.dt_calcolo_risultati.Select("idoperatore=83041"));
        // 3 activations: tier 1 reached, 2 short of tier 2 (5), 3*10 earned
        Assert.Equal(new[] { 3m, 6m, 1m, 2m, 30m, 5m }, new[] { "totattivato", "totvalenza", "soglia", "delta", "maturato", "target_soglia" }.Select(c => Convert.ToDecimal(calcolo[c])).ToArray());
        DataRow dettaglio = Assert.Single(t.dt_calcolo_completo.Select("idoperatore=83041"));
        Assert.Equal("A*10", dettaglio["formula_applicata"]);
        Assert.Equal(3.0, Convert.ToDouble(dettaglio["attivazioni"]));
        // the sale's points come from the formula worked out on the 3 activations
        Assert.Equal(30, Convert.ToInt32(BaseDati.Valore("npuntocassa", "select punti from target_dipendenti_attivazioni where idoperatore=83041")));
        DataRow attivazione = Assert.Single(t.dt_attivazioni_dipendenti.Select("idoperatore=83041"));
        Assert.Equal("NEGOZIO1|SIM M|3", attivazione["magazzino"] + "|" + attivazione["titolo"] + "|" + attivazione["qta"]);
        // The display table has one row per service and one column per operator, named first name,
        // newline, surname. The cell holds the count as text.
        DataRow servizio = Assert.Single(t.dt_piste_servizitarget_visualizzabile.Rows.Cast<DataRow>(), r => r["SERVIZIO"].Equals("SIM M"));
        Assert.Equal("3", servizio["MARA\nBIANCHI"]);
    }

    [Fact]
    public void Pista_figlia_di_una_pista_raggruppata_conta_solo_i_propri_punti()
    {
        // target 83171: grouping track 83172 (raggruppamento=1) over child track 83173, service 83174 worth 1 point at tier 1 and 5 at tier 2
        BaseDati.Esegui("npuntocassa", "insert into premi set id=83171,titolo='TARGET MF',target=1,codice_target='M83171',data_dal='2024-03-01',data_al='2024-03-31'");
        foreach (string db in new[] { "npuntocassa", "negozio1" })
        {
            BaseDati.Esegui(db, "insert into gruppi_target set id=83172,id_target=83171,gruppo='PADRE MF',raggruppamento=1,id_gruppo_padre=0");
            BaseDati.Esegui(db, "insert into gruppi_target set id=83173,id_target=83171,gruppo='FIGLIA MF',id_gruppo_padre=83172");
            BaseDati.Esegui(db, "insert into contributo_premio set id=83174,id_premio=83171,idgruppo=83173,gruppo='FIGLIA MF',titolo='SIM MF',valenza=1");
        }
        BaseDati.Esegui("npuntocassa", "insert into operatori set iddip=83176,nome='LINA',cognome='VERDI',inservizio='SI',magazzino='NEGOZIO1'");
        E_Dati.Testata("negozio1", 83175, 1, "CO", "2024-03-05", "idoperatore='83176',operatore='LINA VERDI'");
        E_Dati.Riga("negozio1", 83175, 1, 1, "M83171", 3, 0, 0, "id_premio=83171,id_sotto_premio=83174");
        // Service-level thresholds: p1 and p2 are the points one activation of service 83174 is
        // worth at tier 1 and at tier 2.
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_dipendenti set id_dipendente=0,id_servizio='83174',p1='1',p2='5',id_target=83171");
        // parent: tier 2 from 2 activations pays P; child (s1 < 0) pays P at the parent's tier
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_dipendenti set id_dipendente=0,id_pista='83172',id_servizio=null,piste='PADRE MF',s1='1',s2='2',c1='P',c2='P',soglie_suattivazioni=1,id_target=83171,id_target_riferimento=83171");
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_dipendenti set id_dipendente=0,id_pista='83173',id_servizio=null,id_target=null,p1=null,s1='-1',c1='P',c2='P',soglie_suattivazioni=1");
        targetdipendenti_statistiche t = new targetdipendenti_statistiche(BaseDati.ip, fx.negozi, fx.negozi);

        t.avvia_calcolo("83171", "", "", "", "");
        t.carica_target_dipendenti("83171", "", "", false);

        // the child's points are its own 3 activations x 5 (tier 2), not added to the parent's totals
        DataRow figlia = Assert.Single(t.dt_calcolo_risultati.Select("idoperatore=83176 and pista_figlia=1"));
        // Worked example: 3 activations × 5 points = 15 totpunti. The formula P turns that into
        // maturato 15, and the tier shown is 2.
        Assert.Equal(new[] { 2m, 15m, 15m }, new[] { "soglia", "totpunti", "maturato" }.Select(c => Convert.ToDecimal(figlia[c])).ToArray());
    }

    [Fact]
    public void Soglie_sul_target_per_attivazioni_con_formula_sul_canone()
    {
        // target 83201: one service (no points) sold 3 times with a fee of 10; target thresholds on activations, tier 1 from 2 pays C+A
        BaseDati.Esegui("npuntocassa", "insert into premi set id=83201,titolo='TARGET MT',target=1,codice_target='M83201',data_dal='2024-03-01',data_al='2024-03-31'");
        foreach (string db in new[] { "npuntocassa", "negozio1" })
        {
            BaseDati.Esegui(db, "insert into gruppi_target set id=83211,id_target=83201,gruppo='MOBILE MT',id_gruppo_padre=0");
            BaseDati.Esegui(db, "insert into contributo_premio set id=83221,id_premio=83201,idgruppo=83211,gruppo='MOBILE MT',titolo='SIM MT',valenza=2");
        }
        BaseDati.Esegui("npuntocassa", "insert into operatori set iddip=83241,nome='SARA',cognome='NERI',inservizio='SI',magazzino='NEGOZIO1'");
        E_Dati.Testata("negozio1", 83231, 1, "CO", "2024-03-05", "idoperatore='83241',operatore='SARA NERI'");
        E_Dati.Riga("negozio1", 83231, 1, 1, "M83201", 3, 0, 0, "id_premio=83201,id_sotto_premio=83221,canone=10");
        // id_pista and id_servizio are both null, so these thresholds apply to the target as a
        // whole, not to one track or service.
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_dipendenti set id_dipendente=0,id_pista=null,id_servizio=null,p1=null,s1='2',s2='5',c1='C+A',c2='C*2',soglie_suattivazioni=1,id_target=83201");
        targetdipendenti_statistiche t = new targetdipendenti_statistiche(BaseDati.ip, fx.negozi, fx.negozi);

        t.avvia_calcolo("83201", "", "", "", "");

        // 3 activations reach tier 1 (not 0 points), 2 short of tier 2; the fee of 10 plus 3 activations is earned
        DataRow calcolo = Assert.Single(t.dt_calcolo_risultati.Select("idoperatore=83241"));
        // Worked example: 3 activations ≥ s1=2 gives tier 1, and delta is 5−3=2. C+A is the fee 10
        // plus 3 activations, giving 13.
        Assert.Equal(new[] { 1m, 2m, 13m }, new[] { "soglia", "delta", "maturato" }.Select(c => Convert.ToDecimal(calcolo[c])).ToArray());
    }

    [Fact]
    public void Soglia_a_punti_di_una_pista_il_cui_id_sta_dentro_quello_di_un_altra()
    {
        // target 83271: track 8327 has only a points threshold (P), track 83270, whose id holds "8327", has tiers on activations; one sale on each
        BaseDati.Esegui("npuntocassa", "insert into premi set id=83271,titolo='TARGET MP',target=1,codice_target='M83271',data_dal='2024-03-01',data_al='2024-03-31'");
        foreach (string db in new[] { "npuntocassa", "negozio1" })
        {
            // Track id 8327 appears as text inside 83270. This test checks that the two tracks are
            // told apart and not matched by containment.
            BaseDati.Esegui(db, "insert into gruppi_target set id=8327,id_target=83271,gruppo='CORTA MP',id_gruppo_padre=0");
            BaseDati.Esegui(db, "insert into gruppi_target set id=83270,id_target=83271,gruppo='LUNGA MP',id_gruppo_padre=0");
            BaseDati.Esegui(db, "insert into contributo_premio set id=83272,id_premio=83271,idgruppo=8327,gruppo='CORTA MP',titolo='SIM MP',valenza=1");
            BaseDati.Esegui(db, "insert into contributo_premio set id=83273,id_premio=83271,idgruppo=83270,gruppo='LUNGA MP',titolo='ADSL MP',valenza=1");
        }
        BaseDati.Esegui("npuntocassa", "insert into operatori set iddip=83274,nome='ELIO',cognome='ROSSI',inservizio='SI',magazzino='NEGOZIO1'");
        E_Dati.Testata("negozio1", 83275, 1, "CO", "2024-03-05", "idoperatore='83274',operatore='ELIO ROSSI'");
        E_Dati.Riga("negozio1", 83275, 1, 1, "M83271", 1, 0, 0, "id_premio=83271,id_sotto_premio=83272");
        E_Dati.Riga("negozio1", 83275, 1, 2, "M83271", 1, 0, 0, "id_premio=83271,id_sotto_premio=83273");
        // Track 8327 has only a points value (p1) and no activation tiers.
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_dipendenti set id_dipendente=0,id_pista='8327',id_servizio=null,p1='4',id_target=83271");
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_dipendenti set id_dipendente=0,id_pista='83270',id_servizio=null,piste='LUNGA MP',s1='1',c1='A*10',soglie_suattivazioni=1,id_target=83271,id_target_riferimento=83271");
        targetdipendenti_statistiche t = new targetdipendenti_statistiche(BaseDati.ip, fx.negozi, fx.negozi);

        t.avvia_calcolo("83271", "", "", "", "");

        // idpista is compared as text. Exactly one result row per track shows that neither track
        // took the other's row.
        Assert.Single(t.dt_calcolo_risultati.Select("idoperatore=83274 and idpista='83270'"));
        Assert.Single(t.dt_calcolo_risultati.Select("idoperatore=83274 and idpista='8327'"));
    }
}
