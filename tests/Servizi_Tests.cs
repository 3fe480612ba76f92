/*
 * Tests jobs that reach outside services. These cover a coded SQL block sent for synchronization,
 * an IMEI booking and its release mirrored on the central schema through the server URL, a sale on
 * an operator account moved to another shop as a new document, and a test e-mail. Outgoing SQL
 * blocks and messages end up as files in the folder held by cartella, which ricevuti reads back by
 * file name pattern.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AlraLix;
using AlraLix.zalrovia_pdv;
using Xunit;

/// <summary>Jobs that reach the outside servers, through the stand-ins that test.sh starts (stubs/servizi).</summary>
[Collection("db")]
public class Servizi_Tests
{
    const string cartella = "/tmp/alralix-servizi";
    const string url_server = "http://127.0.0.1:8081/Service_ZalroVia_Server.asmx";
    BaseDati fx;
    public Servizi_Tests(BaseDati f) { fx = f; }

    /// <summary>
    /// Returns the full text of every file in the folder whose name matches the pattern, such as
    /// "blocco_*.sql". The assertions therefore use Contains, so other matching files do not fail
    /// the check.
    /// </summary>
    static string[] ricevuti(string schema) { return Directory.GetFiles(cartella, schema).Select(File.ReadAllText).ToArray(); }

    [Fact]
    public void Blocco_sql_codificato_arriva_alla_sincronizzazione_e_viene_annotato()
    {
        // One statement, the marker "$PROVA;77$" and its two parts as separate arguments.
        new DB_Utility(BaseDati.ip, fx.negozi).scrivi_blocco_sqlcodificato(new List<string> { "update daticentri set email='blocco@prova.test'" }, "$PROVA;77$", "PROVA", "77");

        // The block's header joins the two parts, the local address and the marker with
        // semicolons, followed by the statements.
        Assert.Contains(ricevuti("blocco_*.sql"), b => b.Contains("PROVA;77;127.0.0.1;$PROVA;77$") && b.Contains("update daticentri set email='blocco@prova.test'"));
        // The update is seen in the shop schema, not only in the sent file.
        Assert.Equal("blocco@prova.test", BaseDati.Valore("negozio2", "select email from daticentri"));
        // count(*) comes back as a 64-bit integer, so the expected value is 2L for Assert.Equal to
        // match the boxed type. Exactly two rows carry the marker rewritten with [OK].
        Assert.Equal(2L, BaseDati.Valore("npuntocassa", "select count(*) from `sql` where `sql`='$PROVA;77;[OK]$'"));
    }

    [Fact]
    public void Imei_prenotato_e_sbloccato_anche_sul_server()
    {
        // The same free IMEI row (stato 1) must exist locally and centrally for the booking to be
        // mirrored.
        foreach (string s in new[] { "negozio1", "npuntocassa" })
            BaseDati.Esegui(s, "insert into imei_caricati(imei,codice,stato,id_doc,idcentro) values('350000000000077','ART77',1,1,1)");
        prenotazione_imei p = new prenotazione_imei(BaseDati.ip, "negozio1", false, fx.negozi);

        Assert.True(p.prenota_imei_locale("1", "ART77", "350000000000077", "5", "MARIO", url_server, 1));
        string id = BaseDati.Valore("negozio1", "select id from prenotazione_imei where imei_prenotato='350000000000077'").ToString();
        // Booking sets the central row's state to -1 and copies the local booking id there.
        Assert.Equal("-1", BaseDati.Valore("npuntocassa", "select stato from imei_caricati where imei='350000000000077'").ToString());
        Assert.Equal(id, BaseDati.Valore("npuntocassa", "select id from prenotazione_imei where imei_prenotato='350000000000077'").ToString());

        // Release takes the local booking id. The loop checks that both schemas end with the
        // booking flagged as released and the IMEI back to state 1.
        Assert.True(p.sblocca_imei(id, "350000000000077", "5", "MARIO", "1", "ART77", url_server));
        foreach (string s in new[] { "negozio1", "npuntocassa" })
        {
            Assert.Equal("1", BaseDati.Valore(s, "select prenotazione_sbloccata from prenotazione_imei where id=" + id).ToString());
            Assert.Equal("1", BaseDati.Valore(s, "select stato from imei_caricati where imei='350000000000077'").ToString());
        }
    }

    [Fact]
    public void Vendita_su_conto_operatore_passata_all_altro_negozio_con_il_documento()
    {
        BaseDati.Esegui("npuntocassa", "insert into tipo_movimenti(codice,descrizione,tipo,schermata,scarico,esistenza,dispo) values ('VAP','Vendita altro pdv','S','S','+','-','-')");
        foreach (string s in BaseDati.schemi)
        {
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione,iva) values ('ART88','RICARICA',22)");
            // Piggy bank 8801 is the operator account; the sale below puts 50 on it.
            BaseDati.Esegui(s, "insert into tabella_salvadanai(id,titolo,valore,galrotro) values (8801,'CONTO OPERATORE','+','1')");
        }
        // Sale document 88001 (type SC) in centre 1, with one row for ART88 and its 50 on the
        // account.
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento) values (88001,1,'SC')");
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,desc_articolo,codice_iva) values (88001,1,1,'ART88','RICARICA 50','22')");
        BaseDati.Esegui("negozio1", "insert into salvadanai_vendite(codiceordine,idcentro,id_riga,id_salvadanaio,valore) values (88001,1,1,8801,50)");

        // Moves sale 88001 of centre 1 to centre 2.
        new prenotazione_imei(BaseDati.ip, "negozio1", false, fx.negozi).trasferisci_vendita_altropdv("88001", "1", "2", "5", "MARIO", url_server, "", "VAP");

        // The source sale is flagged as transferred, and a VAP document appears whose row
        // description begins with the article code followed by the original description.
        Assert.Equal("1", BaseDati.Valore("negozio1", "select tr_altropdv from carscar where id=88001").ToString());
        DataTable doc = BaseDati.Leggi("negozio1", "select c.id,d.desc_articolo from carscar as c join dettagli_carscar as d on d.codiceordine=c.id and d.idcentro=c.idcentro where c.documento='VAP'");
        Assert.StartsWith("ART88 RICARICA 50", ((DataRow)Assert.Single(doc.Rows))["desc_articolo"].ToString());
    }

    [Fact]
    public void Posta_di_prova_arriva_al_server_smtp()
    {
        // An empty return means the test message was sent without error.
        Assert.Equal("", new email().sendMail_test("negozio@prova.test", "segreta", "465", "negozio", "smtp.prova.test", true, ""));

        // The stored message carries the fixed test text and the sender address.
        Assert.Contains(ricevuti("posta_*.eml"), m => m.Contains("TEST CONFIGURAZIONE E-MAIL") && m.Contains("negozio@prova.test"));
    }
}
