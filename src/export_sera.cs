/*
 * Builds an Excel workbook from employee target data supplied by a target_dipendenti instance.
 * esporta_sera fetches two result tables and turns each one into two pivot grids with
 * costruisci_datatable_operatore: one grid of activations and one of values, each with one column
 * per operator. It puts the four grids in a DataSet in a fixed order, and DatasetExportToExcel
 * writes them to four named sheets through Excel COM automation. Both public methods return false
 * on failure and write the exception to a text log instead of rethrowing it.
 */
using Interop = Microsoft.Office.Interop;

using System;
using System.Data;
using System.IO;
using System.Text;

using System.Drawing;
using System.Linq;

namespace AlraLix
{
    public class export_sera
    {
        //ip del server
        private string ip_server = "";
        /// <summary>
        /// Directory for the error logs, shared by all instances. It must already exist, because
        /// the log writers open a file in it without creating the folder.
        /// </summary>
        private static string path_log = @"C:\tordevan\gestmobile\log\";

        //oggetto target dipendenti
        target_dipendenti obj_dip = null;

        /// <summary>
        /// Keeps the server address and builds the target_dipendenti object from it; every data
        /// fetch in esporta_sera goes through that object.
        /// </summary>
        public export_sera(string ip_server)
        {
            this.ip_server = ip_server;
            obj_dip = new target_dipendenti(this.ip_server);
        }

        //funzione che esporta il target dipendenti in excel
        public bool esporta_sera(string id_target, string path_file_completo)
        {
            // Stays false unless the workbook is saved, so an exception anywhere in the try block
            // returns false after it is logged.
            bool esportazione_ok = false;

            try
            {

                // The table fetched with false feeds both daily sheets and the one fetched with
                // true feeds both monthly sheets, despite the variable names.
                DataTable dt_target_attivazioni = obj_dip.dammi_dati_elaborazione(id_target, false);
                DataTable dt_target_valenze = obj_dip.dammi_dati_elaborazione(id_target, true);


                //creo una nuova variabile  di datatable che conterrà gli operatori come colonne
                DataTable dt_master_target_attivazioni = new DataTable();
                DataTable dt_master_target_valenze = new DataTable();

                // Each grid starts as an empty table, so the DataSet still holds four tables when
                // a fetch returns no rows, and each sheet stays in its position.
                DataTable dt_master_target_attivazioni_mensili = new DataTable();
                DataTable dt_master_target_valenze_mensili = new DataTable();




                // Each source table is pivoted twice: true picks the attivazioni column and false
                // picks the valenza column. Empty source tables are not pivoted.
                if (dt_target_attivazioni.Rows.Count > 0)
                {
                    dt_master_target_attivazioni = costruisci_datatable_operatore(dt_target_attivazioni, true, false);
                    dt_master_target_valenze = costruisci_datatable_operatore(dt_target_attivazioni, false, false);
                }

                if (dt_target_valenze.Rows.Count > 0)
                {
                    dt_master_target_attivazioni_mensili = costruisci_datatable_operatore(dt_target_valenze, true, false);
                    dt_master_target_valenze_mensili = costruisci_datatable_operatore(dt_target_valenze, false, false);
                }


                // The order the tables are added in matters, because DatasetExportToExcel names
                // sheet k after table k-1: daily activations, daily values, monthly activations,
                // monthly values.
                DataSet dataset = new DataSet("Elaborazione Target Dipendenti");
                dataset.Tables.Add(dt_master_target_attivazioni);
                dataset.Tables.Add(dt_master_target_valenze);
                dataset.Tables.Add(dt_master_target_attivazioni_mensili);
                dataset.Tables.Add(dt_master_target_valenze_mensili);


                // The extension is added only when ".xlsx" appears nowhere in the path.
                if (!path_file_completo.Contains(".xlsx"))
                {
                    path_file_completo += ".xlsx";
                }

                if (DatasetExportToExcel(dataset, path_file_completo))
                {
                    esportazione_ok = true;
                }
                else
                {
                    esportazione_ok = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SI E' VERIFICATO UN ERRORE DURANTE LA PRODUZIONE DEL PDF DEI PUNTI");

                // The file name changes once per minute, so errors logged in the same minute
                // reopen the same file.
                String nomeFile = "log_esportazione_dipendenti_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".txt";
                using (FileStream fs = new FileStream(path_log + nomeFile, FileMode.OpenOrCreate))
                using (StreamWriter w = new StreamWriter(fs, System.Text.Encoding.UTF8))
                {
                    w.WriteLine("SI E' VERIFICATO UN ERRORE DURANTE L'ESPORTAZIONE DEL TARGET DIPENDENTI.");
                    w.WriteLine("ID ELABORAZIONE: " + id_target);
                    w.WriteLine("ECCEZIONE: " + ex.ToString());
                }
            }

            //se va tutto bene ritorno true
            return esportazione_ok;
        }


        //metodo che prende le righe del target e costruisce il target come datatable
        private DataTable costruisci_datatable_operatore(DataTable dt_dati, bool attivazioni, bool svuota0)
        {
            // Takes the distinct operators, which become the columns, and the distinct track and
            // service combinations, which become the candidate rows.
            DataView view = new DataView(dt_dati);
            DataTable dt_operatori = view.ToTable(true, "id_operatore", "operatore");


            DataTable dt_target_details = view.ToTable(true, "id_pista", "id_servizio", "id_pista_padre", "pista_padre", "pista", "servizio");

            // Result layout: GRUPPO, PISTA, one column per operator in order of first appearance,
            // then TOTALE.
            DataTable dt_struttura_tabella = new DataTable();
            dt_struttura_tabella.Columns.Add("GRUPPO");
            dt_struttura_tabella.Columns.Add("PISTA");

            foreach (DataRow dr in dt_operatori.Rows)
            {
                string nome_operatore = dr["operatore"]?.ToString() ?? "";
                // Spaces become line breaks so that headers wrap in Excel. An operator "RED TEAM"
                // becomes the column "RED\nTEAM", and the same replacement is needed later to find
                // the column.
                nome_operatore = nome_operatore.Replace(" ", "\n");
                dt_struttura_tabella.Columns.Add(nome_operatore);
            }

            dt_struttura_tabella.Columns.Add("TOTALE");
            //adesso a questo punto faccio un ciclo nel dt dti dettaglio
            String gruppo = "";
            String pista = "";
            foreach (DataRow dr_dettagli in dt_target_details.Rows)
            {
                DataRow dr_nuova = dt_struttura_tabella.NewRow();


                gruppo = dr_dettagli["pista_padre"]?.ToString() ?? "";

                if (!dr_dettagli["pista"].Equals(""))
                {
                    pista = dr_dettagli["pista"]?.ToString() ?? "";
                }
                else
                {
                    // devo ricercare il nome della pista generale
                    int id_pista = Convert.ToInt32(dr_dettagli["id_pista"]?.ToString() ?? "");
                    // Looks for the general track row with the same id_pista and with id_servizio
                    // and id_pista_padre both 0; the last match wins. With no match, pista keeps
                    // the value from the previous detail row, because it is declared outside the
                    // loop.
                    DataRow[] dr_target_pista_generale = dt_target_details.Select("id_pista='" + id_pista + "' and id_servizio='0' and id_pista_padre='0'");
                    foreach (DataRow dr_pista_generale in dr_target_pista_generale)
                    {
                        pista = dr_pista_generale["pista"]?.ToString() ?? "";
                    }
                }

                // Detail rows that end with an empty track name are left out of the grid.
                if (!pista.Equals(""))
                {
                    //inizio a creare le voci di dettaglio
                    dr_nuova["GRUPPO"] = gruppo;
                    dr_nuova["PISTA"] = pista;

                    string pista_padre = dr_dettagli["id_pista_padre"]?.ToString() ?? "";
                    string pista_figlio = dr_dettagli["id_pista"]?.ToString() ?? "";
                    string servizio = dr_dettagli["id_servizio"]?.ToString() ?? "";
                    string id_operatore = "";
                    string nome_operatore = "";
                    double somma_riga = 0;
                    foreach (DataRow dr_operatori_details in dt_operatori.Rows)
                    {
                        id_operatore = dr_operatori_details["id_operatore"]?.ToString() ?? "";
                        nome_operatore = dr_operatori_details["operatore"]?.ToString() ?? "";
                        nome_operatore = nome_operatore.Replace(" ", "\n");
                        //adesso devo ricercare la riga all'interno del dt originale con il nome della pista
                        DataTable dt_target_filtrato_operatore = dt_dati.Select("id_operatore='" + id_operatore + "'").CopyToDataTable();
                        // When several rows match, the last one sets the cell. When none match,
                        // the cell stays an empty string, which the total counts as 0.
                        DataRow[] dr_target_operatore = dt_target_filtrato_operatore.Select("id_pista_padre='" + pista_padre + "' and id_pista='" + pista_figlio + "' and id_servizio='" + servizio + "'");
                        String valore = "";
                        foreach (DataRow dr_riga_operatore in dr_target_operatore)
                        {
                            if (attivazioni)
                            {
                                valore = dr_riga_operatore["attivazioni"]?.ToString() ?? "";
                            }
                            else
                            {
                                valore = dr_riga_operatore["valenza"]?.ToString() ?? "";
                            }

                        }

                        // With svuota0 set, rows whose operator values add up to zero or less are
                        // dropped; both calls in this class pass false, so every row is kept.
                        if (svuota0)
                        {
                            somma_riga += Convert.ToDouble(valore);
                        }

                        //popolo la riga che andrò a aggiungere al datatable
                        dr_nuova[nome_operatore] = valore;

                    }

                    if (svuota0)
                    {
                        if (somma_riga > 0)
                        {
                            dt_struttura_tabella.Rows.Add(dr_nuova);
                        }
                    }
                    else
                    {
                        dt_struttura_tabella.Rows.Add(dr_nuova);
                    }
                }
            }

            //aggiungo il totale
            double totale = 0;
            // Adds every column after PISTA and before TOTALE. With columns GRUPPO, PISTA, A, B
            // and TOTALE and values 2 and 3, indexes 2 and 3 are added and 5 goes to index 4.
            foreach (DataRow dr in dt_struttura_tabella.Rows)
            {
                for (int i = 0; i < dt_struttura_tabella.Columns.Count; i++)
                {
                    if (i > 1 && i != (dt_struttura_tabella.Columns.Count - 1))
                    {
                        string valore = dr[i]?.ToString() ?? "";
                        double valore_double = valore.Equals("") ? 0 : Convert.ToDouble(valore);
                        totale += valore_double;
                    }
                }

                dr[dt_struttura_tabella.Columns.Count - 1] = totale;
                totale = 0;
            }


            //alla fine ordino il datatable per pista in ordine alfabetico
            DataView dw = dt_struttura_tabella.DefaultView;
            // Sorts rows alphabetically by track; column lookup in a DataTable ignores case here,
            // so "pista" resolves to the PISTA column.
            dw.Sort = "pista ASC";
            DataTable sorteddt = dw.ToTable();

            return sorteddt;
        }


        //  usiamo questa funziona per esportare i nostri dati in excel
        public bool DatasetExportToExcel(DataSet ds, string filepath)
        {
            bool esportazione_excel_ok = false;

            //  create the excel instance
            Interop.Excel.Application excelApp = new Interop.Excel.Application();
            Interop.Excel.Workbook ExcelWorkbook = null;
            Interop.Excel.Worksheet ExcelWorkSheet = null;

            try
            {
                string startTempPath = AppDomain.CurrentDomain.BaseDirectory;



                object misValue = System.Reflection.Missing.Value;
                // Missing.Value as the template argument creates a default blank workbook.
                ExcelWorkbook = excelApp.Workbooks.Add(misValue);

                if (excelApp.Worksheets.Count > 1)
                {
                    for (int i = 1; i < excelApp.Worksheets.Count; i++)
                    {
                        excelApp.Worksheets[i + 1].Delete();
                    }
                }

                for (int k = 1; k <= ds.Tables.Count; k++)
                {
                    Interop.Excel.Worksheet currentWorksheet = null;
                    // Adds a sheet after the last one when the workbook has fewer sheets than
                    // tables.
                    if (k > excelApp.Worksheets.Count)
                    {
                        currentWorksheet = (Interop.Excel.Worksheet)excelApp.Worksheets.Add(Type.Missing, excelApp.Worksheets[excelApp.Worksheets.Count], 1, Interop.Excel.XlSheetType.xlWorksheet);
                    }


                    // Only the first four tables get fixed names; any others keep the name Excel
                    // gives them.
                    switch (k)
                    {
                        case 1:
                            excelApp.Worksheets[k].Name = "ATTIVAZIONI GIORNALIERE";
                            break;
                        case 2:
                            excelApp.Worksheets[k].Name = "VALENZE GIORNALIERE";
                            break;
                        case 3:
                            excelApp.Worksheets[k].Name = "ATTIVAZIONI MENSILI";
                            break;
                        case 4:
                            excelApp.Worksheets[k].Name = "VALENZE MENSILI";
                            break;

                    }

                    // COM sheet collections are 1-based, while DataSet tables are 0-based, hence
                    // the k - 1 below.
                    ExcelWorkSheet = (Interop.Excel.Worksheet)ExcelWorkbook.Sheets[k];



                    int ColumnIndex = 0;
                    int i = 1;
                    foreach (System.Data.DataColumn col in ds.Tables[k - 1].Columns)
                    {
                        ColumnIndex++;
                        // Row 1 holds the column names with a yellow fill.
                        ExcelWorkSheet.Cells[1, ColumnIndex] = @col.ColumnName;
                        ExcelWorkSheet.Cells[1, ColumnIndex].Interior.Color = Interop.Excel.XlRgbColor.rgbYellow;
                    }


                    foreach (DataRow Rowitem in ds.Tables[k - 1].Rows)
                    {
                        // i starts at 1 and is incremented first, so data begins on row 2 under
                        // the header.
                        i++;
                        ColumnIndex = 0;
                        foreach (DataColumn col in ds.Tables[k - 1].Columns)
                        {
                            ColumnIndex++;
                            // Every value is written as text with commas turned into dots.
                            ExcelWorkSheet.Cells[i, ColumnIndex] = Rowitem[col.ColumnName].ToString().Replace(",", ".");

                            if (ColumnIndex > 1)
                            {
                                // The "0" display format is set on every column except the first,
                                // PISTA included.
                                ExcelWorkSheet.Cells[i, ColumnIndex].NumberFormat = "0";
                            }

                        }
                    }

                    ExcelWorkSheet.Columns.AutoFit();
                }





                //  save the application
                ExcelWorkbook.SaveAs(filepath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                //  exit from the application
                ExcelWorkbook.Close(Type.Missing, Type.Missing, Type.Missing);
                // Quits Excel, then releases the sheet, workbook and application, then forces a
                // collection so any remaining runtime wrappers are finalized.
                excelApp.Quit();
                releaseObject(ExcelWorkSheet);
                releaseObject(ExcelWorkbook);
                releaseObject(excelApp);

                GC.Collect();

                esportazione_excel_ok = true;
            }
            catch (Exception ex)
            {
                // Closes without saving, and ignores any error from the close so the rest of the
                // cleanup and the logging still run.
                try { if (ExcelWorkbook != null) ExcelWorkbook.Close(false, Type.Missing, Type.Missing); } catch { }
                excelApp.Quit();
                releaseObject(ExcelWorkSheet);
                releaseObject(ExcelWorkbook);
                releaseObject(excelApp);
                GC.Collect();
                Console.WriteLine(ex.Data.ToString());

                String nomeFile = "log_esportazione_dipendenti_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".txt";
                using (FileStream fs = new FileStream(path_log + nomeFile, FileMode.OpenOrCreate))
                using (StreamWriter w = new StreamWriter(fs, System.Text.Encoding.UTF8))
                {
                    w.WriteLine("SI E' VERIFICATO UN ERRORE DURANTE LA CREAZIONE DEL FILE EXCEL.");
                    w.WriteLine("ECCEZIONE: " + ex.ToString());
                }

            }

            return esportazione_excel_ok;
        }


        private void releaseObject(object o)
        {
            try
            {
                // ReleaseComObject returns the remaining reference count, so the loop runs until
                // it reaches zero. Any exception, such as a null argument when the workbook was
                // never created, is ignored.
                while (System.Runtime.InteropServices.Marshal.ReleaseComObject(o) > 0) { }
            }
            catch { }
            finally
            {
                o = null;
            }

        }
    }
}
