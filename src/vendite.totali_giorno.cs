/*
 * Methods of the partial class vendite that read sales figures from MySQL. Most connect to one
 * shop's database through Connessione.connect_shop, using that shop's ip and nomedb.
 * get_totalevendutogiorno and get_totalevenduto_negozi connect to the master server at ip_server
 * through connect_master. getImei_scaricatiArt loops over every shop in elenco_negozi. Each method
 * opens its own connection, builds the SQL text, binds parameters, reads either a single aggregate
 * or a set of rows, and closes the connection in finally. No call order is needed between them.
 * Ten methods catch and discard exceptions, so a failed query yields 0 or an empty table;
 * getImei_scaricatiArt and getVendite_aliquoteIva_dettagli rethrow.
 */
#region

using System;
using System.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;

#endregion

namespace AlraLix
{
    public partial class vendite
    {
        /// <summary>
        /// Builds a table of IMEI rows for article codArt across every shop in elenco_negozi,
        /// appending rows shop by shop. Each shop runs two queries. The first takes sale lines
        /// ('CO', not annulled, dett.reso 'NO') that have a non-empty imei. The second takes lines
        /// from documents whose type has scarico '+' in npuntocassa.tipo_movimenti and that still
        /// have an imei_caricati row with stato 0. contogestore affects only the first query.
        /// </summary>
        public DataTable getImei_scaricatiArt(string codArt, bool contogestore)
        {
            // Declared outside the try so that the finally block can close whichever shop
            // connection was opened last.
            MySqlConnection Conn = null;
            var dt = new DataTable();
            try
            {
                // Every column is text except datadoc, which is typed DateTime.
                dt.Columns.Add("puntovendita");
                dt.Columns.Add("imei");
                dt.Columns.Add("documento");
                dt.Columns.Add("numerodoc");
                dt.Columns.Add("datadoc", typeof(DateTime));
                dt.Columns.Add("codice");
                dt.Columns.Add("prezzo");
                dt.Columns.Add("sconto");
                dt.Columns.Add("promo");
                // One connection is opened per shop and reassigned on each pass. The previous one is
                // closed before reassigning, and the finally block closes the last one assigned.
                var dt_elencoCentro = elenco_negozi;
                for (int i = 0; i < dt_elencoCentro.Rows.Count; i++)
                {
                    Conn?.Close();
                    Conn = new Connessione().connect_shop(dt_elencoCentro.Rows[i]["iplocal"].ToString(),
                        dt_elencoCentro.Rows[i]["nomedb"].ToString());
                    // The inner query filters dettagli_carscar by article, non-empty imei and
                    // salvadanai membership, then joins carscar on codiceordine=id and idcentro.
                    // The outer LEFT JOIN to contributo_premio through id_sotto_premio adds titolo
                    // without dropping lines that have no promo. The two aliases named c are in
                    // different scopes, so they do not clash.
                    var query_imei = "select d.*,c.titolo from (select * from (";
                    query_imei += "select * from dettagli_carscar where (codiceordine,id_riga,idcentro) ";
                    // When contogestore is false, "not" is placed between the leading and trailing
                    // spaces of the pieces around it, giving "(codiceordine,id_riga,idcentro) not
                    // in (select ...". When it is true, the list is restricted to lines that are
                    // in salvadanai_vendite under a tabella_salvadanai row with galrotro=1.
                    if (!contogestore)
                        query_imei += "not";
                    query_imei += " in (select codiceordine,id_riga,idcentro from salvadanai_vendite where id_salvadanaio in";
                    query_imei += "(select id from tabella_salvadanai where  galrotro=1";
                    query_imei += ")) and imei<>'' and codice=@codArt)";
                    query_imei +=
                        " as dett join carscar as c on (dett.codiceordine=c.id) and (dett.idcentro=c.idcentro) where documento='CO' and annullato='NO' and dett.reso='NO'";
                    query_imei +=
                        " ) as d left join contributo_premio as c on d.id_sotto_premio=c.id";
                    var myCommand = new MySqlCommand(query_imei, Conn);
                    // codArt is bound as a parameter. In this query @codArt appears only once.
                    myCommand.Parameters.AddWithValue("@codArt", codArt);
                    MySqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        var dr = dt.NewRow();
                        dr["codice"] = Convert.IsDBNull(reader["codice"])
                                           ? ""
                                           : Convert.ToString(reader["codice"]?.ToString() ?? "");
                        // The shop name comes from the elenco_negozi row being looped over, not
                        // from the query, so each row shows which shop it was read from.
                        dr["puntovendita"] = dt_elencoCentro.Rows[i]["nomecentro"].ToString();
                        dr["imei"] = Convert.IsDBNull(reader["imei"])
                                         ? ""
                                         : Convert.ToString(reader["imei"]?.ToString() ?? "");
                        dr["documento"] = Convert.IsDBNull(reader["documento"])
                                              ? ""
                                              : Convert.ToString(reader["documento"]?.ToString() ?? "");
                        dr["numerodoc"] = Convert.IsDBNull(reader["numerodoc"])
                                              ? ""
                                              : Convert.ToString(reader["numerodoc"]?.ToString() ?? "");
                        // Only the date part is kept, as dd/MM/yyyy text, before it is stored in
                        // the DateTime column.
                        string datadoc = Convert.IsDBNull(reader["datadoc"])
                                             ? ""
                                             : Convert.ToDateTime(reader["datadoc"]).ToString("dd/MM/yyyy");
                        dr["datadoc"] = datadoc;
                        // The value is re-parsed and printed with two decimals under the current
                        // culture, so 12.5 becomes "12,50" with a comma-decimal culture. The
                        // DBNull fallback is the fixed text "0,00".
                        dr["prezzo"] = Convert.IsDBNull(reader["prezzo"])
                                           ? "0,00"
                                           : Convert.ToDouble(reader["prezzo"]?.ToString() ?? "").ToString("N2");
                        dr["sconto"] = Convert.IsDBNull(reader["sconto"])
                                           ? "0,00"
                                           : Convert.ToDouble(reader["sconto"]?.ToString() ?? "").ToString("N2");
                        // titolo comes from the LEFT JOIN. A line without a matching
                        // contributo_premio row gets NULL, and therefore an empty promo.
                        dr["promo"] = Convert.IsDBNull(reader["titolo"])
                                          ? ""
                                          : Convert.ToString(reader["titolo"]?.ToString() ?? "");
                        dt.Rows.Add(dr);
                    }
                    // The first reader is closed before the second command runs on the same
                    // connection, because a MySQL connection serves only one open reader at a
                    // time.
                    reader.Close();
                    // This query returns a constant empty titolo, so promo is always "" for these
                    // rows. Documents of type 'CO' and causali 'TRA' and 'ASS' are left out. Only
                    // documents whose type has scarico='+' count.
                    query_imei =
                        "select c.*,i.imei from (select c.id,c.idCentro,c.documento,c.numerodoc,c.datadoc,d.prezzo,d.sconto,'' as titolo from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) ";
                    query_imei +=
                        " where c.documento in (select codice from npuntocassa.tipo_movimenti where scarico='+') and d.codice=@codArt and c.documento<>'CO' and c.causale<>'TRA' and c.causale<>'ASS') as c join ";
                    query_imei +=
                        " imei_caricati as i on (c.id=i.id_doc) and (c.idcentro=i.idcentro) where i.stato=0 and i.codice=@codArt";
                    myCommand = new MySqlCommand(query_imei, Conn);
                    myCommand.Parameters.AddWithValue("@codArt", codArt);
                    reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        // These rows fill every column except codice, which stays DBNull for IMEIs
                        // found through loaded documents.
                        var dr = dt.NewRow();
                        dr["puntovendita"] = dt_elencoCentro.Rows[i]["nomecentro"].ToString();
                        dr["imei"] = Convert.IsDBNull(reader["imei"])
                                         ? ""
                                         : Convert.ToString(reader["imei"]?.ToString() ?? "");
                        dr["documento"] = Convert.IsDBNull(reader["documento"])
                                              ? ""
                                              : Convert.ToString(reader["documento"]?.ToString() ?? "");
                        dr["numerodoc"] = Convert.IsDBNull(reader["numerodoc"])
                                              ? ""
                                              : Convert.ToString(reader["numerodoc"]?.ToString() ?? "");
                        string datadoc = Convert.IsDBNull(reader["datadoc"])
                                             ? ""
                                             : Convert.ToDateTime(reader["datadoc"]).ToString("dd/MM/yyyy");
                        dr["datadoc"] = datadoc;
                        dr["prezzo"] = Convert.IsDBNull(reader["prezzo"])
                                           ? "0,00"
                                           : Convert.ToDouble(reader["prezzo"]?.ToString() ?? "").ToString("N2");
                        dr["sconto"] = Convert.IsDBNull(reader["sconto"])
                                           ? "0,00"
                                           : Convert.ToDouble(reader["sconto"]?.ToString() ?? "").ToString("N2");
                        dr["promo"] = Convert.IsDBNull(reader["titolo"])
                                          ? ""
                                          : Convert.ToString(reader["titolo"]?.ToString() ?? "");
                        dt.Rows.Add(dr);
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Rethrown to the caller. The finally block still runs and closes the connection.
                throw ex;
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns one shop's sales total for a day as the sum of qta*prezzo-sconto over 'CO' lines
        /// that are not annulled. For example, qta 2, prezzo 10.00 and sconto 1.50 add 18.50. The
        /// RIGHT JOIN to articolo is followed by WHERE articolo.escludi_da_vendita=0, which rejects
        /// lines without a matching article because NULL fails the test. It therefore behaves as an
        /// inner join.
        /// </summary>
        public double getTotaleIncassato_giorno(string data, daticentri centro)
        {
            double dati = 0;
            MySqlConnection Conn = null;
            try
            {
                var connessione = new Connessione();
                string dbName = centro.nomedb;
                string ip = centro.ip;
                Conn = connessione.connect_shop(ip, dbName);
                string query =
                    "select sum(qta*prezzo-dt.sconto) as totale from (select d.* from articolo RIGHT join (select d.* from dettagli_carscar as d join carscar as c on c.id=d.codiceordine and c.idcentro=d.idcentro where documento='CO'";
                // datadoc>=@data and datadoc<=@data together select the single day given in data.
                query +=
                    " and annullato='NO' and datadoc>=@data and datadoc<=@data) as d on articolo.Codice=d.Codice where articolo.escludi_da_vendita=0) as dt ";
                var myCommand = new MySqlCommand(query, Conn);
                myCommand.Parameters.AddWithValue("@data", data);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                // An aggregate without GROUP BY always returns exactly one row, so a single Read
                // is enough. When no line matches, the sum is NULL and the result becomes 0.
                myReader.Read();
                dati = Convert.IsDBNull(myReader["totale"])
                           ? 0.0f
                           : Convert.ToDouble(myReader["totale"]);
                myReader.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Returns one row per article group for a day. The inner query sums each code's 'CO'
        /// non-annulled lines, rounded to two decimals, together with its quantity. The outer query
        /// joins articolo with target 0 and adds those per-code figures by idgruppo and
        /// idsottogruppo. For example, codes totalling 10.00 and 5.50 in the same group give one
        /// row of 15.50. The output carries famiglia and categoria, ordered by descrizione.
        /// </summary>
        public DataTable getincassatogiorno_pergruppoesottogruppo(string data, daticentri centro)
        {
            var dati = new DataTable();
            MySqlConnection Conn = null;
            try
            {
                var connessione = new Connessione();
                string dbName = centro.nomedb;
                string ip = centro.ip;
                Conn = connessione.connect_shop(ip, dbName);
                string query =
                    "select a.famiglia,a.categoria,sum(d.totale) as totale,sum(d.qta) as qta from (select d.codice,round(ifnull(sum((d.qta*d.prezzo)-d.sconto),0),2) as totale,sum(d.qta) as qta from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.documento='CO' and c.annullato='NO' and ";
                query +=
                    " c.datadoc = @data group by codice) as d join articolo as a on d.codice = a.codice where a.target = 0  group by idgruppo,idsottogruppo order by descrizione asc";
                var adapter = new MySqlDataAdapter(query, Conn);
                adapter.SelectCommand.Parameters.AddWithValue("@data", data);
                // Fill creates the columns from the result. On any exception the caught error
                // leaves the table as it was, often with no columns.
                adapter.Fill(dati);
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Uses the same per-code aggregation as getincassatogiorno_pergruppoesottogruppo, but
        /// returns one row per article with descrizione, famiglia and categoria instead of adding
        /// codes together by group.
        /// </summary>
        public DataTable getdettaglioincassatogiorno_congruppoesottogruppo(string data, daticentri centro)
        {
            var dati = new DataTable();
            MySqlConnection Conn = null;
            try
            {
                var connessione = new Connessione();
                string dbName = centro.nomedb;
                string ip = centro.ip;
                Conn = connessione.connect_shop(ip, dbName);
                string query =
                    "select d.*,a.descrizione,a.famiglia,a.categoria from (select d.codice,round(ifnull(sum((d.qta*d.prezzo)-d.sconto),0),2) as totale,sum(d.qta) as qta from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.documento='CO' and c.annullato='NO' and ";
                query +=
                    " c.datadoc = @data group by codice) as d join articolo as a on d.codice = a.codice where a.target = 0  group by codice order by descrizione asc";
                var adapter = new MySqlDataAdapter(query, Conn);
                adapter.SelectCommand.Parameters.AddWithValue("@data", data);
                adapter.Fill(dati);
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Reads a shop's day total from the master table vendite_elaborazione_dettagli, filtered
        /// by idcentro = centro.codice, documents 'CO' or 'RC', and the date. Quantities are
        /// multiplied by -1 before being summed. For example, rows with qta -2 and prezzo 10 plus
        /// sconto 1 give 20-1 = 19. The result is a single row with pdv (the magazzino), id, totale
        /// and the server's now().
        /// </summary>
        public DataTable get_totalevendutogiorno(string data, daticentri centro)
        {
            var dati = new DataTable();
            MySqlConnection Conn = null;
            try
            {
                int codice = centro.codice;
                Conn = new Connessione().connect_master(ip_server);
                // The shop code and database name are written into the text, while pdv and data
                // are bound. The acconto code is read from the shop's own configurazioni table
                // through nomedb, so the master connection must be able to see that schema. ifnull
                // turns a missing code into '', which then excludes only lines with an empty code.
                string query = "select @pdv as pdv," + centro.codice +
                        " as id,ifnull(sum(qta*-1*prezzo)-sum(sconto),0) as totale ,now() as ora from vendite_elaborazione_dettagli where (documento='CO' or documento='RC')  and idcentro=" +
                        codice + " and datadoc=@data" +
                        " and codice <> (select ifnull(cod_acconto_ordine,'') as cod_acconto_ordine from " +
                        centro.nomedb + ".configurazioni) and totale>0";
                var adapter = new MySqlDataAdapter(query, Conn);
                adapter.SelectCommand.Parameters.AddWithValue("@pdv", centro.magazzino);
                adapter.SelectCommand.Parameters.AddWithValue("@data", data);
                adapter.Fill(dati);
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Returns one row per shop (magazzino, idcentro, totale) for the shops in dt_negozi over
        /// an inclusive date range. It uses the same sign flip and acconto exclusion as
        /// get_totalevendutogiorno.
        /// </summary>
        public DataTable get_totalevenduto_negozi(DataTable dt_negozi, string dal, string al)
        {
            var dati = new DataTable();
            MySqlConnection Conn = null;
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                // dal and al are parsed under the current culture and written unquoted as yyyyMMdd
                // numbers. A string that cannot be parsed throws inside the try, and the table
                // comes back empty. Here configurazioni is unqualified, so it is read from the
                // master connection's default database.
                string query =
                    "select magazzino,idcentro,ifnull(sum(qta*-1*prezzo)-sum(sconto),0) as totale from vendite_elaborazione_dettagli where (documento='CO' or documento='RC')  and idcentro in " +
                    new Statement().crea_query_negozi(dt_negozi, false) + " and datadoc>=" +
                    Convert.ToDateTime(dal).ToString("yyyyMMdd") + " and datadoc<=" +
                    Convert.ToDateTime(al).ToString("yyyyMMdd") +
                    " and codice <> (select ifnull(cod_acconto_ordine,'') as cod_acconto_ordine from configurazioni) and totale>0 group by idcentro";
                var adapter = new MySqlDataAdapter(query, Conn);
                adapter.Fill(dati);
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Same sum as getTotaleIncassato_giorno, but only for documents whose carscar header has
        /// reso='SI'. Here escludi_da_vendita=0 sits in the ON clause of an inner join, which
        /// filters in the same way as a WHERE would.
        /// </summary>
        public double getTotaleResi_giorno(string data, daticentri centro)
        {
            double dati = 0;
            MySqlConnection Conn = null;
            try
            {
                var connessione = new Connessione();
                string dbName = centro.nomedb;
                string ip = centro.ip;
                Conn = connessione.connect_shop(ip, dbName);
                string query =
                    "select sum(qta*prezzo-dt.sconto) as totale from (select d.* from articolo join (select d.* from dettagli_carscar as d join carscar as c on c.id=d.codiceordine and c.idcentro=d.idcentro where documento='CO'";
                query +=
                    " and annullato='NO' and c.reso='SI' and datadoc>=@data and datadoc<=@data) as d on articolo.Codice=d.Codice and articolo.escludi_da_vendita=0) as dt ";
                var myCommand = new MySqlCommand(query, Conn);
                myCommand.Parameters.AddWithValue("@data", data);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                myReader.Read();
                dati = Convert.IsDBNull(myReader["totale"])
                           ? 0.0f
                           : Convert.ToDouble(myReader["totale"]);
                myReader.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Sums only the lines whose code equals codArt_acconto on 'CO' documents of the day that
        /// are not annulled. Because the escludi_da_vendita test is in the ON clause of a RIGHT
        /// JOIN, every acconto line stays in the sum. This holds even when the article is missing
        /// or flagged as excluded: the test only decides whether the article columns are filled.
        /// </summary>
        public double getTotaleAcconti_giorno(string data, daticentri centro, string codArt_acconto)
        {
            double dati = 0;
            MySqlConnection Conn = null;
            try
            {
                var connessione = new Connessione();
                string dbName = centro.nomedb;
                string ip = centro.ip;
                Conn = connessione.connect_shop(ip, dbName);
                string query =
                    "select sum(qta*prezzo-dt.sconto) as totale from (select d.* from articolo RIGHT join (select d.* from (select * from dettagli_carscar where codice=@codArt_acconto" +
                    ") as d join carscar as c on c.id=d.codiceordine and c.idcentro=d.idcentro where documento='CO'";
                query +=
                    " and annullato='NO' and datadoc>=@data and datadoc<=@data) as d on articolo.Codice=d.Codice and articolo.escludi_da_vendita=0) as dt ";
                var myCommand = new MySqlCommand(query, Conn);
                myCommand.Parameters.AddWithValue("@codArt_acconto", codArt_acconto);
                myCommand.Parameters.AddWithValue("@data", data);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                myReader.Read();
                dati = Convert.IsDBNull(myReader["totale"])
                           ? 0.0f
                           : Convert.ToDouble(myReader["totale"]);
                myReader.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Here centro is a shop name, not a daticentri. The shop's address and database are looked
        /// up through DB_Utility, and the first returned row is used. The local elenco_negozi
        /// shadows the field, which is passed in as this.elenco_negozi.
        /// </summary>
        public double getTotAccontiAnnullati(string data, string centro, string misuratore)
        {
            double dati = 0;
            MySqlConnection Conn = null;
            try
            {
                var connessione = new Connessione();
                DataTable elenco_negozi = new DB_Utility(ip_server, this.elenco_negozi).dammi_dati_centroByNome(centro);
                string ip = elenco_negozi.Rows[0]["iplocal"].ToString();
                string dbName = elenco_negozi.Rows[0]["nomedb"].ToString();
                Conn = connessione.connect_shop(ip, dbName);
                // Adds up prelievi amounts on the given day whose note contains "ANNULLO ORDINE
                // CLIENTE", with idCassaEffettiva 0 and daCassetto '0'. DATE(data) drops the time
                // part so that the whole day matches.
                string query =
                    "select sum(importo) as totPrelieviAnnulloOC from prelievi where  DATE(data)=@data" +
                    " and idCassaEffettiva=0";
                // An empty misuratore means all registers. The @misuratore parameter is still
                // bound below, but it is unused in that case.
                if (misuratore != "")
                    query += " and misuratore=@misuratore";
                query += " and daCassetto='0' and note like '%ANNULLO ORDINE CLIENTE%'";
                var myCommand = new MySqlCommand(query, Conn);
                myCommand.Parameters.AddWithValue("@data", data);
                myCommand.Parameters.AddWithValue("@misuratore", misuratore);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                myReader.Read();
                dati = Convert.IsDBNull(myReader["totPrelieviAnnulloOC"])
                           ? 0.0f
                           : Convert.ToDouble(myReader["totPrelieviAnnulloOC"]);
                myReader.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Returns the day's sum of the stored totale column of dettagli_carscar, not
        /// qta*prezzo-sconto. It covers lines whose 'CO' header is annulled ('SI') and has
        /// fiscale_annullato=0.
        /// </summary>
        public double getTotaleAnnuliNonfiscali_giorno(string data, daticentri centro)
        {
            double dati = 0;
            MySqlConnection Conn = null;
            try
            {
                var connessione = new Connessione();
                string dbName = centro.nomedb;
                string ip = centro.ip;
                Conn = connessione.connect_shop(ip, dbName);
                string query =
                    "select sum(totale) as tot from dettagli_carscar where 1=1";
                query +=
                    " and (CodiceOrdine,idCentro) in (select id,idcentro from carscar where documento='CO' and fiscale_annullato=0";
                query += " and datadoc>=@data and datadoc<=@data  and annullato='SI')";
                var myCommand = new MySqlCommand(query, Conn);
                myCommand.Parameters.AddWithValue("@data", data);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                myReader.Read();
                dati = Convert.IsDBNull(myReader["tot"])
                           ? 0.0f
                           : Convert.ToDouble(myReader["tot"]);
                myReader.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Sums the day's lines that fall under tabella_salvadanai entries with galrotro=1 and
        /// valore '-'. The first branch takes lines where the article is scontrino 'SI' but the
        /// line is 'NO', or where the article is a service (artservizio=1) attached to such a
        /// salvadanaio. The second branch takes non-service, non-receipted lines whose
        /// (id_sotto_premio, codice) matches an articoli_premi_salvadanai row with valore&gt;0 for
        /// such a salvadanaio. Articles with escludi_da_vendita set are ignored in both.
        /// </summary>
        public double getTotaleContoGalrotro_giorno(string data, daticentri centro)
        {
            double dati = 0;
            MySqlConnection Conn = null;
            try
            {
                var connessione = new Connessione();
                string dbName = centro.nomedb;
                string ip = centro.ip;
                Conn = connessione.connect_shop(ip, dbName);
                string query =
                    "select sum(totConto) as totConto from (";
                query += " select sum((dett.prezzo*dett.qta)-dett.sconto) as totConto from ";
                query += " (select dc.*,a.salvadanaio,a.artservizio,a.scontrino  from (select d.* from dettagli_carscar as d join carscar as c  on (c.id=d.codiceordine) and (d.idcentro=c.idcentro) where documento='CO'";
                query += " and datadoc>=@data and datadoc<=@data" +
                         " and annullato='NO') as dc";
                query +=
                    " join articolo as a on dc.codice=a.codice where a.escludi_da_vendita=0 and ((a.scontrino='SI' and dc.scontrino='NO') or (a.artservizio=1 and a.salvadanaio in (select id from tabella_salvadanai where galrotro=1 and valore='-'))))";
                query += " as dett  ";
                // Each branch is a single-row aggregate, and the outer sum adds them. SUM skips a
                // NULL branch, and if both are NULL the method returns 0.
                query += " UNION ";
                query +=
                    " select sum((prezzo*qta)-sconto) as totConto from ";
                query += " (select d.sconto,d.qta,d.prezzo,d.id_sotto_premio,d.codice from articolo as a join (select d.* from dettagli_carscar as d join   carscar as c  on (c.id=d.codiceordine) and (d.idcentro=c.idcentro) where documento='CO'";
                query += " and datadoc>=@data and datadoc<=@data" +
                         " and annullato='NO') as d on a.codice=d.codice ";
                query +=
                    " where a.escludi_da_vendita=0 and a.scontrino='NO' and d.scontrino='NO' and artservizio=0  ) as vend";
                query +=
                    " join articoli_premi_salvadanai as a on (vend.id_sotto_premio,vend.codice)=(a.idcontributo,a.codice) ";
                query +=
                    " where a.valore>0 and a.idsalvadanaio in (select id from tabella_salvadanai where galrotro=1 and valore='-')";
                query +=
                    " ) as totale";
                var myCommand = new MySqlCommand(query, Conn);
                myCommand.Parameters.AddWithValue("@data", data);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                myReader.Read();
                dati = Convert.IsDBNull(myReader["totConto"])
                           ? 0.0f
                           : Convert.ToDouble(myReader["totConto"]);
                myReader.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                Conn.Close();
            }
            return dati;
        }

        /// <summary>
        /// Returns per-line receipt detail for one day and one VAT rate. The scontrino argument
        /// chooses receipted or unreceipted lines. The lines that count towards the carrier account
        /// are excluded, using the same two rules as getTotaleContoGalrotro_giorno. Unlike the
        /// other totals, errors are rethrown.
        /// </summary>
        public DataTable getVendite_aliquoteIva_dettagli(string data, daticentri centro, string iva, bool scontrino)
        {
            MySqlConnection Conn = null;
            var dati = new DataTable();
            try
            {
                // All columns are text. Numbers and dates are formatted before being stored.
                dati.Columns.Add("numerodoc");
                dati.Columns.Add("codice");
                dati.Columns.Add("descrizione");
                dati.Columns.Add("datadoc");
                dati.Columns.Add("qta");
                dati.Columns.Add("prezzo");
                dati.Columns.Add("sconto");
                dati.Columns.Add("operatore");
                var connessione = new Connessione();
                string dbName = centro.nomedb;
                string ip = centro.ip;
                Conn = connessione.connect_shop(ip, dbName);
                string query = "";
                // The RIGHT JOIN keeps lines with no matching article; their descrizione then
                // becomes "". The article's rate is renamed ivaArt, so it plays no part in the
                // iva=@iva test appended below.
                query =
                    "select numerodoc,codice,descrizione,datadoc,ora,qta,prezzo,dt.sconto,dt.operatore from carscar join (select articolo.Descrizione,articolo.iva as ivaArt,dettagli_carscar.* from articolo right join dettagli_carscar on articolo.Codice=dettagli_carscar.Codice  where 1=1 ";
                // The exclusion list is wrapped in a derived table, aliased pippo, so MySQL can
                // use it inside NOT IN on the same tables. The promo join here matches on
                // both idcontributo and the article code.
                query +=
                    " and (dettagli_carscar.CodiceOrdine,dettagli_carscar.id_riga) not in ( select * from ( select CodiceOrdine,id_riga from (select dc.*,a.salvadanaio,a.artservizio,a.scontrino  from dettagli_carscar as dc join articolo as a on dc.codice=a.codice where (a.scontrino='SI' and dc.scontrino='NO') or (artservizio=1 and a.salvadanaio in (select id from tabella_salvadanai where galrotro=1 and valore='-'))) as dett where (codiceordine,idcentro) in (select id,idcentro from carscar where documento='CO' and  datadoc=@data" +
                    " and annullato='NO')";
                query += " UNION";
                query +=
                    " select CodiceOrdine,id_riga from ( select d.CodiceOrdine,d.id_riga,d.sconto,d.qta,d.prezzo,d.id_sotto_premio,d.codice from articolo as a join dettagli_carscar as d on a.codice=d.codice where a.scontrino='NO' and d.scontrino='NO' and (d.CodiceOrdine,d.idCentro) in (select id,idCentro from carscar  where documento='CO' and annullato='NO' and datadoc=@data" +
                    ")) as vend join articoli_premi_salvadanai as a on (vend.id_sotto_premio,vend.codice)=(a.idcontributo,a.codice) where a.valore>0 and a.idsalvadanaio in (select id from tabella_salvadanai ";
                query += " where galrotro=1 and valore='-')) as pippo  )) as dt ";
                query +=
                    " where carscar.id=dt.codiceOrdine and carscar.idCentro=dt.idCentro and documento='CO' and annullato='NO' and datadoc=@data";
                if (scontrino)
                {
                    query += " and scontrino='Si' ";
                }
                else
                {
                    query += " and scontrino='No' ";
                }
                // desc applies only to ora: rows are ordered by datadoc ascending and, within a
                // date, by ora descending.
                query += " and iva=@iva order by datadoc,ora desc";
                var myCommand = new MySqlCommand(query, Conn);
                myCommand.Parameters.AddWithValue("@data", data);
                myCommand.Parameters.AddWithValue("@iva", iva);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dati.NewRow();
                    dr["numerodoc"] = Convert.IsDBNull(myReader["numerodoc"])
                                          ? ""
                                          : Convert.ToString(myReader["numerodoc"]?.ToString() ?? "");
                    dr["codice"] = Convert.IsDBNull(myReader["codice"])
                                       ? ""
                                       : Convert.ToString(myReader["codice"]?.ToString() ?? "");
                    dr["descrizione"] = Convert.IsDBNull(myReader["descrizione"])
                                            ? ""
                                            : Convert.ToString(myReader["descrizione"]?.ToString() ?? "");
                    string datadoc = Convert.IsDBNull(myReader["datadoc"])
                                         ? ""
                                         : Convert.ToString(myReader["datadoc"]?.ToString() ?? "");
                    string ora = Convert.IsDBNull(myReader["ora"])
                                     ? ""
                                     : Convert.ToString(myReader["ora"]?.ToString() ?? "");
                    // Keeps the first ten characters of the date's text under the current culture;
                    // with a dd/MM/yyyy HH:mm:ss culture that is the date. The ora value read
                    // above is then appended after a space.
                    datadoc = datadoc.Substring(0, 10) + " " + ora;
                    dr["datadoc"] = datadoc;
                    dr["qta"] = Convert.IsDBNull(myReader["qta"])
                                    ? ""
                                    : Convert.ToString(myReader["qta"]?.ToString() ?? "");
                    // prezzo and sconto are converted straight from the reader value, not
                    // re-parsed from text, and then printed with two decimals under the current
                    // culture.
                    double prezzo = Convert.IsDBNull(myReader["prezzo"])
                                        ? 0
                                        : Convert.ToDouble(myReader["prezzo"]);
                    dr["prezzo"] = prezzo.ToString("N2") ?? "";
                    double sconto = Convert.IsDBNull(myReader["sconto"])
                                        ? 0
                                        : Convert.ToDouble(myReader["sconto"]);
                    dr["sconto"] = sconto.ToString("N2") ?? "";
                    dr["operatore"] = Convert.IsDBNull(myReader["operatore"])
                                          ? ""
                                          : Convert.ToString(myReader["operatore"]?.ToString() ?? "");
                    dati.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception ex)
            {
                // Rethrown to the caller after the finally block closes the connection.
                throw ex;
            }
            finally
            {
                Conn.Close();
            }

            return dati;
        }
    }
}
