/*
 * Reads and writes MySQL data for the stores listed in the two DataTables given at construction,
 * plus the master database at ip_server. It covers configuration flags, oper_altra_data rows,
 * gruppi_pdv memberships, daily CO-document totals split by payment name, fiscal totals, and lists
 * and sums over prelievi, versamenti and cassaeffettiva. Most methods get their own connection
 * from Connessione, either to the master or to a store database whose ip and nomedb come from a
 * daticentri object or from dammi_dati_centroByNome. The methods that take a MySqlConnection from
 * the caller leave it open on success, except a few that close it. Write methods hand the executed
 * SQL text to a DB_Utility logging call only after the statement has run.
 */
using System;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using VellevikPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Each instance is bound to one master address and two store tables, and it holds no
    /// connection between calls. The public fields are outputs: get_configurazioni fills the
    /// permission and register fields, and get_corrispettivi_del_giorno fills the qta_co_*
    /// counters. Callers read those fields after making the matching call on the same instance.
    /// </summary>
    public class puntiVendita
    {

        /// <summary>
        /// Parsed from configurazioni.start_rt by get_configurazioni. When that column is null or
        /// empty it is reset to default(DateTime).
        /// </summary>
        public DateTime data_start_rt;
        /// <summary>
        /// Set to true by get_configurazioni only when start_rt is present and the current time has
        /// reached it. If start_rt lies in the future, the field keeps whatever value it already
        /// had.
        /// </summary>
        public bool registratore_telematico = false;
        /// <summary>
        /// Filled by get_configurazioni from permetti_cambioPrezzo. It is -1 when configurazioni
        /// has no rows and 0 when the column is null.
        /// </summary>
        public int cambioPrezzo_abilitato = 0;
        /// <summary>
        /// Filled by get_configurazioni from permetti_sconto, with the same -1 and 0 rules as
        /// cambioPrezzo_abilitato.
        /// </summary>
        public int sconto_abilitato = 0;
        /// <summary>
        /// Set by get_corrispettivi_del_giorno to the number of CO rows read for the day, cancelled
        /// ones included.
        /// </summary>
        public int qta_co_giorno = 0;
        /// <summary>
        /// Incremented once per cancelled CO row in get_corrispettivi_del_giorno and never reset
        /// there, so counts add up across calls on one instance.
        /// </summary>
        public int qta_co_annullati_giorno = 0;
        /// <summary>
        /// Incremented for non-cancelled CO rows with reso='SI'. The same row can also count as
        /// manual.
        /// </summary>
        public int qta_co_resi_giorno = 0;
        public int qta_co_manuali_giorno = 0;
        public double fc_presunto = 0;
        public double fc_inserito = 0;
        public double fc_prelievo = 0;
        public double fondocassa = 0;
        public string fc_nota = "";
        public string fc_operatore = "";
        public string ragione_sociale = "";

        /// <summary>
        /// Master server address. It is used for connect_master and DB_Utility, and getOperazAutor
        /// also uses it as the host of a store database.
        /// </summary>
        private string ip_server = "";
        /// <summary>
        /// Table passed to DB_Utility and daticentri by most lookups and by the oper_altra_data
        /// logging. elenco_negozi_tutti is used instead by the permission, group and login methods,
        /// and get_chiusurevecchie_rt iterates this table while resolving each store through the
        /// other.
        /// </summary>
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;

        /// <summary>
        /// Stores the three references. No database work happens until a method is called.
        /// </summary>
        public puntiVendita(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }
        /// <summary>
        /// Sets permetti_sconto on the chosen store's configurazioni table, then passes the
        /// statement and the store's codice to scriviInSql. Errors are written to standard error
        /// and rethrown, so the logging step is skipped when the update fails.
        /// </summary>
        public void modifica_permessiSconto(daticentri magazzino, int permesso)
        {
            MySqlConnection cnConn = null;
            // The logger is built with elenco_negozi_tutti, so the store code passed below is
            // resolved against that table rather than the active list.
            DB_Utility scrLog = new DB_Utility(ip_server, elenco_negozi_tutti);

            string sql = "";
            int ret = 0;
            try
            {
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(magazzino.ip, magazzino.nomedb);
                // The statement has no where clause, so every row of configurazioni gets the
                // value. Because permesso is an int, the concatenated text is exactly what gets
                // logged.
                sql = "update configurazioni set permetti_sconto=" + permesso.ToString();
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                ret = cmd.ExecuteNonQuery();
                scrLog.scriviInSql(sql, magazzino.codice.ToString());

                cmd.Dispose();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {


                // Runs on success and on failure, so the store connection is closed before the
                // exception reaches the caller.
                cnConn.Close();

            }

        }

        /// <summary>
        /// /GRUPPI PUNTI VENDITA
        /// </summary>
        public DataTable carica_gruppi_pdv(string id_gruppo)
        {

            // Reads gruppi_pdv from the master database into a fixed four-column table of strings.
            // Every null column becomes "".
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            try
            {

                dt_elenco.Columns.Add("id_gruppo");
                dt_elenco.Columns.Add("gruppo");
                dt_elenco.Columns.Add("id_centro");
                dt_elenco.Columns.Add("nomecentro");

                Connessione conn = new Connessione();
                cnConn = conn.connect_master(ip_server);
                string sql = "select * from gruppi_pdv";
                // An empty id_gruppo returns every row of every group. The @id_gruppo parameter is
                // added in both cases and is simply unreferenced when the clause is absent.
                if (!id_gruppo.Equals(""))
                    sql += " where id_gruppo=@id_gruppo";
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                cmd.Parameters.AddWithValue("@id_gruppo", id_gruppo);
                MySqlDataReader Rs = cmd.ExecuteReader();

                // gruppi_pdv holds one row per group member (see inserisciGruppoPDV), so a group
                // with three stores yields three output rows sharing id_gruppo and gruppo.
                while (Rs.Read())
                {

                    DataRow Dr_riga = dt_elenco.NewRow();
                    Dr_riga["id_gruppo"] = Convert.IsDBNull(Rs["id_gruppo"]) ? "" : Convert.ToString(Rs["id_gruppo"]);
                    Dr_riga["gruppo"] = Convert.IsDBNull(Rs["gruppo"]) ? "" : Convert.ToString(Rs["gruppo"]);
                    Dr_riga["id_centro"] = Convert.IsDBNull(Rs["id_centro"]) ? "" : Convert.ToString(Rs["id_centro"]);
                    Dr_riga["nomecentro"] = Convert.IsDBNull(Rs["nomecentro"]) ? "" : Convert.ToString(Rs["nomecentro"]);

                    dt_elenco.Rows.Add(Dr_riga);

                }

                Rs.Close();



            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {

                cnConn.Close();

            }
            return dt_elenco;
        }

        /// <summary>
        /// Same flow as modifica_permessiSconto, but it writes permetti_cambioPrezzo to every
        /// configurazioni row of the store and logs through scriviInSql with the store codice.
        /// </summary>
        public void modifica_permessiCambioPrezzo(daticentri magazzino, int permesso)
        {
            MySqlConnection cnConn = null;
            DB_Utility scrLog = new DB_Utility(ip_server, elenco_negozi_tutti);

            string sql = "";
            int ret = 0;
            try
            {
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(magazzino.ip, magazzino.nomedb);
                sql = "update configurazioni set permetti_cambioPrezzo=" + permesso.ToString();
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                ret = cmd.ExecuteNonQuery();

                scrLog.scriviInSql(sql, magazzino.codice.ToString());

                cmd.Dispose();
            }
            catch (Exception er)
            {
                Console.Error.WriteLine(er.Message);
                throw er;
            }
            finally
            {

                cnConn.Close();

            }
        }
        /// <summary>
        /// Returns the full daticentri rows of the stores belonging to a group, matched through
        /// gruppi_pdv.id_centro = daticentri.numcodice. Any exception is caught and the possibly
        /// empty table is returned, so an empty result can mean either no members or a failure.
        /// </summary>
        public DataTable dammi_daticentri_gruppopdv(string idgruppo)
        {
            DataTable dt_ret = new DataTable();

            try
            {
                Connessione conn = new Connessione();
                MySqlConnection cnConn = conn.connect_master(ip_server);
                string sql = "select d.* from daticentri as d join gruppi_pdv on d.numcodice=gruppi_pdv.id_centro where gruppi_pdv.id_gruppo=@idgruppo";
                MySqlDataAdapter dsAdapter = new MySqlDataAdapter(sql, cnConn);
                dsAdapter.SelectCommand.Parameters.AddWithValue("@idgruppo", idgruppo);
                dsAdapter.Fill(dt_ret);
                cnConn.Close();
            }
            catch (Exception err)
            {
            }
            return dt_ret;


        }
        /// <summary>
        /// Loads the store's configuration into the instance fields. Call it before reading
        /// cambioPrezzo_abilitato, sconto_abilitato, registratore_telematico or data_start_rt.
        /// </summary>
        public void get_configurazioni(daticentri magazzino)
        {
            MySqlConnection cnConn = null;
            DB_Utility scrLog = new DB_Utility(ip_server, elenco_negozi_tutti);
            string sql = "";
            try
            {
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(magazzino.ip, magazzino.nomedb);
                sql = "select * from configurazioni";
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                MySqlDataReader Rs = cmd.ExecuteReader();

                if (Rs.HasRows)
                {
                    // Only the first configurazioni row is read, and any further rows are ignored.
                    Rs.Read();
                    this.cambioPrezzo_abilitato = Convert.IsDBNull(Rs["permetti_cambioPrezzo"]) ? 0 : Convert.ToInt32(Rs["permetti_cambioPrezzo"]);
                    this.sconto_abilitato = Convert.IsDBNull(Rs["permetti_sconto"]) ? 0 : Convert.ToInt32(Rs["permetti_sconto"]);

                    // start_rt is read as text and parsed with Convert.ToDateTime, which uses the
                    // current culture. An unparsable value throws, and the catch below rethrows
                    // it.
                    string start_rt = Convert.IsDBNull(Rs["start_rt"]) ? "" : Convert.ToString(Rs["start_rt"]);
                    if (start_rt.Equals(""))
                    {
                        registratore_telematico = false;
                        data_start_rt = new DateTime();
                    }
                    else
                    {
                        data_start_rt = Convert.ToDateTime(start_rt);
                        // Example: if start_rt holds a day that is already past, the register flag
                        // becomes true. If it holds a future day, only data_start_rt changes.
                        if (DateTime.Now >= data_start_rt)
                        {
                            registratore_telematico = true;
                        }
                    }
                }
                else
                {

                    // -1 tells "no configuration row" apart from 0, which comes from a null
                    // column.
                    this.cambioPrezzo_abilitato = -1;
                    this.sconto_abilitato = -1;
                }
                Rs.Close();



            }
            catch (Exception er)
            {
                Console.Error.WriteLine(er.Message);
                throw er;
            }
            finally
            {

                cnConn.Close();

            }

        }


        /// <summary>
        /// Lists every oper_altra_data row of the database named nomedb on the ip_server host. It
        /// adds the caller's idcentro and nomecentro to each row rather than reading them from the
        /// database.
        /// </summary>
        public DataTable getOperazAutor(string nomecentro, string nomedb, string idcentro)
        {
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();

            string sql = "";
            try
            {

                dt_elenco.Columns.Add("id");
                // The column is typed DateTime, so the dd/MM/yyyy string assigned below is
                // converted back to a date by the DataTable, and only the date part survives.
                dt_elenco.Columns.Add("data_oper", typeof(System.DateTime));
                dt_elenco.Columns.Add("qta_oper");
                dt_elenco.Columns.Add("qta_oper_eseguite");
                dt_elenco.Columns.Add("tipo_oper");
                dt_elenco.Columns.Add("id_operatore");
                dt_elenco.Columns.Add("operatore");
                dt_elenco.Columns.Add("idcentro");
                dt_elenco.Columns.Add("puntivendita");
                dt_elenco.Columns.Add("note");


                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip_server, nomedb);
                sql = "select * from oper_altra_data";
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                MySqlDataReader Rs = cmd.ExecuteReader();

                while (Rs.Read())
                {

                    DataRow Dr_riga = dt_elenco.NewRow();
                    Dr_riga["id"] = Convert.IsDBNull(Rs["id"]) ? "" : Convert.ToString(Rs["id"]);
                    Dr_riga["data_oper"] = Convert.IsDBNull(Rs["data_oper"]) ? (object)DBNull.Value : Convert.ToDateTime(Rs["data_oper"]).ToString("dd/MM/yyyy");
                    Dr_riga["qta_oper"] = Convert.IsDBNull(Rs["qta_oper"]) ? "" : Convert.ToString(Rs["qta_oper"]);
                    Dr_riga["qta_oper_eseguite"] = Convert.IsDBNull(Rs["qta_oper_eseguite"]) ? "" : Convert.ToString(Rs["qta_oper_eseguite"]);
                    // Codes A, V and S are mapped to descriptive labels. Any other code leaves
                    // tipo_oper unset, which means DBNull in the new row.
                    string tipo = Convert.IsDBNull(Rs["tipo_oper"]) ? "" : Convert.ToString(Rs["tipo_oper"]);
                    if (tipo.Equals("A"))
                        Dr_riga["tipo_oper"] = "ANNULLA VENDITA";
                    if (tipo.Equals("V"))
                        Dr_riga["tipo_oper"] = "VENDITA MANUALE";
                    if (tipo.Equals("S"))
                        Dr_riga["tipo_oper"] = "SBLOCCA DATA";
                    Dr_riga["id_operatore"] = Convert.IsDBNull(Rs["id_operatore"]) ? "" : Convert.ToString(Rs["id_operatore"]);
                    Dr_riga["operatore"] = Convert.IsDBNull(Rs["operatore"]) ? "" : Convert.ToString(Rs["operatore"]);

                    Dr_riga["idcentro"] = idcentro;
                    Dr_riga["puntivendita"] = nomecentro;
                    Dr_riga["note"] = Convert.IsDBNull(Rs["note"]) ? "" : Convert.ToString(Rs["note"]);



                    dt_elenco.Rows.Add(Dr_riga);

                }

                Rs.Close();



            }
            catch (Exception er)
            {
                Console.Error.WriteLine(er.Message);
                throw er;
            }
            finally
            {

                cnConn.Close();

            }
            return dt_elenco;
        }
        /// <summary>
        /// Inserts one oper_altra_data row in the store database and returns the generated id as a
        /// string. When an id comes back, it logs an equivalent literal insert through scriviInSql,
        /// using the store codice and elenco_negozi.
        /// </summary>
        public string inserisciOperazAutor(daticentri obj_magazzino, string data_oper, string qta_oper,
            string tipo_oper, string Operatore, string idOperatore, string nota)
        {

            DB_Utility scrLog = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection cnConn = null;
            string sql = "";
            string ret = "";
            try
            {
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                sql = "insert into oper_altra_data(data_oper,qta_oper,tipo_oper,Operatore,id_operatore,note) ";
                // The insert and the select run as one batch. ExecuteScalar returns the first
                // value of the first result set, and the insert produces none, so the value comes
                // from last_insert_id().
                sql += "values (@data_oper,@qta_oper,@tipo_oper,@Operatore,@id_operatore,@note); select last_insert_id()";
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                cmd.Parameters.AddWithValue("@data_oper", data_oper);
                cmd.Parameters.AddWithValue("@qta_oper", qta_oper);
                cmd.Parameters.AddWithValue("@tipo_oper", tipo_oper);
                cmd.Parameters.AddWithValue("@Operatore", Operatore);
                cmd.Parameters.AddWithValue("@id_operatore", idOperatore);
                cmd.Parameters.AddWithValue("@note", nota);
                ret = cmd.ExecuteScalar().ToString();
                // An empty or "0" id skips logging, and that value is still returned to the
                // caller.
                if (!ret.Equals("") && !ret.Equals("0"))
                {
                    sql = "insert into oper_altra_data(id,data_oper,qta_oper,tipo_oper,Operatore,id_operatore,note) ";
                    // The logged text, unlike the executed insert, names the generated id
                    // explicitly. Every value is passed through MySqlHelper.EscapeString before
                    // being quoted.
                    sql += "values ('" + MySqlHelper.EscapeString(ret) + "','" + MySqlHelper.EscapeString(data_oper) + "','" + MySqlHelper.EscapeString(qta_oper) + "','" + MySqlHelper.EscapeString(tipo_oper) + "','" + MySqlHelper.EscapeString(Operatore) + "','" + MySqlHelper.EscapeString(idOperatore) + "','" + MySqlHelper.EscapeString(nota) + "')";
                    scrLog.scriviInSql(sql, obj_magazzino.codice.ToString());

                    cmd.Dispose();
                }
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                cnConn.Close();

            }
            return ret;
        }
        /// <summary>
        /// Updates every column of the oper_altra_data row with the given id and returns the
        /// affected-row count. The escaped literal copy is logged only when that count is above
        /// zero, so an unknown id returns 0 and logs nothing.
        /// </summary>
        public int modificaOperazAutor(daticentri obj_magazzino, string data_oper, string qta_oper,
           string tipo_oper, string Operatore, string idOperatore, int id, string nota)
        {

            DB_Utility scrLog = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection cnConn = null;
            string sql = "";
            int ret = 0;
            try
            {

                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                MySqlCommand cmd = new MySqlCommand("update oper_altra_data set data_oper=@data_oper,qta_oper=@qta_oper,tipo_oper=@tipo_oper,Operatore=@Operatore,id_operatore=@id_operatore,note=@note  where id=@id", cnConn);
                cmd.Parameters.AddWithValue("@data_oper", data_oper);
                cmd.Parameters.AddWithValue("@qta_oper", qta_oper);
                cmd.Parameters.AddWithValue("@tipo_oper", tipo_oper);
                cmd.Parameters.AddWithValue("@Operatore", Operatore);
                cmd.Parameters.AddWithValue("@id_operatore", idOperatore);
                cmd.Parameters.AddWithValue("@note", nota);
                cmd.Parameters.AddWithValue("@id", id.ToString());
                ret = cmd.ExecuteNonQuery();
                if (ret > 0)
                {
                    // This rebuilds the parameterized update as plain text with the same values,
                    // so that scriviInSql receives a self-contained statement.
                    sql = "update oper_altra_data set data_oper='" + MySqlHelper.EscapeString(data_oper) + "',qta_oper='" + MySqlHelper.EscapeString(qta_oper) + "',tipo_oper='" + MySqlHelper.EscapeString(tipo_oper) + "',Operatore='" + MySqlHelper.EscapeString(Operatore) + "',id_operatore='" + MySqlHelper.EscapeString(idOperatore) + "',note='" + MySqlHelper.EscapeString(nota) + "'  where id='" + id.ToString() + "'";
                    scrLog.scriviInSql(sql, obj_magazzino.codice.ToString());

                    cmd.Dispose();
                }
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                cnConn.Close();

            }
            return ret;
        }
        /// <summary>
        /// Deletes one oper_altra_data row by id and returns the number of rows removed. The
        /// statement is logged only when something was deleted. Because the id is an int, the
        /// concatenated statement needs no escaping.
        /// </summary>
        public int eliminaOperazAutor(daticentri obj_magazzino, int id)
        {

            DB_Utility scrLog = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection cnConn = null;
            string sql = "";
            int ret = 0;
            try
            {

                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                sql = "delete from oper_altra_data where id='" + id.ToString() + "'";
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                ret = cmd.ExecuteNonQuery();
                if (ret > 0)
                {
                    scrLog.scriviInSql(sql, obj_magazzino.codice.ToString());

                    cmd.Dispose();
                }
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                cnConn.Close();

            }
            return ret;
        }
        /// <summary>
        /// Empties the store's log table and then logs the statement with the store codice. Nothing
        /// is returned, and errors are printed and rethrown.
        /// </summary>
        public void sblocca_puntoVendita(daticentri magazzino)
        {
            MySqlConnection cnConn = null;
            DB_Utility scrLog = new DB_Utility(ip_server, elenco_negozi_tutti);
            string sql = "";
            int ret = 0;
            try
            {
                Connessione conn = new Connessione();

                cnConn = conn.connect_shop(magazzino.ip, magazzino.nomedb);
                // There is no where clause, so every row of log is removed.
                sql = "DELETE FROM log";
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                ret = cmd.ExecuteNonQuery();
                scrLog.scriviInSql(sql, magazzino.codice.ToString());

                cmd.Dispose();
            }
            catch (Exception er)
            {
                Console.Error.WriteLine(er.Message);
                throw er;
            }
            finally
            {

                cnConn.Close();

            }
        }

        //INSERIMENTO GRUPPO PDV
        public string inserisciGruppoPDV(string id_gruppo, string titolo_gruppo, string idcentro, string nomecentro)
        {
            // Adds one store row to gruppi_pdv on the master and returns the group id. The escaped
            // literal text of the insert is logged through scriviSqlInLocale after the connection
            // is closed.
            MySqlConnection cnConn = null;
            string sql = "";
            try
            {
                Connessione conn = new Connessione();

                cnConn = conn.connect_master(ip_server);

                // An empty id_gruppo starts a new group, and the generated id becomes the returned
                // group id. Example: ("", "Nord", "5", "A") returns the new id, say "12". A later
                // call ("12", "Nord", "7", "B") adds a second row under 12 and returns "12"
                // unchanged.
                if (id_gruppo.Equals(""))
                {
                    MySqlCommand cmd = new MySqlCommand("insert into gruppi_pdv(gruppo,id_centro,nomecentro) values (@gruppo,@id_centro,@nomecentro); select last_insert_id()", cnConn);
                    cmd.Parameters.AddWithValue("@gruppo", titolo_gruppo);
                    cmd.Parameters.AddWithValue("@id_centro", idcentro);
                    cmd.Parameters.AddWithValue("@nomecentro", nomecentro);
                    // Built only for the log. It is not executed, and it repeats the parameterized
                    // insert with escaped values.
                    sql = "insert into gruppi_pdv(gruppo,id_centro,nomecentro) values ('" + MySqlHelper.EscapeString(titolo_gruppo) + "','" + MySqlHelper.EscapeString(idcentro) + "','" + MySqlHelper.EscapeString(nomecentro) + "'); select last_insert_id()";
                    id_gruppo = cmd.ExecuteScalar().ToString();
                    cmd.Dispose();
                }
                else
                {
                    MySqlCommand cmd = new MySqlCommand("insert into gruppi_pdv(id_gruppo,gruppo,id_centro,nomecentro) values (@id_gruppo,@gruppo,@id_centro,@nomecentro);select last_insert_id()", cnConn);
                    cmd.Parameters.AddWithValue("@id_gruppo", id_gruppo);
                    cmd.Parameters.AddWithValue("@gruppo", titolo_gruppo);
                    cmd.Parameters.AddWithValue("@id_centro", idcentro);
                    cmd.Parameters.AddWithValue("@nomecentro", nomecentro);
                    sql = "insert into gruppi_pdv(id_gruppo,gruppo,id_centro,nomecentro) values ('" + MySqlHelper.EscapeString(id_gruppo) + "','" + MySqlHelper.EscapeString(titolo_gruppo) + "','" + MySqlHelper.EscapeString(idcentro) + "','" + MySqlHelper.EscapeString(nomecentro) + "');select last_insert_id()";
                    // The scalar result is discarded, because the group id is already known from
                    // the argument.
                    cmd.ExecuteScalar().ToString();
                    cmd.Dispose();

                }

            }
            catch (Exception er)
            {
                Console.Error.WriteLine(er.Message);
                throw er;
            }
            finally
            {

                cnConn.Close();

            }
            // This point is reached only when no exception occurred, since the catch rethrows. A
            // failed insert is therefore never logged.
            DB_Utility log = new DB_Utility(ip_server, elenco_negozi_tutti);
            log.scriviSqlInLocale(sql);
            return id_gruppo;
        }


        //ELIMINAZIONE GRUPPO
        public void elimina_gruppopdv(string id_gruppo)
        {
            // The connection is opened outside any try block, so a failure here or in the delete
            // propagates straight to the caller.
            MySqlConnection cnConn = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = cnConn.CreateCommand();

            // Removes every member row of the group, then logs the escaped literal equivalent
            // through scriviSqlInLocale.
            cmd.CommandText = "delete from gruppi_pdv where id_gruppo=@id_gruppo";
            cmd.Parameters.AddWithValue("@id_gruppo", id_gruppo);
            string sql = "delete from gruppi_pdv where id_gruppo='" + MySqlHelper.EscapeString(id_gruppo) + "'";
            cmd.ExecuteNonQuery();
            DB_Utility log = new DB_Utility(ip_server, elenco_negozi_tutti);
            log.scriviSqlInLocale(sql);
            cnConn.Close();
        }

        //ELIMINAZIONE PDV DA GRUPPO
        public void eliminapdv_dagruppo(string id_gruppo, string idcentro)
        {
            // Removes a whole group, or one store from it. Errors are printed but not rethrown,
            // and nothing is logged, so the caller gets no signal of success or failure.
            MySqlConnection cnConn = null;

            string sql = "";
            long ret = 0;
            try
            {
                Connessione conn = new Connessione();


                cnConn = conn.connect_master(ip_server);
                sql = "delete from gruppi_pdv where id_gruppo=@id_gruppo";

                // An empty idcentro leaves only the group filter, which deletes all of the group's
                // rows. Otherwise only the matching store row goes.
                if (!idcentro.Equals(""))
                    sql += " and  id_centro=@idcentro";

                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                cmd.Parameters.AddWithValue("@id_gruppo", id_gruppo);
                cmd.Parameters.AddWithValue("@idcentro", idcentro);
                ret = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception er)
            {
                Console.Error.WriteLine(er.Message);
            }
            finally
            {

                if (cnConn != null)
                    cnConn.Close();

            }

        }


        /// <summary>
        /// Sums salvadanai_vendite.valore for one salvadanaio and one datavendita on a connection
        /// the caller owns and keeps open. get_corrispettivi_del_giorno passes the date as
        /// yyyyMMdd.
        /// </summary>
        public decimal get_totsalvadanaio_giorno(string id_salvadanaio, string data, MySqlConnection connessione)
        {
            DataTable dt_ret = new DataTable();
            decimal totale;
            totale = 0;
            try
            {
                string sql = "select sum(valore) as totale from salvadanai_vendite where datavendita=@data and id_salvadanaio=@id_salvadanaio";
                MySqlCommand cmd = connessione.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@data", data);
                cmd.Parameters.AddWithValue("@id_salvadanaio", id_salvadanaio);
                MySqlDataReader rdr_dati_sa = cmd.ExecuteReader();
                // SUM yields a single row, which is NULL when nothing matches, so the result is 0
                // in that case.
                while (rdr_dati_sa.Read())
                {
                    totale = (Convert.IsDBNull(rdr_dati_sa["totale"]) ? 0 : Convert.ToDecimal(rdr_dati_sa["totale"]));
                }
                rdr_dati_sa.Close();

            }
            catch (Exception err)
            {
                throw err;
            }
            return totale;


        }

        /// <summary>
        /// Resolves the store by code from elenco_negozi, opens its database, and returns the day's
        /// non-cancelled CO lines that contributed to one salvadanaio, with document, operator,
        /// time, article, contributed value, quantity and price.
        /// </summary>
        public DataTable get_dettagli_vendita_salvadanaio(string idcentro, string idsalvadanaio, string data)
        {
            DataTable dt_ret = new DataTable();
            try
            {
                daticentri Obj_centro = new daticentri(elenco_negozi);
                Obj_centro.caricaMagazzinoPercodice(idcentro);

                MySqlConnection cnConnDestinatario = new Connessione().connect_shop(Obj_centro.ip, Obj_centro.nomedb);

                // The query unions two sets. The first holds lines linked to a premio/sottopremio
                // pair with positive valore, matched on order, centre, premio, sottopremio and
                // riga. The second holds salvadanai_vendite rows with idpremio and id_sottopremio
                // both 0, matched on order, centre and riga, with id_riga reported as 0. The
                // trailing ORDER BY ora sorts the union, and the outer left join adds
                // contributo_premio.titolo. UNION rather than UNION ALL drops identical rows.
                string sql = "select totale.id,totale.documento,totale.operatore,totale.ora,totale.codice,totale.descrizione,";
                sql += "totale.valore_salvadanaio,totale.qta,totale.prezzo,totale.id_riga,cont.titolo from(";
                sql += "select doc.id,documento,numerodoc,operatore,ora,codice,descrizione,valore as valore_salvadanaio,";
                sql += "qta,prezzo,doc.id_riga,doc.id_premio,doc.id_sotto_premio from ";
                sql += "(select qta,doc.prezzo,documento,numerodoc,operatore,datadoc,ora,a.codice,a.descrizione,doc.id,doc.idcentro,id_riga,id_premio,id_sotto_premio from ";
                sql += "(select * from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where c.documento='CO' and annullato='NO' and c.datadoc=@data) ";
                sql += "as doc join articolo as a on doc.codice=a.codice) as doc join (select * from salvadanai_vendite as s join ";
                sql += "(select c.id,c.id_premio,p.titolo as titolo_promo,c.titolo as titolo_contr from premi as p join contributo_premio as c on p.id=c.id_premio) as p on ";
                sql += "(s.idpremio=p.id_premio) and (s.id_sottopremio=p.id) where valore>0 and id_salvadanaio=@idsalvadanaio";
                sql += ") as premi on (doc.id=premi.codiceordine) and (doc.idcentro=premi.idcentro) and (doc.id_premio=premi.id_premio) and (doc.id_sotto_premio=premi.id_sottopremio) and (doc.id_riga=premi.id_riga) ";
                sql += " union select doc.id,documento,numerodoc,operatore,ora,codice,descrizione,valore as valore_salvadanaio,qta,prezzo,0 as id_riga,doc.id_premio,doc.id_sotto_premio from ";
                sql += " (select qta,doc.prezzo,documento,numerodoc,operatore,datadoc,ora,a.codice,a.descrizione,doc.id,doc.idcentro,id_riga,id_premio,id_sotto_premio from ";
                sql += " (select * from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where c.documento='CO' and annullato='NO' ";
                sql += " and c.datadoc=@data) as doc join articolo as a on doc.codice=a.codice) as doc join (select * from salvadanai_vendite where idpremio=0 and id_sottopremio=0 and id_salvadanaio=@idsalvadanaio )  as s on (doc.id=s.codiceordine) and (doc.idcentro=s.idcentro) and (doc.id_riga=s.id_riga)";
                sql += " order by ora) as totale left join contributo_premio as cont on (totale.id_premio=cont.id_premio) and (totale.id_sotto_premio=cont.id)";


                MySqlDataAdapter dsAdapter = new MySqlDataAdapter(sql, cnConnDestinatario);
                dsAdapter.SelectCommand.Parameters.AddWithValue("@data", data);
                dsAdapter.SelectCommand.Parameters.AddWithValue("@idsalvadanaio", idsalvadanaio);
                dsAdapter.Fill(dt_ret);
                cnConnDestinatario.Close();
            }
            catch (Exception err)
            {
                throw err;
            }
            return dt_ret;

        }


        /// <summary>
        /// Fills the fiscal totals for one store and one day through the ref parameters. Any
        /// exception is passed to the caller, so partial totals are never returned as valid.
        /// </summary>
        public void dammi_scarico_fiscale(ref double valfiscale, ref double valfiscale_annullato, ref double valfiscale_cassaeffettiva, DateTime data, string centro, ref string da, ref string a, bool is_rt)
        {
            MySqlConnection cnConnCentro = null;
            try
            {


                string datadoc = "";
                // The day is written as yyyyMMdd and concatenated straight into the queries below
                // as the datadoc and data value.
                datadoc = data.ToString("yyyyMMdd");
                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                // The store is looked up by name. Rows[0] throws when the name is unknown, and
                // that exception reaches the caller.
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb_centro = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConnCentro = conn.connect_shop(ip, nomedb_centro);




                // valfiscale is the sum of line totale over CO documents of the day flagged
                // scontrino='SI'.
                string sql = "select sum(totale) as totalesw from dettagli_carscar as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where documento='CO' and datadoc='" + datadoc + "' and scontrino='SI'";
                // Without the register, only non-cancelled receipts count. With it, cancelled
                // receipts are also included when they carry a positive fiscale_annullato.
                if (!is_rt)
                    sql += " and annullato='NO' ";
                else
                    sql += " and (annullato='NO' or (annullato='SI' and fiscale_annullato>0)) ";

                // From the cutoff date in this condition onward, lines whose fattura is not 0 are
                // left out of valfiscale.
                if (data >= Convert.ToDateTime("01/01/2020"))
                    sql += " and fattura=0";
                MySqlCommand cmd = new MySqlCommand(sql, cnConnCentro);
                MySqlDataReader Dr = cmd.ExecuteReader();
                Dr.Read();
                valfiscale = Convert.IsDBNull(Dr["totalesw"]) ? 0 : Convert.ToDouble(Dr["totalesw"]);
                Dr.Close();


                // This sums fiscale_annullato over cancelled CO documents of the day regardless of
                // is_rt.
                string sql2 = "select sum(fiscale_annullato) as totaleannullato from  carscar where documento='CO' and annullato='SI' and datadoc='" + datadoc + "'";
                MySqlCommand cmd1 = new MySqlCommand(sql2, cnConnCentro);
                MySqlDataReader Dr1 = cmd1.ExecuteReader();
                Dr1.Read();
                valfiscale_annullato = Convert.IsDBNull(Dr1["totaleannullato"]) ? 0 : Convert.ToDouble(Dr1["totaleannullato"]);
                Dr1.Close();

                string sql3 = "select sum(fiscale_cassa) as fiscale_cassa from  cassaeffettiva where data='" + datadoc + "'";
                MySqlCommand cmd2 = new MySqlCommand(sql3, cnConnCentro);
                MySqlDataReader Dr2 = cmd2.ExecuteReader();
                Dr2.Read();
                valfiscale_cassaeffettiva = Convert.IsDBNull(Dr2["fiscale_cassa"]) ? 0 : Convert.ToDouble(Dr2["fiscale_cassa"]);
                Dr2.Close();

                //FISCALI
                string sql4 = "select min(convert(numerodoc,unsigned)) as da,max(convert(numerodoc,unsigned))as a from carscar where documento='FC' and datadoc=" + datadoc;
                // da and a receive the lowest and highest FC numerodoc of the day, compared as
                // unsigned numbers so that "10" ranks above "9". With no FC documents both come
                // back as empty strings.
                MySqlCommand cmd3 = new MySqlCommand(sql4, cnConnCentro);
                MySqlDataReader Dr3 = cmd3.ExecuteReader();
                Dr3.Read();

                da = Dr3["da"].ToString();
                a = Dr3["a"].ToString();
                Dr3.Close();







            }
            finally
            {
                if (cnConnCentro != null)
                    cnConnCentro.Close();
            }



        }

        /// <summary>
        /// Totals one day's CO documents by payment name and returns an ArrayList. Indexes 0 to 7
        /// are doubles: total, contanti, bancomat, assegni, credit cards, finanziamento, altro
        /// pagamento, crediti. After them comes one N2-formatted string per row of
        /// elenco_salvadanai, in table order. The qta_co_* fields are updated as a side effect.
        /// </summary>
        public ArrayList get_corrispettivi_del_giorno(DateTime giorno, string ip, string nomedb, string nome_centro, DataTable elenco_salvadanai)
        {

            string data_giorno = "";
            data_giorno = giorno.ToString("yyyyMMdd");



            DataTable dt_giorno = new DataTable();
            ArrayList arr_vendite = new ArrayList();

            MySqlConnection cnConnCentro = null;
            try
            {




                Connessione conn = new Connessione();
                cnConnCentro = conn.connect_shop(ip, nomedb);

                // Rows with idCentro '0' are excluded, and the yyyyMMdd date is concatenated
                // directly into the query.
                string sql_giorno = "SELECT annullato,reso,manuale,totlordo,pagamento,pagamento2,totalepag,totalepag2 FROM carscar where documento='CO' and idCentro<>'0' and datadoc=";
                sql_giorno += data_giorno + " order by datadoc";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql_giorno, cnConnCentro);
                dt_giorno.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_giorno);
                MyDA.Dispose();




                double totale_co = 0;
                double contanti = 0;
                double bancomat = 0;
                double assegni = 0;
                double totale_ccr = 0;
                double economato = 0;
                double addebiti = 0;
                double carta_di_credito = 0;



                // qta_co_giorno counts every row returned, cancelled ones included. The total and
                // the payment buckets use only non-cancelled rows.
                if (dt_giorno.Rows.Count > 0)
                {
                    qta_co_giorno = dt_giorno.Rows.Count;
                    for (int i = 0; i < dt_giorno.Rows.Count; i++)
                    {
                        string annullato = dt_giorno.Rows[i]["annullato"].ToString();
                        string reso = dt_giorno.Rows[i]["reso"].ToString();
                        string manuale = dt_giorno.Rows[i]["manuale"].ToString();
                        if (annullato.Equals("SI"))
                        {
                            qta_co_annullati_giorno++;
                        }
                        else
                        {
                            // One non-cancelled receipt can be counted as both manual and
                            // returned.
                            if (manuale.Equals("SI"))
                            {
                                qta_co_manuali_giorno++;
                            }
                            if (reso.Equals("SI"))
                            {
                                qta_co_resi_giorno++;
                            }
                            double totale = Convert.ToDouble(dt_giorno.Rows[i]["totlordo"]);
                            totale_co += totale;
                            string tipo_pagamento = dt_giorno.Rows[i]["pagamento"].ToString();
                            // Names are lowercased before matching, so "VISA" matches "visa".
                            // "assegn" and "american" are matched as substrings and the rest
                            // exactly. Example: pagamento VISA 30 plus pagamento2 Contanti 20 with
                            // totlordo 50 adds 50 to the total, 30 to carta_di_credito and 20 to
                            // contanti.
                            tipo_pagamento = tipo_pagamento.ToLower();
                            double totalepag = Convert.ToDouble(dt_giorno.Rows[i]["totalepag"]);
                            string tipo_pagamento2 = dt_giorno.Rows[i]["pagamento2"].ToString();
                            double totalepag2 = Convert.ToDouble(dt_giorno.Rows[i]["totalepag2"]);
                            tipo_pagamento2 = tipo_pagamento2.ToLower();

                            // A payment name matching none of these branches adds nothing to any
                            // bucket, so the buckets can sum to less than totale_co.
                            if (tipo_pagamento.Equals("contanti"))
                            {
                                contanti += totalepag;
                            }
                            else if (tipo_pagamento.Equals("bancomat"))
                            {
                                bancomat += totalepag;
                            }
                            else if (tipo_pagamento.Contains("assegn"))
                            {
                                assegni += totalepag;
                            }
                            else if (tipo_pagamento.Equals("crediti"))
                            {
                                economato += totalepag;
                            }
                            else if (tipo_pagamento.Equals("visa"))
                            {
                                carta_di_credito += totalepag;
                            }
                            else if (tipo_pagamento.Equals("diners"))
                            {
                                carta_di_credito += totalepag;
                            }
                            else if (tipo_pagamento.Equals("master"))
                            {
                                carta_di_credito += totalepag;
                            }
                            else if (tipo_pagamento.Contains("american"))
                            {
                                carta_di_credito += totalepag;
                            }
                            else if (tipo_pagamento.Equals("finanziamento"))
                            {
                                addebiti += totalepag;
                            }
                            else if (tipo_pagamento.Equals("altro pagamento"))
                            {
                                totale_ccr += totalepag;
                            }

                            //ADDIZIONAMENTO PAGAMENTO2
                            if (tipo_pagamento2.Equals("contanti"))
                            {
                                contanti += totalepag2;
                            }
                            else if (tipo_pagamento2.Equals("bancomat"))
                            {
                                bancomat += totalepag2;
                            }
                            else if (tipo_pagamento2.Equals("visa"))
                            {
                                carta_di_credito += totalepag2;
                            }
                            else if (tipo_pagamento2.Equals("diners"))
                            {
                                carta_di_credito += totalepag2;
                            }
                            else if (tipo_pagamento2.Equals("master"))
                            {
                                carta_di_credito += totalepag2;
                            }
                            else if (tipo_pagamento2.Contains("american"))
                            {
                                carta_di_credito += totalepag2;
                            }
                            else if (tipo_pagamento2.Equals("finanziamento"))
                            {
                                addebiti += totalepag2;
                            }
                            else if (tipo_pagamento2.Equals("altro pagamento"))
                            {
                                totale_ccr += totalepag2;
                            }
                            else if (tipo_pagamento2.Equals("crediti"))
                            {
                                economato += totalepag2;
                            }
                            else if (tipo_pagamento2.Contains("assegn"))
                            {
                                assegni += totalepag2;
                            }


                        }

                    }

                }
                arr_vendite.Add(totale_co);
                arr_vendite.Add(contanti);
                arr_vendite.Add(bancomat);
                arr_vendite.Add(assegni);
                arr_vendite.Add(carta_di_credito);
                arr_vendite.Add(addebiti);
                arr_vendite.Add(totale_ccr);
                arr_vendite.Add(economato);

                //PROMO SALVADANAI
                foreach (DataRow riga in elenco_salvadanai.Rows)
                {

                    string id_salvadanaio = riga["id"].ToString();

                    decimal tot_valore_giorno = get_totsalvadanaio_giorno(id_salvadanaio, data_giorno, cnConnCentro);


                    // N2 uses the current culture, so 1234.5 becomes "1,234.50" or "1.234,50"
                    // depending on the machine.
                    arr_vendite.Add(tot_valore_giorno.ToString("N2"));

                }


            }
            catch (Exception err)
            {

                throw err;
            }
            finally
            {
                cnConnCentro.Close();
            }
            return arr_vendite;
        }

        /// <summary>
        /// Sums the amount paid by "altro pagamento" on one day's CO documents whose upper-cased
        /// altro_pagamento equals the argument, so the caller must pass the value in upper case. It
        /// returns 0 when nothing matches and -1 on any error. Cancelled documents are not filtered
        /// out.
        /// </summary>
        public float get_tot_corrispettivo_altro_pagamento_giornata(DateTime giorno, string ip, string nomedb, string altro_pagamento)
        {
            float tot_altro_pagamento_giorno = 0;
            string data_giorno = "";
            data_giorno = giorno.ToString("yyyyMMdd");
            MySqlConnection cnConnCentro = null;

            MySqlDataReader Rs = null;
            try
            {

                Connessione conn = new Connessione();
                cnConnCentro = conn.connect_shop(ip, nomedb);

                // For each document the IF takes TotalePag when pagamento is 'altro pagamento' and
                // TotalePag2 otherwise. Example: pagamento contanti 10 with pagamento2 'altro
                // pagamento' 15 adds 15.
                string sql_giorno = "SELECT sum(IF(pagamento='altro pagamento',TotalePag,TotalePag2)) as tot FROM carscar where documento='CO' and idCentro<>'0' and datadoc=";
                sql_giorno += data_giorno + " and UPPER(altro_pagamento)=@altro_pagamento";


                MySqlCommand cmd = cnConnCentro.CreateCommand();
                cmd.CommandText = sql_giorno;
                cmd.Parameters.AddWithValue("@altro_pagamento", altro_pagamento);

                Rs = cmd.ExecuteReader();
                while (Rs.Read())
                {
                    tot_altro_pagamento_giorno = Convert.IsDBNull(Rs["tot"]) ? 0 : Convert.ToSingle(Rs["tot"]);
                }

            }
            catch (Exception err)
            {

                tot_altro_pagamento_giorno = -1;
            }
            finally
            {
                if (Rs != null)
                    Rs.Close();
                if (cnConnCentro != null)
                    cnConnCentro.Close();
            }
            return tot_altro_pagamento_giorno;
        }

        /// <summary>
        /// Returns one row per salvadanaio, with its name and total valore, over the day's
        /// non-cancelled CO documents. It runs on the caller's connection, which is left open on
        /// success and closed before rethrowing on error.
        /// </summary>
        public DataTable get_promo(string data, MySqlConnection cnConn)
        {

            DataTable promo = new DataTable();

            try
            {


                // The row-constructor IN matches salvadanai_vendite to carscar on both the order
                // id and the centre.
                string sql_giorno = "select id_salvadanaio,salvadanaio,sum(valore) as valore from salvadanai_vendite where (codiceordine,idcentro) in ( select id,idcentro from carscar where datadoc=@data and documento='CO' and annullato='NO') group by id_salvadanaio";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql_giorno, cnConn);
                MyDA.SelectCommand.Parameters.AddWithValue("@data", data);
                promo.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(promo);
                MyDA.Dispose();


            }
            catch (Exception err)
            {

                cnConn.Close();
                throw err;
            }
            finally
            {

            }
            return promo;
        }
        /// <summary>
        /// Returns two strings. The first is dk, the sum of (prezzo - sconto) * qta, and the second
        /// is avere, the sum of costo_ultimo * qta. Both cover the day's non-cancelled lines with a
        /// premio whose contributo_premio row has valore &gt;= 0 and dk='SI'. The caller's
        /// connection stays open unless an error occurs.
        /// </summary>
        public ArrayList get_situazione_dk_(string data, MySqlConnection cnConn)
        {
            DataTable dt_ret = new DataTable();
            ArrayList arr = new ArrayList();
            try
            {

                string sql = "select sum(prezzo_ok*qta) as dk,sum(costo_ultimo*qta) as avere from contributo_premio as c join (select d.qta,d.costo_ultimo,d.id_premio,d.id_sotto_premio,(d.prezzo-d.sconto) as prezzo_ok from carscar as c join  dettagli_carscar";
                sql += " as d on (c.id,c.idcentro)=(d.codiceordine,d.idcentro)  where datadoc=@data and id_premio<>0 and annullato=\"NO\") as scont on (c.id_premio,c.id)=(scont.id_premio,scont.id_sotto_premio) where valore>=0 and dk=\"SI\"";
                MySqlDataAdapter MyDA_san = new MySqlDataAdapter(sql, cnConn);
                MyDA_san.SelectCommand.Parameters.AddWithValue("@data", data);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA_san.Fill(dt_ret);
                MyDA_san.Dispose();
                if (dt_ret.Rows.Count > 0)
                {
                    string val_dk = Convert.ToString(dt_ret.Rows[0]["dk"]);
                    // An aggregate with no matching lines returns a NULL, which Convert.ToString
                    // turns into "", so it is reported as "0".
                    if (val_dk.Equals("") || val_dk.Equals(null)) { val_dk = "0"; }
                    arr.Add(val_dk);
                    string val_av = Convert.ToString(dt_ret.Rows[0]["avere"]);
                    if (val_av.Equals("") || val_av.Equals(null)) { val_av = "0"; }
                    arr.Add(val_av);

                }
                else
                {
                    arr.Add("0");
                    arr.Add("0");
                }



            }
            catch (Exception err)
            {

                cnConn.Close();
                throw err;
            }

            return arr;

        }

        /// <summary>
        /// Returns the date, the cassaeffettiva importo and the cost total totcu of the day's
        /// non-cancelled CO lines. With no sales the grouped query yields no row and three "0"
        /// strings are returned. With sales but no cassaeffettiva row, date and importo are DBNull.
        /// On error the connection is closed and an empty list is returned.
        /// </summary>
        public ArrayList get_cassa_totcu(string data, MySqlConnection cnConn)
        {
            DataTable dt_ret = new DataTable();
            ArrayList arr = new ArrayList();
            try
            {
                string sql = "";
                // Several cassaeffettiva rows for the same date would produce several result rows,
                // and only the first is used above.
                sql += "select importo,data,totcu from(select  sum(qta*costo_ultimo) as totcu,datadoc from dettagli_carscar as d ";
                sql += " join carscar as c on (c.id,c.idcentro)=(d.codiceordine,d.idcentro) where documento=\"CO\"  and annullato=\"NO\"";
                sql += " and datadoc=@data group by datadoc) as prima  left join cassaeffettiva as ca on ca.data=prima.datadoc ";


                MySqlDataAdapter MyDA_cu = new MySqlDataAdapter(sql, cnConn);
                MyDA_cu.SelectCommand.Parameters.AddWithValue("@data", data);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA_cu.Fill(dt_ret);
                MyDA_cu.Dispose();
                if (dt_ret.Rows.Count > 0)
                {
                    arr.Add(dt_ret.Rows[0]["data"]);
                    arr.Add(dt_ret.Rows[0]["importo"]);
                    arr.Add(dt_ret.Rows[0]["totcu"]);
                }
                else
                {

                    arr.Add("0");
                    arr.Add("0");
                    arr.Add("0");
                }






            }
            catch (Exception err)
            {

                cnConn.Close();

            }

            return arr;

        }

        /// <summary>
        /// Returns, as a string, the positive total of negative contributo_premio values attached
        /// to the day's non-cancelled CO lines. Example: two lines linked to a valore of -5 give
        /// "10". It gives "0" when nothing matches or on error, and the connection is closed only
        /// on error.
        /// </summary>
        public string get_situazione_premi(string data, MySqlConnection cnConn)
        {
            DataTable dt_ret = new DataTable();
            string imp_premio = "0";
            try
            {
                //premi con sconto
                string sql = "select sum(valore*(-1)) as tot from (select dc.id_sotto_premio from dettagli_carscar as dc join carscar as ca on codiceordine=id";
                // Lines are matched to contributo_premio on id_sotto_premio alone, and to carscar
                // on codiceordine = id without comparing centre.
                sql += "  where datadoc=@data and documento=\"CO\" and annullato=\"NO\")as pippo join contributo_premio as cp on pippo.id_sotto_premio=cp.id where valore<0";
                MySqlDataAdapter MyDA_cu = new MySqlDataAdapter(sql, cnConn);
                MyDA_cu.SelectCommand.Parameters.AddWithValue("@data", data);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA_cu.Fill(dt_ret);
                MyDA_cu.Dispose();
                if (dt_ret.Rows.Count > 0)
                {
                    imp_premio = Convert.ToString(dt_ret.Rows[0]["tot"]);
                    if (imp_premio.Equals(""))
                        imp_premio = "0";
                }

            }
            catch (Exception err)
            {

                cnConn.Close();

            }

            return imp_premio;

        }
        /// <summary>
        /// Returns code, description, quantity, unit and price for every line of one document in
        /// one store. The left join keeps lines whose code is missing from articolo, with null
        /// description and unit.
        /// </summary>
        public DataTable get_dettagli_vendita(string id, string id_centro)
        {
            DataTable dt_ret = new DataTable();
            try
            {
                daticentri Obj_centro = new daticentri(elenco_negozi);
                Obj_centro.caricaMagazzinoPercodice(id_centro);

                MySqlConnection cnConnDestinatario = new Connessione().connect_shop(Obj_centro.ip, Obj_centro.nomedb);

                string sql = "select d.codice,a.descrizione,d.qta,a.um,d.prezzo from dettagli_carscar as d left join articolo as a on d.codice=a.codice where d.codiceordine=@id and d.idcentro=@id_centro";
                MySqlDataAdapter dsAdapter = new MySqlDataAdapter(sql, cnConnDestinatario);
                dsAdapter.SelectCommand.Parameters.AddWithValue("@id", id);
                dsAdapter.SelectCommand.Parameters.AddWithValue("@id_centro", id_centro);
                dsAdapter.Fill(dt_ret);
                cnConnDestinatario.Close();
            }
            catch (Exception err)
            {
                throw err;
            }
            return dt_ret;

        }

        public DataTable get_dati_vendite(string data, MySqlConnection cnConnCentro)
        {


            DataTable dt_ret = new DataTable();
            ArrayList arr_vendite = new ArrayList();


            MySqlConnection conn = cnConnCentro;

            try
            {
                // Gives one row per article code: quantity and totals summed over the day's
                // non-cancelled CO lines with qta > 0, rounded to two decimals, plus artservizio
                // and jit. Discount is subtracted once per line, so qta 2, prezzo 10, sconto 3
                // gives 17. Codes not in articolo drop out through the inner join.
                string sql = "SELECT DISTINCT a.codice,a.descrizione,d.qta,round(d.totale,2) as totale,round(d.totcu,2) as totcu, a.artservizio as serv,a.jit as jit from articolo as a join ";
                sql += " (select codice,sum(qta) as qta , sum((qta*prezzo)-(d.sconto)) as totale, sum(qta*costo_ultimo) as totcu from ";
                sql += "dettagli_carscar as d join carscar as c on (c.id,c.idcentro)=(d.codiceordine,d.idcentro) where documento='CO' and annullato='NO' and qta>0 and datadoc=@data group by codice) as d ";
                sql += " on a.codice=d.codice";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, conn);
                MyDA.SelectCommand.Parameters.AddWithValue("@data", data);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();

            }
            catch (Exception er)
            {
                cnConnCentro.Close();
                throw er;

            }
            finally
            {
            }


            return dt_ret;
        }
        /// <summary>
        /// Returns every CO line with qta &gt; 0 for the day, cancelled documents included
        /// (annullato is a column), along with the article description. Each payment is shown as
        /// "name amount" text, for example "contanti 20.00".
        /// </summary>
        public DataTable get_dettaglio_vendite(string data, MySqlConnection cnConnCentro)
        {


            DataTable dt_ret = new DataTable();
            ArrayList arr_vendite = new ArrayList();


            MySqlConnection conn = cnConnCentro;

            try
            {
                string sql = "SELECT a.descrizione,d.* from articolo as a join ";
                sql += " ( select ";
                sql += " cast(concat(c.Pagamento,' ',c.TotalePag) as char) as pagamento1,";
                sql += "cast(concat(c.Pagamento2,' ',c.TotalePag2) as char) as pagamento2,";
                sql += "dc.note,dc.codice,c.operatore,c.datadoc,c.ora,c.numerodoc,c.manuale,c.reso,c.annullato,dc.CodiceOrdine,dc.idCentro,dc.id_riga,dc.prezzo,dc.qta,dc.sconto,dc.totale,";
                sql += "dc.sim as sim,dc.imei as imei,dc.ntelefono as numtel,dc.fatturaDS as pda, ";
                sql += " dc.id_premio,dc.id_sotto_premio,dc.clientepda from ";
                sql += " dettagli_carscar as dc join carscar as c on (c.id,c.idcentro)=(dc.codiceordine,dc.idcentro)";
                sql += " where documento='CO' and qta>0 and datadoc=@data) as d  on a.codice=d.codice";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, conn);
                MyDA.SelectCommand.Parameters.AddWithValue("@data", data);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();

            }
            catch (Exception er)
            {
                cnConnCentro.Close();
                throw er;

            }
            finally
            {
            }


            return dt_ret;
        }
        /// <summary>
        /// Reads the master tmp_table rows of one operatore, grouped by v1 and returned as codice.
        /// The d1, d2 and d3 columns are summed into qta, totpre and totcu.
        /// </summary>
        public DataTable get_vendite_da_TmpTable(string operatore)
        {


            DataTable dt_ret = new DataTable();
            ArrayList arr_vendite = new ArrayList();


            try
            {
                MySqlConnection cnConn = null;

                cnConn = new Connessione().connect_master(ip_server);
                string sql = "SELECT v1 as codice, v2 as descrizione,v3 as jit,v4 as artserv, sum(d1) as qta, sum(d2) as totpre, sum(d3) as totcu from tmp_table where operatore=@operatore group by codice";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                MyDA.SelectCommand.Parameters.AddWithValue("@operatore", operatore);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();
                cnConn.Close();
            }
            catch (Exception er)
            {

                throw er;

            }





            return dt_ret;
        }
        /// <summary>
        /// Distinct id and name pairs of all groups, taken from gruppi_pdv on the master.
        /// </summary>
        public DataTable dammi_gruppi()
        {
            DataTable dt_ret = new DataTable();
            MySqlConnection cnConn = new Connessione().connect_master(ip_server);
            string sql = "select distinct id_gruppo,gruppo from gruppi_pdv";
            MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
            MyDA.Fill(dt_ret);
            cnConn.Close();
            return dt_ret;
        }
        public DataTable get_pdv_gruppo(string id_gruppo, bool as_distinct_gruppi)
        {
            DataTable dt_ret = new DataTable();
            ArrayList arr_vendite = new ArrayList();


            try
            {
                MySqlConnection cnConn = null;

                cnConn = new Connessione().connect_master(ip_server);
                // Only member rows whose store has attivo='SI' in daticentri are returned. "-1"
                // means every group.
                string sql = "SELECT gp.* from gruppi_pdv as gp join daticentri as d on gp.id_centro=d.numcodice where attivo='SI' ";
                if (!id_gruppo.Equals("-1"))
                    sql += " and id_gruppo=@id_gruppo";
                // Grouping by id_gruppo keeps one row per group. Its other columns come from
                // whichever member row MySQL picks.
                if (as_distinct_gruppi)
                    sql += " group by id_gruppo";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                MyDA.SelectCommand.Parameters.AddWithValue("@id_gruppo", id_gruppo);




                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();
                cnConn.Close();

            }
            catch (Exception er)
            {

                throw er;

            }






            return dt_ret;
        }

        /// <summary>
        /// Returns three strings for one article code on one day: quantity, price total net of line
        /// discount, and cost total. It closes the caller's connection in both outcomes.
        /// </summary>
        private ArrayList getVenduti(string cod, string data, MySqlConnection conn)
        {
            DataTable dt_ret = new DataTable();
            ArrayList arr_vendite = new ArrayList();
            try
            {

                string sql = "select sum(qta)as qta, sum((qta*prezzo)-(d.sconto)) as totpre, sum(qta*costo_ultimo) as totcu  from dettagli_carscar as d join carscar as c on (c.id,c.idcentro)=(d.codiceordine,d.idcentro) where datadoc=@data and documento=\"CO\" and d.idCentro<>'0' and annullato=\"NO\" and qta>0 and codice=@cod";
                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, conn);
                MyDA.SelectCommand.Parameters.AddWithValue("@data", data);
                MyDA.SelectCommand.Parameters.AddWithValue("@cod", cod);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();
                if (dt_ret.Rows.Count > 0)
                {
                    string qta = Convert.ToString(dt_ret.Rows[0]["qta"]);
                    if (qta.Equals("") || qta.Equals(null)) { qta = "0"; }
                    arr_vendite.Add(qta);
                    string pre = Convert.ToString(dt_ret.Rows[0]["totpre"]);
                    if (pre.Equals("") || pre.Equals(null)) { pre = "0"; }
                    arr_vendite.Add(pre);
                    string cu = Convert.ToString(dt_ret.Rows[0]["totcu"]);
                    if (cu.Equals("") || cu.Equals(null)) { cu = "0"; }
                    arr_vendite.Add(cu);
                }
                else
                {
                    arr_vendite.Add("0");
                    arr_vendite.Add("0");
                    arr_vendite.Add("0");
                }

                conn.Close();
            }
            catch (Exception er)
            {
                conn.Close();
                throw er;
            }
            return arr_vendite;
        }
        /// <summary>
        /// Returns non-cancelled RC documents joined with their rc rows. An empty data returns them
        /// for all dates. The caller's connection stays open on success.
        /// </summary>
        public DataTable getResi(string data, MySqlConnection connCentro)
        {
            DataTable dt_ret = new DataTable();

            MySqlConnection conn = connCentro;

            try
            {
                string sql = "select * from rc as r join carscar as c on r.idcarscar=c.id where c.documento=\"RC\" and c.annullato=\"NO\" ";
                if (!data.Equals(""))
                {
                    sql += " and datadoc=@data ";
                }

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, conn);
                MyDA.SelectCommand.Parameters.AddWithValue("@data", data);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();


            }
            catch (Exception er)
            {
                conn.Close();
                throw er;

            }


            return dt_ret;
        }

        /// <summary>
        /// Returns the day's cancelled CO documents. Unlike getResi, it closes the caller's
        /// connection even on success, so later calls on that connection will find it closed.
        /// </summary>
        public DataTable getAnnullati(string data, MySqlConnection connCentro)
        {



            DataTable dt_ret = new DataTable();
            ArrayList arr_vendite = new ArrayList();


            MySqlConnection conn = connCentro;


            try
            {
                string sql = "SELECT * from carscar where datadoc=@data and documento=\"CO\" and annullato=\"SI\"";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, conn);
                MyDA.SelectCommand.Parameters.AddWithValue("@data", data);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();
                conn.Close();

            }
            catch (Exception er)
            {
                conn.Close();
                throw er;

            }

            return dt_ret;
        }

        /// <summary>
        /// One string per cassaeffettiva row of the date, holding its nota, with null notes as "".
        /// It opens and closes its own store connection.
        /// </summary>
        public ArrayList getNote(string data, string ip, string nomedb)
        {



            DataTable dt_ret = new DataTable();
            ArrayList arr_vendite = new ArrayList();


            MySqlConnection conn = null;
            //apro connessione negozio

            try
            {
                conn = new Connessione().connect_shop(ip, nomedb);
                string sql = "SELECT nota from cassaeffettiva where data=@data";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, conn);
                MyDA.SelectCommand.Parameters.AddWithValue("@data", data);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();
                for (int i = 0; i < dt_ret.Rows.Count; i++)
                {
                    string val_nota = Convert.ToString(dt_ret.Rows[i]["nota"]);
                    arr_vendite.Add(val_nota);
                }
                conn.Close();
            }
            catch (Exception er)
            {
                conn.Close();
                throw er;
            }

            return arr_vendite;
        }

        /// <summary>
        /// Returns a flat list with four entries per line of the document (codice, description,
        /// qta, prezzo), so two lines give eight items read in steps of four. Lines are selected by
        /// codiceordine only.
        /// </summary>
        public ArrayList getDettResi(string id_carscar, string ip, string nomedb)
        {



            DataTable dt_ret = new DataTable();
            ArrayList arr_vendite = new ArrayList();


            MySqlConnection conn = null;
            //apro connessione negozio

            try
            {
                conn = new Connessione().connect_shop(ip, nomedb);
                string sql = "SELECT codice,qta,prezzo from dettagli_carscar where codiceordine=@id_carscar";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, conn);
                MyDA.SelectCommand.Parameters.AddWithValue("@id_carscar", id_carscar);
                dt_ret.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_ret);
                MyDA.Dispose();
                for (int i = 0; i < dt_ret.Rows.Count; i++)
                {
                    string val_cod = Convert.ToString(dt_ret.Rows[i]["codice"]);
                    arr_vendite.Add(val_cod);
                    // A new articolo lookup runs for every line to obtain its description.
                    articolo art = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                    art.getArticolo(val_cod);
                    string descr = art.descrizione;
                    arr_vendite.Add(descr);
                    string qta = Convert.ToString(dt_ret.Rows[i]["qta"]);
                    if (qta.Equals("") || qta.Equals(null)) { qta = "0"; }
                    arr_vendite.Add(qta);
                    string pre = Convert.ToString(dt_ret.Rows[i]["prezzo"]);
                    if (pre.Equals("") || pre.Equals(null)) { pre = "0"; }
                    arr_vendite.Add(pre);
                }
                conn.Close();
            }
            catch (Exception er)
            {
                conn.Close();
                throw er;
            }

            return arr_vendite;
        }
        /// <summary>
        /// For each store in elenco_negozi, reads the newest cassaeffettiva row by id and adds
        /// name, date and its chiusure_vecchie_rt count. The ref flag is only ever set to true
        /// here, so the caller must initialise it. A store without cassaeffettiva rows adds no row,
        /// and an error in any store stops the loop and propagates.
        /// </summary>
        public DataTable get_chiusurevecchie_rt(ref bool chiusurevecchie_presenti)
        {

            DataTable dt_elenco = new DataTable();
            dt_elenco.Columns.Add("nomecentro");
            dt_elenco.Columns.Add("data");
            dt_elenco.Columns.Add("dainviare");



            foreach (DataRow riga in elenco_negozi.Rows)
            {
                daticentri Obj_centro = new daticentri(elenco_negozi_tutti);
                Obj_centro.caricaMagazzinoPercodice(riga["numcodice"].ToString());

                MySqlConnection cnConn = new Connessione().connect_shop(Obj_centro.ip, Obj_centro.nomedb);
                // The store name is sent as a parameter and echoed back as a column, so each
                // result row carries it.
                string sql = "select @nomecentro as nomecentro,data,chiusure_vecchie_rt from cassaeffettiva order by id desc limit 1";
                MySqlCommand cmd = cnConn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@nomecentro", riga["nomecentro"].ToString());
                MySqlDataReader rdr = cmd.ExecuteReader();


                while (rdr.Read())
                {

                    DataRow Dr_riga = dt_elenco.NewRow();
                    Dr_riga["nomecentro"] = rdr["nomecentro"].ToString();
                    Dr_riga["data"] = rdr["data"].ToString();
                    Dr_riga["dainviare"] = Convert.IsDBNull(rdr["chiusure_vecchie_rt"]) ? 0 : Convert.ToInt32(rdr["chiusure_vecchie_rt"]);
                    int chiusurevecchie_da_inviare= Convert.IsDBNull(rdr["chiusure_vecchie_rt"]) ? 0 : Convert.ToInt32(rdr["chiusure_vecchie_rt"]);
                    if (chiusurevecchie_da_inviare > 0)
                        chiusurevecchie_presenti = true;
                    dt_elenco.Rows.Add(Dr_riga);

                }
                rdr.Read();

                cnConn.Close();
            }

            return dt_elenco;
        }


        /// <summary>
        /// Returns cassaeffettiva rows together with their prelievi rows (inner join, so rows
        /// without a prelievo are omitted) and the linked versamenti_chiusura note, date, amount
        /// and operator, when one exists. The store is resolved by name.
        /// </summary>
        public DataTable getCassaEffettiva(string dal, string al, string centro, int id)
        {
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            try
            {

                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip, nomedb);
                string sql = " select c.*,v.note as note_versamento, v.data as data_versamento,v.importo as importo_versamento,v.operatore as operatore_versamento from (select c.*,p.id as id_prelievo,p.idversamento from cassaeffettiva as c join prelievi as p on c.id=p.idcassaeffettiva where ";
                // A positive id selects that single cassaeffettiva row and ignores dal and al.
                // Otherwise an inclusive range on c.data is used, compared with the strings
                // exactly as given.
                if (id > 0)
                    sql += " c.id=" + id.ToString();
                else
                    sql += " c.data>=@dal and c.data<=@al";
                sql += ") as c left join versamenti_chiusura as v on c.idversamento=v.id";
                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                MyDA.SelectCommand.Parameters.AddWithValue("@dal", dal);
                MyDA.SelectCommand.Parameters.AddWithValue("@al", al);
                dt_elenco.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_elenco);
                MyDA.Dispose();
                cnConn.Close();
            }
            catch (Exception er)
            {

                cnConn.Close();
                throw er;
            }
            finally
            {

            }

            return dt_elenco;
        }

        public DataTable get_CassaEffettiva_successiva(string centro, int id)
        {
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            try
            {

                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip, nomedb);
                // Picks the cassaeffettiva row with the smallest id above the given one, and
                // returns an empty table when none follows.
                string sql = "select* from cassaeffettiva where id in (select min(id) as id from cassaeffettiva where id > " + id.ToString() + ")";


                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                dt_elenco.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_elenco);
                MyDA.Dispose();
                cnConn.Close();
            }
            catch (Exception er)
            {

                cnConn.Close();
                throw er;
            }
            finally
            {

            }

            return dt_elenco;
        }

        public DataTable get_primaCassaEffettiva_utile_(string centro, string data_prel)
        {
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            try
            {

                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);
                string data = "";
                // data_prel is parsed with the current culture and rewritten as yyyyMMdd. It is
                // then compared unquoted against data to find the lowest-id row on or after that
                // day.
                data = Convert.ToDateTime(data_prel).ToString("yyyyMMdd");

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip, nomedb);

                string sql = "select * from cassaeffettiva where id in (select min(id) as id from cassaeffettiva where data >= " + data + ")";


                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                dt_elenco.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_elenco);
                MyDA.Dispose();
                cnConn.Close();
            }
            catch (Exception er)
            {

                cnConn.Close();
                throw er;
            }
            finally
            {

            }

            return dt_elenco;
        }

        /// <summary>
        /// Sums cash paid on the day's non-cancelled CO documents, taking totalepag where
        /// pagamento='contanti' plus totalepag2 where pagamento2='contanti'. For example, 100 and
        /// 20 give 120. A non-empty misuratore limits both sums, and any error returns the partial
        /// or zero total.
        /// </summary>
        public double getTotContantiCassa(string data, string centro, string misuratore)
        {
            double tot = 0;
            double tot1 = 0;
            MySqlConnection cnConn = null;
            try
            {
                data = Convert.ToDateTime(data).ToString("yyyyMMdd");
                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip, nomedb);

                // The date is concatenated as yyyyMMdd into the quoted datadoc comparison.
                string sql = "select sum(totalepag) as tot from carscar where annullato='NO' and documento='CO' and pagamento='contanti' and datadoc='" + data + "'";
                if (misuratore != "")
                {
                    sql += " and misuratore=@misuratore";
                }
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                cmd.Parameters.AddWithValue("@misuratore", misuratore);
                MySqlDataReader Dr = cmd.ExecuteReader();
                Dr.Read();
                tot = Convert.IsDBNull(Dr["tot"]) ? 0 : Convert.ToDouble(Dr["tot"]);
                Dr.Close();

                string sql1 = "select sum(totalepag2) as tot from carscar where annullato='NO' and documento='CO' and pagamento2='contanti' and datadoc='" + data + "'";
                if (misuratore != "")
                {
                    sql1 += " and misuratore=@misuratore";
                }
                MySqlCommand cmd1 = new MySqlCommand(sql1, cnConn);
                cmd1.Parameters.AddWithValue("@misuratore", misuratore);
                MySqlDataReader Dr1 = cmd1.ExecuteReader();
                Dr1.Read();
                tot1 = Convert.IsDBNull(Dr1["tot"]) ? 0 : Convert.ToDouble(Dr1["tot"]);
                Dr.Close();
                tot += tot1;

            }
            catch (Exception er)
            {

            }
            finally
            {
                if (cnConn != null)
                    cnConn.Close();
            }
            return tot;
        }
        /// <summary>
        /// Sums prelievi.importo for one calendar day, matched on DATE(data) so the time is
        /// ignored. The flag keeps only rows with idCassaEffettiva=0. It returns 0 on no rows or on
        /// any error.
        /// </summary>
        public double getTotPrelieviCassa(string data, string centro, bool escludi_prelievo_chiusura, string misuratore, int daCassetto)
        {

            double tot = 0;


            MySqlConnection cnConn = null;
            try
            {

                data = Convert.ToDateTime(data).ToString("yyyy-MM-dd");
                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip, nomedb);

                string sql = "select sum(importo) as totPrelievi from prelievi where DATE(data)='" + data + "'";
                if (escludi_prelievo_chiusura)
                    sql += " and idCassaEffettiva=0";


                // daCassetto 1 keeps only drawer rows and ignores misuratore. 0 keeps only
                // non-drawer rows, optionally filtered by misuratore. Any other value applies
                // neither filter.
                if (daCassetto == 1)
                {
                    sql += " and daCassetto='1'";
                }
                else if (daCassetto == 0)
                {
                    sql += " and daCassetto='0'";
                    if (misuratore != "")
                    {
                        sql += " and misuratore=@misuratore";
                    }
                }


                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                cmd.Parameters.AddWithValue("@misuratore", misuratore);
                MySqlDataReader Dr = cmd.ExecuteReader();
                Dr.Read();

                tot = Convert.IsDBNull(Dr["totPrelievi"]) ? 0 : Convert.ToDouble(Dr["totPrelievi"]);


                Dr.Close();


            }
            catch (Exception er)
            {

            }
            finally
            {
                if (cnConn != null)
                    cnConn.Close();
            }


            return tot;
        }
        /// <summary>
        /// Adds the residuo of the newest daCassetto='1' prelievo, by data, to the closure prelievi
        /// recorded after it and not yet tied to a versamento. Example: residuo 200 plus later 150
        /// gives 350. With no drawer prelievo, or on any error, the result is 0.
        /// </summary>
        public double getResiduo_DepositoIncassi(string centro)
        {

            double tot = 0;
            string dataOraUltimoprelevoDeposito = "";
            MySqlConnection cnConn = null;
            try
            {
                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip, nomedb);

                string sql = "select residuo,data from prelievi where daCassetto='1' order by data desc LIMIT 1";

                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                MySqlDataReader Dr = cmd.ExecuteReader();
                // HasRows reflects the result set itself, so it is still valid after this Read.
                Dr.Read();
                if (Dr.HasRows)
                {
                    double residuoUltimoPrelievoDeposito = 0;
                        residuoUltimoPrelievoDeposito= Convert.IsDBNull(Dr["residuo"]) ? 0 : Convert.ToDouble(Dr["residuo"]);
                    string datastring_ultimo_prelievoDeposiyo= Dr["data"].ToString();
                    // The timestamp is rewritten as yyyyMMddHHmmss and sent to the next query for
                    // the strict data comparison.
                    dataOraUltimoprelevoDeposito = Convert.ToDateTime(datastring_ultimo_prelievoDeposiyo).ToString("yyyyMMddHHmmss");

                    double totale_altri_importi_da_accreditare = 0;
                    // This opens a second connection to the same store while this one is still
                    // open.
                    totale_altri_importi_da_accreditare= getResiduo_dopoUltimoPrelievoDeposito( centro, dataOraUltimoprelevoDeposito);

                    tot = residuoUltimoPrelievoDeposito + totale_altri_importi_da_accreditare;
                }

                Dr.Close();
            }
            catch (Exception er)
            {
            }
            finally
            {
                if (cnConn != null)
                    cnConn.Close();
            }


            return tot;
        }
        public double getResiduo_dopoUltimoPrelievoDeposito( string centro,string dataoraUltimoPrelievoCassetto)
        {

            double tot = 0;
            MySqlConnection cnConn = null;
            try
            {
                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip, nomedb);
                // Only rows after the timestamp are counted, and only those with
                // idcassaeffettiva>0, idversamento=0 and daCassetto='0'.
                string sql = "Select SUM(importo) As residuo_da_chiusure from prelievi where `data`>@dataora and idcassaeffettiva>0 and idversamento=0 and daCassetto='0'";
                    MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                cmd.Parameters.AddWithValue("@dataora", dataoraUltimoPrelievoCassetto);
                MySqlDataReader Dr = cmd.ExecuteReader();
                Dr.Read();
                if (Dr.HasRows)
                {
                    tot = Convert.IsDBNull(Dr["residuo_da_chiusure"]) ? 0 : Convert.ToDouble(Dr["residuo_da_chiusure"]);
                }
                Dr.Close();
            }
            catch (Exception er)
            {
            }
            finally
            {
                if (cnConn != null)
                    cnConn.Close();
            }


            return tot;
        }

        /// <summary>
        /// The store lookup and the connection happen before the try, so failures there reach the
        /// caller directly. Results are ordered by data ascending, and UNION removes duplicate
        /// rows.
        /// </summary>
        public DataTable getElencoPrelieviDeposito(string centro,bool tutti, bool visualizza_prelievispese)
        {
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            ArrayList arr_prelievi = new ArrayList();
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
            DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

            string ip = dt_dati.Rows[0]["iplocal"].ToString();
            string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
            Connessione conn = new Connessione();
            cnConn = conn.connect_shop(ip, nomedb);

                try
                {


                string sql = "";
                if (tutti)
                {
                    // With tutti set, the result holds every drawer prelievo plus every non-drawer
                    // closure prelievo without a versamento.
                    sql = "select * from((select * from prelievi where daCassetto = '1') UNION";
                    sql += " (Select * from prelievi where idcassaeffettiva > 0 and idversamento = 0 and daCassetto = '0'))as a ORDER BY data asc;";

                }
                else
                {
                    // Otherwise the result holds the newest drawer prelievo by id, plus non-drawer
                    // prelievi without a versamento from that row's data onward. If no drawer
                    // prelievo exists, the subquery is NULL and the second part is empty.
                    sql = "select * from((select * from prelievi where daCassetto = '1' order by id desc LIMIT 1) UNION";
                    sql += " (Select * from prelievi where `data`>= (select data from prelievi where daCassetto='1' order by id desc LIMIT 1) ";

                    // When prelievi spese are not shown, only rows tied to a closure
                    // (idcassaeffettiva > 0) are kept. When they are shown, rows with 0 are
                    // included too.
                    if (!visualizza_prelievispese)
                        sql += " and idcassaeffettiva > 0 ";

                    sql += " and idversamento = 0 and daCassetto = '0'))as a ORDER BY data asc;";
                }


                        MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                        dt_elenco.Locale = System.Globalization.CultureInfo.InvariantCulture;
                        MyDA.Fill(dt_elenco);
                        MyDA.Dispose();
                cnConn.Close();

                    }
                    catch (Exception er)
                    {

                cnConn.Close();
                throw er;

            }
            finally
            {

            }




            return dt_elenco;
        }

        public DataTable getElencoPrelieviCassa(string dal, string al, string centro, bool escludi_prelievi_chiusura, int daCassetto)
        {
            // Dates containing "/" are parsed with the current culture and rewritten as
            // yyyy-MM-dd. Other strings are passed to MySQL unchanged.
            if (dal.Contains("/"))
                dal = Convert.ToDateTime(dal).ToString("yyyy-MM-dd");
            if (al.Contains("/"))
                al = Convert.ToDateTime(al).ToString("yyyy-MM-dd");
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            ArrayList arr_prelievi = new ArrayList();
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
            DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

            string ip = dt_dati.Rows[0]["iplocal"].ToString();
            string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
            Connessione conn = new Connessione();
            cnConn = conn.connect_shop(ip, nomedb);

            try
            {


                string sql = "Select * from prelievi where DATE(data) BETWEEN @dal AND @al";
                if (escludi_prelievi_chiusura)
                    sql += " and idCassaEffettiva=0";

                // -1 means no daCassetto filter. Any other value is compared as text.
                if (daCassetto == -1)
                {
                }
                else    
                    sql += " and daCassetto='" + daCassetto.ToString() + "'";
                sql += " order by id desc";
                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                MyDA.SelectCommand.Parameters.AddWithValue("@dal", dal);
                MyDA.SelectCommand.Parameters.AddWithValue("@al", al);
                dt_elenco.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_elenco);
                MyDA.Dispose();
                cnConn.Close();

            }
            catch (Exception er)
            {

                cnConn.Close();
                throw er;

            }
            finally
            {

            }




            return dt_elenco;
        }
        public DataTable getMovimentiDepositoIncassi(string dal, string al, string centro, bool escludi_prelievi_chiusura, int daCassetto)
        {
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            ArrayList arr_prelievi = new ArrayList();
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
            DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

            string ip = dt_dati.Rows[0]["iplocal"].ToString();
            string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
            Connessione conn = new Connessione();
            cnConn = conn.connect_shop(ip, nomedb);

            try
            {


                // Same query as getElencoPrelieviCassa, but dal and al are not converted, so they
                // must already be in a form MySQL accepts for DATE comparison.
                string sql = "Select * from prelievi where DATE(data) BETWEEN @dal AND @al";
                if (escludi_prelievi_chiusura)
                    sql += " and idCassaEffettiva=0";
                if (daCassetto == -1)
                {
                }
                else
                    sql += " and daCassetto='" + daCassetto.ToString() + "'";
                sql += " order by id desc";
                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                MyDA.SelectCommand.Parameters.AddWithValue("@dal", dal);
                MyDA.SelectCommand.Parameters.AddWithValue("@al", al);
                dt_elenco.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_elenco);
                MyDA.Dispose();
                cnConn.Close();

            }
            catch (Exception er)
            {

                cnConn.Close();
                throw er;

            }
            finally
            {

            }




            return dt_elenco;
        }
        public DataTable getElencoVersamentiCassa(string dal, string al, string centro)
        {
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            ArrayList arr_prelievi = new ArrayList();
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
            DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

            string ip = dt_dati.Rows[0]["iplocal"].ToString();
            string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
            Connessione conn = new Connessione();
            cnConn = conn.connect_shop(ip, nomedb);

            try
            {

                // Returns every versamenti row whose day falls inclusively between dal and al,
                // newest id first.
                string sql = "Select * from versamenti where DATE(data) BETWEEN @dal AND @al";
                sql += " order by id desc";
                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                MyDA.SelectCommand.Parameters.AddWithValue("@dal", dal);
                MyDA.SelectCommand.Parameters.AddWithValue("@al", al);
                dt_elenco.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_elenco);
                MyDA.Dispose();
                cnConn.Close();

            }
            catch (Exception er)
            {

                cnConn.Close();
                throw er;

            }
            finally
            {

            }




            return dt_elenco;
        }
        /// <summary>
        /// Sums versamenti.importo for one day, optionally limited to one misuratore. The date is
        /// parsed with the current culture, and 0 is returned on no rows or any error.
        /// </summary>
        public double getTotVersamentiCassa(string data, string centro, string misuratore)
        {
            double tot = 0;
            MySqlConnection cnConn = null;
            try
            {

                data = Convert.ToDateTime(data).ToString("yyyy-MM-dd");
                DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

                string ip = dt_dati.Rows[0]["iplocal"].ToString();
                string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
                Connessione conn = new Connessione();
                cnConn = conn.connect_shop(ip, nomedb);

                string sql = "select sum(importo) as totVersamenti from versamenti where DATE(data)='" + data + "'";
                if (misuratore != "")
                {
                    sql += " and misuratore=@misuratore";
                }
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                cmd.Parameters.AddWithValue("@misuratore", misuratore);
                MySqlDataReader Dr = cmd.ExecuteReader();
                Dr.Read();

                tot = Convert.IsDBNull(Dr["totVersamenti"]) ? 0 : Convert.ToDouble(Dr["totVersamenti"]);


                Dr.Close();


            }
            catch (Exception er)
            {

            }
            finally
            {
                if (cnConn != null)
                    cnConn.Close();
            }


            return tot;
        }

        public DataTable getLoginOperatori(string dal, string al, string centro)
        {
            MySqlConnection cnConn = null;

            DataTable dt_elenco = new DataTable();
            ArrayList arr_prelievi = new ArrayList();
            // The store is resolved through elenco_negozi_tutti rather than elenco_negozi.
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi_tutti);
            DataTable dt_dati = obj_db.dammi_dati_centroByNome(centro);

            string ip = dt_dati.Rows[0]["iplocal"].ToString();
            string nomedb = dt_dati.Rows[0]["nomedb"].ToString();
            Connessione conn = new Connessione();
            cnConn = conn.connect_shop(ip, nomedb);

            
                try
            {
                // Returns reg_presenze rows whose day lies inclusively in the range, newest id
                // first.
                string sql = "Select * from reg_presenze where DATE(data) BETWEEN @dal AND @al order by id desc";
                
                MySqlDataAdapter MyDA = new MySqlDataAdapter(sql, cnConn);
                MyDA.SelectCommand.Parameters.AddWithValue("@dal", dal);
                MyDA.SelectCommand.Parameters.AddWithValue("@al", al);
                dt_elenco.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(dt_elenco);
                MyDA.Dispose();
                cnConn.Close();

                    }
                    catch (Exception er)
                    {

                cnConn.Close();
                throw er;

            }
            finally
            {

            }

            return dt_elenco;
        }

    }


}
