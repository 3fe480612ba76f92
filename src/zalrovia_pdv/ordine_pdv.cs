/*
 * Saves a goods-receipt document to a MySQL shop database. It inserts or updates the header row in
 * carscar, rebuilds its detail rows in dettagli_carscar and moves stock in magazzino by the change
 * in each row's quantity. It also updates the article's last cost and load date, and keeps the
 * serial-number register imei_caricati in line with the document. All writes go through one
 * connection, transaction and command opened in inserisci_documento_carico, and any exception
 * rolls everything back. Each executed statement is also collected in a list that, unless the
 * install is local, is passed to db_utility_pdv.insert_sql before commit. When a parent order is
 * given, its arrived quantities and concluso status are recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;

namespace AlraLix.zalrovia_pdv
{
    /// <summary>
    /// Keeps only the connection target. Every save opens its own connection from these two values,
    /// so no state carries over between calls.
    /// </summary>
    public class ordine_pdv
    {
        /// <summary>
        /// Server and database name passed to connect_shop on each call to
        /// inserisci_documento_carico.
        /// </summary>
        string ip = "";
        string nomedb = "";
        public ordine_pdv(string ip, string nomedb)
        {
            this.ip = ip;
            this.nomedb = nomedb;
        }

        /// <summary>
        /// Sums each detail's taxable amount as qta * (costo - scontov_ordine) and its VAT at
        /// aliquota_iva percent, then passes total, taxable and VAT to aggiorna_totali. Example:
        /// qta 2, costo 10, scontov_ordine 1 gives 18 taxable; at rate 22 the VAT is 3.96, so the
        /// total is 21.96. No rounding is applied per row or on the sums.
        /// </summary>
        void calcola_totali_documento(ref documento_ordine documento)
        {
            decimal totdoc = 0;
            decimal totimponibile = 0;
            decimal totiva = 0;
            foreach (dettaglio_documento_ordine det in documento.dettagli)
            {

                decimal totimpriga = det.qta * (det.costo - det.scontov_ordine);
                decimal totivariga = 0;
                if (det.aliquota_iva > 0)
                    totivariga = totimpriga * ((decimal)det.aliquota_iva * (decimal).01);
                totimponibile += totimpriga;
                totiva += totivariga;
            }
            totdoc = totimponibile + totiva;
            documento.aggiorna_totali(totdoc, totimponibile, totiva);
        }
        /// <summary>
        /// Same arithmetic as calcola_totali_documento, applied to the details of a
        /// documento_ritiro_usato.
        /// </summary>
        void calcola_totali_documento_ritiroUsato(ref documento_ritiro_usato documento)
        {
            decimal totdoc = 0;
            decimal totimponibile = 0;
            decimal totiva = 0;
            foreach (dettaglio_documento_ritiroUsato det in documento.dettagli)
            {
                
                decimal totimpriga = det.qta * (det.costo - det.scontov_ordine);
                decimal totivariga = 0;
                if (det.aliquota_iva > 0)
                    totivariga = totimpriga * ((decimal)det.aliquota_iva * (decimal).01);
                totimponibile += totimpriga;
                totiva += totivariga;
            }
            totdoc = totimponibile + totiva;
            documento.aggiorna_totali(totdoc, totimponibile, totiva);
        }
        /// <summary>
        /// Parses the trimmed text as Int32 and writes it back in invariant culture so it can be
        /// spliced into SQL as a bare number, e.g. " 42 " becomes "42". Empty or non-numeric text
        /// throws FormatException, which in the caller aborts the whole save.
        /// </summary>
        private static string intero_sql(string valore)
        {
            return System.Convert.ToInt32(valore.Trim()).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Decides what to do with one serial against the imei_caricati snapshot loaded before any
        /// writes. Matching snapshot rows are marked controllato "1", which the column indexer
        /// resolves to the CONTROLLATO column added by the caller; the final cleanup in
        /// inserisci_documento_carico then keeps those rows. Depending on the match, the serial is
        /// inserted, updated, left alone or rejected with an exception. Every statement run here
        /// shares the caller's transaction and is appended to statement_sql.
        /// </summary>
        void gestione_imei(ref System.Data.DataTable imei_caricati_prima, string imei, string codice, MySqlCommand command, ref List<string> statement_sql,
        string id_documento,string idcentro_documento,string id_primoacquisto, string idcentro_primoacquisto, string costo_primoacquisto,
        string data_primoacquisto,string mag_primoacquisto)
        {
            // An empty snapshot means no serial can match, so the else branch inserts directly.
            if (imei_caricati_prima.Rows.Count > 0)
            {
                //verifico se  l'imei è caricato.
                DataRow[] rws = imei_caricati_prima.Select("imei='"+imei.Trim()+"'");
                // Only the first matching row is examined.
                if (rws.Length > 0)
                {
                    //l'imei esiste nella tabella imei_caricati
                    //verifico codice,documento e idcentro.
                    
                    string stato = rws[0]["stato"]?.ToString() ?? "";
                    string codice_ins = rws[0]["codice"]?.ToString() ?? "";
                    string doc_carico = rws[0]["id_doc_carico"]?.ToString() ?? "";
                    string sql = "";
                    // Only stato "1" and "0" are handled. Any other value leaves sql empty and the
                    // row unmarked, so nothing runs here and the row stays a candidate for the
                    // final cleanup.
                    if (stato.Equals("1"))
                    {
                        // Same product code and same document as already stored: only the mark is
                        // needed.
                        if (codice_ins.Equals(codice) && doc_carico.Equals(id_documento))
                        {
                            rws[0]["controllato"] = "1";
                            //stesso codice e documento. Do nulla
                            return;
                        }
                        else if(!codice_ins.Equals(codice) && doc_carico.Equals(id_documento))
                        {
                            rws[0]["controllato"] = "1";
                            //stesso documento ma il codice è cambiato
                            sql = "update imei_caricati set codice='" + codice.Replace("'", "''") +
                                "' where imei='" + MySqlHelper.EscapeString(imei) + "'";
                            
                        }
                        else if(!doc_carico.Equals(id_documento))
                        {
                            // The serial is active under a different document. The exception
                            // reaches the caller's catch, which rolls back the entire save.
                            throw new Exception("L'IMEI " + imei + " RISULTA GIA' CARICO A MAGAZZINO CON UN ALTRO DOCUMENTO");
                        }
                    }
                    else if (stato.Equals("0"))
                    {
                        // With stato "0" the product code is not compared; the same document means
                        // nothing to write.
                        if (doc_carico.Equals(id_documento))
                        {
                            rws[0]["controllato"] = "1";
                            //stesso documento di carico
                            return;
                        }
                        else if(!doc_carico.Equals(id_documento))
                        {
                            // A stato "0" serial stored under another document is reassigned: its
                            // code, stato=1, document id and centre are overwritten with the
                            // current ones.
                            rws[0]["controllato"] = "1";
                            //non stesso documento di carico
                            //Aggiorno l'imei
                            sql = "update imei_caricati set codice='" + codice.Replace("'", "''") + "',stato=1,id_doc_carico=" + id_documento + ",idcentro_carico=" + idcentro_documento +
                                " where imei='" + MySqlHelper.EscapeString(imei) + "'";
                        }
                    }
                    // Only the branches that built a statement reach here; the early returns and
                    // the exception skip it.
                    if (!sql.Equals(""))
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                        statement_sql.Add(sql);
                    }
                }
                else
                {
                    //qui l'imei non esiste
                    if (data_primoacquisto.Equals(""))
                        data_primoacquisto = "now()";
                    else
                        data_primoacquisto = System.Convert.ToDateTime(data_primoacquisto).ToString("yyyyMMdd");
                    // New serial, stored with stato 1 and bound to the current document.
                    // data_primoacquisto is spliced unquoted, either as now() or as yyyyMMdd
                    // digits. The two id fields must parse through intero_sql, and a decimal comma
                    // in the cost becomes a dot, so "12,50" is stored as '12.50'.
                    string sql = "insert into imei_caricati(imei,codice,stato,id_doc_carico,idcentro_carico,data_primoacquisto,id_primoacquisto," +
                        "idcentro_primoacquisto,costo_primoacquisto,mag_primoacquisto) values ('" +
                        MySqlHelper.EscapeString(imei) + "','" + MySqlHelper.EscapeString(codice) + "',1," + id_documento + "," + idcentro_documento + "," + data_primoacquisto + "," + intero_sql(id_primoacquisto) + "," + intero_sql(idcentro_primoacquisto) +
                         ",'" + MySqlHelper.EscapeString(costo_primoacquisto.ToString().Replace(",", ".")) + "','" + MySqlHelper.EscapeString(mag_primoacquisto) + "')";
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    statement_sql.Add(sql);
                }
            }
            else
            {
                //qui l'imei non esiste
                if (data_primoacquisto.Equals(""))
                    data_primoacquisto = "now()";
                else
                    data_primoacquisto = System.Convert.ToDateTime(data_primoacquisto).ToString("yyyyMMdd");
                // Same insert as the not-found branch above, used when the snapshot has no rows at
                // all.
                string sql = "insert into imei_caricati(imei,codice,stato,id_doc_carico,idcentro_carico,data_primoacquisto,id_primoacquisto," +
                        "idcentro_primoacquisto,costo_primoacquisto,mag_primoacquisto) values ('" +
                    MySqlHelper.EscapeString(imei) + "','" + MySqlHelper.EscapeString(codice) + "',1," + id_documento + "," + idcentro_documento + "," + data_primoacquisto + "," + intero_sql(id_primoacquisto) + "," + intero_sql(idcentro_primoacquisto) +
                    ",'" + MySqlHelper.EscapeString(costo_primoacquisto.ToString().Replace(",", ".")) + "','" + MySqlHelper.EscapeString(mag_primoacquisto) + "')";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                statement_sql.Add(sql);
            }
        }
        /// <summary>
        /// Saves document as a new or existing load, in a fixed order: snapshots, header, detail
        /// rows with stock deltas and serials, reversal of removed rows, header removal when there
        /// are no details, parent-order status, serial cleanup, then commit. If idordine &gt; 0,
        /// the document is linked to that order and its arrived quantities are updated. When
        /// installazione_locale is true, the npuntocassa.carscar copies are executed directly;
        /// otherwise they are queued in statement_sql for insert_sql.
        /// </summary>
        public void inserisci_documento_carico(int idordine, int idcentroordine, documento_ordine documento, bool installazione_locale)
        {

            // Set when documento.id > 0. It enables both removal passes near the end, which rely
            // on the snapshots taken before any change.
            bool modifica = false;
            string sql = "";
            // Every statement added here, in execution order, is the batch later handed to
            // insert_sql for a non-local install.
            List<string> statement_sql = new List<string>();
            // Detail rows as they were before this save, used to compute per-row quantity deltas
            // and to find rows no longer present.
            System.Data.DataTable dettagli_caricati_prima = new System.Data.DataTable();
            System.Data.DataTable imei_caricati_prima = new System.Data.DataTable();
            // The transaction is begun before any command runs and is bound to the single command
            // reused for every statement, so all writes commit or roll back together.
            MySqlConnection conn = new LanneVanConnection.Connessione().connect_shop(ip, nomedb);
            MySqlTransaction tr = conn.BeginTransaction();
            MySqlCommand command = conn.CreateCommand();
            command.Transaction = tr;

            try
            {
                //riempio la datatable degli imei caricati. Se devo aggiornare verifico poi quali sono stati scaricati
                string sql_select = "select * from imei_caricati";
                // The whole imei_caricati table is read before any write, so gestione_imei and the
                // final cleanup see the states as they were before this save.
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql_select, conn);
                da.Fill(imei_caricati_prima);
                // The new column starts null in every row. gestione_imei sets "1" on matches, and
                // unmatched rows of this document are deleted at the end.
                imei_caricati_prima.Columns.Add("CONTROLLATO");
                //se aggiornamento
                if (documento.id > 0)
                {
                    // Previous detail rows are loaded by codiceordine and idcentro.
                    modifica = true;
                    //carico dettagli prima
                    sql_select = "select * from dettagli_carscar where codiceordine=" + documento.id + " and idcentro=" + documento.idcentro;
                    da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql_select, conn);
                    da.Fill(dettagli_caricati_prima);
                    // Every previous detail row starts at "0" so the later Select("controllato=0")
                    // returns exactly the rows that no current detail matched by id_riga.
                    dettagli_caricati_prima.Columns.Add("CONTROLLATO");
                    foreach (DataRow rws in dettagli_caricati_prima.Rows)
                        rws["CONTROLLATO"] = "0";

                }
                // The header is written only when there are details. An empty detail list skips to
                // the block that deletes the header.
                if (documento.dettagli.Count > 0)
                {
                    //calcola totali
                    calcola_totali_documento(ref documento);
                    //insert testata documento CARSCAR
                    List<Statement> stt = new List<Statement>();
                    // Column list shared by the insert and the update paths. "now()" values are
                    // passed as text alongside the typeof(DateTime) tag.
                    stt.Add(new Statement(documento.idcentro.ToString(), "idcentro", typeof(int)));
                    stt.Add(new Statement(documento.documento ?? "", "documento", typeof(string)));
                    stt.Add(new Statement(documento.numero_documento ?? "", "numerodoc", typeof(string)));
                    stt.Add(new Statement(documento.data_documento ?? "", "datadoc", typeof(DateTime)));
                    stt.Add(new Statement(documento.magazzino ?? "", "magazzino", typeof(string)));
                    stt.Add(new Statement(documento.pi_fornitore ?? "", "pi", typeof(string)));
                    stt.Add(new Statement(documento.totlordo.ToString(), "totlordo", typeof(decimal)));
                    stt.Add(new Statement(documento.totnetto.ToString(), "totnetto", typeof(decimal)));
                    stt.Add(new Statement(documento.totiva.ToString(), "totiva", typeof(decimal)));
                    stt.Add(new Statement(documento.operatore ?? "", "operatore", typeof(string)));
                    stt.Add(new Statement(documento.causale ?? "", "causale", typeof(string)));
                    stt.Add(new Statement(documento.concluso ?? "", "concluso", typeof(string)));
                    stt.Add(new Statement(documento.id_cliente ?? "", "id_cliente", typeof(string)));
                    stt.Add(new Statement(documento.c_codice_cliente ?? "", "c_codice_cliente", typeof(string)));
                    stt.Add(new Statement(documento.ragionesociale ?? "", "c_ragionesociale", typeof(string)));
                    stt.Add(new Statement(documento.indirizzo ?? "", "indirizzo", typeof(string)));
                    stt.Add(new Statement(documento.cap ?? "", "cap", typeof(string)));
                    stt.Add(new Statement(documento.localita ?? "", "localita", typeof(string)));
                    stt.Add(new Statement(documento.prov ?? "", "prov", typeof(string)));
                    stt.Add(new Statement(documento.nazione ?? "", "c_nazione", typeof(string)));
                    stt.Add(new Statement("null", "id_elaborazione", typeof(string)));
                    // Sender and receiving warehouse columns are added only for a transfer.
                    // magazzino_mittente must be non-null here, since Equals is called on it
                    // directly.
                    if (!documento.magazzino_mittente.Equals(""))
                    {
                        stt.Add(new Statement(documento.magazzino_mittente ?? "", "mag_da", typeof(string)));
                        stt.Add(new Statement(documento.magazzino ?? "", "mag_a", typeof(string)));
                    }
                    stt.Add(new Statement("now()", "data_iniziotrasporto", typeof(DateTime)));
                    stt.Add(new Statement("now()", "ora", typeof(DateTime)));
                    stt.Add(new Statement(documento.idoperatore.ToString(), "idoperatore", typeof(int)));

                    // New document. The insert and select last_insert_id() run as one batch, so
                    // ExecuteScalar returns the generated id, which becomes documento.id for the
                    // detail rows and serials below.
                    if (documento.id <= 0)
                    {
                        // data_movimento is set only on insert, so an update keeps the stored
                        // value.
                        stt.Add(new Statement("now()", "data_movimento", typeof(DateTime)));
                        string sql_insert = new Statement().crea_insert("carscar", stt);
                        sql_insert += ";select last_insert_id()";
                        command.CommandText = sql_insert;
                        string retval = command.ExecuteScalar()?.ToString() ?? "";
                        documento.id = System.Convert.ToInt32(retval);

                        // The insert is rebuilt with the explicit id so the queued copy and the
                        // npuntocassa copy carry the same key as the row just created.
                        stt.Add(new Statement(documento.id.ToString(), "id", typeof(int)));
                        sql_insert = new Statement().crea_insert("carscar", stt);

                        if (!installazione_locale)
                        {
                            statement_sql.Add(sql_insert);
                            statement_sql.Add(sql_insert.Replace("carscar", "npuntocassa.carscar"));
                        }
                        else
                        {
                            sql_insert = sql_insert.Replace("carscar", "npuntocassa.carscar");
                            command.CommandText = sql_insert;
                            command.ExecuteNonQuery();
                        }
                        // Link row between the parent order and this document: the order id and
                        // centre go into iddocmaster and idmaster, the document's into iddoccentro
                        // and idcentro.
                        if (idordine > 0)
                        {
                            //lego l'ordine al documento
                            //insert in documenti_ordini
                            sql_insert = "insert into documenti_ordini(iddocmaster,iddoccentro,idmaster,idcentro) values(" + idordine +
                            "," + documento.id + "," + idcentroordine + "," + documento.idcentro + ")";
                            command.CommandText = sql_insert;
                            command.ExecuteNonQuery();
                            statement_sql.Add(sql_insert);
                        }
                    }
                    else
                    {
                        // Existing document. The header is updated by id and idcentro, then all
                        // its detail rows are deleted and re-inserted below from
                        // documento.dettagli. Their previous quantities are already held in
                        // dettagli_caricati_prima.
                        sql = new Statement().crea_update("carscar", stt);
                        sql = sql + " where id=" + documento.id + " and idcentro=" + documento.idcentro;
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                        //cancello il dettaglio
                        string sls_dett = "delete from dettagli_carscar where codiceordine=" + documento.id + " and idcentro=" + documento.idcentro;
                        command.CommandText = sls_dett;
                        command.ExecuteNonQuery();

                        // The npuntocassa copy of the header update and the removal of
                        // vendite_elaborazione_dettagli rows for this id are queued when not
                        // local, or run immediately when local.
                        if (!installazione_locale)
                        {
                            statement_sql.Add(sql);
                            statement_sql.Add(sql.Replace("carscar", "npuntocassa.carscar"));
                            statement_sql.Add(sls_dett);
                            statement_sql.Add("delete from npuntocassa.vendite_elaborazione_dettagli where id = " +
                                documento.id + " and idcentro = " + documento.idcentro);
                        }
                        else
                        {
                            command.CommandText = sql.Replace("carscar", "npuntocassa.carscar");
                            command.ExecuteNonQuery();
                            command.CommandText = "delete from npuntocassa.vendite_elaborazione_dettagli where id=" + documento.id +
                                " and idcentro=" + documento.idcentro;
                            command.ExecuteNonQuery();
                        }

                    }
                }
                //dettagli carscar
                foreach (dettaglio_documento_ordine det in documento.dettagli)
                {
                    // Only the change in quantity moves stock. Example: a row loaded before with 5
                    // and now 8 gives 3; now 2 gives -3; a row with no previous match gives its
                    // full qty.
                    int qta_caricata = 0;
                    //qta da caricare scrivo solo la qta caricata in piu
                    if (dettagli_caricati_prima.Rows.Count > 0)
                    {
                        //verifico se c'è la stessa riga ordine e diversa qta
                        DataRow[] trovate = dettagli_caricati_prima.Select("id_riga='" + det.id_riga + "'");
                        // A matched previous row is marked so the removal pass below skips it.
                        if (trovate.Length > 0)
                        {
                            // An empty or non-numeric stored qty throws and aborts the save.
                            int qta = System.Convert.ToInt32(trovate[0]["qta"]?.ToString() ?? "");
                            qta_caricata = det.qta - qta;
                            trovate[0]["CONTROLLATO"] = "1";
                        }
                        else
                            qta_caricata = det.qta;
                    }
                    else
                        qta_caricata = det.qta;
                    // A zero delta skips the stock, order and cost updates, but the detail row and
                    // serials are still rewritten. The stock update subtracts the delta from
                    // arrivo and adds it to totcaricati and disponibilita, e.g. a delta of 3 gives
                    // arrivo -3, totcaricati +3 and disponibilita +3; a negative delta reverses
                    // each.
                    if (qta_caricata != 0)
                    {
                        //aggiorno magazzino
                        sql = "update magazzino set arrivo=arrivo-" + qta_caricata + ",totcaricati=totcaricati+" + qta_caricata + ",disponibilita=disponibilita+" + qta_caricata + " where codice='" + det.codice.Replace("'", "''") + "'";
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                        statement_sql.Add(sql);
                        // The parent order's row with the same id_riga has qtaarr increased by the
                        // delta.
                        if (idordine > 0)
                        {
                            //aggiorno dettagli ordine
                            sql = "update dettagli_carscar set qtaarr=qtaarr+" + qta_caricata + " where codiceordine=" + idordine +
                                " and idcentro=" + idcentroordine + " and id_riga=" + det.id_riga;
                            command.CommandText = sql;
                            command.ExecuteNonQuery();
                            statement_sql.Add(sql);
                        }
                        //aggiorno l'ultimo costo di acquisto
                        decimal costo_ordine = det.costo - det.scontov_ordine;
                        if (costo_ordine > 0)
                        {
                            sql = "update articolo set costoultimo=" + costo_ordine.ToString().Replace(",", ".") + " where codice='" + det.codice.Replace("'", "''") + "'";
                            command.CommandText = sql;
                            command.ExecuteNonQuery();
                            statement_sql.Add(sql);
                        }
                        // datacarico is set on every nonzero delta, including negative ones.
                        sql = "update articolo set datacarico=now() where codice='" + det.codice.Replace("'", "''") + "'";
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                        statement_sql.Add(sql);
                    }
                    //setto tabella imei
                    string imei_inseriti = "";
                    // Serials are trimmed and passed one by one to gestione_imei. Their trimmed
                    // values are collected as "A;B;" into this detail row's imei column.
                    for (int i = 0; i < det.seriali.Count; i++)
                    {
                        string imei = det.seriali[i].Trim();
                        string id_primoacquisto = "";
                        string idcentro_primoacquisto = "";
                        string costo_primoacquisto = "";
                        string data_primoacquisto = "";
                        string mag_primoacquisto = "";
                        // A serial containing ";" must carry six fields (serial, first-purchase
                        // date, id, centre, cost, warehouse); fewer parts throw
                        // IndexOutOfRangeException. A plain serial takes its first-purchase data
                        // from this document, with the date left empty so the insert uses now().
                        if (imei.Contains(";"))
                        {
                            string[] cmp = imei.Split(';');
                            imei = cmp[0];
                            data_primoacquisto = cmp[1];
                            id_primoacquisto = cmp[2];
                            idcentro_primoacquisto = cmp[3];
                            costo_primoacquisto = cmp[4];
                            mag_primoacquisto = cmp[5];
                        }
                        else
                        {
                            data_primoacquisto = "";
                            id_primoacquisto = documento.id.ToString();
                            idcentro_primoacquisto = documento.idcentro.ToString();
                            costo_primoacquisto = (det.costo - det.scontov_ordine).ToString();
                            mag_primoacquisto = documento.magazzino;
                        }
                        imei_inseriti += imei.Trim() + ";";
                        gestione_imei(ref imei_caricati_prima, imei, det.codice, command, ref statement_sql,
                    documento.id.ToString(), documento.idcentro.ToString(), id_primoacquisto,
                    idcentro_primoacquisto, costo_primoacquisto, data_primoacquisto,mag_primoacquisto);
                    }

                    // The rebuilt detail row stores qtaarr equal to qta. costo_ultimo holds the
                    // gross costo, with the discount kept separately in scontov_ordine.
                    List<Statement> st = new List<Statement>();
                    st.Add(new Statement(det.codice ?? "", "codice", typeof(string)));
                    st.Add(new Statement(det.qta.ToString(), "qta", typeof(int)));
                    st.Add(new Statement(det.qta.ToString(), "qtaarr", typeof(int)));
                    st.Add(new Statement(documento.id.ToString(), "codiceordine", typeof(int)));
                    st.Add(new Statement(documento.idcentro.ToString(), "idcentro", typeof(int)));
                    st.Add(new Statement(det.aliquota_iva.ToString(), "iva", typeof(int)));
                    st.Add(new Statement(det.id_riga.ToString(), "id_riga", typeof(int)));
                    st.Add(new Statement(det.costo.ToString(), "costo_ultimo", typeof(decimal)));
                    st.Add(new Statement(imei_inseriti, "imei", typeof(string)));
                    st.Add(new Statement(documento.operatore, "operatore", typeof(string)));
                    st.Add(new Statement(det.scontop_ordine, "scontop_ordine", typeof(string)));
                    st.Add(new Statement(det.scontov_ordine.ToString(), "scontov_ordine", typeof(decimal)));
                    st.Add(new Statement(det.codiceiva, "codice_iva", typeof(string)));

                    sql = new Statement().crea_insert("dettagli_carscar", st);
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    statement_sql.Add(sql);
                }

                //aggiorno il magazzino per le quantità eliminate
                if (modifica)
                {
                    //verifico che una riga dettaglio non sia stata cancellata e scarico dal magazzino
                    DataRow[] elimina = dettagli_caricati_prima.Select("controllato=0");
                    // Previous rows never matched by id_riga were removed from the document. Their
                    // whole stored qty is negated and applied through the same stock formula.
                    // Example: qta 4 gives -4, so arrivo +4, totcaricati -4 and disponibilita -4.
                    foreach (DataRow rws in elimina)
                    {
                        //qui ci sono delle righe cancellate dal documento
                        string codice = rws["codice"]?.ToString() ?? "";
                        int qta_caricata = System.Convert.ToInt32(rws["qta"]?.ToString() ?? "")*-1;
                        string id_riga = rws["id_riga"]?.ToString() ?? "";

                        if (qta_caricata != 0)
                        {
                            //aggiorno magazzino
                            sql = "update magazzino set arrivo=arrivo-" + qta_caricata + ",totcaricati=totcaricati+" + qta_caricata + ",disponibilita=disponibilita+" + qta_caricata + " where codice='" + codice.Replace("'", "''") + "'";
                            command.CommandText = sql;
                            command.ExecuteNonQuery();
                            statement_sql.Add(sql);
                            // The parent order's arrived quantity is lowered by the removed row's
                            // quantity.
                            if (idordine > 0)
                            {
                                //aggiorno dettagli ordine
                                sql = "update dettagli_carscar set qtaarr=qtaarr+" + qta_caricata + " where codiceordine=" + idordine +
                                    " and idcentro=" + idcentroordine + " and id_riga=" + id_riga;
                                command.CommandText = sql;
                                command.ExecuteNonQuery();
                                statement_sql.Add(sql);
                            }
                        }
                    }
                }
                // With no details left, the header, its npuntocassa copy and the order link are
                // deleted; the detail rows were already removed in the update branch.
                if (documento.dettagli.Count == 0)
                {
                    //elimina la testata del documento
                    string del_car = "delete from carscar where id=" + documento.id + " and idcentro=" + documento.idcentro;
                    command.CommandText = del_car;
                    command.ExecuteNonQuery();
                    statement_sql.Add(del_car);
                    if (installazione_locale)
                    {
                        del_car = del_car.Replace("carscar", "npuntocassa.carscar");
                        command.CommandText = del_car;
                        command.ExecuteNonQuery();
                    }
                    else
                        statement_sql.Add(del_car.Replace("carscar", "npuntocassa.carscar"));
                    if (idordine > 0)
                    {
                        //elimino il legame tra ordine e documento
                        del_car = "delete from documenti_ordini where iddocmaster=" + idordine +
                        " and iddoccentro=" + documento.id + " and idmaster=" + idcentroordine + " and idcentro=" + documento.idcentro;
                        command.CommandText = del_car;
                        command.ExecuteNonQuery();
                        statement_sql.Add(del_car);
                    }
                }

                //update ordine padre se presente
                if (idordine > 0)
                {
                    //qta da caricati = qta
                    sql_select = "select qta,qtaarr from dettagli_carscar where codiceordine=" + idordine + " and idcentro=" + idcentroordine;
                    // Recomputes the parent order's status from all its rows: qtaarr is summed,
                    // and any row with qta > qtaarr counts as incomplete. Examples: no incomplete
                    // rows gives SI; incomplete rows with nothing arrived gives NO; incomplete
                    // rows with some arrived gives PARZIALE. An order with no rows gives SI.
                    DataTable da_caricare_ordine = new DataTable();
                    da = new MySql.Data.MySqlClient.MySqlDataAdapter(sql_select, conn);
                    da.Fill(da_caricare_ordine);
                    int caricati = 0;
                    bool righe_incomplete = false;
                    foreach (DataRow rws in da_caricare_ordine.Rows)
                    {
                        int qta = System.Convert.ToInt32(rws["qta"]);
                        int qta_arr = System.Convert.ToInt32(rws["qtaarr"]);
                        caricati += qta_arr;
                        if (qta > qta_arr)
                            righe_incomplete = true;
                    }
                    string concluso = "SI";
                    if (righe_incomplete && caricati == 0)
                        concluso = "NO";
                    else if (righe_incomplete && caricati > 0)
                        concluso = "PARZIALE";
                    // The npuntocassa copy is queued even for a local install. In that case the
                    // copy is also executed directly further down.
                    sql = "update carscar set concluso='" + concluso + "' where id=" + idordine + " and idcentro=" + idcentroordine;
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    statement_sql.Add(sql);
                    statement_sql.Add(sql.Replace("carscar", "npuntocassa.carscar"));
                }
                //cancello imei non presenti piu nel documento.
                
                if (modifica)
                {
                    // Snapshot serials bound to this document. Both ids are compared as quoted
                    // strings in the DataTable filter.
                    DataRow[] elimina = imei_caricati_prima
                    .Select("id_doc_carico='"+documento.id.ToString()+"' and idcentro_carico='"+documento.idcentro.ToString()+"'");
                    foreach (DataRow rws in elimina)
                    {
                        //qui ci sono degli imei cancellati dal documento
                        string imei = rws["imei"]?.ToString() ?? "";
                        string controllato = rws["CONTROLLATO"]?.ToString() ?? "";
                        // Unmarked rows, whether null or "0", were not among the document's
                        // current serials and are deleted from imei_caricati.
                        if (!controllato.Equals("1"))
                        {
                            string del = "DELETE FROM IMEI_CARICATI WHERE IMEI='" + MySqlHelper.EscapeString(imei) + "'";
                            command.CommandText = del;
                            command.ExecuteNonQuery();
                            statement_sql.Add(del);
                        }
                    }
                }
                // For a non-local install, the full statement list and the still-open
                // transactional command go to insert_sql before commit.
                if (!installazione_locale)
                {
                    db_utility_pdv dbup = new db_utility_pdv();
                    dbup.insert_sql(statement_sql, command);
                }
                else if (idordine > 0)
                {
                    // Relies on sql still holding the concluso update built above, since nothing
                    // reassigns it after that point when idordine > 0.
                    sql = sql.Replace("carscar", "npuntocassa.carscar");
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
                // Commit happens only after every statement and the insert_sql call succeed.
                tr.Commit();
                conn.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including the IMEI conflict raised in gestione_imei, undoes all
                // writes made through the transaction before rethrowing.
                tr.Rollback();
                conn.Close();
                throw ex;
            }

        }
    }
}
