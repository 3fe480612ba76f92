/*
 * Fetches the per-lane result rows of an elaboration run for one target, labelled with the prize
 * title. A flag chooses whether the lane rows come from the monthly table or from the daily table.
 * The connection is opened through connect_master and closed in finally. Failures are logged to
 * standard error and rethrown.
 */
using System;
using VellevikPcConnection;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data;

namespace AlraLix
{
    public class target_dipendenti
    {
        private string ip_server = "localhost";

        public target_dipendenti(string ipserver)
        {
            ip_server = ipserver;
        }

        /// <summary>
        /// Only rows with id_servizio='0' are returned, sorted by pista. The left join means a
        /// missing premi row leaves titolo null but keeps the row.
        /// </summary>
        public DataTable dammi_dati_elaborazione(string id_target, bool esportazione_mensile)
        {
            DataTable ret = new DataTable();

            MySqlConnection cn = null;

            string sql = "";
            
            try
            {
                cn = new Connessione().connect_master(ip_server);

                sql = "select tde.id_target,p.titolo,tdp.* from target_dipendenti_elaborazione as tde left join premi as p on tde.id_target = p.id " +
                      "inner JOIN ";

                // Only the table name changes between the two modes, so both tables must have the
                // id_elaborazione, id_servizio and pista columns used below.
                if (esportazione_mensile)
                    sql += " target_dipendenti_pisteservizi ";
                else
                    sql += " target_dipendenti_pisteservizi_oggi ";

                sql += " as tdp on tdp.id_elaborazione=tde.id where id_target=@id_target and id_servizio='0' order by pista asc";

                MySqlDataAdapter a = new MySqlDataAdapter(sql, cn);
                a.SelectCommand.Parameters.AddWithValue("@id_target", id_target ?? "");
                a.Fill(ret);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                cn.Close();
            }

            return ret;
        }
    }
}
