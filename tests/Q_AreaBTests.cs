/*
 * Tests for transfers, price-list import templates, the JIT file-check log and old-style transfer
 * numbering. The class gets the shared fixture through B_Base. Each test seeds rows in the 87000
 * range and checks what the method under test writes or reads back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class Q_AreaBTests : B_Base
{
    public Q_AreaBTests(BaseDati fx) : base(fx) { }

    [Fact]
    public void Testata_trasferimento_scritta_in_sede_e_nei_due_negozi()
    {
        foreach (string s in BaseDati.schemi)
        {
            // Both transfer documents, 87001 for departure and 87002 for arrival, exist in every
            // schema, so the note updates can be checked on each side.
            BaseDati.Esegui(s, "insert into carscar(id,idCentro,note) values (87001,0,'uscita'),(87002,0,'arrivo')");
        }
        trasferimento t = new trasferimento(BaseDati.ip, fx.negozi, fx.negozio1, fx.negozio2) { id_centro_mitt = "1", id_centro_dest = "2", id_doc_partenza = "87001", id_ordine_arrivo = "87002", magazzino_mitt = "NEGOZIO1", magazzino_dest = "NEGOZIO2", data_tra = DateTime.Now.ToString("yyyy-MM-dd"), colli = "3" };
        t.inserimentoTrasferimento("NEGOZIO1", "NEGOZIO2");

        // The transfer header, with 3 parcels, is stored under the same numero in every schema.
        foreach (string s in BaseDati.schemi)
            Assert.Equal(3, Convert.ToInt32(BaseDati.Valore(s, "select colli from tr where numero=" + t.numero)));
        Assert.StartsWith("Trasferimento n°" + t.numero, BaseDati.Valore("negozio1", "select note from carscar where id=87001").ToString());
        Assert.EndsWith("arrivo", BaseDati.Valore("negozio2", "select note from carscar where id=87002").ToString());
        string numero = t.numero;
        // After the insert, getNumTrasferimento returns the next number, one above the one just
        // used.
        t.getNumTrasferimento();
        Assert.Equal((Convert.ToInt32(numero) + 1).ToString(), t.numero);
    }

    [Fact]
    public void Template_importazione_letto_con_le_colonne()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_template_import(id,nome_template) values (87011,'Q TEMPLATE')");
        BaseDati.Esegui("npuntocassa", "insert into tabella_template_import_dettaglio(idtemplate,colonna_file,campo_tabella) values (87011,0,'codice_kit'),(87011,1,'prezzo_ivato')");
        import_listino il = new import_listino(BaseDati.ip, fx.negozi);
        Assert.Single(il.getTemplate("").Select("id=87011 and nome_template='Q TEMPLATE'"));
        Assert.Equal("Q TEMPLATE", il.getTemplate("87011").Rows[0]["nome_template"]);
        Assert.Equal(2, il.getDettaglioTemplate("87011").Rows.Count);
        Assert.Single(il.getCampiTabella().Select("Field='prezzo_ivato'"));
    }

    [Fact]
    public void Verifica_file_jit_registrata_letta_e_verificata()
    {
        DataTable suite = new DataTable();
        foreach (string c in new[] { "ntelefono", "prezzo", "codice", "descrizione", "id", "idcentro", "id_riga", "magazzino_scarico" }) suite.Columns.Add(c);
        suite.Rows.Add("3331234567", "10", "QJIT1", "Ricarica 10", "87021", "0", "1", "NEGOZIO1");
        DataTable file = new DataTable();
        file.Columns.Add("MSISDN"); file.Columns.Add("taglio ricarica");
        file.Rows.Add("3337654321", "20");

        Jit j = new Jit(BaseDati.ip, fx.negozi, fx.negozi);
        // The date is passed as dd/MM/yyyy and queried below as 2053-05-07. The details count of 2
        // is the one suite row plus the one file row.
        j.insert_log_verifica_file(true, "negozio1", "1", "07/05/2053", 10m, "DIFFERENZE", suite, file);
        DataTable log = j.dammi_logjit_verifica_file("2053-05-07", "2053-05-07", new List<int> { 1 });
        Assert.Single(log.Rows);
        Assert.Equal(2, j.dammi_logjit_verifica_file_dettagli("1", "2053-05-07").Rows.Count);
        Assert.True(j.modifica_stato_verifica("1", "2053-05-07", "VERIFICATO", "ok", "3", "anna"));
        Assert.Equal("VERIFICATO", BaseDati.Valore("npuntocassa", "select verifica_stato from jit_log_file_import where idcentro=1 and data_import='2053-05-07'"));

        // a shop's check with no differences still queues its log record for the head office
        j.insert_log_verifica_file(false, "negozio1", "1", "08/05/2053", 0m, "OK", suite.Clone(), file.Clone());
        // With false, the log record is not written centrally. It is queued in negozio1's `sql`
        // table as a statement naming npuntocassa.jit_log_file_import and the date 20530508.
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("negozio1", "select count(*) from `sql` where `sql` like '%npuntocassa.jit_log_file_import%20530508%'")));
    }

    [Fact]
    public void Richiesta_vecchia_nome_centro_e_numero_successivo()
    {
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idCentro,documento,numerodoc,magazzino,datadoc) values (87031,0,'TRU','41','QMAG87031',curdate())");
        trasferimento_old t = new trasferimento_old(BaseDati.ip, "1", fx.negozi) { magazzino = "QMAG87031" };
        Assert.Equal("NEGOZIO1", t.getNomeCentro("1"));
        // The highest TRU document number for the warehouse today is 41, so the next number is 42.
        Assert.Equal(42L, t.getNumTrasferimento());
    }
}
