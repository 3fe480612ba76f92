using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data;
using System.Globalization;

namespace AlraLix
{
    public class dettagli_doc_scar
    {
        DataTable elenco_negozi = null;

        public string ip_server = "";
        public long idDocumento = 0;
        public int idcentro = 0;
        public string cod_articolo = "";
        public string descrizione = "";
        public double costo_ultimo = 0;
        public double prezzo_acq = 0;
        public double prezzo_vendita = 0;
        public int iva = 0;
        public string codice_iva = "";
        public string sconto_percentuale = "";
        public double sconto_valore = 0;
        public int QTA = 0;
        public int IDRIGA = 0;
        public string db_magazzino = "";
        public bool AggiornaTutti = false;
        public string cod_magazzino = "";

        public daticentri obj_magazzino = null;


        public dettagli_doc_scar(string ip_serv, DataTable elenco_negozi_attivi)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;//2013-03-11 ho la lista negozi come variabile passata
        }

        public void inserisciDettDocumento(MySqlTransaction trans)
        {
            MySqlConnection conn = null;
            int nResult = 0;
            bool senzaErrori = false;
            string sql = "";

            try
            {
                conn = trans.Connection;
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                // Decimals are turned into text with the thread's current culture, so under a
                // comma-separated culture 12,5 becomes "12.5" after the Replace. Group separators
                // are not touched, and the value is quoted, so MySQL converts it from a string.
                sql = "insert into dettagli_carscar(CodiceOrdine,Codice,desc_articolo,costo_ultimo,prezzo,scontop_ordine,scontov_ordine,iva,qta,id_riga) values ('" + this.idDocumento.ToString() + "','" + MySqlHelper.EscapeString(this.cod_articolo) + "','" + MySqlHelper.EscapeString(this.descrizione) + "','" + this.costo_ultimo.ToString().Replace(",",".") + "','" + this.prezzo_vendita.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(this.sconto_percentuale) + "','" + this.sconto_valore.ToString().Replace(",", ".") + "','" + this.iva.ToString() + "','" + this.QTA.ToString() + "','" + this.IDRIGA.ToString() + "')";
                cmd.CommandText = sql;
                nResult = cmd.ExecuteNonQuery();
                cmd.Dispose();

                senzaErrori = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                // Rethrowing with "throw ex" resets the stack trace to this line. No replay record
                // has been written at this point.
                throw ex;
            }

            //se ho inserito con successo nel database principale, voglio aggiornare anche l'altro database
            //all'altro database pero' non devo qui inserire questo record, bensi' inserire il comando che lo inserisce
            if (senzaErrori == true)
            {
                // The insert command itself is what goes into the replay record, not the row
                // values, so any change to the column list here also changes what the stores will
                // later run.
                if (this.AggiornaTutti == false)
                {
                    //scrivo nello storico il comando inserito ed identificativo  del pc di destinazione
                    new DB_Utility(this.ip_server, this.elenco_negozi).scriviSqlInLocale(sql, this.cod_magazzino);
                }
                else
                {
                    //scrivo nello storico il comando inserito e lo identifico come comando per tutti i negozi: tutti.  tutti i negozi che rientreranno nell'aggiornamento lo aggiorneranno facendo sql e poi lo tolgo dallo storico
                    new DB_Utility(this.ip_server, this.elenco_negozi).scriviSqlInLocale(sql);
                }
            }
        }//fine funzione

        public void inserisciDettagliDocumento(MySqlTransaction trans,MySqlTransaction transMag)
        {
            MySqlConnection conn = null;//apro connessione comune a tutte e 4 per dare rollback in caso di problemi

            int nResult = 0;
            bool senzaErrori = false;
            string sql = "";

            // Reads the store's database name and address before the transaction work begins.
            // Rows[0] throws if cod_magazzino matches no store, and then nothing is inserted.
            DataTable server_centro1 = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(this.cod_magazzino);
            string db_dest = server_centro1.Rows[0]["nomedb"].ToString();
            string ip_dest = server_centro1.Rows[0]["ip"].ToString();

            try
            {
                conn = transMag.Connection;
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;

                // This variant also writes idcentro and codice_iva, and it runs on the warehouse
                // connection (transMag), not the main one.
                sql = "insert into dettagli_carscar(idcentro,CodiceOrdine,desc_articolo,Codice,costo_ultimo,prezzo,scontop_ordine,scontov_ordine,codice_iva,iva,qta,id_riga) values ('" + this.idcentro.ToString() + "','" + this.idDocumento.ToString() + "','" + MySqlHelper.EscapeString(this.descrizione) + "','" + MySqlHelper.EscapeString(this.cod_articolo) + "','" + this.costo_ultimo.ToString().Replace(",",".") + "','" + this.prezzo_vendita.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(this.sconto_percentuale) + "','" + this.sconto_valore.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(this.codice_iva) + "','" + this.iva.ToString() + "','" + this.QTA + "','"  + this.IDRIGA.ToString() + "')";
                cmd.CommandText = sql;
                nResult = cmd.ExecuteNonQuery();



                senzaErrori = true;

                //if così sono obbligato a chiudere le transazioni precedenti se non vanno a buon fine
                if (senzaErrori == true)
                {
                    // The same SQL text is then run on the main transaction. Committing or rolling
                    // back both transactions is left to the caller; if this call throws, the
                    // warehouse insert has already run inside transMag.
                    new DB_Utility(this.ip_server, this.elenco_negozi).scriviInSql(sql, trans, ip_dest);//se magazzino è sul mio pc ok altrimenti no //per questo args solo trans principale perchè quello inviato al magazzino perdona problemi
                }

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }

        }//fine funzione


        public void inserisciDettagliDocumentoScarico(MySqlTransaction trans, MySqlTransaction transMag)
        {
            MySqlConnection conn = null;//apro connessione comune a tutte e 4 per dare rollback in caso di problemi

            int nResult = 0;
            bool senzaErrori = false;
            string sql = "";

            DataTable server_centro1 = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(this.cod_magazzino);
            string db_dest = server_centro1.Rows[0]["nomedb"].ToString();
            string ip_dest = server_centro1.Rows[0]["ip"].ToString();

            try
            {
                conn = transMag.Connection;
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                // Unlike the single-store variant, this does not write idcentro. Here the
                // percentage discount also has its commas turned into dots, because it is kept as
                // text.
                sql = "insert into dettagli_carscar(CodiceOrdine,Codice,desc_articolo,costo_ultimo,prezzo,scontop_ordine,scontov_ordine,iva,codice_iva,qta,id_riga) values ('" + this.idDocumento.ToString() + "','" + MySqlHelper.EscapeString(this.cod_articolo) + "','" + MySqlHelper.EscapeString(this.descrizione) + "','" + this.costo_ultimo.ToString().Replace(",", ".") + "','" + this.prezzo_vendita.ToString().Replace(",", ".") + "','" + MySqlHelper.EscapeString(this.sconto_percentuale.ToString().Replace(",", ".")) + "','" + this.sconto_valore.ToString().Replace(",", ".") + "','" + this.iva.ToString() + "','" + MySqlHelper.EscapeString(this.codice_iva) + "','" + this.QTA.ToString() + "','" + this.IDRIGA.ToString() + "')";
                cmd.CommandText = sql;
                nResult = cmd.ExecuteNonQuery();


                senzaErrori = true;

                //if così sono obbligato a chiudere le transazioni precedenti se non vanno a buon fine
                if (senzaErrori == true)
                {

                    // The same insert is mirrored on the main transaction at ip_dest, which works
                    // the same way as in inserisciDettagliDocumento.
                    new DB_Utility(this.ip_server, this.elenco_negozi).scriviInSql(sql, trans, ip_dest);//se magazzino è sul mio pc ok altrimenti no //per questo args solo trans principale perchè quello inviato al magazzino perdona problemi

                }

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
        }//fine funzione
        //fine inserisci dettagli doc

        public DataTable getDettDoc()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String sql = "";
            try
            {
                // This reads from the main database on ip_server. It does not read a store's copy.
                conn = new LanneVanConnection.Connessione().connect_master(this.ip_server);
                sql = "Select dettagli_carscar.Codice,dettagli_carscar.costo_ultimo,dettagli_carscar.scontop_ordine,dettagli_carscar.scontov_ordine,dettagli_carscar.qta,dettagli_carscar.iva,dettagli_carscar.prezzo from dettagli_carscar where codiceordine=" + this.idDocumento.ToString();
                MySqlDataAdapter a = new MySqlDataAdapter(sql, conn);
                // The invariant locale only affects how the table formats values; the numbers come
                // back as MySQL types.
                dt.Locale = CultureInfo.InvariantCulture;
                a.Fill(dt);
                a.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are printed and passed on to the caller, so an empty table means no lines.
                // If the connection fails, conn stays null and is not closed.
                Console.Error.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// This reads from the store database at its local address (iplocal). Errors are passed on
        /// to the caller, and a failure to connect throws before the try block starts.
        /// </summary>
        public List<dettagli_doc_scar> getListDettDoc()//nel databse secondario con mysqlDataReader
        {
            MySqlConnection conn = null;
            DataTable server_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(this.cod_magazzino);
            string db_dest = server_centro.Rows[0]["nomedb"].ToString();
            string ip_local = server_centro.Rows[0]["iplocal"].ToString();
            conn = new LanneVanConnection.Connessione().connect_shop(ip_local, db_dest);

            DataTable dt = new DataTable();
            String sql = "";
            List<dettagli_doc_scar> dettagli = new List<dettagli_doc_scar>();
            try
            {
                sql = "Select dettagli_carscar.Codice,dettagli_carscar.desc_articolo as descrizione,dettagli_carscar.costo_ultimo,dettagli_carscar.scontop_ordine,dettagli_carscar.scontov_ordine,dettagli_carscar.qta,dettagli_carscar.codice_iva,dettagli_carscar.iva,dettagli_carscar.prezzo from dettagli_carscar where codiceordine=" + this.idDocumento.ToString();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // The reader is never closed explicitly. Closing the connection in the finally
                // block releases it.
                MySqlDataReader myReader = cmd.ExecuteReader();

                // Line numbers are renumbered from 1 in read order; the stored id_riga is not
                // read. With no ORDER BY, the order of rows is whatever the server returns.
                int idRiga = 1;

                while (myReader.Read())
                {
                    // Each line gets the same server address and store list, so it can be inserted
                    // again. cod_magazzino and AggiornaTutti keep their default values.
                    dettagli_doc_scar buff = new dettagli_doc_scar(ip_server, this.elenco_negozi);
                    buff.idDocumento = idDocumento;
                    buff.cod_articolo = Convert.IsDBNull(myReader["Codice"]) ? "" : Convert.ToString(myReader["Codice"] == null ? "" : myReader["Codice"]);
                    buff.descrizione = Convert.IsDBNull(myReader["descrizione"]) ? "" : Convert.ToString(myReader["descrizione"] == null ? "" : myReader["descrizione"]);
                    buff.costo_ultimo = Convert.IsDBNull(myReader["costo_ultimo"]) ? 0 : Convert.ToDouble(myReader["costo_ultimo"]);
                    buff.prezzo_vendita = Convert.IsDBNull(myReader["prezzo"]) ? 0 : Convert.ToDouble(myReader["prezzo"]);
                    buff.codice_iva = Convert.IsDBNull(myReader["codice_iva"]) ? "" : Convert.ToString(myReader["codice_iva"] == null ? "" : myReader["codice_iva"]);
                    buff.iva = Convert.IsDBNull(myReader["iva"]) ? 0 : Convert.ToInt32(myReader["iva"]);
                    // The percentage discount is kept as text in the database, so it stays a
                    // string here. NULL becomes "".
                    buff.sconto_percentuale = Convert.IsDBNull(myReader["scontop_ordine"]) ? "" : Convert.ToString(myReader["scontop_ordine"] == null ? "" : myReader["scontop_ordine"]);//nel database etim è varchar
                    buff.sconto_valore = Convert.IsDBNull(myReader["scontov_ordine"]) ? 0 : Convert.ToDouble(myReader["scontov_ordine"]);
                    buff.QTA = Convert.IsDBNull(myReader["qta"]) ? 0 : Convert.ToInt32(myReader["qta"]);
                    buff.IDRIGA = idRiga;
                    idRiga++;

                    dettagli.Add(buff);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                conn.Close();
            }
            return dettagli;
        }


    }
}
