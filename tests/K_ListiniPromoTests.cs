/*
 * Imports a subscription offer through listini_promo.importa_listino_abbonamento, given a table of
 * articles and a table of salvadanai, then reads back what the import wrote. The first id passed
 * becomes premi.id_promo_web and the second contributo_premio.id_sottopromo_web. Those two ids
 * lead to the contribution id, which keys the articoli_premi and articoli_premi_salvadanai rows.
 * One test checks the rows reach the shop schemas; the other imports twice and checks that nothing
 * is duplicated and decimals survive.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class K_ListiniPromoTests : B_Base
{
    public K_ListiniPromoTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Returns an empty table with string columns in the given order. Rows.Add fills columns by
    /// position, so the values in each row must follow this order.
    /// </summary>
    static DataTable Tabella(params string[] colonne)
    {
        DataTable t = new DataTable();
        foreach (string c in colonne) t.Columns.Add(c);
        return t;
    }

    [Fact]
    public void Offerta_abbonamento_importata_con_articoli_e_salvadanai_su_tutti_i_negozi()
    {
        DataTable articoli = Tabella("id", "codice", "tipo", "step", "principale", "imei", "scontrino", "sim", "fatturads", "richiedi_sempre_dati", "tel", "premio", "cliente_pda", "sconto", "upfront", "prezzo", "prezzo_dinamico", "vendita", "is_opzione", "min_step", "max_step", "titolo_step", "classificazioni_opzione");
        // A main article (principale 1, is_opzione 0) with upfront 49 and prezzo 199. Every value
        // is a string, as the columns are.
        articoli.Rows.Add("81511", "KAB1", "", "0", "1", "1", "1", "0", "0", "0", "1", "0", "0", "", "49", "199", "0", "1", "0", "0", "0", "", "");
        DataTable salvadanai = Tabella("id_artpremio", "idsalvadanaio", "valore", "codice");
        // Links salvadanaio 7, value 12, to the article row through id_artpremio, which repeats
        // the article row's id 81511.
        salvadanai.Rows.Add("81511", "7", "12", "KAB1");

        // The last argument is an empty table with columns id_vecchio and id_nuovo.
        new listini_promo(BaseDati.ip, fx.negozi, fx.negozi).importa_listino_abbonamento("81501", "81502", "Offerta K", "Listino K", "1", "01/01/2046", "31/12/2046", "02/01/2046", articoli, salvadanai, "1", "0", "0", "", false, false, Tabella("id_vecchio", "id_nuovo"));

        string premio = BaseDati.Valore("npuntocassa", "select id from premi where id_promo_web=81501").ToString();
        string contributo = BaseDati.Valore("npuntocassa", "select id from contributo_premio where id_sottopromo_web='81502' and id_premio=" + premio).ToString();
        // The upfront is read from negozio2 and the salvadanaio value from negozio1. The test
        // therefore expects the rows written to the shop schemas, not only to npuntocassa.
        Assert.Equal("49", BaseDati.Valore("negozio2", "select upfront from articoli_premi where codice='KAB1' and id_contributo=" + contributo).ToString());
        Assert.Equal(12m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select valore from articoli_premi_salvadanai where idsalvadanaio=7 and idcontributo=" + contributo)));
    }

    [Fact]
    public void Offerta_reimportata_tiene_le_opzioni_a_step_e_i_valori_decimali_dei_salvadanai()
    {
        DataTable articoli = Tabella("id", "codice", "tipo", "step", "principale", "imei", "scontrino", "sim", "fatturads", "richiedi_sempre_dati", "tel", "premio", "cliente_pda", "sconto", "upfront", "prezzo", "prezzo_dinamico", "vendita", "is_opzione", "min_step", "max_step", "titolo_step", "classificazioni_opzione");
        articoli.Rows.Add("81531", "KAB2", "", "0", "1", "1", "1", "0", "0", "0", "1", "0", "0", "", "49", "199", "0", "1", "0", "0", "0", "", "");
        // An option row (is_opzione 1) at step 2, with min_step 1, max_step 2 and the step title,
        // next to the main article.
        articoli.Rows.Add("81532", "KOPZ", "G", "2", "0", "0", "0", "0", "0", "0", "0", "0", "0", "", "5", "10", "0", "1", "1", "1", "2", "STEP 2", "");
        DataTable salvadanai = Tabella("id_artpremio", "idsalvadanaio", "codice");
        // valore is added last and typed decimal, so Rows.Add must put 12.5m after the three
        // string values.
        salvadanai.Columns.Add("valore", typeof(decimal));
        salvadanai.Rows.Add("81531", "7", "KAB2", 12.5m);

        // A second import with the same ids must update what the first one wrote. The count below
        // expects one KOPZ row, not two.
        for (int volta = 0; volta < 2; volta++)
            new listini_promo(BaseDati.ip, fx.negozi, fx.negozi).importa_listino_abbonamento("81530", "81533", "Offerta K2", "Listino K2", "1", "01/01/2046", "31/12/2046", "02/01/2046", articoli, salvadanai, "1", "0", "0", "", false, false, Tabella("id_vecchio", "id_nuovo"));

        string premio = BaseDati.Valore("npuntocassa", "select id from premi where id_promo_web=81530").ToString();
        string contributo = BaseDati.Valore("npuntocassa", "select id from contributo_premio where id_sottopromo_web='81533' and id_premio=" + premio).ToString();
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from articoli_premi where codice='KOPZ' and id_contributo=" + contributo)));
        // Expects 12.5 with its fraction kept after two imports, not a rounded integer.
        Assert.Equal(12.5m, Convert.ToDecimal(BaseDati.Valore("npuntocassa", "select valore from articoli_premi_salvadanai where idsalvadanaio=7 and idcontributo=" + contributo)));
    }
}
