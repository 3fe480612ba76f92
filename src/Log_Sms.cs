/*
 * Writes SMS activity records to MySQL. The static method adds a timestamped message to log_sms on
 * the master connection. The instance method stores one sent SMS and its single recipient in a
 * shop database, then passes a copy of both rows, with their new ids, to
 * db_utility_pdv().insert_sql. Free text is escaped with MySqlHelper.EscapeString before it is
 * spliced into the SQL.
 */
using System;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using AlraLix.zalrovia_pdv;


namespace AlraLix
{
   public class Log_Sms
    {
       public static void ScriviLog(string ip_server,string msg)
       {
           try 
           {
             
               MySqlConnection cn = new Connessione().connect_master(ip_server);
               string sql = "";
               // The timestamp is the local clock cut to minutes, so a message logged at 14:07:45
               // is stored as 14:07. The message is escaped so that quotes inside it don't end the
               // string literal.
               sql = "insert into log_sms (data_ora,msg)values('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "','" + MySqlHelper.EscapeString(msg) + "');";

                 MySqlCommand cmd = new MySqlCommand(sql, cn);
               int id = cmd.ExecuteNonQuery();
               cn.Close();

           }
           catch (Exception ex) {
               // Rethrows as a plain Exception that carries only the message, so callers lose the
               // original exception type and stack trace.
               throw new Exception(ex.Message);
           }
       }


        public bool salvaLog_InvioSMS_pdv(string titolo, string testo, string esito, String numtel, string ip_server, string nomedb,string idcentro) {
            bool risposta=false;
            // Created up front so the finally block has a connection to close even when
            // connect_shop throws.
            MySqlConnection cn = new MySqlConnection();
            try
            {
                cn = new Connessione().connect_shop(ip_server, nomedb);
                string sql2 = "insert into invio_sms(data_invio,titolo,testo,esito) values (now(),'" + MySqlHelper.EscapeString(titolo) + "','" + MySqlHelper.EscapeString(testo) + "','" + Quota(esito) + "')";
                // The select is batched with the insert so ExecuteScalar returns the id just
                // generated. The insert yields no result set, so the select's value is the first
                // one read.
                sql2 = sql2 + "; select last_insert_id()";
                MySqlCommand cmd2 = new MySqlCommand(sql2, cn);
                int id_sms = Convert.ToInt32(cmd2.ExecuteScalar());
                if (id_sms > 0)
                {
                    string sql3 = "insert into dettagli_invio_sms(id_sms,numero,id_centro) values ('" + id_sms.ToString() + "','" + Quota(numtel) + "','"+Quota(idcentro)+"')";
                    sql3 = sql3 + "; select last_insert_id()";
                    MySqlCommand cmd3 = new MySqlCommand(sql3, cn);
                    int id_dettaglio = Convert.ToInt32(cmd3.ExecuteScalar());
                    if (id_dettaglio > 0)
                    {
                        // The copy carries the explicit ids obtained above, so whatever insert_sql
                        // writes keeps the same keys as the shop rows.
                        String sql_replica = "insert into invio_sms(id,data_invio,titolo,testo,esito) values ('" + id_sms.ToString() + "',now(),'" + MySqlHelper.EscapeString(titolo) + "','" + MySqlHelper.EscapeString(testo) + "','" + Quota(esito) + "');";
                        sql_replica += "insert into dettagli_invio_sms(id_sms,id,numero,id_centro) values ('" + id_sms.ToString() + "','" + id_dettaglio.ToString() + "','" + Quota(numtel) + "','" + Quota(idcentro) + "')";
                        MySqlCommand cmd_replica = new MySqlCommand(sql_replica, cn);
                        new db_utility_pdv().insert_sql(sql_replica, cmd_replica);
                    }
                }

                
                
                // Reached whenever nothing threw, so true is returned even when an id came back as
                // 0 and the later inserts were skipped.
                risposta = true;

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                risposta = false;
            }
            finally {
                cn.Close();

            }
            return risposta;

        }

        /// <summary>
        /// Null becomes an empty string before escaping, so a null esito, numero or centro is
        /// stored as ''.
        /// </summary>
        private static string Quota(string valore)
        {
            return MySqlHelper.EscapeString(valore ?? "");
        }

    }
}
