/*
 * Reads and rewrites MySQL tables for sales targets: targets in premi, their items in
 * contributo_premio, groups in gruppi_target with their thresholds, and article links in
 * articoli_premi. Activity reports run once per selected store, opening that store's database
 * through connect_shop and merging each store's rows into one table. Configuration reads and
 * updates go to the master database at ip_server. Each method that runs SQL creates its own
 * connection rather than sharing one across calls. The three update methods also pass their SQL
 * text to DB_Utility.scriviSqlInLocale.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using VodaPcConnection;

namespace AlraLix
{
    public partial class target
    {
        #region metodi

        /// <summary>
        /// Returns one row per operator per store with activity counts weighted by valenza and
        /// employee points, for target id_target and dates da to a. It can be narrowed to one group
        /// (pista), either the group itself or the children of a grouping, depending on that
        /// group's raggruppamento.
        /// </summary>
        public DataTable dammi_totali_pistetarget_operatoriconvalenza(string id_pista, string id_target, DataTable dtcentriselezionati, string da, string a)
        {
            // Both dates are reduced to yyyyMMdd text because they are placed unquoted in the SQL,
            // as eight-digit numbers compared with datadoc.
            da = Convert.ToDateTime(da).ToString("yyyyMMdd");
            a = Convert.ToDateTime(a).ToString("yyyyMMdd");
            DataTable dt_master = new DataTable();
            // Each selected row must carry numcodice; daticentri resolves it to the store's ip and
            // database name for connect_shop.
            foreach (DataRow rd in dtcentriselezionati.Rows)
                {
                    string  cod = rd["numcodice"]?.ToString() ?? "";
                    daticentri centro = new daticentri(elenco_negozi);
                    centro.caricaMagazzinoPercodice(cod);
                    DataTable dt = new DataTable();
                    MySqlConnection mconn = new Connessione().connect_shop(centro.ip, centro.nomedb);

                    // raggr stays 0 when no pista is given. Otherwise it takes raggruppamento from
                    // the pista's gruppi_target row: if several rows are read the last wins, and
                    // NULL counts as 0.
                    int raggr = 0;
                    string sql = "";
                    if (!id_pista.Equals(""))
                    {
                        raggr = 0;
                        sql = "select * from gruppi_target where id=@id_pista";
                        MySqlCommand cmd = mconn.CreateCommand();
                        cmd.CommandText = sql;
                        cmd.Parameters.AddWithValue("@id_pista", id_pista);
                        MySqlDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            raggr = System.Convert.IsDBNull(dr["raggruppamento"]) ? 0 : System.Convert.ToInt32(dr["raggruppamento"]);
                        }
                        dr.Close();
                    }
                    // The inner query sums qta per operator and sub-item from non-cancelled 'CO'
                    // documents. A per-store valenza from target_valenzaservizi overrides the
                    // item's valenza. Example: 3 units with item valenza 2 and no override give
                    // tot_attivita 3 and tot 6; with punti_dipendente 0.5, tot_punti is 1.5.
                    sql = "select idoperatore,sum(tot) as tot_attivita,sum(tot*ifnull(valenza_servizio,valenza))  as tot,sum(tot*punti_dipendente) as tot_punti,operatore from(select c.*,t.valenza as valenza_servizio from  (select d.*,c.idgruppo,c.valenza,c.punti_dipendente from (select c.*,Concat(o.nome,\" \",o.cognome) as operatore from (select c.idcentro,c.idOperatore,sum(qta) ";
                    sql += " as tot,d.id_sotto_premio from carscar as c join  dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.documento='CO' and c.annullato='NO'";
                    sql += " and c.datadoc>=" + da + " and c.datadoc<=" + a + " and d.id_premio=@id_target group by id_sotto_premio,idOperatore) as c join operatori as o on c.idOperatore=o.IDdip) as d join contributo_premio as c on d.id_sotto_premio=c.id)  as c left JOIN npuntocassa.target_valenzaservizi as t on c.id_sotto_premio=t.idcontributo and c.idcentro=t.idcentro) as d";
                    sql += " join gruppi_target as g on d.idgruppo=g.id ";
                    // A zero raggr matches rows whose own group is the pista; a non-zero raggr
                    // matches rows whose group has the pista as id_gruppo_padre.
                    if (!id_pista.Equals(""))
                    {
                        if (raggr == 0)
                            sql = sql + "where idgruppo=@id_pista group by operatore";
                        else
                            sql = sql + "where id_gruppo_padre=@id_pista group by operatore";
                    }
                    else
                        sql += " group by operatore";
                    MySqlDataAdapter dastt = new MySqlDataAdapter(sql,mconn);
                    dastt.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                    // @id_pista is bound even when no pista filter was added; the query then
                    // simply does not reference it.
                    dastt.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                    dastt.Fill(dt);
                    mconn.Close();
                    // The master table starts with no columns, so Merge takes the first store's
                    // schema and appends every store's rows. An operator active in two stores
                    // therefore appears in two rows.
                    dt_master.Merge(dt);
                }
            return dt_master;
        }

        /// <summary>
        /// Returns the individual activity lines (document, operator, quantity, IMEI, SIM, contact
        /// data, practice state) for target id_premio across the selected stores. It can be
        /// narrowed to one sub-item.
        /// </summary>
        public DataTable dammi_dett_target_operatori(string id_premio, string id_sottopremio, DataTable dtcentriselezionati, string da, string a)
        {
            DataTable dt_master = new DataTable();
            da = Convert.ToDateTime(da).ToString("yyyyMMdd");
            a = Convert.ToDateTime(a).ToString("yyyyMMdd");
           
                foreach (DataRow rd in dtcentriselezionati.Rows)
                {
                    string  cod = rd["numcodice"]?.ToString() ?? "";
                    daticentri centro = new daticentri(elenco_negozi);
                    centro.caricaMagazzinoPercodice(cod);
                    DataTable dt = new DataTable();
                    MySqlConnection mconn = new Connessione().connect_shop(centro.ip, centro.nomedb);
                    string sql = "select c.*,t.stato as stato_pratica from (select c.*,cont.nome,cont.cognome,cont.telefono,cont.cellulare,cont.email,cont.cf,cont.pi from (select d.*,p.nomecentro as puntovendita_dest  from (select d.stato_pratiche,d.clientepda,c.idcontatto,c.idcentro_contatto,c.id,c.idcentro,c.numerodoc,c.magazzino as puntovendita,c.idcentro_altropdv,idOperatore,c.Operatore,qta,imei,sim,ntelefono,fatturads,datadoc,id_sotto_premio,canone,canone_padre from dettagli_carscar as d join carscar as c on d.codiceordine=c.id and d.idcentro=c.idcentro where documento='CO' and annullato='NO' and id_premio=@id_premio";
                    // An empty id_sottopremio means every sub-item of the target is included.
                    if (!id_sottopremio.Equals(""))
                        sql = sql + " and id_sotto_premio=@id_sottopremio ";
                    // Unlike the totals method, the yyyyMMdd dates are quoted here and compared to
                    // datadoc as strings.
                    sql = sql + " and datadoc>='" + da + "' and datadoc<='" + a + "') as d";
                    // All three joins are LEFT JOINs, so an activity still appears when it has no
                    // other store, contact or state. Those columns are then NULL.
                    sql += " LEFT JOIN npuntocassa.daticentri as p on d.idcentro_altropdv=p.numcodice) as c LEFT JOIN npuntocassa.contatti as cont on c.idcontatto=cont.id and c.idcentro_contatto=cont.idcentro) as c left join target_stati_servizi as t on c.stato_pratiche=t.id";
                    MySqlDataAdapter dastt = new MySqlDataAdapter(sql,mconn);
                    dastt.SelectCommand.Parameters.AddWithValue("@id_premio", id_premio);
                    dastt.SelectCommand.Parameters.AddWithValue("@id_sottopremio", id_sottopremio);
                    dastt.Fill(dt);
                    mconn.Close();
                    dt_master.Merge(dt);
                }
            return dt_master;
        }

        /// <summary>
        /// Sums, for group id_pista, each service's weighted activity total times its value at
        /// threshold id_soglia. It records each service's share in totali_servizi_soglie. Threshold
        /// values come from dammi_soglie_servizi for the given company.
        /// </summary>
        public double dammi_totale_servizi_soglia(string id_pista, string id_soglia, DataTable totale_attivazioni, string azienda, ref DataTable totali_servizi_soglie)
        {
            double tot_rit = 0;
            
                DataTable dt = dammi_soglie_servizi(id_pista, azienda);
                //trovo gli id dei servizi associati alla soglia caricata
                if (totale_attivazioni.Rows.Count > 0)
                {
                    // id_pista, id_soglia and each id_sotto_premio are pasted unquoted into
                    // DataTable.Select expressions, so they must be non-empty numeric text.
                    DataRow[] r = totale_attivazioni.Select("idgruppo=" + id_pista);
                    for (int i=0;i<r.Length;i++)
                    {
                        Double totale = Convert.ToDouble(r[i]["totale"]);
                        Double valenza_tot = Convert.ToDouble(r[i]["valenza"]);
                        string id_sotto_premio = r[i]["id_sotto_premio"]?.ToString() ?? "";
                        // The total is weighted by valenza before the threshold value is applied.
                        // Example: totale 4 and valenza 1.5 give 6; a threshold value of 10 adds
                        // 60 to the result.
                        totale= totale * valenza_tot;
                        DataRow[] soglie_servizi = dt.Select("id_servizio=" + id_sotto_premio + " and id_soglia=" + id_soglia);
                        // Only the first matching threshold row is used. Services with no value
                        // for this threshold add nothing and get no row.
                        if (soglie_servizi.Length > 0)
                        {
                            Double valore_soglia_servizio = Convert.ToDouble(soglie_servizi[0]["valore"]);
                            tot_rit = tot_rit + (valore_soglia_servizio * totale);
                            // The caller's table must already have id_servizio and totale columns.
                            // Rows are appended to whatever it already holds.
                            DataRow row_id_servizio = totali_servizi_soglie.Rows.Add();
                            row_id_servizio["id_servizio"] = id_sotto_premio;
                            row_id_servizio["totale"] = valore_soglia_servizio * totale;
                        }
                    }
                }
            
            return tot_rit;
        }

        /// <summary>
        /// Lists every group of target idTarget with its thresholds, optionally limited to one
        /// company. It numbers the thresholds within each group in a numero_soglia column.
        /// </summary>
        public DataTable getSoglieGruppi_new(string idTarget,string azienda,bool gestione_con_gruppo)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = null;

            cn = new Connessione().connect_master(ip_server);
            // The empty catch swallows any query or numbering failure, so the caller gets an empty
            // or partly filled table instead of an exception.
            try
            {
                // Groups without a threshold still return one row through the LEFT JOIN.
                // id_soglia_new is then 0, min is 1, max is 9999 and premio is 0.
                string cmd = "select 0 as elaborato,a.*,ifnull(b.id,0) as id_soglia_new,IFNULL(min,1) as min,IFNULL(max,9999) as max,IFNULL(premio,0) as premio,premio_secondario,fte,b.idgruppo,b.gruppo,b.premio from gruppi_target as a left join ";
                cmd = cmd + "(select s.* from  soglie_target_new as s join gruppi_target as g on s.idgruppo=g.id where g.id_target=@idTarget ";
                // The value "Tutte" means every company: no azienda filter is added, though
                // @azienda is still bound below.
                if (!azienda.Equals("Tutte"))
                {
                    cmd = cmd + "and azienda=@azienda ";
                    cmd = cmd + " ) as b on a.id=b.idgruppo where id_target=@idTarget";
                    if (gestione_con_gruppo)
                        cmd += " order by a.gate desc,a.gruppo asc,raggruppamento desc,idgruppo asc,min asc";
                    else
                        cmd += " order by a.gate desc,a.gruppo,idgruppo,min asc";
                }
                else
                {
                    // With every company and no group handling, the rows are grouped by idgruppo
                    // instead of sorted, leaving one row per idgruppo value.
                    cmd = cmd + " ) as b on a.id=b.idgruppo where id_target=@idTarget";
                    if (gestione_con_gruppo)
                        cmd += " order by raggruppamento desc,idgruppo asc,min asc";
                    else
                        cmd += " group by idgruppo";
                }
                MySqlDataAdapter dast = new MySqlDataAdapter(cmd, cn);
                dast.SelectCommand.Parameters.AddWithValue("@idTarget", idTarget);
                dast.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                dast.Fill(dt);
                // numero_soglia counts rows in runs of equal group id and restarts at each change.
                // Example: ids 5, 5, 7 get 1, 2, 1. It relies on the ORDER BY keeping a group's
                // rows together.
                dt.Columns.Add("numero_soglia");
                int cont = 0;
                string old_id = "";
                foreach (DataRow row in dt.Rows)
                {
                    string id = row["id"]?.ToString() ?? "";
                    if (old_id.Equals("")) old_id = id;
                    if (!old_id.Equals(id))
                    {
                        cont = 0;
                        old_id = id;
                    }
                    cont++;
                    row["numero_soglia"] = cont;
                }
            }

            catch (Exception ex)
            {
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the target items (contributo_premio) with their article settings from
        /// articoli_premi, sorted by title. An empty argument means that filter is not applied.
        /// </summary>
        public DataTable getVoci(string idtarget, string idgruppo)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = null;

            cn = new Connessione().connect_master(ip_server);
            try
            {
                string cmd = "select c.punti,c.punti_dipendente,c.idgruppo,c.id_servizio_collegato,a.codice_articolo,c.valenza_compenso,c.peso_percentuale,a.documenti,c.canone,c.id_premio,c.id,c.titolo,c.valore,c.valenza,a.cliente_pda,a.imei,a.Fatturads,a.tel,a.sim,a.visibile_servizio,a.raccogli_Canone,a.gestione_stato,a.richiedi_sempre_dati,a.dropshipping ";
                // The LEFT JOIN matches article rows on both item id and target id. Items without
                // an article row still appear, with NULL article fields. WHERE 1=1 lets each
                // optional filter be appended with AND.
                cmd += " from contributo_premio as c left join articoli_premi as a on (c.id=a.id_contributo) and (c.id_premio=a.id_premio) where 1=1 ";
                if (!idtarget.Equals(""))
                    cmd = cmd + " and c.id_premio=@idtarget ";
                if (!idgruppo.Equals(""))
                    cmd = cmd + " and c.idgruppo=@idgruppo";
                cmd += " order by titolo ASC";
                MySqlDataAdapter dast = new MySqlDataAdapter(cmd, cn);
                // Both parameters are bound whether or not their filter was added.
                dast.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
                dast.SelectCommand.Parameters.AddWithValue("@idgruppo", idgruppo);
                dast.Fill(dt);
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the item's title followed by its gruppo in parentheses. A NULL from CONCAT
        /// becomes the empty string.
        /// </summary>
        public string getTitoloVoce(string idvoce)
        {
            string titolo = "";
            DataTable dt = new DataTable();
            MySqlConnection cn = null;

            cn = new Connessione().connect_master(ip_server);
            try
            {
                string cmd = "select Concat(titolo,' (',gruppo,')') as titolo from contributo_premio where id=@idvoce";
                MySqlCommand dast = new MySqlCommand(cmd, cn);
                dast.Parameters.AddWithValue("@idvoce", idvoce);
                MySqlDataReader dr = dast.ExecuteReader();
                dr.Read();
                titolo = System.Convert.IsDBNull(dr["titolo"]) ? "" : System.Convert.ToString(dr["titolo"]?.ToString() ?? "");
                dr.Close();
                cn.Close();
            }
            catch (Exception ex)
            {
                cn.Close();
            }
            return titolo;
        }

        /// <summary>
        /// Tells whether any contributo_premio item has exactly this title.
        /// </summary>
        public bool esiste_voceServizio_byTitolo(string titolo)
        {
            MySqlConnection conn = null;
            string query = "";
            bool rg = false;

            try
            {

                conn = new Connessione().connect_master(ip_server);
                query = "select * from contributo_premio where titolo=@titolo";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@titolo", titolo);
                MySqlDataReader dr = cmd.ExecuteReader();
                // Only the presence of a row matters; no column is read.
                if (dr.HasRows)
                {
                    rg = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed only when it is open.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return rg;
        }

        /// <summary>
        /// Finds the targets linked to promotion idPromo, with code, title and id.
        /// </summary>
        public DataTable get_CodTarget_ByidPromo(string idPromo)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = null;

            cn = new Connessione().connect_master(ip_server);
            try
            {
                // First half: targets whose codice_target equals an article code of the promotion,
                // limited to article rows whose id_premio_target is not '0'.
                string cmd = "select distinct a.codice,p.titolo,p.id from articoli_premi as a join premi as p on a.codice=p.codice_target where id_premio=@idPromo and (id_premio_target<>'0' )";
                // Second half: targets owning a gruppi_target group whose id appears as the code
                // of a type 'P' article row of the promotion. UNION removes rows repeated across
                // the two halves.
                cmd=cmd + "union select p.codice_target as codice,p.titolo,p.id from premi as p join (select id_target from gruppi_target as g join (select codice from articoli_premi where id_premio=@idPromo and tipo='P') as a on g.id=a.codice) as a on p.id=a.id_target";

                MySqlDataAdapter dast = new MySqlDataAdapter(cmd, cn);
                dast.SelectCommand.Parameters.AddWithValue("@idPromo", idPromo);
                dast.Fill(dt);
                cn.Close();
            }

            catch (Exception ex)
            {
                cn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the id of the target with this codice_target. Only the first row is read; a NULL
        /// id or any failure yields the empty string.
        /// </summary>
        public string get_idTarget_ByCodTarget(string Codtarget)
        {
            string idTarget = "";
            DataTable dt = new DataTable();
            MySqlConnection cn = null;

            cn = new Connessione().connect_master(ip_server);
            try
            {
                string cmd = "select id from premi where codice_target=@Codtarget";
                MySqlCommand dast = new MySqlCommand(cmd, cn);
                dast.Parameters.AddWithValue("@Codtarget", Codtarget);
                MySqlDataReader dr = dast.ExecuteReader();
                dr.Read();
                idTarget = System.Convert.IsDBNull(dr["id"]) ? "" : System.Convert.ToString(dr["id"]?.ToString() ?? "");
                dr.Close();
                cn.Close();
            }
            catch (Exception ex)
            {
                cn.Close();
            }
            return idTarget;
        }

        /// <summary>
        /// Lists the main (principale=1) targets attached to an article code, optionally only those
        /// flagged as targets. Nulls are mapped to empty strings in a fixed four-column table.
        /// </summary>
        public DataTable getPremi(string codiceArticolo , bool promo , bool premi,bool solo_target)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new Connessione().connect_master(ip_server);
            try
            {
                DateTime datao = DateTime.Now;
                string oggi = datao.ToString("yyyyMMdd");
                dt.Columns.Add("id");
                dt.Columns.Add("titolo");
                dt.Columns.Add("contributo");
                dt.Columns.Add("visibile");
                string cmd = "select distinct premi.id,titolo,contributo,visibile from premi inner join articoli_premi on premi.id=articoli_premi.id_premio where principale=1 and codice=@codiceArticolo";
                if (solo_target)
                    cmd += " and target=1";
                    // This condition is added in every case, not only when solo_target is set: a
                    // target must be in its date range today or have visibile='SI'.
                    cmd = cmd + " and ((data_dal<=" + oggi + " and data_al>=" + oggi + ") or visibile='SI') ";
                // Only when both flags are set is the list limited to targets that have at least
                // one contributo_premio item.
                if (promo && premi)
                {
                    cmd += " and premi.id in (select id_premio from contributo_premio)";
                }
                cmd += " order by titolo asc";
                MySqlCommand command = new MySqlCommand(cmd, cn);
                command.Parameters.AddWithValue("@codiceArticolo", codiceArticolo);
                MySqlDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    DataRow row = dt.NewRow();
                    row["id"] = System.Convert.IsDBNull(dr["id"]) ? "" : System.Convert.ToString(dr["id"]?.ToString() ?? "");
                    row["titolo"] = System.Convert.IsDBNull(dr["titolo"]) ? "" : System.Convert.ToString(dr["titolo"]?.ToString() ?? "");
                    row["contributo"] = System.Convert.IsDBNull(dr["contributo"]) ? "" : System.Convert.ToString(dr["contributo"]?.ToString() ?? "");
                    row["visibile"] = System.Convert.IsDBNull(dr["visibile"]) ? "" : System.Convert.ToString(dr["visibile"]?.ToString() ?? "");
                    dt.Rows.Add(row);
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the items of target id_premio that are linked to the given article code, with
        /// the IMEI, SIM, invoice and phone flags from articoli_premi.
        /// </summary>
        public DataTable getTargetMese(string id_premio, string codiceArticolo)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = null;

            cn = new Connessione().connect_master(ip_server);
            try
            {
                string cmd = " select cp.gruppo,cp.id_premio,cp.id,titolo,ap.imei,ap.sim,ap.Fatturads,ap.tel from contributo_premio  as  cp join articoli_premi as ap on cp.id=ap.id_contributo where codice=@codiceArticolo and cp.id_premio=@id_premio order by titolo asc";
                MySqlDataAdapter dast = new MySqlDataAdapter(cmd, cn);
                dast.SelectCommand.Parameters.AddWithValue("@codiceArticolo", codiceArticolo);
                dast.SelectCommand.Parameters.AddWithValue("@id_premio", id_premio);
                dast.Fill(dt);
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }

        
        /// <summary>
        /// Repoints the type 'P' article rows of promotion idpremio_p_nuovo from the old group code
        /// to the new one, and returns the number of rows changed.
        /// </summary>
        public int update_artPiste_target_duplicati(string id_gruppo_nuovo,string id_gruppo_vecchio,string idpremio_p_nuovo)
        {
            int result = 0;
            bool res = false;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            try
            {
                // The values are escaped and inlined rather than bound as parameters. The
                // resulting string is the same text handed to scriviSqlInLocale.
                string sql = "update articoli_premi set codice='" + MySqlHelper.EscapeString(id_gruppo_nuovo) + "' where id_premio='" + MySqlHelper.EscapeString(idpremio_p_nuovo) + "' and tipo='P' and codice='" + MySqlHelper.EscapeString(id_gruppo_vecchio) + "' ";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                result = cmd.ExecuteNonQuery();
                if (result != 0)
                {
                    res = true;
                }
                cmd.Dispose();
                // The SQL is passed on only when at least one row changed.
                if (res)
                {
                    DB_Utility db_u = new DB_Utility(ip_server,elenco_negozi_tutti);
                    db_u.scriviSqlInLocale(sql);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// For every article row of target id_premionuovo's items, copies the article's codice into
        /// the articoli_premi_salvadanai rows linked by id_artpremio.
        /// </summary>
        public void update_artpremisalvadanai_target_duplicati(string id_premionuovo)
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            MySqlCommand mc = conn.CreateCommand();
            string query = "update articoli_premi_salvadanai as a2 join (select a.id,a.codice from articoli_premi as a join contributo_premio as c on a.id_contributo=c.id where c.id_premio='" + MySqlHelper.EscapeString(id_premionuovo) + "') as a  ";
            query += " on a.id = a2.id_artpremio set a2.codice = a.codice";
            mc.CommandText = query;
            mc.ExecuteNonQuery();
            // Unlike the other updates, this statement is passed to scriviSqlInLocale whether or
            // not any row changed.
            new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(query);
            conn.Close();
        }

        /// <summary>
        /// Rewrites codice, id_premio_target and id_contributo_target on article rows of promotion
        /// idpremio_p_nuovo that still point to the old target and old item. Returns the number of
        /// rows changed.
        /// </summary>
        public int update_artPremi_target_duplicati(string codice_t_nuovo, string idpremio_t_nuovo, string idcontributo_t_nuovo, string idpremio_p_nuovo, string idpremio_t_old, string idcontributo_t_old, string codice_t_vecchio)
        {
            int result = 0;
            bool res = false;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "update articoli_premi set codice='" + MySqlHelper.EscapeString(codice_t_nuovo) + "',id_premio_target='" + MySqlHelper.EscapeString(idpremio_t_nuovo) + "',id_contributo_target='" + MySqlHelper.EscapeString(idcontributo_t_nuovo) + "' where id_premio='" + MySqlHelper.EscapeString(idpremio_p_nuovo) + "' and id_premio_target='" + MySqlHelper.EscapeString(idpremio_t_old) + "' and id_contributo_target='" + MySqlHelper.EscapeString(idcontributo_t_old) + "';";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                result = cmd.ExecuteNonQuery();
                if (result != 0)
                {
                    res = true;
                }
                cmd.Dispose();
                // The SQL is passed to scriviSqlInLocale only when at least one row changed.
                if (res)
                {
                    DB_Utility db_u = new DB_Utility(ip_server,elenco_negozi_tutti);
                    db_u.scriviSqlInLocale(sql);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Returns the threshold set for a group in the store whose nomecentro equals negozio. It
        /// returns 0 when there is no row or the value is NULL.
        /// </summary>
        public int dammi_soglia_negozio_gruppo(string negozio,string idgruppo)
        {
            int res = 0;
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            string query = "select soglia from soglie_target_negozio where idgruppo=@idgruppo and idnegozio in (select numcodice from daticentri where nomecentro=@negozio)";
            MySqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@idgruppo", idgruppo);
            cmd.Parameters.AddWithValue("@negozio", negozio);
            MySqlDataReader dr = cmd.ExecuteReader();
            // If several rows match, such as several stores sharing the name, the last one read
            // wins.
            while (dr.Read())
            {
                res = System.Convert.IsDBNull(dr["soglia"]) ? 0 : System.Convert.ToInt32(dr["soglia"]);
            }
            dr.Close();
            conn.Close();
            return res;
        }

        #endregion
    }
}
