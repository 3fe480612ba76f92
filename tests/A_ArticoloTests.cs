/*
 * Tests the articolo class against the central and shop MySQL schemas held by the BaseDati
 * fixture. It covers creating, looking up, editing, deleting and replicating articles, plus EANs,
 * compatible codes, used items, price and cost changes with their history, promotion rows, web
 * data and formula checks. Tests seed data with raw SQL, often through NuovoCodice, which writes
 * the same article to every schema. They then call a freshly built articolo and read the outcome
 * back schema by schema, so one test shows both the central write and what reached each shop.
 * Prices handed over as text use the Italian decimal comma, matching the culture set for every
 * test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

/// <summary>The article master and one article's prices, codes and history (class articolo).</summary>
[Collection("db")]
public class A_ArticoloTests : IDisposable
{
    readonly BaseDati fx;
    /// <summary>
    /// Captured by the field initializer before the constructor body replaces the culture.
    /// </summary>
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    // the shops run the library under the Italian culture (dates dd/MM/yyyy, decimal comma)
    public A_ArticoloTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    /// <summary>
    /// Runs after every test, since xUnit creates a new instance for each one.
    /// </summary>
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    /// <summary>
    /// Each call builds a new articolo bound to the central address and the fixture's shop list, so
    /// fields such as codice are not carried over from an earlier use.
    /// </summary>
    articolo Articolo() { return new articolo(BaseDati.ip, fx.negozi, fx.negozi); }

    /// <summary>
    /// Seeds one article and its magazzino row in every schema with a single Esegui call, fixing
    /// costoultimo at 5 and target at 0.
    /// </summary>
    static void NuovoCodice(string codice, string descrizione, decimal prezzo)
    {
        // The price is formatted with the invariant culture because the tests run under it-IT.
        // Otherwise 12.5 would print as 12,5 and split into two values in the VALUES list.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione,prezzo,costoultimo,target) values ('" + codice + "','" + descrizione + "'," + prezzo.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",5,0);insert into magazzino(codice) values ('" + codice + "')");
    }

    [Fact]
    public void Nuovo_articolo_scritto_in_centrale_e_in_ogni_negozio()
    {
        articolo a = Articolo();
        // prezzo_vendita and costo_ultimo are doubles. The checks read them back as decimals, so
        // 12.5 and 4.25 compare exactly.
        a.codice = "A-NEW1"; a.descrizione = "CAVO USB"; a.gruppo = "ACCESSORI"; a.prezzo_vendita = 12.5; a.costo_ultimo = 4.25;
        a.iva_vendita = "22"; a.iva_acquisto = "22"; a.scorta_min = 2; a.scorta_max = 9;
        // insertNuovoArticolo returns a positive number on success. scorta_max is expected in the
        // magazzino table, hence the join in the check.
        Assert.True(a.insertNuovoArticolo(true) > 0);

        foreach (string s in BaseDati.schemi)
        {
            DataTable dt = BaseDati.Leggi(s, "select a.descrizione,a.prezzo,a.costoultimo,m.scorta_max from articolo a join magazzino m on a.codice=m.codice where a.codice='A-NEW1'");
            Assert.Single(dt.Rows);
            Assert.Equal(12.5m, Convert.ToDecimal(dt.Rows[0]["prezzo"]));
            Assert.Equal(4.25m, Convert.ToDecimal(dt.Rows[0]["costoultimo"]));
            Assert.Equal(9, Convert.ToInt32(dt.Rows[0]["scorta_max"]));
        }

        // a unit with an apostrophe and a description with a backslash are stored as written
        a = Articolo();
        a.codice = "A-NEW2"; a.descrizione = "ADATTATORE USB-C\\HDMI"; a.um = "PZ'";
        Assert.True(a.insertNuovoArticolo(false) > 0);
        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal("ADATTATORE USB-C\\HDMI", BaseDati.Valore(s, "select descrizione from articolo where codice='A-NEW2'"));
            Assert.Equal("PZ'", BaseDati.Valore(s, "select um from articolo where codice='A-NEW2'"));
        }
    }

    [Fact]
    public void Articolo_letto_per_ean_secondario_con_insiemi()
    {
        NuovoCodice("A-GET1", "TELEFONO X", 199);
        // The EAN, set 901 and its link are seeded only centrally, while the article itself exists
        // in every schema.
        BaseDati.Esegui("npuntocassa", "insert into ean_articoli(codice,ean) values ('A-GET1','8000000000011');insert into insiemi(id,titolo) values (901,'VETRINA');insert into insiemi_articoli(id_insieme,codart) values (901,'A-GET1')");

        articolo a = Articolo();
        // getArticolo is given the secondary EAN, not the code. It must resolve it to A-GET1, set
        // esiste and fill the object's ean_articolo and elenco_insiemi tables.
        a.getArticolo("8000000000011");

        Assert.True(a.esiste);
        Assert.Equal("A-GET1", a.codice);
        Assert.Equal("TELEFONO X", a.descrizione);
        Assert.Equal(199, a.prezzo_vendita);
        Assert.Equal("8000000000011", a.ean_articolo.Rows[0]["ean"].ToString());
        Assert.Equal("VETRINA", a.elenco_insiemi.Rows[0]["titolo"].ToString());
    }

    [Fact]
    public void Ean_aggiunto_solo_se_libero_ed_eliminato()
    {
        NuovoCodice("A-EAN1", "COVER", 10);
        NuovoCodice("A-EAN2", "COVER 2", 10);
        articolo a = Articolo();
        // aggiungi_ean returns an empty string when the EAN was free and has been added.
        Assert.Equal("", a.aggiungi_ean("A-EAN1", "8000000000028"));
        // an EAN already used, or equal to another article's code, is not added and names its owner
        Assert.Equal("A-EAN1", a.aggiungi_ean("A-EAN2", "8000000000028"));
        Assert.Equal("A-EAN1", a.aggiungi_ean("A-EAN2", "A-EAN1"));
        // group_concat would list every owner, so a lone A-EAN1 means the refused attempts added
        // nothing in any schema.
        foreach (string s in BaseDati.schemi)
            Assert.Equal("A-EAN1", BaseDati.Valore(s, "select group_concat(codice) from ean_articoli where ean='8000000000028'"));

        // elimina_ean takes only the EAN and must remove it from every schema.
        a.elimina_ean("8000000000028");
        foreach (string s in BaseDati.schemi)
            Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from ean_articoli where ean='8000000000028'")));
    }

    [Fact]
    public void Articolo_usato_replicato_nei_negozi_tranne_quello_di_ritiro()
    {
        articolo a = Articolo();
        // The first argument, "1", names the centre that took the used item in. The article is
        // expected centrally with its 150.5 price and in negozio2, but not in negozio1.
        Assert.True(a.salva_articolo_ritirousato("1", "A-USATO1", "IPHONE USATO", "22", "22", 150.5, "0", "USATO", "1") > 0);

        Assert.Equal(150.5m, Convert.ToDecimal(BaseDati.Valore("npuntocassa", "select prezzo from articolo where codice='A-USATO1'")));
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("negozio2", "select count(*) from articolo where codice='A-USATO1'")));
        Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore("negozio1", "select count(*) from articolo where codice='A-USATO1'")));
    }

    [Fact]
    public void Articolo_usato_seconda_versione_stesso_risultato()
    {
        articolo a = Articolo();
        // Same argument layout as salva_articolo_ritirousato, here with centre "2". The article
        // must land centrally and in negozio1, while negozio2 is skipped.
        Assert.True(a.nuovo_articolo_usato("2", "A-USATO2", "SAMSUNG USATO", "22", "22", 80.75, "0", "USATO", "1") > 0);

        Assert.Equal(80.75m, Convert.ToDecimal(BaseDati.Valore("npuntocassa", "select prezzo from articolo where codice='A-USATO2'")));
        Assert.Equal(80.75m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select prezzo from articolo where codice='A-USATO2'")));
        Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore("negozio2", "select count(*) from articolo where codice='A-USATO2'")));
    }

    [Fact]
    public void Modifica_articolo_in_centrale_e_nei_negozi()
    {
        NuovoCodice("A-MOD1", "VECCHIA", 10);
        articolo a = Articolo();
        // The article is loaded first, so the edit starts from its stored values.
        // modificaArticolo, called with two true flags and a null third argument, must write
        // centrally and to every shop.
        a.getArticolo("A-MOD1");
        a.descrizione = "NUOVA DESCRIZIONE"; a.prezzo_vendita = 14; a.costo_ultimo = 6;
        Assert.True(a.modificaArticolo(true, true, null));

        foreach (string s in BaseDati.schemi)
        {
            DataTable dt = BaseDati.Leggi(s, "select descrizione,prezzo from articolo where codice='A-MOD1'");
            Assert.Equal("NUOVA DESCRIZIONE", dt.Rows[0]["descrizione"].ToString());
            Assert.Equal(14m, Convert.ToDecimal(dt.Rows[0]["prezzo"]));
        }
    }

    [Fact]
    public void Rinomina_gruppo_su_tutti_gli_articoli()
    {
        // The SQL doubles the apostrophe of GRP D'ORO, while updateGruppoArt receives the name
        // raw; A-GRP3, in another group, must stay as it was.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into articolo(codice,famiglia,categoria) values ('A-GRP1','GRP VECCHIO','SG'),('A-GRP2','GRP VECCHIO','SG'),('A-GRP3','ALTRO','SG'),('A-GRP4','GRP D''ORO','SG')");
        articolo a = Articolo();
        a.updateGruppoArt("GRP VECCHIO", "GRP NUOVO");
        a.updateGruppoArt("GRP D'ORO", "GRP ARGENTO");
        foreach (string s in BaseDati.schemi)
        {
            // Both articles of the old group move, so the count is 2 in each schema.
            Assert.Equal(2L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from articolo where famiglia='GRP NUOVO'")));
            Assert.Equal("ALTRO", BaseDati.Valore(s, "select famiglia from articolo where codice='A-GRP3'"));
            Assert.Equal("GRP ARGENTO", BaseDati.Valore(s, "select famiglia from articolo where codice='A-GRP4'"));
        }
    }

    [Fact]
    public void Gruppo_sottogruppo_e_marca_con_apostrofo_assegnati_a_un_articolo()
    {
        NuovoCodice("A-SET1", "CUSTODIA", 10);
        // setGruppoArt, setSottoGruppoArt and setMarcaArt write to the central schema through cm
        // and append the SQL for the shops to statement. The apostrophes in the values check that
        // both paths store them as written.
        ArrayList statement = new ArrayList();
        articolo a = Articolo();
        a.codice = "A-SET1";
        using (MySql.Data.MySqlClient.MySqlConnection cm = new VodaPcConnection.Connessione().connect_master(BaseDati.ip))
        {
            a.setGruppoArt("A-SET1", "ACCESSORI D'AUTO", "7", ref statement, cm);
            a.setSottoGruppoArt("A-SET1", "PORTA CELL'", "8", ref statement, cm);
            a.setMarcaArt("A-SET1", "L'ORO", ref statement, cm);
        }
        // the statements kept for the shops give the same values there
        foreach (string sql in statement)
            BaseDati.Esegui("negozio1", sql);
        // The whole row is compared as an array of three strings, in the column order of the
        // query.
        foreach (string s in new[] { "npuntocassa", "negozio1" })
            Assert.Equal(new object[] { "ACCESSORI D'AUTO", "PORTA CELL'", "L'ORO" }, BaseDati.Leggi(s, "select famiglia,categoria,marca from articolo where codice='A-SET1'").Rows[0].ItemArray);
    }

    [Fact]
    public void Rinomina_sottogruppo_solo_nel_suo_gruppo_anche_nei_negozi()
    {
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into articolo(codice,famiglia,categoria) values ('A-SG1','GRPA','CUSTODIE'),('A-SG2','GRPB','CUSTODIE')");
        articolo a = Articolo();
        // The third argument limits the rename to group GRPA, so A-SG2 in GRPB keeps CUSTODIE.
        a.updateSottoGruppoArt("CUSTODIE", "COVER", "GRPA");
        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal("COVER", BaseDati.Valore(s, "select categoria from articolo where codice='A-SG1'"));
            Assert.Equal("CUSTODIE", BaseDati.Valore(s, "select categoria from articolo where codice='A-SG2'"));
        }
    }

    [Fact]
    public void Articolo_eliminato_ovunque()
    {
        NuovoCodice("A-DEL1", "DA CANCELLARE", 1);
        articolo a = Articolo();
        a.codice = "A-DEL1";
        // eliminaArticolo must return 1, and the article must vanish from every schema.
        Assert.Equal(1, a.eliminaArticolo());
        foreach (string s in BaseDati.schemi)
            Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from articolo where codice='A-DEL1'")));
    }

    [Fact]
    public void Codici_compatibili_aggiunti_tolti_e_letti()
    {
        NuovoCodice("A-CMP0", "BATTERIA", 10);
        NuovoCodice("A-CMP1", "BATTERIA COMPATIBILE 1", 8);
        NuovoCodice("A-CMP2", "BATTERIA COMPATIBILE 2", 9);
        articolo a = Articolo();
        // The first list holds codes to remove and the second holds codes to add. The first call
        // links both codes, and the second removes A-CMP1, leaving only A-CMP2.
        Assert.True(a.aggiorna_codici_compatibili("A-CMP0", new List<string>(), new List<string> { "A-CMP1", "A-CMP2" }));
        Assert.True(a.aggiorna_codici_compatibili("A-CMP0", new List<string> { "A-CMP1" }, new List<string>()));

        // The result carries the linked article's descrizione, so the compatible codes are seeded
        // as real articles.
        DataTable dt = a.dammi_codici_compatibili_da_codice("A-CMP0");
        Assert.Single(dt.Rows);
        Assert.Equal("BATTERIA COMPATIBILE 2", dt.Rows[0]["descrizione"].ToString());
        // negozio2 holds the same single link, so both changes reached the shops.
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("negozio2", "select count(*) from codici_compatibili where codice='A-CMP0'")));
    }

    [Fact]
    public void Cambio_prezzo_con_storico_nel_negozio()
    {
        NuovoCodice("A-PRZ1", "AURICOLARI", 20);
        articolo a = Articolo();
        ArrayList script = null;
        // New and old price are passed as Italian-format text. The change must reach the central
        // schema and only the shop passed, negozio1, leaving negozio2 at 20. script starts null
        // and is passed by ref.
        a.updatePrezzo_articolo(fx.negozio1, "A-PRZ1", "25,50", "20,00", null, null, false, true, "TEST", ref script);

        Assert.Equal(25.5m, Convert.ToDecimal(BaseDati.Valore("npuntocassa", "select prezzo from articolo where codice='A-PRZ1'")));
        Assert.Equal(25.5m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select prezzo from articolo where codice='A-PRZ1'")));
        Assert.Equal(20m, Convert.ToDecimal(BaseDati.Valore("negozio2", "select prezzo from articolo where codice='A-PRZ1'")));

        // a shop schema without the article tables fails the change, which the central schema then does not keep;
        // one that cannot be opened reports its own error
        BaseDati.Esegui("npuntocassa", "create database if not exists negozio_vuoto");
        // A copy of negozio1's descriptor that points at the empty schema on the same host.
        daticentri vuoto = new daticentri(fx.negozi) { ip = fx.negozio1.ip, nomedb = "negozio_vuoto" };
        Assert.ThrowsAny<MySql.Data.MySqlClient.MySqlException>(() => a.updatePrezzo_articolo(vuoto, "A-PRZ1", "30,00", "25,50", null, null, false, true, "TEST", ref script));
        Assert.Equal(25.5m, Convert.ToDecimal(BaseDati.Valore("npuntocassa", "select prezzo from articolo where codice='A-PRZ1'")));
        vuoto.nomedb = "negozio_assente";
        Assert.ThrowsAny<MySql.Data.MySqlClient.MySqlException>(() => a.updatePrezzo_articolo(vuoto, "A-PRZ1", "30,00", "25,50", null, null, false, true, "TEST", ref script));

        a.codice = "A-PRZ1";
        // The history is read from negozio1 with two empty arguments and must hold one row, old
        // price 20 and new price 25.5. The failed attempts targeted other schemas and left nothing
        // here.
        DataTable storico = a.getStoricoPrezziArticolo("", "", fx.negozio1.ip, fx.negozio1.nomedb);
        Assert.Single(storico.Rows);
        Assert.Equal(25.5m, Convert.ToDecimal(storico.Rows[0]["prezzonuovo"]));
        Assert.Equal(20m, Convert.ToDecimal(storico.Rows[0]["prezzoprec"]));
    }

    [Fact]
    public void Cambio_costo_con_storico_nel_negozio()
    {
        NuovoCodice("A-CST1", "CARICABATTERIE", 20);
        articolo a = Articolo();
        ArrayList script = null;
        // Same pattern for the cost, applied to negozio2; "7,40" in Italian text must be stored as
        // 7.4.
        a.updateCosto_articolo(fx.negozio2, "A-CST1", "7,40", "5,00", null, null, false, true, "TEST", ref script);

        Assert.Equal(7.4m, Convert.ToDecimal(BaseDati.Valore("negozio2", "select costoultimo from articolo where codice='A-CST1'")));
        a.codice = "A-CST1";
        // The cost history in negozio2 must show the new cost.
        DataTable storico = a.getStoricoCostiArticolo("", "", fx.negozio2.ip, fx.negozio2.nomedb);
        Assert.Equal(7.4m, Convert.ToDecimal(storico.Rows[0]["costonuovo"]));
    }

    [Fact]
    public void Prezzo_e_costo_confrontati_fra_negozi()
    {
        NuovoCodice("A-CFR1", "SIM", 10);
        // Only negozio2 diverges, with price 12 and cost 7, while negozio1 keeps the seeded 10.
        BaseDati.Esegui("negozio2", "update articolo set prezzo=12,costoultimo=7 where codice='A-CFR1'");
        articolo a = Articolo();
        a.codice = "A-CFR1";
        // One row per shop, named in puntovendita. Each price is turned into text and parsed back
        // under the Italian culture.
        DataTable prezzi = a.getPrezzoArtCentri();
        Assert.Equal(2, prezzi.Rows.Count);
        Assert.Equal(10.0, double.Parse(prezzi.Select("puntovendita='NEGOZIO1'")[0]["prezzo"].ToString()));
        Assert.Equal(12.0, double.Parse(prezzi.Select("puntovendita='NEGOZIO2'")[0]["prezzo"].ToString()));

        DataTable costi = a.getCostoArtCentri();
        Assert.Equal(2, costi.Rows.Count);
    }

    [Fact]
    public void Prezzo_di_listino_piu_recente()
    {
        // There are two list rows for the same kit code, list 1 at 30 and list 2 at 27.5.
        // getPrezzoArticoloListino must return 27.5, the price from the list with the higher
        // idlist.
        BaseDati.Esegui("npuntocassa", "insert into dett_listino(idlist,Codice_kit,prezzo_dealer_finale) values (1,'A-LST1',30),(2,'A-LST1',27.5)");
        articolo a = Articolo();
        a.codice = "A-LST1";
        Assert.Equal(27.5, a.getPrezzoArticoloListino());
    }

    [Fact]
    public void Articolo_venduto_in_un_negozio_risulta_movimentato()
    {
        // The sale exists only in negozio2, so vendita_articolo_esistente must find it in a shop
        // schema; A-VEN2 has no sale.
        BaseDati.Esegui("negozio2", "insert into dettagli_carscar(codiceordine,idcentro,codice,qta) values (1,2,'A-VEN1',1)");
        articolo a = Articolo();
        a.codice = "A-VEN1";
        Assert.True(a.vendita_articolo_esistente());
        a.codice = "A-VEN2";
        Assert.False(a.vendita_articolo_esistente());

        // The gift card load is seeded centrally. A-VEN1 has a sale but no gift card load, so it
        // must report false here.
        BaseDati.Esegui("npuntocassa", "insert into giftcard_caricate(codart,codice) values ('A-VEN3','GC1')");
        a.codice = "A-VEN3";
        Assert.True(a.movimentazione_giftCard_esistente());
        a.codice = "A-VEN1";
        Assert.False(a.movimentazione_giftCard_esistente());
    }

    [Fact]
    public void Righe_prodotto_di_una_promozione_inserite_e_lette_per_salvadanaio()
    {
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,descrizione,artservizio,salvadanaio) values ('A-SRV1','SERVIZIO SIM',1,77)");
        articolo a = Articolo();
        // Besides contribution 501, prize 601 and the code, the call takes a number, a series of
        // flags and the code again. Only the contribution, the code, and imei and sim both set to
        // 1 are checked in every schema.
        int n = a.insertArticoloPremi("501", "601", "A-SRV1", 1, true, false, true, false, true, false, "A-SRV1", false, false, false, false, false);
        Assert.True(n > 0);
        foreach (string s in BaseDati.schemi)
            Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from articoli_premi where id_contributo=501 and codice='A-SRV1' and imei=1 and sim=1")));

        // getElencoArticoliServ_Salv must find the article through the salvadanaio 77 stored on
        // its central row.
        DataTable dt = a.getElencoArticoliServ_Salv("77", "");
        Assert.Equal("A-SRV1", dt.Rows[0]["codice"].ToString());
    }

    [Fact]
    public void Elenco_articoli_filtrato_per_insieme()
    {
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione,marca) values ('A-ELE1','PELLICOLA','ZETA'),('A-ELE2','PELLICOLA 2','ZETA')");
        // The set link is seeded only centrally, and getElencoArticoli filters the articles by set
        // 902.
        BaseDati.Esegui("npuntocassa", "insert into insiemi_articoli(id_insieme,codart) values (902,'A-ELE2')");
        articolo a = Articolo();
        DataTable dt = a.getElencoArticoli("902");
        Assert.Single(dt.Rows);
        Assert.Equal("A-ELE2", dt.Rows[0]["codice"].ToString());
    }

    [Fact]
    public void Articoli_di_un_negozio_scaricati_per_codice_negozio()
    {
        BaseDati.Esegui("negozio2", "insert into articolo(codice,descrizione) values ('A-PV1','SOLO NEGOZIO 2')");
        // getArticoliPV with shop code 2 lists negozio2's articles. With 1, the code, which is
        // absent from negozio1, must not appear.
        DataTable dt = Articolo().getArticoliPV("2", "");
        Assert.Single(dt.Select("codice='A-PV1'"));
        Assert.Empty(Articolo().getArticoliPV("1", "").Select("codice='A-PV1'"));
    }

    [Fact]
    public void Dati_web_e_foto_aggiuntive_di_un_articolo()
    {
        articolo a = Articolo();
        a.codice = "A-WEB1"; a.esportaWeb = 1; a.visibileWeb = 1; a.prezzoWeb = 12.5; a.descrizioneWeb = "SCHEDA";
        // insertNuovoArticoloWeb must return 1 and write articolo_web with the web price in every
        // schema.
        Assert.Equal(1, a.insertNuovoArticoloWeb());
        foreach (string s in BaseDati.schemi)
            Assert.Equal(12.5m, Convert.ToDecimal(BaseDati.Valore(s, "select prezzo_web from articolo_web where codice='A-WEB1'")));

        a.insertAltreFotoNuovoArticolo("fronte.jpg");
        a.insertAltreFotoNuovoArticolo("retro.jpg");
        Assert.Equal(2, a.getElencoImmaginiArticolo().Rows.Count);
        // eliminaAltreFotoArticolo clears every extra photo of a.codice at once, so both rows go.
        a.eliminaAltreFotoArticolo();
        Assert.Empty(a.getElencoImmaginiArticolo().Rows);

        // a code with an apostrophe loses its photos and its e-commerce log as well
        a.codice = "A-WEB'2";
        a.insertAltreFotoNuovoArticolo("fronte.jpg");
        // The e-commerce log row is seeded with the apostrophe doubled in SQL.
        BaseDati.Esegui("npuntocassa", "insert into log_ecommerce(codice) values ('A-WEB''2')");
        a.eliminaAltreFotoArticolo();
        Assert.Empty(a.getElencoImmaginiArticolo().Rows);
        Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from log_ecommerce where codice='A-WEB''2'")));
    }

    [Fact]
    public void Formula_di_un_salvadanaio_controllata()
    {
        articolo a = Articolo();
        // Formulas use the decimal comma. A well-formed one passes, while two operators in a row
        // or a division by a literal zero fail.
        Assert.True(a.espressione_corretta("(C+P)*0,5-S"));
        Assert.False(a.espressione_corretta("C*/2"));
        Assert.False(a.espressione_corretta("C/0"));
    }
}
