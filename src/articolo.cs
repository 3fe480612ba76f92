/*
 * Keeps one article's master data and stock figures in public fields, and offers MySQL routines
 * that create, delete and re-cost articles across a master database and one database per shop.
 * Each constructor sets a different part of the state: ip_server for the master connection, the
 * active and full shop lists (tables read by the columns numcodice, nomedb, nomecentro, aperto and
 * ip), a shop object, or a ready shop connection. Most methods open their own connections through
 * Connessione and build SQL text. Write paths replay the same statements to other shops through
 * DB_Utility or IO_ZALROVIA. Cost routines read load documents from carscar joined to
 * dettagli_carscar and write the cost they find back into document lines or articles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using AlraLix.syncro;
using VellevikPcConnection;
using System.IO;
using MySql.Data.MySqlClient;
using TenTec.Windows.iGridLib;
using MathParser;
using MySqlX.XDevAPI.Relational;

namespace AlraLix
{
    public partial class articolo
    {
        public double ultimo_utile = 0;
        public double ultimo_prezzo_vendita = 0;
        public double salvadanaio_ultima_vendita = 0;
        /// <summary>
        /// Host of the master database. movimentazione_giftCard_esistente,
        /// salva_articolo_ritirousato, cancella_articoli_superflui and ricalcolo_costi_ultimi
        /// connect to it, and cancella_articoli_superflui also reaches every shop schema through
        /// it.
        /// </summary>
        String ip_server = "";
        public string data_ultimo_inventario = "";
        /// <summary>
        /// Starts at a fixed early default, so a value that is never loaded still compares as older
        /// than any real date.
        /// </summary>
        public DateTime data_ultimo_inventario_estesa = new System.DateTime(2000, 1, 1);
        public string data_ultimo_azzeramento = "";
        public DateTime data_ultimo_azzeramento_estesa = new System.DateTime(2000, 1, 1);
        /// <summary>
        /// Shops that salva_articolo_ritirousato copies new articles to.
        /// aggiorna_costi_trasferimenti_uscita also searches it by nomecentro to find a transfer's
        /// receiving shop.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Full shop list. cancella_articoli_superflui walks it, and it is passed to DB_Utility for
        /// replaying SQL.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        public String codice = "";
        public String codice_barre = "";
        public String descrizione = "";
        public string descrizione_etichetta = "";
        public String gruppo = "";
        public String sottogruppo = "";
        public DataTable elenco_insiemi = new DataTable();
        public String marca = "";
        public String um = "";
        public String iva_vendita = "";
        public String iva_acquisto = "";
        public string link = "";
        public string note = "";
        public int web = 0;
        public int visibile = 1;
        /// <summary>
        /// The Garanzia, vendita, scontrino and jit flags hold the text "SI" or "NO" rather than
        /// booleans, in line with the values the queries below compare against.
        /// </summary>
        public string GaranziaITA = "NO";
        public string GaranziaEU = "NO";
        public string vendita = "SI";
        public string scontrino = "SI";
        public string jit = "NO";
        public int artServizio = 0;
        public int isTarget = 0;
        public int consenti_cambio_prezzo_vendita = 0;
        public int blocca_cambio_prezzo_vendita = 0;
        public string blocca_cambio_prezzo_daListino = "NO";
        public double prezzo_vendita = 0;
        public double costo_ultimo = 0;
        public int fatt_ds = 0;
        public string id_ultima_vendita = "";
        public string idmagazzino_ultima_vendita = "";
        public Int32 id_premio_ultima_vendita = 0;
        public Int32 id_sottopremio_ultima_vendita = 0;
        public int clientepda = 0;
        public int telefono = 0;

        public int prezzo_obblig = 0;
        public int escludi_da_vendita = 0;
        public int impegnato = 0;
        public decimal tot_caricato = 0;
        public decimal tot_scaricati = 0;
        public decimal esistenza = 0;
        public decimal in_ordine = 0;
        public decimal qta_inventario = 0;
        public decimal valore_inventario = 0;
        public decimal valore_carico = 0;
        public decimal valore_scarico = 0;

        public String data_ultimo_carico = "";
        public decimal costo_medio = 0;
        public decimal valore_medio = 0;
        public decimal totale_scarico = 0;
        public string data_ultimo_scarico = "";
        public decimal tot_valore_scarico = 0;

        public decimal scorta_min = 0;
        public decimal scorta_max = 0;
        public int id_ultimo_inventario = 0;

        public bool imei = false;
        public bool sim = false;

        public bool check_dispo = true;

        public bool esiste = false;

        /// <summary>
        /// Set only by the constructor that takes a daticentri. dammi_fornitori_articolo reads it,
        /// so that method needs an instance built with that constructor.
        /// </summary>
        daticentri obj_magazzino = null;

        public bool target = false;

        public double salvadanai_da_ultimo_inventario = 0;
        public double street_price = 0;
        public double utile_tutti = 0;
        public double salvadanai_tutti = 0;
        public double totale_prezzo = 0;
        public double totale_prezzo_noiva = 0;
        public double totale_costo = 0;
        public double totale_qta_vendute = 0;
        public double utile_da_ultimo_inventario = 0;
        public string formula1 = "";
        public string formula2 = "";
        public int id_Salvadanaio1 = 0;
        public int id_Salvadanaio2 = 0;
        public string idgruppo = "";
        public string idsottogruppo = "";
        public int tipoPaystore = 0;
        public int giftCard = 0;
        public int esportaWeb = 0;
        public string imgPrincipale = "";
        public int id_online_imgPrincipale = 0;
        public int valesempre_salv1 = 0;
        public int valesempre_salv2 = 0;
        public Double prezzoWeb = 0;
        public string descrizioneWeb = "";
        public int visibileWeb = 0;
        /// <summary>
        /// Barcode table for the article, empty until filled elsewhere.
        /// </summary>
        public System.Data.DataTable ean_articolo = new DataTable();
        public string scarico_negativo_ricerca = "";
        public bool ricerca_esatta = false;

        public string codice_fatturazione = "";

        /// <summary>
        /// Shop connection and command, set only by the two constructors that take connection
        /// details. The methods below open their own connections instead.
        /// </summary>
        public MySqlConnection connessione_magazzino = null;
        public MySqlCommand command_magazzino = null;

        public articolo()
        {
        }

        /// <summary>
        /// Opens a shop connection to host ip and schema nome_db, and keeps ip_server separately as
        /// the master host.
        /// </summary>
        public articolo(String ip, string nome_db, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi, string ip_server)
        {
            this.ip_server = ip_server;
            this.connessione_magazzino = new Connessione().connect_shop(ip, nome_db);
            this.command_magazzino = this.connessione_magazzino.CreateCommand();
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }
        /// <summary>
        /// Reuses a connection the caller already opened. ip is kept as the master host.
        /// </summary>
        public articolo(String ip, MySqlConnection connessione)
        {
            this.ip_server = ip;
            this.connessione_magazzino = connessione;
            this.command_magazzino = this.connessione_magazzino.CreateCommand();

        }
        /// <summary>
        /// Opens no connection. Methods that need one open it from ip_serv or from a daticentri
        /// passed to them.
        /// </summary>
        public articolo(String ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;

        }
        public articolo(String ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi, daticentri obj_mag)
        {
            ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
            this.obj_magazzino = obj_mag; ;
        }

        /// <summary>
        /// Returns true when the master table giftcard_caricate has at least one row for
        /// this.codice, and false when it has none. Errors are written to standard error and
        /// rethrown, and the connection is closed in finally.
        /// </summary>
        public bool movimentazione_giftCard_esistente()
        {
            MySqlConnection conn = null;
            string sel = "";
            bool ris = false;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                sel = "select * from giftcard_caricate where codart=@codart";
                MySqlCommand command = new MySqlCommand(sel, conn);
                command.Parameters.AddWithValue("@codart", this.codice);
                MySqlDataReader reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    ris = true;
                    reader.Close();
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
            return ris;
        }
        /// <summary>
        /// Sends both inserts to the master in one command text. The articolo row is created with
        /// vendita 'SI', visibile 1 and scontrino 'SI', and both creation timestamps are set by
        /// now(). The magazzino insert adds the stock row for the same code.
        /// </summary>
        public int salva_articolo_ritirousato(string idcentro, string codart, string descrizione, string iva_a, string iva_v, double prezzo, string idgruppo, string gruppo, string con_imei)
        {
            MySqlConnection conn = null;
            bool local = false;
            string sel = "";
            int n = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);

                sel = "insert into articolo(codice,descrizione,etichetta_scontrino,iva,iva_acquisto,prezzo,idgruppo,famiglia,vendita,visibile,imei,scontrino,datacarico,data_creazione)";
                // Single quotes are removed from code, description and group before escaping. The
                // price is written with ToString and then commas become dots, so 12,5 under an
                // Italian culture becomes 12.5 in the SQL.
                sel += "values('" + testo_sql(codart.Replace("'", "")) + "','" + testo_sql(descrizione.Replace("'", "")) + "','" + testo_sql(descrizione.Replace("'", "")) + "','" + testo_sql(iva_v) + "','" + testo_sql(iva_a) + "','" + prezzo.ToString().Replace(",", ".") + "'";
                sel += ",'" + testo_sql(idgruppo) + "','" + testo_sql(gruppo.Replace("'", "")) + "','SI',1,'" + testo_sql(con_imei) + "','SI',now(),now());";
                sel += "insert into magazzino(codice) values('" + testo_sql(codart.Replace("'", "")) + "')";

                MySqlCommand command = new MySqlCommand(sel, conn);
                // The two inserts run as one batch, so n is their combined affected-row count,
                // normally 2, and it is also the return value.
                n = command.ExecuteNonQuery();
                if(n!=0)
                    local = true;
                command.Dispose();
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
            // Only after a successful master insert is the identical SQL text replayed to each
            // active shop other than idcentro. If no shop list was given, both lists are loaded
            // with the same DB_Utility call, so they hold the same shops.
            if (local)
            {
                if ((this.elenco_negozi == null) || (this.elenco_negozi_tutti == null))
                {
                    DB_Utility dbutil = new DB_Utility(ip_server, null);
                    this.elenco_negozi = dbutil.dammi_elenco_negozi_ByRagsoc("", null);
                    this.elenco_negozi_tutti = dbutil.dammi_elenco_negozi_ByRagsoc("", null);
                }
                for (int i = 0; i < elenco_negozi.Rows.Count; i++)
                {
                    string idc = elenco_negozi.Rows[i]["numcodice"].ToString();
                    if (!idc.Equals(idcentro))
                    {
                        // Each target shop gets its own daticentri loaded by shop code, and
                        // scriviSqlInLocale runs the batch in that shop's database.
                        daticentri dt = new daticentri(elenco_negozi);
                        dt.caricaMagazzinoPercodice(idc);
                        DB_Utility dbb = new DB_Utility(ip_server, elenco_negozi_tutti);
                        dbb.scriviSqlInLocale(sel, dt);
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// A null value becomes an empty string, and MySqlHelper.EscapeString then escapes quotes
        /// and backslashes so the value can sit inside single-quoted SQL.
        /// </summary>
        private static string testo_sql(string valore)
        {
            return MySqlHelper.EscapeString(valore ?? "");
        }

        /// <summary>
        /// Checks a price formula by evaluating it. Commas are turned into dots first, so "1,2*C"
        /// is read as 1.2*C.
        /// </summary>
        public bool espressione_corretta(string espressione)
        {
            espressione = espressione.Replace(",", ".");

            bool corretto = false;
            Parser pr = new Parser();
            // The parser's predefined constants are removed, so only the five names added below
            // are accepted as identifiers. Each name gets the same fixed value only so that
            // evaluation can produce a number.
            pr.Grammar.NamedConstants.RemoveRange(0, pr.Grammar.NamedConstants.Count);
            pr.Grammar.AddNamedConstant("CN", 25.19);
            pr.Grammar.AddNamedConstant("C", 25.19);
            pr.Grammar.AddNamedConstant("P", 25.19);
            pr.Grammar.AddNamedConstant("S", 25.19);
            pr.Grammar.AddNamedConstant("A", 25.19);
            try
            {
                ParsingResult r = pr.Parse(espressione);
                var res = pr.Evaluate(espressione);
                // Parsing alone accepts a formula like "C/0", but evaluating it divides by zero
                // and gives infinity, so the formula is rejected. NaN results are rejected as
                // well.
                if (double.IsInfinity(res) || double.IsNaN(res) || double.IsNegativeInfinity(res) || double.IsPositiveInfinity(res))
                    corretto = false;
                else
                    corretto = true;
            }
            catch (ParserException pe)
            {
                corretto = false;
            }
            return corretto;
        }

        /// <summary>
        /// Deletes articles that no shop has ever moved, on the master and then on every shop, and
        /// records each step in a fixed log file that is overwritten on every run. Articles flagged
        /// jit, target or artservizio are never selected.
        /// </summary>
        public void cancella_articoli_superflui()
        {
            StreamWriter wr = new StreamWriter("C:\\mirasolutions\\gestmobile\\logdeletearticoli.txt");
            try
            {
                IO_ZALROVIA io_ZALROVIA = new IO_ZALROVIA();
                MySqlConnection conn = new Connessione().connect_master(ip_server);
                MySqlCommand command_mastert = conn.CreateCommand();
                string select = "select codice from articolo where jit='NO' and target=0 and  artservizio=0 and codice not in ";

                // Adds one NOT IN clause per shop schema. With two shops the tail reads "not in
                // (select distinct codice from db1.dettagli_carscar) and codice not in (select
                // distinct codice from db2.dettagli_carscar)".
                for (int y = 0; y < elenco_negozi_tutti.Rows.Count; y++)
                {
                    DataRow dr = elenco_negozi_tutti.Rows[y];
                    String nome_db = dr["nomedb"]?.ToString() ?? "";
                    if (y > 0)
                        select += " and codice not in ";
                    select += " (select distinct codice from " + nome_db + ".dettagli_carscar)";
                }

                MySqlDataAdapter adapter = new MySqlDataAdapter(select, conn);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                List<string> query_dalete = new List<string>();
                // Each code is logged, deleted from the master at once, and queued as a statement
                // so the same deletes can be replayed per shop. Quotes in the code are doubled
                // inside the literal.
                foreach (DataRow dd in dt.Rows)
                {
                    String codiceart = dd["codice"]?.ToString() ?? "";
                    wr.WriteLine("delete from articolo where codice='" + codiceart.Replace("'", "''") + "'");
                    query_dalete.Add("delete from articolo where codice='" + codiceart.Replace("'", "''") + "'");

                    command_mastert.CommandText = "delete from articolo where codice='" + codiceart.Replace("'", "''") + "'";
                    command_mastert.ExecuteNonQuery();
                }
                // The batch id is the time of day on a 12-hour clock, so 14:05:09 gives "020509".
                string iddoc = DateTime.Now.ToString("hhmmss");
                for (int i = 0; i < elenco_negozi_tutti.Rows.Count; i++)
                {
                    string risposta = "";
                    DataRow dr = elenco_negozi_tutti.Rows[i];
                    string nome_db = dr["nomedb"]?.ToString() ?? "";
                    string aperto = dr["aperto"]?.ToString() ?? "";
                    string ipr = dr["ip"]?.ToString() ?? "";
                    // Each shop schema is reached on the master host by its nomedb, and every
                    // queued delete runs there whatever the shop's aperto state.
                    MySqlConnection connessione_magazzino = new Connessione().connect_shop(ip_server, nome_db);
                    MySqlCommand command_magazzino = connessione_magazzino.CreateCommand();

                    foreach (string query in query_dalete)
                    {
                        command_magazzino.CommandText = query;
                        command_magazzino.ExecuteNonQuery();
                    }
                    if (query_dalete.Count > 0)
                    {
                        if (aperto == "SI" && ipr != "")
                        {
                            // Open shops with an ip also get the deletes sent remotely. When the
                            // local test file exists, sending is skipped and the reply counts as
                            // "OK".
                            if (!System.IO.File.Exists("C:\\mirasolutions\\zalrovia\\test_file.txt"))
                                risposta = io_ZALROVIA.server_send_sqlcodif("$DELETEARTICOLI;" + iddoc + "$", "LISTINO", iddoc??"", query_dalete.Count, query_dalete.ToArray(), ipr);
                            else
                                risposta = "OK";
                            wr.WriteLine("MAGAZZINO " + nome_db + " RISPOSTA=" + risposta);

                        }
                        // Any reply other than "false" is recorded in the master `sql` table with
                        // the batch id and the reply. A "false" reply is only logged as an error.
                        // Closed shops, and shops without an ip, get neither.
                        if (risposta.Equals("false") == false && aperto.Equals("SI") && ipr.Equals("") == false)
                        {
                            command_mastert.CommandText = "insert into `sql`(`sql`,ip) values('$DELETEARTICOLI;" + iddoc + ";[" + risposta + "]$','" + ipr + "')";
                            command_mastert.ExecuteNonQuery();
                        }
                        else if (aperto.Equals("SI") && ipr.Equals("") == false)
                            wr.WriteLine("ERRORE " + ipr + " " + risposta);
                    }
                }
                wr.WriteLine("TERMINO AGGIORNAMENTO");
            }
            catch (Exception ex)
            {
                // The message is logged before rethrowing.
                wr.WriteLine("ECCEZIONE " + ex.Message);
                throw ex;
            }
            wr.Close();
        }

        /// <summary>
        /// Returns the qta and qta_old columns of inventario_tmp for one code in the given shop.
        /// The table is empty when the code has no pending inventory row. The parameter hides the
        /// field of the same name.
        /// </summary>
        public DataTable dammi_infoQta_inventario_art(string codart, daticentri obj_magazzino)
        {
            DataTable dt = new DataTable();
            string sel = "";
            try
            {
                MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                MySqlCommand command = conn.CreateCommand();
                sel = "select qta,qta_old from inventario_tmp where codice=@codice";
                MySqlDataAdapter ad = new MySqlDataAdapter(sel, conn);
                ad.SelectCommand.Parameters.AddWithValue("@codice", codart);
                ad.Fill(dt);
                conn.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;

            }
            return dt;
        }
        /// <summary>
        /// Returns the IMEIs listed in imei_vecchi for one code in the given shop. The table is
        /// empty when there are none.
        /// </summary>
        public DataTable dammi_elenco_imei_vecchi(string codart, daticentri obj_magazzino)
        {
            DataTable dt = new DataTable();
            string sel = "";
            try
            {
                MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                MySqlCommand command = conn.CreateCommand();
                sel = "select imei from imei_vecchi where codice=@codice";
                MySqlDataAdapter ad = new MySqlDataAdapter(sel, conn);
                ad.SelectCommand.Parameters.AddWithValue("@codice", codart);
                ad.Fill(dt);
                conn.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;

            }
            return dt;
        }

        /// <summary>
        /// Reprices outgoing transfer lines in the given shop using the purchase cost that applied
        /// on the movement date. It then copies that cost to the matching incoming line in the
        /// receiving shop's schema.
        /// </summary>
        public void aggiorna_costi_trasferimenti_uscita(daticentri obj_magazzino, string data_partenza)
        {
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi_tutti);
            MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            MySqlCommand command = conn.CreateCommand();
            // Reads unload documents (tipo_movimenti.scarico '+') with causale TRA from a fixed
            // starting document date, oldest movement first. datamov is datadoc rendered as
            // yyyyMMdd text, to be compared with data_movimento.
            string select = "select c.mag_da,c.mag_a,c.id,c.idcentro,c.data_movimento,d.codice,d.qta,d.costo_ultimo,d.prezzo,\"\"+date_format(datadoc,'%Y%m%d') as datamov from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine)";
            select+=" and (c.idcentro=d.idcentro) where c.causale='TRA' and c.datadoc>=20180101 and c.documento in (select codice from tipo_movimenti where scarico='+') order by data_movimento asc";
            DataTable dt = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter(select, conn);
            adapter.Fill(dt);
            foreach (DataRow dr in dt.Rows)
            {
                string codart = dr["codice"]?.ToString() ?? "";
                string data_mov = dr["datamov"]?.ToString() ?? "";
                int iddoc = Convert.ToInt32(dr["id"]?.ToString() ?? "");
                string idcentro = dr["idcentro"]?.ToString() ?? "";
                string ML = dr["mag_a"]?.ToString() ?? "";
                // Finds the latest BF or FF line for the article at or before the transfer date,
                // net of the order discount. limit 1 with descending order keeps only that newest
                // row.
                select = "select (costo_ultimo-scontov_ordine) as costo_ultimo from carscar as c join dettagli_carscar as d on (c.id=d.CodiceOrdine) and";
                select += " (c.idcentro=d.idcentro) where (c.documento='BF' or c.Documento='FF') and data_movimento<=" + data_mov + " and codice='" + codart.Replace("'", "''") + "' order by data_movimento desc limit 1";
                command.CommandText = select;
                decimal costo_ultimo = 0;
                MySqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    costo_ultimo = Convert.IsDBNull(reader["costo_ultimo"]) ? 0 : Convert.ToDecimal(reader["costo_ultimo"]);
                }
                reader.Close();
                // A zero or missing cost leaves the transfer line unchanged.
                if (costo_ultimo > 0)
                {
                    string update = "update dettagli_Carscar set prezzo=" + costo_ultimo.ToString().Replace(",", ".") + ",costo_ultimo=" + costo_ultimo.ToString().Replace(",", ".") + " where codice='" + codart.Replace("'", "''") + "' and codiceordine=" + iddoc.ToString() + " and idcentro=" + idcentro;
                    command.CommandText = update;
                    command.ExecuteNonQuery();
                    // The receiving shop is found by matching the transfer's mag_a against
                    // nomecentro among the active shops.
                    DataRow[] drr = this.elenco_negozi.Select("nomecentro='" + ML.Replace("'", "''") + "'");
                    if (drr.Length > 0)
                    {
                        iddoc++;
                        string nomedb = drr[0]["nomedb"]?.ToString() ?? "";
                        update = "update " + nomedb + ".dettagli_Carscar set costo_ultimo=" + costo_ultimo.ToString().Replace(",", ".") + " where codice='" + codart.Replace("'", "''") + "' and codiceordine=" + iddoc.ToString() + " and idcentro=" + idcentro;
                        command.CommandText = update;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Pushes the net cost of each order (OF) line into the shop document lines that
        /// documenti_ordini links to that order through iddocmaster and idmaster. A non-empty
        /// data_partenza limits this to orders moved on or after that date.
        /// </summary>
        public void aggiorna_costi_docassociati_adordini(daticentri obj_magazzino, string data_partenza)
        {
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi_tutti);
            MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            string select = "select (costo_ultimo-scontov_ordine) as costo_ultimo,c.id,c.idcentro,d.codice from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where documento='OF' ";
            if (!data_partenza.Equals(""))
                select+= " and data_movimento>="+Convert.ToDateTime(data_partenza).ToString("yyyyMMdd");
            select+= " order by data_movimento ASC";
            MySqlDataAdapter ad = new MySqlDataAdapter(select, conn);
            DataTable dt = new DataTable();
            ad.Fill(dt);
            MySqlCommand command = conn.CreateCommand();
            foreach (DataRow dr in dt.Rows)
            {
                string codart = dr["codice"].ToString();
                string iddoc = dr["id"].ToString();
                string idcentro = dr["idcentro"].ToString();
                // The cost is taken from the DataRow as text and commas become dots, so a decimal
                // shown as 3,75 is written as 3.75.
                string costo = dr["costo_ultimo"].ToString();
                string update = "update dettagli_carscar as d join documenti_ordini as dor on d.codiceordine=dor.IDDocCentro and d.idCentro=dor.idCentro set costo_ultimo=" + costo.Replace(",", ".") + " where codice='" + codart.Replace("'", "''") + "' and iddocmaster=" + iddoc + " and idmaster=" + idcentro;
                command.CommandText = update;
                command.ExecuteNonQuery();
            }
            conn.Close();
        }
        /// <summary>
        /// Returns the net cost (costo_ultimo minus scontov_ordine) of the article's most recent
        /// load line, by datadoc, up to the date in al. An empty al means no date limit.
        /// </summary>
        public decimal dammi_costoultimo_articolo_alladata(daticentri obj_magazzino, string codice, string al)
        {
            MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            MySqlCommand command = conn.CreateCommand();
            decimal costo = 0;
            string select = "select (costo_ultimo-scontov_ordine) as costo_ultimo from dettagli_carscar as d join carscar as c on (d.codiceordine,d.idcentro)=(c.id,c.idcentro) where codice=@codice ";
            if (!al.Equals(""))
                select += " and data_movimento<='" + Convert.ToDateTime(al).ToString("yyyyMMdd") + "'";

            select += " and (d.CodiceOrdine,d.idCentro) in";
            select += "  (select id,idcentro from carscar where  documento in (select codice from tipo_movimenti where carico='+')) ORDER BY datadoc asc";
            command.CommandText = select;
            command.Parameters.AddWithValue("@codice", codice);
            MySqlDataReader reader = command.ExecuteReader();
            // Every row overwrites costo, so the result is the last row in ascending datadoc
            // order, even when that row's cost is zero. A null cost counts as 0, and 0 is returned
            // when there are no rows.
            while (reader.Read())
            {
                costo = Convert.IsDBNull(reader["costo_ultimo"]) ? 0 : Convert.ToDecimal(reader["costo_ultimo"]);
            }
            reader.Close();
            conn.Close();
            reader.Close();
            return costo;
        }
        /// <summary>
        /// Recomputes costoultimo for articles in one shop, writes it to the shop's articolo table,
        /// and queues the same update to the master for the shop's remote ip through scriviInSql.
        /// </summary>
        public void ricalcolo_costi_ultimi(daticentri obj_magazzino, bool includi_trasferimenti, string data_ricalcolo)
        {
            DB_Utility dbu = new DB_Utility(ip_server,elenco_negozi_tutti);
            MySqlConnection conn_master = new Connessione().connect_master(ip_server);
            DataTable articoli = new DataTable();
            MySqlConnection connessione_magazzino = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            MySqlCommand command_magazzino = connessione_magazzino.CreateCommand();
            // First step: load lines that have no cost and belong to documents linked in
            // documenti_ordini get their prezzo copied into costo_ultimo. Transfer documents are
            // left out unless includi_trasferimenti is true.
            string command = "update dettagli_carscar set costo_ultimo=prezzo where costo_ultimo=0 and (CodiceOrdine,idCentro) in (select id,idcentro from carscar where documento in ";
            command += " (select codice from tipo_movimenti where carico='+') ";
            if (includi_trasferimenti == false)
                command += " and causale<>'TRA'";
            command += "  ) and (CodiceOrdine,idCentro) in (select iddoccentro,idcentro from documenti_ordini)";
            command_magazzino.CommandText = command;
            command_magazzino.ExecuteNonQuery();
            // Candidate articles are every non-target, non-jit code. When a date is given, only
            // those with a document line dated on or after it are taken.
            string select = "select distinct codice from articolo where target=0 and jit='NO'";
            if (!data_ricalcolo.Equals(""))
            {
                select = "select distinct a.codice from articolo as a join (select distinct d.codice from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.datadoc>=" + Convert.ToDateTime(data_ricalcolo).ToString("yyyyMMdd") + " ) as c on a.codice=c.codice where target=0 and jit='NO'";
            }
            MySqlDataAdapter ada = new MySqlDataAdapter(select, connessione_magazzino);
            ada.Fill(articoli);
            foreach (DataRow dr in articoli.Rows)
            {
                string cod = dr["codice"].ToString();
                // Codes containing a single quote are skipped entirely.
                if (cod.Contains("'") == false)
                {
                    try
                    {
                        decimal costo = 0;
                        // With transfers included, every load line of the article counts, ordered
                        // by data_movimento. Otherwise only central loads (idCentro 0) count, plus
                        // shop documents linked to orders that are not OF transfers, ordered by
                        // datadoc.
                        if (includi_trasferimenti)
                        {
                            select = "select c.*,costo_ultimo from dettagli_carscar as d join carscar as c on (d.codiceordine,d.idcentro)=(c.id,c.idcentro) where codice='" + cod.Replace("'", "''") + "'  and ";
                            select += " c.documento in (select codice from tipo_movimenti where carico='+') ";
                            if (!data_ricalcolo.Equals(""))
                                select += " and datadoc>=" + Convert.ToDateTime(data_ricalcolo).ToString("yyyyMMdd");
                            select += " ORDER BY data_movimento asc";
                        }
                        else
                        {
                            select = "select costo_ultimo from dettagli_carscar as d join carscar as c on (d.codiceordine,d.idcentro)=(c.id,c.idcentro) where codice='" + cod.Replace("'", "''") + "' and (d.CodiceOrdine,d.idCentro) in";
                            select += " (select id,idcentro from carscar where (idCentro=0 and documento in (select codice from tipo_movimenti where carico='+')) ";
                            select += " or (id,idCentro) in (select iddoccentro,idcentro from documenti_ordini where (IDDocMaster,idMaster) ";
                            select += "not in (select id,idcentro from carscar where documento='OF' and causale='TRA')";
                            select += ")) ORDER BY datadoc asc";
                        }
                        command_magazzino.CommandText = select;
                        MySqlDataReader reader = command_magazzino.ExecuteReader();
                        while (reader.Read())
                        {
                            decimal costo_ultimo = Convert.IsDBNull(reader["costo_ultimo"]) ? 0 : Convert.ToDecimal(reader["costo_ultimo"]);
                            // Only positive costs replace the running value, so the last positive
                            // row wins. Rows 10, 0, 12 give 12, and rows 10, 0 give 10.
                            if (costo_ultimo > 0)
                                costo = costo_ultimo;
                        }
                        reader.Close();
                        if (costo > 0)
                        {
                            // A positive cost is written to the shop articolo and queued for the
                            // master. The same value is then written to the articolo table of the
                            // other schema named in the query.
                            string query = "update articolo set costoultimo=" + costo.ToString().Replace(",", ".") + " where codice='" + cod.Replace("'", "''") + "'";
                            command_magazzino.CommandText = query;
                            command_magazzino.ExecuteNonQuery();
                            dbu.scriviInSql(query, conn_master, obj_magazzino.ip_remoto);
                            query = "update npuntocassa.articolo set costoultimo=" + costo.ToString().Replace(",", ".") + " where codice='" + cod.Replace("'", "''") + "'";
                            command_magazzino.CommandText = query;
                            command_magazzino.ExecuteNonQuery();
                        }
                        else
                        {
                            // With no positive cost, the costoultimo of that other schema's
                            // articolo is read (0 if there is no row) and written back to the shop
                            // articolo and queued.
                            select = "select costoultimo from npuntocassa.articolo where codice='" + cod.Replace("'", "''") + "'";
                            command_magazzino.CommandText = select;
                            reader = command_magazzino.ExecuteReader();
                            while (reader.Read())
                            {
                                costo = Convert.IsDBNull(reader["costoultimo"]) ? 0 : Convert.ToDecimal(reader["costoultimo"]);
                            }
                            reader.Close();
                            string query = "update articolo set costoultimo=" + costo.ToString().Replace(",", ".") + " where codice='" + cod.Replace("'", "''") + "'";
                            command_magazzino.CommandText = query;
                            command_magazzino.ExecuteNonQuery();
                            dbu.scriviInSql(query, conn_master, obj_magazzino.ip_remoto);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            connessione_magazzino.Close();
            conn_master.Close();
        }
        /// <summary>
        /// For each supplier whose anagrafica tipo contains "forni", returns this article's lines
        /// from that supplier's latest load document (tipo 'C', valcarico '+'). Each line carries
        /// the net cost, and suppliers are listed newest first. Uses the obj_magazzino field rather
        /// than a parameter.
        /// </summary>
        public DataTable dammi_fornitori_articolo(string codice)
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                string select = "select pi,ragionesociale,datadoc,documento,numerodoc,qta,costo_ultimo-scontov_ordine as costo from ";
                select += " (select c.data_movimento,c.pi,c.id,idcentro,datadoc,ragionesociale,documento,numerodoc from carscar as c left join anagrafica as a on c.pi=a.pi where documento in (select distinct codice from tipo_movimenti where tipo='C' and valcarico='+') ";
                select += " and a.tipo like '%forni%' ) as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where (pi,data_movimento) in ";
                // The subquery picks each supplier's most recent data_movimento for this code. If
                // two lines share that moment, both are returned.
                select +=" (select pi,max(data_movimento) from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where documento in (select distinct codice from tipo_movimenti where tipo='C' and valcarico='+') and d.codice=@codice GROUP BY pi) ";
                select += " and d.codice=@codice order by data_movimento desc ";
                MySqlDataAdapter ad = new MySqlDataAdapter(select, conn);
                ad.SelectCommand.Parameters.AddWithValue("@codice", codice);
                ad.Fill(dt);
                conn.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            return dt;
        }

        

    }
}
