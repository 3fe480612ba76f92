/*
 * Tests config_global, which reads and writes settings spread between the central schema and each
 * shop's own schema. The areas covered are operator permissions, shop header and custom tables,
 * the configurazioni row, version data and the VAT lookup. Tests that read configurazioni first
 * replace its content with one row through UnaRigaConfigurazioni, since other tests rewrite the
 * same table in the shared database.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class C_ConfigGlobalTests
{
    readonly BaseDati fx;
    public C_ConfigGlobalTests(BaseDati fx) { this.fx = fx; }

    config_global Conf() { return new config_global(ip, fx.negozi); }

    /// <summary>
    /// Empties configurazioni and inserts one row from a comma-separated column=value list. Columns
    /// left out take their defaults, so a read sees only the given values.
    /// </summary>
    static void UnaRigaConfigurazioni(string schema, string valori)
    {
        Esegui(schema, "delete from configurazioni; insert into configurazioni set " + valori);
    }

    [Fact]
    public void Permessi_di_un_operatore_sul_gestionale()
    {
        // Both tags are registered centrally with their button names, so the operator's saved
        // configuration can be matched by nome_pulsante.
        Esegui("npuntocassa", "insert into tabella_tag_pulsanti(tag,nome_pulsante) values ('BTN_CLIENTI','Clienti'),('BTN_TARGET','Target')");
        DataTable tag = new DataTable();
        tag.Columns.Add("tag");
        tag.Rows.Add("BTN_CLIENTI");
        tag.Rows.Add("BTN_TARGET");
        config_global c = Conf();
        Assert.True(c.salva_configurazioni_operatore_gestionale("71", tag));
        Assert.Single(c.dammi_configurazione_gestionale_operatore("71").Select("nome_pulsante='Target'"));
        tag.Rows.RemoveAt(1);
        // Saving again with only BTN_CLIENTI must replace the earlier set, leaving a single
        // permission instead of adding to it.
        c.salva_configurazioni_operatore_gestionale("71", tag);
        Assert.Single(c.dammi_permessi_operatore("71").Rows);
    }

    [Fact]
    public void Intestazione_del_negozio_e_tabella_cliente()
    {
        config_global c = Conf();
        // The same insert is given as both statements. The header must then be readable both for
        // negozio1 and with no shop given.
        c.salva_tabella_pdv(fx.negozio1, "insert into puntivendita(id,nome) values (501,'NEGOZIO UNO')", "insert into puntivendita(id,nome) values (501,'NEGOZIO UNO')");
        Assert.Single(c.carica_tabella_puntivendita_negozio(fx.negozio1).Select("nome='NEGOZIO UNO'"));
        Assert.Single(c.carica_tabella_puntivendita_negozio(null).Select("nome='NEGOZIO UNO'"));
        // Null is passed as the shop for both the write and the read of the custom-customer table,
        // and the entry_point of 3 must round-trip.
        c.salva_tabella_customcliente(null, "insert into tabella_customcliente(tipo,entry_point) values ('X_TEST',3)");
        Assert.Equal(3, Convert.ToInt32(c.carica_tabella_customcliente(null).Select("tipo='X_TEST'")[0]["entry_point"]));
    }

    [Fact]
    public void Configurazione_letta_dalla_sede_e_dal_negozio()
    {
        // The central and negozio2 rows hold different columns, so each read can be told apart.
        // The central read maps the licence count and switchboard link, and the shop read maps the
        // receipt length.
        UnaRigaConfigurazioni("npuntocassa", "whatsapp_license=3,link_3cx='https://pbx.example.org'");
        UnaRigaConfigurazioni("negozio2", "lung_scontrino=42");
        Esegui("negozio2", "delete from version; insert into version(version_pdv,codice_installazione) values ('3.9.1','INST-2')");
        config_global c = Conf();
        Configurazione sede = c.carica_configurazione_npuntocassa();
        Assert.Equal(3, sede.WhatsApp_licenze);
        Assert.Equal("https://pbx.example.org", sede.crm_centralino);
        Configurazione pdv = c.carica_configurazione(fx.negozio2)[0];
        Assert.Equal(42, pdv.Lungscontrino);
        // Version and installation code come from negozio2's version table, which was rewritten to
        // one row above.
        Assert.Equal("3.9.1", c.getVersionPDV(fx.negozio2));
        Assert.Equal("INST-2", c.leggi_codice_installazione("negozio2"));
        // The invoice name comes from the daticentri row that the fixture registered for NEGOZIO1.
        Assert.Equal("NEGOZIO 1", c.carica_configurazione_daticentri(fx.negozio1)[0].Denominazione_fattura);
    }

    [Fact]
    public void Configurazione_del_negozio_salvata_dall_utente()
    {
        // The receipt length is reset to 0 first, so reading 40 proves that the save wrote it. The
        // same call is expected to put the recipients' address into the central configurazioni.
        UnaRigaConfigurazioni("negozio1", "lung_scontrino=0");
        Configurazione conf = new Configurazione("test");
        conf.Lungscontrino = 40; conf.Touch = 1; conf.Emaildestinatari = "chiusure@example.org";
        Conf().salva_configurazioni_zalrovia_utente(conf, fx.negozio1, false);
        Assert.Equal(40, Convert.ToInt32(N1("select lung_scontrino from configurazioni")));
        Assert.Equal("chiusure@example.org", Sede("select email_destinatari from configurazioni"));
    }

    [Fact]
    public void Configurazione_admin_scrive_i_conteggi_nel_negozio()
    {
        UnaRigaConfigurazioni("negozio2", "lung_scontrino=0");
        Configurazione conf = new Configurazione("test");
        conf.Lungscontrino = 40; conf.Numrowsnonfisc = 5; conf.Numcharrownonfisc = 48;
        // The admin save is checked on three receipt counters, all read from negozio2's single
        // configurazioni row.
        Conf().___salva_configurazioni_zalrovia_admin(conf, fx.negozio2);
        DataRow r = Leggi("negozio2", "select lung_scontrino,NUM_ROWS_NON_FISC,NUM_CHAR_ROW_NON_FISC from configurazioni").Rows[0];
        Assert.Equal(40, Convert.ToInt32(r[0]));
        Assert.Equal(5, Convert.ToInt32(r[1]));
        Assert.Equal(48, Convert.ToInt32(r[2]));
    }

    [Fact]
    public void Tabelle_di_consultazione()
    {
        Esegui("npuntocassa", "insert into tabella_iva(codice,aliquota,dicitura,visibile) values ('G1','4','IVA 4',1),('G2','5','IVA 5',0)");
        config_global c = Conf();
        // G1 is seeded as visible and G2 as not. iva("1") must include the visible code, and
        // iva("") must include the hidden one.
        Assert.Single(c.iva("1").Select("codice='G1'"));
        Assert.Single(c.iva("").Select("codice='G2'"));
    }
}
