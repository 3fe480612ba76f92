/*
 * Stores and reads contact-list definitions, the contacts extracted into each list, per-operator
 * assignments, call work records and appointments in MySQL databases reached through
 * connect_master, or connect_shop for a named store database, building every statement as
 * concatenated SQL text. A list is created or updated by salva_lista_contatti: it writes a header
 * row, writes each filter property that is set as a coded row in the criteria table, then calls
 * elaborazione_lista to run the query built from those same properties and fill the extraction
 * table. getLista reverses the first half, turning stored criteria rows back into properties, so a
 * saved list can be reloaded, edited and extracted again. Most methods open a connection of their
 * own for each call, and several pass the statement they ran to DB_Utility.scriviSqlInLocale.
 * Between calls the only shared state is the constructor's server address and store tables plus
 * the public filter properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
namespace AlraLix
{
    /// <summary>
    /// An instance carries one list's filter settings in its public properties. Set them, or load
    /// them with getLista, before calling salva_lista_contatti, elaborazione_lista or
    /// elaborazione_lista_contatti, because the query builders read them directly. The many other
    /// methods take all their input as parameters and use only the connection fields.
    /// </summary>
    public class Lista_Contatti
    {

        // ##################   PROPERTIES

        public Int64? Id { get; set; }
        /// <summary>
        /// Lower sale-date bound. crea_query_principale compares it with datadoc as an unquoted
        /// yyyyMMdd number, so the bound includes that whole day. salva_lista_contatti stores it as
        /// criterion VD in yyyy-MM-dd form.
        /// </summary>
        public DateTime? Vendita_dal { get; set; }
        /// <summary>
        /// Upper sale-date bound, also inclusive for the whole day because only yyyyMMdd is
        /// compared; stored as criterion VA.
        /// </summary>
        public DateTime? Vendita_al { get; set; }
        /// <summary>
        /// Rolling lower sale bound in days. A value N keeps sales with datadoc on or after today
        /// minus N days, recomputed on every extraction, and it is stored as VDD. getLista also
        /// sets Vendita_dal from it, so after a reload both lower bounds are present and fall on
        /// the same day.
        /// </summary>
        public int? Periodo_vendita_dal { get; set; }
        /// <summary>
        /// Fixed recontact bounds on contatti.data_ricontatto, stored as RD and RA. When either
        /// fixed bound is set, both query builders use only the fixed pair and ignore the two
        /// rolling periods below.
        /// </summary>
        public DateTime? Ricontatto_dal { get; set; }
        /// <summary>
        /// Days back from the current moment for the recontact lower bound, stored as RDD. In the
        /// queries it is written with hours, minutes and seconds, unlike the fixed bounds.
        /// </summary>
        public int? Periodo_ricontatto_dal { get; set; }
        public DateTime? Ricontatto_al { get; set; }
        /// <summary>
        /// Days forward from the current moment for the recontact upper bound, stored as RAD.
        /// Unlike the other periods, it is added rather than subtracted, both in the queries and in
        /// getLista.
        /// </summary>
        public int? Periodo_ricontatto_al { get; set; }
        /// <summary>
        /// When true, the extraction skips the sales tables and reads contatti directly, keeping
        /// rows with contatto_rapido=1 (see crea_query_contatti_veloci). The value is stored as CV
        /// under tab 1.
        /// </summary>
        public bool? Contatti_veloci { get; set; }
        /// <summary>
        /// Selected stores, one row each with a numcodice column. Both query builders read its rows
        /// to filter idcentro, so it must be non-null before an extraction runs. getLista rebuilds
        /// it from the DC criterion and leaves nomecentro empty.
        /// </summary>
        public DataTable Daticentri_selezionati { get; set; }
        /// <summary>
        /// Stored as criterion IOP. Within this class only crea_query_premi reads it, and only when
        /// Gruppi_selezionati is also set.
        /// </summary>
        public string Id_operatore_selezionato { get; set; }
        /// <summary>
        /// Target ids matched against id_premio in the sales query. A non-null value here, or in
        /// any of the other target, track or service filters, also adds target=1 to that query.
        /// </summary>
        public List<int> IdTarget_selezionati { get; set; }
        /// <summary>
        /// Group names in a gruppo column, stored as GS with '|' as separator. crea_query_premi
        /// matches them against g.gruppo and getServizi_daGruppi against gruppi.gruppo.
        /// </summary>
        public DataTable Gruppi_selezionati { get; set; }
        /// <summary>
        /// Track ids matched against id_gruppotarget in the sales query. They are stored under the
        /// code PS, the same code Piste_selezionate uses.
        /// </summary>
        public List<int> IdPiste_selezionate { get; set; }
        /// <summary>
        /// Selected tracks as a table whose id_gruppo column is the only one saved. They are stored
        /// as PS, and getLista fills both this table and IdPiste_selezionate from any PS row.
        /// </summary>
        public DataTable Piste_selezionate { get; set; }
        /// <summary>
        /// Text fragments matched with like '%…%' against gruppo_target, stored as PSL with '|' as
        /// separator.
        /// </summary>
        public List<string> Piste_selezionate_contiene { get; set; }
        /// <summary>
        /// Text fragments matched with like '%…%' against servizio_target, stored as SSL with '|'
        /// as separator.
        /// </summary>
        public List<string> Servizi_selezionati_contiene { get; set; }
        /// <summary>
        /// Selected services as a table whose id_servizio column is the only one saved. They are
        /// stored as SS, shared with IdServizi_selezionati.
        /// </summary>
        public DataTable Servizi_selezionati { get; set; }
        /// <summary>
        /// Service ids matched against id_sotto_premio. A non-null list, even an empty one, also
        /// adds id_sotto_premio&lt;&gt;'' to the sales query.
        /// </summary>
        public List<int> IdServizi_selezionati { get; set; }
        /// <summary>
        /// Text fragments matched with like '%…%' against descrizione in the sales query, stored as
        /// TSL with '|' as separator.
        /// </summary>
        public List<string> Target_contiene { get; set; }
        /// <summary>
        /// Article classifications with id_gruppo, id_sottogruppo and marca columns, stored as
        /// C_ART. The extraction uses them only when Insiemi_Art is null.
        /// </summary>
        public DataTable Classificazioni_Art { get; set; }
        /// <summary>
        /// Article sets in an id_insieme column, stored as I_ART. When non-null, they take
        /// precedence over Classificazioni_Art and Articoli in elaborazione_lista_contatti.
        /// </summary>
        public DataTable Insiemi_Art { get; set; }
        /// <summary>
        /// Article codes in a codice column, stored as ART under tab 5 and matched against the
        /// sales row's codice.
        /// </summary>
        public DataTable Articoli { get; set; }
        /// <summary>
        /// When true, contacts are restricted to stato_privacy 1 or 2. Unless Tutti_contatti is
        /// also true, the extraction is grouped to one row per contact.
        /// </summary>
        public bool ?Privacy { get; set; }
        /// <summary>
        /// Within this class, only the extraction grouping reads it: a true value gives one row per
        /// contact. It is stored as CA.
        /// </summary>
        public bool? Anagrafica { get; set; }
        /// <summary>
        /// When true, the sales query is not joined to contatti, so recontact and privacy filters
        /// do not apply on the sales path. Rows with an empty numtel are dropped and the result is
        /// grouped by phone number. Stored as CT.
        /// </summary>
        public bool? Tutti_contatti { get; set; }
        /// <summary>
        /// Any non-null value, true or false, makes salva_lista_contatti write lista_vuota=1 on a
        /// new header and return without running the extraction.
        /// </summary>
        public bool? Lista_vuota { get; set; }
        
        /// <summary>
        /// Copied into the header's interno and id_device columns by salva_lista_contatti. The
        /// update branch strips single quotes from them first.
        /// </summary>
        public string interno { get; set; }
        public string id_device { get; set; }
        /// <summary>
        /// Written into the header's inserimento_libero column as text on both insert and update.
        /// </summary>
        public int inserimentoContattoLibero { get; set; }


        // ##################   VARIABLES

        String ip_server = "";
        /// <summary>
        /// Active stores table. Most write methods give it to DB_Utility along with the server
        /// address.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Table of all stores. salva_lista_contatti and salva_config_crm give it to DB_Utility,
        /// and the contact readers use it to look up nomecentro by numcodice. Only the reference is
        /// kept, so the caller's later changes to these tables are seen here.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        // ##################   metodi costruttori

        public Lista_Contatti(String ip_serv, System.Data.DataTable elenco_negozi_attivi, System.Data.DataTable elenco_tutti_negozi)
        {
            // The constructor only stores its arguments. No connection is opened until a method
            // runs, and each method connects again using ip_server.
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        // ##################   METHODS
        private static string tabella_associazione_contatti_operatore = "contatti_assegnati_operatore";
        /// <summary>
        /// Table names used in the concatenated SQL. Several methods also spell the same tables
        /// literally, for example liste_contatti and liste_contatti_estrazioni, so renaming a table
        /// means changing both places.
        /// </summary>
        private static string tabella_testata = "liste_contatti";
        private static string tabella_criteri = "liste_contatti_criteri";
        private static string tabella_estrazioni = "liste_contatti_estrazioni";
        private static string tabella_dati_vendite = "vendite_elaborazione_dettagli";
        private static string tabella_liste_promozioni = "premi_liste";
        private static string tabella_contatti = "contatti";
        private static string tabella_premi = "premi";

        /// <summary>
        /// Creates a list header when id is null, or updates it when id is set, then rewrites the
        /// criteria from the current properties and, unless Lista_vuota is set, runs the
        /// extraction. It returns the list id as text and also stores it in this.Id.
        /// numero_contatti receives the number of rows the extraction query produced and is left
        /// untouched for empty lists. Errors are written to standard error and rethrown.
        /// </summary>
        public string salva_lista_contatti(Int64? id, string nome, string id_operatore, string operatore, ref int numero_contatti)
        {
            bool returnValue = false;
            string sql="";
            string id_lista = "";
            // Only operatore and nome have their single quotes doubled here. id_operatore goes
            // into both the insert and the update as given.
            operatore = operatore.Replace("'", "''");
            nome = nome.Replace("'", "''");
            MySqlConnection connection = null;
            try
            {
                // This connection serves the header statements and every salva_criterio call
                // below. elaborazione_lista opens a separate connection.
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                // A new list is inserted and then select last_insert_id() runs in the same batch.
                // ExecuteScalar returns the first column of the first row the batch returns, which
                // here is the new id.
                if (!id.HasValue)
                {
                   // Optional columns are appended to the column list here and to the values list
                   // below in the same order and under the same conditions. The two lists must
                   // stay paired, or values shift into the wrong columns.
                   sql = "insert into " + tabella_testata + " (nome,id_operatore,operatore,data_creazione";
                    if (inserimentoContattoLibero!=null)
                    {
                        sql += ",inserimento_libero";
                    }
                    if (Lista_vuota != null)
                    {
                        sql += ",lista_vuota";
                    }
                    sql += ",interno,id_device) values ";
                    sql += "('" + nome + "','" + id_operatore + "','" + operatore + "',now()";
                    if (inserimentoContattoLibero != null)
                    {
                        sql += ",'" + inserimentoContattoLibero.ToString() + "'";
                    }
                    if (Lista_vuota != null)
                    {
                        // A non-null Lista_vuota always stores 1 here, whatever its boolean value.
                        sql += ",1";
                    }
                    // With Lista_vuota null and inserimentoContattoLibero 0, the statement ends
                    // ",now(),'0','<interno>','<id_device>'); select last_insert_id();".
                    sql += ",'" + interno + "','" + id_device + "'); select last_insert_id();";
                    MySqlCommand cmd = new MySqlCommand(sql, connection);
                    id_lista = cmd.ExecuteScalar().ToString();


                    //AGGIUNGO LA LISTA A LOCALE
                    string sqlMirror = "insert into liste_contatti  (id,nome,id_operatore,operatore,data_creazione";
                    if (inserimentoContattoLibero != null)
                    {
                        sqlMirror += ",inserimento_libero";
                    }
                    if (Lista_vuota != null)
                    {
                        sqlMirror += ",lista_vuota";
                    }
                    sqlMirror += ",interno,id_device) values ";
                    // This second copy has the same columns but supplies the id just returned, so
                    // the statement handed to scriviSqlInLocale carries the same id as the row on
                    // the master connection.
                    sqlMirror += "(" + id_lista + ",'" + nome + "','" + id_operatore + "','" + operatore + "',now()";
                    if (inserimentoContattoLibero != null)
                    {
                        sqlMirror += ",'" + inserimentoContattoLibero.ToString() + "'";
                    }
                    if (Lista_vuota != null)
                    {
                        sqlMirror += ",1";
                    }
                    sqlMirror += ",'" + interno + "','" + id_device + "')";
                    // This passes elenco_negozi_tutti, where most other writers in this class pass
                    // elenco_negozi.
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sqlMirror);
                }
                else
                {
                    // For an existing list, one batch updates the header and deletes all of its
                    // criteria rows. The code below then reinserts criteria from the properties,
                    // so a property left null loses its criterion. The name is not changed on this
                    // path; modifica_lista_contatti renames.
                    sql = "update " + tabella_testata + " set id_operatore='" + id_operatore + "', operatore='" + operatore + "', data_ultima_modifica=now(), inserimento_libero='" + inserimentoContattoLibero.ToString() + "',interno='" + interno.Replace("'", "") + "',id_device='" + id_device.Replace("'", "") + "'  where id='" + id.ToString() + "';";
                    sql += "delete from " + tabella_criteri + " where id_lista='" + id.ToString() + "';";
                    MySqlCommand cmd = new MySqlCommand(sql, connection);
                    cmd.ExecuteNonQuery();
                    id_lista = id.ToString();
                    // The update batch, including the criteria delete, goes to scriviSqlInLocale.
                    // The criteria rows inserted afterwards through salva_criterio do not.
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

                // A parsed id of zero or less raises the generic exception below, which the catch
                // logs and rethrows.
                if (int.Parse(id_lista) > 0)
                {
                    this.Id = long.Parse(id_lista);

                    // Each criterion is a (tab, tipo, valore) row. tipo is the code getLista
                    // switches on, and tab groups the codes: 1 for dates, periods and quick
                    // contacts, 2 for stores, 3 for targets, 4 for article sets and
                    // classifications, 5 for articles and 6 for flags. Fixed dates are written
                    // yyyy-MM-dd so Convert.ToDateTime can read them back.
                    if (this.Vendita_dal.HasValue)
                        salva_criterio(connection, id_lista.ToString(), "1", "VD", this.Vendita_dal.Value.ToString("yyyy-MM-dd"));

                    if (this.Vendita_al.HasValue)
                        salva_criterio(connection, id_lista.ToString(), "1", "VA", this.Vendita_al.Value.ToString("yyyy-MM-dd"));

                    // Periods are stored as bare day counts such as 30, not as dates. Reloading
                    // therefore recomputes the window from the day of the reload.
                    if (this.Periodo_vendita_dal.HasValue)
                        salva_criterio(connection, id_lista.ToString(), "1", "VDD", this.Periodo_vendita_dal.ToString());

                    if (this.Ricontatto_dal.HasValue)
                        salva_criterio(connection, id_lista.ToString(), "1", "RD", this.Ricontatto_dal.Value.ToString("yyyy-MM-dd"));

                     if (this.Periodo_ricontatto_dal.HasValue)
                        salva_criterio(connection, id_lista.ToString(), "1", "RDD", this.Periodo_ricontatto_dal.ToString());

                    if (this.Ricontatto_al.HasValue)
                        salva_criterio(connection, id_lista.ToString(), "1", "RA", this.Ricontatto_al.Value.ToString("yyyy-MM-dd"));

                     if (this.Periodo_ricontatto_al.HasValue)
                        salva_criterio(connection, id_lista.ToString(), "1", "RAD", this.Periodo_ricontatto_al.ToString());

                    // Store codes are joined with a trailing ';', so rows 101 and 205 give
                    // "101;205;". This criterion is saved even for an empty table, as an empty
                    // valore, and getLista then rebuilds an empty store table.
                    if (this.Daticentri_selezionati != null)
                    {
                        string value = "";
                        foreach (DataRow dr in Daticentri_selezionati.Rows)
                        {
                            value += dr["numcodice"] + ";";
                        }
                        salva_criterio(connection, id_lista.ToString(), "2", "DC", value);
                    }

                    if (this.Id_operatore_selezionato != null)
                        salva_criterio(connection, id_lista.ToString(), "3", "IOP", Id_operatore_selezionato);

                    // Group names use '|' as separator, since names are free text. Unlike DC, an
                    // empty table writes no criterion.
                    if (this.Gruppi_selezionati != null)
                    {
                        string value = "";
                        foreach (DataRow dr in Gruppi_selezionati.Rows)
                        {
                            value += dr["gruppo"] + "|";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "GS", value);
                    }

                    // PS can be written twice: here from Piste_selezionate and again below from
                    // IdPiste_selezionate. Each PS row read back by getLista replaces both track
                    // properties.
                    if (this.Piste_selezionate != null)
                    {
                        string value = "";
                        foreach (DataRow dr in Piste_selezionate.Rows)
                        {
                            string id_pista = dr["id_gruppo"] + "";
                            value += id_pista + ";";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "PS", value);
                    }

                    if (this.Servizi_selezionati != null)
                    {
                        string value = "";
                        foreach (DataRow dr in Servizi_selezionati.Rows)
                        {
                            string id_servizio = dr["id_servizio"] + "";
                            value += id_servizio + ";";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "SS", value);
                    }

                    // Target ids are joined with ';', so 3 and 8 give "3;8;". getLista parses each
                    // non-empty piece back with Convert.ToInt32.
                    if (this.IdTarget_selezionati != null)
                    {
                        string value = "";
                        foreach (int id_pista in IdTarget_selezionati)
                        {
                            value += id_pista.ToString() + ";";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "TS", value);
                    }

                    // Free-text target fragments use '|' as separator. A fragment containing '|'
                    // would be split into two on reload.
                    if (this.Target_contiene != null)
                    {
                        string value = "";
                        foreach (string gruppo in this.Target_contiene)
                        {
                            value += gruppo + "|";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "TSL", value);
                    }

                    if (this.IdPiste_selezionate != null)
                    {
                        string value = "";
                        foreach (int id_pista in IdPiste_selezionate)
                        {
                            value += id_pista.ToString() + ";";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "PS", value);
                    }
                    if(this.Piste_selezionate_contiene != null)
                    {
                        string value = "";
                        foreach (string id_titolo_pista in Piste_selezionate_contiene)
                        {
                            value += id_titolo_pista + "|";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "PSL", value);
                    }

                    // SS can also be written twice, from Servizi_selezionati above and from
                    // IdServizi_selezionati here. getLista fills both service properties from any
                    // SS row.
                    if (this.IdServizi_selezionati != null)
                    {
                        string value = "";
                        foreach (int id_servizio in IdServizi_selezionati)
                        {
                            value += id_servizio.ToString() + ";";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "SS", value);
                    }

                    if (this.Servizi_selezionati_contiene != null)
                    {
                        string value = "";
                        foreach (string id_titolo_servizio in Servizi_selezionati_contiene)
                        {
                            value += id_titolo_servizio + "|";
                        }
                        if (!value.Equals(""))
                            salva_criterio(connection, id_lista.ToString(), "3", "SSL", value);
                    }

                    // Set ids are joined with ';'. Like DC and unlike most of tab 3, an empty
                    // table still writes a criterion with an empty value.
                    if (this.Insiemi_Art != null)
                    {
                        string value = "";
                        foreach (DataRow dr in Insiemi_Art.Rows)
                        {
                            string id_insieme = dr["id_insieme"] + "";
                            value += id_insieme + ";";
                        }
                        salva_criterio(connection, id_lista.ToString(), "4", "I_ART", value);
                    }


                    // Each row becomes id_gruppo|id_sottogruppo|marca followed by '§', so two rows
                    // can give "5|7|X§5|0|§". getLista splits on '§' and then on '|' and keeps
                    // only pieces with at least three parts, which drops the empty piece after the
                    // final '§'.
                    if (this.Classificazioni_Art != null)
                    {
                        string value = "";
                        foreach (DataRow dr in Classificazioni_Art.Rows)
                        {
                            string id_gruppo = dr["id_gruppo"] + "";
                            string id_sottogruppo = dr["id_sottogruppo"] + "";
                            string marca = dr["marca"] + "";
                            value += id_gruppo + "|" + id_sottogruppo + "|" + marca + "§";
                        }
                        salva_criterio(connection, id_lista.ToString(), "4", "C_ART", value);
                    }


                    // Article codes are joined with ';'. A code that itself contains ';' would be
                    // split on reload.
                    if (this.Articoli != null)
                    {
                        string value = "";
                        foreach (DataRow dr in Articoli.Rows)
                        {
                            value += dr["codice"] + ";";
                        }
                        salva_criterio(connection, id_lista.ToString(), "5", "ART", value);
                    }

                    // Tri-state flags: null writes nothing, true writes "1" and false writes "0".
                    // getLista sets the property only for exactly "0" or "1".
                    if (this.Anagrafica != null)
                    {
                        String value = "";
                        if (Anagrafica == true)
                        {
                            value = "1";
                        }
                        else
                        {
                            value = "0";
                        }
                        salva_criterio(connection, id_lista.ToString(), "6", "CA", value);
                    }

                    if (this.Privacy != null)
                    {
                        String value = "";
                        if (Privacy == true)
                        {
                            value = "1";
                        }
                        else
                        {
                            value = "0";
                        }
                        salva_criterio(connection, id_lista.ToString(), "6", "CP", value);
                    }

                    if (this.Tutti_contatti != null)
                    {
                        String value = "";
                        if (Tutti_contatti == true)
                        {
                            value = "1";
                        }
                        else
                        {
                            value = "0";
                        }
                        salva_criterio(connection, id_lista.ToString(), "6", "CT", value);
                    }
                    
                    // The quick-contacts flag is stored under tab 1 with the dates, not under tab
                    // 6 with the other flags.
                    if (this.Contatti_veloci != null)
                    {
                        String value = "";
                        if (Contatti_veloci == true)
                        {
                            value = "1";
                        }
                        else
                        {
                            value = "0";
                        }
                        salva_criterio(connection, id_lista.ToString(), "1", "CV", value);
                    }

                    // With Lista_vuota null, the extraction runs on a fresh connection and
                    // replaces every existing extraction row, including file imports, because
                    // conserva_import_dafile is false. Any non-null Lista_vuota counts as success
                    // without extracting.
                    if (Lista_vuota == null)
                    {
                        if (elaborazione_lista(id_lista.ToString(), id_operatore, operatore, ref numero_contatti,false))
                        {
                            returnValue = true;
                        }
                    }
                    else
                    {
                        returnValue = true;
                    }
                }
                else
                {
                    throw new Exception("Errore generico inserimento!");
                }
           }
            catch (Exception e)
            {
                // Like almost every method here, errors are written to standard error and
                // rethrown, so callers see the original exception type.
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return id_lista;
        }

        /// <summary>
        /// Renames a list and updates its operator, flags and device fields. The same batch also
        /// rewrites the copies of the name kept in crm_contatti_lavorazione.lista and
        /// liste_contatti_config_pdvoperatori.lista, so those stay equal to the header. Unlike
        /// salva_lista_contatti, this method sets visibile.
        /// </summary>
        public void modifica_lista_contatti ( string id, string nome, string id_operatore, string operatore, int inserimento_libero, int visibile, string interno, string id_device)
        {
            string sql = "";
            MySqlConnection connection = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                                
                sql = "update liste_contatti set nome='" + nome.Replace("'", "''") + "',id_operatore='" + id_operatore + "', operatore='" + operatore.Replace("'", "''") + "', data_ultima_modifica=now(), " +
                    " inserimento_libero='" + inserimento_libero.ToString() + "', visibile='" + visibile.ToString() + "',interno='" + interno.Replace("'", "") + "',id_device='" + id_device.Replace("'", "") + "' " +
                    " where id='" + id + "';";
                sql += "update crm_contatti_lavorazione set lista='" + nome.Replace("'", "''") + "' where id_lista='" + id + "';";
                sql += "update liste_contatti_config_pdvoperatori set lista='" + nome.Replace("'", "''") + "' where idLista='" + id + "';";


                MySqlCommand cmd = new MySqlCommand(sql, connection);
                cmd.ExecuteNonQuery();
                // The whole three-statement batch, including the copies of the name, goes to
                // scriviSqlInLocale with the active-store table.
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);


            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Moves the work records of the given contacts from list idLista to idListaNew, rewriting
        /// id_lista and lista together. elenco_contatti must have idcontatto and idcentro columns.
        /// The updates run as one batch on the master connection only and are not passed to
        /// scriviSqlInLocale.
        /// </summary>
        public void modifica_Lista_suLavorazioni(string idLista, DataTable elenco_contatti, string idListaNew, string ListaNew)
        {
            string sql = "";
            MySqlConnection connection = null;
            try
            {

                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                foreach (DataRow dr in elenco_contatti.Rows)
                {
                    string id_contatto = dr["idcontatto"] + "";
                    string idcentro_contatto = dr["idcentro"] + "";

                    // Each contact adds one update, matched by old list, contact id and contact
                    // store. A work record of the same contact in another list is left untouched.
                    sql += "update crm_contatti_lavorazione set id_lista='" + idListaNew + "',lista='" + ListaNew.Replace("'", "''") + "' where id_lista='" + idLista + "' and id_contatto='" + id_contatto + "' and idcentro_contatto='" + idcentro_contatto + "';";

                }
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Imports phone numbers into a list's extraction rows and returns the total of rows the
        /// insert batches reported. Unlike scrivi_numeri_da_file, a batch that fails is skipped and
        /// the rest still run, so the count reflects what was actually inserted. An empty table
        /// inserts nothing but still updates the header.
        /// </summary>
        public int scrivi_numeri_da_file_new(string id_lista, DataTable numeri_da_file, string id_operatore, string operatore, bool sostituisci_tutti)
        {
            int num_inseriti = 0;
            bool returnValue = false;
            MySqlConnection connection = null;
            MySqlCommand cmd = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql="";
                if (numeri_da_file.Rows.Count > 0)
                {
                    // sostituisci_tutti deletes every extraction row of the list, including rows
                    // produced by elaborazione_lista, before the import.
                    if (sostituisci_tutti)
                    {
                        sql = "delete from " + tabella_estrazioni + " where id_lista='" + id_lista + "'";
                        cmd = new MySqlCommand(sql, connection);
                        cmd.ExecuteNonQuery();
                    }

                    List<string> sqLs = new List<string>();
                    List<List<Statement>> record = new List<List<Statement>>();

                    // DatTable contatti
                    if (numeri_da_file.Columns.Count > 1)
                    {
                        // With more than one column, the table must have idcontatto, idcentro and
                        // numero, and each row links its number to a contact. importato_dafile is
                        // set to 1 so elimina_estrazioni_lista can keep these rows when asked.
                        foreach (DataRow dr in numeri_da_file.Rows)
                        {
                            List<Statement> cl = new List<Statement>();
                            cl.Add(new Statement(id_lista, "id_lista", typeof(string)));
                            string id_contatto = dr["idcontatto"] + "";
                            cl.Add(new Statement(id_contatto, "id_contatto", typeof(string)));
                            string idcentro_contatto = dr["idcentro"] + "";
                            cl.Add(new Statement(idcentro_contatto, "idcentro_contatto", typeof(string)));
                            string num_tel = dr["numero"] + "";
                            // The number is cleaned by removing "+39", dots, spaces and commas in
                            // that order, so "+39 123.456 7,89" becomes "123456789". Only a
                            // literal "+39" prefix is removed; other country codes stay.
                            num_tel = num_tel.Replace("+39", "");
                            num_tel = num_tel.Replace(".", "");
                            num_tel = num_tel.Replace(" ", "");
                            num_tel = num_tel.Replace(",", "");
                            cl.Add(new Statement(num_tel, "num_tel", typeof(string)));
                            cl.Add(new Statement("1", "importato_dafile", typeof(string)));
                            record.Add(cl);
                        }
                    }
                    else
                    {
                        // A single-column table is treated as a bare list of numbers, with no
                        // contact ids supplied. The inner loop adds one num_tel entry per column,
                        // which for one column means one value per row.
                        foreach (DataRow dr in numeri_da_file.Rows)
                        {
                            List<Statement> cl = new List<Statement>();
                            cl.Add(new Statement(id_lista, "id_lista", typeof(string)));
                            cl.Add(new Statement("1", "importato_dafile", typeof(string)));
                            foreach (DataColumn dc in numeri_da_file.Columns)
                            {

                                string num_tel = dr[dc.ColumnName] + "";
                                num_tel = num_tel.Replace("+39", "");
                                num_tel = num_tel.Replace(".", "");
                                num_tel = num_tel.Replace(" ", "");
                                num_tel = num_tel.Replace(",", "");
                                cl.Add(new Statement(num_tel, "num_tel", typeof(string)));

                            }
                            record.Add(cl);
                        }
                    }



                    // crea_insert_multiplo turns the list of records into one or more insert
                    // statements. Each statement runs as its own command below.
                    sqLs = new Statement().crea_insert_multiplo(tabella_estrazioni, record);
                    foreach (string parSql in sqLs)
                    {
                        try
                        {
                            cmd = new MySqlCommand(parSql, connection);
                            // ExecuteNonQuery returns the affected-row count, so num_inseriti
                            // accumulates rows that were really inserted. The empty catch lets the
                            // following statements still run after one fails.
                            int n = cmd.ExecuteNonQuery();
                            num_inseriti += n;
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                

                // The header is updated even when the table was empty. contatti_importati=1 flags
                // the list as having file imports, and totale_estrazioni is recounted from the
                // extraction table, not taken from num_inseriti.
                sql = "update " + tabella_testata + " set contatti_importati=1, data_ultimo_aggiornamento=now(), ";
                sql += " totale_estrazioni=(select count(*) from liste_contatti_estrazioni where id_lista='" + id_lista + "'), ";
                // operatore is written without doubling quotes, so a name containing an apostrophe
                // ends the string literal early.
                sql += " id_operatore='" + id_operatore + "',operatore='" + operatore + "' where id='" + id_lista + "';";
                cmd = new MySqlCommand(sql, connection);
                cmd.ExecuteNonQuery();
                returnValue = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
            return num_inseriti;
        }

        /// <summary>
        /// Same import as scrivi_numeri_da_file_new, but a failing insert batch stops the method
        /// with an exception and the header is not updated. It returns true when every step
        /// succeeds.
        /// </summary>
        public bool scrivi_numeri_da_file(string id_lista, DataTable numeri_da_file, string id_operatore, string operatore, bool sostituisci_tutti)
        {
             bool returnValue = false;
            MySqlConnection connection = null;
            MySqlCommand cmd = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql="";
                if (numeri_da_file.Rows.Count > 0)
                {
                    if (sostituisci_tutti)
                    {
                        sql = "delete from " + tabella_estrazioni + " where id_lista='" + id_lista + "'";
                        cmd = new MySqlCommand(sql, connection);
                        cmd.ExecuteNonQuery();
                    }

                    List<string> sqLs = new List<string>();
                    List<List<Statement>> record = new List<List<Statement>>();

                    // DatTable contatti
                    if(numeri_da_file.Columns.Count>1)
                    {
                        foreach (DataRow dr in numeri_da_file.Rows)
                        {
                            List<Statement> cl = new List<Statement>();
                            cl.Add(new Statement(id_lista, "id_lista", typeof(string)));
                            string id_contatto = dr["idcontatto"] + "";
                            cl.Add(new Statement(id_contatto, "id_contatto", typeof(string)));
                            string idcentro_contatto = dr["idcentro"] + "";
                            cl.Add(new Statement(idcentro_contatto, "idcentro_contatto", typeof(string)));
                            string num_tel = dr["numero"] + "";
                            num_tel = num_tel.Replace("+39", "");
                            num_tel = num_tel.Replace(".", "");
                            num_tel = num_tel.Replace(" ", "");
                            num_tel = num_tel.Replace(",", "");
                            cl.Add(new Statement(num_tel, "num_tel", typeof(string)));
                            cl.Add(new Statement("1", "importato_dafile", typeof(string)));
                            record.Add(cl);
                        }
                    }
                    else
                    {
                        foreach (DataRow dr in numeri_da_file.Rows)
                        {
                            List<Statement> cl = new List<Statement>();
                            cl.Add(new Statement(id_lista, "id_lista", typeof(string)));
                            cl.Add(new Statement("1", "importato_dafile", typeof(string)));
                            foreach (DataColumn dc in numeri_da_file.Columns)
                            {
                                
                                string num_tel = dr[dc.ColumnName] + "";
                                num_tel = num_tel.Replace("+39", "");
                                num_tel = num_tel.Replace(".", "");
                                num_tel = num_tel.Replace(" ", "");
                                num_tel = num_tel.Replace(",", "");
                                cl.Add(new Statement(num_tel, "num_tel", typeof(string)));
                                
                            }
                            record.Add(cl);
                        }
                    }

                    
                    
                    // Here each batch runs without a local catch, so the first failure leaves
                    // earlier batches inserted and skips the header update.
                    sqLs = new Statement().crea_insert_multiplo(tabella_estrazioni, record);
                    foreach (string parSql in sqLs)
                    {
                        cmd = new MySqlCommand(parSql, connection);
                        cmd.ExecuteNonQuery();

                    }
                }
                sql = "update " + tabella_testata + " set contatti_importati=1, data_ultimo_aggiornamento=now(), ";
                sql += " totale_estrazioni=(select count(*) from liste_contatti_estrazioni where id_lista='" + id_lista + "'), ";
                sql += " id_operatore='" + id_operatore + "',operatore='" + operatore + "' where id='" + id_lista + "';";
                cmd = new MySqlCommand(sql, connection);
                cmd.ExecuteNonQuery();
                returnValue = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
            return returnValue;
        }

        /// <summary>
        /// Inserts one criterion row on the caller's connection and never opens its own, so the
        /// caller must keep that connection open. Only valore is escaped, and a null valore is
        /// stored as an empty string.
        /// </summary>
        private bool salva_criterio(MySqlConnection cnConn, string id_lista, string tab, string tipo, string valore)
        {
            bool returnValue = false;
            string sql = "";
            try
            {
                
                sql = "insert into " + tabella_criteri + " (id_lista,tab,tipo,valore) values (";
                sql = sql + " '" + id_lista + "', ";
                sql = sql + " '" + tab + "', ";
                sql = sql + " '" + tipo + "', ";
                sql = sql + " '" + (valore ?? "").Replace("'", "''") + "' );";
                MySqlCommand cmd = new MySqlCommand(sql, cnConn);
                cmd.ExecuteNonQuery();
               

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            return returnValue;
        }

        /// <summary>
        /// Rebuilds a list's extraction rows from the current filter properties. It deletes the old
        /// rows, runs elaborazione_lista_contatti, inserts each result row with id_lista added,
        /// then updates the header counts. numero_contatti is set to the query's row count; it is
        /// not the list total.
        /// </summary>
        public bool elaborazione_lista(string id_lista, string id_operatore, string operatore, ref int numero_contatti,bool conserva_import_dafile)
        {
            bool returnValue = false;
            MySqlConnection connection = null;
            MySqlCommand cmd = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                //eliminazione vecchia lista

                elimina_estrazioni_lista(id_lista, conserva_import_dafile); 

                // elimina_estrazioni_lista has already run on its own connection; with
                // conserva_import_dafile true, rows with importato_dafile=1 survived it. The query
                // result's columns are named id_contatto, idcentro_contatto and num_tel, the same
                // as the extraction columns, so they can be copied by name.
                DataTable dt = elaborazione_lista_contatti();
                if (dt.Rows.Count > 0)
                {
                    List<string> sqLs = new List<string>();
                    List<List<Statement>> record = new List<List<Statement>>();
                    foreach(DataRow dr in dt.Rows)
                    {
                        List<Statement> cl = new List<Statement>();
                        cl.Add(new Statement(id_lista, "id_lista", typeof(string)));
                        foreach (DataColumn dc  in dt.Columns)
                        {
                            // Every column of the result becomes a column in the insert, so a
                            // query that returned extra columns would need matching columns in the
                            // extraction table.
                            cl.Add(new Statement(dr[dc.ColumnName] + "", dc.ColumnName, typeof(string)));
                        }
                        record.Add(cl);
                    }
                    sqLs = new Statement().crea_insert_multiplo(tabella_estrazioni, record);
                    foreach (string parSql in sqLs)
                    {
                        cmd = new MySqlCommand(parSql, connection);
                        cmd.ExecuteNonQuery();

                    }
                }
                // Example: if 40 file-imported rows were kept and the query returns 100 rows,
                // numero_contatti becomes 100 while totale_estrazioni below is recounted as 140,
                // assuming every insert succeeded.
                numero_contatti = dt.Rows.Count;
                returnValue = true; 
                string sql = "update " + tabella_testata + " set data_ultimo_aggiornamento=now()," +
                    "totale_estrazioni=(select count(*) from liste_contatti_estrazioni where id_lista='" + id_lista + "'), ";
                    
                sql+="id_operatore='" + id_operatore + "',operatore='" + operatore + "'";
                // Without conserva_import_dafile, all file imports were just deleted, so the
                // imported flag is cleared as well. When keeping them, the flag is left as it was.
                if (!conserva_import_dafile)
                {
                    sql += " ,contatti_importati=0 ";
                }

                sql+=" where id='" + id_lista + "';";
                cmd = new MySqlCommand(sql, connection);
                cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Replaces the lists linked to a promo. Old links are deleted through elimina_liste_promo
        /// on its own connection, then one insert per dt_liste row runs as a single batch. It
        /// returns true only if rows were inserted; an empty dt_liste returns false although the
        /// old links are gone.
        /// </summary>
        public bool salva_liste_promo(string id_promo, DataTable dt_liste)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                //eliminazione vecchie liste
                
                elimina_liste_promo(id_promo);
                foreach (DataRow dr in dt_liste.Rows)
                {
                    string id_lista = dr["id_lista"] + "";
                    sql += "insert into " + tabella_liste_promozioni + " (id_premio,id_lista) values (";
                    sql += " '" + id_promo + "', ";
                    sql += " '" + id_lista + "'); ";
                }
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                // An empty batch is never executed: the row count stays 0 and no command runs.
                righe_mod = sql.Equals("") ? 0 : cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                    returnValue = true;

                if (returnValue)
                {
                    // The insert batch goes to scriviSqlInLocale only after at least one row was
                    // inserted. The delete is passed on separately inside elimina_liste_promo.
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }
        /// <summary>
        /// Deletes every list link of a promo. It returns true, and passes the statement to
        /// scriviSqlInLocale, only when at least one row was removed.
        /// </summary>
        public bool elimina_liste_promo(string id_promo)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "delete from " + tabella_liste_promozioni + " where id_premio='" + id_promo + "';";
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                    returnValue = true;

                if (returnValue)
                {
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns id and nome of the lists linked to a promo, newest first by data_creazione. The
        /// table uses the invariant culture so later Select expressions and formatting do not
        /// depend on the machine's locale.
        /// </summary>
        public DataTable dammi_liste_promo(string id_promo)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select id,nome from " + tabella_testata + " as liste join " + tabella_liste_promozioni + " as liste_promo on liste.id=liste_promo.id_lista where id_premio='" + id_promo + "' order by data_creazione desc;";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Deletes a list's extraction rows and returns true when any were removed. With
        /// conserva_import_dafile, the condition becomes id_lista = … and importato_dafile=0, so
        /// only rows produced by extraction go and file imports stay.
        /// </summary>
        public bool elimina_estrazioni_lista(string id_lista,bool conserva_import_dafile)
        {
            bool returnValue = false;
            MySqlConnection connection = null;
            string sql = "";
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                //eliminazione vecchie estrazioni 
                sql = "delete from " + tabella_estrazioni + " where id_lista='" + id_lista + "'";
                if (conserva_import_dafile)
                {
                    sql += " and importato_dafile=0;";
                }

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                    returnValue = true;
               
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return returnValue;
        }

        
        /// <summary>
        /// Loads a saved list's criteria into the properties, switching on each row's tipo code. Id
        /// is set only when at least one criterion row exists. Properties without a row keep their
        /// current values, so a fresh instance avoids mixing in earlier settings.
        /// </summary>
        public void getLista(string id)
        {
            DataTable dt = getCriteriLista(id);

            if (dt.Rows.Count > 0)
                this.Id = long.Parse(id);

            foreach (DataRow dr in dt.Rows)
            {
                string tipo = dr["tipo"] + "";
                string valore = dr["valore"] + "";


                // Codes with no case below are ignored. Rows come from select * without an order,
                // so when a code appears twice, whichever row is read last wins.
                switch (tipo)
                {
                    case "VD":
                        this.Vendita_dal = Convert.ToDateTime(valore);
                        break;
                    case "VA":
                        this.Vendita_al = Convert.ToDateTime(valore);
                        break;
                    // A valore of "30" sets Vendita_dal to the current moment minus 30 days,
                    // including the current time of day, and Periodo_vendita_dal to 30.
                    // Convert.ToInt16 limits the period to 32767 days.
                    case "VDD":
                        this.Vendita_dal = DateTime.Now.AddDays(Convert.ToInt32(valore) * -1);
                        this.Periodo_vendita_dal = Convert.ToInt16(valore);
                        break;
                    case "RD":
                        this.Ricontatto_dal = Convert.ToDateTime(valore);
                        break;
                    case "RDD":
                        this.Ricontatto_dal = DateTime.Now.AddDays(Convert.ToInt32(valore) * -1);
                        this.Periodo_ricontatto_dal = Convert.ToInt16(valore);
                        break;
                    case "RA":
                        this.Ricontatto_al = Convert.ToDateTime(valore);
                        break;
                    // RAD moves forward in time: "7" sets Ricontatto_al to now plus 7 days,
                    // matching how the query builders treat Periodo_ricontatto_al.
                    case "RAD":
                        this.Ricontatto_al = DateTime.Now.AddDays(Convert.ToInt32(valore));
                        this.Periodo_ricontatto_al = Convert.ToInt16(valore);
                        break;
                    // The store string "101;205;" becomes two rows with numcodice 101 and 205; the
                    // empty piece after the last ';' is skipped. nomecentro stays empty because
                    // only codes were stored.
                    case "DC":
                        DataTable punti_vendita = new DataTable();
                        punti_vendita.Columns.Add("numcodice");
                        punti_vendita.Columns.Add("nomecentro");
                        string[] centri = valore.Split(new char[] { ';' });
                        foreach (string centro in centri)
                        {
                            if (!centro.Equals(""))
                            {
                                DataRow riga = punti_vendita.NewRow();
                                riga["numcodice"] = centro;
                                punti_vendita.Rows.Add(riga);
                            }
                        }
                        this.Daticentri_selezionati = punti_vendita;
                        break;


                    case "IOP":
                        this.Id_operatore_selezionato = valore;
                        break;

                    case "GS":
                        DataTable gruppi = new DataTable();
                        gruppi.Columns.Add("gruppo");
                        string[] arrayGruppi = valore.Split(new char[] { '|' });
                        foreach (string gruppo in arrayGruppi)
                        {
                            if (!gruppo.Equals(""))
                            {
                                DataRow riga = gruppi.NewRow();
                                riga["gruppo"] = gruppo;
                                gruppi.Rows.Add(riga);
                            }
                        }
                        this.Gruppi_selezionati = gruppi;
                        break;

                    case "TS":
                        List<int> pisteTarget = new List<int>();
                        string[] arrayPisteTarget = valore.Split(new char[] { ';' });
                        foreach (string id_pistaTarget in arrayPisteTarget)
                        {
                            if (!id_pistaTarget.Equals(""))
                            {
                                pisteTarget.Add(Convert.ToInt32(id_pistaTarget));
                            }
                        }
                        this.IdTarget_selezionati = pisteTarget;
                        break;
                        

                    // The rebuilt track table has only id_gruppo filled; titolo, gruppo and
                    // gruppo_padre exist as empty columns. Each id is also parsed with
                    // Convert.ToInt32, so a non-numeric piece throws.
                    case "PS":
                        List<int> piste = new List<int>();
                        DataTable tab_piste= new DataTable();
                        tab_piste.Columns.Add("titolo");
                        tab_piste.Columns.Add("id_gruppo");
                        tab_piste.Columns.Add("gruppo");
                        tab_piste.Columns.Add("gruppo_padre");
                        string[] arrayPiste = valore.Split(new char[] { ';' });
                        foreach (string id_pista in arrayPiste)
                        {
                            if (!id_pista.Equals(""))
                            {
                                DataRow riga = tab_piste.NewRow();
                                riga["id_gruppo"] = id_pista;
                                tab_piste.Rows.Add(riga);
                                piste.Add(Convert.ToInt32(id_pista));
                            }
                        }
                        this.Piste_selezionate = tab_piste;
                        this.IdPiste_selezionate = piste;
                        break;

                    case "PSL":
                        List<string> piste_string = new List<string>();
                        string[] arrayPisteString = valore.Split(new char[] { '|' });
                        foreach (string id_titolo_pista in arrayPisteString)
                        {
                            if (!id_titolo_pista.Equals(""))
                            {
                                piste_string.Add(id_titolo_pista);
                            }
                        }
                        this.Piste_selezionate_contiene = piste_string;
                        break;


                    // Like PS, this fills the service table with only id_servizio and sets the
                    // integer list from the same pieces.
                    case "SS":
                        List<int> servizi = new List<int>();
                        DataTable tab_servizi = new DataTable();
                        tab_servizi.Columns.Add("id_servizio");
                        tab_servizi.Columns.Add("servizio");
                        tab_servizi.Columns.Add("id_gruppo");
                        tab_servizi.Columns.Add("gruppo");
                        string[] arrayServizi = valore.Split(new char[] { ';' });
                        foreach (string id_servizio in arrayServizi)
                        {
                            if (!id_servizio.Equals(""))
                            {
                                DataRow riga = tab_servizi.NewRow();
                                riga["id_servizio"] = id_servizio;
                                tab_servizi.Rows.Add(riga);
                                servizi.Add(Convert.ToInt32(id_servizio));
                            }
                        }
                        this.Servizi_selezionati = tab_servizi;
                        this.IdServizi_selezionati = servizi;
                        break;
                     case "SSL":
                        List<string> servizi_string = new List<string>();
                        string[] arrayServiziString = valore.Split(new char[] { '|' });
                        foreach (string id_titolo_servizio in arrayServiziString)
                        {
                            if (!id_titolo_servizio.Equals(""))
                            {
                                servizi_string.Add(id_titolo_servizio);
                            }
                        }
                        this.Servizi_selezionati_contiene = servizi_string;
                        break;

                    case "TSL":
                        List<string> target_string = new List<string>();
                        string[] arrayTargetString = valore.Split(new char[] { '|' });
                        foreach (string id_titolo_target in arrayTargetString)
                        {
                            if (!id_titolo_target.Equals(""))
                            {
                                target_string.Add(id_titolo_target);
                            }
                        }
                        this.Target_contiene = target_string;
                        break;


                    case "I_ART":
                        DataTable insiemi_art = new DataTable();
                        insiemi_art.Columns.Add("insieme");
                        insiemi_art.Columns.Add("id_insieme");
                        string[] arrayInsArt = valore.Split(new char[] { ';' });
                        foreach (string id_insieme in arrayInsArt)
                        {
                            if (!id_insieme.Equals(""))
                            {
                                DataRow riga = insiemi_art.NewRow();
                                riga["id_insieme"] = id_insieme;
                                insiemi_art.Rows.Add(riga);
                            }
                        }
                        this.Insiemi_Art = insiemi_art;
                        break;


                    // Columns gruppo and sottogruppo are created but left empty; only the three
                    // stored ids are restored. A piece such as "5|7|X" gives id_gruppo 5,
                    // id_sottogruppo 7 and marca X.
                    case "C_ART":
                        DataTable classificazioni_art = new DataTable();
                        classificazioni_art.Columns.Add("gruppo");
                        classificazioni_art.Columns.Add("id_gruppo");
                        classificazioni_art.Columns.Add("sottogruppo");
                        classificazioni_art.Columns.Add("id_sottogruppo");
                        classificazioni_art.Columns.Add("marca");
                        string[] arrayClasArt = valore.Split(new char[] { '§' });
                        foreach (string id_classificazioni_art in arrayClasArt)
                        {
                            string[] elementi_classificazioni = id_classificazioni_art.Split(new char[] { '|' });
                            if (elementi_classificazioni.Length > 2)
                            {
                                DataRow riga = classificazioni_art.NewRow();
                                riga["id_gruppo"] = elementi_classificazioni[0] + "";
                                riga["id_sottogruppo"] = elementi_classificazioni[1] + "";
                                riga["marca"] = elementi_classificazioni[2] + "";
                                classificazioni_art.Rows.Add(riga);
                            }
                        }
                        this.Classificazioni_Art = classificazioni_art;
                        break;


                    case "ART":
                        DataTable articoli = new DataTable();
                        articoli.Columns.Add("codice");
                        articoli.Columns.Add("descrizione");
                        string[] arrayArticoli = valore.Split(new char[] { ';' });
                        foreach (string id_articolo in arrayArticoli)
                        {
                            if (!id_articolo.Equals(""))
                            {
                                DataRow riga = articoli.NewRow();
                                riga["codice"] = id_articolo;
                                articoli.Rows.Add(riga);
                            }
                        }
                        this.Articoli = articoli;
                        break;

                    // Any value other than exactly "0" or "1" leaves the flag as it was.
                    case "CA":
                        if (valore.Equals("0"))
                            this.Anagrafica = false;
                        else if (valore.Equals("1"))
                            this.Anagrafica = true;
                        break;
                    
                    case "CP":
                        if (valore.Equals("0"))
                            this.Privacy = false;
                        else if (valore.Equals("1"))
                            this.Privacy = true;
                        break;

                    case "CT":
                        if (valore.Equals("0"))
                            this.Tutti_contatti = false;
                        else if (valore.Equals("1"))
                            this.Tutti_contatti = true;
                        break;
                

                    case "CV":
                        if (valore.Equals("0"))
                            this.Contatti_veloci = false;
                        else if (valore.Equals("1"))
                            this.Contatti_veloci = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads every criterion row of a list without ordering; getLista uses it.
        /// </summary>
        private DataTable getCriteriLista(string id)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select * from " + tabella_criteri + " where id_lista='" + id + "' ";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// ritorna le liste contatto e informazioni sui i contatti
        /// </summary>
        /// <param name="visibili">se non e vuoto tiene conto se la lista deve essere visibile o meno</param>
        /// <returns></returns>
        public DataTable getListe_conInfoContatti (string visibili)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                // totale_estrazioni here is a live count grouped from liste_contatti_estrazioni,
                // with IFNULL turning lists with no rows into 0. It is not the stored header
                // column of the same name.
                sql = "select id,nome,data_ultimo_aggiornamento,contatti_importati ,IFNULL(conta,0) as "
                    +" totale_estrazioni,lista_vuota,inserimento_libero"
                    + " from liste_contatti as l1 LEFT JOIN (select id_lista,count(*) as conta from liste_contatti_estrazioni GROUP BY id_lista) as l2 on l1.id=l2.id_lista";

                // An empty visibili returns every list; any other value is compared as text with
                // visibile, so "1" returns only visible lists.
                if (!visibili.Equals(""))
                    sql += " where visibile='" + visibili + "'";

                sql += " order by nome asc;";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }


        /// <summary>
        /// Returns true when some list already has exactly this name. The comparison uses
        /// string.Equals, so it is case-sensitive and does not trim spaces.
        /// </summary>
        public bool nomeListaEsistente(string nome_lista)
        {
            bool returnValue = false;
            try
            {
                string nome_lista_da_db = "";
                // getListe(false, false, -1) applies no empty-list or visibility filter, so hidden
                // lists count as taken names too.
                DataTable lista = getListe(false, false, -1);
                if (lista.Rows.Count > 0)
                {
                    foreach (DataRow dr in lista.Rows)
                    {
                        nome_lista_da_db = dr["nome"] + "";
                        if (nome_lista_da_db.Equals(nome_lista))
                        {
                            returnValue = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns list headers with their earliest aut_valida_dal and latest aut_valida_al across
        /// all authorization rows of each list. Lists without authorization rows still appear, with
        /// null dal and al.
        /// </summary>
        public DataTable getElenco_Liste(string visibili)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = " select * from (";
                // The three flags are returned as the texts 'SI' and 'NO', so callers receive
                // strings rather than 0/1 values.
                sql += "SELECT id,nome,data_creazione,id_operatore,operatore,data_ultimo_aggiornamento,data_ultima_modifica,totale_estrazioni,contatti_importati,if(lista_vuota=0,'NO','SI') as lista_vuota,if(inserimento_libero=0,'NO','SI') as inserimento_libero,if(visibile=0,'NO','SI') as visibile,interno,id_device from liste_contatti";
                if (!visibili.Equals(""))
                    sql += " where visibile='" + visibili + "'";
                sql += ") as l LEFT JOIN ";
                sql += " (SELECT MIN(aut_valida_dal) as dal, MAX(aut_valida_al) as al, idLista FROM liste_contatti_config_pdvoperatori GROUP BY idLista) as lav ";
                sql += " on l.id=lav.idLista  order by nome asc;";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns visible lists with the live extraction count plus esito_ok, esito_ko and
        /// dalavorare. The last three start as placeholders and are filled in memory from a second
        /// query on the same connection.
        /// </summary>
        public DataTable getListe_conInfoLavorazione()
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select id,nome,data_ultimo_aggiornamento,contatti_importati ,IFNULL(conta,0) as "
                    +" totale_estrazioni,lista_vuota,inserimento_libero,IFNULL(conta,0) as "
                    + " dalavorare,0 as esito_ok,0 as esito_ko from (select * from liste_contatti where visibile=1) as l1 LEFT JOIN (select id_lista,count(*) as conta from liste_contatti_estrazioni GROUP BY id_lista) as l2 on l1.id=l2.id_lista order by nome asc;";
                

               
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();

                //riempimento campi esito_ok ed esito_ko
                if(filtrata.Rows.Count>0)
                {
                    // The second query keeps only the latest work record of each contact (the
                    // highest id per idcentro_contatto and id_contatto, across all lists), joins
                    // it to its state and counts by list and lavorato. The if() puts each count in
                    // esito_ok for lavorato 1 or esito_ko for lavorato 2, so every row has at most
                    // one non-zero column.
                    string sql1 = "select c.id_lista,c.lista,if (lavorato = 1,conta,0) as esito_ok,if (lavorato = 2,conta,0) as esito_ko  from(";
                    sql1 += " SELECT a.id_lista,a.lista,b.lavorato, COUNT(lavorato) as conta from ";
                    sql1 +=" (SELECT * from crm_contatti_lavorazione as cl1 join (SELECT MAX(ID) as id_lav FROM crm_contatti_lavorazione GROUP BY idcentro_contatto, id_contatto) as cl2 on cl1.id = cl2.id_lav) as a";
                    sql1 += " join crm_stati_lavorazione as b on a.id_stato = b.id GROUP BY id_lista,lavorato) as c";
                    MySqlDataAdapter com = new MySqlDataAdapter(sql1, connection);
                    DataTable lavorati = new DataTable();
                    com.Fill(lavorati);

                    foreach(DataRow dr in filtrata.Rows)
                    {
                        string idlista = dr["id"] + "";
                        int totaleEstrazioni = Convert.ToInt32(dr["totale_estrazioni"] + "");

                        // Filtering on esito_ok>0 picks the lavorato=1 row of this list. The ko
                        // lookup below uses esito_ko>0 the same way.
                        DataRow[] righeDati = lavorati.Select("id_lista='" + idlista.Trim() + "' and esito_ok>0");

                        int lavorato_ok = 0;
                        if (righeDati.Length > 0)
                        {
                            lavorato_ok = Convert.ToInt32(righeDati[0]["esito_ok"] + "");
                            dr["esito_ok"] = righeDati[0]["esito_ok"];
                        }

                        DataRow[] righeDati1 = lavorati.Select("id_lista='" + idlista.Trim() + "' and esito_ko>0");

                        int lavorato_ko = 0;
                        if (righeDati1.Length > 0)
                        {
                            lavorato_ko = Convert.ToInt32(righeDati1[0]["esito_ko"] + "");
                            dr["esito_ko"] = righeDati1[0]["esito_ko"];
                        }
                        // Example: 100 extracted, 30 ok and 10 ko gives dalavorare = 100 - (10 +
                        // 30) = 60. Contacts whose latest state has another lavorato value still
                        // count as to be worked.
                        dr["dalavorare"] = totaleEstrazioni - (lavorato_ko + lavorato_ok);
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
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Deletes a list: first its extraction rows through elimina_estrazioni_lista, then the
        /// header, then its promo links. It returns true when the header delete removed a row.
        /// Criteria, configurations and work records of the list are not touched here.
        /// </summary>
        public bool eliminaLista(string id_lista)
        {
            bool returnValue = false;
            MySqlConnection connection = null;
            string sql = "";
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                //eliminazione vecchie estrazioni
                elimina_estrazioni_lista(id_lista,false);
                sql = "delete from " + tabella_testata + " where id='" + id_lista + "'";
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                // The header delete goes to scriviSqlInLocale before it runs on master; the
                // extraction delete above is not passed on at all.
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);

                righe_mod = cmd.ExecuteNonQuery();
                if (righe_mod > 0)
                {
                    returnValue = true;
                }
                //eliminazione vecchi collegamenti con promo
                sql = "delete from " + tabella_liste_promozioni + " where id_lista='" + id_lista + "'";
                // Promo links are removed even when no header row was found, and this count does
                // not affect the return value.
                cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the list's name, or an empty string when the id does not exist or the name is
        /// null.
        /// </summary>
        public string getNomeLista(Int64 id)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            string nomelista = "";
            MySqlDataReader dr = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select nome from " + tabella_testata + " where id='" + id.ToString() + "';";
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                dr = cmd.ExecuteReader();
                if(dr.HasRows)
                {
                    dr.Read();
                    nomelista = Convert.IsDBNull(dr["nome"]) ? "" : Convert.ToString(dr["nome"] + "");
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                dr.Close();
                connection.Close();
            }

            return nomelista;
        }

        /// <summary>
        /// Builds and runs the extraction query from the current properties and returns
        /// id_contatto, idcentro_contatto and num_tel rows. elaborazione_lista copies these column
        /// names directly into the extraction table. Daticentri_selezionati must be set on every
        /// path.
        /// </summary>
        public DataTable elaborazione_lista_contatti()
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "select idcontatto as id_contatto,idcentro_contatto,numtel as num_tel from ";
                string sql_travendite = "";

                // Quick contacts bypass the sales data completely, so no article, set or target
                // filter is applied on this path.
                if (Contatti_veloci == true)
                {
                    sql_travendite = crea_query_contatti_veloci();
                    sql += " ( " + sql_travendite + " ) as principale ";
                    
                }
                else
                {
                    sql_travendite = crea_query_principale();
                    sql += " ( " + sql_travendite + " ) as principale ";

                    string sql_insiemi_art = "";
                    string sql_art = "";
                    // Article sets take precedence: when Insiemi_Art is non-null,
                    // Classificazioni_Art and Articoli are ignored even if set. The inner join
                    // keeps only sales rows whose codice is in the set.
                    if (Insiemi_Art != null)
                    {
                        sql_insiemi_art = crea_query_insiemi_articoli();
                        if (!sql_insiemi_art.Equals(""))
                        {
                            sql += " join ( " + sql_insiemi_art + " ) as insieme on principale.codice=insieme.codart ";
                        }
                    }
                    else if (Classificazioni_Art != null || Articoli != null)
                    {
                        sql_art = crea_query_articoli();
                        if (!sql_art.Equals(""))
                        {
                            sql += " join ( " + sql_art + " ) as articolo on principale.codice=articolo.codice ";
                        }
                    }


                }


                // With Privacy or Anagrafica true and Tutti_contatti not true, the result is one
                // row per contact. With Tutti_contatti, it is one row per phone number. Otherwise
                // every matching sales row yields a row, so a contact with three sales appears
                // three times.
                if ((Privacy == true || Anagrafica==true) && Tutti_contatti != true)
                {
                    sql += " group by id_contatto,idcentro_contatto";
                }

                else if (Tutti_contatti == true)
                {
                    sql += " group by numtel";
                }

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Builds the sales-based subquery used by elaborazione_lista_contatti, as a chain of
        /// conditions on the sales detail table each followed by " and ". Without Tutti_contatti,
        /// it wraps that chain and joins it to contatti so recontact and privacy filters can apply.
        /// Example shape: select * from ( select … where documento = 'CO' and … ( idcentro='101' )
        /// ) as vendite join (select id from contatti …) as contatti on
        /// vendite.idcontatto=contatti.id.
        /// </summary>
        private string crea_query_principale()
        {
            string sql="";

            if (Tutti_contatti != true) // se Tutti_contatti=true non faccio il join col dettaglio perchè non c'è nessun criterio di ricerca
            {
                // The parenthesis opened here is closed by ") as vendite" in the else branch near
                // the end; the two must stay paired.
                sql += " select * from ( ";
            }

            sql += " select id_premio,id_sotto_premio,id_sottopromozione,codice,idcontatto, ";
            sql += " idcentro_contatto,numtel from " + tabella_dati_vendite;
            // Each condition below ends in " and ", and the store group appended last closes the
            // chain, so the store group must remain the final condition.
            sql += " where documento = 'CO' and ";


            if (Vendita_dal != null)
            {
                // datadoc is compared as an unquoted number in yyyyMMdd form, so the time part of
                // Vendita_dal is dropped and the whole day is included.
                sql += " datadoc>=" + Vendita_dal.Value.ToString("yyyyMMdd") + " and ";
            }
            if (Vendita_al != null)
            {
                sql += " datadoc<=" + Vendita_al.Value.ToString("yyyyMMdd") + " and ";
            }
            if (Periodo_vendita_dal != null)
            {
                DateTime data_da_sottrarre = DateTime.Now;
                // Example: with Periodo_vendita_dal 30, the lower bound is today minus 30 days in
                // yyyyMMdd form. If Vendita_dal is also set, both bounds apply and the later one
                // is the effective one.
                sql += " datadoc>=" + data_da_sottrarre.AddDays(Periodo_vendita_dal.Value * -1).ToString("yyyyMMdd") + " and ";
            }

            // target=1 is added once whenever any target, track or service filter is non-null,
            // even if its list is empty.
            if ((IdTarget_selezionati != null || IdPiste_selezionate != null || IdServizi_selezionati != null || Target_contiene != null || Piste_selezionate_contiene != null || Servizi_selezionati_contiene!=null))
                sql += " target=1 and ";

            if (IdTarget_selezionati != null)
            {
                if (IdTarget_selezionati.Count > 0)
                {
                    // The ids become one OR group, so 3 and 8 give "(id_premio='3' or
                    // id_premio='8') and ". An empty list adds nothing, so it places no
                    // restriction.
                    sql += "(";
                    for (int idx = 0; idx < IdTarget_selezionati.Count; idx++)
                    {
                        sql += "id_premio='" + IdTarget_selezionati[idx].ToString() + "'";
                        if (idx + 1 < IdTarget_selezionati.Count)
                            sql += " or ";
                    }
                    sql += ") and ";
                }
            }

            if (IdPiste_selezionate != null)
            {
                if (IdPiste_selezionate.Count > 0)
                {
                    sql += "(";
                    for (int idx = 0; idx < IdPiste_selezionate.Count; idx++)
                    {
                        sql += "id_gruppotarget='" + IdPiste_selezionate[idx].ToString() + "'";
                        if (idx + 1 < IdPiste_selezionate.Count)
                            sql += " or ";
                    }
                    sql += ") and ";
                }
            }
            if (IdServizi_selezionati != null)
            {
                // A non-null service list always requires a non-empty id_sotto_premio, even when
                // no specific service id follows.
                sql += " id_sotto_premio<>'' and ";
                if (IdServizi_selezionati.Count > 0)
                {
                    sql += "(";
                    for (int idx = 0; idx < IdServizi_selezionati.Count; idx++)
                    {
                        sql += "id_sotto_premio='" + IdServizi_selezionati[idx].ToString() + "'";
                        if (idx + 1 < IdServizi_selezionati.Count)
                            sql += " or ";
                    }
                    sql += ") and ";
                }
            }

            if (Target_contiene != null)
            {
                if (Target_contiene.Count > 0)
                {
                    sql += "(";
                    for (int idx = 0; idx < Target_contiene.Count; idx++)
                    {
                        // Fragments have their quotes doubled and are wrapped in %, so "abc"
                        // matches any descrizione containing abc. % or _ typed by the user keep
                        // their like meaning.
                        sql += "descrizione like '%" + Target_contiene[idx].Replace("'","''") + "%'";
                        if (idx + 1 < Target_contiene.Count)
                            sql += " or ";
                    }
                    sql += ") and ";
                }
            }
            
            if (Piste_selezionate_contiene != null)
            {
                if (Piste_selezionate_contiene.Count > 0)
                {
                    sql += "(";
                    for (int idx = 0; idx < Piste_selezionate_contiene.Count; idx++)
                    {
                        sql += "gruppo_target like '%" + Piste_selezionate_contiene[idx].Replace("'", "''") + "%'";
                        if (idx + 1 < Piste_selezionate_contiene.Count)
                            sql += " or ";
                    }
                    sql += ") and ";
                }
            }

            if (Servizi_selezionati_contiene != null)
            {
                if (Servizi_selezionati_contiene.Count > 0)
                {
                    sql += "(";
                    for (int idx = 0; idx < Servizi_selezionati_contiene.Count; idx++)
                    {
                        sql += "servizio_target like '%" + Servizi_selezionati_contiene[idx].Replace("'", "''") + "%'";
                        if (idx + 1 < Servizi_selezionati_contiene.Count)
                            sql += " or ";
                    }
                    sql += ") and ";
                }
            }



            // This reads every row of Daticentri_selezionati, so it must not be null; with rows
            // 101 and 205 it adds "( idcentro='101' or idcentro='205' )".
            sql+=" ( ";
            for(int i=0; i<Daticentri_selezionati.Rows.Count; i++)
            {
                sql += " idcentro='" + Daticentri_selezionati.Rows[i]["numcodice"] + "' ";
                if (i < Daticentri_selezionati.Rows.Count-1)
                {
                    sql += " or ";
                }
            }
            sql+= " ) ";

            if (Tutti_contatti == true)
            {
                // With Tutti_contatti, no contatti join follows, so only sales rows with a phone
                // number are kept, and grouping later is by that number.
                sql += " and (numtel!='') ";
            }
                else
            {
                    // The join to contatti keeps only sales whose idcontatto matches an existing
                    // contact id. The recontact and privacy conditions are placed inside this
                    // contatti subquery.
                    sql += " ) as vendite join (select id from " + tabella_contatti + " ";

                    if (Ricontatto_dal != null || Ricontatto_al != null || Periodo_ricontatto_dal != null || Periodo_ricontatto_al != null)
                    {
                        sql += " where ";

                        // Fixed dates win: the rolling periods are used only when both
                        // Ricontatto_dal and Ricontatto_al are null.
                        if (Ricontatto_dal != null || Ricontatto_al != null)
                        {
                            if (Ricontatto_dal != null)
                                sql += " data_ricontatto>=" + Ricontatto_dal.Value.ToString("yyyyMMdd");
                            if (Ricontatto_al != null)
                            {
                                if (Ricontatto_dal != null)
                                {
                                    sql += " and ";
                                }
                                sql += " data_ricontatto<=" + Ricontatto_al.Value.ToString("yyyyMMdd");
                            }

                        }
                        else if (Periodo_ricontatto_dal != null || Periodo_ricontatto_al != null)

                        {
                            if (Periodo_ricontatto_dal != null)
                            {
                                DateTime data_da_sottrarre = DateTime.Now;
                                // Example: Periodo_ricontatto_dal 30 gives data_ricontatto >= (now
                                // minus 30 days) as a 14-digit number including the current time.
                                sql += " data_ricontatto>=" + data_da_sottrarre.AddDays((Convert.ToInt32(Periodo_ricontatto_dal)) * -1).ToString("yyyyMMddHHmmss");
                            }
                            if (Periodo_ricontatto_al != null)
                            {
                                if (Periodo_ricontatto_dal != null)
                                {
                                    sql += " and ";
                                }
                                DateTime data_da_sottrarre = DateTime.Now;
                                sql += " data_ricontatto<=" + data_da_sottrarre.AddDays(Convert.ToInt32(Periodo_ricontatto_al)).ToString("yyyyMMddHHmmss");
                            }
                        }
                    }

                    // Privacy opens the WHERE itself when no recontact condition was written,
                    // otherwise it extends it with " and ". Both values 1 and 2 of stato_privacy
                    // pass.
                    if (Privacy == true)
                    {
                        if (Ricontatto_dal != null || Ricontatto_al != null || Periodo_ricontatto_dal != null || Periodo_ricontatto_al != null)
                        {
                            sql += " and ";
                        }
                        else
                        {
                            sql += " where ";
                        }
                        sql += "(stato_privacy=1 or stato_privacy=2)";
                    }

                    sql += ") as contatti on vendite.idcontatto=contatti.id ";

                }
            

            return sql;
        }

        /// <summary>
        /// Builds the quick-contacts query straight on contatti, aliasing id, idcentro and
        /// cellulare to idcontatto, idcentro_contatto and numtel so the outer select reads the same
        /// names as on the sales path. Recontact and privacy conditions mirror
        /// crea_query_principale.
        /// </summary>
        private string crea_query_contatti_veloci()
        {
            string sql = "select id as idcontatto,idcentro as idcentro_contatto,cellulare as numtel from contatti ";

                    if (Ricontatto_dal != null || Ricontatto_al != null || Periodo_ricontatto_dal != null || Periodo_ricontatto_al != null)
                    {
                        sql += " where ";

                        if (Ricontatto_dal != null || Ricontatto_al != null)
                        {
                            if (Ricontatto_dal != null)
                                sql += " data_ricontatto>=" + Ricontatto_dal.Value.ToString("yyyyMMdd");
                            if (Ricontatto_al != null)
                            {
                                if (Ricontatto_dal != null)
                                {
                                    sql += " and ";
                                }
                                sql += " data_ricontatto<=" + Ricontatto_al.Value.ToString("yyyyMMdd");
                            }

                        }
                        else if (Periodo_ricontatto_dal != null || Periodo_ricontatto_al != null)
                        {
                            if (Periodo_ricontatto_dal != null)
                            {
                                DateTime data_da_sottrarre = DateTime.Now;
                                sql += " data_ricontatto>=" + data_da_sottrarre.AddDays((Convert.ToInt32(Periodo_ricontatto_dal)) * -1).ToString("yyyyMMddHHmmss");
                            }
                            if (Periodo_ricontatto_al != null)
                            {
                                if (Periodo_ricontatto_dal != null)
                                {
                                    sql += " and ";
                                }
                                DateTime data_da_sottrarre = DateTime.Now;
                                sql += " data_ricontatto<=" + data_da_sottrarre.AddDays(Convert.ToInt32(Periodo_ricontatto_al)).ToString("yyyyMMddHHmmss");
                            }
                        }
                    }

                    if (Privacy == true)
                    {
                        if (Ricontatto_dal != null || Ricontatto_al != null || Periodo_ricontatto_dal != null || Periodo_ricontatto_al != null)
                        {
                            sql += " and ";
                        }
                        else
                        {
                            sql += " where ";
                        }
                        sql += "(stato_privacy=1 or stato_privacy=2)";
                    }

                    // elaborazione_lista_contatti calls this method only when Contatti_veloci is
                    // true, so this clause always runs and always opens or extends a WHERE.
                    if(Contatti_veloci != null)
                    {
                        if (Contatti_veloci == true)
                        {
                            if (Ricontatto_dal != null || Ricontatto_al != null || Periodo_ricontatto_dal != null || Periodo_ricontatto_al != null || Privacy == true)
                            {
                                sql += " and ";
                            }
                            else
                            {
                                sql += " where ";
                            }
                            sql += " contatto_rapido=1 ";
                        }

                    }


                    // Because the contatto_rapido clause above has already opened the WHERE, the
                    // store group can start with " and (". With zero store rows the store filter
                    // is skipped and every store's quick contacts are returned.
                    if (Daticentri_selezionati.Rows.Count > 0)
                    {
                        sql += " and (";
                        for (int i = 0; i < Daticentri_selezionati.Rows.Count; i++)
                        {
                            sql += " idcentro='" + Daticentri_selezionati.Rows[i]["numcodice"] + "' ";
                            if (i < Daticentri_selezionati.Rows.Count-1)
                            {
                                sql += " or ";
                            }
                        }
                        sql += " ) ";
                    }
            return sql;
        }

        /// <summary>
        /// Combines classification and article filters into one select of article codes. The
        /// classification part is a full "select codice from articolo where …". The article part is
        /// a bare condition that is either appended to it with " and " or given its own select
        /// prefix. An empty result means no article join is added.
        /// </summary>
        private string crea_query_articoli()
        {
            string sql = "";
            
            string sql_class_art = crea_query_class_art();
            string sql_art = crea_query_art();
            if (!sql_class_art.Equals(""))
            {
                sql += sql_class_art;
            }
            if (!sql_art.Equals(""))
            {
                if (!sql_class_art.Equals(""))
                {
                    sql += " and ";
                }
                else
                {
                    sql += " select codice from articolo where ";
                }

                sql += sql_art;
            }

            return sql;
        }

        /// <summary>
        /// Builds a union of g.id values from free-text target, track and service fragments, with
        /// the like conditions produced by the helpers below. The string assumes Target_contiene is
        /// set, because the first select already ends in "and ".
        /// </summary>
        private string crea_query_target_contiene()
        {
            string sql = "";
            string sql_target = "";
            sql += " select g.id from premi as p join gruppi_target as g on p.id = g.id_target where target=1 and ";
            if (Target_contiene != null)
            {
                sql_target = crea_query_premi_contiene();
            }
            if (!sql_target.Equals(""))
            {
                sql += sql_target;
            }

            if (Piste_selezionate_contiene != null)
            {
                sql += " union ";
                sql += " select g.id from contributo_premio as g join premi as p on g.id_premio=p.id where target=1 and ";
                string sql1 = crea_query_sotto_premi_contiene();
                sql += sql1;
                
            }

            if (Servizi_selezionati_contiene != null)
            {
                sql += " union ";
                sql += " select c.id from contributo_premio as c join gruppi_target as g on c.idgruppo=g.id where ";
                string sql2 = crea_query_servizi_contiene();
                sql += sql2;
            }

                return sql;
        }

        /// <summary>
        /// Builds a select of g.id values for the selected groups of the selected operator, ORed
        /// with the selected tracks matched on g.id. crea_query_premi contributes the group part
        /// only when both Id_operatore_selezionato and Gruppi_selezionati are set.
        /// </summary>
        private string crea_query_target()
        {
            string sql = "";
            string sql_target = "";
            sql += " select g.id from premi as p join gruppi_target as g on p.id = g.id_target where ";
            if (Gruppi_selezionati != null)
            {
                sql_target = crea_query_premi();
            }
            if (!sql_target.Equals(""))
            {
                sql += sql_target;
            }
            
            if (Piste_selezionate != null)
            {
                if (!sql_target.Equals(""))
                {
                    sql += " or ";
                }
                string sql1 = crea_query_sotto_premi(true);
                sql += sql1;
            }
            return sql;
        }

        /// <summary>
        /// Joins the target fragments into one OR group. idx &lt; Count always holds inside the
        /// loop, so " or " goes before every item except the first: "a" and "b" give "(  g.gruppo
        /// like '%a%'  or  g.gruppo like '%b%'  )". Values are inserted as given, without doubling
        /// quotes.
        /// </summary>
        private string crea_query_premi_contiene()
        {
            string sql = "";
            string sql_premi = "";
            if (Target_contiene != null)
            {
                sql_premi += " ( ";
                for (int idx = 0; idx < Target_contiene.Count; idx++)
                {
                    string valore = Target_contiene[idx] + "";
                    if(idx>0 && idx < Target_contiene.Count)
                    {
                        sql_premi += " or ";
                    }
                    sql_premi+=" g.gruppo like '%" + valore + "%' ";
                }
                sql_premi += " ) ";
                    }
            if (!sql_premi.Equals(""))
                    {
                sql = sql_premi;
                        }
            return sql;
                    }

        /// <summary>
        /// Restricts to one operator and ORs the group names: operator 7 with groups A and B gives
        /// " p.id_operatore='7' and (  g.gruppo='A'  or  g.gruppo='B'  ) ". Without both inputs it
        /// returns an empty string.
        /// </summary>
        private string crea_query_premi()
        {
            string sql = "";
            string sql_premi = "";
            if (Id_operatore_selezionato != null && Gruppi_selezionati != null)
            {
                sql_premi += " p.id_operatore='" + Id_operatore_selezionato + "' and ( ";
                for (int idx = 0; idx < Gruppi_selezionati.Rows.Count; idx++)
                {
                    string valore = Gruppi_selezionati.Rows[idx]["gruppo"] + "";
                    if(idx>0 && idx < Gruppi_selezionati.Rows.Count)
                    {
                        sql_premi += " or ";
                    }
                    sql_premi+=" g.gruppo='" + valore + "' ";
                }
                sql_premi += " ) ";
            }
            if (!sql_premi.Equals(""))
            {
                sql = sql_premi;
            }
            return sql;
        }

        /// <summary>
        /// ORs like conditions on g.titolo for each track fragment. It reads
        /// Piste_selezionate_contiene directly, so that list must be non-null.
        /// </summary>
        private string crea_query_sotto_premi_contiene()
        {
            string sql = " ( ";
                for (int idx = 0; idx < Piste_selezionate_contiene.Count; idx++)
                {
                    string sotto_premio = Piste_selezionate_contiene[idx] + "";
                    if(idx>0 && idx< Piste_selezionate_contiene.Count)
                    {
                        sql += " or ";
                    }
                    sql += " g.titolo like '%" + sotto_premio + "%'";
                    
                }
            sql += " ) ";

            return sql;
        }

        /// <summary>
        /// Same pattern as the track version but on c.titolo for service fragments, and it requires
        /// Servizi_selezionati_contiene to be non-null.
        /// </summary>
        private string crea_query_servizi_contiene()
        {
            string sql = " ( ";
            for (int idx = 0; idx < Servizi_selezionati_contiene.Count; idx++)
            {
                string sotto_premio = Servizi_selezionati_contiene[idx] + "";
                if (idx > 0 && idx < Servizi_selezionati_contiene.Count)
                {
                    sql += " or ";
                }
                sql += " c.titolo like '%" + sotto_premio + "%'";

            }
            sql += " ) ";

            return sql;
        }

        /// <summary>
        /// ORs one equality per selected track. dinamico true compares g.id, used by
        /// crea_query_target; false compares id_sotto_premio. Tracks 4 and 9 with dinamico give "(
        /// ( g.id  = '4')  or  ( g.id  = '9')  ) ".
        /// </summary>
        private string crea_query_sotto_premi(bool dinamico)
        {
            string sql = " ( ";
            for (int idx = 0; idx < Piste_selezionate.Rows.Count; idx++)
            {
                string sotto_premio = Piste_selezionate.Rows[idx]["id_gruppo"] + "";
                if (idx > 0 && idx < Piste_selezionate.Rows.Count)
                {
                    sql += " or ";
                }
                sql += " ( ";
                if (dinamico)
                {
                    sql += " g.id ";
                }
                else
                {
                    sql += " id_sotto_premio ";
                }
                sql += " = '" + sotto_premio + "') ";
            }
            sql += " ) ";

            return sql;
        }

        /// <summary>
        /// ORs id_sottopromozione equalities for each row of Servizi_selezionati, which must be
        /// non-null.
        /// </summary>
        private string crea_query_servizi()
        {
            string sql = " ( ";
            for (int idx = 0; idx < Servizi_selezionati.Rows.Count; idx++)
            {
                string id_servizio = Servizi_selezionati.Rows[idx]["id_servizio"] + "";
                if (idx>0 && idx<Servizi_selezionati.Rows.Count)
                {
                    sql += " or ";
                }
                sql += " id_sottopromozione = '" + id_servizio + "' ";
            }
            sql += " ) ";

            return sql;
        }

        /// <summary>
        /// Builds "select codice from articolo where" with one parenthesised group per useful
        /// classification row, joined by " or ". A row is used when it has a group or subgroup, or
        /// a brand. Example: group 5, subgroup 7, empty brand gives "(  idgruppo='5'  and
        /// idsottogruppo='7'  )". Group or subgroup "0" is left out of the conditions.
        /// </summary>
        private string crea_query_class_art()
        {
            bool trovato = false;
            string sql ="";
            string sql_class_art = "select codice from articolo where ";

            if (Classificazioni_Art != null)
            {
                for (int idx = 0; idx < Classificazioni_Art.Rows.Count; idx++)
                {
                    
                    string id_gruppo = Classificazioni_Art.Rows[idx]["id_gruppo"] + "";
                    string id_sottogruppo = Classificazioni_Art.Rows[idx]["id_sottogruppo"] + "";
                    string id_marca = Classificazioni_Art.Rows[idx]["marca"] + "";
                    if (!(id_gruppo.Equals("") && id_sottogruppo.Equals("")) || !id_marca.Equals(""))
                    {
                        trovato = true;
                        // Comparing with the untouched prefix tells whether this is the first
                        // group, so " or " appears only between groups.
                        if (!sql_class_art.Equals("select codice from articolo where "))
                        {
                            sql_class_art += " or ";
                        } 
                        sql_class_art += " ( ";
                        if (!id_gruppo.Equals("") && !id_gruppo.Equals("0"))
                        {
                            sql_class_art += " idgruppo='" + id_gruppo + "' ";
                        }
                        if (!id_sottogruppo.Equals("") && !id_sottogruppo.Equals("0"))
                        {
                            if (!id_gruppo.Equals(""))
                            {
                                sql_class_art += " and ";
                            }
                            sql_class_art += " idsottogruppo='" + id_sottogruppo + "' ";
                        }
                        if (!id_marca.Equals(""))
                        {
                                if( !id_gruppo.Equals("") || !id_sottogruppo.Equals(""))
                            {
                                sql_class_art += " and ";
                            }
                            sql_class_art += " marca='" + id_marca + "' ";
                        }
                        sql_class_art += " ) ";
                    }

                }

            }
            // When no row was usable, an empty string is returned and crea_query_articoli treats
            // the classification part as absent.
            if(trovato)
            {
                sql = sql_class_art;
            }
            return sql;
        }

        /// <summary>
        /// Builds "select codart from insiemi_articoli where ( … )" with one id_insieme equality
        /// per non-empty row, ORed together. It returns an empty string when no row had an id, so
        /// no set join is added.
        /// </summary>
        private string crea_query_insiemi_articoli()
        {
            bool trovato = false;
            string sql="";
            string sql_insiemi_art = "select codart from insiemi_articoli where ( ";

            if (Insiemi_Art != null)
            {

                for (int idx = 0; idx < Insiemi_Art.Rows.Count; idx++)
                {
                    string id_insiemi = Insiemi_Art.Rows[idx]["id_insieme"] + "";
                    if (!id_insiemi.Equals(""))
                    {
                        trovato = true;
                        if (idx > 0 && idx < Insiemi_Art.Rows.Count)
                        {
                            sql_insiemi_art += " or ";
                        } 
                        sql_insiemi_art += " id_insieme='" + id_insiemi + "' ";
                    }
                }

            }
            sql_insiemi_art += " ) ";
            if (trovato)
            {
                sql = sql_insiemi_art;
            }
            return sql;
        }

        /// <summary>
        /// Builds a bare "( codice='A'  or  codice='B' )" condition from the article rows, doubling
        /// quotes in each code. It returns an empty string when no code was found.
        /// </summary>
        private string crea_query_art()
        {
            bool trovato = false;
            string sql = "";
            string sql_art = " ( ";

            if (Articoli != null)
            {
                
                for (int idx = 0; idx < Articoli.Rows.Count; idx++)
                {
                    string codice_art = Articoli.Rows[idx]["codice"] + "";
                    if (!codice_art.Equals(""))
                    {
                        if (idx > 0 && idx < Articoli.Rows.Count)
                        {
                            sql_art += " or ";
                        }
                        trovato = true;
                        sql_art += " codice='" + codice_art.Replace("'","''") + "' ";
                    }
                }
            }
            sql_art += " ) ";
            if (trovato)
            {
                sql = sql_art;
            }
            return sql;
        }

        /// <summary>
        /// Returns the services whose group name is in Gruppi_selezionati or whose group id is in
        /// IdTarget_selezionati. Both properties are read unconditionally, so both must be
        /// non-null; an empty one just adds no condition.
        /// </summary>
        public DataTable getServizi_daGruppi()
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = " select gruppi.id as id_gruppo, gruppi.gruppo as gruppo,servizi.id as id_servizio,servizi.titolo as servizio ";
                sql += " from contributo_premio as servizi join gruppi_target as gruppi on servizi.idgruppo = gruppi.id where ( ";
                

                for (int idx = 0; idx < Gruppi_selezionati.Rows.Count; idx++)
                {
                    string id_gruppo = Gruppi_selezionati.Rows[idx]["gruppo"] + "";
                    if (idx > 0 && idx < Gruppi_selezionati.Rows.Count)
                    {
                        sql += " or ";
                    }
                    sql += " gruppi.gruppo='" + id_gruppo + "' ";
                }
                for (int idx = 0; idx < IdTarget_selezionati.Count; idx++)
                {
                    string id_gruppo = IdTarget_selezionati[idx].ToString() + "";
                    if (idx > 0 && idx < IdTarget_selezionati.Count)
                    {
                        sql += " or ";
                    }
                    sql += " gruppi.id='" + id_gruppo + "' ";
                }
                sql += " ); ";

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns contacts for a list, or every contact when id_lista is empty or "-1", with a
        /// blacklist marker. For a real list, each row also carries the state of its latest work
        /// record in that list. With aggiungi_verificaoperatore, the rows are also enriched in
        /// memory with phone-operator checks and the store name.
        /// </summary>
        public DataTable getContatti(string id_lista, bool aggiungi_verificaoperatore)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                if (id_lista.Equals("") || id_lista.Equals("-1"))
                {
                    // For all contacts, the association and work columns are returned as empty
                    // strings, so callers see the same column set as in the list branch.
                    // contatto_blacklist holds the number itself when it is blacklisted and ''
                    // otherwise.
                    sql = "select contatti.*,ifnull(blacklist.contatto_blacklist,'') as contatto_blacklist,id as id_contatto,idcentro as idcentro_contatto,";
                    sql+="'' as idcentro_associazione,'' as  centro_associazione,'' as  id_operatore_associazione,'' as  operatore_associazione,'' as idlavor,'' as stato_lavor,'' as completo";
                    sql += " from (select *,cellulare as telefono_corretto from contatti) as contatti";
                    sql += " left join (select ntelefono as contatto_blacklist from contatti_blacklist) as blacklist";
                    sql += " on  contatti.telefono_corretto = blacklist.contatto_blacklist GROUP BY id_contatto,idcentro_contatto; ";
                }
                else
                {
                    sql = "select c.*,b.idlavor,b.stato_lavor,b.completo from";
                    sql += " (select contatti_lista.*,ifnull(blacklist.contatto_blacklist,'') as contatto_blacklist from (";
                    // telefono_corretto takes num_tel when id_contatto is 0, a row with no linked
                    // contact, and the contact's cellulare otherwise. The blacklist and the
                    // phone-operator lookup both use this number.
                    sql += " select *,if(id_contatto=0,num_tel,cellulare) as telefono_corretto from ";
                    sql += " (select lce.*,NomeCentro as centro_associazione from liste_contatti_estrazioni as lce left join daticentri on  lce.idcentro_associazione=daticentri.codpas where id_lista='" + id_lista + "') as contatti_lista";
                    sql += " left join contatti as contatti on contatti_lista.id_contatto=contatti.id and contatti_lista.idcentro_contatto=contatti.idcentro) as contatti_lista  ";
                    sql += " left join (select ntelefono as contatto_blacklist from contatti_blacklist) as blacklist on ";
                    // Grouping by telefono_corretto returns one row per phone number, so two list
                    // rows that share a number collapse into one.
                    sql += " telefono_corretto = blacklist.contatto_blacklist GROUP BY telefono_corretto ) as c";
                    sql += " LEFT JOIN ";
                    // lavorato 1 becomes 'COMPLETATO OK', 2 becomes 'COMPLETATO KO', and any other
                    // value 'IN LAVORAZIONE'. Contacts never worked get null in these columns
                    // through the LEFT JOIN.
                    sql += " (select lavorazioni.id as idlavor, lavorazioni.id_contatto as idc,lavorazioni.idcentro_contatto as idcc,stati.stato as stato_lavor,if(stati.lavorato=1,'COMPLETATO OK',if(stati.lavorato=2,'COMPLETATO KO','IN LAVORAZIONE')) AS completo from ";
                    // The latest work record is the highest id per contact and store, restricted
                    // to this list, so work done on the same contact in other lists is ignored.
                    sql += " (select * from (select ccl.* from crm_contatti_lavorazione as ccl join (select MAX(id) as idLastLavorazione from crm_contatti_lavorazione where id_lista='" + id_lista + "' GROUP BY id_contatto,idcentro_contatto) as last_ccl on ccl.id=last_ccl.idLastLavorazione) as crm_contatti_lavorazione where  (id_lista='" + id_lista + "')) as lavorazioni";
                    sql += " join crm_stati_lavorazione as stati on lavorazioni.id_stato=stati.id) as b";
                    sql += " on c.id_contatto = b.idc and c.idcentro_contatto = b.idcc";
                }

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();



                //alla lista contatti aggiungo le info su l'associazione operatore/contatto
                if (aggiungi_verificaoperatore)
                {
                    // The added columns are text columns filled row by row below. They stay empty
                    // where no matching check or store exists.
                    filtrata.Columns.Add("oper_tel_origine");
                    filtrata.Columns.Add("oper_tel_attuale");
                    filtrata.Columns.Add("data_verifica_oper_tel");
                    filtrata.Columns.Add("status");
                    filtrata.Columns.Add("error_code");
                    filtrata.Columns.Add("error_text");
                    filtrata.Columns.Add("da_import");
                    filtrata.Columns.Add("nomecentro");

                    string sql1 = "select * from numtel_operatori_verificati";
                    Comunicazione = new MySqlDataAdapter(sql1, connection);
                    DataTable operatori_originali = new DataTable();
                    Comunicazione.Fill(operatori_originali);


                    foreach (DataRow dr in filtrata.Rows)
                    {

                        try
                        {
                            //aggiungo alla tabella elenco contatti le info sull'eventuale numeri di telefono operatore
                            string telAttualeVerificato = dr["telefono_corretto"] + "";
                            // The phone-operator table is loaded whole and searched in memory by
                            // the trimmed number; when several rows match, only the first is used.
                            DataRow[] righeDati = operatori_originali.Select("ntelefono='" + telAttualeVerificato.Trim() + "'");

                            if (righeDati.Length > 0)
                            {
                                dr["oper_tel_origine"] = righeDati[0]["oper_tel_origine"];
                                dr["oper_tel_attuale"] = righeDati[0]["oper_tel_attuale"];
                                dr["data_verifica_oper_tel"] = righeDati[0]["data_verifica_oper_tel"];
                                dr["status"] = righeDati[0]["status"];
                                dr["error_code"] = righeDati[0]["error_code"];
                                dr["error_text"] = righeDati[0]["error_text"];
                                dr["da_import"] = righeDati[0]["da_import"];
                            }
                            //aggiungo alla tabella elenco contatti le info sul negozie del contratto
                            string id_centr_cont = dr["idcentro_contatto"] + "";
                            // nomecentro comes from the all-stores table passed to the
                            // constructor, which must have numcodice and nomecentro columns. The
                            // empty catch means one bad row leaves its extra columns blank and the
                            // loop continues.
                            DataRow[] righeDati1 = elenco_negozi_tutti.Select("numcodice='" + id_centr_cont + "'");
                            if (righeDati1.Length > 0)
                            {
                                dr["nomecentro"] = righeDati1[0]["nomecentro"];
                            }


                        }
                        catch (Exception)
                        {
                            
                        }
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
                connection.Close();
            }

            return filtrata;
        }


        /// <summary>
        /// Returns one row per operator and working period with the number of contacts assigned,
        /// counting rows of contatti_assegnati_operatore.
        /// </summary>
        public DataTable getInfo_AssegnazioneContattoOperatori()
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {

                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select idoperatore, operatore, lavorazione_dal ,lavorazione_al ,COUNT(id) as contattiAssegnati from contatti_assegnati_operatore GROUP BY operatore,lavorazione_dal,lavorazione_al ";

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns the lists an operator can work, or every operator's when idoperatore is empty:
        /// directly assigned contacts in their current period (attiva 1), assignments whose period
        /// has not started yet (attiva 0), and free-insert lists with no extraction rows and a
        /// current authorization of the given type. Errors are swallowed and an empty or partial
        /// table is returned.
        /// </summary>
        public DataTable dammi_liste_operatore(string idoperatore, string tipo_autorizzazione)
        {
            DataTable tbReturn = new DataTable();
            MySqlConnection CNSDB = new VodaPcConnection.Connessione().connect_master(ip_server);
            
            try
            {
                String sql = "";
                // With an empty id, all three parts also return idoperatore and operatore so rows
                // of different operators can be told apart.
                if (idoperatore.Equals(""))
                {
                    //estrazione contatti già assegnati ad operatori e con autorizzazione diretta...
                    sql = "SELECT count(*) as conta,idoperatore,operatore,id_lista,lista,lavorazione_dal,lavorazione_al,cast(DATE_FORMAT(lavorazione_dal, \"%Y%m%d\") as char) as dal_formattato,cast(DATE_FORMAT(lavorazione_al, \"%Y%m%d\") as char) as al_formattato,1 as attiva from contatti_assegnati_operatore where (idoperatore<>'' and not ISNULL(idoperatore)) and cast(IFNULL(lavorazione_dal,20000101) as date)<=cast(now() as date) and cast(IFNULL(lavorazione_al,20990101) as date)>=cast(now() as date) group by idoperatore,id_lista,lavorazione_dal,lavorazione_al ";
                    
                    //estrazione contatti già assegnati ad operatori e con autorizzazione attesa e periodo non ancora iniziato...
                    sql += " UNION ALL ";
                    sql += "SELECT count(*) as conta,idoperatore,operatore,id_lista,lista,lavorazione_dal,lavorazione_al,cast(DATE_FORMAT(lavorazione_dal,\"%Y%m%d\") as char) as dal_formattato,cast(DATE_FORMAT(lavorazione_al,\"%Y%m%d\") as char) as al_formattato,0 as attiva from contatti_assegnati_operatore where (idoperatore<>'' and not ISNULL(idoperatore)) and cast(IFNULL(lavorazione_dal,20990101) as date)> cast(now() as date) group by idoperatore,id_lista,lavorazione_dal,lavorazione_al";
                    
                    //estrazione liste d'autorizzazione con inserimento di contatti liberi...
                    sql += " UNION ALL ";
                    // A list qualifies for free insertion only when inserimento_libero = 1 and the
                    // LEFT JOIN finds no extraction rows for it. Missing validity bounds are
                    // replaced with far-past and far-future constants, so an open-ended
                    // authorization counts as current.
                    sql += "SELECT 0 as conta, idoperatori_abilitati as idoperatore, operatori_abilitati as operatore,lc.id as id_lista,nome,aut_valida_dal as lavorazione_dal,aut_valida_al as lavorazione_al,cast(DATE_FORMAT(aut_valida_dal,\"%Y%m%d\") as char) as dal_formattato,cast(DATE_FORMAT(aut_valida_al,\"%Y%m%d\") as char) as al_formattato,1 as attiva from (select * from liste_contatti left join liste_contatti_estrazioni on liste_contatti.id = liste_contatti_estrazioni.id_lista where inserimento_libero = 1 and ISNULL(liste_contatti_estrazioni.id_lista)) as lc join (select * from liste_contatti_config_pdvoperatori where tipo_autorizzazione='" + tipo_autorizzazione + "' and  cast(IFNULL(aut_valida_dal,20000101) as date)<=cast(now() as date) and cast(IFNULL(aut_valida_al,20990101) as date)>=cast(now() as date) and (idoperatori_abilitati<>'' and not ISNULL(idoperatori_abilitati))) as lo on lc.id=lo.idLista group by idoperatore,id_lista";
                }
                else
                {
                    //estrazione contatti già assegnati ad operatori e con autorizzazione diretta...
                    sql = "SELECT count(*) as conta,id_lista,lista,lavorazione_dal,lavorazione_al,cast(DATE_FORMAT(lavorazione_dal, \"%Y%m%d\") as char) as dal_formattato,cast(DATE_FORMAT(lavorazione_al, \"%Y%m%d\") as char) as al_formattato,1 as attiva from contatti_assegnati_operatore where idoperatore=" + idoperatore + " and  cast(IFNULL(lavorazione_dal,20000101) as date)<=cast(now() as date) and cast(IFNULL(lavorazione_al,20990101) as date)>=cast(now() as date) group by id_lista,lavorazione_dal,lavorazione_al ";

                    //estrazione contatti già assegnati ad operatori e con autorizzazione attesa e periodo non ancora iniziato...
                    sql += " UNION ALL ";
                    sql += "SELECT count(*) as conta,id_lista,lista,lavorazione_dal,lavorazione_al,cast(DATE_FORMAT(lavorazione_dal,\"%Y%m%d\") as char) as dal_formattato,cast(DATE_FORMAT(lavorazione_al,\"%Y%m%d\") as char) as al_formattato,0 as attiva from contatti_assegnati_operatore where idoperatore = " + idoperatore + "  and cast(IFNULL(lavorazione_dal,20990101) as date)> cast(now() as date) group by id_lista,lavorazione_dal,lavorazione_al";
                    
                    //estrazione liste d'autorizzazione con inserimento di contatti liberi...
                    sql += " UNION ALL ";
                    // idoperatori_abilitati is a '|'-separated id list. The four tests match the
                    // id alone, last, first or in the middle, so for "4|12|7" id 12 matches
                    // '%|12|%' and does not match as a bare prefix of another id.
                    sql += "SELECT 0 as conta,lc.id  as id_lista,nome,aut_valida_dal as lavorazione_dal,aut_valida_al as lavorazione_al,cast(DATE_FORMAT(aut_valida_dal,\"%Y%m%d\") as char) as dal_formattato,cast(DATE_FORMAT(aut_valida_al,\"%Y%m%d\") as char) as al_formattato,1 as attiva from (select * from liste_contatti left join liste_contatti_estrazioni on liste_contatti.id = liste_contatti_estrazioni.id_lista where inserimento_libero = 1 and ISNULL(liste_contatti_estrazioni.id_lista)) as lc join (select * from liste_contatti_config_pdvoperatori where tipo_autorizzazione='" + tipo_autorizzazione + "' and  cast(IFNULL(aut_valida_dal,20000101) as date)<=cast(now() as date) and cast(IFNULL(aut_valida_al,20990101) as date)>=cast(now() as date) and (idoperatori_abilitati = '" + idoperatore + "' or idoperatori_abilitati like '%|" + idoperatore + "' or idoperatori_abilitati like '" + idoperatore + "|%' or idoperatori_abilitati like '%|" + idoperatore + "|%')) as lo on lc.id=lo.idLista group by id_lista";
                }

                MySqlDataAdapter CMDLst = new MySqlDataAdapter(sql, CNSDB);
                tbReturn.Locale = System.Globalization.CultureInfo.InvariantCulture;
                CMDLst.Fill(tbReturn);
                CMDLst.Dispose();
            }
            catch (Exception ee)
            {


            }
            finally
            {
                CNSDB.Close();
            }
            return tbReturn;

        }

        /// <summary>
        /// Returns contacts assigned to one operator, or to any operator when id_operatore is
        /// empty. Each contact comes with its latest work record for the same list, its count of
        /// work records and islavorato/idLavorazione defaulting to 0. Results are ordered by that
        /// count, so contacts with no work record (NULL count) come first.
        /// </summary>
        public DataTable getContatti_assegnatiOperatore(string id_operatore, bool controlla_periodo_lavorazione)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                // Today's date as yyyyMMdd text is compared with lavorazione_dal and
                // lavorazione_al. With controlla_periodo_lavorazione, a row is kept when both
                // bounds are null, today is inside both, only dal is set and already passed, or
                // only al is set and not yet passed.
                string data_odierna = DateTime.Today.ToString("yyyyMMdd");
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select *,IFNULL(L.lavorato,0) as islavorato,ifnull(L.id,0) as idLavorazione from (";
                sql += "select c.*,cao.id_lista,cao.lista,cao.lavorazione_dal,cao.lavorazione_al from (select * from contatti_assegnati_operatore";
                if (!id_operatore.Equals(""))
                    sql += " where idoperatore='" + id_operatore + "'";
                else
                    sql += " where (idoperatore <> '' and not ISNULL(idoperatore))";
                    sql += ") as cao left join contatti as c on cao.id_contatto=c.id and cao.idcentro_contatto=c.idcentro";
                if (controlla_periodo_lavorazione)
                {
                    sql += " WHERE ((ISNULL(lavorazione_dal) AND ISNULL(lavorazione_al)) OR (lavorazione_dal <='" + data_odierna + "' and lavorazione_al >='" + data_odierna + "')";
                    sql += " OR (lavorazione_dal <= '" + data_odierna + "' AND ISNULL(lavorazione_al)) OR (ISNULL(lavorazione_dal) and lavorazione_al >='"+data_odierna+"'))";
                }

                sql += ") AS C";
                sql += " LEFT JOIN ";
                // The latest work record is taken per contact, store and list. tempo_totale sums
                // durata_sec and qtaLavorazioni counts every record of that triple.
                sql += " (SELECT ccl.*,csl.stato,csl.lavorato FROM (select * from crm_contatti_lavorazione as c1 join (SELECT  MAX(id) as maxid,sum(durata_sec) as tempo_totale, COUNT(*) as qtaLavorazioni FROM crm_contatti_lavorazione GROUP BY id_contatto,idcentro_contatto,id_lista) as c2 on c1.id=c2.maxid) as ccl JOIN crm_stati_lavorazione as csl on ccl.id_stato=csl.id) AS L on c.id_lista = l.id_lista  and c.id = l.id_contatto and c.idcentro = l.idcentro_contatto";
                sql+=" order by qtaLavorazioni";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();

                if (filtrata.Rows.Count > 0)
                {
                    // The date columns are copied as yyyyMMdd strings in new text columns; an
                    // empty source stays empty. Convert.ToDateTime parses with the current
                    // culture.
                    filtrata.Columns.Add("da_richiamare_str");
                    filtrata.Columns.Add("lavor_dal_str");
                    filtrata.Columns.Add("lavor_al_str");
                    foreach (DataRow dr in filtrata.Rows)
                    {
                        string data_lav_dal = (dr["lavorazione_dal"] + "");
                        if (!data_lav_dal.Equals(""))
                            data_lav_dal = Convert.ToDateTime(data_lav_dal).ToString("yyyyMMdd");
                        string data_lav_al = (dr["lavorazione_al"] + "");
                        if (!data_lav_al.Equals(""))
                            data_lav_al = Convert.ToDateTime(data_lav_al).ToString("yyyyMMdd");
                        string data_data_da_richiamare = (dr["da_richiamare"] + "");
                        if (!data_data_da_richiamare.Equals(""))
                            data_data_da_richiamare = Convert.ToDateTime(data_data_da_richiamare).ToString("yyyyMMdd");
                        dr["lavor_dal_str"] = data_lav_dal;
                        dr["lavor_al_str"] = data_lav_al;
                        dr["da_richiamare_str"] = data_data_da_richiamare;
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
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns contacts of currently authorized lists, for the given authorization type, that
        /// have no row in contatti_assegnati_operatore, then attaches their latest work record in
        /// memory and sorts by number of work records. With an operator id, lists whose
        /// idoperatori_abilitati is empty are included too, meaning open to everyone.
        /// </summary>
        public DataTable getContattiLiberi_ListaAssegnataOperatore_new(string id_operatore, string tipo_autorizzazione)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "select c.* from (";

                sql += " select * from (select c.*,l.id as id_assegnazione  from (select c.*, c1.id_lista, c1.lista,c1.operatori_abilitati,c1.idoperatori_abilitati,c1.aut_valida_dal,c1.aut_valida_al from (";
                // Grouping by list, contact and store first reduces duplicate extraction rows of
                // the same contact to one.
                sql += " select * from (select * from liste_contatti_estrazioni group by id_lista,id_contatto,idcentro_contatto) as lce join ";
                sql += " (select * from liste_contatti_config_pdvoperatori where tipo_autorizzazione='" + tipo_autorizzazione + "' and  cast(IFNULL(aut_valida_dal,20000101) as date)<=cast(now() as date) and cast(IFNULL(aut_valida_al,20990101) as date)>=cast(now() as date)";
                if (!id_operatore.Equals(""))
                    sql += " and (idoperatori_abilitati='' or idoperatori_abilitati = '" + id_operatore + "' or idoperatori_abilitati like '%|" + id_operatore + "' or idoperatori_abilitati like '" + id_operatore + "|%' or idoperatori_abilitati like '%|" + id_operatore + "|%')";
                else
                    sql += " and (idoperatori_abilitati <> '' and not ISNULL(idoperatori_abilitati))";
                sql += " ) as l on l.idLista = lce.id_lista) as c1 ";
                sql += " join contatti as c on c.id = c1.id_contatto and c.idcentro = c1.idcentro_contatto) AS C LEFT JOIN ( SELECT * from contatti_assegnati_operatore) AS L on c.id_lista = l.id_lista  and c.id = l.id_contatto and c.idcentro = l.idcentro_contatto";
                // A free contact is one whose LEFT JOIN to contatti_assegnati_operatore found
                // nothing, so id_assegnazione is null.
                sql += " ) as liberi where ISNULL(id_assegnazione)";
                sql += " ) AS C";


                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);


                //cerco eventuali lavorazioni precedenti di questi contatti liberi
                string sql1 = "select * from (SELECT ccl.*,csl.stato,csl.lavorato FROM (select * from crm_contatti_lavorazione as c1 join (SELECT  MAX(id) as maxid,sum(durata_sec) as tempo_totale,COUNT(*) as qtaLavorazioni  FROM crm_contatti_lavorazione GROUP BY id_contatto,idcentro_contatto,id_lista) as c2 on c1.id=c2.maxid) as ccl JOIN crm_stati_lavorazione as csl on ccl.id_stato=csl.id) AS L ";
                // Every work record triple (contact, store, list) is loaded once, with its latest
                // state, and then matched row by row in memory, instead of joining in SQL as the
                // older version does.
                DataTable lavorazioni_precedenti = new DataTable();
                Comunicazione = new MySqlDataAdapter(sql1, connection);
                lavorazioni_precedenti.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(lavorazioni_precedenti);

                Comunicazione.Dispose();

                
                if (filtrata.Rows.Count > 0)
                {
                    filtrata.Columns.Add("da_richiamare_str");
                    filtrata.Columns.Add("islavorato");
                    filtrata.Columns.Add("idlavorazione");
                    filtrata.Columns.Add("inizio_ora");
                    filtrata.Columns.Add("fine_ora");
                    filtrata.Columns.Add("durata_sec");
                    filtrata.Columns.Add("note");
                    filtrata.Columns.Add("in_lavorazione");
                    filtrata.Columns.Add("da_richiamare");
                    filtrata.Columns.Add("tempo_totale");
                    filtrata.Columns.Add("qtalavorazioni");
                    filtrata.Columns.Add("lavorato");
                    filtrata.Columns.Add("idoperatore_lavorazione");
                    filtrata.Columns.Add("operatore_lavorazione");
                    filtrata.Columns.Add("idstato_lavorazione");
                    filtrata.Columns.Add("stato_lavorazione");

                    foreach (DataRow dr in filtrata.Rows)
                    {
                        string id_contatto = (dr["id"] + "");
                        string idcentro_contatto = (dr["idcentro"] + "");
                        string id_lista = (dr["id_lista"] + "");

                        // Matching needs list, contact and store all equal, so work done on the
                        // same contact in another list is not attached.
                        DataRow[] righeDati = lavorazioni_precedenti.Select("id_lista='" + id_lista + "' and id_contatto='" + id_contatto + "' and idcentro_contatto='" + idcentro_contatto + "'");

                        if (righeDati.Length > 0)
                        {
                            string data_da_richiamare = righeDati[0]["da_richiamare"]+"";
                            if (!data_da_richiamare.Equals(""))
                                data_da_richiamare = Convert.ToDateTime(data_da_richiamare).ToString("yyyyMMdd");
                            dr["da_richiamare_str"] = data_da_richiamare;
                            dr["idoperatore_lavorazione"] = righeDati[0]["idoperatore"];
                            dr["operatore_lavorazione"] = righeDati[0]["operatore"];
                            dr["inizio_ora"] = righeDati[0]["inizio_ora"];
                            dr["fine_ora"] = righeDati[0]["fine_ora"];
                            dr["durata_sec"] = righeDati[0]["durata_sec"];
                            dr["idstato_lavorazione"] = righeDati[0]["id_stato"];
                            dr["note"] = righeDati[0]["note"];
                            dr["in_lavorazione"] = righeDati[0]["in_lavorazione"];
                            dr["da_richiamare"] = righeDati[0]["da_richiamare"];
                            dr["tempo_totale"] = righeDati[0]["tempo_totale"];
                            dr["qtalavorazioni"] = righeDati[0]["qtalavorazioni"];
                            dr["stato_lavorazione"] = righeDati[0]["stato"];
                            dr["lavorato"] = righeDati[0]["lavorato"];
                            dr["islavorato"] = righeDati[0]["lavorato"];
                            dr["idlavorazione"] = righeDati[0]["id"];
                        }
                        else // sennò ci metto dei dati di default
                        {
                            // Contacts never worked get 0 for state, worked flag and work id.
                            // Their qtalavorazioni stays empty, which the sort below uses.
                            dr["idstato_lavorazione"] = 0;
                            dr["islavorato"] = 0;
                            dr["idlavorazione"] = 0;
                            
                        }
                    
                        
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
                connection.Close();
            }
            
            // Sorting happens after the connection is closed, through DefaultView; ToTable returns
            // a new table in that order.
            if (filtrata.Rows.Count > 0)
            {
                filtrata.DefaultView.Sort = "qtalavorazioni asc";
                filtrata = filtrata.DefaultView.ToTable();
            }
            
            return filtrata;
        }

        /// <summary>
        /// Older form of the free-contacts query. It joins the latest work record in SQL and orders
        /// by qtaLavorazioni there. It does not include lists open to every operator, and it adds
        /// only da_richiamare_str.
        /// </summary>
        public DataTable getContattiLiberi_ListaAssegnataOperatore(string id_operatore, string tipo_autorizzazione)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "select *,IFNULL(L.lavorato,0) as islavorato,ifnull(L.id,0) as idLavorazione from (";



                sql += " select * from (select c.*,l.id as id_assegnazione  from (select c.*, c1.id_lista, c1.lista,c1.operatori_abilitati,c1.idoperatori_abilitati,c1.aut_valida_dal,c1.aut_valida_al from (";
                sql += " select * from liste_contatti_estrazioni as lce join ";
                sql += " (select * from liste_contatti_config_pdvoperatori where tipo_autorizzazione='" + tipo_autorizzazione + "' and  cast(IFNULL(aut_valida_dal,20000101) as date)<=cast(now() as date) and cast(IFNULL(aut_valida_al,20990101) as date)>=cast(now() as date)";
                if (!id_operatore.Equals(""))
                    sql += " and (idoperatori_abilitati = '" + id_operatore + "' or idoperatori_abilitati like '%|" + id_operatore + "' or idoperatori_abilitati like '" + id_operatore + "|%' or idoperatori_abilitati like '%|" + id_operatore + "|%')";
                else
                    sql += " and (idoperatori_abilitati <> '' and not ISNULL(idoperatori_abilitati))";
                sql += " ) as l on l.idLista = lce.id_lista) as c1 ";
                sql += " join contatti as c on c.id = c1.id_contatto and c.idcentro = c1.idcentro_contatto) AS C LEFT JOIN ( SELECT * from contatti_assegnati_operatore) AS L on c.id_lista = l.id_lista  and c.id = l.id_contatto and c.idcentro = l.idcentro_contatto";
                sql += " ) as liberi where ISNULL(id_assegnazione)";
                sql += " ) AS C";
                sql += " LEFT JOIN ";
                sql += " (SELECT ccl.*,csl.stato,csl.lavorato FROM (select * from crm_contatti_lavorazione as c1 join (SELECT  MAX(id) as maxid,sum(durata_sec) as tempo_totale,COUNT(*) as qtaLavorazioni  FROM crm_contatti_lavorazione GROUP BY id_contatto,idcentro_contatto,id_lista) as c2 on c1.id=c2.maxid) as ccl JOIN crm_stati_lavorazione as csl on ccl.id_stato=csl.id) AS L on c.id_lista = l.id_lista  and c.id = l.id_contatto and c.idcentro = l.idcentro_contatto";
                sql += "  ORDER BY qtaLavorazioni";

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();

                if (filtrata.Rows.Count > 0)
                {
                    filtrata.Columns.Add("da_richiamare_str");
                    foreach (DataRow dr in filtrata.Rows)
                    {
                        string data_da_richiamare = (dr["da_richiamare"] + "");
                        if (!data_da_richiamare.Equals(""))
                            data_da_richiamare = Convert.ToDateTime(data_da_richiamare).ToString("yyyyMMdd");

                        
                        dr["da_richiamare_str"] = data_da_richiamare;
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
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Sends two statements in one command. The first returns contacts whose latest work record
        /// has a callback time from now on, soonest first; the second rebuilds the free contacts of
        /// lists authorized for id_operatore. The result is filled into one DataTable.
        /// </summary>
        public DataTable getContatti_lavorati_daRichiamare___(string id_operatore, string tipo_autorizzazione)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select c.nome,c.cognome,c.cellulare,c.note_contatto,l.* from contatti as c join (select * from crm_contatti_lavorazione as c1 join (SELECT  MAX(id) as maxid FROM crm_contatti_lavorazione GROUP BY id_contatto,idcentro_contatto)as c2 on c1.id=c2.maxid where not ISNULL(da_richiamare) and da_richiamare>=NOW()) as l on c.id=l.id_contatto and c.idcentro=l.idcentro_contatto ORDER BY da_richiamare; select * from (";
                sql += " select * from (select c.*,l.id as id_assegnazione  from (select c.*, c1.id_lista, c1.lista from (select * from liste_contatti_estrazioni as lce join";
                sql += " (select * from liste_contatti_config_pdvoperatori where tipo_autorizzazione='" + tipo_autorizzazione + "' and  cast(IFNULL(aut_valida_dal,20000101) as date)<=cast(now() as date) and cast(IFNULL(aut_valida_al,20990101) as date)>=cast(now() as date) and (idoperatori_abilitati = '" + id_operatore + "' or idoperatori_abilitati like '%|" + id_operatore + "' or idoperatori_abilitati like '" + id_operatore + "|%' or idoperatori_abilitati like '%|" + id_operatore + "|%')) as l";
                sql += " on l.idLista = lce.id_lista) as c1 ";
                sql += " join contatti as c on c.id = c1.id_contatto and c.idcentro = c1.idcentro_contatto) AS C LEFT JOIN ( SELECT * from contatti_assegnati_operatore) AS L on c.id_lista = l.id_lista  and c.id = l.id_contatto and c.idcentro = l.idcentro_contatto";
                sql += " ) as liberi where ISNULL(id_assegnazione)";
                sql += ") AS C";
                sql += " LEFT JOIN ";
                sql += " (SELECT ccl.*,csl.stato,csl.lavorato FROM (select * from crm_contatti_lavorazione as c1 join (SELECT  MAX(id) as maxid,sum(durata_sec) as tempo_totale FROM crm_contatti_lavorazione GROUP BY id_contatto,idcentro_contatto) as c2 on c1.id=c2.maxid) as ccl JOIN crm_stati_lavorazione as csl on ccl.id_stato=csl.id) AS L on c.id_lista = l.id_lista  and c.id = l.id_contatto and c.idcentro = l.idcentro_contatto";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns contacts with their operator assignment, if any, and a blacklist marker. An
        /// empty id_lista covers all contacts. Otherwise only contacts in that list's extraction
        /// rows are returned, with assignment rows limited to that list.
        /// </summary>
        public DataTable getContatti_lista_conAssegnazioneOperatore(string id_lista)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                if (id_lista.Equals("")) 
                    {
                       sql = "select contatti.*,ifnull(blacklist.contatto_blacklist,'') as contatto_blacklist,id as id_contatto,idcentro as idcentro_contatto from";
                       sql += " (select c.*,c.cellulare as telefono_corretto,cao.id as id_ass,cao.id_lista as idLista_ass,cao.lista as lista_ass,cao.idoperatore as idoperatore_ass,cao.operatore as operatore_ass,cao.lavorazione_dal,cao.lavorazione_al from contatti as c ";
                       sql += " left join contatti_assegnati_operatore as cao on c.id=cao.id_contatto and c.idcentro=cao.idcentro_contatto) as contatti";
                       sql += " left join (select ntelefono as contatto_blacklist from contatti_blacklist) as blacklist";
                       sql += " on  contatti.telefono_corretto = blacklist.contatto_blacklist; ";
                    }
                    else
                    {
                       sql = "select contatti_lista.*,ifnull(blacklist.contatto_blacklist,'') as contatto_blacklist,id as id_contatto,idcentro as idcentro_contatto from (";
                       sql += " select *,if(id_contatto=0,num_tel,cellulare) as telefono_corretto from ";
                       sql += " (select c.*,cao.id as id_ass,cao.id_lista as idLista_ass,cao.lista as lista_ass,cao.idoperatore as idoperatore_ass,cao.operatore as operatore_ass,cao.lavorazione_dal,cao.lavorazione_al from contatti as c left join (select * from contatti_assegnati_operatore where id_lista='" + id_lista + "'";
                       sql += " ) as cao on c.id=cao.id_contatto and c.idcentro=cao.idcentro_contatto ) as contatti";
                       sql += " join";
                       sql += " (select * from liste_contatti_estrazioni where id_lista='" + id_lista + "') as contatti_lista";
                       // The inner join to the list's extraction rows keeps only contacts that
                       // exist in contatti; extraction rows with no matching contact are dropped.
                       sql += " on contatti_lista.id_contatto=contatti.id and contatti_lista.idcentro_contatto=contatti.idcentro ) as contatti_lista";
                       sql += " left join (select ntelefono as contatto_blacklist from contatti_blacklist) as blacklist";
                       sql += " on  telefono_corretto = blacklist.contatto_blacklist;";
                    }

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// ritorna un elenco di contatti collegati a una lista 
        /// </summary>
        /// <param name="id_lista">id della lista, se vuoto ritorna la lista di tutti i contatti</param>
        /// <param name="aggiungi_verificaoperatore">se true aggiunge le info di verifica operatortelefonico sul record del contatto</param>
        /// <returns></returns>
        public DataTable getContattiEstratti_28102022(string id_lista, bool aggiungi_verificaoperatore)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection =new VodaPcConnection.Connessione().connect_master(ip_server); 
                // Same query and enrichment as getContattiEstratti, except that this loop has no
                // per-row catch, so a failed lookup aborts the whole call.
                sql = "select contatti_lista.*,ifnull(blacklist.contatto_blacklist,'') as contatto_blacklist from (";
                sql += " select *,if(id_contatto=0,num_tel,cellulare) as telefono_corretto from (select * from liste_contatti_estrazioni";
                if (!id_lista.Equals(""))
                    sql += " where id_lista='" + id_lista + "'";
                // The filter contatti.id is not null turns the left join into a match-only join,
                // so extraction rows without an existing contact are left out.
                sql += " ) as contatti_lista left join contatti as contatti on contatti_lista.id_contatto=contatti.id and contatti_lista.idcentro_contatto=contatti.idcentro   where contatti.id is not null ";
                sql += " ) as contatti_lista ";
                sql += " left join (select ntelefono as contatto_blacklist from contatti_blacklist) as blacklist on ";
                sql += " telefono_corretto = blacklist.contatto_blacklist; ";


                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();

                //alla lista contatti aggiungo le info su l'associazione operatore/contatto
                if (aggiungi_verificaoperatore == true)
                {
                    filtrata.Columns.Add("oper_tel_origine");
                    filtrata.Columns.Add("oper_tel_attuale");
                    filtrata.Columns.Add("data_verifica_oper_tel");
                    filtrata.Columns.Add("status");
                    filtrata.Columns.Add("error_code");
                    filtrata.Columns.Add("error_text");
                    filtrata.Columns.Add("da_import");
                    filtrata.Columns.Add("nomecentro");

                    string sql1 = "select * from numtel_operatori_verificati";
                    Comunicazione = new MySqlDataAdapter(sql1, connection);
                    DataTable operatori_originali = new DataTable();
                    Comunicazione.Fill(operatori_originali);


                    foreach (DataRow dr in filtrata.Rows)
                    {
                        //aggiungo alla tabella elenco contatti le info sull'eventuale numeri di telefono operatore
                        string telAttualeVerificato = dr["telefono_corretto"] + "";
                        DataRow[] righeDati = operatori_originali.Select("ntelefono='" + telAttualeVerificato.Trim() + "'");

                        if (righeDati.Length > 0)
                        {
                            dr["oper_tel_origine"] = righeDati[0]["oper_tel_origine"];
                            dr["oper_tel_attuale"] = righeDati[0]["oper_tel_attuale"];
                            dr["data_verifica_oper_tel"] = righeDati[0]["data_verifica_oper_tel"];
                            dr["status"] = righeDati[0]["status"];
                            dr["error_code"] = righeDati[0]["error_code"];
                            dr["error_text"] = righeDati[0]["error_text"];
                            dr["da_import"] = righeDati[0]["da_import"];
                        }
                        //aggiungo alla tabella elenco contatti le info sul negozie del contratto
                        string id_centr_cont = dr["idcentro_contatto"] + "";
                        DataRow[] righeDati1 = elenco_negozi_tutti.Select("numcodice='" + id_centr_cont + "'");
                        if (righeDati1.Length > 0)
                        {
                            dr["nomecentro"] = righeDati1[0]["nomecentro"];
                        }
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
                connection.Close();
            }

            return filtrata;
        }


        /// <summary>
        /// Returns the whole premi row for one promo, which includes the check flags written by
        /// salva_check_clienti_promo.
        /// </summary>
        public DataTable dammi_conf_check_contatti_promo(string id_promo)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = " select * from premi where id='" + id_promo + "' ";

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }
        /// <summary>
        /// Writes five boolean check flags of a promo as 0/1 values into ck1 to ck5. It returns
        /// true, and passes the statement to scriviSqlInLocale, only when a row was updated.
        /// </summary>
        public bool salva_check_clienti_promo(string id_promo, bool check1, bool check2, bool check3, bool check4, bool check5)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                 sql+="update " + tabella_premi + " set ck1=" ;
                if(check1){sql += "1,";} else{sql += "0,";}
				sql+=" ck2=";
				if(check2){sql += "1,";} else{sql += "0, ";}
				sql+=" ck3=";
                if(check3){sql += "1, ";} else{sql += "0, ";}
				sql+=" ck4=";
                if(check4){sql += "1, ";} else{sql += "0, ";}
				sql+=" ck5=";
                if(check5){sql += "1 ";} else{sql += "0 ";}
				// id_promo is written without quotes, so it must be a plain number for the
				// statement to parse.
				sql+="	where id=" + id_promo;
				   


                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                    returnValue = true;

                if (returnValue)
                {
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Writes contacts into a list's extraction rows with their store and operator association
        /// and importato_dafile 0, then clears the header's imported flag and recounts
        /// totale_estrazioni. sostituisci_tutti empties the list first. Otherwise only rows for the
        /// same contacts are removed, so re-adding a contact replaces it instead of duplicating it.
        /// </summary>
        public bool scrivi_contatti_inLista(string id_lista, DataTable elenco_numeri, string id_operatore, string operatore, bool sostituisci_tutti)
        {
            bool returnValue = false;
            MySqlConnection connection = null;
            MySqlCommand cmd = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql="";
                if (elenco_numeri.Rows.Count > 0)
                {
                    if (sostituisci_tutti)
                    {
                        sql = "delete from " + tabella_estrazioni + " where id_lista='" + id_lista + "'";
                        cmd = new MySqlCommand(sql, connection);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // Per-contact deletes need the idcontatto and idcentro columns, so they
                        // run only for multi-column tables; a single-column table also inserts
                        // nothing below.
                        if (elenco_numeri.Columns.Count > 1)
                        {
                            string sql1 = "";
                            foreach (DataRow dr in elenco_numeri.Rows)
                            {
                                string id_contatto_anagrafica = dr["idcontatto"] + "";
                                string idcentro_anagrafica = dr["idcentro"] + "";

                                sql1 += "delete from " + tabella_estrazioni + " where id_lista='" + id_lista + "' and id_contatto='" + id_contatto_anagrafica + "' and idcentro_contatto='" + idcentro_anagrafica + "';";
                            }
                            cmd = new MySqlCommand(sql1, connection);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    List<string> sqLs = new List<string>();
                    List<List<Statement>> record = new List<List<Statement>>();

                    // DatTable contatti
                    if (elenco_numeri.Columns.Count > 1)
                    {
                        foreach (DataRow dr in elenco_numeri.Rows)
                        {
                            List<Statement> cl = new List<Statement>();
                            cl.Add(new Statement(id_lista, "id_lista", typeof(string)));
                            string id_contatto = dr["idcontatto"] + "";
                            cl.Add(new Statement(id_contatto, "id_contatto", typeof(string)));
                            string idcentro_contatto = dr["idcentro"] + "";
                            cl.Add(new Statement(idcentro_contatto, "idcentro_contatto", typeof(string)));
                            string num_tel = dr["numero"] + "";
                            num_tel = num_tel.Replace("+39", "");
                            num_tel = num_tel.Replace(".", "");
                            num_tel = num_tel.Replace(" ", "");
                            num_tel = num_tel.Replace(",", "");
                            cl.Add(new Statement(num_tel, "num_tel", typeof(string)));
                            // These rows are marked as not from file, so elimina_estrazioni_lista
                            // with conserva_import_dafile removes them on the next extraction.
                            cl.Add(new Statement("0", "importato_dafile", typeof(string)));

                            // The table must also have idcentro_associazione,
                            // idoperatore_associazione and operatore_associazione columns; a
                            // missing column throws here.
                            string id_centrocontatto = dr["idcentro_associazione"] + "";
                            cl.Add(new Statement(id_centrocontatto, "idcentro_associazione", typeof(string)));
                            string id_operatores = dr["idoperatore_associazione"] + "";
                            cl.Add(new Statement(id_operatores, "id_operatore_associazione", typeof(string)));
                            string _operatore = dr["operatore_associazione"] + "";
                            cl.Add(new Statement(_operatore, "operatore_associazione", typeof(string)));
                            record.Add(cl);
                        }
                    }



                    sqLs = new Statement().crea_insert_multiplo(tabella_estrazioni, record);
                    foreach (string parSql in sqLs)
                    {
                        cmd = new MySqlCommand(parSql, connection);
                        cmd.ExecuteNonQuery();

                    }
                }
                // contatti_importati is set to 0 here even if the list still holds rows imported
                // from a file earlier.
                sql = "update " + tabella_testata + " set contatti_importati=0, data_ultimo_aggiornamento=now(), ";
                sql += " totale_estrazioni=(select count(*) from liste_contatti_estrazioni where id_lista='" + id_lista + "'), ";
                sql += " id_operatore='" + id_operatore + "',operatore='" + operatore + "' where id='" + id_lista + "';";
                cmd = new MySqlCommand(sql, connection);
                cmd.ExecuteNonQuery();
                returnValue = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
            return returnValue;
        }

        /// <summary>
        /// Removes contacts from a list together with their work records in that list, either all
        /// of them or only the rows listed in elenco_contatti (idcontatto and idcentro columns).
        /// The header's totale_estrazioni is not recounted here.
        /// </summary>
        public bool togli_contatti_dallaLista(string id_lista, DataTable elenco_contatti, string id_operatore, string operatore, bool togli_tutti)
        {
            bool returnValue = false;
            MySqlConnection connection = null;
            MySqlCommand cmd = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                if (togli_tutti)
                {

                    string sql = "delete from " + tabella_estrazioni + " where id_lista='" + id_lista + "';";
                    sql += "delete from crm_contatti_lavorazione where id_lista='" + id_lista + "';";
                    cmd = new MySqlCommand(sql, connection);
                    cmd.ExecuteNonQuery();

                }
                else
                {
                    if (elenco_contatti.Rows.Count > 0)
                    {
                        string sql = "";
                        foreach (DataRow dr in elenco_contatti.Rows)
                        {
                            string id_contatto = dr["idcontatto"] + "";
                            string idcentro_contatto = dr["idcentro"] + "";

                            sql += "delete from " + tabella_estrazioni + " where id_lista='" + id_lista + "' and id_contatto='" + id_contatto + "' and idcentro_contatto='" + idcentro_contatto + "';";
                            sql += "delete from crm_contatti_lavorazione where id_lista='" + id_lista + "' and id_contatto='" + id_contatto + "' and idcentro_contatto='" + idcentro_contatto + "';";
                        }
                        cmd = new MySqlCommand(sql, connection);
                        cmd.ExecuteNonQuery();
                    }
                }

                returnValue = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
            return returnValue;
        }

        /// <summary>
        /// Deletes operator assignments for the given contacts, read from id_contatto and
        /// idcentro_contatto columns. An empty idLista removes their assignments in every list. It
        /// returns true only when the table had rows and the batch ran.
        /// </summary>
        public bool togli_Associazione_contattiOperatore(DataTable elenco_contatti, string idLista)
        {
            bool returnValue = false;
            MySqlConnection connection = null;
            MySqlCommand cmd = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                if (elenco_contatti.Rows.Count > 0)
                {
                    //assodata l'associazione contatto-lista e contatto-operatore nelle tabelle rimaste, cancello tutti i record precedenti
                    string sql = "";
                    foreach (DataRow dr in elenco_contatti.Rows)
                    {
                        string id_contatto = dr["id_contatto"] + "";
                        string idcentro_contatto = dr["idcentro_contatto"] + "";


                        sql += "delete from " + tabella_associazione_contatti_operatore + " where id_contatto='" + id_contatto + "' and idcentro_contatto='" + idcentro_contatto + "'";
                        if (!idLista.Equals(""))
                            sql += " and id_lista='" + idLista + "'";
                        sql += ";";
                    }

                    cmd = new MySqlCommand(sql, connection);
                    cmd.ExecuteNonQuery();
                    returnValue = true;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
            return returnValue;
        }

        /// <summary>
        /// Replaces the operator assignment of each contact in elenco_contatti for this list:
        /// existing assignments are deleted through togli_Associazione_contattiOperatore on its own
        /// connection, then new rows are inserted. It returns true even when elenco_contatti is
        /// empty.
        /// </summary>
        public bool salva_associazione_contatti_operatore(DataTable elenco_contatti, string id_lista, string lista)
        {
            bool returnValue = false;
            MySqlConnection connection = null;
            MySqlCommand cmd = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                if (elenco_contatti.Rows.Count > 0)
                {
                    //assodata l'associazione contatto-lista e contatto-operatore nelle tabelle rimaste, cancello tutti i record precedenti
                    if (togli_Associazione_contattiOperatore(elenco_contatti, id_lista))
                    {

                        List<string> sqLs = new List<string>();
                        List<List<Statement>> record = new List<List<Statement>>();

                        if (elenco_contatti.Columns.Count > 1)
                        {
                            foreach (DataRow dr in elenco_contatti.Rows)
                            {
                                List<Statement> cl = new List<Statement>();
                                string id_contatto = dr["id_contatto"] + "";
                                cl.Add(new Statement(id_contatto, "id_contatto", typeof(string)));
                                string idcentro_contatto = dr["idcentro_contatto"] + "";
                                cl.Add(new Statement(idcentro_contatto, "idcentro_contatto", typeof(string)));
                                string id_op = dr["id_operatore"] + "";
                                cl.Add(new Statement(id_op, "idoperatore", typeof(string)));
                                string op = dr["operatore"] + "";
                                cl.Add(new Statement(op, "operatore", typeof(string)));
                                string data_lav_dal = dr["lav_dal"] + "";
                                // The working period is passed as text with the DateTime type,
                                // leaving crea_insert_multiplo to format lav_dal and lav_al.
                                cl.Add(new Statement(data_lav_dal, "lavorazione_dal", typeof(DateTime)));
                                string data_lav_al = dr["lav_al"] + "";
                                cl.Add(new Statement(data_lav_al, "lavorazione_al", typeof(DateTime)));
                                cl.Add(new Statement(id_lista, "id_lista", typeof(string)));
                                cl.Add(new Statement(lista, "lista", typeof(string)));

                                record.Add(cl);
                            }
                        }

                        sqLs = new Statement().crea_insert_multiplo(tabella_associazione_contatti_operatore, record);
                        foreach (string parSql in sqLs)
                        {
                            cmd = new MySqlCommand(parSql, connection);
                            cmd.ExecuteNonQuery();

                        }

                    }
                }
                returnValue = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
            return returnValue;
        }

        /// <summary>
        /// Deletes all extraction rows of a list. The header's totale_estrazioni and
        /// contatti_importati keep their old values, and the operator parameters are not used.
        /// </summary>
        public void svuotaLista(string id_lista,string id_operatore,string operatore)
        {
            MySqlConnection connection = null;
            MySqlCommand cmd = null;
            
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                
                //istruzione di cancellazione dalla lista 
                string sql = "delete from " + tabella_estrazioni + " where id_lista='" + id_lista + "'";
                cmd = new MySqlCommand(sql, connection);
                cmd.ExecuteNonQuery();
                
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
            
        }


        /// <summary>
        /// ritorna un elenco di contatti collegati a una lista 
        /// </summary>
        /// <param name="id_lista">id della lista, se vuoto ritorna la lista di tutti i contatti</param>
        /// <param name="aggiungi_verificaoperatore">se true aggiunge le info di verifica operatortelefonico sul record del contatto</param>
        /// <returns></returns>
        public DataTable getContattiEstratti(string id_lista, bool aggiungi_verificaoperatore)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                // telefono_corretto is num_tel for rows with id_contatto 0 and the contact's
                // cellulare otherwise. contatto_blacklist is that number when it appears in
                // contatti_blacklist and '' when it does not.
                sql = "select contatti_lista.*,ifnull(blacklist.contatto_blacklist,'') as contatto_blacklist from (";
                sql += " select *,if(id_contatto=0,num_tel,cellulare) as telefono_corretto from (select * from liste_contatti_estrazioni";
                if (!id_lista.Equals(""))
                    sql += " where id_lista='" + id_lista + "'";
                sql += " ) as contatti_lista left join contatti as contatti on contatti_lista.id_contatto=contatti.id and contatti_lista.idcentro_contatto=contatti.idcentro   where contatti.id is not null ";
                sql += " ) as contatti_lista ";
                sql += " left join (select ntelefono as contatto_blacklist from contatti_blacklist) as blacklist on ";
                sql += " telefono_corretto = blacklist.contatto_blacklist; ";


                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();

                //alla lista contatti aggiungo le info su l'associazione operatore/contatto
                if (aggiungi_verificaoperatore)
                {
                    filtrata.Columns.Add("oper_tel_origine");
                    filtrata.Columns.Add("oper_tel_attuale");
                    filtrata.Columns.Add("data_verifica_oper_tel");
                    filtrata.Columns.Add("status");
                    filtrata.Columns.Add("error_code");
                    filtrata.Columns.Add("error_text");
                    filtrata.Columns.Add("da_import");
                    filtrata.Columns.Add("nomecentro");

                    string sql1 = "select * from numtel_operatori_verificati";
                    Comunicazione = new MySqlDataAdapter(sql1, connection);
                    DataTable operatori_originali = new DataTable();
                    Comunicazione.Fill(operatori_originali);


                    foreach (DataRow dr in filtrata.Rows)
                    {
                        //aggiungo alla tabella elenco contatti le info sull'eventuale numeri di telefono operatore
                        string telAttualeVerificato = dr["telefono_corretto"] + "";
                        DataRow[] righeDati = operatori_originali.Select("ntelefono='" + telAttualeVerificato.Trim() + "'");

                        if (righeDati.Length > 0)
                        {
                            dr["oper_tel_origine"] = righeDati[0]["oper_tel_origine"];
                            dr["oper_tel_attuale"] = righeDati[0]["oper_tel_attuale"];
                            dr["data_verifica_oper_tel"] = righeDati[0]["data_verifica_oper_tel"];
                            dr["status"] = righeDati[0]["status"];
                            dr["error_code"] = righeDati[0]["error_code"];
                            dr["error_text"] = righeDati[0]["error_text"];
                            dr["da_import"] = righeDati[0]["da_import"];
                        }
                        //aggiungo alla tabella elenco contatti le info sul negozie del contratto
                        string id_centr_cont = dr["idcentro_contatto"] + "";
                        DataRow[] righeDati1 = elenco_negozi_tutti.Select("numcodice='" + id_centr_cont + "'");
                        if (righeDati1.Length > 0)
                        {
                            dr["nomecentro"] = righeDati1[0]["nomecentro"];
                        }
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
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns id, nome and lista_vuota of lists sorted by name. solo_vuote takes precedence
        /// over soloNonVuote, and any visibili of 0 or more restricts to visible lists. Example:
        /// (true, false, 0) gives "where lista_vuota=1 and visibile=1".
        /// </summary>
        public DataTable getListe(bool solo_vuote, bool soloNonVuote, int visibili)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select id,nome,lista_vuota from liste_contatti";

                if (solo_vuote)
                    sql += " where lista_vuota=1";
                else if (soloNonVuote)
                    sql += " where lista_vuota=0";
                if (visibili >= 0)
                {
                    if (solo_vuote || soloNonVuote)
                        sql += " and visibile=1";
                    else
                        sql += " where visibile=1";
                }

                sql += " order by nome asc;";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns every message joined with its list's header columns, ordered by message title.
        /// Lists without messages do not appear.
        /// </summary>
        public DataTable getMessaggiListe()
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select l.*, m.id as id_mess, m.titolo, m.messaggio, m.file,m.id_lista from liste_contatti as l join crm_messaggi as m on l.id= m.id_lista";

                sql += " order by titolo asc;";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns every authorization row of every list, unfiltered.
        /// </summary>
        public DataTable get_Liste_config_PdvOperatori()
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select * from liste_contatti_config_pdvOperatori";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Stores one list authorization. Type "R" first deletes all authorizations of that type
        /// for the list, so only one remains. Type "L" with an id first deletes that single row by
        /// idauto, making the call a replace. Any other type just inserts. It returns true and
        /// passes the batch to scriviSqlInLocale when the batch affected rows.
        /// </summary>
        public bool salva_liste_contatti_config_pdvOperatori(string id, string id_lista, string lista, string idcentri_abilitati, string idoperatori_abilitati, string centri_abilitati, string operatori_abilitati, string tipo_autorizzazione, string dal, string al)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                if (tipo_autorizzazione.Equals("R"))
                {
                    sql = "delete from liste_contatti_config_pdvOperatori where idLista='" + id_lista + "' and tipo_autorizzazione='" + tipo_autorizzazione + "';";
                }
                else if(tipo_autorizzazione.Equals("L")&& !id.Equals(""))
                {
                    sql = "delete from liste_contatti_config_pdvOperatori where idauto='" + id + "';";
                }

                // tipo_autorizzazione, dal and al are added as columns only when non-empty, so the
                // values list below must follow the same three conditions in the same order.
                sql += "insert into liste_contatti_config_pdvOperatori (idLista,lista,idcentri_abilitati,idoperatori_abilitati,centri_abilitati,operatori_abilitati";
                if (!tipo_autorizzazione.Equals(""))
                    sql += ",tipo_autorizzazione";
                if(!dal.Equals(""))
                    sql += ",aut_valida_dal";
                if (!al.Equals(""))
                    sql += ",aut_valida_al";
                sql += ") values";
                sql += "('" + id_lista + "','" + lista.Replace("'","''") + "','" + idcentri_abilitati + "','" + idoperatori_abilitati + "','" + centri_abilitati.Replace("'","''") + "','" + operatori_abilitati.Replace("'", "''") + "'";
                if (!tipo_autorizzazione.Equals(""))
                    sql += ",'"+tipo_autorizzazione+"'";
                if (!dal.Equals(""))
                    sql+= ",'" + dal + "'";
                if (!al.Equals(""))
                    sql+= ",'" + al + "'";
                sql += ")";

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                {
                    returnValue = true;
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes an authorization row by idauto, also requiring the given type when it is
        /// non-empty. It returns true, and passes the statement on, only when a row was removed.
        /// </summary>
        public bool delete_lista_config_pdvOperatori(string id_config, string tipo_autorizzazione)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "delete from liste_contatti_config_pdvOperatori where idauto='" + id_config + "'";
                if (!tipo_autorizzazione.Equals(""))
                    sql += " and tipo_autorizzazione='"+tipo_autorizzazione+"'";

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                {
                    returnValue = true;
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Puts one contact into a list, replacing any existing row for the same contact and list,
        /// and returns the new row id. When id_listawp is non-empty, it also records the
        /// landing-page acquisition, opens a work record and books an appointment linked to it, and
        /// then returns the work record id instead.
        /// </summary>
        public int assegna_contatto_a_lista(int id_lista, string id_contatto, string idcentro_contatto, string cell,string idcentro_associazione,string id_operatore,string operatore,string id_listawp,string titolo_wp,string idcentro)
        {
            string sql = "";
            MySqlConnection connection = null;
            int last_inserted_id = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                // Deleting before inserting keeps a single extraction row per contact, store and
                // list.
                sql = "delete from liste_contatti_estrazioni where id_contatto='" + id_contatto + "' and idcentro_contatto='" + idcentro_contatto + "' and id_lista='" + id_lista.ToString() + "';";
                sql += "insert into liste_contatti_estrazioni (id_lista,id_contatto,idcentro_contatto,num_tel,importato_dafile,idcentro_associazione,id_operatore_associazione, operatore_associazione) values" +
                    "('" + id_lista.ToString() + "','" + id_contatto + "','" + idcentro_contatto + "','" + cell + "','0','" + idcentro_associazione + "','" + id_operatore + "','" + operatore.Replace("'", "''") + "');select last_insert_id();";
                MySqlCommand cmd = connection.CreateCommand();
                cmd.CommandText = sql;
                last_inserted_id = Convert.ToInt32(cmd.ExecuteScalar());
 
                if(!id_listawp.Equals(""))
                {
                    //landingpage_contatti insert
                    string sql_wp = "insert into landingpage_contatti(id_landing,tipologia,idcontatto,idcentro_contatto,data_acquisizione) values(" + id_listawp + ",'" + titolo_wp.Replace("'", "''") + "'," + id_contatto + "," + idcentro_contatto + ",now())";
                    // id_listawp, id_contatto and idcentro_contatto are written unquoted here, so
                    // they must be numeric.
                    cmd.CommandText = sql_wp;
                    cmd.ExecuteNonQuery();

                    //aggiungo record su lavorazioni in mysql centrale
                    sql_wp = "insert into crm_contatti_lavorazione(id_lista,lista,id_contatto,idcentro_contatto,operatore,idoperatore,note) values (" + id_lista.ToString() + ",''," + id_contatto + "," + idcentro_contatto + ",'" + operatore.Replace("'","''") + "','" + id_operatore + "','LANDING PAGE " + titolo_wp.Replace("'", "''") + "');select last_insert_id();";
                    cmd.CommandText = sql_wp;
                    // The batch's last select returns the id of the new work record, which
                    // replaces the extraction id as the return value and links the appointment
                    // below.
                    last_inserted_id = Convert.ToInt32(cmd.ExecuteScalar());

                    //aggiungo record su appuntamenti in mysql shop
                    sql_wp = " insert into crm_appuntamenti(data_appuntamento,idcentro_appuntamento,note_appuntamento,id_lavorazione) values(now()," + idcentro + ",'LANDING PAGE " + titolo_wp.Replace("'", "''") + " '," + last_inserted_id.ToString() + ")";
                    cmd.CommandText = sql_wp;
                    cmd.ExecuteNonQuery();
                    // Only the appointment insert is passed to scriviSqlInLocale, together with
                    // idcentro.
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql_wp, idcentro);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return last_inserted_id;
        }

        /// <summary>
        /// Inserts a completed work record with in_lavorazione 0 and returns its id. An empty
        /// dataricontatto leaves da_richiamare out; otherwise it is parsed with the current culture
        /// and written as yyyyMMddHHmmss.
        /// </summary>
        public int insert_lavorazione_massiva(string id_lista, string lista, string id_contatto,string idcentro_contatto, string idoperatore,string operatore,string inizio_ora ,string fine_ora,string durata_sec,string stato,string note,string dataricontatto)
        {
            string sql = "";
            MySqlConnection connection = null;
            int last_inserted_id = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into crm_contatti_lavorazione (";
                sql += "id_lista,lista,id_contatto,idcentro_contatto,idoperatore,operatore,inizio_ora,fine_ora,durata_sec,id_stato,note,in_lavorazione";
                if(!dataricontatto.Equals(""))
                    sql+=",da_richiamare ";
                sql += ") values (";
                sql+="'" + id_lista + "','" + lista.Replace("'", "''") + "','" + id_contatto + "','" + idcentro_contatto + "','" + idoperatore + "','" + operatore.Replace("'", "''") + "'";
                sql += ",'" + inizio_ora + "','" + fine_ora + "','" + durata_sec + "','" + stato.Replace("'", "''") + "','" + note.Replace("'", "''") + "','0'";
                if (!dataricontatto.Equals(""))
                    sql+=",'" + Convert.ToDateTime(dataricontatto).ToString("yyyyMMddHHmmss") + "'";
                sql += ");select last_insert_id();";

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                last_inserted_id = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return last_inserted_id;
        }

        /// <summary>
        /// Opens a work record with in_lavorazione 1 and the start time, and returns its id.
        /// modifica_stato_lavorazione later closes it by that id, and contatto_gia_inLavorazione
        /// sees it as taken while the flag is 1.
        /// </summary>
        public int inizio_lavorazione(int id_lista, string lista, string id_contatto, string idcentro_contatto, int idoperatore, string operatore, string inizio_ora)
        {
            string sql = "";
            MySqlConnection connection = null;
            int last_inserted_id = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into crm_contatti_lavorazione (id_lista,lista,id_contatto,idcentro_contatto,idoperatore,operatore,inizio_ora,in_lavorazione) values" +
                    "('" + id_lista.ToString() + "','" + lista.Replace("'", "''") + "','" + id_contatto + "','" + idcentro_contatto + "','" + idoperatore.ToString() + "','" + operatore.Replace("'", "''") + "','" + inizio_ora + "','1');select last_insert_id();";
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                last_inserted_id =  Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return last_inserted_id;
        }

        /// <summary>
        /// Closes or updates a work record by id with end time, duration, state, notes and the
        /// in_lavorazione flag. An empty dataricontatto sets da_richiamare to null, clearing any
        /// earlier callback. It returns the affected-row count.
        /// </summary>
        public int modifica_stato_lavorazione(int id, string fine_ora, string durata_sec, string stato, string note,string inLavorazione, string dataricontatto)
        {
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "update crm_contatti_lavorazione set";
                sql += " fine_ora='" + fine_ora + "',durata_sec='" + durata_sec + "',id_stato='" + stato.Replace("'","''") + "',note='" + note.Replace("'", "''") + "',in_lavorazione='" + inLavorazione + "' ";
                if (dataricontatto.Equals(""))
                    sql += " ,da_richiamare=null";
                else
                    sql += " ,da_richiamare=" + Convert.ToDateTime(dataricontatto).ToString("yyyyMMddHHmmss");

                sql += " where id='" + id.ToString() + "';";

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return righe_mod;
        }

        /// <summary>
        /// Sets the management state and notes of every appointment linked to any work record of
        /// this contact in this list, and returns how many appointments changed.
        /// </summary>
        public int modifica_stato_appuntamento(string stato, string note, string idLista, string idcontatto, string idcentro_contatto)
        {
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "update crm_appuntamenti set id_stato_gestione='" + stato.Replace("'","''") + "',note_gestione='" + note.Replace("'", "''") + "'";
                sql = sql + " where id_lavorazione in ( select id from crm_contatti_lavorazione where id_lista='" + idLista + "' and id_contatto='" + idcontatto + "' and idcentro_contatto='" + idcentro_contatto + "')";

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return righe_mod;
        }
        /// <summary>
        /// Books an appointment for a work record and returns the appointment id. data_appunt is
        /// written as given, so it must already be in a form the database accepts.
        /// </summary>
        public int salva_appuntamento_lavorazione(int id_lavorazione,string idcentro_appunt, string centro_appunt,string data_appunt,string note_appunt)
        {
            string sql = "";
            MySqlConnection connection = null;
            int last_inserted_id = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into crm_appuntamenti(data_appuntamento,idcentro_appuntamento,nomecentro_appuntamento,note_appuntamento,id_lavorazione) values" +
                    "('" + data_appunt + "','" + idcentro_appunt + "','" + centro_appunt.Replace("'","''") + "','" + note_appunt.Replace("'","''") + "','" + id_lavorazione.ToString() + "');select last_insert_id();";
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                last_inserted_id = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return last_inserted_id;
        }

        /// <summary>
        /// Deletes one work record by id and returns whether a row was removed. Appointments linked
        /// to it are not touched.
        /// </summary>
        public bool delete_lavorazione(int id)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "delete from crm_contatti_lavorazione where id='" + id.ToString() + "'";
                
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();
                if (righe_mod > 0)
                    returnValue = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true when another operator has this contact open (in_lavorazione 1) in the same
        /// list. Records of the same operator are ignored, so an operator can resume their own open
        /// record.
        /// </summary>
        public bool contatto_gia_inLavorazione(int idlista, string idcontatto, string idcentro_contatto, int idoperatore)
        {
            bool returnValue = false;
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = " select * from crm_contatti_lavorazione where id_lista='" + idlista.ToString() + "' and id_contatto='" + idcontatto + "' and idcentro_contatto='" + idcentro_contatto + "' and in_lavorazione='1' and idoperatore<>'" + idoperatore.ToString() + "'";

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();

                if (filtrata.Rows.Count > 0)
                    returnValue = true;

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the switchboard link and the maximum number of work records per contact into
        /// configurazioni. The update has no WHERE, so every row of that table is changed. The
        /// statement then goes to scriviSqlInLocale with the all-stores table.
        /// </summary>
        public void salva_config_crm(string config_centralino, int NUM_MAX_lavorazioniPerContatto)
        {
            try
            {
                MySqlConnection cnConn = new VodaPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand cmdsql = cnConn.CreateCommand();
                string stringa_sql = "";
                stringa_sql = "update configurazioni  set " + 
                   " link_3cx = '" + config_centralino.ToString().Replace("'", "''") + "',"+
                   "crm_max_lavorazioni_per_contatto = '" + NUM_MAX_lavorazioniPerContatto.ToString() + "' "   ; 
                cmdsql.CommandText = stringa_sql;
                cmdsql.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(stringa_sql);
                cnConn.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Inserts a message for a list, doubling quotes in title, text and file name, and passes
        /// it on when a row was inserted.
        /// </summary>
        public bool salva_messaggio_lista(string id_lista, string titolo, string testo, string file)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql += "insert into crm_messaggi (id_lista,titolo,messaggio,file) values";
                sql += "('" + id_lista + "','" + titolo.Replace("'", "''") + "','" + testo.Replace("'", "''") + "','" + file.Replace("'", "''") + "')";

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                {
                    returnValue = true;
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Edits a message by deleting it and inserting it again with the same id in one batch, so
        /// the row keeps its id. The returned true reflects the combined row count.
        /// </summary>
        public bool modifica_messaggio_lista(string id, string id_lista, string titolo, string testo, string file)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "delete from crm_messaggi where id='" + id + "';";
                sql += "insert into crm_messaggi (id,id_lista,titolo,messaggio,file) values";
                sql += "('" + id + "','" + id_lista + "','" + titolo.Replace("'", "''") + "','" + testo.Replace("'", "''") + "','" + file.Replace("'", "''") + "')";

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                {
                    returnValue = true;
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes a message by id, returning true and passing the statement on only when a row was
        /// removed.
        /// </summary>
        public bool elimina_messaggio_lista(string id)
        {
            bool returnValue = false;
            string sql = "";
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "delete from crm_messaggi where id='" + id + "';";

                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();

                if (righe_mod > 0)
                {
                    returnValue = true;
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns work records joined with their state, contact and operator extension, newest
        /// start first. filtro is inserted as a raw WHERE clause on crm_contatti_lavorazione, so
        /// callers write column conditions such as id_lista='5'. Records whose operator has no row
        /// in operatori are dropped by the inner join.
        /// </summary>
        public DataTable getLavorazioni(string filtro)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
           
                sql = "select a.*,operatori.interno from";
                sql += " (select l.*,c.nome,c.cognome,c.telefono,c.cellulare,c.email from (select lavorazioni.*,stati.stato,if(stati.lavorato=1,'COMPLETATO OK',if(stati.lavorato=2,'COMPLETATO KO','IN LAVORAZIONE')) AS completo from ";
                sql += " (select * from crm_contatti_lavorazione";
                if (!filtro.Equals(""))
                {
                    sql += " where " + filtro;
                }
                sql+=" ) as lavorazioni join ";
                sql += " crm_stati_lavorazione as stati on lavorazioni.id_stato=stati.id) as l join contatti as c on l.id_contatto=c.id and l.idcentro_contatto=c.idcentro";
                sql += " order by inizio_ora desc) as a";
                sql += " join operatori on a.idoperatore=operatori.iddip ";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }
            return filtrata;
        }

        /// <summary>
        /// Returns outgoing calls to one number, optionally limited by call date, with the
        /// operator's and contact's names. tipo2 1 is shown as 'EFFETTUATA' and 2 as 'NON
        /// RISPOSTA'. Grouping by call id removes the duplicates created when several contacts
        /// share the same cellulare.
        /// </summary>
        public DataTable getChiamate_3cx_Lavorazioni(string dal, string al, string cellulare)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                   sql = "select `CALL`.*,concat(c.nome,' ',c.cognome) as contatto FROM (select c.*,concat(o.nome,' ',o.cognome) as addetto,CASE ";
                   sql += "WHEN tipo2=1 THEN 'EFFETTUATA' WHEN tipo2=2 THEN 'NON RISPOSTA' END AS TIPO_CHIAMATA ";
                   sql += "from 3cx.chiamate as c join operatori as o on c.interno=o.interno where ";

                   //numero del contatto
                   sql += " numero = '" + cellulare + "' and";

                   //controllo per la data
                   if (!dal.Equals("")|| !al.Equals(""))
                   {
                       sql += " (";
                       if (!dal.Equals(""))
                           sql += " data_chiamata>='" + dal + "'";
                       if (!al.Equals(""))
                       {
                           if (!dal.Equals(""))
                               sql += " and ";
                           sql += "data_chiamata<='" + al + "'";
                       }
                       sql += " ) and";
                   }

                   //tipo chiamate in uscita
                   sql += " (tipo2=1 or tipo2=2)) AS `CALL` LEFT JOIN contatti as c on `CALL`.numero=c.cellulare";

                   //raggruppo per lo chiamate per id
                   sql += " group by `CALL`.id  order by data_chiamata desc";

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }
            return filtrata;
        }

        /// <summary>
        /// Returns appointments with their contact and work record, optionally filtered by store,
        /// date range and contact. lavorati 0 keeps unmanaged appointments (state lavorato 0 or
        /// none), a positive value keeps managed ones, and a negative value keeps all. Errors are
        /// swallowed and an empty or partial table is returned.
        /// </summary>
        public DataTable dammi_appuntamenti_negozio(string idCentro,string dal,string al,string idcontatto,string idcentro_contatto,int lavorati)
        {
            DataTable returnValue = new DataTable();
            try
            {
                MySqlConnection CNSDB = null;
                CNSDB = new VodaPcConnection.Connessione().connect_master(ip_server);
                String sql = "select  appuntamento.*,contatto_lavorazione.id as idcontatto,contatto_lavorazione.idcentro as idcentro_contatto,contatto_lavorazione.* from ";
                sql += "(select a.*,b.stato as stato_gestione,IFNULL(b.lavorato,0) as tipostato_gestione from crm_appuntamenti as a LEFT JOIN crm_stati_lavorazione";
                sql += " as b on a.id_stato_gestione=b.id where a.id>0 ";
                if (!idCentro.Equals(""))
                    sql += " and idcentro_appuntamento='" + idCentro + "'";
                // dal and al are day strings completed with a fixed time suffix, so the range
                // covers each day from 00:01:00 to 23:59:00 in the same digit format as
                // data_appuntamento.
                if (!dal.Equals(""))
                    sql += " and data_appuntamento>='" + dal + "000100'";
                if (!al.Equals(""))
                    sql += " and data_appuntamento<='" + al + "235900'";

                sql += ") as appuntamento JOIN ";
                sql += "(select c.*,l.id as idLavorazione,l.idoperatore as idoperatore_lavorazione,l.operatore as operatore_lavorazione from ";
                sql += "  contatti as c";
                sql += " JOIN crm_contatti_lavorazione as l on c.id=l.id_contatto and c.idcentro=l.idcentro_contatto ";
                if (!idcontatto.Equals(""))
                    sql += "where c.id='" + idcontatto + "' and c.idcentro='" + idcentro_contatto + "'";

                sql += " ) as contatto_lavorazione on appuntamento.id_lavorazione = contatto_lavorazione.idLavorazione ";

                if (lavorati == 0)
                    sql += " where tipostato_gestione=0";
                else if (lavorati > 0)
                    sql += " where tipostato_gestione>0";
                sql += " ORDER BY data_appuntamento asc";

                MySqlDataAdapter CMDLst = new MySqlDataAdapter(sql, CNSDB);
                returnValue.TableName = "APPUNTAMENTI";
                CMDLst.Fill(returnValue);
                CNSDB.Close();
            }
            catch (Exception ee)
            { 


            }
            return returnValue;
        }

        /// <summary>
        /// Returns appointments of work records in one list, or in all lists when id_lista is
        /// empty, with the same lavorati filter as dammi_appuntamenti_negozio. Errors are
        /// swallowed.
        /// </summary>
        public DataTable dammi_appuntamenti_lista(string id_lista, int lavorati)
        {
            DataTable returnValue = new DataTable();
            try
            {
                MySqlConnection CNSDB = null;
                CNSDB = new VodaPcConnection.Connessione().connect_master(ip_server);
                String sql = "select  appuntamento.*,contatto_lavorazione.id as idcontatto,contatto_lavorazione.idcentro as idcentro_contatto,contatto_lavorazione.* from";
                sql += " (select a.*,b.stato as stato_gestione,IFNULL(b.lavorato,0) as tipostato_gestione from";
                sql += " crm_appuntamenti as a LEFT JOIN crm_stati_lavorazione as b on a.id_stato_gestione=b.id where a.id>0 ) as appuntamento";
                sql += " JOIN";
                sql += " (select c.*,l.id as idLavorazione,l.idoperatore as idoperatore_lavorazione,l.operatore as operatore_lavorazione,l.id_lista from";
                sql += " contatti as c JOIN (select * from crm_contatti_lavorazione";
                if (!id_lista.Equals(""))
                    sql += " where id_lista='" + id_lista + "'";
                sql += ") as l on (c.id=l.id_contatto AND c.idcentro=idcentro_contatto)) as contatto_lavorazione";
                sql += " on appuntamento.id_lavorazione = contatto_lavorazione.idLavorazione";
                if (lavorati == 0)
                    sql += " where tipostato_gestione=0";
                else if (lavorati > 0)
                    sql += " where tipostato_gestione>0";
                sql += " ORDER BY data_appuntamento asc";

                MySqlDataAdapter CMDLst = new MySqlDataAdapter(sql, CNSDB);
                returnValue.TableName = "APPUNTAMENTI_LISTA";
                CMDLst.Fill(returnValue);
                CNSDB.Close();
            }
            catch (Exception ee)
            {
            }
            return returnValue;
        }

        /// <summary>
        /// Records the outcome of a store appointment on a named store database. It returns the
        /// affected rows, 1 when the statements go through db_utility_pdv, or -1 on any error. With
        /// inLocale, the same update also runs against npuntocassa.crm_appuntamenti on the same
        /// connection; otherwise both versions are handed to db_utility_pdv.insert_sql.
        /// </summary>
        public int salva_gestione_appuntamento_pdv(string idApp, string idcarscar, string idcentro_carscar, string idstato, string note, string idoperatore, string operatore, bool inLocale,string nomedb)
        {
            int ritorna = 0;
            try
            {
                MySqlConnection CNSDB = null;
                CNSDB = new VodaPcConnection.Connessione().connect_shop(ip_server, nomedb);
                MySqlCommand CMDSQL = CNSDB.CreateCommand();
                string sql = "";

                sql = "update crm_appuntamenti set id_carscar = '" + idcarscar + "',idcentro_carscar = '" + idcentro_carscar + "',";
                sql += " id_stato_gestione = '" + idstato + "',note_gestione = '" + note.Replace("'","''") + "',";
                sql += " idoperatore_gestione = '" + idoperatore + "',operatore_gestione = '" + operatore.Replace("'", "''") + "'";
                sql += " where id  = '" + idApp + "'";

                CMDSQL.CommandText = sql;
                ritorna = CMDSQL.ExecuteNonQuery();
                if (inLocale)
                {
                    //scrivo anche su mysql-local
                    String sql1 = sql.Replace("crm_appuntamenti", "npuntocassa.crm_appuntamenti");
                    CMDSQL.CommandText = sql1;
                    ritorna = CMDSQL.ExecuteNonQuery();
                }
                else
                {
                    new AlraLix.zalrovia_pdv.db_utility_pdv().insert_sql(sql, CMDSQL);

                    String sql1 = sql.Replace("crm_appuntamenti", "npuntocassa.crm_appuntamenti");
                    new AlraLix.zalrovia_pdv.db_utility_pdv().insert_sql(sql1, CMDSQL);
                    ritorna = 1;
                }
                CNSDB.Close();
            }
            catch (Exception e)
            {
                ritorna = -1;

            }
            return ritorna;
        }

        /// <summary>
        /// Moves a store appointment to a new date and notes who did it, with the same local or
        /// db_utility_pdv double write and the same -1 on error as salva_gestione_appuntamento_pdv.
        /// </summary>
        public int salva_rinvio_appuntamento_pdv(string idApp,string datanuova, string note, string idoperatore, string operatore, bool inLocale,string nomedb)
        {
            int ritorna = 0;
            try
            {
                MySqlConnection CNSDB = null;
                CNSDB = new VodaPcConnection.Connessione().connect_shop(ip_server,nomedb);
                MySqlCommand CMDSQL = CNSDB.CreateCommand();
                string sql = "";

                sql = "update crm_appuntamenti set data_appuntamento ='" + datanuova + "', note_gestione = '" + note.Replace("'","''") + "',";
                sql += " idoperatore_gestione = '" + idoperatore + "',operatore_gestione = '" + operatore.Replace("'", "''") + "'";
                sql += " where id  = '" + idApp + "'";

                CMDSQL.CommandText = sql;
                ritorna = CMDSQL.ExecuteNonQuery();

                if (inLocale)
                {
                    String sql1 = sql.Replace("crm_appuntamenti", "npuntocassa.crm_appuntamenti");
                    CMDSQL.CommandText = sql1;
                    ritorna = CMDSQL.ExecuteNonQuery();
                }
                else
                {
                    
                    new AlraLix.zalrovia_pdv.db_utility_pdv().insert_sql(sql, CMDSQL);
                    
                    String sql1 = sql.Replace("crm_appuntamenti", "npuntocassa.crm_appuntamenti");
                    new AlraLix.zalrovia_pdv.db_utility_pdv().insert_sql(sql1, CMDSQL);

                    ritorna = 1;
                }
                
                CNSDB.Close();
            }
            catch (Exception e)
            {
                ritorna = -1;

            }
            return ritorna;
        }

        /// <summary>
        /// Returns a contact's sales rows from carscar in a store database, optionally limited by
        /// datadoc and ordered by id. The date bounds are quoted text, so they must match the
        /// stored format.
        /// </summary>
        public DataTable getVenditeCliente(string idcontatto, string idcentro_contatto,string data_dal,string data_al,string nomedb)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_shop(ip_server,nomedb);

                sql = "select * from carscar where idcontatto='" + idcontatto + "' and idcentro_contatto='" + idcentro_contatto + "'";
                if (!data_dal.Equals(""))
                    sql += " and datadoc>='" + data_dal + "'";
                if (!data_al.Equals(""))
                    sql += " and datadoc<='" + data_al + "'";

                sql += " order by id asc;";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns the association store of one contact in one list with its name from daticentri.
        /// A missing store still returns the row, with a null name.
        /// </summary>
        public DataTable getPdv_associazioneContattoLista(string id_lista, string id_contatto, string idcentro_contatto)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "select a.idcentro_associazione, b.nomecentro as centro_associazione from";
                sql += " (select * from liste_contatti_estrazioni where id_lista='"+id_lista+"' and id_contatto='"+id_contatto+"' and idcentro_contatto='"+idcentro_contatto+"') as a left join";
                sql += " daticentri as b on a.idcentro_associazione=b.codpas ";
                sql += "";
                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        

        /// <summary>
        /// Copies each list in elenco_id under the name at the same index in elenco_nomiListeNuove,
        /// so both lists must have the same length. It copies headers and authorizations, replaces
        /// validity dates with dal and al, and copies extraction rows unless duplicaSenzaContatti.
        /// Afterwards, the new headers and authorizations are read back and passed to
        /// scriviSqlInLocale. Criteria rows are not copied.
        /// </summary>
        public void duplica_lista_contatti(List<string> elenco_id, List<string> elenco_nomiListeNuove,string id_operatore, string operatore, bool duplicaSenzaContatti,String dal,String al)
        {
            int idListaNew = -1;
            MySqlConnection connection = null;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                string nome_lista = "";
                string idListaOld = "";
                int idListaNewDa = 0;
                int idListaNewA=0;
                for (int i = 0; i < elenco_id.Count; i++)
                {
                    idListaOld = elenco_id[i];
                    // A null name becomes an empty string.
                    nome_lista = (elenco_nomiListeNuove[i] ?? "").Replace("'", "''");
                
                    string sqlLista = "insert into liste_contatti (nome,data_creazione,id_operatore,operatore,totale_estrazioni,contatti_importati";
                    sqlLista += ",lista_vuota,inserimento_libero, visibile,interno,id_device ) ";
                    sqlLista+="select '"+nome_lista+"',now(),'"+id_operatore+"','"+(operatore ?? "").Replace("'", "''")+"',";
                    // Without contacts, totale_estrazioni and contatti_importati start at 0.
                    // Otherwise they are copied from the source header along with the extraction
                    // rows below.
                    if(duplicaSenzaContatti)
                        sqlLista+="'0','0',";
                    else
                        sqlLista+="totale_estrazioni,contatti_importati,";
                    sqlLista+="lista_vuota,inserimento_libero,visibile,interno,id_device from liste_contatti where id='"+idListaOld+"'; select last_insert_id(); ";
                    MySqlCommand cmd = new MySqlCommand(sqlLista, connection);
                    idListaNew = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                    // idListaNewDa keeps the first new id and idListaNewA the last, marking the id
                    // range that is read back after the loop.
                    if (idListaNewDa == 0)
                        idListaNewDa = idListaNew;
                    idListaNewA = idListaNew;

                    // duplico le configurazione della lista
                    string sql1 = "insert into liste_contatti_config_pdvoperatori(idLista,lista,idcentri_abilitati,idoperatori_abilitati,centri_abilitati,operatori_abilitati,tipo_autorizzazione,aut_valida_dal,aut_valida_al)";
                    sql1 = sql1+"select '" + idListaNew.ToString() + "','"+nome_lista+"',idcentri_abilitati,idoperatori_abilitati,centri_abilitati,operatori_abilitati,tipo_autorizzazione";
                    // An empty dal or al writes null, making the copied authorization open-ended
                    // on that side; other values are written as quoted text.
                    if (dal.Equals(""))
                        sql1+=",null";
                    else
                        sql1+=",'"+dal+"'";
                    if (al.Equals(""))
                        sql1+=",null";
                    else
                        sql1+=",'"+al+"'";
            	    sql1+=" from liste_contatti_config_pdvoperatori where idLista='" + idListaOld + "'";
                    MySqlCommand cmd1 = new MySqlCommand(sql1, connection);
                    cmd1.ExecuteScalar();



                    if (!duplicaSenzaContatti)
                    {
                        string sql2 = "insert into liste_contatti_estrazioni(id_lista,id_contatto,idcentro_contatto,num_tel,importato_dafile,idcentro_associazione, id_operatore_associazione, operatore_associazione)";
                        sql2 = sql2 + "select '" + idListaNew.ToString() + "',id_contatto,idcentro_contatto,num_tel,importato_dafile,idcentro_associazione,id_operatore_associazione,operatore_associazione";
                        sql2 = sql2 + " from liste_contatti_estrazioni where id_lista='" + idListaOld + "'";
                        MySqlCommand cmd2 = new MySqlCommand(sql2, connection);
                        cmd2.ExecuteScalar();
                    }
                }

               // Reading back every id between the first and last new id assumes they form a
               // contiguous range; a list inserted by another session in between would be included
               // too.
               if(idListaNewDa>0)
                {
                    //da mysql estraggo il dettaglio dei record appena inseriti per l'insert su shop mirror
                    string sql2 = "select * from liste_contatti where id>=" + idListaNewDa.ToString() + " and id<=" + idListaNewA.ToString();
                    DataTable filtrata = new DataTable();

                    MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql2, connection);
                    Comunicazione.Fill(filtrata);
                    // crea_insert_datatable turns the rows just read into insert statements for
                    // scriviSqlInLocale, so the passed-on rows carry the same ids as on master.
                    List<string> sqLs = new Statement().crea_insert_datatable(filtrata, "liste_contatti");
                    
                    foreach (string parSql in sqLs)
                    {
                        new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(parSql);
                    }

                    //configurazioni
                    //da mysql estraggo il dettaglio dei record appena inseriti per l'insert su shop mirror
                    string _sql2 = "select * from liste_contatti_config_pdvoperatori where idLista>=" + idListaNewDa.ToString() + " and idLista<=" + idListaNewA.ToString();
                    DataTable _filtrata = new DataTable();

                    MySqlDataAdapter _Comunicazione = new MySqlDataAdapter(_sql2, connection);
                    _Comunicazione.Fill(_filtrata);
                    List<string> _sqLs = new Statement().crea_insert_datatable(_filtrata, "liste_contatti_config_pdvoperatori");

                    foreach (string parSql in _sqLs)
                    {
                        new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(parSql);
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
                connection.Dispose();
            }
        }

        /// <summary>
        /// Stores the last contact id handled for one landing-page configuration and returns the
        /// affected-row count.
        /// </summary>
        public int salva_lastID_contatto_landingpage(int idContatto, string idConfig_lista)
        {
            MySqlConnection connection = null;
            int righe_mod = 0;
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "update config_landingpage set last_id_contatto='" + idContatto.ToString() + "' where id='" + idConfig_lista + "'";
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                righe_mod = cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Dispose();
            }
            return righe_mod;
        }

        /// <summary>
        /// Returns every landing-page row.
        /// </summary>
        public DataTable get_landigpages()
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select * from landingpage";
                sql = sql ?? "";

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

        /// <summary>
        /// Returns the contacts acquired through one landing page, newest first, with the page
        /// title. id_landing is matched to landingpage.id_wordpress, and contacts missing from
        /// contatti are dropped by the inner join.
        /// </summary>
        public DataTable get_contatti_landigpages(string id_wordpress)
        {
            MySqlConnection connection = null;
            DataTable filtrata = new DataTable();
            string sql = "";
            try
            {
                connection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select l1.tipologia,l1.data_acquisizione, titolo,c.nome,c.cognome,c.cellulare,c.email,c.id as id_contatto,c.idcentro as idcentro_contatto from (select * from landingpage_contatti where id_landing='"+id_wordpress+"') as l1 join landingpage as l2 on l1.id_landing=l2.id_wordpress";
                sql += " join contatti as c on idcontatto = c.id and idcentro_contatto = c.idcentro order by data_acquisizione desc";
                sql = sql ?? "";

                MySqlDataAdapter Comunicazione = new MySqlDataAdapter(sql, connection);
                filtrata.Locale = System.Globalization.CultureInfo.InvariantCulture;
                Comunicazione.Fill(filtrata);
                Comunicazione.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                connection.Close();
            }

            return filtrata;
        }

    }
}
