/*
 * Builds the per-track and per-group rows of a target's statistics table, plus the per-store
 * open/worked-day figures that give the projection index. gestione_piste_raggruppamento walks the
 * thresholds of one group. It opens one dt_calcolo row per track and fills an ATTSOGLIAn/SOGLIAn
 * column pair per threshold level. It then writes the group totals into the group row already at
 * num_riga_raggruppamento. Tracks linked to another track are only labelled here and queued in
 * piste_daricalcolare with their row index for a later pass.
 * ricarica_elenconegozio_congiorniapertura_new fills the per-store days table that
 * calcola_proiezione and carica_attivazioni_constati read, so those two see only what it last
 * loaded.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;
using System.Data; 

namespace AlraLix
{
    public partial class target_statistiche
    {

        /// <summary>
        /// Distributes one group's activations over its threshold rows. On "P" groups each
        /// threshold is filled in turn from the running total of totali_piste, with any surplus
        /// carried to the next threshold. On "R" groups the group's weighted total peso_ps selects
        /// which levels apply. Each track row is added to dt_calcolo only when the next track
        /// starts or the loop ends. The group row at num_riga_raggruppamento must already exist,
        /// because it is read and overwritten.
        /// </summary>
        void gestione_piste_raggruppamento(
                                      System.Data.DataTable elenco_soglie, //elenco soglie del target
                                      System.Data.DataTable totali_piste, // totali attivato ki pista quella sorgente su cui bisogna fare la distribuzione
                                      target tar, //target in esame
                                      int num_riga_raggruppamento,  // riga del dt_calcolo da cui prendere i dati res
                                      string id_gruppo,
                                      System.Data.DataTable elenco_piste_convalore,
                                      string dal,string al,System.Data.DataTable dtcentrisel
                                      ,string tipo_pista_padre
                                        ,System.Data.DataTable totali_servizi,int num_negozio 
                                        ,System.Data.DataTable dt_calcolo
                                      ,double indice_proiezione
                                      ,string soglia_gate
            ) {


            // Fee averages of the current track. They are reset and recomputed each time a new
            // track id starts, and the gateway formula reads them.
            double canone_medio_attivazioni = 0;
            double canone_medio = 0;
            double fatturato_medio = 0;
            try {

                // totper_percompenso, totalebase and totpremio_pista hold the open track's
                // figures. totpremio and totalebase_gruppo add up every track of the group.
                // peso_ps and valenza_ps are computed once for the whole group before the
                // threshold loop.
                double totper_percompenso = 0;
                double peso_ps = 0;
                double valenza_ps = 0;
                double totpremio = 0;
                double totalebase_gruppo = 0;
                double totpremio_pista = 0;

                // esamina elenco soglie per incrociarle con i fatturati
                DataRow[] rw = elenco_soglie.Select("id_gruppo_padre=" + id_gruppo, " id asc,min asc");
                // The select above is ordered by id and then min, so the levels of one track
                // arrive one after another in rising order. idtarget holds the id of the track
                // whose row is open, and numsogliacopy holds the level number used to name the
                // next ATTSOGLIA/SOGLIA columns.
                double totalebase = 0;
                double totaleattivati = 0;
                string idtarget = "";
                int numsogliacopy = 1;
                // preleva dati da elenco_piste_convalore
                foreach (System.Data.DataRow rw0 in elenco_piste_convalore.Rows) {
                    // peso_ps adds totale*valenza, and valenza_ps adds totale*peso_percentuale,
                    // where a null weight counts as 1. For example, totale 3, valenza 2 and a null
                    // weight add 6 to peso_ps and 3 to valenza_ps.
                    string id_gruppo0 = rw0["id_gruppo_padre"] == null ? "" : rw0["id_gruppo_padre"].ToString();
                    if (id_gruppo0.Equals(id_gruppo)) {
                        // Both sums are updated only after every conversion succeeds, so a row
                        // with a non-numeric field adds nothing to either.
                        try {
                            double totale = Convert.ToDouble(rw0["totale"]);
                            double valenza = Convert.ToDouble(rw0["valenza"]);
                            double peso_percentuale = Convert.IsDBNull(rw0["peso_percentuale"]) ? 1 : Convert.ToDouble(rw0["peso_percentuale"]);
                            peso_ps += totale * valenza;
                            valenza_ps += totale * peso_percentuale;
                        }
                        catch (Exception) {
                        }
                    }
                }
                // delta_attivazioni carries the activations beyond one threshold's max into the
                // next threshold row. It is not reset when a new track starts. row_dtcalcolo_piste
                // is the open track row, which is not yet in dt_calcolo.
                double delta_attivazioni = 0;
                DataRow row_dtcalcolo_piste=null;
                foreach (DataRow rw1 in rw) {

                    bool indicale_salvadanai = false;
                    bool indicale_gateway = false;
                    bool indicale_classica = false;

                    string id_soglia = rw1["id"].ToString();
                    string id_pistacollegata = rw1["id_pistacollegata"].ToString();
                    // A linked-track id of "0" is treated the same as no linked track.
                    if (id_pistacollegata.Equals("0")) id_pistacollegata = "";
                    string operatore_pistacollegata = rw1["operatore_pistacollegata"].ToString();
                    string tipo_soglia = rw1["tipo"].ToString();
                    string id_soglia_new = rw1["id_soglia_new"] == null ? "" : rw1["id_soglia_new"].ToString();

                    int partenzaindice = 0;
                    // The kind of threshold is decided from the first row with this id. If no row
                    // is found, all three flags stay false, and the "P" branch then gives no
                    // prize.
                    DataRow[] rw2 = elenco_soglie.Select("id=" + id_soglia);
                    partenzaindice = rw2.Length;

                    double fatturato_pdv = 0;

                    if (partenzaindice > 0) {

                        // The kind is chosen in this order. A linked track makes a gateway.
                        // Otherwise the salvadanaio id "$F$" makes a gateway, any other non-empty
                        // id makes a salvadanaio, and an empty id makes a classic track. At most
                        // one flag ends up true.
                        string id_salvadanaio = rw2[0]["id_salvadanaio"] == null ? "" : rw2[0]["id_salvadanaio"].ToString();

                        // gestione del target collegato
                        if (!id_pistacollegata.Equals("") && !id_pistacollegata.Equals("0")) {
                            indicale_gateway=true;
                        }
                        else if (!id_salvadanaio.Equals("")) {

                            if (id_salvadanaio.Equals("$F$")) {
                                indicale_gateway = true;
                            }
                            else {
                                indicale_salvadanai = true;
                                int int_id_salvadanaio = 0;
                                try {
                                    // A non-numeric id leaves int_id_salvadanaio at 0, so no value
                                    // is loaded and fatturato_pdv stays 0.
                                    int_id_salvadanaio =Convert.ToInt32(id_salvadanaio);
                                }
                                catch (Exception) {
                                }
                                if (int_id_salvadanaio>0){
                                    // calcola il valore del salvadanaio
                                    salvadanai salva = new salvadanai(ip_server,elenco_negozi_tutti,elenco_negozi_tutti);
                                    System.Data.DataTable dtcentrisel2 = dtcentrisel;
                                    // With a specific store, the centre list is cut down to that
                                    // store's row before the salvadanaio value is asked for.
                                    if (num_negozio > 0) dtcentrisel2 = dtcentrisel.Select("numcodice='"+num_negozio.ToString()+"'").CopyToDataTable();
                                    System.Data.DataTable tot_salvadanai= salva.getElencoValoreSalvadanai(dal,al, dtcentrisel2,id_salvadanaio,"","","",vendita_altri_pdv,elenco_negozi_tutti);
                                    if (tot_salvadanai.Rows.Count>0) {
                                        fatturato_pdv=Convert.ToDouble(tot_salvadanai.Rows[0]["totval"]);
                                        // fatturato_medio is the value per weighted piece, e.g.
                                        // 600 / valenza_ps 150 = 4. It is declared outside the
                                        // loop, so when valenza_ps is 0 it keeps whatever value an
                                        // earlier threshold row set.
                                        if (valenza_ps != 0) fatturato_medio=fatturato_pdv/valenza_ps;
                                    }
                                }
                            }
                        }
                        else {
                            // pista classica
                            indicale_classica=true;
                        }
                    }

                    // A change of threshold id means a new track. The open row is closed first,
                    // and only then are the accumulators reset.
                    if (!id_soglia.Equals(idtarget))
                    {
                        if (row_dtcalcolo_piste != null) {
                            // chiude la riga della pista precedente
                            row_dtcalcolo_piste["TOTALEBASE"] = totalebase.ToString("C2");
                            row_dtcalcolo_piste["PREMIO"] = totpremio_pista.ToString("C2");
                            // When the compensation count differs from the activations, both are
                            // shown, e.g. "10.00 (12.00)".
                            if (totaleattivati == totper_percompenso) row_dtcalcolo_piste["TOTALEATTIVATI"] = totaleattivati.ToString("N2");
                            else row_dtcalcolo_piste["TOTALEATTIVATI"] = totaleattivati.ToString("N2") + " (" + totper_percompenso.ToString("N2") + ")";
                            row_dtcalcolo_piste["attivazioni"] = totaleattivati.ToString("N2");
                            row_dtcalcolo_piste["attivazioni_percompenso"] = totper_percompenso.ToString("N2");
                            row_dtcalcolo_piste["proiezione"] = (totaleattivati * indice_proiezione).ToString("N2");
                            // With no activations but a positive compensation count, the average
                            // prize uses the compensation count. Otherwise it divides by
                            // totaleattivati, and a zero divisor gives Infinity or NaN in double
                            // arithmetic rather than an exception.
                            if (totaleattivati == 0 && totper_percompenso > 0) row_dtcalcolo_piste["PREMIOMEDIO"] = (totpremio_pista / totper_percompenso).ToString("C2");
                            else row_dtcalcolo_piste["PREMIOMEDIO"] = (totpremio_pista / totaleattivati).ToString("C2");
                            row_dtcalcolo_piste["TOTALEPISTA"] = (totpremio_pista + totalebase).ToString("C2");
                            row_dtcalcolo_piste["TOTALEPISTA_NUMBER"] = totpremio_pista + totalebase;
                            // The row enters dt_calcolo only here. Until then its index is
                            // dt_calcolo.Rows.Count, which the link queue records.
                            dt_calcolo.Rows.Add(row_dtcalcolo_piste);
                        }

                        canone_medio_attivazioni = 0;
                        canone_medio = 0;
                        totpremio_pista = 0;
                        totalebase = 0;
                        totaleattivati = 0;
                        totper_percompenso = 0;

                        double totale_canone_attivazioni = 0;
                        double totale_pezzi = 0;
                        double totale_canone = 0;
                        System.Data.DataTable dt_piste_dasommare = new System.Data.DataTable();
                        // The selection is checked for rows before CopyToDataTable, which throws
                        // on an empty sequence. With no matching tracks the empty table makes the
                        // sum loop do nothing, and all totals stay 0.
                        if (elenco_piste_convalore.Rows.Count>0) {
                            if (elenco_piste_convalore.Select("idgruppo='" + id_soglia + "'").Length>0) 
                                dt_piste_dasommare = elenco_piste_convalore.Select("idgruppo='"+id_soglia+"'").CopyToDataTable();
                        }

                        foreach (System.Data.DataRow rw3 in dt_piste_dasommare.Rows) {

                            int totale = Convert.ToInt32(rw3["totale"]);

                            double valenza = Convert.ToDouble(rw3["valenza"]);

                            // facciamo la rimodulazione per il compenso
                            string valenza_compenso = rw3["valenza_compenso"] == null ? "" : rw3["valenza_compenso"].ToString();
                            double valenza_dacalcolare = valenza;
                            if (!valenza_compenso.Equals("")) valenza_dacalcolare = Convert.ToDouble(rw3["valenza_compenso"]);

                            double valore = Convert.ToDouble(rw3["valore"]);

                            totaleattivati += totale * valenza;
                            totalebase += totale * valore;
                            totper_percompenso += totale * valenza_dacalcolare;

                            double canone = Convert.IsDBNull(rw3["canone"]) ? 0 : Convert.ToDouble(rw3["canone"]);
                            double canone_attivazioni = Convert.IsDBNull(rw3["canone_attivazione"]) ? 0 : Convert.ToDouble(rw3["canone_attivazione"]);

                            // The fee averages are weighted by pieces. For example, 2 pieces at
                            // fee 10 and 1 piece at fee 40 give (20+40)/3 = 20.
                            totale_canone_attivazioni += canone_attivazioni * totale;
                            totale_canone += canone * totale;
                            totale_pezzi += totale;
                        }
                        // This runs once per track because it sits inside the new-track branch, so
                        // each track's base is added to the group total only once.
                        totalebase_gruppo += totalebase;
                        if (totale_pezzi > 0) {
                            canone_medio_attivazioni = totale_canone_attivazioni / totale_pezzi;
                            canone_medio = totale_canone / totale_pezzi;
                        }
                        // Levels are numbered from 1 again for every track, so each track's first
                        // level writes ATTSOGLIA1 and SOGLIA1.
                        numsogliacopy = 1;

                        // The totals written here are provisional. They are written again,
                        // together with the prize, when the row is closed.
                        row_dtcalcolo_piste = dt_calcolo.NewRow();
                        row_dtcalcolo_piste["id_padre"] = id_gruppo;
                        row_dtcalcolo_piste["idpista"] = rw1["id_target"];
                        row_dtcalcolo_piste["idgruppo"] = rw1["id"];
                        row_dtcalcolo_piste["idtarget"] = rw1["id_target"];
                        row_dtcalcolo_piste["pista"] = rw1["gruppo"];
                        if (totaleattivati == totper_percompenso) row_dtcalcolo_piste["totaleattivati"] = totaleattivati.ToString("N2");
                        else row_dtcalcolo_piste["totaleattivati"] = totaleattivati.ToString("N2") + " (" + totper_percompenso.ToString("N2") + ")";
                        row_dtcalcolo_piste["attivazioni"] = totaleattivati.ToString("N2");
                        row_dtcalcolo_piste["attivazioni_percompenso"] = totper_percompenso.ToString("N2");
                        row_dtcalcolo_piste["proiezione"] = (totaleattivati * indice_proiezione).ToString("N2");
                        row_dtcalcolo_piste["totalebase"] = totalebase.ToString("C2");
                        row_dtcalcolo_piste["is_gruppo"] = "0";
                        idtarget = id_soglia;
                    }

                    string min_soglia_testo = rw1["min"].ToString();
                    string max_soglia_testo = rw1["max"].ToString();
                    string premio = rw1["premio"].ToString();
                    string numero_soglia = rw1["numero_soglia"].ToString();
                    // An empty prize counts as 0. A min or max that is not numeric makes Convert
                    // throw, and the outer catch passes that on.
                    if (premio.Equals("")) premio = "0";
                    double max_soglia = Convert.ToDouble(max_soglia_testo);
                    double min_soglia = Convert.ToDouble(min_soglia_testo);
                    double attivati_soglia = 0;
                    double cumulato = 0;
                    double attivati_oltre_min = 0;

                    #region GESTIONE PRINCIPALE PER CALCOLO TARGET

                    // "P" groups fill levels one after another. Activations first count towards a
                    // threshold once the running total of totali_piste passes its min, and only
                    // rows of this track add to attivati_soglia.
                    if (tipo_pista_padre.Equals("P")) {
                        bool soglia_superata = false;
                        bool soglia_iniziata = false;
                        // Worked case for thresholds of width 10. Take min 11 and max 20 with a
                        // carried delta of 15: this gives attivati_soglia 10 and leaves a delta of
                        // 5. The next level, min 21 and max 30, then takes the 5 and the delta
                        // drops to 0. The partial case does not set soglia_iniziata, so the walk
                        // below still begins counting at min.
                        if (delta_attivazioni > 0) {
                            // This test decides whether the carried-over surplus covers the whole
                            // threshold or only part of it.
                            if (delta_attivazioni >= max_soglia - min_soglia + 1) {
                                soglia_superata = true;
                                soglia_iniziata = true;
                                // The threshold width max_soglia - min_soglia + 1 is the part of
                                // the carried delta assigned to this threshold. The rest stays in
                                // delta_attivazioni for the next threshold.
                                attivati_soglia = max_soglia - min_soglia + 1;
                                delta_attivazioni -= max_soglia - min_soglia + 1;
                            }
                            else {
                                attivati_soglia = delta_attivazioni;
                                delta_attivazioni = 0;
                            }
                        }

                        // Each totali_piste row adds valenza*qta to cumulato in table order. Rows
                        // of other tracks only move cumulato forward.
                        for (int i = 0; i < totali_piste.Rows.Count; i++) {
                            double valenza = Convert.ToDouble(totali_piste.Rows[i]["valenza"]);
                            double qta = Convert.ToDouble(totali_piste.Rows[i]["qta"]);
                            valenza *= qta;
                            cumulato += valenza;
                            string idgruppo_pista = totali_piste.Rows[i]["idgruppo"] == null ? "" : totali_piste.Rows[i]["idgruppo"].ToString();
                            // The first row that passes min brings cumulato back to min, so the
                            // part below min is not counted against max. A row that lands exactly
                            // on min starts the threshold without the reset.
                            if (cumulato > min_soglia && !soglia_iniziata) {
                                cumulato = min_soglia;
                                soglia_iniziata = true;
                            }
                            else if (cumulato == min_soglia) soglia_iniziata = true;
                            if (soglia_iniziata) attivati_oltre_min += valenza;
                            if (attivati_oltre_min >= max_soglia - min_soglia + 1) {
                                soglia_superata = true;
                                // Setting i to Count ends the loop once the rest of this iteration
                                // has run.
                                i = totali_piste.Rows.Count;
                            }
                            if (idgruppo_pista.Equals(id_soglia) && cumulato >= min_soglia) {
                                if (soglia_superata && cumulato >= max_soglia) {
                                    // Worked case: cumulato 12, max 10 and valenza 5 give quota 3
                                    // for this threshold and carry a delta of 2.
                                    double quota = valenza - (cumulato - max_soglia);
                                    attivati_soglia += quota;
                                    delta_attivazioni = valenza - quota;
                                }
                                else {
                                    // Worked case: cumulato 14, max 12 and valenza 5 give delta 2,
                                    // add 3 here and set cumulato back to 12.
                                    if (cumulato > max_soglia) {
                                        // The part beyond max is kept in delta_attivazioni for the
                                        // next threshold, and the rest of the row is counted here.
                                        delta_attivazioni = cumulato - max_soglia;
                                        attivati_soglia += valenza - delta_attivazioni;
                                        cumulato = max_soglia;
                                    }
                                    else attivati_soglia += valenza;
                                }
                            }
                        }

                        double premio_soglia = 0;
                        if (indicale_gateway) {
                            if (id_pistacollegata.Equals("")) {
                                // A gateway threshold with no linked track reads premio as a
                                // formula over the average fees. The prize is that multiplier
                                // times the activations inside this threshold.
                                double moltiplicatore = calcola_formula_target(premio, 0, canone_medio, canone_medio_attivazioni, 0);
                                premio_soglia = attivati_soglia * moltiplicatore;
                            }
                        }
                        else {
                            // For non-gateway thresholds the prize is parsed as a number. A
                            // classic track pays prize × activations. A salvadanaio pays a
                            // percentage, e.g. 10 activations × fatturato_medio 50 × 4 / 100 = 20.
                            double valore_premio = Convert.ToDouble(premio);
                            if (indicale_classica) premio_soglia = attivati_soglia * valore_premio;
                            else if (indicale_salvadanai) premio_soglia = attivati_soglia * (fatturato_medio * valore_premio) / 100;
                        }

                        // The prize label format depends on the kind: a euro amount, a percentage
                        // of the average value, a formula, or a linked-track expression.
                        row_dtcalcolo_piste["ATTSOGLIA" + numsogliacopy.ToString()] = attivati_soglia.ToString("N2");
                        if (indicale_classica) row_dtcalcolo_piste["SOGLIA" + numsogliacopy.ToString()] = " (" + premio + "€)";
                        else if (indicale_salvadanai) {
                            row_dtcalcolo_piste["SOGLIA" + numsogliacopy.ToString()] = " (" + premio + "% di " + fatturato_medio.ToString("C2") + ")";
                        }
                        else if (indicale_gateway) {
                            if (id_pistacollegata.Equals("")) {
                                row_dtcalcolo_piste["SOGLIA" + numsogliacopy.ToString()] = " (" + premio + ")";
                            }
                            else {
                                row_dtcalcolo_piste["SOGLIA" + numsogliacopy.ToString()] = "$" + premio + operatore_pistacollegata + "PS";
                                // The queue entry holds the kind, the index this track row will
                                // get, the level number, the linked track and the group row index,
                                // separated by ";". On "P" groups it is queued only if the level
                                // got activations, and its prize is left at 0 here.
                                if (attivati_soglia > 0) piste_daricalcolare.Add("P;" + dt_calcolo.Rows.Count.ToString() + ";" + numsogliacopy.ToString() + ";" + id_pistacollegata + ";" + num_riga_raggruppamento.ToString());
                                premio = "0";
                            }
                        }
                        totpremio += premio_soglia;
                        totpremio_pista += premio_soglia;

                        // aggiorna la riga del raggruppamento
                        double valore_precedente = 0;
                        // The group row cell holds "value|colour|…". The activations of this track
                        // are added to the value and the colour is chosen again. For example,
                        // "3.00|Red" plus 5 on a width of 10 becomes "8.00|Yellow".
                        string testo_soglia = dt_calcolo.Rows[num_riga_raggruppamento]["ATTSOGLIA" + numsogliacopy.ToString()] == null ? "" : dt_calcolo.Rows[num_riga_raggruppamento]["ATTSOGLIA" + numsogliacopy.ToString()].ToString();
                        if (!testo_soglia.Equals("")) {
                            string[] parti = testo_soglia.Split('|');
                            // A cell with no "|" is written back unchanged, and valore_precedente
                            // stays 0.
                            if (parti.Length > 1) {
                                valore_precedente = Convert.ToDouble(parti[0]);
                                valore_precedente += attivati_soglia;
                                testo_soglia = valore_precedente.ToString("N2");
                                if (valore_precedente == 0) parti[1] = "Red";
                                else if (valore_precedente >= max_soglia - min_soglia + 1) parti[1] = "LightGreen";
                                else parti[1] = "Yellow";
                                for (int k = 1; k < parti.Length; k++) {
                                    testo_soglia = testo_soglia + "|" + parti[k];
                                }
                            }
                        }
                        dt_calcolo.Rows[num_riga_raggruppamento]["ATTSOGLIA" + numsogliacopy.ToString()] = testo_soglia;
                        // SOGLIA ends up as the number of the last level processed with a nonzero
                        // total. DELTA_SOGLIA is overwritten by every level, so the last level
                        // processed decides it.
                        if (valore_precedente > 0) dt_calcolo.Rows[num_riga_raggruppamento]["SOGLIA"] = numsogliacopy;
                        dt_calcolo.Rows[num_riga_raggruppamento]["DELTA_SOGLIA"] = max_soglia - min_soglia + 1 - valore_precedente;
                    }
                    else if (tipo_pista_padre.Equals("R")) {
                        // On "R" groups the whole group's peso_ps, not the track's own
                        // activations, decides whether a level applies. Totals above max mark the
                        // level green, and totals below min mark it red.
                        if (peso_ps >= min_soglia && peso_ps <= max_soglia) {
                            if (!soglia_gate.Equals("")) {
                                // Targets starting on or before a fixed cutoff take the prize from
                                // the gate level itself. This lookup uses the class field
                                // this.elenco_soglie, not the elenco_soglie parameter.
                                if (Convert.ToDateTime(tar.dal_target) <= Convert.ToDateTime("31/07/2023")) {
                                    DataRow[] righe_gate = this.elenco_soglie.Select("id='" + id_soglia + "' and numero_soglia='" + soglia_gate + "'");
                                    if (righe_gate.Length > 0) {
                                        premio = righe_gate[0]["premio"] == null ? "" : righe_gate[0]["premio"].ToString();
                                    }
                                }
                                else {
                                    // Later targets take the prize of the level just below the
                                    // current one when the gate is lower than the current level,
                                    // and otherwise of the current level. For example, with
                                    // numero_soglia 3, gate 2 reads level 2, while gate 3 or 5
                                    // reads level 3.
                                    int numero_soglia_gate = Convert.ToInt32(numero_soglia) - 1;
                                    if (!(Convert.ToInt32(soglia_gate) < Convert.ToInt32(numero_soglia))) numero_soglia_gate = Convert.ToInt32(numero_soglia);
                                    DataRow[] righe_gate = this.elenco_soglie.Select("id='" + id_soglia + "' and numero_soglia='" + numero_soglia_gate.ToString() + "'");
                                    if (righe_gate.Length > 0) {
                                        premio = righe_gate[0]["premio"] == null ? "" : righe_gate[0]["premio"].ToString();
                                    }
                                }
                            }
                            string azienda_servizi = azienda_selezionata;
                            if (num_negozio > 0) {
                                // A specific store is passed as "$PDV$" plus its number instead of
                                // the selected company.
                                azienda_servizi = "$PDV$" + num_negozio.ToString();
                            }
                            // totali_soglie_servizi is passed by ref, so the callee can update the
                            // class field.
                            double premio_servizi = tar.dammi_totale_servizi_soglia(id_soglia, id_soglia_new, totali_servizi, azienda_servizi, ref totali_soglie_servizi);
                            row_dtcalcolo_piste["ATTSOGLIA" + numsogliacopy.ToString()] = totaleattivati.ToString("N2") + "|Yellow";
                            dt_calcolo.Rows[num_riga_raggruppamento]["ATTSOGLIA" + numsogliacopy.ToString()] = peso_ps.ToString("N2") + "|Yellow";
                            dt_calcolo.Rows[num_riga_raggruppamento]["SOGLIA"] = numsogliacopy;
                            // DELTA_SOGLIA here is the distance to max, e.g. max 100 and peso_ps
                            // 80 give 20.
                            dt_calcolo.Rows[num_riga_raggruppamento]["DELTA_SOGLIA"] = max_soglia - peso_ps;
                            if (indicale_classica) row_dtcalcolo_piste["SOGLIA" + numsogliacopy.ToString()] = " (" + premio + "€)";
                            else if (indicale_salvadanai) {
                                row_dtcalcolo_piste["SOGLIA" + numsogliacopy.ToString()] = " (" + premio + "% di " + fatturato_pdv.ToString("C2") + ")";
                            }
                            else if (indicale_gateway) {
                                if (id_pistacollegata.Equals("")) {
                                    row_dtcalcolo_piste["SOGLIA" + numsogliacopy.ToString()] = " (" + premio + ")";
                                    // "CNP" is removed before "CP" and "CN". Removing "CN" first
                                    // would leave the "P" of "CNP" in the multiplier.
                                    string moltiplicatore_canone = premio.Replace("CNP", "");
                                    moltiplicatore_canone = moltiplicatore_canone.Replace("*", "");
                                    moltiplicatore_canone = moltiplicatore_canone.Replace("CP", "");
                                    moltiplicatore_canone = moltiplicatore_canone.Replace("CN", "");
                                    row_dtcalcolo_piste["moltiplicatore_canone"] = moltiplicatore_canone;
                                }
                                else {
                                    row_dtcalcolo_piste["SOGLIA" + numsogliacopy.ToString()] = "$" + premio + operatore_pistacollegata + "PS";
                                    // Unlike the "P" branch, a linked level is always queued here,
                                    // whatever its activations.
                                    piste_daricalcolare.Add("R;" + dt_calcolo.Rows.Count.ToString() + ";" + numsogliacopy.ToString() + ";" + id_pistacollegata + ";" + num_riga_raggruppamento.ToString());
                                }
                            }
                            double premio_soglia = 0;
                            if (indicale_gateway) {
                                if (id_pistacollegata.Equals("")) {
                                    double moltiplicatore = calcola_formula_target(premio, 0, canone_medio, canone_medio_attivazioni, 0);
                                    // "R" prizes scale with the track's compensation count. A
                                    // salvadanaio instead pays a flat percentage of the store
                                    // value, e.g. fatturato_pdv 1000 × 3 / 100 = 30, with no
                                    // activation factor. The services prize is then added.
                                    premio_soglia = totper_percompenso * moltiplicatore;
                                }
                            }
                            else {
                                double valore_premio = Convert.ToDouble(premio);
                                if (indicale_classica) premio_soglia = totper_percompenso * valore_premio;
                                else if (indicale_salvadanai) premio_soglia = fatturato_pdv * valore_premio / 100;
                            }
                            premio_soglia += premio_servizi;
                            totpremio += premio_soglia;
                            totpremio_pista += premio_soglia;
                        }
                        else if (peso_ps >= min_soglia) {
                            dt_calcolo.Rows[num_riga_raggruppamento]["ATTSOGLIA" + numsogliacopy.ToString()] = "|LightGreen";
                            dt_calcolo.Rows[num_riga_raggruppamento]["SOGLIA"] = numsogliacopy;
                        }
                        else if (peso_ps < min_soglia) {
                            dt_calcolo.Rows[num_riga_raggruppamento]["ATTSOGLIA" + numsogliacopy.ToString()] = "|Red";
                        }
                    }

                    #endregion

                    // The level counter moves on for every threshold row, whether or not the row
                    // applied.
                    numsogliacopy++;
                }

                // The loop closes a row only when the id changes, so the last track's row is
                // closed here. No track row is added if the group has no thresholds.
                if (row_dtcalcolo_piste != null) {
                    // chiude la riga dell'ultima pista
                    row_dtcalcolo_piste["TOTALEBASE"] = totalebase.ToString("C2");
                    row_dtcalcolo_piste["PREMIO"] = totpremio_pista.ToString("C2");
                    if (totaleattivati == totper_percompenso) row_dtcalcolo_piste["TOTALEATTIVATI"] = totaleattivati.ToString("N2");
                    else row_dtcalcolo_piste["TOTALEATTIVATI"] = totaleattivati.ToString("N2") + " (" + totper_percompenso.ToString("N2") + ")";
                    row_dtcalcolo_piste["attivazioni"] = totaleattivati.ToString("N2");
                    row_dtcalcolo_piste["proiezione"] = (totaleattivati * indice_proiezione).ToString("N2");
                    if (totaleattivati == 0 && totper_percompenso > 0) row_dtcalcolo_piste["PREMIOMEDIO"] = (totpremio_pista / totper_percompenso).ToString("C2");
                    else row_dtcalcolo_piste["PREMIOMEDIO"] = (totpremio_pista / totaleattivati).ToString("C2");
                    row_dtcalcolo_piste["TOTALEPISTA"] = (totpremio_pista + totalebase).ToString("C2");
                    row_dtcalcolo_piste["TOTALEPISTA_NUMBER"] = totpremio_pista + totalebase;
                    dt_calcolo.Rows.Add(row_dtcalcolo_piste);
                }

                // totali del raggruppamento
                dt_calcolo.Rows[num_riga_raggruppamento]["TOTALEBASE"] = totalebase_gruppo.ToString("C2");
                // The group row takes peso_ps as its activation count, so its average prize
                // divides by peso_ps. A peso_ps of 0 gives Infinity or NaN.
                dt_calcolo.Rows[num_riga_raggruppamento]["PREMIO"] = totpremio.ToString("C2");
                dt_calcolo.Rows[num_riga_raggruppamento]["TOTALEATTIVATI"] = peso_ps.ToString("N2");
                dt_calcolo.Rows[num_riga_raggruppamento]["attivazioni"] = peso_ps.ToString("N2");
                dt_calcolo.Rows[num_riga_raggruppamento]["attivazioni_percompenso"] = totper_percompenso.ToString("N2");
                dt_calcolo.Rows[num_riga_raggruppamento]["proiezione"] = (peso_ps * indice_proiezione).ToString("N2");
                dt_calcolo.Rows[num_riga_raggruppamento]["PREMIOMEDIO"] = (totpremio / peso_ps).ToString("C2");
                dt_calcolo.Rows[num_riga_raggruppamento]["TOTALEPISTA"] = (totpremio + totalebase_gruppo).ToString("C2");
                dt_calcolo.Rows[num_riga_raggruppamento]["TOTALEPISTA_number"] = totpremio + totalebase_gruppo;
            }
            catch (Exception) {
                // Rethrowing with throw keeps the original stack trace. Any track rows already
                // added to dt_calcolo stay there.
                throw;
            }
        }

        /// <summary>
        /// With a store number, the method returns that store's stored index, or 1 if the store is
        /// missing. Without one, it sums the days of every store of the company and returns total
        /// open days / total worked days. For example, stores with 30/20 and 30/10 days give 60/30
        /// = 2. With no matching stores it returns 1.
        /// </summary>
        double calcola_proiezione(string id_target, string azienda, int numnegozio, bool aggiungi_righe_indiceproiezione) {
            double indice_proiezione = 1;
            if (numnegozio > 0) {
                DataRow[] rw = elenconegozio_congiorniapertura_new.Select("idcentro='" + numnegozio.ToString() + "'");
                if (rw.Length > 0) {
                    indice_proiezione = Convert.ToDouble(rw[0]["indice_proiezione"]);
                }
            }
            else {
                // Single quotes are doubled so the company name can sit inside the quoted
                // DataTable filter.
                DataRow[] rw = elenconegozio_congiorniapertura_new.Select("azienda='" + azienda.Replace("'", "''") + "'");
                double tot_giorni_apertura = 0;
                double tot_giorni_lavorati = 0;
                foreach (DataRow rw1 in rw) {
                    double giorni_apertura = Convert.ToDouble(rw1["giorni_apertura"]);
                    double giorni_lavorati = Convert.ToDouble(rw1["giorni_lavorati"]);
                    string idcentro = rw1["idcentro"] == null ? "" : rw1["idcentro"].ToString();
                    // Zero worked days become 0.1, so the division further down never divides by
                    // zero.
                    giorni_lavorati = giorni_lavorati == 0 ? 0.1 : giorni_lavorati;
                    if (tot_giorni_lavorati == 0) indice_proiezione = 0.01;
                    // When asked, one row per store with that store's own index is also added to
                    // elenco_indiceproiezione.
                    if (aggiungi_righe_indiceproiezione) {
                        double indice_negozio = 0.01;
                        if (giorni_lavorati > 0) indice_negozio = giorni_apertura / giorni_lavorati;
                        DataRow riga = elenco_indiceproiezione.Rows.Add();
                        riga["id_target"] = id_target;
                        riga["indice_proiezione"] = indice_negozio;
                        riga["idcentro"] = idcentro;
                    }
                    tot_giorni_apertura += giorni_apertura;
                    tot_giorni_lavorati += giorni_lavorati;
                    indice_proiezione = tot_giorni_apertura / tot_giorni_lavorati;
                }
            }
            return indice_proiezione;
        }

        void carica_attivazioni_constati() {
            // One daticentri object is reused and reloaded for each store before activations are
            // read for it.
            daticentri centro = new daticentri(elenco_negozi);
            foreach (DataRow rw in elenconegozio_congiorniapertura_new.Rows) {
                string idcentro = rw["idcentro"] == null ? "" : rw["idcentro"].ToString();
                centro.caricaMagazzinoPercodice(idcentro);
                System.Data.DataTable attivazioni = obj_tar.dammi_attivazioni_constato(id_target_selezionato, dal_target_selezionato, al_target_selezionato, centro);
                // Merge adds each store's activations to the shared table. Rows are matched by
                // primary key if the table defines one.
                elenco_attivazioni_constati.Merge(attivazioni);
            }
        }

        void ricarica_elenconegozio_congiorniapertura_new() {
            // The table is rebuilt from scratch for every store in elenco_negozi.
            elenconegozio_congiorniapertura_new.Rows.Clear();
            foreach (DataRow rw in elenco_negozi.Rows) {
                string numcodice = rw["numcodice"] == null ? "" : rw["numcodice"].ToString();
                daticentri centro = new daticentri(elenco_negozi);
                centro.caricaMagazzinoPercodice(numcodice);
                // carica_target_pv reloads obj_tar for this store, so visualizzato and
                // giorni_lavorativi read below belong to this store. Only stores where the target
                // is shown get a row.
                obj_tar.carica_target_pv(numcodice, id_target_selezionato);
                string dal = Convert.ToDateTime(dal_target_selezionato).ToString("yyyyMMdd");
                string al = Convert.ToDateTime(al_target_selezionato).ToString("yyyyMMdd");
                double giorni_apertura = 0;
                double giorni_lavorati = 0;
                if (obj_tar.visualizzato) {
                    DataRow riga = elenconegozio_congiorniapertura_new.NewRow();
                    riga["idcentro"] = numcodice;
                    riga["nomecentro"] = centro.magazzino;
                    riga["azienda"] = centro.azienda;
                    if (obj_tar.giorni_lavorativi > 0) {
                        riga["giorni_apertura"] = obj_tar.giorni_lavorativi;
                        giorni_apertura = obj_tar.giorni_lavorativi;
                        giorni_lavorati = obj_tar.dammi_giorni_lavorati_negozio(dal, al, centro);
                        giorni_lavorati = giorni_lavorati == 0 ? 0.1 : giorni_lavorati;
                        // Worked days are capped at the open days, so the index is never below 1
                        // on this path.
                        if (giorni_lavorati > giorni_apertura) giorni_lavorati = giorni_apertura;
                        riga["giorni_lavorati"] = giorni_lavorati;
                        riga["indice_proiezione"] = (giorni_apertura / giorni_lavorati).ToString("N4");
                    }
                    else {
                        // giorni calcolati sul periodo del target
                        DateTime data_dal = Convert.ToDateTime(dal_target_selezionato);
                        // Without configured working days, the whole period counts as open days,
                        // start and end included. Days elapsed since the start are capped at that
                        // period. For example, 30 period days with 10 elapsed give an index of
                        // 3.0000.
                        double giorni_periodo = Convert.ToDateTime(al_target_selezionato).Subtract(data_dal).Days + 1;
                        DateTime oggi = DateTime.Now;
                        double giorni_trascorsi = oggi.Subtract(data_dal).Days;
                        if (giorni_trascorsi > giorni_periodo) giorni_trascorsi = giorni_periodo;
                        riga["giorni_apertura"] = giorni_periodo;
                        riga["giorni_lavorati"] = giorni_trascorsi;
                        giorni_apertura = giorni_periodo;
                        giorni_lavorati = giorni_trascorsi;
                        // Zero elapsed days become 0.1 to avoid a division by zero. The index is
                        // stored as text with four decimals.
                        giorni_lavorati = giorni_lavorati == 0 ? 0.1 : giorni_lavorati;
                        riga["indice_proiezione"] = (giorni_apertura / giorni_lavorati).ToString("N4");
                    }
                    elenconegozio_congiorniapertura_new.Rows.Add(riga);
                }
            }
        }
    }
}
