/*
 * Manages price lists on a MySQL master database. It reads and updates the automatic-import
 * configuration rows, downloads compressed product and offer lists from a web service, and writes
 * lists, their detail rows and the matching articles. avvia_import_automatico_listini reads the
 * enabled configuration rows and, for each operator, passes the decompressed data on. Product
 * lists go to importazione_automatica_listinoprodotti, which calls inserisci_listino once per
 * list. Offer lists go to importazione_automatica_listinooperatori, which gives each list to
 * listini_promo. inserisci_listino updates the master tables first, then copies the changes into
 * every shop schema and sends or queues the statements for each open shop, while most other
 * methods are single-query readers and writers, several of which also queue their SQL through
 * DB_Utility.scriviSqlInLocale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;
using VodaPcConnection;
using AlraLix.ws_target;
using System.Globalization;

namespace AlraLix
{
    /// <summary>
    /// Holds the master server address and the two shop tables given at construction. Each method
    /// opens its own connection from these, so an instance keeps no connection open between calls.
    /// </summary>
    public class listini
    {
        /// <summary>
        /// Set by esiste_listino_byTitolo to the id of the last row read with a matching name. It
        /// keeps its previous value when no row matches.
        /// </summary>
        public string idList = "";
        private String ip_server = "";
        /// <summary>
        /// Active shops. Document import reads shop codes and credentials from these rows, and the
        /// table is passed on to the helper classes this code creates.
        /// </summary>
        private DataTable elenco_negozi = null;
        /// <summary>
        /// All shops. inserisci_listino walks this table to copy articles and statements into each
        /// shop schema, and the error emails take a company name from its active rows.
        /// </summary>
        private DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Filled by avvia_import_automatico_listini with the non-empty shop codes of active shops
        /// when document import is on for the matching operator. Nothing here clears it, so each
        /// further run appends the same codes again.
        /// </summary>
        public List<string> codicedealer_importoddt = new List<string>();
        /// <summary>
        /// Filled like codicedealer_importoddt, but with the non-empty credential values of active
        /// shops for the other operator that has document import.
        /// </summary>
        public List<string> credenzialisbs_importddt_angelia = new List<string>();

        /// <summary>
        /// Start date for document import in dd/MM/yyyy form. It is set while the configuration
        /// rows are processed, and today's date is used when the stored date is empty.
        /// </summary>
        public string last_import_doc = "";

        /// <summary>
        /// Keeps references to the caller's DataTables, so rows the caller adds or removes later
        /// are seen by this instance.
        /// </summary>
        public listini(String ip_ser, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_ser;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        //DATI COFIGURAZIONE PER IMPORTAZIONE AUTOMATICA LISTINI
        public DataTable operatori_config_importlistini_automatici(string nomedb)
        {
            DataTable ret = new DataTable();
            MySqlConnection conn = null;
            // An empty database name reads the configuration from the master database; any other
            // name reads the same table from that shop's database on the same server.
            if (nomedb.Equals(""))
                conn = new Connessione().connect_master(ip_server);
            else conn = new Connessione().connect_shop(ip_server, nomedb);

            string sql = "select * from tabella_config_importlistini";
            MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
            adapt.Fill(ret);

            conn.Close();

            return ret;
        }

        public bool aggiorna_config_import_automatico_prodotti(string id, bool import_automatico_prodotti, bool import_automatico_accessori_sbs, string last_id_operatore, string last_id_operatore2)
        {
            // Encodes the two checkbox flags into the single prodotti column and clears import_doc
            // when the new value disables the product set that document import depends on.
            Boolean ret = false;
            MySqlConnection conn = null;
            string sql = "";
            int curr = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                string prodotti = "";
                // Mapping of the two flags: products only gives 1, products plus accessories gives
                // 2, accessories only gives 3, and neither gives 0.
                if (import_automatico_prodotti && !import_automatico_accessori_sbs)
                {
                    prodotti = "1";
                }
                else if (import_automatico_prodotti && import_automatico_accessori_sbs)
                    prodotti = "2";
                else if (!import_automatico_prodotti && import_automatico_accessori_sbs)
                    prodotti = "3";
                else
                {
                    prodotti = "0";
                }

                // Document import is reset for configuration row "2" unless prodotti is "2", and
                // for row "5" only when prodotti is "0". Example: row 2 with products only gives
                // prodotti "1", so import_doc is set to 0 in the same update.
                bool azzera_import_ddt = false;
                if (id.Equals("2") && !prodotti.Equals("2"))
                    azzera_import_ddt = true;
                else if (id.Equals("5") && prodotti.Equals("0"))
                    azzera_import_ddt = true;


                sql = "update tabella_config_importlistini set prodotti=@prodotti";
                // The two last-id columns are written only when a value is given, so passing ""
                // keeps the stored progress marker. Example: last_id_operatore "120" and
                // last_id_operatore2 "" updates only the first column.
                if (!last_id_operatore.Equals(""))
                    sql = sql + ",last_id_operatore=@last_id_operatore";
                if (!last_id_operatore2.Equals(""))
                    sql = sql + ",last_id_operatore2=@last_id_operatore2";
                if (azzera_import_ddt)
                    sql += " ,import_doc=0";
                sql = sql + " where id=@id";

                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@prodotti", prodotti);
                comm.Parameters.AddWithValue("@last_id_operatore", last_id_operatore);
                comm.Parameters.AddWithValue("@last_id_operatore2", last_id_operatore2);
                comm.Parameters.AddWithValue("@id", id);
                curr = comm.ExecuteNonQuery();

                // Returns true only when a row with that id was changed. Exceptions are logged,
                // rethrown, and the connection is closed in finally.
                if (curr > 0)
                {
                    ret = true;
                }
                comm.Dispose();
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
            return ret;
        }

        public bool aggiorna_config_import_automatico_offerte(string id, bool import_automatico, string last_update_offerte, string id_salvadanaio_avere, string id_salvadanaio_dare, string id_salvadanaio_finanziamenti, string id_salvadanaio_compensigestore)
        {
            Boolean ret = false;
            MySqlConnection conn = null;
            string sql = "";
            int curr = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);

                string offerte = "";
                // The single import flag is stored as "1" or "0" in the offerte column, together
                // with the last update time and four account ids that are later used to remap
                // payment codes.
                if (import_automatico)
                {
                    offerte = "1";
                }
                else
                {
                    offerte = "0";
                }
                sql = "update tabella_config_importlistini set offerte=@offerte,last_update_offerte=@last_update_offerte,avere=@avere,dare=@dare,finanziamenti=@finanziamenti,compensigestore=@compensigestore where id=@id";

                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@offerte", offerte);
                comm.Parameters.AddWithValue("@last_update_offerte", last_update_offerte);
                comm.Parameters.AddWithValue("@avere", id_salvadanaio_avere);
                comm.Parameters.AddWithValue("@dare", id_salvadanaio_dare);
                comm.Parameters.AddWithValue("@finanziamenti", id_salvadanaio_finanziamenti);
                comm.Parameters.AddWithValue("@compensigestore", id_salvadanaio_compensigestore);
                comm.Parameters.AddWithValue("@id", id);
                curr = comm.ExecuteNonQuery();

                if (curr > 0)
                {
                    ret = true;
                }
                comm.Dispose();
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
            return ret;
        }

        public bool aggiorna_config_import_automatico_systemaitalia(string id, string import_automatico, string last_data_doc, string export_doc)
        {
            Boolean ret = false;
            MySqlConnection conn = null;
            string sql = "";
            int curr = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);

                // Configuration row "2" keeps prodotti at 2 and every other row gets 1, so
                // enabling this import also enables product import.
                string prodotti = "1";
                if (id.Equals("2"))
                    prodotti = "2";

                // The values are concatenated directly into the statement text. import_doc,
                // export_doc and last_data_doc are written as quoted strings, and prodotti and id
                // are unquoted.
                sql = "update tabella_config_importlistini set prodotti=" + prodotti + ",import_doc='" + import_automatico + "',export_doc='" + export_doc + "',last_data_doc='" + last_data_doc + "' where id=" + id;

                MySqlCommand comm = new MySqlCommand(sql, conn);
                curr = comm.ExecuteNonQuery();

                if (curr > 0)
                {
                    ret = true;
                }
                comm.Dispose();
                // After the master update succeeds, the same statement is queued through
                // DB_Utility so it is replayed on the shops.
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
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
            return ret;
        }

        /// <summary>
        /// Returns true when at least one price list has a type containing the pattern in the
        /// query.
        /// </summary>
        public bool cellular_line_presente()
        {
            bool ret = false;
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            string sql = "select * from listino where tipo like '%XLINE%'";
            MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
            DataTable test = new DataTable();
            adapt.Fill(test);

            conn.Close();

            if (test.Rows.Count > 0) ret = true;

            return ret;
        }

        public void avvia_import_automatico_listini()
        {
            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                DataTable dt_cofigurazione_import = new DataTable();
                // Loads only configuration rows where at least one feature is on: offers equal to
                // 1, any non-zero product mode, or document import equal to 1.
                string sql = "select * from tabella_config_importlistini where offerte=1 or prodotti>0 or import_doc=1";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.Fill(dt_cofigurazione_import);

                // One web-service client is created and shared by all configuration rows and by
                // the two import helpers.
                IO_ZALROVIA ws_listiniprodotti = new IO_ZALROVIA();

                foreach (DataRow row_conf in dt_cofigurazione_import.Rows)
                {
                    string idconfig = row_conf["id"]?.ToString() ?? "";
                    string operatore = row_conf["operatore"]?.ToString() ?? "";
                    string nomelistino = "";
                    string tipolistino = "";
                    string prodotti = row_conf["prodotti"]?.ToString() ?? "";
                    string dal = "";
                    // The flags come from the integer columns. An empty or NULL value gives "",
                    // which Convert.ToInt32 rejects, and the resulting exception ends the whole
                    // run through the outer catch.
                    bool aggiorna_prodotti = (Convert.ToInt32(row_conf["prodotti"]?.ToString() ?? "") > 0) ? true : false;
                    bool aggiorna_offerte = (Convert.ToInt32(row_conf["offerte"]?.ToString() ?? "") == 1) ? true : false;
                    bool aggiorna_import_doc = (Convert.ToInt32(row_conf["import_doc"]?.ToString() ?? "") == 1) ? true : false;
                    bool aggiorna_costo_ultimo = false;
                    // An empty progress marker becomes 0, so every list in the downloaded index is
                    // newer than it and all of them are imported.
                    int last_id = row_conf["last_id_operatore"].ToString().Equals("") ? 0 : Convert.ToInt32(row_conf["last_id_operatore"]);
                    int last_id2 = row_conf["last_id_operatore2"].ToString().Equals("") ? 0 : Convert.ToInt32(row_conf["last_id_operatore2"]);

                    //IMPORTAZIONE LISTINO PRODOTTI
                    if (aggiorna_prodotti)
                    {
                        Console.WriteLine("SCARICO LISTINO PRODOTTI " + operatore);
                        byte[] listini_zippati = null;
                        // The operator string chooses which download method is called. An operator
                        // without a case leaves listini_zippati null, and nothing is imported for
                        // products.
                        switch (operatore)
                        {
                            case "GALROTRO":
                                listini_zippati = ws_listiniprodotti.get_listini();
                                break;
                            case "TIM":
                                listini_zippati = ws_listiniprodotti.get_listini_tim();
                                break;
                            case "WIND3":
                                listini_zippati = ws_listiniprodotti.get_listini_wind3();
                                // For this operator only, updating the last cost follows the
                                // document-import flag. Every other operator keeps
                                // aggiorna_costo_ultimo false.
                                aggiorna_costo_ultimo = aggiorna_import_doc;
                                break;
                            case "FASTWEB":
                                listini_zippati = ws_listiniprodotti.get_listini_fastweb();
                                break;
                            case "SYSTEMAITALIA":
                                listini_zippati = ws_listiniprodotti.get_listini_systemaitalia();
                                break;
                        }
                        if (listini_zippati != null)
                        {
                            // The open master connection is passed in, but the helper replaces it
                            // with a fresh connection of its own.
                            importazione_automatica_listinoprodotti(idconfig, nomelistino, tipolistino, dal, conn, listini_zippati, operatore, last_id, ws_listiniprodotti, aggiorna_costo_ultimo);
                        }
                        //se sono un operatore che abilita anche i prodotti SBS, faccio anche l'importazione del listino
                        if (operatore.Equals("WIND3") && prodotti.Equals("2"))
                        {
                            // When the operator is the one matched just above and prodotti is "2",
                            // a second index is downloaded and imported with last_id2, so
                            // accessory lists keep a separate progress marker. For that operator
                            // with any other prodotti value, the following else turns document
                            // import off for this row.
                            listini_zippati = ws_listiniprodotti.get_listini_sbsangelia();
                            if (listini_zippati != null)
                            {
                                importazione_automatica_listinoprodotti(idconfig, nomelistino, tipolistino, dal, conn, listini_zippati, operatore
, last_id2, ws_listiniprodotti, aggiorna_costo_ultimo);
                            }
                        }
                        else if (operatore.Equals("WIND3")) aggiorna_import_doc = false;
                    }

                    //AGGIORNAMENTO OFFERTE (SE C'E' L'OPZIONE    )
                    if (aggiorna_offerte)
                    {
                        // The server synchronisation time is read before anything is downloaded
                        // and is later stored as last_update_offerte. An empty reply skips offer
                        // import for this row.
                        string syncro_time = ws_listiniprodotti.get_syncro_time();
                        if (!syncro_time.Equals(""))
                        {
                            string last_update = row_conf["last_update_offerte"]?.ToString() ?? "";
                            string avere = row_conf["avere"]?.ToString() ?? "";
                            string dare = row_conf["dare"]?.ToString() ?? "";
                            string finanziamenti = row_conf["finanziamenti"]?.ToString() ?? "";
                            string compensigestore = row_conf["compensigestore"]?.ToString() ?? "";
                            Console.WriteLine("SCARICO LISTINO OFFERTE " + operatore + " DAL " + last_update);

                            // The stored timestamp is converted to yyyyMMddHHmmss for the download
                            // call. An empty or unparsable value throws and ends the run through
                            // the outer catch.
                            last_update = Convert.ToDateTime(last_update).ToString("yyyyMMddHHmmss");
                            byte[] listini_zippati = null;
                            // Only four operators have an offer download here. For any other
                            // operator listini_zippati stays null and the import call is skipped.
                            switch (operatore)
                            {
                                case "GALROTRO":
                                    listini_zippati = ws_listiniprodotti.get_listinipromo_attivi_galrotro_sudata(last_update);
                                    break;
                                case "TIM":
                                    listini_zippati = ws_listiniprodotti.get_listinipromo_attivi_tim_sudata(last_update);
                                    break;
                                case "WIND3":
                                    listini_zippati = ws_listiniprodotti.get_listinipromo_attivi_wind3_sudata(last_update);
                                    break;
                                case "FASTWEB":
                                    listini_zippati = ws_listiniprodotti.get_listinipromo_attivi_fastweb_sudata(last_update);
                                    break;
                            }
                            if (listini_zippati != null)
                            {
                                importazione_automatica_listinooperatori(idconfig, conn, listini_zippati, operatore, ws_listiniprodotti, syncro_time, avere, dare, finanziamenti, compensigestore);
                            }
                        }
                    }
                    //IMPORT DOCUMENTI (IMPORTAZIONI DDT)
                    if (aggiorna_import_doc)
                    {
                        // The stored date is normalised to dd/MM/yyyy. When it is empty, today's
                        // date is used.
                        last_import_doc = row_conf["last_data_doc"]?.ToString() ?? "";
                        if (last_import_doc.Equals("")) last_import_doc = DateTime.Now.ToString("dd/MM/yyyy");
                        else last_import_doc = Convert.ToDateTime(last_import_doc).ToString("dd/MM/yyyy");

                        // The comparison ignores case. Only active shops with a non-empty code are
                        // added, so shops without a code take no part in document import.
                        if (operatore.Equals("SYSTEMAITALIA", StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (DataRow negozio in elenco_negozi.Rows)
                            {
                                if (!(negozio["codice_systemaitalia"]?.ToString() ?? "").Equals(""))
                                {
                                    codicedealer_importoddt.Add(negozio["codice_systemaitalia"]?.ToString() ?? "");
                                }
                            }
                        }
                        else if (operatore.Equals("WIND3", StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (DataRow negozio in elenco_negozi.Rows)
                            {
                                if (!(negozio["credenziali_sbs"]?.ToString() ?? "").Equals(""))
                                {
                                    credenzialisbs_importddt_angelia.Add(negozio["credenziali_sbs"]?.ToString() ?? "");
                                }
                            }
                        }
                    }
                }
                conn.Dispose();
            }
            catch (Exception ex)
            {
                // Errors whose message contains "doesn't exist" are dropped without notice. Any
                // other error sends an email whose subject carries a shop name.
                if (!ex.Message.Contains("doesn't exist"))
                {
                    if (elenco_negozi_tutti.Rows.Count > 0)
                    {
                        // The name is taken from the first active shop. When that is empty, the
                        // last active shop is tried, and when there are no active shops no email
                        // is sent.
                        DataRow[] elenco_negozi_attivi = elenco_negozi_tutti.Select("attivo='SI'");
                        if (elenco_negozi_attivi.Length > 0)
                        {
                            string nomenegozi = elenco_negozi_attivi[0]["ragionesociale"]?.ToString() ?? "";
                            if (nomenegozi.Equals(""))
                                if (elenco_negozi_attivi.Length > 0)
                                    nomenegozi = elenco_negozi_attivi[elenco_negozi_attivi.Length - 1]["ragionesociale"]?.ToString() ?? "";
                            new email().sendMail("sviluppo@vendor.example", "SVILUPPO TORDEVAN", "software@vendor.example",
                            "ERRORE IMPORT LISTINI " + nomenegozi, ex.Message, null, "");
                        }
                    }
                }
            }
        }
        /*FUNZIONI GESTIONE LISTINO PRODOTTI*/
        private void importazione_automatica_listinoprodotti(string id_importazione, string nomelistino, string tipolistino, string dal, MySqlConnection connessione, byte[] data, string operatore, int last_id, IO_ZALROVIA obj_ws, bool aggiorna_costo_ultimo)
        {
            bool accessori_sbs = false;
            // The connection argument is replaced at once, so the caller's connection is never
            // used here. This connection runs only the progress updates.
            connessione = new Connessione().connect_master(ip_server);
            MySqlCommand comm = connessione.CreateCommand();
            // The first table of the decompressed DataSet is the index of available lists. Each
            // index row gives an id, type, title, start date and operator.
            DataSet dwnld = CompressData.CompressData.DecompressData(data);
            if (dwnld.Tables.Count > 0)
            {
                try
                {
                    DataTable dt = dwnld.Tables[0];
                    // Keeps only index rows with an id above the stored marker. When none qualify,
                    // an empty table is used and the loop does nothing.
                    dt = dt.Select("id>'" + last_id.ToString() + "'").Length > 0 ? dt.Select("id>'" + last_id.ToString() + "'").CopyToDataTable() : new DataTable();
                    // The default view has no sort or filter set, so ToTable returns a copy of the
                    // filtered rows in their existing order.
                    DataView dv = dt.DefaultView;
                    dt = dv.ToTable();
                    foreach (DataRow row in dt.Rows)
                    {
                        tipolistino = row["tipo"]?.ToString() ?? "";
                        nomelistino = row["titolo"]?.ToString() ?? "";
                        dal = row["valido_dal"]?.ToString() ?? "";
                        //download del listino slezionato

                        DataTable listino = new DataTable();

                        byte[] listino_zippato = null;
                        string id = row["id"]?.ToString() ?? "";

                        string opt = row["operatore"]?.ToString() ?? "";
                        // When an index row is marked as the accessory operator, the local
                        // operator variable is switched to that value and stays switched for the
                        // remaining rows. accessori_sbs then routes progress to the second marker
                        // column.
                        if (operatore.Equals("WIND3") && opt.Equals("SBS ANGELIA"))
                        {
                            operatore = opt;
                            accessori_sbs = true;
                        }
                        switch (operatore)
                        {
                            case "GALROTRO":
                                listino_zippato = obj_ws.get_dettagli_listini(id);
                                break;
                            case "TIM":
                                listino_zippato = obj_ws.get_dettagli_listini_tim(id);
                                break;
                            case "WIND3":
                                listino_zippato = obj_ws.get_dettagli_listini_wind3(id);
                                break;
                            case "FASTWEB":
                                listino_zippato = obj_ws.get_dettagli_listini_fastweb(id);
                                break;
                            case "SYSTEMAITALIA":
                                listino_zippato = obj_ws.get_dettagli_listini_systemaitala(id);
                                break;
                            case "SBS ANGELIA":
                                listino_zippato = obj_ws.get_dettagli_listini_sbsangelia(id);
                                break;
                        }

                        if (listino_zippato != null)
                        {
                            //decompressione
                            dwnld = CompressData.CompressData.DecompressData(listino_zippato);
                            if (dwnld.Tables.Count > 0)
                            {
                                listino = dwnld.Tables[0];
                                List<articolo_listino> lista_dettagli = new List<articolo_listino>();
                                // Each downloaded row becomes one articolo_listino. The cost,
                                // price and street price use Convert.ToDecimal, so a NULL in any
                                // of them throws and aborts this import.
                                foreach (DataRow row2 in listino.Rows)
                                {
                                    articolo_listino dettaglio = new articolo_listino();
                                    dettaglio.codice = row2["Codice"]?.ToString() ?? "";
                                    dettaglio.ean = row2["ean"]?.ToString() ?? "";
                                    dettaglio.descrizione = row2["Descrizione"]?.ToString() ?? "";
                                    dettaglio.costo = Convert.ToDecimal(row2["costo"]);
                                    dettaglio.prezzo = Convert.ToDecimal(row2["Prezzo"]);
                                    dettaglio.gruppo = row2["famiglia"]?.ToString() ?? "";
                                    dettaglio.sottogruppo = row2["Categoria"]?.ToString() ?? "";
                                    dettaglio.marca = row2["marca"]?.ToString() ?? "";
                                    dettaglio.scontrino = ((row2["scontrino"]?.ToString() ?? "").Equals("1")) ? true : false;
                                    dettaglio.imei = ((row2["imei"]?.ToString() ?? "").Equals("1")) ? true : false;
                                    dettaglio.iva_vendita = row2["iva_vendita"]?.ToString() ?? "";
                                    dettaglio.iva_acquisto = row2["iva_acquisto"]?.ToString() ?? "";
                                    dettaglio.codici_articoli = row2["altri_codici"]?.ToString() ?? "";
                                    dettaglio.street_price = Convert.ToDecimal(row2["street_price"]);
                                    dettaglio.jit = ((row2["jit"]?.ToString() ?? "").Equals("1")) ? true : false;
                                    dettaglio.codice_fatturazione = row2["codice_fatturazione"]?.ToString() ?? "";
                                    // The quick-category value is always reset to 0 for downloaded
                                    // items.
                                    dettaglio.categoria_velocè = 0;

                                    lista_dettagli.Add(dettaglio);
                                }

                                int importazione = 0;
                                // A Label that is never shown is passed, so inserisci_listino can
                                // write its progress text without a form.
                                Label label = new Label();

                                Console.WriteLine("IMPORTO LISTINO " + tipolistino + " " + nomelistino);
                                bool importazione_completata = false;
                                bool accessori_systemaitalia = false;
                                if (operatore.Equals("SYSTEMAITALIA")) accessori_systemaitalia = true;
                                try
                                {
                                    // Arguments in order: articles are created, no separate shop
                                    // queue is built, and prices are updated. Costs are updated as
                                    // the caller chose, and classifications are updated only for
                                    // the operator flagged above. No shop filter and an empty
                                    // centre table make every shop receive the full update, and
                                    // prices are forced with old lists purged.
                                    inserisci_listino(nomelistino, tipolistino, dal, true, false, true, aggiorna_costo_ultimo, accessori_systemaitalia, "", new DataTable(), new List<string>(), lista_dettagli, true, true, label, ref importazione, ref importazione_completata);

                                    // The progress marker is written right after each list is
                                    // imported. If a later list fails, the run stops without
                                    // reimporting the lists already done.
                                    string sql = "update tabella_config_importlistini set ";
                                    if (!accessori_sbs)
                                        sql = sql + " last_id_operatore=" + id;
                                    else sql = sql + " last_id_operatore2=" + id;
                                    sql = sql + ",last_import_operatore=now(),last_msg_operatore='COMPLETATO' where id=" + id_importazione;

                                    comm.CommandText = sql;
                                    comm.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    throw ex;
                                }
                            }
                        }
                    }
                    Console.WriteLine("TERMINO IMPORT DEI LISTINI");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            connessione.Dispose();
        }

        /*FUNZIONI GESTIONE LISTINO OFFERTE*/
        private void importazione_automatica_listinooperatori(string id_importazione, MySqlConnection connessione, byte[] data, string operatore, IO_ZALROVIA obj_ws, string start_aggiornamento, string avere, string dare, string finanziamenti, string compensigestore)
        {
            // The connection argument is replaced by a fresh one, and it is reopened for each list
            // so long imports do not reuse one session for the whole run.
            connessione = new Connessione().connect_master(ip_server);
            string messtxt = "";
            MySqlCommand comm = null;
            DataSet dwnld = CompressData.CompressData.DecompressData(data);
            if (dwnld.Tables.Count > 0)
            {
                string id_old = "";
                string id_sotto_old = "";
                try
                {
                    DataTable dt_listini = dwnld.Tables[0];
                    foreach (DataRow row in dt_listini.Rows)
                    {
                        connessione.Close();
                        connessione = new Connessione().connect_master(ip_server);
                        comm = connessione.CreateCommand();
                        //download di tutti gli articoli di ogni listino
                        byte[] listino_zippato = null;
                        string idlistino = row["id"]?.ToString() ?? "";
                        // messtxt gathers a step-by-step trace. It is only used as the body of the
                        // error email.
                        messtxt = messtxt + "LEGGO ARTICOLI LISTINO " + idlistino + Environment.NewLine;
                        switch (operatore)
                        {
                            case "GALROTRO":
                                listino_zippato = obj_ws.get_articoli_listino(idlistino);
                                break;
                            case "TIM":
                                listino_zippato = obj_ws.get_articoli_listino_tim(idlistino);
                                break;
                            case "WIND3":
                                listino_zippato = obj_ws.get_articoli_listino_wind3(idlistino);
                                break;
                            case "FASTWEB":
                                listino_zippato = obj_ws.get_articoli_listino_fastweb(idlistino);
                                break;
                        }
                        messtxt = messtxt + "HO LETTO ARTICOLI " + Environment.NewLine;
                        // The articles download holds two tables, which are used below as article
                        // rows and descriptions.
                        DataSet dwnld2 = CompressData.CompressData.DecompressData(listino_zippato);

                        if (dwnld2.Tables.Count > 0)
                        {
                            // id_old and id_sotto_old keep the ids of the last list reached, so
                            // the error email can name the list being processed.
                            id_old = row["id"]?.ToString() ?? "";
                            string id_sottopromo_old = row["id_promo"]?.ToString() ?? "";
                            id_sotto_old = id_sottopromo_old;
                            string nome_promo = row["titolo_promo"]?.ToString() ?? "";
                            string titolo_abb = row["titolo"]?.ToString() ?? "";
                            string dal_promo = row["dal_promo"]?.ToString() ?? "";
                            string al_promo = row["al_promo"]?.ToString() ?? "";
                            string sempre_attiva = row["sempre_attiva"]?.ToString() ?? "";
                            string data_aggiornamento = row["data_aggiornamento"]?.ToString() ?? "";
                            string visibile = row["visibile"]?.ToString() ?? "";
                            string forzaflag = row["forza_flag"]?.ToString() ?? "";
                            string emetti_ddt = row["emetti_ddt"]?.ToString() ?? "";
                            string articolo_pagamenti_tre = row["pagamenti_Tre"]?.ToString() ?? "";
                            // A list marked not visible is still passed to listini_promo, but with
                            // empty article and description tables.
                            if (visibile.Equals("0"))
                            {
                                DataTable dati = new DataTable();
                                DataTable desc = new DataTable();
                                listini_promo li_pr = new listini_promo(ip_server, elenco_negozi, elenco_negozi_tutti);
                                messtxt = messtxt + "LISTINO VISIBILE=0 " + Environment.NewLine;
                                li_pr.importa_listino_abbonamento(id_sottopromo_old, id_old, nome_promo, titolo_abb, sempre_attiva, dal_promo, al_promo, data_aggiornamento, dati, desc, visibile, forzaflag, emetti_ddt, articolo_pagamenti_tre, true, true, new DataTable());
                            }
                            else
                            {
                                messtxt = messtxt + "LISTINO VISIBILE=1 " + Environment.NewLine;
                                DataTable dati = new DataTable();
                                DataTable desc = new DataTable();
                                dati = dwnld2.Tables[0];
                                desc = dwnld2.Tables[1];

                                // The payment field has the form "x;code". Codes 1, 2, 499 and 500
                                // are replaced by the matching account id passed in. Example:
                                // "A;499" with finanziamenti "37" becomes "A;37". Only the first
                                // two parts are kept.
                                if (!articolo_pagamenti_tre.Equals(""))
                                {
                                    string[] codici = articolo_pagamenti_tre.Split(';');
                                    string codice = codici[1];
                                    if (codice.Equals("1"))
                                        codice = avere;
                                    else if (codice.Equals("2"))
                                        codice = dare;
                                    else if (codice.Equals("499"))
                                        codice = finanziamenti;
                                    else if (codice.Equals("500"))
                                        codice = compensigestore;
                                    articolo_pagamenti_tre = codici[0] + ";" + codice;
                                }

                                messtxt = messtxt + "ARTICOLI " + dati.Rows.Count.ToString() + Environment.NewLine;
                                //INSERISCO/CERCO PROMO
                                DataTable lt = new DataTable();
                                lt.Columns.Add("id_vecchio");
                                lt.Columns.Add("id_nuovo");
                                // The lt table lists only the ids that differ from their defaults.
                                // Example: avere "1" and dare "9" produce one row, 2 becoming 9,
                                // so an unchanged configuration gives an empty mapping.
                                if (!avere.Equals("1"))
                                {
                                    DataRow rr = lt.NewRow();
                                    rr["id_vecchio"] = "1";
                                    rr["id_nuovo"] = avere;
                                    lt.Rows.Add(rr);
                                }
                                if (!dare.Equals("2"))
                                {
                                    DataRow rr = lt.NewRow();
                                    rr["id_vecchio"] = "2";
                                    rr["id_nuovo"] = dare;
                                    lt.Rows.Add(rr);
                                }
                                if (!finanziamenti.Equals("499"))
                                {
                                    DataRow rr = lt.NewRow();
                                    rr["id_vecchio"] = "499";
                                    rr["id_nuovo"] = finanziamenti;
                                    lt.Rows.Add(rr);
                                }
                                if (!compensigestore.Equals("500"))
                                {
                                    DataRow rr = lt.NewRow();
                                    rr["id_vecchio"] = "500";
                                    rr["id_nuovo"] = compensigestore;
                                    lt.Rows.Add(rr);
                                }

                                Console.WriteLine("IMPORTO LISTINO " + titolo_abb);
                                //INSERISCO LISTINO
                                listini_promo li_pr = new listini_promo(ip_server, elenco_negozi, elenco_negozi_tutti);
                                li_pr.importa_listino_abbonamento(id_sottopromo_old, id_old, nome_promo, titolo_abb, sempre_attiva, dal_promo, al_promo, data_aggiornamento, dati, desc, visibile, forzaflag, emetti_ddt, articolo_pagamenti_tre, true, true, lt);
                                Console.WriteLine("TERMINO IMPORT LISTINO " + titolo_abb);
                                messtxt = messtxt + "TERMINO IMPORT LISTINO " + titolo_abb + Environment.NewLine;
                            }
                        }
                    }
                    Console.Error.WriteLine("FACCIO UPDATE ");
                    connessione.Close();
                    connessione = new Connessione().connect_master(ip_server);
                    comm = connessione.CreateCommand();
                    // The sync time read before downloading is written unquoted as the new last
                    // update, so the next run asks for changes since this run began.
                    string sql = "update tabella_config_importlistini set last_update_offerte=" + start_aggiornamento + ",last_msg_offerte='COMPLETATO' where id=" + id_importazione;

                    comm.CommandText = sql;
                    comm.ExecuteNonQuery();
                    Console.Error.WriteLine("TERMINO UPDATE ");
                }
                catch (Exception ex)
                {
                    connessione.Close();
                    connessione = new Connessione().connect_master(ip_server);
                    comm = connessione.CreateCommand();
                    // On failure, the error text is stored in last_msg_offerte through a
                    // parameter, and last_update_offerte is left as it was, so the same period is
                    // requested again next time.
                    string sql = "update tabella_config_importlistini set last_msg_offerte=@msg where id=" + id_importazione;

                    comm.CommandText = sql;
                    comm.Parameters.AddWithValue("@msg", ex.Message);
                    comm.ExecuteNonQuery();

                    string nomenegozi = "";
                    if (elenco_negozi_tutti.Rows.Count > 0)
                    {
                        DataRow[] elenco_negozi_attivi = elenco_negozi_tutti.Select("attivo='SI'");
                        if (elenco_negozi_attivi.Length > 0)
                        {
                            nomenegozi = elenco_negozi_attivi[0]["ragionesociale"]?.ToString() ?? "";
                            if (nomenegozi.Equals(""))
                                if (elenco_negozi_attivi.Length > 0)
                                    nomenegozi = elenco_negozi_attivi[elenco_negozi_attivi.Length - 1]["ragionesociale"]?.ToString() ?? "";
                        }
                    }
                    // The email subject names the operator and the last list and sub-list reached,
                    // and the body joins the trace with the error message.
                    new email().sendMail("sviluppo@vendor.example", "SVILUPPO TORDEVAN", "software@vendor.example",
                                            "ERRORE IMPORT LISTINI " + nomenegozi + " OPERATORE=" + operatore + " PROMO=" + id_old + " SOTTOPROMO=" + id_sotto_old, messtxt + " " + ex.Message, null, "");
                }
                connessione.Close();
            }
        }

        /*Funzioni per l'inserimento manuale dei listini*/
        public void inserisci_listino(string nomelistino, string tipolistino, string dal, bool crea_anagrafiche, bool invia_anegozi,
                    bool aggiorna_prezzi, bool aggiorna_costo_ultimo, bool aggiorna_classificazioni, string negozi_selezionati, DataTable centri_selezionati, List<string> statement_articoli_compatibili,
                    List<articolo_listino> dettagli, bool forza_aggiornamento_prezzi, bool sposta_vecchilistini, Label label, ref int progress_perc, ref bool importazione_completata)
        {
            // The argument is overwritten, so old lists are always purged at the end, whatever the
            // caller passed.
            sposta_vecchilistini = true;
            string id_salvadanaio_timfacile = "";
            // For this list type, every "-1" in the recalculation flag is turned into "-2" before
            // the import. The account id is taken as the first ";"-separated part of the
            // configured value and is then written to every created or updated article.
            if (tipolistino.Equals("LISTINO SERVIZI TIM"))
            {
                //inserisco flag ricalcolo tim
                DB_Utility db = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                string ricalc = db.get_ricalcolo_salvadanaiotim_dafare();
                if (ricalc.Contains("-1"))
                {
                    ricalc = ricalc.Replace("-1", "-2");
                    db.set_ricalcolo_salvadanaiotim_dafare(ricalc);
                }

                //dammi id salvadanaio timfacile
                Configurazione configurazione = new config_global(this.ip_server).carica_configurazione_npuntocassa();
                string salv_tim = configurazione.salvadanai_TIM.ToString();
                if (!salv_tim.Equals(""))
                {
                    string[] salv_config = salv_tim.Split(';');
                    id_salvadanaio_timfacile = salv_config[0];
                }
            }

            cls_gruppo_sottogruppo_marche gsm = new cls_gruppo_sottogruppo_marche(ip_server, elenco_negozi, elenco_negozi_tutti);
            DataTable dt_classificazione = new DataTable();
            DataTable dt_classificazione2 = new DataTable();
            DataTable dt_marche = new DataTable();
            DataTable dt_ean_articoli = new DataTable();
            // Classification and brand tables are loaded once and reloaded only when this method
            // adds a group, subgroup or brand.
            dt_classificazione = gsm.dammi_tabella_classificazione();
            dt_marche = gsm.marche();

            int id_famiglia = -1;
            int id_categoria = -1;

            List<string> lista_statement = new List<string>();
            List<string> lista_statement_aggiorna = new List<string>();
            List<string> lista_statement_classificazioni = new List<string>();
            int k = 0;
            try
            {
                MySqlConnection connessione = new Connessione().connect_master(ip_server);
                MySqlCommand comm = connessione.CreateCommand();

                // The start date is parsed with the current culture and stored as yyyyMMdd. An
                // unparsable value throws before anything is written.
                DateTime date = Convert.ToDateTime(dal);
                dal = date.ToString("yyyyMMdd");
                string sql = "insert into listino(negozi_selezionati, nome, dal, tipo, aggiorna_prezzi) ";
                // The list header is inserted on the master and its id is read with
                // last_insert_id. aggiorna_prezzi is written as True or False, which MySQL reads
                // as a boolean literal.
                sql = sql + " values('" + negozi_selezionati.Replace("'", "''") + "','" + nomelistino.Replace("'", "''") + "', '" + dal + "', '" + tipolistino.Replace("'", "''") + "', " + aggiorna_prezzi.ToString() + "); select last_insert_id()";
                comm.CommandText = sql;
                string id = comm.ExecuteScalar().ToString();

                if (invia_anegozi)
                {    //INSERISCO
                    // When sending to shops, a delete and insert with the same explicit id is
                    // queued, so every shop holds the list under the master's id.
                    sql = "delete from listino where id=" + id + ";insert into listino(id,negozi_selezionati, nome, dal, tipo, aggiorna_prezzi) ";
                    sql = sql + " values('" + id + "','" + negozi_selezionati.Replace("'", "''") + "','" + nomelistino.Replace("'", "''") + "', '" + dal + "', '" + tipolistino.Replace("'", "''") + "', " + aggiorna_prezzi.ToString() + "); select last_insert_id()";
                    lista_statement.Add(sql);
                }


                articolo a = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                // All articles and secondary EANs are loaded once. An article inserted earlier in
                // this loop is not in these tables, so a repeated code in the same list takes the
                // creation path again.
                dt_classificazione2 = a.dammi_tuttiarticoli();
                dt_ean_articoli = a.dammi_tuttiean_secondari_presenti();

                DataTable dt_dett = new DataTable();
                // LIMIT 0 returns no rows but gives dt_dett the column layout of dett_listino for
                // the bulk insert after the loop.
                string dett_listino_col = "select * from dett_listino limit 0";
                MySqlDataAdapter adapt = new MySqlDataAdapter(dett_listino_col, connessione);
                adapt.Fill(dt_dett);

                List<List<Statement>> lista_statement_prezzicambiati = new List<List<Statement>>();
                List<List<Statement>> lista_statement_costicambiati = new List<List<Statement>>();
                List<List<Statement>> lista_statement_artcompatibili = new List<List<Statement>>();
                string dettagli_aggiornati_prezzo = "";
                string dettagli_blocca_cambio_prezzo = "";
                foreach (articolo_listino dettaglio in dettagli)
                {
                    List<Statement> lista_stat_p = new List<Statement>();
                    List<Statement> lista_stat_c = new List<Statement>();
                    try
                    {
                        // Progress uses the first 80 percent for articles, computed before k is
                        // increased. Example: with 50 details, the eleventh item gives 80*10/50 =
                        // 16.
                        progress_perc = 80 * k / dettagli.Count;
                        k++;
                        label.Text = "ARTICOLO " + k.ToString() + " di " + dettagli.Count.ToString();
                        // Each detail is collected in dt_dett. These rows are written to
                        // dett_listino only after every item has been processed.
                        DataRow nuovo = dt_dett.NewRow();
                        List<Statement> lista_statement_dettaglio = new List<Statement>();
                        nuovo["idlist"] = id;
                        nuovo["descrizione"] = dettaglio.descrizione;
                        nuovo["codice_kit"] = dettaglio.codice;
                        nuovo["codice_ean"] = dettaglio.ean;
                        nuovo["prezzo_ivato"] = dettaglio.prezzo;
                        nuovo["prezzo_no_iva"] = dettaglio.costo;
                        nuovo["prezzo_dealer_no_iva"] = dettaglio.costo;
                        nuovo["sconto"] = dettaglio.sconto.Equals("") ? "0" : dettaglio.sconto;
                        nuovo["iva"] = dettaglio.iva_vendita;
                        nuovo["iva_acquisto"] = dettaglio.iva_acquisto;
                        nuovo["codici_articoli"] = dettaglio.codici_articoli;
                        nuovo["iva_acq"] = dettaglio.iva_acquisto;
                        nuovo["iva_vend"] = dettaglio.iva_vendita;
                        nuovo["iva_vendita"] = dettaglio.iva_vendita;
                        nuovo["famiglia"] = dettaglio.gruppo;
                        nuovo["categoria"] = dettaglio.sottogruppo;
                        nuovo["marca"] = dettaglio.marca;
                        nuovo["scontrino"] = dettaglio.scontrino ? "1" : "0";
                        nuovo["street_price"] = dettaglio.street_price;
                        nuovo["codice_fatturazione"] = dettaglio.codice_fatturazione;
                        nuovo["imei"] = dettaglio.imei ? "1" : "0";
                        nuovo["jit"] = dettaglio.jit ? "1" : "0";
                        dt_dett.Rows.Add(nuovo);

                        //VERIFICO se l'articolo è presente
                        bool articolo_trovato = false;
                        string codice = "";

                        //cerco in articolo
                        string codicex = dettaglio.codice.Replace("'", "''").Trim();
                        // The article is searched first by the list code against both code and
                        // barcode, then by the list EAN against both, and finally in the secondary
                        // EAN table. The first match supplies the real article code.
                        DataRow[] row_art = dt_classificazione2.Select("codice='" + codicex + "' or codicebarre='" + codicex + "'");
                        if (row_art.Length > 0)
                        {
                            articolo_trovato = true;
                            codice = row_art[0]["codice"].ToString();
                            codice = codice.Replace("'", "''").Trim();
                        }
                        else if (!dettaglio.ean.Equals(""))
                        {
                            //cerco in articolo per ean
                            string eanx = dettaglio.ean.Replace("'", "''").Trim();
                            row_art = dt_classificazione2.Select("codice='" + eanx + "' or codicebarre='" + eanx + "'");
                            if (row_art.Length > 0)
                            {
                                articolo_trovato = true;
                                codice = row_art[0]["codice"].ToString();
                                codice = codice.Replace("'", "''").Trim();
                            }
                        }
                        if (!articolo_trovato && !dettaglio.ean.Equals(""))
                        {
                            string eanx = dettaglio.ean.Replace("'", "''").Trim();
                            row_art = dt_ean_articoli.Select("ean='" + eanx + "'");
                            if (row_art.Length > 0)
                            {
                                articolo_trovato = true;
                                codice = row_art[0]["codice"].ToString();
                                codice = codice.Replace("'", "''").Trim();
                            }
                        }
                        // Backslashes are doubled on top of the quote doubling above, so the code
                        // can sit inside a MySQL string literal.
                        string codice_sql = codice.Replace("\\", "\\\\");
                        string id_gruppo = "";
                        string id_sottogruppo = "";
                        // The group id is found by name. The subgroup is looked up only inside
                        // that group, so the same subgroup name under two groups stays separate.
                        if (!dettaglio.gruppo.Equals(""))
                        {
                            DataRow[] riga_gruppo = dt_classificazione.Select("famiglia='" + dettaglio.gruppo.Replace("'", "''") + "'");
                            if (riga_gruppo.Length > 0)
                            {
                                id_gruppo = riga_gruppo[0]["id_famiglia"]?.ToString() ?? "";
                            }
                            if (!id_gruppo.Equals(""))
                            {
                                riga_gruppo = dt_classificazione.Select("id_famiglia='" + id_gruppo + "' and categoria='" + dettaglio.sottogruppo.Replace("'", "''") + "'");
                                if (riga_gruppo.Length > 0)
                                {
                                    id_sottogruppo = riga_gruppo[0]["id_categoria"]?.ToString() ?? "";
                                }
                            }
                        }
                        // A brand missing from the brand table is inserted and the table reloaded,
                        // so later items with the same brand find it.
                        if (!dettaglio.marca.Equals(""))
                        {//controllo se la marca esiste
                            DataRow[] riga_gruppo = dt_marche.Select("marca='" + dettaglio.marca.Replace("'", "''") + "'");
                            if (riga_gruppo.Length == 0)
                            {
                                gsm.insertMarca(dettaglio.marca);
                                dt_marche = gsm.marche();
                            }
                        }

                        bool gruppo_sottogruppo_aggiunto = false;
                        // A missing group is created. A subgroup is created whenever the group id
                        // is known but no subgroup matched, including when the subgroup name is
                        // empty.
                        if (id_gruppo.Equals("") && !dettaglio.gruppo.Equals(""))
                        {
                            id_gruppo = gsm.insertGruppo(dettaglio.gruppo, false).ToString() ?? "";
                            gruppo_sottogruppo_aggiunto = true;
                        }
                        if (id_sottogruppo.Equals("") && !id_gruppo.Equals(""))
                        {
                            id_sottogruppo = gsm.insertSottoGruppo(dettaglio.sottogruppo, id_gruppo, false).ToString() ?? "";
                            gruppo_sottogruppo_aggiunto = true;
                        }

                        if (gruppo_sottogruppo_aggiunto)
                            dt_classificazione = gsm.dammi_tabella_classificazione();

                        // When the article was not found and creation is allowed, the full article
                        // row is built. It is written as a delete of that code followed by an
                        // insert, so any stale row with the same code is replaced.
                        if (crea_anagrafiche && !articolo_trovato)
                        {
                            lista_statement_dettaglio = new List<Statement>();
                            lista_statement_dettaglio.Add(new Statement(dettaglio.descrizione, "descrizione", typeof(string)));
                            if (dettaglio.descrizione_scontrino.Equals(""))
                                lista_statement_dettaglio.Add(new Statement(dettaglio.descrizione, "etichetta_scontrino", typeof(string)));
                            else
                                lista_statement_dettaglio.Add(new Statement(dettaglio.descrizione_scontrino, "etichetta_scontrino", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.codice, "codice", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.ean, "codicebarre", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.prezzo.ToString() ?? "", "prezzo", typeof(decimal)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.costo.ToString() ?? "", "costoultimo", typeof(decimal)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.iva_vendita, "iva", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.iva_acquisto, "iva_acquisto", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.gruppo, "famiglia", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.sottogruppo, "categoria", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.marca, "marca", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.scorta_min.ToString() ?? "", "scortamin", typeof(int)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.scorta_max.ToString() ?? "", "scortamax", typeof(int)));
                            // The account id is set only for the service list type handled at the
                            // start of the method.
                            if (!id_salvadanaio_timfacile.Equals(""))
                            {
                                lista_statement_dettaglio.Add(new Statement(id_salvadanaio_timfacile ?? "", "salvadanaio", typeof(int)));
                                lista_statement_dettaglio.Add(new Statement("1", "valesempre_salv1", typeof(int)));
                                lista_statement_dettaglio.Add(new Statement("P", "formula", typeof(string)));
                            }
                            // id_promo is set to 1 as a temporary marker when a stock level is
                            // numeric. After the loop, marked rows copy their stock limits into
                            // magazzino and the marker is reset to 0 for all articles.
                            int id_promo;
                            bool scortamin_isnumeric = int.TryParse(dettaglio.scorta_min.ToString() ?? "", out id_promo);
                            bool scortamax_isnumeric = int.TryParse(dettaglio.scorta_max.ToString() ?? "", out id_promo);
                            if (scortamin_isnumeric || scortamax_isnumeric)
                            {
                                lista_statement_dettaglio.Add(new Statement("1", "id_promo", typeof(int)));
                            }
                            lista_statement_dettaglio.Add(new Statement(DateTime.Now.ToString("dd/MM/yyyy"), "data_creazione", typeof(DateTime)));
                            lista_statement_dettaglio.Add(new Statement((dettaglio.scontrino) ? "SI" : "NO", "scontrino", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement((dettaglio.jit) ? "SI" : "NO", "jit", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement("1", "visibile", typeof(int)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.imei.ToString() ?? "", "imei", typeof(bool)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.street_price.ToString() ?? "", "street_price", typeof(decimal)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.codice_fatturazione, "codice_fatturazione", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.articolo_servizio.ToString() ?? "", "artservizio", typeof(bool)));

                            lista_statement_dettaglio.Add(new Statement(id_gruppo, "idgruppo", typeof(int)));
                            lista_statement_dettaglio.Add(new Statement(id_sottogruppo, "idsottogruppo", typeof(int)));

                            lista_statement_dettaglio.Add(new Statement(dettaglio.paystore.ToString() ?? "", "paystore", typeof(string)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.velocè.ToString() ?? "", "veloce", typeof(int)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.categoria_velocè.ToString() ?? "", "categoria_veloce", typeof(int)));

                            if (dettaglio.velocè == 1 && dettaglio.prezzo == 0)
                                lista_statement_dettaglio.Add(new Statement("0", "prezzo_obblig", typeof(int)));
                            if (dettaglio.paystore == 1)
                                lista_statement_dettaglio.Add(new Statement("1", "numtelefono", typeof(int)));

                            lista_statement_dettaglio.Add(new Statement(dettaglio.link ?? "", "link", typeof(string)));
                            if (!dettaglio.descrizione_web_.Equals(""))
                                lista_statement_dettaglio.Add(new Statement("1", "web", typeof(int)));
                            lista_statement_dettaglio.Add(new Statement(dettaglio.descrizione_web_ ?? "", "descrizione_web", typeof(string)));

                            sql = new Statement().crea_insert("articolo", lista_statement_dettaglio);
                            sql = "delete from articolo where codice='" + dettaglio.codice.Replace("'", "''").Replace("\\", "\\\\") + "';" + sql;
                            // For a new article, the statement key becomes the list's own code. It
                            // is used for the secondary EAN inserts below.
                            codice_sql = dettaglio.codice.Replace("'", "''").Replace("\\", "\\\\");
                            // Inserisco articolo
                            comm.CommandText = sql;
                            comm.ExecuteNonQuery();
                            lista_statement.Add(sql);
                        }
                        else
                        {
                            lista_statement_dettaglio = new List<Statement>();
                            bool aggiorna_prezzo = false;
                            bool aggiorna_costoultimo = false;

                            // An existing article or a found one is updated field by field. Only
                            // values that changed, or that the flags force, go into the update,
                            // and nothing is written when no field is collected.
                            row_art = dt_classificazione2.Select("codice='" + codice + "'");
                            if (row_art.Length > 0)
                            {
                                // Every matched code is added to a list that later drives the copy
                                // of master values into each shop schema.
                                dettagli_aggiornati_prezzo = dettagli_aggiornati_prezzo + "'" + codice_sql + "',";
                                string prezzo_ivato = row_art[0]["prezzo"].ToString() ?? "";
                                decimal prezzo_art = Convert.ToDecimal(row_art[0]["prezzo"]?.ToString() ?? "");
                                decimal costoultimo_art = Convert.ToDecimal(row_art[0]["costoultimo"]?.ToString() ?? "");
                                decimal streetprice_art = Convert.ToDecimal(row_art[0]["street_price"]?.ToString() ?? "");

                                string id_famiglia_art = row_art[0]["idgruppo"]?.ToString() ?? "";
                                string id_gruppo_art = row_art[0]["idsottogruppo"]?.ToString() ?? "";
                                string gruppo_art = row_art[0]["famiglia"]?.ToString() ?? "";
                                string marca_art = row_art[0]["marca"]?.ToString() ?? "";
                                string sottogruppo_art = row_art[0]["categoria"]?.ToString() ?? "";
                                string blocca_cambio_prezzo = row_art[0]["blocca_cambio_prezzo"]?.ToString() ?? "";
                                // Codes whose blocca_cambio_prezzo is "NO" are collected
                                // separately. Only these have their price copied to the shops.
                                if (blocca_cambio_prezzo.Equals("NO")) dettagli_blocca_cambio_prezzo = dettagli_blocca_cambio_prezzo + "'" + codice_sql + "',";
                                string codice_ean_old = row_art[0]["codicebarre"]?.ToString() ?? "";

                                string codice_fatturazione_old = row_art[0]["codice_fatturazione"]?.ToString() ?? "";

                                if (dettaglio.velocè == 1 && dettaglio.prezzo == 0)
                                    lista_statement_dettaglio.Add(new Statement("0", "prezzo_obblig", typeof(int)));
                                if (dettaglio.paystore == 1)
                                    lista_statement_dettaglio.Add(new Statement("1", "numtelefono", typeof(int)));
                                string link_sql = row_art[0]["link"]?.ToString() ?? "";
                                string descrizione_web_art = row_art[0]["descrizione_web"]?.ToString() ?? "";
                                if (!dettaglio.link.Equals(""))
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.link ?? "", "link", typeof(string)));
                                if (!dettaglio.descrizione_web_.Equals(""))
                                {
                                    lista_statement_dettaglio.Add(new Statement("1", "web", typeof(int)));
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.descrizione_web_ ?? "", "descrizione_web", typeof(string)));
                                }
                                if (dettaglio.velocè == 1)
                                {
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.paystore.ToString() ?? "", "paystore", typeof(string)));
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.velocè.ToString() ?? "", "veloce", typeof(int)));
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.categoria_velocè.ToString() ?? "", "categoria_veloce", typeof(int)));
                                }
                                string descrizione_scontrino_art = row_art[0]["etichetta_scontrino"]?.ToString() ?? "";
                                if (!dettaglio.descrizione_scontrino.Equals("") && !descrizione_scontrino_art.Equals(dettaglio.descrizione_scontrino))
                                {
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.descrizione_scontrino ?? "", "etichetta_scontrino", typeof(string)));
                                }
                                if (!dettaglio.codice_fatturazione.Equals("") && !codice_fatturazione_old.Equals(dettaglio.codice_fatturazione))
                                {
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.codice_fatturazione ?? "", "codice_fatturazione", typeof(string)));
                                }
                                // An article with no barcode takes the list EAN. If it already has
                                // a different barcode, the new EAN is added to codici_articoli
                                // unless it is already a secondary EAN, and it is then stored in
                                // ean_articoli.
                                if (codice_ean_old.Equals("") && !dettaglio.ean.Equals(""))
                                {
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.ean ?? "", "codicebarre", typeof(string)));
                                }
                                else if (!codice_ean_old.Equals("") && !dettaglio.ean.Equals("") && !dettaglio.ean.Equals(codice_ean_old))
                                {
                                    row_art = dt_ean_articoli.Select("ean='" + dettaglio.ean + "'");
                                    if (row_art.Length == 0)
                                    {
                                        dettaglio.codici_articoli = dettaglio.codici_articoli + ";" + dettaglio.ean;
                                    }
                                }
                                if (!id_salvadanaio_timfacile.Equals(""))
                                {
                                    lista_statement_dettaglio.Add(new Statement(id_salvadanaio_timfacile ?? "", "salvadanaio", typeof(int)));
                                    lista_statement_dettaglio.Add(new Statement("1", "valesempre_salv1", typeof(int)));
                                    lista_statement_dettaglio.Add(new Statement("P", "formula", typeof(string)));
                                }
                                
                                int scortamin;
                                // The stock limits are written only when they parse as integers.
                                // Either one sets the temporary id_promo marker.
                                bool scortamin_isnumeric = int.TryParse(dettaglio.scorta_min.ToString() ?? "", out scortamin);
                                if (scortamin_isnumeric)
                                {
                                    lista_statement_dettaglio.Add(new Statement(scortamin.ToString(), "scortamin", typeof(int)));
                                }
                                int scortamax;
                                bool scortamax_isnumeric = int.TryParse(dettaglio.scorta_max.ToString() ?? "", out scortamax);
                                if (scortamax_isnumeric)
                                {
                                    lista_statement_dettaglio.Add(new Statement(scortamax.ToString(), "scortamax", typeof(int)));
                                }
                                if (scortamin_isnumeric || scortamax_isnumeric)
                                {
                                    lista_statement_dettaglio.Add(new Statement("1", "id_promo", typeof(int)));
                                }
                                List<Statement> lista_stat_classificazioni = new List<Statement>();
                                // The street price is written when prices are forced or when it
                                // differs from the stored one.
                                if (forza_aggiornamento_prezzi || streetprice_art != dettaglio.street_price)
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.street_price.ToString() ?? "", "street_price", typeof(decimal)));
                                // The last cost changes only when cost updating is on, the value
                                // differs, and the new cost is above zero.
                                if (aggiorna_costo_ultimo && costoultimo_art != dettaglio.costo && dettaglio.costo > 0)
                                {
                                    aggiorna_costoultimo = true;
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.costo.ToString() ?? "", "costoultimo", typeof(decimal)));
                                }
                                // The price changes when forced and the article is not blocked, or
                                // when updating is on, the value differs, the article is not
                                // blocked and the new price is positive. Example: stored 10, list
                                // 12, blocca "NO" gives an update; a list price of 0 needs
                                // forcing.
                                if ((forza_aggiornamento_prezzi && blocca_cambio_prezzo.Equals("NO")) || (aggiorna_prezzi && prezzo_art != dettaglio.prezzo && blocca_cambio_prezzo.Equals("NO") && dettaglio.prezzo > 0))
                                {
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.prezzo.ToString() ?? "", "prezzo", typeof(decimal)));
                                    aggiorna_prezzo = true;
                                }

                                // When classification updating is on and brand, group ids or names
                                // differ, the five classification columns are added both to the
                                // full update and to a separate classification-only update.
                                if (aggiorna_classificazioni && (marca_art != dettaglio.marca || id_famiglia_art != id_gruppo || id_sottogruppo != id_gruppo_art || !gruppo_art.Equals(dettaglio.gruppo) || !sottogruppo_art.Equals(dettaglio.sottogruppo)))
                                {
                                    
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.gruppo ?? "", "famiglia", typeof(string)));
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.sottogruppo ?? "", "categoria", typeof(string)));
                                    lista_statement_dettaglio.Add(new Statement(id_gruppo ?? "", "idgruppo", typeof(int)));
                                    lista_statement_dettaglio.Add(new Statement(id_sottogruppo ?? "", "idsottogruppo", typeof(int)));
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.marca ?? "", "marca", typeof(string)));

                                    lista_stat_classificazioni.Add(new Statement(dettaglio.gruppo ?? "", "famiglia", typeof(string)));
                                    lista_stat_classificazioni.Add(new Statement(dettaglio.sottogruppo ?? "", "categoria", typeof(string)));
                                    lista_stat_classificazioni.Add(new Statement(id_gruppo ?? "", "idgruppo", typeof(int)));
                                    lista_stat_classificazioni.Add(new Statement(id_sottogruppo ?? "", "idsottogruppo", typeof(int)));
                                    lista_stat_classificazioni.Add(new Statement(dettaglio.marca ?? "", "marca", typeof(string)));
                                }
                                // The quick-sale fields are appended only when some other field
                                // changed. The update then runs on the master, keyed by the
                                // escaped code.
                                if (lista_statement_dettaglio.Count > 0)
                                {                                    
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.velocè.ToString() ?? "", "veloce", typeof(int)));
                                    lista_statement_dettaglio.Add(new Statement(dettaglio.categoria_velocè.ToString() ?? "", "categoria_veloce", typeof(int)));
                                    if (dettaglio.velocè == 1 && dettaglio.prezzo == 0)
                                        lista_statement_dettaglio.Add(new Statement("0", "prezzo_obblig", typeof(int)));

                                    sql = new Statement().crea_update("articolo", lista_statement_dettaglio);
                                    sql = sql + " where codice='" + codice_sql + "';";

                                    //AGGIORNO PREZZI UNIFICATO
                                    if (aggiorna_prezzo)
                                    {
                                        // Each price change is logged with the old and new price
                                        // and the list name, and written to prezzicambiati after
                                        // the loop.
                                        string prezzo_dett = dettaglio.prezzo.ToString();
                                        string prezzo_art2 = prezzo_art.ToString();
                                        lista_stat_p = new List<Statement>();
                                        lista_stat_p.Add(new Statement(codice ?? "", "codice", typeof(string)));
                                        lista_stat_p.Add(new Statement(prezzo_dett, "prezzonuovo", typeof(decimal)));
                                        lista_stat_p.Add(new Statement(prezzo_art2, "prezzoprec", typeof(decimal)));
                                        lista_stat_p.Add(new Statement("now()", "data", typeof(DateTime)));
                                        lista_stat_p.Add(new Statement("now()", "ora", typeof(DateTime)));
                                        lista_stat_p.Add(new Statement("LISTINO " + nomelistino, "provenienza", typeof(string)));
                                        lista_statement_prezzicambiati.Add(lista_stat_p);
                                    }

                                    comm.CommandText = sql;
                                    string updates = comm.ExecuteNonQuery().ToString() ?? "";
                                    // Full update statements go into their own list. Only shops
                                    // chosen by the centre filter receive them.
                                    lista_statement_aggiorna.Add(sql);

                                    //AGGIORNO COSTOULTIMO UNIFICATO
                                    if (aggiorna_costoultimo)
                                    {
                                        // A cost change is logged the same way and written to
                                        // costicambiati after the loop.
                                        string costo_dett = dettaglio.costo.ToString();
                                        string costo_art2 = costoultimo_art.ToString();
                                        lista_stat_c = new List<Statement>();
                                        lista_stat_c.Add(new Statement(codice ?? "", "codice", typeof(string)));
                                        lista_stat_c.Add(new Statement(costo_dett, "costonuovo", typeof(decimal)));
                                        lista_stat_c.Add(new Statement(costo_art2, "costoprec", typeof(decimal)));
                                        lista_stat_c.Add(new Statement("now()", "data", typeof(DateTime)));
                                        lista_stat_c.Add(new Statement("now()", "ora", typeof(DateTime)));
                                        lista_stat_c.Add(new Statement("LISTINO " + nomelistino, "provenienza", typeof(string)));
                                        lista_statement_costicambiati.Add(lista_stat_c);
                                    }
                                }

                                //AGGIORNO CLASSIFICAZIONE
                                if (lista_stat_classificazioni.Count > 0)
                                {
                                    // The classification-only update is used for shops outside the
                                    // centre filter. They receive classification changes but no
                                    // prices.
                                    string sql_class = new Statement().crea_update("articolo", lista_stat_classificazioni);
                                    sql_class = sql_class + " where codice='" + codice_sql + "'";
                                    lista_statement_classificazioni.Add(sql_class);
                                }
                            }
                        }

                        //EAN AGGIUNTIVI
                        string[] eans_aggiuntivi = dettaglio.codici_articoli.Split(';');
                        foreach (string ean in eans_aggiuntivi)
                        {
                            if (!ean.Equals(""))
                            {
                                // INSERT IGNORE leaves existing code and EAN pairs unchanged, so
                                // repeating a list does not fail on secondary EANs.
                                sql = "insert ignore ean_articoli(codice,ean) values('" + codice_sql + "','" + ean.Replace("'", "''").Replace("\\", "\\\\") + "')";
                                comm.CommandText = sql;
                                comm.ExecuteNonQuery();
                                lista_statement.Add(sql);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error for one item is rethrown with the item code in front. This
                        // stops the whole import, and the rows already written stay on the master.
                        string codice_ex = dettaglio.codice ?? "";
                        throw new Exception("ARTICOLO " + codice_ex + ": " + ex.Message);
                    }
                };

                //ARTICOLI MANCANTI
                List<string> lista_stmt_ins = new Statement().crea_insert_datatable(dt_dett, "dett_listino");
                // All collected detail rows are inserted into dett_listino only after every item
                // has been processed.
                foreach (string st in lista_stmt_ins)
                {
                    comm.CommandText = st;
                    comm.ExecuteNonQuery();
                }

                //PREZZI CAMBIATI TABELLA PREZZICAMBIATI
                List<string> lista_stmt_prezzicambiati = new Statement().crea_insert_multiplo("prezzicambiati", lista_statement_prezzicambiati);
                // Price and cost history rows are written as multi-row inserts and also queued for
                // the shops.
                foreach (string st in lista_stmt_prezzicambiati)
                {
                    comm.CommandText = st;
                    comm.ExecuteNonQuery();
                    lista_statement.Add(st);
                }

                //PREZZI COSTO TABELLA COSTICAMBIATI
                List<string> lista_stmt_costicambiati = new Statement().crea_insert_multiplo("costicambiati", lista_statement_costicambiati);
                foreach (string st in lista_stmt_costicambiati)
                {
                    comm.CommandText = st;
                    comm.ExecuteNonQuery();
                    lista_statement.Add(st);
                }


                // Three steps run here. Lists starting 12 or more months ago are removed, and
                // older lists of the same type starting 6 or more months ago are removed too.
                // Detail rows whose list no longer exists are then deleted.
                if (sposta_vecchilistini)
                {
                    //ELIMINO  LISTINI VECCHI CHE NON SONO STATI ATTIVI PER PIU' DI UN ANNO
                    sql = "delete from listino where dal<=" + DateTime.Now.AddMonths(-12).ToString("yyyyMMdd") + "; delete from listino where id<" + id + " and tipo='" + tipolistino.Replace("'", "''") + "' and dal<=" + DateTime.Now.AddMonths(-6).ToString("yyyyMMdd") + ";delete from dett_listino where idlist not in (select id from listino)";
                    comm.CommandText = sql;
                    comm.ExecuteNonQuery();
                    lista_statement.Add(sql);
                }

                // The collected codes are turned into an IN list. Example: "'A','B'," becomes
                // "('A','B')", and an empty string stays empty so the shop copies below are
                // skipped.
                if (dettagli_aggiornati_prezzo.Length > 1) dettagli_aggiornati_prezzo = "(" + dettagli_aggiornati_prezzo.Substring(0, dettagli_aggiornati_prezzo.Length - 1) + ")";
                if (dettagli_blocca_cambio_prezzo.Length > 1) dettagli_blocca_cambio_prezzo = "(" + dettagli_blocca_cambio_prezzo.Substring(0, dettagli_blocca_cambio_prezzo.Length - 1) + ")";

                // Adds stock rows for articles that have none, copies stock limits for articles
                // with the temporary marker, and then clears the marker on every article.
                sql = "insert into magazzino(codice) select codice from articolo where codice not in (select codice from magazzino);update magazzino as m join articolo as a on m.codice=a.codice set m.scorta_min=a.scortamin, m.scorta_max=a.scortamax where a.id_promo=1;update articolo set id_promo=0;";
                comm.CommandText = sql;
                comm.ExecuteNonQuery();

                syncro.IO_ZALROVIA web_syncro = new syncro.IO_ZALROVIA();
                comm.CommandText = "SET AUTOCOMMIT=0;";

                // The compatibility statements are run in batches, and each batch runs once t
                // reaches a multiple of 100. Example: 250 statements run as 101, 100 and 49.
                if (statement_articoli_compatibili.Count > 0)
                {
                    StringBuilder res = new StringBuilder();
                    int t = 0;
                    foreach (String row in statement_articoli_compatibili)
                    {
                        res.Append(row);
                        lista_statement.Add(row);
                        if (t % 100 == 0 && t > 0)
                        {
                            comm.CommandText = res.ToString();
                            comm.ExecuteNonQuery();
                            res = new StringBuilder();
                        }
                        t++;
                    }
                    string res2 = res.ToString();
                    if (!res2.Equals(""))
                    {
                        comm.CommandText = res2;
                        comm.ExecuteNonQuery();
                    }
                }

                comm.CommandText = "COMMIT;";

                List<string> lista_statement_database = new List<string>();
                k = 0;
                // Each shop in the full table is processed in turn, whether open or not. Missing
                // articles, stock rows and secondary EANs are first copied from the master into
                // that shop's schema on the master server.
                foreach (DataRow row in elenco_negozi_tutti.Rows)
                {
                    k++;
                    progress_perc = progress_perc + k * 20 / elenco_negozi_tutti.Rows.Count;
                    string nomecentro = row["nomecentro"]?.ToString() ?? "";
                    label.Text = nomecentro;
                    string nomedb = row["nomedb"]?.ToString() ?? "";
                    string codicenegozio = row["numcodice"]?.ToString() ?? "";
                    string ip = row["ip"]?.ToString() ?? "";
                    string aperto = row["aperto"]?.ToString() ?? "";

                    //crea articoli mancanti nel database del negozio
                    sql = "insert into " + nomedb + ".articolo select * from articolo where codice not in (select codice from " + nomedb + ".articolo);insert into " + nomedb + ".magazzino(codice) select codice from articolo where codice not in (select codice from " + nomedb + ".magazzino)";
                    comm.CommandText = sql;
                    comm.ExecuteNonQuery();
                    sql = "insert into " + nomedb + ".ean_articoli(codice,ean) select codice,ean from ean_articoli where (codice,ean) not in (select codice,ean from " + nomedb + ".ean_articoli)";
                    comm.CommandText = sql;
                    comm.ExecuteNonQuery();
                    comm.CommandText = "SET AUTOCOMMIT=0;";
                    if (statement_articoli_compatibili.Count > 0)
                    {
                        foreach (String row2 in statement_articoli_compatibili)
                        {
                            // Compatibility statements are repeated for each shop by prefixing the
                            // table name with that shop's schema.
                            sql = row2.Replace("codici_compatibili", nomedb + ".codici_compatibili");
                            comm.CommandText = sql;
                            comm.ExecuteNonQuery();
                        }
                    }
                    comm.CommandText = "COMMIT;";

                    string updates = "false";
                    // A shop gets the full update when no centre is selected or all centres are
                    // selected, or when its code is among the selected ones. Example: 5 shops with
                    // 2 selected gives full updates to those 2 and classification-only updates to
                    // the other 3.
                    if (!(centri_selezionati.Rows.Count != elenco_negozi_tutti.Rows.Count && centri_selezionati.Rows.Count != 0)
                       || centri_selezionati.Select("codcentro='" + codicenegozio + "'").Length != 0)
                    {
                        label.Text = nomecentro + " AGGIORNAMENTO DATI";

                        // The statement list for this shop is rebuilt from the full updates
                        // followed by the shared inserts and deletes, with one more stock insert
                        // added before sending.
                        lista_statement_database = new List<string>(lista_statement_aggiorna.Concat(lista_statement));

                        if (!dettagli_aggiornati_prezzo.Equals(""))
                        {
                            // Classification, street price and quick-sale fields are copied from
                            // master to shop for matched codes. The last cost is copied only when
                            // enabled and above zero, and the price only for codes that are not
                            // blocked.
                            string sql_x = "update " + nomedb + ".articolo as a1 join articolo as a2 on a1.codice = a2.codice set ";
                            sql_x = sql_x + "a1.street_price=a2.street_price,a1.famiglia=a2.famiglia,a1.categoria=a2.categoria,a1.marca=a2.marca,a1.idgruppo=a2.idgruppo,a1.idsottogruppo=a2.idsottogruppo,a1.paystore=a2.paystore,a1.veloce=a2.veloce,a1.categoria_veloce=a2.categoria_veloce,a1.numtelefono=a2.numtelefono,a1.formula=a2.formula,a1.valesempre_salv1=a2.valesempre_salv1,a1.salvadanaio=a2.salvadanaio";
                            sql_x = sql_x + " where a1.codice in " + dettagli_aggiornati_prezzo;
                            if (aggiorna_costo_ultimo)
                            {
                                sql_x = sql_x + ";update " + nomedb + ".articolo as a1 join  articolo as a2 on a1.codice = a2.codice set ";
                                sql_x = sql_x + "a1.costoultimo=a2.costoultimo where a2.costoultimo>0 and a2.codice in " + dettagli_aggiornati_prezzo;
                            }
                            if (!dettagli_blocca_cambio_prezzo.Equals(""))
                                sql_x = sql_x + ";update " + nomedb + ".articolo as a1 join  articolo as a2 on a1.codice = a2.codice set a1.prezzo=a2.prezzo where a1.codice in " + dettagli_blocca_cambio_prezzo;
                            comm.CommandText = sql_x;
                            comm.ExecuteNonQuery();
                        }

                        try
                        {
                            // Sending happens only for open shops that have an address and only
                            // when the marker file does not exist. In every other case the result
                            // is taken as "OK" without sending.
                            if (aperto == "SI" && ip != "")
                            {
                                if (!File.Exists(@"C:/tordevan/zalrovia/test_file.txt"))
                                {
                                    label.Text = nomecentro + " SYNCRO ";
                                    lista_statement_database.Add("insert into magazzino(codice) select codice from articolo where codice not in (select codice from magazzino)");
                                    updates = web_syncro.server_send_sqlcodif("$LISTINO;" + id + "$", "LISTINO", id ?? "", lista_statement_database.Count, lista_statement_database.ToArray(), ip);
                                    label.Text = nomecentro + " SYNCRO OK";
                                }
                                else updates = "OK";
                            }
                            else updates = "OK";
                        }
                        catch (Exception ex)
                        {
                            updates = "false";
                        }
                    }
                    else
                    {

                        // Shops outside the selection get the classification-only statements and
                        // the same field copy, without prices or quick-sale fields.
                        if (!dettagli_aggiornati_prezzo.Equals(""))
                        {
                            label.Text = nomecentro + "AGGIORNAMENTO DATI (NO PREZZI)";
                            lista_statement_database = new List<string>(lista_statement_classificazioni.Concat(lista_statement));
                            string sql_x = "update " + nomedb + ".articolo as a1 join articolo as a2 on a1.codice=a2.codice set ";
                            sql_x = sql_x + "a1.street_price=a2.street_price,a1.famiglia=a2.famiglia,a1.categoria=a2.categoria,a1.marca=a2.marca,a1.idgruppo=a2.idgruppo,a1.idsottogruppo=a2.idsottogruppo";
                            if (aggiorna_costo_ultimo)
                                sql_x = sql_x + ",a1.costoultimo=a2.costoultimo";
                            sql_x = sql_x + " where a1.codice in " + dettagli_aggiornati_prezzo;
                            comm.CommandText = sql_x;
                            comm.ExecuteNonQuery();
                        }

                        try
                        {
                            if (aperto == "SI" && ip != "")
                            {
                                if (!File.Exists(@"C:/tordevan/zalrovia/test_file.txt"))
                                {
                                    label.Text = nomecentro + " SYNCRO ";
                                    lista_statement_database.Add("insert into magazzino(codice) select codice from articolo where codice not in (select codice from magazzino)");
                                    updates = web_syncro.server_send_sqlcodif("$LISTINO;" + id + "$", "LISTINO", id ?? "", lista_statement_database.Count, lista_statement_database.ToArray(), ip);
                                    label.Text = nomecentro + " SYNCRO OK";
                                }
                                else updates = "OK";
                            }
                            else updates = "OK";
                        }
                        catch (Exception ex)
                        {
                            updates = "false";
                        }
                    }

                    //Scrivo in locale per performance miglioirate
                    if (!updates.Equals("false") && aperto.Equals("SI") && !ip.Equals(""))
                    {
                        // After a successful send, one short row naming the list and the reply is
                        // stored for the shop's address.
                        comm.CommandText = "insert into `sql`(`sql`,ip) values('$LISTINO;" + id + ";[" + updates + "]$','" + ip + "')";
                        comm.ExecuteNonQuery();
                    }
                    else if (aperto.Equals("SI") && !ip.Equals(""))
                    {
                        // When sending failed for an open shop with an address, every statement is
                        // escaped and queued individually, so the shop can replay the whole list
                        // later.
                        foreach (string row2 in lista_statement_database)
                        {
                            string row3 = row2;
                            row3 = row3.Replace("'", "''");
                            row3 = row3.Replace("\\", "\\\\");
                            comm.CommandText = "insert into `sql`(`sql`,ip) values('" + row3 + "','" + ip + "')";
                            comm.ExecuteNonQuery();
                        }
                    }
                }
                // The completion flag is set only when every step above succeeded. Any exception
                // leaves it false, sets the error label and is rethrown.
                importazione_completata = true;
                connessione.Dispose();
            }
            catch (Exception ex)
            {
                label.Text = "ERRORE IMPORTAZIONE LISTINO";
                throw ex;
            }
            // The final label text is written only if no error was recorded.
            if (!label.Text.Equals("ERRORE IMPORTAZIONE LISTINO"))
                label.Text = "IMPORTAZIONE TERMINATA";
        }

        public DataTable articoli_inlistino_dacodice(string codice)
        {
            DataTable ret = new DataTable();
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            // Finds detail rows whose code or EAN equals the given value in any list, each with
            // its list name, newest list first.
            string sql = "select d.*,l.NOME as titolo from dett_listino as d join listino as l on d.idlist=l.id where codice_kit='" + codice.Replace("'", "''") + "' or codice_ean='" + codice.Replace("'", "''") + "' order by idlist desc";
            MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
            adapt.Fill(ret);

            conn.Close();
            return ret;
        }

        public bool esiste_listino_byTitolo(string titolo)
        {
            Boolean ret = false;
            // Single quotes are doubled, because the title is concatenated into the query.
            titolo = titolo.Replace("'", "''");
            try
            {

                MySqlConnection conn = new Connessione().connect_master(ip_server);
                string sql = "select * from listino where nome='" + titolo + "'";
                MySqlCommand comm = conn.CreateCommand();
                comm.CommandText = sql;
                MySqlDataReader data = comm.ExecuteReader();
                while (data.Read())
                {
                    ret = true;
                    // Each matching row overwrites idList, so with duplicate names it ends with
                    // the id of the last row read.
                    idList = Convert.IsDBNull(data["id"]) ? "" : Convert.ToString(data["id"]?.ToString() ?? "");
                }
                data.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                ret = false;
            }

            return ret;
        }

        public bool messListino_segnato_comeLetto(string id, string id_operatore)
        {
            Boolean ret = false;
            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                // Returns true when the given operator already has a read record of type LISTINO
                // for that id.
                string sql = "select * from msg_letti where tipo='LISTINO' and operatore=@operatore and id=@id";
                MySqlCommand comm = conn.CreateCommand();
                comm.CommandText = sql;
                comm.Parameters.AddWithValue("@operatore", id_operatore);
                comm.Parameters.AddWithValue("@id", id);
                MySqlDataReader data = comm.ExecuteReader();
                while (data.Read())
                {
                    ret = true;
                }
                data.Close();
                conn.Close();


            }
            catch (Exception ex)
            {
                ret = false;
            }
            return ret;
        }

        public DataTable dammi_infotemplate_import(string tipo_template, string tipo_importazione)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);

                // "where 1=1" lets each optional filter be added with " and ". Empty arguments add
                // no filter, and both parameters are set even when unused.
                sql = "select distinct * from tabella_template_import where 1=1";
                if (!tipo_importazione.Equals(""))
                    sql = sql + " and tipo_importazione like @tipo_importazione";
                if (!tipo_template.Equals(""))
                    sql = sql + " and tipo_listino = @tipo_template";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                // The import type matches as a prefix. Example: "CSV" also matches "CSV_EXT".
                adapt.SelectCommand.Parameters.AddWithValue("@tipo_importazione", tipo_importazione + "%");
                adapt.SelectCommand.Parameters.AddWithValue("@tipo_template", tipo_template);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
                conn.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public DataTable dammi_campi_tipo_import_(string id_temp)
        {

            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {

                conn = new Connessione().connect_master(ip_server);

                // Returns the field rows of one import template.
                sql = "select * from tabella_template_import_dettaglio where idtemplate =@id_temp";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.SelectCommand.Parameters.AddWithValue("@id_temp", id_temp);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
                conn.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }


        public DataTable dammi_elenco_articoli_dispo_listino(string id_listino, string nomedb, string ip)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                conn = new Connessione().connect_shop(ip, nomedb);
                // Reads from the given shop's database. Only stock rows tied to the list with
                // non-zero availability are returned, sorted by description.
                sql = "select m.codice as codice,m.disponibilita as dispo, a.descrizione as descrizione, a.prezzo from magazzino as m join articolo as a on m.codice=a.codice where m.listino=@id_listino and m.disponibilita<>0 order by descrizione ASC";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.SelectCommand.Parameters.AddWithValue("@id_listino", id_listino);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
                conn.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public int dammi_qta_dispo_perlistino(string id_listino, string nomedb, string ip)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            int qta_dispo = 0;
            string sql = "";
            try
            {
                conn = new Connessione().connect_shop(ip, nomedb);
                //faccio update della vista indicando il listino di riferimento
                sql = "update magazzino as a set listino=(select max(idlist) from npuntocassa.dett_listino as d where d.codice_kit=a.codice group by codice)";
                MySqlCommand comm = conn.CreateCommand();
                comm.CommandText = sql;
                comm.ExecuteNonQuery();
                sql = "select sum(disponibilita) as dispo from magazzino where listino=@id_listino";
                comm.CommandText = sql;
                comm.Parameters.AddWithValue("@id_listino", id_listino);
                MySqlDataReader data = comm.ExecuteReader();
                while (data.Read())
                {
                    // A NULL sum, when no rows match, becomes 0. Errors are logged and rethrown.
                    qta_dispo = Convert.IsDBNull(data["dispo"]) ? 0 : data.GetInt32("dispo");
                }
                data.Close();
                conn.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            return qta_dispo;
        }


        /// <summary>
        /// Builds the three fixed choices TUTTI, SI and NO for a visibility selector. Each row uses
        /// the same value for code and label.
        /// </summary>
        public DataTable caricaVisibile()
        {
            DataTable dt = new DataTable();
            try
            {
                dt.Columns.Add("vis");
                dt.Columns.Add("visibile");
                DataRow res = dt.NewRow();
                res["vis"] = "TUTTI";
                res["visibile"] = "TUTTI";
                dt.Rows.Add(res);
                res = dt.NewRow();
                res["vis"] = "SI";
                res["visibile"] = "SI";
                dt.Rows.Add(res);
                res = dt.NewRow();
                res["vis"] = "NO";
                res["visibile"] = "NO";
                dt.Rows.Add(res);

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            return dt;
        }

        public DataTable caricaListini()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);

                // For each type, keeps the highest-id list that is visible and orderable and has a
                // name. A placeholder with id 0 and name "---" is then put at the top.
                sql = " select id,nome from listino where nome<>'' and id in(select max(id) from listino where visibile='SI' and ordinabile='SI' group by tipo) order by nome asc";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
                DataRow dr = dt.NewRow();
                dr["id"] = 0;
                dr["nome"] = "---";
                dt.Rows.InsertAt(dr, 0);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public DataTable dammi_listini(string tipo_listino_escluso)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Lists every price list, newest first. A non-empty type argument excludes that
                // type.
                sql = "select id,nome from listino where 1=1";
                if (!tipo_listino_escluso.Equals(""))
                {
                    sql = sql + " and tipo<>@tipo_escluso";
                }
                sql += " order by id desc";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.SelectCommand.Parameters.AddWithValue("@tipo_escluso", tipo_listino_escluso);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public DataTable cercaListini(String strNome, String strDa, String strA, String strVis, String strIdL, string tipo)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            // The first filter is joined with " where " and each later one with " and ", so any
            // mix of empty arguments gives valid SQL.
            string where = " where ";
            try
            {
                conn = new Connessione().connect_master(ip_server);

                sql = "select * from listino ";
                if (!strNome.Equals(""))
                {
                    sql = sql + where + " nome like @nome";
                    where = " and ";
                }
                if (!strDa.Equals("") && !strA.Equals(""))
                {
                    // With both dates given, a list matches when its start or its end falls in the
                    // range. With only one date, just the start or just the end is tested.
                    sql = sql + where + " ((dal>=@da and  dal<=@a) or (al>=@da and al<=@a))";
                    where = " and ";
                }
                else if (!strDa.Equals(""))
                {
                    sql = sql + where + " dal>=@da ";
                    where = " and ";
                }
                else if (!strA.Equals(""))
                {
                    sql = sql + where + " al<=@a ";
                    where = " and ";
                }
                // "TUTTI" or "" for visibility or type means no filter on that column.
                if (!strVis.Equals("") && !strVis.Equals("TUTTI"))
                {
                    sql = sql + where + " visibile=@vis";
                    where = " and ";
                }
                if (!strIdL.Equals(""))
                {
                    sql = sql + where + " id=@idl";
                    where = " and ";
                }
                if (!tipo.Equals("TUTTI") && !tipo.Equals(""))
                {
                    sql = sql + where + " tipo=@tipo";
                    where = " and ";
                }
                sql += " order by nome ";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.SelectCommand.Parameters.AddWithValue("@nome", "%" + strNome + "%");
                adapt.SelectCommand.Parameters.AddWithValue("@da", strDa);
                adapt.SelectCommand.Parameters.AddWithValue("@a", strA);
                adapt.SelectCommand.Parameters.AddWithValue("@vis", strVis);
                adapt.SelectCommand.Parameters.AddWithValue("@idl", strIdL);
                adapt.SelectCommand.Parameters.AddWithValue("@tipo", tipo);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }


        public DataTable caricaDettListino(String strIdL)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // All detail rows of one list. The overload below also filters by article code.
                sql = "select * from dett_listino where idList=@idl";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.SelectCommand.Parameters.AddWithValue("@idl", strIdL);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public DataTable caricaDettListino(String strIdL, String strCodArt)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                sql = "select * from dett_listino where idList=@idl and codice_kit=@codice";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.SelectCommand.Parameters.AddWithValue("@idl", strIdL);
                adapt.SelectCommand.Parameters.AddWithValue("@codice", strCodArt);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public void cancella_vecchi_listini(String newid, String tipo)
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            MySqlCommand comm = conn.CreateCommand();

            DataTable dt = new DataTable();
            // Every other list of the same type is moved to the history tables. Each one is
            // copied, then deleted from the live tables, and the delete is queued for the shops.
            string sql = "select id from listino where id<>" + newid + " and tipo='" + tipo.Replace("'", "''") + "'";
            MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
            adapt.Fill(dt);
            foreach (DataRow row in dt.Rows)
            {
                string id = row["id"]?.ToString() ?? "";
                // Any existing history copy with the same id is deleted first, so repeating the
                // move does not duplicate the header.
                sql = "delete from listino_old where id='" + id + "';insert into listino_old select * from listino where id='" + id + "'";
                comm.CommandText = sql;
                comm.ExecuteNonQuery();
                try
                {
                    // A failure while copying detail rows is ignored, and the live rows are
                    // deleted anyway.
                    sql = "insert into dett_listino_old select * from dett_listino where idlist='" + id + "'";
                    comm.CommandText = sql;
                    comm.ExecuteNonQuery();
                }
                catch (Exception ex)
                {

                }
                sql = "delete from listino where id='" + id + "';delete from dett_listino where idlist='" + id + "'";
                comm.CommandText = sql;
                comm.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
            conn.Close();
        }

        public String inserisciListino(String strNome, String strDal, String strAl, String strVis, bool ordinabile, string tipo, bool cancella_esistente, bool aggiorna_prezzi, string idOld, string negozi_selezionati)
        {
            MySqlConnection conn = null;
            string sql = "";
            string idList = "";
            string ordinabile_x = "SI";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                if (!ordinabile)
                {
                    ordinabile_x = "NO";
                }

                    // When requested, the old list and its details are deleted before the new
                    // header is inserted.
                    if (cancella_esistente) cancellaListino(idOld);
            
                sql = "insert into listino(negozi_selezionati,nome,dal,visibile,ordinabile,tipo,aggiorna_prezzi) values ('" + negozi_selezionati.Replace("'","''") + "','" + strNome.Replace("'", "''") + "','" + strDal + "','" + strVis + "','" + ordinabile_x + "','" + tipo + "'," + aggiorna_prezzi.ToString() + "); select last_insert_id()";
                MySqlCommand comm = new MySqlCommand(sql, conn);
                // The new id comes from last_insert_id in the same command. If anything fails, the
                // error is logged and "" is returned.
                idList = comm.ExecuteScalar().ToString();
                comm.Dispose();
                // The queued copy reinserts the header with the master's id but without
                // negozi_selezionati.
                sql = "delete from listino where id='" + idList + "';insert into listino(id,nome,dal,visibile,ordinabile,tipo,aggiorna_prezzi) values ('" + idList + "','" + strNome.Replace("'", "''") + "','" + strDal + "','" + strVis + "','" + ordinabile_x + "','" + tipo + "'," + aggiorna_prezzi.ToString() + ")";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql); //scrivo prima della chiusura in locale
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }             
           
            return idList;
        }

        public int inserisciDettListino(DataTable dtDett, bool bCambiaP)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;
            string sql = "";
            string sqlCampi = "";
            string sqlValori = "";
            long curr = 0;
            int iErr = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);

                dt.Columns.Add("sql");

                for (int i = 0; i < dtDett.Rows.Count; i++)
                {
                    int k = 0;
                    sql = "insert into dett_listino (";
                    sqlCampi = "";
                    // Column names are collected from every column except the last, skipping
                    // prezzo_old and descrizione_scontrino. The last column is always added,
                    // whatever its name.
                    for (k = 0; k < dtDett.Columns.Count - 1; k++)
                    {
                        if (!dtDett.Columns[k].ColumnName.Equals("prezzo_old") && !dtDett.Columns[k].ColumnName.Equals("descrizione_scontrino"))
                            sqlCampi = sqlCampi + dtDett.Columns[k].ColumnName + ",";
                    }
                    sqlCampi = sqlCampi + dtDett.Columns[k].ColumnName + ") ";

                    sql = sql + sqlCampi + "values (";
                    sqlValori = "";
                    for (k = 0; k < dtDett.Columns.Count - 1; k++)
                    {
                        if (!dtDett.Columns[k].ColumnName.Equals("prezzo_old") && !dtDett.Columns[k].ColumnName.Equals("descrizione_scontrino"))
                        {
                            string field = dtDett.Rows[i][k].ToString().Replace("'", "''");
                            // Commas in the values become dots so decimal values are read
                            // correctly. This also changes commas inside text fields.
                            field = field.Replace(",", ".");
                            sqlValori = sqlValori + "'" + field + "',";
                        }
                    }
                    sqlValori = sqlValori + "'" + dtDett.Rows[i][k].ToString().Replace("'", "''") + "') ";
                    sql += sqlValori;
                    curr = 0;
                    MySqlCommand comm = new MySqlCommand(sql, conn);
                    curr = comm.ExecuteNonQuery();
                    // Rows that insert nothing are counted as errors and returned. Successful
                    // statements are collected and queued for the shops in one call after the
                    // connection is closed.
                    if (curr == 0)
                    {
                        iErr++;
                    }
                    else
                    {
                        DataRow nuova = dt.NewRow();
                        nuova["sql"] = sql;
                        dt.Rows.Add(nuova);
                    }
                    comm.Dispose();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }

            new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(dt); //scrivo prima della chiusura in locale            
            
            return iErr;

        }


        /*Modifica listino*/
        public Boolean modificaListino(String strIdList, String strVis, string nome, bool ordinabile)
        {
            Boolean ret = false;
            MySqlConnection conn = null;
            string sql = "";
            int curr = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                string ordinabile_x = "SI";
                if (!ordinabile)
                {
                    ordinabile_x = "NO";
                }
                // Updates visibility, name and orderable flag on the master. Only when a row
                // changed is the same update queued for the shops.
                sql = "update listino set visibile='" + strVis + "',nome='" + nome.ToString().Replace("'", "''") + "',ordinabile='" + ordinabile_x + "' where id=" + strIdList;
                MySqlCommand comm = new MySqlCommand(sql, conn);
                curr = comm.ExecuteNonQuery();

                if (curr > 0)
                {
                    ret = true;
                }
                comm.Dispose();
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
                sql = "update listino set visibile='" + strVis + "',nome='" + nome.ToString().Replace("'", "''") + "',ordinabile='" + (ordinabile ? "SI" : "NO") + "' where id=" + strIdList;
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);         
            }
            return ret;
        }
        /*Cancella listino e i suoi dettagli*/
        public long cancellaListino(string strId)
        {
            MySqlConnection conn = null;
            string sql = "";
            long curr = 0, cancellati = 0;
            string sql_listino = "";
            MySqlTransaction trans=null;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Both deletes run inside a transaction. If either fails, the error is logged, the
                // transaction rolled back, and the exception rethrown.
                trans = conn.BeginTransaction();
                sql = "delete from listino where id='" + strId + "'";
                MySqlCommand comm = new MySqlCommand(sql, conn);
                cancellati = comm.ExecuteNonQuery();
                sql_listino = sql;

                sql = "delete from dett_listino where idList='" + strId + "'";
                comm = new MySqlCommand(sql, conn);
                curr = comm.ExecuteNonQuery();
                
                trans.Commit();
                comm.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                trans.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            // Both deletes are queued for the shops only when at least one row was removed.
            if (cancellati + curr > 0)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql_listino);
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
            }

            // The return value counts only the deleted detail rows, not the header row.
            return curr;
        }

        public DataTable caricaDatiArticolo(String strCodArt)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // The second version below returns the same columns plus blocca_cambio_prezzo.
                sql = "select Codice,CodiceBarre,Descrizione,iva,prezzo from articolo where Codice=@codice";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.SelectCommand.Parameters.AddWithValue("@codice", strCodArt);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public DataTable caricaDatiArticolo2(String strCodArt)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                sql = "select Codice,CodiceBarre,Descrizione,iva,prezzo,blocca_cambio_prezzo from articolo where Codice=@codice";
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, conn);
                adapt.SelectCommand.Parameters.AddWithValue("@codice", strCodArt);
                dt.Locale = CultureInfo.InvariantCulture;
                adapt.Fill(dt);
                adapt.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }
    }
}
