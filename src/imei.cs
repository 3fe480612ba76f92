/*
 * Reads and writes serial (imei) records held in a master database and in per-shop databases. Each
 * method opens its own MySQL connection. It connects either to the master at ip_server, or to a
 * shop whose ip and database name come from a daticentri lookup over one of the two shop tables
 * given to the constructor. Write methods build SQL text, execute it, and only afterwards pass the
 * same text to DB_Utility: scriviSqlInLocale for master writes, scriviInSql for shop writes. An
 * execute that throws therefore skips that handoff. Apart from the server address and the two shop
 * tables, no state is kept between calls.
 */
using System;
using System.Collections;
using System.Data;
using LanneVanConnection;
using MySql.Data.MySqlClient;
using System.Linq;
using Spire.Pdf;
using System.Collections.Generic;

namespace AlraLix
{
    public class imei
    {



        private string ip_server = "";
        /// <summary>
        /// Shop table passed in as the active list. Lookups by name or code, the cash-sale writes
        /// and the shop-side writes use it.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Full shop table. The revaluation writes and the cross-shop search in
        /// cerca_imei_nonpresenteinmagazzino use it.
        /// </summary>
        DataTable elenco_negozi_tutti = null;

        public imei(DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi, string ip_server)
        {
            this.ip_server = ip_server;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Null becomes an empty string. Any other value goes through MySqlHelper.EscapeString so
        /// it can sit inside a single-quoted SQL literal; the callers add the quotes themselves.
        /// </summary>
        private static string escape_sql(string valore)
        {
            return valore == null ? "" : MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// METODO CHE RICHIAMA ELENCO IMEI RIVALUTATI SALVATI SULLO SHOP
        /// </summary>
        /// <returns></returns>
        public DataTable dammi_imei_rivalutati()
        {
            DataTable dt_imei = new DataTable();
            // Any error, including a failed connection, is caught. The caller then receives the
            // table as filled so far, usually empty, with no sign of the failure.
            try
            {
                MySqlConnection conndb_master = new Connessione().connect_master(ip_server);
                string sql = "select * from imei_rivalutati";
                MySqlDataAdapter ad = new MySqlDataAdapter(sql, conndb_master);
                ad.Fill(dt_imei);
                conndb_master.Close();
            }
            catch (Exception ex) { }
            return dt_imei;
        }
        /// <summary>
        /// Replaces master's imei_rivalutati rows with the given rows, all sent as one
        /// multi-statement batch. For each input row, a delete of every row with that imei runs
        /// before the insert. If the same imei appears twice in the input, the later row wins,
        /// because its delete removes the earlier insert. The batch runs once on master, and then
        /// the whole text goes to scriviSqlInLocale.
        /// </summary>
        public void inserisci_imei_rivalutati(DataTable elencoimei)
        {
            int conta = 0;
            MySqlConnection conndb_master = new Connessione().connect_master(ip_server);
            string sql = "";
            foreach (DataRow dr in elencoimei.Rows)
            {
                // Input rows must have the columns codice, imei, importo, costo_iniziale, id and
                // idcentro. A missing column makes the DataRow indexer throw. The id value is
                // stored as codiceordine.
                string codice = dr["codice"]?.ToString() ?? "";
                string imei = escape_sql(dr["imei"]?.ToString() ?? "");
                string importo = escape_sql(dr["importo"]?.ToString() ?? "");
                string costo_iniziale = escape_sql(dr["costo_iniziale"]?.ToString() ?? "");
                string codiceordine = dr["id"]?.ToString() ?? "";
                string idcentro = dr["idcentro"]?.ToString() ?? "";

                sql += " delete from imei_rivalutati where imei='" + imei + "';";
                sql += " insert into imei_rivalutati(codice,imei,importo,costo_iniziale,data_rivalutazione,codiceordine,idcentro) ";
                // Commas in amounts become dots, so "12,50" is written as '12.50'.
                // data_rivalutazione takes the server's now(), not the client clock.
                sql += " values ('" + escape_sql(codice) + "','" + imei + "','" + importo.Replace(",", ".") + "','" + costo_iniziale.Replace(",", ".") + "',now(),'" + escape_sql(codiceordine) + "','" + escape_sql(idcentro) + "');";
            }
            MySqlCommand command = conndb_master.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
            new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
            conndb_master.Close();
        }
        /// <summary>
        /// Sets costo_iniziale on master for rows matching both imei and codice, with a comma
        /// turned into a dot ("150,75" becomes '150.75'). The statement then goes to
        /// scriviSqlInLocale together with the caller's elenco_script list, which that call
        /// receives by reference.
        /// </summary>
        public void aggiorna_costo_imei_rivalutato(string codice, string imei, string costo, ref ArrayList elenco_script)
        {
            MySqlConnection conndb_master = new Connessione().connect_master(ip_server);

            string sql = "";
            sql += " update imei_rivalutati set costo_iniziale='" + escape_sql(costo).Replace(",", ".") + "' where imei='" + escape_sql(imei) + "' and codice='" + escape_sql(codice) + "'";
            MySqlCommand command = conndb_master.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
            new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql, ref elenco_script);
            conndb_master.Close();
        }

        /// <summary>
        /// Opens each listed shop except the one named and returns its loaded-serial rows: shop,
        /// loading document and its centre.
        /// </summary>
        public DataTable cerca_imei_nonpresenteinmagazzino(string imei, string magazzino)
        {
            DataTable dt = new DataTable();
            // The result always has these three columns, so a serial found in no shop gives an
            // empty table with the same shape.
            dt.Columns.Add("magazzino"); dt.Columns.Add("numerodocumento"); dt.Columns.Add("idcentro");

            foreach (DataRow dr in elenco_negozi_tutti.Rows)
            {
                string nomecentro = dr["nomecentro"]?.ToString() ?? "";
                string codicecentro = dr["numcodice"]?.ToString() ?? "";
                // The excluded shop is matched by exact, case-sensitive comparison of nomecentro
                // with magazzino. Every other row of the full table is queried in turn, one
                // connection at a time.
                if (!nomecentro.Equals(magazzino))
                {
                    // A fresh daticentri is loaded by the row's numcodice to get that shop's ip
                    // and database name.
                    daticentri objmag = new daticentri(elenco_negozi_tutti);
                    objmag.caricaMagazzinoPercodice(codicecentro);
                    MySqlConnection conndb = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
                    MySqlCommand command = conndb.CreateCommand();
                    string sql = "select * from imei_caricati where imei=@imei";
                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@imei", imei);
                    MySqlDataReader rd = command.ExecuteReader();
                    string numerodocumento = "";
                    string idcentro = "";
                    // Each matching loaded row adds one result row. A serial loaded several times
                    // in one shop, or found in several shops, gives several rows. Null document or
                    // centre values become empty strings.
                    while (rd.Read())
                    {
                        numerodocumento = Convert.IsDBNull(rd["id_doc_carico"]) ? "" : Convert.ToString(rd["id_doc_carico"]);
                        idcentro = Convert.IsDBNull(rd["idcentro_carico"]) ? "" : Convert.ToString(rd["idcentro_carico"]);
                        dt.Rows.Add(nomecentro, numerodocumento, idcentro);
                    }
                    rd.Close();
                    conndb.Close();
                }
            }


            return dt;
        }

        /// <summary>
        /// Lists one operator's selected articles in a shop, taken from npuntocassa.tmp_table rows
        /// whose operatore equals idoperatore. The first UNION branch gives one row per loaded
        /// serial with stato 1, joined with its loading document, its purchase cost, the article
        /// data and any imei_vendita_cash row. The second branch adds the selected articles whose
        /// imei flag is 0, with empty or zero serial columns.
        /// </summary>
        public DataTable dammi_imei_articolitmptable(string negozio, string idoperatore)
        {
            DataTable dt = new DataTable();

            daticentri objmag = new daticentri(elenco_negozi);
            objmag.caricaMagazzinoBynome(negozio);
            MySqlConnection conndb = new Connessione().connect_shop(objmag.ip, objmag.nomedb);

            string sql = "select * from ";
            sql += " (select c.*,a.prezzo,a.costoultimo,a.famiglia as gruppo,";
            sql += " a.categoria as sottogruppo,a.marca,a.iva,a.iva_acquisto from ";
            // costo_imei is the last cost minus the order discount on the loading detail row. For
            // example, 200 and 15 give 185.
            sql += " (select c.*,(d.costo_ultimo-d.scontov_ordine) as costo_imei from(select @negozio as negozio,i.*,c.data_movimento  as data_acquisto";
            // documento is shown as text such as "<documento> n°<numerodoc> del dd/mm/yyyy", built
            // from the carscar loading row.
            sql += " ,Concat(c.documento,' n°',c.numerodoc,' del ',DATE_FORMAT(c.datadoc,'%d/%m/%Y')) as documento,c.causale";
            sql += " from(select m.*,i.imei,i.id_doc_carico,i.idcentro_carico,";
            sql += " id_primoacquisto,idcentro_primoacquisto,i.data_primoacquisto,ifnull(i.costo_primoacquisto,0) as costo_primoacquisto,mag_primoacquisto  from ";
            sql += " (select t.v1 as codice,";
            sql += " t.v2 as descrizione,m.Disponibilita from npuntocassa.tmp_table as t join magazzino as m on t.v1=m.codice where t.operatore=@idoperatore) as m left join imei_caricati as i on m.codice";
            sql += " = i.codice where i.stato = 1) as i LEFT JOIN carscar as c on i.id_doc_carico = c.id and i.idcentro_carico = c.idcentro order by descrizione asc) as c ";
            sql += " join  dettagli_carscar as d on c.id_doc_carico=d.codiceordine and c.idcentro_carico=d.idcentro and c.codice=d.codice)";
            sql += " as c join articolo as a on c.codice = a.codice) as a ";


            //INSERISCI IMEI CASH
            sql += "left join imei_vendita_cash as ic on a.imei=ic.imei ";
            // Grouping by a.imei keeps one row per serial, even when several imei_vendita_cash
            // rows match it.
            sql += " group by a.imei";
            //FINE IMEI CASH

            sql += " UNION  ";
            // Both branches must return the same number of columns in the same order for the UNION
            // to run. That includes the ic.* columns added just below, so any change to one branch
            // must be mirrored in the other.
            sql += " select @negozio as negozio, m.*, '' as imei, null as id_doc_carico, null as idcentro_carico,'' as id_primoacquisto,'' as idcentro_primoacquisto,null as data_primoacquisto,0 as costo_primoacquisto,'' as mag_primoacquisto,  a.datacarico as data_acquisto, '' as documento, '' as causale, 0 as costo_imei,a.prezzo, a.costoultimo, a.famiglia as gruppo, a.categoria as sottogruppo, a.marca as marca,a.iva,a.iva_acquisto "; 
            //INSERISCI IMEI CASH
            sql += " ,ic.* ";
            //FINE IMEI CASH
            sql += " from ( ";
            sql += " select t.v1 as codice, t.v2 as descrizione, m.Disponibilita from npuntocassa.tmp_table as t join magazzino as m on t.v1 = m.codice where t.operatore = @idoperatore) as m join (SELECT * FROM articolo WHERE imei = 0) as a on m.codice = a.codice ";

            //INSERISCI IMEI CASH
            sql += " left join imei_vendita_cash as ic on a.imei=ic.imei ";
            //FINE IMEI CASH

            MySqlDataAdapter ad = new MySqlDataAdapter(sql, conndb);
            // @negozio is only echoed back as the negozio column in both branches. @idoperatore
            // filters the tmp_table rows in both.
            ad.SelectCommand.Parameters.AddWithValue("@negozio", negozio);
            ad.SelectCommand.Parameters.AddWithValue("@idoperatore", idoperatore);
            ad.Fill(dt);
            conndb.Close();
            return dt;
        }

        /// <summary>
        /// Sets the cash-sale state and operator for one imei on master. data_ultimo_aggiornamento
        /// is stored as a 14-digit yyyyMMddHHmmss string from the client's local clock. The result
        /// becomes true once the master update has run, so it stays true even if the later
        /// scriviSqlInLocale call throws.
        /// </summary>
        public bool update_imei_cash(string imei, string stato, string iddipendente, string dipendente)
        {
            bool res = false;
            // An unopened connection object exists from the start, so the finally block can call
            // Close even when connect_master throws.
            MySqlConnection conndb_master = new MySqlConnection();

            try
            {
                conndb_master = new Connessione().connect_master(ip_server);
                MySqlCommand command = conndb_master.CreateCommand();

                string sql = "";
                sql += "update imei_vendita_cash set stato='" + escape_sql(stato) + "',id_operatore='" + escape_sql(iddipendente) + "',operatore='" + escape_sql(dipendente) + "',data_ultimo_aggiornamento='" + DateTime.Now.ToString("yyyyMMddHHmmss") + "' where imei='" + escape_sql(imei) + "'";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                res = true;

                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);

            }
            catch (Exception ex) { }
            finally
            {
                conndb_master.Close();
            }
            return res;
        }


        /// <summary>
        /// Same shape as update_imei_cash, but adds a row using MySQL's INSERT ... SET form. Any
        /// database error, such as a rejected row, is caught and leaves the result false.
        /// </summary>
        public bool insert_imei_cash(string imei, string stato, string iddipendente, string dipendente)
        {
            bool res = false;
            MySqlConnection conndb_master = new MySqlConnection();

            try
            {
                conndb_master = new Connessione().connect_master(ip_server);
                MySqlCommand command = conndb_master.CreateCommand();
                string sql = "";
                sql += "insert into imei_vendita_cash set imei='" + escape_sql(imei) + "', stato='" + escape_sql(stato) + "',id_operatore='" + escape_sql(iddipendente) + "',operatore='" + escape_sql(dipendente) + "',data_ultimo_aggiornamento='" + DateTime.Now.ToString("yyyyMMddHHmmss") + "';";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                res = true;

                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);

            }
            catch (Exception ex) { }
            finally
            {
                conndb_master.Close();
            }
            return res;
        }

        /// <summary>
        /// When nomedb is empty, the shop is looked up by name in the active list and its own
        /// server is used. Otherwise the named database is opened on ip_server and negozio is not
        /// used. nomedb must not be null, because Equals is called on it. The method returns every
        /// imei_caricati row with stato 1.
        /// </summary>
        public DataTable dammi_imei_attivi_negozio(string negozio, string nomedb)
        {
            MySqlConnection conndb = null;
            DataTable dt = new DataTable();
            if (nomedb.Equals(""))
            {
                daticentri objmag = new daticentri(elenco_negozi);
                objmag.caricaMagazzinoBynome(negozio);
                conndb = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
            }
            else
            {
                conndb = new Connessione().connect_shop(ip_server, nomedb);
            }
            string sql = "select * from imei_caricati where stato=1";
            MySqlDataAdapter ad = new MySqlDataAdapter(sql, conndb);
            ad.Fill(dt);
            conndb.Close();
            return dt;
        }
        /// <summary>
        /// Returns true when the shop has at least one imei_caricati row with stato 1 matching both
        /// codice and imei. count(*) always yields exactly one row, so the loop reads it once.
        /// </summary>
        public bool posso_cancellare_imei(string negozio, string imei, string codice)
        {
            bool res = false;

            daticentri objmag = new daticentri(elenco_negozi);
            objmag.caricaMagazzinoBynome(negozio);
            MySqlConnection conndb = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
            MySqlCommand command = conndb.CreateCommand();
            string sql = "select count(*) as conta from imei_caricati where stato=1 and codice=@codice and imei=@imei";
            command.CommandText = sql;
            command.Parameters.AddWithValue("@codice", codice);
            command.Parameters.AddWithValue("@imei", imei);
            MySqlDataReader rd = command.ExecuteReader();
            while (rd.Read())
            {
                int conta = Convert.IsDBNull(rd["conta"]) ? 0 : Convert.ToInt32(rd["conta"]);
                res = (conta > 0);
            }
            rd.Close();
            conndb.Close();
            return res;
        }

        /// <summary>
        /// Returns every loaded serial of one article in a shop, together with its loading
        /// document. The first branch takes serials loaded by this shop, whose idcentro_carico
        /// equals the shop's codice, and shows the document's own magazzino. The second branch
        /// takes serials loaded by any other centre and labels them 'GESTIONALE'. UNION drops rows
        /// that are identical in every column.
        /// </summary>
        public DataTable dammi_tuttiimei_articolo(string negozio, string codice)
        {
            DataTable dt = new DataTable();
            daticentri objmag = new daticentri(elenco_negozi);
            objmag.caricaMagazzinoBynome(negozio);
            MySqlConnection conndb = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
            string sql = "select i.*,c.magazzino,c.documento,c.datadoc,c.numerodoc from imei_caricati as i  join carscar as c  on (i.id_doc_carico=c.id and " + objmag.codice.ToString() + "=c.idcentro)";
            sql += "where i.codice=@codice  and i.idcentro_carico=" + objmag.codice.ToString() + " ";
            sql += "UNION select i.*,'GESTIONALE' as magazzino,c.documento,c.datadoc,c.numerodoc from imei_caricati as i  join carscar as c  on (i.id_doc_carico=c.id and ";
            sql += "i.idcentro_carico=c.idcentro) where i.codice=@codice and i.idcentro_carico<>" + objmag.codice.ToString();
            MySqlDataAdapter ad = new MySqlDataAdapter(sql, conndb);
            ad.SelectCommand.Parameters.AddWithValue("@codice", codice);
            ad.Fill(dt);
            conndb.Close();
            return dt;
        }
        /// <summary>
        /// Swaps one serial for another in a shop. If nuovo_imei already exists in imei_caricati,
        /// the method returns a message naming its codice and changes nothing; with several codici,
        /// the last one read is named. Otherwise it updates imei_caricati and then rewrites the
        /// serial list of the dettagli_carscar row for document id and centre idcentro. An empty
        /// string means the swap was applied.
        /// </summary>
        public string sostituisci_imei(string id, string idcentro, string idriga, string vecchio_imei, string nuovo_imei, daticentri obj_mag)
        {
            string msg = "";
            int conta = 0;
            string codice = "";
            MySqlConnection conndb = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
            MySqlCommand command = conndb.CreateCommand();
            //controlli per verificare se il nuovo imei è gia presente in magazzino
            string sql = "select count(*) as conta,CODICE from imei_caricati where imei=@nuovo_imei group by codice";
            command.CommandText = sql;
            command.Parameters.AddWithValue("@nuovo_imei", nuovo_imei);
            MySqlDataReader rd = command.ExecuteReader();
            while (rd.Read())
            {
                conta = Convert.IsDBNull(rd["conta"]) ? 0 : Convert.ToInt32(rd["conta"]);
                codice = Convert.IsDBNull(rd["codice"]) ? "" : Convert.ToString(rd["codice"]);
            }
            rd.Close();

            if (conta > 0)
            {
                msg = "NUOVO IMEI GIA' PRESENTE IN MAGAZZINO E ASSOCIATO AL CODICE " + codice;
            }
            else
            {
                vecchio_imei = escape_sql(vecchio_imei);
                nuovo_imei = escape_sql(nuovo_imei);
                id = escape_sql(id);
                idcentro = escape_sql(idcentro);
                sql = "update imei_caricati set imei='" + nuovo_imei + "' where imei='" + vecchio_imei + "'";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql, obj_mag);
                // dettagli_carscar stores serials as a ';'-separated list, so the old serial may
                // be in the middle, at the start, at the end or alone. Each form is tried in that
                // order until an update reports rows. For example, when replacing X, 'A;X;B;'
                // matches ';X;', 'X;B;' matches 'X;', 'A;X' matches ';X', and 'X' alone matches
                // the exact form.
                sql = "update dettagli_carscar set imei = REPLACE(imei, ';" + vecchio_imei + ";', ';" + nuovo_imei + ";') where codiceordine = '" + id + "' and idcentro = '" + idcentro + "' and imei like '%;" + vecchio_imei + ";%'";
                command.CommandText = sql;
                int ris = 0;
                ris = command.ExecuteNonQuery();
                if (ris == 0)
                {
                    sql = "update dettagli_carscar set imei=REPLACE(imei,'" + vecchio_imei + ";','" + nuovo_imei + ";') where codiceordine='" + id + "' and idcentro='" + idcentro + "' and imei like '" + vecchio_imei + ";%'";
                    command.CommandText = sql;
                    ris = command.ExecuteNonQuery();
                    if (ris == 0)
                    {
                        sql = "update dettagli_carscar set imei=REPLACE(imei,';" + vecchio_imei + "',';" + nuovo_imei + "') where codiceordine='" + id + "' and idcentro='" + idcentro + "' and imei like '%;" + vecchio_imei + "'";
                        command.CommandText = sql;
                        ris = command.ExecuteNonQuery();
                        if (ris == 0)
                        {
                            sql = "update dettagli_carscar set imei=REPLACE(imei,'" + vecchio_imei + "','" + nuovo_imei + "') where codiceordine='" + id + "' and idcentro='" + idcentro + "' and imei like '" + vecchio_imei + "'";
                            command.CommandText = sql;
                            ris = command.ExecuteNonQuery();
                        }

                    }
                }
                // Only the last statement tried goes to scriviInSql. That is the form that matched
                // or, if none matched, the exact-match form.
                new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql, obj_mag);
            }
            conndb.Close();
            return msg;
        }

        /// <summary>
        /// Looks the shop up by code in the active list and returns its imei_caricati rows with
        /// stato '1'. Any error is caught and yields the table as filled so far.
        /// </summary>
        public DataTable dammi_imei_caricati_disponibili(string idcentro)
        {
            DataTable dt = new DataTable();

            daticentri objmag = new daticentri(elenco_negozi);
            objmag.caricaMagazzinoPercodice(idcentro);
            MySqlConnection conndb = new MySqlConnection();
            try
            {
                conndb = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
                string sql = "select * from imei_caricati where stato='1'";
                MySqlDataAdapter ad = new MySqlDataAdapter(sql, conndb);
                ad.Fill(dt);
            }
            catch (Exception ex) { }
            finally { conndb.Close(); }
            return dt;
        }

        /// <summary>
        /// Marks serials as unloaded against document iddocumento in the shop with code idcentro,
        /// and rebuilds each document row's serial list. For every serial, the batch sets stato 0,
        /// id_doc and idcentro '0'. Each row's serials are joined into dettagli_carscar at idcentro
        /// 0. Returns true only after every step, including the read-back, has completed.
        /// </summary>
        public bool scarica_imei_da_gest(DataTable dt_imei, string idcentro, string iddocumento, DataTable imei_salvati)
        {
            bool res = false;
            MySqlConnection connmaster = null;
            MySqlConnection conndb = null;
            MySqlTransaction trans_master = null;
            MySqlTransaction trans_shop = null;
            try
            {
                // Rows are grouped by id_riga, read as int, so that column must hold integers or
                // Field<int> throws. Rows (1,A), (1,B), (2,C) give two groups, whose lists become
                // 'A;B;' and 'C;'.
                List<DataTable> tables = dt_imei
                .AsEnumerable()
                .GroupBy(row => row.Field<int>("id_riga"))
                .Select(g => g.CopyToDataTable())
                .ToList();

                //proprietario di imei sempre a zero nel caso di scarico
                string sql_comp1 = "update carscar set docstampato='SI' where idcentro='0' and id='" + escape_sql(iddocumento) + "';";
                string stringa_imei = "";
                foreach (DataTable dt in tables)
                {
                    string id_riga = "";
                    string imei_stringa = "";
                    foreach (DataRow dr in dt.Rows)
                    {
                        string imei = escape_sql(dr["imei"]?.ToString() ?? "");
                        id_riga = dr["id_riga"]?.ToString() ?? "";

                        imei_stringa = imei_stringa + imei + ";";
                        stringa_imei += "update imei_caricati set stato='0',id_doc='" + escape_sql(iddocumento) + "',idcentro='0' where imei='" + imei + "';";
                    }

                    stringa_imei += "update dettagli_carscar set imei='" + imei_stringa + "' where idcentro='0' and id_riga='" + id_riga + "' and codiceordine='" + escape_sql(iddocumento) + "';";

                }
                // The docstampato update goes at the end of the shop batch, and it also runs alone
                // on master below, so the document is marked in both databases.
                stringa_imei += sql_comp1;


                daticentri objmag = new daticentri(elenco_negozi);
                objmag.caricaMagazzinoPercodice(idcentro);
                connmaster = new Connessione().connect_master(ip_server);
                conndb = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
                // Transactions are opened on both connections before either batch runs. The shop
                // is committed before master, and an exception raised before the commits leads to
                // a Rollback call on both.
                trans_master = connmaster.BeginTransaction();
                trans_shop = conndb.BeginTransaction();

                MySqlCommand command = conndb.CreateCommand();
                command.CommandText = stringa_imei;
                command.ExecuteNonQuery();

                command = connmaster.CreateCommand();
                command.CommandText = sql_comp1;
                command.ExecuteNonQuery();

                trans_shop.Commit();
                trans_master.Commit();
                // The shop batch text goes to scriviInSql only after both commits.
                new DB_Utility(ip_server, elenco_negozi).scriviInSql(stringa_imei, objmag);


                // The document's rows at idcentro 0 are read back into the caller's imei_salvati
                // table. Fill appends them to any rows already there.
                string sql = "select codice,id_riga,imei from dettagli_carscar where codiceordine=@iddocumento and idcentro=0";
                MySqlDataAdapter ad = new MySqlDataAdapter(sql, conndb);
                ad.SelectCommand.Parameters.AddWithValue("@iddocumento", iddocumento);
                ad.Fill(imei_salvati);
                res = true;
            }
            catch (Exception ex) { trans_master?.Rollback(); trans_shop?.Rollback(); }
            finally
            {
                conndb?.Close();
                connmaster?.Close();
            }
            return res;
        }


        /// <summary>
        /// Returns a shop's imei_caricati rows whose id_doc equals iddoc, such as the serials
        /// scarica_imei_da_gest unloaded against that document. Any error is caught and yields the
        /// table as filled so far.
        /// </summary>
        public DataTable dammi_imei_caricati_da_iddoc(string idcentro, string iddoc)
        {
            DataTable dt = new DataTable();
            daticentri objmag = new daticentri(elenco_negozi);
            objmag.caricaMagazzinoPercodice(idcentro);
            MySqlConnection conndb = new MySqlConnection();
            try
            {
                conndb = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
                string sql = "select * from imei_caricati where id_doc=@iddoc";
                MySqlDataAdapter ad = new MySqlDataAdapter(sql, conndb);
                ad.SelectCommand.Parameters.AddWithValue("@iddoc", iddoc);
                ad.Fill(dt);
            }
            catch (Exception ex) { }
            finally { conndb.Close(); }
            return dt;

        }




    }//fine classe
}
