/*
 * Loads, searches, creates, updates and deletes supplier records in the anagrafica table of a
 * master MySQL database reached through Connessione.connect_master, and checks per-shop databases
 * for documents that reference a supplier. The public string fields act as one shared record: the
 * get methods fill them from the first matching row and set esiste, getElencoFornitori reads them
 * as search filters, and the insert, update and delete methods write them back. Lookups and
 * searches bind parameters, while writes inline escaped values so that the finished SQL text can
 * be passed to DB_Utility.scriviSqlInLocale once a write has affected rows. Each database method
 * opens its own connections and closes them before returning.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using VellevikPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Holds one supplier record in its public fields, plus the server address and the two shop
    /// tables given at construction; an instance is reused across calls, so values left by one call
    /// feed the next.
    /// </summary>
    public class fornitore
    {
        /// <summary>
        /// Supplier code as stored in anagrafica.codice, including its dotted suffix; it is the key
        /// for update and delete, and a filter in getElencoFornitori.
        /// </summary>
        public string id_fornitore = "";
        /// <summary>
        /// Value of anagrafica.id from the last successful lookup; none of the write methods read
        /// it.
        /// </summary>
        public string id_anagrafica = "";
        /// <summary>
        /// Set to true by a get method when its query returned a row, and to false otherwise; a
        /// miss changes no other field, so callers must check this flag before trusting the fields.
        /// </summary>
        public bool esiste = false;
        /// <summary>
        /// Every get method stores "" for a NULL column, and getElencoFornitori treats "" as "no
        /// filter", so an empty string means both unset and NULL.
        /// </summary>
        public string ragione_sociale = "";
        public string pi = "";
        public string cf = "";
        public string indirizzo = "";
        public string cap = "";
        public string localita = "";
        public string provincia = "";
        public string telefono = "";
        public string cellulare = "";
        public string fax = "";
        public string email = "";
        public string sitoweb = "";
        public string responsabile = "";
        public string nazione = "";
        public string note = "";
        /// <summary>
        /// Shop rows read by the per-shop checks and by modifica_doc_anagFornitore; the checks need
        /// iplocal and Nomedb columns, and modifica_doc_anagFornitore needs numcodice.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Shop table given to DB_Utility when insert, update or delete passes its SQL on.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Address passed to connect_master for every master-database call and to each DB_Utility
        /// created here.
        /// </summary>
        string ip_server = "";
        /// <summary>
        /// Stores the arguments as given; nothing is queried until a method is called, so a null
        /// table only fails later, in the methods that read it.
        /// </summary>
        public fornitore(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Turns null into "" and escapes the text with MySqlHelper.EscapeString; the result is
        /// meant to sit between single quotes inside SQL text, as the write methods use it.
        /// </summary>
        private static string EscapeSqlValue(string valore)
        {
            return MySqlHelper.EscapeString(valore ?? "");
        }

        /// <summary>
        /// Returns the first free numeric supplier code as a string: it starts from the count of
        /// codes ending in ".0.1" plus one and steps up while that code already exists. Example:
        /// four such codes give "5"; if "5.0.1" exists it tries "6.0.1", and so on. Because it
        /// calls getFornitoreByCodice, it can overwrite the instance fields, and on normal return
        /// esiste is false. An exception inside the try is caught without logging, and cod keeps
        /// its value from that point, which is "1" if the count query failed.
        /// </summary>
        public string ricavaCodiceFornitore()
        {
            string cod = "1";
            MySqlConnection cn = null;
            try
            {
                DataTable dt = new DataTable();
                string strsql = "";

                Connessione my_cnn = new Connessione();
                cn = my_cnn.connect_master(ip_server);
                // Counting the codes that end in ".0.1" and adding one gives only a first
                // candidate; gaps or codes in other forms can mean it is already taken, which the
                // loop below handles.
                strsql = "select count(*)+1 as cod from anagrafica where codice like \"%.0.1\"";
                MySqlDataAdapter da_st = new MySqlDataAdapter(strsql, cn);

                // InvariantCulture on the DataTable makes its culture-dependent operations, such
                // as sorting and filtering, independent of the machine's regional settings.
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da_st.Fill(dt);

                if (dt.Rows.Count > 0)
                {
                    cod = dt.Rows[0]["cod"].ToString();
                    string cod_verifica = cod + ".0.1";
                    // getFornitoreByCodice sets esiste as a side effect, and that flag is the only
                    // signal the loop checks.
                    getFornitoreByCodice(cod_verifica);
                    while (esiste)
                    {
                        // The candidate is parsed as a 16-bit integer, so codes are handled as
                        // numbers up to Int16.MaxValue; for example, "5" becomes "6".
                        Int16 cod_i = Convert.ToInt16(cod);
                        cod = Convert.ToString(cod_i + 1);
                        cod_verifica = cod + ".0.1";
                        getFornitoreByCodice(cod_verifica);
                    }

                }
                da_st.Dispose();

            }
            catch (Exception)
            {
            }
            finally
            {

                cn.Close();
            }
            return cod;
        }
        /// <summary>
        /// Loads into the fields the first anagrafica row whose tipo contains "fornitore" and whose
        /// RagioneSociale contains the given text. The pattern is "%text%", so "Ros" matches any
        /// name containing "Ros"; with no ORDER BY, the server decides which of several matches
        /// comes first. A null argument yields "%%", which matches any non-null name. Errors are
        /// written to standard error and rethrown, and the connection is closed in finally.
        /// </summary>
        public void getFornitoreByDenominazione(string ragioneSociale)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                sql = "select * from anagrafica where tipo like '%fornitore%' and  ragioneSociale like @ragioneSociale";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@ragioneSociale", "%" + ragioneSociale + "%");
                MySqlDataReader reader = cmd.ExecuteReader();
                // Only the first row is read; HasRows guards Read, so a miss only sets esiste to
                // false.
                if (reader.HasRows == true)
                {
                    reader.Read();
                    DataRow dr = dt.NewRow();
                    esiste = true;
                    // Each column maps to one field: a DBNull becomes "", and any other value is
                    // converted through string concatenation. The column names must exist in
                    // anagrafica; otherwise the reader's indexer throws after the earlier fields
                    // have already been assigned.
                    id_fornitore = ((System.DBNull.Value).Equals(reader["codice"])) ? ("") : (Convert.ToString(reader["codice"] + ""));
                    id_anagrafica = ((System.DBNull.Value).Equals(reader["id"])) ? ("") : (Convert.ToString(reader["id"] + ""));
                    ragione_sociale = ((System.DBNull.Value).Equals(reader["RagioneSociale"])) ? ("") : (Convert.ToString(reader["RagioneSociale"] + ""));
                    nazione = ((System.DBNull.Value).Equals(reader["nazione"])) ? ("") : (Convert.ToString(reader["nazione"] + ""));
                    cf = ((System.DBNull.Value).Equals(reader["cf"])) ? ("") : (Convert.ToString(reader["cf"] + ""));
                    pi = ((System.DBNull.Value).Equals(reader["pi"])) ? ("") : (Convert.ToString(reader["pi"] + ""));
                    indirizzo = ((System.DBNull.Value).Equals(reader["indirizzo"])) ? ("") : (Convert.ToString(reader["indirizzo"] + ""));
                    cap = ((System.DBNull.Value).Equals(reader["cap"])) ? ("") : (Convert.ToString(reader["cap"] + ""));
                    localita = ((System.DBNull.Value).Equals(reader["localita"])) ? ("") : (Convert.ToString(reader["localita"] + ""));
                    provincia = ((System.DBNull.Value).Equals(reader["prov"])) ? ("") : (Convert.ToString(reader["prov"] + ""));
                    telefono = ((System.DBNull.Value).Equals(reader["telefono"])) ? ("") : (Convert.ToString(reader["telefono"] + ""));
                    cellulare = ((System.DBNull.Value).Equals(reader["cellulare"])) ? ("") : (Convert.ToString(reader["cellulare"] + ""));
                    fax = ((System.DBNull.Value).Equals(reader["fax"])) ? ("") : (Convert.ToString(reader["fax"] + ""));
                    email = ((System.DBNull.Value).Equals(reader["email"])) ? ("") : (Convert.ToString(reader["email"] + ""));
                    sitoweb = ((System.DBNull.Value).Equals(reader["web"])) ? ("") : (Convert.ToString(reader["web"] + ""));
                    responsabile = ((System.DBNull.Value).Equals(reader["responsabile"])) ? ("") : (Convert.ToString(reader["responsabile"] + ""));
                    note = ((System.DBNull.Value).Equals(reader["note_anagrafica"])) ? ("") : (Convert.ToString(reader["note_anagrafica"] + ""));
                }
                else
                {
                    esiste = false;
                }
                reader.Close();
            }
            catch (Exception cursqle3)
            {
                Console.Error.WriteLine(cursqle3.Message);
                throw cursqle3;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Loads the anagrafica row with exactly this codice into the fields. Unlike the other
        /// lookups it does not filter on tipo, so a record of any type with that code counts.
        /// ricavaCodiceFornitore relies on this method to test whether a candidate code is taken. A
        /// null argument is sent as "".
        /// </summary>
        public void getFornitoreByCodice(string codice_f)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                sql = "select * from anagrafica where codice=@codice";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // The code is compared with "=", so it must include the full suffix, for example
                // "5.0.1" rather than "5".
                cmd.Parameters.AddWithValue("@codice", codice_f ?? "");
                MySqlDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows == true)
                {
                    reader.Read();
                    DataRow dr = dt.NewRow();
                    esiste = true;
                    id_fornitore = ((System.DBNull.Value).Equals(reader["codice"])) ? ("") : (Convert.ToString(reader["codice"] + ""));
                    id_anagrafica = ((System.DBNull.Value).Equals(reader["id"])) ? ("") : (Convert.ToString(reader["id"] + ""));
                    ragione_sociale = ((System.DBNull.Value).Equals(reader["RagioneSociale"])) ? ("") : (Convert.ToString(reader["RagioneSociale"] + ""));
                    cf = ((System.DBNull.Value).Equals(reader["cf"])) ? ("") : (Convert.ToString(reader["cf"] + ""));
                    pi = ((System.DBNull.Value).Equals(reader["pi"])) ? ("") : (Convert.ToString(reader["pi"] + ""));
                    nazione = ((System.DBNull.Value).Equals(reader["nazione"])) ? ("") : (Convert.ToString(reader["nazione"] + ""));
                    indirizzo = ((System.DBNull.Value).Equals(reader["indirizzo"])) ? ("") : (Convert.ToString(reader["indirizzo"] + ""));
                    cap = ((System.DBNull.Value).Equals(reader["cap"])) ? ("") : (Convert.ToString(reader["cap"] + ""));
                    localita = ((System.DBNull.Value).Equals(reader["localita"])) ? ("") : (Convert.ToString(reader["localita"] + ""));
                    provincia = ((System.DBNull.Value).Equals(reader["prov"])) ? ("") : (Convert.ToString(reader["prov"] + ""));
                    telefono = ((System.DBNull.Value).Equals(reader["telefono"])) ? ("") : (Convert.ToString(reader["telefono"] + ""));
                    cellulare = ((System.DBNull.Value).Equals(reader["cellulare"])) ? ("") : (Convert.ToString(reader["cellulare"] + ""));
                    fax = ((System.DBNull.Value).Equals(reader["fax"])) ? ("") : (Convert.ToString(reader["fax"] + ""));
                    email = ((System.DBNull.Value).Equals(reader["email"])) ? ("") : (Convert.ToString(reader["email"] + ""));
                    sitoweb = ((System.DBNull.Value).Equals(reader["web"])) ? ("") : (Convert.ToString(reader["web"] + ""));
                    responsabile = ((System.DBNull.Value).Equals(reader["responsabile"])) ? ("") : (Convert.ToString(reader["responsabile"] + ""));
                    note = ((System.DBNull.Value).Equals(reader["note_anagrafica"])) ? ("") : (Convert.ToString(reader["note_anagrafica"] + ""));
                }
                else
                {
                    esiste = false;
                }
                reader.Close();
            }
            catch (Exception cursqle3)
            {
                Console.Error.WriteLine(cursqle3.Message);
                throw cursqle3;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Loads the first supplier row whose PI or CF equals the argument exactly; the same
        /// parameter is bound to both comparisons, so one value is tested against both columns. A
        /// null argument is sent as "", which matches rows whose PI or CF is an empty string.
        /// </summary>
        public void getFornitoreBy_PICF(string strPiCf)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                sql = "select * from anagrafica where tipo like '%fornitore%' and  (PI=@picf or CF=@picf)";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@picf", strPiCf ?? "");
                MySqlDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows == true)
                {
                    reader.Read();
                    DataRow dr = dt.NewRow();
                    esiste = true;
                    id_fornitore = ((System.DBNull.Value).Equals(reader["codice"])) ? ("") : (Convert.ToString(reader["codice"] + ""));
                    id_anagrafica = ((System.DBNull.Value).Equals(reader["id"])) ? ("") : (Convert.ToString(reader["id"] + ""));
                    ragione_sociale = ((System.DBNull.Value).Equals(reader["RagioneSociale"])) ? ("") : (Convert.ToString(reader["RagioneSociale"] + ""));
                    nazione = ((System.DBNull.Value).Equals(reader["nazione"])) ? ("") : (Convert.ToString(reader["nazione"] + ""));
                    cf = ((System.DBNull.Value).Equals(reader["cf"])) ? ("") : (Convert.ToString(reader["cf"] + ""));
                    pi = ((System.DBNull.Value).Equals(reader["pi"])) ? ("") : (Convert.ToString(reader["pi"] + ""));
                    indirizzo = ((System.DBNull.Value).Equals(reader["indirizzo"])) ? ("") : (Convert.ToString(reader["indirizzo"] + ""));
                    cap = ((System.DBNull.Value).Equals(reader["cap"])) ? ("") : (Convert.ToString(reader["cap"] + ""));
                    localita = ((System.DBNull.Value).Equals(reader["localita"])) ? ("") : (Convert.ToString(reader["localita"] + ""));
                    provincia = ((System.DBNull.Value).Equals(reader["prov"])) ? ("") : (Convert.ToString(reader["prov"] + ""));
                    telefono = ((System.DBNull.Value).Equals(reader["telefono"])) ? ("") : (Convert.ToString(reader["telefono"] + ""));
                    cellulare = ((System.DBNull.Value).Equals(reader["cellulare"])) ? ("") : (Convert.ToString(reader["cellulare"] + ""));
                    fax = ((System.DBNull.Value).Equals(reader["fax"])) ? ("") : (Convert.ToString(reader["fax"] + ""));
                    email = ((System.DBNull.Value).Equals(reader["email"])) ? ("") : (Convert.ToString(reader["email"] + ""));
                    sitoweb = ((System.DBNull.Value).Equals(reader["web"])) ? ("") : (Convert.ToString(reader["web"] + ""));
                    responsabile = ((System.DBNull.Value).Equals(reader["responsabile"])) ? ("") : (Convert.ToString(reader["responsabile"] + ""));
                    note = ((System.DBNull.Value).Equals(reader["note_anagrafica"])) ? ("") : (Convert.ToString(reader["note_anagrafica"] + ""));
                }
                else
                {
                    esiste = false;
                }
                reader.Close();
            }
            catch (Exception cursqle3)
            {
                Console.Error.WriteLine(cursqle3.Message);
                throw cursqle3;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Loads the supplier row whose id equals the argument, sent as a string and compared by
        /// MySQL against the id column; tipo must still contain "fornitore".
        /// </summary>
        public void getFornitoreBy_idAnagrafica(string strID)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                sql = "select * from anagrafica where tipo like '%fornitore%' and  id=@id";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@id", strID ?? "");
                MySqlDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows == true)
                {
                    reader.Read();
                    DataRow dr = dt.NewRow();
                    esiste = true;
                    id_fornitore = ((System.DBNull.Value).Equals(reader["codice"])) ? ("") : (Convert.ToString(reader["codice"] + ""));
                    id_anagrafica = ((System.DBNull.Value).Equals(reader["id"])) ? ("") : (Convert.ToString(reader["id"] + ""));
                    ragione_sociale = ((System.DBNull.Value).Equals(reader["RagioneSociale"])) ? ("") : (Convert.ToString(reader["RagioneSociale"] + ""));
                    nazione = ((System.DBNull.Value).Equals(reader["nazione"])) ? ("") : (Convert.ToString(reader["nazione"] + ""));
                    cf = ((System.DBNull.Value).Equals(reader["cf"])) ? ("") : (Convert.ToString(reader["cf"] + ""));
                    pi = ((System.DBNull.Value).Equals(reader["pi"])) ? ("") : (Convert.ToString(reader["pi"] + ""));
                    indirizzo = ((System.DBNull.Value).Equals(reader["indirizzo"])) ? ("") : (Convert.ToString(reader["indirizzo"] + ""));
                    cap = ((System.DBNull.Value).Equals(reader["cap"])) ? ("") : (Convert.ToString(reader["cap"] + ""));
                    localita = ((System.DBNull.Value).Equals(reader["localita"])) ? ("") : (Convert.ToString(reader["localita"] + ""));
                    provincia = ((System.DBNull.Value).Equals(reader["prov"])) ? ("") : (Convert.ToString(reader["prov"] + ""));
                    telefono = ((System.DBNull.Value).Equals(reader["telefono"])) ? ("") : (Convert.ToString(reader["telefono"] + ""));
                    cellulare = ((System.DBNull.Value).Equals(reader["cellulare"])) ? ("") : (Convert.ToString(reader["cellulare"] + ""));
                    fax = ((System.DBNull.Value).Equals(reader["fax"])) ? ("") : (Convert.ToString(reader["fax"] + ""));
                    email = ((System.DBNull.Value).Equals(reader["email"])) ? ("") : (Convert.ToString(reader["email"] + ""));
                    sitoweb = ((System.DBNull.Value).Equals(reader["web"])) ? ("") : (Convert.ToString(reader["web"] + ""));
                    responsabile = ((System.DBNull.Value).Equals(reader["responsabile"])) ? ("") : (Convert.ToString(reader["responsabile"] + ""));
                    note = ((System.DBNull.Value).Equals(reader["note_anagrafica"])) ? ("") : (Convert.ToString(reader["note_anagrafica"] + ""));
                }
                else
                {
                    esiste = false;
                }
                reader.Close();
            }
            catch (Exception cursqle3)
            {
                Console.Error.WriteLine(cursqle3.Message);
                throw cursqle3;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Returns suppliers filtered by the current field values: each non-empty field among
        /// ragione_sociale, id_fornitore, pi, cf, indirizzo, cap, localita and provincia adds an
        /// "and ... like" clause with a "%value%" pattern. Example: with only ragione_sociale set
        /// to "Ros", the filter becomes RagioneSociale like "%Ros%" plus the tipo clause. With all
        /// eight empty, it lists every row whose tipo is 'FORNITORE', ordered by RagioneSociale.
        /// Fields such as telefono or email are never used as filters.
        /// </summary>
        public DataTable getElencoFornitori()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();

            string sql = "";
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                string srtCondizione = "";
                // The filter fields must not be null here, because Equals is called on each of
                // them.
                if (!ragione_sociale.Equals(""))
                {
                    srtCondizione = "and RagioneSociale like @ragione_sociale ";
                }
                if (!id_fornitore.Equals(""))
                {

                    srtCondizione += "and codice like @id_fornitore ";
                }
                if (!pi.Equals(""))
                {

                    srtCondizione += "and PI like @pi ";
                }
                if (!cf.Equals(""))
                {

                    srtCondizione += "and CF like @cf ";
                }
                if (!indirizzo.Equals(""))
                {

                    srtCondizione += "and Indirizzo like @indirizzo ";
                }
                if (!cap.Equals(""))
                {

                    srtCondizione += "and CAP like @cap ";
                }
                if (!localita.Equals(""))
                {

                    srtCondizione += "and Localita like @localita ";
                }
                if (!provincia.Equals(""))
                {

                    srtCondizione += "and Prov like @provincia ";
                }
                // This clause compares tipo with "=" against 'FORNITORE', while the single-record
                // lookups accept any tipo containing "fornitore".
                srtCondizione += " and (tipo='FORNITORE' )";
                // SUBSTRING_INDEX(codice, '.', 1) returns the part before the first dot, so a
                // stored "12.0.1" is listed as "12", and note_anagrafica is returned as note.
                // "where 1=1" lets every optional clause start with "and".
                sql = "select SUBSTRING_INDEX(codice, '.', 1)as codice,RagioneSociale,PI,CF,Indirizzo,CAP,Localita,Prov,Telefono,Cellulare,fax,email,web,responsabile,id,note_anagrafica as note from anagrafica where 1=1 " + srtCondizione + "  order by RagioneSociale";



                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                // All eight parameters are bound whether or not their clause was added, so the SQL
                // text and the bindings never need to be kept in step.
                da.SelectCommand.Parameters.AddWithValue("@ragione_sociale", "%" + ragione_sociale + "%");
                da.SelectCommand.Parameters.AddWithValue("@id_fornitore", "%" + id_fornitore + "%");
                da.SelectCommand.Parameters.AddWithValue("@pi", "%" + pi + "%");
                da.SelectCommand.Parameters.AddWithValue("@cf", "%" + cf + "%");
                da.SelectCommand.Parameters.AddWithValue("@indirizzo", "%" + indirizzo + "%");
                da.SelectCommand.Parameters.AddWithValue("@cap", "%" + cap + "%");
                da.SelectCommand.Parameters.AddWithValue("@localita", "%" + localita + "%");
                da.SelectCommand.Parameters.AddWithValue("@provincia", "%" + provincia + "%");

                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception sqlex)
            {
                Console.Error.WriteLine(sqlex.Message);
                throw sqlex;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns suppliers whose code before the first dot equals the argument, so "12" matches
        /// "12.0.1", with the full code kept in codice_originario. If none match, it searches again
        /// for the argument anywhere in codice or ragionesociale, so a name fragment also works.
        /// Both queries keep only rows whose tipo contains "fornitore" and sort by RagioneSociale.
        /// </summary>
        public DataTable dammi_elenco_fornitori(string codice)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();

            string sql = "";
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                sql = "select codice as codice_originario,SUBSTRING_INDEX(codice, '.', 1)as codice,RagioneSociale,PI,CF,Indirizzo,CAP,Localita,Prov,Telefono,Cellulare,fax,email,web,responsabile,id from anagrafica "
                 + " where tipo like '%fornitore%' and SUBSTRING_INDEX(codice, '.', 1) =@codice order by RagioneSociale";

                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@codice", codice ?? "");
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
                // The fallback runs only on an empty result and fills the same table, which is
                // still empty and has the same column list.
                if (dt.Rows.Count == 0)
                {
                    sql = "select codice as codice_originario,SUBSTRING_INDEX(codice, '.', 1)as codice,RagioneSociale,PI,CF,Indirizzo,CAP,Localita,Prov,Telefono,Cellulare,fax,email,web,responsabile,id from anagrafica "
                    + " where tipo like '%fornitore%' and ( codice like @codice_like or ragionesociale like @codice_like) order by RagioneSociale";
                    da = new MySqlDataAdapter(sql, conn);
                    // A null codice becomes "%%" here, because concatenation treats null as empty,
                    // and that pattern matches every supplier with a non-null codice or
                    // ragionesociale.
                    da.SelectCommand.Parameters.AddWithValue("@codice_like", "%" + codice + "%");
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
            }
            catch (Exception sql2)
            {
                Console.Error.WriteLine(sql2.Message);
                throw sql2;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Deletes the anagrafica rows whose codice equals id_fornitore and the centri_assistenza
        /// rows with that id_fornitore, using one command that holds two statements. When the
        /// reported count is nonzero, the same SQL text is passed to DB_Utility.scriviSqlInLocale
        /// with the full shop table, after the master connection is closed. Returns the count; on
        /// error the exception is logged to standard error and rethrown, and the hand-off does not
        /// happen.
        /// </summary>
        public Int32 elimina_fornitore()
        {
            MySqlConnection conn = null;
            string rq = "";
            bool riuscita = false;
            Int32 rowsAffected = 0;
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                // Values are escaped and inlined instead of bound, so rq holds the complete
                // statement text that is handed on afterwards; id_fornitore must be the full
                // stored code, since the comparison is exact.
                rq = " delete from anagrafica where codice='" + EscapeSqlValue(id_fornitore) + "';";
                rq = rq + " delete from centri_assistenza where id_fornitore='" + EscapeSqlValue(id_fornitore) + "'";
                MySqlCommand cmd = new MySqlCommand(rq, conn);
                rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected != 0)
                {
                    riuscita = true;
                }
                cmd.Dispose();

            }
            catch (Exception elimina_prod_err2)
            {
                Console.Error.WriteLine(elimina_prod_err2.Message);
                throw elimina_prod_err2;

            }
            finally
            {
                conn.Close();
            }
            if (riuscita)
            {

                DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                db.scriviSqlInLocale(rq);

            }
            return rowsAffected;


        }
        /// <summary>
        /// Inserts one anagrafica row built from the current fields, with tipo fixed to 'FORNITORE'
        /// and id_fornitore as codice; nothing here checks that the code is free, and id is not
        /// written. Returns the rows affected; errors are logged and rethrown.
        /// </summary>
        public Int32 insertNuovoFornitore()
        {
            MySqlConnection conn = null;
            string rq = "";
            Int32 rowsAffected = 0;
            bool riuscita = false;

            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                rq = "insert into anagrafica(codice,tipo,ragionesociale,pi,cf,indirizzo,cap,localita,prov,telefono,cellulare,fax,email,web,responsabile,nazione,note_anagrafica) values "
                 + "('" + EscapeSqlValue(id_fornitore) + "','FORNITORE','" + EscapeSqlValue(ragione_sociale) + "','" + EscapeSqlValue(pi) + "','" + EscapeSqlValue(cf) + "',"
                + " '" + EscapeSqlValue(indirizzo) + "','" + EscapeSqlValue(cap) + "',"
                + " '" + EscapeSqlValue(localita) + "','" + EscapeSqlValue(provincia) + "','" + EscapeSqlValue(telefono) + "',"
                + "'" + EscapeSqlValue(cellulare) + "','" + EscapeSqlValue(fax) + "','" + EscapeSqlValue(email) + "',"
                + "'" + EscapeSqlValue(sitoweb) + "','" + EscapeSqlValue(responsabile) + "','" + EscapeSqlValue(nazione) + "','" + EscapeSqlValue(note) + "')";
                MySqlCommand cmd = new MySqlCommand(rq, conn);
                rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected != 0)
                {
                    riuscita = true;

                }
                cmd.Dispose();


                // The hand-off happens inside the try, while the master connection is still open;
                // if it throws, the error is logged and rethrown even though the insert has
                // already gone through.
                if (riuscita)
                {
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    db.scriviSqlInLocale(rq);

                }
            }
            catch (Exception err_insert)
            {
                Console.Error.WriteLine(err_insert.Message);
                throw err_insert;
            }
            finally
            {
                conn.Close();
            }
            return rowsAffected;

        }
        /// <summary>
        /// Updates the anagrafica row whose codice equals id_fornitore with every other field,
        /// including nazione and note; codice and tipo themselves are left unchanged. Returns true
        /// only when at least one row was affected, and only in that case hands the SQL text to
        /// scriviSqlInLocale.
        /// </summary>
        public Boolean modifica_fornitore()
        {
            MySqlConnection conn = null;
            string rq = "";
            int rowsAffected = 0;
            bool riuscita = false;
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);
                rq = "update anagrafica set note_anagrafica='" + EscapeSqlValue(note) + "',ragionesociale='" + EscapeSqlValue(ragione_sociale) + "',nazione='" + EscapeSqlValue(nazione) + "',pi='" + EscapeSqlValue(pi) + "',cf='" + EscapeSqlValue(cf) + "',indirizzo='" + EscapeSqlValue(indirizzo) + "',cap='" + EscapeSqlValue(cap) + "',localita='" + EscapeSqlValue(localita) + "',prov='" + EscapeSqlValue(provincia) + "',"
                + "telefono='" + EscapeSqlValue(telefono) + "',cellulare='" + EscapeSqlValue(cellulare) + "',fax='" + EscapeSqlValue(fax) + "',email='" + EscapeSqlValue(email) + "',web='" + EscapeSqlValue(sitoweb) + "',responsabile='" + EscapeSqlValue(responsabile) + "'  where codice='" + EscapeSqlValue(id_fornitore) + "'";
                MySqlCommand cmd = new MySqlCommand(rq, conn);
                rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected > 0)
                {
                    riuscita = true;
                }
                cmd.Dispose();


                if (riuscita)
                {
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    db.scriviSqlInLocale(rq);

                }
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {

                conn.Close();
            }
            return riuscita;
        }

        /// <summary>
        /// Reports whether any active shop database has a carscar row whose PI equals this
        /// supplier's pi. It connects to each shop in turn, using the iplocal and Nomedb columns of
        /// elenco_negozi, and stops at the first hit; an empty shop table returns false without
        /// connecting. Any error ends the scan and is rethrown.
        /// </summary>
        public bool movimentoCarScar_forn_esistente()
        {

            DB_Utility metodi = new DB_Utility(ip_server, elenco_negozi);
            DataTable dt2 = new DataTable();
            MySqlConnection conn2 = null;
            string rq = "";
            bool trovato = false;
            dt2 = elenco_negozi;
            Int32 index = 0;
            while (index < dt2.Rows.Count)
            {
                try
                {
                    string ip_loc2 = dt2.Rows[index]["iplocal"].ToString();
                    string db_name = dt2.Rows[index]["Nomedb"].ToString();
                    Connessione my_cnn = new Connessione();
                    // connect_shop receives the shop's address and database name; conn2 is
                    // reassigned for each shop and closed in finally before the next shop is
                    // tried.
                    conn2 = my_cnn.connect_shop(ip_loc2, db_name);
                    rq = "select * from carscar where PI=@pi";
                    MySqlCommand cmd = new MySqlCommand(rq, conn2);
                    cmd.Parameters.AddWithValue("@pi", pi ?? "");
                    MySqlDataReader reader = cmd.ExecuteReader();
                    if (reader.HasRows == true)
                    {
                        trovato = true;
                        // Setting index to the row count, followed by the increment below, moves
                        // it past the end and ends the loop. Example: with 3 shops and a hit at
                        // index 0, index becomes 3, then 4, and the loop exits.
                        index = dt2.Rows.Count;
                    }
                }
                catch (Exception ex_tk3)
                {
                    throw ex_tk3;
                }
                finally
                {
                    if (conn2.State.Equals(ConnectionState.Open))
                    {
                        conn2.Close();
                    }

                }
                index = index + 1;
            }
            return trovato;


        }
        /// <summary>
        /// Performs the same scan as movimentoCarScar_forn_esistente, but over mag_assistenza rows
        /// whose id_forn equals id_fornitore, so it depends on the supplier code rather than on pi.
        /// </summary>
        public bool movimentoAssistenze_forn_esistente()
        {

            DB_Utility metodi = new DB_Utility(ip_server, elenco_negozi);
            DataTable dt2 = new DataTable();
            MySqlConnection conn2 = null;
            string rq = "";
            bool trovato = false;
            dt2 = elenco_negozi;
            Int32 index = 0;
            while (index < dt2.Rows.Count)
            {
                try
                {
                    string ip_loc2 = dt2.Rows[index]["iplocal"].ToString();
                    string db_name = dt2.Rows[index]["Nomedb"].ToString();
                    Connessione my_cnn = new Connessione();
                    conn2 = my_cnn.connect_shop(ip_loc2, db_name);
                    rq = "select * from mag_assistenza where id_forn=@id_forn";
                    MySqlCommand cmd = new MySqlCommand(rq, conn2);
                    cmd.Parameters.AddWithValue("@id_forn", id_fornitore ?? "");
                    MySqlDataReader reader = cmd.ExecuteReader();
                    if (reader.HasRows == true)
                    {
                        trovato = true;
                        index = dt2.Rows.Count;
                    }

                }
                catch (Exception ex_tk3)
                {
                    throw ex_tk3;
                }
                finally
                {
                    if (conn2.State.Equals(ConnectionState.Open))
                    {
                        conn2.Close();
                    }

                }
                index = index + 1;
            }
            return trovato;


        }

        /// <summary>
        /// Copies the current name, nation and address fields into carscar documents on the master
        /// database that belong to supplier code codfor. The join with tipo_movimenti keeps only
        /// document types whose DESTINATARIO is 'F', datadoc must be at least the threshold built
        /// below, and documents of type 'CO' are skipped. The update then runs again once per
        /// active shop, and each run that affects rows passes the SQL, with that shop's numcodice,
        /// to scriviSqlInLocale. Errors are logged and rethrown.
        /// </summary>
        public void modifica_doc_anagFornitore(string pi, string cf, string codfor)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            // The threshold is the current year followed by "0101", inlined into the SQL as a
            // quoted string.
            string dataValore = DateTime.Today.Year.ToString() + "0101";
            try
            {
                Connessione my_cnn = new Connessione();
                conn = my_cnn.connect_master(ip_server);

                sql = "update carscar as cs,tipo_movimenti  as tm  set ";
                sql += "c_ragionesociale = '" + EscapeSqlValue(ragione_sociale) + "',c_nazione='" + EscapeSqlValue(nazione) + "', indirizzo='" + EscapeSqlValue(indirizzo) + "',cap='" + EscapeSqlValue(cap) + "',localita='" + EscapeSqlValue(localita) + "',prov='" + EscapeSqlValue(provincia) + "'";
                sql += " where cs.Documento=tm.codice and tm.DESTINATARIO='F' and datadoc>='" + dataValore + "'";
                // codfor is matched exactly against c_codice_cliente, so it must be in the same
                // form as the value stored there.
                sql += " and c_codice_cliente='" + EscapeSqlValue(codfor) + "'";
                sql += " and documento<>'CO'";
                MySqlCommand crs_exec = conn.CreateCommand();
                crs_exec.CommandText = sql;
                crs_exec.ExecuteNonQuery();
                foreach (DataRow rg in elenco_negozi.Rows)
                {
                    Int32 a = 0;
                    // numcodice is read as text, with null becoming "", and is passed together
                    // with the SQL to scriviSqlInLocale.
                    string num_s = rg["numcodice"] + "";
                    MySqlCommand cmd2 = new MySqlCommand(sql, conn);
                    a = cmd2.ExecuteNonQuery();
                    cmd2.Dispose();
                    if (a > 0)
                    {
                        DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                        db.scriviSqlInLocale(sql, num_s);
                    }

                }
            }
            catch (Exception sql2)
            {
                Console.Error.WriteLine(sql2.Message);
                throw sql2;
            }
            finally
            {
                conn.Close();
            }
        }
    }
}
