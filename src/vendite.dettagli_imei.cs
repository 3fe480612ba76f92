/*
 * Reads sale and document detail rows from MySQL into DataTables. The two detail methods run one
 * query on a connection the caller passes in, stacking joins so that sale lines with no matching
 * premium, state or group are still returned. The two IMEI methods read ip_server and
 * elenco_negozi from the class, open a connection to each store database listed there, and append
 * every store's rows to one table whose columns they define up front. Database NULLs are turned
 * into empty strings when rows are copied by hand, and every caught exception is rethrown to the
 * caller.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Globalization;
using VodaPcConnection;

namespace AlraLix
{
    public partial class vendite
    {
        /// <summary>
        /// restituisce il dettaglio ddi una vendita di un giorno
        /// </summary>
        public DataTable get_dett_Vendite_giorno(MySqlConnection connessione, String codiceordine, String idcentro)
        {
            DataTable dt_dettagli = new DataTable();
            System.Collections.ArrayList elenco_ordine = new System.Collections.ArrayList();
            try
            {
                //nella query se c'è un premio associato all'articolo venduto lo devo prendere qindi son fatte delle join
                String querydati = "SELECT pippo.*,tss.stato as stato_pratica FROM  (";
                // The inner query v joins each detail line of the order to its article, so a line
                // whose code has no row in articolo is dropped here; the RIGHT JOIN to
                // contributo_premio then keeps every v row and fills titolo only where both
                // id_sotto_premio and id_premio match a premium.
                querydati += " Select v.id_premio,v.id_sotto_premio,v.codice,v.descrizione,titolo,v.qta,v.prezzo,v.subtot,v.sconto,v.totale,v.imei,v.sim,v.ntelefono,v.fatturaDS,v.target,v.id_riga,v.note,v.scontrino,v.stato_pratiche,v.note_stato from  contributo_premio as cp RIGHT JOIN";
                querydati += " ( SELECT id_premio,id_sotto_premio,a.codice,a.descrizione,dc.qta,dc.prezzo,(dc.qta*dc.prezzo) as subtot,dc.sconto,dc.totale,dc.imei,dc.sim,dc.ntelefono,dc.fatturaDS,a.target,dc.id_riga,dc.note,dc.scontrino,dc.stato_pratiche,dc.note_stato from dettagli_carscar as dc";
                // Orders are keyed by the pair (codiceordine, idcentro), so both filters are
                // needed to pick one order; the outer LEFT JOIN swaps the stato_pratiche id for
                // the readable stato_pratica, which is NULL when no state row matches.
                querydati += " JOIN articolo as a on dc.codice=a.codice where codiceordine=@codiceordine and idcentro=@idcentro ) as v on  (v.id_sotto_premio=cp.id) and (v.id_premio=cp.id_premio)) as pippo LEFT JOIN target_stati_servizi AS tss on tss.id=pippo.stato_pratiche";

                // The caller owns the connection: Fill opens it if it is closed and closes it
                // again afterwards, but an already open connection stays open.
                MySqlDataAdapter da_dettagli = new MySqlDataAdapter(querydati, connessione);
                da_dettagli.SelectCommand.Parameters.AddWithValue("@codiceordine", codiceordine);
                da_dettagli.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
                // The invariant locale makes the table's string comparisons, sorting and filter
                // expressions independent of the machine's culture.
                dt_dettagli.Locale = CultureInfo.InvariantCulture;
                da_dettagli.Fill(dt_dettagli);
                da_dettagli.Dispose();
            }
            catch (Exception err) { throw err; }
            finally
            {
            }
            return dt_dettagli;
        }
        //inziale carica tutto 
        public DataTable get_tutti_dett_Vendite_giorno(MySqlConnection connessione, String dal,String al, Boolean descrizione_scontrino)
        {
            // Loads the detail lines of every CO, RC and FC document from all centres, optionally
            // bounded by date; dal and al must not be null, and an empty string leaves that side
            // of the range open.
            DataTable dt_dettagli = new DataTable();
            System.Collections.ArrayList elenco_ordine = new System.Collections.ArrayList();
           
            try
            {
                //nella query se c'è un premio associato all'articolo venduto lo devo prendere qindi son fatte delle join
                String querydati = "select ifnull(paystore_idlog,0) as paystore,pippo.*,a.documenti from (select pippo.*,g.gruppo from (SELECT pippo.*,tss.stato as stato_pratica FROM  (";
                // The flag only changes how Descrizione is built; the selected columns are the
                // same in both branches, so the result table has the same shape either way.
                if (descrizione_scontrino)
                {
                    querydati += " Select v.idcentro_contatto,v.idcontatto,v.codiceordine,v.idcentro,v.id_premio,v.id_sotto_premio,v.codice,v.descrizione,titolo,idgruppo,v.qta,v.prezzo,v.subtot,v.sconto,v.totale,v.imei,v.sim,v.ntelefono,v.fatturaDS,v.target,v.id_riga,v.note,v.scontrino,v.stato_pratiche,v.note_stato,v.stato_target_pratica,v.data_attivazione_servizio,v.paystore_idlog,v.clientepda from  contributo_premio as cp RIGHT JOIN";
                    // Receipt mode prefers the description typed on the line (dc.desc_articolo)
                    // and falls back to the catalogue description only when the line has none.
                    querydati += " ( SELECT idcentro_contatto,idcontatto,codiceordine,idcentro,id_premio,id_sotto_premio,a.codice,IFNULL(dc.desc_articolo, a.descrizione) as Descrizione,dc.qta,dc.prezzo,(dc.qta*dc.prezzo) as subtot,dc.sconto,dc.totale,dc.imei,dc.sim,dc.ntelefono,dc.fatturaDS,a.target,dc.id_riga,dc.note,dc.scontrino,dc.stato_pratiche,dc.note_stato,dc.stato_target_pratica,dc.data_attivazione_servizio,dc.paystore_idlog,dc.clientepda from (select d.*,c.idcontatto,c.idcentro_contatto from ";
                }else
                {
                    querydati += " Select v.idcentro_contatto,v.idcontatto,v.codiceordine,v.idcentro,v.id_premio,v.id_sotto_premio,v.codice,v.descrizione,titolo,idgruppo,v.qta,v.prezzo,v.subtot,v.sconto,v.totale,v.imei,v.sim,v.ntelefono,v.fatturaDS,v.target,v.id_riga,v.note,v.scontrino,v.stato_pratiche,v.note_stato,v.stato_target_pratica,v.data_attivazione_servizio,v.paystore_idlog,v.clientepda from  contributo_premio as cp RIGHT JOIN";
                    // Catalogue mode: for a code containing "generic", catalogue text "Accessorio"
                    // and line text "Cover" give "Accessorio (Cover)"; in MySQL, CONCAT returns
                    // NULL if the line text is NULL. Other codes use the catalogue text and fall
                    // back to the line text.
                    querydati += " ( SELECT idcentro_contatto,idcontatto,codiceordine,idcentro,id_premio,id_sotto_premio,a.codice,if(a.codice like '%generic%',CONCAT(a.descrizione,' (',dc.desc_articolo,')'),IFNULL(a.descrizione,dc.desc_articolo)) as Descrizione,dc.qta,dc.prezzo,(dc.qta*dc.prezzo) as subtot,dc.sconto,dc.totale,dc.imei,dc.sim,dc.ntelefono,dc.fatturaDS,a.target,dc.id_riga,dc.note,dc.scontrino,dc.stato_pratiche,dc.note_stato,dc.stato_target_pratica,dc.data_attivazione_servizio,dc.paystore_idlog,dc.clientepda from (select d.*,c.idcontatto,c.idcentro_contatto from ";
                }
                // The innermost query chooses the documents. It takes only the document header
                // keys and contact ids, so the date filter runs on carscar before any detail join.
                querydati += " (select idcontatto,idcentro_contatto,id,idCentro from carscar where (Documento='CO' OR Documento='RC' OR Documento='FC') ";
                // The date clauses are added only for non-empty bounds, and the parameters at the
                // end are bound under the same conditions, so every placeholder in the text has a
                // value.
                if (!dal.Equals(""))
                {
                    querydati += " and datadoc>=@dal";
                }
                if (!al.Equals(""))
                {
                    querydati += " and datadoc<=@al";
                }
                // Details join their header on both the document id and the centre, because ids
                // repeat across centres.
                querydati += ") as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) ";
                // Unlike the single-order query, articolo is LEFT joined here, so a line whose
                // code is missing from the catalogue is still returned, with NULL catalogue
                // fields.
                querydati += ") as dc LEFT JOIN articolo as a on dc.codice=a.codice  ) as v on  (v.id_sotto_premio=cp.id) and (v.id_premio=cp.id_premio)) as pippo LEFT JOIN target_stati_servizi AS tss on tss.id=pippo.stato_pratiche";
                // Only articoli_premi rows with documenti=1 are joined, so documenti is 1 for
                // lines whose sub-premium is flagged and NULL otherwise.
                querydati += ") as pippo left join gruppi_target as g on pippo.idgruppo=g.id) as pippo left join (select * from articoli_premi where documenti=1) as a on pippo.id_sotto_premio=a.id_contributo";
                MySqlDataAdapter da_dettagli = new MySqlDataAdapter(querydati, connessione);
                if (!dal.Equals(""))
                {
                    // Surrounding whitespace is removed first, then any single or double quotes at
                    // the ends, so an input of "'abc'" is bound as abc.
                    da_dettagli.SelectCommand.Parameters.AddWithValue("@dal", dal.Trim().Trim('\'', '"'));
                }
                if (!al.Equals(""))
                {
                    da_dettagli.SelectCommand.Parameters.AddWithValue("@al", al.Trim().Trim('\'', '"'));
                }
                dt_dettagli.Locale = CultureInfo.InvariantCulture;
                da_dettagli.Fill(dt_dettagli);
                da_dettagli.Dispose();
            }
            catch (Exception err) { throw err; }
            finally
            {
            }
            return dt_dettagli;
        }

        /// <summary>
        /// cerca le vendite di un centro filtrando per le condizioni passate e per quelle dei centri db aperti sul pc.
        /// </summary>
        public DataTable getImei_vendite(String codice, String imei, String sim, String fatt, String tel, String dal, String al, String cf, String nome, String cognome)
        {
            // The connection variable is reassigned for each store, and the finally block closes
            // whichever connection it holds last.
            MySqlConnection connessioneDB = null;
            DataTable dt = new DataTable();
            try
            {
                // The columns are declared by hand because rows are copied one field at a time
                // from a reader. data_movimento and tipo_movimento are not set in this method, so
                // they stay DBNull.
                dt.Columns.Add("data_movimento");
                dt.Columns.Add("tipo_movimento");
                dt.Columns.Add("ID");
                dt.Columns.Add("documento");
                dt.Columns.Add("puntovendita");
                dt.Columns.Add("datadoc", typeof(DateTime));
                dt.Columns.Add("ora");
                dt.Columns.Add("operatore");
                dt.Columns.Add("codice");
                dt.Columns.Add("descrizione");
                dt.Columns.Add("imei");
                dt.Columns.Add("sim");
                dt.Columns.Add("fatturads");
                dt.Columns.Add("ntelefono");
                dt.Columns.Add("idcentro");
                dt.Columns.Add("nome");
                dt.Columns.Add("cognome");
                dt.Columns.Add("cf");
                dt.Columns.Add("idcontatto");
                dt.Columns.Add("idcentro_contatto");
                //connessione al master;
              connessioneDB = new Connessione().connect_master(ip_server);
                //ciclo le connessioni db dei negozi;
                DataTable dtElencoNegozi = elenco_negozi;
                // Each row of elenco_negozi must provide iplocal and nomedb. Rows from every store
                // go into the same dt, so the result is the union across stores, in the order of
                // the store list.
                for (int r = 0; r < dtElencoNegozi.Rows.Count; r++)
                {
                    DataTable dt_ritorno = new DataTable();
                   connessioneDB = new Connessione().connect_shop(dtElencoNegozi.Rows[r]["iplocal"].ToString(),dtElencoNegozi.Rows[r]["nomedb"].ToString());

                    //query effettiva:
                    String sqlQuery = "select * from (Select c.idcentro,c.id,Magazzino,datadoc,ora,d.operatore,codice,descrizione,imei,sim,fatturads,ntelefono,documento,idcontatto,idcentro_contatto from carscar as c join (select dc.idCentro,dc.codiceordine,dc.operatore,a.codice,a.descrizione,dc.imei,dc.sim,dc.fatturads,dc.ntelefono from dettagli_carscar as dc join  articolo as a on dc.codice=a.codice where 1=1 ";
                    // When no line-level filter is given, the search is limited to lines that have
                    // at least one identifier (IMEI, SIM, invoice or phone) set, so ordinary goods
                    // without serials are left out.
                    if (imei.Equals("") && sim.Equals("") && fatt.Equals("") && tel.Equals("") && codice.Equals(""))
                    {
                        sqlQuery += " and (dc.imei<>'' or dc.sim<>'' or dc.fatturads<>'' or dc.ntelefono<>'')";
                    }
                    else
                    {
                        // Code, IMEI and SIM must match exactly, while invoice and phone match as
                        // substrings through the % wrapping added when their parameters are bound.
                        if (!codice.Equals("")) sqlQuery += " and dc.codice=@codice";
                        if (!imei.Equals("")) sqlQuery += " and dc.imei=@imei";
                        if (!sim.Equals("")) sqlQuery += " and dc.sim=@sim";
                        if (!fatt.Equals("")) sqlQuery += " and dc.fatturads like @fatt";
                        if (!tel.Equals("")) sqlQuery += " and dc.ntelefono like @tel";
                    }
                    // Only CO documents that are not cancelled (annullato='NO') are returned.
                    sqlQuery += ") as d on (d.codiceordine,d.idcentro)=(c.id,c.idcentro) where documento='CO' and annullato='NO'";
                    // The date range is applied only when both bounds are given; a single bound is
                    // ignored.
                    if (!dal.Equals("") && !al.Equals("")) sqlQuery += " and datadoc>=@dal and datadoc<=@al";
                    // The contacts table is named with its database (npuntocassa), so it is read
                    // from that schema whichever store database the connection points to; the LEFT
                    // JOIN keeps sales with no contact.
                    sqlQuery += ") as b LEFT JOIN npuntocassa.contatti as ncs on b.idcontatto=ncs.id and b.idcentro_contatto=ncs.idcentro";
                    // The contact filters sit in a WHERE after the LEFT JOIN, so as soon as one is
                    // given, sales without a matching contact drop out.
                    if (!cf.Equals("") || !nome.Equals("") || !cognome.Equals("")) sqlQuery+= " WHERE 1=1";
                    if (!cf.Equals("")) sqlQuery += " and  ncs.cf = @cf";
                    if (!nome.Equals("")) sqlQuery += " and  ncs.nome like @nome";
                    if (!cognome.Equals("")) sqlQuery += " and  ncs.cognome like @cognome";

                    MySqlCommand cmd = null;

                    cmd = new MySqlCommand(sqlQuery, connessioneDB);
                    // All ten parameters are bound on every run, even those whose placeholders
                    // were not added to the query text.
                    cmd.Parameters.AddWithValue("@codice", codice);
                    cmd.Parameters.AddWithValue("@imei", imei);
                    cmd.Parameters.AddWithValue("@sim", sim);
                    // A search text of 123 becomes %123%, which matches any invoice number
                    // containing 123.
                    cmd.Parameters.AddWithValue("@fatt", "%" + fatt + "%");
                    cmd.Parameters.AddWithValue("@tel", "%" + tel + "%");
                    cmd.Parameters.AddWithValue("@dal", dal);
                    cmd.Parameters.AddWithValue("@al", al);
                    cmd.Parameters.AddWithValue("@cf", cf);
                    cmd.Parameters.AddWithValue("@nome", "%" + nome + "%");
                    cmd.Parameters.AddWithValue("@cognome", "%" + cognome + "%");
                    MySqlDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        DataRow dr = dt.NewRow();
                        // The column was declared as ID; DataRow lookup falls back to a
                        // case-insensitive match, so "id" finds it.
                        dr["id"] = (Convert.IsDBNull(rd["id"])) ? "" : Convert.ToString(rd["id"]);
                        dr["idcentro"] = (Convert.IsDBNull(rd["idcentro"])) ? "" : Convert.ToString(rd["idcentro"]);
                        dr["documento"] = (Convert.IsDBNull(rd["documento"])) ? "" : Convert.ToString(rd["documento"]);
                        // The store's Magazzino field is shown as puntovendita.
                        dr["puntovendita"] = (Convert.IsDBNull(rd["Magazzino"])) ? "" : Convert.ToString(rd["Magazzino"]);

                        // The date is formatted as day/month/year text and then stored in the
                        // DateTime-typed datadoc column, which converts the value when it is
                        // stored.
                        string datadoc = (Convert.IsDBNull(rd["datadoc"])) ? "" : Convert.ToDateTime(rd["datadoc"]).ToString("dd/MM/yyyy");
                        dr["datadoc"] = datadoc;

                        dr["ora"] = (Convert.IsDBNull(rd["ora"])) ? "" : Convert.ToString(rd["ora"]);
                        dr["operatore"] = (Convert.IsDBNull(rd["operatore"])) ? "" : Convert.ToString(rd["operatore"]);
                        dr["codice"] = (Convert.IsDBNull(rd["codice"])) ? "" : Convert.ToString(rd["codice"]);
                        dr["descrizione"] = (Convert.IsDBNull(rd["descrizione"])) ? "" : Convert.ToString(rd["descrizione"]);
                        dr["imei"] = (Convert.IsDBNull(rd["imei"])) ? "" : Convert.ToString(rd["imei"]);
                        dr["sim"] = (Convert.IsDBNull(rd["sim"])) ? "" : Convert.ToString(rd["sim"]);
                        dr["fatturads"] = (Convert.IsDBNull(rd["fatturads"])) ? "" : Convert.ToString(rd["fatturads"]);
                        dr["ntelefono"] = (Convert.IsDBNull(rd["ntelefono"])) ? "" : Convert.ToString(rd["ntelefono"]);
                        dr["nome"] = (Convert.IsDBNull(rd["nome"])) ? "" : Convert.ToString(rd["nome"]);
                        dr["cognome"] = (Convert.IsDBNull(rd["cognome"])) ? "" : Convert.ToString(rd["cognome"]);
                        dr["cf"] = (Convert.IsDBNull(rd["cf"])) ? "" : Convert.ToString(rd["cf"]);

                        dr["idcontatto"] = (Convert.IsDBNull(rd["idcontatto"])) ? "" : Convert.ToString(rd["idcontatto"]);
                        dr["idcentro_contatto"] = (Convert.IsDBNull(rd["idcentro_contatto"])) ? "" : Convert.ToString(rd["idcentro_contatto"]);

                        dt.Rows.Add(dr);
                    }
                    // The reader must be closed before the next loop pass opens a new connection
                    // and reader.
                    rd.Close();
                }
            }
            catch (Exception err) { throw err; }
            finally
            {
                connessioneDB.Close();
            }
            return dt;
        }

        /// <summary>
        /// Builds the movement history of one IMEI from every store: first the documents it was
        /// loaded or moved on, then the sale lines for it that were returned or reversed.
        /// </summary>
        public DataTable getImei_documenti(String imei, String dal, String al)
        {
            MySqlConnection connessioneDB = null;
            DataTable dt = new DataTable();
            try
            {
                // data_movimento is typed DateTime for sorting, and data_movimento_numerica holds
                // the same instant as a count of ticks stored as text.
                dt.Columns.Add("data_movimento", typeof(DateTime));
                dt.Columns.Add("data_movimento_numerica");
                dt.Columns.Add("tipo_movimento");
                dt.Columns.Add("ID");
                dt.Columns.Add("documento");
                dt.Columns.Add("puntovendita");
                dt.Columns.Add("datadoc", typeof(DateTime));
                dt.Columns.Add("ora");
                dt.Columns.Add("operatore");
                dt.Columns.Add("codice");
                dt.Columns.Add("descrizione");
                dt.Columns.Add("imei");
                dt.Columns.Add("sim");
                dt.Columns.Add("fatturads");
                dt.Columns.Add("ntelefono");
                dt.Columns.Add("idcentro");
                dt.Columns.Add("nome");
                dt.Columns.Add("cognome");
                dt.Columns.Add("cf");
                dt.Columns.Add("idcontatto");
                dt.Columns.Add("idcentro_contatto");
                //connessione al master;
                connessioneDB = new Connessione().connect_master(ip_server);
                //ciclo le connessioni db dei negozi;
                DataTable dtElencoNegozi = elenco_negozi;
                for (int r = 0; r < dtElencoNegozi.Rows.Count; r++)
                {
                    DataTable dt_ritorno = new DataTable();
                    connessioneDB = new Connessione().connect_shop(dtElencoNegozi.Rows[r]["iplocal"].ToString(), dtElencoNegozi.Rows[r]["nomedb"].ToString());

                    //query effettiva:
                    String sqlQuery = "select * from (select doc.*,t.esistenza from (select pippo.*,a.Descrizione from (";
                    // documento is rebuilt as the type, " N°" and the number, and the bare type is
                    // kept as doc for the join to tipo_movimenti.
                    sqlQuery += " select c.idcontatto,c.idcentro_contatto,c.idcentro,c.data_movimento,c.documento as doc,c.id,c.annullato,d.reso,Magazzino,datadoc,ora,c.operatore,codice,imei,sim,fatturads,ntelefono,CONCAT(documento,\" N°\",numerodoc) as documento,c_ragionesociale as ragsoc from carscar as c ";
                    // Putting qta>0 in the join condition keeps only lines with a positive
                    // quantity; returns and reversals are fetched by the second query.
                    sqlQuery += " join dettagli_carscar as d on (d.CodiceOrdine=c.id) and (d.idCentro=c.idcentro) and qta>0 where 1=1 ";
                    if (!dal.Equals("") && !al.Equals("")) sqlQuery += " and datadoc>=@dal and datadoc<=@al";
                    // A document line matches when its (code, document id, centre) triple is
                    // listed in imei_caricati for this IMEI, either as the loading document or as
                    // a later document.
                    sqlQuery = sqlQuery + " and (codice,id,c.idcentro) in (select codice,id_doc_carico,idcentro_carico from imei_caricati where imei=@imei) or (codice,id,c.idcentro) in (select codice,id_doc,idcentro from imei_caricati where imei=@imei)";
                    // Cancelled documents and returned lines are removed, the result is grouped by
                    // document id, and the join to tipo_movimenti supplies esistenza, which
                    // becomes tipo_movimento.
                    sqlQuery += " ) as pippo join articolo as a on a.Codice=pippo.codice where annullato='NO' and reso='NO' group by id) as doc join tipo_movimenti as t on doc.doc=t.codice)";
                    sqlQuery += " as c left join npuntocassa.contatti as ct on c.idcontatto=ct.id and c.idcentro_Contatto=ct.idcentro";
                    MySqlCommand cmd = null;

                    cmd = new MySqlCommand(sqlQuery, connessioneDB);
                    cmd.Parameters.AddWithValue("@dal", dal);
                    cmd.Parameters.AddWithValue("@al", al);
                    cmd.Parameters.AddWithValue("@imei", imei);
                    MySqlDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        DataRow dr = dt.NewRow();
                        try
                        {
                            // Convert.ToDateTime throws on DBNull or on text it cannot parse; the
                            // catch then stores the raw text, or an empty string for NULL.
                            dr["data_movimento"] = Convert.ToDateTime(rd["data_movimento"]);
                        }
                        catch (Exception err)
                        {
                            dr["data_movimento"] = (Convert.IsDBNull(rd["data_movimento"])) ? "" : Convert.ToString(rd["data_movimento"]);
                        }
                        // A NULL date gives an empty string here. Any other value is converted
                        // again, and its Ticks are written as text.
                        dr["data_movimento_numerica"] = (Convert.IsDBNull(rd["data_movimento"])) ? "" : Convert.ToDateTime(rd["data_movimento"]).Ticks.ToString();

                        // The movement direction comes from the document type's esistenza in
                        // tipo_movimenti, not from the quantity.
                        dr["tipo_movimento"] = (Convert.IsDBNull(rd["esistenza"])) ? "" : Convert.ToString(rd["esistenza"]);

                        dr["id"] = (Convert.IsDBNull(rd["id"])) ? "" : Convert.ToString(rd["id"]);
                        dr["idcentro"] = (Convert.IsDBNull(rd["idcentro"])) ? "" : Convert.ToString(rd["idcentro"]);

                        string datadoc = "";
                        try
                        {
                            // datadoc keeps the day/month/year text for the document label below,
                            // and the column gets the DateTime value itself.
                            datadoc = (Convert.IsDBNull(rd["datadoc"])) ? "" : Convert.ToDateTime(rd["datadoc"]).ToString("dd/MM/yyyy");
                            dr["datadoc"] = Convert.ToDateTime(rd["datadoc"]);
                        }
                        catch (Exception err)
                        {
                            datadoc = (Convert.IsDBNull(rd["datadoc"])) ? "" : Convert.ToDateTime(rd["datadoc"]).ToString("dd/MM/yyyy");
                            dr["datadoc"] = datadoc;
                        }
                        // The ternary covers the whole concatenation, so a NULL document gives an
                        // empty label. Otherwise the label is the document text, " del ", the date
                        // text and a space; the company name (ragsoc) follows on a new line.
                        string documento = (Convert.IsDBNull(rd["documento"])) ? "" : Convert.ToString(rd["documento"]) + " del " + datadoc + " ";
                        string regsoc = (Convert.IsDBNull(rd["ragsoc"])) ? "" : Convert.ToString(rd["ragsoc"]);
                        dr["documento"] = documento+Environment.NewLine+regsoc;
                        dr["puntovendita"] = (Convert.IsDBNull(rd["Magazzino"])) ? "" : Convert.ToString(rd["Magazzino"]);

                        dr["ora"] = (Convert.IsDBNull(rd["ora"])) ? "" : Convert.ToString(rd["ora"]);
                        dr["operatore"] = (Convert.IsDBNull(rd["operatore"])) ? "" : Convert.ToString(rd["operatore"]);
                        dr["codice"] = (Convert.IsDBNull(rd["codice"])) ? "" : Convert.ToString(rd["codice"]);
                        dr["descrizione"] = (Convert.IsDBNull(rd["descrizione"])) ? "" : Convert.ToString(rd["descrizione"]);
                        dr["imei"] = (Convert.IsDBNull(rd["imei"])) ? "" : Convert.ToString(rd["imei"]);
                        dr["sim"] = (Convert.IsDBNull(rd["sim"])) ? "" : Convert.ToString(rd["sim"]);
                        dr["fatturads"] = (Convert.IsDBNull(rd["fatturads"])) ? "" : Convert.ToString(rd["fatturads"]);
                        dr["ntelefono"] = (Convert.IsDBNull(rd["ntelefono"])) ? "" : Convert.ToString(rd["ntelefono"]);

                        dr["nome"] = (Convert.IsDBNull(rd["nome"])) ? "" : Convert.ToString(rd["nome"]);
                        dr["cognome"] = (Convert.IsDBNull(rd["cognome"])) ? "" : Convert.ToString(rd["cognome"]);
                        dr["cf"] = (Convert.IsDBNull(rd["cf"])) ? "" : Convert.ToString(rd["cf"]);

                        dr["idcontatto"] = (Convert.IsDBNull(rd["idcontatto"])) ? "" : Convert.ToString(rd["idcontatto"]);
                        dr["idcentro_contatto"] = (Convert.IsDBNull(rd["idcentro_contatto"])) ? "" : Convert.ToString(rd["idcentro_contatto"]);
                        dt.Rows.Add(dr);
                    }
                    rd.Close();


                    //reso e storno
                    sqlQuery = "select c.*,ct.nome,ct.cognome,ct.cf,ct.id as idcontatto,ct.idcentro as idcentro_contatto from (select c.*,d.codice,d.desc_articolo,d.qta,d.imei,d.sim,d.fatturads,d.ntelefono from carscar as c join dettagli_carscar as d on (c.id = d.codiceordine) and(c.idcentro = d.idcentro) where d.imei=@imei and(d.reso = 'SI' or d.qta < 0) and c.documento = 'CO')";
                    sqlQuery += "  as c LEFT JOIN npuntocassa.contatti as ct on c.idcontatto = ct.id and c.idcentro_Contatto = ct.idcentro";
                    cmd = new MySqlCommand(sqlQuery, connessioneDB);
                    cmd.Parameters.AddWithValue("@imei", imei);
                    rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        DataRow dr = dt.NewRow();
                        dr["data_movimento"] = (Convert.IsDBNull(rd["data_movimento"])) ? "" : Convert.ToString(rd["data_movimento"]);
                        dr["data_movimento_numerica"] = (Convert.IsDBNull(rd["data_movimento"])) ? "" : Convert.ToDateTime(rd["data_movimento"]).Ticks.ToString();
                        // A NULL quantity makes Convert.ToInt32 throw, and the exception goes up
                        // to the caller.
                        int qta = Convert.ToInt32(rd["qta"]);

                        // A positive quantity here means a line marked reso='SI', shown as "-"
                        // with the sale number. A zero or negative quantity is shown as a "+" RC
                        // movement.
                        if (qta > 0)
                        {
                            dr["tipo_movimento"] = "-";
                            dr["documento"] = "CO  N° " + rd["numerodoc"];
                        }
                        else
                        {
                            dr["tipo_movimento"] = "+";
                            dr["documento"] = "RC";
                        }
                        dr["id"] = (Convert.IsDBNull(rd["id"])) ? "" : Convert.ToString(rd["id"]);
                        dr["idcentro"] = (Convert.IsDBNull(rd["idcentro"])) ? "" : Convert.ToString(rd["idcentro"]);
                        dr["puntovendita"] = (Convert.IsDBNull(rd["Magazzino"])) ? "" : Convert.ToString(rd["Magazzino"]);
                        string datadoc = (Convert.IsDBNull(rd["datadoc"])) ? "" : Convert.ToDateTime(rd["datadoc"]).ToString("dd/MM/yyyy");
                        dr["datadoc"] = datadoc;
                        dr["ora"] = (Convert.IsDBNull(rd["ora"])) ? "" : Convert.ToString(rd["ora"]); ;
                        dr["operatore"] = (Convert.IsDBNull(rd["operatore"])) ? "" : Convert.ToString(rd["operatore"]);
                        dr["codice"] = (Convert.IsDBNull(rd["codice"])) ? "" : Convert.ToString(rd["codice"]);
                        // The description comes from the text stored on the line (desc_articolo),
                        // because this query does not join articolo.
                        dr["descrizione"] = (Convert.IsDBNull(rd["desc_articolo"])) ? "" : Convert.ToString(rd["desc_articolo"]);
                        dr["imei"] = (Convert.IsDBNull(rd["imei"])) ? "" : Convert.ToString(rd["imei"]);
                        dr["sim"] = (Convert.IsDBNull(rd["sim"])) ? "" : Convert.ToString(rd["sim"]);
                        dr["fatturads"] = (Convert.IsDBNull(rd["fatturads"])) ? "" : Convert.ToString(rd["fatturads"]);
                        dr["ntelefono"] = (Convert.IsDBNull(rd["ntelefono"])) ? "" : Convert.ToString(rd["ntelefono"]);
                        dr["nome"] = (Convert.IsDBNull(rd["nome"])) ? "" : Convert.ToString(rd["nome"]);
                        dr["cognome"] = (Convert.IsDBNull(rd["cognome"])) ? "" : Convert.ToString(rd["cognome"]);
                        dr["cf"] = (Convert.IsDBNull(rd["cf"])) ? "" : Convert.ToString(rd["cf"]);
                        dr["idcontatto"] = (Convert.IsDBNull(rd["idcontatto"])) ? "" : Convert.ToString(rd["idcontatto"]);
                        dr["idcentro_contatto"] = (Convert.IsDBNull(rd["idcentro_contatto"])) ? "" : Convert.ToString(rd["idcentro_contatto"]);
                        dt.Rows.Add(dr);
                    }
                    rd.Close();
             
                    // Each store connection is closed at the end of its loop pass, after both
                    // readers on it have been closed.
                    connessioneDB.Close();
                }
            }
            catch (Exception err) { throw err; }
            finally
            {
            }
            return dt;
        }

    }
}
