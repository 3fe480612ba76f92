/*
 * Reads one worksheet of an Excel file into a DataTable through the ACE OLE DB provider. The file
 * also declares plain field holders for price-list rows and for column-mapping templates, which
 * have no behaviour of their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace AlraLix
{
    public class import_excel
    {

        /// <summary>
        /// METODO CHE RICHEAMA FUNZINE PER TRASFORMARE FILE EXCEL IN DATATABLE
        /// </summary>
        /// <returns></returns>
        public DataTable importa_da_excel(string filename, string nome_foglio)
        {
            OleDbConnection connection = new OleDbConnection();
            DataTable toret = new DataTable();

            try
            {
                string connectionstring = "Provider=Microsoft.Jet.OLEDB.4.0;";
                connectionstring += @"Data Source=" + filename + ";";
                connectionstring += @"Extended Properties=Excel 8.0;";

                // ACE 12.0 with HDR=YES treats the sheet's first row as column names, so the data
                // starts at the second row.
                connectionstring = "Provider=Microsoft.ACE.OLEDB.12.0;" +
                              "Data Source=" + filename + ";" +
                              "Extended Properties=\"Excel 12.0;HDR=YES;\";";

                DataSet dataset = new DataSet();

                string conn = connectionstring.Replace("<FILENAME>", connectionstring);

                connection = new OleDbConnection(conn);

                connection.Open();

                DataTable worksheets;
                worksheets = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                string stringa = "";
                // An empty sheet name picks the first table in the provider's schema list, which
                // follows the provider's order rather than the workbook's tab order. A given name
                // is placed inside brackets as it stands, so it must match the provider's table
                // name; for Excel sheets that name usually ends in '$'.
                if (nome_foglio.Equals(""))
                {
                    stringa = worksheets.Rows[0]["TABLE_NAME"].ToString();
                }
                else
                {
                    stringa = nome_foglio;
                }
                OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM [" + stringa + "]", connection);

                adapter.Fill(dataset);
                // Only the first table produced by the fill is returned.
                toret = dataset.Tables[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed and disposed whether the read succeeded or not. Errors
                // still reach the caller through the rethrow above.
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
            return toret;
        }

        
    }
    /// <summary>
    /// Field holder for one price-list row. All fields are public and start at zero or an empty
    /// string.
    /// </summary>
    public class dettaglio_listino
    {
        public long idList = 0;
        public string descrizione = "";

        public string codice_kit = "";
        public string codice_prodotto = "";
        public string codice_ean = "";

        public double prezzo_ivato = 0;
        public double prezzo_no_iva = 0;
        public double sconto = 0;
        public double prezzo_dealer_no_iva = 0;
        public string iva = "";
        public double sconto2 = 0;
        public double sconto_cassa = 0;
        public double prezzo_dealer_finale = 0;
        public string fascia_punti = "";
        public double commissione = 0;
        public string punti_anticipabili = "";

        public dettaglio_listino()
        { }
    }
    /// <summary>
    /// Mapping template. dettagli starts as an empty list, never null, so entries can be added
    /// straight away.
    /// </summary>
    public class template
    {
        public long id = 0;
        public string nome_template = "";
        public int update_prezzi = 0;
        public List<dettaglio_template> dettagli = new List<dettaglio_template>();


        public template()
        { }
    }

    /// <summary>
    /// One mapping entry that pairs a file column name with a table field name, linked to its
    /// template through idtemplate.
    /// </summary>
    public class dettaglio_template
    {
        public long id = 0;
        public long idtemplate = 0;
        public string colonna_file = "";
        public string campo_tabella = "";
        public int visibile_centro = 0;

        public dettaglio_template()
        { }
    }
}
