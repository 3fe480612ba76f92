/*
 * Runs sales maintenance and reporting queries against the per-store MySQL databases listed in
 * elenco_negozi, plus a master database reached through ip_server. Most methods loop over stores,
 * open a shop connection with Connessione, query carscar (document headers) joined to
 * dettagli_carscar (lines) and articolo, and merge the results into DataTables. Methods that
 * change line data run each update on the shop connection and also pass the same SQL text to
 * DB_Utility.scriviInSql with the master connection and the store's ip_remoto.
 * aggiungi_servizi_collegati_vendite relies on inserisci_servizio_collegato, which recurses along
 * chains of linked contributo_premio rows.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.Common;
using System.Globalization;
using VodaPcConnection;

namespace AlraLix
{
    public partial class vendite
    {

        /// <summary>
        /// Builds one table of sale lines from CO documents that are not annullato, across either
        /// every store of the given azienda (empty idcentro) or just the store whose numcodice
        /// equals idcentro. Each store's rows are fetched with its own connection and merged into
        /// dtvendite, so columns come from the first non-empty result and later rows are appended.
        /// </summary>
        public DataTable movimenti_vendita_nonGestore_contoEconomico(string dal, string al, string azienda,string idcentro)
        {
            DataTable dtvendite = new DataTable();
            DataTable DtCentri = new DataTable();
            if (idcentro.Equals(""))
                DtCentri = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc(azienda, elenco_negozi);
            else
            {
                // With a specific store, the full list is loaded with an empty ragsoc and then
                // filtered in memory by numcodice; the quote doubling keeps the DataTable filter
                // expression well formed.
                DtCentri = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc("", elenco_negozi);
                // CopyToDataTable throws InvalidOperationException when no row matches, so an
                // unknown idcentro ends the method with an exception instead of an empty table.
                DtCentri = DtCentri.Select("numcodice='"+idcentro.Trim().Replace("'", "''")+"'").CopyToDataTable();
            }
            // Each store row supplies its own database name, local IP and display name; the name
            // is returned in every row through the @negozio column.
            for (int i = 0; i < DtCentri.Rows.Count; i++)
            {

                string dbname = DtCentri.Rows[i]["nomedb"].ToString();
                string ipshop = DtCentri.Rows[i]["iplocal"].ToString();
                string negozio = DtCentri.Rows[i]["nomecentro"].ToString();
                MySqlConnection connessione = new Connessione().connect_shop(ipshop, dbname);

                string sql = "";
                //movimenti vendita che non sono in elaborazione galrotro
                sql = "select @negozio as negozio,vendite.operatore,vendite.datadoc,vendite.numerodoc,vendite.iva,vendite.prezzo,vendite.sconto,vendite.qta,a.descrizione,vendite.codiceordine,vendite.idcentro,vendite.id_riga,vendite.codice,(vendite.qta*vendite.prezzo)-vendite.sconto as totale,(vendite.costo_ultimo*qta) as costoultimo ";
                sql = sql + " from (select c.numerodoc, c.datadoc,d.* from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) ";
                sql = sql + "where documento='CO' and annullato='NO' ";
                // Both date bounds are optional and independent; an empty string leaves that side
                // open, and the unused parameter is still bound harmlessly.
                if (!dal.Equals(""))
                    sql = sql + " and datadoc>=@dal";
                if (!al.Equals(""))
                    sql = sql + " and datadoc<=@al";
                // Only articles with target=0 qualify, and any line already linked in
                // salvadanai_vendite to a salvadanaio whose galrotro=1 is excluded by its
                // (codiceordine, idcentro, id_riga) triple.
                sql = sql + " ) as vendite join articolo as a on (vendite.codice=a.codice) where a.target=0 and (vendite.scontrino='NO' ";
                sql = sql + " and  (vendite.codiceordine,vendite.idcentro,vendite.id_riga) not in (select codiceordine,idcentro,id_riga from salvadanai_vendite where ";
                sql = sql + " id_salvadanaio in (select id from tabella_salvadanai where galrotro=1)))";
                //movimenti vendita che non sono in elaborazione con scontrino
                sql = sql + " UNION select @negozio as negozio,vendite.operatore,vendite.datadoc,vendite.numerodoc,vendite.iva, vendite.prezzo,vendite.sconto,vendite.qta,vendite.descrizione,vendite.codiceordine,vendite.idcentro,vendite.id_riga,vendite.codice,((vendite.qta*vendite.prezzo)-vendite.sconto)/(1+vendite.iva/100) as totale,(vendite.costo_ultimo*qta) as costoultimo from ";
                // Here the description comes from articolo joined inside the subquery, whereas the
                // first half reads a.descrizione from the outer join; both yield the article
                // description.
                sql = sql + " (select c.numerodoc, c.datadoc,d.* from carscar as c join (select d.*,a.descrizione from dettagli_carscar as d join articolo as a on a.codice=d.codice) as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where documento='CO' and annullato='NO' ";
                if (!dal.Equals(""))
                    sql = sql + " and datadoc>=@dal";
                if (!al.Equals(""))
                    sql = sql + " and datadoc<=@al";
                sql = sql + " ) as vendite join articolo as a on (vendite.codice=a.codice) where a.target=0 and (vendite.scontrino='SI' and  (vendite.codiceordine,vendite.idcentro,vendite.id_riga) not in (select codiceordine,idcentro,id_riga ";
                sql = sql + " from salvadanai_vendite where id_salvadanaio in (select id from tabella_salvadanai where galrotro=1)))";
                MySqlDataAdapter adpt = new MySqlDataAdapter(sql, connessione);
                adpt.SelectCommand.Parameters.AddWithValue("@negozio", negozio);
                adpt.SelectCommand.Parameters.AddWithValue("@dal", dal);
                adpt.SelectCommand.Parameters.AddWithValue("@al", al);
                DataTable dt = new DataTable();
                adpt.Fill(dt);
                // Merge on a table with no primary key appends rows, so the same line can never be
                // collapsed across stores.
                dtvendite.Merge(dt);
                adpt.Dispose();
                connessione.Close();
            }
            return dtvendite;
        }
        /// <summary>
        /// Recomputes costo_ultimo for every line of documents of type tipo (CO when tipo is empty)
        /// dated between da and a in one store, excluding article codes that start with TG. Each
        /// line gets the price of the latest load movement on or before its document date, falling
        /// back to the article's costoultimo when none is found.
        /// </summary>
        public void ricalcola_costi_ultimi_vendite(string da, string a, daticentri obj_magazzino,string tipo)
        {
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            // The master connection serves two roles: it is passed to scriviInSql and it runs the
            // six-month reset below. Both connections stay open for the whole loop and are closed
            // only at the end.
            MySqlConnection connessione = new Connessione().connect_master(ip_server);
            MySqlCommand cmdmaster = connessione.CreateCommand();
            DataTable dtmovimenti = new DataTable();
            MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            MySqlCommand cmd = conn.CreateCommand();
            // data_movimento and datadoc are read so that each line can be matched against earlier
            // load movements.
            string sql = "select id,c.idcentro,datadoc,codice,prezzo,costo_ultimo,street_price,id_riga,imei,data_movimento from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where ";
            if (tipo.Equals(""))
                sql = sql + "c.documento='CO'";
            else
                sql = sql + "c.documento=@tipo";
            sql = sql + " and annullato='NO' and datadoc>=@da and datadoc<=@a";
            //escludiamo i target gestore
            sql = sql + " and codice not like 'TG%'";
            MySqlDataAdapter adpt = new MySqlDataAdapter(sql, conn);
            adpt.SelectCommand.Parameters.AddWithValue("@tipo", tipo);
            adpt.SelectCommand.Parameters.AddWithValue("@da", da);
            adpt.SelectCommand.Parameters.AddWithValue("@a", a);
            adpt.Fill(dtmovimenti);
            foreach (DataRow mov in dtmovimenti.Rows)
            {
                string codiceordine = mov["id"].ToString();
                string idcentro = mov["idcentro"].ToString();
                string riga_codice = mov["id_riga"].ToString();
                string codicearticolocarico = mov["codice"].ToString();
                string imei_carico = mov["imei"].ToString();
                // Lines whose article code contains an apostrophe are skipped entirely and keep
                // their current costo_ultimo.
                if (!codicearticolocarico.Contains("'"))
                {
                    // Each line is handled in its own try: an exception abandons only that line,
                    // and the loop carries on with the next one.
                    try
                    {
                        string data_movimento = Convert.ToDateTime(mov["data_movimento"]).ToString("yyyyMMddHHmmss");
                        // The document date is turned into a compact yyyyMMddHHmmss string and
                        // bound as @data_carico, so the cost lookup sees only movements dated no
                        // later than this sale.
                        string data_carico = Convert.ToDateTime(mov["datadoc"]).ToString("yyyyMMddHHmmss");
                        // Load documents are recognised by type: any documento whose code appears
                        // in tipo_movimenti with carico='+'.
                        sql = "select prezzo from carscar as c join dettagli_carscar as d on(c.id=d.codiceordine) and (c.idCentro=d.idcentro) where c.documento in (select codice from tipo_movimenti where carico='+')";
                        sql = sql + " and annullato='NO' and datadoc<=@data_carico and codice=@codice";
                        // When the sale line has an IMEI, only load lines whose imei contains it
                        // are considered, so serialised items take their own purchase price rather
                        // than the latest price for the code.
                        if (!imei_carico.Equals(""))
                            sql = sql + " and imei like @imei";
                        // Sorting by data_movimento descending with limit 1 yields the most recent
                        // matching load, so the read loop below sees at most one row.
                        sql = sql + " order by data_movimento desc limit 1";

                        cmd.CommandText = sql;
                        // Parameters must be cleared because cmd is reused for every line; @imei
                        // is always bound, and when the IMEI is empty it becomes '%%' but is not
                        // referenced.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@data_carico", data_carico);
                        cmd.Parameters.AddWithValue("@codice", codicearticolocarico);
                        cmd.Parameters.AddWithValue("@imei", "%" + imei_carico + "%");
                        decimal costo_ultimo = 0;
                        MySqlDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            // A NULL price counts as 0, which sends the line to the fallback
                            // update.
                            costo_ultimo = Convert.IsDBNull(dr["prezzo"]) ? 0 : Convert.ToDecimal(dr["prezzo"]);

                        }
                        dr.Close();
                        string sql2 = "";
                        // A positive cost is written literally. decimal.ToString follows the
                        // current culture, so a comma separator is swapped for a dot, e.g. 12,5
                        // becomes 12.5. Zero or no result instead copies articolo.costoultimo for
                        // the same code through a correlated subquery.
                        if(costo_ultimo>0)
                            sql2 = "update dettagli_carscar set costo_ultimo=" + costo_ultimo.ToString().Replace(",", ".") + " where codiceordine=" + codiceordine + " and idcentro=" + idcentro + " and id_riga=" + riga_codice + " and codice='" + codicearticolocarico.Replace("'", "''") + "'";
                        else
                            sql2 = "update dettagli_carscar as d set costo_ultimo=(select costoultimo from articolo where codice=d.codice) where codiceordine=" + codiceordine + " and idcentro=" + idcentro + " and id_riga=" + riga_codice + " and codice='" + codicearticolocarico.Replace("'", "''") + "'";

                        cmd.CommandText = sql2;
                        // The update first runs on the shop database through the same command
                        // object; its leftover parameters are not referenced by this text.
                        cmd.ExecuteNonQuery();

                        // The identical statement text is also handed to scriviInSql with the
                        // master connection and the store's ip_remoto.
                        dbu.scriviInSql(sql2, connessione, obj_magazzino.ip_remoto);

                        // For documents older than six months before now, the master copy of the
                        // header has id_elaborazione cleared and its vendite_elaborazione_dettagli
                        // rows deleted. Both statements are sent in a single CommandText.
                        if (Convert.ToDateTime(mov["datadoc"]) < DateTime.Now.AddMonths(-6))
                        {
                            sql2 = "update carscar set id_elaborazione=null where id=" + codiceordine + " and idcentro=" + idcentro + "; delete from vendite_elaborazione_dettagli where  id=" + codiceordine + " and idcentro=" + idcentro + ";";
                            cmdmaster.CommandText = sql2;
                            cmdmaster.ExecuteNonQuery();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            conn.Close();
            connessione.Close();
        }
        //aggiungi servizi collegati
        public void aggiungi_servizi_collegati_vendite(string idcentro, string codicetarget, string idstart, string idend)
        {
            // Walks the lines of one store whose codiceordine lies in the inclusive range
            // idstart..idend. For each line carrying article codicetarget, it follows that line's
            // contributo (id_sotto_premio) to any linked service and inserts the service lines.
            // Every contributo_premio of premi with that codice_target is loaded once up front,
            // and the recursive helper searches this table in memory.
            daticentri dc = new daticentri(elenco_negozi);
            dc.caricaMagazzinoPercodice(idcentro);
            DataTable dtmovcar = new DataTable();
            MySqlConnection conn = new Connessione().connect_shop(dc.ip, dc.nomedb);
            string sql = "select * from dettagli_carscar where idcentro=@idcentro and (codiceordine>=@idstart and codiceordine<=@idend)";
            MySqlDataAdapter adpt = new MySqlDataAdapter(sql, conn);
            adpt.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
            adpt.SelectCommand.Parameters.AddWithValue("@idstart", idstart);
            adpt.SelectCommand.Parameters.AddWithValue("@idend", idend);
            adpt.Fill(dtmovcar);
            DataTable dtcont = new DataTable();
            sql = "select * from contributo_premio where id_premio in (select id from premi where codice_target=@codicetarget)";
            adpt = new MySqlDataAdapter(sql, conn);
            adpt.SelectCommand.Parameters.AddWithValue("@codicetarget", codicetarget);
            adpt.Fill(dtcont);
            foreach (DataRow dr in dtmovcar.Rows)
            {
                string codiceordine = dr["codiceordine"]?.ToString() ?? "";
                string codice = dr["codice"]?.ToString() ?? "";
                // Only lines whose code equals the target exactly are expanded; every other line
                // in the range is ignored.
                if (codice.Equals(codicetarget))
                {
                    string id_premio = dr["id_premio"]?.ToString() ?? "";
                    string id_sotto_premio = dr["id_sotto_premio"]?.ToString() ?? "";
                    string operatore = dr["operatore"]?.ToString() ?? "";
                    string imei = dr["imei"]?.ToString() ?? "";
                    string sim = dr["sim"]?.ToString() ?? "";
                    string ntelefono = dr["ntelefono"]?.ToString() ?? "";
                    string fatturads = dr["fatturads"]?.ToString() ?? "";
                    // The contributo row is matched by id against id_sotto_premio of the sale
                    // line; with no match, no service is added.
                    DataRow[] row_s = dtcont.Select("id=" + id_sotto_premio);
                    if (row_s.Length > 0)
                    {
                        string id_servizio_collegato = row_s[0]["id_servizio_collegato"]?.ToString() ?? "";
                        // An empty value or 0 in id_servizio_collegato means the contributo has no
                        // linked service.
                        if (!id_servizio_collegato.Equals("") && !id_servizio_collegato.Equals("0"))
                        {
                            inserisci_servizio_collegato(conn, dtcont, codiceordine, idcentro, id_servizio_collegato, operatore, imei, sim, ntelefono, fatturads, codicetarget, id_premio);
                        }
                    }
                }

            }
            conn.Close();
        }
        /// <summary>
        /// Appends one line for the linked service to the given document and then follows that
        /// service's own id_servizio_collegato. It recurses until the link is empty, 0 or missing
        /// from elenco_contributi_premio, so a chain A→B→C inserts three lines.
        /// </summary>
        public void inserisci_servizio_collegato(MySqlConnection connessione_mag, DataTable elenco_contributi_premio, string codiceordine, string idcentro, string id_servizio_collegato, 
            string operatore, string imei, string sim, string ntelefono, string fatturads, string codicetarget, string id_premio)
        {
            // The new row number is max(id_riga)+1 within the document. max over no rows returns
            // NULL, which gives 0 and then 1; an existing max of 3 gives 4.
            string sql = "select max(id_riga) as id_riga from dettagli_carscar where codiceordine=@codiceordine and idcentro=@idcentro";
            MySqlCommand cmd = connessione_mag.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@codiceordine", codiceordine);
            cmd.Parameters.AddWithValue("@idcentro", idcentro);
            MySqlDataReader dr = cmd.ExecuteReader();
            int numriga = 0;
            while (dr.Read())
            {
                numriga = Convert.IsDBNull(dr["id_riga"]) ? 0 : Convert.ToInt32(dr["id_riga"]);
                numriga++;
            }
            dr.Close();
            // The inserted line repeats the sale's imei, sim, ntelefono, fatturads and operatore
            // and uses codicetarget as its code. It has qta 1 and scontrino NO, and
            // id_sotto_premio is set to the linked service id. Text fields go through
            // MySqlHelper.EscapeString, while the numeric ids are concatenated as given.
            sql = "insert into dettagli_carscar(imei,sim,ntelefono,fatturads,codice,qta,codiceordine,idcentro,id_riga,id_premio,id_sotto_premio,operatore,scontrino,firma,scontop_ordine,codice_iva,desc_articolo) values('" + MySqlHelper.EscapeString(imei) + "','" + MySqlHelper.EscapeString(sim) + "','" + MySqlHelper.EscapeString(ntelefono) + "','" + MySqlHelper.EscapeString(fatturads) + "','" + MySqlHelper.EscapeString(codicetarget) + "',1," + codiceordine + "," + idcentro + "," + numriga.ToString() + "," + id_premio + ",";
            sql = sql + id_servizio_collegato + ",'" + MySqlHelper.EscapeString(operatore) + "','NO','','0','','')";
            // The insert is not run on connessione_mag; it goes through scriviSqlInLocale keyed by
            // idcentro.
            new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql, idcentro);

            //cerco all'interno dell'elenco di tutti i contributi_premio per vedere se ce n'è qualcuno del servizio_collegato
            DataRow[] row_s = elenco_contributi_premio.Select("id=" + id_servizio_collegato);
            // The next link is looked up by the id of the service just inserted, so each level
            // follows the chain one step further.
            if (row_s.Length > 0)
            {
                id_servizio_collegato = row_s[0]["id_servizio_collegato"]?.ToString() ?? "";
                if (!id_servizio_collegato.Equals("") && !id_servizio_collegato.Equals("0"))
                {
                    inserisci_servizio_collegato(connessione_mag, elenco_contributi_premio, codiceordine, idcentro, id_servizio_collegato, operatore, imei, sim, ntelefono, fatturads, codicetarget, id_premio);
                }
            }
        }
        /// <summary>
        /// Moves sale lines from one target code to another for one store. For every line with code
        /// target_vecchio in a CO document dated da..a, it looks up the replacement premio and
        /// contributo in npuntocassa.associazione_target_duplicati, then rewrites id_premio,
        /// id_sotto_premio and codice. Lines without a complete mapping are left unchanged.
        /// </summary>
        public void aggiorna_target_vendite(string da, string a, string target_vecchio, string target_nuovo, daticentri obj_magazzino)
        {
            int conteggio_target = 0;
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection connessione = new Connessione().connect_master(ip_server);
            //per prima cosa recupero gli id_premio e id_target nuovi in corrispondenza di quelli vecchi
            //poi faccio un update dei premi in carscar
            DataTable dtmovcar = new DataTable();
            MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            MySqlCommand cmd = conn.CreateCommand();
            // The header subquery filters only on documento and date, so cancelled documents are
            // included as well.
            string sql = "select codice,codiceordine,id_riga,idcentro,id_premio,id_sotto_premio from dettagli_carscar where (codiceordine,idcentro) in (select id,idcentro from carscar where documento='CO'";
            sql = sql + " and datadoc>=@da and datadoc<=@a ) and codice=@target_vecchio";
            MySqlDataAdapter adpt = new MySqlDataAdapter(sql, conn);
            adpt.SelectCommand.Parameters.AddWithValue("@da", da);
            adpt.SelectCommand.Parameters.AddWithValue("@a", a);
            adpt.SelectCommand.Parameters.AddWithValue("@target_vecchio", target_vecchio);
            adpt.Fill(dtmovcar);
            foreach (DataRow dr in dtmovcar.Rows)
            {
                string id_premio_vecchio = dr["id_premio"]?.ToString() ?? "";
                string id_sotto_premio_vecchio = dr["id_sotto_premio"]?.ToString() ?? "";
                string codiceordine = dr["codiceordine"]?.ToString() ?? "";
                string idcentro = dr["idcentro"]?.ToString() ?? "";
                string id_riga = dr["id_riga"]?.ToString() ?? "";

                string id_premio_nuovo = "";
                string id_sotto_premio_nuovo = "";

                // The mapping table is addressed with its schema name, so it is read through the
                // shop connection. If several rows match, the last one read wins.
                sql = "select id_premio,id_contributo from npuntocassa.associazione_target_duplicati where id_premio_old=@id_premio_old and id_contributo_old=@id_contributo_old";
                cmd.CommandText = sql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@id_premio_old", id_premio_vecchio);
                cmd.Parameters.AddWithValue("@id_contributo_old", id_sotto_premio_vecchio);
                MySqlDataReader dr2 = cmd.ExecuteReader();
                while (dr2.Read())
                {
                    id_premio_nuovo = dr2["id_premio"]?.ToString() ?? "";
                    id_sotto_premio_nuovo = dr2["id_contributo"]?.ToString() ?? "";
                }
                dr2.Close();

                // Both new ids must be present; a partial mapping would otherwise write an empty
                // value into the numeric SQL.
                if (!id_premio_nuovo.Equals("") && !id_sotto_premio_nuovo.Equals(""))
                {
                    string sql2 = "update dettagli_Carscar set id_premio=" + id_premio_nuovo + ",id_sotto_premio=" + id_sotto_premio_nuovo + ",codice='" + MySqlHelper.EscapeString(target_nuovo) + "' where codiceordine=" + codiceordine + " and idcentro=" + idcentro + " and id_riga=" + id_riga;
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();

                    conteggio_target++;

                    // As in the cost recalculation, the same update text is passed to scriviInSql
                    // with the master connection and ip_remoto after running locally.
                    dbu.scriviInSql(sql2, connessione, obj_magazzino.ip_remoto);
                }
            }
            conn.Close();
            connessione.Close();
        }
        /// <summary>
        /// Reports whether any store in elenco_negozi has a sale line that is not annullato and
        /// whose column campo equals str. It stops at the first store with a hit. Errors are
        /// written to standard error and rethrown, and finally closes whichever connection is still
        /// open.
        /// </summary>
        public bool dati_vendita_esistenti(string str, string campo)
        {
            MySqlConnection conn = null;
            string sql = "";
            bool esiste = false;
            try
            {
                DataTable dt = elenco_negozi;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataTable dtmovvenlistino = new DataTable();

                    conn = new Connessione().connect_shop(dt.Rows[i]["iplocal"].ToString(), dt.Rows[i]["nomedb"].ToString());
                    // campo is used as a column name, wrapped in backticks with any backtick
                    // doubled; e.g. imei becomes d.`imei`. Header and line are joined on id and
                    // codiceordine only.
                    sql = "Select * from dettagli_carscar as d join carscar as c on c.id=d.codiceordine where d.`" + campo.Replace("`", "``") + "` =@valore and c.annullato='NO'";


                    MySqlCommand mod = new MySqlCommand(sql, conn);
                    mod.Parameters.AddWithValue("@valore", str);
                    MySqlDataReader dr_modelli = mod.ExecuteReader();
                    if (dr_modelli.HasRows)
                    {
                        esiste = true;
                        // Setting i to the row count ends the for loop after this store's reader
                        // and connection have been closed.
                        i = dt.Rows.Count;
                    }
                    dr_modelli.Close();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return esiste;
        }
        /// <summary>
        /// Fills the caller's dt and dt_salv, which must already have the columns written below,
        /// with one row each per salvadanai_vendite entry of CO sales in every store of dtcentri.
        /// Entries already on a credit note are skipped. They are filtered by sign char_dare_avere,
        /// by galrotro (1 when gestore, else 0), and optionally by one salvadanaio and by positive
        /// value. dt receives the full line detail, while dt_salv receives only id_salvadanaio,
        /// salvadanaio and valore, in the same order.
        /// </summary>
        public void get_Dk_Galrotro_Totali_(string dal, string al, DataTable dtcentri, string char_dare_avere, ref DataTable dt, ref DataTable dt_salv,
            bool escludi_azero, bool gestore, string id_salvadanaio)
        {
            MySqlConnection conn = null;
            try
            {

                for (int i = 0; i < dtcentri.Rows.Count; i++)
                {
                    conn = new Connessione().connect_shop(dtcentri.Rows[i]["iplocal"].ToString(), dtcentri.Rows[i]["nomedb"].ToString());

                    string sql = "select c.*,a.descrizione,a.codice_fatturazione from (select c.*,ifnull(d.NomeCentro,c.magazzino) as mag_destinazione from (select c.* from (select c.*,s.* from ";
                    sql = sql + " (select c.*, d.id_riga, d.codiceordine, d.operatore as op, codice, d.imei, d.sim, d.fatturads,d.clientepda, d.ntelefono from carscar as c";
                    sql = sql + " join dettagli_carscar as d on (c.id = d.codiceordine) and(c.idcentro = d.idcentro) where c.documento = 'CO' ";
                    // Both bounds are added when dal alone is non-empty, so a caller giving dal
                    // must also give al.
                    if (!dal.Equals(""))
                        sql = sql + " and c.datadoc >=@dal and c.datadoc <=@al";
                    sql = sql + " and annullato = 'NO') as c join salvadanai_vendite as s on c.codiceordine = s.codiceordine and c.idcentro = s.idcentro and c.id_riga = s.id_riga where";
                        // An entry is still open when id_notacredito is NULL or an empty string;
                        // both forms are treated alike.
                        sql = sql + " (s.id_notacredito is null or s.id_notacredito='') ";

                    if (!id_salvadanaio.Equals(""))
                        sql = sql + " and id_salvadanaio=@id_salvadanaio";
                    if (escludi_azero)
                        sql = sql + " and s.valore > 0";
                    // t.valore holds the sign of the salvadanaio, which is compared with
                    // char_dare_avere, e.g. '+'.
                    sql = sql + ") as c join tabella_salvadanai as t on c.id_salvadanaio = t.id where t.valore = @char_dare_avere";
                    if (gestore)
                        sql = sql + " and galrotro = 1) ";
                    else
                        sql = sql + " and galrotro=0)";
                    // mag_destinazione is the name of the store in idcentro_altropdv when one
                    // matches in daticentri, otherwise the sale's own magazzino.
                    sql = sql + "as c left join npuntocassa.daticentri as d on c.idcentro_altropdv = d.numcodice) as c join articolo as a on c.codice = a.codice";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@id_salvadanaio", id_salvadanaio);
                    cmd.Parameters.AddWithValue("@char_dare_avere", char_dare_avere);
                    cmd.Parameters.AddWithValue("@dal", dal);
                    cmd.Parameters.AddWithValue("@al", al);
                    MySqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        DataRow nr = dt.NewRow();
                        DataRow nr_s = dt_salv.NewRow();

                        nr["codiceordine"] = Convert.IsDBNull(dr["codiceordine"]) ? "" : Convert.ToString(dr["codiceordine"]?.ToString() ?? "");
                        nr["puntovendita"] = Convert.IsDBNull(dr["Magazzino"]) ? "" : Convert.ToString(dr["Magazzino"]?.ToString() ?? "");
                        string datadoc = Convert.IsDBNull(dr["datadoc"]) ? "" : Convert.ToString(dr["datadoc"]?.ToString() ?? "");
                        // datadoc must not be NULL: the empty string would be shorter than 10
                        // characters and Substring would throw. Otherwise the date part of its
                        // culture-formatted text is kept, e.g. the first ten characters of a
                        // dd/MM/yyyy HH:mm:ss value.
                        nr["datadoc"] = datadoc.Substring(0, 10);
                        nr["operatore"] = Convert.IsDBNull(dr["op"]) ? "" : Convert.ToString(dr["op"]?.ToString() ?? "");
                        nr["codice"] = Convert.IsDBNull(dr["codice"]) ? "" : Convert.ToString(dr["codice"]?.ToString() ?? "");
                        nr["descrizione"] = Convert.IsDBNull(dr["descrizione"]) ? "" : Convert.ToString(dr["descrizione"]?.ToString() ?? "");
                        nr["id_salvadanaio"] = Convert.IsDBNull(dr["id_salvadanaio"]) ? "" : Convert.ToString(dr["id_salvadanaio"]?.ToString() ?? "");
                        nr_s["id_salvadanaio"] = Convert.IsDBNull(dr["id_salvadanaio"]) ? "" : Convert.ToString(dr["id_salvadanaio"]?.ToString() ?? "");
                        nr["salvadanaio"] = Convert.IsDBNull(dr["salvadanaio"]) ? "" : Convert.ToString(dr["salvadanaio"]?.ToString() ?? "");
                        nr_s["salvadanaio"] = Convert.IsDBNull(dr["salvadanaio"]) ? "" : Convert.ToString(dr["salvadanaio"]?.ToString() ?? "");
                        nr["valore"] = Convert.IsDBNull(dr["valore"]) ? 0.00 : Convert.ToDouble(dr["valore"]);
                        nr_s["valore"] = Convert.IsDBNull(dr["valore"]) ? 0.00 : Convert.ToDouble(dr["valore"]);
                        nr["imei"] = Convert.IsDBNull(dr["imei"]) ? "" : Convert.ToString(dr["imei"]?.ToString() ?? "");
                        nr["sim"] = Convert.IsDBNull(dr["sim"]) ? "" : Convert.ToString(dr["sim"]?.ToString() ?? "");
                        nr["fatturads"] = Convert.IsDBNull(dr["fatturads"]) ? "" : Convert.ToString(dr["fatturads"]?.ToString() ?? "");
                        nr["clientepda"] = Convert.IsDBNull(dr["clientepda"]) ? "" : Convert.ToString(dr["clientepda"]?.ToString() ?? "");
                        nr["ntelefono"] = Convert.IsDBNull(dr["ntelefono"]) ? "" : Convert.ToString(dr["ntelefono"]?.ToString() ?? "");
                        nr["id_riga"] = Convert.IsDBNull(dr["id_riga"]) ? "" : Convert.ToString(dr["id_riga"]?.ToString() ?? "");
                        nr["codice_fatturazione"] = Convert.IsDBNull(dr["codice_fatturazione"]) ? "" : Convert.ToString(dr["codice_fatturazione"]?.ToString() ?? "");
                        nr["mag_destinazione"] = Convert.IsDBNull(dr["mag_destinazione"]) ? "" : Convert.ToString(dr["mag_destinazione"]?.ToString() ?? "");
                        // note_finanziamento is filled from the header's codice_pagamento.
                        nr["note_finanziamento"] = Convert.IsDBNull(dr["codice_pagamento"]) ? "" : Convert.ToString(dr["codice_pagamento"]?.ToString() ?? "");

                        dt.Rows.Add(nr);
                        // Rows are added to both tables together, so row n of dt_salv always
                        // belongs to row n of dt.
                        dt_salv.Rows.Add(nr_s);
                    }
                    dr.Close();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }
        /// <summary>
        /// On the given store connection, lists the open salvadanai_vendite entries (no credit
        /// note) with sign '+' and galrotro=1. Each entry carries its sale line fields, document
        /// date and operator, and article description. The store's codiceoutlet and magazzino from
        /// obj_mag are returned as constant columns. Any exception is swallowed and the table is
        /// returned empty or partly filled.
        /// </summary>
        public DataTable dammi_salvadanaigestore_aperti(MySqlConnection connessione, daticentri obj_mag)
        {
            DataTable dt = new DataTable();
            try
            {
                string sql = "select @codiceoutlet as codiceoutlet,@magazzino as magazzino,s.*,a.descrizione from (select s.*,c.datadoc,c.operatore from (select s.*,d.codice,d.imei,d.fatturads,d.clientepda,d.ntelefono,d.sim,d.prezzo from (select s.id_salvadanaio,t.titolo as salvadanaio,s.valore,s.codiceordine,s.idcentro,s.id_riga from salvadanai_vendite as s join tabella_salvadanai as t on s.id_salvadanaio=t.id where (s.id_notacredito='' or s.id_notacredito is null) and t.valore='+' and galrotro=1) ";
                sql = sql + " as s join dettagli_carscar as d on s.codiceordine = d.codiceordine and s.idcentro = d.idcentro and s.id_riga = d.id_riga) as s join carscar as c on s.codiceordine = c.id and s.idcentro = c.idcentro) as s join articolo as a on s.codice = a.codice";
                MySqlDataAdapter adpt = new MySqlDataAdapter(sql, connessione);
                adpt.SelectCommand.Parameters.AddWithValue("@codiceoutlet", obj_mag.codiceoutlet);
                adpt.SelectCommand.Parameters.AddWithValue("@magazzino", obj_mag.magazzino);
                adpt.Fill(dt);
            }
            catch (Exception ex)
            { }
            return dt;
        }
        /// <summary>
        /// Same query and behaviour as the open variant, except that only entries with a non-empty
        /// id_notacredito, meaning already on a credit note, are returned.
        /// </summary>
        public DataTable dammi_salvadanaigestore_chiusi(MySqlConnection connessione, daticentri obj_mag)
        {
            DataTable dt = new DataTable();
            try
            {
                string sql = "select @codiceoutlet as codiceoutlet,@magazzino as magazzino,s.*,a.descrizione from (select s.*,c.datadoc,c.operatore from (select s.*,d.codice,d.imei,d.fatturads,d.clientepda,d.ntelefono,d.sim,d.prezzo from (select s.id_salvadanaio,t.titolo as salvadanaio,s.valore,s.codiceordine,s.idcentro,s.id_riga from salvadanai_vendite as s join tabella_salvadanai as t on s.id_salvadanaio=t.id where (s.id_notacredito<>'' and s.id_notacredito is not null) and t.valore='+' and galrotro=1) ";
                sql = sql + " as s join dettagli_carscar as d on s.codiceordine = d.codiceordine and s.idcentro = d.idcentro and s.id_riga = d.id_riga) as s join carscar as c on s.codiceordine = c.id and s.idcentro = c.idcentro) as s join articolo as a on s.codice = a.codice";
                MySqlDataAdapter adpt = new MySqlDataAdapter(sql, connessione);
                adpt.SelectCommand.Parameters.AddWithValue("@codiceoutlet", obj_mag.codiceoutlet);
                adpt.SelectCommand.Parameters.AddWithValue("@magazzino", obj_mag.magazzino);
                adpt.Fill(dt);
            }
            catch (Exception ex)
            { }
            return dt;
        }
        /// <summary>
        /// Lists DK-family documents from the master carscar, newest first, with the supplier's
        /// name where a FORNITORE record has the same PI (otherwise ''). tipo AVERE selects DK plus
        /// NCV (gestore) or NCVNG; any other tipo selects DKD or DKDNG. Documents must be not
        /// annullato and belong to an active store, optionally of ragione sociale ragsoc, and can
        /// be filtered by number and date range.
        /// </summary>
        public DataTable get_FattureGalrotro(string ragsoc, string numdoc, string dal, string al, string tipo, bool gestore)
        {
            DataTable dt = new DataTable();
            DataTable elenco = new DataTable();
            if (ragsoc.Equals(""))
                elenco = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc(ragsoc, elenco_negozi);
            else
                elenco = elenco_negozi;
            // Dates are parsed with the current culture and rewritten as yyyyMMdd; an unparseable
            // value throws here, before any connection is opened.
            if (!dal.Equals(""))
                dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            if (!al.Equals(""))
                al = Convert.ToDateTime(al).ToString("yyyyMMdd");
            MySqlConnection connessione = new Connessione().connect_master(ip_server);

            try
            {
                string sql = " select c.id,idcentro,documento,datadoc,numerodoc,magazzino,totnetto,operatore ,IFNULL(a.RagioneSociale,'') as ragionesociale from carscar as c left join (select * from anagrafica where tipo='FORNITORE' and pi<>'') as a on c.pi=a.PI where  ";
                if (tipo.Equals("AVERE"))
                {
                    if (gestore)
                        sql = sql + " (documento='DK' or documento='NCV') and annullato='NO'";
                    else
                        sql = sql + " (documento='DK' or documento='NCVNG') and annullato='NO'";
                }
                else
                {
                    if (gestore)
                        sql = sql + " documento='DKD' and annullato='NO' ";
                    else
                        sql = sql + " documento='DKDNG' and annullato='NO' ";

                }
                if (!numdoc.Equals(""))
                    sql = sql + " and numerodoc=@numdoc";
                if (!dal.Equals(""))
                    sql = sql + " and datadoc>=@dal";
                if (!al.Equals(""))
                    sql = sql + " and datadoc<=@al";
                // The store filter matches magazzino against the NomeCentro values of daticentri
                // rows with attivo='SI', narrowed to ragsoc when given.
                sql = sql + " and (magazzino in (select NomeCentro from daticentri where attivo='SI' ";
                if (!ragsoc.Equals(""))
                    sql = sql + "  and ragionesociale=@ragsoc";
                sql = sql + ")) order by datadoc desc";

                MySqlDataAdapter adpt = new MySqlDataAdapter(sql, connessione);
                adpt.SelectCommand.Parameters.AddWithValue("@numdoc", numdoc);
                adpt.SelectCommand.Parameters.AddWithValue("@dal", dal);
                adpt.SelectCommand.Parameters.AddWithValue("@al", al);
                adpt.SelectCommand.Parameters.AddWithValue("@ragsoc", ragsoc);
                // The invariant Locale is set before Fill, so the table's sorting and string
                // comparisons do not depend on the machine culture.
                dt.Locale = CultureInfo.InvariantCulture;
                adpt.Fill(dt);
                adpt.Dispose();
            }
            catch (Exception ex)
            {
                // The connection is closed on both paths, once in catch and again in finally; a
                // second Close on a closed MySqlConnection does nothing.
                connessione.Close();
                throw ex;
            }
            finally { connessione.Close(); }
            return dt;
        }
    }
}
