/*
 * Tests for the movimentazione class, which computes sales, purchase and stock figures and lists
 * slow-moving articles per store, plus lookup tables read from either the central schema or a
 * store. Two helpers seed negozio1: Movimenti creates the COM sale and BFM load types and an
 * article with cost 10 and its stock, and Documento writes a document header with one detail line.
 * Dates are far in the future so that seeded documents don't mix with other data.
 */
using System;
using System.Data;
using AlraLix;
using MySql.Data.MySqlClient;
using Xunit;

[Collection("db")]
public class B_MovimentazioneTests : B_Base
{
    public B_MovimentazioneTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// The movement types are seeded only if missing, but the article and stock inserts are not.
    /// Each call therefore needs a new code.
    /// </summary>
    static void Movimenti(string codice, int dispo)
    {
        BaseDati.Esegui("negozio1", "insert into tipo_movimenti(codice,tipo,schermata,scarico) select 'COM','S','P','+' from dual where not exists (select 1 from tipo_movimenti where codice='COM')");
        BaseDati.Esegui("negozio1", "insert into tipo_movimenti(codice,tipo,schermata,carico) select 'BFM','C','C','+' from dual where not exists (select 1 from tipo_movimenti where codice='BFM')");
        BaseDati.Esegui("negozio1", "insert into articolo(codice,descrizione,costoultimo,marca,famiglia) values ('" + codice + "','Auricolare " + codice + "',10,'MARCAM','GRUPPOM')");
        BaseDati.Esegui("negozio1", "insert into magazzino(codice,disponibilita,arrivo) values ('" + codice + "'," + dispo + ",1)");
    }

    /// <summary>
    /// Every document is not annulled ('NO'), belongs to supplier F1 and has one line at cost 10.
    /// </summary>
    static void Documento(int id, int idcentro, string tipo, string data, string codice, int qta)
    {
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,datadoc,annullato,pi,causale) values (" + id + "," + idcentro + ",'" + tipo + "','" + data + "','NO','F1','')");
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,costo_ultimo) values (" + id + "," + idcentro + ",1,'" + codice + "'," + qta + ",10)");
    }

    [Fact]
    public void Statistiche_degli_articoli_selezionati_nel_negozio()
    {
        Movimenti("MV1", 3);
        Documento(64401, 1, "COM", "2050-01-10", "MV1", 1);
        Documento(64402, 1, "COM", "2050-02-01", "MV1", 2);
        Documento(64403, 0, "BFM", "2050-01-05", "MV1", 4);
        // The statistics below cover the article codes stored in tmp_table under operator 'OPM',
        // here only MV1.
        BaseDati.Esegui("npuntocassa", "insert into tmp_table(operatore,v1) values ('OPM','MV1')");
        movimentazione m = new movimentazione(BaseDati.ip, fx.negozi);
        // The caller opens the store connection and passes it in. The using block disposes of it
        // after the three calls.
        using (MySqlConnection conn = new VodaPcConnection.Connessione().connect_shop(BaseDati.ip, "negozio1"))
        {
            DataTable ultime = m.dammi_ultimedatevendite_articolitmptable(fx.negozio1, "OPM", false, conn);
            // The latest of the two COM sales (10 Jan, 1 Feb 2050) is returned.
            Assert.Equal(new DateTime(2050, 2, 1), Convert.ToDateTime(ultime.Rows[0]["dataultimavendita"]));
            string imei = "";
            DataTable acquisti = m.dammi_acquistiperiodo_articolitmptable(fx.negozio1, "OPM", "01/01/2050", "31/01/2050", "F1", conn, ref imei, true);
            // Only BFM document 64403 falls in January 2050 for supplier F1: 4 units, and at cost
            // 10 a value of 40.
            Assert.Equal(4, Convert.ToInt32(acquisti.Rows[0]["tot"]));
            Assert.Equal(40m, Convert.ToDecimal(acquisti.Rows[0]["totvalore"]));
            DataTable mag = m.dammi_magazzino_articolitmptable(fx.negozio1, "OPM", conn);
            // valdispo is availability 3 × cost 10 = 30.
            Assert.Equal(30m, Convert.ToDecimal(mag.Rows[0]["valdispo"]));
        }
        Assert.Equal(2L, m.dammi_dati_daquery(fx.negozio1, "select count(*) as n from carscar where documento='COM' and id in (64401,64402)").Rows[0]["n"]);
    }

    [Fact]
    public void Articoli_fermi_per_data_ultima_vendita()
    {
        Movimenti("MV2", 5);
        Movimenti("MV3", 0);
        Documento(64411, 1, "COM", "2051-03-10", "MV2", 1);
        Documento(64412, 1, "COM", "2051-03-11", "MV3", 1);
        movimentazione m = new movimentazione(BaseDati.ip, fx.negozi);
        // With brand MARCAM, the "DISPONIBILI" filter and cut-off 20510401, MV2 (stock 5, last
        // sold 10 March) is listed and MV3 (stock 0) is not.
        DataTable fermi = m.getMovimentazione("negozio1", "", "MARCAM", "", "", "DISPONIBILI", "20510401", "");
        Assert.Single(fermi.Select("codice='MV2'"));
        Assert.Empty(fermi.Select("codice='MV3'"));
        // With cut-off 20510301, which is before MV2's last sale on 10 March 2051, nothing is
        // returned.
        Assert.Empty(m.getMovimentazione("negozio1", "MV2", "", "", "", "", "20510301", "").Rows);
    }

    [Fact]
    public void Anagrafiche_di_supporto_dalla_sede_o_dal_negozio()
    {
        BaseDati.Esegui("npuntocassa", "insert into marche(marca) values ('MARCA SEDE')");
        BaseDati.Esegui("negozio2", "insert into marche(marca) values ('MARCA PDV')");
        BaseDati.Esegui("negozio2", "insert into famiglia(id,famiglia) values (77,'GRUPPO PDV')");
        BaseDati.Esegui("negozio2", "insert into categorie(categoria,id_famiglia) values ('SOTTO PDV',77)");
        BaseDati.Esegui("negozio2", "insert into anagrafica(codice,pi,ragionesociale,tipo) values ('FMV','0999','FORNITORE MV','fornitore')");
        BaseDati.Esegui("negozio2", "insert into articolo(codice,descrizione) values ('MVA','Articolo pdv')");
        // Without a third argument the lookups read the central schema.
        movimentazione sede = new movimentazione(BaseDati.ip, fx.negozi);
        Assert.Single(sede.getMarche().Select("marca='MARCA SEDE'"));
        // With "2" they read store negozio2, where the 'PDV' rows were seeded.
        movimentazione pdv = new movimentazione(BaseDati.ip, fx.negozi, "2");
        Assert.Single(pdv.getMarche().Select("marca='MARCA PDV'"));
        Assert.Single(pdv.getGruppo().Select("famiglia='GRUPPO PDV'"));
        Assert.Equal("SOTTO PDV", pdv.getSottogruppo("77").Rows[0]["categoria"]);
        Assert.Single(pdv.getFornitori().Select("pi='0999'"));
        Assert.Equal("Articolo pdv", pdv.getArticoloByCod("MVA").Rows[0]["descrizione"]);
        Assert.Equal("AZIENDA", pdv.getCodiceAzienda());
        // Removes only the family and subgroup rows again. The other rows inserted here stay.
        BaseDati.Esegui("negozio2", "delete from famiglia where id=77;delete from categorie where id_famiglia=77");
    }
}
