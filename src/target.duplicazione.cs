/*
 * Creates a copy of an existing target on the master MySQL database and returns the new target id.
 * It first adds an article and a magazzino row under codice_target, duplicates the target row
 * through duplicazione_premi, then walks each source group to copy its thresholds, constraints,
 * contributions, valenze and article prizes, recording old-to-new ids in string-keyed DataTables
 * and logging contribution pairs in associazione_target_duplicati. Once every group exists, SQL
 * updates resolve parent, linked-track and gate references, thresholds are paired with their
 * parent-group thresholds, and extragara rules, employee thresholds and bonuses are copied through
 * those maps. The statement_daeseguire field, also passed by ref to helpers, collects the
 * statements finally written as an encoded block for stores to import.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;


namespace AlraLix
{
    public partial class target
    {
        /// <summary>
        /// Duplicates the target whose numeric id is given, using titolo for both the article
        /// description and the new target title, and codice_target as the article code. dal and al
        /// are handed to duplicazione_tabella_premi unchanged, and visibile becomes the text flag
        /// SI or NO. The statement_daeseguire field is replaced with a new list at the start, so
        /// each call builds its own import script. The return value is the new target id taken from
        /// insid, which is 0 when duplication reports id 0.
        /// </summary>
        public int duplicatarget_raffeo(string id, string titolo, string dal, string al, bool visibile, daticentri obj_magazzino, string codice_target, ref List<string> elenco_istruzioni_magazzino)
        {
            // Holds the new target id as text, as returned by duplicazione_tabella_premi. Every
            // copied child row is attached to it, and the method returns it through
            // Convert.ToInt32, which throws FormatException if it is still empty at that point.
            string insid = "";

            // Round-trips id through long with the invariant culture, so later SQL that
            // concatenates id receives a plain digit string: " +0042 " becomes "42". Non-numeric
            // text throws FormatException and values beyond the long range throw
            // OverflowException, both before any database work starts.
            id = long.Parse(id, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

            // elenco statement target (e successivi) da eseguire con procedura di import
            statement_daeseguire = new List<string>();

            //tabelle servono per indice sostituzione per push statement
            DataTable dt_targets = new DataTable();
            // Old-to-new contribution ids, one row per copied contribution. The employee threshold
            // copy further down looks id_servizio values up here.
            DataTable dt_contributi = new DataTable();
            // Old-to-new article-prize ids, one row per articoli_premi row copied for a
            // contribution.
            DataTable dt_premiarticoli = new DataTable();
            DataTable dt_tabsoglie = new DataTable();

            // Old-to-new group ids, one row per copied gruppi_target row. Extragara links,
            // employee thresholds, linked tracks and bonus configurations are all remapped through
            // this table, so it must be complete before those steps run.
            DataTable dt_gruppi = new DataTable();

            // Receives the target_valenzaservizi rows of every contribution of the source target
            // in a single query. Each contribution copy then picks out its own rows by
            // idcontributo instead of querying again.
            DataTable tab_soglietarget = new DataTable();

            // Columns are added with a name only, so they hold strings. That is why every Select
            // on these maps puts the looked-up id in quotes, as in id_vecchio='15'.
            dt_targets.Columns.Add("id_vecchio");
            dt_targets.Columns.Add("id_nuovo");

            dt_contributi.Columns.Add("id_vecchio");
            dt_contributi.Columns.Add("id_nuovo");

            dt_premiarticoli.Columns.Add("id_vecchio");
            dt_premiarticoli.Columns.Add("id_nuovo");

            dt_tabsoglie.Columns.Add("id_vecchio");
            dt_tabsoglie.Columns.Add("id_nuovo");

            dt_gruppi.Columns.Add("id_vecchio");
            dt_gruppi.Columns.Add("id_nuovo");

            DB_Utility db_ut = new DB_Utility(ip_server, elenco_negozi_tutti);
            // All reads and writes of the copy go through this one connection. SET
            // FOREIGN_KEY_CHECKS and last_insert_id() are per session in MySQL, so moving a
            // statement to another connection would run it with checks back on and return a
            // different generated id.
            MySqlConnection connMaster = new VellevikPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand cmd2 = connMaster.CreateCommand();

            {
                cmd2 = connMaster.CreateCommand();
                // Foreign key checks are switched off for this session so child rows can be
                // inserted and references repointed in the order the copy needs. For example,
                // gruppi_target rows get their id_gruppo_padre only after every group exists.
                cmd2.CommandText = "SET FOREIGN_KEY_CHECKS=0;";
                //* Execute the query 
                cmd2.ExecuteNonQuery();
                // Recorded first in the import list, so the script replayed from the file also
                // runs with checks off before any of its inserts.
                statement_daeseguire.Add("SET FOREIGN_KEY_CHECKS=0;");

                string istr_insert_articoli;
                // Escaped once and reused by the article and magazzino statements; a null code
                // becomes the empty string.
                string codice_sql = MySqlHelper.EscapeString(codice_target ?? "");

                // Removes any existing article with this code before the insert ignore, so an
                // earlier row with the same code is not what remains. The new row gets the title
                // as description, target=1, visibile=1, NO for scontrino and vendita, and zero for
                // the other flags and group ids.
                istr_insert_articoli = "delete from articolo where codice='" + codice_sql + "';";
                istr_insert_articoli += "insert ignore into articolo (codice,descrizione,target,data_creazione,visibile,scontrino,vendita,visibile_web,check_dispo,prezzo_obblig,street_price,idgruppo,idsottogruppo) ";
                //* Replace with custom title
                istr_insert_articoli += "values('" + codice_sql + "','" + MySqlHelper.EscapeString(titolo ?? "") + "',1,now(),1,'NO','NO',0,0,0,0,0,0)";
                cmd2.CommandText = istr_insert_articoli;
                cmd2.ExecuteNonQuery();
                // The delete and the insert travel in one CommandText and one list entry, so the
                // store replays them together.
                statement_daeseguire.Add(istr_insert_articoli);

                
                //* Insert in magazzino table
                istr_insert_articoli = "";
                // No delete precedes this insert. When a key rejects the row because the code
                // already has a magazzino entry, insert ignore leaves that entry unchanged instead
                // of raising an error.
                istr_insert_articoli += "insert ignore into magazzino(codice) ";
                istr_insert_articoli += "values('" + codice_sql + "')";
                cmd2.CommandText = istr_insert_articoli;
                cmd2.ExecuteNonQuery();
                statement_daeseguire.Add(istr_insert_articoli);

                // No transaction wraps the copy. When anything below throws, the rows already
                // written stay in the master database, the exception leaves the method and no
                // import file is written.
                try
                {
                    // One helper instance serves the whole copy. Its tipo_soglia_target, used when
                    // filtering thresholds, is read only after duplicazione_tabella_premi has run
                    // on this same instance.
                    duplicazione_premi dp = new duplicazione_premi();
                    string sql = "";
                    // Groups of the source target are loaded before any group is inserted, so the
                    // loop walks only the original groups.
                    sql = "select * from gruppi_target where id_target=" + id;
                    MySqlDataAdapter da2 = new MySqlDataAdapter(sql, connMaster);
                    DataTable tab_gruppitarget = new DataTable();
                    da2.Fill(tab_gruppitarget);

                    // Joins through contributo_premio so only valenza rows belonging to
                    // contributions of the source target are fetched.
                    sql = "select t.* from target_valenzaservizi as t join contributo_premio as c on t.idcontributo=c.id where c.id_premio=" + id;

                    da2 = new MySqlDataAdapter(sql, connMaster);
                    da2.Fill(tab_soglietarget);
                    // A null title becomes empty here as well, matching the article description.
                    string desc_target = titolo ?? "";
                    string vis_target = "";
                    if (visibile)
                        vis_target = "SI";
                    else
                        vis_target = "NO";
                    //* Tabella che associa le soglie vecchie alle nuove
                    DataTable tab_associazionesoglie_vecnuo = new DataTable();
                    // Old-to-new threshold ids, accumulated across all groups. The
                    // soglie_target_servizi copy of each contribution looks its threshold up here.
                    tab_associazionesoglie_vecnuo.Columns.Add("vecchio_id");
                    tab_associazionesoglie_vecnuo.Columns.Add("nuovo_id");

                    //* Replication of the target in the target table in the mysql database
                    insid = dp.duplicazione_tabella_premi(cmd2, id, desc_target, dal, al, codice_target, vis_target, ref statement_daeseguire);
                    // Continues only when a real id came back. For "" or "0", nothing beyond the
                    // article and magazzino rows is copied, and execution goes straight to writing
                    // the file and returning.
                    if (!insid.Equals("") && !insid.Equals("0"))
                    {
                        // The single mapping row for the target itself.
                        DataRow drIdTarget = dt_targets.NewRow();
                        drIdTarget["id_vecchio"] = id;
                        drIdTarget["id_nuovo"] = insid;
                        dt_targets.Rows.Add(drIdTarget);

                        //## Replication of the gruppi_target
                        foreach (DataRow dr_tab_gruppitarget in tab_gruppitarget.Rows)
                        {
                            string insidgruppo = "";
                            string id_gruppo = dr_tab_gruppitarget["id"].ToString();
                            // Contributions are taken per group and also filtered by id_premio, so
                            // contributions of this group that belong to another target are not
                            // copied.
                            sql = "select * from contributo_premio where idgruppo=" + id_gruppo + " and id_premio=" + id;

                            DataTable tab_contributi_premi = new DataTable();
                            da2 = new MySqlDataAdapter(sql, connMaster);
                            da2.Fill(tab_contributi_premi);

                            // A NULL column comes back as DBNull, whose ToString is empty. The
                            // null operators here therefore turn a NULL tipologia into "", which
                            // the next line replaces.
                            string tipo_cont = dr_tab_gruppitarget["tipologia"]?.ToString() ?? "";

                            //* If the tipologia is not set automatically assign -1: tutte le attivazioni
                            tipo_cont = tipo_cont.Equals("") ? "-1" : dr_tab_gruppitarget["tipologia"].ToString();

                            //* Inserimento legato al target 
                            string statmnt_istr_gruppitarget;

                            // The copy takes the new target id plus the source values. Text
                            // columns are escaped and quoted, while raggruppamento,
                            // soglie_invertite and tipologia are written unquoted as numbers.
                            // gruppo_padre is copied as a name only; id_gruppo_padre is left out
                            // here and resolved once every group of the new target exists.
                            statmnt_istr_gruppitarget = "insert into gruppi_target(id_target,gruppo,tipo,avanzamento_visibile,avanzamenti_tutti_visibile,gruppo_padre,raggruppamento,"
                                       + "id_salvadanaio,titolo_salvadanaio,visibile_target,visibile_prevendita,id_pistacollegata,operatore_pistacollegata,soglie_invertite,gate,id_gate,tipologia) "
                                       + "values(" + insid + ",'" + MySqlHelper.EscapeString(dr_tab_gruppitarget["gruppo"].ToString()) + "','" + MySqlHelper.EscapeString(dr_tab_gruppitarget["tipo"]?.ToString() ?? "") + "','" + MySqlHelper.EscapeString(dr_tab_gruppitarget["avanzamento_visibile"]?.ToString() ?? "") + "','" + MySqlHelper.EscapeString(dr_tab_gruppitarget["avanzamenti_tutti_visibile"]?.ToString() ?? "") + "',"
                                       + "'" + MySqlHelper.EscapeString(dr_tab_gruppitarget["gruppo_padre"].ToString()) + "'," + dr_tab_gruppitarget["raggruppamento"]?.ToString() + ","
                                       + "'" + MySqlHelper.EscapeString(dr_tab_gruppitarget["id_salvadanaio"]?.ToString() ?? "") + "','" + MySqlHelper.EscapeString(dr_tab_gruppitarget["titolo_salvadanaio"]?.ToString() ?? "") + "','" + MySqlHelper.EscapeString(dr_tab_gruppitarget["visibile_target"]?.ToString() ?? "") + "','" + MySqlHelper.EscapeString(dr_tab_gruppitarget["visibile_prevendita"]?.ToString() ?? "") + "'"
                                       + ",'" + MySqlHelper.EscapeString(dr_tab_gruppitarget["id_pistacollegata"]?.ToString() ?? "") + "','" + MySqlHelper.EscapeString(dr_tab_gruppitarget["operatore_pistacollegata"]?.ToString() ?? "") + "'," + dr_tab_gruppitarget["soglie_invertite"]?.ToString() + ",'" + MySqlHelper.EscapeString(dr_tab_gruppitarget["gate"]?.ToString() ?? "") + "','" + MySqlHelper.EscapeString(dr_tab_gruppitarget["id_gate"]?.ToString() ?? "") + "'," + tipo_cont + ");";

                            // Appending the select to the same command makes ExecuteScalar return
                            // the id generated by this insert. The insert yields no result set, so
                            // the first value returned is last_insert_id() from this session.
                            statmnt_istr_gruppitarget += "select last_insert_id()";

                            cmd2.CommandText = statmnt_istr_gruppitarget;
                            insidgruppo = cmd2.ExecuteScalar().ToString();

                            // Recording the pair at once lets later lookups by old group id find
                            // this copy.
                            DataRow drIdGruppi = dt_gruppi.NewRow();
                            drIdGruppi["id_vecchio"] = id_gruppo;
                            drIdGruppi["id_nuovo"] = insidgruppo;
                            dt_gruppi.Rows.Add(drIdGruppi);


                            //soglie_target_new
                            sql = "select * from soglie_target_new where idgruppo=" + id_gruppo;
                            DataTable tab_soglietarget_gruppo = new DataTable();
                            da2 = new MySqlDataAdapter(sql, connMaster);

                            da2.Fill(tab_soglietarget_gruppo);

                            // Filtra soglie per negozio
                            DataView dvsoglie = new DataView(tab_soglietarget_gruppo);
                            // Distinct azienda values of this group's thresholds. Each value is
                            // checked once, and if it is rejected, all its rows are dropped
                            // together.
                            DataTable dt_aziende = dvsoglie.ToTable(true, new string[] { "azienda" });
                            foreach (DataRow riga in dt_aziende.Rows)
                            {
                                string azienda = riga["azienda"]?.ToString() ?? "";

                                bool delete = false;

                                //* Delete if target is type only by matricola
                                if (dp.tipo_soglia_target.Equals("A") && azienda.Contains("$PDV"))
                                    delete=true;
                                else if(dp.tipo_soglia_target.Equals("P") && !azienda.Contains("$PDV"))
                                    delete = true;
                                
                                if(!delete)
                                {
                                    // Surviving entries must match a store in elenco_negozi_tutti.
                                    // $PDV entries are matched by numcodice after stripping the
                                    // $PDV$ marker and trimming, so "$PDV$ 105" is looked up as
                                    // numcodice='105'. Other entries are matched by their azienda
                                    // value with quotes doubled.
                                    if (azienda.Contains("$PDV"))
                                    {
                                        string azd = azienda.Replace("$PDV$", "");
                                        DataRow[] rows = elenco_negozi_tutti.Select("numcodice='" + azd.Trim() + "'");

                                        if (rows.Length == 0)
                                            delete = true;
                                    }
                                    else
                                    {
                                        DataRow[] rows = 
                                            elenco_negozi_tutti.Select("azienda='" + azienda.Replace("'", "''") + "'");

                                        if (rows.Length == 0)
                                            delete = true;
                                    }
                                }

                                if (delete)
                                {
                                    // Drops the rejected azienda by rebuilding the table from rows
                                    // with a different value. The loop walks the separate
                                    // dt_aziende table, so replacing tab_soglietarget_gruppo
                                    // inside it is allowed. CopyToDataTable throws on an empty
                                    // array, hence the empty-table branch, after which the copy
                                    // loop does nothing for this group.
                                    DataRow[] delete_rows =
                                         tab_soglietarget_gruppo.Select("azienda<>'" + azienda.Replace("'", "''") + "'");
                                    if (delete_rows.Length != 0)
                                        tab_soglietarget_gruppo = delete_rows.CopyToDataTable();

                                    else
                                        tab_soglietarget_gruppo = new DataTable();
                                }
                            }


                            // Each kept threshold is copied under the new group id. The returned
                            // id is paired with the old one before constraints are copied, because
                            // the contributions' soglie_target_servizi step needs that pair.
                            foreach (DataRow dr_soglie in tab_soglietarget_gruppo.Rows)
                            {
                                 string id_s_vecchio = dr_soglie["id"]?.ToString() ?? "";

                                string id_s_nuovo = dp.duplica_target_soglie(cmd2, id_s_vecchio, insidgruppo);

                                DataRow dr_sogli_1 = tab_associazionesoglie_vecnuo.NewRow();
                                dr_sogli_1["vecchio_id"] = id_s_vecchio;
                                dr_sogli_1["nuovo_id"] = id_s_nuovo;
                                tab_associazionesoglie_vecnuo.Rows.Add(dr_sogli_1);

                                //*Soglie target vincoli
                                DataTable tabella_vincoli_s = new DataTable();
                                // Every constraint of the old threshold is copied onto the new
                                // threshold, together with the new target id.
                                sql = "select * from target_vincoli where id_soglia='" + id_s_vecchio + "'";
                                da2 = new MySqlDataAdapter(sql, connMaster);
                                da2.Fill(tabella_vincoli_s);
                                foreach (DataRow dr_vincolosoglia in tabella_vincoli_s.Rows)
                                {
                                    string idvincolo = dr_vincolosoglia["id"]?.ToString() ?? "";
                                    dp.duplica_target_vincolisoglie(cmd2, insid, id_s_nuovo, idvincolo);
                                }

                            }

                            //*duplicazione vincoli soglie per negozio
                            dp.duplica_target_vincolisoglie_negozi(cmd2, insidgruppo, id_gruppo);

                            // Contributions are copied only after the group's thresholds, because
                            // their threshold-service links are resolved through the old-to-new
                            // threshold table.
                            foreach (DataRow drsoglietarget_vecchie_nuove in tab_contributi_premi.Rows)
                            {
                                DataTable tab_articolipremi_contributi = new DataTable();
                                string idcontributi = drsoglietarget_vecchie_nuove["id"].ToString();
                                string id_premio_contr = drsoglietarget_vecchie_nuove["id_premio"].ToString();
                                //inserts in contributo_premio table
                                string insid_contr = dp.duplica_tabellacontributi(cmd2, idcontributi, insid, insidgruppo, id_gruppo);

                                DataRow dr_cont = dt_contributi.NewRow();
                                dr_cont["id_vecchio"] = idcontributi ?? "";
                                dr_cont["id_nuovo"] = insid_contr ?? "";
                                dt_contributi.Rows.Add(dr_cont);


                                // Clears any valenza rows already stored under the new
                                // contribution id, so the copies below do not add to them.
                                string del = "delete from target_valenzaservizi where idcontributo='" + insid_contr + "'";
                                cmd2.CommandText = del;
                                cmd2.ExecuteNonQuery();

                                if (tab_soglietarget.Rows.Count > 0)
                                {
                                    DataRow[] dri = tab_soglietarget.Select("idcontributo='" + idcontributi + "'");
                                    foreach (DataRow dr in dri)
                                    {
                                        // Valenza is escaped and any comma becomes a dot, so a
                                        // value rendered as 1,5 by the current culture reaches
                                        // MySQL as 1.5.
                                        string insert = "insert into target_valenzaservizi(idcontributo,idcentro,valenza) values ('" + MySqlHelper.EscapeString(insid_contr ?? "") + "','" + MySqlHelper.EscapeString(dr["idcentro"]?.ToString() ?? "") + "','" + MySqlHelper.EscapeString(dr["valenza"].ToString().Replace(",", ".")) + "')";

                                        cmd2.CommandText = insert;
                                        cmd2.ExecuteNonQuery();
                                    }
                                }

                                //dettaglio associazione premi
                                string insert_qry_3 = "";
                                // Logs the old and new target and contribution ids. The later
                                // id_pistacollegata and id_gate updates and the extragara
                                // remapping read this table, so a row must be written for every
                                // contribution before they run.
                                insert_qry_3 += "insert into associazione_target_duplicati(id_premio_old,id_contributo_old,id_premio,id_contributo) values ";
                                insert_qry_3 += "('" + id_premio_contr + "','" + idcontributi + "','" + insid + "','" + insid_contr + "');";
                                cmd2.CommandText = insert_qry_3;
                                long result_3 = cmd2.ExecuteNonQuery();

                                //Duplica vincoli contributi servizio
                                sql = "select * from soglie_target_servizi where id_contributo=" + idcontributi;
                                DataTable tab_vincolisoglieservizi = new DataTable();
                                da2 = new MySqlDataAdapter(sql, connMaster);
                                da2.Fill(tab_vincolisoglieservizi);
                                foreach (DataRow dr_vincolosoglia in tab_vincolisoglieservizi.Rows)
                                {
                                    string id_s_vecchio = dr_vincolosoglia["id_soglia"]?.ToString() ?? "";
                                    DataRow[] dr_soglievecchienuove = tab_associazionesoglie_vecnuo.Select("vecchio_id='" + id_s_vecchio + "'");
                                    if (dr_soglievecchienuove.Length != 0)
                                    {
                                        string id_s_nuovo = dr_soglievecchienuove[0]["nuovo_id"]?.ToString() ?? "";
                                        dp.duplica_target_vincolisoglie_servizi(cmd2, insid_contr, id_s_nuovo, idcontributi, id_s_vecchio);
                                    }
                                }


                                // Article prizes of the old contribution are copied under the new
                                // contribution and target ids, passing codice_target along, and
                                // each pair is recorded.
                                sql = "select * from articoli_premi where id_contributo=" + idcontributi;
                                DataTable tab_articolipremi = new DataTable();
                                da2 = new MySqlDataAdapter(sql, connMaster);
                                da2.Fill(tab_articolipremi);
                                foreach (DataRow dr_articolipremi in tab_articolipremi.Rows)
                                {
                                    string cont_art_premi_id_vecchio = dr_articolipremi["id"]?.ToString() ?? "";
                                    String new_cont_art_premi_id = dp.duplica_tabellaarticolipremi(cmd2, cont_art_premi_id_vecchio, insid_contr, insid, codice_target);
                                    DataRow dr_rpa = dt_premiarticoli.NewRow();
                                    dr_rpa["id_vecchio"] = cont_art_premi_id_vecchio;
                                    dr_rpa["id_nuovo"] = new_cont_art_premi_id;
                                    dt_premiarticoli.Rows.Add(dr_rpa);

                                }
                            }

                        }


                        // With every group copied, sets id_gruppo_padre of each new group to the
                        // id of the new group of the same target whose gruppo equals its
                        // gruppo_padre text. For example, a copied group with gruppo_padre 'A'
                        // gets the id of the new group named 'A'. Groups with an empty
                        // gruppo_padre are left alone.
                        string update = "update gruppi_target as g1 inner join gruppi_target as g2 on g1.gruppo_padre=g2.gruppo "
                                      + "set g1.id_gruppo_padre=g2.id "
                                      + " where g1.id_target=" + insid + " and g1.gruppo_padre<>'' and g2.id_target=" + insid + ";";
                        cmd2.CommandText = update;
                        cmd2.ExecuteNonQuery();


                        // Remaps id_pistacollegata from old to new group ids. The derived table
                        // turns the duplication log into old group id and new group id pairs via
                        // the old and new contributions, keeping one row per old group. A linked
                        // group with no logged contribution has no pair, so this statement does
                        // not change a link to it.
                        update = "update gruppi_target as g join "
                               + "(select c.idgruppo,c2.idgruppo as idgrupponew from "
                               + "(select * from (select c.idgruppo,a.* from contributo_premio as c join (select * from associazione_target_duplicati as a where id_premio_old=" + id + " and id_premio=" + insid + ") as a on c.id=a.id_contributo_old GROUP BY idgruppo) "
                               + " as c1) as c join contributo_premio as c2 on c.id_contributo = c2.id) as c on g.id_pistacollegata = c.idgruppo "
                               + "set g.id_pistacollegata = c.idgrupponew "
                               + "where g.id_target = " + insid;

                        cmd2.CommandText = update;
                        cmd2.ExecuteNonQuery();


                        // Second pass for id_pistacollegata, moving links that point at an old
                        // parent group to the matching new parent. It pairs the id_gruppo_padre of
                        // a logged old group with the id_gruppo_padre of its copy, so it must run
                        // after parent ids are resolved. For example, old child 8 with parent 5,
                        // copied to 42 with parent 40, turns a link to 5 into 40.
                        update = "update gruppi_target as g join "
                            + "(select c.id_gruppo_padre, g.id_gruppo_padre as id_gruppo_padre_new from"
                            + "(select g.id_gruppo_padre, c.* from(select c.idgruppo, c2.idgruppo as idgrupponew from"
                            + "(select * from(select c.idgruppo, a.* from contributo_premio as c join (select *from associazione_target_duplicati as a where id_premio_old = " + id + " and id_premio = " + insid + ")"
                            + " as a on c.id = a.id_contributo_old GROUP BY idgruppo) as c1) as c join contributo_premio as c2 on c.id_contributo = c2.id) as c join gruppi_target as g on c.idgruppo = g.id) as c join gruppi_target as g on c.idgrupponew = g.id) "
                            + " as c on g.id_pistacollegata = c.id_gruppo_padre "
                            + "set g.id_pistacollegata = c.id_gruppo_padre_new "
                            + "where g.id_target = " + insid;

                        cmd2.CommandText = update;
                        cmd2.ExecuteNonQuery();

                        // Same old-to-new remapping as for id_pistacollegata, applied to id_gate.
                        update = "update gruppi_target as g join "
                               + "(select c.idgruppo,c2.idgruppo as idgrupponew from "
                               + "(select * from (select c.idgruppo,a.* from contributo_premio as c join (select * from associazione_target_duplicati as a where id_premio_old=" + id + " and id_premio=" + insid + ") as a on c.id=a.id_contributo_old GROUP BY idgruppo) "
                               + " as c1) as c join contributo_premio as c2 on c.id_contributo = c2.id) as c on g.id_gate = c.idgruppo "
                               + "set g.id_gate = c.idgrupponew "
                               + "where g.id_target = " + insid;

                        cmd2.CommandText = update;
                        cmd2.ExecuteNonQuery();


                        // Same parent-group pass as for id_pistacollegata, applied to id_gate.
                        update = "update gruppi_target as g join "
                            + "(select c.id_gruppo_padre, g.id_gruppo_padre as id_gruppo_padre_new from"
                            + "(select g.id_gruppo_padre, c.* from(select c.idgruppo, c2.idgruppo as idgrupponew from"
                            + "(select * from(select c.idgruppo, a.* from contributo_premio as c join (select * from associazione_target_duplicati as a where id_premio_old = " + id + " and id_premio = " + insid + ")"
                            + " as a on c.id = a.id_contributo_old GROUP BY idgruppo) as c1) as c join contributo_premio as c2 on c.id_contributo = c2.id) as c join gruppi_target as g on c.idgruppo = g.id) as c join gruppi_target as g on c.idgrupponew = g.id) "
                            + " as c on g.id_gate = c.id_gruppo_padre "
                            + "set g.id_gate = c.id_gruppo_padre_new "
                            + "where g.id_target = " + insid;

                        cmd2.CommandText = update;
                        cmd2.ExecuteNonQuery();

                        // The whole gruppi_target table, source and copy, read after parent ids
                        // were resolved. The extragara detail step uses it to walk from a parent
                        // group to a child and back.
                        sql = "select * from gruppi_target";
                        DataTable tab_gruppi = new DataTable();
                        da2 = new MySqlDataAdapter(sql, connMaster);
                        da2.Fill(tab_gruppi);

                        DataTable tab_soglie_collegate = new DataTable();
                        // Pairs thresholds inside the new target. s1 carries its group's gruppo_padre,
                        // and it is matched to s2 when s1's group gruppo_padre equals s2.gruppo
                        // and min, max and azienda are all equal. Only thresholds of groups with
                        // id_target equal to the new id are considered.
                        sql = " select s1.id,s1.idgruppo,s2.id as id_nuovo from "
                        + "(select s.*,g.gruppo_padre from (select * from soglie_target_new where idgruppo in (select id from gruppi_target where gruppi_target.id_target=" + insid + ")) as s join gruppi_target as g "
                        + " on s.idgruppo=g.id) as s1 join (select * from soglie_target_new where idgruppo in (select id from gruppi_target where gruppi_target.id_target=" + insid + ")) as s2 "
                        + " on (s1.gruppo_padre=s2.gruppo) and (s1.min=s2.min) and (s1.max=s2.max) and (s1.azienda=s2.azienda)";
                        da2 = new MySqlDataAdapter(sql, connMaster);
                        // Each result row pairs a threshold of the new target (id, idgruppo) with
                        // a matching threshold of its parent group (id_nuovo).
                        da2.Fill(tab_soglie_collegate);


                        // Sets id_soglia_raggruppamento of each threshold to the id of its
                        // matching parent-group threshold. For example, row id 10 matched to id 20
                        // gets id_soglia_raggruppamento=20. When several parent thresholds match,
                        // each update runs in turn and the last one read stays.
                        foreach (DataRow drc in tab_soglie_collegate.Rows)
                        {
                            string soglia_padre = drc["id"].ToString();
                            string idgruppo_padre = drc["idgruppo"].ToString();
                            string idgruppofiglio_nuovo = drc["id_nuovo"].ToString();
                            update = "update soglie_target_new set id_soglia_raggruppamento=" + idgruppofiglio_nuovo + " where id=" + soglia_padre + ";";
                            cmd2.CommandText = update;
                            cmd2.ExecuteNonQuery();
                        }

                        // Read only after all contributions have been copied, so it includes this
                        // run's pairs; only they are kept, not those of earlier copies.
                        DataTable tab_associazione_duplicati = getAssociazioneTargetDuplicati("");
                        // Keeps only rows whose id_premio is the new target. The
                        // id_contributo_old, idgruppo_old and id_premio_old columns of this copy
                        // drive the extragara detail remapping.
                        tab_associazione_duplicati = new DataView(tab_associazione_duplicati, "id_premio=" + insid, "", DataViewRowState.CurrentRows).ToTable();

                        DataTable tab_extragara = new DataTable();
                        // Extragara rules of the source target, each copied once under the new
                        // target.
                        sql = "select * from target_extragara where id_target='" + id + "'";
                        da2 = new MySqlDataAdapter(sql, connMaster);
                        da2.Fill(tab_extragara);
                        foreach (DataRow dr_eg in tab_extragara.Rows)
                        {
                            // These four effetto columns must hold values Convert.ToInt32 accepts.
                            // A NULL makes it throw InvalidCastException, which stops the whole
                            // copy.
                            int effetto_compensobase = Convert.ToInt32(dr_eg["effetto_compensobase"]);
                            string id_extragara_compensobase = dr_eg["id_pista_compensobase"]?.ToString() ?? "";
                            string id_extragara_compensobase_new = "";

                            int effetto_premio = Convert.ToInt32(dr_eg["effetto_premio"]);
                            string id_extragara_premio = dr_eg["id_pista_premio"]?.ToString() ?? "";
                            string id_extragara_premio_new = "";

                            int effetto_totalepista = Convert.ToInt32(dr_eg["effetto_totalepista"]);
                            string id_extragara_totalepista = dr_eg["id_pista_totalepista"]?.ToString() ?? "";
                            string id_extragara_totalepista_new = "";

                            int effetto_attivazioni = Convert.ToInt32(dr_eg["effetto_attivazioni"]);
                            string id_extragara_attivazioni = dr_eg["id_pista_attivazioni"]?.ToString() ?? "";
                            string id_extragara_attivazioni_new = "";

                            string id_target_vecchio = dr_eg["id_target"]?.ToString() ?? "";
                            string id_extragara_vecchio = dr_eg["id"]?.ToString() ?? "";

                            // Looks up each of the rule's four track ids in the old-to-new group
                            // map.
                            DataRow[] rows_v_compensobase = dt_gruppi.Select("id_vecchio='" + id_extragara_compensobase + "'");
                            DataRow[] rows_v_premio = dt_gruppi.Select("id_vecchio='" + id_extragara_premio + "'");
                            DataRow[] rows_v_totalepista = dt_gruppi.Select("id_vecchio='" + id_extragara_totalepista + "'");
                            DataRow[] rows_v_attivazioni = dt_gruppi.Select("id_vecchio='" + id_extragara_attivazioni + "'");

                            // When at least one of the four tracks was copied, all four references
                            // are rewritten: found ones get the new group id and missing ones
                            // become 0. For example, compensobase 7 mapped to 31 with the others
                            // unmapped gives 31, '0', '0', '0'. When none was copied, the else
                            // branch keeps all four old ids.
                            if (rows_v_compensobase.Length != 0 ||
                                rows_v_premio.Length != 0 ||
                                rows_v_totalepista.Length != 0 ||
                                rows_v_attivazioni.Length != 0
                                )
                            {
                                id_extragara_compensobase_new = rows_v_compensobase.Length != 0 ? rows_v_compensobase[0]["id_nuovo"]?.ToString() ?? "" : "0";
                                id_extragara_premio_new = rows_v_premio.Length != 0 ? rows_v_premio[0]["id_nuovo"]?.ToString() ?? "" : "0";
                                id_extragara_totalepista_new = rows_v_totalepista.Length != 0 ? rows_v_totalepista[0]["id_nuovo"]?.ToString() ?? "" : "0";
                                id_extragara_attivazioni_new = rows_v_attivazioni.Length != 0 ? rows_v_attivazioni[0]["id_nuovo"]?.ToString() ?? "" : "0";

                                sql = "insert into target_extragara (id_target,titolo,effetto_valore,valore,effetto_salvadanaio,id_salvadanaio,valore_salvadanaio_effetto,operatore1,valore1,operatore2,valore2,logical_op,formula_salvadanaio_effetto,id_pista_compensobase";
                                sql += ",valore_compensobase_effetto,formula_compensobase_effetto,effetto_compensobase,azienda,effetto_premio,id_pista_premio,valore_premio_effetto,formula_premio_effetto,effetto_totalepista,id_pista_totalepista,valore_totalepista_effetto,formula_totalepista_effetto,effetto_attivazioni,id_pista_attivazioni,valore_attivazioni_effetto,formula_attivazioni_effetto)";
                                sql += " select " + insid + ",titolo,effetto_valore,valore,effetto_salvadanaio,id_salvadanaio,valore_salvadanaio_effetto,operatore1,valore1,operatore2,valore2,logical_op,formula_salvadanaio_effetto," + id_extragara_compensobase_new;
                                sql += ",valore_compensobase_effetto,formula_compensobase_effetto,effetto_compensobase,azienda,effetto_premio,'" + id_extragara_premio_new + "',valore_premio_effetto,formula_premio_effetto,effetto_totalepista,'" + id_extragara_totalepista_new + "',valore_totalepista_effetto,formula_totalepista_effetto,effetto_attivazioni,'" + id_extragara_attivazioni_new + "',valore_attivazioni_effetto,formula_attivazioni_effetto from target_extragara where id=" + id_extragara_vecchio;
                                sql += ";select last_insert_id()";
                            }
                            else
                            {
                                sql = "insert into target_extragara (id_target,titolo,effetto_valore,valore,effetto_salvadanaio,id_salvadanaio,valore_salvadanaio_effetto,operatore1,valore1,operatore2,valore2,logical_op,formula_salvadanaio_effetto,id_pista_compensobase";
                                sql += ",valore_compensobase_effetto,formula_compensobase_effetto,effetto_compensobase,azienda,effetto_premio,id_pista_premio,valore_premio_effetto,formula_premio_effetto,effetto_totalepista,id_pista_totalepista,valore_totalepista_effetto,formula_totalepista_effetto,effetto_attivazioni,id_pista_attivazioni,valore_attivazioni_effetto,formula_attivazioni_effetto)";
                                sql += " select " + insid + ",titolo,effetto_valore,valore,effetto_salvadanaio,id_salvadanaio,valore_salvadanaio_effetto,operatore1,valore1,operatore2,valore2,logical_op,formula_salvadanaio_effetto,id_pista_compensobase";
                                sql += ",valore_compensobase_effetto,formula_compensobase_effetto,effetto_compensobase,azienda,effetto_premio,id_pista_premio,valore_premio_effetto,formula_premio_effetto,effetto_totalepista,id_pista_totalepista,valore_totalepista_effetto,formula_totalepista_effetto,effetto_attivazioni,id_pista_attivazioni,valore_attivazioni_effetto,formula_attivazioni_effetto from target_extragara where id=" + id_extragara_vecchio;
                                sql += ";select last_insert_id()";
                            }
                            cmd2.CommandText = sql;

                            // New extragara id from the session's last_insert_id, used as
                            // id_extragara of every copied detail.
                            string new_id = cmd2.ExecuteScalar().ToString();

                            DataTable tab_extragara_dettaglio = new DataTable();
                            // Details are read by the old extragara id; each is copied under
                            // new_id with its references remapped.
                            sql = "select * from target_extragara_dettagli where id_extragara='" + id_extragara_vecchio + "'";
                            da2 = new MySqlDataAdapter(sql, connMaster);
                            da2.Fill(tab_extragara_dettaglio);
                            foreach (DataRow dr_eg_d in tab_extragara_dettaglio.Rows)
                            {
                                string id_ed = dr_eg_d["id"]?.ToString() ?? "";
                                string id_target = dr_eg_d["id_target"]?.ToString() ?? "";
                                string id_pista = dr_eg_d["id_pista"]?.ToString() ?? "";
                                string id_servizio = dr_eg_d["id_servizio"]?.ToString() ?? "";

                                DataRow[] rows_d = null;

                                bool controllo_sottogruppo = false;

                                // The first non-empty, non-zero reference decides the lookup:
                                // id_servizio through id_contributo_old, otherwise id_pista
                                // through idgruppo_old, otherwise id_target through id_premio_old.
                                // A detail with none of them leaves rows_d null and is copied with
                                // its ids unchanged.
                                if (!id_servizio.Equals("") && !id_servizio.Equals("0"))
                                {
                                    rows_d = tab_associazione_duplicati.Select("id_contributo_old='" + id_servizio + "'");
                                }

                                else if (!id_pista.Equals("") && !id_pista.Equals("0"))
                                {
                                    rows_d = tab_associazione_duplicati.Select("idgruppo_old='" + id_pista + "'");
                                    controllo_sottogruppo = true;
                                }

                                else if (!id_target.Equals("") && !id_target.Equals("0"))
                                {
                                    rows_d = tab_associazione_duplicati.Select("id_premio_old='" + id_target + "'");
                                }

                                string id_sottogruppo = id_pista;
                                string id_target_2 = id_target;
                                string id_servizio_2 = id_servizio;

                                // On a match, the target becomes the new id_premio. id_pista and
                                // id_servizio are replaced with the new group and contribution ids
                                // only when they were set, and are otherwise copied as they are.
                                if (rows_d != null && rows_d.Length != 0)
                                {
                                    id_target_2 = rows_d[0]["id_premio"]?.ToString() ?? "";
                                    if (!id_pista.Equals("") && !id_pista.Equals("0"))
                                        id_sottogruppo = rows_d[0]["idgruppo_new"]?.ToString() ?? "";
                                    if (!id_servizio.Equals("") && !id_servizio.Equals("0"))
                                        id_servizio_2 = rows_d[0]["id_contributo"]?.ToString() ?? "";
                                }

                                else if (controllo_sottogruppo && rows_d.Length == 0)
                                {
                                    DataRow[] rows_g = tab_gruppi.Select("id_gruppo_padre='" + id_pista + "'");
                                    if (rows_g.Length != 0)
                                    {
                                        String id_gruppo_figlio = rows_g[0]["id"]?.ToString() ?? "";
                                        rows_d = tab_associazione_duplicati.Select("idgruppo_old='" + id_gruppo_figlio + "'");
                                        if (rows_d.Length != 0)
                                        {
                                            string id_gruppo_figlio_nuovo = rows_d[0]["idgruppo_new"]?.ToString() ?? "";
                                            rows_g = tab_gruppi.Select("id='" + id_gruppo_figlio_nuovo + "'");
                                            if (rows_g.Length != 0)
                                            {
                                                id_sottogruppo = rows_g[0]["id_gruppo_padre"]?.ToString() ?? "";
                                                id_target_2 = rows_g[0]["id_target"]?.ToString() ?? "";
                                            }
                                        }
                                    }
                                }

                                // The copy keeps the source detail's other columns and takes
                                // new_id plus the resolved target, track and service ids, all
                                // quoted.
                                sql = "insert into target_extragara_dettagli (alias,id_extragara,id_riga,tipo,id_target,id_pista,id_servizio,operazione1,valore1,operazione_concatenazione";
                                sql = sql + ",operazione2,valore2,logical_op) select alias,'" + new_id + "',id_riga,tipo,'" + id_target_2 + "','" + id_sottogruppo + "','" + id_servizio_2;
                                sql = sql + "',operazione1,valore1,operazione_concatenazione,operazione2,valore2,logical_op from target_extragara_dettagli where id=" + id_ed;
                                cmd2.CommandText = sql;
                                cmd2.ExecuteNonQuery();
                            }
                        }

                        // Receives the old and new target ids and runs on the same command, after
                        // the extragara rules are copied.
                        sostituisci_servizicollegati_targetduplicato(cmd2, id ?? "", insid ?? "");

                        // Receives the master connection, the new target id and the import list by
                        // ref, so any change it makes to the list reaches the file written at the
                        // end.
                        new promozioni(ip_server, elenco_negozi, elenco_negozi_tutti).genera_insert_dapremio(connMaster, insid, true, ref statement_daeseguire);

                        DataTable tab_soglietarget_dipendenti = new DataTable();
                        // Employee thresholds of the source target with p1 set. They carry both a
                        // track and a service, and both must be remapped.
                        sql = "select * from soglie_target_dipendenti  where id_target=" + id + " and p1<>'' and p1 is not null";
                        da2 = new MySqlDataAdapter(sql, connMaster);
                        da2.Fill(tab_soglietarget_dipendenti);
                        foreach (DataRow dr_std in tab_soglietarget_dipendenti.Rows)
                        {
                            string id_sog_dip = dr_std["id"]?.ToString() ?? "";
                            string id_pista = dr_std["id_pista"]?.ToString() ?? "";
                            string id_servizio = (dr_std["id_servizio"]?.ToString() ?? "");
                            string p1 = dr_std["p1"]?.ToString() ?? "";
                            string p2 = dr_std["p2"]?.ToString() ?? "";
                            string p3 = dr_std["p3"]?.ToString() ?? "";
                            string p4 = dr_std["p4"]?.ToString() ?? "";
                            string p5 = dr_std["p5"]?.ToString() ?? "";
                            p1 = p1.Equals("") ? null : p1;
                            p2 = p2.Equals("") ? null : p2;
                            p3 = p3.Equals("") ? null : p3;
                            p4 = p4.Equals("") ? null : p4;
                            p5 = p5.Equals("") ? null : p5;


                            string id_pista_nuovo = "";
                            string id_servizio_nuovo = "";

                            DataRow[] dri = dt_gruppi.Select("id_vecchio='" + id_pista + "'");
                            if (dri.Length != 0) id_pista_nuovo = dri[0]["id_nuovo"]?.ToString() ?? "";

                            DataRow[] drs = dt_contributi.Select("id_vecchio='" + id_servizio + "'");
                            if (drs.Length != 0) id_servizio_nuovo = drs[0]["id_nuovo"]?.ToString() ?? "";

                            // Copied only when the track and the service both have copies. An
                            // id_servizio that is empty, or belongs to a contribution not copied,
                            // finds no mapping and the row is skipped. p1 to p5 come from the
                            // source row through the insert-select.
                            if (!id_pista_nuovo.Equals("") && !id_servizio_nuovo.Equals(""))
                            {
                                sql = "insert into soglie_target_dipendenti(id_dipendente,dipendente,id_salvadanaio,id_pista,id_servizio,soglie_suattivazioni,id_target,p1,p2,p3,p4,p5) ";
                                sql = sql + " select id_dipendente,dipendente,id_salvadanaio," + id_pista_nuovo + "," + id_servizio_nuovo + ",soglie_suattivazioni," + insid + ",p1,p2,p3,p4,p5 from soglie_target_dipendenti where id=" + id_sog_dip;
                                cmd2.CommandText = sql;
                                cmd2.ExecuteNonQuery();
                            }
                        }

                        DataTable tab_soglietarget_dipendenti_2 = new DataTable();
                        // The other employee thresholds of the source target, those with p1 empty
                        // or NULL, are copied without any lookup. The new target id replaces
                        // id_target, and id_pista and id_servizio are not in the column list.
                        sql = "select * from soglie_target_dipendenti  where id_target=" + id + " and (p1='' or p1 is null)";
                        da2 = new MySqlDataAdapter(sql, connMaster);
                        da2.Fill(tab_soglietarget_dipendenti_2);
                        foreach (DataRow dr_std_2 in tab_soglietarget_dipendenti_2.Rows)
                        {
                            string id_sog_dip_2 = dr_std_2["id"]?.ToString() ?? "";

                            sql = "insert into soglie_target_dipendenti(id_dipendente,dipendente,id_salvadanaio,s1,s2,s3,s4,s5,c1,c2,c3,c4,c5,soglie_suattivazioni,id_target,obiettivo) ";
                            sql = sql + " select id_dipendente,dipendente,id_salvadanaio,s1,s2,s3,s4,s5,c1,c2,c3,c4,c5,soglie_suattivazioni," + insid + ",obiettivo from soglie_target_dipendenti  where id=" + id_sog_dip_2;
                            cmd2.CommandText = sql;
                            cmd2.ExecuteNonQuery();
                        }

                        //# PISTE MANUALI/GARA

                        //#INIZIO CREAZIONE COPIA gEMELLA PISTE
                        DataTable tab_soglietarget_dipendenti_3 = new DataTable();
                        // Selects across the whole table, not by target: rows with no target and
                        // no service, a track, and p1 empty. Only rows whose tracks map to groups
                        // of this copy get a twin, so the group map is what narrows the set.
                        sql = "select * from soglie_target_dipendenti  where id_target is null and id_pista>0 and id_servizio is null and (p1='' or p1 is null)";
                        da2 = new MySqlDataAdapter(sql, connMaster);
                        da2.Fill(tab_soglietarget_dipendenti_3);
                        foreach (DataRow dr_std_3 in tab_soglietarget_dipendenti_3.Rows)
                        {
                            string id_sog_dip_3 = dr_std_3["id"]?.ToString() ?? "";
                            string piste = "";
                            string id_pista = dr_std_3["id_pista"]?.ToString() ?? "";
                            string id_piste_collegate = dr_std_3["id_piste_collegate"]?.ToString() ?? "";
                            string piste_collegate = dr_std_3["piste_collegate"]?.ToString() ?? "";

                            // Remaps each ';'-separated linked track and drops those without a
                            // copy. For example, "3;7" with only 3 mapped to 21 becomes "21;", and
                            // with none mapped the field becomes empty.
                            if(!id_piste_collegate.Equals(""))
                            {
                                string idcoll_new = "";
                                string[] arr_id_coll = id_piste_collegate.Split(';');

                                foreach(string idcoll_old in arr_id_coll)
                                {
                                    DataRow[] idpista_nuova = dt_gruppi.Select("id_vecchio='" + idcoll_old.Trim() + "'");
                                    
                                    if(idpista_nuova.Length != 0)
                                    {
                                        string idcoll_new_tmp = idpista_nuova[0]["id_nuovo"]?.ToString() + ";";

                                        idcoll_new += idcoll_new_tmp;
                                    }
                                    
                                }
                                id_piste_collegate = idcoll_new;
                            }

                            // A single id maps to the bare new id, or stays empty. A ';' list is
                            // rebuilt from its mapped entries, each followed by ';', so "4;9" with
                            // both mapped to 30 and 35 becomes "30;35;".
                            if (!id_pista.Contains(";"))
                            {
                                DataRow[] idpista_nuova = dt_gruppi.Select("id_vecchio='" + id_pista + "'");
                                if (idpista_nuova.Length != 0)
                                    piste = idpista_nuova[0]["id_nuovo"]?.ToString() ?? "";
                            }

                            else
                            {
                                string[] arr_id_pista = id_pista.Split(';');

                                foreach(string pdv in arr_id_pista)
                                {
                                    DataRow[] idpista_nuova = dt_gruppi.Select("id_vecchio='" + pdv.Trim()+ "'");
                                    if (idpista_nuova.Length != 0)
                                    {
                                        string idpista_nuova_tmp = idpista_nuova[0]["id_nuovo"]?.ToString() + ";" ;
                                        piste += idpista_nuova_tmp;
                                    }
                                }
                            }

                            // A twin is inserted only when at least one track mapped. It points at
                            // the new groups and at the new target through id_target_riferimento,
                            // and the source row is left as it is.
                            if (!piste.Equals(""))
                            {
                                sql = "insert into soglie_target_dipendenti(id_dipendente,dipendente,id_salvadanaio,s1,s2,s3,s4,s5,c1,c2,c3,c4,c5,soglie_suattivazioni,id_pista,obiettivo,id_piste_collegate,piste_collegate,piste,piste_sommate,id_target_riferimento) ";
                                sql = sql + " select id_dipendente,dipendente,id_salvadanaio,s1,s2,s3,s4,s5,c1,c2,c3,c4,c5,soglie_suattivazioni,'" + piste + "',obiettivo,'" + id_piste_collegate + "',piste_collegate,piste,piste_sommate," + insid + " from soglie_target_dipendenti where id=" + id_sog_dip_3;
                                cmd2.CommandText = sql;
                                cmd2.ExecuteNonQuery();
                            }
                        }



                        //#FINE CREAZIONE COPIA gEMELLA PISTE


                        DataTable tab_bonus = new DataTable();
                        // Bonuses of the source target, matched through id_premio.
                        sql = "select * from target_bonus where id_premio=" + id;
                        da2 = new MySqlDataAdapter(sql, connMaster);
                        da2.Fill(tab_bonus);
                        foreach (DataRow dr_bonus in tab_bonus.Rows)
                        {
                            string id_bonus_old = dr_bonus["id"]?.ToString() ?? "";
                            string configurazione = dr_bonus["configurazione"]?.ToString() ?? "";

                            if (!configurazione.Equals(""))
                            {
                                string new_configurazione = "";
                                // configurazione holds ';'-separated alternatives, each an
                                // '&'-joined list of group ids. Each id is remapped through the
                                // group map and unmapped ids are dropped, while every alternative
                                // still gets its ';'. For example, "3&7;9" with 3 mapped to 21, 7
                                // to 22 and 9 unmapped gives "21&22;;".
                                string[] configurazioni_multiple = configurazione.Split(';');
                                foreach (string configurazione_multipla in configurazioni_multiple)
                                {
                                    string new_configurazione_multipla = "";
                                    string[] contributi = configurazione_multipla.Split('&');

                                    foreach (string contributo in contributi)
                                    {
                                        DataRow[] drs = dt_gruppi.Select("id_vecchio='" + contributo.Trim() + "'");
                                        if (drs.Length != 0)
                                        {
                                            string new_contributo = drs[0]["id_nuovo"]?.ToString() ?? "";
                                            if (!new_configurazione_multipla.Equals(""))
                                                new_configurazione_multipla = new_configurazione_multipla + "&" + new_contributo;
                                            else
                                                new_configurazione_multipla = new_contributo;
                                        }
                                    }
                                    new_configurazione = new_configurazione + new_configurazione_multipla + ";";
                                }

                                if (!new_configurazione.Equals(""))
                                {
                                    sql = "insert into target_bonus(id_premio,titolo,configurazione,s1,s2,s3,s4,s5,c1,c2,c3,c4,c5,id_tipo_bonus,azienda,numcodice,soglia_raggiunta,compenso_ottenuto) select ";
                                    sql = sql + insid + ",titolo,'" + new_configurazione + "',";
                                    sql = sql + "s1,s2,s3,s4,s5,c1,c2,c3,c4,c5,id_tipo_bonus,azienda,numcodice,soglia_raggiunta,compenso_ottenuto from target_bonus where id=" + id_bonus_old;
                                    cmd2.CommandText = sql;
                                    cmd2.ExecuteNonQuery();
                                    // Apart from the opening statements, these bonus inserts are
                                    // the only statements built in this method that go into the
                                    // import list. The other inserts built here are executed on
                                    // the master database without being added.
                                    statement_daeseguire.Add(sql);
                                }

                            }
                        }

                    }
                }


                catch (Exception f)
                {
                    throw f;
                }

                

            }

            // Writes the collected statements through scrivi_blocco_sqlcodificato, with the new
            // target id in the header and TARGET_DUPLICATO as the block type, then returns that
            // id.
            if (statement_daeseguire.Count > 1)
            {
                //scrittura su file che il punto vendita può importare
                DB_Utility db_utility = new DB_Utility(ip_server, elenco_negozi_tutti);
                db_utility.scrivi_blocco_sqlcodificato(statement_daeseguire, "$TARGET_DUPLICATO;" + insid + "$", "TARGET_DUPLICATO", insid);

                return Convert.ToInt32(insid);
            }

            else
                return Convert.ToInt32(insid);
        }
    }
}
