/*
 * Reads and writes the data behind a WhatsApp messaging feature in MySQL: message templates,
 * queued outgoing messages, incoming chat conversations, the per-centre WhatsApp configuration id
 * and a reconnection counter. Each method opens its own connection through Connessione, either to
 * the master database or to a shop database named by the caller or by db_User. Writes that must
 * reach the shops run first on the master, and the same SQL text is then handed to
 * DB_Utility.scriviSqlInLocale together with a shop list. Conversation reads return a DataSet with
 * an INTERLOCUTORI table of contact numbers and a MESSAGGI table holding every chat row for those
 * numbers.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LanneVanConnection;


namespace AlraLix
{
    public  class whatsapp
    {
        /// <summary>
        /// Holds the DataTable of active shops passed to the first constructor.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Shop list handed to DB_Utility when master writes are replicated; stays null with the
        /// second constructor.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Server address passed to every Connessione call; the second constructor fills it from
        /// ip_local.
        /// </summary>
        string ip_server = "";
        /// <summary>
        /// Shop database name used by the conversation readers through connect_shop; stays empty
        /// with the first constructor.
        /// </summary>
        string db_User = "";
        
        /// <summary>
        /// Used for master-side work that replicates to shops, because it supplies the shop lists.
        /// </summary>
        public whatsapp(string ip_serv, DataTable elenco_negozi_attivi,DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Used for reading one shop's conversations, with no shop lists set.
        /// </summary>
        public whatsapp(string dbUser,string ip_local)
        {
            db_User = dbUser;
            ip_server = ip_local;
        }

        /// <summary>
        /// Quotes and backslashes are escaped so the value can sit inside a single-quoted SQL
        /// literal; null turns into an empty string, so a null argument is written as ''.
        /// </summary>
        private static string escape_sql(string valore)
        {
            return valore == null ? "" : MySqlHelper.EscapeString(valore);
        }

        private static MySqlDataAdapter crea_adapter_numeri(string sql_prima, string sql_dopo, DataTable interlocutori, MySqlConnection connection)
        {
            MySqlCommand cmd = new MySqlCommand();
            cmd.Connection = connection;
            List<string> segnaposto = new List<string>();
            foreach (DataRow dr in interlocutori.Rows)
            {
                string nome = "@numero" + segnaposto.Count.ToString();
                segnaposto.Add(nome);
                cmd.Parameters.AddWithValue(nome, dr["numero_interlocutore"]);
            }
            cmd.CommandText = sql_prima + "(" + string.Join(",", segnaposto) + ")" + sql_dopo;
            return new MySqlDataAdapter(cmd);
        }

        /// <summary>
        /// Rewrites config_whatsapp from old_id to new_id, matching either the plain old id or the
        /// old id prefixed with "$$". Nothing happens and false is returned unless password equals
        /// the fixed literal; no exception is thrown for a wrong password.
        /// </summary>
        public bool aggiorna_id(string password,string old_id, string new_id)
        {
            bool output = false;
            if (password.Equals("<ADMIN_PASSWORD>"))
            {
                string connessione_globale = ip_server;
                MySqlConnection objConnection = new Connessione().connect_master(ip_server);
               
                string sql = "update daticentri set config_whatsapp='" + escape_sql(new_id) + "' where (config_whatsapp='" + escape_sql(old_id) + "' or config_whatsapp='$$" + escape_sql(old_id) + "')";
               
                
                // A first DB_Utility with no shop list fetches the shops by an empty business-name
                // filter, and a second one built with that result carries the update to them.
                DB_Utility dB_Utility = new DB_Utility(connessione_globale, null);
                DataTable negoziogiusto = dB_Utility.dammi_elenco_negozi_ByRagsoc(string.Empty, null);
                dB_Utility = new DB_Utility(connessione_globale, negoziogiusto);
                dB_Utility.scriviSqlInLocale(sql);

                output = true;
            }

            return output;
        }

        /// <summary>
        /// Inserts a template on the master and reads the new key with last_insert_id in the same
        /// command. It then replays the row on the shops with that id written explicitly, so local
        /// copies share the master's id. The sempre_attivo argument is stored in the attivo column.
        /// Returns the new id.
        /// </summary>
        public int insert_messaggio_whatsapp(string titolo,string messaggio,string tipo,string idlista,string lista,string sempre_attivo,string attivo_dal,string attivo_al,string idcentro,string negozio)
        {
            MySqlConnection objConnection = null;
            string sql = "";
            int insert = -1;
            bool insert_locale = false;
            try
            {
                objConnection = new Connessione().connect_master(ip_server);
                sql = "insert into messaggi_whatsapp_config(titolo,messaggio,id_lista,lista,tipo,attivo_dal,attivo_al,attivo,idcentro,punto_vendita) values";
                sql += "('" + escape_sql(titolo) + "','" + escape_sql(messaggio) + "','" + escape_sql(idlista) + "','" + escape_sql(lista) + "','" + escape_sql(tipo) + "','" + escape_sql(attivo_dal) + "','" + escape_sql(attivo_al) + "','" + escape_sql(sempre_attivo) + "','"+escape_sql(idcentro) +"','"+ escape_sql(negozio) +"'); select last_insert_id()";
                MySqlCommand cmd = new MySqlCommand(sql, objConnection);
                insert = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Dispose();
                // Set only once the master insert has returned an id, so replication runs only
                // after a successful master write.
                insert_locale = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                objConnection.Close();
            }

            if(insert_locale)
            {
                sql = "insert into messaggi_whatsapp_config(id,titolo,messaggio,id_lista,lista,tipo,attivo_dal,attivo_al,attivo,idcentro,punto_vendita) values";
                sql += "('" + insert.ToString() + "','" + escape_sql(titolo) + "','" + escape_sql(messaggio) + "','" + escape_sql(idlista) + "','" + escape_sql(lista) + "','" + escape_sql(tipo) + "','" + escape_sql(attivo_dal) + "','" + escape_sql(attivo_al) + "','" + escape_sql(sempre_attivo) + "','" + escape_sql(idcentro) + "','" + escape_sql(negozio) + "');";

                DB_Utility db_u = new DB_Utility(ip_server, elenco_negozi_tutti);
                db_u.scriviSqlInLocale(sql);
                return insert;
            }
            else
            return -1;
        }

        /// <summary>
        /// Overwrites every editable column of the template whose id is idmessaggio. The same SQL
        /// goes to the shops only when the master reports at least one affected row. Returns that
        /// row count.
        /// </summary>
        public int update_messaggio_whatsapp(string idmess,string titolo, string messaggio, string tipo, string idlista, string lista, string sempre_attivo, string attivo_dal, string attivo_al, string idcentro,string negozio)
        {
            MySqlConnection objConnection = null;
            string sql = "";
            int update = 0;
            try
            {
                objConnection = new Connessione().connect_master(ip_server);
                sql = "update messaggi_whatsapp_config set titolo='" + escape_sql(titolo) + "',messaggio='" + escape_sql(messaggio) + "',id_lista='" + escape_sql(idlista) + "',lista='" + escape_sql(lista) + "',tipo='" + escape_sql(tipo) + "'," +
                    "attivo_dal='" + escape_sql(attivo_dal) + "',attivo_al='" + escape_sql(attivo_al) + "',attivo='" + escape_sql(sempre_attivo) + "',idcentro='" + escape_sql(idcentro) + "',punto_vendita ='" + escape_sql(negozio) + "'";
                sql += " where id='" + escape_sql(idmess) + "'";
                MySqlCommand cmd = new MySqlCommand(sql, objConnection);
                update = cmd.ExecuteNonQuery();
                if (update > 0)
                {
                    DB_Utility db_u = new DB_Utility(ip_server, elenco_negozi_tutti);
                    db_u.scriviSqlInLocale(sql);
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                objConnection.Close();
            }
            return update;
        }

        /// <summary>
        /// Lists queued messages with their centre name and contact-list name. Passing inviati as
        /// -1 or idmessaggio as "" leaves that filter off; idmessaggio must not be null, because
        /// Equals is called on it.
        /// </summary>
        public DataTable get_messaggi_whatsapp(int inviati,string idmessaggio)
        {
            DataTable dt = new DataTable();
            MySqlConnection objConnection = null;
            string sql = "";
            try
            {
                objConnection = new Connessione().connect_master(ip_server);
                // The left join keeps messages whose centre is not found, with NomeCentro null.
                // The inner join with liste_contatti drops messages whose id_lista matches no
                // list. "where 1=1" lets each optional filter start with "and".
                sql = "select m.*,l.nome as lista from (select mw.*,dc.NomeCentro from messaggi_whatsappweb as mw left join daticentri as dc on mw.idcentro=dc.numcodice)" +
                    " as m join liste_contatti as l on m.id_lista=l.id where 1=1";
                if (inviati > -1)
                    sql += " and inviato='" + inviati.ToString() + "'";
                if (!idmessaggio.Equals(""))
                    sql += " and id_messaggio='" + escape_sql(idmessaggio) + "'";
                MySqlDataAdapter data_ad = new MySqlDataAdapter(sql, objConnection);
                data_ad.Fill(dt);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                objConnection.Close();
            }
            return dt;
        }

        /// <summary>
        /// Collects the numbers that have unsent, unread chat rows, grouping by number, then loads
        /// every chat row for those numbers ordered by id. The SQL text does not use the numero or
        /// id parameters.
        /// </summary>
        public DataSet dammi_conversazioni_daleggere_raff(string numero,int id)
        {
            DataSet ds = new DataSet();
            MySqlConnection connection = new Connessione().connect_master(ip_server);

            string sql = "select numero_interlocutore,data_ora_messaggio from mess_whatsapp_chat where inviato=0 and letto=0  GROUP BY numero_interlocutore   order by id asc";
            

            MySqlDataAdapter da = new MySqlDataAdapter(sql, connection);
            DataTable interlocutori = new DataTable();
            da.Fill(interlocutori);

            interlocutori.TableName = "INTERLOCUTORI";

            DataTable messaggi = new DataTable();
            string numeri = "";
            foreach (DataRow dr in interlocutori.Rows)
            {


                if (numeri.Equals(""))
                    numeri = dr["numero_interlocutore"]?.ToString() ?? "";
                else
                    numeri = numeri + "," + dr["numero_interlocutore"]?.ToString();
                

               
            }

            string sql_messaggi = "";
            // Guards the IN query: with no interlocutors MESSAGGI stays an empty table with no
            // columns.
            if (!numeri.Equals(""))
            {
                sql_messaggi = sql_messaggi + "(" + numeri + ")";
                
                sql = "select * from mess_whatsapp_chat where numero_interlocutore in ";
            
                da = crea_adapter_numeri(sql, " order by id ASC", interlocutori, connection);
                da.Fill(messaggi);
            }
            
            messaggi.TableName = "MESSAGGI";

            ds.Tables.Add(interlocutori);
            ds.Tables.Add(messaggi);

            connection.Close();
            return ds;
        }


        /// <param name="letti">-1 messaggi sia non letti che letti, 0 solo messaggi non letti,1 solo messaggi letti</param>
        public DataSet dammi_conversazioni_daleggere_old(int letti)
        {
            DataSet ds = new DataSet();
            MySqlConnection connection = new Connessione().connect_shop(ip_server,db_User);

            // Adds a column data_ora_messaggio_ computed with date_format from each group's latest
            // message time, using the year, month and day pattern.
            string sql = "select a.*,\""+"\"+date_format(data_ora_messaggio,'%Y%m%d') as data_ora_messaggio_"
                +" from ";
            string sql_pezzo_query = "(select numero_interlocutore,max(data_ora_messaggio) as data_ora_messaggio,min(letto) as letto from mess_whatsapp_chat where inviato=0 ";

            // Filters the rows before grouping, so letti 1 finds numbers whose incoming rows
            // include read ones, and letti 0 numbers with unread ones.
            if (letti > -1)
                sql_pezzo_query = sql_pezzo_query + " and letto='" + letti.ToString() + "'";

            sql_pezzo_query = sql_pezzo_query + " GROUP BY numero_interlocutore   order by data_ora_messaggio asc";

            sql_pezzo_query = sql_pezzo_query + ") as a ";

            sql = sql + sql_pezzo_query;

            MySqlDataAdapter da = new MySqlDataAdapter(sql, connection);
            DataTable interlocutori = new DataTable();
            da.Fill(interlocutori);

            interlocutori.TableName = "INTERLOCUTORI";

            DataTable messaggi = new DataTable();
            string numeri = "";
            foreach(DataRow dr in interlocutori.Rows)
            {
                

                if (numeri.Equals(""))
                    numeri = dr["numero_interlocutore"]?.ToString() ?? "";
                else
                    numeri = numeri + "," + dr["numero_interlocutore"]?.ToString();

                

             
            }

            string sql_messaggi = "";
            if (!numeri.Equals(""))
            {
                sql_messaggi = sql_messaggi + "(" + numeri + ")";
                
                sql = "select * from mess_whatsapp_chat where numero_interlocutore in ";
                
                da = crea_adapter_numeri(sql, "", interlocutori, connection);
                da.Fill(messaggi);
            }

            messaggi.TableName = "MESSAGGI";

            ds.Tables.Add(interlocutori);
            ds.Tables.Add(messaggi);

            connection.Close();
            return ds;
        }

        /// <summary>
        /// Like the older variant, but with the read filter chosen by a start time. An empty dal
        /// includes every number with incoming messages. Otherwise it keeps unread rows plus read
        /// rows timed at or after dal, compared as text inside quotes.
        /// </summary>
        public DataSet dammi_conversazioni_daleggere(string dal)
        {
            DataSet ds = new DataSet();
            MySqlConnection connection = new Connessione().connect_shop(ip_server, db_User);

            string sql = "select " + "numero_interlocutore,max(data_ora_messaggio) as data_ora_messaggio,min(letto) as letto from mess_whatsapp_chat where inviato=0 ";
                
            if (!dal.Equals(""))
                sql = sql + " and (letto='0' or (letto=1 and data_ora_messaggio>='" + escape_sql(dal) + "'))";

            sql = sql + " GROUP BY numero_interlocutore   order by data_ora_messaggio asc";
                

            MySqlDataAdapter da = new MySqlDataAdapter(sql, connection);
            DataTable interlocutori = new DataTable();
            da.Fill(interlocutori);

            interlocutori.TableName = "INTERLOCUTORI";

            DataTable messaggi = new DataTable();
            string numeri = "";
            foreach (DataRow dr in interlocutori.Rows)
            {


                if (numeri.Equals(""))
                    numeri = dr["numero_interlocutore"]?.ToString() ?? "";
                else
                    numeri = numeri + "," + dr["numero_interlocutore"]?.ToString();




            }

            string sql_messaggi = "";
            if (!numeri.Equals(""))
            {
                sql_messaggi = sql_messaggi + "(" + numeri + ")";

                // MESSAGGI is not filtered by inviato or letto, so it holds the whole conversation
                // for each selected number, sent replies included.
                sql = "select * from mess_whatsapp_chat where numero_interlocutore in ";
                da = crea_adapter_numeri(sql, "", interlocutori, connection);
                da.Fill(messaggi);
            }

            messaggi.TableName = "MESSAGGI";

            ds.Tables.Add(interlocutori);
            ds.Tables.Add(messaggi);

            connection.Close();
            return ds;
        }

        /// <summary>
        /// Splits each row of dt_messaggi by column position into two inserts. Columns 0, 1, 2 and
        /// 5 go to messaggi_whatsappweb, column 3 goes to both tables, and every other column goes
        /// to the welcome-message log. For example, a seven-column table sends 0, 1, 2, 3 and 5 to
        /// the first and 3, 4 and 6 to the second. Column names become the target column names, and
        /// every value is sent as a string.
        /// </summary>
        public void inserisci_messaggi_statement_multiplo(DataTable dt_messaggi,bool is_mess_test)
        {
            MySqlConnection objConnection = null;
            string tab_messaggiweb = "messaggi_whatsappweb";
            string tab_messaggio_benvenuto = "tabella_log_messaggio_benvenuto";
            List<string> comandi_messweb = new List<string>();
            List<string> comandi_messben = new List<string>();
            List<List<Statement>> statement = new List<List<Statement>>();
            List<List<Statement>> statement_messben = new List<List<Statement>>();
            
            foreach (DataRow row in dt_messaggi.Rows)
            {
                List<Statement> st_resp = new List<Statement>();
                List<Statement> st_resp_messben = new List<Statement>();

                for (int m = 0; m < dt_messaggi.Columns.Count; m++)
                {
                    if(m==0 || m ==1 || m==2 || m==5)
                        st_resp.Add(new Statement(row[dt_messaggi.Columns[m].ColumnName]?.ToString() ?? "", dt_messaggi.Columns[m].ColumnName, typeof(string)));
                    else
                        if (m == 3)
                    {
                        st_resp.Add(new Statement(row[dt_messaggi.Columns[m].ColumnName]?.ToString() ?? "", dt_messaggi.Columns[m].ColumnName, typeof(string)));
                        st_resp_messben.Add(new Statement(row[dt_messaggi.Columns[m].ColumnName]?.ToString() ?? "", dt_messaggi.Columns[m].ColumnName, typeof(string)));
                    }
                    else
                        st_resp_messben.Add(new Statement(row[dt_messaggi.Columns[m].ColumnName]?.ToString() ?? "", dt_messaggi.Columns[m].ColumnName, typeof(string)));
                }
                statement.Add(st_resp);
                statement_messben.Add(st_resp_messben); 
            }
            
            comandi_messweb = new Statement().crea_insert_multiplo(tab_messaggiweb, statement);            
            // Test messages get no log row: the log commands are neither built nor run when
            // is_mess_test is true.
            if(!is_mess_test)
            comandi_messben = new Statement().crea_insert_multiplo(tab_messaggio_benvenuto, statement_messben);
            try
            {
                objConnection = new Connessione().connect_master(ip_server);
                // One command object runs every generated statement in turn. If a statement
                // throws, the remaining ones are skipped, the error is logged with a timestamp and
                // rethrown unchanged.
                var cmd1 = objConnection.CreateCommand();
            
            foreach (string comando2 in comandi_messweb)
            {

                    cmd1.CommandText = comando2;
                    cmd1.ExecuteNonQuery();
            }
                if (!is_mess_test)
                {
                    foreach (string comando2 in comandi_messben)
                    {

                        cmd1.CommandText = comando2;
                        cmd1.ExecuteNonQuery();
                    }
                }

                
            }
            catch (Exception exwsql)
            {
                Console.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Eccezione: " + exwsql.ToString());
                throw;
            }
            finally
            {
                objConnection.Close();
            }
        }

        /// <summary>
        /// Same config_whatsapp rewrite as aggiorna_id, but executed on the master with no password
        /// check. It is replicated to the shops only when rows changed, and it returns the affected
        /// row count.
        /// </summary>
        public int aggiorna_whatsapp_id(string config_new, string config_old)
        {
            MySqlConnection objConnection = null;
            string sql = "";
            int update = 0;
            try
            {
                objConnection = new Connessione().connect_master(ip_server);
                sql = "update daticentri set config_whatsapp='" + escape_sql(config_new) + "' where (config_whatsapp='" + escape_sql(config_old) + "' or config_whatsapp='$$" + escape_sql(config_old) + "')";
                MySqlCommand cmd = new MySqlCommand(sql, objConnection);
                update = cmd.ExecuteNonQuery();
                if (update > 0)
                {
                    DB_Utility db_u = new DB_Utility(ip_server, elenco_negozi_tutti);
                    db_u.scriviSqlInLocale(sql);
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                objConnection.Close();
            }
            return update;
        }

        /// <summary>
        /// Stores the counter in the version table of the shop database nomedb. On non-local
        /// installations the query and command are also passed to db_utility_pdv.insert_sql. Any
        /// exception is swallowed, so the caller gets no sign of failure.
        /// </summary>
        public void salva_contatore_riconnessioni_whatsapp( int num_riconnessioni,string nomedb,bool installazione_locale)
        {
            MySqlConnection objConnection = null;
            try
            {
                objConnection = new Connessione().connect_shop(ip_server,nomedb);
                string query = "update version set contatore_riconnessioni_whatsapp='" + num_riconnessioni.ToString() + "';";


                MySqlCommand cmd = new MySqlCommand(query, objConnection);
                cmd.ExecuteNonQuery();
                if (!installazione_locale)
                {
                    AlraLix.zalrovia_pdv.db_utility_pdv db_UT = new zalrovia_pdv.db_utility_pdv();
                    db_UT.insert_sql(query, cmd);
                }               
                    
            }
            catch (Exception)
            {
                
            }
            finally
            {
                objConnection.Close();
            }

        }

        /// <summary>
        /// Returns the version table's counter from shop database nomedb. With several rows the
        /// last one read wins. It returns 0 when there are no rows or when any exception occurs
        /// before a value is read.
        /// </summary>
        public int dammi_contatore_riconnessioni(string nomedb)
        {
            MySqlConnection objConnection = null;
            string sql = "";
            int contatore = 0;
            try
            {
                objConnection = new Connessione().connect_shop(ip_server,nomedb);

                MySqlCommand cmd = objConnection.CreateCommand();
                sql = "select contatore_riconnessioni_whatsapp from version";

                cmd.CommandText = sql;
                MySqlDataReader dr2 = cmd.ExecuteReader();
                while (dr2.Read())
                {

                    contatore = dr2.GetInt32("contatore_riconnessioni_whatsapp");
                }

                dr2.Close();
                objConnection.Close();
            }
            catch (Exception)
            {
               
            }
            return contatore;
        }
    }
}
