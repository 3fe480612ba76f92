/*
 * Exercises shop stock documents on negozio1's database and the outbox they replicate through. The
 * NuovoCo and NuovoTester helpers build unsaved documents. Each test then inserts a document and
 * may modify, print, delete or reload it. Results are read from carscar, dettagli_carscar,
 * magazzino and the outbox through F_Dati. The outbox checks use SQL fragments, so they depend on
 * how the statements are written, such as the npuntocassa prefix and spacing.
 */
using System;
using System.Collections.Generic;
using AlraLix.zalrovia_pdv;
using Xunit;

/// <summary>Stock documents at a shop: generic CO documents (documento_carscar), tester write-offs and
/// envelopes (documento_tester), and the replication outbox they write to (db_utility_pdv).</summary>
[Collection("db")]
public class F_DocumentiTests
{
    readonly BaseDati fx;
    readonly string db;

    public F_DocumentiTests(BaseDati fx)
    {
        this.fx = fx;
        db = fx.negozio1.nomedb;
        F_Dati.Italiano();
    }

    /// <summary>
    /// The CO document is tied to negozio1's centre and warehouse; its lines come from Riga.
    /// </summary>
    documento_carscar NuovoCo(string numero, params dettaglio_carscar[] righe)
    {
        documento_carscar doc = new documento_carscar(BaseDati.ip, db);
        doc.idcentro = fx.negozio1.codice;
        doc.documento = "CO";
        doc.numero_documento = numero;
        doc.data_documento = "2025-04-01";
        doc.magazzino = fx.negozio1.magazzino;
        doc.idoperatore = "5";
        doc.operatore = "MARIO";
        doc.dettagli = new List<dettaglio_carscar>(righe);
        return doc;
    }

    static dettaglio_carscar Riga(int riga, string codice, int qta, string descr = "")
    {
        return new dettaglio_carscar { id_riga = riga, codice = codice, qta = qta, descrizione = descr, prezzo = 10, totRiga = 10 * qta, iva = 22, codice_iva = "22" };
    }

    [Fact]
    public void Coda_sql_salva_le_istruzioni_da_replicare()
    {
        // Both insert_sql overloads write through a command bound to the caller's transaction. The
        // rows appear only after Commit: two from the list plus one single statement make 3.
        using (var conn = new LanneVanConnection.Connessione().connect_shop(BaseDati.ip, db))
        {
            var tr = conn.BeginTransaction();
            var cmd = conn.CreateCommand();
            cmd.Transaction = tr;
            new db_utility_pdv().insert_sql(new List<string> { "update magazzino set arrivo=1 where codice='F-Q1'", "delete from magazzino where codice='F-Q1'" }, cmd);
            new db_utility_pdv().insert_sql("update magazzino set arrivo=2 where codice='F-Q1'", cmd);
            tr.Commit();
        }
        Assert.Equal(3, F_Dati.Outbox(db, "'F-Q1'"));
    }

    [Fact]
    public void Documento_co_inserito_con_righe_senza_muovere_il_magazzino()
    {
        F_Dati.Magazzino(db, "F-CI1", 10);
        documento_carscar doc = NuovoCo("FCO-INS", Riga(1, "F-CI1", 2, "CAVO"), Riga(2, "F-CI2", 1, "COVER"));
        doc.note = "consegna";
        doc.insert_documento_carscar(false);

        Assert.True(doc.id > 0);
        Assert.Equal("FCO-INS", BaseDati.Valore(db, "select numerodoc from carscar where id=" + doc.id + " and idcentro=1"));
        Assert.Equal(2, F_Dati.Conta(db, "select count(*) from dettagli_carscar where codiceordine=" + doc.id + " and idcentro=1"));
        Assert.Equal(20.0, Convert.ToDouble(BaseDati.Valore(db, "select totale from dettagli_carscar where codiceordine=" + doc.id + " and id_riga=1")));
        Assert.Equal("disp=10 scar=0 arr=0 car=0", F_Dati.Stock(db, "F-CI1"));
        // header, its npuntocassa copy and the two lines wait in the outbox
        Assert.Equal(1, F_Dati.Outbox(db, "INSERT INTO npuntocassa.carscar%'FCO-INS'"));
        // Two outbox rows carry the number: the shop header and its npuntocassa copy.
        Assert.Equal(2, F_Dati.Outbox(db, "FCO-INS"));
        Assert.Equal(1, F_Dati.Outbox(db, "'F-CI2'"));
    }

    [Fact]
    public void Modifica_documento_co_restituisce_la_merce_vecchia_e_scarica_la_nuova()
    {
        documento_carscar doc = NuovoCo("FCO-MOD", Riga(1, "F-CM1", 2, "CAVO"));
        doc.insert_documento_carscar(true);
        // Stock rows are created after the insert. F-CM1 shows the 2 units already taken out (8 on
        // hand, 2 unloaded).
        F_Dati.Magazzino(db, "F-CM1", 8, 2);
        F_Dati.Magazzino(db, "F-CM2", 5);

        doc.numero_documento = "FCO-MOD2";
        doc.dettagli = new List<dettaglio_carscar> { Riga(1, "F-CM2", 3, "COVER") };
        // The old 2 of F-CM1 go back (10 on hand, 0 unloaded). The new 3 of F-CM2 come out (5 → 2,
        // 3 unloaded). Only the new line remains on the document.
        doc.modifica_documento_co(true);

        Assert.Equal("disp=10 scar=0 arr=0 car=0", F_Dati.Stock(db, "F-CM1"));
        Assert.Equal("disp=2 scar=3 arr=0 car=0", F_Dati.Stock(db, "F-CM2"));
        Assert.Equal("F-CM2", BaseDati.Valore(db, "select group_concat(codice) from dettagli_carscar where codiceordine=" + doc.id + " and idcentro=1"));
        Assert.Equal("FCO-MOD2", BaseDati.Valore("npuntocassa", "select numerodoc from carscar where id=" + doc.id + " and idcentro=1"));
    }

    [Fact]
    public void Elimina_documento_co_cancella_la_testata_e_restituisce_la_merce()
    {
        documento_carscar doc = NuovoCo("FCO-DEL", Riga(1, "F-CE1", 4, "CAVO"), Riga(2, "F-CE2", 0, "OMAGGIO"));
        doc.insert_documento_carscar(false);
        F_Dati.Magazzino(db, "F-CE1", 0, 4);

        doc.elimina_documento_co(false);

        Assert.Equal(0, F_Dati.Conta(db, "select count(*) from carscar where id=" + doc.id + " and idcentro=1"));
        Assert.Equal("disp=4 scar=0 arr=0 car=0", F_Dati.Stock(db, "F-CE1"));
        // The trailing space keeps the pattern from matching ids that merely start with this one.
        Assert.Equal(1, F_Dati.Outbox(db, "delete from npuntocassa.carscar where id=" + doc.id + " "));
        Assert.Equal(1, F_Dati.Outbox(db, "disponibilita=disponibilita+4 where codice='F-CE1'"));
    }

    [Fact]
    public void Documento_co_segnato_come_stampato()
    {
        documento_carscar doc = NuovoCo("FCO-STA", Riga(1, "F-CS1", 1, "CAVO"));
        doc.insert_documento_carscar(false);

        // The print flag and note are set on the object before the call that writes them.
        doc.docStampato = "SI";
        doc.note = "stampato al banco";
        doc.documento_co_setStampato(false);

        var r = BaseDati.Leggi(db, "select DocStampato,note from carscar where id=" + doc.id + " and idcentro=1").Rows[0];
        Assert.Equal("SI", r["DocStampato"]);
        Assert.Equal("stampato al banco", r["note"]);
        Assert.Equal(1, F_Dati.Outbox(db, "UPDATE npuntocassa.carscar SET DocStampato='SI'%where id=" + doc.id + " "));
    }

    [Fact]
    public void Righe_del_documento_con_descrizione_propria_o_dell_articolo()
    {
        BaseDati.Esegui(db, "insert into articolo set codice='F-CL2',descrizione='CUSTODIA ARTICOLO'");
        // Lines are given out of order (2, 1, 3). F-CL2 has no description of its own but has an
        // article, while F-CL3 has neither.
        documento_carscar doc = NuovoCo("FCO-LST", Riga(2, "F-CL2", 1), Riga(1, "F-CL1", 3, "CAVO USB"), Riga(3, "F-CL3", 1));
        doc.insert_documento_carscar(false);

        // A fresh instance reads the lines back by document id and centre, both as strings.
        List<dettaglio_carscar> righe = new documento_carscar(BaseDati.ip, db).getListDettDoc(doc.id.ToString(), "1");

        // ordered by id_riga; a line with no description of its own takes the article's, and is left out
        // when the code has no article
        Assert.Equal("1:F-CL1:CAVO USB:3|2:F-CL2:CUSTODIA ARTICOLO:1",
            string.Join("|", righe.ConvertAll(d => d.id_riga + ":" + d.codice + ":" + d.descrizione + ":" + d.qta)));
    }

    /// <summary>
    /// The TS document mirrors NuovoCo, except that idoperatore is an int here.
    /// </summary>
    documento_tester NuovoTester(string numero, params dettaglio_documento_tester[] righe)
    {
        documento_tester doc = new documento_tester(BaseDati.ip, db);
        doc.idcentro = fx.negozio1.codice;
        doc.documento = "TS";
        doc.numero_documento = numero;
        doc.data_documento = "2025-04-02";
        doc.magazzino = fx.negozio1.magazzino;
        doc.idoperatore = 5;
        doc.operatore = "MARIO";
        doc.dettagli = new List<dettaglio_documento_tester>(righe);
        return doc;
    }

    [Fact]
    public void Scarico_tester_inserito_modificato_ed_eliminato_muove_il_magazzino()
    {
        F_Dati.Magazzino(db, "F-TS1", 10);
        documento_tester doc = NuovoTester("FTS-1", new dettaglio_documento_tester { id_riga = 1, codice = "F-TS1", descrizione = "DEMO", qta = 2, motivo_scarico = "ROTTO", costo_ultimo = 12.5 });
        // The insert unloads stock at once (10 → 8, 2 unloaded) and stores motivo_scarico in
        // note_stato.
        doc.insert_documento_tester(false);
        Assert.Equal("disp=8 scar=2 arr=0 car=0", F_Dati.Stock(db, "F-TS1"));
        Assert.Equal("ROTTO", BaseDati.Valore(db, "select note_stato from dettagli_carscar where codiceordine=" + doc.id + " and idcentro=1"));
        Assert.Equal(1, F_Dati.Outbox(db, "INSERT INTO npuntocassa.carscar%'FTS-1'"));

        doc.dettagli[0].qta = 3;
        // The modification sets the unloaded quantity to the new 3. The first 2 are not added
        // again: 10 − 3 = 7, not 5.
        doc.modifica_documento_tester(false);
        Assert.Equal("disp=7 scar=3 arr=0 car=0", F_Dati.Stock(db, "F-TS1"));
        Assert.Equal(3, F_Dati.Conta(db, "select qta from dettagli_carscar where codiceordine=" + doc.id + " and idcentro=1"));
        // The last cost of 12.5 is kept on the line through the modification.
        Assert.Equal(12.5m, Convert.ToDecimal(BaseDati.Valore(db, "select costo_ultimo from dettagli_carscar where codiceordine=" + doc.id + " and idcentro=1")));

        // Deleting returns all 3 units and removes the header.
        doc.elimina_documento_tester(false);
        Assert.Equal("disp=10 scar=0 arr=0 car=0", F_Dati.Stock(db, "F-TS1"));
        Assert.Equal(0, F_Dati.Conta(db, "select count(*) from carscar where id=" + doc.id + " and idcentro=1"));
    }

    [Fact]
    public void Busta_tester_chiusa_e_riga_staccata()
    {
        documento_tester doc = NuovoTester("FTS-BU",
            new dettaglio_documento_tester { id_riga = 1, codice = "F-TB1", descrizione = "DEMO 1", qta = 1 },
            new dettaglio_documento_tester { id_riga = 2, codice = "F-TB2", descrizione = "DEMO 2", qta = 1 });
        doc.insert_documento_tester(false);

        // The envelope refers to both tester lines by document id, centre and line number.
        busta b = new busta { idcentro = "1", idoperatore = "5", operatore = "MARIO", note = "busta aprile", data_apertura_busta = "2025-04-03" };
        foreach (int riga in new[] { 1, 2 })
            b.elenco_articoli_tester.Add(new dettaglio_documento_tester { codice_ordine = doc.id, idcentro = 1, id_riga = riga });
        // Closing assigns idBusta, stamps it on both lines and queues the envelope insert.
        doc.chiudi_busta(false, b);

        Assert.True(b.idBusta > 0);
        Assert.Equal("busta aprile", BaseDati.Valore(db, "select note from buste_tester where id=" + b.idBusta));
        Assert.Equal(2, F_Dati.Conta(db, "select count(*) from dettagli_carscar where codiceordine=" + doc.id + " and idcentro=1 and id_busta=" + b.idBusta));
        Assert.Equal(1, F_Dati.Outbox(db, "INSERT INTO buste_tester%'busta aprile'"));

        doc.aggiungi_rimuovi_art_alla_bustaAperta(true, "0", doc.id.ToString(), "1", "2", "2025-04-03");
        var r = BaseDati.Leggi(db, "select id_busta,tokenveloce from dettagli_carscar where codiceordine=" + doc.id + " and idcentro=1 and id_riga=2").Rows[0];
        Assert.Equal("0|2025-04-03", r[0] + "|" + r[1]);
    }

    [Fact]
    public void Scarico_tester_ricaricato_da_id()
    {
        documento_tester doc = NuovoTester("FTS-LD", new dettaglio_documento_tester { id_riga = 1, codice = "F-TL1", descrizione = "DEMO", qta = 1, motivo_scarico = "SMARRITO", note = "vetrina" });
        doc.insert_documento_tester(false);
        // causale and id_busta are set straight in the table so the reload has values to return
        // for them.
        BaseDati.Esegui(db, "update carscar set causale='TESTER',id_busta=4 where id=" + doc.id + " and idcentro=1");

        documento_tester letto = new documento_tester(BaseDati.ip, db) { id = doc.id, idcentro = 1 };
        // Only id and idcentro are set before loading; caricaDocumento fills the header and lines.
        letto.caricaDocumento();

        // The stored date 2025-04-02 comes back as 02/04/2025 under the Italian culture.
        Assert.Equal("TS|FTS-LD|02/04/2025|MARIO|TESTER|4", letto.documento + "|" + letto.numero_documento + "|" + letto.data_documento + "|" + letto.operatore + "|" + letto.causale + "|" + letto.idBusta);
        Assert.Single(letto.dettagli);
        Assert.Equal("F-TL1|DEMO|SMARRITO|vetrina", letto.dettagli[0].codice + "|" + letto.dettagli[0].descrizione + "|" + letto.dettagli[0].motivo_scarico + "|" + letto.dettagli[0].note);
    }
}
