/*
 * Reads, adds, changes and deletes rows of the costi table, where incasso 1 is labelled INCASSO
 * and 0 SPESA, on a master MySQL server opened per call through connect_master with ip_server.
 * Each write method runs its statement on the master first and, only after that succeeds, passes
 * an equivalent SQL string to DB_Utility.scriviSqlInLocale along with the full store table given
 * to the constructor. A local failure therefore surfaces after the master has already changed.
 * Query methods return DataTables with invariant locale, and SQL is built by concatenation with
 * values passed through MySqlHelper.EscapeString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;

namespace AlraLix
{
    public class costi
    {
        DataTable elenco_negozi = null;
        /// <summary>
        /// Full store table handed to DB_Utility whenever a master write is replayed locally.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Server address passed to connect_master on every call.
        /// </summary>
        string ip_server = "";
        public costi(string ip_ser, DataTable elenco_neg, DataTable elenco_negozi_tut)
        {
            ip_server = ip_ser;
            elenco_negozi_tutti = elenco_negozi_tut;
            elenco_negozi = elenco_neg;
        }
        /// <summary>
        /// Metodo utilizzato per ricavare tutti i costi inseriti.
        /// </summary>
        public DataTable get_costi(List<string> pdv,string dal,string al,bool costi)
        {
            MySqlConnection conn = null;
            DataTable dati = new DataTable();
            string sql = "";
            try
            {
                // A date longer than eight characters is parsed with the current culture and
                // reduced to yyyyMMdd; eight-character or shorter values pass through unchanged,
                // so an empty string stays empty and skips its filter below.
                if (dal.Length > 8) { dal = Convert.ToDateTime(dal).ToString("yyyyMMdd"); }
                if (al.Length > 8) { al = Convert.ToDateTime(al).ToString("yyyyMMdd"); }

                LanneVanConnection.Connessione con = new LanneVanConnection.Connessione();
                conn = con.connect_master(ip_server);
                // The computed tipo column turns incasso=1 into INCASSO and any other value into
                // SPESA.
                sql = "Select id,idcentro,data_spesa,pdv,descrizione,importo,ricorrenza,idricorrenza,if(incasso=1,'INCASSO','SPESA') as tipo from costi ";
                // With costi true, only expenses (incasso=0) are returned; with false, only rows
                // whose incasso is null are excluded, so both kinds come back.
                if (costi)
                    sql += " where incasso=0 ";  
                else
                    sql += " where incasso is not null ";
                if (pdv.Count > 0)
                    sql += " and pdv in (";
                string str_pdv = "";
                foreach (string sz in pdv)
                {
                    
                    // Each store is quoted and followed by a comma, so the list always ends in a
                    // trailing comma.
                    str_pdv += "'" + MySqlHelper.EscapeString(sz) + "',";
                    
                }
                if (pdv.Count > 0)
                    str_pdv += ")";
                // Removes that trailing comma. For example, pdv ["A","B"] becomes " and pdv in
                // ('A','B')", while an empty list adds nothing and no store filter applies.
                str_pdv = str_pdv.Replace(",)", ")");
                sql += str_pdv;
                if (!dal.Equals(""))
                {
                    // Both bounds are inclusive, and each one is applied only when its value is
                    // non-empty.
                    sql = sql + "and  data_spesa>='" + MySqlHelper.EscapeString(dal) + "'";
                }
                if (!al.Equals(""))
                {
                    sql = sql + "and  data_spesa<='" + MySqlHelper.EscapeString(al) + "'";
                }
                sql += "order by id desc;";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                
                // Invariant locale keeps the table's culture-sensitive operations, such as sorting
                // and filtering, independent of the machine's settings.
                dati.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dati);
                adapter.Dispose();
            }
            catch (Exception e)
            {
                
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                // Runs on both success and error, so the connection is closed before the result is
                // returned or the exception leaves.
                if (conn != null) conn.Close();
            }
            return dati;
        }
        /// <summary>
        /// Lists id and data_spesa of every row sharing the given recurrence id, newest id first.
        /// An unknown id gives an empty table.
        /// </summary>
        public DataTable get_date_costo_ricorrente(string idricorrenza)
        {
            MySqlConnection conn = null;
            DataTable dati = new DataTable();
            string sql = "";
            try
            {
                
                LanneVanConnection.Connessione con = new LanneVanConnection.Connessione();
                conn = con.connect_master(ip_server);
                sql = "Select id,data_spesa from costi where idricorrenza='" + MySqlHelper.EscapeString(idricorrenza) + "'";
                sql += "order by id desc;";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                dati.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dati);
                adapter.Dispose();
            }
            catch (Exception e)
            {

                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return dati;
        }
        /// <summary>
        /// Returns true only when both the master delete and the local replay finish without an
        /// exception. Errors are swallowed and reported as false instead of being thrown.
        /// </summary>
        public bool elimina_costo(string id,string idricorrenza)
        {
            bool ret = true;
            MySqlConnection conn_master = null;
            string sql = "";
            int righe = 0;
            bool aggiornamento = false;
            
            try
            {
                LanneVanConnection.Connessione c = new LanneVanConnection.Connessione();
                conn_master = c.connect_master(ip_server);
                // The always-true 1=1 lets the optional condition below be appended with a plain
                // "and".
                sql = "delete from costi where 1=1";
                
                // A recurrence id other than "0" deletes the whole series and ignores id; only
                // with "0" is the single row chosen by id.
                if (!idricorrenza.Equals("0"))
                {
                    sql = sql + " and idricorrenza='" + MySqlHelper.EscapeString(idricorrenza) + "'";
                }
                else if (!id.Equals(""))
                {
                    sql = sql + " and id='" + MySqlHelper.EscapeString(id) + "'";
                }
                
                MySqlCommand cmd = new MySqlCommand(sql, conn_master);
                righe = cmd.ExecuteNonQuery();
                cmd.Dispose();
                // Marks that the master delete ran, so the same sql string is replayed locally
                // only in that case.
                aggiornamento = true;
                ret = true;
            }
            catch (Exception e1)
            {
                ret = false;
            }
            finally
            {
                if (conn_master != null) conn_master.Close();
            }
            if(aggiornamento)
            {
                try
                {
                    
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    db.scriviSqlInLocale(sql);
                    ret = true;
                }
                catch (Exception e)
                {
                    // A local failure yields false even though the master rows are already gone.
                    ret = false;
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the id the master generated for the new row, as a string.
        /// </summary>
        public string insert_costo(string data, string idcentro, string pdv, string descrizione, string importo,string ricorrenza,string idricorrenza,bool spesa)
        {
            MySqlConnection conn_master=null;
            string sql="";
            string id = "-1";
            bool aggiornamento = false;
            try
            {
                // spesa true is stored as incasso 0 (SPESA), false as 1 (INCASSO).
                int incasso = 0;
                if (!spesa) incasso = 1;
                LanneVanConnection.Connessione c = new LanneVanConnection.Connessione();
                conn_master = c.connect_master(ip_server);
                // Single quotes are stripped from pdv and descrizione before escaping, and a
                // decimal comma in importo becomes a dot, so "12,50" is stored as "12.50". The
                // appended select last_insert_id() supplies the value ExecuteScalar reads on this
                // same connection.
                sql = "insert into costi(idcentro,data_spesa,pdv,descrizione,importo,ricorrenza,idricorrenza,incasso) values ('" + MySqlHelper.EscapeString(idcentro) + "','" + MySqlHelper.EscapeString(data) + "','" + MySqlHelper.EscapeString(pdv.Replace("'", "")) + "','" + MySqlHelper.EscapeString(descrizione.Replace("'", "")) + "','" + MySqlHelper.EscapeString(importo.Replace(",", ".")) + "','" + MySqlHelper.EscapeString(ricorrenza)+ "','" + MySqlHelper.EscapeString(idricorrenza)+"',"+incasso.ToString()+");select last_insert_id()";
                MySqlCommand cmd = new MySqlCommand(sql, conn_master);
                id = cmd.ExecuteScalar().ToString();
                cmd.Dispose();
                aggiornamento = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                if (conn_master != null) conn_master.Close();
            }
            if (aggiornamento)
            {
                // The local copy reuses the master id so both databases share keys.
                sql = "insert into costi(id,idcentro,data_spesa,pdv,descrizione,importo,ricorrenza,idricorrenza,incasso) values (" + id + ",'" + MySqlHelper.EscapeString(idcentro) + "'," +
                    "'" + MySqlHelper.EscapeString(data) + "','" + MySqlHelper.EscapeString(pdv.Replace("'", "")) + "','" + MySqlHelper.EscapeString(descrizione.Replace("'", "")) + "',"+
                    "'" + MySqlHelper.EscapeString(importo.Replace(",", ".")) + "','" + MySqlHelper.EscapeString(ricorrenza) + "','" + MySqlHelper.EscapeString(idricorrenza) + "'," + (spesa ? "0" : "1") + ")";
                // A local failure is logged and rethrown, so the caller gets an exception even
                // though the master row already exists.
                try
                {
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    db.scriviSqlInLocale(sql);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    throw e;
                }
            }
            return id;
        }
        /// <summary>
        /// Updates data_spesa, descrizione, importo, ricorrenza and incasso of the row with the
        /// given id; idricorrenza is left unchanged. An id that matches no row still counts as
        /// success and is replayed locally.
        /// </summary>
        public void modifica_costo(string id, string data, string idcentro, string pdv, string descrizione, string importo,string ricorrenza,bool spesa)
        {
            MySqlConnection conn = null;
            DataTable elemento = new DataTable();
            string sql = "";
            bool aggiornamento = false;
            try
            {
                int incasso = 0;
                if (!spesa) incasso = 1;
                LanneVanConnection.Connessione c = new LanneVanConnection.Connessione();
                conn = c.connect_master(ip_server);
                int righe = 0;

                sql = "update costi set data_spesa = '" + MySqlHelper.EscapeString(data) + "',"
                                        + "descrizione = '" + MySqlHelper.EscapeString(descrizione.ToString()) + "'"
                                       + ",importo = '" + MySqlHelper.EscapeString(importo.Replace(",", ".")) + "'"
                                        + ",ricorrenza = '" + MySqlHelper.EscapeString(ricorrenza) + "'"
                                        +",incasso=" + incasso.ToString() + " where id='" + MySqlHelper.EscapeString(id) + "'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                cmd.Dispose();
                aggiornamento = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            if (aggiornamento)
            {
                // Same update as on the master, with incasso written inline from spesa using the
                // same mapping (true to 0, false to 1).
                sql = "update costi set data_spesa = '" + MySqlHelper.EscapeString(data) + "',"
                                        + "descrizione = '" + MySqlHelper.EscapeString(descrizione.ToString()) + "'"
                                       + ",importo = '" + MySqlHelper.EscapeString(importo.Replace(",", ".")) + "'"
                                       + ",ricorrenza = '" + MySqlHelper.EscapeString(ricorrenza) + "'"
                                        +",incasso=" + (spesa ? "0" : "1") + " where id='" + MySqlHelper.EscapeString(id) + "'";
                try
                {
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    db.scriviSqlInLocale(sql);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    throw e;
                }
            }
        }
        /// <summary>
        /// Returns one more than the highest id in costi. For example, a maximum of 41 gives 42.
        /// </summary>
        public int ricavaIdRicorrenza()
        {
            int idricorrente = 0;
            MySqlConnection conn = null;
            try
            {
                DataTable appoggio = new DataTable();
                string sql = "";
                LanneVanConnection.Connessione con = new LanneVanConnection.Connessione();
                conn = con.connect_master(ip_server);
                            
                // Casting id to UNSIGNED makes max compare numbers, so 10 ranks above 9.
                sql = "select max(cast(id as UNSIGNED)) as idric from costi";
                
                MySqlCommand comando = conn.CreateCommand();
                comando.CommandText = sql;
                MySqlDataReader rd1 = comando.ExecuteReader();
                try
                {
                    if (rd1.HasRows)
                    {
                        while (rd1.Read())
                        {
                            // On an empty table, max yields NULL; converting that DBNull throws
                            // and is caught below, giving 0 and a final result of 1.
                            idricorrente = Convert.ToInt32(rd1["idric"]);
                        }
                    }
                    else
                    {
                        idricorrente = 0;
                    }
                }
                catch (Exception e1)
                {
                    idricorrente = 0;
                }
                rd1.Close();
                comando.Dispose();
                conn.Close();
                idricorrente = idricorrente+1;
            }
            catch (Exception e)
            {
                // Connection or query errors reach the caller unchanged, with no value returned.
                throw e;
            }
            return idricorrente;

        }
    }
}
