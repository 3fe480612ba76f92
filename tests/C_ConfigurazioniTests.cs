/*
 * Tests configurazioni, which maintains shared lookup tables both centrally and in the shops.
 * These cover VAT rates, payments and instalments, units, bank accounts, ledger causals, movement
 * types, till buttons and landing-page setups. Each test creates records through the library and
 * reads them back, either with its loaders or straight from a shop schema. The checks confirm that
 * each write reached negozio1 or negozio2 and that flag columns come back as display text such as
 * NO, SI or True.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class C_ConfigurazioniTests
{
    readonly BaseDati fx;
    public C_ConfigurazioniTests(BaseDati fx) { this.fx = fx; }

    configurazioni Conf() { return new configurazioni(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Aliquote_iva_inserite_e_modificate_anche_nei_negozi()
    {
        configurazioni c = Conf();
        // V99 is inserted, then updated to rate 10 and not visible. It must show up in negozio2's
        // table with the new wording and with visibile read as NO.
        Assert.Equal(1, c.inserimento_aliquote_iva("V99", "22", 1, "IVA 22", "", 0));
        Assert.True(c.codiceIvaEsistente("V99"));
        Assert.Equal(1, c.update_aliquote_iva("V99", "V99", "10", 0, "IVA 10", "N4", 1));
        DataRow r = c.carica_aliquote_iva(fx.negozio2).Select("codice='V99'")[0];
        Assert.Equal("IVA 10", r["dicitura"]);
        Assert.Equal("NO", r["visibile"]);
    }

    [Fact]
    public void Pagamenti_con_conto_predefinito_e_rate()
    {
        configurazioni c = Conf();
        // The account is seeded centrally so that carica_pagamenti can show its description in
        // place of the id 7701 given to the insert.
        Esegui("npuntocassa", "insert into tabella_conti(id,descrizione) values (7701,'BANCA PAGAMENTI')");
        Assert.Equal(1, c.inserimento_pagamento_("P77", "BONIFICO 30GG", 1, "B", "7701", "", true, "MP05", "BONIFICO"));
        Assert.True(c.PagamentoEsistente("", "BONIFICO 30GG"));
        DataRow r = c.carica_pagamenti().Select("codice='P77'")[0];
        Assert.Equal("BANCA PAGAMENTI", r["conto"]);
        Assert.Equal(1, c.inserimento_rate_pagamento_("P77", "30"));
        // The update passes an empty account and a new description, which is checked in negozio2.
        // After deletion, neither the code nor the new description must be found.
        Assert.Equal(1, c.update_pagamento("P77", "P77", "BONIFICO 60GG", 1, "B", "", "", false, "MP05", "BONIFICO"));
        Assert.Equal("BONIFICO 60GG", N2("select pagamento from tabella_pagamenti where codice='P77'"));
        c.elimina_pagamento("P77");
        Assert.False(c.PagamentoEsistente("P77", "BONIFICO 60GG"));
    }

    [Fact]
    public void Unita_di_misura_con_lo_stesso_id_nei_negozi()
    {
        configurazioni c = Conf();
        c.inserimento_UM("CARTONE");
        // The id assigned to the new unit is read back through the loader and then used against
        // both shops, so the unit must carry the same id everywhere.
        string id = c.carica_UM().Select("um='CARTONE'")[0]["codice"].ToString();
        Assert.Equal("CARTONE", N1("select um from tabella_um where id=" + id));
        Assert.Equal(1, c.update_UM(id, "SCATOLA"));
        Assert.Equal("SCATOLA", N2("select um from tabella_um where id=" + id));
    }

    [Fact]
    public void Conti_causali_di_prima_nota_e_tipi_movimento()
    {
        configurazioni c = Conf();
        c.inserimento_conti("CASSA SEDE", "IT00X");
        // The new account is found by description to get its id, which the update then uses to
        // change the IBAN.
        DataRow conto = c.carica_conti().Select("descrizione='CASSA SEDE'")[0];
        Assert.Equal(1, c.update_conti(conto["id"].ToString(), "CASSA SEDE", "IT99Y"));
        Assert.Equal("IT99Y", c.carica_conti().Select("descrizione='CASSA SEDE'")[0]["iban"]);

        c.inserimento_causali_primanota("INC77", "INCASSO CLIENTE", "C", "D");
        Assert.True(c.codicecausali_primanotaEsiste("INC77"));
        // Causal type C must come back as CLIENTE in the loader.
        Assert.Equal("CLIENTE", c.carica_causali_primanota().Select("codice='INC77'")[0]["tipo"]);

        Esegui("npuntocassa", "insert into tipo_movimenti(codice,descrizione) values ('TM7','MOVIMENTO 7')");
        // The movement type is seeded centrally first. After the update, the loader is expected to
        // show causale VENDITA, fatt_elettronica as SI and the automatic flag as NO.
        Assert.Equal(1, c.update_tipi_movimento("TM7", "", "VENDITA", "", "1", "0"));
        DataRow tm = c.carica_tipi_movimento_().Select("codice='TM7'")[0];
        Assert.Equal("VENDITA", tm["causale"]);
        Assert.Equal("SI", tm["fatt_elettronica"]);
        Assert.Equal("NO", tm["fatt_elettronica_automatica"]);
    }

    [Fact]
    public void Pulsanti_di_cassa_per_negozio_e_copia()
    {
        configurazioni c = Conf();
        Esegui("npuntocassa", "insert into config_img(id,icona_pulsante) values (7801,'ricarica.png')");
        int id = 0;
        // The button references icon id 7801, which is seeded in config_img, and the id of the new
        // row comes back through ref.
        c.insert_elementi_grafica("RIC", "RICARICHE", "ART01", 1, "P", "7800", "7801", "1", ref id, "", 0);
        Assert.True(id > 0);
        DataTable dt = c.carica_elementi_grafica("7800", "1");
        Assert.Single(dt.Rows);
        // The loader must resolve the icon to its file name and return the article as valore and
        // visibile as True.
        Assert.Equal("ricarica.png", dt.Rows[0]["icona_pulsante"]);
        Assert.Equal("ART01", dt.Rows[0]["valore"]);
        Assert.Equal("True", dt.Rows[0]["visibile"].ToString());
        // Copying shop 1's layout to shop 2 must make the button available for idcentro 2 and also
        // write it in negozio2.
        c.copia_configurazionegrafica("1", "2");
        Assert.Equal("RICARICHE", c.carica_elementi_grafica("7800", "2").Rows[0]["txt"]);
        Assert.Equal(1L, Conta("negozio2", "config_grafica where idcentro='2' and index_padre=7800"));
        // A row with an empty idcentro is expected to be returned for shop 2 as well.
        Esegui("npuntocassa", "insert into config_grafica(nome,txt,idcentro,index_padre,visibile) values ('GEN','GENERICO','',7900,1)");
        Assert.Equal("GENERICO", c.carica_elementi_grafica("7900", "2").Rows[0]["txt"]);
    }

    [Fact]
    public void Configurazione_delle_landing_page()
    {
        Esegui("npuntocassa", "insert into liste_contatti(id,nome) values (7901,'LISTA LANDING')");
        configurazioni c = Conf();
        // The configuration for centre 1 and list 7901 must be read back with the shop name and
        // list name resolved.
        Assert.Equal(1, c.inserimento_configurazione_landingpage("1", "https://lp.example.org/api", "7901", "55", "FIBRA"));
        DataRow r = c.dammi_configurazione_landingpage().Select("id_lista=7901")[0];
        Assert.Equal("NEGOZIO1", r["centro"]);
        Assert.Equal("LISTA LANDING", r["lista"]);
        string id = r["id"].ToString();
        // Updating to centre 2 must switch the resolved name to NEGOZIO2, and deleting by id must
        // remove it from the list view.
        Assert.Equal(1, c.update_configurazione_landingpage(id, "2", "https://lp.example.org/api", "7901", "56", "MOBILE"));
        Assert.Equal("NEGOZIO2", c.dammi_configurazione_landingpage().Select("id=" + id)[0]["centro"]);
        c.elimina_configurazione_landingpage(new List<string> { id });
        Assert.Empty(c.get_configurazioni_liste_landingpage().Select("id=" + id));
    }
}
