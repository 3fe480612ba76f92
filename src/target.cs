/*
 * Reads and writes target, threshold (soglie), service-weight (valenza) and constraint (vincoli)
 * data in the master MySQL database at ip_server. It also reads and updates the premi table of
 * single shop databases, whose ip and nomedb come from daticentri lookups in the shop tables
 * passed to the constructor. Each method opens its own connection, runs its statements and closes
 * it, so no connection is kept between calls and the methods can be called in any order. Several
 * write methods hand the SQL text they just ran to DB_Utility (scriviSqlInLocale or scriviInSql)
 * after running it. The public fields hold one target's values but are not read by the methods
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;

namespace AlraLix
{
    public partial class target
    {
        private List<string> statement_daeseguire = new List<string>();
        /// <summary>
        /// Shop table received as elenco_negozi_attivi; only pdv_visualizzato_target resolves a
        /// shop through it, every other lookup uses elenco_negozi_tutti.
        /// </summary>
        private DataTable elenco_negozi = null;
        /// <summary>
        /// Shop table received as elenco_tutti_negozi; used for the daticentri lookups of the save
        /// and read methods and passed to every DB_Utility created here.
        /// </summary>
        private DataTable elenco_negozi_tutti = null;
        public string idtarget = "";
        public string codice_target = "";
        public string titolo_target = "";
        public string dal_target = "";
        public string al_target = "";
        public Boolean mail = false;
        public bool homepage = false;
        public bool visualizzato = false;
        public double giorni_lavorativi = 0;
        public string idOperatoreTelefonico = "";
        public bool download_automatico = false;
        public string idpista = "";
        public string titolo_pista = "";
        public string tipo_pista = "";
        public int visibile_target = 1;
        public int visibile_prevendita = 1;
        public int visibile_avanzamento = 0;
        public int visibile_avanzamento_tutti = 0;
        public int soglie_invertite = 0;
        public string operatore_su_collegata = "";
        public string idpista_collegata = "";
        public int gate = 0;
        public int tipologia = -1;
        public string id_gate = "";
        public string id_salvadanaio = "";
        public string titolo_salvadanaio = "";
        public string idsoglia = "";
        public string sogliaMin = "";
        public string sogliaMax = "";
        public string premio = "";
        public string premio_secondario = "";
        public string fte = "";
        public string azienda = "";
        public string id_soglia_raggruppamento = "0";
        public string raggruppamento = "0";
        public string idvoceServizio = "";
        public string titolo_voceServizio = "";
        public string valore_voceServizio = "";
        public  double valore_canoneServizio = 0;
        public Boolean raccogli_canone = false;
        public Boolean gestisci_stati = false;
        public string id_servizio_collegato = "0";
        public string valenza = "";
        public string peso_percentuale = "";
        public string valenza_compenso = "";
        public string punti = "";
        public string punti_dipendente = "";
        public string imei_voceServizio = "";
        public string raccoglidoc_voceServizio = "";
        public string visibile_voceServizio = "";
        public string id_premio_voceServizio = "";
        public string id_gruppo_voceServizio = "";
        public string gruppo_voceServizio = "";
        public string soglia_voceServizio = "";
        public string tipo_soglia = "A";
        public string grupponrtl = "";


        /// <summary>
        /// Master server address given to connect_master in every method and to every DB_Utility,
        /// so all master reads and writes go to this one server.
        /// </summary>
        private string ip_server = "";
        public string destinatari_email_ = "";
        public string orario_email = "";

        public bool dropshipping = false;

        /// <summary>
        /// Only stores the server address and the two table references (DataTable is a reference
        /// type, so later changes to the caller's tables are seen here); no connection is opened
        /// until a method runs.
        /// </summary>
        public target (string ip_ser,DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            this.ip_server = ip_ser;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;

        }
        /// <summary>
        /// metodo che legge i servizi dalle soglie
        /// </summary>
        /// <param name="idpista"></param>
        /// <returns></returns>
        public DataTable dammi_soglie_servizi(string idpista,string azienda)
        {
            DataTable dt = new DataTable();

            MySqlConnection conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            try
            {

                // The inner query takes the services of contributo_premio in the pista and
                // left-joins every soglie_target_new threshold of the same idgruppo, giving one
                // row per service and threshold. The outer left join adds the stored value for
                // that pair, with IFNULL turning a missing value into 0. Example: 2 services and 3
                // thresholds of the given azienda give 6 rows. The final WHERE on azienda drops
                // service rows that matched no threshold, because their azienda is NULL.
                string sql = "select s.*,s2.id as id_soglia_servizio,IFNULL(s2.valore,0) as valore from (select c.*,s.id as id_soglia,s.min,s.max,s.azienda from (select id as id_servizio,titolo,idgruppo from contributo_premio ";
                sql = sql + " where idgruppo=@idpista) as c LEFT JOIN soglie_target_new as s on c.idgruppo=s.idgruppo) as s left join soglie_target_servizi as s2 on s.id_servizio=s2.id_contributo and s.id_soglia=s2.id_soglia where azienda=@azienda";
                MySqlDataAdapter da_eti = new MySqlDataAdapter(sql, conn_master);
                da_eti.SelectCommand.Parameters.AddWithValue("@idpista", idpista);
                da_eti.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                da_eti.Fill(dt);
            }
            catch(Exception ex) { }
            // Reached both after a successful fill and after an error caught above; in the error
            // case dt keeps whatever rows were filled, possibly none.
            conn_master.Close();
            return dt;
        }
        /// <summary>
        /// metodo che legge dal DB shop se il target è visualizzato in un determinato negozio
        /// </summary>
        /// <param name="id_target"></param>
        /// <param name="nomecentro"></param>
        /// <returns></returns>
        public bool pdv_visualizzato_target(string id_target,string nomecentro)
        {
            bool pdv = false;

            // The shop is found by name in the active-shop table; the ip and nomedb it loads
            // select which shop database the query below reads.
            daticentri datipdv = new daticentri(this.elenco_negozi);
            datipdv.caricaMagazzinoBynome(nomecentro);
            MySqlConnection clone = new VellevikPcConnection.Connessione().connect_shop(datipdv.ip, datipdv.nomedb);
           
            MySqlCommand cmd1 = clone.CreateCommand();
            string sql1 = "select visibile from premi where id=@id";
            cmd1.CommandText = sql1;
            cmd1.Parameters.AddWithValue("@id", id_target);

            MySqlDataReader rd1 = cmd1.ExecuteReader();

            // With no matching premi row the loop never runs and false is returned; if several
            // rows match, the last row read decides.
            while (rd1.Read())
            {
                
                string visibile = rd1["visibile"]?.ToString() ?? "";
             
                // Only the text "SI", in any letter case, counts as visible; NULL reads as "" and
                // gives false.
                pdv = visibile.Equals("SI", StringComparison.OrdinalIgnoreCase);
                
            }
            rd1.Close();
            clone.Close();
            return pdv;

        }
        /// <summary>
        /// metodo che salva le valenze servizi per negozio
        /// </summary>
        /// <param name="elenco_valenze"></param>
        public void salva_valenzeservizio_pernegozio(List<string> elenco_valenze)
        {
            // A one-column table that collects each statement text as it runs, so the whole batch
            // can be passed to scriviSqlInLocale once the loop ends.
            DataTable tabella_sql = new DataTable();
            tabella_sql.Columns.Add("sql");
            MySqlConnection conn_pc = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            MySqlCommand cmdpc = conn_pc.CreateCommand();
            foreach (string riga in elenco_valenze)
            {
                // Each entry must be "idservizio;idcentro;valenza"; an entry with fewer than three
                // parts throws IndexOutOfRangeException at the index that is missing.
                string[] array_riga = riga.Split(';');
                string id_servizio = array_riga[0]??"";
                string id_centro = array_riga[1]??"";
                string valenza_pdv = array_riga[2]??"";
                // Delete and insert run as one command, so each service and shop pair keeps a
                // single row whose value is replaced. The decimal comma becomes a dot. Example:
                // "12;5;1,5" deletes the row for idcontributo '12' and idcentro '5' and inserts
                // valenza '1.5'.
                string sql = "delete from target_valenzaservizi where idcontributo='" + MySqlHelper.EscapeString(id_servizio) + "' and idcentro='" + MySqlHelper.EscapeString(id_centro) + "'" +
                    ";insert into target_valenzaservizi(idcontributo,idcentro,valenza) values('" + MySqlHelper.EscapeString(id_servizio) + "','" + MySqlHelper.EscapeString(id_centro) + "','" + MySqlHelper.EscapeString(valenza_pdv.Replace(",", ".")) + "');";
                cmdpc.CommandText = sql;
                cmdpc.ExecuteNonQuery();
                DataRow nr = tabella_sql.NewRow();
                nr["sql"] = sql;
                tabella_sql.Rows.Add(nr);
            }
            conn_pc.Close();
            // Runs only after every entry has been executed on master and the connection closed;
            // an exception in the loop ends the method before this call.
            new AlraLix.DB_Utility(this.ip_server, this.elenco_negozi_tutti).scriviSqlInLocale(tabella_sql);

        }
        /// <summary>
        /// metodo che legge le valenze per negozio di un servizio
        /// </summary>
        /// <returns></returns>
        public DataTable dammi_valenzeservizio_pernegozio(string idcontributo)
        {
            DataTable dt_valenze = new DataTable();
            MySqlConnection conn_pc = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            try
            {

                // Returns all rows for one service, one per shop as kept by
                // salva_valenzeservizio_pernegozio; any failure is rethrown to the caller.
                string query = "select * from target_valenzaservizi where idcontributo=@idcontributo";
                MySqlDataAdapter da_data = new MySqlDataAdapter(query, conn_pc);
                da_data.SelectCommand.Parameters.AddWithValue("@idcontributo", idcontributo);
                da_data.Fill(dt_valenze);
                conn_pc.Close();
            }
            catch (Exception ex)
            {
                throw;
            }
            return dt_valenze;
        }
        /// <summary>
        /// metodo (Opzione numero 3) che aggiorna la visualizzazione del target nel pdv
        /// </summary>
        /// <param name="id_target"></param>
        /// <param name="nome_negozio"></param>
        /// <param name="giorni_lavorativi"></param>
        /// <param name="visibile"></param>
        public void salva_visualizzazione_pdv_target_new(string id_target, string nome_negozio,string giorni_lavorativi, string visibile)
        {
            MySqlConnection conn_pc = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            daticentri dettagli_pc = new daticentri(this.elenco_negozi_tutti);
            // The shop is found by name in the full shop table, not the active one, so the update
            // can target a shop that pdv_visualizzato_target would not find.
            dettagli_pc.caricaMagazzinoBynome(nome_negozio);
            MySqlConnection clone = new VellevikPcConnection.Connessione().connect_shop(dettagli_pc.ip, dettagli_pc.nomedb);
            MySqlCommand cmdclone = clone.CreateCommand();
            // giorni_lavorativi has its decimal comma turned into a dot (for example "22,5"
            // becomes "22.5") and every value is escaped, because the same text is also handed to
            // DB_Utility below.
            string sql = "update premi set giorni_lavorativi='" + MySqlHelper.EscapeString(giorni_lavorativi.Replace(",",".")) + "', visibile='" + MySqlHelper.EscapeString(visibile) + "' where id='" + MySqlHelper.EscapeString(id_target) + "'"; ;
            cmdclone.CommandText = sql;
            cmdclone.ExecuteNonQuery();
            clone.Close();
            // The shop update has already run; this passes the identical statement with the master
            // connection and the shop's ip_remoto to scriviInSql.
            new AlraLix.DB_Utility(this.ip_server, this.elenco_negozi_tutti).scriviInSql(sql, conn_pc, dettagli_pc.ip_remoto);
            clone.Close();
        }
        /// <summary>
        /// metodo (Opzione numero 2) che aggiorna la visualizzazione del target nei pdv
        /// </summary>
        /// <param name="id_target"></param>
        /// <param name="elenco_negozi"></param>
        public void salva_visualizzazione_pdv_target(string id_target, DataTable elenco_negozi)
        {
            MySqlConnection conn_pc = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            // Here elenco_negozi is the parameter, not the field of the same name. Each row must
            // have the columns negozio, visibile and giorni_lavorativi; a missing column throws
            // ArgumentException.
            foreach(DataRow riga in elenco_negozi.Rows)
            {
                string nome_negozio = riga["negozio"]?.ToString()??"";
                string visibile = riga["visibile"]?.ToString() ?? "";
                string giorni_lavorativi = riga["giorni_lavorativi"]?.ToString() ?? "";

                // A new lookup runs for each row, so each row's update goes to the database of the
                // shop named in that row.
                daticentri dettagli_pc = new daticentri(this.elenco_negozi_tutti);
                dettagli_pc.caricaMagazzinoBynome(nome_negozio);
                MySqlConnection clone = new VellevikPcConnection.Connessione().connect_shop(dettagli_pc.ip, dettagli_pc.nomedb);
                MySqlCommand cmdclone = clone.CreateCommand();
                // Same statement as in salva_visualizzazione_pdv_target_new: it updates one premi
                // row per shop with that shop's giorni_lavorativi (comma to dot) and visibile.
                string sql = "update premi set giorni_lavorativi='" + MySqlHelper.EscapeString(giorni_lavorativi.Replace(",", ".")) + "', visibile='" + MySqlHelper.EscapeString(visibile) + "' where id='" + MySqlHelper.EscapeString(id_target) + "'"; ;
                cmdclone.CommandText = sql;
                cmdclone.ExecuteNonQuery();
                clone.Close();
                new AlraLix.DB_Utility(this.ip_server, this.elenco_negozi_tutti).scriviInSql(sql, conn_pc, dettagli_pc.ip_remoto);
                clone.Close();
            }
        }
        /// <summary>
        /// metodo per salvare la tabella soglie_target_servizi
        /// </summary>
        public void salva_soglie_servizi(DataTable elenco_soglie)
        {
     
            MySqlConnection conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            MySqlCommand cmd = conn_master.CreateCommand();
            // Each row must have the columns valore, idservizio and idsoglia; valore has its
            // decimal comma turned into a dot, for example "2,75" becomes "2.75".
            foreach (DataRow pista in elenco_soglie.Rows)
            {
                string valore = (pista["valore"]?.ToString() ?? "").Replace(",", ".");
                string idservizio = pista["idservizio"]?.ToString()??"";
                string idsoglia = pista["idsoglia"]?.ToString()??"";
                string query ="update soglie_target_Servizi set valore=@valore where id_soglia=@idsoglia and id_contributo=@idservizio";
                cmd.CommandText =query;
                // The command is reused, so the parameters of the previous row are cleared before
                // the three for this row are added.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@valore", valore);
                cmd.Parameters.AddWithValue("@idsoglia", idsoglia);
                cmd.Parameters.AddWithValue("@idservizio", idservizio);
                int v = cmd.ExecuteNonQuery();

                // When the update reports zero rows, the same command with the same three
                // parameters still attached is switched to an insert. This creates the service and
                // threshold pair that dammi_soglie_servizi otherwise shows with valore 0.
                if (v == 0)
                {
                    string query1 = "insert into soglie_target_servizi(id_contributo,id_soglia,valore) values(@idservizio,@idsoglia,@valore)";
                    cmd.CommandText = query1;
                    cmd.ExecuteNonQuery();
                }
             }
            conn_master.Close();

        }
        
        /// <summary>
        /// metodo che mi legge gli stati attivi per il pdv passato
        /// </summary>
        /// <param name="numcentro"></param>
        /// <returns></returns>
        public DataTable get_target_attivi_shop(string numcentro)
        {
            MySqlConnection conn_Shop = null;
            DataTable dt = new DataTable();

            // The result columns are fixed here and filled only with strings, so callers get the
            // same shape even when no target matches.
            dt.Columns.Add("id");
            dt.Columns.Add("dal");
            dt.Columns.Add("al");
            dt.Columns.Add("dal_al");
            dt.Columns.Add("codice_target");
            dt.Columns.Add("titolo");
            dt.Columns.Add("email");
            dt.Columns.Add("homepage");
            dt.Columns.Add("tipo_soglia");
            dt.Columns.Add("visibile_pdv");
            dt.Columns.Add("visibile");
            
            try
            {
                daticentri datipdv = new daticentri(this.elenco_negozi_tutti);
                // Unlike the name-based lookups above, the shop is found by its code (numcentro)
                // in the full shop table.
                datipdv.caricaMagazzinoPercodice(numcentro);
                DataTable TT_Stati = new DataTable();
                conn_Shop = new VellevikPcConnection.Connessione().connect_shop(datipdv.ip, datipdv.nomedb);
                // Today is written as an unquoted yyyyMMdd number, so data_dal and data_al are
                // compared with it as numbers or dates by MySQL; a target whose range covers today
                // is included.
                string data = DateTime.Today.ToString("yyyyMMdd");
                string Query_stati = "select * from premi where target=1 and visibile='SI' ";
                Query_stati = Query_stati + "and (data_dal<=" + data + " and data_al>=" + data + ") order by id desc";

                MySqlDataAdapter DA_Stati = new MySqlDataAdapter(Query_stati, conn_Shop);
                // The invariant culture is set before Fill so the date values below are turned
                // into text the same way on any machine.
                TT_Stati.Locale = System.Globalization.CultureInfo.InvariantCulture;
                DA_Stati.Fill(TT_Stati);
                DA_Stati.Dispose();

                for (int i = 0; i < TT_Stati.Rows.Count; i++)
                {
                    DataRow riga = dt.NewRow();
                    riga["id"] = TT_Stati.Rows[i]["id"].ToString();

                    string dal = TT_Stati.Rows[i]["data_dal"].ToString();
                    // Keeps the first 10 characters of the date's text form; a value shorter than
                    // 10 characters throws ArgumentOutOfRangeException, which is rethrown by the
                    // catch below.
                    dal = dal.Substring(0, 10);
                    riga["dal"] = dal;
                    string al = TT_Stati.Rows[i]["data_al"].ToString();
                    al = al.Substring(0, 10);
                    riga["al"] = al;

                    // Builds the display range, for example "Dal " + dal + " Al " + al, from the
                    // two trimmed values.
                    riga["dal_al"] = "Dal " + dal + " Al " + al;
                    riga["titolo"] = TT_Stati.Rows[i]["titolo"].ToString();
                    riga["tipo_soglia"] = TT_Stati.Rows[i]["tipo_soglia"].ToString();
                    riga["codice_target"] = TT_Stati.Rows[i]["codice_target"].ToString();
                    riga["email"] = TT_Stati.Rows[i]["email"].ToString();
                    riga["homepage"] = TT_Stati.Rows[i]["homepage"].ToString();
                    riga["visibile_pdv"] = TT_Stati.Rows[i]["visibile_pdv"].ToString();
                    riga["visibile"] = TT_Stati.Rows[i]["visibile"].ToString();
                    
                    dt.Rows.Add(riga);
                }
            }
            catch (Exception ex)
            {

                // Rethrowing with throw ex resets the stack trace to this line.
                throw ex;

            }
            finally
            {
                conn_Shop.Close();
            }
            return dt;
        }
        /// <summary>
        /// metodo che mi legge i vincoli di uno stato
        /// </summary>
        /// <param name="idtarget"></param>
        /// <returns></returns>
        public DataTable dammi_vincoli_target(string idtarget)
        {
            DataTable dt_lista = new DataTable();

            try
            {
                MySqlConnection conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
                // Returns every constraint row of one target; on a failure the table comes back
                // with whatever was filled, possibly empty.
                string sql = "select * from target_vincoli where id_target=@idtarget";
                MySqlDataAdapter da_eti = new MySqlDataAdapter(sql, conn_master);
                da_eti.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
                da_eti.Fill(dt_lista);
                conn_master.Close();
            }
            catch (Exception ex)
            {

            }

            return dt_lista;
        }

        public void inserisci_valenza_servizio_sudata(string idtarget, string idservizio,string dal,string al, string valenza)
        {
             

            MySqlConnection conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            MySqlCommand comando_master = conn_master.CreateCommand();
            string query = "insert into target_valenzaservizi_sudata(id_target,id_servizio,valenza,dal,al) values(@idtarget,@idservizio,@valenza,";
            // dal and al are parsed with Convert.ToDateTime in the current culture and written as
            // unquoted yyyyMMdd numbers; text that does not parse throws FormatException before
            // the insert runs.
            query = query + Convert.ToDateTime(dal).ToString("yyyyMMdd") + "," + Convert.ToDateTime(al).ToString("yyyyMMdd") + ")";
            comando_master.CommandText = query;
            comando_master.Parameters.AddWithValue("@idtarget", idtarget);
            comando_master.Parameters.AddWithValue("@idservizio", idservizio);
            // The decimal comma of valenza becomes a dot, so "0,5" is stored as "0.5".
            comando_master.Parameters.AddWithValue("@valenza", valenza.Replace(",", "."));
            comando_master.ExecuteNonQuery();
            conn_master.Close();
           


        }
        public void elimina_valenza_servizi_sudata(List<string>lista_id)
        {


            MySqlConnection conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            MySqlCommand comando_master = conn_master.CreateCommand();
            // One delete runs per id on a shared command with its parameter cleared each time; an
            // empty list runs nothing, and ids that match no row delete nothing.
            foreach(string id in lista_id)
            {
                comando_master.CommandText = "delete from target_valenzaservizi_sudata where id=@id";
                comando_master.Parameters.Clear();
                comando_master.Parameters.AddWithValue("@id", id);
                comando_master.ExecuteNonQuery();
            }
          
            conn_master.Close();





        }
        public DataTable dammi_valenzaservizi_sudata(string idtarget)
        {
            DataTable dt_lista = new DataTable();

            try
            {
                MySqlConnection conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
                // The inner join adds the service title from contributo_premio, so a row whose
                // ID_SERVIZIO has no contributo_premio row is left out of the result.
                string sql = "select t.*,c.titolo  from target_valenzaservizi_sudata as t join contributo_premio as c on t.ID_SERVIZIO=c.ID where t.id_target=@idtarget";
                MySqlDataAdapter da_eti = new MySqlDataAdapter(sql, conn_master);
                da_eti.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
                da_eti.Fill(dt_lista);
                conn_master.Close();
            }
            catch (Exception ex)
            {

            }

            return dt_lista;
        }
        /// <summary>
        /// metodo che mi legge i vincoli di una soglia
        /// </summary>
        /// <returns></returns>
        public DataTable dammi_vincoli_soglia(string idsoglia)
        {
            DataTable dt_lista = new DataTable();

            try
            {
                MySqlConnection conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
                // Same as dammi_vincoli_target but keyed on id_soglia, so it returns the
                // constraints of one threshold instead of one target.
                string sql = "select * from target_vincoli where id_soglia=@idsoglia";
                MySqlDataAdapter da_eti = new MySqlDataAdapter(sql, conn_master);
                da_eti.SelectCommand.Parameters.AddWithValue("@idsoglia", idsoglia);
                da_eti.Fill(dt_lista);
                conn_master.Close();
            }
            catch (Exception ex)
            {

            }

            return dt_lista;
        }

        public void cancella_vincoli_soglia(string idsoglia)
        {
            MySqlConnection conn_pc = new VellevikPcConnection.Connessione().connect_master(this.ip_server);

            try
            {
                // Deletes every constraint of the threshold at once; cancella_vincolo_soglia below
                // removes a single one by id.
                string sql = "delete from  target_vincoli where id_soglia='" + MySqlHelper.EscapeString(idsoglia) + "'";

                MySqlCommand cmd_nuova_riga_clone = new MySqlCommand(sql, conn_pc);
                cmd_nuova_riga_clone.ExecuteNonQuery();
              
                // Reached only after the delete succeeded on master; the same text goes to the
                // string overload of scriviSqlInLocale.
                new AlraLix.DB_Utility(this.ip_server, this.elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn_pc.Close();
            }

        }
        public void cancella_vincolo_soglia(string id)
        {
            MySqlConnection conn_pc = new VellevikPcConnection.Connessione().connect_master(this.ip_server);

            try
            {
                // Removes one constraint row by its own id; the same statement then goes to
                // scriviSqlInLocale, as in cancella_vincoli_soglia.
                string sql = "delete from  target_vincoli where id='" + MySqlHelper.EscapeString(id) + "'";

                MySqlCommand cmd_nuova_riga_clone = new MySqlCommand(sql, conn_pc);
                cmd_nuova_riga_clone.ExecuteNonQuery();
              
                new AlraLix.DB_Utility(this.ip_server, this.elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn_pc.Close();
            }

        }
        /// <summary>
        /// metodo che inserisce un vincolo su soglia in negozi
        /// </summary>
        public void inserisci_vincoli_soglia(string id_target, string id_pista_effetto_vincolo, string id_soglia, string tipo, string formula,string operatore_vincolo, string valore_vincolo,string nome_vincolo)
        {
            MySqlConnection conn_pc = new VellevikPcConnection.Connessione().connect_master(this.ip_server);

            try
            {

                // Each Statement pairs a value with its target_vincoli column and a type;
                // id_pista_effetto_vincolo is stored in the id_pista column. crea_insert builds
                // the insert from this list.
                List<Statement> elenco = new List<Statement>();
                elenco.Add(new Statement(id_target, "id_target", typeof(string)));
                elenco.Add(new Statement(id_pista_effetto_vincolo, "id_pista", typeof(string)));
                elenco.Add(new Statement(id_soglia, "id_soglia", typeof(string)));
                elenco.Add(new Statement(tipo, "tipo", typeof(string)));
                elenco.Add(new Statement(formula, "formula", typeof(string)));
                elenco.Add(new Statement(operatore_vincolo, "operatore_vincolo", typeof(string)));
                elenco.Add(new Statement(valore_vincolo, "valore_vincolo", typeof(string)));
                elenco.Add(new Statement(nome_vincolo, "nome_vincolo", typeof(string)));
                string sql = new Statement().crea_insert("target_vincoli", elenco);

                MySqlCommand cmd_nuova_riga_clone = new MySqlCommand(sql, conn_pc);
                cmd_nuova_riga_clone.ExecuteNonQuery();

                // The insert text is passed on only after it has run on master; any failure is
                // rethrown and the finally block still closes the connection.
                new AlraLix.DB_Utility(this.ip_server, this.elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn_pc.Close();
            }

        }
        /// <summary>
        /// metodo per controllare se una pista ha le soglie, se non ce l'ha restituisce false
        /// </summary>
        /// <param name="idgruppo"></param>
        /// <returns></returns>
        public bool controlla_soglia(string idgruppo, string azienda)
        {
            MySqlConnection conn_master = null;
            DataTable dt_pista = new DataTable();
            string query = "";
            // Starts as true, so only a query that succeeds and finds no soglie_target row for the
            // pista and azienda gives false. On an error the message is written to the error
            // stream and true is returned.
            bool risp = true;
            try
            {
                conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
                query = "select id from soglie_target Where idgruppo=@idgruppo and azienda=@azienda";
                MySqlDataAdapter DA_pr_centro = new MySqlDataAdapter(query, conn_master);
                DA_pr_centro.SelectCommand.Parameters.AddWithValue("@idgruppo", idgruppo);
                DA_pr_centro.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                dt_pista.Locale = System.Globalization.CultureInfo.InvariantCulture;
                DA_pr_centro.Fill(dt_pista);
                DA_pr_centro.Dispose();
                if (dt_pista.Rows.Count == 0)
                {
                    risp = false;
                   
                }
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn_master.Close();
            }
            return risp;
        }
        /// <summary>
        /// metodo che mi legge gli stati attivi 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public DataTable gettargetattivi(string data)
        {
            string query_concorsi;
            DataTable dt_stati = new DataTable();
            MySqlConnection conn_master = null;
            conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            try
            {
                // data is passed as a parameter and compared with data_dal and data_al as given,
                // so the caller must supply a form MySQL can compare with those columns. Columns
                // are renamed to id_target, codice, descrizione and destinatari_email.
                query_concorsi = "select id as id_target,codice_target as codice,titolo as descrizione,destinatari_email from  premi where target=1 and (data_dal<=@data and data_al>=@data)";
                MySqlDataAdapter DA_concorsi = new MySqlDataAdapter(query_concorsi, conn_master);
                DA_concorsi.SelectCommand.Parameters.AddWithValue("@data", data);
                DA_concorsi.Fill(dt_stati);

                conn_master.Close();

            }
            catch (Exception ex)
            {
                conn_master.Close();
            }

            return dt_stati;

        }
        /// <summary>
        /// metodo che legge le soglie dei negozi singoli 
        /// </summary>
        /// <param name="idpista"></param>
        /// <returns></returns>
        public DataTable dammi_soglienegozi_pista(string idpista)
        {
            DataTable dt_soglie = new DataTable();

            MySqlConnection conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);

            // Reads the per-shop thresholds of one pista; there is no try block, so any database
            // error reaches the caller.
            string sql = "select * from soglie_target_negozio where idgruppo=@idpista";

            MySqlDataAdapter da_p = new MySqlDataAdapter(sql, conn_master);
            da_p.SelectCommand.Parameters.AddWithValue("@idpista", idpista);
            da_p.Fill(dt_soglie);

            conn_master.Close();
            return dt_soglie;
        }
        /// <summary>
        /// metodo che legge tutti gli stati attivi
        /// </summary>
        /// <param name="homepage"></param>
        /// <returns></returns>
        public DataTable getTuttitargetattivi(bool homepage)
        {
            string query_concorsi;
            DataTable dt_stati = new DataTable();
            MySqlConnection conn_master = null;
            conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            DataTable dt_pdv = new DataTable();
            try
            {
                // Every target whose date range covers today; with homepage set to true, only
                // those with homepage=1 as well.
                query_concorsi = "select * from premi where target=1 ";
                if (homepage)
                    query_concorsi += " and homepage=1 ";
                // Today is formatted twice as yyyyMMdd; both calls give the same value unless the
                // clock passes midnight between them.
                query_concorsi = query_concorsi + " and (data_dal<=" + DateTime.Now.ToString("yyyyMMdd") + " and data_al>=" + DateTime.Now.ToString("yyyyMMdd") + ")";
                MySqlDataAdapter DA_concorsi = new MySqlDataAdapter(query_concorsi, conn_master);
                DA_concorsi.Fill(dt_pdv);

                conn_master.Close();

            }
            catch (Exception ex)
            {
                conn_master.Close();
            }

            return dt_pdv;

        }
        /// <summary>
        /// metodo che mi legge gli target in un determinato periodo
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public DataTable get_target_periodo(string data)
        {
            string query_concorsi;
            DataTable dt_stati = new DataTable();
            MySqlConnection conn_master = null;
            conn_master = new VellevikPcConnection.Connessione().connect_master(this.ip_server);
            DataTable dt_pdv = new DataTable();
            try
            {
                query_concorsi = "select * from premi where target=1 ";

                // data is parsed in the current culture and formatted as yyyyMMdd, so only targets
                // whose range covers that day are read. Text that does not parse throws inside the
                // try, and the catch returns the still empty table.
                query_concorsi = query_concorsi + " and (data_dal<=" + Convert.ToDateTime(data).ToString("yyyyMMdd") + " and data_al>=" + Convert.ToDateTime(data).ToString("yyyyMMdd") + ")";
                MySqlDataAdapter DA_concorsi = new MySqlDataAdapter(query_concorsi, conn_master);
                DA_concorsi.Fill(dt_pdv);

                conn_master.Close();

            }
            catch (Exception ex)
            {
                conn_master.Close();
            }

            return dt_pdv;
        }
        
    }
}
