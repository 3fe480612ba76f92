/*
 * Synchronises a target between a web service and the master MySQL database: scarica_target
 * fetches a compressed DataSet, and salva_targetweb writes its premi, gruppi_target,
 * contributo_premio, articoli_premi, extragara and threshold tables. Rows are first written
 * carrying web ids, and join updates then turn those into internal ids. Instance fields carry
 * state between steps: prepara_tabella_associazioneid fills associazione_id and sets
 * id_premiointerno and premio_esistente, which every saver reads, so it must run for a premio
 * before that premio is saved. Statements meant for the shops collect in statement_daeseguire_new.
 * download_automatico drives scarica_target for automatic targets, and invia_target_web sends a
 * local target the other way.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using CompressData;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Holds the state of one download at a time. The per-table savers take no premio id as an
    /// argument; they all read id_premiointerno and associazione_id, so they must be called in the
    /// order salva_targetweb uses, after the premi row has been saved or looked up.
    /// </summary>
    public class target_web
    {
        /// <summary>
        /// Web service client shared by scarica_target, scarica_soglie_targetweb and
        /// invia_target_web; download_automatico creates a separate client so it can set its own
        /// Timeout.
        /// </summary>
        ws_target.IO_ZALROVIA obj_ws = new ws_target.IO_ZALROVIA();
        /// <summary>
        /// Internal premi.id of the premio currently being saved. prepara_tabella_associazioneid
        /// sets it for an existing premio, and salva_tabellapremi sets it from last_insert_id for a
        /// new one. Every saver filters its queries by it, so a stale value would write rows under
        /// the wrong premio.
        /// </summary>
        string id_premiointerno = "";
        /// <summary>
        /// Internal id of the main target (the PREMI row with a non-empty codice_target). It is
        /// copied once after that row is saved and stays fixed while id_premiointerno moves on to
        /// each sub-premio. salva_tabella_articolipremi needs it to map 'P' article codes onto the
        /// main target's groups.
        /// </summary>
        string id_targetinterno = "";
        /// <summary>
        /// Server address handed to Connessione().connect_master each time a method opens its own
        /// connection.
        /// </summary>
        string ip_server = "";
        /// <summary>
        /// Active shop list. Besides being passed to helper objects, it supplies the ragionesociale
        /// used in the error mail subjects of recupera_soglie and recupera_target_dipendenti, so it
        /// needs at least one row when those mails are sent.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Full shop list. salva_targetweb loops over it to write per-shop visibility updates
        /// (column numcodice), and download_automatico reads the azienda of its first row for the
        /// mails.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// True when a premi row with the current id_premioweb already exists locally. It selects
        /// update versus insert in salva_tabellapremi and decides whether the old-target recovery
        /// steps run in salva_targetweb.
        /// </summary>
        bool premio_esistente = false;
        /// <summary>
        /// SQL text queued for the shops. salva_targetweb seeds it with SET FOREIGN_KEY_CHECKS=0,
        /// salva_tabellapremi and promozioni.genera_insert_dapremio append to it, and it is
        /// replaced by a new list once written, so a count of 1 means nothing beyond the seed was
        /// queued.
        /// </summary>
        List<string> statement_daeseguire_new = new List<string>();
        /// <summary>
        /// Web-to-internal id map with columns WEB, INTERNO and TIPO, where TIPO is 'P' (premi),
        /// 'C' (contributo_premio), 'G' (gruppi_target) or 'A' (articoli_premi).
        /// prepara_tabella_associazioneid merges rows into it, and the shown code never clears it,
        /// so rows accumulate over every premio processed by the same instance.
        /// </summary>
        DataTable associazione_id = new DataTable();
        /// <summary>
        /// Web id of the target as passed to dammi_target; salva_tabellapremi stores it in
        /// premi.id_target_web for the main target and for every sub-premio.
        /// </summary>
        string id_targetweb = "";
        /// <summary>
        /// Web id of the premio being saved. It starts as the main target's web id and is
        /// reassigned to each sub-premio's id in the salva_targetweb loop, so every method reading
        /// it sees the premio in progress.
        /// </summary>
        string id_premioweb = "";
        /// <summary>
        /// SALVADANAI_TARGET table of the downloaded DataSet (column salvadanaio holds web
        /// piggy-bank ids). controlla_salvadanai_associati_correttamente and
        /// salva_tabella_articolipremisalvadanai read it.
        /// </summary>
        public DataTable salvadanai_deltarget = new DataTable();
        /// <summary>
        /// Piggy-bank id map supplied by the caller, with columns web, interno and
        /// id_tipologia_target. DataTable column lookup ignores case when only one column matches,
        /// which is why some code reads it as WEB/INTERNO and other code as web/interno.
        /// </summary>
        DataTable associazione_salvadanai = new DataTable();
        /// <summary>
        /// Rows of the enabled variants restricted to the target's tipologia. The code reads their
        /// pdv, variante, tipo ('V' for service weights, 'S' for thresholds), azienda and fte
        /// columns.
        /// </summary>
        DataTable varianti_target = new DataTable();
        /// <summary>
        /// Result of the last controlla_salvadanai_associati_correttamente run; scarica_target
        /// stops before saving anything when it is false.
        /// </summary>
        public bool salvadanai_associati_correttamente = true;
        
        /// <summary>
        /// Overwritten from each PREMI row in salva_tabellapremi and read by
        /// salva_tabella_gruppi_target, so the groups are handled with the value of the premio
        /// saved just before them.
        /// </summary>
        public bool soglie_fisse = true;
        Statement obj_statement = new Statement();

        /// <summary>
        /// Only stores the server address and the two shop lists; no connection is opened until a
        /// method needs one.
        /// </summary>
        public target_web(string ip_ser,DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_ser;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }


        /// <summary>
        /// Downloads one target and saves it, returning false without writing anything when a piggy
        /// bank in the target lacks a mapping for id_tipologia. The steps run in a fixed order:
        /// fields set, DataSet fetched, existing id map loaded for id_premioweb, DataSet unpacked,
        /// piggy banks checked, then salva_targetweb. download_automatico passes the web row's id
        /// as id_target and its id_premio as id_premioweb.
        /// </summary>
        public bool scarica_target(DataTable associazione_salvadanai,DataTable varianti_abilitate,string id_target, string id_premioweb, string id_tipologia,bool download_automatico)
        {
            
            this.associazione_salvadanai = associazione_salvadanai;
            // CopyToDataTable throws on an empty row array, so the match count is checked first;
            // with no matching variant an empty table is used, and the shop loop in
            // salva_targetweb checks Rows.Count before selecting from it.
            this.varianti_target = varianti_abilitate.Select("tipologia='" + id_tipologia + "'").Length > 0 ? varianti_abilitate.Select("tipologia='" + id_tipologia + "'").CopyToDataTable() : new DataTable();
            this.id_targetweb = id_target;
            this.id_premioweb = id_premioweb;
            // The service returns the target as a compressed byte array, unpacked two lines below.
            byte[] bytedataset = obj_ws.dammi_target("WS_PASSWORD_PLACEHOLDER", id_target);
            // Needs id_premioweb, assigned just above, since it looks up the local premi row by
            // that web id and sets premio_esistente and id_premiointerno for the save.
            prepara_tabella_associazioneid();
            
            DataSet dataset_targets = CompressData.CompressData.DecompressData(bytedataset);
            // When the DataSet has no tables, salvadanai_deltarget keeps its earlier value; on a
            // fresh instance that is an empty table, so the check below passes and salva_targetweb
            // then does nothing because it also requires tables.
            if (dataset_targets.Tables.Count > 0)
            {
                salvadanai_deltarget = dataset_targets.Tables["SALVADANAI_TARGET"];
            }
            // Must come after salvadanai_deltarget is set from this download, because it walks
            // that table.
            controlla_salvadanai_associati_correttamente(id_tipologia);
            if (salvadanai_associati_correttamente) 
            salva_targetweb(dataset_targets, false,download_automatico);
            else
                return false;
            // Reached only after salva_targetweb has run, so true means the save path was taken.
            return true;
        }

        public bool scarica_soglie_targetweb(string id_target)
        {
            DataTable soglie = new DataTable();
            soglie = obj_ws.dammi_soglie_target("WS_PASSWORD_PLACEHOLDER", id_target);
            
            if (soglie.Rows.Count > 0)
            {
                MySql.Data.MySqlClient.MySqlConnection connessione = new Connessione().connect_master(ip_server);
            
            }
            return true;
        }

        /// <summary>
        /// Resets the flag to true, then stops at the first piggy bank of the target that has no
        /// row in associazione_salvadanai with the same web id and the same id_tipologia_target.
        /// Example: target piggy banks 3 and 8 with mappings only for 3 under this tipologia gives
        /// false at 8. An empty salvadanai_deltarget leaves the flag true.
        /// </summary>
        private void controlla_salvadanai_associati_correttamente(string id_tipologia)
        {
            salvadanai_associati_correttamente = true;
            foreach (DataRow riga in salvadanai_deltarget.Rows)
            {
                string id_salvadanaio_web = riga["salvadanaio"]?.ToString() ?? "";
                DataRow[] filtro_associazione_salvadanai = associazione_salvadanai.Select("web='" + id_salvadanaio_web+"' and id_tipologia_target='"+id_tipologia+"'");
                if (filtro_associazione_salvadanai.Length == 0)
                {
                    salvadanai_associati_correttamente = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Builds associazione_id for the premio whose web id is id_premioweb. The premi lookup
        /// sets premio_esistente and id_premiointerno; only when the premio exists are its services
        /// (C), groups (G) and articles (A) loaded, each filtered by the internal premio id. The
        /// savers later look up a web id with its type here to choose update (found) or insert (not
        /// found).
        /// </summary>
        private void prepara_tabella_associazioneid()
        {
            MySqlConnection connessione = new Connessione().connect_master(ip_server);
            // WEB is cast to unsigned so all four queries yield the same column type, letting
            // Merge append them into one table.
            string query = "select cast(id_premio_web as unsigned) as WEB,id as INTERNO,'P' as TIPO from premi where id_premio_web=" + id_premioweb;
                DataTable associazione = new DataTable();
                MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
                adapter.Fill(associazione);
            if (associazione.Rows.Count > 0)
            {
                premio_esistente = true;
                // Taken from the first row if several premi rows share the web id.
                id_premiointerno = associazione.Rows[0]["INTERNO"]?.ToString() ?? "";
                // The first non-empty result defines the schema of associazione_id; later merges
                // add rows to the same WEB/INTERNO/TIPO columns.
                associazione_id.Merge(associazione);
            }
            else
            {
                premio_esistente = false;
                // Cleared so the savers do not carry on with a previous premio's internal id;
                // salva_tabellapremi fills it after its insert.
                id_premiointerno = "";
            }

            if (premio_esistente)
            {
                associazione = new DataTable();
                query = "select cast(id_contributopremio_web as unsigned) as WEB,id as INTERNO,'C' as TIPO from contributo_premio where id_premio=" + id_premiointerno;
                adapter = new MySqlDataAdapter(query, connessione);
                adapter.Fill(associazione);
                if (associazione.Rows.Count > 0)
                    associazione_id.Merge(associazione);

                associazione = new DataTable();
                // gruppi_target links to its premio through id_target, holding the internal premio
                // id, unlike the other tables, which use id_premio.
                query = "select cast(id_gruppitarget_web as unsigned) as WEB,id as INTERNO,'G' as TIPO from gruppi_target where id_target=" + id_premiointerno;
                adapter = new MySqlDataAdapter(query, connessione);
                adapter.Fill(associazione);

                if (associazione.Rows.Count > 0)
                    associazione_id.Merge(associazione);

                associazione = new DataTable();
                query = "select cast(id_articoli_premi_web as unsigned) as WEB,id as INTERNO,'A' as TIPO from articoli_premi where id_premio=" + id_premiointerno;
                adapter = new MySqlDataAdapter(query, connessione);
                adapter.Fill(associazione);
                if (associazione.Rows.Count > 0)
                    associazione_id.Merge(associazione);
            }
            
        }
        

        /// <summary>
        /// Writes a downloaded target into the master database. The main PREMI row is saved first,
        /// then its groups, services, articles, extragara rules and new-style thresholds; then data
        /// from an older target is carried over for new targets; then each sub-premio row (empty
        /// codice_target) gets its own row, services, articles and piggy-bank links. Queued shop
        /// statements and per-shop visibility updates are written last. The promozioni argument is
        /// not read in the shown body.
        /// </summary>
        public void salva_targetweb(DataSet target_web, bool promozioni,bool download_automatico)
        {
            string codice_target = "";
            string titolo = "";
            DataTable contributo_premio = new DataTable();
            DataTable articoli_premi = new DataTable();
            MySqlConnection connessione = new Connessione().connect_master(ip_server);
            MySqlCommand command = connessione.CreateCommand();
            // Foreign key checks are turned off for this session because child rows are first
            // written with web ids in their link columns and only later remapped to internal ids.
            // The same statement opens the shop queue so the replayed statements run under the
            // same setting.
            command.CommandText = "SET FOREIGN_KEY_CHECKS=0;";
            command.ExecuteNonQuery();
            statement_daeseguire_new.Add("SET FOREIGN_KEY_CHECKS=0;");
            //SALVIAMO TARGET
            if (target_web.Tables.Count > 0)
            {
                // PREMI holds the main target (non-empty codice_target) together with the
                // sub-premi tied to it; the main one must be saved first so id_premiointerno
                // points at it for the group and service saves.
                contributo_premio = target_web.Tables["PREMI"];
                if (contributo_premio.Rows.Count > 0)
                {
                    // Only the first row with a codice_target is saved as the main target; if none
                    // has one, the main-target saves below run with id_premiointerno as
                    // prepara_tabella_associazioneid left it.
                    DataRow[] target_righe = contributo_premio.Select("codice_target<>''");
                    if (target_righe.Length>0)
                    {
                        // Kept for recupera_salvadanai, which writes this code into piggy-bank
                        // links copied from the older target.
                        codice_target = target_righe[0]["codice_target"]?.ToString() ?? "";
                        salva_tabellapremi(connessione, target_righe[0],download_automatico);
                        // Captured now, because id_premiointerno is moved to each sub-premio later
                        // while salva_tabella_articolipremi still needs the main target's id.
                        id_targetinterno = id_premiointerno;
                    }

                    DataTable classificazioni_soglie = new DataTable();
                    classificazioni_soglie = target_web.Tables["CLASSIFICAZIONI_SOGLIE"];
                    DataTable gruppi_target = new DataTable();
                    DataTable soglie_target = new DataTable();
                    DataTable soglie_target2 = new DataTable();
                    DataTable valenza_servizi2 = new DataTable();
                    gruppi_target = target_web.Tables["GRUPPI_TARGET"];
                    soglie_target = target_web.Tables["SOGLIE_TARGET"];
                    // A non-empty SOGLIE_TARGET_NEW selects the new threshold model:
                    // salva_tabella_gruppi_target skips its per-variant threshold copying, and
                    // aggiorna_soglie_target_new runs below.
                    soglie_target2 = target_web.Tables["SOGLIE_TARGET_NEW"];
                    valenza_servizi2 = target_web.Tables["VALENZA_SERVIZI_NEW"];
                    //FILTRO SOLO I GRUPPI DEL TARGET
                    DataRow[] gruppi_righe = gruppi_target.Select("id_target='" + id_premioweb + "'");
                    // Groups go before services and articles, because the join updates in those
                    // savers turn web group ids into internal ones and need these gruppi_target
                    // rows to exist.
                    salva_tabella_gruppi_target(connessione, gruppi_righe, soglie_target, soglie_target2.Rows.Count>0);

                    DataTable contributo_premi = new DataTable();
                    contributo_premi = target_web.Tables["CONTRIBUTO_PREMI"];
                    // The downloaded CONTRIBUTO_PREMI table links services to premi by web id, so
                    // only the main target's services are picked now; the sub-premi loop picks its
                    // own later.
                    DataRow[] contributo_righe = contributo_premi.Select("id_premio='" + id_premioweb + "'");
                    DataTable valenza_servizi = new DataTable();
                    valenza_servizi = target_web.Tables["VALENZA_SERVIZI"];
                    // false keeps services that the download did not make visible again;
                    // VALENZA_SERVIZI is passed so per-shop weights are rebuilt for the main
                    // target only.
                    salva_tabella_contributo_premio(connessione, contributo_righe, false, valenza_servizi);

                    //A QUESTO PUNTO SALVIAMO ARTICOLI PREMIO
                    DataTable articoli_premio = new DataTable();
                    articoli_premio = target_web.Tables["ARTICOLI_PREMI"];

                    DataRow[] articolipremi_righe = articoli_premio.Select("id_premio='" + id_premioweb + "'");
                    // Runs after services so its join update can turn each article's web
                    // id_contributo into the internal service id.
                    salva_tabella_articolipremi(connessione, articolipremi_righe, false);
                    //extragare
                    DataTable tar_extragara = new DataTable();
                    DataTable tar_extragaradettagli = new DataTable();
                    tar_extragara = target_web.Tables["EXTRAGARA"];
                    tar_extragaradettagli = target_web.Tables["EXTRAGARA_DETTAGLI"];
                    // Runs after groups and services, because its final updates join extragara
                    // rows and details to gruppi_target, contributo_premio and premi by web id.
                    salva_extragara(connessione, tar_extragara, tar_extragaradettagli);
                    
                    if (soglie_target2.Rows.Count>0)
                    {
                        // The id passed is the internal premio id; aggiorna_soglie_target_new uses
                        // it as the target key for classifications, web thresholds and service
                        // weights.
                        aggiorna_soglie_target_new(connessione, soglie_target2, id_premiointerno, classificazioni_soglie, valenza_servizi2);
                    }

                    DataTable associazione_target = new DataTable();
                    associazione_target = target_web.Tables["ASSOCIAZIONE_TARGET"];
                    // Saved before the sub-premi loop reassigns id_premiointerno, so the later
                    // recovery calls still refer to the main target.
                    string idpromozione_new = id_premiointerno;

                    // Full threshold recovery from the older target runs only for a new target
                    // without new-style thresholds; otherwise only dependent thresholds are
                    // recovered. Example: existing target → recupera_soglie(..., true); new target
                    // with SOGLIE_TARGET_NEW rows → also true; new target without them → false.
                    if (!premio_esistente && soglie_target2.Rows.Count==0)
                    {
                        if (associazione_target.Rows.Count > 0)
                        {
                            recupera_soglie(idpromozione_new, connessione, associazione_target,false);
                        }
                    }
                    else
                    {
                        if (associazione_target.Rows.Count>0)
                             recupera_soglie(idpromozione_new, connessione, associazione_target,true);
                    }

                    // Email settings, automatic download flag and article data flags are copied
                    // from the older target only when the target row was just inserted, so an
                    // update never overwrites local settings.
                    if (!premio_esistente)
                    {
                        if (associazione_target.Rows.Count > 0)
                        {
                            recupera_info_target_vecchio(connessione, associazione_target);
                        }
                    }
                    promozioni promo_obj = new promozioni(ip_server, elenco_negozi, elenco_negozi_tutti);
                    // Appends to statement_daeseguire_new by ref the shop statements promozioni
                    // builds from the saved premio; true marks the call for the main target, false
                    // is used for sub-premi.
                    promo_obj.genera_insert_dapremio(connessione, id_premiointerno,true, ref statement_daeseguire_new);
                    DataTable articoli_premi_salvadanai = new DataTable();
                    articoli_premi_salvadanai = target_web.Tables["ARTICOLI_PREMI_SALVADANAI"];
                    // Sub-premi are the PREMI rows without a codice_target. Each is handled like a
                    // separate premio: its web id becomes id_premioweb,
                    // prepara_tabella_associazioneid reloads its id map and existence flag, and
                    // the savers then work on its internal id.
                    DataRow[] tratta_dati_target = target_web.Tables["PREMI"].Select("codice_target=''");
                    foreach (DataRow target in tratta_dati_target)
                    {
                        id_premioweb = target["id"]?.ToString() ?? "";
                        prepara_tabella_associazioneid();
                        // With premio_esistente now reflecting this sub-premio, it is inserted or
                        // updated, and a new insert moves id_premiointerno to its new id.
                        salva_tabellapremi(connessione, target,download_automatico);
                        contributo_righe = contributo_premi.Select("id_premio='" + id_premioweb + "'");
                        
                        // true deletes the sub-premio's services left invisible after the upsert;
                        // an empty weight table skips the per-shop weight handling.
                        salva_tabella_contributo_premio(connessione, contributo_righe,true, new DataTable());
                        articolipremi_righe = articoli_premio.Select("id_premio='" + id_premioweb + "'");
                        salva_tabella_articolipremi(connessione, articolipremi_righe, true);
                        // Runs after the articles so that articoli_premi already holds this
                        // sub-premio's internal article ids and their web ids to match against.
                        salva_tabella_articolipremisalvadanai(connessione, articoli_premi_salvadanai);
                        // Renumbers locally added option articles so their steps follow the steps
                        // that came from the web.
                        sistema_step_personalizzati(connessione);

                        if (!premio_esistente)
                        {
                            if (associazione_target.Rows.Count > 0)
                            {
                                // Uses the main target's codice_target to replace target codes in
                                // piggy-bank links copied from the older premio.
                                recupera_salvadanai(id_premioweb, connessione, associazione_target, codice_target);
                            }
                        }
                       
                        new promozioni(ip_server, elenco_negozi, elenco_negozi_tutti).genera_insert_dapremio(connessione, id_premiointerno, false, ref statement_daeseguire_new);

                    }

                    // premio_esistente now holds the value set for the last row processed: the
                    // last sub-premio when the loop ran, otherwise the main target.
                    if (!premio_esistente)
                    {
                        recupera_export_cliente(idpromozione_new, connessione, associazione_target);

                    }
                    // The master connection is closed before the shop files are written;
                    // DB_Utility is given the server and shop list separately.
                    connessione.Close();
                    #region TEST
                    
                    //qui scrivo anche i file delle soglie e delle varianti
                    if (statement_daeseguire_new.Count>1)
                    {
                        DB_Utility dbutility_obj = new DB_Utility(ip_server, elenco_negozi_tutti);
                        // The block is tagged with the current id_premioweb, which after the loop
                        // is the last sub-premio's web id if any sub-premio exists.
                        dbutility_obj.scrivi_blocco_sqlcodificato(statement_daeseguire_new, "$TARGET_WEB;" + id_premioweb + "$", "TARGET_WEB",id_premioweb);
                        statement_daeseguire_new = new List<string>();
                        foreach (DataRow pvd in elenco_negozi_tutti.Rows)
                        {
                            string pdv = pvd["numcodice"]?.ToString() ?? "";
                            // Shops are matched to the variant list by their numcodice; with no
                            // variants at all every shop takes the else branch.
                            DataRow[] pdv_abilitato = varianti_target.Rows.Count > 0 ? varianti_target.Select("pdv='" + pdv + "'"):null;

                            if (pdv_abilitato != null && pdv_abilitato.Length>0)
                            {
                                
                                // For an enabled shop every PREMI row becomes visualizzato=1, with
                                // visibile='SI' only for rows that have a codice_target. Example:
                                // main target 10 and sub-premio 11 give id_premio_web 10 → SI and
                                // 11 → NO.
                                foreach(DataRow riga in contributo_premio.Rows)
                                {
                                    string codice_target_premio = riga["codice_target"]?.ToString() ?? "";
                                    //qui faccio l'update se il premio è visibile a seconda della variante
                                    string id_premio_local = riga["id"]?.ToString() ?? "";
                                    string sql_update = "update premi set visualizzato=1,visibile='NO' where id_premio_web=" + id_premio_local;
                                    if (!codice_target_premio.Equals(""))
                                        sql_update = "update premi set visualizzato=1,visibile='SI' where id_premio_web=" + id_premio_local;
                                    dbutility_obj.scriviSqlInLocale(sql_update, pdv);
                                }
                            }
                            else
                            {
                                // Shops outside the variant list get every PREMI row with
                                // visualizzato=0 and visibile='NO'.
                                foreach(DataRow riga in contributo_premio.Rows)
                                {
                                    string id_premio_local = riga["id"]?.ToString() ?? "";
                                    string sql_update = "update premi set visualizzato=0,visibile='NO' where id_premio_web=" + id_premio_local;
                                    dbutility_obj.scriviSqlInLocale(sql_update, pdv);
                                }
                            }
                        }
                    }
                    #endregion

                }
            }
            
        }

        /// <summary>
        /// Runs the automatic update. It lists local targets (via target.get_target_2), asks the
        /// service for active targets, marks in the dacancellare column those that need no
        /// download, and calls scarica_target for the rest. Any exception inside the try is
        /// reported by mail and console, and a success mail is sent only when at least one
        /// scarica_target returned true.
        /// </summary>
        public void download_automatico()
        {
            bool  aggiornato = false;
            target obj = new target( ip_server, elenco_negozi, elenco_negozi_tutti );
            DataTable targets = obj.get_target_2();
            // Nothing is contacted unless at least one local target has download_automatico set to
            // 1.
            DataRow[] filtro = targets.Select("download_automatico='1'");
            if (filtro.Length > 0)
            {
                ws_target.IO_ZALROVIA obj_target = new ws_target.IO_ZALROVIA();
                obj_target.Timeout = 1000;
                try
                {
                    // This later value is the timeout in effect for the dammi_target_attivi call
                    // below.
                    obj_target.Timeout = 100000;
                    DataTable targets_disponibili;
                    targets_disponibili = targets_disponibili = obj_target.dammi_target_attivi(0, true, "WS_PASSWORD_PLACEHOLDER");
                    // Flag column added to the downloaded table: 0 means download, 1 means skip.
                    targets_disponibili.Columns.Add("dacancellare"); //per sapere se processare la riga o meno
                    foreach (DataRow riga in targets_disponibili.Rows) riga["dacancellare"] = 0;
                    if (targets_disponibili.Rows.Count > 0)
                    {
                        foreach (DataRow riga in targets_disponibili.Rows)
                        {
                            string id_premio_new = riga["id_premio"].ToString();
                            string id_premio_old = riga["id_premio_old"].ToString();
                            string versione_web = riga["versione_web"].ToString();
                            string id_tipologia = riga["id_tipologia"].ToString();
                            string titolo = riga["titolo"].ToString();
                            Console.WriteLine("CONTROLLO IL TARGET " + titolo);
                            //CONTROLLO SE HO GIA' SCARICATO IL TARGET
                            DataRow[] filtro_target_scaricato = targets.Select("id_premio_web='" + id_premio_new + "'");
                            if (filtro_target_scaricato.Length > 0)
                            {
                                string download_auto = filtro_target_scaricato[0]["download_automatico"]?.ToString() ?? "";
                                string versione_scarico = filtro_target_scaricato[0]["versione_web"]?.ToString() ?? "";
                                if (versione_web.Equals(versione_scarico) || download_auto.Equals("0"))
                                {
                                    riga["dacancellare"] = 1;
                                    Console.WriteLine("TARGET GIA' SCARICATO O DOWNLOAD AUTOMATICO NON SETTATO");
                                }

                            }
                            else
                            {
                                //controllo se il premio è del vecchio drogheria
                                if (!id_premio_old.Equals(""))
                                {
                                    bool processa = true;
                                    DataRow[] filtro_old = targets.Select("id_premio_web='" + id_premio_old + "'");
                                    if (filtro_old.Length > 0 && filtro_old[0]["download_automatico"].ToString().Equals("1"))
                                    {
                                        //ok premio da processare
                                    }
                                    else
                                    {
                                        riga["dacancellare"] = 1;
                                        Console.WriteLine("TARGET GIA' SCARICATO O DOWNLOAD AUTOMATICO NON SETTATO");
                                    }
                                }
                            }
                        }

                        // If every row is flagged the method returns early, so no success mail is
                        // sent.
                        if (targets_disponibili.Select("dacancellare=0").Length > 0)
                        {
                            configurazioni conf_obj = new configurazioni(ip_server, null, null);
                            //ORA DEVO SCARICARE I DATI DELLE CLASSIFICAZIONI/SALVADANAI/VARIANTI ABILITATI
                            DataTable salvadanai_provvigioni = conf_obj.dammi_salvadanai_abilitati_targetweb();
                            DataTable varianti_abilitate = conf_obj.dammi_varianti_abilitati_targetweb();
                            targets_disponibili = targets_disponibili.Select("dacancellare=0").CopyToDataTable();
                            foreach (DataRow riga in targets_disponibili.Rows)
                            {
                                // id identifies the target for dammi_target, while id_premio is
                                // the premio web id used to find and save the local premi row.
                                string id_premio_new = riga["id"].ToString();
                                string id_premio_promo_new = riga["id_premio"].ToString();
                                string id_tipologia = riga["id_tipologia"].ToString();
                                string titolo = riga["titolo"].ToString();
                                Console.WriteLine("AGGIORNAMENTO IN CORSO (" + titolo + ")");
                                // Sets aggiornato only on success; a target refused for missing
                                // piggy-bank mappings logs completion but does not count.
                                if (scarica_target(salvadanai_provvigioni, varianti_abilitate, id_premio_new, id_premio_promo_new, id_tipologia,true))
                                    aggiornato = true;
                                Console.WriteLine("AGGIORNAMENTO TERMINATO (" + titolo + ")");
                            }
                        }
                        else return;
                    }
                    else
                    {
                        Console.WriteLine("NESSUN TARGET ATTIVO");
                    }
                }
                catch (Exception err)
                {
                    Console.WriteLine("ERRORE " + err.Message);
                    email e = new email();
                    // Reads the first row of elenco_negozi_tutti for the company name.
                    e.sendMail("software@vendor.example", elenco_negozi_tutti.Rows[0]["azienda"]?.ToString() ?? "", "syncro@vendor.example;software@vendor.example", "ERRORE DOWNLOAD TARGET AUTOMATICO ", "ECCEZIONE " + err.Message, null, "");
                }
            }
            else
                Console.WriteLine("NESSUN TARGET CONFIGURATO PER IL DOWNLOAD AUTOMATICO");
            // Reached after the try/catch, so targets updated before an exception still produce
            // the success mail.
            if (aggiornato)
            {
                email e = new email();
                e.sendMail("software@vendor.example", "ZALROVIA", "syncro@vendor.example;software@vendor.example",  " "+ elenco_negozi_tutti.Rows[0]["azienda"]?.ToString() + " DOWNLOAD TARGET AUTOMATICO OK", "DOWNLOAD TARGET ESEGUITO CON SUCCESSO", null, "");
            }
        }

        /// <summary>
        /// Renumbers locally added option articles (is_opzione=1, web id 0) so their steps come
        /// right after the highest step coming from the web for the same service. Example: web max
        /// step 3, local min step 7 → shift 7-4=3 so 7→4, 8→5; local min 2 → shift -2 so step-(-2)
        /// gives 2→4. With no web options the max stays 0 and local steps start at 1.
        /// </summary>
        private void sistema_step_personalizzati(MySqlConnection connessione)
        {
            DataTable articoli = new DataTable();
            // Only services of the current premio that have at least one local option article with
            // a positive step are visited.
            string query= "select distinct id_contributo from articoli_premi where id_premio=" + id_premiointerno + " and is_opzione=1 and step>0 and id_articoli_premi_web=0";
            MySqlDataAdapter adapter_articoli = new MySqlDataAdapter(query, connessione);
            adapter_articoli.Fill(articoli);
            foreach (DataRow riga in articoli.Rows)
            {
                string id_contributo = riga["id_contributo"]?.ToString() ?? "";
                int step_web=0;
                int step_new=0;
                query = "select max(step) as step from articoli_premi where id_contributo=" + id_contributo + " and id_articoli_premi_web>0 and is_opzione=1";
                MySqlCommand cmd = connessione.CreateCommand();
                cmd.CommandText = query;
                MySqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // max(step) is NULL when the service has no web option articles, which leaves
                    // step_web at 0.
                    if (dr["step"] != DBNull.Value)
                        step_web = Convert.ToInt32(dr["step"]);
                }
                dr.Close();

                query = "select min(step) as step from articoli_premi where id_contributo=" + id_contributo + " and id_articoli_premi_web=0 and is_opzione=1";
                cmd = connessione.CreateCommand();
                cmd.CommandText = query;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // The outer query found at least one local option row for this service, so
                    // min(step) is not NULL here.
                    step_new = Convert.ToInt32(dr["step"]);
                }
                dr.Close();


                if (step_new>0)
                {
                    int nuovo_numstep = step_web + 1;
                    int step_aggiornamento = step_new - nuovo_numstep;

                    // A zero shift means the local steps already start right after the web ones.
                    if (step_aggiornamento != 0)
                    {
                        // Moves all local option steps of the service by the same amount, keeping
                        // their relative order.
                        query = "update articoli_premi set step=step-" + step_aggiornamento.ToString() + " where id_contributo=" + id_contributo + " and id_articoli_premi_web=0 and is_opzione=1";
                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();
                    }
                    
                }
            }

        }

        /// <summary>
        /// Inserts one row into tabella_target_web_log with the internal id, the web id and now().
        /// It replaces the caller's CommandText, so callers set CommandText again before the next
        /// command.
        /// </summary>
        private void scrivi_log(string tipo,string id_web,string id_interno,MySqlCommand command)
        {
            List<Statement> statements_log_aggiornamnentoinfo = new List<Statement>();
            statements_log_aggiornamnentoinfo.Add(new Statement(id_interno, "id_interno", typeof(string)));
            statements_log_aggiornamnentoinfo.Add(new Statement(id_web, "id_web", typeof(string)));
            statements_log_aggiornamnentoinfo.Add(new Statement("now()", "data_aggiornamento", typeof(DateTime)));
            string query = new Statement().crea_insert("tabella_target_web_log", statements_log_aggiornamnentoinfo);
            command.CommandText = query;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Syncs the classification thresholds of one target key. Local rows whose id_web no longer
        /// appears in the download are deleted and their id is cleared from slots p1..p5 of the
        /// enabled classifications; downloaded rows with no local id_web are inserted. Rows present
        /// on both sides are left untouched. The downloaded id column holds the web id, stored
        /// locally in id_web.
        /// </summary>
        private void salva_tabella_classificazioni_soglie(MySqlConnection connessione, DataTable dt_classificazioni,string id_target)
        {
            //SE LA CONNESSIONE E' CHIUSA LA RIAPRO
            if (connessione ==null)
                connessione = new Connessione().connect_master(ip_server);
            //PRENDO LE CLASSIFICAZIONI GIA' PRESENTI CON LA STRUCTURE
            DataTable dt_classificazioni_old = new DataTable();
            string query = "select * from tabella_target_web_classificazione_soglie where id_tipologia_target=" + id_target;
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(dt_classificazioni_old);

            MySqlCommand command = connessione.CreateCommand();
            foreach (DataRow riga in dt_classificazioni_old.Rows)
            {
                string id_web_vecchio = riga["id"]?.ToString() ?? "";
                string id_web = riga["id_web"]?.ToString() ?? "";
                // A local classification survives only if some downloaded row has id equal to its
                // id_web.
                DataRow[] filtro_classificazioni = dt_classificazioni.Select("id='" + id_web + "'");
                if (filtro_classificazioni.Length == 0) //le classificazioni sono state cancellate nel web
                {
                    // After the delete, the five updates clear whichever slot held the removed
                    // local id, so enabled classifications never point to a missing row.
                    string query_delete = "delete from tabella_target_web_classificazione_soglie where id_tipologia_target=" + id_target+" and id="+ id_web_vecchio;
                    command.CommandText = query_delete;
                    command.ExecuteNonQuery();
                    query_delete = "update tabella_targetweb_classificazioni_abilitate set p1=null,descrizione_p1=null where p1=" + id_web_vecchio + " and id_target=" + id_target;
                    command.CommandText = query_delete;
                    command.ExecuteNonQuery();
                    query_delete = "update tabella_targetweb_classificazioni_abilitate set p2=null,descrizione_p2=null where p2=" + id_web_vecchio + " and id_target=" + id_target;
                    command.CommandText = query_delete;
                    command.ExecuteNonQuery();
                    query_delete = "update tabella_targetweb_classificazioni_abilitate set p3=null,descrizione_p3=null where p3=" + id_web_vecchio + " and id_target=" + id_target;
                    command.CommandText = query_delete;
                    command.ExecuteNonQuery();
                    query_delete = "update tabella_targetweb_classificazioni_abilitate set p4=null,descrizione_p4=null where p4=" + id_web_vecchio + " and id_target=" + id_target;
                    command.CommandText = query_delete;
                    command.ExecuteNonQuery();
                    query_delete = "update tabella_targetweb_classificazioni_abilitate set p5=null,descrizione_p5=null where p5=" + id_web_vecchio + " and id_target=" + id_target;
                    command.CommandText = query_delete;
                    command.ExecuteNonQuery();

                }
            }

            foreach (DataRow riga in dt_classificazioni.Rows)
            {
                string id_web = riga["id"]?.ToString() ?? "";

                DataRow[] filtro_classificazioni = null;
                // With no local rows every downloaded classification counts as new and no Select
                // is run.
                if (dt_classificazioni_old.Rows.Count > 0)
                    filtro_classificazioni = dt_classificazioni_old.Select("id_web='" + id_web + "'");
                //se non ho filtro vuol dire che questa classificazioni è nuova
                if (filtro_classificazioni == null || filtro_classificazioni.Length==0)
                {
                    // Single quotes are doubled because these values go inside quoted SQL
                    // literals.
                    string tipo_classificazione= riga["tipo"].ToString().Replace("'","''") ?? "";
                    string descrizione = riga["descrizione"].ToString().Replace("'", "''") ?? "";
                    string posizione = riga["posizione"].ToString().Replace("'", "''") ?? "";
                    string query_insert = "insert into tabella_target_web_classificazione_soglie(id_tipologia_target,tipo,descrizione,posizione,id_web) value(" + id_target + ",'" + tipo_classificazione + "','" + descrizione + "','" + posizione + "'," + id_web + ");";
                    command.CommandText = query_insert;
                    command.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Writes one PREMI row to premi. A new premio is inserted and its id becomes
        /// id_premiointerno; an existing one is updated by id_premiointerno. id_target_web and
        /// id_premio_web come from the instance fields, not the row, which is why callers set
        /// id_premioweb first. soglie_fisse is stored in the field for salva_tabella_gruppi_target.
        /// </summary>
        private void salva_tabellapremi(MySqlConnection connessione, DataRow premio,bool download_automatico)
        {
            string titolo = premio["titolo"]?.ToString() ?? "";
            string contributo = premio["contributo"]?.ToString() ?? "";
            string visibile_target = premio["visibile"]?.ToString() ?? "";
            string datadal = premio["data_dal"]?.ToString() ?? "";
            string dataal = premio["data_al"]?.ToString() ?? "";
            string promomese = premio["promo_mese"]?.ToString() ?? "";
            string target = premio["target"]?.ToString() ?? "";
            string codice_target = premio["codice_target"]?.ToString() ?? "";
            string data_inizio = premio["data_inizio"]?.ToString() ?? "";
            string visualizzato = premio["visualizzato"]?.ToString() ?? "";
            string id_premiowww = premio["id_promo_web"]?.ToString() ?? "";
            string tipo_soglia = premio["tipo_soglia"]?.ToString() ?? "";
            string id_operatore = premio["id_operatore"]?.ToString() ?? "";
            string versione = premio["versione_web"]?.ToString() ?? "";
            soglie_fisse = Convert.ToBoolean(premio["soglie_fisse"]);
            // Every downloaded premio is stored with visibile_pdv 1.
            string visibilepdv = "1";

            List<Statement> lista_campi_e_valori = new List<Statement>();
            lista_campi_e_valori.Add(new Statement(titolo, "titolo", typeof(string)));
            lista_campi_e_valori.Add(new Statement(contributo, "contributo", typeof(string)));
            lista_campi_e_valori.Add(new Statement(visibile_target, "visibile", typeof(string)));
            lista_campi_e_valori.Add(new Statement(datadal, "data_dal", typeof(DateTime)));
            lista_campi_e_valori.Add(new Statement(dataal, "data_al", typeof(DateTime)));
            lista_campi_e_valori.Add(new Statement(promomese, "promo_mese", typeof(string)));
            lista_campi_e_valori.Add(new Statement(target, "target", typeof(string)));
            lista_campi_e_valori.Add(new Statement(codice_target, "codice_target", typeof(string)));
            lista_campi_e_valori.Add(new Statement(data_inizio, "data_inizio", typeof(DateTime)));
            lista_campi_e_valori.Add(new Statement(visualizzato, "visualizzato", typeof(string)));
            lista_campi_e_valori.Add(new Statement(tipo_soglia, "tipo_soglia", typeof(string)));
            lista_campi_e_valori.Add(new Statement(visibilepdv, "visibile_pdv", typeof(string)));
            lista_campi_e_valori.Add(new Statement(id_targetweb, "id_target_web", typeof(string)));
            lista_campi_e_valori.Add(new Statement(id_premioweb, "id_premio_web", typeof(string)));
            lista_campi_e_valori.Add(new Statement(id_operatore, "id_operatore", typeof(string)));
            lista_campi_e_valori.Add(new Statement(versione, "versione_web", typeof(string)));
            lista_campi_e_valori.Add(new Statement(soglie_fisse.ToString() ?? "", "soglie_fisse",typeof(bool)));

            MySqlCommand command = connessione.CreateCommand();

            if (!premio_esistente)
            {
                // download_automatico is written only on insert, so updates keep the local
                // setting.
                lista_campi_e_valori.Add(new Statement(download_automatico.ToString() ?? "", "download_automatico", typeof(bool)));
                string query = new Statement().crea_insert("premi", lista_campi_e_valori);
                command.CommandText = query + ";select last_insert_id()";
                // The insert and select last_insert_id run as one command text, so ExecuteScalar
                // returns the new premi id.
                string id_premio_m = command.ExecuteScalar().ToString();
                lista_campi_e_valori.Add(new Statement(id_premio_m, "id", typeof(string)));
                query = new Statement().crea_insert("premi", lista_campi_e_valori);
                // The queued shop statement deletes any row with that id and re-inserts it with
                // the explicit id, so shops hold the same id as the master. Example: new id 42 →
                // "delete from premi where id=42;" followed by an insert that includes id 42.
                query = "delete from premi where id=" + id_premio_m + ";" + query;
                statement_daeseguire_new.Add(query);
                id_premiointerno = id_premio_m;

                if (!codice_target.Equals(""))
                {
                    // A target code gets a matching articolo and magazzino row; insert ignore
                    // leaves an existing code as it is, so repeated downloads do not fail on
                    // duplicates. Both statements are also queued for the shops.
                    query = "insert ignore into articolo(codice,target,descrizione,vendita,scontrino,check_dispo,data_creazione) values('" + MySqlHelper.EscapeString(codice_target) + "',1,'" + MySqlHelper.EscapeString(titolo) + "','NO','NO',0,now());";
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                    statement_daeseguire_new.Add(query);
                    query = "   insert ignore into magazzino(codice) values('" + MySqlHelper.EscapeString(codice_target) + "')";
                    //AGGIORNO MAGAZZINO E ARTICOLO IN LOCALE
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                    statement_daeseguire_new.Add(query);
                }

            }
            else
            {
                // The update path queues only the update statement for the shops.
                string query = new Statement().crea_update("premi", lista_campi_e_valori);
                query = query + " where id=" + id_premiointerno+"";
                command.CommandText = query;
                command.ExecuteNonQuery();
                statement_daeseguire_new.Add(query);
            }


        }

        /// <summary>
        /// Upserts the services of the current premio. All its services are first marked
        /// visibile=0; each downloaded row then overwrites visibile with its own value and is
        /// matched to an internal row through associazione_id type 'C'. Join updates finally turn
        /// web group and linked-service ids into internal ones, and with cancella_nonvisibili the
        /// rows still at visibile=0 are deleted.
        /// </summary>
        private void salva_tabella_contributo_premio(MySqlConnection connessione, DataRow[] contributo_premio, bool cancella_nonvisibili, DataTable valenza_servizi)
        {
            MySqlCommand command = connessione.CreateCommand();
            string query = "update contributo_premio set visibile=0 where id_premio=" + id_premiointerno;
            command.CommandText = query;
            command.ExecuteNonQuery();
            
            foreach (DataRow riga in contributo_premio)
            {
                string id_servizio_web = riga["id"]?.ToString() ?? "";
                string id_servizioimteno = "";
                if (associazione_id.Rows.Count>0)
                {
                    // The filter column tipo matches TIPO because DataTable column names are
                    // looked up without case.
                    DataRow[] filtro_associazione = associazione_id.Select("WEB='"+id_servizio_web+"' and tipo='C'");
                    if (filtro_associazione.Length>0)
                    {
                        id_servizioimteno= filtro_associazione[0]["INTERNO"]?.ToString() ?? "";
                    }
                }

                List<Statement> lista_campi_e_valori = new List<Statement>();
                lista_campi_e_valori.Add(new Statement(id_premiointerno, "id_premio", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["titolo"]?.ToString() ?? "", "titolo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["valore"]?.ToString() ?? "", "valore", typeof(decimal)));
                lista_campi_e_valori.Add(new Statement(riga["soglia"]?.ToString() ?? "", "soglia", typeof(decimal)));
                lista_campi_e_valori.Add(new Statement(riga["gruppo"]?.ToString() ?? "", "gruppo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["idgruppo"]?.ToString() ?? "", "idgruppo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["scontrino"]?.ToString() ?? "", "scontrino", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["vendita"]?.ToString() ?? "", "vendita", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["imei"]?.ToString() ?? "", "imei", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["numtel"]?.ToString() ?? "", "numtel", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["fatturads"]?.ToString() ?? "", "fatturads", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["prezzo"]?.ToString() ?? "", "prezzo", typeof(decimal)));
                lista_campi_e_valori.Add(new Statement(riga["visibile"]?.ToString() ?? "", "visibile", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["valenza"]?.ToString() ?? "", "valenza", typeof(decimal)));
                lista_campi_e_valori.Add(new Statement(riga["id_sottopromo_web"]?.ToString() ?? "", "id_sottopromo_web", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["data_promo_web"]?.ToString() ?? "", "data_promo_web", typeof(DateTime)));
                lista_campi_e_valori.Add(new Statement(riga["canone"]?.ToString() ?? "", "canone", typeof(decimal)));
                lista_campi_e_valori.Add(new Statement(riga["valenza_compenso"]?.ToString() ?? "", "valenza_compenso", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["emetti_ddt"]?.ToString() ?? "", "emetti_ddt", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["id_servizio_collegato"]?.ToString() ?? "", "id_servizio_collegato", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["pagamento_tre"]?.ToString() ?? "", "pagamento_tre", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["abilita_serv_collegato"]?.ToString() ?? "", "abilita_serv_collegato", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["abilita_art_collegato"]?.ToString() ?? "", "abilita_art_collegato", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["peso_percentuale"]?.ToString() ?? "", "peso_percentuale", typeof(decimal)));
                lista_campi_e_valori.Add(new Statement(id_servizio_web, "id_contributopremio_web", typeof(string)));
                bool insert = false;
                // punti and punti_dipendente are written only on insert, so local values on
                // existing services are not overwritten by the download.
                if (id_servizioimteno.Equals(""))
                {
                    lista_campi_e_valori.Add(new Statement(riga["punti"]?.ToString() ?? "","punti",typeof(decimal)));
                    lista_campi_e_valori.Add(new Statement(riga["punti_dipendente"]?.ToString() ?? "", "punti_dipendente", typeof(decimal)));
                    insert = true;
                    string query_tmp = new Statement().crea_insert("contributo_premio", lista_campi_e_valori);
                    query_tmp = query_tmp + ";select last_insert_id()";
                    command.CommandText = query_tmp;
                    // ExecuteScalar returns the new id from last_insert_id, and it is logged
                    // together with the web id.
                    id_servizioimteno = command.ExecuteScalar().ToString();
                    lista_campi_e_valori.Add(new Statement(id_servizioimteno, "id", typeof(string)));
                    query_tmp = new Statement().crea_insert("contributo_premio", lista_campi_e_valori);
                    query_tmp = "delete from contributo_premio where id="+ id_servizioimteno + ";"+query_tmp;
                }
                else
                {
                    query = new Statement().crea_update("contributo_premio", lista_campi_e_valori);
                    query = query + " where id=" + id_servizioimteno + "";
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                }
                scrivi_log("CP", id_servizio_web, id_servizioimteno, command);
                
                // Per-shop weights are rebuilt only when the download has weights and the target
                // has variants; the sub-premi loop passes an empty table, so they are skipped
                // there.
                if (valenza_servizi.Rows.Count > 0 && varianti_target.Rows.Count>0)
                    gestisci_valenza_servizio(command, id_servizio_web, id_servizioimteno, valenza_servizi,insert);


            }

            // idgruppo arrives as a web group id; joining with this premio's groups on
            // id_gruppitarget_web replaces it with the internal group id. Example: idgruppo 900
            // and a group with web id 900 and id 15 → idgruppo 15. Groups must be saved first.
            query = "update contributo_premio as g1 join (select id,id_gruppitarget_web from gruppi_target where id_target=" + id_premiointerno + ") as g2 on g1.idgruppo=g2.id_gruppitarget_web set g1.idgruppo=g2.id where g1.id_premio=" + id_premiointerno + " and g1.idgruppo>0";
            command.CommandText = query;
            command.ExecuteNonQuery();

            // Linked services point to other services of the same premio by web id; the self-join
            // swaps that for the internal id once every service has been written.
            query = "update contributo_premio as g1 join (select id,id_contributopremio_web from contributo_premio where id_premio=" + id_premiointerno + ") as g2 on g1.id_servizio_collegato=g2.id_contributopremio_web set g1.id_servizio_collegato=g2.id where g1.id_premio = " + id_premiointerno + " and g1.id_servizio_collegato > 0";
            command.CommandText = query;
            command.ExecuteNonQuery();

            // Deletes services that stayed at visibile=0 after the upsert, meaning those not in
            // the download or sent invisible.
            if (cancella_nonvisibili)
            {
                query = "delete from contributo_premio where id_premio=" + id_premiointerno + " and visibile=0";
                command.CommandText = query;
                command.ExecuteNonQuery();

            }

        }

        /// <summary>
        /// Rebuilds the per-shop weights (target_valenzaservizi) of one service. An existing
        /// service loses its rows first; then each downloaded weight row for its web id is inserted
        /// once per shop whose variant matches with tipo 'V'. Example: one weight row for variant X
        /// and shops 10 and 11 on X → two rows, idcentro 10 and 11.
        /// </summary>
        private void gestisci_valenza_servizio(MySqlCommand command, string id_contributo_web, string id_contributo_interno, DataTable valenza_servizi, bool servizio_nuovo)
        {
            DataRow[] valenze_servizi_correnti;
            //CANCELLO I VALORI PRESENTI NELLA VALENZASERVIZI SE IL SERVIZIO NON è NUOVO
            if (!servizio_nuovo)
            {
                string query_cancellazione_valori = "delete from target_valenzaservizi where idcontributo='" + id_contributo_interno + "'";
                command.CommandText = query_cancellazione_valori;
                command.ExecuteNonQuery();
            }

            //ORA AGGIORNO LA VALENZA SERIVZIO
            valenze_servizi_correnti = valenza_servizi.Select("idcontributo='" + id_contributo_web + "'");
            if (valenze_servizi_correnti.Length > 0)
            {

                foreach (DataRow riga_valenza in valenze_servizi_correnti)
                {
                    string variantewww = riga_valenza["variante"]?.ToString() ?? "";
                    DataRow[] filtro_varianti_pdv = varianti_target.Select("variante='" + variantewww + "' and tipo='V'");
                    foreach (DataRow variante_web in filtro_varianti_pdv)
                    {
                        List<Statement> lista_campi_e_valori = new List<Statement>();
                        lista_campi_e_valori.Add(new Statement(id_contributo_interno, "idcontributo", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_valenza["valenza"]?.ToString() ?? "", "valenza", typeof(decimal)));
                        lista_campi_e_valori.Add(new Statement(variante_web["pdv"]?.ToString() ?? "", "idcentro", typeof(decimal)));
                        //AGGIORNO LA VALENZA SERVIZIO
                        string query2 = new Statement().crea_insert("target_valenzaservizi", lista_campi_e_valori);
                        command.CommandText = query2;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the extragara rules of the current target that came from the web
        /// (id_extragara_web set) and inserts the downloaded ones, one copy per shop or company of
        /// the matching variant, with their detail rows. The later updates replace web piggy-bank,
        /// pista, target and service ids in these rows and their formulas with internal ids.
        /// </summary>
        private void salva_extragara(MySqlConnection connessione,DataTable extragara,DataTable extragara_dettagli)
        {
            DataTable general_check = new DataTable();
            general_check.Columns.Add("AZIENDA");
            MySqlCommand command = connessione.CreateCommand();
            string query = "delete from target_extragara where id_target=" + id_premiointerno + " and id_extragara_web>0 and id_extragara_web is not null";
            command.CommandText = query;
            command.ExecuteNonQuery();
            foreach (DataRow riga_test in extragara.Rows)
            {
                // The company check is reset per rule, so each rule gets at most one row per
                // company.
                general_check.Rows.Clear();
                string id_extragara = riga_test["id"]?.ToString() ?? "";
                string id_extragara_gara = "";

                string variante = riga_test["variante"]?.ToString() ?? "";
                // Rules reach only shops whose variant matches; a rule whose variant has no shop
                // is not inserted.
                DataRow[] filtro_varianti_pdv = varianti_target.Select("variante='" + variante + "'");
                if (filtro_varianti_pdv.Length > 0)
                {
                    string vecchio_azienda = "";
                    string id_pdv = "";
                    foreach (DataRow login in filtro_varianti_pdv)
                    {
                        bool processa = true;
                        vecchio_azienda = login["azienda"]?.ToString() ?? "";
                        id_pdv = login["pdv"]?.ToString() ?? "";
                        List<Statement> lista_campi_e_valori = new List<Statement>();
                        string nuovo_azienda = "";
                        // A shop without a company gets "$PDV$" plus its shop id as the azienda
                        // key; shops sharing a company produce one row. Example: shops 10 and 11
                        // of company A and shop 12 without one → rows "A" and "$PDV$12".
                        if (vecchio_azienda.Equals(""))
                            lista_campi_e_valori.Add(new Statement("$PDV$" + id_pdv, "azienda", typeof(string)));
                        else
                        {
                            DataRow[] filtro_azienda_check = general_check.Select("azienda='" + vecchio_azienda + "'");
                            if (filtro_azienda_check.Length == 0)
                            {
                                lista_campi_e_valori.Add(new Statement(vecchio_azienda, "azienda", typeof(string)));
                                DataRow n = general_check.NewRow();
                                n["azienda"] = vecchio_azienda;
                                general_check.Rows.Add(n);
                            }
                            else
                                processa = false;
                        }
                        lista_campi_e_valori.Add(new Statement(riga_test["id"]?.ToString() ?? "", "id_extragara_web", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(id_premiointerno, "id_target", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["titolo"]?.ToString() ?? "", "titolo", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["effetto_valore"]?.ToString() ?? "", "effetto_valore", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["valore"]?.ToString() ?? "", "valore", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["effetto_salvadanaio"]?.ToString() ?? "", "effetto_salvadanaio", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["id_salvadanaio"]?.ToString() ?? "", "id_salvadanaio", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["valore_salvadanaio_effetto"]?.ToString() ?? "", "valore_salvadanaio_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["operatore1"]?.ToString() ?? "", "operatore1", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["valore1"]?.ToString() ?? "", "valore1", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["operatore2"]?.ToString() ?? "", "operatore2", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["valore2"]?.ToString() ?? "", "valore2", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["logical_op"]?.ToString() ?? "", "logical_op", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["formula_salvadanaio_effetto"]?.ToString() ?? "", "formula_salvadanaio_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["id_pista_compensobase"]?.ToString() ?? "", "id_pista_compensobase", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["valore_compensobase_effetto"]?.ToString() ?? "", "valore_compensobase_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["formula_compensobase_effetto"]?.ToString() ?? "", "formula_compensobase_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["effetto_compensobase"]?.ToString() ?? "", "effetto_compensobase", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["effetto_premio"]?.ToString() ?? "", "effetto_premio", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["id_pista_premio"]?.ToString() ?? "", "id_pista_premio", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["valore_premio_effetto"]?.ToString() ?? "", "valore_premio_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["formula_premio_effetto"]?.ToString() ?? "", "formula_premio_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["effetto_totalepista"]?.ToString() ?? "", "effetto_totalepista", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["id_pista_totalepista"]?.ToString() ?? "", "id_pista_totalepista", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["valore_totalepista_effetto"]?.ToString() ?? "", "valore_totalepista_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["formula_totalepista_effetto"]?.ToString() ?? "", "formula_totalepista_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["effetto_attivazioni"]?.ToString() ?? "", "effetto_attivazioni", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["id_pista_attivazioni"]?.ToString() ?? "", "id_pista_attivazioni", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["valore_attivazioni_effetto"]?.ToString() ?? "", "valore_attivazioni_effetto", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_test["formula_attivazioni_effetto"]?.ToString() ?? "", "formula_attivazioni_effetto", typeof(string)));
                        
                        #region AGGIORNAMENTO INSERT TABELLA TARGET_EXTRAGARA

                        if (processa)
                        {
                            string query_extragara = new Statement().crea_insert("target_extragara", lista_campi_e_valori);
                            query_extragara += ";select last_insert_id()";
                            command.CommandText = query_extragara;
                            // The new internal extragara id; the detail rows below are linked to
                            // it.
                            id_extragara_gara = command.ExecuteScalar().ToString();
                            lista_campi_e_valori.Add(new Statement(id_extragara_gara, "id", typeof(string)));
                            query_extragara = new Statement().crea_insert("target_extragara", lista_campi_e_valori);
                            query_extragara = "delete from target_extragara where id=" + id_extragara_gara + ";" + query_extragara;


                            //STATEMENT PER DETTAGLI DI EXTRAGARA
                            DataRow[] filter_extragara_dettagli = extragara_dettagli.Select("id_extragara=" + id_extragara);
                            foreach (DataRow riga_dettagli in filter_extragara_dettagli)
                            {
                                lista_campi_e_valori = new List<Statement>();
                                lista_campi_e_valori.Add(new Statement(id_extragara_gara??"", "id_extragara", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["id_riga"]?.ToString() ?? "", "id_riga", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["tipo"]?.ToString() ?? "", "tipo", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["id_target"]?.ToString() ?? "", "id_target", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["id_pista"]?.ToString() ?? "", "id_pista", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["id_servizio"]?.ToString() ?? "", "id_servizio", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["operazione1"]?.ToString() ?? "", "operazione1", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["valore1"]?.ToString() ?? "", "valore1", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["operazione_concatenazione"]?.ToString() ?? "", "operazione_concatenazione", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["operazione2"]?.ToString() ?? "", "operazione2", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["valore2"]?.ToString() ?? "", "valore2", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["logical_op"]?.ToString() ?? "", "logical_op", typeof(string)));
                                lista_campi_e_valori.Add(new Statement(riga_dettagli["alias"]?.ToString() ?? "", "alias", typeof(string)));
                                query_extragara = new Statement().crea_insert("target_extragara_dettagli", lista_campi_e_valori);
                                query_extragara += ";select last_insert_id()";
                                command.CommandText = query_extragara;
                                string id_dettagglio = command.ExecuteScalar().ToString();
                                lista_campi_e_valori.Add(new Statement(id_dettagglio, "id", typeof(string)));
                                query_extragara = new Statement().crea_insert("target_extragara_dettagli", lista_campi_e_valori);
                                query_extragara = "delete from target_extragara_dettagli where id=" + id_dettagglio + ";" + query_extragara;
                            }
                        }

                        #endregion

                    }
                }

            }

            #region AGGIORNO GLI ID
            //SALVADANAI

            foreach(DataRow riga_salvadanai in associazione_salvadanai.Rows)
            {
                string idweb = riga_salvadanai["WEB"]?.ToString() ?? "";
                string idint = riga_salvadanai["INTERNO"]?.ToString() ?? "";
                // Only piggy banks whose internal id differs from the web id are rewritten. The
                // formula tag 'S'+web id becomes 'S'+internal id and the id column is swapped too.
                // Example: web 7 → internal 31 turns S7 into S31.
                if (!idweb.Equals(idint))
                {
                    string update_salvadanai = "update target_extragara set formula_salvadanaio_effetto=REPLACE(formula_salvadanaio_effetto,'S" + idweb + "','S" + idint + "') where id_target="+id_premiointerno+" and id_salvadanaio="+ idweb+";update target_extragara set id_salvadanaio=" + idint + " where id_target=" + id_premiointerno + " and id_salvadanaio=" + idweb;
                    command.CommandText = update_salvadanai;
                    command.ExecuteNonQuery();
                }
            }

            //AGGIORNO COMPENSOBASE/PREMIO/TOTALEPISTA/ATTIVAZIONI CON LA NUOVA FORMULA

            string update = "update target_extragara as t join gruppi_target as g on t.id_pista_compensobase=g.id_gruppitarget_web set t.id_pista_compensobase=g.id,formula_compensobase_effetto=replace(valore_compensobase_effetto,'C',concat('C',g.id)) where t.id_Target="+id_premiointerno+" and t.id_pista_compensobase <> '' and t.effetto_compensobase=1";
            command.CommandText = update;
            command.ExecuteNonQuery();
            update = "update target_extragara as t join gruppi_target as g on t.id_pista_premio=g.id_gruppitarget_web set t.id_pista_premio=g.id,formula_premio_effetto=replace(valore_premio_effetto,'P',concat('P',g.id)) where t.id_Target=" + id_premiointerno + " and t.id_pista_premio <> '' and t.effetto_premio=1";
            command.CommandText = update;
            command.ExecuteNonQuery();
            update = "update target_extragara as t join gruppi_target as g on t.id_pista_totalepista=g.id_gruppitarget_web set t.id_pista_totalepista=g.id,formula_totalepista_effetto=replace(valore_totalepista_effetto,'T',concat('T',g.id)) where t.id_Target=" + id_premiointerno + " and t.id_pista_totalepista <> '' and t.effetto_totalepista=1";
            command.CommandText = update;
            command.ExecuteNonQuery();
            update = "update target_extragara as t join gruppi_target as g on t.id_pista_attivazioni=g.id_gruppitarget_web set t.id_pista_attivazioni=g.id,formula_attivazioni_effetto=replace(valore_attivazioni_effetto,'A',concat('A',g.id)) where t.id_Target=" + id_premiointerno + " and t.id_pista_attivazioni <> '' and t.effetto_attivazioni=1";
            command.CommandText = update;
            command.ExecuteNonQuery();

            //AGGIORNO TARGET/PISTA/SERVIZIO
            update = "update target_extragara_dettagli as t join premi as p on t.id_target=p.id_premio_web set t.id_target=p.id where t.id_extragara in (select id from target_extragara where id_target=" + id_premiointerno+")";
            command.CommandText = update;
            command.ExecuteNonQuery();

            update = "update target_extragara_dettagli as t join gruppi_target as p on t.id_pista=p.id_gruppitarget_web set t.id_pista=p.id where t.id_extragara in (select id from target_extragara where id_target=" + id_premiointerno + ")";
            command.CommandText = update;
            command.ExecuteNonQuery();

            update = "update target_extragara_dettagli as t join contributo_premio as p on t.id_servizio=p.id_contributopremio_web set t.id_servizio=p.id where t.id_extragara in (select id from target_extragara where id_target=" + id_premiointerno + ")";
            command.CommandText = update;
            command.ExecuteNonQuery();

            #endregion

        }

        /// <summary>
        /// Upserts the articles of the current premio. Web-sourced articles are first hidden, local
        /// articles sharing a step with web articles are deleted, and each downloaded row is
        /// matched through associazione_id type 'A'. Join updates then map service, linked-target
        /// and group codes to internal ids, and with cancella_nonvisibili the web-sourced rows
        /// still hidden are removed.
        /// </summary>
        private void salva_tabella_articolipremi(MySqlConnection connessione, DataRow[] articoli_premi, bool cancella_nonvisibili)
        {
            MySqlCommand command = connessione.CreateCommand();
            string query = "update articoli_premi set visibile_servizio=0 where id_premio=" + id_premiointerno + " and id_articoli_premi_web>0";
            command.CommandText = query;
            command.ExecuteNonQuery();
            //CANCELLO LE RIGHE CON ID_ARTICOLO_PREMI_WEB=0 PRIMA DI FARE L'UPDATE
            string query_select_step = "select distinct step from articoli_premi where id_premio="+id_premiointerno+" and id_articoli_premi_web>0";
            MySqlDataAdapter adapter = new MySqlDataAdapter(query_select_step, connessione);
            DataTable tabella_aggiornname_step = new DataTable();
            adapter.Fill(tabella_aggiornname_step);
            // Example: web articles at steps 1 and 2 and local options at steps 2 and 3 → the
            // local step-2 rows are deleted and step 3 survives; sistema_step_personalizzati later
            // renumbers the survivors.
            foreach (DataRow riga in tabella_aggiornname_step.Rows)
            {
                string step= riga["step"]?.ToString() ?? "";
                query = "delete from articoli_premi where id_premio="+ id_premiointerno + " and id_articoli_premi_web=0 and step="+step;
                command.CommandText = query;
                int cancellate =command.ExecuteNonQuery();
            }
            
            foreach (DataRow riga in articoli_premi)
            {
                string id_articolopremio_web = riga["id"]?.ToString() ?? "";
                string id_articolopremio_interno = "";
                if (associazione_id.Rows.Count > 0)
                {
                    DataRow[] filtro_associazione = associazione_id.Select("WEB='" + id_articolopremio_web + "' and tipo='A'");
                    if (filtro_associazione.Length > 0)
                    {
                        id_articolopremio_interno = filtro_associazione[0]["INTERNO"]?.ToString() ?? "";
                    }
                }

                List<Statement> lista_campi_e_valori = new List<Statement>();
                lista_campi_e_valori.Add(new Statement(id_premiointerno, "id_premio", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["id_contributo"]?.ToString() ?? "", "id_contributo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["codice"]?.ToString() ?? "", "codice", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["principale"]?.ToString() ?? "", "principale", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["sconto"]?.ToString() ?? "", "sconto", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["upfront"]?.ToString() ?? "", "upfront", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["scontrino"]?.ToString() ?? "", "scontrino", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["vendita"]?.ToString() ?? "", "vendita", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["id"]?.ToString() ?? "", "id_articoli_premi_web", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["id_contributo_target"]?.ToString() ?? "", "id_contributo_target", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["id_premio_target"]?.ToString() ?? "", "id_premio_target", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["da_scaricare"]?.ToString() ?? "", "da_scaricare", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["prezzo"]?.ToString() ?? "", "prezzo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["visibile_servizio"]?.ToString() ?? "", "visibile_servizio", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["prezzo_dinamico"]?.ToString() ?? "", "prezzo_dinamico", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["is_opzione"]?.ToString() ?? "", "is_opzione", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["min_step"]?.ToString() ?? "", "min_step", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["max_step"]?.ToString() ?? "", "max_step", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["step"]?.ToString() ?? "", "step", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["titolo_step"]?.ToString() ?? "", "titolo_step", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["tipo"]?.ToString() ?? "", "tipo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["codice_articolo"]?.ToString() ?? "", "codice_articolo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["somma_canone"]?.ToString() ?? "", "somma_canone", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["raccogli_canone"]?.ToString() ?? "", "raccogli_canone", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["richiedi_sempre_dati"]?.ToString() ?? "", "richiedi_sempre_dati", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["dropshipping"]?.ToString() ?? "", "dropshipping", typeof(string)));
                // The data-request flags (premio, sim, imei, documenti, etc.) are written only on
                // insert, so local settings on existing articles survive updates.
                if (id_articolopremio_interno.Equals(""))
                {
                    lista_campi_e_valori.Add(new Statement(riga["premio"]?.ToString() ?? "", "premio", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["sim"]?.ToString() ?? "", "sim", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["imei"]?.ToString() ?? "", "imei", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["tel"]?.ToString() ?? "", "tel", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["fatturads"]?.ToString() ?? "", "fatturads", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["fattura_ds"]?.ToString() ?? "", "fattura_ds", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["cliente_pda"]?.ToString() ?? "", "cliente_pda", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["documenti"]?.ToString() ?? "", "documenti", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["gestione_stato"]?.ToString() ?? "", "gestione_stato", typeof(string)));
                    string query_tmp = new Statement().crea_insert("articoli_premi", lista_campi_e_valori);
                    query_tmp = query_tmp +";select last_insert_id()";
                    command.CommandText = query_tmp;
                    // The internal id from last_insert_id is logged against the web id.
                    id_articolopremio_interno = command.ExecuteScalar().ToString();

                    lista_campi_e_valori.Add(new Statement(id_articolopremio_interno, "id", typeof(string)));
                    query_tmp = new Statement().crea_insert("articoli_premi", lista_campi_e_valori);
                    query_tmp = "delete from articoli_premi where id='" + id_articolopremio_interno + "';" + query_tmp;
                }
                else
                {
                    query = new Statement().crea_update("articoli_premi", lista_campi_e_valori);
                    query = query + " where id=" + id_articolopremio_interno + "";
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                }

                scrivi_log("AP", id_articolopremio_web, id_articolopremio_interno, command);
            }

            // id_contributo comes in as a web service id and is mapped to this premio's internal
            // service.
            query = "update articoli_premi as a1 join (select id,id_contributopremio_web from contributo_premio where id_premio=" + id_premiointerno + ") as a2 on a1.id_contributo=a2.id_contributopremio_web set a1.id_contributo=a2.id where a1.id_premio=" + id_premiointerno;
            command.CommandText = query;
            command.ExecuteNonQuery();

            // Articles pointing to a service of another premio are matched over all premi, setting
            // both the internal service id and its premio id.
            query = "update articoli_premi as a1 join (select id,id_contributopremio_web,id_premio from contributo_premio) as a2 on a1.id_contributo_target=a2.id_contributopremio_web set a1.id_contributo_target=a2.id,a1.id_premio_target=a2.id_premio where a1.id_premio=" + id_premiointerno;
            command.CommandText = query;
            command.ExecuteNonQuery();

            // For articles of tipo 'P' the codice holds a group web id, mapped here only to groups
            // of the main target, id_targetinterno, even while a sub-premio is being saved.
            query = "update articoli_premi as a1 join (select id,id_gruppitarget_web,id_target from gruppi_target) as a2 on a1.codice=a2.id_gruppitarget_web set a1.codice=a2.id where a1.id_premio=" + id_premiointerno + " and a1.tipo='P' and a2.id_target="+ id_targetinterno;
            command.CommandText = query;
            command.ExecuteNonQuery();

            if (cancella_nonvisibili)
            {
                // Only web-sourced rows are removed; local articles with web id 0 are never
                // deleted here.
                query = "delete from articoli_premi where id_premio=" + id_premiointerno + " and visibile_servizio=0 and id_articoli_premi_web>0";
                command.CommandText = query;
                command.ExecuteNonQuery();

            }

        }

        /// <summary>
        /// Copies piggy-bank article links from the older premio (id_premio_old of the
        /// associazione_target row whose id_premio matches) onto the new premio's articles. Each
        /// old link is followed from the old internal article to its web id, then through
        /// id_contributo_old → id_contributo to the new web id, then to the new internal article.
        /// Each link is deleted first, so running again does not duplicate it.
        /// </summary>
        private void recupera_salvadanai(string idpromozione_new, MySqlConnection connessione, DataTable associazione_target, string codice_target_new)
        {
            //prendo l'id della promo web old
            DataRow[] filtro_target = associazione_target.Select("id_premio='" + idpromozione_new + "'");
            if (filtro_target.Length > 0)
            {
                string idpremioflusso_old = filtro_target[0]["id_premio_old"]?.ToString() ?? "";
                MySqlCommand command = connessione.CreateCommand();
                command.CommandText = "select id from premi where id_premio_web=" + idpremioflusso_old;
                MySqlDataReader reader = command.ExecuteReader();
                string id_promozione_flusso_interno = "";
                while (reader.Read())
                {
                    id_promozione_flusso_interno = reader["id"]?.ToString() ?? "";
                }
                reader.Close();
                // Nothing is copied when the older premio is not present locally.
                if (!id_promozione_flusso_interno.Equals(""))
                {
                    string query_salvadanai = "SELECT a.* from articoli_premi_salvadanai as a join articoli_premi as ap on a.id_artpremio=ap.id where ap.id_premio=" + id_promozione_flusso_interno;
                    MySqlDataAdapter adapter = new MySqlDataAdapter(query_salvadanai, connessione);
                    DataTable articoli_porgosalvadanai = new DataTable();
                    adapter.Fill(articoli_porgosalvadanai);

                    DataTable articoli_nuovaporgo = new DataTable();
                    query_salvadanai = "select * from articoli_premi where id_premio=" + id_premiointerno;
                    adapter = new MySqlDataAdapter(query_salvadanai, connessione);
                    adapter.Fill(articoli_nuovaporgo);

                    DataTable articoli_porgovecchia = new DataTable();
                    query_salvadanai = "select * from articoli_premi where id_premio=" + id_promozione_flusso_interno;
                    adapter = new MySqlDataAdapter(query_salvadanai, connessione);
                    adapter.Fill(articoli_porgovecchia);

                    foreach (DataRow riga in articoli_porgosalvadanai.Rows)
                    {
                        string id_artpremio_old = riga["id_artpremio"]?.ToString() ?? "";
                        string codice_target_old = riga["codice"]?.ToString() ?? "";
                        // Any code starting with TG and containing a dollar sign is taken as a
                        // target code and replaced with the new target's code.
                        if (codice_target_old.StartsWith("TG") && codice_target_old.Contains("$")) codice_target_old = codice_target_new;
                        string id_salvadanaio = riga["idsalvadanaio"]?.ToString() ?? "";
                        string id_contribooutopremio_old = riga["idcontributo"]?.ToString() ?? "";
                        string valore = riga["valore"]?.ToString() ?? "";

                        //TROVO GLI ID NUOVI
                        DataRow[] filtro_articoli_porgovecchia = articoli_porgovecchia.Select("id='" + id_artpremio_old + "'");
                        if (filtro_articoli_porgovecchia.Length > 0)
                        {
                            string id_artpremioweb_old = filtro_articoli_porgovecchia[0]["id_articoli_premi_web"]?.ToString() ?? "";

                            DataRow[] filtro_articoli = associazione_target.Select("id_contributo_old='" + id_artpremioweb_old + "'");
                            if (filtro_articoli.Length > 0)
                            {
                                string id_contributo = filtro_articoli[0]["id_contributo"]?.ToString() ?? "";
                                // When the new article is found, both the article id and its
                                // service id are switched to the new premio's values.
                                DataRow[] filtro_articoli_porgonuova = articoli_nuovaporgo.Select("id_articoli_premi_web='" + id_contributo + "'");
                                if (filtro_articoli_porgonuova.Length > 0)
                                {
                                    id_contributo = filtro_articoli_porgonuova[0]["id"]?.ToString() ?? "";
                                    id_contribooutopremio_old = filtro_articoli_porgonuova[0]["id_contributo"]?.ToString() ?? "";
                                }
                                string query_delete = "delete from articoli_premi_salvadanai where id_artpremio=" + id_contributo + " and idsalvadanaio=" + id_salvadanaio;
                                command.CommandText = query_delete;
                                command.ExecuteNonQuery();
                                string query_insert = "insert into articoli_premi_salvadanai(id_artpremio,codice,idsalvadanaio,idcontributo,valore) values(" + id_contributo + ",'" + MySqlHelper.EscapeString(codice_target_old);
                                query_insert = query_insert + "'," + id_salvadanaio + "," + id_contribooutopremio_old + ",'" + MySqlHelper.EscapeString(valore) + "')";
                                command.CommandText= query_insert;
                                command.ExecuteNonQuery();
                            }

                        }

                    }
                }
            }
        }

        /// <summary>
        /// Copies dependent thresholds (soglie_target_dipendenti) from the old target to the new
        /// one, only when the new target has none yet, so repeated downloads add nothing. Pista
        /// lists are remapped through elenco_gruppi (idvecchio → idnuovo) and the service through
        /// the chain internal id → web id → id_contributo_old/id_contributo → new internal id. Each
        /// row is copied by insert-select; a failing row is reported by mail and stderr and the
        /// loop goes on.
        /// </summary>
        private void recupera_target_dipendenti(string id_premio_old,string id_premio_new,DataTable elenco_contributi,DataTable elenco_gruppi,MySqlConnection connessione)
        {
            MySqlCommand command = connessione.CreateCommand();
            string query = "select * from soglie_target_dipendenti where id_target="+id_premio_new+" or id_target_riferimento="+id_premio_new;
            DataTable targetdipendenti_nuovi = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(targetdipendenti_nuovi);
            if (targetdipendenti_nuovi.Rows.Count == 0)
            {
                query = "select * from soglie_target_dipendenti where id_target=" + id_premio_old + " or id_target_riferimento=" + id_premio_old;
                DataTable targetdipendenti_old = new DataTable();
                adapter = new MySqlDataAdapter(query, connessione);
                adapter.Fill(targetdipendenti_old);

                DataTable servizi = new DataTable();
                query = "select * from contributo_premio where id_premio=" + id_premio_old + " or id_premio=" + id_premio_new;
                adapter = new MySqlDataAdapter(query, connessione);
                adapter.Fill(servizi);

                foreach(DataRow riga in targetdipendenti_old.Rows)
                {
                    try
                    {
                        //id_dipendente	dipendente	id_salvadanaio	id_pista	id_servizio	s1	s2	s3	s4	s5	c1	c2	c3	c4	c5	soglie_suattivazioni	id_target	p1	p2	p3	p4	p5	obiettivo	id_piste_collegate	piste_collegate	piste	id_target_riferimento	piste_sommate

                        string id = riga["id"]?.ToString() ?? "";
                        string id_pista = riga["id_pista"]?.ToString() ?? "";
                        string id_servizio = riga["id_servizio"]?.ToString() ?? "";
                        string id_target = riga["id_target"]?.ToString() ?? "";
                        string id_piste_collegate = riga["id_piste_collegate"]?.ToString() ?? "";
                        string id_target_riferimento = riga["id_target_riferimento"]?.ToString() ?? "";
                        string grupposervizio = "";
                        string servizionuovo = "";
                        string targetnuovo = "";
                        string gruppocollegatonuovo = "";
                        string targetriferimentonuovo ="";

                        //target
                        if (!id_target.Equals("")) targetnuovo = id_premio_new;
                        if (!id_target_riferimento.Equals("")) targetriferimentonuovo = id_premio_new;
                        //gruppi
                        string[] idgruppi = id_pista.Split(';');
                        foreach (string id_gruppo_vecchio in idgruppi)
                        {
                            DataRow[] filtro_gruppo = elenco_gruppi.Select("idvecchio='" + id_gruppo_vecchio.Trim() + "'");
                            if (filtro_gruppo.Length > 0)
                            {
                                if (id_pista.Contains(";"))
                                    grupposervizio = grupposervizio + filtro_gruppo[0]["idnuovo"]?.ToString() + ";";
                                else
                                    grupposervizio = filtro_gruppo[0]["idnuovo"]?.ToString() ?? "";
                            }
                        }

                        //gruppi collegati
                        idgruppi = id_piste_collegate.Split(';');
                        foreach (string id_gruppo_vecchio in idgruppi)
                        {
                            DataRow[] filtro_gruppo = elenco_gruppi.Select("idvecchio='" + id_gruppo_vecchio.Trim() + "'");
                            if (filtro_gruppo.Length > 0)
                            {
                                if (id_piste_collegate.Contains(";"))
                                    gruppocollegatonuovo = gruppocollegatonuovo + filtro_gruppo[0]["idnuovo"]?.ToString() + ";";
                                else
                                    gruppocollegatonuovo = filtro_gruppo[0]["idnuovo"]?.ToString() ?? "";
                            }
                        }
                        if (!id_servizio.Equals(""))
                        {
                                DataRow[] filtro_servizio = servizi.Select("id='" + id_servizio.Trim() + "'");
                            if (filtro_servizio.Length>0)
                            {
                                string id_servizio_web = filtro_servizio[0]["id_contributopremio_web"]?.ToString() ?? "";
                                if (!id_servizio_web.Equals(""))
                                {
                                    filtro_servizio = elenco_contributi.Select("id_contributo_old='" + id_servizio_web.Trim() + "'");
                                    if (filtro_servizio.Length > 0)
                                    {
                                        string id_servizio_webnew = filtro_servizio[0]["id_contributo"]?.ToString() ?? "";
                                        if (!id_servizio_webnew.Equals(""))
                                        {
                                            filtro_servizio = servizi.Select("id_contributopremio_web='" + id_servizio_webnew.Trim() + "'");
                                            if (filtro_servizio.Length>0)
                                            {
                                                servizionuovo = filtro_servizio[0]["id"]?.ToString() ?? "";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        
                        // Written unquoted into the select list, so a missing service is stored as
                        // SQL NULL.
                        if (servizionuovo.Equals("")) servizionuovo = "null";
                        query = "insert into soglie_target_dipendenti(id_dipendente,dipendente,id_salvadanaio,id_pista,id_servizio,s1,s2,s3,s4,s5,c1,c2,c3,c4,c5,soglie_suattivazioni,id_target,p1,p2,p3,p4,p5,obiettivo,id_piste_collegate,piste_collegate,piste,id_target_riferimento,piste_sommate) ";
                        // Only the remapped pista, service, target and linked pista values are
                        // replaced; every other column is copied unchanged from the old row.
                        query = query + " select id_dipendente,dipendente,id_salvadanaio,'"+ grupposervizio + "',"+ servizionuovo + ",s1,s2,s3,s4,s5,c1,c2,c3,c4,c5,soglie_suattivazioni,'"+ targetnuovo + "',p1,p2,p3,p4,p5,obiettivo,'"+ gruppocollegatonuovo + "',piste_collegate,piste,'"+ targetriferimentonuovo + "',piste_sommate";
                        query = query + " from soglie_target_dipendenti  where id=" + id;
                        command.CommandText = query;
                        command.ExecuteNonQuery();
                    }catch(Exception err)
                    {
                        email e = new email();
                        e.sendMail("zalrovia@vendor.example", "ZALROVIA ", "software@vendor.example", "ERRORE DOWNLOAD TARGET " + elenco_negozi.Rows[0]["ragionesociale"]?.ToString(), "RECUPERA TARGET DIPENDENTI " + err.Message, null, "");
                        Console.Error.WriteLine(err.Message);
                    }
                }


            }
            
        }

        /// <summary>
        /// For a newly inserted target, copies the old target's email settings and
        /// download_automatico onto the new premi row, then copies article data flags (imei, sim,
        /// fatturads, cliente_pda, documenti, gestione_stato, richiedi_sempre_dati) from each old
        /// service's article to the articles of the matching new service. An exception is caught
        /// and ignored, leaving whatever updates already ran.
        /// </summary>
        private void recupera_info_target_vecchio(MySqlConnection connessione, DataTable associazione_target)
        {
            //E' STATO AGGIUNTO UN CONTROLLO PERCHè ELENCO TARGETS VA IN ERRORE
            if (associazione_target.Rows.Count>0)
            {
                try
                {
                    DataRow riga = associazione_target.Rows[0];
                    string idtarget_vecchio = riga["id_premio_old"]?.ToString() ?? "";
                    string idtarget_new = riga["id_premio"]?.ToString() ?? "";

                    MySqlCommand command = connessione.CreateCommand();

                    // The old target is located by its web id from the first associazione_target
                    // row; with several matches the last row read wins.
                    string query = "select email,homepage,orario_email,destinatari_email,download_automatico from premi where id_premio_web=" + idtarget_vecchio;
                    command.CommandText = query;
                    MySqlDataReader reader = command.ExecuteReader();
                    string email = "";
                    string homepage = "";
                    string orario_email = "";
                    string destinatari_email = "";
                    string download_automatico = "";
                    while (reader.Read())
                    {
                        email = reader["email"]?.ToString() ?? "";
                        homepage = reader["homepage"]?.ToString() ?? "";
                        orario_email = reader["orario_email"]?.ToString() ?? "";
                        destinatari_email = reader["destinatari_email"]?.ToString() ?? ""; //destinatario
                        download_automatico= reader["download_automatico"]?.ToString() ?? "";
                    }
                    reader.Close();
                    string query_update_target = "update premi set download_automatico=" + download_automatico + ", destinatari_email='" + MySqlHelper.EscapeString(destinatari_email) + "',email='" + MySqlHelper.EscapeString(email) + "',homepage='" + MySqlHelper.EscapeString(homepage) + "',orario_email='" + MySqlHelper.EscapeString(orario_email) + "' where id=" + id_premiointerno;
                    command.CommandText = query_update_target;
                    command.ExecuteNonQuery();

                    // Old articles are joined with their service's web id so they can be matched
                    // to associazione_target rows by id_contributo_old.
                    query = "select a.*,c.id_contributopremio_web from (select * from articoli_premi as a join premi as p on a.id_premio=p.id where p.id_premio_web=" + idtarget_vecchio + ") as a join contributo_premio as c on a.id_contributo=c.id ";

                    DataTable articoli_old = new DataTable();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
                    adapter.Fill(articoli_old);

                    foreach (DataRow riga_target in associazione_target.Rows)
                    {
                        string idservizio_old = riga_target["id_contributo_old"]?.ToString() ?? "";
                        string idservizio_new = riga_target["id_contributo"]?.ToString() ?? "";

                        DataRow[] filtro_servizi_old = articoli_old.Select("id_contributopremio_web='" + idservizio_old + "'");
                        if (filtro_servizi_old.Length > 0)
                        {

                            string imei = filtro_servizi_old[0]["imei"]?.ToString() ?? "";
                            string sim = filtro_servizi_old[0]["sim"]?.ToString() ?? "";
                            string fatturads = filtro_servizi_old[0]["fatturads"]?.ToString() ?? "";
                            string clientepda = filtro_servizi_old[0]["cliente_pda"]?.ToString() ?? "";
                            string documenti = filtro_servizi_old[0]["documenti"]?.ToString() ?? "";
                            string gestione_stato = filtro_servizi_old[0]["gestione_stato"]?.ToString() ?? "";
                            string richiedi_sempre_dati = filtro_servizi_old[0]["richiedi_sempre_dati"]?.ToString() ?? "";
                            // The flags are written unquoted, so they must hold numeric values;
                            // the first old article found for the service supplies them to every
                            // article of the new service.
                            query_update_target = "update articoli_premi  as a join (select id from contributo_premio where id_contributopremio_web=" + idservizio_new + ") as c on a.id_contributo=c.id set a.imei=" + imei + ",a.sim=" + sim + ",a.fatturads=" + fatturads + ",a.cliente_pda=" + clientepda + ",documenti=" + documenti + ",gestione_stato=" + gestione_stato+",richiedi_sempre_dati=" + richiedi_sempre_dati;
                            command.CommandText = query_update_target;
                            command.ExecuteNonQuery();
                        }

                    }
                }catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Carries thresholds from the old target to the new one. It first builds gruppi_vecchi,
        /// mapping old internal group ids to new ones by pairing each old and new service's
        /// idgruppo, plus their parent groups. Unless solo_soglie_dipendenti is set, it copies
        /// soglie_target_new and soglie_target_negozio rows when the new target has none, then
        /// always calls recupera_target_dipendenti with the group map.
        /// </summary>
        private void recupera_soglie(string id_premiocliente_new, MySqlConnection connessione, DataTable associazione_target,bool solo_soglie_dipendenti)
        {

            //prendo l'id della promo web old
            string idpromozione_old = associazione_target.Rows[0]["id_premio_old"]?.ToString() ?? "";
            MySqlCommand command = connessione.CreateCommand();
            command.CommandText = "select id from premi where id_premio_web=" + idpromozione_old;
            MySqlDataReader reader = command.ExecuteReader();
            string id_promozione_cliente_interno = "";
            while (reader.Read())
            {
                id_promozione_cliente_interno = reader["id"]?.ToString() ?? "";
            }
            reader.Close();
            #region GRUPPI
            if (!id_promozione_cliente_interno.Equals(""))
            {
                //questo ci servirà per sistemare gli id delle soglie

                DataTable gruppi_vecchi = new DataTable();
                gruppi_vecchi.Columns.Add("idvecchio");
                gruppi_vecchi.Columns.Add("idnuovo");

                DataTable gruppi_nuovi = new DataTable();
                gruppi_nuovi.Columns.Add("idvecchio");
                gruppi_nuovi.Columns.Add("idnuovo");


                //CODICE PER VERIFICARE LE TABELLE
                DataTable contributi = new DataTable();
                // Holds services of both targets, so one table serves lookups by either the old or
                // the new web id.
                string query = "select * from contributo_premio where id_premio=" + id_premiocliente_new + " or id_premio=" + id_promozione_cliente_interno;
                MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
                adapter.Fill(contributi);

               
                DataTable gruppi = new DataTable();
                query = "select * from gruppi_target where id_target=" + id_premiocliente_new + " or id_target=" + id_promozione_cliente_interno;
                adapter = new MySqlDataAdapter(query, connessione);
                adapter.Fill(gruppi);

                #endregion
                //AGGIORNO I GRUPPI CON GLI ID RELATIVI E CANCELLO CHI NON VIENE USATO
                foreach (DataRow righe_contributo in associazione_target.Rows)
                {
                    try
                    {
                        string id_contributo_old = righe_contributo["id_contributo_old"]?.ToString() ?? "";
                        string id_contributo_new = righe_contributo["id_contributo"]?.ToString() ?? "";
                        DataRow[] filtro_contributoold = contributi.Select("id_contributopremio_web='" + id_contributo_old.Trim() + "'");
                        if (filtro_contributoold.Length > 0)
                        {
                            string idgruppo_old = filtro_contributoold[0]["idgruppo"]?.ToString() ?? "";
                            // The first pair seen for an old group decides its mapping; later
                            // services of the same group are not mapped again.
                            DataRow[] filtro_gruppi_vecchi = gruppi_vecchi.Select("idvecchio='" + idgruppo_old.Trim() + "'");
                            if (filtro_gruppi_vecchi.Length == 0)
                            {
                                filtro_contributoold = contributi.Select("id_contributopremio_web='" + id_contributo_new.Trim() + "'");
                                if (filtro_contributoold.Length > 0)
                                {
                                    string idgruppo_new = filtro_contributoold[0]["idgruppo"]?.ToString() ?? "";
                                    DataRow riga = gruppi_vecchi.NewRow();
                                    riga["idvecchio"] = idgruppo_old;
                                    riga["idnuovo"] = idgruppo_new;
                                    gruppi_vecchi.Rows.Add(riga);

                                    //ORA VEDO SE IL GRUPPO HA UN GRUPPO PADRE
                                    //CI RISERVIAMO DI CONTROLLARE ANCHE SE IL GRUPPO NON HA LE SOGLIE MA SOLO IL PADRE
                                    DataRow[] grupporicercato = gruppi.Select("id='" + idgruppo_old.Trim() + "'");

                                    if (grupporicercato.Length > 0)
                                    {
                                        //ORA VALUTIAMO SE HO IL GRUPPO PADRE
                                        string id_gruppo_padre_old = grupporicercato[0]["id_gruppo_padre"]?.ToString() ?? "";
                                        // A parent is mapped only when the old group has one, it
                                        // is not already mapped, and the new group also has a
                                        // parent.
                                        if (!id_gruppo_padre_old.Equals("") && gruppi_vecchi.Select("idvecchio='" + id_gruppo_padre_old.Trim() + "'").Length == 0)
                                        {
                                            grupporicercato = gruppi.Select("id='" + idgruppo_new.Trim() + "'");
                                            if (grupporicercato.Length > 0)
                                            {
                                                string id_gruppo_padre_new = grupporicercato[0]["id_gruppo_padre"]?.ToString() ?? "";
                                                if (!id_gruppo_padre_new.Equals(""))
                                                {
                                                    riga = gruppi_vecchi.NewRow();
                                                    riga["idvecchio"] = id_gruppo_padre_old;
                                                    riga["idnuovo"] = id_gruppo_padre_new;
                                                    gruppi_vecchi.Rows.Add(riga);
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                #region SOGLIE
                //A QUESTO PUNTO FACCIO TUTTO IL GIRO DELLE SOGLIE

                if (gruppi_vecchi.Rows.Count > 0 && !solo_soglie_dipendenti)
                {
                    try
                    {
                        DataTable soglie = new DataTable();
                        // If the new target already has thresholds, none are copied, so recovery
                        // does not duplicate them.
                        query = "select * from soglie_target_new as s join gruppi_target as g on s.idgruppo=g.id where g.id_target=" + id_premiocliente_new;
                        adapter = new MySqlDataAdapter(query, connessione);
                        adapter.Fill(soglie);

                        if (soglie.Rows.Count == 0)
                        {
                            // Sorting by id_soglia_raggruppamento then id puts top-level rows (0)
                            // first, so a grouped row finds its parent already in id_soglia_web.
                            // Example: old 10 (0) inserted as 50, then old 11 (10) is inserted
                            // with 50.
                            query = "select s.* from soglie_target_new as s join gruppi_target as g on s.idgruppo = g.id where g.id_target =" + id_promozione_cliente_interno+" order by id_soglia_raggruppamento asc,id asc";
                            adapter = new MySqlDataAdapter(query, connessione);
                            adapter.Fill(soglie);

                            DataTable id_soglia_web = new DataTable();
                            id_soglia_web.Columns.Add("idvecchio");
                            id_soglia_web.Columns.Add("idnuovo");

                            foreach (DataRow riga in soglie.Rows)
                            {
                                string idsogliawww = riga["id"]?.ToString() ?? "";
                                string idgruppo = riga["idgruppo"]?.ToString() ?? "";
                                string id_soglia_raggruppamento = riga["id_soglia_raggruppamento"]?.ToString() ?? "";
                                string soglia_raggruppamento_new = id_soglia_raggruppamento;
                                if (!id_soglia_raggruppamento.Equals("")  && !id_soglia_raggruppamento.Equals("0") )
                                {
                                    DataRow[] filtro_sogliaweb = id_soglia_web.Select("idvecchio='" + id_soglia_raggruppamento + "'");
                                    if (filtro_sogliaweb.Length>0)
                                        soglia_raggruppamento_new = filtro_sogliaweb[0]["idnuovo"]?.ToString() ?? "";

                                }
                                if (gruppi_vecchi.Select("idvecchio='" + idgruppo + "'").Length > 0)
                                {
                                    string servizio = gruppi_vecchi.Select("idvecchio='" + idgruppo + "'")[0]["idnuovo"]?.ToString() ?? "";
                                    // Only groups mapped to a positive new id receive thresholds.
                                    if (!servizio.Equals("") && Convert.ToInt32(servizio)>0)
                                    {
                                        string gruppo = gruppi.Select("id=" + servizio)[0]["gruppo"]?.ToString() ?? "";
                                        string min = riga["min"]?.ToString() ?? "";
                                        string max = riga["max"]?.ToString() ?? "";
                                        string premio = riga["premio"]?.ToString() ?? "";
                                        string azienda = riga["azienda"]?.ToString() ?? "";
                                        string premiosecondario = riga["premio_secondario"]?.ToString() ?? "";
                                        string fte = riga["fte"]?.ToString() ?? "";

                                        List<Statement> lista_campi_e_valori = new List<Statement>();
                                        lista_campi_e_valori.Add(new Statement(servizio, "idgruppo", typeof(string)));
                                        lista_campi_e_valori.Add(new Statement(min, "min", typeof(decimal)));
                                        lista_campi_e_valori.Add(new Statement(max, "max", typeof(decimal)));
                                        lista_campi_e_valori.Add(new Statement(premio, "premio", typeof(string)));
                                        lista_campi_e_valori.Add(new Statement(premiosecondario, "premio_secondario", typeof(string)));
                                        lista_campi_e_valori.Add(new Statement(azienda, "azienda", typeof(string)));
                                        // Carries the remapped raggruppamento; an unmapped or 0
                                        // value is copied as it was.
                                        lista_campi_e_valori.Add(new Statement(soglia_raggruppamento_new, "id_soglia_raggruppamento", typeof(int)));
                                        lista_campi_e_valori.Add(new Statement(fte, "fte", typeof(decimal)));

                                        
                                        Statement obj_statement = new Statement();
                                        string query_insert_soglie = obj_statement.crea_insert("soglie_target_new", lista_campi_e_valori);
                                        query_insert_soglie = query_insert_soglie + ";select last_insert_id()";
                                        command.CommandText = query_insert_soglie;
                                        //qui prendo l'id appena inserito
                                        string id_soglia_new = command.ExecuteScalar().ToString();
                                        lista_campi_e_valori.Add(new Statement(id_soglia_new, "id", typeof(string)));
                                        query_insert_soglie = obj_statement.crea_insert("soglie_target_new", lista_campi_e_valori);
                                        //qui inserisco le soglie nel vettore ma ancora non mi serve
                                        DataRow riga_vecchi = id_soglia_web.NewRow();
                                        riga_vecchi["idvecchio"] = idsogliawww;
                                        riga_vecchi["idnuovo"] = id_soglia_new;
                                        id_soglia_web.Rows.Add(riga_vecchi);

                                    }

                                }
                            }

                        }
                        //qui aggiorno le soglie dei negozi

                        DataTable soglie_negozio = new DataTable();
                        query = " select s.*from soglie_target_negozio as s join gruppi_target as g on s.idgruppo = g.id where g.id_target = " + id_premiocliente_new;
                        adapter = new MySqlDataAdapter(query, connessione);
                        adapter.Fill(soglie_negozio);

                        // Shop thresholds follow the same rule: copied only when the new target
                        // has none.
                        if (soglie_negozio.Rows.Count == 0)
                        {
                            DataTable list = new DataTable();
                            query = " select s.*from soglie_target_negozio as s join gruppi_target as g on s.idgruppo = g.id where g.id_target = " + id_promozione_cliente_interno;
                            adapter = new MySqlDataAdapter(query, connessione);
                            adapter.Fill(list);
                            foreach (DataRow riga in list.Rows)
                            {
                                string idgruppo = riga["idgruppo"]?.ToString() ?? "";
                                string idnegozio = riga["idnegozio"]?.ToString() ?? "";
                                string soglia = riga["soglia"]?.ToString() ?? "";
                                string sogliesuvalenza = riga["sogliesuvalenza"]?.ToString() ?? "";
                                DataRow[] filtro_nuovo_gruppo = gruppi_vecchi.Select("idvecchio='" + idgruppo + "'");
                                //NE POTREI AVERE UN NUMERO INFINITO DELLO STESSO VECCHIO
                                if (filtro_nuovo_gruppo.Length > 0)
                                {
                                    //TROVO IL NUOVO GRUPPO
                                    string nuovo_gruppo = filtro_nuovo_gruppo[0]["idnuovo"]?.ToString() ?? "";

                                    // Decimal commas become dots for the quoted soglia. Example:
                                    // "1,5" → '1.5'.
                                    string query_insert_soglie = "insert into soglie_target_negozio(idgruppo,idnegozio,soglia,sogliesuvalenza) values(" + nuovo_gruppo + "," + idnegozio + ",'" + soglia.Replace(",", ".") + "'," + sogliesuvalenza + "); select last_insert_id()";
                                    command.CommandText = query_insert_soglie;
                                    string id_soglia_negozio_new = command.ExecuteScalar().ToString();
                                    if (!id_soglia_negozio_new.Equals(""))
                                    {
                                        query_insert_soglie = "insert into soglie_target_negozio(id,idgruppo,idnegozio,soglia) values(" + id_soglia_negozio_new + "," + nuovo_gruppo + "," + idnegozio + ",'" + soglia.Replace(",", ".") + "'," + sogliesuvalenza + "); ";
                                    }
                                }
                            }
                        }


                    }
                    catch (Exception err)
                    {
                        email e = new email();
                        e.sendMail("zalrovia@vendor.example", "ZALROVIA ", "software@vendor.example", "ERRORE DOWNLOAD TARGET " + elenco_negozi.Rows[0]["ragionesociale"]?.ToString(), "RECUPERA SOGLIE " + err.Message, null, "");
                        Console.Error.WriteLine(err.Message);
                    }
                }

                #endregion

                // Runs whether or not thresholds were copied, with the same group map.
                recupera_target_dipendenti(id_promozione_cliente_interno, id_premiocliente_new, associazione_target, gruppi_vecchi, connessione);


            }
        }

        /// <summary>
        /// For a new target, copies the old target's export_clienti settings and its detail rows.
        /// The detail configurations are semicolon lists of group ids, rewritten through an old→new
        /// group map built the same way as in recupera_soglie. Details are copied only when that
        /// map has at least one entry.
        /// </summary>
        private void recupera_export_cliente(string id_premiocliente_new, MySqlConnection connessione, DataTable associazione_target)
        {
            if (associazione_target.Rows.Count > 0)
            {
                //prendo l'id della promo web old
                string idpromozione_old = associazione_target.Rows[0]["id_premio_old"]?.ToString() ?? "";
                MySqlCommand command = connessione.CreateCommand();
                command.CommandText = "select id from premi where id_premio_web=" + idpromozione_old;
                MySqlDataReader reader = command.ExecuteReader();
                string id_promozione_cliente_interno = "";
                while (reader.Read())
                {
                    id_promozione_cliente_interno = reader["id"]?.ToString() ?? "";
                }
                reader.Close();
                if (!id_promozione_cliente_interno.Equals(""))
                {
                    // With several export rows for the old target the last one read is copied.
                    string query_esiste = "select * from export_clienti where id_target=" + id_promozione_cliente_interno;
                    command.CommandText = query_esiste;
                    reader = command.ExecuteReader();
                    string id_export = "";
                    while (reader.Read())
                    {
                        id_export = Convert.ToString(reader["id"]);
                    }
                    reader.Close();
                    if (!id_export.Equals(""))
                    {
                        //PRENDO TUTTI I DATI DALLA TABELLA

                        string query_esiste_insert = "insert into export_clienti (id_target,mail,cartella,tipo_export,cliente) select " + id_premiocliente_new + ",mail,cartella,tipo_export,cliente from export_clienti where id=" + id_export + ";select last_insert_id()";
                        command.CommandText = query_esiste_insert;
                        string id_tabellaexport_new = command.ExecuteScalar().ToString();

                        //CODICE PER AGGIORNARE CONFIGURAZIONI
                        //aggiorno le configurazioni in quanto potrebbero essere cambiati degli id nei target
                        DataTable contributi2 = new DataTable();
                        contributi2.Columns.Add("idvecchio");
                        contributi2.Columns.Add("idnuovo");

                        DataTable gruppi2 = new DataTable();
                        gruppi2.Columns.Add("idvecchio");
                        gruppi2.Columns.Add("idnuovo");


                        //CODICE PER VERIFICARE LE TABELLE
                        DataTable contributi = new DataTable();
                        string query = "select * from contributo_premio where id_premio=" + id_premiocliente_new+ " or id_premio=" + id_promozione_cliente_interno;
                        MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
                        adapter.Fill(contributi);


                        DataTable gruppi = new DataTable();
                        query = "select * from gruppi_target where id_target=" + id_premiocliente_new + " or id_target=" + id_promozione_cliente_interno;
                        adapter = new MySqlDataAdapter(query, connessione);
                        adapter.Fill(gruppi);

                        //AGGIORNO I GRUPPI CON GLI ID RELATIVI E CANCELLO CHI NON VIENE USATO
                        foreach (DataRow righe_contributo in associazione_target.Rows)
                        {
                            try
                            {
                                string id_contributo_old = righe_contributo["id_contributo_old"]?.ToString() ?? "";
                                string id_contributo_new = righe_contributo["id_contributo"]?.ToString() ?? "";
                                DataRow[] filtro_contributoold = contributi.Select("id_contributopremio_web='" + id_contributo_old.Trim() + "'");
                                if (filtro_contributoold.Length > 0)
                                {
                                    string idgruppo_old = filtro_contributoold[0]["idgruppo"]?.ToString() ?? "";
                                    DataRow[] filtro_gruppivecchi = contributi2.Select("idvecchio='" + idgruppo_old.Trim() + "'");
                                    if (filtro_gruppivecchi.Length == 0)
                                    {
                                        filtro_contributoold = contributi.Select("id_contributopremio_web='" + id_contributo_new.Trim() + "'");
                                        if (filtro_contributoold.Length > 0)
                                        {
                                            string idgruppo_new = filtro_contributoold[0]["idgruppo"]?.ToString() ?? "";
                                            DataRow riga = contributi2.NewRow();
                                            riga["idvecchio"] = idgruppo_old;
                                            riga["idnuovo"] = idgruppo_new;
                                            contributi2.Rows.Add(riga);


                                            //ORA VEDO SE IL GRUPPO HA UN GRUPPO PADRE
                                            //CI RISERVIAMO DI CONTROLLARE ANCHE SE IL GRUPPO NON HA LE SOGLIE MA SOLO IL PADRE
                                            DataRow[] grupporicercato = gruppi.Select("id='" + idgruppo_old.Trim() + "'");

                                            if (grupporicercato.Length > 0)
                                            {
                                                //ORA VALUTIAMO SE HO IL GRUPPO PADRE
                                                string id_gruppo_padre_old = grupporicercato[0]["id_gruppo_padre"]?.ToString() ?? "";
                                                if (!id_gruppo_padre_old.Equals("") && contributi2.Select("idvecchio='" + id_gruppo_padre_old.Trim() + "'").Length == 0)
                                                {
                                                    grupporicercato = gruppi.Select("id='" + idgruppo_new.Trim() + "'");
                                                    if (grupporicercato.Length > 0)
                                                    {
                                                        string id_gruppo_padre_new = grupporicercato[0]["id_gruppo_padre"]?.ToString() ?? "";
                                                        if (!id_gruppo_padre_new.Equals(""))
                                                        {
                                                            riga = contributi2.NewRow();
                                                            riga["idvecchio"] = id_gruppo_padre_old;
                                                            riga["idnuovo"] = id_gruppo_padre_new;
                                                            contributi2.Rows.Add(riga);
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        if (contributi2.Rows.Count > 0)
                        {
                            DataTable dettagli_export_old = new DataTable();
                            query = "select * from export_clienti_dettagli where id_export=" + id_export;
                            adapter = new MySqlDataAdapter(query, connessione);
                            adapter.Fill(dettagli_export_old);
                            if (dettagli_export_old.Rows.Count > 0)
                            {
                                foreach (DataRow riga in dettagli_export_old.Rows)
                                {
                                    string titolo_graf1 = riga["titolo"]?.ToString() ?? "";
                                    string configurazione = riga["configurazioni"]?.ToString() ?? "";
                                    string tipo_grafico = riga["tipo"]?.ToString() ?? "";
                                    // Each listed id found in the map is replaced by its new id.
                                    // Example: "12;13" with 12→40 and 13 unmapped → "40;13".
                                    string[] id_elementi_grafico = configurazione.Split(';');
                                    foreach (string id_elemento in id_elementi_grafico)
                                    {
                                        DataRow[] nuovo_id = contributi2.Select("idvecchio='" + id_elemento.Trim() + "'");
                                        if (nuovo_id.Length > 0)
                                        {
                                            string re_codice = nuovo_id[0]["idnuovo"]?.ToString() ?? "";
                                            configurazione = configurazione.Replace(id_elemento, re_codice);
                                        }
                                    }
                                    // The title has its quotes doubled; configuration and type go
                                    // through MySqlHelper.EscapeString.
                                    command.CommandText = "insert into export_clienti_dettagli(id_export,titolo,configurazioni,tipo) values('" + id_tabellaexport_new + "','" + titolo_graf1.Replace("'", "''") + "','" + MySqlHelper.EscapeString(configurazione) + "','" + MySqlHelper.EscapeString(tipo_grafico) + "')";
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upserts the groups of the current premio. All its groups are renamed '#CANCELLARE#'
        /// first; every downloaded group then rewrites its name, and those still marked at the end
        /// are deleted. Old-style targets also get per-variant thresholds, or copies of the parent
        /// group's thresholds, and join updates finally map parent, linked pista, threshold
        /// grouping and gate ids to internal ids.
        /// </summary>
        private void salva_tabella_gruppi_target(MySqlConnection connessione, DataRow[] gruppi_target, DataTable soglie_target,bool targebweb_consoglie_new)
        {
            DataTable aziende = new DataTable();
            aziende.Columns.Add("AZIENDA");

            MySqlCommand command = connessione.CreateCommand();
            string query = "update gruppi_target set gruppo='#CANCELLARE#' where id_target=" + id_premiointerno;
            command.CommandText = query;
            command.ExecuteNonQuery();

            foreach (DataRow riga in gruppi_target)
            {
                bool insert = false;

                string id_gruppo_web = riga["id"]?.ToString() ?? "";
                string id_gruppo_interno = "";
                string soglie_invertite_new = riga["soglie_invertite"]?.ToString() ?? "";
                if (associazione_id.Rows.Count > 0)
                {
                    DataRow[] filtro_associazione = associazione_id.Select("WEB='" + id_gruppo_web + "' and tipo='G'");
                    if (filtro_associazione.Length > 0)
                    {
                        id_gruppo_interno = filtro_associazione[0]["INTERNO"]?.ToString() ?? "";
                    }
                }

                List<Statement> lista_campi_e_valori = new List<Statement>();
                lista_campi_e_valori.Add(new Statement(id_premiointerno, "id_target", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["gruppo"]?.ToString() ?? "", "gruppo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["tipo"]?.ToString() ?? "", "tipo", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["soglie_invertite"]?.ToString() ?? "", "soglie_invertite", typeof(int)));
                lista_campi_e_valori.Add(new Statement(riga["gruppo_padre"]?.ToString() ?? "", "gruppo_padre", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["id_gruppo_padre"]?.ToString() ?? "", "id_gruppo_padre", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["raggruppamento"]?.ToString() ?? "", "raggruppamento", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["gate"]?.ToString() ?? "", "gate", typeof(int)));
                // The downloaded gate id is kept in id_gatetarget_web; the final update derives
                // the internal id_gate from it.
                lista_campi_e_valori.Add(new Statement(riga["id_gate"]?.ToString() ?? "", "id_gatetarget_web", typeof(int)));
                lista_campi_e_valori.Add(new Statement(riga["tipologia"]?.ToString() ?? "", "tipologia", typeof(int)));
                string id_salvadanaio = riga["id_salvadanaio"]?.ToString() ?? "";
                // An empty, "0" or "$F$" piggy-bank id is stored as it is; other ids go through
                // associazione_salvadanai, keeping the web id when unmapped.
                if (!id_salvadanaio.Equals("") && !id_salvadanaio.Equals("0") && !id_salvadanaio.Equals("$F$"))
                {
                    DataRow[] filtro_associazione_salvadanaio = associazione_salvadanai.Select("web='" + id_salvadanaio + "'");
                    if (filtro_associazione_salvadanaio.Length>0)
                        id_salvadanaio = filtro_associazione_salvadanaio[0]["interno"]?.ToString() ?? "";
                }
                lista_campi_e_valori.Add(new Statement(id_salvadanaio, "id_salvadanaio", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["titolo_salvadanaio"]?.ToString() ?? "", "titolo_salvadanaio", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["id_pistacollegata"]?.ToString() ?? "", "id_pistacollegata", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["operatore_pistacollegata"]?.ToString() ?? "", "operatore_pistacollegata", typeof(string)));
                
                lista_campi_e_valori.Add(new Statement(id_gruppo_web, "id_gruppitarget_web", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["visibile_target"]?.ToString() ?? "", "visibile_target", typeof(string)));
                lista_campi_e_valori.Add(new Statement(riga["visibile_prevendita"]?.ToString() ?? "", "visibile_prevendita", typeof(string)));
                // A new group also gets the two progress-visibility flags; on update they keep
                // their local values.
                if (id_gruppo_interno.Equals(""))
                {
                    lista_campi_e_valori.Add(new Statement(riga["avanzamento_visibile"]?.ToString() ?? "", "avanzamento_visibile", typeof(string)));
                    lista_campi_e_valori.Add(new Statement(riga["avanzamenti_tutti_visibile"]?.ToString() ?? "", "avanzamenti_tutti_visibile", typeof(string)));
                    string query_statement = new Statement().crea_insert("gruppi_target", lista_campi_e_valori);
                    query_statement = query_statement + ";select last_insert_id()";
                    command.CommandText = query_statement;
                    id_gruppo_interno = command.ExecuteScalar().ToString();
                    lista_campi_e_valori.Add(new Statement(id_gruppo_interno, "id", typeof(string)));
                    query_statement = new Statement().crea_insert("gruppi_target", lista_campi_e_valori);
                    query_statement = "delete from gruppi_target where id=" + id_gruppo_interno + ";" + query_statement;
                    insert = true;
                }
                else
                {
                    query = new Statement().crea_update("gruppi_target", lista_campi_e_valori);
                    query = query + " where id=" + id_gruppo_interno + "";
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                    // An existing group loses its thresholds when thresholds are fixed, or when
                    // the new model is in use and the group is not inverted, so they can be
                    // rebuilt.
                    if (soglie_fisse || (targebweb_consoglie_new && soglie_invertite_new.Equals("0")))//soglie fisse
                    {
                        query = "delete from soglie_target_new where idgruppo=" + id_gruppo_interno + "";
                        command.CommandText = query;
                        command.ExecuteNonQuery();
                    }

                }

                aziende.Rows.Clear();
                // Only targets without SOGLIE_TARGET_NEW take this path; new-style thresholds come
                // from aggiorna_soglie_target_new.
                if (!targebweb_consoglie_new)//old style
                {
                    if (soglie_fisse)
                    {
                        if (soglie_target.Rows.Count > 0)
                        {
                            // Thresholds of this group are matched by its web id; testo keeps a
                            // copy for the fte lookup below.
                            DataRow[] filtro_soglie_cond = soglie_target.Select("idgruppo='" + id_gruppo_web + "'");

                            DataTable testo = new DataTable();
                            if (filtro_soglie_cond.Length>0)
                             testo = filtro_soglie_cond.CopyToDataTable();

                            foreach (DataRow riga_soglia in filtro_soglie_cond)
                            {

                                string id_soglia = riga_soglia["id"]?.ToString() ?? "";
                                string id_soglia_inserita = "";
                                string gruppo = riga["gruppo"]?.ToString() ?? "";
                                string soglia_min = riga_soglia["min"]?.ToString() ?? "";
                                string soglia_max = riga_soglia["max"]?.ToString() ?? "";
                                // A threshold with both min and max equal to 9999 is not copied.
                                if (Convert.ToDouble(soglia_min) != 9999 || Convert.ToDouble(soglia_max) != 9999)
                                {
                                    string premio = riga_soglia["premio"]?.ToString() ?? "";
                                    string variante = riga_soglia["variante"]?.ToString() ?? "";
                                    string soglia_raggruppamento = riga_soglia["id_soglia_raggruppamento"]?.ToString() ?? "";
                                    string premio_secondariow = riga_soglia["premio_secondario"]?.ToString() ?? "";
                                    string fte_original = riga_soglia["fte"]?.ToString() ?? "";

                                    // One threshold copy is made for each shop or company whose
                                    // variant matches with tipo 'S'.
                                    DataRow[] filtro_variantewww = varianti_target.Select("variante='" + variante + "' and tipo='S'");


                                    if (filtro_variantewww.Length > 0)//VARIANTE PRESENTE MA DI TIPO SOGLIA
                                    {
                                        string vecchio_azienda2 = "";
                                        string vecchio_pdv = "";
                                        string fte = "";
                                        foreach (DataRow riga_variante in filtro_variantewww)
                                        {
                                            bool processa = true;
                                            List<Statement> lista_campi_e_valori2 = new List<Statement>();
                                            lista_campi_e_valori2.Add(new Statement(id_soglia, "id_soglia_web", typeof(string)));
                                            lista_campi_e_valori2.Add(new Statement(id_gruppo_interno, "idgruppo", typeof(string)));
                                            lista_campi_e_valori2.Add(new Statement(gruppo, "gruppo", typeof(string)));
                                            lista_campi_e_valori2.Add(new Statement(soglia_min, "min", typeof(string)));
                                            lista_campi_e_valori2.Add(new Statement(soglia_max, "max", typeof(string)));
                                            lista_campi_e_valori2.Add(new Statement(soglia_raggruppamento, "id_soglia_raggruppamento", typeof(string)));
                                            vecchio_azienda2 = riga_variante["azienda"]?.ToString() ?? "";
                                            vecchio_pdv = riga_variante["pdv"]?.ToString() ?? "";

                                            fte = riga_variante["fte"]?.ToString() ?? "";
                                            // When both shop fte and threshold fte are set and
                                            // non-zero and the threshold's fte is larger, the
                                            // prize comes from the row for the shop's fte; if
                                            // there is none the prize is 0. Example: threshold fte
                                            // 3, shop fte 2 → row with fte 2 used, else prizes 0
                                            // with fte 3; shop fte 4 → own prizes.
                                            if (!fte.Equals("") && !fte.Equals("0") && !fte_original.Equals("") && !fte_original.Equals("0") && Convert.ToDecimal(fte_original)>Convert.ToDecimal(fte))
                                            {
                                                DataRow[] filtro_fte = testo.Select("fte='" + fte + "' and variante='" + variante + "'");
                                                if (filtro_fte.Length > 0)
                                                {
                                                    string vecchio_premio = filtro_fte[0]["premio"]?.ToString() ?? "";
                                                    string vecchio_premio_secondario = filtro_fte[0]["premio_secondario"]?.ToString() ?? "";
                                                    lista_campi_e_valori2.Add(new Statement(filtro_fte[0]["premio"]?.ToString() ?? "", "premio", typeof(string)));
                                                    lista_campi_e_valori2.Add(new Statement(filtro_fte[0]["premio_secondario"]?.ToString() ?? "", "premio_secondario", typeof(string)));
                                                    lista_campi_e_valori2.Add(new Statement(fte, "fte", typeof(decimal)));
                                                }
                                                else
                                                {
                                                    lista_campi_e_valori2.Add(new Statement("0", "premio", typeof(string)));
                                                    lista_campi_e_valori2.Add(new Statement("0", "premio_secondario", typeof(string)));
                                                    lista_campi_e_valori2.Add(new Statement(fte_original, "fte", typeof(decimal)));
                                                }
                                                
                                            }
                                            else
                                            {
                                                lista_campi_e_valori2.Add(new Statement(premio, "premio", typeof(string)));
                                                lista_campi_e_valori2.Add(new Statement(premio_secondariow, "premio_secondario", typeof(string)));
                                                lista_campi_e_valori2.Add(new Statement(fte_original, "fte", typeof(decimal)));
                                            }
                                            
                                            //gestione aziende e pdv
                                            if (vecchio_azienda2.Equals(""))
                                                lista_campi_e_valori2.Add(new Statement("$PDV$" + vecchio_pdv, "azienda", typeof(string)));
                                            else
                                            {
                                                DataRow[] filtro_azienda_check = aziende.Select("azienda='" + vecchio_azienda2 + "'");
                                                if (filtro_azienda_check.Length == 0)
                                                {
                                                    lista_campi_e_valori2.Add(new Statement(vecchio_azienda2, "azienda", typeof(string)));
                                                }
                                                else
                                                    processa = false;
                                            }

                                            if (processa)
                                            {
                                                string query_soglie = new Statement().crea_insert("soglie_target_new", lista_campi_e_valori2);
                                                query_soglie = query_soglie + ";select last_insert_id()";
                                                command.CommandText = query_soglie;
                                                id_soglia_inserita = command.ExecuteScalar().ToString();
                                                lista_campi_e_valori2.Add(new Statement(id_soglia_inserita, "id", typeof(string)));
                                                query_soglie = new Statement().crea_insert("soglie_target_new", lista_campi_e_valori2);
                                                query_soglie = "delete from soglie_target_new where id=" + id_soglia_inserita + ";" + query_soglie;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //ORA DEVO DEVO PRENDERE L'ID DEL PLAN
                        if (insert)
                        {
                            //PRENDO IL PIANO
                            string vecchio_id_gruppo_padre = riga["id_gruppo_padre"]?.ToString() ?? "";
                            if (!vecchio_id_gruppo_padre.Equals("") && !vecchio_id_gruppo_padre.Equals("0"))
                            {
                                //ci devo mettere una query custom
                                string query_sogliepadre = "select s.* from soglie_target_new as s join (select id from gruppi_target where id_gruppitarget_web='"+ vecchio_id_gruppo_padre + "') as i on s.idgruppo=i.id";
                                DataTable soglie = new DataTable();
                                MySqlDataAdapter adapter = new MySqlDataAdapter(query_sogliepadre, connessione);
                                adapter.Fill(soglie);
                                foreach (DataRow riga_soglie in soglie.Rows)
                                {
                                    List<Statement> lista_campi_e_valori2 = new List<Statement>();
                                    lista_campi_e_valori2.Add(new Statement(id_gruppo_interno, "idgruppo", typeof(string)));
                                    lista_campi_e_valori2.Add(new Statement(riga["gruppo"]?.ToString() ?? "", "gruppo", typeof(string)));
                                    lista_campi_e_valori2.Add(new Statement(riga_soglie["min"]?.ToString() ?? "", "min", typeof(string)));
                                    lista_campi_e_valori2.Add(new Statement(riga_soglie["max"]?.ToString() ?? "", "max", typeof(string)));
                                    lista_campi_e_valori2.Add(new Statement(riga_soglie["id"]?.ToString() ?? "", "id_soglia_raggruppamento", typeof(string)));
                                    lista_campi_e_valori2.Add(new Statement(riga_soglie["premio"]?.ToString() ?? "", "premio", typeof(string)));
                                    lista_campi_e_valori2.Add(new Statement(riga_soglie["premio_secondario"]?.ToString() ?? "", "premio_secondario", typeof(string)));
                                    lista_campi_e_valori2.Add(new Statement(riga_soglie["azienda"]?.ToString() ?? "", "azienda", typeof(string)));
                                    string query_soglie = new Statement().crea_insert("soglie_target_new", lista_campi_e_valori2);
                                    command.CommandText = query_soglie;
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                }//fine old style
                //qui scrivo il log
                scrivi_log("G", id_gruppo_web, id_gruppo_interno, command);
            }
            // Groups still marked were not in the download and are removed.
            query = "delete from gruppi_target where gruppo='#CANCELLARE#' and id_target=" + id_premiointerno;
            command.CommandText = query;
            command.ExecuteNonQuery();

            //SETTO GLI ID DEI GRUPPI PADRE

            query = "update gruppi_target as g1 join (select id,id_gruppitarget_web from gruppi_target where id_target=" + id_premiointerno + ") as g2 on g1.id_gruppo_padre=g2.id_gruppitarget_web set g1.id_gruppo_padre=g2.id where g1.id_target=" + id_premiointerno + " and g1.id_gruppo_padre>0";
            command.CommandText = query;
            command.ExecuteNonQuery();

            query = "update gruppi_target as g1 join (select id,id_gruppitarget_web from gruppi_target where id_target=" + id_premiointerno + ") as g2 on g1.id_pistacollegata=g2.id_gruppitarget_web set g1.id_pistacollegata=g2.id where g1.id_target=" + id_premiointerno + " and g1.id_pistacollegata>0";
            command.CommandText = query;
            command.ExecuteNonQuery();

            // id_soglia_raggruppamento holds a web threshold id; it is swapped for the internal id
            // of the threshold with that id_soglia_web among this premio's groups.
            query = "update soglie_target_new as s1 join(select id, id_soglia_web from soglie_target_new where idgruppo in (select id from gruppi_target where id_target = " + id_premiointerno + ")) as s2 on s1.id_soglia_raggruppamento = s2.id_soglia_web set s1.id_soglia_raggruppamento = s2.id where s1.idgruppo in (select id from gruppi_target where id_target = " + id_premiointerno + ") and s1.id_soglia_raggruppamento > 0";
            command.CommandText = query;
            command.ExecuteNonQuery();

            //aggiorno titolo salvadanaio
            query = "update gruppi_target as g join tabella_salvadanai as s on g.id_salvadanaio=s.id set g.titolo_salvadanaio=s.titolo where g.id_salvadanaio>0";
            command.CommandText = query;
            command.ExecuteNonQuery();

            // Each group's id_gate becomes the internal id of the gate group (gate=1) whose web id
            // matches its id_gatetarget_web; unmatched groups keep their value.
            query = "update gruppi_target as g1 join(SELECT id, id_gruppitarget_web FROM  gruppi_target where id_target=" + id_premiointerno + " and gate = 1) as g2 on g1.id_gatetarget_web = g2.id_gruppitarget_web set g1.id_gate = g2.id where g1.id_target=" + id_premiointerno;
            command.CommandText = query;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Rebuilds piggy-bank links of the current premio's articles. For each piggy bank of the
        /// target, links on this premio's services are deleted (mapped internal id, or web id when
        /// unmapped); then each local article receives the downloaded links whose id_artpremio
        /// equals its web id. Links whose piggy bank has no mapping are not inserted.
        /// </summary>
        private void salva_tabella_articolipremisalvadanai(MySqlConnection connessione, DataTable articoli_premi_salvadanai)
        {

            MySqlCommand command = connessione.CreateCommand();
            //AD OGGI GLI ARTICOLI PREMIO SARANNO GIA' STATI AGGIORNATI
            //DobbiaMO CENSIRE TUTTI I SALVADANAI TARGET WEB CON ID=0 PER CANCELLARLI
            foreach (DataRow riga in salvadanai_deltarget.Rows)
            {
                string id_salvadanaio_web = riga["salvadanaio"]?.ToString() ?? "";
                string id_salvadanaio = id_salvadanaio_web;
                DataRow[] filtro_associazione_salvadanai = associazione_salvadanai.Select("web='" + id_salvadanaio_web + "'");
                if (filtro_associazione_salvadanai.Length > 0)
                {
                    id_salvadanaio = filtro_associazione_salvadanai[0]["interno"]?.ToString() ?? "";
                }
                string query_cancellaarticolipremisalvadanai = "delete from articoli_premi_salvadanai where idcontributo in (select id from contributo_premio where id_premio=" + id_premiointerno + ") and idsalvadanaio=" + id_salvadanaio;
                command.CommandText = query_cancellaarticolipremisalvadanai;
                command.ExecuteNonQuery();
            }

            //AGGIORNO TUTTE LE ARTICOLI_PREMI_SALVADANAI CON NUOVI ID
            DataTable articolipremi = new DataTable();
            string query_select = "select * from articoli_premi where id_premio=" + id_premiointerno;
            MySqlDataAdapter adapter = new MySqlDataAdapter(query_select, connessione);
            adapter.Fill(articolipremi);
            foreach (DataRow riga in articolipremi.Rows)
            {
                string id_articolopremio_new = riga["id"]?.ToString() ?? "";
                string id_articolo_premio_id_articolopremio_id_articolopremio_webweb = riga["id_articoli_premi_web"]?.ToString() ?? "";
                string id_contributo_new = riga["id_contributo"]?.ToString() ?? "";
                DataRow[] filtro_articolisalvadanai = articoli_premi_salvadanai.Select("id_artpremio='" + id_articolo_premio_id_articolopremio_id_articolopremio_webweb + "'");
                foreach (DataRow riga_articolisalvadanai in filtro_articolisalvadanai)
                {
                    string codice = riga_articolisalvadanai["codice"]?.ToString() ?? "";
                    string idsalvadanaio = riga_articolisalvadanai["idsalvadanaio"]?.ToString() ?? "";
                    DataRow[] filtro_associazione_salvadanai = associazione_salvadanai.Select("web='" + idsalvadanaio + "'");
                    if (filtro_associazione_salvadanai.Length > 0)
                    {
                        idsalvadanaio = filtro_associazione_salvadanai[0]["interno"]?.ToString() ?? "";
                        List<Statement> lista_campi_e_valori = new List<Statement>();
                        lista_campi_e_valori.Add(new Statement(codice, "codice", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(idsalvadanaio, "idsalvadanaio", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(id_contributo_new, "idcontributo", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(id_articolopremio_new, "id_artpremio", typeof(string)));
                        lista_campi_e_valori.Add(new Statement(riga_articolisalvadanai["valore"]?.ToString() ?? "", "valore", typeof(string)));
                        string query_articolipremisaldvadanai = new Statement().crea_insert("articoli_premi_salvadanai", lista_campi_e_valori);
                        command.CommandText = query_articolipremisaldvadanai;
                        command.ExecuteNonQuery();
                    }
                }
            }

        }

        /// <summary>
        /// Replaces the web thresholds of a target key. New rows are inserted with id_target -999,
        /// so the following updates touch only them: their pista web ids become internal group ids
        /// of the current premio, and -999 becomes the real key.
        /// </summary>
        private void salva_tabella_tabella_target_web_soglie(MySqlConnection connessione, DataTable soglie,string id_target)
        {
            MySqlCommand command = connessione.CreateCommand();
            string query = "delete from tabella_target_web_soglie where id_target=" + id_target;
            command.CommandText = query;
            command.ExecuteNonQuery();
            foreach(DataRow riga in soglie.Rows)
            {
                string id_pista = riga["id_pista"]?.ToString() ?? "";
                string id_tipologia_target = riga["id_tipologia_target"]?.ToString() ?? "";
                string par1 = riga["par1"]?.ToString() ?? "";
                string par2 = riga["par2"]?.ToString() ?? "";
                string par3 = riga["par3"]?.ToString() ?? "";
                string par4 = riga["par4"]?.ToString() ?? "";
                string par5 = riga["par5"]?.ToString() ?? "";
                string soglia = riga["soglia"]?.ToString() ?? "";
                string min = riga["min"]?.ToString() ?? "";
                string max = riga["max"]?.ToString() ?? "";
                string premio = riga["premio"]?.ToString() ?? "";

                List<Statement> lista_campi_e_valori = new List<Statement>();
                // -999 only marks rows from this call and is replaced before the method returns.
                lista_campi_e_valori.Add(new Statement("-999", "id_target", typeof(string)));
                lista_campi_e_valori.Add(new Statement(id_pista, "id_pista", typeof(string)));
                lista_campi_e_valori.Add(new Statement(id_tipologia_target, "id_tipologia_target", typeof(string)));
                lista_campi_e_valori.Add(new Statement(par1, "par1", typeof(string)));
                lista_campi_e_valori.Add(new Statement(par2, "par2", typeof(string)));
                lista_campi_e_valori.Add(new Statement(par3, "par3", typeof(string)));
                lista_campi_e_valori.Add(new Statement(par4, "par4", typeof(string)));
                lista_campi_e_valori.Add(new Statement(par5, "par5", typeof(string)));
                lista_campi_e_valori.Add(new Statement(min, "min", typeof(decimal)));
                lista_campi_e_valori.Add(new Statement(max, "max", typeof(decimal)));
                lista_campi_e_valori.Add(new Statement(soglia, "soglia", typeof(int)));
                lista_campi_e_valori.Add(new Statement(premio, "premio", typeof(string)));

                string query_insert = new Statement().crea_insert("tabella_target_web_soglie", lista_campi_e_valori);
                command.CommandText = query_insert;
                command.ExecuteNonQuery();

            }
            //ORA AGGIORNO I GRUPPI CON ID
            string query_update = "update tabella_target_web_soglie as s join gruppi_target as g on s.id_pista=g.id_gruppitarget_web set s.id_pista=g.id where s.id_target=-999 and g.id_target=" + id_premiointerno;
            command.CommandText = query_update;
            command.ExecuteNonQuery();

            //AGGIORNO L'ID DEFINITIVO DEL TARGET
            query_update = "update tabella_target_web_soglie set id_target='"+id_target+"' where id_target=-999";
            command.CommandText = query_update;
            command.ExecuteNonQuery();


        }

        /// <summary>
        /// Same three-step scheme as the web thresholds: delete the key's rows, insert with -999,
        /// map pista and service web ids to internal ids by join, then set the real key.
        /// </summary>
        private void salva_tabella_tabella_target_web_valenzaservizi(MySqlConnection connessione, DataTable valenza_servizi,string id_target)
        {
            MySqlCommand command = connessione.CreateCommand();
            string query = "delete from tabella_targetweb_valenzaservizi where id_target=" + id_target;
            command.CommandText = query;
            command.ExecuteNonQuery();
            foreach (DataRow riga in valenza_servizi.Rows)
            {
                string id_pista = riga["id_pista"]?.ToString() ?? "";
                string id_servizio = riga["id_servizio"]?.ToString() ?? "";
                string valenza = riga["valenza"]?.ToString() ?? "";
                string id_classificazioni = riga["id_classificazioni"]?.ToString() ?? "";
                List<Statement> lista_campi_e_valori = new List<Statement>();
                lista_campi_e_valori.Add(new Statement("-999", "id_target", typeof(string)));
                lista_campi_e_valori.Add(new Statement(id_pista, "id_pista", typeof(string)));
                lista_campi_e_valori.Add(new Statement(id_servizio, "id_servizio", typeof(string)));
                lista_campi_e_valori.Add(new Statement(valenza, "valenza", typeof(string)));
                lista_campi_e_valori.Add(new Statement(id_classificazioni, "id_classificazioni", typeof(string)));
                string query_insert = new Statement().crea_insert("tabella_targetweb_valenzaservizi", lista_campi_e_valori);
                command.CommandText = query_insert;
                command.ExecuteNonQuery();
            }
            //ORA AGGIORNO I GRUPPI CON ID
            string query_update = "update tabella_targetweb_valenzaservizi as s join gruppi_target as g on s.id_pista=g.id_gruppitarget_web set s.id_pista=g.id where s.id_target=-999";
            command.CommandText = query_update;
            command.ExecuteNonQuery();

            //ORA AGGIORNO I SERVIZI CON ID
            query_update = "update tabella_targetweb_valenzaservizi as s join contributo_premio as g on s.id_servizio=g.id_contributopremio_web set s.id_servizio=g.id where s.id_target=-999";
            command.CommandText = query_update;
            command.ExecuteNonQuery();

            //AGGIORNO L'ID DEFINITIVO DEL TARGET
            query_update = "update tabella_targetweb_valenzaservizi set id_target='" + id_target + "' where id_target=-999";
            command.CommandText = query_update;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Builds per-shop thresholds for one enabled classification row. The insert-select copies
        /// web thresholds of the target whose parameters match the classification ids; each pN
        /// alone needs the other parameters 0, and each pair pN with a later pM needs only those
        /// two. Example p1=4, p2=7 → par1=4 with others 0, par1=4 and par2=7, par2=7 with others 0.
        /// Grouping starts as the negative parent group id.
        /// </summary>
        private void salva_soglie_new(MySqlConnection connessione,string pdv,string id_target,string p1,string p2, string p3, string p4, string p5)
        {
            MySqlCommand command = connessione.CreateCommand();
            string query = "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda,id_soglia_raggruppamento) ";
            // When the group's raggruppamento is 1 that value is stored; otherwise minus the
            // parent group id marks a row still to be linked. Example: parent 15 → -15.
            query += "select id_pista,gruppo,min,max,premio,'"+pdv+"',if (g.raggruppamento=1,g.raggruppamento,g.id_gruppo_padre*-1) from tabella_target_web_soglie as t join gruppi_target as g on t.id_pista=g.id where t.id_target="+ id_target;
            
            if (!p1.Equals(""))
            {
                //SOGLIA SINGOLA
                command.CommandText = query + " and par1=" + p1 + " and par2=0 and par3=0 and par4=0 and par5=0";
                command.ExecuteNonQuery();
                if (!p2.Equals(""))
                {
                    command.CommandText = query + " and par1=" + p1 + " and par2=" + p2 + "";
                    command.ExecuteNonQuery();
                }
                if (!p3.Equals(""))
                {
                    command.CommandText = query + " and par1=" + p1 + " and par3=" + p3 + "";
                    command.ExecuteNonQuery();
                }
                if (!p4.Equals(""))
                {
                    command.CommandText = query + " and par1=" + p1 + " and par4=" + p4 + "";
                    command.ExecuteNonQuery();
                }
                if (!p5.Equals(""))
                {
                    command.CommandText = query + " and par1=" + p1 + " and par5=" + p5 + "";
                    command.ExecuteNonQuery();
                }
            }

            if (!p2.Equals(""))
            {
                //mi metto l'id raggruppamento con un valore <0
                command.CommandText = query + " and par2=" + p2 + " and par1=0 and par3=0 and par4=0 and par5=0";
                command.ExecuteNonQuery();
                if (!p3.Equals(""))
                {
                    command.CommandText = query + " and par2=" + p2 + " and par3=" + p3 + "";
                    command.ExecuteNonQuery();
                }
                if (!p4.Equals(""))
                {
                    command.CommandText = query + " and par2=" + p2 + " and par4=" + p4 + "";
                    command.ExecuteNonQuery();
                }
                if (!p5.Equals(""))
                {
                    command.CommandText = query + " and par2=" + p2 + " and par5=" + p5 + "";
                    command.ExecuteNonQuery();
                }
            }

            if (!p3.Equals(""))
            {
                //mi metto l'id raggruppamento con un valore <0
                command.CommandText = query + " and par3=" + p3 + " and par1=0 and par2=0 and par4=0 and par5=0";
                command.ExecuteNonQuery();
                if (!p4.Equals(""))
                {
                    command.CommandText = query + " and par3=" + p3 + " and par4=" + p4 + "";
                    command.ExecuteNonQuery();
                }
                if (!p5.Equals(""))
                {
                    command.CommandText = query + " and par3=" + p3 + " and par5=" + p5 + "";
                    command.ExecuteNonQuery();
                }
            }
            if (!p4.Equals(""))
            {
                //mi metto l'id raggruppamento con un valore <0
                command.CommandText = query + " and par4=" + p4 + " and par1=0 and par2=0 and par3=0 and par5=0";
                command.ExecuteNonQuery();
                if (!p5.Equals(""))
                {
                    command.CommandText = query + " and par4=" + p4 + " and par5=" + p5 + "";
                    command.ExecuteNonQuery();
                }
            }

            if (!p5.Equals(""))
            {
                command.CommandText = query + " and par5=" + p5 + " and par1=0 and par2=0 and par3=0 and par4=0";
                command.ExecuteNonQuery();
            }

            //CORREGGO L'ID_SOGLIA ID CON LE GIUSTE SOGLIE
            string query_azienda = "update soglie_target_new as s1 join soglie_target_new as s2 on s1.id_soglia_raggruppamento=(s2.idgruppo*-1) and s1.min=s2.min and s1.max=s2.max and s1.azienda=s2.azienda set s1.id_soglia_raggruppamento=s2.id where s1.id_soglia_raggruppamento<0 ";
            command.CommandText = query_azienda;
            command.ExecuteNonQuery();


        }


        /// <summary>
        /// Rebuilds new-model thresholds of a target. Classifications, web thresholds and service
        /// weights are stored first, then old thresholds of non-inverted groups are deleted. Each
        /// enabled classification row is then turned into an azienda key and web classification
        /// ids, and salva_soglie_new is called, plus salva_valenza_servizinew for shop rows. Any
        /// exception is replaced by a generic one with the message ERRORE AGGIORNAMENTO SOGLIE.
        /// </summary>
        public void aggiorna_soglie_target_new(MySqlConnection connessione,DataTable soglie,string id_target,DataTable classificazioni_soglie,DataTable valenza_servizi)
        {
            try
            {
                //SE LA CONNESSIONE E' NULLO LA RIPRISTINO
                if (connessione == null)
                    connessione = new Connessione().connect_master(ip_server);

                //METODO PER SALVARE LE DIFFERENTI TABELLE SU TARGETWEB
                //MANTENIAMO GLI ID DELLE VARIE TABELLE SE MODIFICHE CON ID NUOVO
                //CANCELLIAMO LE VECCHIE TABELLE E INSERIAMO I RECORD DI QUELLA NUOVA USANDO GLI ID DELLA VECCHIA

                if (classificazioni_soglie != null && classificazioni_soglie.Rows.Count > 0)
                    salva_tabella_classificazioni_soglie(connessione, classificazioni_soglie, id_target);

                if (soglie !=null && soglie.Rows.Count > 0)
                    salva_tabella_tabella_target_web_soglie(connessione, soglie, id_target);

                if (valenza_servizi != null && valenza_servizi.Rows.Count > 0)
                    salva_tabella_tabella_target_web_valenzaservizi(connessione, valenza_servizi, id_target);

                //CANCELLO PRIMA SOGLIE E VALENZASERVIZI
                MySqlCommand command = connessione.CreateCommand();
                // Groups with soglie_invertite set keep their thresholds.
                string query = "delete s.* from soglie_target_new as s join gruppi_target as g on s.idgruppo=g.id where g.id_target="+id_target+" and g.soglie_invertite=0";
                command.CommandText = query;
                command.ExecuteNonQuery();

                //PRENDO LE CLASSIFIE ATTIVE SUL TARGET
                query = "select * from tabella_targetweb_classificazioni_abilitate where id_target=" + id_target;
                MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
                DataTable classificazioni = new DataTable();
                adapter.Fill(classificazioni);

                //PRENDO LE SOGLIE ORMAI AGGIORNATE
                query = "select * from tabella_target_web_classificazione_soglie where id_tipologia_target=" + id_target;
                adapter = new MySqlDataAdapter(query, connessione);
                DataTable soglie_clas = new DataTable();
                adapter.Fill(soglie_clas);

                foreach (DataRow riga in classificazioni.Rows)
                {
                    // A shop row is keyed "$PDV$" plus the shop id, a company row by its azienda;
                    // azienda_puntuale keeps the raw shop id, empty for company rows.
                    string pdv = riga["pdv"]?.ToString() ?? "";
                    string azienda_puntuale = pdv ?? "";
                    if (pdv.Equals("")) pdv = riga["azienda"]?.ToString() ?? "";
                    else pdv = "$PDV$" + pdv;

                    string p1 = riga["p1"]?.ToString() ?? "";
                    string p2 = riga["p2"]?.ToString() ?? "";
                    string p3 = riga["p3"]?.ToString() ?? "";
                    string p4 = riga["p4"]?.ToString() ?? "";
                    string p5 = riga["p5"]?.ToString() ?? "";
                    string p1_new = "";
                    string p2_new = "";
                    string p3_new = "";
                    string p4_new = "";
                    string p5_new = "";
                    //TROVO LO STACKHOLDER NUOVO
                    if (!p1.Equals(""))
                    {
                        DataRow[] filtro_stackholder = soglie_clas.Select("id='" + p1 + "'");
                        if (filtro_stackholder.Length > 0)
                        {
                            p1_new = filtro_stackholder[0]["id_web"]?.ToString() ?? "";
                        }
                    }
                    if (!p2.Equals(""))
                    {
                        DataRow[] filtro_stackholder = soglie_clas.Select("id='" + p2 + "'");
                        if (filtro_stackholder.Length > 0)
                        {
                            p2_new = filtro_stackholder[0]["id_web"]?.ToString() ?? "";
                        }
                    }
                    if (!p3.Equals(""))
                    {
                        DataRow[] filtro_stackholder = soglie_clas.Select("id='" + p3 + "'");
                        if (filtro_stackholder.Length > 0)
                        {
                            p3_new = filtro_stackholder[0]["id_web"]?.ToString() ?? "";
                        }
                    }
                    if (!p4.Equals(""))
                    {
                        DataRow[] filtro_stackholder = soglie_clas.Select("id='" + p4 + "'");
                        if (filtro_stackholder.Length > 0)
                        {
                            p4_new = filtro_stackholder[0]["id_web"]?.ToString() ?? "";
                        }
                    }
                    if (!p5.Equals(""))
                    {
                        DataRow[] filtro_stackholder = soglie_clas.Select("id='" + p5 + "'");
                        if (filtro_stackholder.Length > 0)
                        {
                            p5_new = filtro_stackholder[0]["id_web"]?.ToString() ?? "";
                        }
                    }

                    salva_soglie_new(connessione, pdv, id_target, p1_new, p2_new, p3_new, p4_new, p5_new);
                    if (!azienda_puntuale.Equals(""))
                    {
                        salva_valenza_servizinew(valenza_servizi, azienda_puntuale, p1_new, p2_new, p3_new, p4_new, p5_new, id_target);
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("ERRORE AGGIORNAMENTO SOGLIE");
            }
        }

        /// <summary>
        /// Rebuilds the service weights of one shop for a target. It deletes the shop's rows for
        /// the target's services on the master and the shops, inserts rows from
        /// tabella_targetweb_valenzaservizi for each non-empty, non-zero classification, and sends
        /// the resulting rows to the shops as inserts. pdv is the raw shop id, used unquoted in
        /// SQL.
        /// </summary>
        private void salva_valenza_servizinew(DataTable valenza_servizi,string pdv,string p1,string p2,string p3,string p4, string p5,string id_target)
        {
            List<string> statements = new List<string>();//questo non serve mai, non chiedetemi perchè sia presente
            MySqlConnection connessione = new Connessione().connect_master(ip_server);
            MySqlCommand command = connessione.CreateCommand();
            //NOTA A VOLTE NON PRENDE LA RETTA VALORE PERCHè LA VALENZA SERVIZI HA AZIENDE DIFFERENTI 
            //METODO PER AGGIORNARE I TEMPLATE DI GESTIONE SERVIZI CON VALENZA FLUSSO AZIENDA
            string query_delete = "delete t.* FROM `target_valenzaservizi` as t join contributo_premio as c on t.idcontributo=c.id where id_premio="+id_target+" and idcentro="+pdv;
            command.CommandText = query_delete;
            command.ExecuteNonQuery();
            new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(query_delete);
            if (!p1.Equals("") && !p1.Equals("0"))
            {
                // Commas in valenza become dots; grouping by id_servizio keeps one row per service
                // per classification.
                command.CommandText = "insert into target_valenzaservizi(idcontributo,valenza,idcentro) select id_servizio,replace(valenza,',','.'),"+pdv+" from tabella_targetweb_valenzaservizi where id_target="+id_target+" and id_classificazioni="+p1+" group by id_servizio";
                command.ExecuteNonQuery();
            }
            if (!p2.Equals("") && !p2.Equals("0"))
            {
                command.CommandText = "insert into target_valenzaservizi(idcontributo,valenza,idcentro) select id_servizio,replace(valenza,',','.')," + pdv + " from tabella_targetweb_valenzaservizi where id_target=" + id_target + " and id_classificazioni=" + p2 + " group by id_servizio";
                command.ExecuteNonQuery();
            }
            if (!p3.Equals("") && !p3.Equals("0"))
            {
                command.CommandText = "insert into target_valenzaservizi(idcontributo,valenza,idcentro) select id_servizio,replace(valenza,',','.')," + pdv + " from tabella_targetweb_valenzaservizi where id_target=" + id_target + " and id_classificazioni=" + p3 + " group by id_servizio";
                command.ExecuteNonQuery();
            }

            if (!p4.Equals("") && !p4.Equals("0"))
            {
                command.CommandText = "insert into target_valenzaservizi(idcontributo,valenza,idcentro) select id_servizio,replace(valenza,',','.')," + pdv + " from tabella_targetweb_valenzaservizi where id_target=" + id_target + " and id_classificazioni=" + p4 + " group by id_servizio";
                command.ExecuteNonQuery();
            }
            if (!p5.Equals("") && !p5.Equals("0"))
            {
                command.CommandText = "insert into target_valenzaservizi(idcontributo,valenza,idcentro) select id_servizio,replace(valenza,',','.')," + pdv + " from tabella_targetweb_valenzaservizi where id_target=" + id_target + " and id_classificazioni=" + p5 + " group by id_servizio";
                command.ExecuteNonQuery();
            }
         
            DataTable dati = new DataTable();

            // The rows just inserted are read back so the same data can be sent to the shops.
            string query = "select t.* from `target_valenzaservizi` as t join contributo_premio as c on t.idcontributo=c.id where id_premio="+id_target+" and idcentro="+pdv;
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(dati);
            List<string> query_aggiornamento = new Statement().crea_insert_datatable(dati, "target_valenzaservizi");
            foreach (string query_ins in query_aggiornamento)
            {
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query_ins);
            }
        }

        /// <summary>
        /// Sends a local target to the web service. It gathers into one DataSet the target, every
        /// premio linked to it through articles, their services, articles, piggy-bank links,
        /// weights, thresholds, extragara rules and duplicate associations, compresses it and calls
        /// ricevi_target. It returns the service reply, or an empty string when the call throws.
        /// </summary>
        public string invia_target_web(string id_target,string id_operatore,string id_tipologia,bool soglie_fisse)
        {
            DataSet target = new DataSet();
            MySqlConnection connessione = new Connessione().connect_master(ip_server);
            //PRENDIAMO PREMI
            DataTable premi = new DataTable();
            // Includes premi whose articles point at this target through id_premio_target, or
            // through 'P' articles whose code is one of its groups; ordering by target desc puts
            // the target rows first.
            string query = "select * from premi where id=" + id_target + " or id in (select distinct id_premio from articoli_premi where id_premio_target=" + id_target + ") or id in (select a.id_premio from gruppi_target as g join articoli_premi as a on g.id=a.codice where ";
            query = query + " a.tipo = 'P' and g.id_target = " + id_target + ") group by id order by target desc";
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
            // The schema is read before the data and passed to
            // Utility_lib.rimuovi_mysqldata_datatable; the same is done for the service table.
            adapter.FillSchema(premi, SchemaType.Source);
            new Utility_lib("").rimuovi_mysqldata_datatable(premi);
            adapter.Fill(premi);
            premi.TableName = "PREMI";
            target.Tables.Add(premi);
            //QUI PRENDIAMO LE CLASSIFICAZIONI
            DataTable classificazioni_soglie = new DataTable();
            query = "select * from tabella_target_web_classificazione_soglie";
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(classificazioni_soglie);
            classificazioni_soglie.TableName = "CLASSIFICAZIONI_SOGLIE";
            target.Tables.Add(classificazioni_soglie);
            DataTable gruppi = new DataTable();
            query = "select * from gruppi_target where id_target=" + id_target;
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(gruppi);
            gruppi.TableName = "GRUPPI_TARGET";
            target.Tables.Add(gruppi);
            string id_inseriti = "(";
            foreach (DataRow riga in premi.Rows)
            {
                id_inseriti = id_inseriti + riga["id"]?.ToString() + ",";
            }

            // Builds the IN list and drops the trailing comma. Example: ids 5 and 9 → "(5,9,)" →
            // "(5,9)".
            id_inseriti = id_inseriti + ")";
            id_inseriti = id_inseriti.Replace(",)", ")");
            DataTable contribopremio = new DataTable();
            query = "select * from contributo_premio where id_premio in " + id_inseriti;
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.FillSchema(contribopremio, SchemaType.Source);
            new Utility_lib("").rimuovi_mysqldata_datatable(contribopremio);
            adapter.Fill(contribopremio);
            contribopremio.TableName = "CONTRIBUTO_PREMIO";
            target.Tables.Add(contribopremio);
            DataTable articolipremi = new DataTable();
            query = "select * from articoli_premi where id_premio in " + id_inseriti;
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(articolipremi);
            articolipremi.TableName = "ARTICOLI_PREMI";
            target.Tables.Add(articolipremi);

            //PRENDO I SALVADANAI
            string id_inseritiartso = "(0,";
            foreach (DataRow riga in articolipremi.Rows)
            {
                id_inseritiartso = id_inseritiartso + riga["id"]?.ToString() + ",";
            }
            id_inseritiartso = id_inseritiartso + ")";
            id_inseritiartso = id_inseritiartso.Replace(",)", ")");

            DataTable articolipremisalvadanai = new DataTable();
            query = "select * from articoli_premi_salvadanai where id_artpremio in " + id_inseritiartso;
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(articolipremisalvadanai);
            articolipremisalvadanai.TableName = "ARTICOLI_PREMI_SALVADANAI";
            target.Tables.Add(articolipremisalvadanai);

            //QUI PRENDIAMO LE VALENZE SERVIZI ORA SENZA ID CENTRO (LO PRENDEREMO COI CALCOLI DELLA CLASSIFICA)

            DataTable valenza_servizi = new DataTable();
            // Per-shop weights are joined with the shop's variant and exported per variant,
            // matching how gestisci_valenza_servizio spreads them back by variant.
            query = "select idcontributo, valenza, variante from(SELECT t.* FROM target_valenzaservizi as t join contributo_premio as c on t.idcontributo = c.id where c.id_premio = " + id_target + ") as t join daticentri_varianti as d on t.idcentro = d.idcentro";
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(valenza_servizi);
            valenza_servizi.TableName = "VALENZA_SERVIZI";
            target.Tables.Add(valenza_servizi);

            //QUI PRENDIAMO SOGLIE E VALENZASERVIZI MODELLO WEB
            DataTable soglie = new DataTable();
            query = "select * from tabella_target_web_soglie where id_target="+id_target;
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(soglie);
            soglie.TableName = "SOGLIE_TARGET_WEB";
            target.Tables.Add(soglie);
            DataTable valenza_target_web = new DataTable();
            query = "select t.* from tabella_targetweb_valenzaservizi as t join gruppi_target as g on  t.id_pista = g.id where g.id_target=" + id_target;
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(valenza_target_web);
            valenza_target_web.TableName = "VALENZA_SERVIZI_TARGET_WEB";
            target.Tables.Add(valenza_target_web);
            //QUI PRENDIAMO SOGLIE TARGET VECCHIE VERSIONI
            DataTable soglie2 = new DataTable();
            // The "$PDV$" prefix is stripped from azienda so shop-level thresholds can join their
            // shop's variant; rows whose azienda matches no shop id drop out.
            query = "select s.*,variante from (select s.* from soglie_target_new as s join gruppi_target as g on s.idgruppo=g.id where g.id_target=" + id_target + ") as s join daticentri_varianti as d on REPLACE(azienda,'$PDV$','')=idcentro";
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(soglie2);
            soglie2.TableName = "SOGLIE_TARGET";
            target.Tables.Add(soglie2);

            //EXTRAGARA
            DataTable extragara = new DataTable();
            query = "select t.*,variante from (select * from target_extragara where id_target="+id_target+" and attivo=1) as t join daticentri_varianti as d on REPLACE(azienda,'$PDV$','')=idcentro";
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(extragara);
            extragara.TableName = "EXTRAGARA";
            target.Tables.Add(extragara);

            DataTable extragara_dettagli = new DataTable();
            query = "select * from target_extragara_dettagli where id_target=" + id_target;
            adapter = new MySqlDataAdapter(query, connessione);
            adapter.Fill(extragara_dettagli);
            extragara_dettagli.TableName = "EXTRAGARA_DETTAGLI";
            target.Tables.Add(extragara_dettagli);

            //ASSOCIAZIONE TARGET DUPLICATI
            query = "select * from associazione_target_duplicati where id_premio=" + id_target + " or id_premio in  (select distinct id_premio from articoli_premi where id_premio_target=" + id_target + ") or id_premio in (select a.id_premio from gruppi_target as g join articoli_premi as a on g.id=a.codice where ";
            query = query + " a.tipo = 'P' and g.id_target = " + id_target + ")";
            adapter = new MySqlDataAdapter(query, connessione);
            DataTable associazione_target = new DataTable();
            adapter.Fill(associazione_target);
            associazione_target.TableName = "ASSOCIAZIONE_TARGET";
            target.Tables.Add(associazione_target);

            byte[] dataset_compresso = CompressData.CompressData.CompressDataset(target);
            string esito_operazione = "";
            try
            {
                // An exception from the service leaves esito_operazione empty, which is what the
                // caller receives.
                esito_operazione = obj_ws.ricevi_target("WS_PASSWORD_PLACEHOLDER", dataset_compresso, id_operatore, id_tipologia, soglie_fisse);
            }
            catch (Exception)
            {

            }

            return esito_operazione;
        }

    }
}
