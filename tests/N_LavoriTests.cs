/*
 * Runs batch jobs against the test databases: the duplicate-receipt check of vendite, and the
 * automatic run of target_statistiche both plain and with a volume bonus. Each job runs inside
 * InCartella. It switches the working directory to a fresh temporary folder, so the c:/ paths the
 * job uses are created there. Results are read back from the npuntocassa schema or from the .eml
 * files that posta collects in cartella.
 */
using System;
using System.IO;
using System.Linq;
using AlraLix;
using Xunit;

/// <summary>Jobs of areas D and E that had no test: the duplicate-receipt check and the batch run of a target.</summary>
[Collection("db")]
public class N_LavoriTests
{
    const string cartella = "/tmp/alralix-servizi";
    readonly BaseDati fx;
    public N_LavoriTests(BaseDati f) { fx = f; E_Dati.Italiano(); }

    /// <summary>
    /// Reads every posta_*.eml file in cartella as text. The folder is fixed, so files left by
    /// earlier runs are read too, and the asserts accept any matching message rather than a count.
    /// </summary>
    static string[] posta() { return Directory.GetFiles(cartella, "posta_*.eml").Select(File.ReadAllText).ToArray(); }

    /// <summary>The c:\ paths (marker file, report folder) are relative under Mono: each test works in its own temporary folder.</summary>
    static void InCartella(string nome, Action lavoro)
    {
        // The current directory is saved first and restored in finally, so a failing job does not
        // leave later tests working in the temporary folder.
        string cwd = Directory.GetCurrentDirectory();
        // A Guid in N format (32 hex digits, no dashes) makes each folder unique, so a run never
        // sees directories or marker files from an earlier run.
        string dir = Path.Combine(Path.GetTempPath(), nome + "_" + Guid.NewGuid().ToString("N"));
        // CreateDirectory returns the DirectoryInfo of the new folder, so the folder is created
        // and made current in one step.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(dir).FullName);
        try { lavoro(); }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    [Fact]
    public void Scontrini_duplicati_del_12_marzo_2019_mandati_per_posta()
    {
        // three receipts numbered N84001 on the day checked: two copies beyond the first
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,annullato) values (84001,1,'CO','N84001','2019-03-12','NO'),(84002,1,'CO','N84001','2019-03-12','NO'),(84003,1,'CO','N84001','2019-03-12','NO')");

        // the marker is written in the program's folder, which exists on the shop's machine
        InCartella("N_duplicati", () => { Directory.CreateDirectory("c:/tordevan/gestmobile"); new vendite(BaseDati.ip, fx.negozi).dammi_vendite_duplicate(); });

        // Splitting on 'negozio1 N84001***' gives 3 pieces when the text holds that marker twice,
        // once per copy beyond the first: 3 receipts minus the original leaves 2 markers.
        Assert.Contains(posta(), m => m.Contains("VENDITE DUPLICATE") && m.Split(new[] { "negozio1 N84001***" }, StringSplitOptions.None).Length == 3);
    }

    [Fact]
    public void Elaborazione_automatica_di_un_target_salvata_e_mandata_per_posta()
    {
        D_Dati.Ovunque("insert into premi(id,titolo,codice_target,target,visibile,tipo_soglia,data_dal,data_al,visibile_pdv) values (84101,'TARGET N1','N84101',1,'SI','A','2024-03-01','2024-03-31',1)");
        D_Dati.Ovunque("insert into gruppi_target(id,id_target,gruppo,tipo,raggruppamento) values (84111,84101,'PISTA N1','P',0)");
        D_Dati.Ovunque("insert into contributo_premio(id,id_premio,idgruppo,titolo,valenza,valenza_compenso,visibile) values (84121,84101,84111,'SIM N1',1,'1',1)");
        D_Dati.Vendita("negozio1", 1, 84131, "2024-03-05", 84141, 84101, 84121, 84121);
        // The recipient and send time set here are what the mail assert below relies on. The time
        // is one minute before now, formatted HH:mm. In the first minute after midnight it wraps
        // to 23:59.
        BaseDati.Esegui("npuntocassa", "update premi set destinatari_email='capo@prova.test',orario_email='" + DateTime.Now.AddMinutes(-1).ToString("HH:mm") + "' where id=84101");

        InCartella("N_automatica", () =>
        {
            // The log and report folders are made under the temporary folder before the run. The
            // two paths differ in case, which gives separate directories on a case-sensitive file
            // system.
            Directory.CreateDirectory("C:/tordevan/gestmobile/log");
            Directory.CreateDirectory("c:/tordevan/zalrovia/report");
            new target_statistiche(BaseDati.ip, fx.negozi, fx.negozi).avvia_elaborazione_automatica("", false, "84101");
        });

        // group_concat over a single row gives just 'AZIENDA', so the run must have saved exactly
        // one elaboration, for that company.
        Assert.Equal("AZIENDA", BaseDati.Valore("npuntocassa", "select group_concat(azienda) from target_elaborazione where id_premio=84101"));
        // The sale adds two lines of service 84121 with valenza 1, so totaleattivati is 2, read
        // back as '2,00'.
        Assert.Equal("2,00", Convert.ToString(BaseDati.Valore("npuntocassa", "select d.totaleattivati from target_elaborazione_dtcalcolo as d join target_elaborazione as e on e.id=d.id_elaborazione where e.id_premio=84101 and d.idgruppo=84111")));
        // The message must carry the title of the target after a fixed prefix, the recipient set
        // above and an attachment named after the target id.
        Assert.Contains(posta(), x => x.Contains("ESPORTAZIONE TARGET TARGET N1") && x.Contains("capo@prova.test") && x.Contains("84101.xlsx"));
    }

    [Fact]
    public void Bonus_a_volumi_della_elaborazione_automatica_paga_la_fascia_raggiunta()
    {
        D_Dati.Ovunque("insert into premi(id,titolo,codice_target,target,visibile,tipo_soglia,data_dal,data_al,visibile_pdv) values (84201,'TARGET N2','N84201',1,'SI','A','2024-03-01','2024-03-31',1)");
        D_Dati.Ovunque("insert into gruppi_target(id,id_target,gruppo,tipo,raggruppamento) values (84211,84201,'PISTA N2','P',0)");
        D_Dati.Ovunque("insert into contributo_premio(id,id_premio,idgruppo,titolo,valenza,valenza_compenso,visibile,peso_percentuale) values (84221,84201,84211,'SIM N2',1,'1',1,1)");
        // Three lines of service 84221 give three points. That passes the 2-point step of the
        // bonus but not the 5-point one, so band 1 with its 100 is expected.
        D_Dati.Vendita("negozio1", 1, 84231, "2024-03-05", 84241, 84201, 84221, 84221, 84221);
        // bonus type 6 (volumes): from 2 points 100, from 5 points 300
        BaseDati.Esegui("npuntocassa", "insert ignore into tabella_target_bonus(id,titolo,ordine_calcolo) values (6,'COMMITTENZA VOLUMI',1)");
        // s1 and s2 are the point steps and c1 and c2 the amounts of each step, all stored as
        // strings.
        BaseDati.Esegui("npuntocassa", "insert into target_bonus(id,id_premio,id_tipo_bonus,titolo,s1,s2,c1,c2,azienda) values (84251,84201,6,'VOLUMI N2','2','5','100','300','AZIENDA')");

        // The threshold row has no explicit id. It is deleted right after the run so it does not
        // stay in the shared schema for other tests.
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda) values (84211,'PISTA N2',1,9999,'10','AZIENDA')");

        InCartella("N_bonus", () => new target_statistiche(BaseDati.ip, fx.negozi, fx.negozi).avvia_elaborazione_automatica("", false, "84201"));
        BaseDati.Esegui("npuntocassa", "delete from soglie_target_new where idgruppo=84211");

        // e.bonus=1 picks the bonus elaboration. Its row carries the bonus title as track name,
        // band 1 and the 100 paid for that band.
        Assert.Equal("VOLUMI N2|1|100", Convert.ToString(BaseDati.Valore("npuntocassa", "select concat(d.pista,'|',d.soglia,'|',d.totalepista_number) from target_elaborazione_dtcalcolo as d join target_elaborazione as e on e.id=d.id_elaborazione where e.id_premio=84201 and e.bonus=1")));
        // the whole bonus goes to NEGOZIO1, the only shop of AZIENDA that sold
        Assert.Equal(100.0, BaseDati.Valore("npuntocassa", "select totale from target_elaborazione_produzione where id_target=84201 and nome_pista='VOLUMI N2' and id_magazzino=1"));
    }
}
