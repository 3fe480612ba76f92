/*
 * Computes point-of-sale closing totals for a date range. carica_dativendite reads sale headers,
 * their detail lines, advance-order rows, the piggy-bank table and voucher rows from MySQL into
 * DataTables, then calls calcola_totali. calcola_totali resets every public total and breakdown
 * table and rebuilds them from those in-memory tables. annulla_vendita and modifica_pagamento
 * change one loaded sale row in memory and recompute, so they depend on an earlier load having
 * filled dt_carscar. inserisci_log_annulloreso writes a row to the database and does not touch the
 * in-memory state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using VodaPcConnection;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using Spire.Pdf.Grid;
using Spire.Pdf.HtmlConverter;
using MiraOposDll;
using Spire.Pdf.Tables;
using AlraLix.zalrovia_pdv;
using System.Linq;
using System.Resources;
using System.Reflection;

namespace AlraLix.zalrovia_pdv
{
    /// <summary>
    /// Holds both its configuration (connection data, register filter, advance article code,
    /// language) and the results of the last computation, so an instance is stateful and each
    /// recompute replaces the results that callers read from its public fields and tables.
    /// </summary>
    public class chiusura
    {
        /// <summary>
        /// Chosen in the constructor from the language and read only to label the rows of the
        /// invoice listing built in calcola_totali.
        /// </summary>
        private ResourceManager LocRM;
        string lingua = "";
        /// <summary>
        /// Set by carica_dativendite; in calcola_totali it lets detail lines of cancelled sales
        /// count in the fiscal branch, but only while the running totaleannullato_fiscale is above
        /// zero.
        /// </summary>
        bool is_rt = false;
        /// <summary>
        /// Derived from the end date in carica_dativendite; it selects which query shape loads the
        /// sale headers and therefore where the idfc invoice link comes from.
        /// </summary>
        bool regime_fatturazione_corrispettivo = false;
        /// <summary>
        /// codart_acconto is the advance-payment article code: when empty, dt_oc is never loaded,
        /// and lines with this code are kept out of the service and operator-account totals.
        /// </summary>
        String ip = "", nomedb = "", codart_acconto="";
        /// <summary>
        /// Payment-side and category totals, all reset at the start of calcola_totali;
        /// totaleincassato sums both payment slots of every non-cancelled sale.
        /// </summary>
        public double totaleincassato = 0, totalevendite___ = 0,totaleservizi=0,totalecontoperatore=0;
        /// <summary>
        /// Count of cancelled sales, excluding those whose cancellation note marks a receipt that
        /// was never issued.
        /// </summary>
        public int totalevendite_annullate = 0;
        public double totaleannullato_fiscale = 0, totaleannullato_nonfiscale = 0,totaleannullato=0;
        public int totalevendite_rese = 0;
        /// <summary>
        /// The two return totals are built from negative line subtotals, so they are zero or below;
        /// totalesconto sums the discount of every loaded detail line.
        /// </summary>
        public double totaleresi_fiscali = 0,totaleresi_nonfiscali=0, totaleresi_ = 0, totalesconto = 0;
        /// <summary>
        /// Voucher totals from the rc table: emessi is the sum of reso and promo.
        /// </summary>
        public double totale_buoni_emessi = 0, totale_buoni_emessi_reso=0,totale_buoni_emessi_promo=0;
        /// <summary>
        /// Per-method takings from non-cancelled CO sales; a label matching no case adds to none of
        /// these but still counts in totaleincassato.
        /// </summary>
        public double bancomat = 0, visa = 0, diners = 0, mastercard = 0, american = 0, finanziamenti = 0, assegni = 0, crediti = 0, altropagamento = 0, contanti = 0, buoni__ = 0, pos_veloce = 0,acconti_riscossi=0;
        public double totaleacconti_ricevuti = 0;
        /// <summary>
        /// Sale headers (CO and RC documents) loaded by carica_dativendite; annulla_vendita and
        /// modifica_pagamento edit its rows in place.
        /// </summary>
        DataTable dt_carscar = new DataTable();
        /// <summary>
        /// Detail lines joined with article flags; rows are matched to headers by codiceordine and
        /// idcentro, and its schema is cloned into every dettagli_* table.
        /// </summary>
        DataTable dt_dettagli_carscar = new DataTable();
        /// <summary>
        /// The whole piggy-bank table, looked up by id together with the galrotro flag when a
        /// service line is classified.
        /// </summary>
        DataTable dt_salvadanai = new DataTable();
        /// <summary>
        /// Voucher rows whose dataBuono lies in the loaded range; an empty tipoBuono marks a return
        /// voucher.
        /// </summary>
        DataTable dt_buoni = new DataTable();
        /// <summary>
        /// Advance-order lines, loaded only when an advance article code is configured;
        /// verifica_acconto_oc searches it by codiceordine and idcentro.
        /// </summary>
        DataTable dt_oc = new DataTable();
        /// <summary>
        /// One row per non-cancelled sale with free-text altro_pagamento; importo is typed Double
        /// so the grouping below can sum it with Field&lt;double&gt;.
        /// </summary>
        public DataTable dt_altriPagamenti = new DataTable();
        /// <summary>
        /// The rows above grouped by description, with importo stored as N2-formatted text.
        /// </summary>
        public DataTable altriPagamenti_raggruppati = new DataTable();
        /// <summary>
        /// Per-VAT-code totals of receipt lines that are not invoiced; dt_nonscontrinati and
        /// dt_fatture hold the same shape for non-receipt and invoiced lines.
        /// </summary>
        public DataTable dt_scontrinati = new DataTable();
        public DataTable dt_nonscontrinati = new DataTable();
        public DataTable dt_fatture = new DataTable();
        /// <summary>
        /// Printable invoice listing where each invoice is a header row, its item rows, then a
        /// total row; every column is text because header and total rows put labels in numeric
        /// positions.
        /// </summary>
        public DataTable dt_elenco_fatture = new DataTable();
        /// <summary>
        /// Ungrouped copies of detail lines per category, reset to the detail schema by
        /// carica_dativendite before each computation.
        /// </summary>
        public DataTable dettagli_servizi = new DataTable();
        public DataTable dettagli_contooperatore = new DataTable();
        public DataTable dettagli_scontrinati = new DataTable();
        public DataTable dettagli_fatturati = new DataTable();
        public DataTable dettagli_nonscontrinati = new DataTable();
        public DataTable dettagli_venditamanuale = new DataTable();
        public DataTable dettagli_annullati = new DataTable();
        /// <summary>
        /// Per-article-code aggregates, replaced by new DataTable instances on every calcola_totali
        /// call.
        /// </summary>
        public DataTable dettagli_servizi_raggruppati = new DataTable();
        public DataTable dettagli_contooperatore_raggruppati = new DataTable();
        public DataTable dettagli_scontrinati_raggruppati = new DataTable();
        public DataTable dettagli_fatturati_raggruppati = new DataTable();
        public DataTable dettagli_nonscontrinati_raggruppati = new DataTable();
        /// <summary>
        /// When multicassa is false the constructor blanks misuratore, which removes the register
        /// filter from every query; scorpora_ivafatture separates receipt lines later invoiced into
        /// their own VAT keys.
        /// </summary>
        Boolean multicassa = false,scorpora_ivafatture=false;
        string misuratore = "";
        /// <summary>
        /// dal_fattura and al_fattura are the first and last invoice numbers met in load order, not
        /// the numeric minimum and maximum.
        /// </summary>
        public string data_dal = "", data_al = "",dal_fattura="",al_fattura="";
        public double tot_pre = 0, tot_pre_giornata = 0,tot_pre_chiusura=0,tot_vers_giornata=0,totScont=0,totNonScont=0,totfatture=0;
        public double totaleacconti_annullati=0,qta_acconti_annullati=0;
        public int tot_manuali =0,tot_vendite=0;

        /// <summary>
        /// Stores the settings, defines the columns of the per-VAT, other-payment and
        /// invoice-listing tables (the grouped tables get theirs in calcola_totali) and picks the
        /// resource set for labels.
        /// </summary>
        public chiusura(string ip, string nomedb, bool multi_cassa, bool scorpora_ivafatture,string misuratore_fiscale,string codiceArt_acconto,string lingua)
        {
            this.ip = ip;
            this.nomedb = nomedb;
            this.lingua = lingua;
            codart_acconto = codiceArt_acconto;
            multicassa = multi_cassa;
            this.scorpora_ivafatture = scorpora_ivafatture;
            this.misuratore = misuratore_fiscale;
            // Blanking the register code here is what makes every query in carica_dativendite skip
            // its misuratore clause.
            if (!multicassa)
                misuratore = "";

            dt_scontrinati.Columns.Add("iva");
            dt_scontrinati.Columns.Add("totale", System.Type.GetType("System.Double"));
            dt_nonscontrinati.Columns.Add("iva");
            dt_nonscontrinati.Columns.Add("totale", System.Type.GetType("System.Double"));
            dt_fatture.Columns.Add("iva");
            dt_fatture.Columns.Add("totale", System.Type.GetType("System.Double"));
            dt_altriPagamenti.Columns.Add("descrizione");
            dt_altriPagamenti.Columns.Add("importo", System.Type.GetType("System.Double"));
            // Left untyped so header and total rows can hold labels or blanks where item rows hold
            // numbers.
            dt_elenco_fatture.Columns.Add("codice");
            dt_elenco_fatture.Columns.Add("descr");
            dt_elenco_fatture.Columns.Add("qta");
            dt_elenco_fatture.Columns.Add("prz");
            dt_elenco_fatture.Columns.Add("sconto");
            dt_elenco_fatture.Columns.Add("tot");
            dt_elenco_fatture.Columns.Add("cod_iva");

            // The default resource set is used for every language except fr-FR, which switches to
            // the French-named set.
            LocRM = new ResourceManager("AlraLix.Traduzioni_lib", Assembly.GetExecutingAssembly());
            if (lingua.Equals("fr-FR"))
                LocRM = new ResourceManager("AlraLix.Traduzioni_lib-fr", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Builds one insert into log_annulliresi through Statement and runs it on the shop
        /// connection; then it either hands the same text and command to db_utility_pdv.insert_sql,
        /// or, for a local install, runs it again against the npuntocassa-qualified table.
        /// </summary>
        public void inserisci_log_annulloreso(string tipo, string id, string idcentro, Double totale,Boolean installazione_locale,string datadoc,string idoper,string oper)
        {
            //TABELLA LOG
            MySql.Data.MySqlClient.MySqlConnection connectionSQL = new Connessione().connect_shop(ip, nomedb);
            MySql.Data.MySqlClient.MySqlCommand command = connectionSQL.CreateCommand();

            List<Statement> lista_campi = new List<Statement>();
            // The value is the text now() rather than a time taken on the client.
            lista_campi.Add(new Statement("now()", "data_movimento", typeof(DateTime)));
            lista_campi.Add(new Statement(tipo, "tipo", typeof(string)));
            lista_campi.Add(new Statement(id, "id_carscar", typeof(string)));
            lista_campi.Add(new Statement(idcentro, "idcentro_carscar", typeof(string)));
            // The amount reaches the helper as text produced by the current culture's
            // double-to-string conversion.
            lista_campi.Add(new Statement("" + totale + "", "totale", typeof(decimal)));
            lista_campi.Add(new Statement(datadoc, "datadoc", typeof(string)));
            lista_campi.Add(new Statement(idoper, "idoperatore", typeof(string)));
            lista_campi.Add(new Statement(oper, "operatore", typeof(string)));
            string query_inserimento = new Statement().crea_insert("log_annulliresi", lista_campi);

            command.CommandText = query_inserimento;
            // This first insert runs in both cases; the branch below only decides where the second
            // write goes.
            command.ExecuteNonQuery();

            if (!installazione_locale)
            {
                new db_utility_pdv().insert_sql(query_inserimento, command);
            }
            else
            {
                // Replace rewrites every occurrence of the table name in the query text, so the
                // second insert targets the npuntocassa schema on the same connection.
                query_inserimento = query_inserimento.Replace("log_annulliresi", "npuntocassa.log_annulliresi");
                command.CommandText = query_inserimento;
                command.ExecuteNonQuery();
            }
            connectionSQL.Close();
        }

        public void annulla_vendita(string id,string idcentro,Double fiscalenannullato,Boolean installazione_locale)
        {
            try
            {
                // id and idcentro are quoted in this filter; if no row matches, the index access
                // throws and the catch below drops the exception.
                DataRow[] rows_cs = dt_carscar.Select("id='" + id + "' and idcentro='" + idcentro+"'");
                rows_cs[0]["annullato"] = "SI";
                rows_cs[0]["fiscale_annullato"] = fiscalenannullato.ToString("N2");                
            }
            catch (Exception)
            {
            }
            // Runs outside the try, so totals are recomputed even when no row was found.
            calcola_totali();
        }
        public void modifica_pagamento(string id, string idcentro,string pagamento1,string importo1,string pagamento2,string importo2)
        {
            // The values go into the filter unquoted, so they must read as numeric literals; with
            // no match, rows_cs[0] throws to the caller because nothing here catches it.
            DataRow[] rows_cs = dt_carscar.Select("id=" + id + " and idcentro=" + idcentro);
            rows_cs[0]["Pagamento"] = pagamento1;
            rows_cs[0]["TotalePag"] = importo1;
            rows_cs[0]["Pagamento2"] = pagamento2;
            rows_cs[0]["TotalePag2"] = importo2;
            calcola_totali();
        }
        /// <summary>
        /// Returns true when dt_oc holds a row for this order and centre; an empty or never-loaded
        /// dt_oc, or a filter that fails to evaluate, yields false.
        /// </summary>
        bool verifica_acconto_oc(string id,string idcentro)
        {
            bool bo=false;
            try
            {
                if (dt_oc.Rows.Count > 0)
                {
                    DataRow[] rows_cs = dt_oc.Select("codiceordine='" + id + "' and idcentro='" + idcentro + "'");
                    if (rows_cs.Length > 0)
                    {
                        bo= true;
                    }
                    else
                    {
                        bo = false;
                    }
                
                }
            }
            catch (Exception)
            {
            }
            return bo;
        }
        /// <summary>
        /// Rebuilds every result in a fixed order: reset totals and tables, sum vouchers, walk each
        /// sale header with its detail lines, group the detail tables by article code, and finally
        /// overwrite totalevendite___. It needs the dettagli_* tables to carry the detail schema
        /// set up by carica_dativendite before any line is copied into them.
        /// </summary>
        void calcola_totali()
        {
            //calcola incassato cassa
            bancomat = 0; visa = 0; diners = 0; mastercard = 0; american = 0; finanziamenti = 0; assegni = 0; crediti = 0; altropagamento = 0; contanti = 0; buoni__ = 0;
            pos_veloce = 0;
            totaleincassato = 0;
            totalevendite___ = 0;
            totalecontoperatore = 0;
            totaleservizi = 0;
            totaleacconti_ricevuti = 0;
            acconti_riscossi = 0;
            totaleannullato = 0;
            totaleannullato_fiscale = 0;
            totaleannullato_nonfiscale=0;
            totalesconto = 0; 
            totale_buoni_emessi = 0;  
            totale_buoni_emessi_reso = 0;
            totale_buoni_emessi_promo = 0;
            totaleresi_fiscali = 0;
            totaleresi_nonfiscali = 0;
            totalevendite_rese = 0;
            dt_scontrinati.Rows.Clear();
            dt_nonscontrinati.Rows.Clear();
            dt_fatture.Rows.Clear();            
            dt_elenco_fatture.Rows.Clear();
            dettagli_servizi.Rows.Clear();
            dettagli_contooperatore.Rows.Clear();
            dettagli_scontrinati.Rows.Clear();
            dettagli_fatturati.Rows.Clear();
            dettagli_nonscontrinati.Rows.Clear();
            dettagli_venditamanuale.Rows.Clear();
            dettagli_annullati.Rows.Clear();
            dettagli_nonscontrinati_raggruppati.Rows.Clear();
            dettagli_scontrinati_raggruppati.Rows.Clear();
            dettagli_fatturati_raggruppati.Rows.Clear();
            dettagli_servizi_raggruppati.Rows.Clear();
            dettagli_contooperatore_raggruppati.Rows.Clear();
            dt_altriPagamenti.Rows.Clear();
            altriPagamenti_raggruppati.Rows.Clear();
            // The invoice number range is rebuilt from scratch because the loop below only widens
            // it.
            dal_fattura = ""; al_fattura = "";
            totalevendite_annullate = 0;


            // Each rc row adds to the issued total; an empty tipoBuono counts as a return voucher
            // and anything else as promo, so 20.00 with an empty type plus 15.00 with a type give
            // 35.00, 20.00 and 15.00. A database NULL reads as DBNull, whose ToString is empty.
            foreach (DataRow r_buono in dt_buoni.Rows)
            {
                string tipo_buono = r_buono["tipoBuono"]?.ToString() ?? "";
                double totalebuono= Convert.ToDouble(r_buono["totBuono"]);
                totale_buoni_emessi += totalebuono;
                if (tipo_buono.Equals(""))
                {
                    totale_buoni_emessi_reso += totalebuono;
                }
                else
                {//promo etc
                    totale_buoni_emessi_promo += totalebuono;
                }
            }

            foreach (DataRow r in dt_carscar.Rows)
            {
                double totalefattura_dettaglio = 0;
                string isfattura = r["isfattura"]?.ToString() ?? "";
                string documento = r["documento"]?.ToString() ?? "";
                string id = r["id"]?.ToString() ?? "";
                string idcentro = r["idcentro"]?.ToString() ?? "";
                string idfc = r["idfc"]?.ToString() ?? "";
                string annullato = r["annullato"]?.ToString() ?? "";
                double totlordo = Convert.ToDouble(r["totlordo"]);
                // Both amounts are converted directly, so a NULL in either column throws
                // InvalidCastException and stops the whole computation.
                double fiscale_annullato = Convert.ToDouble(r["fiscale_annullato"]);
                
                //pagamenti
                string pag1 = (r["Pagamento"]?.ToString() ?? "").ToUpper();
                string pag2 = (r["Pagamento2"]?.ToString() ?? "").ToUpper();
                double tot_pag1 = Convert.ToDouble(r["totalepag"]?.ToString() ?? "");
                double tot_pag2 = Convert.ToDouble(r["totalepag2"]?.ToString() ?? "");
                double posveloce = Convert.ToDouble(r["pos_veloce"]?.ToString() ?? "");
                
                string isinserimentomanuale = r["manuale"]?.ToString() ?? "";
                string numero_fattura = r["numero_fattura"]?.ToString() ?? "";
                string suffisso_numero_doc = r["suffisso_numero_doc"]?.ToString() ?? "";

                string r_ragSociale = r["c_ragionesociale"]?.ToString() ?? "";
                string r_nome = r["c_nome"]?.ToString() ?? "";
                string r_cognome = r["c_cognome"]?.ToString() ?? "";
                string r_pi = r["pi"]?.ToString() ?? "";
                string r_cf = r["cf"]?.ToString() ?? "";
                // The date of the linked invoice header is preferred, and the sale's own document
                // date is used when there is none.
                string datadoc = r["datafattura"]?.ToString() ?? "";
                if (datadoc.Equals(""))
                    datadoc = r["datadoc"]?.ToString() ?? "";
                string numerodoc = r["numerodoc"]?.ToString() ?? "";
                string note_annullato = r["note_annullato"]?.ToString() ?? "";
                string r_note = r["note"]?.ToString() ?? "";
                string idcarscar_doc = r["idCarscar_doc"]?.ToString() ?? "";
                bool flux_ins_manuale = false;
                // The note is upper-cased first, so the marker matches in any letter case.
                if (note_annullato.ToUpper().Contains("ANNULLO PER SCONTRINO NON EMESSO"))
                    flux_ins_manuale = true;

                // Rows come in data_movimento order, so invoice numbers 12, 13, 11 met in that
                // order give dal_fattura 12 and al_fattura 11.
                if (isfattura.Equals("1")) //sicuramente è ceduto a zero
                {
                    if (!numero_fattura.Equals("") && dal_fattura.Equals(""))
                    {
                        dal_fattura = numero_fattura; al_fattura = numero_fattura;
                    }
                    else if (!numero_fattura.Equals(""))
                        al_fattura = numero_fattura;
                }

                // CO sales feed the payment buckets when live and the cancellation totals when
                // cancelled; RC returns only increase a count here and contribute amounts through
                // their detail lines.
                if (documento.Equals("CO"))
                {
                    if (annullato.Equals("NO"))
                    {
                        //controlla solo se ha lo stesso id di carscar
                        if (!idcarscar_doc.Equals(""))
                        {
                            bool trovato = false;
                            // An advance is counted only when both this sale and the document it
                            // refers to appear in the advance-order data loaded in dt_oc.
                            trovato=verifica_acconto_oc(id, idcentro);
                            if (trovato)
                            {
                                //chiude acconto?
                                bool trovato_1 = false;
                                trovato_1 = verifica_acconto_oc(idcarscar_doc, idcentro);
                                if (trovato_1)
                                {
                                    // The whole amount collected on this sale is treated as
                                    // advance received, and it is later subtracted from sales in
                                    // the final totalevendite___ assignment at the end of
                                    // calcola_totali.
                                    totaleacconti_ricevuti += tot_pag1 + tot_pag2;
                                }
                            }
                        }

                        //buono emesso
                        if (pag1.Contains("ALTRO") && r_note.Contains("(BUONO"))
                            pag1 = "BUONO";
                        else if (pag2.Contains("ALTRO") && r_note.Contains("(BUONO"))
                            pag2 = "BUONO";

                        // Because of the rewrite just above, a slot labelled with ALTRO on a sale
                        // whose note contains (BUONO is counted as voucher rather than other
                        // payment; only the first matching slot is rewritten. Card labels are
                        // renamed after counting, and pag1 is read again only in the ALTRO
                        // PAGAMENTO check.
                        switch (pag1)
                        {
                            case "CONTANTI":
                                contanti += tot_pag1;
                                break;
                            case "BANCOMAT":
                                bancomat += tot_pag1;
                                break;
                            case "VISA":
                                visa += tot_pag1;
                                pag1 = "CARTA DI CREDITO";
                                break;
                            case "MASTER":
                                mastercard += tot_pag1;
                                pag1 = "CARTA DI CREDITO";
                                break;
                            case "DINERS":
                                diners += tot_pag1;
                                pag1 = "CARTA DI CREDITO";
                                break;
                            case "AMERICANEXPRESS":
                                american += tot_pag1;
                                pag1 = "CARTA DI CREDITO";
                                break;
                            case "FINANZIAMENTO":
                                finanziamenti += tot_pag1;
                                break;
                            case "ASSEGNO":
                                assegni += tot_pag1;
                                break;
                            case "CREDITI":
                                crediti += tot_pag1;
                                break;
                            case "ALTRO PAGAMENTO":
                                altropagamento += tot_pag1;
                                break;
                            case "BUONO":
                                buoni__ += tot_pag1;
                                break;

                        }

                        // A split payment adds each part to its own bucket: 30.00 CONTANTI plus
                        // 20.00 BANCOMAT gives contanti +30, bancomat +20 and totaleincassato +50.
                        switch (pag2)
                        {
                            case "CONTANTI":
                                contanti += tot_pag2;
                                break;
                            case "BANCOMAT":
                                bancomat += tot_pag2;
                                break;
                            case "VISA":
                                visa += tot_pag2;
                                pag2 = "CARTA DI CREDITO";
                                break;
                            case "MASTER":
                                mastercard += tot_pag2;
                                pag2 = "CARTA DI CREDITO";
                                break;
                            case "DINERS":
                                diners += tot_pag2;
                                pag2 = "CARTA DI CREDITO";
                                break;
                            case "AMERICANEXPRESS":
                                american += tot_pag2;
                                pag2 = "CARTA DI CREDITO";
                                break;
                            case "FINANZIAMENTO":
                                finanziamenti += tot_pag2;
                                break;
                            case "ASSEGNO":
                                assegni += tot_pag2;
                                break;
                            case "CREDITI":
                                crediti += tot_pag2;
                                break;
                            case "ALTRO PAGAMENTO":
                                altropagamento += tot_pag2;
                                break;
                            case "BUONO":
                                buoni__ += tot_pag2;
                                break;
                        }
                        // The fast-POS amount is kept in its own total and is not added into
                        // totaleincassato.
                        pos_veloce += posveloce;
                        totaleincassato += tot_pag1 + tot_pag2;
                        string altro_pag = r["altro_pagamento"]?.ToString() ?? "";
                        if (!altro_pag.Equals(""))
                        {
                            // importo comes from the first slot still labelled ALTRO PAGAMENTO
                            // after the voucher rewrite.
                            DataRow row_altropag = dt_altriPagamenti.NewRow();
                            row_altropag["descrizione"] = altro_pag;
                            if (pag1.Equals("ALTRO PAGAMENTO"))
                                row_altropag["importo"] = tot_pag1;
                            else if (pag2.Equals("ALTRO PAGAMENTO"))
                                row_altropag["importo"] = tot_pag2;
                            dt_altriPagamenti.Rows.Add(row_altropag);
                        }
                            
                    }
                    else if(!flux_ins_manuale)
                    {
                        // Only non-invoiced cancellations add amounts; the non-fiscal part is
                        // recomputed as a running difference, so totlordo 100 with fiscal 60, then
                        // 50 with fiscal 50, gives 150 and 110, and 40 non-fiscal.
                        totalevendite_annullate++;
                        if (isfattura.Equals("0"))
                        {
                            totaleannullato_fiscale += fiscale_annullato;

                            totaleannullato += totlordo;
                            totaleannullato_nonfiscale = totaleannullato - totaleannullato_fiscale;
                        }
                        
                    }

                    // Writes the header row of a listing block for every non-cancelled sale that
                    // has a linked invoice id or is itself invoiced; the name falls back to first
                    // and last name, and the tax id falls back to the fiscal code.
                    if ((!idfc.Equals("") || isfattura.Equals("1"))  && annullato.Equals("NO"))
                    {
                      string ragsocnom = r_ragSociale;
                      if (ragsocnom.Equals(""))
                          ragsocnom = r_nome + " " + r_cognome;
                      string pizero = " P.I.= " + r_pi;
                      if (r_pi.Equals(""))
                          pizero = " C.F.= " + r_cf;

                      DataRow row_elenco_fatture = dt_elenco_fatture.NewRow();
                      row_elenco_fatture["codice"] = LocRM.GetString("String1") + numero_fattura + suffisso_numero_doc + LocRM.GetString("String3") + datadoc;
                      // Documents dated before the cutoff in this line also show numerodoc between
                      // the labels; Convert.ToDateTime throws if datadoc is empty.
                      if (Convert.ToDateTime(datadoc) < Convert.ToDateTime("01/01/2020"))
                          row_elenco_fatture["codice"] = LocRM.GetString("String1") + numero_fattura + suffisso_numero_doc + LocRM.GetString("String2") + numerodoc + LocRM.GetString("String3") + datadoc;

                      row_elenco_fatture["descr"] = ragsocnom + Environment.NewLine + pizero;
                      dt_elenco_fatture.Rows.Add(row_elenco_fatture);
                      
                    }
                    
                }
                //resi
                else if (documento.Equals("RC"))
                {
                    // Returns only increase this count here; their amounts come from the detail
                    // loop below.
                    totalevendite_rese++;
                }

                
                // Sales cancelled because no receipt was issued contribute none of their detail
                // lines. They are not counted as cancelled either, because of the
                // `else if(!flux_ins_manuale)` branch above.
                if (!flux_ins_manuale)
                {
                    // The values are unquoted in the filter, so each detail line is matched to
                    // this header by numeric order id and centre.
                    string filtro_dettagli = "codiceordine=" + id + " and idcentro=" + idcentro;
                    DataRow[] rows = dt_dettagli_carscar.Select(filtro_dettagli);
                    foreach (DataRow r_dett in rows)
                    {
                        string codeart = r_dett["codice"]?.ToString() ?? "";
                        string scontrinato = r_dett["scontrino"]?.ToString() ?? "";
                        string scontrino_articolo = r_dett["scontrino_articolo"]?.ToString() ?? "";
                        string target = r_dett["target"]?.ToString() ?? "";
                        string servizio = r_dett["artservizio"]?.ToString() ?? "";
                        string salvadanaio = r_dett["salvadanaio"]?.ToString() ?? "";
                        string escludi_da_vendita = r_dett["escludi_da_vendita"]?.ToString() ?? "";

                        double totaleriga = Convert.ToDouble(r_dett["totale"]);
                        double prezzo = Convert.ToDouble(r_dett["prezzo"]);
                        double sconto = Convert.ToDouble(r_dett["sconto"]);
                        // Taken before any category test, so discounts of cancelled sales and of
                        // returns are included too.
                        totalesconto += sconto;
                        int qta = Convert.ToInt32(r_dett["qta"]);
                        // For returns, qta 2 at prezzo 15.00 gives -30.00, which is added to one
                        // of the two return totals below.
                        double subtotale = (qta * prezzo) * -1; //inseriti per risolvere discordanze resi
                        if (documento.Equals("CO"))
                        {
                            
                            // The fiscal branch accepts an empty or 0 target and service flag, and
                            // takes either receipt lines of live sales or, in RT mode, lines of
                            // cancelled sales once the running fiscal cancelled total is above
                            // zero. Because that total grows as the loop runs, the result for a
                            // cancelled sale depends on where it sits in load order.
                            if ((target.Equals("0") || target.Equals("")) && (servizio.Equals("0") || servizio.Equals("")) && ((scontrinato.Equals("SI") && annullato.Equals("NO")) || (is_rt && annullato.Equals("SI") && totaleannullato_fiscale > 0)))
                            {
                                string iva = r_dett["codice_iva"]?.ToString() ?? "";
                                totalevendite___ += totaleriga;

                                // With scorpora_ivafatture, a receipt line whose sale was later
                                // invoiced gets the VAT key A con Fatt. instead of A, so it lands
                                // in its own row of dt_scontrinati.
                                if (!idfc.Equals("") && scorpora_ivafatture && isfattura.Equals("0"))
                                {
                                    iva += " con Fatt.";
                                }
                                
                                if (isfattura.Equals("0") && scontrinato.Equals("SI"))
                                {
                                    // Lines are accumulated per VAT key: 10.00 and 5.50 with the
                                    // same key end as one row totalling 15.50.
                                    DataRow[] rows_scontrinati = dt_scontrinati.Select("iva='" + iva + "'");
                                    if (rows_scontrinati.Length > 0)
                                    {
                                        Double tot_scontrinatoiva = Convert.ToDouble(rows_scontrinati[0]["totale"]);
                                        tot_scontrinatoiva += totaleriga;
                                        rows_scontrinati[0]["totale"] = tot_scontrinatoiva;
                                    }
                                    else
                                    {
                                        DataRow row_scontrinati = dt_scontrinati.NewRow();
                                        row_scontrinati["totale"] = totaleriga;
                                        row_scontrinati["iva"] = iva;
                                        dt_scontrinati.Rows.Add(row_scontrinati);
                                    }

                                    // ItemArray fits because dettagli_scontrinati was cloned from
                                    // the detail table's schema.
                                    dettagli_scontrinati.Rows.Add(r_dett.ItemArray);
                                }
                                else if (isfattura.Equals("1") && annullato.Equals("NO"))
                                {
                                    // Invoiced lines of live sales; a cancelled RT line with
                                    // fattura 1 reaches the fiscal branch but matches neither
                                    // inner case.
                                    DataRow[] rows_fatturati = dt_fatture.Select("iva='" + iva + "'");
                                    if (rows_fatturati.Length > 0)
                                    {
                                        Double tot_nonscontrinatoiva = Convert.ToDouble(rows_fatturati[0]["totale"]);
                                        tot_nonscontrinatoiva += totaleriga;
                                        rows_fatturati[0]["totale"] = tot_nonscontrinatoiva;
                                    }
                                    else
                                    {
                                        DataRow row_scontrinati = dt_fatture.NewRow();
                                        row_scontrinati["totale"] = totaleriga;
                                        row_scontrinati["iva"] = iva;
                                        dt_fatture.Rows.Add(row_scontrinati);
                                    }
                                    dettagli_fatturati.Rows.Add(r_dett.ItemArray);
                                }
                            }
                            else if(annullato.Equals("NO") && scontrinato.Equals("NO") && scontrino_articolo.Equals("NO") 
                                && (target.Equals("0") && servizio.Equals("0"))) //non scontrinati
                            {
                                // This branch requires target and service to be exactly 0, so a
                                // line with an empty flag that failed the fiscal test skips it and
                                // is tried against the later branches.
                                string iva = r_dett["codice_iva"]?.ToString() ?? "";
                                totalevendite___ += totaleriga;

                                DataRow[] rows_nonscontrinati = dt_nonscontrinati.Select("iva='" + iva + "'");
                                if (rows_nonscontrinati.Length > 0)
                                {
                                    Double tot_nonscontrinatoiva = Convert.ToDouble(rows_nonscontrinati[0]["totale"]);
                                    tot_nonscontrinatoiva += totaleriga;
                                    rows_nonscontrinati[0]["totale"] = tot_nonscontrinatoiva;
                                }
                                else
                                {
                                    DataRow row_scontrinati = dt_nonscontrinati.NewRow();
                                    row_scontrinati["totale"] = totaleriga;
                                    row_scontrinati["iva"] = iva;
                                    dt_nonscontrinati.Rows.Add(row_scontrinati);
                                }
                                dettagli_nonscontrinati.Rows.Add(r_dett.ItemArray);
                            }
                            //vendite servizi (ricaricabili)
                            else if (annullato.Equals("NO") && (servizio.Equals("SI") || servizio.Equals("1")) && (escludi_da_vendita.Equals("0")) && !codeart.Equals(codart_acconto))
                            {
                                // The service line is counted as operator-account sales when its
                                // piggy-bank row is flagged galrotro=1. Otherwise it counts as
                                // services. salvadanaio is placed into the filter unquoted, so an
                                // empty value makes Select throw.
                                DataRow[] rows_vf = dt_salvadanai.Select("galrotro=1 and id=" + salvadanaio);
                                if (rows_vf.Length > 0)
                                {
                                    // Each service line lands in exactly one of the
                                    // operator-account or service totals, never both.
                                    totalecontoperatore += totaleriga;
                                    dettagli_contooperatore.Rows.Add(r_dett.ItemArray);
                                }
                                else
                                {
                                    totaleservizi += totaleriga;
                                    dettagli_servizi.Rows.Add(r_dett.ItemArray);
                                }
                               
                            }
                            //conto operatore 
                            else if (annullato.Equals("NO") && scontrinato.Equals("NO") && scontrino_articolo.Equals("SI")
                                && (target.Equals("0") && servizio.Equals("0")) && !codeart.Equals(codart_acconto)) //conto operatore
                            {
                                // Reached only when every earlier branch failed: a non-receipt
                                // line of an article flagged for receipts, excluding the advance
                                // article.
                                totalecontoperatore += totaleriga;
                                dettagli_contooperatore.Rows.Add(r_dett.ItemArray);
                            }
                            // These two copies are independent of the category branches, so one
                            // line can appear both here and in a category table.
                            if (isinserimentomanuale.Equals("SI"))
                            {
                                dettagli_venditamanuale.Rows.Add(r_dett.ItemArray);
                            }
                            if (annullato.Equals("SI"))
                            {
                                dettagli_annullati.Rows.Add(r_dett.ItemArray);
                            }


                        }
                        else if (documento.Equals("RC"))
                        {
                            // Return subtotals are negative, so two returned items at 15.00 on a
                            // receipt line lower totaleresi_fiscali by 30.00.
                            if(scontrinato.Equals("SI")) totaleresi_fiscali += subtotale; else  totaleresi_nonfiscali += subtotale;
                        }
                    

                        // The same condition as the header row, so each item row follows its own
                        // invoice's header.
                        if ((!idfc.Equals("") || isfattura.Equals("1")) && annullato.Equals("NO"))
                        {
                            DataRow row_elenco_fatture = dt_elenco_fatture.NewRow();
                            row_elenco_fatture["codice"] = r_dett["codice"]?.ToString() ?? "";
                            row_elenco_fatture["descr"] = r_dett["descrizione"]?.ToString() ?? "";
                            row_elenco_fatture["qta"] = r_dett["qta"]?.ToString()?? "";
                            // Price, discount and total are stored as N2 text, and the unformatted
                            // total is added to the block sum.
                            row_elenco_fatture["prz"] = Convert.ToDouble(r_dett["prezzo"]?.ToString() ?? "").ToString("N2");
                            row_elenco_fatture["sconto"]=Convert.ToDouble(r_dett["sconto"]?.ToString() ?? "").ToString("N2");
                            row_elenco_fatture["tot"] = Convert.ToDouble(r_dett["totale"]?.ToString() ?? "").ToString("N2");
                            row_elenco_fatture["cod_iva"] = (r_dett["codice_iva"]?.ToString() ?? "");

                            totalefattura_dettaglio += Convert.ToDouble(r_dett["totale"]?.ToString() ?? "");

                            dt_elenco_fatture.Rows.Add(row_elenco_fatture);
                        }

                    }

                }
                // This closes each invoice's block in the listing with the sum of its detail line
                // totals. The condition must stay the same as the invoice header condition and
                // the invoice item condition above, or blocks will not line up. It runs even for
                // cancellations recorded as a receipt not issued, and in that case the total is 0.
                if ((!idfc.Equals("") || isfattura.Equals("1")) && annullato.Equals("NO"))
                {
                    DataRow row_elenco_fatture = dt_elenco_fatture.NewRow();
                    row_elenco_fatture["codice"] ="";
                    row_elenco_fatture["descr"] = "";
                    row_elenco_fatture["qta"] ="";
                    row_elenco_fatture["prz"] ="";
                    row_elenco_fatture["sconto"] = LocRM.GetString("String4");
                    row_elenco_fatture["tot"] = totalefattura_dettaglio.ToString("N2");
                    row_elenco_fatture["cod_iva"] ="";

                    dt_elenco_fatture.Rows.Add(row_elenco_fatture);
                }
                
            }
            
            // Groups receipt lines by article code, taking description and VAT code from the first
            // row of each group and summing qta and totale; Field<float> requires both columns to
            // be loaded as single-precision values. Two rows of one code with qta 1 / 9.99 and qta
            // 2 / 19.98 become qta 3 / 29.97.
            var distinctSpentMoneyA = from row in dettagli_scontrinati.AsEnumerable()
                                      group row by new
                                      {
                                          codice = row.Field<string>("codice")
                                      } into grp
                                      select new
                                      {
                                          grp,
                                          row = grp.First()
                                      };

            var distinctSpentMoney = distinctSpentMoneyA.Select(a => new
            {
                codice = a.grp.Key.codice,
                descrizione = a.row.Field<string>("descrizione"),
                codice_iva = a.row.Field<string>("codice_iva"),
                qta = a.grp.Sum(r => r.Field<float>("qta")),
                totale = a.grp.Sum(r => r.Field<float>("totale"))
            });
            // A new instance is assigned on every call, so a caller must read the field again
            // after each recompute rather than keep the old reference.
            dettagli_scontrinati_raggruppati = new DataTable();
            dettagli_scontrinati_raggruppati.Columns.Add("codice");
            dettagli_scontrinati_raggruppati.Columns.Add("descrizione");
            dettagli_scontrinati_raggruppati.Columns.Add("qta", System.Type.GetType("System.Int32"));
            dettagli_scontrinati_raggruppati.Columns.Add("tot", System.Type.GetType("System.Double"));
            dettagli_scontrinati_raggruppati.Columns.Add("codice_iva");
            foreach (var spentMoney in distinctSpentMoney)
            {
                DataRow row_aggr_scontrinati = dettagli_scontrinati_raggruppati.NewRow();
                // The float sum is widened to double and rounded to two decimals using
                // Math.Round's default midpoint-to-even rule.
                dettagli_scontrinati_raggruppati.Rows.Add(spentMoney.codice, spentMoney.descrizione, spentMoney.qta, Math.Round(spentMoney.totale, 2), spentMoney.codice_iva);
            }

            // Same grouping for invoiced lines.
            var distinctSpentMoneyA_fatture = from row in dettagli_fatturati.AsEnumerable()
                                      group row by new
                                      {
                                          codice = row.Field<string>("codice")
                                      } into grp
                                      select new
                                      {
                                          grp,
                                          row = grp.First()
                                      };

            var distinctSpentMoney_fatture = distinctSpentMoneyA_fatture.Select(a => new
            {
                codice = a.grp.Key.codice,
                descrizione = a.row.Field<string>("descrizione"),
                codice_iva = a.row.Field<string>("codice_iva"),
                qta = a.grp.Sum(r => r.Field<float>("qta")),
                totale = a.grp.Sum(r => r.Field<float>("totale"))
            });
            dettagli_fatturati_raggruppati = new DataTable();
            dettagli_fatturati_raggruppati.Columns.Add("codice");
            dettagli_fatturati_raggruppati.Columns.Add("descrizione");
            dettagli_fatturati_raggruppati.Columns.Add("qta", System.Type.GetType("System.Int32"));
            dettagli_fatturati_raggruppati.Columns.Add("tot", System.Type.GetType("System.Double"));
            dettagli_fatturati_raggruppati.Columns.Add("codice_iva");
            foreach (var spentMoney in distinctSpentMoney_fatture)
            {
                DataRow row_aggr_scontrinati = dettagli_fatturati_raggruppati.NewRow();
                dettagli_fatturati_raggruppati.Rows.Add(spentMoney.codice, spentMoney.descrizione, spentMoney.qta, Math.Round(spentMoney.totale, 2), spentMoney.codice_iva);
            }

            // Same grouping for non-receipt lines.
            var distinctSpentMoneyB = from row in dettagli_nonscontrinati.AsEnumerable()
                                      group row by new
                                      {
                                          codice = row.Field<string>("codice")
                                      } into grp
                                      select new
                                      {
                                          grp,
                                          row = grp.First()
                                      };

            var distinctSpentMoney_nons = distinctSpentMoneyB.Select(a => new
            {
                codice = a.grp.Key.codice,
                descrizione = a.row.Field<string>("descrizione"),
                codice_iva = a.row.Field<string>("codice_iva"),
                qta = a.grp.Sum(r => r.Field<float>("qta")),
                totale = a.grp.Sum(r => r.Field<float>("totale"))
            });
            dettagli_nonscontrinati_raggruppati = new DataTable();
            dettagli_nonscontrinati_raggruppati.Columns.Add("codice");
            dettagli_nonscontrinati_raggruppati.Columns.Add("descrizione");
            dettagli_nonscontrinati_raggruppati.Columns.Add("qta", System.Type.GetType("System.Int32"));
            dettagli_nonscontrinati_raggruppati.Columns.Add("tot", System.Type.GetType("System.Double"));
            dettagli_nonscontrinati_raggruppati.Columns.Add("codice_iva");
            
            foreach (var spentMoney in distinctSpentMoney_nons)
            {
                DataRow row_aggr_nonscontrinati = dettagli_nonscontrinati_raggruppati.NewRow();
                dettagli_nonscontrinati_raggruppati.Rows.Add(spentMoney.codice, spentMoney.descrizione, spentMoney.qta, Math.Round(spentMoney.totale,2), spentMoney.codice_iva);            
            }

                        
            // Same grouping for service lines.
            var distinctSpentMoneyC = from row in dettagli_servizi.AsEnumerable()
                                      group row by new
                                      {
                                          codice = row.Field<string>("codice")
                                      } into grp
                                      select new
                                      {
                                          grp,
                                          row = grp.First()
                                      };

            var distinctSpentMoneyServizi = distinctSpentMoneyC.Select(a => new
            {
                codice = a.grp.Key.codice,
                descrizione = a.row.Field<string>("descrizione"),
                codice_iva = a.row.Field<string>("codice_iva"),
                qta = a.grp.Sum(r => r.Field<float>("qta")),
                totale = a.grp.Sum(r => r.Field<float>("totale"))
            });
            dettagli_servizi_raggruppati = new DataTable();
            dettagli_servizi_raggruppati.Columns.Add("codice");
            dettagli_servizi_raggruppati.Columns.Add("descrizione");
            dettagli_servizi_raggruppati.Columns.Add("qta", System.Type.GetType("System.Int32"));
            dettagli_servizi_raggruppati.Columns.Add("tot", System.Type.GetType("System.Double"));
            dettagli_servizi_raggruppati.Columns.Add("codice_iva");

            foreach (var spentMoney in distinctSpentMoneyServizi)
            {
                DataRow row_aggr_nonscontrinati = dettagli_servizi_raggruppati.NewRow();
                dettagli_servizi_raggruppati.Rows.Add(spentMoney.codice, spentMoney.descrizione, spentMoney.qta, Math.Round(spentMoney.totale, 2), spentMoney.codice_iva);
            }
            

            // Same grouping for operator-account lines.
            var distinctSpentMoneyD = from row in dettagli_contooperatore.AsEnumerable()
                                      group row by new
                                      {
                                          codice = row.Field<string>("codice")
                                      } into grp
                                      select new
                                      {
                                          grp,
                                          row = grp.First()
                                      };

            var distinctSpentMoneyContoOperatore= distinctSpentMoneyD.Select(a => new
            {
                codice = a.grp.Key.codice,
                descrizione = a.row.Field<string>("descrizione"),
                codice_iva = a.row.Field<string>("codice_iva"),
                qta = a.grp.Sum(r => r.Field<float>("qta")),
                totale = a.grp.Sum(r => r.Field<float>("totale"))
            });
            dettagli_contooperatore_raggruppati = new DataTable();
            dettagli_contooperatore_raggruppati.Columns.Add("codice");
            dettagli_contooperatore_raggruppati.Columns.Add("descrizione");
            dettagli_contooperatore_raggruppati.Columns.Add("qta", System.Type.GetType("System.Int32"));
            dettagli_contooperatore_raggruppati.Columns.Add("tot", System.Type.GetType("System.Double"));
            dettagli_contooperatore_raggruppati.Columns.Add("codice_iva");

            foreach (var spentMoney in distinctSpentMoneyContoOperatore)
            {
                DataRow row_aggr_nonscontrinati = dettagli_contooperatore_raggruppati.NewRow();
                dettagli_contooperatore_raggruppati.Rows.Add(spentMoney.codice, spentMoney.descrizione, spentMoney.qta, Math.Round(spentMoney.totale,2), spentMoney.codice_iva);
            }

            // Groups other payments by free-text description and sums importo, which the
            // constructor typed as Double so Field<double> can read it.
            var distinctSpentMoneyE = from row in dt_altriPagamenti.AsEnumerable()
                                      group row by new
                                      {
                                          descrizione = row.Field<string>("descrizione")
                                      } into grp
                                      select new
                                      {
                                          grp,
                                          row = grp.First()
                                      };

            var distinctPaymentsA = distinctSpentMoneyE.Select(a => new
            {
                descrizione = a.grp.Key.descrizione,
                importo = a.grp.Sum(r => r.Field<double>("importo"))
            });
            altriPagamenti_raggruppati = new DataTable();
            altriPagamenti_raggruppati.Columns.Add("descrizione");
            altriPagamenti_raggruppati.Columns.Add("importo");
            foreach (var spentMoney in distinctPaymentsA)
            {
                DataRow row_aggr = altriPagamenti_raggruppati.NewRow();
                row_aggr["descrizione"] = spentMoney.descrizione;
                // The total is stored as N2 text because the grouped table's columns are untyped.
                string importo = spentMoney.importo.ToString("N2");
                row_aggr["importo"] = importo;
                altriPagamenti_raggruppati.Rows.Add(row_aggr);
            }




            // This overwrites every per-line addition to totalevendite___ made in the loop above.
            // Sales are takings minus fiscal and non-fiscal returns minus advance payments
            // received. For example, takings 500.00, fiscal returns 30.00, non-fiscal returns
            // 10.00 and advances 60.00 give 400.00. Note that the return subtotals are added as
            // negative amounts, through `subtotale` in the detail loop above.
            totalevendite___ = totaleincassato - totaleresi_fiscali - totaleresi_nonfiscali - totaleacconti_ricevuti;
        }

        /// <summary>
        /// Stores the original range strings, converts them with the current culture into yyyyMMdd
        /// numbers, picks the query regime from the end date, fills the header, detail, advance,
        /// piggy-bank and voucher tables on one connection, then re-clones the detail schemas and
        /// recomputes. For example, an end date parsed as 5 March 2021 becomes 20210305 and is
        /// compared numerically with datadoc.
        /// </summary>
        public void carica_dativendite(string dal, string al,bool isrt)
        {
            is_rt = isrt;
            data_dal = dal; data_al = al;
            DataTable dt = new DataTable();
            dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            al = Convert.ToDateTime(al).ToString("yyyyMMdd");
            // An end date at or before the cutoff in this line selects the older regime, where
            // invoice links come from the fc table.
            if (Convert.ToInt32(al)<=20191231) //se chiudo prima del 2020 allora regime cambia
                regime_fatturazione_corrispettivo = true;
            else
                regime_fatturazione_corrispettivo = false;

            MySql.Data.MySqlClient.MySqlConnection connectionSQL = new Connessione().connect_shop(ip, nomedb);
            string query = "";
            if (regime_fatturazione_corrispettivo)
            {
                // Older regime: idfc comes from fc rows joined on idco, then carscar is joined
                // again on that id to fetch the invoice number, customer and date.
                query = "select c.*,fc.numerodoc as numero_fattura,fc.pi,fc.cf,fc.suffisso_numero_doc,fc.c_ragionesociale,fc.c_nome,fc.c_cognome,fc.datadoc as datafattura from (select c.*,idfc  from (select data_movimento,fattura as isfattura,documento,pos_veloce,id,idcentro,numerodoc,datadoc,pagamento,totalepag,pagamento2,totalepag2,totlordo,annullato,fiscale_annullato,manuale,note_annullato,altro_pagamento,codice_lotteria,note,idcarscar_doc  from carscar where (documento='CO' or documento='RC') and concluso='SI' and datadoc>=" + dal + " and datadoc<=" + al;
                if (!misuratore.Equals(""))
                    query += " and misuratore=@misuratore";
                query += ") as c left join fc on (c.id=fc.idco and c.idcentro=fc.idcentro)";
                query += " order by c.data_movimento asc) as c left join carscar as fc on c.idfc=fc.id";
            }
            else
            {
                // Current regime: idfc is a constant empty string, so invoice rows depend on
                // fattura being 1, and invoice data is joined through idcarscar_doc within the
                // same centre.
                query = "select c.*,fc.numerodoc as numero_fattura,fc.pi,fc.cf,fc.suffisso_numero_doc,fc.c_ragionesociale,fc.c_nome,fc.c_cognome,fc.datadoc as datafattura from (select '' as idfc,data_movimento,fattura as isfattura,documento,pos_veloce,id,idcentro,numerodoc,datadoc,pagamento,totalepag,pagamento2,totalepag2,totlordo,annullato,fiscale_annullato,manuale,note_annullato,altro_pagamento,codice_lotteria,note,idcarscar_doc  from carscar where (documento='CO' or documento='RC') and concluso='SI' and datadoc>=" + dal + " and datadoc<=" + al;
                if (!misuratore.Equals(""))
                    query += " and misuratore=@misuratore";
                query += ") as c left join carscar as fc on c.idcarscar_doc=fc.id and c.idcentro=fc.idcentro order by c.data_movimento ";
            }

            MySql.Data.MySqlClient.MySqlDataAdapter msda = new MySql.Data.MySqlClient.MySqlDataAdapter(query, connectionSQL);
            // The parameter is added every time but only used when the misuratore clause was
            // appended above.
            msda.SelectCommand.Parameters.AddWithValue("@misuratore", misuratore);
            msda.Fill(dt_carscar);

              // Detail lines of concluded CO and RC sales in the range, joined with articolo for
              // the scontrino, target, service, piggy-bank and exclusion flags that calcola_totali
              // tests.
              query="select d.*,a.descrizione,a.scontrino as scontrino_articolo,a.target,a.artservizio,a.salvadanaio,a.escludi_da_vendita from (SELECT c.pos_veloce,c.numerodoc,c.idoperatore,c.operatore,c.datadoc,c.data_movimento,d.codice,d.qta,d.prezzo,d.sconto,d.codiceordine,d.idcentro,d.iva,d.codice_iva,d.id_riga,d.totale,d.scontrino,c.ora,c.idcarscar_doc  from carscar as c join ";
              query += " dettagli_carscar as d on (c.id=d.CodiceOrdine) and (c.idcentro=d.idcentro) where (documento='CO' or documento='RC') and concluso='SI'  and datadoc>="+dal+" and datadoc<="+al;
              if (!misuratore.Equals(""))
                  query += " and misuratore=@misuratore";
              query += ") as d left join articolo as a on d.codice = a.codice order by d.codice";
            msda = new MySql.Data.MySqlClient.MySqlDataAdapter(query, connectionSQL);
            msda.SelectCommand.Parameters.AddWithValue("@misuratore", misuratore);
            msda.Fill(dt_dettagli_carscar);
            // dt_oc combines every line of OC documents in the range with CO lines carrying the
            // advance article code, so verifica_acconto_oc can find both the advance order and the
            // sale that references it.
            if (!codart_acconto.Equals(""))
            {
                query = "SELECT * FROM (";
                query += "select d.*,a.descrizione,a.scontrino as scontrino_articolo,a.target,a.artservizio,a.salvadanaio,a.escludi_da_vendita from (SELECT c.pos_veloce,c.numerodoc,c.idoperatore,c.operatore,c.datadoc,c.data_movimento,d.codice,d.qta,d.prezzo,d.sconto,d.codiceordine,d.idcentro,d.iva,d.codice_iva,d.id_riga,d.totale,d.scontrino,c.ora,c.idcarscar_doc,c.annullato from carscar as c join ";
                query += " dettagli_carscar as d on (c.id=d.CodiceOrdine) and (c.idcentro=d.idcentro) where documento='OC' and datadoc>='"+dal+"' and datadoc<='"+al+"'";
                if (!misuratore.Equals(""))
                    query += " and misuratore=@misuratore";
                query += ") as d left join articolo as a on d.codice = a.codice";

                query += " UNION ";
                query += "select d.*,a.descrizione,a.scontrino as scontrino_articolo,a.target,a.artservizio,a.salvadanaio,a.escludi_da_vendita from (SELECT c.pos_veloce,c.numerodoc,c.idoperatore,c.operatore,c.datadoc,c.data_movimento,d.codice,d.qta,d.prezzo,d.sconto,d.codiceordine,d.idcentro,d.iva,d.codice_iva,d.id_riga,d.totale,d.scontrino,c.ora,c.idcarscar_doc,c.annullato from carscar as c join ";
                query += " (SELECT * FROM dettagli_carscar where codice=@codart_acconto) as d on (c.id=d.CodiceOrdine) and (c.idcentro=d.idcentro) where documento='CO' and datadoc>='"+dal+"' and datadoc<='"+al+"'";
                if (!misuratore.Equals(""))
                    query += " and misuratore=@misuratore";
                query += ") as d left join articolo as a on d.codice = a.codice";
                
                query += ") AS oc";
                msda = new MySql.Data.MySqlClient.MySqlDataAdapter(query, connectionSQL);
                msda.SelectCommand.Parameters.AddWithValue("@misuratore", misuratore);
                msda.SelectCommand.Parameters.AddWithValue("@codart_acconto", codart_acconto);
                msda.Fill(dt_oc);
            }
            // Loaded whole, with no date or register filter, because lines refer to piggy banks by
            // id.
            query = "select * from tabella_salvadanai";
            msda = new MySql.Data.MySqlClient.MySqlDataAdapter(query, connectionSQL);
            msda.Fill(dt_salvadanai);

            // Vouchers are filtered by dataBuono only, not by register.
            query = "select * from rc where dataBuono>=" + dal + " and dataBuono<=" + al;
            msda = new MySql.Data.MySqlClient.MySqlDataAdapter(query, connectionSQL);
            msda.Fill(dt_buoni);
            connectionSQL.Close();


            dettagli_scontrinati = new DataTable();            
            dettagli_fatturati = new DataTable();
            dettagli_nonscontrinati = new DataTable();
            dettagli_servizi = new DataTable();
            dettagli_contooperatore = new DataTable();
            dettagli_venditamanuale = new DataTable();
            dettagli_annullati = new DataTable();

            // Clone copies the columns without any rows, which is what lets calcola_totali add
            // detail rows into these tables by ItemArray.
            dettagli_scontrinati = dt_dettagli_carscar.Clone();
            dettagli_fatturati = dt_dettagli_carscar.Clone();
            dettagli_nonscontrinati = dt_dettagli_carscar.Clone();
            dettagli_servizi = dt_dettagli_carscar.Clone();
            dettagli_contooperatore = dt_dettagli_carscar.Clone();
            dettagli_venditamanuale = dt_dettagli_carscar.Clone();
            dettagli_annullati = dt_dettagli_carscar.Clone();
            // The recompute runs last, after every source table is filled and every copy table has
            // the detail schema.
            calcola_totali();
        }
        
    }
}
