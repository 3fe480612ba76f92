/*
 * Tests the operator class for CRM sessions, creating and propagating operators, logins, listings,
 * shop and company visibility, and shop movements. It also covers attendance totals through
 * `Dipendenti` and the app login through `Zalrovia_APP`. Each test inserts its own rows with fixed
 * ids and then checks the central schema and the shop schemas directly. The `operatori` object
 * carries state in public fields (name, user, mansione, flags) that the search and save methods
 * read, so fields are set before each call.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class C_OperatoriTests
{
    readonly BaseDati fx;
    public C_OperatoriTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Passes the shop list as both the second and the third constructor argument.
    /// </summary>
    operatori Nuovo() { return new operatori(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Sessioni_crm_aperte_forzate_e_chiuse()
    {
        operatori op = Nuovo();
        // The CRM login returns the session id that the session checks below use.
        int id = op.login_operatore_crm("91", "OPERATORE CRM");
        Assert.Single(op.dammi_operatori_loggati_crm().Select("id=" + id));
        // A forced logout leaves one row for `controlla_logout`. The session counts as logged out
        // only after `logout_effettuato`, and then it is no longer listed as logged in.
        op.forza_logout(id.ToString(), "CAPO");
        Assert.Single(op.controlla_logout(id).Rows);
        Assert.False(op.controlla_logout_effettuato(id.ToString()));
        op.logout_effettuato(id.ToString());
        Assert.True(op.controlla_logout_effettuato(id.ToString()));
        Assert.Empty(op.dammi_operatori_loggati_crm().Select("id=" + id));
    }

    [Fact]
    public void Operatore_creato_modificato_e_cancellato_anche_nei_negozi()
    {
        operatori op = Nuovo();
        op.nome = "PIERO"; op.cognome = "NUOVO"; op.user = "piero"; op.password = "pw-piero"; op.mansione = "VENDITORE";
        op.inServizio = "SI"; op.centroRiferim = "NEGOZIO1"; op.monteOre = "40";
        // Returns the new operator's id as a string. The test expects the row to already be copied
        // to `negozio2`.
        string id = op.inserisciOperatore(true);
        Assert.Equal("piero", N2("select user from operatori where idDip=" + id));

        // A central document row carrying the operator's name. Renaming the operator must rewrite
        // it to "PIERO RINOMINATO".
        Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,idOperatore,operatore) values (66501,1,'CO'," + id + ",'PIERO NUOVO')");
        operatori letto = Nuovo();
        letto.getOperatoreById(id);
        letto.cognome = "RINOMINATO";
        // Only the surname changes. The user name must stay "piero" in both the central schema and
        // `negozio1`, which shows the update keeps the loaded fields.
        Assert.True(letto.modificaOperatore());
        Assert.Equal("PIERO RINOMINATO", Sede("select operatore from carscar where idOperatore=" + id));
        Assert.Equal("RINOMINATO", N1("select cognome from operatori where idDip=" + id));
        Assert.Equal("piero", Sede("select user from operatori where idDip=" + id));
        Assert.Equal("piero", N1("select user from operatori where idDip=" + id));

        // Deleting is expected to return 1 and to remove the operator from `negozio1`.
        Assert.Equal(1, letto.cancellaDipendente(id));
        Assert.Equal(0L, Conta("negozio1", "operatori where idDip=" + id));
    }

    [Fact]
    public void Accesso_al_gestionale_e_al_negozio()
    {
        // Three operators: an admin with software 1, an in-service shop seller with software 0,
        // and an out-of-service seller with software 0.
        Esegui("npuntocassa", "insert into operatori(software,nome,cognome,user,password,mansione,inservizio,magazzino) values (1,'ADA','GESTIONE','ada.g','pw-ada','AMMINISTRATORE','SI',''),(0,'UGO','CASSA','ugo.c','pin-ugo','VENDITORE','SI','NEGOZIO2'),(0,'LEO','FUORI','leo.f','pin-leo','VENDITORE','NO','NEGOZIO2')");
        operatori op = Nuovo();
        op.loginOperatore("ada.g", "pw-ada");
        Assert.True(op.esiste);
        operatori no = Nuovo();
        no.loginOperatore("ada.g", "sbagliata");
        Assert.False(no.esiste);
        // The right password alone is not enough: the shop seller with software 0 gets no login
        // here.
        no.loginOperatore("ugo.c", "pin-ugo");
        Assert.False(no.esiste);

        operatori pdv = Nuovo();
        // The shop login takes only the password. It loads the seller's store, while the
        // out-of-service seller gets an empty id.
        pdv.loginOperatorePDV("pin-ugo");
        Assert.Equal("NEGOZIO2", pdv.magazzino);
        operatori fuori = Nuovo();
        fuori.loginOperatorePDV("pin-leo");
        Assert.Equal("", fuori.id);

        operatori u = Nuovo();
        u.user = "ugo.c";
        u.userExist();
        Assert.True(u.esiste);
    }

    [Fact]
    public void Elenchi_di_operatori_e_dipendenti()
    {
        // Three TECNICO operators in NEGOZIO7: UNO is in service with software 0, DUE is out of
        // service, TRE has software 1.
        Esegui("npuntocassa", "insert into operatori(software,nome,cognome,mansione,inservizio,magazzino) values (0,'ELENCO','UNO','TECNICO','SI','NEGOZIO7'),(0,'ELENCO','DUE','TECNICO','NO','NEGOZIO7'),(1,'ELENCO','TRE','TECNICO','SI','NEGOZIO7')");
        operatori op = Nuovo();
        op.nome = "ELENCO"; op.inServizio = "SI";
        // The name and in-service filters come from the fields set just above, and only one
        // operator matches them.
        Assert.Single(op.cercaOperatori(false, false).Rows);
        Assert.Equal("ELENCO UNO", op.cercaOperatoriCombo(false).Rows[0]["dipendente"]);
        op.nome = ""; op.inServizio = ""; op.mansione = "TECNICO"; op.cognome = "TRE";
        Assert.Single(op.getOperatoriAdmin().Rows);
        // With an empty in-service filter all 3 employees are listed. With "NO" only DUE remains,
        // while the operator list gives 2.
        Assert.Equal(3, op.dammi_elenco_dipendenti("NEGOZIO7", "").Rows.Count);
        Assert.Single(op.dammi_elenco_dipendenti("NEGOZIO7", "NO").Rows);
        Assert.Equal(2, op.dammi_elenco_operatori("NEGOZIO7").Rows.Count);
    }

    [Fact]
    public void Negozi_e_aziende_visibili_da_un_operatore()
    {
        operatori op = Nuovo();
        op.inserisciAzienda("93", "AZIENDA", "AZIENDA");
        DataTable negozi = new DataTable();
        negozi.Columns.Add("numcodice");
        negozi.Rows.Add("1");
        // The shop list must have a `numcodice` column. Here it enables shop 1 for operator 93.
        op.salvaNegoziOperatore("93", negozi);
        op.cercaNegoziOperatore_("93");
        Assert.Single(op.negozi_abilitati.Rows);

        // After one `inserisciAzienda` call, two enabled companies are expected for operator 93.
        Assert.Equal(2, op.caricaAziendeAbilitate("93").Rows.Count);
        op.mansione = "VENDITORE";
        DataTable aziende = null;
        // one more company, with an apostrophe in its name
        Esegui("npuntocassa", "insert into daticentri(NomeCentro,numcodice,Nomedb,ip,iplocal,aperto,attivo,azienda,ragionesociale) values ('BAR D''ANGOLO',93,'negozio2','127.0.0.1','127.0.0.1','SI','SI','AZ93','D''ANGELO SRL')");
        op.inserisciAzienda("93", "AZ93", "AZ93");
        try
        {
            // The `aziende` table is passed by ref and starts null. Only NEGOZIO1 is expected as
            // visible, and the call also writes it as the dashboard store in the central schema.
            DataTable visibili = op.carica_tabella_daticentri_abilitati("93", false, ref aziende);
            Assert.Single(visibili.Rows);
            Assert.Equal("NEGOZIO1", visibili.Rows[0]["NomeCentro"]);
            Assert.Equal("NEGOZIO1", Sede("select magazzino from dashboard_utenti_negozi where id_operatore=93"));
        }
        finally { Esegui("npuntocassa", "delete from daticentri where numcodice=93"); }

        // Both deletes are expected to return false while still clearing the operator's companies
        // and shops.
        Assert.False(op.cancellapdvDip("93"));
        Assert.False(op.cancellaAziendeDip("93"));
        Assert.Empty(op.caricaAziendeAbilitate("93").Rows);
        Assert.Equal(0L, Conta("npuntocassa", "operatori_negozi where idOperatore=93"));
    }

    [Fact]
    public void Operatore_con_movimenti_in_un_negozio()
    {
        Esegui("negozio2", "insert into carscar(id,idcentro,documento,idOperatore) values (66502,2,'CO',94)");
        operatori op = Nuovo();
        // Shop 2 holds a movement for operator 94 but none for 95.
        Assert.True(op.esiste_movimentaz_operatore("94"));
        Assert.False(op.esiste_movimentaz_operatore("95"));
        // a company with no shops yet
        Assert.False(new operatori(ip, fx.negozi.Clone(), fx.negozi).esiste_movimentaz_operatore("94"));
    }

    [Fact]
    public void Presenze_di_un_dipendente_e_riepilogo_di_tutti_i_negozi()
    {
        Esegui("negozio1", "insert into operatori(idDip,nome,cognome) values (96,'ORA','RIO')");
        // Day one has two in/out pairs (09:00-13:00 and 14:00-16:30). Day two has one pair
        // (09:00-10:00).
        Esegui("negozio1", "insert into reg_presenze(idDip,idCentro,data,ora,tipo,cambio) values (96,1,'2024-03-04','09:00:00','Entrata','0'),(96,1,'2024-03-04','13:00:00','Uscita','0'),(96,1,'2024-03-04','14:00:00','Entrata','0'),(96,1,'2024-03-04','16:30:00','Uscita','0'),(96,1,'2024-03-05','09:00:00','Entrata','0'),(96,1,'2024-03-05','10:00:00','Uscita','0')");
        Dipendenti dip = new Dipendenti(ip, "negozio1");
        // 240 + 150 minutes of worked time gives 390 for 2024-03-04.
        Assert.Equal(390d, dip.controllaOrariDipendetiInCentri("1", "96", "2024-03-04"));
        DataTable orari = dip.dtOrariDip(new DateTime(2024, 3, 4), new DateTime(2024, 3, 5), "96");
        Assert.Equal(3, orari.Rows.Count);
        // "7:30" is 450 minutes, the 390 of the fourth plus the 60 of the fifth, over the two-day
        // range.
        Assert.Equal("7:30", orari.Rows[0]["totale_date"]);

        // The all-shop summary is expected to open with a row naming the centre, with the
        // employee's totals on the row after it.
        DataTable tutti = Nuovo().CaricaOrariDipendenti(new DateTime(2024, 3, 4), new DateTime(2024, 3, 5), "1", "96");
        Assert.Equal("NEGOZIO1", tutti.Rows[0]["centro"]);
        Assert.Equal("ORA RIO", tutti.Rows[1]["dipendente"]);
        Assert.Equal("7:30", tutti.Rows[1]["totale_date"]);
    }
    [Fact]
    public void Accesso_dall_app_con_i_negozi_dell_operatore()
    {
        Esegui("npuntocassa", "insert into operatori(idDip,software,nome,cognome,user,password,mansione,inservizio) values (98,1,'APP','MOBILE','app.m','pw-app','VENDITORE','SI')");
        Esegui("npuntocassa", "insert into operatori_aziende(idDip,cod_azienda,azienda) values (98,'AZIENDA','AZIENDA')");
        // The app class connects on the MySQL port read from the application settings.
        Zalrovia_APP app = new Zalrovia_APP(ip, System.Configuration.ConfigurationManager.AppSettings["mysql_port"]);
        operatori op = app.login_operatore("app.m", "pw-app");
        Assert.Equal("98", op.id);
        // Operator 98 is enabled for the company AZIENDA, and the test expects it to get the two
        // shops, both in the login result and in the shop list.
        Assert.Equal(2, op.negozi_abilitati_new.Count);
        Assert.Equal(2, app.elenco_pdv("98").Rows.Count);
    }
}
