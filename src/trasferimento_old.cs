/*
 * Wraps one transfer document in the shop database's documenti_sospesi table. Each shop query
 * looks up strCodMag to choose the database through connect_shop and closes the connection in a
 * finally block. Most methods log errors and rethrow them, while getCodiceAzienda returns an empty
 * string instead. The public id selects the row for carica, the status updates and the detail
 * readers. Destination names are not stored in the document: getNomeCentro resolves
 * idCentroDestinazione through daticentri on the master connection, both in carica and for each
 * row of getTrasferimenti.
 */
using System;
using System.Data;
using System.Linq;
using System.Drawing.Imaging;
using MySql.Data.MySqlClient;
using VellevikPcConnection;

namespace AlraLix
{
    public class trasferimento_old
    {
        DataTable elenco_negozi = null;
        string ip_server = "";
        string strCodMag = "";
        public long id = 0;
        public string data = "";
        public string ragione = "";
        /// <summary>
        /// After carica this holds the shop name from the lookup row. It is also the filter value
        /// that getNumTrasferimento uses for carscar.magazzino.
        /// </summary>
        public string magazzino = "";
        /// <summary>
        /// Holds idCentroDestinazione as text; magazzino_dest holds the name that getNomeCentro
        /// resolves from it.
        /// </summary>
        public string id_magazzino_dest = "";
        public string magazzino_dest = "";
        /// <summary>
        /// The database value is set to 'ANNULLATO' or 'CHIUSO' by the two status methods. In
        /// memory, this field holds whatever carica read from the row.
        /// </summary>
        public string stato = "";
        public string ora = "";
        public string colli = "";
        public string porto = "";
        public string trasporto = "";
        public string peso = "";
        public string trasferito = "";

        public trasferimento_old(string ip_serv, string strCodM, DataTable elenco_negozi_attivi)
        {
            ip_server = ip_serv;
            strCodMag = strCodM;
            elenco_negozi = elenco_negozi_attivi;
        }

        /// <summary>
        /// Reloads the fields from the documenti_sospesi row whose key is id. When no row matches,
        /// the fields keep their previous values.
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

                strSql = "Select * from documenti_sospesi where id=" + id;

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                tblTabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tblTabella);
                da.Dispose();
                if (tblTabella.Rows.Count > 0)
                {
                    data = DateTime.Parse(tblTabella.Rows[0]["datadoc"].ToString()).ToString("dd/MM/yyyy");
                    magazzino = dtCentro.Rows[0]["nomecentro"].ToString();
                    this.ragione = dtCentro.Rows[0]["ragionesociale"].ToString();
                    this.id_magazzino_dest = tblTabella.Rows[0]["idCentroDestinazione"].ToString();
                    // getNomeCentro opens a separate master connection while the shop connection
                    // is still open. An unknown destination gives an empty name.
                    this.magazzino_dest = getNomeCentro(tblTabella.Rows[0]["idCentroDestinazione"].ToString()); ;
                    this.stato = tblTabella.Rows[0]["stato"].ToString();
                    // ora is parsed with the current culture and shown in that culture's short
                    // time pattern.
                    this.ora = DateTime.Parse(tblTabella.Rows[0]["ora"].ToString()).ToShortTimeString();
                    this.colli = tblTabella.Rows[0]["colli"].ToString();
                    this.porto = tblTabella.Rows[0]["porto"].ToString();
                    this.trasporto = tblTabella.Rows[0]["trasporto"].ToString();
                    this.peso = tblTabella.Rows[0]["peso"].ToString();
                    this.trasferito = tblTabella.Rows[0]["trasferito"].ToString();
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
        /// Resets the fields to empty values and id to 0. trasferito is not cleared.
        /// </summary>
        public void svuota()
        {
            id = 0;
            data = "";
            magazzino = "";
            id_magazzino_dest = "";
            magazzino_dest = "";
            ragione = "";
            stato = "";
            ora = "";
            colli = "";
            porto = "";
            trasporto = "";
            peso = "";

        }

        /// <summary>
        /// Adds to dtP the transfers matching strCond, newest datadoc first, and returns dtP.
        /// strCond is appended verbatim after 'where 1=1', so it must be empty or begin with ' and
        /// '.
        /// </summary>
        public DataTable getTrasferimenti(string strCond, DataTable dtP)
        {
            MySqlConnection conn = null;
            DataTable tblTabella = new DataTable();
            string strSql = ""; ;
            try
            {
                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());

                // magazzino_d is selected as an empty string so that the column exists; the loop
                // below fills it row by row.
                strSql = "Select id,(@codMag) as numcodice_m,idCentroDestinazione as numcodice_d,datadoc,(@ragioneSociale) as ragionesociale,(@nomeCentro) as magazzino_m,('') as magazzino_d,stato,ora,colli,porto,trasporto,peso from documenti_sospesi where 1=1" + strCond + " order by datadoc desc";

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                da.SelectCommand.Parameters.AddWithValue("@codMag", strCodMag);
                da.SelectCommand.Parameters.AddWithValue("@ragioneSociale", dtCentro.Rows[0]["ragionesociale"].ToString());
                da.SelectCommand.Parameters.AddWithValue("@nomeCentro", dtCentro.Rows[0]["nomecentro"].ToString());
                dtP.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dtP);
                da.Dispose();
                // Each row triggers its own getNomeCentro call and master connection, so 20
                // transfers mean 20 lookups. Rows already in dtP before Fill are looked up too.
                for (int i = 0; i < dtP.Rows.Count; i++)
                {
                    string idC = dtP.Rows[i]["numcodice_d"].ToString();
                    dtP.Rows[i]["magazzino_d"] = getNomeCentro(idC);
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
            return dtP;
        }

        /// <summary>
        /// Sets stato='ANNULLATO' for id. It returns true whenever the update runs, even if no row
        /// matched, and rethrows on failure.
        /// </summary>
        public bool annullaTrasferimento()
        {
            MySqlConnection conn = null;
            string strSql = "";
            int qta_righe_aggiornate = 0;
            bool blnAnnullato = false;

            try
            {

                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());
                strSql = "update documenti_sospesi set stato='ANNULLATO' where id=" + id;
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
        /// Returns the codice, article description and quantity of the document's lines, matching
        /// codiceOrdine to id and idCentro to strCodMag. Lines stored under another shop code are
        /// therefore excluded.
        /// </summary>
        public DataTable getDettTrasferimento()
        {
            MySqlConnection conn = null;
            DataTable tblTabella = new DataTable();
            string strSql = ""; ;
            try
            {
                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());

                strSql = "Select dettagli_docsospesi.Codice,articolo.descrizione,dettagli_docsospesi.qta from dettagli_docsospesi inner join articolo on articolo.codice=dettagli_docsospesi.codice where codiceOrdine=" + id + " and idCentro=@idCentro";

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                da.SelectCommand.Parameters.AddWithValue("@idCentro", strCodMag);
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
        /// Reads the dettagli_ordine lines whose idordine equals this object's id, plus the
        /// article's descrizione and iva. The query is the same one preordine.getDettagli runs.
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
        /// Sets stato='CHIUSO' for id, with the same return and error behaviour as
        /// annullaTrasferimento.
        /// </summary>
        public bool chiudiTrasferimento()
        {
            MySqlConnection conn = null;
            string strSql = "";
            int qta_righe_aggiornate = 0;
            bool blnChiuso = false;

            try
            {

                DataTable dtCentro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(strCodMag);
                conn = new Connessione().connect_shop(ip_server, dtCentro.Rows[0]["nomedb"].ToString());
                strSql = "update documenti_sospesi set stato='CHIUSO' where id=" + id;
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
        /// Returns the lookup row's azienda column for strCodMag, or an empty string if anything
        /// throws.
        /// </summary>
        public string getCodiceAzienda()
        {
            DataTable tblTabella = new DataTable();
            string strAzienda = "";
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
        /// Returns strCodMag unchanged.
        /// </summary>
        public string getCodiceMag()
        {
            DataTable tblTabella = new DataTable();
            string codice_mag = "";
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
        /// Looks up strIdC in daticentri.numcodice on the master connection. It returns the
        /// nomecentro of the first match, or an empty string when no row matches.
        /// </summary>
        public string getNomeCentro(string strIdC)
        {
            MySqlConnection conn = null;
            DataTable tblTabella = new DataTable();
            string strSql = ""; ;
            string nomeCentro = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);

                strSql = "select * from daticentri where numcodice=@numcodice";

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                da.SelectCommand.Parameters.AddWithValue("@numcodice", strIdC);
                tblTabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tblTabella);
                da.Dispose();
                if (tblTabella.Rows.Count > 0){
                    nomeCentro = tblTabella.Rows[0]["nomecentro"].ToString();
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
            return nomeCentro;
        }

        /// <summary>
        /// Proposes the next transfer number: the largest numerodoc among carscar rows with
        /// documento 'TRU', magazzino equal to the magazzino field and datadoc in the current year,
        /// plus one. magazzino must be set first, for example by carica.
        /// </summary>
        public long getNumTrasferimento()
        {
            MySqlConnection conn = null;
            DataTable tblTabella = new DataTable();
            string strSql = ""; ;
            long num = 0;
            try
            {
               conn = new Connessione().connect_master(ip_server);

                // The year comes from the local clock and is inlined as a number, so the numbering
                // restarts each calendar year.
                strSql = "select MAX(numerodoc) as num from carscar where documento='TRU' and magazzino=@magazzino and YEAR(datadoc)=" + DateTime.Now.Year;

                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                da.SelectCommand.Parameters.AddWithValue("@magazzino", magazzino);
                tblTabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(tblTabella);
                da.Dispose();
                // MAX over no rows still returns one row holding NULL. Its empty text fails
                // TryParse, which leaves num at 0, so the result is 1. A maximum of 41 gives 42.
                if (tblTabella.Rows.Count > 0)
                {
                    long.TryParse(tblTabella.Rows[0]["num"].ToString(), out num);
                    num++;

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
            return num;
        }
    } // end class
}
