// Stands in for the iGrid print manager (TenTec.Windows.iGridLib.Printing): lays the visible rows and
// columns of an iGrid out on a PrintDocument, with a document header on the first page and a page
// footer on every page (%[PageNumber] and %[PageCount] filled in). Like any PrintDocument it needs a
// printer installed (on Mono: a CUPS queue).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace TenTec.Windows.iGridLib.Printing
{
    public enum iGPrintingStyle { AsShown, Advanced, Plain }

    public class iGPrintSection
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; } = new Font("Arial", 10);
    }

    public class iGPrintArea
    {
        public iGPrintSection MiddleSection { get; } = new iGPrintSection();
        public iGPrintSection RightSection { get; } = new iGPrintSection();
    }

    public class iGPrintPreviewSettings
    {
        public FormWindowState WindowState { get; set; } = FormWindowState.Maximized;
    }

    public class iGPrintManager
    {
        public iGrid Grid { get; set; }
        public iGPrintArea DocumentHeader { get; } = new iGPrintArea();
        public iGPrintArea PageFooter { get; } = new iGPrintArea();
        public iGPrintPreviewSettings PrintPreviewSettings { get; } = new iGPrintPreviewSettings();
        /// <summary>Plain: no fills; Advanced: alternate rows shaded; AsShown: rows in the grid's BackColor.</summary>
        public iGPrintingStyle PrintingStyle { get; set; } = iGPrintingStyle.AsShown;
        public PrintDocument Document { get; } = new PrintDocument();

        private int page, pageCount, firstPageRows, otherPageRows;
        private List<iGCol> cols;
        private List<iGRow> rows;
        private float[] widths;

        public iGPrintManager()
        {
            Document.BeginPrint += (s, e) => page = 0;
            Document.PrintPage += PrintPage;
        }

        /// <summary>Runs the document through a preview controller and returns the pages it made.</summary>
        public int CalcPageCount()
        {
            PrintController old = Document.PrintController;
            Document.PrintController = new PreviewPrintController();
            try { Document.Print(); }
            finally { Document.PrintController = old; }
            return pageCount;
        }

        public void PrintPreview()
        {
            using (var dialog = new PrintPreviewDialog { Document = Document, WindowState = PrintPreviewSettings.WindowState })
                dialog.ShowDialog();
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle b = e.MarginBounds;
            Font font = Grid.Font, bold = new Font(font, FontStyle.Bold);
            float rowH = font.GetHeight(g) + 4;
            float headerH = DocumentHeader.MiddleSection.Text == "" ? 0
                : g.MeasureString(DocumentHeader.MiddleSection.Text, DocumentHeader.MiddleSection.Font, b.Width).Height + rowH / 2;
            float footerH = PageFooter.RightSection.Font.GetHeight(g) + rowH / 2;
            if (page == 0)
                Layout(g, b, font, bold, rowH, headerH, footerH);

            float y = b.Top;
            if (page == 0 && headerH > 0)
            {
                g.DrawString(DocumentHeader.MiddleSection.Text, DocumentHeader.MiddleSection.Font, Brushes.Black,
                    new RectangleF(b.Left, y, b.Width, headerH), new StringFormat { Alignment = StringAlignment.Center });
                y += headerH;
            }

            Brush headFill = PrintingStyle == iGPrintingStyle.Plain ? null : Brushes.LightGray;
            float x = b.Left;
            for (int c = 0; c < cols.Count; x += widths[c], c++)
                DrawCell(g, cols[c].Text, bold, new RectangleF(x, y, widths[c], rowH), headFill);
            y += rowH;

            int first = page == 0 ? 0 : firstPageRows + (page - 1) * otherPageRows;
            int last = Math.Min(rows.Count, first + (page == 0 ? firstPageRows : otherPageRows));
            for (int r = first; r < last; r++, y += rowH)
            {
                iGRow row = rows[r];
                if (row.Type != iGRowType.Normal)
                {
                    DrawCell(g, Convert.ToString(row.RowTextCell.Value), row.Type == iGRowType.ManualGroupRow ? bold : font,
                        new RectangleF(b.Left, y, widths.Sum(), rowH), PrintingStyle == iGPrintingStyle.Plain ? null : Brushes.Gainsboro);
                    continue;
                }
                // AsShown fills each normal row with the grid's BackColor only, whereas the real
                // print manager prints cells in the colours and fonts the grid shows them with.
                Brush fill = PrintingStyle == iGPrintingStyle.AsShown ? new SolidBrush(Grid.BackColor)
                    : PrintingStyle == iGPrintingStyle.Advanced && r % 2 == 1 ? Brushes.WhiteSmoke : null;
                x = b.Left;
                for (int c = 0; c < cols.Count; x += widths[c], c++)
                    DrawCell(g, Convert.ToString(row.Cells[cols[c].Index].Value), font, new RectangleF(x, y, widths[c], rowH), fill);
            }

            page++;
            string footer = PageFooter.RightSection.Text.Replace("%[PageNumber]", page.ToString()).Replace("%[PageCount]", pageCount.ToString());
            g.DrawString(footer, PageFooter.RightSection.Font, Brushes.Black, new RectangleF(b.Left, b.Bottom - footerH, b.Width, footerH),
                new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far });
            e.HasMorePages = page < pageCount;
        }

        /// <summary>Picks the visible columns and rows, sizes the columns to their text (shrunk to the page
        /// width) and counts the rows each page holds.</summary>
        private void Layout(Graphics g, Rectangle b, Font font, Font bold, float rowH, float headerH, float footerH)
        {
            cols = Grid.Cols.Where(c => c.Visible).ToList();
            rows = Grid.Rows.Where(r => r.Visible).ToList();
            widths = cols.Select(c => Math.Max(g.MeasureString(c.Text ?? "", bold).Width,
                rows.Where(r => r.Type == iGRowType.Normal)
                    .Select(r => g.MeasureString(Convert.ToString(r.Cells[c.Index].Value), font).Width)
                    .DefaultIfEmpty(0).Max()) + 6).ToArray();
            float scale = Math.Min(1, b.Width / Math.Max(1, widths.Sum()));
            widths = widths.Select(w => w * scale).ToArray();
            firstPageRows = Math.Max(1, (int)((b.Height - headerH - footerH - rowH) / rowH));
            otherPageRows = Math.Max(1, (int)((b.Height - footerH - rowH) / rowH));
            pageCount = 1 + (Math.Max(0, rows.Count - firstPageRows) + otherPageRows - 1) / otherPageRows;
        }

        private static void DrawCell(Graphics g, string text, Font font, RectangleF r, Brush fill)
        {
            if (fill != null)
                g.FillRectangle(fill, r);
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
            g.DrawString(text, font, Brushes.Black, RectangleF.Inflate(r, -2, 0),
                new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter });
        }
    }
}
