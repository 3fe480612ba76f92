/*
 * Reads and updates sales targets kept in the "premi" table and their contribution items in
 * "contributo_premio", on the master database and on each shop's own database. Most methods open a
 * connection, fill a DataTable through a data adapter, close the connection and return the table.
 * Some methods then copy the rows into a fixed set of string columns for display, and others add
 * up sold quantities and amounts over one or more shops. Dates are given as text, parsed with
 * DateTime.Parse or Convert.ToDateTime, and compared in the SQL as yyyyMMdd. The methods that
 * handle duplicated targets read the associazione_target_duplicati table to map old contribution
 * ids to new ones.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace AlraLix
{
    public partial class target
    {
        /////////////////////////////////////////////////////////////////////////////////////////////
        ////////////////TARGET DUPLICATI - SERVIZI COLLEGATI
        /////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Cancello tabella associazione_target_duplicati poi prendo tutte le voci associo il vecchio id target con quello agganciato nella lista
        /// quindi inserisco nella tabella associazione_target_duplicati id_target_old/id_targetnew e successivamente aggiorno il valore 
        /// id_servizio_collegato nella tabella contributo_premio
        /// </summary>
        public void sostituisci_servizicollegati_targetduplicato(MySqlCommand command, string idtarget_vecchio,string idtargetnuovi)
        {
            // The rows are read for the id_Servizio_collegato and id columns. The associations are
            // loaded with an empty id, so the joined form with every old and new contribution pair
            // is used, not only the pairs for idtarget_vecchio.
            DataTable dt_voci=getVoci(idtargetnuovi, "");
            DataTable dt_associati=getAssociazioneTargetDuplicati("");
            //Aggiorno le voci di contributo del target agganciato
            foreach (DataRow d_row in dt_voci.Rows)
            {
                // A DBNull value becomes an empty string through ToString and is skipped like "0".
                string id_servizio=d_row["id_Servizio_collegato"] != null ? d_row["id_Servizio_collegato"].ToString() : "";
                // A "0" or empty value means the item links to no service, so no update is needed.
                if (!id_servizio.Equals("0") && !id_servizio.Equals(""))
                {
                    string id_voce=d_row["id"] != null ? d_row["id"].ToString() : "";
                    //Cerco l'id_servizio nella lista dei contributi duplicati
                    DataRow[] drs_associati=dt_associati.Select("id_contributo_old=" + id_servizio + " and id_premio_old=" + idtarget_vecchio + " and id_premio=" + idtargetnuovi);
                    if (drs_associati.Length > 0)
                    {
                        string id_contributo=drs_associati[0]["id_contributo"] != null ? drs_associati[0]["id_contributo"].ToString() : "";
                        // Every item of the new target that still points to the old service id is
                        // moved to the new contribution id. For example, an old service 12 paired
                        // with new contribution 40 changes every id_servizio_collegato=12 under
                        // idtargetnuovi into 40.
                        string query = "update contributo_premio set id_servizio_collegato=@id_contributo where id_servizio_collegato=@id_servizio and id_premio=@id_premio";
                        // The command comes from the caller and is reused on each pass, so it runs
                        // on the caller's connection and any transaction the caller opened. Its
                        // parameters must be cleared before they are added again.
                        command.CommandText = query;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@id_contributo", id_contributo);
                        command.Parameters.AddWithValue("@id_servizio", id_servizio);
                        command.Parameters.AddWithValue("@id_premio", idtargetnuovi);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Prendo l'associazione id contributo vecchio con id contributo nuovo dato presente nel target old
        /// </summary>
        public System.Data.DataTable getAssociazioneTargetDuplicati(string id_targ_old)
        {
            // On an error the empty catch leaves whatever was filled so far, possibly nothing, and
            // the method still returns the table.
            DataTable dt = new DataTable();
            MySqlConnection conn = null;
            conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
            try
            {
                string query = "";
                // A non-empty id returns only the plain association rows for that old target. An
                // empty id returns all pairs, with the group of the old and of the new
                // contribution added as idgruppo_old and idgruppo_new.
                if (!id_targ_old.Equals(""))
                    query = "select * from associazione_target_duplicati where id_premio_old=@id_premio_old";
                else
                {
                    query = "select a.*,c.idgruppo as idgruppo_new from (select a.*,c.idgruppo as idgruppo_old from associazione_target_duplicati ";
                    // These are inner joins, so a pair whose old or new contribution row is
                    // missing from contributo_premio is dropped from the result.
                    query += " as a join contributo_premio as c on a.id_contributo_old=c.id) as a join contributo_premio as c on ";
                    query += " a.id_contributo=c.id";
                }
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                // The parameter is added in both cases, but the joined query has no placeholder
                // for it.
                da.SelectCommand.Parameters.AddWithValue("@id_premio_old", id_targ_old);
                da.Fill(dt);
            }
            catch(Exception ex)
            {
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        public void carica_target_pv(string id_pv,string id_target)
        {
            // The shop is looked up by its code, and its ip and nomedb then choose which shop
            // database the target is read from.
            daticentri c = new daticentri(elenco_negozi_tutti);
            c.caricaMagazzinoPercodice(id_pv);
            try
            {
                MySqlConnection conn = new VellevikPcConnection.Connessione().connect_shop(c.ip, c.nomedb);
                string query = "select * from premi where id=@id";
                MySqlCommand command = conn.CreateCommand();
                command.CommandText = query;
                command.Parameters.AddWithValue("@id", id_target);
                // The query is by id, so at most one row is expected. If there are several, the
                // last row's values end up in the fields. If there is none, the fields keep their
                // earlier values.
                MySqlDataReader r = command.ExecuteReader();
                while(r.Read())
                {
                    giorni_lavorativi = Convert.IsDBNull(r["giorni_lavorativi"]) ? 0 : Convert.ToDouble(r["giorni_lavorativi"]);
                    // A DBNull value is not null, so it turns into an empty string and
                    // visualizzato becomes false. Only "SI", in any letter case, makes it true.
                    string visibile = r["visibile"] != null ? r["visibile"].ToString() : "";
                    visualizzato = visibile.Equals("SI",StringComparison.OrdinalIgnoreCase);
                    // The dates are stored in their ToString form, which depends on the current
                    // culture.
                    dal_target = r["data_dal"] != null ? r["data_dal"].ToString() : "";
                    al_target = r["data_al"] != null ? r["data_al"].ToString() : "";
                }
                r.Close();
                conn.Close();
            }
            catch(Exception ex)
            {
            }

        }
        public DataTable dammi_target(string data)
        {
            DataTable dt=new DataTable();
            MySqlConnection conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
            string query = "select * from premi where target=1 ";
            // The text date is parsed with the current culture and written unquoted as yyyyMMdd.
            // It keeps targets that start on or after that day and end on or after it. There is no
            // try block, so a bad date or a database error reaches the caller.
            if(!data.Equals(""))
                query+=" and data_dal>="+Convert.ToDateTime(data).ToString("yyyyMMdd")+" and  data_al>="+Convert.ToDateTime(data).ToString("yyyyMMdd");
            // The targets that end last come first, and equal end dates are ordered by title.
            query+=" order by data_al DESC,titolo ASC";
            MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
            da.Fill(dt);
            conn.Close();
            return dt;
        }
        public DataTable getTarget()
        {
            DataTable dt=new DataTable();
            MySqlConnection conn = null;
            conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
            try
            {
                // Every target row is returned with TITOLO repeated as "nome", newest id first.
                // Errors leave the table empty.
                string q = "select *,TITOLO as nome from premi where target=1 order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(q, conn);
                da.Fill(dt);
            }
            catch(Exception ex)
            {
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }
        public DataSet getTarget_3()
        {
            DataSet ds=new DataSet();
            DataTable dt = new DataTable();
            DataTable dtScaduti = new DataTable();
            DataTable dtProgrammati = new DataTable();
            DataTable dtAttivi = new DataTable();
            MySqlConnection conn  =null;
            conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
            try
            {
                // The left join keeps targets whose id_operatore matches no operator, with
                // operatore_telefonico set to NULL.
                string q = "select t.*,o.operatore as operatore_telefonico from (select *,TITOLO as nome from premi where target=1 order by id desc) as t left join tabella_operatoritelefonici as o on t.id_operatore=o.id";
                MySqlDataAdapter da = new MySqlDataAdapter(q, conn);
                da.Fill(dt);

                // Active today means data_dal <= today <= data_al, with today written as a quoted
                // yyyyMMdd string.
                q = "select t.*,o.operatore as operatore_telefonico from (select *,TITOLO as nome from premi where target=1 and (data_dal<='" + DateTime.Now.ToString("yyyyMMdd") + "' and data_al>='" + DateTime.Now.ToString("yyyyMMdd") + "') order by id desc) as t left join tabella_operatoritelefonici as o on t.id_operatore=o.id";
                MySqlDataAdapter da2 = new MySqlDataAdapter(q, conn);
                da2.Fill(dtAttivi);

                // This selects the targets outside today's range, those not yet started or already
                // ended, so it is the complement of the active set.
                q = "select t.*,o.operatore as operatore_telefonico from (select *,TITOLO as nome from premi where target=1 and (data_dal>'" + DateTime.Now.ToString("yyyyMMdd") + "' or data_al<'" + DateTime.Now.ToString("yyyyMMdd") + "' )order by id desc) as t left join tabella_operatoritelefonici as o on t.id_operatore=o.id";
                MySqlDataAdapter da3 = new MySqlDataAdapter(q, conn);
                da3.Fill(dtScaduti);

                // This set holds targets starting today or later together with those active today,
                // so it overlaps both the active table and the not-started part of the previous
                // table.
                q = "select t.*,o.operatore as operatore_telefonico from (select *,TITOLO as nome from premi where target=1 and ((data_dal>='" + DateTime.Now.ToString("yyyyMMdd") + "') or (data_dal<='" + DateTime.Now.ToString("yyyyMMdd") + "' and data_al>='" + DateTime.Now.ToString("yyyyMMdd") + "')) order by id desc) as t left join tabella_operatoritelefonici as o on t.id_operatore=o.id";
                MySqlDataAdapter da4 = new MySqlDataAdapter(q, conn);
                da4.Fill(dtProgrammati);
            }
            catch(Exception ex)
            {
            }
            finally
            {
                conn.Close();
            }
            // The tables are added even when a query failed and left them empty, so callers can
            // rely on positions: 0 all, 1 active, 2 outside today, 3 active or upcoming.
            ds.Tables.Add(dt);
            ds.Tables.Add(dtAttivi);
            ds.Tables.Add(dtScaduti);
            ds.Tables.Add(dtProgrammati);
            return ds;
        }

        public DataTable get_target_2()
        {
            MySqlConnection conn = null;
            System.Data.DataTable dgr = new System.Data.DataTable();
            // Every column is untyped, so each value is stored as the text produced by ToString.
            dgr.Columns.Add("id");
            dgr.Columns.Add("dal");
            dgr.Columns.Add("al");
            dgr.Columns.Add("dal_al");
            dgr.Columns.Add("codice_target");
            dgr.Columns.Add("titolo");
            dgr.Columns.Add("email");
            dgr.Columns.Add("homepage");
            dgr.Columns.Add("tipo_soglia");
            dgr.Columns.Add("destinatari_email");
            dgr.Columns.Add("visibile_pdv");
            dgr.Columns.Add("id_operatore");
            dgr.Columns.Add("id_premio_web");
            dgr.Columns.Add("versione_web");
            dgr.Columns.Add("soglie_fisse");
            dgr.Columns.Add("orario_email");
            dgr.Columns.Add("download_automatico");
            try
            {
                DataTable dt = new DataTable();
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                DateTime myDate = DateTime.Today;
                string dal = myDate.ToString("yyyyMMdd");
                string query = "select * from premi where target=1 ";
                query += " order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                // The invariant locale on the table affects comparisons and sorting inside the
                // DataTable, not the text the dates are turned into.
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
                // Each source row becomes one display row, in the query's newest-first order.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dgr.NewRow();
                    dr["id"] = dt.Rows[i]["id"].ToString();

                    string d_dal = dt.Rows[i]["data_dal"].ToString();
                    // The first ten characters of the culture-formatted date are kept, which is
                    // the date part when it has a two-digit day, a two-digit month and a
                    // four-digit year. A NULL date gives an empty string, so Substring throws and
                    // the whole call fails through the rethrow below.
                    d_dal = d_dal.Substring(0, 10);
                    dr["dal"] = d_dal;
                    string d_al = dt.Rows[i]["data_al"].ToString();
                    d_al = d_al.Substring(0, 10);
                    dr["al"] = d_al;
                    // The combined text has the form "Dal <start> Al <end>".
                    dr["dal_al"] = "Dal " + d_dal + " Al " + d_al;

                    dr["titolo"] = dt.Rows[i]["titolo"].ToString();
                    dr["tipo_soglia"] = dt.Rows[i]["tipo_soglia"].ToString();
                    dr["codice_target"] = dt.Rows[i]["codice_target"].ToString();
                    dr["email"] = dt.Rows[i]["email"].ToString();
                    dr["homepage"] = dt.Rows[i]["homepage"].ToString();
                    // download_automatico and orario_email exist only in this copy. The other two
                    // display builders leave them out.
                    dr["download_automatico"] = dt.Rows[i]["download_automatico"].ToString();
                    dr["destinatari_email"] = dt.Rows[i]["destinatari_email"].ToString();
                    dr["visibile_pdv"] = dt.Rows[i]["visibile_pdv"].ToString();
                    dr["id_operatore"] = dt.Rows[i]["id_operatore"].ToString();
                    dr["id_premio_web"] = dt.Rows[i]["id_premio_web"].ToString();
                    dr["versione_web"] = dt.Rows[i]["versione_web"].ToString();
                    dr["soglie_fisse"] = dt.Rows[i]["soglie_fisse"].ToString();
                    dr["orario_email"] = dt.Rows[i]["orario_email"].ToString();
                    dgr.Rows.Add(dr);
                }


            }
            catch (Exception ex)
            {
                // Errors are passed to the caller, unlike in the fill-only readers above, which
                // return an empty table.
                throw ex;
            }
            finally
            {
                conn.Close();

            }
            return dgr;
        }
        /// <summary>
        /// This builds the same display rows as get_target_2 from a table the caller already holds,
        /// without querying. The input must have every column read below, or the indexer throws.
        /// </summary>
        public DataTable dammi_dt_target_per_elenco(DataTable dt)
        {
           MySqlConnection conn = null;
            System.Data.DataTable dgr = new System.Data.DataTable();
            dgr.Columns.Add("id");
            dgr.Columns.Add("dal");
            dgr.Columns.Add("al");
            dgr.Columns.Add("dal_al");
            dgr.Columns.Add("codice_target");
            dgr.Columns.Add("titolo");
            dgr.Columns.Add("email");
            dgr.Columns.Add("homepage");
            dgr.Columns.Add("tipo_soglia");
            dgr.Columns.Add("destinatari_email");
            dgr.Columns.Add("visibile_pdv");
            dgr.Columns.Add("id_operatore");
            dgr.Columns.Add("id_premio_web");
            dgr.Columns.Add("versione_web");
            dgr.Columns.Add("soglie_fisse");
            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dgr.NewRow();
                    dr["id"] = dt.Rows[i]["id"].ToString();

                    string d_dal = dt.Rows[i]["data_dal"].ToString();
                    // The same ten-character cut applies as in get_target_2, so each date must be
                    // at least ten characters long.
                    d_dal = d_dal.Substring(0, 10);
                    dr["dal"] = d_dal;
                    string d_al = dt.Rows[i]["data_al"].ToString();
                    d_al = d_al.Substring(0, 10);
                    dr["al"] = d_al;
                    dr["dal_al"] = "Dal " + d_dal + " Al " + d_al;

                    dr["titolo"] = dt.Rows[i]["titolo"].ToString();
                    dr["tipo_soglia"] = dt.Rows[i]["tipo_soglia"].ToString();
                    dr["codice_target"] = dt.Rows[i]["codice_target"].ToString();
                    dr["email"] = dt.Rows[i]["email"].ToString();
                    dr["homepage"] = dt.Rows[i]["homepage"].ToString();
                    dr["destinatari_email"] = dt.Rows[i]["destinatari_email"].ToString();
                    dr["visibile_pdv"] = dt.Rows[i]["visibile_pdv"].ToString();
                    dr["id_operatore"] = dt.Rows[i]["id_operatore"].ToString();
                    dr["id_premio_web"] = dt.Rows[i]["id_premio_web"].ToString();
                    dr["versione_web"] = dt.Rows[i]["versione_web"].ToString();
                    dr["soglie_fisse"] = dt.Rows[i]["soglie_fisse"].ToString();
                    dgr.Rows.Add(dr);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
           
            return dgr;
        }



        public DataTable get_target_attivi()
        {
            MySqlConnection conn = null;
            System.Data.DataTable dgr = new System.Data.DataTable();
            dgr.Columns.Add("id");
            dgr.Columns.Add("dal");
            dgr.Columns.Add("al");
            dgr.Columns.Add("dal_al");
            dgr.Columns.Add("codice_target");
            dgr.Columns.Add("titolo");
            dgr.Columns.Add("email");
            dgr.Columns.Add("homepage");
            dgr.Columns.Add("tipo_soglia");
            dgr.Columns.Add("visibile_pdv");
            try
            {
                DataTable dt = new DataTable();
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                DateTime myDate = DateTime.Today;
                string dal = myDate.ToString("yyyyMMdd");
                string query = "select * from premi where target=1 ";
                // Today is written unquoted as a yyyyMMdd number, so only targets active today are
                // kept.
                query += "and (data_dal<=" + dal + " and data_al>=" + dal + ") order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
                // Only the id, dates, title, code, mail, homepage, threshold type and shop
                // visibility columns are copied for active targets.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dgr.NewRow();
                    dr["id"] = dt.Rows[i]["id"].ToString();

                    string d_dal = dt.Rows[i]["data_dal"].ToString();
                    d_dal = d_dal.Substring(0, 10);
                    dr["dal"] = d_dal;
                    string d_al = dt.Rows[i]["data_al"].ToString();
                    d_al = d_al.Substring(0, 10);
                    dr["al"] = d_al;
                    dr["dal_al"] = "Dal " + d_dal + " Al " + d_al;

                    dr["titolo"] = dt.Rows[i]["titolo"].ToString();
                    dr["tipo_soglia"] = dt.Rows[i]["tipo_soglia"].ToString();
                    dr["codice_target"] = dt.Rows[i]["codice_target"].ToString();
                    dr["email"] = dt.Rows[i]["email"].ToString();
                    dr["homepage"] = dt.Rows[i]["homepage"].ToString();
                    dr["visibile_pdv"] = dt.Rows[i]["visibile_pdv"].ToString();
                    dgr.Rows.Add(dr);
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
            return dgr;
        }

        public DataTable get_targets_duplicati_da_targetOld(string id_target_old)
        {
            MySqlConnection conn = null;
            DataTable dgr = new DataTable();
            dgr.Columns.Add("id");
            dgr.Columns.Add("dal");
            dgr.Columns.Add("al");
            dgr.Columns.Add("dal_al");
            dgr.Columns.Add("codice_target");
            dgr.Columns.Add("titolo");
            
            try
            {
                DataTable dt = new DataTable();
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                // The subquery picks the targets recorded as duplicates made from the given old
                // target in the association table.
                string query = "select * from premi where target=1 and id in (select id_premio from associazione_target_duplicati where id_premio_old=@id_premio_old)";
                query += " order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                da.SelectCommand.Parameters.AddWithValue("@id_premio_old", id_target_old);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
                // Only the id, the dates and the combined text, the title and the code are copied.
                // The dates are cut to ten characters as in the other builders.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dgr.NewRow();
                    dr["id"] = dt.Rows[i]["id"].ToString();

                    string d_dal = dt.Rows[i]["data_dal"].ToString();
                    d_dal = d_dal.Substring(0, 10);
                    dr["dal"] = d_dal;
                    string d_al = dt.Rows[i]["data_al"].ToString();
                    d_al = d_al.Substring(0, 10);
                    dr["al"] = d_al;
                    dr["dal_al"] = "Dal " + d_dal + " Al " + d_al;

                    dr["titolo"] = dt.Rows[i]["titolo"].ToString();
                    dr["codice_target"] = dt.Rows[i]["codice_target"].ToString();
                    dgr.Rows.Add(dr);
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
            return dgr;
        }

        public string getTotali(string idtarget,string idgruppo,string dal, string al, DataTable dtidcentri)
        {
            string totale="";
            MySqlConnection conn = null;
            conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
            try
            {

                // The unshown helper turns the chosen shop ids into rows whose "nomedb" column is
                // read. All shops are then queried through the single master connection by
                // prefixing each table with its database name.
                DataTable centri = new DB_Utility(ip_server, elenco_negozi_tutti).dammi_dati_centri_ByIdC(dtidcentri);
                double totale_contrib=0;
                double totbase=0;
                // The date parsing is inside the try, so an unreadable date makes the method
                // return an empty string.
                DateTime d_dal = DateTime.Parse(dal);
                DateTime d_al = DateTime.Parse(al);
                 int k = 0;
                for (int i = 0; i < centri.Rows.Count; i++)
                {
                    string nome_db = centri.Rows[i]["nomedb"].ToString();
                    // Only lines of CO documents that are not cancelled, dated between dal and al
                    // inclusive, with a non-empty sim and a contribution item in the requested
                    // group are counted. The group is always checked against the npuntocassa
                    // schema, not the shop's own one.
                    string query = "select sum(qta) as totale,sum(qta*b.prezzo) as base from " + nome_db + ".dettagli_carscar as a join " + nome_db + ".contributo_premio as b on a.id_sotto_premio=b.id  where a.id_premio=@idtarget and id_sotto_premio in(select id from npuntocassa.contributo_premio where idgruppo=@idgruppo) and codiceordine in(select id from " + nome_db + ".carscar where documento='CO' and annullato='NO' and (datadoc>='" + d_dal.ToString("yyyyMMdd") + "' and datadoc<='" + d_al.ToString("yyyyMMdd") + "')) and sim<>''";
                    MySqlCommand cmd=new MySqlCommand(query,conn);
                    cmd.Parameters.AddWithValue("@idtarget", idtarget);
                    cmd.Parameters.AddWithValue("@idgruppo", idgruppo);
                    MySqlDataReader dr_p = cmd.ExecuteReader();
                    // An aggregate without GROUP BY always returns exactly one row, so a single
                    // Read is enough. With no matching lines the sums are NULL and count as 0.
                    dr_p.Read();
                    totale_contrib += Convert.IsDBNull(dr_p["totale"]) ? 0 : Convert.ToDouble(dr_p["totale"]);
                    totbase += Convert.IsDBNull(dr_p["base"]) ? 0 : Convert.ToDouble(dr_p["base"]);
                    dr_p.Close();
                    
                    
                    

                }//for
                // The result is "quantity|amount". For example, 3 pieces at price 10 in one shop
                // and 2 at 10 in another give "5|50". It stays "" when any step fails.
                totale=totale_contrib.ToString()+"|"+totbase.ToString();
            }
            catch (Exception ex)
            {

            }
            finally
            {
                conn.Close();
            }

            return totale;
        }

        /// <summary>
        /// Unlike the string overload, this one returns only the amount and adds the soglia to each
        /// unit price. Its date parsing is outside the try, so a bad date reaches the caller.
        /// </summary>
        public double getTotali(string idtarget,string idgruppo ,string soglia,string dal, string al, DataTable dtidcentri)
        {
            double totale = 0;
            DateTime d_dal = DateTime.Parse(dal);
            DateTime d_al = DateTime.Parse(al);
            MySqlConnection conn = null;
            conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
            try
            {

                // This overload resolves the shops from elenco_negozi, while the string overload
                // uses elenco_negozi_tutti.
                DataTable centri = new DB_Utility(ip_server,elenco_negozi).dammi_dati_centri_ByIdC(dtidcentri);
                double totale_contrib = 0;
                double totbase = 0;
                int k = 0;
                for (int i = 0; i < centri.Rows.Count; i++)
                {
                    string nome_db = centri.Rows[i]["nomedb"].ToString();
                    // Only items with a positive price are counted, and each piece is valued at
                    // price plus soglia. For example, 3 pieces at price 10 with soglia 2 give 36.
                    string query = "select sum(qta) as totale,sum(qta*(b.prezzo+@soglia)) as base from " + nome_db + ".dettagli_carscar as a join " + nome_db + ".contributo_premio as b on a.id_sotto_premio=b.id  where b.prezzo>0 and a.id_premio=@idtarget and id_sotto_premio in(select id from npuntocassa.contributo_premio where idgruppo=@idgruppo) and codiceordine in(select id from " + nome_db + ".carscar where documento='CO' and annullato='NO' and (datadoc>='" + d_dal.ToString("yyyyMMdd") + "' and datadoc<='" + d_al.ToString("yyyyMMdd") + "')) and sim<>''";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    // The soglia is bound as text, so MySQL converts it to a number in the sum.
                    cmd.Parameters.AddWithValue("@soglia", soglia);
                    cmd.Parameters.AddWithValue("@idtarget", idtarget);
                    cmd.Parameters.AddWithValue("@idgruppo", idgruppo);
                    MySqlDataReader dr_p = cmd.ExecuteReader();
                    dr_p.Read();
                    totbase += Convert.IsDBNull(dr_p["base"]) ? 0 : Convert.ToDouble(dr_p["base"]);
                    dr_p.Close();





                }//for
                // A failure in a later shop leaves out that shop and every shop after it, while
                // the earlier ones stay in the total.
                totale = totbase;
            }
            catch (Exception ex)
            {

            }
            finally
            {
                conn.Close();
            }

            return totale;
        }

       

        public DataTable getElencoVoci(string idtarget, string idgruppo)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            try
            {
               
                
                conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                
                string query = "select id,titolo,prezzo,idgruppo,gruppo from contributo_premio where idgruppo=@idgruppo";
                // A group id of "0" selects all items of the target. Any other value selects the
                // whole group, whatever target the items belong to.
                if (idgruppo == "0")
                {
                    query = "select id,titolo,prezzo,idgruppo,gruppo from contributo_premio where id_premio=@idtarget";
                }
               
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                // Both parameters are always bound, even though each query uses only one of them.
                da.SelectCommand.Parameters.AddWithValue("@idgruppo", idgruppo);
                da.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
                dt.Locale = CultureInfo.InvariantCulture;
                
                da.Fill(dt);
                da.Dispose();
                
                
            }
            catch (Exception ex)
            {
                // The error text goes to standard error, and the table comes back empty.
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }

            return dt;
        }
      
        /// <summary>
        /// The method returns two tables. The first has one row per contribution item with its
        /// quantity in each shop, the total quantity, the unit price and the total amount. The
        /// second has a single row of grand totals. Shop j fills column "centro"+j in the first
        /// table and "centro2"+j in the second.
        /// </summary>
        public List<DataTable> getDettaglio2(string idtarget,string idgruppo, string dal, string al, DataTable centri)
        {
            DataTable dgr=new DataTable();
            DataTable dgr2=new DataTable();
            DataRow dr;
            DataRow dr2;
            DateTime d_dal = DateTime.Parse(dal);
            DateTime d_al = DateTime.Parse(al);

            dgr.Columns.Add("id_");
            dgr.Columns.Add("desc");
            dgr2.Columns.Add("id_2");
            dgr2.Columns.Add("desc2");

            DataTable dt_tutti_i_centri = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centri_ByIdC(centri);
            DataTable dt_contributi = getElencoVoci(idtarget, idgruppo);
            // The first table's totals are typed as Int32 and Double, so later reads and sums work
            // on numbers.
            dgr.Columns.Add("tot",Type.GetType("System.Int32"));
            dgr.Columns.Add("bas");
            dgr.Columns.Add("totbas", Type.GetType("System.Double"));
            dgr2.Columns.Add("tot2");
            dgr2.Columns.Add("bas2");
            dgr2.Columns.Add("totbas2");
            // The column for shop j is added before that shop's rows are written, so both tables
            // grow one column per shop. Because of this their column counts stay equal, which the
            // shared initialisation loop below depends on.
            for (int j = 0; j < dt_tutti_i_centri.Rows.Count; j++)
            {
                dgr.Columns.Add("centro" + j.ToString(),Type.GetType("System.Double"));
                dgr2.Columns.Add("centro2" + j.ToString());

                MySqlConnection local_conn = null;
                
                
                string query="";
                
                
                try
                {
                    // Each shop is read through its own connection. A failure there skips the rest
                    // of that shop, and its cells keep their earlier values, but the loop moves on
                    // to the next shop.
                    local_conn = new VellevikPcConnection.Connessione().connect_shop(dt_tutti_i_centri.Rows[j]["iplocal"].ToString(), dt_tutti_i_centri.Rows[j]["nomedb"].ToString());
                   
                    
                     for (int i = 0; i < dt_contributi.Rows.Count; i++)
                    {
                        string nome_contributo = dt_contributi.Rows[i]["titolo"].ToString();
                        string id_contributo = dt_contributi.Rows[i]["id"].ToString();
                        string prezzo_contributo = dt_contributi.Rows[i]["prezzo"].ToString();

                        DataTable dt = new DataTable();
                        // Sales are counted by contribution item only, with the same CO,
                        // not-cancelled, date-range and non-empty-sim rules as getTotali.
                        query = "select sum(qta) as totale from dettagli_carscar where id_sotto_premio=@id_sotto_premio and codiceordine in(select id from carscar where documento='CO' and annullato='NO' and (datadoc>='" + d_dal.ToString("yyyyMMdd") + "' and datadoc<='" + d_al.ToString("yyyyMMdd") + "')) and sim<>''";
                        MySqlDataAdapter da = new MySqlDataAdapter(query, local_conn);
                        da.SelectCommand.Parameters.AddWithValue("@id_sotto_premio", id_contributo.ToString());
                        dt.Locale = CultureInfo.InvariantCulture;
                        da.Fill(dt);
                        da.Dispose();
                        // Rows are created while the first shop is read. Later shops reuse row i,
                        // which relies on dt_contributi having the same order every time. The
                        // totals row of the second table is created only once.
                        if (!(dgr.Rows.Count > i))
                        {
                            dr = dgr.NewRow();
                            dr2 = dgr2.NewRow();

                            for (int k = 0; k < dgr.Columns.Count; k++)
                            {
                                dr[k] = "0";
                                dr2[k] = "0";
                            }
                            dgr.Rows.Add(dr);
                            if(dgr2.Rows.Count==0)
                            {
                                dgr2.Rows.Add(dr2);
                            }
                        }
                        DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                        dgr.Rows[i]["id_"] = id_contributo;
                        dgr.Rows[i]["desc"] = nome_contributo;
                        
                        if (dt.Rows.Count > 0)
                        {
                            string totale_acquisto="0";
                            string totale_acquisto2 = "0";
                            string prezzo="0";
                            string prezzo_totale="0";
                            try
                            {
                                totale_acquisto = dt.Rows[0]["totale"].ToString();
                                if (totale_acquisto.Equals("")) totale_acquisto = "0";
                                dgr.Rows[i]["centro" + j.ToString()] = totale_acquisto;
                                // A quantity that Int32.Parse cannot read jumps to the catch
                                // below, which writes 0 for this shop.
                                int tot_1 = Int32.Parse(totale_acquisto);

                                string tot = dgr.Rows[i]["tot"].ToString();
                                if (tot.Equals("")) tot = "0";

                                // tot carries the running quantity across shops, and totbas is
                                // recomputed from it with each shop. For example, at price 5, a
                                // quantity of 2 in shop 0 gives tot 2 and totbas 10, and then 3
                                // more in shop 1 give tot 5 and totbas 25.
                                int tot_2 = Int32.Parse(tot);
                                int tot3 = tot_1 + tot_2;
                                dgr.Rows[i]["tot"] = tot3;


                                if (prezzo_contributo.Equals("")) prezzo_contributo = "0";
                                double prezzo2 = Double.Parse(prezzo_contributo);
                                dgr.Rows[i]["bas"] = db.importo(prezzo2);
                                
                                double prezzo_totale2= tot3*prezzo2;
                                dgr.Rows[i]["totbas"] = prezzo_totale2;
                                // The grand totals are reset to zero at the first item of every
                                // shop. Because tot and totbas already hold running sums over
                                // shops, summing them again from zero at each shop means the last
                                // shop leaves the correct grand totals.
                                if(i==0)
                                {
                                    dgr2.Rows[0]["centro2"+j.ToString()]="0";
                                    dgr2.Rows[0]["tot2"]="0";
                                    dgr2.Rows[0]["totbas2"]="0";
                                }

                                totale_acquisto2 =dgr2.Rows[0]["centro2"+j.ToString()].ToString();
                                double prezzo10=Double.Parse(totale_acquisto2);

                                totale_acquisto =dgr.Rows[i]["centro"+j.ToString()].ToString();
                                double prezzo11=Double.Parse(totale_acquisto);
                                // The shop column of the totals row adds up this shop's quantities
                                // over all items.
                                dgr2.Rows[0]["centro2"+j.ToString()]=prezzo10+prezzo11;

                                totale_acquisto2 = dgr2.Rows[0]["tot2"].ToString();
                                prezzo10 = Double.Parse(totale_acquisto2);

                                totale_acquisto = dgr.Rows[i]["tot"].ToString();
                                prezzo11 = Double.Parse(totale_acquisto);
                                dgr2.Rows[0]["tot2"] = prezzo10 + prezzo11;

                                totale_acquisto2 = dgr2.Rows[0]["totbas2"].ToString();
                                prezzo10 = Double.Parse(totale_acquisto2);

                                totale_acquisto = dgr.Rows[i]["totbas"].ToString();
                                prezzo11 = Double.Parse(totale_acquisto);
                                // The total amount is stored through db.importo and parsed back
                                // with Double.Parse when the next item is added.
                                dgr2.Rows[0]["totbas2"] = db.importo(prezzo10 + prezzo11);

                            }
                            catch
                            {
                                totale_acquisto = "0";
                                dgr.Rows[i]["centro" + j.ToString()] = totale_acquisto;
                            }

                        }
                        else
                        {
                            // A shop with no result row gets 0 for this item.
                            dgr.Rows[i]["centro" + j.ToString()] = "0";

                        }
                        
                    }//for 2
                }
                catch
                {}
                finally
                {
                    if (local_conn != null) local_conn.Close();
                }
        }

             // The item table is always first in the list and the totals table second.
             List<DataTable> v=new List<DataTable>();
            v.Add(dgr);
             v.Add(dgr2);
             return v;
        }


        public DataTable getDettagliTarget(string negozio, string idtarget, string idpista, string dal, string al)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string query = "";
            DateTime d_dal = DateTime.Parse(dal);
            DateTime d_al = DateTime.Parse(al);
            try
            {
                // The dates are rewritten as yyyyMMdd numbers and placed unquoted in the query.
                dal = d_dal.ToString("yyyyMMdd");
                al = d_al.ToString("yyyyMMdd");

                // Each returned row is a sale line with code, time, document date and operator,
                // for one target and one contribution item, limited to CO documents that are not
                // cancelled and have a non-empty sim.
                query = "select codice,ora,datadoc,d.operatore as oper from carscar as c join dettagli_carscar as d on c.id=d.codiceordine where documento='CO' and annullato='NO' and sim<>'' and datadoc>=" + dal + " and datadoc<=" + al + " and id_premio=@idtarget and id_sotto_premio=@idpista ";
                // The shop is found by its name, and only its first matching row is used to open
                // the shop database.
                DataTable dt1 = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centroByNome(negozio);

                conn = new VellevikPcConnection.Connessione().connect_shop(dt1.Rows[0]["iplocal"].ToString(), dt1.Rows[0]["nomedb"].ToString());
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                da.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
                da.SelectCommand.Parameters.AddWithValue("@idpista", idpista);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception ex)
            {
                // Errors, including a shop name with no match, go to standard error and leave the
                // table empty. Only the date parsing above happens before the try, so an
                // unreadable date reaches the caller.
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                if (conn != null) conn.Close();
            }

            return dt;
        }

    }
}
