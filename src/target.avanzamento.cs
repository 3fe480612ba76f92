/*
 * Builds a DataSet that reports progress toward a sales target for one shop. When the shop
 * argument is empty or starts with "$", the first shop of the loaded list is used instead.
 * getAvanzamentoTarget_sudata resolves the shop and works out what share of the target period has
 * passed. It then loads activations, service weights and thresholds through the connection from
 * connect_master. For every target group whose progress is visible, it sums quantities and
 * weighted values per service and per operator, and projects them to the full period by dividing
 * by the elapsed share. The activations list, chart data, totals and, on request, employee
 * statistics are appended after the per-group tables.
 */
using BarcodeLib;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TenTec.Windows.iGridLib;
using System.Web.Services;
using VellevikPcConnection;
using MySql.Data.MySqlClient;

namespace AlraLix
{
    public partial class target
    {
        #region nuovi target dal 2023
        /// <summary>
        /// Returns tables in a fixed order: the group list first; then, for each visible group, an
        /// operator table named "operatori_" plus the group id and a progress table named with the
        /// group id; then DT_STATIPRATICA, DT_GRAFICO and TOTALI; and last the employee tables when
        /// avanzamento_dipendenti is true. If no shop row is found, the DataSet comes back empty.
        /// dal and al must parse as dates, and so must inizio_target and fine_target whenever
        /// giorni_lavorativi is zero.
        /// </summary>
        public DataSet getAvanzamentoTarget_sudata(string negozio, string dal, string al, string id_target, string codicetarget, string inizio_target, string fine_target, bool avanzamento_dipendenti)
        {
            #region settaggio variabili
            // Stays empty when no activation rows are found, and is then written as such on every
            // group row.
            string data_ultima_elaborazione = "";
            DataSet ds = new DataSet();
            DataTable elenco_target;
            DataTable dt_negozio = new DataTable();
            DB_Utility db_utility = new DB_Utility(ip_server,null);
            //se il negozio sono tutti i negozi
            DataTable elenco_negozio = new DataTable();
            // The caller's original shop name is kept, because the totals branch near the end
            // still needs to know whether a single shop or "all shops" was requested.
            string nomenegozio_orig = negozio;
            // An empty name or a "$" prefix means no specific shop, so the first row of
            // elenco_negozi supplies the name used for the lookup. When elenco_negozi has no rows,
            // the raw argument is looked up instead.
            if (this.elenco_negozi.Rows.Count > 0 && (negozio.StartsWith("$") || negozio.Equals("")))
            {
                string ragsoc = elenco_negozi.Rows[0]["nomecentro"]?.ToString() ?? "";
                DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                elenco_negozio = db.dammi_dati_centroByNome(ragsoc);
            }
            else
                elenco_negozio = new DB_Utility(ip_server, this.elenco_negozi).dammi_dati_centroByNome(negozio);
                       
            #endregion
            // Every calculation below depends on a resolved shop row; without one, nothing is
            // added to ds.
            if (elenco_negozio.Rows.Count > 0)
            {

                // From here on, negozio holds the resolved centre name. Each centre's name is
                // compared against it to decide which rows count as the reference shop.
                negozio = elenco_negozio.Rows[0]["nomecentro"]?.ToString() ?? "";
                string codicemagazzino = elenco_negozio.Rows[0]["numcodice"]?.ToString() ?? "";
                string ragsoc = elenco_negozio.Rows[0]["ragionesociale"]?.ToString() ?? "";

                // Loads the shop list by company name. The DataTable it returns is assigned but
                // not read anywhere below.
                dt_negozio = new DB_Utility(ip_server, this.elenco_negozi).dammi_elenco_negozi_ByRagsoc(ragsoc, this.elenco_negozi);
                daticentri dc = new daticentri(this.elenco_negozi);
                // dc is loaded for this warehouse code and then passed to the worked-days,
                // activations and chart helpers.
                dc.caricaMagazzinoPercodice(codicemagazzino);

                // Runs before the giorni_lavorativi check below.
                carica_target_pv(codicemagazzino, id_target);
                double giorni_target = 0;
                double giorni_lavorati = 0;
                // With no configured working days, calendar days are used. For a target from the
                // 1st to the 30th, giorni_target = 29 + 1 = 30, because both ends are inclusive.
                // giorni_lavorati is the fractional number of days since the start, so 10 days and
                // 6 hours gives 10.25.
                if (this.giorni_lavorativi == 0)
                {
                    DateTime inizio_t = Convert.ToDateTime(inizio_target);
                    giorni_target = (Convert.ToDateTime(fine_target) - inizio_t).TotalDays + 1;
                    giorni_lavorati = (DateTime.Now - inizio_t).TotalDays;
                }
                else
                {
                    // With configured working days, the period length is that setting. The days
                    // worked come from the shop helper over dal..al, passed as yyyyMMdd strings.
                    giorni_target = this.giorni_lavorativi;
                    string data_dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
                    string data_al = Convert.ToDateTime(al).ToString("yyyyMMdd");
                    giorni_lavorati = dammi_giorni_lavorati_negozio(data_dal, data_al,dc);
                }
                // Zero worked days would make perc_lavoro zero, and every projection below divides
                // by it. Half a day is therefore used as a floor.
                if (giorni_lavorati == 0)
                    giorni_lavorati = 0.5;
                // perc_lavoro is the elapsed share of the target period. For example, 15 of 30
                // days gives 50, so a value of 600 projects to 600*100/50 = 1200. It is capped at
                // 100 so that projections never drop below actual values once the period has
                // ended.
                double perc_lavoro = (giorni_lavorati * 100) / giorni_target;
                if (perc_lavoro > 100)
                    perc_lavoro = 100;
                //IL PRIMO DATATABLE SONO I PREMI
                 elenco_target = getGruppi_avanzamento_target(id_target);
                // dal, al and the last processing date are added as untyped columns so the caller
                // gets them on every group row.
                elenco_target.Columns.Add("dal");
                elenco_target.Columns.Add("al");
                elenco_target.Columns.Add("data_ultima_elaborazione");
                ds.Tables.Add(elenco_target);

                #region datatable totali
                // TOTALI receives one row per visible group, holding quantity, weighted value and
                // their projections as formatted strings.
                DataTable dt_totali = new DataTable();
                dt_totali.TableName = "TOTALI";
                dt_totali.Columns.Add("id_pista");
                dt_totali.Columns.Add("titolo_pista");
                dt_totali.Columns.Add("qta");
                dt_totali.Columns.Add("valenza");
                dt_totali.Columns.Add("proiezione_qta");
                dt_totali.Columns.Add("proiezione_valenza");
                #endregion
                #region carico attivazioni, valenze servizi e soglie
                DataTable dt_attivazioni = new DataTable();
                DataTable dt_valenza_servizi = new DataTable();
                DataTable dt_soglie = new DataTable();
                MySqlConnection con = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
               // Joins the target's processing runs to activations whose datadoc falls in dal..al,
               // compared as yyyyMMdd. Each activation state is then mapped through
               // target_stati_servizi. A state with no matching row gets id_statoattivazione 1, so
               // it counts as valid in the group filter below.
               string query = "select t.*,IFNULL(s.target,1) as id_statoattivazione from (select * from  (select * from target_dipendenti_elaborazione where id_target=@id_target) as e join (select * from target_dipendenti_attivazioni where datadoc>="+ Convert.ToDateTime(dal).ToString("yyyyMMdd") + " and datadoc<=" + Convert.ToDateTime(al).ToString("yyyyMMdd") + ") as t on e.id=t.id_elaborazione) as t LEFT JOIN target_stati_servizi as s on t.stato_attivazione=s.stato";

                MySqlDataAdapter da = new MySqlDataAdapter(query, con);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
               da.Fill(dt_attivazioni);
                // The last processing date is read from the first activation row only.
                if (dt_attivazioni.Rows.Count > 0)
                    data_ultima_elaborazione = dt_attivazioni.Rows[0]["data_ultima_elaborazione"]?.ToString() ?? "";
                // Every group row gets the same period and processing date.
                foreach(DataRow row_target in elenco_target.Rows)
                {
                    row_target["dal"] = dal;
                    row_target["al"] = al;
                    row_target["data_ultima_elaborazione"] = data_ultima_elaborazione;
                }

                //carico i punti delle collaborazioni sui servizi
                query = "select * from target_valenzaservizi";
                // All rows of target_valenzaservizi are loaded once. They are used to override a
                // sale's weight when it went through a consultant.
                da = new MySqlDataAdapter(query, con);
                da.Fill(dt_valenza_servizi);

                //caricare le soglie del negozio a seconda del gruppotarget
                query = "SELECT S.* FROM soglie_target_negozio as s join gruppi_target as g on s.idgruppo=g.id where g.id_target=@id_target";
                // Loads the thresholds for every group of this target. The lookup per group and
                // shop happens inside the centre loop.
                da = new MySqlDataAdapter(query, con);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                da.Fill(dt_soglie);
                #endregion
                #region Scorro elenco dei gruppi con avanzamento visibile
                // One pass per target group. Only groups whose progress is visible produce tables
                // and a TOTALI row.
                for (int i = 0; i < elenco_target.Rows.Count; i++)
                {
                    string raggruppamento = elenco_target.Rows[i]["raggruppamento"].ToString();
                    string idpista = elenco_target.Rows[i]["id"].ToString();
                    string titolo_pista = elenco_target.Rows[i]["gruppo"].ToString();
                    string avanzamenti_tutti = elenco_target.Rows[i]["avanzamenti_tutti_visibile"].ToString();
                    string avanzamento_visibile = elenco_target.Rows[i]["avanzamento_visibile"].ToString();
                    // The "all progress visible" flag both forces visibility and widens the centre
                    // loop to every shop in elenco_negozi.
                    if (avanzamenti_tutti.Equals("1"))
                        avanzamento_visibile = "1";
                    if (avanzamento_visibile.Equals("1"))
                    {

                        // The clone keeps the activation schema, so later Select calls work even
                        // when the group has no valid activations. CopyToDataTable throws on an
                        // empty array, hence the length check.
                        DataTable dt_centro = dt_attivazioni.Clone();
                        // Takes valid activations (state 1) that belong to the group directly or
                        // to one of its child groups through id_gruppo_padre.
                        DataRow[] rows = dt_attivazioni.Select("(idgruppo='" + idpista + "' or id_gruppo_padre='" + idpista + "') and id_statoattivazione=1");
                        if (rows.Length > 0)
                        {
                            dt_centro = rows.CopyToDataTable();
                        }
                        
                        //creazione avanzamenti gruppi 
                        DataTable dt_avanzamenti = new DataTable();
                        dt_avanzamenti.Columns.Add("idgruppo");
                        dt_avanzamenti.Columns.Add("gruppo");
                        dt_avanzamenti.Columns.Add("titolo");
                        dt_avanzamenti.Columns.Add("qta", typeof(int));
                        dt_avanzamenti.Columns.Add("dal");
                        dt_avanzamenti.Columns.Add("al");
                        dt_avanzamenti.Columns.Add("totvalenza");
                        dt_avanzamenti.Columns.Add("totvalenza_gruppo");
                        dt_avanzamenti.Columns.Add("qta_gruppo");
                        dt_avanzamenti.Columns.Add("soglia_gruppo");
                        dt_avanzamenti.Columns.Add("soglia");
                        dt_avanzamenti.Columns.Add("proiezione_negozio");
                        dt_avanzamenti.Columns.Add("proiezione_gruppo");
                        dt_avanzamenti.Columns.Add("percentuale_negozio");
                        dt_avanzamenti.Columns.Add("percentuale_gruppo");
                        

                        dt_avanzamenti.TableName = idpista;
                        DataRow row_total = dt_totali.NewRow();
                        row_total["id_pista"] = idpista;
                        row_total["titolo_pista"] = titolo_pista;
                        double qta_negozio = 0, tot_valenza_negozio = 0, proiezione_qta = 0, proiezione_valenza = 0, tot_qta_gruppo = 0, tot_valenza_gruppo = 0, proiezione_qta_gruppo = 0, proiezione_valenza_gruppo = 0;
                        // Working table that holds one row per centre and per service. It is
                        // collapsed to one row per service after the centre loop.
                        DataTable dt_avanzamenti_unify = new DataTable();
                        dt_avanzamenti_unify.Columns.Add("idgruppo");
                        dt_avanzamenti_unify.Columns.Add("gruppo");
                        dt_avanzamenti_unify.Columns.Add("titolo");
                        dt_avanzamenti_unify.Columns.Add("qta");
                        dt_avanzamenti_unify.Columns.Add("dal");
                        dt_avanzamenti_unify.Columns.Add("al");
                        dt_avanzamenti_unify.Columns.Add("totvalenza");
                        dt_avanzamenti_unify.Columns.Add("soglia");
                        dt_avanzamenti_unify.Columns.Add("totvalenza_gruppo");
                        dt_avanzamenti_unify.Columns.Add("qta_gruppo");
                        dt_avanzamenti_unify.Columns.Add("soglia_gruppo");
                        dt_avanzamenti_unify.Columns.Add("proiezione_negozio");
                        dt_avanzamenti_unify.Columns.Add("proiezione_gruppo");
                        dt_avanzamenti_unify.Columns.Add("percentuale_negozio");
                        dt_avanzamenti_unify.Columns.Add("percentuale_gruppo");
                        dt_avanzamenti_unify.Columns.Add("id_servizio");
                        #region datatble vendite operatori
                        // Collects per-operator sums from each centre. They are summed again
                        // across centres after the loop.
                        DataTable dt_vendite_operatori = new DataTable();
                        dt_vendite_operatori.Columns.Add("idoperatore", typeof(int));
                        dt_vendite_operatori.Columns.Add("operatore");
                        dt_vendite_operatori.Columns.Add("qta", typeof(int));
                        dt_vendite_operatori.Columns.Add("totvalenza", typeof(decimal));
                        dt_vendite_operatori.Columns.Add("idgruppo", typeof(int));
                        dt_vendite_operatori.Columns.Add("gruppo");
                        dt_vendite_operatori.Columns.Add("titolo");
                        dt_vendite_operatori.Columns.Add("id_sotto_premio", typeof(int));
                        dt_vendite_operatori.TableName = "operatori_" + idpista;
                        #endregion
                        // soglia_negozio is the reference shop's threshold, and soglia_gruppo is
                        // the sum of thresholds over every centre visited.
                        double soglia_negozio = 0,soglia_gruppo=0;
                        #region ciclo elenco centri
                        DataTable dt_centri = new DataTable();
                        // With all progress visible, every loaded shop is processed. Otherwise
                        // only the resolved shop is.
                        if (avanzamenti_tutti.Equals("1"))
                            dt_centri = this.elenco_negozi;
                        else
                            dt_centri = elenco_negozio;
                        
                        for (int k = 0; k < dt_centri.Rows.Count; k++)
                        {
                            string database = dt_centri.Rows[k]["Nomedb"].ToString();
                            string iplocal = dt_centri.Rows[k]["iplocal"].ToString();
                            string nomenegozio = dt_centri.Rows[k]["Nomecentro"].ToString();
                            string numcodice = dt_centri.Rows[k]["numcodice"].ToString();

                            // Valid activations of this centre are matched by magazzino against
                            // the centre name, with quotes doubled for the filter syntax. With no
                            // match, vendite_centro stays a column-less table and the loops below
                            // do nothing.
                            DataRow[] rows_centro = dt_centro.Select("magazzino='" + nomenegozio.Replace("'", "''") + "'");
                            DataTable vendite_centro = new DataTable();
                            if (rows_centro.Length > 0)
                                vendite_centro = rows_centro.CopyToDataTable();
                            #region se la vendita ha un consulente uso la valenza del servizio per quel consulente
                            // A non-empty, non-zero idcentro_destinazione marks a sale made
                            // through a consultant. The weight configured for that service and
                            // consultant then replaces the row's valenza before any totals are
                            // computed. Without a configured weight, the original valenza stays.
                            foreach (DataRow row in vendite_centro.Rows)
                            {
                                string id_consulente = row["idcentro_destinazione"]?.ToString() ?? "";
                                if (!id_consulente.Equals("") && !id_consulente.Equals("0"))
                                {
                                    string id_servizio = row["id_sotto_premio"]?.ToString() ?? "";
                                    DataRow[] rows_valenza = dt_valenza_servizi.Select("idcontributo='" + id_servizio + "' and idcentro='" + id_consulente + "'");
                                    if (rows_valenza.Length > 0)
                                    {
                                        row["valenza"] = rows_valenza[0]["valenza"];
                                    }
                                }
                            }
                            #endregion
                            #region raggruppo per vendite operatori
                            DataTable dati = dt_vendite_operatori.Clone();
                            // Groups by operator and service. Weighted value is the summed
                            // quantity times the valenza of the group's first row: rows with qta 2
                            // and 3 and a first-row valenza of 1.5 give 5 * 1.5 = 7.5.
                            // idoperatore, id_sotto_premio, qta and idgruppo must be non-null ints
                            // and valenza a non-null decimal, or Field throws.
                            var vendite_operatori = vendite_centro.AsEnumerable()
                               .GroupBy(row => new
                               {
                                   idoperatore = (int)row.Field<int>("idoperatore"),
                                   id_sotto_premio= (int)row.Field<int>("id_sotto_premio")
                               })
                               .Select(grp => new { grp = grp, row = grp.First() })
                               .Select(a => new
                            {
                               
                                idoperatore = a.grp.Key.idoperatore,
                                operatore = a.row.Field<string>("operatore"),
                                qta = (int)a.grp.Sum(r => r.Field<int>("qta")),
                                totvalenza = ((decimal)a.grp.Sum(r => r.Field<int>("qta"))) * ((decimal)a.row.Field<decimal>("valenza")),

                                idgruppo= (int)a.row.Field<int>("idgruppo"),
                                gruppo = a.row.Field<string>("gruppo"),
                                titolo = a.row.Field<string>("titolo"),
                                id_sotto_premio = a.grp.Key.id_sotto_premio
                            });
                            foreach (var a in vendite_operatori)
                            {
                                var newrow = dati.NewRow();
                                newrow["idoperatore"] = a.idoperatore;
                                newrow["operatore"] = a.operatore;
                                newrow["qta"] = a.qta;
                                newrow["totvalenza"] = a.totvalenza;
                                newrow["idgruppo"] = a.idgruppo;
                                newrow["gruppo"] = a.gruppo;
                                newrow["titolo"] = a.titolo;
                                newrow["id_sotto_premio"] = a.id_sotto_premio;
                                dati.Rows.Add(newrow);
                            }
                            // The tables have no primary key, so Merge appends the rows. The same
                            // operator and service can therefore appear once per centre until the
                            // re-grouping below.
                            dt_vendite_operatori.Merge(dati);
                            #endregion
                            //prendo la soglia del negozio
                            int soglia = 0;
                            // Looks up the threshold for this group and shop code. If there is
                            // none, the shop contributes 0.
                            DataRow[] rows_soglia = dt_soglie.Select("idgruppo='" + idpista + "' and idnegozio='" + numcodice + "'");
                            if (rows_soglia.Length > 0)
                                soglia = Convert.ToInt32(rows_soglia[0]["soglia"]);
                            if (nomenegozio.Equals(negozio))
                                soglia_negozio = soglia;
                            soglia_gruppo += soglia;

                            #region analisi righe attivazioni

                            // Groups by service only, with the same first-row-valenza rule as the
                            // operator grouping.
                            var query_raggruppata = vendite_centro.AsEnumerable()
                                .GroupBy(row => new
                                {
                                    id_sotto_premio = (int)row.Field<int>("id_sotto_premio")
                                })
                                .Select(grp => new { grp = grp ,row=grp.First()})
                                .Select(g => new {
                                    qta = (int)g.grp.Sum(r => r.Field<int>("qta")),
                                    totvalenza = ((decimal)g.grp.Sum(r => r.Field<int>("qta")))* ((decimal)g.row.Field<decimal>("valenza")),
                                    idgruppo = (int)g.row.Field<int>("idgruppo"),
                                    gruppo = g.row.Field<string>("gruppo"),
                                    titolo = g.row.Field<string>("titolo"),
                                    id_sotto_premio = g.grp.Key.id_sotto_premio
                                });
                            foreach (var g in query_raggruppata)
                            {
                                // The group columns always carry this centre's figures, so that
                                // summing them later gives group totals. soglia_gruppo here is
                                // only the centre's own threshold; the final rows take the summed
                                // value instead.
                                DataRow row_avanzamenti = dt_avanzamenti_unify.NewRow();
                                row_avanzamenti["qta"] = g.qta;
                                row_avanzamenti["totvalenza"] = g.totvalenza;
                                row_avanzamenti["idgruppo"] = g.idgruppo;
                                row_avanzamenti["gruppo"] = g.gruppo;
                                row_avanzamenti["titolo"] = g.titolo;
                               
                                row_avanzamenti["qta_gruppo"] = g.qta;
                                row_avanzamenti["totvalenza_gruppo"] = g.totvalenza;
                                row_avanzamenti["soglia_gruppo"] = soglia;
                                row_avanzamenti["id_servizio"] = g.id_sotto_premio;
                                // Only the reference shop feeds the shop quantity and value
                                // totals. Other centres get 0 in the shop columns, so the
                                // per-service shop sums below count just the reference shop.
                                if (nomenegozio.Equals(negozio))
                                {
                                    
                                    //scrivo le riche negozo di riferimento
                                    row_avanzamenti["qta"] = g.qta;
                                    row_avanzamenti["totvalenza"] = g.totvalenza;
                                    qta_negozio += g.qta;
                                    tot_valenza_negozio += (double)g.totvalenza;
                                    // The value projection is recomputed after the centre loop.
                                    // The quantity projection, however, keeps the value from this
                                    // line.
                                    proiezione_valenza = (tot_valenza_negozio * 100) / perc_lavoro;
                                    proiezione_qta = (qta_negozio * 100) / perc_lavoro;
                                }
                                else
                                {
                                    row_avanzamenti["qta"] = 0;
                                    row_avanzamenti["totvalenza"] = 0;
                                    row_avanzamenti["soglia"] = 0;
                                }
                                // Group totals include every centre visited, the reference shop
                                // among them.
                                tot_qta_gruppo += g.qta;
                                tot_valenza_gruppo += (double)g.totvalenza;
                                row_avanzamenti["dal"] = dal;
                                row_avanzamenti["al"] = al;
                                dt_avanzamenti_unify.Rows.Add(row_avanzamenti);
                            }

                            #endregion
                            

                            
                        }
                        #endregion
                        #region variabili per calcolo percentuale/proiezione negozio/gruppo
                        // Distinct (titolo, id_servizio) pairs. Each pair becomes one final row
                        // that adds up its per-centre rows.
                        var ids = dt_avanzamenti_unify.DefaultView.ToTable(true, "titolo", "id_servizio");
                        double  tot_valenza_gruppo_per = 0, tot_valenza_negozio_per = 0;
                        foreach (DataRow row in ids.Rows)
                        {
                            int qta_negozio_uni = 0, qta_g = 0;
                            double tot_valenza_negozio_per_unify = 0,totval_all=0,totval_g=0;
                            double tot_valenza_gruppo_per_unify = 0;
                            string titolo = row["titolo"]?.ToString() ?? "";
                            string id_se = row["id_servizio"]?.ToString() ?? "";
                            
                            // Quotes in the title are doubled for the filter expression, and
                            // id_servizio is compared as a number.
                            DataRow[] rows_filter_id = dt_avanzamenti_unify.Select("titolo='"+titolo.Replace("'", "''") + "' and id_servizio="+ id_se + "");
                            for(int k = 0; k < rows_filter_id.Length; k++)
                            {
                                qta_g += Convert.ToInt32(rows_filter_id[k]["qta_gruppo"]);
                                tot_valenza_gruppo_per_unify += Convert.ToDouble(rows_filter_id[k]["totvalenza_gruppo"]);
                                qta_negozio_uni += Convert.ToInt32(rows_filter_id[k]["qta"]);
                                tot_valenza_negozio_per_unify += Convert.ToDouble(rows_filter_id[k]["totvalenza"]);
                            }
                            DataRow new_row = dt_avanzamenti.NewRow();
                            // Group, name and title are copied from the first matching per-centre
                            // row.
                            new_row["idgruppo"] = rows_filter_id[0]["idgruppo"].ToString();
                            new_row["gruppo"] = rows_filter_id[0]["gruppo"].ToString();
                            new_row["titolo"] = rows_filter_id[0]["titolo"].ToString();
                            new_row["qta_gruppo"] = qta_g;
                            // Every final row carries the same summed group threshold and the same
                            // reference-shop threshold.
                            new_row["soglia_gruppo"] = soglia_gruppo;
                            new_row["totvalenza_gruppo"] = tot_valenza_gruppo_per_unify;
                            new_row["qta"] = qta_negozio_uni;
                            new_row["soglia"] = soglia_negozio;
                            new_row["totvalenza"] = tot_valenza_negozio_per_unify;
                            new_row["dal"] = dal;
                            new_row["al"] = al;
                            dt_avanzamenti.Rows.Add(new_row);
                            tot_valenza_gruppo_per += tot_valenza_gruppo_per_unify;
                            tot_valenza_negozio_per += tot_valenza_negozio_per_unify;
                        }
                         // Both projections scale the current weighted value to the full period
                         // through perc_lavoro.
                         proiezione_valenza = (tot_valenza_negozio_per * 100) / perc_lavoro;
                         proiezione_valenza_gruppo = (tot_valenza_gruppo_per * 100) / perc_lavoro;
                        // Progress against the threshold is the projected value over it, as a
                        // percentage. For example, a projection of 1200 against a threshold of
                        // 1000 gives 120.
                        double percentuale_negozio = (proiezione_valenza * 100) / soglia_negozio;
                        double percentuale_gruppo = (proiezione_valenza_gruppo * 100) / soglia_gruppo;
                        // These four values are the same for every row of the group and are stored
                        // as two-decimal strings.
                        foreach (DataRow row_c in dt_avanzamenti.Rows)
                        {
                            row_c["proiezione_negozio"] = proiezione_valenza.ToString("N2");
                            row_c["proiezione_gruppo"] = proiezione_valenza_gruppo.ToString("N2");
                            row_c["percentuale_negozio"] = percentuale_negozio.ToString("N2");
                            row_c["percentuale_gruppo"] = percentuale_gruppo.ToString("N2");
                        }
                        #endregion
                        #region sommo valori operatori
                        try
                        {
                            // Re-sums the per-centre operator rows, so that each operator and
                            // service pair gets one row with its total quantity and weighted value
                            // across centres.
                            var query_operatori= dt_vendite_operatori.AsEnumerable()
                               .GroupBy(row => new
                               {
                                   id_sotto_premio  = (int)row.Field<int>("id_sotto_premio"),
                                   idoperatore = (int)row.Field<int>("idoperatore")
                               })
                               .Select(grp => new { grp = grp, row = grp.First() })
                               .Select(a => new
                               {

                                   idoperatore = a.grp.Key.idoperatore,
                                   idservizio = a.grp.Key.id_sotto_premio,
                                   totvalenza = ((decimal)a.grp.Sum(r => (decimal)r.Field<decimal>("totvalenza"))),
                                   totqta = (int)a.grp.Sum(r => r.Field<int>("qta")),
                                   operatore = a.row.Field<string>("operatore"),
                                   idgruppo = (int)a.row.Field<int>("idgruppo"),
                                   gruppo = a.row.Field<string>("gruppo"),
                                   titolo = a.row.Field<string>("titolo"),
                                   id_sotto_premio = (int)a.row.Field<int>("id_sotto_premio"),
                               });
                            // Clone keeps the schema and the "operatori_" table name but no rows,
                            // so the table is rebuilt only from the summed results.
                            dt_vendite_operatori = dt_vendite_operatori.Clone();
                            foreach (var a in query_operatori)
                            {
                                DataRow row_w = dt_vendite_operatori.NewRow();
                                // Values are passed in the column order of the schema: operator
                                // id, name, quantity, value, group id, group, title, service id.
                                dt_vendite_operatori.Rows.Add(a.idoperatore, a.operatore, a.totqta, a.totvalenza, a.idgruppo, a.gruppo, a.titolo,a.id_sotto_premio);
                                
                            }
                        }catch(Exception ex)
                        {
                            throw;
                        }
                        #endregion
                        // The rebuilt operator table is added first, then the per-service progress
                        // table.
                        ds.Tables.Add(dt_vendite_operatori);

                        ds.Tables.Add(dt_avanzamenti);
                        //calcolo avanzamento negozio.. filtro per nomenegozio
                        if (!nomenegozio_orig.StartsWith("$") && !nomenegozio_orig.Equals(""))
                        {
                            // Quantities use N0 and values use N2, both formatted with the current
                            // culture.
                            row_total["qta"] = qta_negozio.ToString("N0");
                            row_total["valenza"] = tot_valenza_negozio.ToString("N2");
                            row_total["proiezione_qta"] = proiezione_qta.ToString("N2");
                            row_total["proiezione_valenza"] = proiezione_valenza.ToString("N2");
                        }
                        else
                        {   
                            row_total["qta"] = tot_qta_gruppo.ToString("N0");
                            row_total["valenza"] = tot_valenza_gruppo.ToString("N2");
                            double proiezione_qta_nogruppo = (tot_qta_gruppo * 100) / perc_lavoro;
                            double proiezione_valenza_nogruppo = (tot_valenza_gruppo * 100) / perc_lavoro;
                            row_total["proiezione_qta"] = proiezione_qta_nogruppo.ToString("N2");
                            row_total["proiezione_valenza"] = proiezione_valenza_nogruppo.ToString("N2");
                        }

                        dt_totali.Rows.Add(row_total);
                    }
                }
                #endregion
                //aggiungo attivazioni
                DataTable attivazioni = dammi_attivazioni_constato(id_target, dal, al, dc);

                Utility_lib util = new Utility_lib(ip_server);
                // Requests DateTime type through Utility_lib for the four date columns before the
                // table is named DT_STATIPRATICA.
                util.ConvertColumnType(attivazioni, "datadoc", typeof(DateTime));
                util.ConvertColumnType(attivazioni, "data_attivazione_servizio", typeof(DateTime));
                util.ConvertColumnType(attivazioni, "data_nascita", typeof(DateTime));
                util.ConvertColumnType(attivazioni, "data_privacy", typeof(DateTime));
                attivazioni.TableName = "DT_STATIPRATICA";
                ds.Tables.Add(attivazioni);

               
                // The chart table is given the same worked days and period length that were used
                // for the projections above.
                DataTable dt_grafico = getAvanzamentoTarget_pergrafico(dc, id_target, codicetarget, giorni_lavorati, giorni_target, dal, al);
                dt_grafico.TableName = "DT_GRAFICO";
                ds.Tables.Add(dt_grafico);
                // TOTALI is added only now, after all its per-group rows were filled in the loop.
                ds.Tables.Add(dt_totali);
                #region elaboro avanzamento target dipendenti
                if (avanzamento_dipendenti)
                {
                    // Employee statistics are loaded for the same target and period, with the true
                    // flag. Their tables are appended in the order shown.
                    targetdipendenti_statistiche tgd_stats = new targetdipendenti_statistiche(this.ip_server, this.elenco_negozi, this.elenco_negozi_tutti);
                    tgd_stats.carica_target_dipendenti(id_target, dal, al,true);
                    ds.Tables.Add(tgd_stats.dt_attivazioni_dipendenti);
                    // The datadoc column of the employee activations is converted after that table
                    // has been added to ds.
                    util.ConvertColumnType(tgd_stats.dt_attivazioni_dipendenti, "datadoc", typeof(DateTime));
                    ds.Tables.Add(tgd_stats.dt_piste_servizitarget);

                    ds.Tables.Add(tgd_stats.dt_piste_servizitarget_oggi);
                    ds.Tables.Add(tgd_stats.dt_piste_servizitarget_ieri);
                    ds.Tables.Add(tgd_stats.dt_piste_servizitarget_settimana);
                }
                #endregion
            }            
            
            // An empty DataSet is returned when no shop could be resolved.
            return ds;
        }
        #endregion
    }
}
