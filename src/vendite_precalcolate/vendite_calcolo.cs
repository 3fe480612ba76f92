/*
 * Turns sale, cancellation, closure and withdrawal rows into one summary object per store and
 * calendar day, holding counters, payment totals and tables keyed by VAT code.
 * calcola_vendite_giorno loads whatever it was not given, creates a fresh vendite_calcolo for each
 * store-day and fills it in a single scan of that day's rows. After the scan it computes the net
 * and tax split for each table, then nets returns and cancellations into the receipt figures.
 * Amounts in the tables are stored as N2 text and parsed back on every merge, so both formatting
 * and parsing depend on the current culture. A shared vendite_calcolo_colonne collects every VAT
 * code and product group seen across all stores and days.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using VodaPcConnection;
using MySql.Data.MySqlClient;

namespace AlraLix.vendite_precalcolate
{
    /// <summary>
    /// Serves as both the calculator and the result record: the public fields are filled only on
    /// the per-day instances created inside calcola_vendite_giorno, while the fields of the calling
    /// instance keep their defaults.
    /// </summary>
    public class vendite_calcolo
    {

        /// <summary>
        /// Store code, taken from the numcodice column of the store's elenco_negozi row.
        /// </summary>
        public String codice_pdv = "";
        public String punto_vendita = "";
        /// <summary>
        /// Day as dd/MM/yyyy text for display, while every filter in the calculation compares dates
        /// as yyyyMMdd text.
        /// </summary>
        public String data = "";
        /// <summary>
        /// Counts CO documents for the day, incremented once each time the document id changes
        /// between consecutive sale rows.
        /// </summary>
        public int numoperazioni = 0;
        /// <summary>
        /// Number of cancellation rows whose sale date is this day, whatever day they were
        /// cancelled on.
        /// </summary>
        public int numannulli = 0;
        /// <summary>
        /// numresi and numnotecredito count RC and NCN documents in the same way that numoperazioni
        /// counts CO documents.
        /// </summary>
        public int numresi = 0;
        public int numnotecredito = 0;
        /// <summary>
        /// Sum of the totale column taken from the first row of each CO document.
        /// </summary>
        public Double totincassi = 0;
        public Double contanti = 0;
        public Double bancomat = 0;
        public Double carte = 0;
        /// <summary>
        /// Receives both BANCOMAT and CARTACREDITO amounts, so it equals bancomat plus carte; for
        /// example, 20 by BANCOMAT and 15 by CARTACREDITO give bancomat 20, carte 15 and pos 35.
        /// </summary>
        public Double pos = 0;
        public Double finanziamenti = 0;
        public Double crediti = 0;
        public Double buoni = 0;
        /// <summary>
        /// Total of ALTRO payments, while dt_altripagamenti splits the same money by the altro_pag
        /// name.
        /// </summary>
        public Double altro_pagamento = 0;
        public Double giftcard = 0;
        public DataTable dt_altripagamenti = new DataTable();
        /// <summary>
        /// Decimal totals built from double line amounts: conto_operatore takes lines whose article
        /// has scontrino SI or whose salvadanai entry has galrotro 1, and servizi takes the
        /// remaining lines of articles with artservizio 1.
        /// </summary>
        public Decimal conto_operatore = 0;
        public Decimal servizi = 0;
        /// <summary>
        /// The tables keyed by VAT code hold one row per code. totale and sconti are summed during
        /// the scan, and imponibile and imposta are derived afterwards from totale and aliquota.
        /// dt_iva_vendite_nonscontrinate has no columns for that split.
        /// </summary>
        public DataTable dt_iva_vendite_scontrinate = new DataTable();
        public DataTable dt_iva_resi_fiscali = new DataTable();
        public DataTable dt_iva_annulli_fiscali = new DataTable();
        public DataTable dt_iva_vendite_nonscontrinate = new DataTable();
        public DataTable dt_iva_fattura = new DataTable();
        public DataTable dt_iva_notecredito = new DataTable();
        /// <summary>
        /// Withdrawals of this store and day; it stays a table with no columns when there are none.
        /// </summary>
        public DataTable dt_prelievi = new DataTable();
        /// <summary>
        /// Totals per product group for sale lines that are not on invoices, one row per idgruppo.
        /// </summary>
        public DataTable dt_vendite_gruppo = new DataTable();
        /// <summary>
        /// Counts CO documents that have at least one fiscal CO line and no line flagged fattura 1.
        /// </summary>
        public int num_scontrini = 0;
        /// <summary>
        /// Unrounded sums of cancelled fiscal lines and of fiscal return lines, each line taken as
        /// prezzo * qta - sconto.
        /// </summary>
        public double annulli_rt = 0;
        public double resi_rt = 0;
        /// <summary>
        /// Document totals: fiscal CO receipts without invoice lines, invoice lines, and fiscal NCN
        /// lines of documents that have no fiscal CO line.
        /// </summary>
        public double totale_corrispettivi = 0;
        public double totale_fatture = 0;
        public double totale_notecredito = 0;
        /// <summary>
        /// Server address for the master MySQL connection, also passed to vendite_ and to each
        /// per-day instance; the only constructor always overwrites the default.
        /// </summary>
        string ipserver = "localhost";
        /// <summary>
        /// Store table, searched by nomecentro to get nomedb and numcodice.
        /// </summary>
        DataTable elenco_negozi = new DataTable();
        /// <summary>
        /// The six cash-drawer figures are copied from the day's first closure row and stay 0 when
        /// there is no closure row.
        /// </summary>
        public double fondocassa_iniziale = 0;
        public double prelievi = 0;
        public double fondocassa_calcolato = 0;
        public double fondocassa_confermato = 0;
        public double ultimo_prelievo = 0;
        public double fondocassa_finale = 0;

        /// <summary>
        /// Columns.Add with only a name creates string columns, so every amount is written as N2
        /// text and parsed back whenever a row is merged. The tables built by the field
        /// initializers are replaced here. dt_prelievi is the exception and keeps its initializer
        /// table with no columns.
        /// </summary>
        public vendite_calcolo(string ipserver, DataTable elenco_negozi)
        {
            this.ipserver = ipserver;
            this.elenco_negozi = elenco_negozi;
            dt_iva_vendite_scontrinate = new DataTable();
            dt_iva_vendite_scontrinate.Columns.Add("iva");
            dt_iva_vendite_scontrinate.Columns.Add("totale");
            dt_iva_vendite_scontrinate.Columns.Add("sconti");
            dt_iva_vendite_scontrinate.Columns.Add("aliquota");
            dt_iva_vendite_scontrinate.Columns.Add("imponibile");
            dt_iva_vendite_scontrinate.Columns.Add("imposta");
            dt_iva_vendite_scontrinate.Columns.Add("scontrini");
            dt_iva_resi_fiscali = new DataTable();
            dt_iva_resi_fiscali.Columns.Add("iva");
            dt_iva_resi_fiscali.Columns.Add("totale");
            dt_iva_resi_fiscali.Columns.Add("sconti");
            dt_iva_resi_fiscali.Columns.Add("aliquota");
            dt_iva_resi_fiscali.Columns.Add("imponibile");
            dt_iva_resi_fiscali.Columns.Add("imposta");
            dt_iva_annulli_fiscali = new DataTable();
            dt_iva_annulli_fiscali.Columns.Add("iva");
            dt_iva_annulli_fiscali.Columns.Add("totale");
            dt_iva_annulli_fiscali.Columns.Add("sconti");
            dt_iva_annulli_fiscali.Columns.Add("aliquota");
            dt_iva_annulli_fiscali.Columns.Add("imponibile");
            dt_iva_annulli_fiscali.Columns.Add("imposta");
            // The two dates let the netting step tell cancellations of same-day sales apart from
            // cancellations of sales made on earlier days.
            dt_iva_annulli_fiscali.Columns.Add("datavendita");
            dt_iva_annulli_fiscali.Columns.Add("dataannullo");
            dt_iva_vendite_nonscontrinate = new DataTable();
            dt_iva_vendite_nonscontrinate.Columns.Add("iva");
            dt_iva_vendite_nonscontrinate.Columns.Add("totale");
            dt_iva_vendite_nonscontrinate.Columns.Add("sconti");
            dt_iva_vendite_nonscontrinate.Columns.Add("aliquota");
            dt_iva_fattura = new DataTable();
            dt_iva_fattura.Columns.Add("iva");
            dt_iva_fattura.Columns.Add("totale");
            dt_iva_fattura.Columns.Add("sconti");
            dt_iva_fattura.Columns.Add("aliquota");
            dt_iva_fattura.Columns.Add("imponibile");
            dt_iva_fattura.Columns.Add("imposta");
            dt_iva_notecredito = new DataTable();
            dt_iva_notecredito.Columns.Add("iva");
            dt_iva_notecredito.Columns.Add("totale");
            dt_iva_notecredito.Columns.Add("sconti");
            dt_iva_notecredito.Columns.Add("aliquota");
            dt_iva_notecredito.Columns.Add("imponibile");
            dt_iva_notecredito.Columns.Add("imposta");
            dt_altripagamenti = new DataTable();
            dt_altripagamenti.Columns.Add("PAGAMENTO");
            dt_altripagamenti.Columns.Add("TOTALE");
            dt_vendite_gruppo = new DataTable();
            // The names are upper case, but the lookups use id, iva, totale and iva_diverse;
            // DataTable resolves column names without regard to case when there is no clash.
            dt_vendite_gruppo.Columns.Add("ID");
            dt_vendite_gruppo.Columns.Add("GRUPPO");
            dt_vendite_gruppo.Columns.Add("TOTALE");
            dt_vendite_gruppo.Columns.Add("IVA");
            dt_vendite_gruppo.Columns.Add("IVA_DIVERSE");
        }

        /// <summary>
        /// da and a are parsed with Convert.ToDateTime and walked day by day, both ends included.
        /// When elenco_vendite or elenco_articoli is null, it is loaded here. Cancellations,
        /// closures and withdrawals are always loaded here per store.
        /// obj_colonne gathers the distinct VAT codes and product groups seen across every store
        /// and day, so a later report can build one set of columns. A store-day that throws
        /// anywhere stops the calculation, and the error reaches the caller.
        /// </summary>
        public List<vendite_calcolo> calcola_vendite_giorno(string da, string a, List<string> elenco_pdv, DataTable elenco_vendite, DataTable elenco_annulli,DataTable elenco_articoli, vendite_calcolo_colonne obj_colonne)
        {
            // Filled store by store and day by day, so the order is the order of elenco_pdv and
            // then the calendar.
            List<vendite_calcolo> dt_pdv_giorno = new List<vendite_calcolo>();
            if (elenco_vendite == null)
                elenco_vendite = new vendite_(ipserver, elenco_negozi).dammi_corrispettivi(da, a, elenco_pdv);

            // These stay null until the first store found in elenco_negozi. They then take that
            // store's schema and collect the rows of every store.
            DataTable dt_annulli_fondocassa = null;
            DataTable dt_dettagli_annullati = null;
            // elenco_chiusure and elenco_prelievi are single tables handed to the loader for every
            // store, so the per-day filters by magazzino pick each store's rows out of them.
            DataTable elenco_chiusure = new DataTable();
            DataTable elenco_salvadanai = new DataTable();
            DataTable elenco_prelievi = new DataTable();
            {
                foreach (string pdv in elenco_pdv)
                {
                    // Single quotes are doubled so that a store name containing an apostrophe does
                    // not break the filter expression.
                    DataRow[] rr_negozio = elenco_negozi.Select("nomecentro='" + pdv.Replace("'", "''") + "'");
                    // A store with no match in elenco_negozi loads nothing here.
                    if (rr_negozio.Length > 0)
                    {
                        string db_name = rr_negozio[0]["nomedb"]?.ToString() ?? "";
                        DataTable dt_annulli_fondocassa1 = new DataTable();
                        DataTable dt_dettagli_annullati1 = new DataTable();
                        DataTable dt_salvadanai = new DataTable();
                        // The cancellation tables are new for each store and are merged into the
                        // combined tables below, while the closure and withdrawal tables are the
                        // same objects on every call.
                        new vendite_(ipserver, elenco_negozi).dammi_annullati_fondocassa_buoni(da, a, db_name, pdv, dt_annulli_fondocassa1, dt_dettagli_annullati1, elenco_chiusure, dt_salvadanai, elenco_prelievi);
                        if (dt_annulli_fondocassa == null)
                        {
                            // Clone copies only the columns, so the rows of the first store are
                            // imported in the same way as those of every later store.
                            dt_annulli_fondocassa = dt_annulli_fondocassa1.Clone();
                            dt_dettagli_annullati = dt_dettagli_annullati1.Clone();
                        }
                        // ImportRow copies each row into the combined table, because a DataRow
                        // cannot belong to two tables.
                        foreach (DataRow rr in dt_annulli_fondocassa1.Rows)
                            dt_annulli_fondocassa.ImportRow(rr);
                        foreach (DataRow rr in dt_dettagli_annullati1.Rows)
                            dt_dettagli_annullati.ImportRow(rr);
                    }
                }
            }
            {
                // Articles are read only when the caller passed none, while tabella_salvadanai is
                // read on every call.
                bool carica_articoli = elenco_articoli == null;
                if (carica_articoli)
                    elenco_articoli = new DataTable();
                // The adapter for articolo is built even when the caller's table is kept; only its
                // Fill is skipped.
                MySqlConnection connessione = new Connessione().connect_master(ipserver);
                String query = "select * from articolo";
                MySqlDataAdapter ada = new MySqlDataAdapter(query, connessione);
                if (carica_articoli)
                    ada.Fill(elenco_articoli);
                query = "select * from tabella_salvadanai";
                ada = new MySqlDataAdapter(query, connessione);
                ada.Fill(elenco_salvadanai);
                // Both reads finish before the per-day loop, which then works only from these
                // in-memory tables.
                connessione.Close();
            }

            foreach (String pdv in elenco_pdv)
            {
                int cont = 0;
                // Both bounds are parsed again on every pass using the current culture, and the
                // day equal to a is included; if a is before da, the store gets no entries.
                for (DateTime giorno = Convert.ToDateTime(da); giorno <= Convert.ToDateTime(a); giorno += TimeSpan.FromDays(1))
                {
                    cont = 0;
                    try
                    {
                        // A fresh instance for each store-day, so every counter and table starts
                        // empty.
                        vendite_calcolo dt_pdv_calcolo = new vendite_calcolo(ipserver, elenco_negozi);
                        // Dates are matched as yyyyMMdd text, so the loaded tables must hold that
                        // format in dataprelievo, datavendita, dataannullo and datachiusura.
                        DataRow[] rr_prelievi = elenco_prelievi.Select("magazzino='" + pdv.Replace("'", "''") + "' and dataprelievo='" + giorno.ToString("yyyyMMdd") + "'");
                        if (rr_prelievi.Length > 0)
                            dt_pdv_calcolo.dt_prelievi = (rr_prelievi).CopyToDataTable<DataRow>();
                        DataRow[] rr_dbpdv = elenco_negozi.Select("nomecentro='" + pdv.Replace("'", "''") + "'");
                        // The store name is expected in elenco_negozi. If it is not found, the
                        // lookup throws and the error reaches the caller.
                        dt_pdv_calcolo.codice_pdv = rr_dbpdv[0]["numcodice"]?.ToString() ?? "";
                        dt_pdv_calcolo.punto_vendita = pdv;
                        dt_pdv_calcolo.data = giorno.ToString("dd/MM/yyyy");
                        // All sale rows of the store and day, in the table's own order; the
                        // document detection below depends on the rows of one document being next
                        // to each other.
                        DataRow[] rr_vendite = elenco_vendite.Select("datavendita='" + giorno.ToString("yyyyMMdd") + "' and magazzino='" + pdv.Replace("'", "''") + "'");
                        // Cancellations are selected by sale date, while
                        // rr_dettagli_annullati_giorni_prec takes lines cancelled today from sales
                        // of other days.
                        DataRow[] rr_annulli_fondocassa = dt_annulli_fondocassa.Select("datavendita='" + giorno.ToString("yyyyMMdd") + "' and magazzino='" + pdv.Replace("'", "''") + "'");
                        DataRow[] rr_dettagli_annullati = dt_dettagli_annullati.Select("datavendita='" + giorno.ToString("yyyyMMdd") + "' and magazzino='" + pdv.Replace("'", "''") + "'");
                        DataRow[] rr_annulli_data = dt_annulli_fondocassa.Select("dataannullo='" + giorno.ToString("yyyyMMdd") + "' and datavendita<>'" + giorno.ToString("yyyyMMdd") + "' and magazzino='" + pdv.Replace("'", "''") + "'");
                        DataRow[] rr_dettagli_annullati_giorni_prec = dt_dettagli_annullati.Select("dataannullo='" + giorno.ToString("yyyyMMdd") + "' and datavendita<>'" + giorno.ToString("yyyyMMdd") + "'and magazzino='" + pdv.Replace("'", "''") + "'");
                        DataRow[] rr_elenco_chiusure = elenco_chiusure.Select("datachiusura='" + giorno.ToString("yyyyMMdd") + "' and magazzino='" + pdv.Replace("'", "''") + "'");
                        // The loop only counts, so numannulli ends equal to the length of
                        // rr_annulli_fondocassa.
                        foreach (var rr in rr_annulli_fondocassa)
                        {
                            dt_pdv_calcolo.numannulli++;
                        }
                        // If several closure rows match, only the first is read.
                        if (rr_elenco_chiusure.Length > 0)
                        {
                            // TryParse uses the current culture and sets the field to 0 when the
                            // text is empty or not a number.
                            Double.TryParse(rr_elenco_chiusure[0]["fondocassa_iniziale"]?.ToString() ?? "", out dt_pdv_calcolo.fondocassa_iniziale);
                            Double.TryParse(rr_elenco_chiusure[0]["prelievi"]?.ToString() ?? "", out dt_pdv_calcolo.prelievi);
                            Double.TryParse(rr_elenco_chiusure[0]["importoPC"]?.ToString() ?? "", out dt_pdv_calcolo.fondocassa_calcolato);
                            Double.TryParse(rr_elenco_chiusure[0]["importo"]?.ToString() ?? "", out dt_pdv_calcolo.fondocassa_confermato);
                            Double.TryParse(rr_elenco_chiusure[0]["prelievo"]?.ToString() ?? "", out dt_pdv_calcolo.ultimo_prelievo);
                            Double.TryParse(rr_elenco_chiusure[0]["fondocassa"]?.ToString() ?? "", out dt_pdv_calcolo.fondocassa_finale);
                        }
                        // id_scontrino holds the id of the previous sale row, so the
                        // document-level work runs once for each run of rows that share an id.
                        string id_scontrino = "";
                        string codice_operazione = "";
                        bool triggered = false;
                        bool triggered_fattura = false;
                        // Cancelled lines of sales made on this day. Only lines with
                        // fiscale_annullato above zero and scontrino SI count; the flag here is
                        // the text SI, not the 1 used on sale rows.
                        foreach (var rr in rr_dettagli_annullati)
                        {
                            double fiscale_annullato = Convert.ToDouble(rr["fiscale_annullato"]);
                            string scontrino = rr["scontrino"]?.ToString() ?? "";
                            if (fiscale_annullato > 0 && scontrino.Equals("SI"))
                            {
                                String codice_iva = rr["codice_iva"]?.ToString() ?? "";
                                Double iva_art = Convert.ToDouble(rr["iva"]);
                                Double prezzo_art = Convert.ToDouble(rr["prezzo"]);
                                Double sconto_art = Convert.ToDouble(rr["sconto"]);
                                string dataannullo = rr["dataannullo"]?.ToString() ?? "";
                                int q_art = Convert.ToInt32(rr["qta"]);
                                // Gross line amount, then its VAT split: prezzo 10, qta 2, sconto
                                // 1 and iva 22 give totale 19, imponibile 19 / 1.22 = 15.57 and
                                // imposta 3.43.
                                Double totale = prezzo_art * q_art - sconto_art;
                                Double imponibile = totale / (1 + (iva_art * 0.01));
                                Double imposta = totale - imponibile;
                                // annulli_rt keeps the unrounded sum, while the table keeps N2
                                // text.
                                dt_pdv_calcolo.annulli_rt += totale;
                                // Matches the row for the code whatever its dates, so same-day
                                // lines that share a code merge into one row.
                                DataRow[] rr_iva = dt_pdv_calcolo.dt_iva_annulli_fiscali.Select("iva='" + codice_iva + "'");
                                if (rr_iva.Length > 0)
                                {
                                    // Merges with the earlier row by parsing its N2 text back and
                                    // adding to it; aliquota and dataannullo take the values of
                                    // the latest line.
                                    totale += Convert.ToDouble(rr_iva[0]["totale"]);
                                    imponibile += Convert.ToDouble(rr_iva[0]["imponibile"]);
                                    imposta += Convert.ToDouble(rr_iva[0]["imposta"]);
                                    sconto_art += Convert.ToDouble(rr_iva[0]["sconti"]);
                                    rr_iva[0]["iva"] = codice_iva;
                                    rr_iva[0]["totale"] = totale.ToString("N2");
                                    rr_iva[0]["sconti"] = sconto_art.ToString("N2");
                                    rr_iva[0]["aliquota"] = iva_art;
                                    rr_iva[0]["imponibile"] = imponibile.ToString("N2");
                                    rr_iva[0]["imposta"] = imposta.ToString("N2");
                                    rr_iva[0]["datavendita"] = giorno.ToString("yyyyMMdd") ?? "";
                                    rr_iva[0]["dataannullo"] = dataannullo;
                                }
                                else
                                {
                                    // First line for this code: a new row that records today as
                                    // the sale date and the line's own cancellation date.
                                    DataRow rr_new = dt_pdv_calcolo.dt_iva_annulli_fiscali.NewRow();
                                    rr_new["iva"] = codice_iva;
                                    rr_new["totale"] = totale.ToString("N2");
                                    rr_new["sconti"] = sconto_art.ToString("N2");
                                    rr_new["aliquota"] = iva_art;
                                    rr_new["imponibile"] = imponibile.ToString("N2");
                                    rr_new["imposta"] = imposta.ToString("N2");
                                    rr_new["datavendita"] = giorno.ToString("yyyyMMdd") ?? "";
                                    rr_new["dataannullo"] = dataannullo ?? "";
                                    dt_pdv_calcolo.dt_iva_annulli_fiscali.Rows.Add(rr_new);
                                }
                            }
                        }
                        // Lines cancelled today from sales of other days. The filter and amounts
                        // are the same as above, but these lines merge only into a row whose
                        // datavendita is not today, and new rows carry today as dataannullo and no
                        // datavendita.
                        foreach (var rr in rr_dettagli_annullati_giorni_prec)
                        {
                            double fiscale_annullato = Convert.ToDouble(rr["fiscale_annullato"]);
                            string scontrino = rr["scontrino"]?.ToString() ?? "";
                            if (fiscale_annullato > 0 && scontrino.Equals("SI"))
                            {
                                String codice_iva = rr["codice_iva"]?.ToString() ?? "";
                                Double iva_art = Convert.ToDouble(rr["iva"]);
                                Double prezzo_art = Convert.ToDouble(rr["prezzo"]);
                                Double sconto_art = Convert.ToDouble(rr["sconto"]);
                                int q_art = Convert.ToInt32(rr["qta"]);
                                Double totale = prezzo_art * q_art - sconto_art;
                                Double imponibile = totale / (1 + (iva_art * 0.01));
                                Double imposta = totale - imponibile;
                                dt_pdv_calcolo.annulli_rt += totale;
                                DataRow[] rr_iva = dt_pdv_calcolo.dt_iva_annulli_fiscali.Select("iva='" + codice_iva + "' and datavendita<>'" + giorno.ToString("yyyyMMdd") + "'");
                                if (rr_iva.Length > 0)
                                {
                                    totale += Convert.ToDouble(rr_iva[0]["totale"]);
                                    imponibile += Convert.ToDouble(rr_iva[0]["imponibile"]);
                                    imposta += Convert.ToDouble(rr_iva[0]["imposta"]);
                                    sconto_art += Convert.ToDouble(rr_iva[0]["sconti"]);
                                    rr_iva[0]["iva"] = codice_iva;
                                    rr_iva[0]["totale"] = totale.ToString("N2");
                                    rr_iva[0]["sconti"] = sconto_art.ToString("N2");
                                    rr_iva[0]["aliquota"] = iva_art;
                                    rr_iva[0]["imponibile"] = imponibile.ToString("N2");
                                    rr_iva[0]["imposta"] = imposta.ToString("N2");
                                    rr_iva[0]["dataannullo"] = giorno.ToString("yyyyMMdd") ?? "";
                                }
                                else
                                {
                                    DataRow rr_new = dt_pdv_calcolo.dt_iva_annulli_fiscali.NewRow();
                                    rr_new["iva"] = codice_iva;
                                    rr_new["totale"] = totale.ToString("N2");
                                    rr_new["sconti"] = sconto_art.ToString("N2");
                                    rr_new["aliquota"] = iva_art;
                                    rr_new["imponibile"] = imponibile.ToString("N2");
                                    rr_new["imposta"] = imposta.ToString("N2");
                                    rr_new["dataannullo"] = giorno.ToString("yyyyMMdd") ?? "";
                                    dt_pdv_calcolo.dt_iva_annulli_fiscali.Rows.Add(rr_new);
                                }
                            }
                        }
                        // Each sale row is one line. Document-level counters and totals run only
                        // when the id changes, while the VAT and group figures run for every row.
                        foreach (DataRow rr in rr_vendite)
                        {
                            cont++;
                            codice_operazione = rr["documento"]?.ToString() ?? "";
                            String id_documento = rr["id"]?.ToString() ?? "";
                            String id_auto = rr["id_auto"]?.ToString() ?? "";
                            String idcentro = rr["idcentro"]?.ToString() ?? "";
                            // Invoice flag of the line, tested as the text 1; it keeps invoice
                            // lines out of the group totals.
                            bool is_fattura = (rr["fattura"]?.ToString() ?? "").Equals("1");
                            // If an id reappears after rows of another id, it is treated as a new
                            // document and its header is counted again.
                            if (!id_documento.Equals(id_scontrino))
                            {
                                id_scontrino = id_documento;
                                // Payment names are upper-cased so that the switch cases match
                                // whatever case the data uses.
                                String pay1 = (rr["pag1"]?.ToString() ?? "").ToUpper();
                                String pay2 = (rr["pag2"]?.ToString() ?? "").ToUpper();
                                if (codice_operazione.Equals("CO"))
                                {
                                    dt_pdv_calcolo.numoperazioni++;
                                    dt_pdv_calcolo.totincassi += Convert.ToDouble(rr["totale"]?.ToString() ?? "");
                                    // Each of the two payment slots is added to the total for its
                                    // type, and names not listed add nothing. For example,
                                    // CONTANTI 30 and BANCOMAT 20 add 30 to contanti and 20 to
                                    // both bancomat and pos.
                                    switch (pay1)
                                    {
                                        case "CONTANTI": dt_pdv_calcolo.contanti += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? ""); break;
                                        case "BANCOMAT":
                                            dt_pdv_calcolo.bancomat += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? "");
                                            dt_pdv_calcolo.pos += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? "");
                                            break;
                                        case "CARTACREDITO":
                                            dt_pdv_calcolo.carte += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? "");
                                            dt_pdv_calcolo.pos += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? "");
                                            break;
                                        case "BUONO": dt_pdv_calcolo.buoni += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? ""); break;
                                        case "ALTRO": dt_pdv_calcolo.altro_pagamento += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? ""); break;
                                        case "CREDITI": dt_pdv_calcolo.crediti += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? ""); break;
                                        case "FINANZIAMENTO": dt_pdv_calcolo.finanziamenti += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? ""); break;
                                        case "GIFTCARD": dt_pdv_calcolo.giftcard += Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? ""); break;
                                    }
                                    switch (pay2)
                                    {
                                        case "CONTANTI": dt_pdv_calcolo.contanti += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? ""); break;
                                        case "BANCOMAT":
                                            dt_pdv_calcolo.bancomat += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? "");
                                            dt_pdv_calcolo.pos += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? "");
                                            break;
                                        case "CARTACREDITO":
                                            dt_pdv_calcolo.carte += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? "");
                                            dt_pdv_calcolo.pos += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? "");
                                            break;
                                        case "BUONO": dt_pdv_calcolo.buoni += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? ""); break;
                                        case "ALTRO": dt_pdv_calcolo.altro_pagamento += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? ""); break;
                                        case "CREDITI": dt_pdv_calcolo.crediti += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? ""); break;
                                        case "FINANZIAMENTO": dt_pdv_calcolo.finanziamenti += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? ""); break;
                                        case "GIFTCARD": dt_pdv_calcolo.giftcard += Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? ""); break;
                                    }
                                    // ALTRO amounts are also split by the altro_pag name. When
                                    // both slots are ALTRO, only tot_pag1 goes into that split,
                                    // while altro_pagamento has received both amounts.
                                    if (pay1.Equals("ALTRO") || pay2.Equals("ALTRO"))
                                    {
                                        string pay_name = rr["altro_pag"]?.ToString() ?? "";
                                        Double totale_altro = pay1.Equals("ALTRO") ? Convert.ToDouble(rr["tot_pag1"]?.ToString() ?? "") : Convert.ToDouble(rr["tot_pag2"]?.ToString() ?? "");
                                        // Quotes in the name are doubled for the filter; an
                                        // existing row's N2 total is parsed back and increased.
                                        DataRow[] rr_provider = dt_pdv_calcolo.dt_altripagamenti.Select("PAGAMENTO='" + pay_name.Replace("'", "''") + "'");
                                        if (rr_provider.Length > 0)
                                        {
                                            Double totale_bonus = Convert.ToDouble(rr_provider[0]["TOTALE"]);
                                            totale_bonus += totale_altro;
                                            rr_provider[0]["TOTALE"] = totale_bonus.ToString("N2");
                                        }
                                        else
                                        {
                                            DataRow rr_bonus = dt_pdv_calcolo.dt_altripagamenti.NewRow();
                                            rr_bonus["PAGAMENTO"] = pay_name;
                                            rr_bonus["TOTALE"] = totale_altro.ToString("N2");
                                            dt_pdv_calcolo.dt_altripagamenti.Rows.Add(rr_bonus);
                                        }
                                    }
                                }
                                else if (codice_operazione.Equals("RC"))
                                {
                                    // Returns and credit notes only increase their counters at
                                    // document level; their amounts are handled line by line
                                    // below.
                                    dt_pdv_calcolo.numresi++;
                                }
                                else if (codice_operazione.Equals("NCN"))
                                {
                                    dt_pdv_calcolo.numnotecredito++;
                                }
                                // The day's rows are copied into a new table for each document so
                                // that Select can filter by id and idcentro; the fiscal CO lines
                                // of the document decide whether it counts as a receipt.
                                DataRow[] rr_contoop = (rr_vendite).CopyToDataTable<DataRow>().Select("id='" + id_scontrino + "' and idcentro='" + idcentro + "' and scontrino='1' and documento='CO'");
                                if (rr_contoop.Length > 0)
                                {
                                    // A document with any line flagged fattura 1 counts as an
                                    // invoice and not as a receipt.
                                    DataRow[] rr_fattura = (rr_vendite).CopyToDataTable<DataRow>().Select("id='" + id_scontrino + "' and idcentro='" + idcentro + "' and fattura='1'");
                                    if (rr_fattura.Length > 0)
                                    {
                                        triggered_fattura = true;
                                        foreach (var rr_ff in rr_fattura)
                                        {
                                            Double prezzo_ff = Convert.ToDouble(rr_ff["prezzo"]);
                                            // Quantities are negated to give a positive amount:
                                            // prezzo 10, qta -2 and sconto 1 give 10 * 2 - 1 = 19.
                                            Double quantita_ff = Convert.ToDouble(rr_ff["qta"]) * -1;
                                            Double sconti_ff = Convert.ToDouble(rr_ff["sconto"]);
                                            dt_pdv_calcolo.totale_fatture += prezzo_ff * quantita_ff - sconti_ff;
                                        }
                                    }
                                    else
                                    {
                                        triggered = true;
                                        // Increased once for each fiscal CO document without
                                        // invoice lines.
                                        dt_pdv_calcolo.num_scontrini++;
                                        foreach (var rr_cc in rr_contoop)
                                        {
                                            Double prezzo_cc = Convert.ToDouble(rr_cc["prezzo"]);
                                            Double quantita_cc = Convert.ToDouble(rr_cc["qta"]) * -1;
                                            Double sconti_cc = Convert.ToDouble(rr_cc["sconto"]);
                                            dt_pdv_calcolo.totale_corrispettivi += prezzo_cc * quantita_cc - sconti_cc;
                                        }
                                    }
                                }
                                else
                                {
                                    // Without fiscal CO lines, the document's fiscal NCN lines
                                    // feed totale_notecredito, with quantities used as stored and
                                    // not negated.
                                    rr_contoop = (rr_vendite).CopyToDataTable<DataRow>().Select("id='" + id_scontrino + "' and idcentro='" + idcentro + "' and scontrino='1' and documento='NCN'");
                                    foreach (var rr_nc in rr_contoop)
                                    {
                                        Double prezzo_nc = Convert.ToDouble(rr_nc["prezzo"]);
                                        Double quantita_nc = Convert.ToDouble(rr_nc["qta"]);
                                        Double sconti_nc = Convert.ToDouble(rr_nc["sconto"]);
                                        dt_pdv_calcolo.totale_notecredito += prezzo_nc * quantita_nc - sconti_nc;
                                    }
                                }
                            }

                            // Line-level fields; scontrino and fattura are compared below as the
                            // text 0 or 1.
                            string is_fiscale = rr["scontrino"]?.ToString() ?? "";
                            String iva_codice = rr["codiva"]?.ToString() ?? "";
                            String id_target = rr["target"]?.ToString() ?? "";
                            String codice_art = rr["codice"]?.ToString() ?? "";
                            string iva = rr["iva"]?.ToString() ?? "";
                            string is_fattura_art = rr["fattura"]?.ToString() ?? "";
                            string id_riga = rr["id_riga"]?.ToString() ?? "";
                            int q_art_search = Convert.ToInt32(rr["qta"]?.ToString() ?? "");
                            bool skip = false;
                            bool report_service = false;
                            Double prezzo_art_search = Convert.ToDouble(rr["prezzo"]?.ToString() ?? "");
                            Double sconto_art_search = Convert.ToDouble(rr["sconto"]?.ToString() ?? "");
                            // Only CO lines with target 0 reach the sale VAT tables and the group
                            // totals; other CO lines add to neither.
                            if (codice_operazione.Equals("CO") && (id_target.Equals("0")))
                            {
                                // rr_art is empty when the code is not in the article table, which
                                // leaves report_service false and keeps the line out of the group
                                // totals.
                                DataRow[] rr_art = elenco_articoli.Select("codice='" + codice_art.Replace("'", "''") + "'");
                                if (rr_art.Length > 0)
                                {
                                    String artservizio = rr_art[0]["artservizio"]?.ToString() ?? "";
                                    // Any artservizio value other than 0, including empty text,
                                    // marks the line as a service here.
                                    if (!artservizio.Equals("0"))
                                        report_service = true;
                                }

                                // Positive line amount from a negative sale quantity: qta -3,
                                // prezzo 5 and sconto 2 give 3 * 5 - 2 = 13.
                                Double totale_search = q_art_search * prezzo_art_search * -1 - sconto_art_search;

                                DataRow[] rr_categoria = null;

                                // Chooses the VAT table for the line. Fiscal lines that are not on
                                // an invoice and have a code take the first branch even when
                                // report_service is set. Non-fiscal lines and other service lines
                                // go through the article checks. Invoice lines with a code use
                                // dt_iva_fattura.
                                if (is_fattura_art.Equals("0") && is_fiscale.Equals("1") && !iva_codice.Equals(""))
                                    rr_categoria = dt_pdv_calcolo.dt_iva_vendite_scontrinate.Select("iva='" + iva_codice + "'");
                                else if ((is_fattura_art.Equals("0") && is_fiscale.Equals("0")) | report_service)
                                {
                                    if (rr_art.Length > 0)
                                    {
                                        // Article with scontrino SI: the amount goes to
                                        // conto_operatore, and skip keeps the line out of the
                                        // group totals and the VAT tables.
                                        String is_conto = rr_art[0]["scontrino"]?.ToString() ?? "";
                                        String is_servizio = rr_art[0]["artservizio"]?.ToString() ?? "";
                                        if (is_conto.Equals("SI"))
                                        {
                                            dt_pdv_calcolo.conto_operatore = dt_pdv_calcolo.conto_operatore + (Decimal)(prezzo_art_search * q_art_search * -1 - sconto_art_search);
                                            skip = true;
                                        }
                                        else
                                        {
                                            // Article with artservizio 1: the line's salvadanai
                                            // list is split on semicolons, and each non-empty id
                                            // is looked up in tabella_salvadanai. The first entry
                                            // with galrotro 1 sends the amount to conto_operatore;
                                            // otherwise it goes to servizi.
                                            if (is_servizio.Equals("1"))
                                            {
                                                report_service = true;
                                                String articolo_salvadanai = rr["salvadanai"]?.ToString() ?? "";
                                                if (!articolo_salvadanai.Equals(""))
                                                {
                                                    string[] salvadanai = articolo_salvadanai.Split(';');
                                                    foreach (string elem in salvadanai)
                                                    {
                                                        if (!elem.Equals(""))
                                                        {
                                                            DataRow[] rr_galrotro = elenco_salvadanai.Select("id='" + elem + "'");
                                                            if (rr_galrotro.Length > 0)
                                                            {
                                                                string no_printscontrini = rr_galrotro[0]["galrotro"]?.ToString() ?? "";
                                                                if (no_printscontrini.Equals("1"))
                                                                {
                                                                    skip = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                if (skip)
                                                {
                                                    dt_pdv_calcolo.conto_operatore = dt_pdv_calcolo.conto_operatore + (Decimal)(prezzo_art_search * q_art_search * -1 - sconto_art_search);
                                                }
                                                else
                                                {
                                                    dt_pdv_calcolo.servizi = dt_pdv_calcolo.servizi + (Decimal)(prezzo_art_search * q_art_search * -1 - sconto_art_search);
                                                }
                                            }
                                        }
                                    }

                                    // Only plain non-fiscal lines with a VAT code reach
                                    // dt_iva_vendite_nonscontrinate; conto_operatore lines and
                                    // service lines do not.
                                    if (!skip && !report_service)
                                    {
                                        if (!iva_codice.Equals(""))
                                            rr_categoria = dt_pdv_calcolo.dt_iva_vendite_nonscontrinate.Select("iva='" + iva_codice + "'");
                                    }
                                }
                                else if (is_fattura_art.Equals("1") && !iva_codice.Equals(""))
                                    rr_categoria = dt_pdv_calcolo.dt_iva_fattura.Select("iva='" + iva_codice + "'");

                                // Group totals take every line with a known article that is not
                                // skipped and not on an invoice, service lines included.
                                if (rr_art.Length > 0 && !skip && !is_fattura.Equals(true))
                                {
                                    String idgruppo = rr_art[0]["idgruppo"]?.ToString() ?? "";
                                    String famiglia = rr_art[0]["famiglia"]?.ToString() ?? "";
                                    // The first line of a group fixes its iva, and a later line
                                    // with a different code sets iva_diverse to 1; each total is
                                    // the earlier N2 value plus the positive line amount.
                                    DataRow[] rr_gruppo = dt_pdv_calcolo.dt_vendite_gruppo.Select("id='" + idgruppo + "'");
                                    if (rr_gruppo.Length > 0)
                                    {
                                        string gruppo_iva = rr_gruppo[0]["iva"]?.ToString() ?? "";
                                        string gruppo_totale = rr_gruppo[0]["totale"]?.ToString() ?? "";
                                        Double gruppo_totaled = 0;
                                        Double.TryParse(gruppo_totale, out gruppo_totaled);
                                        gruppo_totaled += prezzo_art_search * q_art_search * -1 - sconto_art_search;
                                        if(!iva_codice.Equals(gruppo_iva))
                                        rr_gruppo[0]["iva_diverse"] = "1";
                                        rr_gruppo[0]["totale"] = gruppo_totaled.ToString("N2");
                                    }
                                    else
                                    {
                                        DataRow rr_group = dt_pdv_calcolo.dt_vendite_gruppo.NewRow();
                                        rr_group["id"] = idgruppo;
                                        rr_group["gruppo"] = famiglia;
                                        rr_group["iva"] = iva_codice;
                                        rr_group["totale"] = (prezzo_art_search * q_art_search * -1 - sconto_art_search).ToString("N2");
                                        dt_pdv_calcolo.dt_vendite_gruppo.Rows.Add(rr_group);
                                        // Each group is recorded once in obj_colonne as idgruppo
                                        // and famiglia joined by a semicolon, across all stores
                                        // and days.
                                        if (!obj_colonne.gruppi_merceologicci.Contains(idgruppo + ";" + famiglia))
                                            obj_colonne.gruppi_merceologicci.Add(idgruppo + ";" + famiglia);
                                    }
                                }
                                // Service lines and skipped lines add to no VAT table.
                                if (!report_service && !skip && rr_categoria != null)
                                {
                                    // rr_categoria is null when the code was empty or when no
                                    // branch above looked it up. Such a line is left out of the
                                    // VAT tables.
                                    if (rr_categoria.Length > 0)
                                    {
                                        // Merges into the code's row: totale and sconti are parsed
                                        // from N2 text and increased, so every merge rounds to
                                        // cents again.
                                        Double totale = Convert.ToDouble(rr_categoria[0]["totale"]);
                                        Double sconti = Convert.ToDouble(rr_categoria[0]["sconti"]);
                                        totale += totale_search;
                                        sconti += sconto_art_search;
                                        rr_categoria[0]["totale"] = totale.ToString("N2");
                                        rr_categoria[0]["sconti"] = sconti.ToString("N2");
                                    }
                                    else
                                    {
                                        DataRow rr_new = null;
                                        // A new row goes to the table chosen by the line's flags,
                                        // which is the table searched above, and the code is added
                                        // once to the matching list in obj_colonne.
                                        if (is_fattura_art.Equals("0") && is_fiscale.Equals("1"))
                                            rr_new = dt_pdv_calcolo.dt_iva_vendite_scontrinate.NewRow();
                                        else if (is_fattura_art.Equals("0") && is_fiscale.Equals("0"))
                                            rr_new = dt_pdv_calcolo.dt_iva_vendite_nonscontrinate.NewRow();
                                        else
                                            rr_new = dt_pdv_calcolo.dt_iva_fattura.NewRow();

                                        rr_new["iva"] = iva_codice;
                                        rr_new["aliquota"] = iva;
                                        // aliquota is the line's iva text, which is parsed later
                                        // to split totale; the row keeps the rate of its first
                                        // line.
                                        rr_new["totale"] = (totale_search).ToString("N2");
                                        rr_new["sconti"] = (sconto_art_search).ToString("N2");
                                        if (is_fattura_art.Equals("0") && is_fiscale.Equals("1"))
                                        {
                                            dt_pdv_calcolo.dt_iva_vendite_scontrinate.Rows.Add(rr_new);
                                            if (!obj_colonne.aliquote_scontrini.Contains(iva_codice))
                                                obj_colonne.aliquote_scontrini.Add(iva_codice);
                                        }
                                        else if (is_fattura_art.Equals("0") && is_fiscale.Equals("0"))
                                        {
                                            if (!obj_colonne.aliquote_nonscontrini.Contains(iva_codice))
                                                obj_colonne.aliquote_nonscontrini.Add(iva_codice);
                                            dt_pdv_calcolo.dt_iva_vendite_nonscontrinate.Rows.Add(rr_new);
                                        }
                                        else
                                        {
                                            if (!obj_colonne.aliquote_fatture.Contains(iva_codice))
                                                obj_colonne.aliquote_fatture.Add(iva_codice);
                                            dt_pdv_calcolo.dt_iva_fattura.Rows.Add(rr_new);
                                        }
                                    }
                                }
                            }
                            else if (codice_operazione.Equals("RC"))
                            {
                                // Only fiscal return lines count, with their quantity used as
                                // stored: qta 1, prezzo 10 and sconto 0 give 10.
                                if (is_fiscale.Equals("1"))
                                {
                                    Double totale = q_art_search * prezzo_art_search - sconto_art_search;
                                    // resi_rt keeps the unrounded sum, while the table keeps N2
                                    // totals per code with the rate of the first line.
                                    dt_pdv_calcolo.resi_rt += totale;
                                    DataRow[] rr_categoria = dt_pdv_calcolo.dt_iva_resi_fiscali.Select("iva='" + iva_codice + "'");
                                    if (rr_categoria.Length > 0)
                                    {
                                        Double totale1 = Convert.ToDouble(rr_categoria[0]["totale"]);
                                        Double sconti1 = Convert.ToDouble(rr_categoria[0]["sconti"]);
                                        totale1 += totale;
                                        sconti1 += sconto_art_search;
                                        rr_categoria[0]["totale"] = totale1.ToString("N2");
                                        rr_categoria[0]["sconti"] = sconti1.ToString("N2");
                                    }
                                    else
                                    {
                                        DataRow rr_new = dt_pdv_calcolo.dt_iva_resi_fiscali.NewRow();
                                        rr_new["iva"] = iva_codice;
                                        rr_new["aliquota"] = iva;
                                        rr_new["totale"] = (totale).ToString("N2");
                                        rr_new["sconti"] = (sconto_art_search).ToString("N2");
                                        dt_pdv_calcolo.dt_iva_resi_fiscali.Rows.Add(rr_new);
                                    }
                                }
                            }
                            else if (codice_operazione.Equals("NCN"))
                            {
                                // Credit-note lines count whether fiscal or not and are grouped by
                                // code; a merge also replaces aliquota with the rate of the latest
                                // line.
                                Double totale = q_art_search * prezzo_art_search - sconto_art_search;
                                DataRow[] rr_notecredito = dt_pdv_calcolo.dt_iva_notecredito.Select("iva='" + iva_codice + "'");
                                if (rr_notecredito.Length == 0)
                                {
                                    DataRow rr_new = dt_pdv_calcolo.dt_iva_notecredito.NewRow();
                                    rr_new["iva"] = iva_codice;
                                    rr_new["aliquota"] = iva;
                                    rr_new["totale"] = (totale).ToString("N2");
                                    rr_new["sconti"] = (sconto_art_search).ToString("N2");
                                    dt_pdv_calcolo.dt_iva_notecredito.Rows.Add(rr_new);
                                    bool inserted = false;
                                    // Adds the code to aliquote_notecredito only when the list
                                    // does not already hold it, the same check that Contains
                                    // gives.
                                    foreach (string elem in obj_colonne.aliquote_notecredito)
                                    {
                                        if (elem.Equals(iva_codice))
                                            inserted = true;
                                    }
                                    if (!inserted)
                                        obj_colonne.aliquote_notecredito.Add(iva_codice);
                                }
                                else
                                {
                                    Double totale1 = Convert.ToDouble(rr_notecredito[0]["totale"]);
                                    Double sconti1 = Convert.ToDouble(rr_notecredito[0]["sconti"]);
                                    totale1 += totale;
                                    sconti1 += sconto_art_search;
                                    rr_notecredito[0]["iva"] = iva_codice;
                                    rr_notecredito[0]["aliquota"] = iva;
                                    rr_notecredito[0]["totale"] = (totale1).ToString("N2");
                                    rr_notecredito[0]["sconti"] = (sconti1).ToString("N2");
                                }
                            }
                        }
                        if (rr_vendite.Length > 0)
                        {
                            DataTable dt_scontr_calcolo = (rr_vendite).CopyToDataTable<DataRow>();
                            DataRow[] dt_scontrini_rr = dt_scontr_calcolo.Select("scontrino=1 and fattura=0");
                            if (dt_scontrini_rr.Length > 0)
                            {
                                dt_scontr_calcolo = (dt_scontrini_rr).CopyToDataTable<DataRow>();
                                dt_scontr_calcolo = dt_scontr_calcolo.AsEnumerable()
                                .GroupBy(r => new
                                {
                                    id = r["id"],
                                    idcentro = r["idcentro"],
                                    iva_codice = r["codiva"]
                                }).Select(g => g.OrderBy(r => r["id"]).First()).CopyToDataTable();
                            }
                        }


                        // Splits each receipt total into net and tax using its rate: totale 122 at
                        // aliquota 22 gives imponibile 100,00 and imposta 22,00. A zero or
                        // negative rate keeps the whole total as imponibile, and an empty aliquota
                        // throws.
                        foreach (DataRow rr in dt_pdv_calcolo.dt_iva_vendite_scontrinate.Rows)
                        {
                            Double totale = Convert.ToDouble(rr["totale"]);
                            Double aliquota = Convert.ToDouble(rr["aliquota"]);
                            if (aliquota > 0)
                            {
                                Double imponibile = totale / (1 + (aliquota * 0.01));
                                Double imposta = totale - imponibile;
                                rr["imponibile"] = imponibile.ToString("N2");
                                rr["imposta"] = imposta.ToString("N2");
                            }
                            else
                            {
                                rr["imponibile"] = totale.ToString("N2");
                                rr["imposta"] = "0,00";
                            }
                        }
                        // Same split for invoice rows.
                        foreach (DataRow rr in dt_pdv_calcolo.dt_iva_fattura.Rows)
                        {
                            Double totale = Convert.ToDouble(rr["totale"]);
                            Double aliquota = Convert.ToDouble(rr["aliquota"]);
                            if (aliquota > 0)
                            {
                                Double imponibile = totale / (1 + (aliquota * 0.01));
                                Double imposta = totale - imponibile;
                                rr["imponibile"] = imponibile.ToString("N2");
                                rr["imposta"] = imposta.ToString("N2");
                            }
                            else
                            {
                                rr["imponibile"] = totale.ToString("N2");
                                rr["imposta"] = "0,00";
                            }
                        }
                        // Same split for credit-note rows.
                        foreach (DataRow rr in dt_pdv_calcolo.dt_iva_notecredito.Rows)
                        {
                            Double totale = Convert.ToDouble(rr["totale"]);
                            Double aliquota = Convert.ToDouble(rr["aliquota"]);
                            if (aliquota > 0)
                            {
                                Double imponibile = totale / (1 + (aliquota * 0.01));
                                Double imposta = totale - imponibile;
                                rr["imponibile"] = imponibile.ToString("N2");
                                rr["imposta"] = imposta.ToString("N2");
                            }
                            else
                            {
                                rr["imponibile"] = totale.ToString("N2");
                                rr["imposta"] = "0,00";
                            }
                        }
                        // Recomputes the cancellation split from the merged totale and the stored
                        // aliquota, replacing the figures built up during the scan.
                        foreach (DataRow rr in dt_pdv_calcolo.dt_iva_annulli_fiscali.Rows)
                        {
                            Double totale = Convert.ToDouble(rr["totale"]);
                            Double aliquota = Convert.ToDouble(rr["aliquota"]);
                            if (aliquota > 0)
                            {
                                Double imponibile = totale / (1 + (aliquota * 0.01));
                                Double imposta = totale - imponibile;
                                rr["imponibile"] = imponibile.ToString("N2");
                                rr["imposta"] = imposta.ToString("N2");
                            }
                            else
                            {
                                rr["imponibile"] = totale.ToString("N2");
                                rr["imposta"] = "0,00";
                            }
                        }
                        // Same split for fiscal return rows, done before their tax is taken off
                        // the receipts below.
                        foreach (DataRow rr in dt_pdv_calcolo.dt_iva_resi_fiscali.Rows)
                        {
                            Double totale = Convert.ToDouble(rr["totale"]);
                            Double aliquota = Convert.ToDouble(rr["aliquota"]);
                            if (aliquota > 0)
                            {
                                Double imponibile = totale / (1 + (aliquota * 0.01));
                                Double imposta = totale - imponibile;
                                rr["imponibile"] = imponibile.ToString("N2");
                                rr["imposta"] = imposta.ToString("N2");
                            }
                            else
                            {
                                rr["imponibile"] = totale.ToString("N2");
                                rr["imposta"] = "0,00";
                            }
                        }
                        // Fiscal returns lower only the tax of the receipt row with the same code:
                        // sale imposta 22,00 and return imposta 2,20 leave 19,80, with totale and
                        // imponibile unchanged. A code with no receipt row gets a new row holding
                        // the negated tax, zero imponibile and no totale or sconti.
                        foreach (DataRow rr in dt_pdv_calcolo.dt_iva_resi_fiscali.Rows)
                        {
                            string iva = rr["iva"]?.ToString() ?? "";
                            string aliquota = rr["aliquota"]?.ToString() ?? "";
                            Double imposta = Convert.ToDouble(rr["imposta"]);
                            DataRow[] rr_vendite_scontr = dt_pdv_calcolo.dt_iva_vendite_scontrinate.Select("iva='" + iva + "'");
                            if (rr_vendite_scontr.Length > 0)
                            {
                                Double impostavendite = Convert.ToDouble(rr_vendite_scontr[0]["imposta"]);
                                impostavendite -= imposta;
                                rr_vendite_scontr[0]["imposta"] = impostavendite.ToString("N2");
                            }
                            else
                            {
                                DataRow rr_new = dt_pdv_calcolo.dt_iva_vendite_scontrinate.NewRow();
                                rr_new["iva"] = iva;
                                rr_new["aliquota"] = aliquota;
                                rr_new["imposta"] = (imposta * -1).ToString("N2");
                                rr_new["imponibile"] = "0,00";
                                dt_pdv_calcolo.dt_iva_vendite_scontrinate.Rows.Add(rr_new);
                            }
                        }


                        // Cancellations are netted into the receipt rows by code. A line whose
                        // sale date is today adds its imponibile and totale to the receipt row,
                        // while a line sold earlier and cancelled today subtracts only its
                        // imposta.
                        foreach (DataRow rr in dt_pdv_calcolo.dt_iva_annulli_fiscali.Rows)
                        {
                            String giorno_search = giorno.ToString("yyyyMMdd");
                            String iva = rr["iva"]?.ToString() ?? "";
                            String aliquota = rr["aliquota"]?.ToString() ?? "";
                            String data_vendita = rr["datavendita"]?.ToString() ?? "";
                            String data_annullo = rr["dataannullo"]?.ToString() ?? "";
                            Double imposta = Convert.ToDouble(rr["imposta"]);
                            Double imponibile = Convert.ToDouble(rr["imponibile"]);
                            Double totale = Convert.ToDouble(rr["totale"]);
                            DataRow[] rr_vendite_scontr = dt_pdv_calcolo.dt_iva_vendite_scontrinate.Select("iva='" + iva + "'");
                            if (rr_vendite_scontr.Length > 0)
                            {
                                if (data_vendita.Equals(giorno_search))
                                {
                                    Double impoprecedente = Convert.ToDouble(rr_vendite_scontr[0]["imponibile"]);
                                    Double totaleprecedente = Convert.ToDouble(rr_vendite_scontr[0]["totale"]);
                                    impoprecedente += imponibile;
                                    totaleprecedente += totale;
                                    rr_vendite_scontr[0]["imponibile"] = impoprecedente.ToString("N2");
                                    rr_vendite_scontr[0]["totale"] = totaleprecedente.ToString("N2");
                                }
                                else if (data_annullo.Equals(giorno_search))
                                {
                                    Double impoprecedente = Convert.ToDouble(rr_vendite_scontr[0]["imposta"]);
                                    impoprecedente -= imposta;
                                    rr_vendite_scontr[0]["imposta"] = impoprecedente.ToString("N2");
                                }
                            }
                            else
                            {
                                // Without a receipt row for the code, a same-day cancellation adds
                                // a row whose imponibile is set and then reduced by the same
                                // amount, ending at zero or within half a cent of it. A sale from
                                // another day cancelled today adds a row with the negated tax.
                                if (data_vendita.Equals(giorno_search))
                                {
                                    DataRow rr_new = dt_pdv_calcolo.dt_iva_vendite_scontrinate.NewRow();
                                    rr_new["iva"] = iva;
                                    rr_new["aliquota"] = aliquota;
                                    rr_new["totale"] = "0";
                                    rr_new["sconti"] = "0";
                                    rr_new["imposta"] = "0,00";
                                    rr_new["imponibile"] = imponibile.ToString("N2");
                                    dt_pdv_calcolo.dt_iva_vendite_scontrinate.Rows.Add(rr_new);
                                    // Select finds the row just added, since no row existed for
                                    // the code.
                                    rr_vendite_scontr = dt_pdv_calcolo.dt_iva_vendite_scontrinate.Select("iva='" + iva + "'");
                                    Double impoprecedente = Convert.ToDouble(rr_vendite_scontr[0]["imponibile"]);
                                    impoprecedente -= imponibile;
                                    rr_vendite_scontr[0]["imponibile"] = impoprecedente.ToString("N2");
                                }
                                else if (data_annullo.Equals(giorno_search))
                                {
                                    DataRow rr_new = dt_pdv_calcolo.dt_iva_vendite_scontrinate.NewRow();
                                    rr_new["iva"] = iva;
                                    rr_new["totale"] = "0";
                                    rr_new["sconti"] = "0";
                                    rr_new["aliquota"] = aliquota;
                                    rr_new["imposta"] = (imposta * -1).ToString("N2");
                                    rr_new["imponibile"] = "0,00";
                                    dt_pdv_calcolo.dt_iva_vendite_scontrinate.Rows.Add(rr_new);
                                }
                            }
                        }
                        // Counts receipts per VAT code. Fiscal rows that are not on an invoice are
                        // reduced to one per id, idcentro and codiva, and each receipt row's
                        // scontrini is the number of those rows with its code. Lines A, A and B in
                        // document 7 and A in document 8 give A 2 and B 1.
                        if (rr_vendite.Length > 0)
                        {
                            DataTable dt_mybest_calcolo = (rr_vendite).CopyToDataTable<DataRow>();
                            DataRow[] dt_mybest_rr = dt_mybest_calcolo.Select("scontrino=1 and fattura=0");
                            // When the day has sale rows but none that are fiscal and not on an
                            // invoice, the count runs over all of the day's rows, one per line.
                            if (dt_mybest_rr.Length > 0)
                            {
                                dt_mybest_calcolo = (dt_mybest_rr).CopyToDataTable<DataRow>();
                                dt_mybest_calcolo = dt_mybest_calcolo.AsEnumerable()
                                            .GroupBy(r => new
                                            {
                                                id = r["id"],
                                                idcentro = r["idcentro"],
                                                iva_codice = r["codiva"]
                                            })
                                            .Select(g => g.OrderBy(r => r["id"])
                                            .First()).CopyToDataTable();
                            }
                            foreach (DataRow rr in dt_pdv_calcolo.dt_iva_vendite_scontrinate.Rows)
                            {
                                String iva = rr["iva"]?.ToString() ?? "";
                                DataRow[] rr_count = dt_mybest_calcolo.Select("codiva='" + iva + "'");
                                rr["scontrini"] = rr_count.Length;
                            }
                        }
                        // Every store-day is added, even one without sales, in which case its
                        // counters are zero and its tables are empty or hold only cancellation
                        // figures.
                        dt_pdv_giorno.Add(dt_pdv_calcolo);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }

            // One entry for every store in elenco_pdv and every day from da to a.
            return dt_pdv_giorno;
        }
    }
}
