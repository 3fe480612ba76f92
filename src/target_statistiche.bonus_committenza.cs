/*
 * Computes a commission bonus for one company and one target in two variants that share the same
 * tier ladder. Each method reads its settings from riga_bonus: the title, a configuration string,
 * five threshold strings s1..s5 and five tier values c1..c5. It sums weighted points with MySQL,
 * places the sum in a tier from 0 to 5 and builds a label and a state string for each tier. It
 * then makes sure an id_elaborazione exists, inserting a target_elaborazione row when the id is
 * empty, and hands the id back through the ref parameter. Each method appends one row to
 * dt_risultati and one to the class's dt_bonus_calcolati table; the regressive variant also reads
 * that table to reuse an id already recorded for the same company.
 */
using System;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Windows.Forms;

namespace AlraLix
{
    public partial class target_statistiche
    {
		/// <summary>
		/// Regressive variant: it sums every row for the company and this target id and pays the
		/// tier value per point, so the prize is the tier value times the total points. The
		/// connection must be open. riga_bonus must carry every column read below, and both result
		/// tables must have the columns written at the end, or the DataRow indexer throws
		/// ArgumentException.
		/// </summary>
		private void calcolo_bonus_committenzaregressivo_galrotro(
             MySqlConnection connessione, string id_target, DataTable elenco_negozi_target,
             DataTable dt_risultati, DataRow riga_bonus, ref string id_elaborazione, Boolean proiezione = false)
        {
            MySqlCommand cmdMy = connessione.CreateCommand();
            // The ?. and ?? only catch a null reference. A DBNull field turns into an empty string
            // through ToString, so a NULL column and an empty field both read as "".
            string pista = riga_bonus["titolo"]?.ToString() ?? "";
            string configurazione = riga_bonus["configurazione"]?.ToString() ?? "";
            // soglie/choise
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
            // soglia ends up as the reached tier, from 0 to 5; valori holds that tier's value
            // text, and "0" or "" means no prize.
            int soglia = 0;
            string valori = "";
            string[] elenco_gruppi = configurazione.Split(';');
            // totalegenerale is the weighted point sum that the thresholds are tested against.
            // attivazioni_percompenso is the plain activation count, and it is only reported.
            decimal totalegenerale = 0;
            int attivazioni_percompenso = 0;
            // valenza is text that may use a decimal comma, so replace turns the comma into a dot
            // before MySQL multiplies. totpunti is the weighted sum and totale_attivazioni the raw
            // count. Grouping by id_premio while filtering on a single id_premio gives at most one
            // row.
            string sqlCommand = "SELECT sum(totale*replace(valenza,',','.')) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste as t " +
                                  "  where t.azienda=@azienda" +
                                  "  and t.id_premio=@id_target" +
                                  " group by t.id_premio"
                                  ;
            cmdMy.CommandText = sqlCommand;
            // The one command object is reused for the select and the optional insert, so its
            // parameters are cleared before each use.
            cmdMy.Parameters.Clear();
            cmdMy.Parameters.AddWithValue("@azienda", azienda);
            cmdMy.Parameters.AddWithValue("@id_target", id_target);
            MySqlDataReader dr = cmdMy.ExecuteReader();
            // With no matching rows there are no groups and the loop never runs, so both totals
            // stay zero. The DBNull checks cover a group whose summed columns are all NULL.
            while (dr.Read())
            {
                totalegenerale += (Convert.IsDBNull(dr["totpunti"]) ? 0 : Convert.ToDecimal(dr["totpunti"]));
                // The SUM comes back as a decimal, so Convert.ToInt32 rounds it and throws
                // OverflowException if it exceeds the int range.
                attivazioni_percompenso += (Convert.IsDBNull(dr["totale_attivazioni"]) ? 0 : Convert.ToInt32(dr["totale_attivazioni"]));
            }
            // The reader must be closed before the command runs again, because the connection
            // allows one open reader at a time.
            dr.Close();
            // Thresholds are parsed with the current culture's decimal separator, and non-numeric
            // text throws FormatException. If s1 is empty, all five thresholds become zero
            // whatever s2..s5 hold. An empty later field on its own becomes zero, which marks that
            // tier as unused.
            decimal soglia1 = s1.Equals("") ? 0 : Convert.ToDecimal(s1.Equals("") ? "0" : s1);
            decimal soglia2 = s1.Equals("") ? 0 : Convert.ToDecimal(s2.Equals("") ? "0" : s2);
            decimal soglia3 = s1.Equals("") ? 0 : Convert.ToDecimal(s3.Equals("") ? "0" : s3);
            decimal soglia4 = s1.Equals("") ? 0 : Convert.ToDecimal(s4.Equals("") ? "0" : s4);
            decimal soglia5 = s1.Equals("") ? 0 : Convert.ToDecimal(s5.Equals("") ? "0" : s5);
            // j1..j5 hold the label shown for each tier. jb1..jb5 hold its state as the total or
            // nothing, then a bar, then a colour name. Tiers with a zero threshold that are not
            // reached keep empty strings.
            string j1 = "";
            string j2 = "";
            string j3 = "";
            string j4 = "";
            string j5 = "";
            string jb1 = "";
            string jb2 = "";
            string jb3 = "";
            string jb4 = "";
            string jb5 = "";
            

            // soglie/choise
            if (totalegenerale < soglia1 || soglia1 == 0)
            {
                soglia = 0;
                valori = "0";
                if (soglia1 > 0) { 
                    j1 = ">=" + soglia1.ToString();
                    jb1 = "|Red";
                }
                if (soglia2 > 0) { 
                    j2 = ">=" + soglia2.ToString();
                    jb2 = "|Red";
                }
                if (soglia3 > 0) { 
                    j3 = ">=" + soglia3.ToString();
                    jb3 = "|Red";
                }
                if (soglia4 > 0) { 
                    j4 = ">=" + soglia4.ToString();
                    jb4 = "|Red";
                }
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                }
            }
            else if(totalegenerale >= soglia1 && (soglia2==0 || totalegenerale < soglia2))
            {
                soglia = 1;
                valori = c1;
                // The reached tier's label appends its value in brackets. Its state puts the total
                // before the bar, followed by Yellow.
                j1 = ">=" + soglia1.ToString() + " (" + valori + ")";
                jb1 = (soglia1==0 ? "|Red|" : totalegenerale.ToString() + "|Yellow");
                // Higher tiers that have a threshold are still shown as not reached, in red.
                if (soglia2 > 0) { 
                    j2 = ">=" + soglia2.ToString();
                    jb2 = "|Red";
                }
                if (soglia3 > 0) { 
                    j3 = ">=" + soglia3.ToString();
                    jb3 = "|Red";
                }
                if (soglia4 > 0) { 
                    j4 = ">=" + soglia4.ToString();
                    jb4 = "|Red";
                }
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                }
            }
            else if (totalegenerale >= soglia2 && (soglia3==0 || totalegenerale < soglia3))
            {
                soglia = 2;
                valori = c2;
                // Tiers below the reached one are shown as passed in LightGreen, with no total
                // before the bar.
                j1 = ">=" + soglia1.ToString();
                jb1 = "|LightGreen";
                j2 = ">=" + soglia2.ToString() + " (" + valori + ")";
                jb2 = (soglia2 == 0 ? "|Red|" : totalegenerale.ToString() + "|Yellow");
                if (soglia3 > 0) { 
                    j3 = ">=" + soglia3.ToString();
                    jb3 = "|Red";
                }
                if (soglia4 > 0) { 
                    j4 = ">=" + soglia4.ToString();
                    jb4 = "|Red";
                }
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                }
            }
            else if (totalegenerale >= soglia3 && (soglia4==0 || totalegenerale < soglia4))
            {
                soglia = 3;
                valori = c3;
                j1 = ">=" + soglia1.ToString();
                jb1 = "|LightGreen";
                j2 = ">=" + soglia2.ToString();
                jb2 = "|LightGreen";
                j3 = ">=" + soglia3.ToString() + " (" + valori + ")";
                jb3 = (soglia3 == 0 ? "|Red|" : totalegenerale.ToString() + "|Yellow");
                if (soglia4 > 0) { 
                    j4 = ">=" + soglia4.ToString();
                    jb4 = "|Red";
                }
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                }
            }
            else if (totalegenerale >= soglia4 && (soglia5==0 || totalegenerale < soglia5))
            {
                soglia = 4;
                valori = c4;
                j1 = ">=" + soglia1.ToString();
                jb1 = "|LightGreen";
                j2 = ">=" + soglia2.ToString();
                jb2 = "|LightGreen";
                j3 = ">=" + soglia3.ToString();
                jb3 = "|LightGreen";
                j4 = ">=" + soglia4.ToString() + " (" + valori + ")";
                jb4 = (soglia4 == 0 ? "|Red|" : totalegenerale.ToString() + "|Yellow");
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                } 
            }
            else if (totalegenerale >= soglia5)
            {
                soglia = 5;
                valori = c5;
                j1 = ">=" + soglia1.ToString();
                jb1 = "|LightGreen";
                j2 = ">=" + soglia2.ToString();
                jb2 = "|LightGreen";
                j3 = ">=" + soglia3.ToString();
                jb3 = "|LightGreen";
                j4 = ">=" + soglia4.ToString();
                jb4 = "|LightGreen";
                j5 = ">=" + soglia5.ToString() + " (" + valori + ")";
                jb5 = (soglia5 == 0 ? "|Red|" : totalegenerale.ToString() + "|LightGreen");            
            }
            // calcolo premio medio
            decimal premio_punti = 0;
            decimal premiomedio = 0;
            // Regressive prize: the tier value is paid per point. Example: a tier value of 0.5 and
            // a total of 150 give premiomedio 0.5 and premio_punti 75. An empty or "0" value gives
            // no prize, and any other non-numeric text throws FormatException.
            if (!valori.Equals("") && !valori.Equals("0"))
            {
                premio_punti = Convert.ToDecimal(valori);
                premiomedio = premio_punti;
                premio_punti = premio_punti  * totalegenerale;
            }
            // id_elaborazione
            if (dt_bonus_calcolati.Rows.Count > 0) {
                DataRow[] elenco_totali_calcolati = dt_bonus_calcolati.Select("ragione_sociale='" + azienda.Replace("'", "''") + "' and id_bonus=1");
                if (elenco_totali_calcolati.Length > 0) {
                    id_elaborazione = elenco_totali_calcolati[0]["id_elaborazione"]?.ToString() ?? "";
                }
            }
            // With no id yet, a target_elaborazione row is inserted, stamped with now() and bonus
            // 1. The same command then returns last_insert_id(), the key just generated on this
            // connection. The ref parameter passes that key back to the caller.
            if (id_elaborazione.Equals("")) {
                cmdMy.CommandText = "insert into target_elaborazione(ultima_elaborazione,azienda,id_premio,bonus) " +
                                    "values(now(),@azienda,@id_target,1"
                                    + ");" +
                                    "select last_insert_id();";
                cmdMy.Parameters.Clear();
                cmdMy.Parameters.AddWithValue("@azienda", azienda);
                cmdMy.Parameters.AddWithValue("@id_target", id_target);
                id_elaborazione = cmdMy.ExecuteScalar()?.ToString() ?? "";
            }
            // The result row carries the total points both as a number and as N2 text, and the
            // prize as currency text formatted by C2 in the current culture. totalebase is fixed
            // text and idcentro is zero.
            DataRow myRow = dt_risultati.NewRow();
            myRow["id_elaborazione"] = id_elaborazione; // id_elaborazione
            myRow["idtarget"] = id_target;  // target/concorso
            myRow["pista"] = pista; // pista
            myRow["totaleattivati"] = totalegenerale; // attivazioni totali
            myRow["proiezione"] = totalegenerale.ToString("N2"); // attivazioni proiezioni
            myRow["soglia"] = soglia; // soglia cumulo progressiva-regressiva
            myRow["premio"] = premio_punti.ToString("C2"); // valore punti premio
            myRow["totalebase"] = "0,00 €"; // totale a premio base
            myRow["premiomedio"] = premiomedio.ToString("C2"); // premio medio punti
            myRow["totalepista"] = premio_punti.ToString("C2"); // totale premio punti pista
            myRow["totalepista_number"] = premio_punti; // totale premio punti pista in numero
            myRow["id_padre"] = ""; // id_padre
            myRow["attivazioni"] = totalegenerale; // attivazioni rilevate nelle tabelle....
            myRow["attivazioni_percompenso"] = attivazioni_percompenso; // attivazioni per calcolo premio (definitive)
            myRow["soglia1"] = j1; // valori soglia 1
            myRow["attsoglia1"] = jb1; // attivazioni soglia 1
            myRow["soglia2"] = j2; // valori soglia 2
            myRow["attsoglia2"] = jb2; // attivazioni soglia 2
            myRow["soglia3"] = j3; // valori soglia 3
            myRow["attsoglia3"] = jb3; // attivazioni soglia 3
            myRow["soglia4"] = j4; // valori soglia 4
            myRow["attsoglia4"] = jb4; // attivazioni soglia 4
            myRow["soglia5"] = j5; // valori soglia 5
            myRow["attsoglia5"] = jb5; // attivazioni soglia 5
            myRow["idcentro"] = 0; // id_centro reale !!!! fattibile solo con id_elaborazione
            dt_risultati.Rows.Add(myRow);
            // This dt_bonus_calcolati row stores the tier, prize and id for the company with an
            // empty negozio. It is what the lookup above finds on a later call for the same
            // company.
            DataRow myRow1 = dt_bonus_calcolati.NewRow();
            myRow1["id_bonus"] = "1"; // id_bonus
            myRow1["ragione_sociale"] = azienda ?? ""; // azienda
            myRow1["negozio"] = ""; // negozio
            myRow1["soglia"] = soglia; // totale competizione regressiva/progressiva
            myRow1["totale_calcolato"] = premio_punti; // totale punti
            myRow1["id_elaborazione"] = id_elaborazione; // id_elaborazione
            dt_bonus_calcolati.Rows.Add(myRow1);
        }

		/// <summary>
		/// Per-group variant: it sums points only for the group ids listed in configurazione and
		/// pays the tier value as a flat amount. When proiezione is true it reads the projection
		/// table instead. It does not consult dt_bonus_calcolati, so it inserts a new
		/// target_elaborazione row whenever the caller passes an empty id_elaborazione.
		/// </summary>
		private void calcolo_bonus_committenza_galrotro(
             MySqlConnection connessione, string id_target, DataTable elenco_negozi_target,
             DataTable dt_risultati, DataRow riga_bonus, ref string id_elaborazione, Boolean proiezione = false)
        {
            MySqlCommand cmdMy = connessione.CreateCommand();
            string pista = riga_bonus["titolo"]?.ToString() ?? "";
            string configurazione = riga_bonus["configurazione"]?.ToString() ?? "";
            // soglie/choise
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
            string valori = "";
            // configurazione holds blocks separated by ';', and each block holds group ids
            // separated by '&'. For example, "12&13;14" queries groups 12, 13 and 14 in turn.
            // Empty entries from doubled or trailing separators are skipped. A group id listed
            // twice is queried and added twice.
            string[] elenco_gruppi = configurazione.Split(';');
            decimal totalegenerale = 0;
            int attivazioni_percompenso = 0;
            foreach (string rigagruppo in elenco_gruppi)
            {
                if (!rigagruppo.Equals(""))
                {
                    string[] elenco_linee = rigagruppo.Split('&');
                    foreach (string numgruppo in elenco_linee)
                    {
                        if (!numgruppo.Equals(""))
                        {
                            // Each query matches this company's rows that belong to the group or
                            // whose parent group is that group. Results are grouped by
                            // id_elaborazione, so one row comes back per processing run and all of
                            // them are added to the totals.
                            string sqlCommand = "";
                            // proiezione only switches the source to
                            // target_elaborazione_totalipiste_proiezione; the filter and the sums
                            // stay the same.
                            if (!proiezione)
                                sqlCommand = "SELECT sum(totale*replace(valenza,',','.')) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste as t " +
                                                 "where (t.idgruppo=@numgruppo or t.id_gruppo_padre=@numgruppo) " +
                                                 "and t.azienda=@azienda group by id_elaborazione";
                            else
                                sqlCommand = "SELECT sum(totale*replace(valenza,',','.')) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste_proiezione as t " +
                                                 "where (t.idgruppo=@numgruppo or t.id_gruppo_padre=@numgruppo) " +
                                                 "and t.azienda=@azienda group by id_elaborazione";
                            cmdMy.CommandText = sqlCommand;
                            // Parameters are cleared and set again for each group because the same
                            // command runs once per group inside the loop.
                            cmdMy.Parameters.Clear();
                            cmdMy.Parameters.AddWithValue("@numgruppo", numgruppo);
                            cmdMy.Parameters.AddWithValue("@azienda", azienda);
                            MySqlDataReader dr = cmdMy.ExecuteReader();
                            while (dr.Read())
                            {
                                totalegenerale += (Convert.IsDBNull(dr["totpunti"]) ? 0 : Convert.ToDecimal(dr["totpunti"]));
                                attivazioni_percompenso += (Convert.IsDBNull(dr["totale_attivazioni"]) ? 0 : Convert.ToInt32(dr["totale_attivazioni"]));
                            }
                            // The reader is closed before the next group's query, since only one
                            // reader can be open on the connection.
                            dr.Close();
                        }
                    }
                }
            }
            // The same parsing rule as in the regressive variant applies: an empty s1 zeroes all
            // five thresholds.
            decimal soglia1 = s1.Equals("") ? 0 : Convert.ToDecimal(s1.Equals("") ? "0" : s1);
            decimal soglia2 = s1.Equals("") ? 0 : Convert.ToDecimal(s2.Equals("") ? "0" : s2);
            decimal soglia3 = s1.Equals("") ? 0 : Convert.ToDecimal(s3.Equals("") ? "0" : s3);
            decimal soglia4 = s1.Equals("") ? 0 : Convert.ToDecimal(s4.Equals("") ? "0" : s4);
            decimal soglia5 = s1.Equals("") ? 0 : Convert.ToDecimal(s5.Equals("") ? "0" : s5);
            string j1 = "";
            string j2 = "";
            string j3 = "";
            string j4 = "";
            string j5 = "";
            string jb1 = "";
            string jb2 = "";
            string jb3 = "";
            string jb4 = "";
            string jb5 = "";
            

            // soglie/choise
            if (totalegenerale < soglia1 || soglia1 == 0)
            {
                soglia = 0;
                valori = "0";
                if (soglia1 > 0) { 
                    j1 = ">=" + soglia1.ToString();
                    jb1 = "|Red";
                }
                if (soglia2 > 0) { 
                    j2 = ">=" + soglia2.ToString();
                    jb2 = "|Red";
                }
                if (soglia3 > 0) { 
                    j3 = ">=" + soglia3.ToString();
                    jb3 = "|Red";
                }
                if (soglia4 > 0) { 
                    j4 = ">=" + soglia4.ToString();
                    jb4 = "|Red";
                }
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                }
            }
            else if(totalegenerale >= soglia1 && (soglia2==0 || totalegenerale < soglia2))
            {
                soglia = 1;
                valori = c1;
                j1 = ">=" + soglia1.ToString() + " (" + valori + ")";
                jb1 = (soglia1==0 ? "|Red|" : totalegenerale.ToString() + "|Yellow");
                if (soglia2 > 0) { 
                    j2 = ">=" + soglia2.ToString();
                    jb2 = "|Red";
                }
                if (soglia3 > 0) { 
                    j3 = ">=" + soglia3.ToString();
                    jb3 = "|Red";
                }
                if (soglia4 > 0) { 
                    j4 = ">=" + soglia4.ToString();
                    jb4 = "|Red";
                }
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                }
            }
            else if (totalegenerale >= soglia2 && (soglia3==0 || totalegenerale < soglia3))
            {
                soglia = 2;
                valori = c2;
                j1 = ">=" + soglia1.ToString();
                jb1 = "|LightGreen";
                j2 = ">=" + soglia2.ToString() + " (" + valori + ")";
                jb2 = (soglia2 == 0 ? "|Red|" : totalegenerale.ToString() + "|Yellow");
                if (soglia3 > 0) { 
                    j3 = ">=" + soglia3.ToString();
                    jb3 = "|Red";
                }
                if (soglia4 > 0) { 
                    j4 = ">=" + soglia4.ToString();
                    jb4 = "|Red";
                }
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                }
            }
            else if (totalegenerale >= soglia3 && (soglia4==0 || totalegenerale < soglia4))
            {
                soglia = 3;
                valori = c3;
                j1 = ">=" + soglia1.ToString();
                jb1 = "|LightGreen";
                j2 = ">=" + soglia2.ToString();
                jb2 = "|LightGreen";
                j3 = ">=" + soglia3.ToString() + " (" + valori + ")";
                jb3 = (soglia3 == 0 ? "|Red|" : totalegenerale.ToString() + "|Yellow");
                if (soglia4 > 0) { 
                    j4 = ">=" + soglia4.ToString();
                    jb4 = "|Red";
                }
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                }
            }
            else if (totalegenerale >= soglia4 && (soglia5==0 || totalegenerale < soglia5))
            {
                soglia = 4;
                valori = c4;
                j1 = ">=" + soglia1.ToString();
                jb1 = "|LightGreen";
                j2 = ">=" + soglia2.ToString();
                jb2 = "|LightGreen";
                j3 = ">=" + soglia3.ToString();
                jb3 = "|LightGreen";
                j4 = ">=" + soglia4.ToString() + " (" + valori + ")";
                jb4 = (soglia4 == 0 ? "|Red|" : totalegenerale.ToString() + "|Yellow");
                if (soglia5 > 0) { 
                    j5 = ">=" + soglia5.ToString();
                    jb5 = "|Red";
                } 
            }
            else if (totalegenerale >= soglia5)
            {
                soglia = 5;
                valori = c5;
                j1 = ">=" + soglia1.ToString();
                jb1 = "|LightGreen";
                j2 = ">=" + soglia2.ToString();
                jb2 = "|LightGreen";
                j3 = ">=" + soglia3.ToString();
                jb3 = "|LightGreen";
                j4 = ">=" + soglia4.ToString();
                jb4 = "|LightGreen";
                j5 = ">=" + soglia5.ToString() + " (" + valori + ")";
                jb5 = (soglia5 == 0 ? "|Red|" : totalegenerale.ToString() + "|LightGreen");            
            }
            // calcolo premio medio
            decimal premiomedio = 0;
            decimal premio_punti = 0;
            // Here the tier value is the prize itself, and premiomedio spreads it over the points.
            // Example: a tier value of 300 and a total of 150 give premio_punti 300 and
            // premiomedio 2. A zero total leaves premiomedio at zero instead of dividing by zero.
            if (!valori.Equals("") && !valori.Equals("0"))
            {
                premio_punti = Convert.ToDecimal(valori);
                premiomedio = totalegenerale == 0 ? 0 : premio_punti / totalegenerale;
            }
            // id_elaborazione
            if (id_elaborazione.Equals(""))
            {
                cmdMy.CommandText = "insert into target_elaborazione(ultima_elaborazione,azienda,id_premio,bonus) " +
                                    "values(now(),@azienda,@id_target,1"
                                    + ");" +
                                    "select last_insert_id();";
                cmdMy.Parameters.Clear();
                cmdMy.Parameters.AddWithValue("@azienda", azienda);
                cmdMy.Parameters.AddWithValue("@id_target", id_target);
                id_elaborazione = cmdMy.ExecuteScalar()?.ToString() ?? "";
            }
            // The result row has the same columns as in the regressive variant. Here premio and
            // totalepista both hold the flat tier value.
            DataRow myRow = dt_risultati.NewRow();
            myRow["id_elaborazione"] = id_elaborazione; // id_elaborazione
            myRow["idtarget"] = id_target;  // target/concorso
            myRow["pista"] = pista; // pista
            myRow["totaleattivati"] = totalegenerale; // attivazioni totali
            myRow["proiezione"] = totalegenerale.ToString("N2"); // attivazioni proiezioni
            myRow["soglia"] = soglia; // totale competizione regressiva/progressiva
            myRow["premio"] = premio_punti.ToString("C2"); // totale
            myRow["totalebase"] = "0,00 €"; // totale bonus
            myRow["premiomedio"] = premiomedio.ToString("C2"); // premio medio punti
            myRow["totalepista"] = premio_punti.ToString("C2"); // totale punti pista
            myRow["totalepista_number"] = premio_punti; // totale punti pista in numero
            myRow["id_padre"] = ""; // id_padre
            myRow["attivazioni"] = totalegenerale; // attivazioni rilevate nelle tabelle....
            myRow["attivazioni_percompenso"] = attivazioni_percompenso; // attivazioni per calcolo premio (definitive)
            myRow["soglia1"] = j1; // valori soglia 1
            myRow["attsoglia1"] = jb1; // attivazioni soglia 1
            myRow["soglia2"] = j2; // valori soglia 2
            myRow["attsoglia2"] = jb2; // attivazioni soglia 2
            myRow["soglia3"] = j3; // valori soglia 3
            myRow["attsoglia3"] = jb3; // attivazioni soglia 3
            myRow["soglia4"] = j4; // valori soglia 4
            myRow["attsoglia4"] = jb4; // attivazioni soglia 4
            myRow["soglia5"] = j5; // valori soglia 5
            myRow["attsoglia5"] = jb5; // attivazioni soglia 5
            myRow["idcentro"] = 0; // id_centro reale !!!! fattibile solo con id_elaborazione
            dt_risultati.Rows.Add(myRow);
            // This row has the same shape and bonus id as the regressive one, so the regressive
            // variant's lookup by company can also find ids recorded here.
            DataRow myRow1 = dt_bonus_calcolati.NewRow();
            myRow1["id_bonus"] = "1"; // id_bonus
            myRow1["ragione_sociale"] = azienda ?? ""; // azienda
            myRow1["negozio"] = ""; // negozio
            myRow1["soglia"] = soglia; // totale soglia progressiva/regressiva
            myRow1["totale_calcolato"] = premio_punti; // totale pisa
            myRow1["id_elaborazione"] = id_elaborazione; // id_elaborazione
            dt_bonus_calcolati.Rows.Add(myRow1);
        }
    }
}
