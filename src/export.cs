/*
 * Writes the contents of an iGrid to an Excel workbook through Office interop, or to a
 * semicolon-separated text file. Each Excel exporter starts a new Excel instance, adds a workbook
 * and stores the application, workbook and first sheet in the shared fields. It then writes an
 * upper-case header on sheet row 1 and the grid rows below it through the SetExcelCellValue
 * helpers, which address cells via GetExcelAddr. The path-taking exporters save, quit Excel and
 * return a bool, and on any exception they shut Excel down through ChiudiExcel. The path-less
 * exporter leaves the workbook open. Every helper writes to objSheet, so the fields must be set
 * before any cell is written.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using TenTec.Windows.iGridLib;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

public class export
    {


    /// <summary>
    /// These hold the Excel objects of the current export. Each exporter overwrites them, and the
    /// cell writers and ChiudiExcel read them.
    /// </summary>
    private Microsoft.Office.Interop.Excel.Application objApp; 
    private Microsoft.Office.Interop.Excel.Workbooks objBooks; 
    private Microsoft.Office.Interop.Excel.Workbook objBook; 
    private Microsoft.Office.Interop.Excel.Sheets objSheets; 
    private Microsoft.Office.Interop.Excel.Worksheet objSheet;

    /// <summary>
    /// Exports visible rows and every column, hidden or not, keeping each cell in the sheet column
    /// that matches its grid column index. Returns true once the file is saved and Excel has quit,
    /// and false after any exception.
    /// </summary>
    public Boolean esporta(iGrid fGrid, string pathdest)
    {
        try
        {
            // Cleared first so that, if starting Excel fails, ChiudiExcel in the catch finds null
            // and leaves objects from an earlier export alone.
            objBook = null;
            objApp = null;
            System.Globalization.CultureInfo customCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Date detection in SetExcelCellValue uses the thread culture, so text is read with
            // Italian day/month order. The saved culture is restored once all cells are written.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
            System.Reflection.Missing value = System.Reflection.Missing.Value;


            objApp = new Microsoft.Office.Interop.Excel.Application(); //create new application
            objBooks = (Microsoft.Office.Interop.Excel.Workbooks)objApp.Workbooks; //get workbooks
            objBook = (Microsoft.Office.Interop.Excel.Workbook)(objBooks.Add(System.Reflection.Missing.Value)); //add a workbook


            objSheets = (Microsoft.Office.Interop.Excel.Sheets)objBook.Worksheets; //get sheets
            objSheet = (Microsoft.Office.Interop.Excel.Worksheet)(objSheets.get_Item(1)); //get sheet 1
            foreach (iGCol col in fGrid.Cols)
            {
                SetExcelCellValue(0, col.Index, col.Text.ToString().ToUpper(),true);
            }
            foreach (TenTec.Windows.iGridLib.iGRow GridRow in fGrid.Rows)
            {
                // The sheet row is the grid index plus one for the header, so a hidden row leaves
                // its sheet row blank instead of closing the gap.
                if (GridRow.Visible)
                {
                    switch (GridRow.Type)
                    {
                        case TenTec.Windows.iGridLib.iGRowType.Normal:
                            foreach (TenTec.Windows.iGridLib.iGCell Cell in GridRow.Cells)
                                SetExcelCellValue(GridRow.Index + 1, Cell.ColIndex, Cell.Value);
                            break;
                        // Group rows write only their caption, in column A. Manual group captions
                        // are bold and automatic ones are not.
                        case TenTec.Windows.iGridLib.iGRowType.AutoGroupRow:
                            SetExcelCellValue(GridRow.Index + 1, 0, GridRow.RowTextCell.Value); break ;
                        case TenTec.Windows.iGridLib.iGRowType.ManualGroupRow:
                            SetExcelCellValue(GridRow.Index + 1, 0, GridRow.RowTextCell.Value , true);
                            break;
                    }
                }
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
            objSheet.Columns.AutoFit();
            objApp.Visible = false;
            objApp.UserControl = false;

            objBook.SaveAs(pathdest, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, value, value, value, value, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive, value, value, value, value, value);

            // Closes the saved workbook and quits the Excel instance this call started.
            objBook.Close(Type.Missing, Type.Missing, Type.Missing);
            objApp.Quit();


            return true;
        }
        catch (Exception e) { ChiudiExcel(); return false; }
    }

    /// <summary>
    /// Closes the workbook without saving and quits Excel. Each step has its own try so a failing
    /// Close still lets Quit run, and errors are dropped because this runs inside catch blocks.
    /// </summary>
    private void ChiudiExcel()
    {
        try
        {
            if (objBook != null) objBook.Close(false, Type.Missing, Type.Missing);
        }
        catch (Exception) { }
        try
        {
            if (objApp != null) objApp.Quit();
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Like the path-taking esporta, but writes only visible columns, packed left in grid order,
    /// and writes every row whether visible or not. For example, with grid columns A visible, B
    /// hidden and C visible, column C's values land in sheet column B.
    /// </summary>
    public Boolean esportaColonneNascoste(iGrid fGrid, string pathdest)
    {
        try
        {
            objBook = null;
            objApp = null;
            System.Globalization.CultureInfo customCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
            System.Reflection.Missing value = System.Reflection.Missing.Value;


            objApp = new Microsoft.Office.Interop.Excel.Application(); //create new application
            objBooks = (Microsoft.Office.Interop.Excel.Workbooks)objApp.Workbooks; //get workbooks
            objBook = (Microsoft.Office.Interop.Excel.Workbook)(objBooks.Add(System.Reflection.Missing.Value)); //add a workbook


            objSheets = (Microsoft.Office.Interop.Excel.Sheets)objBook.Worksheets; //get sheets
            objSheet = (Microsoft.Office.Interop.Excel.Worksheet)(objSheets.get_Item(1)); //get sheet 1
            int contatore = 0;
            foreach (iGCol col in fGrid.Cols)
            {
                if (col.Visible)
                {
                    SetExcelCellValue(0, contatore, col.Text.ToString().ToUpper(), true);
                    contatore++;
                }
            }
            
            foreach (TenTec.Windows.iGridLib.iGRow GridRow in fGrid.Rows)
            {
                switch (GridRow.Type)
                {
                    case TenTec.Windows.iGridLib.iGRowType.Normal:
                        // Reset for each row so that each row's visible cells start again at sheet
                        // column A.
                        contatore = 0;
                        foreach (TenTec.Windows.iGridLib.iGCell Cell in GridRow.Cells)
                            if (Cell.Col.Visible)
                            {
                                // Text cells go through SetExcelCellValueString so they stay text.
                                // Other cells pass through date detection in SetExcelCellValue.
                                if (Cell.Type == iGCellType.Text)
                                {
                                    SetExcelCellValueString(GridRow.Index + 1, contatore, Convert.ToString(Cell.Value));
                                }
                                else {
                                    SetExcelCellValue(GridRow.Index + 1, contatore, Convert.ToString(Cell.Value));
                                }
                                contatore++;

                            }
                        break;
                    case TenTec.Windows.iGridLib.iGRowType.AutoGroupRow:
                        SetExcelCellValue(GridRow.Index + 1, 0, GridRow.RowTextCell.Value); break;
                    case TenTec.Windows.iGridLib.iGRowType.ManualGroupRow:
                        SetExcelCellValue(GridRow.Index + 1, 0, GridRow.RowTextCell.Value, true);
                        break;
                }
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
            objSheet.Columns.AutoFit();
            objApp.Visible = false;
            objApp.UserControl = false;

            objBook.SaveAs(pathdest, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, value, value, value, value, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive, value, value, value, value, value);

            objBook.Close(Type.Missing, Type.Missing, Type.Missing);
            objApp.Quit();


            return true;
        }
        catch (Exception e) { ChiudiExcel(); return false; }
    }

    



    /// <summary>
    /// Builds the same sheet as the path-taking esporta, but for all rows, visible or hidden. It
    /// then shows Excel to the user instead of saving. There is no try/catch, so any exception
    /// reaches the caller.
    /// </summary>
    public void esporta(iGrid fGrid)
    {
        System.Globalization.CultureInfo customCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
        

        objApp = new Microsoft.Office.Interop.Excel.Application(); //create new application
        objBooks = (Microsoft.Office.Interop.Excel.Workbooks)objApp.Workbooks; //get workbooks
        objBook = (Microsoft.Office.Interop.Excel.Workbook)(objBooks.Add(System.Reflection.Missing.Value)); //add a workbook


        objSheets = (Microsoft.Office.Interop.Excel.Sheets)objBook.Worksheets; //get sheets
        objSheet = (Microsoft.Office.Interop.Excel.Worksheet)(objSheets.get_Item(1)); //get sheet 1
        foreach (iGCol col in fGrid.Cols)
        {
            SetExcelCellValue(0, col.Index, col.Text.ToString().ToUpper(), true);
        }
        foreach (TenTec.Windows.iGridLib.iGRow GridRow in fGrid.Rows)
        {
            switch (GridRow.Type)
            {
                case TenTec.Windows.iGridLib.iGRowType.Normal:
                    foreach (TenTec.Windows.iGridLib.iGCell Cell in GridRow.Cells)
                        SetExcelCellValue(GridRow.Index + 1, Cell.ColIndex, Cell.Value );
                    break;
                    case TenTec.Windows.iGridLib.iGRowType.AutoGroupRow:
                    SetExcelCellValue(GridRow.Index + 1, 0, GridRow.RowTextCell.Value); break ;
                    case TenTec.Windows.iGridLib.iGRowType.ManualGroupRow:
                    SetExcelCellValue(GridRow.Index + 1, 0, GridRow.RowTextCell.Value , true);
                    break;
            }
        }


        System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
        objSheet.Columns.AutoFit();
        // Leaves the workbook open and under the user's control, so closing Excel is left to the
        // user.
        objApp.Visible = true;
        objApp.UserControl = true;
    }

    /// <summary>
    /// Turns zero-based row and column numbers into an A1 address. GetExcelAddr(0, 0) gives A1 and
    /// (2, 27) gives AB3.
    /// </summary>
    private string GetExcelAddr(int rowNo, int colNo)
    {
        string finalcolumn = GetExcelColumnName((colNo + 1));

        string cellAddress = finalcolumn + (rowNo + 1).ToString();
        return cellAddress;
    }

    /// <summary>
    /// Converts a one-based column number to letters. For 28, modulo is 27 % 26 = 1, giving B, and
    /// dividend becomes (28 - 1) / 26 = 1. Modulo 0 then gives A, so the result is AB. Zero gives
    /// an empty string.
    /// </summary>
    private string GetExcelColumnName(int columnNumber)
    {
        int dividend = columnNumber;
        string columnName = String.Empty;
        int modulo;

        while (dividend > 0)
        {
            modulo = (dividend - 1) % 26;
            columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
            dividend = (int)((dividend - modulo) / 26);
        }

        return columnName;
    }

    private void SetExcelCellValue(int rowNo, int colNo, Object value)
    {
        SetExcelCellValue(rowNo, colNo, value, false);
    }
    /// <summary>
    /// A leading apostrophe makes Excel keep the text as typed, so a code such as 00123 keeps its
    /// zeros. Values containing a comma are written unchanged. Any error is swallowed and the cell
    /// stays empty.
    /// </summary>
    private void SetExcelCellValueString(int rowNo, int colNo, Object value)
    {
        try
        {
            Microsoft.Office.Interop.Excel.Range range = objSheet.get_Range(GetExcelAddr(rowNo, colNo), System.Reflection.Missing.Value);
            if (!value.ToString().Contains(","))
            {
                range.Value2 = "'" + value;
            }
            else {
                range.Value2 = value;
            }
                
        }

        catch (Exception e)
        {

        }
    }
    /// <summary>
    /// If the value's text has no comma, it is tried as a date. A match is written as the date
    /// alone and sets the whole column's format to dd/MM/yyyy, and that format then applies to
    /// other cells in the column. Bold applies only in this no-comma branch, so a header containing
    /// a comma is not bold. A null value throws on ToString and, like any error, is skipped
    /// silently.
    /// </summary>
    private void SetExcelCellValue(int rowNo, int colNo, Object value, Boolean bold)
    {
        try
        {
            Microsoft.Office.Interop.Excel.Range range = objSheet.get_Range(GetExcelAddr(rowNo, colNo), System.Reflection.Missing.Value);
            if (!value.ToString().Contains(","))
            {
                DateTime theDate;
                bool isDate = DateTime.TryParse(value.ToString(), out theDate);
                if (isDate)
                {
                    range.EntireColumn.NumberFormat = "dd/MM/yyyy";
                    range.Value2 = theDate.Date;
                }
                else
                    range.Value2 = value;
                if(bold)
                    range.Font.Bold = true;
            }
            else
            {
                range.Value2 = value;
                
            }
        }

        catch (Exception e)
        {

        }

    }



    /// <summary>
    /// Returns false for an empty grid. Otherwise writes a header line and one line per row with
    /// the visible columns from colStart onward, each field followed by ';'; a cell holding ';', a
    /// quote or a line break is written in quotes. Exceptions are logged and rethrown.
    /// </summary>
    public Boolean salva_in_csv(iGrid dgGrid, String strPath, int colStart)
    {
        Boolean blnSave = false;
        try
        {
            if (dgGrid.Rows.Count == 0)
            {
                return false;
            }
            // The whole file is built in memory and written once at the end, so nothing reaches
            // disk if an exception occurs first.
            var testo = new StringBuilder();
            string riga = "";
            int n = 0;
            int numero_colonne = 1;
            // Header names are written as they are, without the quoting applied to cell values.
            for (int i = colStart; i < dgGrid.Cols.Count; i++)
            {
                if (dgGrid.Cols[i].Visible)
                {

                    riga += dgGrid.Cols[i].Text + ";";
                   numero_colonne +=1;
                }
                else
                    n++;


            }
            testo.Append(riga + Environment.NewLine);

            // Every row is written, including hidden and group rows. The cell loop uses the row's
            // own cell count but checks visibility on dgGrid.Cols.
            foreach (iGRow rowCurrent in dgGrid.Rows)
            {
                n = 0;
                numero_colonne = 1;
                for (int i = colStart; i < rowCurrent.Cells.Count; i++)
                {
                    if (dgGrid.Cols[i].Visible)
                    {

                     string valore = Convert.ToString(rowCurrent.Cells[i].Value);
                     // Example: a"b becomes "a""b" and 1;2 becomes "1;2", so a separator inside a
                     // value is not read as a new field.
                     if (valore.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) >= 0)
                         valore = "\"" + valore.Replace("\"", "\"\"") + "\"";
                     testo.Append( valore + ";");                
                         numero_colonne +=1;             
                  }
                    else
                        n++;
                }
                testo.Append(Environment.NewLine);
             }



            // The file ends with a line holding only the TOTALE label and its separator.
            testo.Append("TOTALE;");
            for (int i = colStart; i < dgGrid.Cols.Count; i++) {
                if (dgGrid.Cols[i].Visible)
                   numero_colonne += 1;
            }
            testo.Append(Environment.NewLine);


            // Passing false overwrites any existing file, and the default encoding is UTF-8
            // without a byte order mark. WriteLine adds one more line break, so the file ends with
            // an empty line.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(strPath, false))
            {
                sw.WriteLine(testo.ToString());
                sw.Close();
            }
            blnSave = true;

        }

        catch (Exception exc)
        {
            Console.Error.WriteLine(exc.Message);
            throw exc;
        }
        return blnSave;
    }



   

}
