/*
 * Reads and writes the article rows of a promotion contribution (articoli_premi) and their
 * per-salvadanaio values (articoli_premi_salvadanai) on the master database reached through
 * Connessione, with one article lookup on a shop database. Most queries are filtered by the
 * instance's id_contributo, so that field must be set before they are called. Instances also act
 * as plain records: the public fields of each list item become one inserted articoli_premi row,
 * and its valori become that row's salvadanaio values. Methods that open their own connection to
 * change data work inside a transaction, and all but inserisciArticoli_solonpuntocassa also hand
 * SQL text to DB_Utility.scriviSqlInLocale.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using VodaPcConnection;

namespace AlraLix
{
    public class articoli_contributi
    {
        /// <summary>
        /// Server address passed to Connessione for every connection this class opens, and to each
        /// DB_Utility it creates.
        /// </summary>
        private string ip_server = "";
        /// <summary>
        /// Name of the shop database used only by getArticolo; it stays empty when the constructor
        /// gets an empty company id or getDBMagazzinoAzienda finds no active row.
        /// </summary>
        private string strDBMag = "";
        /// <summary>
        /// The fields from here to tipo are the values of one articoli_premi row; the insert
        /// methods write most of them to same-named columns, and the rest as clientepda to
        /// cliente_pda, isOpzione to is_opzione, min and max to min_step and max_step, step_titolo
        /// to titolo_step, richiedi_dati to richiedi_sempre_dati and id_articolo_web to
        /// id_articoli_premi_web.
        /// </summary>
        public string codice = "";
        public int id_premio=0;
        public int id_contributo=0;
        public int principale = 0;
        public int imei = 0;
        public int sim = 0;
        public int fatturads = 0;
        public int tel = 0;
        public int clientepda = 0;
        /// <summary>
        /// vendita and da_scaricare start at 1 while the other integer flags start at 0, so a
        /// record built without setting them is inserted with those two columns at 1.
        /// </summary>
        public int vendita = 1;
        public int richiedi_dati = 0;
        public int somma_canone = 0;
        /// <summary>
        /// The formula fields are sent as SQL parameters into the prezzo, sconto and upfront
        /// columns; a null value is sent as an empty string, and the default is the text "0".
        /// </summary>
        public string formula_sconto="0";
        public string formula_upfront="0";
        public int id_premio_target=0;
        public int id_contributo_target=0;
        public int scontrino = 0;
        public int da_scaricare = 1;
        public int premio = 0;
        public string formula_prezzo="0";
        public int prezzo_dinamico = 0;
        public int isOpzione=0;
        public int step=0;
        public int min=0;
        public int max=0;
        public string step_titolo="";
        public string id_articolo_web="";
        public string tipo="";
        private DataTable elenco_negozi=null;
        /// <summary>
        /// Passed unchanged to every DB_Utility this class creates.
        /// </summary>
        private DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Values written to articoli_premi_salvadanai for this record; the insert methods give
        /// every item the id of the articoli_premi row just created as id_artpremio.
        /// </summary>
        public List<valore_articoli_salvadanai> valori = new List<valore_articoli_salvadanai>();
        
        /// <summary>
        /// Passo solo l'ip del server e connetto\effettuo le query sul db di Galrotro_master
        /// </summary>
        /// <param name="ip_serv"></param>
        /// <param name="idAz"></param>
        /// <param name="elenco_negozi_attivi"></param>
        /// <param name="elenco_tutti_negozi"></param>
        public articoli_contributi(string ip_serv,string idAz, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        { 
            // The shop database name is looked up once here, so getArticolo depends on this
            // constructor having received a non-empty company id.
            ip_server = ip_serv;
            if (!idAz.Equals("")) strDBMag = getDBMagazzinoAzienda(idAz);
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }
        /// <summary>
        /// Leaves ip_server and strDBMag empty, which suits instances that only carry field values,
        /// such as the list items read by inserisciArticoli.
        /// </summary>
        public articoli_contributi()
        { 
        }
        /// <summary>
        /// Returns the articoli_premi rows of id_contributo as a table whose descrizione,
        /// costoultimo and costo_medio columns are empty placeholders and whose second prezzo
        /// column is the text '0', for the caller to fill in later.
        /// </summary>
        public DataTable getArticoliContributo()
        {
            MySqlConnection conn = null;
            MySqlConnection conn2 = null;
            DataTable dt= new DataTable();
            string Query = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                
                // Rows with a non-empty tipo come straight from articoli_premi with street_price
                // forced to 0, so they need no matching code in articolo.
                Query="Select id_articoli_premi_web,id_contributo,id,prezzo,principale,codice,('') as descrizione,('') as costoultimo,('') as costo_medio,('0') as prezzo,0 as street_price,upfront,sconto,scontrino,somma_canone,richiedi_sempre_dati,imei,sim,fatturads,tel,cliente_pda as clientepda,id_premio_target,id_contributo_target,da_scaricare,vendita,premio,prezzo_dinamico,is_opzione,min_step,max_step,step,titolo_step,tipo from articoli_premi where tipo<>'' and id_contributo='" + id_contributo.ToString() + "'";
                Query += " UNION ";
                // Rows with an empty tipo are joined to articolo on codice and take its
                // street_price; such a row whose code has no articolo entry is not returned at
                // all.
                Query += "Select id_articoli_premi_web,ap.id_contributo,id,ap.prezzo,principale,ap.codice,('') as descrizione,('') as costoultimo,('') as costo_medio,('0') as prezzo,street_price,upfront,ap.sconto,ap.scontrino,somma_canone,ap.richiedi_sempre_dati,ap.imei,ap.sim,ap.fatturads,tel,cliente_pda as clientepda,id_premio_target,id_contributo_target,da_scaricare,ap.vendita,premio,prezzo_dinamico,is_opzione,min_step,max_step,step,titolo_step,tipo from articoli_premi as ap join articolo on ap.codice=articolo.codice where tipo='' and id_contributo='" + id_contributo.ToString() + "'";
                // The ordering applies to the whole UNION, so rows from both branches are
                // interleaved by step; UNION also drops rows that are identical in every column.
                Query += " order by step asc";
               
                var dataadapter = new MySqlDataAdapter(Query, conn);
                // Invariant locale keeps value formatting in the table independent of the
                // machine's regional settings.
                dt.Locale = CultureInfo.InvariantCulture;
                dataadapter.Fill(dt);
                dataadapter.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                // The message is written to standard error before the exception goes back to the
                // caller, so failures reach the caller as well as the log.
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// passo solo l'id del contributo e recupero l'elenco dei salvadanai totidel contributo. 
        /// (se li richiama vuol dire che ci sono per forza dei salvadanai
        /// </summary>
        /// <returns></returns>
        public DataTable dammi_salvadanai_contributo()
        {
            // Returns every column of every salvadanaio value stored for id_contributo, across all
            // of its article rows; with no rows the table is empty.
            DataTable dt_salvadanai_contributo = new DataTable(); 
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            string Query = "select * from articoli_premi_salvadanai where idcontributo=" + id_contributo.ToString();
            MySqlDataAdapter dataadapter = new MySqlDataAdapter(Query, conn);
            dataadapter.Fill(dt_salvadanai_contributo);

            conn.Close();
            return dt_salvadanai_contributo;
        }
        /// <summary>
        /// Metodo della descrizione, magazzino e costo ultimo
        /// </summary>
        /// <param name="codArt"></param>
        /// <returns></returns>
        public DataTable getArticolo(string codArt)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string Query = "";
            try
            {
                // Connects to the shop database named by strDBMag instead of the master one, so
                // description, last cost, price and scontrino come from that shop's articolo
                // table.
                conn = new Connessione().connect_shop(ip_server,strDBMag);
              
                // The code is bound as a parameter; zero rows come back when it does not exist,
                // and the caller reads the first row otherwise.
                Query = "Select descrizione,costoultimo,prezzo,scontrino from articolo where codice=@codice";
                var dataadapter = new MySqlDataAdapter(Query, conn);
                dataadapter.SelectCommand.Parameters.AddWithValue("@codice", codArt);
                dt.Locale = CultureInfo.InvariantCulture;
                dataadapter.Fill(dt);
                dataadapter.Dispose();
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
            return dt;
        }
        /// <summary>
        /// Questo metodo elimina un prezzo target, stante il fatto che un target è un articolo\salvadanaio (che è anche un articolo della promo) che viene
        /// associato ad un articolo oggetto della promo. CIOè quando ho definito l'ordine del negoziante nella promo specifica.
        /// </summary>
        /// <param name="id_p_tg"></param>
        /// <param name="id_contr_tg"></param>
        public void elimina_articoloTarget_dallaPromo(string id_p_tg, string id_contr_tg)
        {
            MySqlConnection conn = null;
            string Query = "";
            Int32 row_aff = 0;
            MySqlTransaction myTrans = null;
            try
            {
                // The transaction covers both deletes below, so a failure in the second one rolls
                // back the first on the master database.
                conn = new Connessione().connect_master(ip_server);
                myTrans = conn.BeginTransaction();
                DB_Utility m_utility = new DB_Utility(ip_server,elenco_negozi_tutti);
                // begin transaction
                MySqlCommand cmd = new MySqlCommand();
                // Removes every article row that points to the given target pair, meaning rows
                // whose id_contributo_target and id_premio_target both match, whatever
                // contribution they belong to.
                Query = "delete from articoli_premi where id_contributo_target='" + MySqlHelper.EscapeString(id_contr_tg) + "' and id_premio_target='" + MySqlHelper.EscapeString(id_p_tg) + "'";
                cmd.Connection = conn;
                cmd.CommandText = Query;
                row_aff = cmd.ExecuteNonQuery();
                //aggiorno il server locale se in ip
                m_utility.scriviSqlInLocale(Query);

                // This delete clears all salvadanaio values of contribution id_contr_tg, not only
                // those tied to the rows removed just above.
                Query = "delete from articoli_premi_salvadanai where idcontributo='" + MySqlHelper.EscapeString(id_contr_tg) + "'";
                cmd.Connection = conn;
                cmd.CommandText = Query;
                row_aff = cmd.ExecuteNonQuery();
                //aggiorno il server locale se in ip
                m_utility.scriviSqlInLocale(Query);
                
                cmd.Dispose();
                // Both statement texts were already handed to scriviSqlInLocale before this point,
                // one after each delete.
                myTrans.Commit();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                myTrans.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Dato il codice e l'id del contributo cancello l'articolo dalla promo e restituisco la query eseguita
        /// </summary>
        /// <param name="codice"></param>
        /// <param name="idcontributo"></param>
        /// <param name="connessione"></param>
        /// <returns></returns>
        public string cancella_articolo_dallapromo(string codice,string idcontributo,MySqlConnection connessione)
        {
            string Query = "";
            // Runs on the caller's connection without opening or closing it and without its own
            // transaction, so it joins whatever transaction the caller has open there. The
            // parameter codice hides the field of the same name.
            Query = "delete from articoli_premi where id_contributo='" + MySqlHelper.EscapeString(idcontributo) + "' and codice='" + MySqlHelper.EscapeString(codice) + "'";
            // Returns the statement text so the caller can pass the same delete on, for example
            // into the lists it sends to scriviSqlInLocale.
            MySqlCommand cmd = connessione.CreateCommand();
            cmd.CommandText = Query;
            cmd.ExecuteNonQuery();
            return Query;
        }

        /// <summary>
        /// Restituisce la query di aggiornamento di premio, upfront, prezzo e sconto dell'articolo
        /// e accoda in insert_esistenti l'insert dei valori dei salvadanai
        /// </summary>
        /// <returns></returns>
        public string update_upfront_articolo(string id, string upfront,string prezzo, List<valore_articoli_salvadanai> valori, int premio,ref string insert_esistenti,string sconto)
        {
            string prima_query = "";
            // Executes nothing: builds the update for one articoli_premi row by id. Commas in
            // upfront and sconto become dots, for example "12,50" is written as '12.50', while
            // prezzo is only escaped.
            string seconda_query = "update articoli_premi set premio=" + premio.ToString() + ",upfront='" + MySqlHelper.EscapeString(upfront.Replace(",", ".")) + "',prezzo='" + MySqlHelper.EscapeString(prezzo) + "',sconto='" + MySqlHelper.EscapeString(sconto.Replace(",", ".")) + "' where id='" + MySqlHelper.EscapeString(id) + "'";
            // The returned text ends with a semicolon so several of these updates can be joined
            // into one batch; seconda_query is emptied, so appending it at the end adds nothing.
            prima_query = seconda_query + ";";
            seconda_query = "";
            Int32 row_aff = 0;
            foreach(valore_articoli_salvadanai val in valori)
            {
                // insert_esistenti accumulates across calls: the first value starts a full
                // multi-row insert and later values add ",(...)". Two values over two calls give
                // one statement, insert ... values (...),(...), with id_artpremio taken from the
                // id argument and commas in valore turned into dots.
                if (insert_esistenti.Equals("")) insert_esistenti = "insert into articoli_premi_salvadanai (codice,idsalvadanaio,idcontributo,id_artpremio,valore) values ('" + MySqlHelper.EscapeString(val.codice) + "','" + val.id_salvadanaio.ToString() + "','" + val.id_contributo.ToString() + "','" + MySqlHelper.EscapeString(id) + "','" + MySqlHelper.EscapeString(val.valore.ToString().Replace(",", ".")) + "')";
                else insert_esistenti += ",('" + MySqlHelper.EscapeString(val.codice) + "','" + val.id_salvadanaio.ToString() + "','" + val.id_contributo.ToString() + "','" + MySqlHelper.EscapeString(id) + "','" + MySqlHelper.EscapeString(val.valore.ToString().Replace(",", ".")) + "')";
            }
            prima_query += seconda_query;
            return prima_query;
        }

        /// <summary>
        /// Ho creato un metodo a parte perché viene richiamato dal pannello CONTRIBUITI, così non interferisco col codice di SAS 1.
        /// </summary>
        /// <param name="articoli"></param>
        public void inserisciArticoli(List<articoli_contributi> articoli,bool delete_esistenti, string id_premio)
        {
            // Saves a contribution's article rows on the master database and then rebuilds them in
            // the local copy from what the master holds. The optional delete and every insert
            // share one transaction; the local rebuild starts only after the commit.
            MySqlConnection conn = null;
            string Query = "";
            Int32 row_aff = 0;
            MySqlTransaction myTrans = null;
            List<string> lista_da_eseguire = new List<string>();
            try
            {
                conn = new Connessione().connect_master(ip_server);
                myTrans = conn.BeginTransaction();// begin transaction
                DB_Utility m_utility = new DB_Utility(ip_server, elenco_negozi_tutti);

                MySqlCommand cmd = conn.CreateCommand();
                // These session settings affect only this connection: foreign-key checks are off
                // while rows and their salvadanaio values are written, and back on before the
                // commit.
                cmd.CommandText = "SET FOREIGN_KEY_CHECKS = 0;";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SET autocommit=0;";
                cmd.ExecuteNonQuery();
                // When delete_esistenti is true, every article row and salvadanaio value of this
                // instance's id_contributo is removed first, so the list replaces the stored set
                // instead of adding to it.
                if (delete_esistenti)
                {
                    //Cancello i vecchi salvadanai
                    Query = "delete from articoli_premi where id_contributo=" + id_contributo.ToString();
                    cmd.CommandText = Query;
                    cmd.ExecuteNonQuery();
                    Query = "delete from articoli_premi_salvadanai where idcontributo=" + id_contributo.ToString();
                    cmd.CommandText = Query;
                    cmd.ExecuteNonQuery();
                }
                List<string> al = new List<string>();
                List<string> salv = new List<string>();
                foreach (articoli_contributi art in articoli)
                {
                    Int32 id_articoli_premi_ins = 0;
                    // Numeric fields are concatenated into the SQL while free-text fields go as
                    // parameters. The appended select last_insert_id() makes ExecuteScalar return
                    // the auto-increment id of the row just inserted. Each row takes id_contributo
                    // from the list item, while the delete and re-read use this instance's value.
                    Query = "insert into articoli_premi(id_articoli_premi_web,tipo,prezzo,premio,scontrino,id_contributo,id_premio,codice,principale,sconto,upfront,imei,sim,fatturads,tel,cliente_pda,id_premio_target,id_contributo_target,da_scaricare,vendita,prezzo_dinamico,is_opzione,step,min_step,max_step,titolo_step,somma_canone,richiedi_sempre_dati) values (@id_articolo_web,@tipo,@formula_prezzo," + art.premio.ToString() + "," + art.scontrino.ToString() + ",'" + art.id_contributo.ToString() + "','" + art.id_premio.ToString() + "',@codice,'" + (art.principale.ToString()) + "',@formula_sconto,@formula_upfront,'" + art.imei.ToString() + "','" + art.sim.ToString() + "','" + (art.fatturads.ToString()) + "','" + (art.tel.ToString()) + "','" + (art.clientepda.ToString()) + "','" + (art.id_premio_target.ToString()) + "','" + (art.id_contributo_target.ToString()) + "','" + (art.da_scaricare.ToString()) + "','" + (art.vendita.ToString()) + "','" + (art.prezzo_dinamico.ToString()) + "','" + (art.isOpzione.ToString()) + "','" + (art.step.ToString()) + "','" + (art.min.ToString()) + "','" + (art.max.ToString()) + "',@step_titolo,'" + (art.somma_canone.ToString()) + "'," + art.richiedi_dati.ToString() + ");select last_insert_id()";
                    cmd.CommandText = Query;
                    // The command object is reused, so parameters left from the previous item must
                    // be cleared before the new ones are bound.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id_articolo_web", art.id_articolo_web ?? "");
                    cmd.Parameters.AddWithValue("@tipo", art.tipo ?? "");
                    cmd.Parameters.AddWithValue("@formula_prezzo", art.formula_prezzo ?? "");
                    cmd.Parameters.AddWithValue("@codice", art.codice);
                    cmd.Parameters.AddWithValue("@formula_sconto", art.formula_sconto ?? "");
                    cmd.Parameters.AddWithValue("@formula_upfront", art.formula_upfront ?? "");
                    cmd.Parameters.AddWithValue("@step_titolo", art.step_titolo);
                    // The new row id is needed before the salvadanaio values, since each of them
                    // stores it as id_artpremio.
                    id_articoli_premi_ins = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                    cmd.Parameters.Clear();
                    Int32 count = 0;
                    foreach (valore_articoli_salvadanai val in art.valori)
                    {
                        
                        count++;
                        try
                        {
                            // Builds one multi-row insert per product. Codes are escaped,
                            // and values have a decimal comma turned into a dot.
                            if (count == 1) Query = "insert into articoli_premi_salvadanai(id_artpremio,codice,idsalvadanaio,idcontributo,valore) values (" + id_articoli_premi_ins.ToString() + ",'" + MySqlHelper.EscapeString(val.codice) + "','" + val.id_salvadanaio.ToString() + "','" + val.id_contributo.ToString() + "','" + val.valore.ToString().Replace(",", ".") + "')";

                            else Query += ", (" + id_articoli_premi_ins.ToString() + ",'" + MySqlHelper.EscapeString(val.codice) + "','" + val.id_salvadanaio.ToString() + "','" + val.id_contributo.ToString() + "','" + val.valore.ToString().Replace(",", ".") + "')";
                        }
                        catch (Exception ex)
                        {
                            throw;
                        }
                        // The statement is sent only once the last value has been added, so an
                        // article with three values runs one insert with three row groups, and an
                        // article with no values runs none.
                        if (art.valori.Count == count)
                        {
                           cmd.CommandText = Query;
                           cmd.ExecuteNonQuery();
                        }
                    }
                }
                // Foreign-key checks are restored and COMMIT is sent as SQL before myTrans.Commit,
                // so the server-side transaction is closed by the statement itself.
                cmd.CommandText = "SET FOREIGN_KEY_CHECKS = 1;";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "COMMIT";
                cmd.ExecuteNonQuery();

               myTrans.Commit();
                //Aggiorno il server locale (se non sono in ip il metodo eseguirà il return)
                DataTable dt_articoli_premi = new DataTable();
                 // Re-reads, after the commit, every article row and salvadanaio value stored for
                 // this instance's id_contributo, including rows that were there before this call
                 // when delete_esistenti was false.
                 Query="select * from articoli_premi where id_contributo=" + id_contributo.ToString();
                 MySqlDataAdapter dataadapter = new MySqlDataAdapter(Query, conn);
                 dataadapter.Fill(dt_articoli_premi);
                DataTable dt_articoli_premi_salv = new DataTable();
                Query = "select * from articoli_premi_salvadanai where idcontributo=" + id_contributo.ToString();
                dataadapter = new MySqlDataAdapter(Query, conn);
                dataadapter.Fill(dt_articoli_premi_salv);

                //repack dati
                lista_da_eseguire.Add("update premi set visibile='' where id='" + MySqlHelper.EscapeString(id_premio) + "' and visibile='SI'");
                // The list handed to scriviSqlInLocale runs in a fixed order: the premio row with
                // visibile 'SI' is set to '', both tables are cleared for the contribution, the
                // re-read rows are inserted, and visibile is set back to 'SI'. The data is
                // therefore replaced while the premio is marked not visible.
                lista_da_eseguire.Add("delete from articoli_premi where id_contributo=" + id_contributo.ToString());
                lista_da_eseguire.Add("delete from articoli_premi_salvadanai where idcontributo=" + id_contributo.ToString());
                // Statement.crea_insert_datatable turns each table into a list of insert
                // statements for the named table; articoli_premi inserts come before salvadanaio
                // inserts.
                List<string> dt_insert_art = new Statement().crea_insert_datatable(dt_articoli_premi, "articoli_premi");
                List<string> dt_insert_salv = new Statement().crea_insert_datatable(dt_articoli_premi_salv, "articoli_premi_salvadanai");
                lista_da_eseguire = lista_da_eseguire.Concat(dt_insert_art).ToList<string>();
                lista_da_eseguire = lista_da_eseguire.Concat(dt_insert_salv).ToList<string>();
                lista_da_eseguire.Add("update premi set visibile='SI' where id='" + MySqlHelper.EscapeString(id_premio) + "' and visibile=''");
                // Each statement is handed over separately and in list order, after the master
                // transaction has already been committed.
                foreach (string stcom in lista_da_eseguire)
                {
                    m_utility.scriviSqlInLocale(stcom);
                }
                // Unlike inserisciArticoli, this version neither deletes existing rows nor calls
                // DB_Utility, so the new rows exist only on the master database; the transaction
                // is closed by the COMMIT statement sent at the end.
                lista_da_eseguire = new List<string>();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                myTrans.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
        
        /// <summary>
        /// Questo metodo lo richiamo solo dal salvataggio del pannello modifica  punto cassa...questa versione e diversa perche non ti aggiorno in locale.
        /// </summary>
        /// <param name="articoli"></param>
        public void inserisciArticoli_solonpuntocassa(List<articoli_contributi> articoli)
        {
            MySqlConnection conn = null;
            MySqlTransaction myTrans = null;
            string Query = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                myTrans = conn.BeginTransaction();// begin transaction

                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SET FOREIGN_KEY_CHECKS = 0;";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SET autocommit=0;";
                cmd.ExecuteNonQuery();
                foreach (articoli_contributi art in articoli)
                {
                    Int32 id_articoli_premi_ins = 0;
                    Query = "insert into articoli_premi(id_articoli_premi_web,tipo,prezzo,premio,scontrino,id_contributo,id_premio,codice,principale,sconto,upfront,imei,sim,fatturads,tel,cliente_pda,id_premio_target,id_contributo_target,da_scaricare,vendita,prezzo_dinamico,is_opzione,step,min_step,max_step,titolo_step,somma_canone,richiedi_sempre_dati) values (@id_articolo_web,@tipo,@formula_prezzo," + art.premio.ToString() + "," + art.scontrino.ToString() + ",'" + art.id_contributo.ToString() + "','" + art.id_premio.ToString() + "',@codice,'" + (art.principale.ToString()) + "',@formula_sconto,@formula_upfront,'" + art.imei.ToString() + "','" + art.sim.ToString() + "','" + (art.fatturads.ToString()) + "','" + (art.tel.ToString()) + "','" + (art.clientepda.ToString()) + "','" + (art.id_premio_target.ToString()) + "','" + (art.id_contributo_target.ToString()) + "','" + (art.da_scaricare.ToString()) + "','" + (art.vendita.ToString()) + "','" + (art.prezzo_dinamico.ToString()) + "','" + (art.isOpzione.ToString()) + "','" + (art.step.ToString()) + "','" + (art.min.ToString()) + "','" + (art.max.ToString()) + "',@step_titolo,'" + (art.somma_canone.ToString()) + "'," + art.richiedi_dati.ToString() + ");select last_insert_id()";
                    cmd.CommandText = Query;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id_articolo_web", art.id_articolo_web ?? "");
                    cmd.Parameters.AddWithValue("@tipo", art.tipo ?? "");
                    cmd.Parameters.AddWithValue("@formula_prezzo", art.formula_prezzo ?? "");
                    cmd.Parameters.AddWithValue("@codice", art.codice);
                    cmd.Parameters.AddWithValue("@formula_sconto", art.formula_sconto ?? "");
                    cmd.Parameters.AddWithValue("@formula_upfront", art.formula_upfront ?? "");
                    cmd.Parameters.AddWithValue("@step_titolo", art.step_titolo);
                    id_articoli_premi_ins = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                    cmd.Parameters.Clear();
                    Int32 count = 0;
                    // Query is emptied for each article, so one with no values leaves it empty and
                    // the check after the loop skips the salvadanaio insert.
                    Query = "";
                    foreach (valore_articoli_salvadanai val in art.valori)
                    {

                        count++;
                        try
                        {
                            if (count == 1) Query = "insert into articoli_premi_salvadanai(id_artpremio,codice,idsalvadanaio,idcontributo,valore) values (" + id_articoli_premi_ins.ToString() + ",'" + MySqlHelper.EscapeString(val.codice) + "','" + val.id_salvadanaio.ToString() + "','" + val.id_contributo.ToString() + "','" + val.valore.ToString().Replace(",", ".") + "')";

                            else Query += ", (" + id_articoli_premi_ins.ToString() + ",'" + MySqlHelper.EscapeString(val.codice) + "','" + val.id_salvadanaio.ToString() + "','" + val.id_contributo.ToString() + "','" + val.valore.ToString().Replace(",", ".") + "')";
                           
                        }
                        catch (Exception ex)
                        {
                            throw;
                        }
                       
                    }
                    // A single multi-row insert per article is sent here, after all its values
                    // have been appended, for example values (57,...), (57,...) for two values of
                    // new row 57.
                    if (!Query.Equals(""))
                    {
                        cmd.CommandText = Query;
                        cmd.ExecuteNonQuery();
                    }
                }
               
                cmd.CommandText = "SET FOREIGN_KEY_CHECKS = 1;";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "COMMIT";
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                myTrans.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Returns Nomedb of the first active daticentri row of the given company, ordered by
        /// NomeCentro. The result is "" when no row matches, when Nomedb is NULL, or when the query
        /// fails, because this method logs errors instead of rethrowing them. The local strDBMag
        /// hides the field; only the constructor stores the result.
        /// </summary>
        public string getDBMagazzinoAzienda(string strCodAz)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            DataTable dt1 = new DataTable();
            string Query = "";
            string strDBMag = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                //il db master è galrotro_master
                Query = "Select Nomedb from daticentri where azienda=@azienda and attivo='SI' order by NomeCentro"; 
                MySqlCommand cmd = new MySqlCommand(Query, conn);
                cmd.Parameters.AddWithValue("@azienda", strCodAz);
                MySqlDataReader myReader = cmd.ExecuteReader();
                // Only the first row is read, so with several active centres the one whose
                // NomeCentro sorts first wins.
                if (myReader.HasRows)
                {
                    myReader.Read();
                    strDBMag = Convert.IsDBNull(myReader["Nomedb"]) ? "" : Convert.ToString(myReader["Nomedb"].ToString());
                }
                myReader.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return strDBMag;
        }
        /// <summary>
        /// Returns the salvadanai to offer for the contribution. When both dal and al are
        /// non-empty, only salvadanai whose validity period overlaps the requested one, or which
        /// have no dates, are kept; when either is empty, no date filter applies.
        /// </summary>
        public DataTable getSalvadanaiContributo(string dal, string al,bool solovisibili_inpromo)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string Query = "";
            string Query_2 = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);

                // First attempt: salvadanai linked to id_contributo through contributo_salvadanai,
                // always limited to visibile_inPromo='1'. Columns are id (from idsalvadanaio),
                // titolo and valore.
                Query = "Select contributo_salvadanai.idsalvadanaio as id,tabella_salvadanai.titolo,tabella_salvadanai.valore from contributo_salvadanai inner join tabella_salvadanai on tabella_salvadanai.id=contributo_salvadanai.idsalvadanaio where tabella_salvadanai.visibile_inPromo='1' and contributo_salvadanai.idcontributo=" + id_contributo.ToString();
               if (!dal.Equals("") && !al.Equals(""))
                {
                    Query += " and (";
                    Query += "(visibilevendita=1 and dal is null and al is NULL) or (visibilevendita=1 and (";
                    // The four BETWEEN tests together match any overlap of a stored range with the
                    // requested one: a stored range 10-20 and a request 15-30 match through al
                    // BETWEEN @dal and @al, and a stored 10-40 containing the request matches
                    // through @dal BETWEEN dal and al. This branch also requires
                    // visibilevendita=1.
                    Query += "(dal BETWEEN @dal and @al) or (al BETWEEN @dal and @al) or (@dal BETWEEN dal and al) or (@al BETWEEN dal and al)";
                    Query += ")))";
                }
                Query += " order by tabella_salvadanai.id ASC";
                var dataadapter = new MySqlDataAdapter(Query, conn);
                if (!dal.Equals("") && !al.Equals(""))
                {
                    // Single quotes around the bounds are trimmed so that values the caller passes
                    // already quoted bind as plain values.
                    dataadapter.SelectCommand.Parameters.AddWithValue("@dal", dal.Trim('\''));
                    dataadapter.SelectCommand.Parameters.AddWithValue("@al", al.Trim('\''));
                }
                dt.Locale = CultureInfo.InvariantCulture;
                dataadapter.Fill(dt);
                // Falls back only when the contribution has no linked salvadanai matching the
                // filters; the fallback returns every column of tabella_salvadanai, so callers get
                // more columns than from the first query.
                if (dt.Rows.Count == 0)
                {
                    Query_2 = "Select * from tabella_salvadanai where ";
                    // solovisibili_inpromo only affects this fallback; the fallback's date filter
                    // also does not check visibilevendita.
                    if (solovisibili_inpromo) Query_2+=" visibile_inPromo='1'";
                    else Query_2 += " 1=1";
                    if (!dal.Equals("") && !al.Equals(""))
                    {
                        Query_2 += " and ";
                        Query_2 += "((dal is null and al is NULL) or ((";
                        Query_2 += "(dal BETWEEN @dal and @al) or (al BETWEEN @dal and @al) or (@dal BETWEEN dal and al) or (@al BETWEEN dal and al)";
                        Query_2 += ")))";
                    }
                    Query_2 += " order by id ASC";
                    // A new command replaces the first one, so the date parameters have to be
                    // bound again below.
                    dataadapter.SelectCommand = new MySqlCommand(Query_2, conn);
                    if (!dal.Equals("") && !al.Equals(""))
                    {
                        dataadapter.SelectCommand.Parameters.AddWithValue("@dal", dal.Trim('\''));
                        dataadapter.SelectCommand.Parameters.AddWithValue("@al", al.Trim('\''));
                    }
                    dt = null;
                    dt = new DataTable();
                    dataadapter.Fill(dt);
                }
                    dataadapter.Dispose();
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
            return dt;
        }
        /// <summary>
        /// Returns the stored value of one salvadanaio for one article code in this contribution:
        /// "0" when no row exists, "" when the value is NULL, and the first row's value as text
        /// otherwise.
        /// </summary>
        public string getValoreSalvadanaio(string strIdSalv,string strCodice)
        {
            MySqlConnection conn = null;
            string Query = "";
            string str_Valore = "0";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Without an article-row filter, the first of several matching rows is returned
                // when the same code appears more than once in the contribution.
                Query = "Select valore from articoli_premi_salvadanai where idsalvadanaio=@idsalvadanaio and idcontributo=" + id_contributo.ToString() + " and codice=@codice";
                MySqlCommand cmd = new MySqlCommand(Query, conn);
                cmd.Parameters.AddWithValue("@idsalvadanaio", strIdSalv);
                cmd.Parameters.AddWithValue("@codice", strCodice);
                MySqlDataReader myReader = cmd.ExecuteReader();
                if (myReader.HasRows)
                {
                    myReader.Read();
                    str_Valore = Convert.IsDBNull(myReader["valore"]) ? "" : Convert.ToString(myReader["valore"].ToString());
                }
                myReader.Close();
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
            return str_Valore;
        }
        /// <summary>
        /// Same result rules as getValoreSalvadanaio, but also filtered by id_artpremio, which
        /// selects the value of one specific articoli_premi row when a code appears more than once
        /// in the contribution.
        /// </summary>
        public string getValoreSalvadanaio_2(string strIdSalv, string strCodice, string strIdArtP)
        {
            MySqlConnection conn = null;
            string Query = "";
            string str_Valore = "0";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                Query = "Select valore from articoli_premi_salvadanai where idsalvadanaio=@idsalvadanaio and id_artpremio=@idartpremio and idcontributo=" + id_contributo.ToString() + " and codice=@codice";
                MySqlCommand cmd = new MySqlCommand(Query, conn);
                cmd.Parameters.AddWithValue("@idsalvadanaio", strIdSalv);
                cmd.Parameters.AddWithValue("@idartpremio", strIdArtP);
                cmd.Parameters.AddWithValue("@codice", strCodice);
                MySqlDataReader myReader = cmd.ExecuteReader();
                if (myReader.HasRows)
                {
                    myReader.Read();
                    str_Valore = Convert.IsDBNull(myReader["valore"]) ? "" : Convert.ToString(myReader["valore"].ToString());
                }
                myReader.Close();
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
            return str_Valore;
        }
        /// <summary>
        /// Creates a new article code on the master database with a matching magazzino row, inside
        /// one transaction, and hands each insert to scriviSqlInLocale after running it.
        /// </summary>
        public void inserisciCodice(string strCod, string strDesc)
        {
            MySqlConnection conn = null;
            string Query = "";
            Int32 row_aff = 0;
            MySqlTransaction myTrans = null;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                myTrans = conn.BeginTransaction();
                DB_Utility m_utility = new DB_Utility(ip_server,elenco_negozi_tutti);
                // begin transaction
                MySqlCommand cmd = new MySqlCommand();
                // Single quotes are removed from the code before it is escaped, so "ab'c" is
                // stored as "abc" in both tables; the description keeps its quotes and is only
                // escaped.
                Query = "insert into articolo(codice,descrizione) values('" + MySqlHelper.EscapeString(strCod.Replace("'","")) + "','" + MySqlHelper.EscapeString(strDesc) + "')";
                cmd.Connection = conn;
                cmd.CommandText = Query;
                row_aff = cmd.ExecuteNonQuery();
                m_utility.scriviSqlInLocale(Query);

                Query = "insert into magazzino(codice) values('" + MySqlHelper.EscapeString(strCod.Replace("'","")) + "')";
                cmd.Connection = conn;
                cmd.CommandText = Query;
                row_aff = cmd.ExecuteNonQuery();
                m_utility.scriviSqlInLocale(Query);
                cmd.Dispose();
                // Both inserts are committed together; a failure in the magazzino insert rolls
                // back the articolo insert on the master database.
                myTrans.Commit();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                myTrans.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }
}
