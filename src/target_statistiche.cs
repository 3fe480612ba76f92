/*
 * Computes how far each shop, or each company, has come toward the thresholds of active prize
 * targets. It then stores the results, runs the employee calculation and can e-mail an export. The
 * constructor and carica_impostazioni_iniziali build the table schemas.
 * avvia_elaborazione_automatica reads the configuration and selects targets. For each target it
 * keeps only the shops where the target is visible, gets pista totals from the target helper, then
 * calls elabora_target and salva_elaborazione_target once per company or once overall. Many fields
 * (the selected target's id, dates, code, title and threshold type, plus the totals tables) are
 * shared state: they are set per target before those calls and are read by carica_soglie_negozi
 * and the other steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VodaPcConnection;
using MySql.Data.MySqlClient;
using System.Windows.Forms;
using System.IO;
using CompressData;
using Microsoft.Reporting.WinForms;

namespace AlraLix
{
    public partial class target_statistiche
    {
        private Label label_descrizione = null;
        private string ip_server = "";
        /// <summary>
        /// Shops in scope for the current target; avvia_elaborazione_automatica replaces it with
        /// the shops where the target is visible.
        /// </summary>
        private DataTable elenco_negozi = new DataTable();
        /// <summary>
        /// Every shop; avvia_elaborazione_automatica reloads it from the database before
        /// processing.
        /// </summary>
        private DataTable elenco_negozi_tutti = new DataTable();

        /// <summary>
        /// Per-shop row holding the projection index and company; carica_soglie_negozi looks shops
        /// up here by idcentro, and the table is cleared at the start of every target.
        /// </summary>
        public DataTable elenconegozio_congiorniapertura_new = new DataTable();
      /// <summary>
      /// The fields from here to azienda_selezionata describe the target being processed and are
      /// overwritten for each row of the target query.
      /// </summary>
      private string id_target_selezionato = "";
        private string dal_target_selezionato = "";
        private string al_target_selezionato = "";
        private string codice_target_selezionato = "";
        private string target_selezionato = "";
        private string tiposoglia_selezionata = "";
        private string azienda_selezionata = "";
        public bool soglie_invertite = false;
        /// <summary>
        /// Read from configurazioni; when true, sales recorded at other shops but started from a
        /// shop are added to that shop's "reale" totals.
        /// </summary>
        private bool vendita_altri_pdv = false;
        public DataTable elenco_attivazioni_constati = new DataTable();
        private target obj_tar = null;
        public DataTable elenco_bonus = new DataTable();
        public DataSet ds_risultati = new DataSet();
        public DataSet ds_risultati_finetarget = new DataSet();
        public DataSet ds_totalipiste = new DataSet();
        public DataSet ds_totalipiste_finetarget = new DataSet();
        public DataSet ds_elenco_soglienegozi = new DataSet();
        private DataTable dt_bonus_calcolati = new DataTable();
        /// <summary>
        /// Other-shop sales returned by reference from the target helper; the per-company loop
        /// restores it from a snapshot before each company.
        /// </summary>
        public DataTable elencovendite_altropdv = new DataTable();
        /// <summary>
        /// Pista totals for the current scope, with columns idgruppo, id_gruppo_padre, idcentro,
        /// idcentro_partenza, totale, valenza and totali_aggiunti as read by carica_soglie_negozi.
        /// </summary>
        public DataTable totali_piste = new DataTable();
        public DataTable totali_piste_finetarget = new DataTable();
        /// <summary>
        /// Totals for all companies at once; the per-company loop copies each company's rows into
        /// totali_piste.
        /// </summary>
        public DataTable totali_piste_azienda = new DataTable();
        public DataTable totali_piste_azienda_finetarget = new DataTable();
        public DataTable elenco_soglie = new DataTable();
        public DataTable totali_soglie_servizi = new DataTable();
        /// <summary>
        /// One row per shop and pista threshold, with the columns defined in
        /// crea_datatable_soglienegozi and the values filled by carica_soglie_negozi.
        /// </summary>
        public DataTable elenco_soglie_negozi = new DataTable();
        public DataTable elenco_indiceproiezione = new DataTable();
        public DataTable dt_soglie_gate = new DataTable();
        private List<string>piste_daricalcolare = new List<string>();
        private List<string> premi_secondari = new List<string>();

        public string ultima_elaborazione = "";
        public List<string> aziende_elaborazione = new List<string>();
        public string pdv_elaborazione = "";

        /// <summary>
        /// Keeps the server address and both shop tables, then builds the empty schemas the other
        /// methods write into.
        /// </summary>
        public target_statistiche(string ip_server, DataTable elenco_negozi,DataTable elenco_negozi_tutti)
        {
            this.ip_server = ip_server;
            this.elenco_negozi = elenco_negozi;
            this.elenco_negozi_tutti = elenco_negozi_tutti;
            // Must run before any row is added, because the tables start without columns.
            carica_impostazioni_iniziali();
        }
        private void carica_impostazioni_iniziali()
        {
            // Columns added without a type hold strings; only indice_proiezione is decimal, so the
            // projection index can be read back as a number.
            elenconegozio_congiorniapertura_new.Columns.Add("idcentro");
            elenconegozio_congiorniapertura_new.Columns.Add("nomecentro");
            elenconegozio_congiorniapertura_new.Columns.Add("giorni_apertura");
            elenconegozio_congiorniapertura_new.Columns.Add("giorni_lavorati");
            elenconegozio_congiorniapertura_new.Columns.Add("indice_proiezione",typeof(decimal));
            elenconegozio_congiorniapertura_new.Columns.Add("azienda");
            totali_soglie_servizi.Columns.Add("id_servizio");
            totali_soglie_servizi.Columns.Add("totale", typeof(decimal));
            // The helper gets the in-scope shop table for both arguments here;
            // avvia_elaborazione_automatica rebuilds it with the full shop list.
            obj_tar = new target(ip_server, elenco_negozi, elenco_negozi);
            crea_datatable_soglienegozi();
            dt_soglie_gate.Columns.Add("idgate");
            dt_soglie_gate.Columns.Add("soglia");
        }
        private void crea_datatable_soglienegozi()
        {
            // Columns without typeof are string columns, so numbers assigned to them are stored as
            // text; the counts are written already formatted with N0 or N2.
            elenco_soglie_negozi.Columns.Add("idcentro");
            elenco_soglie_negozi.Columns.Add("magazzino");
            elenco_soglie_negozi.Columns.Add("idgruppo");
            elenco_soglie_negozi.Columns.Add("pista");
            elenco_soglie_negozi.Columns.Add("soglia");
            elenco_soglie_negozi.Columns.Add("attivazioni");
            elenco_soglie_negozi.Columns.Add("attivazioni_valenza", typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("proiezione_attivazioni");
            elenco_soglie_negozi.Columns.Add("proiezione_valenza", typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("percentuale_attivazioni_ora");
            elenco_soglie_negozi.Columns.Add("percentuale_valenza_ora", typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("percentuale_attivazioni_finetarget");
            elenco_soglie_negozi.Columns.Add("percentuale_valenza_finetarget" , typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("attivazioni_reali");
            elenco_soglie_negozi.Columns.Add("attivazioni_reali_valenza", typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("proiezione_reale_attivazioni");
            elenco_soglie_negozi.Columns.Add("proiezione_reale_valenza", typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("percentuale_reale_attivazioni_ora",typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("percentuale_reale_valenza_ora", typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("percentuale_reale_attivazioni_finetarget",typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("percentuale_reale_valenza_finetarget", typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("raggruppamento");
            elenco_soglie_negozi.Columns.Add("media_giorno", typeof(Decimal));
            elenco_soglie_negozi.Columns.Add("soglie_suvalenza");
        }
        /// <summary>
        /// Fills each threshold row with its shop's totals, projections and percentages. An empty
        /// azienda accepts every company; otherwise only shops of that company are filled. Rows
        /// that are skipped or that fail keep an empty attivazioni and are dropped at the end.
        /// </summary>
        private void carica_soglie_negozi(string azienda)
        {
            foreach (DataRow dr in elenco_soglie_negozi.Rows)
            {
                try {
                    // Only the value "1" marks a threshold measured on valenza-weighted totals;
                    // this choice changes only how media_giorno is computed.
                    bool valenza = (dr["soglie_suvalenza"]?.ToString() ?? "").Equals("1") ? true : false;
                    string idcentro = dr["idcentro"]?.ToString() ?? "";
                    DataRow[] rows_indice = elenconegozio_congiorniapertura_new.Select("idcentro='" + idcentro + "'");
                    // A shop without a row in the projection table is skipped, so its threshold
                    // row stays unfilled.
                    if (rows_indice.Length > 0 && (rows_indice[0]["azienda"].Equals(azienda) || azienda.Equals("")))
                    {
                        double indice_proiezione = Convert.ToDouble(rows_indice[0]["indice_proiezione"]?.ToString() ?? "");
                        string idgruppo = dr["idgruppo"]?.ToString() ?? "";
                        int media_giorno = 0;
                        // A soglia of 0 does not throw: the double divisions below give infinity
                        // or NaN in the percentages.
                        double soglia = Convert.ToDouble(dr["soglia"]);
                        double totale = 0;
                        double valenza_totale = 0;
                        double totale_reale = 0;
                        double valenza_totale_reale = 0;
                        if(totali_piste.Rows.Count>0)
                        {
                            // Sums the pista itself and every child pista whose id_gruppo_padre is
                            // this pista, for this shop only.
                            DataRow[] rows_totale = totali_piste.Select("(idgruppo='" + idgruppo + "' or id_gruppo_padre='" + idgruppo + "') and idcentro='" + idcentro + "'");
                            foreach(DataRow dt in rows_totale)
                            {
                                double totale_pista = Convert.ToDouble(dt["totale"]);
                                double valenza_pista = Convert.ToDouble(dt["valenza"]);
                                string totali_aggiunti = dt["totali_aggiunti"]?.ToString() ?? "";
                                // An empty totali_aggiunti counts as 0, so it subtracts nothing
                                // from the real total.
                                if (totali_aggiunti.Equals("")) totali_aggiunti = "0";
                                double totali_aggiunti_def = Convert.ToDouble(totali_aggiunti);
                                totale = totale + totale_pista;
                                // Valenza weights each count; for example 10 activations at
                                // valenza 1.5 add 15.
                                valenza_totale = valenza_totale + (totale_pista * valenza_pista);
                                string idcentro_partenza = dt["idcentro_partenza"]?.ToString() ?? "";
                                // Only sales that started from this shop count as real, minus the
                                // added amounts; for example totale 12 with totali_aggiunti 3 adds
                                // 9.
                                if(idcentro.Equals(idcentro_partenza))
                                {
                                    totale_reale = totale_reale +( totale_pista - totali_aggiunti_def);
                                    valenza_totale_reale = valenza_totale_reale + ((totale_pista - totali_aggiunti_def) * valenza_pista);
                                }
                            }
                        }
                        // Sales recorded at other shops whose starting shop is this one add to the
                        // real figures only, not to totale.
                        if (vendita_altri_pdv && elencovendite_altropdv.Rows.Count > 0)
                        {
                            DataRow[] rows_totale = elencovendite_altropdv.Select("(idgruppo='" + idgruppo + "' or id_gruppo_padre='" + idgruppo + "') and idcentro_partenza='" + idcentro + "'");
                            foreach (DataRow dt in rows_totale)
                            {
                                double totale_pista = Convert.ToDouble(dt["totale"]);
                                double valenza_pista = Convert.ToDouble(dt["valenza"]);
                                totale_reale = totale_reale + totale_pista;
                                valenza_totale_reale = valenza_totale_reale + (totale_pista * valenza_pista);
                            }
                        }

                        // attivazioni is written as an N0 string; a filled value here is what
                        // keeps the row in the filter at the end of the method.
                        dr["attivazioni"] = totale.ToString("N0");
                        dr["attivazioni_valenza"] = valenza_totale;
                        // The projection multiplies the current count by the shop's index; for
                        // example 40 activations with index 1.25 gives 50.
                        dr["proiezione_attivazioni"] = (totale * indice_proiezione).ToString("N0");
                        dr["proiezione_valenza"] = valenza_totale * indice_proiezione;
                        // Percentage of the threshold reached now; for example 40 of a soglia of
                        // 50 gives 80.
                        dr["percentuale_attivazioni_ora"] = ((totale / soglia) * 100);
                        dr["percentuale_valenza_ora"] = (( valenza_totale/ soglia) * 100).ToString("N2");
                        dr["percentuale_attivazioni_finetarget"] = (((totale * indice_proiezione) / soglia) * 100).ToString("N2");
                        dr["percentuale_valenza_finetarget"] = (((valenza_totale * indice_proiezione) / soglia) * 100).ToString("N2");
                        dr["attivazioni_reali"] = totale_reale.ToString("N0");
                        dr["attivazioni_reali_valenza"] = valenza_totale_reale;
                        dr["proiezione_reale_attivazioni"] = (totale_reale * indice_proiezione).ToString("N0");
                        dr["proiezione_reale_valenza"] = (valenza_totale_reale * indice_proiezione);
                        dr["percentuale_reale_attivazioni_ora"] = ((totale_reale / soglia) * 100).ToString("N2");
                        dr["percentuale_reale_valenza_ora"] = (( valenza_totale_reale/ soglia) * 100).ToString("N2");
                        dr["percentuale_reale_attivazioni_finetarget"] = (((totale_reale * indice_proiezione) / soglia) * 100).ToString("N2");
                        dr["percentuale_reale_valenza_finetarget"] = (((valenza_totale_reale * indice_proiezione) / soglia) * 100).ToString("N2");
                        // Remaining amount divided by the index and rounded up, or 0 once the
                        // threshold is met; for example soglia 100, totale 40 and index 1.5 give
                        // ceil(60 / 1.5) = 40.
                        if (!valenza)
                            media_giorno = Convert.ToInt32((soglia - totale) > 0 ? Math.Ceiling((soglia - totale) / indice_proiezione) : 0);
                        else
                            media_giorno = Convert.ToInt32((soglia - valenza_totale) > 0 ? Math.Ceiling((soglia - valenza_totale) / indice_proiezione) : 0);
                        dr["media_giorno"] = media_giorno;
                    }
                }
                catch(Exception exsoglie)
                {
                    // A failing row is only logged; the loop moves on to the next threshold row.
                    Console.WriteLine("1 " + exsoglie.Message);
                }
            }
            // Keeps only rows filled in this pass, because unfilled rows hold null and fail the
            // comparison. If none were filled, the table is left as it is. Either way the field
            // then refers to a new table object.
            elenco_soglie_negozi = elenco_soglie_negozi.Select("attivazioni<>''").Length>0?elenco_soglie_negozi.Select("attivazioni<>''").CopyToDataTable():elenco_soglie_negozi;
        }
        /// <summary>
        /// Processes prize targets: one given id when id_target is set, otherwise the targets
        /// active now or on data. With solo_dipendenti true the shop-level steps are skipped and
        /// only the employee calculation and e-mail run for each target.
        /// </summary>
        public void avvia_elaborazione_automatica(string data,bool solo_dipendenti,string id_target)
        {
            DataTable dt_aziende = new DataTable();
          operatori op = new operatori(ip_server, null, null);
            dt_aziende= op.caricaDtAziende();
            DB_Utility dbu = new DB_Utility(ip_server, null);
            elenco_negozi_tutti = dbu.dammi_elenco_negozi_ByRagsoc("",null);
            // Rebuilds the target helper on the freshly loaded full shop list.
            obj_tar = new target(ip_server, elenco_negozi_tutti, elenco_negozi_tutti);
            MySqlConnection conn;
            // Opened once for all targets; the finally block closes it.
            conn = new Connessione().connect_master(ip_server);
            try
            {
            string sql = "select vendita_altripdv from configurazioni";
            MySqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            MySqlDataReader rdr = cmd.ExecuteReader();
            // If configurazioni has several rows, the last one read decides the flag.
            while (rdr.Read())
            {
                vendita_altri_pdv = (!Convert.IsDBNull(rdr["vendita_altripdv"])) && Convert.ToString(rdr["vendita_altripdv"]).Equals("1") == true ? true : false;
            }
            rdr.Close();
            // With a target id, the four employee result tables are emptied completely.
            if(!id_target.Equals(""))
            {
                cmd.CommandText = "delete from target_dipendenti_pisteservizi;delete from target_dipendenti_pisteservizi_ieri;delete from target_dipendenti_pisteservizi_oggi;delete from target_dipendenti_pisteservizi_settimana;";
                cmd.ExecuteNonQuery();
            }
            else
            {
                // Removes employee rows whose elaborazione no longer exists and empties the three
                // per-period tables.
                cmd.CommandText = "delete from target_dipendenti_pisteservizi where id_elaborazione not in (select id from target_dipendenti_elaborazione);delete from target_dipendenti_pisteservizi_ieri;delete from target_dipendenti_pisteservizi_oggi;delete from target_dipendenti_pisteservizi_settimana;";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "select * from target_dipendenti_elaborazione where id_target=@id_target";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@id_target", id_target);
                rdr = cmd.ExecuteReader();
                string id_elaborazione = "";
                while (rdr.Read())
                {
                    id_elaborazione = rdr["id"]?.ToString() ?? "";
                }
                rdr.Close();
                if(!id_elaborazione.Equals(""))
                {
                    cmd.CommandText = "delete from target_dipendenti_pisteservizi where id_elaborazione=@id_elaborazione;delete from target_dipendenti_pisteservizi_ieri where id_elaborazione=@id_elaborazione;";
                    cmd.CommandText += " delete from target_dipendenti_pisteservizi_oggi where id_elaborazione=@id_elaborazione;delete from target_dipendenti_pisteservizi_settimana where id_elaborazione=@id_elaborazione;";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
                    cmd.ExecuteNonQuery();
                }
            }
            // The id takes priority over the date; with neither, the targets whose range contains
            // the current time are chosen.
            if(!id_target.Equals(""))
                sql = "select * from premi where id=@id_target";
            else if (data.Equals(""))
                sql = "select * from premi where target=1 and data_dal<=now() and data_al>=now();";
            else if (!data.Equals(""))
                sql = "select * from premi where target=1 and data_dal<=" + Convert.ToDateTime(data).ToString("yyyyMMdd") + " and data_al>=" + Convert.ToDateTime(data).ToString("yyyMMdd") + ";";
           
            DataTable dt_target = new DataTable();
            MySqlDataAdapter mda = new MySqlDataAdapter(sql, conn);
            // The parameter is added in every case; only the query by id uses it.
            mda.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            mda.Fill(dt_target);
            foreach (DataRow dr in dt_target.Rows)
            {
                string email_destinatari = dr["destinatari_email"]?.ToString() ?? "";
                string email_orario = dr["orario_email"]?.ToString() ?? "";
                string descrizionetarget = dr["titolo"]?.ToString() ?? "";
                string idoperatore_inserimento = dr["id_operatore"]?.ToString() ?? "";
                // Projection rows of the previous target must not leak into this one.
                elenconegozio_congiorniapertura_new.Rows.Clear();
                string id_target_corrente = dr["id"]?.ToString() ?? "";
                string tipo_soglia = dr["tipo_soglia"]?.ToString() ?? "";
                // These assignments feed the shared fields that elabora_target,
                // salva_elaborazione_target and the employee calculation read.
                tiposoglia_selezionata = tipo_soglia;
                id_target_selezionato = id_target_corrente;
                dal_target_selezionato = dr["data_dal"]?.ToString() ?? "";
                al_target_selezionato = dr["data_al"]?.ToString() ?? "";
                codice_target_selezionato = dr["codice_target"]?.ToString() ?? "";
                target_selezionato = dr["titolo"]?.ToString() ?? "";
                try
                {
                    if (!solo_dipendenti)
                    {
                        // Removes leftover placeholder rows, then marks this target's stored runs
                        // as 'IN ELABORAZIONE' with no ultima_elaborazione. Those placeholder rows
                        // are deleted only after the new results are saved.
                        cmd.CommandText = "delete from target_elaborazione where id_premio=@id_premio and azienda='IN ELABORAZIONE';update target_elaborazione set ultima_elaborazione=null,azienda='IN ELABORAZIONE' where id_premio=@id_premio";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@id_premio", id_target_corrente);
                        cmd.ExecuteNonQuery();
                        // Works on a copy so the added MANTENERE column and the filtering leave
                        // elenco_negozi_tutti untouched.
                        DataTable elenco_negozi = elenco_negozi_tutti.Copy();
                        elenco_negozi.Columns.Add("MANTENERE");
                        foreach (DataRow dr_n in elenco_negozi.Rows)
                        {
                            string databasecentro = dr_n["nomedb"]?.ToString() ?? "";
                            // Each shop has its own database, named in nomedb, holding its premi
                            // table; cmd still carries the @id_premio parameter set above.
                            sql = "select visibile from " + databasecentro + ".premi where id=@id_premio";
                            cmd.CommandText = sql;
                            rdr = cmd.ExecuteReader();
                            bool visibile = false;
                            while (rdr.Read())
                            {
                                string visibile_txt = Convert.IsDBNull(rdr["visibile"]) ? "NO" : System.Convert.ToString(rdr["visibile"]);
                                // Only the text "SI" makes the target visible; a null value counts
                                // as "NO".
                                visibile = visibile_txt.Equals("SI");
                            }
                            rdr.Close();
                            if (visibile)
                                dr_n["mantenere"] = "1";
                        }
                        // When no shop is visible, an empty table with the same columns is used.
                        elenco_negozi = elenco_negozi.Select("mantenere='1'").Length>0 ? elenco_negozi.Select("mantenere='1'").CopyToDataTable() : elenco_negozi.Clone();
                        // The field now holds the visible shops, and the employee calculation
                        // below also reads it.
                        this.elenco_negozi = elenco_negozi;
                        if (!solo_dipendenti)
                        {
                            // Threshold type "A" processes each company separately; any other type
                            // processes all visible shops together.
                            if (tipo_soglia.Equals("A"))
                            {
                                // Distinct company values among the visible shops, one iteration
                                // each.
                                DataTable dt_aziende_target = elenco_negozi.DefaultView.ToTable(true, "azienda");
                                // Totals for every visible shop are fetched once and then sliced
                                // by company in the loop.
                                totali_piste_azienda = obj_tar.dammi_elaborazione_pista_target(id_target_selezionato, this.elenco_negozi, dal_target_selezionato, al_target_selezionato, elenco_negozi_tutti, vendita_altri_pdv,elenconegozio_congiorniapertura_new, ref elencovendite_altropdv);
                                // Snapshot of the other-shop sales, restored before each company
                                // so each one starts from the same list.
                                DataTable elencovendite_altropdv_p = elencovendite_altropdv.Copy();
                                int progressivo_azienda = 0;
                                foreach (DataRow dr_a in dt_aziende_target.Rows)
                                {
                                    progressivo_azienda = progressivo_azienda + 1;
                                    svuota_datatable_iniziali();
                                    elencovendite_altropdv = elencovendite_altropdv_p.Copy();
                                    azienda_selezionata = dr_a["azienda"]?.ToString() ?? "";
                                    // Single quotes are doubled so the company name is a valid
                                    // literal in the Select filter.
                                    DataRow[] rows_azienda = totali_piste_azienda.Select("azienda='" + azienda_selezionata.Replace("'","''") + "'");
                                    if (rows_azienda.Length > 0)
                                        totali_piste = rows_azienda.CopyToDataTable();
                                    else totali_piste.Rows.Clear();
                                    elabora_target(id_target_selezionato, dal_target_selezionato, al_target_selezionato, tiposoglia_selezionata, vendita_altri_pdv,ref azienda_selezionata);
                                    // The last argument is true only for the last company; with 3
                                    // companies it is true on the third call.
                                    salva_elaborazione_target(azienda_selezionata, "", progressivo_azienda == dt_aziende_target.Rows.Count);
                                }
                                Console.WriteLine("VADO A CANCELLARE IN ELABORAZIONE " + id_target_selezionato + " " + conn.State.ToString());
                                // A new connection is opened only when the earlier one is closed,
                                // and cmd carries the @id_premio parameter set above.
                                if (conn.State == ConnectionState.Closed) { conn = new Connessione().connect_master(ip_server); cmd.Connection = conn; }
                                string canc = "delete from target_elaborazione where id_premio = @id_premio and azienda='IN ELABORAZIONE'";
                                cmd.CommandText = canc;
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                // The single-run branch clears the working tables once and
                                // computes over all visible shops, passing an empty company.
                                svuota_datatable_iniziali();
                                totali_piste = obj_tar.dammi_elaborazione_pista_target(id_target_selezionato, this.elenco_negozi, dal_target_selezionato, al_target_selezionato, elenco_negozi_tutti, vendita_altri_pdv, elenconegozio_congiorniapertura_new, ref elencovendite_altropdv);
                                string elenco_negozi_selezionati = "";
                                // Builds a pipe-ended list of shop codes; for example codes 12 and
                                // 15 give "12|15|".
                                foreach (DataRow dr_n in this.elenco_negozi.Rows)
                                {
                                    elenco_negozi_selezionati = elenco_negozi_selezionati + dr_n["numcodice"]?.ToString() + "|";
                                }
                                string azienda = "";
                                elabora_target(id_target_selezionato, dal_target_selezionato, al_target_selezionato, tiposoglia_selezionata, vendita_altri_pdv,ref azienda);
                                salva_elaborazione_target(azienda, elenco_negozi_selezionati, true);
                                // Reopens the connection if a called step left it closed.
                                if (conn.State == ConnectionState.Closed) conn = new Connessione().connect_master(ip_server);
                                string canc = "delete from target_elaborazione where id_premio = @id_premio and azienda='IN ELABORAZIONE'";
                                cmd.CommandText = canc;
                                cmd.ExecuteNonQuery();
                            }
                            // The production rows of the replaced runs go with their header.
                            cmd.CommandText = "delete from target_elaborazione_produzione where id_target=@id_premio and id_elaborazione not in (select id from target_elaborazione)" +
                                ";delete from target_elaborazione_produzione_reale where id_target=@id_premio and id_elaborazione not in (select id from target_elaborazione)" +
                                ";delete from target_elaborazione_produzionedipendente where id_target=@id_premio and id_elaborazione not in (select id from target_elaborazione)";
                            cmd.ExecuteNonQuery();
                            try
                            {
                                // Bonus errors are only logged, so the employee calculation still
                                // runs for this target.
                                calcolo_bonus_target(conn, id_target_selezionato, elenco_negozi, tipo_soglia);

                            }
                            catch (Exception exbonus)
                            {
                                Console.WriteLine("BONUS " + exbonus.Message);
                            }
                        }
                    }
                    try
                    {
                        // Runs for every target, including solo_dipendenti runs, where the shop
                        // field keeps its earlier value. Its errors are logged without stopping
                        // the e-mail step.
                        new targetdipendenti_statistiche(ip_server, elenco_negozi, elenco_negozi_tutti).avvia_calcolo(id_target_selezionato, codice_target_selezionato, dal_target_selezionato, al_target_selezionato,target_selezionato);
                    }
                    catch(Exception ex_dipendenti)
                    {
                        Console.WriteLine("TARGET DIPENDENTI " + ex_dipendenti.Message);
                    }
                    // E-mail runs only when both recipients and a send time are set on the target.
                    if (!email_destinatari.Equals("") && !email_orario.Equals(""))
                    {
                        if (!Directory.Exists("c:\\tordevan\\zalrovia\\report")) Directory.CreateDirectory("c:\\tordevan\\zalrovia\\report");
                        Console.WriteLine("TROVATA EMAIL " + email_destinatari);
                        // A time-only string parses to today's date at that time.
                        DateTime email_o = DateTime.Parse(email_orario);
                        // Sends only within 30 minutes after the set time; for example 18:00 sends
                        // between 18:00 and 18:30, so a run outside that window skips it.
                        if (DateTime.Now >= email_o && DateTime.Now <= email_o.AddMinutes(30))
                        {
                            Console.WriteLine("ORARIO EMAIL " + email_orario);
                            // Deletes any earlier export of this target before writing a new one.
                            if (File.Exists("c:\\tordevan\\zalrovia\\report\\" + id_target_selezionato + ".xlsx")) File.Delete("c:\\tordevan\\zalrovia\\report\\" + id_target_selezionato + ".xlsx");
                            export_sera esporta = new export_sera(ip_server);
                            // The export gets the path without extension, and the attachment below
                            // adds ".xlsx"; no mail is sent if the export returns false.
                            if (esporta.esporta_sera(id_target_selezionato, "c:\\tordevan\\zalrovia\\report\\" + id_target_selezionato))
                            {
                                try
                                {
                                    email em = new email();
                                    em.sendMail("noreply@mail.example", "ZALROVIA ", email_destinatari, "ESPORTAZIONE TARGET " + descrizionetarget, "ESPORTAZIONE TARGET " + descrizionetarget, null, "c:\\tordevan\\zalrovia\\report\\" + id_target_selezionato + ".xlsx");
                                    File.Delete(id_target_selezionato + ".xlsx");
                                }
                                catch (Exception ex3)
                                {
                                    Console.WriteLine("SEND MAIL " + ex3.Message);
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // An error ends only the current target; the loop continues with the next one.
                    Console.WriteLine("ECCEZIONE TARGET ID " + id_target_corrente + " " + ex.Message);
                }
            }
            }
            finally
            {
                // The shared connection is closed even when the configuration read or the deletes
                // throw.
                conn.Close();
            }
        }
        /// <summary>
        /// Splits a shop's prize for one pista between the shops where its activations were sold,
        /// using the average prize per activation. It adds rows to dt_produzione_reale, which must
        /// already have the columns written below.
        /// </summary>
        private void calcola_produzione_reale(string id_elaborazione,string id_target,string id_pista,string id_negozio,double totale_negozio,double attivazioni_negozio,DataTable dt_vendite_altropdv,DataTable dt_produzione_reale)
        {
            DataRow dr = null;
            // A zero prize or an empty pista adds no rows.
            if(totale_negozio > 0 && !id_pista.Equals(""))
            {
                // Other-shop sales recorded for this shop and pista; each row's idcentro_partenza
                // becomes the client shop.
                DataRow[] vendite_altropdv = dt_vendite_altropdv.Select("idgruppo='" + id_pista + "' and idcentro='" + id_negozio + "'");
                if(vendite_altropdv.Length>0)
                {
                    // Average prize per activation; for example 500 over 20 activations gives 25.
                    double premio_medio = totale_negozio / attivazioni_negozio;
                    double totale_altripdv=0;
                    double totale_attivazioni_altri_pdv = 0;
                    foreach(DataRow dr_altropdv in vendite_altropdv)
                    {
                        string id_centro_altropdv = dr_altropdv["idcentro_partenza"]?.ToString() ?? "";
                        int attivazioni = Convert.ToInt32(dr_altropdv["totale"]);
                        // Rows with zero activations are skipped and take no share.
                        if(attivazioni>0)
                        {
                            // Each other shop's share is its activations times the average,
                            // rounded to cents; for example 4 × 25 = 100.
                            double premio = Math.Round(attivazioni * premio_medio,2);
                            totale_altripdv = totale_altripdv + premio;
                            totale_attivazioni_altri_pdv = totale_attivazioni_altri_pdv + attivazioni;
                            dr = dt_produzione_reale.NewRow();
                            dr["id_target"] = id_target;
                            dr["id_magazzino_operatore"] = id_negozio;
                            dr["id_magazzino_cliente"] = id_centro_altropdv;
                            dr["premio"] = premio.ToString("N2");
                            dr["id_pista"] = id_pista;
                            dr["premio_medio"] = premio_medio.ToString("N2");
                            dr["attivazioni"] = attivazioni;
                            dr["id_elaborazione"] = id_elaborazione;
                            dt_produzione_reale.Rows.Add(dr);
                        }
                    }
                    // The remainder stays with the shop itself; continuing the example, premio 500
                    // - 100 = 400 and 20 - 4 = 16 activations.
                    dr = dt_produzione_reale.NewRow();
                    dr["id_target"] = id_target;
                    dr["id_magazzino_operatore"] = id_negozio;
                    dr["id_magazzino_cliente"] = id_negozio;
                    dr["premio"] = (totale_negozio - totale_altripdv).ToString("N2");
                    dr["id_pista"] = id_pista;
                    dr["premio_medio"] = premio_medio.ToString("N2");
                    dr["attivazioni"] = (attivazioni_negozio - totale_attivazioni_altri_pdv);
                    dr["id_elaborazione"] = id_elaborazione;
                    dt_produzione_reale.Rows.Add(dr);
                }
                else if(totale_negozio> 0 && attivazioni_negozio>0)
                {
                    double premio_medio = totale_negozio / attivazioni_negozio;
                    dr = dt_produzione_reale.NewRow();
                    dr["id_target"] = id_target;
                    dr["id_magazzino_operatore"] = id_negozio;
                    dr["id_magazzino_cliente"] = id_negozio;
                    dr["premio"] = (totale_negozio).ToString("N2");
                    dr["id_pista"] = id_pista;
                    dr["premio_medio"] = premio_medio.ToString("N2");
                    dr["attivazioni"] = attivazioni_negozio;
                    dr["id_elaborazione"] = id_elaborazione;
                    dt_produzione_reale.Rows.Add(dr);
                }
            }
        }
        /// <summary>
        /// Returns stored production rows of targets whose whole date range lies inside dal..al,
        /// for the given shop ids. Each row has its pista and parent pista added, with 0 and ''
        /// when they are missing.
        /// </summary>
        public DataTable dammi_produzione_target(string dal,string al,List<int>idcentri)
        {
            DataTable produzione = new DataTable();
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            string sql = "select ifnull(g.id_gruppo_padre,0) as id_gruppo_padre,ifnull(id_pista,'') as id_pista,t.* from (";
            // Dates are written as yyyyMMdd numbers so they compare against the date columns.
            sql += "select t.*,p.titolo as target from target_elaborazione_produzione as t join " + 
                    " premi as p on t.id_target=p.id where target=1 and data_dal>=" + Convert.ToDateTime(dal).ToString("yyyyMMdd") + 
                    " and data_al<=" + Convert.ToDateTime(al).ToString("yyyyMMdd") + " and id_magazzino in ";
            // Builds the IN list; for ids 4 and 7 the loop yields "(,4,7)", which the replace
            // below turns into "(4,7)".
            string condizione = "(";
            for (int x = 0; x < idcentri.Count; x++)
            {
                condizione = condizione + "," + idcentri[x].ToString();
            }
            condizione = condizione + ")";
            condizione=condizione.Replace("(,", "(").Replace(",)", ")");
            // The left join keeps production rows whose pista has no group row; ifnull then fills
            // those fields with 0 and ''.
            sql = sql + condizione+") as t left join gruppi_target as g on t.id_pista=g.id";
            MySqlDataAdapter mda = new MySqlDataAdapter(sql, conn);
            mda.Fill(produzione);
            conn.Close();
            return produzione;
        }
    }
}
