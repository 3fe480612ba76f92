/*
 * Covers the configurazioni class on three kinds of settings: extra article fields, the till
 * button layout in config_grafica, and web targets with their savings pots and variants. Each test
 * gets a fresh instance through Conf. It checks both the tables the methods return and the rows
 * left in the shop schemas.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class O_ConfigurazioniTests
{
    readonly BaseDati fx;
    public O_ConfigurazioniTests(BaseDati fx) { this.fx = fx; }

    configurazioni Conf() { return new configurazioni(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Campo_articolo_aggiunto_rinominato_e_tolto_anche_nei_negozi()
    {
        configurazioni c = Conf();
        // inserimento_campoArt returns 1 for the one field written.
        Assert.Equal(1, c.inserimento_campoArt("O851", "COLORE"));
        Assert.True(c.codiceCampoArtEsistente("O851"));
        // update_campoArt takes the new code first and the old code second, so O851 becomes O852
        // with the new description.
        Assert.Equal(1, c.update_campoArt("O852", "O851", "COLORE SCOCCA"));
        Assert.Equal("COLORE SCOCCA", c.carica_campiArt().Select("codice='O852'")[0]["descrizione"]);
        Assert.Equal("COLORE SCOCCA", N2("select descrizione from tabella_campi_articolo where codice='O852'"));
        c.elimina_campoArt("O852");
        Assert.False(c.codiceCampoArtEsistente("O852"));
        // The like 'O85%' pattern covers both the old and the new code, so neither may remain in
        // negozio1.
        Assert.Equal(0L, Conta("negozio1", "tabella_campi_articolo where codice like 'O85%'"));
    }

    [Fact]
    public void Pulsante_di_cassa_spostato_e_inviato_al_negozio()
    {
        // 85061 is a menu ('M') under 85060 for idCentro '2'. 85062 is a button ('P') inside it
        // with value 10.
        Esegui("npuntocassa", "insert into config_grafica(id,nome,txt,valore,visibile,tipo,index_padre,id_icona,idCentro,check_pulsante) values (85061,'O RIC','RICARICHE',0,1,'M',85060,0,'2',0),(85062,'O R10','RICARICA 10',10,1,'P',85061,0,'',0)");
        configurazioni c = Conf();
        Assert.Equal(1, c.update_elementi_grafica("RICARICA DIECI", "10", 0, "P", "85062", "0", "", 1));
        Assert.Equal(1, c.update_idcentro_aggiuntivi_("85061", "2"));
        // The menu is moved to the new id 85063. The child is then found under 85063, so the
        // index_padre of its children follows the move.
        c.cambia_ordine_pulsante_grafico("85061", "O RIC", "85063");
        DataRow figlio = c.carica_elementi_grafica("85063", "2").Rows[0];
        Assert.Equal("RICARICA DIECI", figlio["txt"]);
        // visibile reads as False after the update, although the seeded row had 1.
        Assert.Equal("False", figlio["visibile"].ToString());

        // Sending the layout for centre '2' reaches negozio2 only. negozio1 gets none of the moved
        // rows.
        c.invia_configurazionegrafica_pdv("2");
        Assert.Equal("RICARICA DIECI", N2("select txt from config_grafica where index_padre=85063"));
        Assert.Equal(0L, Conta("negozio1", "config_grafica where index_padre=85063"));
    }

    [Fact]
    public void Target_web_abilitati_con_salvadanai_e_varianti()
    {
        Esegui("npuntocassa", "insert into tabella_targetweb_abilitati(id,id_tipologia_target) values (85071,851),(85072,851)");
        Esegui("npuntocassa", "insert into tabella_targetweb_associazionesalvadanai(id_targetabilitato,salvadanaio_web,salvadanaio_interno) values (85071,'WEB O','INTERNO O')");
        Esegui("npuntocassa", "insert into tabella_targetweb_varianti(id,variante,tipo) values (85073,'VARIANTE O','FISSO')");
        // Variant 85073 is enabled for pdv '2' and pdv '99', yet only one row is expected back.
        // Pdv 2 picks up the fte set on its daticentri row.
        Esegui("npuntocassa", "insert into tabella_targetweb_variantiabilitate(pdv,variante,tipologia) values ('2',85073,851),('99',85073,851)");
        configurazioni c = Conf();
        // Two enabled rows share tipologia 851, and the list must hold 851 once.
        Assert.Single(c.dammi_targetweb_abilitati().FindAll(t => t == "851"));
        Assert.Equal("INTERNO O", c.dammi_salvadanai_abilitati_targetweb().Select("web='WEB O'")[0]["interno"]);
        Esegui("npuntocassa", "update daticentri set fte=2.5 where numcodice=2");
        DataRow v = Assert.Single(c.dammi_varianti_abilitati_targetweb().Select("variante=85073"));
        Assert.Equal("FISSO", v["tipo"]);
        // fte is compared as the decimal 2.5m, so the row must hold a boxed decimal.
        Assert.Equal(2.5m, v["fte"]);
    }
}
