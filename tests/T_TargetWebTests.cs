/*
 * Tests targets sent to the web service and downloaded back, plus the target class's insert
 * methods. Variante links threshold variant 91501 to centre 1. Target builds a full target by
 * calling inserisci_target, inserisci_pista, inserisci_voceServizio and inserisci_Soglie in that
 * order, each later call using ids returned by earlier ones. Contenuto flattens a target's tracks,
 * services and thresholds into one string, so an original and its downloaded copy can be compared
 * as text. A download creates or updates a local copy linked to the original through
 * id_premio_web.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using AlraLix;
using Xunit;

/// <summary>Web targets (target_web) through the stand-in LISTINI_ZALROVIA.asmx, and the target's own
/// insert jobs they rest on. Codes and ids 91500-91999.</summary>
[Collection("db")]
public class T_TargetWebTests
{
    const string cartella = "/tmp/alralix-servizi";
    const string pwd = "WS_PASSWORD_PLACEHOLDER";
    private readonly BaseDati fx;
    /// <summary>
    /// Runs before every test, since xUnit builds a new instance for each one.
    /// </summary>
    public T_TargetWebTests(BaseDati fx) { this.fx = fx; E_Dati.Italiano(); }

    /// <summary>
    /// Convert.ToString turns a null or DBNull result into "", so a missing row compares as an
    /// empty string.
    /// </summary>
    private static string Val(string schema, string sql) { return Convert.ToString(BaseDati.Valore(schema, sql)); }

    /// <summary>Web-target type 91501 whose threshold variant 91501 is that of shop 1.</summary>
    private static void Variante()
    {
        // Deletes before inserting, so the variant's rows exist exactly once when Variante runs in
        // both tests against the same database.
        BaseDati.Esegui("npuntocassa", "delete from daticentri_varianti where variante=91501; delete from tabella_targetweb_varianti where id=91501; delete from tabella_targetweb_variantiabilitate where id=91501;" +
            "insert into daticentri_varianti(idcentro,variante) values (1,91501);" +
            "insert into tabella_targetweb_varianti(id,variante,tipo,id_tipologia_target) values (91501,'VARIANTE T','S',91501);" +
            "insert into tabella_targetweb_variantiabilitate(id,azienda,pdv,variante,tipologia) values (91501,'','1',91501,91501)");
    }

    /// <summary>A target made with the library's target class: one track, two services, two thresholds of shop 1.</summary>
    private int Target(string codice, bool download_automatico)
    {
        target t = new target(BaseDati.ip, fx.negozi, fx.negozi);
        t.codice_target = codice; t.titolo_target = "TARGET " + codice; t.idOperatoreTelefonico = "3";
        // The period runs from yesterday to 30 days ahead, so it spans the run date whatever day
        // the tests run.
        t.dal_target = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"); t.al_target = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd");
        t.download_automatico = download_automatico;
        // The returned id becomes idtarget for the track and the prize id of each service.
        int id = t.inserisci_target();
        t.idtarget = id.ToString(); t.titolo_pista = "PISTA " + codice; t.tipo_pista = "N"; t.tipologia = 1;
        // The track id groups the services and the thresholds below.
        int pista = t.inserisci_pista();
        foreach (string s in new[] { "SIM", "FIBRA" })
        {
            // SIM gets value 10 and valenza 1; FIBRA gets value 25 and valenza 2.
            t.titolo_voceServizio = s + " " + codice; t.valore_voceServizio = s == "SIM" ? "10" : "25"; t.id_premio_voceServizio = id.ToString();
            t.id_gruppo_voceServizio = pista.ToString(); t.gruppo_voceServizio = t.titolo_pista; t.soglia_voceServizio = "0";
            t.valenza = s == "SIM" ? "1" : "2"; t.valenza_compenso = "1"; t.peso_percentuale = "0"; t.punti = "1"; t.punti_dipendente = "1";
            t.inserisci_voceServizio();
        }
        t.azienda = "$PDV$1"; t.idpista = pista.ToString(); t.premio_secondario = "0"; t.fte = "0";
        t.sogliaMin = "1"; t.sogliaMax = "10"; t.premio = "50"; t.inserisci_Soglie();
        t.sogliaMin = "11"; t.sogliaMax = "20"; t.premio = "120"; t.inserisci_Soglie();
        return id;
    }

    /// <summary>Tracks, services and thresholds of a target in the central schema, as text.</summary>
    private static string Contenuto(int id)
    {
        // Each part is ordered (tracks by name, services by title, thresholds by min), so two
        // targets compare equal regardless of row ids or insert order. Fields are joined with "/",
        // rows with ";" and the three parts with "|". For example, the tracks part of TG91510
        // reads "PISTA TG91510/1".
        string piste = string.Join(";", BaseDati.Leggi("npuntocassa", "select concat(gruppo,'/',tipologia) from gruppi_target where id_target=" + id + " order by gruppo").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        string servizi = string.Join(";", BaseDati.Leggi("npuntocassa", "select concat(c.titolo,'/',c.valore,'/',c.valenza,'/',g.gruppo) from contributo_premio as c join gruppi_target as g on c.idgruppo=g.id where c.id_premio=" + id + " order by c.titolo").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        string soglie = string.Join(";", BaseDati.Leggi("npuntocassa", "select concat(s.gruppo,'/',s.min,'/',s.max,'/',s.premio,'/',s.azienda) from soglie_target_new as s join gruppi_target as g on s.idgruppo=g.id where g.id_target=" + id + " order by s.min").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        return piste + "|" + servizi + "|" + soglie;
    }

    [Fact]
    public void Target_nuovo_e_pista_restituiscono_il_proprio_id()
    {
        target t = new target(BaseDati.ip, fx.negozi, fx.negozi);
        t.codice_target = "TG91500"; t.titolo_target = "TARGET TG91500"; t.dal_target = "2026-01-01"; t.al_target = "2026-01-31"; t.idOperatoreTelefonico = "3";
        int id = t.inserisci_target();
        Assert.Equal(Val("npuntocassa", "select id from premi where codice_target='TG91500'"), id.ToString());
        t.idtarget = id.ToString(); t.titolo_pista = "PISTA TG91500"; t.tipo_pista = "N"; t.tipologia = 1;
        int pista = t.inserisci_pista();
        Assert.Equal(Val("npuntocassa", "select id from gruppi_target where gruppo='PISTA TG91500'"), pista.ToString());
        Assert.Equal("1", Val("negozio1", "select tipologia from gruppi_target where id=" + pista));
    }

    [Fact]
    public void Target_inviato_al_web_e_riscaricato_con_piste_servizi_e_soglie()
    {
        Variante();
        int id = Target("TG91510", false);
        // The apostrophe, doubled in the SQL, checks that a quote survives the upload and
        // download.
        BaseDati.Esegui("npuntocassa", "update premi set titolo='TARGET TG91510 d''estate' where id=" + id);
        string atteso = Contenuto(id);
        Assert.Equal(2, atteso.Split('|')[2].Split(';').Length);

        // Returns the web id of the sent target; an empty string would mean nothing was sent.
        string web = new target_web(BaseDati.ip, fx.negozi, fx.negozi).invia_target_web(id.ToString(), "3", "91501", true);
        Assert.NotEqual("", web);
        // Lists variant 91501's active targets from the web service and picks this one by web id.
        // It must carry the local id, version 1 and the quoted title.
        DataRow elencato = new AlraLix.ws_target.IO_ZALROVIA().dammi_target_attivi(91501, true, pwd).Select("id='" + web + "'").Single();
        Assert.Equal(id + "|1|TARGET TG91510 d'estate", elencato["id_premio"] + "|" + elencato["versione_web"] + "|" + elencato["titolo"]);

        // Removes the original with its thresholds, services and tracks, so the download has to
        // rebuild everything from the web.
        BaseDati.Esegui("npuntocassa", "delete s.* from soglie_target_new as s join gruppi_target as g on s.idgruppo=g.id where g.id_target=" + id +
            "; delete from contributo_premio where id_premio=" + id + "; delete from gruppi_target where id_target=" + id + "; delete from premi where id=" + id);
        configurazioni conf = new configurazioni(BaseDati.ip, null, null);
        target_web tw = new target_web(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.True(tw.scarica_target(conf.dammi_salvadanai_abilitati_targetweb(), conf.dammi_varianti_abilitati_targetweb(), web, id.ToString(), "91501", false));

        // The copy is found through id_premio_web, which holds the original's id.
        int copia = Convert.ToInt32(BaseDati.Valore("npuntocassa", "select id from premi where id_premio_web=" + id));
        Assert.Equal("TARGET TG91510 d'estate|TG91510|1", Val("npuntocassa", "select concat(titolo,'|',codice_target,'|',versione_web) from premi where id=" + copia));
        // The rebuilt tracks, services and thresholds equal the snapshot taken before the delete.
        Assert.Equal(atteso, Contenuto(copia));
        Assert.True(tw.scarica_soglie_targetweb(web));
        // Finds the synchronization block for this target: its first line carries the $TARGET_WEB;
        // marker, and one of its lines names the target.
        string[] blocco = Directory.GetFiles(cartella, "blocco_*.sql").Select(File.ReadAllLines).First(b => b[0].Contains("$TARGET_WEB;") && b.Any(r => r.Contains("TARGET TG91510")));
        // Replays the block's premi insert on the shop, so the copy's id and quoted title arrive
        // there intact.
        BaseDati.Esegui("negozio1", blocco.Single(r => r.Contains("INSERT INTO premi")));
        Assert.Equal("TARGET TG91510 d'estate", Val("negozio1", "select titolo from premi where id=" + copia));
    }

    [Fact]
    public void Download_automatico_prende_la_nuova_versione_di_un_target_web()
    {
        Variante();
        int id = Target("TG91520", true);
        new target_web(BaseDati.ip, fx.negozi, fx.negozi).invia_target_web(id.ToString(), "3", "91501", true);
        // The automatic download picks up the first version, marked with download_automatico 1.
        new target_web(BaseDati.ip, fx.negozi, fx.negozi).download_automatico();
        string copia = Val("npuntocassa", "select id from premi where id_premio_web=" + id);
        Assert.Equal("1|1", Val("npuntocassa", "select concat(versione_web,'|',download_automatico) from premi where id=" + copia));

        // Changing the title and raising the 120 threshold to 130, then sending again, produces
        // version 2.
        BaseDati.Esegui("npuntocassa", "update premi set titolo='TARGET TG91520 BIS' where id=" + id + "; update soglie_target_new as s join gruppi_target as g on s.idgruppo=g.id set s.premio='130' where s.premio='120' and g.id_target=" + id);
        new target_web(BaseDati.ip, fx.negozi, fx.negozi).invia_target_web(id.ToString(), "3", "91501", true);
        // Downloading twice checks that a repeat leaves one copy.
        new target_web(BaseDati.ip, fx.negozi, fx.negozi).download_automatico();
        new target_web(BaseDati.ip, fx.negozi, fx.negozi).download_automatico();

        // group_concat lists every copy's id, so equality with the first copy's id shows the
        // update happened in place with no duplicate.
        Assert.Equal(copia, Val("npuntocassa", "select group_concat(id) from premi where id_premio_web=" + id));
        Assert.Equal("TARGET TG91520 BIS|2", Val("npuntocassa", "select concat(titolo,'|',versione_web) from premi where id=" + copia));
        // The copy now matches the edited original, including the 130 threshold.
        Assert.Equal(Contenuto(id), Contenuto(Convert.ToInt32(copia)));
    }
}
