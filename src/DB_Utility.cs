/*
 * Reads and writes a master MySQL database and per-shop databases, and feeds a replication queue:
 * the `sql` table on the master, where each row pairs the text of a statement with the ip of the
 * shop it is meant for. Shop metadata comes from the shop table given to the constructor (columns
 * such as aperto, ip, iplocal, Nomedb, numcodice) or from daticentri queries on the master. Most
 * scriviSqlInLocale overloads run a statement directly on shop databases, swallow per-shop
 * failures, then hand the text to a scriviInSql overload. Each scriviInSql overload queues text
 * only for shops whose aperto is SI and whose ip is non-empty. Other methods read and update
 * licence and installation fields in version tables, list shops by company or name, and run
 * one-off data maintenance.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using VodaPcConnection;
using System.Threading;

namespace AlraLix
{
    /// <summary>
    /// Holds the master host and the shop list that every method shares. Each call opens its own
    /// master or shop connection through Connessione; the overloads that receive a connection,
    /// command or transaction from the caller use that object and do not close it, so the caller
    /// keeps ownership of it.
    /// </summary>
    public class DB_Utility
    {
        /// <summary>
        /// Host passed to connect_master in every master call; registra_codice_pdv_ also uses it as
        /// the host of a shop database.
        /// </summary>
        private string ip_server = "";        
        /// <summary>
        /// The constructor's DataTable itself, not a copy, so rows the caller adds or changes later
        /// are seen by the fan-out loops and by the Select lookups here.
        /// </summary>
        private DataTable elenco_negozi = null;
        /// <summary>
        /// When true, list queries start from "where 1=1" instead of attivo='SI', so inactive shops
        /// are included, and the cached-list shortcuts in the ByRagsoc and ByCodAzienda lookups are
        /// bypassed in favour of a fresh query.
        /// </summary>
        private bool visualizzazione_negozi_nonattivi = false;
 
        /// <summary>
        /// Leaves the inactive-shop flag false, so list queries return only rows with attivo='SI'.
        /// </summary>
        public DB_Utility(string ip_ser, DataTable elenco_negozi_attivi)
        {
            this.ip_server = ip_ser;
            this.elenco_negozi = elenco_negozi_attivi;
        }

        /// <summary>
        /// Same as the two-argument constructor, but lets the caller include inactive shops in the
        /// list queries.
        /// </summary>
        public DB_Utility(string ip_ser, DataTable elenco_negozi_attivi, bool visualizza_pdv_nonattivi)
        {
            this.ip_server = ip_ser;
            this.elenco_negozi = elenco_negozi_attivi;
            this.visualizzazione_negozi_nonattivi = visualizza_pdv_nonattivi;
        }
        /// <summary>
        /// The update has no WHERE clause, so it sets vultima on every row of the master version
        /// table.
        /// </summary>
        public void set_ricalcolo_salvadanaiotim_dafare(string valore)
         {
        MySqlConnection cn1 = new Connessione().connect_master(ip_server);
             MySqlCommand cmd = cn1.CreateCommand();
             string query_sql = "update version set vultima=@valore";
             cmd.CommandText = query_sql;
             cmd.Parameters.AddWithValue("@valore", valore);
             cmd.ExecuteNonQuery();
             cn1.Close();
         }

        /// <summary>
        /// Returns vultima from the master version table; if several rows exist the loop keeps the
        /// last one, and with no rows the result is the empty string.
        /// </summary>
        public string get_ricalcolo_salvadanaiotim_dafare()
        {
           string ritorno = "";
            MySqlConnection cn1 = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = cn1.CreateCommand();
            string sq = "select vultima from version";
            cmd.CommandText = sq;             
            MySqlDataReader reader = cmd.ExecuteReader();            
            while (reader.Read())
            {
                // A DataReader gives DBNull.Value rather than null for an empty column, and
                // DBNull's ToString is the empty string, so a NULL vultima also comes back as "".
                ritorno = reader["vultima"] == null ? "" : reader["vultima"].ToString();                
            }                
            reader.Close();
            cn1.Dispose();
            return ritorno;
        }
        /// <summary>
        /// Lists electronic invoices that match the filter below and mails the list; when nothing
        /// matches, a fixed message is mailed instead.
        /// </summary>
        public void controlla_fattureelettroniche_errate()
        {
            MySqlConnection cn_master = new Connessione().connect_master(ip_server);

            // The inner select keeps only carscar rows whose document type has fatt_elettronica=1
            // and whose document year passes a fixed threshold; the join to log_fatturazione then
            // needs a matching id and idcentro, a non-empty sent file name and a send date before
            // a fixed cutoff.
            string strmag_fatt = "select c.magazzino,c.numerodoc,c.suffisso_numero_doc as suffisso from (select c.* from carscar as c join tipo_movimenti as t on c.Documento=t.codice where t.fatt_elettronica=1 and year(Datadoc)>2018  ) as c  join ";
            strmag_fatt += " log_fatturazione as l on c.id = l.idcarscar and c.idcentro = l.idcentro  where c.documento = 'FC' and c.totiva > 0 and nome_file_aruba<> '' and data_invio<20190108";
            // Fill runs outside the try, so a failing query reaches the caller, while anything
            // thrown while building or sending the mail is caught and discarded.
            MySqlDataAdapter daMag = new MySqlDataAdapter(strmag_fatt, cn_master);
            DataTable dtMag = new DataTable();
            daMag.Fill(dtMag);
            try
            {
                string testo = "";
                string magazzino = "";
                // One block per row: for magazzino M1, numerodoc 12 and suffisso A the text gains
                // "***M1 -12-A***" followed by Environment.NewLine and an extra CR LF.
                foreach (DataRow ds in dtMag.Rows)
                {
                    testo += "***" + (ds["magazzino"] == null ? "" : ds["magazzino"].ToString());
                    testo += " -" + (ds["numerodoc"] == null ? "" : ds["numerodoc"].ToString());
                    testo += "-" + (ds["suffisso"] == null ? "" : ds["suffisso"].ToString());
                    testo += "***" + System.Environment.NewLine + "\r\n";
                    // Overwritten on every row, so the mail subject names the store of the last
                    // row returned.
                    magazzino = ds["magazzino"] == null ? "" : ds["magazzino"].ToString();
                }
                // With no rows, the body is replaced and magazzino stays empty, so the subject
                // carries no store code.
                if(dtMag.Rows.Count == 0)
                    testo = "NESSUNA FATTURA CON IVA";
                email miamail = new email();
                miamail.sendMail("notifiche@mittente.example", "SERVER " + magazzino, "assistenza@destinatario.example", "NUOVA ESTRAZIONE - FATTURE ERRATE " + magazzino, testo, null, "");    

            }
            catch (Exception e)
            {

            }
            

  
        }

        /// <summary>
        /// Sets codice_installazione on every row of a version table: the master's when obj_mag is
        /// null, otherwise the shop database named by obj_mag.nomedb on host obj_mag.ip.
        /// </summary>
        public void registra_codice_azienda(string codice, daticentri obj_mag)
        {
            MySqlConnection cn1 = null;
            if(obj_mag == null)
                  cn1 = new Connessione().connect_master(ip_server);
            else
                cn1 = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);

            string query_sql = "update version set codice_installazione=@codice";
            MySqlCommand cmd = cn1.CreateCommand();
            cmd.CommandText = query_sql;
            cmd.Parameters.AddWithValue("@codice", codice);
            cmd.ExecuteNonQuery();                                 
            cn1.Close();            
        }

        /// <summary>
        /// Writes codice_installazione into the version table of database nomedb on the master
        /// host; returns true only if the update ran without throwing, false otherwise.
        /// </summary>
        public bool registra_codice_pdv_(string codice, string nomedb)
        {
            bool ritorno = false;
            MySqlConnection cn1 = new Connessione().connect_shop(ip_server, nomedb);
            try
            {
                string query_sql = "update version set codice_installazione=@codice";
                MySqlCommand cmd = cn1.CreateCommand();
                cmd.CommandText = query_sql;
                cmd.Parameters.AddWithValue("@codice", codice);
                cmd.ExecuteNonQuery();
                cn1.Close();
                ritorno = true;
            }
            catch (Exception err) {
                ritorno = false;
            }
            finally{
                cn1.Close();
            }
            return ritorno;
    }

        /// <summary>
        /// Clears codice_installazione in the master version table and in the version table of the
        /// database named by the argument, both in one batch over the master connection; returns
        /// false if the batch throws.
        /// </summary>
        public bool elimina_codice_azienda(string nomecentropdv)
        {
            bool ritorno = false;
            MySqlConnection cn1 = new Connessione().connect_master(ip_server);
            try
            {
                // The second statement reaches the shop database by qualifying the table with the
                // quoted database name, so no separate shop connection is opened.
                string query_sql = "update version set codice_installazione='';update " + nome_database(nomecentropdv) + ".version set codice_installazione='';";
                MySqlCommand cmd = cn1.CreateCommand();
                cmd.CommandText = query_sql;
                cmd.ExecuteNonQuery();
                cn1.Close();
                ritorno = true;
            }
            catch (Exception err) {
                ritorno = false;
            }
            finally {
                cn1.Close();
            }
            return ritorno;
        }

        /// <summary>
        /// Wraps a name in backticks and doubles any backtick inside it, so a database name can be
        /// pasted into SQL text: neg`1 becomes `neg``1`.
        /// </summary>
        private static string nome_database(string nome)
        {
            return "`" + (nome ?? "").Replace("`", "``") + "`";
        }
        //2017-11-14
        public void registra_tipolicenza(string codice)
        {
            // Sets tipo_licenza on every row of the master version table, since the update has no
            // WHERE clause.
            MySqlConnection cn1 = new Connessione().connect_master(ip_server);
            string query_sql = "update version set tipo_licenza=@codice";
            MySqlCommand cmd = cn1.CreateCommand();
            cmd.CommandText = query_sql;
            cmd.Parameters.AddWithValue("@codice", codice);
            cmd.ExecuteNonQuery();
            cn1.Close();
        }
        //2017-11-14
        public void registra_datalicenza(string datalicenza)
        {
            // Stores the licence date as the string the caller gives; the column's type decides
            // how MySQL reads it.
            MySqlConnection cn1 = new Connessione().connect_master(ip_server);
            string query_sql = "update version set data_licenza=@datalicenza";
            MySqlCommand cmd = cn1.CreateCommand();
            cmd.CommandText = query_sql;
            cmd.Parameters.AddWithValue("@datalicenza", datalicenza);
            cmd.ExecuteNonQuery();
            cn1.Close();
        }
        //2017-11-14
        public DateTime dammi_datalicenza()
        {
            // Defaults to 365 days before now when the version table has no rows or data_licenza
            // is NULL; with several rows the last one read wins.
            DateTime ritorno = DateTime.Now.AddDays(-365);  
            MySqlConnection cn1 = new Connessione().connect_master(ip_server);

            string query_sql = "select data_licenza from  version";
            MySqlCommand cmdp = cn1.CreateCommand();
            cmdp.CommandText = query_sql;
            MySqlDataReader reader = cmdp.ExecuteReader();
            while (reader.Read())
            {
                ritorno = Convert.IsDBNull(reader["data_licenza"]) ? DateTime.Now.AddDays(-365) : Convert.ToDateTime(reader["data_licenza"]);
            }
            reader.Close();
            cn1.Close();
            return ritorno;
        }

        /// <summary>
        /// Fills the two ref arguments from the master version table; with no rows, or if anything
        /// throws, they keep the values the caller passed in, because every exception is discarded.
        /// </summary>
        public void dammi_codice_azienda(ref string codice_azienda, ref int tipo_licenza)
        {
            try
            {
                MySqlConnection cn1 = new Connessione().connect_master(ip_server);

                string query_sql = "select codice_installazione,tipo_licenza from version";
                MySqlCommand cmdp = cn1.CreateCommand();
                cmdp.CommandText = query_sql;
                MySqlDataReader reader = cmdp.ExecuteReader();
                while (reader.Read())
                {
                    // NULL becomes an empty code and, on the next line, a licence type of 0.
                    codice_azienda = Convert.IsDBNull(reader["codice_installazione"]) ? "" : Convert.ToString(reader["codice_installazione"]);
                    tipo_licenza = Convert.IsDBNull(reader["tipo_licenza"]) ? 0 : Convert.ToInt32(reader["tipo_licenza"]);
                }
                reader.Close();
                cn1.Close();
            }
            catch (Exception e)
            {

            }
            }

        /// <summary>
        /// Backs up documenti_ordini into documenti_ordini_copy189, then swaps the values of
        /// IDDocCentro and idMaster in every row.
        /// </summary>
        public void aggiornamento_versione_188 ()
        {
            MySqlConnection cn_master = new Connessione().connect_master(ip_server);
            MySqlCommand cmdp = cn_master.CreateCommand();
            //02-08-2016 backup 
            string query_master = "DROP TABLE IF EXISTS `documenti_ordini_copy189`;CREATE TABLE `documenti_ordini_copy189` (`IDDocMaster` varchar(10) NOT NULL default '',`IDDocCentro` varchar(10) NOT NULL default '',";
            query_master += "`idMaster` int(5) NOT NULL default '0',`idCentro` int(5) NOT NULL default '0',PRIMARY KEY(`IDDocMaster`,`IDDocCentro`),KEY `IDDocMaster` (`IDDocMaster`,`idMaster`),KEY `IDDocCentro` (`IDDocCentro`,`idCentro`)";
            query_master += ") ENGINE = InnoDB DEFAULT CHARSET = latin1 ;";
            // The copy is dropped, recreated and filled first, so the pairing before the swap
            // survives in the backup table.
            query_master += "insert into documenti_ordini_copy189 select * from documenti_ordini;";
            cmdp.CommandText = query_master;
            cmdp.ExecuteNonQuery();

            // Three updates through a temporary column: for IDDocCentro 5 and idMaster 9, id_tmp
            // becomes 5, IDDocCentro becomes 9 and idMaster takes 5 from id_tmp. Running the
            // method twice swaps the values back and replaces the backup with the already-swapped
            // rows.
            query_master = "alter TABLE documenti_ordini add COLUMN id_tmp int(10) DEFAULT null;update documenti_ordini set id_tmp = IDDocCentro;update documenti_ordini set IDDocCentro = idmaster;update documenti_ordini set idmaster = id_tmp;";
            query_master += "alter table documenti_ordini drop column id_tmp; ";
            cmdp.CommandText = query_master;
            cmdp.ExecuteNonQuery();

            cn_master.Close();
        }

        /// <summary>
        /// Copies into the shop's articoli_premi the rows of npuntocassa.articoli_premi that the
        /// shop lacks and whose codice is a target of a premi row with target=1 and a fixed start
        /// date, then queues each copy for the shop's remote address.
        /// </summary>
        public void aggiungi_articoli_preminonesistenti(daticentri obj_mag) {
            MySqlConnection cn1 = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
            string ip_remoto = obj_mag.ip_remoto;
            MySqlCommand cmd = cn1.CreateCommand();
            // Runs on the shop connection, so the unqualified articoli_premi and premi names refer
            // to the shop database while npuntocassa is named explicitly.
            string query = "select * from npuntocassa.articoli_premi where id not in (select id from articoli_premi) and codice in (select codice_target from premi where target=1 and data_dal>=20161101);";
            DataTable dt = new DataTable();
            MySqlDataAdapter da_p = new MySqlDataAdapter(query,cn1);
            da_p.Fill(dt);
            // DataRow returns DBNull.Value for NULL columns and its ToString is "", so empty
            // columns are written as '' in the insert below.
            foreach (DataRow dr in dt.Rows) {
                string id_contributo = dr["id_contributo"] == null ? "" : dr["id_contributo"].ToString();
                string id_premio = dr["id_premio"] == null ? "" : dr["id_premio"].ToString();
                string codice = dr["codice"] == null ? "" : dr["codice"].ToString();
                string taggy = dr["taggy"] == null ? "" : dr["taggy"].ToString();
                string principale = dr["principale"] == null ? "" : dr["principale"].ToString();
                // Decimal columns may be formatted with a comma by the current culture; 12,5
                // becomes 12.5 so MySQL reads the number.
                string sconto = dr["sconto"] == null ? "" : dr["sconto"].ToString().Replace(",",".");
                string upfront = dr["upfront"] == null ? "" : dr["upfront"].ToString().Replace(",", ".");
                string scontrino = dr["scontrino"] == null ? "" : dr["scontrino"].ToString();
                string sim = dr["sim"] == null ? "" : dr["sim"].ToString();
                string fattura_ds = dr["fattura_ds"] == null ? "" : dr["fattura_ds"].ToString();
                string fatturads = dr["fatturads"] == null ? "" : dr["fatturads"].ToString();
                string imei = dr["imei"] == null ? "" : dr["imei"].ToString();
                string telefono = dr["tel"] == null ? "" : dr["tel"].ToString();
                string vendita = dr["vendita"] == null ? "" : dr["vendita"].ToString();
                string id_articoli_premi = dr["id"] == null ? "" : dr["id"].ToString();
                string id_contributo_target = dr["id_contributo_target"] == null ? "" : dr["id_contributo_target"].ToString();
                string id_premio_target = dr["id_premio_target"] == null ? "" : dr["id_premio_target"].ToString();
                string da_scaricare = dr["da_scaricare"] == null ? "" : dr["da_scaricare"].ToString();
                string premio = dr["premio"] == null ? "" : dr["premio"].ToString();
                string prezzo = dr["prezzo"] == null ? "" : dr["prezzo"].ToString().Replace(",", ".");
                string visibile_servizio = dr["visibile_servizio"] == null ? "" : dr["visibile_servizio"].ToString();
                string prezzo_dinamico = dr["prezzo_dinamico"] == null ? "" : dr["prezzo_dinamico"].ToString();
                string is_opzione = dr["is_opzione"] == null ? "" : dr["is_opzione"].ToString();
                string min_step = dr["min_step"] == null ? "" : dr["min_step"].ToString();
                string max_step = dr["max_step"] == null ? "" : dr["max_step"].ToString();
                string step = dr["step"] == null ? "" : dr["step"].ToString();
                string title_step = dr["titolo_step"] == null ? "" : dr["titolo_step"].ToString().Replace("'","''");
                string tipo = dr["tipo"] == null ? "" : dr["tipo"].ToString();
                string documenti = dr["documenti"] == null ? "" : dr["documenti"].ToString();
                string codice_articolo = dr["codice_articolo"] == null ? "" : dr["codice_articolo"].ToString();
                string somma_canone = dr["somma_canone"] == null ? "" : dr["somma_canone"].ToString();
                string raccogli_canone = dr["raccogli_canone"] == null ? "" : dr["raccogli_canone"].ToString();
                string gestione_stato = dr["gestione_stato"] == null ? "" : dr["gestione_stato"].ToString();

                
                // Deleting by id first means re-running the method for the same row replaces it
                // instead of failing on a duplicate id. Only codice and titolo_step have quotes
                // doubled; other values go into the text unchanged.
                string query_inserimento = "delete from articoli_premi where id='" + id_articoli_premi + "';insert into articoli_premi(id_contributo,id_premio,codice,taggy,principale,sconto,upfront,scontrino,sim,fattura_ds,";
                query_inserimento += "fatturads,min_step,max_step,step,titolo_step,tipo,documenti,codice_articolo,somma_canone,raccogli_canone,gestione_stato,imei,tel,vendita,id,";
                query_inserimento += "id_contributo_target,id_premio_target,da_scaricare,premio,prezzo,visibile_servizio,prezzo_dinamico,is_opzione) ";
                query_inserimento += " values('" + id_contributo + "','" + id_premio + "','" + codice.Replace("'","''") + "','" + taggy + "','" + principale + "','" + sconto + "','" + upfront + "','" + scontrino + "','";
                query_inserimento += sim + "','" + fattura_ds + "','" + fatturads + "','" + min_step + "','" + max_step + "','" + step + "','" + title_step + "','" + tipo + "','" + documenti + "','" + codice_articolo + "','";
                query_inserimento += somma_canone + "','" + raccogli_canone + "','" + gestione_stato + "','" + imei + "','" + telefono + "','" + vendita + "','" + id_articoli_premi + "','";
                query_inserimento += id_contributo_target + "','" + id_premio_target  + "','" + da_scaricare + "','" + premio + "','" + prezzo + "','" + visibile_servizio + "','" + prezzo_dinamico + "','" + is_opzione + "')";
                cmd.CommandText = query_inserimento;
                // The same command object is reused for each row; the statement runs on the shop
                // first, then the identical text is queued through scriviInSql for
                // obj_mag.ip_remoto.
                cmd.ExecuteNonQuery();
                scriviInSql(query_inserimento,obj_mag);                                

            }

               


        }

        /// <summary>
        /// Returns daticentri rows whose denominazioneFattura contains the argument; trailing
        /// spaces are trimmed before matching.
        /// </summary>
        public DataTable dammi_dati_centroByDenominazione(string strDenominazione)
        {
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            try
            {
                cn_master = new Connessione().connect_master(ip_server);
                string strmag = "select * from daticentri where denominazioneFattura like @denominazione";
                MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                // "Centro " becomes the pattern %Centro%, so the match can sit anywhere in the
                // field.
                daMag.SelectCommand.Parameters.AddWithValue("@denominazione", "%" + strDenominazione.TrimEnd() + "%");
                DataSet dsMag = new DataSet();
                // Fixes the table's culture so string comparisons in later Select or sort calls on
                // it do not depend on the machine's regional settings.
                dtMag.Locale = CultureInfo.InvariantCulture;
                daMag.Fill(dtMag);
                cn_master.Close();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtMag;
        }
        /// <summary>
        /// Returns every row of tabella_importazioni_web from the master; errors are logged to
        /// stderr and rethrown.
        /// </summary>
        public DataTable dammi_importazioni_web() {

            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            try
            {
                cn_master = new Connessione().connect_master(ip_server);
                string strmag = "select * from tabella_importazioni_web";
                MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                DataSet dsMag = new DataSet();
                dtMag.Locale = CultureInfo.InvariantCulture;
                daMag.Fill(dtMag);
                cn_master.Close();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtMag;
        }


        /// <summary>
        /// Returns every row of the master puntivendita table; errors are logged to stderr and
        /// rethrown.
        /// </summary>
        public DataTable dammi_indirizzi_spedizione_negozi()
        {

            DataTable dtMag = new DataTable();         
            MySqlConnection cn_master = null;
            try
            {
                cn_master = new Connessione().connect_master(ip_server);
                string strmag = "select * from puntivendita";
                MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                DataSet dsMag = new DataSet();
                dtMag.Locale = CultureInfo.InvariantCulture;
                daMag.Fill(dtMag);
                cn_master.Close();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtMag;
        }

        /// <summary>
        /// Resolves idcentro to a shop through daticentri, then returns active daticentri rows
        /// whose numcodice appears as carscarkey in that shop's puntivendita table.
        /// </summary>
        public DataTable dammi_elenconegozio_visibilida_pdv(string idcentro)
        {

            daticentri obj_pdv = new daticentri(elenco_negozi);
            obj_pdv.caricaMagazzinoPercodice(idcentro);

            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            try
            {
                cn_master = new Connessione().connect_master(ip_server);
                // The shop database is reached by name from the master connection; obj_pdv.nomedb,
                // set after caricaMagazzinoPercodice, is backtick-quoted by nome_database.
                string strmag = "select * from daticentri where attivo='SI' and numcodice in (select carscarkey from " + nome_database(obj_pdv.nomedb) + ".puntivendita)";
                MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                DataSet dsMag = new DataSet();
                dtMag.Locale = CultureInfo.InvariantCulture;
                daMag.Fill(dtMag);
                cn_master.Close();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtMag;
        }


        /// <summary>
        /// The parameter elenco_negozi hides the field of the same name; the query branch and the
        /// Select use the parameter, while the no-match fallback clones the field's schema.
        /// </summary>
        public DataTable dammi_elenco_negozi_ByRagsoc(string ragione_sociale, DataTable elenco_negozi)
        {
                DataTable dt = new DataTable();
           
                try
                {
                    // Queries the master when inactive shops are shown, when ragione_sociale is
                    // empty, or when no list is passed; otherwise filters the list. With the flag
                    // false, company X and a list given, the else branch runs.
                    if ( !(!visualizzazione_negozi_nonattivi && (!ragione_sociale.Equals(""))) || elenco_negozi == null)
                    {             
                        MySqlConnection cn_master = new Connessione().connect_master(ip_server);            
                        string strmag = "select * from daticentri where attivo='SI'";
                        if (visualizzazione_negozi_nonattivi)
                            strmag = "select * from daticentri where 1=1";
                        if (!ragione_sociale.Equals(""))
                            strmag += " and ragionesociale=@ragione_sociale";
                        strmag += " order by nomecentro asc";
                        MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                        // Added even when the filter is not appended; in that case the query text
                        // simply does not reference it.
                        daMag.SelectCommand.Parameters.AddWithValue("@ragione_sociale", ragione_sociale);
                        DataSet dsMag = new DataSet();
                        dt.Locale = CultureInfo.InvariantCulture;
                        daMag.Fill(dt);
                        cn_master.Close();
                    }
                else
                    {
                        // Quotes in the name are doubled for the filter syntax, so l'Arte becomes
                        // ragionesociale='l''Arte'. A match is copied into a new table; no match
                        // gives an empty table with the field's columns.
                        if (elenco_negozi.Select("ragionesociale='"+ ragione_sociale.Replace("'", "''")+"'").Length > 0)
                            dt =  elenco_negozi.Select("ragionesociale='" + ragione_sociale.Replace("'", "''") + "'").CopyToDataTable();
                        else
                            dt = this.elenco_negozi.Clone();
                    }



                }
                catch (Exception Err)
                {
                    Console.Error.WriteLine(Err.Message);
                    throw Err;
                }
                return dt;
             
        }



        /// <summary>
        /// Lists shops like dammi_elenco_negozi_ByRagsoc_old, then adds a codice_installazione
        /// column read from each shop database's version table over the same master connection.
        /// </summary>
        public DataTable dammi_elenco_negozi_concodiceattivazione(string ragione_sociale)
        {

            DataTable dtMag = new DataTable();        
            try
            {
                {
                    MySqlConnection cn_master = new Connessione().connect_master(ip_server);
                    MySqlCommand commandMaster = cn_master.CreateCommand();
                    string strmag = "select * from daticentri where attivo='SI'";
                    if (visualizzazione_negozi_nonattivi)
                        strmag = "select * from daticentri where 1=1";
                    if (!ragione_sociale.Equals(""))
                        strmag += " and ragionesociale=@ragione_sociale";
                    strmag += " order by nomecentro asc";
                    MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                    daMag.SelectCommand.Parameters.AddWithValue("@ragione_sociale", ragione_sociale);
                    DataSet dsMag = new DataSet();
                    dtMag.Locale = CultureInfo.InvariantCulture;
                    daMag.Fill(dtMag);
                    // The column is added after Fill, so it is not part of the daticentri result
                    // and starts empty for every row.
                    dtMag.Columns.Add("codice_installazione");
                    foreach (DataRow dr  in dtMag.Rows) {

                        string nomedb = dr["nomedb"]==null?"":dr["nomedb"].ToString();
                         strmag = "select codice_installazione from " + nome_database(nomedb) + ".version";
                        string codice_installazione = "";
                        commandMaster.CommandText = strmag;
                        // Only one reader can be open per MySQL connection, so each reader is
                        // closed before the command is reused for the next shop.
                        MySqlDataReader reader = commandMaster.ExecuteReader();
                        while (reader.Read())
                        {
                             // With several version rows the last one wins; NULL or missing values
                             // give "".
                             codice_installazione = Convert.IsDBNull(reader["codice_installazione"]) ? "" : reader["codice_installazione"] == null ? "" : reader["codice_installazione"].ToString();                            

                        }
                        reader.Close();                    
                        dr["codice_installazione"] = codice_installazione;
                    }





                    cn_master.Close();
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtMag;
        }


        /// <summary>
        /// Always queries the master, ignoring any cached list; the company filter is applied only
        /// when ragione_sociale is non-empty, and rows are sorted by nomecentro.
        /// </summary>
        public DataTable dammi_elenco_negozi_ByRagsoc_old(string ragione_sociale)
        {

            DataTable dt = new DataTable();
            MySqlConnection cn_master = null;
            try
            {
                cn_master = new Connessione().connect_master(ip_server);
                string strmag = "select * from daticentri where attivo='SI'";
                if (visualizzazione_negozi_nonattivi)
                    strmag = "select * from daticentri where 1=1";
                if (!ragione_sociale.Equals(""))
                    strmag += " and ragionesociale=@ragione_sociale";
                strmag += " order by nomecentro asc";
                MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                daMag.SelectCommand.Parameters.AddWithValue("@ragione_sociale", ragione_sociale);
                DataSet dsMag = new DataSet();
                dt.Locale = CultureInfo.InvariantCulture;
                daMag.Fill(dt);
                cn_master.Close();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dt;

        }

        /// <summary>
        /// Always queries the master; the azienda filter is applied only when codazienda is
        /// non-empty. Unlike the cached variant there is no ORDER BY.
        /// </summary>
        public DataTable dammi_elenco_negozi_ByCodAzienda_old(string codazienda)
        {

            DataTable dt = new DataTable();
            MySqlConnection cn_master = null;
            try
            {
                cn_master = new Connessione().connect_master(ip_server);
                string strmag = "select * from daticentri where attivo='SI'";
                if (visualizzazione_negozi_nonattivi)
                    strmag = "select * from daticentri where 1=1";
                if (!codazienda.Equals(""))
                    strmag += " and azienda=@codazienda";
                MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                daMag.SelectCommand.Parameters.AddWithValue("@codazienda", codazienda);
                DataSet dsMag = new DataSet();
                dt.Locale = CultureInfo.InvariantCulture;
                daMag.Fill(dt);
                cn_master.Close();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dt;

        }


        /// <summary>
        /// Filters shops by azienda, from the given list when possible or from the master
        /// otherwise.
        /// </summary>
        public DataTable dammi_elenco_negozi_ByCodAzienda(string codazienda, DataTable elenco_negozi)
        {
            DataTable dtMag = new DataTable();        
            try
            {
                // Goes to the master when inactive shops are wanted or the list is null or empty;
                // a list with rows is filtered in memory instead.
                if (visualizzazione_negozi_nonattivi || elenco_negozi == null || elenco_negozi.Rows.Count == 0)
                {
                    MySqlConnection cn_master = new Connessione().connect_master(ip_server);
                    string strmag = "select * from daticentri where attivo='SI'";
                    if (visualizzazione_negozi_nonattivi)
                        strmag = "select * from daticentri where 1=1";
                    if (!codazienda.Equals(""))
                        strmag += " and azienda=@codazienda";
                    MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);
                    daMag.SelectCommand.Parameters.AddWithValue("@codazienda", codazienda);
                    DataSet dsMag = new DataSet();
                    dtMag.Locale = CultureInfo.InvariantCulture;
                    daMag.Fill(dtMag);
                    cn_master.Close();
                }
                else
                {
                    // The Select runs twice, once to test for a match and once to copy; with no
                    // match an empty table with the field's schema is returned.
                    dtMag = (elenco_negozi.Select("azienda='" + codazienda.Replace("'", "''") + "'").Length > 0) ? elenco_negozi.Select("azienda='" + codazienda.Replace("'", "''") + "'").CopyToDataTable() : this.elenco_negozi.Clone();
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtMag;
        }

        /// <summary>
        /// The N format uses the current culture with two decimals by default: 1234.5 gives
        /// 1,234.50 in en-US and 1.234,50 in it-IT.
        /// </summary>
        public string importo(double valore)
        {
            string importo = String.Format("{0:N}", valore);
            return importo;
        }


        //	2011 - 06 - 07	restituisce nome centro, codice db, ip, password dell'utente...
        public DataTable dammi_dati_centro(string strIdC)
        {

            // Looks a shop up by numcodice in the cached list; no match returns an empty table
            // with the list's columns, and a null list throws, is logged and rethrown.
            DataTable dtCentro = new DataTable();
            try
            {
                // The code is placed inside quotes in the filter expression: 12 gives
                // numcodice='12'.
                DataRow[] row = elenco_negozi.Select("numcodice='" + strIdC + "'");
                dtCentro = row.Length > 0 ? row.CopyToDataTable() : elenco_negozi.Clone();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtCentro;
        }


        /*
         * 	2016 -05-16	DAMMI I DATI DEI CENTRI CON NOMECENTRO
         */
        public DataTable dammi_dati_centroByNome(string strNomeC)
        {

            // Looks a shop up by nomecentro in the cached list. With no empty-result branch,
            // CopyToDataTable on an empty array throws, so callers get an exception, logged and
            // rethrown, when no name matches.
            DataTable dtCentro = new DataTable();
            try
            {
                DataRow[] row = elenco_negozi.Select("nomecentro='" + strNomeC + "'");
                dtCentro = row.CopyToDataTable();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtCentro;
        }


        /*
         * 	2014 -09-16	RESTITUISCE TUTTI I DATI DEI CENTRI CON NUMCODICE !=0      
         */
        public DataTable dammi_dati_centri_ByIdC(DataTable dtIdC)
        {

            // Builds a table with a fixed set of 14 text columns and fills it with the cached-list
            // rows for each numcodice in dtIdC, skipping the code "0".
            DataTable dtCentro = new DataTable();
            dtCentro.Columns.Add("NomeCentro");
            dtCentro.Columns.Add("codpas");
            dtCentro.Columns.Add("Nomedb");
            dtCentro.Columns.Add("ip");
            dtCentro.Columns.Add("pwd");
            dtCentro.Columns.Add("numcodice");
            dtCentro.Columns.Add("iplocal");
            dtCentro.Columns.Add("attivo");
            dtCentro.Columns.Add("azienda");
            dtCentro.Columns.Add("ragionesociale");
            dtCentro.Columns.Add("cod_part_doc");
            dtCentro.Columns.Add("img_testata");
            dtCentro.Columns.Add("drive_token");
            dtCentro.Columns.Add("codice_dealer");
            try
            {
                DataRow dr;
                for (int i = 0; i < dtIdC.Rows.Count; i++)
                {
                    string strIdC = dtIdC.Rows[i]["numcodice"].ToString();
                    // A code of "0" is skipped entirely; codes with no cached match add nothing
                    // because dammi_dati_centro returns an empty table.
                    if (!strIdC.Equals("0"))
                    {
                        DataTable dttemp = dammi_dati_centro(strIdC);
                        for (int xx = 0; xx < dttemp.Rows.Count; xx++)
                        {
                            dr = dtCentro.NewRow();
                            dr["NomeCentro"] = dttemp.Rows[xx]["NomeCentro"].ToString();
                            dr["codpas"] = dttemp.Rows[xx]["codpas"].ToString();
                            dr["Nomedb"] = dttemp.Rows[xx]["Nomedb"].ToString();
                            dr["ip"] = dttemp.Rows[xx]["ip"].ToString();
                            dr["pwd"] = dttemp.Rows[xx]["pwd"].ToString();
                            dr["numcodice"] = dttemp.Rows[xx]["numcodice"].ToString();
                            dr["iplocal"] = dttemp.Rows[xx]["iplocal"].ToString();
                            dr["attivo"] = dttemp.Rows[xx]["attivo"].ToString();
                            dr["azienda"] = dttemp.Rows[xx]["azienda"].ToString();
                            dr["ragionesociale"] = dttemp.Rows[xx]["ragionesociale"].ToString();
                            dr["cod_part_doc"] = dttemp.Rows[xx]["cod_part_doc"].ToString();
                            dr["img_testata"] = dttemp.Rows[xx]["img_testata"].ToString();
                            dr["drive_token"] = dttemp.Rows[xx]["drive_token"].ToString();
                            dr["codice_dealer"] = dttemp.Rows[xx]["codice_dealer"].ToString();
                            // Rows are inserted at position i of the outer loop rather than
                            // appended; when i is past the end the row lands at the end, and
                            // several matches for one code end up in reverse order.
                            dtCentro.Rows.InsertAt(dr, i);
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            return dtCentro;
        }

        //	2011 - 06 - 07	Scrive a tutti i centri aperti la query strSql
        public void scriviInSql(string strSql)
        {
            // Queues strSql once for every shop in the cached list that is open and has an ip,
            // over a new master connection that the finally block closes.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            string strSqlCentro = "";
            try
            {
                dtMag = elenco_negozi;
                cn_master = new Connessione().connect_master(ip_server);
                //RIMOSSO RECORD DAL MAGAZZINO CHIUSO  
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    // ToString on a DataRow value is never null, so the null test does not change
                    // anything; a NULL aperto becomes "" and fails the case-insensitive SI check.
                    string aperto = dtMag.Rows[i]["aperto"].ToString()==null?"":dtMag.Rows[i]["aperto"].ToString();
                    string ip = dtMag.Rows[i]["ip"] == null ? "" : dtMag.Rows[i]["ip"].ToString();
                    if (aperto.Equals("SI", StringComparison.OrdinalIgnoreCase) && !ip.Equals(""))
                    {
                        // Quotes are doubled before backslashes are doubled, so a'b\c is stored as
                        // a''b\\c inside the literal, and MySQL reads it back as a'b\c.
                        strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + strSql.Replace("'", "''").Replace("\\", "\\\\") + "','" + dtMag.Rows[i]["ip"].ToString() + "')";
                        MySqlCommand commandMaster = new MySqlCommand(strSqlCentro, cn_master);
                        commandMaster.ExecuteNonQuery();
                        commandMaster.Dispose();
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                cn_master.Close();
            }
        }


        /// <summary>
        /// Queues each script_sql entry for the shop whose ip equals the entry's magazzino, if that
        /// shop is in the cached list and open; entries for unknown ips are skipped.
        /// </summary>
        public void scriviInSql(ArrayList elenco_script)
        {
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            string strSqlCentro = "";
            try
            {
                dtMag = elenco_negozi;
                cn_master = new Connessione().connect_master(ip_server);
                MySqlCommand commandMaster = cn_master.CreateCommand();
                //RIMOSSO RECORD DAL MAGAZZINO CHIUSO  
                foreach (script_sql ss in elenco_script)
                {
                    string ip = ss.magazzino;

                    
                    // Only the first matching row's aperto is checked if several shops share an
                    // ip.
                    DataRow[] dr = dtMag.Select("ip='"+ip+"'");
                    if (dr.Length > 0) {
                        string aperto = dr[0]["aperto"] == null ? "" : dr[0]["aperto"].ToString();
                        if (aperto.Equals("SI", StringComparison.OrdinalIgnoreCase) && !ip.Equals(""))
                        {
                            strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + ss.sql.Replace("'", "''").Replace("\\", "\\\\") + "','" + ss.magazzino + "')";
                            commandMaster.CommandText = strSqlCentro;
                            commandMaster.ExecuteNonQuery();
                        }
                    }
                    
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                cn_master.Close();
            }
        }

        
        /// <summary>
        /// Same fan-out as scriviInSql(string), but reuses the caller's command, overwriting its
        /// CommandText, so the inserts run on the caller's connection and inside any transaction it
        /// has.
        /// </summary>
        public void scriviInSql(string strSql, MySqlCommand command_principale)
        {
            DataTable dtMag = new DataTable();           
            string strSqlCentro = "";
            try
            {
                dtMag = elenco_negozi;            
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    string aperto = dtMag.Rows[i]["aperto"].ToString() ==  null ? "" :  dtMag.Rows[i]["aperto"].ToString();
                    string ip = dtMag.Rows[i]["ip"].ToString() == null ? "" : dtMag.Rows[i]["ip"].ToString();
                    if (aperto.Equals("SI", StringComparison.OrdinalIgnoreCase) && !ip.Equals(""))
                    {
                        strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + strSql.Replace("'", "''").Replace("\\", "\\\\") + "','" + dtMag.Rows[i]["ip"].ToString() + "')";
                        command_principale.CommandText = strSqlCentro;
                        command_principale.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
                            
        }

         ///	2012 - 03 - 31 UTILIZZATO NELLA TABELLA CONFIG_CONTROLLO_CAMPI PER AGGIUNGERE (update,insert,delete tabella,campo)         
        public DataTable carica_config_controllo_campi() {

            // Returns all of config_controllo_campi from the master; any error reaches the caller
            // directly, without logging.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            cn_master = new Connessione().connect_master(ip_server);
            string strmag = "select * from config_controllo_campi";
            MySqlDataAdapter daMag = new MySqlDataAdapter(strmag, cn_master);                        
            daMag.Fill(dtMag);
            cn_master.Close();          
           return dtMag;
        
        
        }



        //	2011 - 06 - 07	Scrive nei centri strIdCentro la query strSql
        public void scriviSqlInLocale(string strSql, ref ArrayList elenco_script)
        {
            // Runs strSql on each cached shop's local database and collects, instead of queueing,
            // a script_sql entry for each open shop where the run succeeded; the caller queues the
            // list later, for example through scriviInSql(ArrayList).
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;
            try
            {
                dtMag = elenco_negozi;
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    try
                    {
                        string iplocal = dtMag.Rows[i]["iplocal"].ToString();
                        string nomedb = dtMag.Rows[i]["Nomedb"].ToString();
                        string aperto = dtMag.Rows[i]["aperto"].ToString();
                        string ip = dtMag.Rows[i]["ip"].ToString();
                        cn_local = new Connessione().connect_shop(iplocal, nomedb);
                        MySqlCommand commandLocal = new MySqlCommand(strSql, cn_local);
                        commandLocal.ExecuteNonQuery();
                        commandLocal.Dispose();
                        // Placed after ExecuteNonQuery inside the try, so a shop where the
                        // statement failed gets no entry.
                        if (aperto.Equals("SI", StringComparison.OrdinalIgnoreCase))
                            elenco_script.Add(new script_sql(strSql, ip));

                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    { if (cn_local?.State == ConnectionState.Open) cn_local.Close(); }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
        }


        /// <summary>
        /// Runs strSql on every cached shop's local database, ignoring failures, then queues it for
        /// all open shops.
        /// </summary>
        public void scriviSqlInLocale(string strSql) {
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;
            try
            {
                dtMag = elenco_negozi;
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    try
                    {
                        string iplocal = dtMag.Rows[i]["iplocal"].ToString();
                        string nomedb = dtMag.Rows[i]["Nomedb"].ToString();
                        cn_local = new Connessione().connect_shop(iplocal, nomedb);
                        MySqlCommand commandLocal = new MySqlCommand(strSql, cn_local);
                        commandLocal.ExecuteNonQuery();
                        commandLocal.Dispose();
                    }
                    catch
                    {
                        
                    }
                    finally {
                        if (cn_local?.State == ConnectionState.Open)
                            cn_local.Close();
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                // In finally, so the statement is queued for open shops even when local runs
                // failed or the loop threw.
                scriviInSql(strSql);
            }
        }

        /// <summary>
        /// Like scriviSqlInLocale(string), but with one parameter bound on each shop's command; the
        /// single parameter object is added to a fresh command for each shop.
        /// </summary>
        public void scriviSqlInLocale(string strSql, MySqlParameter parametri)
        {
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;
            try
            {
                dtMag = elenco_negozi;
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    try
                    {
                        string iplocal = dtMag.Rows[i]["iplocal"].ToString();
                        string nomedb = dtMag.Rows[i]["Nomedb"].ToString();
                        cn_local = new Connessione().connect_shop(iplocal, nomedb);
                        MySqlCommand commandLocal = new MySqlCommand(strSql, cn_local);
                        // The local runs keep the parameter; only the queued text has the value
                        // substituted below.
                        commandLocal.Parameters.Add(parametri);
                        commandLocal.ExecuteNonQuery();
                        commandLocal.Dispose();
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if (cn_local?.State == ConnectionState.Open)
                            cn_local.Close();
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                // the queued copy is plain text, so it carries the value in place of the parameter
                scriviInSql(strSql.Replace(parametri.ParameterName, "'" + MySqlHelper.EscapeString(parametri.Value.ToString()) + "'"));
            }
        }


        /// <summary>
        /// Runs strSql through each caller-owned command, overwriting its CommandText and ignoring
        /// failures, then queues it for all open shops through command_principale. The commands and
        /// their connections stay open for the caller.
        /// </summary>
        public void scriviSqlInLocale(string strSql, MySqlCommand command_principale,List<MySqlCommand>lista_command)
        {
            DataTable dtMag = new DataTable();
          
            try
            {
  
                // The loop follows lista_command only; the cached shop list is used just for the
                // queueing step.
                for (int i = 0; i < lista_command.Count; i++)
                {
                    try
                    {
                        MySqlCommand cmd = lista_command[i];
                        cmd.CommandText = strSql;
                        cmd.ExecuteNonQuery();

                    }
                    catch
                    {

                    }
                    finally
                    {
                       
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                // Runs even if a command throws, because individual failures are caught inside the
                // loop.
                scriviInSql(strSql, command_principale);
            }
        }




        //	2011 - 06 - 07	Scrive nei centri strIdCentro la query strSql
        public void scriviSqlInLocale(string strSql, MySqlConnection connessione_master)
        {
            // Runs strSql on each cached shop's local database and queues it for that shop's ip
            // over the caller's master connection, one shop at a time.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;
            try
            {
                dtMag = elenco_negozi;
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    try
                    {
                        string iplocal = dtMag.Rows[i]["iplocal"].ToString();
                        string nomedb = dtMag.Rows[i]["Nomedb"].ToString();
                        string ip = dtMag.Rows[i]["ip"].ToString();
                        cn_local = new Connessione().connect_shop(iplocal, nomedb);
                        MySqlCommand commandLocal = new MySqlCommand(strSql, cn_local);
                        commandLocal.ExecuteNonQuery();
                        commandLocal.Dispose();
                        // Inside the try after the local run, so a shop whose local execution
                        // fails is not queued, and a failed queue insert is swallowed with the
                        // rest.
                        scriviInSql(strSql, connessione_master, ip);
                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    { if (cn_local?.State == ConnectionState.Open) cn_local.Close(); }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
            }
        }



        //	2011 - 07 - 04	SCRIVE UNA SERIE DI QUERY ALLA VOLTA...
        public void scriviInSql(DataTable dtSql)
        {
            // Queues every row's sql text for every open shop inside one transaction on the master
            // connection.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            string strSqlCentro = "";
            try
            {
                dtMag = elenco_negozi;
                cn_master = new Connessione().connect_master(ip_server);
                MySqlCommand commandMaster = cn_master.CreateCommand();
                 
                // With autocommit off the inserts stay uncommitted until the final COMMIT, so the
                // whole batch appears at once; 3 open shops and 2 rows give 6 inserts.
                commandMaster.CommandText = "SET AUTOCOMMIT=0;";
                commandMaster.ExecuteNonQuery();
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    string aperto = dtMag.Rows[i]["aperto"].ToString()==null?"":dtMag.Rows[i]["aperto"].ToString();
                    string ip = dtMag.Rows[i]["ip"].ToString()==null?"":dtMag.Rows[i]["ip"].ToString();
                    if (aperto.Equals("SI", StringComparison.OrdinalIgnoreCase) && !ip.Equals(""))
                    {
                        for (int j = 0; j < dtSql.Rows.Count; j++)
                        {
                            try
                            {
                                // A failing insert is skipped and the loop goes on; the rows that
                                // succeeded are still committed at the end.
                                strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + dtSql.Rows[j]["sql"].ToString().Replace("'", "''").Replace("\\", "\\\\") + "','" + dtMag.Rows[i]["ip"].ToString() + "')";
                                commandMaster.CommandText = strSqlCentro;
                                commandMaster.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            {
                            }
                        }
                    }
                }
                // Skipped if the loop throws, in which case the uncommitted inserts are discarded
                // when the connection closes.
                commandMaster.CommandText = "COMMIT;";
                commandMaster.ExecuteNonQuery();
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                cn_master.Close();
            }
        }

        //	2011 - 07 - 04	SCRIVE UNA SERIE DI QUERY IN TUTTI I CENTRI ALLA VOLTA...
        public void scriviSqlInLocale(DataTable dtDett)
        {
            // Runs every row's sql on each cached shop inside one local transaction, skipping
            // failing statements, then queues all rows for open shops.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;
            MySqlCommand command;
        
            try
            {
                dtMag = elenco_negozi;
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    try
                    {
                        string iplocal = dtMag.Rows[i]["iplocal"].ToString();
                        string nomedb = dtMag.Rows[i]["Nomedb"].ToString();                        
                        cn_local = new Connessione().connect_shop(iplocal, nomedb);
                        command = cn_local.CreateCommand();
                        // Autocommit off per shop, so the statements that succeeded become visible
                        // together at the COMMIT below.
                        command.CommandText = "SET AUTOCOMMIT=0";
                        command.ExecuteNonQuery();
                        for (int j = 0; j < dtDett.Rows.Count; j++)
                        {
                            try
                            {
                                command.CommandText = dtDett.Rows[j]["sql"].ToString();
                                command.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            {
                                //versione multipla
                            }
                        }

                        // Reached even when some statements failed, because their errors were
                        // caught one by one.
                        command.CommandText = "COMMIT;";
                        command.ExecuteNonQuery();

                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    { if (cn_local?.State == ConnectionState.Open) cn_local.Close(); }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                // Queues the batch for all open shops once, after every shop was tried.
                scriviInSql(dtDett);
            }
        }

        /*
        * 	2012 - 11 - 13	BLOCCO  DI STATMENT NEL CASO DI AGGIORNAMENTI 
        * ELENCO RECORDS E REGoLE PER 
        * 0    scrittura locale e remoto    
        * 1   scrittura remoto locale rifatta in via prioritaria
        * 
        */

        public void scrivi_blocco_sqlcodificato(List<string> elenco_statement, string msg, string tipo, string id)
        {
            // Applies a block of statements to every cached shop's local database, then for each
            // open shop sends the block to a remote service and records in the master queue either
            // a result marker or, on failure, the statements themselves.
            AlraLix.syncro.IO_ZALROVIA proxy = new AlraLix.syncro.IO_ZALROVIA();
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = new Connessione().connect_master(ip_server);
            MySqlCommand command_master = cn_master.CreateCommand();
            MySqlConnection cn_local = null;
            MySqlCommand command_local = null;
            try
            {
                dtMag = elenco_negozi;
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    string result = "";
                    try
                    {
                        string iplocal = dtMag.Rows[i]["iplocal"].ToString();
                        string nomedb = dtMag.Rows[i]["Nomedb"].ToString();
                        // The local pass uses iplocal and Nomedb; a failure here skips that shop's
                        // local run but not the remote send below.
                        cn_local = new Connessione().connect_shop(iplocal, nomedb);
                        command_local = cn_local.CreateCommand();                        
                        command_local.CommandText = "SET AUTOCOMMIT=0";
                        command_local.ExecuteNonQuery();
                        for (int j = 0; j < elenco_statement.Count; j++)
                        {
                            try
                            {
                                // Empty strings are skipped; the statements that ran commit
                                // together at the COMMIT that follows.
                                if (!elenco_statement[j].ToString().Equals("")) {
                                    command_local.CommandText = elenco_statement[j]==null?"":elenco_statement[j];
                                    command_local.ExecuteNonQuery();

                                }
                               
                            }
                            catch (Exception err)
                            {
                                //versione multipla
                            }
                        }                        
                        command_local.CommandText = "COMMIT;";                        
                        command_local.ExecuteNonQuery();
                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    {}


                    string numcodice = dtMag.Rows[i]["numcodice"] == null ? "" : dtMag.Rows[i]["numcodice"].ToString();
                    string aperto = dtMag.Rows[i]["aperto"] == null ? "" : dtMag.Rows[i]["aperto"].ToString();
                    string ip = dtMag.Rows[i]["ip"] == null ? "" : dtMag.Rows[i]["ip"].ToString();
                    // Here the SI check is case-sensitive, unlike the scriviInSql overloads, so si
                    // does not count.
                    if (aperto.Equals("SI") && !ip.Equals(""))
                    {                       
                        // When this local marker file exists the remote call is skipped and the
                        // result is set to OK.
                        if (!File.Exists("C:\\tordevan\\zalrovia\\test_file.txt"))
                        {
                            try
                            {
                                proxy.Timeout = 600000;
                                // Sends the whole block, its count and the shop ip; the returned
                                // string becomes the result recorded below.
                                result = proxy.server_send_sqlcodif(msg, tipo, id == null ? "" : id, elenco_statement.Count, elenco_statement.ToArray(), ip);
                            }
                            catch (Exception err) {
                                try
                                {
                                    // Logs the failure to a local text file; any error while
                                    // logging is ignored, and result becomes false so the
                                    // statements are queued one by one.
                                    System.IO.StreamWriter sw = new System.IO.StreamWriter("c:\\tordevan\\logtweb.txt", true);
                                    sw.WriteLine("EXCEPTION " + err.Message + " " + ip+" "+msg);
                                    sw.Close();
                                }
                                catch (Exception err1) { }
                                result = "false";
                            }
                        }
                        else
                            result = "OK";	
                    }
          

                    //2014-04-11 scrive risposta nella sql di web synch
                    if (!result.Equals("false") && aperto.Equals("SI") && !ip.Equals(""))
                    {
                        // On success one marker row is queued instead of the statements: tipo A,
                        // id 7 and result OK give $A;7;[OK]$.
                        command_master.CommandText = "insert into `sql`(`sql`,ip) values('$" + tipo + ";" + id + ";[" + result + "]$','" + ip + "')";
                        command_master.ExecuteNonQuery(); 
                    }
                    else if(aperto.Equals("SI") && !ip.Equals("")){
                        //risposta not ok
                        foreach (string s in elenco_statement) {

                            // Each statement gets the same quote-then-backslash escaping as in
                            // scriviInSql before being queued for this shop's ip.
                            string s1 = s;
                            s1 = s1.Replace("'","''");
                            s1 = s1.Replace("\\", "\\\\");
                            command_master.CommandText = "insert into `sql`(`sql`,ip) values('" + s1 + "','" + ip + "')";
                            command_master.ExecuteNonQuery(); 
                        }
                    }
                    // Closes this shop's connection at the end of each iteration; the master
                    // connection is closed in finally.
                    cn_local.Close();
                }
 
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                cn_master.Close();
            }
        }




        /*
         * 	2012 - 11 - 13	FINE BLOCCO  DI STATMENT NEL CASO DI AGGIORNAMENTI 
         */


      

            //	2011 - 07 - 04	SCRIVE UNA SERIE DI QUERY IN TUTTI I CENTRI ALLA VOLTA...
        public void scriviSqlInLocale(ArrayList dtDett)
        {
            // Runs the list on each cached shop in one local transaction, then queues the whole
            // list for that shop by numcodice.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;
            try
            {
                dtMag = elenco_negozi;
                for (int i = 0; i < dtMag.Rows.Count; i++)
                {
                    try
                    {
                        cn_local = new Connessione().connect_shop(dtMag.Rows[i]["iplocal"].ToString(), dtMag.Rows[i]["Nomedb"].ToString());
                        MySqlCommand commandLocal = cn_local.CreateCommand();
                        commandLocal.CommandText = "SET AUTOCOMMIT=0";
                        commandLocal.ExecuteNonQuery();
                        // The inner catch rethrows, so the first failing statement aborts the rest
                        // and the COMMIT for that shop; the outer catch swallows it and the
                        // earlier statements are left uncommitted when the connection closes.
                        for (int j = 0; j < dtDett.Count; j++)
                        {
                            try
                            {
                                if (!dtDett[j].ToString().Equals(""))
                                {
                                    commandLocal.CommandText = dtDett[j]==null?"":dtDett[j].ToString();
                                    commandLocal.ExecuteNonQuery();
                                }
                            }
                            catch (Exception err)
                            {
                                //versione multipla
                                throw err;
                            }
                        }
                        commandLocal.CommandText = "COMMIT;";
                        commandLocal.ExecuteNonQuery();
                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    { if (cn_local?.State == ConnectionState.Open) cn_local.Close(); }
                    // Queued whether or not the local run succeeded; scriviInSql(ArrayList,
                    // string) itself skips shops that are closed or have no ip.
                    string strIdCentro = dtMag.Rows[i]["numcodice"] == null ? "" : dtMag.Rows[i]["numcodice"].ToString();
                    scriviInSql(dtDett, strIdCentro);
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
            }
        }




        //	2012 - 03 - 31	verifica se esiste connessione con il server mysql..
        public Boolean verifica_mysql_server()
        {
            // Returns true when connect_master returns without throwing, false otherwise; the
            // connection is closed straight away.
            MySqlConnection cn_ = null;
            Boolean esiste = false;
            try
            {
                cn_ = new Connessione().connect_master(ip_server);  
              esiste = true;
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                esiste = false;
            }
            finally
            {
                if (cn_ != null) cn_.Close();
            }
            return esiste;
        }




        //	2011 - 06 - 07	Scrive al centro strIdCentro la query strSql
        public void scriviInSql(string strSql, MySqlTransaction Mytran, string ipdb)
        {
            // Queues strSql for ipdb on the transaction's connection, which is left open for the
            // caller; nothing is queued if ipdb is not in the cached list or the shop is closed.
            DataTable dtMag = elenco_negozi;
            MySqlConnection cn_master = Mytran.Connection;
            string strSqlCentro = "";
            try
            {
                if (dtMag.Rows.Count > 0)
                {
                    DataRow[] dr = dtMag.Select("ip='"+ipdb+"'");
                    //RIMOSSO RECORD DAL MAGAZZINO CHIUSO  
                    if (dr.Length > 0 && dr[0]["aperto"].ToString().Equals("SI", StringComparison.OrdinalIgnoreCase) && !dr[0]["ip"].ToString().Equals(""))
                    {
                        strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + strSql.Replace("'", "''").Replace("\\", "\\\\") + "','" + ipdb + "')";
                        MySqlCommand commandMaster = cn_master.CreateCommand();
                        commandMaster.CommandText = strSqlCentro;
                        commandMaster.ExecuteNonQuery();
                        commandMaster.Dispose();
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
        }

        public void scriviInSql(string strSql, MySqlConnection cnConn, string ipdb)
        {
            // Same check and insert as the transaction overload, on a connection the caller owns
            // and keeps open.
            DataTable dtMag = elenco_negozi; ;
            try
            {
                if (dtMag.Rows.Count > 0)
                {
                    DataRow[] dr = dtMag.Select("ip='" + ipdb + "'");
                    //RIMOSSO RECORD DAL MAGAZZINO CHIUSO  
                    if (dr.Length > 0 && dr[0]["aperto"].ToString().Equals("SI", StringComparison.OrdinalIgnoreCase) && !dr[0]["ip"].ToString().Equals(""))
                    {
                        string strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + strSql.Replace("'", "''").Replace("\\", "\\\\") + "','" + ipdb + "')";
                        MySqlCommand commandMaster = new MySqlCommand(strSqlCentro, cnConn);
                        commandMaster.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
        
        
        }



        // Scrive al centro strIdCentro la query strSql
        public void scriviInSql(string strSql, string strIdCentro)
        {
            // Looks the shop up by numcodice in the cached list and queues strSql for its ip if it
            // is open; an unknown code queues nothing.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            string strSqlCentro = "";
            
            try
            {

                // dammi_dati_centro reads only the cached list, so the master connection opened
                // next is used only for the insert.
                dtMag = dammi_dati_centro(strIdCentro);
                cn_master = new Connessione().connect_master(ip_server);

                //RIMOSSO RECORD DAL MAGAZZINO CHIUSO  
                if (dtMag.Rows.Count > 0 && dtMag.Rows[0]["aperto"].ToString().Equals("SI", StringComparison.OrdinalIgnoreCase) && !dtMag.Rows[0]["ip"].ToString().Equals(""))
                {
                    
                    strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + strSql.Replace("'", "''").Replace("\\", "\\\\") + "','" + dtMag.Rows[0]["ip"].ToString() + "')";
                    MySqlCommand commandMaster = new MySqlCommand(strSqlCentro, cn_master);
                    commandMaster.ExecuteNonQuery();
                    commandMaster.Dispose();
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally {

                cn_master.Close();
            }
        }
        public void scriviInSql(string strSql, daticentri obj_magazzino)
        {
            
            // Queues strSql for obj_magazzino.ip_remoto if the shop is open; a null object queues
            // nothing.
            MySqlConnection cn_master = null;
            string strSqlCentro = "";
            try
            {   
                cn_master = new Connessione().connect_master(ip_server);
                //RIMOSSO RECORD DAL MAGAZZINO CHIUSO  
                if (obj_magazzino != null && obj_magazzino.aperto.Equals("SI", StringComparison.OrdinalIgnoreCase) && !obj_magazzino.ip_remoto.Equals(""))
                {
                    // The target is ip_remoto, while scriviSqlInLocale(string, daticentri) runs
                    // the statement on obj_mag.ip.
                    strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + strSql.Replace("'", "''").Replace("\\", "\\\\") + "','" + obj_magazzino.ip_remoto + "')";
                    MySqlCommand commandMaster = new MySqlCommand(strSqlCentro, cn_master);
                    commandMaster.ExecuteNonQuery();
                    commandMaster.Dispose();
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {

                cn_master.Close();
            }
        }


        // Scrive nel centro strIdCentro la query strSql
        public void scriviSqlInLocale(string strSql, string strIdCentro)
        {
            // Runs strSql on one shop's local database found by numcodice, ignoring failures, then
            // queues it for that shop.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;

            try
            {
                dtMag = dammi_dati_centro(strIdCentro);
                if (dtMag.Rows.Count > 0)
                {
                    try
                    {
                        cn_local = new Connessione().connect_shop(dtMag.Rows[0]["iplocal"].ToString(), dtMag.Rows[0]["Nomedb"].ToString());
                        MySqlCommand commandLocal = new MySqlCommand(strSql, cn_local);
                        commandLocal.ExecuteNonQuery();
                        commandLocal.Dispose();
                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    {
                        if (cn_local?.State == ConnectionState.Open)
                        {
                            cn_local.Close();
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                // In finally, so queueing happens even when the local run failed or the code was
                // unknown; an unknown code simply queues nothing.
                scriviInSql(strSql, strIdCentro);
            }
            
    }



        // Scrive nel centro strIdCentro la query strSql
        public void scriviSqlInLocale(string strSql, daticentri obj_mag)
        {
            // Runs strSql on obj_mag's database at obj_mag.ip, ignoring failures, then queues it
            // for obj_mag.ip_remoto; a null obj_mag skips both.
            MySqlConnection cn_local = null;
            try
            {

                if (obj_mag != null)
                {
               
                    try
                    {
                        // Host and database come from the object, not the cached list, so shops
                        // missing from the list can still be reached.
                        cn_local = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
                        MySqlCommand commandLocal = new MySqlCommand(strSql, cn_local);
                        commandLocal.ExecuteNonQuery();
                        commandLocal.Dispose();
                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    {
                        if (cn_local?.State == ConnectionState.Open)
                        {
                            cn_local.Close();
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                // scriviInSql(string, daticentri) does its own null and open checks, so calling it
                // for a null obj_mag queues nothing.
                scriviInSql(strSql, obj_mag);
            }
            
    }
        //	2011 - 07 - 04	SCRIVE UNA SERIE DI QUERY IN DETERMINATO CENTRO
        public void scriviInSql(ArrayList dtSql, string strIdCentro)
        {
            // Queues each list entry's text for one shop found by numcodice, one insert per entry;
            // a failing insert is skipped and the rest continue.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            string strSqlCentro = "";
            
            try
            {
                dtMag = dammi_dati_centro(strIdCentro);
                cn_master = new Connessione().connect_master(ip_server);

                //RIMOSSO RECORD DAL MAGAZZINO CHIUSO  
                if (dtMag.Rows.Count > 0)
                {

                    string aperto = dtMag.Rows[0]["aperto"].ToString() == null ? "" : dtMag.Rows[0]["aperto"].ToString();
                    string ip = dtMag.Rows[0]["ip"] == null ? "" : dtMag.Rows[0]["ip"].ToString();
                    if (aperto.Equals("SI", StringComparison.OrdinalIgnoreCase) && !ip.Equals(""))
                    {
                        // Each insert commits on its own, so there is no all-or-nothing behaviour
                        // as in scriviInSql(DataTable).
                        for (int j = 0; j < dtSql.Count; j++)
                        {
                            try
                            {
                                strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + dtSql[j].ToString().Replace("'", "''").Replace("\\", "\\\\") + "','" + dtMag.Rows[0]["ip"].ToString() + "')";
                                MySqlCommand commandMaster = new MySqlCommand(strSqlCentro, cn_master);
                                commandMaster.ExecuteNonQuery();
                                commandMaster.Dispose();
                            }
                            catch (Exception err)
                            {
                                //versione multipla
                            }
                        }

                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                cn_master.Close();
            }
        }


        //	2011 - 07 - 04	SCRIVE UNA SERIE DI QUERY IN DETERMINATO CENTRO
        public void scriviInSql(DataTable dtSql, string strIdCentro)
        {
            // Same as the ArrayList variant, but reads the text from each row's sql column.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_master = null;
            string strSqlCentro = "";
            
            try
            {
                dtMag = dammi_dati_centro(strIdCentro);
                cn_master = new Connessione().connect_master(ip_server);

                //RIMOSSO RECORD DAL MAGAZZINO CHIUSO  
                if (dtMag.Rows.Count > 0)
                {
                    
                    string aperto = dtMag.Rows[0]["aperto"].ToString()==null?"":dtMag.Rows[0]["aperto"].ToString();
                    string ip = dtMag.Rows[0]["ip"].ToString();
                    if (aperto.Equals("SI", StringComparison.OrdinalIgnoreCase) && !ip.Equals(""))
                    {
                        for (int j = 0; j < dtSql.Rows.Count; j++)
                        {
                            try
                            {
                                strSqlCentro = "insert into `sql`(`sql`,ip) values ('" + dtSql.Rows[j]["sql"].ToString().Replace("'", "''").Replace("\\", "\\\\") + "','" + dtMag.Rows[0]["ip"].ToString() + "')";
                                MySqlCommand commandMaster = new MySqlCommand(strSqlCentro, cn_master);
                                commandMaster.ExecuteNonQuery();
                                commandMaster.Dispose();
                            }
                            catch (Exception err)
                            {
                                //versione multipla
                            }
                        }

                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                cn_master.Close();
            }
        }

        //	2011 - 07 - 04	SCRIVE UNA SERIE DI QUERY IN DETERMINATO CENTRO
        public void scriviSqlInLocale(DataTable dtDett, string strIdCentro)
        {
            // Runs each row's sql on one shop's local database with a fresh command per statement,
            // then queues the rows for that shop.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;
            try
            {
                dtMag = dammi_dati_centro(strIdCentro);
                if (dtMag.Rows.Count > 0)
                {
                    try
                    {
                        cn_local = new Connessione().connect_shop(dtMag.Rows[0]["iplocal"].ToString(), dtMag.Rows[0]["Nomedb"].ToString());

                        
                        
                        // No AUTOCOMMIT change here, so each statement commits on its own and a
                        // failure affects only that statement.
                        for (int j = 0; j < dtDett.Rows.Count; j++)
                        {
                        
                                try
                                {
                                    MySqlCommand commandLocali = new MySqlCommand(dtDett.Rows[j]["sql"].ToString(), cn_local);
                                    commandLocali.ExecuteNonQuery();
                                    commandLocali.Dispose();
                                }
                                catch (Exception err)
                                {
                                    //versione multipla
                                }
                            }
                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    {
                        if (cn_local?.State == ConnectionState.Open)
                        {
                            cn_local.Close();
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                scriviInSql(dtDett, strIdCentro);
            }
        }

        //	2011 - 07 - 04	SCRIVE UNA SERIE DI QUERY IN DETERMINATO CENTRO
        public void scriviSqlInLocale(ArrayList dtDett, string strIdCentro)
        {
            // Same as the DataTable variant, with statements taken from an ArrayList; a null entry
            // runs as an empty command whose error is swallowed.
            DataTable dtMag = new DataTable();
            MySqlConnection cn_local = null;
            try
            {
                dtMag = dammi_dati_centro(strIdCentro);
                if (dtMag.Rows.Count > 0)
                {
                    try
                    {
                        cn_local = new Connessione().connect_shop(dtMag.Rows[0]["iplocal"].ToString(), dtMag.Rows[0]["Nomedb"].ToString());

                        

                        for (int j = 0; j < dtDett.Count; j++)
                        {

                            try
                            {
                                MySqlCommand commandLocali = new MySqlCommand(dtDett[j]==null?"":dtDett[j].ToString(), cn_local);
                                commandLocali.ExecuteNonQuery();
                                commandLocali.Dispose();
                            }
                            catch (Exception err)
                            {
                                //versione multipla
                            }
                        }
                    }
                    catch
                    {
                        //versione multipla
                    }
                    finally
                    {
                        if (cn_local?.State == ConnectionState.Open)
                        {
                            cn_local.Close();
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            finally
            {
                scriviInSql(dtDett, strIdCentro);
            }
        }


        public int controlla_customizzazione(string tipo)
        {
            // Created up front so the finally Close has an object to close even if connect_master
            // throws.
            MySqlConnection cn_master = new MySqlConnection();
            string query_sql = "";
            int entry_point = -1;            
            try
            {
                cn_master = new Connessione().connect_master(ip_server);
                query_sql = "select entry_point from tabella_customcliente where tipo=@tipo";
                MySqlCommand commandMaster = cn_master.CreateCommand();
                commandMaster.CommandText = query_sql;
                commandMaster.Parameters.AddWithValue("@tipo", tipo);
                MySqlDataReader reader1 = commandMaster.ExecuteReader();
                while (reader1.Read())
                {
                    // Returns the entry_point of the last row matching tipo; no row, a NULL value
                    // or any error gives -1, and errors are logged rather than thrown.
                    entry_point = Convert.IsDBNull(reader1["entry_point"]) ? -1 : Convert.ToInt32(reader1["entry_point"]);
                }
                reader1.Close();

                
            }
            catch (Exception Err)
            {
                Console.Error.WriteLine(Err.Message);
            }
            finally
            {
                cn_master.Close();
            }
            return entry_point;
        }




    }
}
