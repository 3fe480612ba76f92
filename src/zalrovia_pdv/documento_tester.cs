/*
 * Records tester stock-unload documents in MySQL: a header row in carscar, line rows in
 * dettagli_carscar, and matching changes to magazzino's totscaricati and disponibilita per article
 * code. documento_tester holds the header fields and its dettagli list, and each write method
 * opens its own connection through Connessione and runs all its statements in one transaction,
 * rolling back and rethrowing on any exception. When installazione_locale is false, the statements
 * are collected in elenco_sql, together with copies aimed at npuntocassa.carscar for header
 * statements, and passed to db_utility_pdv.insert_sql before commit. When it is true, the
 * npuntocassa copy of the header statement is executed directly instead. busta groups lines into a
 * buste_tester record, and caricaDocumento reloads a header and, through getListDettDoc, its
 * lines.
 */
using System;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data;
using LanneVanConnection;
using System.Collections.Generic;

namespace AlraLix.zalrovia_pdv
{
    /// <summary>
    /// Header of one unload document plus its lines; set ip and nomedb through the constructor,
    /// then fill the public fields before calling a write method, or set id and idcentro and call
    /// caricaDocumento to read one back.
    /// </summary>
    public class documento_tester
    {
        /// <summary>
        /// Host passed to Connessione.connect_shop on every call; each method opens and closes its
        /// own connection.
        /// </summary>
        string ip = "";
        string nomedb = "";
        /// <summary>
        /// Zero or less means the header is not yet in carscar; insert_documento_tester then fills
        /// it from last_insert_id, and every other method uses it with idcentro as the row key.
        /// </summary>
        public int id = 0;
        public int idcentro = 0;
        public string documento = "";
        public string numero_documento = "";
        public string suffisso_numero_doc = "";
        /// <summary>
        /// Passed to Statement with type DateTime; caricaDocumento fills it formatted as
        /// dd/MM/yyyy.
        /// </summary>
        public string data_documento = "";
        public string magazzino = "";
        public int idoperatore = 0;
        public string operatore = "";
        public string causale = "";
        public int idBusta = 0;
        /// <summary>
        /// Not initialised here: it must be assigned before insert_documento_tester or
        /// modifica_documento_tester, which read its Count.
        /// </summary>
        public List<dettaglio_documento_tester> dettagli;
        
        public documento_tester(string ip, string nomedb)
        {
            this.ip = ip;
            this.nomedb = nomedb;
        }
        
        /// <summary>
        /// Writes the header (only when id is not yet set), discharges stock for each line and
        /// inserts the line rows, all in one transaction.
        /// </summary>
        public void insert_documento_tester(bool installazione_locale)
        {
            string sql = "";
            List<string> elenco_sql = new List<string>();
            MySqlConnection objConnection = new Connessione().connect_shop(ip, nomedb);
            
            // Every command below shares this transaction, so the header, stock updates and lines
            // are committed or rolled back together.
            MySqlTransaction objTransaction = objConnection.BeginTransaction();
            MySqlCommand objCommand = objConnection.CreateCommand();
            objCommand.Transaction = objTransaction;
            
            try
            {
                // The header is written only when there is at least one line; with an empty list
                // and id 0 nothing is inserted and the loop below does nothing.
                if (dettagli.Count > 0)
                {
                    List<Statement> lista_insert = new List<Statement>();
                    lista_insert.Add(new Statement(this.idcentro.ToString() ?? "", "idcentro", typeof(int)));
                    lista_insert.Add(new Statement(this.documento ?? "", "documento", typeof(string)));
                    lista_insert.Add(new Statement(this.numero_documento ?? "", "numerodoc", typeof(string)));
                    lista_insert.Add(new Statement(this.suffisso_numero_doc ?? "", "suffisso_numero_doc", typeof(string)));
                    lista_insert.Add(new Statement(this.data_documento ?? "", "datadoc", typeof(DateTime)));
                    lista_insert.Add(new Statement(this.magazzino ?? "", "magazzino", typeof(string)));
                    lista_insert.Add(new Statement(this.idoperatore.ToString() ?? "", "idoperatore", typeof(int)));
                    lista_insert.Add(new Statement(this.operatore ?? "", "operatore", typeof(string)));
                    lista_insert.Add(new Statement("now()", "data_iniziotrasporto", typeof(DateTime)));
                    lista_insert.Add(new Statement("now()", "ora", typeof(DateTime)));
                    lista_insert.Add(new Statement("now()", "data_movimento", typeof(DateTime)));
                    
                    // With id already positive, no header is written and the lines are added under
                    // the existing id.
                    if (id <= 0)
                    {
                        string insert = new Statement().crea_insert("carscar", lista_insert);
                        // The select runs in the same command, so ExecuteScalar returns the
                        // auto-increment value generated by the insert just above.
                        insert += ";select last_insert_id()";
                        objCommand.CommandText = insert;
                        
                        string strtmp = (objCommand.ExecuteScalar() ?? "").ToString();
                        id = Convert.ToInt32(strtmp);
                        
                        // The insert is rebuilt with the explicit id so that replaying it through
                        // elenco_sql or into npuntocassa.carscar produces a row with the same key.
                        lista_insert.Add(new Statement(id.ToString() ?? "", "id", typeof(int)));
                        insert = new Statement().crea_insert("carscar", lista_insert);
                        
                        if (!installazione_locale)
                        {
                            elenco_sql.Add(insert);
                            elenco_sql.Add(insert.Replace("carscar", "npuntocassa.carscar"));
                        }
                        else
                        {
                            // Local installation: the npuntocassa copy is executed now within the
                            // transaction instead of being queued.
                            insert = insert.Replace("carscar", "npuntocassa.carscar");
                            objCommand.CommandText = insert;
                            objCommand.ExecuteNonQuery();
                        }
                    }
                }
                
                foreach (dettaglio_documento_tester doc in dettagli)
                {
                    int int_quantita_arrivo = doc.qta;
                    // A zero quantity skips the stock update but the line row is still inserted.
                    // Example: qta 3 on code X adds 3 to totscaricati and subtracts 3 from
                    // disponibilita; a negative qta moves stock the other way.
                    if (int_quantita_arrivo != 0)
                    {
                        sql = "update magazzino set  totscaricati=totscaricati+" + int_quantita_arrivo + ",disponibilita=disponibilita-" + int_quantita_arrivo + " where codice='" + MySqlHelper.EscapeString(doc.codice ?? "") + "'";
                        objCommand.CommandText = sql;
                        objCommand.ExecuteNonQuery();
                        elenco_sql.Add(sql);
                    }
                    
                    List<Statement> lista_insert = new List<Statement>();
                    // codiceordine links the line to the header; it takes the id obtained above,
                    // so the header must be written first.
                    lista_insert.Add(new Statement(this.id.ToString() ?? "", "codiceordine", typeof(int)));
                    lista_insert.Add(new Statement(this.idcentro.ToString() ?? "", "idcentro", typeof(int)));
                    lista_insert.Add(new Statement(doc.id_riga.ToString() ?? "", "id_riga", typeof(int)));
                    lista_insert.Add(new Statement(doc.codice ?? "", "codice", typeof(string)));
                    lista_insert.Add(new Statement(doc.descrizione ?? "", "desc_articolo", typeof(string)));
                    lista_insert.Add(new Statement(doc.motivo_scarico ?? "", "note_stato", typeof(string)));
                    lista_insert.Add(new Statement(doc.note ?? "", "note", typeof(string)));
                    lista_insert.Add(new Statement(doc.qta.ToString() ?? "", "qta", typeof(int)));
                    lista_insert.Add(new Statement(doc.costo_ultimo.ToString() ?? "", "costo_ultimo", typeof(decimal)));
                    lista_insert.Add(new Statement(operatore, "operatore", typeof(string)));
                    
                    string insert_dett = new Statement().crea_insert("dettagli_carscar", lista_insert);
                    objCommand.CommandText = insert_dett;
                    objCommand.ExecuteNonQuery();
                    elenco_sql.Add(insert_dett);
                }
                
                // Only remote installations queue statements; the list holds the stock updates,
                // line inserts and both header copies.
                if (!installazione_locale)
                {
                    // insert_sql receives the same command, which carries the open transaction, so
                    // its work is committed or rolled back with the rest.
                    new db_utility_pdv().insert_sql(elenco_sql, objCommand);
                }
                
                objTransaction.Commit();
                objConnection.Close();
            }
            catch (Exception ew)
            {
                // Rollback undoes every statement run on this command, including those run by
                // insert_sql, then the exception is rethrown to the caller.
                objTransaction.Rollback();
                objConnection.Close();
                throw ew;
            }
        }
        
        /// <summary>
        /// Edits a saved document by undoing the stock effect of its stored lines, deleting them,
        /// and inserting the current dettagli with fresh stock discharges.
        /// </summary>
        public void modifica_documento_tester(bool installazione_locale)
        {
            string sql = "";
            List<string> elenco_sql = new List<string>();
            DataTable dt = new DataTable();
            MySqlConnection objConnection = new Connessione().connect_shop(ip, nomedb);
            
            MySqlTransaction objTransaction = objConnection.BeginTransaction();
            MySqlCommand objCommand = objConnection.CreateCommand();
            objCommand.Transaction = objTransaction;
            
            try
            {
                // The stored lines are read before anything changes, because their quantities are
                // needed to reverse the stock they discharged.
                if (id > 0)
                {
                    string strSel = "";
                    strSel = "select * from dettagli_carscar where codiceordine=" + id.ToString() + " and idcentro=" + idcentro.ToString();
                    MySqlDataAdapter da = new MySqlDataAdapter(strSel, objConnection);
                    da.Fill(dt);
                }
                
                // Header update, stock reversal and line deletion happen only when the new list is
                // not empty; with an empty list the stored lines and stock are left as they were.
                if (dettagli.Count > 0)
                {
                    List<Statement> lista_update = new List<Statement>();
                    lista_update.Add(new Statement(this.documento ?? "", "documento", typeof(string)));
                    lista_update.Add(new Statement(this.numero_documento ?? "", "numerodoc", typeof(string)));
                    lista_update.Add(new Statement(this.data_documento ?? "", "datadoc", typeof(DateTime)));
                    lista_update.Add(new Statement(this.magazzino ?? "", "magazzino", typeof(string)));
                    lista_update.Add(new Statement(this.idoperatore.ToString() ?? "", "idoperatore", typeof(int)));
                    lista_update.Add(new Statement(this.operatore ?? "", "operatore", typeof(string)));
                    lista_update.Add(new Statement("now()", "data_iniziotrasporto", typeof(DateTime)));
                    
                    sql = new Statement().crea_update("carscar", lista_update);
                    // The update targets the header by both id and idcentro.
                    sql += " where id=" + id.ToString() + " and idcentro=" + idcentro.ToString();
                    objCommand.CommandText = sql;
                    objCommand.ExecuteNonQuery();
                    
                    if (!installazione_locale)
                    {
                        elenco_sql.Add(sql);
                        elenco_sql.Add(sql.Replace("carscar", "npuntocassa.carscar"));
                    }
                    else
                    {
                        sql = sql.Replace("carscar", "npuntocassa.carscar");
                        objCommand.CommandText = sql;
                        objCommand.ExecuteNonQuery();
                    }
                    
                    // Reverses each stored line. Example: a stored qta of 5 subtracts 5 from
                    // totscaricati and adds 5 to disponibilita; if the new line for that code has
                    // qta 2, the loop below adds 2, for a net change of minus 3.
                    foreach (DataRow dtrow in dt.Rows)
                    {
                        string xcodice = (dtrow["codice"] ?? "").ToString();
                        int riga_qta = Convert.ToInt32((dtrow["qta"] ?? "").ToString());
                        sql = "update magazzino set  totscaricati=totscaricati-" + riga_qta + ",disponibilita=disponibilita+" + riga_qta + " where codice='" + xcodice.Replace("'", "''") + "'";
                        objCommand.CommandText = sql;
                        objCommand.ExecuteNonQuery();
                        if (!installazione_locale) elenco_sql.Add(sql);
                    }
                    
                    // The old lines are deleted only after their quantities were reversed, so the
                    // reinserted lines replace them with nothing counted twice.
                    string del_righe = "delete from dettagli_carscar where codiceordine=" + id.ToString() + " and idcentro=" + idcentro.ToString();
                    objCommand.CommandText = del_righe;
                    objCommand.ExecuteNonQuery();
                    if (!installazione_locale) elenco_sql.Add(del_righe);
                }
                
                // Same per-line work as in insert_documento_tester, using the existing id as
                // codiceordine.
                foreach (dettaglio_documento_tester doc in dettagli)
                {
                    int int_quantita_arrivo = doc.qta;
                    if (int_quantita_arrivo != 0)
                    {
                        sql = "update magazzino set  totscaricati=totscaricati+" + int_quantita_arrivo + ",disponibilita=disponibilita-" + int_quantita_arrivo + " where codice='" + MySqlHelper.EscapeString(doc.codice ?? "") + "'";
                        objCommand.CommandText = sql;
                        objCommand.ExecuteNonQuery();
                        if (!installazione_locale) elenco_sql.Add(sql);
                    }
                    
                    List<Statement> lista_insert = new List<Statement>();
                    lista_insert.Add(new Statement(this.id.ToString() ?? "", "codiceordine", typeof(int)));
                    lista_insert.Add(new Statement(this.idcentro.ToString() ?? "", "idcentro", typeof(int)));
                    lista_insert.Add(new Statement(doc.id_riga.ToString() ?? "", "id_riga", typeof(int)));
                    lista_insert.Add(new Statement(doc.codice ?? "", "codice", typeof(string)));
                    lista_insert.Add(new Statement(doc.descrizione ?? "", "desc_articolo", typeof(string)));
                    lista_insert.Add(new Statement(doc.motivo_scarico ?? "", "note_stato", typeof(string)));
                    lista_insert.Add(new Statement(doc.note ?? "", "note", typeof(string)));
                    lista_insert.Add(new Statement(doc.qta.ToString() ?? "", "qta", typeof(int)));
                    lista_insert.Add(new Statement(doc.costo_ultimo.ToString() ?? "", "costo_ultimo", typeof(decimal)));
                    lista_insert.Add(new Statement(operatore, "operatore", typeof(string)));
                    
                    string insert_dett = new Statement().crea_insert("dettagli_carscar", lista_insert);
                    objCommand.CommandText = insert_dett;
                    objCommand.ExecuteNonQuery();
                    if (!installazione_locale) elenco_sql.Add(insert_dett);
                }
                
                if (!installazione_locale)
                {
                    new db_utility_pdv().insert_sql(elenco_sql, objCommand);
                }
                
                objTransaction.Commit();
                objConnection.Close();
            }
            catch (Exception ew)
            {
                objTransaction.Rollback();
                objConnection.Close();
                throw ew;
            }
        }
        
        /// <summary>
        /// Deletes a document header and gives back to stock the quantities of its lines; id and
        /// idcentro must identify the document.
        /// </summary>
        public void elimina_documento_tester(bool installazione_locale)
        {
            string sql = "";
            List<string> elenco_sql = new List<string>();
            DataTable dt = new DataTable();
            MySqlConnection objConnection = new Connessione().connect_shop(ip, nomedb);
            
            MySqlTransaction objTransaction = objConnection.BeginTransaction();
            MySqlCommand objCommand = objConnection.CreateCommand();
            objCommand.Transaction = objTransaction;
            
            try
            {
                // The lines are read before the header is deleted so their quantities are still
                // available for the reversal.
                string strSel = "";
                strSel = "select * from dettagli_carscar where codiceordine=" + id.ToString() + " and idcentro=" + idcentro.ToString();
                MySqlDataAdapter da = new MySqlDataAdapter(strSel, objConnection);
                da.Fill(dt);
                
                sql = "delete from carscar where id=" + id.ToString() + " and idcentro=" + idcentro.ToString();
                objCommand.CommandText = sql;
                objCommand.ExecuteNonQuery();
                // Added to the list in both branches, but the list is sent only when
                // installazione_locale is false.
                elenco_sql.Add(sql);
                
                if (installazione_locale)
                {
                    sql = sql.Replace("carscar", "npuntocassa.carscar");
                    objCommand.CommandText = sql;
                    objCommand.ExecuteNonQuery();
                }
                else elenco_sql.Add(sql.Replace("carscar", "npuntocassa.carscar"));
                
                // Only the carscar header is deleted here; the line rows are read only to restore
                // stock. Example: a line with qta 4 subtracts 4 from totscaricati and adds 4 to
                // disponibilita.
                foreach (DataRow dtrow in dt.Rows)
                {
                    string xcodice = (dtrow["codice"] ?? "").ToString();
                    int riga_qta = Convert.ToInt32(dtrow["qta"]);
                    if (riga_qta != 0)
                    {
                        sql = "update magazzino set  totscaricati=totscaricati-" + riga_qta + ",disponibilita=disponibilita+" + riga_qta + " where codice='" + xcodice.Replace("'", "''") + "'";
                        objCommand.CommandText = sql;
                        objCommand.ExecuteNonQuery();
                        elenco_sql.Add(sql);
                    }
                }
                
                if (!installazione_locale)
                {
                    new db_utility_pdv().insert_sql(elenco_sql, objCommand);
                }
                
                objTransaction.Commit();
                objConnection.Close();
            }
            catch (Exception ew)
            {
                objTransaction.Rollback();
                objConnection.Close();
                throw ew;
            }
        }
        
        /// <summary>
        /// Closes a busta: inserts a buste_tester row, gets its id, and stamps that id on every
        /// line listed in busta.elenco_articoli_tester.
        /// </summary>
        public void chiudi_busta(bool installazione_locale, busta busta)
        {
            string sql = "";
            List<string> elenco_sql = new List<string>();
            MySqlConnection objConnection = new Connessione().connect_shop(ip, nomedb);
            
            MySqlTransaction objTransaction = objConnection.BeginTransaction();
            MySqlCommand objCommand = objConnection.CreateCommand();
            objCommand.Transaction = objTransaction;
            
            try
            {
                List<Statement> lista_insert = new List<Statement>();
                // busta keeps idcentro and idoperatore as strings, which are passed here with type
                // int.
                lista_insert.Add(new Statement(busta.idcentro ?? "", "idcentro", typeof(int)));
                lista_insert.Add(new Statement(busta.note ?? "", "note", typeof(string)));
                lista_insert.Add(new Statement(busta.idoperatore ?? "", "idoperatore", typeof(int)));
                lista_insert.Add(new Statement(busta.operatore ?? "", "operatore", typeof(string)));
                lista_insert.Add(new Statement(busta.data_apertura_busta ?? "", "data_apertura_busta", typeof(DateTime)));
                lista_insert.Add(new Statement("now()", "data_operazione", typeof(DateTime)));
                
                string insert = new Statement().crea_insert("buste_tester", lista_insert);
                insert += ";select last_insert_id()";
                objCommand.CommandText = insert;
                
                string strtmp = (objCommand.ExecuteScalar() ?? "").ToString();
                // The new id is written back into the busta passed in, so the caller can read it
                // after the call.
                busta.idBusta = Convert.ToInt32(strtmp);
                
                // Rebuilt with the explicit id so the queued copy recreates the same key; unlike
                // the carscar statements, no npuntocassa copy is made.
                lista_insert.Add(new Statement(busta.idBusta.ToString() ?? "", "id", typeof(int)));
                insert = new Statement().crea_insert("buste_tester", lista_insert);
                
                if (!installazione_locale)
                {
                    elenco_sql.Add(insert);
                }
                
                foreach (dettaglio_documento_tester doc in busta.elenco_articoli_tester)
                {
                    // Each line is matched by its own codice_ordine, idcentro and id_riga, so all
                    // three must be set on every item in the list; a list with no items leaves
                    // only the new busta row.
                    sql = "update dettagli_carscar set id_busta='" + busta.idBusta.ToString() + "' where codiceordine='" + doc.codice_ordine.ToString() + "' and idcentro = '" + doc.idcentro.ToString() + "' and id_riga = '" + doc.id_riga.ToString() + "';";
                    objCommand.CommandText = sql;
                    objCommand.ExecuteNonQuery();
                    
                    if (!installazione_locale)
                    {
                        elenco_sql.Add(sql);
                    }
                }
                
                if (!installazione_locale)
                {
                    new db_utility_pdv().insert_sql(elenco_sql, objCommand);
                }
                
                objTransaction.Commit();
                objConnection.Close();
            }
            catch (Exception ew)
            {
                objTransaction.Rollback();
                objConnection.Close();
                throw ew;
            }
        }
        
        /// <summary>
        /// Sets id_busta of one line to the value of stato and its tokenveloce to
        /// dataAperturaBusta; the line is identified by codice_ordine, idcentro and idriga.
        /// </summary>
        public void aggiungi_rimuovi_art_alla_bustaAperta(bool installazione_locale, string stato, string codice_ordine, string idcentro, string idriga, string dataAperturaBusta)
        {
            string sql = "";
            List<string> elenco_sql = new List<string>();
            MySqlConnection objConnection = new Connessione().connect_shop(ip, nomedb);
            
            MySqlTransaction objTransaction = objConnection.BeginTransaction();
            MySqlCommand objCommand = objConnection.CreateCommand();
            objCommand.Transaction = objTransaction;
            
            try
            {
                // Every value is escaped with MySqlHelper.EscapeString and quoted; a null argument
                // becomes an empty string.
                sql = "update dettagli_carscar set id_busta='" + MySqlHelper.EscapeString(stato ?? "") + "'";
                sql = sql + ",tokenveloce='" + MySqlHelper.EscapeString(dataAperturaBusta ?? "") + "'";
                sql = sql + " where codiceordine='" + MySqlHelper.EscapeString(codice_ordine ?? "") + "' and idcentro = '" + MySqlHelper.EscapeString(idcentro ?? "") + "' and id_riga = '" + MySqlHelper.EscapeString(idriga ?? "") + "';";
                objCommand.CommandText = sql;
                objCommand.ExecuteNonQuery();
                
                // The single statement is queued and sent in the same branch, inside the
                // transaction.
                if (!installazione_locale)
                {
                    elenco_sql.Add(sql);
                    new db_utility_pdv().insert_sql(elenco_sql, objCommand);
                }
                
                objTransaction.Commit();
                objConnection.Close();
            }
            catch (Exception ew)
            {
                objTransaction.Rollback();
                objConnection.Close();
                throw ew;
            }
        }
        
        /// <summary>
        /// Loads the carscar row for the current id and idcentro into this object and then its
        /// lines into dettagli.
        /// </summary>
        public void caricaDocumento()
        {
            MySqlConnection Conn = null;
            MySqlCommand comm;
            MySqlDataReader Rs;
            string strSql = "";
            
            try
            {
                Conn = new Connessione().connect_shop(ip, nomedb);
                strSql = "Select * from carscar where id='" + id.ToString() + "' and idcentro='" + idcentro.ToString() + "'";
                comm = new MySqlCommand(strSql, Conn);
                Rs = comm.ExecuteReader();
                // With no matching row, the fields keep their previous values and dettagli is not
                // reassigned.
                if (Rs.HasRows)
                {
                    Rs.Read();
                    // Each column maps a database NULL to 0 or an empty string rather than
                    // throwing.
                    this.idcentro = (Convert.IsDBNull(Rs["idcentro"]) ? 0 : Convert.ToInt32(Rs["idcentro"]));
                    this.documento = (Convert.IsDBNull(Rs["documento"]) ? "" : Convert.ToString(Rs["documento"] ?? ""));
                    this.numero_documento = (Convert.IsDBNull(Rs["numerodoc"]) ? "" : Convert.ToString(Rs["numerodoc"] ?? ""));
                    // The date is turned into day/month/four-digit-year text, the same string
                    // field later passed back to Statement as DateTime.
                    this.data_documento = (Convert.IsDBNull(Rs["datadoc"]) ? "" : Convert.ToDateTime(Rs["datadoc"]).ToString("dd/MM/yyyy"));
                    this.magazzino = (Convert.IsDBNull(Rs["magazzino"]) ? "" : Convert.ToString(Rs["magazzino"] ?? ""));
                    this.idoperatore = (Convert.IsDBNull(Rs["idoperatore"]) ? 0 : Convert.ToInt32((Rs["idoperatore"] ?? "").ToString()));
                    this.operatore = (Convert.IsDBNull(Rs["operatore"]) ? "" : Convert.ToString(Rs["operatore"] ?? ""));
                    this.causale = (Convert.IsDBNull(Rs["causale"]) ? "" : Convert.ToString(Rs["causale"] ?? ""));
                    this.idBusta = (Convert.IsDBNull(Rs["id_busta"]) ? 0 : Convert.ToInt32(Rs["id_busta"]));
                    // The lines are read over a separate connection opened by getListDettDoc.
                    this.dettagli = getListDettDoc(id.ToString(), idcentro.ToString());
                }
                Rs.Close();
            }
            catch (Exception ex)
            {
                // The message is written to standard error and the exception is rethrown; finally
                // still closes the connection.
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                Conn.Close();
            }
        }
        
        /// <summary>
        /// Returns the lines of one document ordered by id_riga, using parameters for both keys.
        /// </summary>
        public List<dettaglio_documento_tester> getListDettDoc(string idDocumento, string idcentro)
        {
            MySqlConnection objConnection = null;
            objConnection = new Connessione().connect_shop(ip, nomedb);
            DataTable dt = new DataTable();
            string sql = "";
            List<dettaglio_documento_tester> elenco_dettagli = new List<dettaglio_documento_tester>();
            
            try
            {
                // First part: lines with their own desc_articolo, left-joined so they are returned
                // even without a matching articolo row.
                sql = "select * from (Select codice_iva,qtaarr,idcentro,id_riga,d.codice,a.CodiceBarre as ean,desc_articolo as descrizione,descrizione_scontrino as etichetta_scontrino,costo_ultimo,scontop_ordine,scontov_ordine,sconto,qta,d.iva,d.prezzo,d.imei,d.sim,d.fatturaDS,d.clientepda,d.ntelefono,id_premio,id_sotto_premio,d.scontrino,d.note,a.imei as articolo_conimei,a.sim as articolo_consim,d.note_stato from dettagli_carscar as d left join articolo as a on d.codice=a.codice where codiceordine=@idDocumento and idcentro=@idcentro and desc_articolo<>''";
                // Second part: lines with an empty or NULL desc_articolo take the description from
                // articolo through an inner join, so they are returned only when the article
                // exists. UNION also drops rows that are identical in every selected column.
                sql = sql + " union Select d.codice_iva,d.qtaarr,idcentro,id_riga,d.codice,a.CodiceBarre as ean,a.descrizione,a.etichetta_scontrino,d.costo_ultimo,scontop_ordine,scontov_ordine,sconto,qta,d.iva,d.prezzo,d.imei,d.sim,d.fatturaDS,d.clientepda,d.ntelefono,d.id_premio,d.id_sotto_premio,d.scontrino,d.note,a.imei as articolo_conimei,a.sim as articolo_consim,d.note_stato from dettagli_carscar as d join articolo as a on d.codice=a.codice where codiceordine=@idDocumento and idcentro=@idcentro and (d.desc_articolo='' or d.desc_articolo is null)) as tutto order by id_riga asc ";
                
                MySqlCommand comm = new MySqlCommand(sql, objConnection);
                comm.Parameters.AddWithValue("@idDocumento", idDocumento);
                comm.Parameters.AddWithValue("@idcentro", idcentro);
                MySqlDataReader Rs = comm.ExecuteReader();
                
                while (Rs.Read())
                {
                    dettaglio_documento_tester dett = new dettaglio_documento_tester();
                    // Only id_riga, codice, descrizione, qta, motivo_scarico and note are copied;
                    // costo_ultimo, codice_ordine and idcentro keep their defaults, so lines
                    // loaded here and saved again through modifica_documento_tester carry
                    // costo_ultimo 0.
                    dett.id_riga = (Convert.IsDBNull(Rs["id_riga"]) ? 0 : Convert.ToInt32(Rs["id_riga"]));
                    dett.codice = (Convert.IsDBNull(Rs["Codice"]) ? "" : Convert.ToString(Rs["Codice"] ?? ""));
                    dett.descrizione = (Convert.IsDBNull(Rs["descrizione"]) ? "" : Convert.ToString(Rs["descrizione"] ?? ""));
                    dett.qta = (Convert.IsDBNull(Rs["qta"]) ? 0 : Convert.ToInt32(Rs["qta"]));
                    dett.motivo_scarico = (Convert.IsDBNull(Rs["note_stato"]) ? "" : Convert.ToString(Rs["note_stato"] ?? ""));
                    dett.note = (Convert.IsDBNull(Rs["note"]) ? "" : Convert.ToString(Rs["note"] ?? ""));
                    elenco_dettagli.Add(dett);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                objConnection.Close();
            }
            
            return elenco_dettagli;
        }
    }

    /// <summary>
    /// One document line. codice_ordine, idcentro and id_riga identify the dettagli_carscar row,
    /// which chiudi_busta uses to find it.
    /// </summary>
    public class dettaglio_documento_tester
    {
        public string codice = "";
        public string descrizione = "";
        /// <summary>
        /// Converted to text and passed to Statement with type decimal when lines are inserted.
        /// </summary>
        public double costo_ultimo = 0;
        public int qta = 0;
        public string motivo_scarico = "";
        public string note = "";
        public int codice_ordine = 0;
        public int idcentro = 0;
        public int id_riga = 0;
    }

    /// <summary>
    /// A group of lines closed together by chiudi_busta; idBusta is filled in by that method.
    /// </summary>
    public class busta
    {
        public int idBusta = 0;
        /// <summary>
        /// Kept as text and written to an int column; the default is the text 0.
        /// </summary>
        public string idcentro = "0";
        public string data_apertura_busta = "";
        public string data_operazione_ = "";
        public string magazzino = "";
        public string idoperatore = "0";
        public string operatore = "";
        public string note = "";
        /// <summary>
        /// Starts empty, so a busta with no lines added makes chiudi_busta update no line rows.
        /// </summary>
        public List<dettaglio_documento_tester> elenco_articoli_tester = new List<dettaglio_documento_tester>();
    }
}
