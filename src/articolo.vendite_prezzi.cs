/*
 * Reads and writes one item's data on the master MySQL database and on each shop's database. It
 * keeps category ids and secondary barcodes in step, computes sales totals, profit and savings
 * credits from sale movements, loads stock figures and the last inventory date, and lists price
 * and cost history, images, the price-list price and per-shop prices. Several methods share
 * command_magazzino and its connection, clearing its parameters before and after use, and leave
 * their results in instance fields. getData_ultimo_inventario sets data_ultimo_inventario_estesa,
 * which get_dati_vendita_articolo compares against, so it must run first for the since-inventory
 * totals to use the current date. Writes made on the master are also passed to
 * DB_Utility.scriviSqlInLocale with the full shop list.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using VellevikPcConnection;

namespace AlraLix
{
    public partial class articolo
    {
        /// <summary>
        /// Sets every item's group id from the famiglia row with the same name, then its subgroup
        /// id from the categorie row that matches both the name and the new group id. When no row
        /// matches, MySQL's scalar subquery yields NULL and the column becomes NULL. When more than
        /// one row matches, MySQL raises an error.
        /// </summary>
        public void aggiorna_idclassificazioni_articoli()
        {
            Connessione c1 = new Connessione();
            MySqlConnection conn1 = c1.connect_master(ip_server);
            string strSql = "update articolo set idgruppo=(select id from famiglia where famiglia=articolo.famiglia);";
            // The second update reads articolo.idgruppo, so it has to run after the first one in
            // the same batch.
            strSql += "update articolo set idsottogruppo=(select id from categorie where categoria=articolo.categoria and id_famiglia=articolo.idgruppo);";
            MySqlCommand cmd = conn1.CreateCommand();
            cmd.CommandText = strSql;
            cmd.ExecuteNonQuery();
            conn1.Close();

            // The same batch text is handed over only after the master has run it, so the shops
            // receive what has already succeeded centrally.
            DB_Utility db = new DB_Utility(ip_server, this.elenco_negozi_tutti);
            db.scriviSqlInLocale(strSql);
        }

        /// <summary>
        /// Returns the whole ean_articoli table from the master, with no filter, in a new
        /// DataTable.
        /// </summary>
        public DataTable dammi_tuttiean_secondari_presenti()
        {
            DataTable dt1 = new DataTable();
            Connessione c1 = new Connessione();
            MySqlConnection conn1 = c1.connect_master(ip_server);
            string strSql = "select * from ean_articoli";
            MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn1);
            da.Fill(dt1);
            conn1.Close();
            return dt1;
        }

        /// <summary>
        /// Returns the item code that already owns the barcode, or "" when the barcode was free and
        /// has now been added for codice. For example, if "800123" is already in ean_articoli for
        /// "A1", the method returns "A1" and inserts nothing. If several rows match, the last row
        /// read decides the result.
        /// </summary>
        public string aggiungi_ean(string codice, string ean)
        {
            string codice_esistente = "";
            int conta_item = 0;
            Connessione c1 = new Connessione();
            MySqlConnection conn1 = c1.connect_master(ip_server);

            string strSql = "select * from ean_articoli where ean=@ean";
            MySqlCommand cmd = conn1.CreateCommand();
            cmd.CommandText = strSql;
            cmd.Parameters.AddWithValue("@ean", ean);
            MySqlDataReader rd = cmd.ExecuteReader();
            while (rd.Read())
            {
                conta_item++;
                codice_esistente = Convert.IsDBNull(rd["codice"]) ? "" : Convert.ToString(rd["codice"]);
            }
            rd.Close();

            // Items are searched by main barcode or code only when ean_articoli has no row at all
            // for this barcode. A row in ean_articoli whose codice is NULL therefore skips this
            // search and still leads to an insert.
            if (conta_item == 0)
            {
                strSql = "select * from articolo where codicebarre=@ean or codice=@ean";
                // The command is reused, so the @ean parameter added earlier stays bound and fills
                // both placeholders here.
                cmd.CommandText = strSql;
                rd = cmd.ExecuteReader();
                while (rd.Read())
                {
                    codice_esistente = Convert.IsDBNull(rd["codice"]) ? "" : Convert.ToString(rd["codice"]);
                }
                rd.Close();
            }

            // Only an empty result means the barcode is free. The connection stays open for the
            // insert and is closed just before returning.
            if (codice_esistente.Equals(""))
            {
                // The insert is built as literal SQL with doubled backslashes and quotes, so the
                // same text can be replayed in each shop's local database.
                strSql = "insert into ean_articoli(codice,ean) values('" + codice.Replace("\\", "\\\\").Replace("'", "''") + "','" + ean.Replace("\\", "\\\\").Replace("'", "''") + "')";
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();

                DB_Utility db = new DB_Utility(ip_server, this.elenco_negozi_tutti);
                db.scriviSqlInLocale(strSql);
            }

            conn1.Close();
            return codice_esistente;
        }

        /// <summary>
        /// For each magazzino, the subquery finds the highest id among 'CO' rows for codart, and
        /// the join brings back that full row. prezzo_scontato spreads the line discount over the
        /// quantity and rounds to 2 places. For example, prezzo 10, sconto 3 and qta 2 give 10 -
        /// 1.5 = 8.5.
        /// </summary>
        public DataTable dammi_ultimevendite_articolo(string codart)
        {
            DataTable dt1 = new DataTable();
            Connessione c1 = new Connessione();
            MySqlConnection conn1 = c1.connect_master(ip_server);
            string strSql = "select *,Round(prezzo-(sconto/qta),2) as prezzo_scontato from vendite_elaborazione_dettagli as v join (select max(id) as id,idcentro,magazzino,codice from  vendite_elaborazione_dettagli where documento='CO' and codice=@codart group by magazzino) as c on v.id=c.id and v.idcentro=c.idcentro and v.codice=c.codice";
            MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn1);
            da.SelectCommand.Parameters.AddWithValue("@codart", codart);
            da.Fill(dt1);
            conn1.Dispose();
            return dt1;
        }

        /// <summary>
        /// Fills the sales totals, profit, savings credits and last-sale details for one item
        /// through the shared command_magazzino. Any exception, for the whole query or for a
        /// row, is passed on to the caller, so the fields can end up only partly updated.
        /// </summary>
        public void get_dati_vendita_articolo(string codart, string da, string a)
        {
            string strSql1 = "";
            try
            {
                // Rows come newest first, so this flag lets only the first row, the latest sale,
                // fill the last-sale fields.
                bool conta = true;

                // Takes the item's sale lines that are not cancelled and whose document type has
                // SCARICO='+' and schermata='P'. Each line gets its IMEI revaluation amount (0
                // when none) and the sum of its savings credits. Each credit is multiplied by the
                // number MySQL reads from tabella_salvadanai.valore with "1" appended. Only
                // savings types with visibile_inconto=1 count here.
                strSql1 = "select vend.*,salv.tot_salv_riga from (select d.*,IFNULL(i.importo,0) as importo_rivalutazione from ( select c.id,c.datadoc,c.data_movimento,d.*,d.sconto as sconto_riga from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where";
                strSql1 += " codice=@codart  and annullato='NO' and c.documento in (select codice from tipo_movimenti where SCARICO='+' and schermata='P')";

                // A date bound is added only when its text is not empty. @da and @a are still
                // bound every time, but unused ones are never referenced.
                if (!da.Equals(""))
                    strSql1 += " and datadoc>=@da";

                if (!a.Equals(""))
                    strSql1 += " and datadoc<=@a";

                strSql1 += ") as d LEFT JOIN imei_rivalutati as i on d.imei=i.imei ) as vend LEFT JOIN (select sum(s.valore*Concat(t.valore,\"1\")) as tot_salv_riga,codiceordine,idcentro,id_riga  from salvadanai_vendite as s ";
                strSql1 += " join (select * from tabella_salvadanai where visibile_inconto=1) as t on s.id_salvadanaio=t.id group by codiceordine,idcentro,id_riga) as salv ";
                strSql1 += "on (vend.id=salv.codiceordine) and (vend.idcentro=salv.idcentro) and (vend.id_riga=salv.id_riga) order by data_movimento desc";
                command_magazzino.CommandText = strSql1;
                command_magazzino.Parameters.Clear();
                command_magazzino.Parameters.AddWithValue("@codart", codart);
                command_magazzino.Parameters.AddWithValue("@da", da);
                command_magazzino.Parameters.AddWithValue("@a", a);
                MySqlDataReader rd = command_magazzino.ExecuteReader();

                string scontrino = "";

                // The totals are zeroed before reading. The last-sale fields are not reset, so
                // when no rows match they keep the values from an earlier call.
                this.totale_costo = 0;
                this.totale_prezzo = 0;
                this.totale_prezzo_noiva = 0;
                this.salvadanai_da_ultimo_inventario = 0;
                this.utile_da_ultimo_inventario = 0;
                this.salvadanai_tutti = 0;
                this.utile_tutti = 0;
                this.totale_qta_vendute = 0;

                while (rd.Read())
                {
                    // The reader is closed before rethrowing, because command_magazzino's
                    // connection cannot run another command while a reader is still open on it.
                    try
                    {
                        scontrino = Convert.IsDBNull(rd["scontrino"]) ? "" : Convert.ToString(rd["scontrino"]);
                        double price        = 0;
                        double quantity     = 0;
                        double sconto       = 0;
                        DateTime data_movimento = Convert.IsDBNull(rd["data_movimento"]) ? DateTime.Now : Convert.ToDateTime(rd["data_movimento"]);
                        price = Convert.IsDBNull(rd["prezzo"]) ? 0 : Convert.ToDouble(rd["prezzo"]);
                        quantity = Convert.IsDBNull(rd["qta"]) ? 0 : Convert.ToDouble(rd["qta"]);
                        sconto = Convert.IsDBNull(rd["sconto_riga"]) ? 0 : Convert.ToDouble(rd["sconto_riga"]);
                        double costo_acquisizione = Convert.IsDBNull(rd["costo_ultimo"]) ? 0 : Convert.ToDouble(rd["costo_ultimo"]);
                        double costo_rivalutazione = Convert.IsDBNull(rd["importo_rivalutazione"]) ? 0 : Convert.ToDouble(rd["importo_rivalutazione"]);
                        costo_acquisizione += costo_rivalutazione;
                        double iva_riga = Convert.IsDBNull(rd["iva"]) ? 0 : Convert.ToDouble(rd["iva"]);

                        // When scontrino is "NO", no VAT is removed and the net amount equals the
                        // gross amount.
                        if (scontrino.Equals("NO"))
                            iva_riga = 0;

                        // Example: qta 2, prezzo 61, sconto 2 and iva 22 give gross 120 and net
                        // 120 / 1.22 ≈ 98.36. With costo_ultimo 40, cost is 80 and profit is about
                        // 18.36. The revaluation amount raises the unit cost before this step.
                        double prezzo_totale_vendita = quantity * price - sconto;
                        double costo_totale = quantity * costo_acquisizione;
                        double prezzo_netto_vendita = prezzo_totale_vendita / (1 + (iva_riga / 100));

                        totale_prezzo += prezzo_totale_vendita;
                        totale_prezzo_noiva += prezzo_netto_vendita;
                        totale_costo += costo_totale;
                        // totale_qta_vendute is reset at the start, like the other totals.
                        totale_qta_vendute += quantity;

                        double utile_totale_vendite = prezzo_netto_vendita - costo_totale;

                        if (conta)
                        {
                            data_ultimo_scarico = Convert.IsDBNull(rd["datadoc"]) ? "" : Convert.ToDateTime(rd["datadoc"]).ToString("dd/MM/yyyy");
                            ultimo_prezzo_vendita = price;
                            // The last sale price is the unit price minus the discount share per
                            // unit, so 61 - 2 / 2 = 60 in the example above.
                            ultimo_prezzo_vendita -= sconto / quantity;
                            ultimo_utile = utile_totale_vendite;
                            id_ultima_vendita = Convert.IsDBNull(rd["codiceordine"]) ? "" : Convert.ToString(rd["codiceordine"]);
                            idmagazzino_ultima_vendita = Convert.IsDBNull(rd["idcentro"]) ? "" : Convert.ToString(rd["idcentro"]);
                            id_premio_ultima_vendita = Convert.IsDBNull(rd["id_premio"]) ? 0 : Convert.ToInt32(rd["id_premio"]);
                            id_sottopremio_ultima_vendita = Convert.IsDBNull(rd["id_sotto_premio"]) ? 0 : Convert.ToInt32(rd["id_sotto_premio"]);
                            salvadanaio_ultima_vendita = Convert.IsDBNull(rd["tot_salv_riga"]) ? 0 : Convert.ToDouble(rd["tot_salv_riga"]);
                            conta = false;
                        }

                        // A NULL data_movimento was read as DateTime.Now, so such a row always
                        // counts toward the since-inventory totals.
                        if (data_movimento >= data_ultimo_inventario_estesa)
                        {
                            double importo_salv_tutti = Convert.IsDBNull(rd["tot_salv_riga"]) ? 0 : Convert.ToDouble(rd["tot_salv_riga"]);
                            salvadanai_da_ultimo_inventario += importo_salv_tutti;

                            utile_da_ultimo_inventario += utile_totale_vendite;
                        }

                        // tot_salv_riga is NULL when the left join finds no savings for the line,
                        // and it then adds 0.
                        double importo_salv = Convert.IsDBNull(rd["tot_salv_riga"]) ? 0 : Convert.ToDouble(rd["tot_salv_riga"]);
                        salvadanai_tutti += importo_salv;
                        utile_tutti += utile_totale_vendite;
                    }
                    catch (Exception ex) { rd.Close(); throw; };
                }

                rd.Close();
                command_magazzino.Parameters.Clear();
            }
            catch (Exception ex) { throw; }

        }

        /// <summary>
        /// Adds one day's sale lines to salvadanai_tutti and utile_tutti without resetting them.
        /// The caller must zero these fields for a single day's figures, or can call the method for
        /// several days to get a running sum.
        /// </summary>
        public void get_dati_vendita_giornalieri(string datadoc)
        {
            string strSql1 = "";
            try
            {
                // Besides the same movement filter as get_dati_vendita_articolo, this query joins
                // articolo. It keeps a line when the item's scontrino is 'NO', or when both the
                // item and the line are 'SI'. Here every savings type counts, not only the visible
                // ones.
                strSql1 = @"select vend.*,salv.tot_salv_riga from (select m.* from (select d.*,IFNULL(i.importo,0) as importo_rivalutazione from (select c.id,c.datadoc,c.data_movimento,d.*,d.sconto as sconto_riga from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where";
                strSql1 += " datadoc=@datadoc  and annullato='NO' and c.documento in (select codice from tipo_movimenti where SCARICO='+' and schermata='P')) as d LEFT JOIN imei_rivalutati as i on d.imei=i.imei) as m join articolo as a on m.codice=a.codice";
                strSql1 += " where ((a.scontrino='NO') or (a.scontrino='SI' and m.scontrino='SI')))";
                strSql1 += " as vend LEFT JOIN (select sum(s.valore*Concat(t.valore,\"1\")) as tot_salv_riga,codiceordine,idcentro,id_riga  from salvadanai_vendite as s ";
                strSql1 += " join tabella_salvadanai as t on s.id_salvadanaio=t.id group by codiceordine,idcentro,id_riga) as salv ";
                strSql1 += "on (vend.id=salv.codiceordine) and (vend.idcentro=salv.idcentro) and (vend.id_riga=salv.id_riga) order by data_movimento desc";
                command_magazzino.CommandText = strSql1;
                command_magazzino.Parameters.Clear();
                command_magazzino.Parameters.AddWithValue("@datadoc", datadoc);
                MySqlDataReader rd = command_magazzino.ExecuteReader();

                string scontrino = "";

                while (rd.Read())
                {
                    try
                    {
                        scontrino = Convert.IsDBNull(rd["scontrino"]) ? "" : Convert.ToString(rd["scontrino"]);
                        double price = 0;
                        double quantity = 0;
                        double sconto = 0;
                        DateTime data_movimento = Convert.IsDBNull(rd["data_movimento"]) ? DateTime.Now : Convert.ToDateTime(rd["data_movimento"]);
                        price = Convert.IsDBNull(rd["prezzo"]) ? 0 : Convert.ToDouble(rd["prezzo"]);
                        quantity = Convert.IsDBNull(rd["qta"]) ? 0 : Convert.ToDouble(rd["qta"]);
                        sconto = Convert.IsDBNull(rd["sconto_riga"]) ? 0 : Convert.ToDouble(rd["sconto_riga"]);
                        double costo_acquisizione = Convert.IsDBNull(rd["costo_ultimo"]) ? 0 : Convert.ToDouble(rd["costo_ultimo"]);
                        double costo_rivalutazione = Convert.IsDBNull(rd["importo_rivalutazione"]) ? 0 : Convert.ToDouble(rd["importo_rivalutazione"]);
                        // This adds the revaluation, as get_dati_vendita_articolo does.
                        // Profit here uses gross prices minus the whole line discount, with no VAT
                        // split. For example, price 10, discount 2, cost 5 and quantity 3 give
                        // (10-5)*3-2 = 13.
                        costo_acquisizione += costo_rivalutazione;
                        double importo_salv = Convert.IsDBNull(rd["tot_salv_riga"]) ? 0 : Convert.ToDouble(rd["tot_salv_riga"]);

                        // A line with no savings row has a NULL tot_salv_riga, which adds 0 here.
                        salvadanai_tutti += importo_salv;
                        double utile_totale_vendite = (price - costo_acquisizione) * quantity - sconto;
                        utile_tutti += utile_totale_vendite;
                    }
                    catch (Exception ex) { rd.Close(); throw; };
                }

                rd.Close();
                command_magazzino.Parameters.Clear();
            }
            catch (Exception ex) { throw; }

        }

        /// <summary>
        /// Loads the inventory value and quantity, then the stock counters, for strCod. The literal
        /// 20000101000000 zeroes the inventory figures without any query. In the other case, the
        /// first row returned by dammi_elenco_movimenti_art_ supplies them, and with no rows the
        /// fields keep their previous values.
        /// </summary>
        public void getDati_MagazzinoArticolo_raffeo(string strCod, string data_inventario)
        {
            this.esiste = false;

            string strSql1;

            if (data_inventario.Equals("20000101000000"))
            {
                this.valore_inventario = 0;
                this.qta_inventario = 0;
            }
            else
            {
                // The call reuses command_magazzino's connection instead of opening a new one.
                DataTable dt1 = this.dammi_elenco_movimenti_art_(strCod, "INVENTARIO", null, data_inventario, this.command_magazzino.Connection, "");

                if (dt1.Rows.Count > 0)
                {
                    this.valore_inventario = Convert.ToDecimal(dt1.Rows[0]["valore"]);
                    this.qta_inventario = Convert.ToDecimal(dt1.Rows[0]["qta"]);
                }
            }

            strSql1 = "Select * from magazzino as m  where m.codice=@codice";
            command_magazzino.CommandText = strSql1;
            command_magazzino.Parameters.Clear();
            command_magazzino.Parameters.AddWithValue("@codice", strCod);
            MySqlDataReader rd = command_magazzino.ExecuteReader();

            // esiste becomes true only when the magazzino table has a row for the code. If there
            // are several rows, the last one read sets the fields. Fields of a missing item keep
            // their earlier values.
            while (rd.Read())
            {
                try
                {
                    this.esiste = true;
                    this.tot_caricato = Convert.IsDBNull(rd["totcaricati"]) ? 0 : Convert.ToDecimal(rd["totcaricati"]);
                    this.tot_scaricati = Convert.IsDBNull(rd["totscaricati"]) ? 0 : Convert.ToDecimal(rd["totscaricati"]);
                    this.esistenza = Convert.IsDBNull(rd["disponibilita"]) ? 0 : Convert.ToDecimal(rd["disponibilita"]);
                    this.in_ordine = Convert.IsDBNull(rd["arrivo"]) ? 0 : Convert.ToDecimal(rd["arrivo"]);
                    // impegnato is converted with ToInt16, unlike the decimal fields around it.
                    this.impegnato = Convert.IsDBNull(rd["IMPEGNO_CLIENTE"]) ? 0 : Convert.ToInt16(rd["IMPEGNO_CLIENTE"]);

                    this.scorta_min = Convert.IsDBNull(rd["scorta_min"]) ? 0 : Convert.ToDecimal(rd["scorta_min"]);
                    this.scorta_max = Convert.IsDBNull(rd["scorta_max"]) ? 0 : Convert.ToDecimal(rd["scorta_max"]);

                    this.valore_carico = Convert.IsDBNull(rd["valcarico"]) ? 0 : Convert.ToDecimal(rd["valcarico"]);
                    this.valore_scarico = Convert.IsDBNull(rd["valscarico"]) ? 0 : Convert.ToDecimal(rd["valscarico"]);
                }
                catch (Exception e1)
                {
                    throw e1;
                }
            }

            rd.Close();
            command_magazzino.Parameters.Clear();
        }
        /// <summary>
        /// Replaces ean_articolo with a new table that holds all secondary barcodes of strCod, read
        /// from the master.
        /// </summary>
        public void getean_articolo(string strCod)
        {
            this.ean_articolo = new DataTable();
            Connessione c1 = new Connessione();
            MySqlConnection conn1 = c1.connect_master(ip_server);
            string strSql = "select * from ean_articoli where codice=@codice";
            MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn1);
            da.SelectCommand.Parameters.AddWithValue("@codice", strCod);
            da.Fill(this.ean_articolo);
            conn1.Close();
        }

        /// <summary>
        /// Finds the latest 'INV' movement for the item that falls after its latest 'AZZ' movement.
        /// The ifnull literal is the lower bound when the item has no 'AZZ' at all. MAX always
        /// returns exactly one row, so both fields are always assigned: "" and 2000-01-01 when the
        /// value is NULL.
        /// </summary>
        public void getData_ultimo_inventario(string strCod)
        {
            string strSql1 = " SELECT max(data_movimento) as data from carscar  as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.documento='INV' and d.codice=@codice and data_movimento>(select ifnull(max(data_movimento),20000101) from carscar as c ";
            strSql1 += " join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.documento='AZZ' and d.codice=@codice)";

            command_magazzino.CommandText = strSql1;
            command_magazzino.Parameters.Clear();
            command_magazzino.Parameters.AddWithValue("@codice", strCod);
            MySqlDataReader rd = command_magazzino.ExecuteReader();

            try
            {
                while (rd.Read())
                {
                    this.data_ultimo_inventario = Convert.IsDBNull(rd["data"]) ? "" : Convert.ToDateTime(rd["data"]).ToString("dd/MM/yyyy");
                    this.data_ultimo_inventario_estesa = Convert.IsDBNull(rd["data"]) ? new DateTime(2000, 01, 01) : Convert.ToDateTime(rd["data"]);
                }
            }
            catch (Exception e1)
            {
                throw e1;
            }
            finally
            {
                rd.Close();
            }

            // An empty date means there is no inventory after the last reset, so the latest 'AZZ'
            // date is used instead. @codice is still bound from the first query, and with neither
            // kind of movement the defaults stay.
            if (this.data_ultimo_inventario.Equals(""))
            {
                strSql1 = " select max(data_movimento) as data from carscar as c ";
                strSql1 += " join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.documento='AZZ' and d.codice=@codice";

                command_magazzino.CommandText = strSql1;
                rd = command_magazzino.ExecuteReader();

                try
                {
                    while (rd.Read())
                    {
                        this.data_ultimo_inventario = Convert.IsDBNull(rd["data"]) ? "" : Convert.ToDateTime(rd["data"]).ToString("dd/MM/yyyy");
                        this.data_ultimo_inventario_estesa = Convert.IsDBNull(rd["data"]) ? new DateTime(2000, 01, 01) : Convert.ToDateTime(rd["data"]);
                    }
                }
                catch (Exception e1)
                {
                    throw e1;
                }
                finally
                {
                    rd.Close();
                }
            }

            command_magazzino.Parameters.Clear();
        }

        /// <summary>
        /// Reads, on the shop database given by ip and nomedb, the price changes of this.codice,
        /// newest first. Empty dal or al strings leave that bound open, as in
        /// getStoricoCostiArticolo. The invariant locale is set on the table before filling.
        /// </summary>
        public DataTable getStoricoPrezziArticolo(string dal, string al, string ip, string nomedb)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;
            try
            {
                Connessione c = new Connessione();
                conn = c.connect_shop(ip, nomedb);
                string strSql2 = "Select data,ora,prezzonuovo,prezzoprec,provenienza from prezzicambiati where codice=@codice";
                if (!dal.Equals(""))
                {
                    strSql2 += " and data>=@dal ";
                }
                if (!al.Equals(""))
                {
                    strSql2 += " and data<=@al ";
                }
                strSql2 += " order by data desc";
                MySqlDataAdapter adp = new MySqlDataAdapter(strSql2, conn);
                adp.SelectCommand.Parameters.AddWithValue("@codice", this.codice);
                adp.SelectCommand.Parameters.AddWithValue("@dal", dal);
                adp.SelectCommand.Parameters.AddWithValue("@al", al);
                dt.Locale = CultureInfo.InvariantCulture;
                adp.Fill(dt);
                adp.Dispose();

            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Same shape as getStoricoPrezziArticolo, but reads costicambiati and its cost columns.
        /// </summary>
        public DataTable getStoricoCostiArticolo(string dal, string al, string ip, string nomedb)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = null;
            try
            {
                Connessione c = new Connessione();
                conn = c.connect_shop(ip, nomedb);
                string strSql2 = "Select data,ora,costonuovo,costoprec,provenienza from costicambiati where codice=@codice";
                if (!dal.Equals(""))
                {
                    strSql2 += " and data>=@dal ";
                }
                if (!al.Equals(""))
                {
                    strSql2 += " and data<=@al ";
                }
                strSql2 += " order by data desc";
                MySqlDataAdapter adp = new MySqlDataAdapter(strSql2, conn);
                adp.SelectCommand.Parameters.AddWithValue("@codice", this.codice);
                adp.SelectCommand.Parameters.AddWithValue("@dal", dal);
                adp.SelectCommand.Parameters.AddWithValue("@al", al);
                dt.Locale = CultureInfo.InvariantCulture;
                adp.Fill(dt);
                adp.Dispose();

            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns every articolo_foto row for this.codice from the master. It writes the error
        /// message to standard error before rethrowing.
        /// </summary>
        public DataTable getElencoImmaginiArticolo()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            try
            {
                Connessione c = new Connessione();
                conn = c.connect_master(ip_server);

                sql = "select * from articolo_foto where codice=@codice";
                MySqlDataAdapter adp = new MySqlDataAdapter(sql, conn);
                adp.SelectCommand.Parameters.AddWithValue("@codice", this.codice);
                dt.Locale = CultureInfo.InvariantCulture;
                adp.Fill(dt);
                adp.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                conn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Only the first row is read, which is the one with the highest idlist because of the
        /// descending order. prezzo_dealer_finale is used, and prezzo_dealer_no_iva replaces it
        /// when it is 0 or NULL. For example, NULL and 50 give 50, and no rows give 0.
        /// </summary>
        public double getPrezzoArticoloListino()
        {
            MySqlConnection conn = null;
            string sql = "";
            double prezzo_listino = 0;
            try
            {
                Connessione c = new Connessione();
                conn = c.connect_master(ip_server);
                sql = "select * from dett_listino where Codice_kit=@codice order by idlist desc";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@codice", this.codice);
                MySqlDataReader rd = cmd.ExecuteReader();
                if (rd.HasRows)
                {
                    rd.Read();
                    prezzo_listino = Convert.IsDBNull(rd["prezzo_dealer_finale"]) ? 0 : Convert.ToDouble(rd["prezzo_dealer_finale"]);
                    if (prezzo_listino == 0)
                        prezzo_listino = Convert.IsDBNull(rd["prezzo_dealer_no_iva"]) ? 0 : Convert.ToDouble(rd["prezzo_dealer_no_iva"]);
                    rd.Close();
                }

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                conn.Close();
            }

            return prezzo_listino;
        }

        /// <summary>
        /// Builds one row for each shop in elenco_negozi that has the item, with the shop name,
        /// price and last cost read from that shop's database. Shops without the item add no row.
        /// </summary>
        public DataTable get_CU_Prezzo_Centri()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            try
            {
                dt.Columns.Add("puntovendita");
                dt.Columns.Add("prezzo");
                dt.Columns.Add("costoultimo");

                Connessione c = new Connessione();
                conn = c.connect_master(ip_server);

                DataTable dt_magazzini = this.elenco_negozi;

                for (int j = 0; j < dt_magazzini.Rows.Count; j++)
                {
                    // The loop closes the connection it holds, first the master one and then the
                    // previous shop's, before opening the next shop. finally closes only the last
                    // one opened.
                    conn.Close();
                    conn = c.connect_shop(dt_magazzini.Rows[j]["iplocal"].ToString(), dt_magazzini.Rows[j]["nomedb"].ToString());

                    string strSql2 = "SELECT prezzo,costoultimo from articolo where codice=@codice";
                    MySqlCommand cmd2 = new MySqlCommand(strSql2, conn);
                    cmd2.Parameters.AddWithValue("@codice", this.codice);
                    MySqlDataReader rd2 = cmd2.ExecuteReader();

                    while (rd2.Read())
                    {
                        DataRow dr = dt.NewRow();
                        dr["puntovendita"] = dt_magazzini.Rows[j]["Nomecentro"].ToString();
                        double prezzo = Convert.IsDBNull(rd2["prezzo"]) ? 0 : Convert.ToDouble(rd2["prezzo"]);
                        double costoultimo = Convert.IsDBNull(rd2["costoultimo"]) ? 0 : Convert.ToDouble(rd2["costoultimo"]);
                        // Values are stored as text formatted with the current culture. For
                        // example, 1234.5 becomes "1,234.50" under en-US and "1.234,50" under
                        // it-IT.
                        dr["prezzo"] = String.Format("{0:N2}", prezzo);
                        dr["costoultimo"] = String.Format("{0:N2}", costoultimo);
                        dt.Rows.Add(dr);
                    }

                    rd2.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Same loop as get_CU_Prezzo_Centri, but reads only the shop price and writes it into both
        /// prezzo and prezzo2.
        /// </summary>
        public DataTable getPrezzoArtCentri()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            try
            {
                dt.Columns.Add("puntovendita");
                dt.Columns.Add("prezzo");
                dt.Columns.Add("prezzo2");

                Connessione c = new Connessione();
                conn = c.connect_master(ip_server);

                DataTable dt_magazzini = this.elenco_negozi;

                for (int j = 0; j < dt_magazzini.Rows.Count; j++)
                {
                    conn.Close();
                    conn = c.connect_shop(dt_magazzini.Rows[j]["iplocal"].ToString(), dt_magazzini.Rows[j]["nomedb"].ToString());

                    string strSql2 = "SELECT prezzo from articolo where codice=@codice";
                    MySqlCommand cmd2 = new MySqlCommand(strSql2, conn);
                    cmd2.Parameters.AddWithValue("@codice", this.codice);
                    MySqlDataReader rd2 = cmd2.ExecuteReader();

                    while (rd2.Read())
                    {
                        DataRow dr = dt.NewRow();
                        dr["puntovendita"] = dt_magazzini.Rows[j]["Nomecentro"].ToString();
                        double prezzo = Convert.IsDBNull(rd2["prezzo"]) ? 0 : Convert.ToDouble(rd2["prezzo"]);
                        dr["prezzo"] = String.Format("{0:N2}", prezzo);
                        dr["prezzo2"] = String.Format("{0:N2}", prezzo);
                        dt.Rows.Add(dr);
                    }

                    rd2.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }

            return dt;
        }



    }
}
