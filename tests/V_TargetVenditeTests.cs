/*
 * Exercises the target, target_statistiche, vendite and vendite_ricerca readers against seeded
 * rows: each test inserts promotion, target and sale data with ids in its own 95xxx range, then
 * checks a single read or total. Shops are chosen through one-column tables built by Centri, and
 * other filters through tables built by Tabella. Dates are passed in dd/MM/yyyy form, while the
 * inserts use ISO dates. The db collection keeps these tests from running in parallel with other
 * tests that share the same databases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlraLix;
using AlraLix.vendite_precalcolate;
using Xunit;

/// <summary>Targets read back by shop and operator, a target run twice, contacts and searches of sales filtered by article.</summary>
[Collection("db")]
public class V_TargetVenditeTests
{
    readonly BaseDati fx;

    public V_TargetVenditeTests(BaseDati fx)
    {
        this.fx = fx;
        // This runs before every test, since xUnit creates one instance per test.
        E_Dati.Italiano();
    }

    /// <summary>
    /// Builds the shop filter as one string column, numcodice, with a row per code; for example,
    /// Centri(1, 2) gives rows "1" and "2".
    /// </summary>
    static DataTable Centri(params int[] numcodici)
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("numcodice");
        foreach (int n in numcodici) dt.Rows.Add(n.ToString());
        return dt;
    }

    /// <summary>
    /// Returns an empty table with the named columns, used for the filters the tests leave empty.
    /// </summary>
    static DataTable Tabella(params string[] colonne)
    {
        DataTable dt = new DataTable();
        foreach (string c in colonne) dt.Columns.Add(c);
        return dt;
    }

    [Fact]
    public void V_Dettaglio_del_target_con_il_cliente_di_ogni_vendita()
    {
        D_Dati.Ovunque("insert into premi(id,titolo,target,visibile,data_dal,data_al) values (95101,'TARGET V1',1,'SI','2025-02-01','2025-02-28')");
        // The contact's own operator is ALTRO, yet the expected row shows VANNA, the operator on
        // the sale header.
        BaseDati.Esegui("npuntocassa", "insert into contatti set id=95101,idcentro=1,nome='VERA',cognome='VIOLA',idoperatore='3',operatore='ALTRO'");
        E_Dati.Testata("negozio1", 95101, 1, "CO", "2025-02-10", "annullato='NO',idcontatto=95101,idcentro_contatto=1,idoperatore=7,operatore='VANNA'");
        E_Dati.Riga("negozio1", 95101, 1, 1, "V95101", 1, 10, 0, "id_premio=95101,id_sotto_premio=95103,sim='SIMV1'");

        DataTable dt = new target(BaseDati.ip, fx.negozi, fx.negozi).dammi_dett_target_operatori("95101", "", Centri(1), "01/02/2025", "28/02/2025");

        DataRow r = Assert.Single(dt.Rows.Cast<DataRow>());
        Assert.Equal("95101|VANNA|VERA VIOLA|SIMV1", r["id"] + "|" + r["operatore"] + "|" + r["nome"] + " " + r["cognome"] + "|" + r["sim"]);
    }

    [Fact]
    public void V_Totali_di_una_pista_dai_prezzi_dei_servizi()
    {
        D_Dati.Ovunque("insert into premi(id,titolo,target,visibile,data_dal,data_al) values (95201,'TARGET V2',1,'SI','2025-02-01','2025-02-28')");
        D_Dati.Ovunque("insert into gruppi_target(id,id_target,gruppo) values (95202,95201,'PISTA V2')");
        D_Dati.Ovunque("insert into contributo_premio(id,id_premio,idgruppo,titolo,prezzo) values (95203,95201,95202,'SIM V2',5),(95204,95201,95202,'ADSL V2',10),(95205,95201,95202,'OMAGGIO V2',0)");
        E_Dati.Testata("negozio1", 95201, 1, "CO", "2025-02-10", "annullato='NO'");
        E_Dati.Riga("negozio1", 95201, 1, 1, "V95201", 2, 0, 0, "id_premio=95201,id_sotto_premio=95203,sim='S1'");
        E_Dati.Riga("negozio1", 95201, 1, 2, "V95201", 1, 0, 0, "id_premio=95201,id_sotto_premio=95204,sim='S2'");
        E_Dati.Riga("negozio1", 95201, 1, 3, "V95201", 1, 0, 0, "id_premio=95201,id_sotto_premio=95205,sim='S3'");
        // without a SIM the line does not count
        E_Dati.Riga("negozio1", 95201, 1, 4, "V95201", 1, 0, 0, "id_premio=95201,id_sotto_premio=95204,sim=''");
        E_Dati.Testata("negozio2", 95202, 2, "CO", "2025-02-11", "annullato='NO'");
        E_Dati.Riga("negozio2", 95202, 2, 1, "V95202", 1, 0, 0, "id_premio=95201,id_sotto_premio=95203,sim='S4'");
        // In "5|25", 5 is the unit count 2+1+1+1 of the lines with a SIM and 25 is their priced
        // total. The zero-priced OMAGGIO line adds a unit but no value in either total.
        target t = new target(BaseDati.ip, fx.negozi, fx.negozi);

        // 2x5 + 1x10 + 1x0 in NEGOZIO1, 1x5 in NEGOZIO2
        Assert.Equal("5|25", t.getTotali("95201", "95202", "01/02/2025", "28/02/2025", Centri(1, 2)));
        // with soglia 1 on every unit of a priced service: 2x6 + 1x11 + 1x6
        Assert.Equal(29.0, t.getTotali("95201", "95202", "1", "01/02/2025", "28/02/2025", Centri(1, 2)));
    }

    [Fact]
    public void V_Produzione_di_un_target_elaborato_due_volte()
    {
        D_Dati.Ovunque("insert into premi(id,titolo,codice_target,target,visibile,tipo_soglia,data_dal,data_al,visibile_pdv) values (95301,'TARGET V3','V95301',1,'SI','A','2025-01-01','2025-01-31',1)");
        D_Dati.Ovunque("insert into gruppi_target(id,id_target,gruppo,tipo,raggruppamento) values (95311,95301,'PISTA V3','P',0)");
        D_Dati.Ovunque("insert into contributo_premio(id,id_premio,idgruppo,titolo,valenza,valenza_compenso,visibile) values (95321,95301,95311,'SIM V3',1,'1',1)");
        D_Dati.Vendita("negozio1", 1, 95331, "2025-01-10", 95341, 95301, 95321, 95321);
        D_Dati.Vendita("negozio2", 2, 95332, "2025-01-11", 95342, 95301, 95321);
        // This threshold, 1 to 9999 with premio '10', is the rate behind the expected 20 and 10
        // per shop.
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(id,idgruppo,gruppo,min,max,premio,azienda) values (95361,95311,'PISTA V3',1,9999,'10','AZIENDA')");
        target_statistiche ts = new target_statistiche(BaseDati.ip, fx.negozi, fx.negozi);

        ts.avvia_elaborazione_automatica("", false, "95301");
        // This run uses a new target_statistiche, so nothing held by ts from the first run carries
        // into the second.
        new target_statistiche(BaseDati.ip, fx.negozi, fx.negozi).avvia_elaborazione_automatica("", false, "95301");

        // one row a shop, of the second run only: 2 and 1 activations at 10
        DataTable dt = ts.dammi_produzione_target("01/01/2025", "31/01/2025", new List<int> { 1, 2 });
        // Rows are ordered by id_magazzino so that the joined string does not depend on the order
        // the query returns them in.
        Assert.Equal("1:20|2:10", string.Join("|", dt.Rows.Cast<DataRow>().OrderBy(r => r["id_magazzino"].ToString()).Select(r => r["id_magazzino"] + ":" + r["totale"])));
        // Both runs together leave a single target_elaborazione row for the target.
        Assert.Equal("1", BaseDati.Valore("npuntocassa", "select count(*) from target_elaborazione where id_premio=95301").ToString());
    }

    [Fact]
    public void V_Contatti_delle_vendite_di_un_articolo()
    {
        BaseDati.Esegui("npuntocassa", "insert into contatti set id=95401,idcentro=1,nome='VITO',cognome='VERDI'");
        E_Dati.Testata("negozio1", 95401, 1, "CO", "2025-03-01", "annullato='NO',idcontatto=95401,idcentro_contatto=1,idoperatore=7,operatore='VANNA'");
        E_Dati.Riga("negozio1", 95401, 1, 1, "V95401", 1, 10, 0);
        E_Dati.Riga("negozio1", 95401, 1, 2, "V95402", 1, 10, 0);
        DataTable articoli = Tabella("codice_articolo");
        // The sale has two lines, but only V95401 is in the articoli filter, so a single row
        // should come back.
        articoli.Rows.Add("V95401");

        DataTable dt = new vendite(BaseDati.ip, fx.negozi).dammi_contatti_vendite(Centri(1), Tabella("id_insieme", "id_gruppo", "id_sottogruppo", "marca"),
            articoli, Tabella("id_target", "id_pista", "id_servizio"), "01/03/2025", "01/03/2025", "V95401", false);

        DataRow r = Assert.Single(dt.Rows.Cast<DataRow>());
        // codice comes from the sale line, and cognome from the contact linked through idcontatto.
        Assert.Equal("V95401|VERDI", r["codice"] + "|" + r["cognome"]);
    }

    [Fact]
    public void V_Ricerca_vendite_per_codice_articolo_esatto_o_parziale()
    {
        // Both rows share id 95501. id_riga is the code's tail from index 5, "1" for V95501 and
        // "2" for V95502, which keeps the rows distinct.
        foreach (string codice in new[] { "V95501", "V95502" })
            BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=95501,idcentro=1,id_riga=" + codice.Substring(5) + ",magazzino='NEGOZIO1',documento='CO'," +
                "numerodoc='95501',datadoc='2025-03-05',codice='" + codice + "',qta=-1,prezzo=15,target=0");
        vendite_ricerca r = new vendite_ricerca(BaseDati.ip, fx.negozi);
        r.da = "05/03/2025";
        r.a = "05/03/2025";
        r.codici_articolo = new List<string> { "V95501" };

        // Before like_codici is set, only the exact code V95501 is returned.
        Assert.Equal("V95501", Assert.Single(r.dammi_vendite(true, null).Rows.Cast<DataRow>())["codice"]);
        r.codici_articolo = new List<string> { "V955" };
        // With like_codici set, the partial code V955 matches both inserted codes.
        r.like_codici = true;
        Assert.Equal(2, r.dammi_vendite(true, null).Rows.Count);
    }
}
