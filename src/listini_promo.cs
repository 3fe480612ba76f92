/*
 * Imports a web subscription price list into the master MySQL database as a promo (premi row), a
 * sub-promo (contributo_premio row) and its articles with their per-salvadanaio values, then
 * builds delete and insert statements from the result and passes them to
 * DB_Utility.scriviSqlInLocale. listino_da_aggiornare is a separate check that compares the stored
 * web date of a sub-promo with an incoming one. importa_listino_abbonamento runs in a fixed order:
 * find or create the promo, find or create the sub-promo under it, and then, only when visibile is
 * "1", reconcile the articles. That order is required because every later step keys on the
 * id_premio and id_contributo obtained earlier. The class holds the server address and the two
 * store tables given at construction, and passes them to each promozioni, articoli_contributi and
 * DB_Utility it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MySql.Data.MySqlClient;
using System.Data;
using AlraLix;
using VodaPcConnection;

namespace AlraLix
{
    public class listini_promo
    {
        /// <summary>
        /// Address given to Connessione.connect_master and to every helper built here; it stays
        /// empty until the constructor sets it.
        /// </summary>
        private string ip_server = "";
        /// <summary>
        /// Active stores: each row's numcodice becomes a visibility entry for the promo, and the
        /// table is passed on to promozioni, articoli_contributi and DB_Utility.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Full store list, used here only to be forwarded to promozioni and articoli_contributi.
        /// </summary>
        DataTable elenco_negozi_tutti = null;

        public listini_promo(string ip_ser, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_ser;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Returns true when no contributo_premio row has this id_sottopromo_web, or when every
        /// matching row's data_promo_web falls on an earlier day than data_aggiornamento. It
        /// returns false when any stored day equals or follows that date. Dates are compared as
        /// yyyyMMdd integers, so the time of day is ignored.
        /// </summary>
        public bool listino_da_aggiornare(string id_listino_web, string data_aggiornamento)
        {
            Boolean risposta = false;
            Connessione app = new Connessione();
            // Opens a master connection on each call; the reader and the connection are both
            // closed before the method returns.
            MySqlConnection mySqlConnection1 = app.connect_master(ip_server);
            string sql_m = "select data_promo_web from contributo_premio where id_sottopromo_web=@id_listino_web";
            MySqlCommand mySqlCommand1 = mySqlConnection1.CreateCommand();
            mySqlCommand1.CommandText = sql_m;
            mySqlCommand1.Parameters.AddWithValue("@id_listino_web", id_listino_web);
            MySqlDataReader mySqlDataReader1 = mySqlCommand1.ExecuteReader();
            while (mySqlDataReader1.Read())
            {
               // A NULL stored date becomes 0, which is below any parsed yyyyMMdd value, so such a
               // row never blocks the update.
               Int32 data_attuale=(Convert.IsDBNull(mySqlDataReader1["data_promo_web"]))?0:Convert.ToInt32(Convert.ToDateTime(mySqlDataReader1["data_promo_web"]).ToString("yyyyMMdd"));
               // This is parsed inside the loop, so data_aggiornamento is converted, using
               // Convert.ToDateTime's current-culture rules, only when at least one row exists.
               Int32 data_aggiornamento1=Convert.ToInt32(Convert.ToDateTime(data_aggiornamento).ToString("yyyyMMdd"));
               if (!(data_attuale < data_aggiornamento1)) risposta = true; 
            }
            mySqlDataReader1.Close();
            mySqlConnection1.Close();
            
            // risposta means that some stored date is current, so the result is its negation.
            if (!risposta) return true; else return false;
        }

        /// <summary>
        /// Upserts the promo and the sub-promo, then, if visibile is "1", rebuilds the sub-promo's
        /// articles from dt_articoli and dt_salvadanai. salvadanai_dasostituire maps id_vecchio to
        /// id_nuovo, and each salvadanaio id coming from the web is swapped through it.
        /// aggiorna_date and aggiorna_titolo decide whether existing records take the incoming
        /// dates, active flag and titles or keep the stored ones. When forza_flag is "1", existing
        /// articles are deleted and reinserted instead of having only their prices updated.
        /// </summary>
        public void importa_listino_abbonamento(String id_promo, string id_listino, string titolo_promo, string titolo_listino, string sempre_attiva, string dal_promo, string al_promo, string data_ultimo_aggiornamenti, DataTable dt_articoli, DataTable dt_salvadanai, string visibile, string forza_flag, string emetti_ddt, string pagamenti_tre, Boolean aggiorna_date, Boolean aggiorna_titolo,DataTable salvadanai_dasostituire)
        {
            //controllo promo
            Boolean esiste_promo = false;
            // Stays "0" only until the promo lookup or the insert sets it; every later query uses
            // this value.
            String id_premio = "0";
            
            string titolo_promoo = "";
            string mod_wind_tre = "";
            string ivaVenditaCanvio="";
            string datadal_server = "";
            string dataal_server = "";
            string aliquotaIvaScontrino = "";
            string attivo = "";
            // Every active store is marked visualizzato "1", so a new or modified promo is shown
            // in all of them.
            DataTable visibil_centri = new DataTable();
            visibil_centri.Columns.Add("codcentro");
            visibil_centri.Columns.Add("visualizzato");
            foreach (DataRow row in elenco_negozi.Rows)
            {
                string codcentro = row["numcodice"]?.ToString() ?? "";
                string visualizzato = "1";
                DataRow dataRow = visibil_centri.NewRow();
                dataRow["codcentro"] = codcentro;
                dataRow["visualizzato"] = visualizzato;
                visibil_centri.Rows.Add(dataRow);
            }
            MySqlConnection mySqlConnection1 = new Connessione().connect_master(ip_server);
            MySqlCommand mySqlCommand1 = mySqlConnection1.CreateCommand();
            // The subquery picks the highest premi id for this web promo, so when duplicates exist
            // only the newest row is read.
            string sql="select * from premi where id in (select max(id) from premi where id_promo_web=@id_promo)";
            mySqlCommand1.CommandText = sql;
            mySqlCommand1.Parameters.AddWithValue("@id_promo", id_promo);
            MySqlDataReader mySqlDataReader1 = mySqlCommand1.ExecuteReader();
            while (mySqlDataReader1.Read())
            {
                esiste_promo = true;
                id_premio = Convert.ToInt32(mySqlDataReader1["id"]).ToString() ?? "";
                titolo_promoo = mySqlDataReader1["titolo"]?.ToString() ?? "";
                datadal_server = Convert.ToDateTime(mySqlDataReader1["data_dal"]).ToString("yyyyMMdd");
                dataal_server = Convert.ToDateTime(mySqlDataReader1["data_al"]).ToString("yyyyMMdd");
                attivo = mySqlDataReader1["visibile"]?.ToString() ?? "";
                mod_wind_tre = mySqlDataReader1["mod_vendita_wind3"]?.ToString() ?? "";
                ivaVenditaCanvio = mySqlDataReader1["iva_vendita"]?.ToString() ?? "";
                // Names cross here: ivaVenditaCanvio holds iva_vendita and goes to
                // aliquotaiva_scontrino, while aliquotaIvaScontrino holds disattiva_scontrino.
                aliquotaIvaScontrino = mySqlDataReader1["disattiva_scontrino"]?.ToString() ?? "";
            }
            mySqlDataReader1.Close();
            promozioni prom = new promozioni(ip_server, elenco_negozi, elenco_negozi_tutti);
            // For a new promo, the active flag comes from sempre_attiva ("1" gives SI), and
            // id_premio becomes the id returned by inserisciPromo.
            if (!esiste_promo)
            {
                //inserisco promo
                prom.titolo = titolo_promo;
                if (sempre_attiva.Equals("1")) prom.attivo = "SI"; else prom.attivo = "NO";
                prom.data_dal = Convert.ToDateTime(dal_promo).ToString("yyyyMMdd");
                prom.data_al = Convert.ToDateTime(al_promo).ToString("yyyyMMdd");
                prom.id_promo_web = Convert.ToInt32(id_promo);
                prom.visibil_centri = visibil_centri;
                string id_inserimento = prom.inserisciPromo();
                id_premio = id_inserimento;
            }
            else
            {
                // With aggiorna_date, the incoming dates and sempre_attiva are used; otherwise the
                // stored dates and the stored visibile value are written back unchanged.
                if (aggiorna_date)
                {
                    prom.data_dal = Convert.ToDateTime(dal_promo).ToString("yyyyMMdd");
                    prom.data_al = Convert.ToDateTime(al_promo).ToString("yyyyMMdd");
                    if (sempre_attiva.Equals("1")) prom.attivo = "SI"; else prom.attivo = "NO";
                }
                else
                {
                    prom.data_dal = datadal_server;
                    prom.data_al = dataal_server;
                    if (attivo.Equals("1")) prom.attivo = "SI"; else prom.attivo = "NO";
                }
                // The title follows the same rule: the incoming one is used only with
                // aggiorna_titolo.
                if (aggiorna_titolo) prom.titolo = titolo_promo; else prom.titolo = titolo_promoo;
                prom.id_promo_web = Convert.ToInt32(id_promo);
                prom.id = id_premio ?? "";
                prom.visibil_centri = visibil_centri;
                // mod_vendita_wind3 must hold integer text, because Convert.ToInt32 throws
                // FormatException on an empty string.
                prom.mod2_windtre =Convert.ToInt32(mod_wind_tre);
                prom.aliquotaiva_scontrino = ivaVenditaCanvio;
                // disattiva_scontrino is set only when the stored column was not empty; otherwise
                // the promozioni default is left as is.
                if(!aliquotaIvaScontrino.Equals("")) prom.disattiva_scontrino= Convert.ToInt32(aliquotaIvaScontrino);
                prom.fidelity_ = 0;
                prom.modificaPromo();                
            }
            //controllo sottopromo
            Boolean esiste_sotto = false;
            String id_contributo = "";
            string idweb1 = "";
            // Reuses mySqlCommand1, so @id_promo from the promo lookup stays in its Parameters
            // alongside the two new ones.
            sql = "select * from contributo_premio where id_sottopromo_web=@id_listino and id_premio=@id_premio";
            mySqlCommand1.CommandText = sql;
            mySqlCommand1.Parameters.AddWithValue("@id_listino", id_listino);
            mySqlCommand1.Parameters.AddWithValue("@id_premio", id_premio);
            mySqlDataReader1 = mySqlCommand1.ExecuteReader();
            while (mySqlDataReader1.Read())
            {
                esiste_sotto = true;
                id_contributo = Convert.ToInt32(mySqlDataReader1["id"]).ToString() ?? "";
                // idweb1 keeps the stored sub-promo title, which is used when aggiorna_titolo is
                // false.
                idweb1 = mySqlDataReader1["titolo"]?.ToString() ?? "";
            }
            mySqlDataReader1.Close();
            // A new sub-promo gets its id from inserisciSottoPromo; every article row handled
            // below is tied to this id_contributo.
            if (!esiste_sotto)
            {
                //inserisco sottopromo   
                sottopromozione sotto = new sottopromozione();
                sotto.id_promo = id_premio;
                sotto.titolo = titolo_listino;
                sotto.visibile = Convert.ToInt32(visibile);
                sotto.id_web = id_listino;
                sotto.emetti_ddt = Convert.ToInt32(emetti_ddt);
                // data_web is the incoming last-update date, formatted as yyyyMMdd.
                sotto.data_web = Convert.ToDateTime(data_ultimo_aggiornamenti).ToString("yyyyMMdd");
                sotto.pagamenti_tre = pagamenti_tre;
                id_contributo=prom.inserisciSottoPromo(sotto);
                
            }
            else 
            {
                //modifico sottopromo
                sottopromozione sotto = new sottopromozione();
                sotto.id_promo =id_premio;
                sotto.id = id_contributo;
                if (aggiorna_titolo) sotto.titolo = titolo_listino; else sotto.titolo = idweb1;
                sotto.emetti_ddt = Convert.ToInt32(emetti_ddt);
                sotto.visibile = Convert.ToInt32(visibile);
                sotto.id_web = id_listino;
                sotto.data_web = Convert.ToDateTime(data_ultimo_aggiornamenti).ToString("yyyyMMdd");
                sotto.pagamenti_tre = pagamenti_tre;
                prom.modificaSottoPromo(sotto, true);
            }
            // When the list is not visible, articles are left untouched and only the promo and
            // sub-promo above are saved.
            if (visibile.Equals("1"))
            {
                //controlo articoli
                articoli_contributi art_con = new articoli_contributi(ip_server, "", elenco_negozi, elenco_negozi_tutti);
                // dt_vecchia is a snapshot of the sub-promo's current articles. It decides below
                // which articles exist, which get deleted, and the flag majorities.
                sql = "select * from articoli_premi where id_contributo=" + id_contributo;
                DataTable dt_vecchia = new DataTable();
                MySqlDataAdapter adpt1 = new MySqlDataAdapter(sql, mySqlConnection1);
                adpt1.Fill(dt_vecchia);
                List<articoli_contributi> list_articoli = new List<articoli_contributi>();
                Boolean flag_tel = false;
                Boolean flag_fatturads = false;
                Boolean flag_cliente_pda = false;
                // Without forza_flag, each of tel, fatturads and cliente_pda is switched on for
                // every inserted article when a strict majority of the existing non-option rows
                // has it. For example, 5 such rows give 5/2 = 2 in integer division, so 3 or more
                // rows with tel=1 set flag_tel; with 4 rows, 3 are also needed.
                if (!forza_flag.Equals("1"))
                {
                    DataRow[] dt_verifica_flag = dt_vecchia.Select("is_opzione=0");
                    if (dt_verifica_flag.Length != 0)
                    {
                        DataTable dt_verifica_flag1 = dt_verifica_flag.CopyToDataTable();
                        DataRow[] falg_tel = dt_verifica_flag1.Select("tel=1");
                        DataRow[] flag_fatt = dt_verifica_flag1.Select("fatturads=1");
                        DataRow[] flag_cli = dt_verifica_flag1.Select("cliente_pda=1");

                        if (falg_tel.Length > (dt_verifica_flag1.Rows.Count / 2)) flag_tel = true;
                        if (flag_fatt.Length > (dt_verifica_flag1.Rows.Count / 2)) flag_fatturads = true;
                        if (flag_cli.Length > (dt_verifica_flag1.Rows.Count / 2)) flag_cliente_pda = true;


                    }
                }
                string lista_where = "";
                string lista_where_salvadanai = "";
                DataTable gruppi_versusid = new DataTable();
                // Family and category lookup used to turn a G or S option's classification text
                // into an id; the LEFT JOIN keeps families without categories, whose idgruppo is
                // then null.
                sql = "select f.id as id_famiglia,c.id as idgruppo,famiglia,categoria from famiglia as f LEFT JOIN categorie as c on f.id=c.id_famiglia ";
                adpt1 = new MySqlDataAdapter(sql, mySqlConnection1);
                adpt1.Fill(gruppi_versusid);
                // Before rewriting, removes this sub-promo's salvadanaio values for every
                // salvadanaio named in the import, covering both the old id and its replacement.
                // For example, ids 7 and 9 with 7 mapped to 12 give the parameters
                // @idsalvadanaio0=7, @idsalvadanaio1=12 and @idsalvadanaio2=9, and the list
                // (@idsalvadanaio0,@idsalvadanaio1,@idsalvadanaio2).
                if (dt_salvadanai.Rows.Count > 0)
                {
                    DataView view = new DataView(dt_salvadanai);
                    DataTable distinctValues = view.ToTable(true, "idsalvadanaio");
                    string lista_salvadanai_premio = "";
                    int indice_salvadanaio = 0;
                    foreach (DataRow row in distinctValues.Rows)
                    {
                        string nome_parametro = "@idsalvadanaio" + indice_salvadanaio++;
                        lista_salvadanai_premio = lista_salvadanai_premio + nome_parametro + ",";
                        mySqlCommand1.Parameters.AddWithValue(nome_parametro, row["idsalvadanaio"]?.ToString() ?? "");
                         // The filter uses the id without quotes, so the id must be numeric text
                         // for the expression to parse.
                         DataRow[] dataRows = salvadanai_dasostituire.Select("id_vecchio=" + row["idsalvadanaio"]?.ToString());
                        if (dataRows.Length != 0)
                        {
                            string id_salvadanaio_asostituire = dataRows[0]["id_nuovo"]?.ToString() ?? "";
                            nome_parametro = "@idsalvadanaio" + indice_salvadanaio++;
                            lista_salvadanai_premio = lista_salvadanai_premio + nome_parametro + ",";
                            mySqlCommand1.Parameters.AddWithValue(nome_parametro, id_salvadanaio_asostituire);

                        }
                    }
                    // Drops the trailing comma; there is always at least one name here, because
                    // the table has rows.
                    lista_salvadanai_premio = "(" + lista_salvadanai_premio.Substring(0, lista_salvadanai_premio.Length - 1) + ")";
                    string sql2 = " delete from articoli_premi_salvadanai where id_artpremio in (select id from articoli_premi where id_contributo = "+id_contributo+") and idsalvadanaio in "+lista_salvadanai_premio+"";
                    mySqlCommand1.CommandText = sql2;
                    mySqlCommand1.ExecuteNonQuery();
                }
                // Each incoming article is either queued for insertion (when it is new, or for any
                // article when forza_flag is "1"), or has its prices updated through SQL collected
                // in lista_where and lista_where_salvadanai.
                foreach (DataRow row in dt_articoli.Rows)
                {
                    string codice = row["codice"]?.ToString() ?? "";
                    string tipo = row["tipo"]?.ToString() ?? "";
                    string step = row["step"]?.ToString() ?? "";
                    // For an option that has a step, all stored rows of that step are deleted
                    // first, so the step is rebuilt from the incoming rows.
                    if (!tipo.Equals("") && !step.Equals(""))
                    {
                        DataRow[] dataRow = dt_vecchia.Select("step='"+step+"'");
                        if (dataRow.Length!=0)
                        {
                            string id_contr = dataRow[0]["id_contributo"]?.ToString() ?? "";
                            string sqlf = "delete from articoli_premi where id_contributo="+id_contr+" and step=@step";
                            mySqlCommand1.CommandText = sqlf;
                            // Clearing here drops the promo, sub-promo and salvadanaio parameters
                            // added earlier, which are no longer needed.
                            mySqlCommand1.Parameters.Clear();
                            mySqlCommand1.Parameters.AddWithValue("@step", step);
                            mySqlCommand1.ExecuteNonQuery();
                            // Removing these rows from the snapshot makes the existence check
                            // below treat the articles as new, and keeps them out of the final
                            // cleanup; with forza_flag they stay in the snapshot.
                            if (!forza_flag.Equals("1")) foreach (DataRow rigaCancellata in dataRow) dt_vecchia.Rows.Remove(rigaCancellata);
                        }
                    }
                    string principale = row["principale"]?.ToString() ?? "";
                     string id_artweb = row["id"]?.ToString() ?? "";
                    // A fresh object is created for each row because each one is added to
                    // list_articoli; reusing one instance would fill the list with the same
                    // reference.
                    art_con = new articoli_contributi(ip_server, "", elenco_negozi, elenco_negozi_tutti);
                    // An article counts as existing when both codice and principale match; quotes
                    // in codice are doubled for the DataTable filter syntax.
                    DataRow[] dataRowArticoloEsiste= dt_vecchia.Select("codice='" + codice.Replace("'", "''") + "' and principale='" + principale + "'");
                    
                    if (dataRowArticoloEsiste.Length == 0 || forza_flag.Equals("1") )
                    {
                        List<valore_articoli_salvadanai> valori = new List<valore_articoli_salvadanai>();
                        // With forza_flag, an existing article is removed first and then
                        // reinserted with the incoming values.
                        if (dataRowArticoloEsiste.Length != 0)
                        {
                            //cancello vecchio articolo
                            string id_contributo1 = dataRowArticoloEsiste[0]["id_contributo"]?.ToString() ?? "";
                            string ris = art_con.cancella_articolo_dallapromo(codice, id_contributo1, mySqlConnection1);
                        }
                        art_con.id_contributo = Convert.ToInt32(id_contributo);
                        art_con.id_premio = Convert.ToInt32(id_premio);
                        art_con.codice = codice;
                        // These cells must hold integer text: a DBNull cell turns into an empty
                        // string through ToString, and Convert.ToInt32 throws FormatException on
                        // it.
                        art_con.principale = Convert.ToInt32(row["principale"]?.ToString() ?? "");
                        art_con.imei = Convert.ToInt32(row["imei"]?.ToString() ?? "");
                        art_con.scontrino = Convert.ToInt32(row["scontrino"]?.ToString() ?? "");
                        art_con.sim = Convert.ToInt32(row["sim"]?.ToString() ?? "");
                        art_con.fatturads = Convert.ToInt32(row["fatturads"]?.ToString() ?? "");
                        art_con.richiedi_dati=Convert.ToInt32(row["richiedi_sempre_dati"]?.ToString() ?? "");
                        // A majority flag only raises 0 to 1; an incoming 1 is never lowered.
                        if (art_con.fatturads == 0 & flag_fatturads) art_con.fatturads = 1;
                        art_con.tel = Convert.ToInt32(row["tel"]?.ToString() ?? "");
                        if (art_con.tel == 0 & flag_tel) art_con.tel = 1;
                        art_con.premio = Convert.ToInt32(row["premio"]?.ToString() ?? "");
                        // When forcing over an existing article, cliente_pda keeps the stored
                        // value instead of the incoming one.
                        if (dataRowArticoloEsiste.Length != 0 && forza_flag.Equals("1"))
                            art_con.clientepda = Convert.ToInt32(dataRowArticoloEsiste[0]["cliente_pda"]?.ToString() ?? "");
                        else
                            art_con.clientepda = Convert.ToInt32(row["cliente_pda"]?.ToString() ?? "");
                        if (art_con.clientepda == 0 & flag_cliente_pda) art_con.clientepda = 1;
                        art_con.formula_sconto = row["sconto"]?.ToString() ?? "";
                        art_con.formula_upfront = row["upfront"]?.ToString() ?? "";
                        art_con.formula_prezzo = row["prezzo"]?.ToString() ?? "";
                        art_con.prezzo_dinamico =Convert.ToInt32(row["prezzo_dinamico"]?.ToString() ?? "");
                        art_con.vendita = Convert.ToInt32(row["vendita"]?.ToString() ?? "");
                        art_con.isOpzione = Convert.ToInt32(row["is_opzione"]?.ToString() ?? "");
                        art_con.min = Convert.ToInt32(row["min_step"]?.ToString() ?? "");
                        art_con.max = Convert.ToInt32(row["max_step"]?.ToString() ?? "");
                        art_con.step = Convert.ToInt32(row["step"]?.ToString() ?? "");
                        art_con.step_titolo = row["titolo_step"]?.ToString() ?? "";
                        art_con.tipo = tipo;
                        // For options, codice is replaced by an id. Tipo G looks up the family by
                        // name and uses id_famiglia; tipo S expects "famiglia;categoria" and uses
                        // idgruppo. If no match is found, the original codice stays.
                        if(!tipo.Equals(""))
                        {
                            string classificazioni_opzione = row["classificazioni_opzione"]?.ToString() ?? "";
                            if(tipo.Equals("G"))
                            {
                               DataRow[] dataRowFamiglie= gruppi_versusid.Select("famiglia='"+classificazioni_opzione.Replace("'", "''")+"'");
                                if (dataRowFamiglie.Length != 0) art_con.codice = dataRowFamiglie[0]["id_famiglia"]?.ToString() ?? "";
                            }
                            else if(tipo.Equals("S"))
                            {
                                string[] vetsme = classificazioni_opzione.Split(';');
                                DataRow[] dataRowFamiglie = gruppi_versusid.Select("famiglia='" + vetsme[0].Replace("'", "''") + "' and categoria='"+vetsme[1].Replace("'", "''")+"'");
                                if (dataRowFamiglie.Length != 0) art_con.codice = dataRowFamiglie[0]["idgruppo"]?.ToString() ?? "";

                            }
                        }
                        // New articles take their salvadanaio values by web article id
                        // (id_artpremio), and each id is swapped through salvadanai_dasostituire
                        // when a mapping exists.
                        DataRow[] dataRowsaladanai = dt_salvadanai.Select("id_artpremio='" + id_artweb + "'");
                        if (dataRowsaladanai.Length != 0)
                        {
                            foreach (DataRow row1 in dataRowsaladanai)
                            {
                                string idsalvadanaio = row1["idsalvadanaio"]?.ToString() ?? "";
                                if (salvadanai_dasostituire.Rows.Count > 0)
                                {
                                    DataRow[] dataRows = salvadanai_dasostituire.Select("id_vecchio=" + idsalvadanaio);
                                    if (dataRows.Length != 0) idsalvadanaio = dataRows[0]["id_nuovo"]?.ToString() ?? "";
                                }
                                string valore= row1["valore"]?.ToString() ?? "";
                                valore_articoli_salvadanai valoreArticoliSalvadanai = new valore_articoli_salvadanai();
                                valoreArticoliSalvadanai.id_contributo = art_con.id_contributo;
                                valoreArticoliSalvadanai.codice = codice;
                                valoreArticoliSalvadanai.id_salvadanaio = Convert.ToInt32(idsalvadanaio);
                                valoreArticoliSalvadanai.valore =valore;
                                valori.Add(valoreArticoliSalvadanai);
                            }

                        }
                        art_con.valori = valori;
                        list_articoli.Add(art_con);
                    }
                    else
                    {
                        //articolo esiste e fo update del prezzo
                        List<valore_articoli_salvadanai> valori = new List<valore_articoli_salvadanai>();
                        string il_mio_id = dataRowArticoloEsiste[0]["id"]?.ToString() ?? "";
                        string upfront = dataRowArticoloEsiste[0]["upfront"]?.ToString() ?? "";
                        string upfront1 = row["upfront"]?.ToString() ?? "";
                        string prezzo = dataRowArticoloEsiste[0]["prezzo"]?.ToString() ?? "";
                        string prezzo1 = row["prezzo"]?.ToString() ?? "";
                        string check_tac = row["sconto"]?.ToString() ?? "";
                        int premio = Convert.ToInt32(row["premio"]?.ToString() ?? "");
                        // Here salvadanaio rows are matched by codice rather than by id_artpremio
                        // as in the insert branch, and codice is not quote-escaped in this filter.
                        DataRow[] dataRowsaladanai = dt_salvadanai.Select("codice='" + codice + "'");
                        if (dataRowsaladanai.Length != 0)
                        {
                            foreach (DataRow row1 in dataRowsaladanai)
                            {

                                string idsalvadanaio = row1["idsalvadanaio"]?.ToString() ?? "";
                                if (salvadanai_dasostituire.Rows.Count > 0)
                                {
                                    DataRow[] dataRows = salvadanai_dasostituire.Select("id_vecchio=" + idsalvadanaio);
                                    if (dataRows.Length != 0) idsalvadanaio = dataRows[0]["id_nuovo"]?.ToString() ?? "";
                                }
                                string valore = row1["valore"]?.ToString() ?? "";
                                valore_articoli_salvadanai valoreArticoliSalvadanai = new valore_articoli_salvadanai();
                                valoreArticoliSalvadanai.id_contributo = Convert.ToInt32(id_contributo);
                                valoreArticoliSalvadanai.codice = codice;
                                valoreArticoliSalvadanai.id_salvadanaio = Convert.ToInt32(idsalvadanaio);
                                valoreArticoliSalvadanai.valore = valore;
                                valori.Add(valoreArticoliSalvadanai);
                            }

                        }
                         
                        string sql2 = art_con.update_upfront_articolo(il_mio_id, upfront1, prezzo1, valori,premio,ref lista_where_salvadanai, check_tac);
                        lista_where = lista_where + sql2;

                    }
                }
                // The batched statements run only after all incoming rows are handled, on the same
                // command.
                if (!lista_where.Equals(""))
                {
                    mySqlCommand1.CommandText = lista_where;
                    mySqlCommand1.ExecuteNonQuery();
                }
                if (!lista_where_salvadanai.Equals(""))
                {
                    mySqlCommand1.CommandText = lista_where_salvadanai;
                    mySqlCommand1.ExecuteNonQuery();
                }
                // New articles are inserted in one call, after the deletes and updates above.
                if (list_articoli.Count > 0)
                {
                    art_con.inserisciArticoli_solonpuntocassa(list_articoli);
                }
                // Only for a sub-promo that already existed: stored principal, non-option articles
                // whose codice is missing from the import are removed. Step rows deleted earlier
                // were taken out of dt_vecchia (without forza_flag), so they are not checked
                // again.
                if (esiste_sotto)
                {
                    //controllo se tra gli articoli non c'è qualche articolo da cancellare
                    foreach (DataRow row in dt_vecchia.Rows)
                    {
                        string principale = row["principale"]?.ToString() ?? "";
                        string is_opzione_ = row["is_opzione"]?.ToString() ?? "";
                        if (principale.Equals("1") && is_opzione_.Equals("0"))
                        {
                            string codice = row["codice"]?.ToString() ?? "";
                            DataRow[] dataRow_art = dt_articoli.Select("codice='" + codice.Replace("'", "''") + "'");
                            if (dataRow_art.Length == 0)
                            {
                                string ris = art_con.cancella_articolo_dallapromo(codice, id_contributo, mySqlConnection1);
                            }

                        }
                    }
                }
                // The connection is closed here, yet the adapters below still fill, because
                // DbDataAdapter.Fill opens a closed connection and closes it again afterwards.
                mySqlConnection1.Close();
                DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                List<string> listaSql = new List<string>();
                DataTable articoliTable = new DataTable();
                // Reads back the sub-promo's articles and salvadanaio values after all changes, so
                // the generated statements match the master.
                sql = "select * from articoli_premi where id_contributo=" + id_contributo;
                adpt1 = new MySqlDataAdapter(sql, mySqlConnection1);
                adpt1.Fill(articoliTable);
                DataTable salvadanaiTable = new DataTable();
                sql = "select * from articoli_premi_salvadanai where idcontributo=" + id_contributo;
                adpt1 = new MySqlDataAdapter(sql, mySqlConnection1);
                adpt1.Fill(salvadanaiTable);
                // The deletes come before the generated inserts; run in list order, this replaces
                // the contributo's rows rather than adding duplicates.
                listaSql.Add("delete from articoli_premi where id_contributo=" + id_contributo);
                listaSql.Add("delete from articoli_premi_salvadanai where idcontributo=" + id_contributo);
                List<string> liSta1 = new Statement().crea_insert_datatable(articoliTable, "articoli_premi");
                List<string> liSta2 = new Statement().crea_insert_datatable(salvadanaiTable, "articoli_premi_salvadanai");
                listaSql = listaSql.Concat(liSta1).ToList();
                listaSql = listaSql.Concat(liSta2).ToList();
                // The collected statements are handed to scriviSqlInLocale as an ArrayList, in the
                // order built above.
                db.scriviSqlInLocale(new System.Collections.ArrayList(listaSql));
                listaSql = new List<string>();
            }
            // Also closes the connection on the non-visible path; calling Close on an already
            // closed connection is allowed.
            mySqlConnection1.Close();

        }
    }
}
