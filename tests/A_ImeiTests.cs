/*
 * Tests for the imei class against the shared database fixture BaseDati. Each test seeds rows into
 * the central schema npuntocassa or the shop schemas with BaseDati.Esegui, calls one imei method,
 * and then reads the outcome back with BaseDati.Valore or from the returned table. Being in the
 * xUnit collection "db", these tests never run in parallel with other tests of that collection on
 * the same database. Amounts given as strings, such as "15,50", use a decimal comma, so the tests
 * depend on the it-IT culture that the constructor sets.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;

/// <summary>Serial-number (IMEI) tracking of the shops (class imei).</summary>
[Collection("db")]
public class A_ImeiTests : IDisposable
{
    readonly BaseDati fx;
    /// <summary>
    /// Field initialisers run before the constructor body, so this captures the caller's culture
    /// before it is replaced with it-IT.
    /// </summary>
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    // the shops run the library under the Italian culture (dates dd/MM/yyyy, decimal comma)
    public A_ImeiTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    /// <summary>
    /// Restoring the culture keeps later tests on the same thread from inheriting the Italian date
    /// and decimal formats.
    /// </summary>
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    /// <summary>
    /// A fresh imei on each call, built from the fixture's shop list (passed twice) and the server
    /// address.
    /// </summary>
    imei Imei() { return new imei(fx.negozi, fx.negozi, BaseDati.ip); }

    [Fact]
    public void Imei_rivalutati_scritti_ovunque_e_letti()
    {
        DataTable dt = new DataTable();
        foreach (string c in new[] { "codice", "imei", "importo", "costo_iniziale", "id", "idcentro" }) dt.Columns.Add(c);
        // The amounts use a decimal comma: "15,50" must come back as 15.5 and "200,00" as 200.
        dt.Rows.Add("A-RIV1", "351000000000017", "15,50", "200,00", "7201", "1");
        Imei().inserisci_imei_rivalutati(dt);

        // The single inserted row must be found in every schema of BaseDati.schemi, not only in
        // one shop.
        foreach (string s in BaseDati.schemi)
            Assert.Equal(15.5m, Convert.ToDecimal(BaseDati.Valore(s, "select importo from imei_rivalutati where imei='351000000000017'")));
        DataTable letti = Imei().dammi_imei_rivalutati();
        Assert.Equal(200m, Convert.ToDecimal(letti.Select("imei='351000000000017'")[0]["costo_iniziale"]));
    }

    [Fact]
    public void Stato_vendita_cash_inserito_e_aggiornato()
    {
        imei i = Imei();
        // The update on the same IMEI must overwrite the state in every schema, and in the central
        // schema also the operator: LUCA, not MARIO.
        Assert.True(i.insert_imei_cash("351000000000025", "PRENOTATO", "4", "MARIO"));
        Assert.True(i.update_imei_cash("351000000000025", "VENDUTO", "5", "LUCA"));
        foreach (string s in BaseDati.schemi)
            Assert.Equal("VENDUTO", BaseDati.Valore(s, "select stato from imei_vendita_cash where imei='351000000000025'"));
        Assert.Equal("LUCA", BaseDati.Valore("npuntocassa", "select operatore from imei_vendita_cash where imei='351000000000025'"));
    }

    [Fact]
    public void Imei_disponibili_e_cancellabili_di_un_negozio()
    {
        // Two IMEIs of the same article in shop 2: only the one with stato 1 counts as available,
        // and only it may be deleted.
        BaseDati.Esegui("negozio2", "insert into imei_caricati(codice,imei,stato) values ('A-IMD1','351000000000033',1),('A-IMD1','351000000000041',0)");
        imei i = Imei();
        DataTable dispo = i.dammi_imei_caricati_disponibili("2");
        Assert.Single(dispo.Select("codice='A-IMD1'"));
        // The shop is named here as "NEGOZIO2", while dammi_imei_caricati_disponibili above took
        // its code "2".
        Assert.True(i.posso_cancellare_imei("NEGOZIO2", "351000000000033", "A-IMD1"));
        Assert.False(i.posso_cancellare_imei("NEGOZIO2", "351000000000041", "A-IMD1"));
    }

    [Fact]
    public void Imei_sostituito_sul_documento_solo_se_il_nuovo_e_libero()
    {
        // The document line keeps its IMEIs as a semicolon list, 058 then 074; 066 is already
        // loaded under another article, A-SOS2.
        BaseDati.Esegui("negozio1", "insert into imei_caricati(codice,imei,stato) values ('A-SOS1','351000000000058',1),('A-SOS2','351000000000066',1);" +
            "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,imei) values (7301,1,1,'A-SOS1',2,'351000000000058;351000000000074')");
        imei i = Imei();
        // Replacing 058 with an IMEI that is already in stock is refused, and the message names
        // the article that holds it.
        Assert.Equal("NUOVO IMEI GIA' PRESENTE IN MAGAZZINO E ASSOCIATO AL CODICE A-SOS2", i.sostituisci_imei("7301", "1", "1", "351000000000058", "351000000000066", fx.negozio1));

        // A free IMEI gives an empty result: only 058 is replaced in the list, 074 keeps its
        // place, and 082 ends up loaded exactly once.
        Assert.Equal("", i.sostituisci_imei("7301", "1", "1", "351000000000058", "351000000000082", fx.negozio1));
        Assert.Equal("351000000000082;351000000000074", BaseDati.Valore("negozio1", "select imei from dettagli_carscar where codiceordine=7301"));
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("negozio1", "select count(*) from imei_caricati where imei='351000000000082'")));
    }

    [Fact]
    public void Imei_scaricati_da_un_documento_di_sede()
    {
        // The same head-office document 5701 (idcentro 0) exists in the central schema and in shop
        // 1, with docstampato set to NO.
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,docstampato) values (5701,0,'DDT','NO')");
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,docstampato) values (5701,0,'DDT','NO');" +
            "insert into imei_caricati(codice,imei,stato) values ('A-SCA1','351000000000090',1),('A-SCA1','351000000000108',1);" +
            "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta) values (5701,0,1,'A-SCA1',2)");
        DataTable sel = new DataTable();
        sel.Columns.Add("id_riga", typeof(int)); sel.Columns.Add("imei");
        sel.Rows.Add(1, "351000000000090"); sel.Rows.Add(1, "351000000000108");
        DataTable salvati = new DataTable();
        Assert.True(Imei().scarica_imei_da_gest(sel, "1", "5701", salvati));

        Assert.Equal("351000000000090;351000000000108;", salvati.Rows[0]["imei"].ToString());
        // None of the article's IMEIs may stay at stato 1, and the central document must turn to
        // docstampato SI.
        Assert.Equal(0L, Convert.ToInt64(BaseDati.Valore("negozio1", "select count(*) from imei_caricati where codice='A-SCA1' and stato=1")));
        Assert.Equal("SI", BaseDati.Valore("npuntocassa", "select docstampato from carscar where id=5701 and idcentro=0"));
    }

    [Fact]
    public void Imei_e_articoli_senza_imei_scelti_da_un_operatore()
    {
        // Two rows belong to operator 7; the A-TMP3 row of operator 0 must not appear in the
        // result.
        BaseDati.Esegui("npuntocassa", "insert into tmp_table(operatore,v1,v2) values ('7','A-TMP1','TELEFONO'),('7','A-TMP2','COVER'),('0','A-TMP3','ALTRO OPERATORE')");
        BaseDati.Esegui("negozio1", "insert into articolo(codice,imei,prezzo) values ('A-TMP1',1,300),('A-TMP2',0,10),('A-TMP3',0,5);" +
            "insert into magazzino(codice,disponibilita) values ('A-TMP1',1),('A-TMP2',4),('A-TMP3',2);" +
            "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (8301,1,'BF','9','2026-08-01','2026-08-01 09:00:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo,scontov_ordine) values (8301,1,'A-TMP1',1,250,10);" +
            "insert into imei_caricati(codice,imei,stato,id_doc_carico,idcentro_carico) values ('A-TMP1','351000000000116',1,8301,1)");

        DataTable dt = Imei().dammi_imei_articolitmptable("NEGOZIO1", "7");

        // Two rows are expected: one for A-TMP1's serial and one for A-TMP2, which has no IMEI.
        // The expected costo_imei of 240 equals the loading line's costo_ultimo 250 less its
        // scontov_ordine 10.
        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal(240m, Convert.ToDecimal(dt.Select("imei='351000000000116'")[0]["costo_imei"]));
        Assert.Single(dt.Select("codice='A-TMP2'"));
    }
}
