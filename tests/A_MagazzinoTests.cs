/*
 * Integration tests that run the stock library against the test databases. Each test writes rows
 * straight into the npuntocassa schema and the negozio1/negozio2 shop schemas through BaseDati,
 * calls one method of magazzino, articolo or dk, then reads the tables or the returned DataTable
 * back and checks counters, values and dates. The helpers Articolo, Movimento and TipiMovimento
 * prepare an article with its magazzino row and the two movement types A_CA and A_SC; Movimento
 * can only be used after TipiMovimento has seeded them. Every test runs under it-IT, set in the
 * constructor and restored in Dispose, and the db collection keeps these tests from running in
 * parallel with the rest of that collection.
 */
using System;
using System.Collections;
using System.Data;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using Xunit;

/// <summary>Stock counters of a shop (class magazzino, and the stock reads of articolo).</summary>
[Collection("db")]
public class A_MagazzinoTests : IDisposable
{
    readonly BaseDati fx;
    /// <summary>
    /// The field initializer runs before the constructor body switches to it-IT, so this holds the
    /// culture in force before the test, and Dispose puts it back after every test.
    /// </summary>
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    // the shops run the library under the Italian culture (dates dd/MM/yyyy, decimal comma)
    public A_MagazzinoTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    static void Articolo(string schema, string codice, decimal costo)
    {
        // The cost is formatted with the invariant culture because the tests run under it-IT,
        // whose decimal comma would split the value into two SQL values; prezzo is fixed at 20,
        // and the magazzino row gets only codice.
        BaseDati.Esegui(schema, "insert into articolo(codice,descrizione,costoultimo,prezzo) values ('" + codice + "','ART " + codice + "'," + costo.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",20);insert into magazzino(codice) values ('" + codice + "')");
    }

    static DataRow Movimento(string codice)
    {
        // Rows[0] throws when the code is absent, so TipiMovimento must have run first; the row is
        // always read from npuntocassa, whatever shop the movement is for.
        return BaseDati.Leggi("npuntocassa", "select * from tipo_movimenti where codice='" + codice + "'").Rows[0];
    }

    static void TipiMovimento()
    {
        // Only npuntocassa is checked: if A_CA exists there, seeding is skipped for every schema,
        // so the schemas are assumed to have been seeded together.
        if (Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from tipo_movimenti where codice='A_CA'")) > 0) return;
        // In the flag columns A_CA raises carico, esistenza, dispo and valcarico, while A_SC
        // raises scarico and valscarico and lowers esistenza and dispo; every other flag holds
        // '='.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into tipo_movimenti(codice,carico,scarico,impegno_cliente,esistenza,dispo,arrivo,valarrivo,valcarico,valscarico,valimpegno_cliente,schermata,tipo) values " +
                "('A_CA','+','=','=','+','+','=','=','+','=','=','C','C'),('A_SC','=','+','=','-','-','=','=','=','+','=','P','S')");
    }

    [Fact]
    public void Movimento_applicato_e_ripristinato_sui_contatori()
    {
        TipiMovimento();
        Articolo("negozio1", "A-MOV1", 4);
        // The same shop table is passed twice, and negozio1 is the shop whose magazzino is read
        // back below.
        magazzino mag = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1);
        // aggiorna_magazzino and ripristina_magazzino append to this list by ref; it is shared by
        // both blocks, and after the first block it holds four entries.
        ArrayList script = new ArrayList();
        using (MySqlConnection cs = new Connessione().connect_shop(fx.negozio1.ip, fx.negozio1.nomedb))
        using (MySqlConnection cm = new Connessione().connect_master(BaseDati.ip))
        {
            // One transaction on the shop connection and one on the master connection; both go to
            // every call and are committed before the connections are disposed, so the counters
            // are read only after both commits.
            MySqlTransaction ts = cs.BeginTransaction(), tm = cm.BeginTransaction();
            // A load of 5 at 10 gives totcaricati 5 and valcarico 5 × 10 = 50.
            mag.aggiorna_magazzino(Movimento("A_CA"), "A-MOV1", 5, 10, ts, tm, false, ref script);
            // An unload of 2 at 25 gives totscaricati 2, valscarico 2 × 25 = 50 and disponibilita
            // 5 − 2 = 3.
            mag.aggiorna_magazzino(Movimento("A_SC"), "A-MOV1", 2, 25, ts, tm, false, ref script);
            ts.Commit(); tm.Commit();
        }
        DataTable m = BaseDati.Leggi("negozio1", "select * from magazzino where codice='A-MOV1'");
        Assert.Equal(5, Convert.ToInt32(m.Rows[0]["totcaricati"]));
        Assert.Equal(2, Convert.ToInt32(m.Rows[0]["totscaricati"]));
        Assert.Equal(3, Convert.ToInt32(m.Rows[0]["disponibilita"]));
        Assert.Equal(50m, Convert.ToDecimal(m.Rows[0]["valcarico"]));
        Assert.Equal(50m, Convert.ToDecimal(m.Rows[0]["valscarico"]));
        // valesistenza uses the article's costoultimo, not the movement prices: 3 left × 4 = 12.
        Assert.Equal(12m, Convert.ToDecimal(m.Rows[0]["valesistenza"]));
        // every statement is handed back for the shop's remote server
        Assert.Equal(4, script.Count);
        // Each entry is a script_sql whose magazzino field holds the shop's ip_remoto.
        Assert.Equal(fx.negozio1.ip_remoto, ((script_sql)script[0]).magazzino);

        using (MySqlConnection cs = new Connessione().connect_shop(fx.negozio1.ip, fx.negozio1.nomedb))
        using (MySqlConnection cm = new Connessione().connect_master(BaseDati.ip))
        {
            MySqlTransaction ts = cs.BeginTransaction(), tm = cm.BeginTransaction();
            // Undoing the unload with the same quantity and price reverses only its effect:
            // totscaricati goes from 2 to 0 and disponibilita from 3 to 5, while the load stays
            // counted.
            mag.ripristina_magazzino(Movimento("A_SC"), "A-MOV1", 2, 25, ts, tm, ref script);
            ts.Commit(); tm.Commit();
        }
        m = BaseDati.Leggi("negozio1", "select * from magazzino where codice='A-MOV1'");
        Assert.Equal(0, Convert.ToInt32(m.Rows[0]["totscaricati"]));
        Assert.Equal(5, Convert.ToInt32(m.Rows[0]["disponibilita"]));
    }

    [Fact]
    public void Ricalcolo_contatori_di_un_articolo_dai_movimenti()
    {
        TipiMovimento();
        Articolo("negozio1", "A-RIC1", 3);
        // Each movement lives in npuntocassa's vendite_elaborazione_dettagli and also as a carscar
        // header in negozio1 with the same id and idcentro.
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(id,idcentro,magazzino,documento,numerodoc,datadoc,data_movimento,codice,qta,prezzo,sconto,costo) values " +
            "(7001,1,'NEGOZIO1','A_CA','1','2026-01-10','2026-01-10 10:00:00','A-RIC1',4,0,0,3)," +
            "(7002,1,'NEGOZIO1','A_SC','2','2026-01-11','2026-01-11 10:00:00','A-RIC1',2,10,0,0)");
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (7001,1,'A_CA','1','2026-01-10','2026-01-10 10:00:00'),(7002,1,'A_SC','2','2026-01-11','2026-01-11 10:00:00')");

        magazzino mag = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1);
        // Rebuilds the counters of one article in negozio1 from its movements rather than adding
        // to them, as the second run shows when totcaricati falls from 4 to 1.
        mag.ricalcolo_magazzino_articolo("A-RIC1", fx.negozio1, null);

        DataTable m = BaseDati.Leggi("negozio1", "select * from magazzino where codice='A-RIC1'");
        Assert.Equal(4, Convert.ToInt32(m.Rows[0]["totcaricati"]));
        Assert.Equal(2, Convert.ToInt32(m.Rows[0]["totscaricati"]));
        Assert.Equal(2, Convert.ToInt32(m.Rows[0]["disponibilita"]));
        // valcarico is 4 × costo 3 = 12, valscarico 2 × prezzo 10 = 20, and valesistenza the 2
        // left × costoultimo 3 = 6.
        Assert.Equal(12m, Convert.ToDecimal(m.Rows[0]["valcarico"]));
        Assert.Equal(20m, Convert.ToDecimal(m.Rows[0]["valscarico"]));
        Assert.Equal(6m, Convert.ToDecimal(m.Rows[0]["valesistenza"]));

        // an inventory becomes the new starting point: only later movements are added to it
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (7003,1,'INV','1','2026-01-12','2026-01-12 10:00:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo) values (7003,1,'A-RIC1',10,3)");
        // A load of 1 dated after the inventory header; the earlier load and unload fall before it
        // and drop out of the counters.
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(id,idcentro,magazzino,documento,numerodoc,datadoc,data_movimento,codice,qta,prezzo,sconto,costo) values " +
            "(7004,1,'NEGOZIO1','A_CA','3','2026-01-13','2026-01-13 10:00:00','A-RIC1',1,0,0,3)");
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (7004,1,'A_CA','3','2026-01-13','2026-01-13 10:00:00')");
        mag.ricalcolo_magazzino_articolo("A-RIC1", fx.negozio1, null);
        m = BaseDati.Leggi("negozio1", "select * from magazzino where codice='A-RIC1'");
        Assert.Equal(1, Convert.ToInt32(m.Rows[0]["totcaricati"]));
        Assert.Equal(0, Convert.ToInt32(m.Rows[0]["totscaricati"]));
        // disponibilita is 10 counted + 1 loaded = 11, and valesistenza 11 × 3 = 33.
        Assert.Equal(11, Convert.ToInt32(m.Rows[0]["disponibilita"]));
        Assert.Equal(33m, Convert.ToDecimal(m.Rows[0]["valesistenza"]));
    }

    [Fact]
    public void Giacenza_di_un_articolo_nel_negozio_dall_ultimo_inventario()
    {
        // The article is created in every schema with cost 2, but only negozio2 gets counters and
        // an inventory.
        foreach (string s in BaseDati.schemi) Articolo(s, "A-GIA1", 2);
        BaseDati.Esegui("negozio2", "update magazzino set totcaricati=9,totscaricati=4,disponibilita=5,arrivo=2,scorta_min=1 where codice='A-GIA1';" +
            "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (7101,2,'INV','1','2026-02-01','2026-02-01 08:00:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo) values (7101,2,'A-GIA1',6,2)");

        articolo a = new articolo(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio2);
        // Loads the article for the shop given to the constructor, negozio2, together with its
        // stock fields.
        a.getArticolo("A-GIA1");

        Assert.True(a.esiste);
        Assert.Equal(new DateTime(2026, 2, 1, 8, 0, 0), a.data_ultimo_inventario_estesa);
        Assert.Equal(6m, a.qta_inventario);
        // valore_inventario is the counted quantity times the detail's costo_ultimo, 6 × 2 = 12;
        // esistenza comes from disponibilita 5, in_ordine from arrivo 2 and scorta_min straight
        // from the row.
        Assert.Equal(12m, a.valore_inventario);
        Assert.Equal(5m, a.esistenza);
        Assert.Equal(2m, a.in_ordine);
        Assert.Equal(1m, a.scorta_min);
    }

    [Fact]
    public void Elenco_giacenze_filtrato_per_disponibilita()
    {
        foreach (string s in new[] { "negozio1" })
        {
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione,marca,costoultimo,visibile,target,artservizio,jit) values ('A-ELG1','VETRO','MARCA ELG',2,1,0,0,'NO'),('A-ELG2','VETRO 2','MARCA ELG',2,1,0,0,'NO')");
            BaseDati.Esegui(s, "insert into magazzino(codice,disponibilita) values ('A-ELG1',3),('A-ELG2',0)");
        }
        magazzino mag = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1);
        // Filters by the marca argument; with "1" as the sixth argument, A-ELG2, whose
        // disponibilita is 0, is left out.
        DataTable dt = mag.dammi_magazzino_articolo("negozio1", "", "MARCA ELG", "", "", "1", false, "");
        Assert.Single(dt.Rows);
        Assert.Equal("A-ELG1", dt.Rows[0]["codice"].ToString());
        // val_cu is disponibilita times costoultimo: 3 × 2 = 6.
        Assert.Equal(6m, Convert.ToDecimal(dt.Rows[0]["val_cu"]));
    }

    [Fact]
    public void Contatori_scritti_a_mano_e_scorte()
    {
        Articolo("negozio2", "A-CNT1", 3);
        articolo a = new articolo(BaseDati.ip, fx.negozi, fx.negozi);
        // The counters are passed as plain numbers, and the disponibilita 6 and valesistenza 18
        // given here are what negozio2 holds afterwards.
        a.aggiorna_contatori_magazzino("A-CNT1", 1, 10, 4, 6, 30, 12, 18, fx.negozio2, 0, 0, false);
        DataTable m = BaseDati.Leggi("negozio2", "select * from magazzino where codice='A-CNT1'");
        Assert.Equal(6, Convert.ToInt32(m.Rows[0]["disponibilita"]));
        Assert.Equal(18m, Convert.ToDecimal(m.Rows[0]["valesistenza"]));

        magazzino mag = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio2);
        // With ORDINATI the quantity 7 lands in the arrivo column of the constructor's shop.
        mag.modifica_art_magazzino("ORDINATI", "A-CNT1", 7, 0, 0);
        Assert.Equal(7, Convert.ToInt32(BaseDati.Valore("negozio2", "select arrivo from magazzino where codice='A-CNT1'")));
    }

    [Fact]
    public void Riga_di_magazzino_creata_ovunque()
    {
        magazzino mag = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1);
        // Returns 1, and the row must then exist exactly once in each schema of BaseDati.schemi,
        // not only in negozio1.
        Assert.Equal(1, mag.inserNuovoArticoloMagazzino("A-MAG1"));
        foreach (string s in BaseDati.schemi)
            Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore(s, "select count(*) from magazzino where codice='A-MAG1'")));
    }

    [Fact]
    public void Ultima_vendita_per_negozio_con_prezzo_scontato()
    {
        // CO rows for both shops; NEGOZIO2 also has an RC row at a higher price with no discount.
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(id,idcentro,magazzino,documento,codice,qta,prezzo,sconto) values " +
            "(7401,1,'NEGOZIO1','CO','A-ULV1',1,30,0),(7402,1,'NEGOZIO1','CO','A-ULV1',3,20,6),(7403,2,'NEGOZIO2','CO','A-ULV1',1,25,5),(7404,2,'NEGOZIO2','RC','A-ULV1',1,25,0)");
        DataTable dt = new articolo(BaseDati.ip, fx.negozi, fx.negozi).dammi_ultimevendite_articolo("A-ULV1");
        // One row per shop: NEGOZIO1's two CO rows yield a single row and the RC row adds none.
        Assert.Equal(2, dt.Rows.Count);
        // 18 comes from row 7402, not 7401, and fits prezzo minus sconto spread over qta: 20 − 6/3
        // = 18.
        Assert.Equal(18m, Convert.ToDecimal(dt.Select("magazzino='NEGOZIO1'")[0]["prezzo_scontato"]));
        // 25 − 5/1 = 20, taken from the CO row rather than the undiscounted RC row at 25.
        Assert.Equal(20m, Convert.ToDecimal(dt.Select("magazzino='NEGOZIO2'")[0]["prezzo_scontato"]));
    }

    [Fact]
    public void Ultimi_movimenti_di_vendita_e_di_acquisto_di_un_articolo()
    {
        TipiMovimento();
        // The headers link to anagrafica through pi, which is how RagioneSociale is expected to be
        // filled in.
        BaseDati.Esegui("negozio2", "insert into anagrafica(codice,tipo,ragionesociale,pi) values ('F1','FORNITORE','GROSSISTA SPA','01234567890'),('C1','CLIENTE','ROSSI SRL','09876543210');" +
            "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento,pi) values (7501,2,'A_CA','10','2026-03-01','2026-03-01 09:00:00','01234567890'),(7502,2,'A_SC','11','2026-03-02','2026-03-02 09:00:00','09876543210');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo,prezzo,scontov_ordine) values (7501,2,'A-MVA1',5,8,0,1),(7502,2,'A-MVA1',1,0,30,2)");
        // A_SC's schermata is changed in every schema before the sales are read.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "update tipo_movimenti set schermata='S' where codice='A_SC'");
        articolo a = new articolo(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio2);

        DataTable vendite = a.dammi_movimenti_vendita_articolo(fx.negozio2, "A-MVA1", "");
        // Sale price 30 less scontov_ordine 2 = 28.
        Assert.Equal(28m, Convert.ToDecimal(vendite.Rows[0]["prezzo"]));
        Assert.Equal("ROSSI SRL", vendite.Rows[0]["RagioneSociale"].ToString());

        DataTable acquisti = a.dammi_movimenti_acquisti_articolo(fx.negozio2, "A-MVA1", "");
        // Purchase cost 8 less scontov_ordine 1 = 7.
        Assert.Equal(7m, Convert.ToDecimal(acquisti.Rows[0]["prezzo"]));
        Assert.Equal("GROSSISTA SPA", acquisti.Rows[0]["RagioneSociale"].ToString());
    }

    [Fact]
    public void Ricalcolo_costi_ultimi_dai_carichi_di_sede()
    {
        TipiMovimento();
        // Both articles exist everywhere with costs 1 and 4; npuntocassa alone then gets 6 for
        // A-RCU2.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into articolo(codice,costoultimo,target,jit) values ('A-RCU1',1,0,'NO'),('A-RCU2',4,0,'NO')");
        BaseDati.Esegui("npuntocassa", "update articolo set costoultimo=6 where codice='A-RCU2'");
        // Two loads of A-RCU1 in negozio1 with idcentro 0, at cost 8 and, a day later, 9; A-RCU2
        // has no load.
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (7601,0,'A_CA','1','2026-01-05','2026-01-05 10:00:00'),(7602,0,'A_CA','2','2026-01-06','2026-01-06 10:00:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo) values (7601,0,'A-RCU1',1,8),(7602,0,'A-RCU1',1,9)");

        new articolo(BaseDati.ip, fx.negozi, fx.negozi).ricalcolo_costi_ultimi(fx.negozio1, false, "");

        // The later load's cost 9 wins and is written both to the shop and to npuntocassa.
        Assert.Equal(9m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select costoultimo from articolo where codice='A-RCU1'")));
        Assert.Equal(9m, Convert.ToDecimal(BaseDati.Valore("npuntocassa", "select costoultimo from articolo where codice='A-RCU1'")));
        // with no load in the shop the central cost is taken
        Assert.Equal(6m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select costoultimo from articolo where codice='A-RCU2'")));
    }

    [Fact]
    public void Righe_dk_del_periodo_dei_negozi_scelti()
    {
        // Two headers for the same article and prize, one in each of two consecutive months;
        // id_sotto_premio points at the contributo_premio row.
        BaseDati.Esegui("negozio2", "insert into contributo_premio(id,titolo,valore) values (7701,'BONUS TARIFFA',15);" +
            "insert into carscar(id,idcentro,documento,numerodoc,datadoc,Magazzino,operatore) values (7701,2,'CO','1','2026-04-10','NEGOZIO2','ANNA'),(7702,2,'CO','2','2026-05-10','NEGOZIO2','ANNA');" +
            "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,costo_ultimo,id_sotto_premio,operatore) values (7701,2,1,'A-DK1',1,4,7701,'ANNA'),(7702,2,1,'A-DK1',1,4,7701,'ANNA')");
        // The centri table has only the numcodice column, holding the idcentro 2 used by the
        // headers.
        DataTable centri = new DataTable();
        centri.Columns.Add("numcodice");
        centri.Rows.Add("2");
        DataTable dt = new dk(BaseDati.ip, fx.negozi).getDK("2026-04-01", "2026-04-30", centri);
        // Only the header inside the requested range is expected back.
        Assert.Single(dt.Rows);
        Assert.Equal("BONUS TARIFFA", dt.Rows[0]["premio"].ToString());
        // dkavere matches the detail's costo_ultimo 4 and dkdare the prize valore 15; both columns
        // come back as double.
        Assert.Equal(4.0, (double)dt.Rows[0]["dkavere"]);
        Assert.Equal(15.0, (double)dt.Rows[0]["dkdare"]);
        // datadoc comes back as text in the it-IT dd/MM/yyyy form.
        Assert.Equal("10/04/2026", dt.Rows[0]["datadoc"].ToString());
    }

    [Fact]
    public void Giacenza_riparte_da_un_azzeramento_piu_recente_dell_inventario()
    {
        Articolo("negozio1", "A-AZZ1", 2);
        // Three headers: an INV, a later AZZ with quantity 0, and a second INV dated between them
        // though inserted last.
        BaseDati.Esegui("negozio1", "update magazzino set disponibilita=4 where codice='A-AZZ1';" +
            "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (7801,1,'INV','1','2026-02-01','2026-02-01 08:00:00'),(7802,1,'AZZ','1','2026-02-05','2026-02-05 08:00:00'),(7803,1,'INV','2','2026-02-03','2026-02-03 08:00:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo) values (7801,1,'A-AZZ1',6,2),(7802,1,'A-AZZ1',0,2),(7803,1,'A-AZZ1',7,2)");

        articolo a = new articolo(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1);
        // The most recent header is taken whatever the insertion order, here AZZ, so the starting
        // quantity is 0 while esistenza still comes from disponibilita 4.
        a.NEW_dammi_datimagazzino_articolo("A-AZZ1", fx.negozio1);
        Assert.Equal(new DateTime(2026, 2, 5, 8, 0, 0), a.data_ultimo_inventario_estesa);
        Assert.Equal(0m, a.qta_inventario);
        Assert.Equal(4m, a.esistenza);

        // Only the AZZ header is removed; its detail row stays but no longer counts.
        BaseDati.Esegui("negozio1", "delete from carscar where id=7802 and idcentro=1");
        a = new articolo(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1);
        a.NEW_dammi_datimagazzino_articolo("A-AZZ1", fx.negozio1);
        // The latest remaining header is the second INV: qta_inventario 7 and valore_inventario 7
        // × 2 = 14.
        Assert.Equal(new DateTime(2026, 2, 3, 8, 0, 0), a.data_ultimo_inventario_estesa);
        Assert.Equal(7m, a.qta_inventario);
        Assert.Equal(14m, a.valore_inventario);
    }

    [Fact]
    public void Dati_di_magazzino_con_l_ultimo_documento_di_carico()
    {
        TipiMovimento();
        Articolo("negozio2", "A-DMG1", 6);
        // The load header carries suffisso_numero_doc 'B'.
        BaseDati.Esegui("negozio2", "update magazzino set totcaricati=5,totscaricati=1,disponibilita=4,arrivo=2 where codice='A-DMG1';" +
            "insert into carscar(id,idcentro,documento,numerodoc,suffisso_numero_doc,datadoc,data_movimento) values (7901,2,'A_CA','55','B','2026-03-05','2026-03-05 10:00:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo) values (7901,2,'A-DMG1',5,6)");
        DataTable dt = new articolo(BaseDati.ip, fx.negozi, fx.negozi).dammi_dati_magazzino(fx.negozio2, "A-DMG1");
        Assert.Single(dt.Rows);
        Assert.Equal(4, Convert.ToInt32(dt.Rows[0]["esistenza"]));
        Assert.Equal(2, Convert.ToInt32(dt.Rows[0]["arrivo"]));
        // numerodoccarico is expected to be the bare number, without the suffix.
        Assert.Equal("55", dt.Rows[0]["numerodoccarico"].ToString());
        Assert.Equal("A_CA", dt.Rows[0]["documento"].ToString());
    }

    [Fact]
    public void Scorte_minime_e_massime_portate_nel_negozio()
    {
        foreach (string s in BaseDati.schemi) Articolo(s, "A-SCO1", 1);
        articolo a = new articolo(BaseDati.ip, fx.negozi, fx.negozi);
        // The stock limits are taken from the object's fields, not from arguments.
        a.codice = "A-SCO1"; a.scorta_min = 3; a.scorta_max = 8;
        // The argument "2" selects negozio2, and a positive count of changed rows is expected.
        Assert.True(a.updateScorteMinMaxArticolo("2") > 0);
        DataTable m = BaseDati.Leggi("negozio2", "select scorta_min,scorta_max from magazzino where codice='A-SCO1'");
        Assert.Equal(3, Convert.ToInt32(m.Rows[0]["scorta_min"]));
        Assert.Equal(8, Convert.ToInt32(m.Rows[0]["scorta_max"]));
        // negozio1 is left untouched, its scorta_max still 0.
        Assert.Equal(0, Convert.ToInt32(BaseDati.Valore("negozio1", "select scorta_max from magazzino where codice='A-SCO1'")));
    }

    [Fact]
    public void Giacenza_alla_data_dall_inventario_e_dai_movimenti()
    {
        TipiMovimento();
        Articolo("negozio1", "A-INA1", 2);
        // An inventory of 5 at cost 2, dated before the cut-off.
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento) values (8001,1,'INV','1','2026-01-02','2026-01-02 10:00:00');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo) values (8001,1,'A-INA1',5,2)");
        // A load of 3, an unload of 1 and a load of 7; only the last lies after the cut-off.
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(id,idcentro,magazzino,documento,numerodoc,datadoc,data_movimento,codice,qta,prezzo,sconto,costo) values " +
            "(8002,1,'NEGOZIO1','A_CA','1','2026-01-10','2026-01-10 10:00:00','A-INA1',3,0,0,4)," +
            "(8003,1,'NEGOZIO1','A_SC','2','2026-01-15','2026-01-15 10:00:00','A-INA1',1,20,0,0)," +
            "(8004,1,'NEGOZIO1','A_CA','3','2026-02-05','2026-02-05 10:00:00','A-INA1',7,0,0,4)");
        DataTable articoli = new DataTable();
        articoli.Columns.Add("codice"); articoli.Columns.Add("descrizione");
        articoli.Rows.Add("A-INA1", "ART A-INA1");
        int percentuale = 0;
        // crea_inventario_al takes the percentage and a Label by ref to report its progress.
        System.Windows.Forms.Label avanzamento = new System.Windows.Forms.Label();

        DataTable dt = new magazzino(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1).crea_inventario_al(fx.negozio1, "31/01/2026", "A_OP1", articoli, ref percentuale, ref avanzamento);

        Assert.Single(dt.Rows);
        // dispo is 5 + 3 − 1 = 7; the load of 7 after the cut-off is left out.
        Assert.Equal(7, Convert.ToInt32(dt.Rows[0]["dispo"]));
        // costo_ultimo 4 is the loads' cost, replacing the inventory's cost 2.
        Assert.Equal(4m, Convert.ToDecimal(dt.Rows[0]["costo_ultimo"]));
        // With its only article processed, the progress reaches 100.
        Assert.Equal(100, percentuale);
    }

    [Fact]
    public void Movimenti_di_carico_e_di_scarico_di_un_articolo_nel_negozio()
    {
        TipiMovimento();
        // An A_CA purchase with scontov_ordine 1 and a CO sale at 30 with sconto 3, both with
        // annullato 'NO'.
        BaseDati.Esegui("negozio2", "insert into anagrafica(codice,tipo,ragionesociale,pi) values ('F2','FORNITORE','DISTRIBUTORE SRL','01111111111');" +
            "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento,pi,annullato) values (8201,2,'A_CA','5','2026-07-01','2026-07-01 09:00:00','01111111111','NO'),(8202,2,'CO','6','2026-07-02','2026-07-02 09:00:00','','NO');" +
            "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo,prezzo,sconto,scontov_ordine) values (8201,2,'A-MOV2',4,5,0,0,1),(8202,2,'A-MOV2',1,0,30,3,0)");
        // insert ignore leaves an existing CO type as it is; otherwise CO is added, raising
        // scarico only.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert ignore into tipo_movimenti(codice,carico,scarico) values ('CO','=','+')");
        articolo a = new articolo(BaseDati.ip, fx.negozi, fx.negozi);
        using (MySqlConnection cs = new Connessione().connect_shop(fx.negozio2.ip, fx.negozio2.nomedb))
        {
            DataTable car = a.dammi_elenco_movimenti_art_("A-MOV2", "CARICATI", null, "", cs, "");
            Assert.Single(car.Rows);
            // qta comes back as text with its sign, and valore is 4 × (5 − 1) = 16.
            Assert.Equal("+4", car.Rows[0]["qta"].ToString());
            Assert.Equal(16m, Convert.ToDecimal(car.Rows[0]["valore"]));
            Assert.Equal("DISTRIBUTORE SRL", car.Rows[0]["Fornitore"].ToString());

            DataTable sca = a.dammi_elenco_movimenti_art_("A-MOV2", "SCARICATI", null, "", cs, "");
            Assert.Single(sca.Rows);
            Assert.Equal(1, Convert.ToInt32(sca.Rows[0]["qta"]));
            // Sale price 30 less sconto 3 = 27.
            Assert.Equal(27m, Convert.ToDecimal(sca.Rows[0]["prezzo"]));

            // an inventory taken during the cut-off day is the latest one
            BaseDati.Esegui("negozio2", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,data_movimento,annullato) values (8203,2,'INV','7','2026-06-01','2026-06-01 09:00:00','NO'),(8204,2,'INV','8','2026-07-03','2026-07-03 10:00:00','NO');" +
                "insert into dettagli_carscar(codiceordine,idcentro,codice,qta,costo_ultimo) values (8203,2,'A-MOV2',2,5),(8204,2,'A-MOV2',9,5)");
            // 8204 lies on the cut-off day itself, at 10:00, and is still taken over the earlier
            // 8203, so a cut-off given without a time covers the whole day.
            DataTable inv = a.dammi_elenco_movimenti_art_("A-MOV2", "INVENTARIO", null, "", cs, "03/07/2026");
            Assert.Single(inv.Rows);
            Assert.Equal(9, Convert.ToInt32(inv.Rows[0]["qta"]));
        }
    }
}
