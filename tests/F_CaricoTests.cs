using System;
using System.Collections.Generic;
using System.Data;
using AlraLix.zalrovia_pdv;
using Xunit;

/// <summary>Goods-in at a shop (ordine_pdv) and used phones bought back from customers (ritiroUsato_pdv).</summary>
[Collection("db")]
public class F_CaricoTests
{
    readonly BaseDati fx;
    readonly string db;

    public F_CaricoTests(BaseDati fx)
    {
        this.fx = fx;
        db = fx.negozio1.nomedb;
        F_Dati.Italiano();
    }

    /// <summary>
    /// Builds a concluded BF document with one line at cost 10 and VAT 22. The IMEI count need not
    /// match the quantity; the first test loads 3 units with 2 IMEIs.
    /// </summary>
    documento_ordine Bolla(string numero, string codice, int qta, params string[] imei)
    {
        documento_ordine doc = new documento_ordine { idcentro = fx.negozio1.codice, documento = "BF", numero_documento = numero, data_documento = "2025-05-02",
            magazzino = fx.negozio1.magazzino, pi_fornitore = "01234567890", idoperatore = 5, operatore = "MARIO", causale = "ACQUISTO", concluso = "SI" };
        dettaglio_documento_ordine riga = new dettaglio_documento_ordine { codice = codice, qta = qta, id_riga = 1, costo = 10, aliquota_iva = 22, codiceiva = "22" };
        riga.seriali.AddRange(imei);
        doc.dettagli = new List<dettaglio_documento_ordine> { riga };
        return doc;
    }

    [Fact]
    public void Bolla_caricata_con_magazzino_costo_e_imei()
    {
        BaseDati.Esegui(db, "insert into articolo set codice='F-BF1',descrizione='SMARTPHONE'");
        F_Dati.Magazzino(db, "F-BF1", 0, 0, 3);
        // With no order to load against, both order arguments are 0.
        documento_ordine doc = Bolla("FBF-1", "F-BF1", 3, "IMEI-F-B01", "IMEI-F-B02");

        new ordine_pdv(BaseDati.ip, db).inserisci_documento_carico(0, 0, doc, true);

        // The article starts with arrivo 3. After the load those 3 units are in disponibilita and
        // totcaricati, and arrivo is back to 0.
        Assert.Equal("disp=3 scar=0 arr=0 car=3", F_Dati.Stock(db, "F-BF1"));
        var t = BaseDati.Leggi(db, "select totlordo,totnetto,totiva from carscar where id=" + doc.id + " and idcentro=1").Rows[0];
        // Net is 3 × 10 = 30, VAT is 22% of 30 = 6,6, and gross is 36,6.
        Assert.Equal("36,6|30|6,6", Convert.ToDouble(t[0]) + "|" + Convert.ToDouble(t[1]) + "|" + Convert.ToDouble(t[2]));
        // The header is also expected in npuntocassa under the same id.
        Assert.Equal("FBF-1", BaseDati.Valore("npuntocassa", "select numerodoc from carscar where id=" + doc.id));
        Assert.Equal(10.0, Convert.ToDouble(BaseDati.Valore(db, "select costoultimo from articolo where codice='F-BF1'")));
        Assert.Equal(2, F_Dati.Conta(db, "select count(*) from imei_caricati where stato=1 and codice='F-BF1' and id_doc_carico=" + doc.id));
        // The IMEIs are stored on the line as a list with a semicolon after each one.
        Assert.Equal("IMEI-F-B01;IMEI-F-B02;", BaseDati.Valore(db, "select imei from dettagli_carscar where codiceordine=" + doc.id + " and idcentro=1"));
    }

    [Fact]
    public void Bolla_su_ordine_aggiorna_arrivi_e_stato_e_in_modifica_carica_solo_la_differenza()
    {
        // The order OF 96001 has one line of 5 units, none arrived yet, and is not concluded.
        BaseDati.Esegui(db, "insert into carscar set id=96001,idcentro=1,documento='OF',numerodoc='FOF-1',datadoc='2025-05-01',concluso='NO'");
        BaseDati.Esegui(db, "insert into dettagli_carscar set codiceordine=96001,idcentro=1,id_riga=1,codice='F-BO1',qta=5,qtaarr=0");
        F_Dati.Magazzino(db, "F-BO1", 0, 0, 5);
        documento_ordine doc = Bolla("FBF-ORD", "F-BO1", 2);
        ordine_pdv op = new ordine_pdv(BaseDati.ip, db);

        // Loading 2 of the 5 ordered units marks the line with qtaarr 2 and the order PARZIALE. It
        // also records one documenti_ordini link between the order and the goods-in.
        op.inserisci_documento_carico(96001, 1, doc, false);
        Assert.Equal("2|PARZIALE", BaseDati.Valore(db, "select qtaarr from dettagli_carscar where codiceordine=96001") + "|" + BaseDati.Valore(db, "select concluso from carscar where id=96001"));
        Assert.Equal(1, F_Dati.Conta(db, "select count(*) from documenti_ordini where iddocmaster=96001 and idmaster=1 and idcentro=1 and iddoccentro=" + doc.id));

        // The same document is resubmitted with 5 units. Stock ends at 5, not 2 + 5, so only the
        // difference of 3 is loaded.
        doc.dettagli[0].qta = 5;
        op.inserisci_documento_carico(96001, 1, doc, false);
        Assert.Equal("disp=5 scar=0 arr=0 car=5", F_Dati.Stock(db, "F-BO1"));
        Assert.Equal("5|SI", BaseDati.Valore(db, "select qtaarr from dettagli_carscar where codiceordine=96001") + "|" + BaseDati.Valore(db, "select concluso from carscar where id=96001"));
        // Closing the order also queues the update of its npuntocassa copy.
        Assert.Equal(1, F_Dati.Outbox(db, "update npuntocassa.carscar set concluso='SI' where id=96001"));
    }

    [Fact]
    public void Bolla_con_imei_gia_carico_su_altro_documento_viene_annullata()
    {
        // This IMEI is already in stock (stato 1) on document 99999.
        BaseDati.Esegui(db, "insert into imei_caricati set imei='IMEI-F-X1',codice='F-BX1',stato=1,id_doc_carico=99999,idcentro_carico=1");
        F_Dati.Magazzino(db, "F-BX1", 0);

        // Loading the IMEI again throws. The message names it as already loaded, and no header or
        // stock movement is left behind.
        Exception e = Assert.ThrowsAny<Exception>(() => new ordine_pdv(BaseDati.ip, db).inserisci_documento_carico(0, 0, Bolla("FBF-ERR", "F-BX1", 1, "IMEI-F-X1"), false));

        Assert.Contains("GIA' CARICO", e.Message);
        Assert.Equal(0, F_Dati.Conta(db, "select count(*) from carscar where numerodoc='FBF-ERR'"));
        Assert.Equal("disp=0 scar=0 arr=0 car=0", F_Dati.Stock(db, "F-BX1"));
    }

    /// <summary>
    /// Builds a take-back of one used phone at cost 150 with VAT code ES, plus the customer's
    /// identity and payment details.
    /// </summary>
    documento_ritiro_usato Ritiro(string numero, string codice, string imei)
    {
        documento_ritiro_usato doc = new documento_ritiro_usato { idcentro = 1, documento = "RU", numero_documento = numero, data_documento = "2025-05-03",
            magazzino = fx.negozio1.magazzino, idoperatore = 5, operatore = "MARIO", causale = "RITIRO", cf = "RSSMRA80A01H501U", idcontatto = "751",
            idcentro_contatto = "1", nome_c = "MARIO", cognome_c = "ROSSI", docAnag = "CI", docAnag_num = "AX123", iban = "IT60X0542811101000000123456", pagamento = "BONIFICO" };
        dettaglio_documento_ritiroUsato riga = new dettaglio_documento_ritiroUsato { codice_ = codice, descrizione = "IPHONE USATO", qta = 1, id_riga = 1, costo = 150, codiceiva = "ES" };
        riga.seriali.Add(imei);
        doc.dettagli = new List<dettaglio_documento_ritiroUsato> { riga };
        return doc;
    }

    [Fact]
    public void Ritiro_usato_registrato_con_dati_cliente_magazzino_e_imei()
    {
        BaseDati.Esegui(db, "insert into articolo set codice='F-RU1',descrizione='IPHONE USATO'");
        F_Dati.Magazzino(db, "F-RU1", 0);
        documento_ritiro_usato doc = Ritiro("FRU-1", "F-RU1", "IMEI-F-R01");

        new ritiroUsato_pdv(BaseDati.ip, db).inserisci_documento_caricoRitiroUsato(doc, false);

        // The customer's surname goes on the header, and the gross total equals the single cost of
        // 150.
        Assert.Equal("ROSSI|150", BaseDati.Valore(db, "select c_cognome from carscar where id=" + doc.id + " and idcentro=1") + "|" + Convert.ToDouble(BaseDati.Valore(db, "select totlordo from carscar where id=" + doc.id + " and idcentro=1")));
        Assert.Equal("BONIFICO", BaseDati.Valore(db, "select pagamento from usato_info_aggiuntive where id_carscar=" + doc.id + " and idcentro_carscar=1"));
        Assert.Equal("disp=1 scar=0 arr=0 car=1", F_Dati.Stock(db, "F-RU1"));
        Assert.Equal(150.0, Convert.ToDouble(BaseDati.Valore(db, "select costoultimo from articolo where codice='F-RU1'")));
        // Conta reads the id_doc_carico value itself, so the IMEI must now point to this document.
        Assert.Equal(doc.id, F_Dati.Conta(db, "select id_doc_carico from imei_caricati where imei='IMEI-F-R01' and stato=1"));
        // The % inside the piece is a LIKE wildcard, matching any text between the table name and
        // the payment value.
        Assert.Equal(1, F_Dati.Outbox(db, "INSERT INTO npuntocassa.usato_info_aggiuntive%'BONIFICO'"));
    }

    [Fact]
    public void Ritiro_usato_di_imei_venduto_lo_ricarica_e_di_imei_in_magazzino_si_ferma()
    {
        // IMEI R02 has been sold (stato 0). IMEI R03 is still in stock (stato 1).
        BaseDati.Esegui(db, "insert into imei_caricati set imei='IMEI-F-R02',codice='F-RU2',stato=0,id_doc_carico=99998,idcentro_carico=1");
        BaseDati.Esegui(db, "insert into imei_caricati set imei='IMEI-F-R03',codice='F-RU2',stato=1,id_doc_carico=99997,idcentro_carico=1");
        F_Dati.Magazzino(db, "F-RU2", 0);
        ritiroUsato_pdv ru = new ritiroUsato_pdv(BaseDati.ip, db);

        documento_ritiro_usato venduto = Ritiro("FRU-2", "F-RU2", "IMEI-F-R02");
        ru.inserisci_documento_caricoRitiroUsato(venduto, false);
        // Taking back the sold IMEI puts it back in stock under the new document.
        Assert.Equal(venduto.id, F_Dati.Conta(db, "select id_doc_carico from imei_caricati where imei='IMEI-F-R02' and stato=1"));

        // Taking back an IMEI still in stock is refused, with no header written.
        Exception e = Assert.ThrowsAny<Exception>(() => ru.inserisci_documento_caricoRitiroUsato(Ritiro("FRU-3", "F-RU2", "IMEI-F-R03"), false));
        Assert.Contains("GIA' CARICO", e.Message);
        Assert.Equal(0, F_Dati.Conta(db, "select count(*) from carscar where numerodoc='FRU-3'"));
        // The stock still shows only the first take-back.
        Assert.Equal("disp=1 scar=0 arr=0 car=1", F_Dati.Stock(db, "F-RU2"));
    }

    [Fact]
    public void Elenco_ritiri_usato_dei_negozi_scelti_nel_periodo()
    {
        // Seeds two take-backs, ids 97001 and 97002, one in centre 1 and one in centre 2, inside
        // June.
        foreach (int centro in new[] { 1, 2 })
            BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=9700" + centro + ",idcentro=" + centro + ",documento='RU',numerodoc='FRU-9',datadoc='2025-06-10'," +
                "codice='F-RU9',descrizione='USATO',imei='IMEI-F-R9" + centro + ";',costo=90,idcontatto=761,idcentro_contatto=1");
        BaseDati.Esegui("npuntocassa", "insert into contatti set id=761,idcentro=1,nome='LUCA',cognome='BIANCHI'");
        BaseDati.Esegui("npuntocassa", "insert into articolo set codice='F-RU9',descrizione='USATO',prezzo=199");

        // The service is built with an empty database name; the rows it must find were seeded in
        // npuntocassa.
        DataTable dt = new ritiroUsato_pdv(BaseDati.ip, "").get_documenti_usato("2025-06-01", "2025-06-30", new List<int> { 1 });

        Assert.Single(dt.Rows);
        // Only centre 1 is returned. The customer name is nome plus cognome from contatti, and the
        // price is the article's 199, not the cost of 90.
        Assert.Equal("97001|LUCA BIANCHI|199", dt.Rows[0]["id"] + "|" + dt.Rows[0]["cliente"] + "|" + Convert.ToDouble(dt.Rows[0]["prezzo"]));
    }
}
