/*
 * Reads and changes sales documents (carscar headers and their dettagli_carscar lines),
 * cash-closing records (cassaeffettiva and prelievi) and a log of cash edits in one shop's MySQL
 * database. Most methods first resolve the shop by its name through daticentri, built from the
 * elenco_negozi field, then open a shop connection through Connessione. The read methods copy
 * query results into DataTables or return a single id. After a write, most methods hand the same
 * SQL text to DB_Utility.scriviInSql, passing either the master connection to ip_server with
 * dc.ip_remoto or the shop's numeric code. Amounts arrive as text and have commas turned into dots
 * before they are placed in SQL.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace AlraLix
{
    public partial class vendite
    {
        //vendite_contogalrotro
        public DataTable getVendite_contogalrotro_dettagli(string data, daticentri centro)
        {
            // Lists the priced sale lines of every non-cancelled 'CO' document on one date that
            // belong to the salvadanai flagged galrotro=1 with valore='-'; the query gathers them
            // in two ways, and the loop below turns each row into display strings.
            MySqlConnection conn = null;
         
            DataTable mydatatable = new System.Data.DataTable();
            
            try
            {
              
                // The columns are created without a type, so every cell holds a string, including
                // the formatted prezzo and sconto.
                mydatatable.Columns.Add("numerodoc");
                mydatatable.Columns.Add("codice");
                mydatatable.Columns.Add("descrizione");
                mydatatable.Columns.Add("datadoc");
                mydatatable.Columns.Add("qta");
                mydatatable.Columns.Add("prezzo");
                mydatatable.Columns.Add("sconto");
                mydatatable.Columns.Add("operatore");

                string nomedb = centro.nomedb;
                string ip_centro = centro.ip;
                string magazzino_centro = centro.magazzino;
                int codice_centro = centro.codice;

                conn = new Connessione().connect_shop(ip_centro, nomedb);
                string sql = "";


                // The outer select joins the union of the two inner queries back to carscar to add
                // datadoc, ora and numerodoc. Because it is UNION and not UNION ALL, identical
                // rows from both branches merge, but id_riga is part of each row, so separate
                // lines stay separate.
                sql = "select codice, descrizione, datadoc, ora, qta, prezzo, dett.sconto, numerodoc,dett.id_riga, dett.operatore  from (";

                //recupera tutti gli articoli venduti senza servizi in vendita e lo sconto se articolo presente nell'ordine
                sql += " select dett.codice,dett.descrizione,dett.prezzo,dett.qta,dett.sconto,dett.codiceordine,dett.idcentro,dett.id_riga,dett.operatore from";
                // First branch: lines whose article is flagged scontrino='SI' while the line
                // itself has scontrino='NO', or service articles (artservizio=1, not excluded from
                // sales) whose salvadanaio is one of the flagged ones.
                sql += " (select dc.*,a.descrizione,a.salvadanaio,a.artservizio,a.scontrino as scontrino_articolo  from dettagli_carscar as dc join articolo as a on dc.codice=a.codice";
                sql += " where (a.scontrino='SI' and dc.scontrino='NO') or (artservizio=1 and a.escludi_da_vendita=0 and a.salvadanaio in (";
                sql       += " select id from tabella_salvadanai where galrotro=1 and valore='-'))) as dett where (codiceordine,idcentro) in (";
                // Both branches keep only lines whose (codiceordine, idcentro) pair matches a
                // document of type 'CO' on @data with annullato='NO'.
                sql += " select id,idcentro from carscar where documento='CO' and datadoc=@data and annullato='NO')";

                //unisce con i servizi venduti con premi: recupera id incentivo e sul file del salvadanaio vede se il seriviziole è presente nel conto galrotro
                sql += " UNION ";
                // Second branch: lines where both the article and the line have scontrino='NO' and
                // whose id_sotto_premio and codice match an articoli_premi_salvadanai entry with
                // valore above zero in a flagged salvadanaio.
                sql += " select vend.codice,descrizione, prezzo,qta,sconto,codiceordine,idcentro,id_riga,operatore from ";
                sql += " (select d.id_riga,d.operatore,d.CodiceOrdine,d.idCentro,d.sconto,d.qta,d.prezzo,d.id_sotto_premio,a.descrizione,d.codice from articolo as a ";
                sql += " join dettagli_carscar as d on a.codice=d.codice "; 
                sql += " where a.scontrino='NO' and d.scontrino='NO' and (d.CodiceOrdine,d.idCentro) in (";
                sql += " select id,idCentro from carscar where documento='CO' and annullato='NO' and datadoc=@data)) as vend";
                sql += " join articoli_premi_salvadanai as a on (vend.id_sotto_premio=a.idcontributo) and (vend.codice=a.codice) ";
                sql += " where a.valore>0 and a.idsalvadanaio in ";
                sql += " (select id from tabella_salvadanai where galrotro=1 and valore='-')";
                // Joining on both id and idcentro matters, because the same order id can exist for
                // different centres.
                sql += " )as dett join carscar on (dett.codiceordine=carscar.id) and (dett.idcentro=carscar.idcentro)";



                MySqlCommand command = new MySqlCommand(sql, conn);
                // The date string is compared as-is with datadoc, so it must match the format
                // stored in the column.
                command.Parameters.AddWithValue("@data", data);
                MySqlDataReader dr = command.ExecuteReader();

                while (dr.Read())
                {
                    double prezzo = Convert.IsDBNull(dr["prezzo"]) ? 0 : Convert.ToDouble(dr["prezzo"]);

                    // Lines with a null or zero price are dropped, so lines given away for free
                    // never appear.
                    if (prezzo > 0)
                    {
                        DataRow ritorno = mydatatable.NewRow();
                        ritorno["numerodoc"] = Convert.IsDBNull(dr["numerodoc"]) ? "" : Convert.ToString(dr["numerodoc"]);
                        ritorno["codice"] = Convert.IsDBNull(dr["codice"]) ? "" : Convert.ToString(dr["codice"]);
                        ritorno["descrizione"] = Convert.IsDBNull(dr["descrizione"]) ? "" : Convert.ToString(dr["descrizione"]);

                        string datadoc = Convert.IsDBNull(dr["datadoc"]) ? "" : Convert.ToString(dr["datadoc"]);
                        string ora = Convert.IsDBNull(dr["ora"]) ? "" : Convert.ToString(dr["ora"]);
                        // Keeps the first ten characters of the date text and appends the time.
                        // The text must have at least ten characters; otherwise Substring throws,
                        // and the exception leaves the method.
                        datadoc = datadoc.Substring(0, 10) + " " + ora;

                        ritorno["datadoc"] = datadoc;

                      
                        ritorno["qta"] = Convert.IsDBNull(dr["qta"]) ? "" : Convert.ToString(dr["qta"]);
                        // N2 follows the current thread culture, so 12.5 becomes "12.50" or
                        // "12,50" depending on the culture.
                        ritorno["prezzo"] = prezzo.ToString("N2");

                        double sconto = Convert.IsDBNull(dr["sconto"]) ? 0 : Convert.ToDouble(dr["sconto"]);
                        ritorno["sconto"] = sconto.ToString("N2");


                        string operatore = Convert.IsDBNull(dr["operatore"]) ? "" : Convert.ToString(dr["operatore"]);
                        ritorno["operatore"] = operatore;

                        mydatatable.Rows.Add(ritorno);

                    }
                }
                dr.Close();
              
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                // The connection is closed on both success and failure. The reader is closed only
                // on the success path.
                conn.Close();
            }
            return mydatatable;
        }
    //funzioni gestione visualizzazione ordini
    public DataTable getVendita(string codiceordine, string idcentro, String nomecentro)
    {
        MySqlConnection conn = null;
        // Looks up the shop by its display name to get the database name and IP for the
        // connection.
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_centro = dc.ip;
        conn = new Connessione().connect_shop(ip_centro, nomedb);
       
        DataTable dt = new DataTable();
       

        try
        {


            // Returns every column of the header rows that match both the order id and the centre
            // id.
            string sql = "select * from carscar where id=@codiceordine and idcentro=@idcentro ";

            MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
            da.SelectCommand.Parameters.AddWithValue("@codiceordine", codiceordine);
            da.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
            // Setting an invariant locale on the table keeps its sorting and filtering independent
            // of the server culture.
            dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
            da.Fill(dt);
            da.Dispose();
            // The adapter path closes the connection itself in both the try and the catch, instead
            // of using a finally block.
            conn.Close();
        }
        catch (Exception ex)
        {
            conn.Close();
            throw ex;
        }
        return dt;
    }
    /// <summary>
    /// Reads the editable fields of one document line, identified by order id, centre id and line
    /// number, for the edit form that modificaDettaglioCarscar saves.
    /// </summary>
    public DataTable getArticoloVenduto(string codiceordine, string idcentro,string id_riga, String nomecentro)
    {
        MySqlConnection conn = null;
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_centro = dc.ip;
        conn = new Connessione().connect_shop(ip_centro, nomedb);

        DataTable mydatatable = new System.Data.DataTable();

        try
        {

            // The output column names differ from the database names: id_premio becomes idp,
            // id_sotto_premio becomes idsp and desc_articolo becomes descr_art.
            mydatatable.Columns.Add("codice");
            mydatatable.Columns.Add("imei");
            mydatatable.Columns.Add("sim");
            mydatatable.Columns.Add("ntelefono");
            mydatatable.Columns.Add("fatturaDS");

            mydatatable.Columns.Add("clientepda");
            mydatatable.Columns.Add("idp");
            mydatatable.Columns.Add("idsp");
            mydatatable.Columns.Add("descr_art");

            

            string sql = "select codice,imei,sim,ntelefono,fatturaDS,clientepda,id_premio,id_sotto_premio,desc_articolo from "
                        +" dettagli_carscar where codiceordine=@codiceordine and idcentro=@idcentro and id_riga=@id_riga";

            MySqlCommand command = new MySqlCommand(sql, conn);
            command.Parameters.AddWithValue("@codiceordine", codiceordine);
            command.Parameters.AddWithValue("@idcentro", idcentro);
            command.Parameters.AddWithValue("@id_riga", id_riga);
            MySqlDataReader dr = command.ExecuteReader();
            
            while (dr.Read())
            {
               
                DataRow ritorno = mydatatable.NewRow();
                // A null in the database becomes an empty string, so callers never see DBNull.
                ritorno["codice"] = Convert.IsDBNull(dr["codice"]) ? "" : Convert.ToString(dr["codice"]);
                ritorno["imei"] = Convert.IsDBNull(dr["imei"]) ? "" : Convert.ToString(dr["imei"]);
                ritorno["sim"] = Convert.IsDBNull(dr["sim"]) ? "" : Convert.ToString(dr["sim"]);
                ritorno["ntelefono"] = Convert.IsDBNull(dr["ntelefono"]) ? "" : Convert.ToString(dr["ntelefono"]);
                ritorno["fatturaDS"] = Convert.IsDBNull(dr["fatturaDS"]) ? "" : Convert.ToString(dr["fatturaDS"]);

                ritorno["clientepda"] = Convert.IsDBNull(dr["clientepda"]) ? "" : Convert.ToString(dr["clientepda"]);
                ritorno["idp"] = Convert.IsDBNull(dr["id_premio"]) ? "" : Convert.ToString(dr["id_premio"]);
                ritorno["idsp"] = Convert.IsDBNull(dr["id_sotto_premio"]) ? "" : Convert.ToString(dr["id_sotto_premio"]);
                ritorno["descr_art"] = Convert.IsDBNull(dr["desc_articolo"]) ? "" : Convert.ToString(dr["desc_articolo"]);


                mydatatable.Rows.Add(ritorno);

            }
            dr.Close();
            


        }
        catch (Exception ex)
        {
            
            throw ex;
        }
        finally
        {
            conn.Close();
        }
        return mydatatable;
    }
    /// <summary>
    /// Escapes quotes and backslashes with MySqlHelper.EscapeString so a value can sit inside the
    /// single-quoted literals the write methods build. A null input returns null, and concatenating
    /// null gives an empty literal ''.
    /// </summary>
    private static string escapeSql(string valore)
    {
        return valore == null ? null : MySqlHelper.EscapeString(valore);
    }

    /// <summary>
    /// Overwrites all editable fields of one dettagli_carscar line and returns the number of rows
    /// the shop database changed.
    /// </summary>
    public int modificaDettaglioCarscar(string id, string idcentro, string id_riga, String nomecentro,
                                       string imei, string sim, string fattDS, string numtel, string clientepda,
                                       string idP, string idSP, string descr_tg, string codice)
    {
        MySqlConnection conn = null;
        MySqlConnection conn_shop = null;
        int affected = 0;
        string sql = "";
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_shop = dc.ip;
        // Two connections are opened: one to the shop database, where the change runs, and one to
        // the master at ip_server, which is passed to scriviInSql.
        conn_shop = new Connessione().connect_shop(ip_shop, nomedb);

        conn = new Connessione().connect_master(ip_server);
       
        try
        {

            // The statement is built as text rather than with parameters because the same string
            // is forwarded to scriviInSql. Each value goes through escapeSql first.
            sql = "update dettagli_carscar set codice='" + escapeSql(codice) + "',id_premio='" + escapeSql(idP) + "',id_sotto_premio='" + escapeSql(idSP) + "',desc_articolo='" + escapeSql(descr_tg) + "',"
                +"imei='" + escapeSql(imei) + "',sim='" + escapeSql(sim) + "',fatturads='" + escapeSql(fattDS) + "',ntelefono='" + escapeSql(numtel) + "'," 
                +"clientepda='" + escapeSql(clientepda) + "' "
                + " where codiceordine='" + escapeSql(id) + "' and idcentro='" + escapeSql(idcentro) + "' and id_riga='"+escapeSql(id_riga)+"'";

            MySqlCommand command = new MySqlCommand(sql, conn_shop);
            affected = command.ExecuteNonQuery();

            DB_Utility du = new DB_Utility(ip_server, elenco_negozi);
            // Forwarded even when no row matched, because there is no check on affected here.
            du.scriviInSql(sql, conn, dc.ip_remoto);


        }
        catch (Exception ex)
        {
          
            throw ex;
        }
        finally
        {
            conn.Close();
            conn_shop.Close();
        }
        return affected;
    }

    /// <summary>
    /// Deletes one document line and, if the caller asks, also the header; the code does not itself
    /// check whether other lines remain.
    /// </summary>
    public int eliminaDettaglioCarscar(string id, string idcentro, string id_riga, String nomecentro,bool delete_testata)
    {
        MySqlConnection conn = null;
        MySqlConnection conn_shop = null;
        bool eseguito = false;
        int affected = 0;
        string sql = "";
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_shop = dc.ip;
        conn_shop = new Connessione().connect_shop(ip_shop, nomedb);

        conn = new Connessione().connect_master(ip_server);

        try
        {

          
            sql = "delete from dettagli_carscar where codiceordine='" + escapeSql(id) + "' and idcentro='" + escapeSql(idcentro) + "' and id_riga='" + escapeSql(id_riga) + "'";

            MySqlCommand command = new MySqlCommand(sql, conn_shop);
            // The line delete runs on the shop database first, and its text is then forwarded to
            // scriviInSql with the master connection.
            affected = command.ExecuteNonQuery();

            DB_Utility du = new DB_Utility(ip_server, elenco_negozi);
            du.scriviInSql(sql, conn, dc.ip_remoto);

            //se non ci sono altri dettagli nel carscar elimino anche la testata
            if (delete_testata)
            {

                sql = "delete from carscar where id='" + escapeSql(id) + "' and idcentro='" + escapeSql(idcentro) + "'";

                command = new MySqlCommand(sql, conn_shop);
                // When the header is also deleted, affected is overwritten, so the method returns
                // the header delete count (0 or more) instead of the line count.
                affected = command.ExecuteNonQuery();

                du = new DB_Utility(ip_server, elenco_negozi);
                du.scriviInSql(sql, conn, dc.ip_remoto);
            }
           
                
                       
          

        }
        catch (Exception ex)
        {
          
            throw ex;
        }
        finally
        {
            conn.Close();
            conn_shop.Close();
        }
        return affected;
    }

    /// <summary>
    /// Deletes only the carscar header for the given id and centre; its dettagli_carscar lines are
    /// not touched here.
    /// </summary>
    public int eliminaCarscar(string id, string idcentro, String nomecentro)
    {
        MySqlConnection conn = null;
        MySqlConnection conn_shop = null;
        bool eseguito = false;
        int affected = 0;
        string sql = "";
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_shop = dc.ip;
        conn_shop = new Connessione().connect_shop(ip_shop, nomedb);

        conn = new Connessione().connect_master(ip_server);

        try
        {


            sql = "delete from carscar where id='" + escapeSql(id) + "' and idcentro='" + escapeSql(idcentro) + "'";

            MySqlCommand command = new MySqlCommand(sql, conn_shop);
            affected = command.ExecuteNonQuery();

            DB_Utility du = new DB_Utility(ip_server, elenco_negozi);
            du.scriviInSql(sql, conn, dc.ip_remoto);




        }
        catch (Exception ex)
        {

            throw ex;
        }
        finally
        {
            conn.Close();
            conn_shop.Close();
        }
        return affected;
    }

    //cerca il codice carscar con datadoc e numerodoc=0
    public string get_id_DettaglioCarscarZero(string datadoc, string nomecentro)
    {
        // "-1" is returned whenever anything fails, including no matching row, because reading a
        // column after Read() returns false throws and the catch is empty.
        string ritorno = "-1";
        string dataDoc = datadoc;

        MySqlConnection conn = null;
        try
        {

            daticentri dc = new daticentri(elenco_negozi);
            dc.caricaMagazzinoBynome(nomecentro);
            string nomedb = dc.nomedb;
            string ip_centro = dc.ip;
            conn = new Connessione().connect_shop(ip_centro, nomedb);

            // The filter uses only the date and numerodoc '0', not the centre, so when several
            // rows match, the first one returned wins. A null id gives "".
            string sql = "select id "
                    + "from carscar where datadoc=@datadoc and numerodoc='0'";

            MySqlCommand command = new MySqlCommand(sql, conn);
            command.Parameters.AddWithValue("@datadoc", dataDoc);
            MySqlDataReader dr = command.ExecuteReader();

            dr.Read();
            ritorno = Convert.IsDBNull(dr["id"]) ? "" : Convert.ToString(dr["id"]);

            dr.Close();
        }
        catch (Exception ex)
        {
           
        }
        finally
        {
            conn.Close();
        }

        return ritorno;
    }

    //cerca id_Riga libero in DettagliCarscar
    public int get_IdRiga_DettaglioCarscar_utile(string id, string nomecentro, string idcentrodoc)
    {
        int ritorno = -1;


        MySqlConnection conn = null;
        try
        {

            daticentri dc = new daticentri(elenco_negozi);
            dc.caricaMagazzinoBynome(nomecentro);
            string nomedb = dc.nomedb;
            string ip_centro = dc.ip;
            conn = new Connessione().connect_shop(ip_centro, nomedb);

            // When the document has no lines, MAX returns NULL and NULL+1 stays NULL, so the
            // result is -1, the same value an error gives.
            string sql = "select max(id_riga)+1 as id_riga "
                        +"from dettagli_carscar where codiceordine=@codiceordine and idCentro=@idcentro";

            MySqlCommand command = new MySqlCommand(sql, conn);
            command.Parameters.AddWithValue("@codiceordine", id);
            command.Parameters.AddWithValue("@idcentro", idcentrodoc);
            MySqlDataReader dr = command.ExecuteReader();

            dr.Read();
            ritorno = Convert.IsDBNull(dr["id_riga"]) ? -1 : Convert.ToInt32(dr["id_riga"]);


            dr.Close();
        }
        catch (Exception ex)
        {
           
        }
        finally
        {
            conn.Close();
        }

        return ritorno;
    }


    /// <summary>
    /// Updates the amount and note of one withdrawal row and returns how many rows changed.
    /// </summary>
    public int modificaPrelievo(int id, String nomecentro, string importo,string note)
    {
        DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
        MySqlConnection conn_dati = null;

        string sql = "";
        int affected = 0;
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_centro = dc.ip;

        conn_dati = new Connessione().connect_shop(ip_centro, nomedb);

        try
        {
           

            // A comma decimal becomes a dot, so "12,50" is stored as "12.50".
            sql = "update prelievi set importo='" + escapeSql(importo.Replace(",", ".")) + "', "
                + "note='" + escapeSql(note) + "'"
                + " where id='" + id.ToString() + "';";

            MySqlCommand command = new MySqlCommand(sql, conn_dati);
            affected = command.ExecuteNonQuery();
            // Forwarded to scriviInSql with the shop code only when the update changed a row.
            if (affected > 0)
            {
                obj_db.scriviInSql(sql, dc.codice.ToString());
               
                command.Dispose();
            }
        }
        catch (Exception ex)
        {
          
            throw ex;
        }
        finally
        {
            conn_dati.Close();
        }
        return affected;
    }

    /// <summary>
    /// Changes the counted cash and the float of one closing and, when a following closing exists,
    /// moves that closing's importopc by the change in float.
    /// </summary>
    public int modificaCassaReale(int id, String nomecentro, double nuova_cassareale, double fondocassa_nuovo, string id_prossima_cassaeffettiva, double fondocassa_vecchio)
    {
        DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
        MySqlConnection conn_dati = null;

        string sql = "";
        int affected = 0;
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_centro = dc.ip;

        conn_dati = new Connessione().connect_shop(ip_centro, nomedb);

        try
        {


            // double.ToString() follows the current culture, so the comma is swapped for a dot.
            // For example, 150.5 printed as "150,5" becomes "150.5".
            sql = "update cassaeffettiva set importo='" + nuova_cassareale.ToString().Replace(",", ".") + "',"
                + "fondocassa='" + fondocassa_nuovo.ToString().Replace(",", ".") + "'"
                + " where id='" + id.ToString() + "';";
            // "-1" means there is no following closing, so only the first statement is sent.
            if (!id_prossima_cassaeffettiva.Equals("-1"))
            {
                // Old float 100 and new float 120 give importopc-100+120, a net rise of 20 on the
                // next closing. Both statements go in one batch on one command.
                sql += "update cassaeffettiva set importopc=importopc-" + fondocassa_vecchio.ToString().Replace(",", ".") + "+" + fondocassa_nuovo.ToString().Replace(",", ".") + " where id='" + escapeSql(id_prossima_cassaeffettiva) + "'";
            }
            MySqlCommand command = new MySqlCommand(sql, conn_dati);
            affected = command.ExecuteNonQuery();
            if (affected > 0)
            {
                // The whole batch, including the optional second update, is forwarded as one
                // string.
                obj_db.scriviInSql(sql, dc.codice.ToString());

                command.Dispose();
            }
        }
        catch (Exception ex)
        {
          
            throw ex;
        }
        finally
        {
            conn_dati.Close();
        }
        return affected;
    }

    /// <summary>
    /// Removes a closing after saving a copy. The returned count comes from the delete batch, not
    /// from the copy.
    /// </summary>
    public int EliminaChiusura(int id, String nomecentro,string operatore)
    {
        DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
        MySqlConnection conn_dati = null;

        string sql = "";
        int affected = 0;
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_centro = dc.ip;

        conn_dati = new Connessione().connect_shop(ip_centro, nomedb);

        try
        {
            

            // Copies the closing row into cassaeffettiva_copy with two extra trailing values, the
            // current time (12-hour hh format) and the operator. The copy table therefore needs
            // the same columns as cassaeffettiva plus two.
            sql = "insert into cassaeffettiva_copy select *,'" + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + "','" + escapeSql(operatore) + "' from cassaeffettiva where id='" + id.ToString() + "'";

            MySqlCommand command = new MySqlCommand(sql, conn_dati);
            affected = command.ExecuteNonQuery();
            if (affected > 0)
            {
                obj_db.scriviInSql(sql, dc.codice.ToString());
               
                command.Dispose();
            }

            // The copy runs before this delete so the record still exists to be copied. The
            // withdrawals tied to the closing through idcassaeffettiva are deleted with it.
            sql = "delete from cassaeffettiva  where id='" + id.ToString() + "';"
                + "delete from prelievi where idcassaeffettiva='" + id.ToString() + "'";

            command = new MySqlCommand(sql, conn_dati);
            // affected is reassigned here, so the caller receives the count from the delete batch.
            affected = command.ExecuteNonQuery();
            if (affected > 0)
            {
                obj_db.scriviInSql(sql, dc.codice.ToString());

                command.Dispose();
            }
        }
        catch (Exception ex)
        {
           
            throw ex;
        }
        finally
        {
            conn_dati.Close();
        }
        return affected;
    }

    /// <summary>
    /// Applies a changed withdrawal amount to cassaeffettiva. What is touched depends on whether
    /// the withdrawal belongs to the closing itself (diChiusura).
    /// </summary>
    public int modificaPrelievoCassaEffettiva_(int idce, string idce_succ, String nomecentro, string prel_nuovo, string diff_prel, bool diChiusura)
    {
        DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
        MySqlConnection conn_dati = null;

        string sql = "";
        int affected = 0;
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_centro = dc.ip;
        conn_dati = new Connessione().connect_shop(ip_centro, nomedb);

        try
        {
            //N.B.: aggiorna il prelievo nella cassa effettiva, quello del progressivo e l'importo pc in cassa effettiva
          
            sql = "update cassaeffettiva set ";
            // Without diChiusura, only importoPC of closing idce moves by diff_prel, which can be
            // negative, so "-5,00" lowers it by 5.00. prel_nuovo and idce_succ are not used in
            // this mode.
            if (!diChiusura)
            {
                // The amount is sent as a quoted string, and MySQL converts it to a number inside
                // the arithmetic.
                sql += "importoPC=importoPC + '" + escapeSql(diff_prel.Replace(",", ".")) + "'";

                sql += " where id='" + idce.ToString() + "';";
            }
            else if (diChiusura)
            {
                // With diChiusura, the closing records the new withdrawal and the float is
                // recomputed. For example, importo 500 and prel_nuovo "200" give fondocassa 300.
                sql += "prelievo='" + escapeSql(prel_nuovo.Replace(",", ".")) + "',";
                sql+= " fondocassa=importo - '" + escapeSql(prel_nuovo.Replace(",", ".")) + "'";

                sql += " where id='" + idce.ToString() + "';";

                // The difference is then added to importoPC of the following closing idce_succ, in
                // the same batch.
                sql += "update cassaeffettiva set importoPC = importoPC + '" + escapeSql(diff_prel.Replace(",", ".")) + "' where id='"+escapeSql(idce_succ)+"';";
            }
            MySqlCommand command = new MySqlCommand(sql, conn_dati);
          
            
            affected = command.ExecuteNonQuery();
            if (affected > 0)
            {
                obj_db.scriviInSql(sql, dc.codice.ToString());
                
                command.Dispose();
            }
        }
        catch (Exception ex)
        {
          
            throw ex;
        }
        finally
        {
            conn_dati.Close();
        }
        return affected;
    }

    /// <summary>
    /// Inserts a row in modificaOperazioneCassa, returns its generated id as a string, and forwards
    /// a version of the insert that carries that id.
    /// </summary>
    public string salvaLogModificaOperazione(String nomecentro, int id_operazione, 
                                            string tipo_operazione,
                                            string data_modif, 
                                            string importo_old, string importo_new, string Operatore,string idOperatore)
    {
        DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
        MySqlConnection conn_dati = null;

        string sql = "";
        daticentri dc = new daticentri(elenco_negozi);
        dc.caricaMagazzinoBynome(nomecentro);
        string nomedb = dc.nomedb;
        string ip_centro = dc.ip;

        string last_insert_id = "";

        try
        {
            conn_dati = new Connessione().connect_shop(ip_centro, nomedb);


            sql = "insert into modificaOperazioneCassa(id_operazione,tipo_operazione,data_modifica,valorePrecedente,valoreNuovo,Operatore,id_operatore) ";
            // The insert and SELECT LAST_INSERT_ID() run in one batch. ExecuteScalar reads the
            // first column of the first result set, which is the select's value.
            sql += "values ('" + id_operazione.ToString() + "','" + escapeSql(tipo_operazione) + "','" + escapeSql(data_modif) + "','" + escapeSql(importo_old.Replace(",", ".")) + "','" + escapeSql(importo_new.Replace(",", "."))
                + "','" + escapeSql(Operatore) + "','"+escapeSql(idOperatore)+"'); select last_insert_id()";

            MySqlCommand command = new MySqlCommand(sql, conn_dati);
            last_insert_id = command.ExecuteScalar().ToString();

            // An empty id or "0" means no id was generated, so nothing is forwarded.
            if (!last_insert_id.Equals("") && !last_insert_id.Equals("0"))
            {
                // This text goes only to scriviInSql, not to the local database. It deletes any
                // row with the same id and reinserts with that explicit id, so wherever it runs,
                // the row carries the id assigned here.
                sql = "delete from modificaOperazioneCassa where id='" + last_insert_id + "'; insert into modificaOperazioneCassa(id,id_operazione,tipo_operazione,data_modifica,valorePrecedente,valoreNuovo,Operatore,id_operatore) ";
                sql += "values ('" + escapeSql(last_insert_id) + "','" + id_operazione.ToString() + "','" + escapeSql(tipo_operazione) + "','" + escapeSql(data_modif) + "','" + escapeSql(importo_old.Replace(",", ".")) + "','" + escapeSql(importo_new.Replace(",", "."))
                    + "','" + escapeSql(Operatore) + "','"+escapeSql(idOperatore)+"')";

                obj_db.scriviInSql(sql, dc.codice.ToString());

                command.Dispose();
            }

        }
        catch (Exception ex)
        {
           
            Console.Error.WriteLine(ex.Message);
            throw ex;
        }
        finally
        {
            conn_dati.Close();
        }
        return last_insert_id;
    }
        
        /// <summary>
        /// Metodo che effettua la modifica del pagamento di un carscar
        /// </summary>
        public int modificaPagamenti(string id, string idCentro, string id_fc, String nomecentro, 
                                    string importo_1, string pag1, 
                                    string importo_2, string pag2, string data_vendita, string altro_pagamento)
        {
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection conn_dati = null;
           
            string sql = "";
            int affected = 0;
            daticentri dc = new daticentri(elenco_negozi);
            dc.caricaMagazzinoBynome(nomecentro);
            string nomedb = dc.nomedb;
            string ip_centro = dc.ip;

            conn_dati = new Connessione().connect_shop(ip_centro, nomedb);

            try
            {
                // Dots are removed as thousands separators before the commas become decimal dots
                // later, so "1.234,56" ends up as "1234.56". Amounts must therefore use a comma
                // for decimals.
                importo_1 = importo_1.Replace(".", "");
                importo_2 = importo_2.Replace(".", "");

                // Every text argument is escaped once here, and all later concatenations use these
                // escaped values.
                importo_1 = escapeSql(importo_1);
                importo_2 = escapeSql(importo_2);
                pag1 = escapeSql(pag1);
                pag2 = escapeSql(pag2);
                id = escapeSql(id);
                idCentro = escapeSql(idCentro);
                id_fc = escapeSql(id_fc);
                data_vendita = escapeSql(data_vendita);
                altro_pagamento = escapeSql(altro_pagamento);

                // One command on the shop connection is reused for every step below by changing
                // CommandText. A reader must be closed before the next step runs.
                MySqlCommand command = new MySqlCommand(sql, conn_dati);
                //prima di effettuare la modifica effettuo la ricerca del totale del contante della giornata
                //in modo tale da aggiornare anche il valore del contante in cassaeffettiva se in data data_vendita c'è una cassaeffettiva aperta
                //e bisogna aggiornare anche il suo importopc
                sql = "select sum(tot) as totalecontanti from ("
                    + "select sum(totalepag) as tot from carscar where datadoc='" + data_vendita + "' and annullato='NO' and documento='CO' and"
                    + " pagamento='contanti'";
                // Cash total for the date before the edit: first payments in 'contanti' plus
                // second payments in 'contanti' over non-cancelled 'CO' documents. UNION ALL keeps
                // both partial sums even when they are equal, so 100 and 30 give 130.
                sql += "union all select ifnull(sum(totalepag2), 0) as tot from carscar where datadoc = '" + data_vendita + "' and annullato = 'NO' and documento = 'CO' and pagamento2 = 'contanti') as vendite";

                command.CommandText = sql;
                MySqlDataReader dr = command.ExecuteReader();
                double totalecontanti = 0;
                // The outer SUM yields exactly one row, so the loop reads one value. A null sum
                // counts as 0.
                while (dr.Read())
                {
                    totalecontanti = Convert.IsDBNull(dr["totalecontanti"]) ? 0 : Convert.ToDouble(dr["totalecontanti"]);

                }
                dr.Close();

                // Writes both payment amounts, their methods and altro_pagamento to the header.
                sql = "update carscar set TotalePag='" + importo_1.Replace(",", ".") + "', Pagamento='" + pag1 + "',"
                                                + "TotalePag2='" + importo_2.Replace(",", ".") + "', Pagamento2='" + pag2 + "'";
                sql += " ,altro_pagamento='" + altro_pagamento + "' ";                        
                sql +=                         " where id='" + id + "' and idcentro='" + idCentro + "'";

                // A non-empty id_fc is a second carscar row in the same centre that receives the
                // same payment values in the same batch.
                if (!id_fc.Equals(""))
                {
                    sql += "; update carscar set TotalePag='" + importo_1.Replace(",", ".") + "', Pagamento='" + pag1 + "',"
                                                  + "TotalePag2='" + importo_2.Replace(",", ".") + "', Pagamento2='" + pag2 + "' ";
                    sql += " ,altro_pagamento='" + altro_pagamento + "' ";                        
                   sql += " where id='" + id_fc + "' and idcentro='" + idCentro + "'";
                }
                command.CommandText = sql;
                affected = command.ExecuteNonQuery();
                // The header update is forwarded to scriviInSql only when it changed at least one
                // row.
                if (affected > 0)
                {
                    obj_db.scriviInSql(sql, dc.codice.ToString());
                   
                }

                
                // The same updates are repeated on the carscar table in the npuntocassa schema
                // through the shop connection. This batch is not forwarded, and its row count is
                // ignored.
                sql = "update npuntocassa.carscar set TotalePag='" + importo_1.Replace(",", ".") + "', Pagamento='" + pag1 + "',"
                                               + "TotalePag2='" + importo_2.Replace(",", ".") + "', Pagamento2='" + pag2 + "' ";
                sql += " ,altro_pagamento='" + altro_pagamento + "' ";               
                sql +=                         " where id='" + id + "' and idcentro='" + idCentro + "'";

                if (!id_fc.Equals(""))
                {
                    sql += "; update npuntocassa.carscar set TotalePag='" + importo_1.Replace(",", ".") + "', Pagamento='" + pag1 + "',"
                                                 + "TotalePag2='" + importo_2.Replace(",", ".") + "', Pagamento2='" + pag2 + "' ";
                    sql += " ,altro_pagamento='" + altro_pagamento + "' ";                
                    sql += " where id='" + id_fc + "' and idcentro='" + idCentro + "'";
                }
                command.CommandText = sql;
                command.ExecuteNonQuery();

                #region aggiorno l'importopc della cassa effettiva
           
                //eseguo la ricerca del totale del contante per vedere se cambiato qualcosa
                sql = "select sum(tot) as totalecontanti from ("
                    + "select sum(totalepag) as tot from carscar where datadoc='" + data_vendita + "' and annullato='NO' and documento='CO' and"
                    + " pagamento='contanti'";
                // The cash total is recomputed with the same query after the update, so the two
                // totals can be compared.
                sql += "union all select ifnull(sum(totalepag2), 0) as tot from carscar where datadoc = '" + data_vendita + "' and annullato = 'NO' and documento = 'CO' and pagamento2 = 'contanti') as vendite";
                command.CommandText = sql;

                 dr = command.ExecuteReader();
                double totalecontanti2 = 0;
                while (dr.Read())
                {
                    totalecontanti2 = Convert.IsDBNull(dr["totalecontanti"]) ? 0 : Convert.ToDouble(dr["totalecontanti"]);

                }
                dr.Close();
                // Moves importoPC of the closings dated data_vendita by the change in cash. For
                // example, 130 before and 150 after give importopc-130+150, a rise of 20. If no
                // closing has that date, no row changes.
                sql = "update cassaeffettiva set importoPC=importopc-" + totalecontanti.ToString().Replace(",", ".") + "+" + totalecontanti2.ToString().Replace(",", ".") + " where data='" + data_vendita + "'";
                command.CommandText = sql;
                command.ExecuteNonQuery();

                // Forwarded even when no closing matched or the cash total did not change.
                obj_db.scriviInSql(sql, dc.codice.ToString());

                #endregion
                command.Dispose();
            }
            catch (Exception ex)
            {
                affected = 0;
                throw ex;
            }
            finally
            {
                conn_dati.Close();
            }
            return affected;
        }
    }
}
