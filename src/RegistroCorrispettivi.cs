/*
 * Works out the daily takings for a store's sales register and saves and reads back the printed
 * register entries in MySQL databases. Elenco calls get_vendite_giorno_dett_scontr. That method
 * reads start_rt from configurazioni, and can stop with an empty table and rt_presente set.
 * Otherwise it returns one UNION of totals per day and VAT code: one half for documents with no fc
 * record, the other for documents that have one. InserisciRegistro writes a header row and returns
 * its id, which InserisciRegistroDettaglio needs to attach one detail row per input row; each of
 * these inserts is also sent as literal SQL to DB_Utility.scriviInSql. The getters read headers,
 * details and distinct years, and every query method opens its own connection.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Collections;
using VodaPcConnection;
using System.Drawing.Drawing2D;

namespace AlraLix
{
    /// <summary>
    /// No connection is kept between calls, so methods can run in any order, with two exceptions:
    /// rt_presente means something only after a sales query, and InserisciRegistroDettaglio needs
    /// an id returned by InserisciRegistro.
    /// </summary>
    public class RegistroCorrispettivi
    {
        /// <summary>
        /// Server address for every register, header, detail and year query, whether the target is
        /// a store database or the master; the sales queries connect to centro.ip instead.
        /// </summary>
        private string _ip_server;
        /// <summary>
        /// Store list handed unchanged to each vendite and DB_Utility created here; this class does
        /// not read it itself.
        /// </summary>
        private DataTable _elenco_negozi;
        /// <summary>
        /// Set by both sales-query methods: true means the start date falls after the configured
        /// start_rt, and the method then returned an empty table. Callers read it after the call,
        /// and each call clears it first.
        /// </summary>
        public bool rt_presente=false;
        public RegistroCorrispettivi(string ip_server, DataTable elenco_negozi)
        {
            _ip_server = ip_server;
            _elenco_negozi = elenco_negozi;
        }

        /// <summary>
        /// Receipt-only view: scontrino true, grouped by date, VAT code and fattura. Passing
        /// daRiepilogoVendite true makes the query run whatever start_rt says.
        /// </summary>
        public DataTable Elenco(string da, string a, daticentri centro, bool daRiepilogoVendite)
        {
            vendite ve=new vendite(this._ip_server,this._elenco_negozi);
            DataTable dt = get_vendite_giorno_dett_scontr(da, a, centro,true,false,false,daRiepilogoVendite);
            return dt;
        }
        /// <summary>
        /// datada and dataa are yyyyMMdd strings bound as parameters against datadoc. Result
        /// columns are datadoc, datadoc2 (yyyyMMdd text), data_corr (dd/MM/yyyy text), totale,
        /// sconti, iva, artservizio, aliquota, gruppo_merc and fattura.
        /// </summary>
        public DataTable get_vendite_giorno_dett_scontr(string datada, string dataa, daticentri centro, bool scontrino,bool raggruppa_per_gruppo, bool raggruppa_gruppoeiva,bool daRiepilogoVendite)
        {
            // Cleared first so a value left by an earlier call never carries into this one.
            rt_presente = false;
            DataTable dt = new DataTable();
            ArrayList lista = new ArrayList();
            string nomedb = centro.nomedb;
            string ip = centro.ip;
            string subreparto = centro.magazzino;
            int codicecentro = centro.codice;
            // Connects to the store's own host and database taken from centro, not to _ip_server.
            MySqlConnection cono = new Connessione().connect_shop(ip, nomedb); //connessione automatica
            try
            {
                string sql = "";
                sql = "select start_rt from configurazioni";
                MySqlCommand com0 = cono.CreateCommand();
                com0.CommandText = sql;
                MySqlDataReader rd0 = com0.ExecuteReader();
                string strt = "";
                // If configurazioni holds several rows, the last one read wins; a NULL start_rt
                // converts to an empty string and so skips the cutoff.
                while (rd0.Read())
                {
                    strt = Convert.ToString(rd0["start_rt"]);
                }
                rd0.Close();
                // Sales-summary callers skip the start_rt cutoff entirely, so the query always
                // runs for them.
                if (daRiepilogoVendite == true)
                {
                    rt_presente = false;
                }
                else
                {
                    if (!strt.Equals(""))
                    {
                        DateTime data_inizio = System.DateTime.ParseExact(datada, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        // start_rt must read exactly as yyyy-MM-dd, and datada as yyyyMMdd; any
                        // other text throws a FormatException, which reaches the caller through
                        // the catch below.
                        DateTime data_st = System.DateTime.ParseExact(strt, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime data_s = new DateTime(data_st.Year, data_st.Month, System.DateTime.DaysInMonth(data_st.Year, data_st.Month));
                        // Strictly after: a datada on the same day as start_rt still runs the
                        // query, while one a day later gives the empty table. Only datada is
                        // checked, so a range that starts before start_rt and ends after it is
                        // queried in full.
                        if (data_inizio > (data_st)) rt_presente = true;
                    }
                }
                // When rt_presente is set, the method returns a new DataTable with no columns, so
                // callers that read columns by name must check rt_presente or the row count first.
                if (!rt_presente)
                {
                    // First half: CO documents in the range that are not annulled, have a VAT code
                    // and have no fc row (left join plus fc.idCO is null). Each line gets
                    // artservizio, the article's flag renamed scontr_articolo, and famiglia as
                    // gruppo_merc. The inner group by codiceordine, idcentro and id_riga keeps one
                    // row per document line even if salvadanai_vendite matches several times.
                    // totale sums qta*prezzo-sconto; for example 2 × 5.00 with 1.00 off gives
                    // 9.00.
                    sql = " select datadoc,convert(concat(DATE_FORMAT(datadoc,'%Y%m%d'),''),char) as datadoc2,convert(concat(DATE_FORMAT(datadoc,'%d/%m/%Y'),''),char) as data_corr, sum((qta*prezzo)-sconto) as totale,sum(sconto) as sconti,dettagli.codice_iva as iva,artservizio,dettagli.iva as aliquota,dettagli.gruppo_merc,dettagli.fattura from (select dettagli.*,t.valore as segno_salvadanaio,t.galrotro from (select dettagli.*,s.id_salvadanaio from (select dettagli.*,a.artservizio,a.scontrino as scontr_articolo,dettagli.codice_iva as iva_vendita,a.famiglia as gruppo_merc  from (select d.*,c.datadoc,c.fattura from dettagli_carscar as d join carscar as c on (d.CodiceOrdine=c.id) and (d.idCentro=c.idcentro) left join fc on c.id=fc.idCO where documento='CO' and datadoc>=@datada and datadoc<=@dataa and annullato='NO' and codice_iva<>'' and fc.idCO is null) as dettagli";
                    sql += " join articolo as a on dettagli.codice=a.codice) as dettagli left join salvadanai_vendite as s on dettagli.codiceordine=s.codiceordine and dettagli.idcentro=s.idcentro and dettagli.id_riga=s.id_riga group by dettagli.codiceordine,dettagli.idcentro,dettagli.id_riga)";
                    sql += " as dettagli left join tabella_salvadanai as t on dettagli.id_salvadanaio=t.id) as dettagli  where";
                    if (scontrino)
                    {
                        // This scontrino is the line's own column carried through d.*; articolo's
                        // column of the same name was renamed scontr_articolo, so the two never
                        // clash.
                        sql += " scontrino='SI' ";
                    }
                    else
                    {
                        // Outside receipt mode, the article must also not be flagged for receipts
                        // and must not be a service.
                        sql += " (scontrino='NO' and scontr_articolo='NO' and artservizio=0 )";
                    }
                    // Default grouping gives one row per day, VAT code and fattura value. With
                    // raggruppa_per_gruppo the rows are per day and gruppo_merc, and VAT code and
                    // fattura come back into the grouping only if raggruppa_gruppoeiva is also
                    // set.
                    if (!raggruppa_per_gruppo)
                        sql += " GROUP BY datadoc,iva_vendita,fattura ";
                    else
                    {
                        sql += " GROUP BY datadoc,gruppo_merc ";
                        if (raggruppa_gruppoeiva)
                            sql += ",iva_vendita,fattura";
                    }
                    // UNION drops rows that are identical in every column; the ' FATTURE' suffix
                    // on iva in the second half keeps its rows distinct from the first half's.
                    sql += " union ";
                    // Second half repeats the first but inner-joins fc, so it takes only documents
                    // with an fc record, and labels iva as the code plus ' FATTURE', so a code V
                    // becomes 'V FATTURE'.
                    sql += " select datadoc,convert(concat(DATE_FORMAT(datadoc,'%Y%m%d'),''),char) as datadoc2,convert(concat(DATE_FORMAT(datadoc,'%d/%m/%Y'),''),char) as data_corr, sum((qta*prezzo)-sconto) as totale,sum(sconto) as sconti,concat(dettagli.codice_iva,' ','FATTURE') as iva,artservizio,dettagli.iva as aliquota,dettagli.gruppo_merc,dettagli.fattura from (select dettagli.*,t.valore as segno_salvadanaio,t.galrotro from (select dettagli.*,s.id_salvadanaio from (select dettagli.*,a.artservizio,a.scontrino as scontr_articolo,dettagli.codice_iva as iva_vendita,a.famiglia as gruppo_merc  from (select d.*,c.datadoc,c.fattura from dettagli_carscar as d join carscar as c on (d.CodiceOrdine=c.id) and (d.idCentro=c.idcentro) join fc on c.id=fc.idCO where documento='CO' and datadoc>=@datada and datadoc<=@dataa and annullato='NO' and codice_iva<>'') as dettagli";
                    sql += " join articolo as a on dettagli.codice=a.codice) as dettagli left join salvadanai_vendite as s on dettagli.codiceordine=s.codiceordine and dettagli.idcentro=s.idcentro and dettagli.id_riga=s.id_riga group by dettagli.codiceordine,dettagli.idcentro,dettagli.id_riga)";
                    sql += " as dettagli left join tabella_salvadanai as t on dettagli.id_salvadanaio=t.id) as dettagli  where";
                    if (scontrino)
                    {
                        sql += " scontrino='SI' ";
                    }
                    else
                    {
                        sql += " (scontrino='NO' and scontr_articolo='NO' and artservizio=0 )";
                    }
                    // Matches the first half's grouping so both halves total at the same level.
                    if (!raggruppa_per_gruppo)
                        sql += " GROUP BY datadoc,iva_vendita,fattura  ";
                    else
                    {
                        sql += " GROUP BY datadoc,gruppo_merc ";
                        if (raggruppa_gruppoeiva)
                            sql += ",iva_vendita,fattura ";
                    }
                    // Sorts the whole union: datadoc2 text sorts by date, and within a day a code
                    // sorts before its own ' FATTURE' row.
                    sql += "  order by datadoc2,iva asc";

                    MySqlDataAdapter ee = new MySqlDataAdapter(sql, cono);
                    // Both halves use the same two parameter names, so one value each covers the
                    // whole statement.
                    ee.SelectCommand.Parameters.AddWithValue("@datada", datada);
                    ee.SelectCommand.Parameters.AddWithValue("@dataa", dataa);
                    // Invariant locale is set before Fill so the table's formatting and
                    // comparisons do not depend on the machine's culture.
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    ee.Fill(dt);
                    ee.Dispose();

                }
                else
                    return new DataTable();
            }
            catch (Exception ex)
            {
                // The connection is closed here and again in finally; the exception still reaches
                // the caller.
                cono.Close();
                throw (ex);
            }
            finally
            {
                cono.Close();
            }
            return dt;
        }
        //---OLD FUNCTIONS---

        public DataTable Elenco_old(string da, string a, daticentri centro)
        {
            vendite ve = new vendite(this._ip_server, this._elenco_negozi);
            DataTable dt = get_vendite_giorno_dett_scontr_old(da, a, centro, true, false, false);
            return dt;
        }
        /// <summary>
        /// Same flow as get_vendite_giorno_dett_scontr with two differences: nothing bypasses the
        /// start_rt cutoff, and neither half selects or groups by fattura, so the result has one
        /// row per day and VAT code, and no fattura column.
        /// </summary>
        public DataTable get_vendite_giorno_dett_scontr_old(string datada, string dataa, daticentri centro, bool scontrino, bool raggruppa_per_gruppo, bool raggruppa_gruppoeiva)
        {
            rt_presente = false;
            DataTable dt = new DataTable();
            ArrayList lista = new ArrayList();
            string nomedb = centro.nomedb;
            string ip = centro.ip;
            string subreparto = centro.magazzino;
            int codicecentro = centro.codice;
            MySqlConnection cono = new Connessione().connect_shop(ip, nomedb); //connessione automatica
            try
            {
                string sql = "";
                sql = "select start_rt from configurazioni";
                MySqlCommand com0 = cono.CreateCommand();
                com0.CommandText = sql;
                MySqlDataReader rd0 = com0.ExecuteReader();
                string strt = "";
                while (rd0.Read())
                {
                    strt = Convert.ToString(rd0["start_rt"]);
                }
                rd0.Close();
                // Unlike the daRiepilogoVendite path above, no caller flag skips this check.
                if (!strt.Equals(""))
                {
                    DateTime data_inizio = System.DateTime.ParseExact(datada, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime data_st = System.DateTime.ParseExact(strt, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime data_s = new DateTime(data_st.Year, data_st.Month, System.DateTime.DaysInMonth(data_st.Year, data_st.Month));
                    if (data_inizio > (data_st)) rt_presente = true;
                }
                if (!rt_presente)
                {
                    // Salvadanai columns come through the select * over the salvadanai_vendite
                    // join; c.fattura is not picked up in the innermost select.
                    sql = " select datadoc,convert(concat(DATE_FORMAT(datadoc,'%Y%m%d'),''),char) as datadoc2,convert(concat(DATE_FORMAT(datadoc,'%d/%m/%Y'),''),char) as data_corr, sum((qta*prezzo)-sconto) as totale,sum(sconto) as sconti,dettagli.codice_iva as iva,artservizio,dettagli.iva as aliquota,dettagli.gruppo_merc from (select artservizio,dettagli.*,t.valore as segno_salvadanaio,t.galrotro from (select * from (select dettagli.*,a.artservizio,a.scontrino as scontr_articolo,dettagli.codice_iva as iva_vendita,a.famiglia as gruppo_merc  from (select d.*,c.datadoc from dettagli_carscar as d join carscar as c on (d.CodiceOrdine=c.id) and (d.idCentro=c.idcentro) left join fc on c.id=fc.idCO where documento='CO' and datadoc>=@datada and datadoc<=@dataa and annullato='NO' and codice_iva<>'' and fc.idCO is null) as dettagli";
                    sql += " join articolo as a on dettagli.codice=a.codice) as dettagli left join salvadanai_vendite as s on dettagli.codiceordine=s.codiceordine and dettagli.idcentro=s.idcentro and dettagli.id_riga=s.id_riga group by dettagli.codiceordine,dettagli.idcentro,dettagli.id_riga)";
                    sql += " as dettagli left join tabella_salvadanai as t on dettagli.id_salvadanaio=t.id) as dettagli  where";
                    if (scontrino)
                    {
                        sql += " scontrino='SI' ";
                    }
                    else
                    {
                        sql += " (scontrino='NO' and scontr_articolo='NO' and artservizio=0 )";
                    }
                    if (!raggruppa_per_gruppo)
                        sql += " GROUP BY datadoc,iva_vendita ";
                    else
                    {
                        sql += " GROUP BY datadoc,gruppo_merc ";
                        if (raggruppa_gruppoeiva)
                            sql += ",iva_vendita";
                    }
                    // As above, the ' FATTURE' suffix keeps the fc-linked rows separate from the
                    // rest in the UNION.
                    sql += " union ";
                    sql += " select datadoc,convert(concat(DATE_FORMAT(datadoc,'%Y%m%d'),''),char) as datadoc2,convert(concat(DATE_FORMAT(datadoc,'%d/%m/%Y'),''),char) as data_corr, sum((qta*prezzo)-sconto) as totale,sum(sconto) as sconti,concat(dettagli.codice_iva,' ','FATTURE') as iva,artservizio,dettagli.iva as aliquota,dettagli.gruppo_merc from (select artservizio,dettagli.*,t.valore as segno_salvadanaio,t.galrotro from (select * from (select dettagli.*,a.artservizio,a.scontrino as scontr_articolo,dettagli.codice_iva as iva_vendita,a.famiglia as gruppo_merc  from (select d.*,c.datadoc from dettagli_carscar as d join carscar as c on (d.CodiceOrdine=c.id) and (d.idCentro=c.idcentro) join fc on c.id=fc.idCO where documento='CO' and datadoc>=@datada and datadoc<=@dataa and annullato='NO' and codice_iva<>'') as dettagli";
                    sql += " join articolo as a on dettagli.codice=a.codice) as dettagli left join salvadanai_vendite as s on dettagli.codiceordine=s.codiceordine and dettagli.idcentro=s.idcentro and dettagli.id_riga=s.id_riga group by dettagli.codiceordine,dettagli.idcentro,dettagli.id_riga)";
                    sql += " as dettagli left join tabella_salvadanai as t on dettagli.id_salvadanaio=t.id) as dettagli  where";
                    if (scontrino)
                    {
                        sql += " scontrino='SI' ";
                    }
                    else
                    {
                        sql += " (scontrino='NO' and scontr_articolo='NO' and artservizio=0 )";
                    }
                    if (!raggruppa_per_gruppo)
                        sql += " GROUP BY datadoc,iva_vendita ";
                    else
                    {
                        sql += " GROUP BY datadoc,gruppo_merc ";
                        if (raggruppa_gruppoeiva)
                            sql += ",iva_vendita";
                    }
                    sql += "  order by datadoc2,iva asc";

                    MySqlDataAdapter ee = new MySqlDataAdapter(sql, cono);
                    ee.SelectCommand.Parameters.AddWithValue("@datada", datada);
                    ee.SelectCommand.Parameters.AddWithValue("@dataa", dataa);
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    ee.Fill(dt);
                    ee.Dispose();

                }
                else
                    return new DataTable();
            }
            catch (Exception ex)
            {
                cono.Close();
                throw (ex);
            }
            finally
            {
                cono.Close();
            }
            return dt;
        }
        //---NEW FUNCTIONS---
        public long InserisciRegistro(daticentri centro,string dal,string al, DateTime stampatoil,string oper,int dapagina, int apagina,string mese,string anno)
        {
            try
            {
                string sql = "";
                // Opens on _ip_server using the store's database name.
                MySqlConnection cono = new Connessione().connect_shop(this._ip_server, centro.nomedb); //connessione automatica
                // Page numbers are ints written into the SQL text, so 3 and 7 give ...,3,7,...;
                // all other values are parameters.
                sql = "insert into registro_corrispettivi (dal,al,stampato,operatore,stampato_da_pag,stampato_a_pag,mese,anno)values(@dal,@al,@stampato,@oper," + dapagina.ToString() + "," + apagina.ToString() + ",@mese,@anno);SELECT LAST_INSERT_ID();";
                MySqlCommand Mcmd = new MySqlCommand(sql, cono);
                Mcmd.Parameters.AddWithValue("@dal", dal);
                Mcmd.Parameters.AddWithValue("@al", al);
                // Only the date part of stampatoil is stored, as yyyy-MM-dd.
                Mcmd.Parameters.AddWithValue("@stampato", stampatoil.ToString("yyyy-MM-dd"));
                Mcmd.Parameters.AddWithValue("@oper", oper);
                Mcmd.Parameters.AddWithValue("@mese", mese);
                Mcmd.Parameters.AddWithValue("@anno", anno);
                // The insert and SELECT LAST_INSERT_ID() run as one batch, so the scalar is the
                // new header id.
                int id = Convert.ToInt32(Mcmd.ExecuteScalar());
                cono.Close();
                // The second statement repeats the same values with the explicit id, so the row it
                // carries keeps the id just assigned. Its strings are escaped with
                // MySqlHelper.EscapeString because they are written into the text.
                if (id > 0)
                {
                    sql = "insert into registro_corrispettivi (id,dal,al,stampato,operatore,stampato_da_pag,stampato_a_pag,mese,anno)values('" + id + "','" + MySqlHelper.EscapeString(dal) + "','" + MySqlHelper.EscapeString(al) + "','" + stampatoil.ToString("yyyy-MM-dd") + "','" + MySqlHelper.EscapeString(oper) + "'," + dapagina.ToString() + "," + apagina.ToString() + ",'" + MySqlHelper.EscapeString(mese) + "','" + MySqlHelper.EscapeString(anno) + "');";
                    DB_Utility db=new DB_Utility(this._ip_server,this._elenco_negozi);
                    db.scriviInSql(sql,centro);
                }
                return id;
            }
            catch (Exception ex)
            {
                // The exception is discarded, and -1 is the only failure signal the caller gets.
                return -1;
            }
        }
        /// <summary>
        /// Inserts one detail row per row of dtelenco under idregTestata. Each row needs totale,
        /// iva, datadoc2, fattureda and fatturea columns; the sales query supplies only the first
        /// three, so callers must add the other two or indexing throws. An empty table inserts
        /// nothing.
        /// </summary>
        public void InserisciRegistroDettaglio(daticentri centro, long idregTestata, DataTable dtelenco)
        {
            try
            {
                string sql = "";
                MySqlConnection cono = new Connessione().connect_shop(this._ip_server, centro.nomedb); //connessione automatica
                // One connection serves every row and there is no transaction: rows written before
                // an exception stay, and the exception goes on to the caller.
                foreach (DataRow row in dtelenco.Rows)
                {
                    sql = "insert into registro_corrispettivi_dettagli (id_registrocorrispettivi,importo,codiceiva,data,fattureda,fatturea) values ";
                    sql += "(" + idregTestata.ToString() + ",@importo,@codiceiva,@data,@fattureda,@fatturea);SELECT LAST_INSERT_ID();";
                    MySqlCommand Mcmd = new MySqlCommand(sql, cono);
                    // Comma decimals become dots, so '12,50' turns into '12.50' and the value
                    // reads as a number whatever culture formatted it.
                    Mcmd.Parameters.AddWithValue("@importo", row["totale"].ToString().Replace(",", "."));
                    Mcmd.Parameters.AddWithValue("@codiceiva", row["iva"].ToString());
                    // datadoc2 is yyyyMMdd text; GetRegistroCorrispettivi rebuilds the same format
                    // from the stored data column.
                    Mcmd.Parameters.AddWithValue("@data", row["datadoc2"].ToString());
                    Mcmd.Parameters.AddWithValue("@fattureda", row["fattureda"].ToString());
                    Mcmd.Parameters.AddWithValue("@fatturea", row["fatturea"].ToString());
                    // As in the header, only a positive id is copied through scriviInSql.
                    int id = Convert.ToInt32(Mcmd.ExecuteScalar());
                    if (id > 0)
                    {
                        sql = "insert into registro_corrispettivi_dettagli (id,id_registrocorrispettivi,importo,codiceiva,data,fattureda,fatturea) values ";
                        // Same values as the parameterised insert, now escaped and written as
                        // literals together with the id just returned.
                        sql += "(" + id.ToString() + "," + idregTestata.ToString() + ",'" + MySqlHelper.EscapeString(row["totale"].ToString().Replace(",", ".")) + "','" + MySqlHelper.EscapeString(row["iva"].ToString()) + "','" + MySqlHelper.EscapeString(row["datadoc2"].ToString()) + "','" + MySqlHelper.EscapeString(row["fattureda"].ToString()) + "','" + MySqlHelper.EscapeString(row["fatturea"].ToString()) + "');";
                        DB_Utility db = new DB_Utility(this._ip_server, this._elenco_negozi);
                        db.scriviInSql(sql, centro);
                    }
                }
                cono.Close();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Returns headers whose stored range contains the requested one: da must be on or after
        /// dal and a on or before al. With yyyyMMdd-style values, a header covering a whole month
        /// matches any range inside that month but not one that runs into the next. Returns null on
        /// any error.
        /// </summary>
        public DataTable GetElementi(daticentri centro, string da, string a)
        {
            try
            {
                string sql = "";
                MySqlConnection cono = new Connessione().connect_shop(this._ip_server, centro.nomedb); //connessione automatica
                sql = "select * from registro_corrispettivi where (@da >=dal and @a<=al)";
                MySqlDataAdapter dAdapter = new MySqlDataAdapter(sql, cono);
                dAdapter.SelectCommand.Parameters.AddWithValue("@da", da);
                dAdapter.SelectCommand.Parameters.AddWithValue("@a", a);
                DataTable data_table = new DataTable();
                dAdapter.Fill(data_table);
                cono.Close();
                return data_table;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the distinct datadoc years in carscar from the master database at _ip_server, not
        /// from a store database. It returns null on error and an empty table when carscar has no
        /// rows.
        /// </summary>
        public DataTable GetAnni()
        {
            try
            {
                string sql = "";
                MySqlConnection cono = new Connessione().connect_master(this._ip_server);
                sql = "select distinct(year(datadoc)) as anno from carscar";
                MySqlDataAdapter dAdapter = new MySqlDataAdapter(sql, cono);
                DataTable data_table = new DataTable();
                dAdapter.Fill(data_table);
                cono.Close();
                return data_table;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Same year list, read from a single store's database.
        /// </summary>
        public DataTable GetAnni_pdv(daticentri centro)
        {
            try
            {
                string sql = "";
                MySqlConnection cono = new Connessione().connect_shop(this._ip_server, centro.nomedb); //connessione automatica
                sql = "select distinct(year(datadoc)) as anno from carscar";
                MySqlDataAdapter dAdapter = new MySqlDataAdapter(sql, cono);
                DataTable data_table = new DataTable();
                dAdapter.Fill(data_table);
                cono.Close();
                return data_table;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Detail rows for one header, plus datadoc2 rebuilt from data as yyyyMMdd so they share
        /// that key with the sales query output. The long id is written into the SQL as text, and
        /// the method returns null on error.
        /// </summary>
        public DataTable GetRegistroCorrispettivi(daticentri centro, long idregTestata)
        {
            try
            {
                string sql = "";
                MySqlConnection cono = new Connessione().connect_shop(this._ip_server, centro.nomedb); //connessione automatica
                sql = "select *,convert(concat(DATE_FORMAT(data,'%Y%m%d'),''),char) as datadoc2 from registro_corrispettivi_dettagli where id_registrocorrispettivi=" + idregTestata.ToString();
                MySqlDataAdapter dAdapter = new MySqlDataAdapter(sql, cono);
                DataTable data_table = new DataTable();
                dAdapter.Fill(data_table);
                cono.Close();
                return data_table;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Every header row of the store, with no filter; only the parameter list tells this
        /// overload apart from Elenco(da, a, centro, daRiepilogoVendite).
        /// </summary>
        public DataTable Elenco(daticentri centro)
        {
            try
            {
                string sql = "";
                MySqlConnection cono = new Connessione().connect_shop(this._ip_server, centro.nomedb); //connessione automatica
                sql = "select * from registro_corrispettivi ";
                MySqlDataAdapter dAdapter = new MySqlDataAdapter(sql, cono);
                DataTable data_table = new DataTable();
                dAdapter.Fill(data_table);
                cono.Close();
                return data_table;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
