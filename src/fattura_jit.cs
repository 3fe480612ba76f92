/*
 * Reads and writes invoice rows in fatture_jit and dettagli_fatture_jit on the master server. The
 * two existence checks and the filtered listing only query the master. The state change and the
 * two inserts first write to the master with parameters, and only when a row changed or a new id
 * came back do they build an escaped plain-text copy of the statement and pass it, together with
 * the centre id, to DB_Utility.scriviSqlInLocale. inserisciFatturaJit lets exceptions reach the
 * caller; the other methods log the message to standard error and return their default value.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using TenTec.Windows.iGridLib;
using System.Globalization;
namespace AlraLix
{
    public class fattura_jit
    {
        string ip_server = "";
        /// <summary>
        /// Active-shop table, used as the default centre list in getFattureJit and passed on to
        /// DB_Utility and ordini.
        /// </summary>
        DataTable elenco_negozi = null;
        public fattura_jit(string ip_ser,DataTable elenco_negozi_attivi) {
            ip_server = ip_ser;
            elenco_negozi = elenco_negozi_attivi;
        }
        /// <summary>
        /// Reports whether any invoice has this number, this year of datadoc and this company.
        /// esiste starts as true and is cleared only after a query that returns no rows, so a
        /// failed connection or query also answers true.
        /// </summary>
        public bool controllaFatturaEsistente( string strNumero,string anno,  string azienda)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string query = "";
            bool esiste = true;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                query = "select id from fatture_jit Where numerodoc=@numero and year(datadoc)=@anno and ragionesociale=@azienda";

                MySqlDataAdapter da_dt = new MySqlDataAdapter(query, conn);
                da_dt.SelectCommand.Parameters.AddWithValue("@numero", strNumero);
                da_dt.SelectCommand.Parameters.AddWithValue("@anno", anno);
                da_dt.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da_dt.Fill(dt);
                da_dt.Dispose();
                if (dt.Rows.Count == 0)
                {
                    esiste = false;
                }

            }
            catch (Exception ea)
            {
                Console.Error.WriteLine(ea.Message);
            }
            finally
            {
                conn?.Close();
            }
            return esiste;
        }
        public bool controllaFatturaEsistentePeriodo(string dal, string al, string azienda)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string query = "";
            
            bool esiste = true;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);

                query = "select id from fatture_jit Where dal>=@dal and al<=@al and ragionesociale=@azienda";

                MySqlDataAdapter da_dt = new MySqlDataAdapter(query, conn);
                da_dt.SelectCommand.Parameters.AddWithValue("@dal", dal);
                da_dt.SelectCommand.Parameters.AddWithValue("@al", al);
                da_dt.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da_dt.Fill(dt);
                da_dt.Dispose();
                if (dt.Rows.Count == 0)
                {
                    esiste = false;
                }

            }
            catch (Exception ea)
            {
                Console.Error.WriteLine(ea.Message);
            }
            finally
            {
                conn?.Close();
            }
            return esiste;
        }
        /// <summary>
        /// Lists invoices matching the filters; an empty numdoc, unchecked dates, stato "TUTTI" and
        /// an empty or "---" ragsoc each drop that condition.
        /// </summary>
        public DataTable getFattureJit(string idFatt,string numdoc, DateTime datadoc_da, bool checkda, DateTime datadoc_a, bool checka, string ragsoc, string negozio,string stato)
        {
            // Used only to format totals with importo.
            DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
            DataTable dtritorno = new DataTable();
            DataTable dt_negozi_ser = new DataTable();
            DataRow dr;
            DataTable elenco_negozi_by_nome = null;

            // The pdf column is typed Image but is never set here; strpdf carries the stored pdf
            // value as text.
            dtritorno.Columns.Add("id");
            dtritorno.Columns.Add("idCentro");
            dtritorno.Columns.Add("RagioneSociale");
            dtritorno.Columns.Add("numerodoc");
            dtritorno.Columns.Add("datadoc");
            dtritorno.Columns.Add("periodo");
            dtritorno.Columns.Add("magazzino");
            dtritorno.Columns.Add("totale");
            dtritorno.Columns.Add("pdf", typeof(Image));
            dtritorno.Columns.Add("strpdf");
            dtritorno.Columns.Add("stato");
            dtritorno.Columns.Add("dal");
            dtritorno.Columns.Add("al");

            // "---" and the empty string both mean no selection.
            if (!negozio.Equals("---") && !negozio.Equals(""))
            {
                // A shop name wins over a company name when both are given, though a set ragsoc is
                // still added later as a WHERE condition; the chosen table supplies the numcodice
                // values used to filter idcentro.
                elenco_negozi_by_nome = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centroByNome(negozio);
            }
            else if (!ragsoc.Equals("---") && !ragsoc.Equals(""))
            {
                elenco_negozi_by_nome = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc(ragsoc, elenco_negozi);
            }
            else
            {
                elenco_negozi_by_nome = elenco_negozi;
            }

            string strWhere = "";
            // Each optional condition opens with "where " if it is first and with "and "
            // otherwise. Example: numdoc "12", checkda true, checka false, stato "TUTTI", ragsoc
            // "---" yields "where numerodoc like @numdoc and datadoc>='yyyyMMdd' and
            // find_in_set(idcentro,@centri)".
            if (!numdoc.Equals(""))
            {
                strWhere = "where numerodoc like @numdoc ";
            }
            string strdatadoc_da = "";
            if (checkda)
            {
                strdatadoc_da = datadoc_da.ToString("yyyyMMdd");
                if (strWhere.Equals(""))
                {
                    strWhere = "where ";
                }
                else {
                    strWhere += "and ";
                }
                strWhere += "datadoc>='" + strdatadoc_da + "'";

            }
            string strdatadoc_a = "";
            if (checka)
            {
                strdatadoc_a = datadoc_a.ToString("yyyyMMdd");
                if (strWhere.Equals(""))
                {
                    strWhere = "where ";
                }
                else {
                    strWhere += "and ";
                }
                strWhere += "datadoc<='" + strdatadoc_a + "'";

            }
            // Any value other than the exact text "TUTTI" filters on state, including an empty
            // string.
            if (stato != "TUTTI") {
                if (strWhere.Equals(""))
                {
                    strWhere = "where ";
                }
                else
                {
                    strWhere += "and ";
                }
                strWhere += "stato=@stato ";  
            }
            if (ragsoc != "" && ragsoc != "---")
            {
                if (strWhere.Equals(""))
                {
                    strWhere = "where ";
                }
                else
                {
                    strWhere += "and ";
                }
                strWhere += "ragionesociale=@ragsoc";
            }
            // The centre filter is always appended. If the selected shop table has no rows,
            // @centri is empty and find_in_set matches nothing, so the result is empty.
            strWhere += (strWhere.Equals("") ? "where " : " and ") + "find_in_set(idcentro,@centri)";
            strWhere = "select * from fatture_jit " + strWhere;

            // Rows that share a numerodoc collapse into one, and the newest datadoc comes first.
            strWhere += " group by numerodoc order by datadoc desc";
            int i = 0;
            MySqlConnection conn = null;
            
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);
                 MySqlDataAdapter msda = new MySqlDataAdapter(strWhere, conn);
                // All four parameters are bound even when the text does not use them; numdoc is
                // wrapped in % so it matches anywhere in the number.
                msda.SelectCommand.Parameters.AddWithValue("@numdoc", "%" + numdoc + "%");
                msda.SelectCommand.Parameters.AddWithValue("@stato", stato);
                msda.SelectCommand.Parameters.AddWithValue("@ragsoc", ragsoc);
                msda.SelectCommand.Parameters.AddWithValue("@centri", string.Join(",", elenco_negozi_by_nome.Rows.Cast<DataRow>().Select(r => r["numcodice"].ToString())));
                dt_negozi_ser.Locale = System.Globalization.CultureInfo.InvariantCulture;
                msda.Fill(dt_negozi_ser);
                msda.Dispose();
                 // dtritorno is new and empty, so i starts at 0 and the same index addresses
                 // matching rows in both tables.
                 i = dtritorno.Rows.Count;
                 for (; i < dt_negozi_ser.Rows.Count; i++)
                {
                    dr = dtritorno.NewRow();
                    // The row is added before its fields are filled. If a date parse below fails,
                    // the rethrow reaches the outer catch and the table comes back with that row
                    // only partly filled and no rows after it.
                    dtritorno.Rows.Add(dr);
                    dtritorno.Rows[i]["id"] = dt_negozi_ser.Rows[i]["id"].ToString();
                    dtritorno.Rows[i]["idCentro"] = dt_negozi_ser.Rows[i]["idCentro"].ToString();
                    dtritorno.Rows[i]["RagioneSociale"] = dt_negozi_ser.Rows[i]["ragionesociale"].ToString();
                     dtritorno.Rows[i]["numerodoc"] = dt_negozi_ser.Rows[i]["numerodoc"].ToString();
                     try
                     {
                         dtritorno.Rows[i]["datadoc"] = (DateTime.Parse(dt_negozi_ser.Rows[i]["datadoc"].ToString())).ToString("dd/MM/yyyy");
                         dtritorno.Rows[i]["periodo"] = (DateTime.Parse(dt_negozi_ser.Rows[i]["dal"].ToString())).ToString("dd/MM/yyyy") + " - " + (DateTime.Parse(dt_negozi_ser.Rows[i]["al"].ToString())).ToString("dd/MM/yyyy");

                     }
                     catch (Exception)
                     {
                         throw;

                     }
                    dtritorno.Rows[i]["magazzino"] = dt_negozi_ser.Rows[i]["magazzino"].ToString();
                    string tt = dt_negozi_ser.Rows[i]["totale"].ToString();

                    if (tt.Equals("") || tt.Equals("") || tt.Equals((String)null))
                    {
                        dtritorno.Rows[i]["totale"] = db.importo(Convert.ToDouble(0));
                    }
                    else
                    {
                        dtritorno.Rows[i]["totale"] = db.importo(Convert.ToDouble(dt_negozi_ser.Rows[i]["totale"].ToString()));
                    }
                    
                    dtritorno.Rows[i]["strpdf"] = dt_negozi_ser.Rows[i]["pdf"].ToString();
                    dtritorno.Rows[i]["stato"] = dt_negozi_ser.Rows[i]["stato"].ToString();
                    // dal and al are also kept as yyyyMMdd text next to the dd/MM/yyyy periodo
                    // shown to the user.
                    DateTime dt1 = Convert.ToDateTime(dt_negozi_ser.Rows[i]["dal"]);
                    dtritorno.Rows[i]["dal"] = dt1.ToString("yyyyMMdd");
                    DateTime dt2 = Convert.ToDateTime(dt_negozi_ser.Rows[i]["al"]);
                    dtritorno.Rows[i]["al"] = dt2.ToString("yyyyMMdd");
                }
            }
            catch (Exception ec)
            {
                Console.Error.WriteLine(ec.Message);
            }
            finally
            {
                if (conn?.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return dtritorno;
        }
        /// <summary>
        /// With an empty numerodoc only the row with this id and centre changes; otherwise every
        /// row with that number changes whatever its id. It returns the number of affected rows, or
        /// 0 after a logged error.
        /// </summary>
        public int modificaStatoFatturaJit(string id,string idcentro, string stato,string numerodoc) {
            MySqlConnection conn = null;
            string query = "";
            bool bInsertSyncODBC = false;
            int i = 0;
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server); 
                if (numerodoc == "") {
                    query = "update fatture_jit set stato=@stato where id=@id and idcentro=@idcentro";
                }
                else{
                    query = "update fatture_jit set stato=@stato where numerodoc=@numerodoc";
               }
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@stato", stato);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@idcentro", idcentro);
                cmd.Parameters.AddWithValue("@numerodoc", numerodoc);
                i = cmd.ExecuteNonQuery();
                if (i != 0)
                {
                    bInsertSyncODBC = true;
                }
                cmd.Dispose();
            }
            catch (Exception ea)
            {
                Console.Error.WriteLine(ea.Message);
            }
            finally
            {
                conn?.Close();
            }
            if (bInsertSyncODBC)
            {
                // The shop copy is run later as plain text, so the values are written into it.
                if (numerodoc == "") query = "update fatture_jit set stato='" + MySqlHelper.EscapeString(stato) + "' where id='" + MySqlHelper.EscapeString(id) + "' and idcentro='" + MySqlHelper.EscapeString(idcentro) + "'";
                else query = "update fatture_jit set stato='" + MySqlHelper.EscapeString(stato) + "' where numerodoc='" + MySqlHelper.EscapeString(numerodoc) + "'";
                // idcentro picks where the copy is written, even in the numerodoc branch where the
                // statement itself does not use it.
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query, idcentro);
            }
            return i;
        }
        /// <summary>
        /// The master connection is opened outside the try, so a failed connect throws before the
        /// finally block runs.
        /// </summary>
        public string inserisciFatturaJit( string idcentro, string numd, string data_d,string data_da,string data_a, string negozio, string tot,string pdf, string ragioneSoc) {
            MySqlConnection conn = null;
            string query = "";
            bool bInsertSyncODBC = false;

            conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            try
            {
                string stato = "CHIUSO...?";

                // Starts with the preset state and changes it to REVISIONE when ordini reports
                // detail rows for this centre and period.
                DataTable dtOrdini = new ordini(ip_server, false, elenco_negozi).caricaDettOrdine(idcentro,data_da, data_a);

                if (dtOrdini.Rows.Count > 0)
                {
                    stato = "REVISIONE";
                }

                // tot must use Italian format: "1.234,56" becomes "1234,56" and then "1234.56". An
                // amount already written as "1234.56" would become "123456".
                tot = tot.Replace(".", "");
                tot = tot.Replace(",", ".");
                query = "insert into fatture_jit(idCentro,numerodoc,datadoc,dal,al,magazzino,totale,pdf,ragioneSociale,stato) values " +
                        "(@idCentro,@numerodoc,@datadoc,@dal,@al,@magazzino,@totale,@pdf,@ragioneSociale,@stato); select last_insert_id()";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@idCentro", idcentro);
                cmd.Parameters.AddWithValue("@numerodoc", numd);
                cmd.Parameters.AddWithValue("@datadoc", data_d);
                cmd.Parameters.AddWithValue("@dal", data_da);
                cmd.Parameters.AddWithValue("@al", data_a);
                cmd.Parameters.AddWithValue("@magazzino", negozio);
                cmd.Parameters.AddWithValue("@totale", tot);
                cmd.Parameters.AddWithValue("@pdf", pdf);
                cmd.Parameters.AddWithValue("@ragioneSociale", ragioneSoc);
                cmd.Parameters.AddWithValue("@stato", stato);
                // The second statement returns last_insert_id, so the scalar is the new row's id;
                // int.Parse throws if it is not numeric.
                string id = cmd.ExecuteScalar().ToString();
                if (int.Parse(id) > 0)
                {
                    bInsertSyncODBC = true;
                }
                cmd.Dispose();
                if (bInsertSyncODBC) {
                    // The copy reuses the master id so both rows share it, and it always writes
                    // the state 'CHIUSO' whatever state the master row got.
                    query = "insert into fatture_jit(id,idCentro,numerodoc,datadoc,dal,al,magazzino,totale,pdf,ragioneSociale,stato) values " +
                     "('" + MySqlHelper.EscapeString(id) + "','" + MySqlHelper.EscapeString(idcentro) + "','" + MySqlHelper.EscapeString(numd) + "','" + MySqlHelper.EscapeString(data_d) + "','" + MySqlHelper.EscapeString(data_da) + "','" + MySqlHelper.EscapeString(data_a) + "','" + MySqlHelper.EscapeString(negozio) + "','" + MySqlHelper.EscapeString(tot) + "','" + MySqlHelper.EscapeString(pdf) + "','" + MySqlHelper.EscapeString(ragioneSoc) + "','CHIUSO')";
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query, idcentro);

                }
                // The id goes back as text. There is no catch here, so any failure propagates
                // after the connection is closed.
                return id;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Returns the number of inserted rows, or 0 after a logged error, and copies the insert
        /// only when a row was written.
        /// </summary>
        public int inserimentoDettagliFattureJit(string idCentro,string codice_ord,string idriga,string codart,string qta,string tot,string qtaPuntocassa)
        {
            MySqlConnection conn = null;
            string query = "";
            bool bInsertSyncODBC = false;
            int i = 0;
            // Turns an Italian-format amount into a dot-decimal one, as inserisciFatturaJit does.
            tot = tot.Replace(".", "");
            tot = tot.Replace(",", ".");
            try
            {
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);
                query = "insert into dettagli_fatture_jit(idCentro,CodiceOrdine,id_riga,codice,qta,totale,qtaArr) values " +
                        "(@idCentro,@CodiceOrdine,@id_riga,@codice,@qta,@totale,@qtaArr)";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@idCentro", idCentro);
                cmd.Parameters.AddWithValue("@CodiceOrdine", codice_ord);
                cmd.Parameters.AddWithValue("@id_riga", idriga);
                cmd.Parameters.AddWithValue("@codice", codart);
                cmd.Parameters.AddWithValue("@qta", qta);
                cmd.Parameters.AddWithValue("@totale", tot);
                cmd.Parameters.AddWithValue("@qtaArr", qtaPuntocassa);
                i = cmd.ExecuteNonQuery();
                if (i != 0)
                {
                    bInsertSyncODBC = true;
                }
                cmd.Dispose();
            }
            catch (Exception ea)
            {
                Console.Error.WriteLine(ea.Message);
            }
            finally
            {
                conn?.Close();
            }
            if (bInsertSyncODBC)
            {
                query = "insert into dettagli_fatture_jit(idCentro,CodiceOrdine,id_riga,codice,qta,totale,qtaArr) values " +
                        "('" + MySqlHelper.EscapeString(idCentro) + "','" + MySqlHelper.EscapeString(codice_ord) + "','" + MySqlHelper.EscapeString(idriga) + "','" + MySqlHelper.EscapeString(codart) + "','" + MySqlHelper.EscapeString(qta) + "','" + MySqlHelper.EscapeString(tot) + "','" + MySqlHelper.EscapeString(qtaPuntocassa) + "')";
               // The copy is routed by idCentro, with every value escaped and quoted as text.
               new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query, idCentro);
            }
            return i;
        }
    }
}
