/*
 * Single checks of jobs: the stock journal, target thresholds rebuilt from web tables, shop
 * registry rows, payment codes, repair case lists, gara results and active services. Rows are
 * written through a local Esegui that takes @p0, @p1 parameters. The class keeps the fixture
 * itself, sets CurrentCulture to it-IT for each test and puts the old culture back in Dispose,
 * which xUnit calls after each test. Test ids sit in the 82xxx range, and rows that could show in
 * other tests' results are removed in finally blocks.
 */
using System;
using System.Data;
using AlraLix;
using AlraLix.customize_clienti;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;

/// <summary>Jobs of areas A, C and D still without a test: stock journal, web thresholds, shop set-up, lookups.</summary>
[Collection("db")]
public class L_LavoriTests : IDisposable
{
    readonly BaseDati fx;
    /// <summary>
    /// Captured before the constructor changes the culture, so Dispose can restore it.
    /// </summary>
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    public L_LavoriTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    /// <summary>Runs sql on schema with the values as @p0, @p1, ...</summary>
    static void Esegui(string schema, string sql, params object[] valori)
    {
        // Opens a new connection for each call, which the using block disposes. The sql text may
        // hold several statements separated by semicolons, as the journal test sends.
        using (MySqlConnection conn = new Connessione().connect_shop(BaseDati.ip, schema))
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            // Values bind by position: valori[0] to @p0, valori[1] to @p1, and so on. A parameter
            // name absent from the sql is simply left unused.
            for (int i = 0; i < valori.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valori[i]);
            cmd.ExecuteNonQuery();
        }
    }

    [Fact]
    public void Giornale_di_magazzino_del_periodo()
    {
        // Movement type L_CA is written to every schema, with '+' on carico, esistenza, dispo and
        // valcarico, so its quantities count as loads.
        foreach (string s in BaseDati.schemi)
            Esegui(s, "insert into tipo_movimenti(codice,descrizione,carico,scarico,impegno_cliente,esistenza,dispo,arrivo,valarrivo,valcarico,valscarico,valimpegno_cliente,schermata,tipo) values ('L_CA','CARICO L','+','=','=','+','+','=','=','+','=','=','C','C')");
        // L-GIO1 is a normal article and L-GIO2 a service article (artservizio 1). Each gets one
        // L_CA movement inside March 2031.
        Esegui("npuntocassa", "insert into articolo(codice,descrizione,check_dispo,target,jit,artservizio) values ('L-GIO1','GIORNALE',1,0,'NO',0),('L-GIO2','SERVIZIO',1,0,'NO',1);" +
            "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (82001,1,'L_CA','1','2031-03-10','2031-03-10 10:00:00'),(82002,1,'L_CA','2','2031-03-11','2031-03-11 10:00:00');" +
            "insert into vendite_elaborazione_dettagli(id,idcentro,magazzino,documento,numerodoc,datadoc,data_movimento,codice,descrizione,qta) values " +
            "(82001,1,'NEGOZIO1','L_CA','1','2031-03-10','2031-03-10 10:00:00','L-GIO1','GIORNALE',3),(82002,1,'NEGOZIO1','L_CA','2','2031-03-11','2031-03-11 10:00:00','L-GIO2','SERVIZIO',1)");

        DataTable dt = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1).dammi_giornale_magazzino("20310301", "20310331", fx.negozio1);

        // Only L-GIO1 is expected back, so the service article is left out of the journal. Its 3
        // pieces show as qta_carichi, and the movement type's descrizione shows as the document
        // description.
        Assert.Single(dt.Rows);
        Assert.Equal("L-GIO1", dt.Rows[0]["codice"].ToString());
        Assert.Equal("3", dt.Rows[0]["qta_carichi"].ToString());
        Assert.Equal("CARICO L", dt.Rows[0]["descrizione_documento"].ToString());
        Assert.Equal("1", dt.Rows[0]["numriga"].ToString());
    }

    [Fact]
    public void Soglie_target_ricostruite_dalle_classificazioni_web()
    {
        int id = D_Dati.Target("TGL34", "2031-01-01", "2031-01-31");
        int pista = D_Dati.Pista(id, "PISTA L34", 0);
        int altra = D_Dati.Pista(id, "ALTRA L34", 0);
        // An old threshold row for the pista, with azienda VECCHIA, that the rebuild must replace.
        Esegui("npuntocassa", "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda) values (@p0,'PISTA L34',1,2,'3','VECCHIA')", pista);
        // Web thresholds exist for both pistas: par1 7 for the first pista and par1 8 for the
        // other.
        Esegui("npuntocassa", "insert into tabella_target_web_soglie(id_target,id_pista,par1,soglia,min,max,premio) values (@p0,@p1,7,1,'1','10','50'),(@p0,@p2,8,1,'1','99','9')", id, pista, altra);
        Esegui("npuntocassa", "insert into tabella_target_web_classificazione_soglie(id,id_tipologia_target,tipo,id_web) values (82341,@p0,'P1',7)", id);
        // AZIENDA enables classification 82341 under P1. Through its id_web 7 this selects only
        // the threshold with par1 7.
        Esegui("npuntocassa", "insert into tabella_targetweb_classificazioni_abilitate(id_target,azienda,P1) values (@p0,'AZIENDA','82341')", id);

        // Only the target id is given; the other arguments are null.
        new target_web(BaseDati.ip, fx.negozi, fx.negozi).aggiorna_soglie_target_new(null, null, id.ToString(), null, null);

        DataTable s = BaseDati.Leggi("npuntocassa", "select * from soglie_target_new where idgruppo in (" + pista + "," + altra + ")");
        // Trace: 82341 leads to id_web 7, which leads to par1 7 on the pista. That gives one row
        // with max 10 and premio 50 for AZIENDA, which replaces VECCHIA. The other pista, with
        // par1 8, gets none.
        Assert.Single(s.Rows);
        Assert.Equal(pista.ToString(), s.Rows[0]["idgruppo"].ToString());
        Assert.Equal("AZIENDA", s.Rows[0]["azienda"].ToString());
        Assert.Equal(10m, Convert.ToDecimal(s.Rows[0]["max"]));
        Assert.Equal("50", s.Rows[0]["premio"].ToString());
        Assert.Equal("PISTA L34", s.Rows[0]["gruppo"].ToString());
    }

    [Fact]
    public void Riga_del_negozio_riscritta_in_locale_e_aggiunta_in_sede()
    {
        // A separate shop schema holding a daticentri with negozio1's structure and one old row.
        Esegui("mysql", "create database if not exists l82negozio default charset latin1");
        Esegui("l82negozio", "create table if not exists daticentri like negozio1.daticentri; delete from daticentri; insert into daticentri(NomeCentro,numcodice) values ('L82VECCHIO',82099)");
        daticentri d = new daticentri(fx.negozi);
        d.magazzino = "L82NEGOZIO"; d.codpas = "82003"; d.nomedb = "l82negozio"; d.ip_remoto = "10.0.0.82"; d.ip = BaseDati.ip; d.azienda = "AZIENDA L"; d.aperto = "SI";
        try
        {
            // Expects the local table to hold just the new row: name, code, remote ip and
            // npuntocassa as central database. npuntocassa gets a row with the database name and
            // azienda as ragionesociale.
            d.aggiungi_riga_daticentri(BaseDati.ip, BaseDati.ip, "l82negozio");

            DataTable locale = BaseDati.Leggi("l82negozio", "select * from daticentri");
            Assert.Single(locale.Rows);
            Assert.Equal("L82NEGOZIO|82003|10.0.0.82|npuntocassa", string.Join("|", locale.Rows[0]["NomeCentro"], locale.Rows[0]["numcodice"], locale.Rows[0]["ip"], locale.Rows[0]["nomeDbCentrale"]));
            Assert.Equal("l82negozio|AZIENDA L", C_Db.Sede("select concat(Nomedb,'|',ragionesociale) from daticentri where numcodice=82003"));
        }
        finally
        {
            // Removes the central row and the whole extra database, even when an assertion fails.
            Esegui("npuntocassa", "delete from daticentri where numcodice=82003");
            Esegui("mysql", "drop database l82negozio");
        }
    }

    [Fact]
    public void Inizializzazione_del_negozio_letta_dalla_data_di_acquisizione()
    {
        // One shop has data_acquisizione and the other null. The method is expected to return true
        // only for the first.
        Esegui("npuntocassa", "insert into daticentri(NomeCentro,numcodice,data_acquisizione) values ('L82INIZ',82004,'2031-02-01'),('L82NUOVO',82005,null)");
        try
        {
            Assert.True(new daticentri(fx.negozi).leggi_datacentri_inizializzazione(BaseDati.ip, "82004"));
            Assert.False(new daticentri(fx.negozi).leggi_datacentri_inizializzazione(BaseDati.ip, "82005"));
        }
        finally
        {
            Esegui("npuntocassa", "delete from daticentri where numcodice in (82004,82005)");
        }
    }

    [Fact]
    public void Configurazione_whatsapp_salvata_in_sede_e_nel_negozio()
    {
        try
        {
            // Token, id and number are stored joined by semicolons in config_whatsapp, and the
            // webhook URL in its own column. Both are expected in npuntocassa, and the joined
            // value also in negozio2.
            fx.negozio2.salva_configDaticentri_whatsapp(BaseDati.ip, true, false, "TOKL82", "82006", "3330082006", "http://127.0.0.1/l82", true);

            Assert.Equal("TOKL82;82006;3330082006|http://127.0.0.1/l82", C_Db.Sede("select concat(config_whatsapp,'|',whatsapp_webhook_url) from daticentri where NomeCentro='NEGOZIO2'"));
            Assert.Equal("TOKL82;82006;3330082006", C_Db.N2("select config_whatsapp from daticentri where NomeCentro='NEGOZIO2'"));
            // Exactly one row of the central `sql` table is expected to hold the token.
            Assert.Equal(1L, C_Db.Conta("npuntocassa", "`sql` where `sql` like '%TOKL82%'"));
        }
        finally
        {
            // Clears both columns in every schema and deletes the `sql` row, so the values do not
            // reach other tests.
            foreach (string s in BaseDati.schemi)
                Esegui(s, "update daticentri set config_whatsapp='',whatsapp_webhook_url='' where NomeCentro='NEGOZIO2'");
            Esegui("npuntocassa", "delete from `sql` where `sql` like '%TOKL82%'");
        }
    }

    [Fact]
    public void Codici_di_pagamento_della_fattura_elettronica()
    {
        Esegui("npuntocassa", "insert into tabella_pagam_codicifattelettronica(codice,descrizione) values ('LP82','BONIFICO L82')");

        DataTable dt = new configurazioni(BaseDati.ip, fx.negozi, fx.negozi).carica_codiciPag_fattElettronica();

        // The new code LP82 must appear among the loaded codes with its description.
        Assert.Equal("BONIFICO L82", dt.Select("codice='LP82'")[0]["descrizione"]);
    }

    [Fact]
    public void Pratica_di_assistenza_elencata_con_il_preventivo_sommato()
    {
        Esegui("negozio1", "insert into operatori(IDdip,nome,cognome) values (82007,'LUCA','ASSISTENTE')");
        // Two rows share case number L82007, with preventivo 10 and 15.
        Esegui("negozio1", "insert into mag_assistenza(id,num_pratica,id_operatore,nome,cognome,preventivo,stato,data_inizio,data_modifica) values (82007,'L82007',82007,'MARIO','ROSSI',10,'APERTA','2031-05-02','2031-05-03'),(82008,'L82007',82007,'MARIO','ROSSI',15,'APERTA','2031-05-02','2031-05-03')");

        DataTable dt = new assistenza(BaseDati.ip, fx.negozi, fx.negozi).getElencoAssistenze("NEGOZIO1", "negozio1", "", "", "", "L82007", "", "", true, "", "", "");

        Assert.Single(dt.Rows);
        // One row per case, with totprev 10 + 15 = 25. cliente joins the customer's name and
        // surname, and operatore joins the name and surname from operatori found through
        // id_operatore.
        Assert.Equal("MARIO ROSSI|LUCA ASSISTENTE|NEGOZIO1|25", string.Join("|", dt.Rows[0]["cliente"], dt.Rows[0]["operatore"], dt.Rows[0]["pdv"], dt.Rows[0]["totprev"]));
        Assert.Equal(new DateTime(2031, 5, 2), dt.Rows[0]["data_inizio"]);
    }

    [Fact]
    public void Pratiche_di_assistenza_del_negozio_per_imei_uscito()
    {
        Esegui("negozio2", "insert into operatori(IDdip,nome,cognome) values (82011,'LIA','TECNICA')");
        // Two cases share one operator, and only the first has an imei_uscito.
        Esegui("negozio2", "insert into mag_assistenza(id,num_pratica,id_operatore,cliente,imei_uscito,data_inizio,data_modifica) values (82011,'L82011',82011,'BIANCHI SRL','358820110000001','2031-05-04','2031-05-04'),(82012,'L82012',82011,'BIANCHI SRL','','2031-05-04','2031-05-04')");

        DataTable dt = new assistenza(BaseDati.ip, fx.negozi, fx.negozi).getElencoAssistenzepdv("NEGOZIO2", "negozio2", "", "", "", "", "", false, "", "358820110000001");

        Assert.Single(dt.Rows);
        // Filtering on that IMEI keeps case 82011 only, tagged with its database name and selez
        // True.
        Assert.Equal("82011|BIANCHI SRL|LIA TECNICA|negozio2|True", string.Join("|", dt.Rows[0]["id"], dt.Rows[0]["cliente"], dt.Rows[0]["operatore"], dt.Rows[0]["nomedb"], dt.Rows[0]["selez"]));
    }

    [Fact]
    public void Ricambi_del_preventivo_di_una_pratica()
    {
        Esegui("negozio1", "insert into articolo(codice,descrizione) values ('L-RIC1','DISPLAY L82')");
        // Two preventivo rows for case 82013, of which only L-RIC1 exists in articolo.
        Esegui("negozio1", "insert into mag_assisteza_dettaglipreventivo(id_assistenza,codice,descrizione,prezzo) values (82013,'L-RIC1','DISPLAY L82',79.9),(82013,'L-NONCE','SENZA ARTICOLO',5)");

        DataTable dt = new assistenza(BaseDati.ip, fx.negozi, fx.negozi).getElenco_artRiparazione("82013", "negozio1");

        // The row without an articolo match is expected to be left out.
        Assert.Single(dt.Rows);
        Assert.Equal("L-RIC1|DISPLAY L82", dt.Rows[0]["codice"] + "|" + dt.Rows[0]["descrizione"]);
        Assert.Equal(79.9, Convert.ToDouble(dt.Rows[0]["prezzo"]));
    }

    [Fact]
    public void Risultati_della_gara_dipendenti_con_il_contatto_della_vendita()
    {
        Esegui("npuntocassa", "insert into x_talsatec_compensigara(giorno,dipendente,punti,compenso,idvendita,idcentro) values ('2031-06-05','L ROSSI',4,12.5,82008,1)");
        Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,idcontatto,idcentro_contatto) values (82008,1,'CO','82008','2031-06-05',82008,1)");
        Esegui("npuntocassa", "insert into contatti(id,idcentro,nome,cognome) values (82008,1,'ANNA','VERDI')");

        try
        {
            // Month and year are passed as strings: June 2031.
            DataTable dt = new x_talsatec(BaseDati.ip).dammi_risultati("6", "2031");

            Assert.Single(dt.Rows);
            // The compenso is formatted with the invariant culture because it-IT would print
            // 12,50. nome and cognome come from the contact linked to sale 82008.
            Assert.Equal("L ROSSI|12.50|ANNA VERDI", string.Join("|", dt.Rows[0]["dipendente"], Convert.ToDecimal(dt.Rows[0]["compenso"]).ToString(System.Globalization.CultureInfo.InvariantCulture), dt.Rows[0]["nome"] + " " + dt.Rows[0]["cognome"]));
        }
        finally
        {
            // the sale would show in the other tests' lists of sales from a day on
            Esegui("npuntocassa", "delete from carscar where id=82008 and idcentro=1");
        }
    }

    [Fact]
    public void Servizi_attivi_dei_target_nel_giorno()
    {
        // 82009 runs through July 2031 and 82010 ended in June.
        Esegui("npuntocassa", "insert into premi(id,titolo,target,data_dal,data_al) values (82009,'TARGET L82',1,'2031-07-01','2031-07-31'),(82010,'SCADUTO L82',1,'2031-06-01','2031-06-30')");
        Esegui("npuntocassa", "insert into contributo_premio(id,id_premio,titolo,gruppo) values (82009,82009,'SIM L82','PISTA L'),(82010,82010,'SIM VECCHIA L82','PISTA L')");

        DataTable dt = new x_talsatec(BaseDati.ip).dammi_servizi_attivi("15/07/2031");

        // servizio joins the contribution title, its gruppo and the target title with " - ". On
        // 15/07/2031 only the July target is active.
        Assert.Equal("SIM L82 - PISTA L - TARGET L82", dt.Select("id=82009")[0]["servizio"]);
        Assert.Empty(dt.Select("id=82010"));
    }
}
