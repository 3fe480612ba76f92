/*
 * Runs reporting jobs of vendite, prenotazione_imei, ritiroUsato, RegistroCorrispettivi, Jit,
 * movimentazione, articolo, Lista_Contatti and target against seeded rows, and checks one row or
 * total from each. Vendita writes a document header with its first line, while Giorno, Ritiro and
 * VenditaPeriodo seed the fixtures that groups of tests share. Tabella and Centro build the
 * DataTable filters some jobs take. Each test uses its own ids from 98001 upward, so tests sharing
 * the db collection do not see each other's documents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using AlraLix;
using AlraLix.zalrovia_pdv;
using AlraLix.vendite_precalcolate;
using VodaPcConnection;
using MySql.Data.MySqlClient;
using Xunit;

/// <summary>Jobs whose SQL could never run (a column twice in a derived table, or an ambiguous one).</summary>
[Collection("db")]
public class H_QueryTests
{
    readonly BaseDati fx;
    const string ip = BaseDati.ip;

    public H_QueryTests(BaseDati fx)
    {
        this.fx = fx;
        // Sets the Italian culture before each test; the date strings passed to the jobs are
        // written day first.
        CultureInfo.CurrentCulture = new CultureInfo("it-IT");
    }

    static void Esegui(string db, string sql) { BaseDati.Esegui(db, sql); }

    /// <summary>
    /// Both datadoc and data_movimento get the given date, numerodoc repeats the id, and magazzino
    /// is NEGOZIO plus the centre number. testata is appended only when it is not empty, which
    /// avoids a trailing comma. riga always follows a comma, so it must hold at least one column.
    /// The line always gets id_riga 1.
    /// </summary>
    static void Vendita(string db, int id, int idcentro, string doc, string data, string testata, string riga)
    {
        Esegui(db, "insert into carscar set id=" + id + ",idcentro=" + idcentro + ",documento='" + doc + "',datadoc='" + data + "',data_movimento='" + data +
            "',numerodoc='" + id + "',magazzino='NEGOZIO" + idcentro + "',annullato='NO'" + (testata == "" ? "" : "," + testata));
        Esegui(db, "insert into dettagli_carscar set codiceordine=" + id + ",idcentro=" + idcentro + ",id_riga=1," + riga);
    }

    /// <summary>
    /// Columns added by name only are string columns, and the table has no rows.
    /// </summary>
    static DataTable Tabella(params string[] colonne)
    {
        DataTable dt = new DataTable();
        foreach (string c in colonne) dt.Columns.Add(c);
        return dt;
    }

    /// <summary>
    /// Holds a single row with the shop's numcodice as text.
    /// </summary>
    static DataTable Centro(int numcodice)
    {
        DataTable dt = Tabella("numcodice");
        dt.Rows.Add(numcodice.ToString());
        return dt;
    }

    [Fact]
    public void H_Contatti_delle_vendite()
    {
        Esegui("npuntocassa", "insert into contatti set id=98001,idcentro=1,nome='HUGO',cognome='HVERDI'");
        Vendita("negozio1", 98001, 1, "CO", "2031-03-01", "idcontatto=98001,idcentro_contatto=1,idoperatore=7,operatore='HANNA'", "codice='H1',qta=1,operatore='HANNA'");

        // Every filter except the shop is an empty table that carries only its column names.
        DataTable dt = new vendite(ip, fx.negozi).dammi_contatti_vendite(Centro(1), Tabella("id_insieme", "id_gruppo", "id_sottogruppo", "marca"),
            Tabella("codice_articolo"), Tabella("id_target", "id_pista", "id_servizio"), "01/03/2031", "01/03/2031", "H98001", false);

        // The contact stored in npuntocassa is reached through idcontatto and idcentro_contatto of
        // the negozio1 sale.
        DataRow r = Assert.Single(dt.Rows.Cast<DataRow>());
        Assert.Equal("HVERDI", r["cognome"]);
        Assert.Equal("HANNA", r["operatore"]);
    }

    [Fact]
    public void H_Contatti_delle_vendite_per_cognome()
    {
        Esegui("npuntocassa", "insert into contatti set id=98002,idcentro=2,nome='HELGA',cognome='HNERI'");
        Vendita("negozio2", 98002, 2, "CO", "2031-03-02", "idcontatto=98002,idcentro_contatto=2,idoperatore=8,operatore='HBRUNO'", "codice='H2',qta=1,operatore='HBRUNO'");

        DataTable dt = new vendite(ip, fx.negozi).dammi_contatti_vendite_new("", false, Centro(2), Tabella("id_insieme", "id_gruppo", "id_sottogruppo", "marca"),
            Tabella("codice_articolo"), Tabella("id_target", "id_pista", "id_servizio"), "02/03/2031", "02/03/2031", "H98002", false, "", "HNERI", "");

        // The search by surname HNERI must return the single sale in negozio2, with the contact's
        // first name.
        DataRow r = Assert.Single(dt.Rows.Cast<DataRow>());
        Assert.Equal("HELGA", r["nome"]);
        Assert.Equal("HBRUNO", r["operatore"]);
    }

    [Fact]
    public void H_Documenti_di_un_imei_con_il_reso()
    {
        // insert ignore keeps any CO type that already exists. A new one is created with esistenza
        // '-'.
        Esegui("negozio1", "insert ignore into tipo_movimenti(codice,esistenza) values ('CO','-')");
        Esegui("negozio1", "insert into articolo set codice='H3',descrizione='HPHONE'");
        Vendita("negozio1", 98003, 1, "CO", "2031-03-03", "", "codice='H3',qta=1,imei='H3IMEI',reso='NO'");
        Esegui("negozio1", "insert into imei_caricati set codice='H3',imei='H3IMEI',id_doc=98003,idcentro=1,stato=0");
        // A second CO for the same IMEI with qta -1 returns the phone.
        Vendita("negozio1", 98004, 1, "CO", "2031-03-04", "", "codice='H3',desc_articolo='HPHONE',qta=-1,imei='H3IMEI'");

        DataTable dt = new vendite(ip, fx.negozi).getImei_documenti("H3IMEI", "", "");

        // Both documents of the IMEI must come back, compared in sorted id order.
        Assert.Equal(new[] { "98003", "98004" }, dt.Rows.Cast<DataRow>().Select(r => r["id"].ToString()).OrderBy(x => x).ToArray());
        // The negative-quantity CO is reported as RC, with tipo_movimento '+'.
        Assert.Equal("RC", dt.Select("id='98004'")[0]["documento"]);
        Assert.Equal("+", dt.Select("id='98004'")[0]["tipo_movimento"]);
    }

    /// <summary>
    /// Builds a search over a single day, for shop id 1 only.
    /// </summary>
    static vendite_ricerca Ricerca(BaseDati fx, string giorno)
    {
        vendite_ricerca vr = new vendite_ricerca(ip, fx.negozi);
        vr.da = giorno; vr.a = giorno;
        vr.idnegozi.Add(1);
        return vr;
    }

    [Fact]
    public void H_Esiti_degli_invii_ad_angelia()
    {
        Esegui("npuntocassa", "insert into articolo set codice='H5A',descrizione='HSBS',jit='NO',artservizio=0,famiglia='LISTINO SBS'");
        Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=98005,idcentro=1,id_riga=1,documento='CO',datadoc='2031-03-05',codice='H5A',target=0,qta=-1");
        Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=98006,idcentro=1,id_riga=1,documento='CO',datadoc='2031-03-05',codice='H5A',target=0,qta=-1");
        // Only 98005 has a row in the sending log, and that row carries an error.
        Esegui("npuntocassa", "insert into log_angelia_inviovendite set id=98005,idcentro=1,id_riga=1,avviso='',errore='RIFIUTATA'");

        DataTable dt = Ricerca(fx, "05/03/2031").dammi_esiti_invii_angelia();

        // In id order: 98005, which has its error row, reads SI KO, and 98006, which has no log
        // row, reads NO with a blank state.
        Assert.Equal("SI KO|NO  ", string.Join("|", dt.Rows.Cast<DataRow>().OrderBy(r => r["id"].ToString()).Select(r => r["inviato"] + " " + r["stato_invio"])));
        // The sale's qta of -1 is shown as 1.
        Assert.Equal(1, Convert.ToInt32(dt.Rows[0]["qta"]));
    }

    [Fact]
    public void H_Articoli_venduti_non_inviati()
    {
        Esegui("npuntocassa", "insert into articolo set codice='H7A',descrizione='HCOVER',jit='NO',artservizio=0,famiglia='HFAM',categoria='HCAT'");
        Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=98007,idcentro=1,id_riga=1,documento='CO',datadoc='2031-03-07',codice='H7A',target=0,qta=-2");

        // 98007 has no row in log_angelia_inviovendite, so it must be listed.
        DataRow r = Assert.Single(Ricerca(fx, "07/03/2031").dammi_articoliVenduti_NONinviati().Rows.Cast<DataRow>());

        // gruppo and sottogruppo come from the article's famiglia and categoria, and qta -2
        // appears as 2.
        Assert.Equal("HFAM|HCAT|2", r["gruppo"] + "|" + r["sottogruppo"] + "|" + Convert.ToInt32(r["qta"]));
    }

    /// <summary>A day of sales in negozio1: two receipt lines and a return receipt.</summary>
    static void Giorno(int id, string data)
    {
        // insert ignore lets every test that calls Giorno reuse the two articles. The documents
        // take id and id+1, so callers space their ids two apart.
        Esegui("negozio1", "insert ignore into articolo set codice='H8',descrizione='HVETRO',escludi_da_vendita=0");
        Esegui("negozio1", "insert ignore into articolo set codice='H8ACC',descrizione='HACCONTO',escludi_da_vendita=0");
        // The receipt line is 2 pieces at 10 with a discount of 1.
        Vendita("negozio1", id, 1, "CO", data, "reso='NO'", "codice='H8',qta=2,prezzo=10,sconto=1,iva='22'");
        // The second line of the same receipt sells the H8ACC article: 1 at 30.
        Esegui("negozio1", "insert into dettagli_carscar set codiceordine=" + id + ",idcentro=1,id_riga=2,codice='H8ACC',qta=1,prezzo=30,sconto=0,iva='22'");
        // The return receipt (reso SI) of 1 at 5 takes id+1.
        Vendita("negozio1", id + 1, 1, "CO", data, "reso='SI'", "codice='H8',qta=1,prezzo=5,sconto=0,iva='22'");
    }

    [Fact]
    public void H_Incassato_del_giorno()
    {
        Giorno(98008, "2031-03-08");
        // The expected 54 equals 2×10 minus the 1 discount, plus 30, plus the 5 of the return
        // receipt.
        Assert.Equal(54.0, new vendite(ip, fx.negozi).getTotaleIncassato_giorno("20310308", fx.negozio1), 2);
    }

    [Fact]
    public void H_Resi_del_giorno()
    {
        Giorno(98010, "2031-03-10");
        // Only the return receipt counts here: 1 at 5.
        Assert.Equal(5.0, new vendite(ip, fx.negozi).getTotaleResi_giorno("20310310", fx.negozio1), 2);
    }

    [Fact]
    public void H_Acconti_del_giorno()
    {
        Giorno(98012, "2031-03-12");
        // Only lines with the code passed in, H8ACC, count: 1 at 30.
        Assert.Equal(30.0, new vendite(ip, fx.negozi).getTotaleAcconti_giorno("20310312", fx.negozio1, "H8ACC"), 2);
    }

    [Fact]
    public void H_Imei_prenotati_bloccati()
    {
        // The reservation is still locked (prenotazione_sbloccata 0), and its IMEI stays at stato
        // -1.
        Esegui("negozio1", "insert into prenotazione_imei set id=98014,codice='H14',imei_prenotato='H14IMEI',idcentro_prenota=1,prenotazione_sbloccata=0,operatore='HPREN'");
        Esegui("negozio1", "insert into imei_caricati set codice='H14',imei='H14IMEI',stato=-1,id_doc=0,idcentro=1");

        // The row is picked by IMEI, because F_ImeiTests also writes reservations into negozio1.
        DataRow r = Assert.Single(new prenotazione_imei(ip, "negozio1", false).dammi_imei_prenotazione(true, false, false).Select("imei_prenotato='H14IMEI'"));

        Assert.Equal("98014", r["id_prenotazione"].ToString());
        // NomeCentro is NEGOZIO1, matching idcentro_prenota 1.
        Assert.Equal("NEGOZIO1", r["NomeCentro"]);
    }

    [Fact]
    public void H_Documento_di_ritiro_usato()
    {
        // A used-phone buyback (RU) with no contact: both contact fields are 0.
        Vendita("negozio1", 98015, 1, "RU", "2031-03-15", "idcontatto=0,idcentro_contatto=0", "codice='H15',qta=1,imei='H15IMEI'");
        Esegui("negozio1", "insert into usato_info_aggiuntive set id_carscar=98015,idcentro_carscar=1,iban='HIBAN',pagamento='BONIFICO'");

        DataRow r = Assert.Single(new ritiroUsato_pdv(ip, "negozio1").get_documento_usato("98015", "1", "RU").Rows.Cast<DataRow>());

        // The payment and IBAN come from usato_info_aggiuntive, and the IMEI comes from the
        // document line.
        Assert.Equal("BONIFICO|HIBAN|H15IMEI", r["pagamento_usato"] + "|" + r["iban"] + "|" + r["imei"]);
    }

    /// <summary>A used phone bought back (RU) at the head office, VAT code for used goods.</summary>
    static void Ritiro(int id, string data, string imei)
    {
        // The VAT code is created only when missing, with rate 0 and the usato flag set.
        Esegui("npuntocassa", "insert into tabella_iva(codice,aliquota,usato) select 'HUS',0,1 from dual where not exists (select 1 from tabella_iva where codice='HUS')");
        Esegui("npuntocassa", "insert ignore into tipo_movimenti set codice='RU',carico='+',scarico='='");
        Esegui("npuntocassa", "insert ignore into articolo set codice='H16',descrizione='HUSATO',iva='HUS',iva_acquisto='HUS'");
        // The buyback line in npuntocassa carries the IMEI and a cost of 80.
        Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=" + id + ",idcentro=1,id_riga=1,documento='RU',datadoc='" + data +
            "',codice='H16',descrizione='HUSATO',codiva='HUS',tr=0,imei='" + imei + "',costo=80,idcontatto=0");
        Esegui("npuntocassa", "insert into usato_info_aggiuntive set id_carscar=" + id + ",idcentro_carscar=1,iban='HIBAN',pagamento='CONTANTI'");
    }

    [Fact]
    public void H_Usato_acquistato_e_poi_venduto()
    {
        Ritiro(98016, "2031-03-16", "H16IMEI");

        // The row is picked by id from the job's DataTable.
        DataRow r = Assert.Single(new ritiroUsato_gest(ip, "npuntocassa").get_usato_acq_vend_("16/03/2031", "16/03/2031", new List<int> { 1 }).Select("id=98016"));

        Assert.Equal("CONTANTI|H16IMEI", r["pagamento"] + "|" + r["imei"]);
    }

    [Fact]
    public void H_Usato_venduto_e_prima_acquistato()
    {
        Ritiro(98017, "2031-03-17", "H17IMEI");
        // A later CO sale of the same IMEI, at 150.
        Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=98018,idcentro=1,id_riga=1,documento='CO',datadoc='2031-03-18',codice='H16',imei='H17IMEI',prezzo=150");

        DataRow r = Assert.Single(new ritiroUsato_gest(ip, "npuntocassa").get_usato_vend_acq("18/03/2031", "18/03/2031", new List<int> { 1 }).Rows.Cast<DataRow>());

        // Sale 98018 is paired with purchase 98017 through the shared IMEI, and carries the
        // purchase cost of 80.
        Assert.Equal("98018|98017|80", r["id_v"] + "|" + r["id"] + "|" + Convert.ToInt32(r["costo"]));
    }

    [Fact]
    public void H_Registro_corrispettivi_del_periodo()
    {
        Esegui("negozio1", "insert into articolo set codice='H19',descrizione='HCAVO',famiglia='HGRUPPO',scontrino='SI',artservizio=0");
        Vendita("negozio1", 98019, 1, "CO", "2031-03-19", "", "codice='H19',qta=2,prezzo=10,sconto=0,iva='22',codice_iva='22',scontrino='SI'");

        DataRow r = Assert.Single(new RegistroCorrispettivi(ip, fx.negozi).Elenco("20310319", "20310319", fx.negozio1, true).Rows.Cast<DataRow>());

        Assert.Equal("22", r["iva"]);
        // 2 pieces at 10 with no discount give a total of 20 under VAT 22.
        Assert.Equal(20.0, Convert.ToDouble(r["totale"]), 2);
    }

    [Fact]
    public void H_Jit_venduti_dagli_altri_negozi()
    {
        Esegui("negozio2", "insert into articolo set codice='H20',descrizione='HJIT',jit='SI'");
        // The sale in negozio2 carries idcentro_altropdv 1, the shop passed to
        // dammi_jit_daaltripdv.
        Vendita("negozio2", 98020, 2, "CO", "2031-03-20", "idcentro_altropdv=1", "codice='H20',qta=1,prezzo=50,ntelefono='3330098020'");

        DataRow r = Assert.Single(new Jit(ip, fx.negozi, fx.negozi).dammi_jit_daaltripdv("20/03/2031", "20/03/2031", 1).Rows.Cast<DataRow>());

        // numero comes from the line's ntelefono, and Descrizione from the JIT article.
        Assert.Equal("98020|NEGOZIO2|HJIT|3330098020", r["id"] + "|" + r["magazzino"] + "|" + r["Descrizione"] + "|" + r["numero"]);
    }

    [Fact]
    public void H_Statistiche_per_operatore()
    {
        // The tmp_table row keyed H98021 lists H21 as the article the statistics cover.
        Esegui("npuntocassa", "insert into tmp_table(operatore,v1) values ('H98021','H21')");
        Vendita("negozio1", 98021, 1, "CO", "2031-03-21", "idoperatore=21,operatore='HOPER'", "codice='H21',qta=2,prezzo=61,sconto=0,iva='22',operatore='HOPER'");

        DataRow r = Assert.Single(new movimentazione(ip, fx.negozi).dammi_statisticheoperatori_articolitmptable(fx.negozio1, "H98021", "21/03/2031", "21/03/2031", false, false).Rows.Cast<DataRow>());

        Assert.Equal("HOPER|2", r["operatore"] + "|" + Convert.ToInt32(r["totpezzi"]));
        // 2×61=122 without 22% VAT is 100.
        Assert.Equal(100.0, Convert.ToDouble(r["totvenduto"]), 2);
    }

    static void VenditaPeriodo(int id, string data, string codice)
    {
        // Movement type HV is created only when missing, with scarico '+' and schermata 'P'.
        Esegui("negozio1", "insert ignore into tipo_movimenti set codice='HV',scarico='+',schermata='P'");
        // The tmp_table key is 'H' plus the id, which each caller passes to the job. The row names
        // the article and its description HDESCR.
        Esegui("npuntocassa", "insert into tmp_table(operatore,v1,v2) values ('H" + id + "','" + codice + "','HDESCR')");
        Vendita("negozio1", id, 1, "HV", data, "", "codice='" + codice + "',qta=3,prezzo=10,costo_ultimo=4,sconto=0,iva='0'");
    }

    [Fact]
    public void H_Vendite_del_periodo_degli_articoli_scelti()
    {
        VenditaPeriodo(98022, "2031-03-22", "H22");
        string imei = "";
        // This job needs an open shop connection and takes the imei string by reference.
        using (MySqlConnection conn = new Connessione().connect_shop(ip, "negozio1"))
        {
            DataRow r = Assert.Single(new movimentazione(ip, fx.negozi).dammi_venditeperiodo_articolitmptable(fx.negozio1, "H98022", "22/03/2031", "22/03/2031", "", conn, ref imei, true).Rows.Cast<DataRow>());
            // 3 pieces, with costs 3×4=12 and sales 3×10=30 at VAT 0.
            Assert.Equal("H22|HDESCR|3|12|30", r["codice"] + "|" + r["descrizione"] + "|" + Convert.ToInt32(r["tot"]) + "|" + Convert.ToInt32(r["totcosti"]) + "|" + Convert.ToInt32(r["totvendite"]));
        }
    }

    [Fact]
    public void H_Salvadanai_delle_vendite_del_periodo()
    {
        VenditaPeriodo(98023, "2031-03-23", "H23");
        // The pot is defined with valore '-'.
        Esegui("negozio1", "insert into tabella_salvadanai set id=98023,titolo='HSALV',valore='-',visibile_inconto=1");
        Esegui("negozio1", "insert into salvadanai_vendite set codiceordine=98023,idcentro=1,id_riga=1,id_salvadanaio=98023,valore=5");
        using (MySqlConnection conn = new Connessione().connect_shop(ip, "negozio1"))
        {
            DataRow r = Assert.Single(new movimentazione(ip, fx.negozi).dammi_salvadanai_venditeperiodo_articolitmptable(fx.negozio1, "H98023", "23/03/2031", "23/03/2031", true, false, conn).Rows.Cast<DataRow>());
            Assert.Equal("H23", r["codice"]);
            // The stored 5 comes back as -5 for a pot whose valore is '-'.
            Assert.Equal(-5.0, Convert.ToDouble(r["valore"]), 2);
        }
    }

    [Fact]
    public void H_Dati_di_vendita_di_un_articolo()
    {
        Esegui("negozio1", "insert ignore into tipo_movimenti set codice='HV',scarico='+',schermata='P'");
        Vendita("negozio1", 98024, 1, "HV", "2031-03-24", "", "codice='H24',qta=2,prezzo=61,costo_ultimo=20,sconto=0,iva='22',scontrino='SI'");
        articolo a = new articolo(ip, "negozio1", fx.negozi, fx.negozi, ip);

        a.get_dati_vendita_articolo("H24", "20310324", "20310324");

        Assert.Equal(2.0, a.totale_qta_vendute);
        // 122 without 22% VAT is 100, and subtracting the cost of 2×20=40 gives a profit of 60.
        Assert.Equal(60.0, a.utile_tutti, 2);
        Assert.Equal("98024", a.id_ultima_vendita);
    }

    [Fact]
    public void H_Dati_di_vendita_del_giorno()
    {
        Esegui("negozio1", "insert ignore into tipo_movimenti set codice='HV',scarico='+',schermata='P'");
        Esegui("negozio1", "insert into articolo set codice='H25',descrizione='HGIORNO',scontrino='NO'");
        Vendita("negozio1", 98025, 1, "HV", "2031-03-25", "", "codice='H25',qta=3,prezzo=10,costo_ultimo=4,sconto=0,iva='22',scontrino='NO'");
        articolo a = new articolo(ip, "negozio1", fx.negozi, fx.negozi, ip);

        a.get_dati_vendita_giornalieri("20310325");

        // 18 is 3×10=30 minus 3×4=12, with the 22% left in, on a line with scontrino NO.
        Assert.Equal(18.0, a.utile_tutti, 2);
    }

    [Fact]
    public void H_Lavorazioni_dei_contatti()
    {
        Esegui("npuntocassa", "insert into contatti set id=98026,idcentro=1,nome='HLUCIA',cognome='HLAV'");
        Esegui("npuntocassa", "insert into crm_stati_lavorazione set id=98026,stato='HCHIUSO',lavorato=1");
        Esegui("npuntocassa", "insert into operatori set IDdip=98026,nome='HOP',interno='826'");
        // Links list, contact, operator and state through id 98026. The state is marked lavorato.
        Esegui("npuntocassa", "insert into crm_contatti_lavorazione set id=98026,id_lista=98026,id_contatto=98026,idcentro_contatto=1,idoperatore=98026,id_stato=98026,inizio_ora=now()");

        DataRow r = Assert.Single(new Lista_Contatti(ip, fx.negozi, fx.negozi).getLavorazioni("id_lista=98026").Rows.Cast<DataRow>());

        // A state with lavorato 1 reads COMPLETATO OK, and interno comes from the operator row.
        Assert.Equal("HLAV|HCHIUSO|COMPLETATO OK|826", r["cognome"] + "|" + r["stato"] + "|" + r["completo"] + "|" + r["interno"]);
    }

    [Fact]
    public void H_Liste_libere_autorizzate_agli_operatori()
    {
        Esegui("npuntocassa", "insert into liste_contatti set id=98027,nome='HLISTA',inserimento_libero=1");
        // Authorization type H matches the second argument given to dammi_liste_operatore.
        Esegui("npuntocassa", "insert into liste_contatti_config_pdvoperatori set idLista=98027,tipo_autorizzazione='H',idoperatori_abilitati='98027',operatori_abilitati='HOPLIB'");

        DataRow r = Assert.Single(new Lista_Contatti(ip, fx.negozi, fx.negozi).dammi_liste_operatore("", "H").Select("id_lista=98027"));

        // The operator name is taken from operatori_abilitati of the list's configuration.
        Assert.Equal("HOPLIB", r["operatore"]);
    }
    [Fact]
    public void H_Avanzamento_target_del_negozio()
    {
        // Target HT's period covers the dates passed to the job.
        Esegui("npuntocassa", "insert into premi set id=98030,titolo='HT',codice_target='HT',data_dal='2031-04-01',data_al='2031-04-30'");
        Esegui("npuntocassa", "insert into gruppi_target set id=98030,id_target=98030,gruppo='HPISTA',avanzamento_visibile='1'");
        Esegui("npuntocassa", "insert into target_dipendenti_elaborazione set id=98030,id_target=98030,data_ultima_elaborazione=now()");
        // 3 activations in NEGOZIO1 for group 98030, which has avanzamento_visibile set.
        Esegui("npuntocassa", "insert into target_dipendenti_attivazioni set id_elaborazione=98030,datadoc='2031-04-02',qta=3,idgruppo=98030,magazzino='NEGOZIO1',idcentro=1");

        DataSet ds = new target(ip, fx.negozi, fx.negozi).getAvanzamentoTarget_sudata("NEGOZIO1", "01/04/2031", "30/04/2031", "98030", "HT", "01/04/2031", "30/04/2031", false);

        DataRow r = Assert.Single(ds.Tables["TOTALI"].Rows.Cast<DataRow>());
        // The totals row carries the group name as titolo_pista and the 3 activations.
        Assert.Equal("HPISTA|3", r["titolo_pista"] + "|" + r["qta"]);
    }
}
