/*
 * Tests for stock, article and class jobs across the central schema npuntocassa and the shop
 * schemas negozio1 and negozio2, listed in BaseDati.schemi. Each test writes its rows with Scrivi,
 * calls one method of magazzino, articolo, imei, cls_gruppo_sottogruppo_marche, dettagli_campi or
 * articoli_contributi, and reads the outcome back with Leggi or BaseDati.Leggi. The constructor
 * switches the current culture to it-IT and Dispose restores it. Inputs such as "123,45" and
 * "31/10/2026" are written in Italian format. Codes in the P86xxx range and ids around 86000 keep
 * each test's rows apart.
 */
using System;
using System.Data;
using System.Linq;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;

/// <summary>Area A jobs without a test yet: stock counters, reclassing of articles, class master data.</summary>
[Collection("db")]
public class P_ArticoliMagazzinoTests : IDisposable
{
    readonly BaseDati fx;
    /// <summary>
    /// The culture is captured before the constructor replaces it, so Dispose can put it back.
    /// </summary>
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    /// <summary>
    /// Under it-IT, "123,45" reads as 123.45 and "31/10/2026" reads day first.
    /// </summary>
    public P_ArticoliMagazzinoTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    internal static void Scrivi(string schema, string sql, params object[] valori)
    {
        using (MySqlConnection conn = new Connessione().connect_shop(BaseDati.ip, schema))
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i < valori.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valori[i]);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// ExecuteScalar returns the first column of the first row, or null when no row matches.
    /// </summary>
    internal static object Leggi(string schema, string sql, params object[] valori)
    {
        using (MySqlConnection conn = new Connessione().connect_shop(BaseDati.ip, schema))
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i < valori.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valori[i]);
            return cmd.ExecuteScalar();
        }
    }

    static void NuovoCodice(string codice, string iva, string marca)
    {
        foreach (string s in BaseDati.schemi)
            Scrivi(s, "insert into articolo(codice,descrizione,iva,marca) values (@p0,'ART P',@p1,@p2);insert into magazzino(codice) values (@p0)", codice, iva, marca);
    }

    [Fact]
    public void P_Merce_in_arrivo_incrementata_in_centrale_e_nel_negozio()
    {
        NuovoCodice("P86001", "22", "");
        magazzino m = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1);

        // The assertions show the arrivo of 3 lands in npuntocassa and negozio1, while negozio2
        // keeps 0.
        Assert.True(m.incrementaArt_InArrivo("P86001", "3", "1"));

        Assert.Equal(3, Convert.ToInt32(Leggi("npuntocassa", "select arrivo from magazzino where codice=@p0", "P86001")));
        Assert.Equal(3, Convert.ToInt32(Leggi("negozio1", "select arrivo from magazzino where codice=@p0", "P86001")));
        Assert.Equal(0, Convert.ToInt32(Leggi("negozio2", "select arrivo from magazzino where codice=@p0", "P86001")));
    }

    [Fact]
    public void P_Costo_medio_dei_carichi_per_magazzino()
    {
        foreach (string s in BaseDati.schemi)
            Scrivi(s, "insert ignore into tipo_movimenti(codice,carico,scarico) values ('P_CA','+','='),('P_SC','=','+')");
        Scrivi("npuntocassa", "insert into vendite_elaborazione_dettagli(id,idcentro,magazzino,documento,codice,qta,costo,sconto) values " +
            "(86001,1,'NEGOZIO1','P_CA','P86002',2,10,0),(86002,1,'NEGOZIO1','P_CA','P86002',1,16,1),(86003,1,'NEGOZIO1','P_SC','P86002',5,99,0)");
        DataTable articoli = new DataTable();
        articoli.Columns.Add("codice");
        articoli.Rows.Add("P86002");

        DataTable dt = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1).dammi_costomedio_articoli("NEGOZIO1", articoli);

        Assert.Single(dt.Rows);
        // Worked example: only the P_CA lines count, and the discount is taken off the cost, (2×10
        // + 1×(16−1)) / 3 = 35/3 ≈ 11.6667. Counting the P_SC line of 5 at 99 would change the
        // result.
        Assert.Equal(11.6667m, Math.Round(Convert.ToDecimal(dt.Rows[0]["costo_medio"]), 4));
    }

    [Fact]
    public void P_Data_dell_ultimo_ricalcolo_di_magazzino()
    {
        Scrivi("npuntocassa", "insert into log_ricalcolomag(data_ricalcolo) values (@p0)", new DateTime(2026, 11, 3, 10, 0, 0));

        DateTime data = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1).ultimo_ricalcolo_magazzino();

        // The check uses ≥ rather than equality, so any later row already in log_ricalcolomag also
        // passes.
        Assert.True(data >= new DateTime(2026, 11, 3, 10, 0, 0));
    }

    [Fact]
    public void P_Iva_di_vendita_cambiata_su_tutti_gli_articoli()
    {
        // The VAT value 86 is unusual, so only this test's article matches the rate being changed.
        NuovoCodice("P86003", "86", "");

        new articolo(BaseDati.ip, fx.negozi, fx.negozi).updateIvaArt("86", "87", "v");

        foreach (string s in BaseDati.schemi)
            Assert.Equal("87", Leggi(s, "select iva from articolo where codice=@p0", "P86003").ToString());
    }

    [Fact]
    public void P_Marca_rinominata_su_tutti_gli_articoli()
    {
        // The brand name holds a single quote, and the rename must still match it. 1 is the count
        // the call is expected to return.
        NuovoCodice("P86004", "22", "PMARCA'1");

        Assert.Equal(1, new articolo(BaseDati.ip, fx.negozi, fx.negozi).updateMarcaArt("PMARCA'1", "PMARCA2"));

        foreach (string s in BaseDati.schemi)
            Assert.Equal("PMARCA2", Leggi(s, "select marca from articolo where codice=@p0", "P86004").ToString());
    }

    [Fact]
    public void P_Gruppo_rinominato_in_centrale_e_nei_negozi()
    {
        foreach (string s in BaseDati.schemi)
            Scrivi(s, "insert into famiglia(id,famiglia) values (86001,'PGRUPPO')");

        Assert.Equal(1, new cls_gruppo_sottogruppo_marche(BaseDati.ip, fx.negozi, fx.negozi).updateGruppo("PGRUPPO2", "86001", true));

        // With true as the third argument, the central row's homepage reads 1 afterwards.
        Assert.Equal(1, Convert.ToInt32(Leggi("npuntocassa", "select homepage from famiglia where id=86001")));
        foreach (string s in BaseDati.schemi)
            Assert.Equal("PGRUPPO2", Leggi(s, "select famiglia from famiglia where id=86001").ToString());
    }

    [Fact]
    public void P_Sottogruppo_eliminato_e_tolto_dagli_articoli()
    {
        NuovoCodice("P86005", "22", "");
        foreach (string s in BaseDati.schemi)
            Scrivi(s, "insert into categorie(id,categoria,id_famiglia) values (86002,'PSOTTO',1);update articolo set categoria='PSOTTO',idsottogruppo=86002 where codice=@p0", "P86005");

        // Deleting the subgroup also clears categoria on the articles that used it, in every
        // schema.
        Assert.True(new cls_gruppo_sottogruppo_marche(BaseDati.ip, fx.negozi, fx.negozi).deleteSottoGruppo("86002") > 0);

        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal(0L, Convert.ToInt64(Leggi(s, "select count(*) from categorie where id=86002")));
            Assert.Equal("", Leggi(s, "select categoria from articolo where codice=@p0", "P86005").ToString());
        }
    }

    [Fact]
    public void P_Imei_di_un_articolo_con_il_documento_di_carico()
    {
        Scrivi("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,magazzino) values (86001,1,'BF','P1','NEGOZIO1');" +
            "insert into imei_caricati(codice,imei,stato,id_doc_carico,idcentro_carico) values (@p0,'350000000086001',1,86001,1)", "P86006");

        DataTable dt = new imei(fx.negozi, fx.negozi, BaseDati.ip).dammi_tuttiimei_articolo("NEGOZIO1", "P86006");

        Assert.Single(dt.Rows);
        Assert.Equal("350000000086001", dt.Rows[0]["imei"].ToString());
        Assert.Equal("NEGOZIO1", dt.Rows[0]["magazzino"].ToString());
        Assert.Equal("P1", dt.Rows[0]["numerodoc"].ToString());

        // a serial loaded by NEGOZIO2 whose document id is also a document of NEGOZIO1
        Scrivi("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,magazzino) values (86002,1,'BF','P2','NEGOZIO1'),(86002,2,'BF','N2','NEGOZIO2');" +
            "insert into imei_caricati(codice,imei,stato,id_doc_carico,idcentro_carico) values (@p0,'350000000086002',1,86002,2)", "P86006");
        // Two carscar rows share id 86002 but differ in idcentro. The serial's idcentro_carico 2
        // must resolve to the NEGOZIO2 document, number N2, which is reported under the warehouse
        // label GESTIONALE.
        DataRow[] altro = new imei(fx.negozi, fx.negozi, BaseDati.ip).dammi_tuttiimei_articolo("NEGOZIO1", "P86006").Select("imei='350000000086002'");
        Assert.Single(altro);
        Assert.Equal("GESTIONALE|N2", altro[0]["magazzino"] + "|" + altro[0]["numerodoc"]);
    }

    [Fact]
    public void P_Campi_di_riga_scritti_nella_transazione_del_documento()
    {
        using (MySqlConnection conn = new Connessione().connect_shop(BaseDati.ip, "negozio1"))
        {
            // Both overloads, the list one and the single-instance one, write through the same
            // transaction. The rows are read on a separate connection only after Commit.
            MySqlTransaction tx = conn.BeginTransaction();
            new dettagli_campi().inserisciCampiDett(new System.Collections.Generic.List<dettagli_campi> {
                new dettagli_campi { idDocumento = 86002, IDRIGA = 1, cod_articolo = "P86007", cod_campo = "PCOLORE", valore_campo = "NERO", id_centro = 1 },
                new dettagli_campi { idDocumento = 86002, IDRIGA = 2, cod_articolo = "P86007", cod_campo = "PCOLORE", valore_campo = "BIANCO", id_centro = 1 } }, tx);
            new dettagli_campi { idDocumento = 86002, IDRIGA = 3, cod_articolo = "P86007", cod_campo = "PCOLORE", valore_campo = "ROSSO", id_centro = 1 }.inserisciCampiDett(tx);
            tx.Commit();
        }

        DataTable dt = BaseDati.Leggi("negozio1", "select id_riga,valore_campo from dettagli_carscar_campi where codiceordine=86002 and idcentro=1 order by id_riga");
        Assert.Equal(3, dt.Rows.Count);
        Assert.Equal("NERO", dt.Rows[0]["valore_campo"].ToString());
        Assert.Equal("BIANCO", dt.Rows[1]["valore_campo"].ToString());
        Assert.Equal("ROSSO", dt.Rows[2]["valore_campo"].ToString());
    }

    [Fact]
    public void P_Codici_compatibili_solo_di_tipo_1()
    {
        Scrivi("npuntocassa", "insert into codici_compatibili(codice,codice_compatibile,tipo) values ('P86008','P86009',1),('P86008','P86010',0)");

        // With true, only tipo 1 pairs are returned: P86009 is listed and the tipo 0 pair P86010
        // is not.
        DataTable dt = new articolo(BaseDati.ip, fx.negozi, fx.negozi).dammi_codici_articoli_compatibili(true);

        Assert.Contains(dt.Rows.Cast<DataRow>(), r => r["codice_compatibile"].ToString() == "P86009");
        Assert.DoesNotContain(dt.Rows.Cast<DataRow>(), r => r["codice_compatibile"].ToString() == "P86010");
    }

    [Fact]
    public void P_Costo_ultimo_cambiato_con_valore_di_esistenza()
    {
        NuovoCodice("P86011", "22", "");
        foreach (string s in BaseDati.schemi)
            Scrivi(s, "update magazzino set disponibilita=4 where codice=@p0", "P86011");
        articolo a = new articolo(BaseDati.ip, fx.negozi, fx.negozi);
        // Worked example: disponibilita 4 × costo_ultimo 7.5 = valesistenza 30, expected in every
        // schema.
        a.codice = "P86011"; a.costo_ultimo = 7.5;

        Assert.True(a.modificaCostoUltimoArticolo());

        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal(7.5m, Convert.ToDecimal(Leggi(s, "select costoultimo from articolo where codice=@p0", "P86011")));
            Assert.Equal(30m, Convert.ToDecimal(Leggi(s, "select valesistenza from magazzino where codice=@p0", "P86011")));
        }
    }

    [Fact]
    public void P_Articoli_di_servizio_di_un_salvadanaio_nascosti()
    {
        foreach (string s in BaseDati.schemi)
            Scrivi(s, "insert into articolo(codice,descrizione,artservizio,salvadanaio,visibile) values ('P86012','SERVIZIO P','1','86001','1'),('P86013','ALTRO P','1','86002','1')");

        // Only articles tied to savings pot 86001 are hidden, and the call returns 1. The article
        // on pot 86002 stays visible.
        Assert.Equal(1, new articolo(BaseDati.ip, fx.negozi, fx.negozi).update_visibil_art_salvad("0", "86001"));

        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal("0", Leggi(s, "select visibile from articolo where codice='P86012'").ToString());
            Assert.Equal("1", Leggi(s, "select visibile from articolo where codice='P86013'").ToString());
        }
    }

    [Fact]
    public void P_Costo_iniziale_di_un_imei_rivalutato_aggiornato()
    {
        foreach (string s in BaseDati.schemi)
            Scrivi(s, "insert into imei_rivalutati(codice,imei,costo_iniziale) values ('P86014','350000000086014',100),('P86014','350000000086015',100)");
        System.Collections.ArrayList script = new System.Collections.ArrayList();

        // Under it-IT, "123,45" becomes 123.45. Only the named imei changes, and its sibling keeps
        // 100.
        new imei(fx.negozi, fx.negozi, BaseDati.ip).aggiorna_costo_imei_rivalutato("P86014", "350000000086014", "123,45", ref script);

        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal(123.45m, Convert.ToDecimal(Leggi(s, "select costo_iniziale from imei_rivalutati where imei='350000000086014'")));
            Assert.Equal(100m, Convert.ToDecimal(Leggi(s, "select costo_iniziale from imei_rivalutati where imei='350000000086015'")));
        }
    }

    [Fact]
    public void P_Salvadanai_di_un_contributo_nel_periodo()
    {
        Scrivi("npuntocassa", "insert into tabella_salvadanai(id,titolo,visibile_inPromo,visibilevendita,dal,al) values " +
            "(86001,'P NOV',1,1,'2026-11-01','2026-11-30'),(86002,'P GEN',1,1,'2027-01-01','2027-01-31');" +
            "insert into contributo_salvadanai(idcontributo,idsalvadanaio) values (86001,86001),(86001,86002)");
        articoli_contributi ac = new articoli_contributi(BaseDati.ip, "", fx.negozi, fx.negozi);
        ac.id_contributo = 86001;

        // The period of 10–20 Nov 2026 overlaps P NOV (1–30 Nov) but not P GEN (Jan 2027), so only
        // one row comes back.
        DataTable dt = ac.getSalvadanaiContributo("2026-11-10", "2026-11-20", true);

        Assert.Single(dt.Rows);
        Assert.Equal("P NOV", dt.Rows[0]["titolo"].ToString());
    }

    [Fact]
    public void P_Costo_ultimo_di_un_articolo_alla_data()
    {
        Scrivi("negozio1", "insert ignore into tipo_movimenti(codice,carico,scarico) values ('P_CA','+','=');" +
            "insert into carscar(id,idcentro,documento,datadoc,data_movimento) values (86011,1,'P_CA','2026-10-01','2026-10-01 09:00'),(86012,1,'P_CA','2026-11-15','2026-11-15 09:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo,scontov_ordine) values (86011,1,@p0,1,10,1),(86012,1,@p0,1,12,0)", "P86015");

        // Worked example: at 31/10/2026 only the 1 Oct load counts, because the 15 Nov load comes
        // later. Its cost of 10 minus scontov_ordine 1 gives 9.
        decimal costo = new articolo(BaseDati.ip, fx.negozi, fx.negozi).dammi_costoultimo_articolo_alladata(fx.negozio1, "P86015", "31/10/2026");

        Assert.Equal(9m, costo);
    }

    [Fact]
    public void P_Fornitori_di_un_articolo_con_l_ultimo_acquisto()
    {
        Scrivi("negozio2", "insert ignore into tipo_movimenti(codice,carico,scarico,valcarico,tipo) values ('P_BF','+','=','+','C');" +
            "insert into anagrafica(tipo,ragionesociale,pi) values ('fornitore','P FORNITORE','86000000001');" +
            "insert into carscar(id,idcentro,documento,numerodoc,pi,datadoc,data_movimento) values (86021,2,'P_BF','P1','86000000001','2026-10-01','2026-10-01 09:00'),(86022,2,'P_BF','P2','86000000001','2026-11-02','2026-11-02 09:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo,scontov_ordine) values (86021,2,@p0,3,10,0),(86022,2,@p0,2,11,1)", "P86016");

        // Both loads come from the same supplier, so one row is returned with the latest document,
        // P2 of 2 Nov. Its cost is 11 − 1 = 10.
        DataTable dt = new articolo(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio2).dammi_fornitori_articolo("P86016");

        Assert.Single(dt.Rows);
        Assert.Equal("P FORNITORE", dt.Rows[0]["ragionesociale"].ToString());
        Assert.Equal("P2", dt.Rows[0]["numerodoc"].ToString());
        Assert.Equal(10m, Convert.ToDecimal(dt.Rows[0]["costo"]));
    }
}
