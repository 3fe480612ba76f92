/*
 * Checks price-list handling across the central schema and every shop schema. One path is the
 * automatic import, which reads lists, offers and piggy-bank values from the listini_zalrovia
 * schema according to a per-operator config row. It must update prices, create missing articles,
 * record changes and stay idempotent on a second run. Another path is a manually built list, which
 * records previous prices and costs, stores extra EAN codes and fails on an article without VAT.
 * The last path creates an empty list and deletes it everywhere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlraLix;
using Xunit;
using static P_ArticoliMagazzinoTests;

/// <summary>Price lists: the automatic import from the operators' server (stand-in LISTINI_ZALROVIA.asmx) and the manual list.</summary>
[Collection("db")]
public class T_ListiniWebTests : B_Base
{
    public T_ListiniWebTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Seeds an article with price 99 and cost 50 in every schema, so later changes have a previous
    /// value to record.
    /// </summary>
    static void Articolo(string codice)
    {
        foreach (string s in BaseDati.schemi)
            Scrivi(s, "insert into articolo(codice,descrizione,prezzo,costoultimo) values (@p0,'TELEFONO T',99,50);insert into magazzino(codice) values (@p0)", codice);
    }

    [Fact]
    public void T_Import_automatico_porta_listini_e_offerta_in_centrale_e_nei_negozi_una_volta()
    {
        Articolo("T91001");
        // Two lists for the same operator; ids 91001 and 91002 matter for the last-id check below.
        Scrivi("listini_zalrovia", "insert into listini(id,operatore,tipo,titolo,valido_dal) values (91001,'GALROTRO','T TELEFONI','T LISTINO TELEFONI',curdate()),(91002,'GALROTRO','T ACCESSORI','T LISTINO ACCESSORI',curdate())");
        // T91001 exists already and gets a new price, while T91002 is new and must be created.
        Scrivi("listini_zalrovia", "insert into dettagli_listini(id_listino,Codice,ean,Descrizione,costo,Prezzo,street_price,famiglia,Categoria,marca) values " +
            "(91001,'T91001','','TELEFONO T',60,129.90,149,'T TELEFONIA','T SMARTPHONE','T MARCA'),(91002,'T91002','8091002','COVER T',2,9.90,12,'T ACCESSORI','T COVER','T MARCA')");
        // Updated one hour ago, so it falls inside the 30-day window configured below.
        Scrivi("listini_zalrovia", "insert into offerte(id,operatore,id_promo,titolo_promo,titolo,dal_promo,al_promo,data_aggiornamento,visibile) values (91003,'GALROTRO',91004,'T PROMO','T OFFERTA',curdate(),'2046-12-31',@p0,1)", DateTime.Now.AddHours(-1));
        Scrivi("listini_zalrovia", "insert into articoli_offerte(id,id_offerta,codice,upfront,prezzo) values (91005,91003,'T91001','49','199')");
        Scrivi("listini_zalrovia", "insert into salvadanai_articoli(id_artpremio,idsalvadanaio,valore,codice) values (91005,1,12.50,'T91001')");
        Scrivi("npuntocassa", "insert into tabella_config_importlistini(id,operatore) values (91001,'GALROTRO')");
        listini l = new listini(BaseDati.ip, fx.negozi, fx.negozi);
        // Enables the product import for config 91001 and reports success.
        Assert.True(l.aggiorna_config_import_automatico_prodotti("91001", true, false, "", ""));
        // The start date is 30 days back in yyyy-MM-dd HH:mm:ss, which is earlier than the offer's
        // update time.
        Assert.True(l.aggiorna_config_import_automatico_offerte("91001", true, DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss"), "1", "2", "499", "500"));

        l.avvia_import_automatico_listini();

        // Builds one "lists/details/prizes/price-changes" string so a single comparison covers all
        // four counts.
        string conta = "select concat((select count(*) from listino where nome in ('T LISTINO TELEFONI','T LISTINO ACCESSORI')),'/',(select count(*) from dett_listino where codice_kit like 'T9100%')," +
            "'/',(select count(*) from premi where id_promo_web=91004),'/',(select count(*) from prezzicambiati where codice='T91001'))";
        // Two lists, two detail rows, one prize for promo 91004, and one price change for T91001
        // (99 to 129.90).
        Assert.Equal("2/2/1/1", Leggi("npuntocassa", conta));
        // The config remembers the highest list id imported, 91002.
        Assert.Equal("91002", Leggi("npuntocassa", "select last_id_operatore from tabella_config_importlistini where id=91001").ToString());
        // The contribution created for offer 91003 is looked up once and used to check each
        // schema.
        string contributo = Leggi("npuntocassa", "select id from contributo_premio where id_sottopromo_web='91003'").ToString();
        // Each schema must carry the new price, the new article with its stock row, the offer
        // upfront and the piggy-bank value.
        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal(129.90m, Convert.ToDecimal(Leggi(s, "select prezzo from articolo where codice='T91001'")));
            Assert.Equal("COVER T", Leggi(s, "select descrizione from articolo where codice='T91002'"));
            Assert.Equal(1L, Leggi(s, "select count(*) from magazzino where codice='T91002'"));
            Assert.Equal("49", Leggi(s, "select upfront from articoli_premi where codice='T91001' and id_contributo=@p0", contributo));
            Assert.Equal(12.50m, Convert.ToDecimal(Leggi(s, "select valore from articoli_premi_salvadanai where idsalvadanaio=1 and idcontributo=@p0", contributo)));
        }
        Assert.Equal("COMPLETATO", Leggi("npuntocassa", "select last_msg_offerte from tabella_config_importlistini where id=91001"));

        // The message is cleared so that the second run has to write it again.
        Scrivi("npuntocassa", "update tabella_config_importlistini set last_msg_offerte='' where id=91001");
        l.avvia_import_automatico_listini();

        // Counts are unchanged after the second run, so nothing is imported twice.
        Assert.Equal("2/2/1/1", Leggi("npuntocassa", conta));
        Assert.Equal(1L, Leggi("negozio2", "select count(*) from articoli_premi where id_contributo=@p0", contributo));
        Assert.Equal("COMPLETATO", Leggi("npuntocassa", "select last_msg_offerte from tabella_config_importlistini where id=91001"));
    }

    [Fact]
    public void T_Import_automatico_delle_sole_offerte()
    {
        Scrivi("listini_zalrovia", "insert into offerte(id,operatore,id_promo,titolo_promo,titolo,dal_promo,al_promo,sempre_attiva,data_aggiornamento) values (91201,'TIM',91202,'T PROMO TIM','T OFFERTA TIM',curdate(),curdate(),1,@p0)", DateTime.Now.AddHours(-1));
        Scrivi("listini_zalrovia", "insert into articoli_offerte(id,id_offerta,codice,upfront,prezzo) values (91203,91201,'T91201','0','15')");
        // Only the offers side is configured for this operator; no product import is enabled.
        Scrivi("npuntocassa", "insert into tabella_config_importlistini(id,operatore) values (91201,'TIM')");
        listini l = new listini(BaseDati.ip, fx.negozi, fx.negozi);
        Assert.True(l.aggiorna_config_import_automatico_offerte("91201", true, DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss"), "1", "2", "499", "500"));

        l.avvia_import_automatico_listini();

        // The offer price reaches the shop even though no list was imported.
        Assert.Equal("15", Leggi("negozio1", "select prezzo from articoli_premi where codice='T91201'"));
    }

    [Fact]
    public void T_Listino_inserito_registra_prezzi_e_costi_cambiati_e_gli_ean_del_nuovo_articolo()
    {
        // The existing 99/50 values become the previous price and cost recorded below.
        Articolo("T91101");
        List<articolo_listino> righe = new List<articolo_listino> {
            new articolo_listino { codice = "T91101", descrizione = "TELEFONO T", prezzo = 129.90m, costo = 60.50m, street_price = 149, iva_vendita = "22", iva_acquisto = "22" },
            new articolo_listino { codice = "T91102", ean = "8091102", descrizione = "COVER T", prezzo = 9.90m, costo = 2, iva_vendita = "22", iva_acquisto = "22", codici_articoli = "8091103;8091104" } };
        // Passed by reference; completata shows whether the import finished.
        int avanzamento = 0;
        bool completata = false;

        new listini(BaseDati.ip, fx.negozi, fx.negozi).inserisci_listino("T LISTINO MANUALE", "T MANUALE", DateTime.Today.ToString("dd/MM/yyyy"), true, false, true, true, false, "", new DataTable(), new List<string>(), righe, false, false, new Label(), ref avanzamento, ref completata);

        Assert.True(completata);
        // New price 129.90 against the previous 99.00 from the seed.
        Assert.Equal("129.90/99.00", Leggi("npuntocassa", "select concat(prezzonuovo,'/',prezzoprec) from prezzicambiati where codice='T91101'"));
        // New cost 60.50 against the previous 50.00.
        Assert.Equal("60.50/50.00", Leggi("npuntocassa", "select concat(costonuovo,'/',costoprec) from costicambiati where codice='T91101'"));
        // Both extra codes are stored for T91102 in every schema.
        foreach (string s in BaseDati.schemi)
            Assert.Equal("T91102,T91102", Leggi(s, "select group_concat(codice order by ean) from ean_articoli where ean in ('8091103','8091104')"));
        // Finds the first queued block file that holds the EAN insert for T91102 and replays its
        // ean_articoli lines into negozio1.
        foreach (string riga in Directory.GetFiles("/tmp/alralix-servizi", "blocco_*.sql").Select(File.ReadAllLines).First(b => b.Any(r => r.Contains("'T91102','8091103'"))).Where(r => r.Contains("ean_articoli")))
            Scrivi("negozio1", riga);
        // The count stays at two after the replay.
        Assert.Equal(2L, Leggi("negozio1", "select count(*) from ean_articoli where codice='T91102'"));

        // an article that cannot be stored (no VAT rate) stops the import, naming the article
        List<articolo_listino> senza_iva = new List<articolo_listino> { new articolo_listino { codice = "T91105", descrizione = "CAVO T", prezzo = 5, costo = 2 } };
        // Reset so the final assertion shows that the failed run never marked completion.
        completata = false;
        // ThrowsAny accepts any exception type; only the message content is checked.
        Exception errore = Assert.ThrowsAny<Exception>(() => new listini(BaseDati.ip, fx.negozi, fx.negozi).inserisci_listino("T LISTINO ERRATO", "T MANUALE", DateTime.Today.ToString("dd/MM/yyyy"), true, false, true, true, false, "", new DataTable(), new List<string>(), senza_iva, false, false, new Label(), ref avanzamento, ref completata));
        Assert.Contains("T91105", errore.Message);
        Assert.False(completata);
    }

    [Fact]
    public void T_Listino_senza_righe_cancellato_anche_nei_negozi()
    {
        listini l = new listini(BaseDati.ip, fx.negozi, fx.negozi);
        // The returned id is used as the parameter in the checks below; the list is already in
        // negozio1 right after creation.
        string id = l.inserisciListino("T LISTINO VUOTO", "20360101", "", "SI", true, "T VUOTO", false, false, "", "");
        Assert.Equal(1L, Leggi("negozio1", "select count(*) from listino where id=@p0", id));

        // Deleting this list, which has no rows, returns 0.
        Assert.Equal(0, l.cancellaListino(id));

        // The list is gone from every schema, the central one included.
        foreach (string s in BaseDati.schemi)
            Assert.Equal(0L, Leggi(s, "select count(*) from listino where id=@p0", id));
    }
}
