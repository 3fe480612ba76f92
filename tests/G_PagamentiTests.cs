/*
 * Checks two till-closing jobs. The first is a day's takings grouped by payment, using a payment
 * type added through configurazioni. The second is the invoice list of a closing built with French
 * texts.
 */
using System;
using System.Data;
using AlraLix;
using AlraLix.zalrovia_pdv;
using Xunit;

/// <summary>Takings of a shop's day by payment (pagamenti) and the French texts of the till closing (Traduzioni_lib-fr).</summary>
[Collection("db")]
public class G_PagamentiTests
{
    readonly BaseDati fx;
    public G_PagamentiTests(BaseDati fx) { this.fx = fx; E_Dati.Italiano(); }

    [Fact]
    public void Incassi_del_giorno_con_gli_altri_pagamenti_visibili_al_punto_vendita()
    {
        configurazioni conf = new configurazioni(BaseDati.ip, fx.negozi, fx.negozi);
        conf.inserimento_pagamento_("G97P", "Satispay G97", 0, "", "", "", true, "", "");
        // The sale is paid 15 with the new payment, on the same day that is later passed to
        // crea_oggetto_pagamento.
        E_Dati.Testata("negozio1", 97601, 1, "CO", "2061-08-02", "pagamento='altro pagamento',altro_pagamento='Satispay G97',totalepag=15");

        pagamenti p = conf.crea_oggetto_pagamento(BaseDati.ip, "negozio1", "NEGOZIO1", new DateTime(2061, 8, 2), 10, 20, 0, 0, 0, 0, 0, 0, 0, 45);

        // The detail row is keyed in upper case, even though the payment was added in mixed case.
        Assert.Equal(15.0, Convert.ToDouble(p.altri_pagamenti_dettaglio.Select("pagamento='SATISPAY G97'")[0]["totale"]));
        // contanti and totincassi echo the second and the last numeric arguments, 20 and 45.
        Assert.Equal("NEGOZIO1|20|45", p.nome_centro + "|" + p.contanti + "|" + p.totincassi);
    }

    [Fact]
    public void Elenco_fatture_della_chiusura_in_francese()
    {
        BaseDati.Esegui("negozio2", "insert into carscar set id=97651,idcentro=2,documento='FC',numerodoc='G97F',datadoc='2061-08-03',c_ragionesociale='DUPONT SARL',pi='01234567890'");
        E_Dati.Testata("negozio2", 97652, 2, "CO", "2061-08-03", "concluso='SI',idcarscar_doc=97651,fattura='1',data_movimento='2061-08-03 10:00:00',pagamento='CONTANTI',totalepag=122,totlordo=122");
        E_Dati.Riga("negozio2", 97652, 2, 1, "G97652", 1, 122, 0, "codice_iva='22',iva=22,scontrino='SI'");
        // The last argument selects the fr-FR texts.
        chiusura z = new chiusura(BaseDati.ip, "negozio2", false, false, "", "", "fr-FR");

        z.carica_dativendite("2061-08-01", "2061-08-31", false);

        // Row 0 holds the number of FC document 97651, which the sale links through idcarscar_doc.
        Assert.StartsWith("FACTURE N. G97F", z.dt_elenco_fatture.Rows[0]["codice"].ToString());
        Assert.Contains(" DU ", z.dt_elenco_fatture.Rows[0]["codice"].ToString());
        // Row 2 carries the TOTAL label in its sconto column.
        Assert.Equal("TOTAL", z.dt_elenco_fatture.Rows[2]["sconto"]);
    }
}
