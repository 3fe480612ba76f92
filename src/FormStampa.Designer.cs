namespace AlraLix
{
    partial class FormStampa
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormStampa));
            this.ctrlStampa1 = new AlraLix.Ctrl_Config_Stampa();
            this.SuspendLayout();
            // 
            // ctrlStampa1
            // 
            this.ctrlStampa1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ctrlStampa1.AttivaNumPagina = false;
            this.ctrlStampa1.BtnStampaText = null;
            this.ctrlStampa1.DenominazioneAzienda = null;
            this.ctrlStampa1.Griglia = null;
            this.ctrlStampa1.Location = new System.Drawing.Point(8, 9);
            this.ctrlStampa1.Margini = null;
            this.ctrlStampa1.MinimumSize = new System.Drawing.Size(148, 221);
            this.ctrlStampa1.Name = "ctrlStampa1";
            this.ctrlStampa1.numPagine = 0;
            this.ctrlStampa1.Size = new System.Drawing.Size(159, 221);
            this.ctrlStampa1.TabIndex = 1;
            this.ctrlStampa1.TestoPagine = null;
            this.ctrlStampa1.TitoloStampa = null;
            // 
            // FormStampa
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(176, 239);
            this.Controls.Add(this.ctrlStampa1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormStampa";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "STAMPA";
            this.Load += new System.EventHandler(this.FormStampa_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private Ctrl_Config_Stampa ctrlStampa1;
    }
}
