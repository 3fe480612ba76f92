/*
 * Tests exports and slips. An iGrid goes to Excel with hidden rows left blank, a DataSet goes to
 * Excel with one named sheet per table, and a voucher coupon goes to the fiscal printer. The Excel
 * files are read back with ClosedXML. The printer object keeps each call it receives as a text
 * entry in Calls, so the test checks the sequence of calls.
 */
using System.Data;
using System.IO;
using System.Linq;
using AlraLix;
using AlraLix.zalrovia_pdv;
using ClosedXML.Excel;
using MiraOposDll;
using TenTec.Windows.iGridLib;
using Xunit;

/// <summary>Exports and slips: grids to Excel, a voucher coupon on the till's fiscal printer.</summary>
public class Stampe_Tests
{
    [Fact]
    public void Griglia_esportata_in_excel_con_intestazioni_e_righe_visibili()
    {
        iGrid griglia = new iGrid();
        griglia.Cols.Add("codice");
        griglia.Cols.Add("descrizione");
        foreach (string[] riga in new[] { new[] { "001", "CAVO" }, new[] { "002", "NASCOSTA" }, new[] { "003", "COVER" } })
        {
            iGRow r = griglia.Rows.Add();
            r.Cells[0].Value = riga[0];
            r.Cells[1].Value = riga[1];
        }
        // The middle row is hidden to check how hidden rows are exported.
        griglia.Rows[1].Visible = false;
        string file = Path.Combine(Path.GetTempPath(), "griglia_esportata.xlsx");

        Assert.True(new export().esporta(griglia, file));

        IXLWorksheet foglio = new XLWorkbook(file).Worksheet(1);
        // Row 1 holds the headers, with the column key "codice" written in upper case.
        Assert.Equal("CODICE", foglio.Cell(1, 1).GetString());
        Assert.Equal("CAVO", foglio.Cell(2, 2).GetString());
        // The hidden row's sheet row stays empty rather than being removed, so the third grid row
        // still lands on sheet row 4.
        Assert.True(foglio.Cell(3, 2).IsEmpty());
        Assert.Equal("COVER", foglio.Cell(4, 2).GetString());
    }

    [Fact]
    public void Risultati_dipendenti_esportati_un_foglio_per_tabella()
    {
        DataSet ds = new DataSet();
        for (int i = 1; i <= 4; i++)
        {
            DataTable dt = ds.Tables.Add("T" + i);
            dt.Columns.Add("dipendente");
            dt.Rows.Add("ROSSI " + i);
        }
        string file = Path.Combine(Path.GetTempPath(), "risultati_sera.xlsx");

        // Four tables T1 to T4, each with one employee row.
        Assert.True(new export_sera("127.0.0.1").DatasetExportToExcel(ds, file));

        XLWorkbook cartella = new XLWorkbook(file);
        // Table names are not used; the sheets get four fixed names in this order, one per table.
        Assert.Equal(new[] { "ATTIVAZIONI GIORNALIERE", "VALENZE GIORNALIERE", "ATTIVAZIONI MENSILI", "VALENZE MENSILI" }, cartella.Worksheets.Select(f => f.Name));
        // The fourth table's single data row sits under its header, on row 2 of the fourth sheet.
        Assert.Equal("ROSSI 4", cartella.Worksheet(4).Cell(2, 1).GetString());
    }

    [Fact]
    public void Coupon_del_buono_stampato_sulla_stampante_fiscale()
    {
        FiscalPrinter stampante = new FiscalPrinter();

        // The printer is passed by ref. The amount text "10,00" appears unchanged in the printed
        // line.
        Assert.Equal(1, new stampe_cassa().stampa_coupon_buono("10,00", "01/02/2046", "02/02/2046", "BU123", ref stampante));

        // Each entry is the call name followed by its arguments joined with "|"; the slip opens
        // first and closes last.
        Assert.Equal("comincia_scontrino_nonfiscale", stampante.Calls.First());
        Assert.Contains("stampa_testo_semplice_nonfiscale|Buono dell'importo di 10,00 euro.|True|False|False", stampante.Calls);
        Assert.Contains("stampa_codice_barre|BU123", stampante.Calls);
        Assert.Equal("chiudi_scontrino_nonfiscale", stampante.Calls.Last());
    }
}
