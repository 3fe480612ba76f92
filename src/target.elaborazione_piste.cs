/*
 * Builds target ("pista") sales data for a set of stores by querying each store's own MySQL
 * database, and the master database reached through the ip_server field for credit lookups and
 * weight tables. The two dammi_elaborazione_pista_target methods follow the same flow. They
 * normalise the date bounds and, if asked, read from the master the sales headers credited to
 * another store. They then load each selected store's rows into one table, query the selling
 * stores for sales credited to that store, and finally fold those credited rows into the main
 * table. The per-activation-date method splits multi-quantity lines into single rows, and the
 * remaining methods read weight overrides and per-operator totals. Store names and connection data
 * come from the class fields elenco_negozi_tutti and elenco_negozi through daticentri.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using VodaPcConnection;
using TenTec.Windows.iGridLib;
namespace AlraLix
{
    public partial class target
    {     
        /// <summary>
        /// Returns one row per service and operator for each selected store, plus a summary row per
        /// store, without splitting by day; dammi_elaborazione_pista_target below follows the same
        /// steps but also groups by datadoc. vendite_altripdv is assigned only when
        /// vendita_altripdv is true and the master query found credited headers, otherwise the
        /// caller's table is left as passed.
        /// </summary>
        public DataTable dammi_elaborazione_pista_target_old(string id_pista, DataTable elenco_centri_selezionati, string da, string a, DataTable elenco_negozi, bool vendita_altripdv, DataTable elenco_negozi_congglavorati, ref DataTable vendite_altripdv)
        {
            // Both bounds become yyyyMMdd strings compared inclusively with datadoc; an input that
            // Convert.ToDateTime cannot parse throws before any query runs.
            da = (Convert.ToDateTime(da)).ToString("yyyyMMdd");
            a = (Convert.ToDateTime(a)).ToString("yyyyMMdd");

            DataTable dt_elaborazione = new DataTable();
            // Declaring these Int32 columns first makes the filled giorni_scarico values land in
            // an integer column and leaves totali_aggiunti null until credited quantities are
            // added after the store loop.
            dt_elaborazione.Columns.Add("giorni_scarico", typeof(Int32));
            dt_elaborazione.Columns.Add("totali_aggiunti", typeof(Int32));

            DataTable dt_altripdv = new DataTable();
            if (vendita_altripdv)
            {

                // The table stays empty when vendita_altripdv is false, so the credited-sales
                // branch inside the store loop is never entered.
                MySqlConnection cn1 = new Connessione().connect_master(ip_server);

                string sql1 = "select * from carscar where documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "' and idcentro_altropdv<>0 order by idcentro asc";
                MySqlDataAdapter da1 = new MySqlDataAdapter(sql1, cn1);
                da1.Fill(dt_altripdv);
            }

            DataTable dt_altripdvnew = new DataTable();

            foreach (DataRow r in elenco_centri_selezionati.Rows)
            {
                string codice_negozio = r["numcodice"].ToString();
                // The display name comes from the elenco_negozi_tutti field and is passed as
                // @nomepdv; a store missing there gets an empty PDV.
                DataRow[] dr_nomepdv = elenco_negozi_tutti.Select("numcodice='" + codice_negozio + "'");
                string nomepdv = "";
                if (dr_nomepdv.Length > 0)
                    nomepdv = dr_nomepdv[0]["nomecentro"].ToString();
                int count_giorni = 0;
                // giorni_apertura is read from the first matching row only and is written into
                // every result row of the store as giorni_scarico; with no match it stays 0.
                DataRow[] dr_pdv = elenco_negozi_congglavorati.Select("idcentro='" + codice_negozio + "'");
                if (dr_pdv.Length > 0)
                {
                    string dato = dr_pdv[0]["giorni_apertura"].ToString();
                    count_giorni = Convert.ToInt32(dato);
                }
                // this.elenco_negozi is the class field, a different table from the parameter
                // named elenco_negozi; dc.ip and dc.nomedb, read after this call, locate the
                // store's database.
                daticentri dc = new daticentri(this.elenco_negozi);
                dc.caricaMagazzinoPercodice(codice_negozio);

                MySqlConnection cn = new Connessione().connect_shop(dc.ip, dc.nomedb);

                // Here only the per-store override and then the service default decide the weight.
                // The dated weight is joined below but is never part of the final valenza.
                string sql1 = "select s.*,d.azienda from (select " + count_giorni.ToString() + " as giorni_scarico,tutto.*,Concat(o.nome,' ',o.cognome) as dipendente from (select tutto.*,ifnull(v.valenza,tutto.valenza_servizio) as valenza  " +
                      " from (select @nomepdv as PDV,g.*,c.titolo as nome_servizio from (select c.*,g.id_gruppo_padre," + codice_negozio + " as idcentro_partenza,g.gruppo,(canone_attivazione*totale) as totale_canone  from " +
                      " (select peso_percentuale,punti,punti_dipendente,valenza as valenza_servizio,valenza_compenso,idcentro,scarico.totale,scarico.id_premio,scarico.id_sotto_premio,c.valore,c.idgruppo,canone_attivazione,canone,idoperatore from (select " + codice_negozio + " as idcentro";
                // The first branch of the union is a summary row. It holds the total quantity for
                // the whole target, with id_sotto_premio and id_premio set to -1 and idoperatore
                // 0.
                sql1 = sql1 + ",sum(qta) as totale,-1 as id_sotto_premio,-1 as id_premio,0 as canone_attivazione,0 as idoperatore from dettagli_carscar  as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                " where  idcentro_altropdv=0 and documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "' and id_premio=@id_pista and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                " union" +
                 " select " + codice_negozio + " as idcentro,sum(qta) as totale,id_sotto_premio,id_premio,avg(canone_attivazione) as canone_attivazione,idoperatore from " +
                "(  select a.*,t.valenza as valenza_sudata from ( select d.*,d2.canone_attivazione from (select c.datadoc,c.idoperatore,d.* from dettagli_carscar    as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                " where  idcentro_altropdv=0 and  documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "' and id_premio=@id_pista and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                " ) as d join (select codiceordine,d.idcentro,id_sottopromozione,sum(canone) as canone_attivazione,num_battuta from dettagli_carscar " +
                "   as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                " where idcentro_altropdv=0 and documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "'   and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                " group by codiceordine,idcentro,id_sottopromozione,num_battuta) as d2 on (d.codiceordine=d2.codiceordine) and (d.idcentro=d2.idcentro) and (d.id_sottopromozione=d2.id_sottopromozione) and (d.num_battuta=d2.num_battuta) group by codiceordine,idcentro,id_riga) as a LEFT JOIN npuntocassa.target_valenzaservizi_sudata as t on a.id_sotto_premio=t.id_servizio and a.datadoc BETWEEN t.dal and t.al)as tutto  group by id_sotto_premio,idoperatore) " +
                " as scarico left JOIN contributo_premio as c on (scarico.id_premio=c.id_premio) and (scarico.id_sotto_premio=c.id)) as c left join gruppi_target as g on c.idgruppo=g.id" +
                " ) as g join contributo_premio as c on g.id_sotto_premio = c.id) as tutto left join npuntocassa.target_valenzaservizi as v on (tutto.id_sotto_premio=v.idcontributo) and (tutto.idcentro=v.idcentro)) as tutto left join operatori as o on tutto.idoperatore=o.iddip) as s join npuntocassa.daticentri as d on s.idcentro = d.numcodice";

                // Each store's rows are appended into the same dt_elaborazione and differ by
                // idcentro; the query groups per id_sotto_premio and idoperatore, so each service
                // and operator gives one row per store besides the -1 summary row.
                MySqlDataAdapter da1 = new MySqlDataAdapter(sql1, cn);
                da1.SelectCommand.Parameters.AddWithValue("@nomepdv", nomepdv);
                da1.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                da1.Fill(dt_elaborazione);

                if (vendita_altripdv && dt_altripdv.Rows.Count > 0)
                {
                    // These are headers whose sale is credited to the store being processed; the
                    // selling store is in their idcentro.
                    DataRow[] dr_vap = dt_altripdv.Select("idcentro_altropdv='" + codice_negozio + "'");
                    if (dr_vap.Length > 0)
                    {
                        string id_negozio_vap = "0";
                        MySqlConnection cn2 = null;
                        foreach (DataRow r2 in dr_vap)
                        {
                            string idnegozio2 = r2["idcentro"].ToString();
                            // Only a change of idcentro triggers a new query, so a selling store
                            // is queried once as long as its rows are consecutive, which the
                            // master query's order by idcentro provides.
                            if (!idnegozio2.Equals(id_negozio_vap))
                            {
                                id_negozio_vap = idnegozio2;

                                daticentri dc2 = new daticentri(elenco_negozi_tutti);
                                dc2.caricaMagazzinoPercodice(id_negozio_vap);

                                // A selling store that daticentri leaves with an empty magazzino
                                // is skipped without error.
                                if (!dc2.magazzino.Equals(""))
                                {
                                    cn2 = new Connessione().connect_shop(dc2.ip, dc2.nomedb);

                                    sql1 = "select s.*,d.azienda from (select " + count_giorni.ToString() + " as giorni_scarico,tutto.*,Concat(o.nome,' ',o.cognome) as dipendente from (select tutto.*,ifnull(v.valenza,tutto.valenza_servizio) as valenza  " +
                                    " from (select @nomepdv as PDV,g.*,c.titolo as nome_servizio from (select c.*,g.id_gruppo_padre," + id_negozio_vap + " as idcentro_partenza,g.gruppo,(canone_attivazione*totale) as totale_canone from " +
                                    " (select peso_percentuale,punti,punti_dipendente,valenza as valenza_servizio,valenza_compenso,idcentro,scarico.totale,scarico.id_premio,scarico.id_sotto_premio,c.valore,c.idgruppo,canone_attivazione,canone,idoperatore from (";
                                    // The credited rows carry the receiving store's code as
                                    // idcentro and the selling store's code as idcentro_partenza,
                                    // and this query has no -1 summary branch.
                                    sql1 = sql1 + " select " + codice_negozio + " as idcentro,sum(qta) as totale,id_sotto_premio,id_premio,avg(canone_attivazione) as canone_attivazione,idoperatore from " +
                                    " ( select d.*,d2.canone_attivazione from (select c.idoperatore,d.* from dettagli_carscar    as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                                    " where  idcentro_altropdv=" + codice_negozio + " and  documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "' and id_premio=@id_pista and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                                    " ) as d join (select codiceordine,d.idcentro,id_sottopromozione,sum(canone) as canone_attivazione,num_battuta from dettagli_carscar " +
                                    "   as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                                    " where idcentro_altropdv=" + codice_negozio + " and documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "'  and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                                    " group by codiceordine,idcentro,id_sottopromozione,num_battuta) as d2 on (d.codiceordine=d2.codiceordine) and (d.idcentro=d2.idcentro) and (d.id_sottopromozione=d2.id_sottopromozione) and (d.num_battuta=d2.num_battuta)  group by codiceordine,idcentro,id_riga) as tutto  group by id_sotto_premio,idoperatore) " +
                                    " as scarico left JOIN contributo_premio as c on (scarico.id_premio=c.id_premio) and (scarico.id_sotto_premio=c.id)) as c left join gruppi_target as g on c.idgruppo=g.id" +
                                    " ) as g join contributo_premio as c on g.id_sotto_premio = c.id) as tutto left join npuntocassa.target_valenzaservizi as v on (tutto.id_sotto_premio=v.idcontributo) and (tutto.idcentro=v.idcentro)) as tutto left join operatori as o on tutto.idoperatore=o.iddip) as s join npuntocassa.daticentri as d on s.idcentro = d.numcodice";

                                    MySqlDataAdapter da2 = new MySqlDataAdapter(sql1, cn2);
                                    da2.SelectCommand.Parameters.AddWithValue("@nomepdv", nomepdv);
                                    da2.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                                    DataTable dt_temp_vap = new DataTable();
                                    da2.Fill(dt_temp_vap);
                                    // Each selling store's connection is closed right after its
                                    // fill, and its rows are appended to dt_altripdvnew, which
                                    // collects credited rows across every receiving store.
                                    cn2.Close();
                                    dt_altripdvnew.Merge(dt_temp_vap);
                                }
                            }
                        }
                    }
                    // The same accumulated table is handed back for every receiving store, so
                    // after the loop it holds all credited rows.
                    vendite_altripdv = dt_altripdvnew;
                }
                // The receiving store's connection stays open across the credited-sales queries
                // and is closed only here.
                cn.Close();

            }
            // Credited rows are folded in after all stores are loaded, so every local row they
            // could match is already present.
            if (dt_altripdvnew.Rows.Count > 0)
            {
                try
                {
                    foreach (DataRow dr in dt_altripdvnew.Rows)
                    {
                        string id_contributo = dr["id_sotto_premio"].ToString();
                        string idcentro = dr["idcentro"].ToString();
                        string idoperatore = dr["idoperatore"].ToString();
                        int totale = Convert.ToInt32(dr["totale"]);
                        // idcentro and idoperatore are compared as numbers and id_sotto_premio as
                        // text, so the first two must be numeric for the filter expression to
                        // parse.
                        DataRow[] dr_find = dt_elaborazione.Select("id_sotto_premio='" + id_contributo + "' and idcentro=" + idcentro + " and idoperatore=" + idoperatore);
                        if (dr_find.Length > 0)
                        {
                            DataRow r = dr_find[0];
                            int actual = Convert.ToInt32(r["totale"]);
                            string totali_aggiunti = r["totali_aggiunti"].ToString();
                            actual += totale;
                            r["totale"] = actual;
                            // Example: a local row with totale 5 and a credited row with totale 3
                            // ends with totale 8 and totali_aggiunti 3; a second credited row of 2
                            // on the same key gives 10 and 5.
                            if (!totali_aggiunti.Equals(""))
                                r["totali_aggiunti"] = Convert.ToInt32(totali_aggiunti) + totale;
                            else
                                r["totali_aggiunti"] = totale;
                        }
                        else
                        {
                            // ImportRow copies the credited row into the columns of the same name;
                            // its totali_aggiunti stays null and columns absent from
                            // dt_elaborazione are dropped.
                            dt_elaborazione.ImportRow(dr);
                        }
                    }
                }
                catch (Exception) { };
            }
            // The result holds, per store, the local rows, the local rows with credited quantities
            // added, and the credited rows with no local match.
            return dt_elaborazione;

        }

        /// <summary>
        /// Returns one row per service, operator and sale day for each selected store plus a
        /// per-store summary row, with credited sales folded in at the end. vendite_altripdv
        /// receives the raw credited rows when vendita_altripdv is true and the master query found
        /// any.
        /// </summary>
        public DataTable dammi_elaborazione_pista_target(string id_pista, DataTable elenco_centri_selezionati, string da, string a, DataTable elenco_negozi, bool vendita_altripdv, DataTable elenco_negozi_congglavorati, ref DataTable vendite_altripdv)
        {

            // Both bounds are compared to datadoc as yyyyMMdd strings and both are inclusive. The
            // input must be parseable by Convert.ToDateTime under the current culture.
            da = (Convert.ToDateTime(da)).ToString("yyyyMMdd");
            a = (Convert.ToDateTime(a)).ToString("yyyyMMdd");

            // The two integer columns are declared before Fill, so the filled data is added next
            // to them with these types. totali_aggiunti stays null for rows that receive no
            // credited sales.
            DataTable dt_elaborazione = new DataTable();
            dt_elaborazione.Columns.Add("giorni_scarico", typeof(Int32));
            dt_elaborazione.Columns.Add("totali_aggiunti", typeof(Int32));

            DataTable dt_altripdv = new DataTable();
            if (vendita_altripdv)
            {

                // Connection to the master database built from the ip_server field; it is needed
                // only to find which sales were credited to other stores.
                MySqlConnection cn1 = new Connessione().connect_master(ip_server);

                // This reads headers of sales credited to another store (idcentro_altropdv<>0)
                // from the master database. Ordering by idcentro puts the rows of the same selling
                // store next to each other, so the loop below queries each selling store once per
                // receiving store.
                string sql1 = "select * from carscar where documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "' and idcentro_altropdv<>0 order by idcentro asc";
                MySqlDataAdapter da1 = new MySqlDataAdapter(sql1, cn1);
                da1.Fill(dt_altripdv);
            }

            DataTable dt_altripdvnew = new DataTable();

            foreach (DataRow r in elenco_centri_selezionati.Rows)
            {
                string codice_negozio = r["numcodice"].ToString();
                // The store name from elenco_negozi_tutti becomes the PDV column through @nomepdv,
                // and is empty when the code is not listed there.
                DataRow[] dr_nomepdv = elenco_negozi_tutti.Select("numcodice='" + codice_negozio + "'");
                string nomepdv = "";
                if (dr_nomepdv.Length > 0)
                    nomepdv = dr_nomepdv[0]["nomecentro"].ToString();
                // This is 0 when the store has no entry in elenco_negozi_congglavorati.
                int count_giorni = 0;
                DataRow[] dr_pdv = elenco_negozi_congglavorati.Select("idcentro='" + codice_negozio + "'");
                if (dr_pdv.Length > 0)
                {
                    string dato = dr_pdv[0]["giorni_apertura"].ToString();
                    // Only the first matching row is read, and giorni_apertura must hold an
                    // integer, since Convert.ToInt32 throws on text that is not one.
                    count_giorni = Convert.ToInt32(dato);
                }
                // this.elenco_negozi is the class field, a different table from the parameter
                // named elenco_negozi; dc.ip and dc.nomedb, read after this call, locate the
                // receiving store's database.
                daticentri dc = new daticentri(this.elenco_negozi);
                dc.caricaMagazzinoPercodice(codice_negozio);

                MySqlConnection cn = new Connessione().connect_shop(dc.ip, dc.nomedb);

                // The weight is chosen in this order: the dated weight whose dal..al range
                // contains the sale date, then the per-store override from target_valenzaservizi,
                // then the service's default valenza.
                string sql1 = "select s.*,d.azienda from (select " + count_giorni.ToString() + " as giorni_scarico,tutto.*,Concat(o.nome,' ',o.cognome) as dipendente from (select tutto.*,ifnull(valenza_sudata, ifnull(v.valenza,tutto.valenza_servizio)) as valenza  " +
                      " from (select @nomepdv as PDV,g.*,c.titolo as nome_servizio from (select c.*,g.id_gruppo_padre," + codice_negozio + " as idcentro_partenza,g.gruppo,(canone_attivazione*totale) as totale_canone  from " +
                      " (select peso_percentuale,punti,punti_dipendente,valenza as valenza_servizio,valenza_compenso,valenza_sudata,idcentro,scarico.totale,scarico.id_premio,scarico.id_sotto_premio,c.valore,c.idgruppo,canone_attivazione,canone,idoperatore,datadoc from (select " + codice_negozio + " as idcentro";
                // The first branch of the union is a summary row. It holds the total quantity for
                // the whole target, with id_sotto_premio and id_premio set to -1, idoperatore 0,
                // and no date or dated weight. The inner join to contributo_premio further out
                // keeps it only if a contributo_premio row with id -1 exists.
                sql1 = sql1 + ",sum(qta) as totale,-1 as id_sotto_premio,-1 as id_premio,0 as canone_attivazione,0 as idoperatore,null as datadoc,null as valenza_sudata from dettagli_carscar  as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                " where  idcentro_altropdv=0 and documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "' and id_premio=@id_pista and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                " union" +
                 " select " + codice_negozio + " as idcentro,sum(qta) as totale,id_sotto_premio,id_premio,avg(canone_attivazione) as canone_attivazione,idoperatore,datadoc,valenza_sudata from " +
                " (  select a.*,t.valenza as valenza_sudata from ( select d.*,d2.canone_attivazione from (select c.datadoc,c.idoperatore,d.* from dettagli_carscar    as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                " where  idcentro_altropdv=0 and  documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "' and id_premio=@id_pista and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                " ) as d join (select codiceordine,d.idcentro,id_sottopromozione,sum(canone) as canone_attivazione,num_battuta from dettagli_carscar " +
                "   as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                " where idcentro_altropdv=0 and documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "'   and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                " group by codiceordine,idcentro,id_sottopromozione,num_battuta) as d2 on (d.codiceordine=d2.codiceordine) and (d.idcentro=d2.idcentro) and (d.id_sottopromozione=d2.id_sottopromozione) and (d.num_battuta=d2.num_battuta) group by codiceordine,idcentro,id_riga) as a LEFT JOIN npuntocassa.target_valenzaservizi_sudata as t on a.id_sotto_premio=t.id_servizio and a.datadoc >= t.dal and a.datadoc<= t.al)as tutto  group by id_sotto_premio,idoperatore,datadoc) " +
                " as scarico left JOIN contributo_premio as c on (scarico.id_premio=c.id_premio) and (scarico.id_sotto_premio=c.id)) as c left join gruppi_target as g on c.idgruppo=g.id" +
                " ) as g join contributo_premio as c on g.id_sotto_premio = c.id) as tutto left join npuntocassa.target_valenzaservizi as v on (tutto.id_sotto_premio=v.idcontributo) and (tutto.idcentro=v.idcentro)) as tutto left join operatori as o on tutto.idoperatore=o.iddip) as s join npuntocassa.daticentri as d on s.idcentro = d.numcodice";

                // The query works from the inside out. It reads the store's own lines with
                // documento CO and annullato NO in the range, attaches to each line the summed
                // canone of its order, sub-promotion and num_battuta as canone_attivazione, and
                // keeps one row per id_riga. It then looks up the dated weight by sale date and
                // sums qta per service, operator and day. Service data, group data, the per-store
                // override, the operator's full name and the store's azienda are joined on top.
                // For example, an average canone_attivazione of 10 with totale 3 gives
                // totale_canone 30.
                MySqlDataAdapter da1 = new MySqlDataAdapter(sql1, cn);
                da1.SelectCommand.Parameters.AddWithValue("@nomepdv", nomepdv);
                da1.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                // Fill appends to dt_elaborazione, so rows of all selected stores end up in the
                // one table, told apart by idcentro.
                da1.Fill(dt_elaborazione);

                // Credited sales are looked up only when requested and only when the master query
                // returned at least one header.
                if (vendita_altripdv && dt_altripdv.Rows.Count > 0)
                {
                    // These are sales made elsewhere but credited to the store being processed.
                    DataRow[] dr_vap = dt_altripdv.Select("idcentro_altropdv='" + codice_negozio + "'");
                    if (dr_vap.Length > 0)
                    {
                        // This starts at "0" so the first selling store always differs and is
                        // queried.
                        string id_negozio_vap = "0";
                        MySqlConnection cn2 = null;
                        foreach (DataRow r2 in dr_vap)
                        {
                            string idnegozio2 = r2["idcentro"].ToString();
                            if (!idnegozio2.Equals(id_negozio_vap))
                            {
                                id_negozio_vap = idnegozio2;

                                // The selling store is resolved through elenco_negozi_tutti, while
                                // the receiving store above goes through this.elenco_negozi.
                                daticentri dc2 = new daticentri(elenco_negozi_tutti);
                                dc2.caricaMagazzinoPercodice(id_negozio_vap);

                                // A selling store with no warehouse code is skipped, and its
                                // credited sales are ignored.
                                if (!dc2.magazzino.Equals(""))
                                {
                                    // cn2 points at the selling store's database, where the
                                    // credited lines are stored.
                                    cn2 = new Connessione().connect_shop(dc2.ip, dc2.nomedb);

                                    // The days count and the store name are those of the receiving
                                    // store. idcentro_partenza records the selling store.
                                    sql1 = "select s.*,d.azienda from (select " + count_giorni.ToString() + " as giorni_scarico,tutto.*,Concat(o.nome,' ',o.cognome) as dipendente from (select tutto.*,ifnull(valenza_sudata, ifnull(v.valenza,tutto.valenza_servizio)) as valenza   " +
                                    " from (select @nomepdv as PDV,g.*,c.titolo as nome_servizio from (select c.*,g.id_gruppo_padre," + id_negozio_vap + " as idcentro_partenza,g.gruppo,(canone_attivazione*totale) as totale_canone from " +
                                    " (select peso_percentuale,punti,punti_dipendente,valenza as valenza_servizio,valenza_compenso,valenza_sudata,idcentro,scarico.totale,scarico.id_premio,scarico.id_sotto_premio,c.valore,c.idgruppo,canone_attivazione,canone,idoperatore,datadoc from (";
                                    // idcentro is set to the receiving store, so the credited rows
                                    // match that store's own rows in the merge below, and its
                                    // per-store override applies to them.
                                    sql1 = sql1 + " select " + codice_negozio + " as idcentro,sum(qta) as totale,id_sotto_premio,id_premio,avg(canone_attivazione) as canone_attivazione,idoperatore,datadoc,valenza_sudata from " +
                                    " (  select a.*,t.valenza as valenza_sudata from ( select d.*,d2.canone_attivazione from (select c.datadoc,c.idoperatore,d.* from dettagli_carscar    as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                                    " where  idcentro_altropdv=" + codice_negozio + " and  documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "' and id_premio=@id_pista and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                                    " ) as d join (select codiceordine,d.idcentro,id_sottopromozione,sum(canone) as canone_attivazione,num_battuta from dettagli_carscar " +
                                    "   as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) " +
                                    " where idcentro_altropdv=" + codice_negozio + " and documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "'  and (d.stato_pratiche=0 or (d.stato_pratiche>0 and d.stato_target_pratica=1))" +
                                    " group by codiceordine,idcentro,id_sottopromozione,num_battuta) as d2 on (d.codiceordine=d2.codiceordine) and (d.idcentro=d2.idcentro) and (d.id_sottopromozione=d2.id_sottopromozione) and (d.num_battuta=d2.num_battuta)  group by codiceordine,idcentro,id_riga)  as a LEFT JOIN npuntocassa.target_valenzaservizi_sudata as t on a.id_sotto_premio=t.id_servizio and a.datadoc >= t.dal and a.datadoc<= t.al) as tutto  group by id_sotto_premio,idoperatore,datadoc) " +
                                    " as scarico left JOIN contributo_premio as c on (scarico.id_premio=c.id_premio) and (scarico.id_sotto_premio=c.id)) as c left join gruppi_target as g on c.idgruppo=g.id" +
                                    " ) as g join contributo_premio as c on g.id_sotto_premio = c.id) as tutto left join npuntocassa.target_valenzaservizi as v on (tutto.id_sotto_premio=v.idcontributo) and (tutto.idcentro=v.idcentro)) as tutto left join operatori as o on tutto.idoperatore=o.iddip) as s join npuntocassa.daticentri as d on s.idcentro = d.numcodice";

                                    // Both parameters are bound as for the local query, so PDV
                                    // shows the receiving store's name on credited rows too.
                                    MySqlDataAdapter da2 = new MySqlDataAdapter(sql1, cn2);
                                    da2.SelectCommand.Parameters.AddWithValue("@nomepdv", nomepdv);
                                    da2.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                                    DataTable dt_temp_vap = new DataTable();
                                    da2.Fill(dt_temp_vap);
                                    // Each selling store's connection is closed before its rows
                                    // are merged, and a new one is opened for the next selling
                                    // store.
                                    cn2.Close();
                                    // With no primary key on either table, Merge appends the rows
                                    // and adds any column the accumulated table does not have yet.
                                    dt_altripdvnew.Merge(dt_temp_vap);
                                }
                            }
                        }
                    }
                    // The same accumulated table is returned for all stores. After the loop it
                    // holds the credited rows of every selected store.
                    vendite_altripdv = dt_altripdvnew;
                }
                // The receiving store's connection is closed only after all of its selling stores
                // have been queried.
                cn.Close();

            }
            // The credited rows are merged into the main result only after every store has been
            // loaded.
            if (dt_altripdvnew.Rows.Count > 0)
            {
                // Any exception in the loop, such as a null totale failing Convert.ToInt32, is
                // swallowed. Rows already updated keep their changes, and the remaining credited
                // rows are not folded in.
                try
                {
                    foreach (DataRow dr in dt_altripdvnew.Rows)
                    {
                        string id_contributo = dr["id_sotto_premio"].ToString();
                        string idcentro = dr["idcentro"].ToString();
                        string idoperatore = dr["idoperatore"].ToString();
                        int totale = Convert.ToInt32(dr["totale"]);
                        // The match is on service, receiving store and operator. Only the first
                        // matching row receives the credited quantity, even when several rows (one
                        // per day) match.
                        DataRow[] dr_find = dt_elaborazione.Select("id_sotto_premio='" + id_contributo + "' and idcentro=" + idcentro + " and idoperatore=" + idoperatore);
                        if (dr_find.Length > 0)
                        {
                            DataRow r = dr_find[0];
                            int actual = Convert.ToInt32(r["totale"]);
                            // totali_aggiunti is null on rows loaded from the store itself, so it
                            // reads as an empty string until a credited quantity is first added.
                            string totali_aggiunti = r["totali_aggiunti"].ToString();
                            // Example: local totale 4 and credited totale 2 give totale 6 and
                            // totali_aggiunti 2; a further credited row of 3 for the same key then
                            // gives 9 and 5.
                            actual += totale;
                            r["totale"] = actual;
                            if (!totali_aggiunti.Equals(""))
                                r["totali_aggiunti"] = Convert.ToInt32(totali_aggiunti) + totale;
                            else
                                r["totali_aggiunti"] = totale;
                        }
                        else
                        {
                            // A credited sale with no matching local row becomes a row of its own,
                            // with its own totale.
                            dt_elaborazione.ImportRow(dr);
                        }
                    }
                }
                catch (Exception) { };
            }
            // Local rows, local rows with credited quantities added, and credited rows without a
            // local match are returned together in one table.
            return dt_elaborazione;

        }



        /// <summary>
        /// This lists the lines of every service in the child groups of id_gruppo, as seen by the
        /// home store codice_negozio. A line with quantity above 1 is split into single rows.
        /// </summary>
        public DataTable dammi_elaborazione_pista_perdata_attivazione(string id_gruppo, DataTable elenco_centri_selezionati, string da, string a, int codice_negozio)
        {
            // Collects the split rows of every selected store, starting with no columns until the
            // first Merge.
            DataTable dt_main = new DataTable();
            // Same inclusive yyyyMMdd bounds as the other methods, compared as strings against
            // datadoc.
            da = (Convert.ToDateTime(da)).ToString("yyyyMMdd");
            a = (Convert.ToDateTime(a)).ToString("yyyyMMdd");
            foreach (DataRow r in elenco_centri_selezionati.Rows)
            {
                // Each selected store's database is queried; whether this code equals
                // codice_negozio decides the where clause below.
                string codice_cossidera = r["numcodice"].ToString();

                // Connection data comes from the class field elenco_negozi through daticentri.
                daticentri dc = new daticentri(elenco_negozi);
                dc.caricaMagazzinoPercodice(codice_cossidera);

                MySqlConnection cn = new Connessione().connect_shop(dc.ip, dc.nomedb);
                // The weight and the compensation are multiplied by qta. The per-store override of
                // the home store comes before the service default, because idcentro is forced to
                // codice_negozio.
                string sql1 = "select c.id_sotto_premio,c.idgruppo,c.data_movimento,(c.qta*IFNULL(v.valenza,c.valenza)) as valenza,(c.qta*c.valenza_compenso) as valenza_compenso,c.idcentro,c.qta from (select scarico.qta,scarico.id_sotto_premio,scarico.id_premio,c.idgruppo,scarico.data_movimento,c.valenza,c.valenza_compenso," + codice_negozio.ToString() + " as idcentro from (select * from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and ";          
                sql1 += " (c.idcentro=d.idcentro)  where ";

                // For the home store, its own lines and lines with idcentro 0 are read, but not
                // sales credited elsewhere. For any other store, only the lines it credited to the
                // home store are read.
                if (codice_cossidera.Equals(codice_negozio.ToString()))
                {
                    sql1 = sql1 + "((c.idcentro=" + codice_negozio.ToString() + " or c.idcentro=0) and c.idcentro_altropdv=0) ";
                }
                else
                {
                    sql1 = sql1 + "   idcentro_altropdv=" + codice_negozio.ToString();
                }
                // The document and date filters apply to both branches of the where clause; the
                // dates are inlined and only @id_gruppo is bound as a parameter.
                sql1 = sql1 + " and documento='CO' and annullato='NO' and datadoc>='" + da + "' and datadoc<='" + a + "') as scarico left JOIN contributo_premio as c on ";
                // Only services whose group has id_gruppo as its parent are kept, one level down;
                // services placed directly in id_gruppo are not included.
                sql1 += " (scarico.id_premio=c.id_premio) and (scarico.id_sotto_premio=c.id) where scarico.id_sotto_premio in (select id from contributo_premio where idgruppo in (select id from gruppi_target where ";
                sql1 = sql1 + " id_gruppo_padre=@id_gruppo))";
                // The left join keeps lines with no override for the home store, so the IFNULL
                // above falls back to the service's valenza.
                sql1 += ") as c left join npuntocassa.target_valenzaservizi as v on c.id_sotto_premio = v.idcontributo and c.idcentro = v.idcentro";
                DataTable dt_res = new DataTable();
                // A failing query is swallowed, and dt_res keeps whatever Fill loaded before the
                // failure.
                try
                {
                    MySqlDataAdapter da1 = new MySqlDataAdapter(sql1, cn);
                    da1.SelectCommand.Parameters.AddWithValue("@id_gruppo", id_gruppo);
                    da1.Fill(dt_res);
                }
                catch (Exception) { }
                // Select returns a fixed array. The rows added in the loop have qta 1, so they are
                // not split again. For example, qta 3 with valenza 6 becomes three rows with qta 1
                // and valenza 2.
                DataRow[] dr_doppi = dt_res.Select("qta>1");
                   if(dr_doppi.Length>0)
                   {
                       foreach (DataRow r2 in dr_doppi)
                       {
                           // valenza and valenza_compenso here are already totals for the whole
                           // line, because the query multiplied them by qta, so dividing by qta
                           // gives the per-unit share.
                           int qta= Convert.ToInt32(r2["qta"]);
                           double valenza = Convert.ToDouble(r2["valenza"]);
                           double valenza_compenso = Convert.ToDouble(r2["valenza_compenso"]);
                           valenza /= qta;
                           valenza_compenso/=qta;
                           // Each copy carries every other column of the line unchanged, including
                           // data_movimento and idcentro.
                           for (int i = 0; i < qta; i++)
                           {
                               DataRow dr_new = dt_res.NewRow();
                               dr_new.ItemArray = r2.ItemArray;
                               dr_new["qta"] = 1;
                               dr_new["valenza"] = valenza;
                               dr_new["valenza_compenso"] = valenza_compenso;
                               dt_res.Rows.Add(dr_new);
                           }
                           // The original row is removed only after its copies are added, because
                           // they copy its ItemArray.
                           dt_res.Rows.Remove(r2);
                       }
                   }
                   
                   
                // The store connection is closed after the split, which works only on the
                // in-memory table.
                cn.Close();
                // Rows from all selected stores are merged. With no primary key, nothing is
                // deduplicated.
                dt_main.Merge(dt_res);
            }
            // Rows follow the order of the selected stores; within a store, lines that were not
            // split come first, then the single-unit copies.
            return dt_main;
        }

        /// <summary>
        /// This returns the per-store weight overrides for every service of the target. Any failure
        /// gives an empty table.
        /// </summary>
        public DataTable dammi_valenzeservizi_target(string idtarget)
        {
            DataTable dt_result = new DataTable();
            try
            {
              // Reads from the master database named by the ip_server field.
              MySqlConnection cn = new Connessione().connect_master(ip_server);

              // Only overrides whose idcontributo is a service of target idtarget are returned,
              // and only the target_valenzaservizi columns are selected.
              string sql = "select t.* from target_valenzaservizi as t join (select * from contributo_premio where id_premio=@idtarget) as c on t.idcontributo=c.id";
              MySqlDataAdapter da = new MySqlDataAdapter(sql, cn);
              da.SelectCommand.Parameters.AddWithValue("@idtarget", idtarget);
              da.Fill(dt_result);
              // The connection is closed once the fill has succeeded.
              cn.Close();
            }
            catch (Exception ) { }

            return dt_result;
        }

        /// <summary>
        /// This covers the services of the group and of its direct child groups, one level deep.
        /// Any failure gives an empty table.
        /// </summary>
        public DataTable dammi_valenzaservizi_contributipista(string idgruppo)
        {
            DataTable dt_result = new DataTable();
            try
            {
                // Reads from the master database named by the ip_server field.
                MySqlConnection cn = new Connessione().connect_master(ip_server);

                // select * returns the columns of both target_valenzaservizi and
                // contributo_premio. @idgruppo appears twice but is bound once, matching services
                // of the group itself and of groups whose parent is idgruppo.
                string sql = "select * from target_valenzaservizi as t join (select * from contributo_premio where idgruppo=@idgruppo or idgruppo in (select id from gruppi_target where gruppi_target.id_gruppo_padre=@idgruppo)) as c on t.idcontributo=c.id";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, cn);
                da.SelectCommand.Parameters.AddWithValue("@idgruppo", idgruppo);
                da.Fill(dt_result);
                cn.Close();
            }
            catch (Exception) { }

            return dt_result;
        }

        /// <summary>
        /// This gives the quantity per operator for one service of one target in a single store.
        /// Every confirmed, non-cancelled line counts, whatever its practice state or credit to
        /// another store.
        /// </summary>
        public DataTable dammi_totali_target_operatori( string id_premio, string id_sottopremio,daticentri magazzino,string da, string a)
        {
           // Same conversion to inclusive yyyyMMdd bounds as the other methods.
           da = (Convert.ToDateTime(da)).ToString("yyyyMMdd");
           a = (Convert.ToDateTime(a)).ToString("yyyyMMdd");
            
            DataTable dt_result = new DataTable();
           // Only the single store described by magazzino is queried.
           MySqlConnection cn = new Connessione().connect_shop(magazzino.ip, magazzino.nomedb);

           // The result has one row per idOperatore, with the summed qta as tot and the Operatore
           // column read from carscar alongside it.
           string sql = "select idOperatore,c.Operatore,sum(qta) as tot from dettagli_carscar as d join carscar as c on d.codiceordine=c.id and (d.idcentro=c.idcentro)  where documento='CO' and annullato='NO' and id_premio=@id_premio and id_sotto_premio=@id_sottopremio and datadoc>='"+da+"' and datadoc<='"+a+"' group by idOperatore";

           MySqlDataAdapter da1 = new MySqlDataAdapter(sql, cn);
           da1.SelectCommand.Parameters.AddWithValue("@id_premio", id_premio);
           da1.SelectCommand.Parameters.AddWithValue("@id_sottopremio", id_sottopremio);
           da1.Fill(dt_result);
           // The connection is closed after the fill, and the table is returned as filled.
           cn.Close();

           return dt_result;
        }

       
    }
}
