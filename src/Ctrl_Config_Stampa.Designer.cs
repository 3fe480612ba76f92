namespace AlraLix
{
    partial class Ctrl_Config_Stampa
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

        #region Codice generato da Progettazione componenti

        /// <summary> 
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkAdattaCelleStampa = new System.Windows.Forms.CheckBox();
            this.optStampaOriz = new System.Windows.Forms.RadioButton();
            this.optStampaVert = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.btnStampa = new System.Windows.Forms.Button();
            this.checkStampaDettagli = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.checkAdattaCelleStampa);
            this.groupBox1.Controls.Add(this.optStampaOriz);
            this.groupBox1.Controls.Add(this.optStampaVert);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.btnStampa);
            this.groupBox1.Controls.Add(this.checkStampaDettagli);
            this.groupBox1.Location = new System.Drawing.Point(3, 1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(140, 217);
            this.groupBox1.TabIndex = 56;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Opzioni di stampa";
            // 
            // checkAdattaCelleStampa
            // 
            this.checkAdattaCelleStampa.Checked = true;
            this.checkAdattaCelleStampa.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkAdattaCelleStampa.Location = new System.Drawing.Point(7, 60);
            this.checkAdattaCelleStampa.Name = "checkAdattaCelleStampa";
            this.checkAdattaCelleStampa.Size = new System.Drawing.Size(126, 33);
            this.checkAdattaCelleStampa.TabIndex = 58;
            this.checkAdattaCelleStampa.Text = "Adatta celle alla stampa";
            this.checkAdattaCelleStampa.UseVisualStyleBackColor = true;
            // 
            // optStampaOriz
            // 
            this.optStampaOriz.AutoSize = true;
            this.optStampaOriz.Checked = true;
            this.optStampaOriz.Location = new System.Drawing.Point(7, 139);
            this.optStampaOriz.Name = "optStampaOriz";
            this.optStampaOriz.Size = new System.Drawing.Size(77, 17);
            this.optStampaOriz.TabIndex = 57;
            this.optStampaOriz.TabStop = true;
            this.optStampaOriz.Text = "Orizzontale";
            this.optStampaOriz.UseVisualStyleBackColor = true;
            // 
            // optStampaVert
            // 
            this.optStampaVert.AutoSize = true;
            this.optStampaVert.Location = new System.Drawing.Point(7, 116);
            this.optStampaVert.Name = "optStampaVert";
            this.optStampaVert.Size = new System.Drawing.Size(66, 17);
            this.optStampaVert.TabIndex = 56;
            this.optStampaVert.Text = "Verticale";
            this.optStampaVert.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 99);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 13);
            this.label1.TabIndex = 55;
            this.label1.Text = "Orientamento pagina:";
            // 
            // btnStampa
            // 
            this.btnStampa.Location = new System.Drawing.Point(15, 166);
            this.btnStampa.Name = "btnStampa";
            this.btnStampa.Size = new System.Drawing.Size(104, 38);
            this.btnStampa.TabIndex = 59;
            this.btnStampa.Text = "STAMPA";
            this.btnStampa.Click += new System.EventHandler(this.btnStampa_Click_1);
            // 
            // checkStampaDettagli
            // 
            this.checkStampaDettagli.Location = new System.Drawing.Point(6, 19);
            this.checkStampaDettagli.Name = "checkStampaDettagli";
            this.checkStampaDettagli.Size = new System.Drawing.Size(126, 42);
            this.checkStampaDettagli.TabIndex = 54;
            this.checkStampaDettagli.Text = "Stampa con righe colorate";
            this.checkStampaDettagli.UseVisualStyleBackColor = true;
            // 
            // Ctrl_Config_Stampa
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new System.Drawing.Size(148, 221);
            this.Name = "Ctrl_Config_Stampa";
            this.Size = new System.Drawing.Size(148, 221);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkAdattaCelleStampa;
        private System.Windows.Forms.RadioButton optStampaOriz;
        private System.Windows.Forms.RadioButton optStampaVert;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnStampa;
        private System.Windows.Forms.CheckBox checkStampaDettagli;

    }
}
