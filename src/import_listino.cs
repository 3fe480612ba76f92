/*
 * Reads, imports, edits and deletes price lists and their import templates in a MySQL master
 * database. Each method opens its own connection to the server in ip_server, and the instance
 * fields (header values, template and detail rows) act as the shared state that the write methods
 * send out and that caricaListino fills back in. The import methods write the template, its column
 * mappings, the list header and every detail row inside one transaction, chaining the generated
 * ids from one insert to the next. Only after the commit and close do they hand the executed
 * statements to DB_Utility, together with the list of active shops, for replay. Search methods
 * read both the current tables and the matching _old archive tables, and cancellaListino moves the
 * latest archived list of the same type back into the current tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Globalization;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Holds one price list (header fields, its import template and its detail rows) plus the
    /// server address and shop table needed to read and write it.
    /// </summary>
    public class import_listino
    {
        /// <summary>
        /// Server address passed to every Connessione().connect_master call and to every DB_Utility
        /// and articolo this class creates.
        /// </summary>
        string ip_server = "";

        /// <summary>
        /// Key of the listino row; caricaListino, modificaListino and cancellaListino select or
        /// delete by this value, so it must be set first.
        /// </summary>
        public long id = 0;
        public string nome = "";
        public string dal = "";
        public string visibile = "";
        public string ordinabile = "";
        public string tipo = "";
        public long id_template = 0;

        /// <summary>
        /// Template whose header and dettagli rows are written by the import methods; in
        /// importaListinoModificaTemplate its id must point to an existing tabella_template_import
        /// row.
        /// </summary>
        public template template = new template();

        /// <summary>
        /// Detail rows inserted into dett_listino by the import methods; each one gets its idList
        /// overwritten with the new list id before its insert.
        /// </summary>
        public List<dettaglio_listino> dettagli = new List<dettaglio_listino>();

        /// <summary>
        /// Table of active shops handed on unchanged to DB_Utility and articolo; this class never
        /// reads it itself.
        /// </summary>
        public DataTable elenco_negozi = null;

        public import_listino(string ip_serv,DataTable elenco_negozi_attivi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
        }

        /// <summary>
        /// Returns an empty string for null, so the import statements write '' rather than failing;
        /// other text is passed through MySqlHelper.EscapeString before it is placed between single
        /// quotes.
        /// </summary>
        private static string testoSql(string valore)
        {
            return valore == null ? "" : MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// Builds one SELECT by appending optional filters to "where 1=1", so every filter can
        /// begin with "and". Empty strings skip their filter, and a visibility of "TUTTI" skips it
        /// too. Errors are only written to stderr, and the table comes back empty or partly filled.
        /// </summary>
        public DataTable cercaListini(string strNome,string strDa,string strVis,string ordin,bool solo_in_vigore)
        {
            MySqlConnection cn = null;
            DataTable Tabella = new DataTable();
            string strsql = "";
            try
            {
                cn = new Connessione().connect_master(ip_server);
                strsql = "select * from (select * from listino ";
                // With solo_in_vigore false, archived lists from listino_old are merged in; UNION
                // also drops rows that are identical in both tables.
                if(!solo_in_vigore)
                    strsql += " union select * from listino_old ";

                strsql+=") as listino";
                strsql += " where 1=1 ";
                if (solo_in_vigore)
                {
                    // Keeps, for each tipo, only the list with the highest id among those both
                    // visible and orderable, and drops lists with an empty name. For example, with
                    // ids 4 and 9 of the same tipo, only 9 is returned.
                    strsql += " and nome<>'' and id in(select max(id) from listino where visibile='SI' and ordinabile='SI' group by tipo)";
                }
                
                if (!strNome.Equals(""))
                {
                    // The parameter is bound further down as "%" + strNome + "%", so "abc" matches
                    // any name that contains abc.
                    strsql += " and nome like @nome";
                }
                if (!strDa.Equals(""))
                {
                    // strDa is bound as given and compared as text or a date by MySQL, so it must
                    // be in a form the dal column accepts.
                    strsql += " and dal>=@dal ";
                }
                if (!strVis.Equals("") && !strVis.Equals("TUTTI"))
                {
                    strsql += " and  visibile=@visibile";
                }
                if (!ordin.Equals(""))
                {
                    strsql += " and ordinabile=@ordinabile";
                }
                strsql += " order by dal desc ";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, cn);
                // These conditions must match the filters appended above one for one; a
                // placeholder left in the SQL without a bound value makes Fill fail.
                if (!strNome.Equals(""))
                    da.SelectCommand.Parameters.AddWithValue("@nome", "%" + strNome + "%");
                if (!strDa.Equals(""))
                    da.SelectCommand.Parameters.AddWithValue("@dal", strDa);
                if (!strVis.Equals("") && !strVis.Equals("TUTTI"))
                    da.SelectCommand.Parameters.AddWithValue("@visibile", strVis);
                if (!ordin.Equals(""))
                    da.SelectCommand.Parameters.AddWithValue("@ordinabile", ordin);
                Tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(Tabella);
                da.Dispose();
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);

            }
            finally
            {
                cn.Close();

            }
            return Tabella;
        }

        /// <summary>
        /// Returns the dett_listino rows of one list, falling back to dett_listino_old when the
        /// current table has none, so details of archived lists are found too. Errors are logged
        /// and an empty table is returned.
        /// </summary>
        public DataTable cercaDettagliListini(string strId_list)
        {
            MySqlConnection cn = null;
            DataTable Tabella = new DataTable();
            string strsql = "";
            try
            {
                cn = new Connessione().connect_master(ip_server);
                strsql = "Select * from dett_listino where idList=@idList";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, cn);
                da.SelectCommand.Parameters.AddWithValue("@idList", strId_list);
                Tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(Tabella);

                // The second Fill reuses the same adapter and its @idList parameter, appending to
                // the already empty table.
                if (Tabella.Rows.Count == 0)
                {
                    strsql = "Select * from dett_listino_old where idList=@idList";
                    da.SelectCommand.CommandText = strsql;
                    Tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    da.Fill(Tabella);
                }
                da.Dispose();

            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);

            }
            finally
            {
                cn.Close();

            }
            return Tabella;
        }

        /// <summary>
        /// With an empty id, returns id and name of every template ordered by name, the shape a
        /// picker needs; otherwise returns every column of that one template. Unlike the search
        /// methods, errors are rethrown after logging.
        /// </summary>
        public DataTable getTemplate(string strIdT)
        {
            MySqlConnection cn = null;
            DataTable Tabella = new DataTable();
            string strsql = "";
            try
            {
                cn = new Connessione().connect_master(ip_server);
                strsql = "Select id,nome_template from tabella_template_import order by nome_template";
                if(!strIdT.Equals(""))
                {
                    strsql = "Select * from tabella_template_import where id=@id";
                }
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, cn);
                if (!strIdT.Equals(""))
                    da.SelectCommand.Parameters.AddWithValue("@id", strIdT);
                Tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(Tabella);
                da.Dispose();
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);
                throw e1;

            }
            finally
            {
                cn.Close();

            }
            return Tabella;
        }

        /// <summary>
        /// Returns the column-mapping rows (colonna_file, campo_tabella, visibile_centro) stored
        /// for one template id.
        /// </summary>
        public DataTable getDettaglioTemplate(string strIdT)
        {
            MySqlConnection cn = null;
            DataTable Tabella = new DataTable();
            string strsql = "";
            try
            {
                cn = new Connessione().connect_master(ip_server);
                strsql = "Select * from tabella_template_import_dettaglio where idtemplate=@idtemplate";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, cn);
                da.SelectCommand.Parameters.AddWithValue("@idtemplate", strIdT);
                Tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(Tabella);
                da.Dispose();
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);
                throw e1;

            }
            finally
            {
                cn.Close();

            }
            return Tabella;
        }

        /// <summary>
        /// SHOW COLUMNS yields one row per dett_listino column, with its name in the Field column
        /// and its type and key data in the other columns.
        /// </summary>
        public DataTable getCampiTabella()
        {
            MySqlConnection cn = null;
            DataTable Tabella = new DataTable();
            string strsql = "";
            try
            {
                cn = new Connessione().connect_master(ip_server);
                strsql = "SHOW COLUMNS FROM dett_listino";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, cn);
                Tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(Tabella);
                da.Dispose();
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);
                throw e1;

            }
            finally
            {
                cn.Close();

            }
            return Tabella;
        }

        /// <summary>
        /// Creates a new template and a new list in one transaction, in a fixed order: template,
        /// its mappings, list header, detail rows. Each step needs the id made by the one before
        /// it. Any failure rolls everything back and rethrows. Only on success are the collected
        /// statements replayed through DB_Utility.
        /// </summary>
        public void importaListino()
        {
            MySqlConnection cn = null;
            string strsql = "";
            string idt = "";
            int res=0;
            Boolean esitoOp = false;
            MySqlTransaction tr = null;

            // Records each statement in the order it was executed, so the replay later runs the
            // inserts in the same order.
            List<string> sql_locale = new List<string>();

            try
            {
                cn = new Connessione().connect_master(ip_server);
                
                tr = cn.BeginTransaction();
                // The trailing "select last_insert_id()" makes ExecuteScalar return the
                // auto-increment id of the template just inserted, in the same round trip.
                strsql = "insert into tabella_template_import(nome_template,update_prezzi) values ('" + testoSql(template.nome_template) + "','"+template.update_prezzi.ToString()+"'); select last_insert_id()";
                MySqlCommand cmd = new MySqlCommand(strsql, cn);
                idt = cmd.ExecuteScalar().ToString();
                // A value of zero or less means no template id came back; it is turned into an
                // exception so the catch block rolls back.
                if (int.Parse(idt) > 0)
                {
                    // The template insert is recorded only once its id is known to be valid, which
                    // keeps the replay list limited to committed work.
                    sql_locale.Add(strsql);

                    foreach (dettaglio_template dt in template.dettagli)
                    {
                        dt.idtemplate = long.Parse(idt);
                        cmd.CommandText = "insert into tabella_template_import_dettaglio(idtemplate,colonna_file,campo_tabella,visibile_centro) values ('"
                            + dt.idtemplate.ToString() + "','" + testoSql(dt.colonna_file) + "','" + testoSql(dt.campo_tabella) + "','" + dt.visibile_centro.ToString() + "')";
                        res = cmd.ExecuteNonQuery();
                        sql_locale.Add(cmd.CommandText);
                    }

                    string id = "";
                    // The list header links to the new template through idt, and its own new id
                    // comes back the same way as the template's did.
                    cmd.CommandText = "insert into listino(nome,dal,visibile,ordinabile,tipo,id_template) values ('" + testoSql(nome)
                        + "','" + testoSql(dal) + "','" + testoSql(visibile) + "','" + testoSql(ordinabile) + "','" + testoSql(tipo) +"','" + idt+ "'); select last_insert_id()";
                    id = cmd.ExecuteScalar().ToString();
                    sql_locale.Add(cmd.CommandText);

                    foreach (dettaglio_listino dl in dettagli)
                    {
                        dl.idList = long.Parse(id);
                        // Codes have their apostrophes removed before escaping. Numeric values are
                        // formatted with the current culture and then have commas turned into
                        // dots, so a price of 12,5 under a comma-decimal culture is written as
                        // '12.5'.
                        cmd.CommandText = "insert into dett_listino(idList,descrizione,codice_kit,codice_prodotto,codice_ean,prezzo_ivato,prezzo_no_iva,sconto,prezzo_dealer_no_iva,iva,sconto2,sconto_cassa,prezzo_dealer_finale,fascia_punti,commissione,punti_anticipabili) values ('"
                            + dl.idList.ToString() + "','" + testoSql(dl.descrizione) + "','" + testoSql(dl.codice_kit.Replace("'","")) + "','" + testoSql(dl.codice_prodotto.Replace("'","")) +
                            "','" + testoSql(dl.codice_ean.Replace("'", "")) + "','" + dl.prezzo_ivato.ToString().Replace(",",".") + "','" + dl.prezzo_no_iva.ToString().Replace(",", ".") + "','" + dl.sconto.ToString().Replace(",", ".") +
                            "','" + dl.prezzo_dealer_no_iva.ToString().Replace(",", ".") + "','" + testoSql(dl.iva) + "','" + dl.sconto2.ToString().Replace(",", ".") + "','" + dl.sconto_cassa.ToString().Replace(",", ".") +
                            "','" + dl.prezzo_dealer_finale.ToString().Replace(",", ".") + "','" + testoSql(dl.fascia_punti) + "','" + dl.commissione.ToString().Replace(",", ".")+ "','"+testoSql(dl.punti_anticipabili)+"')";
                        res = cmd.ExecuteNonQuery();
                        sql_locale.Add(cmd.CommandText);
                        articolo art = new articolo(ip_server, elenco_negozi, elenco_negozi);
                        // When the template asks for price updates, the shop article whose codice
                        // matches the product code takes the VAT-inclusive list price. The
                        // articolo helper is then asked to clear that article's e-commerce log
                        // entry.
                        if (template.update_prezzi == 1)
                        {
                            cmd.CommandText = "update articolo set prezzo='" + dl.prezzo_ivato.ToString().Replace(",", ".") + "' where codice='" + testoSql(dl.codice_prodotto.Replace("'", "")) + "'";
                            res = cmd.ExecuteNonQuery();
                            sql_locale.Add(cmd.CommandText);
                            art.elimina_log_ecommerce_Articolo(dl.codice_prodotto.Replace("'", ""));
                        }

                    }
                }
                else
                {
                    throw new Exception("Errore generico importazione!");
                }

                tr.Commit();
                cmd.Dispose();
                esitoOp = true;
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);
                // Rollback undoes every insert and update done on this connection since
                // BeginTransaction.
                tr.Rollback();
                throw e1;

            }
            finally
            {
                cn.Close();

            }
            // Replay happens only after commit and close, so nothing is sent out for an import
            // that was rolled back.
            if (esitoOp)
            {
                DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
                foreach (string key in sql_locale)
                {
                    dbu.scriviInSql(key);
                }
            }
        }

        /// <summary>
        /// Same flow as importaListino, but it reuses the template whose id is in template.id. It
        /// updates that template's update_prezzi, deletes its mappings, inserts the current ones
        /// again, then adds a new list header and detail rows that point to it. No articolo prices
        /// are changed here, whatever update_prezzi holds.
        /// </summary>
        public void importaListinoModificaTemplate()
        {
            MySqlConnection cn = null;
            string strsql = "";
            string idt = "";
            int res = 0;
            Boolean esitoOp = false;
            MySqlTransaction tr = null;

            List<string> sql_locale = new List<string>();

            try
            {

                cn = new Connessione().connect_master(ip_server);
                tr = cn.BeginTransaction();

                strsql = "update tabella_template_import set update_prezzi='" + template.update_prezzi.ToString() + "' where id=" + this.template.id.ToString();
                MySqlCommand cmd = new MySqlCommand(strsql, cn);
                res = cmd.ExecuteNonQuery();
                sql_locale.Add(strsql);

                // Deleting all mappings before inserting the new set makes the stored mappings
                // match template.dettagli exactly, with no stale or duplicate rows.
                strsql = "delete from tabella_template_import_dettaglio where idtemplate=" + this.template.id.ToString();
                cmd.CommandText = strsql;
                res = cmd.ExecuteNonQuery();
                sql_locale.Add(strsql);

                foreach (dettaglio_template dt in template.dettagli)
                {
                    dt.idtemplate = this.template.id;
                    cmd.CommandText = "insert into tabella_template_import_dettaglio(idtemplate,colonna_file,campo_tabella,visibile_centro) values ('"
                        + dt.idtemplate.ToString() + "','" + testoSql(dt.colonna_file) + "','" + testoSql(dt.campo_tabella) + "','" + dt.visibile_centro.ToString() + "')";
                    res = cmd.ExecuteNonQuery();
                    sql_locale.Add(cmd.CommandText);
                }

                string id = "";
                // The header takes the existing template id directly, since no template row is
                // created in this method.
                cmd.CommandText = "insert into listino(nome,dal,visibile,ordinabile,tipo,id_template) values ('" + testoSql(nome)
                    + "','" + testoSql(dal) + "','" + testoSql(visibile) + "','" + testoSql(ordinabile) + "','" + testoSql(tipo) + "','" + this.template.id.ToString() + "'); select last_insert_id()";
                id = cmd.ExecuteScalar().ToString();
                sql_locale.Add(cmd.CommandText);

                foreach (dettaglio_listino dl in dettagli)
                {
                    dl.idList = long.Parse(id);
                    cmd.CommandText = "insert into dett_listino(idList,descrizione,codice_kit,codice_prodotto,codice_ean,prezzo_ivato,prezzo_no_iva,sconto,prezzo_dealer_no_iva,iva,sconto2,sconto_cassa,prezzo_dealer_finale,fascia_punti,commissione,punti_anticipabili) values ('"
                        + dl.idList.ToString() + "','" + testoSql(dl.descrizione) + "','" + testoSql(dl.codice_kit.Replace("'", "")) + "','" + testoSql(dl.codice_prodotto.Replace("'", "")) +
                        "','" + testoSql(dl.codice_ean.Replace("'", "")) + "','" + dl.prezzo_ivato.ToString().Replace(",", ".") + "','" + dl.prezzo_no_iva.ToString().Replace(",", ".") + "','" + dl.sconto.ToString().Replace(",", ".") +
                        "','" + dl.prezzo_dealer_no_iva.ToString().Replace(",", ".") + "','" + testoSql(dl.iva) + "','" + dl.sconto2.ToString().Replace(",", ".") + "','" + dl.sconto_cassa.ToString().Replace(",", ".") +
                        "','" + dl.prezzo_dealer_finale.ToString().Replace(",", ".") + "','" + testoSql(dl.fascia_punti) + "','" + dl.commissione.ToString().Replace(",", ".") + "','" + testoSql(dl.punti_anticipabili) + "')";
                    res = cmd.ExecuteNonQuery();
                    sql_locale.Add(cmd.CommandText);
                }

                tr.Commit();
                cmd.Dispose();
                esitoOp = true;
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);
                tr.Rollback();
                throw e1;

            }
            finally
            {
                cn.Close();

            }
            if (esitoOp)
            {
                DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
                foreach (string key in sql_locale)
                {
                    dbu.scriviInSql(key);
                }
            }
        }

        /// <summary>
        /// Builds the rows for a visibility selector: "TUTTI" first when tutti is true, then "SI"
        /// and "NO". Both columns hold the same text, and "TUTTI" is the value cercaListini treats
        /// as no visibility filter.
        /// </summary>
        public DataTable caricaVisibile(Boolean tutti)
        {
            DataTable valori = new DataTable();
            try
            {
                valori.Columns.Add("vis");
                valori.Columns.Add("visibile");
                DataRow riga;
                if (tutti)
                {
                    riga = valori.NewRow();
                    riga["vis"] = "TUTTI";
                    riga["visibile"] = "TUTTI";
                    valori.Rows.Add(riga);
                }
                riga = valori.NewRow();
                riga["vis"] = "SI";
                riga["visibile"] = "SI";
                valori.Rows.Add(riga);

                riga = valori.NewRow();
                riga["vis"] = "NO";
                riga["visibile"] = "NO";
                valori.Rows.Add(riga);
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);

            }
            return valori;
        }

        /// <summary>
        /// Fills this instance from the database for the list in id: header fields, its template
        /// with mappings, and its dett_listino rows. The inner join means a list whose template row
        /// is gone returns no row. In that case the fields are left unchanged and no error is
        /// raised.
        /// </summary>
        public void caricaListino()
        {
            MySqlConnection cn = null;
            string strsql = "";
            try
            {
                cn = new Connessione().connect_master(ip_server);
                strsql = "Select listino.*,tabella_template_import.nome_template,tabella_template_import.update_prezzi from listino inner join tabella_template_import on tabella_template_import.id=listino.id_template where listino.id=" + id.ToString();
                MySqlDataAdapter ad = new MySqlDataAdapter(strsql, cn);
                DataTable tmp = new DataTable();
                tmp.Locale = System.Globalization.CultureInfo.InvariantCulture;
                ad.Fill(tmp);
                if (tmp.Rows.Count > 0)
                {
                    nome = tmp.Rows[0]["nome"].ToString();
                    // Reformats the stored date as day/month/four-digit year text, the same text
                    // modificaListino later writes back to dal.
                    dal = DateTime.Parse(tmp.Rows[0]["dal"].ToString()).ToString("dd/MM/yyyy");
                    visibile = tmp.Rows[0]["visibile"].ToString();
                    ordinabile = tmp.Rows[0]["ordinabile"].ToString();
                    tipo = "";
                    id_template = long.Parse(tmp.Rows[0]["id_template"].ToString());

                    template t = new template();
                    t.id = long.Parse(tmp.Rows[0]["id_template"].ToString());
                    t.nome_template = tmp.Rows[0]["nome_template"].ToString();
                    t.update_prezzi = int.Parse(tmp.Rows[0]["update_prezzi"].ToString()); 

                    List<dettaglio_template> td = new List<dettaglio_template>();
                    // The adapter is reused, with a new select command for each query: first the
                    // template mappings, then the list details.
                    ad.SelectCommand = new MySqlCommand("Select * from tabella_template_import_dettaglio where idtemplate="
                        +t.id.ToString(),cn);
                    DataTable tmp_dt = new DataTable();
                    tmp_dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    ad.Fill(tmp_dt);
                    for (int i = 0; i < tmp_dt.Rows.Count; i++)
                    {
                        dettaglio_template ddt = new dettaglio_template();
                        ddt.id = long.Parse(tmp_dt.Rows[i]["id"].ToString());
                        ddt.idtemplate = long.Parse(tmp_dt.Rows[i]["idtemplate"].ToString());
                        ddt.colonna_file = tmp_dt.Rows[i]["colonna_file"].ToString();
                        ddt.campo_tabella = tmp_dt.Rows[i]["campo_tabella"].ToString();
                        ddt.visibile_centro = int.Parse(tmp_dt.Rows[i]["visibile_centro"].ToString());
                        td.Add(ddt);
                    }
                    t.dettagli = td;
                    // Template and dettagli are replaced by newly built objects rather than
                    // cleared and refilled, so lists the caller held before keep their old
                    // contents.
                    template = t;

                    List<dettaglio_listino> dl = new List<dettaglio_listino>();
                    // Only dett_listino is read here, so details of a list that exists only in the
                    // archive tables are not loaded.
                    ad.SelectCommand = new MySqlCommand("Select * from dett_listino where idList=" + id.ToString(), cn);
                    DataTable tmpd = new DataTable();
                    tmpd.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    ad.Fill(tmpd);
                    for (int i = 0; i < tmpd.Rows.Count; i++)
                    {
                        dettaglio_listino dd = new dettaglio_listino();
                        dd.idList = int.Parse(tmpd.Rows[i]["idList"].ToString());
                        dd.descrizione = tmpd.Rows[i]["descrizione"].ToString();
                        dd.codice_kit = tmpd.Rows[i]["codice_kit"].ToString();
                        dd.codice_prodotto = tmpd.Rows[i]["codice_prodotto"].ToString();
                        dd.codice_ean = tmpd.Rows[i]["codice_ean"].ToString();
                        // Each numeric column is turned into text and parsed back as a double, so
                        // a NULL value (empty text) makes the parse throw and stops the whole
                        // load.
                        dd.prezzo_ivato = double.Parse(tmpd.Rows[i]["prezzo_ivato"].ToString());
                        dd.prezzo_no_iva = double.Parse(tmpd.Rows[i]["prezzo_no_iva"].ToString());
                        dd.sconto = double.Parse(tmpd.Rows[i]["sconto"].ToString());
                        dd.prezzo_dealer_no_iva = double.Parse(tmpd.Rows[i]["prezzo_dealer_no_iva"].ToString());
                        dd.iva = tmpd.Rows[i]["iva"].ToString();
                        dd.sconto2 = double.Parse(tmpd.Rows[i]["sconto2"].ToString());
                        dd.sconto_cassa = double.Parse(tmpd.Rows[i]["sconto_cassa"].ToString());
                        dd.prezzo_dealer_finale = double.Parse(tmpd.Rows[i]["prezzo_dealer_finale"].ToString());
                        dd.fascia_punti = tmpd.Rows[i]["fascia_punti"].ToString();
                        dd.commissione = double.Parse(tmpd.Rows[i]["commissione"].ToString());
                        dd.punti_anticipabili = tmpd.Rows[i]["punti_anticipabili"].ToString();
                        dl.Add(dd);
                    }
                    dettagli = dl;
                }
                ad.Dispose();
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);
                throw e1;

            }
            finally
            {
                cn.Close();

            }
        }

        /// <summary>
        /// Rewrites the header fields of the list in id, without a transaction. It returns true
        /// only when MySQL reports at least one affected row, and only then passes the same
        /// statement to scriviSqlInLocale.
        /// </summary>
        public Boolean modificaListino()
        {
            MySqlConnection cn = null;
            string strsql = "";
            int res = 0;
            Boolean esitoOp = false;
            try
            {
                cn = new Connessione().connect_master(ip_server);
                strsql = "update listino set visibile='" + testoSql(visibile) + "',nome='" + testoSql(nome)
                    + "',ordinabile='" + testoSql(ordinabile) + "',dal='" + testoSql(dal) + "',id_template='" + id_template.ToString() + "' where id=" + id.ToString();
                MySqlCommand cmd = new MySqlCommand(strsql, cn);
                res = cmd.ExecuteNonQuery();
                if (res > 0)
                {
                    esitoOp = true;
                }
                cmd.Dispose();
                
            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);
                throw e1;

            }
            finally
            {
                cn.Close();

            }
            if (esitoOp)
            {
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strsql);
            }
            return esitoOp;
        }

        /// <summary>
        /// Deletes the current list of this tipo and puts back the newest archived list of the same
        /// tipo. All steps run in one transaction: copy the archived header and details into the
        /// current tables, remove them from the archive, then delete the list in id and its
        /// details.
        /// </summary>
        public Boolean cancellaListino()
        {
            MySqlConnection cn = null;
            string strsql = "";
            int res = 0;
            Boolean esitoOp = false;
            string sql_locale = "";
            MySqlTransaction tr = null;
            try
            {
                cn = new Connessione().connect_master(ip_server);
                tr = cn.BeginTransaction();
                // Copies, with select *, the archived header whose id is the highest for this
                // tipo; the two tables must therefore have the same column layout.
                strsql = "insert into listino select * from listino_old where tipo=@tipo" +
                        " and id in(select max(id) from listino_old where tipo=@tipo)";
                MySqlCommand cmd = new MySqlCommand(strsql, cn);
                cmd.Parameters.AddWithValue("@tipo", this.tipo);
                res = cmd.ExecuteNonQuery();

                strsql = "insert into dett_listino select * from dett_listino_old where idList in(select max(id) from listino_old where tipo=@tipo)";
                cmd = new MySqlCommand(strsql, cn);
                cmd.Parameters.AddWithValue("@tipo", this.tipo);
                res = cmd.ExecuteNonQuery();

                // Removes from the archive every id now present in listino for this tipo, which
                // includes the row just restored, so it is not kept in both places.
                strsql = "delete from listino_old where id in(select id from listino where tipo=@tipo)";
                cmd = new MySqlCommand(strsql, cn);
                cmd.Parameters.AddWithValue("@tipo", this.tipo);
                res = cmd.ExecuteNonQuery();

                strsql = "delete from dett_listino_old where idlist in(select id from listino where tipo=@tipo)";
                cmd = new MySqlCommand(strsql, cn);
                cmd.Parameters.AddWithValue("@tipo", this.tipo);
                res = cmd.ExecuteNonQuery();

                // The header delete is kept in sql_locale because strsql is overwritten by the
                // details delete on the next line.
                strsql = "delete from listino where id=" + this.id.ToString();
                cmd = new MySqlCommand(strsql, cn);
                res = cmd.ExecuteNonQuery();
                sql_locale = strsql;
                strsql = "delete from dett_listino where idList=" + this.id.ToString();
                cmd = new MySqlCommand(strsql, cn);
                res = cmd.ExecuteNonQuery();

                // The flag is set before Commit, but a failing Commit jumps to the catch block,
                // which rethrows, so the replay below is never reached.
                esitoOp = true;
                tr.Commit();
                cmd.Dispose();

            }
            catch (Exception e1)
            {
                Console.Error.WriteLine(e1.Message);
                tr.Rollback();
                throw e1;

            }
            finally
            {
                cn.Close();

            }
            // Only the two deletes of the list in id are replayed, first the header and then the
            // details; the restore and archive steps are not.
            if (esitoOp)
            {
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql_locale);
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strsql);
            }
            return esitoOp;
        }

    }

}
