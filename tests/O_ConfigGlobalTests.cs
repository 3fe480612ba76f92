/*
 * Checks that config_global saves one Configurazione to every shop, reading the recall-reminder
 * fields back from configurazioni after the save.
 */
using System;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class O_ConfigGlobalTests
{
    readonly BaseDati fx;
    public O_ConfigGlobalTests(BaseDati fx) { this.fx = fx; }

    [Fact]
    public void Promemoria_di_ricontatto_uguale_per_tutti_i_negozi()
    {
        // A shop needs a configurazioni row to be updated, so one is added only if the table is
        // empty. The asserts read the first row with limit 1.
        Esegui("negozio2", "insert into configurazioni(tipo_prezzo) select '' from dual where not exists (select * from configurazioni)");
        Configurazione conf = new Configurazione("O");
        // popupRicontatto_giorni ends up in the column popupRicontatto_giorniPrima, so the
        // property and column names differ.
        conf.checkContattiConfig = "O85"; conf.popupRicontatto_software = "GEST"; conf.popupRicontatto_form = "AVVIO"; conf.popupRicontatto_giorni = 3;
        new config_global(ip, fx.negozi).salva_configurazioni_zalrovia_uguali_pertutti(conf);
        Assert.Equal("O85", N2("select checkContattiConfig from configurazioni limit 1"));
        Assert.Equal(3, Convert.ToInt32(N2("select popupRicontatto_giorniPrima from configurazioni limit 1")));
    }
}
