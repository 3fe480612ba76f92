/*
 * Writes a ritiro-usato document into the shop database inside one MySQL transaction, and reads
 * such documents back. inserisci_documento_caricoRitiroUsato totals the lines, inserts the carscar
 * header and the usato_info_aggiuntive row, then handles each line. Per line it updates stock and
 * article data, records serials through gestione_imei_ritiroUsato and inserts a dettagli_carscar
 * row. The executed statements are also collected: depending on installazione_locale they are
 * queued in the `sql` table through db_utility_pdv or copied into npuntocassa tables. A failure
 * during insertion rolls everything back and rethrows; the get_ methods return an empty table on
 * error instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using System.Windows.Forms;

namespace AlraLix.zalrovia_pdv
{
    public class ritiroUsato_pdv
    {
        /// <summary>
        /// Server address passed to connect_shop and connect_master; nomedb selects the database
        /// for connect_shop.
        /// </summary>
        private string ip = "";
        private string nomedb = "";

        public ritiroUsato_pdv(string ip, string nomedb)
        {
            this.ip = ip;
            this.nomedb = nomedb;
        }

        /// <summary>
        /// Per line, importo = qta × (costo − scontov_ordine), and VAT = importo × aliquota_iva /
        /// 100 when the rate is positive. totnetto and totiva are the sums of these, and totlordo
        /// is their total. E.g. qta 2, costo 100, scontov 10, rate 22 give importo 180 and VAT
        /// 39.6, adding 180 net and 219.6 gross. No rounding is applied.
        /// </summary>
        private void calcola_totali_documento_ritiroUsato(ref documento_ritiro_usato documento)
        {
            decimal totlordo = 0;
            decimal totnetto = 0;
            decimal totiva = 0;
            foreach (dettaglio_documento_ritiroUsato det in documento.dettagli)
            {
                decimal tot_riga = 0;
                // scontov_ordine is taken off each unit before multiplying by the quantity.
                decimal punitario_ = det.costo- det.scontov_ordine;
                decimal importo = (decimal)det.qta * punitario_;
                decimal importoiva = 0;
                // A zero or negative rate adds no VAT.
                if(det.aliquota_iva > 0)
                    importoiva = (importo * ((decimal)det.aliquota_iva * 0.01M));

                tot_riga = importo + importoiva;

                totnetto += importo;
                totiva += importoiva;
            }
            totlordo = totnetto + totiva;
            // The document is a class instance, so aggiorna_totali updates the caller's object.
            documento.aggiorna_totali(totlordo, totnetto, totiva);
        }

        /// <summary>
        /// Order of work: header and extra info (only when there are lines and id &lt;= 0), then
        /// every line, then the queue or local copies, then commit. When installazione_locale is
        /// false, header and extra-info inserts are queued twice, plain and npuntocassa.-prefixed,
        /// while line statements are queued once. When it is true, the npuntocassa copies run
        /// directly in the same transaction.
        /// </summary>
        public void inserisci_documento_caricoRitiroUsato(documento_ritiro_usato documento, bool installazione_locale)
        {
            string query = "";
            // statement_sql collects header, stock, article, serial and line statements.
            // statement_sql_2 holds only the usato_info_aggiuntive pair, so those rows are queued
            // after everything else.
            List<string> statement_sql = new List<string>();
            List<string> statement_sql_2 = new List<string>();

            MySqlConnection conn = new VellevikPcConnection.Connessione().connect_shop(ip, nomedb);
            // Every statement below, including the `sql` queue rows, shares this transaction, so
            // the document and its queued copies commit or roll back together.
            MySqlTransaction tran = conn.BeginTransaction();
            MySqlCommand command = conn.CreateCommand();
            command.Transaction = tran;

            try
            {
                
                
                // With no lines the header is neither totalled nor inserted and the loop below
                // does nothing, so the call commits an empty transaction.
                if (documento.dettagli.Count > 0)
                {
                    // Runs before the header list is built, so the totlordo/totnetto/totiva
                    // columns receive the freshly computed sums.
                    calcola_totali_documento_ritiroUsato(ref  documento);
                    #region ESEGUI INSERIMENTO
                    List<Statement> lista_statement_intestazione = new List<Statement>();
                    lista_statement_intestazione.Add(new Statement(documento.idcentro.ToString(), "idcentro", typeof(System.Int32)));
                    lista_statement_intestazione.Add(new Statement(documento.documento, "documento", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.numero_documento, "numerodoc", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.suffisso_documento, "suffisso_numero_doc", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.data_documento, "datadoc", typeof(System.DateTime)));
                    lista_statement_intestazione.Add(new Statement(documento.magazzino, "magazzino", typeof(System.String)));
                    
                    lista_statement_intestazione.Add(new Statement(documento.totlordo.ToString(), "totlordo", typeof(System.Decimal)));
                    lista_statement_intestazione.Add(new Statement(documento.totnetto.ToString(), "totnetto", typeof(System.Decimal)));
                    lista_statement_intestazione.Add(new Statement(documento.totiva.ToString(), "totiva", typeof(System.Decimal)));
                    
                    lista_statement_intestazione.Add(new Statement(documento.operatore, "operatore", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.causale, "causale", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.pi, "pi", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.cf, "cf", typeof(System.String)));

                    lista_statement_intestazione.Add(new Statement(documento.id_cliente, "id_cliente", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.c_codice_cliente, "c_codice_cliente", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.idcontatto, "idcontatto", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.idcentro_contatto, "idcentro_contatto", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.ragionesociale_c, "c_ragionesociale", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.nome_c, "c_nome", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.cognome_c, "c_cognome", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.indirizzo_c, "indirizzo", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.cap_c, "cap", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.localita_c, "localita", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.prov_c, "prov", typeof(System.String)));
                    lista_statement_intestazione.Add(new Statement(documento.nazione_c, "c_nazione", typeof(System.String)));
                    
                    
                    lista_statement_intestazione.Add(new Statement(documento.idoperatore.ToString(), "idoperatore", typeof(System.Int32)));
                    
                    
                    // Both data_iniziotrasporto and ora get the text now(), tagged as DateTime.
                    lista_statement_intestazione.Add(new Statement(@"now()", "data_iniziotrasporto", typeof(System.DateTime)));
                    lista_statement_intestazione.Add(new Statement(@"now()", "ora", typeof(System.DateTime)));

                    // mag_da and mag_a are added only when a sending warehouse is set; mag_a
                    // repeats magazzino.
                    if (!documento.magazzino_mittente.Equals(""))
                    {
                        lista_statement_intestazione.Add(new Statement(documento.magazzino_mittente, "mag_da", typeof(System.String)));
                        lista_statement_intestazione.Add(new Statement(documento.magazzino, "mag_a", typeof(System.String)));
                    }

                    // An id above zero means the header already exists. No carscar or
                    // usato_info_aggiuntive row is written, and the lines below attach to that id.
                    if (documento.id <= 0)
                    {
                        lista_statement_intestazione.Add(new Statement("now()", "data_movimento", typeof(System.DateTime)));

                        string insert_carscar = new Statement().crea_insert("carscar", lista_statement_intestazione);
                        // Appending last_insert_id() makes ExecuteScalar return the generated id
                        // of the new carscar row. If nothing comes back, Convert.ToInt32("")
                        // throws and the whole document rolls back.
                        insert_carscar += ";select last_insert_id()";
                        command.CommandText = insert_carscar;
                        string res = command.ExecuteScalar()?.ToString() ?? "";
                        documento.id = Convert.ToInt32(res);

                        // Adding the id before rebuilding the insert gives every copy of the
                        // header the same id as the shop row.
                        lista_statement_intestazione.Add(new Statement(documento.id.ToString(), "id", typeof(System.Int32)));
                        insert_carscar = new Statement().crea_insert("carscar", lista_statement_intestazione);
                        if (!installazione_locale)
                        {
                            statement_sql.Add(insert_carscar);
                            // Replace swaps every occurrence of "carscar" in the SQL text; here
                            // that is the table name.
                            statement_sql.Add(insert_carscar.Replace("carscar", "npuntocassa.carscar"));
                        }
                        else
                        {
                            // A local install writes the npuntocassa copy now instead of queueing
                            // it.
                            insert_carscar = insert_carscar.Replace("carscar", "npuntocassa.carscar");
                            command.CommandText = insert_carscar;
                            command.ExecuteNonQuery();
                        }

                        // True whenever last_insert_id returned a positive value, so a new header
                        // is followed by its extra-info row.
                        if (documento.id > 0)
                        {
                            List<Statement> lista_statement_aggiuntive_ritiro = new List<Statement>();
                            // id_carscar and idcentro_carscar link this row to the header;
                            // get_documento_usato and the report queries join on this pair.
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.id.ToString(), "id_carscar", typeof(System.Int32)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.idcentro.ToString(), "idcentro_carscar", typeof(System.String)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.accessori, "accessori", typeof(System.String)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.condizioni_prodotto, "condizioni_prodotto", typeof(System.String)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.docAnag, "doc_anag_tipo", typeof(System.String)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.docAnag_rilasciato_da, "doc_anag_rilasciato_da", typeof(System.String)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.docAnag_num, "doc_anag_numero", typeof(System.String)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.iban, "iban", typeof(System.String)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.pagamento, "pagamento", typeof(System.String)));
                            lista_statement_aggiuntive_ritiro.Add(new Statement(documento.consegna, "consegna", typeof(System.String)));
                            // Warranty number and date are stored together, and only when a number
                            // is given.
                            if (!documento.numdoc_garanzia.Equals(""))
                            {
                                lista_statement_aggiuntive_ritiro.Add(new Statement(documento.numdoc_garanzia, "numdoc_garanzia", typeof(System.String)));
                                lista_statement_aggiuntive_ritiro.Add(new Statement(documento.datadoc_garanzia, "datadoc_garanzia", typeof(System.DateTime)));
                            }
                            string insert_usato_info_aggiuntive = new Statement().crea_insert("usato_info_aggiuntive", lista_statement_aggiuntive_ritiro);
                            command.CommandText = insert_usato_info_aggiuntive;
                            // Runs the insert on the shop table; the copies then follow the same
                            // rule as the header.
                            string id_res = command.ExecuteScalar()?.ToString() ?? "";

                            if (!installazione_locale)
                            {
                                statement_sql_2.Add(insert_usato_info_aggiuntive);
                                statement_sql_2.Add(insert_usato_info_aggiuntive.Replace("usato_info_aggiuntive", "npuntocassa.usato_info_aggiuntive"));
                            }
                            else
                            {
                                insert_usato_info_aggiuntive = insert_usato_info_aggiuntive.Replace("usato_info_aggiuntive", "npuntocassa.usato_info_aggiuntive");
                                command.CommandText = insert_usato_info_aggiuntive;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    #endregion
                }

                // Runs for every line even when the header step was skipped, using documento.id as
                // the link.
                foreach (dettaglio_documento_ritiroUsato det in documento.dettagli)
                {
                    // A zero-quantity line leaves stock and article data untouched but still gets
                    // serials and a detail row. A negative qta lowers totcaricati and
                    // disponibilita.
                    if (det.qta != 0)
                    {
                        // Quotes inside the code are doubled so the literal stays valid SQL.
                        query = "update magazzino set totcaricati=totcaricati+" + det.qta.ToString() + ",disponibilita=disponibilita+" + det.qta.ToString() + " where codice='" + det.codice_.Replace("'","''") + "'";
                        command.CommandText = query;
                        command.ExecuteNonQuery();
                        statement_sql.Add(query);

                        decimal costo_netto = (det.costo - det.scontov_ordine);
                        // Only a positive net cost replaces costoultimo. The decimal is printed
                        // with the current culture, so a comma separator becomes a dot, e.g. 12,50
                        // becomes 12.50.
                        if (costo_netto > 0)
                        {
                            query = "update articolo set costoultimo=" + costo_netto.ToString().Replace(",", ".") + " where codice='" + det.codice_.Replace("'", "''") + "'";
                            command.CommandText = query;
                            command.ExecuteNonQuery();
                            statement_sql.Add(query);
                        }

                        // Refreshes datacarico to the server time for each line with a non-zero
                        // qta.
                        query = "update articolo set datacarico=now() where codice='" + det.codice_.Replace("'", "''") + "'";
                        command.CommandText = query;
                        command.ExecuteNonQuery();
                        statement_sql.Add(query);
                    }

                    #region inserimento imei

                    // Collects this line's serials as "a;b;" for the imei column of its
                    // dettagli_carscar row.
                    string imei_carscar = "";
                    for (int i = 0; i < det.seriali.Count; i++)
                    {
                        string imei_app = det.seriali[i].Trim();
                        string id_primoacquisto = "";
                        string idcentro_primoacquisto = "";
                        string costo_primoacquisto = "";
                        string data_primoacquisto = "";
                        string mag_primoacquisto = "";
                        // A serial containing ';' carries first-purchase data in fixed positions:
                        // imei;date;id;centre;cost;warehouse. Fewer than six parts throws
                        // IndexOutOfRangeException, which rolls back the document.
                        if (imei_app.Contains(";"))
                        {
                            string[] imei_app_1 = imei_app.Split(';');
                            imei_app = imei_app_1[0];
                            data_primoacquisto = imei_app_1[1];

                            id_primoacquisto = imei_app_1[2];
                            idcentro_primoacquisto = imei_app_1[3];
                            costo_primoacquisto = imei_app_1[4];
                            mag_primoacquisto = imei_app_1[5];
                        }
                        else
                        {
                            // Without that data, this document counts as the first purchase: its
                            // id, centre and warehouse, with the net unit cost costo −
                            // scontov_ordine. The empty date later becomes now().
                            data_primoacquisto = "";
                            id_primoacquisto = documento.id.ToString();
                            idcentro_primoacquisto = documento.idcentro.ToString();
                            costo_primoacquisto = (det.costo - det.scontov_ordine).ToString();
                            mag_primoacquisto = documento.magazzino;
                        }
                        // A blank serial is skipped entirely and adds nothing to imei_carscar.
                        if (!imei_app.Equals(""))
                        {
                            string stato_imei = "";
                            
                            // A failed lookup is ignored; stato_imei stays empty, so the serial is
                            // handled as never loaded.
                            try
                            {
                                DataTable dtstatoimei = new DataTable();
                                string select_stato_imei = "select * from imei_caricati where imei=@imei";
                                MySqlDataAdapter da_dtstatoimei = new MySqlDataAdapter(select_stato_imei, conn);
                                da_dtstatoimei.SelectCommand.Parameters.AddWithValue("@imei", imei_app);
                                da_dtstatoimei.Fill(dtstatoimei);
                                // Only the first matching row's stato is used.
                                if (dtstatoimei.Rows.Count > 0)
                                    stato_imei = dtstatoimei.Rows[0]["stato"]?.ToString() ?? "";
                            }
                            catch (Exception ex) { }

                            imei_carscar = imei_carscar + imei_app.Trim() + ";";

                            // Throws if the serial is already loaded, which aborts the whole
                            // document through the outer catch.
                            gestione_imei_ritiroUsato(stato_imei, imei_app, det.codice_, command, ref  statement_sql, documento.id.ToString(), documento.idcentro.ToString(), id_primoacquisto, idcentro_primoacquisto, costo_primoacquisto, data_primoacquisto, mag_primoacquisto);
                        }
                    }
                    #endregion

                    #region inserimento dettagli carsar

                    // qta and qtaarr both get the line quantity. codiceordine and idcentro link
                    // the row to the header, and costo_ultimo stores costo before scontov_ordine
                    // is subtracted.
                    List<Statement> lista_statement_dettaglio = new List<Statement>();
                    lista_statement_dettaglio.Add(new Statement(det.codice_, "codice", typeof(System.String)));
                    lista_statement_dettaglio.Add(new Statement(det.descrizione, "desc_articolo", typeof(System.String)));
                    lista_statement_dettaglio.Add(new Statement(det.qta.ToString(), "qta", typeof(System.Int32)));
                    lista_statement_dettaglio.Add(new Statement(det.qta.ToString(), "qtaarr", typeof(System.Int32)));
                    lista_statement_dettaglio.Add(new Statement(documento.id.ToString(), "codiceordine", typeof(System.Int32)));
                    lista_statement_dettaglio.Add(new Statement(documento.idcentro.ToString(), "idcentro", typeof(System.Int32)));
                    lista_statement_dettaglio.Add(new Statement(det.aliquota_iva.ToString(), "iva", typeof(System.Int32)));
                    lista_statement_dettaglio.Add(new Statement(det.id_riga.ToString(), "id_riga", typeof(System.Int32)));
                    lista_statement_dettaglio.Add(new Statement(det.costo.ToString(), "costo_ultimo", typeof(System.Decimal)));
                    lista_statement_dettaglio.Add(new Statement(imei_carscar, "imei", typeof(System.String)));
                    lista_statement_dettaglio.Add(new Statement(documento.operatore, "operatore", typeof(System.String)));
                    
                    lista_statement_dettaglio.Add(new Statement(det.scontop_ordine, "scontop_ordine", typeof(System.String)));
                    lista_statement_dettaglio.Add(new Statement(det.scontov_ordine.ToString(), "scontov_ordine", typeof(System.Decimal)));

                    lista_statement_dettaglio.Add(new Statement(det.codiceiva, "codice_iva", typeof(System.String)));
                    
                    string insert_dettagli_carscar = new Statement().crea_insert("dettagli_carscar", lista_statement_dettaglio);
                    command.CommandText = insert_dettagli_carscar;
                    command.ExecuteNonQuery();
                    // Recorded so the local branch below can copy it into
                    // npuntocassa.dettagli_carscar.
                    statement_sql.Add(insert_dettagli_carscar);
                    #endregion
                }

                //creazione del documento in locale
                if (!installazione_locale)
                {
                    // Queues every collected statement, then the usato_info_aggiuntive pair, as
                    // `sql` rows on the same transactional command.
                    new AlraLix.zalrovia_pdv.db_utility_pdv().insert_sql(statement_sql, command);
                    if(statement_sql_2.Count>0)
                        new AlraLix.zalrovia_pdv.db_utility_pdv().insert_sql(statement_sql_2, command);
                }
                else
                {
                    // A local install has already written the header and extra info to
                    // npuntocassa, so only dettagli_carscar inserts are copied here. Stock,
                    // article and serial statements are not replayed.
                    foreach (string stmt in statement_sql)
                    {
                        if (!stmt.Contains("dettagli_carscar"))
                            continue;
                        query = stmt.Replace("dettagli_carscar", "npuntocassa.dettagli_carscar");
                        command.CommandText = query;
                        command.ExecuteNonQuery();
                    }
                }

                tran.Commit();
                conn.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including the already-loaded serial exception, undoes every insert
                // and update above before the exception propagates.
                tran.Rollback();
                conn.Close();

                throw ex;
            }
        }

        /// <summary>
        /// Decides from the current imei_caricati stato how to record a loaded serial. A stato of
        /// "1" aborts with an exception. "0" deletes the old row and inserts a new one with stato
        /// 1. An empty stato inserts a new row, and any other stato writes nothing. Each executed
        /// statement is appended to statement_sql.
        /// </summary>
        private void gestione_imei_ritiroUsato(string stato_imei_old, string imei, string codice, MySqlCommand command, ref List<string> statement_sql, string id_documento, string idcentro_documento, string id_primoacquisto, string idcentro_primoacquisto, string costo_primoacquisto, string data_primoacquisto, string mag_primoacquisto)
        {
            if (!stato_imei_old.Equals(""))
            {
                if (stato_imei_old.Equals("1"))
                {
                    throw new Exception("L'IMEI " + imei + " RISULTA GIA' CARICO A MAGAZZINO");
                }
                if (stato_imei_old.Equals("0"))
                {
                    // An empty date becomes the SQL now(); otherwise the date is parsed and
                    // written unquoted as yyyyMMdd digits.
                    if (data_primoacquisto.Equals(""))
                        data_primoacquisto = "now()";
                    else
                        data_primoacquisto = Convert.ToDateTime(data_primoacquisto).ToString("yyyyMMdd");
                    // id_primoacquisto and idcentro_primoacquisto go through Convert.ToInt32, so
                    // non-numeric values throw. The cost is escaped and written with a dot
                    // separator, and the warehouse is escaped. The delete and the insert run as
                    // one multi-statement command.
                    string query = "delete from imei_caricati where imei='" + imei.Replace("'", "''") + "';insert into imei_caricati(imei,codice,stato,id_doc_carico,idcentro_carico,data_primoacquisto,id_primoacquisto,idcentro_primoacquisto,costo_primoacquisto,mag_primoacquisto) values ('" + imei.Replace("'", "''") + "','" + codice.Replace("'", "''") + "',1," + id_documento + "," + idcentro_documento + "," + data_primoacquisto + "," + Convert.ToInt32(id_primoacquisto).ToString() + "," + Convert.ToInt32(idcentro_primoacquisto).ToString() + ",'" + MySqlHelper.EscapeString(costo_primoacquisto.ToString().Replace(",", ".")) + "','" + MySqlHelper.EscapeString(mag_primoacquisto) + "')";
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                    statement_sql.Add(query);
                }
            }
            else
            {
                // With no previous row, this is the same insert as the stato 0 case, without the
                // delete.
                if (data_primoacquisto.Equals(""))
                    data_primoacquisto = "now()";
                else
                    data_primoacquisto = Convert.ToDateTime(data_primoacquisto).ToString("yyyyMMdd");
                string query = "insert into imei_caricati(imei,codice,stato,id_doc_carico,idcentro_carico,data_primoacquisto,id_primoacquisto,idcentro_primoacquisto,costo_primoacquisto,mag_primoacquisto) values ('" + imei.Replace("'", "''") + "','" + codice.Replace("'","''") + "',1," + id_documento + "," + idcentro_documento + "," + data_primoacquisto + "," + Convert.ToInt32(id_primoacquisto).ToString() + "," + Convert.ToInt32(idcentro_primoacquisto).ToString() + ",'" + MySqlHelper.EscapeString(costo_primoacquisto.ToString().Replace(",", ".")) + "','" + MySqlHelper.EscapeString(mag_primoacquisto) + "')";
                command.CommandText = query;
                command.ExecuteNonQuery();
                statement_sql.Add(query);
            }
        }

        /// <summary>
        /// Returns one row per dettagli_carscar line of the carscar document matching id, centre
        /// and document type. Contact email, phone and birth data are left-joined, and the
        /// usato_info_aggiuntive columns are inner-joined, so a header without that row returns
        /// nothing. Null arguments are sent as empty strings, and errors give an empty table.
        /// </summary>
        public DataTable get_documento_usato(string id, string idcentro, string tipodoc_uato)
        {
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection conn = new VellevikPcConnection.Connessione().connect_shop(ip, nomedb);
                // u.pagamento is aliased pagamento_usato so it stays distinct from any pagamento
                // column in c.*.
                string select_sql = "select * from (select c.*,u.id_carscar,u.idcentro_carscar,u.accessori,u.condizioni_prodotto,u.doc_anag_tipo,u.doc_anag_rilasciato_da,u.doc_anag_numero,u.iban,u.pagamento as pagamento_usato,u.consegna,u.numdoc_garanzia,u.datadoc_garanzia from";
                select_sql += " (SELECT carscar.*,co.email,co.cellulare,co.luogo_nascita,co.data_nascita from carscar LEFT JOIN";
                select_sql += " contatti as co on carscar.idcontatto=co.id and carscar.idcentro_contatto=co.idcentro";
                select_sql += " where carscar.id=@id and carscar.idCentro=@idcentro and carscar.Documento=@tipodoc) as c";
                select_sql += " join usato_info_aggiuntive as u on c.id=u.id_carscar and c.idCentro=u.idcentro_carscar";
                select_sql += " ) as cu join dettagli_carscar as d on cu.id=d.CodiceOrdine and cu.idCentro=d.idCentro";
                MySqlDataAdapter da = new MySqlDataAdapter(select_sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@id", id ?? "");
                da.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro ?? "");
                da.SelectCommand.Parameters.AddWithValue("@tipodoc", tipodoc_uato ?? "");
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex) { }

            return dt;
        }

        /// <summary>
        /// Lists RU rows of vendite_elaborazione_dettagli on the master connection, filtered by
        /// centres and dates, with the customer name and the article prezzo. Both joins are inner,
        /// so rows without a matching contact or article are dropped.
        /// </summary>
        public DataTable get_documenti_usato(string dal, string al, List<int> idcentri_selezionati)
        {
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection conn = new VellevikPcConnection.Connessione().connect_master(ip);
                string select_sql = "select ru_c.id,ru_c.idcentro,ru_c.magazzino,ru_c.idcontatto, ru_c.idcentro_contatto,ru_c.numerodoc,ru_c.datadoc,ru_c.documento,ru_c.codice,ru_c.descrizione,ru_c.imei,ru_c.idoperatore,ru_c.operatore,ru_c.costo";
                select_sql += ",CONCAT(ru_c.nome, ' ',ru_c.cognome) as cliente , a.prezzo from ";
                select_sql+= "(select ru.*,c.nome,c.cognome from ";
                select_sql+= "(select * from vendite_elaborazione_dettagli where documento = 'RU' ";
                
                // With [3,5] this gives "and (idcentro='3' or idcentro='5' ) "; an empty list
                // leaves every centre in.
                String idcentriTemp = "";
                for (int i = 0; i < idcentri_selezionati.Count; i++)
                {
                    if (idcentriTemp.Equals(""))
                        idcentriTemp = "and (idcentro='" + idcentri_selezionati[i].ToString() + "' ";
                    else
                        idcentriTemp += "or idcentro='" + idcentri_selezionati[i].ToString() + "' ";
                }
                if (!idcentriTemp.Equals(""))
                    select_sql += idcentriTemp + ") ";
                if (!dal.Equals(""))
                    select_sql += "and datadoc>=" + Convert.ToDateTime(dal).ToString("yyyyMMdd") + " ";
                if (!al.Equals(""))
                    select_sql += "and datadoc<=" + Convert.ToDateTime(al).ToString("yyyyMMdd") + " ";
                // The row-constructor comparison requires both the contact id and its idcentro to
                // match.
                select_sql+= ") as ru join contatti as c on (ru.idcontatto, ru.idcentro_contatto) = (c.id, c.idcentro) ";
                select_sql += ") as ru_c join articolo as a on ru_c.codice = a.codice";
                MySqlDataAdapter da = new MySqlDataAdapter(select_sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex) { }

            return dt;
        }
    }
}
