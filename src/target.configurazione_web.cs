/*
 * Methods of the target class that read and write target and web-target threshold data in MySQL,
 * returning results as DataTables. getAvanzamentoTarget_pergrafico works on one store's database:
 * for each visible threshold group it totals sales in a date range and derives a projection,
 * percentages and the daily quantity still needed. dammi_servizicon_canone, on the same kind of
 * connection, lists fee lines for documents touching a contribution group. Most remaining methods
 * open a master connection through connect_master(ip_server) and close it in finally, while the
 * last two run on a connection the caller passes in and leave it open. Several writes send two
 * statements in one command so a parent group's threshold row and its child groups' rows change
 * together.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;
using System.Globalization;

namespace AlraLix
{
    public partial class target
    {
        #region getAvanzamentoTarget_pergrafico
        /// <summary>
        /// Builds one summary row per threshold group of id_target that is visible and has a
        /// positive soglia for store obj_mag.codice. Example with soglia 100, venduto 40,
        /// gg_vendite 10 and gg_da_lavorare 25: proiezione = 25*40/10 = 100, perc_attivati = 40.00,
        /// perc_proiezione = 100.00, mancanti = 60 and daattivare_giorno = 60/(25-10) = 4.
        /// </summary>
        public DataTable getAvanzamentoTarget_pergrafico(daticentri obj_mag, string id_target, string codice_target, double gg_vendite, double gg_da_lavorare, string dal, string al)
        {
            // Both dates are turned into yyyyMMdd text because they are pasted straight into the
            // datadoc comparisons of the per-group queries, not passed as parameters.
            dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            al = Convert.ToDateTime(al).ToString("yyyyMMdd");
            // Every column is added without a type, so all are string columns; numbers go in as N2
            // text, whose separators follow the current culture.
            DataTable tabella_riassunto = new DataTable();
            tabella_riassunto.Columns.Add("Negozio");
            tabella_riassunto.Columns.Add("Codice");
            tabella_riassunto.Columns.Add("id_pista");
            tabella_riassunto.Columns.Add("titolo_pista");
            tabella_riassunto.Columns.Add("soglia");
            tabella_riassunto.Columns.Add("attivati");
            tabella_riassunto.Columns.Add("attivati_proiezione");
            tabella_riassunto.Columns.Add("perc_attivati");
            tabella_riassunto.Columns.Add("perc_proiezione");
            tabella_riassunto.Columns.Add("mancanti");
            tabella_riassunto.Columns.Add("daattivare_giorno");
            tabella_riassunto.Columns.Add("visibile");
            // With zero sales days the projection would divide by zero, so 0.5 is used instead;
            // projection then becomes twice gg_da_lavorare times venduto.
            if (gg_vendite == 0)
                gg_vendite = 0.5;
            // One store connection serves both the group query and every per-group reader inside
            // the loop, and it is closed only after the loop ends.
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
            // Keeps only groups where avanzamento_visibile or avanzamenti_tutti_visibile is 1,
            // joins this store's threshold rows with soglia > 0 and groups by g.id to get one row
            // per group. The soglia > 0 filter means the later divisions by soglia never see zero.
            string sql = "select * from (select * from npuntocassa.gruppi_target where id_target=@id_target and (avanzamento_visibile=1 or avanzamenti_tutti_visibile=1)) " +
                         " as g join npuntocassa.soglie_target_negozio as s on g.id=s.idgruppo where idnegozio=@idnegozio  and soglia>0 " +
                         " GROUP BY g.id";
            MySqlCommand cmd_gruppi = cn.CreateCommand();
            cmd_gruppi.CommandText = sql;
            MySqlDataAdapter da_gruppi = new MySqlDataAdapter(sql, cn);
            da_gruppi.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            da_gruppi.SelectCommand.Parameters.AddWithValue("@idnegozio", obj_mag.codice);
            DataTable gruppi_target = new DataTable();
            da_gruppi.Fill(gruppi_target);

            #region

            // Each group gets its own sales query, so the number of round trips grows with the
            // number of visible groups.
            foreach (DataRow row in gruppi_target.Rows)
            {
                string visibile = row["avanzamento_visibile"] == null ? "" : row["avanzamento_visibile"].ToString();
                // soglieSuvalenza "1" switches the total from plain quantity to quantity weighted
                // by valenza.
                string tipoSoglia = row["soglieSuvalenza"] == null ? "" : row["soglieSuvalenza"].ToString();
                // Only the per-group flag decides unless it is empty or "NO" (case-insensitive);
                // then the flag for all progress is taken.
                if (visibile.Equals("") || visibile.Equals("NO", StringComparison.OrdinalIgnoreCase))//se lo stato è non visibile ma anche vuoto allora vado a controllare quello su avanzamenti_tutti_visibile
                    visibile = row["avanzamenti_tutti_visibile"] == null ? "" : row["avanzamenti_tutti_visibile"].ToString();

                string id = row["id"] == null ? "" : row["id"].ToString();
                // soglia is always positive here because of the soglia > 0 filter in the group
                // query.
                double soglia = Convert.ToDouble(row["soglia"]);
                int raggruppamento = Convert.ToInt32(row["raggruppamento"]);
                string descrizione = row["gruppo"] == null ? "" : row["gruppo"].ToString();
                // raggruppamento 1 marks a group that totals its children: its contribution rows
                // are those of groups whose id_gruppo_padre is this id. Any other value uses the
                // contribution rows whose idgruppo is this id.
                if (raggruppamento == 1)
                {
                    sql = "select ";
                    if (tipoSoglia.Equals("1"))
                    {
                        sql += " sum(qta*valenza) as tot ";
                    }
                    else
                    {
                        sql += " sum(qta) as tot  ";
                    }
                    // Takes non-cancelled CO documents in the date range, joins their detail lines
                    // on document id and idcentro, keeps lines with the target article code, and
                    // keeps only lines whose id_sotto_premio is a contribution of the child
                    // groups.
                    sql += " from (select d.* from (select * from carscar as c where c.datadoc>=" + dal + " and c.datadoc<=" + al + " and documento='CO' and annullato='NO') as c join dettagli_carscar as d " +
                           " on c.id=d.codiceordine and c.idcentro=d.idcentro where d.codice=@codice_target) as d join (select c.* from contributo_premio as c join gruppi_target as g on c.idgruppo=g.id where id_gruppo_padre=@id) as c on d.id_sotto_premio=c.id";
                }
                else
                {
                    sql = " select ";
                    if (tipoSoglia.Equals("1"))
                    {
                        sql += " sum(qta*valenza) as tot ";
                    }
                    else
                    {
                        sql += " sum(qta) as tot  ";
                    }
                    // Same document and detail filter as the grouped branch, but matched against
                    // the contributions of this group alone.
                    sql += " from (select d.* from (select * from carscar as c where c.datadoc>=" + dal + " and c.datadoc<=" + al + " and documento='CO' and annullato='NO') as c join dettagli_carscar as d " +
                           " on c.id=d.codiceordine and c.idcentro=d.idcentro where d.codice=@codice_target) as d join (select * from contributo_premio where idgruppo=@id) as c on d.id_sotto_premio=c.id";
                }

                MySqlCommand command = cn.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddWithValue("@codice_target", codice_target);
                command.Parameters.AddWithValue("@id", id);
                // An aggregate without GROUP BY returns a single row; SUM is NULL when no line
                // matches, which the loop below maps to 0.
                MySqlDataReader rd_articolo = command.ExecuteReader();
                double venduto = 0;
                while (rd_articolo.Read())
                {
                    venduto = Convert.IsDBNull(rd_articolo["tot"]) == true ? 0 : Convert.ToDouble(rd_articolo["tot"]);
                }
                rd_articolo.Close();
                DataRow dr = tabella_riassunto.NewRow();
                dr["Negozio"] = obj_mag.magazzino;
                dr["Codice"] = obj_mag.codice;
                dr["id_pista"] = id;
                dr["titolo_pista"] = descrizione;
                dr["soglia"] = soglia.ToString("N2");
                dr["attivati"] = venduto.ToString("N2");
                // Linear projection: the average per sales day times the total working days.
                double proiezione = (gg_da_lavorare * venduto) / gg_vendite;
                dr["attivati_proiezione"] = proiezione.ToString("N2");
                double perc_attivato = (venduto * 100) / soglia;
                dr["perc_attivati"] = perc_attivato.ToString("N2");
                double perc_proiezione = (proiezione * 100) / soglia;
                dr["perc_proiezione"] = perc_proiezione.ToString("N2");
                double da_attivare = 0, da_attivare_giorno = 0;
                // The shortfall and daily need are computed only while sales are below the
                // threshold; at or above it both stay 0.
                if (soglia > venduto)
                {
                    da_attivare = (soglia - venduto);
                    // The remaining quantity is spread over the days still to work, gg_da_lavorare
                    // minus gg_vendite.
                    da_attivare_giorno = da_attivare / (gg_da_lavorare - gg_vendite);
                }
                dr["mancanti"] = da_attivare.ToString("N2");
                dr["daattivare_giorno"] = da_attivare_giorno.ToString("N2");
                // The raw flag text is stored so the caller can decide what to show.
                dr["visibile"] = visibile;
                tabella_riassunto.Rows.Add(dr);
            }
            #endregion

            cn.Close();
            return tabella_riassunto;
        }
        #endregion

        /// <summary>
        /// Returns the fee lines (somma_canone=1) of CO documents in the date range that have at
        /// least one line in contribution group id_gruppo, with totcanone = canone times
        /// moltiplicatore. Any exception is swallowed, so on failure the caller gets an empty or
        /// partly filled table with no error.
        /// </summary>
        public DataTable dammi_servizicon_canone(string id_gruppo, string moltiplicatore, string dal, string al, daticentri objmagazzino)
        {
            string formatta_dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string formatta_al = Convert.ToDateTime(al).ToString("yyyyMMdd");
            // A comma decimal separator becomes a dot so the invariant-culture parse below reads
            // "1,5" as 1.5; input such as "1.000,5" becomes "1.000.5", fails to parse and ends in
            // the empty catch.
            moltiplicatore = moltiplicatore.Replace(",", ".");

            DataTable tabella_riassunto = new DataTable();
            VodaPcConnection.Connessione cn_app = new VodaPcConnection.Connessione();
            MySqlConnection connection = cn_app.connect_shop(objmagazzino.ip, objmagazzino.nomedb);

            try
            {
                #region
                // Derived table c holds one row per document and sub-promotion that hit the
                // group's contributions; s holds every fee line of documents in range, one per
                // line, with its contribution title. Joining on document id, idcentro and
                // id_sottopromozione keeps only fee lines of sub-promotions that reached the
                // group; rows are ordered by document and centre.
                string sql = "select s.* from (select d.*,cp.titolo from (select d.id_riga,c.Magazzino,c.datadoc,c.id,c.idCentro,c.Operatore,d.id_sotto_premio,d.id_sottopromozione from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (C.idcentro=d.idcentro) " +
                            " where c.documento='CO' and c.datadoc>='" + formatta_dal + "' and c.datadoc<='" + formatta_al + "') as d join (select * from contributo_premio where idgruppo=@id_gruppo) as cp on d.id_sotto_premio=cp.id " +
                            " GROUP BY id,id_sottopromozione) as c join (select d.*,cp.titolo from (select c.Magazzino,c.numerodoc,c.datadoc,c.ora,c.id,c.idCentro,c.Operatore,d.id_sotto_premio,d.id_sottopromozione,d.canone,d.id_riga,d.canone*@moltiplicatore as totcanone from carscar as c " +
                            " join dettagli_carscar as d on (c.id=d.codiceordine) and (C.idcentro=d.idcentro) where c.documento='CO' and c.datadoc>='" + formatta_dal + "' and c.datadoc<='" + formatta_al + "' and d.somma_canone=1 group by " +
                            " codiceordine,idcentro,id_riga) as d join (select * from contributo_premio ) as cp on d.id_sotto_premio=cp.id) as s on (c.id=s.id) and (c.idcentro=s.idcentro) and (c.id_sottopromozione=s.id_sottopromozione) order by id,idcentro ";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, connection);
                adapter.SelectCommand.Parameters.AddWithValue("@id_gruppo", id_gruppo);
                // The multiplier is sent as a decimal parameter, so the product is computed in
                // SQL.
                adapter.SelectCommand.Parameters.AddWithValue("@moltiplicatore", decimal.Parse(moltiplicatore, CultureInfo.InvariantCulture));
                adapter.Fill(tabella_riassunto);
                connection.Close();
                #endregion
            }
            catch (Exception ex)
            {

            }
            return tabella_riassunto;
        }

        //TARGET WEB
        public DataTable get_targetweb_tipologia(string id)
        {
            MySqlConnection connessione = null;
            DataTable t_varianti = new DataTable();
            t_varianti.Columns.Add("id");
            t_varianti.Columns.Add("tipologia");
            t_varianti.Columns.Add("id_operatore");
            t_varianti.Columns.Add("operatore");
            try
            {
                DataTable tabella_temporanea = new DataTable();
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "select tgw.*,ot.operatore from tabella_targetweb_tipologie as tgw join tabella_operatoritelefonici as ot on tgw.id_operatore=ot.id";
                // id must not be null; the empty string is the only value that means no filter,
                // and the parameter is added only when the clause is present.
                if (!id.Equals(""))
                    sql += " where tgw.id=@id";
                sql += " order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
                if (!id.Equals(""))
                    da.SelectCommand.Parameters.AddWithValue("@id", id);
                // Invariant locale makes any culture-sensitive handling inside the DataTable
                // independent of the machine settings.
                tabella_temporanea.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tabella_temporanea);
                da.Dispose();
                // Rows are copied as text into the fixed four-column table, so callers see the
                // same shape even if the joined query returns more columns.
                for (int i = 0; i < tabella_temporanea.Rows.Count; i++)
                {
                    DataRow dr = t_varianti.NewRow();
                    dr["id"] = tabella_temporanea.Rows[i]["id"].ToString();
                    dr["tipologia"] = tabella_temporanea.Rows[i]["tipologia"].ToString();
                    dr["id_operatore"] = tabella_temporanea.Rows[i]["id_operatore"].ToString();
                    dr["operatore"] = tabella_temporanea.Rows[i]["operatore"].ToString();
                    t_varianti.Rows.Add(dr);
                }
                return t_varianti;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
        }
        /// <summary>
        /// Updates min, max and premio of threshold row id; when is_padre is true it also updates
        /// the matching rows of the child groups of id_pista with the same soglia and type. Both
        /// updates go in one command, and true means only that no exception was raised, not that
        /// any row changed.
        /// </summary>
        public bool modifica_configurazione_soglie_targetWeb(string id, string min, string max, string compenso, bool is_padre, string id_pista, string soglia
            , string id_tipologia_targetweb, string par1, string par2, string par3, string par4, string par5)
        {
            bool bln_inserito = false;
            MySqlConnection connessione = null;
            string sql = "";
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand comando = connessione.CreateCommand();
                // The first statement always targets the single row by id; the child update is
                // appended only for a parent.
                sql = "update tabella_target_web_soglie set min=@min,max=@max,premio=@premio ";
                sql += " where id=@id;";
                comando.Parameters.AddWithValue("@min", min);
                comando.Parameters.AddWithValue("@max", max);
                // Fees are stored with a comma decimal separator, for both the parent row and the
                // children.
                comando.Parameters.AddWithValue("@premio", compenso.Replace(".", ","));
                comando.Parameters.AddWithValue("@id", id);
                if (is_padre)
                {
                    sql += " update tabella_target_web_soglie as t join gruppi_target as gt on t.id_pista=gt.id ";
                    sql += " set t.min=@min_punto,t.max=@max_punto,t.premio=@premio where gt.id_gruppo_padre=@id_pista ";
                    sql += " and t.soglia=@soglia and id_tipologia_target=@id_tipologia_target ";
                    // Child rows receive min and max with dot decimals, while the parent row gets
                    // them exactly as passed.
                    comando.Parameters.AddWithValue("@min_punto", min.ToString().Replace(",", "."));
                    comando.Parameters.AddWithValue("@max_punto", max.ToString().Replace(",", "."));
                    comando.Parameters.AddWithValue("@id_pista", id_pista);
                    comando.Parameters.AddWithValue("@soglia", soglia);
                    comando.Parameters.AddWithValue("@id_tipologia_target", id_tipologia_targetweb);

                    // A parameter value of "0" adds no filter, so children with any value in that
                    // column are updated; any other value must match exactly.
                    if (!par1.Equals("0"))
                    {
                        sql += " and t.par1=@par1 ";
                        comando.Parameters.AddWithValue("@par1", par1);
                    }
                    if (!par2.Equals("0"))
                    {
                        sql += " and t.par2=@par2 ";
                        comando.Parameters.AddWithValue("@par2", par2);
                    }
                    if (!par3.Equals("0"))
                    {
                        sql += " and t.par3=@par3 ";
                        comando.Parameters.AddWithValue("@par3", par3);
                    }
                    if (!par4.Equals("0"))
                    {
                        sql += " and t.par4=@par4 ";
                        comando.Parameters.AddWithValue("@par4", par4);
                    }
                    if (!par5.Equals("0"))
                    {
                        sql += " and t.par5=@par5 ";
                        comando.Parameters.AddWithValue("@par5", par5);
                    }

                    sql += ";";
                }
                comando.CommandText = sql;
                comando.ExecuteNonQuery();
                bln_inserito = true;
            }
            catch (Exception ex)
            {
                // The message is written to standard error and the exception goes on to the
                // caller; the finally block still closes the connection.
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return bln_inserito;
        }

        /// <summary>
        /// Deletes the parent threshold row of id_pista and the rows of all its child groups that
        /// share the same soglia, par1 to par5 and type, in one command. Unlike the update, every
        /// par is always matched exactly, "0" included.
        /// </summary>
        public bool elimina_configurazione_soglie_targetWeb_padre_e_figli(string id_pista, string par1, string par2, string par3, string par4, string par5, string soglia, string id_tipologia_target)
        {
            bool bln_inserito = false;
            MySqlConnection connessione = null;
            string sql = "";
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand comando = connessione.CreateCommand();
                // The first statement removes the parent's own row by id_pista; the second reaches
                // children through gruppi_target.id_gruppo_padre.
                sql = "delete from tabella_target_web_soglie where id_pista=@id_pista and soglia=@soglia and par1=@par1 and par2=@par2 and par3=@par3 and par4=@par4 and par5=@par5 and id_tipologia_target=@id_tipologia_target;";
                sql += "delete t.* from tabella_target_web_soglie as t JOIN gruppi_target as g on t.id_pista=g.id where g.id_gruppo_padre=@id_pista and t.soglia=@soglia and t.par1=@par1 and t.par2=@par2 and t.par3=@par3 and t.par4=@par4 and t.par5=@par5 and t.id_tipologia_target=@id_tipologia_target;";
                comando.CommandText = sql;
                comando.Parameters.AddWithValue("@id_pista", id_pista);
                comando.Parameters.AddWithValue("@soglia", soglia);
                comando.Parameters.AddWithValue("@par1", par1);
                comando.Parameters.AddWithValue("@par2", par2);
                comando.Parameters.AddWithValue("@par3", par3);
                comando.Parameters.AddWithValue("@par4", par4);
                comando.Parameters.AddWithValue("@par5", par5);
                comando.Parameters.AddWithValue("@id_tipologia_target", id_tipologia_target);
                comando.ExecuteNonQuery();
                bln_inserito = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return bln_inserito;
        }

        /// <summary>
        /// Returns every threshold row stored for one pista, unchanged and with all table columns.
        /// </summary>
        public DataTable dammi_configurazioni_soglie_targetWeb(string id_pista)
        {
            MySqlConnection connessione = null;
            DataTable t_soglie = new DataTable();
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "select * from tabella_target_web_soglie where id_pista=@id_pista;";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
                da.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                t_soglie.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(t_soglie);
                da.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return t_soglie;
        }

        /// <summary>
        /// Returns id, a combined descrizione and posizione of threshold classifications. With tipo
        /// "A" and descrizione "Base", visualizzazione true gives "A(Base)" and false gives
        /// "Base(A)". An empty id_tipologia_target returns the classifications of all types.
        /// </summary>
        public DataTable dammi_classificazione_soglie_targetWeb(string id_tipologia_target, bool visualizzazione)
        {
            MySqlConnection connessione = null;
            DataTable t_soglie = new DataTable();
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                // The SQL is built in pieces so the CONCAT argument order follows visualizzazione;
                // if tipo or descrizione is NULL MySQL's CONCAT yields NULL for that row.
                string sql = "select id,concat";
                if (visualizzazione)
                {
                    sql += "(tipo,'(',descrizione,')') ";
                }
                else
                {
                    sql += "(descrizione,'(',tipo,')') ";
                }
                sql += " as descrizione,posizione from tabella_target_web_classificazione_soglie ";
                if (!id_tipologia_target.Equals(""))
                {
                    sql += " where id_tipologia_target=@id_tipologia_target";
                }

                MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
                if (!id_tipologia_target.Equals(""))
                {
                    da.SelectCommand.Parameters.AddWithValue("@id_tipologia_target", id_tipologia_target);
                }

                t_soglie.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(t_soglie);
                da.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return t_soglie;
        }

        /// <summary>
        /// Inserts one threshold row for pista id_pista with the given fee, then copies it to every
        /// group whose id_gruppo_padre is id_pista with premio '0'; both inserts run in one
        /// command.
        /// </summary>
        public bool salva_config_soglie_targetweb(string id_target, string id_pista, string id_tipologia_target, string numerosoglia, string min, string max, string compenso, string p1, string p2, string p3, string p4, string p5)
        {
            bool inserito = false;
            DataTable tabella_temp = new DataTable();
            MySqlConnection connessione = null;
            string sql = "";
            // The stored min is one above the value passed: min "10" is saved as 11 for the parent
            // and the children. The conversion runs before the try, so a non-integer min throws
            // before any connection is opened.
            int nuovo_min = Convert.ToInt32(min);
            nuovo_min += 1;
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand comando = connessione.CreateCommand();
                sql = "insert into tabella_target_web_soglie(id_target,id_pista,id_tipologia_target,par1,par2,par3,par4,par5,soglia,min,max,premio";
                sql += ") values (";
                sql += "@id_target,";
                sql += "@id_pista,";
                sql += "@id_tipologia_target,";
                sql += "@p1,";
                sql += "@p2,";
                sql += "@p3,";
                sql += "@p4,";
                sql += "@p5,";
                sql += "@numerosoglia,";
                sql += "@min,";
                sql += "@max,";
                sql += "@premio";
                sql += " )";
                sql += " ; ";
                sql += "insert into tabella_target_web_soglie(id_target,id_pista,id_tipologia_target,par1,par2,par3,par4,par5,soglia,min,max,premio";
                // INSERT ... SELECT writes one row per child group, using the child's id as
                // id_pista; with no children it inserts nothing.
                sql += ") select ";
                sql += "@id_target,";
                sql += "id,";
                sql += "@id_tipologia_target,";
                sql += "@p1,";
                sql += "@p2,";
                sql += "@p3,";
                sql += "@p4,";
                sql += "@p5,";
                sql += "@numerosoglia,";
                sql += "@min,";
                sql += "@max,";
                sql += "'0'";
                sql += " from gruppi_target where id_gruppo_padre=@id_pista;";
                comando.CommandText = sql;
                comando.Parameters.AddWithValue("@id_target", id_target);
                comando.Parameters.AddWithValue("@id_pista", id_pista);
                comando.Parameters.AddWithValue("@id_tipologia_target", id_tipologia_target);
                comando.Parameters.AddWithValue("@p1", p1);
                comando.Parameters.AddWithValue("@p2", p2);
                comando.Parameters.AddWithValue("@p3", p3);
                comando.Parameters.AddWithValue("@p4", p4);
                comando.Parameters.AddWithValue("@p5", p5);
                comando.Parameters.AddWithValue("@numerosoglia", numerosoglia);
                comando.Parameters.AddWithValue("@min", nuovo_min.ToString().Replace(",", "."));
                comando.Parameters.AddWithValue("@max", max.ToString().Replace(",", "."));
                // The fee is stored with a comma decimal separator, like in the update method.
                comando.Parameters.AddWithValue("@premio", compenso.Replace(".", ","));
                comando.ExecuteNonQuery();
                inserito = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return inserito;
        }

        /// <summary>
        /// Inserts one enabled-classification row for a target and azienda, holding the five
        /// parameter codes and their descriptions. When pdv is empty the pdv column is left out of
        /// the insert, so the table's default applies.
        /// </summary>
        public bool salva_classificazioni_attive_targetweb(string id_target, string azienda, string pdv, string descrizione_p1, string descrizione_p2, string descrizione_p3, string descrizione_p4, string descrizione_p5, string p1, string p2, string p3, string p4, string p5)
        {
            bool inserito = false;
            MySqlConnection connessione = null;
            string sql = "";
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand comando = connessione.CreateCommand();
                sql = "insert into tabella_targetweb_classificazioni_abilitate(id_target,azienda,";
                // The pdv column and its value are added together so the column and value lists
                // stay the same length.
                if (!pdv.Equals(""))
                {
                    sql += " pdv, ";
                }
                sql += " P1,P2,P3,P4,P5,descrizione_p1,descrizione_p2,descrizione_p3,descrizione_p4,descrizione_p5 ";
                sql += ") values (";
                sql += "@id_target,";
                sql += "@azienda,";
                if (!pdv.Equals(""))
                {
                    sql += "@pdv,";
                    comando.Parameters.AddWithValue("@pdv", pdv);
                }
                sql += "@p1,";
                sql += "@p2,";
                sql += "@p3,";
                sql += "@p4,";
                sql += "@p5,";
                sql += "@descrizione_p1,";
                sql += "@descrizione_p2,";
                sql += "@descrizione_p3,";
                sql += "@descrizione_p4,";
                sql += "@descrizione_p5";
                sql += " )";
                comando.CommandText = sql;
                comando.Parameters.AddWithValue("@id_target", id_target);
                comando.Parameters.AddWithValue("@azienda", azienda);
                comando.Parameters.AddWithValue("@p1", p1);
                comando.Parameters.AddWithValue("@p2", p2);
                comando.Parameters.AddWithValue("@p3", p3);
                comando.Parameters.AddWithValue("@p4", p4);
                comando.Parameters.AddWithValue("@p5", p5);
                comando.Parameters.AddWithValue("@descrizione_p1", descrizione_p1);
                comando.Parameters.AddWithValue("@descrizione_p2", descrizione_p2);
                comando.Parameters.AddWithValue("@descrizione_p3", descrizione_p3);
                comando.Parameters.AddWithValue("@descrizione_p4", descrizione_p4);
                comando.Parameters.AddWithValue("@descrizione_p5", descrizione_p5);
                comando.ExecuteNonQuery();
                inserito = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return inserito;
        }

        /// <summary>
        /// Deletes the enabled-classification rows of a target for azienda and, when pdv is not
        /// empty, only that pdv; with an empty pdv the rows for every pdv of that azienda and
        /// target are removed.
        /// </summary>
        public bool elimina_classificazioni_attive_targetweb(string id_target, string azienda, string pdv)
        {
            bool inserito = false;
            MySqlConnection connessione = null;
            string sql = "";
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand comando = connessione.CreateCommand();
                // The WHERE clause ends in "and", so the id_target condition appended below must
                // always close it.
                sql = "delete from tabella_targetweb_classificazioni_abilitate where azienda=@azienda and ";
                comando.Parameters.AddWithValue("@azienda", azienda);
                if (!pdv.Equals(""))
                {
                    sql += " pdv=@pdv and ";
                    comando.Parameters.AddWithValue("@pdv", pdv);
                }
                sql += " id_target=@id_target ";
                comando.Parameters.AddWithValue("@id_target", id_target);
                comando.CommandText = sql;
                comando.ExecuteNonQuery();
                inserito = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return inserito;
        }

        /// <summary>
        /// Lists web-target variants newest first; an empty id lists all, otherwise only that id,
        /// copied as text into a fixed five-column table.
        /// </summary>
        public DataTable get_varianti_perTipologiaTargetWeb(string id)
        {
            MySqlConnection connessione = null;
            DataTable t_varianti = new DataTable();
            t_varianti.Columns.Add("id");
            t_varianti.Columns.Add("variante");
            t_varianti.Columns.Add("tipo");
            t_varianti.Columns.Add("idoperatore");
            t_varianti.Columns.Add("id_tipologia_target");
            try
            {
                DataTable tabella_temporanea = new DataTable();
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "select * from tabella_targetweb_varianti";
                if (!id.Equals(""))
                    sql += " where id=@id";
                sql += " order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
                if (!id.Equals(""))
                    da.SelectCommand.Parameters.AddWithValue("@id", id);
                tabella_temporanea.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tabella_temporanea);
                da.Dispose();
                for (int i = 0; i < tabella_temporanea.Rows.Count; i++)
                {
                    DataRow dr = t_varianti.NewRow();
                    dr["id"] = tabella_temporanea.Rows[i]["id"].ToString();
                    dr["variante"] = tabella_temporanea.Rows[i]["variante"].ToString();
                    dr["tipo"] = tabella_temporanea.Rows[i]["tipo"].ToString();
                    dr["idoperatore"] = tabella_temporanea.Rows[i]["idoperatore"].ToString();
                    dr["id_tipologia_target"] = tabella_temporanea.Rows[i]["id_tipologia_target"].ToString();
                    t_varianti.Rows.Add(dr);
                }
                return t_varianti;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
        }

        /// <summary>
        /// Returns all threshold classifications whose id_tipologia_target equals the id_target
        /// argument.
        /// </summary>
        public DataTable dammi_classificazione_targetweb(string id_target)
        {
            MySqlConnection connessione = null;
            DataTable t_soglie = new DataTable();
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "select * from tabella_target_web_classificazione_soglie where id_tipologia_target=@id_target;";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);

                t_soglie.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(t_soglie);
                da.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return t_soglie;
        }
        /// <summary>
        /// Returns the enabled-classification rows for a target and azienda, narrowed to one pdv
        /// when pdv is not empty.
        /// </summary>
        public DataTable dammi_classificazioni_abilitate_targetWeb(string id_target, string azienda, string pdv)
        {
            MySqlConnection connessione = null;
            DataTable t_soglie = new DataTable();
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "select * from tabella_targetweb_classificazioni_abilitate where id_target=@id_target ";
                sql += " and azienda=@azienda ";
                if (!pdv.Equals(""))
                {
                    sql += " and pdv=@pdv ";
                }
                MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                da.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                if (!pdv.Equals(""))
                {
                    da.SelectCommand.Parameters.AddWithValue("@pdv", pdv);
                }

                t_soglie.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(t_soglie);
                da.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return t_soglie;
        }
        /// <summary>
        /// Lists web-target types that have rows in tabella_targetweb_abilitati; the inner join
        /// drops types with none, and a type with several such rows appears once per row with a
        /// different id_abilitazionetarget.
        /// </summary>
        public DataTable get_tipologieAbilitate()
        {
            MySqlConnection connessione = null;
            DataTable t_varianti = new DataTable();
            t_varianti.Columns.Add("id");
            t_varianti.Columns.Add("tipologia");
            t_varianti.Columns.Add("id_operatore");
            t_varianti.Columns.Add("id_abilitazionetarget");
            try
            {
                DataTable tabella_temporanea = new DataTable();
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "SELECT a.*,b.id as id_abilitazionetarget FROM tabella_targetweb_tipologie as a join tabella_targetweb_abilitati as b on a.id = b.id_tipologia_target";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
                tabella_temporanea.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tabella_temporanea);
                da.Dispose();
                for (int i = 0; i < tabella_temporanea.Rows.Count; i++)
                {
                    DataRow dr = t_varianti.NewRow();
                    dr["id"] = tabella_temporanea.Rows[i]["id"].ToString();
                    dr["tipologia"] = tabella_temporanea.Rows[i]["tipologia"].ToString();
                    dr["id_operatore"] = tabella_temporanea.Rows[i]["id_operatore"].ToString();
                    dr["id_abilitazionetarget"] = tabella_temporanea.Rows[i]["id_abilitazionetarget"].ToString();
                    t_varianti.Rows.Add(dr);
                }
                return t_varianti;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
        }
        /// <summary>
        /// Lists enabled variants joined with their definitions, newest first. id_variante is the
        /// variant id stored in the enabled table, while variante is the variant's own text from
        /// tabella_targetweb_varianti.
        /// </summary>
        public DataTable get_variantiAbilitate()
        {
            MySqlConnection connessione = null;
            DataTable t_varianti = new DataTable();
            t_varianti.Columns.Add("id");
            t_varianti.Columns.Add("azienda");
            t_varianti.Columns.Add("pdv");
            t_varianti.Columns.Add("id_variante");
            t_varianti.Columns.Add("variante");
            t_varianti.Columns.Add("tipo");
            t_varianti.Columns.Add("idoperatore");
            t_varianti.Columns.Add("id_tipologia_target");
            try
            {
                DataTable tabella_temporanea = new DataTable();
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                string sql = "SELECT a.id,a.azienda,a.pdv,a.variante as id_variante,b.variante,tipo,b.idoperatore,b.id_tipologia_target FROM tabella_targetweb_variantiabilitate as a join tabella_targetweb_varianti as b on a.variante=b.id  ";
                sql += " order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, connessione);
                tabella_temporanea.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tabella_temporanea);
                da.Dispose();
                for (int i = 0; i < tabella_temporanea.Rows.Count; i++)
                {
                    DataRow dr = t_varianti.NewRow();
                    dr["id"] = tabella_temporanea.Rows[i]["id"].ToString();
                    dr["azienda"] = tabella_temporanea.Rows[i]["azienda"].ToString();
                    dr["pdv"] = tabella_temporanea.Rows[i]["pdv"].ToString();
                    dr["id_variante"] = tabella_temporanea.Rows[i]["id_variante"].ToString();
                    dr["variante"] = tabella_temporanea.Rows[i]["variante"].ToString();
                    dr["tipo"] = tabella_temporanea.Rows[i]["tipo"].ToString();
                    dr["idoperatore"] = tabella_temporanea.Rows[i]["idoperatore"].ToString();
                    dr["id_tipologia_target"] = tabella_temporanea.Rows[i]["id_tipologia_target"].ToString();
                    t_varianti.Rows.Add(dr);
                }
                return t_varianti;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
        }
        #region abilita e disabilata in Tabella_targetweb_abilitati cioè tipo
        /// <summary>
        /// Enables a type by inserting its row or disables it by deleting all its rows, on the
        /// caller's connection, which is neither opened nor closed here. Returns true only when the
        /// statement changed at least one row, so disabling a type that was not enabled returns
        /// false.
        /// </summary>
        public bool salva_configurazione_targetWeb_TipoAbilitati_(string id_tipologia_target, bool abilitato, MySqlConnection connessione)
        {
            string sql = "";
            bool inserito = false;
            int esito = 0;
            try
            {
                MySqlCommand myCommand = connessione.CreateCommand();
                if (abilitato)
                    sql = "insert into tabella_targetweb_abilitati(id_tipologia_target) values (@id_tipologia_target);";
                else
                    sql = "delete from tabella_targetweb_abilitati where (id_tipologia_target=@id_tipologia_target);";
                myCommand.CommandText = sql;
                myCommand.Parameters.AddWithValue("@id_tipologia_target", id_tipologia_target);
                esito = myCommand.ExecuteNonQuery();
                if (esito != 0)
                {
                    inserito = true;
                }
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
            }
            return inserito;
        }
        #endregion
        #region abilita e disabilata in tabella_targetweb_variantiabilitate cioè variante
        /// <summary>
        /// Always deletes the existing row for this type, variant and pdv first, then inserts a
        /// fresh one when abilitato is true, so enabling twice leaves a single row. Runs on the
        /// caller's connection and leaves it open.
        /// </summary>
        public bool salva_configurazione_targetWeb_variantiAbilitate_(string azienda, string idpdv, string idvariante, string id_tipologia_target, bool abilitato, MySqlConnection connessione)
        {
            string sql = "";
            bool inserito = false;
            int esito = 0;
            try
            {

                MySqlCommand myCommand = connessione.CreateCommand();
                // azienda is not part of the delete filter, so a matching row is replaced even if
                // it was stored with a different azienda.
                sql = "delete from tabella_targetweb_variantiabilitate where (tipologia=@tipologia and variante=@variante and pdv=@pdv);";
                if (abilitato)
                    sql += "insert into tabella_targetweb_variantiabilitate(azienda,pdv,variante,tipologia) values (@azienda,@pdv,@variante,@tipologia)";
                myCommand.CommandText = sql;
                myCommand.Parameters.AddWithValue("@tipologia", id_tipologia_target);
                myCommand.Parameters.AddWithValue("@variante", idvariante);
                myCommand.Parameters.AddWithValue("@pdv", idpdv);
                myCommand.Parameters.AddWithValue("@azienda", azienda);
                // The result is true whenever the command reports any affected rows, so disabling
                // a variant that was never enabled returns false.
                esito = myCommand.ExecuteNonQuery();
                if (esito != 0)
                {
                    inserito = true;
                }
                myCommand.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
            }
            return inserito;
        }
        #endregion
    }
}
