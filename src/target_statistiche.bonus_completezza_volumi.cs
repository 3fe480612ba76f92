/*
 * Computes two completeness bonuses for one target and one company and appends their result rows
 * to the caller's `dt_risultati` table. The first method loads per-group rows of the prize's
 * elaborations. It adds the `soglia` values of two configured groups and checks a third group's
 * activations against up to seven configured pairs. It then emits one row holding the level
 * reached, its prize and a label and colour per level. The second method sums weighted and raw
 * totals per parent group from either the real or the projection tables, and grades each
 * configured track against up to five thresholds. It pays the lowest track level's percentage of a
 * bonus total already present in `dt_bonus_calcolati`, adding a summary row followed by one detail
 * row per track. Both read their configuration from the `riga_bonus` columns and write the
 * elaboration id they use back through the ref `id_elaborazione`.
 */
using System;
using System.Data;

using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using TenTec.Windows.iGridLib;

namespace AlraLix
{
    public partial class target_statistiche
    {
        /// <summary>
        /// Produces at most one row. It needs three non-empty group ids in `configurazione` and at
        /// least one matching row for each of them. Otherwise it only writes a console message and
        /// leaves `dt_risultati` and `id_elaborazione` untouched.
        /// </summary>
        private void calcolo_bonus_completezza_volumicongate_galrotro(MySqlConnection connessione, string id_target, DataTable elenco_negozi_target, DataTable dt_risultati, DataRow riga_bonus, ref string id_elaborazione, bool proiezione)
        {
            // The bonus title is copied as-is into the `pista` column of the single result row.
            string pista = (riga_bonus["titolo"] ?? "").ToString();
            // Group ids separated by ';'. Only the first three entries are read below, and any
            // further ones are ignored.
            string soglie_completezza = (riga_bonus["configurazione"] ?? "").ToString();
            // Each s cell holds a "points;minimum" pair that `valore_soglia_configurazione`
            // splits. An empty cell yields 0 for both parts, which disables that level.
            string configurazione_soglia_1 = (riga_bonus["s1"] ?? "").ToString();
            string configurazione_soglia_2 = (riga_bonus["s2"] ?? "").ToString();
            string configurazione_soglia_3 = (riga_bonus["s3"] ?? "").ToString();
            string configurazione_soglia_4 = (riga_bonus["s4"] ?? "").ToString();
            string configurazione_soglia_5 = (riga_bonus["s5"] ?? "").ToString();
            string configurazione_soglia_6 = (riga_bonus["s6"] ?? "").ToString();
            string configurazione_soglia_7 = (riga_bonus["s7"] ?? "").ToString();
            // Prize amounts stay as text here and are parsed as a decimal only after the level has
            // been chosen.
            string premio_soglia_1 = (riga_bonus["c1"] ?? "").ToString();
            string premio_soglia_2 = (riga_bonus["c2"] ?? "").ToString();
            string premio_soglia_3 = (riga_bonus["c3"] ?? "").ToString();
            string premio_soglia_4 = (riga_bonus["c4"] ?? "").ToString();
            string premio_soglia_5 = (riga_bonus["c5"] ?? "").ToString();
            string premio_soglia_6 = (riga_bonus["c6"] ?? "").ToString();
            string premio_soglia_7 = (riga_bonus["c7"] ?? "").ToString();
            string azienda = (riga_bonus["azienda"] ?? "").ToString();

            // Starts as "0" so that when no level is reached, the parse before the row is built
            // still gives 0.
            string compenso_totale = "0";
            // `Split` always returns at least one element, so `lista_piste[0]` exists. An empty
            // configuration gives `[""]` and is rejected by the check on the three groups.
            string[] lista_piste = soglie_completezza.Split(';');

            // Never changed in this method, so the result row's `attivazioni_percompenso` is
            // always 0.
            int totale_attivazioni = 0;
            // Part 0 of each pair is the minimum for the sum of the first two groups' `soglia`
            // values.
            decimal punti_completezza_soglia_1 = valore_soglia_configurazione(configurazione_soglia_1, 0);
            decimal punti_completezza_soglia_2 = valore_soglia_configurazione(configurazione_soglia_2, 0);
            decimal punti_completezza_soglia_3 = valore_soglia_configurazione(configurazione_soglia_3, 0);
            decimal punti_completezza_soglia_4 = valore_soglia_configurazione(configurazione_soglia_4, 0);
            decimal punti_completezza_soglia_5 = valore_soglia_configurazione(configurazione_soglia_5, 0);
            decimal punti_completezza_soglia_6 = valore_soglia_configurazione(configurazione_soglia_6, 0);
            decimal punti_completezza_soglia_7 = valore_soglia_configurazione(configurazione_soglia_7, 0);

            // Part 1 of each pair is the value the third group's activations must strictly exceed.
            decimal gruppo_completezza_soglia_1 = valore_soglia_configurazione(configurazione_soglia_1, 1);
            decimal gruppo_completezza_soglia_2 = valore_soglia_configurazione(configurazione_soglia_2, 1);
            decimal gruppo_completezza_soglia_3 = valore_soglia_configurazione(configurazione_soglia_3, 1);
            decimal gruppo_completezza_soglia_4 = valore_soglia_configurazione(configurazione_soglia_4, 1);
            decimal gruppo_completezza_soglia_5 = valore_soglia_configurazione(configurazione_soglia_5, 1);
            decimal gruppo_completezza_soglia_6 = valore_soglia_configurazione(configurazione_soglia_6, 1);
            decimal gruppo_completezza_soglia_7 = valore_soglia_configurazione(configurazione_soglia_7, 1);

            // Label texts for the result row. By the end, at most the highest level reached keeps
            // its name, except where a level was skipped.
            string soglia_1_testo = "";
            string soglia_2_testo = "";
            string soglia_3_testo = "";
            string soglia_4_testo = "";
            string soglia_5_testo = "";
            string soglia_6_testo = "";
            string soglia_7_testo = "";

            // Colours use the "|Colour" form written into the `attsoglia` columns. Every level
            // starts `Red` and turns `LightGreen` only when met.
            string sogias1_color = "|Red";
            string sogias2_color = "|Red";
            string sogias3_color = "|Red";
            string sogias4_color = "|Red";
            string sogias5_color = "|Red";
            string sogias6_color = "|Red";
            string sogias7_color = "|Red";


            DataTable dt_gruppi_target = new DataTable();
            // Loads every calculation row of every elaboration for this prize and company. The
            // selection by group is done afterwards in memory on this table.
            string query_gruppi_target = "select t.* from " +
                                            "target_elaborazione as e join target_elaborazione_dtcalcolo as t " +
                                            "on e.id=t.id_elaborazione where id_premio=@id_premio and azienda=@azienda";


            MySqlDataAdapter da_gruppi = new MySqlDataAdapter(query_gruppi_target, connessione);
            da_gruppi.SelectCommand.Parameters.AddWithValue("@id_premio", id_target);
            da_gruppi.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
            da_gruppi.Fill(dt_gruppi_target);


            // CALCOLO COMPLETEZZA DATOS

            string gruppo_01 = lista_piste[0];
            // Missing entries become "" so that a configuration with fewer than three groups falls
            // into the final else branch.
            string gruppo_02 = lista_piste.Length > 1 ? lista_piste[1] : "";
            string gruppo_03 = lista_piste.Length > 2 ? lista_piste[2] : "";


            if (!gruppo_01.Equals("") && !gruppo_02.Equals("") && !gruppo_03.Equals(""))
            {
                // Group ids are placed between quotes inside a `DataTable.Select` filter
                // expression. Only the first matching row of each group is read afterwards.
                DataRow[] dt_gruppo01 = dt_gruppi_target.Select("idgruppo='" + gruppo_01 + "'");
                DataRow[] dt_gruppo02 = dt_gruppi_target.Select("idgruppo='" + gruppo_02 + "'");
                DataRow[] dt_gruppo03 = dt_gruppi_target.Select("idgruppo='" + gruppo_03 + "'");
                // SE E' STATO TROVATO QUALCOSA PER OGNUNO DEI GRUPPI CONFIGURATI 
                // CONTINUO IL CALCOLO IN LOCALE
                if (dt_gruppo01.Length != 0 && dt_gruppo02.Length != 0 && dt_gruppo03.Length != 0)
                {
                    // PISTA 3 E 2 E 1
                    int soglia = 0;

                    // `Convert.ToInt32` throws if the `soglia` cell is `DBNull` or not numeric.
                    int soglia_g01 = Convert.ToInt32(dt_gruppo01[0]["soglia"]);
                    int soglia_g02 = Convert.ToInt32(dt_gruppo02[0]["soglia"]);

                    string totale_gruppo03 = dt_gruppo03[0]["attivazioni"].ToString();
                    // Parsed through double and cast to int, which truncates toward zero. For
                    // example, "12.9" becomes 12 and "-0.5" becomes 0.
                    int totale_riferimento_gruppo03 = (int)Convert.ToDouble(totale_gruppo03);

                    // Overwrites the caller's value with the first group's elaboration id. This id
                    // is also written into the result row.
                    id_elaborazione = (dt_gruppo01[0]["id_elaborazione"] ?? "").ToString();

                    // Example: group soglie 3 and 4 give a `total_soglia` of 7.
                    int total_soglia = (soglia_g02 + soglia_g01);



                    // This only restates the initial level 0 when the first threshold is
                    // configured but not met. It sets no prize or label.
                    if (punti_completezza_soglia_1 > 0 && (total_soglia < punti_completezza_soglia_1 || totale_riferimento_gruppo03 <= gruppo_completezza_soglia_1))
                    {
                        soglia = 0;

                    }
                    // Each level test is independent, and later tests overwrite earlier ones. The
                    // final level is therefore the highest one whose two conditions both hold,
                    // even if a lower one failed. Example: s1 "10;5", s2 "20;8", `total_soglia` 25
                    // and group 3 total 9 meet both levels. The result is `soglia` 2, prize c2,
                    // label "BRONZE", with levels 1 and 2 coloured `LightGreen`.
                    if (punti_completezza_soglia_1 > 0 && total_soglia >= punti_completezza_soglia_1 && totale_riferimento_gruppo03 > gruppo_completezza_soglia_1)
                    {
                        soglia = 1;
                        compenso_totale = premio_soglia_1;
                        soglia_1_testo = "STONE";
                        sogias1_color = "|LightGreen";
                    }
                    if (punti_completezza_soglia_2 > 0 && total_soglia >= punti_completezza_soglia_2 && totale_riferimento_gruppo03 > gruppo_completezza_soglia_2)
                    {
                        soglia = 2;
                        compenso_totale = premio_soglia_2;
                        // Only the previous level's label is cleared. If levels 1 and 3 are met
                        // but level 2 is not, "STONE" stays next to "SILVER", while both colours
                        // are `LightGreen`.
                        soglia_1_testo = "";
                        soglia_2_testo = "BRONZE";
                        sogias2_color = "|LightGreen";
                    }
                    if (punti_completezza_soglia_3 > 0 && total_soglia >= punti_completezza_soglia_3 && totale_riferimento_gruppo03 > gruppo_completezza_soglia_3)
                    {
                        soglia = 3;
                        compenso_totale = premio_soglia_3;
                        soglia_2_testo = "";
                        soglia_3_testo = "SILVER";
                        sogias3_color = "|LightGreen";
                    }
                    if (punti_completezza_soglia_4 > 0 && total_soglia >= punti_completezza_soglia_4 && totale_riferimento_gruppo03 > gruppo_completezza_soglia_4)
                    {
                        soglia = 4;
                        compenso_totale = premio_soglia_4;
                        soglia_3_testo = "";
                        soglia_4_testo = "GOLD";
                        sogias4_color = "|LightGreen";
                    }
                    if (punti_completezza_soglia_5 > 0 && total_soglia >= punti_completezza_soglia_5 && totale_riferimento_gruppo03 > gruppo_completezza_soglia_5)
                    {
                        soglia = 5;
                        compenso_totale = premio_soglia_5;
                        soglia_4_testo = "";
                        soglia_5_testo = "PLATINUM";
                        sogias5_color = "|LightGreen";
                    }
                    if (punti_completezza_soglia_6 > 0 && total_soglia >= punti_completezza_soglia_6 && totale_riferimento_gruppo03 > gruppo_completezza_soglia_6)
                    {
                        soglia = 6;
                        compenso_totale = premio_soglia_6;
                        soglia_5_testo = "";
                        soglia_6_testo = "DIAMOND";
                        sogias6_color = "|LightGreen";
                    }
                    if (punti_completezza_soglia_7 > 0 && total_soglia >= punti_completezza_soglia_7 && totale_riferimento_gruppo03 > gruppo_completezza_soglia_7)
                    {
                        soglia = 7;
                        compenso_totale = premio_soglia_7;
                        soglia_6_testo = "";
                        soglia_7_testo = "DIAMOND+";
                        sogias7_color = "|LightGreen";
                    }


                    // The c cell must be decimal text in the current culture. An empty prize cell
                    // for a reached level makes `Convert.ToDecimal` throw `FormatException`.
                    decimal compenso_totale_soglia = Convert.ToDecimal(compenso_totale);

                    // The new row takes `dt_risultati`'s schema. Each column written below must
                    // exist there, or the indexer throws `ArgumentException`.
                    DataRow riga_risultato = dt_risultati.NewRow();

                    riga_risultato["id_elaborazione"] = id_elaborazione; riga_risultato["idtarget"] = id_target;
                    riga_risultato["pista"] = pista;
                    riga_risultato["totaleattivati"] = "";
                    riga_risultato["proiezione"] = "";
                    riga_risultato["soglia"] = soglia;
                    // "C2" formats with the current culture's currency symbol and separators,
                    // while the base and average columns get a fixed "0,00 €" literal.
                    riga_risultato["premio"] = compenso_totale_soglia.ToString("C2");
                    riga_risultato["totalebase"] = "0,00 €"; riga_risultato["premiomedio"] = "0,00 €";
                    riga_risultato["totalepista"] = compenso_totale_soglia.ToString("C2");
                    riga_risultato["totalepista_number"] = compenso_totale_soglia;
                    riga_risultato["id_padre"] = ""; riga_risultato["attivazioni"] = "";
                    riga_risultato["attivazioni_percompenso"] = totale_attivazioni;



                    riga_risultato["soglia1"] = soglia_1_testo;
                    riga_risultato["attsoglia1"] = sogias1_color;
                    riga_risultato["soglia2"] = soglia_2_testo;
                    riga_risultato["attsoglia2"] = sogias2_color;
                    riga_risultato["soglia3"] = soglia_3_testo;
                    riga_risultato["attsoglia3"] = sogias3_color;
                    riga_risultato["soglia4"] = soglia_4_testo;
                    riga_risultato["attsoglia4"] = sogias4_color;
                    riga_risultato["soglia5"] = soglia_5_testo;
                    riga_risultato["attsoglia5"] = sogias5_color;
                    riga_risultato["soglia6"] = soglia_6_testo;
                    riga_risultato["attsoglia6"] = sogias6_color;
                    riga_risultato["soglia7"] = soglia_7_testo;
                    riga_risultato["attsoglia7"] = sogias7_color;

                    riga_risultato["idcentro"] = 0;
                    dt_risultati.Rows.Add(riga_risultato);

                }
                else
                {
                    // Reached when a configured group has no row for this prize and company. No
                    // row is added.
                    Console.WriteLine("BONUS COMPLETEZZA - NON TUTTE LE PISTE CONFIGURATE SONO PRESENTI NEL CALCOLO ");

                }

            }
            else
            {
                // Reached when fewer than three non-empty group ids are configured.
                Console.WriteLine("BONUS COMPLETEZZA - NON TUTTE LE PISTE SONO STATE CONFIGURATE ");
            }


        }


        /// <summary>
        /// Each non-empty configured track becomes a detail row graded 0–5. The lowest grade over
        /// all tracks chooses the percentage paid on the stored bonus total. No rows at all are
        /// added when that stored total is not found.
        /// </summary>
        private void calcolo_bonus_completezza_volumi_galrotro(MySqlConnection connessione, string id_target, DataTable elenco_negozi_target, DataTable dt_risultati, DataRow riga_bonus, ref string id_elaborazione, bool proiezione)
        {
            // Display names assigned by position among the non-empty track entries. Tracks four
            // and five get an empty name, and so does any track after the fifth.
            string pista_mobile = "PISTA MOBILE";
            string pista_casa = "PISTA CASA";
            string pista_cb = "PISTA CB";
            string pista_4 = "";
            string pista_5 = "";
            // Detail rows are held here and added to `dt_risultati` only after the summary row,
            // and only if the stored bonus is found.
            List<DataRow> lista_risultati_dettaglio = new List<DataRow>();

            string pista = (riga_bonus["titolo"] ?? "").ToString();
            string soglie_completezza = (riga_bonus["configurazione"] ?? "").ToString();
            // Here each s cell is a single number, the activations a track needs for that
            // threshold. These cells are not pairs as in the method above.
            string completezza_soglia_0 = (riga_bonus["s1"] ?? "").ToString();
            string completezza_soglia_1 = (riga_bonus["s2"] ?? "").ToString();
            string completezza_soglia_2 = (riga_bonus["s3"] ?? "").ToString();
            string completezza_soglia_3 = (riga_bonus["s4"] ?? "").ToString();
            string completezza_soglia_4 = (riga_bonus["s5"] ?? "").ToString();
            // Here each c cell is a percentage, optionally with a '%' sign, applied to the stored
            // bonus total.
            string premio_soglia_0 = (riga_bonus["c1"] ?? "").ToString();
            string premio_soglia_1 = (riga_bonus["c2"] ?? "").ToString();
            string premio_soglia_2 = (riga_bonus["c3"] ?? "").ToString();
            string premio_soglia_3 = (riga_bonus["c4"] ?? "").ToString();
            string premio_soglia_4 = (riga_bonus["c5"] ?? "").ToString();

            string azienda = (riga_bonus["azienda"] ?? "").ToString();


            // -1 means that no track has been graded yet. Once a track is graded it holds the
            // lowest level seen.
            int tot_spostati_pista = -1;
            string compenso_totale = "";
            string[] lista_piste = soglie_completezza.Split(';');

            // Reset to zero for each track and written to the detail row's `attivazioni` column.
            // It also prefixes the colour of the threshold reached last.
            decimal punti_pista = new decimal();
            int totale_attivazioni = 0;
            // All five thresholds read as 0 whenever s1 is empty, which sends every track to level
            // 0 below. When s1 is set, an empty s2–s5 cell reads as 0.
            decimal punti_soglia_0 = completezza_soglia_0.Equals("") ? 0m : Convert.ToDecimal(completezza_soglia_0);
            decimal punti_soglia_1 = completezza_soglia_0.Equals("") ? 0m : Convert.ToDecimal(completezza_soglia_1.Equals("") ? "0" : completezza_soglia_1);
            decimal punti_soglia_2 = completezza_soglia_0.Equals("") ? 0m : Convert.ToDecimal(completezza_soglia_2.Equals("") ? "0" : completezza_soglia_2);
            decimal punti_soglia_3 = completezza_soglia_0.Equals("") ? 0m : Convert.ToDecimal(completezza_soglia_3.Equals("") ? "0" : completezza_soglia_3);
            decimal punti_soglia_4 = completezza_soglia_0.Equals("") ? 0m : Convert.ToDecimal(completezza_soglia_4.Equals("") ? "0" : completezza_soglia_4);

            // Declared outside the track loop. A label or colour set for one track stays on the
            // next track's row unless that track's branch overwrites it.
            string problema_completezza_soglia_0 = "";
            string problema_completezza_soglia_1 = "";
            string problema_completezza_soglia_2 = "";
            string problema_completezza_soglia_3 = "";
            string problema_completezza_soglia_4 = "";

            string color_soglia_0 = "";
            string color_soglia_1 = "";
            string color_soglia_2 = "";
            string color_soglia_3 = "";
            string color_soglia_4 = "";


            DataTable dt_gruppi_target = new DataTable();
            string query_gruppi_target = "";

            // The projection flag only chooses the source table. Both queries group by parent
            // group and company, keep only positive weights, and return the weighted sum as
            // `totpunti` and the raw sum as `totale_attivazioni`.
            if (!proiezione)
            {
                query_gruppi_target ="select t.*,g.gruppo from "+
                                        "(SELECT azienda,id_gruppo_padre,sum(totale*c.peso_percentuale) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione  "+
                                        "from target_elaborazione_totalipiste as t join  "+
                                        "contributo_premio as c on t.id_sotto_premio=c.id  "+
                                        "where  c.peso_percentuale>0 and t.azienda=@azienda  "+
                                        "and  t.id_premio=@id_premio group by t.id_gruppo_padre,azienda) as t join gruppi_target as g "+
                                        "on t.id_gruppo_padre=g.id";
            }
            else
            {
                query_gruppi_target = "select t.*,g.gruppo from " +
                                        "(SELECT azienda,id_gruppo_padre,sum(totale*c.peso_percentuale) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione  " +
                                        "from target_elaborazione_totalipiste_proiezione as t join  " +
                                        "contributo_premio as c on t.id_sotto_premio=c.id  " +
                                        "where  c.peso_percentuale>0" +
                                        " and t.azienda=@azienda  and  t.id_premio=@id_premio" +
                                        " group by t.id_gruppo_padre,azienda) as t join gruppi_target as g on t.id_gruppo_padre=g.id";
            }

            MySqlDataAdapter da_gruppi = new MySqlDataAdapter(query_gruppi_target, connessione);
            da_gruppi.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
            da_gruppi.SelectCommand.Parameters.AddWithValue("@id_premio", id_target);
            // The result has one row per parent group, carrying the group name from
            // `gruppi_target`.
            da_gruppi.Fill(dt_gruppi_target);


            // CALCOLO COMPLETEZZA DATOS
            int contatore_piste = 0;
            // Empty entries are skipped and do not advance the counter. For example, "A;;B" makes
            // A the mobile track and B the home track.
            foreach (string itm in lista_piste)
            {
                if (!itm.Equals(""))
                {
                    contatore_piste++;
                    string pista_nome = "";
                    if (contatore_piste == 1) pista_nome = pista_mobile;
                    else if (contatore_piste == 2) pista_nome = pista_casa;
                    else if (contatore_piste == 3) pista_nome = pista_cb;
                    else if (contatore_piste == 4) pista_nome = pista_4;
                    else if (contatore_piste == 5) pista_nome = pista_5;

                    int soglia = 0;
                    punti_pista = new decimal();
                    totale_attivazioni = 0;
                    // A track entry can carry '&'-separated parts, and only part 0, the parent
                    // group id, is used.
                    string[] dettaglio = itm.Split('&');



                    // With no matching parent group, `totale_attivazioni` stays 0 and the track
                    // grades as level 0 whenever s1 is positive.
                    DataRow[] res_query = dt_gruppi_target.Select("id_gruppo_padre='" + dettaglio[0] + "'");
                    // `Convert.ToInt32` rounds a fractional sum to the nearest integer instead of
                    // truncating it.
                    if (res_query.Length != 0) totale_attivazioni = Convert.ToInt32(res_query[0]["totale_attivazioni"]);
                    // Level k means the first k thresholds are met. A zero threshold ends the
                    // ladder, so the level under it is final. Example: thresholds 10, 20, 30, 0, 0
                    // and 25 activations skip this branch and the next, and land in level 2. Level
                    // 0 is forced whenever the first threshold is zero.
                    if (totale_attivazioni < punti_soglia_0 || punti_soglia_0 == 0)
                    {
                        soglia = 0;
                        if (punti_soglia_0 > 0)
                        {
                            // At level 0 every positive threshold is shown as an unmet ">="
                            // requirement in `Red`.
                            problema_completezza_soglia_0 = ">=" + punti_soglia_0.ToString();
                            color_soglia_0 = "|Red";
                        }
                        
                        if (punti_soglia_1 > 0)
                        {
                            problema_completezza_soglia_1 = ">=" + punti_soglia_1.ToString();
                            color_soglia_1 = "|Red";
                        }
                        if (punti_soglia_2 > 0)
                        {
                            problema_completezza_soglia_2 = ">=" + punti_soglia_2.ToString();
                            color_soglia_2 = "|Red";
                        }
                        if (punti_soglia_3 > 0)
                        {
                            problema_completezza_soglia_3 = ">=" + punti_soglia_3.ToString();
                            color_soglia_3 = "|Red";
                        }
                        if (punti_soglia_4 > 0)
                        {
                            problema_completezza_soglia_4 = ">=" + punti_soglia_4.ToString();
                            color_soglia_4 = "|Red";
                        }

                    }

                    else if (totale_attivazioni >= punti_soglia_0 && (punti_soglia_1 == 0 || totale_attivazioni < punti_soglia_1))
                    {
                        soglia = 1;
                        problema_completezza_soglia_0 = ">=" + punti_soglia_0.ToString() + " (" + compenso_totale + ")";
                        // The threshold reached last gets `Yellow`, prefixed by `punti_pista`. The
                        // "|Red|" case cannot occur here, since a zero first threshold never
                        // reaches this branch.
                        color_soglia_0 = punti_soglia_0 == 0 ? "|Red|" : punti_pista.ToString() + "|Yellow";

                        if (punti_soglia_1 > 0)
                        {
                            problema_completezza_soglia_1 = ">=" + punti_soglia_1.ToString();
                            color_soglia_1 = "|Red";
                        }
                        if (punti_soglia_2 > 0)
                        {
                            problema_completezza_soglia_2 = ">=" + punti_soglia_2.ToString();
                            color_soglia_2 = "|Red";
                        }
                        if (punti_soglia_3 > 0)
                        {
                            problema_completezza_soglia_3 = ">=" + punti_soglia_3.ToString();
                            color_soglia_3 = "|Red";
                        }
                        if (punti_soglia_4 > 0)
                        {
                            problema_completezza_soglia_4 = ">=" + punti_soglia_4.ToString();
                            color_soglia_4 = "|Red";
                        }


                    }
                    else if (totale_attivazioni >= punti_soglia_1 && (punti_soglia_2 == 0 || totale_attivazioni < punti_soglia_2))
                    {
                        soglia = 2;
                        problema_completezza_soglia_0 = ">=" + punti_soglia_0.ToString();
                        color_soglia_0 = "|LightGreen";

                        problema_completezza_soglia_1 = ">=" + punti_soglia_1.ToString() + " (" + compenso_totale + ")";
                        color_soglia_1 = punti_soglia_1 == 0 ? "|Red|" : punti_pista.ToString() + "|Yellow";
                        if (punti_soglia_2 > 0)
                        {
                            problema_completezza_soglia_2 = ">=" + punti_soglia_2.ToString();
                            color_soglia_2 = "|Red";
                        }
                        if (punti_soglia_3 > 0)
                        {
                            problema_completezza_soglia_3 = ">=" + punti_soglia_3.ToString();
                            color_soglia_3 = "|Red";
                        }
                        if (punti_soglia_4 > 0)
                        {
                            problema_completezza_soglia_4 = ">=" + punti_soglia_4.ToString();
                            color_soglia_4 = "|Red";
                        }

                    }
                    else if (totale_attivazioni >= punti_soglia_2 && (punti_soglia_3 == 0 || totale_attivazioni < punti_soglia_3))
                    {
                        soglia = 3;
                        problema_completezza_soglia_0 = ">=" + punti_soglia_0.ToString();
                        color_soglia_0 = "|LightGreen";
                        problema_completezza_soglia_1 = ">=" + punti_soglia_1.ToString();
                        color_soglia_1 = "|LightGreen";
                        problema_completezza_soglia_2 = ">=" + punti_soglia_2.ToString() + " (" + compenso_totale + ")";
                        color_soglia_2 = punti_soglia_2 == 0 ? "|Red|" : punti_pista.ToString() + "|Yellow";
                        if (punti_soglia_3 > 0)
                        {
                            problema_completezza_soglia_3 = ">=" + punti_soglia_3.ToString();
                            color_soglia_3 = "|Red";
                        }
                        if (punti_soglia_4 > 0)
                        {
                            problema_completezza_soglia_4 = ">=" + punti_soglia_4.ToString();
                            color_soglia_4 = "|Red";
                        }


                    }
                    else if (totale_attivazioni >= punti_soglia_3 && (punti_soglia_4 == 0 || totale_attivazioni < punti_soglia_4))
                    {
                        soglia = 4;
                        problema_completezza_soglia_0 = ">=" + punti_soglia_0.ToString();
                        color_soglia_0 = "|LightGreen";
                        problema_completezza_soglia_1 = ">=" + punti_soglia_1.ToString();
                        color_soglia_1 = "|LightGreen";
                        problema_completezza_soglia_2 = ">=" + punti_soglia_2.ToString();
                        color_soglia_2 = "|LightGreen";
                        problema_completezza_soglia_3 = ">=" + punti_soglia_3.ToString() + " (" + compenso_totale + ")";
                        color_soglia_3 = punti_soglia_3 == 0 ? "|Red|" : punti_pista.ToString() + "|Yellow";
                        if (punti_soglia_4 > 0)
                        {
                            problema_completezza_soglia_4 = ">=" + punti_soglia_4.ToString();
                            color_soglia_4 = "|Red";
                        }


                    }
                    else if (totale_attivazioni >= punti_soglia_4)
                    {
                        soglia = 5;
                        problema_completezza_soglia_0 = ">=" + punti_soglia_0.ToString();
                        color_soglia_0 = "|LightGreen";
                        problema_completezza_soglia_1 = ">=" + punti_soglia_1.ToString();
                        color_soglia_1 = "|LightGreen";
                        problema_completezza_soglia_2 = ">=" + punti_soglia_2.ToString();
                        color_soglia_2 = "|LightGreen";
                        problema_completezza_soglia_3 = ">=" + punti_soglia_3.ToString();
                        color_soglia_3 = "|LightGreen";
                        problema_completezza_soglia_4 = ">=" + punti_soglia_4.ToString() + " (" + compenso_totale + ")";
                        color_soglia_4 = punti_soglia_4 == 0 ? "|Red|" : punti_pista.ToString() + "|LightGreen";
                    }

                    // Keeps the minimum over all graded tracks. For example, levels 3, 2 and 4
                    // leave 2, which then chooses prize c2.
                    if (tot_spostati_pista == -1) tot_spostati_pista = soglia;
                    else if (soglia < tot_spostati_pista) tot_spostati_pista = soglia;

                    // Detail row for one track. It is created from `dt_risultati` but kept aside
                    // until the summary row exists.
                    DataRow riga_risultato = dt_risultati.NewRow();

                    // Left empty here and filled with the stored bonus's elaboration id just
                    // before the row is added.
                    riga_risultato["id_elaborazione"] ="";
                    riga_risultato["idtarget"] = id_target;
                    riga_risultato["pista"] = pista_nome;
                    riga_risultato["totaleattivati"] = totale_attivazioni;
                    // "N2" formats the integer total with two decimals in the current culture, for
                    // example 25 becomes "25.00" or "25,00".
                    riga_risultato["proiezione"] = totale_attivazioni.ToString("N2");
                    riga_risultato["soglia"] = soglia;
                    riga_risultato["is_gruppo"] = "0";
                    // Detail rows carry no money. The amount appears only on the summary row.
                    riga_risultato["premio"] = "0,00 €";
                    riga_risultato["totalebase"] = "0,00 €";
                    riga_risultato["premiomedio"] = "0,00 €";
                    riga_risultato["totalepista"] = "0,00 €";
                    riga_risultato["totalepista_number"] = 0;
                    riga_risultato["id_padre"] = "";
                    riga_risultato["attivazioni"] = punti_pista;
                    riga_risultato["attivazioni_percompenso"] = totale_attivazioni;


                    riga_risultato["soglia1"] = problema_completezza_soglia_0;
                    riga_risultato["attsoglia1"] = color_soglia_0;
                    riga_risultato["soglia2"] = problema_completezza_soglia_1;
                    riga_risultato["attsoglia2"] = color_soglia_1;
                    riga_risultato["soglia3"] = problema_completezza_soglia_2;
                    riga_risultato["attsoglia3"] = color_soglia_2;
                    riga_risultato["soglia4"] = problema_completezza_soglia_3;
                    riga_risultato["attsoglia4"] = color_soglia_3;
                    riga_risultato["soglia5"] = problema_completezza_soglia_4;
                    riga_risultato["attsoglia5"] = color_soglia_4;
                    riga_risultato["idcentro"] = 0;
                    lista_risultati_dettaglio.Add(riga_risultato);

                }






            }

            // Stays 0 when no stored bonus is found, but in that case no row is written anyway.
            decimal premio_piste = 0.0m;
            int proiezione_2 = 0;
            // The stored bonus rows record their projection flag as 0 or 1, so the bool is
            // converted for the filter.
            if (proiezione) proiezione_2 = 1;

            // Looks up the already computed bonus with `id_bonus` 6 for this company and
            // projection flag. Apostrophes in the company name are doubled to keep the filter
            // literal valid.
            DataRow[] res_galrotro = dt_bonus_calcolati.Select("id_bonus=6 and ragione_sociale='" + azienda.Replace("'", "''") + "'and proiezione='" + proiezione_2 + "'");
            // Without a stored bonus nothing is added, neither the summary row nor the track
            // details, and `id_elaborazione` keeps the caller's value.
            if(res_galrotro.Length!=0)
            {
                id_elaborazione = (res_galrotro[0]["id_elaborazione"] ?? "").ToString();
                decimal premio_galrotro = Convert.ToDecimal(res_galrotro[0]["totale_calcolato"]);
                string percentuale_premio = "0";
                // Level k pays prize column c_k. Level 0, or -1 when no track was configured,
                // matches no case and pays "0".
                switch (tot_spostati_pista)
                {
                    case 1:
                        percentuale_premio = premio_soglia_0;
                        break;
                    case 2:
                        percentuale_premio = premio_soglia_1;
                        break;
                    case 3:
                        percentuale_premio = premio_soglia_2;
                        break;
                    case 4:
                        percentuale_premio = premio_soglia_3;
                        break;
                    case 5:
                        percentuale_premio = premio_soglia_4;
                        break;
                }
                // Strips the percent sign, so "15 %" becomes "15". A remaining non-numeric or
                // empty string makes `Convert.ToDecimal` throw `FormatException`.
                percentuale_premio = percentuale_premio.Replace("%", "").Trim();
                // Example: 15 / 100 = 0.15, and 0.15 times a stored total of 2000 gives a bonus of
                // 300.
                decimal total_percent_calc = Convert.ToDecimal(percentuale_premio)/new decimal(100);
                total_percent_calc = total_percent_calc * premio_galrotro;
                premio_piste = total_percent_calc;
                DataRow riga_risultato = dt_risultati.NewRow();

                riga_risultato["id_elaborazione"] = id_elaborazione;
                riga_risultato["idtarget"] = id_target;
                riga_risultato["pista"] = pista;
                riga_risultato["totaleattivati"] = "";
                riga_risultato["proiezione"] = "";
                // The summary row shows the lowest track level, the same value that chose the
                // percentage.
                riga_risultato["soglia"] = tot_spostati_pista;
                riga_risultato["premio"] = premio_piste.ToString("C2");
                riga_risultato["totalebase"] = "0,00 €";
                riga_risultato["premiomedio"] = "0,00 €";
                riga_risultato["totalepista"] = premio_piste.ToString("C2");
                riga_risultato["totalepista_number"] = premio_piste;
                riga_risultato["id_padre"] = "";
                riga_risultato["attivazioni"] = "";
                // Holds the total of the last track graded in the loop, or 0 if no track was
                // configured.
                riga_risultato["attivazioni_percompenso"] = totale_attivazioni;


                riga_risultato["soglia1"] = "";
                riga_risultato["attsoglia1"] = "";
                riga_risultato["soglia2"] = "";
                riga_risultato["attsoglia2"] = "";
                riga_risultato["soglia3"] = "";
                riga_risultato["attsoglia3"] = "";
                riga_risultato["soglia4"] = "";
                riga_risultato["attsoglia4"] = "";
                riga_risultato["soglia5"] = "";
                riga_risultato["attsoglia5"] = "";
                riga_risultato["idcentro"] = 0;

                // The summary row is added first, so it comes before its detail rows in
                // `dt_risultati`.
                dt_risultati.Rows.Add(riga_risultato);
                foreach (DataRow riga_dettaglio in lista_risultati_dettaglio)
                {
                    // Each detail row gets the stored bonus's elaboration id before it is appended
                    // after the summary row.
                    riga_dettaglio["id_elaborazione"] = id_elaborazione;
                    dt_risultati.Rows.Add(riga_dettaglio);
                }
                   
            }

        }

        /// <summary>
        /// Reads one part of a "points;minimum" threshold cell. An empty cell returns 0 for every
        /// part.
        /// </summary>
        private static decimal valore_soglia_configurazione(string configurazione, int posizione)
        {
            if (configurazione.Equals("")) return 0m;
            // Example: "120;5" gives 120 at position 0 and 5 at position 1. A cell without ';'
            // throws `IndexOutOfRangeException` when position 1 is requested.
            string valore = configurazione.Split(';')[posizione];
            // An empty part such as "120;" becomes 0. Other text is parsed with the current
            // culture and throws `FormatException` if it is not numeric.
            return Convert.ToDecimal(valore.Equals("") ? "0" : valore);
        }
    }
}
