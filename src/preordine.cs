/*
 * Wraps one pre-order row of the ordine table and its dettagli_ordine lines in a shop database.
 * Each method that opens a connection first calls DB_Utility.dammi_dati_centro for strCodMag,
 * reads nomedb from the first row to choose the database passed to connect_shop, and closes that
 * connection in a finally block. The public id field is the shared key: carica, the delete, cancel
 * and close methods, aggiorna_preordine and both detail readers use it, and inserisci_preordine
 * sets it. Most methods write errors to standard error and rethrow them. aggiorna_preordine lets
 * them propagate without logging, and getCodiceAzienda swallows them and returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing.Imaging;
using MySql.Data.MySqlClient;
using VellevikPcConnection;

namespace AlraLix
{
    public class preordine
    {
        /// <summary>
        /// Passed unchanged, together with ip_server, to every DB_Utility the class creates.
        /// </summary>
        DataTable elenco_negozi = null;
        string ip_server = "";
        string strCodMag = "";
        /// <summary>
        /// Key of the ordine row that the single-record methods act on. It stays 0 until the caller
        /// or inserisci_preordine sets it.
        /// </summary>
        public long id = 0;
        public int idCentro = -1;
        /// <summary>
        /// After carica this holds datadoc as dd/MM/yyyy. inserisci_preordine sends it verbatim as
        /// the datadoc value.
        /// </summary>
        public string data = "";
        public string ragione = "";
        public string magazzino = "";
        public string operatore = "";
        /// <summary>
        /// Holds the stored 'SI' or 'NO' text, as does annullato. chiudiPreordine sets concluso to
        /// 'SI' in the database, and inserisci_preordine writes 'NO' for both.
        /// </summary>
        public string concluso = "";
        public string ora = "";
        public string annullato = "";
        public List<string> arrIdSelezionati;
        /// <summary>
        /// These are the lines that inserisci_preordine writes after the header. The list must be
        /// non-null when that method runs, because it is iterated without a check.
        /// </summary>
        public List<dettagli_doc> dettagli;
        public preordine(string ip_serv, string strCodM, DataTable elenco_negozi_attivi)
        {
            ip_server = ip_serv;
            strCodMag = strCodM;
            elenco_negozi = elenco_negozi_attivi;
        }

        /// <summary>
        /// Reloads the header fields from the ordine row whose key is id. When no row matches, the
        /// fields keep their previous values, so call svuota first if earlier data must not remain.
        /// </summary>
        public void carica()
        {
            MySqlConnection conn = null;
            DataTable tblTabella = new DataTable();
            string strSql = ""; ;
            try
            {

                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());

                strSql = "Select * from ordine where id=" + id;

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                // The invariant locale makes string comparison and sorting in the table
                // independent of the machine culture.
                tblTabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tblTabella);
                da.Dispose();
                if (tblTabella.Rows.Count > 0)
                {
                    // DateTime.Parse reads the stored value using the current culture, and the
                    // result is rewritten as two-digit day, two-digit month and four-digit year
                    // separated by slashes.
                    data = DateTime.Parse(tblTabella.Rows[0]["datadoc"].ToString()).ToString("dd/MM/yyyy");
                    // The shop and company names come from the lookup row, not from ordine.
                    magazzino = dtCentro.Rows[0]["nomecentro"].ToString();
                    this.ragione = dtCentro.Rows[0]["ragionesociale"].ToString();
                    this.operatore = tblTabella.Rows[0]["operatore"].ToString();
                    this.concluso = tblTabella.Rows[0]["concluso"].ToString();
                    this.ora = tblTabella.Rows[0]["ora"].ToString();
                    this.annullato = tblTabella.Rows[0]["annullato"].ToString();
                }


            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Resets the header fields to their initial values. idCentro, dettagli and
        /// arrIdSelezionati are left unchanged.
        /// </summary>
        public void svuota()
        {
            id = 0;
            data = "";
            magazzino = "";
            ragione = "";
            operatore = "";
            concluso = "";
            ora = "";
            annullato = "";

        }

        /// <summary>
        /// Fills the caller's dtP with open pre-orders (concluso='NO') that the given operator has
        /// not yet recorded in npuntocassa.msg_letti with tipo 'PREORDINE' for this shop code,
        /// newest datadoc first. Rows are added to whatever dtP already holds, and the same table
        /// is returned.
        /// </summary>
        public DataTable getPreordini_daSegnalare(DataTable dtP, operatori oper)
        {
            MySqlConnection conn = null;
            string strSql = "";
            try
            {
                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());

                // numcodice, ragionesociale and magazzino are constant parameter values, so every
                // returned row carries this shop's code and names. @codMag is bound once and
                // serves both as a column value and as the subquery filter.
                strSql = "Select id,(@codMag) as numcodice,idCentro,(@ragioneSociale) as ragionesociale,(@nomeCentro) as magazzino,datadoc,operatore,concluso,ora,annullato from ordine where concluso='NO' and id not in (select id from npuntocassa.msg_letti where id_centro=@codMag and operatore=@operatore and tipo='PREORDINE') order by datadoc desc";

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                da.SelectCommand.Parameters.AddWithValue("@codMag", strCodMag);
                da.SelectCommand.Parameters.AddWithValue("@ragioneSociale", dtCentro.Rows[0]["ragionesociale"].ToString());
                da.SelectCommand.Parameters.AddWithValue("@nomeCentro", dtCentro.Rows[0]["nomecentro"].ToString());
                // The operator's id is matched against msg_letti.operatore.
                da.SelectCommand.Parameters.AddWithValue("@operatore", oper.id);
                dtP.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dtP);
                da.Dispose();
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                conn.Close();
            }
            return dtP;
        }

        /// <summary>
        /// strCond is appended verbatim after 'where 1=1', so it must be empty or begin with a
        /// space and 'and', for example " and annullato='NO'". An empty string returns every order.
        /// Results are added to dtP, which is then returned.
        /// </summary>
        public DataTable getPreordini(string strCond, DataTable dtP)
        {
            MySqlConnection conn = null;
            string strSql = "";
            try
            {
                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());

                strSql = "Select id,(@codMag) as numcodice,idCentro,(@ragioneSociale) as ragionesociale,(@nomeCentro) as magazzino,datadoc,operatore,concluso,ora,annullato from ordine where 1=1" + strCond + " order by datadoc desc";

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                da.SelectCommand.Parameters.AddWithValue("@codMag", strCodMag);
                da.SelectCommand.Parameters.AddWithValue("@ragioneSociale", dtCentro.Rows[0]["ragionesociale"].ToString());
                da.SelectCommand.Parameters.AddWithValue("@nomeCentro", dtCentro.Rows[0]["nomecentro"].ToString());
                dtP.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dtP);
                da.Dispose();
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                conn.Close();
            }
            return dtP;
        }

        /// <summary>
        /// Deletes the ordine row for id. Only after the shop connection has closed without error
        /// does it hand the same delete text and strCodMag to scriviSqlInLocale. True means the
        /// delete ran without an exception, even if no row matched; failures are rethrown, so false
        /// is never returned.
        /// </summary>
        public bool cancellaPreordine()
        {
            MySqlConnection conn = null;
            string strSql = "";
            int qta_righe_aggiornate = 0;
            bool blnAnnullato = false;

            try
            {

                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());
                // Only the header row is deleted; this statement does not touch the
                // dettagli_ordine lines for this id.
                strSql = "delete from ordine where id=" + id;
                MySqlCommand cmd = new MySqlCommand(strSql, conn);
                qta_righe_aggiornate = cmd.ExecuteNonQuery();
                cmd.Dispose();
                blnAnnullato = true;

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

            if (blnAnnullato) new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strSql, strCodMag);

            return blnAnnullato;
        }

        /// <summary>
        /// Marks the order cancelled by setting annullato='SI' and keeps its rows. Unlike
        /// cancellaPreordine, it does not pass the statement to scriviSqlInLocale. It returns true
        /// whenever the update runs, whether or not a row matched.
        /// </summary>
        public bool annullaPreordine()
        {
            MySqlConnection conn = null;
            string strSql = "";
            int qta_righe_aggiornate = 0;
            bool blnAnnullato = false;

            try
            {

                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());
                strSql = "update ordine set annullato='SI' where id=" + id;
                MySqlCommand cmd = new MySqlCommand(strSql, conn);
                qta_righe_aggiornate = cmd.ExecuteNonQuery();
                cmd.Dispose();
                blnAnnullato = true;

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
            return blnAnnullato;
        }

        /// <summary>
        /// Returns the order's lines with article description, quantity, price, last cost and note.
        /// arrivo and dispo are taken from the magazzino row with the same codice.
        /// </summary>
        public DataTable getDettDoc()
        {
            MySqlConnection conn = null;
            DataTable tblTabella = new DataTable();
            string strSql = ""; ;
            try
            {
                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());

                // The join to magazzino is an inner join, so a line whose codice has no magazzino
                // row is left out. The outer select reads arrivo and disponibilita from magazzino,
                // not the dispo and arrivo columns that the subquery reads from dettagli_ordine.
                strSql = "select a.codice,a.descrizione,a.qta,a.prezzo,a.costo_ultimo,a.totcosto,a.note,m.arrivo,m.disponibilita as dispo from magazzino as m join (";
                strSql+="Select dettagli_ordine.Codice,articolo.descrizione,dettagli_ordine.dispo,dettagli_ordine.arrivo,dettagli_ordine.qta,";
                // totcosto is costo_ultimo times qta, for example 2.50 × 4 = 10.00.
                strSql += "dettagli_ordine.prezzo,dettagli_ordine.costo_ultimo,(dettagli_ordine.costo_ultimo*dettagli_ordine.qta) as totcosto,dettagli_ordine.note from dettagli_ordine inner join articolo on articolo.codice=dettagli_ordine.codice where idordine=" + id;
                strSql += ") as a on m.codice=a.codice ";

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                tblTabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tblTabella);
                da.Dispose();

            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                conn.Close();
            }
            return tblTabella;
        }

        /// <summary>
        /// Returns every dettagli_ordine column for this order, plus the article's descrizione and
        /// iva. The inner join drops lines whose codice is missing from articolo.
        /// </summary>
        public DataTable getDettagli()
        {
            MySqlConnection conn = null;
            DataTable tblTabella = new DataTable();
            string strSql = ""; ;
            try
            {
                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());

                strSql = "Select dettagli_ordine.*,articolo.descrizione,articolo.iva from dettagli_ordine inner join articolo on articolo.codice=dettagli_ordine.codice where idordine=" + id;

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                tblTabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tblTabella);
                da.Dispose();

            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                conn.Close();
            }
            return tblTabella;
        }

        /// <summary>
        /// Applies edited quantities from elenco_dettagli, which needs codice and qta columns. A
        /// qta of 0 deletes that line for this order and codice; any other value overwrites qta.
        /// Statements run one by one on a single command without a transaction, so a failure
        /// partway through leaves earlier rows already changed.
        /// </summary>
        public void aggiorna_preordine(DataTable elenco_dettagli)
        {

            MySqlConnection conn = null;
            try
            {
                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());
                MySqlCommand cmd = conn.CreateCommand();

                foreach (DataRow dr in elenco_dettagli.Rows)
                {
                    string strCodice = dr["codice"]?.ToString() ?? "";
                    // A DBNull qta becomes an empty string, which Convert.ToInt32 rejects with a
                    // FormatException. Text such as "3" becomes 3 and leads to an update setting
                    // qta=3.
                    int intQta = Convert.ToInt32(dr["qta"]?.ToString() ?? "");
                    if (intQta == 0)
                    {
                        // The code is escaped with MySqlHelper.EscapeString before it is quoted. A
                        // codice with no matching line makes the statement affect zero rows
                        // without an error.
                        string query = "delete from dettagli_ordine where idordine=" + id + " and codice='" + MySqlHelper.EscapeString(strCodice) + "'";
                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        string query = "update dettagli_ordine set qta=" + intQta + " where idordine=" + id + " and codice='" + MySqlHelper.EscapeString(strCodice) + "'";
                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            finally
            {
                if (conn != null) conn.Close();
            }

        }

        /// <summary>
        /// Sets concluso='SI' for id, which removes the order from getPreordini_daSegnalare because
        /// that query keeps only concluso='NO'. It returns true whenever the update runs.
        /// </summary>
        public bool chiudiPreordine()
        {
            MySqlConnection conn = null;
            string strSql = "";
            int qta_righe_aggiornate = 0;
            bool blnChiuso = false;

            try
            {

                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());
                strSql = "update ordine set concluso='SI' where id=" + id;
                MySqlCommand cmd = new MySqlCommand(strSql, conn);
                qta_righe_aggiornate = cmd.ExecuteNonQuery();
                cmd.Dispose();
                blnChiuso = true;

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
            return blnChiuso;
        }

        /// <summary>
        /// Returns the azienda column of the lookup row for strCodMag. Any exception, such as one
        /// from an empty lookup, is swallowed and yields an empty string.
        /// </summary>
        public string getCodiceAzienda()
        {
            DataTable tblTabella = new DataTable();
            string strAzienda="";
            try
            {

                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag); 

                strAzienda = dtCentro.Rows[0]["azienda"].ToString();
            }
            catch (Exception)
            {
            }
            return strAzienda;
        }

        /// <summary>
        /// Returns strCodMag exactly as given to the constructor.
        /// </summary>
        public string getCodiceMag()
        {
            DataTable tblTabella = new DataTable();
            string codice_mag="";
            try
            {
                codice_mag = strCodMag;
            }
            catch (Exception)
            {
            }
            return codice_mag;
        }

        /// <summary>
        /// Creates a new pre-order from data, operatore, ora and dettagli, all of which must be set
        /// first. The header is inserted in the shop database with idCentro '0', with concluso,
        /// annullato and pop set to 'NO', and with empty listino fields. The generated key then
        /// drives a copy of the header sent to scriviInSql and one detail insert per dettagli entry
        /// sent to scriviSqlInLocale. On return, id holds the new key, which is also returned as a
        /// string.
        /// </summary>
        public string inserisci_preordine()
        {
            MySqlConnection conn = null;
            string strSql = ""; ;
            string lastId = "";
            try
            {
                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());

                strSql = "insert into ordine(idCentro,datadoc,operatore,concluso,ora,annullato,pop,idlistino,listino) values ('0',@data,@operatore,'NO',@ora,'NO','NO','','')";

                // Both statements run in one command, so ExecuteScalar returns the auto-increment
                // key produced by the select, for example "57".
                strSql += "; select last_insert_id()";

                MySqlCommand cmdInserimento = new MySqlCommand(strSql, conn);
                cmdInserimento.Parameters.AddWithValue("@data", data);
                cmdInserimento.Parameters.AddWithValue("@operatore", operatore);
                cmdInserimento.Parameters.AddWithValue("@ora", ora);
                lastId = cmdInserimento.ExecuteScalar().ToString();
                // A key of 0 or less is treated as a failed insert and raises an exception, so
                // dettagli is not written.
                if (int.Parse(lastId) > 0)
                {

                    // This statement carries lastId explicitly and inlines the escaped values,
                    // since only the text is passed to scriviInSql.
                    strSql = "insert into ordine(id,idCentro,datadoc,operatore,concluso,ora,annullato,pop,idlistino,listino) values ('" + lastId + "','0','" + MySqlHelper.EscapeString(data) + "','" + MySqlHelper.EscapeString(operatore) + "','NO','" + MySqlHelper.EscapeString(ora) + "','NO','NO','','')";
                    strSql += "; select last_insert_id()";

                    new DB_Utility(ip_server, elenco_negozi).scriviInSql(strSql, strCodMag);

                    // id is updated only after the header copy has been handed over, so a failure
                    // at that step leaves id unchanged.
                    this.id = long.Parse(lastId);

                    //inseriamo i dettagli del preordine
                    foreach (dettagli_doc dd in dettagli)
                    {
                        // Each line is inserted with foreign-key checks switched off around it.
                        // prezzo, costo_ultimo, note, iva, dispo and arrivo are empty strings;
                        // only codice and QTA come from the dettagli entry.
                        strSql = "SET FOREIGN_KEY_CHECKS = 0;";

                        strSql += "insert into dettagli_ordine(idordine,codice,qta,prezzo,costo_ultimo,note,iva,dispo,arrivo)";

                        strSql += "values('" + lastId + "','" + MySqlHelper.EscapeString(dd.cod_articolo.ToString()) + "','" + dd.QTA.ToString() + "','','','','','','');";
                        strSql += " SET FOREIGN_KEY_CHECKS = 1;";

                        new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strSql, strCodMag);
                    }

                }
                else
                {
                    throw new Exception("Errore generico inserimento!");
                }
                cmdInserimento.Dispose();

                return lastId;

            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                throw err;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

    } // end class
}
