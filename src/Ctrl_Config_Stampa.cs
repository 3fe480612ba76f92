/*
 * Opens a print preview of an iGrid that the host assigns, shaped by the options the user sets on
 * this control. Before a click, the host sets Griglia and may set the company name, title, footer
 * text and margins. Each click builds a new iGPrintManager from those properties and from the
 * checkbox and radio states, then stores the page count in numPagine and raises StampaCompleta.
 * The two click handlers are nearly identical, and the designer wires only btnStampa_Click_1 to
 * the button. That handler shows a message for an empty grid, while btnStampa_Click throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TenTec.Windows.iGridLib.Printing;
using System.Drawing.Printing;
using TenTec.Windows.iGridLib;

namespace AlraLix
{
    public partial class Ctrl_Config_Stampa : UserControl
    {
        private iGrid _griglia;
        private string _TestoPagine;
        bool _attivaNumPagina;
        /// <summary>
        /// Must be set before the button is clicked, since both handlers read Griglia.Rows first.
        /// </summary>
        public iGrid Griglia { get { return _griglia; } set { _griglia = value; } }
        /// <summary>
        /// An empty string leaves the button's current caption unchanged, but the value is still
        /// stored.
        /// </summary>
        public string BtnStampaText { get { return _BtnStampaText; } set { _BtnStampaText = value; if (_BtnStampaText != string.Empty) btnStampa.Text = _BtnStampaText; } }
        public string TitoloStampa { get { return _TitoloStampa; } set { _TitoloStampa = value; } }
        public string DenominazioneAzienda { get { return _denominazioneAzienda; } set { _denominazioneAzienda = value; } }

        public bool AttivaNumPagina
        {
            get { return _attivaNumPagina; }
            set { _attivaNumPagina = value; }
        }

        public string TestoPagine
        {
            get { return _TestoPagine; }
            set { _TestoPagine = value; }
        }

        /// <summary>
        /// Evento che cattura la stampa dell'utente
        /// </summary>
        public event EventHandler StampaCompleta;
        private string _BtnStampaText;
         string _TitoloStampa;
        /// <summary>
        /// Overwritten on every successful click with the page count computed for the chosen
        /// margins, orientation and style, so StampaCompleta handlers can read it.
        /// </summary>
        public int numPagine { get; set; }
        string _denominazioneAzienda;

        /// <summary>
        /// When null, the handlers fall back to fixed default margins instead.
        /// </summary>
        public Margini Margini { get; set; }
       
        public Ctrl_Config_Stampa()
        {
            InitializeComponent();
        }

        private void btnStampa_Click(object sender, EventArgs e)
        {
            try
            {
                if (Griglia.Rows.Count > 0)
                {
                    iGPrintManager _printer = new iGPrintManager();
                    Cursor = Cursors.WaitCursor;
                    _printer.Grid = _griglia;
              
                    // The name and the title share the header's middle section, with the name on
                    // its own line above the title. A null name still passes this test and adds
                    // only the line break.
                    if (_denominazioneAzienda != string.Empty)
                        _printer.DocumentHeader.MiddleSection.Text += _denominazioneAzienda + "\r\n";
                    if (_TitoloStampa != string.Empty)
                        _printer.DocumentHeader.MiddleSection.Text +=  _TitoloStampa;

                    _printer.DocumentHeader.MiddleSection.Font = new Font("Arial",12);

                    // A null or empty TestoPagine gives the default "page X of Y" footer, which
                    // uses the print manager's page placeholders. Otherwise the custom text
                    // replaces it.
                    if (string.IsNullOrEmpty(_TestoPagine))
                   {
                       _printer.PageFooter.RightSection.Text = "Pagina %[PageNumber] di %[PageCount]";
                          _printer.PageFooter.RightSection.Font = new Font("Tahoma",9.75f);
                   }
                   else
                   {
                       _printer.PageFooter.RightSection.Text = _TestoPagine;
                       _printer.PageFooter.RightSection.Font = new Font("Tahoma", 9.75f);

                   }
               

                    _printer.PrintPreviewSettings.WindowState = FormWindowState.Normal;
                    _printer.PrintingStyle = iGPrintingStyle.AsShown;
                    // Margins takes left, right, top, bottom in hundredths of an inch, so the
                    // default is 0.05" left and top and 0.35" right and bottom.
                    if (Margini == null)
                        _printer.Document.DefaultPageSettings.Margins = new Margins(5, 35, 5, 35);
                    else
                        _printer.Document.DefaultPageSettings.Margins = new Margins(Margini.Left, Margini.Right, Margini.Top,Margini.Bottom);

                    // Checked "righe colorate" selects the Advanced style, and unchecked selects
                    // Plain.
                    if (checkStampaDettagli.Checked)
                        _printer.PrintingStyle = iGPrintingStyle.Advanced;
                    else
                        _printer.PrintingStyle = iGPrintingStyle.Plain;

                    // The "Orizzontale" radio, checked by default in the designer, means
                    // landscape. "Verticale" means portrait.
                    _printer.Document.DefaultPageSettings.Landscape = optStampaOriz.Checked;

                    // Computed before the preview so the count reflects the settings applied
                    // above.
                    numPagine = _printer.CalcPageCount();

                    _printer.PrintPreview();

                    Cursor = Cursors.Default;
                    // Raised only after PrintPreview returns, and passes the click's own
                    // EventArgs.
                    if (StampaCompleta != null)
                        StampaCompleta(this, e);
                }
                else
                    throw new Exception("Nessun elemento in griglia.");
            }
            catch (Exception msg)
            {
                // Any failure, including the empty-grid exception above, reaches the caller as a
                // new Exception carrying only the original message.
                throw new Exception(msg.Message);
            }
        }

        private void btnStampa_Click_1(object sender, EventArgs e)
        {
            try
            {
                // With zero rows a message is shown, no preview opens and StampaCompleta is
                // not raised.
                if (Griglia.Rows.Count > 0)
                {
                    // A fresh manager per click, so header text appended with += starts empty each
                    // time.
                    iGPrintManager _printer = new iGPrintManager();
                    Cursor = Cursors.WaitCursor;
                    _printer.Grid = _griglia;

                    if (_denominazioneAzienda != string.Empty)
                        _printer.DocumentHeader.MiddleSection.Text += _denominazioneAzienda + "\r\n";
                    if (_TitoloStampa != string.Empty)
                        _printer.DocumentHeader.MiddleSection.Text += _TitoloStampa;

                    _printer.DocumentHeader.MiddleSection.Font = new Font("Arial", 12);

                    if (string.IsNullOrEmpty(_TestoPagine))
                    {
                        _printer.PageFooter.RightSection.Text = "Pagina %[PageNumber] di %[PageCount]";
                        _printer.PageFooter.RightSection.Font = new Font("Tahoma", 9.75f);
                    }
                    else
                    {
                        _printer.PageFooter.RightSection.Text = _TestoPagine;
                        _printer.PageFooter.RightSection.Font = new Font("Tahoma", 9.75f);

                    }


                    _printer.PrintPreviewSettings.WindowState = FormWindowState.Normal;
                    _printer.PrintingStyle = iGPrintingStyle.AsShown;
                    if (Margini == null)
                        _printer.Document.DefaultPageSettings.Margins = new Margins(5, 35, 5, 35);
                    else
                        _printer.Document.DefaultPageSettings.Margins = new Margins(Margini.Left, Margini.Right, Margini.Top , Margini.Bottom );

                    if (checkStampaDettagli.Checked)
                        _printer.PrintingStyle = iGPrintingStyle.Advanced;
                    else
                        _printer.PrintingStyle = iGPrintingStyle.Plain;

                    _printer.Document.DefaultPageSettings.Landscape = optStampaOriz.Checked;

                    // Stored before the preview opens, so it is available even if the user closes
                    // the preview without printing.
                    numPagine = _printer.CalcPageCount();
                    _printer.PrintPreview();

                    Cursor = Cursors.Default;
                    if (StampaCompleta != null)
                        StampaCompleta(this, e);
                }
                else
                    MessageBox.Show("Nessun elemento in griglia.");
            }
            catch (Exception msg)
            {
                // Failures such as a null Griglia reach the caller as a plain Exception with only
                // the original message.
                throw new Exception(msg.Message);
            }
        }
    }
}
