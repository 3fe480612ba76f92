/*
 * Reads and updates sale vouchers and sales documents in MySQL, using the class's ip_server and
 * elenco_negozi fields. getElencoBuoni reads vouchers from a shop database's rc table, left-joined
 * with their promotion settings, and flattens each row into a mostly text DataTable with formatted
 * dates and merged tax-code and address fields. invalida_buono resolves a point of sale by name,
 * marks one voucher invalid there and hands the same SQL text to DB_Utility.scriviInSql.
 * getVenduto_perFormSpese returns sold receipt lines with a computed margin. The last two methods
 * work on the master database: libera_Operazione_CarScar_daElborazione detaches a sale from its
 * elaboration, and modifica_operatore_vendita changes the sale's operator, logs the change and
 * forwards the statements to the shop through scriviSqlInLocale.
 */
using System;
using System.Data;
using VodaPcConnection;
using MySql.Data.MySqlClient;
using MiraOposDll;
using System.Windows.Forms;
using System.Globalization;
using System.Net.Mail;

namespace AlraLix
{
    public partial class vendite
    {
        /// <summary>
        /// nomecentro and idcentro are never queried; they are copied into every row. valido
        /// "VALIDI" keeps buonovalido='SI', "NON VALIDI" keeps 'NO', and any other value applies no
        /// validity filter. The date range is applied only when both dal and al are non-empty, and
        /// the bounds are sent as strings for MySQL to compare with databuono.
        /// </summary>
        public DataTable getElencoBuoni(string nomecentro, string nomedb, string idcentro, string valido, string dal, string al)
        {
            MySqlConnection conn = null;
            DataTable tbb = new DataTable();
            string sql = "";
            try
            {
                // Every column is text except databuono (DateTime) and totbuono (decimal), so
                // dates shown in the grid are stored as dd/MM/yyyy strings.
                tbb.Columns.Add("id");
                tbb.Columns.Add("id_configBuono");
                tbb.Columns.Add("mess_configBuono");
                tbb.Columns.Add("idCarscar");
                tbb.Columns.Add("idCentro");
                tbb.Columns.Add("pdv");
                tbb.Columns.Add("tipoBuono");
                tbb.Columns.Add("cliente");
                tbb.Columns.Add("cf_pi");
                tbb.Columns.Add("indirizzo");
                tbb.Columns.Add("datavendita");
                tbb.Columns.Add("numScont1");
                tbb.Columns.Add("numbuono");
                tbb.Columns.Add("databuono", typeof(DateTime));
                tbb.Columns.Add("buonovalido");
                tbb.Columns.Add("cbuono");
                tbb.Columns.Add("totbuono", typeof(decimal));
                tbb.Columns.Add("idoperatore");
                tbb.Columns.Add("operatore");
                tbb.Columns.Add("invalidato_data");
                tbb.Columns.Add("invalidato_note");
                tbb.Columns.Add("invalidato_idoperatore");
                tbb.Columns.Add("invalidato_operatore");
                tbb.Columns.Add("invalidato_idCarscar");
                tbb.Columns.Add("idprelievo");
                tbb.Columns.Add("validoDal");
                tbb.Columns.Add("validoAl");
                tbb.Columns.Add("dataPrimaEmissione");
                // The shop database is reached on ip_server with the given nomedb, not on an
                // address looked up from the point-of-sale list as the other methods do.
                conn = new Connessione().connect_shop(ip_server, nomedb);
                sql = "select rc.*,b.tipo_promozione as id_configBuono,b.msg as mess_configBuono from ";
                // Only rows with a non-empty cbuono are treated as vouchers.
                sql += "(select *  from rc where cbuono<>''";
                if (valido.Equals("VALIDI")) sql += " and buonovalido='SI'";
                else if (valido.Equals("NON VALIDI")) sql += " and buonovalido='NO'";
                if (!dal.Equals("") && !al.Equals(""))
                {
                    sql += " and (databuono>=@dal and databuono<=@al)";
                }
                sql += ") as rc left join ";
                // The left join keeps vouchers with no promotion; their id_configBuono and
                // mess_configBuono come back null and end up as "". The row comparison matches the
                // pair (idCarscar, id) against (id_carscar, id_buono).
                sql += " (select bp.*,cb.msg from buoni_promozioni as bp join configurazione_buoni as cb on tipo_promozione = cb.id) as b on(rc.idCarscar, rc.id) = (b.id_carscar, b.id_buono)";
                sql += " order by dataBuono desc";
                MySqlCommand cm = new MySqlCommand(sql, conn);
                // Both parameters are always added even when the date clause was not appended;
                // unreferenced parameters do not change the query.
                cm.Parameters.AddWithValue("@dal", dal);
                cm.Parameters.AddWithValue("@al", al);
                MySqlDataReader rs = cm.ExecuteReader();
                while (rs.Read())
                {
                    DataRow nr = tbb.NewRow();
                    nr["id"] = Convert.IsDBNull(rs["id"]) ? "" : Convert.ToString(rs["id"].ToString());
                    nr["id_configBuono"] = Convert.IsDBNull(rs["id_configBuono"]) ? "" : Convert.ToString(rs["id_configBuono"].ToString());
                    nr["mess_configBuono"] = Convert.IsDBNull(rs["mess_configBuono"]) ? "" : Convert.ToString(rs["mess_configBuono"].ToString());
                    nr["idCarscar"] = Convert.IsDBNull(rs["idCarscar"]) ? "" : Convert.ToString(rs["idCarscar"].ToString());
                    nr["idCentro"] = idcentro;
                    nr["pdv"] = nomecentro;
                    nr["cliente"] = Convert.IsDBNull(rs["nomeCognome"]) ? "" : Convert.ToString(rs["nomeCognome"].ToString());
                    string cf = "";
                    string s1 = Convert.IsDBNull(rs["cf"]) ? "" : Convert.ToString(rs["cf"].ToString());
                    string s2 = Convert.IsDBNull(rs["piva"]) ? "" : Convert.ToString(rs["piva"].ToString());
                    // For example cf "ABC" and piva "123" give "ABC - 123"; with only one of them
                    // set, that value alone is used; with neither, the field stays empty.
                    if (!s1.Equals("") && !s2.Equals(""))
                        cf = s1 + " - " + s2;
                    else if (!s1.Equals(""))
                        cf = s1;
                    else if (!s2.Equals(""))
                        cf = s2;
                    nr["cf_pi"] = cf;
                    string indirizzo = Convert.IsDBNull(rs["indirizzo"]) ? "" : Convert.ToString(rs["indirizzo"].ToString());
                    string cap = Convert.IsDBNull(rs["cap"]) ? "" : Convert.ToString(rs["cap"].ToString());
                    string prov = Convert.IsDBNull(rs["provincia"]) ? "" : Convert.ToString(rs["provincia"].ToString());
                    string citta = Convert.IsDBNull(rs["citta"]) ? "" : Convert.ToString(rs["citta"].ToString());
                    // Parts are joined with single spaces even when empty, so a row with only city
                    // "Roma" gives "  Roma"; the province is appended in parentheses only when
                    // present.
                    indirizzo = indirizzo + " " + cap + " " + citta;
                    if (!prov.Equals(""))
                        indirizzo = indirizzo + " (" + prov + ")";
                    nr["indirizzo"] = indirizzo;
                    string dv = "";
                    // A data1 value that cannot be read as a date leaves datavendita empty instead
                    // of aborting the whole list; the same pattern is used for the other optional
                    // dates below.
                    try
                    {
                        dv = Convert.IsDBNull(rs["data1"]) ? "" : Convert.ToDateTime(rs["data1"]).ToString("dd/MM/yyyy");
                    }
                    catch (Exception) { }
                    nr["datavendita"] = dv;
                    nr["numScont1"] = Convert.IsDBNull(rs["numScont1"]) ? "" : Convert.ToString(rs["numScont1"].ToString());
                    nr["numbuono"] = Convert.IsDBNull(rs["numbuono"]) ? "" : Convert.ToString(rs["numbuono"].ToString());
                    // The formatted string is assigned to the DateTime column, so the row converts
                    // it back to a DateTime on assignment.
                    nr["databuono"] = Convert.IsDBNull(rs["databuono"]) ? "" : Convert.ToDateTime(rs["databuono"]).ToString("dd/MM/yyyy");
                    nr["buonovalido"] = Convert.IsDBNull(rs["buonovalido"]) ? "" : Convert.ToString(rs["buonovalido"].ToString());
                    nr["cbuono"] = Convert.IsDBNull(rs["cbuono"]) ? "" : Convert.ToString(rs["cbuono"].ToString());
                    // A null total becomes 0; otherwise the value goes through its text form, so
                    // Convert.ToDecimal parses it with the current culture's decimal separator.
                    nr["totbuono"] = Convert.IsDBNull(rs["totbuono"]) ? 0 : Convert.ToDecimal(rs["totbuono"].ToString());
                    nr["idoperatore"] = Convert.IsDBNull(rs["idoperatore"]) ? "" : Convert.ToString(rs["idoperatore"].ToString());
                    nr["operatore"] = Convert.IsDBNull(rs["operatore"]) ? "" : Convert.ToString(rs["operatore"].ToString());
                    nr["invalidato_note"] = Convert.IsDBNull(rs["invalidato_note"]) ? "" : Convert.ToString(rs["invalidato_note"].ToString());
                    string dt4 = "";
                    try
                    {
                        dt4 = Convert.IsDBNull(rs["invalidato_data"]) ? "" : Convert.ToDateTime(rs["invalidato_data"]).ToString("dd/MM/yyyy");
                    }
                    catch (Exception) { }
                    nr["invalidato_data"] = dt4;
                    nr["invalidato_idoperatore"] = Convert.IsDBNull(rs["invalidato_idoperatore"]) ? "" : Convert.ToString(rs["invalidato_idoperatore"].ToString());
                    nr["invalidato_operatore"] = Convert.IsDBNull(rs["invalidato_operatore"]) ? "" : Convert.ToString(rs["invalidato_operatore"].ToString());
                    nr["invalidato_idCarscar"] = Convert.IsDBNull(rs["invalidato_idCarscar"]) ? "" : Convert.ToString(rs["invalidato_idCarscar"].ToString());
                    nr["idprelievo"] = Convert.IsDBNull(rs["idprelievo"]) ? "" : Convert.ToString(rs["idprelievo"].ToString());
                    nr["tipoBuono"] = Convert.IsDBNull(rs["tipoBuono"]) ? "" : Convert.ToString(rs["tipoBuono"].ToString());
                    string dt1 = "";
                    try
                    {
                        dt1 = Convert.IsDBNull(rs["valido_dal"]) ? "" : Convert.ToDateTime(rs["valido_dal"]).ToString("dd/MM/yyyy");
                    }
                    catch (Exception) { }
                    nr["validoDal"] = dt1;
                    string dt2 = "";
                    try
                    {
                        dt2 = Convert.IsDBNull(rs["valido_al"]) ? "" : Convert.ToDateTime(rs["valido_al"]).ToString("dd/MM/yyyy");
                    }
                    catch (Exception) { }
                    nr["validoAl"] = dt2;
                    string dt3 = "";
                    try
                    {
                        dt3 = Convert.IsDBNull(rs["dataPrimaEmissione"]) ? "" : Convert.ToDateTime(rs["dataPrimaEmissione"]).ToString("dd/MM/yyyy");
                    }
                    catch (Exception)
                    {
                    }
                    nr["dataPrimaEmissione"] = dt3;
                    tbb.Rows.Add(nr);
                }
                // The connection itself is closed in the finally block whether or not reading
                // succeeded.
                rs.Close();
            }
            catch (Exception ee)
            {
                // The error is logged to standard error and rethrown, so the caller gets no
                // partial table.
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return tbb;
        }

        /// <summary>
        /// The shop is found by its name in pdv and its own ip and database are used. Values are
        /// escaped and embedded into the text rather than bound as parameters, because the finished
        /// SQL string is also passed to scriviInSql.
        /// </summary>
        public void invalida_buono(string id, string pdv, string idop_inv, string op_inv, string note_inv)
        {
            //creo connessione locale
            daticentri daticentro = new daticentri(elenco_negozi);
            daticentro.caricaMagazzinoBynome(pdv);
            MySqlConnection connessionelocale = new Connessione().connect_shop(daticentro.ip, daticentro.nomedb);
            //fine creazione
            MySqlCommand cmdd = connessionelocale.CreateCommand();
            // invalidato_data takes the database server's now(), not the client clock.
            string sql = "update rc set buonovalido='NO', invalidato_idCarscar=-2, invalidato_note='" + MySqlHelper.EscapeString(note_inv) + "', invalidato_data=now(), invalidato_idoperatore='" + MySqlHelper.EscapeString(idop_inv) + "',invalidato_operatore='" + MySqlHelper.EscapeString(op_inv) + "' where id='" + MySqlHelper.EscapeString(id) + "'";
            cmdd.CommandText = sql;
            // The local update runs before the statement is handed to DB_Utility, so the copy for
            // the central server is recorded only after the shop row was updated.
            cmdd.ExecuteNonQuery();
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            dbu.scriviInSql(sql, daticentro);//scrivo su tabella controllo per scrivere in centrale
            connessionelocale.Close();
        }


        /// <summary>
        /// Ritorna il venduto per compilare il modello UTF per la spesometro
        /// </summary>
        /// <returns></returns>
        public DataTable getVenduto_perFormSpese(string dal, string al, string pdv)
        {
            // pdv is resolved by name to the shop's database and address, which are then used for
            // the query.
            daticentri daticentro = new daticentri(elenco_negozi);
            daticentro.caricaMagazzinoBynome(pdv);

            string nomedb = daticentro.nomedb;
            string ip = daticentro.ip;
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            try
            {
                conn = new Connessione().connect_shop(ip, nomedb);
                // When scontrino='SI' the total includes VAT, which is removed before subtracting
                // cost. Example: totale 122, iva 22, qta 2, costo_ultimo 30 gives 122/1.22 − 60 =
                // 40; otherwise it would be 122 − 60 = 62.
                string sql = "select c.numerodoc,c.datadoc,c.operatore,codiceordine,codice,d.qta,d.prezzo,d.totale, d.costo_ultimo,d.iva,d.sconto,if (scontrino='SI',((d.totale / (1+(d.iva/100)))-(d.qta*d.costo_ultimo)),(d.totale -(d.qta*d.costo_ultimo))) as margine,d.scontrino";
                // Lines for articles with a non-zero target or escludi_da_vendita, and returned
                // lines (reso not 'NO'), are excluded before the join on (id, idcentro).
                sql += " from carscar as c join (select dett.* from articolo as a join dettagli_carscar as dett on a.codice=dett.codice where a.target=0 and a.escludi_da_vendita=0";
                sql += " and dett.reso='NO') as d on (c.id,c.idcentro)=(d.codiceordine,d.idcentro) ";
                // Only documents of type 'CO' that are not cancelled are included.
                sql += " where documento='CO' and annullato='NO'";
                if (!dal.Equals(""))
                {
                    // Each bound is independent: an empty dal means no lower limit and an empty al
                    // no upper limit.
                    sql += "and  c.datadoc>=@dal";
                }
                if (!al.Equals(""))
                {
                    sql += " and  c.datadoc<=@al";
                }
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.SelectCommand.Parameters.AddWithValue("@dal", dal);
                da.SelectCommand.Parameters.AddWithValue("@al", al);
                // The invariant locale is set on the table before Fill loads the rows.
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception f)
            {
                Console.Error.WriteLine(f.Message);
                // As in getElencoBuoni, the error is logged and rethrown to the caller.
                throw f;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Runs on the master database as two statements in one command: it clears id_elaborazione
        /// on the sale and deletes its elaboration detail row, both matched on the same id and
        /// idcentro. Errors are only logged, and in that case the method returns 0.
        /// </summary>
        public int libera_Operazione_CarScar_daElborazione(string idcarscar, string idCentro)
        {
            MySqlConnection conn = null;
            string sql = "";
            int nrmod = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Both statements share the same two parameters.
                sql = "update carscar set id_elaborazione=null  where id=@id and idcentro=@idcentro;";
                sql += "delete from vendite_elaborazione_dettagli where id=@id and idcentro=@idcentro;";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@id", idcarscar);
                cmd.Parameters.AddWithValue("@idcentro", idCentro);
                nrmod = cmd.ExecuteNonQuery();
                cmd.Dispose();
            
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return nrmod;
        }
        

        /// <summary>
        /// Funzione per la modifica del nome dell'operatore della vendita
        /// </summary>
        /// <param name="idCentro">identificativo center</param>
        /// <param name="idcarscar">identificativo di vendita o carico</param>
        /// <param name="idOperatore_old">identificativo operatore vecchio</param>
        /// <param name="operatore_old">descrizione operatore vecchio</param>
        /// <param name="idOperatore_new">identificativo operatore nuovo</param>
        /// <param name="operatore_new">descrizione operatore nuovo</param>
        /// <param name="idOperatore">identificativo operatore esecuzione modifica</param>
        /// <param name="operatore">descrizione operatore esecuzione modifica</param>
        /// <returns>ritorna un valore maggiore se la modifica è eseguita</returns>

        public int modifica_operatore_vendita(string idCentro, string idcarscar, string idOperatore_old, string operatore_old, string idOperatore_new, string operatore_new, string idOperatore, string operatore)
        {
            DB_Utility u = new DB_Utility(ip_server, elenco_negozi);
            string sql = "";
            int nr = 0;
            MySqlConnection conn = null;
            try
            {
                // Unlike invalida_buono, the change is made on the master database and then
                // forwarded to the shop.
                conn = new Connessione().connect_master(ip_server);
                // The update also clears id_elaborazione, detaching the sale from any elaboration
                // in the same way libera_Operazione_CarScar_daElborazione does.
                sql = "update carscar set idOperatore='" + MySqlHelper.EscapeString(idOperatore_new) + "',id_elaborazione=null,operatore='" + MySqlHelper.EscapeString(operatore_new) + "'  where id='" + MySqlHelper.EscapeString(idcarscar) + "' and idcentro='" + MySqlHelper.EscapeString(idCentro) + "';";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // This row count is overwritten by the log insert further down, so the returned
                // value is the number of log rows inserted.
                nr = cmd.ExecuteNonQuery();
                //Scrivo il controllo
                sql += "update dettagli_carscar set operatore='" + MySqlHelper.EscapeString(operatore_new) + "' where CodiceOrdine='" + MySqlHelper.EscapeString(idcarscar) + "' and idCentro='" + MySqlHelper.EscapeString(idCentro) + "';";
                DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
                dbu.scriviSqlInLocale(sql, idCentro);
                //aggiorno il log
                string sql_log = "insert into log_modifica_operatore set data_modifica='" + DateTime.Now.ToString("yyyyMMddHHmmss") + "',codiceordine='" + MySqlHelper.EscapeString(idcarscar) + "',idcentro='" + MySqlHelper.EscapeString(idCentro) + "',";
                sql_log += "idOperatore_new='" + MySqlHelper.EscapeString(idOperatore_new) + "',operatore_new='" + MySqlHelper.EscapeString(operatore_new) + "',";
                sql_log += "idOperatore_old='" + MySqlHelper.EscapeString(idOperatore_old) + "',operatore_old='" + MySqlHelper.EscapeString(operatore_old) + "',";
                sql_log += "idOperatore_modifica='" + MySqlHelper.EscapeString(idOperatore) + "',operatore_modifica='" + MySqlHelper.EscapeString(operatore) + "';";
                // The log row is inserted on the master, and the same text is then forwarded to
                // the shop.
                cmd = new MySqlCommand(sql_log, conn);
                nr = cmd.ExecuteNonQuery();
                //scrivo il controllo
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql_log, idCentro);
                //cancello il riferimento elaborazione
                cmd.CommandText = "delete from vendite_elaborazione_dettagli where id=@id and idcentro=@idcentro";
                cmd.Parameters.AddWithValue("@id", idcarscar);
                cmd.Parameters.AddWithValue("@idcentro", idCentro);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                // Unlike the other methods, the error is rethrown without being logged; the
                // finally block still closes the connection.
                throw e;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return nr;
        }



    }
}
