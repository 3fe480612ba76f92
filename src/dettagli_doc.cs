/*
 * Holds one detail row of a document as public fields and moves it between those fields and MySQL
 * tables, chiefly dettagli_carscar, imei_caricati and salvadanai_vendite. Several writers build
 * SQL text from the fields, run it on the connection of a caller's transaction, and then either
 * add the same text to the caller's elenco_script list as a script_sql or hand it to
 * DB_Utility.scriviInSql with a remote ip. The readers open their own connection, to the
 * obj_magazzino store when it is set or to the master at ip_server otherwise, and return new
 * dettagli_doc objects built row by row. aggiorna_costoimei walks the semicolon-separated
 * imei_caricati text and calls itself for other stores when an imei came from a TRA document,
 * using elenco_pdv_aggiornati to avoid visiting a store twice. Callers set idDocumento, idcentro,
 * cod_articolo and, for the store-side writers, obj_magazzino before calling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Mutable row object: callers fill the public fields, then call one writer, or call a reader
    /// on a template whose idDocumento, idcentro and obj_magazzino are set. elenco_negozi and
    /// ip_server are handed on unchanged to every DB_Utility, daticentri, imei and dettagli_campi
    /// this class creates.
    /// </summary>
    public class dettagli_doc
    {
        /// <summary>
        /// Set only by the constructors; passed through to DB_Utility, daticentri, imei and
        /// getDettCampiDoc, and copied into every object the readers create.
        /// </summary>
        DataTable elenco_negozi = null;
        //dati connessione
        public string ip_server = "";
        /// <summary>
        /// Written as CodiceOrdine on insert and used as the codiceordine filter on every read and
        /// update; inserisciDettagliDocumento also compares it numerically with id_inventario of
        /// old imei rows.
        /// </summary>
        public long idDocumento = 0;
        /// <summary>
        /// Written into the row by inserisciDettagliDocumento and used as a filter by the readers
        /// and by update_dettagliodoc_sbloccoordine; inserisciDettDocumento writes a literal 0
        /// instead.
        /// </summary>
        public int idcentro = 0;
        public string cod_articolo = "";
        public string cod_ean = "";
        public string descrizione = "";
        public string descrizione_scontrino = "";
        /// <summary>
        /// Cost of the row; minus sconto_valore it gives the purchase cost used for prezzo_acq, for
        /// imei cost updates and for the costo_primoacquisto of loaded imei rows.
        /// </summary>
        public double costo_ultimo = 0;
        /// <summary>
        /// Derived, not read from the database: the readers and update_dettagliodoc_sbloccoordine
        /// set it to costo_ultimo - sconto_valore, e.g. 100 - 15 = 85. aggiorna_costoimei uses it
        /// as the new cost for rows of CO documents.
        /// </summary>
        public double prezzo_acq = 0;
        /// <summary>
        /// Compared with prezzo_acq after rounding both to two decimals in
        /// inserisciDettagliDocumento; when they differ the imei costs of the store are
        /// recalculated.
        /// </summary>
        public double prezzo_acquisto_vecchio = 0;
        public double prezzo_vendita = 0;
        /// <summary>
        /// Filled only by the readers as prezzo_vendita / (1 + iva / 100.0), e.g. 122 with iva 22
        /// gives 122 / 1.22 = 100.
        /// </summary>
        public double prezzo_vendita_noiva = 0;
        public double prezzo_vendita_vecchio = 0;
        public double prezzoarr = 0;
        public string codice_iva = "";
        /// <summary>
        /// Integer percentage; the readers divide it by 100.0 so the division is done in floating
        /// point and 22 becomes 0.22, not 0.
        /// </summary>
        public int iva = 0;
        public string scontrino = "";
        public string note_dett = "";
        public string imei = "";
        public string sim = "";
        public string fatt_ds = "";
        public string numtel = "";
        public string idGiftCard = "";
        public string sconto_percentuale = "";
        /// <summary>
        /// The readers take scontov_ordine, and only when that is 0 (or null) fall back to the
        /// sconto column.
        /// </summary>
        public double sconto_valore = 0;
        public int QTA = 0;
        /// <summary>
        /// Maps the qtaarr column; update_dettagliodoc_sbloccoordine changes qtaarr in the database
        /// by QTA, not by this field.
        /// </summary>
        public int qta_arrivata = 0;
        /// <summary>
        /// Row number inside the document; the readers order by it and it is the id_riga key that
        /// joins rows to campi and salvadanai_vendite.
        /// </summary>
        public int IDRIGA = 0;
        public string id_premio = "";
        public string id_sottopremio = "";
        /// <summary>
        /// Semicolon-separated list such as "A;B;"; every consumer splits on ';' and skips empty
        /// pieces, so a trailing separator is harmless and an empty string means no imei work at
        /// all.
        /// </summary>
        public string imei_caricati = "";
        public string formule = "";
        /// <summary>
        /// Extra fields of the row; the insert methods stamp idDocumento on each before writing,
        /// and the readers replace the list only when obj_magazzino is set.
        /// </summary>
        public List<dettagli_campi> campi = new List<dettagli_campi>();
        public bool IsOrdine = false;
        public bool AggiornaTutti = false;
        /// <summary>
        /// Written into aggiorna_prezzo unquoted through bool.ToString(), so the SQL receives True
        /// or False.
        /// </summary>
        public bool AggiornaPrezzo = false;
        public bool Aggiornacosto = false;
        /// <summary>
        /// Store code looked up with dammi_dati_centro to find nomedb and iplocal; only the
        /// four-argument constructor sets it, so objects made by the readers keep "".
        /// </summary>
        public string cod_magazzino = "";
        public string operatore="";
        /// <summary>
        /// Store descriptor: when set, the readers connect to its ip and nomedb; its ip_remoto is
        /// the destination of every queued script and its magazzino name feeds aggiorna_costoimei,
        /// so the store-side writers need it non-null.
        /// </summary>
        public daticentri obj_magazzino = null;
        /// <summary>
        /// Set by getListDettDoc to true unless the article column text is exactly "0"; a null
        /// column gives "" and therefore true.
        /// </summary>
        public bool articolo_conimei = false;
        public bool articolo_consim = false;
        /// <summary>
        /// When true, inserisciDettagliDocumento appends an update that puts the imei rows tied to
        /// this document back to stato=1 with id_doc and idcentro reset to 0.
        /// </summary>
        public bool riapri_imei = false;
        /// <summary>
        /// Stored here by the constructor and by inserisciDettagliDocumento, which reads carico and
        /// scarico from its own dtrtipomov argument.
        /// </summary>
        public DataRow dtr_tipoMov = null;
        /// <summary>
        /// Optional table of imei rows previously on the document, with imei, stato and
        /// id_inventario columns; inserisciDettagliDocumento uses it to decide which imei must not
        /// be reloaded.
        /// </summary>
        public DataTable imei_vecchi_documento = null;
        public string clientepda = "";

        /// <summary>
        /// Minimal constructor used by the readers for each row; leaves obj_magazzino, dtr_tipoMov
        /// and cod_magazzino unset.
        /// </summary>
        public dettagli_doc(DataTable elenco_negozi_attivi,string ip_serv)
        {
            elenco_negozi = elenco_negozi_attivi;
            ip_server = ip_serv;
        }

        /// <summary>
        /// Full constructor for the store-side writers; tipomov is only stored, the writers take
        /// their own movement row.
        /// </summary>
        public dettagli_doc(DataTable elenco_negozi_attivi, string ip_serv,daticentri magazzino,DataRow tipomov)
        {
            elenco_negozi = elenco_negozi_attivi;
            ip_server = ip_serv;
            obj_magazzino = magazzino;
            dtr_tipoMov = tipomov;
            // cod_magazzino is filled only when a store is given, otherwise it stays "" and a
            // later dammi_dati_centro lookup finds whatever "" matches.
            if (magazzino != null)
                cod_magazzino = magazzino.codice.ToString() ?? "";
         }
        ///inserisce la riga del documento
        ///<param name="trans">oggetto transazione</param>
        public void inserisciDettDocumento(MySqlTransaction trans,bool inserisci_sql)
        {
          // Inserts the row on the connection of trans with a reduced column set and idcentro
          // fixed to 0, then inserts every entry of campi on the same transaction. Errors are
          // printed to standard error and thrown again, so trans stays under the caller's control.
          // When inserisci_sql is true the same SQL text is then passed to scriviInSql with the
          // iplocal of the store found from cod_magazzino.
          MySqlConnection connection = null; 
          int stato = 0; bool ok = false;string sql = "";
          try
          {
              connection = trans.Connection;
              MySqlCommand command = new MySqlCommand();
              command.Connection = connection;
              // Doubles are formatted with ToString() and any comma is swapped for a dot, so 12,5
              // under a comma-decimal culture becomes 12.5 in the SQL; text values have quotes
              // doubled or go through MySqlHelper.EscapeString.
              sql = "insert into dettagli_carscar(idcentro,CodiceOrdine,Codice,costo_ultimo,prezzo,scontop_ordine,scontov_ordine,codice_iva,iva,qta,id_riga,formule,clientepda,prezzoarr) values (0,'" + idDocumento.ToString() + "','" + cod_articolo.Replace("'", "''") + "','" + costo_ultimo.ToString().Replace(",", ".") + "','" + prezzo_vendita.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(sconto_percentuale) + "','" + sconto_valore.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(codice_iva) + "','" + iva.ToString() + "','" + QTA.ToString() + "','"+IDRIGA.ToString()+"','" + formule.Replace("'","''") + "','" + clientepda.Replace("'","''") + "','"+prezzoarr.ToString().Replace(",",".")+"')";
              command.CommandText = sql;
              stato = command.ExecuteNonQuery();
              //inserisco i campi 
              foreach (dettagli_campi campo in campi)
              {
                  // Each campo is given this row's idDocumento before its own insert, so fields
                  // built before the document id was known still point at the right document.
                  campo.idDocumento = idDocumento;
                  campo.inserisciCampiDett(trans);
              }
              command.Dispose();
              ok=true;
          }
          catch (Exception ex)
          {
              Console.Error.WriteLine(ex.Message);
              throw (ex);
          }
          //inserisco su sql principale
          if (inserisci_sql)
          {
              // Runs outside the try block: if dammi_dati_centro returns no rows, Rows[0] throws
              // IndexOutOfRangeException without the stderr log, after the row and its campi are
              // already written on trans.
              DataTable tb = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(cod_magazzino);
              string nomedb = tb.Rows[0]["nomedb"].ToString();
              string ip_remoto = tb.Rows[0]["iplocal"].ToString();
              // Hands the exact insert text plus trans and the store ip to scriviInSql.
              new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql, trans, ip_remoto);
          }
          
        }
        //inserisce la riga del documento
        ///<param name="trans">oggetto transazione</param>
        public void modificaDettDocumento(MySqlTransaction trans, MySqlTransaction trans_magazzino)
        {
           // Inserts the same reduced row twice, once on the trans connection and once on the
           // trans_magazzino connection, then passes the text to scriviInSql for the store's
           // iplocal and inserts campi on trans only. Any failure, including an empty lookup, is
           // logged and thrown again.
           DB_Utility util = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection connection = null; MySqlConnection conn_magazzino; 
            int stato = 0; bool ok = false; string sql = "";
            
            try
            {
                connection = trans.Connection;
                MySqlCommand command = new MySqlCommand();
                command.Connection = connection;

                conn_magazzino = trans_magazzino.Connection;
                MySqlCommand command_magazzino = conn_magazzino.CreateCommand();
                // Column list differs from inserisciDettDocumento: no idcentro, codice_iva,
                // formule, clientepda or prezzoarr, so those columns take their database defaults.
                sql = "insert into dettagli_carscar(CodiceOrdine,Codice,costo_ultimo,prezzo,scontop_ordine,scontov_ordine,iva,qta,id_riga) values ('" + idDocumento.ToString() + "','" + cod_articolo.Replace("'", "''") + "','" + costo_ultimo.ToString().Replace(",", ".") + "','" + prezzo_vendita.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(sconto_percentuale) + "','" + sconto_valore.ToString().Replace(",", ".") + "','" + iva.ToString() + "','" + QTA.ToString() + "','" + IDRIGA.ToString() + "')";
                command.CommandText = sql;
                stato = command.ExecuteNonQuery();
                command_magazzino.CommandText = sql;
                // The second execution writes the identical text on the store transaction, so both
                // databases get the row before the remote copy is queued.
                command_magazzino.ExecuteNonQuery();
                // Lookup by cod_magazzino; Rows[0] throws here inside the try if the store is not
                // found, and the exception is rethrown after logging.
                DataTable tb = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(cod_magazzino);
                string nomedb = tb.Rows[0]["nomedb"].ToString();
                string ip_remoto = tb.Rows[0]["iplocal"].ToString();
                util.scriviInSql(sql, trans, ip_remoto);
                foreach (dettagli_campi campo in campi)
                {
                    campo.idDocumento = idDocumento;
                    // campi go only to trans; the trans_magazzino database receives the row
                    // without its fields.
                    campo.inserisciCampiDett(trans);
                }
                command.Dispose();
                command_magazzino.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw (ex);
            }
        }

        //ritorna il dettaglio del documento
        public DataTable getDettDoc()
        {
            // Opens a master connection for ip_server and fills a DataTable with the rows whose
            // codiceordine equals idDocumento, without any idcentro filter. Errors are printed and
            // an empty or partly filled table is returned; the connection is closed in finally.
            VodaPcConnection.Connessione conn = new VodaPcConnection.Connessione();
            MySqlConnection connection = null;
            DataTable tb = new DataTable();string sql="";
            try
            {
                connection = conn.connect_master(ip_server);
                // qtaarr is aliased to qta_arrivata so the column name matches the field used
                // elsewhere.
                sql = "Select dettagli_carscar.qtaarr as qta_arrivata,dettagli_carscar.Codice,dettagli_carscar.costo_ultimo,dettagli_carscar.scontop_ordine,dettagli_carscar.scontov_ordine,dettagli_carscar.qta,dettagli_carscar.iva,dettagli_carscar.prezzo from dettagli_carscar where codiceordine=" + idDocumento.ToString();
                MySqlDataAdapter adp = new MySqlDataAdapter(sql, connection);
                // Invariant locale on the table keeps its sorting and filtering independent of the
                // machine culture.
                tb.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adp.Fill(tb);
                adp.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                connection.Close();
            }
            return tb;
        }

        public List<dettagli_doc> getListDettDoc()
        {
            // Connection target: the store database of obj_magazzino when set, otherwise the
            // master; opened before the try, so a connection failure reaches the caller.
            MySqlConnection connection = null;
            if (obj_magazzino != null)
                connection = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            else
                connection = new Connessione().connect_master(ip_server);

            DataTable tb = new DataTable();
            string sql = "";
            List<dettagli_doc> lista = new List<dettagli_doc>();
            try
            {
                // First half of a UNION: rows that carry their own desc_articolo keep it, and the
                // LEFT JOIN keeps them even if the code has no article record.
                sql = "select * from (Select codice_iva,qtaarr,idcentro,id_riga,d.codice,a.CodiceBarre as ean,desc_articolo as descrizione,descrizione_scontrino as etichetta_scontrino,costo_ultimo,scontop_ordine,scontov_ordine,sconto,qta,d.iva,d.prezzo,d.imei,d.sim,d.prezzoarr,d.fatturaDS,d.clientepda,d.ntelefono,id_premio,id_sotto_premio,d.scontrino,d.note,a.imei as articolo_conimei,a.sim as articolo_consim from dettagli_carscar as d left join articolo as a on d.codice=a.codice where codiceordine=" + idDocumento.ToString() + " and idcentro=" + idcentro.ToString() + " and desc_articolo<>''";
                // Second half: rows with empty or null desc_articolo take the article's
                // descrizione and etichetta_scontrino through an inner JOIN, so such rows are
                // dropped when no article matches. The outer select orders the union by id_riga.
                sql = sql + " union Select d.codice_iva,d.qtaarr,idcentro,id_riga,d.codice,a.CodiceBarre as ean,a.descrizione,a.etichetta_scontrino,d.costo_ultimo,scontop_ordine,scontov_ordine,sconto,qta,d.iva,d.prezzo,d.imei,d.sim,d.prezzoarr,d.fatturaDS,d.clientepda,d.ntelefono,d.id_premio,d.id_sotto_premio,d.scontrino,d.note,a.imei as articolo_conimei,a.sim as articolo_consim from dettagli_carscar as d join articolo as a on d.codice=a.codice where codiceordine=" + idDocumento.ToString() + " and idcentro=" + idcentro.ToString() + " and (d.desc_articolo='' or d.desc_articolo is null)) as tutto order by id_riga asc ";
                MySqlCommand command_tipomov = new MySqlCommand(sql, connection);
                MySqlDataReader dr = command_tipomov.ExecuteReader();

                while (dr.Read())
                {
                    // Each row becomes a new object from the minimal constructor; the document
                    // keys and store are copied from this template, cod_magazzino is not.
                    dettagli_doc dettaglio = new dettagli_doc(elenco_negozi,ip_server);
                    dettaglio.idDocumento = idDocumento;
                    dettaglio.idcentro = idcentro;
                    dettaglio.obj_magazzino = obj_magazzino;
                    // Pattern used for every column: DBNull becomes "" for text and 0 for numbers,
                    // so nulls never reach the fields.
                    dettaglio.cod_articolo = (Convert.IsDBNull(dr["Codice"])) ? "" : Convert.ToString(dr["Codice"]) ?? "";
                    dettaglio.cod_ean = (Convert.IsDBNull(dr["ean"])) ? "" : Convert.ToString(dr["ean"]) ?? "";
                    dettaglio.descrizione = (Convert.IsDBNull(dr["descrizione"])) ? "" : Convert.ToString(dr["descrizione"]) ?? "";
                    dettaglio.descrizione_scontrino = (Convert.IsDBNull(dr["etichetta_scontrino"])) ? "" : Convert.ToString(dr["etichetta_scontrino"]) ?? "";
                    dettaglio.costo_ultimo = (Convert.IsDBNull(dr["costo_ultimo"])) ? 0 : Convert.ToDouble(dr["costo_ultimo"]);
                    dettaglio.prezzoarr = (Convert.IsDBNull(dr["prezzoarr"])) ? 0 : Convert.ToDouble(dr["prezzoarr"]);
                    dettaglio.prezzo_vendita = (Convert.IsDBNull(dr["prezzo"])) ? 0 : Convert.ToDouble(dr["prezzo"]);
                    dettaglio.iva = (Convert.IsDBNull(dr["iva"])) ? 0 : Convert.ToInt32(dr["iva"]);
                    dettaglio.codice_iva = (Convert.IsDBNull(dr["iva"])) ? "" : Convert.ToString(dr["codice_iva"]) ?? "";
                    // Example: prezzo 61 and iva 22 give 61 / 1.22 = 50; iva 0 leaves the price
                    // unchanged.
                    dettaglio.prezzo_vendita_noiva = dettaglio.prezzo_vendita / (1 + dettaglio.iva / 100.0);
                    dettaglio.sconto_percentuale = (Convert.IsDBNull(dr["scontop_ordine"])) ? "" : Convert.ToString(dr["scontop_ordine"]) ?? "";
                    dettaglio.sconto_valore = (Convert.IsDBNull(dr["scontov_ordine"])) ? 0 : Convert.ToDouble(dr["scontov_ordine"]);
                    // Example: scontov_ordine 0 and sconto 5 give sconto_valore 5; a non-zero
                    // scontov_ordine wins over sconto.
                    if (dettaglio.sconto_valore == 0)
                        dettaglio.sconto_valore = (Convert.IsDBNull(dr["sconto"])) ? 0 : Convert.ToDouble(dr["sconto"]);
                    // Example: costo_ultimo 40 and sconto_valore 5 give prezzo_acq 35.
                    dettaglio.prezzo_acq = dettaglio.costo_ultimo - dettaglio.sconto_valore;
                    dettaglio.QTA = (Convert.IsDBNull(dr["qta"])) ? 0 : Convert.ToInt32(dr["qta"]);
                    dettaglio.qta_arrivata = (Convert.IsDBNull(dr["qtaarr"])) ? 0 : Convert.ToInt32(dr["qtaarr"]);
                    dettaglio.IDRIGA = (Convert.IsDBNull(dr["id_riga"])) ? 0 : Convert.ToInt32(dr["id_riga"]);
                    dettaglio.scontrino = (Convert.IsDBNull(dr["scontrino"])) ? "" : Convert.ToString(dr["scontrino"]) ?? "";
                    dettaglio.note_dett = (Convert.IsDBNull(dr["note"])) ? "" : Convert.ToString(dr["note"]) ?? "";
                    dettaglio.imei = (Convert.IsDBNull(dr["imei"])) ? "" : Convert.ToString(dr["imei"]) ?? "";
                    // Null-safe read: DBNull prints as "", so only the literal text "0" marks the
                    // article as false.
                    string valore = dr["articolo_conimei"]?.ToString()??"";
                    dettaglio.articolo_conimei = (!valore.Equals("0")); 
                    valore = dr["articolo_consim"]?.ToString()??"";
                    dettaglio.articolo_consim=(!valore.Equals("0")); 
                    
                    //recupero i campi
                    if (obj_magazzino != null)
                    {
                        dettagli_campi cmp = new dettagli_campi();
                        // Chained assignments set both the campo and the new row object, so
                        // ip_server, idDocumento and idcentro end up equal on both.
                        cmp.ip_server=dettaglio.ip_server=ip_server;
                        cmp.idDocumento=dettaglio.idDocumento=idDocumento;
                        cmp.cod_articolo=dettaglio.cod_articolo;
                        cmp.IDRIGA=dettaglio.IDRIGA;
                        cmp.cod_magazzino = cod_magazzino;
                        cmp.id_centro = dettaglio.idcentro = idcentro;
                        dettaglio.campi = cmp.getDettCampiDoc(elenco_negozi);
                    }
                    dettaglio.id_premio = (Convert.IsDBNull(dr["id_premio"])) ? "" : Convert.ToString(dr["id_premio"]) ?? "";
                    dettaglio.id_sottopremio = (Convert.IsDBNull(dr["id_sotto_premio"])) ? "" : Convert.ToString(dr["id_sotto_premio"]) ?? "";
                    dettaglio.imei = (Convert.IsDBNull(dr["imei"])) ? "" : Convert.ToString(dr["imei"]) ?? "";
                    dettaglio.sim = (Convert.IsDBNull(dr["sim"])) ? "" : Convert.ToString(dr["sim"]) ?? "";
                    dettaglio.fatt_ds = (Convert.IsDBNull(dr["fatturaDS"])) ? "" : Convert.ToString(dr["fatturaDS"]) ?? "";
                    dettaglio.clientepda = (Convert.IsDBNull(dr["clientepda"])) ? "" : Convert.ToString(dr["clientepda"]) ?? "";
                    dettaglio.numtel = (Convert.IsDBNull(dr["ntelefono"])) ? "" : Convert.ToString(dr["ntelefono"]) ?? "";
                    lista.Add(dettaglio);
                }
                }
            catch (Exception ex)
            {
                // Errors are printed and the list holds the rows read before the failure; the
                // finally closes the connection, which also ends the open reader.
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                connection.Close();
            }
            return lista;
        }
        //ritorna il dettaglio del documento
        public List<dettagli_doc> getListDettDocAssistenza()
        {
            // Same connection rule as getListDettDoc; reads the mag_assistenza rows whose
            // id_carscar_docInvio is this document together with their dettagli_carscar rows.
            MySqlConnection connection = null;
            if (obj_magazzino != null)
                connection = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            else
                connection = new Connessione().connect_master(ip_server);

            DataTable tb = new DataTable();
            string sql = "";
            List<dettagli_doc> lista = new List<dettagli_doc>();
            try
            {
                // Row-value comparison joins on the pair (document, row number) at once; there is
                // no idcentro filter and SELECT * exposes columns of both tables by name.
                sql = "select * from mag_assistenza as m join dettagli_carscar as d on  (m.id_carscar_docInvio,m.id_riga_docInvio)=(d.CodiceOrdine,d.id_riga) where id_carscar_docInvio ='" + idDocumento.ToString() + "'";
                MySqlCommand command_tipomov = new MySqlCommand(sql, connection);
                MySqlDataReader dr = command_tipomov.ExecuteReader();
                while (dr.Read())
                {
                    dettagli_doc dettaglio = new dettagli_doc(elenco_negozi, ip_server);
                    dettaglio.idDocumento = idDocumento;
                    dettaglio.idcentro = idcentro;
                    dettaglio.obj_magazzino = obj_magazzino;
                    dettaglio.cod_articolo = (Convert.IsDBNull(dr["Codice"])) ? "" : Convert.ToString(dr["Codice"]) ?? "";
                    // Description is assembled from the assistance data: e.g. descr_rientrato
                    // "Phone", imei "123" and accessori "charger" give "Phone", a newline, "IMEI :
                    // 123", a blank line, then "ACCESSORI A CORREDO : charger".
                    dettaglio.descrizione = (Convert.IsDBNull(dr["descr_rientrato"])) ? "" : Convert.ToString(dr["descr_rientrato"]) ?? "";
                    string imei = (Convert.IsDBNull(dr["imei_rientrato"])) ? "" : Convert.ToString(dr["imei_rientrato"]) ?? "";
                    if (imei != "")
                    {
                        dettaglio.descrizione = dettaglio.descrizione + Environment.NewLine + "IMEI : " + imei;
                    }
                    string accessori = (Convert.IsDBNull(dr["accessori"])) ? "" : Convert.ToString(dr["accessori"]) ?? "";
                    if (accessori != "")
                    {
                        dettaglio.descrizione = dettaglio.descrizione + Environment.NewLine + Environment.NewLine + "ACCESSORI A CORREDO : " + accessori;
                    }
                    // From here the mapping matches getListDettDoc, but cod_ean,
                    // descrizione_scontrino, prezzoarr and the article flags are not filled.
                    dettaglio.costo_ultimo = (Convert.IsDBNull(dr["costo_ultimo"])) ? 0 : Convert.ToDouble(dr["costo_ultimo"]);
                    dettaglio.prezzo_vendita = (Convert.IsDBNull(dr["prezzo"])) ? 0 : Convert.ToDouble(dr["prezzo"]);
                    dettaglio.iva = (Convert.IsDBNull(dr["iva"])) ? 0 : Convert.ToInt32(dr["iva"]);
                    dettaglio.codice_iva = (Convert.IsDBNull(dr["iva"])) ? "" : Convert.ToString(dr["codice_iva"]) ?? "";
                    dettaglio.prezzo_vendita_noiva = dettaglio.prezzo_vendita / (1 + dettaglio.iva / 100.0);
                    dettaglio.sconto_percentuale = (Convert.IsDBNull(dr["scontop_ordine"])) ? "" : Convert.ToString(dr["scontop_ordine"]) ?? "";
                    dettaglio.sconto_valore = (Convert.IsDBNull(dr["scontov_ordine"])) ? 0 : Convert.ToDouble(dr["scontov_ordine"]);
                    if (dettaglio.sconto_valore == 0)
                        dettaglio.sconto_valore = (Convert.IsDBNull(dr["sconto"])) ? 0 : Convert.ToDouble(dr["sconto"]);
                    // Same derived purchase cost as in getListDettDoc: costo_ultimo -
                    // sconto_valore.
                    dettaglio.prezzo_acq = dettaglio.costo_ultimo - dettaglio.sconto_valore;
                    dettaglio.QTA = (Convert.IsDBNull(dr["qta"])) ? 0 : Convert.ToInt32(dr["qta"]);
                    dettaglio.qta_arrivata = (Convert.IsDBNull(dr["qtaarr"])) ? 0 : Convert.ToInt32(dr["qtaarr"]);
                    dettaglio.IDRIGA = (Convert.IsDBNull(dr["id_riga"])) ? 0 : Convert.ToInt32(dr["id_riga"]);
                    dettaglio.scontrino = (Convert.IsDBNull(dr["scontrino"])) ? "" : Convert.ToString(dr["scontrino"]) ?? "";
                    dettaglio.note_dett = (Convert.IsDBNull(dr["note"])) ? "" : Convert.ToString(dr["note"]) ?? "";
                    dettaglio.imei = (Convert.IsDBNull(dr["imei"])) ? "" : Convert.ToString(dr["imei"]) ?? "";
                    
                    //recupero i campi
                    if (obj_magazzino != null)
                    {
                        dettagli_campi cmp = new dettagli_campi();
                        cmp.ip_server = dettaglio.ip_server = ip_server;
                        cmp.idDocumento = dettaglio.idDocumento = idDocumento;
                        cmp.cod_articolo = dettaglio.cod_articolo;
                        cmp.IDRIGA = dettaglio.IDRIGA;
                        cmp.cod_magazzino = cod_magazzino;
                        cmp.id_centro = dettaglio.idcentro = idcentro;
                        dettaglio.campi = cmp.getDettCampiDoc(elenco_negozi);
                    }
                    dettaglio.id_premio = (Convert.IsDBNull(dr["id_premio"])) ? "" : Convert.ToString(dr["id_premio"]) ?? "";
                    dettaglio.id_sottopremio = (Convert.IsDBNull(dr["id_sotto_premio"])) ? "" : Convert.ToString(dr["id_sotto_premio"]) ?? "";
                    dettaglio.imei = (Convert.IsDBNull(dr["imei"])) ? "" : Convert.ToString(dr["imei"]) ?? "";
                    dettaglio.sim = (Convert.IsDBNull(dr["sim"])) ? "" : Convert.ToString(dr["sim"]) ?? "";
                    dettaglio.fatt_ds = (Convert.IsDBNull(dr["fatturaDS"])) ? "" : Convert.ToString(dr["fatturaDS"]) ?? "";
                    dettaglio.clientepda = (Convert.IsDBNull(dr["clientepda"])) ? "" : Convert.ToString(dr["clientepda"]) ?? "";
                    dettaglio.numtel = (Convert.IsDBNull(dr["ntelefono"])) ? "" : Convert.ToString(dr["ntelefono"]) ?? "";
                    lista.Add(dettaglio);
                }
            }
            catch (Exception ex)
            {
                // Errors are printed and the partial list is returned.
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                connection.Close();
            }
            return lista;
        }

        /// <summary>
        /// For each row of dt_salvadanai, loads the store named in puntovendita_ and sets
        /// id_notacredito on the matching salvadanai_vendite row of that store's database, through
        /// one master connection. Values are pasted unquoted, so codiceordine_, id_riga_,
        /// id_salvadanaio_ and id_notacredito must be numeric text. Returns 0 when every row
        /// succeeds; errors are logged and thrown again.
        /// </summary>
        public int update_Dett_Documento_DK(DataTable dt_salvadanai, string id_notacredito)
        {
            MySqlConnection connection = null;
            string sql = "";
            int stato = 0;
            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                MySqlCommand command = conn.CreateCommand();
                // One daticentri is reused; caricaMagazzinoBynome reloads it for every row, so
                // rows of different stores are fine.
                daticentri mag = new daticentri(elenco_negozi);

                foreach (DataRow dtr in dt_salvadanai.Rows)
                {
                    // Column names carry a trailing underscore; a missing value becomes "".
                    string puntovendita = dtr["puntovendita_"]?.ToString()??"";
                    string codiceordine = dtr["codiceordine_"]?.ToString() ?? "";
                    string id_riga = dtr["id_riga_"]?.ToString() ?? "";
                    string id_salvadanaio = dtr["id_salvadanaio_"]?.ToString() ?? "";
                    mag.caricaMagazzinoBynome(puntovendita);
                    // sql1 qualifies the table with the store's nomedb because it runs on the
                    // master connection; sql_tosql is the unqualified form meant for the store
                    // itself.
                    string sql1 = "update " + mag.nomedb + ".salvadanai_vendite set id_notacredito=" + id_notacredito + " where codiceordine=" + codiceordine + " and id_salvadanaio=" + id_salvadanaio + " and id_riga=" + id_riga;
                    string sql_tosql = "update salvadanai_vendite set id_notacredito = " + id_notacredito + " where codiceordine = " + codiceordine + " and id_salvadanaio = " + id_salvadanaio + " and id_riga = " + id_riga;
                    // Case-insensitive, so "si" or "Si" also queue the copy: the unqualified
                    // statement is inserted into the `sql` table with the store's ip_remoto, in
                    // the same command as the update.
                    if (mag.aperto.Equals("SI", StringComparison.OrdinalIgnoreCase))
                        sql1 +=";insert into `sql`(`sql`,ip) values('" + sql_tosql+"','"+mag.ip_remoto+"')";
                    
                    command.CommandText = sql1;
                    command.ExecuteNonQuery();
                }
                conn.Close();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw (ex);
            }
            return stato;
        }
        /// <summary>
        /// Spreads a changed imei cost back through a store. Each non-empty imei in the list is
        /// looked up in imei_caricati: if stato is 1 (or no row exists) the imei class revalues it
        /// directly; otherwise the document that took it out is read, and a CO document gets its
        /// row cost and formula values rewritten, while a TRA document makes the method call itself
        /// for the mag_a store.
        /// </summary>
        public void aggiorna_costoimei(string magazzino,string imei_caricati,ref ArrayList elenco_Script,ref ArrayList elenco_pdv_aggiornati)
        {
            // An empty list leaves both lists untouched and the store is not marked.
            if (!imei_caricati.Equals(""))
            {
                // The store is marked before any work, so a recursive call coming back to it
                // through a TRA chain is skipped.
                elenco_pdv_aggiornati.Add(magazzino);
                MySqlConnection connection = null;
                daticentri mag = new daticentri(elenco_negozi);
                mag.caricaMagazzinoBynome(magazzino);
                // A store name that caricaMagazzinoBynome does not resolve leaves nomedb "" and
                // nothing is done, though the store stays marked.
                if (!mag.nomedb.Equals(""))
                {
                    //metodo
                    //1) verifico se l'imei e' sullo stock del pdv
                    //2)verifico il documento in cui ho caricato l'imei
                    //3)se e' un doc di caricamento acquisto modifico il costo con il prezzo attuale e ne ricalco la fidejuss
                    //4)se e' un documento di trasferimentoopero lo stesso a casacata su tutti i documenti precedenti
                    connection = new Connessione().connect_shop(mag.ip, mag.nomedb);
                    try
                    {
                    MySqlCommand command = new MySqlCommand();
                    command.Connection = connection;
                    string[] elenco_imei = imei_caricati.Split(new char[] { ';' });
                    foreach (string imm in elenco_imei)
                    {
                        // The TRA branch closes the connection before recursing, so the next imei
                        // in the loop needs a fresh connection and command.
                        if (connection.State == ConnectionState.Closed)
                        {
                           connection = new Connessione().connect_shop(mag.ip, mag.nomedb);
                            command = new MySqlCommand();
                            command.Connection = connection;
                        }

                            if (!imm.Equals(""))
                        {
                            int stato = 1;
                            int iddoc = 0, idcentro=0,id_doc_acq=0,idcentro_doc_acq=0;
                            // If several rows match, the last one read wins; with no row stato
                            // keeps its default 1 and the imei takes the direct revaluation path.
                            string sql = "select * from imei_caricati where imei='" + MySqlHelper.EscapeString(imm.Trim()) + "'";
                            command.CommandText = sql;
                            MySqlDataReader dr = command.ExecuteReader();
                            while (dr.Read())
                            {
                                stato =Convert.IsDBNull(dr["stato"]) ? 1 : Convert.ToInt32(dr["stato"]);
                                iddoc = Convert.IsDBNull(dr["id_doc"]) ? 0 : Convert.ToInt32(dr["id_doc"]);
                                idcentro = Convert.IsDBNull(dr["idcentro"]) ? 0 : Convert.ToInt32(dr["idcentro"]);
                            }
                            dr.Close();
                            if (stato == 1)
                            {
                                imei imi = new imei(elenco_negozi, elenco_negozi, ip_server);
                                // New cost passed as text is costo_ultimo - sconto_valore, e.g. 50
                                // - 2 = 48.
                                imi.aggiorna_costo_imei_rivalutato(cod_articolo, imm, (costo_ultimo - sconto_valore).ToString() ?? "",ref elenco_Script);
                            }
                            else
                            {
                                if (id_doc_acq > iddoc)
                                {
                                    //l'imei non e' sullo stock corrente 
                                    imei imi = new imei(elenco_negozi, elenco_negozi, ip_server);
                                    imi.aggiorna_costo_imei_rivalutato(cod_articolo, imm, (costo_ultimo - sconto_valore).ToString() ?? "",ref elenco_Script);
                                }
                                else
                                {
                                    //l'imei non e' sullo stock ne' e' sul doc corrente lo cerco a casacata sui documenti precedenti
                                    string documento="", causale = "", id_riga_doc = "", magar = "";
                                    double val_riv = 0;
                                    // Reads the document header and its row for this article on
                                    // the document recorded against the imei; with several
                                    // matching rows the values of the last row read are kept.
                                    sql = "select * from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where id=" + iddoc.ToString() + " and c.idcentro=" + idcentro.ToString() + " and codice='" + MySqlHelper.EscapeString(cod_articolo) + "'";
                                    command.CommandText = sql;
                                    dr = command.ExecuteReader();
                                    while (dr.Read())
                                    {
                                        documento = Convert.IsDBNull(dr["documento"]) ? "" : Convert.ToString(dr["documento"]);
                                        causale = Convert.IsDBNull(dr["causale"]) ? "" : Convert.ToString(dr["causale"]);
                                        id_riga_doc = Convert.IsDBNull(dr["id_riga"]) ? "" : Convert.ToString(dr["id_riga"]);
                                        magar = Convert.IsDBNull(dr["mag_a"]) ? "" : Convert.ToString(dr["mag_a"]);
                                        val_riv = Convert.IsDBNull(dr["rivalutazione"]) ? 0 : Convert.ToDouble(dr["rivalutazione"]);
                                        
                                    }
                                    dr.Close();
                                    // Only documento "CO" takes this branch; otherwise causale
                                    // "TRA" is checked, and any other combination changes nothing
                                    // for this imei.
                                    if (documento.Equals("CO"))
                                    {
                                        //se come documento e' un documento di acquisto faccio la stessa operazione fatta da riapri documento
                                        double costo = prezzo_acq;
                                        // Example: prezzo_acq 90 with rivalutazione 10 gives a
                                        // stored cost of 80; a zero or negative rivalutazione
                                        // leaves 90.
                                        if (val_riv>0)
                                            costo -= val_riv;
                                        // Targets the single row found above by document, centre,
                                        // article and id_riga.
                                        sql = "update dettagli_carscar set costo_ultimo='" + costo.ToString().Replace(",", ".") + "' where codiceordine=" + iddoc.ToString() + " and idcentro=" + idcentro.ToString() + " and codice='" + MySqlHelper.EscapeString(cod_articolo) + "' and id_riga='" + MySqlHelper.EscapeString(id_riga_doc) + "'";
                                        command.CommandText = sql;
                                        command.ExecuteNonQuery();
                                        //scrivo in sql
                                        if (elenco_Script != null)
                                            elenco_Script.Add(new script_sql(sql, mag.ip_remoto));
                                        else
                                            new DB_Utility(ip_server,elenco_negozi).scriviInSql(sql, mag);
                                        //ricalcolo tutti i campi
                                        sql = "select * from dettagli_carscar  where codiceordine=" + iddoc.ToString() + " and idcentro=" + idcentro.ToString() + " and codice='" + MySqlHelper.EscapeString(cod_articolo) + "' and id_riga='" + MySqlHelper.EscapeString(id_riga_doc) + "'";
                                        // Re-reads the row to get the price inputs that
                                        // calcola_formula needs next to the new cost.
                                        command.CommandText = sql;
                                        dr = command.ExecuteReader();
                                        double prezzo = 0;
                                        double streetprice = 0;
                                        double prezzo_anagrafica = 0;
                                        double canone = 0;
                                        while (dr.Read())
                                        {
                                            prezzo = Convert.IsDBNull(dr["prezzo"]) ? 0 : Convert.ToDouble(dr["prezzo"]);
                                            streetprice = Convert.IsDBNull(dr["street_price"]) ? 0 : Convert.ToDouble(dr["street_price"]);
                                            prezzo_anagrafica = Convert.IsDBNull(dr["prezzo_anagrafica"]) ? 0 : Convert.ToDouble(dr["prezzo_anagrafica"]);
                                            canone = Convert.IsDBNull(dr["canone"]) ? 0 : Convert.ToDouble(dr["canone"]);
                                        }
                                        dr.Close();
                                        DataTable dt_campi = new DataTable();
                                        // Only salvadanai_vendite rows whose formula text contains
                                        // C are selected, and each is recomputed with the new
                                        // costo and the row's price, street price, registry price
                                        // and fee.
                                        sql = "select * from salvadanai_vendite where codiceordine='" + iddoc.ToString() + "' and idcentro='" + idcentro.ToString() + "' and id_riga='" + MySqlHelper.EscapeString(id_riga_doc) + "' and formula like '%C%'";
                                        MySqlDataAdapter adp = new MySqlDataAdapter(sql, connection);
                                        adp.Fill(dt_campi);
                                        foreach (DataRow dtr in dt_campi.Rows)
                                        {
                                            string formula = dtr["formula"]?.ToString() ?? "";
                                            double valore = Utility_lib.calcola_formula(formula, costo,prezzo, streetprice, prezzo_anagrafica,canone);
                                            // The update matches on the formula text too, so each
                                            // recomputed value lands only on rows with that same
                                            // formula.
                                            sql = "update salvadanai_vendite set valore='" + valore.ToString().Replace(",", ".") + "' where codiceordine=" + iddoc.ToString() + " and idcentro=" + idcentro.ToString() + " and id_riga='" + MySqlHelper.EscapeString(id_riga_doc) + "' and formula='" + MySqlHelper.EscapeString(formula) + "'";
                                            command.CommandText = sql;
                                            command.ExecuteNonQuery();
                                            //scrivo in sql
                                            if(elenco_Script != null)
                                                elenco_Script.Add(new script_sql(sql, mag.ip_remoto));
                                            else
                                                new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql, mag);
                                        }

                                        //elimino l'elaborazione fidejuss per il documento
                                        MySqlConnection conn_master = new Connessione().connect_master(ip_server);
                                        // A separate master connection removes the processing rows
                                        // for this document row and clears id_elaborazione on the
                                        // header, in one command; this step is neither queued nor
                                        // passed to scriviInSql.
                                        MySqlCommand comm_master = conn_master.CreateCommand();
                                        comm_master.CommandText = "delete from vendite_elaborazione_dettagli where id=" + iddoc.ToString() + " and idcentro=" + idcentro.ToString()+ " and id_riga="+id_riga_doc + ";"+
                                            "update carscar set id_elaborazione=null where id=" + iddoc.ToString() + " and idcentro=" + idcentro.ToString();
                                        comm_master.ExecuteNonQuery();
                                        conn_master.Close();

                                    }

                                    else if (causale.Equals("TRA"))
                                    {
                                        // Closes the store connection before recursing, since the
                                        // recursive call opens its own for magar.
                                        connection.Close();
                                        //se e' un trasferimento devo andare a casacata
                                        string imei1 = imm + ";";
                                        // Example: store A finds imei X on a TRA document with
                                        // mag_a B; if B is not yet in elenco_pdv_aggiornati the
                                        // call becomes aggiorna_costoimei("B", "X;", ...), with
                                        // the same article, cost and discount fields.
                                        bool gia_aggiornato = false;
                                        // Plain case-sensitive Equals over the visited stores.
                                        foreach (string elenco in elenco_pdv_aggiornati)
                                        {
                                            if (elenco.Equals(magar))
                                                gia_aggiornato = true;
                                        }
                                        if (!gia_aggiornato)
                                            aggiorna_costoimei(magar, imei1, ref elenco_Script, ref elenco_pdv_aggiornati);

                                    }
                                }
                            }
                        }

                    }
                    }
                    finally
                    {
                        // Closes whichever connection is current, including one reopened inside
                        // the loop.
                        connection.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Marks every non-empty imei of imei_caricati as stato=0 for this article on the
        /// connection of transMag, and queues each statement for obj_magazzino.ip_remoto or sends
        /// it with scriviInSql on trans. An empty imei_caricati does nothing; obj_magazzino must be
        /// set otherwise.
        /// </summary>
        public void scarico_imei_magazzino(MySqlTransaction trans,MySqlTransaction transMag, bool escludi_magazzino,ref ArrayList elenco_script)
        {
            MySqlConnection connection = null;
            if (!imei_caricati.Equals(""))
            {
                connection = transMag.Connection;
                MySqlCommand command = new MySqlCommand();
                command.Connection = connection;
                ArrayList elenco_pdv_aggiornati=new ArrayList();
                //prendo gli imei caricati sul documento
                string[] imei = imei_caricati.Split(new char[] { ';' });
                foreach (string imm in imei)
                {
                    if (!imm.Equals(""))
                    {
                        // The article code has its quotes doubled and the imei is trimmed and
                        // escaped before matching.
                        string sql = "update imei_caricati set stato=0 where codice='" + cod_articolo.Replace("'", "''") + "' and imei='" + MySqlHelper.EscapeString(imm.Trim()) + "'";
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                        //inserisco in sql centrale
                        if(elenco_script!=null)
                            elenco_script.Add(new script_sql(sql, obj_magazzino.ip_remoto));
                        else
                            new DB_Utility(ip_server,elenco_negozi).scriviInSql(sql, trans, obj_magazzino.ip_remoto);
                    }
                }
            }
        }
        //inserisce la riga di dettaglio in modalita INSERT (assistenza)
        ///<param name="trans">oggetto transazione</param>
        public void inserisciDettagliDocumento(MySqlTransaction trans,MySqlTransaction transMag, bool escludi_magazzino,ref ArrayList elenco_script,DataRow dtrtipomov)
        {
            // Main insert of a row. With escludi_magazzino false it writes the full row on the
            // store transaction, mirrors it, writes campi, and then either loads or unloads the
            // imei according to the carico and scarico columns of dtrtipomov, plus gift cards on
            // loads. With escludi_magazzino true only a plain insert is run on trans. Errors are
            // printed and thrown again.
            dtr_tipoMov = dtrtipomov;
            MySqlConnection connection = null;
            MySqlConnection conn_magazzino;
            int stato = 0; bool ok = false; string sql = "";
            try
            {
                
                if (!escludi_magazzino)
                {
                    conn_magazzino = transMag.Connection;
                    MySqlCommand command_magazzino = new MySqlCommand();
                    command_magazzino.Connection = conn_magazzino;
                    // Full column set: qtaarr and aggiorna_prezzo go in unquoted, the latter as
                    // True or False, and description, receipt label and note are included.
                    sql = "insert into dettagli_carscar(idcentro,CodiceOrdine,Codice,costo_ultimo,prezzo,scontop_ordine,scontov_ordine,codice_iva,iva,qta,qtaarr,id_riga,id_premio,id_sotto_premio,imei,sim,fatturaDS,clientepda,ntelefono,operatore,aggiorna_prezzo,desc_articolo,descrizione_scontrino,formule,prezzoarr,note) values (" + idcentro.ToString() + ",'" + idDocumento.ToString() + "','" + cod_articolo.Replace("'", "''") + "','" + costo_ultimo.ToString().Replace(",", ".") + "','" + prezzo_vendita.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(sconto_percentuale) + "','" + sconto_valore.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(codice_iva) + "','" + iva.ToString() + "','" + QTA.ToString() + "'," + qta_arrivata.ToString() + ", '" + IDRIGA.ToString() + "','" + MySqlHelper.EscapeString(id_premio) + "','" + MySqlHelper.EscapeString(id_sottopremio) + "','" + MySqlHelper.EscapeString(imei) + "','" + MySqlHelper.EscapeString(sim) + "','" + MySqlHelper.EscapeString(fatt_ds) + "','" + clientepda.Replace("'","''") + "','" + MySqlHelper.EscapeString(numtel) + "','" + operatore.Replace("'","''") + "'," + AggiornaPrezzo.ToString() + ",'" + descrizione.Replace("'", "''") + "','" + descrizione_scontrino.Replace("'", "''") + "','" + formule.Replace("'","''") + "','" + prezzoarr.ToString().Replace(",",".") + "','" + note_dett.Replace("'","''") + "')";
                    // The reset statement is appended to the same command text, so it runs with
                    // the insert and travels with it in the mirrored copy.
                    if (riapri_imei)
                        sql += ";update imei_caricati set stato=1,id_doc=0,idcentro=0 where codice='" + cod_articolo.Replace("'", "''") + "' and id_doc=" + idDocumento.ToString() + " and idcentro=" + idcentro.ToString()+";";
                    command_magazzino.CommandText = sql;
                    stato = command_magazzino.ExecuteNonQuery();
                    // With a script list the text is queued for obj_magazzino.ip_remoto; otherwise
                    // scriviInSql sends it on trans.
                    if(elenco_script!=null)
                        elenco_script.Add(new script_sql(sql, obj_magazzino.ip_remoto));
                    else
                        new DB_Utility(ip_server,elenco_negozi).scriviInSql(sql, trans, obj_magazzino.ip_remoto);

                    //inserisco i campi 
                    foreach (dettagli_campi campo in campi)
                    {
                        campo.idDocumento = idDocumento;
                        // Fields use the variant that takes both transactions and the script list,
                        // so they follow the same store-plus-mirror path as the row.
                        campo.inserisciCampiDettAggiunt(elenco_negozi,trans, transMag,ref elenco_script);
                        }
                    
                    //imposto l'imei come venduto e modifico l'fde
                    string tipom = dtrtipomov["carico"].ToString();
                    string tipos = dtrtipomov["scarico"].ToString();
                    if (!imei_caricati.Equals("") && tipom.Equals("+"))
                    {
                        ArrayList elenco_pdv_aggiornati = new ArrayList();
                        // Example: prezzo_acq 85.004 and old 85.00 both round to 85.00, so no
                        // revaluation; 85.01 against 85.00 triggers it.
                        if (!((System.Math.Round(prezzo_acq, 2)) == (System.Math.Round(prezzo_acquisto_vecchio, 2))))
                        {
                            // Starts the revaluation from this store with a fresh visited list,
                            // passing the same script list so queued statements join the caller's
                            // batch.
                            aggiorna_costoimei(obj_magazzino.magazzino, imei_caricati, ref elenco_script, ref elenco_pdv_aggiornati);
                        }
                        //ricarico gli imei del documento
                        string[] elenco_imei = imei_caricati.Split(new char[] { ';' });
                        foreach (string imm in elenco_imei)
                        {
                            if (!imm.Equals(""))
                            {
                                bool da_caricare = true;
                                // Without imei_vecchi_documento every imei is reloaded.
                                if (imei_vecchi_documento != null)
                                {
                                    DataRow[] righe_vecchie = imei_vecchi_documento.Select("imei='" + imm.Replace("'", "''") + "'");
                                    if (righe_vecchie.Length != 0)
                                    {
                                        string stato_imei = righe_vecchie[0]["stato"]?.ToString() ?? "";
                                        string id_inventario = righe_vecchie[0]["id_inventario"]?.ToString() ?? "";
                                        string id_doccarico = righe_vecchie[0]["id_doccarico"]?.ToString() ?? "";
                                        // An imei already marked 0 on the old document is not
                                        // reloaded; otherwise a numeric id_inventario above
                                        // idDocumento also blocks the reload, e.g. idDocumento 500
                                        // and id_inventario "620". Convert.ToInt32 throws on
                                        // non-numeric text.
                                        if (stato_imei.Equals("0"))
                                            da_caricare = false;
                                        else if (!id_inventario.Equals("") && Convert.ToInt32(id_inventario) > idDocumento)
                                            da_caricare = false;
                                    }
                                }
                                if (da_caricare)
                                {
                                    // Delete then insert keeps one imei_caricati row per imei
                                    // whatever state it had.
                                    string sql_elimina = "delete from imei_caricati where  imei='" + MySqlHelper.EscapeString(imm.Trim()) + "'";
                                    command_magazzino.CommandText = sql_elimina;
                                    command_magazzino.ExecuteNonQuery();
                                    if (elenco_script != null)
                                        elenco_script.Add(new script_sql(sql_elimina, obj_magazzino.ip_remoto));
                                    else
                                        new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql_elimina, trans, obj_magazzino.ip_remoto);
                                    // New row is available (stato 1) and records this document and
                                    // centre both as load and first purchase, now() as date,
                                    // costo_ultimo - sconto_valore as cost and the store name.
                                    string sql_inserisci = "insert into imei_caricati(codice,imei,stato,id_doc_carico,idcentro_carico,data_primoacquisto,id_primoacquisto,idcentro_primoacquisto,costo_primoacquisto,mag_primoacquisto) values('" + cod_articolo.Replace("'", "''") + "','" + MySqlHelper.EscapeString(imm.Trim()) + "',1," + idDocumento.ToString() + "," + idcentro.ToString() + ",now()," + idDocumento.ToString() + "," + idcentro.ToString() + ",'" + (costo_ultimo - sconto_valore).ToString().Replace(",", ".") + "','" + obj_magazzino.magazzino.Replace("'", "''") + "')";
                                    command_magazzino.CommandText = sql_inserisci;
                                    command_magazzino.ExecuteNonQuery();
                                    if (elenco_script != null)
                                        elenco_script.Add(new script_sql(sql_inserisci, obj_magazzino.ip_remoto));
                                    else
                                        new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql_inserisci, trans, obj_magazzino.ip_remoto);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Unloading branch: each imei is set to stato 0 and tied to this document
                        // and centre.
                        if (!imei_caricati.Equals("") && tipos.Equals("+"))
                        {
                            string[] imei = imei_caricati.Split(new char[] { ';' });
                            foreach (string imm in imei)
                            {
                                if (!imm.Equals(""))
                                {

                                    string sql1 = "update imei_caricati set stato=0,id_doc=" + idDocumento.ToString() + ",idcentro=" + idcentro.ToString() + " where codice='" + cod_articolo.Replace("'", "''") + "' and imei='" + MySqlHelper.EscapeString(imm) + "'";
                                    command_magazzino.CommandText = sql1;
                                    command_magazzino.ExecuteNonQuery();

                                    //inserisco in sql centrale
                                    if(elenco_script == null)
                                        new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql1, trans, obj_magazzino.ip_remoto);
                                    else
                                        elenco_script.Add(new script_sql(sql1, obj_magazzino.ip_remoto));
                                }
                            }
                        }
                    }
                    //gestisco le giftcard caricate
                    if (!idGiftCard.Equals("") && tipom.Equals("+"))
                    {
                        // Gift cards are handled only on loads, on the trans connection rather
                        // than the store one, and each statement goes to scriviSqlInLocale instead
                        // of the script list.
                        string[] idgiftcard = idGiftCard.Split(new char[] { ';' });
                        foreach (string idg in idgiftcard)
                        {
                            if (!idg.Equals(""))
                            {
                                bool verif = true;
                                if (verif)
                                {
                                    //cancello dal maggiore
                                    connection = trans.Connection;
                                    MySqlCommand command = new MySqlCommand();
                                    command.Connection = connection;
                                    //elimino la giftcard
                                    sql = "delete from giftcard_caricate where  idgiftcard='" + MySqlHelper.EscapeString(idg.Trim()) + "'";
                                    command.CommandText = sql;
                                    stato = command.ExecuteNonQuery();
                                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                                    //ed aggiungo la giftcard
                                    sql = "insert into giftcard_caricate(codart,idgiftcard,stato,idcentro_carico,id_doc_carico,valore,valore_residuo) values('" + cod_articolo.Replace("'", "''") + "','" + MySqlHelper.EscapeString(idg.Trim()) + "',1," + idcentro.ToString() + "," + idDocumento.ToString() + ", " + prezzo_vendita.ToString().Replace(",", ".") + "," + prezzo_vendita.ToString().Replace(",", ".") + ")";
                                    command.CommandText = sql;
                                    stato = command.ExecuteNonQuery();
                                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                                    command.Dispose();

                                }
                            }
                        }
                    }
                    // Disposed only after the imei and gift card steps, which reuse it.
                    command_magazzino.Dispose();
                }
                else
                {
                    // Excluded-store mode: one insert on trans without descrizione_scontrino or
                    // note; no campi, imei, gift card or mirrored copy.
                    connection = trans.Connection;
                    MySqlCommand command_magazzino = new MySqlCommand();
                    command_magazzino.Connection = connection;
                    sql = "insert into dettagli_carscar(idcentro,CodiceOrdine,Codice,costo_ultimo,prezzo,scontop_ordine,scontov_ordine,codice_iva,iva,qta,qtaarr,id_riga,id_premio,id_sotto_premio,imei,sim,fatturaDS,clientepda,ntelefono,operatore,aggiorna_prezzo,desc_articolo,formule,prezzoarr) values (" + idcentro.ToString() + ",'" + idDocumento.ToString() + "','" + cod_articolo.Replace("'", "''") + "','" + costo_ultimo.ToString().Replace(",", ".") + "','" + prezzo_vendita.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(sconto_percentuale) + "','" + sconto_valore.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(codice_iva) + "','" + iva.ToString() + "','" + QTA.ToString() + "'," + qta_arrivata.ToString() + ", '" + IDRIGA.ToString() + "','" + MySqlHelper.EscapeString(id_premio) + "','" + MySqlHelper.EscapeString(id_sottopremio) + "','" + MySqlHelper.EscapeString(imei) + "','" + MySqlHelper.EscapeString(sim) + "','" + MySqlHelper.EscapeString(fatt_ds) + "','" + clientepda.Replace("'", "''") + "','" + MySqlHelper.EscapeString(numtel) + "','" + MySqlHelper.EscapeString(operatore) + "'," + AggiornaPrezzo.ToString() + ",'" + descrizione.Replace("'","''") + "','" + formule.Replace("'","''") + "','" + prezzoarr.ToString().Replace(",",".") + "')";                   
                    command_magazzino.CommandText = sql;
                    stato = command_magazzino.ExecuteNonQuery();
                    command_magazzino.Dispose();

                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                // The exception is thrown again after logging so the caller can abandon both
                // transactions.
                throw (ex);
            }

        }

        public void update_dettagliodoc_sbloccoordine(MySqlTransaction trans, MySqlTransaction trans_magazzino,bool inserimento, ref ArrayList elenco_script)
        {
            // Moves quantity between ordered and arrived for this article: with inserimento true
            // qtaarr rises by QTA and the arrivo and valarrivo totals fall, with false the
            // opposite. Both statements run on trans_magazzino and are queued for, or sent to,
            // obj_magazzino.ip_remoto. There is no try block, so errors reach the caller unlogged.
            MySqlConnection connection = null;
            MySqlConnection conn_magazzino;
            int stato = 0; bool ok = false; string sql = "";

            //magazzino destinazione
            conn_magazzino = trans_magazzino.Connection;
            MySqlCommand command_magazzino = new MySqlCommand();
            command_magazzino.Connection = conn_magazzino;


            // Filters by document, centre and article only, so every row of that article in the
            // document changes by QTA.
            if (inserimento)
                sql = "update dettagli_carscar set qtaarr=qtaarr+" + QTA.ToString() + " where codiceordine=" + idDocumento.ToString() + " and idcentro=" + idcentro.ToString() + " and codice='" + MySqlHelper.EscapeString(cod_articolo) + "'";
            else
                sql = "update dettagli_carscar set qtaarr=qtaarr-" + QTA.ToString() + " where codiceordine=" + idDocumento.ToString() + " and idcentro=" + idcentro.ToString() + " and codice='" + MySqlHelper.EscapeString(cod_articolo) + "'";
            command_magazzino.CommandText = sql;
            stato = command_magazzino.ExecuteNonQuery();
            if (elenco_script != null)
                elenco_script.Add(new script_sql(sql, obj_magazzino.ip_remoto));
            else
                new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql, trans, obj_magazzino.ip_remoto);

            //calcolo qta in arrivo
            prezzo_acq = costo_ultimo - sconto_valore;
            // Example: QTA 3, costo_ultimo 20.5, sconto_valore 0.5 give prezzo_acq 20 and
            // valarrivo 60.00.
            double valarrivo = (QTA * prezzo_acq);
            // Rounded to two decimals before being written, so the total moves by the same amount
            // in both directions.
            valarrivo = System.Math.Round(valarrivo, 2);
            if (inserimento)
                sql = "update magazzino set arrivo=arrivo-" + QTA.ToString() + ",valarrivo=valarrivo-" + valarrivo.ToString().Replace(",", ".") + " where codice='" + MySqlHelper.EscapeString(cod_articolo) + "'";
            else
                sql = "update magazzino set arrivo=arrivo+" + QTA.ToString() + ",valarrivo=valarrivo+" + valarrivo.ToString().Replace(",", ".") + " where codice='" + MySqlHelper.EscapeString(cod_articolo) + "'";
            command_magazzino.CommandText = sql;
            stato = command_magazzino.ExecuteNonQuery();
            if (elenco_script != null)
                elenco_script.Add(new script_sql(sql, obj_magazzino.ip_remoto));
            else
                new DB_Utility(ip_server,elenco_negozi).scriviInSql(sql, trans,obj_magazzino.ip_remoto);
        }


    }
}
