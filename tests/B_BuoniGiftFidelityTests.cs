/*
 * Tests for the voucher, gift card and fidelity classes, run against the shared "db" fixture. Each
 * test seeds rows straight into the central schema "npuntocassa" or the store schemas "negozio1"
 * and "negozio2" through BaseDati. It then drives one object through a lifecycle in a fixed order
 * and checks the outcome through the class's own readers and through raw queries on the schemas.
 * That shows which schema every operation writes to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

/// <summary>
/// Joining the "db" xUnit collection keeps these tests from running in parallel with the other
/// classes in that collection, which write to the same schemas.
/// </summary>
[Collection("db")]
public class B_BuoniGiftFidelityTests : B_Base
{
    public B_BuoniGiftFidelityTests(BaseDati fx) : base(fx) { }

    [Fact]
    public void Buono_configurato_nei_negozi_disattivato_ed_eliminato()
    {
        // The object gets the fixture's store list twice, as the other tests in this file do.
        buono b = new buono(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.True(b.crea_configurazione_buono("BUONO ESTATE", new DateTime(2030, 6, 1), new DateTime(2030, 8, 31), new List<int> { 1 }, 1,
            "", "", "", "", true, 0, null, null, "SCONTO", "Grazie", 1, "", false));
        // The configuration is read back as active on its first valid day for store 1, then picked
        // out by title, since the table can hold other configurations.
        DataRow conf = b.dammi_configurazione_buoni(new DateTime(2030, 6, 1), null, new List<int> { 1 }).Select("titolo='BUONO ESTATE'")[0];
        string id = conf["id"].ToString();
        // The list {1} of enabled stores is stored as a semicolon-terminated string, so one store
        // gives "1;".
        Assert.Equal("1;", conf["pdv_abilitati"].ToString());

        // The check looks at buoni_promozioni in the store schema: it turns true only once a row
        // there carries the configuration id as tipo_promozione.
        Assert.False(b.verifica_presenza_buoni_generati(id, new List<int> { 1 }));
        BaseDati.Esegui("negozio1", "insert into buoni_promozioni(tipo_promozione) values (" + id + ")");
        Assert.True(b.verifica_presenza_buoni_generati(id, new List<int> { 1 }));

        Assert.True(b.disattiva_configurazione_buono(id, "3", "mario", new List<int> { 1 }));
        Assert.Equal(DateTime.Today.AddDays(-1), Convert.ToDateTime(BaseDati.Valore("negozio1", "select attivo_al from configurazione_buoni where id=" + id)));
        // Deletion archives the row in the central configurazione_buoni_eliminati and removes it
        // from the store. MySQL count(*) comes back as a long, hence 0L.
        Assert.True(b.elimina_configurazione_buono(id, "3", "mario", new List<int> { 1 }));
        Assert.Equal("BUONO ESTATE", BaseDati.Valore("npuntocassa", "select titolo from configurazione_buoni_eliminati where id=" + id));
        Assert.Equal(0L, BaseDati.Valore("negozio1", "select count(*) from configurazione_buoni where id=" + id));
    }

    [Fact]
    public void Buono_sceglie_promozioni_e_sottopromozioni()
    {
        BaseDati.Esegui("npuntocassa", "insert into premi(id,titolo,target,visibile,data_dal,data_al) values (64881,'PROMO BUONI',0,'SI','20200101','20991231'),(64883,'PROMO NASCOSTA',0,'NO','20200101','20991231')");
        BaseDati.Esegui("npuntocassa", "insert into contributo_premio(id,id_premio,titolo,visibile) values (64882,64881,'SOTTO BUONI',1)");
        buono b = new buono(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.Single(b.dammi_promozioni(null, null).Select("id_promo=64881"));
        Assert.Empty(b.dammi_promozioni(null, null).Select("id_promo=64883"));
        DataRow[] sotto = b.dammi_sottopromozioni().Select("id_sottopromo=64882");
        // Each sub-promotion row carries the title of its parent premio, resolved through
        // id_premio.
        Assert.Equal("PROMO BUONI", sotto[0]["titolo_promo"]);
    }

    [Fact]
    public void GiftCard_attivata_spesa_ripristinata_e_annullata()
    {
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,magazzino) values (64911,1,'CO','15','20240301','NEGOZIO1')");
        BaseDati.Esegui("npuntocassa", "insert into giftcard_caricate(codart,idgiftcard,stato,idcentro_carico,id_doc_carico,valore,valore_residuo) values ('GC50','9900001000017',1,1,64910,50,50)");
        giftCard g = new giftCard(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.True(g.giftcard_vendibile("9900001000017"));
        Assert.Equal(-3m, g.dammi_saldo_giftcard("9900001000017"));
        Assert.True(g.attiva_giftcard("9900001000017", 64911, 1));
        Assert.Equal(50m, g.dammi_saldo_giftcard("9900001000017"));

        int mov = g.spendi_giftcard("9900001000017", 12.345m, 1);
        Assert.True(mov > 0);
        // 50 − 12.345 = 37.655, which reads back as 37.66.
        Assert.Equal(37.66m, g.dammi_saldo_giftcard("9900001000017"));
        g.aggiorna_vendita_giftcard("9900001000017", mov, 64911);
        DataTable movimenti = g.dammi_movimenti("9900001000017");
        // After aggiorna_vendita_giftcard, the movement shows the number '15' of the linked
        // document.
        Assert.Equal("15", movimenti.Rows[0]["numerodoc"].ToString());

        Assert.True(g.ripristino_credito_giftcard("9900001000017", 64911, 1));
        // Restoring credit adds back the unrounded 12.345 to the rounded 37.66, giving 50.005 and
        // not 50.
        Assert.Equal(50.005m, g.dammi_saldo_giftcard("9900001000017"));
        Assert.True(g.annulla_attivazione_giftcard("9900001000017", 3, "mario"));
        Assert.Equal(-3m, g.dammi_saldo_giftcard("9900001000017"));
    }

    [Fact]
    public void GiftCard_elenchi_ed_eliminazione()
    {
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,magazzino) values (64921,2,'BF','3','20240301','NEGOZIO2')");
        BaseDati.Esegui("npuntocassa", "insert into giftcard_caricate(codart,idgiftcard,stato,idcentro_carico,id_doc_carico,valore,valore_residuo) values ('GC92','92010',1,2,64921,25,25)");
        BaseDati.Esegui("negozio1", "insert into giftcard_caricate(codart,idgiftcard,stato) values ('GC92','92010',1)");
        giftCard g = new giftCard(BaseDati.ip, fx.negozi, fx.negozi);
        // The card's centre name is NEGOZIO2, the store of its load document 64921 (centre 2).
        Assert.Equal("NEGOZIO2", g.get_giftCard("GC92").Rows[0]["nomecentro"]);
        Assert.True(g.elimina_idGiftCardCaricate("92010", "64921"));
        Assert.Empty(g.get_giftCard("GC92").Rows);
        Assert.Equal(0L, BaseDati.Valore("negozio1", "select count(*) from giftcard_caricate where idgiftcard='92010'"));
    }

    [Fact]
    public void Fidelity_digitali_generate_salvate_e_assegnate()
    {
        AlraLix.fidelity f = new AlraLix.fidelity(BaseDati.ip, fx.negozi, fx.negozi);
        List<string> carte = f.genera_FidelityDigitali(2, "77");
        // The codes are prefix "77", a running number and a final digit that matches the EAN-13
        // check digit. For 770001000001, 7·1 + 7·3 + 1·3 + 1·3 = 34, so the digit is 6.
        Assert.Equal(new List<string> { "7700010000016", "7700010000023" }, carte);
        Assert.Equal(2, f.insertFidelityDigitali(carte));
        // Once two cards are saved, the next generated code continues at sequence 3. Generation
        // therefore reads the cards already stored.
        Assert.Equal("770001000003", f.genera_FidelityDigitali(1, "77")[0].Substring(0, 12));

        // Handing out a card returns one of the saved codes and marks it disponibile 'NO'.
        string assegnata = f.dammi_fidelitycard();
        Assert.Contains(assegnata, carte);
        Assert.Equal("NO", f.get_FidelityDigitali().Select("fidelity='" + assegnata + "'")[0]["disponibile"]);
    }

    [Fact]
    public void Fidelity_lista_della_promo_su_centrale_e_negozi()
    {
        AlraLix.fidelity f = new AlraLix.fidelity(BaseDati.ip, fx.negozi, fx.negozi);
        // The first call passes false and saves F1 and F2 for promo 4401.
        f.insertFidelityPromo(new List<AlraLix.fidelity> { new AlraLix.fidelity(BaseDati.ip, fx.negozi, fx.negozi) { codice_fidelity = "F1" }, new AlraLix.fidelity(BaseDati.ip, fx.negozi, fx.negozi) { codice_fidelity = "F2" } }, 4401, false);
        f.insertFidelityPromo(new List<AlraLix.fidelity> { new AlraLix.fidelity(BaseDati.ip, fx.negozi, fx.negozi) { codice_fidelity = "F3" } }, 4401, true);
        DataTable lista = f.get_FidelityPromo("4401");
        Assert.Equal("F3", lista.Rows[0]["fidelity"]);
        // After the second call with true, negozio2 holds only F3 for promo 4401, so F1 and F2 are
        // gone there.
        Assert.Equal("F3", BaseDati.Valore("negozio2", "select group_concat(fidelity) from liste_fidelity_promo where id_promo=4401"));
    }


    [Fact]
    public void GiftCard_caricate_in_magazzino_con_documento_di_carico()
    {
        BaseDati.Esegui("npuntocassa", "insert into tipo_movimenti(codice,descrizione,tipo,schermata,carico,esistenza,dispo) values ('CG','Carico gift','C','C','+','+','+')");
        foreach (string s in new[] { "npuntocassa", "negozio1" }) BaseDati.Esegui(s, "insert into articolo(codice,descrizione,prezzo,gift_card) values ('GC25','Gift 25',25,1);insert into magazzino(codice) values ('GC25')");
        giftCard g = new giftCard(BaseDati.ip, fx.negozi, fx.negozi);
        g.salva_carico_giftcard("1", "GC25", new List<string> { "93001", "93002" }, "3", "mario");
        DataTable carte = g.get_giftCard("GC25");
        Assert.Equal(2, carte.Rows.Count);
        Assert.True(g.giftcard_vendibile("93002"));
        Assert.Equal(2, Convert.ToInt32(BaseDati.Valore("negozio1", "select disponibilita from magazzino where codice='GC25'")));
    }}
