/*
 * Computes daily and weekly employee contest payouts from activation data and emails a ranked
 * summary, alongside helpers that store, list and delete contest configurations.
 * calcolo_target_dipendenti loads the month's configurations and groups them by id_target. For
 * each target, gara_payfisso, gara_apunti_giornaliera and gara_apunti_settimana append rows to one
 * shared in-memory results table. That table replaces the target's stored rows for the day, and
 * daily and month-to-date totals are then read back and turned into HTML tables. The weekly
 * contest reads both stored daily wins and the daily rows of the current run, so daily
 * configurations must be handled before weekly ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using AlraLix;
using System.IO.Compression;

namespace AlraLix.customize_clienti {
    public class x_talsatec {
        /// <summary>
        /// Server address handed to Connessione.connect_master by every method that opens a
        /// connection; set once by the constructor.
        /// </summary>
        private string ipserver = "";

        public x_talsatec(string ipserver) {
            this.ipserver = ipserver;
        }

        /// <summary>
        /// giorno must be accepted by Convert.ToDateTime, and it is turned into a yyyyMMdd number
        /// for every SQL day filter; mese and anno only pick the configurations. When email is
        /// false the results are still written to the database.
        /// </summary>
        public void calcolo_target_dipendenti(string mese, string anno, string giorno, bool email) {
            MySqlConnection cn_master = new Connessione().connect_master(ipserver);
            // dammi_configurazioni orders rows by tipo, so within a target the D rows come before
            // the S rows. The weekly contest depends on Saturday's D rows already being in
            // dt_risultati_gara.
            DataTable dt_configurazioni = dammi_configurazioni(mese, anno);
            DataView view = new DataView(dt_configurazioni);
            // ToTable with distinct=true yields one row per id_target value, so each target is
            // computed, stored and emailed once even when it has several configurations.
            DataTable distinctValues = view.ToTable(true, "id_target");
            foreach(DataRow row_conf_target in distinctValues.Rows) {
                string testoemailgara = "";
                string testoemailgarasettimana = "";
                string emailsend = "";
                // The contest methods write into these columns by name. DataColumnCollection
                // lookups fall back to a case-insensitive match, which is how IDVENDITA and
                // id_target reach IDvendita and ID_target.
                DataTable dt_risultati_gara = new DataTable();
                dt_risultati_gara.Columns.Add("GIORNO");
                dt_risultati_gara.Columns.Add("DIPENDENTE");
                dt_risultati_gara.Columns.Add("PUNTI");
                dt_risultati_gara.Columns.Add("COMPENSO", typeof(decimal));
                dt_risultati_gara.Columns.Add("NOMEGARA");
                dt_risultati_gara.Columns.Add("TIPO");
                dt_risultati_gara.Columns.Add("IDvendita");
                dt_risultati_gara.Columns.Add("IDCENTRO");
                dt_risultati_gara.Columns.Add("ID_target");
                // Apostrophes are doubled so the value still forms a valid filter literal.
                // CopyToDataTable throws on zero rows, but every distinct value was taken from
                // this same table.
                DataTable dt_configurazioni_target = dt_configurazioni.Select("id_target='" + (row_conf_target["id_target"]?.ToString() ?? "").Replace("'", "''") + "'").CopyToDataTable();
                string id_target = row_conf_target["id_target"]?.ToString() ?? "";
                foreach (DataRow row_configurazione_target in dt_configurazioni_target.Rows) {
                    string idconf = row_configurazione_target["id"]?.ToString() ?? "";
                    // Reassigned for each configuration row, so the report goes to the email of
                    // the target's last configuration row.
                    emailsend = row_configurazione_target["email"]?.ToString() ?? "";
                    string servizio = row_configurazione_target["id_servizio"]?.ToString() ?? "";
                    string tipo = row_configurazione_target["tipo"]?.ToString() ?? "";
                    string titololgara = row_configurazione_target["titolo"]?.ToString() ?? "";
                    string numvincitesettimana = row_configurazione_target["num_vincite"]?.ToString() ?? "";
                    decimal compenso = Convert.ToDecimal(row_configurazione_target["compenso"]);
                    int puntimin = Convert.ToInt32(row_configurazione_target["punteggio_minimo"]);
                    // D picks one daily winner by points, F pays per activation of one service,
                    // and S runs only when giorno falls on a Saturday. Any other tipo, or S on
                    // another day, adds nothing. Each assignment of the email text replaces the
                    // previous one.
                    if (tipo.Equals("D"))
                        testoemailgara = gara_apunti_giornaliera(cn_master, compenso, titololgara, puntimin, giorno, dt_risultati_gara, id_target);
                    else if (tipo.Equals("F"))
                        gara_payfisso(cn_master, compenso, titololgara, servizio, giorno, dt_risultati_gara, id_target);
                    else if (tipo.Equals("S") && Convert.ToDateTime(giorno).DayOfWeek == DayOfWeek.Saturday)
                        testoemailgarasettimana = gara_apunti_settimana(cn_master, compenso, titololgara, puntimin, numvincitesettimana, giorno, dt_risultati_gara, id_target);
                }
                MySqlCommand command3 = cn_master.CreateCommand();
                // Adds @id_target0, @id_target1 and so on to command3 and returns their names for
                // the IN list.
                string elenco_target = parametri_in(command3, id_target);
                // Deleting the target's rows for this day first means rerunning the same day
                // replaces its results rather than adding a second copy.
                command3.CommandText = "delete from x_talsatec_compensigara where id_target IN (" + elenco_target + ") and  giorno=" + Convert.ToDateTime(giorno).ToString("yyyyMMdd");
                command3.ExecuteNonQuery();
                // The IN parameters are cleared so they are not carried into the statements that
                // reuse command3 below.
                command3.Parameters.Clear();
                List<string> querycompensigaraor = new List<string>();
                // The returned statements are run one by one on the same command and connection.
                querycompensigaraor = new Statement().crea_insert_datatable(dt_risultati_gara, "x_talsatec_compensigara");
                foreach (string qqq in querycompensigaraor) {
                    command3.CommandText = qqq;
                    command3.ExecuteNonQuery();
                }
                DataTable dtrg = new DataTable();
                /////////////////TOTALE GIORNO ORDINATO///////
                MySqlDataAdapter daor = new MySqlDataAdapter(cn_master.CreateCommand());
                elenco_target = parametri_in(daor.SelectCommand, id_target);
                // Per-employee total for this day across every contest type of the target, highest
                // first, read back from the rows just inserted.
                string stringaorlinegiorno = "select dipendente,sum(compenso) as compenso from x_talsatec_compensigara where id_target IN (" + elenco_target + ") and giorno=" + Convert.ToDateTime(giorno).ToString("yyyyMMdd") + " GROUP BY dipendente order by compenso desc";
                daor.SelectCommand.CommandText = stringaorlinegiorno;
                daor.Fill(dtrg);
                string testogiorno = "";
                if (dtrg.Rows.Count > 0) {
                    testogiorno += "<table width=100%><tr><td><b> Dipendente </b></td><td><b> Compenso giorno</b></td></tr> ";
                    foreach (DataRow rowdtrg in dtrg.Rows) {
                        testogiorno += "<tr><td> " + rowdtrg["dipendente"]?.ToString() + " </td><td> " + rowdtrg["compenso"]?.ToString() + " </td></tr> ";
                    }
                    testogiorno += "</table>";
                }
                ///////////////TOTALE MESE ORDINATO///
                DataTable dtrgmese = new DataTable();
                daor = new MySqlDataAdapter(cn_master.CreateCommand());
                elenco_target = parametri_in(daor.SelectCommand, id_target);
                // The yyyyMM01 format gives the first day of giorno's month. With no upper bound,
                // rows stored for any later day are included as well.
                stringaorlinegiorno = "select dipendente,sum(compenso) as compenso from x_talsatec_compensigara where  id_target IN (" + elenco_target + ") and giorno>=" + Convert.ToDateTime(giorno).ToString("yyyyMM01") + " GROUP BY dipendente order by compenso desc";
                daor.SelectCommand.CommandText = stringaorlinegiorno;
                daor.Fill(dtrgmese);
                string testomese = "";
                if (dtrgmese.Rows.Count > 0) {
                    testomese = "<table width=100%><tr><td><b> Dipendente </b></td><td><b> Compenso totale</b></td></tr> ";
                    foreach (DataRow rowdtrg in dtrgmese.Rows) {
                        testomese += "<tr><td> " + rowdtrg["dipendente"]?.ToString() + " </td><td> " + rowdtrg["compenso"]?.ToString() + " </td></tr> ";
                    }
                    testomese += "</table>";
                }
                // The body holds the daily winner line, the weekly line, the daily table and the
                // monthly table in that order; empty parts add nothing.
                string testoemail = testoemailgara+testoemailgarasettimana + testogiorno+ testomese;
                if (email) {
                    // The recipient is emailsend from the target's configuration rows.
                    new email().sendMail("report@mailhost.example", "ZALROVIA REPORT", emailsend, "GARA DIPENDENTI COMPENSI", testoemail, null, "");
                }

            }
        }

        private static string parametri_in(MySqlCommand cmd, string valori) {
            List<string> nomi = new List<string>();
            string[] elementi = (valori ?? "").Split(',');
            for (int k = 0; k < elementi.Length; k++) {
                string nome = "@id_target" + k;
                string valore = elementi[k].Trim();
                long numero;
                // Entries that parse as numbers are bound as long, so they compare numerically
                // with id_target; the rest stay strings after trimming.
                if (long.TryParse(valore, out numero))
                    cmd.Parameters.AddWithValue(nome, numero);
                else
                    cmd.Parameters.AddWithValue(nome, valore);
                nomi.Add(nome);
            }
            return string.Join(",", nomi);
        }

        /// <summary>
        /// Fixed-pay contest: per operator, sums the quantity of activations of service idservizio
        /// on giorno within the target's elaborations and pays compenso per unit. Example: compenso
        /// 2.50 with 4 activations gives COMPENSO 10.00 and PUNTI 4. There is no minimum, so every
        /// operator the query returns gets a row.
        /// </summary>
        private void gara_payfisso(MySqlConnection connessione, decimal compenso, string nomegara, string idservizio, string giorno, DataTable dt_risultati_gara, string id_target) {
            
            string numdoc = Convert.ToDateTime(giorno).ToString("yyyyMMdd");
            DataTable dtq = new DataTable();
            MySqlDataAdapter dad = new MySqlDataAdapter(connessione.CreateCommand());
            string elenco_target = parametri_in(dad.SelectCommand, id_target);
            string stringaselqta = "select sum(qta) as totattivazioni,idoperatore,operatore,numvend as id,idcentro from (select t.* from " +
                                " target_dipendenti_attivazioni as t join target_dipendenti_elaborazione as e on t.id_elaborazione=e.id where id_target in (" + elenco_target +")) as t where id_sotto_premio=@id_servizio and datadoc="+ numdoc + " group by idoperatore";
            // The inner query keeps only activations whose elaboration belongs to one of the
            // target ids. The outer filter compares datadoc with the yyyyMMdd number and the
            // service id.
            dad.SelectCommand.CommandText = stringaselqta;
            dad.SelectCommand.Parameters.AddWithValue("@id_servizio", idservizio);
            dad.Fill(dtq);
            foreach (DataRow row in dtq.Rows) {
                // DIPENDENTE is filled from the operatore column, not from idoperatore. The totals
                // and the weekly contest group and match on this value.
                string idoperatore = row["operatore"]?.ToString() ?? "";
                string numvend = row["id"]?.ToString() ?? "";
                string idcentro = row["idcentro"]?.ToString() ?? "";
                int tot_attivazioni = Convert.ToInt32(row["totattivazioni"]);
                decimal compenso_effettivo = 0;
                compenso_effettivo = compenso * tot_attivazioni;
               
                    DataRow newRow = dt_risultati_gara.NewRow();
                    newRow["GIORNO"] = numdoc;
                    newRow["DIPENDENTE"] = idoperatore;
                    newRow["PUNTI"] = tot_attivazioni;
                    newRow["COMPENSO"] = compenso_effettivo;
                    newRow["NOMEGARA"] = nomegara;
                    newRow["IDVENDITA"] = numvend;
                    newRow["IDCENTRO"] = idcentro;
                    newRow["TIPO"] = "F";
                    newRow["id_target"] = id_target;
                    dt_risultati_gara.Rows.Add(newRow);
                
               
            }
        }

        /// <summary>
        /// Daily points contest: sums qta*punti per operator for giorno, counting only rows with
        /// punti above 0. Every operator is recorded with COMPENSO 0, then the single winner's row
        /// gets compenso. Returns an HTML line naming the winner, or saying there is none.
        /// </summary>
        private string gara_apunti_giornaliera(MySqlConnection connessione, decimal compenso, string nomegara, int punteggio_minimo, string giorno, DataTable dt_risultati_gara, string id_target) {
            string testomailriga = "";
            // The temporary CONTA column numbers this call's rows from 1. It is removed before
            // returning, so rows left by other calls have no CONTA value and can never match the
            // winner filter.
            dt_risultati_gara.Columns.Add("CONTA");
            string numdoc = Convert.ToDateTime(giorno).ToString("yyyyMMdd");
            DataTable dtq = new DataTable();
            MySqlDataAdapter dad = new MySqlDataAdapter(connessione.CreateCommand());
            string elenco_target = parametri_in(dad.SelectCommand, id_target);
            string stringaselqta = "select idoperatore,operatore,datadoc,sum(qta*punti) as totale_punti from (select t.* from " +
                                " target_dipendenti_attivazioni as t join target_dipendenti_elaborazione as e on t.id_elaborazione=e.id where id_target in (" + elenco_target + ")) as t where datadoc=" + numdoc + " and punti>0  GROUP BY idoperatore";
            dad.SelectCommand.CommandText = stringaselqta;
            dad.Fill(dtq);
            // CONTA starts at 1, so if contarow stays 0 no row matches and no winner is declared.
            int pmax = 0;
            int contarow = 0;
            int i = 0;
            foreach (DataRow row in dtq.Rows) {
                i++;
                string idoperatore = row["operatore"]?.ToString() ?? "";
                int totpunti = Convert.ToInt32(row["totale_punti"]);
                // The winner is the first operator with the strictly highest total that also
                // reaches punteggio_minimo, and a later tie does not replace it. Example with
                // minimum 15 and totals 12, 20, 20: 12 is below the minimum; the second row sets
                // pmax to 20 and contarow to 2; the third is not greater, so row 2 wins. A total
                // of 0 never wins because it is not above the starting pmax.
                if (totpunti > pmax && !(totpunti < punteggio_minimo)) {
                    contarow = i;
                    pmax = totpunti;
                }
                DataRow newRow = dt_risultati_gara.NewRow();
                newRow["CONTA"] = i;
                newRow["GIORNO"] = numdoc;
                newRow["DIPENDENTE"] = idoperatore;
                newRow["PUNTI"] = totpunti;
                newRow["COMPENSO"] = 0;
                newRow["NOMEGARA"] = nomegara;
                newRow["TIPO"] = "D";
                newRow["id_target"] = id_target;
                dt_risultati_gara.Rows.Add(newRow);

            }
          
            // CONTA was added without a type, so it holds strings and is compared as a quoted
            // literal.
            DataRow[] rows_result = dt_risultati_gara.Select("CONTA='" + contarow.ToString() + "'"); 
            if (rows_result.Length > 0) {
                rows_result[0]["COMPENSO"] = compenso;
                testomailriga = "IL VINCITORE DEL GIORNO " + giorno + " E' <b>" + rows_result[0]["DIPENDENTE"]?.ToString() + "</b> CON <b> " + rows_result[0]["PUNTI"]?.ToString() + "</b>  PUNTI<br><br>";
            } else
                testomailriga = "GIORNO " + giorno + " - NESSUN VINCITORE PER LA GARA <b>" + nomegara +"</b><br><br>";
            dt_risultati_gara.Columns.Remove("CONTA");
            return testomailriga;
        }

        /// <summary>
        /// Weekly contest, run on a Saturday: counts each employee's paid daily wins from the
        /// Monday five days earlier through Saturday. If the top employee's win count reaches
        /// numvincite, that employee gets compenso. Unless a winner row is added, the method
        /// returns the no-winner line.
        /// </summary>
        private string gara_apunti_settimana(MySqlConnection connessione, decimal compenso, string nomegara, int punteggio_minimo, string numvincite, string giorno, DataTable dt_risultati_gara, string id_target) {
            string testomailriga = "NESSUN VINCITORE DELLA GARA <b>"+ nomegara + "</b> PER LA SETTIMANA IN CORSO<br><br>";
            DateTime giornosto = Convert.ToDateTime(giorno);
            // A Saturday minus five days is the Monday of the same week. The round trip through a
            // dd/MM/yyyy string keeps only the date part.
            giornosto = giornosto.AddDays(-5);
            string giornosettimana = giornosto.ToString("dd/MM/yyyy");
            giornosto = Convert.ToDateTime(giornosettimana);
            int mesesettimana = giornosto.Month;
            giornosto = Convert.ToDateTime(giorno);
            // When that Monday falls in an earlier month, nothing is computed and the no-winner
            // text is returned. A week that crosses the start of a month therefore pays no weekly
            // prize.
            if (mesesettimana == giornosto.Month) {
                giornosto = Convert.ToDateTime(giorno);
                string numdoc = giornosto.ToString("yyyyMMdd");
                giornosto = Convert.ToDateTime(giornosettimana);
                string numdocinizio = giornosto.ToString("yyyyMMdd");
                DataTable dt = new DataTable();
                // Each daily win (tipo D with compenso>0) of this target counts once: earlier days
                // come from the stored rows, Saturday from the rows computed in this run. Ranking
                // is by number of wins, then by points, and only the first row is considered.
                MySqlDataAdapter dan = new MySqlDataAdapter(connessione.CreateCommand());
                string elenco_target = parametri_in(dan.SelectCommand, id_target);
                // giorno<numdoc leaves out the Saturday itself, so Saturday rows stored by an
                // earlier run of the same day are not counted on top of the ones merged below.
                string stringaselqta = "select dipendente,count(*) as volte,sum(punti) as punti from x_talsatec_compensigara where id_target IN (" + elenco_target + ") and giorno>=" + numdocinizio + " and giorno<" + numdoc + " and tipo='D' and compenso>0 group by dipendente order by volte desc,punti desc";
                dan.SelectCommand.CommandText = stringaselqta;
                dan.Fill(dt);
                // Merges this run's Saturday results. Only D rows with COMPENSO above 0 count,
                // which are the daily winners chosen by gara_apunti_giornaliera for this target.
                foreach (DataRow rowgiorno in dt_risultati_gara.Select("TIPO='D'")) {
                    if (!(Convert.ToDecimal(rowgiorno["COMPENSO"]) > 0))
                        continue;
                    // A match adds one win and that day's points to the employee's row; otherwise
                    // a new row with one win is added. Apostrophes are doubled for the filter
                    // literal.
                    DataRow[] esistenti = dt.Select("dipendente='" + (rowgiorno["DIPENDENTE"]?.ToString() ?? "").Replace("'", "''") + "'");
                    if (esistenti.Length > 0) {
                        esistenti[0]["volte"] = Convert.ToInt64(esistenti[0]["volte"]) + 1;
                        esistenti[0]["punti"] = Convert.ToDecimal(esistenti[0]["punti"]) + Convert.ToDecimal(rowgiorno["PUNTI"]);
                    } else {
                        DataRow nuova = dt.NewRow();
                        nuova["dipendente"] = rowgiorno["DIPENDENTE"];
                        nuova["volte"] = 1;
                        nuova["punti"] = Convert.ToDecimal(rowgiorno["PUNTI"]);
                        dt.Rows.Add(nuova);
                    }
                }
                // Sorts again after merging, since Saturday's wins can change the order the SQL
                // returned.
                DataView vista = new DataView(dt);
                vista.Sort = "volte desc, punti desc";
                dt = vista.ToTable();
                if (dt.Rows.Count > 0) {
                    DataRow rowvincitore = dt.Rows[0];
                    int volte = Convert.ToInt32(rowvincitore["volte"]);
                    // Only the first row is checked. Example: with numvincite 3, a top employee
                    // with 2 stored wins plus the Saturday win reaches volte 3 and is paid; with 2
                    // wins in total nobody is paid. numvincite must parse as an integer, or
                    // Convert.ToInt32 throws.
                    if (!(volte < Convert.ToInt32(numvincite))) {
                        DataRow newRow = dt_risultati_gara.NewRow();
                        // The S row is dated on the Saturday, so it is stored and totalled with
                        // that day's results.
                        newRow["GIORNO"] = numdoc;
                        newRow["DIPENDENTE"] = rowvincitore["DIPENDENTE"];
                        newRow["PUNTI"] = rowvincitore["punti"];
                        newRow["COMPENSO"] = compenso;
                        newRow["NOMEGARA"] = nomegara;
                        newRow["TIPO"] = "S";
                        newRow["id_target"] = id_target;
                        dt_risultati_gara.Rows.Add(newRow);
                        testomailriga = "IL VINCITORE DELLA GARA <b>" + nomegara + "</b> PER LA SETTIMANA IN CORSO E' <b>" + rowvincitore["DIPENDENTE"]?.ToString() + "</b> CON <b>" + volte + " VINCITE E " + rowvincitore["punti"]?.ToString() + " PUNTI</b><br><br>";
                    }
                }
            }
            return testomailriga;
        }

        /// <summary>
        /// Deletes one configuration by id on its own connection; any exception reaches the caller.
        /// </summary>
        public void delete_conf(string id) {
            try {
                MySqlConnection connessione = new Connessione().connect_master(ipserver);
                MySqlCommand cmd2 = connessione.CreateCommand();
                string sql = "delete from x_talsatec_config_garedipendenti where id=@id";
                cmd2.CommandText = sql;
                cmd2.Parameters.AddWithValue("@id", id);
                cmd2.ExecuteNonQuery();
                connessione.Close();
            } catch (Exception em) {
                throw em;
            }
        }

        /// <summary>
        /// Returns the month's stored contest results for every target, ordered by day and
        /// employee. Each row is left-joined with the CO document of the same month that matches
        /// its sale number, centre and day, and with that document's contact. Results without a
        /// matching document keep null document and contact columns.
        /// </summary>
        public DataTable dammi_risultati(string mese,string anno) {
            DataTable dt = new DataTable();
            try {
                MySqlConnection connessione = new Connessione().connect_master(ipserver);
                string stringaelenco = "select x.*,c.* from (select x.*,c.idcontatto,c.idcentro_contatto,c.numerodoc from x_talsatec_compensigara as x LEFT JOIN (select * from carscar where documento='CO' and  month(datadoc)=@mese and year(datadoc)=@anno) as c on x.idvendita=c.numerodoc and x.idcentro=c.idCentro and x.giorno=c.datadoc where month(giorno)=@mese and year(giorno)=@anno order by giorno asc,dipendente asc) as x LEFT JOIN contatti as c on x.idcontatto = c.id and x.idcentro_contatto = c.idcentro";
                MySqlDataAdapter da22 = new MySqlDataAdapter(stringaelenco, connessione);
                da22.SelectCommand.Parameters.AddWithValue("@mese", mese);
                da22.SelectCommand.Parameters.AddWithValue("@anno", anno);
                da22.Fill(dt);
                connessione.Close();
            } catch (Exception e) {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Inserts one configuration row with every value bound as a parameter.
        /// calcolo_target_dipendenti acts only on tipo D, F and S. id_Target may hold several
        /// comma-separated ids, since parametri_in splits it.
        /// </summary>
        public void insert_conf(int mese, int anno, string tipo, decimal compenso,int num_vincite,int id_servizio,string servizio,string descrizione_tipo,string email,string punteggio_minimo, string titolo,string id_Target) {
            try {
                MySqlConnection connessione = new Connessione().connect_master(ipserver);
                MySqlCommand cmd2 = connessione.CreateCommand();
                string sql = "insert into x_talsatec_config_garedipendenti(mese,anno,tipo,compenso,num_vincite,id_servizio,servizio,descrizione_tipo,email,punteggio_minimo,titolo,id_target) values (@mese,@anno,@tipo,@compenso,@num_vincite";
                sql += ",@id_servizio,@servizio,@descrizione_tipo,@email,@punteggio_minimo,@titolo,@id_target)";
                cmd2.CommandText = sql;
                cmd2.Parameters.AddWithValue("@mese", mese);
                cmd2.Parameters.AddWithValue("@anno", anno);
                cmd2.Parameters.AddWithValue("@tipo", tipo);
                cmd2.Parameters.AddWithValue("@compenso", compenso);
                cmd2.Parameters.AddWithValue("@num_vincite", num_vincite);
                cmd2.Parameters.AddWithValue("@id_servizio", id_servizio);
                cmd2.Parameters.AddWithValue("@servizio", servizio);
                cmd2.Parameters.AddWithValue("@descrizione_tipo", descrizione_tipo);
                cmd2.Parameters.AddWithValue("@email", email);
                cmd2.Parameters.AddWithValue("@punteggio_minimo", punteggio_minimo);
                cmd2.Parameters.AddWithValue("@titolo", titolo);
                cmd2.Parameters.AddWithValue("@id_target", id_Target);
                cmd2.ExecuteNonQuery();
                connessione.Close();
            } catch (Exception em) {
                throw em;
            }
        }

        /// <summary>
        /// Loads the configurations for a month and year, ordered by tipo. Any exception is
        /// swallowed, so a failure returns the table as filled so far, possibly empty, instead of
        /// raising.
        /// </summary>
        public DataTable dammi_configurazioni(string mese, string anno) {
            DataTable dt = new DataTable();
            try {
                MySqlConnection connessione = new Connessione().connect_master(ipserver);  
                string sql = "select * from x_talsatec_config_garedipendenti where mese=@mese and anno=@anno order by tipo ASC";
                MySqlDataAdapter da22 = new MySqlDataAdapter(sql, connessione);
                da22.SelectCommand.Parameters.AddWithValue("@mese", mese);
                da22.SelectCommand.Parameters.AddWithValue("@anno", anno);
                da22.Fill(dt);
                connessione.Close();
            } catch (Exception) {
               
            }
            return dt;
        }

        /// <summary>
        /// Lists services as an id and a label made of service title, group and prize title. A
        /// service appears when its premi row has target=1 and the range data_dal to data_al
        /// includes data. An unparseable date or a failing query returns an empty table without
        /// raising.
        /// </summary>
        public DataTable dammi_servizi_attivi(string data) {
            DataTable dt = new DataTable();
            try {
                // The date becomes a yyyyMMdd number that the query compares directly with
                // data_dal and data_al.
                data = Convert.ToDateTime(data).ToString("yyyyMMdd");
                MySqlConnection connessione = new Connessione().connect_master(ipserver);
                string sql = "select a.id,concat(a.titolo,' - ',a.gruppo,' - ',p.titolo) as servizio from " +
                    " premi as p join contributo_premio as a on p.id=a.id_premio where target=1 and data_dal<=" + data + " and data_al>=" + data + " order by p.titolo,a.titolo ASC";
                MySqlDataAdapter da22 = new MySqlDataAdapter(sql, connessione);
                da22.Fill(dt);
                connessione.Close();
            } catch (Exception) {

            }
            return dt;
        }

    }
}
