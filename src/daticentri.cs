/*
 * Holds one centre's daticentri configuration in public fields and moves it between a shop list, a
 * shop database and the master database. Three lookups filter the DataTable given to the
 * constructor by nomecentro, numcodice or codiceoutlet and copy the first match into the fields,
 * while caricamagazzino_pdv reads the same columns straight from a shop's own daticentri. The
 * write methods update daticentri on shop and master servers from their parameters or from the
 * fields, and some hand the SQL text to DB_Utility or db_utility_pdv. aggiungi_riga_daticentri and
 * salva_configDaticentri_whatsapp read the fields, so a load or direct assignment must come first.
 * reset_db_pdv_ empties a shop database's operational tables and reseeds defaults.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using VodaPcConnection;
using AlraLix.zalrovia_pdv;

namespace AlraLix
{
    /// <summary>
    /// An instance stands for one centre record. Each load overwrites only the fields it reads, so
    /// a value from an earlier load or assignment survives in any field that a later load skips.
    /// </summary>
    public class daticentri
    {
        /// <summary>
        /// Shop list that the three lookup methods query with DataTable.Select. It stays null with
        /// the parameterless constructor, and the lookups then throw NullReferenceException.
        /// salva_config_azienda_ and salva_configDaticentri_whatsapp also pass it to DB_Utility.
        /// </summary>
        private DataTable elenco_negozi = null;

        public string nomedb = "";
        public string denominazionefattura = "";
        /// <summary>
        /// aperto and attivo start as "SI". Every load overwrites aperto. attivo is never loaded in
        /// this class and is only read back by aggiungi_parametri_riga.
        /// </summary>
        public string aperto = "SI";
        public string attivo = "SI";
        public string ip = "";
        public string ip_remoto = "";
        public string magazzino = "";
        public string azienda = "";
        /// <summary>
        /// Parsed from numcodice with Convert.ToInt32. A DBNull cell throws InvalidCastException
        /// and a non-numeric string throws FormatException, stopping the load with earlier fields
        /// already overwritten. salva_configDaticentri_whatsapp passes it as text to DB_Utility.
        /// </summary>
        public int codice = 0;
        /// <summary>
        /// Both codes default to "0" rather than empty and keep that value until a load copies
        /// cod_cliente and cod_fornitore.
        /// </summary>
        public string codice_cliente = "0";
        public string codice_fornitore = "0";
        public string ragionesociale = "";
        public string ragionesociale_estesa = "";
        public string cod_part_doc = "";
        public string img_testata = "";
        public string email = "";
        public string drive_token = "";
        public string mittente_sms = "";
        public string user_ws_sms = "";
        public string pwd_ws_sms = "";
        public string piva_azienda = "";
        public string codFisc_azienda = "";
        public string codice_azienda = "";
        /// <summary>
        /// Loaded from the codpas column. aggiungi_parametri_riga binds it to the codpas, numcodice
        /// and carScarKey columns alike.
        /// </summary>
        public string codpas = "";
        public string codiceoutlet = "";
        public string indirizzo_azienda = "";
        public string citta_azienda = "";
        public string provincia_azienda = "";
        public string cap_azienda = "";
        public string nazione_azienda = "";
        public string regime_fiscale_azienda = "";
        public string email_azienda = "";
        public string paystore_utente_ = "";
        public string paystore_pwd = "";
        public string paystore_token = "";
        public string paystore_cod_distr = "";
        public string paystore_cod_cli = "";
        /// <summary>
        /// sbs_utente and sbs_pwd have no columns of their own: the loads fill them by splitting
        /// credenziali_sbs on commas.
        /// </summary>
        public string sbs_utente = "";
        public string sbs_pwd = "";
        public string sbs_piva_abilitate = "";
        public string fatt_elettronica_automatica = "";
        public string utente_fatt_elettronica = "";
        public string password_fatt_elettronica = "";
        public string codice_dealer = "";
        public string codice_systemaitalia = "";
        public string codice_sdi="";
        /// <summary>
        /// Only leggi_datacentri_inizializzazione sets this in this class, and
        /// aggiungi_parametri_riga writes it back. It is never reset, so a value from an earlier
        /// read survives a later read that finds no row.
        /// </summary>
        public string data_acquisizione = "";
        public string misuratore = "";
        /// <summary>
        /// salva_configDaticentri_whatsapp writes this column as token, instanceID and cell joined
        /// by semicolons, or as an empty string. The loads copy it back as stored.
        /// </summary>
        public string config_whatsapp = "";

        /// <summary>
        /// Stores the given table by reference, so later changes to that table are seen by later
        /// lookups.
        /// </summary>
        public daticentri(DataTable elenco_negozi_attivi)
        {
            elenco_negozi = elenco_negozi_attivi;
        }

        /// <summary>
        /// Leaves elenco_negozi null, and the three lookup methods then throw. caricamagazzino_pdv
        /// and the methods that talk only to a server do not read that field.
        /// </summary>
        public daticentri()
        {
        }

        /// <summary>
        /// Finds the shop whose nomecentro equals the argument and copies the first match into the
        /// fields; with no match nothing changes. Every column read outside the try block must
        /// exist. Otherwise the DataRow indexer throws ArgumentException midway, after the earlier
        /// fields are already overwritten.
        /// </summary>
        public void caricaMagazzinoBynome(string nomemagazzino)
        {
            // Doubling apostrophes keeps the filter literal intact: "O'Key" becomes
            // nomecentro='O''Key'. A null name makes ?. yield null, which concatenates as nothing.
            // That gives nomecentro='', which matches only rows with an empty name.
            DataRow[] righe_centro = elenco_negozi.Select("nomecentro='" + nomemagazzino?.Replace("'", "''") + "'");
            if (righe_centro.Length > 0)
            {
                nomedb = righe_centro[0]["nomedb"].ToString();
                aperto = righe_centro[0]["aperto"].ToString();
                magazzino = righe_centro[0]["nomecentro"].ToString();
                ip = righe_centro[0]["iplocal"].ToString();
                ip_remoto = righe_centro[0]["ip"].ToString();
                azienda = righe_centro[0]["azienda"].ToString();
                codice = Convert.ToInt32(righe_centro[0]["numcodice"]);
                codice_cliente = righe_centro[0]["cod_cliente"].ToString();
                codice_fornitore = righe_centro[0]["cod_fornitore"].ToString();
                ragionesociale = righe_centro[0]["ragionesociale"].ToString();
                ragionesociale_estesa = righe_centro[0]["ragionesociale_estesa"].ToString();
                cod_part_doc = righe_centro[0]["cod_part_doc"].ToString();
                img_testata = righe_centro[0]["img_testata"].ToString();
                email = righe_centro[0]["email"].ToString();
                drive_token = righe_centro[0]["drive_token"].ToString();
                // A DataRow indexer returns DBNull rather than null for an empty cell, and
                // DBNull.ToString() gives "", so the result is "" either way.
                codiceoutlet = righe_centro[0]["codiceoutlet"]?.ToString() ?? ""; ;
                mittente_sms = righe_centro[0]["mittente_sms"].ToString();
                denominazionefattura = righe_centro[0]["denominazioneFattura"].ToString();
                piva_azienda = righe_centro[0]["pi"].ToString();
                codFisc_azienda = righe_centro[0]["cf"].ToString();
                codice_azienda = righe_centro[0]["codice_azienda"].ToString();
                codpas = righe_centro[0]["codpas"].ToString();
                indirizzo_azienda = righe_centro[0]["indirizzo_sede_legale"].ToString();
                citta_azienda = righe_centro[0]["citta_azienda"].ToString();
                provincia_azienda = righe_centro[0]["prov_azienda"].ToString();
                email_azienda = righe_centro[0]["email_azienda"].ToString();
                cap_azienda = righe_centro[0]["cap_azienda"].ToString();
                nazione_azienda = righe_centro[0]["nazione_azienda"].ToString();
                regime_fiscale_azienda = righe_centro[0]["regimefiscale_azienda"].ToString();
                paystore_utente_ = righe_centro[0]["paystore_utente"].ToString();
                paystore_pwd = righe_centro[0]["paystore_pwd"].ToString();
                paystore_token = righe_centro[0]["paystore_token"].ToString();
                paystore_cod_distr = righe_centro[0]["paystore_cod_distr"].ToString();
                paystore_cod_cli = righe_centro[0]["paystore_cod_cli"].ToString();
                // The SBS fields sit in their own try, so a missing column or malformed
                // credentials do not stop the load. The assignments after this block still run.
                try
                {
                    sbs_piva_abilitate = righe_centro[0]["sbs_piva_abilitate"].ToString();
                    string p_sbs = righe_centro[0]["credenziali_sbs"].ToString();
                    // An empty credenziali_sbs leaves sbs_utente and sbs_pwd with whatever they
                    // held before. Only a non-empty value clears and refills them.
                    if (!p_sbs.Equals(""))
                    {
                        sbs_utente = "";
                        sbs_pwd = "";
                        string[] ss = p_sbs.Split(',');//credenziali devono essere separate da virgola
                        if (ss.Length > 0)
                        {
                            // Split returns at least one element, so the length test always
                            // passes. "user,pass" gives user and pass. "user" alone sets
                            // sbs_utente to "user", then ss[1] throws IndexOutOfRangeException,
                            // the catch absorbs it and sbs_pwd stays empty. "a,b,c" keeps only a
                            // and b.
                            sbs_utente = ss[0];
                            sbs_pwd = ss[1];
                        }
                    }
                }
                catch(Exception) {
                    
                }
                // These run after the SBS try block whatever its outcome. misuratore is set in
                // this load but not by caricamagazzino_pdv or caricaMagazzinoPercodiceoutlet,
                // where it keeps its previous value.
                fatt_elettronica_automatica = righe_centro[0]["fatt_elettronica_automatica"].ToString();
                utente_fatt_elettronica = righe_centro[0]["utente_fatt_elettronica"].ToString();
                password_fatt_elettronica = righe_centro[0]["password_fatt_elettronica"].ToString();
                codice_dealer = righe_centro[0]["codice_dealer"].ToString();
                codice_systemaitalia = righe_centro[0]["codice_systemaitalia"].ToString();
                misuratore = righe_centro[0]["misuratore"]?.ToString() ?? "";
                codice_sdi = righe_centro[0]["codicesdi_azienda"].ToString();
                config_whatsapp = righe_centro[0]["config_whatsapp"].ToString();
            }
        }

        /// <summary>
        /// Reads the single daticentri row of the shop database at ip and nomedb and copies the
        /// first row into the fields. The parameters shadow the fields, so this. is needed to write
        /// them. If the table is empty, nothing changes. The connection is closed after the
        /// read.
        /// </summary>
        public void caricamagazzino_pdv(string ip, string nomedb)
        {
            // The connection uses the parameters, not the fields; the fields change only below,
            // from what is read.
            Connessione conn = new Connessione();
            MySqlConnection connection = conn.connect_shop(ip, nomedb);
            string sql = "select * from daticentri";
            DataTable dt = new DataTable();
            MySqlDataAdapter daw = new MySqlDataAdapter(sql, connection);
            try
            {
                // A fill error reaches the caller after the finally block closes the connection,
                // and at that point no field has changed.
                daw.Fill(dt);
            }
            finally
            {
                connection.Close();
            }
            // Only the first row is used when the table holds several. The columns match
            // caricaMagazzinoBynome except misuratore, which keeps its earlier value.
            if (dt.Rows.Count > 0)
            {
                this.nomedb = dt.Rows[0]["nomedb"].ToString();
                aperto = dt.Rows[0]["aperto"].ToString();
                magazzino = dt.Rows[0]["nomecentro"].ToString();
                this.ip = dt.Rows[0]["iplocal"].ToString();
                ip_remoto = dt.Rows[0]["ip"].ToString();
                azienda = dt.Rows[0]["azienda"].ToString();
                codice = Convert.ToInt32(dt.Rows[0]["numcodice"]);
                codice_cliente = dt.Rows[0]["cod_cliente"].ToString();
                codice_fornitore = dt.Rows[0]["cod_fornitore"].ToString();
                ragionesociale = dt.Rows[0]["ragionesociale"].ToString();
                ragionesociale_estesa = dt.Rows[0]["ragionesociale_estesa"].ToString();
                cod_part_doc = dt.Rows[0]["cod_part_doc"].ToString();
                img_testata = dt.Rows[0]["img_testata"].ToString();
                email = dt.Rows[0]["email"].ToString();
                drive_token = dt.Rows[0]["drive_token"].ToString();
                codiceoutlet = dt.Rows[0]["codiceoutlet"]?.ToString() ?? "";
                mittente_sms = dt.Rows[0]["mittente_sms"].ToString();
                denominazionefattura = dt.Rows[0]["denominazioneFattura"].ToString();
                piva_azienda = dt.Rows[0]["pi"].ToString();
                codFisc_azienda = dt.Rows[0]["cf"].ToString();
                codice_azienda = dt.Rows[0]["codice_azienda"].ToString();
                codpas = dt.Rows[0]["codpas"].ToString();
                indirizzo_azienda = dt.Rows[0]["indirizzo_sede_legale"].ToString();
                citta_azienda = dt.Rows[0]["citta_azienda"].ToString();
                provincia_azienda = dt.Rows[0]["prov_azienda"].ToString();
                email_azienda = dt.Rows[0]["email_azienda"].ToString();
                cap_azienda = dt.Rows[0]["cap_azienda"].ToString();
                nazione_azienda = dt.Rows[0]["nazione_azienda"].ToString();
                regime_fiscale_azienda = dt.Rows[0]["regimefiscale_azienda"].ToString();
                paystore_utente_ = dt.Rows[0]["paystore_utente"].ToString();
                paystore_pwd = dt.Rows[0]["paystore_pwd"].ToString();
                paystore_token = dt.Rows[0]["paystore_token"].ToString();
                paystore_cod_distr = dt.Rows[0]["paystore_cod_distr"].ToString();
                paystore_cod_cli = dt.Rows[0]["paystore_cod_cli"].ToString();
                fatt_elettronica_automatica = dt.Rows[0]["fatt_elettronica_automatica"].ToString();
                utente_fatt_elettronica = dt.Rows[0]["utente_fatt_elettronica"].ToString();
                password_fatt_elettronica = dt.Rows[0]["password_fatt_elettronica"].ToString();
                codice_dealer = dt.Rows[0]["codice_dealer"].ToString();
                codice_systemaitalia = dt.Rows[0]["codice_systemaitalia"].ToString();
                codice_sdi = dt.Rows[0]["codicesdi_azienda"].ToString();
                config_whatsapp= dt.Rows[0]["config_whatsapp"].ToString();
                // Unlike caricaMagazzinoBynome, the SBS block comes last here, so a failure inside
                // it cannot skip any other field.
                try
                {
                    sbs_piva_abilitate = dt.Rows[0]["sbs_piva_abilitate"].ToString();
                    string p_sbs = dt.Rows[0]["credenziali_sbs"].ToString();
                    if (!p_sbs.Equals(""))
                    {
                        sbs_utente = "";
                        sbs_pwd = "";
                        string[] ss = p_sbs.Split(',');//credenziali devono essere separate da virgola
                        if (ss.Length > 0)
                        {
                            sbs_utente = ss[0];
                            sbs_pwd = ss[1];
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Matches numcodice against the argument as a quoted literal, with apostrophes doubled as
        /// in caricaMagazzinoBynome, and copies the first match. The parameter shadows the codice
        /// field, which is why the assignment uses this.codice.
        /// </summary>
        public void caricaMagazzinoPercodice(string codice)
        {
            DataRow[] righe_centro = elenco_negozi.Select("numcodice='" + codice?.Replace("'", "''") + "'");
            if (righe_centro.Length > 0)
            {
                nomedb = righe_centro[0]["nomedb"].ToString();
                aperto = righe_centro[0]["aperto"].ToString();
                magazzino = righe_centro[0]["nomecentro"].ToString();
                ip = righe_centro[0]["iplocal"].ToString();
                ip_remoto = righe_centro[0]["ip"].ToString();
                azienda = righe_centro[0]["azienda"].ToString();
                this.codice = Convert.ToInt32(righe_centro[0]["numcodice"]);
                codice_cliente = righe_centro[0]["cod_cliente"].ToString();
                codice_fornitore = righe_centro[0]["cod_fornitore"].ToString();
                ragionesociale = righe_centro[0]["ragionesociale"].ToString();
                cod_part_doc = righe_centro[0]["cod_part_doc"].ToString();
                img_testata = righe_centro[0]["img_testata"].ToString();
                email = righe_centro[0]["email"].ToString();
                drive_token = righe_centro[0]["drive_token"].ToString();
                codpas = righe_centro[0]["codpas"].ToString();
                codiceoutlet = righe_centro[0]["codiceoutlet"]?.ToString() ?? ""; ;
                // mittente_sms, denominazioneFattura and misuratore are optional here. If one
                // column is missing, the ones after it in this block keep their old values, and
                // the load continues with pi and cf.
                try
                {
                    mittente_sms = righe_centro[0]["mittente_sms"].ToString();
                    denominazionefattura = righe_centro[0]["denominazioneFattura"].ToString();
                    misuratore = righe_centro[0]["misuratore"]?.ToString() ?? ""; ;
                }
                catch (Exception)
                {
                }
                // pi and cf sit outside any try, so those columns must exist, or the load throws
                // with earlier fields already set.
                piva_azienda = righe_centro[0]["pi"].ToString();
                codFisc_azienda = righe_centro[0]["cf"].ToString();
                // This try makes everything from codice_azienda on optional, and the first missing
                // column ends the block. For example, with no codice_dealer column,
                // codice_systemaitalia, ragionesociale_estesa, codice_sdi, sbs_piva_abilitate,
                // config_whatsapp and the SBS credentials all stay unchanged.
                try
                {
                    codice_azienda = righe_centro[0]["codice_azienda"].ToString();
                    indirizzo_azienda = righe_centro[0]["indirizzo_sede_legale"].ToString();
                    citta_azienda = righe_centro[0]["citta_azienda"].ToString();
                    provincia_azienda = righe_centro[0]["prov_azienda"].ToString();
                    email_azienda = righe_centro[0]["email_azienda"].ToString();
                    cap_azienda = righe_centro[0]["cap_azienda"].ToString();
                    nazione_azienda = righe_centro[0]["nazione_azienda"].ToString();
                    regime_fiscale_azienda = righe_centro[0]["regimefiscale_azienda"].ToString();
                    paystore_utente_ = righe_centro[0]["paystore_utente"].ToString();
                    paystore_pwd = righe_centro[0]["paystore_pwd"].ToString();
                    paystore_token = righe_centro[0]["paystore_token"].ToString();
                    paystore_cod_distr = righe_centro[0]["paystore_cod_distr"].ToString();
                    paystore_cod_cli = righe_centro[0]["paystore_cod_cli"].ToString();
                    fatt_elettronica_automatica = righe_centro[0]["fatt_elettronica_automatica"].ToString();
                    utente_fatt_elettronica = righe_centro[0]["utente_fatt_elettronica"].ToString();
                    password_fatt_elettronica = righe_centro[0]["password_fatt_elettronica"].ToString();
                    codice_dealer = righe_centro[0]["codice_dealer"].ToString();
                    codice_systemaitalia = righe_centro[0]["codice_systemaitalia"].ToString();
                    ragionesociale_estesa = righe_centro[0]["ragionesociale_estesa"].ToString();
                    codice_sdi = righe_centro[0]["codicesdi_azienda"].ToString();
                    sbs_piva_abilitate = righe_centro[0]["sbs_piva_abilitate"].ToString();
                    config_whatsapp = righe_centro[0]["config_whatsapp"].ToString();
                    // The nested catch keeps credential errors within the SBS fields. Because this
                    // is the last step of the outer block, both catches end the same way, with the
                    // method returning normally.
                    try
                    {
                        string p_sbs = righe_centro[0]["credenziali_sbs"].ToString();
                        if (!p_sbs.Equals(""))
                        {
                            sbs_utente = "";
                            sbs_pwd = "";
                            string[] ss = p_sbs.Split(',');//credenziali devono essere separate da virgola
                            if (ss.Length > 0)
                            {
                                sbs_utente = ss[0];
                                sbs_pwd = ss[1];
                            }
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same copy as caricaMagazzinoBynome, keyed on codiceoutlet. A null or empty argument
        /// builds codiceoutlet='' and so matches rows whose outlet code is an empty string.
        /// </summary>
        public void caricaMagazzinoPercodiceoutlet(string codice_outlet)
        {
            DataRow[] righe_centro = elenco_negozi.Select("codiceoutlet='" + codice_outlet?.Replace("'", "''") + "'");
            if (righe_centro.Length > 0)
            {
                nomedb = righe_centro[0]["nomedb"].ToString();
                aperto = righe_centro[0]["aperto"].ToString();
                magazzino = righe_centro[0]["nomecentro"].ToString();
                ip = righe_centro[0]["iplocal"].ToString();
                ip_remoto = righe_centro[0]["ip"].ToString();
                azienda = righe_centro[0]["azienda"].ToString();
                codice = Convert.ToInt32(righe_centro[0]["numcodice"]);
                codice_cliente = righe_centro[0]["cod_cliente"].ToString();
                codice_fornitore = righe_centro[0]["cod_fornitore"].ToString();
                ragionesociale_estesa = righe_centro[0]["ragionesociale_estesa"].ToString();
                ragionesociale = righe_centro[0]["ragionesociale"].ToString();
                cod_part_doc = righe_centro[0]["cod_part_doc"].ToString();
                img_testata = righe_centro[0]["img_testata"].ToString();
                email = righe_centro[0]["email"].ToString();
                drive_token = righe_centro[0]["drive_token"].ToString();
                codiceoutlet = righe_centro[0]["codiceoutlet"]?.ToString() ?? "";
                mittente_sms = righe_centro[0]["mittente_sms"].ToString();
                denominazionefattura = righe_centro[0]["denominazioneFattura"].ToString();
                piva_azienda = righe_centro[0]["pi"].ToString();
                codFisc_azienda = righe_centro[0]["cf"].ToString();
                codice_azienda = righe_centro[0]["codice_azienda"].ToString();
                indirizzo_azienda = righe_centro[0]["indirizzo_sede_legale"].ToString();
                citta_azienda = righe_centro[0]["citta_azienda"].ToString();
                provincia_azienda = righe_centro[0]["prov_azienda"].ToString();
                email_azienda = righe_centro[0]["email_azienda"].ToString();
                cap_azienda = righe_centro[0]["cap_azienda"].ToString();
                nazione_azienda = righe_centro[0]["nazione_azienda"].ToString();
                regime_fiscale_azienda = righe_centro[0]["regimefiscale_azienda"].ToString();
                paystore_utente_ = righe_centro[0]["paystore_utente"].ToString();
                paystore_pwd = righe_centro[0]["paystore_pwd"].ToString();
                paystore_token = righe_centro[0]["paystore_token"].ToString();
                paystore_cod_distr = righe_centro[0]["paystore_cod_distr"].ToString();
                paystore_cod_cli = righe_centro[0]["paystore_cod_cli"].ToString();
                fatt_elettronica_automatica = righe_centro[0]["fatt_elettronica_automatica"].ToString();
                utente_fatt_elettronica = righe_centro[0]["utente_fatt_elettronica"].ToString();
                password_fatt_elettronica = righe_centro[0]["password_fatt_elettronica"].ToString();
                codice_dealer = righe_centro[0]["codice_dealer"].ToString();
                codice_systemaitalia = righe_centro[0]["codice_systemaitalia"].ToString();
                codice_sdi = righe_centro[0]["codicesdi_azienda"].ToString();
                config_whatsapp = righe_centro[0]["config_whatsapp"].ToString();
                try
                {
                    sbs_piva_abilitate = righe_centro[0]["sbs_piva_abilitate"].ToString();
                    string p_sbs = righe_centro[0]["credenziali_sbs"].ToString();
                    if (!p_sbs.Equals(""))
                    {
                        sbs_utente = "";
                        sbs_pwd = "";
                        string[] ss = p_sbs.Split(',');//credenziali devono essere separate da virgola
                        if (ss.Length > 0)
                        {
                            sbs_utente = ss[0];
                            sbs_pwd = ss[1];
                        }
                    }
                }
                catch (Exception) {

                }
            }
        }

        /// <summary>
        /// Sets aperto to 'NO' on every daticentri row of the master database at ipserver, since
        /// the update has no WHERE clause. The affected row count is discarded.
        /// </summary>
        public void blocca_sincronizzazione_tuttipdv(string ipserver)
        {
            Connessione conn = new Connessione();
            MySqlConnection cn = conn.connect_master(ipserver);

            MySqlCommand cm = cn.CreateCommand();
            cm.CommandText = "update daticentri set aperto='NO'";
            cm.ExecuteNonQuery();
            cn.Close();


        }

        /// <summary>
        /// Pushes the company settings to every shop listed in table_negozi, opening one connection
        /// per row with that row's ip and nomedb. Each shop gets the same UPDATE twice: once on its
        /// own daticentri and once on npuntocassa.daticentri through the same connection. The first
        /// exception is rethrown, so shops after a failing one are not updated while earlier ones
        /// keep their changes.
        /// </summary>
        public void salva_config_azienda_(bool newpdv,string  ip_server, DataTable table_negozi, 
            string azienda, string pi, string cf, string indir, string comune, 
            string prov, string cap, string nazione, string regimefiscale,
            string email, string pec, string codice_azienda, string codicesdi, 
            string mittente_email_invio, string smtp_email_invio, string ssl_email_invio,
            string porta_email_invio, string nomeutente_email_invio, string password_email_invio,
            string soglia_smscrediti_alert, string utente_paystore, string pwd_paystore,
            string token_paystore, string cod_distr_paystore, string fatt_elett_auto,
            string utente_fatt_elett, string pwd_fatt_elett,string ragionesociale_estesa,
            string codcli,string codforn)
        {
            for (int i = 0; i < table_negozi.Rows.Count; i++)
            {
                // A DB_Utility is built for each row, from ip_server and the elenco_negozi field
                // rather than from table_negozi.
                DB_Utility dbutil = new DB_Utility(ip_server, elenco_negozi);
                MySqlConnection conn = null;
                string comand = "";
                int resp = 0;
                string nomecentro = table_negozi.Rows[i]["nomecentro"].ToString();
                string nomedb = table_negozi.Rows[i]["nomedb"].ToString();
                // Each shop is reached through the row's ip column, not iplocal.
                string id_shop = table_negozi.Rows[i]["ip"].ToString();
                string idcentro = table_negozi.Rows[i]["idcentro"].ToString();

                conn = new Connessione().connect_shop(id_shop, nomedb);//connetto a ciascun pdv
                try
                {

                    // The command is created with the still-empty text and receives its real SQL
                    // through CommandText below.
                    MySqlCommand cm = new MySqlCommand(comand, conn);
                    string sql_to_save_local = "update ";
                    // comand holds the statement without its "update " prefix so it can be
                    // prefixed twice. The shop gets "update daticentri set ..." and then
                    // npuntocassa gets "update npuntocassa.daticentri set ...". Every value goes
                    // through MySqlHelper.EscapeString, and azienda fills both azienda and
                    // ragionesociale.
                    comand = "daticentri set azienda='" + MySqlHelper.EscapeString(azienda) + "',ragionesociale ='" + MySqlHelper.EscapeString(azienda) + "',pi='" + MySqlHelper.EscapeString(pi) + "',cf='" + MySqlHelper.EscapeString(cf) + "',indirizzo_sede_legale='" + MySqlHelper.EscapeString(indir) + "',citta_azienda='" + MySqlHelper.EscapeString(comune) + "',prov_azienda='" + MySqlHelper.EscapeString(prov) + "',cap_azienda='" + MySqlHelper.EscapeString(cap) + "',nazione_azienda='" + MySqlHelper.EscapeString(nazione) + "',regimefiscale_azienda='" + MySqlHelper.EscapeString(regimefiscale) + "',email_azienda='" + MySqlHelper.EscapeString(email) + "',pec_azienda='" + MySqlHelper.EscapeString(pec) + "',codice_azienda='" + MySqlHelper.EscapeString(codice_azienda) + "',codicesdi_azienda='" + MySqlHelper.EscapeString(codicesdi) + "'";
                    comand += ", cod_cliente='" + MySqlHelper.EscapeString(codcli) + "',cod_fornitore='" + MySqlHelper.EscapeString(codforn) + "'";
                    comand += ", mittente_emailinvio='" + MySqlHelper.EscapeString(mittente_email_invio) + "',smtp_emailinvio='" + MySqlHelper.EscapeString(smtp_email_invio) + "',ssl_emailinvio='" + MySqlHelper.EscapeString(ssl_email_invio) + "',porta_emailinvio='" + MySqlHelper.EscapeString(porta_email_invio) + "',nomeutente_emailinvio='" + MySqlHelper.EscapeString(nomeutente_email_invio) + "',password_emailinvio='" + MySqlHelper.EscapeString(password_email_invio) + "',soglia_smscrediti_alert='" + MySqlHelper.EscapeString(soglia_smscrediti_alert) + "'";
                    // Only four paystore columns are written; paystore_cod_cli is not among them.
                    comand += ", paystore_utente='" + MySqlHelper.EscapeString(utente_paystore) + "',paystore_pwd='" + MySqlHelper.EscapeString(pwd_paystore) + "',paystore_token='" + MySqlHelper.EscapeString(token_paystore) + "',paystore_cod_distr='" + MySqlHelper.EscapeString(cod_distr_paystore) + "'";
                    comand += ", fatt_elettronica_automatica='" + MySqlHelper.EscapeString(fatt_elett_auto) + "',utente_fatt_elettronica='" + MySqlHelper.EscapeString(utente_fatt_elett) + "',password_fatt_elettronica='" + MySqlHelper.EscapeString(pwd_fatt_elett) + "',ragionesociale_estesa='" + MySqlHelper.EscapeString(ragionesociale_estesa) + "'";
                    // The filter on the row's nomecentro means that a shop database whose
                    // daticentri holds another name is left unchanged, and resp is 0.
                    comand += " where nomecentro='" + MySqlHelper.EscapeString(nomecentro) + "'";
                    sql_to_save_local += comand;
                    cm.CommandText = sql_to_save_local;
                    resp = cm.ExecuteNonQuery();
                    // scriviInSql receives the statement, keyed by idcentro, only when the shop
                    // update touched a row and newpdv is false. A new shop, or a zero-row update,
                    // records nothing.
                    if (resp > 0)
                    {
                        if (!newpdv)// se è false esegue l'aggiornamento 
                        {
                            dbutil.scriviInSql(sql_to_save_local, idcentro ?? "");//salvo il comando sql da poter rieseguire in caso di ricalcoli
                        }
                    }

                    // utilizzato per aggiornare il database del locale
                    string sql_to_save_db_shop = "update npuntocassa." + comand;
                    // This runs whatever the first update's row count was. Its own count
                    // overwrites resp and is not checked.
                    cm.CommandText = sql_to_save_db_shop;
                    resp = cm.ExecuteNonQuery();
                    cm.Dispose();
                }
                catch (Exception x)
                {
                    throw x;
                }
                finally
                {
                    // Closes each shop's connection before the next iteration, or before the
                    // rethrow leaves the loop.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Updates the master row matched by codpas, and the daticentri table of schema
        /// nomedblocale on the same server, in one two-statement command. Returns true only when
        /// that command completes. An exception after connecting returns false; for example, a null
        /// text argument throws as soon as Replace is called on it.
        /// </summary>
        public bool scrivi_conf_datacentri_pdv(string ip_server,string codpas,string ip,string misuratore,string denominazioneFattura,string email, string cod_part_doc, string aperto, string img_testata, bool prima_configurazione,string nomedblocale)
        {
            Connessione conn = new Connessione();
            MySqlConnection connection = conn.connect_master(ip_server);//connessione al serve
            bool configurazionedone = false;
            try
            {
                // la riga è univoca per ip quindi è univoco il update nomecentro
                string comand_remoto = "update daticentri set ip=@ip,misuratore=@misuratore,denominazioneFattura=@denominazioneFattura,email=@email,cod_part_doc=@cod_part_doc,img_testata=@img_testata,aperto=@aperto";
                
                // On the first configuration both statements also stamp data_acquisizione with the
                // local date formatted yyyy-MM-dd. leggi_datacentri_inizializzazione returns true
                // once this value is non-empty.
                if(prima_configurazione)
                {
                    comand_remoto+=",data_acquisizione='" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
                }
                comand_remoto+="  where codpas=@codpas;";//scrivo anche nel db centrale del server remoto
                
                // The second statement has no WHERE clause, so every row of
                // nomedblocale.daticentri receives the same values. nomedblocale is concatenated
                // into the SQL as given, and both statements share the parameters added below.
                comand_remoto += "update " + nomedblocale+ ".daticentri set ip=@ip,misuratore=@misuratore,denominazioneFattura=@denominazioneFattura,email=@email,cod_part_doc=@cod_part_doc,img_testata=@img_testata,aperto=@aperto";
                
                
                if (prima_configurazione)
                {
                    comand_remoto += ",data_acquisizione='" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
                }
                
                
                MySqlCommand cm = connection.CreateCommand();
                cm.CommandText = comand_remoto;
                cm.Parameters.AddWithValue("@codpas", codpas);
                // Apostrophes are stripped before binding, so "a'b" is stored as "ab". codpas and
                // aperto are bound unchanged.
                cm.Parameters.AddWithValue("@ip", ip.Replace("'", ""));
                cm.Parameters.AddWithValue("@misuratore", misuratore.Replace("'", ""));
                cm.Parameters.AddWithValue("@denominazioneFattura", denominazioneFattura.Replace("'", ""));
                cm.Parameters.AddWithValue("@email", email.Replace("'", ""));
                cm.Parameters.AddWithValue("@cod_part_doc", cod_part_doc.Replace("'", ""));
                cm.Parameters.AddWithValue("@img_testata", img_testata.Replace("'", ""));
                cm.Parameters.AddWithValue("@aperto", aperto);
                cm.ExecuteNonQuery();
                connection.Close();
                configurazionedone = true;
            }
            catch (Exception x)
            {
                x.Data.ToString();
                configurazionedone = false;

            }
            finally
            {
                // This Close also covers the path where ExecuteNonQuery throws before the Close
                // inside the try is reached.
                connection.Close();
            }
            return configurazionedone;
        }

        /// <summary>
        /// After checking password against a fixed string, wipes a shop database's operational data
        /// in one multi-statement command; a mismatch returns false without connecting.
        /// script_azzeratutto adds a deeper reset of operators, accounts, VAT rates and company
        /// code. Returns true once the script executes and false if it fails.
        /// </summary>
        public bool reset_db_pdv_(string ip_server, string db_shop,string password, bool script_azzeratutto)
        {
            bool risposta = false;
            if (password.Equals("<RESET_PASSWORD>"))
            {
                Connessione conn = new Connessione();
                MySqlConnection connection = conn.connect_shop(ip_server, db_shop);//connessione al db_shop
                try
                {
                    string comand = "";

                    // The sql and sql_ingresso tables are emptied and then seeded with a single
                    // row, id 1, marked eseguito 'SI'.
                    comand += "DELETE FROM `sql`;";
                    comand += "DELETE FROM sql_ingresso;";

                    comand += "INSERT INTO `sql`(`id`,`eseguito`) VALUES('1', 'SI');";
                    comand += "INSERT INTO sql_ingresso(`id`,`eseguito`) VALUES('1', 'SI');";
                    comand += "DELETE FROM carscar;";
                    comand += "DELETE FROM contatti;";
                    comand += "DELETE FROM doc_cancellati;";
                    comand += "DELETE FROM fc;";
                    comand += "DELETE FROM primanota;";
                    comand += "DELETE FROM primanota_cancellazioni;";
                    comand += "DELETE FROM primanota_documenti_pagamento;";
                    comand += "DELETE FROM rc;";
                    comand += "DELETE FROM target_elaborazione;";
                    comand += "DELETE FROM target_elaborazione_dtcalcolo;";
                    comand += "DELETE FROM target_elaborazione_dtcalcolo_proiezione;";
                    comand += "DELETE FROM target_elaborazione_elenconegozi;";
                    comand += "DELETE FROM target_elaborazione_soglienegozi;";
                    comand += "DELETE FROM target_elaborazione_totalipiste;";
                    comand += "DELETE FROM target_elaborazione_totalipiste_proiezione;";
                    comand += "DELETE FROM target_elaborazione_venditealtripdv;";
                    comand += "DELETE FROM log;";
                    comand += "DELETE FROM log_fatturazione;";
                    comand += "DELETE FROM log_fatturazione_ricevute;";
                    comand += "DELETE FROM log_paystore;";
                    comand += "DELETE FROM log_ricalcolomag;";
                    comand += "DELETE FROM log_sms;";
                    comand += "DELETE FROM log_syncro;";
                    comand += "delete from imei_azzerati;";
                    comand += "delete from imei_caricati;";
                    comand += "delete from imei_rivalutati;";
                    comand += "delete from imei_vecchi;";
                    comand += "delete from prelievi;";
                    comand += "delete from cassaeffettiva;";
                    comand += "delete from cassaeffettiva_ripetute;";
                    comand += "delete from backup;";
                    comand += "delete from registro_corrispettivi;";
                    comand += "delete from reg_presenze;";
                    comand += "delete from salvadanai_vendite;";
                    comand += "delete from fatture_jit;";
                    comand += "delete from dettagli_fatture_jit;";
                    comand += "delete from documenti_sospesi;";
                    comand += "delete from dettagli_docsospesi;";
                    comand += "delete from documenti_ordini;";
                    comand += "delete from modificapagamento;";
                    comand += "delete from mag_assistenza;";
                    comand += "delete from ordine;";
                    comand += "delete from oper_altra_data;";
                    comand += "delete from scadenzario;";

                    comand += "delete from versamenti_chiusura;";
                    comand += "delete from invio_sms;";
                    comand += "delete from dettagli_invio_sms;";

                    comand += "delete from tr;";
                    comand += "delete from mess_scontrino;";

                    comand += "delete from msg_letti;";

                    comand += "delete from prezzicambiati;";

                    comand += "delete from tmp_table;";

                    // Besides the deletions, the base script blanks codice_dealer and codiceoutlet
                    // in daticentri, start_rt and email_destinatari in configurazioni, and every
                    // reparto in tabella_iva.
                    comand += "UPDATE daticentri SET codice_dealer = '', codiceoutlet = '';";

                    comand += "UPDATE configurazioni SET start_rt = '', email_destinatari= '';";

                    comand += "UPDATE tabella_iva SET `reparto`= NULL;";

                    // The full reset deletes operators, points of sale, shipping addresses,
                    // accounts, graphic configurations with a non-empty idCentro and VAT rates,
                    // and reinserts fixed rows. It also sets configurazioni.version to 'GESTORE'.
                    if (script_azzeratutto)
                    {
                        comand += "UPDATE daticentri SET codice_azienda = '';";
                        comand += "delete from indirizzi_spedizione;";
                        comand += "delete from PUNTIVENDITA;";
                        comand += "delete from OPERATORI;";
                        // Two operator rows with ids 1 and 2 are recreated after OPERATORI is
                        // emptied. AUTO_INCREMENT = 10 on operatori and anagrafica makes new ids
                        // start at 10 when no higher id exists, leaving 3 to 9 unused.
                        comand += "INSERT INTO operatori VALUES ('1', 'JALBETOR', 'SOLUTIONS', '1', 'AMMINISTRATORE', '', '', '', 'NO', '', '1', '1');";
                        comand += "INSERT INTO operatori VALUES ('2', 'JALBETOR', 'SOLUTIONS', '1111', 'RESPONSABILE', '', 'SI', '', 'NO', '', '', '0');";
                        comand += "ALTER TABLE anagrafica AUTO_INCREMENT = 10;";
                        comand += "ALTER TABLE operatori AUTO_INCREMENT = 10;";
                        comand += "delete from tabella_conti;";
                        comand += "INSERT INTO `tabella_conti` VALUES ('1', 'BANCA');";
                        comand += "INSERT INTO `tabella_conti` VALUES ('2', 'CASSA');";
                        comand += "INSERT INTO `tabella_conti` VALUES ('3', 'CARTA DI CREDITO'); ";
                        comand += "delete from config_grafica where idCentro<>'';";
                        // tabella_iva is rebuilt from eight fixed rows. The earlier reparto = NULL
                        // update touched only rows deleted here, so in a full reset reparto comes
                        // from these inserts.
                        comand += "delete FROM tabella_iva;";
                        comand += "INSERT INTO tabella_iva VALUES ('22', '22', '1', '', null, null);";
                        comand += "INSERT INTO tabella_iva VALUES ('4', '4', '1', '', '', null);";
                        comand += "INSERT INTO tabella_iva VALUES ('ART.10', '0', '0', '* IVA assolta ai sensi dell art.10 del DPR n. 633/72 ', 'N2', null);";
                        comand += "INSERT INTO tabella_iva VALUES ('ART.36', '0', '1', '* Articolo 36 del DL n 41/1995 Regime del Margine', 'N5', null);";
                        comand += "INSERT INTO tabella_iva VALUES ('ART.74', '0', '1', '* IVA assolta ai sensi dell art. 74, comma 1, d),del DPR n. 633/1972', 'N2', null); ";
                        comand += "INSERT INTO tabella_iva VALUES ('EX ART.15', '0', '1', 'ex. art. 15 DPR n. 633/1972 incasso conto terzi', 'N1', null);";
                        comand += "INSERT INTO tabella_iva VALUES ('R17.6', '0', '1', '', 'N6', null);";
                        comand += "INSERT INTO tabella_iva VALUES ('SP', '0', '0', 'Fattura in regime di split payment ', '', null);";
                        comand += "UPDATE configurazioni SET version='GESTORE';";
                    }

                    comand += "delete from tabella_targetweb_abilitati;";

                    comand += "delete from tabella_targetweb_variantiabilitate;";

                    comand += "delete from tabella_targetweb_associazionesalvadanai;";

                    comand += "delete from tabella_target_web_log;";

                    // Stock rows are kept, but every quantity and value counter is zeroed.
                    comand += "UPDATE magazzino SET TotCaricati=0, TotScaricati=0,Esistenza=0,Disponibilita=0,listino=0,inventario=0,valcarico=0,valdispo=0,valesistenza=0,valscarico=0;";

                    // cassaeffettiva and prelievi were emptied earlier in the same script, so the
                    // explicit id '1' cannot collide. The prelievi row below points to it through
                    // idcassaeffettiva '1'.
                    comand += "INSERT INTO cassaeffettiva (id,data, fondocassa, isdichiusura, orario, data_operazione) VALUES ('1',now(), '0', '1', now(), now());";
                    // misuratore here is the instance field, so a load should run first. An empty
                    // value gives the literal 'MISURATORE'; otherwise the value is used with
                    // apostrophes stripped and then escaped.
                    if (misuratore.Equals(""))
                        comand += "INSERT INTO prelievi (data,idcassaeffettiva,importo, operatore, note, misuratore, postazione) VALUES (now(), '1', '0',' ', 'PRIMO PRELIEVO IN FASE DI AVVIO', 'MISURATORE', '');";
                    else
                        comand += "INSERT INTO prelievi (data,idcassaeffettiva,importo, operatore, note, misuratore, postazione) VALUES (now(), '1', '0',' ', 'PRIMO PRELIEVO IN FASE DI AVVIO', '" + MySqlHelper.EscapeString(misuratore.Replace("'", ""))+"', '');";

                    

                    // The whole script is sent as a single command text, and the method opens no
                    // transaction around it.
                    MySqlCommand cm = connection.CreateCommand();
                    cm.CommandText = comand;
                    cm.ExecuteNonQuery();
                    risposta = true;
                    
                }
                catch (Exception x)
                {
                    x.Data.ToString();
                    risposta = false;
                }
            }
            else
                return false;
            return risposta;
        }

        /// <summary>
        /// Reads data_acquisizione from the master row whose numcodice equals the codpas argument
        /// and stores it in the field. Returns true when the stored value is non-empty.
        /// </summary>
        public bool leggi_datacentri_inizializzazione(string ip_server, string codpas)
        {
            Connessione conn = new Connessione();

            MySqlConnection connection = conn.connect_master(ip_server);//connessione al server

            string sql = "select * from daticentri where numcodice=@codpas";

            MySqlCommand cm = connection.CreateCommand();
            cm.CommandText = sql;
            cm.Parameters.AddWithValue("@codpas", codpas);
            MySqlDataReader reader = cm.ExecuteReader();
            // With several matching rows, the last one read wins. With none, the field keeps its
            // earlier value, so a stale non-empty value still returns true. DBNull becomes "", and
            // appending "" turns any other value into its ToString text.
            while (reader.Read())
            {
                data_acquisizione = Convert.IsDBNull(reader["data_acquisizione"]) ? "" : Convert.ToString(reader["data_acquisizione"] + "");
            }
            reader.Close();
            connection.Close();
            bool stato = false;
            if (!data_acquisizione.Equals(""))
            {
                stato = true;
            }
            return stato;
        }



        /// <summary>
        /// Returns every daticentri row of the master at ip_server. Errors are written to standard
        /// error and rethrown, so no table is returned on failure.
        /// </summary>
        public DataTable dammi_elenco_negozi(string ip_server)
        {
            DataTable tabel_final = new DataTable();
            try
            {
                Connessione conn = new Connessione();

                MySqlConnection connection = conn.connect_master(ip_server);//connessione al server

                string sql = "select * from daticentri";
                MySqlDataAdapter dataadapter = new MySqlDataAdapter(sql, connection);
                // Set before Fill, so string comparisons and sorting in later Select filters on
                // this table do not depend on the machine's locale.
                tabel_final.Locale = System.Globalization.CultureInfo.InvariantCulture;
                dataadapter.Fill(tabel_final);
                connection.Close();
            }
            catch (Exception x)
            {
                Console.Error.WriteLine(x.Message);
                throw x;
            }
            return tabel_final;
        }

        /// <summary>
        /// Writes the current field values as a new daticentri row, first to the shop database at
        /// iplocal and nomedb, then to the master at ip_server. The shop table is emptied first so
        /// it ends with exactly this one row, while the master only receives an insert. If the
        /// master insert fails, the shop change stays in place and the exception reaches the
        /// caller.
        /// </summary>
        public void aggiungi_riga_daticentri(string ip_server,string iplocal,string nomedb)
        {
            //
            // creo comando insert
            string comand = "insert into daticentri (NomeCentro,codpas,Nomedb,ip,numcodice,iplocal,carScarKey,misuratore,denominazioneFattura,nomeDbCentrale,aperto,azienda,ragionesociale,img_testata,data_acquisizione,pi,cf,attivo) value (@magazzino,@codpas,@nomedb,@ip_remoto,@codpas,@ip,@codpas,@misuratore,@denominazionefattura,'npuntocassa',@aperto,@azienda,@azienda,@img_testata,@data_acquisizione,@piva_azienda,@codFisc_azienda,@attivo); ";
            // uso il comando per inserire il record sul server centrale e salvare anche in shop
            try
            {
                Connessione conn = new Connessione();

                // The connection uses the nomedb parameter, but @nomedb is bound from the field of
                // the same name, so the two can differ.
                MySqlConnection connection = conn.connect_shop(iplocal, nomedb);
                string comand2 = "delete from daticentri;" + comand;// elimino eventuali righe 
                MySqlCommand cm = new MySqlCommand(comand2, connection);
                // Each MySqlCommand has its own parameter collection, so aggiungi_parametri_riga
                // is called once for each command.
                aggiungi_parametri_riga(cm);
                cm.ExecuteNonQuery();
                connection.Close();
                MySqlConnection connection2 = conn.connect_master(ip_server);

                MySqlCommand cm2 = new MySqlCommand(comand, connection2);
                aggiungi_parametri_riga(cm2);
                cm2.ExecuteNonQuery();
                connection2.Close();
               
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        private void aggiungi_parametri_riga(MySqlCommand cm)
        {
            cm.Parameters.AddWithValue("@magazzino", magazzino ?? "");
            cm.Parameters.AddWithValue("@codpas", codpas ?? "");
            cm.Parameters.AddWithValue("@nomedb", this.nomedb ?? "");
            cm.Parameters.AddWithValue("@ip_remoto", ip_remoto ?? "");
            cm.Parameters.AddWithValue("@ip", ip ?? "");
            cm.Parameters.AddWithValue("@misuratore", misuratore ?? "");
            cm.Parameters.AddWithValue("@denominazionefattura", denominazionefattura ?? "");
            cm.Parameters.AddWithValue("@aperto", aperto ?? "");
            cm.Parameters.AddWithValue("@azienda", azienda ?? "");
            cm.Parameters.AddWithValue("@img_testata", img_testata ?? "");
            cm.Parameters.AddWithValue("@data_acquisizione", data_acquisizione ?? "");
            cm.Parameters.AddWithValue("@piva_azienda", piva_azienda ?? "");
            cm.Parameters.AddWithValue("@codFisc_azienda", codFisc_azienda ?? "");
            cm.Parameters.AddWithValue("@attivo", attivo ?? "");
        }

        /// <summary>
        /// Stores WhatsApp settings for the centre named by the magazzino field, so a load must
        /// first set magazzino, plus codice or nomedb depending on the branch. With isGest the
        /// master is updated, and the SQL goes to DB_Utility when a row changed. Otherwise the shop
        /// is updated, and the matching npuntocassa update is either handed to db_utility_pdv or
        /// run directly for a local installation. The outer catch swallows every exception,
        /// including the one rethrown in the isGest branch.
        /// </summary>
        public void salva_configDaticentri_whatsapp(string ip_server,bool isGest,bool installazione_locale,string token,string instanceID,string cell,string url_webhook,bool aggiornaWebHook)
        {
            MySqlConnection connection = null;
            try
            {
                string campo_value = "";
                // Token "T", instanceID "I" and cell "C" give "T;I;C". An empty token and
                // instanceID give "" even when cell is set, while an empty token alone gives
                // ";I;C". A null token throws here, and the method ends through the outer catch.
                if (token.Equals("") && instanceID.Equals(""))
                    campo_value = "";
                else
                    campo_value = token + ";" + instanceID+";" + cell;

                if (isGest)//se è il server tenzo base alle config che passa il pdv nell'update
                {
                    connection = new Connessione().connect_master(ip_server);
                    int risposta = 0;
                    bool occorre_scrivere_in_sql = false;
                        try
                        {
                            
                            string update_remoto = "update daticentri set config_whatsapp='" + MySqlHelper.EscapeString(campo_value) + "' ";
                            // The webhook URL is written only when aggiornaWebHook is true;
                            // otherwise that column keeps its value.
                            if(aggiornaWebHook)
                                update_remoto += ",whatsapp_webhook_url='"+MySqlHelper.EscapeString(url_webhook ?? "")+"' ";
                            update_remoto += "where nomeCentro='" + MySqlHelper.EscapeString(magazzino ?? "") + "';";

                            MySqlCommand cm = new MySqlCommand(update_remoto, connection);
                            risposta = cm.ExecuteNonQuery();
                            // The SQL is recorded under the centre's codice only when the master
                            // update matched a row, so an unknown magazzino records nothing.
                            if (risposta > 0)
                            {
                                occorre_scrivere_in_sql = true;
                            }
                            cm.Dispose();
                            if (occorre_scrivere_in_sql)
                            {
                                DB_Utility dbutility = new DB_Utility(ip_server, elenco_negozi);
                                dbutility.scriviSqlInLocale(update_remoto, codice+"");//eseguo query dell'update
                            }

                        }
                        catch (Exception x)
                        {
                            Console.Error.WriteLine(x.Message);
                            throw x;
                        }
                        finally
                        {
                            connection.Close();
                        }
                }
                else
                {
                    // In this branch ip_server addresses the shop database, and the nomedb field
                    // names it.
                    connection = new Connessione().connect_shop(ip_server, nomedb);
                    //
                    // effettuo un inconditional invece se è il server a effettuare la modifica
                    // integro con update whatsapp_webhook_url
                    string update = "update daticentri set config_whatsapp='" + MySqlHelper.EscapeString(campo_value) + "' ";
                    if (aggiornaWebHook)
                        update += ",whatsapp_webhook_url='" + MySqlHelper.EscapeString(url_webhook ?? "") + "' ";
                    update += "where nomeCentro='" + MySqlHelper.EscapeString(magazzino ?? "") + "';";
                    MySqlCommand cm = new MySqlCommand(update, connection);
                    // The shop's own daticentri is updated at once, before the npuntocassa
                    // statement is either handed on or run.
                    cm.ExecuteNonQuery();

                    string update_inconditional_server = "update npuntocassa.daticentri set config_whatsapp='" + MySqlHelper.EscapeString(campo_value) + "' ";
                    if (aggiornaWebHook)
                        update_inconditional_server += ",whatsapp_webhook_url='" + MySqlHelper.EscapeString(url_webhook ?? "") + "' ";
                    update_inconditional_server += "where nomeCentro='" + MySqlHelper.EscapeString(magazzino ?? "") + "';";
                    // For a non-local installation, update ends up holding both the shop statement
                    // and the npuntocassa one, and that pair goes to insert_sql together with cm.
                    // In that case the npuntocassa statement is not executed directly here.
                    if (!installazione_locale)
                    {
                        update += update_inconditional_server;

                        //
                        //
                        // inserisco in sql della remota da eseguire che verrà eseguito in caso di download e non ci sia già il daticentri
                        //
                        new db_utility_pdv().insert_sql(update, cm);
                    }
                    else {//se installazione locale eseguo l'update inconditionale
                        // A local installation reuses cm to run the npuntocassa update on the same
                        // connection.
                        cm.CommandText=update_inconditional_server;
                        cm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // connection is still null when the failure came before either branch connected,
                // as with a null token, hence the check.
                if (connection != null)
                    connection.Close();
            }
        }

    }
}
