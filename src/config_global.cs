/*
 * Reads and writes configuration tables of MySQL databases: operator button permissions, shop and
 * customer tables, the configurazioni and daticentri settings, and lookup tables such as VAT
 * codes, payments, carriers and units. Each data method opens its own connection through
 * VodaPcConnection.Connessione. It uses connect_master on ip_server, or connect_shop with the ip
 * and nomedb of a daticentri object, and closes the connection when done. Loaders fill DataTables
 * or copy row cells, column by column, into Configurazione objects. Most savers collect Statement
 * entries of value and column name, turn them into an update with Statement.crea_update, run it on
 * the master database and pass the same text to DB_Utility.scriviSqlInLocale. Which list a column
 * sits in decides which databases receive it, so moving a column between save methods changes
 * where that setting is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using System.Net.NetworkInformation;
using System.Globalization;

using TenTec.Windows.iGridLib;

using System.Drawing.Imaging;
using Microsoft.Win32;

namespace AlraLix
{
    /// <summary>
    /// Holds one master server address and one shop list, both fixed at construction. Nothing read
    /// from the databases is cached between calls, so every method reads or writes afresh.
    /// </summary>
    public class config_global
    {
        /// <summary>
        /// Host used for every connect_master call in this class and, in
        /// leggi_codice_installazione, also for connect_shop; it is also handed to each DB_Utility
        /// created by the save methods.
        /// </summary>
        string ip_server = "";

        /// <summary>
        /// Shop list forwarded to every DB_Utility built here; with the one-argument constructor it
        /// stays an empty table with no columns.
        /// </summary>
        DataTable elenco_negozi_attivi = new DataTable();


        /// <summary>
        /// Leaves the shop list as the empty default table, so any DB_Utility created by this
        /// instance receives an empty table.
        /// </summary>
        public config_global(string ip_ser)
        {
            ip_server = ip_ser;
        }


        public config_global(string ip_ser, DataTable elenco_negozi_attivi)
        {
            ip_server = ip_ser;
            // Stores a reference to the caller's table rather than a copy, so rows the caller adds
            // later are seen by later saves.
            this.elenco_negozi_attivi = elenco_negozi_attivi;
        }

        #region TABELLA ACCESSI_GESTIONALE/TABELLA_TAG_PULSANTI

        /// <summary>
        /// Returns the accessi_gestionale rows of one operator. Any exception, including a failed
        /// connection, is caught and dropped, so an error and an operator with no rows both yield
        /// an empty table.
        /// </summary>
        public DataTable dammi_permessi_operatore(string id_operatore)
        {
            DataTable dt = new DataTable();


            try
            {
                MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                string sql = "select * from accessi_gestionale where idutente=@id_operatore";
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                // The id is bound as a parameter rather than spliced into the text, so quotes
                // inside it need no escaping.
                da.SelectCommand.Parameters.AddWithValue("@id_operatore", id_operatore);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex)
            {
            } 

            return dt;
        }


        /// <summary>
        /// Joins each access row of the operator to its button definition in tabella_tag_pulsanti
        /// through tag_pulsante = tag. Because the join is a left join, an access row whose tag has
        /// no definition still comes back, with the button columns empty. Errors are swallowed and
        /// give an empty table.
        /// </summary>
        public DataTable dammi_configurazione_gestionale_operatore(string id_operatore)
        {
            DataTable dt = new DataTable();

            try
            {
                MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                // Here the id is escaped and quoted inside the text instead of bound; a null id
                // becomes the empty string, so the subquery looks for idutente = ''.
                string sql = "select * from (select * from accessi_gestionale where idutente='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(id_operatore ?? "") + "') as accessi left join tabella_tag_pulsanti as tag_pulsanti on accessi.tag_pulsante=tag_pulsanti.tag";
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex)
            {
            } 

            return dt;
        }


        /// <summary>
        /// Lists every button definition sorted by nome_pulsante ascending; like the two reads
        /// above, it returns an empty table on any error.
        /// </summary>
        public DataTable dammi_tabella_tag_pulsanti()
        {
            DataTable dt = new DataTable();

            try
            {
                MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                string sql = "select * from tabella_tag_pulsanti order by nome_pulsante asc";
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex)
            {
            } 

            return dt;
        }

        /// <summary>
        /// Replaces an operator's whole permission set: the existing rows for id_dip are deleted,
        /// then one row is inserted per row of dt_configurazione, taking its tag column. An empty
        /// table therefore leaves the operator with no permissions. True is returned once the
        /// command runs; on failure the exception is rethrown, so false never reaches a caller.
        /// </summary>
        public bool salva_configurazioni_operatore_gestionale(string id_dip, DataTable dt_configurazione)
        {
            bool ok = false;
            MySql.Data.MySqlClient.MySqlConnection conn = null;

            try
            {
                // Escaped once and reused in every statement of the batch.
                string id_dip_sql = MySql.Data.MySqlClient.MySqlHelper.EscapeString(id_dip ?? "");
                string sql = "";
                // The delete must come first in the text so that the inserts rebuild the set from
                // scratch instead of adding to old rows.
                sql += "delete from accessi_gestionale where idutente='" + id_dip_sql + "';";

                // Example: id_dip 7 and two rows with tags A and B give delete ... idutente='7';
                // insert ... tag_pulsante='A'; insert ... tag_pulsante='B'; as one text. Each row
                // needs a column named tag, or the indexer throws before anything is sent.
                foreach (DataRow r in dt_configurazione.Rows)
                {
                    // A DBNull cell turns into an empty string through ToString, so such a row
                    // inserts an empty tag.
                    string tag = r["tag"] == null ? "" : r["tag"].ToString();
                    sql += "insert into accessi_gestionale set idutente='" + id_dip_sql + "',tag_pulsante='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(tag) + "';";
                }



                // The connection is opened only after the whole text is built, so a table without
                // a tag column fails before the database is touched.
                conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
                myCmd.CommandText = sql;
                // All statements go out in a single command text through one ExecuteNonQuery call.
                myCmd.ExecuteNonQuery();
                ok = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }

            return ok;
        }


        /// <summary>
        /// Deletes every accessi_gestionale row of id_dip in one statement; a null id is escaped as
        /// the empty string. Returns true after the command runs and rethrows on failure, so false
        /// never reaches the caller.
        /// </summary>
        public bool elimina_configurazione_operatore_gestionale(string id_dip)
        {
            bool ok = false;
            MySql.Data.MySqlClient.MySqlConnection conn = null;

            try
            {
                string sql = "delete from accessi_gestionale where idutente='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(id_dip ?? "") + "';";

                conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
                myCmd.CommandText = sql;
                myCmd.ExecuteNonQuery();
                ok = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }


            return ok;
        }

        #endregion //ACCESSI GESTIONALE


        #region TABELLA PUNTIVENDITA


        /// <summary>
        /// Reads the whole puntivendita table from the shop database named by obj_mag. Errors are
        /// written to standard error and rethrown.
        /// </summary>
        public DataTable carica_tabella_puntivendita_negozio(daticentri obj_mag)
        {
            DataTable dt = new DataTable();

            MySql.Data.MySqlClient.MySqlConnection conn = null;
            try
            {

                // A null obj_mag reads the master copy of puntivendita instead of a shop's.
                if (obj_mag != null)
                    conn = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);//Database
                else
                    conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                string sql = "select * from puntivendita";
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);

                DataSet ds = new DataSet();
                // An invariant locale makes later string comparisons, sorts and Select filters on
                // this table behave the same on every machine, whatever the user's regional
                // settings; the other loaders set it for the same reason.
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }

            return dt;

        }

        /// <summary>
        /// Writes a point-of-sale record in two places. insert runs on the shop database of obj_mag
        /// and is then passed to DB_Utility.scriviSqlInLocale for that shop; insert_npuntocassa
        /// runs afterwards on the master database. Both strings are executed as given, with no
        /// escaping here. Nothing is caught, so if the shop insert throws the master insert never
        /// runs. obj_mag is dereferenced on the first line, so a null shop throws
        /// NullReferenceException there.
        /// </summary>
        public void salva_tabella_pdv(daticentri obj_mag, string insert, string insert_npuntocassa)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);//Database

            String ip_pdv = obj_mag.ip_remoto;
            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = insert;
            myCmd.ExecuteNonQuery();


            if (obj_mag != null)
            {
                // A new DB_Utility is created for each propagation, carrying ip_server and this
                // instance's shop list.
                DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_attivi);
                db_ut.scriviSqlInLocale(insert, obj_mag);
            }

            conn.Close();





            // The master write comes last, on its own connection, opened only after the shop
            // connection is closed.
            MySql.Data.MySqlClient.MySqlConnection conn_master = new VodaPcConnection.Connessione().connect_master(this.ip_server);
            MySql.Data.MySqlClient.MySqlCommand myCmd_master = conn_master.CreateCommand();
            myCmd_master.CommandText = insert_npuntocassa;
            myCmd_master.ExecuteNonQuery();
            conn_master.Close();
        }


        /// <summary>
        /// Runs one caller-built statement against the shop database of obj_mag, or the master
        /// database when obj_mag is null. Only in the shop case is the same text also handed to
        /// DB_Utility.scriviSqlInLocale for that shop. Exceptions propagate to the caller.
        /// </summary>
        public void salva_tabella_customcliente(daticentri obj_mag, string insert)
        {
            MySql.Data.MySqlClient.MySqlConnection conn;
            if (obj_mag != null)
            {
                conn = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb); ;//Database

                String ip_pdv = obj_mag.ip_remoto;
            }
            else
            {
                conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
            }

            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = insert;
            myCmd.ExecuteNonQuery();

            if (obj_mag != null)
            {
                DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_attivi);
                db_ut.scriviSqlInLocale(insert, obj_mag);
            }

            conn.Close();
        }


        /// <summary>
        /// Same shape as carica_tabella_puntivendita_negozio but for tabella_customcliente: shop
        /// database when obj_mag is given, master otherwise, with errors logged to standard error
        /// and rethrown.
        /// </summary>
        public DataTable carica_tabella_customcliente(daticentri obj_mag)
        {
           DataTable dt = new DataTable();

            MySql.Data.MySqlClient.MySqlConnection conn = null;
            try
            {
                
                if (obj_mag != null)
                    conn = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);//Database
                else
                    conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                string sql = "select * from tabella_customcliente";
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                
                DataSet ds = new DataSet();
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }

            return dt;
            
        }

        #endregion

        #region TABELLA CONFIGURAZIONI
        /// <summary>
        /// Reads every row of configurazioni from the master database into a table. A query error
        /// is only logged to standard error, so a failed query returns an empty table rather than
        /// throwing.
        /// </summary>
        public DataTable carica_configurazioni_base()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "select * from configurazioni";
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                // The connection itself is closed separately in the finally block.
                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn_pdv.Close();
            }


            return dt;
        }


        /// <summary>
        /// Copies every row of daticentri, from the shop database of obj_mag or from the master
        /// database, into a new Configurazione. Only the shop identity fields are filled: contact
        /// details, codes, tokens, headings and the activation flag. Returns null rather than an
        /// empty list when the table has no rows, and rethrows any error.
        /// </summary>
        public List<Configurazione> carica_configurazione_daticentri(daticentri obj_mag)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = null;
            DataTable dt = new DataTable();
            List<Configurazione> lista = new List<Configurazione>();

            string sql = "";
            // The list made above is dropped so that null, not an empty list, signals an empty
            // table; callers must check for null.
            lista = null;



            try
            {

                if (obj_mag != null)
                    conn = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);//Database
                else
                    conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "select * from daticentri";
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);


                if (dt.Rows.Count > 0)
                {


                    lista = new List<Configurazione>();
                    foreach (DataRow rec in dt.Rows)
                    {

                        // Every field below is copied as text with ToString, so a DBNull cell
                        // becomes an empty string instead of failing; a missing column throws and
                        // is rethrown.
                        Configurazione c = new Configurazione("gest_001");

                        c.Email = rec["email"].ToString();
                        c.Tel = rec["tel"].ToString();
                        c.Fax = rec["fax"].ToString();
                        c.Codiceoutlet = rec["codiceoutlet"].ToString();
                        c.Drivetoken = rec["drive_token"].ToString();
                        c.Intestazionenonfiscale = rec["intestazioneNonFiscale"].ToString();
                        c.Denominazione_fattura = rec["denominazioneFattura"].ToString();
                        c.Misuratore = rec["misuratore"].ToString();
                        c.MittenteSms = rec["mittente_sms"].ToString();
                        c.paystore_cod_cli = rec["paystore_cod_cli"].ToString();
                        c.codice_dealer = rec["codice_dealer"].ToString();

                        c.Attivo = rec["attivo"].ToString();
                        c.sbs_credenziali = rec["credenziali_sbs"].ToString();
                        c.sbs_piva_abilitate = rec["sbs_piva_abilitate"].ToString();

                        c.cod_systemaitalia = rec["codice_systemaitalia"].ToString();

                        lista.Add(c);
                    }
                    
                }

                da.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

                conn.Close();
            }



            return lista;
        }



        /// <summary>
        /// Loads the master database's configurazioni settings into one Configurazione, taken from
        /// the first row only. Numeric flags use Convert.ToInt16 or ToInt32, so a DBNull cell
        /// throws InvalidCastException and a value above 32767 in an Int16 column throws
        /// OverflowException. Every such error, a missing column and a failed connection all end in
        /// the outer catch, so null comes back both on failure and when the table is empty.
        /// </summary>
        public Configurazione carica_configurazione_npuntocassa()
        {
            MySql.Data.MySqlClient.MySqlConnection conn = null;
            DataTable dt = new DataTable();

            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                string sql = "select * from configurazioni";
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                if (dt.Rows.Count > 0)
                {
                    // Built with an empty argument, unlike the gest_001 used by the list loaders.
                    Configurazione c_pdv = new Configurazione("");

                    // Example: a multigestore cell holding 1 becomes the short 1; a cell holding
                    // NULL makes Convert throw, and the whole call returns null instead of a
                    // partly filled object.
                    c_pdv.Multigestore = Convert.ToInt16(dt.Rows[0]["multigestore"]);
                    c_pdv.Gestioneimei = Convert.ToInt16(dt.Rows[0]["gestione_imei"]);
                    c_pdv.Gestionesim = Convert.ToInt16(dt.Rows[0]["gestione_sim"]);
                    c_pdv.Zalroviaagenzie = Convert.ToInt16(dt.Rows[0]["zalrovia_agenzie"]);
                    c_pdv.Graficihomepage = Convert.ToInt16(dt.Rows[0]["grafici_homepage"]);
                    c_pdv.Contabilita = Convert.ToInt16(dt.Rows[0]["contabilita"]);

                    c_pdv.Richiedi_backup = Convert.ToInt16(dt.Rows[0]["richiedi_backup"]);
                    c_pdv.Checkdispoglobal = Convert.ToInt16(dt.Rows[0]["check_dispo_global"]);
                    c_pdv.AutoGeneraGiftcard = Convert.ToInt16(dt.Rows[0]["autogenera_giftcard"]);
                    // whatsapp_license and the crm_ counters below go through ToInt32, so they
                    // accept values beyond the Int16 range that the flags allow.
                    c_pdv.WhatsApp_licenze = Convert.ToInt32(dt.Rows[0]["whatsapp_license"]);

                    c_pdv.Targetcongruppi = Convert.ToInt16(dt.Rows[0]["target_con_gruppi"]);
                    c_pdv.Raggruppaperpiste = Convert.ToInt16(dt.Rows[0]["raggruppa_per_piste"]);
                    c_pdv.Corrispettivipergruppo = Convert.ToInt16(dt.Rows[0]["corrispettivi_pergruppo"]);

                    c_pdv.Aggiornaprezzitutticentri = Convert.ToInt16(dt.Rows[0]["aggiorna_prezzi_tutticentri"]);

                    c_pdv.Wsservercliente = dt.Rows[0]["ws_server_cliente"].ToString();
                    c_pdv.Pathdoc = dt.Rows[0]["path_doc"].ToString();

                    c_pdv.Version = dt.Rows[0]["Version"].ToString();



                    c_pdv.fidelity_prefisso = dt.Rows[0]["fidelity_prefisso"].ToString();
                    c_pdv.fidelity_digitale_soglia_min = Convert.ToInt16(dt.Rows[0]["fidelity_digitale_soglia_min"]);
                    c_pdv.fidelity_digitale_qtaGenerazioneAutomatica = Convert.ToInt16(dt.Rows[0]["fidelity_digitale_qta_automatica"]);


                    c_pdv.Trragsocdiverse = dt.Rows[0]["tr_ragsoc_diverse"].ToString();
                    c_pdv.Importaimeitr = Convert.ToInt16(dt.Rows[0]["importa_imei_tr"]);
                    c_pdv.Importasimtr = Convert.ToInt16(dt.Rows[0]["importa_sim_tr"]);
                    c_pdv.Prezzotrragsocdiverse = dt.Rows[0]["prezzo_tr_ragsoc_diverse"].ToString();

                    c_pdv.Venditaaltripdv = Convert.ToInt16(dt.Rows[0]["vendita_altripdv"]);


                    c_pdv.UserwsSms = dt.Rows[0]["user_ws_sms"].ToString();
                    c_pdv.PwdwsSms = dt.Rows[0]["pwd_ws_sms"].ToString();
                    c_pdv.nomeProviderSms = dt.Rows[0]["nomeProviderSms"].ToString();


                    c_pdv.Configgrafica = Convert.ToInt16(dt.Rows[0]["config_grafica"]);
                    c_pdv.Checkdispoglobal = Convert.ToInt16(dt.Rows[0]["check_dispo_global"]);
                    c_pdv.Multicassa = Convert.ToInt16(dt.Rows[0]["multi_cassa"]);
                    c_pdv.Multipostazione = Convert.ToInt16(dt.Rows[0]["multi_postazione"]);
                    c_pdv.Numtelautomatico = Convert.ToInt16(dt.Rows[0]["numtel_automatico"]);
                    c_pdv.DisabilitaOperazioniCassa = Convert.ToInt16(dt.Rows[0]["disabilita_vendite"]);
                    c_pdv.DisabilitaVenditaArticoli = Convert.ToInt16(dt.Rows[0]["disabilita_venditaArticoli"]);
                    c_pdv.Pagamentitre = Convert.ToInt16(dt.Rows[0]["pagamenti_tre"]);
                    c_pdv.Stamparicevuta = dt.Rows[0]["stampa_ricevuta"].ToString();
                    c_pdv.Stampanonfiscale = dt.Rows[0]["stampaNonFiscale"].ToString();

                    c_pdv.Verificaacquisizionedoccli = Convert.ToInt16(dt.Rows[0]["verifica_acq_DocCli"]);
                    c_pdv.Notecreditosuocontogestore = dt.Rows[0]["notecredito_sucontogestore"].ToString();
                    c_pdv.Streetprice = Convert.ToInt16(dt.Rows[0]["street_price"]);
                    c_pdv.Scorporaivafatture = Convert.ToInt16(dt.Rows[0]["scorpora_iva_fatture"]);

                    // The master database's NUM_CHAR_ROW_NON_FISC goes into
                    // Numcharrownonfisc_npuntocassa, while carica_configurazione puts the same
                    // column into Numcharrownonfisc; which property is filled depends on the
                    // loader, not on the column.
                    c_pdv.Numcharrownonfisc_npuntocassa = Convert.ToInt16(dt.Rows[0]["NUM_CHAR_ROW_NON_FISC"]);
                    c_pdv.token_secondhand = Convert.ToString((dt.Rows[0]["token_secondhand"]) == null ? "" : dt.Rows[0]["token_secondhand"]);

                    c_pdv.custom_galrotro_imei = Convert.ToInt16(dt.Rows[0]["custom_galrotro_imei"]);

                    // The abilitaSpese column feeds FunzioniStart_visibili;
                    // salva_configurazioni_zalrovia_npuntocassa_e_tuttipdv writes that property
                    // back to the same column.
                    c_pdv.FunzioniStart_visibili = Convert.ToInt16(dt.Rows[0]["abilitaSpese"]);

                    // Here stampa_etichette and etichetta fill the Gest properties;
                    // carica_configurazione reads the same column names into Stampaetichette__ and
                    // Etichetta__.
                    c_pdv.StampaetichetteGest = Convert.ToInt16(dt.Rows[0]["stampa_etichette"]);
                    c_pdv.EtichettaGest = Convert.ToString((dt.Rows[0]["etichetta"]) == null ? "" : dt.Rows[0]["etichetta"]);

                    c_pdv.Abilita_ModuloDistributore = Convert.ToInt16(dt.Rows[0]["modulo_distributore"]);
                    c_pdv.GestioneCompatibili = Convert.ToInt16(dt.Rows[0]["gestione_compatibilita"]);

                    c_pdv.salvadanai_TIM = dt.Rows[0]["salvadanai_tim"].ToString();



                    // crm_abilitato is read into crm_gest_abilitato here, while
                    // carica_configurazione reads the same column into crm_pdv_abilitato.
                    c_pdv.crm_idcentro_default = dt.Rows[0]["crm_idcentro_default"].ToString();
                    c_pdv.crm_licenze = Convert.ToInt32(dt.Rows[0]["crm_license"]);
                    c_pdv.crm_gest_abilitato = Convert.ToInt32(dt.Rows[0]["crm_abilitato"]);
                    c_pdv.crm_numMax_lavorazioni_contatto = Convert.ToInt32(dt.Rows[0]["crm_max_lavorazioni_per_contatto"]);

                    // link_3cx is read inside its own try, so a configurazioni table without that
                    // column still yields a full object with crm_centralino set to the empty
                    // string, instead of the outer catch returning null.
                    try
                    {
                        c_pdv.crm_centralino = dt.Rows[0]["link_3cx"].ToString();
                    }
                    catch (Exception ex)
                    {
                        c_pdv.crm_centralino = "";
                    }

                    return c_pdv;
                }
                else
                    return null;


            }
            catch (Exception ex)
            {
                // Swallows every error; together with the else branch above, null stands for both
                // an empty table and a failure.
                return null;
            }
            finally
            {
                // The null-conditional call keeps the finally block from throwing when
                // connect_master itself failed and conn was never assigned.
                conn?.Close();
            }

        }


        /// <summary>
        /// Loads configurazioni into a list of Configurazione objects, one per row. The shop
        /// database is used when obj_mag is given with a non-empty nomedb; otherwise the master
        /// database is read. Returns null, not an empty list, when the table has no rows.
        /// Conversion errors, such as DBNull in a column read with Convert.ToInt16, propagate to
        /// the caller, whereas carica_configurazione_npuntocassa turns them into null.
        /// </summary>
        public List<Configurazione> carica_configurazione(daticentri obj_mag)
        {

            MySql.Data.MySqlClient.MySqlConnection conn = null;
            DataTable dt = new DataTable();
            List<Configurazione> lista = new List<Configurazione>();

            try
            {
                string sql = "";

                lista = null;


                // An empty nomedb falls back to the master database, so a daticentri object
                // without a database name reads the master settings instead of failing.
                if (obj_mag != null && !obj_mag.nomedb.Equals(""))
                {
                    conn = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
                }
                else
                {
                    conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                }

                sql = "select * from configurazioni";


                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                if (dt.Rows.Count > 0)
                {


                    lista = new List<Configurazione>();
                    foreach (DataRow rec in dt.Rows)
                    {

                        // Numeric columns go through Convert.ToInt16, so each must be non-null and
                        // within -32768 to 32767; a NULL in any of them aborts the whole load with
                        // InvalidCastException.
                        Configurazione c = new Configurazione("gest_001");

                        c.Stampaimeiscontrino = Convert.ToInt16(rec["stampa_imei_scontrino"]);
                        c.Stampanumtelefono = Convert.ToInt16(rec["stampa_numtelefono"]);
                        c.StampaBarcodeVendita = Convert.ToInt16(rec["barcode_su_vendita"]);
                        c.Notascontoobbligatorio = Convert.ToInt16(rec["nota_sconto_obblig"]);
                        c.Progressivofiscale = Convert.ToInt16(rec["progressivo_fiscale"]);
                        c.Cambiopassword = Convert.ToInt16(rec["cambio_password"]);
                        c.Disattivaflagscontrino = Convert.ToInt16(rec["disattiva_flag_sc"]);
                        c.Contattiobbligatori = Convert.ToInt16(rec["contatti_obblig"]);
                        c.Privacyobbligatoria = Convert.ToInt16(rec["privacy_obbligatoria"]);
                        c.Pathdoc = rec["path_doc"].ToString();
                        c.Emaildestinatari = rec["email_destinatari"].ToString();
                        c.Permetticambioprezzo = Convert.ToInt16(rec["permetti_cambioprezzo"]);
                        c.Permettisconto = Convert.ToInt16(rec["permetti_sconto"]);
                        c.Chisura_obbligaotoria_facoltativa = Convert.ToInt16(rec["chiusura_obbligatoria"]);
                        c.Disattivaflagscontrino = Convert.ToInt16(rec["disattiva_flag_sc"]);
                        c.Verificaacquisizionedoccli = Convert.ToInt16(rec["verifica_acq_doccli"]);
                        c.Checkstatocassa = Convert.ToInt16(rec["check_stato_cassa"]);
                        c.Touch = Convert.ToInt16(rec["touch"]);
                        c.Stampaetichette__ = Convert.ToInt16(rec["stampa_etichette"]);
                        c.Etichetta__ = rec["etichetta"].ToString(); ;
                        c.Raggruppaperpiste = Convert.ToInt16(rec["raggruppa_per_piste"]);
                        c.Targetcongruppi = Convert.ToInt16(rec["target_con_gruppi"]);
                        c.Streetprice = Convert.ToInt16(rec["street_price"]);
                        c.Barcodedacodart = Convert.ToInt16(rec["barcode_da_codart"]);
                        c.Scorporaivafatture = Convert.ToInt16(rec["scorpora_iva_fatture"]);
                        c.Docconscontrino = rec["doc_con_scontrino"].ToString();
                        c.Stampaoperatore = Convert.ToInt16(rec["stampa_operatore"]);
                        c.StampaCodiceArt = Convert.ToInt16(rec["stampa_codiceArt"]);
                        c.Trragsocdiverse = rec["tr_ragsoc_diverse"].ToString();
                        c.Codivaesenzione = rec["codIva_esenzione"].ToString();
                        c.Wsservercliente = rec["ws_server_cliente"].ToString();
                        c.Importaimeitr = Convert.ToInt16(rec["importa_imei_tr"]);
                        c.Importasimtr = Convert.ToInt16(rec["importa_sim_tr"]);
                        c.Progressivodocsuaazienda = Convert.ToInt16(rec["progressivo_doc_suazienda"]);
                        c.Corrispettivipergruppo = Convert.ToInt16(rec["corrispettivi_pergruppo"]);
                        c.Consentiselezioneimei = Convert.ToInt16(rec["consenti_selezione_imei"]);
                        c.Notecreditosuocontogestore = rec["notecredito_sucontogestore"].ToString();
                        c.Docncgestore = rec["doc_ncgestore"].ToString();
                        c.Aggiornaprezzitutticentri = Convert.ToInt16(rec["aggiorna_prezzi_tutticentri"]);
                        c.Contabilita = Convert.ToInt16(rec["contabilita"]);
                        c.Pagamentoncgestore = rec["pagamento_nc_gestore"].ToString();
                        c.Prezzotrragsocdiverse = rec["prezzo_tr_ragsoc_diverse"].ToString();
                        c.Lungscontrino = Convert.ToInt16(rec["lung_scontrino"]);
                        c.ScontrinoCortesia = rec["stampaScontrinoCortesia"].ToString();
                        c.Magraggruppamento = Convert.ToInt16(rec["mag_raggruppamento"]);
                        // This reads lowercase version while carica_configurazione_npuntocassa
                        // reads Version; DataRow lookup falls back to a case-insensitive match
                        // when no exact name exists, so both find the same column.
                        c.Version = rec["version"].ToString();
                        c.Numrowsnonfisc = Convert.ToInt16(rec["NUM_ROWS_NON_FISC"]);
                        c.Numcharrownonfisc = Convert.ToInt16(rec["NUM_CHAR_ROW_NON_FISC"]);

                        c.Installazlocale = Convert.ToInt16(rec["installaz_locale"]);
                        c.TesseraSanitariGestita = Convert.ToInt16(rec["tesseraSanitaria_gestita"]);

                        c.LogicaInvertitaVenditaContatto = Convert.ToInt16(rec["logicaInvertita_VenditaContatto"]);

                        c.Progressivofiscale = Convert.ToInt16(rec["progressivo_fiscale"]);
                        c.Emailassistenza = rec["email_assistenza"].ToString();
                        c.Pwdassistenza = rec["pwd_assistenza"].ToString();

                        c.Multigestore = Convert.ToInt16(rec["multigestore"]);
                        c.Gestioneimei = Convert.ToInt16(rec["gestione_imei"]);
                        c.Gestionesim = Convert.ToInt16(rec["gestione_sim"]);
                        c.Configgrafica = Convert.ToInt16(rec["config_grafica"]);
                        c.Checkdispoglobal = Convert.ToInt16(rec["check_dispo_global"]);
                        c.Multicassa = Convert.ToInt16(rec["multi_cassa"]);
                        c.Multipostazione = Convert.ToInt16(rec["multi_postazione"]);
                        c.Venditaaltripdv = Convert.ToInt16(rec["vendita_altripdv"]);
                        c.Numtelautomatico = Convert.ToInt16(rec["numtel_automatico"]);
                        c.DisabilitaOperazioniCassa = Convert.ToInt16(rec["disabilita_vendite"]);
                        c.DisabilitaVenditaArticoli = Convert.ToInt16(rec["disabilita_venditaArticoli"]);
                        c.Graficihomepage = Convert.ToInt16(rec["grafici_homepage"]);
                        c.Pagamentitre = Convert.ToInt16(rec["pagamenti_tre"]);
                        c.Stamparicevuta = rec["stampa_ricevuta"].ToString();
                        c.Stampanonfiscale = rec["stampaNonFiscale"].ToString();
                        c.Zalroviaagenzie = Convert.ToInt16(rec["zalrovia_agenzie"]);
                        c.Verificaacquisizionedoccli = Convert.ToInt16(rec["verifica_acq_DocCli"]);

                        c.CircolaritaContatti = Convert.ToInt16(rec["circolarita_contatti"]);

                        c.GestioneCompatibili = Convert.ToInt16(rec["gestione_compatibilita"]);

                        c.salvadanai_TIM = rec["salvadanai_TIM"].ToString();
                              

                        c.UserwsSms = dt.Rows[0]["user_ws_sms"].ToString();
                        c.PwdwsSms = dt.Rows[0]["pwd_ws_sms"].ToString();
                        c.nomeProviderSms = dt.Rows[0]["nomeProviderSms"].ToString();
                        c.stampaChiusuraConfig = dt.Rows[0]["tipo_report_chiusura"].ToString();

                        c.pathDefaultSceltaDoc = rec["path_scelta_doc"].ToString();
                        c.rimuoviDocScelto = Convert.ToInt16(rec["rimuovi_doc_scelto"]);
                        c.CodiceAccontoOC2 = dt.Rows[0]["cod_acconto_ordine"].ToString();
                        c.checkContattiConfig = dt.Rows[0]["checkContattiConfig"].ToString();
                        c.abilita_paystore = Convert.ToInt16(rec["abilita_paystore"]);
                        c.settingVenditaWindtre = dt.Rows[0]["setting_venditaWindTre"].ToString();
                        c.start_rt = (dt.Rows[0]["start_rt"]) == null ? "" : dt.Rows[0]["start_rt"].ToString();

                        c.riscossionebuoni_max_gg = dt.Rows[0]["riscossionebuono_max_giorni"].ToString();

                        // richiedi_backup is first turned into a string and then parsed, so a
                        // DBNull cell becomes an empty string and throws FormatException rather
                        // than InvalidCastException.
                        c.Richiedi_backup = Convert.ToInt16(dt.Rows[0]["richiedi_backup"].ToString());

                        c.Sms_OC = dt.Rows[0]["sms_ordinecliente"].ToString();

                        c.privacy_sms = Convert.ToInt16(rec["privacy_sms"]);
                        c.privacy_sms_testo = dt.Rows[0]["privacy_sms_testo"].ToString();

                        c.operatoreAutologin = dt.Rows[0]["id_operatore_autologin"].ToString();
                        c.PrenotazioneImei = Convert.ToInt16(rec["prenotazione_imei"]);
                        c.docPrenotazioneImei = dt.Rows[0]["docprenotazione_imei"].ToString();
                        c.tr_vendita_altropdv = dt.Rows[0]["tr_venditaaltropdv"].ToString();
                        c.ivatr_vendita_altropdv = dt.Rows[0]["ivatr_venditaaltropdv"].ToString();

                        c.token_secondhand = Convert.ToString((dt.Rows[0]["token_secondhand"]) == null ? "" : dt.Rows[0]["token_secondhand"]);
                        c.config_display = Convert.ToString((dt.Rows[0]["config_display"]) == null ? "" : dt.Rows[0]["config_display"]);

                        c.popupRicontatto_software = rec["popupRicontatto_sw"].ToString();
                        c.popupRicontatto_form = rec["popupRicontatto_formAvvio"].ToString();
                        c.popupRicontatto_giorni = Convert.ToInt16(rec["popupRicontatto_giorniPrima"]);

                        c.blocca_funzioni_configurazione = Convert.ToInt16(rec["blocca_AnnulloVendita"]);

                        c.pdvDefault_Venditaaltripdv = dt.Rows[0]["venditaaltropdv_pdvDefault"].ToString();
                        c.invia_vendite_angelia = Convert.ToInt16(rec["invia_vendite_angelia"]);

                        c.file_ricariche_chiusura = Convert.ToInt16(rec["file_jitw3_chiusura"]);

                        c.crm_pdv_abilitato = Convert.ToInt32(rec["crm_abilitato"]);

                        c.fidelity_config = Convert.ToInt16(rec["fidelity_config"]);


                        c.salta_blocco_chiusura = Convert.ToInt16(rec["salta_blocco_chiusura"]);


                        c.note_finanziamento_obbligatorie = Convert.ToInt32(rec["note_finanziamento_obbligatorie"]);

                        c.ritiro_usato_config_ = rec["ritiro_usato_config"].ToString();

                        c.usato_link_tradein_ = rec["link_tradein"].ToString();

                        c.lingua_ = rec["lingua"].ToString();


                        c.bloccaPrelieviVersamenti = Convert.ToInt16(rec["bloccaPrelieviVersamenti"]);
                        c.cashMachine_modello = rec["modello_cashMachine"].ToString();
                        c.cashMachine_ip = rec["ip_cashMachine"].ToString();
                        c.cashMachine_path = rec["path_cashmatic"].ToString();
                        c.cashMachine_pos = Convert.ToInt16(rec["cashMachine_pos"]);


                        c.scontrino_smart = Convert.ToInt16(rec["scontrino_smart"]);

                        lista.Add(c);
                    }
                }

                da.Dispose();
            }
            catch (Exception ex)
            {
                // Rethrown, so conversion and connection errors reach the caller.
                throw ex;
            }
            finally
            {
                conn.Close();
            }

            return lista;
        }


        /// <summary>
        /// Returns the version_pdv value of the shop database named by obj_mag. ExecuteScalar gives
        /// the first column of the first row and null when there are no rows, so the ToString call
        /// then throws. An empty table, a null obj_mag and a connection error all end up as the
        /// empty string.
        /// </summary>
        public string getVersionPDV(daticentri obj_mag)
        {
            try
            {
                MySql.Data.MySqlClient.MySqlConnection conn = null;
                DataTable dt = new DataTable();

                string sql = "";





                conn = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);

                sql = "select version_pdv from version";

                MySql.Data.MySqlClient.MySqlCommand myCmd = new MySql.Data.MySqlClient.MySqlCommand(sql, conn);
                string version_pdv = myCmd.ExecuteScalar().ToString();

                conn.Close();

                return version_pdv;
            }
            catch (Exception ex)
            {
                return "";
            }
        }


        /// <summary>
        /// Writes sixteen switches of the Configurazione to configurazioni on the master database
        /// and nowhere else; no condition is appended to the update text here, and nothing is
        /// caught.
        /// </summary>
        public void ___salva_configurazioni_zalrovia_npuntocassa(Configurazione Configurazione)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";

            // Flags pass through Convert.ToBoolean before ToString, so the value handed to
            // Statement is the text True or False; any nonzero short, such as 2, becomes True. How
            // that text is stored is decided by Statement.
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Multigestore).ToString(), "multigestore", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Gestioneimei).ToString(), "gestione_imei", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Gestionesim).ToString(), "gestione_sim", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Raggruppaperpiste).ToString(), "raggruppa_per_piste", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Targetcongruppi).ToString(), "target_con_gruppi", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Streetprice).ToString(), "street_price", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Importaimeitr).ToString(), "importa_imei_tr", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Importasimtr).ToString(), "importa_sim_tr", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Corrispettivipergruppo).ToString(), "corrispettivi_pergruppo", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Scorporaivafatture).ToString(), "scorpora_iva_fatture", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Notecreditosuocontogestore ?? "", "notecredito_sucontogestore", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Aggiornaprezzitutticentri).ToString(), "aggiorna_prezzi_tutticentri", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Contabilita).ToString(), "contabilita", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Trragsocdiverse ?? "", "tr_ragsoc_diverse", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Graficihomepage).ToString(), "grafici_homepage", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Zalroviaagenzie).ToString(), "zalrovia_agenzie", typeof(int)));

            // No shop receives this update; only the master database is changed.
            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori);

            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();
            conn.Close();
        }


        /// <summary>
        /// Splits one save into two updates of configurazioni. The sixteen switches listed second
        /// run on the master database. The first list, the shop-level options, is never run on the
        /// master connection; its text only goes to DB_Utility.scriviSqlInLocale, for obj_mag when
        /// given and otherwise with no shop.
        /// </summary>
        public void ___salva_configurazioni_zalrovia_admin(Configurazione Configurazione, daticentri obj_mag)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            List<Statement> lista_campi_e_valori_npuntocassa = new List<Statement>();
            string sql = "";

            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Checkstatocassa).ToString(), "check_stato_cassa", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Touch).ToString(), "touch", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Stampaetichette__).ToString(), "stampa_etichette", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Etichetta__ ?? "", "etichetta", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Barcodedacodart).ToString(), "barcode_da_codart", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Docconscontrino ?? "", "doc_con_scontrino", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Codivaesenzione ?? "", "codIva_esenzione", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Wsservercliente ?? "", "ws_server_cliente", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Progressivodocsuaazienda).ToString(), "progressivo_doc_suazienda", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Consentiselezioneimei).ToString(), "consenti_selezione_imei", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Docncgestore ?? "", "doc_ncgestore", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Pagamentoncgestore ?? "", "pagamento_nc_gestore", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Prezzotrragsocdiverse ?? "", "prezzo_tr_ragsoc_diverse", typeof(string)));
            // Counts such as lung_scontrino go through ToInt32, not ToBoolean, so their number
            // survives; example: 40 becomes the text 40 rather than True.
            lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Lungscontrino).ToString(), "lung_scontrino", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Magraggruppamento).ToString(), "mag_raggruppamento", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Touch).ToString(), "touch", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Numrowsnonfisc).ToString(), "NUM_ROWS_NON_FISC", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Numcharrownonfisc).ToString(), "NUM_CHAR_ROW_NON_FISC", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.ScontrinoCortesia ?? "", "stampaScontrinoCortesia", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Installazlocale).ToString(), "installaz_locale", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.TesseraSanitariGestita).ToString(), "tesseraSanitaria_gestita", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.LogicaInvertitaVenditaContatto).ToString(), "logicaInvertita_VenditaContatto", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Progressivofiscale).ToString(), "progressivo_fiscale", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Emailassistenza ?? "", "email_assistenza", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Pwdassistenza ?? "", "pwd_assistenza", typeof(string)));

            // Configgrafica is written with its own ToString, so its value is passed as a number,
            // not collapsed to True or False.
            lista_campi_e_valori.Add(new Statement(Configurazione.Configgrafica.ToString(), "config_grafica", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Checkdispoglobal).ToString(), "check_dispo_global", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Multicassa).ToString(), "multi_cassa", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Multipostazione).ToString(), "multi_postazione", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Venditaaltripdv).ToString(), "vendita_altripdv", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Numtelautomatico).ToString(), "numtel_automatico", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.DisabilitaOperazioniCassa).ToString(), "disabilita_vendite", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.DisabilitaVenditaArticoli).ToString(), "disabilita_venditaArticoli", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Pagamentitre).ToString(), "pagamenti_tre", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Stamparicevuta ?? "", "stampa_ricevuta", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Stampanonfiscale ?? "", "stampaNonFiscale", typeof(string)));

            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.fidelity_config).ToString(), "fidelity_config", typeof(int)));

            lista_campi_e_valori.Add(new Statement(Configurazione.ritiro_usato_config_ ?? "", "ritiro_usato_config", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.usato_link_tradein_ ?? "", "link_tradein", typeof(string)));

            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.note_finanziamento_obbligatorie).ToString(), "note_finanziamento_obbligatorie", typeof(int)));


            // The same sixteen columns that ___salva_configurazioni_zalrovia_npuntocassa
            // writes, taken from the same properties.
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Multigestore).ToString(), "multigestore", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Gestioneimei).ToString(), "gestione_imei", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Gestionesim).ToString(), "gestione_sim", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Raggruppaperpiste).ToString(), "raggruppa_per_piste", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Targetcongruppi).ToString(), "target_con_gruppi", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Streetprice).ToString(), "street_price", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Importaimeitr).ToString(), "importa_imei_tr", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Importasimtr).ToString(), "importa_sim_tr", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Corrispettivipergruppo).ToString(), "corrispettivi_pergruppo", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Scorporaivafatture).ToString(), "scorpora_iva_fatture", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Configurazione.Notecreditosuocontogestore ?? "", "notecredito_sucontogestore", typeof(string)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Aggiornaprezzitutticentri).ToString(), "aggiorna_prezzi_tutticentri", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Contabilita).ToString(), "contabilita", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Configurazione.Trragsocdiverse ?? "", "tr_ragsoc_diverse", typeof(string)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Graficihomepage).ToString(), "grafici_homepage", typeof(int)));
            lista_campi_e_valori_npuntocassa.Add(new Statement(Convert.ToBoolean(Configurazione.Zalroviaagenzie).ToString(), "zalrovia_agenzie", typeof(int)));


            // Only this update executes on the master connection.
            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori_npuntocassa);

            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();

            //metto anche i campi della lista_campi_e_valori che sono specifici per il pdv
            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori);

            // The shop-level text built on the previous step goes only through scriviSqlInLocale;
            // the master database keeps its own values for those columns.
            if (obj_mag != null)
            {
                DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_attivi);
                db_ut.scriviSqlInLocale(sql, obj_mag);
            }
            else
                new DB_Utility(ip_server, elenco_negozi_attivi).scriviSqlInLocale(sql);


            conn.Close();
        }


        /// <summary>
        /// Which columns of configurazioni are written depends on salvanpuntocassa. When it is
        /// false, the per-shop options are written on the central database and also passed to
        /// DB_Utility.scriviSqlInLocale, for obj_mag or, when obj_mag is null, with no shop. When
        /// it is true, the central-only options are written on the central database only. In both
        /// cases the method then calls salva_configurazioni_zalrovia_uguali_pertutti.
        /// </summary>
        public void salva_configurazioni_zalrovia_utente(Configurazione Configurazione, daticentri obj_mag, bool salvanpuntocassa)
        {
            // One master connection serves the single update; it is opened before the branch and
            // closed before the call to salva_configurazioni_zalrovia_uguali_pertutti, which opens
            // its own.
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";


            // The false branch lists the per-shop options; the true branch lists the columns kept
            // on the master database. Both fill the same list, so one update text is built either
            // way.
            if (!salvanpuntocassa)
            {

                // Entries marked typeof(bool) are sent as True or False text; the int-typed
                // entries further down use Convert.ToInt32, which keeps values such as 2 intact.
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Stampaimeiscontrino).ToString(), "stampa_imei_scontrino", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Stampanumtelefono).ToString(), "stampa_numtelefono", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.StampaBarcodeVendita).ToString(), "barcode_su_vendita", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Notascontoobbligatorio).ToString(), "nota_sconto_obblig", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Cambiopassword).ToString(), "cambio_password", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Disattivaflagscontrino).ToString(), "disattiva_flag_sc", typeof(bool)));
                // contatti_obblig and chiusura_obbligatoria go through ToInt32 rather than
                // ToBoolean, so they can hold more than two states.
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Contattiobbligatori).ToString(), "contatti_obblig", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Privacyobbligatoria).ToString(), "privacy_obbligatoria", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Emaildestinatari ?? "", "email_destinatari", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Pathdoc ?? "", "path_doc", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Permettisconto).ToString(), "permetti_sconto", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Chisura_obbligaotoria_facoltativa).ToString(), "chiusura_obbligatoria", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Permetticambioprezzo).ToString(), "permetti_cambioprezzo", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Verificaacquisizionedoccli).ToString(), "verifica_acq_DocCli", typeof(bool)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Checkstatocassa).ToString(), "check_stato_cassa", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Touch).ToString(), "touch", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Stampaetichette__).ToString(), "stampa_etichette", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Etichetta__ ?? "", "etichetta", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Barcodedacodart).ToString(), "barcode_da_codart", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Docconscontrino ?? "", "doc_con_scontrino", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Codivaesenzione ?? "", "codIva_esenzione", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Progressivodocsuaazienda).ToString(), "progressivo_doc_suazienda", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Consentiselezioneimei).ToString(), "consenti_selezione_imei", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Docncgestore ?? "", "doc_ncgestore", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Pagamentoncgestore ?? "", "pagamento_nc_gestore", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Lungscontrino).ToString(), "lung_scontrino", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Magraggruppamento).ToString(), "mag_raggruppamento", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Numrowsnonfisc).ToString(), "NUM_ROWS_NON_FISC", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Numcharrownonfisc).ToString(), "NUM_CHAR_ROW_NON_FISC", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.ScontrinoCortesia ?? "", "stampaScontrinoCortesia", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Installazlocale).ToString(), "installaz_locale", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.TesseraSanitariGestita).ToString(), "tesseraSanitaria_gestita", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.LogicaInvertitaVenditaContatto).ToString(), "logicaInvertita_VenditaContatto", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.blocca_funzioni_configurazione).ToString(), "blocca_AnnulloVendita", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Configgrafica).ToString(), "config_grafica", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Checkdispoglobal).ToString(), "check_dispo_global", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Multicassa).ToString(), "multi_cassa", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Multipostazione).ToString(), "multi_postazione", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Venditaaltripdv).ToString(), "vendita_altripdv", typeof(int)));
                // The same column is also written on its own by
                // salva_configurazioni_personalizzata_zalrovia.
                lista_campi_e_valori.Add(new Statement(Configurazione.pdvDefault_Venditaaltripdv ?? "", "venditaaltropdv_pdvDefault", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.PrenotazioneImei).ToString(), "prenotazione_imei", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.docPrenotazioneImei ?? "", "docprenotazione_Imei", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.tr_vendita_altropdv ?? "", "tr_venditaaltropdv", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.ivatr_vendita_altropdv ?? "", "ivatr_venditaaltropdv", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Numtelautomatico).ToString(), "numtel_automatico", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.DisabilitaOperazioniCassa).ToString(), "disabilita_vendite", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.DisabilitaVenditaArticoli).ToString(), "disabilita_venditaArticoli", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Stamparicevuta ?? "", "stampa_ricevuta", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Stampanonfiscale ?? "", "stampaNonFiscale", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Stampaoperatore).ToString(), "stampa_operatore", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.StampaCodiceArt).ToString(), "stampa_codiceArt", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.CircolaritaContatti).ToString(), "circolarita_contatti", typeof(int)));

                lista_campi_e_valori.Add(new Statement(Configurazione.stampaChiusuraConfig ?? "", "tipo_report_chiusura", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.rimuoviDocScelto).ToString(), "rimuovi_doc_scelto", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.pathDefaultSceltaDoc ?? "", "path_scelta_doc", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.abilita_paystore).ToString(), "abilita_paystore", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.settingVenditaWindtre ?? "", "setting_venditaWindTre", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.riscossionebuoni_max_gg ?? "", "riscossionebuono_max_giorni", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.CodiceAccontoOC2 ?? "", "cod_acconto_ordine", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Sms_OC ?? "", "sms_ordinecliente", typeof(string)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Pagamentitre).ToString(), "pagamenti_tre", typeof(int)));

                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Progressivofiscale).ToString(), "progressivo_fiscale", typeof(bool)));

                lista_campi_e_valori.Add(new Statement(Configurazione.Emailassistenza ?? "", "email_assistenza", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Pwdassistenza ?? "", "pwd_assistenza", typeof(string)));

                
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Venditaaltripdv).ToString(), "vendita_altripdv", typeof(int)));
                // Version is written here in the per-shop branch;
                // salva_configurazioni_zalrovia_solo_per_npuntocassa writes the same column on the
                // master database only.
                lista_campi_e_valori.Add(new Statement(Configurazione.Version ?? "", "Version", typeof(string)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.privacy_sms).ToString(), "privacy_sms", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.privacy_sms_testo ?? "", "privacy_sms_testo", typeof(string)));


                lista_campi_e_valori.Add(new Statement(Configurazione.operatoreAutologin ?? "", "id_operatore_autologin", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.token_secondhand ?? "", "token_secondhand", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.config_display ?? "", "config_display", typeof(string)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.invia_vendite_angelia).ToString(), "invia_vendite_angelia", typeof(int)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.file_ricariche_chiusura).ToString(), "file_jitw3_chiusura", typeof(int)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.crm_licenze).ToString(), "crm_license", typeof(int)));

                // crm_abilitato here comes from crm_pdv_abilitato;
                // salva_configurazioni_zalrovia_solo_per_npuntocassa writes the same column from
                // crm_gest_abilitato.
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.crm_pdv_abilitato).ToString(), "crm_abilitato", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.crm_idcentro_default ?? "", "crm_idcentro_default", typeof(string)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.fidelity_config).ToString(), "fidelity_config", typeof(int)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.salta_blocco_chiusura).ToString(), "salta_blocco_chiusura", typeof(int)));


                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.note_finanziamento_obbligatorie).ToString(), "note_finanziamento_obbligatorie", typeof(int)));

                lista_campi_e_valori.Add(new Statement(Configurazione.ritiro_usato_config_ ?? "", "ritiro_usato_config", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.usato_link_tradein_ ?? "", "link_tradein", typeof(string)));


                lista_campi_e_valori.Add(new Statement(Configurazione.lingua_ ?? "", "lingua", typeof(string)));


                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.bloccaPrelieviVersamenti).ToString(), "bloccaPrelieviVersamenti", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.cashMachine_path ?? "", "path_cashmatic", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.cashMachine_modello ?? "", "modello_cashMachine", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.cashMachine_ip ?? "", "ip_cashMachine", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.cashMachine_pos).ToString(), "cashMachine_pos", typeof(int)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.scontrino_smart).ToString(), "scontrino_smart", typeof(int)));
            }
            else
            {
                // In this branch stampa_etichette, etichetta and NUM_CHAR_ROW_NON_FISC take their
                // values from StampaetichetteGest, EtichettaGest and
                // Numcharrownonfisc_npuntocassa, the properties that
                // carica_configurazione_npuntocassa fills from the master database; the false
                // branch writes the same column names from the shop-level properties.
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.StampaetichetteGest).ToString(), "stampa_etichette", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.EtichettaGest ?? "", "etichetta", typeof(string)));

                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Scorporaivafatture).ToString(), "scorpora_iva_fatture", typeof(int)));
                lista_campi_e_valori.Add(new Statement(Configurazione.Notecreditosuocontogestore ?? "", "notecredito_sucontogestore", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Progressivofiscale).ToString(), "progressivo_fiscale", typeof(bool)));
                // The SMS credentials are saved only in this branch, so they reach the master
                // database and no shop.
                lista_campi_e_valori.Add(new Statement(Configurazione.UserwsSms ?? "", "user_ws_sms", typeof(string)));
                lista_campi_e_valori.Add(new Statement(Configurazione.PwdwsSms ?? "", "pwd_ws_sms", typeof(string)));


                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Numcharrownonfisc_npuntocassa).ToString(), "NUM_CHAR_ROW_NON_FISC", typeof(int)));



                // modulo_distributore is written only from this branch and from
                // salva_configurazioni_zalrovia_solo_per_npuntocassa, both on the master database
                // only.
                lista_campi_e_valori.Add(new Statement(Convert.ToInt32(Configurazione.Abilita_ModuloDistributore).ToString(), "modulo_distributore", typeof(int)));
            }


            // Built after the branch, so the text holds exactly the columns of the branch taken.
            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori);

            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();

            // The master-only branch skips propagation, so those values stay on the master
            // database; only the per-shop text goes to scriviSqlInLocale.
            if (!salvanpuntocassa)
            {
                if (obj_mag != null)
                {
                    DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_attivi);
                    db_ut.scriviSqlInLocale(sql, obj_mag);
                }
                else
                    new DB_Utility(ip_server, elenco_negozi_attivi).scriviSqlInLocale(sql);
            }

            conn.Close();

            // Called last, after this connection is closed, so the four shared fields are saved on
            // every call, whichever branch ran.
            salva_configurazioni_zalrovia_uguali_pertutti(Configurazione);
        }

        /// <summary>
        /// These four fields are written on the central database and then passed to
        /// DB_Utility.scriviSqlInLocale with no shop. That makes them the settings that are kept
        /// the same across the shops. Every call to salva_configurazioni_zalrovia_utente ends
        /// here, whichever branch it took.
        /// </summary>
        public void salva_configurazioni_zalrovia_uguali_pertutti(Configurazione Configurazione)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";

            // checkContattiConfig and the three popupRicontatto fields are read back by
            // carica_configurazione from configurazioni.
            lista_campi_e_valori.Add(new Statement(Configurazione.checkContattiConfig ?? "", "checkContattiConfig", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.popupRicontatto_software ?? "", "popupRicontatto_sw", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.popupRicontatto_form ?? "", "popupRicontatto_formAvvio", typeof(string)));
            // popupRicontatto_giorni uses its own ToString, so a value such as 7 is passed as 7,
            // not as True.
            lista_campi_e_valori.Add(new Statement(Configurazione.popupRicontatto_giorni.ToString(), "popupRicontatto_giorniPrima", typeof(int)));

            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori);

            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();
            // Runs after the master update, so if that update throws, the shared fields are not
            // propagated either.
            new DB_Utility(ip_server, elenco_negozi_attivi).scriviSqlInLocale(sql);

            conn.Close();
        }


        /// <summary>
        /// Writes nine options to configurazioni on the master database only; this method never
        /// calls scriviSqlInLocale, so the shops keep their own values for these columns.
        /// </summary>
        public void salva_configurazioni_zalrovia_solo_per_npuntocassa(Configurazione Configurazione)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";

            // Numeric properties here use plain ToString and give digits such as 1, while
            // StampaetichetteGest below goes through ToBoolean and gives True or False.
            lista_campi_e_valori.Add(new Statement(Configurazione.Venditaaltripdv.ToString(), "vendita_altripdv", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Numcharrownonfisc_npuntocassa.ToString(), "NUM_CHAR_ROW_NON_FISC", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Version ?? "", "version", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.token_secondhand ?? "", "token_secondhand", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.StampaetichetteGest).ToString(), "stampa_etichette", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.EtichettaGest ?? "", "etichetta", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Abilita_ModuloDistributore.ToString(), "modulo_distributore", typeof(int)));
            // crm_gest_abilitato lands in crm_abilitato, the column
            // carica_configurazione_npuntocassa reads it from.
            lista_campi_e_valori.Add(new Statement(Configurazione.crm_gest_abilitato.ToString(), "crm_abilitato", typeof(int)));

            lista_campi_e_valori.Add(new Statement(Configurazione.Pathdoc ?? "", "path_doc", typeof(string)));


            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori);

            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();

            conn.Close();
        }

        /// <summary>
        /// Writes the group-wide options to configurazioni on the master database, then passes the
        /// same update text to DB_Utility.scriviSqlInLocale with no shop argument. Errors are not
        /// caught; if the master update throws, nothing is propagated.
        /// </summary>
        public void salva_configurazioni_zalrovia_npuntocassa_e_tuttipdv(Configurazione Configurazione)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";

            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Multigestore).ToString(), "multigestore", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Gestioneimei).ToString(), "gestione_imei", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Gestionesim).ToString(), "gestione_sim", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Zalroviaagenzie).ToString(), "zalrovia_agenzie", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Corrispettivipergruppo).ToString(), "corrispettivi_pergruppo", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Raggruppaperpiste).ToString(), "raggruppa_per_piste", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Targetcongruppi).ToString(), "target_con_gruppi", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Aggiornaprezzitutticentri).ToString(), "aggiorna_prezzi_tutticentri", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Graficihomepage).ToString(), "grafici_homepage", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Contabilita).ToString(), "contabilita", typeof(int)));

            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Richiedi_backup).ToString(), "richiedi_backup", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.AutoGeneraGiftcard).ToString(), "autogenera_giftcard", typeof(int)));


            lista_campi_e_valori.Add(new Statement(Configurazione.Wsservercliente ?? "", "ws_server_cliente", typeof(string)));


            // The fidelity counts use their own ToString and keep their number; example: a
            // threshold of 50 is written as 50.
            lista_campi_e_valori.Add(new Statement(Configurazione.fidelity_prefisso ?? "", "fidelity_prefisso", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.fidelity_digitale_soglia_min.ToString(), "fidelity_digitale_soglia_min", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.fidelity_digitale_qtaGenerazioneAutomatica.ToString(), "fidelity_digitale_qta_automatica", typeof(int)));


            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Importaimeitr).ToString(), "importa_imei_tr", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Convert.ToBoolean(Configurazione.Importasimtr).ToString(), "importa_sim_tr", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Trragsocdiverse ?? "", "tr_ragsoc_diverse", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Prezzotrragsocdiverse ?? "", "prezzo_tr_ragsoc_diverse", typeof(string)));

            // FunzioniStart_visibili goes to abilitaSpese, the column
            // carica_configurazione_npuntocassa reads it from.
            lista_campi_e_valori.Add(new Statement(Configurazione.FunzioniStart_visibili.ToString(), "abilitaSpese", typeof(int)));

            lista_campi_e_valori.Add(new Statement(Configurazione.GestioneCompatibili.ToString(), "gestione_compatibilita", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.salvadanai_TIM ?? "", "salvadanai_tim", typeof(string)));

            lista_campi_e_valori.Add(new Statement(Configurazione.WhatsApp_licenze.ToString(), "whatsapp_license", typeof(int)));
            lista_campi_e_valori.Add(new Statement(Configurazione.nomeProviderSms ?? "", "nomeProviderSms", typeof(string)));

            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori);

            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();

            // Propagation happens only after the master update has run.
            new DB_Utility(ip_server, elenco_negozi_attivi).scriviSqlInLocale(sql);

            conn.Close();
        }


        /// <summary>
        /// Updates the identity and contact fields of daticentri on the master database and passes
        /// the same text to scriviSqlInLocale. With a shop, the update is limited to the row whose
        /// numcodice equals obj_mag.codice; with no shop, this method adds no condition.
        /// </summary>
        public void salva_configurazioni_zalrovia_daticentri_(Configurazione Configurazione, daticentri obj_mag)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";

            lista_campi_e_valori.Add(new Statement(Configurazione.Email ?? "", "email", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Tel ?? "", "tel", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Fax ?? "", "fax", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.MittenteSms ?? "", "mittente_sms", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.cod_systemaitalia ?? "", "codice_systemaitalia", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Drivetoken ?? "", "drive_token", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.codice_dealer ?? "", "codice_dealer", typeof(string)));

            lista_campi_e_valori.Add(new Statement(Configurazione.Misuratore ?? "", "misuratore", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Codiceoutlet ?? "", "codiceoutlet", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.Intestazionenonfiscale ?? "", "intestazionenonfiscale", typeof(string)));

            lista_campi_e_valori.Add(new Statement(Configurazione.Denominazione_fattura ?? "", "denominazioneFattura", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.paystore_cod_cli ?? "", "paystore_cod_cli", typeof(string)));

            lista_campi_e_valori.Add(new Statement(Configurazione.sbs_credenziali ?? "", "credenziali_sbs", typeof(string)));
            lista_campi_e_valori.Add(new Statement(Configurazione.sbs_piva_abilitate ?? "", "sbs_piva_abilitate", typeof(string)));


            // crea_update builds the update from the column list; the filter, when any, is
            // appended afterwards as plain text.
            sql = new Statement().crea_update("daticentri", lista_campi_e_valori);

            // codice is appended unquoted; example: codice 12 gives ... where numcodice=12, so it
            // must render as a number for the statement to parse.
            if (obj_mag != null)
                sql = sql + " where numcodice=" + obj_mag.codice;


            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();

            // The filtered text, including the numcodice condition, is what the shop receives.
            if (obj_mag != null)
            {
                DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_attivi);
                db_ut.scriviSqlInLocale(sql, obj_mag);
            }
            else
                new DB_Utility(ip_server, elenco_negozi_attivi).scriviSqlInLocale(sql);

            conn.Close();
        }


        /// <summary>
        /// Sets the reparto of the tabella_iva row whose codice matches, on the master database,
        /// then hands the same text to scriviSqlInLocale for obj_mag or with no shop.
        /// </summary>
        public void salva_reg_telematico_zalrovia_daticentri(Configurazione Configurazione, daticentri obj_mag, String reparto, string codice)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";

            lista_campi_e_valori.Add(new Statement(reparto, "reparto", typeof(int)));


            sql = new Statement().crea_update("tabella_iva", lista_campi_e_valori);

            // codice is escaped and quoted, and a null codice becomes '', which matches only rows
            // with an empty code. Example: codice 22 and reparto 3 set reparto to 3 where
            // codice='22'.
            sql = sql + " where codice='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(codice ?? "") + "'";


            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();

            if (obj_mag != null)
            {
                DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_attivi);
                db_ut.scriviSqlInLocale(sql, obj_mag);
            }
            else
                new DB_Utility(ip_server, elenco_negozi_attivi).scriviSqlInLocale(sql);

            conn.Close();
        }

        /// <summary>
        /// Stores the activation date text in start_rt of configurazioni, exactly as passed, on the
        /// master database and then through scriviSqlInLocale. carica_configurazione reads it back
        /// into start_rt as a string, so the format the caller chooses is the format readers get.
        /// </summary>
        public void salva_data_inizio_reg_telematico_zalrovia_daticentri(Configurazione Configurazione, daticentri obj_mag, String data_attivazione)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";

            lista_campi_e_valori.Add(new Statement(data_attivazione, "start_rt", typeof(string)));


            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori);


            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();

            if (obj_mag != null)
            {
                DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_attivi);
                db_ut.scriviSqlInLocale(sql, obj_mag);
            }
            else
                new DB_Utility(ip_server, elenco_negozi_attivi).scriviSqlInLocale(sql);

            conn.Close();
        }


        /// <summary>
        /// Lists the VAT codes with rate, label and reparto from the master database. Errors are
        /// only logged, so a failed query yields an empty table.
        /// </summary>
        public DataTable iva(string visibile)
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "select codice,aliquota,dicitura,reparto from tabella_iva";
                // Only the exact strings 1 and 0 add a condition, keeping visible or hidden rows;
                // example: an empty string or 2 falls through and returns every row.
                if (visibile.Equals("1"))
                    sql += " where visibile='1'";
                else if (visibile.Equals("0"))
                    sql += " where visibile='0'";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn_pdv.Close();
            }


            return dt;
        }



        /// <summary>
        /// Returns all of tabella_pagamenti from the master database; errors are logged to standard
        /// error and rethrown, unlike iva and um, which only log.
        /// </summary>
        public DataTable tipo_pagamenti()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "Select * from tabella_pagamenti";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_pdv.Close();
            }


            return dt;
        }

        /// <summary>
        /// An empty codice_pagamento returns every row; any other value is escaped and matched
        /// against cod_pag. A null argument throws on the Equals call inside the try and is logged
        /// and rethrown.
        /// </summary>
        public DataTable rate_pagamenti(string codice_pagamento)
        {
            /*la funzione restituisce il %interesse di codice_pagamento passato o tutti i %interesse di tabella_rate_pagamneti se non  passato*/
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                // The trailing space keeps the statement valid when the where clause is appended.
                sql = "Select * from tabella_rate_pagamenti ";
                if (!codice_pagamento.Equals(""))
                    sql += " where cod_pag='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(codice_pagamento) + "'";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_pdv.Close();
            }


            return dt;
        }


        /// <summary>
        /// Reads only the causale column of tabella_causali_trasporto from the master database;
        /// errors are logged and rethrown.
        /// </summary>
        public DataTable causali_trasporto()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "Select causale from tabella_causali_trasporto";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_pdv.Close();
            }


            return dt;
        }

        /// <summary>
        /// Reads only descrizione from tabella_aspetto_beni, with the same log-and-rethrow
        /// handling.
        /// </summary>
        public DataTable aspetto_beni()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "Select descrizione from tabella_aspetto_beni";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_pdv.Close();
            }


            return dt;
        }
        /// <summary>
        /// Returns every column of tabella_vettori from the master database; errors are logged and
        /// rethrown.
        /// </summary>
        public DataTable carica_vettori()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "Select * from tabella_vettori";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_pdv.Close();
            }

            return dt;
        }

        /// <summary>
        /// Returns all columns of tabella_campi_articolo from the master database; errors are
        /// logged and rethrown.
        /// </summary>
        public DataTable campiArtAggiuntivi()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "select * from tabella_campi_articolo";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_pdv.Close();
            }

            return dt;
        }


        /// <summary>
        /// Returns config_controllo_campi from the master database as is; any error is logged and
        /// rethrown.
        /// </summary>
        public DataTable config_controllo_campi()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "select * from config_controllo_campi";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_pdv.Close();
            }

            return dt;
        }

        /// <summary>
        /// Returns the um and id columns of tabella_um. Unlike most of its neighbours it does not
        /// rethrow, so a query failure gives an empty table and shows only on standard error.
        /// </summary>
        public DataTable um()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "select um,id from tabella_um";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn_pdv.Close();
            }


            return dt;
        }


        /// <summary>
        /// Returns all of tipo_movimenti from the master database, with log-and-rethrow error
        /// handling.
        /// </summary>
        public DataTable tipo_movimenti()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "select * from tipo_movimenti";

                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn_pdv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);

                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_pdv.Close();
            }

            return dt;
        }


        /// <summary>
        /// Reads path_imgFolder_art from version_interno on the master database. No rows or a NULL
        /// cell give an empty string; an exception during the read gives the fallback path c:\\
        /// instead, so a failure cannot be told apart from a configured value of c:\\.
        /// </summary>
        public string pathFolderImgArt()
        {
            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;


            string sql = "";
            string path_imgFolder_art = "";

            try
            {
                conn_pdv = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                sql = "select * from version_interno";


                MySql.Data.MySqlClient.MySqlCommand myCmd = new MySql.Data.MySqlClient.MySqlCommand(sql, conn_pdv);
                MySql.Data.MySqlClient.MySqlDataReader myReader = myCmd.ExecuteReader();

                // Only the first row is read; further rows are ignored.
                if (myReader.HasRows)
                {
                    myReader.Read();

                    path_imgFolder_art = System.Convert.IsDBNull(myReader["path_imgFolder_art"]) == true ? "" : System.Convert.ToString(myReader["path_imgFolder_art"]);
                }

                myReader.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                path_imgFolder_art = "c:\\";
            }
            finally
            {
                conn_pdv.Close();
            }


            return path_imgFolder_art;
        }



        /// <summary>
        /// Returns codice_installazione from the version table, of the master database when db is
        /// empty and otherwise of database db on the same ip_server host. Nothing is caught, so
        /// connection and query errors reach the caller.
        /// </summary>
        public string leggi_codice_installazione(string db)
        {
            string codice_installazione = "";

            MySql.Data.MySqlClient.MySqlConnection conn_pdv = null;
            // A null db throws NullReferenceException here, before any connection is made.
            if (db.Equals(""))
                conn_pdv = new VodaPcConnection.Connessione().connect_master(ip_server);
            else
                conn_pdv = new VodaPcConnection.Connessione().connect_shop(ip_server, db);


            string sql = "select codice_installazione from version";
            MySql.Data.MySqlClient.MySqlCommand myCmd = conn_pdv.CreateCommand();
            myCmd.CommandText = sql;
            MySql.Data.MySqlClient.MySqlDataReader myReader = myCmd.ExecuteReader();
            // Each row overwrites the value, so the last row read wins; with no rows the result
            // stays empty.
            while (myReader.Read())
            {

                // Convert.ToString turns a DBNull cell into an empty string.
                codice_installazione = Convert.ToString(myReader["codice_installazione"]);

            }

            myReader.Close();

            conn_pdv.Close();

            return codice_installazione;
        }


       
        /// <summary>
        /// Saves only venditaaltropdv_pdvDefault on the master database and then passes the same
        /// text to scriviSqlInLocale, for obj_mag or with no shop.
        /// salva_configurazioni_zalrovia_utente writes the same column from
        /// pdvDefault_Venditaaltripdv.
        /// </summary>
        public void salva_configurazioni_personalizzata_zalrovia(string pdv_destinazione_default, daticentri obj_mag)
        {
            MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

            List<Statement> lista_campi_e_valori = new List<Statement>();
            string sql = "";
            
            lista_campi_e_valori.Add(new Statement(pdv_destinazione_default, "venditaaltropdv_pdvDefault", typeof(string)));

            sql = new Statement().crea_update("configurazioni", lista_campi_e_valori);

            MySql.Data.MySqlClient.MySqlCommand myCmd = conn.CreateCommand();
            myCmd.CommandText = sql;
            myCmd.ExecuteNonQuery();

            if (obj_mag != null)
            {
                DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_attivi);
                db_ut.scriviSqlInLocale(sql, obj_mag);
            }
            else
                new DB_Utility(ip_server, elenco_negozi_attivi).scriviSqlInLocale(sql);

            conn.Close();
        }



        #endregion

    }
}
