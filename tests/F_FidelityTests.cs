/*
 * Checks the fidelity service that links loyalty cards to contacts at negozio1. It covers saving
 * one or several links, removing a link, finding links by contact or by card, and reading a
 * contact's lists from npuntocassa or from the shop. One fidelity instance acts as the service
 * while others built by Carta carry the data. Results are read from liste_fidelity_contatti in
 * both schemas and from the outbox.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix.zalrovia_pdv;
using Xunit;

/// <summary>Links between loyalty cards and contacts kept at the shop (zalrovia_pdv.fidelity).</summary>
[Collection("db")]
public class F_FidelityTests
{
    readonly BaseDati fx;
    readonly string db;

    public F_FidelityTests(BaseDati fx)
    {
        this.fx = fx;
        db = fx.negozio1.nomedb;
        F_Dati.Italiano();
    }

    fidelity Carta(string card, string idcontatto)
    {
        // Every card built here shares centre, warehouse and operator; only the card number and
        // contact differ.
        return new fidelity(BaseDati.ip, db) { fidelityCard = card, id_contatto = idcontatto, idcentro_contatto = "1", idcentro = "1", magazzino = fx.negozio1.magazzino, operatore = "MARIO" };
    }

    [Fact]
    public void Carta_associata_al_contatto_anche_nella_copia_centrale()
    {
        fidelity f = Carta("F-CARD-01", "701");
        // After saving with true the link has an id and is already present in npuntocassa under
        // the same id.
        new fidelity(BaseDati.ip, db).salva_associazione_fidelity_clienteProfessi(true, f);

        Assert.True(f.id > 0);
        Assert.Equal("701", BaseDati.Valore(db, "select idcontatto from liste_fidelity_contatti where id=" + f.id + " and fidelity='F-CARD-01'").ToString());
        Assert.Equal("F-CARD-01", BaseDati.Valore("npuntocassa", "select fidelity from liste_fidelity_contatti where id=" + f.id + " and idcentro=1"));
    }

    [Fact]
    public void Elenco_di_carte_associate_e_messe_in_coda()
    {
        List<fidelity> carte = new List<fidelity> { Carta("F-CARD-11", "711"), Carta("F-CARD-12", "711") };
        new fidelity(BaseDati.ip, db).salva_associazione_elencofidelity_clienteProfessi(false, carte);

        // Saving a list assigns consecutive ids in list order.
        Assert.True(carte[0].id > 0 && carte[1].id == carte[0].id + 1);
        Assert.Equal(2, F_Dati.Conta(db, "select count(*) from liste_fidelity_contatti where idcontatto=711"));
        // With false the central copy is only queued, one npuntocassa insert per card.
        Assert.Equal(1, F_Dati.Outbox(db, "INSERT INTO npuntocassa.liste_fidelity_contatti%'F-CARD-12'"));
        // The unqualified pattern does not match the npuntocassa inserts. The 'F-CARD-1 prefix
        // covers both cards, so 2 means one shop-table insert per card.
        Assert.Equal(2, F_Dati.Outbox(db, "INSERT INTO liste_fidelity_contatti%'F-CARD-1"));
    }

    [Fact]
    public void Associazione_rimossa()
    {
        fidelity servizio = new fidelity(BaseDati.ip, db);
        fidelity f = Carta("F-CARD-21", "721");
        servizio.salva_associazione_fidelity_clienteProfessi(false, f);

        // Removal uses a new object without an id; the link is found by card.
        servizio.elimina_associazione_fidelity_clienteProfessi(false, Carta("F-CARD-21", "721"));

        Assert.Equal(0, F_Dati.Conta(db, "select count(*) from liste_fidelity_contatti where fidelity='F-CARD-21'"));
        Assert.Equal(1, F_Dati.Outbox(db, "delete from npuntocassa.liste_fidelity_contatti where fidelity='F-CARD-21'"));
    }

    [Fact]
    public void Associazioni_cercate_per_contatto_e_per_carta()
    {
        fidelity servizio = new fidelity(BaseDati.ip, db);
        servizio.salva_associazione_elencofidelity_clienteProfessi(false, new List<fidelity> { Carta("F-CARD-31", "731"), Carta("F-CARD-32", "731"), Carta("F-CARD-33", "732") });

        // Contact 731 has two cards; card F-CARD-33 belongs only to contact 732.
        DataTable per_contatto = servizio.get_associazione_fidelity_clienteProfessi("731", "1");
        DataTable per_carta = servizio.get_fidelityContattiPro_byFidelity("F-CARD-33");

        Assert.Equal(2, per_contatto.Rows.Count);
        Assert.Single(per_carta.Rows);
        Assert.Equal("732", per_carta.Rows[0]["idcontatto"].ToString());
    }

    [Fact]
    public void Liste_del_contatto_dal_centrale_o_dal_negozio()
    {
        foreach (string schema in new[] { "npuntocassa", db })
        {
            // The same list id goes into both schemas with different names, so the result shows
            // which source was read.
            BaseDati.Esegui(schema, "insert into liste_contatti set id=741,nome='LISTA " + schema + "'");
            BaseDati.Esegui(schema, "insert into liste_contatti_estrazioni set id_lista=741,id_contatto=741,idcentro_contatto=1");
        }
        fidelity servizio = new fidelity(BaseDati.ip, db);

        // Empty ip and database read the central copy; the shop's ip and database read the shop's
        // copy.
        DataTable centrale = servizio.get_lista_by_cliente("741", "1", "", "");
        DataTable negozio = servizio.get_lista_by_cliente("741", "1", BaseDati.ip, db);

        Assert.Equal("LISTA npuntocassa", centrale.Rows[0]["nome"]);
        Assert.Equal("LISTA " + db, negozio.Rows[0]["nome"]);
        Assert.Equal("LISTECONTATTI", centrale.TableName);
    }
}
