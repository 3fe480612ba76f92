// Stands in for the Excel COM interop (Microsoft.Office.Interop.Excel): workbooks, sheets and cells are
// held in memory, and Workbook.SaveAs writes them to a real .xlsx through ClosedXML, whatever format is
// asked for. Members that COM hands back as untyped (Sheets[i], Cells[r, c]) are dynamic here too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlWorkbookNormal = -4143 }

    public enum XlSaveAsAccessMode { xlNoChange = 1, xlExclusive = 3 }

    public enum XlSheetType { xlWorksheet = -4167 }

    /// <summary>Colours as Excel's RGB numbers (red + green * 256 + blue * 65536).</summary>
    public enum XlRgbColor { rgbYellow = 65535 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        /// <summary>The sheets of the active (last added) workbook.</summary>
        public Sheets Worksheets => Workbooks.Items.Last().Worksheets;
        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        /// <summary>
        /// Quit does nothing here, unlike Excel, which closes the application.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Items = new List<Workbook>();

        /// <summary>
        /// Template is ignored and each new workbook gets three sheets, whereas Excel builds it
        /// from the template given.
        /// </summary>
        public Workbook Add(object Template)
        {
            var book = new Workbook();
            Items.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        /// <summary>A new workbook has three sheets, as Excel's classic default.</summary>
        public Sheets Worksheets { get; } = new Sheets(3);
        public Sheets Sheets => Worksheets;

        /// <summary>
        /// Only Filename is used; passwords, access mode and the other options are ignored, unlike
        /// Excel, which applies them.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local = null)
        {
            using (var book = new XLWorkbook())
            {
                foreach (Worksheet sheet in Worksheets.Items)
                {
                    IXLWorksheet ws = book.Worksheets.Add(sheet.Name);
                    foreach (var column in sheet.ColumnFormats)
                        ws.Column(column.Key).Style.NumberFormat.Format = column.Value;
                    foreach (var c in sheet.Data)
                    {
                        IXLCell cell = ws.Cell(c.Key.Item1, c.Key.Item2);
                        cell.Value = XLCellValue.FromObject(c.Value.Value);
                        if (c.Value.Bold)
                            cell.Style.Font.Bold = true;
                        if (c.Value.NumberFormat != null)
                            cell.Style.NumberFormat.Format = c.Value.NumberFormat;
                        if (c.Value.Color != null)
                        {
                            int rgb = Convert.ToInt32(c.Value.Color);
                            cell.Style.Fill.BackgroundColor = XLColor.FromArgb(rgb & 255, (rgb >> 8) & 255, (rgb >> 16) & 255);
                        }
                    }
                    if (sheet.AutoFitted)
                        ws.Columns().AdjustToContents();
                }
                using (FileStream file = File.Create((string)Filename))
                    book.SaveAs(file);
            }
        }

        /// <summary>
        /// Close does nothing here, so nothing is saved and the workbook stays in Workbooks; Excel
        /// closes it, saving first when SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();
        private int made;

        internal Sheets(int count) => Add(Missing.Value, Missing.Value, count, XlSheetType.xlWorksheet);

        public int Count => Items.Count;

        /// <summary>1-based, or by name.</summary>
        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public dynamic this[object Index] => get_Item(Index);

        public object get_Item(object Index) =>
            Index is string name ? Items.First(s => s.Name == name) : Items[Convert.ToInt32(Index) - 1];

        /// <summary>Adds Count sheets after After (or before Before, or at the end) and returns the first.</summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            int at = After is Worksheet after ? Items.IndexOf(after) + 1 : Before is Worksheet before ? Items.IndexOf(before) : Items.Count;
            int n = Count is Missing ? 1 : Convert.ToInt32(Count);
            for (int i = 0; i < n; i++)
                Items.Insert(at + i, new Worksheet(this, "Sheet" + ++made));
            return Items[at];
        }
    }

    internal class CellData
    {
        public object Value;
        public bool Bold;
        public string NumberFormat;
        public object Color;
    }

    public class Worksheet
    {
        private readonly Sheets parent;
        internal readonly Dictionary<Tuple<int, int>, CellData> Data = new Dictionary<Tuple<int, int>, CellData>();
        internal readonly Dictionary<int, string> ColumnFormats = new Dictionary<int, string>();
        internal bool AutoFitted;

        internal Worksheet(Sheets parent, string name) { this.parent = parent; Name = name; }

        public string Name { get; set; }
        public Range Cells => new Range(this, 0, 0);
        public Range Columns => new Range(this, 0, 0);

        public void Delete() => parent.Items.Remove(this);

        /// <summary>A single cell by its A1 address.</summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            // Cell2 is ignored and Cell1 must be one cell's address, unlike Excel, where Cell1 may
            // be a range such as A1:C3 and Cell2 sets a second corner.
            string address = ((string)Cell1).ToUpperInvariant();
            int split = address.IndexOfAny("0123456789".ToCharArray());
            int column = address.Substring(0, split).Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
            return new Range(this, int.Parse(address.Substring(split)), column);
        }
    }

    /// <summary>One cell (row and column from 1), a whole column (row 0) or the whole sheet (both 0).</summary>
    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row, column;

        internal Range(Worksheet sheet, int row, int column) { this.sheet = sheet; this.row = row; this.column = column; }

        private CellData Cell
        {
            get
            {
                var key = Tuple.Create(row, column);
                if (!sheet.Data.TryGetValue(key, out CellData cell))
                    sheet.Data[key] = cell = new CellData();
                return cell;
            }
        }

        /// <summary>Cells[row, column] of a sheet; assigning sets Value2.</summary>
        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get => new Range(sheet, Convert.ToInt32(RowIndex), Convert.ToInt32(ColumnIndex));
            set => new Range(sheet, Convert.ToInt32(RowIndex), Convert.ToInt32(ColumnIndex)).Value2 = value;
        }

        /// <summary>As typed into Excel: a leading apostrophe keeps the rest as text, and text that reads
        /// as a number in the current culture becomes that number.</summary>
        public object Value2
        {
            get => Cell.Value;
            set
            {
                if (value is string text && text.StartsWith("'"))
                    Cell.Value = text.Substring(1);
                else if (value is string number && double.TryParse(number, NumberStyles.Number, CultureInfo.CurrentCulture, out double d))
                    Cell.Value = d;
                else
                    Cell.Value = value;
            }
        }

        public Range EntireColumn => new Range(sheet, 0, column);

        public object NumberFormat
        {
            get => row == 0 ? (sheet.ColumnFormats.TryGetValue(column, out string format) ? format : null) : Cell.NumberFormat;
            set
            {
                if (row == 0)
                    sheet.ColumnFormats[column] = (string)value;
                else
                    Cell.NumberFormat = (string)value;
            }
        }

        public Font Font => new Font(Cell);
        public Interior Interior => new Interior(Cell);

        /// <summary>
        /// AutoFit marks the whole sheet, fitted at save, unlike Excel, which fits only this
        /// range's columns at once.
        /// </summary>
        public void AutoFit() => sheet.AutoFitted = true;
    }

    public class Font
    {
        private readonly CellData cell;
        internal Font(CellData cell) { this.cell = cell; }
        public object Bold { get => cell.Bold; set => cell.Bold = Convert.ToBoolean(value); }
    }

    public class Interior
    {
        private readonly CellData cell;
        internal Interior(CellData cell) { this.cell = cell; }
        public object Color { get => cell.Color; set => cell.Color = value; }
    }
}
