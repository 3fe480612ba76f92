/*
 * Reads and writes the records behind a repair and assistance service spread over several MySQL
 * databases: a master database holds states, service centres, forms and configuration, and each
 * shop database holds its own assistance records. Every write to the master runs there first and
 * then hands the same statement to DB_Utility.scriviSqlInLocale with the full shop list. Writes to
 * a single shop database pass the statement to DB_Utility.scriviInSql with that shop's code. The
 * public string fields act as the current record and must be set before calling
 * modificaAssistenza_, annullaAssistenza_ or inserisciDocGestioneAssistenza. The listing methods
 * build string-keyed DataTables from readers, turning NULL into "" or 0 and 0/1 flags into
 * "NO"/"SI".
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using MySql.Data.MySqlClient;
using LanneVanConnection;
namespace AlraLix
{
    /// <summary>
    /// Each instance is bound to one server address and two shop tables given at construction.
    /// Every method opens its own connection and closes it before returning, so no connection is
    /// shared between calls.
    /// </summary>
    public class assistenza
    {
        /// <summary>
        /// Shop table passed only to the DB_Utility that inserisciDocGestioneAssistenza builds;
        /// every other write uses elenco_negozi_tutti.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Shop table handed to DB_Utility by every write except inserisciDocGestioneAssistenza.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Used both for connect_master and, together with a database name, for connect_shop in the
        /// read methods. The per-shop writes connect to the address in daticentri.ip instead.
        /// </summary>
        string ip_server = "";
        

        /// <summary>
        /// Written into carscar.Magazzino by inserisciDocGestioneAssistenza.
        /// </summary>
        public string puntovendita = "";
        /// <summary>
        /// Key of the assistance record that modificaAssistenza_ and annullaAssistenza_ update; it
        /// is escaped and compared as a quoted string.
        /// </summary>
        public string id = "";
        /// <summary>
        /// Stored as mag_assistenza.id_operatore by modificaAssistenza_ and as carscar.idOperatore
        /// by inserisciDocGestioneAssistenza.
        /// </summary>
        public string id_operatore = "";
        /// <summary>
        /// Written into carscar.Operatore by inserisciDocGestioneAssistenza.
        /// </summary>
        public string nome_operatore = "";
        public string tipo_assist = "";
        public string centro_assist = "";
        public string pdf = "";
        /// <summary>
        /// Total written into carscar.Totlordo after every comma is turned into a dot, so "12,50"
        /// is sent as "12.50".
        /// </summary>
        public string tot_doc = "";
        /// <summary>
        /// Besides serving as a record field, this value acts as the "tipo" filter in
        /// getElencoAssistenze and getElencoAssistenzepdv: the filter is added whenever it is
        /// non-empty.
        /// </summary>
        public string tipo = "";
        /// <summary>
        /// Written into carscar.Documento by inserisciDocGestioneAssistenza.
        /// </summary>
        public string tipo_doc = "";
        /// <summary>
        /// Written into carscar.numerodoc by inserisciDocGestioneAssistenza.
        /// </summary>
        public string num_pratica = "";
        public string num_pratica_gestione = "";
        /// <summary>
        /// Together with stato, written by modificaAssistenza_ as the record's new state.
        /// </summary>
        public string id_stato = "";
        public string stato = "";
        public string data_inizio = "";
        /// <summary>
        /// Sent as-is inside quotes, so its text must already be in a form MySQL accepts as a date.
        /// inserisciDocGestioneAssistenza uses it for both datadoc and data_movimento.
        /// </summary>
        public string data_modifica = "";
        /// <summary>
        /// Overwrites mag_assistenza.note in modificaAssistenza_.
        /// </summary>
        public string note = "";
        public string cliente = "";
        public string cf = "";
        public string indirizzo = "";
        public string tel = "";
        public string cell = "";
        public string email = "";
        /// <summary>
        /// Written by modificaAssistenza_ into mag_assistenza.id_carscar. This is the column whose
        /// non-empty value marks a row as selected in the listings.
        /// </summary>
        public string id_carscar = "";

        /// <summary>
        /// Only stores the three values; nothing is validated and no connection is opened here.
        /// </summary>
        public assistenza(string ip_serv,DataTable elenco_negozi_attivi,DataTable elenco_tutti_negozi) {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Every string spliced into a quoted SQL literal in this class goes through here. Null
        /// becomes the empty string, and otherwise MySqlHelper.EscapeString backslash-escapes
        /// quotes and similar characters, so the value stays inside its literal. Integers are
        /// appended with ToString and do not pass through it.
        /// </summary>
        private static string testoSql(string valore)
        {
            return valore == null ? "" : MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// With true, all state rows are returned. With false, only rows with id&gt;0 are returned,
        /// leaving out zero and negative ids. Any failure, including a failed connection, is
        /// swallowed and yields an empty table with no columns.
        /// </summary>
        public DataTable getstatiAssistenza(bool anche_stati_velocè) {
            DataTable result = new DataTable();
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                string query = "";
                if (anche_stati_velocè)
                    query = "select * from tabella_Stati";
                else
                    query = "select * from tabella_Stati where id>0";
                MySqlDataAdapter Data = new MySqlDataAdapter(query, dataConnection);
                Data.Fill(result);
                dataConnection.Close();
            }
            catch (Exception es) { }
            return result;
        }
        /// <summary>
        /// Inserts a state on the master and reads the new key in the same round trip. It then
        /// rebuilds the insert with that key and hands it to DB_Utility, so the statement passed on
        /// carries the id the master assigned. Any failure is rethrown before anything is passed
        /// on.
        /// </summary>
        public void inserisci_stato_Assistenza(string titolo, string tipo,int visibile,int primo_Stato,int ultimo_Stato,string operazione,string report,string sms)
        {
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                MySqlCommand command = dataConnection.CreateCommand();
                string query = "insert into tabella_stati(report,sw,stato,visibile,primo_stato,ultimo_stato,operazione,sms) values('" + testoSql(report) + "','" + testoSql(tipo) + "','" + testoSql(titolo) + "'," + visibile.ToString() + ",'" + primo_Stato.ToString() + "','" + ultimo_Stato.ToString() + "','" + testoSql(operazione) + "','" + testoSql(sms) + "');select last_insert_id()";
                command.CommandText = query;
                // ExecuteScalar returns the first column of the first result set. The insert
                // yields no result set, so this is the value of last_insert_id().
                string newid = command.ExecuteScalar().ToString();
                // This second text is not run on the master; it only differs from the first by the
                // explicit id column.
                query = "insert into tabella_stati(report,sw,stato,visibile,primo_stato,ultimo_stato,operazione,sms,id) values('" + testoSql(report) + "','" + testoSql(tipo) + "','" + testoSql(titolo) + "'," + visibile.ToString() + ",'" + primo_Stato.ToString() + "','" + ultimo_Stato.ToString() + "','" + testoSql(operazione) + "','" + testoSql(sms) + "'," + newid+")";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                dataConnection.Close();
            }
            catch (Exception er) { throw er; }
        }
        /// <summary>
        /// Updates the master row first and then passes the identical statement on. If no row
        /// matches the id, ExecuteNonQuery affects 0 rows, no error is raised and the statement is
        /// still passed on.
        /// </summary>
        public void update_stato_Assistenza(string id,string titolo, string tipo, int visibile, int primo_stato, int ultimo_Stato, string operazione, string report, string sms)
        {
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                MySqlCommand command = dataConnection.CreateCommand();
                string query = "update tabella_stati set report='" + testoSql(report) + "',sw='" + testoSql(tipo) + "',stato='" + testoSql(titolo) + "',visibile='" + visibile.ToString() + "',primo_stato='" + primo_stato.ToString() + "',ultimo_stato='" + ultimo_Stato.ToString() + "',operazione='" + testoSql(operazione) + "',sms='" + testoSql(sms) + "' where id='" + testoSql(id) + "'";
                command.CommandText = query;
                command.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                dataConnection.Close();
            }
            catch (Exception er) { throw er; }
        }

        /// <summary>
        /// Returns service centres with their supplier name in column Forn. The first SELECT joins
        /// centres whose id_fornitore, followed by the literal '.0.1', equals an anagrafica CODICE
        /// of type FORNITORE. The second SELECT adds centres with an empty id_fornitore and Forn
        /// ''. Failures are swallowed and give an empty, column-less table.
        /// </summary>
        public DataTable getCentriAssistenza(bool isveloce)
        {
            DataTable result = new DataTable();
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                string query = "SELECT C.*,A.RagioneSociale as Forn FROM centri_assistenza AS C "+
                        "JOIN anagrafica AS A ON CONCAT(C.id_fornitore,'.0.1')=A.CODICE where A.tipo = 'FORNITORE' ";
                        query+= " UNION SELECT C.*,'' AS Forn FROM centri_assistenza AS C where C.id_fornitore = '' ";
                // The flag chooses which id comparison is appended to the end of the query text.
                // Both comparisons are against the string '0', so a row with id 0 matches neither.
                if (isveloce)
                    query += " and id <'0'";
                else
                    query += " and id >'0'";
                MySqlDataAdapter Data = new MySqlDataAdapter(query, dataConnection);
                Data.Fill(result);
                dataConnection.Close();                
            }
            catch (Exception es) { }
            return result;
        }

        /// <summary>
        /// Deletes by id on the master, then passes the same delete on. A missing id deletes
        /// nothing and is not an error.
        /// </summary>
        public void cancella_moduloassistenza(string id)
        {
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                MySqlCommand command = dataConnection.CreateCommand();
                string query = "delete from moduli_assistenze where id='" + testoSql(id) + "'";
                MySqlCommand mycommand = new MySqlCommand(query, dataConnection);
                mycommand.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                dataConnection.Close();
            }
            catch (Exception er) { throw er; }
        }

        /// <summary>
        /// Returns the master's new id as a string. The statement passed on repeats the insert with
        /// that id spelled out, as in inserisci_stato_Assistenza.
        /// </summary>
        public string inserisci_moduloassistenza(string alias, string note)
        {
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                MySqlCommand command = dataConnection.CreateCommand();
                string query = "insert into moduli_assistenze(alias,note)values('" + testoSql(alias) + "','" + testoSql(note) + "');select last_insert_id()";
                command.CommandText = query;
                string newid = command.ExecuteScalar().ToString();
                query = "insert into moduli_assistenze(alias,note,id) values('" + testoSql(alias) + "','" + testoSql(note) + "'," + newid + ")";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                dataConnection.Close();
                return newid;
            }
            catch (Exception er) { throw er; }
        }

        /// <summary>
        /// With esegui_su_npuntocassa true, only the master row is updated: note and alias change,
        /// visibile is not touched and nothing is passed to DB_Utility. With false, the shop
        /// database at magazzino.ip/nomedb is updated, including visibile, and the statement is
        /// passed to scriviInSql with magazzino.codice. In both branches errors are written to
        /// standard error and rethrown after the connection is closed.
        /// </summary>
        public void update_moduloassistenza_(string id, string alias, string note, int visibile, daticentri magazzino, bool esegui_su_npuntocassa)
        {
            int def = 0;
            if (esegui_su_npuntocassa)
            {
                MySqlConnection mySqlConnection = null;
                try
                {
                    MySqlCommand cmd;
                    mySqlConnection = new Connessione().connect_master(ip_server);
                    cmd = mySqlConnection.CreateCommand();
                    string queryUpdate = "update moduli_assistenze set note='" + testoSql(note) + "',alias='" + testoSql(alias) + "' where id='" + testoSql(id) + "'";
                    cmd.CommandText = queryUpdate;
                    def = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); throw ex; }
                finally {mySqlConnection.Close();}
            }
            else {
                MySqlConnection connection = null;
                try
                {
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    string queryUpdateDettaglio = "";
                    connection = new Connessione().connect_shop(magazzino.ip, magazzino.nomedb);
                    // visibile is an int and is concatenated inside quotes without going through
                    // testoSql.
                    queryUpdateDettaglio = "update moduli_assistenze set note='" + testoSql(note) +
                                    "',alias='" + testoSql(alias) +
                                    "',visibile='" + visibile + "'" +
                                    "  where id='" + testoSql(id) + "'";
                    MySqlCommand cmd = new MySqlCommand(queryUpdateDettaglio, connection);
                    def = cmd.ExecuteNonQuery();
                    // Reached only after the local update ran without throwing, so a failed update
                    // is never passed on.
                    db.scriviInSql(queryUpdateDettaglio, magazzino.codice.ToString());
                    cmd.Dispose();
                }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); throw ex; }
                finally { connection.Close(); }
            }
        }

        
        /// <summary>
        /// Same insert-then-repeat-with-id pattern as inserisci_stato_Assistenza, applied to
        /// centri_Assistenza. visibile is written unquoted as an integer.
        /// </summary>
        public void inserisci_centro_Assistenza(string titolo, string tipo, int visibile,string id_fornitore,string emailcat)
        {
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                MySqlCommand command = dataConnection.CreateCommand();
                string query = "insert into centri_Assistenza(tipo,titolo,visibile,id_fornitore,emailcat) values('" + testoSql(tipo) + "','" + testoSql(titolo) + "'," + visibile.ToString() + ",'" + testoSql(id_fornitore) + "','" + testoSql(emailcat) + "');select last_insert_id()";
                command.CommandText = query;
                string newid = command.ExecuteScalar().ToString();
                query = "insert into centri_Assistenza(tipo,titolo,visibile,id_fornitore,emailcat,id) values('" + testoSql(tipo) + "','" + testoSql(titolo) + "'," + visibile.ToString() + ",'" + testoSql(id_fornitore) + "','" + testoSql(emailcat) + "'," + newid + ")";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                dataConnection.Close();
            }
            catch (Exception er) { throw er; }
        }
        /// <summary>
        /// Overwrites every editable column of the centre, including id_fornitore and emailcat. Any
        /// argument left empty therefore clears that column rather than keeping its old value.
        /// </summary>
        public void update_centro_Assistenza(string id, string titolo, string tipo, int visibile,string id_forn,string emailcat)
        {
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                MySqlCommand command = dataConnection.CreateCommand();
                string query = "update centri_Assistenza set tipo='" + testoSql(tipo) + "',titolo='" + testoSql(titolo) + "',visibile='" + visibile.ToString() + "',id_fornitore='"+testoSql(id_forn)+"',emailcat='"+testoSql(emailcat)+"' where id='" + testoSql(id) + "'";
                command.CommandText = query;
                command.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                dataConnection.Close();
            }
            catch (Exception er) { throw er; }
        }
        /// <summary>
        /// No try block here: a connection or query failure propagates straight to the caller. Rows
        /// come back ordered by ascending id.
        /// </summary>
        public DataTable getElencoModuliAssistenza()
        {
            MySqlConnection mc = new Connessione().connect_master(ip_server);
            DataTable et = new DataTable();            
            string x = "select * from moduli_assistenze order by id asc";
            MySqlDataAdapter Data = new MySqlDataAdapter(x, mc);
            Data.Fill(et);
            mc.Close();
            return et;
        }

        /// <summary>
        /// Opens the shop database named nomedb on ip_server and binds ID as a parameter. It
        /// returns true only if a row with that id has visibile=1; a missing row or visibile 0
        /// gives false.
        /// </summary>
        public bool ModuloAssistenzaVisibilesuPDV(string nomedb,string ID)
        {
            bool tov = false;
            MySqlConnection mc;
            mc = new Connessione().connect_shop(ip_server, nomedb);
            DataTable dt_ = new DataTable();
            string q_modulo = "select * from moduli_assistenze WHERE id=@id and visibile=1";
            MySqlDataAdapter dd = new MySqlDataAdapter(q_modulo, mc);
            dd.SelectCommand.Parameters.AddWithValue("@id", ID);
            dd.Fill(dt_);
            mc.Close();
            if (dt_.Rows.Count > 0)
                tov = true;
            return tov;
        }
        /// <summary>
        /// Builds the detailed or per-practice list of assistance records from one shop database.
        /// The columns are defined up front, then the query is assembled from the non-empty
        /// filters, then each reader row is normalised into the table. When soloTestata is true the
        /// result is grouped by num_pratica, has no "selez" column, and totprev is the sum of
        /// preventivo, or labour plus parts when that is positive.
        /// </summary>
        public DataTable getElencoAssistenze(string nomecentro, string nomedb, string codice, string descrizione, string stato, 
                                         string numprat, string dal, string al, bool soloTestata,string num_gestore,string cliente,string barcode_assist)
        {
            MySqlConnection mc = null;
            DataTable dt = new DataTable();            
            string q = "";
            try
            {
                // The "selez" column exists only in detail mode; later code writes it under the
                // same condition.
                if(!soloTestata)
                    dt.Columns.Add("selez");
                dt.Columns.Add("id");
                dt.Columns.Add("tipo_assist");
                dt.Columns.Add("id_stato");
                dt.Columns.Add("stato");
                dt.Columns.Add("data_inizio", typeof(DateTime));
                dt.Columns.Add("data_modifica", typeof(DateTime));
                dt.Columns.Add("note");
                dt.Columns.Add("cf");
                dt.Columns.Add("cliente");
                dt.Columns.Add("indirizzo");
                dt.Columns.Add("tel");
                dt.Columns.Add("cell");
                dt.Columns.Add("email");
                dt.Columns.Add("codice_uscito");
                dt.Columns.Add("descr_uscito");
                dt.Columns.Add("imei_uscito");
                dt.Columns.Add("centro_assist");
                dt.Columns.Add("id_operatore");
                dt.Columns.Add("operatore");
                dt.Columns.Add("tipo");
                dt.Columns.Add("num_pratica");
                dt.Columns.Add("codice_rientrato");
                dt.Columns.Add("descr_rientrato");
                dt.Columns.Add("imei_rientrato");
                dt.Columns.Add("note_rientrato");
                dt.Columns.Add("pdv");
                dt.Columns.Add("id_carscar");
                dt.Columns.Add("accessori");
                dt.Columns.Add("artcortesia");
                dt.Columns.Add("id_carscar_master");
                dt.Columns.Add("numero_gestore");
                dt.Columns.Add("id_moduli_assistenze");
                dt.Columns.Add("garanzia");
                dt.Columns.Add("preventivo");
                dt.Columns.Add("annullata");
                dt.Columns.Add("esame_visivo");
                dt.Columns.Add("esame_visivo_img");
                dt.Columns.Add("totprev");
                dt.Columns.Add("preventivo_bloccato");
                dt.Columns.Add("pratica_chiusa");
                dt.Columns.Add("importo_ricambi");
                dt.Columns.Add("importo_manodopera");
                // This connection is closed in the finally block whether the read succeeds or
                // throws.
                mc = new Connessione().connect_shop(ip_server, nomedb);
                // The caller's nomecentro comes back unchanged as column pdv on every row.
                q = "select m.*,CONCAT(o.nome,' ',o.cognome) as operatore,@nomecentro as pdv,CONCAT(m.nome,' ',m.cognome) as nome_cliente ";
                // The summed totprev only makes sense with the GROUP BY added when soloTestata is
                // true; in detail mode each row carries its own preventivo.
                if (soloTestata)
                    q += ",sum(preventivo) AS totprev ";
                else
                    q += ",preventivo AS totprev ";
                // "where 1=1" lets every optional filter below start with " and". The inner join
                // drops records whose id_operatore has no matching operatori.IDdip.
                q += " from mag_assistenza as m join operatori as o on m.id_operatore=o.IDdip  where 1=1";
                if (!codice.Equals(""))
                {
                    q = q + " and  (codice_rientrato = @codice or  codice_uscito = @codice)";
                }
                if (!descrizione.Equals(""))
                {
                    q = q + " and  (descr_rientrato like CONCAT('%',@descrizione,'%') or  descr_uscito like CONCAT('%',@descrizione,'%'))";
                }
                if(!barcode_assist.Equals(""))
                    q = q + " and barcode_assistenza=@barcode_assist";
                // This filter reads the instance field tipo, not a parameter of this method.
                if (!tipo.Equals(""))
                    q = q + " and tipo=@tipo";
                if (!stato.Equals(""))
                    q = q + " and stato=@stato";
                if (!numprat.Equals(""))
                    q = q + " and num_pratica=@numprat";
                if (!num_gestore.Equals(""))
                    q = q + " and numero_gestore=@num_gestore";
                if(!cliente.Equals(""))
                    q = q + " and CONCAT(m.nome,' ',m.cognome) like CONCAT('%',@cliente,'%')";
                // The date range is applied only when both bounds are non-empty; with just one
                // bound no date filter is added. The bounds are bound as strings.
                if (!dal.Equals("") && !al.Equals(""))
                {
                    q = q + " and (data_inizio>=@dal and data_inizio<=@al)";
                }
                // In header mode the rows are also ordered by id descending; detail mode adds no
                // ORDER BY.
                if (soloTestata) {
                    q += " GROUP BY num_pratica order by id desc";
                }

                // Every parameter is bound even when its filter was not appended, so the same
                // binding block serves any combination of filters.
                MySqlCommand cmd = new MySqlCommand(q, mc);
                cmd.Parameters.AddWithValue("@nomecentro", nomecentro);
                cmd.Parameters.AddWithValue("@codice", codice);
                cmd.Parameters.AddWithValue("@descrizione", descrizione);
                cmd.Parameters.AddWithValue("@barcode_assist", barcode_assist);
                cmd.Parameters.AddWithValue("@tipo", tipo);
                cmd.Parameters.AddWithValue("@stato", stato);
                cmd.Parameters.AddWithValue("@numprat", numprat);
                cmd.Parameters.AddWithValue("@num_gestore", num_gestore);
                cmd.Parameters.AddWithValue("@cliente", cliente);
                cmd.Parameters.AddWithValue("@dal", dal);
                cmd.Parameters.AddWithValue("@al", al);
                MySqlDataReader data = cmd.ExecuteReader();
                while (data.Read())
                {
                    DataRow dr = dt.NewRow();                    
                    dr["id"] = Convert.IsDBNull(data["id"]) ? "" : Convert.ToString(data["id"]);
                    dr["tipo_assist"] = Convert.IsDBNull(data["tipo_assist"]) ? "" : Convert.ToString(data["tipo_assist"]);
                    dr["id_stato"] = Convert.IsDBNull(data["id_stato"]) ? "" : Convert.ToString(data["id_stato"]);
                    dr["stato"] = Convert.IsDBNull(data["stato"]) ? "" : Convert.ToString(data["stato"]);
                    dr["data_inizio"] = Convert.IsDBNull(data["data_inizio"]) ? "" : Convert.ToDateTime(data["data_inizio"]).ToString("dd/MM/yyyy");
                    dr["data_modifica"] = Convert.IsDBNull(data["data_modifica"]) ? "" : Convert.ToDateTime(data["data_modifica"]).ToString("dd/MM/yyyy");
                    dr["note"] = Convert.IsDBNull(data["note"]) ? "" : Convert.ToString(data["note"]);
                    dr["cf"] = Convert.IsDBNull(data["cf"]) ? "" : Convert.ToString(data["cf"]);
                    // The client name comes from cliente, falling back to ragione_sociale, and
                    // then to nome + " " + cognome. For example, empty cliente, empty
                    // ragione_sociale, nome "A" and NULL cognome give "A ".
                    string nome_c = Convert.IsDBNull(data["cliente"]) ? "" : Convert.ToString(data["cliente"]);
                    if (nome_c.Equals(""))
                    {
                        nome_c = Convert.IsDBNull(data["ragione_sociale"]) ? "" : Convert.ToString(data["ragione_sociale"]);
                        if (nome_c.Equals("")) 
                        {
                            string nome = Convert.IsDBNull(data["nome"]) ? "" : Convert.ToString(data["nome"]);
                            string cognome = Convert.IsDBNull(data["cognome"]) ? "" : Convert.ToString(data["cognome"]);

                            nome_c = nome + " " + cognome;
                        }
                    }

                    dr["cliente"] = nome_c;
                    string indirizzo_ = Convert.IsDBNull(data["indirizzo"]) ? "" : Convert.ToString(data["indirizzo"]);
                    // cap is appended directly after the street with no separator; DBNull values
                    // print as empty. For example, indirizzo "V", cap "C", citta "T", provincia
                    // "P" become "VC T (P)".
                    indirizzo_ += data["cap"].ToString() + " " + data["citta"].ToString() + " (" + data["provincia"].ToString() + ")";
                    dr["indirizzo"] = indirizzo_;
                    dr["tel"] = Convert.IsDBNull(data["tel"]) ? "" : Convert.ToString(data["tel"]);
                    dr["cell"] = Convert.IsDBNull(data["cell"]) ? "" : Convert.ToString(data["cell"]);
                    dr["email"] = Convert.IsDBNull(data["email"]) ? "" : Convert.ToString(data["email"]);
                    dr["centro_assist"] = Convert.IsDBNull(data["centro_assist"]) ? "" : Convert.ToString(data["centro_assist"]);
                    dr["id_operatore"] = Convert.IsDBNull(data["id_operatore"]) ? "" : Convert.ToString(data["id_operatore"]);
                    dr["operatore"] = Convert.IsDBNull(data["operatore"]) ? "" : Convert.ToString(data["operatore"]);
                    dr["tipo"] = Convert.IsDBNull(data["tipo"]) ? "" : Convert.ToString(data["tipo"]);
                    dr["num_pratica"] = Convert.IsDBNull(data["num_pratica"]) ? "" : Convert.ToString(data["num_pratica"]);
                    dr["codice_rientrato"] = Convert.IsDBNull(data["codice_rientrato"]) ? "" : Convert.ToString(data["codice_rientrato"]);
                    dr["descr_rientrato"] = Convert.IsDBNull(data["descr_rientrato"]) ? "" : Convert.ToString(data["descr_rientrato"]);
                    dr["imei_rientrato"] = Convert.IsDBNull(data["imei_rientrato"]) ? "" : Convert.ToString(data["imei_rientrato"]);
                    dr["note_rientrato"] = Convert.IsDBNull(data["note_rientrato"]) ? "" : Convert.ToString(data["note_rientrato"]);
                    dr["id_carscar_master"] = Convert.IsDBNull(data["id_carscar_master"]) ? "" : Convert.ToString(data["id_carscar_master"]);
                    dr["pdv"] = Convert.IsDBNull(data["pdv"]) ? "" : Convert.ToString(data["pdv"]);
                    // These four columns skip the IsDBNull check; Convert.ToString turns DBNull
                    // into "".
                    dr["accessori"] = Convert.ToString(data["accessori"]);
                    dr["artcortesia"] = Convert.ToString(data["art_cortesia"]);
                    dr["id_moduli_assistenze"] = Convert.ToString(data["id_moduli_assistenze"]);
                    string id_carscar_ = Convert.IsDBNull(data["id_carscar"]) ? "" : Convert.ToString(data["id_carscar"]);
                    string codice_uscito_ = Convert.IsDBNull(data["codice_uscito"]) ? "" : Convert.ToString(data["codice_uscito"]);
                    string descr_uscito_ = Convert.IsDBNull(data["descr_uscito"]) ? "" : Convert.ToString(data["descr_uscito"]);
                    string imei_uscito_ = Convert.IsDBNull(data["imei_uscito"]) ? "" : Convert.ToString(data["imei_uscito"]);
                    dr["id_carscar"] = id_carscar_;
                    dr["codice_uscito"] = codice_uscito_;
                    dr["descr_uscito"] = descr_uscito_;
                    dr["imei_uscito"] = imei_uscito_;
                    dr["numero_gestore"] = Convert.ToString(data["numero_gestore"]);
                    // A detail row is marked selected when any of the outgoing code, description,
                    // IMEI or id_carscar is non-empty, and unselected only when all four are
                    // empty.
                    if(!soloTestata) {
                        if (codice_uscito_.Equals("") && descr_uscito_.Equals("") && imei_uscito_.Equals("") && id_carscar_.Equals(""))
                            dr["selez"] = false;
                        else
                            dr["selez"] = true;
                    }                        
                    // A NULL or "0" value becomes "NO"; any other value, such as "1" or "2",
                    // becomes "SI". annullata, preventivo_bloccato and pratica_chiusa follow the
                    // same rule below.
                    var gar = Convert.IsDBNull(data["garanzia"]) ? "0" : Convert.ToString(data["garanzia"]);
                    if (gar.Equals("0")) gar = "NO";
                    else gar = "SI";
                    dr["garanzia"] = gar;

                    // Doubles are stored into untyped columns, which hold them as strings.
                    dr["preventivo"] = Convert.IsDBNull(data["preventivo"]) ? 0.0 : Convert.ToDouble(data["preventivo"]);
                    dr["totprev"] = Convert.IsDBNull(data["totprev"]) ? 0.0 : Convert.ToDouble(data["totprev"]);
                    var annul = Convert.IsDBNull(data["annullata"]) ? "0" : Convert.ToString(data["annullata"]);
                    if (annul.Equals("0")) annul = "NO";
                    else annul = "SI";


                    dr["annullata"] = annul;
                    dr["esame_visivo"] = Convert.IsDBNull(data["esame_visivo"]) ? "" : Convert.ToString(data["esame_visivo"]);
                    dr["esame_visivo_img"] = Convert.IsDBNull(data["esame_visivo_img"]) ? "" : Convert.ToString(data["esame_visivo_img"]);
                    double manodopera = Convert.IsDBNull(data["importo_manodopera"]) ? 0.0 : Convert.ToDouble(data["importo_manodopera"]);
                    double ricambi = Convert.IsDBNull(data["importo_ricambi"]) ? 0.0 : Convert.ToDouble(data["importo_ricambi"]);
                    // A NULL labour or parts amount counts as 0 in this subtotal.
                    double stotale = manodopera + ricambi;

                    dr["importo_manodopera"] = manodopera;
                    dr["importo_ricambi"] = ricambi;
                    // In header mode a positive labour-plus-parts subtotal replaces the summed
                    // preventivo. For example, 30 + 20 gives 50 whatever the sum was. A subtotal
                    // of 0 leaves the summed value in place.
                    if (soloTestata && stotale > 0)
                        dr["totprev"] = stotale;

                    var preventivo_bloccato = Convert.IsDBNull(data["preventivo_bloccato"]) ? "0" : Convert.ToString(data["preventivo_bloccato"]);
                    if (preventivo_bloccato.Equals("0")) preventivo_bloccato = "NO";
                    else preventivo_bloccato = "SI";
                    dr["preventivo_bloccato"] = preventivo_bloccato;

                    var chiusa = Convert.IsDBNull(data["pratica_chiusa"]) ? "0" : Convert.ToString(data["pratica_chiusa"]);
                    if (chiusa.Equals("0")) chiusa = "NO";
                    else chiusa = "SI";
                    dr["pratica_chiusa"] = chiusa;
                    dt.Rows.Add(dr);
                }
                data.Close();
            }catch(Exception es){ Console.Error.WriteLine(es.Message); throw es; }
            finally { mc.Close(); }
            return dt;
        }
        /// <summary>
        /// Returns the lines of one practice's estimate with code, description and price. The query
        /// matches mag_assisteza_dettagliPreventivo rows for the practice against articolo rows,
        /// each left-joined to its VAT rate. The inner join on codice drops lines whose code has no
        /// article. Cost, receipt and VAT columns are selected but not copied into the result.
        /// </summary>
        public DataTable getElenco_artRiparazione(string idpratica, string nomedb)
        {
            MySqlConnection mc = null;
            DataTable dt = new DataTable();
            string q = "";
            try
            {
                dt.Columns.Add("codice");
                dt.Columns.Add("descrizione");
                dt.Columns.Add("prezzo");
                mc = new Connessione().connect_shop(ip_server, nomedb);
                q = @"select assist.*,art.costoultimo as costo,art.scontrino as scontrino,art.iva as codice_iva,art.aliquota as aliquota_iva from
                    (select a.*, i.aliquota from articolo as a left join tabella_iva as i on a.iva = i.codice) as art
                    join (select * from mag_assisteza_dettagliPreventivo where id_assistenza = @idpratica) as assist on art.codice = assist.codice";
                MySqlCommand cmd = new MySqlCommand(q, mc);
                cmd.Parameters.AddWithValue("@idpratica", idpratica);
                MySqlDataReader data = cmd.ExecuteReader();
                while (data.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["codice"] = Convert.IsDBNull(data["codice"]) ? "" : Convert.ToString(data["codice"]);
                    dr["descrizione"] = Convert.IsDBNull(data["descrizione"]) ? "" : Convert.ToString(data["descrizione"]);
                    dr["prezzo"] = Convert.IsDBNull(data["prezzo"]) ? 0.0 : Convert.ToDouble(data["prezzo"]);
                    dt.Rows.Add(dr);
                }
                data.Close();
            }
            catch (Exception es) { Console.Error.WriteLine(es.Message); throw es; }
            finally { mc.Close(); }
            return dt;
        }

        /// <summary>
        /// A lighter listing for one shop: it has fewer columns, no estimate or flag columns, and
        /// adds a "nomedb" column. It differs from getElencoAssistenze in the available filters and
        /// in having no ORDER BY. It uses the same 1=1 filter chaining, the same client-name and
        /// address rules, and the same "selez" rule.
        /// </summary>
        public DataTable getElencoAssistenzepdv(string nomecentro,string nomedb,string codice, string stato,
                                                string numprat, string dal, string al, bool soloTestata,string cliente,string imei)
        {
            MySqlConnection mc = null;
            DataTable dt = new DataTable();
            string q = "";
            try
            {
                if(!soloTestata)
                    dt.Columns.Add("selez");
                dt.Columns.Add("id");
                dt.Columns.Add("tipo_assist");
                dt.Columns.Add("id_stato");
                dt.Columns.Add("stato");
                // data_modifica is an untyped column here, whereas getElencoAssistenze declares it
                // as DateTime.
                dt.Columns.Add("data_inizio",typeof(DateTime));
                dt.Columns.Add("data_modifica");
                dt.Columns.Add("note");
                dt.Columns.Add("cf");
                dt.Columns.Add("cliente");
                dt.Columns.Add("indirizzo");
                dt.Columns.Add("tel");
                dt.Columns.Add("cell");
                dt.Columns.Add("email");
                dt.Columns.Add("codice_uscito");
                dt.Columns.Add("descr_uscito");
                dt.Columns.Add("imei_uscito");
                dt.Columns.Add("centro_assist");
                dt.Columns.Add("id_operatore");
                dt.Columns.Add("operatore");
                dt.Columns.Add("tipo");
                dt.Columns.Add("num_pratica");
                dt.Columns.Add("codice_rientrato");
                dt.Columns.Add("descr_rientrato");
                dt.Columns.Add("imei_rientrato");
                dt.Columns.Add("note_rientrato");
                dt.Columns.Add("pdv");
                dt.Columns.Add("id_carscar");
                dt.Columns.Add("accessori");
                dt.Columns.Add("artcortesia");
                dt.Columns.Add("id_carscar_master");
                dt.Columns.Add("nomedb");
                mc = new Connessione().connect_shop(ip_server, nomedb);
                q = "select m.*,CONCAT(o.nome,' ',o.cognome) as operatore,@nomecentro as pdv from mag_assistenza as m join operatori as o on m.id_operatore=o.IDdip  where 1=1";
                if (!codice.Equals(""))
                {
                    q = q + " and  (codice_rientrato = @codice or  codice_uscito = @codice)";
                }
                // The IMEI filter matches only imei_uscito, not imei_rientrato.
                if (!imei.Equals(""))
                {
                    q = q + " and  (imei_uscito = @imei )";
                }
                if (!cliente.Equals(""))
                {
                    // Client search here concatenates nome and cognome without a table alias.
                    q = q + " and Concat(nome,' ',cognome) like CONCAT('%',@cliente,'%')";
                }
                if (!tipo.Equals(""))
                    q = q + " and tipo=@tipo";
                if (!stato.Equals(""))
                    q = q + " and stato=@stato";
                if (!numprat.Equals(""))
                    q = q + " and num_pratica=@numprat";
                if (!dal.Equals("") && !al.Equals(""))
                {
                    q = q + " and (data_inizio>=@dal and data_inizio<=@al)";
                }
                // Grouping by num_pratica here adds no sum; each group shows the values of one of
                // its rows.
                if (soloTestata) { 
                    q += " GROUP BY num_pratica";
                }
                MySqlCommand cmd = new MySqlCommand(q, mc);
                cmd.Parameters.AddWithValue("@nomecentro", nomecentro);
                cmd.Parameters.AddWithValue("@codice", codice);
                cmd.Parameters.AddWithValue("@imei", imei);
                cmd.Parameters.AddWithValue("@cliente", cliente);
                cmd.Parameters.AddWithValue("@tipo", tipo);
                cmd.Parameters.AddWithValue("@stato", stato);
                cmd.Parameters.AddWithValue("@numprat", numprat);
                cmd.Parameters.AddWithValue("@dal", dal);
                cmd.Parameters.AddWithValue("@al", al);
                MySqlDataReader data = cmd.ExecuteReader();
                while (data.Read())
                {
                    DataRow dr = dt.NewRow();
                    // Each row is stamped with the database it was read from, so rows remain
                    // traceable once tables from several shops are combined.
                    dr["nomedb"] = nomedb;
                    dr["id"] = Convert.IsDBNull(data["id"]) ? "" : Convert.ToString(data["id"]);
                    dr["tipo_assist"] = Convert.IsDBNull(data["tipo_assist"]) ? "" : Convert.ToString(data["tipo_assist"]);
                    dr["id_stato"] = Convert.IsDBNull(data["id_stato"]) ? "" : Convert.ToString(data["id_stato"]);
                    dr["stato"] = Convert.IsDBNull(data["stato"]) ? "" : Convert.ToString(data["stato"]);
                    dr["data_inizio"] = Convert.IsDBNull(data["data_inizio"]) ? "" : Convert.ToDateTime(data["data_inizio"]).ToString("dd/MM/yyyy");
                    dr["data_modifica"] = Convert.IsDBNull(data["data_modifica"]) ? "" : Convert.ToDateTime(data["data_modifica"]).ToString("dd/MM/yyyy");
                    dr["note"] = Convert.IsDBNull(data["note"]) ? "" : Convert.ToString(data["note"]);
                    dr["cf"] = Convert.IsDBNull(data["cf"]) ? "" : Convert.ToString(data["cf"]);
                    string nome_c = Convert.IsDBNull(data["cliente"]) ? "" : Convert.ToString(data["cliente"]);
                    if (nome_c.Equals(""))
                    {
                        nome_c = Convert.IsDBNull(data["ragione_sociale"]) ? "" : Convert.ToString(data["ragione_sociale"]);
                        if (nome_c.Equals(""))
                        {
                            string nome = Convert.IsDBNull(data["nome"]) ? "" : Convert.ToString(data["nome"]);
                            string cognome = Convert.IsDBNull(data["cognome"]) ? "" : Convert.ToString(data["cognome"]);

                            nome_c = nome + " " + cognome;
                        }
                    }
                        
                    dr["cliente"] = nome_c;
                    string indirizzo_ = Convert.IsDBNull(data["indirizzo"]) ? "" : Convert.ToString(data["indirizzo"]);
                    indirizzo_ += data["cap"].ToString() + " " + data["citta"].ToString() + " (" + data["provincia"].ToString() + ")";
                    dr["indirizzo"] = indirizzo_;
                    dr["tel"] = Convert.IsDBNull(data["tel"]) ? "" : Convert.ToString(data["tel"]);
                    dr["cell"] = Convert.IsDBNull(data["cell"]) ? "" : Convert.ToString(data["cell"]);
                    dr["email"] = Convert.IsDBNull(data["email"]) ? "" : Convert.ToString(data["email"]);                    
                    dr["centro_assist"] = Convert.IsDBNull(data["centro_assist"]) ? "" : Convert.ToString(data["centro_assist"]);
                    dr["id_operatore"] = Convert.IsDBNull(data["id_operatore"]) ? "" : Convert.ToString(data["id_operatore"]);
                    dr["operatore"] = Convert.IsDBNull(data["operatore"]) ? "" : Convert.ToString(data["operatore"]);
                    dr["tipo"] = Convert.IsDBNull(data["tipo"]) ? "" : Convert.ToString(data["tipo"]);
                    dr["num_pratica"] = Convert.IsDBNull(data["num_pratica"]) ? "" : Convert.ToString(data["num_pratica"]);
                    dr["codice_rientrato"] = Convert.IsDBNull(data["codice_rientrato"]) ? "" : Convert.ToString(data["codice_rientrato"]);
                    dr["descr_rientrato"] = Convert.IsDBNull(data["descr_rientrato"]) ? "" : Convert.ToString(data["descr_rientrato"]);
                    dr["imei_rientrato"] = Convert.IsDBNull(data["imei_rientrato"]) ? "" : Convert.ToString(data["imei_rientrato"]);
                    dr["note_rientrato"] = Convert.IsDBNull(data["note_rientrato"]) ? "" : Convert.ToString(data["note_rientrato"]);
                    dr["id_carscar_master"] = Convert.IsDBNull(data["id_carscar_master"]) ? "" : Convert.ToString(data["id_carscar_master"]);
                    dr["pdv"] = Convert.IsDBNull(data["pdv"]) ? "" : Convert.ToString(data["pdv"]);
                    dr["accessori"] = Convert.ToString(data["accessori"]);
                    dr["artcortesia"] = Convert.ToString(data["art_cortesia"]);
                    
                    string id_carscar_ = Convert.IsDBNull(data["id_carscar"]) ? "" : Convert.ToString(data["id_carscar"]);
                    string codice_uscito_ = Convert.IsDBNull(data["codice_uscito"]) ? "" : Convert.ToString(data["codice_uscito"]);
                    string descr_uscito_ = Convert.IsDBNull(data["descr_uscito"]) ? "" : Convert.ToString(data["descr_uscito"]);
                    string imei_uscito_ = Convert.IsDBNull(data["imei_uscito"]) ? "" : Convert.ToString(data["imei_uscito"]);
                    dr["id_carscar"] = id_carscar_;
                    dr["codice_uscito"] = codice_uscito_;
                    dr["descr_uscito"] = descr_uscito_;
                    dr["imei_uscito"] = imei_uscito_;
                    if(!soloTestata) {
                        if (codice_uscito_.Equals("") && descr_uscito_.Equals("") && imei_uscito_.Equals("") && id_carscar_.Equals(""))
                            dr["selez"] = false;
                        else
                            dr["selez"] = true;
                    }                        
                    dt.Rows.Add(dr);
                }
                data.Close();
            }
            catch (Exception es) { Console.Error.WriteLine(es.Message); throw es; }
            finally { mc.Close(); }
            return dt;
        }
        /// <summary>
        /// For each row of centri, opens the shop database named in NomeCentro and asks
        /// ModuloAssistenzaVisibilesuPDV whether form id_modulo is visible there. Matches are
        /// inserted at position 0, so the output is in reverse input order: centres A, B and C, all
        /// visible, come back as C, B, A. A failure for any centre propagates and no partial table
        /// is returned.
        /// </summary>
        public DataTable getCentriVisualizzanoModulo(DataTable centri,string id_modulo)
        {
            DataTable restituisco_centri_assist = new DataTable();
            restituisco_centri_assist.Columns.Add("numcodice");
            restituisco_centri_assist.Columns.Add("puntovendita");
            for (int i = 0; i < centri.Rows.Count; i++)
            {
                if (ModuloAssistenzaVisibilesuPDV(centri.Rows[i]["NomeCentro"].ToString(), id_modulo))
                {
                    DataRow dr = restituisco_centri_assist.NewRow();
                    dr["numcodice"] = centri.Rows[i]["numcodice"].ToString();
                    dr["puntovendita"] = centri.Rows[i]["NomeCentro"].ToString();
                    restituisco_centri_assist.Rows.InsertAt(dr, 0);
                }
            }
            return restituisco_centri_assist;
        }
        /// <summary>
        /// Writes the state, operator, modification date, note and id_carscar fields onto the
        /// record with key id in the shop database of magazzino. On success it passes the statement
        /// to scriviInSql with the shop code. It returns true on success and otherwise logs and
        /// rethrows, so false is never returned.
        /// </summary>
        public bool modificaAssistenza_(daticentri magazzino)
        {
            MySqlConnection connection = null;
            DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
            string query = "";
            int returnUpdate = 0;
            bool resp = false;
            try
            {
                connection = new Connessione().connect_shop(magazzino.ip, magazzino.nomedb);
                // All values come from the instance fields, so the caller must fill them before
                // calling. An unset field writes an empty string, not NULL.
                query = "update mag_assistenza set id_stato='" + testoSql(id_stato) + "',stato ='" + testoSql(stato) + "',id_operatore='" + testoSql(id_operatore)
                    + "',data_modifica='" + testoSql(data_modifica) + "' ,note='" + testoSql(note) + "',id_carscar='"+testoSql(id_carscar)+"' where id='" + testoSql(id) + "'";
                MySqlCommand cmd = new MySqlCommand(query, connection);
                returnUpdate = cmd.ExecuteNonQuery();
                db.scriviInSql(query, magazzino.codice.ToString());
                cmd.Dispose();
                resp = true;
            }
            catch (Exception er) { Console.Error.WriteLine(er.Message); throw er; }
            finally { connection.Close(); }
            return resp;
        }
        /// <summary>
        /// Marks the record as cancelled by setting annullata to '1'; the row itself stays in
        /// place. It returns true or throws, like modificaAssistenza_.
        /// </summary>
        public bool annullaAssistenza_(daticentri magazzino)
        {
            MySqlConnection connection = null;
            DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
            string query = "";
            int returnUpdate = 0;
            bool resp = false;
            try
            {
                connection = new Connessione().connect_shop(magazzino.ip, magazzino.nomedb);
                query = "update mag_assistenza set annullata='1' where id='" + testoSql(id) + "'";
                MySqlCommand cmd = new MySqlCommand(query, connection);
                returnUpdate = cmd.ExecuteNonQuery();
                db.scriviInSql(query, magazzino.codice.ToString());
                cmd.Dispose();
                resp = true;
            }
            catch (Exception er) { Console.Error.WriteLine(er.Message); throw er; }
            finally { connection.Close(); }
            return resp;
        }
        /// <summary>
        /// Inserts a concluded carscar document header built from the instance fields into the shop
        /// database and returns its new id. The DB_Utility here is built with the active-shop table
        /// rather than the full list.
        /// </summary>
        public string inserisciDocGestioneAssistenza(daticentri obj_magazzino)
        {
            DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection connection = null;
            string query = "";
            
            string newid = "";
            try
            {
                connection = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                // idCentro is always '0' and concluso always 'SI'; data_modifica fills both
                // datadoc and data_movimento.
                query = "insert into carscar(Documento,numerodoc,datadoc,Magazzino,idCentro,Operatore,idOperatore,concluso,data_movimento,Totlordo) ";
                query = query + "values ('" + testoSql(tipo_doc) + "','" + testoSql(num_pratica) + "','" + testoSql(data_modifica) + "','" + testoSql(puntovendita) + "','0','" + testoSql(nome_operatore) + "',";
                query = query + "'" + testoSql(id_operatore) + "','SI','" + testoSql(data_modifica) + "','" + testoSql(tot_doc.ToString().Replace(",",".")) + "'); select last_insert_id()";
                MySqlCommand cmd = new MySqlCommand(query, connection);
                newid = cmd.ExecuteScalar().ToString();
                // The statement is passed on only when a usable id came back, meaning neither ""
                // nor "0". The text passed on is the one just executed, which includes the
                // trailing select and no explicit id.
                if (!newid.Equals("") && !newid.Equals("0"))
                {
                    db.scriviInSql(query, obj_magazzino.codice.ToString());
                    cmd.Dispose();
                }
            }
            catch (Exception er) { Console.Error.WriteLine(er.Message); throw er; }
            finally { connection.Close(); }
            return newid;
        }

        /// <summary>
        /// The update has no WHERE clause, so every row of configurazioni receives both values, on
        /// the master and in what is passed on. A null argument throws on ToString before reaching
        /// testoSql and is rethrown.
        /// </summary>
        public void salva_config_Assistenza(string tipo_Prezzo,string codart_assistenza)
        {
            try
            {
                MySqlConnection dataConnection = new Connessione().connect_master(ip_server);
                MySqlCommand command = dataConnection.CreateCommand();
                string query = "";
                query = "update configurazioni  set  tipo_prezzo = '" + testoSql(tipo_Prezzo.ToString()) + "',codart_assistenza='" + testoSql(codart_assistenza.ToString()) + "'";
                command.CommandText = query;
                command.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                dataConnection.Close();
            }
            catch (Exception er) { throw er; }
        }

        /// <summary>
        /// Returns tipo_prezzo and codart_assistenza for every configuration row. Errors are logged
        /// to standard error and rethrown after the connection is closed.
        /// </summary>
        public DataTable get_config_Assistenza()
        {
            MySqlConnection mc = null;
            DataTable resp = new DataTable();
            string q = "";
            try
            {
                mc = new Connessione().connect_master(ip_server);
                q = "select tipo_prezzo,codart_assistenza from configurazioni ";
                MySqlDataAdapter Data = new MySqlDataAdapter(q, mc);
                // The invariant locale is set before Fill, so later culture-sensitive handling
                // inside the DataTable does not depend on the machine's regional settings.
                resp.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Data.Fill(resp);
                Data.Dispose();
            }
            catch (Exception es) { Console.Error.WriteLine(es.Message); throw es; }
            finally
            {
                mc.Close();
            }
            return resp;
        }


        
    }
}
