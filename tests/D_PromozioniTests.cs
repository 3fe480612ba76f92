/*
 * Integration tests for the promotion classes promozioni, sottopromozione and duplicazione_premi,
 * run against the master schema npuntocassa and the shop schemas negozio1 and negozio2. Each test
 * seeds rows through D_Dati or raw SQL via BaseDati, calls the class under test, and then reads
 * single values back from one schema or from every schema to see what was written where. Ids
 * returned by early calls feed later ones, so the steps inside a test must keep their order.
 * Separate tests keep their rows apart through distinct titles and codes, D50 to D58.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;

/// <summary>
/// The three database test classes share this collection, and xUnit runs a collection's tests one
/// at a time, so seeds and row counts here don't race with the other classes' tests.
/// </summary>
[Collection("db")]
public class D_PromozioniTests
{
    /// <summary>
    /// xUnit injects this fixture for the "db" collection. Its negozi, negozio1 and negozio2
    /// members are handed to the classes under test, either as the shop list or as a single shop.
    /// </summary>
    private readonly BaseDati fx;
    public D_PromozioniTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Each call builds a new instance on the fixture's ip and passes the shop table twice. Fields
    /// set on one instance (id, titolo, attive) therefore stay out of the checks made through
    /// another.
    /// </summary>
    private promozioni Nuova() { return new promozioni(BaseDati.ip, fx.negozi, fx.negozi); }

    /// <summary>
    /// Reads one scalar from the named schema and turns it into text. Comparing as text lets the
    /// asserts check MySQL's formatting, such as four-place decimals.
    /// </summary>
    private static string Val(string schema, string sql) { return Convert.ToString(BaseDati.Valore(schema, sql)); }

    /// <summary>
    /// Builds the one-row table assigned to visibil_centri: codcentro is the shop id and
    /// visualizzato its flag, both held as strings.
    /// </summary>
    private static DataTable Visibilita(string codcentro, string visualizzato)
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("codcentro"); dt.Columns.Add("visualizzato");
        dt.Rows.Add(codcentro, visualizzato);
        return dt;
    }

    /// <summary>
    /// Seeds a visible promotion row (target=0) with a fixed one-month window and returns its id.
    /// The title is spliced between quotes, so titles passed here must not contain an apostrophe.
    /// </summary>
    private static int Promo(string titolo)
    {
        return D_Dati.Inserisci("premi", "titolo,target,visibile,data_dal,data_al", "'" + titolo + "',0,'SI','2026-06-01','2026-06-30'");
    }

    [Fact]
    public void Promozione_inserita_modificata_eliminata_anche_nei_negozi()
    {
        promozioni p = Nuova();
        // The iva text "22" is expected back as 22.0000. The day count, start day and both flags
        // must reach every schema, as the loop after the insert checks.
        p.titolo = "Promo D50"; p.attivo = "SI"; p.data_dal = "2026-06-01"; p.data_al = "2026-06-30"; p.aliquotaiva_scontrino = "22";
        p.nGiorni = "5"; p.data_inizio = "2026-06-03"; p.mod2_windtre = 1; p.disattiva_scontrino = 1;
        // Only centre 1 is flagged, so after the insert negozio1 holds visualizzato 1 and negozio2
        // holds 0.
        p.visibil_centri = Visibilita("1", "1");
        // inserisciPromo returns the new id as a string, which the checks below splice into SQL
        // unquoted.
        string id = p.inserisciPromo();
        foreach (string s in BaseDati.schemi)
            Assert.Equal("22.0000|5|2026-06-03|1|1", Val(s, "select concat(iva_vendita,'|',ngiorni,'|',data_inizio,'|',mod_vendita_wind3,'|',disattiva_scontrino) from premi where id=" + id));
        Assert.Equal("Promo D50", Val("negozio2", "select titolo from premi where target=0 and id=" + id));
        Assert.Equal("1", Val("negozio1", "select visualizzato from premi where id=" + id));
        Assert.Equal("0", Val("negozio2", "select visualizzato from premi where id=" + id));
        // Only one shop has a visible copy, so getCentriVisualizzanoPromo must return exactly one
        // row.
        Assert.Single(Nuova().getCentriVisualizzanoPromo(fx.negozi, id).Rows);

        // modificaPromo takes the id from the instance, so p.id has to be set first. The new
        // visibility table makes centre 2 visible, which the next asserts check in negozio2.
        p.id = id; p.titolo = "Promo D50 bis"; p.attivo = "NO"; p.visibil_centri = Visibilita("2", "1");
        p.modificaPromo();
        Assert.Equal("Promo D50 bis", Val("negozio1", "select titolo from premi where id=" + id));
        Assert.Equal("1", Val("negozio2", "select visualizzato from premi where id=" + id));
        promozioni elenco = Nuova();
        // With attive set to empty, getPromo still lists the now inactive promotion, and the
        // attivo value "NO" is expected in its visibile column.
        elenco.attive = "";
        Assert.Equal("NO", elenco.getPromo().Select("id=" + id)[0]["visibile"].ToString());

        // eliminaPromo acts on the p.id set above and must remove the row from the master and from
        // the shops.
        p.eliminaPromo();
        Assert.Equal("0", Val("npuntocassa", "select count(*) from premi where id=" + id));
        Assert.Equal("0", Val("negozio2", "select count(*) from premi where id=" + id));
    }

    [Fact]
    public void Negozio_senza_la_promozione_non_risulta_tra_chi_la_visualizza()
    {
        int id = Promo("PROMO D51");
        BaseDati.Esegui("negozio1", "update premi set visualizzato=1 where id=" + id);
        BaseDati.Esegui("negozio2", "delete from premi where id=" + id);
        // negozio1 holds a visible copy and negozio2 holds none after the delete. Exactly one row,
        // named NEGOZIO1, is expected, so a shop without the row must not produce an entry.
        DataTable centri = Nuova().getCentriVisualizzanoPromo(fx.negozi, id.ToString());
        Assert.Single(centri.Rows);
        Assert.Equal("NEGOZIO1", centri.Rows[0]["puntovendita"].ToString());
    }

    [Fact]
    public void Sottopromozione_inserita_modificata_eliminata()
    {
        int id = Promo("PROMO D52");
        sottopromozione sp = new sottopromozione();
        // id_promo ties the sub-promotion to its parent. emetti_ddt is set to 1 here so a later
        // partial edit can show it is kept.
        sp.id_promo = id.ToString(); sp.titolo = "Sotto D52"; sp.emetti_ddt = 1; sp.pagamenti_tre = "3X";
        string ids = Nuova().inserisciSottoPromo(sp);
        Assert.Equal("Sotto D52", Val("negozio1", "select titolo from contributo_premio where id=" + ids));

        sottopromozione m = new sottopromozione();
        // The edit object carries only the id and the fields to change. After
        // modificaSottoPromo(m, true), the title and visibility follow it, emetti_ddt stays 1
        // although m holds 0, and data_web lands in data_promo_web in negozio2.
        m.id = ids; m.titolo = "Sotto D52 bis"; m.visibile = 0; m.emetti_ddt = 0; m.data_web = "2026-06-15";
        Nuova().modificaSottoPromo(m, true);
        DataTable t = Nuova().getSottoPromo(id.ToString(), false);
        Assert.Single(t.Rows);
        Assert.Equal("Sotto D52 bis", t.Rows[0]["titolo"].ToString());
        // A visibile of 0 reads back as "NO". id_sottopromo_web is expected as "0" because it was
        // never set.
        Assert.Equal("NO", t.Rows[0]["visibile"].ToString());
        Assert.Equal("1", t.Rows[0]["emetti_ddt"].ToString());
        Assert.Equal("0", t.Rows[0]["id_sottopromo_web"].ToString());
        // After the edit above, the call with the flag set to true returns no rows for this
        // promotion.
        Assert.Empty(Nuova().getSottoPromo(id.ToString(), true).Rows);
        Assert.Equal(new DateTime(2026, 6, 15), Convert.ToDateTime(BaseDati.Valore("negozio2", "select data_promo_web from contributo_premio where id=" + ids)));

        // The call takes the sub-promotion id, a payment text and a web title. The web title is
        // read back as titolo_web.
        Nuova().aggiorna_contributo_premio(ids, "6X", "WEB D52");
        Assert.Equal("WEB D52", Nuova().getSottoPromo(id.ToString(), false).Rows[0]["titolo_web"].ToString());
        // The edit object's id is all the delete needs, and the row must go from negozio1 too.
        Nuova().eliminaSottopromo(m);
        Assert.Equal("0", Val("negozio1", "select count(*) from contributo_premio where id=" + ids));
    }

    [Fact]
    public void Sottopromozioni_collegate_e_salvadanai_standard()
    {
        int id = Promo("PROMO D53");
        // Two sub-promotions of the same promotion, both with group 0, serve as parent and linked
        // child.
        int padre = D_Dati.Servizio(id, 0, "PADRE D53", "1");
        int figlio = D_Dati.Servizio(id, 0, "FIGLIO D53", "1");
        // The link table needs the columns id_sottopromo, obbligatorio and titolo_step. Each row
        // links one child to the parent passed alongside it.
        DataTable elenco = new DataTable();
        elenco.Columns.Add("id_sottopromo"); elenco.Columns.Add("obbligatorio"); elenco.Columns.Add("titolo_step");
        elenco.Rows.Add(figlio.ToString(), "1", "Scegli opzione");
        promozioni p = Nuova();
        p.inserisci_sottopromocollegate(padre.ToString(), elenco);
        // Saving the same list a second time must still leave a single link. The save therefore
        // replaces the parent's links rather than appending to them.
        p.inserisci_sottopromocollegate(padre.ToString(), elenco);
        // Each returned row joins the child's title, the step title and the parent promotion's
        // title.
        DataTable c = p.dammi_sottopromo_collegate(padre.ToString());
        Assert.Single(c.Rows);
        Assert.Equal("FIGLIO D53", c.Rows[0]["titolo_sottopromo"].ToString());
        Assert.Equal("Scegli opzione", c.Rows[0]["titolo_step"].ToString());
        Assert.Equal("PROMO D53", c.Rows[0]["titolo_promo"].ToString());
        Assert.Equal("1", Val("negozio2", "select count(*) from contributi_premio_collegati where id_padre=" + padre));

        // salvadanaiStandard acts on p.id, here the parent sub-promotion. The second call replaces
        // the first list, so only 5303 remains, in the master and in negozio1.
        p.id = padre.ToString();
        p.salvadanaiStandard(new List<string> { "5301", "5302" });
        p.salvadanaiStandard(new List<string> { "5303" });
        Assert.Equal("5303", Val("npuntocassa", "select group_concat(idsalvadanaio) from contributo_salvadanai where idcontributo=" + padre));
        Assert.Equal("5303", Val("negozio1", "select group_concat(idsalvadanaio) from contributo_salvadanai where idcontributo=" + padre));
    }

    [Fact]
    public void Promozioni_che_contengono_un_target_e_promozioni_del_cliente()
    {
        // The promotion is tied to the target through a target article: an articolo row with
        // target=1, plus an articoli_premi row from the promotion to that target and code.
        int target = D_Dati.Target("TGD54", "2026-06-01", "2026-06-30");
        int promo = Promo("PROMO D54");
        BaseDati.Esegui("npuntocassa", "insert into articolo(Codice,Descrizione,target) values ('TGD54','TARGET TGD54',1)");
        BaseDati.Esegui("npuntocassa", "insert into articoli_premi(id_premio,id_contributo,codice,id_premio_target) values (" + promo + ",1,'TGD54'," + target + ")");
        promozioni p = Nuova();
        Assert.Single(p.dammi_promozioni_target("TGD54").Select("id=" + promo));
        DataTable art = null;
        // promo_contienetarget fills codice_target and titolo_target on the instance, with the
        // title taken from the article's Descrizione. The ref table starts as null and is not
        // checked.
        p.promo_contienetarget(promo.ToString(), ref art);
        Assert.Equal("TGD54", p.codice_target);
        Assert.Equal("TARGET TGD54", p.titolo_target);

        // List 540 is attached to the promotion and holds contact 5401 at centre 1. Contact 5402
        // is in no list, so only 5401 gets the promotion back.
        BaseDati.Esegui("negozio1", "insert into premi_liste(id_premio,id_lista) values (" + promo + ",540)");
        BaseDati.Esegui("negozio1", "insert into liste_contatti_estrazioni(id_lista,id_contatto,idcentro_contatto) values (540,5401,1)");
        DataTable cli = p.dammi_promozioniattive_cliente("5401", "1", "1", BaseDati.ip, "negozio1");
        Assert.Single(cli.Select("id=" + promo));
        Assert.Empty(p.dammi_promozioniattive_cliente("5402", "1", "1", BaseDati.ip, "negozio1").Rows);
    }

    [Fact]
    public void Vendite_di_una_promozione_nel_negozio()
    {
        int promo = Promo("PROMO D55");
        int sim = D_Dati.Servizio(promo, 0, "SIM D55", "1");
        int adsl = D_Dati.Servizio(promo, 0, "ADSL D55", "1");
        // Three sales in negozio1 on this promotion: sim appears in each, adsl in one.
        D_Dati.Vendita("negozio1", 1, 92501, "2026-06-02", 1, promo, sim, sim);
        D_Dati.Vendita("negozio1", 1, 92502, "2026-06-03", 1, promo, sim, adsl);
        D_Dati.Vendita("negozio1", 1, 92503, "2026-06-03", 1, promo, sim);
        promozioni p = Nuova();
        // The period is given as yyyyMMdd, unlike the dashed seed dates. Five rows are expected:
        // the datadoc column holds sub-promotion titles in the first and third rows, and the last
        // two rows have quantity 2.
        DataTable v = p.getArticoloPromozioneVenduto(fx.negozio1, "ART", promo.ToString(), "20260601", "20260630");
        Assert.Equal(5, v.Rows.Count);
        Assert.Equal("ADSL D55", v.Rows[0]["datadoc"].ToString());
        Assert.Equal("SIM D55", v.Rows[2]["datadoc"].ToString());
        Assert.Equal("2", v.Rows[3]["qta"].ToString());
        Assert.Equal("2", v.Rows[4]["qta"].ToString());

        // Narrowed to the sim sub-promotion over the same period, the result has two rows, and the
        // second one has quantity 2.
        DataTable s = p.getSottoPromo_PromozioneVenduto(fx.negozio1, sim.ToString(), promo.ToString(), "20260601", "20260630");
        Assert.Equal(2, s.Rows.Count);
        Assert.Equal("2", s.Rows[1]["qta"].ToString());
        Assert.True(p.esiste_vendita_promo_sottopromo(promo.ToString(), adsl.ToString()));
        // An id with no sale must give false.
        Assert.False(p.esiste_vendita_promo_sottopromo(promo.ToString(), "959999"));
    }

    [Fact]
    public void Istruzioni_per_i_negozi_riallineano_il_target_senza_toccare_gli_altri()
    {
        // A second target gets its own shop threshold of 40 for centre 2. The final assert checks
        // that the generated statements leave that row alone.
        int altro = D_Dati.Target("TGD56A", "2026-06-01", "2026-06-30");
        int pista_altro = D_Dati.Pista(altro, "PISTA D56A", 0);
        D_Dati.Inserisci("soglie_target_negozio", "idgruppo,idnegozio,soglia", pista_altro + ",2,40");
        int id = D_Dati.Target("TGD56", "2026-06-01", "2026-06-30");
        int pista = D_Dati.Pista(id, "PISTA D56", 0);
        int servizio = D_Dati.Servizio(id, pista, "SIM D56", "1");
        // These changes are made in the master only: a renamed group, a new threshold, a shop
        // threshold of 25 and a centre-2 valenza of 1.5. The generated statements must carry all
        // of them to negozio2.
        BaseDati.Esegui("npuntocassa", "update gruppi_target set gruppo='PISTA D56 NUOVA' where id=" + pista);
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda) values (" + pista + ",'PISTA D56',1,10,'50','AZIENDA')");
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_negozio(idgruppo,idnegozio,soglia) values (" + pista + ",2,25)");
        BaseDati.Esegui("npuntocassa", "insert into target_valenzaservizi(idcontributo,idcentro,valenza) values (" + servizio + ",2,1.5)");

        // genera_insert_dapremio reads through the open master connection and appends statements
        // to the list through ref. The using block disposes the connection once the list is built,
        // and the statements then run on negozio2 in list order.
        List<string> istruzioni = new List<string>();
        using (MySqlConnection conn = new Connessione().connect_master(BaseDati.ip))
            Nuova().genera_insert_dapremio(conn, id.ToString(), true, ref istruzioni);
        foreach (string s in istruzioni) BaseDati.Esegui("negozio2", s);

        Assert.Equal("PISTA D56 NUOVA", Val("negozio2", "select gruppo from gruppi_target where id=" + pista));
        Assert.Equal("1", Val("negozio2", "select count(*) from contributo_premio where id=" + servizio));
        Assert.Equal(25m, Convert.ToDecimal(BaseDati.Valore("negozio2", "select soglia from soglie_target_negozio where idgruppo=" + pista)));
        Assert.Equal("1", Val("negozio2", "select count(*) from soglie_target_new where idgruppo=" + pista));
        Assert.Equal(1.5m, Convert.ToDecimal(BaseDati.Valore("negozio2", "select valenza from target_valenzaservizi where idcontributo=" + servizio)));
        // The other target's threshold still reads 40.
        Assert.Equal(40m, Convert.ToDecimal(BaseDati.Valore("negozio2", "select soglia from soglie_target_negozio where idgruppo=" + pista_altro)));
    }

    [Fact]
    public void Copia_di_un_premio_con_servizi_articoli_soglie_e_vincoli()
    {
        // The source target is given non-default tipo_soglia, working days, VAT and receipt flag,
        // so the copy can be checked for each of these columns.
        int id = D_Dati.Target("TGD57", "2026-06-01", "2026-06-30");
        BaseDati.Esegui("npuntocassa", "update premi set tipo_soglia='B',giorni_lavorativi=22,iva_vendita=10,disattiva_scontrino='1' where id=" + id);
        int pista = D_Dati.Pista(id, "PISTA D57", 0);
        // The destination group is created under the source target. The copied service is pointed
        // at it through the explicit id passed below.
        int nuova_pista = D_Dati.Pista(id, "PISTA D57 COPIA", 0);
        int servizio = D_Dati.Servizio(id, pista, "SIM D57", "2");
        BaseDati.Esegui("npuntocassa", "insert into articoli_premi(id_contributo,id_premio,codice,imei,premio) values (" + servizio + "," + id + ",'TGD57','1',8)");
        int articolo = Convert.ToInt32(BaseDati.Valore("npuntocassa", "select max(id) from articoli_premi"));
        BaseDati.Esegui("npuntocassa", "insert into articoli_premi_salvadanai(id_artpremio,codice,idsalvadanaio,idcontributo,valore) values (" + articolo + ",'TGD57',571," + servizio + ",'3')");
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda) values (" + pista + ",'PISTA D57',1,10,'50','AZIENDA')");
        int soglia = Convert.ToInt32(BaseDati.Valore("npuntocassa", "select max(id) from soglie_target_new"));
        BaseDati.Esegui("npuntocassa", "insert into target_vincoli(id_target,id_soglia,tipo,formula,operatore_vincolo,valore_vincolo,nome_vincolo) values (" + id + "," + soglia + ",'PISTA','[A]',1,5,3)");
        int vincolo = Convert.ToInt32(BaseDati.Valore("npuntocassa", "select max(id) from target_vincoli"));
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_negozio(idgruppo,idnegozio,soglia,sogliesuvalenza) values (" + pista + ",1,33,1)");
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_servizi(id_contributo,id_soglia,valore) values (" + servizio + "," + soglia + ",4)");

        // Each duplica call returns the new id that later calls need, so the order is fixed:
        // premio, service, article, its piggy-bank rows, threshold, constraint, shop thresholds,
        // service thresholds.
        duplicazione_premi d = new duplicazione_premi();
        List<string> istruzioni = new List<string>();
        using (MySqlConnection conn = new Connessione().connect_master(BaseDati.ip))
        {
            MySqlCommand cmd = conn.CreateCommand();
            // The premi row is copied with the new title, dates and target code, and the source
            // tipo_soglia is kept on d. istruzioni gets a delete of the new id first and then the
            // insert.
            string np = d.duplicazione_tabella_premi(cmd, id.ToString(), "COPIA D57", "2026-07-01", "2026-07-31", "TGD57C", "NO", ref istruzioni);
            string nc = d.duplica_tabellacontributi(cmd, servizio.ToString(), np, nuova_pista.ToString(), "");
            string na = d.duplica_tabellaarticolipremi(cmd, articolo.ToString(), nc, np, "TGD57C");
            // Piggy-bank rows are found through the old article and service and written again
            // under the new article and service pair.
            d.duplica_tabellaarticolipremi_salvadanai(cmd, articolo.ToString(), servizio.ToString(), nc, na);
            string ns = d.duplica_target_soglie(cmd, soglia.ToString(), nuova_pista.ToString());
            d.duplica_target_vincolisoglie(cmd, np, ns, vincolo.ToString());
            // Shop thresholds move from the old group to the new one. The new group's id comes
            // first and the old group's second.
            d.duplica_target_vincolisoglie_negozi(cmd, nuova_pista.ToString(), pista.ToString());
            d.duplica_target_vincolisoglie_servizi(cmd, nc, ns, servizio.ToString(), soglia.ToString());

            DataTable p = BaseDati.Leggi("npuntocassa", "select * from premi where id=" + np);
            Assert.Equal("COPIA D57", p.Rows[0]["titolo"].ToString());
            Assert.Equal("TGD57C", p.Rows[0]["codice_target"].ToString());
            Assert.Equal(22.0, Convert.ToDouble(p.Rows[0]["giorni_lavorativi"]));
            // VAT 10 reads back as 10.0000 and the receipt flag as 1, the same as in the source.
            Assert.Equal("10.0000|1", Val("npuntocassa", "select concat(iva_vendita,'|',disattiva_scontrino) from premi where id=" + np));
            Assert.Equal("B", d.tipo_soglia_target);
            Assert.Equal("delete from premi where id=" + np, istruzioni[0]);
            Assert.Contains("COPIA D57", istruzioni[1]);
            // The insert statement ends with the VAT and the quoted receipt flag, so these are its
            // last two values.
            Assert.Contains("10.0000,'1')", istruzioni[1]);
            Assert.Equal(np + "|" + nuova_pista + "|SIM D57", Val("npuntocassa", "select concat(id_premio,'|',idgruppo,'|',titolo) from contributo_premio where id=" + nc));
            Assert.Equal(nc + "|TGD57C|8", Val("npuntocassa", "select concat(id_contributo,'|',codice,'|',cast(premio as signed)) from articoli_premi where id=" + na));
            Assert.Equal("571", Val("npuntocassa", "select idsalvadanaio from articoli_premi_salvadanai where id_artpremio=" + na + " and idcontributo=" + nc));
            Assert.Equal(nuova_pista + "|AZIENDA", Val("npuntocassa", "select concat(idgruppo,'|',azienda) from soglie_target_new where id=" + ns));
            Assert.Equal(np + "|3", Val("npuntocassa", "select concat(id_target,'|',nome_vincolo) from target_vincoli where id_soglia=" + ns));
            // The shop threshold keeps two decimal places (33.00) together with sogliesuvalenza 1.
            Assert.Equal("33.00|1", Val("npuntocassa", "select concat(soglia,'|',sogliesuvalenza) from soglie_target_negozio where idgruppo=" + nuova_pista));
            Assert.Equal("4.00", Val("npuntocassa", "select concat(valore,'') from soglie_target_servizi where id_contributo=" + nc + " and id_soglia=" + ns));

            // a service outside the old group is not copied, and no earlier copy's id comes back
            Assert.Equal("0", d.duplica_tabellacontributi(cmd, servizio.ToString(), np, "", nuova_pista.ToString()));
        }
    }

    [Fact]
    public void Sottopromozione_duplicata_in_centrale_e_poi_nel_negozio()
    {
        int promo = Promo("PROMO D58");
        int sotto = D_Dati.Servizio(promo, 0, "SOTTO D58", "1");
        int figlio = D_Dati.Servizio(promo, 0, "FIGLIO D58", "1");
        // Inserisci returns the article id. The piggy-bank row and the parent–child link below are
        // tied to it and to the two services.
        int articolo = D_Dati.Inserisci("articoli_premi", "id_contributo,id_premio,codice,premio", sotto + "," + promo + ",'ARTD58',12");
        D_Dati.Ovunque("insert into articoli_premi_salvadanai(id_artpremio,codice,idsalvadanaio,idcontributo,valore) values (" + articolo + ",'ARTD58',581," + sotto + ",'2')");
        D_Dati.Ovunque("insert into contributi_premio_collegati(id_padre,id_figlio,titolo,obbligatorio) values (" + sotto + "," + figlio + ",'STEP',1)");

        List<string> istruzioni = new List<string>();
        promozioni p = Nuova();
        // These fields are read only by modificaPromo at the end. The apostrophe in the title
        // checks that it is saved intact in every schema.
        p.id = promo.ToString(); p.titolo = "PROMO D58 d'oro"; p.attivo = "SI"; p.data_dal = "2026-06-01"; p.data_al = "2026-06-30";
        p.aliquotaiva_scontrino = "22"; p.visibil_centri = Visibilita("1", "1");
        // With a null shop, the copy is made in the master only: the new sub-promotion, its
        // article, its piggy-bank row and its link to the child. negozio1 gets no row yet.
        int nuova = p.duplicasottopromo(promo.ToString(), sotto.ToString(), "SOTTO D58 COPIA", "1", null, 0, null, ref istruzioni);
        Assert.Equal(promo + "|SOTTO D58 COPIA", Val("npuntocassa", "select concat(id_premio,'|',titolo) from contributo_premio where id=" + nuova));
        Assert.Equal("ARTD58|12", Val("npuntocassa", "select concat(codice,'|',cast(premio as signed)) from articoli_premi where id_contributo=" + nuova));
        Assert.Equal("581", Val("npuntocassa", "select idsalvadanaio from articoli_premi_salvadanai where idcontributo=" + nuova));
        Assert.Equal(figlio.ToString(), Val("npuntocassa", "select id_figlio from contributi_premio_collegati where id_padre=" + nuova));
        Assert.Equal("0", Val("negozio1", "select count(*) from contributo_premio where id=" + nuova));

        // the shop's own next article id differs from the master's: the copy keeps the master's, which its piggy-bank row names
        BaseDati.Esegui("negozio1", "alter table articoli_premi auto_increment=" + (articolo + 1000));
        // Given negozio1, the call copies the master's new sub-promotion into that shop under the
        // same id and returns 0. negozio2 stays without it.
        Assert.Equal(0, p.duplicasottopromo(promo.ToString(), sotto.ToString(), "SOTTO D58 COPIA", "1", fx.negozio1, 0, null, ref istruzioni));
        Assert.Equal("SOTTO D58 COPIA", Val("negozio1", "select titolo from contributo_premio where id=" + nuova));
        Assert.Equal(Val("npuntocassa", "select id from articoli_premi where id_contributo=" + nuova), Val("negozio1", "select id from articoli_premi where codice='ARTD58' and id_contributo=" + nuova));
        Assert.Equal("581", Val("negozio1", "select s.idsalvadanaio from articoli_premi_salvadanai as s join articoli_premi as a on a.id=s.id_artpremio where s.idcontributo=" + nuova));
        Assert.Equal("1", Val("negozio1", "select count(*) from contributi_premio_collegati where id_padre=" + nuova));
        Assert.Equal("0", Val("negozio2", "select count(*) from contributo_premio where id=" + nuova));
        // Four statements are expected in istruzioni across both calls. The master's sql table
        // must hold one row containing the copy's title.
        Assert.Equal(4, istruzioni.Count);
        Assert.Equal("1", Val("npuntocassa", "select count(*) from `sql` where ip='127.0.0.1' and `sql` like '%SOTTO D58 COPIA%'"));

        // modificaPromo uses the fields set before the two copies. The title with an apostrophe
        // must reach every schema unchanged.
        p.modificaPromo();
        foreach (string s in BaseDati.schemi)
            Assert.Equal("PROMO D58 d'oro", Val(s, "select titolo from premi where id=" + promo));
    }
}
