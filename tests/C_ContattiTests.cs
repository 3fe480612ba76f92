/*
 * Tests the contact class against the central schema and the two shop schemas. Each test builds a
 * `contatti` object, calls its insert, update, load or delete methods, and then reads the
 * resulting rows straight from the schemas through the `C_Db` helpers. Most tests also check the
 * copies of each change in the other schemas or in the `sql` queue table. Rows are set up with
 * fixed ids in the 6000 range, so each test finds its own data.
 */
using System;
using System.Data;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class C_ContattiTests
{
    /// <summary>
    /// Shared database fixture. It supplies the shop list (`negozi`) and the row for shop 1
    /// (`negozio1`) that some constructors take.
    /// </summary>
    readonly BaseDati fx;
    public C_ContattiTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Builds a contact object over every shop, with null as the third argument. Tests that need a
    /// shop context pass `fx.negozio1` there instead.
    /// </summary>
    contatti Nuovo() { return new contatti(ip, fx.negozi, null); }

    [Fact]
    public void Contatto_creato_modificato_e_cancellato()
    {
        contatti c = Nuovo();
        // The new contact's id comes back from the insert, and the test expects the row to already
        // be present in `negozio2`.
        int id = c.insert_contatto("LUCA", "BIANCHI", "3401000001", "BNCLCU", "VETRINA", "5", "MARIO");
        Assert.Equal("BIANCHI", N2("select cognome from contatti where id=" + id + " and idcentro=0"));

        // Sets the two dates directly in the central row before loading it. `modificaContatto`
        // must then carry them through, which the check below confirms.
        Esegui("npuntocassa", "update contatti set data_nascita='1990-05-04',data_ricontatto='2026-12-31' where id=" + id + " and idcentro=0");
        c.carica_contatto(id.ToString(), "0");
        Assert.Equal("MARIO", c.operatore_c);
        c.abilita_sms = 1;
        // After the update, the test expects `abilita_whatsapp` to read 1 in `negozio1`.
        Assert.True(c.modificaContatto());
        Assert.Equal(1, N1("select abilita_whatsapp from contatti where id=" + id));
        Assert.Equal("1990-05-04|2026-12-31", Sede("select concat(data_nascita,'|',date(data_ricontatto)) from contatti where id=" + id + " and idcentro=0"));

        // Changes the mobile number. The second object below can find the contact only under the
        // new number.
        Assert.True(c.modifica_contatto("LUCA", "BIANCHI", "3401000009", "BNCLCU", "RICHIAMARE", id.ToString(), "0"));
        contatti d = Nuovo();
        d.carica_contatto_daCell("3401000009");
        Assert.Equal("RICHIAMARE", d.note);
        // The mobile number is empty, so the lookup in `negozio2` can only match on the `BNCLCU`
        // code, and it finds the same id.
        d.carica_contatto_byCell_or_byCF("", "BNCLCU", "negozio2");
        Assert.Equal(id.ToString(), d.id);

        // Deleting moves the row into `contatti_cancellati` in the central schema and removes it
        // from all three schemas. It also leaves two queued delete statements for the id, matched
        // by the LIKE prefix below.
        Assert.True(d.cancella_contatto("MARIO"));
        Assert.Equal("BIANCHI", Sede("select cognome from contatti_cancellati where id=" + id));
        Assert.Equal(0L, Conta("npuntocassa", "contatti where id=" + id));
        Assert.Equal(0L, Conta("negozio1", "contatti where id=" + id));
        Assert.Equal(0L, Conta("negozio2", "contatti where id=" + id));
        Assert.Equal(2L, Conta("npuntocassa", "`sql` where `sql` like 'delete from contatti where id=''" + id + "''%'"));
    }

    [Fact]
    public void Aggiorna_contatto_scrive_il_consenso_whatsapp()
    {
        // Only the central schema gets this row. The update and reload must work from there, for
        // centre 3.
        Esegui("npuntocassa", "insert into contatti(id,idcentro,cognome) values (6001,3,'CONSENSO')");
        contatti c = Nuovo();
        // The numeric arguments pass 1 as flags. After reloading, the test expects both the SMS
        // and the email consent to be 1.
        Assert.True(c.aggiorna_contatto("6001", "3", "", "ELSA", "CONSENSO", "3402000001", "", 1, 1, "", "", 1, ""));
        c.carica_contatto("6001", "3");
        Assert.Equal(1, c.abilita_sms);
        Assert.Equal(1, c.abilita_email);
    }

    [Fact]
    public void Cancellazione_di_un_contatto_di_vendita_anche_nel_negozio()
    {
        foreach (string s in new[] { "npuntocassa", "negozio1" })
            Esegui(s, "insert into contatti(id,idcentro,cognome) values (6101,1,'VENDITA')");
        // Here the object gets shop 1 as its third argument. Deleting must then also remove the
        // `negozio1` copy and queue exactly one statement for ip 127.0.0.1.
        contatti c = new contatti(ip, fx.negozi, fx.negozio1);
        c.carica_contatto("6101", "1");
        Assert.True(c.cancella_contatto("MARIO"));
        Assert.Equal(0L, Conta("negozio1", "contatti where id=6101"));
        Assert.Equal(1L, Conta("npuntocassa", "`sql` where `sql` like '%6101%' and ip='127.0.0.1'"));
    }

    [Fact]
    public void Contatti_da_landing_page()
    {
        contatti c = Nuovo();
        // A landing-page insert is expected to set operator LANDING and to store the campaign text
        // as the note in `negozio1`.
        int id = c.insert_contatto_da_landingpage("SARA", "VERDI", "3403000001", "sara@example.org", "2024-05-02 10:00:00", "PROMO FIBRA");
        Assert.Equal("LANDING", N1("select operatore from contatti where id=" + id));
        Assert.Equal("PROMO FIBRA", N1("select note_contatto from contatti where id=" + id));
        // The new note is expected to be appended after the old one with a space, giving "PROMO
        // FIBRA RICHIAMATA" in the central schema.
        Assert.True(c.modifica_contatto_da_landingpage(id.ToString(), "0", "SARA", "VERDI", "3403000002", "sara@example.org", "RICHIAMATA"));
        Assert.Equal("PROMO FIBRA RICHIAMATA", Sede("select note_contatto from contatti where id=" + id));
    }

    [Fact]
    public void Numero_in_blacklist_e_tolto()
    {
        contatti c = Nuovo();
        Assert.True(c.aggiungi_a_blacklist("MARIO", "3404000001"));
        Assert.Equal(1L, Conta("negozio2", "contatti_blacklist where ntelefono='3404000001'"));
        // `elimina_da_blacklist` takes no number argument, so the number must be set on the object
        // first.
        c.cellulare = "3404000001";
        Assert.True(c.elimina_da_blacklist());
        Assert.Equal(0L, Conta("negozio2", "contatti_blacklist where ntelefono='3404000001'"));
    }

    [Fact]
    public void Verifica_operatore_telefonico_sostituisce_la_precedente()
    {
        contatti c = Nuovo();
        using (MySqlConnection conn = new Connessione().connect_master(ip))
        {
            // The first check for the number is stored. The second, with a different current
            // operator, must leave a single row holding ILIAD.
            c.insertVerificaOperatoreNumTel("3405000001", "TIM", "TIM", "now()", "OK", "", "", "NO", conn, "{}");
            Assert.True(c.insertVerificaOperatoreNumTel("3405000001", "TIM", "ILIAD", "now()", "OK", "", "", "NO", conn, "{}"));
        }
        DataTable dt = c.dammi_verifiche_operatoreTelefonico_("3405000001");
        Assert.Single(dt.Rows);
        Assert.Equal("ILIAD", dt.Rows[0]["oper_tel_attuale"]);
    }

    [Fact]
    public void Ricontatti_del_negozio_e_registro_modifiche()
    {
        // Takes one above the highest id in `negozio2`, so the inserted contact cannot clash with
        // an existing one and is the last one inserted.
        string id = (Convert.ToInt64(N2("select ifnull(max(id),0) from contatti")) + 1).ToString();
        // The recall date is two days ahead, inside the 5-day window asked for below, so the
        // contact shows up with the shop name as `pdv`.
        Esegui("negozio2", "insert into contatti(id,idcentro,cognome,note_contatto,data_ricontatto) values (" + id + ",2,'RICONTATTO','CHIEDE OFFERTA',now() + interval 2 day)");
        contatti c = Nuovo();
        DataTable dt = c.getContatti_daRicontattare_scadenza(5, ip, "negozio2", "NEGOZIO2");
        Assert.Equal("NEGOZIO2", dt.Select("id=" + id + "")[0]["pdv"]);
        Assert.True(c.isLastContattoInserito(id, "2", ip, "negozio2"));

        // Writes a log entry that keeps the old note. The history read back must show it in
        // `note_ricontatto_old`.
        c.insert_log_modifica_contatto("2", "MARIO", id, "2", "CHIEDE OFFERTA", "2024-06-01");
        DataTable log = c.getContatti_daRicontattare_Storico(ip, "negozio2", id, "2");
        Assert.Equal("CHIEDE OFFERTA", log.Rows[0]["note_ricontatto_old"]);
    }

    [Fact]
    public void Stati_contatto_e_storico_del_contatto()
    {
        contatti c = Nuovo();
        Assert.True(c.aggiungi_StatoContatto("INTERESSATO"));
        // The new state's id is looked up by its text in the full list, since
        // `aggiungi_StatoContatto` returns only a bool.
        string idstato = c.get_StatiContatto("").Select("stato='INTERESSATO'")[0]["id"].ToString();
        c.update_StatoContatto(idstato, "MOLTO INTERESSATO");
        // A state that no contact history uses yet can be deleted. After the automatic state
        // insert below, the same call must return false.
        Assert.True(c.StatoContatto_eliminabile(idstato));

        // The contact is created in every schema listed in `schemi`, so the state change has a row
        // to update wherever it writes.
        foreach (string s in schemi)
            Esegui(s, "insert into contatti(id,idcentro,cognome) values (6301,1,'STORICO')");
        // An operator with id 6301 lets the history join fill in the name GINO.
        Esegui("npuntocassa", "insert into operatori(idDip,nome,cognome) values (6301,'GINO','STATI')");
        c.insert_stato_contatto_automatico("6301", "1", "2024-06-01 10:00:00", "6301", idstato, "MOLTO INTERESSATO", "VUOLE FIBRA", "1", "", true, true);
        Assert.Equal("MOLTO INTERESSATO", N1("select stato from contatti where id=6301"));
        DataTable storico = c.dammi_storico_contatto("6301", "1");
        Assert.Equal("VUOLE FIBRA", storico.Rows[0]["note"]);
        Assert.Equal("GINO", storico.Rows[0]["nome"]);
        Assert.False(c.StatoContatto_eliminabile(idstato));
    }

    [Fact]
    public void Stato_contatto_dal_negozio_in_coda_per_la_sede()
    {
        Esegui("negozio1", "insert into contatti(id,idcentro,cognome) values (6401,1,'DAL NEGOZIO')");
        contatti c = new contatti(ip, fx.negozi, fx.negozio1);
        // Called with a shop context and `negozio1` as schema. The test expects the state and one
        // history row in `negozio1`, plus 4 not-yet-executed queued statements there that mention
        // 6401.
        c.insert_stato_contatto_automatico("6401", "1", "2024-06-02 09:00:00", "1", "1", "RICHIAMATO", "OK", "1", "negozio1", false, false);
        Assert.Equal("RICHIAMATO", N1("select stato from contatti where id=6401"));
        Assert.Equal(1L, Conta("negozio1", "contatti_storico where id_contatto=6401"));
        Assert.Equal(4L, Conta("negozio1", "`sql` where `sql` like '%6401%' and eseguito='NO'"));
    }

    [Fact]
    public void Stati_di_lavorazione_crm()
    {
        contatti c = Nuovo();
        // The two integer flags are expected to set `appuntamento_preso` to 1 and to make the
        // config view report `tipo_stato` APPUNTAMENTO.
        Assert.True(c.aggiungi_StatoContatto_crm("APPUNTAMENTO FISSATO", 1, 1));
        DataTable stati = c.get_StatiLavorazioneContatto_crm("");
        DataRow r = stati.Select("stato='APPUNTAMENTO FISSATO'")[0];
        string id = r["id"].ToString();
        Assert.Equal(1, N1("select appuntamento_preso from crm_stati_lavorazione where id=" + id));
        // The overload with four filter flags must still return the new state exactly once.
        Assert.Single(c.get_StatiLavorazioneContatto_crm("", false, true, false, true).Select("id=" + id));
        Assert.Equal("APPUNTAMENTO", c.get_StatiLavorazioneContatto_crmConfig("").Select("id=" + id)[0]["tipo_stato"]);
        c.update_StatoContatto_crm(id, "APPUNTAMENTO PRESO", 1, 1);
        Assert.True(c.StatoContatto_eliminabile_crm(id));
        c.elimina_StatoContatto_crm(id);
        Assert.Equal(0L, Conta("negozio2", "crm_stati_lavorazione where id=" + id));
    }

    [Fact]
    public void Vendite_e_lavorazioni_di_un_contatto()
    {
        // Three sale rows: two tied to contact 6501 of centre 1, and one with no contact but with
        // the phone number. The test expects two rows back.
        Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(documento,idcontatto,idcentro_contatto,numtel,datadoc) values ('CO',6501,1,'',now()),('FT',6501,1,'',now()),('CO',0,0,'3406000001',now())");
        // The contact's CRM work row points at state 6501, so the work list returns its text DA
        // RICHIAMARE.
        Esegui("npuntocassa", "insert into crm_stati_lavorazione(id,stato) values (6501,'DA RICHIAMARE')");
        Esegui("npuntocassa", "insert into crm_contatti_lavorazione(id_contatto,idcentro_contatto,id_stato) values (6501,1,6501)");
        contatti c = Nuovo();
        Assert.Equal(2, c.dammi_vendite_contatto("6501", "1", "3406000001").Rows.Count);
        Assert.Equal("DA RICHIAMARE", c.dammi_lavorazioni_contatto("6501", "1").Rows[0]["stato"]);
    }
}
