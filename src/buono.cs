/*
 * Manages voucher configurations. Rows live in the configurazione_buoni table of a master database
 * reached through ip_server, and copies are kept in each selected shop's local database. Each
 * public method opens its own master connection with Connessione.connect_master, writes any
 * exception message to standard error and rethrows it, and closes the connection in finally.
 * Create, delete and deactivate first run their SQL on the master, then send SQL to every selected
 * shop id through DB_Utility.scriviSqlInLocale. The other methods only read: they list
 * configurations, promotions and sub-promotions, and check whether vouchers were already generated
 * in shop databases.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using VodaPcConnection;
using MySql.Data.MySqlClient;
using System.Data;

namespace AlraLix
{
    public class buono
    {
        private string ip_server { get; set; }
        private DataTable elenco_negozi { get; set; } //negozio attivi
        /// <summary>
        /// Every shop-side write and shop database lookup in this class uses this table rather than
        /// elenco_negozi, so shop ids are resolved against it.
        /// </summary>
        private DataTable elenco_negozi_tutti { get; set; } //negozi cancellati o no

        public buono(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Turns null into an empty string and otherwise escapes the value with
        /// MySqlHelper.EscapeString. The result is meant to go inside single-quoted SQL literals,
        /// as the delete and deactivate methods use it.
        /// </summary>
        private static string escape_sql(string valore)
        {
            return valore == null ? "" : MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// Ritorna la configurazione dei buoni tutti o con filtri
        /// </summary>
        /// <param name="attivo_dal"></param>
        /// <param name="attivo_al"></param>
        /// <param name="id_centri_selezionati"></param>
        /// <returns></returns>
        public DataTable dammi_configurazione_buoni(DateTime? attivo_dal, DateTime? attivo_al, List<int> id_centri_selezionati)
        {
            // Builds a SELECT whose WHERE clause depends on which filters are given. With no
            // filter at all, it lists only configurations still active today.
            DataTable dt_buoni = new DataTable();
            string sql = "";
            MySqlConnection conn_locale = null;
            try
            {
                Connessione cc_master = new Connessione();
                conn_locale = cc_master.connect_master(ip_server);
                MySqlCommand commToExecute = conn_locale.CreateCommand();

                string dal = "";
                // Dates are written as yyyyMMdd and appended without quotes. An empty string
                // stands for an absent filter in the checks below.
                if (attivo_dal != null) { dal = attivo_dal.Value.ToString("yyyyMMdd"); }

                string al = "";
                if (attivo_al != null) { al = attivo_al.Value.ToString("yyyyMMdd"); }

                sql = "select * from configurazione_buoni ";
                // id_centri_selezionati is read through Count, so callers must pass a list,
                // possibly empty, rather than null.
                if ((!dal.Equals("")) || (!al.Equals(""))||(id_centri_selezionati.Count>0))
                {
                    sql += " where ";
                    if (!dal.Equals(""))
                    {
                        // With only dal given, a configuration must start on or after dal and must
                        // not end before it. An open end (attivo_al null) counts as not ending.
                        sql += " (attivo_dal>=" + dal + " and (attivo_al>=" + dal + " or attivo_al is null) ) ";
                    }

                    if (!al.Equals(""))
                    {
                        // Each clause adds " and " only when an earlier clause was written, so any
                        // mix of the three filters still gives valid SQL.
                        if (!dal.Equals("")) { sql += " and "; }
                        sql += " (attivo_al<=" + al + " or attivo_al is null) ";
                    }

                    if (id_centri_selezionati.Count > 0) {
                        if ((!dal.Equals("")) || ((!al.Equals("")))) { sql += " and "; }
                        sql+=" ( ";
                        for(int z=0;z<id_centri_selezionati.Count;z++){
                            // pdv_abilitati is a semicolon-terminated list such as "3;7;12;", the
                            // form crea_configurazione_buono builds. The two patterns match an id
                            // at the start or after a semicolon. So for id 7, "3;7;" matches but
                            // "17;" does not, because "7;%" needs 7 at the start and "%;7;%" needs
                            // a semicolon before it.
                            sql+=" (pdv_abilitati like '"+id_centri_selezionati[z].ToString() +";%' or pdv_abilitati like '%;"+id_centri_selezionati[z].ToString() +";%') ";
                            // Shops are joined with OR, so a configuration enabled for any one
                            // selected shop is returned.
                            if(z<id_centri_selezionati.Count-1){sql+= " or "; }
                        }
                        sql+=" ) ";
                    }

                }
                else
                {
                    // Compares against today's date, so a configuration whose attivo_al is before
                    // today is hidden. disattiva_configurazione_buono relies on this.
                    sql += " where (attivo_al>=" + DateTime.Now.ToString("yyyyMMdd") + " or attivo_al is null) ";
                }

                MySqlDataAdapter a = new MySqlDataAdapter(sql, conn_locale);
                a.Fill(dt_buoni);
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn_locale.Close();
            }
            return dt_buoni;
        }

        /// <summary>
        /// Funzione per scrivere in tutti i negozi selezionati, con il relativo ip la configurazione del buono selezionato
        /// </summary>
        /// <param name="titolo"></param>
        /// <param name="attivo_dal"></param>
        /// <param name="attivo_al"></param>
        /// <param name="id_centri_selezionati"></param>
        /// <param name="tipo"></param>
        /// <param name="classificazione"></param>
        /// <param name="classificazione_escluse"></param>
        /// <param name="promo_valide"></param>
        /// <param name="promo_escluse"></param>
        /// <param name="cumulabile"></param>
        /// <param name="fidelity"></param>
        /// <param name="valido_dal"></param>
        /// <param name="valido_al"></param>
        /// <param name="tipo_riscossione"></param>
        /// <param name="messaggio_scontrino"></param>
        /// <param name="scontrino"></param>
        /// <param name="controllo_validazione"></param>
        /// <param name="apri_popup"></param>
        /// <returns></returns>
        public bool crea_configurazione_buono(string titolo, DateTime? attivo_dal, DateTime? attivo_al, List<int> id_centri_selezionati, int tipo,
                                            string classificazione, string classificazione_escluse, string promo_valide, string promo_escluse,
                                            bool cumulabile, int fidelity, DateTime? valido_dal, DateTime? valido_al, 
                                            string tipo_riscossione, string messaggio_scontrino, int scontrino, string controllo_validazione,bool apri_popup
                                            )
        {
            // Inserts the configuration on the master, reads back its generated id, then inserts
            // the same row with that id into each selected shop. The method returns true or
            // throws.
            bool esito_scrittura = false;
            MySqlConnection conn_locale = null;
            string sql = "";
            try
            {
                Connessione cc_master = new Connessione();
                conn_locale = cc_master.connect_master(ip_server);
                List<Statement> lista_modifiche = new List<Statement>();

                // Each Statement pairs a value written as text with a column name and a type, and
                // crea_insert turns the list into an INSERT. Optional columns are added only when
                // a value is given, so the insert leaves them out.
                lista_modifiche.Add(new Statement(titolo, "titolo", typeof(string)));

                if (attivo_dal != null)
                {
                    // Dates sent to crea_insert are written as dd-MM-yyyy, unlike the yyyyMMdd
                    // used in the queries of this class.
                    lista_modifiche.Add(new Statement(attivo_dal.Value.ToString("dd-MM-yyyy"), "attivo_dal", typeof(DateTime)));
                }

                if (attivo_al != null)
                {
                    lista_modifiche.Add(new Statement(attivo_al.Value.ToString("dd-MM-yyyy"), "attivo_al", typeof(DateTime)));
                }

                // A negative tipo means no type was chosen, and the column is left out.
                if (tipo >= 0)
                {
                    lista_modifiche.Add(new Statement(tipo + "", "tipo", typeof(int)));
                }

                // For the text filters, an empty string means the column is omitted.
                if (!classificazione.Equals(""))
                {
                    lista_modifiche.Add(new Statement(classificazione, "classificazione", typeof(string)));
                }

                if (!classificazione_escluse.Equals(""))
                {
                    lista_modifiche.Add(new Statement(classificazione_escluse, "classificazione_escluse", typeof(string)));
                }

                if (!promo_valide.Equals(""))
                {
                    lista_modifiche.Add(new Statement(promo_valide, "promo_valide", typeof(string)));
                }

                if (!promo_escluse.Equals(""))
                {
                    lista_modifiche.Add(new Statement(promo_escluse, "promo_escluse", typeof(string)));
                }

                // Concatenating a bool gives "True" or "False". cumulabile and fidelity are
                // written on every insert.
                lista_modifiche.Add(new Statement(cumulabile+"", "cumulabile", typeof(Boolean)));
                lista_modifiche.Add(new Statement(fidelity + "", "fidelity", typeof(int)));

                if (valido_dal != null)
                {
                    lista_modifiche.Add(new Statement(valido_dal.Value.ToString("dd-MM-yyyy"), "valido_dal", typeof(DateTime)));
                }

                if (valido_al != null)
                {
                    lista_modifiche.Add(new Statement(valido_al.Value.ToString("dd-MM-yyyy"), "valido_al", typeof(DateTime)));
                }

                lista_modifiche.Add(new Statement(tipo_riscossione, "tipo_riscossione", typeof(string)));

                if (!messaggio_scontrino.Equals(""))
                {
                    lista_modifiche.Add(new Statement(messaggio_scontrino, "msg", typeof(string)));
                }

                lista_modifiche.Add(new Statement(scontrino + "", "scontrino", typeof(int)));

                if (!controllo_validazione.Equals(""))
                {
                    lista_modifiche.Add(new Statement(controllo_validazione, "controllo_validazione", typeof(string)));
                }

                // Builds "3;7;12;" from ids 3, 7 and 12. Every id, the last included, ends with a
                // semicolon, which is what the LIKE patterns in dammi_configurazione_buoni expect.
                // An empty list leaves pdv_abilitati out.
                string id_pdv_abilitati = "";
                foreach (int id in id_centri_selezionati)
                {
                    id_pdv_abilitati += id + ";";
                }
                if (!id_pdv_abilitati.Equals(""))
                {
                    lista_modifiche.Add(new Statement(id_pdv_abilitati, "pdv_abilitati", typeof(string)));
                }

                lista_modifiche.Add(new Statement(apri_popup + "", "apri_popup", typeof(bool)));

                Statement st_locale = new Statement();
                sql = st_locale.crea_insert("configurazione_buoni", lista_modifiche);

                // Appending last_insert_id() to the same command text runs it on the same
                // connection right after the insert. ExecuteScalar then returns the id just
                // generated by the master.
                sql += ";select last_insert_id();";

                MySqlCommand cmdUltimaInserita = new MySqlCommand(sql, conn_locale);
                string id_configurazione_inserita = cmdUltimaInserita.ExecuteScalar().ToString();
                cmdUltimaInserita.Dispose();

                if (!id_configurazione_inserita.Equals("")) {

                    // The id is added only after the master insert. The first insert therefore
                    // lets the master assign the id, and the shop copy below carries that same id,
                    // so master and shop rows share it.
                    lista_modifiche.Add(new Statement(id_configurazione_inserita, "id", typeof(int)));
                }

                //mi serve l'id per scriverlo anche nei negozi 
                string sql_copia_in_negozi= st_locale.crea_insert("configurazione_buoni", lista_modifiche);
                  
                // Shops are written one at a time in list order, with a new DB_Utility each time.
                // If one write throws, the remaining shops are not written, and the master row
                // already inserted stays in place.
                foreach (int id in id_centri_selezionati)
                {
                    //scrivo in questo negozio
                    new DB_Utility(ip_server, this.elenco_negozi_tutti).scriviSqlInLocale(sql_copia_in_negozi, id.ToString());
                }

                // Reached only after the master insert and every shop write have succeeded.
                esito_scrittura = true;
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn_locale.Close();
            }
            return esito_scrittura;
        }

        /// <summary>
        /// Returns promotions with target 0 and visibile 'SI' that touch the requested period,
        /// newest start first, as id_promo and titolo_promo columns.
        /// </summary>
        public DataTable dammi_promozioni(DateTime? data_dal,DateTime? data_al) {
            MySqlConnection conn = null;
            DataTable promozioni = new DataTable();
            string sql = "";

            try {
                Connessione cc_master = new Connessione();
                conn = cc_master.connect_master(ip_server);

                sql = "select id as id_promo,titolo as titolo_promo from premi where target=0 and visibile='SI' and ( ";

                // Without data_dal, today is used, so the query always has at least the first date
                // branch.
                if (!data_dal.HasValue) { data_dal = DateTime.Now.Date; }
                // The date branches are grouped, so rows need target=0 and visibile='SI' and at
                // least one of the date branches.
                sql += " (data_dal<='" + data_dal.Value.ToString("yyyyMMdd") + "' and data_al>='" + data_dal.Value.ToString("yyyyMMdd") + "') ";
                // This branch adds promotions running on the data_al day itself. For example, a
                // promotion that ends before data_dal but includes data_al is caught only here.
                if (data_al.HasValue)
                {
                    sql += " or (data_dal<='" + data_al.Value.ToString("yyyyMMdd") + "' and data_al>='" + data_al.Value.ToString("yyyyMMdd") + "') ";
                }
                // Promotions starting on or after data_dal are also included, whatever their end
                // date. With only data_dal set to today, the result is every promotion running
                // today plus every later one.
                sql += " or (data_dal>='" + data_dal.Value.ToString("yyyyMMdd") + "') ) ";

                sql += " order by data_dal DESC;";

                MySqlDataAdapter da = new MySqlDataAdapter(sql,conn);
                // DataTable.Locale sets the culture used for string comparison in Select, sorting
                // and filter expressions on this table. It is set before Fill.
                promozioni.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(promozioni);
                da.Dispose();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn.Close();
            }

            return promozioni;
        }

        /// <summary>
        /// Lists each visible sub-promotion with its parent promotion, newest parent first.
        /// </summary>
        public DataTable dammi_sottopromozioni() {
            MySqlConnection conn = null;
            DataTable sottopromo_con_promo = new DataTable();
            string sql = "";

            try
            {
                Connessione cc_master = new Connessione();
                conn = cc_master.connect_master(ip_server);

                sql = "select id_promo,titolo_promo,id_sottopromo,titolo_sottopromo from ";
                // data_dal is selected in the subquery only so the outer ORDER BY can use it. It
                // is not among the returned columns.
                sql += " (select id as id_promo,titolo as titolo_promo,data_dal from premi where target=0) as promo ";
                // This is an inner join, so a target-0 promotion without any visible sub-promotion
                // does not appear. A promotion with several sub-promotions appears once per
                // sub-promotion.
                sql += "  join (select id as id_sottopromo,titolo as titolo_sottopromo,id_premio from contributo_premio where visibile=1) as sottopromo ";
                sql += " on promo.id_promo=sottopromo.id_premio order by data_dal DESC;";

                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                sottopromo_con_promo.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(sottopromo_con_promo);
                da.Dispose();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn.Close();
            }

            return sottopromo_con_promo;
        }

        /// <summary>
        /// Checks the shops one by one for vouchers whose tipo_promozione equals the configuration
        /// id. It stops at the first shop that has any, and returns false for an empty shop list.
        /// </summary>
        public bool verifica_presenza_buoni_generati(string id_configurazione, List<int> id_centri_selezionati) {
            MySqlConnection conn = null;
            MySqlDataReader dr = null;
            bool buoni_presenti = false;
            string sql="";

            try
            {
                // The configuration id is bound as a parameter. A null id is sent as an empty
                // string.
                sql = "select * from buoni_promozioni where tipo_promozione=@tipo_promozione";

                foreach (int id_magazzino in id_centri_selezionati)
                {
                    // daticentri looks the shop up by id in the all-shops table to get its
                    // database name (nomedb), which connect_shop needs together with ip_server.
                    daticentri dc = new daticentri(this.elenco_negozi_tutti);
                    dc.caricaMagazzinoPercodice(id_magazzino.ToString());
                    conn = new VodaPcConnection.Connessione().connect_shop(ip_server, dc.nomedb);
                    
                    MySqlCommand commToExecute = new MySqlCommand(sql, conn);
                    commToExecute.Parameters.AddWithValue("@tipo_promozione", id_configurazione ?? "");
                    dr = commToExecute.ExecuteReader();
                    // HasRows is enough: only whether a matching voucher exists matters, not how
                    // many there are.
                    if (dr.HasRows) { 
                        buoni_presenti=true;
                        break;
                    }
                    dr.Close();
                }                
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }

            return buoni_presenti;
        }

        /// <summary>
        /// Archives the configuration into configurazione_buoni_eliminati, with the deletion time
        /// and operator, and then deletes it. This runs on the master first and then on each
        /// selected shop.
        /// </summary>
        public bool elimina_configurazione_buono(string id_configurazione, string id_operatore,string operatore, List<int> id_centri_selezionati) {
            MySqlConnection conn_locale = null;
            bool esito_modifica = false;
            string sql = "";

            try {
                Connessione cc_master = new Connessione();
                conn_locale = cc_master.connect_master(ip_server);

                // The INSERT ... SELECT copies the row as it stands in the database the command
                // runs on. Each shop therefore archives its own copy before deleting it.
                sql = "insert into configurazione_buoni_eliminati(id,titolo,attivo_dal,attivo_al,pdv_abilitati,tipo,classificazione,";
                sql += "classificazione_escluse,promo_valide,promo_escluse,cumulabile,fidelity,valido_dal,valido_al,tipo_riscossione,";
                sql += "msg,scontrino,controllo_validazione,apri_popup,data_eliminazione,id_operatore,operatore) ";
                sql += " select ";
                sql+=" id,titolo,attivo_dal,attivo_al,pdv_abilitati,tipo,";
                sql += "classificazione,classificazione_escluse,promo_valide,promo_escluse,cumulabile,fidelity,valido_dal,valido_al,";
                sql += "tipo_riscossione,msg,scontrino,controllo_validazione,apri_popup,now(),'" + escape_sql(id_operatore) + "','" + escape_sql(operatore) + "' ";
                sql += "from configurazione_buoni where id='" + escape_sql(id_configurazione) + "';";

                // Archive and delete go in one command text separated by semicolons. The delete
                // runs after the copy, so the row is read before it is removed.
                sql += "delete from configurazione_buoni where id='" + escape_sql(id_configurazione) + "';";

                MySqlCommand cmdEliminaInserita = new MySqlCommand(sql, conn_locale);
                cmdEliminaInserita.ExecuteNonQuery();
                cmdEliminaInserita.Dispose();
                esito_modifica = true;

                // The exact SQL run on the master is replayed on each shop. Shop rows carry the
                // master id set in crea_configurazione_buono, so the same WHERE id matches there.
                foreach (int id in id_centri_selezionati)
                {
                    new DB_Utility(ip_server, this.elenco_negozi_tutti).scriviSqlInLocale(sql, id.ToString());
                }

            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn_locale.Close();
            }
            return esito_modifica;
        }

        /// <summary>
        /// Solo l'eliminazione logica
        /// </summary>
        /// <param name="id_configurazione"></param>
        /// <param name="id_operatore"></param>
        /// <param name="operatore"></param>
        /// <param name="id_centri_selezionati"></param>
        /// <returns></returns>
        public bool disattiva_configurazione_buono(string id_configurazione, string id_operatore, string operatore, List<int> id_centri_selezionati)
        {
            // Keeps the row and ends its activity by setting attivo_al to yesterday. The operator
            // and time of the change are recorded on the row.
            MySqlConnection conn_locale = null;
            bool esito_modifica = false;
            string sql = "";

            try
            {
                Connessione cc_master = new Connessione();
                conn_locale = cc_master.connect_master(ip_server);

                // Run on day D, this sets attivo_al to D-1. The default listing in
                // dammi_configurazione_buoni needs attivo_al of at least D, so the configuration
                // disappears from it at once.
                DateTime ieri = (DateTime.Now).AddDays(-1);
                sql = "update configurazione_buoni set attivo_al='" + ieri.ToString("yyyyMMdd") + "',";
                sql += "idoperatore_disattivazione='" + escape_sql(id_operatore) + "',operatore_disattivazione='" + escape_sql(operatore) + "',data_disattivazione=now() ";
                sql += " where id='" + escape_sql(id_configurazione) + "';";

                MySqlCommand cmdEliminaInserita = new MySqlCommand(sql, conn_locale);
                cmdEliminaInserita.ExecuteNonQuery();
                cmdEliminaInserita.Dispose();
                esito_modifica = true;

                // The same UPDATE is sent to every selected shop, in order. If a shop write
                // throws, the exception is rethrown, even though esito_modifica was already set.
                foreach (int id in id_centri_selezionati)
                {
                    new DB_Utility(ip_server, this.elenco_negozi_tutti).scriviSqlInLocale(sql, id.ToString());
                }

            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn_locale.Close();
            }
            return esito_modifica;
        }

    }
}
