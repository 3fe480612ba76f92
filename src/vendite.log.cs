/*
 * Lists and records changes to sales documents across the shops in elenco_negozi and on the server
 * at this.ip_server. The three listing methods open a connection to each shop's database in turn.
 * They run one query per shop, copy the rows into a single DataTable tagged with the shop's name,
 * and return it sorted newest first. The write methods find a shop by name through daticentri,
 * change its database, and pass the same SQL to DB_Utility for a second copy. Date arguments are
 * strings parsed by Convert.ToDateTime and sent to SQL as yyyyMMdd text; an empty string means no
 * bound.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using LanneVanConnection;

using System.Data.SqlClient;
using MySql.Data.MySqlClient;



using System.Web.Services;




using System.Net.Sockets;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;


using System.Drawing.Printing;

namespace AlraLix {
    public partial class vendite {


        /// <summary>
        /// Returns reprint and re-issue log entries for receipts from every shop, optionally
        /// limited to documents dated between dal and al inclusive, newest operation first.
        /// </summary>
        public DataTable elencoLogScontrino(string dal, string al) {



             // dataoperazione is typed DateTime so the final sort is chronological rather than
             // alphabetical; the other columns hold plain strings.
             DataTable tabE = new DataTable();
            tabE.Columns.Add("tipo");
            tabE.Columns.Add("id_carscar");
            tabE.Columns.Add("idcentro_carscar");
            tabE.Columns.Add("puntovendita");
            tabE.Columns.Add("dataoperazione", typeof(System.DateTime));

            tabE.Columns.Add("datadoc");
            tabE.Columns.Add("numerodoc");
            tabE.Columns.Add("Operatore");
            tabE.Columns.Add("id_operatore");

            MySqlConnection conn = null;
            // Converting to yyyyMMdd lets the bounds be compared as text against datadoc in SQL.
            // Parsing uses the current culture, and a string it cannot read throws before any shop
            // is contacted.
            if (dal != "")
                dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            if (al != "")
                al = Convert.ToDateTime(al).ToString("yyyyMMdd");

            try {

                // The master connection is opened and closed at once. Connection failures
                // therefore surface before the shop loop, and conn is non-null for the finally
                // block even when the shop list is empty.
                conn = new Connessione().connect_master(this.ip_server);
                conn.Close();


                // Each row of elenco_negozi is one shop; iplocal and nomedb locate its database
                // and Nomecentro labels its rows.
                DataTable rows1 = elenco_negozi;
                for (int x = 0; x < rows1.Rows.Count; x++) {

                    // A fresh table per shop keeps rows from one shop out of the next; conn is
                    // reassigned each pass and the previous one was closed at the end of the loop
                    // body.
                    DataTable rs = new DataTable();
                    //connetto al negozio
                    conn = new Connessione().connect_shop(rows1.Rows[x]["iplocal"].ToString(), rows1.Rows[x]["nomedb"].ToString());


                    // Both log tables are joined to carscar on the composite (id, idcentro) key
                    // and tagged with a literal tipo. Wrapping the UNION in a subquery aliased c
                    // lets one WHERE on c.datadoc filter both branches. Plain UNION also drops
                    // identical rows.
                    string sql = "select * from (select  m.id,m.data_ristampa as data_operazione,m.id_carscar,m.idcentro_carscar,m.idOperatore,m.Operatore,c.datadoc,c.numerodoc,'RISTAMPA' as tipo";
                    sql += " from log_ristampa_scontrino as m join carscar as c on (m.id_carscar,m.idcentro_carscar)=(c.id,c.idcentro)";
                    sql += " union ";
                    sql += "select  m.id,m.data_emissione as data_operazione,m.id_carscar,m.idcentro_carscar,m.idOperatore,m.Operatore,c.datadoc,c.numerodoc,'RIEMISSIONE' as tipo";
                    sql += " from log_emissione_scontrino as m join carscar as c on (m.id_carscar,m.idcentro_carscar)=(c.id,c.idcentro)) as c";
                    if (!dal.Equals(""))
                        sql += " where c.datadoc>='" + dal + "'";

                    // Only the first condition may start with where: with both bounds the text is
                    // "where c.datadoc>=dal and c.datadoc<=al", with only al it is "where
                    // c.datadoc<=al".
                    if (!al.Equals("")) {
                        if(dal.Equals(""))
                            sql+=" where ";
                        else
                            sql += " and ";
                        sql += " c.datadoc<='" + al + "'";
                    }

                    MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                    da.Fill(rs);

                    for (int i = 0; i < rs.Rows.Count; i++) {
                        DataRow dr = tabE.NewRow();

                        // NULLs from the query become empty strings so the string columns never
                        // hold DBNull.
                        dr["tipo"] = Convert.IsDBNull(rs.Rows[i]["tipo"]) ? "" : Convert.ToString(rs.Rows[i]["tipo"]);
                        
                        dr["id_carscar"] = Convert.IsDBNull(rs.Rows[i]["id_carscar"]) ? "" : Convert.ToString(rs.Rows[i]["id_carscar"]);
                        dr["idcentro_carscar"] = Convert.IsDBNull(rs.Rows[i]["idcentro_carscar"]) ? "" : Convert.ToString(rs.Rows[i]["idcentro_carscar"]);
                        // The shop name comes from the shop list, not the query, so merged rows
                        // still show which shop they came from.
                        dr["puntovendita"] = rows1.Rows[x]["Nomecentro"].ToString();

                        string data_operazione = "";
                        // A NULL or unreadable timestamp is caught and leaves the string empty,
                        // which is stored as DBNull below instead of failing the whole listing.
                        try {
                            data_operazione = Convert.ToDateTime(rs.Rows[i]["data_operazione"]).ToString("dd/MM/yyyy HH:mm:ss");
                        } catch (Exception er) { string msg = ""; }

                        dr["dataoperazione"] = data_operazione.Equals("") ? (object)DBNull.Value : data_operazione;

                        // datadoc is stored as a current-culture short date string, so it is for
                        // display only and plays no part in sorting.
                        DateTime data_doc= Convert.ToDateTime(rs.Rows[i]["datadoc"]);
                        string data_doc_s= data_doc.ToShortDateString();
                                               
                        dr["datadoc"] = data_doc_s.ToString();
                        dr["numerodoc"] = Convert.IsDBNull(rs.Rows[i]["numerodoc"]) ? "" : Convert.ToString(rs.Rows[i]["numerodoc"]);
                        dr["id_operatore"] = Convert.IsDBNull(rs.Rows[i]["idoperatore"]) ? "" : Convert.ToString(rs.Rows[i]["idoperatore"]);
                        dr["Operatore"] = Convert.IsDBNull(rs.Rows[i]["operatore"]) ? "" : Convert.ToString(rs.Rows[i]["operatore"]);

                        tabE.Rows.Add(dr);
                    }
                    
                    // Closing before the next iteration keeps at most one shop connection open at
                    // a time.
                    conn.Close();

                }

                
                // DefaultView.ToTable builds a new table in view order, so tabE is replaced by the
                // sorted copy; an empty table is returned as is.
                if (tabE.Rows.Count > 0) {

                    tabE.DefaultView.Sort = "dataoperazione desc";
                    tabE = tabE.DefaultView.ToTable();
                }

            } catch (Exception err) {

                // Any failure in any shop aborts the whole listing; the finally block still
                // disposes the current connection first.
                throw err;

            } finally {

                conn.Dispose();
            }

            return tabE;
        }




        /// <summary>
        /// Returns cancellation and return entries from log_annulliresi in every shop, optionally
        /// limited by document date, newest first, in the same column layout as elencoLogScontrino.
        /// </summary>
        public DataTable elencoLog_annulli_e_resi_new(string dal, string al) {



            DataTable tabE = new DataTable();
            tabE.Columns.Add("tipo");
            tabE.Columns.Add("id_carscar");
            tabE.Columns.Add("idcentro_carscar");
            tabE.Columns.Add("puntovendita");
            tabE.Columns.Add("dataoperazione", typeof(System.DateTime));

            tabE.Columns.Add("datadoc");
            tabE.Columns.Add("numerodoc");
            tabE.Columns.Add("Operatore");
            tabE.Columns.Add("id_operatore");



            MySqlConnection conn = null;
            if (dal != "")
                dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            if (al != "")
                al = Convert.ToDateTime(al).ToString("yyyyMMdd");

            try {

                conn = new Connessione().connect_master(this.ip_server);
                conn.Close();


                DataTable rows1 = elenco_negozi;
                for (int x = 0; x < rows1.Rows.Count; x++) {

                    DataTable rs = new DataTable();
                    //connetto al negozio
                    conn = new Connessione().connect_shop(rows1.Rows[x]["iplocal"].ToString(), rows1.Rows[x]["nomedb"].ToString());


                    // Log rows are joined to their document on the composite key; data_movimento
                    // is the time of the logged operation.
                    string sql = "select  m.id,m.data_movimento,m.tipo,m.id_carscar,m.idcentro_carscar,m.idOperatore,m.Operatore,c.datadoc,c.numerodoc";
                    sql += " from log_annulliresi as m join carscar as c on (m.id_carscar,m.idcentro_carscar)=(c.id,c.idcentro)";

                    // The same where/and composition as in elencoLogScontrino, here applied to
                    // m.datadoc.
                    if (!dal.Equals(""))
                        sql += " where m.datadoc>='" + dal + "'";

                    if (!al.Equals("")){
                        if(dal.Equals(""))
                            sql+=" where ";
                        else
                            sql += " and ";
                        sql += " m.datadoc<='" + al + "'";
                    }
                   

                    MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                    da.Fill(rs);

                    for (int i = 0; i < rs.Rows.Count; i++) {
                        DataRow dr = tabE.NewRow();

                        // The one-letter code is expanded for display: A becomes ANNULLO, R
                        // becomes RESO, and any other value, including empty, passes through
                        // unchanged.
                        string tipo = Convert.IsDBNull(rs.Rows[i]["tipo"]) ? "" : Convert.ToString(rs.Rows[i]["tipo"]);
                        if (tipo.Equals("A"))
                            tipo = "ANNULLO";
                        else if (tipo.Equals("R"))
                            tipo = "RESO";


                        dr["tipo"] = tipo;

                        dr["id_carscar"] = Convert.IsDBNull(rs.Rows[i]["id_carscar"]) ? "" : Convert.ToString(rs.Rows[i]["id_carscar"]);
                        dr["idcentro_carscar"] = Convert.IsDBNull(rs.Rows[i]["idcentro_carscar"]) ? "" : Convert.ToString(rs.Rows[i]["idcentro_carscar"]);
                        dr["puntovendita"] = rows1.Rows[x]["Nomecentro"].ToString();

                        string data_operazione="";
                        try{
                            // An unreadable or NULL data_movimento leaves dataoperazione as DBNull
                            // rather than aborting.
                            data_operazione = Convert.ToDateTime(rs.Rows[i]["data_movimento"]).ToString("dd/MM/yyyy HH:mm:ss");
                        } catch (Exception er) { string msg=""; }

                        dr["dataoperazione"] = data_operazione.Equals("") ? (object)DBNull.Value : data_operazione;

                        DateTime data_doc = Convert.ToDateTime(rs.Rows[i]["datadoc"]);
                        string data_doc_s = data_doc.ToShortDateString();

                        dr["datadoc"] = data_doc_s.ToString();
                        dr["numerodoc"] = Convert.IsDBNull(rs.Rows[i]["numerodoc"]) ? "" : Convert.ToString(rs.Rows[i]["numerodoc"]);
                        dr["id_operatore"] = Convert.IsDBNull(rs.Rows[i]["idoperatore"]) ? "" : Convert.ToString(rs.Rows[i]["idoperatore"]);
                        dr["Operatore"] = Convert.IsDBNull(rs.Rows[i]["operatore"]) ? "" : Convert.ToString(rs.Rows[i]["operatore"]);

                        tabE.Rows.Add(dr);
                    }
                    
                    conn.Close();
                }


                
                // Sorted newest first as in the other listings; the sort replaces tabE with a new
                // table.
                if (tabE.Rows.Count > 0) {

                    tabE.DefaultView.Sort = "dataoperazione desc";
                    tabE = tabE.DefaultView.ToTable();
                }
            } catch (Exception err) {

                throw err;

            } finally {

                conn.Dispose();
            }

            return tabE;
        }



        /// <summary>
        /// Lists payment changes from modificapagamento in every shop, optionally limited by change
        /// date, with readable from/to texts per payment slot, newest change first.
        /// </summary>
        public DataTable elenco_cambio_pagamenti_new(string dal, string al) {



            // datamod is typed DateTime for chronological sorting; the three payment columns
            // receive formatted text.
            DataTable tabE = new DataTable();
            tabE.Columns.Add("id_carscar");
            tabE.Columns.Add("id_centro");
            tabE.Columns.Add("puntovendita");
            tabE.Columns.Add("datamod", typeof(System.DateTime));
            tabE.Columns.Add("datadoc");
            tabE.Columns.Add("numerodoc");
            tabE.Columns.Add("valorePagamento");
            tabE.Columns.Add("pagamento");
            tabE.Columns.Add("valorePagamento2");
            tabE.Columns.Add("pagamento2");
            tabE.Columns.Add("altropagamento");
            tabE.Columns.Add("Operatore");
            tabE.Columns.Add("id_operatore");

            MySqlConnection conn = null;
            if (dal != "")
                dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            if (al != "")
                al = Convert.ToDateTime(al).ToString("yyyyMMdd");

            try {

                conn = new Connessione().connect_master(this.ip_server);
                conn.Close();


                DataTable rows1 = elenco_negozi;
                for (int x = 0; x < rows1.Rows.Count; x++) {

                    DataTable rs = new DataTable();
                    //connetto al negozio
                    conn = new Connessione().connect_shop(rows1.Rows[x]["iplocal"].ToString(), rows1.Rows[x]["nomedb"].ToString());

                    
                    // m.* supplies the payment values saved in the log row, while the carscar
                    // values, aliased with _new, are the document's current payment. Rows are
                    // filtered on the log's own data column, not on datadoc.
                    string sql = "select  m.*,c.Pagamento as pagamento_new,c.Pagamento2 as pagamento2_new,c.TotalePag as valorepagamento_new,c.TotalePag2 as valorepagamento2_new,";
                    sql += "c.altro_pagamento as altropagamento_new,c.datadoc,c.numerodoc from modificapagamento as m join carscar as c on (m.id_carscar,m.id_centro)=(c.id,c.idcentro)";
                    if (!dal.Equals(""))
                        sql += " where data>='" + dal + "'";

                    if (!al.Equals("")){
                        if(dal.Equals(""))
                            sql+=" where ";
                        else
                            sql += " and ";
                        sql += " data<='" + al + "'";
                    }
                    

                    MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                    da.Fill(rs);

                    //devo sostituire il nuovo pagamento con i dati del successivo
                    if (rs.Rows.Count > 1) {

                        // Sorting by document and then log id puts each document's changes in id
                        // order. Each row's "new" values are then taken from the next row's saved
                        // values. Example: document 5 with log rows 10 (cash) and 12 (card), now
                        // paid by transfer: row 10 reads cash to card, row 12 card to transfer.
                        rs.DefaultView.Sort = "id_carscar,id asc";
                        rs = rs.DefaultView.ToTable();

                        // The loop stops one row early because each step looks at row i+1; with a
                        // single row there is nothing to chain and the carscar values stay.
                        for (int i = 0; i < rs.Rows.Count - 1; i++) {

                            string id = rs.Rows[i]["id_carscar"].ToString();
                            string id_next = rs.Rows[i+1]["id_carscar"].ToString();
                            
                            // Only consecutive rows of the same document are linked. The last
                            // change of each document keeps the carscar values as its "to" side.
                            if(id.Equals(id_next)){
                                rs.Rows[i]["pagamento_new"] = rs.Rows[i + 1]["pagamento"].ToString();
                                rs.Rows[i]["valorepagamento_new"] = rs.Rows[i + 1]["valorepagamento"].ToString();

                                rs.Rows[i]["pagamento2_new"] = rs.Rows[i + 1]["pagamento2"].ToString();
                                rs.Rows[i]["valorepagamento2_new"] = rs.Rows[i + 1]["valorepagamento2"].ToString();
                            }

                        }

                    }
                    
                    for (int i = 0; i < rs.Rows.Count; i++) {
                        DataRow dr = tabE.NewRow();

                        dr["puntovendita"] = rows1.Rows[x]["Nomecentro"].ToString();
                        dr["id_carscar"] = Convert.IsDBNull(rs.Rows[i]["id_carscar"]) ? "" : Convert.ToString(rs.Rows[i]["id_carscar"]);
                        dr["id_centro"] = Convert.IsDBNull(rs.Rows[i]["id_centro"]) ? "" : Convert.ToString(rs.Rows[i]["id_centro"]);

                        string datamod = "";
                        try {
                            datamod = Convert.ToDateTime(rs.Rows[i]["data"]).ToString("dd/MM/yyyy HH:mm:ss");
                        } catch (Exception er) {
                        }

                        dr["datamod"] = datamod.Equals("") ? (object)DBNull.Value : datamod;


                        DateTime data_doc = Convert.ToDateTime(rs.Rows[i]["datadoc"]);
                        string data_doc_s = data_doc.ToShortDateString();

                        dr["datadoc"] = data_doc_s.ToString();

                        dr["numerodoc"] = Convert.IsDBNull(rs.Rows[i]["numerodoc"]) ? "" : Convert.ToString(rs.Rows[i]["numerodoc"]);
                        dr["id_operatore"] = Convert.IsDBNull(rs.Rows[i]["id_operatore"]) ? "" : Convert.ToString(rs.Rows[i]["id_operatore"]);
                        dr["Operatore"] = Convert.IsDBNull(rs.Rows[i]["Operatore"]) ? "" : Convert.ToString(rs.Rows[i]["Operatore"]);


                        // Lookups such as valorePagamento_new find the alias valorepagamento_new
                        // because DataTable column names match case-insensitively when no two
                        // differ only by case. NULL amounts count as 0.
                        string pagamento_new = Convert.IsDBNull(rs.Rows[i]["pagamento_new"]) ? "" : Convert.ToString(rs.Rows[i]["pagamento_new"]);
                        double valorePagamento_new = Convert.IsDBNull(rs.Rows[i]["valorePagamento_new"]) ? 0 : Convert.ToDouble(rs.Rows[i]["valorePagamento_new"]);

                        string pagamento2_new = Convert.IsDBNull(rs.Rows[i]["pagamento2_new"]) ? "" : Convert.ToString(rs.Rows[i]["pagamento2_new"]);
                        double valorePagamento2_new = Convert.IsDBNull(rs.Rows[i]["valorePagamento2_new"]) ? 0 : Convert.ToDouble(rs.Rows[i]["valorePagamento2_new"]);

                        string altropagamento_new = Convert.IsDBNull(rs.Rows[i]["altropagamento_new"]) ? "" : Convert.ToString(rs.Rows[i]["altropagamento_new"]);

                        string pagamento = Convert.IsDBNull(rs.Rows[i]["pagamento"]) ? "" : Convert.ToString(rs.Rows[i]["pagamento"]);
                        double valorePagamento = Convert.IsDBNull(rs.Rows[i]["valorePagamento"]) ? 0 : Convert.ToDouble(rs.Rows[i]["valorePagamento"]);

                        string pagamento2 = Convert.IsDBNull(rs.Rows[i]["pagamento2"]) ? "" : Convert.ToString(rs.Rows[i]["pagamento2"]);
                        double valorePagamento2 = Convert.IsDBNull(rs.Rows[i]["valorePagamento2"]) ? 0 : Convert.ToDouble(rs.Rows[i]["valorePagamento2"]);

                        string altropagamento = Convert.IsDBNull(rs.Rows[i]["altropagamento"]) ? "" : Convert.ToString(rs.Rows[i]["altropagamento"]);


                        //pagamento
                        string pag_txt = "da " + String.Format("{0:N2}", valorePagamento) + " " + pagamento + Environment.NewLine;
                        // Each text has two lines, "da <old amount> <old method>" and "a <new
                        // amount> <new method>". N2 uses the current culture, so 12.5 shows as
                        // 12.50 or 12,50.
                        pag_txt += "a " + String.Format("{0:N2}", valorePagamento_new) + " " + pagamento_new ;

                        string pag_txt2 = "";

                        // The second slot is described only when either side has a payment method;
                        // otherwise it stays empty.
                        if (!pagamento2_new.Equals("") || !pagamento2.Equals("")) {
                            pag_txt2 = "da " + String.Format("{0:N2}", valorePagamento2) + " " + pagamento2 + Environment.NewLine;
                            pag_txt2 += "a " + String.Format("{0:N2}", valorePagamento2_new) + " " + pagamento2_new ;
                        }

                        string altro_pag_txt = "";

                        // Same rule for the other payment: text only when the old or the new value
                        // is non-empty.
                        if (!altropagamento_new.Equals("") || !altropagamento.Equals("")) {
                            altro_pag_txt = "da " + String.Format("{0:N2}", altropagamento) + " " + altropagamento + Environment.NewLine;
                            altro_pag_txt += "a " + String.Format("{0:N2}", altropagamento_new) + " " + altropagamento_new ;
                        }


                        dr["pagamento"] = pag_txt;
                        dr["pagamento2"] = pag_txt2;
                        dr["altropagamento"] = altro_pag_txt;

                        tabE.Rows.Add(dr);
                    }
                    
                    conn.Close();
                }

                
                if (tabE.Rows.Count > 0) {

                    // Newest change first; rows whose date failed to parse hold DBNull in datamod.
                    tabE.DefaultView.Sort = "datamod desc";
                    tabE = tabE.DefaultView.ToTable();
                }
            
            } catch (Exception err) {

                throw err;

            } finally {

                conn.Dispose();

            }



            return tabE;
        
        
        }



        /// <summary>
        /// Records a fiscal cancellation on a document in the named shop: amount, note and receipt
        /// number are written to carscar and to npuntocassa.carscar. Returns the row count of the
        /// second update.
        /// </summary>
        public int modificaAnnullo(string id, string idCentro, string nomecentro, string note, string num_scontrino, bool annullo_fiscale, string data_vendita, string importo) {

            DB_Utility db_u = new DB_Utility(this.ip_server, elenco_negozi);


            data_vendita = Convert.ToDateTime(data_vendita).ToString("yyyyMMdd");

            MySqlConnection conn = null;
            string sql = "";
            int aff = 0;

            // daticentri resolves the shop name to its database name, host and code; the code is
            // used for the forwarded copy.
            daticentri nc = new daticentri(elenco_negozi);
            nc.caricaMagazzinoBynome(nomecentro);
            string db = nc.nomedb;
            string ip = nc.ip;
            //stringa di connessione
            conn = new Connessione().connect_shop(ip, db);

            // The connection is opened before try, so a connection failure propagates directly,
            // and the finally block only closes a connection that exists.
            try {

                // One command is reused for both updates by swapping CommandText.
                MySqlCommand cmdComm = new MySqlCommand(sql, conn);

                // Commas in amount and receipt number become dots so a value typed as 12,50 is
                // stored as 12.50. Every value is passed through EscapeString before being quoted.
                sql = "update carscar set fiscale_annullato='" + MySqlHelper.EscapeString(importo.Replace(",", ".")) + "', note_annullato='" + MySqlHelper.EscapeString(note) + "',num_scontrino_annullato='" + MySqlHelper.EscapeString(num_scontrino.Replace(",", ".")) + "' where id='" + MySqlHelper.EscapeString(id ?? "") + "' and idcentro='" + MySqlHelper.EscapeString(idCentro ?? "") + "'";
                cmdComm.CommandText = sql;
                aff = cmdComm.ExecuteNonQuery();

                // The statement is forwarded only when the shop's update matched at least one row.
                if(aff>0){
                    //scrivo anche in locale
                    db_u.scriviInSql(sql, nc.codice.ToString()??"");
                    
                }

                // The second update targets the npuntocassa schema over the same shop connection;
                // its count overwrites aff and is what the caller receives.
                sql = "update npuntocassa.carscar set fiscale_annullato='" + MySqlHelper.EscapeString(importo.Replace(",", ".")) + "', note_annullato='" + MySqlHelper.EscapeString(note) + "',num_scontrino_annullato='" + MySqlHelper.EscapeString(num_scontrino.Replace(",", ".")) + "' where id='" + MySqlHelper.EscapeString(id ?? "") + "' and idcentro='" + MySqlHelper.EscapeString(idCentro ?? "") + "'";
                cmdComm.CommandText = sql;
                aff = cmdComm.ExecuteNonQuery();

                cmdComm.Dispose();

            } catch (Exception err) {

                throw err;

            } finally {

                // Closed whether or not an update threw; exceptions are rethrown to the caller.
                conn.Close();

            }



            return aff;
        }


        /// <summary>
        /// Inserts a payment-change log row in the named shop's modificapagamento, forwards the
        /// same row with the same id through DB_Utility, and returns the new id.
        /// </summary>
        public string salvaLogModificaPagamento(string nomecentro, string id_carscar, string importo_1, string pag1, string importo_2, string pag2, string altropag, string Operatore, string idOperatore, string dataora_modif) {

            DB_Utility db_u = new DB_Utility(this.ip_server, elenco_negozi);
            MySqlConnection conn = null;
            string sql = "";
            daticentri nc = new daticentri(elenco_negozi);
            nc.caricaMagazzinoBynome(nomecentro);
            string db = nc.nomedb;
            string ip = nc.ip;

            string id = "";
            //stringa di connessione
            try {

                // The log row's id_centro is the shop code from daticentri, not a caller argument.
                conn = new Connessione().connect_shop(ip, db);

                sql = "insert into modificapagamento(id_carscar,id_centro,data,valorePagamento,pagamento,valorePagamento2,pagamento2,altropagamento,Operatore,id_operatore ) ";
                // The centre id is the shop's code. The insert and last_insert_id() are sent
                // in one batch, so the id read back belongs to this insert on this connection.
                sql += "values ('" + MySqlHelper.EscapeString(id_carscar ?? "") + "','" + nc.codice + "','" + MySqlHelper.EscapeString(dataora_modif ?? "") + "','" + MySqlHelper.EscapeString(importo_1.Replace(",", ".")) + "','" + MySqlHelper.EscapeString(pag1 ?? "") + "','" + MySqlHelper.EscapeString(importo_2.Replace(",", ".")) + "','" + MySqlHelper.EscapeString(pag2 ?? "") + "','" + MySqlHelper.EscapeString(altropag ?? "") + "','" + MySqlHelper.EscapeString(Operatore ?? "") + "','" + MySqlHelper.EscapeString(idOperatore ?? "") + "' ); select last_insert_id()";

                MySqlCommand cmdComm = new MySqlCommand(sql, conn);

                // ExecuteScalar returns the first column of the first result set, here the new row
                // id, converted to a string.
                id = cmdComm.ExecuteScalar().ToString();

                //se è avvenuto invio la stessa richiesta sul server
                if (!id.Equals("") && !id.Equals("0")) {

                    // The forwarded batch deletes any row with that id and then inserts with the
                    // id given explicitly. The copy therefore carries the shop's id and replaces a
                    // previous copy instead of duplicating it.
                    sql = "delete from modificapagamento where id='" + id + "';";
                    sql += " insert into modificapagamento(id,id_carscar,id_centro,data,valorePagamento,pagamento,valorePagamento2,pagamento2,altropagamento,Operatore,id_operatore) ";
                    sql += "values ('" + id + "','" + MySqlHelper.EscapeString(id_carscar ?? "") + "','" + nc.codice + "','" + MySqlHelper.EscapeString(dataora_modif ?? "") + "','" + MySqlHelper.EscapeString(importo_1.Replace(",", ".")) + "','" + MySqlHelper.EscapeString(pag1 ?? "") + "','" + MySqlHelper.EscapeString(importo_2.Replace(",", ".")) + "','" + MySqlHelper.EscapeString(pag2 ?? "") + "','" + MySqlHelper.EscapeString(altropag ?? "") + "','" + MySqlHelper.EscapeString(Operatore ?? "") + "','" + MySqlHelper.EscapeString(idOperatore ?? "") + "')";

                    db_u.scriviInSql(sql, nc.codice.ToString()??"");

                    cmdComm.Dispose();
                }

            } catch (Exception er) {

                // The message is written to standard error before the exception is rethrown.
                Console.Error.WriteLine(er.Message);

                throw er;

            } finally {

                conn.Close();

            }
            // An empty or "0" id means the insert gave no new id and nothing was forwarded.
            return id;
        }


        /// <summary>
        /// Sets the destination shop (idcentro_altropdv) of a document on the master server and
        /// forwards the statement to the originating shop; returns the number of rows updated.
        /// </summary>
        public int modifica_pdv_destinazione(string idCentro,string idcarscar,string idCentro_dest) {

            MySqlConnection conn = null;
            string sql = "";
            int rs = 0;
            try {

                // Unlike the other write methods, this one updates the master database rather than
                // a shop database.
                conn = new Connessione().connect_master(this.ip_server);

                sql = "update carscar set idcentro_altropdv='" + MySqlHelper.EscapeString(idCentro_dest ?? "") + "'  where id='" + MySqlHelper.EscapeString(idcarscar ?? "") + "' and idcentro='" + MySqlHelper.EscapeString(idCentro ?? "") + "'";
                
                MySqlCommand cmdComm = new MySqlCommand(sql, conn);
                rs = cmdComm.ExecuteNonQuery();
                cmdComm.Dispose();
                //se inserito il record lo invio sulla cassa
                if (rs > 0) {

                    // The statement is forwarded with idCentro as given, without a daticentri
                    // lookup, and only when the master update matched a row.
                    DB_Utility db_u = new DB_Utility(this.ip_server, elenco_negozi);
                    db_u.scriviSqlInLocale(sql, idCentro);
                    

                }


            } catch (Exception er) {

                // Exceptions are logged, not rethrown, so callers must judge success from the
                // count: 0 if the update failed, the row count if only forwarding failed.
                Console.Error.WriteLine(er.Message);

            } finally {

                conn.Close();

            }

            // rs is 0 when no document matched the id and idcentro pair.
            return rs;
        }


        /// <summary>
        /// Returns the contact ids of non-cancelled CO documents on the master server, optionally
        /// from a given document date onward.
        /// </summary>
        public DataTable dammi_ContattiVendite_Periodo(string dal) {
            MySqlConnection conn = new Connessione().connect_master(this.ip_server);
            DataTable rs = new DataTable();


            // There is no DISTINCT, so a contact with several matching documents appears once per
            // document.
            string sql = "select  idcontatto, idcentro_contatto from carscar where documento='CO' and annullato='NO'";

            // Only a lower bound is supported; an empty dal returns matching documents of any
            // date.
            if (dal != "") {
                dal=Convert.ToDateTime(dal).ToString("yyyyMMdd");
                sql += " and datadoc>='" + dal + "'";
            }

            MySqlDataAdapter da2 = new MySqlDataAdapter(sql, conn);
            // The rows keep the query's column names, idcontatto and idcentro_contatto; the
            // connection is closed once the fill completes.
            da2.Fill(rs);

            conn.Close();

            return rs;
        }



    }
}
