/*
 * Records supplier orders in a master MySQL database and reads orders, invoices and stock
 * documents back from the master or from a single shop's database. ordiniListini is the main write
 * path. For each header row it takes a number from ricavaNumOrdine, then creates an ordini_listino
 * row through inserisciOrdineListino and a carscar 'OF' row through insert_carscar. It then writes
 * the detail rows and raises magazzino.arrivo, collecting each statement that succeeded so it can
 * be handed to DB_Utility.scriviSqlInLocale for one centre. Each method opens and closes its own
 * connection, either with connect_master on the stored server address or with connect_shop on the
 * iplocal/nomedb row that DB_Utility.dammi_dati_centro returns. Most methods log exceptions to
 * standard error and return whatever they had filled, so callers must treat an empty table or an
 * empty string as failure.
 */
using System;
using System.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using System.Windows.Forms;
using MiraOposDll;
using System.Data.Common;
using System.Globalization;

namespace AlraLix
{
    /// <summary>
    /// Holds no connection between calls. Each public method builds a fresh Connessione and a fresh
    /// DB_Utility from the three values the constructor stores.
    /// </summary>
    public class ordini
    {
        /// <summary>
        /// Server address given to every connect_master call and to every DB_Utility this class
        /// creates.
        /// </summary>
        private string ip_server = "";
        private bool bCentrale = false;
        /// <summary>
        /// Passed unchanged as the fornitore argument of insert_carscar for every order
        /// ordiniListini creates, so it ends up in carscar.pi on the master and in the replicated
        /// SQL text.
        /// </summary>
        private string strPIFornitore = "08539010010";
        /// <summary>
        /// Active shop table handed to each DB_Utility constructor; this class never reads it
        /// directly.
        /// </summary>
        private DataTable elenco_negozi = null;
        /// <summary>
        /// Only stores its arguments; no database work happens until a method is called.
        /// </summary>
        public ordini(string ip_ser,bool bCent,DataTable elenco_negozi_attivi)
        {
            this.ip_server = ip_ser;
            this.bCentrale = bCent;
            this.elenco_negozi = elenco_negozi_attivi;
        }

        //prepara un valore da inserire tra apici in un testo sql inviato ai negozi
        private static string escapeSql(string valore)
        {
            // A null becomes an empty string, so the caller's quoted literal turns into '' instead
            // of throwing. The result carries no surrounding quotes, so every caller wraps it in
            // single quotes itself.
            return MySqlHelper.EscapeString(valore ?? "");
        }

        /// <summary>
        /// dtI holds one row per order with idCentro, nomeCentro, totLordo, totNetto, totIva and
        /// noprocess. dtD holds detail rows tagged with idCentro plus codice, magazzino, qta,
        /// costo_ultimo, iva and tot_riga. The returned table has one idOrd column listing the
        /// carscar ids that were created. When bCumulativo is true, every order is filed under the
        /// single centre found by ricavaIdMagazzinoCentrale instead of its own centre.
        /// </summary>
        public DataTable ordiniListini(DataTable dtI, DataTable dtD,bool bCumulativo)
        {
            DataTable dtIdMaster = new DataTable();
            DataRow dr;
            string strIdC = "";
            string strC = "";
            try
            {
                // The name lookup runs once, before the loop. If no centre matches, strIdC stays
                // "" and strC keeps its empty start value, and those blanks are used for every
                // header.
                if (bCumulativo)
                {
                    strIdC = ricavaIdMagazzinoCentrale(ref strC);
                }
                dtIdMaster.Columns.Add("idOrd");
                for (int i = 0; i < dtI.Rows.Count; i++)
                {
                    // Equals compares the boxed cell with the string, so only a string cell
                    // holding exactly "true" skips the row. DBNull, "True" or a boolean cell do
                    // not match, and those rows are processed.
                    if (!dtI.Rows[i]["noprocess"].Equals("true"))
                    {
                        // Eight-digit year, month and day with no separators, taken from the local
                        // clock for each header. The same value is written to ordini_listino.data
                        // and carscar.datadoc.
                        string strData = DateTime.Now.ToString("yyyyMMdd");
                        // Read fresh for every header, after the previous header's ordini_listino
                        // insert. If the current maximum is 900004, the first header gets 900005
                        // and the next one gets 900006.
                        string strNUm = ricavaNumOrdine().ToString();
                        string strIdMaster = "";
                        //inserisco il record nella tabella ordini_listino
                        if (bCumulativo)
                        {
                            // In cumulative mode the ordini_listino row carries the central
                            // centre's id and name, whatever centre the header row belongs to.
                            strIdMaster = inserisciOrdineListino(strIdC, strC, strData, strNUm);
                        }
                        else
                        {
                            // Non-cumulative mode files the order under the header's own idCentro
                            // and nomeCentro.
                            strIdMaster = inserisciOrdineListino(dtI.Rows[i]["idCentro"].ToString(), dtI.Rows[i]["nomeCentro"].ToString(), strData, strNUm);
                        }
                        // An empty id means the ordini_listino insert failed and was only logged.
                        // The header is then skipped: no carscar row, no details and no entry in
                        // the result.
                        if (!strIdMaster.Equals(""))
                        {
                            //inserisco il record nella tabella carscar
                            string strIdM = "";
                            if (bCumulativo)
                            {
                                // insert_carscar always writes idCentro '0' on the master. The
                                // first argument only chooses the centre that receives the
                                // replicated text, here the central one. The magazzino column
                                // still gets the header's nomeCentro, and sconto is fixed at "0".
                                strIdM = insert_carscar(strIdC, "OF", strNUm, strData, strPIFornitore, dtI.Rows[i]["nomeCentro"].ToString(), dtI.Rows[i]["totLordo"].ToString(), dtI.Rows[i]["totNetto"].ToString(), "0", dtI.Rows[i]["totIva"].ToString());
                            }
                            else
                            {
                                strIdM = insert_carscar(dtI.Rows[i]["idCentro"].ToString(), "OF", strNUm, strData,strPIFornitore, dtI.Rows[i]["nomeCentro"].ToString(), dtI.Rows[i]["totLordo"].ToString(), dtI.Rows[i]["totNetto"].ToString(), "0", dtI.Rows[i]["totIva"].ToString());
                            }
                            // strIdM is the carscar id. Only a non-empty id is added to the result
                            // and lets the detail rows be written.
                            if (!strIdM.Equals(""))
                            {
                                dr = dtIdMaster.NewRow();
                                dr["idOrd"] = strIdM;
                                dtIdMaster.Rows.Add(dr);

                                MySqlConnection  cn = null;
                                // One master connection serves all detail rows of this header and
                                // is closed right after the detail loop.
                                cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                                // cont counts the detail rows matched to this header. It supplies
                                // the 1-based id_riga that caricaDettOrdineStampa sorts by, and a
                                // zero value suppresses replication.
                                int cont = 0;
                                // Collects, in execution order, only the statements that changed
                                // at least one master row; that list is what gets handed to
                                // scriviSqlInLocale.
                                DataTable dt_sql = new DataTable();
                                dt_sql.Columns.Add("sql");
                                DataRow dr_sql;
                                for (int j = 0; j < dtD.Rows.Count; j++)
                                {
                                    
                                    // Details are matched to the header by comparing idCentro as
                                    // text. Even in cumulative mode the match uses the header's
                                    // own centre, so each header takes only its own lines.
                                    if (dtD.Rows[j]["idCentro"].ToString().Equals(dtI.Rows[i]["idCentro"].ToString()))
                                    {     
                                        cont++;
                                        //query -> tabella dettagli ordini listino
                                        string strSql = "";
                                        
                                        bool bDettRiga = false;
                                        // Unlike the two steps after it, a failure here closes the
                                        // connection and rethrows. That aborts the whole method
                                        // through the outer catch, while rows already written for
                                        // earlier headers stay in place.
                                        try
                                        {
                                            // Links the line to strIdMaster, the ordini_listino
                                            // id, not to the carscar id that the next insert uses.
                                            strSql = "insert into dett_ordini_listino(idOrd,codice,magazzino,qta) values (@idOrd,@codice,@magazzino,@qta)";
                                            MySqlCommand cmd_arr = new MySqlCommand(strSql, cn);
                                            // Parameterised, because this statement is never
                                            // queued for replication.
                                            cmd_arr.Parameters.AddWithValue("@idOrd", strIdMaster);
                                            cmd_arr.Parameters.AddWithValue("@codice", dtD.Rows[j]["codice"].ToString());
                                            cmd_arr.Parameters.AddWithValue("@magazzino", dtD.Rows[j]["magazzino"].ToString());
                                            cmd_arr.Parameters.AddWithValue("@qta", dtD.Rows[j]["qta"].ToString());
                                            cmd_arr.ExecuteNonQuery();
                                            cmd_arr.Dispose();
                                        }
                                        catch (Exception Exc) { System.Console.Error.WriteLine(Exc.Message); cn.Close(); throw; }
                                        //insert dettaglio su dettagli_carscar
                                        bDettRiga = false;
                                        try
                                        {
                                            // Built as literal text rather than parameters so the
                                            // exact string can be queued and replayed elsewhere.
                                            // codiceordine is the carscar id and idcentro is '0'.
                                            // Both prezzo and prezzoarr take costo_ultimo with a
                                            // decimal comma changed to a dot, so "12,50" becomes
                                            // "12.50". qtaarr is fixed at '0' and id_riga is the
                                            // running cont.
                                            strSql = "INSERT INTO dettagli_carscar(codiceordine,idcentro,codice,qta,prezzo,iva,totale,prezzoarr,qtaarr,id_riga) values('" + strIdM + "','0','" + escapeSql(dtD.Rows[j]["codice"].ToString()) + "','" + escapeSql(dtD.Rows[j]["qta"].ToString()) + "','" + escapeSql(dtD.Rows[j]["costo_ultimo"].ToString().Replace(",",".")) + "','" + escapeSql(dtD.Rows[j]["iva"].ToString()) + "','" + escapeSql(dtD.Rows[j]["tot_riga"].ToString().Replace(",", ".")) + "','" + escapeSql(dtD.Rows[j]["costo_ultimo"].ToString().Replace(",", ".")) + "','0','" + cont.ToString() + "')";

                                            MySqlCommand cmd = new MySqlCommand(strSql, cn);
                                            // A failure here is only logged. bDettRiga stays false
                                            // and the statement is not queued, but processing of
                                            // the line continues.
                                            int intResult = cmd.ExecuteNonQuery();
                                            if (intResult > 0)
                                            {
                                                bDettRiga = true;
                                            }
                                            cmd.Dispose();
                                        }
                                        catch (Exception Exce) { System.Console.Error.WriteLine(Exce.Message); }

                                        // Queues the carscar detail only when the master accepted
                                        // it, so the replicated list mirrors what the master
                                        // holds.
                                        if (bDettRiga)
                                        {
                                            dr_sql = dt_sql.NewRow();
                                            dr_sql["sql"] = strSql;
                                            dt_sql.Rows.Add(dr_sql);
                                        }

                                        //update magazzino
                                        bool bUpdMag = false;
                                        try
                                        {
                                            // Adds the ordered quantity to magazzino.arrivo for
                                            // the article, with the quantity passed as a quoted
                                            // string that MySQL converts to a number. If no
                                            // magazzino row has that Codice, zero rows change and
                                            // the statement is not queued.
                                            strSql = "UPDATE magazzino set arrivo=arrivo+'" + escapeSql(dtD.Rows[j]["qta"].ToString()) + "' WHERE Codice='" + escapeSql(dtD.Rows[j]["codice"].ToString()) + "'";
                                            MySqlCommand cmd_arr = new MySqlCommand(strSql, cn);
                                            int intResult = cmd_arr.ExecuteNonQuery();
                                            if (intResult > 0)
                                            {
                                                bUpdMag = true;
                                            }
                                            cmd_arr.Dispose();
                                        }
                                        catch (Exception Exception) { System.Console.Error.WriteLine(Exception.Message); }
                                        // Same rule as for the detail insert: only an update that
                                        // touched a row is replayed.
                                        if (bUpdMag == true)
                                        {
                                            dr_sql = dt_sql.NewRow();
                                            dr_sql["sql"] = strSql;
                                            dt_sql.Rows.Add(dr_sql);
                                        }
                                    }
                                }

                                // Closed before replication, so DB_Utility works on its own
                                // connection.
                                cn.Close();
                                // With no matching detail lines nothing is sent to the centre, but
                                // the ordini_listino and carscar header rows created above remain.
                                if (cont > 0)
                                {
                                    //apro oggetto di connessione da classe DB_Utility
                                    if (bCumulativo)
                                    {
                                        // In cumulative mode the queued statements go to the
                                        // central centre id, matching where insert_carscar sent
                                        // the header.
                                        new DB_Utility(this.ip_server, this.elenco_negozi).scriviSqlInLocale(dt_sql, strIdC);
                                    }
                                    else
                                    {
                                        // Otherwise the statements go to the header's own centre.
                                        new DB_Utility(this.ip_server, this.elenco_negozi).scriviSqlInLocale(dt_sql, dtI.Rows[i]["idCentro"].ToString());
                                    }
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception Err)
            {
                // Any exception that reaches here is logged and then rethrown, so the caller never
                // receives the partial id table.
                System.Console.Error.WriteLine(Err.Message);
                throw Err;
            }
            // One idOrd per header that got a carscar row, in dtI order.
            return dtIdMaster;
        }
        //inserisce su ordini_listino
        public string inserisciOrdineListino(string idCentro,string strCentro, string strData, string strNUm)
        {
            MySqlConnection cn=null;
            string strSQL = "";
            string strID = "";
            
            try{
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    
                    // Centro stores the centre name next to its id. numero and data arrive as
                    // strings from ricavaNumOrdine and the yyyyMMdd format.
                    strSQL = "insert into ordini_listino(data,numero,idCentro,Centro) values (@data,@numero,@idCentro,@centro); select last_insert_id()";
                    MySqlCommand cmd = new MySqlCommand(strSQL, cn);
                    cmd.Parameters.AddWithValue("@data", strData);
                    cmd.Parameters.AddWithValue("@numero", strNUm);
                    cmd.Parameters.AddWithValue("@idCentro", idCentro);
                    cmd.Parameters.AddWithValue("@centro", strCentro);

                    strID = cmd.ExecuteScalar().ToString();
                    cmd.Dispose();
                }
                catch (Exception Exc) { System.Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {         
                // Closes the connection whether the insert worked or not; no exception leaves the
                // method from the inner block.
                cn.Close();
            }
            return strID;
        }
        //inserisce su ordini_listino

        //ricava l'ultimo numero di ordine e incrementa di 1 -> se non ci sono ordini passo sempre 900000
        public long ricavaNumOrdine()
        {
            // 900000 is the fallback. On an empty table MAX returns one row holding NULL, ToString
            // gives "" and long.Parse throws; the empty catch then leaves 900000. A connection
            // failure gives the same result. With an existing maximum of 900123 the method returns
            // 900124.
            long iNum = 900000;
            MySqlConnection cn=null;
            try
            {
                try
                {
                    DataTable dt = new DataTable();
                    String strSQL = "";
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    // Only the largest number is read; the number is not reserved. The value
                    // becomes taken once inserisciOrdineListino stores it.
                    strSQL = "select max(numero) as num from ordini_listino";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    // An aggregate always returns one row, so this branch runs whenever the query
                    // succeeds, and the NULL case is handled by the parse exception.
                    if (dt.Rows.Count > 0)
                    {
                        iNum = long.Parse(dt.Rows[0]["num"].ToString()) + 1;
                    }
                    da.Dispose();
                }
                catch (Exception) { }
            }
            finally
            {
                cn.Close();
            }
            return iNum;
        }
        //ricava l'ultimo numero di ordine e incrementa di 1 -> se non ci sono ordini passo sempre 900000

        //ricerca magazzino
        public string ricavaIdMagazzinoCentrale(ref string strNomeC)
        {
            // Finds the centre whose NomeCentro contains the text "magazzino centrale", compared
            // by LIKE under the column's collation. It returns its numcodice and writes its name
            // into strNomeC. With no match it returns "" and leaves strNomeC untouched. Without
            // ORDER BY, which row wins when several match is not fixed.
            MySqlConnection cn=null;
            String strSQL = "";
            string strID = "";
            try
            {
                try
                {
                    DataTable dtCentro = new DataTable();
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    // The leading and trailing % allow any text on both sides of the phrase.
                    strSQL = "select numcodice,NomeCentro from daticentri where NomeCentro like'%magazzino centrale%'";

                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    dtCentro.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dtCentro);
                    if (dtCentro.Rows.Count > 0)
                    {
                        strID = dtCentro.Rows[0]["numcodice"].ToString();
                        strNomeC = dtCentro.Rows[0]["NomeCentro"].ToString();
                    }
                    da.Dispose();
                }
                catch (Exception) { }
            }
            finally
            {
                cn.Close();
            }
            return strID;

        }

        //inserimento su carscar documento ordine
        public string insert_carscar(string id_centro, string doc,string numero, string data,string fornitore,string magazzino, string totlordo,string totnetto,string sconto,string totiva)
        {
            // Inserts an order header on the master with idCentro '0' and turns decimal commas in
            // the three totals into dots, so "1.234,5" becomes "1.234.5". The new id comes back
            // through last_insert_id. If that id parses as a positive int, the same row is rebuilt
            // as literal SQL with the id written out explicitly and handed to DB_Utility for
            // id_centro. The replayed row therefore shares its id with the master row, which is
            // what modificaOrdine relies on when it updates by id.
            MySqlConnection cn=null;
            string strSQL = "";
            string strId = "";
            bool bIns = false;
           
            try
            {
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                    // Parameters keep the master insert free of quoting issues; the replicated
                    // copy further down uses escapeSql instead.
                    strSQL = "INSERT INTO carscar(idCentro,documento,numerodoc,datadoc,pi,magazzino,totlordo,totnetto,sconto,totiva) VALUES('0',@doc,@numero,@data,@pi,@magazzino,@totlordo,@totnetto,@sconto,@totiva); select last_insert_id()";
                    MySqlCommand cmd = new MySqlCommand(strSQL, cn);
                    cmd.Parameters.AddWithValue("@doc", doc);
                    cmd.Parameters.AddWithValue("@numero", numero);
                    cmd.Parameters.AddWithValue("@data", data);
                    cmd.Parameters.AddWithValue("@pi", fornitore);
                    cmd.Parameters.AddWithValue("@magazzino", magazzino);
                    cmd.Parameters.AddWithValue("@totlordo", totlordo.Replace(",", "."));
                    cmd.Parameters.AddWithValue("@totnetto", totnetto.Replace(",", "."));
                    cmd.Parameters.AddWithValue("@sconto", sconto);
                    cmd.Parameters.AddWithValue("@totiva", totiva.Replace(",", "."));
                    strId = cmd.ExecuteScalar().ToString();
                    // int.Parse throws for an id above int.MaxValue. The exception is logged and
                    // nothing is replicated, yet strId already holds the id and is still returned.
                    if (int.Parse(strId) > 0)
                    {
                        bIns = true;
                    }
                    cmd.Dispose();
                }
                catch (Exception Exc) { System.Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            //apro oggetto di connessione da classe DB_Utility
            if (bIns)
            {
                // Lists the id column explicitly so the target row gets the master's id rather
                // than a new auto-increment value.
                strSQL = "INSERT INTO carscar(id,idCentro,documento,numerodoc,datadoc,pi,magazzino,totlordo,totnetto,sconto,totiva) VALUES('" + strId + "','0','" + escapeSql(doc) + "','" + escapeSql(numero) + "','" + escapeSql(data) + "','" + escapeSql(fornitore) + "','" + escapeSql(magazzino) + "','" + escapeSql(totlordo.Replace(",", ".")) + "','" + escapeSql(totnetto.Replace(",", ".")) + "','" + escapeSql(sconto) + "','" + escapeSql(totiva.Replace(",", ".")) + "')";
                new DB_Utility(this.ip_server, this.elenco_negozi).scriviSqlInLocale(strSQL, id_centro);
            }
            return strId;
        }
        //inserimento su carscar documento ordine

        //ricava dettagli ordini per la stampa
        public DataTable caricaOrdineStampa(String strId)
        {
            // Reads the header of one carscar row by id, renaming columns to data, numero, centro
            // and pi_forn. An unknown id gives an empty table that keeps those columns; a failure
            // gives a table with no columns at all.
            MySqlConnection cn=null;
            DataTable dt = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    strSQL = "select datadoc as data,numerodoc as numero,Magazzino as centro,PI as pi_forn from carscar where id=@id";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@id", strId);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Looks up the centre's shop database and reads, from that database, the detail lines of
        /// 'SC' documents dated from dal to al inclusive whose detail idcentro is '0', each joined
        /// with its articolo row. dal and al are compared against datadoc by MySQL, so they must be
        /// in a form it can compare. An unknown centre makes Rows[0] throw, which is logged and
        /// returns an empty table.
        /// </summary>
        public DataTable caricaDettOrdine(String idCentro, string dal, string al)
        {
            MySqlConnection cn=null;
            DataTable dt_catalogo = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    DataTable dt_centro = new DataTable();
                    dt_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(idCentro);
                    string inIP = dt_centro.Rows[0]["iplocal"].ToString();
                    string dbn = dt_centro.Rows[0]["nomedb"].ToString();

                    cn = new VodaPcConnection.Connessione().connect_shop(inIP, dbn);
                    // The inner derived table, named pippo, keeps codice, qta, datadoc and
                    // operatore. The outer join then appends every articolo column, and detail
                    // lines without an articolo match are dropped.
                    strSQL = "select * from (select codice,qta,datadoc,a.operatore from dettagli_carscar as a join carscar as b on a.codiceordine=b.id where documento='SC' and(datadoc>=@dal and datadoc<=@al) and a.idcentro='0') as pippo join articolo as art on pippo.codice=art.codice";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@dal", dal);
                    da.SelectCommand.Parameters.AddWithValue("@al", al);
                    dt_catalogo.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt_catalogo);
                    da.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt_catalogo;
        }
        /// <summary>
        /// Same query as the three-argument overload, narrowed to one article code through the join
        /// condition.
        /// </summary>
        public DataTable caricaDettOrdine(String idCentro, string dal, string al,string codice)
        {
            MySqlConnection cn=null;
            DataTable dt_catalogo = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    DataTable dt_centro = new DataTable();
                    dt_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(idCentro);
                    string inIP = dt_centro.Rows[0]["iplocal"].ToString();
                    string dbn = dt_centro.Rows[0]["nomedb"].ToString();

                    cn = new VodaPcConnection.Connessione().connect_shop(inIP, dbn);
                    // Putting pippo.codice=@codice in the ON clause of an inner join has the same
                    // effect as a WHERE filter here.
                    strSQL = "select * from (select codice,qta,datadoc,a.operatore from dettagli_carscar as a join carscar as b on a.codiceordine=b.id where documento='SC' and(datadoc>=@dal and datadoc<=@al) and a.idcentro='0') as pippo join articolo as art on pippo.codice=art.codice and pippo.codice=@codice";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@dal", dal);
                    da.SelectCommand.Parameters.AddWithValue("@al", al);
                    da.SelectCommand.Parameters.AddWithValue("@codice", codice);
                    dt_catalogo.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt_catalogo);
                    da.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt_catalogo;
        }
        /// <summary>
        /// Detail lines of one order from the master, ordered by id_riga, which ordiniListini fills
        /// from its 1-based counter so lines print in the order they were inserted. The inner join
        /// drops any line whose code has no articolo row.
        /// </summary>
        public DataTable caricaDettOrdineStampa(String strId)
        {
            MySqlConnection cn=null;
            DataTable dt = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    strSQL = "select dettagli_carscar.codice,articolo.descrizione,dettagli_carscar.qta from dettagli_carscar inner join articolo on articolo.Codice=dettagli_carscar.Codice where dettagli_carscar.CodiceOrdine=@id order by dettagli_carscar.id_riga";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@id", strId);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
        //dettagli articolo
        public DataTable caricaArticolo(string strCodice)
        {
            // Reads description, VAT, last cost and price for one article code from the master; an
            // unknown code gives an empty table with those columns.
            MySqlConnection cn=null;
            DataTable dt = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    strSQL = "select Descrizione,iva,costoultimo,prezzo from articolo where codice=@codice";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@codice", strCodice);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
        //dettagli articolo
        //ricava dettagli ordini per la stampa

        //cerco i carichi fatti in automatico preventivamente
        public DataTable cerca_carichi_automatici_angelia(string strDataDa, string strDataA, string strMagazzino)
        {
            // Lists master carscar rows with id_angelia greater than zero, newest datadoc first.
            // The date limits are applied only when non-empty. strMagazzino is appended as raw
            // SQL, so it must be a complete condition starting with " and".
            MySqlConnection cn=null;
            DataTable dt = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    // The IF uses c_ragionesociale only when it compares unequal to ''. A NULL
                    // name makes that comparison NULL, which IF treats as false, so such rows show
                    // c_cognome and c_nome joined by a space instead.
                    strSQL = "select  id,idcentro,numerodoc,datadoc,data_movimento,magazzino,pi,IF(c_ragionesociale<>'',c_ragionesociale,concat(c_cognome,' ',c_nome)) as RagioneSociale,totlordo,Documento,note,idoperatore,operatore from carscar";
                    strSQL += " Where id_angelia>0";
                    if (!strDataDa.Equals(""))
                    {
                        strSQL = strSQL + " and  datadoc>=@dataDa ";
                    }
                    if (!strDataA.Equals(""))
                    {
                        strSQL = strSQL + " and  datadoc<=@dataA ";
                    }
                    if (!strMagazzino.Equals(""))
                    {
                        strSQL = strSQL + strMagazzino;
                    }
                    strSQL +=" order by datadoc DESC ";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    // Both date parameters are always bound; the text refers only to those whose
                    // filter was added above.
                    da.SelectCommand.Parameters.AddWithValue("@dataDa", strDataDa);
                    da.SelectCommand.Parameters.AddWithValue("@dataA", strDataA);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();

                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
        //cerco ordini
        public DataTable cercaOrdini_new(string strNumero, string strDataDa, string strDataA, string strStato, string strAnag, string strMagazzino, string strTipo)
        {
            // Searches master order headers. A strTipo other than "" or the "---" placeholder from
            // getDtTipiDoc is inserted verbatim as the WHERE condition and also switches on bDiff.
            // When bDiff is off, every document except 'OF' is listed. Every row gets its payment
            // description from tabella_pagamenti, and with bDiff on it also gets doc_differito,
            // the linked document formatted as type, " n ", number, " del " and the date as
            // dd/mm/yyyy.
            MySqlConnection cn=null;
            DataTable dt = new DataTable();
            String strSQL = "";

            //cerco anche il numero del documento differito a cui sono associati
            bool bDiff = false;
            try
            {
                try
                {
                    if (!strTipo.Equals("") && !strTipo.Equals("---"))
                    {
                        bDiff = true;
                    }

                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                    if (bDiff)
                    {
                        // This prefix opens two parentheses that only the suffix added under the
                        // same bDiff test closes. The two blocks must change together or the SQL
                        // stops balancing.
                        strSQL = "select c.*,CONCAT(d.Documento,' n ',d.numerodoc,' del ',cast(DATE_FORMAT(d.datadoc, '%d/%m/%Y') as char)) as doc_differito from  (select c.*,d.iddoccentro as iddocdifferito,d.idCentro as idcentrodocdifferito from (";
                    }
                    
                    strSQL += "select c.*,t.pagamento from (";
                    // The two zero columns give every row the same shape as other order lists that
                    // carry idordinesbloccato and idcentroordinesbloccato.
                    strSQL += "select codice_pagamento,id,0 as idordinesbloccato,0 as idcentroordinesbloccato, idcentro,numerodoc,datadoc,Magazzino,pi,IF(c_ragionesociale<>'',c_ragionesociale,concat(c_cognome,' ',c_nome)) as RagioneSociale,totlordo,totnetto,totiva,concluso,Documento,note,causale from carscar";
                    if (!strTipo.Equals("") && !strTipo.Equals("---"))
                    {
                        // strTipo here is a full SQL condition, not a bound value; compare
                        // cercaOrdini_old, which binds it as @tipo.
                        strSQL = strSQL + " Where " + strTipo + " ";
                    }
                    else
                    {
                        strSQL += " Where Documento<>'OF'";
                    }
                    
                    // Each optional filter starts with "and", so it relies on the WHERE condition
                    // written just before it.
                    if (!strNumero.Equals(""))
                    {
                        strSQL = strSQL + "and numerodoc=@numero ";
                    }
                    if (!strDataDa.Equals(""))
                    {
                        strSQL = strSQL + "and  datadoc>=@dataDa ";
                    }
                    if (!strDataA.Equals(""))
                    {
                        strSQL = strSQL + "and  datadoc<=@dataA ";
                    }
                    if (!strAnag.Equals(""))
                    {
                        strSQL = strSQL + "and  c_codice_cliente=@anag ";
                    }
                    if (!strMagazzino.Equals(""))
                    {
                        // strMagazzino is raw SQL and must start with "and" or a space, like the
                        // other fragments.
                        strSQL = strSQL + strMagazzino;
                    }
                    // CHIUSO, APERTO and PARZIALE map to CONCLUSO values SI, NO and PARZIALE, and
                    // APERTO+PARZIALE accepts either of the last two. Any other value adds no
                    // state filter.
                    if (strStato.Equals("CHIUSO"))
                        strSQL += "and  CONCLUSO='SI'";
                    else if (strStato.Equals("APERTO"))
                        strSQL += "and  CONCLUSO='NO'";
                    else if (strStato.Equals("PARZIALE"))
                        strSQL += "and  CONCLUSO='PARZIALE'";
                    else if (strStato.Equals("APERTO+PARZIALE"))
                        strSQL += "and  (CONCLUSO='PARZIALE' or CONCLUSO='NO')";
                    // Closes the inner derived table; its ORDER BY sits inside a subquery, so
                    // MySQL is not bound to keep that order in the outer result.
                    strSQL += " order by datadoc DESC,numerodoc,Magazzino) as c left join tabella_pagamenti as t on c.codice_pagamento=t.codice";

                    if (bDiff)
                    {
                        // documenti_ordini links the order through IDDocMaster and idMaster to a
                        // document identified by iddoccentro and idCentro, which is then read from
                        // carscar. Both joins are LEFT, so orders without a link keep a NULL
                        // doc_differito.
                        strSQL += ") as c left join documenti_ordini as d on c.id=d.IDDocMaster and c.idcentro=d.idMaster) as c left join carscar as d on c.iddocdifferito=d.id and c.idcentrodocdifferito=d.idcentro";
                    }


                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@numero", strNumero);
                    da.SelectCommand.Parameters.AddWithValue("@dataDa", strDataDa);
                    da.SelectCommand.Parameters.AddWithValue("@dataA", strDataA);
                    da.SelectCommand.Parameters.AddWithValue("@anag", strAnag);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();

                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
        
        //cerco ordini
        public DataTable cercaOrdini_old(string strNumero, string strDataDa, string strDataA, string strStato, string strAnag, string strMagazzino, string strTipo)
        {
            // Same search as cercaOrdini_new, with four differences. It binds strTipo as the
            // document type through @tipo, joins anagrafica on the VAT number, filters the
            // registry code through anagrafica.codice, and keeps only rows whose registry record
            // has tipo 'fornitore'. RagioneSociale comes from anagrafica rather than from carscar.
            MySqlConnection cn=null;
            DataTable dt = new DataTable();

            //cerco anche il numero del documento differito a cui sono associati
            String strSQL = "";
            bool bDiff = false;
            try
            {
                try{
                    if (!strTipo.Equals("") && !strTipo.Equals("---"))
                    {
                        bDiff = true;
                    }
                   
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                    if (bDiff)
                    {
                        strSQL = "select c.*,CONCAT(d.Documento,' n ',d.numerodoc,' del ',cast(DATE_FORMAT(d.datadoc, '%d/%m/%Y') as char)) as doc_differito from  (select c.*,d.iddoccentro as iddocdifferito,d.idCentro as idcentrodocdifferito from (";
                    }
                        // This select always uses the anagrafica left join. The 'fornitore' test
                        // added later removes rows without a registry match, because their tipo is
                        // NULL.
                        strSQL += "select c.*,t.pagamento from (select carscar.codice_pagamento,carscar.id as id,0 as idordinesbloccato,0 as idcentroordinesbloccato,carscar.idcentro as idcentro,numerodoc,datadoc,Magazzino,carscar.PI as pi,RagioneSociale,totlordo,totnetto,totiva,concluso,carscar.Documento as Documento,note,causale from carscar  left join  anagrafica  as anagrafica on anagrafica.PI=carscar.pi  ";
                        if (!strTipo.Equals("") && !strTipo.Equals("---"))
                        {
                            strSQL = strSQL + " Where Documento=@tipo ";
                        }
                        else
                        {
                            strSQL += " Where Documento<>'OF'";
                        }
                        if (!strNumero.Equals(""))
                        {
                            strSQL = strSQL + "and numerodoc=@numero ";
                        }
                        if (!strDataDa.Equals(""))
                        {
                            strSQL = strSQL + "and  datadoc>=@dataDa ";
                        }
                        if (!strDataA.Equals(""))
                        {
                            strSQL = strSQL + "and  datadoc<=@dataA ";
                        }
                        if (!strAnag.Equals(""))
                        {
                            strSQL = strSQL + "and  anagrafica.codice=@anag ";
                        }
                        if (!strMagazzino.Equals(""))
                        {
                            strSQL = strSQL + strMagazzino;
                        }
                        if (strStato.Equals("CHIUSO"))
                            strSQL += "and  CONCLUSO='SI'";
                        else if (strStato.Equals("APERTO"))
                            strSQL += "and  CONCLUSO='NO'";
                        else if (strStato.Equals("PARZIALE"))
                            strSQL += "and  CONCLUSO='PARZIALE'";
                        else if (strStato.Equals("APERTO+PARZIALE"))
                            strSQL += "and  (CONCLUSO='PARZIALE' or CONCLUSO='NO')";
                    // Appended after the state filter, so it applies in every mode, with or
                    // without strTipo.
                    strSQL += " and anagrafica.tipo='fornitore' ";
                    strSQL += " order by datadoc DESC,numerodoc,Magazzino) as c left join tabella_pagamenti as t on c.codice_pagamento=t.codice";

                    if (bDiff){
                        strSQL += ") as c left join documenti_ordini as d on c.id=d.IDDocMaster and c.idcentro=d.idMaster) as c left join carscar as d on c.iddocdifferito=d.id and c.idcentrodocdifferito=d.idcentro";
                    }


                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    // @tipo is always bound; it appears in the text only when a real type was
                    // chosen.
                    da.SelectCommand.Parameters.AddWithValue("@tipo", strTipo);
                    da.SelectCommand.Parameters.AddWithValue("@numero", strNumero);
                    da.SelectCommand.Parameters.AddWithValue("@dataDa", strDataDa);
                    da.SelectCommand.Parameters.AddWithValue("@dataA", strDataA);
                    da.SelectCommand.Parameters.AddWithValue("@anag", strAnag);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                        
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }    
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
           

        //cerco fattura immediata
        public DataTable cerca_fc(string strNumero, string strDataDa, string strDataA, string strStato, string strFornitore, string strFiltroTipo, string tipoAnagrafica, string tipoDoc, string idCentro, string codPas,string nome_centro)
        {
            // Reads immediate invoices ('FC') from one shop's database by joining carscar with fc
            // on the pair (id, idCentro). strFiltroTipo must be a complete condition, because the
            // optional "and" filters are appended straight after it. Every row carries the
            // caller's codPas and nome_centro as constant columns. An unknown centre or any query
            // error returns an empty table.
            MySqlConnection cn = null;
            DataTable dt = new DataTable();          
            string strSQL = "";
            try
            {
                try
                    {
                    DataTable dt_centro = new DataTable();
                    dt_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(idCentro);
                    string inIP = dt_centro.Rows[0]["iplocal"].ToString();
                    string dbn = dt_centro.Rows[0]["nomedb"].ToString();

                    cn = new VodaPcConnection.Connessione().connect_shop(inIP, dbn);

                    string strFiltri = "";

                    if (!strNumero.Equals(""))
                    {
                        strFiltri = strFiltri + "and numerodoc=@numero ";
                    }
                    if (!strDataDa.Equals(""))
                    {
                        strFiltri = strFiltri + "and  datadoc>=@dataDa ";
                    }
                    if (!strDataA.Equals(""))
                    {
                        strFiltri = strFiltri + "and  datadoc<=@dataA ";
                    }
                    // The customer is matched on either VAT number or tax code of the fc row, with
                    // one value bound to both.
                    if (strFornitore != "")
                    {
                        strFiltri = strFiltri + "and (a.pi=@fornitore or a.cf=@fornitore)";
                    }
                    // This family takes SI, NO or PARZIALE directly, unlike the CHIUSO/APERTO
                    // words used by cercaOrdini_new.
                    if (strStato.Equals("SI"))
                        strFiltri += "and  CONCLUSO='SI'";
                    else if (strStato.Equals("NO"))
                        strFiltri += "and  CONCLUSO='NO'";
                    else if (strStato.Equals("PARZIALE"))
                        strFiltri += "and  CONCLUSO='PARZIALE'";

                    strSQL = "select @codpas as codpas,@nome_centro as nome_centro,'FC' as documento,idco,suffisso_numero_doc,carscar.id,carscar.idcentro,numerodoc,datadoc,Magazzino,totlordo,concluso,concat(a.cf,' - ',a.pi) as pi,a.cf,a.pi as piva,ltrim(concat(a.ragione_sociale,' ',a.cognome,' ',a.nome)) as cliente,a.ragione_sociale,a.cognome,a.nome,a.indirizzo,a.cap,a.citta,a.provincia, carscar.Documento,note,causale,totiva,totnetto,";
                    // The payment text is built in four cases. With no altro_pagamento it is
                    // pagamento, or "pagamento - pagamento2" when pagamento2 is set. With
                    // altro_pagamento and pagamento equal to 'altro pagamento' it becomes "altro
                    // pagamento(X)". Otherwise it is "P - P2(X)", where a NULL pagamento2 makes
                    // the whole CONCAT NULL.
                    strSQL += " if(altro_pagamento is null or altro_pagamento='',if(pagamento2 is null or pagamento2='',pagamento,CONCAT(pagamento,' - ',pagamento2)),if(pagamento='altro pagamento',CONCAT(pagamento,'(',altro_pagamento,')'),CONCAT(pagamento, ' - ',pagamento2,'(',altro_pagamento,')' ))) as pagamento";
                    // The row constructor compares both columns at once, matching fc.idfc to
                    // carscar.id and fc.idCentro to carscar.idCentro.
                    strSQL = strSQL + " from carscar join fc as a on (a.idfc,a.idCentro)=(carscar.id,carscar.idCentro)  Where  " + strFiltroTipo;

                    strSQL += strFiltri;

                    // Within the same day, the highest id comes first.
                    strSQL += " order by datadoc desc,carscar.id desc ";

                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@codpas", codPas);
                    da.SelectCommand.Parameters.AddWithValue("@nome_centro", nome_centro);
                    da.SelectCommand.Parameters.AddWithValue("@numero", strNumero);
                    da.SelectCommand.Parameters.AddWithValue("@dataDa", strDataDa);
                    da.SelectCommand.Parameters.AddWithValue("@dataA", strDataA);
                    da.SelectCommand.Parameters.AddWithValue("@fornitore", strFornitore);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }

            return dt;
        }
        //cerco fattura immediata

        //cerco fattura immediata
        public DataTable cerca_fatt_vendita(string strNumero, string strDataDa, string strDataA, string strStato, string strFornitore, string strFiltroTipo, string tipoAnagrafica, string tipoDoc, string idCentro, string codPas, string nome_centro)
        {
            // Sales documents read from one shop's carscar alone, with customer and address
            // columns taken from carscar itself. The filter construction, strFiltroTipo handling
            // and constant codpas/nome_centro columns are the same as in cerca_fc.
            MySqlConnection cn = null;
            DataTable dt = new DataTable();          
            string strSQL = "";
            try
            {
                try
                {
                    DataTable dt_centro = new DataTable();
                    dt_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(idCentro);
                    string inIP = dt_centro.Rows[0]["iplocal"].ToString();
                    string dbn = dt_centro.Rows[0]["nomedb"].ToString();

                    cn = new VodaPcConnection.Connessione().connect_shop(inIP, dbn);
                    
                    string strFiltri = "";
                    
                    if (!strNumero.Equals(""))
                    {
                        strFiltri = strFiltri + "and numerodoc=@numero ";
                    }
                    if (!strDataDa.Equals(""))
                    {
                        strFiltri = strFiltri + "and  datadoc>=@dataDa ";
                    }
                    if (!strDataA.Equals(""))
                    {
                        strFiltri = strFiltri + "and  datadoc<=@dataA ";
                    }
                    if (strFornitore != "")
                    {
                        // Unlike cerca_fc, pi and cf are the carscar columns, because there is no
                        // join.
                        strFiltri = strFiltri + "and (pi=@fornitore or cf=@fornitore)";
                    }
                    if (strStato.Equals("SI"))
                        strFiltri += "and  CONCLUSO='SI'";
                    else if (strStato.Equals("NO"))
                        strFiltri += "and  CONCLUSO='NO'";
                    else if (strStato.Equals("PARZIALE"))
                        strFiltri += "and  CONCLUSO='PARZIALE'";


                    // MySQL's CONCAT returns NULL if Pagamento or Pagamento2 is NULL, so such rows
                    // show no payment text.
                    strSQL = "select @codpas as codpas,@nome_centro as nome_centro,suffisso_numero_doc,carscar.id,carscar.idcentro,numerodoc,datadoc,Magazzino,totlordo,concluso,concat(cf,' - ',pi) as pi,cf,pi as piva,ltrim(concat(c_ragionesociale,' ',c_cognome,' ',c_nome)) as cliente,c_ragionesociale,c_cognome,c_nome,indirizzo,cap,localita as citta,prov as provincia, carscar.Documento,note,causale,totiva,totnetto,concat(Pagamento,' ',Pagamento2) as pagamento";
                    strSQL = strSQL + " from carscar Where " + strFiltroTipo;
                    strSQL += strFiltri;
                    strSQL += " order by datadoc desc,carscar.id desc ";

                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@codpas", codPas);
                    da.SelectCommand.Parameters.AddWithValue("@nome_centro", nome_centro);
                    da.SelectCommand.Parameters.AddWithValue("@numero", strNumero);
                    da.SelectCommand.Parameters.AddWithValue("@dataDa", strDataDa);
                    da.SelectCommand.Parameters.AddWithValue("@dataA", strDataA);
                    da.SelectCommand.Parameters.AddWithValue("@fornitore", strFornitore);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }

            return dt;
        }
        //cerco fattura immediata

        //cerco doc pdv
        public DataTable cerca_doc_pdv(string strNumero, string strDataDa, string strDataA, string strStato, string strFornitore, string strFiltroTipo, string tipoAnagrafica, string idCentro, string codPas, string nome_centro)
        {
            // Same as cerca_fatt_vendita, but it also returns the documento column and uses the
            // four-case payment expression of cerca_fc. It is meant for several document types
            // chosen through strFiltroTipo.
            MySqlConnection cn = null;
            DataTable dt = new DataTable();           
            
            string strSQL = "";
            try
            {
                try
                {
                    DataTable dt_centro = new DataTable();
                    dt_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(idCentro);
                    string inIP = dt_centro.Rows[0]["iplocal"].ToString();
                    string dbn = dt_centro.Rows[0]["nomedb"].ToString();

                    cn = new VodaPcConnection.Connessione().connect_shop(inIP, dbn);

                    string strFiltri = "";

                    if (!strNumero.Equals(""))
                    {
                        strFiltri = strFiltri + "and numerodoc=@numero ";
                    }
                    if (!strDataDa.Equals(""))
                    {
                        strFiltri = strFiltri + "and  datadoc>=@dataDa ";
                    }
                    if (!strDataA.Equals(""))
                    {
                        strFiltri = strFiltri + "and  datadoc<=@dataA ";
                    }
                    if (strFornitore != "")
                    {
                        strFiltri = strFiltri + "and (pi=@fornitore or cf=@fornitore)";
                    }
                    if (strStato.Equals("SI"))
                        strFiltri += "and  CONCLUSO='SI'";
                    else if (strStato.Equals("NO"))
                        strFiltri += "and  CONCLUSO='NO'";
                    else if (strStato.Equals("PARZIALE"))
                        strFiltri += "and  CONCLUSO='PARZIALE'";

                    strSQL = "select @codpas as codpas,@nome_centro as nome_centro,documento,suffisso_numero_doc,carscar.id,carscar.idcentro,numerodoc,datadoc,Magazzino,totlordo,concluso,concat(cf,' - ',pi) as pi,cf,pi as piva,ltrim(concat(c_ragionesociale,' ',c_cognome,' ',c_nome)) as cliente,c_ragionesociale,c_cognome,c_nome,indirizzo,cap,localita as citta,prov as provincia, carscar.Documento,note,causale,totiva,totnetto,if(altro_pagamento is null or altro_pagamento='',if(pagamento2 is null or pagamento2='',pagamento,CONCAT(pagamento,' - ',pagamento2)),if(pagamento='altro pagamento',CONCAT(pagamento,'(',altro_pagamento,')'),CONCAT(pagamento, ' - ',pagamento2,'(',altro_pagamento,')' ))) as pagamento";
                    // strFiltroTipo follows WHERE directly and must therefore be a full condition
                    // on its own.
                    strSQL = strSQL+" from carscar Where " + strFiltroTipo;
                    strSQL += strFiltri;
                    strSQL += " order by datadoc desc,carscar.id desc ";

                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@codpas", codPas);
                    da.SelectCommand.Parameters.AddWithValue("@nome_centro", nome_centro);
                    da.SelectCommand.Parameters.AddWithValue("@numero", strNumero);
                    da.SelectCommand.Parameters.AddWithValue("@dataDa", strDataDa);
                    da.SelectCommand.Parameters.AddWithValue("@dataA", strDataA);
                    da.SelectCommand.Parameters.AddWithValue("@fornitore", strFornitore);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }

            return dt;
        }
        //cerco doc pdv

        public DataTable cerca_fc_aliquote(string idCentro)
        {
            // Lists the distinct (iva, codice_iva) pairs found on detail lines of any 'FC'
            // document in one shop's database. DISTINCT applies to the whole row, not only to iva,
            // and lines with an empty codice_iva are left out.
            MySqlConnection cn = null;
            DataTable dt = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    DataTable dt_centro = new DataTable();
                    dt_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(idCentro);
                    string inIP = dt_centro.Rows[0]["iplocal"].ToString();
                    string dbn = dt_centro.Rows[0]["nomedb"].ToString();

                    cn = new VodaPcConnection.Connessione().connect_shop(inIP, dbn);
                    // The subquery selects FC ids without filtering by centre, so it covers every
                    // FC header in that shop database.
                    strSQL = "select DISTINCT(iva),codice_iva from dettagli_carscar where CodiceOrdine in(select id from carscar where documento='FC') and codice_iva<>''";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
                catch (Exception Exc) { System.Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Sums one invoice's lines for one VAT code as quantity times price minus the line's
        /// sconto. For lines (2, 10, 1) and (1, 5, 0) the total is 19 + 5 = 24. With no matching
        /// lines the single row holds a NULL totale.
        /// </summary>
        public DataTable cerca_fc_aliquota(string id, string idCentro, string aliquota)
        {
            MySqlConnection cn = null;
            DataTable dt = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    DataTable dt_centro = new DataTable();
                    dt_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(idCentro);
                    string inIP = dt_centro.Rows[0]["iplocal"].ToString();
                    string dbn = dt_centro.Rows[0]["nomedb"].ToString();

                    cn = new VodaPcConnection.Connessione().connect_shop(inIP, dbn);
                    strSQL = "select  sum((qta*prezzo)-sconto) as totale from dettagli_carscar where codiceordine=@id and idcentro=@idCentro and codice_iva=@aliquota";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@id", id);
                    da.SelectCommand.Parameters.AddWithValue("@idCentro", idCentro);
                    da.SelectCommand.Parameters.AddWithValue("@aliquota", aliquota);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                }
                catch (Exception Exc) { System.Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }

        //cerco documenti di scarico di magazzino
        public DataTable cercaDocScarico_(string strNumero, string strDataDa, string strDataA, string strStato, string strFornitore, string strMagazzino, string strFiltroTipo, string tipoAnagrafica, string tipoDoc)
        {
            // Searches stock-out documents on the master. strFiltroTipo is a raw condition and the
            // filters are bound parameters; a non-empty strFornitore is matched against
            // c_codice_cliente. Each row shows concluso rewritten to 'SOSPESO' for partially
            // closed 'OC' documents, numerodoc with its suffix appended, the payment description
            // and the linked deferred document. The whole query is then joined by UNION with a
            // text-rewritten copy of itself.
            MySqlConnection cn=null;
            DataTable dt = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);

                    // Opens four nested derived tables, which the fragments further down close in
                    // reverse order: ") as carscar", ") as tutto", then two ") as c".
                    strSQL = "select if (c.documento='OC' and c.concluso='PARZIALE','SOSPESO',c.concluso) as concluso,c.*,CONCAT(d.Documento,' n ',d.numerodoc,' del ',cast(DATE_FORMAT(d.datadoc, '%d/%m/%Y') as char)) as doc_differito from  (select c.*,d.iddoccentro as iddocdifferito,d.idCentro as idcentrodocdifferito from (select tutto.*,t.pagamento from (select carscar.docstampato,carscar.codice_pagamento,carscar.id,carscar.idcentro,concat(numerodoc,suffisso_numero_doc) as numerodoc,datadoc,Magazzino,totlordo,concluso,carscar.PI,concat(c_ragionesociale,c_cognome,' ',c_nome) as cliente,carscar.Documento,note,causale,totiva,totnetto,annullato from (";

                    strSQL += "  select carscar.suffisso_numero_doc,carscar.docstampato,carscar.codice_pagamento,carscar.id,carscar.idcentro,numerodoc,datadoc,Magazzino,totlordo,concluso,carscar.PI,carscar.CF,carscar.Documento,note,causale,totiva,totnetto,annullato,carscar.c_codice_cliente,carscar.c_ragionesociale,carscar.c_nome,carscar.c_cognome from carscar ";

                    strSQL = strSQL + " Where " + strFiltroTipo;
                    // This filter is added before strFiltri so that it follows the type condition
                    // directly.
                    if(!strFornitore.Equals(""))
                    strSQL = strSQL + " and c_codice_cliente=@fornitore ";
                    string strFiltri = "";
                    if (!strNumero.Equals(""))
                    {
                        strFiltri = strFiltri + "and numerodoc=@numero ";
                    }
                    if (!strDataDa.Equals(""))
                    {
                        strFiltri = strFiltri + "and  datadoc>=@dataDa ";
                    }
                    if (!strDataA.Equals(""))
                    {
                        strFiltri = strFiltri + "and  datadoc<=@dataA ";
                    }
                    // strMagazzino is raw SQL and must start with "and".
                    if(!strMagazzino.Equals(""))
                        strFiltri +=strMagazzino;
                    if (strStato.Equals("SI"))
                        strFiltri += "and  CONCLUSO='SI'";
                    else if (strStato.Equals("NO"))
                        strFiltri += "and  CONCLUSO='NO'";
                    else if (strStato.Equals("PARZIALE"))
                        strFiltri += "and  CONCLUSO='PARZIALE'";

                    // Closes the innermost derived table, so every filter above applies before the
                    // payment and deferred-document joins.
                    strSQL = strSQL + strFiltri + ") as carscar ";

                    strSQL += ") as tutto left join tabella_pagamenti as t on tutto.codice_pagamento=t.codice  order by datadoc desc,numerodoc desc ,Magazzino";
                    strSQL += ") as c left join documenti_ordini as d on c.id=d.IDDocMaster and c.idcentro=d.idMaster) as c left join carscar as d on c.iddocdifferito=d.id and c.idcentrodocdifferito=d.idcentro";

                    //Aggiungo il secondo SQL
                    string strSQL2 = "";
                    // UNION without ALL removes duplicate rows. Both halves use the same named
                    // parameters, bound once below.
                    strSQL2 += "(" + strSQL + ") union (";
                    // The replacements swap pi for cf only where those exact substrings occur. The
                    // built text holds none of them unless a caller fragment such as strFiltroTipo
                    // or strMagazzino supplies one; otherwise the second half is identical and the
                    // union leaves a single copy of each row.
                    strSQL2 += strSQL.Replace("and carscar.pi","and carscar.cf").Replace("on anagrafica.PI=carscar.pi","on anagrafica.cf=carscar.cf").Replace("group by pi","group by cf");
                    strSQL2 += ")";

                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL2, cn);
                    da.SelectCommand.Parameters.AddWithValue("@fornitore", strFornitore);
                    da.SelectCommand.Parameters.AddWithValue("@numero", strNumero);
                    da.SelectCommand.Parameters.AddWithValue("@dataDa", strDataDa);
                    da.SelectCommand.Parameters.AddWithValue("@dataA", strDataA);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();

                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
        //cerco documenti di scarico di magazzino
        // modifica num e data ordine
        public int modificaOrdine(string strMagazzino, string strNUmPrec, string strIdOrd, string strNUm, string strData)
        {
            // Changes number and date of one carscar order by id, then renumbers the
            // ordini_listino row that had the old number for the same centre. Each update that
            // touches rows is passed with the centre id to DB_Utility. The centre id comes from a
            // lookup by name; if that finds nothing, idCentro stays "" and the ordini_listino
            // update matches rows with an empty idCentro. Only the carscar row count is returned.
            MySqlConnection cn=null;
            string strSQL = "";
            string idCentro = "";
            int ris = 0;
            int ris1 = 0;
            try
            {
                try
                {
                    //ricavo codice magazzino
                    DataTable dt_d = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centroByNome(strMagazzino);
                    if (dt_d.Rows.Count > 0)
                    {
                        // ordini_listino.idCentro holds whatever inserisciOrdineListino stored,
                        // which is the central centre in cumulative mode, so strMagazzino must
                        // name that same centre for the second update to match.
                        idCentro = dt_d.Rows[0]["numcodice"].ToString();
                    }
                    //ricavo codice magazzino

                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    // Updating by id alone works on the centre too, because insert_carscar replays
                    // the row with the master's id. strData must be in the format datadoc already
                    // uses, such as yyyyMMdd.
                    strSQL = "update carscar set numerodoc='" + escapeSql(strNUm) + "',datadoc='" + escapeSql(strData) + "' where id='" + escapeSql(strIdOrd) + "'";
                    MySqlCommand cmd = new MySqlCommand(strSQL, cn);
                    ris = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    if (ris > 0)
                    {
                        //copia sql su database periferico
                        new DB_Utility(this.ip_server, this.elenco_negozi).scriviSqlInLocale(strSQL, idCentro);
                    }
                    
                    //aggiorno anche numero su tabella ordini listino
                    cmd = null;
                    // Matched by the previous number and centre, not by id, since ordini_listino
                    // is linked to carscar only through those values.
                    strSQL = "update ordini_listino set numero='" + escapeSql(strNUm) + "',data='" + escapeSql(strData) + "' where numero='" + escapeSql(strNUmPrec) + "' and idCentro='" + escapeSql(idCentro) + "'";
                    cmd = new MySqlCommand(strSQL, cn);
                    // ris1 only decides whether to replicate; a zero here does not change the
                    // return value.
                    ris1 = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    if (ris1 > 0)
                    {
                        //copia sql su database periferico
                        new DB_Utility(this.ip_server, this.elenco_negozi).scriviSqlInLocale(strSQL, idCentro);
                    }
                    //aggiorno anche numero su tabella ordini listino
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            // Carscar rows changed on the master; 0 when nothing matched or an exception was
            // logged.
            return ris;
        }
        // modifica num e data ordine

        //inserimento su dettagli carscar documento ordine->articolo
        public int inserimentoDettagliOrdine(string idCentro, string codice_ord, string idriga, string codart, string qta, string prezzo, string tot, string operatore)
        {
            // Unlike the other writers, this one inserts the detail line straight into the
            // centre's own database through connect_shop, including operatore. On success it sends
            // a literal copy without operatore through DB_Utility.scriviInSql, not
            // scriviSqlInLocale. Returns the shop's affected row count, or 0 on failure.
            MySqlConnection cn=null;
            string strSQL = "";
            bool bIns = false;
            int intIns=0;
            try
            {
                try
                {
                    DataTable dt_dati_centro = new DB_Utility(this.ip_server, this.elenco_negozi).dammi_dati_centro(idCentro);
                    cn = new VodaPcConnection.Connessione().connect_shop(dt_dati_centro.Rows[0]["iplocal"].ToString(),dt_dati_centro.Rows[0]["nomedb"].ToString());
                    //se il totale è 0 metto il prezzo a 0
                    if (tot.Trim() == "0")
                    {
                        prezzo = "0";
                    }
                    strSQL = "insert into dettagli_carscar(idCentro,CodiceOrdine,id_riga,codice,qta,prezzo,totale,operatore) values ('0',@codiceOrdine,@idRiga,@codice,@qta,@prezzo,@totale,@operatore)";
                    MySqlCommand cmd = new MySqlCommand(strSQL, cn);
                    cmd.Parameters.AddWithValue("@codiceOrdine", codice_ord);
                    cmd.Parameters.AddWithValue("@idRiga", idriga);
                    cmd.Parameters.AddWithValue("@codice", codart);
                    cmd.Parameters.AddWithValue("@qta", qta);
                    cmd.Parameters.AddWithValue("@prezzo", prezzo);
                    cmd.Parameters.AddWithValue("@totale", tot);
                    cmd.Parameters.AddWithValue("@operatore", operatore);
                    intIns = cmd.ExecuteNonQuery();
                    if (intIns != 0)
                    {
                        bIns = true;
                    }
                    cmd.Dispose();
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            // The copy is sent only after the shop insert reported rows, and after that connection
            // has been closed.
            if (bIns)
            {
                //scrivo dettagli carscar locale
                strSQL = "insert into dettagli_carscar(idCentro,CodiceOrdine,id_riga,codice,qta,prezzo,totale) values ('0','" + escapeSql(codice_ord) + "','" + escapeSql(idriga) + "','" + escapeSql(codart) + "','" + escapeSql(qta) + "','" + escapeSql(prezzo) + "','" + escapeSql(tot) + "')";
                new DB_Utility(this.ip_server, this.elenco_negozi).scriviInSql(strSQL,idCentro);
                //scrivo dettagli carscar locale
            }
            return intIns;
        }
        //cerca se l'ordine inizato esiste gia
        public bool controllaOrdineEsistente(string strNumero,string anno, string strPiF)
        {
            MySqlConnection cn=null;
            DataTable dt = new DataTable();
            String strSQL = "";
            // Starts as true and becomes false only when the query succeeds with no rows, so a
            // connection or query failure is reported as an existing order.
            bool bEsito=true;
            
            try
            {
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    // An order counts as a duplicate when type 'OF', number, calendar year of
                    // datadoc and supplier VAT number all match.
                    strSQL = "select id from carscar Where Documento='OF' and numerodoc=@numero and year(datadoc)=@anno and pi=@pi";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    da.SelectCommand.Parameters.AddWithValue("@numero", strNumero);
                    da.SelectCommand.Parameters.AddWithValue("@anno", anno);
                    da.SelectCommand.Parameters.AddWithValue("@pi", strPiF);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();
                    if (dt.Rows.Count == 0)
                    {
                        bEsito = false;
                    }
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return bEsito;
        }
        //cerca se l'ordine inizato esiste gia


        public DataTable getDtTipiDoc()
        {
            // Reads the movement codes flagged schermata='S' and puts "---" first. That
            // placeholder is the value cercaOrdini_new and cercaOrdini_old treat as no type
            // filter.
            MySqlConnection cn=null;
            DataTable dt = new DataTable();
            String strSQL = "";
            try
            {
                try
                {
                    cn = new VodaPcConnection.Connessione().connect_master(this.ip_server);
                    strSQL = "Select codice from tipo_movimenti where schermata='S' ";

                    MySqlDataAdapter da = new MySqlDataAdapter(strSQL, cn);
                    dt.Locale = CultureInfo.InvariantCulture;
                    da.Fill(dt);
                    da.Dispose();

                    // Runs only after a successful Fill, which created the codice column. If the
                    // query fails, the method returns an empty table with no columns and no
                    // placeholder.
                    DataRow dr = dt.NewRow();
                    dr["codice"] = "---";
                    // InsertAt puts the placeholder at index 0, so it becomes the first entry
                    // however many codes the query returned.
                    dt.Rows.InsertAt(dr, 0);
                }
                catch (Exception Exc) { Console.Error.WriteLine(Exc.Message); }
            }
            finally
            {
                cn.Close();
            }
            return dt;
        }
    }
}
