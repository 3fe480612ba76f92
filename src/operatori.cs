/*
 * Manages operator records, CRM login sessions and the companies and stores each operator may use,
 * all held in a MySQL master database. Each method opens its own connection with
 * Connessione().connect_master(ip_server) and closes it before returning. The public fields are
 * shared state: the search methods read nome, cognome, mansione, inServizio and user as filters,
 * while the login and lookup methods overwrite them from the matched row. Writes built as plain
 * SQL text are also passed to DB_Utility.scriviSqlInLocale together with elenco_negozi_tutti.
 * carica_tabella_daticentri_abilitati rebuilds elenco_negozi, which esiste_movimentaz_operatore
 * and inserisci_storevisibili_daoperatore then walk row by row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;

namespace AlraLix
{
    /// <summary>
    /// An instance made with the parameterless constructor keeps ip_server empty, and every
    /// connect_master call in this class receives that value.
    /// </summary>
    public class operatori
    {
        /// <summary>
        /// Store list walked by esiste_movimentaz_operatore and
        /// inserisci_storevisibili_daoperatore. It is replaced by the three-argument constructor
        /// and by carica_tabella_daticentri_abilitati, and its rows are read through the columns
        /// numcodice, nomecentro, Nomedb and iplocal.
        /// </summary>
        DataTable elenco_negozi = new DataTable("elenco_negozi");
        /// <summary>
        /// Full store list. It is handed to DB_Utility whenever SQL is replayed through
        /// scriviSqlInLocale, and to the helper instance that carica_tabella_daticentri_abilitati
        /// creates.
        /// </summary>
        DataTable elenco_negozi_tutti = new DataTable("elenco_negozi_tutti");

        /// <summary>
        /// loginOperatore and userExist only ever set this to true. getOperatoreById and
        /// getOperatoreBynumtel also set it to false when no row matches, and pwdExist sets it
        /// either way.
        /// </summary>
        public Boolean esiste = false;
        /// <summary>
        /// Passed to connect_master by every master-database method. Only the three-argument
        /// constructor assigns it.
        /// </summary>
        string ip_server = "";
        public string id = "";
        public string matricola = "";
        public string nome = "";
        public string cognome = "";
        public string user = "";
        public string password = "";
        /// <summary>
        /// carica_tabella_daticentri_abilitati compares this to "amministratore" ignoring case.
        /// cercaOperatori uses it as a LIKE filter, while getOperatoriAdmin matches it exactly.
        /// </summary>
        public string mansione = "";
        /// <summary>
        /// Written to the magazzino column on insert and update. The value "$$" makes
        /// modificaOperatore leave magazzino unchanged. getOperatoreById fills this field, not
        /// magazzino, from that column.
        /// </summary>
        public string centroRiferim = "";
        /// <summary>
        /// Used as an exact-match filter on the inservizio column when it is not empty.
        /// </summary>
        public string inServizio = "";
        public string monteOre = "";
        /// <summary>
        /// Filled from the magazzino column only by the two login methods. The other lookups put
        /// that column in centroRiferim instead.
        /// </summary>
        public string magazzino = "";
        public string interno = "";
        public string id_device = "";
        public Boolean app = true;
        /// <summary>
        /// Set by carica_tabella_daticentri_abilitati from the role held in mansione.
        /// </summary>
        public Boolean amministratore = false;
        /// <summary>
        /// Filled by cercaNegoziOperatore_ with operatori_negozi rows and by getOperatoreBynumtel
        /// with full daticentri rows. Fill adds rows to whatever the table already holds, so
        /// repeated calls on the same instance pile up rows.
        /// </summary>
        public DataTable negozi_abilitati = new DataTable("negozi_abilitati");
        public List<negozi> negozi_abilitati_new = new List<negozi>();


        /// <summary>
        /// Leaves ip_server empty and both store lists as new empty tables.
        /// </summary>
        public operatori()
        { }

        /// <summary>
        /// Returns every crm_login row whose logout is still NULL, which means the session was
        /// opened by login_operatore_crm and not yet closed by logout_effettuato or
        /// logout_operatore_crm.
        /// </summary>
        public DataTable dammi_operatori_loggati_crm()
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "select * from crm_login where logout is null";
            DataTable dt = new DataTable();
            MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(sql, conn);
            mySqlDataAdapter.Fill(dt);
            conn.Close();
            return dt;
        }

        /// <summary>
        /// Returns the session row only if forza_logout has flagged it (forzato=2) or a logout time
        /// is already recorded. An empty table means the session is still valid. The int id is
        /// formatted into the SQL text.
        /// </summary>
        public DataTable controlla_logout(int id)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "select * from crm_login where id=" + id.ToString() + " and (forzato=2 or logout is not null)";
            DataTable dt = new DataTable();
            MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(sql, conn);
            mySqlDataAdapter.Fill(dt);
            conn.Close();
            return dt;
        }

        
        /// <summary>
        /// Unlike controlla_logout, this tests forzato=1, the value written by logout_effettuato,
        /// or a recorded logout time. It returns true when any row matches.
        /// </summary>
        public bool controlla_logout_effettuato(string id)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "select * from crm_login where id=@id and (forzato=1 || logout is not null)";
            DataTable dt = new DataTable();
            MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(sql, conn);
            mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("@id", id);
            mySqlDataAdapter.Fill(dt);
            conn.Close();
            return dt.Rows.Count > 0;
        }
        /// <summary>
        /// Opens a session row stamped with the server's now() and returns its generated id. The
        /// result is the id that controlla_logout, forza_logout and logout_effettuato later take.
        /// </summary>
        public int login_operatore_crm(string id, string nome)
        {
            int ret = -1;

            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();
            // The insert and last_insert_id() run as one batch on the same connection, so the
            // scalar read is the id of this insert.
            string sql = "insert into crm_login(idoperatore,operatore,login) values(@idoperatore,@operatore,now());select last_insert_id()";
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@idoperatore", id);
            cmd.Parameters.AddWithValue("@operatore", nome);
            // A null scalar becomes "", and Convert.ToInt32("") throws FormatException, so the -1
            // default is only kept if nothing is assigned.
            ret = Convert.ToInt32(cmd.ExecuteScalar()?.ToString() ?? "");


            conn.Close();
            return ret;
        }
        /// <summary>
        /// Sets only the logout time. forzato is left as it was, so controlla_logout_effettuato
        /// still matches through the logout column.
        /// </summary>
        public void logout_operatore_crm(string id, string nome)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();
            string sql = "update crm_login set logout=now() where id=@id";
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Marks the session with forzato=2 and records who forced it, without setting logout. The
        /// row therefore stays in dammi_operatori_loggati_crm, while controlla_logout starts
        /// returning it.
        /// </summary>
        public void forza_logout(string id, string operatore_forza)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();
            string sql = "update crm_login set forzato=2,forzato_da=@forzato_da where id=@id";
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@forzato_da", operatore_forza);
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Closes the session by setting forzato=1 and the logout time. After this,
        /// controlla_logout and controlla_logout_effettuato both return the row.
        /// </summary>
        public void logout_effettuato(string id)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();
            string sql = "update crm_login set forzato=1,logout=now() where id=@id";
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Rewrites the dashboard_utenti_negozi rows of one operator from elenco_negozi: first a
        /// delete, then one insert per store. The statements run one by one on the same connection,
        /// so a failure after the delete leaves only the rows inserted up to that point.
        /// </summary>
        public void inserisci_storevisibili_daoperatore(string id_operatore)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();
            string sql = "delete from dashboard_utenti_negozi where id_operatore=@id_operatore";
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@id_operatore", id_operatore);
            cmd.ExecuteNonQuery();

            // elenco_negozi must already hold the wanted list; carica_tabella_daticentri_abilitati
            // calls this only after replacing it. Column lookup by name falls back to a
            // case-insensitive match, so "nomecentro" finds a "NomeCentro" column.
            foreach (DataRow r in elenco_negozi.Rows)
            {
                string numcodice = r["numcodice"]?.ToString() ?? "";
                string magazzino = r["nomecentro"]?.ToString() ?? "";

                // The parameters are cleared on every pass because @id_operatore is still bound
                // from the delete, and adding it again by name would clash.
                cmd.CommandText = "insert into dashboard_utenti_negozi(id_operatore,numcodice,magazzino) values(@id_operatore,@numcodice,@magazzino)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@id_operatore", id_operatore);
                cmd.Parameters.AddWithValue("@numcodice", numcodice);
                cmd.Parameters.AddWithValue("@magazzino", magazzino);
                cmd.ExecuteNonQuery();
            }
            cmd.Dispose();
            conn.Close();
        }


        /// <summary>
        /// Stores references to the given tables, not copies. carica_tabella_daticentri_abilitati
        /// later assigns a new table to elenco_negozi, so the caller's table is not modified by
        /// that step.
        /// </summary>
        public operatori(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        public DataTable cercaOperatori(bool software, bool isCRM)
        {
            MySqlConnection conn = null;
            DataTable dtOper = new DataTable();
            string queryOp = " ";

            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                if (!nome.Equals(""))
                {
                    queryOp = " and nome like @nome";
                }
                if (!cognome.Equals(""))
                {
                    queryOp = queryOp + " and cognome like @cognome";
                }
                if (!mansione.Equals(""))
                {
                    queryOp = queryOp + " and mansione like @mansione";
                }
                if (!inServizio.Equals(""))
                {
                    queryOp = queryOp + "  and inservizio=@inservizio";
                }

                string str_software = "0";
                if (software) str_software = "1";
                // The software flag is turned into the literal 0 or 1, so only fixed text is
                // joined into the SQL here.
                queryOp = "select * from operatori where software =" + str_software + queryOp + " order by nome,cognome ";

                MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                cmdOp.SelectCommand.Parameters.AddWithValue("@nome", "%" + nome + "%");
                cmdOp.SelectCommand.Parameters.AddWithValue("@cognome", "%" + cognome + "%");
                cmdOp.SelectCommand.Parameters.AddWithValue("@mansione", "%" + mansione + "%");
                cmdOp.SelectCommand.Parameters.AddWithValue("@inservizio", inServizio);
                // The invariant locale keeps sorting and string comparison inside the DataTable
                // the same whatever the machine culture.
                dtOper.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdOp.Fill(dtOper);
                cmdOp.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dtOper;
        }

        /// <summary>
        /// Same filters as cercaOperatori, plus a computed dipendente column ("nome cognome") that
        /// is also the sort key. This gives each row one display string.
        /// </summary>
        public DataTable cercaOperatoriCombo(bool software)
        {
            MySqlConnection conn = null;
            DataTable dtOper = new DataTable();
            string queryOp = " ";

            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                if (!nome.Equals(""))
                {
                    queryOp = " and nome like @nome";
                }
                if (!cognome.Equals(""))
                {
                    queryOp = queryOp + " and cognome like @cognome";
                }
                if (!mansione.Equals(""))
                {
                    queryOp = queryOp + " and mansione like @mansione";
                }
                if (!inServizio.Equals(""))
                {
                    queryOp = queryOp + "  and inservizio=@inservizio";
                }

                string str_software = "0";
                if (software) str_software = "1";
                queryOp = "select *,concat(nome,' ',cognome) as dipendente from operatori where software =" + str_software + queryOp + " order by dipendente";

                MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                cmdOp.SelectCommand.Parameters.AddWithValue("@nome", "%" + nome + "%");
                cmdOp.SelectCommand.Parameters.AddWithValue("@cognome", "%" + cognome + "%");
                cmdOp.SelectCommand.Parameters.AddWithValue("@mansione", "%" + mansione + "%");
                cmdOp.SelectCommand.Parameters.AddWithValue("@inservizio", inServizio);
                dtOper.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdOp.Fill(dtOper);
                cmdOp.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dtOper;
        }

        /// <summary>
        /// Builds the operator's visible store list. It picks companies by role, loads each
        /// company's stores, keeps only the stores assigned to the operator when any are assigned,
        /// and sorts the result into elenco_negozi. When assignments exist, it also drops companies
        /// left with no store from dt_aziende_utente, which is returned through ref. It ends by
        /// rewriting dashboard_utenti_negozi.
        /// </summary>
        public DataTable carica_tabella_daticentri_abilitati(string id_operatore, bool visualizzazione_nonattivi, ref DataTable dt_aziende_utente)
        {
            // The comparison ignores case, so the "AMMINISTRATORE" set by the built-in logins
            // matches.
            if (mansione.ToString().ToLower().Equals("amministratore"))
            {
                amministratore = true;
                // The built-in vendor account always sees every active company. Other
                // administrators see their assigned companies and fall back to all active
                // companies only when none are assigned.
                if (user == "ADMIN_VENDOR")
                {
                    dt_aziende_utente = caricaAziendeAmministratore(id_operatore, false);
                }
                else
                {
                    // This branch reads the instance's id field, filled at login, rather than the
                    // id_operatore argument that the non-admin branch uses.
                    dt_aziende_utente = caricaAziendeAbilitate(id);
                    if (dt_aziende_utente.Rows.Count == 0)
                    {
                        dt_aziende_utente = caricaAziendeAmministratore(id_operatore, false);
                    }
                }
            }
            else
            {
                amministratore = false;
                dt_aziende_utente = caricaAziendeAbilitate(id_operatore);
            }

            // A separate instance receives the store assignments, so this instance's
            // negozi_abilitati is not appended to. The same full list is passed for both of its
            // tables.
            operatori op = new operatori(ip_server, elenco_negozi_tutti, elenco_negozi_tutti);
            op.cercaNegoziOperatore_(id_operatore);
            DataTable dt_utenti_negoziabilitati_old;
            dt_utenti_negoziabilitati_old = op.negozi_abilitati;


            // The column names here must match both the copy loop below and the columns returned
            // by dammi_elenco_negozi_ByRagsoc. Adding a field means adding it in both places,
            // because a missing source column makes the row indexer throw.
            DataTable dtC2 = new DataTable();
            dtC2.Columns.Add("NomeCentro");
            dtC2.Columns.Add("codpas");
            dtC2.Columns.Add("Nomedb");
            dtC2.Columns.Add("ip");
            dtC2.Columns.Add("user");
            dtC2.Columns.Add("pwd");
            dtC2.Columns.Add("numcodice");
            dtC2.Columns.Add("iplocal");
            dtC2.Columns.Add("priorita");
            dtC2.Columns.Add("abilitato");
            dtC2.Columns.Add("carScarkey");
            dtC2.Columns.Add("misuratore");
            dtC2.Columns.Add("denominazioneFattura");
            dtC2.Columns.Add("NomeDbCentrale");
            dtC2.Columns.Add("aperto");
            dtC2.Columns.Add("semaforo");
            dtC2.Columns.Add("azienda");
            dtC2.Columns.Add("attivo");
            dtC2.Columns.Add("ragionesociale");
            dtC2.Columns.Add("cod_cliente");
            dtC2.Columns.Add("cod_fornitore");
            dtC2.Columns.Add("codice_azienda");
            dtC2.Columns.Add("pi");
            dtC2.Columns.Add("tel");
            dtC2.Columns.Add("fax");
            dtC2.Columns.Add("cf");
            dtC2.Columns.Add("codiceoutlet");
            dtC2.Columns.Add("cod_part_doc");
            dtC2.Columns.Add("img_testata");
            dtC2.Columns.Add("email");
            dtC2.Columns.Add("drive_token");
            dtC2.Columns.Add("mittente_sms");
            dtC2.Columns.Add("ragionesociale_estesa");
            dtC2.Columns.Add("cap_azienda");
            dtC2.Columns.Add("indirizzo_sede_legale");
            dtC2.Columns.Add("nazione_azienda");
            dtC2.Columns.Add("prov_azienda");
            dtC2.Columns.Add("regimefiscale_azienda");
            dtC2.Columns.Add("citta_azienda");
            dtC2.Columns.Add("email_azienda");
            dtC2.Columns.Add("pec_azienda");
            dtC2.Columns.Add("codicesdi_azienda");
            dtC2.Columns.Add("soglia_smscrediti_alert");
            dtC2.Columns.Add("mittente_emailinvio");
            dtC2.Columns.Add("smtp_emailinvio");
            dtC2.Columns.Add("porta_emailinvio");
            dtC2.Columns.Add("nomeutente_emailinvio");
            dtC2.Columns.Add("password_emailinvio");
            dtC2.Columns.Add("ssl_emailinvio");
            dtC2.Columns.Add("paystore_utente");
            dtC2.Columns.Add("paystore_pwd");
            dtC2.Columns.Add("paystore_token");
            dtC2.Columns.Add("paystore_cod_distr");
            dtC2.Columns.Add("paystore_cod_cli");
            dtC2.Columns.Add("fatt_elettronica_automatica");
            dtC2.Columns.Add("utente_fatt_elettronica");
            dtC2.Columns.Add("password_fatt_elettronica");
            dtC2.Columns.Add("codice_dealer");
            dtC2.Columns.Add("codice_systemaitalia");
            dtC2.Columns.Add("config_whatsapp");
            dtC2.Columns.Add("credenziali_sbs");
            dtC2.Columns.Add("sbs_piva_abilitate");
            dtC2.Columns.Add("online");


            System.Data.DataRow r2;
            // visualizzazione_nonattivi is passed on to DB_Utility unchanged.
            DB_Utility util = new DB_Utility(ip_server, null, visualizzazione_nonattivi);

            for (int i = 0; i < dt_aziende_utente.Rows.Count; i++)
            {
                DataTable dtC3 = new DataTable();
                // The "azienda" column of both company queries is the ragionesociale alias, so
                // stores are looked up by company name.
                dtC3 = util.dammi_elenco_negozi_ByRagsoc(dt_aziende_utente.Rows[i]["azienda"].ToString(), null);
                for (int k = 0; k < dtC3.Rows.Count; k++)
                {
                    r2 = dtC2.NewRow();
                    r2["NomeCentro"] = dtC3.Rows[k]["NomeCentro"].ToString();
                    r2["codpas"] = dtC3.Rows[k]["codpas"].ToString();
                    r2["Nomedb"] = dtC3.Rows[k]["Nomedb"].ToString();
                    r2["ip"] = dtC3.Rows[k]["ip"].ToString();
                    r2["user"] = dtC3.Rows[k]["user"].ToString();
                    r2["pwd"] = dtC3.Rows[k]["pwd"].ToString();
                    r2["numcodice"] = dtC3.Rows[k]["numcodice"].ToString();
                    r2["iplocal"] = dtC3.Rows[k]["iplocal"].ToString();
                    r2["priorita"] = dtC3.Rows[k]["priorita"].ToString();
                    r2["abilitato"] = dtC3.Rows[k]["abilitato"].ToString();
                    r2["carScarkey"] = dtC3.Rows[k]["carScarkey"].ToString();
                    r2["misuratore"] = dtC3.Rows[k]["misuratore"].ToString();
                    r2["denominazioneFattura"] = dtC3.Rows[k]["denominazioneFattura"].ToString();
                    r2["NomeDbCentrale"] = dtC3.Rows[k]["NomeDbCentrale"].ToString();
                    r2["aperto"] = dtC3.Rows[k]["aperto"].ToString();
                    r2["semaforo"] = dtC3.Rows[k]["semaforo"].ToString();
                    r2["azienda"] = dtC3.Rows[k]["azienda"].ToString();
                    r2["attivo"] = dtC3.Rows[k]["attivo"].ToString();
                    r2["ragionesociale"] = dtC3.Rows[k]["ragionesociale"].ToString();
                    r2["cod_cliente"] = dtC3.Rows[k]["cod_cliente"].ToString();
                    r2["cod_fornitore"] = dtC3.Rows[k]["cod_fornitore"].ToString();
                    r2["codice_azienda"] = dtC3.Rows[k]["codice_azienda"].ToString();
                    r2["pi"] = dtC3.Rows[k]["pi"].ToString();
                    r2["tel"] = dtC3.Rows[k]["tel"].ToString();
                    r2["fax"] = dtC3.Rows[k]["fax"].ToString();
                    r2["cf"] = dtC3.Rows[k]["cf"].ToString();
                    r2["codiceoutlet"] = dtC3.Rows[k]["codiceoutlet"].ToString();
                    r2["cod_part_doc"] = dtC3.Rows[k]["cod_part_doc"].ToString();
                    r2["img_testata"] = dtC3.Rows[k]["img_testata"].ToString();
                    r2["email"] = dtC3.Rows[k]["email"].ToString();
                    r2["drive_token"] = dtC3.Rows[k]["drive_token"].ToString();
                    r2["mittente_sms"] = dtC3.Rows[k]["mittente_sms"].ToString();
                    r2["ragionesociale_estesa"] = dtC3.Rows[k]["ragionesociale_estesa"].ToString();
                    r2["cap_azienda"] = dtC3.Rows[k]["cap_azienda"].ToString();
                    r2["indirizzo_sede_legale"] = dtC3.Rows[k]["indirizzo_sede_legale"].ToString();
                    r2["nazione_azienda"] = dtC3.Rows[k]["nazione_azienda"].ToString();
                    r2["prov_azienda"] = dtC3.Rows[k]["prov_azienda"].ToString();
                    r2["regimefiscale_azienda"] = dtC3.Rows[k]["regimefiscale_azienda"].ToString();
                    r2["citta_azienda"] = dtC3.Rows[k]["citta_azienda"].ToString();
                    r2["email_azienda"] = dtC3.Rows[k]["email_azienda"].ToString();
                    r2["pec_azienda"] = dtC3.Rows[k]["pec_azienda"].ToString();
                    r2["codicesdi_azienda"] = dtC3.Rows[k]["codicesdi_azienda"].ToString();
                    r2["soglia_smscrediti_alert"] = dtC3.Rows[k]["soglia_smscrediti_alert"].ToString();
                    r2["mittente_emailinvio"] = dtC3.Rows[k]["mittente_emailinvio"].ToString();
                    r2["smtp_emailinvio"] = dtC3.Rows[k]["smtp_emailinvio"].ToString();
                    r2["porta_emailinvio"] = dtC3.Rows[k]["porta_emailinvio"].ToString();
                    r2["nomeutente_emailinvio"] = dtC3.Rows[k]["nomeutente_emailinvio"].ToString();
                    r2["password_emailinvio"] = dtC3.Rows[k]["password_emailinvio"].ToString();
                    r2["ssl_emailinvio"] = dtC3.Rows[k]["ssl_emailinvio"].ToString();
                    r2["paystore_utente"] = dtC3.Rows[k]["paystore_utente"].ToString();
                    r2["paystore_pwd"] = dtC3.Rows[k]["paystore_pwd"].ToString();
                    r2["paystore_token"] = dtC3.Rows[k]["paystore_token"].ToString();
                    r2["paystore_cod_distr"] = dtC3.Rows[k]["paystore_cod_distr"].ToString();
                    r2["paystore_cod_cli"] = dtC3.Rows[k]["paystore_cod_cli"].ToString();
                    r2["fatt_elettronica_automatica"] = dtC3.Rows[k]["fatt_elettronica_automatica"].ToString();
                    r2["utente_fatt_elettronica"] = dtC3.Rows[k]["utente_fatt_elettronica"].ToString();
                    r2["password_fatt_elettronica"] = dtC3.Rows[k]["password_fatt_elettronica"].ToString();
                    r2["codice_dealer"] = dtC3.Rows[k]["codice_dealer"].ToString();
                    r2["config_whatsapp"] = dtC3.Rows[k]["config_whatsapp"].ToString();
                    r2["credenziali_sbs"] = dtC3.Rows[k]["credenziali_sbs"].ToString();
                    r2["codice_systemaitalia"] = dtC3.Rows[k]["codice_systemaitalia"].ToString();
                    r2["sbs_piva_abilitate"] = dtC3.Rows[k]["sbs_piva_abilitate"].ToString();
                    r2["online"] = dtC3.Rows[k]["online"].ToString();
                    // An empty online value is stored as "0", so readers of the column always get
                    // a value.
                    if (r2["online"].ToString() == "") r2["online"] = "0";

                    // No assignment rows means no restriction. Example: an operator assigned only
                    // to stores 12 and 15 keeps just those two, while an operator with no
                    // assignments keeps every store of the chosen companies.
                    if (dt_utenti_negoziabilitati_old.Rows.Count > 0)
                    {
                        // The numcodice value is placed inside a DataTable filter expression as a
                        // quoted literal.
                        DataRow[] rows = dt_utenti_negoziabilitati_old.Select("numcodice='" + dtC3.Rows[k]["numcodice"].ToString() + "'");
                        if (rows.Length > 0)
                        {
                            // Inserting at position 0 reverses the load order. The sort below
                            // makes that order irrelevant.
                            dtC2.Rows.InsertAt(r2, 0);
                        }
                    }
                    else
                    {
                        dtC2.Rows.InsertAt(r2, 0);
                    }
                }
            }

            System.Data.DataView dvOrder;
            dvOrder = dtC2.DefaultView;
            // The sort is applied through the view, and ToTable produces a new table in that
            // order, which then replaces elenco_negozi.
            dvOrder.Sort = "nomecentro asc";
            elenco_negozi = dvOrder.ToTable();

            // Companies are pruned only when the operator has store assignments. Without them,
            // every store was kept and no company can be empty.
            if (dt_utenti_negoziabilitati_old.Rows.Count > 0)
            {
                for (int j = 0; j < dt_aziende_utente.Rows.Count; j++)
                {
                    string ragsoc = dt_aziende_utente.Rows[j]["azienda"].ToString() ?? "";
                    // Single quotes are doubled so that a company name containing an apostrophe
                    // stays a valid filter literal.
                    DataRow[] dt_utente_aziende_check_rows = dtC2.Select("azienda='" + ragsoc.Replace("'", "''") + "'");
                    if (dt_utente_aziende_check_rows.Length == 0)
                    {
                        DataRow[] ris = dt_aziende_utente.Select("azienda='" + ragsoc.Replace("'", "''") + "'");
                        if (ris.Length > 0)
                        {
                            dt_aziende_utente.Rows.Remove(ris[0]);
                            // Removing a row shifts the indexes, so the scan restarts. j becomes 0
                            // after the loop increment. Example: for companies A, B, C where B
                            // kept no store, B is removed at j=1 and the next pass checks A and C
                            // again.
                            j = -1;
                        }
                    }
                }
            }

            // The dashboard rows are rewritten from the newly built elenco_negozi, so this call
            // must stay after that assignment.
            inserisci_storevisibili_daoperatore(id_operatore);
            return elenco_negozi;
        }

        /// <summary>
        /// Loads the raw operatori_negozi rows of one operator into negozi_abilitati. Errors are
        /// logged and leave the table as it was.
        /// </summary>
        public void cercaNegoziOperatore_(string idOperatore)
        {
            MySqlConnection conn = null;
            string sql = " ";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "select * from operatori_negozi where idOperatore=@idOperatore";

                MySqlDataAdapter cmd1 = new MySqlDataAdapter(sql, conn);
                cmd1.SelectCommand.Parameters.AddWithValue("@idOperatore", idOperatore);
                negozi_abilitati.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmd1.Fill(negozi_abilitati);
                cmd1.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }

            
        }

        /// <summary>
        /// Checks each store in elenco_negozi, connecting to that store's own database through
        /// iplocal and Nomedb, for any carscar row with this operator. It stops at the first store
        /// that has one. An exception skips the remaining stores and returns what was found up to
        /// that point.
        /// </summary>
        public Boolean esiste_movimentaz_operatore(String idOper)
        {
            MySqlConnection connCentro = null;
            Boolean trovatoRow = false;
            try
            {
               
                DataTable dt = elenco_negozi;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string nomedbc = dt.Rows[i]["Nomedb"].ToString();
                    string iplocalc = dt.Rows[i]["iplocal"].ToString();
                    connCentro = new VodaPcConnection.Connessione().connect_shop(iplocalc,nomedbc);


                    string QueryC = "Select * from carscar where idOperatore=@idOperatore";

                    MySqlCommand command = new MySqlCommand(QueryC, connCentro);
                    command.Parameters.AddWithValue("@idOperatore", idOper);
                    // The reader is not closed explicitly. Closing the connection at the end of
                    // the pass ends it.
                    MySqlDataReader reader = command.ExecuteReader();
                    if (reader.HasRows == true)
                    {
                        reader.Read();
                        trovatoRow = true;
                        // Moving i to the row count ends the loop after the first hit.
                        i = dt.Rows.Count;
                    }
                    connCentro.Close();


                }
                


            }

            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                connCentro?.Close();
            }
            return trovatoRow;
        }

        /// <summary>
        /// Lists software operators with a fixed set of columns. mansione must match exactly, while
        /// nome, cognome and user are LIKE filters wrapped in %.
        /// </summary>
        public DataTable getOperatoriAdmin()
        {
            MySqlConnection conn = null;
            DataTable dtOper = new DataTable();
            string queryOp = "";

            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                queryOp = "Select idDip,nome,cognome,user,password,mansione from operatori where software=true ";

                if (!mansione.Equals(""))
                {
                    queryOp = queryOp + "and mansione=@mansione";
                }

                if (!nome.Equals(""))
                {
                    queryOp = queryOp + " and nome like @nome";
                }

                if (!cognome.Equals(""))
                {
                    queryOp = queryOp + " and cognome like @cognome";
                }

                if (!user.Equals(""))
                {
                    queryOp = queryOp + " and user like @user";
                }
                queryOp = queryOp + " order by cognome, nome";
                MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                cmdOp.SelectCommand.Parameters.AddWithValue("@mansione", mansione);
                cmdOp.SelectCommand.Parameters.AddWithValue("@nome", "%" + nome + "%");
                cmdOp.SelectCommand.Parameters.AddWithValue("@cognome", "%" + cognome + "%");
                cmdOp.SelectCommand.Parameters.AddWithValue("@user", "%" + user + "%");
                dtOper.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdOp.Fill(dtOper);
                cmdOp.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dtOper;
        }




        /// <summary>
        /// Two fixed user/password pairs are accepted without querying the database. They set id
        /// "0" and the role AMMINISTRATORE. Any other login must match exactly one software
        /// operator's user and password, and the first row wins. Unlike most methods here, database
        /// errors are logged and then rethrown.
        /// </summary>
        public void loginOperatore(string strUser, string strPass)
        {
            if (strUser.Equals("ADMIN_VENDOR") && strPass.Equals("VENDOR_ADMIN_PASSWORD_PLACEHOLDER"))
            {
                esiste = true;
                id = "0";
                nome = "ADMINISTRATOR";
                cognome = "TORDEVAN";
                user = "ADMIN_VENDOR";
                mansione = "AMMINISTRATORE";
            }
            else if (strUser.Equals("ADMIN_SW") && strPass.Equals("SW_ADMIN_PASSWORD_PLACEHOLDER"))
            {
                esiste = true;
                id = "0";
                nome = "ADMINISTRATOR";
                cognome = "SOFTWARE";
                user = "ADMIN_SW";
                mansione = "AMMINISTRATORE";
            }
            else
            {
                MySqlConnection conn = null;
                DataTable dtOper = new DataTable();
                string queryOp = "";
                try
                {
                    conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                    queryOp = "Select * from operatori where  user=@user and password=@password and software=true";

                    MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                    cmdOp.SelectCommand.Parameters.AddWithValue("@user", strUser);
                    // Apostrophes are removed before comparing because inserisciOperatore and
                    // modificaOperatore store passwords with them removed. Example: a password
                    // typed as "a'b" was saved as "ab" and matches "ab" here.
                    cmdOp.SelectCommand.Parameters.AddWithValue("@password", strPass.Replace("'", ""));
                    dtOper.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    cmdOp.Fill(dtOper);
                    if (dtOper.Rows.Count > 0)
                    {
                        esiste = true;
                        // DataRow lookup by name falls back to a case-insensitive match, so
                        // "IDdip" reads the idDip column.
                        id = dtOper.Rows[0]["IDdip"].ToString();
                        nome = dtOper.Rows[0]["nome"].ToString();
                        cognome = dtOper.Rows[0]["cognome"].ToString();
                        user = dtOper.Rows[0]["user"].ToString();
                        password = dtOper.Rows[0]["password"].ToString();
                        interno = dtOper.Rows[0]["interno"].ToString();
                        id_device = dtOper.Rows[0]["id_device"].ToString();
                        mansione = dtOper.Rows[0]["mansione"].ToString();
                        magazzino = dtOper.Rows[0]["magazzino"].ToString();
                    }
                    cmdOp.Dispose();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    throw ex;
                }
                finally
                {
                    conn.Close();
                }
            }
        }



        /// <summary>
        /// Point-of-sale login by password alone, among non-software operators marked
        /// inservizio='SI'. The first match fills the fields. esiste is not touched, so a match
        /// shows only through the overwritten fields. Errors are logged, not thrown.
        /// </summary>
        public void loginOperatorePDV(string strPass)
        {
                MySqlConnection conn = null;
                DataTable dtOper = new DataTable();
                string queryOp = "";
                try
                {
                    conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                    queryOp = "Select * from operatori where  password=@password and software=false and inservizio='SI'";

                    MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                    cmdOp.SelectCommand.Parameters.AddWithValue("@password", strPass.Replace("'", ""));
                    dtOper.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    cmdOp.Fill(dtOper);
                    if (dtOper.Rows.Count > 0)
                    {
                        id = dtOper.Rows[0]["IDdip"].ToString();
                        nome = dtOper.Rows[0]["nome"].ToString();
                        cognome = dtOper.Rows[0]["cognome"].ToString();
                        user = dtOper.Rows[0]["user"].ToString();
                        password = dtOper.Rows[0]["password"].ToString();
                        interno = dtOper.Rows[0]["interno"].ToString();
                        id_device = dtOper.Rows[0]["id_device"].ToString();
                        mansione = dtOper.Rows[0]["mansione"].ToString();
                        magazzino = dtOper.Rows[0]["magazzino"].ToString();
                    }
                    cmdOp.Dispose();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
        }



        /// <summary>
        /// Returns true if any operator has mansione 'amministratore'. It returns false when there
        /// is none or when the query fails.
        /// </summary>
        public Boolean superAdminExist()
        {
            MySqlConnection conn = null;
            DataTable dtOper = new DataTable();
            string queryOp = "";
            Boolean adminExist = false;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                queryOp = "Select * from operatori where mansione='amministratore'";

                MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                dtOper.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdOp.Fill(dtOper);
                cmdOp.Dispose();
                if (dtOper.Rows.Count > 0)
                {
                    adminExist = true;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return adminExist;
        }
        /// <summary>
        /// Looks up the current user field. It only ever sets esiste to true, so a false value
        /// reflects what the instance held before the call.
        /// </summary>
        public void userExist()
        {
            MySqlConnection conn = null;
            DataTable dtOper = new DataTable();
            string queryOp = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                queryOp = "Select * from operatori where user=@user";

                MySqlCommand cmdOp = new MySqlCommand(queryOp, conn);
                cmdOp.Parameters.AddWithValue("@user", user);
                MySqlDataReader myReader = cmdOp.ExecuteReader();
                if (myReader.HasRows == true)
                {
                    myReader.Read();
                    esiste = true;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Tells whether the current password belongs to a different operator. Only the first
        /// returned row is compared with this.id: if it is this operator, esiste becomes false, and
        /// otherwise true. The local id hides the field, which is why this.id is needed.
        /// </summary>
        public void pwdExist()
        {
            MySqlConnection conn = null;
            DataTable dtOper = new DataTable();
            string queryOp = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                queryOp = "Select * from operatori where Password=@password";

                MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                cmdOp.SelectCommand.Parameters.AddWithValue("@password", password);
                dtOper.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdOp.Fill(dtOper);
                if (dtOper.Rows.Count > 0)
                {
                    string id = dtOper.Rows[0]["IDdip"].ToString();

                    if (this.id.Equals(id))
                    {
                        esiste = false;
                    }
                    else
                    {
                        esiste = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Inserts a new operator and returns the generated id as text. On success it sets id and
        /// replays a delete plus an insert with that explicit idDip through scriviSqlInLocale, so
        /// every copy receives the same key. Running the delete first means the replay can be
        /// repeated. Exceptions are logged and rethrown.
        /// </summary>
        public string inserisciOperatore(bool software)
        {
            MySqlConnection conn = null;
            string query = "";
            string nextid = "";
            bool ret = false;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);


                query = "insert into operatori(software,nome,cognome,user,password,mansione,monteore,inservizio,magazzino,matricola,interno,id_device) values (@software,@nome,@cognome,@user,@password,@mansione,@monteore,@inservizio,@magazzino,@matricola,@interno,@id_device); select last_insert_id()";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@software", software);
                cmd.Parameters.AddWithValue("@nome", nome);
                cmd.Parameters.AddWithValue("@cognome", cognome);
                // Apostrophes are stripped from user and password, matching what loginOperatore
                // removes before comparing.
                cmd.Parameters.AddWithValue("@user", user.Replace("'", ""));
                cmd.Parameters.AddWithValue("@password", password.Replace("'", ""));
                cmd.Parameters.AddWithValue("@mansione", mansione);
                cmd.Parameters.AddWithValue("@monteore", monteOre);
                cmd.Parameters.AddWithValue("@inservizio", inServizio);
                cmd.Parameters.AddWithValue("@magazzino", centroRiferim);
                cmd.Parameters.AddWithValue("@matricola", matricola);
                cmd.Parameters.AddWithValue("@interno", interno);
                cmd.Parameters.AddWithValue("@id_device", id_device);
                // The scalar is the value of the trailing last_insert_id().
                nextid = cmd.ExecuteScalar().ToString();

                if (int.Parse(nextid) > 0)
                {
                    id = nextid;
                    ret = true;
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
                conn.Close();
            }
            if (ret)
            {
                // The replay must be a single SQL string, so values are escaped with testoSql
                // instead of bound. software.ToString() yields "True" or "False", which MySQL
                // reads as boolean literals.
                query = "delete from operatori where iddip=" + nextid + ";" +
                "insert into operatori(software,idDip,nome,cognome,password,mansione,monteore,inservizio,magazzino,matricola,user,interno,id_device) values (" + software.ToString() + ",'" + nextid + "','" + testoSql(nome) + "','" + testoSql(cognome) + "','" + testoSql(password.Replace("'", "")) + "','" + testoSql(mansione) + "','" + testoSql(monteOre) + "','" + testoSql(inServizio) + "','" + testoSql(centroRiferim) + "','" + testoSql(matricola) + "','" + testoSql(user) + "','" + testoSql(interno) + "','" + testoSql(id_device) + "')";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
            return nextid;
        }

        /// <summary>
        /// Escapes a value for a quoted MySQL string literal and treats null as "". It is used
        /// where SQL is built as text so that the same text can be replayed.
        /// </summary>
        private static string testoSql(string valore)
        {
            return MySqlHelper.EscapeString(valore ?? "");
        }

        /// <summary>
        /// Updates the operator row and renames the operator in carscar and dettagli_carscar, all
        /// in one escaped SQL text that is replayed through scriviSqlInLocale when anything
        /// changed. ExecuteNonQuery sums the affected rows across the statements, so the result is
        /// true if any of them changed a row. Errors are logged and give false.
        /// </summary>
        public Boolean modificaOperatore()
        {
            MySqlConnection conn = null;
            string query = "";
            int ok = 0;
            bool ret = false;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);


                query = "update operatori set matricola='" + testoSql(matricola) + "',nome='" + testoSql(nome) + "',cognome='" + testoSql(cognome) + "',user='" + testoSql(user.Replace("'", "")) + "',password='" + testoSql(password.Replace("'", "")) + "',mansione='" + testoSql(mansione) + "'";
                // "$$" in centroRiferim keeps the stored magazzino. Any other value, including "",
                // overwrites it.
                if (!centroRiferim.Equals("$$")) query = query + " ,magazzino='" + testoSql(centroRiferim) + "'";
                query = query + ",inservizio='" + testoSql(inServizio) + "',monteore='" + testoSql(monteOre) + "',interno='" + testoSql(interno.Replace("'", "")) + "',id_device='" + testoSql(id_device.Replace("'", "")) + "' where idDIp='" + testoSql(id) + "'";
                // The operator name is stored as "nome cognome". Detail rows are matched to their
                // order through both id and idcentro.
                query = query + ";update carscar set operatore = '" + testoSql(nome + " " + cognome) + "' where idOperatore = '" + testoSql(id) + "'; update carscar as c join dettagli_carscar as d on(c.id = d.codiceordine) and(c.idcentro = d.idcentro)  set d.operatore = '" + testoSql(nome + " " + cognome) + "' where idOperatore = '" + testoSql(id) + "';";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                ok = cmd.ExecuteNonQuery();
                if (ok > 0)
                {
                    ret = true;
                }

                cmd.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            if (ret)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
            return ret;
        }
        /// <summary>
        /// Replaces the operator's store assignments with one batch: a delete, then one insert per
        /// numcodice in negoziAbil. The batch is replayed only if it affected rows, so an empty
        /// negoziAbil for an operator with no previous rows is not replayed. Errors are rethrown.
        /// </summary>
        public void salvaNegoziOperatore(string idOper, DataTable negoziAbil)
        {
            MySqlConnection conn = null;
            string query = "";
            int ok = 0;
            bool ret = false;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                query = "delete from operatori_negozi where idoperatore='" + testoSql(idOper) + "';";
                for (int i = 0; i < negoziAbil.Rows.Count; i++ )
                {
                    string numCentro = negoziAbil.Rows[i]["numcodice"].ToString();
                    query = query + "insert into operatori_negozi(idoperatore,numcodice) values ('" + testoSql(idOper) + "','" + testoSql(numCentro) + "');";
                }

                MySqlCommand cmd = new MySqlCommand(query, conn);
                ok = cmd.ExecuteNonQuery();
                if (ok > 0)
                {
                    ret = true;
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
                conn.Close();
            }
            if (ret)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
        }

        /// <summary>
        /// Deletes an operator by id with escaped text and replays the same text only when the
        /// master delete removed something. It returns the affected count, which is 0 after an
        /// error.
        /// </summary>
        public long cancellaDipendente(String strIdD)
        {
            MySqlConnection conn = null;
            string query = "";
            long ok = 0;
            bool ret = false;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);


                query = "delete from operatori where idDip='" + testoSql(strIdD) + "'";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                ok = cmd.ExecuteNonQuery();
                if (ok > 0)
                {
                    ret = true;
                }

                cmd.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            if (ret)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
            return ok;
        }

        /// <summary>
        /// Deletes the operator whose id is in the id field, with a bound parameter. Nothing is
        /// replayed through scriviSqlInLocale here, and errors give 0.
        /// </summary>
        public long cancellaOperatore()
        {
            MySqlConnection conn = null;
            string query = "";
            long ok = 0;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                query = "delete from operatori where idDip=@idDip";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@idDip", id);
                ok = cmd.ExecuteNonQuery();

                cmd.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return ok;
        }

        /// <summary>
        /// Companies linked to the operator through operatori_aziende, limited to active stores,
        /// one row per company. idazienda is a counter from the user variable set in the same
        /// batch: the first row gets 1001, the second 1002. cod_azienda holds the company code and
        /// azienda holds ragionesociale.
        /// </summary>
        public DataTable caricaAziendeAbilitate(string strIdDip)
        {
            MySqlConnection conn = null;
            DataTable dtAz = new DataTable();
            string queryOp = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);


                queryOp = "SET @rownr=1000;SELECT @rownr:= @rownr + 1 AS idazienda,o.iddip as iddip, d.azienda as cod_azienda,d.ragionesociale as azienda,d.codicesdi_azienda,d.pec_azienda from daticentri as d join operatori_aziende as o on d.azienda=o.azienda where attivo='SI' and idDip=@idDip group by azienda";

                MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                cmdOp.SelectCommand.Parameters.AddWithValue("@idDip", strIdDip);
                dtAz.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdOp.Fill(dtAz);
                cmdOp.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dtAz;
        }

        /// <summary>
        /// Same column shape as caricaAziendeAbilitate, so carica_tabella_daticentri_abilitati can
        /// use either one. It returns every company in daticentri, active only unless
        /// visualizza_negozichiusi is true. The iddip column just echoes strIdAmm.
        /// </summary>
        public DataTable caricaAziendeAmministratore(string strIdAmm, Boolean visualizza_negozichiusi)
        {
            MySqlConnection conn = null;
            DataTable dtAz = new DataTable();
            string queryOp = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);


                queryOp = "SET @rownr=1000;SELECT distinct (@idAmm) as iddip,  @rownr:= @rownr + 1 AS idazienda, azienda as cod_azienda,ragionesociale  as azienda,codicesdi_azienda,pec_azienda from daticentri ";
                if (!visualizza_negozichiusi) queryOp += "where attivo='SI'";
                queryOp += " group by cod_azienda";

                MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                cmdOp.SelectCommand.Parameters.AddWithValue("@idAmm", strIdAmm);
                dtAz.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdOp.Fill(dtAz);
                cmdOp.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dtAz;
        }

        public DataTable caricaDtAziende()
        {
            MySqlConnection conn = null;
            DataTable dtAz = new DataTable();
            string queryOp = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                // Active companies, plus companies whose stores are all inactive. UNION drops
                // duplicate rows, and a company with both kinds of store appears only in the first
                // part.
                queryOp ="Select distinct azienda,ragionesociale,attivo from daticentri where attivo='SI'";
                queryOp += " UNION SELECT azienda,ragionesociale,attivo from daticentri where attivo = 'NO' and azienda not in (Select  azienda from daticentri where attivo = 'SI'  )";
                queryOp += " order by ragionesociale ";

                MySqlDataAdapter cmdOp = new MySqlDataAdapter(queryOp, conn);
                dtAz.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdOp.Fill(dtAz);
                cmdOp.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dtAz;
        }
        /// <summary>
        /// Adds one company link for an operator. Failures are rethrown.
        /// </summary>
        public void inserisciAzienda(string strIdDip, string strCodAz, string strAzienda)
        {
            MySqlConnection conn = null;
            string query = "";
            int ok = 0;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                query = "insert into operatori_aziende(idDip,cod_azienda,azienda) values(@idDip,@cod_azienda,@azienda)";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@idDip", strIdDip);
                cmd.Parameters.AddWithValue("@cod_azienda", strCodAz);
                cmd.Parameters.AddWithValue("@azienda", strAzienda);
                ok = cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Adds one store link for an operator. Failures are rethrown.
        /// </summary>
        public void inserisciPDV(string strIdDip, string numcodice)
        {
            MySqlConnection conn = null;
            string query = "";
            int ok = 0;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                query = "insert into operatori_negozi(idoperatore,numcodice) values(@idoperatore,@numcodice)";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@idoperatore", strIdDip);
                cmd.Parameters.AddWithValue("@numcodice", numcodice);
                ok = cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Replaces both company and store links of an operator. It deletes the old rows and then
        /// inserts one row per list entry, with cod_azienda and azienda both set to the same value.
        /// The statements run separately with no replay, and errors propagate to the caller.
        /// </summary>
        public void inserisci_aziende_pdv_operatore(string idoperatore, List<string> aziende, List<string> negozi)
        {

            try
            {

                MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                // Bound once so that it serves both delete statements. The loops clear and rebind
                // it because they add their own parameters.
                cmd.Parameters.AddWithValue("@iddip", idoperatore);

                cmd.CommandText = "delete from operatori_aziende where iddip=@iddip";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "delete from operatori_negozi where idoperatore=@iddip";
                cmd.ExecuteNonQuery();

                foreach (string azienda in aziende)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@iddip", idoperatore);
                    cmd.Parameters.AddWithValue("@azienda", azienda);
                    cmd.CommandText = "insert into operatori_aziende(iddip,cod_azienda,azienda) values(@iddip,@azienda,@azienda);";
                    cmd.ExecuteNonQuery();
                }

                foreach(string negozio in negozi)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@iddip", idoperatore);
                    cmd.Parameters.AddWithValue("@numcodice", negozio);
                    cmd.CommandText = "insert into operatori_negozi(idoperatore,numcodice) values(@iddip,@numcodice);";
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }
            catch(Exception ex)
            {
                throw ex;
            }


        }


        /// <summary>
        /// The result is an error flag, not a success flag. It is true only when an exception
        /// occurred, and deleting zero rows still returns false.
        /// </summary>
        public Boolean cancellaAziendeDip(String strIdDip)
        {
            MySqlConnection conn = null;
            string query = "";
            int ok = 0;
            Boolean ret = false;
            Boolean err = false;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);


                query = "delete from operatori_aziende where idDip=@idDip";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@idDip", strIdDip);
                ok = cmd.ExecuteNonQuery();
                if (ok > 0)
                {
                    ret = true;
                }

                cmd.Dispose();

            }
            catch (Exception ex)
            {
                err = true;
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return err;
        }

        /// <summary>
        /// Same error-flag convention as cancellaAziendeDip: true only when an exception occurred.
        /// </summary>
        public Boolean cancellapdvDip(String strIdDip)
        {
            MySqlConnection conn = null;
            string query = "";
            int ok = 0;
            Boolean ret = false;
            Boolean err = false;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);


                query = "delete from operatori_negozi where idoperatore=@idoperatore";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@idoperatore", strIdDip);
                ok = cmd.ExecuteNonQuery();
                if (ok > 0)
                {
                    ret = true;
                }

                cmd.Dispose();

            }
            catch (Exception ex)
            {
                err = true;
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return err;
        }



        public DataTable dammi_elenco_dipendenti(string strNomeC, string inServizio)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string query = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                // "where 1=1" lets every optional filter start with "and". An empty strNomeC or
                // inServizio leaves that filter out.
                query = "select IDdip,concat(nome,' ',cognome) as dipendente,magazzino from operatori where 1=1";
                if (!strNomeC.Equals(""))
                {
                    query = query + " and magazzino=@magazzino";
                }
                if (!inServizio.Equals(""))
                {
                    query = query + " and inservizio=@inservizio";
                }
                query = query + " order by nome,cognome";
                MySqlDataAdapter cmd = new MySqlDataAdapter(query, conn);
                cmd.SelectCommand.Parameters.AddWithValue("@magazzino", strNomeC);
                cmd.SelectCommand.Parameters.AddWithValue("@inservizio", inServizio);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmd.Fill(dt);
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public DataTable dammi_elenco_operatori(string strNomeC)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string query = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                // Rows whose inservizio is NULL are also excluded, because NULL <> 'NO' is not
                // true in SQL.
                query = "select IDdip,concat(nome,' ',cognome) as dipendente,magazzino from operatori where inservizio<>'NO'";
                if (!strNomeC.Equals(""))
                {
                    query = query + " and magazzino=@magazzino";
                }
                query = query + " order by nome,cognome";
                MySqlDataAdapter cmd = new MySqlDataAdapter(query, conn);
                cmd.SelectCommand.Parameters.AddWithValue("@magazzino", strNomeC);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmd.Fill(dt);
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Builds one combined timesheet table. Each store (every store when strIdC is "0") gets a
        /// caption row holding its name, followed by the rows that Dipendenti.dtOrariDip reads from
        /// that store's database. A store that fails still keeps its caption row. Example: two
        /// stores with 3 and 0 entries give 1+3+1 = 5 rows.
        /// </summary>
        public DataTable CaricaOrariDipendenti(DateTime dtDataDa, DateTime dtDataA, string strIdC, string strIdD)
        {
            MySqlConnection conn = null;
            DataTable dtCentri = new DataTable();
            DataTable dtCover = new DataTable();
            DataRow r;
            string queryCentri = "";

            try
            {
                dtCover.Columns.Add("idDip");
                dtCover.Columns.Add("centro");
                dtCover.Columns.Add("dipendente");
                dtCover.Columns.Add("data");
                dtCover.Columns.Add("orain");
                dtCover.Columns.Add("oraout");
                dtCover.Columns.Add("totale");
                dtCover.Columns.Add("totale_date");

                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                // In MySQL, "where 1" is always true, so the optional numcodice filter can be
                // added with "and".
                queryCentri = "select * from daticentri where 1 ";
                if (!strIdC.Equals("0"))
                {
                    queryCentri = queryCentri + " and numcodice=@numcodice";
                }
                queryCentri = queryCentri + " order by nomeCentro";
                MySqlDataAdapter cmdCentri = new MySqlDataAdapter(queryCentri, conn);
                cmdCentri.SelectCommand.Parameters.AddWithValue("@numcodice", strIdC);
                dtCentri.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmdCentri.Fill(dtCentri);
                cmdCentri.Dispose();

                for (int i = 0; i < dtCentri.Rows.Count; i++)
                {
                    r = dtCover.NewRow();
                    r["idDip"] = "";
                    r["centro"] = dtCentri.Rows[i]["nomeCentro"];
                    // Caption rows are the ones with an empty idDip and a non-empty centro; data
                    // rows have centro set to "".
                    r["dipendente"] = "Dipendente";
                    r["data"] = "Data";
                    r["orain"] = "Ora ingresso";
                    r["oraout"] = "Ora uscita";
                    r["totale"] = "Totale";
                    dtCover.Rows.Add(r);

                    Dipendenti dipendenti;
                    DataTable dt = new DataTable();
                    dipendenti = new Dipendenti(dtCentri.Rows[i]["iplocal"].ToString(), dtCentri.Rows[i]["Nomedb"].ToString());

                    try
                    {
                        dt = dipendenti.dtOrariDip(dtDataDa, dtDataA, strIdD);
                        for (int k = 0; k < dt.Rows.Count; k++)
                        {
                            r = dtCover.NewRow();
                            r["idDip"] = dt.Rows[k]["IDd"];
                            r["centro"] = "";
                            r["dipendente"] = dt.Rows[k]["dip"];
                            r["data"] = dt.Rows[k]["dataO"];
                            r["orain"] = dt.Rows[k]["oraE"];
                            r["oraout"] = dt.Rows[k]["oraU"];
                            r["totale"] = dt.Rows[k]["totale"];
                            r["totale_date"] = dt.Rows[k]["totale_date"];
                            dtCover.Rows.Add(r);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    dipendenti = null;


                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dtCover;
        }

        /// <summary>
        /// Loads one operator by idDip into the fields, turning NULL columns into "". The magazzino
        /// column goes to centroRiferim. esiste is set to false when no row matches, and errors are
        /// rethrown.
        /// </summary>
        public void getOperatoreById(string id_o)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string queryOp = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                queryOp = "select * from operatori where idDip=@idDip";

                MySqlCommand cmdOp = new MySqlCommand(queryOp, conn);
                cmdOp.Parameters.AddWithValue("@idDip", id_o);
                MySqlDataReader myReader = cmdOp.ExecuteReader();
                if (myReader.HasRows == true)
                {
                    myReader.Read();
                    esiste = true;
                    // IsDBNull is tested first because DBNull.ToString() gives "", while a missing
                    // value has to be explicit for fields that start as "".
                    id = (Convert.IsDBNull(myReader["idDip"]) == true) ? "" : Convert.ToString(myReader["idDip"]?.ToString());
                    matricola = (Convert.IsDBNull(myReader["matricola"]) == true) ? "" : Convert.ToString(myReader["matricola"]?.ToString());
                    nome = (Convert.IsDBNull(myReader["nome"]) == true) ? "" : Convert.ToString(myReader["nome"]?.ToString());
                    cognome = (Convert.IsDBNull(myReader["cognome"]) == true) ? "" : Convert.ToString(myReader["cognome"]?.ToString());
                    user = (Convert.IsDBNull(myReader["user"]) == true) ? "" : Convert.ToString(myReader["user"]?.ToString());
                    password = (Convert.IsDBNull(myReader["password"]) == true) ? "" : Convert.ToString(myReader["password"]?.ToString());
                    interno = (Convert.IsDBNull(myReader["interno"]) == true) ? "" : Convert.ToString(myReader["interno"]?.ToString());
                    id_device = (Convert.IsDBNull(myReader["id_device"]) == true) ? "" : Convert.ToString(myReader["id_device"]?.ToString());
                    mansione = (Convert.IsDBNull(myReader["mansione"]) == true) ? "" : Convert.ToString(myReader["mansione"]?.ToString());
                    centroRiferim = (Convert.IsDBNull(myReader["magazzino"]) == true) ? "" : Convert.ToString(myReader["magazzino"]?.ToString());
                    inServizio = (Convert.IsDBNull(myReader["inservizio"]) == true) ? "" : Convert.ToString(myReader["inservizio"]?.ToString());
                    monteOre = (Convert.IsDBNull(myReader["monteore"]) == true) ? "" : Convert.ToString(myReader["monteore"]?.ToString());
                }
                else
                {
                    esiste = false;
                }
                // The reader must be closed before the connection is reused, because the
                // connection allows only one open reader.
                myReader.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Looks up an operator by the matricola column. It fills the same fields as
        /// getOperatoreById except user, then appends that operator's full daticentri store rows to
        /// negozi_abilitati. Errors are rethrown.
        /// </summary>
        public void getOperatoreBynumtel(string numerotelefono)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string queryOp = "";
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                queryOp = "select * from operatori where matricola=@matricola";

                MySqlCommand cmdOp = new MySqlCommand(queryOp, conn);
                cmdOp.Parameters.AddWithValue("@matricola", numerotelefono);
                MySqlDataReader myReader = cmdOp.ExecuteReader();
                if (myReader.HasRows == true)
                {
                    myReader.Read();
                    esiste = true;
                    id = (Convert.IsDBNull(myReader["idDip"]) == true) ? "" : Convert.ToString(myReader["idDip"]?.ToString());
                    matricola = (Convert.IsDBNull(myReader["matricola"]) == true) ? "" : Convert.ToString(myReader["matricola"]?.ToString());
                    nome = (Convert.IsDBNull(myReader["nome"]) == true) ? "" : Convert.ToString(myReader["nome"]?.ToString());
                    cognome = (Convert.IsDBNull(myReader["cognome"]) == true) ? "" : Convert.ToString(myReader["cognome"]?.ToString());
                    password = (Convert.IsDBNull(myReader["password"]) == true) ? "" : Convert.ToString(myReader["password"]?.ToString());
                    interno = (Convert.IsDBNull(myReader["interno"]) == true) ? "" : Convert.ToString(myReader["interno"]?.ToString());
                    id_device = (Convert.IsDBNull(myReader["id_device"]) == true) ? "" : Convert.ToString(myReader["id_device"]?.ToString());
                    mansione = (Convert.IsDBNull(myReader["mansione"]) == true) ? "" : Convert.ToString(myReader["mansione"]?.ToString());
                    centroRiferim = (Convert.IsDBNull(myReader["magazzino"]) == true) ? "" : Convert.ToString(myReader["magazzino"]?.ToString());
                    inServizio = (Convert.IsDBNull(myReader["inservizio"]) == true) ? "" : Convert.ToString(myReader["inservizio"]?.ToString());
                    monteOre = (Convert.IsDBNull(myReader["monteore"]) == true) ? "" : Convert.ToString(myReader["monteore"]?.ToString());
                }
                else
                {
                    esiste = false;
                }
                // Closing the reader here is needed before the adapter below runs another query on
                // the same connection.
                myReader.Close();

                queryOp = "select d.* from daticentri as d join operatori_negozi as o on d.numcodice=o.numcodice where o.idoperatore=@idoperatore";
                MySqlDataAdapter cmdOp2 = new MySqlDataAdapter(queryOp, conn);
                // Uses the id just read, so the store rows belong to the operator found by
                // matricola.
                cmdOp2.SelectCommand.Parameters.AddWithValue("@idoperatore", id);
                cmdOp2.Fill(negozi_abilitati);

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }
}
