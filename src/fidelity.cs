/*
 * Manages digital loyalty card codes and the lists of cards attached to promotions. A code is
 * built from a prefix, a type digit, a six-digit sequence that continues from the highest one
 * already stored, and a check digit. Codes are stored in fidelity_digitali, where they can later
 * be claimed one at a time under a row lock. Promotion lists are written to the master inside a
 * transaction and replayed statement by statement on every shop database through DB_Utility,
 * reusing the ids the master assigned. Card files are rendered through Utility_lib, with the
 * output folder chosen from the port in the server address.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// One instance acts as the gateway to a master server. The codice_fidelity field lets a list
    /// of instances carry card codes into insertFidelityPromo.
    /// </summary>
    public class fidelity
    {
        string ip_server = "";
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        public string codice_fidelity = "";

        public fidelity(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }
        private static string esc(string valore)
        {
            return valore == null ? "" : MySqlHelper.EscapeString(valore);
        }
        /// <summary>
        /// Takes the first available card, marks it as used and returns its code. It returns ""
        /// when no card is available (the update then matches nothing), "0" if the stored code is
        /// null, and "KO" on any error.
        /// </summary>
        public string dammi_fidelitycard()
        {
            string card = "";
            MySqlConnection Conn = null;
            try
            {
                Connessione c = new Connessione();
                Conn = c.connect_master(ip_server);
                MySqlTransaction tx = Conn.BeginTransaction();
                // FOR UPDATE inside the transaction locks the chosen row until commit, so two
                // concurrent callers cannot claim the same card.
                string sqlString_conteggio = "select fidelity from fidelity_digitali where disponibile=1 limit 1 for update";
                MySqlCommand Comando = Conn.CreateCommand();
                Comando.Transaction = tx;
                Comando.CommandText = sqlString_conteggio;
                MySqlDataReader reader_punti = Comando.ExecuteReader();
                while (reader_punti.Read())
                {
                    card = Convert.IsDBNull(reader_punti["fidelity"]) ? "0" : reader_punti["fidelity"].ToString();
                }
                reader_punti.Close();
                Comando.CommandText = "UPDATE fidelity_digitali set disponibile=0 where fidelity=@card";
                Comando.Parameters.AddWithValue("@card", card);
                Comando.ExecuteNonQuery();
                tx.Commit();
                Conn.Close();
            }
            catch (Exception ex)
            {
                if (Conn != null) Conn.Close();
                return "KO";
            }
            return card;
        }
        /// <summary>
        /// Replaces or extends the card list of one promotion on the master and mirrors every
        /// statement on each shop database, in the order the statements run on the master.
        /// </summary>
        public void insertFidelityPromo(List<fidelity> fidelity_elenco, int id_promo_fidelity, bool delete_esistenti)
        {
            MySqlConnection Conn = null;
            string sqlstring = "";
            int lastId = 0;
            MySqlTransaction myTransaction = null;
            List<string> com_list = new List<string>();
            List<MySqlCommand> comandi_Mysql_List_negozio = new List<MySqlCommand>();
            List<MySqlConnection> Conn_list_shop = new List<MySqlConnection>();
            try
            {
                Connessione c = new Connessione();
                Conn = c.connect_master(ip_server);

                //INIZIO TRANSACTION
                myTransaction = Conn.BeginTransaction();

                // Opens one shop connection and command per row of the full shop list, looked up
                // by numcodice. All of them stay open until the finally block closes them.
                foreach (DataRow dr in elenco_negozi_tutti.Rows)
                {
                    string id = dr["numcodice"].ToString();
                    daticentri dc = new daticentri(elenco_negozi_tutti);
                    dc.caricaMagazzinoPercodice(id);

                    MySqlConnection Conn_shop = c.connect_shop(dc.ip, dc.nomedb);
                    MySqlCommand Comando_shop = Conn_shop.CreateCommand();
                    comandi_Mysql_List_negozio.Add(Comando_shop);
                    Conn_list_shop.Add(Conn_shop);

                }

                DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);

                MySqlCommand Comando = new MySqlCommand();
                Comando.Connection = Conn;

                // With delete_esistenti, the promotion's whole list is cleared first, both on the
                // master and, through the loop below, on the shops.
                if (delete_esistenti)
                {
                    sqlstring = "delete from liste_fidelity_promo where id_promo='" + id_promo_fidelity + "'";
                    com_list.Add(sqlstring);
                    Comando.Connection = Conn;
                    Comando.CommandText = sqlstring;
                    lastId = Comando.ExecuteNonQuery();
                }
                if (com_list.Count > 0)
                {
                    foreach (string comando in com_list)
                    {
                        db.scriviSqlInLocale(comando, Comando, comandi_Mysql_List_negozio);
                    }
                    com_list = new List<string>();
                }

                int id_riga = 0;
                foreach (fidelity fid in fidelity_elenco)
                {
                    // The master assigns the row id. The mirrored statement below deletes any row
                    // with that id and inserts it again with the same id, so replaying it gives
                    // the same result each time and the shops keep the master's numbering.
                    sqlstring = "insert into liste_fidelity_promo(id_promo,fidelity) values ('" + id_promo_fidelity + "','" + esc(fid.codice_fidelity) + "');select last_insert_id()";
                    Comando.CommandText = sqlstring;
                    id_riga = Convert.ToInt32(Comando.ExecuteScalar().ToString());
                    sqlstring = "delete from liste_fidelity_promo where id=" + id_riga + ";";
                    sqlstring += "insert into liste_fidelity_promo(id,id_promo,fidelity) values ('" + id_riga + "','" + id_promo_fidelity + "','" + esc(fid.codice_fidelity) + "');";
                    com_list.Add(sqlstring);

                }
                if (com_list.Count > 0)
                {
                    // The trailing COMMIT goes through the same path, so it is also sent to each
                    // shop command.
                    com_list.Add("COMMIT;");
                    foreach (string comando in com_list)
                    {
                        // The delete-and-reinsert also runs on the master, where it rewrites the
                        // row just inserted with identical values.
                        Comando.CommandText = comando;
                        Comando.ExecuteNonQuery();
                        db.scriviSqlInLocale(comando, Comando, comandi_Mysql_List_negozio);
                    }
                    com_list = new List<string>();
                }

                Comando.Dispose();
                ///FINE TRANSACTION
                myTransaction.Commit();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                myTransaction.Rollback();
                throw exc;
            }
            finally
            {
                Conn.Close();
                foreach (MySqlConnection conn_shop in Conn_list_shop)
                    conn_shop.Close();

            }
        }
        /// <summary>
        /// Parameterised read of one promotion's card list. Errors are only written to stderr, so
        /// the caller gets an empty or partial table rather than an exception.
        /// </summary>
        public DataTable get_FidelityPromo(string id_promo_fidelity)
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string sqlstring = "";
            try
            {
                Connessione c = new Connessione();
                Conn = c.connect_master(ip_server);
                sqlstring = "select * from liste_fidelity_promo where id_promo=@id_promo";
                MySqlDataAdapter da = new MySqlDataAdapter(sqlstring, Conn);
                da.SelectCommand.Parameters.AddWithValue("@id_promo", id_promo_fidelity);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Returns up to qta new codes for the prefix. Two special results exist: a single "-2"
        /// when the current maximum cannot be read, and "-3" in place of any code whose check digit
        /// cannot be computed.
        /// </summary>
        public List<string> genera_FidelityDigitali(int qta, string pref)
        {
            List<string> ls_fidelity = new List<string>();
            int progressivo = 0;
            string checkdigit = "";
            try
            {
                MySqlConnection conn = null;
                Connessione c = new Connessione();

                conn = c.connect_master(ip_server);
                string sql_prog = "";
                // Takes characters 7 to 12 of each matching code and returns the largest as a
                // number. Those positions hold the six-digit sequence when the prefix is five
                // characters followed by one type digit. With no match, MAX yields NULL, which is
                // read below as "" and turned into 0.
                sql_prog += "select max(cast(prog as UNSIGNED)) as progessivo from (select SUBSTR(fidelity FROM 7 FOR 6) as prog FROM fidelity_digitali where fidelity like @pref) as a";
                MySqlCommand Comando_prog;
                Comando_prog = conn.CreateCommand();
                Comando_prog.CommandText = sql_prog;
                Comando_prog.Parameters.AddWithValue("@pref", pref + "%");
                MySqlDataReader reader_prog = Comando_prog.ExecuteReader();
                try
                {
                    if (reader_prog.HasRows)
                    {
                        while (reader_prog.Read())
                        {
                            string result = reader_prog["progessivo"].ToString();
                            if (result.Equals(""))
                                result = "0";
                            progressivo = Convert.ToInt32(result);
                        }
                    }
                    else
                    {
                        progressivo = 0;
                    }
                }
                catch (Exception erf)
                {
                    progressivo = -2;
                }
                reader_prog.Close();
                Comando_prog.Dispose();
                conn.Close();

                if (progressivo == -2)
                {
                    ls_fidelity.Add("-2");
                }
                else
                {
                    // A shorter prefix is padded with zeros to five characters, e.g. "12" becomes
                    // "12000"; a longer one is kept as it is. The padding happens after the search
                    // above, which used the prefix as given.
                    pref = pref.PadRight(5, '0');

                    string tipo = "1";
                    for (int a = 0; a < qta; a++)
                    {
                        // Example: a stored maximum of 41 gives 42, formatted as "000042". Numbers
                        // above 999999 are skipped without any marker, so the list can be shorter
                        // than qta.
                        progressivo++;
                        if (progressivo <= 999999)
                        {
                            string pro = progressivo + "";
                            pro = pro.PadLeft(6, '0');

                            checkdigit = Calcola_ChecksumDigit(pref, tipo, pro);
                            if (checkdigit.Equals(""))
                            {
                                ls_fidelity.Add("-3");//non riesco ad calcolare key

                            }
                            else
                            {
                                // The code is laid out as prefix, type "1", six-digit sequence,
                                // then check digit.
                                string fidelity = pref + tipo + pro + checkdigit;
                                ls_fidelity.Add(fidelity);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return ls_fidelity;

        }
        /// <summary>
        /// Produces a file for each code and returns the sum of the positive results from
        /// Utility_lib. An exception stops the loop, and the sum reached so far is returned.
        /// </summary>
        public int genera_file_fidelity(List<string> fidelity_elenco)
        {
            int is_ok = 0;
            try
            {
                Utility_lib ul = new Utility_lib(ip_server);
                string URLApp = "C:\\tordevan\\ws_server";
                // The port in the server address picks the output folder; any other address keeps
                // the default folder.
                if (ip_server.Contains(":3307"))
                    URLApp = "C:\\tordevan\\ws_server_3307";
                else if (ip_server.Contains(":3308"))
                    URLApp = "C:\\tordevan\\ws_server_3308";
                else if (ip_server.Contains(":3309"))
                    URLApp = "C:\\tordevan\\ws_server_3309";

                foreach (string fidelity in fidelity_elenco)
                {
                    string path = "C:\\tordevan\\gestmobile\\report_nuovi\\rptFidelity.rdlc";
                    // The report-based generator is used only when the report definition file
                    // exists on disk.
                    if (System.IO.File.Exists(path))
                    {
                        int z1 = ul.genera_fidelity_digitale_conReport(fidelity, false, URLApp);
                        if (z1 > 0)
                            is_ok = is_ok + z1;
                    }
                    else
                    {
                        int z = ul.genera_fidelity_digitale(fidelity, false, URLApp);
                        if (z > 0)
                            is_ok = is_ok + z;
                    }
                }
            }
            catch (Exception exc)
            {

            }
            return is_ok;
        }
        /// <summary>
        /// Computes a weighted mod-10 check digit over the joined string. Counting positions from
        /// 1, even positions are weighted three times and odd positions once. Example:
        /// "12345"+"1"+"000001" gives an odd sum of 1+3+5+0+0+0=9 and an even sum of
        /// (2+4+1+0+0+1)*3=24, a total of 33, so the digit is (10-3)%10=7. Any non-digit character
        /// makes Convert throw, and "" is returned.
        /// </summary>
        public string Calcola_ChecksumDigit(string ProductCode, string tipo, string progressivo)
        {
            string checkdigit = "";
            try
            {
                string stringcarat = ProductCode + tipo + progressivo;
                int controllo = 0;
                int numero1 = 0;
                for (int i = stringcarat.Length; i >= 1; i--)
                {
                    numero1 = Convert.ToInt32(stringcarat.Substring(i - 1, 1));
                    if (i % 2 == 0)
                    {
                        controllo = controllo + (numero1 * 3);
                    }
                    else
                    {
                        controllo = controllo + numero1;
                    }
                }
                // The outer %10 turns a total that already ends in 0 into the digit 0 rather than
                // 10.
                int calcoloCheck = (10 - (controllo % 10)) % 10;
                checkdigit = calcoloCheck.ToString();
            }
            catch (Exception exc)
            {
                checkdigit = "";
            }
            return checkdigit;
        }
        /// <summary>
        /// Stores each code on the master only, first deleting any row with the same code, so a
        /// repeated code ends up stored once. Returns how many codes were processed.
        /// </summary>
        public int insertFidelityDigitali(List<string> fidelity_elenco)
        {
            int ris_insert = 0;
            MySqlConnection Conn = null;
            string sqlstring = "";
            try
            {
                Connessione c = new Connessione();
                Conn = c.connect_master(ip_server);

                DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);

                MySqlCommand Comando = new MySqlCommand();
                Comando.Connection = Conn;

                foreach (string fid in fidelity_elenco)
                {
                    sqlstring = "delete from fidelity_digitali where fidelity=@fid;";
                    sqlstring += "insert into fidelity_digitali(fidelity) values (@fid)";
                    Comando.CommandText = sqlstring;
                    // The command is reused on every pass, so the old parameter must be cleared
                    // before @fid is added again.
                    Comando.Parameters.Clear();
                    Comando.Parameters.AddWithValue("@fid", fid);
                    Comando.ExecuteNonQuery();
                    ris_insert++;
                }
                Comando.Dispose();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                Conn.Close();

            }
            return ris_insert;
        }
        public DataTable get_FidelityDigitali()
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string sqlstring = "";
            try
            {
                Connessione c = new Connessione();
                Conn = c.connect_master(ip_server);
                // A disponibile value of '1' is shown as SI; anything else is shown as NO.
                sqlstring = "select fidelity, IF(disponibile='1','SI','NO') as disponibile from fidelity_digitali ";
                MySqlDataAdapter da = new MySqlDataAdapter(sqlstring, Conn);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }
    }
}
