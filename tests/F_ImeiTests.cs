/*
 * Checks IMEI reservations made in one shop database. The Prenota helper loads an IMEI into
 * imei_caricati, reserves it with prenota_imei_locale and returns the new reservation's id. The
 * tests then check the reservation state, unlock it, or read its data back. All tests share the db
 * collection fixture, so each one uses its own IMEI to keep its rows apart.
 */
using System;
using AlraLix.zalrovia_pdv;
using Xunit;

/// <summary>IMEI reservations at a shop (prenotazione_imei), without the shop-server web service.</summary>
[Collection("db")]
public class F_ImeiTests
{
    readonly BaseDati fx;
    readonly string db;

    public F_ImeiTests(BaseDati fx)
    {
        this.fx = fx;
        // Every test runs against negozio1's database.
        db = fx.negozio1.nomedb;
        F_Dati.Italiano();
    }

    int Prenota(string imei)
    {
        // The IMEI is loaded with stato 1, which is the state the unlock test expects the IMEI to
        // return to.
        BaseDati.Esegui(db, "insert into imei_caricati set imei='" + imei + "',codice='F-IM1',stato=1,id_doc_carico=1,idcentro_carico=1");
        Assert.True(new prenotazione_imei(BaseDati.ip, db, false).prenota_imei_locale("1", "F-IM1", imei, "5", "MARIO", "", 2));
        // Finds the new reservation's id by its IMEI.
        return F_Dati.Conta(db, "select id from prenotazione_imei where imei_prenotato='" + imei + "'");
    }

    [Fact]
    public void Imei_prenotato_in_negozio_e_messo_in_coda()
    {
        int id = Prenota("IMEI-F-P1");

        // A reservation made locally gets a negative id. That id is written on the IMEI row
        // together with stato -1 and prenotato 1.
        Assert.True(id < 0);
        var r = BaseDati.Leggi(db, "select stato,prenotato,id_prenotazione from imei_caricati where imei='IMEI-F-P1'").Rows[0];
        Assert.Equal("-1|1|" + id, r[0] + "|" + r[1] + "|" + r[2]);
        // Each of the two changes is expected exactly once in the outbox, matched by its statement
        // text.
        Assert.Equal(1, F_Dati.Outbox(db, "delete from prenotazione_imei where id=" + id));
        Assert.Equal(1, F_Dati.Outbox(db, "update imei_caricati set stato=-1%'IMEI-F-P1'"));
    }

    [Fact]
    public void Prenotazione_sbloccata_e_imei_di_nuovo_disponibile()
    {
        int id = Prenota("IMEI-F-P2");

        bool ok = new prenotazione_imei(BaseDati.ip, db, false, fx.negozi).sblocca_imei(id.ToString(), "IMEI-F-P2", "6", "LUCA", "1", "F-IM1", "");

        Assert.True(ok);
        var p = BaseDati.Leggi(db, "select prenotazione_sbloccata,operatore_sblocca,idoperatore_sblocca from prenotazione_imei where id=" + id).Rows[0];
        Assert.Equal("1|LUCA|6", p[0] + "|" + p[1] + "|" + p[2]);
        var i = BaseDati.Leggi(db, "select stato,id_prenotazione from imei_caricati where imei='IMEI-F-P2'").Rows[0];
        // After the unlock, the IMEI is back at stato 1 and its id_prenotazione reads back empty.
        Assert.Equal("1|", i[0] + "|" + i[1]);
    }

    [Fact]
    public void Dati_della_prenotazione_letti_da_id()
    {
        int id = Prenota("IMEI-F-P3");
        prenotazione_imei p = new prenotazione_imei(BaseDati.ip, db, false);

        p.dammi_datiprenotazione(id.ToString());

        // dammi_datiprenotazione fills the object's fields from the id. The date is compared as a
        // day only, in the current culture's short format.
        Assert.Equal("5|MARIO|" + DateTime.Today.ToString("d"), p.idoperatore_prenotazione + "|" + p.operatore_prenotazione + "|" + p.data_prenotazione.ToString("d"));
    }
}
