/*
 * Reads sales data from per-shop MySQL databases for the partial class vendite and returns it as
 * DataTable or DataSet objects, much of it already formatted as display text. Each method gets a
 * shop's ip and nomedb from a daticentri, either passed in or loaded from elenco_negozi, opens a
 * connection through Connessione.connect_shop, queries carscar headers and their dettagli_carscar
 * lines, and closes the connection. dammi_vendite_perapp combines get_vendite_giorno with a detail
 * query to build a flat view for an app, then uses the master database at ip_server to decide
 * which operators the caller may see. The other methods cover narrower cases: a credit note's
 * lines across sibling shops, a filtered search, receipt totals by VAT code or merchandise group,
 * a receipt count, invoice totals and the invoice id linked to a sale.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using VodaPcConnection;
namespace AlraLix
{
    /// <summary>
    /// Classe vendite che gestisce le vendite
    /// </summary>
    public partial class vendite
    {
        /// <summary>
        /// Collects the sale-detail lines tied to credit note id_notacredito through
        /// salvadanai_vendite, across every shop that shares the given centre's ragionesociale, and
        /// tags each row with the shop's nomecentro. Shops are queried one at a time, each on its
        /// own connection. An exception in any shop ends the loop and propagates, and no table is
        /// returned.
        /// </summary>
        public DataTable get_dett_FatturaGalrotro(string id_notacredito, daticentri centro,string char_dk)
        {
            
            // The fourteen columns are added without a type, so they are string columns, and every
            // value below is stored as already-formatted text.
            DataTable mytable = new DataTable();
            mytable.Columns.Add("punto_vend");
            mytable.Columns.Add("data_vend");
            mytable.Columns.Add("descrizione");
            mytable.Columns.Add("codice");
            mytable.Columns.Add("imei");
            mytable.Columns.Add("sim");
            mytable.Columns.Add("fatturads");
            mytable.Columns.Add("ntelefono");
            mytable.Columns.Add("operatore");
            mytable.Columns.Add("valore");
            mytable.Columns.Add("codiceordine");
            mytable.Columns.Add("id_riga");
            mytable.Columns.Add("salvadanaio");
            mytable.Columns.Add("id_salvadanaio");
            ArrayList myarr = new ArrayList();
            //ripartiziamo l'annullamento di una nota di credito per negoziio
            String ragsoc = centro.ragionesociale;
           
            DataTable table_centri_negozi = new DataTable();          
            // The sibling shops come from DB_Utility, filtered by ragionesociale. Each row
            // supplies nomecentro, nomedb and iplocal. If nothing matches, the loop does not run
            // and an empty table with these columns is returned.
            table_centri_negozi = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc(ragsoc, elenco_negozi);
            for (int i = 0; i < table_centri_negozi.Rows.Count; i++)
            {
                String c = table_centri_negozi.Rows[i]["nomecentro"].ToString();
                String mydb = table_centri_negozi.Rows[i]["nomedb"].ToString();
                String ip = table_centri_negozi.Rows[i]["iplocal"].ToString();
                // ExecuteReader is called on this connection with no Open call, so connect_shop
                // must return it already open. The finally block closes it whether the query
                // succeeds or fails.
                MySqlConnection myconn_negozio = new Connessione().connect_shop(ip, mydb);
                try
                {
                    // Innermost, the credit note's salvadanai_vendite rows are joined to
                    // dettagli_carscar on codiceordine, idcentro and id_riga, which adds valore,
                    // salvadanaio and id_salvadanaio. carscar then adds the header's datadoc, and
                    // articolo adds descrizione by codice. Because the articolo join is an inner
                    // join, a line whose codice has no article is dropped.
                    string query = " select datadoc,descrizione,codice,imei,sim,ntelefono,fatturads,operatore,valore,d.codiceordine,d.id_riga,d.id_salvadanaio,d.salvadanaio from  ";
                    query += " (select dc.valore, dc.datadoc, a.descrizione, dc.codice, dc.imei, dc.sim, dc.ntelefono, dc.fatturads, dc.operatore, dc.codiceordine, dc.id_riga, dc.idCentro,dc.id_salvadanaio,dc.salvadanaio  from ";
                    query += " (select dett.*, car.datadoc from(select d.*, s.valore,s.salvadanaio,s.id_salvadanaio from dettagli_carscar as d join (SELECT * from salvadanai_vendite where id_notacredito = @id_notacredito) "; 
                    query += " as s on d.codiceordine = s.codiceordine and s.idcentro = d.idcentro and s.id_riga = d.id_riga) as dett join carscar as car on (dett.CodiceOrdine = car.id) and(dett.idCentro = car.idCentro)) as dc  join articolo as a on dc.codice = a.codice) as d  ";
                    MySqlCommand mycom = new MySqlCommand(query, myconn_negozio);
                    // The credit note id is bound as a parameter, so only lines linked to that id
                    // in this shop's salvadanai_vendite are returned.
                    mycom.Parameters.AddWithValue("@id_notacredito", id_notacredito);
                    MySqlDataReader myreader = mycom.ExecuteReader();
                    while (myreader.Read())
                    {
                       
                        DataRow myrow = mytable.NewRow();
                        myrow["punto_vend"] = c;
                        // A null date becomes an empty string; any other date is rewritten as
                        // day/month/year text.
                        myrow["data_vend"] = Convert.IsDBNull(myreader["datadoc"]) ? "" : Convert.ToDateTime(myreader["datadoc"]).ToString("dd/MM/yyyy");
                        myrow["descrizione"] = Convert.IsDBNull(myreader["descrizione"]) ? "" : Convert.ToString(myreader["descrizione"].ToString());
                        myrow["codice"] = Convert.IsDBNull(myreader["codice"]) ? "" : Convert.ToString(myreader["codice"].ToString());
                        myrow["imei"] = Convert.IsDBNull(myreader["imei"]) ? "" : Convert.ToString(myreader["imei"].ToString());
                        myrow["sim"] = Convert.IsDBNull(myreader["sim"]) ? "" : Convert.ToString(myreader["sim"].ToString());
                        myrow["fatturads"] = Convert.IsDBNull(myreader["fatturads"]) ? "" : Convert.ToString(myreader["fatturads"].ToString());
                        myrow["ntelefono"] = Convert.IsDBNull(myreader["ntelefono"]) ? "" : Convert.ToString(myreader["ntelefono"].ToString());
                        myrow["operatore"] = Convert.IsDBNull(myreader["operatore"]) ? "" : Convert.ToString(myreader["operatore"].ToString());
                        myrow["salvadanaio"] = Convert.IsDBNull(myreader["salvadanaio"]) ? "" : Convert.ToString(myreader["salvadanaio"].ToString());
                        myrow["id_salvadanaio"] = Convert.IsDBNull(myreader["id_salvadanaio"]) ? "" : Convert.ToString(myreader["id_salvadanaio"].ToString());
                        // A null valore counts as 0. N2 then gives two decimals with group
                        // separators in the current culture, so 1234.5 becomes 1,234.50 under an
                        // English culture.
                        double val = Convert.IsDBNull(myreader["valore"]) ? 0 : Convert.ToDouble(myreader["valore"]);
                        string n = val.ToString("N2");
                        myrow["valore"] = n;
                        myrow["codiceordine"] = Convert.IsDBNull(myreader["codiceordine"]) ? "" : Convert.ToString(myreader["codiceordine"].ToString());
                        myrow["id_riga"] = Convert.IsDBNull(myreader["id_riga"]) ? "" : Convert.ToString(myreader["id_riga"].ToString());
                        mytable.Rows.Add(myrow);                       
                    }
                    myreader.Close();
                }
                catch (Exception ex)
                {                 
                    throw ex;
                }
                finally
                {
                    myconn_negozio.Close();
                }                
            }
         
            // Rows follow the order of the shop list. Within a shop the query has no ORDER BY, so
            // the row order there is whatever the server returns.
            return mytable;
        }


        /// <summary>
        /// metodo che restituisce la lista delle vendite di una specifico giorno scelto dall'utente
        /// </summary>
        /// <param name="data">data vendite da recuperare</param>
        /// <param name="codice_negozio">codice del negozio su cui recuperare le vendite</param>
        /// <param name="id_operatore_app">operatore che consulta le vendite</param>
        /// <returns></returns>
        public DataSet dammi_vendite_perapp(string data, int codice_negozio, string id_operatore_app)
        {
            // The DataSet ends up with two tables: VENDITE, built below from the day's sales, and
            // OPERATORI, added after the role check.
            DataSet myds = new DataSet();
            daticentri centro = new daticentri(elenco_negozi);
            // The shop is looked up by its numeric code; centro.ip and centro.nomedb then select
            // the shop database.
            centro.caricaMagazzinoPercodice(codice_negozio.ToString());
            // This connection serves only the details query and is closed right after it.
            MySqlConnection myconn = new Connessione().connect_shop(centro.ip, centro.nomedb);
            DataTable mytable = new DataTable();
            mytable.TableName = "VENDITE";
            //impostiamo le colonne
            for (int i = 0; i < 10; i++)
                mytable.Columns.Add("COLONNA" + (i + 1).ToString());

            // A second vendite with the same ip_server and elenco_negozi runs both day queries.
            vendite v = new vendite(ip_server, elenco_negozi);
            // Any date text that Convert.ToDateTime accepts in the current culture is normalised
            // to yyyyMMdd, the form both day queries compare against datadoc.
            data = Convert.ToDateTime(data).ToString("yyyyMMdd");
            // get_vendite_giorno opens and closes its own connection; the connections opened
            // here are closed below.
            DataTable vendite_giorno = v.get_vendite_giorno(data, centro, "asc");

            // Details for the same single day, passed as both bounds. The loop below reads
            // codiceordine, idcentro, codice, descrizione, titolo, gruppo, qta, prezzo, sconto and
            // totale from this result.
            DataTable dett_ven = v.get_tutti_dett_Vendite_giorno(myconn, data, data,false);
            myconn.Close();
            // get_vendite_giorno was called with asc, so sales arrive in ascending id order. Each
            // one adds a header row followed by its detail rows.
            foreach (DataRow row in vendite_giorno.Rows)
            {
                //intestazione della vendita
                string id_carscar = row["id"].ToString();
                string ididcentro = row["idCentro"].ToString();
                string numerodoc = row["numerodoc"].ToString();
                string ora_ven = row["ora"].ToString();
                string altro_pagamento = row["altro_pagamento"].ToString();
                double pagamento = Convert.ToDouble(row["TotalePag"].ToString());
                // For example, Pagamento CONTANTI with 50 gives "CONTANTI € 50.00", with the
                // separators of the current culture.
                string tipo_pagamento = row["Pagamento"].ToString() + " € " + pagamento.ToString("N2");
                // The test is case-sensitive. When the label contains "altro pagamento" and free
                // text was recorded in altro_pagamento, that text replaces the label and the
                // amount is kept.
                if (tipo_pagamento.Contains("altro pagamento") && !altro_pagamento.Equals(""))
                    tipo_pagamento = altro_pagamento + " € " + pagamento.ToString("N2");
                double pagamento2 = Convert.ToDouble(row["TotalePag2"].ToString());
                string tipo_pagamento2 = row["Pagamento2"].ToString();
                string pag_2_ = "";
                // The second payment appears only when Pagamento2 is non-empty; otherwise column 5
                // holds an empty string.
                if(!tipo_pagamento2.Equals(""))
                    pag_2_ = tipo_pagamento2 + " € " + pagamento2.ToString("N2");
                if (pag_2_.Contains("altro pagamento") && !altro_pagamento.Equals(""))
                    pag_2_ = altro_pagamento + " € " + pagamento2.ToString("N2");
                double total = Convert.ToDouble(row["Totlordo"].ToString());
                string totale = total.ToString("N2");
                string operatore = row["operatore"].ToString();
                string annullato = row["annullato"].ToString();
                string reso = row["reso"].ToString();
                string manuale = row["manuale"].ToString();
                // Any value above zero marks a fiscally cancelled sale, which adds the
                // cancellation note to the header label below.
                double fiscale_annullato = Convert.ToDouble(row["fiscale_annullato"].ToString());
                string num_scontrino_annullato = row["num_scontrino_annullato"].ToString();
                string note_annullort = row["note_annullort"].ToString();
                string documento = row["documento"].ToString();
                string fatt_emesso = row["fattura"].ToString();
                string codice_ope_reg = row["idoperatore"].ToString();
                DataRow myrow = mytable.NewRow();
                // get_vendite_giorno returns only CO (sales) and RC (returns of goods). Header
                // rows fill columns 0, 1, 2, 4, 5, 7, 8 and 9; column 3 and column 6 stay null.
                if (documento.Equals("CO"))
                {
                    // A fattura value of "0" labels a plain sale; any other value labels it as a
                    // sale with an invoice.
                    if (fatt_emesso.Equals("0"))
                        myrow[0] = "Vendita n° " + numerodoc;
                    else myrow[0] = "Vendita (con fattura) n° " + numerodoc;
                    if (fiscale_annullato > 0)
                    {
                        // The cancellation text goes on a second line. note_annullort is the
                        // note_spedizione column, renamed in get_vendite_giorno.
                        myrow[0] += Environment.NewLine + "Annullata con " + note_annullort;
                    }

                }

                else if (documento.Equals("RC"))
                {
                    // For a return, column 0 is the label followed by note_annullort.
                    myrow[0] = "Reso merce su" + note_annullort;
                }

                myrow[1] = "Ora " + ora_ven;
                myrow[2] = "Operatore " + operatore;           
                myrow[4] = tipo_pagamento;
                myrow[5] = pag_2_;
                myrow[7] = "Totale € " + totale;
                // Header rows and detail rows of the same sale share the carscar id in column 8.
                // Only header rows carry the operator id in column 9.
                myrow[8] = id_carscar;
                myrow[9] = codice_ope_reg;
                mytable.Rows.Add(myrow);
                //dettagli della vendita
                DataRow[] rows_dett = dett_ven.Select("codiceordine='" + id_carscar + "' and idcentro='" + ididcentro + "'");
                // DataTable.Select filters in memory over the day's details already loaded,
                // matching the header's codiceordine and idcentro. A sale with no matches gets
                // only its header row.
                for (int j = 0; j < rows_dett.Length; j++)
                {
                    string cod_art = rows_dett[j]["codice"].ToString() ?? "";
                    string desc_art = rows_dett[j]["descrizione"].ToString() ?? "";
                    string titolo_man = rows_dett[j]["titolo"].ToString() ?? "";
                    string gruppo = rows_dett[j]["gruppo"].ToString() ?? "";
                    // When gruppo is present it is appended in parentheses, so titolo X with
                    // gruppo G becomes "X (G)".
                    if (!gruppo.Equals(""))
                        titolo_man += " (" + gruppo + ")";
                   
                    string targa = "";
                    string note_dett = rows_dett[j]["note"].ToString() ?? "";
                    string qta = rows_dett[j]["qta"].ToString() ?? "";
                    // Price, discount and line total are each parsed from text in the current
                    // culture and reformatted with N2.
                    double prezzo = Convert.ToDouble(rows_dett[j]["prezzo"].ToString() ?? "");
                    string prezzo_ok = prezzo.ToString("N2");
                    double sconto = Convert.ToDouble(rows_dett[j]["sconto"].ToString() ?? "");
                    string sconto_ok = sconto.ToString("N2");
                    // prezzo is reused here for the line total; the unit price text was already
                    // saved in prezzo_ok.
                    prezzo = Convert.ToDouble(rows_dett[j]["totale"].ToString() ?? "");
                    string prezzo_ok2 = prezzo.ToString("N2");
                    string pif = rows_dett[j]["target"].ToString() ?? "";
                    string scontrino = rows_dett[j]["scontrino"].ToString() ?? "";
                    if (scontrino.ToUpper().Equals("SI"))
                        scontrino = "SCONTRINO";
                    else scontrino = "NO";
                    
                    // Detail rows fill columns 0 to 6 and column 8; columns 7 and 9 stay null.
                    myrow = mytable.NewRow();

                    myrow[0] = cod_art;
                    myrow[1] = desc_art;
                    myrow[2] = titolo_man;
                    myrow[3] = "Q.tà " + qta;
                    myrow[4] = "Prezzo € " + prezzo_ok;
                    myrow[5] = "Sconto € " + sconto_ok;
                    myrow[6] = "Totale € " + prezzo_ok2;                    
                 
                    myrow[8] = id_carscar;
                    mytable.Rows.Add(myrow);

                }
            }
            // VENDITE is complete before the master database is queried for operators.
            myds.Tables.Add(mytable);
            //andima apruendere il profilo dell'utente che ha effettuato la vendita
            myconn = new Connessione().connect_master(ip_server);
            DataTable op = new DataTable();
            // The caller's own operatori row, found by iddip on the master database, decides
            // whether the operator list is filtered.
            string p = "select * from operatori where iddip=@iddip";
            MySqlDataAdapter da = new MySqlDataAdapter(p, myconn);
            da.SelectCommand.Parameters.AddWithValue("@iddip", id_operatore_app);
            da.Fill(op);
            bool isadmin = false;
            // Only the first matching row is checked. A mansione containing AMMINIS, in any letter
            // case, makes the caller an admin. If no operator matches, the caller is treated as a
            // non-admin.
            if (op.Rows.Count > 0)
            {
                string mansione = op.Rows[0]["mansione"]?.ToString() ?? "";
                if (mansione.ToUpper().Contains("AMMINIS"))
                    isadmin = true;
            }

            DataTable lista_oper = new DataTable();
            lista_oper.TableName = "OPERATORI";
            // Both queries return active operators (software=0, inservizio='si') with first and
            // last name joined into the cognome column. For a non-admin, the list is limited to
            // operators whose magazzino equals the NomeCentro of a shop linked to the caller in
            // operatori_negozi.
            if(!isadmin)
                p = "select o.* from (select iddip,Concat(nome,' ',cognome) as cognome,magazzino  from operatori where software=0 and inservizio='si') as o JOIN (select * from daticentri  as d join operatori_negozi as o on d.numcodice=o.numcodice where o.idoperatore=@idoperatore) as d on o.magazzino=d.NomeCentro ";
            else p= "select o.* from (select iddip,Concat(nome,' ',cognome) as cognome,magazzino  from operatori where software=0 and inservizio='si') as o";
            da = new MySqlDataAdapter(p, myconn);
            // @idoperatore is bound only for the non-admin query, the only one that uses it.
            if (!isadmin)
                da.SelectCommand.Parameters.AddWithValue("@idoperatore", id_operatore_app);
            da.Fill(lista_oper);
            // Both fills ran on this one master connection, which is closed only after the second
            // fill.
            myconn.Close();
            myds.Tables.Add(lista_oper);
            return myds;

        }

        /* ---------------------------------------------
            ' metodo che restituisce la lista delle vendite di un negozio datoi la data
            '--------------------------------------------- */
        public DataTable get_vendite_giorno(string data, daticentri centro, string ordinamento)
        {
            DataTable matabella = new DataTable();
            ArrayList myarr = new System.Collections.ArrayList();
            string mydb = centro.nomedb;
            string ip = centro.ip;
            string nomemag = centro.magazzino;
            int codicem = centro.codice;
            MySqlConnection myconn = new Connessione().connect_shop(ip, mydb);
            try
            {
                // Only "desc", in any case and ignoring surrounding spaces, sorts by descending
                // id; null or any other value sorts ascending. The query text therefore only ever
                // receives one of these two fixed words.
                string ordine = ordinamento != null && ordinamento.Trim().ToLower().Equals("desc") ? "desc" : "asc";
                // Returns the day's sales (CO) and returns of goods (RC), each with its contact,
                // if any, from npuntocassa.contatti; data must be yyyyMMdd. On error the
                // connection is closed before rethrowing; on success it is closed after the fill.
                string query = "SELECT c.*,cont.* from (select documento,note_spedizione as note_annullort,idcentro_contatto,note,idcontatto,idcentro_altropdv,idcarscar_doc,idcentrocarscar_doc,id,idCentro,numerodoc,ora,idoperatore,operatore,Pagamento,TotalePag,Pagamento2,TotalePag2,altro_pagamento,Totlordo,annullato,reso,manuale,note_annullato,fiscale_annullato,id_oper_annullato,oper_annullato,num_scontrino_annullato,fattura,codice_lotteria from carscar where (documento='CO' or documento='RC')  and datadoc=@data  order by id " + ordine + ") as c left join npuntocassa.contatti as cont on c.idcontatto=cont.id and c.idcentro_contatto=cont.idcentro";
                MySqlDataAdapter da = new MySqlDataAdapter(query, myconn);
                da.SelectCommand.Parameters.AddWithValue("@data", data);
                // The invariant locale governs string comparison and sorting in later Select or
                // sort expressions on this table.
                matabella.Locale = CultureInfo.InvariantCulture;
                da.Fill(matabella);
                da.Dispose();
                myconn.Close();
            }
            catch (Exception ex)
            {
                myconn.Close();
                throw ex;
            }
            return matabella;
        }




            /// <summary>
            /// Searches completed (concluso='SI') sales and returns, with one row per carscar
            /// header plus the nomecentro of any other point of sale. Each filter applies only when
            /// its argument is a non-empty string. The phone, DS/PDA invoice, customer and
            /// article-text filters match substrings. After the fill, card payment names are
            /// rewritten in memory.
            /// </summary>
            public DataTable get_vendite_giorno_(string dataDal, daticentri centro, string ordinamento,string imei,string sim,string telefono,string idcontatto,string idcentrocontatto,string dataAl,string idstato,string misuratore,string nfatt_ds_pda,string cliente,string descrArt)
        {
            DataTable matabella = new DataTable();
            ArrayList myarr = new ArrayList();
            string mydb = centro.nomedb;
            string ip = centro.ip;
            string nomemag = centro.magazzino;
            int codicem = centro.codice;
            MySqlConnection myconn = new Connessione().connect_shop(ip, mydb);
            try
            {
                // Same asc/desc rule as in get_vendite_giorno.
                string ordine = ordinamento != null && ordinamento.Trim().ToLower().Equals("desc") ? "desc" : "asc";
                // Subquery a adds mag_destinazione: the NomeCentro of the point of sale named by
                // idcentro_altropdv, or the shop's own magazzino when there is none. The join to
                // dettagli_carscar lets the imei, sim, phone and article filters match any line of
                // a document.
                string query = "select pippo.*,p.nomecentro from (SELECT fattura as isfattura,note_spedizione as note_annullort,documento,idcontatto,idcentro_contatto,idcentro_altropdv,idcarscar_doc,idcentrocarscar_doc,id,a.idCentro,numerodoc,ora,datadoc,a.operatore,upper(Pagamento) AS PAGAMENTO,TotalePag,upper(Pagamento2) AS PAGAMENTO2,TotalePag2,Totlordo,annullato,a.reso,manuale,imei,sim,ntelefono,mag_destinazione,a.docacquisito,fiscale_annullato,num_scontrino_annullato,idcontatto,idcentro_contatto,altro_pagamento,codice_lotteria,fatturaDS,clientepda from (SELECT carscar.*,IFNULL(puntivendita.NomeCentro, magazzino) AS mag_destinazione FROM carscar LEFT JOIN puntivendita ON carscar.idcentro_altropdv = puntivendita.carScarKey) as a join dettagli_carscar as b on a.id=b.CodiceOrdine and a.idCentro=b.idCentro where (documento='CO' or documento='RC')";
                query += " and concluso='SI'";
                if (imei != "")
                    query += " and imei=@imei";
                if (sim != "")
                    query += " and sim=@sim";
                if (telefono != "")
                    query += " and ntelefono like @telefono";
                if (nfatt_ds_pda != "")
                    query += " and fatturaDS like @nfatt_ds_pda";
                if (cliente != "")
                    query += " and clientepda like @cliente";
                if (descrArt != "")
                    query += " and (desc_articolo like @descrArt or descrizione_scontrino like @descrArt)";
                // This filter is added only when idcontatto is non-empty, and it then also
                // requires idcentro_contatto to match.
                if (idcontatto != "")
                    query += " and idcontatto=@idcontatto and idcentro_contatto=@idcentrocontatto";
                // Both inclusive date bounds are added together whenever either dataDal or dataAl
                // is non-empty.
                if(dataDal!="" || dataAl!="")
                {
                    query += " and datadoc>=@dataDal";
                    query += " and datadoc<=@dataAl";
                }
                if(idstato!="")
                    query += " and stato_pratiche=@idstato";
                // Equals is called on misuratore, so it must not be null.
                if(!misuratore.Equals(""))
                    query += " and misuratore=@misuratore";
                // The detail join gives one row per line; grouping by a.id and a.idcentro brings
                // the result back to one row per document.
                query += " group by a.id,a.idcentro order by id " + ordine;
                query += ") as pippo left join puntivendita as p on (pippo.idcentro_altropdv=p.carscarkey)";
                MySqlDataAdapter da = new MySqlDataAdapter(query, myconn);
                // Every parameter is added whether or not its clause was appended to the query.
                da.SelectCommand.Parameters.AddWithValue("@imei", imei);
                da.SelectCommand.Parameters.AddWithValue("@sim", sim);
                // The % on both sides lets LIKE match anywhere in the value, so telefono 333 finds
                // any number that contains 333.
                da.SelectCommand.Parameters.AddWithValue("@telefono", "%" + telefono + "%");
                da.SelectCommand.Parameters.AddWithValue("@nfatt_ds_pda", "%" + nfatt_ds_pda + "%");
                da.SelectCommand.Parameters.AddWithValue("@cliente", "%" + cliente + "%");
                da.SelectCommand.Parameters.AddWithValue("@descrArt", "%" + descrArt + "%");
                da.SelectCommand.Parameters.AddWithValue("@idcontatto", idcontatto);
                da.SelectCommand.Parameters.AddWithValue("@idcentrocontatto", idcentrocontatto);
                da.SelectCommand.Parameters.AddWithValue("@dataDal", dataDal);
                da.SelectCommand.Parameters.AddWithValue("@dataAl", dataAl);
                da.SelectCommand.Parameters.AddWithValue("@idstato", idstato);
                da.SelectCommand.Parameters.AddWithValue("@misuratore", misuratore);
                matabella.Locale = CultureInfo.InvariantCulture;
                da.Fill(matabella);
                // The connection is closed before the in-memory rewrite; the steps below work only
                // on the filled table.
                myconn.Close();
                //facciamo un replace dei metodi di pagamente che hanno all'intero degli spazi
                DataRow[] spazio;
                // The query upper-cases Pagamento so these literals match. DINERS, MASTER, VISA
                // and any name containing AMERICA become CARTA CREDITO. A name containing ALTRO
                // becomes "ALTRO - " plus altro_pagamento, so ALTRO PAGAMENTO with altro_pagamento
                // "buono" becomes "ALTRO - buono".
                spazio = matabella.Select("pagamento='DINERS' or pagamento='MASTER' or pagamento='VISA' or pagamento like '%AMERICA%' or pagamento like '%ALTRO%'");
                foreach(DataRow myrow in spazio)
                {
                    string altroPag = myrow["pagamento"]?.ToString() ?? "";
                    if (altroPag.Contains("ALTRO"))
                        myrow["pagamento"] = "ALTRO - "+ myrow["altro_pagamento"]?.ToString();                                  
                    else
                        myrow["pagamento"] = "CARTA CREDITO";
                }
                // Same rewrite for the second payment, except that the altro_pagamento text is
                // upper-cased here, giving "ALTRO - BUONO".
                spazio = matabella.Select("pagamento2='DINERS' or pagamento2='MASTER' or pagamento2='VISA' or pagamento2 like '%AMERICA%' or pagamento2 like '%ALTRO%'");
                foreach (DataRow myrow in spazio)
                {
                    string altro_Pag = myrow["pagamento2"]?.ToString() ?? "";
                    if (altro_Pag.Contains("ALTRO"))
                        myrow["pagamento2"] = "ALTRO - "+ myrow["altro_pagamento"].ToString().ToUpper();
                    else
                        myrow["pagamento2"] = "CARTA CREDITO";
                   
                }
                da.Dispose();
            }
            catch (Exception ex)
            {
                myconn.Close();
                throw ex; 
            }
            return matabella;
        }

        /// <summary>
        /// Returns, for one shop given by name and one day, the receipt lines (scontrino='SI') of
        /// non-cancelled sales whose article family equals reparto. Each row is one detail line
        /// with its total.
        /// </summary>
        public DataTable get_dettaglio_vendite_scontr_reparto_giorno(string data,string centro,string reparto)
        {
            DataTable matabella = new DataTable();
            try
            {
                daticentri mydaticentri = new daticentri(elenco_negozi);
                mydaticentri.caricaMagazzinoBynome(centro);
                // Date text containing a slash is parsed in the current culture and turned into
                // yyyyMMdd; any other text is passed to the query unchanged.
                if (data.Contains("/"))
                    data = Convert.ToDateTime(data).ToString("yyyyMMdd");
                MySqlConnection myconn = new Connessione().connect_shop(mydaticentri.ip, mydaticentri.nomedb);
                // Grouping by codiceordine, idcentro and id_riga makes each sum cover a single
                // line, so qta 2, prezzo 10 and sconto 3 give a totale of 17. Here sconto is the
                // discount for the whole line, not per unit.
                string query = "select dettagli.numerodoc,dettagli.codice as codice,a.Descrizione,dettagli.qta,dettagli.prezzo,dettagli.sconto, sum((qta*dettagli.prezzo)-sconto) as totale,dettagli.codice_iva as iva_vendita,a.famiglia as reparto  from ";
                query += " (select d.*,c.datadoc,c.numerodoc from dettagli_carscar as d join carscar as c on (d.CodiceOrdine=c.id) and (d.idCentro=c.idcentro)  where documento='CO' and datadoc>=@data and datadoc<=@data and annullato='NO' and scontrino='SI') ";
                query +=" as dettagli join articolo as a on dettagli.codice=a.codice where a.famiglia=@reparto GROUP BY codiceordine,idcentro,id_riga";
                MySqlDataAdapter da = new MySqlDataAdapter(query, myconn);
                da.SelectCommand.Parameters.AddWithValue("@data", data);
                da.SelectCommand.Parameters.AddWithValue("@reparto", reparto);
                da.Fill(matabella);
                myconn.Close();
            }
            catch (Exception ex)
            {

            }
            return matabella;

        }


            /// <summary>
            /// Sums detail lines of non-cancelled sales (CO) between datada and dataa, both
            /// inclusive, leaving out lines with an empty codice_iva. Results are grouped per day
            /// and VAT code, or per day and merchandise group (famiglia). datadoc2 and data_corr
            /// repeat the day as yyyyMMdd and dd/MM/yyyy text.
            /// </summary>
            public DataTable get_vendite_giorno_dett_scontr(string datada,string dataa,daticentri centro,bool scontrino,bool raggruppa_per_gruppo,bool raggruppa_gruppoeiva)
        {
            DataTable matabella = new DataTable();
            ArrayList myarr = new ArrayList();
            string mydb = centro.nomedb;
            string ip = centro.ip;
            string nomemag = centro.magazzino;
            int codicem = centro.codice;
            MySqlConnection myconn = new Connessione().connect_shop(ip, mydb);
            try
            {
                string query = "";
                // The left joins to salvadanai_vendite and tabella_salvadanai add columns the
                // outer select does not return. The inner group by codiceordine, idcentro and
                // id_riga keeps one row per line even when several salvadanai rows match, so no
                // line is counted twice.
                query = " select datadoc,convert(concat(DATE_FORMAT(datadoc,'%Y%m%d'),''),char) as datadoc2,convert(concat(DATE_FORMAT(datadoc,'%d/%m/%Y'),''),char) as data_corr, sum((qta*prezzo)-sconto) as totale,sum(sconto) as sconti,dettagli.codice_iva as iva,artservizio,dettagli.iva as aliquota,dettagli.gruppo_merc from (select artservizio,dettagli.*,t.valore as segno_salvadanaio,t.galrotro from (select * from (select dettagli.*,a.artservizio,a.scontrino as scontr_articolo,dettagli.codice_iva as";
                query+= " iva_vendita,a.famiglia as gruppo_merc  from (select d.*,c.datadoc from dettagli_carscar as d join carscar as c on (d.CodiceOrdine=c.id) and (d.idCentro=c.idcentro)  where documento='CO' and datadoc>=@datada and datadoc<=@dataa and annullato='NO' and codice_iva<>'') as dettagli";
                query += " join articolo as a on dettagli.codice=a.codice) as dettagli left join salvadanai_vendite as s on dettagli.codiceordine=s.codiceordine and dettagli.idcentro=s.idcentro and dettagli.id_riga=s.id_riga group by dettagli.codiceordine,dettagli.idcentro,dettagli.id_riga)";
                query += " as dettagli left join tabella_salvadanai as t on dettagli.id_salvadanaio=t.id) as dettagli  where";
                // true keeps lines printed on a receipt. false keeps lines that are off-receipt,
                // whose article is not receipt-flagged and is not a service (artservizio=0).
                if (scontrino) {
                    query += " scontrino='SI' ";
                } else {
                    query +=" (scontrino='NO' and scontr_articolo='NO' and artservizio=0 )";
                }
               
                // raggruppa_gruppoeiva matters only when grouping by group; with both flags true
                // the grouping is datadoc, gruppo_merc, iva_vendita.
                if (!raggruppa_per_gruppo) query += " GROUP BY datadoc,iva_vendita "; else 
                {
                    query += " GROUP BY datadoc,gruppo_merc ";
                    if (raggruppa_gruppoeiva)
                        query+=",iva_vendita";
                }

                MySqlDataAdapter da = new MySqlDataAdapter(query, myconn);
                da.SelectCommand.Parameters.AddWithValue("@datada", datada);
                da.SelectCommand.Parameters.AddWithValue("@dataa", dataa);
                matabella.Locale = CultureInfo.InvariantCulture;
                da.Fill(matabella);
                da.Dispose();
                myconn.Close();
            }
            catch (Exception ex)
            {
                myconn.Close();
                throw ex;
            }
            return matabella;
        }



        /// <summary>
        /// Single-day version of the totals above, with sums rounded to two decimals. Here articolo
        /// is left-joined and empty VAT codes are not excluded. isrt widens the set to include
        /// cancelled sales that carry a fiscal cancellation (fiscale_annullato&gt;0).
        /// </summary>
        public DataTable get_vendite_giorno_dett_scontr(string data, daticentri centro, bool scontrino, bool raggruppa_per_gruppo, bool raggruppa_gruppoeiva,Boolean isrt)
        {
            DataTable matabella = new DataTable();
            ArrayList myarr = new ArrayList();
            string mydb = centro.nomedb;
            string ip = centro.ip;
            string nomemag = centro.magazzino;
            int codicem = centro.codice;
            MySqlConnection myconn = new Connessione().connect_shop(ip, mydb);
            try
            {
                string query = "";
                query = " select datadoc,round(sum((qta*prezzo)-sconto),2) as totale,round(sum(sconto),2) as sconti,dettagli.codice_iva as iva,artservizio,dettagli.iva as aliquota,dettagli.gruppo_merc from (select artservizio,dettagli.*,t.valore as segno_salvadanaio,t.galrotro from (select * from (select dettagli.*,a.artservizio,a.scontrino as scontr_articolo,dettagli.codice_iva as";
                query += " iva_vendita,a.famiglia as gruppo_merc  from (select d.*,c.datadoc from dettagli_carscar as d join carscar as c on (d.CodiceOrdine=c.id) and (d.idCentro=c.idcentro)  where documento='CO' and datadoc>=@data and datadoc<=@data";
                if(isrt)
                    query +=" and (annullato='NO' or (annullato='SI' and fiscale_annullato>0))";
                else
                    query +=" and  annullato='NO'";
                // data must be digits only, in yyyyMMdd form; otherwise Convert.ToInt32 throws and
                // the catch closes the connection before rethrowing. Days at or above this value
                // keep only lines from sales with fattura=0.
                if(Convert.ToInt32(data)>=20200101)
                    query+=" and fattura=0";
                query+=") as dettagli";
                query += " left join articolo as a on dettagli.codice=a.codice) as dettagli left join salvadanai_vendite as s on dettagli.codiceordine=s.codiceordine and dettagli.idcentro=s.idcentro and dettagli.id_riga=s.id_riga group by dettagli.codiceordine,dettagli.idcentro,dettagli.id_riga)";
                query += " as dettagli left join tabella_salvadanai as t on dettagli.id_salvadanaio=t.id) as dettagli  where";
                if (scontrino)
                {
                    query += " scontrino='SI' ";
                }
                else
                {
                    // Because articolo is a left join, a line whose code has no article has null
                    // scontr_articolo and artservizio. This branch therefore excludes it, while
                    // the scontrino='SI' branch can still include it.
                    query += " (scontrino='NO' and scontr_articolo='NO' and artservizio=0 )";
                }

                if (!raggruppa_per_gruppo) query += " GROUP BY datadoc,iva_vendita "; else
                {
                    query += " GROUP BY datadoc,gruppo_merc ";
                    if (raggruppa_gruppoeiva)
                        query += ",iva_vendita";
                }

                MySqlDataAdapter da = new MySqlDataAdapter(query, myconn);
                da.SelectCommand.Parameters.AddWithValue("@data", data);
                matabella.Locale = CultureInfo.InvariantCulture;
                da.Fill(matabella);
                da.Dispose();
                myconn.Close();
            }
            catch (Exception ex)
            {
                myconn.Close();
                throw ex;
            }
            return matabella;
        }


        /// <summary>
        /// Returns the number of non-cancelled sales on data that have at least one receipt line,
        /// or 0 when there are none.
        /// </summary>
        public int dammi_scontrini_fiscali(string data, daticentri centro)
        {
            int num_fisc = 0;
            string mydb = centro.nomedb;
            string ip = centro.ip;
            string nomemag = centro.magazzino;
            int codicem = centro.codice;
            MySqlConnection myconn = new Connessione().connect_shop(ip, mydb);
            // The detail join repeats a sale once per receipt line, and grouping by codiceordine
            // and idcentro reduces it to one row before counting. A sale with three receipt lines
            // therefore counts once.
            string query = "select count(*) as conta from (select c.* from carscar as c join dettagli_Carscar as d on (c.id=d.codiceordine) and (C.idcentro=d.idcentro) where d.scontrino='SI' and c.documento='CO' ";
            query += " and c.annullato='NO' and c.datadoc=@data  group by d.codiceordine,d.idcentro) as c";
          
            MySqlCommand cmd = myconn.CreateCommand();
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@data", data);
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // count(*) on the derived table gives a single row, with 0 when no sale qualifies,
                // so the loop reads exactly one value.
                num_fisc = Convert.IsDBNull(reader["conta"]) ? 0 : Convert.ToInt32(reader["conta"]);
            }
            reader.Close();
            myconn.Close();
            return num_fisc;
        }
        /* ---------------------------------------------
         ' metodo che restituisce i totali delle fatture di un negozio data la data
         '--------------------------------------------- */
        public DataTable get_fatture_giorno_(string data, daticentri centro,bool scontrino)
        {
            DataTable matabella = new DataTable();
            ArrayList myarr = new ArrayList();
            string mydb = centro.nomedb;
            string ip = centro.ip;
            string nomemag = centro.magazzino;
            int codicem = centro.codice;
            MySqlConnection myconn = new Connessione().connect_shop(ip, mydb);
            try
            {
                // Sums gross amount (prezzo*qta) and discount (sconto*qta) per article VAT code
                // over the lines of invoices (FC) dated data, then adds the aliquota from
                // tabella_iva. For example, qta 2 with sconto 1.5 adds 3 to the discount. The join
                // to tabella_iva is inner, so a VAT code with no entry there is dropped.
                string query = "select s.*,t.aliquota from (select sum(d.prezzo*d.qta) as prezzo,sum(sconto*d.qta) as sconto,a.iva as iva from dettagli_carscar as d join articolo as a on d.codice=a.codice where (codiceordine,idcentro) in (select id,idcentro from carscar where documento='FC' and datadoc=@data) group by iva ";
                query += " ) as s join tabella_iva as t on s.iva = t.codice";
                MySqlDataAdapter da = new MySqlDataAdapter(query, myconn);
                da.SelectCommand.Parameters.AddWithValue("@data", data);
                matabella.Locale = CultureInfo.InvariantCulture;
                da.Fill(matabella);
                myconn.Close();
              
                da.Dispose();
            }
            catch (Exception ex)
            {
                myconn.Close();
                throw ex;
            }
            return matabella;
        }

        /// <summary>
        /// Returns the idfc recorded in FC for sale idCO, or an empty string when that column is
        /// null.
        /// </summary>
        public string getIDfc_byidCO(string idCO, daticentri centro)
        {
            string idfc = "";
            string mydb = centro.nomedb;
            string ip = centro.ip;
            MySqlConnection myconn = new Connessione().connect_shop(ip, mydb);
            try
            {
                string query = "select idfc from FC where idCO=@idCO";

                MySqlCommand cmd = new MySqlCommand(query, myconn);
                cmd.Parameters.AddWithValue("@idCO", idCO);
                MySqlDataReader reader = cmd.ExecuteReader();
                // Read's result is not checked. If no row matches, the reader has no current row
                // and reading idfc throws; the catch then closes the connection and rethrows. If
                // several rows match, only the first one read is used.
                reader.Read();
                idfc = Convert.IsDBNull(reader["idfc"]) ? "" : Convert.ToString(reader["idfc"]);
                reader.Close();
                myconn.Close();

            }
            catch (Exception ex)
            {
                myconn.Close();
                throw ex;
            }
            return idfc;
        }

    }
}
