/*
 * Tests the contact lists of the CRM through Lista_Contatti. It covers building lists from sales
 * or by hand, adding and removing numbers, assigning contacts to operators, and list permissions
 * per shop and operator. It also covers promotion links, working a contact up to a shop
 * appointment, list messages and contacts coming from landing pages. Seeds go into the central
 * schema and the object is built from the fixture's shop table. Results are read back through the
 * object and from the shop schemas, to check that each change also reached negozio1 or negozio2.
 * Each test uses its own ids, because the database is shared.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class C_ListeContattiTests
{
    readonly BaseDati fx;
    public C_ListeContattiTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// The fixture's shop table is passed for both table arguments of the constructor.
    /// </summary>
    Lista_Contatti Nuova() { return new Lista_Contatti(ip, fx.negozi, fx.negozi); }

    /// <summary>
    /// Builds the one-column numcodice table that the list takes as its selection of shops, here a
    /// single shop.
    /// </summary>
    static DataTable Negozi(string numcodice)
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("numcodice");
        dt.Rows.Add(numcodice);
        return dt;
    }

    [Fact]
    public void Lista_dai_criteri_estrae_i_numeri_venduti_nel_negozio()
    {
        // Six sales rows are seeded. Shop 77 has two CO rows for one contact and number, one CO
        // for a second contact, one FT row and one CO with no contact, and shop 78 has one CO row.
        Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(documento,idcentro,idcontatto,idcentro_contatto,numtel) values ('CO',77,1,77,'3478000001'),('CO',77,1,77,'3478000001'),('CO',77,2,77,'3478000002'),('FT',77,3,77,'3478000003'),('CO',78,4,78,'3478000004'),('CO',77,0,0,'')");
        Lista_Contatti lc = Nuova();
        lc.Daticentri_selezionati = Negozi("77");
        lc.Tutti_contatti = true;
        int n = 0;
        // With all contacts of shop 77 selected, n comes back through ref as 2, and the returned
        // list id must also exist in negozio1.
        string id = lc.salva_lista_contatti(null, "CLIENTI 77", "5", "MARIO", ref n);
        Assert.Equal(2, n);
        Assert.Equal("CLIENTI 77", N1("select nome from liste_contatti where id=" + id));

        Lista_Contatti letta = Nuova();
        // Reloading the list into a new object must restore both the all-contacts flag and the
        // shop selection.
        letta.getLista(id);
        Assert.True(letta.Tutti_contatti);
        Assert.Equal("77", letta.Daticentri_selezionati.Rows[0]["numcodice"]);

        // After deletion the name must be free again, and the list must also be gone from
        // negozio2.
        Assert.True(letta.eliminaLista(id));
        Assert.False(letta.nomeListaEsistente("CLIENTI 77"));
        Assert.Equal(0L, Conta("negozio2", "liste_contatti where id=" + id));
    }

    [Fact]
    public void Numeri_aggiunti_e_tolti_da_una_lista_vuota()
    {
        Esegui("npuntocassa", "insert into contatti(id,idcentro,nome,cellulare) values (8101,1,'ADA','3478100001')");
        Lista_Contatti lc = Nuova();
        // Lista_vuota creates the list without extracting contacts, so numbers are added by hand
        // below, and getListe must already show it.
        lc.Lista_vuota = true;
        int n = 0;
        string id = lc.salva_lista_contatti(null, "LISTA A MANO", "5", "MARIO", ref n);
        Assert.Single(lc.getListe(true, false, 0).Select("id=" + id));

        DataTable numeri = new DataTable();
        foreach (string c in new[] { "idcontatto", "idcentro", "numero", "idcentro_associazione", "idoperatore_associazione", "operatore_associazione" }) numeri.Columns.Add(c);
        // One row refers to an existing contact, and the other has id 0 and a number with a dot.
        // telefono_corretto must hold it as plain digits, 3478100002.
        numeri.Rows.Add("8101", "1", "+39 347 8100001", "", "", "");
        numeri.Rows.Add("0", "0", "347.8100002", "", "", "");
        Assert.True(lc.scrivi_contatti_inLista(id, numeri, "5", "MARIO", false));
        DataTable contatti = lc.getContatti(id, false);
        Assert.Equal(2, contatti.Rows.Count);
        Assert.Equal(1, contatti.Select("telefono_corretto='3478100002'").Length);

        DataTable togli = new DataTable();
        togli.Columns.Add("idcontatto"); togli.Columns.Add("idcentro");
        togli.Rows.Add("8101", "1");
        // Removing by idcontatto and idcentro must take out the known contact and leave the
        // number-only row.
        Assert.True(lc.togli_contatti_dallaLista(id, togli, "5", "MARIO", false));
        Assert.Single(lc.getContatti(id, false).Rows);
    }

    [Fact]
    public void Contatti_assegnati_a_un_operatore()
    {
        Esegui("npuntocassa", "insert into contatti(id,idcentro,nome,cellulare) values (8201,1,'BRUNO','3478200001')");
        Lista_Contatti lc = Nuova();
        DataTable ass = new DataTable();
        foreach (string c in new[] { "id_contatto", "idcentro_contatto", "id_operatore", "operatore", "lav_dal", "lav_al" }) ass.Columns.Add(c);
        // The first assignment spans today, while the second ended two days ago and has no seeded
        // contact. The query with true must return only BRUNO.
        ass.Rows.Add("8201", "1", "82", "OPERATORE CRM", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
        ass.Rows.Add("8202", "1", "82", "OPERATORE CRM", DateTime.Today.AddDays(-9).ToString("yyyy-MM-dd"), DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd"));
        Assert.True(lc.salva_associazione_contatti_operatore(ass, "820", "LISTA 820"));
        DataTable dt = lc.getContatti_assegnatiOperatore("82", true);
        Assert.Single(dt.Rows);
        Assert.Equal("BRUNO", dt.Rows[0]["nome"]);
    }

    [Fact]
    public void Autorizzazioni_di_lista_per_negozi_e_operatori()
    {
        Lista_Contatti lc = Nuova();
        // The list is saved twice, first for both shops and then for shop 1 alone. One
        // configuration row must remain centrally and one in negozio2, and that row is then
        // deleted by its idauto.
        Assert.True(lc.salva_liste_contatti_config_pdvOperatori("", "821", "LISTA 821", "1;2", "82", "NEGOZIO1;NEGOZIO2", "OPERATORE CRM", "R", "2024-01-01", "2030-12-31"));
        Assert.True(lc.salva_liste_contatti_config_pdvOperatori("", "821", "LISTA 821", "1", "82", "NEGOZIO1", "OPERATORE CRM", "R", "2024-01-01", "2030-12-31"));
        DataRow[] conf = lc.get_Liste_config_PdvOperatori().Select("idLista=821");
        Assert.Single(conf);
        Assert.Equal(1L, Conta("negozio2", "liste_contatti_config_pdvoperatori where idLista=821"));
        Assert.True(lc.delete_lista_config_pdvOperatori(conf[0]["idauto"].ToString(), "R"));
        Assert.Empty(lc.get_Liste_config_PdvOperatori().Select("idLista=821"));
    }

    [Fact]
    public void Liste_collegate_a_una_promozione()
    {
        Esegui("npuntocassa", "insert into liste_contatti(id,nome,data_creazione) values (860,'LISTA PROMO A',now()),(861,'LISTA PROMO B',now())");
        Esegui("npuntocassa", "insert into premi(id,titolo) values (8601,'PROMO FIBRA')");
        DataTable liste = new DataTable();
        liste.Columns.Add("id_lista");
        liste.Rows.Add("860"); liste.Rows.Add("861");
        Lista_Contatti lc = Nuova();
        // Both lists linked to promotion 8601 must appear centrally and in negozio1. The five
        // flags are then saved, and ck1 is read back as 1.
        Assert.True(lc.salva_liste_promo("8601", liste));
        Assert.Equal(2, lc.dammi_liste_promo("8601").Rows.Count);
        Assert.Equal(2L, Conta("negozio1", "premi_liste where id_premio=8601"));
        Assert.True(lc.salva_check_clienti_promo("8601", true, false, true, false, false));
        DataRow p = lc.dammi_conf_check_contatti_promo("8601").Rows[0];
        Assert.Equal(1, Convert.ToInt32(p["ck1"]));
        Assert.True(lc.elimina_liste_promo("8601"));
        Assert.Empty(lc.dammi_liste_promo("8601").Rows);
    }

    [Fact]
    public void Lavorazione_di_un_contatto_e_appuntamento_in_negozio()
    {
        Esegui("npuntocassa", "insert into contatti(id,idcentro,nome,cellulare) values (8301,1,'CARLA','3478300001')");
        Esegui("npuntocassa", "insert into crm_stati_lavorazione(id,stato,lavorato,appuntamento_preso) values (8301,'APPUNTAMENTO',1,1)");
        Lista_Contatti lc = Nuova();
        // inizio_lavorazione returns the id of the work record. While that record is open,
        // operator 84 must find the contact already in progress, and after the state change to
        // FISSATO the check must turn false.
        int idlav = lc.inizio_lavorazione(830, "LISTA 830", "8301", "1", 83, "OPERATORE", DateTime.Now.ToString("yyyyMMddHHmmss"));
        Assert.True(lc.contatto_gia_inLavorazione(830, "8301", "1", 84));
        Assert.Equal(1, lc.modifica_stato_lavorazione(idlav, DateTime.Now.ToString("yyyyMMddHHmmss"), "65", "8301", "FISSATO", "0", ""));
        Assert.False(lc.contatto_gia_inLavorazione(830, "8301", "1", 84));

        // The appointment is set two days ahead at 10:30, in the yyyyMMddHHmmss form, and the shop
        // query spans that single day.
        string giorno = DateTime.Today.AddDays(2).ToString("yyyyMMdd");
        Assert.True(lc.salva_appuntamento_lavorazione(idlav, "1", "NEGOZIO1", giorno + "103000", "PORTA DOCUMENTI") > 0);
        DataTable app = lc.dammi_appuntamenti_negozio("1", giorno, giorno, "", "", 0);
        Assert.Single(app.Rows);
        Assert.Equal("CARLA", app.Rows[0]["nome"]);
        // Marking the appointment VENUTO must take it off the shop's list for that day while
        // keeping it among the list's appointments.
        Assert.Equal(1, lc.modifica_stato_appuntamento("8301", "VENUTO", "830", "8301", "1"));
        Assert.Empty(lc.dammi_appuntamenti_negozio("1", giorno, giorno, "", "", 0).Rows);
        Assert.Single(lc.dammi_appuntamenti_lista("830", 1).Rows);
    }

    [Fact]
    public void Messaggi_di_una_lista()
    {
        Esegui("npuntocassa", "insert into liste_contatti(id,nome) values (840,'LISTA MESSAGGI')");
        Lista_Contatti lc = Nuova();
        Assert.True(lc.salva_messaggio_lista("840", "BENVENUTO", "Ciao, passa in negozio", ""));
        // The message is found by its list id and then deleted by id_mess.
        DataRow m = lc.getMessaggiListe().Select("id_lista=840")[0];
        Assert.Equal("BENVENUTO", m["titolo"]);
        Assert.True(lc.elimina_messaggio_lista(m["id_mess"].ToString()));
        Assert.Empty(lc.getMessaggiListe().Select("id_lista=840"));
    }

    [Fact]
    public void Contatti_arrivati_dalle_landing_page()
    {
        // The contact has idcentro 0. Assigning it to list 850 from landing page 85 is expected to
        // create a negozio1 appointment whose note starts with LANDING PAGE and the page title.
        Esegui("npuntocassa", "insert into contatti(id,idcentro,nome,cellulare) values (8501,0,'DINO','3478500001')");
        Esegui("npuntocassa", "insert into landingpage(id_wordpress,titolo) values (85,'FIBRA 85')");
        Esegui("npuntocassa", "insert into config_landingpage(id,last_id_contatto) values (85,0)");
        Lista_Contatti lc = Nuova();
        Assert.True(lc.assegna_contatto_a_lista(850, "8501", "0", "3478500001", "1", "5", "MARIO", "85", "FIBRA 85", "1") > 0);
        DataTable dt = lc.get_contatti_landigpages("85");
        Assert.Equal("DINO", dt.Rows[0]["nome"]);
        Assert.Single(lc.get_landigpages().Select("id_wordpress=85"));
        Assert.Equal(1L, Conta("negozio1", "crm_appuntamenti where note_appuntamento like 'LANDING PAGE FIBRA 85%'"));
        // The last contact id saved for page 85 must be readable from config_landingpage,
        // replacing the seeded 0.
        lc.salva_lastID_contatto_landingpage(8501, "85");
        Assert.Equal(8501, Convert.ToInt32(Sede("select last_id_contatto from config_landingpage where id=85")));
    }
}
