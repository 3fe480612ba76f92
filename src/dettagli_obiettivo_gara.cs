/*
 * Stores and reads the detail rows of a competition target in gare_obiettivi_dettagli. Inserts go
 * to the master database first, which assigns each row's id through last_insert_id(). The same
 * rows are then rebuilt with that explicit id and handed in one batch to
 * DB_Utility.scriviSqlInLocale with the full shop list, so the copies keep the master's ids. The
 * public fields form one detail record, while the instance's server address and shop tables decide
 * where a list of such records is written. Reads query the master only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlraLix
{
    /// <summary>
    /// Each instance is both a data record (the public fields) and a gateway bound to one master
    /// server. In inserisci_dettagli_obiettivi only the calling instance's connection fields are
    /// used; those of the listed items are ignored.
    /// </summary>
    public class dettagli_obiettivo_gara
    {
        string ip_server = "";
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Stays -1 until an insert succeeds, then holds the id the master assigned.
        /// </summary>
        public int id = -1;
        public int id_obiettivo = -1;
        public string id_target = "";
        public string id_pista = "";
        public string id_servizi = "";
        public string codici_articolo = "";
        public string idgruppo_articolo = "";
        public string idsottogruppo_articolo = "";
        public string idinsieme_articolo = "";
        /// <summary>
        /// If left empty, percentuale_contatti and numero_contatti are left out of the insert so
        /// the table's own default applies. They must not be null, because the insert calls Equals
        /// on them.
        /// </summary>
        public string percentuale_contatti = "";
        public string numero_contatti = "";
        public string obiettivo = "";
        public string tipo_obiettivo_target = "";
        public string tipo_obiettivo_venduto = "";

        public dettagli_obiettivo_gara(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }

        private static string esc(string valore)
        {
            return valore == null ? "" : MySql.Data.MySqlClient.MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// Runs one statement per detail on a single master connection. The mirror batch grows only
        /// for rows that got a positive id and is sent once after the loop, so an exception partway
        /// through leaves the earlier master rows inserted but none mirrored.
        /// </summary>
        public void inserisci_dettagli_obiettivi(List<dettagli_obiettivo_gara> lista_dettagli_obiettivo)
        {
            try
            {
                string sqlstring_locale = "";
                VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
                MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
                MySql.Data.MySqlClient.MySqlCommand Comando = Conn.CreateCommand();

                foreach (dettagli_obiettivo_gara dettaglio in lista_dettagli_obiettivo)
                {
                    // Column names and values are built by the same sequence of conditions. A
                    // column added here must be added at the matching point in the values part and
                    // in the mirror copy below.
                    string sqlstring = "insert into gare_obiettivi_dettagli(id_obiettivo,id_target,id_pista,id_servizi,codici_articolo,idgruppo_articolo,idsottogruppo_articolo,idinsieme_articolo,";
                    if (!dettaglio.percentuale_contatti.Equals(""))
                        sqlstring += "percentuale_contatti,";
                    if (!dettaglio.numero_contatti.Equals(""))
                        sqlstring += "numero_contatti,";
                    sqlstring += "obiettivo,tipo_obiettivo_target,tipo_obiettivo_venduto) ";
                    sqlstring += "values('" + dettaglio.id_obiettivo.ToString() + "','" + esc(dettaglio.id_target) + "','" + esc(dettaglio.id_pista) + "','" + esc(dettaglio.id_servizi) + "',";
                    // Apostrophes are removed from codici_articolo before escaping, e.g. "AB'1" is
                    // stored as "AB1".
                    sqlstring += "'" + esc(dettaglio.codici_articolo.Replace("'","")) + "','" + esc(dettaglio.idgruppo_articolo) + "','" + esc(dettaglio.idsottogruppo_articolo) + "','" + esc(dettaglio.idinsieme_articolo) + "',";
                    if (!dettaglio.percentuale_contatti.Equals(""))
                        sqlstring += "'" + esc(dettaglio.percentuale_contatti) + "',";
                    if (!dettaglio.numero_contatti.Equals(""))
                        sqlstring += "'" + esc(dettaglio.numero_contatti) + "',";
                    sqlstring += "'" + esc(dettaglio.obiettivo) + "','" + esc(dettaglio.tipo_obiettivo_target) + "','" + esc(dettaglio.tipo_obiettivo_venduto) + "'";
                    // Sending the select together with the insert on the same command makes
                    // ExecuteScalar return the new auto-increment id.
                    sqlstring += ");select last_insert_id()";
                    Comando.CommandText = sqlstring;
                    // The generated id is written back into the caller's object, so after the call
                    // each successfully inserted item carries its master id.
                    dettaglio.id = Convert.ToInt32(Comando.ExecuteScalar());
                    if (dettaglio.id > 0)
                    {
                        //scrivo in locale
                        sqlstring_locale += "insert into gare_obiettivi_dettagli(id,id_obiettivo,id_target,id_pista,id_servizi,codici_articolo,idgruppo_articolo,idsottogruppo_articolo,idinsieme_articolo,";
                        if (!dettaglio.percentuale_contatti.Equals(""))
                            sqlstring_locale += "percentuale_contatti,";
                        if (!dettaglio.numero_contatti.Equals(""))
                            sqlstring_locale += "numero_contatti,";
                        sqlstring_locale += "obiettivo,tipo_obiettivo_target,tipo_obiettivo_venduto) ";
                        // The explicit id makes each mirror row match the master row instead of
                        // getting its own auto-increment value.
                        sqlstring_locale += "values('" + dettaglio.id.ToString() + "','" + dettaglio.id_obiettivo.ToString() + "','" + esc(dettaglio.id_target) + "','" + esc(dettaglio.id_pista) + "','" + esc(dettaglio.id_servizi) + "',";
                        sqlstring_locale += "'" + esc(dettaglio.codici_articolo.Replace("'", "")) + "','" + esc(dettaglio.idgruppo_articolo) + "','" + esc(dettaglio.idsottogruppo_articolo) + "','" + esc(dettaglio.idinsieme_articolo) + "',";
                        if (!dettaglio.percentuale_contatti.Equals(""))
                            sqlstring_locale += "'" + esc(dettaglio.percentuale_contatti) + "',";
                        if (!dettaglio.numero_contatti.Equals(""))
                            sqlstring_locale += "'" + esc(dettaglio.numero_contatti) + "',";
                        sqlstring_locale += "'" + esc(dettaglio.obiettivo) + "','" + esc(dettaglio.tipo_obiettivo_target) + "','" + esc(dettaglio.tipo_obiettivo_venduto) + "');";
                    }
                }
                // An empty list, or one where no insert succeeded, leaves the batch empty and
                // nothing is sent.
                if (!sqlstring_locale.Equals(""))
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sqlstring_locale);
                }
                //chiudo le connessioni
                Conn.Close();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Parameterised lookup of all detail rows for one target id on the master.
        /// </summary>
        public DataTable dammi_dettagli_obiettivi_gara(string idObiettivo)
        {
            DataTable Table = new DataTable();
            VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
            MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
            string sqlstring = "select * from gare_obiettivi_dettagli where id_obiettivo=@idObiettivo ";
            MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sqlstring, Conn);
            da.SelectCommand.Parameters.AddWithValue("@idObiettivo", idObiettivo);
            da.Fill(Table);
            Conn.Close();
            return Table;
        }
        /// <summary>
        /// Runs the given SQL text unchanged on the master and returns whatever it selects. The
        /// caller builds the whole query.
        /// </summary>
        public DataTable dammi_dettagli_obiettivi_gara_completo(string query)
        {
            DataTable Table = new DataTable();
            VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
            MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
            MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(query, Conn);
            da.Fill(Table);
            Conn.Close();
            return Table;
        }
    }
}
