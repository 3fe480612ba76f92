/*
 * Reads and saves sent-SMS records and screens SMS text. InvioSMS holds one invio_sms row together
 * with its dettagli_invio_sms rows. SMSController keeps the server address, database name and
 * active-shop table given to its constructor. Elenco reads non-assistance SMS from the master
 * database, ElencoSmSAssistenze gathers assistance SMS from every shop database in that table, and
 * Salva writes an InvioSMS to either database, optionally passing copies to
 * db_utility_pdv().insert_sql. verifica_testo_sms rejects text that names payment or social-media
 * terms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using AlraLix.zalrovia_pdv;
using VodaPcConnection;


namespace AlraLix
{
    /// <summary>
    /// Data holder for one invio_sms row. Dettagli holds its recipient rows and stays null until a
    /// reader or caller assigns it.
    /// </summary>
    public class InvioSMS
    {

        private int _id;
        private DateTime _data_invio;
        private string _titolo;
        private string _testo;
        private int _esito;
        private List<SMSDettagli> _dettagli;

        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }
        public DateTime Data_invio
        {
            set { _data_invio = value; }
            get { return _data_invio; }
        }
        public String Testo
        {
            set { _testo = value; }
            get { return _testo; }
        }
        public int Esito
        {
            set { _esito = value; }
            get { return _esito; }
        }
        public List<SMSDettagli> Dettagli
        {
            set { _dettagli = value; }
            get { return _dettagli; }
        }
        public String Titolo
        {
            set { _titolo = value; }
            get { return _titolo; }
        }


    }

    public class SMSController
    {
        string nome_db = "";
        string ip_server = "";
        /// <summary>
        /// Shop list read by ElencoSmSAssistenze. Each row must have iplocal and nomedb columns.
        /// </summary>
        DataTable elenco_negozi = null;

        public SMSController(string ip,DataTable elenco_negozi_attivi, string nomeDb)
        {
            this.ip_server = ip;
            this.nome_db = nomeDb;
            elenco_negozi = elenco_negozi_attivi;
        }

        public List<InvioSMS> Elenco()
        {
            try
            {
                MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);

                string sql = "";

                // The pattern needs a space before ASSISTENZA. A title that starts with the word,
                // such as 'ASSISTENZA 12', is therefore not excluded here, and it is also not
                // matched by ElencoSmSAssistenze.
                sql = "select * from invio_sms where titolo not like '% ASSISTENZA%' order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, cn);
                DataTable dt = new DataTable(); ;
                da.Fill(dt);

                List<InvioSMS> risposta = new List<InvioSMS>();
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        InvioSMS i = new InvioSMS();
                        i.Id = Convert.ToInt32(dr["id"]);
                        i.Data_invio = Convert.ToDateTime(dr["data_invio"]);
                        i.Titolo = dr["titolo"].ToString();
                        i.Testo = dr["testo"].ToString();
                        i.Esito = Convert.ToInt32(dr["esito"]);

                        i.Dettagli = new List<SMSDettagli>();
                        // One extra query per SMS loads its recipients on the same connection. A
                        // NULL id_centro maps to a null Idcentro.
                        sql = "select * from dettagli_invio_sms where id_sms=" + i.Id;
                        da = new MySqlDataAdapter(sql, cn);
                        DataTable dt_d = new DataTable();
                        da.Fill(dt_d);
                        if (dt_d.Rows.Count > 0)
                        {
                            foreach (DataRow dr_d in dt_d.Rows)
                            {
                                i.Dettagli.Add(new SMSDettagli()
                                {
                                    Id = Convert.ToInt32(dr_d["id"]),
                                    Numero = dr_d["numero"].ToString(),
                                    Idcentro = (dr_d["id_centro"] == DBNull.Value) ? (int?)null : Convert.ToInt32(dr_d["id_centro"].ToString()),
                                    
                                });
                            }
                        }

                        risposta.Add(i);
                    }
                }

                cn.Close();
                return risposta;
            }
            catch (Exception ex)
            {
                 // Any failure, including a bad conversion in a single row, discards everything
                 // read so far and returns null instead of a list. An empty table gives an empty
                 // list.
                 return null;
            }
        }


        public List<InvioSMS> ElencoSmSAssistenze()
        {
            try
            {
                List<InvioSMS> Listaassistenze = new List<InvioSMS>();
                // A null shop table throws on Rows, and the method then returns null from the
                // catch below.
                DataTable NegozzionLine = elenco_negozi;
               

                for (int i = 0; i <NegozzionLine.Rows.Count;i++)
                {
                    // Each shop is reached through its own iplocal address and nomedb database.
                    // Results are appended shop by shop, newest first within each shop. The list
                    // carries no marker of which shop a row came from.
                    MySqlConnection cn = new VodaPcConnection.Connessione().connect_shop(NegozzionLine.Rows[i]["iplocal"].ToString(),NegozzionLine.Rows[i]["nomedb"].ToString());
                    string sql = "";
                    sql = "select * from invio_sms where titolo like '% ASSISTENZA%' order by id desc";
                    MySqlDataAdapter da = new MySqlDataAdapter(sql, cn);
                   DataTable dt_temp = new DataTable(); ;
                    da.Fill(dt_temp);
                    if (dt_temp.Rows.Count > 0)
                    {
                      
                            foreach (DataRow dr in dt_temp.Rows)
                            {
                                InvioSMS i_n = new InvioSMS();
                                i_n.Id = Convert.ToInt32(dr["id"]);
                                i_n.Data_invio = Convert.ToDateTime(dr["data_invio"]);
                                i_n.Titolo = dr["titolo"].ToString();
                                i_n.Testo = dr["testo"].ToString();
                                i_n.Esito = Convert.ToInt32(dr["esito"]);

                                i_n.Dettagli = new List<SMSDettagli>();
                                sql = "select * from dettagli_invio_sms where id_sms=" + i_n.Id;
                                da = new MySqlDataAdapter(sql, cn);
                                DataTable dt_d = new DataTable();
                                da.Fill(dt_d);
                                if (dt_d.Rows.Count > 0)
                                {
                                    foreach (DataRow dr_d in dt_d.Rows)
                                    {
                                        // Idcentro goes through Convert.ToInt16 here, so a value
                                        // above 32767 throws OverflowException and the whole
                                        // method returns null.
                                        i_n.Dettagli.Add(new SMSDettagli()
                                        {
                                            Id = Convert.ToInt32(dr_d["id"]),
                                            Numero = dr_d["numero"].ToString(),
                                            Idcentro = (dr_d["id_centro"] == DBNull.Value) ? (int?)null : Convert.ToInt16(dr_d["id_centro"].ToString()),

                                        });
                                    }
                                }

                                Listaassistenze.Add(i_n);
                            }
                        

                    }
                    cn.Close();
                }
                    return Listaassistenze;
            }
                catch(Exception ex)
            {
                // One failing shop makes the whole call return null, dropping results already
                // gathered from other shops.
                return null;
            }
            
        }




       


        /// <summary>
        /// isGest selects the master database. Otherwise the shop database named by nome_db is
        /// used, and when install_locale is false each inserted row is also passed to
        /// db_utility_pdv().insert_sql.
        /// </summary>
        public void Salva(InvioSMS value, bool isGest,bool install_locale)
        {
            try {
                MySqlConnection cnm = null;
                bool fa_replica_gestionale = false;
                if (isGest)
                {
                    cnm = new VodaPcConnection.Connessione().connect_master(ip_server);
                }
                else {
                    cnm = new VodaPcConnection.Connessione().connect_shop(ip_server, nome_db);
                    if (!install_locale)
                        fa_replica_gestionale = true;
                }

                string sql = "";
                // The SELECT LAST_INSERT_ID() batched after the insert makes ExecuteScalar return
                // the new invio_sms id. Data_invio keeps its seconds, and Esito is written as a
                // bare number.
                sql="insert into invio_sms \r\n                        (data_invio,titolo,testo,esito)\r\n                            values\r\n                        ('" + value.Data_invio.ToString("yyyy-MM-dd HH:mm:ss") + "','" + MySqlHelper.EscapeString(value.Titolo) + "','" + MySqlHelper.EscapeString(value.Testo) + "'," + value.Esito + ");\r\n                    SELECT LAST_INSERT_ID();";
                MySqlCommand cmd = new MySqlCommand(sql, cnm);

                int id = Convert.ToInt32(cmd.ExecuteScalar());
                if (id != -1)
                {

                    if (fa_replica_gestionale)
                    {
                        // The copy supplies the id obtained above, so the copied header keeps the
                        // same key as the shop row.
                        sql = "insert into invio_sms(id,data_invio,titolo,testo,esito) values ('" + id + "','" + value.Data_invio.ToString("yyyy-MM-dd HH:mm:ss") + "','" + MySqlHelper.EscapeString(value.Titolo) + "','" + MySqlHelper.EscapeString(value.Testo) + "'," + value.Esito + ");";
                        MySqlCommand cmd_dettaglio = new MySqlCommand(sql, cnm);
                        new db_utility_pdv().insert_sql(sql, cmd_dettaglio);
                    }
                    
               
                    //inserisco i dettagli di invio sms
                    foreach (SMSDettagli d in value.Dettagli)
                    {
                        // Dettagli must not be null, or the loop throws. A missing Idcentro is
                        // written as SQL NULL: Idcentro 7 ends the values with ,7) and no value
                        // ends them with ,NULL).
                        sql = "insert into dettagli_invio_sms (id_sms,numero,id_centro)values(" + id + ",'" + MySqlHelper.EscapeString(d.Numero) + "'," + (d.Idcentro.HasValue?d.Idcentro.ToString():"NULL")+");";
                        cmd = new MySqlCommand(sql, cnm);
                        // ExecuteNonQuery returns the affected-row count, so id_dettaglio is 1 for
                        // a stored row, not the detail id. The copied statement therefore carries
                        // no explicit detail id.
                        int id_dettaglio = cmd.ExecuteNonQuery();
                        if (id_dettaglio > 0)
                        {
                            if (fa_replica_gestionale)
                            {
                                MySqlCommand cmd_dettaglio = new MySqlCommand(sql, cnm);
                                new db_utility_pdv().insert_sql(sql, cmd_dettaglio);
                            }
                        }
                    }
                }

                cnm.Close();

            }
            catch (Exception ex)
            {
                // throw; passes the exception on with its original stack trace.
                throw;
            }
        }

       

        /// <summary>
        /// Returns false as soon as the text contains any listed word, ignoring case, and true
        /// otherwise. Matching is by substring, so 'Bonifico bancario' fails because BANCARIO
        /// contains BANCA. A null text throws NullReferenceException.
        /// </summary>
        public bool verifica_testo_sms(string TESTO_tmp)
        {
            bool risultato = true;
            // The trailing comma keeps 'Carta ricaricabile' and 'Carta prepagata' as separate
            // entries once the two parts are joined.
            string controlli_str = "PayPal,Conto Corrente,Bancomat,Postamat,Banca,Posta,Contopostale,Carta di credito,Carta ricaricabile,";
            controlli_str += "Carta prepagata,Postepay,Facebook,Twitter,Instagram,LinkedIn,Google,YouTube,Snapchat";
            string[] controlli = controlli_str.Split(',');
            foreach (string parola_controllo in controlli)
            {
                string parola_uppercase = parola_controllo.ToUpper();
                string testo_uppercase = TESTO_tmp.ToUpper();
                if (testo_uppercase.Contains(parola_uppercase) || testo_uppercase.Equals(parola_uppercase))
                {
                    risultato = false;
                    break;
                }
            }
            return risultato;
        }
    }
}
