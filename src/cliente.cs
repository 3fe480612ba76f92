/*
 * Loads, searches, creates, updates and deletes customer rows in the anagrafica table of a master
 * MySQL database, and searches contact rows in a shop database. The public fields act as one
 * shared record: the lookup methods fill them from the first matching row and set esiste, the
 * write methods build their SQL from them, and getElencoClienti reads several of them as search
 * filters, so the order of calls decides which values a query sees. The insert, delete and both
 * anagrafica update methods pass their SQL text to DB_Utility.scriviSqlInLocale with the list of
 * all shops, but only when the statement changed at least one row. modifica_doc_anagCliente
 * instead passes a script for each active shop, whatever its row count. Most methods write the
 * exception message to standard error and rethrow it, while dammi_clienti and
 * getContatti_daRicontattare_scadenza return whatever table they had.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;


using System.Windows.Forms;


namespace AlraLix
{
    /// <summary>
    /// Holds one customer record in public fields, plus the server address and two shop tables
    /// given to the constructor. An instance is reused across calls, so a lookup that finds nothing
    /// leaves the previous record's values in place and only clears esiste.
    /// </summary>
    public class cliente
    {
        /// <summary>
        /// Active shops, read by movimentoCarScar_cliente_esistente (columns iplocal and Nomedb)
        /// and by modifica_doc_anagCliente (column numcodice). It is null after the parameterless
        /// constructor, so those two methods need the three-argument one.
        /// </summary>
        private DataTable elenco_negozi = null;
        /// <summary>
        /// All shops, handed to DB_Utility when the insert, delete and anagrafica update methods
        /// pass on their SQL.
        /// </summary>
        private DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Master server address used by every connect_master call here; it stays empty after the
        /// parameterless constructor.
        /// </summary>
        private string ip_server = "";

        /// <summary>
        /// Stored anagrafica.codice value, in the form probed by ricavaCodiceCliente, such as
        /// 41.0.2. elimina_cliente and modifica_cliente use it as an exact key, and
        /// getElencoClienti uses it as a substring filter.
        /// </summary>
        public string codice_cliente = "";
        public string id_anagrafica = "";
        /// <summary>
        /// Set to true by a lookup that found a row and to false when none matched. A lookup that
        /// throws leaves it unchanged.
        /// </summary>
        public bool esiste = false;
        public string cognome = "";
        public string nome = "";
        public string ragioneSociale = "";
        public string cf = "";
        public string pi = "";
        public string indirizzo = "";
        public string cap = "";
        public string localita = "";
        public string provincia = "";
        public string telefono = "";
        public string cellulare = "";
        public string fax = "";
        public string email = "";
        public string sitoweb = "";
        /// <summary>
        /// distributore and cliente_finale are written into SQL as the quoted text of the number
        /// and read back with Convert.ToInt32. A NULL column reads back as 0.
        /// </summary>
        public int distributore = 0;
        public int cliente_finale = 0;
        public string tipologia = "";
        public string codice_sdi = "";
        public string pec = "";
        public string nazione = "";
        public string note = "";
        /// <summary>
        /// This field and the next four are written only by modifica_anagrafica_da_contatto, and no
        /// lookup method fills them, so the caller must set them before that update.
        /// </summary>
        public string dataRicontatto = "";
        public string datanascita = "";
        public string luogonascita = "";
        public string autSMS = "";
        public string autEMAIL = "";

        /// <summary>
        /// Written unquoted into SQL after a comma is swapped for a dot, so a culture that formats
        /// 12.5 as 12,5 still yields 12.5. A NULL column reads back as 0.
        /// </summary>
        public decimal sconto = 0m;
        //Classi per la gestione dei clienti
        public cliente()
        {
        }

        /// <summary>
        /// Keeps the master address and both shop tables by reference; nothing is queried here.
        /// </summary>
        public cliente(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Turns null into an empty string, then escapes quote and backslash characters with
        /// MySqlHelper.EscapeString, so a value such as l'angolo stays inside the single-quoted
        /// literal that the write methods wrap around it.
        /// </summary>
        private static string testoSql(string valore)
        {
            return MySqlHelper.EscapeString(valore == null ? "" : valore);
        }
        //Lista dei clienti
        public DataTable getElencoClienti()
        {
            // Each non-empty field among ragioneSociale, cognome, nome, codice_cliente, cf and pi
            // adds a LIKE condition with the value wrapped in %. Setting only cognome to abc
            // matches every row whose surname contains abc and whose tipo is not FORNITORE. With
            // all fields empty, every such row is listed. The fields must not be null, because
            // Equals is called on them.
            MySqlConnection conn = null;
            DataTable tabella = new DataTable();
            string strsql = "";


            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);

                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;

                if (!ragioneSociale.Equals(""))
                {
                    strsql = strsql + " and ragionesociale like @ragionesociale";
                    // The % wrapping is applied to the bound value, so a % or _ in the search text
                    // still acts as a LIKE wildcard.
                    cmd.Parameters.AddWithValue("@ragionesociale", "%" + ragioneSociale + "%");

                }
                if (!cognome.Equals(""))
                {
                    strsql = strsql + " and cognome like @cognome";
                    cmd.Parameters.AddWithValue("@cognome", "%" + cognome + "%");
                }
                if (!nome.Equals(""))
                {
                    strsql = strsql + " and nome like @nome";
                    cmd.Parameters.AddWithValue("@nome", "%" + nome + "%");
                }

                if (!codice_cliente.Equals(""))
                {
                    strsql = strsql + " and codice like @codice";
                    cmd.Parameters.AddWithValue("@codice", "%" + codice_cliente + "%");
                }

                if (!cf.Equals(""))
                {
                    strsql = strsql + " and CF like @cf";
                    cmd.Parameters.AddWithValue("@cf", "%" + cf + "%");
                }
                if (!pi.Equals(""))
                {
                    strsql = strsql + " and PI like @pi";
                    cmd.Parameters.AddWithValue("@pi", "%" + pi + "%");
                }

                // The tipo condition is appended last, and the whole list is placed after where
                // 1=1, which lets every optional clause begin with and.
                strsql += " and (tipo<>'FORNITORE') ";

                // codice comes back with .0.2 removed, so 15.0.2 shows as 15, while
                // codice_originario keeps the stored value. That stored value is what the exact
                // codice match in elimina_cliente and modifica_cliente needs. Rows are ordered by
                // cognome.
                strsql = "select replace(codice,'.0.2','') as codice,ragionesociale,codice as codice_originario,cognome,nome,CF,PI,Indirizzo,CAP,Localita,Prov,Telefono,Cellulare,fax,email,web,distributore,cliente_finale,tipologia,nazione,codice_sdi,pec,id,note_anagrafica as note from anagrafica where 1=1 " + strsql + " order by cognome";
                cmd.CommandText = strsql;
                MySqlDataAdapter MyDA = new MySqlDataAdapter(cmd);
                // An invariant locale on the result table makes its later string comparisons and
                // sorting independent of the machine's regional settings.
                tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA.Fill(tabella);

                MyDA.Dispose();
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }

            return tabella;
        }
        /// <summary>
        /// Finds a row whose tipo is not fornitore and whose PI or CF equals the argument; the same
        /// parameter is bound to both. The first row returned is copied into the public fields, and
        /// any further matches are ignored. NULL columns become empty strings or zero, and on no
        /// match only esiste changes.
        /// </summary>
        public void getClienteBy_PI_CF(string strPiCf)
        {
            MySqlConnection conn = null;
            DataTable tabella = new DataTable();
            string strsql = "";


            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);

                strsql = "select * from anagrafica where tipo <> 'fornitore' and  (PI=@picf or CF=@picf)";

                MySqlCommand cmd = new MySqlCommand(strsql, conn);
                cmd.Parameters.AddWithValue("@picf", strPiCf);



                // The reader holds the connection until RPT.Close below, and the finally block
                // closes the connection even if reading fails.
                MySqlDataReader RPT = cmd.ExecuteReader();

                // HasRows is checked before Read, so the single Read always lands on a row.
                if (RPT.HasRows)
                {
                    RPT.Read();

                    DataRow drNuovo = tabella.NewRow();

                    esiste = true;

                    // Each column is tested for DBNull before conversion. A column missing from
                    // the result would make the indexer throw, so select * must expose codice, id,
                    // note_anagrafica, sconto_anagrafica and every other name read here.
                    codice_cliente = Convert.IsDBNull(RPT["codice"]) == true ? "" : Convert.ToString(RPT["codice"].ToString());
                    id_anagrafica = Convert.IsDBNull(RPT["id"]) == true ? "" : Convert.ToString(RPT["id"].ToString());
                    cognome = Convert.IsDBNull(RPT["cognome"]) == true ? "" : Convert.ToString(RPT["cognome"].ToString());
                    nome = Convert.IsDBNull(RPT["nome"]) == true ? "" : Convert.ToString(RPT["nome"].ToString());
                    ragioneSociale = Convert.IsDBNull(RPT["RagioneSociale"]) == true ? "" : Convert.ToString(RPT["RagioneSociale"].ToString());
                    cf = Convert.IsDBNull(RPT["cf"]) == true ? "" : Convert.ToString(RPT["cf"].ToString());
                    pi = Convert.IsDBNull(RPT["pi"]) == true ? "" : Convert.ToString(RPT["pi"].ToString());
                    indirizzo = Convert.IsDBNull(RPT["indirizzo"]) == true ? "" : Convert.ToString(RPT["indirizzo"].ToString());
                    cap = Convert.IsDBNull(RPT["cap"]) == true ? "" : Convert.ToString(RPT["cap"].ToString());
                    localita = Convert.IsDBNull(RPT["localita"]) == true ? "" : Convert.ToString(RPT["localita"].ToString());
                    provincia = Convert.IsDBNull(RPT["prov"]) == true ? "" : Convert.ToString(RPT["prov"].ToString());
                    telefono = Convert.IsDBNull(RPT["telefono"]) == true ? "" : Convert.ToString(RPT["telefono"].ToString());
                    cellulare = Convert.IsDBNull(RPT["cellulare"]) == true ? "" : Convert.ToString(RPT["cellulare"].ToString());
                    fax = Convert.IsDBNull(RPT["fax"]) == true ? "" : Convert.ToString(RPT["fax"].ToString());
                    email = Convert.IsDBNull(RPT["email"]) == true ? "" : Convert.ToString(RPT["email"].ToString());
                    sitoweb = Convert.IsDBNull(RPT["web"]) == true ? "" : Convert.ToString(RPT["web"].ToString());
                    distributore = Convert.IsDBNull(RPT["distributore"]) == true ? 0 : Convert.ToInt32(RPT["distributore"]);
                    cliente_finale = Convert.IsDBNull(RPT["cliente_finale"]) == true ? 0 : Convert.ToInt32(RPT["cliente_finale"]);
                    tipologia = Convert.IsDBNull(RPT["tipologia"]) == true ? "" : Convert.ToString(RPT["tipologia"].ToString());

                    codice_sdi = Convert.IsDBNull(RPT["codice_sdi"]) == true ? "" : Convert.ToString(RPT["codice_sdi"].ToString());

                    pec = Convert.IsDBNull(RPT["pec"]) == true ? "" : Convert.ToString(RPT["pec"].ToString());
                    nazione = Convert.IsDBNull(RPT["nazione"]) == true ? "" : Convert.ToString(RPT["nazione"].ToString());
                    note = Convert.IsDBNull(RPT["note_anagrafica"]) == true ? "" : Convert.ToString(RPT["note_anagrafica"].ToString());
                    sconto = Convert.IsDBNull(RPT["sconto_anagrafica"]) == true ? 0m : Convert.ToDecimal(RPT["sconto_anagrafica"]);
                }
                else
                {
                    // Only esiste is reset on a miss; every other field keeps whatever it held
                    // before the call.
                    esiste = false;
                }

                RPT.Close();
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }


        }

        /// <summary>
        /// Uses the same field mapping as getClienteBy_PI_CF but is keyed on the id column, still
        /// excluding rows whose tipo is fornitore. The id string is bound as a parameter, and the
        /// server does the comparison.
        /// </summary>
        public void getClienteBy_idAnagrafica(string strID)
        {
            MySqlConnection conn = null;
            DataTable tabella = new DataTable();
            string strsql = "";


            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);

                strsql = "select * from anagrafica where tipo <> 'fornitore' and  id=@id";

                MySqlCommand cmd = new MySqlCommand(strsql, conn);
                cmd.Parameters.AddWithValue("@id", strID);



                MySqlDataReader RPT = cmd.ExecuteReader();

                if (RPT.HasRows)
                {
                    RPT.Read();

                    DataRow drNuovo = tabella.NewRow();

                    esiste = true;

                    codice_cliente = Convert.IsDBNull(RPT["codice"]) == true ? "" : Convert.ToString(RPT["codice"].ToString());
                    id_anagrafica = Convert.IsDBNull(RPT["id"]) == true ? "" : Convert.ToString(RPT["id"].ToString());
                    cognome = Convert.IsDBNull(RPT["cognome"]) == true ? "" : Convert.ToString(RPT["cognome"].ToString());
                    nome = Convert.IsDBNull(RPT["nome"]) == true ? "" : Convert.ToString(RPT["nome"].ToString());
                    ragioneSociale = Convert.IsDBNull(RPT["RagioneSociale"]) == true ? "" : Convert.ToString(RPT["RagioneSociale"].ToString());
                    cf = Convert.IsDBNull(RPT["cf"]) == true ? "" : Convert.ToString(RPT["cf"].ToString());
                    pi = Convert.IsDBNull(RPT["pi"]) == true ? "" : Convert.ToString(RPT["pi"].ToString());
                    indirizzo = Convert.IsDBNull(RPT["indirizzo"]) == true ? "" : Convert.ToString(RPT["indirizzo"].ToString());
                    cap = Convert.IsDBNull(RPT["cap"]) == true ? "" : Convert.ToString(RPT["cap"].ToString());
                    localita = Convert.IsDBNull(RPT["localita"]) == true ? "" : Convert.ToString(RPT["localita"].ToString());
                    provincia = Convert.IsDBNull(RPT["prov"]) == true ? "" : Convert.ToString(RPT["prov"].ToString());
                    telefono = Convert.IsDBNull(RPT["telefono"]) == true ? "" : Convert.ToString(RPT["telefono"].ToString());
                    cellulare = Convert.IsDBNull(RPT["cellulare"]) == true ? "" : Convert.ToString(RPT["cellulare"].ToString());
                    fax = Convert.IsDBNull(RPT["fax"]) == true ? "" : Convert.ToString(RPT["fax"].ToString());
                    email = Convert.IsDBNull(RPT["email"]) == true ? "" : Convert.ToString(RPT["email"].ToString());
                    sitoweb = Convert.IsDBNull(RPT["web"]) == true ? "" : Convert.ToString(RPT["web"].ToString());
                    distributore = Convert.IsDBNull(RPT["distributore"]) == true ? 0 : Convert.ToInt32(RPT["distributore"]);
                    cliente_finale = Convert.IsDBNull(RPT["cliente_finale"]) == true ? 0 : Convert.ToInt32(RPT["cliente_finale"]);
                    tipologia = Convert.IsDBNull(RPT["tipologia"]) == true ? "" : Convert.ToString(RPT["tipologia"].ToString());

                    codice_sdi = Convert.IsDBNull(RPT["codice_sdi"]) == true ? "" : Convert.ToString(RPT["codice_sdi"].ToString());

                    pec = Convert.IsDBNull(RPT["pec"]) == true ? "" : Convert.ToString(RPT["pec"].ToString());
                    nazione = Convert.IsDBNull(RPT["nazione"]) == true ? "" : Convert.ToString(RPT["nazione"].ToString());
                    note = Convert.IsDBNull(RPT["note_anagrafica"]) == true ? "" : Convert.ToString(RPT["note_anagrafica"].ToString());
                    sconto = Convert.IsDBNull(RPT["sconto_anagrafica"]) == true ? 0m : Convert.ToDecimal(RPT["sconto_anagrafica"]);
                }
                else
                {
                    esiste = false;
                }

                RPT.Close();
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }


        }
        /// <summary>
        /// Searches customers in two steps. First it looks for codes that start with the argument
        /// and end in .2, returning only the part before the first dot. If that finds nothing, it
        /// looks for an exact code or a company name containing the argument. Any exception is
        /// swallowed, and the table is returned as filled so far, possibly empty.
        /// </summary>
        public DataTable dammi_clienti(string codice)
        {

            DataTable tabella = new DataTable();
            try
            {

                MySqlConnection conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);
                // SUBSTRING_INDEX(codice,'.',1) keeps everything before the first dot, so 15.0.2
                // is listed as 15, while codice_originario keeps the full value.
                string strsql = "select SUBSTRING_INDEX(codice, '.',1)as codice,codice as codice_originario,ragionesociale,cognome,nome,CF,PI,Indirizzo,CAP,Localita,Prov,nazione,Telefono,Cellulare,fax,email,web,distributore,cliente_finale,tipologia,codice_sdi,pec,id,note_anagrafica as note from anagrafica where tipo like '%cliente%' and (codice like @codice_like )";

                MySqlDataAdapter MyDA = new MySqlDataAdapter(strsql, conn);
                // The pattern is the argument followed by %.2, so 1 matches 1.0.2 but also 15.0.2
                // and 100.0.2. An empty argument matches every code ending in .2.
                MyDA.SelectCommand.Parameters.AddWithValue("@codice_like", codice + "%.2");
                MyDA.Fill(tabella);

                // The fallback runs only when the prefix search returned no rows. It fills the
                // same table, and in this case codice is the stored value rather than the
                // shortened one.
                if (tabella.Rows.Count == 0)
                {
                    strsql = "select codice,codice as codice_originario,ragionesociale,cognome,nome,CF,PI,Indirizzo,CAP,Localita,Prov,nazione,Telefono,Cellulare,fax,email,web,distributore,cliente_finale,tipologia,codice_sdi,pec,id,note_anagrafica as note from anagrafica where tipo like '%cliente%' and ( codice =@codice or ragionesociale like @ragionesociale) ";
                    MyDA = new MySqlDataAdapter(strsql, conn);
                    MyDA.SelectCommand.Parameters.AddWithValue("@codice", codice);
                    MyDA.SelectCommand.Parameters.AddWithValue("@ragionesociale", "%" + codice + "%");
                    MyDA.Fill(tabella);
                }
                conn.Close();
            }
            catch (Exception ex)
            { }

            return tabella;
        }

        /// <summary>
        /// Uses the same mapping as getClienteBy_idAnagrafica but without the tipo condition, so it
        /// can also load a row whose tipo is fornitore.
        /// </summary>
        public void getClienteByIdnegozio________(string id)
        {
            MySqlConnection conn = null;
            DataTable tabella = new DataTable();
            string strsql = "";


            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);

                strsql = "select * from anagrafica where id=@id";

                MySqlCommand cmd = new MySqlCommand(strsql, conn);
                cmd.Parameters.AddWithValue("@id", id);



                MySqlDataReader RPT = cmd.ExecuteReader();

                if (RPT.HasRows)
                {
                    RPT.Read();

                    DataRow drNuovo = tabella.NewRow();

                    esiste = true;

                    codice_cliente = Convert.IsDBNull(RPT["codice"]) == true ? "" : Convert.ToString(RPT["codice"].ToString());
                    id_anagrafica = Convert.IsDBNull(RPT["id"]) == true ? "" : Convert.ToString(RPT["id"].ToString());
                    cognome = Convert.IsDBNull(RPT["cognome"]) == true ? "" : Convert.ToString(RPT["cognome"].ToString());
                    nome = Convert.IsDBNull(RPT["nome"]) == true ? "" : Convert.ToString(RPT["nome"].ToString());
                    ragioneSociale = Convert.IsDBNull(RPT["RagioneSociale"]) == true ? "" : Convert.ToString(RPT["RagioneSociale"].ToString());
                    cf = Convert.IsDBNull(RPT["cf"]) == true ? "" : Convert.ToString(RPT["cf"].ToString());
                    pi = Convert.IsDBNull(RPT["pi"]) == true ? "" : Convert.ToString(RPT["pi"].ToString());
                    indirizzo = Convert.IsDBNull(RPT["indirizzo"]) == true ? "" : Convert.ToString(RPT["indirizzo"].ToString());
                    cap = Convert.IsDBNull(RPT["cap"]) == true ? "" : Convert.ToString(RPT["cap"].ToString());
                    localita = Convert.IsDBNull(RPT["localita"]) == true ? "" : Convert.ToString(RPT["localita"].ToString());
                    provincia = Convert.IsDBNull(RPT["prov"]) == true ? "" : Convert.ToString(RPT["prov"].ToString());
                    telefono = Convert.IsDBNull(RPT["telefono"]) == true ? "" : Convert.ToString(RPT["telefono"].ToString());
                    cellulare = Convert.IsDBNull(RPT["cellulare"]) == true ? "" : Convert.ToString(RPT["cellulare"].ToString());
                    fax = Convert.IsDBNull(RPT["fax"]) == true ? "" : Convert.ToString(RPT["fax"].ToString());
                    email = Convert.IsDBNull(RPT["email"]) == true ? "" : Convert.ToString(RPT["email"].ToString());
                    sitoweb = Convert.IsDBNull(RPT["web"]) == true ? "" : Convert.ToString(RPT["web"].ToString());
                    distributore = Convert.IsDBNull(RPT["distributore"]) == true ? 0 : Convert.ToInt32(RPT["distributore"]);
                    cliente_finale = Convert.IsDBNull(RPT["cliente_finale"]) == true ? 0 : Convert.ToInt32(RPT["cliente_finale"]);
                    tipologia = Convert.IsDBNull(RPT["tipologia"]) == true ? "" : Convert.ToString(RPT["tipologia"].ToString());

                    codice_sdi = Convert.IsDBNull(RPT["codice_sdi"]) == true ? "" : Convert.ToString(RPT["codice_sdi"].ToString());

                    pec = Convert.IsDBNull(RPT["pec"]) == true ? "" : Convert.ToString(RPT["pec"].ToString());
                    nazione = Convert.IsDBNull(RPT["nazione"]) == true ? "" : Convert.ToString(RPT["nazione"].ToString());
                    note = Convert.IsDBNull(RPT["note_anagrafica"]) == true ? "" : Convert.ToString(RPT["note_anagrafica"].ToString());
                    sconto = Convert.IsDBNull(RPT["sconto_anagrafica"]) == true ? 0m : Convert.ToDecimal(RPT["sconto_anagrafica"]);
                }
                else
                {
                    esiste = false;
                }

                RPT.Close();
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }


        }
        /// <summary>
        /// Loads the row whose codice equals the argument exactly, with no tipo condition.
        /// ricavaCodiceCliente calls it on a separate instance to test whether a candidate code is
        /// taken, reading only esiste.
        /// </summary>
        public void getClienteByCodice(string codice)
        {
            MySqlConnection conn = null;
            DataTable tabella = new DataTable();
            string strsql = "";


            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);

                strsql = "select * from anagrafica where codice=@codice";

                MySqlCommand cmd = new MySqlCommand(strsql, conn);
                cmd.Parameters.AddWithValue("@codice", codice);



                MySqlDataReader RPT = cmd.ExecuteReader();

                if (RPT.HasRows)
                {
                    RPT.Read();

                    DataRow drNuovo = tabella.NewRow();

                    esiste = true;

                    codice_cliente = Convert.IsDBNull(RPT["codice"]) == true ? "" : Convert.ToString(RPT["codice"].ToString());
                    id_anagrafica = Convert.IsDBNull(RPT["id"]) == true ? "" : Convert.ToString(RPT["id"].ToString());
                    cognome = Convert.IsDBNull(RPT["cognome"]) == true ? "" : Convert.ToString(RPT["cognome"].ToString());
                    nome = Convert.IsDBNull(RPT["nome"]) == true ? "" : Convert.ToString(RPT["nome"].ToString());
                    ragioneSociale = Convert.IsDBNull(RPT["RagioneSociale"]) == true ? "" : Convert.ToString(RPT["RagioneSociale"].ToString());
                    cf = Convert.IsDBNull(RPT["cf"]) == true ? "" : Convert.ToString(RPT["cf"].ToString());
                    pi = Convert.IsDBNull(RPT["pi"]) == true ? "" : Convert.ToString(RPT["pi"].ToString());
                    indirizzo = Convert.IsDBNull(RPT["indirizzo"]) == true ? "" : Convert.ToString(RPT["indirizzo"].ToString());
                    cap = Convert.IsDBNull(RPT["cap"]) == true ? "" : Convert.ToString(RPT["cap"].ToString());
                    localita = Convert.IsDBNull(RPT["localita"]) == true ? "" : Convert.ToString(RPT["localita"].ToString());
                    provincia = Convert.IsDBNull(RPT["prov"]) == true ? "" : Convert.ToString(RPT["prov"].ToString());
                    telefono = Convert.IsDBNull(RPT["telefono"]) == true ? "" : Convert.ToString(RPT["telefono"].ToString());
                    cellulare = Convert.IsDBNull(RPT["cellulare"]) == true ? "" : Convert.ToString(RPT["cellulare"].ToString());
                    fax = Convert.IsDBNull(RPT["fax"]) == true ? "" : Convert.ToString(RPT["fax"].ToString());
                    email = Convert.IsDBNull(RPT["email"]) == true ? "" : Convert.ToString(RPT["email"].ToString());
                    sitoweb = Convert.IsDBNull(RPT["web"]) == true ? "" : Convert.ToString(RPT["web"].ToString());
                    distributore = Convert.IsDBNull(RPT["distributore"]) == true ? 0 : Convert.ToInt32(RPT["distributore"]);
                    cliente_finale = Convert.IsDBNull(RPT["cliente_finale"]) == true ? 0 : Convert.ToInt32(RPT["cliente_finale"]);
                    tipologia = Convert.IsDBNull(RPT["tipologia"]) == true ? "" : Convert.ToString(RPT["tipologia"].ToString());

                    codice_sdi = Convert.IsDBNull(RPT["codice_sdi"]) == true ? "" : Convert.ToString(RPT["codice_sdi"].ToString());

                    pec = Convert.IsDBNull(RPT["pec"]) == true ? "" : Convert.ToString(RPT["pec"].ToString());
                    nazione = Convert.IsDBNull(RPT["nazione"]) == true ? "" : Convert.ToString(RPT["nazione"].ToString());
                    note = Convert.IsDBNull(RPT["note_anagrafica"]) == true ? "" : Convert.ToString(RPT["note_anagrafica"].ToString());
                    sconto = Convert.IsDBNull(RPT["sconto_anagrafica"]) == true ? 0m : Convert.ToDecimal(RPT["sconto_anagrafica"]);
                }
                else
                {
                    esiste = false;
                }

                RPT.Close();
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }


        }
        /// <summary>
        /// Deletes every anagrafica row whose codice equals codice_cliente and returns how many
        /// were removed. The value is escaped and inlined, so the statement run here is exactly the
        /// text later passed to scriviSqlInLocale.
        /// </summary>
        public int elimina_cliente()
        {
            MySqlConnection conn = null;
            string strsql = "";
            bool ok = false;
            int res = 0;
            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);


                strsql = " delete from anagrafica where codice='" + testoSql(codice_cliente) + "'";
                MySqlCommand cmd = new MySqlCommand(strsql, conn);

                res = cmd.ExecuteNonQuery();
                if (res != 0)
                {
                    ok = true;
                }


                cmd.Dispose();
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }

            // This step runs after the connection is closed, and only when at least one row was
            // deleted. If the delete throws, the exception propagates and nothing is passed on.
            if (ok)
            {
                (new AlraLix.DB_Utility(ip_server, elenco_negozi_tutti)).scriviSqlInLocale(strsql);
            }

            return res;

        }
        /// <summary>
        /// Inserts one anagrafica row from the public fields, with tipo fixed to CLIENTE, and
        /// returns the affected count. codice_cliente must already hold the new code, since no code
        /// is generated here. On success, the same INSERT text goes to scriviSqlInLocale with the
        /// list of all shops.
        /// </summary>
        public int insertNuovoCliente()
        {
            MySqlConnection conn = null;
            string strsql = "";

            int res = 0;
            bool ok = false;
            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);

                // Every text field goes through testoSql. The two integers are quoted as text, and
                // sconto is inserted unquoted. id_anagrafica and the five contact fields from
                // dataRicontatto onward are not part of this insert.
                strsql = "insert into anagrafica(codice,tipo,cognome,nome,RagioneSociale,cf,pi,indirizzo,cap,localita,prov,telefono,cellulare,fax,email,web,distributore,cliente_finale,tipologia,nazione,codice_sdi,pec, note_anagrafica,sconto_anagrafica) values ('" + testoSql(codice_cliente) + "','CLIENTE','" + testoSql(cognome) + "','" + testoSql(nome) + "','" + testoSql(ragioneSociale) + "','" + testoSql(cf) + "','" + testoSql(pi) + "', '" + testoSql(indirizzo) + "','" + testoSql(cap) + "', '" + testoSql(localita) + "','" + testoSql(provincia) + "','" + testoSql(telefono) + "','" + testoSql(cellulare) + "','" + testoSql(fax) + "','" + testoSql(this.email) + "','" + testoSql(sitoweb) + "','" + distributore.ToString() + "','" + cliente_finale.ToString() + "','" + testoSql(tipologia) + "','" + testoSql(nazione) + "','" + testoSql(codice_sdi) + "','" + testoSql(pec) + "','" + testoSql(note) + "'," + sconto.ToString().Replace(",", ".") + ")";
                MySqlCommand cmd = new MySqlCommand(strsql, conn);


                res = cmd.ExecuteNonQuery();
                if (res != 0)
                {
                    ok = true;
                }

                cmd.Dispose();


                // This call sits inside the try, so if it fails the error is logged and rethrown
                // even though the master insert has already gone through.
                if (ok)
                {
                    (new AlraLix.DB_Utility(ip_server, elenco_negozi_tutti)).scriviSqlInLocale(strsql);
                }


            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }

            return res;
        }

        /// <summary>
        /// Finds the next free numeric customer code. It counts codes ending in .2, adds one, and
        /// probes that number followed by .0.2, stepping up by one until no row has the code. With
        /// 40 such codes it tries 41.0.2; if that exists it tries 42.0.2, and so on. It returns the
        /// bare number, such as 42, without the suffix.
        /// </summary>
        public string ricavaCodiceCliente()
        {
            // This is the starting value before the count query is read. Errors from the query
            // or the probing are passed to the caller.
            string numero_cliente = "1";


            MySqlConnection conn = null;
            // A separate instance does the probing, so the lookups do not overwrite this
            // instance's fields. Its shop tables are null because getClienteByCodice never reads
            // them.
            cliente cli = new cliente(ip_server, null, null);

            try
            {
                DataTable tab = new DataTable();


                string strsql = "";

                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);


                // count(*)+1 is only a starting point: gaps or deleted rows can make it land on a
                // taken code, which the probing loop then steps past. The pattern %.2 counts every
                // code ending in .2, not only those ending in .0.2.
                strsql = "select count(*)+1 as cod from anagrafica where codice like \"%.2\"";


                MySqlDataAdapter MyDA1 = new MySqlDataAdapter(strsql, conn);
                // The count is read back with ToString, giving plain digits such as 41, which the
                // loop then converts to an integer.
                tab.Locale = System.Globalization.CultureInfo.InvariantCulture;
                MyDA1.Fill(tab);

                // An aggregate query without grouping returns one row, so this branch runs
                // whenever the query succeeds.
                if (tab.Rows.Count > 0)
                {
                    numero_cliente = tab.Rows[0]["cod"].ToString();
                    string strcod = numero_cliente + ".0.2";
                    cli.getClienteByCodice(strcod);
                    // Each probe opens its own master connection through getClienteByCodice, and
                    // the loop stops at the first code with no matching row.
                    while (cli.esiste)
                    {

                        // Convert.ToInt32 reads the number of the code just found in use.
                        int n = Convert.ToInt32(numero_cliente);
                        numero_cliente = Convert.ToString(n + 1);
                        strcod = numero_cliente + ".0.2";
                        cli.getClienteByCodice(strcod);
                    }




                }

                MyDA1.Dispose();
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }

            return numero_cliente;
        }
        /// <summary>
        /// Rewrites the stored row identified by codice_cliente from the public fields. It returns
        /// true only if the server reported at least one affected row, and on success the UPDATE
        /// text is passed to all shops. The code itself is not changed.
        /// </summary>
        public bool modifica_cliente()
        {
            MySqlConnection conn = null;
            string strsql = "";

            int res = 0;
            bool ok = false;
            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);

                // Every row with this exact code is updated. id and the five contact-only fields
                // keep their stored values.
                strsql = "update anagrafica set note_anagrafica='" + testoSql(note) + "',sconto_anagrafica=" + sconto.ToString().Replace(",", ".") + ",cognome='" + testoSql(cognome) + "',nome='" + testoSql(nome) + "',RagioneSociale='" + testoSql(ragioneSociale) + "',cf='" + testoSql(cf) + "',pi='" + testoSql(pi) + "',indirizzo='" + testoSql(indirizzo) + "',cap='" + testoSql(cap) + "',localita='" + testoSql(localita) + "',prov='" + testoSql(provincia) + "',telefono='" + testoSql(telefono) + "',cellulare='" + testoSql(cellulare) + "',fax='" + testoSql(fax) + "',email='" + testoSql(this.email) + "',web='" + testoSql(sitoweb) + "',distributore='" + distributore.ToString() + "',cliente_finale='" + cliente_finale.ToString() + "',tipologia='" + testoSql(tipologia) + "',nazione='" + testoSql(nazione) + "',codice_sdi='" + testoSql(codice_sdi) + "',pec='" + testoSql(pec) + "'  where codice='" + testoSql(codice_cliente) + "'";
                MySqlCommand cmd = new MySqlCommand(strsql, conn);


                res = cmd.ExecuteNonQuery();
                if (res > 0)
                {
                    ok = true;
                }

                cmd.Dispose();


                if (ok)
                {
                    (new AlraLix.DB_Utility(ip_server, elenco_negozi_tutti)).scriviSqlInLocale(strsql);
                }


            }
            catch (Exception ex)
            {
                //messaggio di errore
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
        /// Checks whether any active shop's carscar table has a row whose CF equals the cf field.
        /// It connects to each shop in turn and returns true at the first hit. An exception in any
        /// shop is rethrown, so later shops are not checked.
        /// </summary>
        public bool movimentoCarScar_cliente_esistente()
        {
            //recupero la lista dei negozi
            DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
            DataTable tabella_shop = new DataTable();
            // tabella_shop is the active shop table itself, so a null elenco_negozi makes the loop
            // condition throw.
            tabella_shop = elenco_negozi;
            MySqlConnection conn = null;
            string strsql = "";
            bool ok = false;
            for (int i = 0; i < tabella_shop.Rows.Count; i++)
            {
                try
                {
                    // Each shop has its own database, reached through connect_shop with that row's
                    // iplocal and Nomedb values rather than through the master.
                    conn = (new VodaPcConnection.Connessione()).connect_shop(tabella_shop.Rows[i]["iplocal"].ToString(), tabella_shop.Rows[i]["Nomedb"].ToString());
                    strsql = "select * from carscar where CF=@cf";

                    MySqlCommand cmd = new MySqlCommand(strsql, conn);
                    cmd.Parameters.AddWithValue("@cf", cf);

                    MySqlDataReader RPT = cmd.ExecuteReader();

                    if (RPT.HasRows)
                    {
                        ok = true;

                        // Setting i to the row count ends the for loop once the finally block has
                        // closed this shop's connection.
                        i = tabella_shop.Rows.Count;
                    }



                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }

            return ok;
        }
        /// <summary>
        /// Copies the current name, address, SDI and PEC fields onto customer documents, dated from
        /// the first day of the current year, whose c_codice_cliente equals codcli. For each active
        /// shop it runs the carscar update on the master. It then appends an fc update and passes
        /// the combined two-statement script to scriviSqlInLocale together with that shop's
        /// numcodice.
        /// </summary>
        public void modifica_doc_anagCliente(String pi, String cf, String codcli)
        {
            //modifica anagrafica movimento carico,scarico e fattura
            MySqlConnection conn = null;
            DataTable tabella = new System.Data.DataTable();
            string strsql = "";
            // Builds the four-digit current year followed by 0101. It is compared as text with
            // datadoc, so documents dated before the first day of this year are left unchanged.
            string data_cambio_codice = DateTime.Today.Year.ToString() + "0101";
            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);
                // The value written to codice_tipologia_anagrafica depends only on whether
                // tipologia contains PUBBLICO. Any other tipologia, including an empty one, gives
                // FPR12.
                string codtipruolo = "FPR12";
                if (tipologia.Contains("PUBBLICO"))
                    codtipruolo = "FPA12";


                // elenco_negozi must not be null. An empty table means nothing is updated or
                // passed on.
                foreach (DataRow r in elenco_negozi.Rows)
                {
                    int res = 0;
                    string idcentro = r["numcodice"].ToString();


                    strsql = "update carscar as cs,tipo_movimenti  as tm set ";
                    strsql = strsql + "codice_tipologia_anagrafica='" + codtipruolo + "', c_ragionesociale = '" + testoSql(ragioneSociale) + "',c_nome='" + testoSql(nome) + "',c_cognome='" + testoSql(cognome) + "',codice_sdi='" + testoSql(codice_sdi) + "',pec='" + testoSql(pec) + "',";
                    strsql = strsql + "c_nazione='" + testoSql(nazione) + "', indirizzo='" + testoSql(indirizzo) + "',cap='" + testoSql(cap) + "',localita='" + testoSql(localita) + "',prov='" + testoSql(provincia) + "'";
                    // Only documents whose type in tipo_movimenti has DESTINATARIO set to C are
                    // touched, and CO documents are excluded.
                    strsql = strsql + " where cs.Documento=tm.codice and tm.DESTINATARIO='C' and datadoc>='" + data_cambio_codice + "'";
                    strsql = strsql + " and c_codice_cliente='" + testoSql(codcli) + "'";
                    strsql = strsql + " and documento<>'CO'";
                    MySqlCommand cmd = new MySqlCommand(strsql, conn);
                    // The master statement does not depend on the shop row, so the same update
                    // runs once per active shop, and res is overwritten each time.
                    res = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    //devo aggiornare anche la tabella fc descrizione perchè il desktop stampa i dati da li
                    strsql = strsql + ";update fc join (select id, idcentro, datadoc, documento from carscar where documento='FC' and datadoc>='" + data_cambio_codice + "' and c_codice_cliente='" + testoSql(codcli) + "') as cs on(fc.idfc, fc.idCentro) = (cs.id,cs.idcentro) set ";
                    strsql = strsql + "ragione_sociale = '" + testoSql(ragioneSociale) + "',nome='" + testoSql(nome) + "',cognome='" + testoSql(cognome) + "',codice_sdi='" + testoSql(codice_sdi) + "',pec='" + testoSql(pec) + "',";
                    strsql = strsql + "nazione ='" + testoSql(nazione) + "',indirizzo ='" + testoSql(indirizzo) + "',cap='" + testoSql(cap) + "',citta='" + testoSql(localita) + "', provincia = '" + testoSql(provincia) + "'";

                    (new AlraLix.DB_Utility(ip_server, elenco_negozi)).scriviSqlInLocale(strsql, idcentro);
                }
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }


        }

        /// <summary>
        /// Returns contacts from the given shop database whose data_ricontatto lies from now up to,
        /// but not including, the start of the day gg_ricontatto days after today. With 7, a
        /// contact due in six days at 18:00 is included and one due in seven days is not. Zero or a
        /// negative value gives an empty table. Query errors are swallowed, but a failure to
        /// connect is not, because the connection is made before the try.
        /// </summary>
        public DataTable getContatti_daRicontattare_scadenza(int gg_ricontatto, string ip, string nomedb)
        {

            DataTable dtAnag_contatti = new DataTable();
            // Today's date at midnight plus gg_ricontatto days, formatted as yyyyMMdd, which the
            // server compares as the start of that day.
            DateTime dt = System.DateTime.Today.AddDays(gg_ricontatto);
            string dt_fine = dt.ToString("yyyyMMdd");
            MySqlConnection conn = (new VodaPcConnection.Connessione()).connect_shop(ip, nomedb);


            try
            {
                string strsql = "select * from contatti where data_ricontatto>=now() and";
                strsql = strsql + " data_ricontatto<'" + dt_fine + "'";


                MySqlDataAdapter MyDA = new MySqlDataAdapter(strsql, conn);
                MyDA.Fill(dtAnag_contatti);



            }
            catch (Exception ex)
            {

            }
            finally
            {
                conn.Close();
            }
            return dtAnag_contatti;

        }


        /// <summary>
        /// Searches contatti in the given shop database using only its arguments. The arguments
        /// nome, cognome, cf and note hide the instance fields of the same names, so the record
        /// held by this instance plays no part. An empty string skips a filter, and a null argument
        /// throws when Equals is called.
        /// </summary>
        public DataTable getContatti_daRicontattare_ricerca(string ip, string nomedb, string nome, string cognome, string cf, string cell, string note, string dataRicontattoDal, string dataRicontattoAl)
        {

            DataTable dtAnag_contatti = new DataTable();

            MySqlConnection conn = (new VodaPcConnection.Connessione()).connect_shop(ip, nomedb);


            try
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                // where 1=1 lets each optional condition be appended with a leading and.
                string strsql = "select * from contatti where 1=1 ";
                if (!nome.Equals(""))
                {
                    strsql = strsql + " and nome like @nome";
                    cmd.Parameters.AddWithValue("@nome", "%" + nome + "%");
                }
                if (!cognome.Equals(""))
                {
                    strsql = strsql + " and cognome like @cognome";
                    cmd.Parameters.AddWithValue("@cognome", "%" + cognome + "%");
                }
                if (!cell.Equals(""))
                {
                    strsql = strsql + " and cellulare like @cellulare";
                    cmd.Parameters.AddWithValue("@cellulare", "%" + cell + "%");
                }
                if (!cf.Equals(""))
                {
                    strsql = strsql + " and cf like @cf";
                    cmd.Parameters.AddWithValue("@cf", "%" + cf + "%");
                }
                if (!note.Equals(""))
                {
                    strsql = strsql + " and note_contatto like @note";
                    cmd.Parameters.AddWithValue("@note", "%" + note + "%");
                }
                if (!dataRicontattoDal.Equals(""))
                {
                    // The two date bounds are bound exactly as given, and both are inclusive. They
                    // must be in a form the server can compare with data_ricontatto.
                    strsql = strsql + " and data_ricontatto>=@dal";
                    cmd.Parameters.AddWithValue("@dal", dataRicontattoDal);
                }
                if (!dataRicontattoAl.Equals(""))
                {
                    strsql = strsql + " and data_ricontatto<=@al";
                    cmd.Parameters.AddWithValue("@al", dataRicontattoAl);
                }

                cmd.CommandText = strsql;
                MySqlDataAdapter MyDA = new MySqlDataAdapter(cmd);
                MyDA.Fill(dtAnag_contatti);



            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }


            return dtAnag_contatti;

        }

        /// <summary>
        /// Uses the same mapping as getClienteBy_PI_CF, matching cellulare exactly, so a number
        /// stored with different spacing or a prefix is not found.
        /// </summary>
        public void getClienteBy_cellulare(string str_cellulare)
        {
            MySqlConnection conn = null;
            DataTable tabella = new DataTable();
            string strsql = "";


            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);


                strsql = "select * from anagrafica where tipo <> 'fornitore' and cellulare=@cellulare";

                MySqlCommand cmd = new MySqlCommand(strsql, conn);
                cmd.Parameters.AddWithValue("@cellulare", str_cellulare);



                MySqlDataReader RPT = cmd.ExecuteReader();

                if (RPT.HasRows)
                {
                    RPT.Read();

                    DataRow drNuovo = tabella.NewRow();

                    esiste = true;

                    codice_cliente = Convert.IsDBNull(RPT["codice"]) == true ? "" : Convert.ToString(RPT["codice"].ToString());
                    id_anagrafica = Convert.IsDBNull(RPT["id"]) == true ? "" : Convert.ToString(RPT["id"].ToString());
                    cognome = Convert.IsDBNull(RPT["cognome"]) == true ? "" : Convert.ToString(RPT["cognome"].ToString());
                    nome = Convert.IsDBNull(RPT["nome"]) == true ? "" : Convert.ToString(RPT["nome"].ToString());
                    ragioneSociale = Convert.IsDBNull(RPT["RagioneSociale"]) == true ? "" : Convert.ToString(RPT["RagioneSociale"].ToString());
                    cf = Convert.IsDBNull(RPT["cf"]) == true ? "" : Convert.ToString(RPT["cf"].ToString());
                    pi = Convert.IsDBNull(RPT["pi"]) == true ? "" : Convert.ToString(RPT["pi"].ToString());
                    indirizzo = Convert.IsDBNull(RPT["indirizzo"]) == true ? "" : Convert.ToString(RPT["indirizzo"].ToString());
                    cap = Convert.IsDBNull(RPT["cap"]) == true ? "" : Convert.ToString(RPT["cap"].ToString());
                    localita = Convert.IsDBNull(RPT["localita"]) == true ? "" : Convert.ToString(RPT["localita"].ToString());
                    provincia = Convert.IsDBNull(RPT["prov"]) == true ? "" : Convert.ToString(RPT["prov"].ToString());
                    telefono = Convert.IsDBNull(RPT["telefono"]) == true ? "" : Convert.ToString(RPT["telefono"].ToString());
                    cellulare = Convert.IsDBNull(RPT["cellulare"]) == true ? "" : Convert.ToString(RPT["cellulare"].ToString());
                    fax = Convert.IsDBNull(RPT["fax"]) == true ? "" : Convert.ToString(RPT["fax"].ToString());
                    email = Convert.IsDBNull(RPT["email"]) == true ? "" : Convert.ToString(RPT["email"].ToString());
                    sitoweb = Convert.IsDBNull(RPT["web"]) == true ? "" : Convert.ToString(RPT["web"].ToString());
                    distributore = Convert.IsDBNull(RPT["distributore"]) == true ? 0 : Convert.ToInt32(RPT["distributore"]);
                    cliente_finale = Convert.IsDBNull(RPT["cliente_finale"]) == true ? 0 : Convert.ToInt32(RPT["cliente_finale"]);
                    tipologia = Convert.IsDBNull(RPT["tipologia"]) == true ? "" : Convert.ToString(RPT["tipologia"].ToString());

                    codice_sdi = Convert.IsDBNull(RPT["codice_sdi"]) == true ? "" : Convert.ToString(RPT["codice_sdi"].ToString());

                    pec = Convert.IsDBNull(RPT["pec"]) == true ? "" : Convert.ToString(RPT["pec"].ToString());
                    nazione = Convert.IsDBNull(RPT["nazione"]) == true ? "" : Convert.ToString(RPT["nazione"].ToString());
                    note = Convert.IsDBNull(RPT["note_anagrafica"]) == true ? "" : Convert.ToString(RPT["note_anagrafica"].ToString());
                    sconto = Convert.IsDBNull(RPT["sconto_anagrafica"]) == true ? 0m : Convert.ToDecimal(RPT["sconto_anagrafica"]);
                }
                else
                {
                    esiste = false;
                }

                RPT.Close();
            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }


        }

        /// <summary>
        /// Copies contact details into the CLIENTE row that matches both codAnag and idAnag,
        /// returns true if any row changed, and then passes the UPDATE to all shops. It sets
        /// autSMS, autEMAIL, luogonascita and the two dates, and leaves ragioneSociale, telefono,
        /// sconto and the SDI and PEC fields as stored.
        /// </summary>
        public bool modifica_anagrafica_da_contatto(string codAnag, string idAnag)
        {
            MySqlConnection conn = null;
            string strsql = "";

            int res = 0;
            bool ok = false;
            try
            {
                conn = (new VodaPcConnection.Connessione()).connect_master(ip_server);

                strsql = "update anagrafica set nome='" + testoSql(nome) + "',cognome='" + testoSql(cognome) + "',cellulare='" + testoSql(cellulare) + "' ,email='" + testoSql(this.email) + "'";
                strsql = strsql + ",indirizzo='" + testoSql(indirizzo) + "',localita='" + testoSql(localita) + "',cap='" + testoSql(cap) + "' ,prov='" + testoSql(provincia) + "'";
                strsql = strsql + ",pi='" + testoSql(pi) + "',cf='" + testoSql(cf) + "'";
                strsql = strsql + ",autSMS='" + testoSql(autSMS) + "',autEMAIL='" + testoSql(autEMAIL) + "',note_anagrafica='" + testoSql(note) + "'";
                strsql = strsql + ",luogonascita='" + testoSql(luogonascita) + "'";
                // An empty datanascita or dataRicontatto writes NULL rather than an empty string.
                // A non-empty one is inlined as quoted text, so it must be a value the server
                // accepts as a date.
                if (datanascita.Equals(""))
                    strsql += ",datanascita=null";
                else
                    strsql = strsql + ",datanascita='" + testoSql(datanascita) + "'";
                if (dataRicontatto.Equals(""))
                    strsql += ",data_ricontatto=null";
                else
                    strsql = strsql + ",data_ricontatto='" + testoSql(dataRicontatto) + "'";

                // Both code and id must match, so a code paired with the wrong id changes nothing
                // and the method returns false.
                strsql = strsql + "  where tipo='CLIENTE' and codice='" + testoSql(codAnag) + "' and id='" + testoSql(idAnag) + "'";
                MySqlCommand cmd = new MySqlCommand(strsql, conn);


                res = cmd.ExecuteNonQuery();
                if (res > 0)
                {
                    ok = true;
                }

                cmd.Dispose();


                if (ok)
                {
                    (new AlraLix.DB_Utility(ip_server, elenco_negozi_tutti)).scriviSqlInLocale(strsql);
                }


            }
            catch (Exception ex)
            {
                //messaggio di errore
                Console.Error.WriteLine(ex.Message);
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
