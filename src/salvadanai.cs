/*
 * Reads salvadanaio definitions from the central database and the values accrued on receipt lines
 * from each shop's own database, opening and closing one connection per query.
 * getSalvadanaiMovimCentro works on the shop in the public obj_magazzino field, which the
 * constructor does not set, so a caller must assign it first. The detail and total queries share
 * two helpers: filtri appends a condition for each non-empty filter, and parametri binds all six
 * parameters whether they are used or not. The total also reads the central carscar table to find
 * shops that sold on another point of sale's behalf.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Salvadanai: l'elenco in tabella_salvadanai e i valori maturati sulle vendite
    /// (salvadanai_vendite, una riga per salvadanaio e riga di dettaglio dello scontrino).
    /// Contano solo gli scontrini (documento CO) non annullati.
    /// </summary>
    public class salvadanai
    {
        string ip_server = "";
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        public daticentri obj_magazzino = null;

        public salvadanai(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Tutti i salvadanai del centrale (id, titolo, valore '+' o '-', ...).
        /// </summary>
        public DataTable getSalvadanai()
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            // There is no filter, so every salvadanaio in the central database is returned,
            // ordered by id.
            MySqlDataAdapter da = new MySqlDataAdapter("select * from tabella_salvadanai order by id", conn);
            da.Fill(dt);
            conn.Close();
            return dt;
        }

        /// <summary>
        /// Totale e numero di movimenti per salvadanaio nel negozio obj_magazzino, tra dal e al
        /// (yyyyMMdd, estremi compresi).
        /// </summary>
        public DataTable getSalvadanaiMovimCentro(string dal, string al)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            // sum(s.valore) adds the raw values; the sign is only returned as segno and is never
            // applied. This query has no join on dettagli_carscar, so a salvadanai_vendite row
            // with no matching detail line still counts here, while the detail and total queries
            // drop it. dal and al are bound exactly as given, with no conversion, unlike the other
            // two queries.
            string sql = "select s.id_salvadanaio,t.titolo as salvadanaio,t.valore as segno,sum(s.valore) as totale,count(*) as movimenti " +
                " from salvadanai_vendite as s join carscar as c on s.codiceordine=c.id and s.idcentro=c.idcentro " +
                " join tabella_salvadanai as t on s.id_salvadanaio=t.id " +
                " where c.documento='CO' and c.annullato='NO' and c.datadoc>=@dal and c.datadoc<=@al " +
                " group by s.id_salvadanaio,t.titolo,t.valore order by s.id_salvadanaio";
            MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
            da.SelectCommand.Parameters.AddWithValue("@dal", dal);
            da.SelectCommand.Parameters.AddWithValue("@al", al);
            da.Fill(dt);
            conn.Close();
            return dt;
        }

        /// <summary>
        /// Le righe di salvadanaio delle vendite di ogni negozio di centri (colonne iplocal, nomedb).
        /// Le date arrivano come le scrive l'utente. Ogni filtro vuoto non si applica; escludi_azero
        /// tiene solo i valori maggiori di zero.
        /// </summary>
        public DataTable getDettagliSalvadanai(string dal, string al, DataTable centri, string id_salvadanaio, bool escludi_azero, string codice, string idoperatore, string imei)
        {
            DataTable dt = new DataTable();
            // Convert.ToDateTime parses with the current culture and throws on empty or unreadable
            // text; the result is reformatted to yyyyMMdd for the comparison with datadoc.
            dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            al = Convert.ToDateTime(al).ToString("yyyyMMdd");
            foreach (DataRow centro in centri.Rows)
            {
                // Each row of centri opens its own shop connection from its iplocal and nomedb
                // columns.
                MySqlConnection conn = new Connessione().connect_shop(centro["iplocal"].ToString(), centro["nomedb"].ToString());
                string sql = "select c.magazzino,c.datadoc,c.numerodoc,c.operatore,d.codice,d.desc_articolo,d.imei,d.ntelefono," +
                    "s.id_salvadanaio,t.titolo as salvadanaio,t.valore as segno,s.valore,s.codiceordine,s.idcentro,s.id_riga " +
                    " from salvadanai_vendite as s join carscar as c on s.codiceordine=c.id and s.idcentro=c.idcentro " +
                    " join dettagli_carscar as d on s.codiceordine=d.codiceordine and s.idcentro=d.idcentro and s.id_riga=d.id_riga " +
                    " join tabella_salvadanai as t on s.id_salvadanaio=t.id " +
                    " where c.documento='CO' and c.annullato='NO' and c.datadoc>=@dal and c.datadoc<=@al";
                sql += filtri(id_salvadanaio, codice, idoperatore, imei);
                // The test is strictly greater than zero, so negative values are dropped as well.
                if (escludi_azero)
                    sql += " and s.valore>0";
                sql += " order by c.datadoc,s.codiceordine,s.id_riga";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                parametri(da.SelectCommand, dal, al, id_salvadanaio, codice, idoperatore, imei);
                DataTable dt_centro = new DataTable();
                da.Fill(dt_centro);
                // dt starts with no columns, so Merge takes the schema from the first shop's
                // result and appends the rows of later shops. The output is sorted by date within
                // each shop, but the shops follow the order of centri rather than one global
                // order.
                dt.Merge(dt_centro);
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Una riga con totval, la somma dei valori del salvadanaio sulle vendite dei negozi di centri
        /// (colonna numcodice, cercati in elenco_tutti_negozi) tra dal e al. Come per le piste dei target, le vendite
        /// attribuite a un altro punto vendita (idcentro_altropdv) non contano per chi le ha fatte; con
        /// vendita_altri_pdv contano per il punto vendita a cui sono attribuite.
        /// </summary>
        public DataTable getElencoValoreSalvadanai(string dal, string al, DataTable centri, string id_salvadanaio, string codice, string idoperatore, string imei, bool vendita_altri_pdv, DataTable elenco_tutti_negozi)
        {
            dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            al = Convert.ToDateTime(al).ToString("yyyyMMdd");
            double totale = 0;
            foreach (DataRow centro in centri.Rows)
            {
                // Nothing removes duplicates, so a shop listed twice in centri is summed twice.
                string numcodice = centro["numcodice"].ToString();
                // The lookup uses the elenco_tutti_negozi argument, not the similarly named field
                // set by the constructor.
                daticentri dati_centro = new daticentri(elenco_tutti_negozi);
                dati_centro.caricaMagazzinoPercodice(numcodice);
                MySqlConnection conn = new Connessione().connect_shop(dati_centro.ip, dati_centro.nomedb);
                // Passing "0" keeps only receipts whose idcentro_altropdv is "0". Sales this shop
                // made for another point of sale are therefore left out of its own total.
                totale += somma_salvadanaio(conn, "0", dal, al, id_salvadanaio, codice, idoperatore, imei);
                conn.Close();

                // Example: if this shop's own receipts hold 100 and shop B sold 30 attributed to
                // this shop, totval is 130 with vendita_altri_pdv and 100 without. B's own total
                // never includes those 30.
                if (vendita_altri_pdv)
                {
                    // i negozi che hanno venduto per questo punto vendita, dalle testate del centrale
                    MySqlConnection conn_master = new Connessione().connect_master(ip_server);
                    MySqlDataAdapter da = new MySqlDataAdapter("select distinct idcentro from carscar where documento='CO' and annullato='NO' and datadoc>=@dal and datadoc<=@al and idcentro_altropdv=@idcentro", conn_master);
                    da.SelectCommand.Parameters.AddWithValue("@dal", dal);
                    da.SelectCommand.Parameters.AddWithValue("@al", al);
                    da.SelectCommand.Parameters.AddWithValue("@idcentro", numcodice);
                    DataTable venditori = new DataTable();
                    da.Fill(venditori);
                    conn_master.Close();
                    foreach (DataRow venditore in venditori.Rows)
                    {
                        daticentri dc = new daticentri(elenco_tutti_negozi);
                        dc.caricaMagazzinoPercodice(venditore["idcentro"].ToString());
                        // Sellers whose magazzino comes back empty are skipped without opening a
                        // connection.
                        if (dc.magazzino.Equals(""))
                            continue;
                        MySqlConnection conn_venditore = new Connessione().connect_shop(dc.ip, dc.nomedb);
                        // Here the filter value is this shop's numcodice, so only the seller's
                        // sales attributed to this shop are added.
                        totale += somma_salvadanaio(conn_venditore, numcodice, dal, al, id_salvadanaio, codice, idoperatore, imei);
                        conn_venditore.Close();
                    }
                }
            }
            // The result is a one-row, one-column table; with no rows in centri, totval is 0.
            DataTable dt = new DataTable();
            dt.Columns.Add("totval", typeof(double));
            DataRow riga = dt.NewRow();
            riga["totval"] = totale;
            dt.Rows.Add(riga);
            return dt;
        }

        private double somma_salvadanaio(MySqlConnection conn, string idcentro_altropdv, string dal, string al, string id_salvadanaio, string codice, string idoperatore, string imei)
        {
            string sql = "select ifnull(sum(s.valore),0) from salvadanai_vendite as s join carscar as c on s.codiceordine=c.id and s.idcentro=c.idcentro " +
                " join dettagli_carscar as d on s.codiceordine=d.codiceordine and s.idcentro=d.idcentro and s.id_riga=d.id_riga " +
                " where c.documento='CO' and c.annullato='NO' and c.datadoc>=@dal and c.datadoc<=@al and c.idcentro_altropdv=@idcentro_altropdv";
            sql += filtri(id_salvadanaio, codice, idoperatore, imei);
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            parametri(cmd, dal, al, id_salvadanaio, codice, idoperatore, imei);
            // This parameter is added after parametri. The caller owns conn and closes it after
            // the call.
            cmd.Parameters.AddWithValue("@idcentro_altropdv", idcentro_altropdv);
            return Convert.ToDouble(cmd.ExecuteScalar());
        }

        private static string filtri(string id_salvadanaio, string codice, string idoperatore, string imei)
        {
            string sql = "";
            // An empty filter adds no condition, but a null argument throws here instead of
            // meaning "no filter".
            if (!id_salvadanaio.Equals(""))
                sql += " and s.id_salvadanaio=@id_salvadanaio";
            if (!codice.Equals(""))
                sql += " and d.codice=@codice";
            if (!idoperatore.Equals(""))
                sql += " and c.idoperatore=@idoperatore";
            // With the wildcards added in parametri, LIKE becomes a substring match, so "123"
            // finds any IMEI containing 123.
            if (!imei.Equals(""))
                sql += " and d.imei like @imei";
            return sql;
        }

        private static void parametri(MySqlCommand cmd, string dal, string al, string id_salvadanaio, string codice, string idoperatore, string imei)
        {
            cmd.Parameters.AddWithValue("@dal", dal);
            cmd.Parameters.AddWithValue("@al", al);
            // All six parameters are bound whether or not filtri used them, so the names here must
            // stay in step with those in filtri.
            cmd.Parameters.AddWithValue("@id_salvadanaio", id_salvadanaio);
            cmd.Parameters.AddWithValue("@codice", codice);
            cmd.Parameters.AddWithValue("@idoperatore", idoperatore);
            cmd.Parameters.AddWithValue("@imei", "%" + imei + "%");
        }
    }
}
