/*
 * Creates, updates, copies and deletes the rows behind a target: the target row in premi, its
 * tracks in gruppi_target, their thresholds in soglie_target_new and the service items in
 * contributo_premio. Every method reads its inputs from fields of the partial target class, such
 * as ip_server, idtarget, idpista and titolo_pista, so callers must set those fields before the
 * call. Each method opens its own connection with connect_master and closes it when done. Most
 * statements that change data are also handed, as the same SQL text, to
 * DB_Utility.scriviSqlInLocale, and inserts first take the master's last_insert_id so the local
 * insert carries the same id. Tracks can be grouped under a parent track: the parent's thresholds
 * are copied to each child with id_soglia_raggruppamento pointing back to the source threshold,
 * and several methods keep those copies in step.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace AlraLix
{
    public partial class target
    {
        /// <summary>
        /// Inserts a new target into premi on the master and returns its new id, or throws. The
        /// same row, with that id given explicitly, is then written locally.
        /// </summary>
        public int inserisci_target()
        {
            MySqlConnection conn = null;
            int righe = 0;
            string sql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);



                // Every new row gets the literal 1 in the target column and 'SI' in visibile.
                // mail, homepage and download_automatico are written unquoted, so their ToString
                // output must be a literal MySQL accepts.
                sql = "insert into premi(orario_email,destinatari_email,tipo_soglia,titolo,data_dal,data_al,target,codice_target,visibile,email,homepage,id_operatore,download_automatico) values ";
                sql += "('"+MySqlHelper.EscapeString(orario_email)+"','"+MySqlHelper.EscapeString(destinatari_email_)+"','" + tipo_soglia + "','" + titolo_target.ToString().Replace("'", "''") + "','" + dal_target + "','" + al_target + "', 1 ,'" + codice_target.ToString().Replace("'", "''") + "','SI'," + mail.ToString() + "," + homepage.ToString() + "," + idOperatoreTelefonico + "," + download_automatico.ToString() + ");select last_insert_id()";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // The batch runs the insert and then select last_insert_id(). The insert returns
                // no result set, so ExecuteScalar yields the id of the row just inserted, for
                // example "57".
                String id = cmd.ExecuteScalar().ToString();
                // With "57" the method returns 57. int.Parse throws if the scalar is not an
                // integer string.
                righe = int.Parse(id);
                cmd.Dispose();
                
                //Aggiungo il target anche in locale
                sql = "insert into premi(orario_email,destinatari_email,tipo_soglia,titolo,data_dal,data_al,target,codice_target,visibile,id,email,homepage,id_operatore,download_automatico) values ";
                // This uses the same values as the master insert plus the id column set to the
                // master's id, so both copies of the row share one key and no last_insert_id is
                // needed here.
                sql += "('" + MySqlHelper.EscapeString(orario_email) + "','" + MySqlHelper.EscapeString(destinatari_email_) + "','" + tipo_soglia + "','" + titolo_target.ToString().Replace("'", "''") + "','" + dal_target + "','" + al_target + "', 1 ,'" + codice_target.ToString().Replace("'", "''") + "','SI'," + id + "," + mail.ToString() + "," + homepage.ToString() + "," + idOperatoreTelefonico + "," + download_automatico.ToString() + ")";

                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
            catch (Exception ex)
            {
                // The message goes to standard error before the exception is rethrown to the
                // caller.
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                // conn is still null when connect_master itself threw, hence the null-conditional
                // close.
                conn?.Close();
            }
            return righe;
        }

        /// <summary>
        /// Dissolves a grouping. It detaches every track whose parent is group id, then deletes the
        /// threshold copies made from each of the group's own thresholds. The group's own
        /// thresholds stay. id is pasted into the SQL as a bare number.
        /// </summary>
        public void elimina_raggruppamento(string id)
        {
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            // Child tracks lose both the parent name and the parent id. In this method 0 marks no
            // parent.
            string sql = "update gruppi_target set gruppo_padre='',id_gruppo_padre=0 where id_gruppo_padre=" + id;
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.ExecuteNonQuery();
            new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);

            // Reads the group's own thresholds. Copies made for child tracks point back at these
            // ids through id_soglia_raggruppamento.
            sql = "select id from soglie_target_new where idgruppo=" + id;
            cmd = new MySqlCommand(sql, conn);
            using (MySqlDataAdapter objDA = new MySqlDataAdapter(sql, conn))
            {
                DataTable dtSoglie = new DataTable();
                objDA.Fill(dtSoglie);
                foreach (DataRow row in dtSoglie.Rows)
                {
                    string id_soglia_raggruppamento = row["id"].ToString();
                    // Example: group threshold 100 was copied to child tracks as rows with
                    // id_soglia_raggruppamento=100. This statement removes all of those rows at
                    // once, and each delete is also written locally.
                    sql = "delete from soglie_target_new where id_soglia_raggruppamento=" + id_soglia_raggruppamento;
                    cmd = new MySqlCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }
            }
            conn.Close();
        }

        /// <summary>
        /// Makes track id_pista a child of group id_gruppo, named gruppo, and gives it a copy of
        /// the group's thresholds labelled with pista_Associata. Any failure is replaced by one
        /// generic exception, so the original cause does not reach the caller.
        /// </summary>
        public void aggiungi_pista_agruppo(string id_pista, string id_gruppo, string gruppo, string pista_Associata)
        {
            try
            {
                // Doubling single quotes lets a name such as "l'area" sit inside the quoted SQL
                // literal.
                gruppo = gruppo.Replace("'", "''");
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                MySqlCommand cmdAzioni = conn.CreateCommand();
                // The track's existing thresholds are removed first, so associating the same track
                // twice leaves one set of copies rather than two.
                string azioneSQL = "delete from soglie_target_new where idgruppo=" + id_pista;
                cmdAzioni = conn.CreateCommand();
                cmdAzioni.CommandText = azioneSQL;
                cmdAzioni.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(azioneSQL);
                // AGGIUNGO PISTA AL GRUPPO TARGET
                azioneSQL = "update gruppi_Target set gruppo_padre='" + gruppo + "', id_gruppo_padre=" + id_gruppo + " where id=" + id_pista;
                cmdAzioni.CommandText = azioneSQL;
                cmdAzioni.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(azioneSQL);
                // AGGIUNGO LE SOGLIE PER LA PISTA ASSOCIATA
                azioneSQL = "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda,id_soglia_raggruppamento) select " + id_pista + ",'" + pista_Associata.Replace("'", "''") + "',min,max,premio,azienda,id from soglie_target_new where idgruppo=" + id_gruppo;
                cmdAzioni.CommandText = azioneSQL;
                cmdAzioni.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception)
            {
                throw new Exception("ERRORE ASSOCIAZIONE PISTA A GRUPPO");
            }
        }

        /// <summary>
        /// Detaches a track from its group and deletes every threshold whose idgruppo is the track,
        /// which covers the copies made by aggiungi_pista_agruppo. Both statements are also written
        /// locally. Failures become one generic exception with the same text as the association
        /// error.
        /// </summary>
        public void rimuovi_pista_dagruppo(string id_pista)
        {
            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                MySqlCommand cmdAzioni;
                // RIMUOVO PISTA DAL GRUPPO TARGET
                string azioneSQL = "update gruppi_Target set gruppo_padre='', id_gruppo_padre='' where id=" + id_pista;
                cmdAzioni = conn.CreateCommand();
                cmdAzioni.CommandText = azioneSQL;
                cmdAzioni.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(azioneSQL);
                // CANCELLO LE SOGLIE COLLEGATE
                azioneSQL = "delete from soglie_target_new where idgruppo=" + id_pista;
                cmdAzioni = conn.CreateCommand();
                cmdAzioni.CommandText = azioneSQL;
                cmdAzioni.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(azioneSQL);
                conn.Close();
            }
            catch (Exception)
            {
                throw new Exception("ERRORE ASSOCIAZIONE PISTA A GRUPPO");
            }
        }

        /// <summary>
        /// Returns every gruppi_target row whose parent is id_gruppo, that is, the tracks
        /// associated with the group. Any error becomes a generic exception. The query matches the
        /// one in dammi_piste_gruppo.
        /// </summary>
        public DataTable dammi_piste_associate_agruppo(string id_gruppo)
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                string sql = "select * from gruppi_Target where id_gruppo_padre=" + id_gruppo;
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception)
            {
                throw new Exception("IMPOSSIBILE TROVARE LE PISTE DEL GRUPPO");
            }

            return dt;
        }

        /// <summary>
        /// Lists the tracks that could join group id_gruppo: tracks with no parent, other than the
        /// group itself, that belong to the same target as the group and are not groupings
        /// themselves.
        /// </summary>
        public DataTable dammi_piste_associabili_agruppo(string id_gruppo)
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                // Example: group 10 belongs to target 5. The result holds every track of target 5
                // with id_gruppo_padre='' and raggruppamento=0, except row 10.
                string sql = "select * from gruppi_Target where id_gruppo_padre='' and id<>" + id_gruppo + " and id_target in (select id_target from gruppi_target where id=" + id_gruppo + ") and raggruppamento=0";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception)
            {
                throw new Exception("IMPOSSIBILE TROVARE LE PISTE ASSOCIABILI AL GRUPPO");
            }

            return dt;
        }

        /// <summary>
        /// This runs the same query as dammi_piste_associate_agruppo and returns the same rows.
        /// </summary>
        public DataTable dammi_piste_gruppo(string id_gruppo)
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                string sql = "select * from gruppi_Target where id_gruppo_padre=" + id_gruppo;
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception)
            {
                throw new Exception("IMPOSSIBILE TROVARE LE PISTE DEL GRUPPO");
            }

            return dt;
        }

        /// <summary>
        /// Inserts a service item into contributo_premio on the master, copies it locally under the
        /// same id, and returns that id.
        /// </summary>
        public int inserisci_voceServizio()
        {
            MySqlConnection conn = null;
            string sql = "";
            int id_scalato = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Decimal fields are converted by replacing the comma with a dot, so "12,5" is
                // written as 12.5. punti and punti_dipendente go in unquoted, so an empty value
                // there makes the statement fail.
                sql = "insert into contributo_premio(id_Servizio_collegato,titolo,valore,id_premio,idgruppo,gruppo,soglia,valenza,canone,valenza_compenso,peso_percentuale,punti,punti_dipendente) values (" +
                    id_servizio_collegato + ",'" + titolo_voceServizio.ToString().Replace("'", "''") + "','" + valore_voceServizio + "','" + id_premio_voceServizio + "','" + id_gruppo_voceServizio + "','" + gruppo_voceServizio.ToString().Replace("'", "''") + "','" + soglia_voceServizio + "','" + 
                    valenza + "','" + valore_canoneServizio.ToString().Replace(",", ".") + "','" + valenza_compenso + "','" + peso_percentuale + "'," + punti.Replace(",", ".") + "," + punti_dipendente.Replace(",",".") + "); select last_insert_id();";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // The id comes from last_insert_id, read through ExecuteScalar in the same way as
                // in inserisci_target.
                id_scalato = int.Parse(cmd.ExecuteScalar().ToString());
                //Aggiungo il contributo anche in locale
                if (id_scalato > 0)
                {
                    // The local copy names the id column explicitly, so both databases hold the
                    // item under the same key. It is written only when the master returned a
                    // positive id.
                    sql = "insert into contributo_premio(id_servizio_collegato,id,titolo,valore,id_premio,idgruppo,gruppo,soglia,valenza,canone,valenza_compenso,peso_percentuale,punti,punti_dipendente) values (" +
                        id_servizio_collegato + "," + id_scalato.ToString() + ",'" + titolo_voceServizio.ToString().Replace("'", "''") + "','" + valore_voceServizio + "','" + id_premio_voceServizio + "','" +
                        id_gruppo_voceServizio + "','" + gruppo_voceServizio.ToString().Replace("'", "''") + "','" + soglia_voceServizio + "','" + valenza + "','" + valore_canoneServizio.ToString().Replace(",", ".") +
                            "','" + valenza_compenso + "','" + peso_percentuale + "'," + punti.Replace(",", ".") + "," + punti_dipendente.Replace(",", ".") + ");";
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return id_scalato;
        }

        /// <summary>
        /// Inserts a track into gruppi_target on the master, writes it locally under the same id,
        /// and returns that id.
        /// </summary>
        public int inserisci_pista()
        {
            MySqlConnection conn = null;
            int pista = 0;
            string sql = "";
            conn = new Connessione().connect_master(ip_server);
            try
            {
                sql = "insert into gruppi_target(tipologia,id_target,gruppo,tipo,avanzamento_visibile,avanzamenti_tutti_visibile,raggruppamento,id_salvadanaio,titolo_salvadanaio,visibile_target,visibile_prevendita,id_pistacollegata,operatore_pistacollegata,soglie_invertite,gate,id_gate) values ";
                // tipologia and soglie_invertite are written unquoted. The boolean flags and the
                // other values are quoted, with the flags rendered through ToString.
                sql += "(" + tipologia.ToString() + ",'" + idtarget + "','" + titolo_pista.ToString().Replace("'", "''") + "','" + tipo_pista + "','" + visibile_avanzamento.ToString() + "','" + visibile_avanzamento_tutti.ToString() + "','" + raggruppamento + "','" + id_salvadanaio + "','" + titolo_salvadanaio + "','" + visibile_target.ToString() + "','" + visibile_prevendita.ToString() + "','" + idpista_collegata + "','" + operatore_su_collegata + "'," + soglie_invertite.ToString() + ",'" + gate.ToString() + "','" + id_gate + "'); select last_insert_id()";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.CommandText = sql;
                // The id is kept as a string and reused verbatim in the local SQL.
                String id = cmd.ExecuteScalar().ToString();
                pista = int.Parse(id);
                //Aggiungo la pista anche in locale

                sql = "delete from gruppi_target where id='" + id + "'; insert into gruppi_target(id,tipologia,id_target,gruppo,tipo,avanzamento_visibile,avanzamenti_tutti_visibile,raggruppamento,id_salvadanaio,titolo_salvadanaio,visibile_target,visibile_prevendita,id_pistacollegata,operatore_pistacollegata,soglie_invertite,gate,id_gate) values ";
                // The values repeat the master insert with the master id first. The delete built
                // just before removes any local row already holding that id, so the insert
                // replaces it rather than clashing on the key.
                sql += "('" + id + "'," + tipologia.ToString() + ",'" + idtarget + "','" + titolo_pista.ToString().Replace("'", "''") + "','" + tipo_pista + "','" + visibile_avanzamento.ToString() + "','" + visibile_avanzamento_tutti.ToString() + "','" + raggruppamento + "','" + id_salvadanaio + "','" + titolo_salvadanaio + "','" + visibile_target.ToString() + "','" + visibile_prevendita.ToString() + "','" + idpista_collegata + "','" + operatore_su_collegata + "'," + soglie_invertite.ToString() + ",'" + gate.ToString() + "','" + id_gate + "')";

                cmd.Dispose();
                // The local write comes after the master insert has succeeded. If it throws, the
                // master row already exists and the exception still propagates.
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return pista;
        }

        /// <summary>
        /// Adds a threshold to track idpista and the same threshold to every child track of
        /// idpista, linking each copy to the new threshold through id_soglia_raggruppamento.
        /// Nothing here is written locally. Failures are logged and rethrown.
        /// </summary>
        public void inserisci_Soglie()
        {
            MySqlConnection conn = null;
            string sql = "";
            string id = "";
            Boolean esito = false;
            try
            {
                // The azienda field is overwritten with its escaped form, so it stays escaped on
                // the instance after the call.
                azienda = azienda.Replace("'", "''");
                conn = new Connessione().connect_master(ip_server);
                sql = "insert into soglie_target_new(azienda,idgruppo,gruppo,min,max,premio,id_soglia_raggruppamento,premio_secondario,fte) values (";
                // min, max and fte have commas turned into dots, for example "1,5" becomes "1.5",
                // and are passed quoted.
                sql += "'" + azienda + "','" + idpista + "','" + titolo_pista.ToString().Replace("'", "''") + "','" + sogliaMin.Replace(",", ".") + "','" + sogliaMax.Replace(",", ".") + "','" + premio + "','" + id_soglia_raggruppamento + "','" + premio_secondario + "','" + fte.Replace(",", ".") + "');select last_insert_id();";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // This is the id of the new threshold from last_insert_id. It is reused unquoted
                // in the copy statement below.
                id = cmd.ExecuteScalar().ToString();
                if (int.Parse(id) > 0)
                {
                    esito = true;
                }                
                sql = "insert into soglie_target_new(azienda,idgruppo,gruppo,min,max,premio,id_soglia_raggruppamento,premio_secondario,fte) ";
                // Example: new threshold 300 on group 10, whose children are tracks 21 and 22. The
                // insert-select adds two rows with idgruppo 21 and 22, each child's own gruppo
                // name, the same bounds and prizes, and id_soglia_raggruppamento 300. With no
                // children it inserts nothing.
                sql += " select '" + azienda + "',id,gruppo,'" + sogliaMin.Replace(",", ".") + "','" + sogliaMax.Replace(",", ".") + "','" + premio + "'," + id + ",'" + premio_secondario + "','" + fte.Replace(",", ".") + "' from gruppi_target where id_gruppo_padre=" + idpista;
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Updates target idtarget in premi and renames the article whose codice equals
        /// codice_target to the new title. It returns the number of premi rows changed. Both
        /// statements are written locally only when the premi update changed at least one row.
        /// </summary>
        public int update_target()
        {
            int righe = 0;
            Boolean esito = false;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            try
            {                
                string sql = "update premi set destinatari_email='" + destinatari_email_.Replace("'", "''") + "',orario_email='" + orario_email.Replace("'", "''") + "', tipo_soglia='" + tipo_soglia + "', homepage=" + homepage.ToString() + ", email=" + mail.ToString() + ",titolo='" + titolo_target.ToString().Replace("'", "''") + "',data_dal='" + dal_target + "',data_al='" + al_target + "' ,id_operatore='" + idOperatoreTelefonico + "',download_automatico=" + download_automatico.ToString() + " where id='" + idtarget + "'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                //SE MODIFICO IL TARGET E ANCHE IL NOME DEL TARGET ALLORA DEVO AGGIORNARE ANCHE IL TITOLO NEGLI ARTICOLI
                string sql2 = "update articolo set descrizione='" + titolo_target.ToString().Replace("'", "''") + "' where codice='" + MySqlHelper.EscapeString(codice_target.ToString()) + "'";
                cmd.CommandText = sql2;
                cmd.ExecuteNonQuery();
                // righe still holds the premi count. The article update's count is not kept.
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                if(esito)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);

                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql2);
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
            return righe;
        }

        /// <summary>
        /// Saves track idpista and spreads its new title to every place shown here that stores a
        /// copy of the group name: the child tracks' gruppo_padre, contributo_premio.gruppo and
        /// soglie_target_new.gruppo. Each statement is written locally right after it runs.
        /// </summary>
        public int update_gruppo()
        {
            int righe = 0;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "update gruppi_target set  tipologia=" + tipologia.ToString() + ",gruppo='" + titolo_pista.ToString().Replace("'", "''") + "',tipo='" + tipo_pista + "',soglie_invertite=" + soglie_invertite.ToString() + ",avanzamento_visibile='" + visibile_avanzamento.ToString() + "',avanzamenti_tutti_visibile='" + visibile_avanzamento_tutti.ToString() + "',raggruppamento='" + raggruppamento + "',id_salvadanaio='" + id_salvadanaio + "',titolo_salvadanaio='" + titolo_salvadanaio + "',visibile_target='" + visibile_target.ToString() + "' ,visibile_prevendita='" + visibile_prevendita.ToString() + "',id_pistacollegata='" + idpista_collegata + "' ,operatore_pistacollegata='" + operatore_su_collegata + "',gate='"+gate.ToString()+"',id_gate='"+id_gate+"' where id='" + idpista + "'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                //MODIFICO ANCHE IL NUOVO TITOLO DEL GRUPPO PER LE PISTE ASSOCIATE
                sql = " update gruppi_target set gruppo_padre='" + titolo_pista.Replace("'", "''") + "' where id_gruppo_padre=" + idpista;
                cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                //MODIFICO IL GRUPPO NELLE VOCI SERVIZIO
                sql = " update contributo_premio set gruppo='" + titolo_pista.ToString().Replace("'", "''") + "' where idgruppo=" + idpista;
                cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                //MODIFICO IL GRUPPO NELLE CORE
                sql = " update soglie_target_new set gruppo='" + titolo_pista.ToString().Replace("'", "''") + "' where idgruppo=" + idpista;
                cmd = new MySqlCommand(sql, conn);
                // righe is overwritten by each statement, so the method returns the number of
                // soglie_target_new rows touched by this last update, not the gruppi_target count.
                righe = cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return righe;
        }

        /// <summary>
        /// Updates threshold idsoglia and propagates min and max to every copy whose
        /// id_soglia_raggruppamento is idsoglia. The prizes are propagated too when aggiorna_premio
        /// is true. Both statements run as one batch on the master only.
        /// </summary>
        public int update_soglie(bool aggiorna_premio)
        {
            azienda = azienda.Replace("'", "''");
            int righe = 0;
            Boolean esito = false;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            try
            {
                // The first statement rewrites the threshold itself, including its track, group
                // name and company.
                string sql = "update soglie_target_new set azienda='" + azienda + "',idgruppo='" + idpista + "',gruppo='" + titolo_pista.Replace("'", "''") + "',min='" + sogliaMin.Replace(",", ".") + "',max='" + sogliaMax.Replace(",", ".") + "',premio='" + premio + "',premio_secondario='"+premio_secondario+"',fte='"+fte.Replace(",",".")+"' where id='" + idsoglia + "';";
                // The second statement touches only the copies. Their idgruppo, gruppo and azienda
                // stay unchanged, because each copy belongs to a child track.
                sql += "update soglie_target_new  set min='" + sogliaMin.Replace(",", ".") + "',max='" + sogliaMax.Replace(",", ".") + "'";
                // Example: with aggiorna_premio false, the copies of threshold 300 get the new
                // bounds but keep their own premio and premio_secondario.
                if (aggiorna_premio)
                    sql += ",premio='" + premio + "',premio_secondario='" + premio_secondario + "' ";
                sql += " where id_soglia_raggruppamento='" + idsoglia + "'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return righe;
        }
        /// <summary>
        /// Copies track idpista's thresholds from one store to another. Companies are stored as
        /// "$PDV$" followed by the store id. The destination's existing thresholds for the track,
        /// and their copies, are deleted first. Then each source threshold is duplicated along with
        /// its child copies. Nothing here is written locally.
        /// </summary>
        public int copia_soglie(String id_negoziopartenza,String id_negoziodestinazione,string idpista)
        {
            azienda = azienda.Replace("'", "''");
            int righe = 0;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            try
            {
                //DEVO PRIMA CERCARE SE ESISTONO GIA DELLE SOGLIE PER QUELL'ESERCIZIO
                string sql = "select id from soglie_target_new where idgruppo='"+idpista+"' and azienda='$PDV$"+id_negoziodestinazione+"'";
                MySqlCommand cmd = conn.CreateCommand();
                DataTable dt = new DataTable();
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                sql = "";
                foreach (DataRow row in dt.Rows)
                {
                    // Each destination threshold is removed together with every row whose
                    // id_soglia_raggruppamento points to it, so copies under child tracks go with
                    // it.
                    sql = "delete from soglie_target_new where id='" + row["id"] + "' or id_soglia_raggruppamento='"+row["id"]+"';";

                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                // The loop below reads only id from each row. The insert statements re-read the
                // other columns from the table.
                sql = "select id,idgruppo,gruppo,min,max,premio,'$PDV$"+id_negoziodestinazione+"',0,premio_secondario,fte from soglie_target_new where idgruppo = "+idpista+" and azienda = '$PDV$"+id_negoziopartenza+"'";
                DataTable dtOrigine = new DataTable();
                da = new MySqlDataAdapter(sql, conn);
                da.Fill(dtOrigine);
                foreach (DataRow row in dtOrigine.Rows)
                {
                    sql = "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda,id_soglia_raggruppamento,premio_secondario,fte) ";
                    // Duplicates the source threshold with azienda set to the destination and
                    // id_soglia_raggruppamento 0, which marks it as a threshold of its own. The
                    // batch returns the new id.
                    sql += " select idgruppo,gruppo,min,max,premio,'$PDV$" + id_negoziodestinazione + "',0,premio_secondario,fte from soglie_target_new where id='" + row["id"] + "';select last_insert_id();";
                    cmd.CommandText = sql;
                    int id_impianto = Convert.ToInt32(cmd.ExecuteScalar());
                    sql = "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda,id_soglia_raggruppamento,premio_secondario,fte) ";
                    // Example: source threshold 200 has a copy 201 under child track 21, and the
                    // new threshold is 300. This adds a row for track 21 with azienda '$PDV$7' and
                    // id_soglia_raggruppamento 300. Source copies are matched by their link only,
                    // whatever their azienda.
                    sql += " select idgruppo,gruppo,min,max,premio,'$PDV$" + id_negoziodestinazione + "'," + id_impianto.ToString() + ",premio_secondario,fte from soglie_target_new where id_soglia_raggruppamento='" + row["id"] + "'";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            // Nothing assigns righe, so the method returns 0 whenever it does not throw.
            return righe;
        }
        /// <summary>
        /// Updates service item idvoceServizio. When raccogli_canone is false, it also sets the
        /// same fee on the dettagli_carscar rows whose id_sotto_premio is the item. The whole batch
        /// is written locally only when the master reported changed rows.
        /// </summary>
        public int update_voce()
        {
            int righe = 0;
            Boolean esito = false;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            try
            {
                // An empty linked-service id becomes "0" because the value is written unquoted.
                // The field itself keeps "0" after the call.
                if (id_servizio_collegato.Equals(""))
                    id_servizio_collegato = "0";
                // punti and punti_dipendente are unquoted too, with the comma turned into a dot.
                string sql = "update contributo_premio set  punti=" + punti.Replace(",",".") + ",punti_dipendente="+punti_dipendente.Replace(",",".")+",id_servizio_collegato=" + id_servizio_collegato + ",canone='" + valore_canoneServizio.ToString().Replace(",", ".") + "', titolo='" + titolo_voceServizio.ToString().Replace("'", "''") + "',valore='" + valore_voceServizio + "',valenza='" + valenza + "',valenza_compenso='" + valenza_compenso + "',peso_percentuale='" + peso_percentuale + "' where id='" + idvoceServizio + "';";
                if(raccogli_canone == false)
                    sql += "update dettagli_carscar set canone='" + valore_canoneServizio.ToString().Replace(",", ".") + "' where id_sotto_premio='" + idvoceServizio + "';";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                if(esito)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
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
            return righe;
        }

        /// <summary>
        /// Moves service item idvoceServizio to track id_gruppo_voceServizio and stores
        /// titolo_pista as its group name, so titolo_pista must hold the destination track's title.
        /// The change is written locally only if a row changed, and the method returns the number
        /// of rows changed.
        /// </summary>
        public int update_voce_sposta()
        {
            int righe = 0;
            Boolean esito = false;
            MySqlConnection conn = null;
            conn = new Connessione().connect_master(ip_server);
            try
            {
                string sql = "update contributo_premio set idgruppo='"+id_gruppo_voceServizio.Replace("'","''")+"',gruppo='"+titolo_pista.Replace("'","''")+"' where id='" + idvoceServizio + "'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                if (esito)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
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
            return righe;
        }

        /// <summary>
        /// Deletes target idtarget and the data attached to it, in steps: its articles and premi
        /// row, pending employee thresholds, bonuses, thresholds and constraints left without a
        /// parent, and extra-contest rows.
        /// </summary>
        public int cancella_target()
        {
            MySqlConnection conn = null;
            Boolean esito = false;
            int righe = 0;
            string sql = "";
            conn = new Connessione().connect_master(ip_server);
            try
            {
                // Articles go first because their codes are read from the premi row that the
                // second statement removes.
                sql = "delete from articolo where codice in (select codice_target from premi where id='"+idtarget+"');delete from premi where id='"+idtarget+"'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                if (esito)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }
                //CANCELLO ANCHE I TARGET IN SOSPESO DEI DIPENDENTI
                sql = "delete from soglie_target_dipendenti where id_target_riferimento='" + idtarget + "' or id_target='"+idtarget+"'";
                // This employee-threshold delete runs on the master only. Its SQL is replaced
                // before any local write.
                cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                sql = "delete from target_bonus where id_premio='" + idtarget + "'";
                cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                // esito is never reset, so once an earlier step has changed rows, later steps are
                // written locally even when they change none.
                if (esito)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }
                //PER SICUREZZA CANCELLO ANCHE LE SOGLIE NON ASSOCIATE AL TARGET PER VERIFICARE DEI FALLIMENTI
                sql = "delete from soglie_target_new where idgruppo not in (select id from gruppi_target);delete from target_vincoli where id_soglia not in (select id from soglie_target_new);";
                // Thresholds whose track no longer exists go first, then constraints whose
                // threshold no longer exists, so the constraints of thresholds removed by the
                // first statement are caught as well. Both statements cover every target, not only
                // idtarget.
                cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                if (esito)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

                // The target's extra-contest headers are removed first. Details then go if their
                // header is missing or if they carry the target id.
                sql = "delete from target_extragara where id_target=" + idtarget + ";delete from target_extragara_dettagli where ";
                sql += " id_extragara not in (select id from target_extragara) or id_target='" + idtarget + "';";
                cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                if (esito)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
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
            // righe holds only the count from the last step.
            return righe;
        }
        /// <summary>
        /// Removes every duplicate-association row in which idtarget appears on either the new or
        /// the old side. The delete is written locally when any row was removed.
        /// </summary>
        public int cancella_associazione_target_duplicati()
        {
            MySqlConnection conn = null;
            Boolean esito = false;
            int righe = 0;
            string sql = "";
            conn = new Connessione().connect_master(ip_server);
            try
            {
                sql = "delete from associazione_target_duplicati where id_premio='" + idtarget + "' or id_premio_old ='" + idtarget + "'";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                righe = cmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    esito = true;
                }
                cmd.Dispose();
                if (esito)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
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
            return righe;
        }
    }
}
