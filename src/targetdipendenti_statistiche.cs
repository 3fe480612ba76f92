/*
 * Computes per-operator totals and threshold payouts for one premi row and stores them in the
 * target_dipendenti_ tables; it also reloads saved results filtered to a set of stores.
 * avvia_calcolo drives a run in a fixed order. It deletes earlier elaborations of the target,
 * reads the target's code and dates, builds empty pivot tables in prepara_dt, fills them from
 * every active store database in calcola_attivazioni_dipendenti, evaluates pista or target
 * thresholds and writes everything back in salva_elaborazione. The pivots have one row per pista,
 * grouping and servizio, three string columns per operator id (_ATTIVAZIONI, _VALENZA, _CANONE)
 * and PUNTI..PUNTI5. Threshold rows supply limits s1..s5 and formula texts c1..c5, which
 * calcola_formula evaluates with the named constants A, V, P and C. carica_target_dipendenti is
 * separate from a run: it reads saved rows and rebuilds the display grids through
 * costruisci_datatable_operatore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using MathParser;
using System.Drawing.Drawing2D;
using TenTec.Windows.iGridLib;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace AlraLix
{
   /// <summary>
   /// An instance holds the state of one run. prepara_dt adds fixed-name columns and rows to fields
   /// that nothing here resets, and DataTable rejects a column name it already holds, so
   /// avvia_calcolo is meant to run once per instance. carica_target_dipendenti replaces its public
   /// tables wholesale and can be called on its own right after construction.
   /// </summary>
   public  class targetdipendenti_statistiche
    {
        

        /// <summary>
        /// Counter for idinterno values. avvia_calcolo seeds it with id_target times 100, and every
        /// result row takes the next value, so with id_target 7 the first result row gets 701.
        /// Detail rows built while a result row is computed copy the current value, and that shared
        /// number is what ties dettagli rows back to their result row in the database.
        /// </summary>
        private int idinterno_elaborazione = 0;
        /// <summary>
        /// Per-line sales rows. During a run it holds every qualifying document line from every
        /// active store database plus the punti..punti5 columns. After carica_target_dipendenti it
        /// holds the saved lines whose magazzino is one of the stores in elenco_negozi.
        /// </summary>
        public DataTable dt_attivazioni_dipendenti = new DataTable();

        /// <summary>
        /// Whole-period pivot, the one the threshold sums read. After carica_target_dipendenti it
        /// holds the saved long-form rows instead, one per operator and pivot row, with the
        /// operator's magazzino added.
        /// </summary>
        public DataTable dt_piste_servizitarget = new DataTable();
        /// <summary>
        /// Same layout as dt_piste_servizitarget, but fed only by lines whose datadoc is today,
        /// measured when calcola_attivazioni_dipendenti runs.
        /// </summary>
        public DataTable dt_piste_servizitarget_oggi = new DataTable();
        /// <summary>
        /// Same layout, fed only by lines dated the day before the run.
        /// </summary>
        public DataTable dt_piste_servizitarget_ieri = new DataTable();
        /// <summary>
        /// Same layout, fed by lines dated no earlier than seven days before the run, so today's
        /// and yesterday's lines are counted here too.
        /// </summary>
        public DataTable dt_piste_servizitarget_settimana = new DataTable();
        /// <summary>
        /// Display grids built by costruisci_datatable_operatore from the four loaded tables: a
        /// column per operator name, with cells holding attivazioni.
        /// </summary>
        public DataTable dt_piste_servizitarget_visualizzabile = new DataTable();
        public DataTable dt_piste_servizitarget_oggi_visualizzabile = new DataTable();
        public DataTable dt_piste_servizitarget_ieri_visualizzabile = new DataTable();
        public DataTable dt_piste_servizitarget_settimana_visualizzabile = new DataTable();

        /// <summary>
        /// One row per operator and evaluated threshold, plus extra rows for child piste. All
        /// columns are string-typed, and the rows are saved to target_dipendenti_calcolo.
        /// </summary>
        public DataTable dt_calcolo_risultati = new DataTable();
        /// <summary>
        /// Per-servizio breakdown of each result row, linked to it by idinterno. formula_applicata
        /// holds '?' until the owning result row's formula is known.
        /// </summary>
        public DataTable dt_calcolo_dettagli = new DataTable();

        /// <summary>
        /// Loaded only by carica_target_dipendenti. It holds the saved calcolo rows joined with
        /// their dettagli rows, so a result row appears once per detail row.
        /// </summary>
        public DataTable dt_calcolo_completo = new DataTable();

        private string ip_server = "";
        /// <summary>
        /// Master connection used by a run. The constructor sets it, and avvia_calcolo replaces it
        /// for each premi row. carica_target_dipendenti and salva_elaborazione use their own
        /// connections instead.
        /// </summary>
        private MySqlConnection connessione = null;

        /// <summary>
        /// Store list used only to filter loaded rows: its nomecentro values are matched against
        /// the magazzino column.
        /// </summary>
        private DataTable elenco_negozi = new DataTable();
        /// <summary>
        /// Store list used by a run. Rows with attivo 'SI' supply the nomedb database name and the
        /// numcodice store code queried in calcola_attivazioni_dipendenti.
        /// </summary>
        private DataTable elenco_negozi_tutti = new DataTable();

        private DataTable elenconegozio_congiorniapertura_new = new DataTable();

        /// <summary>
        /// Id and code of the premi row being computed. Both are concatenated into SQL text, so
        /// they must be set before prepara_dt runs.
        /// </summary>
        private string id_target_selezionato = "";
        private string codice_target_selezionato = "";
        /// <summary>
        /// Target dates kept as yyyyMMdd strings, because they are pasted into the string
        /// comparisons against datadoc in the store queries.
        /// </summary>
        private string dal_target_selezionato = "";
        private string al_target_selezionato = "";
        private string target_selezionato = "";
        private string ultima_elaborazione = "";

        /// <summary>
        /// Set when the threshold table holds at least one per-servizio points row (p1 not null)
        /// for the target.
        /// </summary>
        private Boolean esistono_punti_servizi = false;

        /// <summary>
        /// Threshold rows for the run, filled by one of the three queries in avvia_calcolo. The
        /// query that yields rows decides which soglie_ flag is set, and so which calculation reads
        /// them.
        /// </summary>
        DataTable dt_soglie_target = new DataTable();

        /// <summary>
        /// Operators with inservizio 'SI'. Only these operators get pivot columns. A line sold by
        /// any other operator finds no column, throws, and is dropped by the per-line catch in
        /// calcola_attivazioni_dipendenti.
        /// </summary>
        DataTable dt_dipendenti = new DataTable();
        /// <summary>
        /// Threshold rows with a negative s1 on piste of this target.
        /// aggiungi_rigarisultato_calcolosupista reads them to add extra result rows for the child
        /// piste of a grouping pista.
        /// </summary>
        DataTable dt_pistefiglio_collegate = new DataTable();

        /// <summary>
        /// avvia_calcolo sets at most one of these three flags, because each later query runs only
        /// when the previous one found nothing.
        /// </summary>
        private Boolean soglie_sutarget = false;
        private Boolean soglie_supista = false;
        private Boolean soglie_suservizi = false;

        /// <summary>
        /// Keeps the caller's DataTable references rather than copies, so later changes the caller
        /// makes to those tables are seen here. It then asks the Connessione helper for the master
        /// connection used by a run.
        /// </summary>
        public targetdipendenti_statistiche(string ip_server, DataTable elenco_negozi, DataTable elenco_negozi_tutti)
        {

            this.ip_server = ip_server;
            this.elenco_negozi = elenco_negozi;
            this.elenco_negozi_tutti = elenco_negozi_tutti;
            connessione = new Connessione().connect_master(this.ip_server);
        }
        /// <summary>
        /// Loads saved results instead of computing new ones, then rebuilds the display grids. The
        /// target filter is chosen in this order. A non-empty id_target selects only that target.
        /// Otherwise, when both dates are given, it selects targets whose data_dal is on or before
        /// dal and whose data_al is on or after al. Otherwise it selects the targets active at the
        /// current time. Every loaded table is then cut down to the stores in elenco_negozi.
        /// </summary>
        public void carica_target_dipendenti(string id_target, string dal, string al, Boolean scarta_attivazioni0)
        {
            string sqlattivazioni = "";
            if (!id_target.Equals(""))
                sqlattivazioni = "where e.id_target=@id_target";
            else
            {

                // Both dates must be non-empty here. The range test keeps only targets that
                // enclose the whole requested period. A target spanning days 1 to 31 is picked for
                // dal day 5 with al day 20, but not for dal day 5 with al day 40.
                if (!(dal.Equals("") || al.Equals("")))
                    sqlattivazioni = "where e.id_target in (select id from premi where data_dal<=" + Convert.ToDateTime(dal).ToString("yyyyMMdd") + " and data_al>=" + Convert.ToDateTime(al).ToString("yyyyMMdd") + ")";
                else
                    sqlattivazioni = "where e.id_target in (select id from premi where data_dal<=now() and data_al>=now())";
            }

            // Private connection for this method, closed at the end; connessione is left
            // untouched.
            MySqlConnection cn = new Connessione().connect_master(ip_server);
            string sql = "select t.* from (select * from target_dipendenti_attivazioni ";
            // The datadoc window applies only when dal is set, and then al is parsed as well. A
            // non-empty dal with an empty al therefore makes Convert.ToDateTime throw.
            if (!dal.Equals(""))
                sql += " where datadoc>=" + Convert.ToDateTime(dal).ToString("yyyyMMdd") + " and datadoc<=" + Convert.ToDateTime(al).ToString("yyyyMMdd");
            sql += ") as t join target_dipendenti_elaborazione as e on t.id_elaborazione=e.id " + sqlattivazioni;
            MySqlDataAdapter da = new MySqlDataAdapter(sql, cn);
            // The parameter is added in every case. When id_target is empty the query text has no
            // @id_target, and the value is simply not used.
            da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            DataTable dt = new DataTable();
            da.Fill(dt);
            // Clone copies only the schema, so the table starts empty and receives just the rows
            // whose magazzino matches a store in elenco_negozi. A store listed twice in
            // elenco_negozi would import its rows twice.
            dt_attivazioni_dipendenti = dt.Clone();

            foreach (DataRow dtr in elenco_negozi.Rows)
            {
                string magazzino = dtr["nomecentro"]?.ToString() ?? "";
                // Single quotes are doubled because the store name goes inside a quoted
                // DataTable.Select literal; a name such as A'B becomes 'A''B'.
                DataRow[] rigaok = dt.Select("magazzino='" + magazzino.Replace("'", "''") + "'");
                foreach (DataRow ri in rigaok)
                    dt_attivazioni_dipendenti.ImportRow(ri);
            }




            //////PISTE TARGET
            sql = "select t.*,i.magazzino from (select t.* from target_dipendenti_pisteservizi as t join target_dipendenti_elaborazione as e on t.id_elaborazione=e.id  " + sqlattivazioni + " and attivazioni>0)" +
                    " as t join operatori as i on t.id_operatore=i.iddip";
            da = new MySqlDataAdapter(sql, cn);
            da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            dt = new DataTable();
            da.Fill(dt);
            dt_piste_servizitarget = dt.Clone();

            foreach (DataRow dtr in elenco_negozi.Rows)
            {
                string magazzino = dtr["nomecentro"]?.ToString() ?? "";
                DataRow[] rigaok = dt.Select("magazzino='" + magazzino.Replace("'", "''") + "'");
                foreach (DataRow ri in rigaok)
                    dt_piste_servizitarget.ImportRow(ri);
            }

            // Same pattern for the yesterday table. Its figures are relative to the day the run
            // was saved, not the day they are loaded.
            sql = "select t.*,i.magazzino from (select t.* from target_dipendenti_pisteservizi_ieri as t join target_dipendenti_elaborazione as e on t.id_elaborazione=e.id " + sqlattivazioni + " and attivazioni>0)" +
                    " as t join operatori as i on t.id_operatore=i.iddip";
            da = new MySqlDataAdapter(sql, cn);
            da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            dt = new DataTable();
            da.Fill(dt);
            dt_piste_servizitarget_ieri = dt.Clone();

            foreach (DataRow dtr in elenco_negozi.Rows)
            {
                string magazzino = dtr["nomecentro"]?.ToString() ?? "";
                DataRow[] rigaok = dt.Select("magazzino='" + magazzino.Replace("'", "''") + "'");
                foreach (DataRow ri in rigaok)
                    dt_piste_servizitarget_ieri.ImportRow(ri);
            }

            // Same pattern for the today table, also relative to the day of the saved run.
            sql = "select t.*,i.magazzino from (select t.* from target_dipendenti_pisteservizi_oggi as t join target_dipendenti_elaborazione as e on t.id_elaborazione=e.id " + sqlattivazioni + " and attivazioni>0)" +
                    " as t join operatori as i on t.id_operatore=i.iddip";
            da = new MySqlDataAdapter(sql, cn);
            da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            dt = new DataTable();
            da.Fill(dt);
            dt_piste_servizitarget_oggi = dt.Clone();

            foreach (DataRow dtr in elenco_negozi.Rows)
            {
                string magazzino = dtr["nomecentro"]?.ToString() ?? "";
                DataRow[] rigaok = dt.Select("magazzino='" + magazzino.Replace("'", "''") + "'");
                foreach (DataRow ri in rigaok)
                    dt_piste_servizitarget_oggi.ImportRow(ri);
            }

            // Same pattern for the seven-day table.
            sql = "select t.*,i.magazzino from (select t.* from target_dipendenti_pisteservizi_settimana as t join target_dipendenti_elaborazione as e on t.id_elaborazione=e.id " + sqlattivazioni + " and attivazioni>0)" +
                    " as t join operatori as i on t.id_operatore=i.iddip";
            da = new MySqlDataAdapter(sql, cn);
            da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            dt = new DataTable();
            da.Fill(dt);
            dt_piste_servizitarget_settimana = dt.Clone();

            foreach (DataRow dtr in elenco_negozi.Rows)
            {
                string magazzino = dtr["nomecentro"]?.ToString() ?? "";
                DataRow[] rigaok = dt.Select("magazzino='" + magazzino.Replace("'", "''") + "'");
                foreach (DataRow ri in rigaok)
                    dt_piste_servizitarget_settimana.ImportRow(ri);
            }

            // Saved result rows. Here the operator key is idoperatore, not the id_operatore used
            // by the pivot tables.
            sql = "select t.*,i.magazzino from (select t.* from target_dipendenti_calcolo as t join target_dipendenti_elaborazione as e on t.id_elaborazione=e.id  " + sqlattivazioni + " ) as t join operatori as i on t.idoperatore=i.iddip";
            da = new MySqlDataAdapter(sql, cn);
            da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            dt = new DataTable();
            da.Fill(dt);
            dt_calcolo_risultati = dt.Clone();

            foreach (DataRow dtr in elenco_negozi.Rows)
            {
                string magazzino = dtr["nomecentro"]?.ToString() ?? "";
                DataRow[] rigaok = dt.Select("magazzino='" + magazzino.Replace("'", "''") + "'");
                foreach (DataRow ri in rigaok)
                    dt_calcolo_risultati.ImportRow(ri);
            }

            // Each saved result row is joined to every dettagli row with the same idinterno. The
            // output has one row per servizio that fed a result, carrying that servizio's
            // attivazioni, valenza, canone, punti and formula.
            sql = "select t.*,i.magazzino from (select t.* from target_dipendenti_elaborazione as e join (select t.*,d.attivazioni,d.valenza,d.canone,d.punti,d.formula_applicata from target_dipendenti_calcolo as t join target_dipendenti_dettaglicalcolo as d on t.idinterno = d.idinterno) as t on e.id = t.id_elaborazione " +sqlattivazioni + ") as t join operatori as i on t.idoperatore=i.iddip ";
            da = new MySqlDataAdapter(sql, cn);
            da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            dt = new DataTable();
            da.Fill(dt);
            dt_calcolo_completo = dt.Clone();

            foreach (DataRow dtr in elenco_negozi.Rows)
            {
                string magazzino = dtr["nomecentro"]?.ToString() ?? "";
                DataRow[] rigaok = dt.Select("magazzino='" + magazzino.Replace("'", "''") + "'");
                foreach (DataRow ri in rigaok)
                    dt_calcolo_completo.ImportRow(ri);
            }



            // Clone kept the empty TableName of the unnamed source tables, so fixed names are
            // assigned here.
            dt_attivazioni_dipendenti.TableName = "ATTIVAZIONIDIPENDENTI";
            dt_piste_servizitarget.TableName = "ATTIVAZIONIPISTEDIPENDENTI";
            dt_piste_servizitarget_oggi.TableName = "ATTIVAZIONIPISTEDIPENDENTI_OGGI";
            dt_piste_servizitarget_ieri.TableName = "ATTIVAZIONIPISTEDIPENDENTI_IERI";
            dt_piste_servizitarget_settimana.TableName = "ATTIVAZIONIPISTEDIPENDENTI_SETTIMANA";
            dt_calcolo_risultati.TableName = "CALCOLOTARGET";
            dt_calcolo_completo.TableName = "DETTAGLIOCALCOLOTARGET";

            // The display grids are built from the store-filtered tables. When scarta_attivazioni0
            // is true, rows whose cells sum to zero across all operators are left out.
            dt_piste_servizitarget_visualizzabile = costruisci_datatable_operatore(dt_piste_servizitarget, scarta_attivazioni0);
            dt_piste_servizitarget_ieri_visualizzabile = costruisci_datatable_operatore(dt_piste_servizitarget_ieri, scarta_attivazioni0);
            dt_piste_servizitarget_oggi_visualizzabile = costruisci_datatable_operatore(dt_piste_servizitarget_oggi, scarta_attivazioni0);
            dt_piste_servizitarget_settimana_visualizzabile = costruisci_datatable_operatore(dt_piste_servizitarget_settimana, scarta_attivazioni0);


            cn.Close();
        }
        /// <summary>
        /// Builds the empty structures for a run. It must run after id_target_selezionato is set
        /// and before calcola_attivazioni_dipendenti, which expects every row and column made here.
        /// It loads the operators and adds one row per gruppo, servizio rows under ordinary piste,
        /// per-operator value columns and PUNTI..PUNTI5. It then adds a closing TOTALE row and the
        /// column sets of the result and detail tables.
        /// </summary>
        void prepara_dt()
        {
            string sql = "select * from operatori where inservizio='SI'";
            MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
            // Fill appends, so dt_dipendenti holds only this run's operators because it started
            // empty.
            da.Fill(dt_dipendenti);

            // Descriptive columns are added to empty tables. Later code reads them in lower case,
            // as r["pista"] and r["servizio"]. That works because DataTable falls back to a
            // case-insensitive column match when no exact match exists.
            dt_piste_servizitarget.Columns.Add("id_pista");
            dt_piste_servizitarget.Columns.Add("id_pista_padre");
            dt_piste_servizitarget.Columns.Add("id_servizio");
            dt_piste_servizitarget.Columns.Add("PISTA_PADRE");
            dt_piste_servizitarget.Columns.Add("PISTA");
            dt_piste_servizitarget.Columns.Add("SERVIZIO");

            dt_piste_servizitarget_oggi.Columns.Add("id_pista");
            dt_piste_servizitarget_oggi.Columns.Add("id_pista_padre");
            dt_piste_servizitarget_oggi.Columns.Add("id_servizio");
            dt_piste_servizitarget_oggi.Columns.Add("PISTA_PADRE");
            dt_piste_servizitarget_oggi.Columns.Add("PISTA");
            dt_piste_servizitarget_oggi.Columns.Add("SERVIZIO");

            dt_piste_servizitarget_ieri.Columns.Add("id_pista");
            dt_piste_servizitarget_ieri.Columns.Add("id_pista_padre");
            dt_piste_servizitarget_ieri.Columns.Add("id_servizio");
            dt_piste_servizitarget_ieri.Columns.Add("PISTA_PADRE");
            dt_piste_servizitarget_ieri.Columns.Add("PISTA");
            dt_piste_servizitarget_ieri.Columns.Add("SERVIZIO");


            dt_piste_servizitarget_settimana.Columns.Add("id_pista");
            dt_piste_servizitarget_settimana.Columns.Add("id_pista_padre");
            dt_piste_servizitarget_settimana.Columns.Add("id_servizio");
            dt_piste_servizitarget_settimana.Columns.Add("PISTA_PADRE");
            dt_piste_servizitarget_settimana.Columns.Add("PISTA");
            dt_piste_servizitarget_settimana.Columns.Add("SERVIZIO");





            // gruppi_target rows are the target's piste, read in gruppo order; contributo_premio
            // rows are its servizi, read in titolo order. The id is pasted in without quotes, so
            // an empty id_target_selezionato produces invalid SQL.
            sql = "select * from gruppi_target where id_target=" + id_target_selezionato + " order by gruppo asc";
            DataTable dtpiste = new DataTable();
            da = new MySqlDataAdapter(sql, connessione);
            da.Fill(dtpiste);
            sql = "select * from contributo_premio where id_premio=" + id_target_selezionato + " order by titolo asc";
            DataTable dtservizi = new DataTable();
            da = new MySqlDataAdapter(sql, connessione);
            da.Fill(dtservizi);

            // Each gruppo adds rows to all four pivots. An ordinary pista (raggruppamento '0')
            // gets a header row with its own id as id_pista. That header is followed by one row
            // per servizio whose idgruppo equals that id. Any other raggruppamento value gets a
            // single row whose id fields are swapped.
            foreach (DataRow r in dtpiste.Rows)
            {
                
                string id = r["id"]?.ToString() ?? "";
                string id_gruppo_padre = r["id_gruppo_padre"]?.ToString() ?? "";
                string gruppo = r["gruppo"]?.ToString() ?? "";
                string gruppo_padre = r["gruppo_padre"]?.ToString() ?? "";
                string raggruppamento = r["raggruppamento"]?.ToString() ?? "";

                DataRow rt = dt_piste_servizitarget.NewRow();
                DataRow rt1 = dt_piste_servizitarget_oggi.NewRow();
                DataRow rt2 = dt_piste_servizitarget_ieri.NewRow();
                DataRow rt3 = dt_piste_servizitarget_settimana.NewRow();
                if (raggruppamento.Equals("0"))
                {
                    rt["id_pista"] = id;
                    rt["id_pista_padre"] = id_gruppo_padre;
                    rt["PISTA_PADRE"] = gruppo_padre;
                    rt["PISTA"] = gruppo;

                    rt1["id_pista"] = id;
                    rt1["id_pista_padre"] = id_gruppo_padre;
                    rt1["PISTA_PADRE"] = gruppo_padre;
                    rt1["PISTA"] = gruppo;

                    rt2["id_pista"] = id;
                    rt2["id_pista_padre"] = id_gruppo_padre;
                    rt2["PISTA_PADRE"] = gruppo_padre;
                    rt2["PISTA"] = gruppo;

                    rt3["id_pista"] = id;
                    rt3["id_pista_padre"] = id_gruppo_padre;
                    rt3["PISTA_PADRE"] = gruppo_padre;
                    rt3["PISTA"] = gruppo;

                    dt_piste_servizitarget.Rows.Add(rt);
                    dt_piste_servizitarget_ieri.Rows.Add(rt2);
                    dt_piste_servizitarget_oggi.Rows.Add(rt1);
                    dt_piste_servizitarget_settimana.Rows.Add(rt3);
                    // Servizio rows keep the id_pista and id_pista_padre of their pista but leave
                    // PISTA and PISTA_PADRE empty. Their id_servizio is what later Select calls
                    // use to tell servizio rows apart from header rows.
                    DataRow[] rservizi = dtservizi.Select("idgruppo='" + id + "'");
                    foreach (DataRow rs in rservizi)
                    {
                        rt = dt_piste_servizitarget.NewRow();
                        rt["id_pista"] = id;
                        rt["id_pista_padre"] = id_gruppo_padre;
                        rt["id_servizio"] = rs["id"];
                        rt["SERVIZIO"] = rs["titolo"];
                        dt_piste_servizitarget.Rows.Add(rt);

                        rt1 = dt_piste_servizitarget_oggi.NewRow();
                        rt1["id_pista"] = id;
                        rt1["id_pista_padre"] = id_gruppo_padre;
                        rt1["id_servizio"] = rs["id"];
                        rt1["SERVIZIO"] = rs["titolo"];
                        dt_piste_servizitarget_oggi.Rows.Add(rt1);

                        rt2 = dt_piste_servizitarget_ieri.NewRow();
                        rt2["id_pista"] = id;
                        rt2["id_pista_padre"] = id_gruppo_padre;
                        rt2["id_servizio"] = rs["id"];
                        rt2["SERVIZIO"] = rs["titolo"];
                        dt_piste_servizitarget_ieri.Rows.Add(rt2);

                        rt3 = dt_piste_servizitarget_settimana.NewRow();
                        rt3["id_pista"] = id;
                        rt3["id_pista_padre"] = id_gruppo_padre;
                        rt3["id_servizio"] = rs["id"];
                        rt3["SERVIZIO"] = rs["titolo"];
                        dt_piste_servizitarget_settimana.Rows.Add(rt3);
                    }
                }
                else
                {
                    // On a grouping row, id_pista takes id_gruppo_padre and id_pista_padre takes
                    // the row's own id. With id_gruppo_padre 0 and id 12, the row reads id_pista
                    // '0' and id_pista_padre '12'. That is exactly what
                    // calcola_attivazioni_dipendenti looks up, id_pista_padre equal to the parent
                    // and id_pista '0', when crediting a grouping pista.
                    rt["id_pista"] = id_gruppo_padre;
                    rt["id_pista_padre"] = id;
                    rt["PISTA_PADRE"] = gruppo;
                    rt["PISTA"] = gruppo;
                    dt_piste_servizitarget.Rows.Add(rt);

                    rt1["id_pista"] = id_gruppo_padre;
                    rt1["id_pista_padre"] = id;
                    rt1["PISTA_PADRE"] = gruppo;
                    rt1["PISTA"] = gruppo;
                    dt_piste_servizitarget_oggi.Rows.Add(rt1);

                    rt2["id_pista"] = id_gruppo_padre;
                    rt2["id_pista_padre"] = id;
                    rt2["PISTA_PADRE"] = gruppo;
                    rt2["PISTA"] = gruppo;
                    dt_piste_servizitarget_ieri.Rows.Add(rt2);

                    rt3["id_pista"] = id_gruppo_padre;
                    rt3["id_pista_padre"] = id;
                    rt3["PISTA_PADRE"] = gruppo;
                    rt3["PISTA"] = gruppo;
                    dt_piste_servizitarget_settimana.Rows.Add(rt3);

                }
            }
            // Three string columns per operator are named after the operator id, for example
            // 15_ATTIVAZIONI, 15_VALENZA and 15_CANONE. They are added after the rows exist.
            // DataTable fills existing rows with a new column's DefaultValue, so every cell starts
            // as "0" and the additions later can convert it directly.
            foreach (DataRow d in dt_dipendenti.Rows)
            {
                DataColumn dc = new DataColumn(d["iddip"]?.ToString() + "_ATTIVAZIONI", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_ATTIVAZIONI", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_ieri.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_ATTIVAZIONI", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_oggi.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_ATTIVAZIONI", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_settimana.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_VALENZA", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_VALENZA", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_ieri.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_VALENZA", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_oggi.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_VALENZA", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_settimana.Columns.Add(dc);


                dc = new DataColumn(d["iddip"]?.ToString() + "_CANONE", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_CANONE", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_ieri.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_CANONE", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_oggi.Columns.Add(dc);

                dc = new DataColumn(d["iddip"]?.ToString() + "_CANONE", typeof(string));
                dc.DefaultValue = "0";
                dt_piste_servizitarget_settimana.Columns.Add(dc);
            }
            // PUNTI..PUNTI5 hold per-unit points for bands 1 to 5 and also default to "0". The
            // TOTALE row is marked id_pista -1 and added after every other row. That lets
            // calcola_attivazioni_dipendenti find it by id_pista and later remove it as the last
            // row.
            DataColumn dcX = new DataColumn("PUNTI", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget.Columns.Add(dcX);

            dcX = new DataColumn("PUNTI2", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI3", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI4", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI5", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget.Columns.Add(dcX);
            DataRow rtX = dt_piste_servizitarget.NewRow();
            rtX["id_pista"] = -1;
            rtX["PISTA"] = "TOTALE";
            dt_piste_servizitarget.Rows.Add(rtX);

            // Each of the four pivots gets its own band columns and TOTALE row, because operator
            // columns are later dropped per table, based on that table's own total.
            dcX = new DataColumn("PUNTI", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_ieri.Columns.Add(dcX);

            dcX = new DataColumn("PUNTI2", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_ieri.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI3", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_ieri.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI4", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_ieri.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI5", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_ieri.Columns.Add(dcX);

            rtX = dt_piste_servizitarget_ieri.NewRow();
            rtX["id_pista"] = -1;
            rtX["PISTA"] = "TOTALE";
            dt_piste_servizitarget_ieri.Rows.Add(rtX);


            dcX = new DataColumn("PUNTI", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_oggi.Columns.Add(dcX);

            dcX = new DataColumn("PUNTI2", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_oggi.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI3", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_oggi.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI4", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_oggi.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI5", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_oggi.Columns.Add(dcX);

            rtX = dt_piste_servizitarget_oggi.NewRow();
            rtX["id_pista"] = -1;
            rtX["PISTA"] = "TOTALE";
            dt_piste_servizitarget_oggi.Rows.Add(rtX);


            dcX = new DataColumn("PUNTI", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_settimana.Columns.Add(dcX);

            dcX = new DataColumn("PUNTI2", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_settimana.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI3", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_settimana.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI4", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_settimana.Columns.Add(dcX);
            dcX = new DataColumn("PUNTI5", typeof(string));
            dcX.DefaultValue = "0";
            dt_piste_servizitarget_settimana.Columns.Add(dcX);

            rtX = dt_piste_servizitarget_settimana.NewRow();
            rtX["id_pista"] = -1;
            rtX["PISTA"] = "TOTALE";
            dt_piste_servizitarget_settimana.Rows.Add(rtX);

            // Result columns are all string-typed, since Columns.Add(name) defaults to string;
            // numbers are stored as formatted text.
            dt_calcolo_risultati.Columns.Add("idinterno");
            dt_calcolo_risultati.Columns.Add("idoperatore");
            dt_calcolo_risultati.Columns.Add("operatore");
            dt_calcolo_risultati.Columns.Add("idtarget");
            dt_calcolo_risultati.Columns.Add("target");
            dt_calcolo_risultati.Columns.Add("idpistapadre");
            dt_calcolo_risultati.Columns.Add("pistapadre");
            dt_calcolo_risultati.Columns.Add("idpista");
            dt_calcolo_risultati.Columns.Add("pista");
            dt_calcolo_risultati.Columns.Add("idservizio");
            dt_calcolo_risultati.Columns.Add("servizio");
            dt_calcolo_risultati.Columns.Add("totattivato");
            dt_calcolo_risultati.Columns.Add("totvalenza");
            dt_calcolo_risultati.Columns.Add("totcanone");
            dt_calcolo_risultati.Columns.Add("totpunti");
            dt_calcolo_risultati.Columns.Add("totpunti2");
            dt_calcolo_risultati.Columns.Add("totpunti3");
            dt_calcolo_risultati.Columns.Add("totpunti4");
            dt_calcolo_risultati.Columns.Add("totpunti5");
            dt_calcolo_risultati.Columns.Add("soglia");
            dt_calcolo_risultati.Columns.Add("delta");
            dt_calcolo_risultati.Columns.Add("maturato");
            dt_calcolo_risultati.Columns.Add("tiposoglia");
            dt_calcolo_risultati.Columns.Add("attivazioni_calcolo");
            dt_calcolo_risultati.Columns.Add("target_soglia");
            dt_calcolo_risultati.Columns.Add("target_ultimasoglia");
            dt_calcolo_risultati.Columns.Add("pista_figlia");
            


            // Detail columns: one row per servizio that fed a result row. Only punti is written to
            // the database; punti2..punti5 are not.
            dt_calcolo_dettagli.Columns.Add("idinterno");
            dt_calcolo_dettagli.Columns.Add("idservizio");
            dt_calcolo_dettagli.Columns.Add("servizio");
            dt_calcolo_dettagli.Columns.Add("attivazioni");
            dt_calcolo_dettagli.Columns.Add("valenza");
            dt_calcolo_dettagli.Columns.Add("canone");
            dt_calcolo_dettagli.Columns.Add("punti");
            dt_calcolo_dettagli.Columns.Add("punti2");
            dt_calcolo_dettagli.Columns.Add("punti3");
            dt_calcolo_dettagli.Columns.Add("punti4");
            dt_calcolo_dettagli.Columns.Add("punti5");
            dt_calcolo_dettagli.Columns.Add("pistapadre");
            dt_calcolo_dettagli.Columns.Add("formula_applicata");
        }
        /// <summary>
        /// Fills the four pivots from live sales data. It queries every active store database,
        /// merges the lines and attaches per-servizio points. It credits each line's quantity,
        /// value and canone to the servizio row, its pista header, the grouping row above it and
        /// the TOTALE row. It then drops operators with no activations and removes the TOTALE rows.
        /// prepara_dt must have run first.
        /// </summary>
        void calcola_attivazioni_dipendenti()
        {
            string sql = "";
            MySqlDataAdapter da = null;
            foreach (DataRow dr in elenco_negozi_tutti.Rows)
            {
                DataTable dt = new DataTable();
                string attivo = dr["attivo"]?.ToString() ?? "";
                // Only stores whose attivo is exactly 'SI' are queried.
                if (attivo.Equals("SI"))
                {
                    
                    string nomedb = dr["nomedb"]?.ToString() ?? "";
                    string centro = dr["numcodice"]?.ToString() ?? "";
                    // Reads document lines of type 'CO' that are not cancelled, are dated within
                    // the target (as yyyyMMdd strings), and whose detail codice equals the target
                    // code. Inner joins keep only lines whose id_sotto_premio is a
                    // contributo_premio of this target with a gruppo in gruppi_target. Left joins
                    // add the destination store name, customer data and stato text without
                    // dropping any lines.
                    sql = "select v.*,t.stato as stato_attivazione from (select v.*,c.nome,c.cognome,c.cf,c.pi,c.cellulare,c.email from (select v.*,d.nomecentro as magazzino_destinazione from (select v.*,g.id_gruppo_padre,g.gruppo_padre from (select v.*,IFNULL(t.valenza,v.valenza_servizio) as valenza from " +
                          " (select v.*,c.titolo, c.gruppo, c.idgruppo, c.valenza as valenza_servizio from (select c.ora,c.numerodoc,c.idcentro_altropdv as idcentro_destinazione,c.idcentro, c.magazzino, c.datadoc, c.idOperatore, c.Operatore, d.id_sotto_premio, d.qta, d.canone,d.stato_pratiche, d.canone_padre,d.imei,d.fatturaDS,d.ntelefono,d.sim,c.idcontatto,c.idcentro_contatto from " + nomedb + ".carscar as c";
                    sql += "  join " + nomedb + ".dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro where c.documento = 'CO' and c.datadoc >= '" + dal_target_selezionato + "' and c.datadoc <= '" + al_target_selezionato + "' and c.annullato = 'NO' AND d.codice = '" + codice_target_selezionato + "') as v join";
                    sql += " (select titolo, gruppo, idgruppo, c.id, IFNULL(v.valenza, c.valenza) as valenza from " + nomedb + ".contributo_premio as c LEFT JOIN ";
                    sql += "(select * from " + nomedb + ".target_valenzaservizi  where idcentro = " + centro + ") as v on c.id = v.idcontributo where c.id_premio = " + id_target_selezionato + ") as c on v.id_sotto_premio = c.id ) as v  ";
                    // The outer IFNULL lets a dated valenza from target_valenzaservizi_sudata,
                    // whose dal..al range contains datadoc, win over valenza_servizio.
                    // valenza_servizio is in turn the per-store override from
                    // target_valenzaservizi when one exists, and otherwise
                    // contributo_premio.valenza.
                    sql += "LEFT JOIN npuntocassa.target_valenzaservizi_sudata as t on v.id_sotto_premio = t.id_servizio and v.datadoc BETWEEN t.dal and t.al) as v join " + nomedb + ".gruppi_target as g on v.idgruppo = g.id";
                    sql += ") as v left join daticentri as d on v.idcentro_destinazione=d.numcodice) as v LEFT JOIN npuntocassa.contatti as c on v.idcontatto=c.id and v.idcentro_contatto=c.idcentro) as v left join target_stati_servizi as t on v.stato_pratiche=t.id  ";

                    da = new MySqlDataAdapter(sql, connessione);
                    da.Fill(dt);
                    if (dt.Rows.Count > 0)
                    {

                        // The first store that returns rows defines the schema, and rows from
                        // later stores are imported by column name. If no store returns rows, the
                        // table keeps no columns.
                        if (dt_attivazioni_dipendenti.Rows.Count == 0)
                            dt_attivazioni_dipendenti = dt.Clone();
                        foreach (DataRow r in dt.Rows)
                            dt_attivazioni_dipendenti.ImportRow(r);
                    }
                }
            }


            // Per-servizio points p1..p5 for the target. Rows without an id_servizio are ignored.
            // When several rows name the same servizio, the last one read wins, because each
            // overwrites the values set before.
            DataTable dtpuntiservizio = new DataTable();
            sql = "select id_servizio,p1,p2,p3,p4,p5 from soglie_target_dipendenti where id_target=" + id_target_selezionato + " and p1 is not null";
            da = new MySqlDataAdapter(sql, connessione);
            da.Fill(dtpuntiservizio);

            // The points columns are added after the merge, so they exist whatever the stores
            // returned. They default to "0" for servizi with no points row.
            DataColumn dc = new DataColumn("punti", typeof(string));
            dc.DefaultValue = "0";
            dt_attivazioni_dipendenti.Columns.Add(dc);

            dc = new DataColumn("punti2", typeof(string));
            dc.DefaultValue = "0";
            dt_attivazioni_dipendenti.Columns.Add(dc);

            dc = new DataColumn("punti3", typeof(string));
            dc.DefaultValue = "0";
            dt_attivazioni_dipendenti.Columns.Add(dc);

            dc = new DataColumn("punti4", typeof(string));
            dc.DefaultValue = "0";
            dt_attivazioni_dipendenti.Columns.Add(dc);

            dc = new DataColumn("punti5", typeof(string));
            dc.DefaultValue = "0";
            dt_attivazioni_dipendenti.Columns.Add(dc);

            if (dtpuntiservizio.Rows.Count > 0)
            {
                esistono_punti_servizi = true;
                try
                {
                    foreach (DataRow r in dtpuntiservizio.Rows)
                    {
                        string id_servizio = r["id_servizio"]?.ToString() ?? "";
                        if (!id_servizio.Equals(""))
                        {
                            string p1 = r["p1"]?.ToString() ?? "";
                            string p2 = r["p2"]?.ToString() ?? "";
                            string p3 = r["p3"]?.ToString() ?? "";
                            string p4 = r["p4"]?.ToString() ?? "";
                            string p5 = r["p5"]?.ToString() ?? "";
                            // The points are copied as strings onto every line of that servizio. A
                            // null p2..p5 becomes an empty string, which the credit loop below
                            // reads as 0.
                            DataRow[] righe = dt_attivazioni_dipendenti.Select("id_sotto_premio='" + id_servizio + "'");
                            if (righe.Length > 0)
                            {
                                foreach (DataRow ri in righe)
                                {
                                    ri["punti"] = p1;
                                    ri["punti2"] = p2;
                                    ri["punti3"] = p3;
                                    ri["punti4"] = p4;
                                    ri["punti5"] = p5;
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    
                    throw;
                }
            }


            // The TOTALE rows of each pivot, found through id_pista -1. They collect only
            // _ATTIVAZIONI and are used below to decide which operator columns to drop.
            DataRow rTOTPISTE = dt_piste_servizitarget.Select("id_pista='-1'").Length > 0 ? dt_piste_servizitarget.Select("id_pista='-1'")[0] : null;
            DataRow rTOTPISTE1 = dt_piste_servizitarget_oggi.Select("id_pista='-1'").Length > 0 ? dt_piste_servizitarget_oggi.Select("id_pista='-1'")[0] : null;
            DataRow rTOTPISTE2 = dt_piste_servizitarget_ieri.Select("id_pista='-1'").Length > 0 ? dt_piste_servizitarget_ieri.Select("id_pista='-1'")[0] : null;
            DataRow rTOTPISTE3 = dt_piste_servizitarget_settimana.Select("id_pista='-1'").Length > 0 ? dt_piste_servizitarget_settimana.Select("id_pista='-1'")[0] : null;
            // Any exception while crediting a line is swallowed by the empty catch, so the line is
            // skipped from the failing step on. Causes include an unparsable datadoc, an operator
            // not in dt_dipendenti (no column), or a servizio with no pivot row. Increments
            // already made for that line stay.
            foreach (DataRow r in dt_attivazioni_dipendenti.Rows)
            {
                try
                {
                    string data_doc = r["datadoc"]?.ToString() ?? "";
                    DateTime datadocumento = Convert.ToDateTime(data_doc);

                    string id_dipendente = r["idoperatore"]?.ToString() ?? "";
                    // Lines with idoperatore 0 or below are credited to no one; a non-numeric
                    // idoperatore throws and the line is skipped.
                    if (Convert.ToInt32(id_dipendente) > 0)
                    {
                        int qta = Convert.ToInt32(r["qta"]);
                        decimal valore = Convert.ToDecimal(r["valenza"]);
                        string canone = r["canone"]?.ToString() ?? "";
                        string canone_padre = r["canone_padre"]?.ToString() ?? "";
                        // An empty canone counts as zero, and a zero line canone falls back to
                        // canone_padre. With canone empty and canone_padre 9.99, vcanone is 9.99;
                        // with canone 5 it stays 5.
                        if (canone.Equals("")) canone = "0";
                        if (canone_padre.Equals("")) canone_padre = "0";
                        decimal vcanone = Convert.ToDecimal(canone);
                        decimal vcanone_padre = Convert.ToDecimal(canone_padre);
                        if (vcanone == 0) vcanone = vcanone_padre;

                        // Empty points strings are read as 0 before conversion.
                        decimal pz = Convert.ToDecimal(r["punti"].Equals("") ? "0" : r["punti"]);
                        decimal pz2 = Convert.ToDecimal(r["punti2"].Equals("") ? "0" : r["punti2"]);
                        decimal pz3 = Convert.ToDecimal(r["punti3"].Equals("") ? "0" : r["punti3"]);
                        decimal pz4 = Convert.ToDecimal(r["punti4"].Equals("") ? "0" : r["punti4"]);
                        decimal pz5 = Convert.ToDecimal(r["punti5"].Equals("") ? "0" : r["punti5"]);

                        string id_servizio = r["id_sotto_premio"]?.ToString() ?? "";
                        string idgruppo = r["idgruppo"]?.ToString() ?? "";
                        string id_gruppo_padre = r["id_gruppo_padre"]?.ToString() ?? "";

                        // rs is the servizio row, and rp is the first row carrying this pista id;
                        // prepara_dt adds the header row before the servizio rows of the same
                        // pista. pp is the grouping row above the pista, found by id_pista_padre
                        // plus id_pista '0'. If a parent id is set but no such row exists,
                        // indexing throws and the line is skipped.
                        DataRow[] righeservizio = dt_piste_servizitarget.Select("id_servizio='" + id_servizio + "'");
                        DataRow[] righepista = dt_piste_servizitarget.Select("id_pista='" + idgruppo + "'");
                        DataRow rs = righeservizio[0];
                        DataRow rp = righepista[0];
                        DataRow pp = null;
                        if (!id_gruppo_padre.Equals("0") && !id_gruppo_padre.Equals(""))
                            pp = dt_piste_servizitarget.Select("id_pista_padre='" + id_gruppo_padre + "' and id_pista='0'")[0];

                        //UPDATE SERVIZI
                        rs[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rs[id_dipendente + "_ATTIVAZIONI"]) + qta;
                        // Quantities go to the servizio row, its pista header, the grouping row if
                        // any, and the TOTALE row. Each cell is read back from text and rewritten,
                        // so an operator's cell goes from "0" to "3" for a line with qta 3.
                        rp[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rp[id_dipendente + "_ATTIVAZIONI"]) + qta;
                        if (pp != null)
                            pp[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(pp[id_dipendente + "_ATTIVAZIONI"]) + qta;
                        if (rTOTPISTE != null)
                            rTOTPISTE[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rTOTPISTE[id_dipendente + "_ATTIVAZIONI"]) + qta;

                        // Valenza adds qta times the line's valenza, rounded to two decimals per
                        // line with the default to-even rule: qta 3 at 1.505 gives 4.515 and adds
                        // 4.52. Valenza is not added to the TOTALE row.
                        rs[id_dipendente + "_VALENZA"] = Convert.ToDecimal(rs[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);
                        rp[id_dipendente + "_VALENZA"] = Convert.ToDecimal(rp[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);
                        if (pp != null)
                            pp[id_dipendente + "_VALENZA"] = Convert.ToDecimal(pp[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);

                        // Canone is added once per line, not multiplied by qta. A line with qta 3
                        // and canone 10 adds 10, and the detail rows later divide by attivazioni,
                        // giving 3.33 per unit.
                        rs[id_dipendente + "_CANONE"] = Convert.ToDecimal(rs[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2); 
                        rp[id_dipendente + "_CANONE"] = Convert.ToDecimal(rp[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2); 
                        if (pp != null)
                            pp[id_dipendente + "_CANONE"] = Convert.ToDecimal(pp[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2);

                        // Band points go only on the servizio row and are rewritten by each line.
                        // Every line of a servizio carries the same copied p1..p5, so the final
                        // values match any single line.
                        rs["PUNTI"] = pz;
                        rs["PUNTI2"] = pz2;
                        rs["PUNTI3"] = pz3;
                        rs["PUNTI4"] = pz4;
                        rs["PUNTI5"] = pz5;
                        // Today's lines also update the today pivot. The comparison is on the full
                        // DateTime, so it matches only a datadoc that parses to midnight of today.
                        if (datadocumento == DateTime.Today)
                        {
                            DataRow rOGGI1 = dt_piste_servizitarget_oggi.Select("id_servizio='" + id_servizio + "'")[0];
                            DataRow rOGGI2 = dt_piste_servizitarget_oggi.Select("id_pista='" + idgruppo + "'")[0];
                            DataRow ppOGGI = null;
                            if (!id_gruppo_padre.Equals("0") && !id_gruppo_padre.Equals(""))
                                ppOGGI = dt_piste_servizitarget_oggi.Select("id_pista_padre='" + id_gruppo_padre + "' and id_pista='0'")[0];

                            rOGGI1[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rOGGI1[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            rOGGI2[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rOGGI2[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            if (ppOGGI!=null)
                                ppOGGI[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(ppOGGI[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            if (rTOTPISTE1 != null)
                                rTOTPISTE1[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rTOTPISTE1[id_dipendente + "_ATTIVAZIONI"]) + qta;


                            rOGGI1[id_dipendente + "_VALENZA"] = Convert.ToDecimal(rOGGI1[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);
                            rOGGI2[id_dipendente + "_VALENZA"] = Convert.ToDecimal(rOGGI2[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);
                            if (ppOGGI != null)
                                ppOGGI[id_dipendente + "_VALENZA"] = Convert.ToDecimal(ppOGGI[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);


                            rOGGI1[id_dipendente + "_CANONE"] = Convert.ToDecimal(rOGGI1[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2); 
                            rOGGI2[id_dipendente + "_CANONE"] = Convert.ToDecimal(rOGGI2[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2); 
                            if (ppOGGI != null)
                                ppOGGI[id_dipendente + "_CANONE"] = Convert.ToDecimal(ppOGGI[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2);

                            rOGGI1["PUNTI"] = pz;
                            rOGGI1["PUNTI2"] = pz2;
                            rOGGI1["PUNTI3"] = pz3;
                            rOGGI1["PUNTI4"] = pz4;
                            rOGGI1["PUNTI5"] = pz5;
                        }

                        // Yesterday means a datadoc equal to midnight of the day before the run.
                        if (datadocumento == DateTime.Today.AddDays(-1))
                        {
                            DataRow rIERI1 = dt_piste_servizitarget_ieri.Select("id_servizio='" + id_servizio + "'")[0];
                            DataRow rIERI2 = dt_piste_servizitarget_ieri.Select("id_pista='" + idgruppo + "'")[0];
                            DataRow ppIERI = null;
                            if (!id_gruppo_padre.Equals("0") && !id_gruppo_padre.Equals(""))
                                ppIERI = dt_piste_servizitarget_ieri.Select("id_pista_padre='" + id_gruppo_padre + "' and id_pista='0'")[0];

                            rIERI1[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rIERI1[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            rIERI2[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rIERI2[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            if (ppIERI != null)
                                ppIERI[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(ppIERI[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            if (rTOTPISTE2 != null)
                                rTOTPISTE2[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rTOTPISTE2[id_dipendente + "_ATTIVAZIONI"]) + qta;

                            rIERI1[id_dipendente + "_VALENZA"] = Convert.ToDecimal(rIERI1[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);
                            rIERI2[id_dipendente + "_VALENZA"] = Convert.ToDecimal(rIERI2[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);
                            if (ppIERI != null)
                                ppIERI[id_dipendente + "_VALENZA"] = Convert.ToDecimal(ppIERI[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);


                            rIERI1[id_dipendente + "_CANONE"] = Convert.ToDecimal(rIERI1[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2); 
                            rIERI2[id_dipendente + "_CANONE"] = Convert.ToDecimal(rIERI2[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2); 
                            if (ppIERI != null)
                                ppIERI[id_dipendente + "_CANONE"] = Convert.ToDecimal(ppIERI[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2);

                            rIERI1["PUNTI"] = pz;
                            rIERI1["PUNTI2"] = pz2;
                            rIERI1["PUNTI3"] = pz3;
                            rIERI1["PUNTI4"] = pz4;
                            rIERI1["PUNTI5"] = pz5;
                        }

                        // Rolling window from seven days before today onward: with today as day
                        // 10, lines from day 3 to day 10 count, plus any later-dated line. Today's
                        // and yesterday's lines land here as well.
                        if (datadocumento >= DateTime.Today.AddDays(-7))
                        {
                            DataRow rSETTIMANA1 = dt_piste_servizitarget_settimana.Select("id_servizio='" + id_servizio + "'")[0];
                            DataRow rSETTIMANA2 = dt_piste_servizitarget_settimana.Select("id_pista='" + idgruppo + "'")[0];
                            DataRow ppSETTIMANA = null;
                            if (!id_gruppo_padre.Equals("0") && !id_gruppo_padre.Equals(""))
                                ppSETTIMANA = dt_piste_servizitarget_settimana.Select("id_pista_padre='" + id_gruppo_padre + "' and id_pista='0'")[0];

                            rSETTIMANA1[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rSETTIMANA1[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            rSETTIMANA2[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rSETTIMANA2[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            if (ppSETTIMANA != null)
                                ppSETTIMANA[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(ppSETTIMANA[id_dipendente + "_ATTIVAZIONI"]) + qta;
                            if (rTOTPISTE3 != null)
                                rTOTPISTE3[id_dipendente + "_ATTIVAZIONI"] = Convert.ToInt32(rTOTPISTE3[id_dipendente + "_ATTIVAZIONI"]) + qta;

                            rSETTIMANA1[id_dipendente + "_VALENZA"] = Convert.ToDecimal(rSETTIMANA1[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);
                            rSETTIMANA2[id_dipendente + "_VALENZA"] = Convert.ToDecimal(rSETTIMANA2[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);
                            if (ppSETTIMANA != null)
                                ppSETTIMANA[id_dipendente + "_VALENZA"] = Convert.ToDecimal(ppSETTIMANA[id_dipendente + "_VALENZA"]) + Math.Round(qta * valore, 2);


                            rSETTIMANA1[id_dipendente + "_CANONE"] = Convert.ToDecimal(rSETTIMANA1[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2); 
                            rSETTIMANA2[id_dipendente + "_CANONE"] = Convert.ToDecimal(rSETTIMANA2[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2); 
                            if (ppSETTIMANA != null)
                                ppSETTIMANA[id_dipendente + "_CANONE"] = Convert.ToDecimal(ppSETTIMANA[id_dipendente + "_CANONE"]) + Math.Round(vcanone, 2);

                            rSETTIMANA1["PUNTI"] = pz;
                            rSETTIMANA1["PUNTI2"] = pz2;
                            rSETTIMANA1["PUNTI3"] = pz3;
                            rSETTIMANA1["PUNTI4"] = pz4;
                            rSETTIMANA1["PUNTI5"] = pz5;
                        }

                    }
                }
                catch (Exception)
                {
                }
               
            }
            // Operators whose TOTALE attivazioni are zero lose their three columns.
            // salva_elaborazione then writes no pivot rows for them, and the calculations, finding
            // no column, leave their totals at zero. Each pivot is pruned on its own totals, so an
            // operator active this week but not today keeps only the week columns.
            foreach (DataRow d in dt_dipendenti.Rows)
            {
                string id_dipendente = d["iddip"]?.ToString() ?? "";
                int val = Convert.ToInt32(rTOTPISTE[id_dipendente + "_ATTIVAZIONI"]);
                if (val == 0)
                {
                    dt_piste_servizitarget.Columns.Remove(id_dipendente + "_ATTIVAZIONI");
                    dt_piste_servizitarget.Columns.Remove(id_dipendente + "_VALENZA");
                    dt_piste_servizitarget.Columns.Remove(id_dipendente + "_CANONE");
                }
                if (rTOTPISTE2 != null)
                {
                    int val2 = Convert.ToInt32(rTOTPISTE2[id_dipendente + "_ATTIVAZIONI"]);
                    if (val2 == 0)
                    {
                        dt_piste_servizitarget_ieri.Columns.Remove(id_dipendente + "_ATTIVAZIONI");
                        dt_piste_servizitarget_ieri.Columns.Remove(id_dipendente + "_VALENZA");
                        dt_piste_servizitarget_ieri.Columns.Remove(id_dipendente + "_CANONE");
                    }
                }
                if (rTOTPISTE1 != null)
                {
                    int val1 = Convert.ToInt32(rTOTPISTE1[id_dipendente + "_ATTIVAZIONI"]);
                    if (val1 == 0)
                    {
                        dt_piste_servizitarget_oggi.Columns.Remove(id_dipendente + "_ATTIVAZIONI");
                        dt_piste_servizitarget_oggi.Columns.Remove(id_dipendente + "_VALENZA");
                        dt_piste_servizitarget_oggi.Columns.Remove(id_dipendente + "_CANONE");
                    }
                }
                if (rTOTPISTE3 != null)
                {
                    int val3 = Convert.ToInt32(rTOTPISTE3[id_dipendente + "_ATTIVAZIONI"]);
                    if (val3 == 0)
                    {
                        dt_piste_servizitarget_settimana.Columns.Remove(id_dipendente + "_ATTIVAZIONI");
                        dt_piste_servizitarget_settimana.Columns.Remove(id_dipendente + "_VALENZA");
                        dt_piste_servizitarget_settimana.Columns.Remove(id_dipendente + "_CANONE");
                    }
                }
                
            }
            // The TOTALE row is the last row, because prepara_dt added it last and nothing adds
            // rows after it. Removing it keeps it out of the saved pivot tables.
            dt_piste_servizitarget.Rows.RemoveAt(dt_piste_servizitarget.Rows.Count - 1);
            if (rTOTPISTE2 != null)
                dt_piste_servizitarget_ieri.Rows.RemoveAt(dt_piste_servizitarget_ieri.Rows.Count - 1);
            if (rTOTPISTE1 != null)
                dt_piste_servizitarget_oggi.Rows.RemoveAt(dt_piste_servizitarget_oggi.Rows.Count - 1);
            if (rTOTPISTE3 != null)
                dt_piste_servizitarget_settimana.Rows.RemoveAt(dt_piste_servizitarget_settimana.Rows.Count - 1);
        }

        /// <summary>
        /// Runs the full computation for one target. Only id_target is used as input;
        /// codice_target, dal_target, al_target and target are overwritten from the premi row.
        /// Earlier elaborations are deleted first. Then each premi row returned is prepared,
        /// filled, evaluated against thresholds and saved.
        /// </summary>
        public void avvia_calcolo(string id_target, string codice_target, string dal_target, string al_target, string target)
        {
            // Seeds the idinterno counter. id_target 7 gives 700, so this run's result rows are
            // numbered 701, 702 and onward; that stays within 701..799 while a target yields fewer
            // than 100 rows.
            idinterno_elaborazione = Convert.ToInt32(id_target)*100;
            //cancello TUTTE le elaborazioni relative a quel TARGET!!!
            string sql = "select * from target_dipendenti_elaborazione where id_target='" + id_target + "'";
            DataTable dt = new DataTable();
            MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
            da.Fill(dt);
            foreach (DataRow r in dt.Rows)
            {
                // Every earlier elaborazione of the target and all rows that hang on it are
                // removed before recomputing. Each id is handled by one multi-statement command on
                // connessione.
                string id_elaborazione = r["id"]?.ToString() ?? "";
                string sqldel = "delete from target_dipendenti_attivazioni where id_elaborazione=" + id_elaborazione + ";delete from target_dipendenti_calcolo where id_elaborazione=" + id_elaborazione + ";" +
                                " delete from target_dipendenti_dettaglicalcolo where id_elaborazione=" + id_elaborazione + ";delete from target_dipendenti_elaborazione where id=" + id_elaborazione + ";delete from target_dipendenti_pisteservizi where id_elaborazione=" + id_elaborazione + ";" +
                                "delete from target_dipendenti_pisteservizi_ieri where id_elaborazione=" + id_elaborazione + ";delete from target_dipendenti_pisteservizi_oggi where id_elaborazione=" + id_elaborazione + ";delete from target_dipendenti_pisteservizi_settimana where id_elaborazione=" + id_elaborazione + ";";
                MySqlCommand cmd = connessione.CreateCommand();
                cmd.CommandText = sqldel;
                cmd.ExecuteNonQuery();

            }




            // The premi row supplies the code, title and dates. If no row has this id, nothing
            // below runs and nothing is saved.
            sql = "select * from premi where id=" + id_target + "";
            dt = new DataTable();
            da = new MySqlDataAdapter(sql, connessione);
            da.Fill(dt);
            
            foreach (DataRow r in dt.Rows)
            {
                 id_target = r["id"]?.ToString() ?? "";
                 codice_target = r["codice_target"]?.ToString() ?? "";
                 target = r["titolo"]?.ToString() ?? "";
                 dal_target = r["data_dal"]?.ToString() ?? "";
                 al_target = r["data_al"]?.ToString() ?? "";
                 id_target_selezionato = id_target;
                 target_selezionato = target;
                 codice_target_selezionato = codice_target;
                 // The dates are reformatted as yyyyMMdd because the store queries compare them as
                 // strings with datadoc. Convert.ToDateTime throws if data_dal or data_al is
                 // empty.
                 dal_target_selezionato = Convert.ToDateTime(dal_target).ToString("yyyyMMdd");
                 al_target_selezionato = Convert.ToDateTime(al_target).ToString("yyyyMMdd");


                // A new master connection is taken for this target row. prepara_dt,
                // calcola_attivazioni_dipendenti and the threshold lookups all use it.
                connessione = new Connessione().connect_master(ip_server);

                // The order matters: prepara_dt creates the rows and columns that
                // calcola_attivazioni_dipendenti writes into.
                prepara_dt();
                calcola_attivazioni_dipendenti();




                ////////////////////CALCOLA SOGLIE OBBLIGATORIE

                sql = "select * from soglie_target_dipendenti where id_target=" + id_target_selezionato + " and id_pista is null and id_servizio is null and p1 is null and s1 is not null";
                // First choice is target-wide thresholds: no pista, no servizio, no p1, with s1
                // set. If any exist, soglie_sutarget is set and pista and servizio thresholds are
                // not looked at.
                da = new MySqlDataAdapter(sql, connessione);
                da.Fill(dt_soglie_target);

                if (dt_soglie_target.Rows.Count > 0)
                    soglie_sutarget = true;
                else  //ci sono soglie per uno o più servizi selezionati in racchiuse in  SOGLIE_PISTE
                {
                    // Second choice is pista thresholds. They must have id_target_riferimento
                    // equal to this target and an id_target that is empty, 0 or this target. They
                    // must have no servizio and no points, and an s1 of zero or more; rows with a
                    // negative s1 are left for dt_pistefiglio_collegate.
                    sql = "select piste as pista, g.raggruppamento,id_target_riferimento as id_target,s.* from " +
                          " soglie_target_dipendenti as s join gruppi_target as g on s.id_pista=g.id where s.id_target_riferimento='" + id_target_selezionato + "' and " +
                          " (s.id_target is null or s.id_target=0 or s.id_target=" + id_target_selezionato + ") " +
                          " and id_servizio is null and (p1 is null or p1='') and s1 is not null and s1>=0";
                    da = new MySqlDataAdapter(sql, connessione);
                    da.Fill(dt_soglie_target);
                    //attenzione la SQL sopra prende anche le id_pista=-1 che sono le soglie inserite su una pista ma con dipendente= TUTTI
                    //quindi bisogna filtrare la cosa e prendere PRIMA SOGLIE X id_pista=-1 e ID_DIPENDENTE= id_dipendente, invece se ci sono SOGLIE X id_pista=-1 
                    //e dipendente=0 bisogna prendere quelle di ogni dipendente!
                    sql = "select g.gruppo as pista, g.raggruppamento, g.id_target, s.id, 0 as id_dipendente, 'TUTTI' as dipendente, 0 as id_salvadanaio, s.id_pista, null as id_servizio,0, 0,0,0,0, 'P' as c1, '', '','',''";
                    sql += " , 1 as soglie_suattivazioni, null as id_target1,'','','','','', 0 as obiettivo, '' , '','',g.id_target as id_target_riferimento,''   ";
                    sql += " from gruppi_target as g join (select * from soglie_target_dipendenti where id_target = " + id_target_selezionato + " and p1 is not null and p1 > 0) as s on g.id = s.id_pista group by id_pista";
                    // Adds synthetic rows for piste that have per-servizio points (p1 above 0) but
                    // no pista threshold. There is one row per pista, with id_dipendente 0,
                    // dipendente 'TUTTI', c1 'P' and soglie_suattivazioni 1. ImportRow copies a
                    // constant only where dt_soglie_target has a column of the same name.
                    DataTable dt_aggiunta = new DataTable();
                    da = new MySqlDataAdapter(sql, connessione);
                    da.Fill(dt_aggiunta);

                    // A synthetic row is added only if no existing threshold row lists its pista.
                    // id_pista may hold several ids separated by ';', so '5;8' covers piste 5 and
                    // 8.
                    foreach (DataRow rg in dt_aggiunta.Rows)
                    {
                        string id_pista = rg["id_pista"]?.ToString() ?? "";
                        bool essistepista = false;
                        foreach (DataRow rg2 in dt_soglie_target.Rows)
                        {
                            string id_pista2 = rg2["id_pista"]?.ToString() ?? "";
                            if (id_pista2.Split(';').Contains(id_pista))
                                essistepista = true;
                        }
                        if (!essistepista)
                        {
                            dt_soglie_target.ImportRow(rg);
                        }
                    }

                    // Piste named in any row's id_piste_collegate are removed as standalone
                    // threshold rows, so they count only inside the row that links them. For
                    // example, a row for pista 5 with id_piste_collegate '8;9' removes the rows
                    // whose id_pista is exactly '8' or '9'.
                    List<string> raggruppati = new List<string>();
                    foreach (DataRow rg in dt_soglie_target.Rows)
                    {
                        string piste_collegate = rg["id_piste_collegate"]?.ToString() ?? "";
                       
                        //aggiungo in lista tutti i gruppi che fanno parte della gerarchia imputati come piste collegate sulle altre piste
                        string[] raggruppamenti = piste_collegate.Split(';');
                        foreach (string s in raggruppamenti)
                            if (!s.Equals(""))
                                raggruppati.Add(s);
                    }
                    //ALLA FINE SI BECCA TUTTI I GRUPPI E QUELLI CHE NON SONO INSERITI COME PRIMO GRUPPO ALLORA LI SPARA FORI DALLE SOGLIE
                    //perchè significa che sono inseriti come piste raggruppate e non NECESSARIAMENTE devono avere la soglia primaria
                    foreach (string eliminazione in raggruppati)
                    {
                        var righeeliminazione = dt_soglie_target.Select("id_pista='" + eliminazione + "'");
                        foreach (DataRow rigaeliminazione in righeeliminazione)
                            dt_soglie_target.Rows.Remove(rigaeliminazione);
                    }

                    if (dt_soglie_target.Rows.Count > 0)
                    {
                        // If pista rows remain, the child-pista rows are loaded for the grouping
                        // step in aggiungi_rigarisultato_calcolosupista. These are rows with s1
                        // below zero and no id_target.
                        soglie_supista = true;
                        sql = " select g.gruppo as pista, g.id_gruppo_padre,g.id_target,s.* from " +
                            "  (SELECT * FROM gruppi_target as g where id_target=" + id_target_selezionato + ") as g join soglie_target_dipendenti as s on " +
                            " g.id=s.id_pista and s.id_target is null and " +
                            " id_servizio is null and p1 is null and s1 is not null and s1<0";
                        da = new MySqlDataAdapter(sql, connessione);
                        da.Fill(dt_pistefiglio_collegate);
                    }
                    else //ci sono soglie per uno o più servizi selezionati in racchiuse in  SOGLIE_ _SERVIZI
                    {
                        // Third choice is servizio thresholds. dt_soglie_target is empty at this
                        // point, because no pista row remained.
                        sql = " select  g.gruppo as pista,g.id_premio,s.* from " +
                            "  (SELECT * FROM contributo_premio  where id_premio=" + id_target_selezionato + ") as g join soglie_target_dipendenti as s on " +
                            " g.id=s.id_servizio and id_target is null and " +
                            " id_pista is null and p1 is null and s1 is not null";
                        da = new MySqlDataAdapter(sql, connessione);
                        da.Fill(dt_soglie_target);
                        if (dt_soglie_target.Rows.Count > 0)
                            soglie_suservizi = true;
                        
                    }
                    
                }
                ////////////////////CALCOLA SOGLIE OBBLIGATORIE

                if (soglie_sutarget || soglie_supista || soglie_suservizi)
                    {

                        // Pista thresholds are evaluated when present, otherwise target
                        // thresholds. When only servizio thresholds exist, no result rows are
                        // produced, but salva_elaborazione still runs.
                        if (soglie_supista)
                    {
                        calcolo_sogliesupista();
                    }
                        else if (soglie_sutarget)
                        calcolo_sogliesutarget();



                }
                // Exceptions from saving are written to the console and swallowed, so
                // avvia_calcolo returns normally either way.
                try
                {
                    salva_elaborazione(id_target);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Evaluates a threshold formula text. At every call site here, A receives attivazioni, V
        /// valenza, P points and C canone. The result is 0 when the text fails with a
        /// ParserException or evaluates to infinity or NaN. Any other exception reaches the caller.
        /// </summary>
        private double calcola_formula(string espressione, double A, double V, double P, double C)
        {
            double risultato = 0;
            // Decimal commas become dots, so 'A*0,5' with A equal to 7 evaluates as A*0.5, giving
            // 3.5.
            espressione = espressione.Replace(",", ".");
            bool ok_calcolo = false;
           

            Parser parser = new Parser();
            // The parser's existing named constants are removed first, so only the four names
            // defined below are recognised.
            parser.Grammar.NamedConstants.RemoveRange(0, parser.Grammar.NamedConstants.Count);

            parser.Grammar.AddNamedConstant("P", P);
            parser.Grammar.AddNamedConstant("V", V);
            parser.Grammar.AddNamedConstant("A", A);
            parser.Grammar.AddNamedConstant("C", C);

            try
            {
                ParsingResult parserResult = parser.Parse(espressione);
                double val = (parser.Evaluate(espressione));
                if (double.IsInfinity(val) || double.IsNaN(val) || double.IsNegativeInfinity(val) || double.IsPositiveInfinity(val))
                    ok_calcolo = false;
                
                else
                {
                    risultato = val;
                    ok_calcolo = true;
                }
            }
            catch (ParserException)
            {
                ok_calcolo = false;
               
            }
            return risultato;
        }

        /// <summary>
        /// Evaluates one pista threshold row for one operator and appends the result row. It also
        /// appends detail rows and, for grouping piste, extra rows for their child piste. idpista
        /// may list several piste separated by ';'. tiposoglia '1' compares activations, '2'
        /// points, and anything else valenza. calcolo_progressivo splits the total across bands
        /// instead of applying one band's formula to the whole. The caller must already have set
        /// idinterno on the row from the counter.
        /// </summary>
        private void aggiungi_rigarisultato_calcolosupista(DataRow nuova_riga_risultato, DataRow rigasoglia,  string idpista,string pista, string idoperatore, string tiposoglia,bool pista_padre,bool tutti_operatori,bool calcolo_progressivo)
        {

            string piste_collegate = rigasoglia["id_piste_collegate"]?.ToString() ?? "";
            string obiettivo = rigasoglia["obiettivo"]?.ToString() ?? "";
            string s1 = rigasoglia["s1"]?.ToString() ?? "";
            string s2 = rigasoglia["s2"]?.ToString() ?? "";
            string s3 = rigasoglia["s3"]?.ToString() ?? "";
            string s4 = rigasoglia["s4"]?.ToString() ?? "";
            string s5 = rigasoglia["s5"]?.ToString() ?? "";

            decimal VS1 = 0;
            decimal VS2 = 0;
            decimal VS3 = 0;
            decimal VS4 = 0;
            decimal VS5 = 0;
            // s1..s5 as numbers, used for the progressive split; empty limits become 0.
            decimal[] vettore_soglietotali = new decimal[5];
            VS1 =s1.Equals("")?0:Convert.ToDecimal(s1);
            vettore_soglietotali[0] = VS1;
            VS2 =s2.Equals("")?0:Convert.ToDecimal(s2);
            vettore_soglietotali[1] = VS2;
            VS3 =s3.Equals("")?0:Convert.ToDecimal(s3);
            vettore_soglietotali[2] = VS3;
            VS4 =s4.Equals("")?0:Convert.ToDecimal(s4);
            vettore_soglietotali[3] = VS4;
            VS5 =s5.Equals("")?0:Convert.ToDecimal(s5);
            vettore_soglietotali[4] = VS5;


            decimal VOBIETTIVO = 0;
            VOBIETTIVO = obiettivo.Equals("") ? 0 : Convert.ToDecimal(obiettivo);

            // campo only feeds the Columns.Contains check. If the operator's columns were dropped
            // for having no activations, nothing is summed and every total stays 0.
            string campo = idoperatore;
            if (tiposoglia.Equals("2") || tiposoglia.Equals("1"))
                campo += "_ATTIVAZIONI";
            else
                campo += "_VALENZA";
            decimal TOTATTIVAZIONI = 0;
            decimal TOTVALENZA = 0;
            decimal TOTPUNTI = 0;
            decimal TOTPUNTI2 = 0;
            decimal TOTPUNTI3 = 0;
            decimal TOTPUNTI4 = 0;
            decimal TOTPUNTI5 = 0;
            decimal TOTCANONE = 0;
            decimal TOTPUNTI_COLLEGATE = 0;
            decimal TOTPUNTI2_COLLEGATE = 0;
            decimal TOTPUNTI3_COLLEGATE = 0;
            decimal TOTPUNTI4_COLLEGATE = 0;
            decimal TOTPUNTI5_COLLEGATE = 0;
            decimal TOTCANONE_COLLEGATE = 0;
            if (dt_piste_servizitarget.Columns.Contains(campo))
            {
                // Each listed pista contributes its servizio rows, found either directly by
                // id_pista or through a grouping row by id_pista_padre, restricted to rows with an
                // id_servizio. idpista is reassigned on each pass, so the result row records the
                // last listed id: '5;7' stores '7'.
                string[] pistecollegate = idpista.Split(';');
                foreach (string pc in pistecollegate)
                {
                    if (!pc.Equals(""))
                    {
                        idpista = pc;
                        DataRow[] righe = dt_piste_servizitarget.Select("(id_pista='" + idpista.Trim() + "' or id_pista_padre='" + idpista.Trim() + "') and id_servizio<>''");
                        foreach (DataRow r in righe)
                        {
                            string id_servizio = r["id_servizio"]?.ToString() ?? "";
                            string servizio = r["servizio"]?.ToString() ?? "";
                            DataRow rD = dt_calcolo_dettagli.NewRow();
                            rD["idinterno"] = idinterno_elaborazione;
                            rD["idservizio"] = id_servizio;
                            rD["servizio"] = servizio;
                            // Band points are per-unit values multiplied by attivazioni. With 4
                            // activations, punti 2.5 and punti2 3, TOTPUNTI grows by 10 and
                            // TOTPUNTI2 by 12.
                            decimal attivazioniriga = Convert.ToDecimal(r[idoperatore + "_ATTIVAZIONI"]);
                            decimal valenzariga = Convert.ToDecimal(r[idoperatore + "_VALENZA"]);
                            decimal canoneriga = Convert.ToDecimal(r[idoperatore + "_CANONE"]);
                            decimal puntiriga = Convert.ToDecimal(r["punti"]);
                            decimal puntiriga2 = Convert.ToDecimal(r["punti2"]);
                            decimal puntiriga3 = Convert.ToDecimal(r["punti3"]);
                            decimal puntiriga4 = Convert.ToDecimal(r["punti4"]);
                            decimal puntiriga5 = Convert.ToDecimal(r["punti5"]);
                            // Servizi without activations add nothing and get no detail row. Each
                            // detail row carries the current idinterno and the placeholder formula
                            // '?', which is filled in once the band is known.
                            if (attivazioniriga > 0)
                            {
                                TOTATTIVAZIONI += attivazioniriga;
                                TOTVALENZA += valenzariga;
                                TOTPUNTI += attivazioniriga * puntiriga;
                                TOTPUNTI2 += attivazioniriga * puntiriga2;
                                TOTPUNTI3 += attivazioniriga * puntiriga3;
                                TOTPUNTI4 += attivazioniriga * puntiriga4;
                                TOTPUNTI5 += attivazioniriga * puntiriga5;
                                TOTCANONE += canoneriga;
                                rD["attivazioni"] = attivazioniriga;
                                rD["valenza"] = valenzariga;
                                // Detail canone is per unit: a total canone of 10 over 3
                                // activations is stored as 3.33.
                                rD["canone"] = Math.Round(canoneriga / attivazioniriga, 2);
                                rD["punti"] = puntiriga;
                                rD["punti2"] = puntiriga2;
                                rD["punti3"] = puntiriga3;
                                rD["punti4"] = puntiriga4;
                                rD["punti5"] = puntiriga5;
                                rD["formula_applicata"] = "?";
                                dt_calcolo_dettagli.Rows.Add(rD);
                            }
                        }
                        // Linked piste feed only the _COLLEGATE points and canone totals. When
                        // id_piste_collegate is non-empty, those totals replace P and C in the
                        // formulas. Their activations and valenza enter neither A and V nor the
                        // band comparison.
                        if (!piste_collegate.Equals(""))
                        {
                            string[] righepuntocollegato = piste_collegate.Split(';');
                            foreach (string pc2 in righepuntocollegato)
                            {
                                if (!pc2.Equals(""))
                                {
                                    righe = dt_piste_servizitarget.Select("(id_pista='" + pc2.Trim() + "' or id_pista_padre='" + pc2.Trim() + "') and id_servizio<>'' ");
                                    foreach (DataRow r in righe)
                                    {
                                        string id_servizio = r["id_servizio"]?.ToString() ?? "";
                                        string servizio = r["servizio"]?.ToString() ?? "";
                                        decimal attivazioniriga = Convert.ToDecimal(r[idoperatore + "_ATTIVAZIONI"]);
                                        decimal valenzariga = Convert.ToDecimal(r[idoperatore + "_VALENZA"]);
                                        decimal canoneriga = Convert.ToDecimal(r[idoperatore + "_CANONE"]);
                                        decimal puntiriga = Convert.ToDecimal(r["punti"]);
                                        decimal puntiriga2 = Convert.ToDecimal(r["punti2"]);
                                        decimal puntiriga3 = Convert.ToDecimal(r["punti3"]);
                                        decimal puntiriga4 = Convert.ToDecimal(r["punti4"]);
                                        decimal puntiriga5 = Convert.ToDecimal(r["punti5"]);
                                        if (attivazioniriga > 0)
                                        {
                                            TOTPUNTI_COLLEGATE += attivazioniriga * puntiriga;
                                            TOTPUNTI2_COLLEGATE += attivazioniriga * puntiriga2;
                                            TOTPUNTI3_COLLEGATE += attivazioniriga * puntiriga3;
                                            TOTPUNTI4_COLLEGATE += attivazioniriga * puntiriga4;
                                            TOTPUNTI5_COLLEGATE += attivazioniriga * puntiriga5;
                                            TOTCANONE_COLLEGATE += canoneriga;

                                            DataRow rD = dt_calcolo_dettagli.NewRow();
                                            rD["idinterno"] = idinterno_elaborazione;
                                            rD["idservizio"] = id_servizio;
                                            rD["servizio"] = servizio;

                                            rD["attivazioni"] = attivazioniriga;
                                            rD["valenza"] = valenzariga;
                                            rD["canone"] = Math.Round(canoneriga / attivazioniriga, 2);
                                            rD["punti"] = puntiriga;
                                            rD["punti2"] = puntiriga2;
                                            rD["punti3"] = puntiriga3;
                                            rD["punti4"] = puntiriga4;
                                            rD["punti5"] = puntiriga5;
                                            rD["formula_applicata"] = "?";
                                            dt_calcolo_dettagli.Rows.Add(rD);

                                        }

                                    }
                                }
                            }
                        }
                    }

                }
            }
            nuova_riga_risultato["idpista"] = idpista;
            nuova_riga_risultato["pista"] = pista;
            // Totals are stored as N2 text, which follows the current culture: 1234.5 becomes
            // 1,234.50 under en-US and 1.234,50 under it-IT.
            nuova_riga_risultato["totattivato"] = Convert.ToString(TOTATTIVAZIONI.ToString("N2"));
            nuova_riga_risultato["totvalenza"] = Convert.ToString(TOTVALENZA.ToString("N2"));
            nuova_riga_risultato["totcanone"] = Convert.ToString(TOTCANONE.ToString("N2"));
            nuova_riga_risultato["totpunti"] = Convert.ToString(TOTPUNTI.ToString("N2"));
            nuova_riga_risultato["totpunti2"] = Convert.ToString(TOTPUNTI2.ToString("N2"));
            nuova_riga_risultato["totpunti3"] = Convert.ToString(TOTPUNTI3.ToString("N2"));
            nuova_riga_risultato["totpunti4"] = Convert.ToString(TOTPUNTI4.ToString("N2"));
            nuova_riga_risultato["totpunti5"] = Convert.ToString(TOTPUNTI5.ToString("N2"));
            // 'P' marks a pista result; aggiungi_rigarisultato_calcolotarget writes 't'.
            nuova_riga_risultato["tiposoglia"] = "P";

            //TROVO LA RIGA DELLE SOGLIE CHE CORRISPONDE ALLA PORZIONE
            int parteinteressata = 0;
            decimal DELTA = 0;
            decimal TARGETSOGLIA = 0;
            decimal COMPARATIVO = 0;
            // Band search. Below s1 is band 0, with the gap to s1. Each later band starts at its
            // limit, and a limit of 0 counts as missing, which ends the search. With s1 10, s2 20
            // and s3 empty: 5 gives band 0, delta 5, target 10; 15 gives band 1, delta 5, target
            // 20; 25 gives band 2, delta 0, target_soglia 0.
            if (TOTATTIVAZIONI > 0)
            {

                if (tiposoglia.Equals("2"))
                    COMPARATIVO = TOTPUNTI;
                else if (tiposoglia.Equals("1"))
                    COMPARATIVO = TOTATTIVAZIONI;
                else
                    COMPARATIVO = TOTVALENZA;
                if (COMPARATIVO < VS1)
                {
                    DELTA = VS1 - COMPARATIVO;
                    TARGETSOGLIA = VS1;
                }
                else if (COMPARATIVO >= VS1 && (COMPARATIVO < VS2 || VS2 == 0))
                {
                    parteinteressata = 1;
                    if (VS2 > 0)
                        DELTA = VS2 - COMPARATIVO;
                    else
                        DELTA = 0;
                    TARGETSOGLIA = VS2;
                }
                else if (COMPARATIVO >= VS2 && (COMPARATIVO < VS3 || VS3 == 0))
                {
                    parteinteressata = 2;
                    if (VS3 > 0)
                        DELTA = VS3 - COMPARATIVO;
                    else
                        DELTA = 0;
                    TARGETSOGLIA = VS3;
                }
                else if (COMPARATIVO >= VS3 && (COMPARATIVO < VS4 || VS4 == 0))
                {
                    parteinteressata = 3;
                    if (VS4 > 0)
                        DELTA = VS4 - COMPARATIVO;
                    else
                        DELTA = 0;
                    TARGETSOGLIA = VS4;
                }
                else if (COMPARATIVO >= VS4 && (COMPARATIVO < VS5 || VS5 == 0))
                {
                    parteinteressata = 4;
                    if (VS5 > 0)
                        DELTA = VS5 - COMPARATIVO;
                    else
                        DELTA = 0;
                    TARGETSOGLIA = VS5;
                }
                else
                {
                    parteinteressata = 5;
                    DELTA = 0;
                }

            }
            else
            {
                // Without activations the result is band 0 and the gap is the first limit. The
                // exception is s1 equal to 1 with s2 set, where gap and target are s2: s1 1 and s2
                // 5 give delta 5.
                if (VS1 == 1 && VS2 > 0)
                {
                    DELTA = VS2;
                    TARGETSOGLIA = VS2;
                }
                else
                {
                    DELTA = VS1;
                    TARGETSOGLIA = VS1;
                }
            }
            nuova_riga_risultato["attivazioni_calcolo"] = COMPARATIVO;
            nuova_riga_risultato["target_soglia"] = TARGETSOGLIA;
            // target_ultimasoglia keeps obiettivo as raw text, empty when it is not set.
            nuova_riga_risultato["target_ultimasoglia"] = obiettivo;
            nuova_riga_risultato["pista_figlia"] = 0;
            nuova_riga_risultato["soglia"] = parteinteressata;
            nuova_riga_risultato["delta"] = DELTA.ToString("N2");
            string formula = "";
            double MATURATO = 0;
            //IN CASCATA CALCOLA TUTTE LE FORMULE IN FUNZIONE SE è INCREMENTALE O MENO
            if (parteinteressata > 1)
            {
                //AGGIORNO I TOTALI USATI NELLE FORMULE DI CALCOLO IN BASE AL TIPO DI TARGET
                nuova_riga_risultato["totpunti"] = nuova_riga_risultato["totpunti" + parteinteressata.ToString()];
                // From band 2 up, that band's points replace the band-1 points everywhere they are
                // used. This covers the result's totpunti, the P totals passed to the formulas,
                // and the punti of this row's detail rows. At band 0 or 1 the PUNTI values stay.
                if (parteinteressata == 2)
                {
                    TOTPUNTI = TOTPUNTI2;
                    TOTPUNTI_COLLEGATE = TOTPUNTI2_COLLEGATE;
                }
                else if (parteinteressata == 3)
                {
                    TOTPUNTI = TOTPUNTI3;
                    TOTPUNTI_COLLEGATE = TOTPUNTI3_COLLEGATE;
                }
                else if (parteinteressata == 4)
                {
                    TOTPUNTI = TOTPUNTI4;
                    TOTPUNTI_COLLEGATE = TOTPUNTI4_COLLEGATE;
                }
                else if (parteinteressata == 5)
                {
                    TOTPUNTI = TOTPUNTI5;
                    TOTPUNTI_COLLEGATE = TOTPUNTI5_COLLEGATE;
                }
                // Only detail rows with the current idinterno are switched, which are the ones
                // created above for this result row.
                DataRow[] righeDETTAGLIO = dt_calcolo_dettagli.Select("idinterno='" + idinterno_elaborazione.ToString() + "'");
                foreach (DataRow rigadettaglio in righeDETTAGLIO)
                {
                    if (parteinteressata == 2)
                        rigadettaglio["punti"] = rigadettaglio["punti2"];
                    if (parteinteressata == 3)
                        rigadettaglio["punti"] = rigadettaglio["punti3"];
                    if (parteinteressata == 4)
                        rigadettaglio["punti"] = rigadettaglio["punti4"];
                    if (parteinteressata == 5)
                        rigadettaglio["punti"] = rigadettaglio["punti5"];
                }
            }
            // Non-progressive mode applies one formula, c plus the band number, to the whole
            // totals. Band 0 reads no formula, so the result is 0. Band 2 with c2 'A*5' and 12
            // activations gives 60.
            if (!calcolo_progressivo)
            {
                if (parteinteressata>0)
                    formula = rigasoglia["c" + parteinteressata.ToString()]?.ToString() ?? "";
                if (!formula.Equals(""))
                {
                    if (piste_collegate.Equals(""))
                    {
                        MATURATO = calcola_formula(formula, Convert.ToDouble(TOTATTIVAZIONI), Convert.ToDouble(TOTVALENZA), Convert.ToDouble(TOTPUNTI), Convert.ToDouble(TOTCANONE));
                    }
                    else
                    {
                        MATURATO = calcola_formula(formula, Convert.ToDouble(TOTATTIVAZIONI), Convert.ToDouble(TOTVALENZA), Convert.ToDouble(TOTPUNTI_COLLEGATE), Convert.ToDouble(TOTCANONE_COLLEGATE));
                    }
                }
                
            }
            else
            {
                // Progressive mode gives each band below the reached one the width of the next
                // interval, as A, V and P alike. The reached band gets whatever is left. With s1
                // 10, s2 20 and 25 activations in band 2, c1 gets 20-10 = 10, leaving 25-10 = 15
                // for c2. C is the full canone total in every band.
                MATURATO = 0;
                double delta_parziale = 0;
                double valenza_parziale = 0;
                double punti_parziali = 0;
                double attivazioni_residue = Convert.ToDouble(TOTATTIVAZIONI);
                double valenza_residua = Convert.ToDouble(TOTVALENZA);
                double punti_residui = Convert.ToDouble(TOTPUNTI);
                if (!piste_collegate.Equals(""))
                    punti_residui = Convert.ToDouble(TOTPUNTI_COLLEGATE);
                for (int soglietarget = 1; soglietarget <= parteinteressata; soglietarget++)
                {
                    formula = rigasoglia["c" + soglietarget.ToString()]?.ToString() ?? "";
                    if (soglietarget < parteinteressata)
                    {
                        delta_parziale = Convert.ToDouble(vettore_soglietotali[soglietarget] - vettore_soglietotali[soglietarget - 1]);
                        attivazioni_residue -= delta_parziale;
                        punti_parziali = Convert.ToDouble(vettore_soglietotali[soglietarget] - vettore_soglietotali[soglietarget - 1]);
                        punti_residui -= punti_parziali;
                        valenza_parziale = Convert.ToDouble(vettore_soglietotali[soglietarget] - vettore_soglietotali[soglietarget - 1]);
                        valenza_residua -= valenza_parziale;
                    }
                    else
                    {
                        delta_parziale = attivazioni_residue;
                        valenza_parziale = valenza_residua;
                        punti_parziali = punti_residui;
                    }


                    if (!formula.Equals(""))
                    {
                        if (piste_collegate.Equals(""))
                        {
                            double MATURAPARZIALE = calcola_formula(formula, delta_parziale, valenza_parziale, punti_parziali, Convert.ToDouble(TOTCANONE));
                            MATURATO += MATURAPARZIALE;
                        }
                        else
                        {
                            double MATURAPARZIALE = calcola_formula(formula, delta_parziale, valenza_parziale, punti_parziali, Convert.ToDouble(TOTCANONE_COLLEGATE));
                            MATURATO += MATURAPARZIALE;
                        }
                    }
                }
            }

            // Every detail row still marked '?' receives the last formula read, which in
            // progressive mode is the reached band's formula. Earlier calls have already resolved
            // their own rows, so only this row's details change here.
            DataRow[] righedettaglio2 = dt_calcolo_dettagli.Select("formula_applicata='?'");
            foreach (DataRow rig in righedettaglio2)
            {
                rig["formula_applicata"] = formula;
            }
            nuova_riga_risultato["maturato"] = MATURATO.ToString("N2");


            // Unlike aggiungi_rigarisultato_calcolotarget, this method adds the result row itself,
            // before any child rows.
            dt_calcolo_risultati.Rows.Add(nuova_riga_risultato);

            //CALCOLO ANCHE I PADRI CON LE SOGLIE INSERITE SIA IN TUTTI CHE SULLO SPECIFICO OPERATORE!!!
            
                decimal attivazioni_calcolo = 0;
                // Applies to a grouping pista that has activations. Each dt_pistefiglio_collegate
                // row whose id_gruppo_padre is this pista becomes its own result row, with a new
                // idinterno and pista_figlia 1. The row's id_dipendente must be 0 for a threshold
                // on TUTTI, or else this operator's id.
                if (pista_padre && TOTATTIVAZIONI > 0)
                {
                    //AGGIUNGO LE PISTE PADRE!!!!!!!
                    string quale = tutti_operatori ? "0" : idoperatore;
                    DataRow[] piste = null;
                    if ((piste = dt_pistefiglio_collegate.Select("id_gruppo_padre='" + idpista + "' and id_dipendente='" + quale + "'")).Length > 0)
                    {
                        foreach (DataRow rp in piste)
                        {
                            DataRow nuova_riga_risultato_padre = dt_calcolo_risultati.NewRow();
                            idinterno_elaborazione = idinterno_elaborazione + 1;
                            nuova_riga_risultato_padre["idinterno"] = idinterno_elaborazione;
                            nuova_riga_risultato_padre["idoperatore"] = idoperatore;
                            nuova_riga_risultato_padre["operatore"] = nuova_riga_risultato["operatore"];

                            string idpistafiglio = rp["id_pista"]?.ToString() ?? "";
                            string pistafiglio = rp["pista"]?.ToString() ?? "";
                            tiposoglia = rp["soglie_suattivazioni"]?.ToString() ?? "";
                            // The child row's soglie_suattivazioni decides which total goes into
                            // attivazioni_calcolo. The band is not recomputed for the child: it is
                            // taken from the grouping pista.
                            campo = idoperatore;
                            if (tiposoglia.Equals("2") || tiposoglia.Equals("1"))
                                campo += "_ATTIVAZIONI";
                            else
                                campo += "_VALENZA";
                            TOTATTIVAZIONI = 0;
                            TOTVALENZA = 0;
                            TOTPUNTI = 0;
                            TOTPUNTI2 = 0;
                            TOTPUNTI3 = 0;
                            TOTPUNTI4 = 0;
                            TOTPUNTI5 = 0;
                            TOTCANONE = 0;
                            // Child totals come only from servizio rows that sit directly under
                            // the child pista id.
                            DataRow[] righe = dt_piste_servizitarget.Select("(id_pista='" + idpistafiglio + "') and id_servizio<>''");
                            foreach (DataRow r in righe)
                            {
                                string id_servizio = r["id_servizio"]?.ToString() ?? "";
                                string servizio = r["servizio"]?.ToString() ?? "";
                                DataRow rD = dt_calcolo_dettagli.NewRow();
                                rD["idinterno"] = idinterno_elaborazione;
                                rD["idservizio"] = id_servizio;
                                rD["servizio"] = servizio;
                                decimal attivazioniriga = Convert.ToDecimal(r[idoperatore + "_ATTIVAZIONI"]);
                                decimal valenzariga = Convert.ToDecimal(r[idoperatore + "_VALENZA"]);
                                decimal canoneriga = Convert.ToDecimal(r[idoperatore + "_CANONE"]);
                                decimal puntiriga = Convert.ToDecimal(r["punti"]);
                                decimal puntiriga2 = Convert.ToDecimal(r["punti2"]);
                                decimal puntiriga3 = Convert.ToDecimal(r["punti3"]);
                                decimal puntiriga4 = Convert.ToDecimal(r["punti4"]);
                                decimal puntiriga5 = Convert.ToDecimal(r["punti5"]);
                                TOTATTIVAZIONI += attivazioniriga;
                                TOTVALENZA += valenzariga;
                                TOTCANONE += canoneriga;
                                TOTPUNTI += attivazioniriga * puntiriga;
                                TOTPUNTI2 += attivazioniriga * puntiriga2;
                                TOTPUNTI3 += attivazioniriga * puntiriga3;
                                TOTPUNTI4 += attivazioniriga * puntiriga4;
                                TOTPUNTI5 += attivazioniriga * puntiriga5;
                                if (attivazioniriga > 0)
                                {
                                    if (tiposoglia.Equals("2"))
                                        attivazioni_calcolo = TOTPUNTI;
                                    else if (tiposoglia.Equals("1"))
                                        attivazioni_calcolo = TOTATTIVAZIONI;
                                    else
                                        attivazioni_calcolo = TOTVALENZA;
                                    // Here the detail punti columns hold activations multiplied by
                                    // points, whereas the main path above stores per-unit points.
                                    rD["attivazioni"] = attivazioniriga;
                                    rD["valenza"] = valenzariga;
                                    rD["punti"] = attivazioniriga * puntiriga;
                                    rD["punti2"] = attivazioniriga * puntiriga2;
                                    rD["punti3"] = attivazioniriga * puntiriga3;
                                    rD["punti4"] = attivazioniriga * puntiriga4;
                                    rD["punti5"] = attivazioniriga * puntiriga5;
                                    rD["canone"] = Math.Round(canoneriga / attivazioniriga, 2);
                                    rD["formula_applicata"] = "?";
                                    dt_calcolo_dettagli.Rows.Add(rD);
                                }


                            }

                            nuova_riga_risultato_padre["idpista"] = idpistafiglio;
                            nuova_riga_risultato_padre["pista"] = pistafiglio;
                            nuova_riga_risultato_padre["totattivato"] = Convert.ToString(TOTATTIVAZIONI.ToString("N2"));
                            nuova_riga_risultato_padre["totvalenza"] = Convert.ToString(TOTVALENZA.ToString("N2"));
                            nuova_riga_risultato_padre["totpunti"] = Convert.ToString(TOTPUNTI.ToString("N2"));
                            nuova_riga_risultato_padre["totcanone"] = Convert.ToString(TOTCANONE.ToString("N2"));
                            nuova_riga_risultato_padre["attivazioni_calcolo"] = Convert.ToString(attivazioni_calcolo.ToString("N2"));
                            nuova_riga_risultato_padre["totpunti2"] = Convert.ToString(TOTPUNTI2.ToString("N2"));
                            nuova_riga_risultato_padre["totpunti3"] = Convert.ToString(TOTPUNTI3.ToString("N2"));
                            nuova_riga_risultato_padre["totpunti4"] = Convert.ToString(TOTPUNTI4.ToString("N2"));
                            nuova_riga_risultato_padre["totpunti5"] = Convert.ToString(TOTPUNTI5.ToString("N2"));
                            nuova_riga_risultato_padre["tiposoglia"] = "P";
                            nuova_riga_risultato_padre["soglia"] = parteinteressata;

                            nuova_riga_risultato_padre["pista_figlia"] = 1;
                            // The child's formula is c plus the parent's band number, read from
                            // the child threshold row. A child without activations leaves maturato
                            // unset, and delta is never set on child rows.
                            if (TOTATTIVAZIONI > 0)
                            {
                                if (parteinteressata > 1)
                                {
                                    //AGGIORNO I TOTALI USATI NELLE FORMULE DI CALCOLO IN BASE AL TIPO DI TARGET
                                    nuova_riga_risultato_padre["totpunti"] = nuova_riga_risultato_padre["totpunti" + parteinteressata.ToString()];
                                    if (parteinteressata == 2)
                                    {
                                        TOTPUNTI = TOTPUNTI2;
                                        TOTPUNTI_COLLEGATE = TOTPUNTI2_COLLEGATE;
                                    }
                                    else if (parteinteressata == 3)
                                    {
                                        TOTPUNTI = TOTPUNTI3;
                                        TOTPUNTI_COLLEGATE = TOTPUNTI3_COLLEGATE;
                                    }
                                    else if (parteinteressata == 4)
                                    {
                                        TOTPUNTI = TOTPUNTI4;
                                        TOTPUNTI_COLLEGATE = TOTPUNTI4_COLLEGATE;
                                    }
                                    else if (parteinteressata == 5)
                                    {
                                        TOTPUNTI = TOTPUNTI5;
                                        TOTPUNTI_COLLEGATE = TOTPUNTI5_COLLEGATE;
                                    }
                                }
                                formula = "";
                                if (parteinteressata > 0)
                                    formula = rp["c" + parteinteressata.ToString()]?.ToString() ?? "";

                                MATURATO = 0;
                                if (!formula.Equals(""))
                                {
                                    MATURATO = calcola_formula(formula, Convert.ToDouble(TOTATTIVAZIONI), Convert.ToDouble(TOTVALENZA), Convert.ToDouble(TOTPUNTI), Convert.ToDouble(TOTCANONE));
                                }
                                // Resolves the '?' placeholders on this child's detail rows with
                                // the child's own formula.
                                DataRow[] righedettaglio2padre = dt_calcolo_dettagli.Select("formula_applicata='?'");
                                foreach (DataRow rig in righedettaglio2padre)
                                {
                                    rig["formula_applicata"] = formula;
                                }
                                nuova_riga_risultato_padre["maturato"] = MATURATO.ToString("N2");
                            }
                            dt_calcolo_risultati.Rows.Add(nuova_riga_risultato_padre);
                        }
                    }
                }
            
        }


        /// <summary>
        /// Evaluates a target-wide threshold row for one operator by summing every servizio row of
        /// the whole-period pivot, using band-1 points only. It fills soglia, delta and maturato on
        /// the given row, and the caller adds that row to dt_calcolo_risultati. No detail rows are
        /// produced.
        /// </summary>
        private void aggiungi_rigarisultato_calcolotarget(DataRow nuova_riga_risultato, DataRow rigasoglia, string idoperatore, string tiposoglia)
        {

            string s1 = rigasoglia["s1"]?.ToString() ?? "";
            string s2 = rigasoglia["s2"]?.ToString() ?? "";
            string s3 = rigasoglia["s3"]?.ToString() ?? "";
            string s4 = rigasoglia["s4"]?.ToString() ?? "";
            string s5 = rigasoglia["s5"]?.ToString() ?? "";

            decimal VS1 = 0;
            decimal VS2 = 0;
            decimal VS3 = 0;
            decimal VS4 = 0;
            decimal VS5 = 0;
            VS1 = s1.Equals("") ? 0 : Convert.ToDecimal(s1);
            VS2 = s2.Equals("") ? 0 : Convert.ToDecimal(s2);
            VS3 = s3.Equals("") ? 0 : Convert.ToDecimal(s3);
            VS4 = s4.Equals("") ? 0 : Convert.ToDecimal(s4);
            VS5 = s5.Equals("") ? 0 : Convert.ToDecimal(s5);


            string campo = idoperatore;
            campo += "_ATTIVAZIONI";
            decimal TOTATTIVAZIONI = 0;
            decimal TOTVALENZA = 0;
            decimal TOTPUNTATE = 0;
            decimal TOTCANONE = 0;
            // The operator's columns exist only if the operator had activations; otherwise all
            // totals stay 0.
            if (dt_piste_servizitarget.Columns.Contains(campo))
            {
                DataRow[] righe = dt_piste_servizitarget.Select("id_servizio<>''");
                foreach (DataRow r in righe)
                {
                    decimal attivazioniriga = Convert.ToDecimal(r[idoperatore + "_ATTIVAZIONI"]);
                    decimal valenzariga = Convert.ToDecimal(r[idoperatore + "_VALENZA"]);
                    decimal canoneriga = Convert.ToDecimal(r[idoperatore + "_CANONE"]);
                    decimal puntiriga = Convert.ToDecimal(r["punti"]);
                    TOTATTIVAZIONI += attivazioniriga;
                    TOTVALENZA += valenzariga;
                    TOTPUNTATE += attivazioniriga * puntiriga;
                    TOTCANONE += canoneriga;
                }
            }

            // Target results use idpista '0' and tiposoglia 't'.
            nuova_riga_risultato["idpista"] = "0";
            nuova_riga_risultato["totattivato"] = Convert.ToString(TOTATTIVAZIONI.ToString("N2"));
            nuova_riga_risultato["totvalenza"] = Convert.ToString(TOTVALENZA.ToString("N2"));
            nuova_riga_risultato["totpunti"] = Convert.ToString(TOTPUNTATE.ToString("N2"));
            nuova_riga_risultato["tiposoglia"] = "t";

            //TROVO LA RIGA DELLE SOGLIE CHE CORRISPONDE ALLA PORZIONE
            int parteinteressata = 0;
            decimal DELTA = 0;
            if (TOTATTIVAZIONI > 0)
            {
                // Valenza is the default measure; tiposoglia '2' switches to points and '1' to
                // activations.
                decimal DELTARIORDINO = TOTVALENZA;
                if (tiposoglia.Equals("2"))
                    DELTARIORDINO = TOTPUNTATE;
                else if (tiposoglia.Equals("1"))
                    DELTARIORDINO = TOTATTIVAZIONI;
                // This band search treats an empty limit as missing, so an explicit 0 still counts
                // as a limit. With s1 5 and s2 empty, 8 gives band 1 and delta 0, and 3 gives band
                // 0 and delta 2. With no activations, band and delta stay 0.
                if (DELTARIORDINO < VS1)
                {
                    DELTA = VS1 - DELTARIORDINO;
                }
                else if (DELTARIORDINO >= VS1 && (DELTARIORDINO < VS2 || s2.Equals("")))
                {
                    parteinteressata = 1;
                    if (!s2.Equals(""))
                        DELTA = VS2 - DELTARIORDINO;
                    else
                        DELTA = 0;
                }
                else if (DELTARIORDINO >= VS2 && (DELTARIORDINO < VS3 || s3.Equals("")))
                {
                    parteinteressata = 2;
                    if (!s3.Equals(""))
                        DELTA = VS3 - DELTARIORDINO;
                    else
                        DELTA = 0;
                }
                else if (DELTARIORDINO >= VS3 && (DELTARIORDINO < VS4 || s4.Equals("")))
                {
                    parteinteressata = 3;
                    if (!s4.Equals(""))
                        DELTA = VS4 - DELTARIORDINO;
                    else
                        DELTA = 0;
                }
                else if (DELTARIORDINO >= VS4 && (DELTARIORDINO < VS5 || s5.Equals("")))
                {
                    parteinteressata = 4;
                    if (!s5.Equals(""))
                        DELTA = VS5 - DELTARIORDINO;
                    else
                        DELTA = 0;
                }
                else
                {
                    parteinteressata = 5;
                    DELTA = 0;
                }

            }
            nuova_riga_risultato["soglia"] = parteinteressata;
            nuova_riga_risultato["delta"] = DELTA.ToString("N2");
            string formula = "";
            if (parteinteressata > 0)
                formula = rigasoglia["c" + parteinteressata.ToString()]?.ToString() ?? "";

            double MATURATO = 0;
            // The band's formula applies to the whole totals; target thresholds have no
            // progressive mode.
            if (!formula.Equals(""))
            {
                MATURATO = calcola_formula(formula, Convert.ToDouble(TOTATTIVAZIONI), Convert.ToDouble(TOTVALENZA), Convert.ToDouble(TOTPUNTATE), Convert.ToDouble(TOTCANONE));
            }
            nuova_riga_risultato["maturato"] = MATURATO.ToString("N2");

        }
        /// <summary>
        /// Writes the run into the target_dipendenti_ tables on its own connection. It first
        /// deletes any elaborazione rows still recorded for the target, then inserts a new
        /// elaborazione row and takes its id. Details, results, lines and the four pivots are
        /// inserted with that id. Finally the saved lines get their points and idinterno rewritten
        /// from the saved details.
        /// </summary>
        private void salva_elaborazione(string id_target)
        {
            Console.WriteLine("SALVATAGGIO ELABORAZIONE " + id_target);
            MySqlConnection cn = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = cn.CreateCommand();
            string id_elaborazione = "";
            string sql = "select id from target_dipendenti_elaborazione where id_target='" + id_target_selezionato + "'";
            DataTable dt = new DataTable();
            MySqlDataAdapter da = new MySqlDataAdapter(sql, cn);
            da.Fill(dt);
            // Removes the rows of any elaborazione still recorded for the target, one table at a
            // time, with the dependent tables first and the elaborazione row last.
            foreach (DataRow r in dt.Rows)
            {
                id_elaborazione = r["id"]?.ToString() ?? "";
                cmd.CommandText = "delete from target_dipendenti_pisteservizi_settimana where id_elaborazione='" + id_elaborazione + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "delete from target_dipendenti_pisteservizi_oggi where id_elaborazione='" + id_elaborazione + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "delete from target_dipendenti_pisteservizi_ieri where id_elaborazione='" + id_elaborazione + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "delete from target_dipendenti_pisteservizi where id_elaborazione='" + id_elaborazione + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "delete from target_dipendenti_attivazioni where id_elaborazione='" + id_elaborazione + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "delete from target_dipendenti_calcolo where id_elaborazione='" + id_elaborazione + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "delete from target_dipendenti_dettaglicalcolo where id_elaborazione='" + id_elaborazione + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "delete from target_dipendenti_elaborazione where id='" + id_elaborazione + "'";
                cmd.ExecuteNonQuery();
            }

            // The insert and last_insert_id() run in one command. ExecuteScalar returns the first
            // column of the first result set, which is the new id because the insert returns none.
            string sqlelaborazione = "insert into target_dipendenti_elaborazione (id_target,data_ultima_elaborazione) values('" + id_target_selezionato + "',now());select last_insert_id();";
            cmd.CommandText = sqlelaborazione;
            string lastid = cmd.ExecuteScalar().ToString();
            cmd.Dispose();

            //aggiorno attivazioni
            if (!lastid.Equals(""))
            {
                List<List<Statement>> sqlmultiplo = new List<List<Statement>>();
                // Detail rows are saved with the new id; of the band points, only punti is
                // written.
                foreach (DataRow rdet in dt_calcolo_dettagli.Rows)
                {
                    List<Statement> statement = new List<Statement>();
                    statement.Add(new Statement(lastid, "id_elaborazione", typeof(int)));
                    statement.Add(new Statement(rdet["idinterno"].ToString(), "idinterno", typeof(int)));
                    statement.Add(new Statement(rdet["idservizio"].ToString(), "idservizio", typeof(int)));
                    statement.Add(new Statement(rdet["servizio"].ToString(), "servizio", typeof(string)));
                    statement.Add(new Statement(rdet["attivazioni"].ToString(), "attivazioni", typeof(decimal)));
                    statement.Add(new Statement(rdet["valenza"].ToString(), "valenza", typeof(decimal)));
                    statement.Add(new Statement(rdet["canone"].ToString(), "canone", typeof(decimal)));
                    statement.Add(new Statement(rdet["punti"].ToString(), "punti", typeof(decimal)));
                    statement.Add(new Statement(rdet["formula_applicata"].ToString(), "formula_applicata", typeof(string)));
                    sqlmultiplo.Add(statement);
                }
                List<string> sqlcomplessiva = new Statement().crea_insert_multiplo("target_dipendenti_dettaglicalcolo", sqlmultiplo);
                foreach (string sql2 in sqlcomplessiva)
                {
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                }


                sqlmultiplo = new List<List<Statement>>();
                // Result rows take idtarget and target from the selected premi row, not from the
                // row itself.
                foreach (DataRow r in dt_calcolo_risultati.Rows)
                {
                    List<Statement> statement = new List<Statement>();
                    statement.Add(new Statement(lastid, "id_elaborazione", typeof(int)));
                    statement.Add(new Statement(r["idinterno"].ToString(), "idinterno", typeof(int)));
                    statement.Add(new Statement(r["idoperatore"].ToString(), "idoperatore", typeof(int)));
                    statement.Add(new Statement(r["operatore"].ToString(), "operatore", typeof(string)));
                    statement.Add(new Statement(id_target_selezionato, "idtarget", typeof(int)));
                    statement.Add(new Statement(target_selezionato, "target", typeof(string)));
                    statement.Add(new Statement(r["idpista"].ToString(), "idpista", typeof(string)));
                    statement.Add(new Statement(r["pista"].ToString(), "pista", typeof(string)));
                    statement.Add(new Statement(r["idservizio"].ToString(), "idservizio", typeof(int)));
                    statement.Add(new Statement(r["servizio"].ToString(), "servizio", typeof(string)));
                    statement.Add(new Statement(r["totattivato"].ToString(), "totattivato", typeof(decimal)));
                    statement.Add(new Statement(r["totvalenza"].ToString(), "totvalenza", typeof(decimal)));
                    statement.Add(new Statement(r["totpunti"].ToString(), "totpunti", typeof(decimal)));
                    statement.Add(new Statement(r["totcanone"].ToString(), "totcanone", typeof(decimal)));
                    statement.Add(new Statement(r["soglia"].ToString(), "soglia", typeof(int)));
                    statement.Add(new Statement(r["delta"].ToString(), "delta", typeof(decimal)));
                    statement.Add(new Statement(r["maturato"].ToString(), "maturato", typeof(decimal)));
                    statement.Add(new Statement(r["tiposoglia"].ToString(), "tipo_soglia", typeof(string)));
                    statement.Add(new Statement(r["attivazioni_calcolo"].ToString(), "attivazioni_calcolo", typeof(string)));
                    statement.Add(new Statement(r["target_soglia"].ToString(), "target_soglia", typeof(int)));
                    statement.Add(new Statement(r["target_ultimasoglia"].ToString(), "target_ultimasoglia", typeof(int)));
                    statement.Add(new Statement(r["pista_figlia"].ToString(), "pista_figlia", typeof(int)));


                    sqlmultiplo.Add(statement);
                }
                sqlcomplessiva = new Statement().crea_insert_multiplo("target_dipendenti_calcolo", sqlmultiplo);
                foreach (string sql2 in sqlcomplessiva)
                {
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                }
                sqlmultiplo = new List<List<Statement>>();

                // Every merged line from every active store is saved, not only lines of stores in
                // elenco_negozi. Some column names differ on the way: ntelefono becomes numtel, cf
                // codicefiscale, pi partitaiva and numerodoc numvend.
                foreach (DataRow r in dt_attivazioni_dipendenti.Rows)
                {
                    List<Statement> statement = new List<Statement>();
                    statement.Add(new Statement(lastid, "id_elaborazione", typeof(int)));
                    statement.Add(new Statement(r["idcentro"].ToString(), "idcentro", typeof(int)));
                    statement.Add(new Statement(r["magazzino"].ToString(), "magazzino", typeof(string)));
                    statement.Add(new Statement(r["datadoc"].ToString(), "datadoc", typeof(DateTime)));
                    statement.Add(new Statement(r["idoperatore"].ToString(), "idoperatore", typeof(int)));
                    statement.Add(new Statement(r["operatore"].ToString(), "operatore", typeof(string)));
                    statement.Add(new Statement(r["id_sotto_premio"].ToString(), "id_sotto_premio", typeof(int)));
                    statement.Add(new Statement(r["qta"].ToString(), "qta", typeof(int)));
                    statement.Add(new Statement(r["canone"].ToString(), "canone", typeof(decimal)));
                    statement.Add(new Statement(r["canone_padre"].ToString(), "canone_padre", typeof(decimal)));
                    statement.Add(new Statement(r["titolo"].ToString(), "titolo", typeof(string)));
                    statement.Add(new Statement(r["gruppo"].ToString(), "gruppo", typeof(string)));
                    statement.Add(new Statement(r["idgruppo"].ToString(), "idgruppo", typeof(int)));
                    statement.Add(new Statement(r["valenza"].ToString(), "valenza", typeof(decimal)));
                    statement.Add(new Statement(r["id_gruppo_padre"].ToString(), "id_gruppo_padre", typeof(int)));
                    statement.Add(new Statement(r["gruppo_padre"].ToString(), "gruppo_padre", typeof(string)));
                    statement.Add(new Statement(r["punti"].ToString(), "punti", typeof(decimal)));
                    statement.Add(new Statement(r["idcentro_destinazione"].ToString(), "idcentro_destinazione", typeof(string)));
                    statement.Add(new Statement(r["magazzino_destinazione"].ToString(), "magazzino_destinazione", typeof(string)));
                    statement.Add(new Statement(r["imei"].ToString(), "imei", typeof(string)));
                    statement.Add(new Statement(r["sim"].ToString(), "sim", typeof(string)));
                    statement.Add(new Statement(r["fatturads"].ToString(), "fatturads", typeof(string)));
                    statement.Add(new Statement(r["ntelefono"].ToString(), "numtel", typeof(string)));
                    statement.Add(new Statement(r["nome"].ToString(), "nome", typeof(string)));
                    statement.Add(new Statement(r["cognome"].ToString(), "cognome", typeof(string)));
                    statement.Add(new Statement(r["cf"].ToString(), "codicefiscale", typeof(string)));
                    statement.Add(new Statement(r["pi"].ToString(), "partitaiva", typeof(string)));
                    statement.Add(new Statement(r["cellulare"].ToString(), "cellulare", typeof(string)));
                    statement.Add(new Statement(r["email"].ToString(), "email", typeof(string)));
                    statement.Add(new Statement(r["numerodoc"].ToString(), "numvend", typeof(string)));
                    statement.Add(new Statement(r["stato_attivazione"].ToString(), "stato_attivazione", typeof(string)));
                    sqlmultiplo.Add(statement);
                }
                sqlcomplessiva = new Statement().crea_insert_multiplo("target_dipendenti_attivazioni", sqlmultiplo);
                foreach (string sql2 in sqlcomplessiva)
                {
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                }


                sqlmultiplo = new List<List<Statement>>();
                // Pivot rows are saved in long form. For each operator whose columns remain, every
                // pivot row is written, including zero rows, header rows and grouping rows. With 3
                // operators left and 20 pivot rows, 60 rows are inserted. The operator name comes
                // from dt_dipendenti and is empty if the id is not found there.
                foreach (DataColumn dc in dt_piste_servizitarget.Columns)
                {
                    if (dc.ColumnName.Contains("_ATTIVAZIONI"))
                    {
                        string id_dipendente = dc.ColumnName.Replace("_ATTIVAZIONI", "");
                        string dipendente = "";
                        DataRow[] rigadipendente = dt_dipendenti.Select("iddip='" + id_dipendente + "'");
                        if (rigadipendente.Length > 0)
                        {
                            string nome = rigadipendente[0]["nome"]?.ToString() ?? "";
                            string cognome = rigadipendente[0]["cognome"]?.ToString() ?? "";
                            dipendente = nome + " " + cognome;
                        }
                        foreach (DataRow r in dt_piste_servizitarget.Rows)
                        {
                            List<Statement> statement = new List<Statement>();
                            statement.Add(new Statement(lastid, "id_elaborazione", typeof(int)));
                            statement.Add(new Statement(r["id_pista"].ToString(), "id_pista", typeof(int)));
                            statement.Add(new Statement(r["id_pista_padre"].ToString(), "id_pista_padre", typeof(int)));
                            statement.Add(new Statement(r["id_servizio"].ToString(), "id_servizio", typeof(int)));
                            // pista_padre, pista and servizio resolve to the PISTA_PADRE, PISTA
                            // and SERVIZIO columns through the case-insensitive lookup.
                            statement.Add(new Statement(r["pista_padre"].ToString(), "pista_padre", typeof(string)));
                            statement.Add(new Statement(r["pista"].ToString(), "pista", typeof(string)));
                            statement.Add(new Statement(r["servizio"].ToString(), "servizio", typeof(string)));
                            statement.Add(new Statement(id_dipendente, "id_operatore", typeof(int)));
                            statement.Add(new Statement(dipendente, "operatore", typeof(string)));
                            statement.Add(new Statement(r[id_dipendente + "_ATTIVAZIONI"].ToString(), "attivazioni", typeof(decimal)));
                            statement.Add(new Statement(r[id_dipendente + "_VALENZA"].ToString(), "valenza", typeof(decimal)));
                            statement.Add(new Statement(r[id_dipendente + "_CANONE"].ToString(), "canone", typeof(decimal)));
                            statement.Add(new Statement(r["punti"].ToString(), "punti", typeof(decimal)));
                            sqlmultiplo.Add(statement);
                        }
                    }
                }
                sqlcomplessiva = new Statement().crea_insert_multiplo("target_dipendenti_pisteservizi", sqlmultiplo);
                foreach (string sql2 in sqlcomplessiva)
                {
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                }

                sqlmultiplo = new List<List<Statement>>();
                // Same long form for the today pivot, which only carries operators with
                // activations today.
                foreach (DataColumn dc in dt_piste_servizitarget_oggi.Columns)
                {
                    if (dc.ColumnName.Contains("_ATTIVAZIONI"))
                    {
                        string id_dipendente = dc.ColumnName.Replace("_ATTIVAZIONI", "");
                        string dipendente = "";
                        DataRow[] rigadipendente = dt_dipendenti.Select("iddip='" + id_dipendente + "'");
                        if (rigadipendente.Length > 0)
                        {
                            string nome = rigadipendente[0]["nome"]?.ToString() ?? "";
                            string cognome = rigadipendente[0]["cognome"]?.ToString() ?? "";
                            dipendente = nome + " " + cognome;
                        }
                        foreach (DataRow r in dt_piste_servizitarget_oggi.Rows)
                        {
                            List<Statement> statement = new List<Statement>();
                            statement.Add(new Statement(lastid, "id_elaborazione", typeof(int)));
                            statement.Add(new Statement(r["id_pista"].ToString(), "id_pista", typeof(int)));
                            statement.Add(new Statement(r["id_pista_padre"].ToString(), "id_pista_padre", typeof(int)));
                            statement.Add(new Statement(r["id_servizio"].ToString(), "id_servizio", typeof(int)));
                            statement.Add(new Statement(r["pista_padre"].ToString(), "pista_padre", typeof(string)));
                            statement.Add(new Statement(r["pista"].ToString(), "pista", typeof(string)));
                            statement.Add(new Statement(r["servizio"].ToString(), "servizio", typeof(string)));
                            statement.Add(new Statement(id_dipendente, "id_operatore", typeof(int)));
                            statement.Add(new Statement(dipendente, "operatore", typeof(string)));
                            statement.Add(new Statement(r[id_dipendente + "_ATTIVAZIONI"].ToString(), "attivazioni", typeof(decimal)));
                            statement.Add(new Statement(r[id_dipendente + "_VALENZA"].ToString(), "valenza", typeof(decimal)));
                            statement.Add(new Statement(r[id_dipendente + "_CANONE"].ToString(), "canone", typeof(decimal)));
                            statement.Add(new Statement(r["punti"].ToString(), "punti", typeof(decimal)));
                            sqlmultiplo.Add(statement);
                        }
                    }
                }
                sqlcomplessiva = new Statement().crea_insert_multiplo("target_dipendenti_pisteservizi_oggi", sqlmultiplo);
                foreach (string sql2 in sqlcomplessiva)
                {
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                }

                sqlmultiplo = new List<List<Statement>>();
                // Same long form for the yesterday pivot, which only carries operators with
                // activations yesterday.
                foreach (DataColumn dc in dt_piste_servizitarget_ieri.Columns)
                {
                    if (dc.ColumnName.Contains("_ATTIVAZIONI"))
                    {
                        string id_dipendente = dc.ColumnName.Replace("_ATTIVAZIONI", "");
                        string dipendente = "";
                        DataRow[] rigadipendente = dt_dipendenti.Select("iddip='" + id_dipendente + "'");
                        if (rigadipendente.Length > 0)
                        {
                            string nome = rigadipendente[0]["nome"]?.ToString() ?? "";
                            string cognome = rigadipendente[0]["cognome"]?.ToString() ?? "";
                            dipendente = nome + " " + cognome;
                        }
                        foreach (DataRow r in dt_piste_servizitarget_ieri.Rows)
                        {
                            List<Statement> statement = new List<Statement>();
                            statement.Add(new Statement(lastid, "id_elaborazione", typeof(int)));
                            statement.Add(new Statement(r["id_pista"].ToString(), "id_pista", typeof(int)));
                            statement.Add(new Statement(r["id_pista_padre"].ToString(), "id_pista_padre", typeof(int)));
                            statement.Add(new Statement(r["id_servizio"].ToString(), "id_servizio", typeof(int)));
                            statement.Add(new Statement(r["pista_padre"].ToString(), "pista_padre", typeof(string)));
                            statement.Add(new Statement(r["pista"].ToString(), "pista", typeof(string)));
                            statement.Add(new Statement(r["servizio"].ToString(), "servizio", typeof(string)));
                            statement.Add(new Statement(id_dipendente, "id_operatore", typeof(int)));
                            statement.Add(new Statement(dipendente, "operatore", typeof(string)));
                            statement.Add(new Statement(r[id_dipendente + "_ATTIVAZIONI"].ToString(), "attivazioni", typeof(decimal)));
                            statement.Add(new Statement(r[id_dipendente + "_VALENZA"].ToString(), "valenza", typeof(decimal)));
                            statement.Add(new Statement(r[id_dipendente + "_CANONE"].ToString(), "canone", typeof(decimal)));
                            statement.Add(new Statement(r["punti"].ToString(), "punti", typeof(decimal)));
                            sqlmultiplo.Add(statement);
                        }
                    }
                }
                sqlcomplessiva = new Statement().crea_insert_multiplo("target_dipendenti_pisteservizi_ieri", sqlmultiplo);
                foreach (string sql2 in sqlcomplessiva)
                {
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                }


                sqlmultiplo = new List<List<Statement>>();
                // Same long form for the seven-day pivot.
                foreach (DataColumn dc in dt_piste_servizitarget_settimana.Columns)
                {
                    if (dc.ColumnName.Contains("_ATTIVAZIONI"))
                    {
                        string id_dipendente = dc.ColumnName.Replace("_ATTIVAZIONI", "");
                        string dipendente = "";
                        DataRow[] rigadipendente = dt_dipendenti.Select("iddip='" + id_dipendente + "'");
                        if (rigadipendente.Length > 0)
                        {
                            string nome = rigadipendente[0]["nome"]?.ToString() ?? "";
                            string cognome = rigadipendente[0]["cognome"]?.ToString() ?? "";
                            dipendente = nome + " " + cognome;
                        }
                        foreach (DataRow r in dt_piste_servizitarget_settimana.Rows)
                        {
                            List<Statement> statement = new List<Statement>();
                            statement.Add(new Statement(lastid, "id_elaborazione", typeof(int)));
                            statement.Add(new Statement(r["id_pista"].ToString(), "id_pista", typeof(int)));
                            statement.Add(new Statement(r["id_pista_padre"].ToString(), "id_pista_padre", typeof(int)));
                            statement.Add(new Statement(r["id_servizio"].ToString(), "id_servizio", typeof(int)));
                            statement.Add(new Statement(r["pista_padre"].ToString(), "pista_padre", typeof(string)));
                            statement.Add(new Statement(r["pista"].ToString(), "pista", typeof(string)));
                            statement.Add(new Statement(r["servizio"].ToString(), "servizio", typeof(string)));
                            statement.Add(new Statement(id_dipendente, "id_operatore", typeof(int)));
                            statement.Add(new Statement(dipendente, "operatore", typeof(string)));
                            statement.Add(new Statement(r[id_dipendente + "_ATTIVAZIONI"].ToString(), "attivazioni", typeof(decimal)));
                            statement.Add(new Statement(r[id_dipendente + "_VALENZA"].ToString(), "valenza", typeof(decimal)));
                            statement.Add(new Statement(r[id_dipendente + "_CANONE"].ToString(), "canone", typeof(decimal)));
                            statement.Add(new Statement(r["punti"].ToString(), "punti", typeof(decimal)));
                            sqlmultiplo.Add(statement);
                        }
                    }
                }
                sqlcomplessiva = new Statement().crea_insert_multiplo("target_dipendenti_pisteservizi_settimana", sqlmultiplo);
                foreach (string sql2 in sqlcomplessiva)
                {
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                }

                Console.WriteLine("COMINCIO UPDATE");
                // First update: each saved line takes the punti of the detail row for the same
                // servizio and operator in this elaborazione. This happens only when that detail
                // value is above 0 and differs from the line's. After band switching, detail punti
                // hold the reached band's points, so lines reflect the band reached.
                string sqlupd = "update target_dipendenti_attivazioni as t join (select t.*,t2.idoperatore from target_dipendenti_dettaglicalcolo  as t join target_dipendenti_calcolo as t2 on t.idinterno=t2.idinterno and t.id_elaborazione=t2.id_elaborazione where t.id_elaborazione=" + lastid +") ";
                sqlupd += " as t2 on t.id_sotto_premio = t2.idservizio and t.idoperatore = t2.idoperatore set t.punti = (t2.punti) where t.id_elaborazione='" + lastid + "' and t2.punti>0 and t.punti<>t2.punti";
                cmd.CommandText = sqlupd;
                cmd.ExecuteNonQuery();
                Console.WriteLine("TERMINO UPDATE 1");
                // the formulas on activations (A) or value (V) are worked out here, with the service's own figures
                sqlupd = "select distinct t2.idservizio,t2.idoperatore,t2.attivazioni,t2.valenza,t2.punti,t2.canone,t2.formula_applicata from target_dipendenti_attivazioni as t join (select t.*,t2.idoperatore from target_dipendenti_dettaglicalcolo  as t join target_dipendenti_calcolo as t2 on t.idinterno=t2.idinterno and t.id_elaborazione=t2.id_elaborazione where t.id_elaborazione=" + lastid + ") ";
                sqlupd += " as t2 on t.id_sotto_premio = t2.idservizio and t.idoperatore = t2.idoperatore where t.id_elaborazione='" + lastid + "' and t.punti=0 and (formula_applicata like '%A%' or formula_applicata like '%V%')";
                DataTable dt_formule = new DataTable();
                new MySqlDataAdapter(sqlupd, cn).Fill(dt_formule);
                // Lines still at zero points whose formula text contains A or V are recomputed one
                // at a time. Each uses its detail row's attivazioni, valenza, punti and per-unit
                // canone, rounded to two decimals. The punti=0 condition leaves alone the lines
                // set by the first update.
                cmd.CommandText = "update target_dipendenti_attivazioni set punti=@punti where id_elaborazione=@id_elaborazione and id_sotto_premio=@idservizio and idoperatore=@idoperatore and punti=0";
                foreach (DataRow rf in dt_formule.Rows)
                {
                    // The command object is reused, so its parameters are cleared on every pass,
                    // and again afterwards so the last update runs without parameters.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@punti", Math.Round(calcola_formula(rf["formula_applicata"].ToString(), Convert.ToDouble(rf["attivazioni"]), Convert.ToDouble(rf["valenza"]), Convert.ToDouble(rf["punti"]), Convert.ToDouble(rf["canone"])), 2));
                    cmd.Parameters.AddWithValue("@id_elaborazione", lastid);
                    cmd.Parameters.AddWithValue("@idservizio", rf["idservizio"]);
                    cmd.Parameters.AddWithValue("@idoperatore", rf["idoperatore"]);
                    cmd.ExecuteNonQuery();
                }
                cmd.Parameters.Clear();
                Console.WriteLine("TERMINO UPDATE 2");
                // Last update: each line gets the idinterno of the detail row for the same
                // operator and servizio, which links saved lines to their result rows.
                sqlupd = " update target_dipendenti_attivazioni as t join (SELECT t.idoperatore, t2.* from target_dipendenti_calcolo as t join target_dipendenti_dettaglicalcolo as t2 on t.id_elaborazione = t2.id_elaborazione and t.idinterno = t2.idinterno and t.id_elaborazione=t2.id_elaborazione where t.id_elaborazione="+lastid+") as t2 on t.idoperatore = t2.idoperatore and" +
                " t.id_sotto_premio = t2.idservizio set t.idinterno = t2.idinterno where t.id_elaborazione='"+lastid+"'";
                cmd.CommandText = sqlupd;
                cmd.ExecuteNonQuery();
                Console.WriteLine("TERMINO UPDATE 4");
            }
        }

        /// <summary>
        /// Runs aggiungi_rigarisultato_calcolosupista for every pista threshold row. An
        /// id_dipendente of '0' applies the row to each operator in dt_dipendenti, and operators
        /// whose columns were dropped get zero totals. Any other id_dipendente produces one result
        /// for the named operator. The counter advances before each call, so the helper's detail
        /// rows share the result's idinterno.
        /// </summary>
        private void calcolo_sogliesupista()
        {
            foreach (DataRow r in dt_soglie_target.Rows)
            {
                string id = r["id"]?.ToString() ?? "";
                string pista = r["pista"]?.ToString() ?? "";
                string id_pista = r["id_pista"]?.ToString() ?? "";
                string id_dipendente = r["id_dipendente"]?.ToString() ?? "";
                string tiposoglia = r["soglie_suattivazioni"]?.ToString() ?? "";
                string raggruppamento = r["raggruppamento"]?.ToString() ?? "";
                // Progressive calculation only when calcolo_progressivo is exactly '1'. A
                // raggruppamento of '1' marks a grouping pista whose children are evaluated as
                // well.
                Boolean calcolo_progressivo = (r["calcolo_progressivo"]?.ToString() ?? "").Equals("1");
                //se l'id dipendente è 0 allora scorri tutti gli operatori del negozio
                Boolean tutti_operatori = false;
                if (id_dipendente.Equals("0"))
                {
                    tutti_operatori = true;
                    foreach (DataRow rd in dt_dipendenti.Rows)
                    {
                        id_dipendente = rd["iddip"]?.ToString() ?? "";
                        string dip = rd["nome"]?.ToString() + " " + rd["cognome"]?.ToString();


                        DataRow nuova_riga_risultato = dt_calcolo_risultati.NewRow();
                        idinterno_elaborazione = idinterno_elaborazione + 1;
                        nuova_riga_risultato["idinterno"] = idinterno_elaborazione;
                        nuova_riga_risultato["idoperatore"] = id_dipendente;
                        nuova_riga_risultato["operatore"] = dip;
                        aggiungi_rigarisultato_calcolosupista(nuova_riga_risultato, r, id_pista, pista, id_dipendente, tiposoglia, raggruppamento.Equals("1"), tutti_operatori, calcolo_progressivo);
                    }
                }
                else
                {
                    string dipendente = r["dipendente"]?.ToString() ?? "";
                    DataRow nuova_riga_risultato = dt_calcolo_risultati.NewRow();
                    idinterno_elaborazione++;
                    nuova_riga_risultato["idinterno"] = idinterno_elaborazione;
                    nuova_riga_risultato["idoperatore"] = id_dipendente;
                    nuova_riga_risultato["operatore"] = dipendente;
                    aggiungi_rigarisultato_calcolosupista(nuova_riga_risultato, r, id_pista, pista, id_dipendente, tiposoglia, raggruppamento.Equals("1"), tutti_operatori, calcolo_progressivo);
                }
            }
        }

        /// <summary>
        /// Turns long-form pivot rows, one per operator and pista or servizio, into a grid. The
        /// grid has GRUPPO, PISTA and SERVIZIO columns, then one column per operator name with
        /// spaces turned into line breaks. Each cell holds that operator's attivazioni. The input
        /// must have id_operatore, operatore, id_pista, id_servizio, id_pista_padre, pista_padre,
        /// pista, servizio and attivazioni columns.
        /// </summary>
        public DataTable costruisci_datatable_operatore(DataTable datatable_iniziale, Boolean svuota0)
        {
            //FILTRO IL DATATABLE INIZIALE SULL'OPERATORE E OTTENGO LA DIMENSIONE X RIGHE E COLONNE DELL'OPERATORE
            DataView dataView1 = new DataView(datatable_iniziale);
            // Builds the distinct operators and the distinct pista and servizio combinations. Two
            // operators with the same name share one column, and the later one's value ends up in
            // the cell.
            DataTable dtOperatori = dataView1.ToTable(true, "id_operatore", "operatore");
            DataTable dtServizipiste = dataView1.ToTable(true, "id_pista", "id_servizio","id_pista_padre", "pista_padre", "pista", "servizio");

            DataTable dtOperatoreSelezionato = new DataTable();
            dtOperatoreSelezionato.Columns.Add("GRUPPO");
            dtOperatoreSelezionato.Columns.Add("PISTA");
            dtOperatoreSelezionato.Columns.Add("SERVIZIO");
           
            foreach (DataRow rigaoperatore in dtOperatori.Rows)
            {
                string noperatore = rigaoperatore["operatore"]?.ToString() ?? "";
                noperatore = noperatore.Replace(" ", "\n");
                if (!dtOperatoreSelezionato.Columns.Contains(noperatore))
                    dtOperatoreSelezionato.Columns.Add(noperatore);
            }
            // GRUPPO and PISTA carry the last label that is not an empty string forward. Servizio
            // rows saved with empty pista text therefore show the label of the row before them.
            string pistapadrecorrente = "";
            string pistacorrente = "";
            foreach(DataRow rigaservizio in dtServizipiste.Rows)
            {
                DataRow rigadaaggiungere = dtOperatoreSelezionato.NewRow();
                if (!rigaservizio["pista_padre"].Equals(""))
                {
                    pistapadrecorrente = rigaservizio["pista_padre"]?.ToString() ?? "";
                }
                if (!rigaservizio["pista"].Equals(""))
                {
                    pistacorrente = rigaservizio["pista"]?.ToString() ?? "";
                }
                rigadaaggiungere["GRUPPO"] = pistapadrecorrente;
                rigadaaggiungere["PISTA"] = pistacorrente;
                rigadaaggiungere["SERVIZIO"] = rigaservizio["servizio"]?.ToString() ?? "";

                string id_pistapadre = rigaservizio["id_pista_padre"]?.ToString() ?? "";
                string id_pista = rigaservizio["id_pista"]?.ToString() ?? "";
                string id_servizio = rigaservizio["id_servizio"]?.ToString() ?? "";
                string noperatore = "";
                string idoperatore = "";
                int sommatoriariga = 0;
                foreach (DataRow rigaoperatore in dtOperatori.Rows)
                {
                    idoperatore = rigaoperatore["id_operatore"]?.ToString() ?? "";
                     noperatore = rigaoperatore["operatore"]?.ToString() ?? "";
                    noperatore = noperatore.Replace(" ", "\n");
                    // CopyToDataTable throws on an empty set, but the id came from the same table,
                    // so at least one row matches. If several rows match the combination, the last
                    // one's attivazioni is used; if none match, the cell is "0".
                    DataTable dt = datatable_iniziale.Select("id_operatore='"+idoperatore+"'").CopyToDataTable();
                    DataRow[] rigaok = dt.Select("id_pista_padre='" + id_pistapadre + "' and id_pista='"+id_pista+"' and id_servizio='" + id_servizio + "'");
                    string valore = "0";
                    foreach (DataRow ri in rigaok)
                        valore = ri["attivazioni"]?.ToString() ?? "";
                    if (svuota0)
                    {
                        sommatoriariga += Convert.ToInt32(valore);
                    }
                    rigadaaggiungere[noperatore] = valore;
                }
                // With svuota0, cell values are summed as integers and rows totalling 0 are left
                // out of the grid. Without it every combination gets a row.
                if (svuota0)
                {
                    if (sommatoriariga>0)
                    {
                        dtOperatoreSelezionato.Rows.Add(rigadaaggiungere);
                    }
                }
                else
                {
                    dtOperatoreSelezionato.Rows.Add(rigadaaggiungere);
                }
            }
            return dtOperatoreSelezionato; 
        }

        /// <summary>
        /// Target-wide counterpart of calcolo_sogliesupista, with the same per-operator expansion
        /// when id_dipendente is '0'. Here the result row is added after
        /// aggiungi_rigarisultato_calcolotarget has filled it.
        /// </summary>
        private void calcolo_sogliesutarget()
        {
           
            foreach (DataRow r in dt_soglie_target.Rows)
            {
                string id_dipendente = r["id_dipendente"]?.ToString() ?? "";
                string tiposoglia = r["soglie_suattivazioni"]?.ToString() ?? "";

                //se l'id dipendente è 0 allora scorri tutti gli operatori del negozio
                if (id_dipendente.Equals("0"))
                {
                    foreach (DataRow rd in dt_dipendenti.Rows)
                    {
                        id_dipendente = rd["iddip"]?.ToString() ?? "";
                        string dip = rd["nome"]?.ToString() + " " + rd["cognome"]?.ToString();


                        //RIGA TARGET
                        DataRow nuova_riga_risultato = dt_calcolo_risultati.NewRow();
                        idinterno_elaborazione = idinterno_elaborazione + 1;
                        nuova_riga_risultato["idinterno"] = idinterno_elaborazione;
                        nuova_riga_risultato["idoperatore"] = id_dipendente;
                        nuova_riga_risultato["operatore"] = dip;
                        aggiungi_rigarisultato_calcolotarget(nuova_riga_risultato, r, id_dipendente, tiposoglia);
                        dt_calcolo_risultati.Rows.Add(nuova_riga_risultato);
                    }
                }
                else
                {
                    string dipendente = r["dipendente"]?.ToString() ?? "";

                    //RIGA TARGET
                    DataRow nuova_riga_risultato = dt_calcolo_risultati.NewRow();
                    idinterno_elaborazione = idinterno_elaborazione + 1;
                    nuova_riga_risultato["idinterno"] = idinterno_elaborazione;
                    nuova_riga_risultato["idoperatore"] = id_dipendente;
                    nuova_riga_risultato["operatore"] = dipendente;
                    aggiungi_rigarisultato_calcolotarget(nuova_riga_risultato, r, id_dipendente, tiposoglia);
                    dt_calcolo_risultati.Rows.Add(nuova_riga_risultato);
                }
            }
        }
    }
}
