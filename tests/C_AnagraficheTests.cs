/*
 * Tests customer and supplier master data held in npuntocassa's anagrafica and mirrored to the
 * shop schemas. Each test seeds rows with Esegui, drives a cliente or fornitore object built from
 * the fixture's shop table, and checks the result through the C_Db readers on the central or shop
 * schemas. In the seeded data, customer codes end in .0.2 and supplier codes in .0.1, and the
 * assertions rely on that suffix to tell the two apart. All tests share one database, so each uses
 * its own codes, ids and names to stay clear of rows left by the others.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class C_AnagraficheTests
{
    readonly BaseDati fx;
    public C_AnagraficheTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// A day in March of the current year, so documents dated with it fall inside the year that the
    /// document updates touch, while the older seeded row falls outside it.
    /// </summary>
    static string anno { get { return DateTime.Today.Year + "-03-01"; } }
    cliente Cli() { return new cliente(ip, fx.negozi, fx.negozi); }
    fornitore Forn() { return new fornitore(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Cliente_creato_modificato_eliminato_anche_nei_negozi()
    {
        // Counts the existing customer codes so that the next code can be predicted. With n rows
        // present and n+1 inserted by hand, ricavaCodiceCliente is expected to yield n+2. For
        // example, 10 existing rows plus 11.0.2 gives 12.0.2.
        long n = Conta("npuntocassa", "anagrafica where codice like '%.2'");
        Esegui("npuntocassa", "insert into anagrafica(codice,tipo) values ('" + (n + 1) + ".0.2','CLIENTE')");
        cliente cli = Cli();
        string cod = cli.ricavaCodiceCliente() + ".0.2";
        Assert.Equal((n + 2) + ".0.2", cod);
        cli.codice_cliente = cod; cli.cognome = "DANGELO"; cli.nome = "ANNA"; cli.sconto = 12.5m;
        // The insert is expected to report 1 row, and the new customer must already appear in
        // negozio2.
        Assert.Equal(1, cli.insertNuovoCliente());
        Assert.Equal("DANGELO", N2("select cognome from anagrafica where codice='" + cod + "'"));

        cliente letto = Cli();
        // A fresh object is loaded by code, so the check on sconto proves that 12.5 round-trips
        // through the database rather than staying in memory.
        letto.getClienteByCodice(cod);
        Assert.Equal(12.5m, letto.sconto);
        letto.localita = "ROMA";
        Assert.True(letto.modifica_cliente());
        // The edit is checked in negozio1 and the delete again in negozio1, so both must reach the
        // shops and not only the central table.
        Assert.Equal("ROMA", N1("select localita from anagrafica where codice='" + cod + "'"));
        Assert.Equal(1, letto.elimina_cliente());
        Assert.Equal(0L, Conta("negozio1", "anagrafica where codice='" + cod + "'"));
    }

    [Fact]
    public void Clienti_cercati_e_caricati()
    {
        // Two customers and one supplier share the surname. The search on the prefix CERCAT must
        // return only the two customers, with codice holding just the part before the first dot.
        Esegui("npuntocassa", "insert into anagrafica(codice,tipo,cognome,nome,cf) values ('901.0.2','CLIENTE','CERCATI','UNO','CRCUNO'),('902.0.2','CLIENTE','CERCATI','DUE','CRCDUE'),('903.0.1','FORNITORE','CERCATI','TRE','CRCTRE')");
        cliente cli = Cli();
        cli.cognome = "CERCAT";
        DataTable elenco = cli.getElencoClienti();
        Assert.Equal(2, elenco.Rows.Count);
        Assert.Equal("901", elenco.Select("nome='UNO'")[0]["codice"]);
        // The prefix 90 is expected to match exactly the two customer codes.
        Assert.Equal(2, cli.dammi_clienti("90").Rows.Count);
        cliente c = Cli();
        c.getClienteBy_PI_CF("CRCDUE");
        Assert.Equal("902.0.2", c.codice_cliente);
        c = Cli();
        // This tax code belongs to a supplier row, so the customer lookup must leave esiste false.
        c.getClienteBy_PI_CF("CRCTRE");
        Assert.False(c.esiste);
    }

    [Fact]
    public void Cliente_con_movimenti_in_un_negozio()
    {
        // The movement exists only in negozio2, so finding it proves that the check looks into the
        // shop schemas.
        Esegui("negozio2", "insert into carscar(id,documento,cf) values (66201,'CO','MOVCLI01')");
        cliente cli = Cli();
        cli.cf = "MOVCLI01";
        Assert.True(cli.movimentoCarScar_cliente_esistente());
        cli.cf = "MOVCLI02";
        Assert.False(cli.movimentoCarScar_cliente_esistente());
    }

    [Fact]
    public void Nuovi_dati_cliente_sui_documenti_dell_anno()
    {
        foreach (string s in schemi)
        {
            Esegui(s, "insert into tipo_movimenti(codice,DESTINATARIO) values ('FTX','C')");
            // The same three documents go into every schema: an FTX of the current year, an older
            // FTX and a CO of the current year, all for customer 950.0.2. FTX is declared as a
            // customer-addressed type.
            Esegui(s, "insert into carscar(id,idcentro,documento,datadoc,c_codice_cliente) values (66001,1,'FTX','" + anno + "','950.0.2'),(66002,1,'FTX','2001-01-05','950.0.2'),(66003,1,'CO','" + anno + "','950.0.2')");
        }
        cliente cli = Cli();
        cli.ragioneSociale = "NUOVO SRL"; cli.tipologia = "ENTE PUBBLICO";
        // After the update with type ENTE PUBBLICO, the current-year FTX must carry FPA12 and the
        // new name both centrally and in negozio2. The count of 1 shows that the older FTX and the
        // CO were left unchanged.
        cli.modifica_doc_anagCliente("", "", "950.0.2");
        Assert.Equal("FPA12", Sede("select codice_tipologia_anagrafica from carscar where id=66001"));
        Assert.Equal(1L, Conta("npuntocassa", "carscar where c_ragionesociale='NUOVO SRL'"));
        Assert.Equal("NUOVO SRL", N2("select c_ragionesociale from carscar where id=66001"));
    }

    [Fact]
    public void Contatti_del_negozio_da_ricontattare()
    {
        // One contact is due in one day and one in twenty. The 7-day deadline must return only the
        // first, while the search by surname returns both.
        Esegui("negozio1", "insert into contatti(cognome,data_ricontatto) values ('RICHIAMA',now() + interval 1 day),('RICHIAMA',now() + interval 20 day)");
        cliente cli = Cli();
        Assert.Single(cli.getContatti_daRicontattare_scadenza(7, ip, "negozio1").Select("cognome='RICHIAMA'"));
        Assert.Equal(2, cli.getContatti_daRicontattare_ricerca(ip, "negozio1", "", "RICHIAMA", "", "", "", "", "").Rows.Count);
    }

    [Fact]
    public void Fornitore_creato_modificato_eliminato_anche_nei_negozi()
    {
        fornitore forn = Forn();
        // ricavaCodiceFornitore supplies the numeric part and .0.1 marks a supplier. The
        // apostrophe in the name is what the queue check below tests.
        forn.id_fornitore = forn.ricavaCodiceFornitore() + ".0.1"; forn.ragione_sociale = "GROSSISTA D'AMICO SPA"; forn.pi = "66000000001";
        Assert.Equal(1, forn.insertNuovoFornitore());
        Assert.Equal("FORNITORE", N1("select tipo from anagrafica where codice='" + forn.id_fornitore + "'"));
        // the queued statement of each shop runs there as it is and writes the name with its apostrophe
        DataTable coda = Leggi("npuntocassa", "select `sql` from `sql` where `sql` like 'insert into anagrafica%(''" + forn.id_fornitore + "'',%'");
        Assert.Equal(2, coda.Rows.Count);
        Esegui("negozio2", "delete from anagrafica where codice='" + forn.id_fornitore + "'");
        // Deleting the row in negozio2 and replaying the queued text proves that the statement
        // runs as stored and keeps the apostrophe in the name.
        Esegui("negozio2", coda.Rows[1]["sql"].ToString());
        Assert.Equal("GROSSISTA D'AMICO SPA", N2("select ragionesociale from anagrafica where codice='" + forn.id_fornitore + "'"));
        fornitore letto = Forn();
        letto.getFornitoreBy_PICF("66000000001");
        letto.responsabile = "ROSSI";
        Assert.True(letto.modifica_fornitore());
        Assert.Equal("ROSSI", N2("select responsabile from anagrafica where codice='" + forn.id_fornitore + "'"));
        // Deletion must report at least one affected row, and the supplier must be gone from
        // negozio2.
        Assert.True(letto.elimina_fornitore() > 0);
        Assert.Equal(0L, Conta("negozio2", "anagrafica where codice='" + forn.id_fornitore + "'"));
    }

    [Fact]
    public void Fornitori_cercati_e_caricati()
    {
        // Only 801 is a supplier in MILANO whose name contains CERCA, because 802 is in TORINO and
        // 803 is a customer. Exactly one row must come back, with codice trimmed to 801.
        Esegui("npuntocassa", "insert into anagrafica(codice,tipo,ragionesociale,pi,localita) values ('801.0.1','FORNITORE','CERCA UNO','801','MILANO'),('802.0.1','FORNITORE','CERCA DUE','802','TORINO'),('803.0.2','CLIENTE','CERCA TRE','803','MILANO')");
        fornitore forn = Forn();
        forn.ragione_sociale = "CERCA"; forn.localita = "MILANO";
        DataTable dt = forn.getElencoFornitori();
        Assert.Single(dt.Rows);
        Assert.Equal("801", dt.Rows[0]["codice"]);
        fornitore f = Forn();
        // The PI of a customer row must not load a supplier, while the lookup by full supplier
        // code must fill localita.
        f.getFornitoreBy_PICF("803");
        Assert.False(f.esiste);
        f.getFornitoreByCodice("802.0.1");
        Assert.Equal("TORINO", f.localita);
    }

    [Fact]
    public void Fornitore_usato_in_movimenti_o_assistenze()
    {
        // The carscar movement, matched by PI, is seeded in negozio2 and the assistance row,
        // matched by supplier code, in negozio1, so both checks must look across shops. The second
        // set of values matches neither row.
        Esegui("negozio2", "insert into carscar(id,documento,pi) values (66202,'FA','70000000001')");
        Esegui("negozio1", "insert into mag_assistenza(id_forn) values ('701.0.1')");
        fornitore forn = Forn();
        forn.pi = "70000000001"; forn.id_fornitore = "701.0.1";
        Assert.True(forn.movimentoCarScar_forn_esistente());
        Assert.True(forn.movimentoAssistenze_forn_esistente());
        forn.pi = "70000000002"; forn.id_fornitore = "702.0.1";
        Assert.False(forn.movimentoCarScar_forn_esistente());
        Assert.False(forn.movimentoAssistenze_forn_esistente());
    }

    [Fact]
    public void Nuovi_dati_fornitore_sui_documenti_dell_anno()
    {
        // Only the central schema is seeded. FAX is a supplier-addressed type, so the current-year
        // FAX row must get the new name, while the FTX row for the same code must not get a
        // non-empty c_ragionesociale.
        Esegui("npuntocassa", "insert into tipo_movimenti(codice,DESTINATARIO) values ('FAX','F')");
        Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,datadoc,c_codice_cliente) values (66101,1,'FAX','" + anno + "','960.0.1'),(66102,1,'FTX','" + anno + "','960.0.1')");
        fornitore forn = Forn();
        forn.ragione_sociale = "NUOVO FORNITORE";
        forn.modifica_doc_anagFornitore("", "", "960.0.1");
        Assert.Equal("NUOVO FORNITORE", Sede("select c_ragionesociale from carscar where id=66101"));
        Assert.Equal(0L, Conta("npuntocassa", "carscar where id=66102 and c_ragionesociale<>''"));
    }
}
