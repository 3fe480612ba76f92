/*
 * Keeps a shop database's imei_galrotro_aggiunti table of added serials in step with an incoming
 * list, and logs removals to imei_galrotro_eliminati. Every method connects with connect_shop to
 * the database named nomedb on the server address given to the constructor. Reading filters by
 * id_centro. Inserting checks each incoming serial against a caller-supplied table of present
 * serials, such as the one dammi_imei_by_pdv returns, to choose between an update and an insert.
 * Errors are written to standard error and either rethrown or turned into an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MySql.Data.MySqlClient;
using LanneVanConnection;
using System.Data;

namespace AlraLix
{
    public class imei_galrotro
    {

        private string ip_server = "";
        DataTable elenco_negozi = null;

        public imei_galrotro(string ip_ser,  DataTable elenco_negozi_attivi)
        {
            this.ip_server = ip_ser;
            this.elenco_negozi = elenco_negozi_attivi;
        }

        /// <summary>
        /// METODO CHE RICHIAMA ELENCO IMEI SALVATI SU IMEI_GALROTRO_AGGIUNTI
        /// </summary>
        /// <returns></returns>
        public DataTable dammi_imei_by_pdv(string nomedb,string id_centro)
        {
            DataTable dt_imei = new DataTable();
            try
            {
                MySqlConnection conndb = new Connessione().connect_shop(ip_server, nomedb);
                string sql = "select * from imei_galrotro_aggiunti where id_centro=@id_centro";
                MySqlDataAdapter ad = new MySqlDataAdapter(sql, conndb);
                ad.SelectCommand.Parameters.AddWithValue("@id_centro", id_centro);
                // Invariant culture is set before Fill, so string comparisons and Select filters
                // on this table do not depend on the machine's regional settings.
                dt_imei.Locale = System.Globalization.CultureInfo.InvariantCulture;
                ad.Fill(dt_imei);

                conndb.Close();
            }
            catch (Exception ex) {
                Console.Error.WriteLine(ex.Message);
                // Errors are logged and then passed on to the caller rather than hidden.
                throw ex;
            }
            return dt_imei;
        }
        /// <summary>
        /// METODO CHE RICHIAMA INSERISCE IMEI GALROTRO SUL POS
        /// </summary>
        /// <returns></returns>
        public List<int> inserisci_imei(DataTable dt_imei, string nomedb, string id_centro,DataTable dt_imeipresenti)
        {
            // Builds one multi-statement batch from dt_imei and runs it on the shop database. Each
            // row is read by the columns codice, modello, imei and data_vendita; a null value
            // reads as an empty string. The method returns two counts: rows inserted and rows
            // updated.
            List<int> res = new List<int>();
            int conta_imei = 0;
            int conta_aggiornati = 0;
            try
            {
                MySqlConnection conndb_shop = new Connessione().connect_shop(ip_server, nomedb);

                string sql = "";

                foreach (DataRow dr in dt_imei.Rows)
                {
                    string codice = dr["codice"].ToString();
                    string modello = dr["modello"].ToString();

                    string imei = dr["imei"].ToString();

                    bool gia_presente = false;
                    // Rows with an empty imei are skipped and counted in neither total.
                    if (!imei.Equals(""))
                    {
                        
                        string sql_datavendita = "";

                        // A value that Convert.ToDateTime can parse, under the current culture,
                        // becomes a quoted 8-digit yyyyMMdd literal. Empty or unparsable values
                        // become SQL null.
                        if (!dr["data_vendita"].ToString().Equals(""))
                        {
                            try
                            {
                                DateTime dtvendita = Convert.ToDateTime(dr["data_vendita"].ToString());
                                sql_datavendita = "'" + dtvendita.ToString("yyyyMMdd") + "'";
                            }
                            catch (Exception ex) { sql_datavendita = "null"; ; }
                        }
                        else
                        {
                            sql_datavendita = "null";
                        }

                        // Any row of dt_imeipresenti with the same imei means the serial is
                        // already stored. Only its data_vendita is then updated, and codice and
                        // modello are left unchanged.
                        DataRow[] righe_imei = dt_imeipresenti.Select("imei ='" + imei + "'");
                        foreach (DataRow dr_imei in righe_imei)
                        {
                            gia_presente = true;
                        }
                        
                        if(gia_presente)
                        {
                            sql += "update imei_galrotro_aggiunti set data_vendita=" + sql_datavendita + " where imei='" + MySqlHelper.EscapeString(imei) + "';";
                            conta_aggiornati++;
                        }
                        else
                        {
                            sql += "insert into imei_galrotro_aggiunti (codice,modello,imei,data_vendita,data_importazione,id_centro) values ";
                            // Single quotes are removed from codice and modello before escaping.
                            // data_importazione takes the server's now().
                            sql += "('" + MySqlHelper.EscapeString(codice.Replace("'", "")) + "','" + MySqlHelper.EscapeString(modello.Replace("'", "")) + "','" + MySqlHelper.EscapeString(imei) + "'," + sql_datavendita + ",now(),'" + MySqlHelper.EscapeString(id_centro ?? "") + "');";
                            conta_imei++;
                        }


                    }
                }
                // The first count is inserts and the second updates; on failure the list is
                // empty, and callers must check its length.
                res.Add(conta_imei);
                res.Add(conta_aggiornati);
                MySqlCommand command = conndb_shop.CreateCommand();
                command.CommandText = sql;
                // If no row produced SQL, the text stays empty and no command is sent, but the two
                // zero counts are still returned.
                if (!sql.Equals("")) command.ExecuteNonQuery();
                conndb_shop.Close();
            }
            catch (Exception ex) {
                Console.Error.WriteLine(ex.Message);
                res.Clear();
            }
            return res;
        }
        /// <summary>
        /// METODO CHE RICHIAMA ELIMINA IMEI GALROTRO SUL POS E INSSICE SUR LOG IMEI CANCELLATI
        /// </summary>
        /// <returns></returns>
        public bool elimina_imei(string nomedb,string id_centro ,string imei,string operatore,string id_operatore)
        {
            // Writes the log row first and deletes from imei_galrotro_aggiunti only afterwards, so
            // a failed log insert leaves the serial in place. Both statements use parameters. The
            // method returns true, or throws after logging the error.
            bool res = false;
            try
            {
                int id_log_inserito = 0;
                MySqlConnection conndb_shop = new Connessione().connect_shop(ip_server, nomedb);
                string sql = "insert into imei_galrotro_eliminati (imei,data_eliminazione,operatore_eliminazione,id_operatore_eliminazione) values ";
                sql += "(@imei,now(),@operatore,@id_operatore);";

                MySqlCommand command = conndb_shop.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddWithValue("@imei", imei);
                command.Parameters.AddWithValue("@operatore", operatore);
                command.Parameters.AddWithValue("@id_operatore", id_operatore);
                id_log_inserito = Convert.ToInt32(command.ExecuteScalar());
                
                sql = "delete from imei_galrotro_aggiunti where imei=@imei";
                command = conndb_shop.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddWithValue("@imei", imei);
                command.ExecuteNonQuery();

                conndb_shop.Close();
                res = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            return res;
        }

    }
}
