using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using System.Linq;

namespace AlraLix
{
    /// <summary>
    /// Apart from the three constructor arguments and dict_pulsanti, instances keep no state. Each
    /// call opens and closes its own connection, so calls need no particular order except inside
    /// the layout copy flow. Most writers and table loaders log to standard error where shown and
    /// rethrow. The dammi_ and get_ readers instead return whatever their result holds when an
    /// error stops them.
    /// </summary>
    public class configurazioni
    {
        /// <summary>
        /// Server address handed to connect_master in every method and to each puntiVendita and
        /// DB_Utility built here. Only the constructor sets it.
        /// </summary>
        string ip_server = "";
        /// <summary>
        /// Only passed on to puntiVendita in crea_oggetto_pagamento. No query in this class reads
        /// it directly.
        /// </summary>
        private DataTable elenco_negozi = null;
        /// <summary>
        /// Given to every DB_Utility created here, so each statement passed to scriviSqlInLocale is
        /// handled with this list and not with elenco_negozi.
        /// </summary>
        private DataTable elenco_negozi_tutti = null;
        

        /// <summary>
        /// Maps numeric button ids to image or button names and is filled once by the constructor.
        /// It is searched by key and by value in the two lookups below. Some names sit under two
        /// keys (the entries for 1 and 50 share one, as do 108 and 109), so a search by name cannot
        /// tell those keys apart.
        /// </summary>
        public IDictionary<int, string> dict_pulsanti = new Dictionary<int, String>();
        /// <summary>
        /// Stores the three arguments without any check and fills dict_pulsanti. Dictionary.Add
        /// throws on a repeated key, so a new entry needs a key that is not used below. Repeated
        /// values are accepted.
        /// </summary>
        public configurazioni(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
            dict_pulsanti.Add(1, "tasto_MIRA");
            dict_pulsanti.Add(2, "tasto_GALROTRO_a");
            dict_pulsanti.Add(3, "tasto_GALROTRO_b");
            dict_pulsanti.Add(4, "tasto_WIND_a");
            dict_pulsanti.Add(5, "tasto_WIND_b");
            dict_pulsanti.Add(6, "tasto_TIM_a");
            dict_pulsanti.Add(7, "tasto_TIM_b");
            dict_pulsanti.Add(8, "tasto_FASTWEB_a");
            dict_pulsanti.Add(9, "tasto_FASTWEB_b");
            dict_pulsanti.Add(10, "tasto_TRE_a");
            dict_pulsanti.Add(11, "tasto_TRE_b");
            dict_pulsanti.Add(12, "tasto_INFOSTRADA_a");
            dict_pulsanti.Add(13, "tasto_INFOSTRADA_b");
            dict_pulsanti.Add(14, "tasto_HO_a");
            dict_pulsanti.Add(15, "tasto_HO_b");
            dict_pulsanti.Add(16, "tasto_ILIAD_a");
            dict_pulsanti.Add(17, "tasto_ILIAD_b");
            dict_pulsanti.Add(18, "tasto_KENA_a");
            dict_pulsanti.Add(19, "tasto_KENA_b");
            dict_pulsanti.Add(20, "tasto_PAYSTORE_a");
            dict_pulsanti.Add(21, "tasto_PAYSTORE_b");
            dict_pulsanti.Add(22, "tasto_very");

            // The keys jump from 22 to 50, then run 101 to 135, then 200. An id in one of the
            // gaps, such as 30, is not in the map, and get_nomeimmagine_daid returns null for it.
            dict_pulsanti.Add(50, "tasto_MIRA");
            dict_pulsanti.Add(101, "H3G10");
            dict_pulsanti.Add(102, "H3G20");
            dict_pulsanti.Add(103, "H3G30");
            dict_pulsanti.Add(104, "H3G50");
            dict_pulsanti.Add(105, "H3GRICARICHE");
            dict_pulsanti.Add(106, "PAYSTORE");
            dict_pulsanti.Add(107, "PAYSTORERICARICHE");
            dict_pulsanti.Add(108, "TIM10");
            dict_pulsanti.Add(109, "TIM10");
            dict_pulsanti.Add(110, "TIM2");
            dict_pulsanti.Add(111, "TIM20");
            dict_pulsanti.Add(112, "TIM30");
            dict_pulsanti.Add(113, "TIM5");
            dict_pulsanti.Add(114, "TIM50");
            dict_pulsanti.Add(115, "TIMRICARICHE");
            dict_pulsanti.Add(116, "VELOCE");
            dict_pulsanti.Add(117, "VELOCEASSISTENZA");
            dict_pulsanti.Add(118, "VELOCEPAGAMENTI");
            dict_pulsanti.Add(119, "VELOCEPOSTALI");
            dict_pulsanti.Add(120, "VELOCERICARICHE");
            dict_pulsanti.Add(121, "VELOCESPEDIZIONI");
            dict_pulsanti.Add(122, "Galrotro10");
            dict_pulsanti.Add(123, "Galrotro100");
            dict_pulsanti.Add(124, "Galrotro20");
            dict_pulsanti.Add(125, "Galrotro30");
            dict_pulsanti.Add(126, "Galrotro5");
            dict_pulsanti.Add(127, "Galrotro50");
            dict_pulsanti.Add(128, "GalrotroRicariche");
            dict_pulsanti.Add(129, "Wind10");
            dict_pulsanti.Add(130, "Wind15");
            dict_pulsanti.Add(131, "Wind25");
            dict_pulsanti.Add(132, "Wind5");
            dict_pulsanti.Add(133, "Wind50");
            dict_pulsanti.Add(134, "WindRicariche");
            dict_pulsanti.Add(135, "VeryRicariche");
            dict_pulsanti.Add(200, "nologopulsante");
        }

        /// <summary>
        /// Escapes a value with MySqlHelper.EscapeString for use inside the single-quoted literals
        /// that every caller puts around it. A null argument becomes an empty string, so a null
        /// text is written as '' and not as NULL. Integer arguments in this class are appended with
        /// ToString and do not go through here.
        /// </summary>
        private static String sql_esc(String valore)
        {
            if (valore == null) return "";
            return MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// Scans dict_pulsanti for the first entry whose value equals the name, case-sensitively.
        /// If nothing matches, FirstOrDefault yields a default pair whose Key is 0, so the result
        /// is 0. For a name stored under two keys, the key returned is the one the dictionary
        /// enumerates first.
        /// </summary>
        public int get_idpulsante_danomeimmagine(string nome_immagine)
        {
            var key = dict_pulsanti.FirstOrDefault(x => x.Value == nome_immagine).Key;
            return Convert.ToInt32(key);
        }
        /// <summary>
        /// Finds the entry with that key by a linear scan rather than the indexer, so an absent id
        /// does not throw. The default pair's Value is null, so ids such as 23 or 150 return null.
        /// </summary>
        public String get_nomeimmagine_daid(int id)
        {
            var key = dict_pulsanti.FirstOrDefault(x => x.Key == id).Value;
            return key;
        }


        /// <summary>
        /// Reads each stored mapping joined with its enabled target and returns the columns web,
        /// interno and id_tipologia_target. Any exception is caught and ignored, so a failed
        /// connection or query gives an empty table, or a partly filled one if Fill stopped
        /// partway.
        /// </summary>
        public DataTable dammi_salvadanai_abilitati_targetweb()
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
                // Inner join: a mapping whose id_targetabilitato has no row in
                // tabella_targetweb_abilitati is left out of the result.
                String sql = "select t1.salvadanaio_web as web,t1.salvadanaio_interno as interno,t2.id_tipologia_target from tabella_targetweb_associazionesalvadanai as t1 join tabella_targetweb_abilitati as t2 on t1.id_targetabilitato=t2.id" ;
                
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
            }
            catch (Exception e) { }
            return dt;
        }
        /// <summary>
        /// Returns every column of tabella_targetweb_variantiabilitate, plus the variant's tipo and
        /// the fte of the matching daticentri row. Both joins are inner, so a row is dropped when
        /// its variante has no match or its pdv has no equal numcodice. An error gives an empty or
        /// partial table, as in the method above.
        /// </summary>
        public DataTable dammi_varianti_abilitati_targetweb()
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
                String sql = "select t.*,d.fte from (select t1.*,t2.tipo from tabella_targetweb_variantiabilitate as t1 join tabella_targetweb_varianti as t2 on t1.variante=t2.id) as t join daticentri as d on t.pdv=d.numcodice";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
            }
            catch (Exception e) {}
            return dt;
        }
        /// <summary>
        /// Lists each distinct id_tipologia_target as a string, in the order the server returns
        /// them. On any error the list built so far is returned, which may be empty.
        /// </summary>
        public List<String> dammi_targetweb_abilitati()
        {
            List<String> lista_target = new List<string>();
            try
            {
                MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
                String sql = "select distinct id_tipologia_target from tabella_targetweb_abilitati";
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                MySqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // Appending "" turns the column value into text. A NULL arrives as DBNull,
                    // whose string form is empty, so it is listed as "".
                    lista_target.Add(rdr["id_tipologia_target"] + ""); 
                }
                rdr.Close();
                conn.Close();
                
                    
            }
            catch (Exception e) { }
            return lista_target;
        }


        /// <summary>
        /// Loads tabella_iva into a new table of text columns. A null obj_mag reads the master.
        /// Otherwise it reads the database at obj_mag.ip named obj_mag.nomedb, so one method can
        /// show either side. Errors are rethrown after the finally block has closed the connection.
        /// </summary>
        public DataTable carica_aliquote_iva(daticentri obj_mag)
        {
            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                // Columns added without a type are strings. The numeric flags visibile and usato
                // are stored below as the labels SI and NO.
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("aliquota");
                dt_res.Columns.Add("visibile");
                dt_res.Columns.Add("dicitura");
                dt_res.Columns.Add("natura");
                dt_res.Columns.Add("reparto");
                dt_res.Columns.Add("usato");
                
                if(obj_mag==null)
                    myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                else
                    myConnection = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);

                String sql = "select * from tabella_iva";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["codice"]);
                    dr["aliquota"] = Convert.ToString(myReader["aliquota"]);
                    dr["dicitura"] = Convert.ToString(myReader["dicitura"]);
                    dr["natura"] = Convert.ToString(myReader["natura"]);
                    // Convert.ToInt32 throws on NULL, so one row with a NULL visibile or usato
                    // aborts the whole load. Zero gives "NO" and any other number gives "SI"; for
                    // example, both 1 and 2 give "SI".
                    int isvisible = Convert.ToInt32(myReader["visibile"]);
                    if (isvisible == 0) dr["visibile"] = "NO"; else dr["visibile"] = "SI";
                    int isUsd = Convert.ToInt32(myReader["usato"]);
                    if (isUsd == 0) dr["usato"] = "NO"; else dr["usato"] = "SI";

                    dr["reparto"] = Convert.ToString(myReader["reparto"]);
                    
                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }

        /// <summary>
        /// Copies id and icona_pulsante of every config_img row on the master into text columns, in
        /// the order the server returns them. carica_elementi_grafica joins the same table to
        /// attach each button's icon.
        /// </summary>
        public DataTable carica_icone()
        {
            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("id");
                dt_res.Columns.Add("icona_pulsante");
                
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                
                String sql = "select * from config_img";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["id"] = Convert.ToString(myReader["id"]);
                    dr["icona_pulsante"] = Convert.ToString(myReader["icona_pulsante"]);

                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// Updates the tabella_iva row whose codice equals codice_orig. natura, aliquota and
        /// dicitura are written as quoted text; visibile and usato are written as bare integers. If
        /// at least one row is reported affected, the same text goes to scriviSqlInLocale, so it is
        /// keyed by the same codice there. Returns the affected count: 0 means no row had that code
        /// and nothing is passed on.
        /// </summary>
        public int update_aliquote_iva(String codice_nuovo,String codice_orig,String aliquota,int visibile, String dicitura,string natura, int usato)
        {
            
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "update tabella_iva set "+
                        "natura='"+sql_esc(natura)+"',"+
                        "aliquota='" + sql_esc(aliquota) + "'," +
                        "visibile=" + visibile.ToString() + "," +
                        "dicitura='" + sql_esc(dicitura) + "'," +
                        "usato=" + usato.ToString()+

                        " where codice='" + sql_esc(codice_orig) + "'";
                
                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op=comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    // This runs while the master connection is still open and after the master
                    // update has executed. An exception thrown here is caught below, logged and
                    // rethrown like a database error.
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }


        /// <summary>
        /// Inserts one tabella_iva row with a caller-chosen codice. It makes no duplicate check of
        /// its own; codiceIvaEsistente answers that question. When a row was inserted, the insert
        /// text is passed on unchanged, because the key comes from the caller and needs no id from
        /// the master.
        /// </summary>
        public int inserimento_aliquote_iva(String codice, String aliquota, int visibile, String dicitura,string natura, int usato)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_iva(natura,codice,aliquota,visibile,dicitura,usato) " +
                        "values " +
                        "('"+sql_esc(natura)+"','"+ sql_esc(codice) + "','" + sql_esc(aliquota) + "'," + visibile.ToString() + ",'" + sql_esc(dicitura) + "'," + usato.ToString() + ")";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op != 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }


        /// <summary>
        /// Returns true when tabella_iva has at least one row with exactly that codice. This is
        /// decided by HasRows, without reading any value. A null codice is escaped to '', so it
        /// tests for an empty code.
        /// </summary>
        public Boolean codiceIvaEsistente(String codice)
        {
            Boolean esistente = false;
            MySqlConnection myConnection = null;
            DataTable dt_res = new DataTable();
            String sql = "";
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select * from tabella_iva where codice='" + sql_esc(codice) + "'";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    myReader.Read();
                    
                    DataRow dr = dt_res.NewRow();
                    esistente = true;
                }
                else
                {
                    esistente = false;
                }
                myReader.Close();
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return esistente;
        }

        /// <summary>
        /// Loads tabella_pagamenti ordered by pagamento and adds the default account's description
        /// as conto. The left join keeps payments that have no matching account; their conto is
        /// DBNull, which Convert.ToString turns into "". visibile_pdv is copied as text, and
        /// crea_oggetto_pagamento relies on a visible type reading exactly "1".
        /// </summary>
        public DataTable carica_pagamenti()
        {
            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("pagamento");
                dt_res.Columns.Add("salda_documento");
                dt_res.Columns.Add("visibile_pdv");
                dt_res.Columns.Add("tipo");
                dt_res.Columns.Add("id_conto_predefinito");
                dt_res.Columns.Add("conto");
                dt_res.Columns.Add("note");
                dt_res.Columns.Add("codice_pag_fe");
                dt_res.Columns.Add("desc_codice_pag_fe");

                    myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select a.*,b.descrizione as conto from tabella_pagamenti as a left join tabella_conti as b on a.id_conto_predefinito=b.id order by pagamento asc";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["codice"]);
                    dr["pagamento"] = Convert.ToString(myReader["pagamento"]);
                    dr["salda_documento"] = Convert.ToString(myReader["salda_documento"]);
                    dr["tipo"] = Convert.ToString(myReader["tipo"]);
                    dr["id_conto_predefinito"] = Convert.ToString(myReader["id_conto_predefinito"]);
                    dr["conto"] = Convert.ToString(myReader["conto"]);
                    dr["note"] = Convert.ToString(myReader["note"]);
                    dr["visibile_pdv"] = Convert.ToString(myReader["visibile_pdv"]);
                    dr["codice_pag_fe"] = Convert.ToString(myReader["codice_pag_fe"]);
                    dr["desc_codice_pag_fe"] = Convert.ToString(myReader["desc_codice_pag_fe"]);

                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// Inserts a payment type with a caller-chosen codice. Every value is written as a quoted
        /// literal, numbers included, and the flag visibile_pdv becomes '1' or '0'. The text is
        /// passed on unchanged when a row was inserted.
        /// </summary>
        public int inserimento_pagamento_(String codice, String titolo, int salda_documento,String tipo, String id_conto_predefinito, String note, Boolean visibile_pdv, String cod_pag_fe, String descr_cod_pag_fe)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                // An empty account id becomes "0", so a payment without a default account is
                // stored with 0 rather than an empty string. A null does not match this test and
                // reaches the SQL as '' through sql_esc.
                if (id_conto_predefinito == "") id_conto_predefinito = "0";
                String check = "";
                if (visibile_pdv)
                    check = "1";
                else check = "0";
                sql = "insert into tabella_pagamenti(codice,pagamento,salda_documento,tipo,id_conto_predefinito,note,visibile_pdv,codice_pag_fe,desc_codice_pag_fe) " +
                        "values " +
                        "('" + sql_esc(codice) + "','" + sql_esc(titolo) + "','" + salda_documento.ToString() + "','" + sql_esc(tipo) + "','" + sql_esc(id_conto_predefinito) + "','" + sql_esc(note) + "','" + check + "','" + sql_esc(cod_pag_fe) + "','" + sql_esc(descr_cod_pag_fe) + "')";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op != 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }


        /// <summary>
        /// Builds a pagamenti object for one centre and day. The fixed totals come straight from
        /// the arguments. The variable part is a table with the columns pagamento and totale: for
        /// each payment type marked visible, it holds the day's total that puntiVendita returns for
        /// the database at ip and nomedb. This costs one carica_pagamenti query plus one lookup per
        /// visible type; for example, four visible types mean five round trips.
        /// </summary>
        public pagamenti crea_oggetto_pagamento(String ip, String nomedb,String nome_centro,DateTime data,float bancomat,float contanti,float cartecredito,float finanziamenti, float crediti, float buoni, float altri_pagamenti,float accontiRicevuti,float assegni, float totincassi)
        {
            puntiVendita obj_pdv = new puntiVendita(ip_server, elenco_negozi, elenco_negozi_tutti);
            DataTable elenco_pagamenti = carica_pagamenti();
            DataTable dt_altri_pagamenti = new DataTable();
            dt_altri_pagamenti.Columns.Add("pagamento",typeof(string));
            dt_altri_pagamenti.Columns.Add("totale", typeof(double));
            foreach (DataRow dr in elenco_pagamenti.Rows)
            {
                String pagamento = dr["pagamento"] + "";
                // The name is upper-cased before the lookup and in the stored row, so "Buono
                // pasto" is both searched and listed as "BUONO PASTO".
                pagamento = pagamento.ToUpper();
                
                String visibile_pdv = dr["visibile_pdv"] + "";
                // Only the exact text "1" counts as visible. "0", an empty string or any other
                // text skips the type, and the type then has no row in dt_altri_pagamenti.
                if (visibile_pdv.Equals("1"))
                {
                    
                    float response = obj_pdv.get_tot_corrispettivo_altro_pagamento_giornata(data, ip, nomedb, pagamento);
                    DataRow dr_altripag = dt_altri_pagamenti.NewRow();
                    dr_altripag["pagamento"] = pagamento;
                    // The float from the lookup is stored in a double column. The widening keeps
                    // the float's value exactly, including its float rounding.
                    dr_altripag["totale"] = response;
                    
                    dt_altri_pagamenti.Rows.Add(dr_altripag);
                }
            }


            pagamenti p = new pagamenti(nome_centro, data, bancomat, contanti, cartecredito, finanziamenti, crediti, buoni, altri_pagamenti, accontiRicevuti, assegni,dt_altri_pagamenti,totincassi);
            return p;
            

        }


        /// <summary>
        /// Adds an instalment row linking a payment code to a number of days, both written as
        /// quoted text. This writes to the master only; nothing goes to scriviSqlInLocale. Returns
        /// the affected count.
        /// </summary>
        public int inserimento_rate_pagamento_(String codice_pag, String giorni)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_rate_pagamenti(cod_pag,giorni) " +
                        "values " +
                        "('" + sql_esc(codice_pag) + "','" + sql_esc(giorni) + "')";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Rewrites the editable columns of the payment whose codice equals codice_orig. The codice
        /// itself is not part of the SET list. Values are encoded as in inserimento_pagamento_: an
        /// empty account id becomes "0" and visibile_pdv becomes '1' or '0'. The text is passed on
        /// only when at least one row is reported affected.
        /// </summary>
        public int update_pagamento(String codice_nuovo, String codice_orig, String titolo, int salda_documento,String tipo, String id_conto_predefinito, String note , Boolean visibile_pdv, String cod_pag_fe, String descr_cod_pag_fe)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                if (id_conto_predefinito == "") id_conto_predefinito = "0"; 
                String check = "";
                if (visibile_pdv)
                    check = "1";
                else check = "0";

                sql = "update tabella_pagamenti set " +
                        "id_conto_predefinito='"+ sql_esc(id_conto_predefinito) + "', "+
                        "tipo='" +sql_esc(tipo)+ "', " +
                        "pagamento='" + sql_esc(titolo) + "'," +
                        "salda_documento='" + salda_documento.ToString() + "'," +
                        "note='" + sql_esc(note) + "'," +
                        "visibile_pdv='" + check + "'," +
                        "codice_pag_fe='" + sql_esc(cod_pag_fe) + "'," +
                        "desc_codice_pag_fe='" + sql_esc(descr_cod_pag_fe) + "'" +

                        " where codice='" + sql_esc(codice_orig) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Changes giorni on the instalment row found by its id, which arrives in the parameter
        /// named codice. This writes to the master only and returns the affected count.
        /// </summary>
        public int update_rata_pagamento(String codice, String giorni)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
           
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                
                sql = "update tabella_rate_pagamenti set " +
                        "giorni='" + sql_esc(giorni) + "'" +

                        " where id='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Deletes the payment with that codice, then passes the delete text on. The hand-off runs
        /// after finally has closed the master connection, whatever the deleted-row count, so a
        /// code missing on the master is still passed on. It is skipped only when an exception
        /// escapes, because the catch rethrows.
        /// </summary>
        public void elimina_pagamento(String codice)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "delete from tabella_pagamenti where codice='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                salva_in_locale = true;

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
            }

        }


        /// <summary>
        /// Deletes one instalment row by id, on the master only. elimina_pagamento does not remove
        /// a payment's instalments itself, so they are deleted one by one here.
        /// </summary>
        public void elimina_rata_pagamento(String codice)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "delete from tabella_rate_pagamenti where id='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            
        }

        /// <summary>
        /// Returns true when any payment has either the given codice or the given pagamento name. A
        /// new type that clashes on only one of the two fields is therefore reported as existing.
        /// </summary>
        public Boolean PagamentoEsistente(String codice, String pagamento)
        {
            Boolean esistente = false;
            MySqlConnection myConnection = null;
            DataTable dt_res = new DataTable();
            String sql = "";
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select * from tabella_pagamenti where codice='" + sql_esc(codice) + "' or pagamento='"+sql_esc(pagamento)+"'";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    myReader.Read();

                    DataRow dr = dt_res.NewRow();
                    esistente = true;
                }
                else
                {
                    esistente = false;
                }
                myReader.Close();
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return esistente;
        }

        /// <summary>
        /// Reads codice and causale of every transport reason on the master, in the order the
        /// server returns them.
        /// </summary>
        public DataTable carica_causaliTrasporto()
        {
            
            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("causale");
                
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                
                String sql = "select * from tabella_causali_trasporto";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["codice"]);
                    dr["causale"] = Convert.ToString(myReader["causale"]);
                    
                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// Inserts a reason on the master and reads its generated codice through last_insert_id in
        /// the same batch. ExecuteScalar returns the first value of the first result set. The
        /// insert produces none, so that value comes from the select.
        /// </summary>
        public void inserimento_causaleTrasporto(String titolo)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            String last_id = "";
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_causali_trasporto(causale) " +
                        "values " +
                        "('" + sql_esc(titolo) + "');select last_insert_id()";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                last_id = Convert.ToString(comando.ExecuteScalar());
                comando.Dispose();
                salva_in_locale = true;
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                // The text passed on is rebuilt with the codice generated on the master, so the
                // replayed insert carries that key and does not draw its own auto-increment value.
                // For example, a master id of 17 gives values ('17','...').
                sql = "insert into tabella_causali_trasporto(codice,causale) " +
                        "values " +
                        "('" + sql_esc(last_id) + "','" + sql_esc(titolo) + "')";
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);

            }
        }

        /// <summary>
        /// Renames the reason whose codice equals codice_orig. The text is passed on when a row was
        /// affected, and that count is returned.
        /// </summary>
        public int update_causaleTrasporto(String codice_orig, String titolo)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                
                
                sql = "update tabella_causali_trasporto set " +
                        "causale='" + sql_esc(titolo) + "'" +
                        " where codice='" + sql_esc(codice_orig) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Follows the same pattern as elimina_pagamento: delete by codice on the master, then pass
        /// the text on after the connection is closed, whatever the row count.
        /// </summary>
        public void elimina_causaleTrasporto(String codice)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                
                sql = "delete from tabella_causali_trasporto where codice='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                salva_in_locale = true;

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
        }
        /// <summary>
        /// Lists tabella_um with its id column exposed as codice. update_UM and elimina_UM take
        /// that same value back as their key.
        /// </summary>
        public DataTable carica_UM()
        {

            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("um");

                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select * from tabella_um";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["id"]);
                    dr["um"] = Convert.ToString(myReader["um"]);

                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// Follows the two-step pattern of inserimento_causaleTrasporto. The master assigns the id,
        /// and the text passed on inserts that id explicitly, so both sides share the key.
        /// </summary>
        public void inserimento_UM(String titolo)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            String last_id = "";
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_um(um) " +
                        "values " +
                        "('" + sql_esc(titolo) + "');select last_insert_id()";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                last_id = Convert.ToString(comando.ExecuteScalar());
                comando.Dispose();
                salva_in_locale = true;
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                sql = "insert into tabella_um(id,um) " +
                        "values " +
                        "('" + sql_esc(last_id) + "','" + sql_esc(titolo) + "')";
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);

            }
        }

        /// <summary>
        /// Renames the unit whose id equals codice_orig. The text is passed on only when a row was
        /// affected, and the count is returned.
        /// </summary>
        public int update_UM(String codice_orig, String titolo)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);


                sql = "update tabella_um set " +
                        "um='" + sql_esc(titolo) + "'" +
                        " where id='" + sql_esc(codice_orig) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Deletes the unit by id, then passes the text on after the connection is closed, even
        /// when no row matched.
        /// </summary>
        public void elimina_UM(String codice)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "delete from tabella_um where id='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                salva_in_locale = true;

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
        }

        /// <summary>
        /// Lists tabella_vettori with its id column exposed as codice, the same convention as
        /// carica_UM.
        /// </summary>
        public DataTable carica_vettori()
        {

            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("vettore");

                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select * from tabella_vettori";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["id"]);
                    dr["vettore"] = Convert.ToString(myReader["vettore"]);

                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// The master assigns the carrier id, and the rebuilt insert passed on carries it in the id
        /// column so the key matches.
        /// </summary>
        public void inserimento_vettori(String titolo)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            String last_id = "";
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_vettori(vettore) " +
                        "values " +
                        "('" + sql_esc(titolo) + "');select last_insert_id()";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                last_id = Convert.ToString(comando.ExecuteScalar());
                comando.Dispose();
                salva_in_locale = true;
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                sql = "insert into tabella_vettori(id,vettore) " +
                        "values " +
                        "('" + sql_esc(last_id) + "','" + sql_esc(titolo) + "')";
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);

            }
        }

        /// <summary>
        /// Renames the carrier whose id equals codice_orig. The text is passed on when at least one
        /// row was affected.
        /// </summary>
        public int update_vettori(String codice_orig, String titolo)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);


                sql = "update tabella_vettori set " +
                        "vettore='" + sql_esc(titolo) + "'" +
                        " where id='" + sql_esc(codice_orig) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Deletes the carrier by id and passes the delete on after the connection has closed.
        /// </summary>
        public void elimina_vettore(String codice)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "delete from tabella_vettori where id='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                salva_in_locale = true;

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
        }

        /// <summary>
        /// Lists accounts ordered by descrizione with their iban. carica_pagamenti joins this table
        /// to show a payment's default account.
        /// </summary>
        public DataTable carica_conti()
        {

            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("id");
                dt_res.Columns.Add("descrizione");
                dt_res.Columns.Add("iban");

                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select * from tabella_conti order by descrizione asc";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["id"] = Convert.ToString(myReader["id"]);
                    dr["descrizione"] = Convert.ToString(myReader["descrizione"]);
                    dr["iban"] = Convert.ToString(myReader["iban"]);

                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// Inserts an account on the master only. No statement is handed to scriviSqlInLocale.
        /// </summary>
        public void inserimento_conti(String titolo,String iban)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            String last_id = "";
            
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_conti(descrizione,iban) " +
                        "values " +
                        "('" + sql_esc(titolo) + "','" + sql_esc(iban) + "');select last_insert_id()";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                last_id = Convert.ToString(comando.ExecuteScalar());
                comando.Dispose();
                
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            
        }

        /// <summary>
        /// Changes the description and iban of the account with that id, on the master only.
        /// Returns the affected count.
        /// </summary>
        public int update_conti(String codice_orig, String titolo,String iban)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);


                sql = "update tabella_conti set " +
                        "descrizione='" + sql_esc(titolo) + "'," +
                        "iban='" + sql_esc(iban) + "'" +
                        " where id='" + sql_esc(codice_orig) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                
                comando.Dispose();
                

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Deletes an account by id, on the master only. Payments whose id_conto_predefinito held
        /// that id keep it, and carica_pagamenti then shows their conto as empty because of its
        /// left join.
        /// </summary>
        public void elimina_conto(String codice)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                
                sql = "delete from tabella_conti where id='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            
        }
        /// <summary>
        /// Reads codice and descrizione of every article field on the master.
        /// </summary>
        public DataTable carica_campiArt()
        {

            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("descrizione");
                

                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select * from tabella_campi_articolo";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["codice"]);
                    dr["descrizione"] = Convert.ToString(myReader["descrizione"]);
                    
                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// Loads tabella_causali_conti ordered by descrizione and turns the stored codes into
        /// labels. inserimento_causali_primanota and update_causali_primanota turn those labels
        /// back into codes.
        /// </summary>
        public DataTable carica_causali_primanota()
        {

            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("descrizione");
                dt_res.Columns.Add("bloccato");
                dt_res.Columns.Add("tipo");
                dt_res.Columns.Add("effetto_contabile");
                dt_res.Columns.Add("effetto_contabile_dareavere");

                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select * from tabella_causali_conti order by descrizione asc";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["codice"]);
                    dr["descrizione"] = Convert.ToString(myReader["descrizione"]);
                    String effetto = Convert.ToString(myReader["effetto_contabile"]);
                    dr["effetto_contabile"] = effetto;
                    dr["bloccato"] = Convert.ToString(myReader["bloccato"]);
                    dr["tipo"] = Convert.ToString(myReader["tipo"]);
                    // tipo is read back from the row, so a NULL that Convert.ToString already
                    // turned into "" also maps to GENERICO. A code other than the four listed
                    // keeps its raw text.
                    String tipo = dr["tipo"] + "";

                    if(tipo=="") dr["tipo"] = "GENERICO";
                    if(tipo=="C") dr["tipo"] = "CLIENTE";
                    if(tipo=="F") dr["tipo"] = "FORNITORE";
                    if(tipo=="CC") dr["tipo"] = "CONTO";
                    // The raw sign stays in effetto_contabile and the label goes to
                    // effetto_contabile_dareavere. For example, "-" gives USCITA, while an unknown
                    // value such as "X" is copied unchanged.
                    if (effetto=="+") effetto = "ENTRATA";
                    else if (effetto=="-") effetto = "USCITA";
                        else if (effetto == "=") effetto = "NESSUNO";

                    dr["effetto_contabile_dareavere"] = effetto;
                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// Inserts a ledger reason with a caller-chosen codice, on the master only. Labels from
        /// carica_causali_primanota are first turned back into codes. The same effect code is
        /// written to both effetto_contabile and effetto_scadenzario.
        /// </summary>
        public void inserimento_causali_primanota(String codice,String descrizione,String tipo,String effetto)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            String last_id = "";

            try
            {
                // The tipo tests are separate ifs, not an else-if chain. This gives the right
                // result because each mapped code ("", "C", "F", "CC") matches none of the later
                // labels. A value that is already a code, such as "C", passes through unchanged.
                if (tipo == "GENERICO") tipo ="";
                    if(tipo == "CLIENTE") tipo = "C" ;
                    if(tipo=="FORNITORE") tipo = "F";
                    if (tipo=="CONTO") tipo ="CC";
                if (effetto == "NESSUNO") effetto = "=";
                else if (effetto == "ENTRATA") effetto = "+";
                else if (effetto == "USCITA") effetto = "-";
                
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_causali_conti(codice,descrizione,tipo,effetto_contabile,effetto_scadenzario) " +
                        "values " +
                        "('"+sql_esc(codice)+"','" + sql_esc(descrizione) + "','"+sql_esc(tipo)+"','"+sql_esc(effetto)+"','"+sql_esc(effetto)+"')";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                last_id = Convert.ToString(comando.ExecuteScalar());
                comando.Dispose();

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }

        }

        /// <summary>
        /// Applies the same label-to-code mapping as the insert, then rewrites the row whose codice
        /// equals codice_orig, without changing codice itself. Master only; returns the affected
        /// count.
        /// </summary>
        public int update_causali_primanota(String codice_orig, String descrizione, String tipo, String effetto)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                if (tipo == "GENERICO") tipo = "";
                    if(tipo == "CLIENTE") tipo = "C" ;
                    if(tipo=="FORNITORE") tipo = "F";
                    if (tipo=="CONTO") tipo ="CC";
                if (effetto == "NESSUNO") effetto = "=";
                else if (effetto == "ENTRATA") effetto = "+";
                else if (effetto == "USCITA") effetto = "-";

                sql = "update tabella_causali_conti set " +
                        " effetto_contabile='" + sql_esc(effetto) + "',"+
                        "effetto_scadenzario='" + sql_esc(effetto) + "'," +
                        "descrizione='" + sql_esc(descrizione) + "'," +
                        "tipo='" + sql_esc(tipo) + "'" +
                        " where codice='" + sql_esc(codice_orig) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();

                comando.Dispose();


            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Deletes a ledger reason by codice on the master only; no text is passed on.
        /// </summary>
        public void elimina_causali_primanota(String codice)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);


                sql = "delete from tabella_causali_conti where codice='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();


            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }

        }




        /// <summary>
        /// Loads tipo_movimenti ordered by descrizione. The two electronic-invoice flags are shown
        /// as labels: NULL is treated as "0", "0" becomes NO, and any other text becomes SI.
        /// </summary>
        public DataTable carica_tipi_movimento_()
        {

            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("descrizione");
                dt_res.Columns.Add("effetto_contabile");
                dt_res.Columns.Add("causale");
                dt_res.Columns.Add("destinatario");
                dt_res.Columns.Add("codice_tracciato");
                dt_res.Columns.Add("fatt_elettronica");
                dt_res.Columns.Add("fatt_elettronica_automatica");
                

                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select t.* from tipo_movimenti as t order by descrizione asc";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    String effetto = "";
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["codice"]);
                    dr["descrizione"] = Convert.ToString(myReader["descrizione"]);
                    
                    dr["causale"] = Convert.ToString(myReader["causale"]);

                    String destinatario = Convert.ToString(myReader["destinatario"]);
                    dr["destinatario"] = destinatario;
                    String codice_tracciato = Convert.ToString(myReader["codice_tracciato"]);
                    String istracciato = Convert.IsDBNull(myReader["fatt_elettronica"]) ? "0" : Convert.ToString(myReader["fatt_elettronica"]);
                    if(istracciato.Equals("0")) istracciato = "NO";else istracciato = "SI";
                    String is_fatt_auto = Convert.IsDBNull(myReader["fatt_elettronica_automatica"]) ? "0" : Convert.ToString(myReader["fatt_elettronica_automatica"]);
                    if (is_fatt_auto.Equals("0")) is_fatt_auto = "NO"; else is_fatt_auto = "SI";

                    dr["codice_tracciato"] = codice_tracciato;
                    dr["fatt_elettronica"] = istracciato;
                    dr["fatt_elettronica_automatica"] = is_fatt_auto;
                    
                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }

        /// <summary>
        /// Writes causale and the two invoice flags of the movement type with that codice. Values
        /// go in as quoted text exactly as received; unlike the reader, this method does no SI/NO
        /// translation. Master only; returns the affected count.
        /// </summary>
        public int update_tipi_movimento(String codice_orig, String effetto, String causale, String destinatario, String fatt_elett, String fatt_elett_autom)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                
                sql = "update tipo_movimenti set " +
                        "causale='" + sql_esc(causale) + "'," +
                        "fatt_elettronica='"+sql_esc(fatt_elett)+"'," +
                        "fatt_elettronica_automatica='" + sql_esc(fatt_elett_autom) + "'" +
                        "   where codice='" + sql_esc(codice_orig) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();

                comando.Dispose();


            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }
        /// <summary>
        /// Returns true when at least one ledger reason has exactly that codice, decided by HasRows
        /// without reading the row.
        /// </summary>
        public Boolean codicecausali_primanotaEsiste(String codice)
        {
            Boolean esistente = false;
            MySqlConnection myConnection = null;
            DataTable dt_res = new DataTable();
            String sql = "";
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select * from tabella_causali_conti where codice='" + sql_esc(codice) + "'";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    myReader.Read();

                    DataRow dr = dt_res.NewRow();
                    esistente = true;
                }
                else
                {
                    esistente = false;
                }
                myReader.Close();
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return esistente;
        }


        /// <summary>
        /// Inserts an article field with a caller-chosen codice. The text is passed on unchanged
        /// when a row was inserted.
        /// </summary>
        public int inserimento_campoArt(String codice,String titolo)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_campi_articolo(codice,descrizione) " +
                        "values " +
                        "('" + sql_esc(codice)+ "','" + sql_esc(titolo) + "')";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op != 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }


        /// <summary>
        /// Can change the code itself: the row found by codice_orig gets codice_nuovo and the new
        /// descrizione. The text passed on has the same where clause, so there it matches a row
        /// that still holds the old code. Passing codice_nuovo equal to codice_orig keeps the code.
        /// </summary>
        public int update_campoArt(String codice_nuovo, String codice_orig, String titolo)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "update tabella_campi_articolo set " +
                        "codice='" + sql_esc(codice_nuovo) + "'," +
                        "descrizione='" + sql_esc(titolo) + "'" +
                        " where codice='" + sql_esc(codice_orig) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        

        /// <summary>
        /// Deletes an article field by codice and passes the delete on after the connection has
        /// closed.
        /// </summary>
        public void elimina_campoArt(String codice)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                
                sql = "delete from tabella_campi_articolo where codice='" + sql_esc(codice)+ "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                salva_in_locale = true;

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
            }

        }

        /// <summary>
        /// Returns true when tabella_campi_articolo holds that exact codice, decided by HasRows.
        /// </summary>
        public Boolean codiceCampoArtEsistente(String codice)
        {
            Boolean esistente = false;
            MySqlConnection myConnection = null;
            DataTable dt_res = new DataTable();
            String sql = "";
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "select * from tabella_campi_articolo where codice='"+sql_esc(codice)+"'";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    myReader.Read();

                    DataRow dr = dt_res.NewRow();
                    esistente = true;
                }
                else
                {
                    esistente = false;
                }
                myReader.Close();
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return esistente;
        }

        /// <summary>
        /// Reads id and descrizione of every goods-appearance row on the master.
        /// </summary>
        public DataTable carica_aspetto_beni()
        {

            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("descrizione");
                dt_res.Columns.Add("id");


                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select * from tabella_aspetto_beni";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["id"] = Convert.ToString(myReader["id"]);
                    dr["descrizione"] = Convert.ToString(myReader["descrizione"]);

                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }


        /// <summary>
        /// The master assigns the id through last_insert_id, and the insert passed on carries it
        /// explicitly in the id column.
        /// </summary>
        public void inserimento_aspetto_beni(String titolo)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            String last_id = "";
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                sql = "insert into tabella_aspetto_beni(descrizione) " +
                        "values " +
                        "('" + sql_esc(titolo) + "'); select last_insert_id()";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                last_id = Convert.ToString(comando.ExecuteScalar());
                comando.Dispose();
                salva_in_locale = true;
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                sql = "insert into tabella_aspetto_beni(id,descrizione) " +
                        "values " +
                        "('" + sql_esc(last_id) + "','" + sql_esc(titolo) + "')";
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);

            }
        }
        /// <summary>
        /// Updates the description of the row with that id. The text is passed on when a row was
        /// affected.
        /// </summary>
        public int update_aspetto_beni(String id, String titolo)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "update tabella_aspetto_beni set " +
                        "descrizione='" + sql_esc(titolo) + "'" +
                        " where id='" + sql_esc(id) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Deletes by id and passes the text on after closing the connection, whatever the row
        /// count.
        /// </summary>
        public void elimina_aspetto_beni(String codice)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "delete from tabella_aspetto_beni where id='" + sql_esc(codice) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                salva_in_locale = true;

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            if (salva_in_locale)
            {
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
            }
        }
        /// <summary>
        /// Replaces one centre's layout with a copy of another's, in three steps that must run in
        /// this order. First the destination's rows are deleted and copies of the source rows are
        /// inserted with new ids. Then their parent links are remapped, and finally the
        /// destination's rows are sent with invia_configurazionegrafica_pdv. Remapping needs the
        /// fresh copies, and sending last makes the script carry the remapped links. If both ids
        /// are equal, the delete removes the source rows before the select runs, and the centre
        /// ends up empty.
        /// </summary>
        public void copia_configurazionegrafica(String id_negozio_partenza, String id_negozio_destinazione)
        {
            
            try
            {
                MySqlConnection myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
                MySqlCommand comando = myConnection.CreateCommand();
                // id is left out of the column list, so the master assigns new ids. Every other
                // column is copied, with idcentro replaced by the destination. At this point each
                // copy's index_padre still holds a source id.
                String sql = "delete from config_grafica where idcentro='"+sql_esc(id_negozio_destinazione)+"';insert into config_grafica(nome,txt,valore,img,visibile,tipo,index_padre,id_icona,idcentro)";
                sql = sql + " select nome,txt,valore,img,visibile,tipo,index_padre,id_icona,'"+sql_esc(id_negozio_destinazione)+"' from config_grafica where idcentro='"+sql_esc(id_negozio_partenza)+"' order by id";

                comando.CommandText = sql;
                comando.ExecuteNonQuery();
                // The copies are inserted in source id order, so the n-th source row matches the
                // n-th copy. Children are re-pointed to the copied parents.
                ricollega_padri_copiati(myConnection, id_negozio_partenza, id_negozio_destinazione);
                // Runs while myConnection is still open, but invia_configurazionegrafica_pdv opens
                // its own master connection to read the rows.
                invia_configurazionegrafica_pdv(id_negozio_destinazione);
                myConnection.Close();
            }
            catch (Exception eg)
            {
                throw eg;
            }
            

        }
        /// <summary>
        /// Pairs the i-th source id with the i-th copy id, both in ascending order, and rewrites
        /// the destination rows whose parent is that source id. For example, source ids 10, 11 and
        /// 12, with 11 and 12 under 10, are copied as 40, 41 and 42, still under 10. The pair 10→40
        /// then gives set index_padre='40' where index_padre='10', so 41 and 42 end up under 40.
        /// All updates go in one batch.
        /// </summary>
        private static void ricollega_padri_copiati(MySqlConnection conn, String partenza, String destinazione)
        {
            DataTable dt_orig = new DataTable();
            DataTable dt_copia = new DataTable();
            new MySqlDataAdapter("select id from config_grafica where idcentro='" + sql_esc(partenza) + "' order by id", conn).Fill(dt_orig);
            new MySqlDataAdapter("select id from config_grafica where idcentro='" + sql_esc(destinazione) + "' order by id", conn).Fill(dt_copia);
            String sql = "";
            // The loop stops at the shorter list. A parent id that is not among the source
            // centre's rows has no pair and stays as it is. With no rows on either side, sql stays
            // empty and nothing runs.
            for (int i = 0; i < dt_orig.Rows.Count && i < dt_copia.Rows.Count; i++)
                sql += "update config_grafica set index_padre='" + dt_copia.Rows[i]["id"] + "' where idcentro='" + sql_esc(destinazione) + "' and index_padre='" + dt_orig.Rows[i]["id"] + "';";
            if (sql == "") return;
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }
        /// <summary>
        /// Returns layout rows with their icon name. "-1" for idcentro or index_padre means no
        /// filter on that field; for example, ("5","-1") gives the children of 5 in every centre. A
        /// null argument throws on Equals. The fallback query keeps the parent filter, and when
        /// idcentro is "-1" it matches the first query exactly.
        /// </summary>
        public DataTable carica_elementi_grafica(String index_padre,String idcentro)
        {
            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("id");
                dt_res.Columns.Add("nome");
                dt_res.Columns.Add("txt");
                dt_res.Columns.Add("valore");
                dt_res.Columns.Add("img");
                dt_res.Columns.Add("visibile");
                dt_res.Columns.Add("tipo");
                dt_res.Columns.Add("index_padre");
                dt_res.Columns.Add("id_icona");
                dt_res.Columns.Add("icona_pulsante");
                dt_res.Columns.Add("idcentro");
                dt_res.Columns.Add("valore_originario");
                dt_res.Columns.Add("check_pulsante");

                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select cf.*,ci.icona_pulsante from config_grafica as cf left join config_img as ci on cf.id_icona=ci.id where 1=1 ";
                if (!idcentro.Equals("-1"))
                    sql = sql + " and idcentro='" + sql_esc(idcentro) + "'";

                if (!index_padre.Equals("-1"))
                    sql = sql + " and index_padre='" + sql_esc(index_padre) + "'";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                if (!myReader.HasRows)
                {
                    myReader.Close();
                    //se non ci sono configurazioni specifiche per il pdv, prendo quelle generiche (idcentro vuoto)
                    sql = "select cf.*,ci.icona_pulsante from config_grafica as cf left join config_img as ci on cf.id_icona=ci.id where 1=1 ";
                    if (!idcentro.Equals("-1"))
                        sql = sql + " and idcentro=''";

                    if (!index_padre.Equals("-1"))
                        sql = sql + " and index_padre='" + sql_esc(index_padre) + "'";
                    myCommand = new MySqlCommand(sql, myConnection);
                    myReader = myCommand.ExecuteReader();
                }
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["id"] = Convert.ToString(myReader["id"]);
                    dr["nome"] = Convert.ToString(myReader["nome"]);
                    dr["txt"] = Convert.ToString(myReader["txt"]);
                    dr["valore"] = Convert.ToString(myReader["valore"]);
                    // valore is stored twice, so the value as loaded stays available in
                    // valore_originario after valore is edited in the table.
                    dr["valore_originario"] = Convert.ToString(myReader["valore"]);
                    dr["img"] = Convert.ToString(myReader["img"]);
                    // Convert.ToInt32 on a NULL visibile throws and ends the load. A NULL
                    // index_padre or id_icona becomes 0 instead.
                    int isvisible = Convert.ToInt32(myReader["visibile"]);
                    if (isvisible == 0) dr["visibile"] = false; else dr["visibile"] = true;
                    dr["tipo"] = Convert.ToString(myReader["tipo"]);
                    dr["index_padre"] = Convert.IsDBNull(myReader["index_padre"]) ? 0 : Convert.ToInt32(myReader["index_padre"]);
                    dr["id_icona"] = Convert.IsDBNull(myReader["id_icona"]) ? 0 : Convert.ToInt32(myReader["id_icona"]);
                    dr["icona_pulsante"] = Convert.ToString(myReader["icona_pulsante"]);
                    dr["idcentro"] = Convert.ToString(myReader["idcentro"]);
                    dr["check_pulsante"] = Convert.ToString(myReader["check_pulsante"]);

                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }
        /// <summary>
        /// Changes a button's id and name and re-points its children, all in one batch. The row
        /// with id gets id_nuovo, then every row whose index_padre was id, in any centre, points to
        /// id_nuovo. For example, moving 7 to 30 turns row 7 into 30 and sets its children's parent
        /// from 7 to 30. The batch text is passed on when the reported count is above zero.
        /// </summary>
        public void cambia_ordine_pulsante_grafico(String id, String nome, String id_nuovo)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);


                sql = "update config_grafica set " +
                        "nome='" + sql_esc(nome) + "'," +
                        "id='" + sql_esc(id_nuovo) + 
                        "'  where id='" + sql_esc(id) + "';update config_grafica set index_padre='"+sql_esc(id_nuovo)+"' where index_padre='"+sql_esc(id)+"'";
                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }

        }
        /// <summary>
        /// Moves every row under one parent to a centre by setting idCentro wherever index_padre
        /// matches, in any centre. The parent row itself is not changed. The text is passed on when
        /// rows were affected.
        /// </summary>
        public int update_idcentro_aggiuntivi_(String index_padre,String idcentro)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);


                sql = "update config_grafica set " +
                        "idCentro='" + sql_esc(idcentro) + "'" +
                        "  where index_padre='" + sql_esc(index_padre) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }
        /// <summary>
        /// Builds one script that makes the receiving side match the master for a centre. It first
        /// deletes all the centre's rows, then for each master row deletes any row with that id and
        /// inserts it with the same id and values. With no master rows, the script is only the
        /// first delete, which empties the centre. An empty idcentro uses the one-argument
        /// scriviSqlInLocale; any other value uses the overload that also takes the centre id.
        /// </summary>
        public void invia_configurazionegrafica_pdv(String idcentro)
        {
            MySqlConnection myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
            String sql = "select * from config_grafica where idcentro='" + sql_esc(idcentro) + "'";
            DataTable dt = new DataTable();
            MySqlDataAdapter da = new MySqlDataAdapter(sql, myConnection);
            da.Fill(dt);
            String query_final = "delete from config_grafica where idcentro='" + sql_esc(idcentro) + "';";
            foreach (DataRow dr in dt.Rows)
            {
                String id = "" + dr["id"];
                String nome = "" + dr["nome"];
                String txt = "" + dr["txt"];
                String valore = "" + dr["valore"];
                String img = "" + dr["img"];
                String visibile = "" + dr["visibile"];
                String tipo = "" + dr["tipo"];
                // A NULL parent is written as the SQL word NULL rather than as 0 or ''.
                // check_pulsante is handled the same way below.
                String index_padre = Convert.IsDBNull(dr["index_padre"]) ? "NULL" : "" + dr["index_padre"];
                String id_icona = "" + dr["id_icona"];
                String id_centro = "" + dr["idcentro"];
                String check_pulsante = Convert.IsDBNull(dr["check_pulsante"]) ? "NULL" : "" + dr["check_pulsante"];

                // Deleting by id first keeps the explicit-id insert from colliding with a row that
                // already holds that id, even one filed under another centre.
                query_final = query_final + "delete from config_grafica where id='" + id + "';";
                // id, index_padre and check_pulsante are inserted unquoted, as numbers. A NULL on
                // the master is sent as NULL.
                query_final = query_final+ "insert into config_grafica(id,nome,txt,valore,img,visibile,tipo,index_padre,id_icona,idcentro,check_pulsante) values(" + id + ",'"+sql_esc(nome)+"','" + sql_esc(txt) + "','"+sql_esc(valore)+"','"+sql_esc(img)+"','"+sql_esc(visibile)+"','"+sql_esc(tipo)+"',"+index_padre+",'"+sql_esc(id_icona)+"','"+sql_esc(id_centro)+"',"+check_pulsante+");";
            }
            if (idcentro.Equals(""))
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(query_final);
            else
                new DB_Utility(ip_server,elenco_negozi_tutti).scriviSqlInLocale(query_final,idcentro);
        }
        /// <summary>
        /// Updates one layout row by id: text, value, visibility, type, icon, centre and check
        /// flag. visibile and check_pulsanti are written as bare integers. Unlike most writers
        /// here, it does not call scriviSqlInLocale; invia_configurazionegrafica_pdv is the method
        /// that sends a centre's rows. Returns the affected count.
        /// </summary>
        public int update_elementi_grafica(String titolo, String valore,int visibile,String tipo,String id,String idico,String idcentro,int check_pulsanti)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "update config_grafica set " +
                        "txt='" + sql_esc(titolo) + "'," +
                        "valore='" + sql_esc(valore) + "'," +
                        "visibile=" + visibile.ToString() + "," +
                        "tipo='" + sql_esc(tipo) + "'," +
                        "id_icona='" + sql_esc(idico) + "'," +
                        "idCentro='" + sql_esc(idcentro) + "'," +
                        "check_pulsante=" + check_pulsanti.ToString() + 
                        "  where id='" + sql_esc(id) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Inserts a layout row on the master and returns the generated id through new_id. The id
        /// is read by ExecuteScalar from the last_insert_id select in the same batch. If the insert
        /// throws, the assignment never runs and the caller's new_id keeps its old value.
        /// </summary>
        public int insert_elementi_grafica(String nomepulsante,String titolo, String valore, int visibile, String tipo, String index_padre, String idico,String idcentro,ref int new_id,String img,int pulsante_check)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                // index_padre and idico are written as quoted text, so an empty string reaches the
                // statement as '' and not as NULL.
                sql = "insert into config_grafica (nome,txt,valore,visibile,tipo,index_padre,id_icona,idCentro,check_pulsante) values ('"+sql_esc(nomepulsante)+"','" + sql_esc(titolo) + "','" + sql_esc(valore)  + "'," + visibile.ToString() + ",'" + sql_esc(tipo) + "','" + sql_esc(index_padre) + "','" + sql_esc(idico) + "','"+sql_esc(idcentro)+"',"+pulsante_check+");select last_insert_id()";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                new_id = Convert.ToInt32(comando.ExecuteScalar());
                comando.Dispose();

                sql = "insert into config_grafica (id,nome,txt,valore,visibile,tipo,index_padre,id_icona,idCentro,check_pulsante) values ("+new_id.ToString()+",'"+sql_esc(nomepulsante)+"','" + sql_esc(titolo) + "','" + sql_esc(valore) + "'," + visibile.ToString() + ",'" + sql_esc(tipo) + "','" + sql_esc(index_padre) + "','" + sql_esc(idico) + "','" + sql_esc(idcentro) + "',"+pulsante_check+");select last_insert_id()";

                
                if (id_op != 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Lists codice and descrizione of the electronic-invoice payment codes, ordered by codice.
        /// These are the values that inserimento_pagamento_ and update_pagamento store in
        /// codice_pag_fe.
        /// </summary>
        public DataTable carica_codiciPag_fattElettronica()
        {
            MySqlConnection myConnection = null;

            DataTable dt_res = new DataTable();
            try
            {
                dt_res.Columns.Add("codice");
                dt_res.Columns.Add("descrizione");
                
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                String sql = "select * from tabella_pagam_codiciFattElettronica order by codice asc";
                MySqlCommand myCommand = new MySqlCommand(sql, myConnection);
                MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    DataRow dr = dt_res.NewRow();
                    dr["codice"] = Convert.ToString(myReader["codice"]);
                    dr["descrizione"] = Convert.ToString(myReader["descrizione"]);
                   
                    dt_res.Rows.Add(dr);
                }
                myReader.Close();
            }
            catch (Exception db)
            {
                throw db;
            }
            finally
            {
                myConnection.Close();
            }
            return dt_res;
        }

        /// <summary>
        /// Joins each landing-page setting with its centre name, returned as centro, and its
        /// contact-list name, returned as lista, ordered by id. Both joins are inner, so a setting
        /// is left out when its idcentro has no daticentri.codpas or its id_lista has no list.
        /// Errors give an empty table.
        /// </summary>
        public DataTable dammi_configurazione_landingpage()
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(ip_server);
                String sql = "select a.*,l.nome as lista from (select lp.*,d.NomeCentro as centro from config_landingpage as lp join daticentri as d on lp.idcentro=d.codpas) as a join liste_contatti as l on a.id_lista=l.id order by id";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
            }
            catch (Exception e) { }
            return dt;
        }

        /// <summary>
        /// Returns the raw rows of config_landingpage without joins. Settings with a missing centre
        /// or list therefore appear here but not in dammi_configurazione_landingpage.
        /// </summary>
        public DataTable get_configurazioni_liste_landingpage()
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection conn = null;
                conn = new VodaPcConnection.Connessione().connect_master(ip_server);
                String sql = "select * from config_landingpage";

                MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception e) { }
            return dt;
        }
        

        /// <summary>
        /// Inserts one landing-page setting on the master only. All values, ids included, go in as
        /// quoted text. Returns the affected count.
        /// </summary>
        public int inserimento_configurazione_landingpage(String idcentro,String indirizzo_api, String idLista,String idLista_api, String tipologia)
        {

            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);
               
                sql = "insert into config_landingpage(idcentro,indirizzo_api,id_lista,id_lista_api,tipologia) " +
                        "values " +
                        "('" + sql_esc(idcentro) + "','" + sql_esc(indirizzo_api) + "','" + sql_esc(idLista) + "','" + sql_esc(idLista_api) + "','" + sql_esc(tipologia) + "')";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op != 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Rewrites every field of the setting with that id, on the master only, and returns the
        /// affected count.
        /// </summary>
        public int update_configurazione_landingpage(String id,String idcentro, String indirizzo_api,String idLista,String idLista_api, String tipologia)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                sql = "update config_landingpage set " +
                        "idcentro='" + sql_esc(idcentro) + "'," +
                        "indirizzo_api='" + sql_esc(indirizzo_api) + "'," +
                        "id_lista='"+sql_esc(idLista)+"'," +
                        "id_lista_api='"+sql_esc(idLista_api)+"'," +
                        "tipologia='" + sql_esc(tipologia) + "' " +

                        "where id='" + sql_esc(id) + "'";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                
            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            return id_op;
        }

        /// <summary>
        /// Deletes all the given ids in one statement. An empty list deletes nothing.
        /// </summary>
        public void elimina_configurazione_landingpage(List<string> elenco_id)
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;
            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);

                // Starting from where 1=0 keeps the statement valid when the list is empty. Each
                // id adds an equality test joined by or; for example, ids 3 and 8 give a clause
                // matching id '3' or id '8'. The delete runs on the master only.
                String la_where = "where 1=0";

                for (int x = 0; x < elenco_id.Count; x++)
                {
                    if (x == 0)
                        la_where ="where id='" + sql_esc(elenco_id[x]) + "'";
                    else
                        la_where = la_where + "or id='" + sql_esc(elenco_id[x]) + "'";
                }


                sql = "delete from config_landingpage "+la_where;

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                comando.Dispose();
                salva_in_locale = true;

            }
            catch (Exception eg)
            {
                Console.Error.WriteLine(eg.Message);
                throw eg;
            }
            finally
            {
                myConnection.Close();
            }
            
            

        }

        /// <summary>
        /// Sets TRASFERIMENTO to '0' for the movement types TRE and TRU in one batch, and passes
        /// the batch on when rows were affected. Unlike the other writers here, it catches and
        /// drops exceptions, so a failure gives the caller no signal.
        /// </summary>
        public void update_tmp()
        {
            MySqlConnection myConnection = null;
            String sql = "";
            int id_op = 0;
            Boolean salva_in_locale = false;

            try
            {
                myConnection = new VodaPcConnection.Connessione().connect_master(ip_server);


                sql = "UPDATE tipo_movimenti SET TRASFERIMENTO='0' WHERE (CODICE='TRE');";
                sql += "UPDATE tipo_movimenti SET TRASFERIMENTO = '0' WHERE(CODICE = 'TRU'); ";

                MySqlCommand comando = new MySqlCommand(sql, myConnection);
                id_op = comando.ExecuteNonQuery();
                if (id_op > 0)
                {
                    salva_in_locale = true;
                }
                comando.Dispose();
                if (salva_in_locale)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                }

            }
            catch (Exception eg)
            {
            }
            finally
            {
                myConnection.Close();
            }
        }



    }
}
