/*
 * Rebuilds the production figures of one elaboration: it deletes the rows already stored for it,
 * recomputes production per store from the calculation tables and writes the new rows, then
 * derives production per employee from those rows. The production tables are read right after the
 * delete only to copy their column layout into dt_p and dt_pr. The main loop fills these two
 * tables, and Statement.crea_insert_datatable turns them into insert statements. A calculation row
 * that already has a store keeps its own total and gets a real total from the group's average
 * value per activation. A network row is split over stores by their weighted activations, or
 * equally for ex-distribution tracks, and calcola_produzione_reale adds the matching
 * real-production rows. The employee step must run after these inserts, because its queries join
 * the freshly written target_elaborazione_produzione rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using TenTec.Windows.iGridLib;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Reporting.WinForms;

namespace AlraLix
{
   public partial class target_statistiche
    {
        /// <summary>
        /// id_elaborazione selects every source row read and every target row deleted. A null
        /// id_target becomes an empty id, which is written to each row and passed to the employee
        /// queries.
        /// </summary>
        private void esportazione_produzione_target(MySqlConnection connessione, string id_target, string id_elaborazione, Boolean calcola_produzione_dipendente)
        {
            Console.WriteLine("ESPORTAZIONE PRODUZIONE TARGET");
            // dt_p receives the layout of target_elaborazione_produzione and dt_pr that of
            // target_elaborazione_produzione_reale. Both only collect new rows, which are inserted
            // after the loop.
            DataTable dt_p = new DataTable();
            DataTable dt_pr = new DataTable();
            // c_p is shared by the two deletes and later by the generated inserts of both
            // production tables.
            MySqlCommand c_p = connessione.CreateCommand();
            //CALCOLO LA PRODUZIONE*/

            string id = id_target == null ? "" : id_target;
            // The old rows of this elaboration are removed first, so running the export again
            // replaces them instead of adding duplicates.
            String query = "delete from target_elaborazione_produzione where id_elaborazione=@id_elaborazione";
            // One parameter serves both deletes. It is cleared afterwards because the same command
            // is reused for the generated insert statements.
            c_p.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            c_p.CommandText = query; c_p.ExecuteNonQuery();
            query = "delete from target_elaborazione_produzione_reale where id_elaborazione=@id_elaborazione";
            c_p.CommandText = query; c_p.ExecuteNonQuery();
            c_p.Parameters.Clear();
            // Run right after the delete, this select returns no rows; it only gives dt_p the
            // table's columns.
            String q = "select *  from target_elaborazione_produzione where id_elaborazione=@id_elaborazione";
            var ca = new MySqlDataAdapter(q, connessione);
            ca.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            ca.Fill(dt_p);
            // Dropping id means the rows built below carry no value for that column.
            dt_p.Columns.Remove("id");
            q = "select *  from target_elaborazione_produzione_reale where id_elaborazione=@id_elaborazione";
            ca = new MySqlDataAdapter(q, connessione);
            ca.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            ca.Fill(dt_pr);
            dt_pr.Columns.Remove("id");

            // ta_base holds one row per track, group and store, with its total and activations. It
            // drives the main loop and is also searched again for the average value per activation
            // of a group.
            DataTable ta_base = new DataTable();
            q = "select * from target_elaborazione_dtcalcolo where id_elaborazione=@id_elaborazione"; ;
            ca = new MySqlDataAdapter(q, connessione);
            ca.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            ca.Fill(ta_base);
            //12/04/2021 INTRODUCO SCARICO DA ELABORAZIONE_DTCALCOLO_PROIEZIONE
            //CONTINUO A USARE SCARTO A PARTIRE DA ELABORAZIONE_DTCALCOLO
            //MA CONTROLLO INVCIO DTCALCOLO_PROIEZIONE IN PRESENZA DI ATTIVAZIONI
            DataTable ta_base_proiezione = new DataTable();

            // Projection rows are later matched to ta_base rows by idgruppo, idpista and idcentro,
            // and only the first match is used.
            q = "select * from target_elaborazione_dtcalcolo_proiezione where id_elaborazione=@id_elaborazione"; ;
            ca = new MySqlDataAdapter(q, connessione);
            ca.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            ca.Fill(ta_base_proiezione);

            //*************

            /**************CAlcolo totale totalepiste************************/
            DataTable ta_totalepiste = new DataTable();
            // Activations and weighted activations per group and store. valenza is stored with a
            // decimal comma and is turned into dot form so it can multiply totale. These rows give
            // each store's weight when a network total is split.
            q = "SELECT sum(totale) as tot_attivazioni,sum(totale*replace(valenza,',','.')) as totvalenza,idgruppo as idpista" +
                ",id_gruppo_padre,idcentro" +
                " FROM `target_elaborazione_totalipiste` where id_elaborazione=@id_elaborazione GROUP BY idgruppo,idcentro";
            ca = new MySqlDataAdapter(q, connessione);
            ca.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            ca.Fill(ta_totalepiste);
            /******************************************************/

            /**************CAlcolo totale fatturato non elaborazinoe************ 02/08/2018**********************/
            DataTable ta_tot_attivazioni_altripdv = new DataTable();
            // Activations per group, store and starting store. This table is only passed on to
            // calcola_produzione_reale.
            q = "SELECT idcentro,sum(totale) as totale " +
                ",idgruppo,idcentro_partenza" +
                " FROM `target_elaborazione_venditealtripdv` as t where id_elaborazione=@id_elaborazione  GROUP BY idgruppo,idcentro,idcentro_partenza";
            ca = new MySqlDataAdapter(q, connessione);
            ca.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            ca.Fill(ta_tot_attivazioni_altripdv);
            /******************************************************/
            Double tot_valenze_piste = 0;
            /**********************************CALCOLO TOTALE ATTIVAZIONI FINALI SE RETE SOLA ****************************************/

            #region calcolo se rete sola per valori
            /************************CALCOLO LA pRODUZIONE****************************/
            foreach (DataRow r in ta_base.Rows)
            {
                /******QUI CALCOLO TUTTE LE PISTE****************************/
                /*******FACCIO SIA GRUPPO CHE ARTICOLO*******/

                string is_gruppo = r["is_gruppo"].ToString() == null ? "" : r["is_gruppo"].ToString();
                // A row counts as a group (is_gruppo "1") only when both is_gruppo and id_padre
                // are empty; a value in either one gives "0".
                string id_padre = r["id_padre"].ToString() == null ? "" : r["id_padre"].ToString();
                if (is_gruppo.Equals("") && id_padre.Equals(""))
                    is_gruppo = "1";
                else
                    is_gruppo = "0";

                string id_gruppo = r["idgruppo"].ToString() == null ? "" : r["idgruppo"].ToString();
                string id_pista = r["idpista"].ToString() == null ? "" : r["idpista"].ToString();
                string nome_pista = r["pista"].ToString() == null ? "" : r["pista"].ToString();
                // totalepista_number is a text amount that may carry a euro sign, which is
                // stripped before conversion.
                string t_pista = r["totalepista_number"].ToString() == null ? "" : r["totalepista_number"].ToString();

                string id_magazzino = r["idcentro"].ToString() == null ? "" : r["idcentro"].ToString();

                Double att_negozio = 0;
                Double att_negozio_proiezione = 0;

                t_pista = t_pista.Replace("€", "").Trim();//elimino il simbolo euro

                Double totale_pista = Convert.ToDouble(t_pista);

                String t_proiezione = "";
                Double totale_pista_proiezione = 0;
                //12/4/2021 INTRODUCO LA PRODUZIONE DA TABELLA TA_BASE_DTCALCOLO_PROIEZIONE
                DataRow[] rows_p = ta_base_proiezione.Select("idgruppo='" + id_gruppo + "' and idpista='" + id_pista + "' and idcentro='" + id_magazzino + "'");
                // Without a projection row, the projected total and activations stay 0, so the
                // projected values computed from them are 0 as well.
                if (rows_p.Length > 0)
                {
                    t_proiezione = rows_p[0]["totalepista_number"].ToString();
                    t_proiezione = t_proiezione.Replace("€", "").Trim();//elimino il simbolo euro
                    totale_pista_proiezione = Convert.ToDouble(t_proiezione);
                    // An empty activations field counts as 0, and a value of 0 falls back to
                    // attivazioni_percompenso. The ta_base rows below use the same rule.
                    att_negozio_proiezione = Convert.ToDouble(rows_p[0]["attivazioni"].Equals("") ? "0" : rows_p[0]["attivazioni"]);
                    if (att_negozio_proiezione == 0)
                        att_negozio_proiezione = Convert.ToDouble(rows_p[0]["attivazioni_percompenso"].Equals("") ? "0" : rows_p[0]["attivazioni_percompenso"]);
                }

                /*********SCRIVO PRODUZIONE SOLO PER ARTICOLI*******************/
               if (totale_pista > 0)
                {
                    // idcentro must be numeric. A positive store id means the amount already
                    // belongs to that store; 0 or less means a network amount that has to be
                    // split.
                    Int32 _idmag = Convert.ToInt32(id_magazzino);
                    if (_idmag > 0)
                    {
                        //estraggo il primo 
                        string[] s_n = nome_pista.Split('|');
                        // Split returns at least one element, so nome_pista becomes the text
                        // before the first '|'.
                        if (s_n.Length > 0)
                            nome_pista = s_n[0];
                        /**********QUI FACCIO IL TRUCCO PER L'EX DISTRIBUZIONE**********************/
                        string[] spli = id_pista.Split('|');
                        // A track id containing '|' marks ex-distribution. The group id becomes
                        // its first segment without "ex" and with a minus sign, so "ex12|5" is
                        // stored as "-12".
                        if (spli.Length > 1)
                        {
                            string lid = spli[0].Replace("ex", "");
                            lid = "-" + lid;
                            id_gruppo = lid;
                        }
                        /*******************************/

                        DataRow nr = dt_p.NewRow();
                        nr["id_target"] = id;
                        nr["is_gruppo"] = is_gruppo;
                        nr["id_pista"] = id_gruppo;
                        nr["id_magazzino"] = id_magazzino;

                        nr["totale"] = totale_pista.ToString("N2");
                        nr["totale_proiezione"] = totale_pista_proiezione.ToString("N2");
                        nr["attivazioni_negozioproiezione"] = att_negozio_proiezione.ToString("N2");
                        nr["id_elaborazione"] = id_elaborazione;
                        nr["nome_pista"] = nome_pista;

                        // The store total is kept here because the loop below overwrites
                        // totale_pista, and calcola_produzione_reale needs the original amount.
                        Double totale_negozio = totale_pista;
                        dt_p.Rows.Add(nr);

                        //11-4-2021 INTRODUCO LA PRODUZIONE CALCOLATA DALLA ELABORAZIONE_PROIEZIONE

                        Double att_negozio_t = Convert.ToDouble(r["attivazioni"].Equals("") ? "0" : r["attivazioni"]);
                        if (att_negozio_t == 0)
                            att_negozio_t = Convert.ToDouble(r["attivazioni_percompenso"].Equals("") ? "0" : r["attivazioni_percompenso"]);
                        //PROVO A CALCOLARE LE ATTIVAZIONI
                        DataRow[] rows_att = ta_base.Select("idgruppo='" + id_gruppo.Trim() + "'");
                        Double scarto = 0;
                        Double at_tot = 0;
                        foreach (DataRow rx in rows_att)
                        {
                            Double x_attivazioni = Convert.ToDouble(rx["attivazioni"].Equals("") ? "0" : rx["attivazioni"]);
                            if (x_attivazioni == 0)
                                x_attivazioni = Convert.ToDouble(rx["attivazioni_percompenso"].Equals("") ? "0" : rx["attivazioni_percompenso"]);
                            // This reads the totalepista column, not totalepista_number.
                            t_pista = rx["totalepista"].ToString();
                            t_pista = t_pista.Replace("€", "").Trim();
                            totale_pista = Convert.ToDouble(t_pista);
                            scarto += totale_pista;
                            at_tot += x_attivazioni;
                        }
                        Double indice = 0;

                        if (at_tot > 0)
                        {
                            // indice is the group's value per activation. Totals of 100 and 300
                            // with 2 and 6 activations give 400 / 8 = 50, so a store with 2
                            // activations gets a real total of 100, and 3 projected activations
                            // give 150.
                            indice = scarto / at_tot;
                            Double totale_reale = indice * att_negozio_t;
                            Double totale_realeproiezione = indice * att_negozio_proiezione;
                            nr["totale_reale"] = totale_reale.ToString("N2");
                            nr["totale_realeproiezione"] = totale_realeproiezione.ToString("N2");
                            nr["attivazione_media"] = indice.ToString("N2");
                            nr["attivazioni_negozio"] = att_negozio_t.ToString("N2");
                        }
                        else
                        {
                            // When the group has no activations, both real totals are zero and
                            // attivazione_media and attivazioni_negozio stay unset.
                            nr["totale_reale"] = "0,00";
                            nr["totale_realeproiezione"] = "0,00";
                        }
                        // Adds this store's real-production rows to dt_pr, using its own total and
                        // activations.
                        calcola_produzione_reale(id_elaborazione, id, id_gruppo, id_magazzino, totale_negozio, att_negozio_t, ta_tot_attivazioni_altripdv, dt_pr);
                    }
                    else
                    {
                        Double attivazioni_negoziop = 0;
                        Double attivazioni_negozio = 0;
                        Double indice = 0;
                        // For ex tracks no activations are read, so attivazioni_negozio stays 0
                        // and only the equal split below can apply.
                        if(!id_pista.Contains("ex"))
                        {
                            attivazioni_negozio = Convert.ToDouble(r["attivazioni"]);
                            if (attivazioni_negozio == 0)
                                attivazioni_negozio = Convert.ToDouble(r["attivazioni_percompenso"]);
                            // The projection ratio is projected activations over actual ones: 40
                            // actual and 50 projected give 1.25. With no actual activations the
                            // ratio is 1.
                            attivazioni_negoziop = att_negozio_proiezione;
                            if (attivazioni_negozio > 0)
                                indice = attivazioni_negoziop / attivazioni_negozio;
                            else
                                indice = 1;
                        }
                        // When this is false and the track is not ex, the network row writes
                        // nothing.
                        if (attivazioni_negozio > 0)//la distribuzione pesata va calcolata solo se ci sono attivazioni nel periodo
                        {
                            // Each ta_totalepiste row of this group gives one store's weight in
                            // the split.
                            DataRow[] rows_att = ta_totalepiste.Select("idpista='" + id_gruppo + "'");
                            // Parent groups have no rows of their own, so their weights are
                            // rebuilt from the rows of their child groups.
                            if (rows_att.Length == 0 && is_gruppo.Equals("1"))//mancano le attivazioni per i gruppi che sono padri e quindi non hanno attivazioni
                            {
                                //prendo le attivazioni dell'articolo di default
                                rows_att = ta_totalepiste.Select("id_gruppo_padre='" + id_gruppo + "'");

                                if (rows_att.Length > 0)
                                {
                                    // Takes the distinct stores among the child rows. For each
                                    // store, the children's activations and weighted activations
                                    // are summed into a single row.
                                    System.Data.DataView view = new System.Data.DataView(rows_att.CopyToDataTable());
                                    System.Data.DataTable selected = view.ToTable(true, "idcentro");
                                    DataTable ta_tot_vendite_valenze = rows_att.CopyToDataTable().Clone();
                                    foreach (DataRow rx in selected.Rows)
                                    {
                                        Int32 ti = 0;
                                        decimal ix;
                                        ix = 0;
                                        string gruppo_padre = "";
                                        string gruppo_padre_tmp = "";
                                        string idcentro = rx["idcentro"].ToString() == null ? "" : rx["idcentro"].ToString();
                                        DataRow[] ini_rows_att = rows_att.CopyToDataTable().Select("idcentro='" + idcentro + "'");
                                        foreach (DataRow ry in ini_rows_att)
                                        {
                                            ti += Convert.ToInt32(ry["tot_attivazioni"]);
                                            ix += Convert.ToDecimal(ry["totvalenza"]);
                                            gruppo_padre_tmp = ry["id_gruppo_padre"].ToString() == null ? "" : ry["id_gruppo_padre"].ToString();
                                            gruppo_padre = gruppo_padre_tmp;
                                        }
                                        DataRow rn = ta_tot_vendite_valenze.NewRow();
                                        rn["tot_attivazioni"] = ti;
                                        rn["totvalenza"] = ix;
                                        // Every row here was selected by this parent id, so it is
                                        // the same for all of them. It fills both idpista and
                                        // id_gruppo_padre.
                                        rn["idpista"] = gruppo_padre_tmp;
                                        rn["id_gruppo_padre"] = gruppo_padre_tmp;
                                        rn["idcentro"] = idcentro;
                                        ta_tot_vendite_valenze.Rows.Add(rn);
                                    }
                                    // Selecting by the parent id again returns every summed row,
                                    // one per store.
                                    rows_att = ta_tot_vendite_valenze.Select("id_gruppo_padre='" + id_gruppo + "'");
                                }
                            }
                            
                            foreach (DataRow lr in rows_att)
                            {
                                Double produzionex = 0;
                                Double produzione_proiezionex = 0;
                                //valenze del pdv
                                Double valenza = Convert.ToDouble(lr["totvalenza"]);
                                if(valenza==0)
                                    valenza = Convert.ToDouble(lr["tot_attivazioni"]);

                                // scarto here is the store's projected activations, rounded to a
                                // whole number: a weight of 7 at a ratio of 1.25 gives 8.75, which
                                // rounds to 9.
                                Double scarto = Math.Round(valenza * indice,0);

                                string id_centrox = lr["idcentro"].ToString() == null ? "" : lr["idcentro"].ToString();
                                //la produzione viene suddivisa in base alla valenza
                                if (valenza > 0)
                                {
                                    // The network total is shared in proportion to the weight:
                                    // 1000 over 50 activations gives a store weighing 10 a share
                                    // of 200. The projected total is shared the same way, by
                                    // scarto over the projected activations.
                                    produzionex = (valenza / attivazioni_negozio) * totale_pista;
                                    if (attivazioni_negoziop > 0)
                                        produzione_proiezionex = (scarto / attivazioni_negoziop) * totale_pista_proiezione;
                                }

                                DataRow lnr = dt_p.NewRow();
                                lnr["id_target"] = id;
                                lnr["is_gruppo"] = is_gruppo;
                                lnr["id_pista"] = id_gruppo;
                                lnr["id_magazzino"] = id_centrox;
                                lnr["totale"] = produzionex.ToString("N2");
                                lnr["totale_proiezione"] = produzione_proiezionex.ToString("N2");
                                // For split rows the real total equals the split total; no group
                                // average is applied here.
                                lnr["totale_reale"] = produzionex.ToString("N2");
                                lnr["totale_realeproiezione"] = produzione_proiezionex.ToString("N2");
                                // The average per activation, or "0,00" when there is no
                                // production or no weight.
                                lnr["attivazione_media"] = (produzionex>0 && valenza>0) ? (produzionex/valenza).ToString("N2"):"0,00";
                                lnr["attivazione_mediaproiezione"] = (produzione_proiezionex>0 && scarto>0) ? (produzione_proiezionex/scarto).ToString("N2"):"0,00";
                                lnr["attivazioni_negozio"] = valenza.ToString("N2");
                                lnr["attivazioni_negozioproiezione"] = scarto.ToString("N2");
                                lnr["id_elaborazione"] = id_elaborazione;
                                lnr["nome_pista"] = nome_pista;
                                dt_p.Rows.Add(lnr);  
                                // Adds real-production rows for this store's share, with its
                                // weight as the activation count.
                                calcola_produzione_reale(id_elaborazione, id, id_gruppo, id_centrox, produzionex, valenza, ta_tot_attivazioni_altripdv, dt_pr);
                            }
                        }
                        else if (id_pista.Contains("ex")) //FACCIO LA DISTRIBUZIONE NEL CASO EX NON MI SERVONO ATTIVAZIONI
                        {
                            // An equal share goes to every distinct store found in ta_totalepiste
                            // for this elaboration, not only to the stores of this track.
                            DataTable dt_ex = ta_totalepiste.DefaultView.ToTable(true, "idcentro");
                            if (dt_ex.Rows.Count > 0)
                            {
                                string[] sp_ex = nome_pista.Split('|');
                                //estraggo il primo 
                                if (sp_ex.Length > 0)
                                    nome_pista = sp_ex[0];
                                string[] spli = id_pista.Split('|');

                                // Equal share: 900 over 3 stores gives 300 each.
                                Double total_x = totale_pista / dt_ex.Rows.Count;
                                // Rows are written only when the track id contains '|'. The
                                // negative id is built the same way as in the store branch.
                                if (spli.Length > 1)
                                {
                                    string lid = spli[0].Replace("ex", "");
                                    lid = "-" + lid;
                                    foreach (DataRow ri in dt_ex.Rows)
                                    {
                                        string id_mag = ri["idcentro"].ToString() == null ? "" : ri["idcentro"].ToString(); ;
                                        // This real-production row is written directly, with the
                                        // same store as operator and customer and one activation,
                                        // so premio_medio equals premio.
                                        DataRow lnr = dt_pr.NewRow();
                                        lnr["id_target"] = id;
                                        lnr["id_magazzino_operatore"] = id_mag;
                                        lnr["id_magazzino_cliente"] = id_mag;
                                        lnr["premio"] = total_x.ToString("N2");
                                        lnr["id_pista"] = lid;
                      
                                        lnr["premio_medio"] = total_x.ToString("N2");
                                        lnr["attivazioni"] = 1;
                                        lnr["id_elaborazione"] = id_elaborazione;
                                        dt_pr.Rows.Add(lnr);
                                        DataRow nr = dt_p.NewRow();
                                        nr["id_target"] = id;
                                        nr["id_pista"] = lid;
                                        nr["is_gruppo"] = is_gruppo;
                                        nr["id_magazzino"] = id_mag;
                                        // All four totals equal the equal share, and the
                                        // activation fields are 0.
                                        nr["totale"] = total_x.ToString("N2");
                                        nr["totale_reale"] = total_x.ToString("N2");
                                        nr["totale_proiezione"] = total_x.ToString("N2");
                                        nr["totale_realeproiezione"] = total_x.ToString("N2");
                                        nr["attivazione_media"] = 0;
                                        nr["attivazioni_negozio"] = 0;
                                        nr["id_elaborazione"] = id_elaborazione;
                                        nr["nome_pista"] = nome_pista;
                                        dt_p.Rows.Add(nr);
                            
                                    }

                                }
                            }
                        }
                       
                    }
                    
                }
            }
            #endregion

            // Nothing is inserted until the loop ends. An exception inside the loop leaves this
            // elaboration with its old rows already deleted and no new ones.
            List<String> l_q = new List<string>();
            // crea_insert_datatable returns statements for the rows of dt_p. Each one runs on the
            // shared command, whose parameters were cleared earlier.
            l_q = new Statement().crea_insert_datatable(dt_p, "target_elaborazione_produzione");
            foreach (string _st in l_q)
            {
                c_p.CommandText = _st;
                c_p.ExecuteNonQuery();

            }
            l_q = new List<string>();
            // Real-production rows from the store branch, from calcola_produzione_reale and from
            // the ex split.
            l_q = new Statement().crea_insert_datatable(dt_pr, "target_elaborazione_produzione_reale");
            foreach (string _st in l_q)
            {
                c_p.CommandText = _st;
                c_p.ExecuteNonQuery();
            }
            /***************APPENDO PRODUZIONE DIPENDENTE********************/
            try
            {

                Console.WriteLine("CALCOLO LA PRODUZIONE DIPENDENTE");
                DataTable dt_prod = new DataTable();
                // Each employee activation of this target is matched to the production row of its
                // store and group. The store is idcentro_destinazione when that is set, otherwise
                // idcentro, and a valenza of 0 counts as 1. The employee's production is the
                // store's total per activation times qta times valenza, and the projection uses
                // the projected total and activations the same way.
                String query_prod = " select @id_elaborazione as id_elaborazione, id_target, idoperatore, operatore, sum(qta * valenza) as attivazioni," + 
                                    "sum(qta*valenza*indice_proiezione) as attivazioni_proiezione,"+
                                    "sum(prod_dipendente) as totale_produzione," +
                                    "sum(prod_dipendente_proiezione) as totale_produzione_proiezione," +
                                    "idgruppo,nome_pista as gruppo,idcentro,isgruppo from " +
                                    "     (select t.*,p.is_gruppo as isgruppo, p.totale, p.totale_reale, p.attivazioni_negozio, p.nome_pista, (totale / attivazioni_negozio) * qta * valenza as prod_dipendente," +
                                    "(totale_proiezione / attivazioni_negozioproiezione) * qta * valenza as prod_dipendente_proiezione, p.id_elaborazione, p.id_target,attivazioni_negozioproiezione/attivazioni_negozio as indice_proiezione from " +
                                    " (select idoperatore, IF(idcentro_destinazione = 0, idcentro, idcentro_destinazione) as idcentro, idgruppo, id_gruppo_padre, qta, if(valenza=0,1,valenza) as valenza, operatore from target_dipendenti_attivazioni as t join target_dipendenti_elaborazione as e on t.id_elaborazione = e.id where e.id_target =@id_target ) as t " +"   join target_elaborazione_produzione as p on t.idcentro = p.id_magazzino and t.idgruppo = p.id_pista where p.id_elaborazione=@id_elaborazione) as p group by idoperatore,idgruppo,idcentro; ";
                ca = new MySqlDataAdapter(query_prod, connessione);
                ca.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
                ca.SelectCommand.Parameters.AddWithValue("@id_target", id);
                ca.Fill(dt_prod);
                Console.WriteLine("TROVATE " + dt_prod.Rows.Count.ToString() + " RIGHE DI PRODUZIONE");
                // A new command runs the employee inserts.
                c_p = connessione.CreateCommand();
                List<String> l_query_prod = new List<string>();
                l_query_prod = new Statement().crea_insert_datatable(dt_prod, " target_elaborazione_produzionedipendente");
                foreach (string _st in l_query_prod)
                {
                    c_p.CommandText = _st;
                    c_p.ExecuteNonQuery();
                }
                /*************E' NECESSARIO SCRIVERE ANCHE LE RIGHE NEL CASO DEI GRUPPI PER POTER CALCOLARE LE TOTALI CUMULATE MEDIANTE QUERY***************/
                query_prod = " select @id_elaborazione as id_elaborazione, id_target, idoperatore, operatore, sum(qta * valenza) as attivazioni," + 
                    "sum(qta*valenza*indice_proiezione) as attivazioni_proiezione,"+
                             "sum(prod_dipendente) as totale_produzione," +
                             "sum(prod_dipendente_proiezione) as totale_produzione_proiezione,"+
                             "id_gruppo_padre as idgruppo,nome_pista as gruppo,idcentro,isgruppo from " +
                             "(select t.*,p.is_gruppo as isgruppo,p.totale, p.totale_reale, p.attivazioni_negozio, p.nome_pista, (totale / attivazioni_negozio) * qta * valenza as prod_dipendente,"+
                            "(totale_proiezione / attivazioni_negozioproiezione) * qta * valenza as prod_dipendente_proiezione, p.id_elaborazione, p.id_target,attivazioni_negozioproiezione/attivazioni_negozio as indice_proiezione from " +
                             " (select idoperatore, IF(idcentro_destinazione = 0, idcentro, idcentro_destinazione) as idcentro, idgruppo, id_gruppo_padre, qta, valenza, operatore from target_dipendenti_attivazioni as t join target_dipendenti_elaborazione as e on t.id_elaborazione = e.id where e.id_target = @id_target ) as t " + "   join target_elaborazione_produzione as p on t.idcentro = p.id_magazzino and t.id_gruppo_padre = p.id_pista where p.id_elaborazione=@id_elaborazione) as p group by idoperatore,id_gruppo_padre,idcentro;";
                // The second pass repeats the calculation but joins and groups on id_gruppo_padre.
                // This gives each employee's totals per parent group and store under the parent
                // id; here valenza is used as stored, without replacing 0 with 1.
                dt_prod = new DataTable();
                ca = new MySqlDataAdapter(query_prod, connessione);
                ca.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
                ca.SelectCommand.Parameters.AddWithValue("@id_target", id);
                ca.Fill(dt_prod);
                Console.WriteLine("TROVATE " + dt_prod.Rows.Count.ToString() + " RIGHE DI PRODUZIONE");
                l_query_prod = new List<string>();
                // Rows from both passes go to the same table. The parent rows are told apart by
                // the parent id in idgruppo.
                l_query_prod = new Statement().crea_insert_datatable(dt_prod, " target_elaborazione_produzionedipendente");
                foreach (string _st in l_query_prod)
                {
                    c_p.CommandText = _st;
                    c_p.ExecuteNonQuery();
                }
                /**********************************************************************************/

            }
            catch (Exception e)
            {
                // Any error in the employee step is only written to the console. The production
                // rows already inserted stay in place, and the method returns normally.
                Console.WriteLine(e.Message);
                Console.WriteLine("ERRORE PRODUZIONE TARGET DIPENDENTI");
            }
            

        }
    }
}
