/*
 * Checks the shop (punto vendita) management code: reading shop and company data, writing shop and
 * company configuration, cash-desk permissions, operations authorised on another date, unlocking,
 * shop groups, the daily fiscal summary, cash and withdrawal totals, and staff logins. Each test
 * seeds rows in the central schema or a shop schema, calls `puntiVendita` or `daticentri`, and
 * checks the result or the rows written in each schema. Where a test changes shared setup rows (a
 * temporary centre, the `aperto` flags, `configurazioni`), it puts them back or replaces them so
 * later tests in the shared fixture still see two open shops.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class C_NegoziTests
{
    readonly BaseDati fx;
    public C_NegoziTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Each call gives a fresh `puntiVendita` over the fixture's shop list.
    /// </summary>
    puntiVendita Pdv() { return new puntiVendita(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Negozio_letto_dal_suo_database_e_dall_elenco()
    {
        daticentri d = new daticentri();
        d.caricamagazzino_pdv(ip, "negozio2");
        Assert.Equal("NEGOZIO2", d.magazzino);
        // The fixture holds exactly two shops, so the shop list is expected to have two rows.
        Assert.Equal(2, new daticentri().dammi_elenco_negozi(ip).Rows.Count);
        daticentri c = new daticentri(fx.negozi);
        c.caricaMagazzinoPercodice("2");
        Assert.Equal("NEGOZIO 2 SRL", c.ragionesociale);
    }

    [Fact]
    public void Configurazione_del_negozio_e_dell_azienda()
    {
        daticentri d = new daticentri(fx.negozi);
        // Writes shop 2's configuration; the fiscal printer code is then expected on the central
        // row with `codpas='2'`, and the e-mail is expected on the following read.
        Assert.True(d.scrivi_conf_datacentri_pdv(ip, "2", ip, "RT-0002", "NEGOZIO DUE", "due@example.org", "N2", "SI", "", true, "negozio2"));
        Assert.Equal("RT-0002", Sede("select misuratore from daticentri where codpas='2'"));
        Assert.Equal("due@example.org", N2("select email from daticentri"));

        // A temporary centre 9 is added centrally and in `negozio1`; the table passed below names
        // it so the company data is written to it, and it is deleted afterwards so other tests
        // still see two shops.
        foreach (string s in new[] { "npuntocassa", "negozio1" })
            Esegui(s, "insert into daticentri(NomeCentro,numcodice,Nomedb) values ('NEGOZIO9',9,'negozio1')");
        DataTable tab = new DataTable();
        foreach (string c in new[] { "nomecentro", "nomedb", "ip", "idcentro" }) tab.Columns.Add(c);
        tab.Rows.Add("NEGOZIO9", "negozio1", ip, "9");
        d.salva_config_azienda_(true, ip, tab, "NUOVA AZIENDA", "09999999999", "", "VIA ROMA 1", "ROMA", "RM", "00100", "IT", "RF01", "az@example.org", "", "AZ9", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "NUOVA AZIENDA SRL", "9.0.2", "9.0.1");
        Assert.Equal("NUOVA AZIENDA", N1("select ragionesociale from daticentri where NomeCentro='NEGOZIO9'"));
        foreach (string s in new[] { "npuntocassa", "negozio1" })
            Esegui(s, "delete from daticentri where NomeCentro='NEGOZIO9'");

        // Blocking sync must leave no central row with `aperto='SI'`; the next statement reopens
        // every shop for later tests.
        d.blocca_sincronizzazione_tuttipdv(ip);
        Assert.Equal(0L, Conta("npuntocassa", "daticentri where aperto='SI'"));
        Esegui("npuntocassa", "update daticentri set aperto='SI'");
    }

    [Fact]
    public void Permessi_di_cassa_del_negozio()
    {
        // Leaves a single `configurazioni` row with both permissions off and `start_rt` set; after
        // the two changes the test expects discounts enabled and `registratore_telematico` true.
        Esegui("negozio1", "delete from configurazioni; insert into configurazioni(permetti_sconto,permetti_cambioPrezzo,start_rt) values (0,0,'2020-01-01')");
        puntiVendita pv = Pdv();
        pv.modifica_permessiSconto(fx.negozio1, 1);
        pv.modifica_permessiCambioPrezzo(fx.negozio1, 1);
        pv.get_configurazioni(fx.negozio1);
        Assert.Equal(1, pv.sconto_abilitato);
        Assert.True(pv.registratore_telematico);
        // The change is also queued in the central `sql` table for the shop's address.
        Assert.Equal(1L, Conta("npuntocassa", "`sql` where `sql`='update configurazioni set permetti_sconto=1' and ip='127.0.0.1'"));
    }

    [Fact]
    public void Operazioni_in_altra_data_autorizzate()
    {
        puntiVendita pv = Pdv();
        // The insert returns the new id as a string; type code "V" is expected to read back as
        // "VENDITA MANUALE".
        string id = pv.inserisciOperazAutor(fx.negozio2, "2024-04-10", "2", "V", "MARIO", "5", "SCONTRINI A MANO");
        DataTable dt = pv.getOperazAutor("NEGOZIO2", "negozio2", "2");
        DataRow r = dt.Select("id=" + id)[0];
        Assert.Equal("VENDITA MANUALE", r["tipo_oper"]);
        Assert.Equal(1, pv.modificaOperazAutor(fx.negozio2, "2024-04-11", "3", "A", "MARIO", "5", int.Parse(id), "ANNULLO"));
        Assert.Equal(1, pv.eliminaOperazAutor(fx.negozio2, int.Parse(id)));
        Assert.Empty(pv.getOperazAutor("NEGOZIO2", "negozio2", "2").Select("id=" + id));
        // Insert, update and delete each leave a statement in the central `sql` table naming the
        // table and this id, three in all.
        Assert.Equal(3L, Conta("npuntocassa", "`sql` where `sql` like '%oper_altra_data%" + id + "%'"));
    }

    [Fact]
    public void Sblocco_del_negozio()
    {
        Esegui("negozio2", "insert into log(descrizione) values ('BLOCCO')");
        // Unlocking must empty the shop's `log` table, including the row added just before.
        Pdv().sblocca_puntoVendita(fx.negozio2);
        Assert.Equal(0L, Conta("negozio2", "log"));
    }

    [Fact]
    public void Gruppi_di_negozi()
    {
        puntiVendita pv = Pdv();
        // An empty group id creates a new group and returns its id; passing that id again adds the
        // second shop to the same group.
        string id = pv.inserisciGruppoPDV("", "NORD", "1", "NEGOZIO1");
        pv.inserisciGruppoPDV(id, "NORD", "2", "NEGOZIO2");
        Assert.Equal(2, pv.carica_gruppi_pdv(id).Rows.Count);
        // Both memberships are expected in `negozio1` too, so group rows are copied to the shops.
        Assert.Equal(2L, Conta("negozio1", "gruppi_pdv where id_gruppo=" + id));
        pv.eliminapdv_dagruppo(id, "2");
        Assert.Equal("NEGOZIO1", pv.dammi_daticentri_gruppopdv(id).Rows[0]["NomeCentro"]);
        pv.elimina_gruppopdv(id);
        Assert.Equal(0L, Conta("negozio2", "gruppi_pdv where id_gruppo=" + id));
    }

    [Fact]
    public void Scarico_fiscale_della_giornata()
    {
        // Receipt 66401 is valid and 66402 is cancelled with fiscal amount 15; the two invoices
        // carry numbers 12 and 14.
        Esegui("negozio2", "insert into carscar(id,idcentro,documento,datadoc,annullato,fiscale_annullato,fattura,numerodoc) values (66401,2,'CO','2024-05-06','NO',0,0,''),(66402,2,'CO','2024-05-06','SI',15,0,''),(66403,2,'FC','2024-05-06','NO',0,1,'12'),(66404,2,'FC','2024-05-06','NO',0,1,'14')");
        Esegui("negozio2", "insert into dettagli_carscar(codiceordine,idcentro,totale,scontrino) values (66401,2,100.50,'SI'),(66401,2,20,'NO'),(66402,2,15,'SI')");
        Esegui("negozio2", "insert into cassaeffettiva(data,fiscale_cassa) values ('2024-05-06',100.5)");
        double fiscale = 0, annullato = 0, cassa = 0; string da = "", a = "";
        Pdv().dammi_scarico_fiscale(ref fiscale, ref annullato, ref cassa, new DateTime(2024, 5, 6), "NEGOZIO2", ref da, ref a, false);
        // 100.5 comes only from 66401's line marked `scontrino='SI'`; its 20 line is non-fiscal
        // and 66402 is cancelled. 15 is the cancelled amount, and 12..14 is the invoice range.
        Assert.Equal(100.5, fiscale);
        Assert.Equal(15d, annullato);
        Assert.Equal("12", da);
        Assert.Equal("14", a);
    }

    [Fact]
    public void Contanti_e_prelievi_di_cassa()
    {
        // Cash is counted in either payment slot: 50 from 66411 plus 10 from 66412's second
        // payment gives 60, and the cancelled 66413 (99) is ignored.
        Esegui("negozio1", "insert into carscar(id,idcentro,documento,datadoc,annullato,pagamento,totalepag,pagamento2,totalepag2) values (66411,1,'CO','2024-05-07','NO','contanti',50,'bancomat',30),(66412,1,'CO','2024-05-07','NO','bancomat',40,'contanti',10),(66413,1,'CO','2024-05-07','SI','contanti',99,'',0)");
        Esegui("negozio1", "insert into prelievi(data,importo,idcassaeffettiva,daCassetto) values ('2024-05-07 12:00:00',20,0,'0'),('2024-05-07 19:00:00',35,7,'0'),('2024-05-07 19:30:00',100,0,'1')");
        puntiVendita pv = Pdv();
        Assert.Equal(60d, pv.getTotContantiCassa("2024-05-07", "NEGOZIO1", ""));
        // With the last argument 0, only drawer flag '0' withdrawals count, 20 + 35 = 55; with 1,
        // only the 100 flagged '1' counts.
        Assert.Equal(55d, pv.getTotPrelieviCassa("2024-05-07", "NEGOZIO1", false, "", 0));
        Assert.Equal(100d, pv.getTotPrelieviCassa("2024-05-07", "NEGOZIO1", false, "", 1));
    }

    [Fact]
    public void Accessi_del_personale_del_negozio()
    {
        // Two logins for employee 97; only the one inside the range falls in, so exactly one row
        // is expected.
        Esegui("negozio2", "insert into reg_presenze(idDip,idCentro,data,ora,tipo,cambio) values (97,2,'2024-02-01','08:30:00','Entrata','0'),(97,2,'2024-02-03','08:30:00','Entrata','0')");
        DataTable dt = Pdv().getLoginOperatori("2024-02-01", "2024-02-02", "NEGOZIO2");
        Assert.Single(dt.Select("idDip=97"));
    }
}
