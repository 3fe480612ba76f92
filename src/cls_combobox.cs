/*
 * Loads lookup lists from the master database into DataTables, one query per method, for the
 * server address given at construction. Each method opens its own connection through
 * Connessione.connect_master, fills a table with an adapter and closes the connection in finally,
 * whatever the outcome.
 */
namespace AlraLix
{
    using System;
    using MySql.Data.MySqlClient;
    using System.Data;
    using VellevikPcConnection;
    
    
    public class cls_combobox
    {
        
        private string ip_server = "";
        
        public cls_combobox(string ip_ser)
        {
            this.ip_server = ip_ser;
        }
        
        /// <summary>
        /// Returns codice and aliquota for rows whose visibile is '1'. On any error the message is
        /// printed and the table comes back empty or partly filled instead of throwing.
        /// </summary>
        public DataTable comboIva()
        {
            MySqlConnection myConn = null;
            DataTable dt = new DataTable();
            string myQueryString = "";
            try
            {
                Connessione c = new Connessione();
                myConn = c.connect_master(this.ip_server);
                myQueryString = "select codice,aliquota from tabella_iva where visibile=\'1\'";
                MySqlDataAdapter ad = new MySqlDataAdapter(myQueryString, myConn);
                // The invariant locale makes the table's string comparison and formatting
                // independent of the machine's culture.
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                ad.Fill(dt);
                ad.Dispose();
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine(e.Message);
            }
            finally
            {
                if (myConn != null)
                {
                    myConn.Close();
                }
            }
            return dt;
        }
        
        /// <summary>
        /// Follows the same flow as comboIva but returns um and id for every row, without a filter.
        /// </summary>
        public DataTable comboUM()
        {
            MySqlConnection myConn = null;
            DataTable dt = new DataTable();
            string myQueryString = "";
            try
            {
                Connessione c = new Connessione();
                myConn = c.connect_master(this.ip_server);
                myQueryString = "select um,id from tabella_um";
                MySqlDataAdapter ad = new MySqlDataAdapter(myQueryString, myConn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                ad.Fill(dt);
                ad.Dispose();
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine(e.Message);
            }
            finally
            {
                if (myConn != null)
                {
                    myConn.Close();
                }
            }
            return dt;
        }
    }
}
