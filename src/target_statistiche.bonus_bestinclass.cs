/*
 * Computes two kinds of target bonus for a company and drives a manual recalculation of a target.
 * Both bonus methods follow one pattern. They read thresholds s1–s5 and rewards c1–c5 from a bonus
 * row, sum totals from target_elaborazione_totalipiste (or its _proiezione table when proiezione
 * is true) for every group id in the configuration string, pick the highest tier reached, append a
 * display row to dt_risultati, and record the outcome in the shared dt_bonus_calcolati table. The
 * bonus methods read dt_bonus_calcolati back to reuse an elaboration id, so the order in which
 * bonuses are computed for one company changes which id and which percentage they find. The manual
 * run keeps only shops whose own database marks the target visible, builds track totals through
 * the target helper, and calls elabora_target per company or once overall, using instance tables
 * it does not create itself.
 */
namespace AlraLix
{
    using System;
    using System.Data;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using MySql.Data.MySqlClient;
    using VellevikPcConnection;

    public partial class target_statistiche
    {
        /// <summary>
        /// Scores a company by weighted points. For every group id it adds up totale*valenza as
        /// points and plain totale as activations across all returned elaboration ids, then
        /// compares the points with the five thresholds to choose tier 0–5 and that tier's reward.
        /// The by-ref id_elaborazione is overwritten only when dt_bonus_calcolati already holds an
        /// id_bonus 1 row for the company; otherwise the caller's value is written into both output
        /// rows unchanged.
        /// </summary>
        private void calcolo_bonus_bestinclass_galrotro(MySqlConnection connessione, string id_target, DataTable elenco_negozi_target, DataTable dt_risultati, DataRow riga_bonus, ref string id_elaborazione, bool proiezione)
        {
            MySqlCommand command = connessione.CreateCommand();
            // Each bonus field is read as text; a DBNull value gives an empty string through
            // ToString, and the null-coalescing also turns a missing value into an empty string.
            string titolo = riga_bonus["titolo"]?.ToString() ?? "";
            string configurazione = riga_bonus["configurazione"]?.ToString() ?? "";
            string s1 = riga_bonus["s1"]?.ToString() ?? "";
            string s2 = riga_bonus["s2"]?.ToString() ?? "";
            string s3 = riga_bonus["s3"]?.ToString() ?? "";
            string s4 = riga_bonus["s4"]?.ToString() ?? "";
            string s5 = riga_bonus["s5"]?.ToString() ?? "";
            string c1 = riga_bonus["c1"]?.ToString() ?? "";
            string c2 = riga_bonus["c2"]?.ToString() ?? "";
            string c3 = riga_bonus["c3"]?.ToString() ?? "";
            string c4 = riga_bonus["c4"]?.ToString() ?? "";
            string c5 = riga_bonus["c5"]?.ToString() ?? "";
            string azienda = riga_bonus["azienda"]?.ToString() ?? "";
            string numcodice = riga_bonus["numcodice"]?.ToString() ?? "";
            int soglia = 0;
            string compenso = "";
            // The configuration is a list of groups separated by ';', each holding group ids
            // separated by '&'. Empty pieces are skipped at both levels, so "5&7;;9" queries ids
            // 5, 7 and 9. Every id is queried the same way and all sums go into one total, so how
            // ids are grouped does not change the result.
            string[] gruppi_configurazione = configurazione.Split(new char[] { ';' });
            decimal totale_punti = 0M;
            int totale_attivazioni = 0;
            foreach (string gruppo in gruppi_configurazione)
            {
                if (!gruppo.Equals(""))
                {
                    string[] id_gruppi = gruppo.Split(new char[] { '&' });
                    for (int i = 0; i < id_gruppi.Length; i++)
                    {
                        if (!id_gruppi[i].Equals(""))
                        {
                            string query = "";
                            // proiezione only switches the source table to the projection totals;
                            // the two queries are otherwise identical.
                            if (!proiezione)
                            {
                                // A row matches when its own group or its parent group is the
                                // requested id, so child groups are counted too. Grouping by
                                // id_elaborazione can return several rows, and the loop below adds
                                // all of them into the running totals.
                                query = "SELECT sum(totale*valenza) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste as t where (t.idgruppo=@idgruppo or t.id_gruppo_padre=@idgruppo) and t.azienda=@azienda group by id_elaborazione";
                            }
                            else
                            {
                                query = "SELECT sum(totale*valenza) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste_proiezione as t where (t.idgruppo=@idgruppo or t.id_gruppo_padre=@idgruppo) and t.azienda=@azienda group by id_elaborazione";
                            }
                            command.CommandText = query;
                            // The same command object serves every group, so the previous group's
                            // parameters are removed before new ones are added.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@idgruppo", id_gruppi[i]);
                            command.Parameters.AddWithValue("@azienda", azienda);
                            MySqlDataReader reader = command.ExecuteReader();
                            while (reader.Read())
                            {
                                // A NULL sum counts as zero, so a group with no valued rows adds
                                // nothing instead of failing the conversion.
                                totale_punti += Convert.IsDBNull(reader["totpunti"]) ? 0M : Convert.ToDecimal(reader["totpunti"]);
                                totale_attivazioni += Convert.IsDBNull(reader["totale_attivazioni"]) ? 0 : Convert.ToInt32(reader["totale_attivazioni"]);
                            }
                            // The reader must be closed before the next ExecuteReader on this
                            // connection, because MySqlConnection allows only one open reader at a
                            // time.
                            reader.Close();
                        }
                    }
                }
            }
            // Thresholds are parsed with Convert.ToDecimal under the current culture. When s1 is
            // empty, all five thresholds become 0 whatever s2–s5 hold, which sends the result into
            // tier 0 below. An empty s2–s5 on its own becomes 0 and marks only that tier as not
            // configured.
            decimal valore_soglia1 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s1.Equals("") ? "0" : s1);
            decimal valore_soglia2 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s2.Equals("") ? "0" : s2);
            decimal valore_soglia3 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s3.Equals("") ? "0" : s3);
            decimal valore_soglia4 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s4.Equals("") ? "0" : s4);
            decimal valore_soglia5 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s5.Equals("") ? "0" : s5);
            // testo_soglia holds the label shown for each threshold. stato_soglia holds a
            // 'value|colour' pair: the reached tier shows the total with Yellow, lower tiers get
            // LightGreen, configured higher tiers get Red, and unconfigured tiers stay empty.
            string testo_soglia1 = "";
            string testo_soglia2 = "";
            string testo_soglia3 = "";
            string testo_soglia4 = "";
            string testo_soglia5 = "";
            string stato_soglia1 = "";
            string stato_soglia2 = "";
            string stato_soglia3 = "";
            string stato_soglia4 = "";
            string stato_soglia5 = "";
            // Tier 0 covers points below threshold 1 and also a zero threshold 1. The reward is
            // "0", so no prize is paid. With thresholds 100/200 and 80 points the result lands
            // here, and both labels turn Red.
            if ((totale_punti < valore_soglia1) || (valore_soglia1 == 0M))
            {
                soglia = 0;
                compenso = "0";
                if (valore_soglia1 > 0M)
                {
                    testo_soglia1 = ">=" + valore_soglia1.ToString();
                    stato_soglia1 = "|Red";
                }
                if (valore_soglia2 > 0M)
                {
                    testo_soglia2 = ">=" + valore_soglia2.ToString();
                    stato_soglia2 = "|Red";
                }
                if (valore_soglia3 > 0M)
                {
                    testo_soglia3 = ">=" + valore_soglia3.ToString();
                    stato_soglia3 = "|Red";
                }
                if (valore_soglia4 > 0M)
                {
                    testo_soglia4 = ">=" + valore_soglia4.ToString();
                    stato_soglia4 = "|Red";
                }
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if ((totale_punti >= valore_soglia1) && ((valore_soglia2 == 0M) || (totale_punti < valore_soglia2)))
            {
                // Tier 1: at or above threshold 1 and either below threshold 2 or no threshold 2 is set.
                // For example, with thresholds 100/200 and 150 points the result is tier 1.
                soglia = 1;
                compenso = c1;
                testo_soglia1 = ">=" + valore_soglia1.ToString() + " (" + compenso + ")";
                stato_soglia1 = (valore_soglia1 == 0M) ? "|Red|" : (totale_punti.ToString() + "|Yellow");
                if (valore_soglia2 > 0M)
                {
                    testo_soglia2 = ">=" + valore_soglia2.ToString();
                    stato_soglia2 = "|Red";
                }
                if (valore_soglia3 > 0M)
                {
                    testo_soglia3 = ">=" + valore_soglia3.ToString();
                    stato_soglia3 = "|Red";
                }
                if (valore_soglia4 > 0M)
                {
                    testo_soglia4 = ">=" + valore_soglia4.ToString();
                    stato_soglia4 = "|Red";
                }
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if ((totale_punti >= valore_soglia2) && ((valore_soglia3 == 0M) || (totale_punti < valore_soglia3)))
            {
                // This branch runs only after tier 1 failed, which means threshold 2 is set and
                // the points are at or above it. Threshold 3 is either unset or above the points.
                // With thresholds 100/200/0 and 250 points the result is tier 2 with reward c2;
                // label 1 becomes LightGreen and label 2 shows the reward.
                soglia = 2;
                compenso = c2;
                testo_soglia1 = ">=" + valore_soglia1.ToString();
                stato_soglia1 = "|LightGreen";
                testo_soglia2 = ">=" + valore_soglia2.ToString() + " (" + compenso + ")";
                stato_soglia2 = (valore_soglia2 == 0M) ? "|Red|" : (totale_punti.ToString() + "|Yellow");
                if (valore_soglia3 > 0M)
                {
                    testo_soglia3 = ">=" + valore_soglia3.ToString();
                    stato_soglia3 = "|Red";
                }
                if (valore_soglia4 > 0M)
                {
                    testo_soglia4 = ">=" + valore_soglia4.ToString();
                    stato_soglia4 = "|Red";
                }
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if ((totale_punti >= valore_soglia3) && ((valore_soglia4 == 0M) || (totale_punti < valore_soglia4)))
            {
                // Each higher tier shifts the same pattern by one: every tier below the reached
                // one is LightGreen, the reached one carries the reward in its label and the total
                // in Yellow, and configured tiers above it stay Red.
                soglia = 3;
                compenso = c3;
                testo_soglia1 = ">=" + valore_soglia1.ToString();
                stato_soglia1 = "|LightGreen";
                testo_soglia2 = ">=" + valore_soglia2.ToString();
                stato_soglia2 = "|LightGreen";
                testo_soglia3 = ">=" + valore_soglia3.ToString() + " (" + compenso + ")";
                stato_soglia3 = (valore_soglia3 == 0M) ? "|Red|" : (totale_punti.ToString() + "|Yellow");
                if (valore_soglia4 > 0M)
                {
                    testo_soglia4 = ">=" + valore_soglia4.ToString();
                    stato_soglia4 = "|Red";
                }
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if ((totale_punti >= valore_soglia4) && ((valore_soglia5 == 0M) || (totale_punti < valore_soglia5)))
            {
                // Tier 4 is reached when threshold 4 is met and threshold 5 is either unset or
                // still above the points.
                soglia = 4;
                compenso = c4;
                testo_soglia1 = ">=" + valore_soglia1.ToString();
                stato_soglia1 = "|LightGreen";
                testo_soglia2 = ">=" + valore_soglia2.ToString();
                stato_soglia2 = "|LightGreen";
                testo_soglia3 = ">=" + valore_soglia3.ToString();
                stato_soglia3 = "|LightGreen";
                testo_soglia4 = ">=" + valore_soglia4.ToString() + " (" + compenso + ")";
                stato_soglia4 = (valore_soglia4 == 0M) ? "|Red|" : (totale_punti.ToString() + "|Yellow");
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if (totale_punti >= valore_soglia5)
            {
                // Tier 5 has no upper bound; unlike the lower tiers, its own state uses LightGreen
                // rather than Yellow.
                soglia = 5;
                compenso = c5;
                testo_soglia1 = ">=" + valore_soglia1.ToString();
                stato_soglia1 = "|LightGreen";
                testo_soglia2 = ">=" + valore_soglia2.ToString();
                stato_soglia2 = "|LightGreen";
                testo_soglia3 = ">=" + valore_soglia3.ToString();
                stato_soglia3 = "|LightGreen";
                testo_soglia4 = ">=" + valore_soglia4.ToString();
                stato_soglia4 = "|LightGreen";
                testo_soglia5 = ">=" + valore_soglia5.ToString() + " (" + compenso + ")";
                stato_soglia5 = (valore_soglia5 == 0M) ? "|Red|" : (totale_punti.ToString() + "|LightGreen");
            }
            // If no branch matched, soglia stays 0 and compenso stays empty, so premio and
            // premio_medio both remain 0.
            decimal premio_medio = 0M;
            decimal premio = 0M;
            // An empty reward and "0" both yield no prize. premio_medio is the prize per point: a
            // reward of 300 for 150 points gives 2. Zero points give 0 rather than a division by
            // zero.
            if (!compenso.Equals("") && !compenso.Equals("0"))
            {
                premio = Convert.ToDecimal(compenso);
                premio_medio = (totale_punti == 0M) ? 0M : (premio / totale_punti);
            }
            // Single quotes are doubled so the company name stays a valid literal in the DataTable
            // filter expression.
            DataRow[] righe_bonus = this.dt_bonus_calcolati.Select("id_bonus=1 and ragione_sociale='" + azienda.Replace("'", "''") + "'");
            // When an id_bonus 1 row already exists for the company, its id_elaborazione replaces
            // the by-ref value and its totale_calcolato is used as a percentage of the reward. A
            // reward of 300 with 50 gives a prize of 150, and at 150 points premio_medio becomes
            // 1. Only the first matching row is used.
            if (righe_bonus.Length != 0)
            {
                id_elaborazione = righe_bonus[0]["id_elaborazione"]?.ToString() ?? "";
                decimal percentuale = Convert.ToDecimal(righe_bonus[0]["totale_calcolato"]);
                // Here compenso "0" parses to 0, so tier 0 still pays nothing after scaling.
                premio = compenso.Equals("") ? 0M : Convert.ToDecimal(compenso);
                premio = (premio * percentuale) / 100M;
                premio_medio = (totale_punti == 0M) ? 0M : (premio / totale_punti);
            }
            // The result row mixes numbers and preformatted text. totaleattivati, attivazioni and
            // proiezione carry the points, and attivazioni_percompenso carries the raw activation
            // count. The money columns use the current culture's currency format with two
            // decimals.
            DataRow riga_risultato = dt_risultati.NewRow();
            riga_risultato["id_elaborazione"] = id_elaborazione;
            riga_risultato["idtarget"] = id_target;
            riga_risultato["pista"] = titolo;
            riga_risultato["totaleattivati"] = totale_punti;
            riga_risultato["proiezione"] = totale_punti.ToString("N2");
            riga_risultato["soglia"] = soglia;
            riga_risultato["premio"] = premio.ToString("C2");
            // totalebase is a fixed text and is not derived from any total.
            riga_risultato["totalebase"] = "0,00 €";
            riga_risultato["premiomedio"] = premio_medio.ToString("C2");
            riga_risultato["totalepista"] = premio.ToString("C2");
            riga_risultato["totalepista_number"] = premio;
            riga_risultato["id_padre"] = "";
            riga_risultato["attivazioni"] = totale_punti;
            riga_risultato["attivazioni_percompenso"] = totale_attivazioni;
            riga_risultato["soglia1"] = testo_soglia1;
            riga_risultato["attsoglia1"] = stato_soglia1;
            riga_risultato["soglia2"] = testo_soglia2;
            riga_risultato["attsoglia2"] = stato_soglia2;
            riga_risultato["soglia3"] = testo_soglia3;
            riga_risultato["attsoglia3"] = stato_soglia3;
            riga_risultato["soglia4"] = testo_soglia4;
            riga_risultato["attsoglia4"] = stato_soglia4;
            riga_risultato["soglia5"] = testo_soglia5;
            riga_risultato["attsoglia5"] = stato_soglia5;
            riga_risultato["idcentro"] = 0;
            dt_risultati.Rows.Add(riga_risultato);
            // The outcome is stored under id_bonus 1 with the final prize as totale_calcolato, so
            // later lookups in dt_bonus_calcolati for this company find it.
            DataRow riga_bonus_calcolato = dt_bonus_calcolati.NewRow();
            riga_bonus_calcolato["id_bonus"] = "1";
            riga_bonus_calcolato["ragione_sociale"] = azienda ?? "";
            riga_bonus_calcolato["negozio"] = "";
            riga_bonus_calcolato["soglia"] = soglia;
            riga_bonus_calcolato["totale_calcolato"] = premio;
            riga_bonus_calcolato["id_elaborazione"] = id_elaborazione;
            dt_bonus_calcolati.Rows.Add(riga_bonus_calcolato);
        }

        /// <summary>
        /// Works like the points bonus but ranks the company by its plain count of activations.
        /// Only sum(totale) is accumulated, and comparisons and labels use that integer count. It
        /// always ends with an elaboration id: it reuses the id of any row already recorded in
        /// dt_bonus_calcolati for the company, or inserts a new target_elaborazione row and takes
        /// its generated key. The prize is the tier's reward with no percentage scaling, and the
        /// outcome is recorded under id_bonus 4.
        /// </summary>
        private void calcolo_bonus_boosdevicesiot(MySqlConnection connessione, string id_target, DataTable elenco_negozi_target, DataTable dt_risultati, DataRow riga_bonus, ref string id_elaborazione, bool proiezione)
        {
            MySqlCommand command = connessione.CreateCommand();
            string titolo = riga_bonus["titolo"]?.ToString() ?? "";
            string configurazione = riga_bonus["configurazione"]?.ToString() ?? "";
            string s1 = riga_bonus["s1"]?.ToString() ?? "";
            string s2 = riga_bonus["s2"]?.ToString() ?? "";
            string s3 = riga_bonus["s3"]?.ToString() ?? "";
            string s4 = riga_bonus["s4"]?.ToString() ?? "";
            string s5 = riga_bonus["s5"]?.ToString() ?? "";
            string c1 = riga_bonus["c1"]?.ToString() ?? "";
            string c2 = riga_bonus["c2"]?.ToString() ?? "";
            string c3 = riga_bonus["c3"]?.ToString() ?? "";
            string c4 = riga_bonus["c4"]?.ToString() ?? "";
            string c5 = riga_bonus["c5"]?.ToString() ?? "";
            string azienda = riga_bonus["azienda"]?.ToString() ?? "";
            string numcodice = riga_bonus["numcodice"]?.ToString() ?? "";
            int soglia = 0;
            string compenso = "";
            // Uses the same ';' and '&' configuration format as the points bonus, with empty
            // pieces skipped.
            string[] gruppi_configurazione = configurazione.Split(new char[] { ';' });
            int totale_attivazioni = 0;
            foreach (string gruppo in gruppi_configurazione)
            {
                if (!gruppo.Equals(""))
                {
                    string[] id_gruppi = gruppo.Split(new char[] { '&' });
                    for (int i = 0; i < id_gruppi.Length; i++)
                    {
                        if (!id_gruppi[i].Equals(""))
                        {
                            string query = "";
                            if (!proiezione)
                            {
                                // replace turns a comma decimal separator in valenza into a dot
                                // before the multiplication in the database.
                                query = "SELECT sum(totale*replace(valenza,',','.')) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste as t where (t.idgruppo=@idgruppo or t.id_gruppo_padre=@idgruppo) and t.azienda=@azienda group by id_elaborazione";
                            }
                            else
                            {
                                query = "SELECT sum(totale*replace(valenza,',','.')) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste_proiezione as t where (t.idgruppo=@idgruppo or t.id_gruppo_padre=@idgruppo) and t.azienda=@azienda group by id_elaborazione";
                            }
                            command.CommandText = query;
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@idgruppo", id_gruppi[i]);
                            command.Parameters.AddWithValue("@azienda", azienda);
                            MySqlDataReader reader = command.ExecuteReader();
                            while (reader.Read())
                            {
                                // Each row's sum is converted with Convert.ToInt32, which throws
                                // if a sum falls outside the Int32 range; NULL counts as zero.
                                totale_attivazioni += Convert.IsDBNull(reader["totale_attivazioni"]) ? 0 : Convert.ToInt32(reader["totale_attivazioni"]);
                            }
                            // The reader is closed before the next group's query, since only one
                            // reader can be open on the connection.
                            reader.Close();
                        }
                    }
                }
            }
            // Parsing rules match the points bonus: an empty s1 zeroes all five thresholds, and an
            // empty s2–s5 disables only that tier.
            decimal valore_soglia1 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s1.Equals("") ? "0" : s1);
            decimal valore_soglia2 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s2.Equals("") ? "0" : s2);
            decimal valore_soglia3 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s3.Equals("") ? "0" : s3);
            decimal valore_soglia4 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s4.Equals("") ? "0" : s4);
            decimal valore_soglia5 = s1.Equals("") ? Convert.ToDecimal(0) : Convert.ToDecimal(s5.Equals("") ? "0" : s5);
            string testo_soglia1 = "";
            string testo_soglia2 = "";
            string testo_soglia3 = "";
            string testo_soglia4 = "";
            string testo_soglia5 = "";
            string stato_soglia1 = "";
            string stato_soglia2 = "";
            string stato_soglia3 = "";
            string stato_soglia4 = "";
            string stato_soglia5 = "";
            // The count is cast to decimal for comparison with the decimal thresholds. With
            // thresholds 10/20/30 and 25 activations, the tier 2 branch wins: stato_soglia2
            // becomes "25|Yellow", threshold 1 is LightGreen and threshold 3 is Red.
            if (((decimal)totale_attivazioni < valore_soglia1) || (valore_soglia1 == 0M))
            {
                soglia = 0;
                compenso = "0";
                if (valore_soglia1 > 0M)
                {
                    testo_soglia1 = ">=" + valore_soglia1.ToString();
                    stato_soglia1 = "|Red";
                }
                if (valore_soglia2 > 0M)
                {
                    testo_soglia2 = ">=" + valore_soglia2.ToString();
                    stato_soglia2 = "|Red";
                }
                if (valore_soglia3 > 0M)
                {
                    testo_soglia3 = ">=" + valore_soglia3.ToString();
                    stato_soglia3 = "|Red";
                }
                if (valore_soglia4 > 0M)
                {
                    testo_soglia4 = ">=" + valore_soglia4.ToString();
                    stato_soglia4 = "|Red";
                }
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if (((decimal)totale_attivazioni >= valore_soglia1) && ((valore_soglia2 == 0M) || ((decimal)totale_attivazioni < valore_soglia2)))
            {
                soglia = 1;
                compenso = c1;
                testo_soglia1 = ">=" + valore_soglia1.ToString() + " (" + compenso + ")";
                stato_soglia1 = (valore_soglia1 == 0M) ? "|Red|" : (totale_attivazioni.ToString() + "|Yellow");
                if (valore_soglia2 > 0M)
                {
                    testo_soglia2 = ">=" + valore_soglia2.ToString();
                    stato_soglia2 = "|Red";
                }
                if (valore_soglia3 > 0M)
                {
                    testo_soglia3 = ">=" + valore_soglia3.ToString();
                    stato_soglia3 = "|Red";
                }
                if (valore_soglia4 > 0M)
                {
                    testo_soglia4 = ">=" + valore_soglia4.ToString();
                    stato_soglia4 = "|Red";
                }
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if (((decimal)totale_attivazioni >= valore_soglia2) && ((valore_soglia3 == 0M) || ((decimal)totale_attivazioni < valore_soglia3)))
            {
                soglia = 2;
                compenso = c2;
                testo_soglia1 = ">=" + valore_soglia1.ToString();
                stato_soglia1 = "|LightGreen";
                testo_soglia2 = ">=" + valore_soglia2.ToString() + " (" + compenso + ")";
                stato_soglia2 = (valore_soglia2 == 0M) ? "|Red|" : (totale_attivazioni.ToString() + "|Yellow");
                if (valore_soglia3 > 0M)
                {
                    testo_soglia3 = ">=" + valore_soglia3.ToString();
                    stato_soglia3 = "|Red";
                }
                if (valore_soglia4 > 0M)
                {
                    testo_soglia4 = ">=" + valore_soglia4.ToString();
                    stato_soglia4 = "|Red";
                }
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if (((decimal)totale_attivazioni >= valore_soglia3) && ((valore_soglia4 == 0M) || ((decimal)totale_attivazioni < valore_soglia4)))
            {
                soglia = 3;
                compenso = c3;
                testo_soglia1 = ">=" + valore_soglia1.ToString();
                stato_soglia1 = "|LightGreen";
                testo_soglia2 = ">=" + valore_soglia2.ToString();
                stato_soglia2 = "|LightGreen";
                testo_soglia3 = ">=" + valore_soglia3.ToString() + " (" + compenso + ")";
                stato_soglia3 = (valore_soglia3 == 0M) ? "|Red|" : (totale_attivazioni.ToString() + "|Yellow");
                if (valore_soglia4 > 0M)
                {
                    testo_soglia4 = ">=" + valore_soglia4.ToString();
                    stato_soglia4 = "|Red";
                }
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if (((decimal)totale_attivazioni >= valore_soglia4) && ((valore_soglia5 == 0M) || ((decimal)totale_attivazioni < valore_soglia5)))
            {
                soglia = 4;
                compenso = c4;
                testo_soglia1 = ">=" + valore_soglia1.ToString();
                stato_soglia1 = "|LightGreen";
                testo_soglia2 = ">=" + valore_soglia2.ToString();
                stato_soglia2 = "|LightGreen";
                testo_soglia3 = ">=" + valore_soglia3.ToString();
                stato_soglia3 = "|LightGreen";
                testo_soglia4 = ">=" + valore_soglia4.ToString() + " (" + compenso + ")";
                stato_soglia4 = (valore_soglia4 == 0M) ? "|Red|" : (totale_attivazioni.ToString() + "|Yellow");
                if (valore_soglia5 > 0M)
                {
                    testo_soglia5 = ">=" + valore_soglia5.ToString();
                    stato_soglia5 = "|Red";
                }
            }
            else if ((decimal)totale_attivazioni >= valore_soglia5)
            {
                // As in the points bonus, the top tier shows its own state in LightGreen rather
                // than Yellow.
                soglia = 5;
                compenso = c5;
                testo_soglia1 = ">=" + valore_soglia1.ToString();
                stato_soglia1 = "|LightGreen";
                testo_soglia2 = ">=" + valore_soglia2.ToString();
                stato_soglia2 = "|LightGreen";
                testo_soglia3 = ">=" + valore_soglia3.ToString();
                stato_soglia3 = "|LightGreen";
                testo_soglia4 = ">=" + valore_soglia4.ToString();
                stato_soglia4 = "|LightGreen";
                testo_soglia5 = ">=" + valore_soglia5.ToString() + " (" + compenso + ")";
                stato_soglia5 = (valore_soglia5 == 0M) ? "|Red|" : (totale_attivazioni.ToString() + "|LightGreen");
            }
            decimal premio_medio = 0M;
            decimal premio = 0M;
            if (!compenso.Equals("") && !compenso.Equals("0"))
            {
                premio = Convert.ToDecimal(compenso);
                // premio_medio is the prize per activation; zero activations give 0 instead of a
                // division by zero.
                premio_medio = (totale_attivazioni == 0) ? 0M : (premio / (decimal)totale_attivazioni);
            }
            // Unlike the points bonus, this lookup matches a row of any id_bonus for the company.
            // The elaboration id from the first bonus recorded for a company is therefore shared
            // by later ones, and no percentage is applied.
            DataRow[] righe_bonus = this.dt_bonus_calcolati.Select("ragione_sociale='" + azienda.Replace("'", "''") + "'");
            if (righe_bonus.Length != 0)
            {
                id_elaborazione = righe_bonus[0]["id_elaborazione"]?.ToString() ?? "";
            }
            else
            {
                // Without an earlier row, a new target_elaborazione row is inserted with bonus set
                // to 1 and the target id as id_premio. The trailing select last_insert_id() in the
                // same command makes ExecuteScalar return the generated key as text; a null scalar
                // leaves the id empty.
                command.CommandText = "insert into target_elaborazione(ultima_elaborazione,azienda,id_premio,bonus) values(now(),@azienda,@id_premio,1);select last_insert_id();";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@azienda", azienda);
                command.Parameters.AddWithValue("@id_premio", id_target);
                id_elaborazione = command.ExecuteScalar()?.ToString() ?? "";
            }
            // Every count column in this row holds the activation count, because this bonus has no
            // separate points figure.
            DataRow riga_risultato = dt_risultati.NewRow();
            riga_risultato["id_elaborazione"] = id_elaborazione;
            riga_risultato["idtarget"] = id_target;
            riga_risultato["pista"] = titolo;
            riga_risultato["totaleattivati"] = totale_attivazioni;
            riga_risultato["proiezione"] = totale_attivazioni.ToString("N2");
            riga_risultato["soglia"] = soglia;
            riga_risultato["premio"] = premio.ToString("C2");
            riga_risultato["totalebase"] = "0,00 €";
            riga_risultato["premiomedio"] = premio_medio.ToString("C2");
            riga_risultato["totalepista"] = premio.ToString("C2");
            riga_risultato["totalepista_number"] = premio;
            riga_risultato["id_padre"] = "";
            riga_risultato["attivazioni"] = totale_attivazioni;
            riga_risultato["attivazioni_percompenso"] = totale_attivazioni;
            riga_risultato["soglia1"] = testo_soglia1;
            riga_risultato["attsoglia1"] = stato_soglia1;
            riga_risultato["soglia2"] = testo_soglia2;
            riga_risultato["attsoglia2"] = stato_soglia2;
            riga_risultato["soglia3"] = testo_soglia3;
            riga_risultato["attsoglia3"] = stato_soglia3;
            riga_risultato["soglia4"] = testo_soglia4;
            riga_risultato["attsoglia4"] = stato_soglia4;
            riga_risultato["soglia5"] = testo_soglia5;
            riga_risultato["attsoglia5"] = stato_soglia5;
            riga_risultato["idcentro"] = 0;
            dt_risultati.Rows.Add(riga_risultato);
            // The outcome is recorded under id_bonus 4. Because the lookup above ignores id_bonus,
            // any later call for the same company reuses this id_elaborazione instead of inserting
            // another row.
            DataRow riga_bonus_calcolato = dt_bonus_calcolati.NewRow();
            riga_bonus_calcolato["id_bonus"] = "4";
            riga_bonus_calcolato["ragione_sociale"] = azienda ?? "";
            riga_bonus_calcolato["negozio"] = "";
            riga_bonus_calcolato["soglia"] = soglia;
            riga_bonus_calcolato["totale_calcolato"] = premio;
            riga_bonus_calcolato["id_elaborazione"] = id_elaborazione;
            dt_bonus_calcolati.Rows.Add(riga_bonus_calcolato);
        }

        /// <summary>
        /// Recalculates one target for a date range. It stores the caller's label and company in
        /// fields and loads the company list. Then, for each premi row with this id and target=1,
        /// it narrows the shops to those whose own database shows the target as visible, builds
        /// track totals through the target helper, and passes them to elabora_target. The label
        /// passed by reference is updated with the company being processed.
        /// </summary>
        public void avvia_elaborazione_manuale(string Azien_selezionata, string dal, string al, DataTable dt_pdv, string id_Target_selezionato, ref int progress_percentage, ref Label label)
        {
            this.label_descrizione = label;
            this.azienda_selezionata = Azien_selezionata;
            DataTable dt_aziende = new DataTable();
            // The company list is used only when a company is selected, to build the single-row
            // company table for threshold type A.
            operatori obj_operatori = new operatori(this.ip_server, null, null);
            dt_aziende = obj_operatori.caricaDtAziende();
            this.elenco_negozi = dt_pdv;
            // The target helper receives elenco_negozi_tutti for both of its shop-list arguments.
            this.obj_tar = new target(this.ip_server, this.elenco_negozi_tutti, this.elenco_negozi_tutti);
            MySqlConnection connection = new Connessione().connect_master(this.ip_server);
            try
            {
            string cmdText = "select vendita_altripdv from configurazioni";
            MySqlCommand command = connection.CreateCommand();
            command.CommandText = cmdText;
            MySqlDataReader reader = command.ExecuteReader();
            // Each row overwrites the flag, so with several configuration rows the last one wins.
            // Only the text "1" sets it to true, and NULL leaves it false.
            while (reader.Read())
            {
                this.vendita_altri_pdv = ((Convert.IsDBNull(reader["vendita_altripdv"]) ? 0 : Convert.ToString(reader["vendita_altripdv"]).Equals("1") ? 1 : 0) != 0);
            }
            reader.Close();
            cmdText = "select * from premi where target=1 and id=@id";
            DataTable dt_premi = new DataTable();
            // The adapter runs on the same connection; the reader above must already be closed for
            // another command to execute on it.
            MySqlDataAdapter adapter = new MySqlDataAdapter(cmdText, connection);
            adapter.SelectCommand.Parameters.AddWithValue("@id", id_Target_selezionato);
            adapter.Fill(dt_premi);
            foreach (DataRow riga_premio in dt_premi.Rows)
            {
                // The opening-day table is emptied before each premi row, so the table passed to
                // the totals helper starts empty.
                this.elenconegozio_congiorniapertura_new.Rows.Clear();
                string tipo_soglia = riga_premio["tipo_soglia"]?.ToString() ?? "";
                this.tiposoglia_selezionata = tipo_soglia;
                this.id_target_selezionato = id_Target_selezionato;
                this.dal_target_selezionato = dal;
                this.al_target_selezionato = al;
                // The shop list is copied so the visibility column added next does not change
                // elenco_negozi while it is being checked. A row gets "1" in that column only if
                // its shop's database shows the target as visible.
                DataTable negozi = this.elenco_negozi.Copy();
                negozi.Columns.Add("MANTENERE");
                foreach (DataRow riga_negozio in negozi.Rows)
                {
                    string nomedb = riga_negozio["nomedb"]?.ToString() ?? "";
                    // Each shop keeps its own database, named by nomedb. Backticks in the name are
                    // doubled so it stays a single quoted identifier.
                    cmdText = "select visibile from `" + nomedb.Replace("`", "``") + "`.premi where id=@id";
                    command.CommandText = cmdText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@id", id_Target_selezionato);
                    reader = command.ExecuteReader();
                    bool visibile = false;
                    while (reader.Read())
                    {
                        // Only the exact text "SI" makes the target visible. NULL reads as "NO",
                        // and if several rows match, the last one decides.
                        string valore_visibile = Convert.IsDBNull(reader["visibile"]) ? "NO" : Convert.ToString(reader["visibile"]);
                        visibile = valore_visibile.Equals("SI");
                    }
                    reader.Close();
                    if (visibile)
                    {
                        // DataTable column lookup falls back to a case-insensitive match, so
                        // "mantenere" reaches the MANTENERE column added above.
                        riga_negozio["mantenere"] = "1";
                    }
                }
                // If no shop is visible, the list becomes an empty table with the same columns, because
                // CopyToDataTable cannot be called on an empty selection.
                negozi = (negozi.Select("mantenere='1'").Length != 0) ? negozi.Select("mantenere='1'").CopyToDataTable<DataRow>() : negozi.Clone();
                // elenco_negozi is replaced by the filtered list, so a further premi row in this
                // loop filters from this result rather than from dt_pdv.
                this.elenco_negozi = negozi;
                // Threshold type "A" works per company: totals are built once for all visible
                // shops, then split by company and passed to elabora_target one company at a time.
                if (tipo_soglia.Equals("A"))
                {
                    DataTable aziende = new DataTable();
                    // With no company selected, every distinct company among the visible shops is
                    // processed. Otherwise only the selected one, taken from dt_aziende, is
                    // processed; CopyToDataTable throws if that company is not in the list.
                    if (this.azienda_selezionata.Equals(""))
                    {
                        aziende = negozi.DefaultView.ToTable(true, new string[] { "azienda" });
                    }
                    else
                    {
                        aziende = dt_aziende.Select("azienda='" + this.azienda_selezionata.Replace("'", "''") + "'").CopyToDataTable<DataRow>();
                    }
                    this.totali_piste_azienda = this.obj_tar.dammi_elaborazione_pista_target(this.id_target_selezionato, this.elenco_negozi, this.dal_target_selezionato, this.al_target_selezionato, this.elenco_negozi_tutti, this.vendita_altri_pdv, this.elenconegozio_congiorniapertura_new, ref this.elencovendite_altropdv);
                    // ds_risultati is replaced by a new, empty DataSet before the companies are
                    // processed.
                    this.ds_risultati = new DataSet();
                    foreach (DataRow riga_azienda in aziende.Rows)
                    {
                        // azienda_selezionata is overwritten with each company and passed by
                        // reference to elabora_target, so after the loop it holds whatever the
                        // last call left there.
                        this.azienda_selezionata = riga_azienda["azienda"]?.ToString() ?? "";
                        label.Text = "ELABORAZIONE AZIENDA " + this.azienda_selezionata;
                        DataRow[] righe_azienda = this.totali_piste_azienda.Select("azienda='" + this.azienda_selezionata.Replace("'", "''") + "'");
                        // A company with no totals reuses the previous totali_piste table with its
                        // rows removed, so it keeps the earlier columns.
                        if (righe_azienda.Length != 0)
                        {
                            this.totali_piste = righe_azienda.CopyToDataTable<DataRow>();
                        }
                        else
                        {
                            this.totali_piste.Rows.Clear();
                        }
                        // Tables are named after the company. Adding a second table with the same
                        // name to ds_totalipiste throws, so each company can be added only once
                        // while that DataSet is kept.
                        this.totali_piste.TableName = this.azienda_selezionata;
                        // A fresh copy is added because a DataTable can belong to only one
                        // DataSet, and totali_piste is reused for the next company.
                        DataTable copia_piste = new DataTable();
                        copia_piste = this.totali_piste.Clone();
                        foreach (DataRow riga_pista in this.totali_piste.Rows)
                        {
                            copia_piste.ImportRow(riga_pista);
                        }
                        this.ds_totalipiste.Tables.Add(copia_piste);
                        this.elabora_target(this.id_target_selezionato, this.dal_target_selezionato, this.al_target_selezionato, this.tiposoglia_selezionata, this.vendita_altri_pdv, ref this.azienda_selezionata);
                    }
                }
                else
                {
                    // Other threshold types process all visible shops together. The totals table
                    // goes directly into ds_totalipiste, and elabora_target receives an empty
                    // company through a local variable, so that call cannot change the
                    // azienda_selezionata field.
                    this.totali_piste = this.obj_tar.dammi_elaborazione_pista_target(this.id_target_selezionato, this.elenco_negozi, this.dal_target_selezionato, this.al_target_selezionato, this.elenco_negozi_tutti, this.vendita_altri_pdv, this.elenconegozio_congiorniapertura_new, ref this.elencovendite_altropdv);
                    this.ds_totalipiste.Tables.Add(this.totali_piste);
                    string azienda_selezionata = "";
                    this.elabora_target(this.id_target_selezionato, this.dal_target_selezionato, this.al_target_selezionato, this.tiposoglia_selezionata, this.vendita_altri_pdv, ref azienda_selezionata);
                }
                // carica_attivazioni_constati runs once per premi row, after the elaboration for
                // that row has finished.
                this.carica_attivazioni_constati();
            }
            }
            finally
            {
                // Closing in finally releases the master connection even when a query or an
                // elaboration step throws.
                connection.Close();
            }
        }
    }
}
