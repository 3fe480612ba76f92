using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
namespace AlraLix
{
    public partial class target_statistiche
    {
        /*questa funzione effettua il calcolo esclusivamente sul target indicato e non sulla gestione target ed elaborazione tipo compenso 1
        di ogni famiglia, dovrà elaorare il risultato cento per cento del target indicando per ogni negozio del target 
        esattamente dove si è andati a parare */
        void calcolo_bonus_target(MySqlConnection connessione, string id_target,DataTable elenco_negozi_target,string tipocalcolo_target)
        {
            // Actual (non-projected) results, one row per computed bonus, filled by the
            // calculators called with proiezione false. Columns exist for ten thresholds even when
            // a calculator fills fewer. Only totalepista_number is typed decimal, because the
            // distribution step below reads it as a number.
            DataTable dt_risultati = new DataTable();
            dt_risultati.Columns.Add("id_elaborazione");
            dt_risultati.Columns.Add("idtarget");
            dt_risultati.Columns.Add("pista");
            dt_risultati.Columns.Add("totaleattivati");
            dt_risultati.Columns.Add("proiezione");
            dt_risultati.Columns.Add("soglia");
            dt_risultati.Columns.Add("premio");
            dt_risultati.Columns.Add("totalebase");
            dt_risultati.Columns.Add("premiomedio");
            dt_risultati.Columns.Add("totalepista");
            dt_risultati.Columns.Add("totalepista_number", typeof(decimal));
            dt_risultati.Columns.Add("is_gruppo");
            dt_risultati.Columns.Add("id_padre");
            dt_risultati.Columns.Add("attivazioni");
            dt_risultati.Columns.Add("attivazioni_percompenso");
            dt_risultati.Columns.Add("soglia1");
            dt_risultati.Columns.Add("attsoglia1");
            dt_risultati.Columns.Add("soglia2");
            dt_risultati.Columns.Add("attsoglia2");
            dt_risultati.Columns.Add("soglia3");
            dt_risultati.Columns.Add("attsoglia3");
            dt_risultati.Columns.Add("soglia4");
            dt_risultati.Columns.Add("attsoglia4");
            dt_risultati.Columns.Add("soglia5");
            dt_risultati.Columns.Add("attsoglia5");
            dt_risultati.Columns.Add("soglia6");
            dt_risultati.Columns.Add("attsoglia6");
            dt_risultati.Columns.Add("soglia7");
            dt_risultati.Columns.Add("attsoglia7");
            dt_risultati.Columns.Add("soglia8");
            dt_risultati.Columns.Add("attsoglia8");
            dt_risultati.Columns.Add("soglia9");
            dt_risultati.Columns.Add("attsoglia9");
            dt_risultati.Columns.Add("soglia10");
            dt_risultati.Columns.Add("attsoglia10");
            dt_risultati.Columns.Add("idcentro");





            // Projection results with the same schema, filled by the second call of each pair. The
            // distribution step matches these rows to dt_risultati by the pista column.
            DataTable dt_risultati2 = new DataTable();
            dt_risultati2.Columns.Add("id_elaborazione");
            dt_risultati2.Columns.Add("idtarget");
            dt_risultati2.Columns.Add("pista");
            dt_risultati2.Columns.Add("totaleattivati");
            dt_risultati2.Columns.Add("proiezione");
            dt_risultati2.Columns.Add("soglia");
            dt_risultati2.Columns.Add("premio");
            dt_risultati2.Columns.Add("totalebase");
            dt_risultati2.Columns.Add("premiomedio");
            dt_risultati2.Columns.Add("totalepista");
            dt_risultati2.Columns.Add("totalepista_number",typeof(decimal));
            dt_risultati2.Columns.Add("is_gruppo");
            dt_risultati2.Columns.Add("id_padre");
            dt_risultati2.Columns.Add("attivazioni");
            dt_risultati2.Columns.Add("attivazioni_percompenso");
            dt_risultati2.Columns.Add("soglia1");
            dt_risultati2.Columns.Add("attsoglia1");
            dt_risultati2.Columns.Add("soglia2");
            dt_risultati2.Columns.Add("attsoglia2");
            dt_risultati2.Columns.Add("soglia3");
            dt_risultati2.Columns.Add("attsoglia3");
            dt_risultati2.Columns.Add("soglia4");
            dt_risultati2.Columns.Add("attsoglia4");
            dt_risultati2.Columns.Add("soglia5");
            dt_risultati2.Columns.Add("attsoglia5");
            dt_risultati2.Columns.Add("soglia6");
            dt_risultati2.Columns.Add("attsoglia6");
            dt_risultati2.Columns.Add("soglia7");
            dt_risultati2.Columns.Add("attsoglia7");
            dt_risultati2.Columns.Add("soglia8");
            dt_risultati2.Columns.Add("attsoglia8");
            dt_risultati2.Columns.Add("soglia9");
            dt_risultati2.Columns.Add("attsoglia9");
            dt_risultati2.Columns.Add("soglia10");
            dt_risultati2.Columns.Add("attsoglia10");
            dt_risultati2.Columns.Add("idcentro");

            // Recreated on every run, so lookups for a reusable id_elaborazione only see bonuses
            // computed during this call. Each calculator appends one row here, tagged with a bonus
            // id and whether it was a projection.
            dt_bonus_calcolati = new DataTable();
            dt_bonus_calcolati.Columns.Add("id_bonus");
            dt_bonus_calcolati.Columns.Add("ragione_sociale");
            dt_bonus_calcolati.Columns.Add("negozio");
            dt_bonus_calcolati.Columns.Add("soglia");
            dt_bonus_calcolati.Columns.Add("totale_calcolato");
            dt_bonus_calcolati.Columns.Add("id_elaborazione");
            dt_bonus_calcolati.Columns.Add("proiezione");

            // calcolo bonus singoli premi del target
            string sql = "SELECT * FROM target_bonus as t join tabella_target_bonus as t2 on t.id_tipo_bonus=t2.id where id_premio=@id_target order by t2.ordine_calcolo asc";
            // Bonus rows of the target joined with their type definition and ordered by
            // ordine_calcolo. A calculator that searches dt_bonus_calcolati for another bonus
            // finds it only if that bonus was computed earlier in this order.
            MySqlDataAdapter da = new MySqlDataAdapter(sql,connessione);
            da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            DataTable dt_tipo_bonus= new DataTable();
            da.Fill(dt_tipo_bonus);

            foreach(DataRow dr_tipo_bonus in dt_tipo_bonus.Rows)
            {
                string id_bonus = dr_tipo_bonus["id"]?.ToString() ?? "";
                string id_tipo_bonus = dr_tipo_bonus["id_tipo_bonus"]?.ToString() ?? "";
                // Reset for every bonus row, then passed by ref to both calls. If the
                // actual-figures call creates or finds an elaboration record, the projection call
                // that follows receives its id and writes under the same record.
                string id_elaborazione = "";

                // Type ids outside 1 to 9 match no case, so that bonus is skipped and adds no row
                // to either table.
                switch(id_tipo_bonus)
                {
                    case "1":
                        calcolo_bonus_committenza_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione,false);
                        calcolo_bonus_committenza_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione,true);
                        break;
                    case "2":
                        calcolo_bonus_completezza_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione, false);
                        calcolo_bonus_completezza_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione, true);
                        break;
                    case "3":
                        calcolo_bonus_bestinclass_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione, false);
                        calcolo_bonus_bestinclass_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione, true);
                        break;
                    case "4":
                        calcolo_bonus_boosdevicesiot(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione, false);
                        calcolo_bonus_boosdevicesiot(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione, true);
                        break;
                    case "5":
                        calcolo_bonus_completezza_galrotrobusiness(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione, false);
                        calcolo_bonus_completezza_galrotrobusiness(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione, true);
                        break;
                    case "6":
                        calcolo_bonus_committenzavolumi_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione, false);
                        calcolo_bonus_committenzavolumi_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione, true);
                        break;
                    case "7":
                        calcolo_bonus_committenzaregressivo_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione, false);
                        calcolo_bonus_committenzaregressivo_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione, true);
                        break;
                    case "8":
                        calcolo_bonus_completezza_volumi_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione, false);
                        calcolo_bonus_completezza_volumi_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione, true);
                        break;
                    case "9":
                        calcolo_bonus_completezza_volumicongate_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati, dr_tipo_bonus, ref id_elaborazione, false);
                        calcolo_bonus_completezza_volumicongate_galrotro(connessione, id_target, elenco_negozi_target, dt_risultati2, dr_tipo_bonus, ref id_elaborazione, true);
                        break;
                }

            }

            // One command is reused for every insert and query below. Each parameterised step
            // clears the parameters before adding its own.
            MySqlCommand cmd = connessione.CreateCommand();

            List<Statement> s;

            // salvo il consuntivo valorizzato dei calcoli del target bonus premi e proiezione
            foreach (DataRow dr in dt_risultati.Rows)
            {
                s = new List<Statement>();
                foreach(DataColumn dc in dt_risultati.Columns)
                {
                    // Every column is passed as a string. Unset cells are DBNull, whose ToString
                    // gives an empty string, so unused columns such as soglia6 to attsoglia10 are
                    // written as empty values.
                    s.Add(new Statement(dr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName, typeof(string)));
                }

                // Statement.crea_insert builds the insert text from the column names and values of
                // the row. cmd carries no parameters at this point.
                string insert = new Statement().crea_insert("target_elaborazione_dtcalcolo", s);
                cmd.CommandText = insert;
                cmd.ExecuteNonQuery();
           }
            foreach (DataRow dr in dt_risultati2.Rows)
            {
                s = new List<Statement>();
                foreach (DataColumn dc in dt_risultati2.Columns)
                {
                    s.Add(new Statement(dr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName, typeof(string)));
                }

                // Projection rows go to a separate table with the same columns.
                string insert = new Statement().crea_insert("target_elaborazione_dtcalcolo_proiezione", s);
                cmd.CommandText = insert;
                cmd.ExecuteNonQuery();
            }
            //----------------------------------------------
            /// INSERIMENTO PRODUZIONI DEI CONSUNTIVI
            //--------------------------------------------
            if(dt_risultati.Rows.Count>0)
            {
                // The elaboration id of the first actual row drives the whole distribution. Its
                // azienda or pdv decides which stores share the prizes, and every production row
                // inserted below is tagged with it.
                string id_elaborazione = dt_risultati.Rows[0]["id_elaborazione"]?.ToString() ?? "";

                sql = "select * from target_elaborazione where id=@id_elaborazione";

                cmd.CommandText = sql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
                // If more than one row matched, the last one read wins. The reader is closed
                // before cmd is reused because the MySQL connector allows only one open reader per
                // connection.
                MySqlDataReader rd_e = cmd.ExecuteReader();
                string azienda = "";
                string pdv = "";
                while (rd_e.Read())
                {
                    azienda = rd_e["azienda"]?.ToString() ?? "";
                    pdv = rd_e["pdv"]?.ToString() ?? "";
                }
                rd_e.Close();
                List<string> id_magazzini = new List<string>();

                // A company-level elaboration takes all stores of that company from the class
                // field elenco_negozi, not from the elenco_negozi_target argument. Otherwise pdv
                // holds store codes separated by '|', so "12|15" gives two stores.
                if (!azienda.Equals(""))
                {
                    DataRow[] drs= elenco_negozi.Select("azienda='"+azienda.Replace("'","''")+"'");
                    foreach (DataRow r in drs) id_magazzini.Add(r["numcodice"]?.ToString() ?? "");
                } else
                {
                    string[] ids= pdv.Split('|');
                    id_magazzini.AddRange(ids);
                }
                // Builds a placeholder list such as (@m0,@m1) for two stores, so store codes never
                // enter the SQL text. The values are bound in the same order by the loops that
                // follow each query.
                string in_magazzini="(";
                int indice_magazzino = 0;
                foreach (string id_magazzino in id_magazzini) {
                    in_magazzini += "@m" + indice_magazzino + ",";
                    indice_magazzino++;
                    };
                    // Removes the trailing comma left by the loop before the closing parenthesis
                    // is added.
                    in_magazzini = in_magazzini.Substring(0,in_magazzini.Length - 1);
                in_magazzini += ")";

                // Per-store group totals already stored for this target, actual and projected, one
                // row per id_magazzino.
                sql = "select sum(totale) as totale,sum(totale_proiezione) as totale_proiezione,id_magazzino as idcentro from "+
                    "target_elaborazione_produzione where id_target=@id_target" +
                    " and id_magazzino in "+in_magazzini+" and is_gruppo=1 group by id_magazzino";

                DataTable dw= new DataTable();
                da = new MySqlDataAdapter(sql, connessione);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                for (int i = 0; i < id_magazzini.Count; i++) da.SelectCommand.Parameters.AddWithValue("@m" + i, id_magazzini[i]);
                da.Fill(dw);

                // conti ripartizione addetto generico
             
                sql = "select sum(totale_produzione) as totale,sum(totale_produzione_proiezione) as totale_produzione_proiezion, idcentro,idoperatore,operatore from "+
                    "target_elaborazione_produzionedipendente where id_target=@id_target" +
                    " and idcentro in " + in_magazzini + " and isgruppo=1 group by idcentro,idoperatore";

                // Per-operator production within each store, used to split each store's portion
                // further. The projected sum is aliased totale_produzione_proiezion and is read
                // under that name below.
                DataTable dw2= new DataTable();
                da = new MySqlDataAdapter(sql, connessione);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                for (int i = 0; i < id_magazzini.Count; i++) da.SelectCommand.Parameters.AddWithValue("@m" + i, id_magazzini[i]);
                da.Fill(dw2);

                // gestione delle query produzione consuntivi
                double tot_gruppo = 0;
                // First pass: overall actual and projected totals across all stores, used as
                // denominators for the shares in the second pass.
                double tot_gruppo_p = 0;
                foreach (DataRow dr in dw.Rows)
                {
                    double tot = Convert.ToDouble(dr["totale"]);
                    tot_gruppo += tot;
                    tot = Convert.ToDouble(dr["totale_proiezione"]);
                    tot_gruppo_p += tot;
                }

                // Second pass: for each store, every track with an actual prize is split by the
                // store's share, and then by each operator's share of that store.
                foreach (DataRow dr in dw.Rows)
                {
                    
                    double tot = Convert.ToDouble(dr["totale"]);
                    double tot_p = Convert.ToDouble(dr["totale_proiezione"]);
                    // Store share of the group. For example, stores totalling 300 and 100 give
                    // tot_gruppo 400 and shares 0.75 and 0.25.
                    double perc_negozio = tot / tot_gruppo;
                    // The projected share falls back to 0 when the projected group total is 0, so
                    // every store then receives a projected portion of 0.
                    double perc_negozio_p = tot_gruppo_p == 0 ? 0 : tot_p / tot_gruppo_p;
                    string centro=dr["idcentro"]?.ToString() ?? "";

                    // se esiste la query sulle piste per quantità calcolo la % sulla totalità e suddivido il premio
                    foreach (DataRow r in dt_risultati.Rows)
                    {
                        string pista = r["pista"]?.ToString() ?? "";
                        // cerco nella dt del consuntivo se esistono proiezioni per quella pista se esistono allora gestisco anche gli importi per valore di proiezione
                        DataRow[] drp=dt_risultati2.Select("pista='" + pista.Replace("'", "''") + "'");
                        double totpista = Convert.ToDouble(r["totalepista_number"]);

                        // The projected prize defaults to the actual one and is replaced when a
                        // projection row exists for the same pista. Projection rows with no
                        // matching actual row are never distributed.
                        double totpista_previsione = totpista;
                        if(drp.Length>0)
                        {
                            totpista_previsione = Convert.ToDouble(drp[0]["totalepista_number"]);
                        }

                        // Tracks with no positive actual prize are skipped entirely, even if their
                        // projection is positive, so nothing is written for them.
                        if(totpista>0)
                        {
                            string nome_pista = r["pista"]?.ToString() ?? "";
                            // Store portion rounded to cents. With the example shares, a track
                            // prize of 1000 gives 750.00 and 250.00.
                            double val_p =Math.Round(totpista * perc_negozio, 2);
                            double val_p_p = Math.Round(totpista_previsione * perc_negozio_p, 2);
                            // Inserted with is_gruppo=1 into the same table the store totals came
                            // from. dw was filled beforehand, so these rows do not change the
                            // shares used in this run.
                            sql = "insert into target_elaborazione_produzione(id_target,id_magazzino,totale,id_elaborazione,is_gruppo,nome_pista,"+
                                "totale_proiezione) values(@id_target,@id_magazzino,@totale,@id_elaborazione,1,@nome_pista,@totale_proiezione)";

                            cmd.CommandText = sql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@id_target", id_target);
                            cmd.Parameters.AddWithValue("@id_magazzino", centro);
                            cmd.Parameters.AddWithValue("@totale", val_p);
                            cmd.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
                            cmd.Parameters.AddWithValue("@nome_pista", nome_pista);
                            cmd.Parameters.AddWithValue("@totale_proiezione", val_p_p);
                            cmd.ExecuteNonQuery();


                            // calcolo produzioni dipendenti
                            DataRow[] drcentro = dw2.Select("idcentro='" +centro+ "'");
                            // Each operator of the store gets the part of the store portion that
                            // matches their share of the store total tot. For example, an operator
                            // with 150 of a store's 300 gets 0.5 of 750, which is 375.00.
                            foreach(DataRow riga_produzione in drcentro)
                            {
                                double totale_produzione = Convert.ToDouble(riga_produzione["totale"]);
                                double totale_produzione_p = Convert.ToDouble(riga_produzione["totale_produzione_proiezion"]);
                                // When a store's actual or projected total is 0, its operators get
                                // a share of 0 instead of a division by zero.
                                double perc_produttivita= tot == 0 ? 0 : totale_produzione / tot;
                                double perc_produttivita_p = tot_p == 0 ? 0 : totale_produzione_p / tot_p;
                                double val_dp = Math.Round(val_p * perc_produttivita, 2);
                                double val_dp_p = Math.Round(val_p_p * perc_produttivita_p, 2);

                                string idoperatore= riga_produzione["idoperatore"]?.ToString() ?? "";
                                string operatore= riga_produzione["operatore"]?.ToString() ?? "";

                                // Stored as a group row with isgruppo=1, idgruppo 0 and the track
                                // name in gruppo, so an operator gets one row per track and store.
                                sql = "insert into target_elaborazione_produzionedipendente(id_elaborazione,id_target,idoperatore,operatore,totale_produzione,idgruppo,gruppo,idcentro,isgruppo," +
                                    "totale_produzione_proiezione) values(@id_elaborazione,@id_target,@idoperatore,@operatore,@totale_produzione," +
                                    "0,@gruppo,@idcentro,1,@totale_produzione_proiezione)";
                                cmd.CommandText = sql;
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
                                cmd.Parameters.AddWithValue("@id_target", id_target);
                                cmd.Parameters.AddWithValue("@idoperatore", idoperatore);
                                cmd.Parameters.AddWithValue("@operatore", operatore);
                                cmd.Parameters.AddWithValue("@totale_produzione", val_dp);
                                cmd.Parameters.AddWithValue("@gruppo", nome_pista);
                                cmd.Parameters.AddWithValue("@idcentro", centro);
                                cmd.Parameters.AddWithValue("@totale_produzione_proiezione", val_dp_p);
                                cmd.ExecuteNonQuery();
                            }
                        }

                    }

                }


            };

        }

        /// <summary>
        /// Computes the volume committenza bonus for the company in riga_bonus. Weighted activation
        /// points are compared with up to five thresholds, s1 to s5, and the prize of the highest
        /// threshold reached, c1 to c5, is recorded. With proiezione true the points come from the
        /// projection totals table; otherwise they come from the actual totals. Appends one row to
        /// dt_risultati and one to dt_bonus_calcolati. May replace id_elaborazione with an id found
        /// in dt_bonus_calcolati, and fills it with a new target_elaborazione record when it is
        /// still empty.
        /// </summary>
        void calcolo_bonus_committenzavolumi_galrotro(MySqlConnection connessione, string id_target, DataTable elenco_negozi_target, DataTable dt_risultati, 
            DataRow riga_bonus,ref string id_elaborazione,bool proiezione)
        {
            MySqlCommand cmd = connessione.CreateCommand();
            // The bonus title becomes the pista name, which calcolo_bonus_target uses to pair
            // actual and projected rows.
            string pista = riga_bonus["titolo"]?.ToString() ?? "";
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
            string numcodivce = riga_bonus["numcodice"]?.ToString() ?? "";
            int soglia = 0;
            string importo = "";
            string[] configurazioni = configurazione.Split(';');
            decimal totalepezzi = 0;
            int attivazioni=0;
            string sql = "";

            // Points weight each track's activations by contributo_premio.peso_percentuale.
            // Grouping by id_premio under both filters yields at most one row, and an empty result
            // leaves both totals at 0.
            if(!proiezione) sql= "SELECT sum(totale*c.peso_percentuale) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste as t join "+
                " contributo_premio as c on t.id_sotto_premio=c.id " +
                " where t.azienda=@azienda  and t.id_premio=@id_target group by t.id_premio";
            else sql = "SELECT sum(totale*c.peso_percentuale) as totpunti ,sum(totale) as totale_attivazioni,id_elaborazione from target_elaborazione_totalipiste_proiezione as t join " +
                " contributo_premio as c on t.id_sotto_premio=c.id " +
                " where t.azienda=@azienda  and t.id_premio=@id_target group by t.id_premio";

            // These two parameters stay on cmd and are reused by the insert into
            // target_elaborazione further down, which adds no parameters of its own.
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@azienda", azienda);
            cmd.Parameters.AddWithValue("@id_target", id_target);
            MySqlDataReader rd = cmd.ExecuteReader();
            while (rd.Read())
            {
                // Null sums count as 0.
                totalepezzi += Convert.IsDBNull(rd["totpunti"]) ? 0 : Convert.ToDecimal(rd["totpunti"]);
                attivazioni += Convert.IsDBNull(rd["totale_attivazioni"]) ? 0 : Convert.ToInt32(rd["totale_attivazioni"]);
            }
            rd.Close();

            // If s1 is empty, all five thresholds become 0, which sends any total to tier 0.
            // Otherwise an empty later threshold becomes 0, which marks that tier as not
            // configured and caps the tiers below it. Convert.ToDecimal parses with the current
            // culture.
            decimal max1 = s1.Equals("") ? 0 : Convert.ToDecimal(s1.Equals("") ? "0" : s1);
            decimal max2 = s1.Equals("") ? 0 : Convert.ToDecimal(s2.Equals("") ? "0" : s2);
            decimal max3 = s1.Equals("") ? 0 : Convert.ToDecimal(s3.Equals("") ? "0" : s3);
            decimal max4 = s1.Equals("") ? 0 : Convert.ToDecimal(s4.Equals("") ? "0" : s4);
            decimal max5 = s1.Equals("") ? 0 : Convert.ToDecimal(s5.Equals("") ? "0" : s5);

            // Each sogliaN is a label such as ">=100", and each attN is a "value|Colour" pair.
            // Tiers already passed are LightGreen, configured tiers not reached are Red with no
            // value, and the reached tier shows the points.
            string soglia1 = "";
            string soglia2="";
            string soglia3="";
            string soglia4 = "";
            string soglia5 = "";
            string att1 = "";
            string att2 = "";
            string att3 = "";
            string att4 = "";
            string att5 = "";

            // Tier 0: the points are below the first threshold, or no thresholds are configured,
            // so the prize is "0" and every configured threshold is listed as not reached.
            if (totalepezzi < max1 || max1==0)
            {
                soglia = 0;
                importo = "0";
                if(max1>0)
                {
                    soglia1 = ">=" + max1.ToString();
                    att1 = "|Red";
                }
                if (max2 > 0)
                {
                    soglia2 = ">=" + max2.ToString();
                    att2 = "|Red";
                }
                if (max3 > 0)
                {
                    soglia3 = ">=" + max3.ToString();
                    att3 = "|Red";
                }
                if (max4 > 0)
                {
                    soglia4 = ">=" + max4.ToString();
                    att4 = "|Red";
                }
                if (max5 > 0)
                {
                    soglia5 = ">=" + max5.ToString();
                    att5 = "|Red";
                }

            } else if(totalepezzi >= max1 && (max2==0 || totalepezzi<max2))
            {
                // Tier 1: at least max1, and either there is no second threshold or the points are
                // below it. For example, with s1=100, s2=200 and s3 empty, 150 points give soglia
                // 1 and prize c1, while 250 points fail this test and land in tier 2 because max3
                // is 0.
                soglia = 1;
                importo = c1;
                soglia1 = ">=" + max1.ToString()+" ("+importo+")";
                att1 = max1==0 ? "|Red|" : totalepezzi.ToString() + "|Yellow";
                if (max2 > 0)
                {
                    soglia2 = ">=" + max2.ToString();
                    att2 = "|Red";
                }
                if (max3 > 0)
                {
                    soglia3 = ">=" + max3.ToString();
                    att3 = "|Red";
                }
                if (max4 > 0)
                {
                    soglia4 = ">=" + max4.ToString();
                    att4 = "|Red";
                }
                if (max5 > 0)
                {
                    soglia5 = ">=" + max5.ToString();
                    att5 = "|Red";
                }

            } else if(totalepezzi >= max2 && (max3==0 || totalepezzi<max3))
            {
                // Tiers 2 to 4 mirror tier 1 one step higher, appending the prize in parentheses
                // to the label of the reached threshold.
                soglia = 2;
                importo = c2;
                soglia1 = ">=" + max1.ToString();
                att1 = "|LightGreen";
                soglia2 = ">=" + max2.ToString()+" (" + importo + ")";
                att2=max2==0 ? "|Red|" : totalepezzi.ToString()+"|Yellow";
                if (max3 > 0)
                {
                    soglia3 = ">=" + max3.ToString();
                    att3 = "|Red";
                }
                if (max4 > 0)
                {
                    soglia4 = ">=" + max4.ToString();
                    att4 = "|Red";
                }
                if (max5 > 0)
                {
                    soglia5 = ">=" + max5.ToString();
                    att5 = "|Red";
                }
            } else if(totalepezzi>=max3 && (max4==0 || totalepezzi<max4))
            {
                soglia = 3;
                importo = c3;
                soglia1 = ">=" + max1.ToString();
                att1 = "|LightGreen";
                soglia2 = ">=" + max2.ToString();
                att2 = "|LightGreen";
                soglia3 = ">=" + max3.ToString() + " ("+importo+")";
                att3 = max3 == 0 ? "|Red|" : totalepezzi.ToString() + "|Yellow";
                if (max4 > 0)
                {
                    soglia4 = ">=" + max4.ToString();
                    att4 = "|Red";
                }
                if (max5 > 0)
                {
                    soglia5 = ">=" + max5.ToString();
                    att5 = "|Red";
                }
            } else if(totalepezzi>=max4 && (max5==0 || totalepezzi<max5))
            {
                soglia = 4;
                importo = c4;
                soglia1 = ">=" + max1.ToString();
                att1 = "|LightGreen";
                soglia2 = ">=" + max2.ToString();
                att2 = "|LightGreen";
                soglia3 = ">=" + max3.ToString();
                att3 = "|LightGreen";
                soglia4 = ">=" + max4.ToString() +" ("+importo+")";
                att4 = max4 == 0 ? "|Red|" : totalepezzi.ToString() + "|Yellow";
                if (max5 > 0)
                {
                    soglia5 = ">=" + max5.ToString();
                    att5 = "|Red";
                }

            } else if (totalepezzi >= max5)
            {
                // Reached only when all five thresholds are non-zero and met. Unlike the lower
                // tiers, the reached threshold is marked LightGreen rather than Yellow.
                soglia = 5;
                importo = c5;
                soglia1 = ">=" + max1.ToString();
                att1 = "|LightGreen";
                soglia2 = ">=" + max2.ToString();
                att2 = "|LightGreen";
                soglia3 = ">=" + max3.ToString();
                att3 = "|LightGreen";
                soglia4 = ">=" + max4.ToString();
                att4 = "|LightGreen";
                soglia5 = ">=" + max5.ToString()+" ("+importo+")";
                att5 = max5 == 0 ? "|Red|" : totalepezzi.ToString() + "|LightGreen";

            }
            decimal premiomedio;
            premiomedio = 0;
            decimal valore;
            valore=0;
            // An empty or "0" prize leaves valore and premiomedio at 0. Otherwise premiomedio is
            // the prize per point; for example, 50 over 150 points is about 0.33.
            if (!importo.Equals("") && !importo.Equals("0"))
            {
                valore = Convert.ToDecimal(importo);
                premiomedio = totalepezzi == 0 ? 0 : valore / totalepezzi;
            }

            // Reuses the elaboration id of a bonus already computed in this run for the same
            // company with id_bonus 1, replacing any id passed in.
            if (dt_bonus_calcolati.Rows.Count > 0)
            {
                DataRow[] dw = dt_bonus_calcolati.Select("ragione_sociale='" + azienda.Replace("'", "''") + "' and id_bonus=1");
                if(dw.Length>0)
                {
                    id_elaborazione = dw[0]["id_elaborazione"]?.ToString() ?? "";
                }
                
            }

            // A new target_elaborazione row is created only when no id was passed in or found.
            // Within calcolo_bonus_target this can only happen on the actual-figures call, and the
            // projection call then receives that id through ref.
            if(id_elaborazione.Equals(""))
            {
                // Inserts the row and reads its new id in one round trip with last_insert_id().
                // The insert relies on @azienda and @id_target still being bound from the points
                // query.
                cmd.CommandText = "insert into target_elaborazione(ultima_elaborazione,azienda,id_premio,bonus) values(now(),@azienda," +
                                "@id_target,1);select last_insert_id();";
                id_elaborazione = cmd.ExecuteScalar()?.ToString() ?? "";
            }
            




            DataRow row = dt_risultati.NewRow();
            row["id_elaborazione"] = id_elaborazione;
            row["idtarget"] = id_target;
            row["pista"] = pista;
            // totaleattivati and attivazioni hold the weighted points, while
            // attivazioni_percompenso holds the raw activation count.
            row["totaleattivati"] = totalepezzi;
            // proiezione holds the points formatted with two decimals, on both the actual and the
            // projection call.
            row["proiezione"] = totalepezzi.ToString("N2");
            row["soglia"] = soglia;
            // Display columns use the current culture's currency format, while totalepista_number
            // keeps the raw decimal that the distribution step splits across stores. totalebase is
            // fixed text.
            row["premio"] = valore.ToString("C2");
            row["totalebase"] = "0,00 €";
            row["premiomedio"] = premiomedio.ToString("C2");
            row["totalepista"] = valore.ToString("C2");
            row["totalepista_number"] = valore;
            row["id_padre"] = "";
            row["attivazioni"] = totalepezzi;
            row["attivazioni_percompenso"] = attivazioni;
            row["soglia1"] = soglia1;
            row["attsoglia1"] = att1;
            row["soglia2"] = soglia2;
            row["attsoglia2"] = att2;
            row["soglia3"] = soglia3;
            row["attsoglia3"] = att3;
            row["soglia4"] = soglia4;
            row["attsoglia4"] = att4;
            row["soglia5"] = soglia5;
            row["attsoglia5"] = att5;
            // is_gruppo and soglia6 to attsoglia10 stay unset, so they are saved as empty strings.
            row["idcentro"] = 0;
            dt_risultati.Rows.Add(row);
            // Records the outcome under bonus id 6 with the company, threshold, prize and
            // elaboration id. The proiezione column is "1" for a projection and "0" for actual
            // figures.
            DataRow row2= dt_bonus_calcolati.NewRow();
            row2["id_bonus"] = "6";
            row2["ragione_sociale"] = azienda ?? "";
            row2["negozio"] = "";
            row2["soglia"] = soglia;
            row2["totale_calcolato"] = valore;
            row2["id_elaborazione"] = id_elaborazione;
            if(proiezione) row2["proiezione"] = "1";
            else row2["proiezione"] = "0";
            dt_bonus_calcolati.Rows.Add(row2);
        }


    }
}
