/*
 * Tests the shared database services: replicating statements into shops and queueing them in the
 * central `sql` table, shop lookups, installation codes, central flags, assistance records, a
 * custom competition-pay module, and two `W3` page and import helpers. Checks read the schemas
 * directly. `Coda` counts exact queued copies of a statement, and `RigaVersion` makes sure a
 * `version` row exists before tests update it.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using AlraLix;
using AlraLix.customize_clienti;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class C_ServiziTests
{
    readonly BaseDati fx;
    public C_ServiziTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Apostrophes are doubled so the statement text can sit inside the SQL literal and be matched
    /// exactly.
    /// </summary>
    static long Coda(string testo) { return Conta("npuntocassa", "`sql` where `sql`='" + testo.Replace("'", "''") + "'"); }

    static void RigaVersion(string schema)
    {
        // Inserts only when the table is empty, so repeated runs keep a single `version` row.
        Esegui(schema, "insert into version(vultima) select '' from dual where not exists (select * from version)");
    }

    [Fact]
    public void Istruzione_replicata_nei_negozi_e_in_coda_solo_per_quelli_aperti()
    {
        // Works on a copy so that closing shop 2 does not change the shared fixture. The statement
        // still reaches `negozio2`, and exactly one copy is queued.
        DataTable negozi = fx.negozi.Copy();
        negozi.Select("numcodice=2")[0]["aperto"] = "NO";
        DB_Utility db = new DB_Utility(ip, negozi);
        string sql = "insert into tabella_vettori(id,vettore) values (6601,'CORRIERE REPLICA')";
        db.scriviSqlInLocale(sql);
        Assert.Equal(1L, Conta("negozio2", "tabella_vettori where id=6601"));
        Assert.Equal(1L, Coda(sql));

        string sql2 = "update tabella_vettori set vettore='SOLO NEGOZIO 1' where id=6601";
        // The extra "1" limits the update to shop 1, so `negozio2` keeps the old value.
        new DB_Utility(ip, fx.negozi).scriviSqlInLocale(sql2, "1");
        Assert.Equal("SOLO NEGOZIO 1", N1("select vettore from tabella_vettori where id=6601"));
        Assert.Equal("CORRIERE REPLICA", N2("select vettore from tabella_vettori where id=6601"));
        Assert.Equal(1L, Coda(sql2));

        // a parameter's value goes into the shops and into the queued copy
        new DB_Utility(ip, fx.negozi).scriviSqlInLocale("update tabella_vettori set vettore=@vettore where id=6601", new MySqlParameter("@vettore", "CORRIERE PARAMETRO"));
        Assert.Equal("CORRIERE PARAMETRO", N2("select vettore from tabella_vettori where id=6601"));
        Assert.Equal(2L, Coda("update tabella_vettori set vettore='CORRIERE PARAMETRO' where id=6601"));

        // a first shop that cannot be reached does not stop the others
        DataTable guasto = fx.negozi.Copy();
        // Port 1 makes the first shop unreachable. The second shop must still get the update.
        guasto.Rows[0]["iplocal"] = "127.0.0.1:1";
        new DB_Utility(ip, guasto).scriviSqlInLocale("update tabella_vettori set vettore='DOPO IL GUASTO' where id=6601");
        Assert.Equal("DOPO IL GUASTO", Valore(guasto.Rows[1]["nomedb"].ToString(), "select vettore from tabella_vettori where id=6601"));
    }

    [Fact]
    public void Coda_per_i_negozi_remoti()
    {
        DB_Utility db = new DB_Utility(ip, fx.negozi);
        ArrayList script = new ArrayList();
        script.Add(new script_sql("delete from log where id=6701", ip));
        script.Add(new script_sql("delete from log where id=6702", "10.0.0.99"));
        db.scriviInSql(script);
        Assert.Equal(1L, Coda("delete from log where id=6701"));
        Assert.Equal(0L, Coda("delete from log where id=6702"));

        using (MySqlConnection conn = new Connessione().connect_master(ip))
        {
            // The queued row is written inside the given transaction, so the rollback leaves no
            // trace of it.
            MySqlTransaction tr = conn.BeginTransaction();
            db.scriviInSql("delete from log where id=6703", tr, ip);
            tr.Rollback();
        }
        Assert.Equal(0L, Coda("delete from log where id=6703"));
    }

    [Fact]
    public void Negozi_cercati_per_azienda_codice_e_nome()
    {
        DB_Utility db = new DB_Utility(ip, fx.negozi);
        Assert.Equal("NEGOZIO2", db.dammi_elenco_negozi_ByRagsoc("NEGOZIO 2 SRL", null).Rows[0]["NomeCentro"]);
        Assert.Equal("negozio1", db.dammi_dati_centro("1").Rows[0]["Nomedb"]);
        // a code missing from the list of shops gives no row
        DataTable codici = new DataTable();
        codici.Columns.Add("numcodice");
        codici.Rows.Add("9");
        codici.Rows.Add("1");
        // Code 9 is not among the shops, so only NEGOZIO1 comes back.
        DataTable centri = db.dammi_dati_centri_ByIdC(codici);
        Assert.Equal("NEGOZIO1", Assert.Single(centri.Rows.Cast<DataRow>())["NomeCentro"]);
        Assert.Equal("2", db.dammi_dati_centroByNome("NEGOZIO2").Rows[0]["numcodice"].ToString());
        // A shop-1 point of sale keyed to carscar '2' makes NEGOZIO2 visible from shop 1.
        Esegui("negozio1", "insert into puntivendita(nome,carscarkey) values ('VISIBILE','2')");
        DataTable visibili = db.dammi_elenconegozio_visibilida_pdv("1");
        Assert.Equal("NEGOZIO2", visibili.Rows[0]["NomeCentro"]);
    }

    [Fact]
    public void Codice_di_installazione_della_sede_e_del_negozio()
    {
        RigaVersion("npuntocassa");
        RigaVersion("negozio1");
        DB_Utility db = new DB_Utility(ip, fx.negozi);
        // Stores the company code centrally and the shop code in `negozio1`. The code and its type
        // are then read back through ref arguments.
        db.registra_codice_azienda("AZ-001", null);
        Assert.True(db.registra_codice_pdv_("PDV-001", "negozio1"));
        string codice = ""; int tipo = -1;
        db.dammi_codice_azienda(ref codice, ref tipo);
        Assert.Equal("AZ-001", codice);
        Assert.Equal("PDV-001", N1("select codice_installazione from version"));
        // the shops of one company, with the code of each
        Assert.Equal("PDV-001", Assert.Single(db.dammi_elenco_negozi_concodiceattivazione("NEGOZIO 1 SRL").Rows.Cast<DataRow>())["codice_installazione"]);
        // Removing the code by shop name clears `codice_installazione` in `negozio1` to an empty
        // string.
        Assert.True(db.elimina_codice_azienda("NEGOZIO1"));
        Assert.Equal("", N1("select codice_installazione from version"));
    }

    [Fact]
    public void Indicatori_e_controlli_della_sede()
    {
        RigaVersion("npuntocassa");
        DB_Utility db = new DB_Utility(ip, fx.negozi);
        db.set_ricalcolo_salvadanaiotim_dafare("SI");
        Assert.Equal("SI", db.get_ricalcolo_salvadanaiotim_dafare());
        Esegui("npuntocassa", "insert into tabella_customcliente(tipo,entry_point) values ('X_CONTROLLO',7)");
        Assert.Equal(7, db.controlla_customizzazione("X_CONTROLLO"));
        Assert.True(db.verifica_mysql_server());
        // With an unreachable port the server check returns false instead of true.
        Assert.False(new DB_Utility("127.0.0.1:1", fx.negozi).verifica_mysql_server());
    }

    [Fact]
    public void Blocco_dell_elaborazione_target()
    {
        RigaVersion("npuntocassa");
        UtilityServer us = new UtilityServer(ip, fx.negozi, fx.negozi);
        // The test expects the start check to return true and set `inlavorazione_elaboratarget` to
        // 1. Ending with true sets it back to 0.
        us.termina_elaborazione_target(false);
        Assert.True(us.controlla_elaboratarget_avviato("CLIENTE", false));
        Assert.Equal(1, Convert.ToInt32(Sede("select inlavorazione_elaboratarget from version")));
        us.termina_elaborazione_target(true);
        Assert.Equal(0, Convert.ToInt32(Sede("select inlavorazione_elaboratarget from version")));
    }

    [Fact]
    public void Stati_centri_e_moduli_di_assistenza()
    {
        assistenza a = new assistenza(ip, fx.negozi, fx.negozi);
        // A new assistance state is expected in `negozio2` under the same id as in the returned
        // list.
        a.inserisci_stato_Assistenza("IN RIPARAZIONE", "LAB", 1, 0, 0, "", "", "");
        DataRow stato = a.getstatiAssistenza(false).Select("stato='IN RIPARAZIONE'")[0];
        Assert.Equal(1L, Conta("negozio2", "tabella_stati where id=" + stato["id"]));

        // The supplier code 661.0.1 lets the new centre, created with code "661", show LABORATORIO
        // SRL as `Forn`.
        Esegui("npuntocassa", "insert into anagrafica(codice,tipo,RagioneSociale) values ('661.0.1','FORNITORE','LABORATORIO SRL')");
        a.inserisci_centro_Assistenza("LAB ESTERNO", "E", 1, "661", "lab@example.org");
        Assert.Equal("LABORATORIO SRL", a.getCentriAssistenza(false).Select("titolo='LAB ESTERNO'")[0]["Forn"]);

        string id = a.inserisci_moduloassistenza("MODULO RESO", "");
        // Updating the form with shop 1 and the flag 1 makes it visible from `negozio1`.
        a.update_moduloassistenza_(id, "MODULO RESO", "", 1, fx.negozio1, false);
        Assert.True(a.ModuloAssistenzaVisibilesuPDV("negozio1", id));
    }

    [Fact]
    public void Pratica_di_assistenza_modificata_annullata_e_documentata()
    {
        Esegui("negozio2", "insert into mag_assistenza(id,id_stato,stato) values (6801,1,'APERTA')");
        assistenza a = new assistenza(ip, fx.negozi, fx.negozi);
        // The changes are taken from the public fields set here, so they must be filled in before
        // `modificaAssistenza_`.
        a.id = "6801"; a.id_stato = "2"; a.stato = "CHIUSA"; a.data_modifica = "2024-05-10"; a.id_carscar = "0";
        Assert.True(a.modificaAssistenza_(fx.negozio2));
        Assert.Equal("CHIUSA", N2("select stato from mag_assistenza where id=6801"));
        Assert.True(a.annullaAssistenza_(fx.negozio2));
        Assert.Equal("1", N2("select annullata from mag_assistenza where id=6801").ToString());
        a.tipo_doc = "RA"; a.num_pratica = "6801"; a.puntovendita = "NEGOZIO2"; a.nome_operatore = "MARIO"; a.tot_doc = "49.90";
        // Returns the new document id. Its gross total must be 49.90, taken from `tot_doc`.
        string iddoc = a.inserisciDocGestioneAssistenza(fx.negozio2);
        Assert.Equal(49.9m, Convert.ToDecimal(N2("select Totlordo from carscar where id=" + iddoc)));
    }

    [Fact]
    public void Configurazione_assistenza_per_tutti()
    {
        // Adds one config row to each schema only if none exists, so the save has a row to update
        // everywhere.
        foreach (string s in schemi)
            Esegui(s, "insert into configurazioni(tipo_prezzo) select '' from dual where not exists (select * from configurazioni)");
        assistenza a = new assistenza(ip, fx.negozi, fx.negozi);
        a.salva_config_Assistenza("LISTINO", "ASS01");
        Assert.Equal("ASS01", a.get_config_Assistenza().Rows[0]["codart_assistenza"]);
        Assert.Equal("LISTINO", N2("select tipo_prezzo from configurazioni limit 1"));
    }

    [Fact]
    public void Compensi_gara_dipendenti_a_pagamento_fisso()
    {
        Esegui("npuntocassa", "insert into target_dipendenti_elaborazione(id,id_target) values (6901,69)");
        // Two GINO rows for sub-prize 61 (qta 2 and 1) and one PIA row for sub-prize 62 (qta 5).
        Esegui("npuntocassa", "insert into target_dipendenti_attivazioni(id_elaborazione,id_sotto_premio,datadoc,qta,idoperatore,operatore,numvend,idcentro) values (6901,'61','2024-05-15',2,'7','GINO',11,1),(6901,'61','2024-05-15',1,'7','GINO',12,1),(6901,'62','2024-05-15',5,'8','PIA',13,1)");
        x_talsatec x = new x_talsatec(ip);
        // Pays a fixed 10.5 per unit on sub-prize 61 only. GINO gets 10.5 × (2 + 1) = 31.5, and
        // PIA, on 62, gets no row.
        x.insert_conf(5, 2024, "F", 10.5m, 0, 61, "FIBRA", "FISSO", "", "0", "GARA FIBRA", "69");
        x.calcolo_target_dipendenti("5", "2024", "2024-05-15", false);
        DataTable ris = Leggi("npuntocassa", "select dipendente,compenso from x_talsatec_compensigara where id_target=69");
        Assert.Single(ris.Rows);
        Assert.Equal(31.5m, Convert.ToDecimal(ris.Select("dipendente='GINO'")[0]["compenso"]));
        x.delete_conf(x.dammi_configurazioni("5", "2024").Rows[0]["id"].ToString());
        Assert.Empty(x.dammi_configurazioni("5", "2024").Rows);
    }

    [Fact]
    public void Dati_cliente_dalla_pagina_del_gestore()
    {
        // A page with an identifier block and label/value div pairs. Surname, phone and tax code
        // are expected in the ref arguments.
        string pagina = "<div>Identificativo Anagrafica:<div class=x>3331234567</div><span></span>"
            + "<div class=l>CAP</div>\n<div class=v>00100</div>\n<div class=l>CODICE FISCALE</div>\n<div class=v>RSSMRA80A01H501U</div>\n"
            + "<div class=l>COGNOME</div>\n<div class=v>ROSSI</div>\n<div class=l>COMUNE</div>\n<div class=v>ROMA</div>\n"
            + "<div class=l>NOME</div>\n<div class=v>MARIO</div>\n<div class=l>PROVINCIA</div>\n<div class=v>RM</div>";
        string cognome = "", nome = "", tel = "", cf = "";
        new W3(ip, fx.negozi).elabora_pagina_invoice(pagina, ref cognome, ref nome, ref tel, ref cf);
        Assert.Equal("ROSSI", cognome);
        Assert.Equal("3331234567", tel);
        Assert.Equal("RSSMRA80A01H501U", cf);
    }

    [Fact]
    public void Carico_segnato_come_inviato_ad_angelia()
    {
        foreach (string s in new[] { "npuntocassa", "negozio1" })
            Esegui(s, "insert into carscar(id,idcentro,documento,data_movimento) values (66601,1,'CA',now())");
        // Makes sure config row 2 exists in `negozio1`.
        Esegui("negozio1", "insert into tabella_config_importlistini(id,last_data_doc) select 2,'2000-01-01' from dual where not exists (select * from tabella_config_importlistini where id=2)");
        W3 w = new W3(ip, fx.negozi);
        // The load starts out as not yet sent. Closing its import must flip the check to true.
        Assert.False(w.isInviato_isAntecedente_Angelia("66601", "1", "NEGOZIO1", ""));
        w.chiudi_importazione_caricoangelia_gest("66601", "1", "NEGOZIO1");
        Assert.True(w.isInviato_isAntecedente_Angelia("66601", "1", "NEGOZIO1", ""));
    }
}
