/*
 * Keeps one contact record in public fields and runs MySQL statements for it against a master
 * database (connect_master on ip_server) or a per-shop database (connect_shop with a database
 * name). The class loads, searches, inserts, updates and deletes contacts, and manages the phone
 * blacklist, phone-operator checks, the contact state history and the CRM work-state lookup table.
 * Load methods fill the instance fields. modificaContatto, modificaContatto_daCRMLavorazione,
 * cancella_contatto, elimina_da_blacklist and modificaContatto_blocco_e_scadenza then read those
 * fields, so a load or a manual field assignment must come first. After a successful write on the
 * server, many methods pass the same SQL text, or a rebuilt copy carrying the generated id, to
 * DB_Utility.scriviSqlInLocale. Each method opens its own connection and closes it on its normal
 * path.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using LanneVanConnection;

namespace AlraLix
{
    /// <summary>
    /// The instance fields mirror columns of the contatti table. Several names differ from their
    /// column: abilita_sms is abilita_whatsapp, note is note_contatto, ck1 to ck5 are check1 to
    /// check5, and idoperatore_c, operatore_c and note_operatore_c are idoperatore, operatore and
    /// note_operatore. Text fields default to empty rather than null, so the Equals("") tests in
    /// the write methods work on a fresh instance.
    /// </summary>
    public class contatti
    {
        /// <summary>
        /// id and idcentro together select a contact row. Every where clause on contatti in this
        /// class filters on both, so two rows with the same id in different centres are distinct
        /// contacts.
        /// </summary>
        public string id = "";
        public string idcentro = "";
        public string nome = "";
        public string cognome = "";
        public string telefono = "";
        public string cellulare = "";
        public string email = "";
        /// <summary>
        /// Read from and written to the abilita_whatsapp column. The load methods reduce any
        /// non-zero value to 1.
        /// </summary>
        public int abilita_sms = 0;
        public int abilita_email = 0;
        public string indirizzo = "";
        public string localita = "";
        public string cap = "";
        public string prov = "";
        public string pi = "";
        public string cf = "";
        public string luogo_nascita = "";
        /// <summary>
        /// Holds either dd/MM/yyyy text produced by the load methods or an empty string.
        /// modificaContatto turns empty into NULL and parses anything else with Convert.ToDateTime.
        /// </summary>
        public string data_nascita = "";
        public string note = "";
        /// <summary>
        /// check1 to check5 flags, stored here as 0 or 1 after loading. modificaContatto writes
        /// them back as quoted numbers.
        /// </summary>
        public int ck1 = 0;
        public int ck2 = 0;
        public int ck3 = 0;
        public int ck4 = 0;
        public int ck5 = 0;
        public string dataprivacy_c = "";
        public int statoprivacy_c = 0;
        public string id_cliente_sms_privacy = "";
        public string browser_privacy = "";
        public string ip_privacy = "";
        /// <summary>
        /// Recall date as dd/MM/yyyy text, or empty when the column is NULL or could not be
        /// converted while loading.
        /// </summary>
        public string dataRicontatto = "";
        /// <summary>
        /// Written to the fidelity_card column by modificaContatto. Loaded as empty when NULL.
        /// </summary>
        public int contatto_rapido = 0;  //questo campo se è a 1 vuol dire che il contatto è stato inserito manualmente dalla videata della ricerca contatti
        public string fidelity_card = "";
        /// <summary>
        /// These three fields come from the idoperatore, operatore and note_operatore columns and
        /// are written back only by modificaContatto.
        /// </summary>
        public string idoperatore_c = "";
        public string operatore_c = "";
        public string note_operatore_c = "";

        /// <summary>
        /// Set only by the three-argument constructor. When it is non-null, cancella_contatto also
        /// deletes the contact in the shop database named by its nomedb field and passes its
        /// ip_remoto to DB_Utility.scriviInSql.
        /// </summary>
        daticentri obj_magazzino = null;
        /// <summary>
        /// Host used by every connect_master call and, in several methods, also by connect_shop
        /// together with a database name.
        /// </summary>
        string ip_server = "localhost";
        /// <summary>
        /// Handed to each DB_Utility created here. It stays null when the one-argument constructor
        /// is used.
        /// </summary>
        DataTable elenco_negozi = null;

        /// <summary>
        /// Stores the host, the shop list and the shop descriptor. The last one decides whether
        /// cancella_contatto works on one database or two.
        /// </summary>
        public contatti(string ip_server, DataTable elenco_negozi, daticentri obj_daticenti)
        {
            this.ip_server = ip_server;
            this.elenco_negozi = elenco_negozi;
            this.obj_magazzino = obj_daticenti;
        }
        //costruttore usato per l'angolo aziendale dove non bisogna scrivere il transito, ma solo l'anagrafica recuperata negozio per negozio
        public contatti(string ip_server)
        {
            // obj_magazzino and elenco_negozi keep their null defaults here. cancella_contatto
            // therefore takes its single-database branch, and every DB_Utility receives a null
            // shop list.
            this.ip_server = ip_server;
        }

        /// <summary>
        /// Turns null into an empty string, so the concatenated statements write '' instead of
        /// failing. Other text goes through MySqlHelper.EscapeString, which escapes characters such
        /// as the single quote so the value can sit inside the single-quoted literals that callers
        /// build.
        /// </summary>
        private static string escape_sql(string valore)
        {
            return valore == null ? "" : MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// Fills the fields from the contatti row matching id and idcentro. If no row matches, the
        /// loop never runs and every field keeps its previous value, including id and idcentro. If
        /// several rows match, the last one read wins.
        /// </summary>
        public void carica_contatto(string id, string idcentro)
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();

            string query = "select * from contatti where id=@id and idcentro=@idcentro";
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@id", id);
            cmd.Parameters.AddWithValue("@idcentro", idcentro);
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The key fields are copied from the arguments, not the row, and only once a row
                // is found. A failed lookup therefore does not change the identity of the object.
                this.id = id;
                this.idcentro = idcentro;
                this.nome = Convert.IsDBNull(reader["nome"]) ? "" : Convert.ToString(reader["nome"]);
                this.cognome = Convert.IsDBNull(reader["cognome"]) ? "" : Convert.ToString(reader["cognome"]);
                this.telefono = Convert.IsDBNull(reader["telefono"]) ? "" : Convert.ToString(reader["telefono"]);
                this.cellulare = Convert.IsDBNull(reader["cellulare"]) ? "" : Convert.ToString(reader["cellulare"]);
                this.email = Convert.IsDBNull(reader["email"]) ? "" : Convert.ToString(reader["email"]);
                this.indirizzo = Convert.IsDBNull(reader["indirizzo"]) ? "" : Convert.ToString(reader["indirizzo"]);
                this.localita = Convert.IsDBNull(reader["localita"]) ? "" : Convert.ToString(reader["localita"]);
                this.cap = Convert.IsDBNull(reader["cap"]) ? "" : Convert.ToString(reader["cap"]);
                this.prov = Convert.IsDBNull(reader["prov"]) ? "" : Convert.ToString(reader["prov"]);
                this.pi = Convert.IsDBNull(reader["pi"]) ? "" : Convert.ToString(reader["pi"]);
                this.cf = Convert.IsDBNull(reader["cf"]) ? "" : Convert.ToString(reader["cf"]);
                this.luogo_nascita = Convert.IsDBNull(reader["luogo_nascita"]) ? "" : Convert.ToString(reader["luogo_nascita"]);
                this.note = Convert.IsDBNull(reader["note_contatto"]) ? "" : Convert.ToString(reader["note_contatto"]);
                // A stored date such as 7 March 1985 becomes "07/03/1985". NULL becomes an empty
                // string.
                this.data_nascita = Convert.IsDBNull(reader["data_nascita"]) ? "" : Convert.ToDateTime(reader["data_nascita"]).ToString("dd/MM/yyyy");
                // Only the text columns are guarded with IsDBNull. Convert.ToInt32 on a NULL in
                // this or the following flag columns throws InvalidCastException, which ends the
                // load.
                this.abilita_sms = Convert.ToInt32(reader["abilita_whatsapp"]) == 0 ? 0 : 1;
                this.abilita_email = Convert.ToInt32(reader["abilita_email"]) == 0 ? 0 : 1;
                this.ck1 = Convert.ToInt32(reader["check1"]) == 0 ? 0 : 1;
                this.ck2 = Convert.ToInt32(reader["check2"]) == 0 ? 0 : 1;
                this.ck3 = Convert.ToInt32(reader["check3"]) == 0 ? 0 : 1;
                this.ck4 = Convert.ToInt32(reader["check4"]) == 0 ? 0 : 1;
                this.ck5 = Convert.ToInt32(reader["check5"]) == 0 ? 0 : 1;

                // Reset first so that a conversion failure in the try block leaves the field empty
                // rather than holding the value from an earlier load.
                this.dataRicontatto = "";
                // Any exception while converting the recall date is ignored so the rest of the row
                // still loads.
                try
                {
                    this.dataRicontatto = Convert.IsDBNull(reader["data_ricontatto"]) ? "" : Convert.ToDateTime(reader["data_ricontatto"]).ToString("dd/MM/yyyy");
                }
                catch (Exception)
                {
                }
                this.contatto_rapido = Convert.ToInt32(reader["contatto_rapido"]) == 0 ? 0 : 1;
                this.fidelity_card = Convert.IsDBNull(reader["fidelity_card"]) ? "" : Convert.ToString(reader["fidelity_card"]);

                this.idoperatore_c = Convert.IsDBNull(reader["idoperatore"]) ? "" : Convert.ToString(reader["idoperatore"]);
                this.operatore_c = Convert.IsDBNull(reader["operatore"]) ? "" : Convert.ToString(reader["operatore"]);
                this.note_operatore_c = Convert.IsDBNull(reader["note_operatore"]) ? "" : Convert.ToString(reader["note_operatore"]);
            }

            // The reader must be closed before the connection. Nothing closes either one if a
            // conversion above throws.
            reader.Close();
            conn.Close();
        }

        /// <summary>
        /// Updates cf, nome, cognome, cellulare, email, the two consent flags, the recall date, the
        /// note and the privacy state and date for the given key. Null strings become "" and the
        /// integers become their decimal text. Statement.crea_update receives the table name and
        /// the column list, and this method appends the parameterised key filter. The result is
        /// true once the command runs without an exception, even if no row matched. Any exception
        /// yields false and is not logged or rethrown.
        /// </summary>
        public Boolean aggiorna_contatto(string id, string idcentro, string cf, string nome, string cognome, string cell, string email, int abilita_sms,
            int abilita_mail, string data_ricontatto, string note, int stato_privacy, string data_privacy)
        {
            Boolean ok = false;

            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();

                List<Statement> colonne = new List<Statement>();
                string inserimento = "";

                // Each Statement carries the value, the target column and the type that
                // crea_update is given for that column. The two date columns are passed as
                // typeof(DateTime) and stato_privacy as typeof(int).
                colonne.Add(new Statement(cf ?? "", "cf", typeof(string)));
                colonne.Add(new Statement(nome ?? "", "nome", typeof(string)));
                colonne.Add(new Statement(cognome ?? "", "cognome", typeof(string)));
                colonne.Add(new Statement(cell ?? "", "cellulare", typeof(string)));
                colonne.Add(new Statement(email ?? "", "email", typeof(string)));
                // The flags arrive as int and are appended to "" to get their text, so 1 becomes
                // "1".
                colonne.Add(new Statement(abilita_mail + "", "abilita_email", typeof(string)));
                colonne.Add(new Statement(abilita_sms + "", "abilita_whatsapp", typeof(string)));                
                colonne.Add(new Statement(data_ricontatto ?? "", "data_ricontatto", typeof(DateTime)));
                colonne.Add(new Statement(note ?? "", "note_contatto", typeof(string)));
                colonne.Add(new Statement(stato_privacy + "", "stato_privacy", typeof(int)));
                colonne.Add(new Statement(data_privacy ?? "", "data_privacy", typeof(DateTime)));
                // crea_update supplies the start of the statement for table contatti. The key
                // filter is appended as parameters so id and idcentro are bound, not concatenated.
                inserimento = new Statement().crea_update("contatti", colonne);
                inserimento += " where id=@id and idcentro=@idcentro";
                cmd.CommandText = inserimento;
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@idcentro", idcentro);
                // The affected-row count is not read. A key that matches nothing still reaches ok
                // = true.
                cmd.ExecuteNonQuery();                
                conn.Close();
                ok = true;
                return ok;
            }
            catch (Exception)
            {
                ok = false;
            }
            return ok;
        }

        

        /// <summary>
        /// Archives and deletes the contact identified by the current id and idcentro fields, so
        /// the contact must be loaded first. The row is copied into contatti_cancellati with now()
        /// and the operator, then deleted from contatti under a master transaction. If
        /// obj_magazzino is set, the row is also deleted in the shop database under a second
        /// transaction and the statement goes to DB_Utility.scriviInSql; otherwise it goes to
        /// scriviSqlInLocale. Any failure is logged, both transactions are rolled back, and the
        /// exception is rethrown.
        /// </summary>
        public Boolean cancella_contatto(string operatore)
        {
            ArrayList statement_list = new ArrayList();
            DB_Utility dbUtil = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection conn = null;
            MySqlConnection conn_new = null;
            string query = "";
            int resp = -1;
            Boolean ok = false;
            
            MySqlTransaction trans = null;
            MySqlTransaction trans_new = null;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // The archive insert and the delete run in the same transaction, so a failed
                // delete also undoes the archive copy.
                trans = conn.BeginTransaction();
                // Only the listed personal, consent and check columns are archived. The deletion
                // time comes from now() on the server, and the operator is bound as a parameter.
                query = "insert into contatti_cancellati (id,idcentro,nome,cognome,telefono,cellulare,email,indirizzo,localita,cap,prov,pi,cf,luogo_nascita";
                query += ",data_nascita,note_contatto,abilita_whatsapp,abilita_email,check1,check2,check3,check4,check5,data_cancellazione,operatore)";
                query += " select id,idcentro,nome,cognome,telefono,cellulare,email,indirizzo,localita,cap,prov,pi,cf,luogo_nascita,data_nascita,note_contatto,";
                query += "abilita_whatsapp,abilita_email,check1,check2,check3,check4,check5,now(),@operatore from contatti where id=@id and idcentro=@idcentro";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@operatore", operatore);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@idcentro", idcentro);
                // If no contact matches, the insert copies zero rows and the method still goes on
                // to the delete.
                resp = cmd.ExecuteNonQuery();

                // The shop connection and its transaction are opened before any delete, so both
                // transactions exist before either side changes data.
                if (obj_magazzino != null)
                {
                    conn_new = new Connessione().connect_shop(ip_server, obj_magazzino.nomedb);
                    trans_new = conn_new.BeginTransaction();
                }

                //cancello l'anagrafica del contatto
                query = "delete from contatti where id='" + escape_sql(id) + "' and idcentro='" + escape_sql(idcentro) + "'";
                cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                MySqlCommand cmd2 = null;
                //lo faccio se il contatto è stato vendita e ho una connessione dedicata
                if (obj_magazzino != null)
                {
                    // Runs on the shop connection. This delete is not committed until
                    // trans_new.Commit below.
                    cmd2 = new MySqlCommand(query, conn_new);
                    cmd2.ExecuteNonQuery();


                    // Receives the same delete text, the master transaction and the shop's remote
                    // address.
                    dbUtil.scriviInSql(query, trans, obj_magazzino.ip_remoto);
                }

                // The master commit comes first, then the shop commit. A failure between the two
                // leaves the master delete committed.
                trans.Commit();
                cmd.Dispose();

                //lo faccio se il contatto è stato vendita e ho una connessione dedicata
                if (obj_magazzino != null)
                {
                    // With a shop descriptor, the shop transaction is committed here. Without one,
                    // the delete text goes to scriviSqlInLocale instead, after the master commit.
                    trans_new.Commit();
                    cmd2.Dispose();
                }
                else
                    dbUtil.scriviSqlInLocale(query);
                ok = true;
            }
            catch (Exception ex)
            {
                // The message is written to standard error before rollback. The connections are
                // closed here and again in the finally block.
                System.Console.Error.WriteLine(ex.Message);
                if (trans != null) trans.Rollback();
                if (trans_new != null) trans_new.Rollback();
                if (conn != null) conn.Close();
                if (conn_new != null) conn_new.Close();
                throw ex;
            }
            finally
            {
                if (conn != null) conn.Close();
                if (conn_new != null) conn_new.Close();
            }
            return ok;
        }


        /// <summary>
        /// Inserts the number into contatti_blacklist with the operator and now() as the start
        /// date, and reports whether a row was written. The local copy of the same insert is
        /// written only after the server insert succeeded and its connection was closed. Exceptions
        /// are logged and rethrown.
        /// </summary>
        public Boolean aggiungi_a_blacklist(string operatore, string numero)
        {
            MySqlConnection conn = null;
            string query = "";
            Boolean ok = false;
            int resp = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Both values are escaped and concatenated because the same text is later passed
                // to scriviSqlInLocale.
                query = "insert into contatti_blacklist(ntelefono,operatore,data_dal) values('" + escape_sql(numero) + "','" + escape_sql(operatore) + "',now())";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                // One inserted row gives resp 1 and ok true.
                if (resp != 0)
                {
                    ok = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            if (ok)
            {
                //scrivo in locale in caso di down
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
            }

            return ok;
        }

        /// <summary>
        /// Removes the blacklist entries whose number equals the current cellulare field, not a
        /// parameter, so a load method or an assignment must set cellulare first. An empty
        /// cellulare removes only rows whose ntelefono is empty. Returns true when at least one row
        /// was deleted, and only then writes the local copy.
        /// </summary>
        public Boolean elimina_da_blacklist()
        {
            MySqlConnection conn = null;
            string query = "";
            Boolean ok = false;
            int resp = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // The comparison is exact equality, so "3471234567" does not remove
                // "+393471234567".
                query = " delete from contatti_blacklist  where ntelefono='"+escape_sql(cellulare)+"'";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                if (resp != 0)
                {
                    ok = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            if (ok)
            {
                //scrivo in locale in caso di down
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
            }

            return ok;
        }




        /// <summary>
        /// An empty num_tel returns the whole blacklist. Otherwise rows whose ntelefono contains
        /// num_tel are returned; "347" matches both "3471234567" and "0234712". A % or _ inside
        /// num_tel acts as a LIKE wildcard, and a null num_tel throws at Equals before the query
        /// runs.
        /// </summary>
        public DataTable dammi_blacklist(string num_tel)
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            DataTable dt = new DataTable();
            string sql = "select * from contatti_blacklist where 1=1";
            if (!num_tel.Equals("")) sql += " and ntelefono like @num_tel";
            MySqlDataAdapter da_query_ord = new MySqlDataAdapter(sql, conn);
            // The parameter is added even when the filter was not appended, and it is then not
            // used.
            da_query_ord.SelectCommand.Parameters.AddWithValue("@num_tel", "%" + num_tel + "%");
            da_query_ord.Fill(dt);
            conn.Close();
            return dt;
        }


        /// <summary>
        /// Same search pattern as dammi_blacklist, applied to numtel_operatori_verificati: an empty
        /// string returns every row, otherwise a substring match on ntelefono.
        /// </summary>
        public DataTable dammi_verifiche_operatoreTelefonico_(string num_tel)
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            DataTable dt = new DataTable();
            string sql = "select * from numtel_operatori_verificati where 1=1";
            if (!num_tel.Equals("")) sql += " and ntelefono like @num_tel";
            MySqlDataAdapter da_query_ord = new MySqlDataAdapter(sql, conn);
            da_query_ord.SelectCommand.Parameters.AddWithValue("@num_tel", "%" + num_tel + "%");
            da_query_ord.Fill(dt);
            conn.Close();
            return dt;
        }



        /// <summary>
        /// Replaces the check result stored for one number: the delete and the insert run as one
        /// command, so the table keeps a single row for num. The caller owns the connection; this
        /// method neither opens nor closes it. dataora is concatenated without quotes, so it must
        /// already be a SQL expression such as now() or a quoted literal. Exceptions are logged and
        /// rethrown.
        /// </summary>
        public bool insertVerificaOperatoreNumTel(string num, string operatore_originario, string operatore_attuale,string dataora,string status,
            string error_code,string error_text, string daImport,MySqlConnection connessione,string risposta_servizio)
        {
            string query = "";
            Boolean ok = false;
            int resp = 0;
            try
            {

                    MySqlCommand cmd = connessione.CreateCommand();
                    // Every value except dataora is bound as a parameter. The delete runs first so
                    // that an earlier row for the same number does not remain beside the new one.
                    query = "delete from numtel_operatori_verificati where ntelefono=@num;insert into numtel_operatori_verificati(ntelefono,oper_tel_origine,oper_tel_attuale,data_verifica_oper_tel,status,error_code,error_text,da_import,risposta_servizio ) values (@num,@operatore_originario,@operatore_attuale,"+dataora+",@status,@error_code,@error_text,@da_import,@risposta_servizio)";
                    cmd.CommandText = query;
                    cmd.Parameters.AddWithValue("@num", num);
                    cmd.Parameters.AddWithValue("@operatore_originario", operatore_originario);
                    cmd.Parameters.AddWithValue("@operatore_attuale", operatore_attuale);
                    cmd.Parameters.AddWithValue("@status", status);
                    cmd.Parameters.AddWithValue("@error_code", error_code);
                    cmd.Parameters.AddWithValue("@error_text", error_text);
                    cmd.Parameters.AddWithValue("@da_import", daImport);
                    cmd.Parameters.AddWithValue("@risposta_servizio", risposta_servizio);
                    resp = cmd.ExecuteNonQuery();

                    // The insert alone affects one row, so a successful run returns true.
                    if (resp != 0)
                    {
                        ok = true;
                    }
                    cmd.Dispose();

            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;

            }
            finally
            {
            }
            return ok;
        }

        /// <summary>
        /// Returns, from the shop database at ip and nomedb, the contacts whose data_ricontatto
        /// lies between now() and the day gg_ricontatto days after today. With gg_ricontatto = 7 on
        /// the 10th of a month, the upper bound is the 17th as yyyyMMdd text. A negative value puts
        /// the upper bound before now(), so the result is empty. Every row gets an extra pdv column
        /// holding the passed label, so the tables from several shops can be merged. Errors are
        /// swallowed and give an empty or partial table.
        /// </summary>
        public DataTable getContatti_daRicontattare_scadenza(int gg_ricontatto,string ip,string nomedb,string pdv)
        {
            DataTable dt = new DataTable();
            DateTime localDate = DateTime.Today.AddDays(gg_ricontatto);
            // DateTime.Today is midnight, and yyyyMMdd keeps only the day, so the time of day does
            // not enter the bound.
            string yyymmdd = localDate.ToString("yyyyMMdd");


            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            try
            {
                // @pdv is bound as a parameter and returned as a constant column, which tags each
                // row with its shop.
                string sql = "select *,@pdv as pdv from contatti where data_ricontatto>=now() and";
                sql += " data_ricontatto<='" + yyymmdd + "'";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@pdv", pdv);
                da.Fill(dt);
                
            }
            catch (Exception)
            {

            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Searches contatti in the shop database. Each non-empty text filter adds a substring LIKE
        /// condition, and each non-empty date adds an inclusive bound on data_ricontatto. With
        /// every argument empty, all contacts are returned. Rows carry the pdv label as an extra
        /// column. A null argument throws at Equals, and exceptions are rethrown after the
        /// connection is closed.
        /// </summary>
        public DataTable getContatti_daRicontattare_ricerca(string ip, string nomedb,string nome,string cognome,string cf,string cell,string note,
            string dataRicontattoDal, string dataRicontattoAl,string pdv)
        {
            DataTable dt = new DataTable();
            
            MySqlConnection conn = new Connessione().connect_shop(ip,nomedb);
            try
            {
                String lancio = "select *,@pdv as pdv from contatti where 1=1 "; 

                if (!nome.Equals(""))lancio += " and nome like @nome";
                if (!cognome.Equals("")) lancio += " and cognome like @cognome";
                if (!cell.Equals("")) lancio += " and cellulare like @cell";
                if (!cf.Equals("")) lancio += " and cf like @cf";
                if (!note.Equals("")) lancio += " and note_contatto like @note";

                // The date bounds are bound as the strings received, so their format must be one
                // MySQL can compare with data_ricontatto.
                if (!dataRicontattoDal.Equals("")) lancio += " and data_ricontatto>=@dataRicontattoDal";
                if (!dataRicontattoAl.Equals("")) lancio += " and data_ricontatto<=@dataRicontattoAl";

                MySqlDataAdapter da = new MySqlDataAdapter(lancio, conn);
                // All parameters are added whether or not their condition was appended. Unused
                // ones have no effect.
                da.SelectCommand.Parameters.AddWithValue("@pdv", pdv);
                da.SelectCommand.Parameters.AddWithValue("@nome", "%" + nome + "%");
                da.SelectCommand.Parameters.AddWithValue("@cognome", "%" + cognome + "%");
                da.SelectCommand.Parameters.AddWithValue("@cell", "%" + cell + "%");
                da.SelectCommand.Parameters.AddWithValue("@cf", "%" + cf + "%");
                da.SelectCommand.Parameters.AddWithValue("@note", "%" + note + "%");
                da.SelectCommand.Parameters.AddWithValue("@dataRicontattoDal", dataRicontattoDal);
                da.SelectCommand.Parameters.AddWithValue("@dataRicontattoAl", dataRicontattoAl);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }



        /// <summary>
        /// Returns every row of contatti on the master database, without filtering or ordering.
        /// Exceptions are rethrown after the connection is closed.
        /// </summary>
        public DataTable getContatti_ricerca()
        {
            DataTable dt = new DataTable();

            MySqlConnection conn = new Connessione().connect_master(ip_server);
            try
            {
                String lancio = "select * from contatti"; 

                
                MySqlDataAdapter da = new MySqlDataAdapter(lancio, conn);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }



        /// <summary>
        /// Returns the contatti_log_modifiche rows for one contact from the shop database at ip and
        /// nomedb. These are the rows written by insert_log_modifica_contatto.
        /// </summary>
        public DataTable getContatti_daRicontattare_Storico(string ip, string nomedb, string idcontatto, string idcentro_contatto)
        {
            DataTable dt = new DataTable();


            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            try
            {
                string sql = "select * from contatti_log_modifiche where id_contatto=@idcontatto and idcentro_contatto=@idcentro_contatto";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@idcontatto", idcontatto);
                da.SelectCommand.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto);
                da.Fill(dt);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }


        /// <summary>
        /// Writes the editable instance fields back to the master row keyed by the current id and
        /// idcentro. The statement is concatenated text because the same text goes to
        /// scriviSqlInLocale after a successful update. Returns true when the server reports at
        /// least one row. Exceptions, including date parse errors, are logged and rethrown.
        /// </summary>
        public bool modificaContatto()
        {
            MySqlConnection conn = null;
            string query = "";
            int resp = 0;
            bool ok = false;
            try
            {
                conn = new Connessione().connect_master(ip_server);        
                query = "update contatti set nome='" + escape_sql(this.nome) + "',cognome='" + escape_sql(this.cognome) + "',cellulare='" + escape_sql(this.cellulare) + "' ,email='" + escape_sql(this.email) + "'";
                query += ",indirizzo='" + escape_sql(this.indirizzo) + "',localita='" + escape_sql(this.localita) + "',cap='" + escape_sql(this.cap) + "' ,prov='" + escape_sql(this.prov) + "'";
                query += ",pi='" + escape_sql(this.pi) + "',cf='" + escape_sql(this.cf) + "'";
                // The flags are written as quoted numbers, for example abilita_whatsapp='1'.
                query += ",abilita_whatsapp='" + this.abilita_sms.ToString() + "',abilita_email='" + this.abilita_email.ToString() + "',note_contatto='" + escape_sql(this.note) + "'";
                query += ",luogo_nascita='" + escape_sql(this.luogo_nascita) + "'";
                // An empty data_nascita becomes NULL. Otherwise the dd/MM/yyyy text is parsed with
                // Convert.ToDateTime, which uses the current culture, and written as yyyyMMdd, so
                // "07/03/1985" becomes '19850307' under a day-first culture. Text that does not
                // parse throws FormatException before the update runs.
                if (this.data_nascita.Equals("")) query += ",data_nascita=null";else  query += ",data_nascita='" + Convert.ToDateTime(this.data_nascita).ToString("yyyyMMdd") + "'";
                query += ",check1='" + this.ck1.ToString() + "',check2='" + this.ck2.ToString() + "',check3='" + this.ck3.ToString() + "',check4='" + this.ck4.ToString() + "',check5='" + this.ck5.ToString() + "' ";
                // The recall date follows the same rule: empty becomes NULL, anything else is
                // reformatted as yyyyMMdd.
                if (this.dataRicontatto.Equals("")) query += ",data_ricontatto=null"; else query += ",data_ricontatto='" + Convert.ToDateTime(this.dataRicontatto).ToString("yyyyMMdd") + "'";
                query += ",fidelity_card='" +escape_sql(this.fidelity_card)+ "'";
                query += ",idoperatore='" + escape_sql(this.idoperatore_c) + "'";
                query += ",operatore='" + escape_sql(this.operatore_c) + "'";
                query += ",note_operatore='" + escape_sql(this.note_operatore_c) + "'";

                                                                     
                // The trailing semicolon is part of the text that is also passed to
                // scriviSqlInLocale.
                query += " where id='" + escape_sql(this.id) + "' and idcentro='" + escape_sql(this.idcentro) + "';";


                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                if (resp > 0)
                {
                    ok = true;
                }
                // The local copy is written inside the try block, so an exception from
                // scriviSqlInLocale is logged and rethrown even though the server update has
                // already been applied.
                if (ok)
                {
                    //scrivo in locale in caso di down
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
               
            }
            return ok;
        }



        /// <summary>
        /// Same pattern as modificaContatto, but only nome, cognome, cellulare, cf and the note are
        /// updated. Other columns keep their stored values whatever the instance fields hold.
        /// </summary>
        public bool modificaContatto_daCRMLavorazione()
        {
            MySqlConnection conn = null;
            string query = "";
            int resp = 0;
            bool ok = false;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                query = "update contatti set nome='" + escape_sql(this.nome) + "',cognome='" + escape_sql(this.cognome) + "',cellulare='" + escape_sql(this.cellulare) + "'";
                query += ",cf='" + escape_sql(this.cf) + "',note_contatto='" + escape_sql(this.note) + "'";

                query += " where id='" + escape_sql(this.id) + "' and idcentro='" + escape_sql(this.idcentro) + "';";


                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                if (resp > 0)
                {
                    ok = true;
                }
                if (ok)
                {
                    //scrivo in locale in caso di down
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();

            }
            return ok;
        }


        /// <summary>
        /// Records an earlier recall note and date for a contact in the contatti_log_modifiche
        /// table of the shop identified by idCentro. That shop's iplocal and nomedb come from the
        /// first row returned by dammi_dati_centro. Errors, including an empty centre table, are
        /// only logged, so the method never throws. After a successful insert, a copy carrying the
        /// generated id goes to scriviSqlInLocale together with idCentro.
        /// </summary>
        public void insert_log_modifica_contatto(string idCentro, string operatore, string idcontatto, string idcentrocontatto, string note_ricontatto_old,string data_ricontatto_old)
        {
            MySqlConnection conn = null;
            string query = "";
            Boolean ok = false;
            string resp = "";
            try
            {
                DataTable dati_centro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(idCentro);

                conn = new Connessione().connect_shop(dati_centro.Rows[0]["iplocal"].ToString(), dati_centro.Rows[0]["nomedb"].ToString());
                query = "insert into contatti_log_modifiche(data_oper,operatore,id_contatto,idcentro_contatto,note_ricontatto_old,data_ricontatto_old)";
                query += "values(now(),'"+escape_sql(operatore)+"','"+escape_sql(idcontatto)+"','"+escape_sql(idcentrocontatto)+"','"+escape_sql(note_ricontatto_old)+"'";
                // An empty earlier recall date is stored as NULL. Any other value is escaped and
                // quoted as given.
                if (data_ricontatto_old.Equals("")) query += ",null";else  query += ",'"+escape_sql(data_ricontatto_old)+"'";
                query += ");select last_insert_id();";
                   
                MySqlCommand cmd = new MySqlCommand(query, conn);
                // The insert produces no result set, so ExecuteScalar returns the value of select
                // last_insert_id(): the id generated on this connection.
                resp=cmd.ExecuteScalar().ToString();

                if (int.Parse(resp)>0)
                {
                    ok = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                
            }
            finally
            {
                if (conn != null) conn.Close();

            }
            if (ok)
            {
                // The copy deletes any row with that id before inserting it with the same explicit
                // id. Running the copy twice therefore still leaves one row, with the same id as
                // on the shop server.
                query = "delete from contatti_log_modifiche where id='" + resp + "';insert into contatti_log_modifiche(id,data_oper,operatore,id_contatto,idcentro_contatto,note_ricontatto_old,data_ricontatto_old)";
                query += "values('" + resp + "',now(),'" + escape_sql(operatore) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(note_ricontatto_old) + "','" + escape_sql(data_ricontatto_old) + "')";
                //scrivo in locale in caso di down
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query,idCentro);
            }
        }


        /// <summary>
        /// Returns at most 50 sales rows with documento 'CO', newest datadoc first. It needs either
        /// both contact key parts or a phone number. Otherwise the query is skipped and an empty
        /// table is returned. The table is always named ELENCO_VENDITE, so callers can tell the
        /// results apart.
        /// </summary>
        public DataTable dammi_vendite_contatto(string idcontatto, string idcentro_contatto,string numtel)
        {            
            DataTable dt = new DataTable();
            if ((!idcontatto.Equals("") && !idcentro_contatto.Equals("")) || !numtel.Equals(""))
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                string sql = "select * from vendite_elaborazione_dettagli where documento='CO' and";
                // With a contact id, the filter is (idcontatto and idcentro_contatto match [or
                // numtel matches]). Without one, the filter is numtel alone. For example, id "12",
                // centre "3" and numtel "" give "((idcontatto=@idcontatto and
                // idcentro_contatto=@idcentro_contatto))".
                if (!idcontatto.Equals(""))
                {
                    sql += " ((idcontatto=@idcontatto and idcentro_contatto=@idcentro_contatto)";
                    if (!numtel.Equals("")) sql += " or numtel=@numtel";
                    sql += ")";
                }
                else sql += " numtel=@numtel";
                // Two spaces are harmless. The limit keeps only the 50 newest documents.
                sql += "  order by datadoc desc limit 50";
                MySqlDataAdapter da_query_ord = new MySqlDataAdapter(sql, conn);
                da_query_ord.SelectCommand.Parameters.AddWithValue("@idcontatto", idcontatto);
                da_query_ord.SelectCommand.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto);
                da_query_ord.SelectCommand.Parameters.AddWithValue("@numtel", numtel);
                da_query_ord.Fill(dt);    
                conn.Close();
            }
            dt.TableName = "ELENCO_VENDITE";
            return dt;
        }


        /// <summary>
        /// Returns a contact's state history, with each row's state label from
        /// tabella_stati_contatto and the operator columns matched by idoperatore = iddip. Both are
        /// inner joins, so history rows whose state or operator has no match are left out. The
        /// table is named STATI_CONTATTO.
        /// </summary>
        public DataTable dammi_storico_contatto(string idcontatto, string idcentro_contatto)
        {
            DataTable dt = new DataTable();
      
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            string sql = "select c.*,o.* from (select c.*,t.stato from contatti_storico as c join tabella_stati_contatto as t on c.id_stato = t.id where c.id_contatto=@idcontatto and c.idcentro_contatto=@idcentro_contatto) as c join operatori as o on c.idoperatore=o.iddip";
            MySqlDataAdapter da_query_ord = new MySqlDataAdapter(sql, conn);
            da_query_ord.SelectCommand.Parameters.AddWithValue("@idcontatto", idcontatto);
            da_query_ord.SelectCommand.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto);
            da_query_ord.Fill(dt);
            conn.Close();
            dt.TableName = "STATI_CONTATTO";
            return dt;
        }



        /// <summary>
        /// Returns a contact's CRM work records with the label from crm_stati_lavorazione, highest
        /// id first. The inner join leaves out records whose id_stato is missing from that table.
        /// The table is named STATI_LAVORAZIONE.
        /// </summary>
        public DataTable dammi_lavorazioni_contatto(string idcontatto, string idcentro_contatto)
        {
            DataTable dt = new DataTable();

            MySqlConnection conn = new Connessione().connect_master(ip_server);
            string sql = "select a.*,b.stato from (select * from crm_contatti_lavorazione where id_contatto=@idcontatto and idcentro_contatto=@idcentro_contatto) as a join crm_stati_lavorazione as b on a.id_stato=b.id order by id desc";
            MySqlDataAdapter da_query_ord = new MySqlDataAdapter(sql, conn);
            da_query_ord.SelectCommand.Parameters.AddWithValue("@idcontatto", idcontatto);
            da_query_ord.SelectCommand.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto);
            da_query_ord.Fill(dt);
            conn.Close();
            dt.TableName = "STATI_LAVORAZIONE";
            return dt;
        }



            #region funzioni per gli stati contatto

            /// <summary>
            /// Adds a state label to tabella_stati_contatto on the master database and returns true
            /// when a positive id was generated. Only after the connection is closed is a copy with
            /// that explicit id passed to scriviSqlInLocale, so the local row keeps the server id.
            /// Exceptions are logged and rethrown.
            /// </summary>
            public bool aggiungi_StatoContatto(string stato)
        {
            MySqlConnection conn = null;
            string query = "";
            Boolean ok = false;
            string resp = "0";
            try
            {
                conn = new Connessione().connect_master(ip_server);                
                query = "insert into tabella_stati_contatto(stato) values('"+escape_sql(stato)+"');select last_insert_id(); ";
                   
                MySqlCommand cmd = new MySqlCommand(query, conn);
                // select last_insert_id() returns the id generated by the insert on the same
                // connection. It is read as text and parsed below.
                resp = cmd.ExecuteScalar().ToString();

                if (int.Parse(resp) > 0)
                {
                    ok = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();

            }
            if (ok)
            {
                query = "insert into tabella_stati_contatto(id,stato) values('" + resp + "','" + escape_sql(stato) + "');";
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
            }
            return ok;
        }



        /// <summary>
        /// Returns every contact state ordered by label. An empty nomedb reads the master database,
        /// any other value reads that shop database on ip_server. Any error is swallowed and yields
        /// an empty or partial table.
        /// </summary>
        public DataTable get_StatiContatto(string nomedb)
        {

            DataTable dt = new DataTable();
            
            try
            {
                MySqlConnection conn = null;
                if (nomedb.Equals(""))
                    conn= new Connessione().connect_master(ip_server);
                else  conn=new Connessione().connect_shop(ip_server, nomedb);
                string sql = "select * from tabella_stati_contatto order by stato";

              
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception)
            {

            }
            return dt;
        }


        /// <summary>
        /// Renames a contact state on the master database and always writes the local copy, even
        /// when the id matched no row. Exceptions are rethrown.
        /// </summary>
        public void update_StatoContatto(string id,string titolo)
        {
            try
            {                
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "update tabella_stati_contatto set stato='" + escape_sql(titolo) + "'  where id='" + escape_sql(id) + "';";
                cmd.CommandText = query;

                cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                conn.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }                    
        }

        /// <summary>
        /// Deletes a contact state by id, and writes the local copy only when a row was actually
        /// deleted. It does not check whether history rows still use the state;
        /// StatoContatto_eliminabile does that separately.
        /// </summary>
        public void elimina_StatoContatto(string id)
        {
            MySqlConnection conn = null;
            string query = "";
            Boolean ok = false;
            int resp = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                query = "delete from tabella_stati_contatto where id='" + escape_sql(id) + "'";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                if (resp != 0)
                {
                    ok = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            if (ok)
            {
                //scrivo in locale in caso di down
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
            }
        }


        /// <summary>
        /// Returns false when any contatti_storico row still references the state id, and true when
        /// none does. An error while querying is logged and rethrown.
        /// </summary>
        public Boolean StatoContatto_eliminabile(string id)
        {
            Boolean ok = true;
            MySqlConnection conn = null;
            DataTable risultato = new DataTable();
            string query = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                query = "select * from contatti_storico where id_stato=@id_stato";
                MySqlCommand IstrSQLVar = new MySqlCommand(query, conn);
                IstrSQLVar.Parameters.AddWithValue("@id_stato", id);
                MySqlDataReader reader = IstrSQLVar.ExecuteReader();

                if (reader.HasRows)
                {
                    reader.Read();
                    DataRow riga = risultato.NewRow();
                    ok = false;                    
                }
                else
                {
                    ok = true;
                }
                reader.Close();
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
            return ok;
        }


        /// <summary>
        /// Reads the contatti row(s) holding the highest id in the shop database and compares the
        /// first one's id and idcentro, as text, with the arguments. If the highest id is 120 in
        /// centre "3", ("120","3") gives true and ("120","4") gives false. An empty table gives
        /// false.
        /// </summary>
        public Boolean isLastContattoInserito(string id,string idcentro, string ip, string nomedb)
        {
            Boolean ok =false;
            MySqlConnection conn = null;
            DataTable risultato = new DataTable();
            string query = "";
            try
            {
                conn = new Connessione().connect_shop(ip,nomedb);
                query = "select a.id,a.idcentro from contatti as a join (select MAX(id) as last_contatto  from contatti) as b  on a.id = b.last_contatto";
                MySqlCommand IstrSQLVar = new MySqlCommand(query, conn);
                MySqlDataReader reader = IstrSQLVar.ExecuteReader();

                if (reader.HasRows)
                {
                    reader.Read();                                       
                    // NULL values become empty strings, so they can only match empty arguments.
                    string last_id = Convert.IsDBNull(reader["id"]) ? "" : Convert.ToString(reader["id"].ToString());
                    string last_idcentro = Convert.IsDBNull(reader["idcentro"]) ? "" :  Convert.ToString(reader["idcentro"].ToString());
                    if (last_id.Equals(id) && last_idcentro.Equals(idcentro)) ok = true;
                }
                reader.Close();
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
            return ok;            
        }


        /// <summary>
        /// Appends a state-history row and returns its generated id, or 0 when nothing was inserted
        /// or an error occurred before the id was read. With isgest, the row goes to the master
        /// database and the same text goes to scriviSqlInLocale. Without it, the row goes to the
        /// shop database nomedb on ip_server and is then mirrored into
        /// npuntocassa.contatti_storico. Errors are only logged. Because ok is set before the
        /// mirror writes, a failure in those writes still returns the id.
        /// </summary>
        public int insert_stato_contatto(string idcontatto,string idcentrocontatto,string data_oper,string idoperatore,string note,string idstato,string stato,string id_Centro,string nomedb,bool inLocale,bool isgest)
        {
            int ok = 0;
            MySqlConnection conn = null;
            try
            {
                string query = "";
                bool inserito = false;
                string resp = "";
                if (isgest)
                {
                    conn = new Connessione().connect_master(ip_server);                    
                    query = "insert into contatti_storico(idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                    query += "values('" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                    query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                    query += ");select last_insert_id();";

                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    // The value of select last_insert_id() from the same command: the new history
                    // id.
                    resp = cmd.ExecuteScalar().ToString();

                    if (int.Parse(resp) > 0)
                    {
                        inserito = true;
                        ok = int.Parse(resp);
                    }
                    cmd.Dispose();
                    if (inserito)
                    {                                                
                        //nel caso di contatti del cliente si possono inserire stati senza poi avere modificheal esiti del contatto.
                        //scrivo in locale in caso di down
                        new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                    }
                    
                }
                else
                {
                    
                    // connect_shop uses this object's ip_server together with the caller's
                    // database name.
                    conn = new Connessione().connect_shop(ip_server, nomedb);
                    query = "insert into contatti_storico(idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                    query += "values('" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                    query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                    query += ");select last_insert_id();";

                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    resp = cmd.ExecuteScalar().ToString();

                    if (int.Parse(resp) > 0)
                    {
                        inserito = true; 
                        ok = int.Parse(resp);
                    }
                    cmd.Dispose();
                    if (inserito)
                    {
                        //questo va nello storico locale
                        if (inLocale)
                        {
                            query = "insert into npuntocassa.contatti_storico(idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                            query += "values('" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                            query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                            query += ");";
                            cmd = new MySqlCommand(query, conn);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            query = "insert into contatti_storico(idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                                query += "values('" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                                query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                                query += ");";
                            new zalrovia_pdv.db_utility_pdv().insert_sql(query, cmd);

                            query = "insert into npuntocassa.contatti_storico(idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                                query += "values('" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                                query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                                query += ");";
                            new zalrovia_pdv.db_utility_pdv().insert_sql(query, cmd);
                        }

                        
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }
            return ok;
        }

        /// <summary>
        /// Loads a subset of fields (key, names, cellulare, cf and note) from the first non-empty
        /// search key: cellulare is preferred, and cf is used only when cellulare is empty. If both
        /// are empty, the statement ends in "where " and the resulting exception reaches the
        /// caller. Fields not read here keep their previous values, and with several matches the
        /// last row wins.
        /// </summary>
        public void carica_contatto_byCell_or_byCF(string cellulare,string cf, string nomedb)
        {
            MySqlConnection conn = null;
            // An empty nomedb selects the master database. Any other value selects that shop
            // database on ip_server.
            if (nomedb.Equals(""))
                conn = new Connessione().connect_master(ip_server);
            else conn = new Connessione().connect_shop(ip_server, nomedb);
            MySqlCommand cmd = conn.CreateCommand();

            string query = "select * from contatti where ";
            if (!cellulare.Equals("")) query = query + "cellulare=@cellulare";
            else if (!cf.Equals("")) query = query + "cf = @cf";
            
            cmd.CommandText = query;
            // Both parameters are always bound, but only the one named in the chosen filter is
            // used.
            cmd.Parameters.AddWithValue("@cellulare", cellulare);
            cmd.Parameters.AddWithValue("@cf", cf);
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                this.id = Convert.IsDBNull(reader["id"]) ? "" : Convert.ToString(reader["id"]);
                this.idcentro = Convert.IsDBNull(reader["idcentro"]) ? "" : Convert.ToString(reader["idcentro"]);
                this.nome = Convert.IsDBNull(reader["nome"]) ? "" : Convert.ToString(reader["nome"]);
                this.cognome = Convert.IsDBNull(reader["cognome"]) ? "" : Convert.ToString(reader["cognome"]);
                this.cellulare = Convert.IsDBNull(reader["cellulare"]) ? "" : Convert.ToString(reader["cellulare"]);
                this.cf = Convert.IsDBNull(reader["cf"]) ? "" : Convert.ToString(reader["cf"]);
                this.note = Convert.IsDBNull(reader["note_contatto"]) ? "" : Convert.ToString(reader["note_contatto"]);
            }

            reader.Close();
            conn.Close();
        }


        /// <summary>
        /// Loads every field, from the master database, from the contact whose cellulare equals the
        /// argument exactly. Unlike carica_contatto, id and idcentro come from the row. If no row
        /// matches, all fields keep their previous values. If several match, the last row read
        /// wins.
        /// </summary>
        public void carica_contatto_daCell(string cellulare)
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();

            string query = "select * from contatti where cellulare=@cellulare";
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@cellulare", cellulare);
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {                                
                this.id = Convert.IsDBNull(reader["id"]) ? "" : Convert.ToString(reader["id"]);
                this.idcentro = Convert.IsDBNull(reader["idcentro"]) ? "" : Convert.ToString(reader["idcentro"]);
                this.nome = Convert.IsDBNull(reader["nome"]) ? "" : Convert.ToString(reader["nome"]);
                this.cognome = Convert.IsDBNull(reader["cognome"]) ? "" : Convert.ToString(reader["cognome"]);
                this.telefono = Convert.IsDBNull(reader["telefono"]) ? "" : Convert.ToString(reader["telefono"]);
                this.cellulare = Convert.IsDBNull(reader["cellulare"]) ? "" : Convert.ToString(reader["cellulare"]);
                this.email = Convert.IsDBNull(reader["email"]) ? "" : Convert.ToString(reader["email"]);
                this.indirizzo = Convert.IsDBNull(reader["indirizzo"]) ? "" : Convert.ToString(reader["indirizzo"]);
                this.localita = Convert.IsDBNull(reader["localita"]) ? "" : Convert.ToString(reader["localita"]);
                this.cap = Convert.IsDBNull(reader["cap"]) ? "" : Convert.ToString(reader["cap"]);
                this.prov = Convert.IsDBNull(reader["prov"]) ? "" : Convert.ToString(reader["prov"]);
                this.pi = Convert.IsDBNull(reader["pi"]) ? "" : Convert.ToString(reader["pi"]);
                this.cf = Convert.IsDBNull(reader["cf"]) ? "" : Convert.ToString(reader["cf"]);
                this.luogo_nascita = Convert.IsDBNull(reader["luogo_nascita"]) ? "" : Convert.ToString(reader["luogo_nascita"]);
                this.note = Convert.IsDBNull(reader["note_contatto"]) ? "" : Convert.ToString(reader["note_contatto"]);
                this.data_nascita = Convert.IsDBNull(reader["data_nascita"]) ? "" : Convert.ToDateTime(reader["data_nascita"]).ToString("dd/MM/yyyy");
                // As in carica_contatto, a NULL in these integer columns throws
                // InvalidCastException while only the text columns are protected.
                this.abilita_sms = Convert.ToInt32(reader["abilita_whatsapp"]) == 0 ? 0 : 1;
                this.abilita_email = Convert.ToInt32(reader["abilita_email"]) == 0 ? 0 : 1;
                this.ck1 = Convert.ToInt32(reader["check1"]) == 0 ? 0 : 1;
                this.ck2 = Convert.ToInt32(reader["check2"]) == 0 ? 0 : 1;
                this.ck3 = Convert.ToInt32(reader["check3"]) == 0 ? 0 : 1;
                this.ck4 = Convert.ToInt32(reader["check4"]) == 0 ? 0 : 1;
                this.ck5 = Convert.ToInt32(reader["check5"]) == 0 ? 0 : 1;


                this.dataRicontatto = "";
                try
                {
                    this.dataRicontatto = Convert.IsDBNull(reader["data_ricontatto"]) ? "" : Convert.ToDateTime(reader["data_ricontatto"]).ToString("dd/MM/yyyy");
                }
                catch (Exception)
                {

                }
                this.contatto_rapido = Convert.ToInt32(reader["contatto_rapido"]) == 0 ? 0 : 1;
                this.fidelity_card = Convert.IsDBNull(reader["fidelity_card"]) ? "" : Convert.ToString(reader["fidelity_card"]);

                this.idoperatore_c = Convert.IsDBNull(reader["idoperatore"]) ? "" : Convert.ToString(reader["idoperatore"]);
                this.operatore_c = Convert.IsDBNull(reader["operatore"]) ? "" : Convert.ToString(reader["operatore"]);
                this.note_operatore_c = Convert.IsDBNull(reader["note_operatore"]) ? "" : Convert.ToString(reader["note_operatore"]);


            }

            reader.Close();
            conn.Close();
        }

        /// <summary>
        /// Creates a contact on the master database with idcentro '0' and returns its generated id,
        /// or 0 on any error, which is only logged. data_acquisizione is the local time as
        /// yyyyMMddHHmmss text. The copy passed to scriviSqlInLocale reuses that same timestamp and
        /// the generated id, so it matches the server row.
        /// </summary>
        public int insert_contatto(string nome,string cognome,string cellulare,string cf,string note_contatto,string id_operatore,string operatore)
        {
            int ok = 0;
            MySqlConnection conn = null;
            try
            {
                string query = "";
                bool inserito = false;
                string resp = "";
                conn = new Connessione().connect_master(ip_server);

                // Computed once so that the server insert and the local copy carry the same
                // acquisition time.
                string data_oggi = DateTime.Now.ToString("yyyyMMddHHmmss");
                query = "insert into contatti(nome,cognome,cellulare,cf,note_contatto,idcentro,idoperatore,operatore,data_acquisizione) ";
                query += "values('"+escape_sql(nome)+"','"+escape_sql(cognome)+"','"+escape_sql(cellulare)+"','"+escape_sql(cf)+"','"+escape_sql(note_contatto)+"','0','"+escape_sql(id_operatore)+"','"+escape_sql(operatore)+"','"+data_oggi+"');select last_insert_id();";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteScalar().ToString();

                if (int.Parse(resp) > 0)
                {
                    inserito = true;
                    ok = int.Parse(resp);
                }
                cmd.Dispose();
                if (inserito)
                {
                    // The copy adds the id column with the generated value, so the local row keeps
                    // the server's id.
                    query = "insert into contatti(nome,cognome,cellulare,cf,note_contatto,idcentro,idoperatore,operatore,data_acquisizione,id) ";
                    query += "values('" + escape_sql(nome) + "','" + escape_sql(cognome) + "','" + escape_sql(cellulare) + "','" + escape_sql(cf) + "','" + escape_sql(note_contatto) + "','0','" + escape_sql(id_operatore) + "','" + escape_sql(operatore) + "','"+data_oggi+"','"+resp+"');";
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                }
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }
            return ok;
        }

        /// <summary>
        /// Updates nome, cognome, cf, cellulare and the note of the contact given by the id and
        /// idcentro arguments, not the instance fields. Returns true and writes the local copy when
        /// the server reports at least one row. Exceptions are logged and rethrown.
        /// </summary>
        public bool modifica_contatto(string nome,string cognome,string cellulare,string cf,string note_contatto,string id,string idcentro)
        {
            MySqlConnection conn = null;
            string query = "";
            int resp = 0;
            bool ok = false;
            try
            {
                conn = new Connessione().connect_master(ip_server);

                query = "update contatti set nome='" + escape_sql(nome) + "',cognome='" + escape_sql(cognome) + "',";
                query += "cf='" + escape_sql(cf) + "',cellulare='" + escape_sql(cellulare) + "',note_contatto='" + escape_sql(note_contatto) + "'";
                query += " where id='" + escape_sql(id) + "' and idcentro='" + escape_sql(idcentro) + "';";


                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                if (resp > 0)
                {
                    ok = true;
                }
                if (ok)
                {
                    //scrivo in locale in caso di down
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();

            }
            return ok;
        }

        /// <summary>
        /// Writes a contact's current state (id_stato, stato, note_stato, data_stato) on contatti.
        /// With isgest, the master database is updated and the same text goes to scriviSqlInLocale.
        /// Without it, the shop database nomedb on ip_server is updated, then the
        /// npuntocassa.contatti copy, either run directly (inLocale) or through insert_sql together
        /// with the plain update. Errors are logged and not rethrown.
        /// </summary>
        public void set_stato_contatto(string idcontatto, string idcentrocontatto,string idstato, string stato, string note_stato,string data_stato,string nomedb,bool inLocale,bool isgest)
        {
            MySqlConnection conn = null;
            try
            {
                string query = "";
                if (isgest)
                {
                    conn = new Connessione().connect_master(ip_server);
                    query = "update contatti set id_stato='" + escape_sql(idstato) + "',stato='" + escape_sql(stato) + "',note_stato='" + escape_sql(note_stato)+"',data_stato='" + escape_sql(data_stato) + "'";
                    query += " where id='" + escape_sql(idcontatto) + "' and idcentro='" + escape_sql(idcentrocontatto) + "'";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    //scrivo in locale in caso di down
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);

                }
                else
                {
                    conn = new Connessione().connect_shop(ip_server, nomedb);
                    query = "update contatti set id_stato='" + escape_sql(idstato) + "',stato='" + escape_sql(stato) + "',note_stato='" + escape_sql(note_stato) + "',data_stato='" + escape_sql(data_stato) + "'";
                    query += " where id='" + escape_sql(idcontatto) + "' and idcentro='" + escape_sql(idcentrocontatto) + "'";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();                    

                    // Same update qualified with the npuntocassa schema, so the table in that
                    // schema changes too.
                    string storico_locale="update npuntocassa.contatti set id_stato='" + escape_sql(idstato) + "',stato='" + escape_sql(stato) + "',note_stato='" + escape_sql(note_stato) + "',data_stato='" + escape_sql(data_stato) + "'";
                     storico_locale+= " where id='" + escape_sql(idcontatto) + "' and idcentro='" + escape_sql(idcentrocontatto) + "'";

                    if (inLocale)
                    {
                        cmd = new MySqlCommand(storico_locale, conn);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        new zalrovia_pdv.db_utility_pdv().insert_sql(query, cmd);
                        new zalrovia_pdv.db_utility_pdv().insert_sql(storico_locale, cmd);
                    }

                }                
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }                       
        }


        /// <summary>
        /// Records a state in two steps: the history row first, then the contact's current state,
        /// and the second step runs only when the first returned a positive id. note_stato becomes
        /// the history note, and data_oper is used both as the history date and as data_stato. The
        /// flags are passed on unchanged, so both steps reach the same database.
        /// </summary>
        public void insert_stato_contatto_automatico(string idcontatto, string idcentro_contatto, string data_oper, string idoperatore, string idstato,
            string stato, string note_stato, string id_Centro, string nomedb, bool inLocale, bool isgest)
        {
            int id_stato_modificato = insert_stato_contatto(idcontatto, idcentro_contatto, data_oper, idoperatore, note_stato, idstato, stato, id_Centro, nomedb, inLocale, isgest);            
            if (id_stato_modificato > 0)
                set_stato_contatto(idcontatto, idcentro_contatto, idstato, stato, note_stato, data_oper, nomedb, inLocale, isgest);

        }


        /// <summary>
        /// Shop-only form of insert_stato_contatto without the isgest choice. Unlike that method,
        /// its mirror inserts carry the generated id explicitly, so the mirrored rows share the
        /// shop's id. Returns the id, or 0; errors are only logged.
        /// </summary>
        public int insert_stato_contatto_old(string idcontatto, string idcentrocontatto, string data_oper, 
            string idoperatore, string note, string idstato, string id_Centro, string nomedb,bool inLocale)
        {
            int ok = 0;
            MySqlConnection conn = null;
            try
            {
                string query = "";
                bool inserito = false;
                string resp = "";
                
                    conn = new Connessione().connect_shop(ip_server, nomedb);
                    query = "insert into contatti_storico(idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                    query += "values('" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                    query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                    query += ");select last_insert_id();";

                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    resp = cmd.ExecuteScalar().ToString();

                    if (int.Parse(resp) > 0)
                    {
                        inserito = true;
                        ok = int.Parse(resp);
                    }
                    cmd.Dispose();
                    if (inserito)
                    {
                        //questo va nello storico locale
                        if (inLocale)
                        {
                            // Including resp as the id gives the npuntocassa copy the same history
                            // id as the row just inserted.
                            query = "insert into npuntocassa.contatti_storico(id,idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                            query += "values('" + resp + "','" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                            query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                            query += ");";
                            cmd = new MySqlCommand(query, conn);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            query = "insert into contatti_storico(id,idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                            query += "values('"+resp+"','" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                            query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                            query += ");";
                            new zalrovia_pdv.db_utility_pdv().insert_sql(query, cmd);

                            query = "insert into npuntocassa.contatti_storico(id,idcentro,id_contatto,idcentro_contatto,data_operazione,idoperatore,note,id_stato) ";
                            query += "values('" + resp + "','" + escape_sql(id_Centro) + "','" + escape_sql(idcontatto) + "','" + escape_sql(idcentrocontatto) + "','" + escape_sql(data_oper) + "',";
                            query += "'" + escape_sql(idoperatore) + "','" + escape_sql(note) + "','" + escape_sql(idstato) + "'";
                            query += ");";
                            new zalrovia_pdv.db_utility_pdv().insert_sql(query, cmd);
                        }

                    }
                
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }
            return ok;
        }

        /// <summary>
        /// Shop-only form of set_stato_contatto: it updates contatti in nomedb on ip_server, then
        /// the npuntocassa copy, either directly (inLocale) or through insert_sql. Errors are
        /// logged and not rethrown.
        /// </summary>
        public void set_stato_contatto_old(string idcontatto, string idcentrocontatto, string idstato, string stato, 
            string note_stato, string data_stato, string nomedb,bool inLocale)
        {
            MySqlConnection conn = null;
            try
            {
                string query = "";
                
                    conn = new Connessione().connect_shop(ip_server, nomedb);
                    query = "update contatti set id_stato='" + escape_sql(idstato) + "',stato='" + escape_sql(stato) + "',note_stato='" + escape_sql(note_stato) + "',data_stato='" + escape_sql(data_stato) + "'";
                    query += " where id='" + escape_sql(idcontatto) + "' and idcentro='" + escape_sql(idcentrocontatto) + "'";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    string storico_locale = "update npuntocassa.contatti set id_stato='" + escape_sql(idstato) + "',stato='" + escape_sql(stato) + "',note_stato='" + escape_sql(note_stato) + "',data_stato='" + escape_sql(data_stato) + "'";
                    storico_locale += " where id='" + escape_sql(idcontatto) + "' and idcentro='" + escape_sql(idcentrocontatto) + "'";

                    if (inLocale)
                    {
                        cmd = new MySqlCommand(storico_locale, conn);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        new zalrovia_pdv.db_utility_pdv().insert_sql(query, cmd);
                        new zalrovia_pdv.db_utility_pdv().insert_sql(storico_locale, cmd);
                    }
                
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }
        }


        /// <summary>
        /// Lists the CRM work states with two display columns. lavorato maps 0 to 'NO', 1 to 'OK'
        /// and any other value to 'KO'; appuntamento_preso maps 0 to 'NO' and anything else to
        /// 'SI'. An empty nomedb reads the master database; errors are swallowed.
        /// </summary>
        public DataTable get_StatiLavorazioneContatto_crm(string nomedb)
        {
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection conn = null;
                if (nomedb.Equals(""))
                    conn = new Connessione().connect_master(ip_server);
                else conn = new Connessione().connect_shop(ip_server, nomedb);
                string sql = "select id,stato,if(lavorato=0,'NO',if(lavorato=1,'OK','KO')) as lavorato,if(appuntamento_preso=0,'NO','SI') as appuntamento_preso from crm_stati_lavorazione order by stato";


                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception)
            {

            }
            return dt;
        }


        /// <summary>
        /// Returns the nome, id_device and interno columns of the liste_contatti row for idlista.
        /// The value is an int, so the quoted literal can only hold a number. An empty nomedb reads
        /// the master database; errors give an empty table.
        /// </summary>
        public DataTable get_InfoCentralinoLista(string nomedb,int idlista)
        {
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection conn = null;
                if (nomedb.Equals(""))
                    conn = new Connessione().connect_master(ip_server);
                else conn = new Connessione().connect_shop(ip_server, nomedb);
                string sql = "select nome,id_device,interno from liste_contatti where id='"+idlista.ToString()+"'";


                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception)
            {

            }
            return dt;
        }

        // per la videata di configurazione
        public DataTable get_StatiLavorazioneContatto_crmConfig(string nomedb)
        {
            // Each state gets one tipo_stato label, and a booked appointment takes priority over
            // lavorato. For example, appuntamento_preso = 1 with lavorato = 2 gives
            // 'APPUNTAMENTO', while appuntamento_preso = 0 with lavorato = 2 gives 'LAVORATO KO'.
            // Rows with a negative id are excluded by id>=0.
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection conn = null;
                if (nomedb.Equals(""))
                    conn = new Connessione().connect_master(ip_server);
                else conn = new Connessione().connect_shop(ip_server, nomedb);
                string sql = "select id,stato, if(appuntamento_preso=0,if(lavorato=0,'NON LAVORATO',if(lavorato=1,'LAVORATO OK','LAVORATO KO')),'APPUNTAMENTO') as tipo_stato from crm_stati_lavorazione";
                sql += " where id>=0 order by stato";


                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception)
            {

            }
            return dt;
        }


        // per la videata di configurazione
        public DataTable get_StatiLavorazioneContatto_crm(string nomedb,bool lavor_no,bool lavor_ok,bool lavor_ko,bool appuntamento)
        {
            // Builds the filter from the flags. appuntamento picks appuntamento_preso = 1 or 0,
            // and the three lavor flags add an OR group on lavorato. With lavor_ok and lavor_ko
            // true and the rest false, the text is "where appuntamento_preso=0 and ( lavorato=1 or
            // lavorato=2) order by stato". With no lavor flag, only the appointment condition
            // applies.
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection conn = null;
                if (nomedb.Equals(""))
                    conn = new Connessione().connect_master(ip_server);
                else conn = new Connessione().connect_shop(ip_server, nomedb);
                string sql = "select id,stato,if(lavorato=0,'NO',if(lavorato=1,'OK','KO')) as lavorato,if(appuntamento_preso=0,'NO','SI') as appuntamento_preso from crm_stati_lavorazione where ";
                if(appuntamento)sql+= " appuntamento_preso=1";
                else sql+= " appuntamento_preso=0 ";
                if(lavor_no) sql+= " and  (lavorato = 0 ";
                if (lavor_ok) {if(lavor_no)sql+= " or  lavorato=1 ";else sql+=" and ( lavorato=1";}
                // lavor_no|lavor_ok is a plain OR on bools. The first flag that is set opens the
                // parenthesis, and each later one joins it with or.
                if (lavor_ko) { if(lavor_no|lavor_ok) sql+= " or lavorato=2";else sql+=" and (lavorato=2";}
                // The group is closed only when some lavor flag opened it, so the parentheses
                // always balance.
                if ((lavor_no | lavor_ok |lavor_ko)) sql+= ")";	
                 sql+=" order by stato";

                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception)
            {

            }
            finally { }
            return dt;
        }




        /// <summary>
        /// Adds a CRM work state with its lavorato and appuntamento_preso values and returns true
        /// when a positive id was generated. The local copy carries that id explicitly and is
        /// written only after the server insert succeeded. Exceptions are logged and rethrown.
        /// </summary>
        public Boolean aggiungi_StatoContatto_crm(string stato,int lavorato,int appuntamento_preso)
        {
            MySqlConnection conn = null;
            string query = "";
            Boolean ok = false;
            string resp = "0";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                query = "insert into crm_stati_lavorazione(stato,lavorato,appuntamento_preso) values('" + escape_sql(stato) + "','"+lavorato.ToString()+"','"+appuntamento_preso.ToString()+"');select last_insert_id(); ";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteScalar().ToString();

                if (int.Parse(resp) > 0)
                {
                    ok = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();

            }
            if (ok)
            {
                query = "insert into crm_stati_lavorazione(id,stato,lavorato,appuntamento_preso) values('" + resp + "','" + escape_sql(stato) + "','" + lavorato.ToString() + "','" + appuntamento_preso.ToString() + "');";
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
            }
            return ok;
        }
        /// <summary>
        /// Changes a CRM work state's label and both flags, then always writes the local copy, even
        /// when no row matched the id. Exceptions are rethrown.
        /// </summary>
        public void update_StatoContatto_crm(string id, string titolo,int lavorato,int appuntamento_preso)
        {
            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "update crm_stati_lavorazione set stato='" + escape_sql(titolo) + "',lavorato='"+lavorato.ToString()+"',appuntamento_preso='"+appuntamento_preso.ToString()+"'  where id='" + escape_sql(id) + "';";
                cmd.CommandText = query;

                cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                conn.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Returns false when any crm_contatti_lavorazione record still uses the state id, and true
        /// otherwise. Errors are logged and rethrown.
        /// </summary>
        public Boolean StatoContatto_eliminabile_crm(string id)
        {
            Boolean ok = true;
            MySqlConnection conn = null;
            DataTable risultato = new DataTable();
            string query = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                query = "select * from crm_contatti_lavorazione where id_stato=@id_stato";
                MySqlCommand IstrSQLVar = new MySqlCommand(query, conn);
                IstrSQLVar.Parameters.AddWithValue("@id_stato", id);
                MySqlDataReader reader = IstrSQLVar.ExecuteReader();

                if (reader.HasRows)
                {
                    reader.Read();
                    DataRow riga = risultato.NewRow();
                    ok = false;
                }
                else
                {
                    ok = true;
                }
                reader.Close();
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
            return ok;
        }


        /// <summary>
        /// Deletes a CRM work state by id and writes the local copy only when a row was deleted. It
        /// does not check usage itself; StatoContatto_eliminabile_crm does.
        /// </summary>
        public void elimina_StatoContatto_crm(string id)
        {
            MySqlConnection conn = null;
            string query = "";
            Boolean ok = false;
            int resp = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                query = "delete from crm_stati_lavorazione where id='" + escape_sql(id) + "'";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                if (resp != 0)
                {
                    ok = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            if (ok)
            {
                //scrivo in locale in caso di down
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
            }
        }



        #endregion //fine

        /// <summary>
        /// Updates the block flag and expiry date of the contact given by the current id and
        /// idcentro fields. A data_scadenza of "null" sets the column to NULL, and an empty one
        /// leaves it unchanged. An empty contBloccato skips the flag, and the comma is omitted so
        /// the date clause stands alone. If both are empty, the statement has no assignments and
        /// the server error is rethrown. Returns true and writes the local copy when a row is
        /// reported.
        /// </summary>
        public bool modificaContatto_blocco_e_scadenza(string contBloccato,string data_scadenza)
        {
            MySqlConnection conn = null;
            string query = "";
            int resp = 0;
            bool ok = false;
            try
            {
                conn = new Connessione().connect_master(ip_server);

                query = "update contatti set ";
                if (!contBloccato.Equals(""))
                {
                    query+=" contatto_bloccato='"+escape_sql(contBloccato)+"'";
                    // With contBloccato "1" and data_scadenza "null", the text becomes "
                    // contatto_bloccato='1', data_scadenza=null".
                    if(data_scadenza.Equals("null"))query += ", data_scadenza=null";else if(!data_scadenza.Equals(""))query += ", data_scadenza='" + escape_sql(data_scadenza) + "'";
                }else{
                     if(data_scadenza.Equals("null"))query += " data_scadenza=null";else if(!data_scadenza.Equals(""))query += " data_scadenza='" + escape_sql(data_scadenza) + "'";
                }
                query = query + " where id='" + escape_sql(this.id) + "' and idcentro='" + escape_sql(this.idcentro) + "';";          
                
                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteNonQuery();

                if (resp > 0)
                {
                    ok = true;
                }
                if (ok)
                {
                    //scrivo in locale in caso di down
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();

            }
            return ok;
        }

        /// <summary>
        /// Creates a contact from a landing page on the master database. idcentro is '0', operatore
        /// is 'LANDING', the tipologia text is stored as the note, and data_acquisizione is written
        /// exactly as the caller passed it. Returns the generated id, or 0 on any error, which is
        /// only logged. The local copy carries that id explicitly.
        /// </summary>
        public int insert_contatto_da_landingpage(string nome, string cognome, string cellulare, string email, string data_acquisizione_contatto, string tipologia)
        {
            int ok = 0;
            MySqlConnection conn = null;
            try
            {
                string query = "";
                bool inserito = false;
                string resp = "";
                conn = new Connessione().connect_master(ip_server);

                query = "insert into contatti(note_contatto,idcentro,nome,cognome,cellulare,email,data_acquisizione,operatore) ";
                query += "values('" + escape_sql(tipologia) + "','0','" + escape_sql(nome) + "','" + escape_sql(cognome) + "','" + escape_sql(cellulare) + "','" + escape_sql(email) + "','" + escape_sql(data_acquisizione_contatto) + "','LANDING');select last_insert_id();";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                resp = cmd.ExecuteScalar().ToString();

                if (int.Parse(resp) > 0)
                {
                    inserito = true;
                    ok = int.Parse(resp);
                }
                cmd.Dispose();
                if (inserito)
                {
                    query = "insert into contatti(note_contatto,idcentro,nome,cognome,cellulare,email,data_acquisizione,operatore,id) ";
                    query += "values('" + escape_sql(tipologia) + "','0','" + escape_sql(nome) + "','" + escape_sql(cognome) + "','" + escape_sql(cellulare) + "','" + escape_sql(email) + "','" + escape_sql(data_acquisizione_contatto) + "','LANDING','" + resp + "');";
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query);
                }
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }
            return ok;
        }

        /// <summary>
        /// Updates names, cellulare and email, and appends tipologia to the existing note after a
        /// space, for the contact given by the arguments. All values are bound as parameters.
        /// Because MySQL's concat returns NULL when any argument is NULL, a NULL note stays NULL.
        /// No copy of this update is passed to scriviSqlInLocale. Exceptions are logged and
        /// rethrown.
        /// </summary>
        public bool modifica_contatto_da_landingpage(string idcontatto, string idcentro_contatto, string nome, string cognome, string cellulare, string email, string tipologia)
        {
            MySqlConnection conn = null;
            string query = "";
            int resp = 0;
            bool ok = false;
            try
            {
                conn = new Connessione().connect_master(ip_server);

                query = "update contatti set note_contatto=concat(note_contatto,' ',@tipologia), nome=@nome,cognome=@cognome,cellulare=@cellulare,email=@email";
                query += " where id=@idcontatto and idcentro=@idcentro_contatto;";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@tipologia", tipologia);
                cmd.Parameters.AddWithValue("@nome", nome);
                cmd.Parameters.AddWithValue("@cognome", cognome);
                cmd.Parameters.AddWithValue("@cellulare", cellulare);
                cmd.Parameters.AddWithValue("@email", email);
                cmd.Parameters.AddWithValue("@idcontatto", idcontatto);
                cmd.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto);
                resp = cmd.ExecuteNonQuery();

                if (resp > 0)
                {
                    ok = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();

            }
            return ok;
        }
    }
}
