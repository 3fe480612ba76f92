/*
 * Runs SQL for targets, groups, thresholds and service lines against a master MySQL database
 * reached through ip_server, and against per-shop databases whose address and name come from
 * elenco_negozi_tutti rows or a daticentri object. Each method opens its own connection through
 * Connessione, runs a command or fills a DataTable through an adapter, and closes the connection
 * after use. Several inputs are instance fields rather than arguments, so idpista, idsoglia,
 * idvoceServizio and similar must be set before those methods are called. Some writes pass their
 * exact SQL text on to DB_Utility. getSoglie can also insert rows through inserisci_Soglie, which
 * reads the instance fields it sets.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;
using VellevikPcConnection;

namespace AlraLix
{
    public partial class target
    {
        #region Cancella 

        /// <summary>
        /// Deletes the group whose id is in idpista in one three-statement batch. Child groups that
        /// named it in id_gruppo_padre are detached, the group row is deleted, and target_vincoli
        /// rows are deleted for thresholds found in soglie_target_new under this group; those
        /// threshold rows stay in place. ExecuteNonQuery returns the affected rows summed over the
        /// batch, so 2 detached children, 1 deleted group and 0 constraints give 3.
        /// </summary>
        public int cancella_gruppo()
        {
            MySqlConnection conn = null;
            bool qualcosaeliminato = false;
            int conta = 0;
            string sql = "";
            conn = new Connessione().connect_master(ip_server);
            try
            {
                // The finished text is also handed to scriviSqlInLocale, so the value is embedded
                // in it; a parameter placeholder would reach that call without its value.
                string idpista_sql = MySqlHelper.EscapeString(idpista);
                sql = "update gruppi_target set gruppo_padre='',id_gruppo_padre=0 where id_gruppo_padre='" + idpista_sql + "';";
                sql += "delete from gruppi_target where id='" + idpista_sql + "';";
                sql += "delete from target_vincoli where id_soglia in (select id from soglie_target_new where idgruppo='" + idpista_sql + "')"; ;
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                conta = cmd.ExecuteNonQuery();
                // Any non-zero total counts as a change, even one that comes only from the update
                // detaching children.
                if (conta != 0) { qualcosaeliminato = true; }

                cmd.Dispose();
                if (qualcosaeliminato)
                {
                    // The whole batch text is passed on with the shop list. A group id that
                    // matches nothing leaves conta at 0 and skips this call.
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally { conn.Close(); }
            // A result of 0 means no statement in the batch touched a row.
            return conta;
        }
        /// <summary>
        /// Deletes threshold idsoglia in one parameterized batch. The batch removes its row, its
        /// soglie_target_servizi rows, the service rows and rows of thresholds that point to it
        /// through id_soglia_raggruppamento, and its target_vincoli rows. Unlike the other deletes
        /// here, nothing is passed to DB_Utility.
        /// </summary>
        public int cancella_soglie()
        {
            MySqlConnection conn = null;
            bool qualcosaeliminato = false;
            int conta = 0;
            string sql = "";
            conn = new Connessione().connect_master(ip_server);
            try
            {
                sql = "delete from soglie_target_new where id=@idsoglia;";
                sql = sql + "delete from soglie_target_servizi where id_soglia=@idsoglia;";
                // This statement must run before the next one. It finds the dependent thresholds
                // through soglie_target_new, so if the two were swapped the subquery would find
                // nothing and those service rows would remain.
                sql = sql + "delete from soglie_target_servizi where id_soglia in (select id from soglie_target_new where id_soglia_raggruppamento=@idsoglia);";
                sql = sql + "delete from soglie_target_new where id_soglia_raggruppamento=@idsoglia;";
                sql += "delete from target_vincoli where id_soglia=@idsoglia";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // A single binding serves all five statements, because each uses the same
                // @idsoglia name.
                cmd.Parameters.AddWithValue("@idsoglia", idsoglia);


                conta = cmd.ExecuteNonQuery();
                if (conta != 0) { qualcosaeliminato = true; }

                cmd.Dispose();

               

            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally { conn.Close(); }
            return conta;
        }


        /// <summary>
        /// Deletes the contributo_premio row whose id is idvoceServizio. The id is converted to
        /// text and escaped into the statement so the same text can be passed to scriviSqlInLocale
        /// when a row was removed. Returns the number of deleted rows.
        /// </summary>
        public int cancella_voceServizio()
        {
            MySqlConnection conn = null;
            bool qualcosaeliminato = false;
            int conta = 0;
            string sql = "";
            conn = new Connessione().connect_master(ip_server);
            try
            {

                sql = "delete from contributo_premio where id='" + MySqlHelper.EscapeString(Convert.ToString(idvoceServizio)) + "'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                conta = cmd.ExecuteNonQuery();
                if (conta != 0) { qualcosaeliminato = true; }

                cmd.Dispose();
                if (qualcosaeliminato)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally { conn.Close(); }
            return conta;
        }

        /// <summary>
        /// Same pattern as cancella_voceServizio but keyed on the idgruppo column, so one call can
        /// delete many contributo_premio rows; the group id comes from the argument, not from a
        /// field.
        /// </summary>
        public int cancella_vociServizi_delGruppo(string idgruppo)
        {
            MySqlConnection conn = null;
            bool qualcosaeliminato = false;
            int conta = 0;
            string sql = "";
            conn = new Connessione().connect_master(ip_server);
            try
            {

                sql = "delete from contributo_premio where idgruppo='" + MySqlHelper.EscapeString(idgruppo) + "'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                conta = cmd.ExecuteNonQuery();
                if (conta != 0) { qualcosaeliminato = true; }

                cmd.Dispose();
                if (qualcosaeliminato)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally { conn.Close(); }
            return conta;
        }
        #endregion

        /// <summary>
        /// Searches every shop database listed in elenco_negozi_tutti for a dettagli_carscar row
        /// whose id_sotto_premio equals id_voce, and returns true at the first hit. With an empty
        /// shop list no connection is opened and the result is false.
        /// </summary>
        public bool esiste_vendita_servizio(string id_voce)
        {
            bool esiste = false;
            MySqlConnection conn1 = null;
            string sqlCarscar = "select * from dettagli_carscar where id_sotto_premio=@id_voce";
            for (int xy = 0; xy < elenco_negozi_tutti.Rows.Count; xy++)
            {
                // Each shop row must supply iplocal and nomedb columns.
                string ip = elenco_negozi_tutti.Rows[xy]["iplocal"].ToString(), dbase = elenco_negozi_tutti.Rows[xy]["nomedb"].ToString();
                // Each shop gets its own connection. The connection and reader opened here are
                // closed at the end of each iteration.
                conn1 = new Connessione().connect_shop(ip, dbase);
                MySqlCommand cmd1 = new MySqlCommand(sqlCarscar, conn1);
                cmd1.Parameters.AddWithValue("@id_voce", id_voce);

                MySqlDataReader rsserv1 = cmd1.ExecuteReader();

                if (rsserv1.HasRows)
                {
                    //E' STATO VENDUTO AL CLIENTE
                    esiste = true;
                    // Setting the counter to Rows.Count stops the loop after this iteration, so
                    // the matching shop's reader and connection are still closed below. With 5
                    // shops and a hit in the second, xy becomes 5, the closes run, xy++ gives 6
                    // and the loop test fails.
                    xy = elenco_negozi_tutti.Rows.Count;
                }
                rsserv1.Close();
                conn1.Close();
            }
            return esiste;





        }

        /// <summary>
        /// Returns pairs of titles. Each PREMI row whose id appears as ID_PREMIO in articoli_premi
        /// is joined to each contributo_premio row whose id appears as id_contributo there, matched
        /// on contributo_premio.id_premio. The arguments must not be null, because Equals is called
        /// on them.
        /// </summary>
        public DataTable get_Promo_Sottopromo_target(string idP_target, string idSP_target)
        {
            DataTable tab_promo_servizio = new DataTable();
            tab_promo_servizio.Columns.Add("promo");
            tab_promo_servizio.Columns.Add("sottopromo");
            MySqlConnection conn = null;
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);

                sql = "select a.titolo as promo, b.titolo as sottopromo from ";
                sql += " (SELECT * FROM PREMI WHERE ID IN (select ID_PREMIO from articoli_premi where 1=1";
                // A filter is added only for a non-empty argument, so an empty string leaves that
                // side unrestricted. The leading 1=1 lets each filter begin with "and".
                if (!idP_target.Equals("")) sql = sql + " and id_premio_target=@idP_target ";
                sql += ")) as a JOIN ";
                sql += " (SELECT * FROM contributo_premio WHERE ID IN (select id_contributo from articoli_premi where 1=1";
                if (!idSP_target.Equals("")) sql = sql + " and id_contributo_target=@idSP_target ";
                sql += ")) as b  on a.id=b.id_premio ";


                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // Both values are always bound, even when their placeholder was left out of the
                // text.
                cmd.Parameters.AddWithValue("@idP_target", idP_target);
                cmd.Parameters.AddWithValue("@idSP_target", idSP_target);

                MySqlDataReader dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        DataRow dr_riga = tab_promo_servizio.NewRow();
                        // DBNull values become empty strings. Rows are appended at the end, so
                        // they keep the reader's order.
                        dr_riga["promo"] = (Convert.IsDBNull(dr["promo"]) ? "" : Convert.ToString(dr["promo"]?.ToString() ?? ""));
                        dr_riga["sottopromo"] = (Convert.IsDBNull(dr["sottopromo"]) ? "" : Convert.ToString(dr["sottopromo"]?.ToString() ?? ""));
                        tab_promo_servizio.Rows.InsertAt(dr_riga, tab_promo_servizio.Rows.Count);
                    }
                    dr.Close();
                }


            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally { conn.Close(); }
            return tab_promo_servizio;
        }


        /// <summary>
        /// Reads titolo and gruppo of contributo_premio rows matching both id_premio and id,
        /// returned as columns servizio and pista. Unlike get_Promo_Sottopromo_target, both filters
        /// are always applied.
        /// </summary>
        public DataTable get_servizio_target(string idP_target, string idSP_target)
        {
            DataTable servizio_target = new DataTable();
            servizio_target.Columns.Add("servizio");
            servizio_target.Columns.Add("pista");
            MySqlConnection conn = null;
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                sql = "select titolo as servizio, gruppo as pista from contributo_premio where id_premio=@idP_target and id=@idSP_target";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@idP_target", idP_target);
                cmd.Parameters.AddWithValue("@idSP_target", idSP_target);

                MySqlDataReader dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        DataRow dr_riga = servizio_target.NewRow();
                        dr_riga["servizio"] = (Convert.IsDBNull(dr["servizio"]) ? "" : Convert.ToString(dr["servizio"]?.ToString() ?? ""));
                        dr_riga["pista"] = (Convert.IsDBNull(dr["pista"]) ? "" : Convert.ToString(dr["pista"]?.ToString() ?? ""));
                        servizio_target.Rows.InsertAt(dr_riga, servizio_target.Rows.Count);
                    }
                    dr.Close();
                }


            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally { conn.Close(); }
            return servizio_target;
        }

        /// <summary>
        /// Returns true when any articoli_premi row matches the non-empty filters. With both
        /// arguments empty, any row in the table is enough. The arguments must not be null.
        /// </summary>
        public bool esiste_promo_con_servizio(string id_voce, string id_target)
        {
            bool esiste = false;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            string sql = "select * from articoli_premi where 1=1";
            if (!id_voce.Equals("")) sql = sql + " and id_contributo_target=@id_voce";
            if (!id_target.Equals("")) sql = sql + " and id_premio_target=@id_target";
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@id_voce", id_voce);
            cmd.Parameters.AddWithValue("@id_target", id_target);

            MySqlDataReader dr = cmd.ExecuteReader();
            if (dr.HasRows) esiste = true;
            dr.Close();
            conn.Close();
            return esiste;
        }

        #region Getter
        /// <summary>
        /// Lists groups with raggruppamento=0 together with the titolo of their premi row, sorted
        /// by title then group id. The inner join drops groups without a matching premi row.
        /// Exceptions are caught and ignored, so a failed query returns an empty table, the same as
        /// no data.
        /// </summary>
        public DataTable getGruppi_contarget()
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;

            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "select p.titolo,g.* from gruppi_target as g  join premi as p on g.id_target=p.id where raggruppamento=0 ";
                sql = sql + " order by p.titolo,g.id asc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);

            }
            catch (Exception ex)
            {
            }
            finally { conn.Close(); }
            return dt;
        }
        /// <summary>
        /// Lists groups of the given target first (id_sec 1) and all other groups after them
        /// (id_sec 2), each with descr built as gruppo, a dash and the target title. The outer
        /// ORDER BY sets the final order. For example, groups 7 and 3 of the given target come
        /// first, as 7 then 3, ahead of every other group.
        /// </summary>
        public DataTable getGruppi_contarget(string id_target)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;

            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "select * from ((SELECT  1 as id_sec,g.*,concat(g.gruppo,' - ',p.titolo) as descr from gruppi_target as g join premi as p on g.id_target=p.id where p.id=@id_target order by gruppo asc) ";
                sql = sql + " union (SELECT  2 as id_sec,g.*, concat(g.gruppo, ' - ', p.titolo) as descr from gruppi_target as g join premi as p on g.id_target = p.id where p.id <> @id_target order by p.id desc, g.gruppo asc)) as tutto order by id_sec asc, id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                da.Fill(dt);

            }
            catch (Exception ex)
            {
            }
            finally { conn.Close(); }
            return dt;
        }
        /// <summary>
        /// Lists the groups of idtarget sorted by gruppo. When visualizza_raggruppamento is false,
        /// rows with a raggruppamento other than 0 are left out. Errors give an empty table.
        /// </summary>
        public DataTable getGruppi(string idtarget,bool visualizza_raggruppamento)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;

            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "select * from gruppi_target as g  where id_target=@idtarget ";
                if (!visualizza_raggruppamento) sql += " and raggruppamento=0 ";
                sql += " order by gruppo asc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
                da.Fill(dt);

            }
            catch (Exception ex)
            {
            }
            finally { conn.Close(); }
            return dt;
        }

        /// <summary>
        /// Returns id and gruppo of the groups whose id_pistacollegata equals id. Errors give an
        /// empty table.
        /// </summary>
        public DataTable getGruppiCollegati_aPista(string id)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;

            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "select id,gruppo from gruppi_target where id_pistacollegata=@id";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@id", id);
                da.Fill(dt);

            }
            catch (Exception ex)
            {
            }
            finally { conn.Close(); }
            return dt;
        }

        /// <summary>
        /// A group is included when either avanzamento_visibile or avanzamenti_tutti_visibile is
        /// '1'; only groups of idtarget are read, sorted by gruppo.
        /// </summary>
        public DataTable getGruppi_avanzamento_target(string idtarget) //stampo solo le piste abilitate
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;

            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "select * from gruppi_target where (avanzamento_visibile='1' or avanzamenti_tutti_visibile='1')";
                sql = sql + "  and id_target=@idtarget order by gruppo asc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
                da.Fill(dt);

            }
            catch (Exception ex)
            {
            }
            finally { conn.Close(); }
            return dt;
        }
        /// <summary>
        /// Returns the gruppi_target row with id idgru. The table is empty when no row matches or
        /// when the query fails.
        /// </summary>
        public DataTable getGruppo(string idgru)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;

            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "select * from gruppi_target where id=@idgru";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@idgru", idgru);
                da.Fill(dt);

            }
            catch (Exception ex)
            {
            }
            finally { conn.Close(); }
            return dt;
        }
        /// <summary>
        /// Reads the same rows as getGruppi with visualizza_raggruppamento true. Errors are caught
        /// and the table is returned empty.
        /// </summary>
        public DataTable dammi_gruppitarget(string id_target)
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection con = new Connessione().connect_master(ip_server);
                string sql = "select * from gruppi_target where id_target=@id_target order by gruppo ASC";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                da.Fill(dt);
                con.Close();
            }
            catch (Exception ex) { }
            return dt;
        }
        #endregion
        #region Operazioni su soglie pdv
        /// <summary>
        /// Replaces the threshold of one group and shop pair. The existing row for the pair is
        /// deleted, then one row is inserted, so repeated calls leave a single row instead of
        /// duplicates. The change is not passed to DB_Utility.
        /// </summary>
        public void aggiorna_soglia_negozio(string idpista, string idnegozio, decimal soglia, int sogliesuvalenza)
        {
            MySqlConnection connessione_galrotro_master = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = connessione_galrotro_master.CreateCommand();
            string sql = "delete from soglie_target_negozio where idgruppo=@idpista and idnegozio=@idnegozio;";
            sql = sql + "insert into soglie_target_negozio(idgruppo,idnegozio,soglia,soglieSuvalenza) value(@idpista,@idnegozio,@soglia,@sogliesuvalenza)";
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@idpista", idpista);
            cmd.Parameters.AddWithValue("@idnegozio", idnegozio);
            cmd.Parameters.AddWithValue("@soglia", soglia);
            cmd.Parameters.AddWithValue("@sogliesuvalenza", sogliesuvalenza);
            cmd.ExecuteNonQuery();
            connessione_galrotro_master.Close();

        }
        /// <summary>
        /// With a non-empty idgruppo, returns that group's shop thresholds with nomecentro and
        /// azienda from daticentri. With an empty idgruppo, it returns the thresholds of every
        /// group of id_target, with the group name as pista. Shops missing from daticentri are
        /// dropped by the inner join. Errors reach the caller.
        /// </summary>
        public DataTable dammi_soglie_negozi(string idgruppo, string id_target)
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection con = new Connessione().connect_master(ip_server);
                string sql = "";
                if (!idgruppo.Equals(""))
                    sql = "select s.*,d.nomecentro,d.azienda from soglie_target_negozio as s join daticentri as d on s.idnegozio=d.numcodice where idgruppo=@idgruppo";
                else
                    sql = "select g.gruppo as pista,p.* from (select * from gruppi_target where id_target=@id_target) as g join " +
                        " (select s.*,d.nomecentro,d.azienda from soglie_target_negozio as s join daticentri as d on s.idnegozio=d.numcodice) as p on g.id=p.idgruppo";

                MySqlDataAdapter da = new MySqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@idgruppo", idgruppo);
                da.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                da.Fill(dt);
                con.Close();
            }
            catch (Exception ex) { throw ex; }
            return dt;
        }
        #endregion

        /// <summary>
        /// Returns the threshold rows of group idgru. With raggruppamento false, it reads
        /// soglie_target_new directly, narrowed to azienda when that is non-empty. With
        /// raggruppamento true, the min and max bands come from the thresholds of group
        /// id_gruppo_padre. An empty result in that mode makes the method insert rows before
        /// reading again, so one call can both write and read.
        /// </summary>
        public DataTable getSoglie(string idgru, string pista_selezionata, string azienda, bool raggruppamento, string id_gruppo_padre)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;

            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "";
                if (!raggruppamento)
                {
                    sql = "select * from soglie_target_new where idgruppo=@idgru ";
                    if (!azienda.Equals(""))
                    {
                        sql = sql + "and azienda=@azienda ";
                        sql += " order by min asc";
                    }
                    else
                    {
                        sql += " order by azienda,min asc";
                    }
                }
                else
                {
                    // s1 is the group's own row and supplies premio, premio_secondario and fte. s2
                    // is the parent threshold named by id_soglia_raggruppamento and supplies min
                    // and max, so changing a parent band changes what each linked group shows.
                    sql = "select s1.azienda,s1.id,s1.idgruppo,s1.gruppo,s2.min,s2.max,s1.premio,s1.id_soglia_raggruppamento,s1.premio_secondario,s1.fte from soglie_target_new as s1 " +
                        " join soglie_target_new as s2 on s1.id_soglia_raggruppamento=s2.id where s1.idgruppo=@idgru ";
                    if (!azienda.Equals(""))
                    {
                        sql = sql + " and s1.azienda=@azienda ";
                    }

                    // This half of the union lists parent thresholds that no idgru row references
                    // yet, as placeholder rows with id 0, premio 0, idgruppo set to idgru and the
                    // parent id in id_soglia_raggruppamento. For example, if the parent has
                    // thresholds 10, 11 and 12 and idgru links 10 and 12, the result holds two
                    // real rows and one placeholder for 11.
                    sql = sql + " union select azienda,0 as id,CAST(@idgru AS SIGNED) as idgruppo,\"\",min,max,0 as premio ,id as id_soglia_raggruppamento,0 as premio_secondario,0 as fte from soglie_target_new where idgruppo=@id_gruppo_padre";
                    if (!azienda.Equals(""))
                    {
                        sql = sql + " and azienda=@azienda ";
                    }
                    sql = sql + " and id not in (select id_soglia_raggruppamento from soglie_target_new where idgruppo=@idgru) ";
                    if (!azienda.Equals(""))
                    {
                        sql += " order by min asc";
                    }
                    else
                    {
                        sql += " order by azienda,min asc";
                    }
                }
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@idgru", idgru);
                da.SelectCommand.Parameters.AddWithValue("@id_gruppo_padre", id_gruppo_padre);
                da.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                da.Fill(dt);
                // This fallback runs only in raggruppamento mode when the union returned no rows.
                if (raggruppamento && dt.Rows.Count == 0)
                {
                    //non ci sono dati con questo gruppo:
                    dt = new DataTable();
                    // Reads the parent's thresholds, filtered by azienda when one is given, and
                    // turns each into a candidate row for idgru.
                    sql = "select CAST(@idgru AS SIGNED) as idgruppo,min,max,0 as premio ,id as id_soglia_raggruppamento,0 as premio_secondario from soglie_target_new where idgruppo=@id_gruppo_padre ";
                    if (!azienda.Equals(""))
                    {
                        sql = sql + " and azienda=@azienda";
                    }
                    da = new MySqlDataAdapter(sql, conn);
                    da.SelectCommand.Parameters.AddWithValue("@idgru", idgru);
                    da.SelectCommand.Parameters.AddWithValue("@id_gruppo_padre", id_gruppo_padre);
                    da.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // inserisci_Soglie takes its input from instance fields, so all of these
                        // must be set before each call. They overwrite azienda, idpista,
                        // titolo_pista, sogliaMin, sogliaMax, premio and id_soglia_raggruppamento
                        // on this object, and the values remain after getSoglie returns.
                        this.azienda = azienda;
                        idpista = idgru;
                        titolo_pista = pista_selezionata;
                        sogliaMin = Convert.ToString(dr["min"]);
                        sogliaMax = Convert.ToString(dr["max"]);
                        premio = "0";
                        id_soglia_raggruppamento = Convert.ToString(dr["id_Soglia_raggruppamento"]);
                        inserisci_Soglie();
                    }
                    // Reads idgru's own rows again, joined to their parent bands. This query has
                    // no azienda or fte column, so the table from this path has fewer columns than
                    // the one from the union path.
                    sql = "select s1.id,s1.idgruppo,s1.gruppo,s2.min,s2.max,s1.premio,s1.id_soglia_raggruppamento,s1.premio_secondario from soglie_target_new as s1 " +
                                  " join soglie_target_new as s2 on s1.id_soglia_raggruppamento=s2.id where s1.idgruppo=@idgru ";
                    if (!azienda.Equals(""))
                    {
                        sql = sql + " and s1.azienda=@azienda";
                        sql += " order by min asc";
                    }
                    else
                    {
                        sql += " order by s1.azienda,s2.min asc";
                    }
                    dt = new DataTable();
                    da = new MySqlDataAdapter(sql, conn);
                    da.SelectCommand.Parameters.AddWithValue("@idgru", idgru);
                    da.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                    da.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally { conn.Close(); }
            return dt;
        }

        #region giorni lavorati
        /// <summary>
        /// Returns every contributo_premio row whose id_premio column equals the id_pista argument.
        /// Errors reach the caller.
        /// </summary>
        public DataTable dammi_contributi_target(string id_pista)
        {
            MySqlConnection con = new Connessione().connect_master(ip_server);
            DataTable dt = new DataTable();
            try
            {
                string sql = "select * from contributo_premio where id_premio=@id_pista";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                da.Fill(dt);
                con.Close();
            }
            catch (Exception ex) { throw; }
            return dt;
        }

        /// <summary>
        /// Returns contributo_premio rows of id_pista, narrowed to idgruppo when id_gruppo is
        /// non-empty. Each row is joined to its group, and gruppo_padre holds the parent group's
        /// name, or the row's own gruppo when the group has no parent. Rows whose idgruppo has no
        /// gruppi_target row are dropped.
        /// </summary>
        public DataTable dammi_contributi_pista(string id_pista, string id_gruppo)
        {
            MySqlConnection con = new Connessione().connect_master(ip_server);
            DataTable dt = new DataTable();
            try
            {
                string sql = "select c.*,IFNULL(g.gruppo,c.gruppo) as gruppo_padre from " +
                    " (select c.*,g.id_gruppo_padre from " +
                    " (select * from contributo_premio where id_premio=@id_pista";
                if (!id_gruppo.Equals("")) sql = sql + " and idgruppo=@id_gruppo";
                sql += " order by gruppo asc) as c join gruppi_target as g on c.idgruppo=g.id) as c " +
                    " left join gruppi_target as g on c.id_gruppo_padre = g.id";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                da.SelectCommand.Parameters.AddWithValue("@id_gruppo", id_gruppo);
                da.Fill(dt);
                // When nothing matched, id_gruppo is treated as a parent instead. For example, if
                // parent 5 has child groups 8 and 9 and no rows of its own, the second query
                // returns the rows of 8 and 9 for this id_pista.
                if (dt.Rows.Count == 0)
                {
                    sql = "select c.*,IFNULL(g.gruppo,c.gruppo) as gruppo_padre from " +
                    " (select c.*,g.id_gruppo_padre from " +
                    " (select * from contributo_premio where id_premio=@id_pista" +
                    " and idgruppo in (select id from gruppi_target where id_gruppo_padre=@id_gruppo)  order by gruppo asc";
                    sql += ") as c join gruppi_target as g on c.idgruppo=g.id) as c " +
                        " left join gruppi_target as g on c.id_gruppo_padre = g.id";
                    da = new MySqlDataAdapter(sql, con);
                    da.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                    da.SelectCommand.Parameters.AddWithValue("@id_gruppo", id_gruppo);
                    // dt is still empty here, so after this Fill it holds only the child-group
                    // rows.
                    da.Fill(dt);
                }

                con.Close();
            }
            catch (Exception ex) { throw; }
            return dt;
        }
        /// <summary>
        /// Counts the dates with at least one CO document in carscar between da and a inclusive, in
        /// the shop's own database. GROUP BY datadoc leaves one row per date, so five documents
        /// spread over three dates give 3. The bounds are passed on as the strings received.
        /// </summary>
        public int dammi_giorni_lavorati_negozio(string da, string a, daticentri obj_mag)
        {
            MySqlConnection con_negozio = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
            string sql_giorni = "select count(*) as conta from (select * from carscar where documento='CO' and datadoc>=@da and datadoc<=@a group by datadoc) as c";
            MySqlCommand cmd_giorni = con_negozio.CreateCommand();
            cmd_giorni.CommandText = sql_giorni;
            cmd_giorni.Parameters.AddWithValue("@da", da);
            cmd_giorni.Parameters.AddWithValue("@a", a);
            int gior_lav = 0;
            MySqlDataReader dr_gior_lav = cmd_giorni.ExecuteReader();
            while (dr_gior_lav.Read())
            {
                // The aggregate returns one row, and a DBNull count becomes 0.
                gior_lav = (Convert.IsDBNull(dr_gior_lav["conta"]) ? 0 : Convert.ToInt32(dr_gior_lav["conta"]));
            }
            dr_gior_lav.Close();
            con_negozio.Close();
            return gior_lav;
        }
        #endregion
        #region controlli per le attivazioni
        /// <summary>
        /// For each input row, finds the shop named in idcentro_partenza through daticentri. In
        /// that shop's database it reads non-cancelled CO documents recorded for idcentro_finale
        /// that contain a line with id_sotto_premio equal to id_contributo. All results go into one
        /// table, so two input rows naming the same shop query it twice and list its documents
        /// twice.
        /// </summary>
        public DataTable dammi_venditeservizio_altripdv(string id_contributo, DataRow[] vendite_altripdv, string idcentro_finale)
        {
            DataTable dtt = new DataTable();
            foreach (DataRow dr in vendite_altripdv)
            {
                string idcentro = dr["idcentro_partenza"]?.ToString() ?? "";
                daticentri mag = new daticentri(elenco_negozi_tutti);
                mag.caricaMagazzinoPercodice(idcentro);
                MySqlConnection con_negozio = new Connessione().connect_shop(mag.ip, mag.nomedb);
                // A document matches its lines only when both its id and its idcentro agree with
                // the line's codiceordine and idcentro.
                string sql_att_altripdv = "select c.id,c.idcentro,c.datadoc,c.idoperatore,c.operatore,c.magazzino,c.numerodoc from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) ";
                sql_att_altripdv = sql_att_altripdv + " and (c.idcentro=d.idcentro) where c.documento='CO' and c.annullato='NO' and c.idcentro_altropdv=@idcentro_finale and d.id_sotto_premio=@id_contributo";
                MySqlDataAdapter da_att_altripdv = new MySqlDataAdapter(sql_att_altripdv, con_negozio);
                da_att_altripdv.SelectCommand.Parameters.AddWithValue("@idcentro_finale", idcentro_finale);
                da_att_altripdv.SelectCommand.Parameters.AddWithValue("@id_contributo", id_contributo);
                da_att_altripdv.Fill(dtt);
                con_negozio.Close();

            }
            return dtt;
        }
        #endregion
        #region operazioni pratiche
        /// <summary>
        /// Sets stato_pratiche, stato_target_pratica and note_stato on the dettagli_carscar lines
        /// matching codiceordine, idcentro and id_riga in the shop database. The string values are
        /// escaped into the text, and the integer is written as digits. The same text and shop are
        /// then passed to scriviInSql even when no line matched.
        /// </summary>
        public void cambia_stato_pratica(string id, string idcentro, string id_riga, string idstato, int stato_target_pratica, daticentri objmag, string note)
        {
            MySqlConnection con_negozio = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
            MySqlCommand cmd = con_negozio.CreateCommand();
            string sql = "update dettagli_carscar set stato_pratiche='" + MySqlHelper.EscapeString(idstato) + "',stato_target_pratica=" + stato_target_pratica.ToString() + ",note_stato='" + MySqlHelper.EscapeString(note) + "' where codiceordine='" + MySqlHelper.EscapeString(id) + "' and idcentro='" + MySqlHelper.EscapeString(idcentro) + "' and id_riga='" + MySqlHelper.EscapeString(id_riga) + "';";
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();

            new DB_Utility(ip_server, elenco_negozi_tutti).scriviInSql(sql, objmag);

            con_negozio.Close();

          


        }


        #endregion
        #region Promo Attive

        /// <summary>
        /// Returns the target's service lines with stato_pratiche of 1 or more from CO documents in
        /// the date range, in one shop. dal and al are parsed with Convert.ToDateTime and written
        /// into the SQL as eight-digit year-month-day numbers. Unparseable text throws before the
        /// try and reaches the caller, while errors inside the try leave the table empty.
        /// </summary>
        public DataTable dammi_attivazioni_constato(string idtarget, string dal, string al, daticentri obj_mag)
        {
            DataTable al_promo = new DataTable();
            dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            al = Convert.ToDateTime(al).ToString("yyyyMMdd");
            try
            {

                MySqlConnection con_negozio = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
                string sql_searchAttive = "select s.*,d.azienda from ";
                sql_searchAttive += "(select d.*,c.* from ( ";
                sql_searchAttive += "select d.*,ifnull(p.nomecentro,'') as altropdv from ";
                // The shop's magazzino is selected as a constant, so every result row carries it.
                sql_searchAttive += "(select d.*,s.* from (select @magazzino as magazzino,d.*,c.titolo,c.gruppo,c.valenza,c.valenza_compenso ";
                sql_searchAttive += "from (select c.idcentro_altropdv,c.id,c.idcentro,c.datadoc,c.operatore,c.idoperatore,c.numerodoc,c.idcontatto,c.idcentro_contatto,d.clientepda,d.id_riga,d.id_premio,d.id_sotto_premio,d.ntelefono,d.sim,d.imei,d.fatturads,d.stato_pratiche,d.clientepda,d.data_attivazione_servizio,d.note_stato ";
                sql_searchAttive += " from carscar as c join dettagli_carscar as d on (c.id=d.CodiceOrdine) and (c.idcentro=d.idcentro) where c.documento='CO' and c.datadoc>=" + dal + " and c.datadoc<=" + al + " and c.annullato='NO'";
                sql_searchAttive += " and d.id_premio = @idtarget and d.stato_pratiche >= 1)";
                // Inner joins to contributo_premio and target_stati_servizi drop lines whose
                // service id or state has no matching row.
                sql_searchAttive += " as d join contributo_premio as c on d.id_sotto_premio = c.id) as d join target_stati_servizi as s on d.stato_pratiche=s.id";
                // The npuntocassa tables are read by schema name on the shop's server. The left
                // joins add the other shop's nomecentro, or an empty string when there is none,
                // and contact data matched by both contact id and its shop. The last inner join
                // adds the selling shop's azienda.
                sql_searchAttive += " )as d LEFT JOIN npuntocassa.daticentri as p on d.idcentro_altropdv=p.numcodice)as d left join npuntocassa.contatti as c on d.idcontatto=c.id and d.idcentro_contatto=c.idcentro) as s join npuntocassa.daticentri as d on s.idcentro = d.numcodice";


                MySqlDataAdapter da_ven = new MySqlDataAdapter(sql_searchAttive, con_negozio);
                da_ven.SelectCommand.Parameters.AddWithValue("@magazzino", obj_mag.magazzino);
                da_ven.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
                da_ven.Fill(al_promo);

                con_negozio.Close();
            }
            catch (Exception ex) { }
            return al_promo;

        }


        #endregion


    }
}
