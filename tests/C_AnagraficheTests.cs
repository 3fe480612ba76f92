using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class C_AnagraficheTests
{
    readonly BaseDati fx;
    public C_AnagraficheTests(BaseDati fx) { this.fx = fx; }

    static string anno { get { return DateTime.Today.Year + "-03-01"; } }

    [Fact]
    public void Cliente_creato_modificato_eliminato_anche_nei_negozi()
    {
        int n = Convert.ToInt32(BaseDati.Valore("npuntocassa", "select count(*) from anagrafica where codice like '%.2'"));
        BaseDati.Esegui("npuntocassa", "insert into anagrafica(codice,tipo,cognome) values ('" + (n + 1) + ".0.2','CLIENTE','OCCUPATO')");
        cliente cli = new cliente(BaseDati.ip, fx.negozi, fx.negozi);
        string num = cli.ricavaCodiceCliente();
        Assert.Equal((n + 2).ToString(), num);

        cli.codice_cliente = num + ".0.2"; cli.cognome = "DANGELO"; cli.nome = "ANNA"; cli.cf = "DNGNNA80A41H501X"; cli.sconto = 12.5m;
        Assert.Equal(1, cli.insertNuovoCliente());
        Assert.Equal("DANGELO", BaseDati.Valore("negozio2", "select cognome from anagrafica where codice='" + cli.codice_cliente + "'"));
        Assert.Equal(2L, BaseDati.Valore("npuntocassa", "select count(*) from `sql` where `sql` like '%" + cli.codice_cliente + "%' and ip='127.0.0.1'"));

        cliente letto = new cliente(BaseDati.ip, fx.negozi, fx.negozi);
        letto.getClienteByCodice(cli.codice_cliente);
        Assert.True(letto.esiste);
        Assert.Equal("ANNA", letto.nome);
        Assert.Equal(12.5m, letto.sconto);

        letto.localita = "ROMA";
        Assert.True(letto.modifica_cliente());
        Assert.Equal("ROMA", BaseDati.Valore("negozio1", "select localita from anagrafica where codice='" + cli.codice_cliente + "'"));

        Assert.Equal(1, letto.elimina_cliente());
        Assert.Equal(0L, BaseDati.Valore("negozio1", "select count(*) from anagrafica where codice='" + cli.codice_cliente + "'"));
        letto.getClienteByCodice(cli.codice_cliente);
        Assert.False(letto.esiste);
    }

    [Fact]
    public void Clienti_cercati_e_caricati_per_codice_fiscale_e_cellulare()
    {
        BaseDati.Esegui("npuntocassa", "insert into anagrafica(codice,tipo,cognome,nome,cf,cellulare) values ('901.0.2','CLIENTE','RICERCATI','UNO','RCRUNO','3331110001'),('902.0.2','CLIENTE','RICERCATI','DUE','RCRDUE','3331110002'),('903.0.1','FORNITORE','RICERCATI','TRE','RCRTRE','3331110003')");
        cliente cli = new cliente(BaseDati.ip, fx.negozi, fx.negozi);
        cli.cognome = "RICERCAT";
        DataTable elenco = cli.getElencoClienti();
        Assert.Equal(2, elenco.Rows.Count);
        Assert.Equal("901", elenco.Select("nome='UNO'")[0]["codice"]);
        Assert.Equal(2, cli.dammi_clienti("90").Rows.Count);

        cliente c = new cliente(BaseDati.ip, fx.negozi, fx.negozi);
        c.getClienteBy_PI_CF("RCRDUE");
        Assert.Equal("902.0.2", c.codice_cliente);
        c.getClienteBy_cellulare("3331110001");
        Assert.Equal("UNO", c.nome);
        cliente f = new cliente(BaseDati.ip, fx.negozi, fx.negozi);
        f.getClienteBy_PI_CF("RCRTRE");
        Assert.False(f.esiste);
    }

    [Fact]
    public void Cliente_con_movimenti_in_un_negozio()
    {
        BaseDati.Esegui("negozio2", "insert into carscar(idcentro,documento,cf) values (2,'CO','MOVCLI01')");
        cliente cli = new cliente(BaseDati.ip, fx.negozi, fx.negozi);
        cli.cf = "MOVCLI01";
        Assert.True(cli.movimentoCarScar_cliente_esistente());
        cli.cf = "MOVCLI02";
        Assert.False(cli.movimentoCarScar_cliente_esistente());
    }

    [Fact]
    public void Nuovi_dati_cliente_sui_documenti_dell_anno()
    {
        foreach (string s in BaseDati.schemi)
        {
            BaseDati.Esegui(s, "insert into tipo_movimenti(codice,DESTINATARIO) values ('FTX','C'),('COX','C')");
            BaseDati.Esegui(s, "insert into carscar(id,idcentro,documento,datadoc,c_codice_cliente,c_ragionesociale) values (7001,1,'FTX','" + anno + "','950.0.2','VECCHIO'),(7002,1,'FTX','2001-01-05','950.0.2','VECCHIO'),(7003,1,'CO','" + anno + "','950.0.2','VECCHIO')");
        }
        cliente cli = new cliente(BaseDati.ip, fx.negozi, fx.negozi);
        cli.ragioneSociale = "NUOVO SRL"; cli.tipologia = "ENTE PUBBLICO";
        cli.modifica_doc_anagCliente("", "", "950.0.2");
        DataTable dt = BaseDati.Leggi("npuntocassa", "select id,c_ragionesociale,codice_tipologia_anagrafica from carscar where id between 7001 and 7003 order by id");
        Assert.Equal("NUOVO SRL", dt.Rows[0]["c_ragionesociale"]);
        Assert.Equal("FPA12", dt.Rows[0]["codice_tipologia_anagrafica"]);
        Assert.Equal("VECCHIO", dt.Rows[1]["c_ragionesociale"]);
        Assert.Equal("VECCHIO", dt.Rows[2]["c_ragionesociale"]);
        Assert.Equal("NUOVO SRL", BaseDati.Valore("negozio2", "select c_ragionesociale from carscar where id=7001"));
    }

    [Fact]
    public void Contatti_del_negozio_da_ricontattare()
    {
        BaseDati.Esegui("negozio1", "insert into contatti(idcentro,cognome,note_contatto,data_ricontatto) values (1,'RICHIAMA','PROMO',now() + interval 1 day),(1,'RICHIAMA','PROMO',now() + interval 20 day)");
        cliente cli = new cliente(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.Single(cli.getContatti_daRicontattare_scadenza(7, BaseDati.ip, "negozio1").Select("cognome='RICHIAMA'"));
        DataTable dt = cli.getContatti_daRicontattare_ricerca(BaseDati.ip, "negozio1", "", "RICHIAMA", "", "", "PROMO", "", DateTime.Today.AddDays(30).ToString("yyyyMMdd"));
        Assert.Equal(2, dt.Rows.Count);
    }

    [Fact]
    public void Fornitore_creato_modificato_eliminato_anche_nei_negozi()
    {
        fornitore forn = new fornitore(BaseDati.ip, fx.negozi, fx.negozi);
        string cod = forn.ricavaCodiceFornitore();
        Assert.False(Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from anagrafica where codice='" + cod + ".0.1'")) > 0);
        forn.id_fornitore = cod + ".0.1"; forn.ragione_sociale = "GROSSISTA SPA"; forn.pi = "01234567890";
        Assert.Equal(1, forn.insertNuovoFornitore());
        Assert.Equal("FORNITORE", BaseDati.Valore("negozio1", "select tipo from anagrafica where codice='" + forn.id_fornitore + "'"));

        fornitore letto = new fornitore(BaseDati.ip, fx.negozi, fx.negozi);
        letto.getFornitoreBy_PICF("01234567890");
        Assert.Equal(forn.id_fornitore, letto.id_fornitore);
        letto.responsabile = "ROSSI";
        Assert.True(letto.modifica_fornitore());
        Assert.Equal("ROSSI", BaseDati.Valore("negozio2", "select responsabile from anagrafica where codice='" + forn.id_fornitore + "'"));
        Assert.NotEqual(cod, new fornitore(BaseDati.ip, fx.negozi, fx.negozi).ricavaCodiceFornitore());

        Assert.True(letto.elimina_fornitore() > 0);
        Assert.Equal(0L, BaseDati.Valore("negozio2", "select count(*) from anagrafica where codice='" + forn.id_fornitore + "'"));
    }

    [Fact]
    public void Fornitori_cercati_e_caricati()
    {
        BaseDati.Esegui("npuntocassa", "insert into anagrafica(codice,tipo,ragionesociale,pi,localita) values ('801.0.1','FORNITORE','CERCA FORNITORE UNO','80100000001','MILANO'),('802.0.1','FORNITORE','CERCA FORNITORE DUE','80200000002','TORINO'),('803.0.2','CLIENTE','CERCA FORNITORE TRE','80300000003','MILANO')");
        fornitore forn = new fornitore(BaseDati.ip, fx.negozi, fx.negozi);
        forn.ragione_sociale = "CERCA FORNITORE"; forn.localita = "MILANO";
        DataTable dt = forn.getElencoFornitori();
        Assert.Single(dt.Rows);
        Assert.Equal("801", dt.Rows[0]["codice"]);
        fornitore f = new fornitore(BaseDati.ip, fx.negozi, fx.negozi);
        f.getFornitoreByCodice("802.0.1");
        Assert.Equal("TORINO", f.localita);
        f.getFornitoreBy_PICF("80300000003");
        Assert.Equal("802.0.1", f.id_fornitore);
    }

    [Fact]
    public void Fornitore_usato_in_movimenti_o_assistenze()
    {
        BaseDati.Esegui("negozio2", "insert into carscar(idcentro,documento,pi) values (2,'FA','70000000001')");
        BaseDati.Esegui("negozio1", "insert into mag_assistenza(id_forn) values ('701.0.1')");
        fornitore forn = new fornitore(BaseDati.ip, fx.negozi, fx.negozi);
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
        BaseDati.Esegui("npuntocassa", "insert into tipo_movimenti(codice,DESTINATARIO) values ('FAX','F')");
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,datadoc,c_codice_cliente,c_ragionesociale) values (7101,1,'FAX','" + anno + "','960.0.1','VECCHIO'),(7102,1,'FTX','" + anno + "','960.0.1','VECCHIO')");
        fornitore forn = new fornitore(BaseDati.ip, fx.negozi, fx.negozi);
        forn.ragione_sociale = "NUOVO FORNITORE";
        forn.modifica_doc_anagFornitore("", "", "960.0.1");
        Assert.Equal("NUOVO FORNITORE", BaseDati.Valore("npuntocassa", "select c_ragionesociale from carscar where id=7101"));
        Assert.Equal("VECCHIO", BaseDati.Valore("npuntocassa", "select c_ragionesociale from carscar where id=7102"));
    }
}
