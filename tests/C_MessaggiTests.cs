/*
 * Checks the messaging features against the shared test databases: SMS saving and listing,
 * shop-side SMS queuing and logging, forbidden-word checks on SMS text, the transfer e-mail body,
 * and WhatsApp message setup, sending, instance change, unread chats and reconnection counters.
 * Each test builds its own rows through `Esegui` or the classes under test, then reads them back
 * across the central `npuntocassa` schema and the `negozio1`/`negozio2` shop schemas. The tests
 * share one `BaseDati` fixture, so rows one test leaves behind are still there for later tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

/// <summary>
/// xUnit runs every class in the "db" collection one after another and gives them the same fixture,
/// so tests never write to the shared schemas at the same time.
/// </summary>
[Collection("db")]
public class C_MessaggiTests
{
    readonly BaseDati fx;
    public C_MessaggiTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Builds an SMS with a fixed send time, fixed text and `Esito` 1, plus one detail per number,
    /// each with `Idcentro` 1; two numbers give two details, which is the count the first test
    /// checks.
    /// </summary>
    static InvioSMS Sms(string titolo, params string[] numeri)
    {
        InvioSMS s = new InvioSMS();
        s.Data_invio = new DateTime(2024, 6, 1, 10, 30, 0);
        s.Titolo = titolo; s.Testo = "Il tuo telefono e' pronto"; s.Esito = 1;
        s.Dettagli = new List<SMSDettagli>();
        foreach (string n in numeri) s.Dettagli.Add(new SMSDettagli() { Numero = n, Idcentro = 1 });
        return s;
    }

    [Fact]
    public void Sms_registrati_in_sede_e_nel_negozio_ed_elencati()
    {
        // Saved with an empty shop name and flags true/false; reading it back through `Elenco` by
        // title expects both numbers as details.
        new SMSController(ip, fx.negozi, "").Salva(Sms("PROMO ESTATE", "3391000001", "3391000002"), true, false);
        InvioSMS letto = new SMSController(ip, fx.negozi, "").Elenco().Find(i => i.Titolo == "PROMO ESTATE");
        Assert.Equal(2, letto.Dettagli.Count);

        // Saved from `negozio2` with the flags swapped to false/true; it is expected exactly once
        // in the assistance listing read from the central controller.
        new SMSController(ip, fx.negozi, "negozio2").Salva(Sms("RITIRO ASSISTENZA", "3391000003"), false, true);
        List<InvioSMS> assistenze = new SMSController(ip, fx.negozi, "").ElencoSmSAssistenze();
        Assert.Single(assistenze.FindAll(i => i.Titolo == "RITIRO ASSISTENZA"));
    }

    [Fact]
    public void Sms_dal_negozio_in_coda_per_la_sede()
    {
        // The shop-side call should leave one detail row in `negozio1` and one statement in the
        // shop's `sql` table that mentions the number and still has `eseguito='NO'`.
        Assert.True(new Log_Sms().salvaLog_InvioSMS_pdv("AVVISO", "Ordine arrivato", "1", "3392000001", ip, "negozio1", "1"));
        Assert.Equal(1L, Conta("negozio1", "dettagli_invio_sms where numero='3392000001'"));
        Assert.Equal(1L, Conta("negozio1", "`sql` where `sql` like '%3392000001%' and eseguito='NO'"));
        // `ScriviLog` is static and writes its message to `log_sms` in the central schema, where
        // the next check looks for it.
        Log_Sms.ScriviLog(ip, "INVIO FALLITO 3392000001");
        Assert.Equal(1L, Conta("npuntocassa", "log_sms where msg='INVIO FALLITO 3392000001'"));
    }

    [Fact]
    public void Testo_sms_con_parole_vietate()
    {
        SMSController s = new SMSController(ip, fx.negozi, "");
        Assert.True(s.verifica_testo_sms("Il tuo telefono e' pronto"));
        // A text containing a forbidden word must be rejected, while the plain readiness text
        // above passes.
        Assert.False(s.verifica_testo_sms("paga con postepay"));
    }

    [Fact]
    public void Testo_della_mail_di_trasferimento()
    {
        documento doc = new documento(ip, fx.negozi, fx.negozi);
        doc.mag_A = "NEGOZIO2"; doc.numero = "15";
        dettagli_doc riga = new dettagli_doc(fx.negozi, ip);
        riga.cod_articolo = "ART9"; riga.descrizione = "CUSTODIA"; riga.QTA = 3;
        doc.dettagli.Add(riga);
        // The body must name the destination shop taken from `mag_A`, and give each line as an
        // HTML row holding code, description and quantity (3).
        string testo = new email().dammi_testo_mail_trasferimento_uscita(doc, "T-7");
        Assert.Contains("PER IL PUNTO VENDITA DI NEGOZIO2", testo);
        Assert.Contains("<tr><td>ART9</TD><TD>CUSTODIA</TD><TD>3</TD></tr>", testo);
    }

    [Fact]
    public void Messaggi_whatsapp_configurati_e_inviati()
    {
        // The list must exist first, so that the sent-message read can return its name in the
        // `lista` column.
        Esegui("npuntocassa", "insert into liste_contatti(id,nome) values (7401,'LISTA WHATSAPP')");
        whatsapp w = new whatsapp(ip, fx.negozi, fx.negozi);
        int id = w.insert_messaggio_whatsapp("BENVENUTO", "Ciao!", "B", "7401", "LISTA WHATSAPP", "1", "2024-01-01", "2030-01-01", "1", "NEGOZIO1");
        // The update returns 1 when it changes the one configured row; the new text is then read
        // back by id.
        Assert.Equal(1, w.update_messaggio_whatsapp(id.ToString(), "BENVENUTO", "Ciao, benvenuto!", "B", "7401", "LISTA WHATSAPP", "1", "2024-01-01", "2030-01-01", "1", "NEGOZIO1"));
        Assert.Equal("Ciao, benvenuto!", N1("select messaggio from messaggi_whatsapp_config where id=" + id));

        DataTable da_inviare = new DataTable();
        // The column names must match the ones `inserisci_messaggi_statement_multiplo` reads; all
        // values go in as strings.
        foreach (string c in new[] { "id_messaggio", "id_lista", "idcentro", "numero", "inviato", "messaggio" }) da_inviare.Columns.Add(c);
        da_inviare.Rows.Add(id.ToString(), "7401", "1", "3393000001", "0", "Ciao, benvenuto!");
        w.inserisci_messaggi_statement_multiplo(da_inviare, false);
        DataTable inviati = w.get_messaggi_whatsapp(0, id.ToString());
        Assert.Single(inviati.Rows);
        Assert.Equal("LISTA WHATSAPP", inviati.Rows[0]["lista"]);
        // Sending also adds a row for the number to the welcome-message log in the central schema.
        Assert.Equal(1L, Conta("npuntocassa", "tabella_log_messaggio_benvenuto where numero='3393000001'"));
    }

    [Fact]
    public void Istanza_whatsapp_del_negozio_cambiata()
    {
        // Every schema starts with the old instance on centre 1; `aggiorna_whatsapp_id` must
        // report 1 and leave the new value behind.
        foreach (string s in schemi)
            Esegui(s, "update daticentri set config_whatsapp='ISTANZA-OLD' where numcodice=1");
        whatsapp w = new whatsapp(ip, fx.negozi, fx.negozi);
        Assert.Equal(1, w.aggiorna_whatsapp_id("ISTANZA-NEW", "ISTANZA-OLD"));
        Assert.Equal("ISTANZA-NEW", N1("select config_whatsapp from daticentri where numcodice=1"));
        // When the first argument does not match, `aggiorna_id` is expected to return false.
        Assert.False(w.aggiorna_id("sbagliata", "ISTANZA-NEW", "ISTANZA-X"));
    }

    [Fact]
    public void Chat_whatsapp_da_leggere()
    {
        // Two unread messages from one number fall after the cutoff day; the third is already read
        // and older, so it is left out of both result tables.
        Esegui("negozio2", "insert into mess_whatsapp_chat(numero_interlocutore,data_ora_messaggio,inviato,letto,testo) values ('3394000001','2024-06-01 09:00:00',0,0,'Salve'),('3394000001','2024-06-01 09:05:00',0,0,'Ci siete?'),('3394000002','2024-05-01 09:00:00',0,1,'Grazie')");
        DataSet ds = new whatsapp("negozio2", ip).dammi_conversazioni_daleggere("2024-05-31");
        DataTable interlocutori = ds.Tables["INTERLOCUTORI"];
        Assert.Equal("3394000001", interlocutori.Rows[0]["numero_interlocutore"]);
        Assert.Equal(2, ds.Tables["MESSAGGI"].Rows.Count);
    }

    [Fact]
    public void Contatore_riconnessioni_whatsapp_del_negozio()
    {
        // Adds a `version` row only when the table is empty, so the counter save has a row in
        // place however earlier tests left the table.
        Esegui("negozio1", "insert into version(vultima) select '' from dual where not exists (select * from version)");
        whatsapp w = new whatsapp(ip, fx.negozi, fx.negozi);
        w.salva_contatore_riconnessioni_whatsapp(4, "negozio1", true);
        Assert.Equal(4, w.dammi_contatore_riconnessioni("negozio1"));
    }
}
