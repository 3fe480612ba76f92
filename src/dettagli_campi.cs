/*
 * Stores and reads extra field values for document rows of stock loads and unloads, in the
 * dettagli_carscar_campi table. Each instance carries one value: document, row, article, field
 * code, value and centre. The insert and delete methods run on the connection of a transaction the
 * caller passes in, and they never commit, so the caller decides to commit or roll back.
 * inserisciCampiDettAggiunt and cancellaCampiDett also send the same SQL text toward the centre
 * found through cod_magazzino, either queued in elenco_Script or sent at once through
 * DButility.scriviInSql on trans. The read methods open their own connection and close it in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data;

namespace AlraLix
{
    public class dettagli_campi
    {
        /// <summary>
        /// Server address given to connect_master by the catalog and document reads, and to every
        /// DB_Utility built here.
        /// </summary>
        public string ip_server = "";
        /// <summary>
        /// Written as text into codiceordine by the inserts, but joined as a bare number into the
        /// shop read and the delete.
        /// </summary>
        public Int64 idDocumento = 0;
        public string cod_articolo = "";
        public string cod_campo = "";
        public string valore_campo = "";
        public Int32 IDRIGA = 0;
        public Boolean AggiornaTutti = false;
        /// <summary>
        /// Key passed to dammi_dati_centro; the first returned row gives the database name and
        /// addresses used for the centre.
        /// </summary>
        public string cod_magazzino = "";
        public Int32 id_centro = 0;

        /// <summary>
        /// Set from the argument by inserisciCampiDettAggiunt and getDettCampiDoc(DataTable);
        /// cancellaCampiDett uses whatever is stored here, so something must set it first.
        /// </summary>
        public DataTable elenco_negozi = null;

        /// <summary>
        /// Fields keep the defaults above until the caller fills them.
        /// </summary>
        public dettagli_campi()
        {
        }

        /// <summary>
        /// metodo per inserire campi dettaglio all'atto di un carico di rettifica magazzino
        /// </summary>
        public void inserisciCampiDett(List<dettagli_campi> dettagli, MySql.Data.MySqlClient.MySqlTransaction trans)
        {
            MySql.Data.MySqlClient.MySqlConnection myConnection = null;
            int eseguitoT = 0;
            bool Eseguito = false;

            try
            {
                // Commands reuse the connection that trans belongs to; this method does not open,
                // close or commit it.
                myConnection = trans.Connection;

                MySql.Data.MySqlClient.MySqlCommand myCmd = new MySql.Data.MySqlClient.MySqlCommand();
                myCmd.Connection = myConnection;

                // Each element gets one insert built from its own fields, not this instance's; an
                // empty list runs nothing. If one insert fails, earlier rows have already run on
                // the connection, and undoing them is left to the caller's rollback.
                foreach (dettagli_campi currDet in dettagli)
                {
                    myCmd.CommandText = "insert into dettagli_carscar_campi(idcentro,codiceordine,id_riga,codice,codice_campo,valore_campo) values (@idcentro,@codiceordine,@id_riga,@codice,@codice_campo,@valore_campo)";
                    // The command is reused, so parameters are cleared each pass; otherwise the
                    // second pass would add @idcentro again next to the old one.
                    myCmd.Parameters.Clear();
                    myCmd.Parameters.AddWithValue("@idcentro", currDet.id_centro);
                    // Document and row numbers are sent as strings, e.g. idDocumento 1205 becomes
                    // "1205".
                    myCmd.Parameters.AddWithValue("@codiceordine", currDet.idDocumento.ToString());
                    myCmd.Parameters.AddWithValue("@id_riga", currDet.IDRIGA.ToString());
                    myCmd.Parameters.AddWithValue("@codice", currDet.cod_articolo);
                    myCmd.Parameters.AddWithValue("@codice_campo", currDet.cod_campo);
                    myCmd.Parameters.AddWithValue("@valore_campo", currDet.valore_campo);
                    eseguitoT = myCmd.ExecuteNonQuery();
                }
                myCmd.Dispose();
                Eseguito = true;
            }
            catch (Exception exp_trans)
            {
                // The message is logged and the exception is thrown again, so the caller still
                // sees the failure and can roll back.
                Console.Error.WriteLine(exp_trans.Message);
                throw exp_trans;

            }
        }

        /// <summary>
        /// Inserts a single row from this instance's own fields, with the same statement as the
        /// list overload.
        /// </summary>
        public void inserisciCampiDett(MySql.Data.MySqlClient.MySqlTransaction trans)
        {
            MySql.Data.MySqlClient.MySqlConnection myConnection = null;
            int eseguitoT = 0;
            bool Eseguito = false;
            string sql = "";
            try
            {
                myConnection = trans.Connection;

                MySql.Data.MySqlClient.MySqlCommand myCmd = new MySql.Data.MySqlClient.MySqlCommand();
                myCmd.Connection = myConnection;

                sql = "insert into dettagli_carscar_campi(idcentro,codiceordine,id_riga,codice,codice_campo,valore_campo) values (@idcentro,@codiceordine,@id_riga,@codice,@codice_campo,@valore_campo)";
                myCmd.CommandText = sql;
                myCmd.Parameters.AddWithValue("@idcentro", this.id_centro);
                myCmd.Parameters.AddWithValue("@codiceordine", this.idDocumento.ToString());
                myCmd.Parameters.AddWithValue("@id_riga", this.IDRIGA.ToString());
                myCmd.Parameters.AddWithValue("@codice", this.cod_articolo);
                myCmd.Parameters.AddWithValue("@codice_campo", this.cod_campo);
                myCmd.Parameters.AddWithValue("@valore_campo", this.valore_campo);
                eseguitoT = myCmd.ExecuteNonQuery();
                myCmd.Dispose();
                Eseguito = true;
            }
            catch (Exception exp_trans)
            {
                Console.Error.WriteLine(exp_trans.Message);
                throw exp_trans;
            }
        }



        /// <summary>
        /// metodo per inserire campi dettaglio all'atto di un carico/scarico
        /// </summary>
        public void inserisciCampiDettAggiunt(DataTable neg, MySql.Data.MySqlClient.MySqlTransaction trans, MySql.Data.MySqlClient.MySqlTransaction transMag, ref ArrayList elenco_Script)
        {
            MySql.Data.MySqlClient.MySqlConnection myConnection = null;
            MySql.Data.MySqlClient.MySqlConnection myConnectionMaga = null;
            int eseguitoT = 0;
            bool Eseguito = false;
            string sql = "";
            elenco_negozi = neg;
            // This lookup runs before the try block, so if no centre matches, Rows[0] throws
            // without the log line below.
            DB_Utility DButility = new DB_Utility(this.ip_server, this.elenco_negozi);
            DataTable ris_r = DButility.dammi_dati_centro(this.cod_magazzino);
            string nomedb = ris_r.Rows[0]["nomedb"].ToString();
            string ip = ris_r.Rows[0]["ip"].ToString();

            try
            {
                // The local insert runs on transMag's connection, the warehouse-side database.
                myConnectionMaga = transMag.Connection;

                MySql.Data.MySqlClient.MySqlCommand myCmd = new MySql.Data.MySqlClient.MySqlCommand();
                myCmd.Connection = myConnectionMaga;

                // The statement is built as literal text rather than with parameters because the
                // same string is replayed on the central server; EscapeString keeps quotes in the
                // article code, field code and value from breaking it.
                sql = "insert into dettagli_carscar_campi(idcentro,codiceordine,id_riga,codice,codice_campo,valore_campo) values (" + this.id_centro.ToString() + ",'" + this.idDocumento.ToString() + "','" + this.IDRIGA.ToString() + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(this.cod_articolo) + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(this.cod_campo) + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(this.valore_campo) + "')";
                myCmd.CommandText = sql;
                eseguitoT = myCmd.ExecuteNonQuery();
                myCmd.Dispose();
            }
            catch (Exception exp_trans)
            {
                Console.Error.WriteLine(exp_trans.Message);
                throw exp_trans;
            }

            // This step is reached only if the local insert succeeded. With a list, the text and
            // centre ip are queued for later; with null, scriviInSql sends them now through trans.
            if (elenco_Script != null)
                elenco_Script.Add(new script_sql(sql, ip));
            else
                DButility.scriviInSql(sql, trans, ip);

        }


        #region select
        /// <summary>
        /// Returns the whole field catalog from the master server; on any error it logs and returns
        /// the table empty.
        /// </summary>
        public DataTable getDtCampiArticolo()
        {
            MySql.Data.MySqlClient.MySqlConnection myConnection = null;
            DataTable dt = new DataTable();
            string sql = "";

            try
            {
                VellevikPcConnection.Connessione gestore_connessione = new VellevikPcConnection.Connessione();
                myConnection = gestore_connessione.connect_master(this.ip_server);

                sql = "Select * from tabella_campi_articolo";
                MySql.Data.MySqlClient.MySqlDataAdapter xcmd = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, myConnection);

                // The invariant culture keeps the filled table's locale-dependent operations the
                // same on every machine.
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                xcmd.Fill(dt);
                xcmd.Dispose();

            }
            catch (Exception exp_trans)
            {
                Console.Error.WriteLine(exp_trans.Message);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
            return dt;
        }

        /// <summary>
        /// Reads one row's fields from the master database, with the catalog description joined in
        /// by field code. The three strings are bound as given, and no centre filter is applied.
        /// </summary>
        public DataTable getDettCampiDoc(string strIdDoc, string strIdR, string strIdCodA)
        {
            MySql.Data.MySqlClient.MySqlConnection myConnection = null;
            DataTable dt = new DataTable();
            string sql = "";

            try
            {
                VellevikPcConnection.Connessione gestore_connessione = new VellevikPcConnection.Connessione();
                myConnection = gestore_connessione.connect_master(this.ip_server);

                sql = "Select dettagli_carscar_campi.*,tabella_campi_articolo.descrizione from dettagli_carscar_campi inner join tabella_campi_articolo on dettagli_carscar_campi.codice_campo=tabella_campi_articolo.codice where dettagli_carscar_campi.codiceordine=@codiceordine and dettagli_carscar_campi.codice=@codice and dettagli_carscar_campi.id_riga=@id_riga";
                MySql.Data.MySqlClient.MySqlDataAdapter xcmd = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, myConnection);
                xcmd.SelectCommand.Parameters.AddWithValue("@codiceordine", strIdDoc);
                xcmd.SelectCommand.Parameters.AddWithValue("@codice", strIdCodA);
                xcmd.SelectCommand.Parameters.AddWithValue("@id_riga", strIdR);

                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                xcmd.Fill(dt);
                xcmd.Dispose();

            }
            catch (Exception exp_trans)
            {
                Console.Error.WriteLine(exp_trans.Message);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
            return dt;
        }

        /// <summary>
        /// Reads one row's fields from the shop database whose iplocal and nomedb come from the
        /// cod_magazzino lookup, filtered by document, article, centre and row. Any error,
        /// including a missing centre, is logged, and the rows read so far are returned, possibly
        /// none.
        /// </summary>
        public List<dettagli_campi> getDettCampiDoc(DataTable neg)
        {
            elenco_negozi = neg;
            MySql.Data.MySqlClient.MySqlConnection myConnection = null;
            string sql = "";
            List<dettagli_campi> lstDettCampi = new List<dettagli_campi>();

            try
            {

                DB_Utility DButility = new DB_Utility(this.ip_server, this.elenco_negozi);
                DataTable ris_r = DButility.dammi_dati_centro(this.cod_magazzino);
                string nomedb = ris_r.Rows[0]["nomedb"].ToString();
                string iplocal = ris_r.Rows[0]["iplocal"].ToString();


                VellevikPcConnection.Connessione gestore_connessione = new VellevikPcConnection.Connessione();
                myConnection = gestore_connessione.connect_shop(iplocal, nomedb);

                // The catalog table is named with the npuntocassa schema, because the connection
                // points at the shop database.
                sql = "Select dettagli_carscar_campi.*,tabella_campi_articolo.descrizione from dettagli_carscar_campi inner join npuntocassa.tabella_campi_articolo on dettagli_carscar_campi.codice_campo=tabella_campi_articolo.codice where dettagli_carscar_campi.codiceordine=" + this.idDocumento.ToString() + " and dettagli_carscar_campi.codice=@codice and dettagli_carscar_campi.idcentro=" + this.id_centro.ToString() + " and dettagli_carscar_campi.id_riga=" + this.IDRIGA.ToString();
                MySql.Data.MySqlClient.MySqlCommand myCmd = new MySql.Data.MySqlClient.MySqlCommand(sql, myConnection);
                myCmd.Parameters.AddWithValue("@codice", this.cod_articolo);

                MySql.Data.MySqlClient.MySqlDataReader rdr = myCmd.ExecuteReader();

                while (rdr.Read())
                {

                    // Document and row are copied from this instance, not from the record.
                    // id_centro and cod_magazzino are left at their defaults.
                    dettagli_campi campi_dett = new dettagli_campi();
                    campi_dett.idDocumento = this.idDocumento;
                    // A NULL column becomes an empty string, so callers never get null strings.
                    campi_dett.cod_articolo = Convert.IsDBNull(rdr["codice"]) ? "" : Convert.ToString(rdr["codice"]);
                    campi_dett.cod_campo = Convert.IsDBNull(rdr["codice_campo"]) ? "" : Convert.ToString(rdr["codice_campo"]);
                    campi_dett.valore_campo = Convert.IsDBNull(rdr["valore_campo"]) ? "" : Convert.ToString(rdr["valore_campo"]);
                    campi_dett.IDRIGA = this.IDRIGA;
                    lstDettCampi.Add(campi_dett);
                }
            }
            catch (Exception exp_trans)
            {
                Console.Error.WriteLine(exp_trans.Message);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
            return lstDettCampi;
        }
        #endregion


        #region cancellazioni

        /// <summary>
        /// metodo per cancellare campi dettaglio in base al documento e al centro
        /// </summary>
        public void cancellaCampiDett(MySql.Data.MySqlClient.MySqlTransaction trans, MySql.Data.MySqlClient.MySqlTransaction transMag)
        {
            // Deletes every field value of the document in this centre, for all rows and articles.
            // The centre lookup runs outside the try, as in the insert.
            MySql.Data.MySqlClient.MySqlConnection myConnection = null;
            DB_Utility DButility = new DB_Utility(this.ip_server, this.elenco_negozi);
            DataTable ris_r = DButility.dammi_dati_centro(this.cod_magazzino);
            string nomedb = ris_r.Rows[0]["nomedb"].ToString();
            string ip = ris_r.Rows[0]["ip"].ToString();

            string sql = "";

            Int32 eseguitoT = 0;
            Boolean eseguito = false;

            try
            {
                myConnection = transMag.Connection;

                // For example, idDocumento 1205 and id_centro 3 give "delete from
                // dettagli_carscar_campi where codiceordine=1205 and idcentro=3".
                sql = "delete from dettagli_carscar_campi where codiceordine=" + this.idDocumento.ToString() + " and idcentro=" + this.id_centro.ToString();
                MySql.Data.MySqlClient.MySqlCommand myCmd = new MySql.Data.MySqlClient.MySqlCommand(sql, myConnection);

                eseguitoT = myCmd.ExecuteNonQuery();
                myCmd.Dispose();

                // The same text goes through scriviInSql on trans toward the centre ip, only after
                // the local delete succeeded. This method has no queue option.
                DButility.scriviInSql(sql, trans, ip);
                }
            catch (Exception exp_trans)
            {
                Console.Error.WriteLine(exp_trans.Message);
                throw exp_trans;
            }
        }
        #endregion
    }
}
