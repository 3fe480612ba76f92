/*
 * Computes two completeness bonuses for a target from per-track totals stored in MySQL, plus
 * threshold and percentage settings read from a bonus configuration row. The business variant
 * works out one company's level and prize. It stores them in dt_bonus_calcolati as an id_bonus=1
 * row. The galrotro variant then reads that row for the same company, so for a given azienda it
 * has to run after the business one. Without that row the galrotro variant adds nothing to
 * dt_risultati. Both switch between live and projection tables through the proiezione flag, and
 * both append one summary row followed by one row per evaluated track to dt_risultati.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Web.Services;
using MySql.Data.MySqlClient;

using System.Security.Cryptography.X509Certificates;

namespace AlraLix
{
    public partial class target_statistiche
    {
        /**************************************************
        * Galrotro Business
        * *************************************************
        */
        private void calcolo_bonus_completezza_galrotrobusiness(MySqlConnection connessione, string id_target,
                                                DataTable elenco_negozi_target, DataTable dt_risultati,
                                                DataRow riga_bonus, ref string id_elaborazione, Boolean proiezione)
        {
            // Calculates the completeness bonus for one company across up to three tracks: mobile,
            // fixed network and M2M solutions. It adds one summary row and one row per evaluated
            // track to dt_risultati, and one id_bonus=1 row to dt_bonus_calcolati, which
            // calcolo_bonus_completezza_galrotro later reads for the same company.
            int idcentro = 0;
            // Track labels are picked by the position of each non-empty group in configurazione.
            // Positions 4 and 5 get empty labels.
            string pista_mobile = "PISTA MOBILE";
            string pista_rete_fissa = "PISTA RETE FISSA";
            string pista_soluz_m2m = "PISTA SOLUZIONI/M2M";
            string pista_default1 = "";
            string pista_default2 = "";
            // Track rows are collected here and added only after the summary row, so in
            // dt_risultati the summary comes before its tracks.
            List<DataRow> datarow_gruppi_base_padre = new List<DataRow>();



            // One command object is reused for every query below. Each use resets CommandText and
            // clears Parameters before adding new ones.
            MySqlCommand cm1 = connessione.CreateCommand();

            // A null cell becomes an empty string. A DBNull cell also turns into an empty string
            // through ToString, so the later empty checks cover both cases.
            string titolo_bonus = riga_bonus["titolo"] == null ? "" : riga_bonus["titolo"].ToString();
            string configurazione = riga_bonus["configurazione"] == null ? "" : riga_bonus["configurazione"].ToString();
            string s1 = riga_bonus["s1"] == null ? "" : riga_bonus["s1"].ToString();
            string s2 = riga_bonus["s2"] == null ? "" : riga_bonus["s2"].ToString();
            string s3 = riga_bonus["s3"] == null ? "" : riga_bonus["s3"].ToString();
            string s4 = riga_bonus["s4"] == null ? "" : riga_bonus["s4"].ToString();
            string s5 = riga_bonus["s5"] == null ? "" : riga_bonus["s5"].ToString();
            string s6 = riga_bonus["s6"] == null ? "" : riga_bonus["s6"].ToString();
            string s7 = riga_bonus["s7"] == null ? "" : riga_bonus["s7"].ToString();
            string s8 = riga_bonus["s8"] == null ? "" : riga_bonus["s8"].ToString();
            string s9 = riga_bonus["s9"] == null ? "" : riga_bonus["s9"].ToString();
            string s10 = riga_bonus["s10"] == null ? "" : riga_bonus["s10"].ToString();
            string c1 = riga_bonus["c1"] == null ? "" : riga_bonus["c1"].ToString();
            string c2 = riga_bonus["c2"] == null ? "" : riga_bonus["c2"].ToString();
            string c3 = riga_bonus["c3"] == null ? "" : riga_bonus["c3"].ToString();
            string c4 = riga_bonus["c4"] == null ? "" : riga_bonus["c4"].ToString();
            string c5 = riga_bonus["c5"] == null ? "" : riga_bonus["c5"].ToString();
            string c6 = riga_bonus["c6"] == null ? "" : riga_bonus["c6"].ToString();
            string c7 = riga_bonus["c7"] == null ? "" : riga_bonus["c7"].ToString();
            string c8 = riga_bonus["c8"] == null ? "" : riga_bonus["c8"].ToString();
            string c9 = riga_bonus["c9"] == null ? "" : riga_bonus["c9"].ToString();
            string c10 = riga_bonus["c10"] == null ? "" : riga_bonus["c10"].ToString();
            string azienda = riga_bonus["azienda"] == null ? "" : riga_bonus["azienda"].ToString();


            // 8-09-2015 aggiunto numcodice
            string numcodice = riga_bonus["numcodice"] == null ? "" : riga_bonus["numcodice"].ToString();


            // The value -1 means no level was reached. It is only overwritten when every evaluated
            // track met its threshold.
            int gruppo_raggiunto = -1;

            string testopremio = "";

            // Each ';'-separated entry is one track, and inside an entry the group ids are
            // separated by '&'. Empty entries are skipped and do not use up a track position.
            string[] elencoconfgruppi = configurazione.Split(';');

            // Despite their names, these hold other values: totalepista_rete_fissa holds the
            // activations summed for the current track, and totalepista_soluz_m2m holds the
            // monetary total of the parent group, which is the base of the prize.
            decimal totalepista_mobile = 0;
            decimal totalepista_rete_fissa = 0;
            decimal totalepista_soluz_m2m = 0;

            // This holds the parent group's soglia from the calculation table. It is filled at
            // most once per call, by the first category whose rows report a non-empty id_padre.
            int gruppo_raggiunto_premio = -1;

            // Row k holds the thresholds of setting s(k+1), with one value per track.
            decimal[][] arrsoglie = new decimal[10][]; // [livello soglia][pista] pista: 0= mobile, 1= rete fissa , 2=sol m2m

            for (int j = 0; j < 10; j++) arrsoglie[j] = new decimal[3];

            // Each sN setting is a ';'-separated list of per-track thresholds in track order.
            // Empty items are skipped without advancing the slot, so "10;;20" stores 10 for mobile
            // and 20 for fixed network. Values are parsed with the current culture.
            string[] s1_arr = s1.Split(';');
            string[] s2_arr = s2.Split(';');
            string[] s3_arr = s3.Split(';');
            string[] s4_arr = s4.Split(';');
            string[] s5_arr = s5.Split(';');
            string[] s6_arr = s6.Split(';');
            string[] s7_arr = s7.Split(';');
            string[] s8_arr = s8.Split(';');
            string[] s9_arr = s9.Split(';');
            string[] s10_arr = s10.Split(';');

            int idx = 0;              

            foreach (string s in s1_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[0][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s2_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[1][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s3_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[2][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s4_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[3][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s5_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[4][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s6_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[5][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s7_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[6][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s8_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[7][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s9_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[8][idx] = sd;

                    idx++;
                }
            }
            idx = 0;
            foreach (string s in s10_arr)
            {
                if (!s.Equals(""))
                {
                    decimal sd = Convert.ToDecimal(s);
                    arrsoglie[9][idx] = sd;

                    idx++;
                }
            }

            // idx is reset because the configuration loop below reuses it as the 1-based track
            // position.
            idx = 0;
            string negozi_azienda = "";
            

            // If several elaboration rows match the target, the last row read sets both the
            // company list and id_elaborazione, which is passed back to the caller through the ref
            // parameter.
            string query = "select id,azienda from target_elaborazione where id_premio=@id_premio";
            cm1.CommandText = query;
            cm1.Parameters.Clear();
            cm1.Parameters.AddWithValue("@id_premio", id_target);
            MySqlDataReader dr = cm1.ExecuteReader();
            while (dr.Read())
            {
                negozi_azienda = dr["azienda"] == null ? "" : dr["azienda"].ToString();
                id_elaborazione = dr["id"] == null ? "" : dr["id"].ToString();
            }
            dr.Close();
            // The company index stays 0 when no company list was found, and then no track data is
            // queried.
            if (!negozi_azienda.Equals(""))
            {
                idcentro = -1;
                // The company's position in the '|'-separated list is turned into a 1-based index.
                // For "A|B|C" with azienda "B", idcentro becomes 2. If the company is not in the
                // list, idcentro stays -1.
                string[] neg_az = negozi_azienda.Split('|');
                for (int i = 0; i < neg_az.Length; i++)
                {
                    if (neg_az[i].Equals(azienda))
                    {
                        idcentro = i;
                        break;
                    }
                }

                // Only a found position is shifted to 1-based. A missing company keeps -1, which
                // also fails the idcentro > 0 check below.
                if (idcentro >= 0) idcentro++;
            }

            decimal[] tot_calcolo = new decimal[20];

            // This starts true and becomes false as soon as one evaluated track falls below its
            // threshold. With no evaluated tracks it stays true.
            Boolean condizione_soddisfatta = true;

            foreach (string elenco_completo in elencoconfgruppi)
            {
                if (!elenco_completo.Equals(""))// elenco_sottogruppi
                {
                    // This counts only non-empty entries, so it is the 1-based track number used
                    // both for the label and for the column index into arrsoglie.
                    idx++; // posizione gruppi

                    string nome_gruppo = ""; // numero gruppo
                    switch (idx)
                    {
                        case 1:
                            nome_gruppo = pista_mobile;
                            break;
                        case 2:
                            nome_gruppo = pista_rete_fissa;
                            break;
                        case 3:
                            nome_gruppo = pista_soluz_m2m;
                            break;
                        case 4:
                            nome_gruppo = pista_default1;
                            break;
                        case 5:
                            nome_gruppo = pista_default2;
                            break;
                    }
                    int soglia_raggiunta = 0;

                    // punti
               
                    totalepista_mobile = 0;
                    // The activation total is reset for each track. The parent total and soglia
                    // are not reset and carry over across tracks.
                    totalepista_rete_fissa = 0;

                    string[] arr_gruppi = elenco_completo.Split('&');

                    foreach (string categoria_gruppo in arr_gruppi)
                    {
                        // Per-company rows in the calculation tables are stored under a negated
                        // centre id, so company 2 is read with idcentro=-2.
                        if (!categoria_gruppo.Equals("") && idcentro > 0)
                        {
                            // The idcentro value is concatenated into the SQL, while the group id
                            // is passed as a parameter. The table suffix _proiezione selects
                            // projected figures instead of live ones.
                            if (!proiezione) query = "select attivazioni as totaleattivati,totalepista,id_padre from target_elaborazione_dtcalcolo where idgruppo=@idgruppo and idcentro=-" + idcentro.ToString();
                            else query = "select attivazioni as totaleattivati,totalepista,id_padre from target_elaborazione_dtcalcolo_proiezione where idgruppo=@idgruppo and idcentro=-" + idcentro.ToString();

                            cm1.CommandText = query;
                            cm1.Parameters.Clear();
                            cm1.Parameters.AddWithValue("@idgruppo", categoria_gruppo);
                            dr = cm1.ExecuteReader();
                            // Only the id_padre of the last row read is kept. It is used just
                            // below to find the parent group's row.
                            string id_padre = "";
                            while (dr.Read())
                            {
                                decimal attivati = 0;
                                string totaleattivati = dr["totaleattivati"] == null ? "" : dr["totaleattivati"].ToString();
                                if (!totaleattivati.Equals("")) attivati = Convert.ToDecimal(totaleattivati);
                                // Activations from every row of every category in this track are
                                // summed. For example, two categories with 4 and 6 activations
                                // give a track total of 10.
                                totalepista_rete_fissa += attivati;
                                id_padre = dr["id_padre"] == null ? "" : dr["id_padre"].ToString();
                            }
                            dr.Close();

                            // The parent lookup happens only until a soglia is found, so the first
                            // track that reaches a parent decides the level and the prize base for
                            // all tracks.
                            if (gruppo_raggiunto_premio < 0 && !id_padre.Equals(""))
                            {
                                if (!proiezione) query = "select soglia,totalepista from target_elaborazione_dtcalcolo where idgruppo=@idgruppo and idcentro=-" + idcentro.ToString();
                                else query = "select soglia,totalepista from target_elaborazione_dtcalcolo_proiezione where idgruppo=@idgruppo and idcentro=-" + idcentro.ToString();

                                cm1.CommandText = query;
                                cm1.Parameters.Clear();
                                cm1.Parameters.AddWithValue("@idgruppo", id_padre);
                                dr = cm1.ExecuteReader();
                                while (dr.Read())
                                {
                                    string totalepista = dr["totalepista"] == null ? "" : dr["totalepista"].ToString();
                                    string soglia = dr["soglia"] == null ? "" : dr["soglia"].ToString();
                                    // An empty soglia becomes level 0. Such a level stays below
                                    // the minimum of 2 that is needed to check any track
                                    // threshold.
                                    if (!soglia.Equals("")) gruppo_raggiunto_premio = Convert.ToInt32(soglia);
                                    else gruppo_raggiunto_premio = 0;
                                    // The euro sign and spaces are stripped so that a formatted
                                    // amount such as "1.234,50 €" can be parsed back as a decimal
                                    // with the current culture.
                                    totalepista = totalepista.Replace("€", "");
                                    totalepista = totalepista.Replace(" ", "");
                                    totalepista_soluz_m2m = Convert.ToDecimal(totalepista);
                                }
                                dr.Close();
                            }
                        }
                    }

                    // Parent levels start at 2 for the first threshold set. Level 3, for example,
                    // checks arrsoglie[1], which comes from setting s2, at this track's column.
                    if (gruppo_raggiunto_premio - 2 >= 0)
                    {
                        decimal soglia_pista = arrsoglie[gruppo_raggiunto_premio - 2][idx - 1];
                        string colore_pista = "|LightGreen";
                        // A track passes when its activations reach the threshold. For example, 10
                        // activations against a threshold of 12 fail, turn the row red and block
                        // the whole bonus.
                        if (totalepista_rete_fissa < soglia_pista)
                        {
                            condizione_soddisfatta = false;
                            colore_pista = "|Red";
                        }

                        // The track row repeats one colour marker in every soglia and attsoglia
                        // cell, because it shows only pass or fail and no per-threshold breakdown.
                        DataRow riga_pista = dt_risultati.NewRow();
                        riga_pista["id_elaborazione"] = id_elaborazione;
                        riga_pista["idtarget"] = id_target;
                        riga_pista["pista"] = nome_gruppo;
                        riga_pista["totaleattivati"] = totalepista_rete_fissa;
                        riga_pista["proiezione"] = "";
                        riga_pista["soglia"] = soglia_pista;
                        riga_pista["is_gruppo"] = "0";
                        riga_pista["premio"] = "0,00 €";
                        riga_pista["totalebase"] = "0,00 €";
                        riga_pista["premiomedio"] = "0,00 €";
                        riga_pista["totalepista"] = "0,00 €";
                        riga_pista["totalepista_number"] = 0;
                        riga_pista["id_padre"] = "";
                        riga_pista["attivazioni"] = totalepista_rete_fissa;
                        riga_pista["attivazioni_percompenso"] = totalepista_rete_fissa;
                        riga_pista["soglia1"] = colore_pista;
                        riga_pista["attsoglia1"] = colore_pista;
                        riga_pista["soglia2"] = colore_pista;
                        riga_pista["attsoglia2"] = colore_pista;
                        riga_pista["soglia3"] = colore_pista;
                        riga_pista["attsoglia3"] = colore_pista;
                        riga_pista["soglia4"] = colore_pista;
                        riga_pista["attsoglia4"] = colore_pista;
                        riga_pista["soglia5"] = colore_pista;
                        riga_pista["soglia6"] = colore_pista;
                        riga_pista["soglia7"] = colore_pista;
                        riga_pista["soglia8"] = colore_pista;
                        riga_pista["soglia9"] = colore_pista;
                        riga_pista["soglia10"] = colore_pista;
                        riga_pista["attsoglia5"] = colore_pista;
                        riga_pista["attsoglia6"] = colore_pista;
                        riga_pista["attsoglia7"] = colore_pista;
                        riga_pista["attsoglia8"] = colore_pista;
                        riga_pista["attsoglia9"] = colore_pista;
                        riga_pista["attsoglia10"] = colore_pista;
                        // The centre id is written back negated, matching how the calculation
                        // tables store per-company rows.
                        riga_pista["idcentro"] = -idcentro;
                        datarow_gruppi_base_padre.Add(riga_pista);
                    }
                }
            }

            decimal prod_target = 0;


            // risultati calcolo target su categorie
            if (condizione_soddisfatta) gruppo_raggiunto = gruppo_raggiunto_premio - 2;

            // The level here is the parent soglia minus 2, so a prize needs a parent level of at
            // least 3 and all tracks passed. Level 0 or a failed track leaves prod_target at 0.
            if (gruppo_raggiunto > 0)
            {
                string check_sconto = "0";
                // The level picks the percentage setting cN. A level above 10 leaves "0", which
                // gives a zero prize.
                switch (gruppo_raggiunto)
                {
                    case 1:
                        check_sconto = c1;
                        break;
                    case 2:
                        check_sconto = c2;
                        break;
                    case 3:
                        check_sconto = c3;
                        break;
                    case 4:
                        check_sconto = c4;
                        break;
                    case 5:
                        check_sconto = c5;
                        break;
                    case 6:
                        check_sconto = c6;
                        break;
                    case 7:
                        check_sconto = c7;
                        break;
                    case 8:
                        check_sconto = c8;
                        break;
                    case 9:
                        check_sconto = c9;
                        break;
                    case 10:
                        check_sconto = c10;
                        break;

                }
                // Percentages may be written with a '%' sign. "5%" becomes 5 and then 0.05 after
                // the division below.
                check_sconto = check_sconto.Replace("%", "").Trim();

                decimal decimal_check_sconto = Convert.ToDecimal(check_sconto) / 100;

                // The prize is a percentage of the parent group's monetary total. For example, a
                // total of 1000 at level 2 with c2="5%" gives 50.
                prod_target = totalepista_soluz_m2m * decimal_check_sconto;
                // After this shift the stored level starts at 2 for the first prize tier. That
                // shifted level is what the galrotro calculation compares its own level against.
                gruppo_raggiunto = gruppo_raggiunto + 1; // cosi il premio base=1
            }

            // This row is looked up by id_bonus=1 and ragione_sociale in
            // calcolo_bonus_completezza_galrotro. When no bonus is reached, its soglia is -1 or 0
            // and its total is 0.
            DataRow riga_bonus_calcolato = dt_bonus_calcolati.NewRow();
            riga_bonus_calcolato["id_bonus"] = "1";
            riga_bonus_calcolato["ragione_sociale"] = azienda + "";
            riga_bonus_calcolato["negozio"] = "";
            riga_bonus_calcolato["soglia"] = gruppo_raggiunto;
            riga_bonus_calcolato["totale_calcolato"] = prod_target;
            riga_bonus_calcolato["id_elaborazione"] = id_elaborazione;
            dt_bonus_calcolati.Rows.Add(riga_bonus_calcolato);

            // The summary row is coloured by pass or fail of all tracks, not by whether a prize
            // was earned.
            string color_background = (condizione_soddisfatta ? "|LightGreen" : "|Red");

            DataRow riga_risultato = dt_risultati.NewRow();
            riga_risultato["id_elaborazione"] = id_elaborazione;
            riga_risultato["idtarget"] = id_target;
            riga_risultato["pista"] = titolo_bonus;
            riga_risultato["totaleattivati"] = "";
            riga_risultato["proiezione"] = "";
            // Negative levels, meaning not reached or failed, are shown as 0 in the summary.
            riga_risultato["soglia"] = (gruppo_raggiunto > 0 ? gruppo_raggiunto : 0);
            riga_risultato["premio"] = prod_target.ToString("C2");
            riga_risultato["totalebase"] = "0,00 €";
            riga_risultato["premiomedio"] = "0,00 €";
            riga_risultato["totalepista"] = prod_target.ToString("C2");
            riga_risultato["totalepista_number"] = prod_target;
            riga_risultato["id_padre"] = "";
            riga_risultato["attivazioni"] = "";
            // This is the activation total of the last track processed, because that variable is
            // reset for each track.
            riga_risultato["attivazioni_percompenso"] = totalepista_rete_fissa;
            riga_risultato["soglia1"] = color_background;
            riga_risultato["attsoglia1"] = color_background;
            riga_risultato["soglia2"] = color_background;
            riga_risultato["attsoglia2"] = color_background;
            riga_risultato["soglia3"] = color_background;
            riga_risultato["attsoglia3"] = color_background;
            riga_risultato["soglia4"] = color_background;
            riga_risultato["attsoglia4"] = color_background;
            riga_risultato["soglia5"] = color_background;
            riga_risultato["soglia6"] = color_background;
            riga_risultato["soglia7"] = color_background;
            riga_risultato["soglia8"] = color_background;
            riga_risultato["soglia9"] = color_background;
            riga_risultato["soglia10"] = color_background;
            riga_risultato["attsoglia5"] = color_background;
            riga_risultato["attsoglia6"] = color_background;
            riga_risultato["attsoglia7"] = color_background;
            riga_risultato["attsoglia8"] = color_background;
            riga_risultato["attsoglia9"] = color_background;
            riga_risultato["attsoglia10"] = color_background;
            riga_risultato["idcentro"] = -idcentro;
            dt_risultati.Rows.Add(riga_risultato);

            // The track rows are added after the summary row and stamped with the final
            // id_elaborazione.
            foreach (DataRow s in datarow_gruppi_base_padre)
            {
                s["id_elaborazione"] = id_elaborazione;
                dt_risultati.Rows.Add(s);
            }
        }

        /*
        * 
        * END OF GALROTRO BUSINESS
        * 
        * 
        * */

        private void calcolo_bonus_completezza_galrotro(MySqlConnection connessione, string id_target,
                                                DataTable elenco_negozi_target, DataTable dt_risultati,
                                                DataRow riga_bonus, ref string id_elaborazione, Boolean proiezione)
        {
            
            // The tracks here are mobile, home and CB, assigned by the position of the non-empty
            // configuration entries in the same way as in the business calculation.
            string pista_mobile = "PISTA MOBILE";
            string pista_casa = "PISTA CASA";
            string pista_cb = "PISTA CB";
            string pista_default1 = "";
            string pista_default2 = "";
            // Track rows are held back and added to dt_risultati only if a business row for the
            // company exists.
            List<DataRow> datarow_gruppi_base_padre = new List<DataRow>();

            MySqlCommand cm1 = connessione.CreateCommand();

            string titolo_bonus = riga_bonus["titolo"] == null ? "" : riga_bonus["titolo"].ToString();
            string configurazione = riga_bonus["configurazione"] == null ? "" : riga_bonus["configurazione"].ToString();
            string s1 = riga_bonus["s1"] == null ? "" : riga_bonus["s1"].ToString();
            string s2 = riga_bonus["s2"] == null ? "" : riga_bonus["s2"].ToString();
            string s3 = riga_bonus["s3"] == null ? "" : riga_bonus["s3"].ToString();
            string s4 = riga_bonus["s4"] == null ? "" : riga_bonus["s4"].ToString();
            string s5 = riga_bonus["s5"] == null ? "" : riga_bonus["s5"].ToString();
            string c1 = riga_bonus["c1"] == null ? "" : riga_bonus["c1"].ToString();
            string c2 = riga_bonus["c2"] == null ? "" : riga_bonus["c2"].ToString();
            string c3 = riga_bonus["c3"] == null ? "" : riga_bonus["c3"].ToString();
            string c4 = riga_bonus["c4"] == null ? "" : riga_bonus["c4"].ToString();
            string c5 = riga_bonus["c5"] == null ? "" : riga_bonus["c5"].ToString();
            string azienda = riga_bonus["azienda"] == null ? "" : riga_bonus["azienda"].ToString();
            string numcodice = riga_bonus["numcodice"] == null ? "" : riga_bonus["numcodice"].ToString();


            // The lowest level across all tracks is kept, with -1 as the "no track seen yet"
            // starting value.
            int gruppo_raggiunto = -1;

            string testopremio = "";

            // Entries are split by ';' into tracks and each track by '&' into group ids, as in the
            // business calculation.
            string[] elencoconfgruppi = configurazione.Split(';');

            // Here totalepista_mobile holds weighted points and totalepista_rete_fissa holds the
            // raw activation count of the current track.
            decimal totalepista_mobile = 0;
            int totalepista_rete_fissa = 0;

            // Each sN here is a single threshold on points, not a per-track list. When s1 is empty
            // all five thresholds are 0, and so every track falls into level 0.
            decimal idparsed1 = s1.Equals("") ? 0 : Convert.ToDecimal(s1.Equals("") ? "0" : s1);
            decimal idparsed2 = s1.Equals("") ? 0 : Convert.ToDecimal(s2.Equals("") ? "0" : s2);
            decimal idparsed3 = s1.Equals("") ? 0 : Convert.ToDecimal(s3.Equals("") ? "0" : s3);
            decimal idparsed4 = s1.Equals("") ? 0 : Convert.ToDecimal(s4.Equals("") ? "0" : s4);
            decimal idparsed5 = s1.Equals("") ? 0 : Convert.ToDecimal(s5.Equals("") ? "0" : s5);

            // The sfN and cfN variables hold the display label and the colour marker of each
            // threshold. They are declared outside the track loop, so a value is kept for the next
            // track unless that track's branch overwrites it.
            string sf1 = "";
            string sf2 = "";
            string sf3 = "";
            string sf4 = "";
            string sf5 = "";

            string cf1 = "";
            string cf2 = "";
            string cf3 = "";
            string cf4 = "";
            string cf5 = "";

            int idx = 0;
            foreach (string elenco_completo in elencoconfgruppi)
            {
                if (!elenco_completo.Equals(""))// elenco_sottogruppi
                {
                    idx++; // posizione gruppi

                    string nome_gruppo = ""; // numero gruppo
                    switch (idx)
                    {
                        case 1:
                            nome_gruppo = pista_mobile;
                            break;
                        case 2:
                            nome_gruppo = pista_casa;
                            break;
                        case 3:
                            nome_gruppo = pista_cb;
                            break;
                        case 4:
                            nome_gruppo = pista_default1;
                            break;
                        case 5:
                            nome_gruppo = pista_default2;
                            break;
                    }
                    int soglia_raggiunta = 0;

                    // punti
                    totalepista_mobile = 0;
                    totalepista_rete_fissa = 0;

                    // A track's total is summed over every group id listed in its entry.
                    string[] arr_gruppi = elenco_completo.Split('&');
                    foreach (string categoria_gruppo in arr_gruppi)
                    {
                        if (!categoria_gruppo.Equals(""))
                        {
                            string query_prog = "";

                            // Points are totale times valenza, with commas in valenza turned into
                            // dots so MySQL reads it as a number. A row counts if the group
                            // matches either the row's own group or its parent group, and grouping
                            // by id_elaborazione can return several rows, which are all added
                            // together.
                            if (!proiezione) query_prog = "SELECT sum(totale*replace(valenza,',','.')) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste as t where (t.idgruppo=@idgruppo or t.id_gruppo_padre=@idgruppo) and t.azienda=@azienda group by id_elaborazione";
                            else query_prog = "SELECT sum(totale*replace(valenza,',','.')) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste_proiezione as t where (t.idgruppo=@idgruppo or t.id_gruppo_padre=@idgruppo) and t.azienda=@azienda group by id_elaborazione";

                            cm1.CommandText = query_prog;
                            cm1.Parameters.Clear();
                            cm1.Parameters.AddWithValue("@idgruppo", categoria_gruppo);
                            cm1.Parameters.AddWithValue("@azienda", azienda);
                            MySqlDataReader dr_prog = cm1.ExecuteReader();
                            // A NULL sum, meaning no matching rows, counts as 0. The activation
                            // sum is converted to an int.
                            while (dr_prog.Read())
                            {
                                totalepista_mobile += Convert.IsDBNull(dr_prog["totpunti"]) ? 0 : Convert.ToDecimal(dr_prog["totpunti"]);
                                totalepista_rete_fissa += Convert.IsDBNull(dr_prog["totale_attivazioni"]) ? 0 : Convert.ToInt32(dr_prog["totale_attivazioni"]);
                            }
                            dr_prog.Close();

                        }

                    }

                    // This ladder relies on the order of its checks, so each branch assumes the
                    // earlier ones failed. A zero next threshold means there is no higher level.
                    // With s1=100, s2=200 and s3=0, 250 points give level 2 and 150 points give
                    // level 1. If s1 is zero the track stays at level 0.
                    if (totalepista_mobile < idparsed1 || idparsed1 == 0)
                    {
                        soglia_raggiunta = 0;
                        if (idparsed1 > 0)
                        {
                            sf1 = ">=" + idparsed1;
                            cf1 = "|Red";
                        }
                        if (idparsed2 > 0)
                        {
                            sf2 = ">=" + idparsed2;
                            cf2 = "|Red";
                        }
                        if (idparsed3 > 0)
                        {
                            sf3 = ">=" + idparsed3;
                            cf3 = "|Red";
                        }
                        if (idparsed4 > 0)
                        {
                            sf4 = ">=" + idparsed4;
                            cf4 = "|Red";
                        }
                        if (idparsed5 > 0)
                        {
                            sf5 = ">=" + idparsed5;
                            cf5 = "|Red";
                        }
                    }
                    else if (totalepista_mobile >= idparsed1 && (idparsed2 == 0 || totalepista_mobile < idparsed2))
                    {
                        // The reached threshold is labelled with testopremio and coloured yellow
                        // with the points value put in front. Higher configured thresholds are
                        // marked red, and thresholds set to zero are left untouched.
                        soglia_raggiunta = 1;
                        sf1 = ">=" + idparsed1 + " (" + testopremio + ")";
                        cf1 = idparsed1 == 0 ? "|Red|" : totalepista_mobile + "|Yellow";
                        if (idparsed2 > 0)
                        {
                            sf2 = ">=" + idparsed2;
                            cf2 = "|Red";
                        }
                        if (idparsed3 > 0)
                        {
                            sf3 = ">=" + idparsed3;
                            cf3 = "|Red";
                        }
                        if (idparsed4 > 0)
                        {
                            sf4 = ">=" + idparsed4;
                            cf4 = "|Red";
                        }
                        if (idparsed5 > 0)
                        {
                            sf5 = ">=" + idparsed5;
                            cf5 = "|Red";
                        }
                    }
                    else if (totalepista_mobile >= idparsed2 && (idparsed3 == 0 || totalepista_mobile < idparsed3))
                    {
                        // At level 2 the passed first threshold turns green, the reached second
                        // threshold turns yellow, and configured higher thresholds turn red.
                        soglia_raggiunta = 2;
                        sf1 = ">=" + idparsed1;
                        cf1 = "|LightGreen";
                        sf2 = ">=" + idparsed2 + " (" + testopremio + ")";
                        cf2 = idparsed2 == 0 ? "|Red|" : totalepista_mobile + "|Yellow";
                        if (idparsed3 > 0)
                        {
                            sf3 = ">=" + idparsed3;
                            cf3 = "|Red";
                        }
                        if (idparsed4 > 0)
                        {
                            sf4 = ">=" + idparsed4;
                            cf4 = "|Red";
                        }
                        if (idparsed5 > 0)
                        {
                            sf5 = ">=" + idparsed5;
                            cf5 = "|Red";
                        }
                    }
                    else if (totalepista_mobile >= idparsed3 && (idparsed4 == 0 || totalepista_mobile < idparsed4))
                    {
                        // At level 3 the first two thresholds are green and the third is the
                        // reached one.
                        soglia_raggiunta = 3;
                        sf1 = ">=" + idparsed1;
                        cf1 = "|LightGreen";
                        sf2 = ">=" + idparsed2;
                        cf2 = "|LightGreen";
                        sf3 = ">=" + idparsed3 + " (" + testopremio + ")";
                        cf3 = idparsed3 == 0 ? "|Red|" : totalepista_mobile + "|Yellow";
                        if (idparsed4 > 0)
                        {
                            sf4 = ">=" + idparsed4;
                            cf4 = "|Red";
                        }
                        if (idparsed5 > 0)
                        {
                            sf5 = ">=" + idparsed5;
                            cf5 = "|Red";
                        }
                    }
                    else if (totalepista_mobile >= idparsed4 && (idparsed5 == 0 || totalepista_mobile < idparsed5))
                    {
                        // At level 4 the first three thresholds are green and the fourth is the
                        // reached one.
                        soglia_raggiunta = 4;
                        sf1 = ">=" + idparsed1;
                        cf1 = "|LightGreen";
                        sf2 = ">=" + idparsed2;
                        cf2 = "|LightGreen";
                        sf3 = ">=" + idparsed3;
                        cf3 = "|LightGreen";
                        sf4 = ">=" + idparsed4 + " (" + testopremio + ")";
                        cf4 = idparsed4 == 0 ? "|Red|" : totalepista_mobile + "|Yellow";
                        if (idparsed5 > 0)
                        {
                            sf5 = ">=" + idparsed5;
                            cf5 = "|Red";
                        }
                    }
                    else if (totalepista_mobile >= idparsed5)
                    {
                        // At the top level every lower threshold is green, and the reached fifth
                        // threshold is coloured green instead of yellow.
                        soglia_raggiunta = 5;
                        sf1 = ">=" + idparsed1;
                        cf1 = "|LightGreen";
                        sf2 = ">=" + idparsed2;
                        cf2 = "|LightGreen";
                        sf3 = ">=" + idparsed3;
                        cf3 = "|LightGreen";
                        sf4 = ">=" + idparsed4;
                        cf4 = "|LightGreen";
                        sf5 = ">=" + idparsed5 + " (" + testopremio + ")";
                        cf5 = idparsed5 == 0 ? "|Red|" : totalepista_mobile + "|LightGreen";
                    }

                    // The company level is the weakest track. For example, tracks at levels 3, 1
                    // and 2 give level 1.
                    if (gruppo_raggiunto == -1) gruppo_raggiunto = soglia_raggiunta;
                    else
                    {
                        if (soglia_raggiunta < gruppo_raggiunto) gruppo_raggiunto = soglia_raggiunta;
                    }

                    // Each track row shows its points, the level reached and the per-threshold
                    // labels and colours. The activation count goes into attivazioni_percompenso.
                    DataRow riga_pista = dt_risultati.NewRow();
                    // This field stays empty until the business row supplies the elaboration id,
                    // just before the row is added.
                    riga_pista["id_elaborazione"] = "";
                    riga_pista["idtarget"] = id_target;
                    riga_pista["pista"] = nome_gruppo;
                    riga_pista["totaleattivati"] = totalepista_mobile;
                    riga_pista["proiezione"] = totalepista_mobile.ToString("N2");
                    riga_pista["soglia"] = soglia_raggiunta;
                    riga_pista["is_gruppo"] = "0";
                    riga_pista["premio"] = "0,00 €";
                    riga_pista["totalebase"] = "0,00 €";
                    riga_pista["premiomedio"] = "0,00 €";
                    riga_pista["totalepista"] = "0,00 €";
                    riga_pista["totalepista_number"] = 0;
                    riga_pista["id_padre"] = "";
                    riga_pista["attivazioni"] = totalepista_mobile;
                    riga_pista["attivazioni_percompenso"] = totalepista_rete_fissa;
                    riga_pista["soglia1"] = sf1;
                    riga_pista["attsoglia1"] = cf1;
                    riga_pista["soglia2"] = sf2;
                    riga_pista["attsoglia2"] = cf2;
                    riga_pista["soglia3"] = sf3;
                    riga_pista["attsoglia3"] = cf3;
                    riga_pista["soglia4"] = sf4;
                    riga_pista["attsoglia4"] = cf4;
                    riga_pista["soglia5"] = sf5;
                    riga_pista["attsoglia5"] = cf5;
                    riga_pista["idcentro"] = 0;
                    datarow_gruppi_base_padre.Add(riga_pista);

                }
            }

            // The filter below doubles single quotes in azienda so that the name can sit inside
            // the quoted DataTable.Select expression.
            decimal prod_target = 0;

            // risultati calcolo target su categorie
            DataRow[] righe_bonus_business = dt_bonus_calcolati.Select("id_bonus=1 and ragione_sociale='" + azienda.Replace("'", "''") + "'");
            // Without a business row for this company the method writes no result rows and leaves
            // id_elaborazione unchanged.
            if (righe_bonus_business.Length != 0)
            {
                // Only the first matching row is used. Its elaboration id replaces the caller's
                // id_elaborazione through the ref parameter.
                id_elaborazione = righe_bonus_business[0]["id_elaborazione"] == null ? "" : righe_bonus_business[0]["id_elaborazione"].ToString();
                // The business level stored here is the shifted one, so the first business prize
                // tier appears as 2.
                int soglia_business = Convert.ToInt32(righe_bonus_business[0]["soglia"]);
                decimal totale_business = Convert.ToDecimal(righe_bonus_business[0]["totale_calcolato"]);

                // A prize needs this company's level to be at least the business level. For
                // example, business level 3 with a total of 50, own level 3 and c3="10%" gives 5.
                if (gruppo_raggiunto >= soglia_business)
                {
                    string check_sconto = "0";
                    // Levels outside 1 to 5 leave "0", so level 0 or -1 passes the comparison but
                    // earns nothing.
                    switch (gruppo_raggiunto)
                    {
                        case 1:
                            check_sconto = c1;
                            break;
                        case 2:
                            check_sconto = c2;
                            break;
                        case 3:
                            check_sconto = c3;
                            break;
                        case 4:
                            check_sconto = c4;
                            break;
                        case 5:
                            check_sconto = c5;
                            break;
                    }
                    check_sconto = check_sconto.Replace("%", "").Trim();

                    decimal decimal_check_sconto = Convert.ToDecimal(check_sconto) / 100;

                    // The base is the business prize already stored in totale_calcolato, not a
                    // track total, so this bonus is a percentage of that prize.
                    prod_target = totale_business * decimal_check_sconto;
                }

                // A second id_bonus=1 row is added for the same company with this calculation's
                // level and prize. A later Select still returns both rows.
                DataRow riga_bonus_calcolato = dt_bonus_calcolati.NewRow();
                riga_bonus_calcolato["id_bonus"] = "1";
                riga_bonus_calcolato["ragione_sociale"] = azienda + "";
                riga_bonus_calcolato["negozio"] = "";
                riga_bonus_calcolato["soglia"] = gruppo_raggiunto;
                riga_bonus_calcolato["totale_calcolato"] = prod_target;
                dt_bonus_calcolati.Rows.Add(riga_bonus_calcolato);

                // The summary row has empty threshold cells and shows the level and prize. Its
                // attivazioni_percompenso is the activation count of the last track processed.
                DataRow riga_risultato = dt_risultati.NewRow();
                riga_risultato["id_elaborazione"] = id_elaborazione;
                riga_risultato["idtarget"] = id_target;
                riga_risultato["pista"] = titolo_bonus;
                riga_risultato["totaleattivati"] = "";
                riga_risultato["proiezione"] = "";
                riga_risultato["soglia"] = gruppo_raggiunto;
                riga_risultato["premio"] = prod_target.ToString("C2");
                riga_risultato["totalebase"] = "0,00 €";
                riga_risultato["premiomedio"] = "0,00 €";
                riga_risultato["totalepista"] = prod_target.ToString("C2");
                riga_risultato["totalepista_number"] = prod_target;
                riga_risultato["id_padre"] = "";
                riga_risultato["attivazioni"] = "";
                riga_risultato["attivazioni_percompenso"] = totalepista_rete_fissa;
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
                dt_risultati.Rows.Add(riga_risultato);

                // The track rows follow the summary row and all get the elaboration id taken from
                // the business row.
                foreach (DataRow s in datarow_gruppi_base_padre)
                {
                    s["id_elaborazione"] = id_elaborazione;
                    dt_risultati.Rows.Add(s);
                }
            }

        }
    }

}
