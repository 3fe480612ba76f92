using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class C_ConfigGlobalTests
{
    readonly BaseDati fx;
    public C_ConfigGlobalTests(BaseDati fx) { this.fx = fx; }

    config_global Conf() { return new config_global(BaseDati.ip, fx.negozi); }

    static void UnaRigaConfigurazioni(string schema, string valori)
    {
        BaseDati.Esegui(schema, "delete from configurazioni; insert into configurazioni set " + valori);
    }

    [Fact]
    public void Permessi_di_un_operatore_sul_gestionale()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_tag_pulsanti(tag,nome_pulsante) values ('BTN_CLIENTI','Clienti'),('BTN_TARGET','Target')");
        DataTable tag = new DataTable();
        tag.Columns.Add("tag");
        tag.Rows.Add("BTN_CLIENTI");
        tag.Rows.Add("BTN_TARGET");
        config_global c = Conf();
        Assert.True(c.salva_configurazioni_operatore_gestionale("71", tag));
        Assert.Equal(2, c.dammi_permessi_operatore("71").Rows.Count);
        Assert.Single(c.dammi_configurazione_gestionale_operatore("71").Select("nome_pulsante='Target'"));
        tag.Rows.RemoveAt(1);
        c.salva_configurazioni_operatore_gestionale("71", tag);
        Assert.Single(c.dammi_permessi_operatore("71").Rows);
        Assert.True(c.elimina_configurazione_operatore_gestionale("71"));
        Assert.Empty(c.dammi_permessi_operatore("71").Rows);
    }

    [Fact]
    public void Intestazione_del_negozio_e_tabella_cliente()
    {
        config_global c = Conf();
        c.salva_tabella_pdv(fx.negozio1, "insert into puntivendita(id,nome,indirizzo) values (501,'NEGOZIO UNO','VIA DEL CORSO 1')", "insert into puntivendita(id,nome,indirizzo) values (501,'NEGOZIO UNO','VIA DEL CORSO 1')");
        Assert.Single(c.carica_tabella_puntivendita_negozio(fx.negozio1).Select("nome='NEGOZIO UNO'"));
        Assert.Single(c.carica_tabella_puntivendita_negozio(null).Select("nome='NEGOZIO UNO'"));
        c.salva_tabella_customcliente(null, "insert into tabella_customcliente(tipo,entry_point) values ('X_TEST',3)");
        Assert.Equal(3, Convert.ToInt32(c.carica_tabella_customcliente(null).Select("tipo='X_TEST'")[0]["entry_point"]));
    }

    [Fact]
    public void Configurazione_letta_dalla_sede_e_dal_negozio()
    {
        UnaRigaConfigurazioni("npuntocassa", "multigestore=1,gestione_imei=1,whatsapp_license=3,crm_license=2,crm_max_lavorazioni_per_contatto=4,path_doc='DOC',link_3cx='https://pbx.example.org'");
        UnaRigaConfigurazioni("negozio2", "touch=1,lung_scontrino=42,email_destinatari='cassa@example.org'");
        BaseDati.Esegui("negozio2", "delete from version; insert into version(version_pdv,codice_installazione) values ('3.9.1','INST-2')");
        config_global c = Conf();
        Configurazione sede = c.carica_configurazione_npuntocassa();
        Assert.Equal(1, sede.Multigestore);
        Assert.Equal(3, sede.WhatsApp_licenze);
        Assert.Equal(4, sede.crm_numMax_lavorazioni_contatto);
        Assert.Equal("https://pbx.example.org", sede.crm_centralino);
        Configurazione pdv = c.carica_configurazione(fx.negozio2)[0];
        Assert.Equal(42, pdv.Lungscontrino);
        Assert.Equal("cassa@example.org", pdv.Emaildestinatari);
        Assert.Equal("3.9.1", c.getVersionPDV(fx.negozio2));
        Assert.Equal("INST-2", c.leggi_codice_installazione("negozio2"));
        Assert.Equal("NEGOZIO 1", c.carica_configurazione_daticentri(fx.negozio1)[0].Denominazione_fattura);
    }

    [Fact]
    public void Configurazione_del_negozio_salvata_dall_utente()
    {
        UnaRigaConfigurazioni("npuntocassa", "lung_scontrino=0");
        UnaRigaConfigurazioni("negozio1", "lung_scontrino=0");
        Configurazione conf = new Configurazione("test");
        conf.Lungscontrino = 40; conf.Touch = 1; conf.Emaildestinatari = "chiusure@example.org";
        Conf().salva_configurazioni_zalrovia_utente(conf, fx.negozio1, false);
        Assert.Equal(40, Convert.ToInt32(BaseDati.Valore("negozio1", "select lung_scontrino from configurazioni")));
        Assert.Equal("chiusure@example.org", BaseDati.Valore("npuntocassa", "select email_destinatari from configurazioni"));
    }

    [Fact]
    public void Configurazione_admin_scrive_i_conteggi_nel_negozio()
    {
        UnaRigaConfigurazioni("negozio2", "lung_scontrino=0");
        Configurazione conf = new Configurazione("test");
        conf.Lungscontrino = 40; conf.Numrowsnonfisc = 5; conf.Numcharrownonfisc = 48;
        Conf().___salva_configurazioni_zalrovia_admin(conf, fx.negozio2);
        DataRow r = BaseDati.Leggi("negozio2", "select lung_scontrino,NUM_ROWS_NON_FISC,NUM_CHAR_ROW_NON_FISC from configurazioni").Rows[0];
        Assert.Equal(40, Convert.ToInt32(r[0]));
        Assert.Equal(5, Convert.ToInt32(r[1]));
        Assert.Equal(48, Convert.ToInt32(r[2]));
    }

    [Fact]
    public void Tabelle_di_consultazione()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_iva(codice,aliquota,dicitura,visibile) values ('G1','4','IVA 4',1),('G2','5','IVA 5',0)");
        config_global c = Conf();
        Assert.Single(c.iva("1").Select("codice='G1'"));
        Assert.Empty(c.iva("1").Select("codice='G2'"));
        Assert.Single(c.iva("").Select("codice='G2'"));
        BaseDati.Esegui("npuntocassa", "insert into tabella_um(um) values ('BANCALE')");
        Assert.Single(c.um().Select("um='BANCALE'"));
    }
}
