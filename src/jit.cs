/*
 * Reconciles and reports sales of articles flagged jit='SI' that are held in per-centre MySQL
 * databases. It also keeps groups, import templates, reconciliation status and import logs on a
 * master database. Each method opens its own connection through connect_shop (a centre's address
 * and database name) or connect_master, builds SQL by concatenation with text values passed
 * through escape_sql, and returns DataTables to the caller. Many writes run on the master and then
 * hand the identical SQL text to DB_Utility.scriviSqlInLocale. Shared instance state is ip_server,
 * two centre tables from the constructor, and periodo_dal/periodo_al, which several methods
 * overwrite and then read back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;
using MiraOposDll;
using System.Globalization;
using AlraLix.zalrovia_pdv;
using System.Data.OleDb;
using VellevikPcConnection;
using AlraLix.ws_servercliente;

namespace AlraLix
{
    public class Jit
    {
        /// <summary>
        /// Centre table handed to DB_Utility and articolo. getArticoliJit(ragsoc, …) and
        /// getScaricoJit also pass it to dammi_elenco_negozi_ByRagsoc. It stays null when the
        /// one-argument constructor is used.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Centre table whose rows must carry nomecentro and numcodice. dammi_jit_daaltripdv
        /// iterates it, and daticentri resolves a centre's ip and nomedb from it. The group and
        /// template writers pass it to DB_Utility before replicating their SQL.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Period bounds as yyyyMMdd text. setPeriodoDal, setPeriodoAl_oggi and the getArticoliJit
        /// overloads overwrite them and then read them back while building queries, so after a call
        /// they hold the last period used. An empty string drops that bound in the five-argument
        /// report queries.
        /// </summary>
        public string periodo_dal = "";
        public string periodo_al = "";
        /// <summary>
        /// Server address used for every connect_master call and for the connect_shop calls on a
        /// named local database. Centre databases reached by the report methods use their own
        /// iplocal instead.
        /// </summary>
        string ip_server = "";



        /// <summary>
        /// When either table is missing, both are refilled by two identical
        /// dammi_elenco_negozi_ByRagsoc calls with an empty name. A non-null table passed next to a
        /// null one is therefore discarded.
        /// </summary>
        public Jit(string ip_ser, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_ser;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;

            if ((elenco_negozi == null) || (elenco_negozi_tutti == null))
            {
                DB_Utility db_utility = new DB_Utility(ip_server, (DataTable)null);
                elenco_negozi = db_utility.dammi_elenco_negozi_ByRagsoc("", null);
                elenco_negozi_tutti = db_utility.dammi_elenco_negozi_ByRagsoc("", null);                
            }

            
        }

        /// <summary>
        /// Leaves both centre tables null, so it only suits methods that never read them, such as
        /// setPeriodoDal, dammi_gruppi_jit or dammi_template_jit. Methods that iterate the centre
        /// tables need the three-argument constructor.
        /// </summary>
        public Jit(string ip_ser)
        {
            ip_server = ip_ser;
        }

        /// <summary>
        /// Null becomes an empty string; otherwise MySqlHelper.EscapeString escapes quotes and
        /// backslashes so the value can sit inside a single-quoted SQL literal. Values spliced in
        /// unquoted, such as yyyyMMdd dates or integer ids, do not pass through here.
        /// </summary>
        private static string escape_sql(string valore)
        {
            return valore == null ? "" : MySqlHelper.EscapeString(valore);
        }


        /// <summary>
        /// Compares one day's jit sales in the local shop database with the rows of a spreadsheet
        /// file. It returns the sales total minus the file total: sales of 10+20+5=35 against a
        /// file of 10+20=30 give 5. On return dt_file holds only the file rows no sale matched, and
        /// dt_zalrovia holds only the sales no file row matched. Either one becomes an empty table
        /// without columns when everything matched. insert_log_verifica_file takes these two tables
        /// as dt_file and dt_suite.
        /// </summary>
        public decimal importazione_excel_w3_pdv(string nomedb, string nomefile, string data, string gruppi_jit, bool vendita_altripdv, string webservice_cliente, int idcentro, ref DataTable dt_file, ref DataTable dt_zalrovia)
        {
            decimal diff = 0m;

            #region verificagruppo

            diff = 0;

            // The file must expose the columns "Taglio ricarica" and "MSISDN", which the totals
            // and the matching below read.
            dt_file = new import_excel().importa_da_excel(nomefile, "");

            MySqlConnection conn_shop = new VellevikPcConnection.Connessione().connect_shop(ip_server, nomedb);
            // Picks not-cancelled CO documents of the given day that were not booked for another
            // centre (idcentro_altropdv=0). The date goes through Convert.ToDateTime in the
            // current culture and is spliced unquoted as yyyyMMdd. The phone number has
            // backslashes, hyphens and spaces removed in SQL, so it compares directly with the
            // file's MSISDN.
            string sql_dettaglio_scarico = "select d.codiceordine as id,d.idcentro,d.id_riga,  d.codice,d.prezzo,replace(replace(REPLACE(d.ntelefono,'\\\\',''),'-',''),' ','') as ntelefono,d.desc_articolo as descrizione from (select d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where documento='CO' and annullato='NO' and idcentro_altropdv=0 and datadoc=" + Convert.ToDateTime(data).ToString("yyyyMMdd") + ") as d";

            // A non-empty group restricts the sales to the codes listed in jit_gruppi for that
            // group. Otherwise every article with jit='SI' counts.
            if (!gruppi_jit.Equals(""))
                sql_dettaglio_scarico += " join jit_gruppi as g on d.codice=g.codice where g.gruppo='" + escape_sql(gruppi_jit) + "'";
            else
                sql_dettaglio_scarico += " join articolo as a on d.codice=a.codice where a.jit='SI';";

            MySqlDataAdapter adp_dettaglio_scarico = new MySqlDataAdapter(sql_dettaglio_scarico, conn_shop);
            DataTable dt_dettaglio_scarico = new DataTable();
            adp_dettaglio_scarico.Fill(dt_dettaglio_scarico);
            // This column stays empty for local rows; only the rows added from other centres below
            // fill it.
            dt_dettaglio_scarico.Columns.Add("magazzino_scarico");

            // The web service at webservice_cliente is asked for the same day and idcentro. The
            // columns read from its rows (id, idcentro, id_riga, magazzino, codice, prezzo,
            // descrizione, numero) are the ones dammi_jit_daaltripdv below returns. The number is
            // stripped in C# of the same characters the local query strips in SQL.
            if (vendita_altripdv)//prendo anche le vendite effettuate da altri pdv che vanno processate e fatturate al primo
            {
                AlraLix.ws_servercliente.Service1 ws_cliente = new ws_servercliente.Service1();
                ws_cliente.Url = webservice_cliente;
                DataTable dt_vendite_altripdv = ws_cliente.dammi_jit_daaltripdv(data, data, idcentro);
                foreach (DataRow rig in dt_vendite_altripdv.Rows)
                {
                    DataRow row_dettaglio_scarico = dt_dettaglio_scarico.NewRow();
                    row_dettaglio_scarico["codice"] = rig["codice"];
                    row_dettaglio_scarico["id"] = rig["id"];
                    row_dettaglio_scarico["idcentro"] = rig["idcentro"];
                    row_dettaglio_scarico["id_riga"] = rig["id_riga"];
                    row_dettaglio_scarico["prezzo"] = rig["prezzo"];
                    row_dettaglio_scarico["ntelefono"] = rig["numero"].ToString().Replace("-", "").Replace("\\", "").Replace(" ", "");
                    row_dettaglio_scarico["descrizione"] = rig["descrizione"];
                    row_dettaglio_scarico["magazzino_scarico"] = rig["magazzino"];//dt_zalroVia rappresenta la tabella che verrà importata nelle tabelle dei clienti come scaricati su articoli jit, dt_file la tabella contenuta all'interno del file excel fornito come fatturazione
                    dt_dettaglio_scarico.Rows.Add(row_dettaglio_scarico);
                }
            }

            // Both CONTROLLATO columns are added after their rows already exist, and DefaultValue
            // is set afterwards. Every existing row therefore holds DBNull, not 0. The matching
            // loop marks paired rows with 1, and the later filters keep the rows that are still
            // null.
            dt_file.Columns.Add("CONTROLLATO", typeof(string)); //colonna aggiuntiva per controllo riga
            dt_file.Columns["CONTROLLATO"].DefaultValue = 0;//di default sarà non controllata
            dt_dettaglio_scarico.Columns.Add("CONTROLLATO", typeof(string));
            dt_dettaglio_scarico.Columns["CONTROLLATO"].DefaultValue = 0;//di default sarà non controllata

            decimal tot_file = 0;

            // The Rows.Count guards keep Compute off empty tables, whose Sum would be DBNull and
            // make Convert.ToDecimal throw. An empty side counts as 0.
            if (dt_file.Rows.Count > 0)
                tot_file = Convert.ToDecimal(dt_file.Compute("Sum([Taglio ricarica])", string.Empty));
            decimal tot_suite = 0;
            if (dt_dettaglio_scarico.Rows.Count > 0)
                tot_suite = Convert.ToDecimal(dt_dettaglio_scarico.Compute("Sum(prezzo)", string.Empty));

            // The difference is positive when the sales exceed the file and negative when the file
            // has more. The equality branch gives the same 0 the subtraction would.
            if (tot_file == tot_suite)
                diff = 0m;
            else
                diff = tot_suite - tot_file;

            // Each file row takes the first still-unmarked sale with the same phone and price, and
            // both rows get CONTROLLATO=1, so pairing is one-to-one. Two file rows for the same
            // number and amount against a single sale leave the second file row unmatched.
            foreach (DataRow r in dt_file.Rows) //controllo gli elementi del file se corrispondono ad articoli jit (sugli scaricati della dt_dettaglio_scarico)
            {
                decimal t_r = Convert.ToDecimal(r["Taglio ricarica"]);
                string msisdn = r["MSISDN"] == null ? "" : r["MSISDN"].ToString();


                // controllato resolves to the CONTROLLATO column because DataTable column lookup
                // is case-insensitive when the name is unambiguous.
                DataRow[] rowstr = dt_dettaglio_scarico.Select("ntelefono='" + msisdn + "' and prezzo='" + t_r + "' and (controllato=0 or controllato is null)");

                if (rowstr.Length > 0)
                {
                    DataRow rig = r;
                    rig["CONTROLLATO"] = 1;
                    rowstr[0]["CONTROLLATO"] = 1;
                }
            }//for

            // CopyToDataTable throws on an empty sequence, so when every file row was matched a
            // fresh empty DataTable is used instead. The copy keeps the original columns,
            // including CONTROLLATO.
            if (dt_file.Select("CONTROLLATO is null").Length > 0)
                dt_file = dt_file.Select("CONTROLLATO is null").CopyToDataTable<DataRow>();
            else
                dt_file = new DataTable();

            // The same rule applies to the sales side: only sales that no file row claimed remain.
            if (dt_dettaglio_scarico.Select("CONTROLLATO is null").Length > 0)
                dt_dettaglio_scarico = dt_dettaglio_scarico.Select("CONTROLLATO is null").CopyToDataTable<DataRow>();
            else
                dt_dettaglio_scarico = new DataTable();

            // Sales rows with magazzino_scarico filled are the ones that came from other centres
            // through the web service.
            dt_zalrovia = dt_dettaglio_scarico;

            #endregion verificagruppo

            return diff;
        }



        #region consumi carico da altri pdv
        /// <summary>
        /// Gathers jit-article sales booked for codice_negozio by the other centres in
        /// elenco_negozi_tutti; the centre itself is skipped. It keeps not-cancelled documents in
        /// the date range whose idcentro_altropdv equals codice_negozio. Rows from all centres are
        /// merged into one table with columns id, idcentro, id_riga, magazzino, datadoc, numerodoc,
        /// qta, codice, Descrizione, prezzo and numero.
        /// </summary>
        public DataTable dammi_jit_daaltripdv(string dal, string al, int codice_negozio)
        {
            DataTable dt_return = new DataTable();

            // Both bounds accept any text Convert.ToDateTime parses in the current culture. They
            // become unquoted yyyyMMdd numbers, and both ends are inclusive.
            dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            al = Convert.ToDateTime(al).ToString("yyyyMMdd");

            foreach (DataRow dr in elenco_negozi_tutti.Rows)
            {
                string centro = dr["nomecentro"].ToString();
                string neg = dr["numcodice"] == null ? "" : dr["numcodice"].ToString();

                // A centre is skipped when its numcodice text equals codice_negozio written as a
                // decimal number, e.g. "12" for 12.
                if (!neg.Equals(codice_negozio.ToString() == null ? "" : codice_negozio.ToString()))
                {
                    // daticentri is built from the full centre table, and caricaMagazzinoBynome is
                    // called with the centre name before ip and nomedb are read. The name must
                    // therefore match a row there.
                    daticentri dt_centro = new daticentri(elenco_negozi_tutti);
                    dt_centro.caricaMagazzinoBynome(centro);
                    MySqlConnection conn_locale = new VellevikPcConnection.Connessione().connect_shop(dt_centro.ip, dt_centro.nomedb);

                    // ntelefono is returned under the name numero, which is the column
                    // importazione_excel_w3_pdv reads from the web service rows.
                    string sql = "select d.codiceordine as id,d.idcentro,d.id_riga,d.magazzino,d.datadoc,d.numerodoc,d.qta,d.codice,a.Descrizione,d.prezzo,d.ntelefono as numero from (select c.magazzino,c.datadoc,c.numerodoc,d.* from carscar as c join dettagli_carscar " + 
                        " as d on (c.id = d.CodiceOrdine) and(c.idcentro = d.idcentro) where c.datadoc >= "+dal+" and c.datadoc <= "+al+" and c.idcentro_altropdv = "+codice_negozio.ToString()+" " + 
                        " and c.annullato = 'NO') as d join articolo as a on d.codice = a.codice where a.jit = 'SI'";

                    DataTable dt_result = new System.Data.DataTable();
                    MySqlDataAdapter adpshop = new MySqlDataAdapter(sql, conn_locale);
                    adpshop.Fill(dt_result);

                    // Merge appends rows; with no primary key on either table nothing is
                    // de-duplicated. The first merged result defines the columns.
                    dt_return.Merge(dt_result);

                    // Close runs only when Fill succeeds; an exception leaves this method at once.
                    conn_locale.Close();
                }
            }

            return dt_return;

        }


        /// <summary>
        /// Reads distinct group names from jit_gruppi in the shop database nomedb on ip_server. The
        /// parameterless overload reads the master instead and returns each member with its
        /// description.
        /// </summary>
        public DataTable dammi_gruppi_jit(string nomedb)
        {
            DataTable dt = new DataTable();
            MySqlConnection conx = new VellevikPcConnection.Connessione().connect_shop(ip_server, nomedb);
            string sql = "select distinct gruppo from jit_gruppi";
            MySqlDataAdapter adpshop = new MySqlDataAdapter(sql, conx);
            adpshop.Fill(dt);
            conx.Close();

            return dt;
        }




        #endregion consumi carico da altri pdv


        /// <summary>
        /// Returns the day after the latest al in fatture_jit on the master and stores it in
        /// periodo_dal as yyyyMMdd. The search is restricted to ragionesociale unless ragsoc is
        /// empty or "---". A last invoice ending on the 31st gives the 1st of the next month. With
        /// no invoices, max() yields NULL, its empty text fails Convert.ToDateTime, and the catch
        /// falls back to the first of January of the current year.
        /// </summary>
        public DateTime setPeriodoDal(string ragsoc)
        {
            DateTime data_dal = new DateTime();
            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                DataTable dt = new DataTable();
                string query = "";
                query = "select max(al) as ultimadata from fatture_jit where 1=1";
                if (!ragsoc.Equals("") && !ragsoc.Equals("---"))
                    query += " and ragionesociale='" + escape_sql(ragsoc) + "'";

                MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                adp.Fill(dt);

                if (dt.Rows.Count > 0)
                {
                    try
                    {
                        string al = dt.Rows[0]["ultimadata"] == null ? "" : dt.Rows[0]["ultimadata"].ToString();
                        data_dal = Convert.ToDateTime(al);
                        data_dal = data_dal.AddDays(1);
                    }
                    catch
                    {
                        data_dal = new DateTime(DateTime.Now.Year, 1, 1);
                    }
                }
                else
                {
                    data_dal = new DateTime(DateTime.Now.Year, 1, 1);
                }

                periodo_dal = data_dal.ToString("yyyyMMdd");
                adp.Dispose();
                return data_dal;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Sets only the upper bound, to today's date; setPeriodoDal supplies the lower one.
        /// </summary>
        public void setPeriodoAl_oggi()
        {
            periodo_al = DateTime.Now.ToString("yyyyMMdd");
        }

        
        /// <summary>
        /// Builds one row per jit article, filtered with blocca_cambio_prezzo_daListino "NO". For
        /// each row of dtCentri it adds a consumo{n}/valore{n} pair with the quantity sold and its
        /// value at last cost in CO and SC documents of the period. With checked_DaUltimafattura
        /// the period runs from the day after the last invoice of ragsoc to today; otherwise it
        /// runs from data_da to data_a as yyyyMMdd text. Any error is written to standard error and
        /// rethrown.
        /// </summary>
        public DataTable getArticoliJit_old(string data_da, string data_a, bool checked_DaUltimafattura, DataTable dtCentri, string ragsoc)
        {
            DataTable dtArticoli = new DataTable();

            try
            {
                articolo ar = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                ar.jit = "SI";
                ar.blocca_cambio_prezzo_daListino = "NO";
                DataTable dt_articoli = ar.getElencoArticoli("");

                dtArticoli.Columns.Add("codArt");
                dtArticoli.Columns.Add("articolo");

                // Columns are named by the position n in dtCentri, not by centre code, so the
                // caller maps consumo0 back to the first centre row.
                for (int centro = 0; centro < dtCentri.Rows.Count; centro++)
                {
                    dtArticoli.Columns.Add("consumo" + centro.ToString(), typeof(int));
                    dtArticoli.Columns.Add("valore" + centro.ToString(), typeof(decimal));

                    MySqlConnection conn = null;
                    string query = "";
                    try
                    {
                        conn = new VellevikPcConnection.Connessione().connect_shop(dtCentri.Rows[centro]["iplocal"].ToString(), dtCentri.Rows[centro]["nomedb"].ToString());

                        // The period is recomputed for every centre and lands in
                        // periodo_dal/periodo_al, which the query below reads.
                        if (checked_DaUltimafattura)
                        {
                            setPeriodoDal(ragsoc);
                            setPeriodoAl_oggi();
                        }
                        else
                        {
                            periodo_dal = data_da;
                            periodo_al = data_a;
                        }

                        conn = new VellevikPcConnection.Connessione().connect_shop(dtCentri.Rows[centro]["iplocal"].ToString(), dtCentri.Rows[centro]["nomedb"].ToString());

                        for (int i = 0; i < dt_articoli.Rows.Count; i++)
                        {
                            DataTable dt = new DataTable();

                            // Sums qta of this article over detail rows whose codiceordine is
                            // among the ids of not-cancelled CO or SC documents; val is
                            // costoultimo times that sum. Documents are matched on the order id
                            // alone, without idcentro, unlike the four-argument overload. Empty
                            // period bounds are left out, so empty data_da and data_a cover every
                            // date.
                            query = "select cod,sum(qta) as quantita,descrizione,(costoultimo * (sum(qta))) as val from (select articolo.Codice as cod,qta,codiceordine,descrizione,costoultimo from dettagli_carscar join articolo on articolo.codice = dettagli_carscar.codice where articolo.codice ='" + escape_sql(dt_articoli.Rows[i]["codice"].ToString()) + "') as pippo where codiceordine in (select id from carscar where (documento='CO' or documento='SC')and annullato='NO'";
                            if (!periodo_dal.Equals(""))
                                query += " and datadoc>=" + periodo_dal + " ";
                            if (!periodo_al.Equals(""))
                                query += " and datadoc<=" + periodo_al;
                            query += " ) group by cod";

                            MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                            dt.Locale = CultureInfo.InvariantCulture;
                            adp.Fill(dt);
                            adp.Dispose();

                            // Row i of the result mirrors row i of dt_articoli. It is created
                            // during the first centre, with every column existing at that time set
                            // to 0. Columns added for later centres start as DBNull on it until
                            // they are assigned below.
                            if (dtArticoli.Rows.Count <= i)
                            {
                                DataRow riga = dtArticoli.NewRow();
                                for (int j = 0; j < dtArticoli.Columns.Count; j++)
                                {
                                    riga[j] = 0;
                                }

                                dtArticoli.Rows.Add(riga);
                            }

                            DB_Utility dbut = new DB_Utility(ip_server, elenco_negozi);

                            // With no sales in this centre, code and description come from the
                            // catalogue row, and the centre's quantity and value are 0.
                            if (dt.Rows.Count > 0)
                            {
                                dtArticoli.Rows[i]["codArt"] = dt.Rows[0]["cod"].ToString();
                                dtArticoli.Rows[i]["articolo"] = dt.Rows[0]["descrizione"].ToString();
                                dtArticoli.Rows[i]["consumo" + centro.ToString()] = dt.Rows[0]["quantita"].ToString();
                                // The value is converted to double and passed through dbut.importo
                                // before landing in the decimal column.
                                dtArticoli.Rows[i]["valore" + centro.ToString()] = dbut.importo(Convert.ToDouble(dt.Rows[0]["val"]));
                            }
                            else
                            {
                                dtArticoli.Rows[i]["codArt"] = dt_articoli.Rows[i]["codice"].ToString();
                                dtArticoli.Rows[i]["articolo"] = dt_articoli.Rows[i]["descrizione"].ToString();
                                dtArticoli.Rows[i]["consumo" + centro.ToString()] = 0;
                                dtArticoli.Rows[i]["valore" + centro.ToString()] = dbut.importo(0);
                            }


                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.Message);
                        throw e;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            return dtArticoli;
        }


        /// <summary>
        /// Same layout and period rules as getArticoliJit_old, with a different article filter:
        /// blocca_cambio_prezzo_daListino is empty and consenti_cambio_prezzo_vendita is 2. An
        /// extra centro{n} column per centre holds its nomecentro on every row, so each
        /// centro/consumo/valore triple names its centre.
        /// </summary>
        public DataTable getArticoliJit(string data_da, string data_a, bool checked_DaUltimafattura, DataTable dtCentri, string ragsoc)
        {
            DataTable dtArticoli = new DataTable();

            try
            {
                articolo ar = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                ar.blocca_cambio_prezzo_daListino = "";
                ar.jit = "SI";
                ar.consenti_cambio_prezzo_vendita = 2;
                DataTable dt_articoli = ar.getElencoArticoli("");

                dtArticoli.Columns.Add("codArt");
                dtArticoli.Columns.Add("articolo");

                for (int centro = 0; centro < dtCentri.Rows.Count; centro++)
                {
                    string centro_n = dtCentri.Rows[centro]["nomecentro"].ToString();

                    // Per-centre columns are appended in the order centro, consumo, valore for
                    // each n.
                    dtArticoli.Columns.Add("centro"+centro.ToString());
                    dtArticoli.Columns.Add("consumo" + centro.ToString(), typeof(int));
                    dtArticoli.Columns.Add("valore" + centro.ToString(), typeof(decimal));

                    MySqlConnection conn = null;
                    string query = "";
                    try
                    {
                        conn = new VellevikPcConnection.Connessione().connect_shop(dtCentri.Rows[centro]["iplocal"].ToString(), dtCentri.Rows[centro]["nomedb"].ToString());

                        if (checked_DaUltimafattura)
                        {
                            setPeriodoDal(ragsoc);
                            setPeriodoAl_oggi();
                        }
                        else
                        {
                            periodo_dal = data_da;
                            periodo_al = data_a;
                        }

                        conn = new VellevikPcConnection.Connessione().connect_shop(dtCentri.Rows[centro]["iplocal"].ToString(), dtCentri.Rows[centro]["nomedb"].ToString());

                        for (int i = 0; i < dt_articoli.Rows.Count; i++)
                        {
                            DataTable dt = new DataTable();

                            // Same query as in getArticoliJit_old: match on order id only,
                            // optional period bounds, and val as costoultimo times the total
                            // quantity.
                            query = "select cod,sum(qta) as quantita,descrizione,(costoultimo * (sum(qta))) as val from (select articolo.Codice as cod,qta,codiceordine,descrizione,costoultimo from dettagli_carscar join articolo on articolo.codice = dettagli_carscar.codice where articolo.codice ='" + escape_sql(dt_articoli.Rows[i]["codice"].ToString()) + "') as pippo where codiceordine in (select id from carscar where (documento='CO' or documento='SC')and annullato='NO'";
                            if (!periodo_dal.Equals(""))
                                query += " and datadoc>=" + periodo_dal + " ";
                            if (!periodo_al.Equals(""))
                                query += " and datadoc<=" + periodo_al;
                            query += " ) group by cod";

                            MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                            dt.Locale = CultureInfo.InvariantCulture;
                            adp.Fill(dt);
                            adp.Dispose();

                            // Rows are created only during the first centre. The centre name is
                            // then written on each row in either branch below.
                            if (dtArticoli.Rows.Count <= i)
                            {
                                DataRow riga = dtArticoli.NewRow();
                                for (int j = 0; j < dtArticoli.Columns.Count; j++)
                                {
                                    riga[j] = 0;
                                }

                                dtArticoli.Rows.Add(riga);
                            }

                            DB_Utility dbut = new DB_Utility(ip_server, elenco_negozi);

                            if (dt.Rows.Count > 0)
                            {
                                dtArticoli.Rows[i]["codArt"] = dt.Rows[0]["cod"].ToString();
                                dtArticoli.Rows[i]["articolo"] = dt.Rows[0]["descrizione"].ToString();
                                dtArticoli.Rows[i]["centro" + centro.ToString()] = centro_n;
                                dtArticoli.Rows[i]["consumo" + centro.ToString()] = dt.Rows[0]["quantita"].ToString();
                                dtArticoli.Rows[i]["valore" + centro.ToString()] = dbut.importo(Convert.ToDouble(dt.Rows[0]["val"]));
                            }
                            else
                            {
                                dtArticoli.Rows[i]["codArt"] = dt_articoli.Rows[i]["codice"].ToString();
                                dtArticoli.Rows[i]["articolo"] = dt_articoli.Rows[i]["descrizione"].ToString();
                                dtArticoli.Rows[i]["centro" + centro.ToString()] = centro_n; 
                                dtArticoli.Rows[i]["consumo" + centro.ToString()] = 0;
                                dtArticoli.Rows[i]["valore" + centro.ToString()] = dbut.importo(0);
                            }


                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.Message);
                        throw e;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            return dtArticoli;
        }

        /// <summary>
        /// Lists individual jit CO sales lines of every centre in dtCentri between data_da and
        /// data_a. Both bounds must already be yyyyMMdd numbers because they go into the SQL
        /// unquoted. Results from all centres are merged into one table, each centre's block
        /// ordered by datadoc.
        /// </summary>
        public DataTable getArticoliJit_dettaglio(string data_da, string data_a, DataTable dtCentri, string codice_articolo)
        {
            DataTable dtArticoli = new DataTable();

            try
            {
                // A single daticentri instance is reused. caricaMagazzinoBynome is called for each
                // centre, so ip and nomedb refer to the current centre name.
                daticentri dt_centro = new daticentri(elenco_negozi_tutti);
                for (int centro = 0; centro < dtCentri.Rows.Count; centro++)
                {
                    string center = dtCentri.Rows[centro]["nomecentro"].ToString();

                    dt_centro.caricaMagazzinoBynome(center);
                    MySqlConnection conn_locale = null;
                    string query="";
                    try
                    {
                        conn_locale = new VellevikPcConnection.Connessione().connect_shop(dt_centro.ip, dt_centro.nomedb);

                        // The union splits the lines. Where idcentro differs from
                        // idcentro_altropdv, the other centre's code is kept; where they are
                        // equal, it becomes an empty string. Each line carries description, last
                        // cost, qta×costoultimo as tot, and the paystore fields.
                        query = "select d.*,IFNULL(n.NomeCentro,d.magazzino) as mag_destinazione from (select d.*,a.descrizione,a.costoultimo,d.qta*a.costoultimo as tot,a.paystore  from " +
                                          " (select datadoc,c.operatore,magazzino,idcentro_altropdv,d.codice,d.qta,c.idcentro,d.paystore_da_eseguire,d.paystore_esito,d.paystore_tid,d.paystore_idOperazione from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.documento='CO' and c.annullato='NO' and " +
                                          " c.datadoc>=" + data_da+" and c.datadoc<="+data_a+" and c.idcentro<>idcentro_altropdv union select datadoc,c.operatore,magazzino,'' as idcentro_altropdv,d.codice,d.qta,c.idcentro,d.paystore_da_eseguire,d.paystore_esito,d.paystore_tid,d.paystore_idOperazione from carscar as c "+
                                          " join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.documento='CO' and c.annullato='NO' and " +
                                          " c.datadoc>=" + data_da + " and c.datadoc<=" + data_a + " and c.idcentro=idcentro_altropdv) as d  join articolo as a on d.codice=a.codice where a.jit='SI'";
                        // An empty code lists all jit articles. Otherwise the filter is appended
                        // inside the inner select, right after the jit condition.
                        if (codice_articolo != "")
                            query += " and a.codice='"+escape_sql(codice_articolo)+"'";
                        // The left join names the destination centre from npuntocassa.daticentri.
                        // Lines whose idcentro_altropdv matches no numcodice keep their own
                        // magazzino as mag_destinazione.
                        query += "   ) as d left join npuntocassa.daticentri as n on "+
                                        " d.idcentro_altropdv=n.numcodice order by datadoc";

                        MySqlDataAdapter adp1 = new MySqlDataAdapter(query, conn_locale);
                        DataTable dt = new System.Data.DataTable();
                        adp1.Fill(dt);
                        dtArticoli.Merge(dt);
                        conn_locale.Close();
                    }
                    catch (Exception exe)
                    {
                        Console.Error.WriteLine(exe.Message);
                        throw exe;
                    }
                    finally
                    {
                        if (conn_locale.State == ConnectionState.Open)
                            conn_locale.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            return dtArticoli;
        }



        /// <summary>
        /// Builds the per-article consumption grid for the centres that
        /// dammi_elenco_negozi_ByRagsoc(ragsoc) returns, over dal..al inclusive. Columns are
        /// codArt, articolo and importo (unit cost), then consumo{n}, inFattura{n} and valore{n}
        /// for each centre n. Errors are written to standard error and not rethrown, so the caller
        /// always receives the table as built so far. With eliminaVuote, rows whose per-centre
        /// values are all zero are removed.
        /// </summary>
        public DataTable getArticoliJit(string ragsoc, DateTime dal, DateTime al, bool eliminaVuote)
        {
            DataTable dtArticoli = new DataTable();

            try
            {
                DataRow riga;

                int qta = 0;
                int consumo_totale = 0;
                decimal importo = 0;

                articolo ar = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                ar.blocca_cambio_prezzo_daListino = "";
                ar.jit = "SI";
                ar.consenti_cambio_prezzo_vendita = 2;
                DataTable dt_articoli = ar.getElencoArticoli("");
                DataTable dtCentri = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc(ragsoc, elenco_negozi);
                DB_Utility dbut = new DB_Utility(ip_server, elenco_negozi);

                dtArticoli.Columns.Add("codArt"); //codice articolo
                dtArticoli.Columns.Add("articolo"); //descrizione articolo
                dtArticoli.Columns.Add("importo", typeof(double)); //prezzo di costo

                for (int centro = 0; centro < dtCentri.Rows.Count; centro++)
                {
                    int qta_totale = 0;
                    qta = 0;
                    consumo_totale = 0;
                    decimal importo_riga = 0;
                    importo = 0;

                    dtArticoli.Columns.Add("consumo" + centro.ToString(), typeof(int));
                    dtArticoli.Columns.Add("inFattura" + centro.ToString(), typeof(int)); //quantità confermata da "Elenco fatture da elaborare", riquadro "Articoli scaricati" quando tutti i valori sono controllati o "in sospeso"
                    dtArticoli.Columns.Add("valore" + centro.ToString(), typeof(decimal));

                    MySqlConnection conn = null;
                    string query = "";
                    try
                    {
                        conn = new VellevikPcConnection.Connessione().connect_shop(dtCentri.Rows[centro]["iplocal"].ToString(), dtCentri.Rows[centro]["nomedb"].ToString());
                                                
                        // Both bounds are stored in the shared fields as yyyyMMdd before the
                        // queries read them, so callers see the last period used.
                        periodo_dal = dal.ToString("yyyyMMdd");
                        periodo_al = al.ToString("yyyyMMdd");

                        conn = new VellevikPcConnection.Connessione().connect_shop(dtCentri.Rows[centro]["iplocal"].ToString(), dtCentri.Rows[centro]["nomedb"].ToString());

                        // The loop runs one step past the last article, and the guard below turns
                        // that extra step into a no-op.
                        for (int i = 0; i <= dt_articoli.Rows.Count; i++)
                        {
                            if (i < dt_articoli.Rows.Count)
                            {
                                DataTable dt = new DataTable();

                                // Unlike the five-argument overloads, detail rows are tied to
                                // their documents by the pair (codiceordine, idcentro), and both
                                // period bounds are always present.
                                query = "select cod,sum(qta) as quantita,descrizione,costoultimo,(costoultimo * (sum(qta))) as val from (select articolo.Codice as cod,qta,codiceordine,descrizione,costoultimo,idcentro from dettagli_carscar join articolo on articolo.codice = dettagli_carscar.codice where articolo.codice ='" + escape_sql(dt_articoli.Rows[i]["codice"].ToString()) + "') as pippo where (codiceordine,idcentro) in (select id,idcentro from carscar where (documento='CO' or documento='SC') and annullato='NO' and datadoc>=" + periodo_dal + " and datadoc<=" + periodo_al + ") group by cod";

                                MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                                dt.Locale = CultureInfo.InvariantCulture;
                                adp.Fill(dt);
                                adp.Dispose();

                                if (dtArticoli.Rows.Count <= i)
                                {
                                    riga = dtArticoli.NewRow();
                                    for (int j = 0; j < dtArticoli.Columns.Count; j++)
                                    {
                                        riga[j] = 0;
                                    }

                                    dtArticoli.Rows.Add(riga);
                                }

                                if (dt.Rows.Count > 0)
                                {
                                    dtArticoli.Rows[i]["codArt"] = dt.Rows[0]["cod"].ToString();
                                    dtArticoli.Rows[i]["articolo"] = dt.Rows[0]["descrizione"].ToString();

                                    // importo is written for every centre, so the value from the
                                    // last centre in dtCentri remains. That is its costoultimo
                                    // when it sold the article, otherwise the listino price found
                                    // below.
                                    string cc = dt.Rows[0]["costoultimo"].ToString();
                                    dtArticoli.Rows[i]["importo"] = cc;

                                    dtArticoli.Rows[i]["consumo" + centro.ToString()] = dt.Rows[0]["quantita"].ToString();
                                    string tt = dt.Rows[0]["quantita"].ToString();
                                    qta = Convert.ToInt32(tt);

                                    // inFattura and valore start at 0 here; this method does not
                                    // compute them.
                                    dtArticoli.Rows[i]["inFattura" + centro.ToString()] = 0;

                                    dtArticoli.Rows[i]["valore" + centro.ToString()] = 0;
                                    importo_riga = decimal.Parse(dt.Rows[0]["val"].ToString()); 
                                }
                                else
                                {
                                    dtArticoli.Rows[i]["codArt"] = dt_articoli.Rows[i]["codice"].ToString();
                                    dtArticoli.Rows[i]["articolo"] = dt_articoli.Rows[i]["descrizione"].ToString();

                                    // Articles with no sales still get a unit price: ar.codice is
                                    // set and getPrezzoArticoloListino is called before the
                                    // costoultimo fallback.
                                    ar.codice = dt_articoli.Rows[i]["codice"].ToString();
                                    double prezzo = ar.getPrezzoArticoloListino();

                                    if (prezzo == 0) //preso il prezzo dell'articolo dalla tabella prezziricariche, se non esiste prezzo lo cerca nella tabella articolo (costoultimo)
                                    {
                                        DataTable dt_centri = ar.getCostoArtCentri();
                                        if (dt_centri.Rows.Count > 0)
                                            prezzo = Convert.ToDouble(dt_centri.Rows[0]["costoultimo"]);
                                    }

                                    dtArticoli.Rows[i]["importo"] = prezzo;
                                    dtArticoli.Rows[i]["consumo" + centro.ToString()] = "0";
                                    dtArticoli.Rows[i]["inFattura" + centro.ToString()] = "0";
                                    dtArticoli.Rows[i]["valore" + centro.ToString()] = dbut.importo(0);
                                }

                                qta_totale = qta_totale + qta;
                                consumo_totale = qta_totale;
                                importo = importo + importo_riga;
                            }
                        } //for fine controllo righe articoli
                    }
                    catch (Exception e)
                    {
                        // The error is logged and not rethrown, so the next centre is still
                        // processed.
                        Console.Error.WriteLine(e.Message);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                    }
                } //for fine for conteggio centri

                //pulisco le righe vuote
                if (eliminaVuote)
                {
                    // The scan starts at column index 3, skipping codArt, articolo and importo, so
                    // only the per-centre consumo, inFattura and valore cells decide. The first
                    // cell that converts to a non-zero integer keeps the row; text that does not
                    // convert is ignored by the empty catch. A row with consumo0=0, inFattura0=0,
                    // valore0=0 and consumo1=3 is kept.
                    int j = 0;
                    while (j < dtArticoli.Rows.Count)
                    {
                        bool presoalmenouno = false;
                        for (int i = 3; i < dtArticoli.Columns.Count; i++)
                        {
                            try
                            {
                                string val = dtArticoli.Rows[j][i].ToString();
                                if (Convert.ToInt32(val) != 0)
                                {
                                    presoalmenouno = true;
                                    // Setting i to the column count ends the scan after the first
                                    // non-zero cell.
                                    i = dtArticoli.Columns.Count;
                                }
                            }
                            catch
                            {

                            }
                        }
                        // j advances only when a row is kept; after RemoveAt the next row shifts
                        // into position j.
                        if (presoalmenouno)
                            j++;
                        else
                            dtArticoli.Rows.RemoveAt(j);
                    }
                }
            }//fine try controllo centri
            catch (Exception ex)
            {
                // Failures outside the centre loop are also only logged, and the table built so
                // far is returned.
                Console.Error.WriteLine(ex.Message);
            }
            return dtArticoli;
        }

        /// <summary>
        /// For each centre of azienda, walks the order detail rows that ordini.caricaDettOrdine
        /// returns for dal..al. For each article code it looks in that centre's
        /// dettagli_fatture_jit for a line of invoice numerodoc=idfattura. Only codes found on the
        /// invoice produce a row, using the first matching invoice line. Errors are logged and the
        /// rows built so far are returned.
        /// </summary>
        public DataTable getScaricoJit(string azienda, string idfattura, string dal, string al)
        {
            DataTable dt_dettaglio_fattura = new DataTable();
            dt_dettaglio_fattura.Columns.Add("id");
            dt_dettaglio_fattura.Columns.Add("pdv");
            dt_dettaglio_fattura.Columns.Add("idcentro");
            dt_dettaglio_fattura.Columns.Add("data");
            dt_dettaglio_fattura.Columns.Add("codice");
            dt_dettaglio_fattura.Columns.Add("descrizione");
            dt_dettaglio_fattura.Columns.Add("qtapuntocassa");
            dt_dettaglio_fattura.Columns.Add("qtascarico");
            dt_dettaglio_fattura.Columns.Add("qtafattura");
            dt_dettaglio_fattura.Columns.Add("operatore");
            dt_dettaglio_fattura.Columns.Add("firma");
            dt_dettaglio_fattura.Columns.Add("note");

            try
            {
                DataTable dtCentri = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc(azienda, elenco_negozi);

                for (int centro = 0; centro < dtCentri.Rows.Count; centro++)
                {
                    string nomecentro = dtCentri.Rows[centro]["nomecentro"].ToString();
                    string pdv = dtCentri.Rows[centro]["numcodice"].ToString();
                    MySqlConnection conn = null;
                    string query = "";
                    // The order detail must carry codice, datadoc, descrizione, qta and operatore,
                    // which the row below copies.
                    DataTable dt_ordine=new ordini(ip_server,false,elenco_negozi).caricaDettOrdine(pdv,dal,al);
                    conn = new VellevikPcConnection.Connessione().connect_shop(dtCentri.Rows[centro]["iplocal"].ToString(), dtCentri.Rows[centro]["nomedb"].ToString());
                    for (int i = 0; i <= dt_ordine.Rows.Count-1; i++)
                    {
                        string codice_art = dt_ordine.Rows[i]["codice"].ToString();
                        
                        DataTable dt = new DataTable();

                        query = "select qta,codiceordine,firma,note from dettagli_fatture_jit where codice='" + escape_sql(codice_art) + "' and codiceordine in(select id from fatture_jit where numerodoc='" + escape_sql(idfattura) + "')";

                        MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                        dt.Locale = CultureInfo.InvariantCulture;
                        adp.Fill(dt);
                        adp.Dispose();

                        if (dt.Rows.Count > 0)
                        {
                            
                            DataRow riga = dt_dettaglio_fattura.NewRow();
                            riga["id"] = dt.Rows[0]["codiceordine"].ToString();
                            riga["pdv"] = nomecentro;
                            riga["idcentro"] = pdv;
                            riga["data"] = dt_ordine.Rows[i]["datadoc"].ToString();
                            riga["codice"] = codice_art;
                            riga["descrizione"] = dt_ordine.Rows[i]["descrizione"].ToString();
                            riga["qtascarico"] = dt_ordine.Rows[i]["qta"].ToString();
                            riga["qtafattura"] = dt.Rows[0]["qta"].ToString();

                            // qtapuntocassa is the invoiced quantity minus the unloaded quantity:
                            // 10 on the invoice and 7 unloaded give 3.
                            int num = Convert.ToInt32(dt.Rows[0]["qta"]) - Convert.ToInt32(dt_ordine.Rows[i]["qta"]); 

                            riga["qtapuntocassa"] = num.ToString() == null ? "" : num.ToString();
                            riga["operatore"] = dt_ordine.Rows[i]["operatore"].ToString();
                            riga["firma"] = dt.Rows[0]["firma"].ToString();
                            // An empty firma is shown as "NO". A DBNull firma also gives empty
                            // text and so also shows as "NO".
                            if (dt.Rows[0]["firma"].ToString() == "")
                            {
                                riga["firma"] = "NO";
                            }
                            riga["note"] = dt.Rows[0]["note"].ToString();
                            dt_dettaglio_fattura.Rows.Add(riga);
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return dt_dettaglio_fattura;
        }

        /// <summary>
        /// Builds one row per line of invoice idfattura in each centre of azienda, driven by
        /// dettagli_fatture_jit joined with articolo. It adds the unloaded quantity from
        /// caricaDettOrdine for the same article and period. differenza is qta − (qtaarr +
        /// unloaded): qta 10, qtaarr 6 and 3 unloaded give 1. With stato "REVISIONE" only lines
        /// whose qta differs from qtaarr are kept; any other stato keeps them all.
        /// </summary>
        public DataTable getDettaglioFatturaJit(string azienda, string idfattura, string dal, string al, string stato)
        {
            DataTable dt_dettaglio_fattura = new DataTable();
            dt_dettaglio_fattura.Columns.Add("id");
            dt_dettaglio_fattura.Columns.Add("pdv");
            dt_dettaglio_fattura.Columns.Add("idcentro");
            dt_dettaglio_fattura.Columns.Add("data");
            dt_dettaglio_fattura.Columns.Add("codice");
            dt_dettaglio_fattura.Columns.Add("descrizione");
            dt_dettaglio_fattura.Columns.Add("qtapuntocassa");
            dt_dettaglio_fattura.Columns.Add("qtascarico");
            dt_dettaglio_fattura.Columns.Add("qtafattura");
            dt_dettaglio_fattura.Columns.Add("differenza");
            dt_dettaglio_fattura.Columns.Add("operatore");
            dt_dettaglio_fattura.Columns.Add("firma");
            dt_dettaglio_fattura.Columns.Add("note");

            try
            {
                DataTable dtCentri = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc(azienda, elenco_negozi);

                for (int centro = 0; centro < dtCentri.Rows.Count; centro++)
                {
                    string nomecentro = dtCentri.Rows[centro]["nomecentro"].ToString();
                    string pdv = dtCentri.Rows[centro]["numcodice"].ToString();
                    MySqlConnection conn = null;
                    string query = "";
                    conn = new VellevikPcConnection.Connessione().connect_shop(dtCentri.Rows[centro]["iplocal"].ToString(), dtCentri.Rows[centro]["nomedb"].ToString());

                    DataTable dt_articoli = new DataTable();
                    // select * returns the columns of both tables, and codiceordine, codice,
                    // descrizione, qta, qtaarr, operatore, firma and note must be among them.
                    query = "select * from dettagli_fatture_jit as a join articolo as b on a.codice=b.codice where codiceordine in(select id from fatture_jit where numerodoc='"+escape_sql(idfattura)+"')";
                    MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                    dt_articoli.Locale = CultureInfo.InvariantCulture;
                    adp.Fill(dt_articoli);
                    adp.Dispose();

                    for (int i = 0; i <= dt_articoli.Rows.Count-1; i++)
                    {                        
                        DataRow riga = dt_dettaglio_fattura.NewRow();
                        riga["id"] = dt_articoli.Rows[i]["codiceordine"].ToString();
                        riga["pdv"] = nomecentro;
                        riga["idcentro"] = pdv;
                        riga["codice"] = dt_articoli.Rows[i]["codice"].ToString();
                        riga["descrizione"] = dt_articoli.Rows[i]["descrizione"].ToString();

                        // A failing caricaDettOrdine is ignored, and the line keeps an unloaded
                        // quantity of 0. Only the first returned row's qta is used.
                        DataTable dtt = new DataTable();
                        try
                        {
                            dtt = new ordini(ip_server, false, elenco_negozi).caricaDettOrdine(pdv, dal, al, dt_articoli.Rows[i]["codice"].ToString());
                        }
                        catch
                        { }
                        int qta_scarico = 0;
                        if (dtt.Rows.Count > 0)
                            qta_scarico = Convert.ToInt32(dtt.Rows[0]["qta"].ToString());

                        riga["qtascarico"] = qta_scarico.ToString();
                        riga["qtafattura"] = dt_articoli.Rows[i]["qta"].ToString();
                        // Here qtapuntocassa shows the invoice line's qtaarr, whereas
                        // getScaricoJit derives it as invoiced minus unloaded.
                        riga["qtapuntocassa"] = dt_articoli.Rows[i]["qtaarr"].ToString();
                        riga["differenza"] = Convert.ToInt32(dt_articoli.Rows[i]["qta"].ToString()) - (Convert.ToInt32(dt_articoli.Rows[i]["qtaarr"].ToString()) + qta_scarico);

                        riga["operatore"] = dt_articoli.Rows[i]["operatore"].ToString();
                        riga["firma"] = dt_articoli.Rows[i]["firma"].ToString();
                        if (dt_articoli.Rows[i]["firma"].ToString() == "")
                        {
                            riga["firma"] = "NO";
                        }
                        riga["note"] = dt_articoli.Rows[i]["note"].ToString();
                        // The REVISIONE filter compares qta with qtaarr only, without the unloaded
                        // quantity that differenza includes.
                        int diff = Convert.ToInt32(dt_articoli.Rows[i]["qta"].ToString()) - Convert.ToInt32(dt_articoli.Rows[i]["qtaarr"].ToString());
                        if (stato.Equals("REVISIONE"))
                        {
                            if (diff != 0)
                                dt_dettaglio_fattura.Rows.Add(riga);
                        }
                        else
                        {
                            dt_dettaglio_fattura.Rows.Add(riga);
                        }

                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return dt_dettaglio_fattura;
        }

        /// <summary>
        /// Sets firma and note of one invoice line (codiceordine=id, codice) in the database of
        /// centre idCentro, which is resolved through dammi_dati_centro. stato "true" or "false" in
        /// any letter case becomes SI or NO; other values are written as given. Returns the
        /// affected row count, which stays 0 when nothing matched or the update failed, because
        /// exceptions are only logged.
        /// </summary>
        public int updateStatoScarico(string idCentro,string id,string stato,string codice,string note)
        {
            MySqlConnection conn = null;
            string query = "";

            bool inseriscioncentraleanchegliView = false; //TRUE inserisco nel master la stringa di validazione dell'articolo jit
            int result = 0;
            
          try
            {
                DataTable dt_neg = new DataTable();
                dt_neg = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(idCentro);

                string iplocal = dt_neg.Rows[0]["iplocal"].ToString();
                string nomedb = dt_neg.Rows[0]["nomedb"].ToString();
           

                conn = new VellevikPcConnection.Connessione().connect_shop(iplocal, nomedb);

                if (stato.ToLower() == "true")
                    stato = "SI";
                else if (stato.ToLower() == "false")
                    stato = "NO";

                query = "update dettagli_fatture_jit set firma='" + escape_sql(stato) + "',note='" + escape_sql(note) + "' where codiceordine='" + escape_sql(id) + "' and codice='" + escape_sql(codice) + "'";

                MySqlCommand cmd = new MySqlCommand(query, conn);

                result= cmd.ExecuteNonQuery();             
                if (result != 0)
                    inseriscioncentraleanchegliView = true;
                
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

            // The firma change is passed to scriviSqlInLocale for the same centre only after the
            // local update touched a row. This second statement leaves note out.
            if (inseriscioncentraleanchegliView)
            {
                query = "update dettagli_fatture_jit set firma='" + escape_sql(stato) + "' where codiceordine='" + escape_sql(id) + "' and codice='" + escape_sql(codice) + "'";
                new AlraLix.DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query, idCentro);
            }

            return result;
        }

        /// <summary>
        /// Restituisce il consumo di un articolo jit in un centro dal giorno successivo a "dal" fino ad oggi
        /// </summary>
        /// <param name="codcentro"></param>
        /// <param name="codArt"></param>
        /// <param name="dal"></param>
        /// <returns></returns>
        public int getConsumo(string codcentro, string codArt, string dal)
        {
            int result = 0;

            MySqlConnection conn = null;
            string query = "";

            try
            {
                DataTable dt_neg = new DataTable();
                dt_neg = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(codcentro);
                string iplocal = dt_neg.Rows[0]["iplocal"].ToString();
                string nomedb = dt_neg.Rows[0]["nomedb"].ToString();

                conn = new VellevikPcConnection.Connessione().connect_shop(iplocal, nomedb);

                // The window starts the day after dal, parsed in the current culture, and ends
                // today, both inclusive as yyyyMMdd. A dal on the 5th gives the 6th through today.
                DateTime dtnow = DateTime.Now;
                string al = dtnow.ToString("yyyyMMdd");
                DateTime data = DateTime.Parse(dal);
                data = data.AddDays(1);
                dal = data.ToString("yyyyMMdd");

                // Same shape as the four-argument getArticoliJit query, matching not-cancelled CO
                // and SC documents by (codiceordine, idcentro); only quantita is read.
                query = "select sum(qta) as quantita,descrizione,costoultimo,(costoultimo * (sum(qta))) as val from (select articolo.Codice as cod,qta,codiceordine,descrizione,costoultimo,idcentro from dettagli_carscar join articolo on articolo.codice = dettagli_carscar.codice where articolo.codice ='" + escape_sql(codArt) + "') as pippo where (codiceordine,idcentro) in (select id,idcentro from carscar where (documento='CO' or documento='SC') and annullato='NO' and datadoc>=" + dal + " and datadoc<=" + al + ") group by cod";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                MySqlDataReader rdr = cmd.ExecuteReader();
                // When no line matches, the query yields no row, reading quantita fails and the
                // empty catch leaves 0. Any earlier failure, such as a centre that
                // dammi_dati_centro does not return, also yields 0.
                rdr.Read();
                try
                {
                    result = Convert.ToInt32(rdr["quantita"]);
                }
                catch (Exception)
                { }
                rdr.Close();
                conn.Close();
            }
            catch (Exception)
            {
            }

            return result;
        }



        /// <summary>
        /// Reads the master's group memberships with each article's description. The inner join
        /// drops codes whose article is missing or not jit='SI'. Errors are swallowed and an empty
        /// table is returned.
        /// </summary>
        public DataTable dammi_gruppi_jit()
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);

                string query = "select gruppi.*,articoli_jit.descrizione from (select * from jit_gruppi) as gruppi "+
                " join (select * from articolo where jit='SI') as articoli_jit on gruppi.codice=articoli_jit.codice";
                MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);

                adp.Fill(dt);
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
        /// Adds one jit_gruppi row per code under nome_gruppo in a single multi-statement batch.
        /// Null codes become empty strings and duplicates are kept as given. The batch runs on the
        /// master, and the same text then goes to scriviSqlInLocale. Returns true or rethrows; a
        /// failure in the replication step comes after the master has already changed.
        /// </summary>
        public bool crea_gruppo_jit(string nome_gruppo,List<string> lista_codici_articolo)
        {
            bool b = false;

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "";
                for (int i = 0; i < lista_codici_articolo.Count; i++)
                {
                    query += "insert into jit_gruppi set gruppo='" + escape_sql(nome_gruppo) + "',";
                    string codice = lista_codici_articolo[i] ?? "";
                    query+="codice='" + escape_sql(codice) + "';";
                }

                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);

                b = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }

            return b;
        }

        /// <summary>
        /// Deletes every jit_gruppi row of nome_gruppo on the master and replays the same statement
        /// through scriviSqlInLocale. It returns true or throws.
        /// </summary>
        public bool elimina_gruppo_jit(string nome_gruppo)
        {
            bool b = false;

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "delete from jit_gruppi where gruppo='"+escape_sql(nome_gruppo)+"';";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                b = true;
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }

            return b;
        }

        /// <summary>
        /// Replaces a group's membership wholesale. The batch deletes every row of the group and
        /// then inserts one row per code, so codes left out of the list leave the group, and an
        /// empty list leaves it with no rows. The master runs it first, then the identical text
        /// goes to scriviSqlInLocale.
        /// </summary>
        public bool modifica_gruppo_jit(string nome_gruppo, List<string> lista_codici_articolo)
        {
            bool b = false;

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "delete from jit_gruppi where gruppo='" + escape_sql(nome_gruppo) + "';";
                for (int i = 0; i < lista_codici_articolo.Count; i++)
                {
                    query += "insert into jit_gruppi set gruppo='" + escape_sql(nome_gruppo) + "',";
                    string codice = lista_codici_articolo[i] ?? "";
                    query += "codice='" + escape_sql(codice) + "';";
                }
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                b = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }

            return b;
        }

        /// <summary>
        /// Returns template headers joined with their detail rows, one row per column definition.
        /// With tutti true no filter applies; otherwise it uses bloccato=1 when bloccati is true
        /// and bloccato=0 when it is false or null. Errors are swallowed and an empty table is
        /// returned.
        /// </summary>
        public DataTable dammi_template_jit(bool? bloccati, bool tutti)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                string query = "select * from tabella_template_jit as template join tabella_template_jit_dettagli as dettagli on template.id=dettagli.id_template ";

                if (!tutti)
                {
                    if (bloccati == true)
                        query += " where bloccato=1;";
                    else
                        query += " where bloccato=0;";
                }

                MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                adp.Fill(dt);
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
        /// Creates a template header and its column definitions on the master, then replays both
        /// through scriviSqlInLocale. tipo_file 1 stores config as foglio only when it is
        /// non-empty, and tipo_file 2 always stores it as separatore. Any other type stores
        /// neither. New templates start with bloccato=0.
        /// </summary>
        public bool crea_template_jit(string nome_template, Dictionary<int, string> parametri_template, int tipo_file, string config)
        {
            bool b = false;
            bool ins_principal = false;

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "";
                string template_max_locale = "insert into tabella_template_jit set nome_template='" + escape_sql(nome_template) + "',tipo_file='" + tipo_file.ToString() + "'";
                if (tipo_file == 1)
                {
                    if (!config.Equals(""))
                    {
                        template_max_locale += ",foglio='" + escape_sql(config) + "'";
                    }
                }
                else if (tipo_file == 2)
                {
                    template_max_locale += ",separatore='" + escape_sql(config) + "'";
                }

                template_max_locale += ",bloccato=0";
                
                // The appended select last_insert_id() makes ExecuteScalar return the id the
                // master assigned to the header.
                template_max_locale += ";select last_insert_id();";
                
                cmd.CommandText = template_max_locale;
                string lastInsertedId = cmd.ExecuteScalar().ToString();
                if(int.Parse(lastInsertedId)> 0)
                {
                    ins_principal = true;
                    // The replicated header repeats the insert with that explicit id, so copies
                    // carry the same id the detail rows reference. A new id of 12 yields "insert
                    // into tabella_template_jit set id=12,…" followed by detail rows with
                    // id_template='12'.
                    template_max_locale = "insert into tabella_template_jit set id=" + lastInsertedId + ",nome_template='" + escape_sql(nome_template) + "',tipo_file='" + tipo_file.ToString() + "'";
                    if (tipo_file == 1)
                    {
                        if (!config.Equals(""))
                        {
                            template_max_locale += ",foglio='" + escape_sql(config) + "'";
                        }
                    }
                    else if (tipo_file == 2)
                    {
                        template_max_locale += ",separatore='" + escape_sql(config) + "'";
                    }
                    template_max_locale += ",bloccato=0;";  

                }

                // Each entry becomes one detail row, with the key as the column position and the
                // value as the column name.
                foreach (var item in parametri_template)
                {
                    query += "insert into tabella_template_jit_dettagli set colonna='" + item.Key.ToString() + "',";
                    query+="nome_colonna='" + escape_sql(item.Value) + "',";
                    query+="id_template='"+lastInsertedId+"';";
                }

                cmd.CommandText = query;
                cmd.ExecuteNonQuery();

                // Replication happens only when the master returned a positive id, and it sends
                // header and details as one text.
                if (ins_principal)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(template_max_locale + query);
                    b = true;                    
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }
            return b;
        }

        /// <summary>
        /// Deletes the header row with the given id on the master and replays the same statement;
        /// the SQL names only tabella_template_jit.
        /// </summary>
        public bool elimina_template_jit(string id_template)
        {
            bool b = false;

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "delete from tabella_template_jit where id='" + escape_sql(id_template) + "';";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                b = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }
            return b;
        }

        /// <summary>
        /// Replaces every column definition of template id_template with the given entries. The
        /// header row, including its bloccato flag, is not touched.
        /// </summary>
        public bool modifica_template_jit(string id_template, Dictionary<int, string> parametri_template)
        {
            bool b = false;

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "delete from tabella_template_jit_dettagli where id_template='" + escape_sql(id_template) + "';";
                foreach (var item in parametri_template)
                {
                    query += "insert into tabella_template_jit_dettagli set colonna='" + item.Key.ToString() + "',";
                    query += "nome_colonna='" + escape_sql(item.Value) + "',";
                    query += "id_template='" + escape_sql(id_template) + "';";
                }

                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                b = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }
            return b;
        }

        /// <summary>
        /// Lists master vendite_elaborazione_dettagli lines of jit articles (CO, target=0) between
        /// datada and dataa. Each line is joined with its not-cancelled carscar document to add
        /// idcentro_altropdv. A left join with jit_stato on (id, idcentro, id_riga) makes
        /// id_controllato non-null for lines already checked. Results are ordered by datadoc then
        /// magazzino, and errors give an empty table.
        /// </summary>
        public DataTable dammi_jit(DateTime datada, DateTime dataa, List<int> id_centri,string gruppo,string num_fattura)
        {
            DataTable dt_jit_tabelle = new DataTable();
            MySqlConnection conn = null;

            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                string query = "select vendite_elaborazione.*,stato_jit.id as id_controllato,stato_jit.idcentro as idcentro_controllato,stato_jit.id_riga as id_riga_controllato, " +
                    " stato_jit.num_fattura,stato_jit.data_fattura,stato_jit.data_chiusura,stato_jit.operatore as operatore_chiusura " +
                    " from ( select vendite_elaborazione.*,carscar.idcentro_altropdv from "+
                    " ( select vendite_elaborazione.* from "+
                    " (select * from vendite_elaborazione_dettagli where documento='CO' and target=0 "+
                    " and datadoc>='" + datada.ToString("yyyyMMdd") + "' " +
                    " and datadoc<='" + dataa.ToString("yyyyMMdd") + "' ";
                query+=" ) as vendite_elaborazione "+
                " join articolo as articolo on vendite_elaborazione.codice=articolo.codice "+
                " where articolo.jit='SI') as vendite_elaborazione "+
                " join (select id,idcentro,idcentro_altropdv from carscar where documento='CO' and annullato='NO' "+
                " and datadoc>='" + datada.ToString("yyyyMMdd") + "' " +
                " and datadoc<='" + dataa.ToString("yyyyMMdd") + "' ";
                MySqlDataAdapter adapter;
                // A non-empty centre list keeps documents whose idcentro or idcentro_altropdv is
                // in it. For ids 3 and 7 the text becomes " and ( ( idcentro='3' or idcentro='7')
                // or ( idcentro_altropdv='3' or idcentro_altropdv='7') )". An empty list applies
                // no centre filter.
                if (id_centri.Count > 0)
                {
                    query += " and ( (";
                    int i=0;
                    foreach (int item in id_centri)
                    {
                        i++;
                        if(i>1)
                            query += " or idcentro='" + item.ToString() + "'";
                        else
                            query += " idcentro='" + item.ToString() + "'";
                    }
                    query += ") or (";
                    i = 0;
                    foreach (int item in id_centri)
                    {
                        i++;
                        if (i > 1)
                            query += " or idcentro_altropdv='" + item.ToString() + "'";
                        else
                            query += " idcentro_altropdv='" + item.ToString() + "'";
                    }

                    query += ") )";
                } 

                        // The document join uses both id and idcentro, so documents of different
                        // centres that share an id stay separate.
                        query+=" ) as carscar on (vendite_elaborazione.id=carscar.id and vendite_elaborazione.idcentro=carscar.idcentro) ) "+
                        " as vendite_elaborazione "+
                " left join (select * from jit_stato ";

                // The invoice number filters jit_stato inside the left join. Lines checked under
                // another invoice therefore still appear, with null status columns.
                if (!num_fattura.Equals(""))
                {
                    query += " where num_fattura='" + escape_sql(num_fattura) + "'";
                }

                query+=") as stato_jit "+
                " on (vendite_elaborazione.id=stato_jit.id and vendite_elaborazione.idcentro=stato_jit.idcentro and vendite_elaborazione.id_riga=stato_jit.id_riga)";

                // A group name adds an inner join, which drops lines whose code is not in that
                // group.
                if (!gruppo.Equals(""))
                {
                    query += " join (select codice from jit_gruppi where gruppo='" + escape_sql(gruppo) + "') as gruppo_jit on vendite_elaborazione.codice=gruppo_jit.codice ";
                }

                query+=" order by datadoc asc,magazzino asc;";

                adapter = new MySqlDataAdapter(query, conn);
                adapter.Fill(dt_jit_tabelle);

                conn.Close();
            }
            catch (Exception)
            {

            }
            finally
            {
                conn.Close();
            }

            return dt_jit_tabelle;
        }

        /// <summary>
        /// Applies one reconciliation session as a single batch on the master and replays it
        /// through scriviSqlInLocale. Checked lines are inserted into jit_stato keyed by id,
        /// idcentro and id_riga, and lines to remove are deleted. Suspended file rows go into
        /// jit_sospesi, and withdrawn ones are deleted. Inserts come before deletes in the batch,
        /// so a line present in both the checked and the removal tables ends up deleted. All four
        /// tables must be non-null and carry the columns read. Returns true or rethrows.
        /// </summary>
        public bool aggiorna_stato_jit(DataTable dt_jit_controllati, DataTable dt_jit_da_rimuovere, DataTable dt_jit_sospesi, DataTable dt_jit_sospesi_da_rimuovere, 
            string id_operatore, string operatore,string num_fattura,DateTime? data_fattura,DateTime data_chiusura_jit)
        {
            bool b = false;
            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "";


                foreach (DataRow r in dt_jit_controllati.Rows) //INSERT 
	            {
                    // A DBNull cell is not null, but its ToString gives empty text, so missing
                    // values still come out as empty strings.
                    string id = r["id"] == null ? "" : r["id"].ToString();
                    string idcentro = r["idcentro"] == null ? "" : r["idcentro"].ToString();
                    string id_riga = r["id_riga"] == null ? "" : r["id_riga"].ToString();
                    query+="insert into jit_stato set id='"+escape_sql(id)+"',idcentro='"+escape_sql(idcentro)+"',id_riga='"+escape_sql(id_riga)+"',id_operatore='"+escape_sql(id_operatore)+"',operatore='"+escape_sql(operatore)+"',";
                    // data_chiusura is spliced unquoted as a yyyyMMddHHmmss number, the same form
                    // dammi_jit_sospesi compares. One session's suspended rows can therefore be
                    // fetched back by its closing time.
                    query += "data_chiusura=" + data_chiusura_jit.ToString("yyyyMMddHHmmss");
                    // Invoice number and date are added to the insert only when supplied.
                    if (!num_fattura.Equals(""))
                    {
                        query += ",num_fattura='" + escape_sql(num_fattura) + "'";
                    }
                    if (data_fattura != null)
                    {
                        DateTime dt = data_fattura.Value;
                        query += ",data_fattura=" + dt.ToString("yyyyMMdd");
                    }

                    query+=";";
	            }


                foreach (DataRow r in dt_jit_da_rimuovere.Rows) //DELETE 
                {
                    string id = r["id"] == null ? "" : r["id"].ToString();
                    string idcentro = r["idcentro"] == null ? "" : r["idcentro"].ToString();
                    string id_riga = r["id_riga"] == null ? "" : r["id_riga"].ToString();
                    query += "delete from jit_stato where id='" + escape_sql(id) + "' and idcentro='" + escape_sql(idcentro) + "' and id_riga='" + escape_sql(id_riga) + "';";
                }

                // Suspended rows describe file records. Code and amount are left out of the insert
                // when empty.
                foreach (DataRow r in dt_jit_sospesi.Rows)
                {
                    string data_file = r["data_file"] == null ? "" : r["data_file"].ToString();
                    string codice_file = r["codice_file"] == null ? "" : r["codice_file"].ToString();
                    string importo_file = r["importo_file"] == null ? "" : r["importo_file"].ToString();
                    string numtel_file = r["numtel_file"] == null ? "" : r["numtel_file"].ToString();
                    string magazzino_file = r["magazzino_file"] == null ? "" : r["magazzino_file"].ToString();
                    string operatore_file = r["operatore_file"] == null ? "" : r["operatore_file"].ToString();
                    query+="insert into jit_sospesi set id_operatore='" + escape_sql(id_operatore) + "',magazzino='" + escape_sql(magazzino_file) + "', operatore='" + escape_sql(operatore_file) + "',data_file='" + escape_sql(data_file) + "'";
                    query+=",numtel_file='" + escape_sql(numtel_file) + "',data_chiusura=" + data_chiusura_jit.ToString("yyyyMMddHHmmss");
                    if (!codice_file.Equals(""))
                    {
                        query += ",codice_file='" + escape_sql(codice_file) + "'";
                    }
                    if (!importo_file.Equals(""))
                    {
                        query += ",importo_file='" + escape_sql(importo_file) + "'";
                    }
                    if (!num_fattura.Equals(""))
                    {
                        query += ",num_fattura='" + escape_sql(num_fattura) + "'";
                    }
                    if (data_fattura != null)
                    {
                        DateTime dt = data_fattura.Value;
                        query += ",data_fattura=" + dt.ToString("yyyyMMdd");
                    }

                    query += ";";
                }

                foreach (DataRow r in dt_jit_sospesi_da_rimuovere.Rows) //DELETE 
                {
                    string id = r["id"] == null ? "" : r["id"].ToString();
                    // data_chiusura_sospeso is compared as a quoted string, whereas the insert
                    // above writes the closing time as an unquoted number.
                    string data_chiusura_sospeso = r["data_chiusura_sospeso"] == null ? "" : r["data_chiusura_sospeso"].ToString();
                    string data_file = r["data_file"] == null ? "" : r["data_file"].ToString();
                    string numtel_file = r["numtel_file"] == null ? "" : r["numtel_file"].ToString();
                    string codice_file = r["codice_file"] == null ? "" : r["codice_file"].ToString();
                    string importo_file = r["importo_file"] == null ? "" : r["importo_file"].ToString();                    
                    string num_fattura_sospeso = r["num_fattura"] == null ? "" : r["num_fattura"].ToString();
                    query += "delete from jit_sospesi ";
                    // A suspended row with an id is deleted by id. Otherwise it is found by
                    // closing time, file date and phone, narrowed by code, amount and invoice
                    // number when these are present.
                    if (!id.Equals(""))
                    {
                        query += " where id = '" + escape_sql(id) + "'";
                    }
                    else
                    {
                        query += " where data_chiusura = '" + escape_sql(data_chiusura_sospeso) + "' and data_file='"+escape_sql(data_file)+"' and numtel_file='"+escape_sql(numtel_file)+"' ";
                        if (!codice_file.Equals(""))
                        {
                            query += " and codice_file='" + escape_sql(codice_file) + "' ";
                        }
                        if (!importo_file.Equals(""))
                        {
                            query += " and importo_file='" + escape_sql(importo_file) + "' ";
                        }
                        if (!num_fattura_sospeso.Equals(""))
                        {
                            query += " and num_fattura='" + escape_sql(num_fattura_sospeso) + "' ";
                        }
                    }

                    query += ";";
                }

                cmd.CommandText = query;
                // The whole batch is sent as one command text before the replication call.
                cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                b = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }
            return b;
        }

        /// <summary>
        /// Returns the suspended rows closed at exactly this second, i.e. the data_chiusura_jit of
        /// one aggiorna_stato_jit call. Errors give an empty table.
        /// </summary>
        public DataTable dammi_jit_sospesi(DateTime data_chiusura)
        {
            DataTable dt = new DataTable();

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                string query = "select * from jit_sospesi where data_chiusura=" + data_chiusura.ToString("yyyyMMddHHmmss");

                MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                adp.Fill(dt);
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
        /// Records one verification result for centre idCentro and day data_import in
        /// jit_log_file_import. Its header row replaces any earlier one for the same centre and
        /// day. Each unmatched record adds a detail row: 'S' for dt_suite sales missing from the
        /// file, 'F' for dt_file rows missing from the sales. These are the two tables
        /// importazione_excel_w3_pdv leaves behind. Everything runs in one transaction on database
        /// nomedb, with commit at the end and rollback plus rethrow on any failure.
        /// </summary>
        public void insert_log_verifica_file(bool installazione_locale, string nomedb, string idCentro, string data_import, decimal differenza, string stato,DataTable dt_suite,DataTable dt_file)
        {
            string query = "";
            List<string> lista_da_eseguire = new List<string>();
            MySqlConnection conn = new VellevikPcConnection.Connessione().connect_shop(ip_server, nomedb);
            
            // Every command below uses cmd and therefore this transaction.
            MySqlTransaction trans = conn.BeginTransaction();
            MySqlCommand cmd = conn.CreateCommand();
            cmd.Transaction = trans;
            try
            {
                List<Statement> param_sql0 = new List<Statement>();
                    param_sql0.Add(new Statement(idCentro ==null?"":idCentro, "idcentro" , typeof(int)));
                    param_sql0.Add(new Statement(data_import ==null?"":data_import, "data_import" , typeof(DateTime)));
                    param_sql0.Add(new Statement(differenza.ToString() == null ? "" : differenza.ToString(), "differenza", typeof(decimal)));
                    param_sql0.Add(new Statement(stato == null ? "" : stato, "stato", typeof(string)));
                query = new Statement().crea_insert("jit_log_file_import", param_sql0);
                // The delete precedes the insert in the same text, so the header for a centre and
                // day is replaced. data_import is reformatted to yyyyMMdd and compared as a quoted
                // string, and the statement addresses the header table only.
                string del = "delete from jit_log_file_import where idcentro='" + escape_sql(idCentro) + "' and data_import='" + Convert.ToDateTime(data_import).ToString("yyyyMMdd")+"';";
                query = del + query;
                // Every table name is prefixed with npuntocassa. Without installazione_locale the
                // statements are collected and handed to insert_sql at the end; with it they run
                // immediately.
                if (!installazione_locale)
                {
                    lista_da_eseguire.Add(query.Replace("jit_log_file_import", "npuntocassa.jit_log_file_import"));
                }
                else
                {
                    query = query.Replace("jit_log_file_import", "npuntocassa.jit_log_file_import");//anche qui il db è lo stesso di lavoro (magazzino) di npuntocassa

                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                }
                    // Detail rows are written only when at least one side has unmatched records.
                    // An empty DataTable without columns from importazione_excel_w3_pdv has zero
                    // rows and skips its loop.
                    if ((dt_file.Rows.Count > 0) || (dt_suite.Rows.Count > 0))
                    {
                    
                foreach (DataRow r in dt_suite.Rows)//righe jit inserite su zalrovia ma NON su PC
                {
                            string query1 = "";
                            List<Statement> par_sql = new List<Statement>();
                            string tel = r["ntelefono"] == null ? "" : r["ntelefono"].ToString();
                            string taglrico = r["prezzo"] == null ? "" : r["prezzo"].ToString();
                            string codart = r["codice"] == null ? "" : r["codice"].ToString();

                            string desc_art = r["descrizione"] == null ? "" : r["descrizione"].ToString();
                            
                            string id_carscar = r["id"] == null ? "" : r["id"].ToString();
                            string id_centro = r["idcentro"] == null ? "" : r["idcentro"].ToString();
                            string id_riga = r["id_riga"] == null ? "" : r["id_riga"].ToString(); //n. riga

                            // magazzino_scarico is filled only for sales that came from other
                            // centres; local sales log an empty warehouse.
                            string mag = r["magazzino_scarico"] == null ? "" : r["magazzino_scarico"].ToString();
                            
                            
                            par_sql.Add(new Statement(idCentro == null ? "" : idCentro, "idcentro_log", typeof(int)));
                            par_sql.Add(new Statement(data_import == null ? "" : data_import, "data_log", typeof(DateTime)));
                            par_sql.Add(new Statement("S", "tipo_log", typeof(string))); //<- Zalrovia

                            par_sql.Add(new Statement(tel == null ? "" : tel, "num_tel", typeof(string)));
                            par_sql.Add(new Statement(taglrico == null ? "" : taglrico, "taglio_ric", typeof(string)));
                            par_sql.Add(new Statement(codart == null ? "" : codart, "codice", typeof(string)));


                            par_sql.Add(new Statement(desc_art == null ? "" : desc_art, "descrizione", typeof(string)));
                            
                            par_sql.Add(new Statement(id_carscar == null ? "" : id_carscar, "id", typeof(string)));
                            par_sql.Add(new Statement(id_centro == null ? "" : id_centro, "idcentro", typeof(string)));
                            
                            par_sql.Add(new Statement(id_riga == null ? "" : id_riga, "idriga", typeof(string)));
                            par_sql.Add(new Statement(mag == null ? "" : mag, "magazzino_scarico", typeof(string)));
                            
                            query1 = new Statement().crea_insert("jit_log_file_import_dettagli", par_sql);
                            
                            if (!installazione_locale)
                            {
                                lista_da_eseguire.Add(query1.Replace("jit_log_file_import_dettagli", "npuntocassa.jit_log_file_import_dettagli"));
                            }
                            else
                            {
                                query1 = query1.Replace("jit_log_file_import_dettagli", "npuntocassa.jit_log_file_import_dettagli");//anche qui il db è lo stesso di lavoro (magazzino) di npuntocassa
                                cmd.CommandText = query1;
                                cmd.ExecuteNonQuery();
                            }
                        }

                foreach (DataRow r in dt_file.Rows)//righe presenti nel file ma NON sulle righe jit di zalrovia
                {
                            string query2 = "";
                            List<Statement> par_sql2 = new List<Statement>();
                            // File rows have no article, so code and description are logged empty.
                            // "taglio ricarica" finds the "Taglio ricarica" column because
                            // DataTable column lookup ignores case when the name is unambiguous.
                            string tel = r["MSISDN"].ToString();
                            string taglrico = r["taglio ricarica"].ToString();
                            string codart = "";
                            string desc_art = "";
                            par_sql2.Add(new Statement(idCentro == null ? "" : idCentro, "idcentro_log", typeof(int)));
                            par_sql2.Add(new Statement(data_import == null ? "" : data_import, "data_log", typeof(DateTime)));
                            par_sql2.Add(new Statement("F", "tipo_log", typeof(string))); //<- file

                            par_sql2.Add(new Statement(tel == null ? "" : tel, "num_tel", typeof(string)));
                            par_sql2.Add(new Statement(taglrico == null ? "" : taglrico, "taglio_ric", typeof(string)));
                            par_sql2.Add(new Statement(codart == null ? "" : codart, "codice", typeof(string)));
                            par_sql2.Add(new Statement(desc_art == null ? "" : desc_art, "descrizione", typeof(string)));

                            query2 = new Statement().crea_insert("jit_log_file_import_dettagli", par_sql2);

                            if (!installazione_locale)
                            {
                                lista_da_eseguire.Add(query2.Replace("jit_log_file_import_dettagli", "npuntocassa.jit_log_file_import_dettagli"));
                            }
                            else
                            {
                                query2 = query2.Replace("jit_log_file_import_dettagli", "npuntocassa.jit_log_file_import_dettagli");//anche qui il db è lo stesso di lavoro (magazzino) di npuntocassa
                                cmd.CommandText = query2;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    if (!installazione_locale)//<-se mi trovo in locale non devo eseguire del codice che girerebbe anche sui pdv
                    {
                        // insert_sql is given the collected statements together with cmd, which is
                        // bound to this transaction.
                        zalrovia_pdv.db_utility_pdv eseg_sql = new db_utility_pdv();
                        eseg_sql.insert_sql(lista_da_eseguire, cmd);
                    }
                    trans.Commit();
                    conn.Close();
            }
            catch (Exception e)
            {
                trans.Rollback();
                conn.Close();
                throw e;
            }
        }

        /// <summary>
        /// Reads master log headers, filtered by optional inclusive date bounds compared as quoted
        /// text and by an optional centre list in parentheses. With da empty, a "X" and centres
        /// [2,5], the clause is "where data_import&lt;='X' and (idcentro='2' or idcentro='5')".
        /// When da, a and the list are all empty, nothing follows where, the server rejects the
        /// statement, and the empty catch returns an empty table.
        /// </summary>
        public DataTable dammi_logjit_verifica_file(string da, string a, List<int> id_centri)
        {
            DataTable dt = new DataTable();

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                string query = "select * from jit_log_file_import where ";
                bool c = false;
                if(!da.Equals(""))
                {
                    query+="data_import>='"+escape_sql(da)+"'";
                    c=true;
                }
                if(!a.Equals(""))
                {
                    if(c)
                        query+=" and";
                    query+=" data_import<='"+escape_sql(a)+"'";
                    c=true;
                }
                for (int i = 0; i < id_centri.Count; i++)
                {
                    if (i == 0)
                    {
                        if (c)
                            query += " and";

                        query += " (idcentro='" + id_centri[i].ToString() + "'";
                    }
                    else
                        query += " or idcentro='" + id_centri[i].ToString() + "'";

                    // The closing parenthesis is added after the last id, whether the list has one
                    // entry or many.
                    if (i + 1 == id_centri.Count)
                        query += ")";
                }

                query += " order by data_import,idcentro asc;";

                MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                adp.Fill(dt);
                conn.Close();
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
        /// Returns the detail rows logged for one centre and import date. dataimport is compared as
        /// text, so it must match the stored form of data_log. Errors give an empty table.
        /// </summary>
        public DataTable dammi_logjit_verifica_file_dettagli(string idcentro, string dataimport)
        {
            DataTable dt = new DataTable();

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                string query = "select * from jit_log_file_import_dettagli where idcentro_log='"+escape_sql(idcentro)+"' and data_log='"+escape_sql(dataimport)+"'";

                MySqlDataAdapter adp = new MySqlDataAdapter(query, conn);
                adp.Fill(dt);

                conn.Close();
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
        /// Marks the verification of one centre and import date on the master with state, note and
        /// operator, stamping verifica_data with the server's now(). Nothing is replicated, and
        /// matching no row still returns true; errors are rethrown.
        /// </summary>
        public bool modifica_stato_verifica(string idcentro,string data_import,string stato,string note,string idoperatore,string operatore)
        {
            bool modify=false;

            MySqlConnection conn = null;
            try
            {
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmd = conn.CreateCommand();
                string query = "update jit_log_file_import set verifica_stato='"+escape_sql(stato)+"',verifica_note='"+escape_sql(note)+"',verifica_idoperatore='"+escape_sql(idoperatore)+"',verifica_operatore='"+escape_sql(operatore)+"',verifica_data=now() where idcentro='"+escape_sql(idcentro)+"' and data_import='"+escape_sql(data_import)+"'";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                modify=true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }

            return modify;
        }
    }
}
