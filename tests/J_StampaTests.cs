using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlraLix;
using TenTec.Windows.iGridLib;
using Xunit;
using ZXing;

/// <summary>Printing jobs: labels of a document and a grid, on the CUPS PDF printer that test.sh sets up; the
/// dialogs are answered as a user would.</summary>
[Collection("db")]
public class J_StampaTests
{
    const string cartella = "C:\\tordevan\\gestmobile\\report\\";
    BaseDati fx;
    public J_StampaTests(BaseDati f) { fx = f; }

    /// <summary>Answers the modal dialogs of this thread in turn as a user would: each answer is the caption of the button
    /// to press, or null to close the window (the print preview); a dialog beyond the answers is closed.</summary>
    static Timer Risposte(params string[] risposte)
    {
        Queue<string> coda = new Queue<string>(risposte);
        Form ultimo = null;
        Timer t = new Timer { Interval = 200 };
        t.Tick += (s, e) =>
        {
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
            if (f == null || f == ultimo)
                return;
            ultimo = f;
            string r = coda.Count > 0 ? coda.Dequeue() : null;
            // Pressed from the message queue, not inside Tick: Mono fires no timer while a Tick runs, and a button may
            // open the next dialog.
            f.BeginInvoke((MethodInvoker)(() => { if (r == null) f.Close(); else Pulsante(f, r).PerformClick(); }));
        };
        t.Start();
        return t;
    }

    static Button Pulsante(Control c, string testo)
    {
        return c.Controls.OfType<Button>().FirstOrDefault(b => b.Text == testo) ?? c.Controls.Cast<Control>().Select(x => Pulsante(x, testo)).FirstOrDefault(b => b != null);
    }

    /// <summary>The label report is in the shop's report folder (a "+name" report). Under Mono with MONO_IOMAP=all,
    /// File.Exists/Delete/Move and GDI+ take C:\tordevan\... as one file name in the working directory, File.Copy as folders.</summary>
    [Fact]
    public void Etichette_del_documento_con_il_codice_a_barre_dell_articolo()
    {
        BaseDati.Esegui("negozio1", "insert into articolo(codice,codiceBarre,descrizione) values ('J89001','8001234567897','COVER J')");
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc) values (89001,1,'BFT','J1','2026-05-04')");
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(idcentro,codiceordine,id_riga,codice,qta,prezzo,iva,codice_iva) values (1,89001,1,'J89001',1,12.5,'22','22')");
        File.Delete(cartella + "etichetta_doc.rdlc");
        File.Delete(cartella + "barcode.jpg");
        File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "src", "report", "etichetta.rdlc"), "etichetta_doc.rdlc", true);
        File.Move("etichetta_doc.rdlc", cartella + "etichetta_doc.rdlc");

        using (Risposte("Yes", "OK"))
            new etichette(BaseDati.ip, fx.negozi, fx.negozi, "+etichetta.rdlc").stampa_bc_documento("89001", "1", "50", "30", fx.negozio1, false);

        using (Bitmap img = new Bitmap(cartella + "barcode.jpg"))
            Assert.Equal("8001234567897", new BarcodeReader().Decode(img).Text);
    }

    [Fact]
    public void Griglia_stampata_in_tre_pagine()
    {
        iGrid griglia = new iGrid();
        griglia.Cols.Add("codice");
        griglia.Cols.Add("descrizione");
        for (int i = 1; i <= 100; i++)
        {
            iGRow r = griglia.Rows.Add();
            r.Cells[0].Value = "J" + (89000 + i);
            r.Cells[1].Value = "ARTICOLO " + i;
        }
        FormStampa stampa = new FormStampa { Griglia = griglia, Intestazione = "ARTICOLI" };

        using (Risposte("STAMPA", null))
            stampa.ShowDialog();

        Assert.True(stampa.StampaCompleta);
        Assert.Equal(3, stampa.NumPagine);
    }
}
