/*
 * Gathers rows joining dettagli_carscar, contributo_premio and carscar from several shop databases
 * into one DataTable for a date range. getDK asks DB_Utility for the connection data of the
 * requested centres, then opens each shop database in turn, runs the same query and copies every
 * row, turning database nulls into empty strings or zero. The server address and shop table given
 * to the constructor are only passed on to DB_Utility.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;
using TenTec.Windows.iGridLib;
namespace AlraLix
{
    public class dk
    {
        /// <summary>
        /// Active-shop table handed unchanged to DB_Utility when centre details are looked up.
        /// </summary>
        DataTable elenco_negozi = null;
        string ip_server = "";
         public dk(string ip_ser, DataTable elenco_negozi_attivi)
        {
            ip_server = ip_ser;
            elenco_negozi = elenco_negozi_attivi;
        }
        /// <summary>
        /// dal and al are parsed with DateTime.Parse under the current culture and then rewritten
        /// as yyyyMMdd, so both bounds are inclusive; a text that does not parse throws before any
        /// shop is read. dtidcentri chooses which centres are queried.
        /// </summary>
        public DataTable getDK(string dal, string al, DataTable dtidcentri)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id_riga");
            dt.Columns.Add("CodiceOrdine");
            dt.Columns.Add("pdv");
            dt.Columns.Add("datadoc");
            dt.Columns.Add("operatore");
            dt.Columns.Add("premio");
            dt.Columns.Add("codice");
            dt.Columns.Add("imei");
            dt.Columns.Add("Fattura");
            dt.Columns.Add("dkavere", typeof(double));
            dt.Columns.Add("dkdare", typeof(double));
            // The master connection opened here is closed straight after the centre lookup; the
            // shop queries below use their own connections.
            MySqlConnection conn = null;
            conn = new VodaPcConnection.Connessione().connect_master(ip_server);
            DataTable dtDW_c = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centri_ByIdC(dtidcentri);
            conn.Close();
            DateTime dtdal = DateTime.Parse(dal);
            DateTime dtal = DateTime.Parse(al);
            // Each row of dtDW_c must carry iplocal and nomedb; one shop connection is opened per
            // row and closed after its rows are read, and an error in any shop propagates to the
            // caller.
            for (int i = 0; i < dtDW_c.Rows.Count; i++)
            {
                conn = new VodaPcConnection.Connessione().connect_shop(dtDW_c.Rows[i]["iplocal"].ToString(), dtDW_c.Rows[i]["nomedb"].ToString());

                // The inner select renames costo_ultimo to dkavere and valore to dkdare; rows from
                // every shop land in the same table with nothing merged, so equal keys from two
                // shops stay as separate rows.
                string sql = "select id_riga,CodiceOrdine,Magazzino,datadoc,c.operatore,titolo,codice,imei,fatturads,dkavere,dkdare from (select id_riga,CodiceOrdine,titolo,codice,a.imei,costo_ultimo as dkavere,valore as dkdare,operatore,a.fatturads from dettagli_carscar as a join contributo_premio as b on a.id_sotto_premio=b.id)as c join carscar as d on c.CodiceOrdine=d.id where (datadoc>='" + dtdal.ToString("yyyyMMdd") + "' and datadoc<='" + dtal.ToString("yyyyMMdd") + "')";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                MySqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["id_riga"] = Convert.IsDBNull(reader["id_riga"]) ? "" : Convert.ToString(reader["id_riga"]);
                    // The reader is asked for names in a different case than the query selects,
                    // and dr["codiceordine"] reaches the CodiceOrdine column through DataTable's
                    // case-insensitive fallback.
                    dr["codiceordine"] = Convert.IsDBNull(reader["codiceordine"]) ? "" : Convert.ToString(reader["codiceordine"]);
                    dr["pdv"] = Convert.IsDBNull(reader["magazzino"]) ? "" : Convert.ToString(reader["magazzino"]);
                    // The date is stored as dd/MM/yyyy text, not as a DateTime, so sorting the
                    // column sorts by day first.
                    dr["datadoc"] = Convert.IsDBNull(reader["datadoc"]) ? "" : Convert.ToDateTime(reader["datadoc"]).ToString("dd/MM/yyyy");
                    dr["operatore"] = Convert.IsDBNull(reader["operatore"]) ? "" : Convert.ToString(reader["operatore"]);
                    dr["premio"] = Convert.IsDBNull(reader["titolo"]) ? "" : Convert.ToString(reader["titolo"]);
                    dr["codice"] = Convert.IsDBNull(reader["codice"]) ? "" : Convert.ToString(reader["codice"]);
                    dr["imei"] = Convert.IsDBNull(reader["imei"]) ? "" : Convert.ToString(reader["imei"]);
                    dr["Fattura"] = Convert.IsDBNull(reader["fatturads"]) ? "" : Convert.ToString(reader["fatturads"]);
                    // Missing amounts become 0, so sums over dkavere and dkdare never meet DBNull.
                    dr["dkavere"] = Convert.IsDBNull(reader["dkavere"]) ? 0 : Convert.ToDouble(reader["dkavere"]);
                    dr["dkdare"] = Convert.IsDBNull(reader["dkdare"]) ? 0 : Convert.ToDouble(reader["dkdare"]);
                    dt.Rows.Add(dr);
                }
                conn.Close();
            }


            return dt;

        }
    }
}
