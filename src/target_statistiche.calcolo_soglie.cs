/*
 * Works out, for one sales target, how far each track's activations reach its prize bands and what
 * that earns, building result tables per company or per store. elabora_target stores the selected
 * target, period and options in instance fields, loads the threshold rows and totals, then runs
 * calcolo_target twice per scope: once on the real totals and once on totals scaled by a
 * projection index. calcolo_target walks the threshold rows in order, keeps one track open at a
 * time and fills a row from crea_datatable_ band by band. It writes the row when the track id
 * changes, or when ultima_riga_elaborabile reports that no processable row follows. Prize formulas
 * go through calcola_formula_target. Gate bands recorded in dt_soglie_gate are read by later
 * tracks, so the row order matters. elaborazione_extragara_target adds quantities or valenza for a
 * target, track or service into ref totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;
using System.Windows.Forms;
using VodaPcConnection;
using TenTec.Windows.iGridLib;
using BarcodeLib;
using System.Data.OleDb;
using System.Web;
using MathParser;

namespace AlraLix
{
  public partial class target_statistiche
    {
        /// <summary>
        /// tipo_soglia "A" computes one scope for the whole company, and "P" computes one scope per
        /// store. Any other value still loads the shared data but adds no result tables. In the "P"
        /// branch with inverted thresholds, the ref parameter azienda is overwritten with the
        /// pipe-joined list of companies it processed. Any exception is caught at the end and
        /// written to the console, so callers get no error signal and the DataSets may hold only
        /// part of the results.
        /// </summary>
        public void elabora_target(string id_target,string dal, string al,string tipo_soglia,bool vendita_altripdv,ref string azienda)
        {
            try
            {

                // This table is rebuilt on every call, so it only holds projection indices from
                // this run. Only the "P" branch fills it, with one row per store.
                elenco_indiceproiezione = new DataTable();
                elenco_indiceproiezione.Columns.Add("id_target");
                elenco_indiceproiezione.Columns.Add("idcentro");
                elenco_indiceproiezione.Columns.Add("indice_proiezione",typeof(double));
                // This overload runs before the selection fields below are assigned, so it can
                // only rely on its two arguments. The one-argument overload runs again after the
                // store list is reloaded.
                carica_soglie_negozi(id_target, azienda);
                // calcolo_target and its helpers read the period, company and cross-store sales
                // option from these fields rather than from parameters, so they must be set before
                // any calculation call.
                id_target_selezionato = id_target;
                dal_target_selezionato = dal;
                al_target_selezionato = al;
                tiposoglia_selezionata = tipo_soglia;
                vendita_altri_pdv = vendita_altripdv;
                azienda_selezionata = azienda;
                // The target's groups are read only to find out whether any of them uses inverted
                // thresholds.
                DataTable dt_targ_gru = new target(ip_server, null, null).getGruppi(id_target,true);

                if (dt_targ_gru.Rows.Count > 0)
                {
                    // A single group flagged soglie_invertite=1 is enough to raise the instance
                    // flag. It is only ever raised here, never lowered.
                    if (dt_targ_gru.Select("soglie_invertite=1").Length != 0)
                    {
                        soglie_invertite = true;
                    }
                }
                // This list drives the "P" branch: each of its rows is one store, and its azienda
                // column supplies the companies for the inverted-threshold pass.
                ricarica_elenconegozio_congiorniapertura_new();
                carica_soglie_negozi(azienda);

               
                DataTable dt_vinc = obj_tar.dammi_vincoli_target(id_target_selezionato);
               
                // Company level: one threshold list keyed by company name, checked against the
                // unfiltered totals.
                if (tiposoglia_selezionata.Equals("A"))
                {

                    // The result goes into the elenco_soglie field, and the same object is passed
                    // to calcolo_target. As a result, the child rows it marks through the field
                    // are marked in the very table it is walking.
                    elenco_soglie = obj_tar.getSoglieGruppi_new(id_target_selezionato, azienda_selezionata, true);
                    // Store number 0 asks for the company-wide projection index.
                    double indice_proiezione = calcola_proiezione(id_target, azienda_selezionata,0,true);
                    string nome = (azienda_selezionata ?? "");
                    // First pass, on real totals. indice_proiezione only fills the proiezione
                    // column here, and the fine-target index 0 leaves per-date quantities
                    // unscaled. The table is named after the company, or the empty string when the
                    // company is null.
                    ds_risultati.Tables.Add(calcolo_target(elenco_soglie, totali_piste, 0, indice_proiezione, nome, 0, false));
                    // Clone copies only the schema and ImportRow copies each row, so the scaling
                    // below leaves totali_piste unchanged.
                    totali_piste_finetarget = totali_piste.Clone();
                    foreach (DataRow dr in totali_piste.Rows)
                    {
                        totali_piste_finetarget.ImportRow(dr);
                    }
                    // Each total is scaled to its end-of-target estimate. For example, totale 40
                    // with an index of 1.25 becomes 50.
                    foreach (DataRow dr in totali_piste_finetarget.Rows)
                    {
                        double totale1 = Convert.ToDouble(dr["totale"]);
                        totale1 = totale1 * indice_proiezione;
                        dr["totale"] = totale1;
                    }

                    // calcolo_target skips rows whose elaborato is "1", and the first pass marks
                    // the children of grouped tracks that way. Resetting every flag to "0" lets
                    // the second pass see all rows again.
                    foreach (DataRow dr in elenco_soglie.Rows) dr["elaborato"] = "0";
                    // Second pass: the totals are already scaled, so the projection factor is 1,
                    // while the index passed as the fine-target argument scales the per-date
                    // quantities of grouped tracks.
                    ds_risultati_finetarget.Tables.Add(calcolo_target(elenco_soglie, totali_piste_finetarget, 0,1, nome, indice_proiezione, false));
                    // The table is named after the company so callers can find it by name in
                    // ds_totalipiste_finetarget. DataSet.Tables.Add throws if a table with that
                    // name is already there.
                    totali_piste_finetarget.TableName = azienda_selezionata;
                    ds_totalipiste_finetarget.Tables.Add(totali_piste_finetarget);
                }
                else if(tiposoglia_selezionata.Equals("P"))
                {
                    

                    // Each store listed with its opening days gets its own threshold list keyed
                    // "$PDV$" plus the store number, its own projection index and a pair of result
                    // tables named by store number.
                    foreach (DataRow drg in elenconegozio_congiorniapertura_new.Rows)
                    {
                        int num_negozio = Convert.ToInt32(drg["idcentro"]);
                        string nome = drg["nomecentro"]?.ToString() ?? "";
                        // The label is optional and is updated only when the form has supplied
                        // one.
                        if(label_descrizione!=null)label_descrizione.Text = "ELABORAZIONE NEGOZIO "+nome;
                        elenco_soglie = obj_tar.getSoglieGruppi_new(id_target_selezionato, "$PDV$"+num_negozio.ToString(), true);
                        // An empty company with a store number asks for that store's projection
                        // index.
                        double indice_proiezione = calcola_proiezione(id_target, "", num_negozio, true);
                        // Recording the index per store lets later code read which projection was
                        // applied to each store's figures.
                        DataRow nuovaindProiezione = elenco_indiceproiezione.Rows.Add();
                        nuovaindProiezione["id_target"] = id_target;
                        nuovaindProiezione["indice_proiezione"] = indice_proiezione;
                        nuovaindProiezione["idcentro"] = num_negozio;
                        // Totals are filtered by idcentro compared as a string. With no match, the
                        // store gets a table with no rows and no columns. calcolo_target skips its
                        // totals lookup on an empty table, so every track of that store counts
                        // zero activations.
                        DataTable dt_tot_negozio = totali_piste.Select("idcentro='" + num_negozio.ToString() + "'").Length != 0 ? totali_piste.Select("idcentro='" + num_negozio.ToString() + "'").CopyToDataTable() : new DataTable();
                        string tabella = num_negozio.ToString() ?? "";

                        ds_risultati.Tables.Add(calcolo_target(elenco_soglie, dt_tot_negozio, num_negozio, indice_proiezione,tabella, 0, false));

                        
                       
                        // The same copy-then-scale step as at company level. For example, totale
                        // 12 with an index of 1.5 becomes 18.
                        DataTable dt_tot_negozio_finetarget = dt_tot_negozio.Clone();

                        foreach (DataRow dr in dt_tot_negozio.Rows)
                        {
                            dt_tot_negozio_finetarget.ImportRow(dr);
                        }
                        foreach (DataRow dr in dt_tot_negozio_finetarget.Rows)
                        {
                            double totale = Convert.ToDouble(dr["totale"]);
                            totale = totale * indice_proiezione;
                            dr["totale"] = totale;
                        }
                        // The flags are reset again so the fine-target pass of this store sees the
                        // child rows that the first pass marked.
                        foreach (DataRow dr in elenco_soglie.Rows) dr["elaborato"] = "0";
                        ds_risultati_finetarget.Tables.Add(calcolo_target(elenco_soglie, dt_tot_negozio_finetarget, num_negozio,1,tabella, indice_proiezione,false));
                        // Each store's scaled rows are merged into the shared
                        // totali_piste_finetarget. That table is added to
                        // ds_totalipiste_finetarget once, after all stores.
                        totali_piste_finetarget.Merge(dt_tot_negozio_finetarget);
                    }
                    string elenco_azienda = "";
                    // With inverted thresholds, a per-company pass runs on top of the per-store
                    // results and uses only the threshold rows flagged "1".
                    if (soglie_invertite == true)
                    {
                        int conta_azienda = 0;
                        // ToTable with distinct set to true gives each company once, however many
                        // stores belong to it.
                        DataTable dt_elenco_azienda = elenconegozio_congiorniapertura_new.DefaultView.ToTable(true, new string[] { "azienda" });
                        foreach (DataRow drg in dt_elenco_azienda.Rows)
                        {
                            conta_azienda++;

                             // This reassigns the ref parameter itself. Its final value is set
                             // after the loop.
                             azienda = drg["azienda"]?.ToString() ?? "";
                            // For example, companies X and then Y produce "X|Y".
                            if (elenco_azienda.Equals("")) elenco_azienda = azienda; else elenco_azienda = elenco_azienda + "|" + azienda;
                            elenco_soglie = obj_tar.getSoglieGruppi_new(id_target_selezionato, azienda, true);
                            // The last argument is false here, unlike the company-level and
                            // per-store calls.
                            double indice_proiezione = calcola_proiezione(id_target, azienda, 0, false);
                            string nome = (azienda ?? "");
                            // Apostrophes are doubled so that a company name containing one still
                            // forms a valid DataTable filter expression.
                            DataTable dt_tot_negozio = totali_piste.Select("azienda='" + azienda.Replace("'", "''") + "'").Length != 0 ? totali_piste.Select("azienda='" + azienda.Replace("'", "''") + "'").CopyToDataTable() : new DataTable();

                            // Passing true makes calcolo_target take only threshold rows whose
                            // soglie_invertite is "1".
                            ds_risultati.Tables.Add(calcolo_target(elenco_soglie, dt_tot_negozio, 0, indice_proiezione, nome, 0, true));

                            DataTable dt_tot_negozio_finetarget = dt_tot_negozio.Clone();

                            foreach (DataRow dr in dt_tot_negozio.Rows)
                            {
                                dt_tot_negozio_finetarget.ImportRow(dr);
                            }
                            foreach (DataRow dr in dt_tot_negozio_finetarget.Rows)
                            {
                                double totale = Convert.ToDouble(dr["totale"]);
                                totale = totale * indice_proiezione;
                                dr["totale"] = totale;
                            }
                            foreach (DataRow dr in elenco_soglie.Rows) dr["elaborato"] = "0";
                            ds_risultati_finetarget.Tables.Add(calcolo_target(elenco_soglie, dt_tot_negozio_finetarget, 0, 1, nome, indice_proiezione, true));
                        }
                        // Callers get back the pipe-joined list of every company computed in the
                        // inverted pass.
                        azienda =elenco_azienda;
                    }
                    // The merged table is added after the store loop, so it holds the scaled rows
                    // of every store.
                    ds_totalipiste_finetarget.Tables.Add(totali_piste_finetarget);
                }
              } 
              catch (Exception ex) { Console.WriteLine("ELABORA TARGET " + ex.Message); }
         }
        /// <summary>
        /// Evaluates a prize formula with four named constants: CB, CN, CP (for CNP) and PS. It
        /// returns 0 when the text does not parse or the result is infinite or NaN. The calls in
        /// calcolo_target pass 0 for CB and PS, the weighted average of canone for CN, and the
        /// weighted average of canone_attivazione for CNP. For example, "2*CN" with an average
        /// canone of 5 gives 10.
        /// </summary>
        public double calcola_formula_target(string espressione, double CB, double CN, double CNP, double PS)
        {
            double valore_espressione=0;
            // A decimal comma becomes a point, so "1,5*CN" is read as "1.5*CN".
            espressione = espressione.Replace(",", ".");
            // Upper-casing comes first so the alias replacements and the constant names also match
            // lower-case input.
            espressione = espressione.ToUpper();
            // Aliases are rewritten to the registered names. For example, "2*cnp" becomes "2*CP"
            // and so evaluates with the CNP argument.
            espressione = espressione.Replace("CNP", "CP");
            espressione = espressione.Replace("CNB", "BP");
            bool risultato = false;
             // A fresh parser per call keeps the constants of one evaluation from reaching
             // another.
             Parser parser = new Parser();
             ((List<NamedConstant>)parser.Grammar.NamedConstants).RemoveRange(0, ((List<NamedConstant>)parser.Grammar.NamedConstants).Count);
             // The grammar's built-in constants have just been removed, so only these four names
             // resolve. That removal needs the grammar's constant collection to be a List, since
             // it is cast to one.
             parser.Grammar.AddNamedConstant("CN", CN);
             parser.Grammar.AddNamedConstant("CB", CB);
             parser.Grammar.AddNamedConstant("CP", CNP);
             parser.Grammar.AddNamedConstant("PS", PS);

                try
                {

                    // A ParserException thrown while parsing or evaluating is caught below and
                    // leaves the result at 0.
                    ParsingResult parserResult = parser.Parse(espressione);
                    double val = parser.Evaluate(espressione);

                    // An infinite or NaN value is discarded, so the method returns 0 for it as
                    // well.
                    if (double.IsInfinity(val) || double.IsNaN(val) || double.IsNegativeInfinity(val) || double.IsPositiveInfinity(val))
                        risultato = false;
                    else
                    {
                        valore_espressione = val;
                        risultato = true;
                    }
                }

                catch (ParserException)
                {
                    risultato = false;
                }
                // Every failure returns 0, which looks the same as a formula that really evaluates
                // to 0.
                return valore_espressione;

        }
        /// <summary>
        /// Builds the result schema for one track per row. Every column is a string except
        /// totalepista_number, which is decimal. DataTable column lookup falls back to a
        /// case-insensitive match, so writes such as "SOGLIA", "TOTALEPISTA" and "PREMIOMEDIO" land
        /// in the lower-case columns declared here.
        /// </summary>
        private DataTable crea_datatable_(string nomedt)
        {
            DataTable dt1;
            dt1 = new DataTable();
            dt1.TableName = nomedt;
            dt1.Columns.Add("idgruppo");
            dt1.Columns.Add("idpista");
            dt1.Columns.Add("idtarget");
            dt1.Columns.Add("pista");
            dt1.Columns.Add("totaleattivati");
            dt1.Columns.Add("proiezione");
            dt1.Columns.Add("soglia");
            dt1.Columns.Add("delta_soglia");

            dt1.Columns.Add("premio");
            dt1.Columns.Add("totalebase");
            dt1.Columns.Add("premiomedio");
            dt1.Columns.Add("totalepista");
            dt1.Columns.Add("totalepista_number",typeof(decimal));
            
            
            // Bands are numbered from 1, so only the first 30 bands of a track have a pair of
            // columns. SOGLIAn holds the band's range label, and ATTSOGLIAn holds
            // "activations|colour|band id".
            for (int conta = 1; conta <= 30; conta++)
            {
                dt1.Columns.Add("SOGLIA" + conta.ToString());
                dt1.Columns.Add("ATTSOGLIA" + conta.ToString());
            }
            dt1.Columns.Add("is_gruppo");
            dt1.Columns.Add("id_padre");
            dt1.Columns.Add("escludi_totale");
            dt1.Columns.Add("attivazioni");
            // For formula prizes, this holds the formula with CNP, CP, CN and "*" stripped out.
            // For example, "1.5*CN" leaves "1.5".
            dt1.Columns.Add("moltiplicatore_canone");
            dt1.Columns.Add("attivazioni_percompenso");
            return dt1;
        }
        /// <summary>
        /// Walks the threshold rows in table order. Each row is one band (min, max, premio) of a
        /// track, and all bands of a track share its id and must be consecutive. Each band takes as
        /// many of the track's remaining activations as its width allows, and the prize is worked
        /// out by payout mode and tipo. The finished row is written when the next track begins. The
        /// method returns the table even after an exception, holding the rows written so far.
        /// </summary>
        private DataTable calcolo_target(DataTable elenco_soglie, DataTable totali_piste,int num_negozio,double indice_proiezione,string nome_dt,double indice_proiezione_finetarget,bool soglie_invertite)
        {
            // The table is named nome_dt so elabora_target can add it to its DataSets under that
            // name.
            DataTable dt1 = crea_datatable_(nome_dt);
            string id_soglia = "";
            int conta = 0;
            try
            {
                // These locals survive across loop iterations. They describe the one open track
                // and are reset when a row with a new track id arrives.
                bool sotto_soglia_minima = false;
                double soglia_minima = 0;
                double default_min_punto = 0;
                double peso_percentuale_punto = 0;

                // The id of the open track, or empty when none is open.
                string pista = "";
                // The 1-based number of the current band within the open track. It selects the
                // SOGLIAn/ATTSOGLIAn pair to write.
                int soglia_attiva = 1;
                // Activations of the open track not yet given to any band. It starts at the
                // track's valenza.
                double delta_soglia_precedente = default_min_punto;
                int indiceattive_ = -1;
                double premio_pista = 0;
                string tipo = "";
                string id_prendi_per_attivazione = "";
                double valenza = 0;
                double attivazioni_ = 0;
                double somma_valori = 0;
                double premio_punto_nuovo = 0;
                double somma_attivazioni = 0;
                double premio_punto = 0;
                double costo_iniziale_totale = 0;
                double premio_punto_media = 0;
                double premio_pista_media = 0;
                string id_gate_da_ = "";
                string stringa_ordinamento_totale = "";

                int totalerighe_soglie = elenco_soglie.Rows.Count;

                // The raggruppamento value of the open track: "1" marks a grouped track finished
                // by gestione_piste_raggruppamento, and "0" marks an ordinary one.
                String stringa_ordinamento = "";
                string stringa_ordinamento_1 = "";
                // The result row of the open track. It is created with NewRow and stays detached
                // until the track closes.
                DataRow dr1 = null;
               
                
                foreach (DataRow dr in elenco_soglie.Rows)
                {
                    string elenco_soglie_invertite = dr["soglie_invertite"]?.ToString() ?? "";
                    // & binds tighter than |, so a row is taken when the pass is not inverted and
                    // its flag is "0", or the pass is inverted and its flag is "1". Rows with any
                    // other flag value are never processed.
                    if (soglie_invertite == false & elenco_soglie_invertite.Equals("0") | ((soglie_invertite == true) & elenco_soglie_invertite.Equals("1")))
                    {
                        id_soglia = dr["id_soglia_new"]?.ToString() ?? "";


                        string elaborato = dr["elaborato"]?.ToString() ?? "";
                        // Rows already marked "1" are skipped entirely. This covers children of a
                        // grouped track handled by gestione_piste_raggruppamento.
                        if (elaborato.Equals("0"))
                        {


                            string id_gate_reale_ = dr["id_gate"]?.ToString() ?? "";
                            // A gate track's reached band is recorded in dt_soglie_gate when the
                            // track closes, for later tracks that name it in id_gate.
                            bool gate = (dr["gate"]?.ToString() ?? "").Equals("1") ? true : false;


                            // An empty premio_secondario leaves the multiplier at 1. Otherwise the
                            // value must parse as a number, or the exception ends the whole
                            // calculation through the outer catch.
                            string premio_secondario = dr["premio_secondario"]?.ToString() ?? "";
                            double moltiplicatore_premio_secondario = 1;
                            if (!premio_secondario.Equals(""))
                                moltiplicatore_premio_secondario = Convert.ToDouble(premio_secondario);
                            conta = conta + 1;
                            int percConta = (conta * 100) / totalerighe_soglie;
                            bool pista_percentuale = false;
                            bool pista_percentuale_report_ext = false;
                            bool pista_percentuale_formula = false;
                            double valore_salvadanaio = 0;
                            int tipo_salvadanaio = 0;
                            // id is the track id, shared by every band row of the track.
                            stringa_ordinamento_totale = dr["id"].ToString();
                            DataRow[] foundRows = elenco_soglie.Select("id=" + stringa_ordinamento_totale);
                            string id_gruppo_padre = dr["id_gruppo_padre"].ToString();
                            // The payout mode is worked out here only while the open track is not
                            // grouped.
                            if (foundRows.Length != 0 && !stringa_ordinamento.Equals("1"))
                            {
                                string salvadanaio = foundRows[0]["id_salvadanaio"]?.ToString() ?? "";
                                if (!salvadanaio.Equals(""))
                                {
                                    // "$F$" means a formula prize. A positive integer is a
                                    // piggy-bank id whose value is paid as a percentage. An empty
                                    // value means a fixed amount per activation. Any other text
                                    // sets none of the three flags in this block.
                                    if (salvadanaio.Equals("$F$"))
                                    { pista_percentuale_formula = true; }
                                    else
                                    {
                                        int salvadanaio_int = 0;
                                        try
                                        {
                                            salvadanaio_int = Convert.ToInt32(salvadanaio);

                                        }
                                        catch (Exception ex) { }
                                        if (salvadanaio_int > 0)
                                        {
                                            pista_percentuale = true;
                                            salvadanai salva = new salvadanai(ip_server, elenco_negozi_tutti, elenco_negozi_tutti);
                                            DataTable eln = elenco_negozi;
                                            // For a single store only its own row is passed.
                                            // CopyToDataTable throws when no row matches, so the
                                            // store must be in elenco_negozi.
                                            if (num_negozio > 0) eln = elenco_negozi.Select("numcodice='" + num_negozio + "'").CopyToDataTable();
                                            DataTable dt_tot_valorecard = salva.getElencoValoreSalvadanai(dal_target_selezionato, al_target_selezionato, eln, salvadanaio, "", "", "", vendita_altri_pdv, elenco_negozi_tutti);
                                            if (dt_tot_valorecard.Rows.Count > 0)
                                            {
                                                // Only the first row's totval is used as the
                                                // piggy-bank value.
                                                valore_salvadanaio = Convert.ToDouble(dt_tot_valorecard.Rows[0]["totval"]);
                                            }
                                        }
                                    }

                                }
                                else
                                    pista_percentuale_report_ext = true;


                            }
                            // A different id while a grouped track is open closes that track. Its
                            // per-date movements are handed to gestione_piste_raggruppamento along
                            // with the finished row.
                            if (!pista.Equals(stringa_ordinamento_totale) && (stringa_ordinamento.Equals("1") && !pista.Equals("")))
                            {

                                // The track's movements over the target period are sorted oldest
                                // first. This sort runs only when there are rows, because
                                // CopyToDataTable throws on an empty selection.
                                DataTable el = obj_tar.dammi_elaborazione_pista_perdata_attivazione(pista, elenco_negozi, dal_target_selezionato, al_target_selezionato, num_negozio);
                                if (el.Rows.Count > 0) el = el.Select("", "data_movimento ASC").CopyToDataTable();
                                //modifica indice proiezione

                                if (indice_proiezione_finetarget != 0)
                                {
                                    // In the fine-target pass each movement's qta is scaled by the
                                    // projection index, so 4 at 1.25 becomes 5.
                                    foreach (DataRow drm in el.Rows)
                                    {
                                        double quantità_m = Convert.ToDouble(drm["qta"]);
                                        quantità_m = quantità_m * indice_proiezione_finetarget;
                                        drm["qta"] = quantità_m;
                                    }
                                }
                              

                                // dr1 is the row built for the track that is closing, not for the
                                // current row.
                                dt1.Rows.Add(dr1);

                                // The index of the row just added lets
                                // gestione_piste_raggruppamento find that row.
                                int indiceRigaPremiosecondario = dt1.Rows.Count - 1;
                                gestione_piste_raggruppamento(elenco_soglie, el, obj_tar, indiceRigaPremiosecondario, pista, totali_piste, dal_target_selezionato, al_target_selezionato, elenco_negozi, tipo, totali_piste, num_negozio, dt1,indice_proiezione,id_gate_da_);
                                // The children are marked through the elenco_soglie field. In
                                // calls from elabora_target this is the same object as the
                                // parameter, so the walk then skips them.
                                DataRow[] righe_del_gruppo1 = this.elenco_soglie.Select("id_gruppo_padre='" + pista + "'");
                                foreach (DataRow drg1 in righe_del_gruppo1) drg1["elaborato"] = "1";
                                // Clearing pista makes the current row start a new track below.
                                pista = "";
                            }
                            else if (!pista.Equals(stringa_ordinamento_totale) && !pista.Equals("") && stringa_ordinamento.Equals("0"))
                            {
                                // An ordinary track is written as it stands. If it is a gate, the
                                // band it reached is stored so gated tracks later in the order can
                                // compare against it.
                                dt1.Rows.Add(dr1);
                                if (elenco_soglie.Select("id=" + pista).Any(r => (r["gate"]?.ToString() ?? "").Equals("1")))
                                {
                                    DataRow nuovadt_soglie_gate = dt_soglie_gate.NewRow();
                                    nuovadt_soglie_gate["idgate"] = pista;
                                    // dr1["soglia"] is the column filled by the earlier "SOGLIA"
                                    // writes, meaning the number of the band where the activations
                                    // ran out.
                                    nuovadt_soglie_gate["soglia"] = dr1["soglia"];
                                    dt_soglie_gate.Rows.Add(nuovadt_soglie_gate);
                                }
                            }

                            // Only rows without a parent compute bands. Child rows only take part
                            // in the track-closing checks above.
                            if (id_gruppo_padre.Equals("") || id_gruppo_padre.Equals("0"))
                            {
                                // tipo "P" adds each band's prize to the running cost. tipo "R"
                                // recomputes the cost from all compensated activations. An empty
                                // tipo is treated like "P" only in the full-band branch.
                                tipo = dr["tipo"].ToString();
                                id_prendi_per_attivazione = dr["id_gruppo_padre"].ToString();

                                int elemitrovati = 0;
                                // elemitrovati is the number of band rows the track has, which
                                // drives the "R" colouring below.
                                foundRows = elenco_soglie.Select("id=" + stringa_ordinamento_totale);
                                elemitrovati = foundRows.Length;

                                // foundRows[0] always exists, because the current row matches its
                                // own id.
                                string salvadanaio = foundRows[0]["id_salvadanaio"]?.ToString() ?? "";
                                if (!salvadanaio.Equals(""))
                                {
                                    if (salvadanaio.Equals("$F$"))
                                    { pista_percentuale_formula = true; }
                                    else
                                    {
                                        // Unlike the block above, percentage mode is set before
                                        // parsing. A non-numeric id therefore stays in percentage
                                        // mode with a piggy-bank value of 0.
                                        pista_percentuale = true;
                                        int salvadanaio_int = 0;
                                        try
                                        {
                                            salvadanaio_int = Convert.ToInt32(salvadanaio);

                                        }
                                        catch (Exception ex) { }


                                        if (salvadanaio_int > 0)
                                        {
                                            salvadanai salva = new salvadanai(ip_server, elenco_negozi_tutti, elenco_negozi_tutti);
                                            DataTable eln = elenco_negozi;
                                            if (num_negozio > 0) eln = elenco_negozi.Select("numcodice='" + num_negozio + "'").CopyToDataTable();
                                            DataTable dt_tot_valorecard = salva.getElencoValoreSalvadanai(dal_target_selezionato, al_target_selezionato, eln, salvadanaio, "", "", "", vendita_altri_pdv, elenco_negozi_tutti);
                                            if (dt_tot_valorecard.Rows.Count > 0)
                                            {
                                                valore_salvadanaio = Convert.ToDouble(dt_tot_valorecard.Rows[0]["totval"]);
                                            }
                                        }
                                    }

                                }
                                else
                                    pista_percentuale_report_ext = true;

                                //nuova pista
                                if (!pista.Equals(stringa_ordinamento_totale))
                                {
                                    // The first band row of a new track: the accumulators are
                                    // reset and the totals of this track are summed once.
                                    stringa_ordinamento_1 = "";

                                    soglia_minima = Convert.ToDouble(dr["min"]?.ToString() ?? "");
                                    costo_iniziale_totale = 0;
                                    attivazioni_ = 0;
                                    somma_attivazioni = 0;
                                    premio_pista = 0;
                                    premio_punto = 0;
                                    valenza = 0;
                                    somma_valori = 0;
                                    id_gate_da_ = "";
                                    soglia_attiva = 1;

                                    stringa_ordinamento = dr["raggruppamento"].ToString();
                                    DataRow[] rig1 = new DataRow[0];
                                    // Select is skipped on an empty table, so a totals table with
                                    // no columns from elabora_target does not fail here.
                                    if (totali_piste.Rows.Count > 0)
                                        rig1 = totali_piste.Select("idgruppo=" + stringa_ordinamento_totale);

                                    double totale_canone__ = 0;
                                    double totale_qta_canone = 0;
                                    premio_punto_media=0;
                                    premio_pista_media = 0;

                                    // Each totals row adds qty times its weight. For example, rows
                                    // with qty 3 and valenza 1 and with qty 2 and valenza 0.5 give
                                    // valenza 4.
                                    foreach (DataRow dr1_ in rig1)
                                    {
                                        string valenza_ = dr1_["valenza"]?.ToString() ?? "";
                                        if (valenza_.Equals("")) valenza_ = "0";
                                        double valenza_valore = System.Convert.IsDBNull(dr1_["valenza"]) ? 0 : Convert.ToDouble(valenza_);


                                        string valenza_compenso_ = dr1_["valenza_compenso"]?.ToString() ?? "";
                                        if (valenza_compenso_.Equals("")) valenza_compenso_ = "0";
                                        double valenza_compenso_valore = System.Convert.IsDBNull(dr1_["valenza_compenso"]) ? 0 : Convert.ToDouble(valenza_compenso_);
                                        string peso_percentuale_punto_ = dr1_["peso_percentuale"]?.ToString() ?? "";
                                        if (peso_percentuale_punto_.Equals("")) peso_percentuale_punto_ = "0";
                                        double peso_percentuale_punto_valore = System.Convert.IsDBNull(dr1_["peso_percentuale"]) ? 0 : Convert.ToDouble(peso_percentuale_punto_);

                                        double qta_dr1 = System.Convert.IsDBNull(dr1_["totale"]) ? 0 : Convert.ToDouble(dr1_["totale"]);
                                        double valore_salvadanaio_ = System.Convert.IsDBNull(dr1_["valore"]) ? 0 : Convert.ToDouble(dr1_["valore"]);

                                        somma_valori = somma_valori + (qta_dr1 * valore_salvadanaio_);
                                        valenza = valenza + (qta_dr1 * valenza_valore);
                                        somma_attivazioni = somma_attivazioni + (qta_dr1 * valenza_compenso_valore);
                                        peso_percentuale_punto = peso_percentuale_punto + (qta_dr1 * peso_percentuale_punto_valore);

                                        double premio_punto_canone = System.Convert.IsDBNull(dr1_["canone"]) ? 0 : Convert.ToDouble(dr1_["canone"]);
                                        double premio_pista_canone = System.Convert.IsDBNull(dr1_["canone_attivazione"]) ? 0 : Convert.ToDouble(dr1_["canone_attivazione"]);
                                        totale_canone__ = totale_canone__ + (premio_pista_canone * qta_dr1);
                                        premio_punto_media = premio_punto_media + (premio_punto_canone * qta_dr1);
                                        totale_qta_canone = totale_qta_canone + qta_dr1;
                                    }
                                    // These are quantity-weighted averages. For example, canone 10
                                    // on qty 3 and 20 on qty 2 give (30+40)/5 = 14. They feed CN
                                    // and CP in formulas.
                                    premio_punto_media = premio_punto_media / totale_qta_canone;
                                    premio_pista_media = totale_canone__ / totale_qta_canone;

                                    // The whole valenza starts out unassigned and is handed to the
                                    // bands in order.
                                    delta_soglia_precedente = valenza;
                                    soglia_attiva = 1;
                                    dr1 = dt1.NewRow();
                                    dr1["idpista"] = dr["id_target"];
                                    dr1["idgruppo"] = dr["id"];
                                    dr1["idtarget"] = dr["id_target"];
                                    dr1["pista"] = dr["gruppo"];
                                    // When the compensated count differs from valenza, it is shown
                                    // in brackets, for example "4.00 (3.50)".
                                    if(valenza == somma_attivazioni)
                                        dr1["totaleattivati"] = valenza.ToString("N2");
                                    else
                                        dr1["totaleattivati"] = valenza.ToString("N2") + " (" + somma_attivazioni.ToString("N2") + ")";

                                    dr1["attivazioni"] = valenza.ToString("N2");
                                    dr1["attivazioni_percompenso"] = somma_attivazioni.ToString("N2");
                                    // proiezione is valenza times the index. For example, 4 at an
                                    // index of 1.25 shows 5.00.
                                    dr1["proiezione"] = (valenza * indice_proiezione).ToString("N2");
                                    dr1["totalebase"] = somma_valori.ToString("C2");
                                    pista = stringa_ordinamento_totale;
                                    // Falling below the first band's min zeroes the remainder at
                                    // every band, so no band is reached.
                                    if (valenza < soglia_minima)
                                        sotto_soglia_minima = true;
                                    else sotto_soglia_minima = false;

                                }

                                string stringa_posizione_attive = dr["min"].ToString();
                                string stringa_posizione_attive_max = dr["max"].ToString();
                                string valore_premio_totale = dr["premio"].ToString();
                                if (valore_premio_totale.Equals("")) valore_premio_totale = "0";
                                double default_massimo_precendente = Convert.ToDouble(stringa_posizione_attive_max);

                                double default_minimo_precendente = Convert.ToDouble(stringa_posizione_attive);
                                // The band width includes both ends. For example, min 11 and max
                                // 20 give 10.
                                double soglia_chiusa = (default_massimo_precendente - default_minimo_precendente) + 1;
                                double premio_pista_ = 0;
                                // In formula mode premio holds the formula text, so it is not
                                // converted to a number.
                                if (!pista_percentuale_formula) premio_pista_ = Convert.ToDouble(valore_premio_totale);

                                if (sotto_soglia_minima == true)
                                {
                                    delta_soglia_precedente = 0;
                                }
                                // For a gated band, the gate track's recorded band number must
                                // equal this band's number before its prize is taken. id_gate_da_
                                // then carries that number to gestione_piste_raggruppamento.
                                if (!id_gate_reale_.Equals(""))
                                {
                                    DataRow[] totale_attivati_gate = dt_soglie_gate.Select("idgate='" + id_gate_reale_ + "'");
                                    if (totale_attivati_gate.Length > 0)
                                    {
                                        string soglia_gate = totale_attivati_gate[0]["soglia"]?.ToString() ?? "";
                                        if (soglia_gate.Equals("")) soglia_gate = "0";
                                        int soglia_gate_attiva = Convert.ToInt32(soglia_gate);
                                        if (soglia_gate_attiva == soglia_attiva)
                                        {
                                            premio_punto = premio_pista_;
                                            id_gate_da_ = soglia_gate;
                                        }
                                    }
                                }
                                // A full band consumes its width. For example, valenza 25 over
                                // bands 1–10, 11–20 and 21–999999 fills the first two (25→15→5),
                                // and the third takes the last 5 as a partial band.
                                if (delta_soglia_precedente >= soglia_chiusa)
                                {
                                    attivazioni_ = soglia_chiusa;
                                    delta_soglia_precedente = delta_soglia_precedente - attivazioni_;
                                    // Per-band accumulation. With fixed prizes of 1, 2 and 3 € in
                                    // the example above, the cost becomes 10×1 + 10×2 + 5×3 = 45.
                                    if (tipo.Equals("P") || tipo.Equals(""))
                                    {
                                        if (pista_percentuale_report_ext)
                                            costo_iniziale_totale = costo_iniziale_totale + (premio_pista_ * attivazioni_);
                                        else if (pista_percentuale)
                                        {

                                            // Percentage mode adds premio percent of the
                                            // piggy-bank value for each full band reached. For
                                            // example, 5 on a value of 2000 adds 100.
                                            costo_iniziale_totale = costo_iniziale_totale + premio_pista_ * valore_salvadanaio / 100;
                                        }
                                        else if (pista_percentuale_formula)
                                        {
                                           double premio_pista_formula1 = calcola_formula_target(valore_premio_totale, 0, premio_punto_media, premio_pista_media, 0);
                                           costo_iniziale_totale = costo_iniziale_totale + (attivazioni_ * premio_pista_formula1);
                                        }

                                    }
                                    // For "R" the cost is replaced rather than added to, so the
                                    // last band reached sets the rate applied to every compensated
                                    // activation.
                                    if (tipo.Equals("R"))
                                    {
                                        if (pista_percentuale_report_ext)
                                            costo_iniziale_totale = premio_pista_ * somma_attivazioni;
                                        else if (pista_percentuale)
                                        {

                                            costo_iniziale_totale = premio_pista_ * valore_salvadanaio / 100;

                                        }
                                        else if (pista_percentuale_formula)
                                        {

                                            double premio_pista_formula1 = calcola_formula_target(valore_premio_totale, 0, premio_punto_media, premio_pista_media, 0);
                                            costo_iniziale_totale = somma_attivazioni * premio_pista_formula1;
                                        }
                                    }
                                    if (tipo.Equals("P"))
                                        dr1["ATTSOGLIA" + soglia_attiva.ToString()] = attivazioni_.ToString("N2") + "|LightGreen";
                                    // A track that runs out exactly at the end of a full band
                                    // records its secondary prize as "trackid;multiplier".
                                    if (delta_soglia_precedente == 0 && !premio_secondario.Equals(""))
                                        premi_secondari.Add(stringa_ordinamento_totale + ";" + moltiplicatore_premio_secondario.ToString());
                                    if (delta_soglia_precedente == 0)
                                    {
                                        dr1["ATTSOGLIA" + soglia_attiva.ToString()] = attivazioni_.ToString("N2") + "|LightGreen";
                                        // The reached band number goes to the soglia column, which
                                        // the gate recording reads.
                                        dr1["SOGLIA"] = soglia_attiva;
                                    }
                                }
                                else if (delta_soglia_precedente > 0)
                                {
                                    // A partial band takes whatever remains, and the band after it
                                    // then sees 0.
                                    attivazioni_ = delta_soglia_precedente;
                                    delta_soglia_precedente = 0;

                                    if (tipo.Equals("R"))
                                    {
                                        // The services total is keyed by company, or by "$PDV$"
                                        // plus the store number when computing for one store.
                                        string ff = azienda_selezionata;
                                        if (num_negozio > 0)
                                        {
                                            ff = "$PDV$" + num_negozio;
                                        }

                                        double attivazioni_servizi = obj_tar.dammi_totale_servizi_soglia(stringa_ordinamento_totale, id_soglia, totali_piste, ff, ref totali_soglie_servizi);
                                        if (pista_percentuale_report_ext)
                                            costo_iniziale_totale = premio_pista_ * somma_attivazioni;
                                        else if (pista_percentuale)
                                        {
                                            costo_iniziale_totale = premio_pista_ * valore_salvadanaio / 100;
                                        }
                                        else if (pista_percentuale_formula)
                                        {
                                            double premio_pista_formula1 = calcola_formula_target(valore_premio_totale.ToUpper(), 0, premio_punto_media, premio_pista_media, 0);
                                            costo_iniziale_totale = somma_attivazioni * premio_pista_formula1;
                                        }
                                        // For "R" the services total of this band is added on top
                                        // of the rate-based cost.
                                        costo_iniziale_totale = costo_iniziale_totale + attivazioni_servizi;
                                    }
                                    else if (tipo.Equals("P"))
                                    {
                                        if (pista_percentuale_report_ext)
                                            costo_iniziale_totale = costo_iniziale_totale + (attivazioni_ * premio_pista_);
                                        else if (pista_percentuale)
                                        {

                                            costo_iniziale_totale = costo_iniziale_totale + premio_pista_ * valore_salvadanaio / 100;
                                        }
                                        else if (pista_percentuale_formula)
                                        {
                                            double premio_pista_formula1 = calcola_formula_target(valore_premio_totale.ToUpper(), 0, premio_punto_media, premio_pista_media, 0);
                                            costo_iniziale_totale = costo_iniziale_totale + (attivazioni_ * premio_pista_formula1);
                                        }
                                    }
                                    if (tipo.Equals("P"))
                                    {
                                        dr1["ATTSOGLIA" + soglia_attiva.ToString()] = attivazioni_.ToString("N2") + "|Yellow";
                                        dr1["SOGLIA"] = soglia_attiva;
                                    }
                                    else if (tipo.Equals("R"))
                                    {
                                        // "R" bands show the track's whole valenza. A band is
                                        // yellow while its number plus one is below the band
                                        // count. For example, with 3 bands, band 1 is yellow and
                                        // band 2 is green.
                                        if ((soglia_attiva + 1) < elemitrovati)
                                            dr1["ATTSOGLIA" + soglia_attiva.ToString()] = valenza.ToString("N2") + "|Yellow";
                                        else
                                            dr1["ATTSOGLIA" + soglia_attiva.ToString()] = valenza.ToString("N2") + "|LightGreen";
                                        dr1["SOGLIA"] = soglia_attiva;
                                    }
                                    if (!premio_secondario.Equals(""))
                                        premi_secondari.Add(stringa_ordinamento_totale + ";" + moltiplicatore_premio_secondario.ToString());

                                }
                                else if (delta_soglia_precedente == 0)
                                {
                                    // A band reached with nothing left is coloured red.
                                    dr1["ATTSOGLIA" + soglia_attiva.ToString()] = attivazioni_.ToString("N2") + "|Red";
                                }
                                // The band id is appended to every ATTSOGLIAn cell, giving for
                                // example "10.00|LightGreen|57".
                                dr1["ATTSOGLIA" + soglia_attiva.ToString()] = dr1["ATTSOGLIA" + soglia_attiva.ToString()]?.ToString() + "|" + id_soglia;

                                // premio is rewritten at every band, so after the last band it
                                // holds the track's total cost.
                                dr1["premio"] = costo_iniziale_totale.ToString("C2");

                                // The track total adds the piggy-bank sum over its totals rows to
                                // the prize cost.
                                premio_pista = costo_iniziale_totale + somma_valori;

                                dr1["TOTALEPISTA"] = premio_pista.ToString("C2");
                                dr1["TOTALEPISTA_number"] =  premio_pista;
                                // This is the average prize per compensated activation. For
                                // example, a cost of 45 over 25 gives 1.80.
                                premio_punto_nuovo = costo_iniziale_totale / somma_attivazioni;

                                dr1["PREMIOMEDIO"] = premio_punto_nuovo.ToString("C2");
                                // A max above 100000 counts as open-ended, so the label shows only
                                // the min, such as "21 (3€)".
                                if (default_massimo_precendente > 100000)
                                    stringa_posizione_attive_max = "";
                                else
                                    stringa_posizione_attive_max = " - " + stringa_posizione_attive_max;

                                // The label shows the range plus the prize in €, in %, or as the
                                // formula. Grouped tracks show the range only.
                                if (tipo.Equals("P") & pista_percentuale_report_ext && !stringa_ordinamento.Equals("1"))
                                    dr1["SOGLIA" + soglia_attiva.ToString()] = stringa_posizione_attive + stringa_posizione_attive_max +" (" + valore_premio_totale + "€)";
                                else if (tipo.Equals("P") & pista_percentuale_report_ext && stringa_ordinamento.Equals("1"))
                                    dr1["SOGLIA" + soglia_attiva.ToString()] = stringa_posizione_attive + stringa_posizione_attive_max;
                                else if (tipo.Equals("P") & pista_percentuale && !stringa_ordinamento.Equals("1"))
                                    dr1["SOGLIA" + soglia_attiva.ToString()] = stringa_posizione_attive + stringa_posizione_attive_max + " (" + valore_premio_totale + "%)";
                                else if (tipo.Equals("P") & pista_percentuale && stringa_ordinamento.Equals("1"))
                                    dr1["SOGLIA" + soglia_attiva.ToString()] = stringa_posizione_attive + stringa_posizione_attive_max;
                                else if (tipo.Equals("P") & (pista_percentuale_formula) && !stringa_ordinamento.Equals("1"))
                                {
                                    dr1["SOGLIA" + soglia_attiva.ToString()] = stringa_posizione_attive + stringa_posizione_attive_max + " (" + valore_premio_totale + ")";
                                    // For example, "1.5*CN" leaves "1.5" as the canone multiplier
                                    // shown for the band.
                                    string ff1 = valore_premio_totale.Replace("CNP", "");
                                    ff1 = ff1.Replace("*", "");
                                    ff1 = ff1.Replace("CP", "");
                                    ff1 = ff1.Replace("CN", "");
                                    dr1["moltiplicatore_canone"] = ff1;
                                }
                                else if (tipo.Equals("P") & (pista_percentuale_formula) && stringa_ordinamento.Equals("1"))
                                    dr1["SOGLIA" + soglia_attiva.ToString()] = stringa_posizione_attive + stringa_posizione_attive_max;
                                else if (tipo.Equals("R"))
                                {
                                    // An "R" band gets a ">=min" label only once nothing remains.
                                    // That is the band that absorbs the last activations and every
                                    // band after it.
                                    if (delta_soglia_precedente <= 0)
                                    {
                                        if (pista_percentuale_report_ext && !stringa_ordinamento.Equals("1"))
                                            dr1["SOGLIA" + soglia_attiva.ToString()] = ">=" + stringa_posizione_attive + " (" + valore_premio_totale + "€)";
                                        else if (pista_percentuale_report_ext && stringa_ordinamento.Equals("1"))
                                            dr1["SOGLIA" + soglia_attiva.ToString()] = ">=" + stringa_posizione_attive;
                                        else if (pista_percentuale && !stringa_ordinamento.Equals("1"))
                                            dr1["SOGLIA" + soglia_attiva.ToString()] = ">=" + stringa_posizione_attive + " (" + valore_premio_totale + "%)";
                                        else if (pista_percentuale && stringa_ordinamento.Equals("1"))
                                            dr1["SOGLIA" + soglia_attiva.ToString()] = ">=" + stringa_posizione_attive;
                                        else if (pista_percentuale_formula && !stringa_ordinamento.Equals("1"))
                                        {
                                            dr1["SOGLIA" + soglia_attiva.ToString()] = ">=" + stringa_posizione_attive + " (" + valore_premio_totale + ")";
                                            string ff1 = valore_premio_totale.Replace("CNP", "");
                                            ff1 = ff1.Replace("*", "");
                                            ff1 = ff1.Replace("CP", "");
                                            ff1 = ff1.Replace("CN", "");
                                            dr1["moltiplicatore_canone"] = ff1;
                                        }

                                        else if (pista_percentuale_formula && stringa_ordinamento.Equals("1"))
                                            dr1["SOGLIA" + soglia_attiva.ToString()] = ">=" + stringa_posizione_attive;

                                      
                              
                                }
                                }


                                // The next row of the same track is the next band.
                                soglia_attiva = soglia_attiva + 1;
                            }

                           
                            // The last usable row has no following track change to trigger the
                            // write, so the open track is written here.
                            if ((dr["raggruppamento"]?.ToString() ?? "").Equals("1") && ultima_riga_elaborabile(elenco_soglie, dr, soglie_invertite))
                            {
                                // These are the same closing steps as for a grouped track on a
                                // track change: sorted per-date movements, scaling in the
                                // fine-target pass, writing the row and delegating to
                                // gestione_piste_raggruppamento.
                                DataTable el = obj_tar.dammi_elaborazione_pista_perdata_attivazione(pista, elenco_negozi, dal_target_selezionato, al_target_selezionato, num_negozio);
                                if (el.Rows.Count > 0) el = el.Select("", "data_movimento ASC").CopyToDataTable();
                                if (indice_proiezione_finetarget != 0)
                                {
                                    foreach (DataRow drm in el.Rows)
                                    {
                                        double quantità_m = Convert.ToDouble(drm["qta"]);
                                        quantità_m = quantità_m * indice_proiezione_finetarget;
                                        drm["qta"] = quantità_m;
                                    }
                                }
                                dt1.Rows.Add(dr1);

                                int indiceRigaPremiosecondario = dt1.Rows.Count - 1;
                                gestione_piste_raggruppamento(elenco_soglie, el, obj_tar, indiceRigaPremiosecondario, pista, totali_piste, dal_target_selezionato, al_target_selezionato, elenco_negozi, tipo, totali_piste, num_negozio, dt1, indice_proiezione,id_gate_da_);

                                pista = "";
                            }
                            else if ((dr["raggruppamento"]?.ToString() ?? "").Equals("0") && ultima_riga_elaborabile(elenco_soglie, dr, soglie_invertite))
                            {

                                
                                // The last ordinary track is written here, with its gate band
                                // recorded first. Any exception in this block is swallowed, so the
                                // row can be missing without any message.
                                try
                                {
                                    //inserire elenco soglie gates
                                    if (gate)
                                    {
                                        DataRow nuovadt_soglie_gate = dt_soglie_gate.NewRow();
                                        nuovadt_soglie_gate["idgate"] = dr1["idgruppo"];
                                        nuovadt_soglie_gate["soglia"] = dr1["soglia"];
                                        dt_soglie_gate.Rows.Add(nuovadt_soglie_gate);
                                    }
                                    dt1.Rows.Add(dr1);
                                }catch (Exception ex) { }
                            }
                        }
                    }
                    
                }
                // Post-processing runs on the completed table, after every track row has been
                // added.
                calcolo_postelaborazione(dt1);

                
                elaborazione_extragara_new2(dt1, num_negozio);

            } catch (Exception ex) { Console.WriteLine("CALCOLO TARGET " + ex.Message); }
            // The table is returned even when an exception stopped the walk, holding the rows
            // added before it.
            return dt1;
        }
        /// <summary>
        /// Returns true when no later row in the table has the pass's inverted flag and elaborato
        /// "0". For example, with the flags 0, 0, 1 in a non-inverted pass, the second row is the
        /// last processable one.
        /// </summary>
        private bool ultima_riga_elaborabile(DataTable elenco_soglie, DataRow dr, bool soglie_invertite)
        {
            string flag = soglie_invertite ? "1" : "0";
            // The scan starts just after dr's position, so each call costs time proportional to
            // the rows that follow.
            for (int i = elenco_soglie.Rows.IndexOf(dr) + 1; i < elenco_soglie.Rows.Count; i++)
            {
                DataRow dr_succ = elenco_soglie.Rows[i];
                if ((dr_succ["soglie_invertite"]?.ToString() ?? "").Equals(flag) && (dr_succ["elaborato"]?.ToString() ?? "").Equals("0"))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Adds the activation count or valenza of a target, one of its tracks, or one track
        /// service into the ref totals. The totals are never reset here, so values from earlier
        /// calls keep adding up.
        /// </summary>
        private void elaborazione_extragara_target(DataTable elenco_negozi_extragara,string tipo,string id_target_dettaglio,string id_pista_dettaglio,string id_servizio_dettaglio,ref double totale_attivazioni,ref double totale_valenza)
        {
            double valore_extragara = 0;
            DataTable dt_warning = new DataTable();
            DataTable dt_check = new DataTable();
            DataRow[] totali_dettaglio;
            // For the selected target the totals already loaded are reused. Any other target is
            // loaded for the same period and stores.
            if (id_target_dettaglio.Equals(id_target_selezionato))
            {
                // With exactly one store, only that store's totals are kept. No match gives an
                // empty table, and then nothing is added.
                if (elenco_negozi_extragara.Rows.Count == 1)
                {
                    string numcodice_ = elenco_negozi_extragara.Rows[0]["numcodice"]?.ToString() ?? "";
                    dt_check = totali_piste.Select("idcentro='" + numcodice_ + "'").Length != 0 ? totali_piste.Select("idcentro='" + numcodice_ + "'").CopyToDataTable() : new DataTable();
                }
                else
                    dt_check = totali_piste;
            }
            else
                dt_check = obj_tar.dammi_elaborazione_pista_target(id_target_dettaglio, elenco_negozi_extragara, dal_target_selezionato, al_target_selezionato, elenco_negozi_tutti, vendita_altri_pdv, elenconegozio_congiorniapertura_new,ref dt_warning);
                totali_dettaglio = null;
                // Pista "0" with service "0" selects by id_premio, a pista alone also takes its
                // child rows, and a pista with a service selects that single service. Pista "0"
                // with a service set matches no case and adds nothing.
                if (id_pista_dettaglio.Equals("0") && id_servizio_dettaglio.Equals("0") && dt_check.Rows.Count > 0)
                    totali_dettaglio = dt_check.Select("id_premio=" + id_target_dettaglio);
                else if(!id_pista_dettaglio.Equals("0") && id_servizio_dettaglio.Equals("0") && dt_check.Rows.Count > 0)
                    totali_dettaglio = dt_check.Select("idgruppo=" + id_pista_dettaglio+ " or id_gruppo_padre=" + id_pista_dettaglio);
                else if(!id_pista_dettaglio.Equals("0") && !id_servizio_dettaglio.Equals("0") && dt_check.Rows.Count > 0)
                    totali_dettaglio = dt_check.Select("idgruppo=" + id_pista_dettaglio + " and id_sotto_premio=" + id_servizio_dettaglio);
                if (totali_dettaglio != null)
                {
                    foreach(DataRow dr in totali_dettaglio)
                    {
                        string quantità = dr["totale"]?.ToString() ?? "";
                        string valenza = dr["valenza"]?.ToString() ?? "";
                        double qta_valore = 0;
                        if (!quantità.Equals("")) qta_valore = Convert.ToDouble(quantità);
                        double valenza_valore = 0;
                        if (!valenza.Equals("")) valenza_valore = Convert.ToDouble(valenza);
                        // The tipo text is compared case-insensitively. "attivazioni" adds qty and
                        // "valenza" adds qty times valenza. Any other value adds nothing.
                        if (tipo.Equals("attivazioni", StringComparison.OrdinalIgnoreCase))
                        {
                            valore_extragara += qta_valore;
                            totale_attivazioni = totale_attivazioni + qta_valore;

                        }
                        else if (tipo.Equals("valenza", StringComparison.OrdinalIgnoreCase))
                        {
                            // For example, rows with qty 2 and valenza 1.5 and with qty 1 and
                            // valenza 1 add 4 to totale_valenza.
                            valore_extragara += valenza_valore*qta_valore;
                            totale_valenza = totale_valenza + valenza_valore * qta_valore;
                        }
                    }
                }
            
        }

        
    }
}
