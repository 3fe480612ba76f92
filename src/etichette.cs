/*
 * Prints barcode labels for the lines of a stored document through a local RDLC report.
 * stampa_bc_documento loads the document, asks for confirmation and a printer, and then handles
 * each line that has a barcode. For each such line it builds an image, saves it to a fixed file
 * the report links to, sets the report parameters, and repeats render-and-print once per label.
 * Export renders the report into in-memory EMF pages, which CreateStream collects in m_streams;
 * Print then hands those pages one by one to PrintPage. m_streams and m_currentPageIndex are state
 * shared by these three methods, so Export must run before each Print.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;

using System.Drawing.Printing;

using BarcodeLib;
using Microsoft.Reporting.WinForms;


namespace AlraLix
{
    public class etichette
    {
        /// <summary>
        /// EMF pages from the latest render, one stream per page in page order. The list is
        /// replaced on each Export and read by PrintPage.
        /// </summary>
        private IList<Stream> m_streams;
        /// <summary>
        /// Index of the next page PrintPage will draw; Print resets it to 0 before each job.
        /// </summary>
        private int m_currentPageIndex;

        /// <summary>
        /// These values are only passed on to the documento and articolo constructors. etichetta is
        /// the report file name that stampa_bc_documento turns into a path.
        /// </summary>
        private string ip_server = "";
        private DataTable elenco_negozi = null;
        private DataTable elenco_negozi_tutti = null;

        private string etichetta = "";


        public etichette(string ip_server, DataTable elenco_negozi, DataTable elenco_negozi_tutti, string etichetta)
        {
            this.ip_server = ip_server;
            this.elenco_negozi = elenco_negozi;
            this.elenco_negozi_tutti = elenco_negozi_tutti;
            this.etichetta = etichetta;
        }
        /// <summary>
        /// Does nothing when id is empty. Otherwise id and idcentro must be numeric text, or
        /// parsing throws. larghezza_etichetta and altezza_etichetta are the label size in
        /// millimetres passed to Export. ruota turns each barcode image 90 degrees before it goes
        /// into the report.
        /// </summary>
        public void stampa_bc_documento(string id, string idcentro, string larghezza_etichetta, string altezza_etichetta, daticentri obj_mag, bool ruota)
        {
            documento obj_doc = new documento(ip_server, elenco_negozi, elenco_negozi_tutti);
            if (!id.Equals(""))
            {
                obj_doc.id = long.Parse(id);
                obj_doc.id_centro = System.Convert.ToInt32(idcentro);
                obj_doc.obj_magazzino = obj_mag;

                articolo obj_articolo = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                
                
                
                // Loads the header and detail lines; the confirmation below shows the loaded
                // document number.
                obj_doc.caricaDocumento();


                // Answering No ends the method without printing.
                DialogResult conferma = MessageBox.Show("STAMPA ETICHETTE DEL DOCUMENTO N. " + obj_doc.numero + " .\n\n CONTINUARE?", "ATTENZIONE", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (conferma == DialogResult.Yes)
                {
                    PrintDialog pDialog = new PrintDialog();
                    pDialog.UseEXDialog = true;
                    DialogResult result = pDialog.ShowDialog();
                    // The number of copies is applied by repeating each job, because Print builds
                    // a new PrintDocument that takes only the printer name.
                    int copie = pDialog.PrinterSettings.Copies;
                    string nome_stampante = pDialog.PrinterSettings.PrinterName;
                    if (result == DialogResult.OK)
                    {
                        LocalReport cReport = new LocalReport();
                        string percorso_report = "";
                        // A leading '+' picks a report from the fixed report folder, with the '+'
                        // dropped and ".rdlc" turned into "_doc.rdlc". For example, "+lab.rdlc"
                        // becomes "C:\tordevan\gestmobile\report\lab_doc.rdlc". Any other name is
                        // taken relative to the executable's folder.
                        if (etichetta.IndexOf('+') == 0)
                        {
                            percorso_report = "C:\\tordevan\\gestmobile\\report\\" + etichetta.Substring(1).Replace(".rdlc", "_doc.rdlc");

                        }
                        else
                        {
                            percorso_report = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + etichetta;
                        }
                        // A missing report file shows an error and nothing is printed.
                        if (!File.Exists(percorso_report))
                        {
                            MessageBox.Show("Report non trovato!", "ERRORE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            cReport.ReportPath = percorso_report;

                            cReport.EnableExternalImages = true;
                            foreach (dettagli_doc obj_det in obj_doc.dettagli)
                            {
                                string codart = obj_det.cod_articolo;
                                string barcode2 = obj_det.cod_ean;
                                // Lines with an empty EAN code get no label.
                                if (!barcode2.Equals(""))
                                {
                                    string desart = "";
                                    int qta = obj_det.QTA;
                                    int iddett = obj_det.IDRIGA;
                                    string prezzo = obj_det.prezzo_vendita.ToString();

                                    obj_articolo = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                                    // When the line has an article code, the description comes
                                    // from that article's record for the store obj_mag.codice.
                                    // Otherwise the line's own description is used.
                                    if (!obj_det.cod_articolo.Equals(""))
                                    {
                                        string idcentro2 = Convert.ToString(obj_mag.codice);
                                        obj_articolo.getArticoloPV(codart, idcentro2);
                                        desart = obj_articolo.descrizione;
                                    }
                                    else
                                    {
                                        obj_articolo.esiste = true;
                                        desart = obj_det.descrizione;
                                    }

                                    Barcode barcode = new Barcode();
                                    barcode.Alignment = AlignmentPositions.CENTER;
                                    TYPE type = TYPE.CODE39;
                                    // The barcode type depends on the code's length: 13 characters
                                    // use EAN13, 12 use UCC12, 8 use EAN8, and any other length
                                    // uses CODE39Extended. For example, "8001234567890" has 13
                                    // characters, so it is first tried as EAN13.
                                    if (barcode2.Length == 13)
                                    {
                                        type = TYPE.EAN13;
                                    }
                                    else if (barcode2.Length == 12)
                                    {
                                        type = TYPE.UCC12;
                                    }
                                    else if (barcode2.Length == 8)
                                    {
                                        type = TYPE.EAN8;
                                    }
                                    else
                                    {
                                        type = TYPE.CODE39Extended;
                                    }
                                    barcode.EncodedType = type;
                                    barcode.IncludeLabel = true;



                                    Image img;
                                    // If the chosen type rejects the value, for example letters in
                                    // a 13-character code, encoding is tried again as CODE128. An
                                    // error from that second try is not caught here and ends the
                                    // method.
                                    try
                                    {
                                        img = barcode.Encode(type, barcode2, System.Drawing.Color.Black, System.Drawing.Color.White, 300, 100);
                                    }
                                    catch (Exception ex)
                                    {
                                        type = TYPE.CODE128;
                                        img = barcode.Encode(type, barcode2, System.Drawing.Color.Black, System.Drawing.Color.White, 300, 100);
                                    }
                                    if (ruota)
                                        img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                    // Every line writes its image to the same file, so each
                                    // barcode replaces the previous one before its labels are
                                    // rendered.
                                    if (System.IO.File.Exists("C:\\tordevan\\gestmobile\\report\\barcode.jpg"))
                                    {
                                        System.IO.File.Delete("C:\\tordevan\\gestmobile\\report\\barcode.jpg");
                                        img.Save("C:\\tordevan\\gestmobile\\report\\barcode.jpg");

                                    }
                                    else
                                        img.Save("C:\\tordevan\\gestmobile\\report\\barcode.jpg");
                                    List<ReportParameter> parms = new List<ReportParameter>();
                                    // Add any parameters your report requires
                                    parms.Add(new ReportParameter("codice", codart));
                                    parms.Add(new ReportParameter("descr", desart));
                                    string imagePath = "file://C:\\tordevan\\gestmobile\\report\\barcode.jpg";
                                    parms.Add(new ReportParameter("Pic", imagePath));
                                    // The price goes to text and back using the current culture,
                                    // then is shown with two decimals and group separators. Under
                                    // an English culture, 1234.5 becomes "1,234.50".
                                    decimal prezzoval = Convert.ToDecimal(prezzo);
                                    parms.Add(new ReportParameter("prezzo", prezzoval.ToString("N2")));

                                    cReport.SetParameters(parms);
                                    // Each label is its own render and print job, for qta times
                                    // copie jobs in total. A line with QTA 3 and 2 copies sends 6
                                    // jobs.
                                    for (int i = 0; i < qta; i++)
                                    {
                                        for (int n = 0; n < copie; n++)
                                        {
                                            Export(cReport, larghezza_etichetta, altezza_etichetta);
                                            Print(nome_stampante);

                                        }

                                    }
                                }

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Callback passed to LocalReport.Render, which calls it once per rendered page. Each new
        /// MemoryStream is kept in m_streams in page order; name, extension, encoding and MIME type
        /// are ignored.
        /// </summary>
        private Stream CreateStream(string name, string fileNameExtension, Encoding encoding, string mimeType, bool willSeek)
        {
            Stream stream = new MemoryStream();
            m_streams.Add(stream);
            return stream;
        }

        // Export the given report as an EMF (Enhanced Metafile) file.
        private void Export(LocalReport report, string larghezza, string altezza)
        {

            // The page size comes from the label size in millimetres, with 1.27 mm margins on each
            // side.
            string deviceInfo =
              @"<DeviceInfo>
                <OutputFormat>EMF</OutputFormat>
                <PageWidth>" + larghezza + "mm</PageWidth><PageHeight>" + altezza + "mm</PageHeight>" +
                "<MarginTop>1.27mm</MarginTop><MarginLeft>1.27mm</MarginLeft><MarginRight>1.27mm</MarginRight><MarginBottom>1.27mm</MarginBottom></DeviceInfo>";


            //larghezza&altezza == caratteristiche della tua stampante!!!!!

            m_streams = new List<Stream>();
            Warning[] warnings;

            // Render calls CreateStream for each page, so m_streams has to be a new list before
            // this call. That also drops the pages of the previous label.
            report.Render("Image", deviceInfo, CreateStream, out warnings);
            // Writing leaves each stream at its end, so the positions are rewound for Metafile to
            // read each page from the start.
            foreach (Stream stream in m_streams)
                stream.Position = 0;
        }


        /// <summary>
        /// Sends the pages of the last Export to the named printer as one job, and throws when
        /// Export produced no pages.
        /// </summary>
        private void Print(string nome_stampante)
        {
            if (m_streams == null || m_streams.Count == 0)
                throw new Exception("Error: no stream to print.");
            PrintDocument printDoc = new PrintDocument();
            // IsValid is checked on the default printer settings, before the selected printer name
            // is applied.
            if (!printDoc.PrinterSettings.IsValid)
            {
                throw new Exception("Error: cannot find the default printer.");
            }
            else
            {
                printDoc.DefaultPageSettings.Landscape = false;
                printDoc.PrinterSettings.PrinterName = nome_stampante;
                printDoc.PrintPage += new PrintPageEventHandler(PrintPage);

                m_currentPageIndex = 0;
                // Print raises PrintPage once for each page until HasMorePages is false.
                printDoc.Print();
            }
        }
        /// <summary>
        /// Draws the page at m_currentPageIndex and then moves the index on.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs ev)
        {
            Metafile pageImage = new Metafile(m_streams[m_currentPageIndex]);
            // The Graphics origin is at the printable area, so shifting by the hard margins puts
            // the page at the paper's physical top-left corner, and the image covers the full page
            // bounds.
            Rectangle adjustedRect = new Rectangle(
                ev.PageBounds.Left - (int)ev.PageSettings.HardMarginX,
                ev.PageBounds.Top - (int)ev.PageSettings.HardMarginY,
                ev.PageBounds.Width,
                ev.PageBounds.Height);

            // Draw a white background for the report
            ev.Graphics.FillRectangle(Brushes.White, adjustedRect);

            // Draw the report content
            ev.Graphics.DrawImage(pageImage, adjustedRect);

            ++m_currentPageIndex;

            // Prepare for next page. Make sure we haven't hit the end.
            ev.HasMorePages = m_currentPageIndex < m_streams.Count;
        }
    }
}
