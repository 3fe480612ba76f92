using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using BarcodeLib;
using Microsoft.Reporting.WinForms;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Funzioni di servizio: tabella temporanea tmp_table dell'operatore (schema npuntocassa),
    /// formule di prezzo, conversione delle colonne di una DataTable e generazione delle
    /// fidelity digitali.
    /// </summary>
    public class Utility_lib
    {
        private string ip_server = "";
        private List<Stream> pagine_report;

        // Lo stesso report che fidelity.genera_file_fidelity controlla prima di chiamare
        // genera_fidelity_digitale_conReport.
        private const string report_fidelity = "C:\\tordevan\\gestmobile\\report_nuovi\\rptFidelity.rdlc";

        public Utility_lib(string ip)
        {
            this.ip_server = ip;
        }

        #region tmp_table

        /// <summary>
        /// Cancella tutte le righe dell'operatore dalla tabella temporanea.
        /// </summary>
        public void elimina_da_Tmp_Table(string operatore)
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = "delete from tmp_table where operatore=@operatore";
            cmd.Parameters.AddWithValue("@operatore", operatore);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Scrive una riga (v1..v5, d1..d5) sulla connessione centrale del chiamante, che resta aperta.
        /// </summary>
        public void insert_in_Tmp_Table(string operatore, string v1, string v2, string v3, string v4, string v5,
            decimal d1, decimal d2, decimal d3, decimal d4, decimal d5, MySqlConnection connessione_centrale)
        {
            MySqlCommand cmd = connessione_centrale.CreateCommand();
            cmd.CommandText = "insert into tmp_table(operatore,v1,v2,v3,v4,v5,d1,d2,d3,d4,d5) values (@operatore,@v1,@v2,@v3,@v4,@v5,@d1,@d2,@d3,@d4,@d5)";
            aggiungi_parametri(cmd, operatore, v1, v2, v3, v4, v5, d1, d2, d3, d4, d5);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Scrive una riga (v1..v6, d1..d5) aprendo una propria connessione centrale.
        /// </summary>
        public void insert_in_Tmp_Table(string operatore, string v1, string v2, string v3, string v4, string v5,
            decimal d1, decimal d2, decimal d3, decimal d4, decimal d5, string v6)
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = "insert into tmp_table(operatore,v1,v2,v3,v4,v5,v6,d1,d2,d3,d4,d5) values (@operatore,@v1,@v2,@v3,@v4,@v5,@v6,@d1,@d2,@d3,@d4,@d5)";
            aggiungi_parametri(cmd, operatore, v1, v2, v3, v4, v5, d1, d2, d3, d4, d5);
            cmd.Parameters.AddWithValue("@v6", v6);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        private static void aggiungi_parametri(MySqlCommand cmd, string operatore, string v1, string v2, string v3, string v4, string v5,
            decimal d1, decimal d2, decimal d3, decimal d4, decimal d5)
        {
            cmd.Parameters.AddWithValue("@operatore", operatore);
            cmd.Parameters.AddWithValue("@v1", v1);
            cmd.Parameters.AddWithValue("@v2", v2);
            cmd.Parameters.AddWithValue("@v3", v3);
            cmd.Parameters.AddWithValue("@v4", v4);
            cmd.Parameters.AddWithValue("@v5", v5);
            cmd.Parameters.AddWithValue("@d1", d1);
            cmd.Parameters.AddWithValue("@d2", d2);
            cmd.Parameters.AddWithValue("@d3", d3);
            cmd.Parameters.AddWithValue("@d4", d4);
            cmd.Parameters.AddWithValue("@d5", d5);
        }

        /// <summary>
        /// Le righe dell'operatore nella tabella temporanea. La connessione puo' arrivare chiusa:
        /// in quel caso viene aperta qui e richiusa alla fine.
        /// </summary>
        public DataTable dammi_dati_tmptable(string operatore, MySqlConnection connessione)
        {
            DataTable dt = new DataTable();
            bool aperta_qui = false;
            if (connessione.State != ConnectionState.Open)
            {
                connessione.Open();
                aperta_qui = true;
            }
            MySqlDataAdapter da = new MySqlDataAdapter("select * from npuntocassa.tmp_table where operatore=@operatore", connessione);
            da.SelectCommand.Parameters.AddWithValue("@operatore", operatore);
            da.Fill(dt);
            if (aperta_qui)
                connessione.Close();
            return dt;
        }

        #endregion

        #region formule

        /// <summary>
        /// Calcola una formula di prezzo. Le variabili sono C (costo), P (prezzo), S (street price),
        /// PA (prezzo di anagrafica) e CN (canone), per esempio "C*1,1" o "P-C". La virgola decimale
        /// e' letta come punto. Restituisce 0 quando la formula non si puo' calcolare.
        /// </summary>
        public static double calcola_formula(string formula, double costo, double prezzo, double street, double prezzo_anag, double canone)
        {
            double risultato = 0;
            string espressione = (formula ?? "").ToUpper().Replace(",", ".");
            espressione = Regex.Replace(espressione, "[A-Z]+", delegate (Match m)
            {
                switch (m.Value)
                {
                    case "C": return numero_formula(costo);
                    case "P": return numero_formula(prezzo);
                    case "S": return numero_formula(street);
                    case "PA": return numero_formula(prezzo_anag);
                    case "CN": return numero_formula(canone);
                    default: return m.Value;
                }
            });
            try
            {
                double valore = Convert.ToDouble(new DataTable().Compute(espressione, ""));
                if (!double.IsInfinity(valore) && !double.IsNaN(valore))
                    risultato = valore;
            }
            catch (Exception)
            {
                risultato = 0;
            }
            return risultato;
        }

        private static string numero_formula(double valore)
        {
            return "(" + valore.ToString("R", CultureInfo.InvariantCulture) + ")";
        }

        #endregion

        #region colonne DataTable

        /// <summary>
        /// Sostituisce la colonna con una dello stesso nome e posizione del tipo indicato, convertendo
        /// i valori. Vuoti e date MySQL non valide diventano DBNull. Una colonna che non c'e' e' ignorata.
        /// </summary>
        public void ConvertColumnType(DataTable dt, string nome_colonna, Type tipo)
        {
            if (!dt.Columns.Contains(nome_colonna))
                return;
            DataColumn vecchia = dt.Columns[nome_colonna];
            if (vecchia.DataType == tipo)
                return;
            int posizione = vecchia.Ordinal;
            DataColumn nuova = new DataColumn(nome_colonna + "_convertita", tipo);
            dt.Columns.Add(nuova);
            foreach (DataRow riga in dt.Rows)
                riga[nuova] = converti_valore(riga[vecchia], tipo);
            dt.Columns.Remove(vecchia);
            nuova.ColumnName = nome_colonna;
            nuova.SetOrdinal(posizione);
        }

        private static object converti_valore(object valore, Type tipo)
        {
            if (valore == null || valore == DBNull.Value)
                return DBNull.Value;
            if (valore is MySqlDateTime)
            {
                MySqlDateTime data = (MySqlDateTime)valore;
                if (!data.IsValidDateTime)
                    return DBNull.Value;
                valore = data.GetDateTime();
            }
            if (valore is string && ((string)valore).Trim().Equals(""))
                return DBNull.Value;
            return Convert.ChangeType(valore, tipo);
        }

        /// <summary>
        /// Le colonne MySqlDateTime (tipo proprio di MySql.Data) diventano DateTime, cosi' la tabella
        /// si puo' serializzare senza MySql.Data. Si chiama dopo FillSchema e prima di Fill.
        /// </summary>
        public void rimuovi_mysqldata_datatable(DataTable dt)
        {
            List<string> colonne = new List<string>();
            foreach (DataColumn colonna in dt.Columns)
            {
                if (colonna.DataType == typeof(MySqlDateTime))
                    colonne.Add(colonna.ColumnName);
            }
            foreach (string nome in colonne)
                ConvertColumnType(dt, nome, typeof(DateTime));
        }

        #endregion

        #region fidelity digitali

        /// <summary>
        /// Salva l'immagine del codice a barre della card in url\fidelity\card.png (la card e' gia'
        /// in fidelity_digitali, vedi fidelity.insertFidelityDigitali). Restituisce i file scritti.
        /// </summary>
        public int genera_fidelity_digitale(string card, bool ruota, string url)
        {
            string file_card = Path.Combine(cartella_fidelity(url), card + ".png");
            immagine_barcode(card, ruota).Save(file_card, ImageFormat.Png);
            return File.Exists(file_card) ? 1 : 0;
        }

        /// <summary>
        /// Come genera_fidelity_digitale, ma l'immagine e' la prima pagina del report rptFidelity.rdlc
        /// (parametri codice e Pic, il codice a barre salvato in url\fidelity\card_barcode.png).
        /// </summary>
        public int genera_fidelity_digitale_conReport(string card, bool ruota, string url)
        {
            string cartella = cartella_fidelity(url);
            string percorso_barcode = Path.Combine(cartella, card + "_barcode.png");
            immagine_barcode(card, ruota).Save(percorso_barcode, ImageFormat.Png);

            LocalReport report = new LocalReport();
            report.ReportPath = report_fidelity;
            report.EnableExternalImages = true;
            List<ReportParameter> parametri = new List<ReportParameter>();
            parametri.Add(new ReportParameter("codice", card));
            parametri.Add(new ReportParameter("Pic", "file://" + Path.GetFullPath(percorso_barcode)));
            report.SetParameters(parametri);

            pagine_report = new List<Stream>();
            Warning[] avvisi;
            report.Render("Image", "<DeviceInfo><OutputFormat>PNG</OutputFormat></DeviceInfo>", crea_stream, out avvisi);
            string file_card = Path.Combine(cartella, card + ".png");
            using (FileStream file = new FileStream(file_card, FileMode.Create))
            {
                pagine_report[0].Position = 0;
                pagine_report[0].CopyTo(file);
            }
            return File.Exists(file_card) ? 1 : 0;
        }

        private Stream crea_stream(string name, string fileNameExtension, Encoding encoding, string mimeType, bool willSeek)
        {
            Stream stream = new MemoryStream();
            pagine_report.Add(stream);
            return stream;
        }

        private static string cartella_fidelity(string url)
        {
            string cartella = Path.Combine(url, "fidelity");
            Directory.CreateDirectory(cartella);
            return cartella;
        }

        /// <summary>
        /// EAN13 per i codici di 13 cifre (come quelli di fidelity.genera_FidelityDigitali), altrimenti
        /// CODE128; come in etichette, un codice che EAN13 rifiuta si ricodifica in CODE128.
        /// </summary>
        private static Image immagine_barcode(string card, bool ruota)
        {
            Barcode barcode = new Barcode();
            barcode.Alignment = AlignmentPositions.CENTER;
            TYPE tipo = TYPE.CODE128;
            if (card.Length == 13)
                tipo = TYPE.EAN13;
            barcode.EncodedType = tipo;
            barcode.IncludeLabel = true;
            Image img;
            try
            {
                img = barcode.Encode(tipo, card, Color.Black, Color.White, 300, 100);
            }
            catch (Exception)
            {
                img = barcode.Encode(TYPE.CODE128, card, Color.Black, Color.White, 300, 100);
            }
            if (ruota)
                img.RotateFlip(RotateFlipType.Rotate90FlipNone);
            return img;
        }

        #endregion
    }
}
