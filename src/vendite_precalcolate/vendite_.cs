/*
 * Reads precomputed sales from the master server and, per store database, annulled receipts, cash
 * closures, invalidated vouchers and withdrawals, each for a date range. Both query methods open a
 * connection through connect_master on the host stored by the constructor and fill DataTables with
 * MySqlDataAdapter. dammi_corrispettivi builds and returns its own table.
 * dammi_annullati_fondocassa_buoni fills five tables supplied by the caller, in a fixed order.
 * Range bounds come from Convert.ToDateTime on the input strings, formatted as yyyyMMdd. Any
 * exception ends the method and leaves whatever was filled up to that point.
 */
namespace AlraLix.vendite_precalcolate
{
    public class vendite_
    {
        /// <summary>
        /// Host passed to connect_master on every query; the constructor always overwrites this
        /// default.
        /// </summary>
        string ipserver = "localhost";
        System.Data.DataTable elenco_negozi = new System.Data.DataTable();
        public vendite_(string ip_server,System.Data.DataTable elenco_negozi_tutti)
        {
            ipserver = ip_server;
            elenco_negozi = elenco_negozi_tutti;
        }

        /// <summary>
        /// Returns detail rows of documents CO, RC and NCN whose datadoc falls within the range,
        /// both ends included, plus datavendita as a yyyyMMdd string. On any exception it returns
        /// the table as filled so far, which may be empty.
        /// </summary>
        public System.Data.DataTable dammi_corrispettivi(string da, string a,System.Collections.Generic.List<string> magazzini)
        {
            System.Data.DataTable restituisco_corrispettivi = new System.Data.DataTable();
            try
            {
                MySql.Data.MySqlClient.MySqlConnection conn = new LanneVanConnection.Connessione().connect_master(ipserver);
                string sql = "select *,\"\"+date_format(datadoc,'%Y%m%d') as datavendita from vendite_elaborazione_dettagli where (documento='CO' or documento='RC' or documento='NCN') and datadoc>='" + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + "' and datadoc<='" + System.Convert.ToDateTime(a).ToString("yyyyMMdd") + "'";
                System.Collections.Generic.List<MySql.Data.MySqlClient.MySqlParameter> parametri = new System.Collections.Generic.List<MySql.Data.MySqlClient.MySqlParameter>();
                // An empty list adds no store filter and no ordering, so rows for every store in
                // the range come back in server order.
                if (magazzini.Count > 0)
                {
                    sql += " and (";
                    int contatore = 0;
                    // Each store gets its own numbered parameter. With two stores the SQL gains "
                    // and ( magazzino=@magazzino1 or magazzino=@magazzino2)". A null entry is sent
                    // as an empty string.
                    foreach (string pdv in magazzini)
                    {
                        contatore++;
                        if (contatore > 1)
                            sql += " or magazzino=@magazzino" + contatore;
                        else
                            sql += " magazzino=@magazzino" + contatore;
                        parametri.Add(new MySql.Data.MySqlClient.MySqlParameter("@magazzino" + contatore, pdv ?? ""));
                    }
                    sql += ")";
                    sql += " order by id asc,idcentro asc,id_riga asc";
                }

                MySql.Data.MySqlClient.MySqlDataAdapter da_corrspettivi = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                da_corrspettivi.SelectCommand.Parameters.AddRange(parametri.ToArray());
                da_corrspettivi.Fill(restituisco_corrispettivi);
                conn.Close();
            }
            catch (System.Exception)
            {
            }

            return restituisco_corrispettivi;

        }
        /// <summary>
        /// Fills the five caller-owned tables in sequence over one connection against the database
        /// nomedb. Fill adds rows to tables that already hold data. If a query throws, the tables
        /// filled before it keep their rows and the later ones stay untouched.
        /// </summary>
        public void dammi_annullati_fondocassa_buoni(string da, string a, string nomedb, string pdv, System.Data.DataTable dt_annullati, System.Data.DataTable dt_dettagli_annullati, System.Data.DataTable dt_fiscalecassa, System.Data.DataTable dt_buoni, System.Data.DataTable dt_prelievi)
        {
            try
            {

                MySql.Data.MySqlClient.MySqlConnection conn = new LanneVanConnection.Connessione().connect_master(ipserver);
                // Backticks are doubled so the name stays one quoted identifier when it is placed
                // before each table name.
                string db = "`" + nomedb.Replace("`", "``") + "`";
                // A null store becomes an empty string for the @magazzino parameters used in the
                // third and fifth queries.
                string magazzino = pdv ?? "";

                // An annulled sale is selected if either its annulment time or its sale date lies
                // in the range. data_movimento holds a time, so its upper bound is the end of the
                // last day. The log is joined on the id and centre pair.
                string sql = "select magazzino,\"\"+date_format(l.data_movimento,'%Y%m%d') as dataannullo,\"\"+date_format(c.datadoc,'%Y%m%d') as datavendita" +
                ",l.data_movimento as dataannullo_,c.datadoc as datavendita_,totlordo as totannullato,fiscale_annullato from " + db + ".carscar as c join " + db + ".log_annulliresi as l on c.id=l.id_carscar and c.idCentro=l.idcentro_carscar where (" +
                 "(l.data_movimento>=" + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + " and l.data_movimento<=" + System.Convert.ToDateTime(a).ToString("yyyyMMdd235959") + ")" +
                 " or " +
                 "(c.datadoc>=" + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + " and c.datadoc<=" + System.Convert.ToDateTime(a).ToString("yyyyMMdd") + ")" +
                 ") and annullato='SI'";
                MySql.Data.MySqlClient.MySqlDataAdapter da_annullati = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                da_annullati.Fill(dt_annullati);
                
                // Line details of annulled non-invoice documents, with the same either-date rule.
                // The subquery exposes the log time as data_annullo so the outer select can format
                // it.
                sql = "select c.datadoc as data_vendita_,\"\"+date_format(datadoc,'%Y%m%d') as datavendita,c.data_annullo as dataannullo_,\"\"+date_format(c.data_annullo,'%Y%m%d') as dataannullo,c.magazzino,c.fiscale_annullato, d.* from (select c.*,l.data_movimento as data_annullo from " + db + ".carscar as c join " + db + ".log_annulliresi as l on c.id=l.id_carscar and c.idcentro=l.idcentro_carscar where (c.datadoc>=" + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + " and c.datadoc<=" + System.Convert.ToDateTime(a).ToString("yyyyMMdd") + ") or (l.data_movimento>=" + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + " and l.data_movimento<=" + System.Convert.ToDateTime(a).ToString("yyyyMMdd235959") + ")) as c join " + db + ".dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where annullato='SI' and fattura=0";
                MySql.Data.MySqlClient.MySqlDataAdapter da_dettagli_annullati = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                da_dettagli_annullati.Fill(dt_dettagli_annullati);


                // Each closure in the range gets the previous row's fondocassa as its opening
                // amount, since it is joined on id equal to the other row's id plus one. A closure
                // with no preceding row gets null. Withdrawals not tied to a closure
                // (idcassaeffettiva = 0) are summed per day and matched to the closure's day.
                sql = "select @magazzino as magazzino,c.*,p.* from (select c.*,c2.fondocassa as fondocassa_iniziale,\"\"+DATE_FORMAT(c.data, '%Y%m%d') as datachiusura from "+db+".cassaeffettiva as c left join " + db + ".cassaeffettiva as c2 on c.id=(c2.id+1) where c.data>=" + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + " and c.data<=" + System.Convert.ToDateTime(a).ToString("yyyyMMdd") + ")  as c left join (select sum(importo) as prelievi, DATE_FORMAT(data, '%Y%m%d') as data_prelievo  from " + db + ".prelievi where DATE_FORMAT(data, '%Y%m%d') >= " + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + " and DATE_FORMAT(data, '%Y%m%d') <= " + System.Convert.ToDateTime(a).ToString("yyyyMMdd") + " and idcassaeffettiva = 0 group by DATE_FORMAT(data, '%Y%m%d')) as p on DATE_FORMAT(c.data,'%Y%m%d')= DATE_FORMAT(p.data_prelievo, '%Y%m%d')";
                MySql.Data.MySqlClient.MySqlDataAdapter da_fiscalecassa = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                da_fiscalecassa.SelectCommand.Parameters.AddWithValue("@magazzino", magazzino);
                da_fiscalecassa.Fill(dt_fiscalecassa);


                // Vouchers invalidated within the range; invalidato_data holds a time, so the
                // upper bound is the end of the last day.
                sql = "select * from " + db + ".rc where invalidato_data>=" + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + " and invalidato_data<=" + System.Convert.ToDateTime(a).ToString("yyyyMMdd235959")+" ";
                MySql.Data.MySqlClient.MySqlDataAdapter da_buoni = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                da_buoni.Fill(dt_buoni);


                // All withdrawals in the range, with no filter on idcassaeffettiva, each stamped
                // with its day string and the store code. The adapter variable is reused for this
                // query.
                sql = "select *,\"\"+DATE_FORMAT(data, '%Y%m%d') as dataprelievo,@magazzino as magazzino from " + db + ".prelievi where DATE_FORMAT(data, '%Y%m%d') >= " + System.Convert.ToDateTime(da).ToString("yyyyMMdd") + " and DATE_FORMAT(data, '%Y%m%d') <= " + System.Convert.ToDateTime(a).ToString("yyyyMMdd");
                da_buoni = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn);
                da_buoni.SelectCommand.Parameters.AddWithValue("@magazzino", magazzino);
                da_buoni.Fill(dt_prelievi);

                conn.Close();
            }
            catch (System.Exception)
            {
                
            }
        }
    }
}
