/*
 * Updates article data in the central npuntocassa schema and spreads each change to the shop
 * databases. Price and cost changes use a central and a shop connection under transactions, either
 * the caller's or their own. They log old and new values on the shop and then either queue the SQL
 * in a list or pass it to DB_Utility.scriviInSql. Most other updates run a statement directly
 * (centrally, or on the shop for availability) and only replay the same text through
 * DB_Utility.scriviSqlInLocale once it has changed rows. The set* methods instead use the caller's
 * connection and collect their statements in a list for the caller. Compatible codes are read,
 * turned into SQL by comparison, or rewritten and replicated, and many changes also clear the
 * article's log_ecommerce rows.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Classe articolo non elenco solo quello che interessa
    /// </summary>
    public partial class articolo
    {

        #region method
        /// <summary>
        /// Update dei prezzi in tutta la rete
        /// </summary>
        public void updatePrezzo_articolo(daticentri magazzino, string codart, string prezzo_nuovo, string prezzo_vecchio, MySqlTransaction tran_principale, MySqlTransaction tran_magazzino,
                                            bool transazione, bool salva_in_npuntocassa, string provenienza, ref ArrayList elenco_script)
        {
            // When transazione is true, both connections come from the caller's transactions and
            // stay open here, so the caller must commit or roll back and then close them.
            // Otherwise this method opens, commits and closes its own pair.
            MySqlConnection conn_principale = null, conn_magazzino = null;
            try
            {
                string strq = "";
                bool update = false;
                int rowupdate = 0;


                // Prices arrive in Italian format: dots are thousands separators and are dropped,
                // then the comma becomes the decimal point. So "1.234,50" becomes "1234.50", and
                // the input must use a comma for decimals, because "12.5" would turn into "125".
                prezzo_nuovo = prezzo_nuovo.Replace(".", "");
                prezzo_nuovo = prezzo_nuovo.Replace(",", ".");

                prezzo_vecchio = prezzo_vecchio.Replace(".", "");
                prezzo_vecchio = prezzo_vecchio.Replace(",", ".");

                DB_Utility db_util = new DB_Utility(ip_server, elenco_negozi_tutti);


                // With transazione true, tran_principale and tran_magazzino must be non-null; with
                // it false, the values passed in are replaced by new transactions on fresh
                // connections.
                if (transazione)
                {
                    conn_principale = tran_principale.Connection;
                    conn_magazzino = tran_magazzino.Connection;
                }
                else
                {
                    //apro connessione principale 
                    conn_principale = new Connessione().connect_master(ip_server);
                    //apro connessione centrale
                    conn_magazzino = new Connessione().connect_shop(magazzino.ip, magazzino.nomedb);

                    //imposto i vari comandi per la transazione
                    tran_principale = conn_principale.BeginTransaction();
                    tran_magazzino = conn_magazzino.BeginTransaction();

                }

                // The new price is spliced in unquoted, so after normalisation it must be a plain
                // number, while the code is quoted with its single quotes doubled. The same text
                // runs on the shop and, on request, on the central schema.
                strq = "update articolo set prezzo=" + prezzo_nuovo + " where codice='" + codart.Replace("'", "''") + "'";

                // With salva_in_npuntocassa false, the central articolo row is left alone and only
                // the shop copy changes. rowupdate ends up holding the shop result in either case.
                if (salva_in_npuntocassa)
                {
                    MySqlCommand mycomm = new MySqlCommand(strq, conn_principale);
                    rowupdate = mycomm.ExecuteNonQuery();
                }

                MySqlCommand com_magazzino = new MySqlCommand(strq, conn_magazzino);
                rowupdate = com_magazzino.ExecuteNonQuery();

                // The statement either goes into the caller's elenco_script, tagged with the
                // shop's ip_remoto, to be sent later as a batch, or is handed straight to
                // scriviInSql with the central connection and the same ip_remoto.
                if (elenco_script != null)
                    elenco_script.Add(new script_sql(strq, magazzino.ip_remoto));
                else
                    db_util.scriviInSql(strq, conn_principale, magazzino.ip_remoto);

                /* Se modifico qualsisi cosa nell'articolo scrivo la modifica
                in tabella prezzicambiati al fine di inviare il campo al server
                per la scrittura nel db di sede centrale */
                DateTime data_e_ora = DateTime.Now;

                // The date is written as eight digits with no separators and the time uses a
                // 24-hour clock, for example 21:05:07.
                string data_sel = data_e_ora.ToString("yyyyMMdd");
                string ora_sel = data_e_ora.ToString("HH:mm:ss");

                // The price log row goes to the shop schema only. Both prices keep their
                // normalised text as quoted strings, and provenienza is stored with its quotes
                // doubled.
                strq = "INSERT INTO prezzicambiati (codice,prezzonuovo,prezzoprec,data,ora,provenienza) values ('" + codart.Replace("'", "''") +
                                                                                "','" + prezzo_nuovo + "','" + prezzo_vecchio + "','" + data_sel + "','" + ora_sel + "','" + provenienza.Replace("'", "''") +  "')";
               
                // Reusing com_magazzino runs the log insert on the same shop connection, right
                // after the price update.
                com_magazzino.CommandText = strq;
                com_magazzino.ExecuteNonQuery();

                if (elenco_script != null)
                    elenco_script.Add(new script_sql(strq, magazzino.ip_remoto));
                else
                    db_util.scriviInSql(strq, conn_principale, magazzino.ip_remoto);

                com_magazzino.Dispose();

                //si salvano le modifiche
                if (!transazione)
                {
                    // The central transaction is committed before the shop one. If the shop commit
                    // throws, the central change already stands and the finally block closes the
                    // shop connection without its commit.
                    tran_principale.Commit();
                    tran_magazzino.Commit();

                    // Only a call that owns the transactions sends the queue, and only after both
                    // commits. The whole elenco_script is sent, including any entries added
                    // earlier by calls that shared the list.
                    if (elenco_script != null && elenco_script.Count > 0)
                        new DB_Utility(ip_server, elenco_negozi_tutti).scriviInSql(elenco_script);
                }

            }


            catch (Exception exc)
            {
                // The message goes to standard error and the exception still reaches the caller.
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                //si chiudono le connessioni: senza commit le modifiche vengono annullate
                if (!transazione)
                {
                    conn_principale?.Close();
                    conn_magazzino?.Close();
                }

            }

        }

        /// <summary>
        /// Same flow as updatePrezzo_articolo, applied to costoultimo, with the old and new cost
        /// logged in costicambiati. The same Italian-format input rule and the same transaction
        /// ownership rules apply.
        /// </summary>
        public void updateCosto_articolo(daticentri magazzino, string codart, string costo_nuovo, string costo_vecchio, MySqlTransaction tran_principale, MySqlTransaction tran_magazzino,
                                            bool transazione, bool salva_in_npuntocassa, string provenienza, ref ArrayList elenco_script)
        {

            MySqlConnection conn_principale = null, conn_magazzino = null;
            try
            {
                string strq = "";
                bool update = false;
                int rowupdate = 0;


                costo_nuovo = costo_nuovo.Replace(".", "");
                costo_nuovo = costo_nuovo.Replace(",", ".");

                costo_vecchio = costo_vecchio.Replace(".", "");
                costo_vecchio = costo_vecchio.Replace(",", ".");

                DB_Utility db_util = new DB_Utility(ip_server, elenco_negozi_tutti);


                if (transazione)
                {
                    conn_principale = tran_principale.Connection;
                    conn_magazzino = tran_magazzino.Connection;
                }
                else
                {
                    //apro connessione principale 
                    conn_principale = new Connessione().connect_master(ip_server);
                    //apro connessione centrale
                    conn_magazzino = new Connessione().connect_shop(magazzino.ip, magazzino.nomedb);

                    //imposto i vari comandi per la transazione
                    tran_principale = conn_principale.BeginTransaction();
                    tran_magazzino = conn_magazzino.BeginTransaction();

                }

                // Only the last-cost column, costoultimo, is changed; the cost is spliced in
                // unquoted like the price.
                strq = "update articolo set costoultimo=" + costo_nuovo + " where codice='" + codart.Replace("'", "''") + "'";

                if (salva_in_npuntocassa)
                {
                    MySqlCommand mycomm = new MySqlCommand(strq, conn_principale);
                    rowupdate = mycomm.ExecuteNonQuery();
                }

                MySqlCommand com_magazzino = new MySqlCommand(strq, conn_magazzino);
                rowupdate=com_magazzino.ExecuteNonQuery();


                if (elenco_script != null)
                    elenco_script.Add(new script_sql(strq, magazzino.ip_remoto));
                else
                    db_util.scriviInSql(strq, conn_principale, magazzino.ip_remoto);


                /* Se modifico qualsisi cosa nell'articolo scrivo la modifica
                in tabella prezzicambiati al fine di inviare il campo al server
                per la scrittura nel db di sede centrale */
                DateTime data_e_ora = DateTime.Now;

                string data_sel = data_e_ora.ToString("yyyyMMdd");
                string ora_sel = data_e_ora.ToString("HH:mm:ss");

                strq = "INSERT INTO costicambiati (codice,costonuovo,costoprec,data,ora,provenienza) values ('" + codart.Replace("'", "''") +
                                                                                "','" + costo_nuovo + "','" + costo_vecchio + "','" + data_sel + "','" + ora_sel + "','" + provenienza.Replace("'", "''") + "')";
                com_magazzino.CommandText = strq;
                com_magazzino.ExecuteNonQuery();


                if (elenco_script != null)
                    elenco_script.Add(new script_sql(strq, magazzino.ip_remoto));
                else
                    db_util.scriviInSql(strq, conn_principale, magazzino.ip_remoto);


                com_magazzino.Dispose();

                //si salvano le modifiche
                if (!transazione)
                {
                    tran_principale.Commit();
                    tran_magazzino.Commit();

                    // As with prices, queued scripts are sent only after both commits and only
                    // when this method owns the transactions.
                    if (elenco_script != null && elenco_script.Count > 0)
                        new DB_Utility(ip_server, elenco_negozi_tutti).scriviInSql(elenco_script);
                }

            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                //si chiudono le connessioni: senza commit le modifiche vengono annullate
                if (!transazione)
                {
                    conn_principale?.Close();
                    conn_magazzino?.Close();
                }

            }

        }

        /// <summary>
        /// updateDispo_articolo
        /// </summary>

        public int updateDispo_articolo(string idCentro, string codart, string qta)
        {
            MySqlConnection conn = null;

            string strq = "";
            bool update = false;
            int rowupdate = 0;

            try
            {

                DataTable dt_centro = new DataTable();
                // Looks up the centre by idCentro and takes the shop's iplocal host and nomedb
                // schema from the first returned row. If no row matches, Rows[0] throws and the
                // exception is rethrown.
                dt_centro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(idCentro);

                string indirizzo_ip = dt_centro.Rows[0]["iplocal"].ToString();
                string db_nome = dt_centro.Rows[0]["nomedb"].ToString();


                // connessione al magazzino del centro
                conn = new Connessione().connect_shop(indirizzo_ip, db_nome);

                // qta is added as SQL text, so it must be a signed number: "3" raises availability
                // by 3 and "-2" lowers it by 2. Only the shop's magazzino row changes, not the
                // central schema.
                strq = "update magazzino set Disponibilita=Disponibilita+" + qta.ToString() + " where codice='" + codart.Replace("'", "''") + "'";

                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                rowupdate = com_magazzino.ExecuteNonQuery();

                if (rowupdate != 0)
                {
                    update = true;
                }
                com_magazzino.Dispose();


            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                //si chiudono le connessioni e si salvano le modifice
                conn?.Close();

            }

            // The increment is replicated for this idCentro only when the direct update touched a
            // row, after the connection has been closed. The statement is relative, so each
            // execution adds qta again.
            if (update)
            {
                strq = "update magazzino set Disponibilita=Disponibilita+" + qta.ToString() + " where codice='" + codart.Replace("'", "''") + "'";
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strq, idCentro);
            }

            // Returns the number of magazzino rows that the direct update changed.
            return rowupdate;
        }


        public int updateDataUltimaFattura_articoloJit(string idCentro, string codart, string datafatt)
        {
            MySqlConnection conn = null;

            string strq = "";
            bool update = false;
            int rowupdate = 0;

            try
            {

                conn = new Connessione().connect_master(ip_server);

                // datafatt is placed between quotes without escaping, so it must already be a date
                // string MySQL accepts, such as yyyy-MM-dd.
                strq = "update articolo set data_ultima_fattura='" + datafatt + "' where codice='" + codart.Replace("'", "''") + "'";

                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                rowupdate = com_magazzino.ExecuteNonQuery();

                if (rowupdate != 0)
                {
                    update = true;
                }
                com_magazzino.Dispose();


            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                //si chiudono le connessioni e si salvano le modifice
                conn.Close();

            }

            // When the central update changed a row, the same statement is replayed for idCentro
            // through scriviSqlInLocale, with DB_Utility built on elenco_negozi_tutti.
            if (update)
            {
                strq = "update articolo set data_ultima_fattura='" + datafatt + "' where codice='" + codart.Replace("'", "''") + "'";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strq, idCentro);
            }

            return rowupdate;
        }



        public int setGruppoArt(string codice, string gruppo, string id, ref ArrayList elenco_statement, MySqlConnection connessione)
        {
            string strq = "";
            bool insert = false;
            int rowinsert = 0;

            try
            {
                // Runs on the caller's open connection and leaves it open, so it can take part in
                // the caller's work. The group name is escaped with MySqlHelper and the id goes in
                // as a quoted string.
                strq = "update articolo set famiglia='" + MySqlHelper.EscapeString(gruppo) + "',idgruppo='" + id + "' where codice='" + codice.Replace("'", "''") + "'";
                MySqlCommand mycomm = new MySqlCommand(strq, connessione);
                rowinsert = mycomm.ExecuteNonQuery();
                if (rowinsert != 0)
                {
                    insert = true;
                }
                // The statement is added to the list after it runs, whether or not a row matched,
                // so the caller can replay the list elsewhere. If execution throws, nothing is
                // added.
                elenco_statement.Add(strq);
                mycomm.Dispose();

            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
            }

            // The log_ecommerce cleanup opens its own central connection, so it runs outside the
            // caller's connection and whatever the caller does with it.
            elimina_log_ecommerce_Articolo(codice);
            return rowinsert;
        }


        public int updateIvaArt(string iva_old, string iva_new, string tipo)
        {
            MySqlConnection conn = null;
            string strq = "";
            bool update = false;
            int rowupdate = 0;

            try
            {

                conn = new Connessione().connect_master(ip_server);

                strq = "update articolo set ";

                // tipo picks the column, ignoring case: "v" changes iva and "a" changes
                // iva_acquisto, only on rows that hold iva_old. Only these two values complete the
                // statement.
                if (tipo.ToLower().Equals("v"))
                {
                    strq = strq + " iva='" + iva_new + "' where iva='" + iva_old + "'";
                }
                else if (tipo.ToLower().Equals("a"))
                {
                    strq = strq + " iva_acquisto='" + iva_new + "' where iva_acquisto='" + iva_old + "'";
                }

                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                rowupdate = com_magazzino.ExecuteNonQuery();

                // update is set whenever the statement runs without error, even if no row held
                // iva_old, so replication follows every successful execution.
                update = true;

                com_magazzino.Dispose();


            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn.Close();
            }

            if (update)
            {
                // The statement is rebuilt identically and sent through scriviSqlInLocale with no
                // centre given, using DB_Utility built on elenco_negozi.
                strq = "update articolo set ";

                if (tipo.ToLower().Equals("v"))
                {
                    strq = strq + " iva='" + iva_new + "' where iva='" + iva_old + "'";
                }
                else if (tipo.ToLower().Equals("a"))
                {
                    strq = strq + " iva_acquisto='" + iva_new + "' where iva_acquisto='" + iva_old + "'";
                }


                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strq);
            }

            return rowupdate;
        }

        public int updateGruppoArt(string titolo_old, string titolo)
        {
            MySqlConnection conn = null;
            string strq = "";
            bool update = false;
            int rowupdate = 0;

            try
            {

                conn = new Connessione().connect_master(ip_server);

                // Renames a group on every article that carries titolo_old. The new name has its
                // quotes doubled and the old one is escaped with MySqlHelper.EscapeString. Both
                // escaped forms stay in the variables, so the replicated text below matches what
                // ran centrally.
                titolo = titolo.Replace("'", "''");
                titolo_old = MySqlHelper.EscapeString(titolo_old);

                strq = "update articolo set famiglia='" + titolo + "' where famiglia='" + titolo_old + "'";
                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                rowupdate = com_magazzino.ExecuteNonQuery();
                if (rowupdate != 0)
                {
                    update = true;
                }
                com_magazzino.Dispose();


            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn.Close();

            }

            // Replication happens only if at least one article was renamed.
            if (update)
            {
                strq = "update articolo set famiglia='" + titolo + "' where famiglia='" + titolo_old + "'";
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strq);
            }

            return rowupdate;
        }



        public int setSottoGruppoArt(string codice, string sottogruppo, string id, ref ArrayList elenco_statement, MySqlConnection connessione)
        {
            string strq = "";
            bool insert = false;
            int rowinsert = 0;

            try
            {

                // Same pattern as setGruppoArt for categoria and idsottogruppo, on the caller's
                // connection, which stays open.
                strq = "update articolo set categoria='" + MySqlHelper.EscapeString(sottogruppo) + "',idsottogruppo='" + id + "' where codice='" + codice.Replace("'", "''") + "'";
                MySqlCommand mycomm = new MySqlCommand(strq, connessione);
                rowinsert = mycomm.ExecuteNonQuery();
                // The statement is added right after execution and before the row check. A failing
                // execution still leaves the list unchanged.
                elenco_statement.Add(strq);
                if (rowinsert != 0)
                {
                    insert = true;
                }
                mycomm.Dispose();


            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
            }

            elimina_log_ecommerce_Articolo(codice);
            return rowinsert;
        }

        public int updateSottoGruppoArt(string titolo_old, string titolo, string gruppo)
        {
            MySqlConnection conn = null;
            string strq = "";
            bool update = false;
            int rowupdate = 0;

            try
            {

                titolo = titolo.Replace("'", "''");
                gruppo = gruppo.Replace("'", "''");

                conn = new Connessione().connect_master(ip_server);

                titolo_old = titolo_old.Replace("'", "''");

                // A subgroup name is matched together with its group, so renaming "SMARTPHONE"
                // under "TELEFONIA" leaves a subgroup with the same name under any other famiglia
                // untouched.
                strq = "update articolo set categoria='" + titolo + "' where categoria='" + titolo_old + "' and famiglia='" + gruppo + "'";
                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                rowupdate = com_magazzino.ExecuteNonQuery();
                if (rowupdate != 0)
                {
                    update = true;
                }
                com_magazzino.Dispose();


            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn.Close();

            }

            if (update)
            {
                strq = "update articolo set categoria='" + titolo + "' where categoria='" + titolo_old + "' and famiglia='" + gruppo + "'";
                // Replication uses elenco_negozi_tutti, while updateGruppoArt and updateMarcaArt
                // use elenco_negozi.
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strq);
            }

            return rowupdate;
        }


        public int setMarcaArt(string codice, string marca, ref ArrayList elenco_statement, MySqlConnection connessione)
        {
            MySqlConnection conn = null;
            string strq = "";
            bool update = false;
            int rowupdate = 0;

            try
            {
                strq = "update articolo set marca='" + MySqlHelper.EscapeString(marca) + "' where codice='" + codice.Replace("'", "''") + "'";
                // The statement is added before it runs, unlike in setGruppoArt, so it stays in
                // elenco_statement even when execution throws.
                elenco_statement.Add(strq);
                MySqlCommand com_magazzino = new MySqlCommand(strq, connessione);
                rowupdate = com_magazzino.ExecuteNonQuery();
                if (rowupdate != 0)
                {
                    update = true;
                }
                com_magazzino.Dispose();


            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
            }

            // The log_ecommerce cleanup runs on its own connection even when no article matched.
            elimina_log_ecommerce_Articolo(codice);
            return rowupdate;
        }

        public int updateMarcaArt(string titolo_old, string titolo)
        {
            MySqlConnection conn = null;
            string strq = "";
            bool update = false;
            int rowupdate = 0;

            try
            {

                conn = new Connessione().connect_master(ip_server);

                // Both brand names have their quotes doubled before they go into the statement;
                // for example "TOP'S" becomes "TOP''S".
                titolo = titolo.Replace("'", "''");
                titolo_old = titolo_old.Replace("'", "''");

                strq = "update articolo set marca='" + titolo + "' where marca='" + titolo_old + "'";
                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                rowupdate = com_magazzino.ExecuteNonQuery();
                if (rowupdate != 0)
                {
                    update = true;
                }
                com_magazzino.Dispose();


            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn.Close();

            }

            if (update)
            {
                strq = "update articolo set marca='" + titolo + "' where marca='" + titolo_old + "'";
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strq);
            }

            return rowupdate;
        }

        public int eliminaArticolo()
        {
            MySqlConnection conn = null;
            string strq = "";
            bool update = false;
            int rowupdate = 0;

            try
            {

                conn = new Connessione().connect_master(ip_server);

                // Deletes the article identified by this instance's codice from the central
                // schema. The trailing semicolon is part of the text that is later replicated.
                strq = "delete from articolo where codice='" + MySqlHelper.EscapeString(codice) + "';";

                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                rowupdate = com_magazzino.ExecuteNonQuery();

                if (rowupdate != 0)
                {
                    update = true;
                }
                com_magazzino.Dispose();


            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                //si chiudono le connessioni e si salvano le modifice
                conn.Close();

            }

            // The delete is replayed on the shops through scriviSqlInLocale with
            // elenco_negozi_tutti, and log_ecommerce is cleared, only when a central row was
            // actually removed.
            if (update)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strq);
                elimina_log_ecommerce_Articolo(codice);
            }

            return rowupdate;
        }


        public int eliminaAltreFotoArticolo()
        {
            MySqlConnection conn = null;
            string strq = "";
            int rowupdate = 0;

            try
            {

                conn = new Connessione().connect_master(ip_server);

                // Removes the extra photos of this instance's codice from the central
                // articolo_foto table only. Nothing is replicated, and log_ecommerce is cleared
                // whatever the count.
                strq = " delete from articolo_foto  where codice=@codice";

                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                com_magazzino.Parameters.AddWithValue("@codice", codice);
                rowupdate = com_magazzino.ExecuteNonQuery();

                com_magazzino.Dispose();
            }

            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                conn.Close();
            }

            elimina_log_ecommerce_Articolo(codice);
            return rowupdate;
        }

        public int elimina_log_ecommerce_Articolo(string codart)
        {
            MySqlConnection conn = null;
            string strq = "";
            int rowupdate = 0;

            try
            {

                conn = new Connessione().connect_master(ip_server);

                // Parameterised delete of the e-commerce log rows for codart in the central
                // schema. An error while running it is swallowed and the return value stays 0;
                // otherwise the method returns the number of log rows removed.
                strq = " delete from log_ecommerce  where codice=@codice";

                MySqlCommand com_magazzino = new MySqlCommand(strq, conn);
                com_magazzino.Parameters.AddWithValue("@codice", codart);
                rowupdate = com_magazzino.ExecuteNonQuery();

                com_magazzino.Dispose();
            }
            catch (Exception)
            {

            }
            finally
            {
                conn.Close();
            }

            return rowupdate;
        }

        /// <summary>
        /// dammi ddt aperti al fine del modifica codice art, se un documento e' aperto il codice non puo' essere modificato, altrimenti si va incontro a gravi problemi!
        /// </summary>
        public DataTable dammi_ddt_aperti_articolo(string pdv, string codice_articolo)
        {
            DataTable dt = new DataTable();

            MySqlConnection conn = null;
            string strq = "";

            try
            {
                // pdv is used as the schema name on the ip_server host. A result with any row
                // means the article code appears in an open document.
                conn = new Connessione().connect_shop(ip_server, pdv);
                // Header and line rows must match on both the order id and idcentro. The query
                // keeps documents whose type has scarico '+' in tipo_movimenti, drops type 'CO',
                // and keeps only those with concluso 'NO'.
                strq = "select * from carscar as c join dettagli_carscar as d on (c.id=d.CodiceOrdine) and (c.idcentro=d.idcentro) where d.codice=@codice and c.Documento in (select codice from tipo_movimenti where scarico = '+') and documento<> 'CO' and concluso = 'NO'";

                MySqlDataAdapter adapter = new MySqlDataAdapter(strq, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@codice", codice_articolo);
                adapter.Fill(dt);

            }
            catch (Exception eccez)
            {
                Console.Error.WriteLine(eccez.Message);
                throw eccez;
            }
            finally
            {
                conn.Close();
            }

            return dt;
        }

        public DataTable dammi_codici_articoli_compatibili(bool systemaitalia)
        {
            DataTable dt = new DataTable();

            MySqlConnection conn = null;


            try
            {
                conn = new Connessione().connect_master(ip_server);
                // The "where 1=1" base lets the optional filter be appended with a plain "and".
                // With systemaitalia true only tipo 1 rows come back; otherwise every tipo does.
                string strq = "select id,codice,codice_compatibile from codici_compatibili where 1=1 ";
                if (systemaitalia)
                {
                    strq += "and tipo=1";
                }
                strq += ";";
                MySqlDataAdapter adapter = new MySqlDataAdapter(strq, conn);
                adapter.Fill(dt);

            }
            catch (Exception)
            {
                
            }
            finally
            {
                conn.Close();
            }

            // Errors while reading are swallowed, so an empty or partly filled table can mean a
            // failure as well as no data.
            return dt;
        }

        public DataTable dammi_codici_compatibili_da_codice(string codice_articolo)
        {
            DataTable dt = new DataTable();

            MySqlConnection conn = null;


            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Inner join with articolo, so a compatible code with no articolo row is left out.
                // Each returned row carries the compatible article's descrizione.
                string strq = "select compatibili.codice_compatibile,articoli.descrizione from codici_compatibili as compatibili join articolo as articoli on " +
                                " compatibili.codice_compatibile=articoli.codice where compatibili.codice=@codice;";
                
                MySqlDataAdapter adapter = new MySqlDataAdapter(strq, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@codice", codice_articolo);
                adapter.Fill(dt);

            }
            catch (Exception eccez)
            {
                throw eccez;
            }
            finally
            {
                conn.Close();
            }

            return dt;
        }

        public bool aggiorna_codici_compatibili(string codice_articolo,List<string> lista_eliminazione_codici_compatibili, List<string> lista_aggiunta_codici_compatibili)
        {
            bool res = false;
            
            MySqlConnection conn = null;

            try
            {
                conn = new Connessione().connect_master(ip_server);
                MySqlCommand mycommand = conn.CreateCommand();
                string strq = "";
                // Builds one multi-statement script: a single delete whose conditions are OR-ed
                // pairs, then one insert per added code, always with tipo 0. For codice A,
                // deletions X and Y and addition Z, the text is "delete from codici_compatibili
                // where (codice='A' and codice_compatibile='X') or (codice='A' and
                // codice_compatibile='Y' );insert into codici_compatibili set
                // codice='A',codice_compatibile='Z',tipo=0;".
                string codice_esc = MySqlHelper.EscapeString(codice_articolo ?? "");
                // Both lists must be non-null, and a null entry counts as an empty code. The
                // delete does not filter on tipo, so it removes matching pairs of any tipo.
                if (lista_eliminazione_codici_compatibili.Count > 0)
                {
                    strq = "delete from codici_compatibili where (";
                    for (int i = 0; i < lista_eliminazione_codici_compatibili.Count; i++)
                    {
                        string art = lista_eliminazione_codici_compatibili[i] ?? "";
                        if (i > 0 && i < lista_eliminazione_codici_compatibili.Count)
                        {
                            strq += ") or (";
                        }
                        strq += "codice='" + codice_esc + "' and codice_compatibile='" + MySqlHelper.EscapeString(art) + "'";
                    }
                    strq += " );";
                }
                for (int i = 0; i < lista_aggiunta_codici_compatibili.Count; i++)
                {
                    strq += "insert into codici_compatibili set codice='" + codice_esc + "',";
                    string art = lista_aggiunta_codici_compatibili[i] ?? "";
                    strq += "codice_compatibile='" + MySqlHelper.EscapeString(art) + "',tipo=0;";
                }
                // The script runs centrally as one command and is then replicated unchanged to the
                // shops through elenco_negozi_tutti. res becomes true only when both steps return
                // without error.
                mycommand.CommandText = strq;
                mycommand.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strq);
                res = true;
            }
            catch (Exception eccez)
            {
                throw eccez;
            }
            finally
            {
                conn.Close();
            }

            return res;
        }

        public List<string>  elabora_codici_compatibili(DataTable dt_codici_esistenti, DataTable dt_codici_nuovi,bool systemaitalia)
        {
            // Compares the stored pairs with the wanted ones and returns the SQL needed, without
            // running it. Example: existing rows id 5 A→X and id 6 A→Y, new rows A→X and A→Z. Id 5
            // is kept, and the method returns an insert for A→Z and a delete for A→Y.
            List<string> lista_certi = new List<string>();
            List<string> lista_ss=new List<string>();
            foreach (DataRow dr_new in dt_codici_nuovi.Rows)
            {
                string codice = dr_new["codice"]?.ToString()??"";
                string codice_compatibile = dr_new["codice_compatibile"]?.ToString()??"";
                // Matching is on codice first, then on codice_compatibile within those rows; tipo
                // is not compared. The Length check also guards CopyToDataTable, which throws on
                // an empty set of rows.
                DataRow[] found_dr = dt_codici_esistenti.Select("codice='" + codice.Replace("'", "''") + "'");
                if (found_dr.Length > 0)
                {
                    DataRow[] dt_codice=found_dr.CopyToDataTable().Select("codice_compatibile='" + codice_compatibile.Replace("'", "''") + "'");
                    if (dt_codice.Length > 0)
                    {
                        // The id of a matched existing row marks it as still wanted, so the second
                        // loop does not delete it.
                        string id = dt_codice[0]["id"]?.ToString() ?? "";
                        lista_certi.Add(id);                        
                    }
                    else
                    {
                        // New pairs get tipo 1 when systemaitalia is true and 0 otherwise. A new
                        // pair that appears twice yields two inserts.
                        String str_new = "insert into codici_compatibili(codice,codice_compatibile,tipo) values ('" + MySqlHelper.EscapeString(codice) + "','" + MySqlHelper.EscapeString(codice_compatibile) + "',";
                        if (systemaitalia)
                        {
                            str_new += "1);";
                        }
                        else
                        {
                            str_new += "0);";
                        }
                        lista_ss.Add(str_new);
                    }
                }
                else
                {
                    String str_new = "insert into codici_compatibili(codice,codice_compatibile,tipo) values ('" + MySqlHelper.EscapeString(codice) + "','" + MySqlHelper.EscapeString(codice_compatibile) + "',";
                    if (systemaitalia)
                    {
                        str_new += "1);";
                    }
                    else
                    {
                        str_new += "0);";
                    }
                    lista_ss.Add(str_new);
                }
                
            }

            // Each existing row whose id never matched gets a delete limited to the current tipo.
            // In the returned list, inserts come first and deletes after.
            foreach (DataRow dr_old in dt_codici_esistenti.Rows)
            {
                string id = dr_old["id"]?.ToString() ?? "";
                if (!lista_certi.Contains(id))
                {
                    string cod = dr_old["codice"]?.ToString() ?? "";
                    string cod_compa = dr_old["codice_compatibile"]?.ToString() ?? "";
                    string del = "delete from codici_compatibili where codice='" + MySqlHelper.EscapeString(cod) + "' and codice_compatibile='" + MySqlHelper.EscapeString(cod_compa) + "' and tipo=";
                    if (systemaitalia)
                    {
                        del += "1;";
                    }
                    else
                    {
                        del += "0;";
                    }
                    lista_ss.Add(del);
                }
            }
            return lista_ss;

        }


        public int nuovo_articolo_usato(string idcentro, string codart, string descrizione, string iva_a, string iva_v, double prezzo, string idgruppo, string gruppo,string con_imei)
        {
            MySqlConnection conn = null;
            bool update = false;
            string strq = "";
            int rowupdate = 0;

            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Creates a used article centrally: one two-statement command inserts the articolo
                // row and an empty magazzino row. descrizione also fills etichetta_scontrino.
                strq = "insert into articolo(codice,descrizione,etichetta_scontrino,iva,iva_acquisto,prezzo,idgruppo,famiglia,vendita,visibile,imei,scontrino,datacarico,data_creazione)";
                // Single quotes are removed rather than doubled, so "L'ANGOLO" is stored as
                // "LANGOLO". The price is written with the current culture and its comma turned
                // into a dot, so 12,5 becomes 12.5.
                strq += "values('" + codart.Replace("'", "") + "','" + descrizione.Replace("'", "") + "','" + descrizione.Replace("'", "") + "','" + iva_v + "','" + iva_a + "','" + prezzo.ToString().Replace(",", ".") + "'";
                // con_imei goes in unquoted, so it must be a literal the imei column accepts, such
                // as 1 or 0. vendita and scontrino are fixed to 'SI' and visibile to 1.
                strq += ",'" + idgruppo + "','" + gruppo.Replace("'", "") + "','SI',1," + con_imei + ",'SI',now(),now());";
                strq += "insert into magazzino(codice) values('" + codart.Replace("'", "") + "')";

                MySqlCommand mycomm = new MySqlCommand(strq, conn);
                rowupdate = mycomm.ExecuteNonQuery();
                if (rowupdate != 0)
                {
                    update = true;
                }

                mycomm.Dispose();

            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                //si chiudono le connessioni 
                conn.Close();
            }

            if (update)
            {
                // If either shop list is missing, both are loaded from
                // dammi_elenco_negozi_ByRagsoc with an empty filter and stored on the instance, so
                // later calls reuse them.
                if (elenco_negozi == null || elenco_negozi_tutti == null)
                {
                    DB_Utility db_util = new DB_Utility(ip_server, (DataTable)null);
                    elenco_negozi = db_util.dammi_elenco_negozi_ByRagsoc("", null);
                    elenco_negozi_tutti = db_util.dammi_elenco_negozi_ByRagsoc("", null);
                }

                // The whole two-statement script goes to each shop in elenco_negozi except the one
                // whose numcodice equals idcentro, with one scriviSqlInLocale call per shop.
                for (int i = 0; i < elenco_negozi.Rows.Count; i++)
                {
                    string codice_negozio = elenco_negozi.Rows[i]["numcodice"].ToString();
                    if (!codice_negozio.Equals(idcentro))//non scrivo in sql locale del centro cosi poi non detto se azzera quando riprendo la versione
                    {
                        daticentri magazzino = new daticentri(elenco_negozi);
                        magazzino.caricaMagazzinoPercodice(codice_negozio);
                        new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strq, magazzino);
                    }                    
                }
            }

            // Returns the affected-row count reported for the central script; when it is 0, no
            // shop receives the script.
            return rowupdate;
        }


        #endregion


    }
}
