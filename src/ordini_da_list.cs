/*
 * Builds a stock table for the articles of one price list, with one row per article and a group of
 * columns for each shop. For each shop in the all-shops table, it opens that shop's database and
 * reads each article's stock and incoming quantity, plus the summed quantity on open orders. Those
 * values are added into running totals held in the row itself. Row j is matched to article j of
 * the list by index alone. Errors are swallowed: text that won't parse counts as zero, a failing
 * shop is logged to standard error and skipped, and the partly filled table is still returned.
 */
namespace AlraLix
{
    using System;
    using System.Data;
    using System.Globalization;
    using MySql.Data.MySqlClient;

    public class ordini_da_list
    {
        /// <summary>
        /// Active shops; here they are only passed on to listini when the article list is loaded.
        /// </summary>
        private DataTable elenco_negozi = null;
        /// <summary>
        /// Every shop, active or not; creDtMag builds one column group per row of this table and
        /// queries each shop's database.
        /// </summary>
        private DataTable elenco_negozi_tutti = null;
        private string ip_server = "";

        public ordini_da_list(string ip_ser, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            this.ip_server = ip_ser;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// strIdList selects the price list whose detail rows (with codice_kit and prezzo_no_iva)
        /// give the articles, in the order of the result rows.
        /// </summary>
        public DataTable creDtMag(string strIdList)
        {
            DataTable dt = new DataTable();

            try
            {
                listini lst = new listini(this.ip_server, elenco_negozi, elenco_negozi_tutti);
                DataTable dt_articoli = lst.caricaDettListino(strIdList);
                // The report walks all shops, not only the active ones, so inactive shops still
                // get columns and add to the totals.
                DataTable dt_negozi = this.elenco_negozi_tutti;

                //preparo la struttura della tabella
                dt.Columns.Add("codArt");
                dt.Columns.Add("articolo");
                dt.Columns.Add("costo");
                dt.Columns.Add("totGiac");
                dt.Columns.Add("totInOrd");
                dt.Columns.Add("totPreOrd");

                // Shop columns are added while rows may already exist; earlier rows then hold
                // DBNull in them, which ToString turns into "" just like a blank cell.
                for (int i = 0; i < dt_negozi.Rows.Count; i++)
                {
                    string str_codice_negozio = dt_negozi.Rows[i]["numcodice"].ToString();

                    // centro and daordinare are created here but are not filled anywhere in this
                    // method.
                    dt.Columns.Add("centro" + str_codice_negozio);
                    dt.Columns.Add("giacenza" + str_codice_negozio);
                    dt.Columns.Add("inordine" + str_codice_negozio);
                    dt.Columns.Add("preordine" + str_codice_negozio);
                    dt.Columns.Add("daordinare" + str_codice_negozio);

                    MySqlConnection mycon = null;
                    string query = "";

                    try
                    {
                        // Any failure from here on abandons only this shop: its remaining articles
                        // are skipped and the loop continues with the next shop.
                        mycon = new VodaPcConnection.Connessione().connect_shop(dt_negozi.Rows[i]["iplocal"].ToString(), dt_negozi.Rows[i]["nomedb"].ToString());

                        for (int j = 0; j < dt_articoli.Rows.Count; j++)
                        {
                            DataTable dt_art = new DataTable();
                            string str_codice_articolo = dt_articoli.Rows[j]["codice_kit"].ToString();

                            // Looks up stock (disponibilita) and incoming quantity (arrivo) for
                            // one article in this shop; an article missing from the shop's
                            // magazzino returns no rows.
                            query = @"select " +
                            @"articolo.codice," +
                            @"articolo.descrizione," +
                            @"magazzino.disponibilita," +
                            @"magazzino.arrivo " +
                            @"from magazzino " +
                            @"inner join articolo on articolo.codice=magazzino.codice " +
                            @"where magazzino.codice=@codice";

                            MySqlDataAdapter adapter = new MySqlDataAdapter(query, mycon);
                            adapter.SelectCommand.Parameters.AddWithValue("@codice", str_codice_articolo);
                            dt_art.Locale = CultureInfo.InvariantCulture;
                            adapter.Fill(dt_art);
                            adapter.Dispose();

                            // Rows are created lazily and in order, so the first shop to reach
                            // index j creates row j; a shop that failed earlier leaves creation to
                            // the next one.
                            if (!(dt.Rows.Count > j))
                            {
                                DataRow rowT = dt.NewRow();

                                for (int kk = 0; kk < dt.Columns.Count; kk++)
                                {
                                    // Blanking every current column makes the "" checks below
                                    // treat a new row as zero totals.
                                    rowT[kk] = "";
                                }

                                dt.Rows.Add(rowT);
                            }

                            // If this shop lacks the article, its cells and the totals are left
                            // untouched for this shop, and codArt and articolo may come from a
                            // later shop.
                            if (dt_art.Rows.Count > 0)
                            {
                                dt.Rows[j]["codArt"] = dt_art.Rows[0]["codice"].ToString();
                                dt.Rows[j]["articolo"] = dt_art.Rows[0]["descrizione"].ToString();
                                dt.Rows[j]["costo"] = dt_articoli.Rows[j]["prezzo_no_iva"];
                                dt.Rows[j]["giacenza" + str_codice_negozio] = dt_art.Rows[0]["disponibilita"].ToString();
                                dt.Rows[j]["inordine" + str_codice_negozio] = dt_art.Rows[0]["arrivo"].ToString();
                                // Default of zero, kept when the order lookup fails or finds
                                // nothing.
                                dt.Rows[j]["preordine" + str_codice_negozio] = "0";

                                //imposto campo con preordini in attesa
                                long ll_preo = 0;

                                try
                                {
                                    DataTable dt_ordini = new DataTable();

                                    // Sums the quantities of this article across all order lines
                                    // whose order is neither concluded nor cancelled in this shop.
                                    query = @"select " +
                                    @"sum(qta) as qta " +
                                    @"from dettagli_ordine " +
                                    @"where idordine in(" +
                                    @"select id " +
                                    @"from ordine " +
                                    @"where concluso='NO' and annullato='NO'" +
                                    @") and codice=@codice";

                                    adapter = new MySqlDataAdapter(query, mycon);
                                    adapter.SelectCommand.Parameters.AddWithValue("@codice", dt_art.Rows[0]["codice"].ToString());
                                    dt_ordini.Locale = CultureInfo.InvariantCulture;
                                    adapter.Fill(dt_ordini);
                                    adapter.Dispose();

                                    if (dt_ordini.Rows.Count > 0)
                                    {
                                        try
                                        {
                                            // An aggregate query returns one row even with no
                                            // matches, but sum is then NULL, whose text is "", so
                                            // ll_preo stays 0.
                                            if (!dt_ordini.Rows[0]["qta"].ToString().Equals(""))
                                            {
                                                ll_preo = long.Parse(dt_ordini.Rows[0]["qta"].ToString());
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }

                                        dt.Rows[j]["preordine" + str_codice_negozio] = ll_preo;
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                // Per-shop values parsed from the lookup; a blank or unparsable
                                // value leaves them at 0.
                                long ll_gia = 0;
                                long ll_inor = 0;
                                long ll_totgia = 0;

                                try
                                {
                                    if (!dt_art.Rows[0]["disponibilita"].ToString().Equals(""))
                                    {
                                        ll_gia = long.Parse(dt_art.Rows[0]["disponibilita"].ToString());
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    if (!dt_art.Rows[0]["arrivo"].ToString().Equals(""))
                                    {
                                        ll_inor = long.Parse(dt_art.Rows[0]["arrivo"].ToString());
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                //totale giacenze
                                try
                                {
                                    // Each total cell holds the running sum over the shops
                                    // processed so far: with stock 5 in the first shop and 3 in
                                    // the second, "" gives 0 + 5 = 5, then 5 + 3 = 8.
                                    if (!dt.Rows[j]["totGiac"].ToString().Equals(""))
                                    {
                                        ll_totgia = long.Parse(dt.Rows[j]["totGiac"].ToString());
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                // Stored as a long; cells written this way become text in these
                                // untyped columns, so the next shop parses them back.
                                dt.Rows[j]["totGiac"] = ll_totgia + ll_gia;

                                //totale inorrdine
                                try
                                {
                                    if (!dt.Rows[j]["totInOrd"].ToString().Equals(""))
                                    {
                                        ll_totgia = long.Parse(dt.Rows[j]["totInOrd"].ToString());
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                dt.Rows[j]["totInOrd"] = ll_totgia + ll_inor;

                                //totale preordine
                                try
                                {
                                    if (!dt.Rows[j]["totPreOrd"].ToString().Equals(""))
                                    {
                                        ll_totgia = long.Parse(dt.Rows[j]["totPreOrd"].ToString());
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                dt.Rows[j]["totPreOrd"] = ll_totgia + ll_preo;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the message is logged; whatever this shop already wrote stays in
                        // the table.
                        Console.Error.WriteLine(e.Message);
                    }
                    finally
                    {
                        // Closed in finally so that each shop's connection is released, whether
                        // its loop finished or threw.
                        if (mycon != null && mycon.State == ConnectionState.Open)
                        {
                            mycon.Close();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Reached when the setup fails, such as loading the price list or reading the shop
                // table, and then the table is returned with whatever it holds so far.
                Console.Error.WriteLine(exc.Message);
            }
            return dt;
        }
    }
}
