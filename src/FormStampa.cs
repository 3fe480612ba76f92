/*
 * Wraps a print-configuration control in a small fixed dialog. Each property setter stores its
 * value and forwards it to the control at once, so values set before the form is shown reach the
 * control. When the control signals completion, the form records success and the page count and
 * then closes itself, so callers read StampaCompleta and NumPagine after the dialog ends.
 */
using System;
using System.Windows.Forms;
using TenTec.Windows.iGridLib;
using MySql.Data.MySqlClient;

namespace AlraLix
{
    public partial class FormStampa : Form
    {
        private iGrid _griglia = null;
        public bool StampaCompleta { get; set; }
        public iGrid Griglia
        {
            get
            {
                return _griglia;
            }
            set
            {
                _griglia = value;
                ctrlStampa1.Griglia = _griglia;
            }
        }
        private Margini _margini;
        private string _TestoPagine = null;
        private string _intestazione = null;
        private string _denominazioneAzienda = null;
        /// <summary>
        /// The constructor passes this true default to the control, which would otherwise keep the
        /// designer's false.
        /// </summary>
        private bool _attivaNumPagina = true;

        public FormStampa()
        {
            InitializeComponent();
            // The subscription must follow InitializeComponent, because ctrlStampa1 does not exist
            // until that call creates it.
            ctrlStampa1.StampaCompleta += new EventHandler(this.CtrlStampa1_StampaCompleta);
            ctrlStampa1.BtnStampaText = "STAMPA";
            ctrlStampa1.AttivaNumPagina = _attivaNumPagina;
        }

        private void FormStampa_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Written here only by the completion handler; if printing never completes, it keeps
        /// whatever the caller set, or 0.
        /// </summary>
        public int NumPagine { get; set; }
        public string Intestazione
        {
            get
            {
                return _intestazione;
            }
            set
            {
                _intestazione = value;
                ctrlStampa1.TitoloStampa = Intestazione;
            }
        }
        public string DenominazioneAzienda
        {
            get
            {
                return _denominazioneAzienda;
            }
            set
            {
                _denominazioneAzienda = value;
                ctrlStampa1.DenominazioneAzienda = DenominazioneAzienda;
            }
        }
        public string TestoPagine
        {
            get
            {
                return _TestoPagine;
            }
            set
            {
                _TestoPagine = value;
                ctrlStampa1.TestoPagine = TestoPagine;
            }
        }

        public bool AttivaNumPagina
        {
            get
            {
                return _attivaNumPagina;
            }
            set
            {
                _attivaNumPagina = value;
                ctrlStampa1.AttivaNumPagina = AttivaNumPagina;
            }
        }

        public Margini Margini
        {
            get
            {
                return _margini;
            }
            set
            {
                _margini = value;
                ctrlStampa1.Margini = this.Margini;
            }
        }

        /// <summary>
        /// If the form is closed any other way, StampaCompleta is never set here, so it stays at
        /// its previous value, false by default.
        /// </summary>
        private void CtrlStampa1_StampaCompleta(object sender, EventArgs e)
        {
            StampaCompleta = true;
            // The page count is copied before Close, so the caller can still read it after the
            // dialog returns.
            NumPagine = ctrlStampa1.numPagine;
            this.Close();
        }
    }
}
