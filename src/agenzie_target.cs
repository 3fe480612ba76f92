/*
 * Serves agency shops on top of the inherited target logic. It records customer contacts on a
 * master database at "localhost" and lists them. It filters target, track and service lists by
 * their visibility flags. It builds points and activation reports for a target's period from a
 * shop database. It also checks for duplicate values and writes sale documents, first on the
 * master reached through ip_server and then on the shop database. The report methods look up the
 * shop in the all-shops table, then load a fresh target for that shop to get the period bounds and
 * working days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VellevikPcConnection;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;


namespace AlraLix
{
    public class agenzie_target:target
    {
        /// <summary>
        /// The constructor fills these three fields with the same values it passes to the base
        /// class, so later methods can build daticentri and new target objects from them.
        /// </summary>
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        string ip_server = "";
        public agenzie_target(string ip_ser,DataTable elenco_negozi_attivi,DataTable elenco_tutti_negozi)
            :base(ip_ser, elenco_negozi_attivi, elenco_tutti_negozi)
        {
            ip_server = ip_ser;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }
        /// <summary>
        /// Inserts one contatti_agenzie row per call, with no duplicate check, on the master opened
        /// for "localhost" rather than ip_server.
        /// </summary>
        public void inserisci_contatto(string nome, string cognome, string telefono, string mail, string professione,string motivo_contatto,string motivo_nonvendita,
            int id_operatore,int id_negozio)
        {
            // The contact date is today's date only, as eight digits with the year first, so the
            // time of day is not stored.
            string data_contatto = DateTime.Now.ToString("yyyyMMdd");
            Connessione conn = new Connessione();
            MySqlConnection connessione_centrale = conn.connect_master("localhost");
            MySqlCommand dbCmd = connessione_centrale.CreateCommand();

            string strSQL = "insert into contatti_agenzie(nome,cognome,telefono,mail,professione,motivo_contatto,motivo_nonvendita,data_contatto,id_operatore,id_negozio)";
            strSQL += " values(@nome,@cognome,@telefono,@mail,@professione,@motivo_contatto,@motivo_nonvendita"
                +",@data_contatto,@id_operatore,@id_negozio)";

            dbCmd.CommandText = strSQL;
            dbCmd.Parameters.AddWithValue("@nome", nome);
            dbCmd.Parameters.AddWithValue("@cognome", cognome);
            dbCmd.Parameters.AddWithValue("@telefono", telefono);
            dbCmd.Parameters.AddWithValue("@mail", mail);
            dbCmd.Parameters.AddWithValue("@professione", professione);
            dbCmd.Parameters.AddWithValue("@motivo_contatto", motivo_contatto);
            dbCmd.Parameters.AddWithValue("@motivo_nonvendita", motivo_nonvendita);
            dbCmd.Parameters.AddWithValue("@data_contatto", data_contatto);
            dbCmd.Parameters.AddWithValue("@id_operatore", id_operatore);
            dbCmd.Parameters.AddWithValue("@id_negozio", id_negozio);
            dbCmd.ExecuteNonQuery();
            connessione_centrale.Close();
        }

        public DataTable dammi_contatti()
        {
            DataTable contatti=new DataTable();

            Connessione conn = new Connessione();
            MySqlConnection connessione_centrale = conn.connect_master("localhost");

            // Inner joins drop contacts whose id_negozio has no daticentri row or whose
            // id_operatore has no operatori row. The operator's nome and cognome share their
            // column names with the contact's own nome and cognome.
            string strSQL = "select c.*,o.nome,o.cognome from (select c.*,d.nomecentro from contatti_agenzie as c join daticentri as d on c.id_negozio=d.numcodice) as c join operatori as o on c.id_operatore=o.IDdip;";

            MySqlDataAdapter da = new MySqlDataAdapter(strSQL, connessione_centrale);
            da.Fill(contatti);
            connessione_centrale.Close();
            return contatti;
        }

        /// <summary>
        /// Restituisce tutti i target che risultano attivi nel periodo e che hanno il flag "visibile pdv" abilitato
        /// </summary>
        /// <returns></returns>
        public DataTable get_target_attivi()
        {
            // The call names base explicitly because this class declares its own
            // get_target_attivi; an unqualified call would recurse into this method.
            DataTable elenco_target = base.get_target_attivi();
            // When no row matches, an empty table with the same columns is returned.
            DataRow[] righe_visibili = elenco_target.Select("visibile_pdv=1");
            // CopyToDataTable throws on an empty row array, so Clone supplies the empty,
            // same-shaped table instead.
            DataTable t_filtrata = righe_visibili.Length > 0 ? righe_visibili.CopyToDataTable() : elenco_target.Clone();

            return t_filtrata;
        }

        /// <summary>
        /// Restituisce tutti i target - anche scaduti - con il flag "visibile pdv" abilitato
        /// </summary>
        /// <returns></returns>
        public DataTable get_target()
        {
            // Starts from get_target_2's full list, so expired targets can appear here, unlike
            // get_target_attivi.
            DataTable elenco_target = dammi_target();
            // Same rule as above: no shop-visible target at all gives an empty table.
            DataRow[] righe_visibili = elenco_target.Select("visibile_pdv=1");
            DataTable t_filtrata = righe_visibili.Length > 0 ? righe_visibili.CopyToDataTable() : elenco_target.Clone();
            return t_filtrata;
        }

        //prede tutti i target utilizzando la public
        public DataTable dammi_target()
        {
            // Returns the inherited list without the visibile_pdv filter that get_target applies.
            return get_target_2();
        }

        public DataTable dammi_target_attivi()
        {
            // Gives the active list without the visibility filter that this class's
            // get_target_attivi adds.
            return base.get_target_attivi();
        }

        public DataTable dammi_piste(string id_target)
        {
            DataTable piste = getGruppi(id_target,false);
            // An empty filter keeps every row, so this only copies the table; an empty track
            // list is returned as it is.
            piste = piste.Rows.Count > 0 ? piste.Select("").CopyToDataTable() : piste;
            return piste;
        }

        public DataTable dammi_servizi(string id_target, string id_pista)
        {
            DataTable servizi = getVoci(id_target, id_pista);
            // Only services flagged visible_servizio=1 are kept; a track with none of them gives
            // an empty table.
            DataRow[] righe_servizi = servizi.Select("visibile_servizio=1");
            servizi = righe_servizi.Length > 0 ? righe_servizi.CopyToDataTable() : servizi.Clone();
            return servizi;
        }

        /// <summary>
        /// Returns a DataSet for one operator, one target and one shop. It holds per-track totals
        /// and the detail rows behind them, read from the shop database within the target's period.
        /// Points per row are qta times punti_dipendente. For example, one row with qta 2 and 3
        /// points and one with qta 1 and 5 points in the same group add up to 11.
        /// </summary>
        public DataSet dammi_datiattivazioni_dipendente(string id_target, string idoperatore,string id_negozio)
        {
            DataSet info = new DataSet();

            daticentri dati_negozio_vendita = new daticentri(elenco_negozi_tutti);
            dati_negozio_vendita.caricaMagazzinoPercodice(id_negozio);

            target t = new target(ip_server, elenco_negozi, elenco_negozi_tutti);
            t.carica_target_pv(dati_negozio_vendita.codice.ToString() ?? "", id_target);

            // Both bounds are yyyyMMdd strings and the SQL compares them inclusively (>= and <=).
            // Strings in that format sort in date order.
            string inizio = Convert.ToDateTime(t.dal_target).ToString("yyyyMMdd");
            string fine = Convert.ToDateTime(t.al_target).ToString("yyyyMMdd");

            // The shop connection uses the ip and nomedb of the record loaded by
            // caricaMagazzinoPercodice, so that call must come first.
            MySqlConnection conn_shop = new Connessione().connect_shop(dati_negozio_vendita.ip, dati_negozio_vendita.nomedb);

            // Only lines on 'CO' documents count, and only if the document is not cancelled and
            // idcentro_altropdv is 0. A line also needs stato_pratiche 0, or stato_pratiche 1 with
            // stato_target_pratica 1.
            string strSQL=" select sum(qta*c.punti_dipendente) as punti_dipendente,sum(qta*c.valenza) as valenza_dipendente,c.idgruppo,c.gruppo from (select d.* from dettagli_carscar    as d join carscar as c on (c.id=d.codiceordine) ";
            strSQL+=" and(c.idcentro = d.idcentro)  where idoperatore=@idoperatore and idcentro_altropdv = 0 and documento = 'CO' and annullato = 'NO' and datadoc>= '"+inizio+"' and datadoc<= '"+fine+
                "' and id_premio = @id_premio";
            strSQL += " and(d.stato_pratiche = 0 or(d.stato_pratiche = 1 and d.stato_target_pratica = 1))) as d join contributo_premio as c on d.id_sotto_premio = c.id group by c.idgruppo ";

            DataTable punti_per_pista = new DataTable();

            MySqlDataAdapter da = new MySqlDataAdapter(strSQL, conn_shop);
            da.SelectCommand.Parameters.AddWithValue("@idoperatore", idoperatore);
            da.SelectCommand.Parameters.AddWithValue("@id_premio", id_target);
            da.Fill(punti_per_pista);

            // Table names let callers pick the two result tables out of the DataSet by name.
            punti_per_pista.TableName = "PUNTI PER PISTA";



            // Uses the same filters as the grouped query but with no grouping, so each matching
            // detail line comes back with its document date, number and time.
            strSQL = " select datadoc,ora,numerodoc, qta,punti_dipendente,valenza,c.idgruppo,c.gruppo,c.titolo from (select d.*,c.datadoc,c.numerodoc,c.ora from dettagli_carscar    as d join carscar as c on (c.id=d.codiceordine) ";
            strSQL += " and(c.idcentro = d.idcentro)  where idoperatore=@idoperatore and idcentro_altropdv = 0 and documento = 'CO' and annullato = 'NO' and datadoc>= '" + inizio + "' and datadoc<= '" + fine +
                "' and id_premio = @id_premio";
            strSQL += " and(d.stato_pratiche = 0 or(d.stato_pratiche = 1 and d.stato_target_pratica = 1))) as d join contributo_premio as c on d.id_sotto_premio = c.id ";


             // The second adapter reuses conn_shop, which is closed only once both fills are done.
             da = new MySqlDataAdapter(strSQL, conn_shop);
            da.SelectCommand.Parameters.AddWithValue("@idoperatore", idoperatore);
            da.SelectCommand.Parameters.AddWithValue("@id_premio", id_target);

            DataTable dettagli_punti = new DataTable();
            da.Fill(dettagli_punti);

            dettagli_punti.TableName = "DETTAGLI PUNTI";
            conn_shop.Close();

            info.Tables.Add(punti_per_pista);
            info.Tables.Add(dettagli_punti);
            return info;
        }


        /// <summary>
        /// Lists the qualifying detail lines of every operator in the shop for one track (idgruppo)
        /// of the target. Each line carries the operator's name from carscar.operatore and the
        /// operator's id.
        /// </summary>
        public DataTable dammi_datiattivazioni_pista(string id_target,string id_pista, string id_negozio)
        {
            DataSet info = new DataSet();

            daticentri dati_negozio_vendita = new daticentri(elenco_negozi_tutti);
            dati_negozio_vendita.caricaMagazzinoPercodice(id_negozio);

            target t = new target(ip_server, elenco_negozi, elenco_negozi_tutti);
            t.carica_target_pv(dati_negozio_vendita.codice.ToString() ?? "", id_target);

            string inizio = Convert.ToDateTime(t.dal_target).ToString("yyyyMMdd");
            string fine = Convert.ToDateTime(t.al_target).ToString("yyyyMMdd");

            MySqlConnection conn_shop = new Connessione().connect_shop(dati_negozio_vendita.ip, dati_negozio_vendita.nomedb);

            // carscar.operatore is renamed dipendente inside the subquery and returned as
            // operatore.
            string strSQL = " select datadoc,numerodoc,ora,qta,punti_dipendente,c.idgruppo,c.gruppo,c.titolo,d.dipendente as operatore,d.idoperatore from (select d.*,c.operatore as dipendente,c.idoperatore,c.datadoc,c.numerodoc,c.ora from dettagli_carscar    as d join carscar as c on (c.id=d.codiceordine) ";
            strSQL += " and(c.idcentro = d.idcentro)  where idcentro_altropdv = 0 and documento = 'CO' and annullato = 'NO' and datadoc>= '" + inizio + "' and datadoc<= '" + fine +
                "' and id_premio = @id_premio";
            strSQL +=" and(d.stato_pratiche = 0 or(d.stato_pratiche = 1 and d.stato_target_pratica = 1))) as d join contributo_premio as c on d.id_sotto_premio = c.id  where idgruppo=@idgruppo";



            MySqlDataAdapter da = new MySqlDataAdapter(strSQL, conn_shop);
            da.SelectCommand.Parameters.AddWithValue("@id_premio", id_target);
            da.SelectCommand.Parameters.AddWithValue("@idgruppo", id_pista);
            DataTable dettagli_punti = new DataTable();
            da.Fill(dettagli_punti);
            conn_shop.Close();

            return dettagli_punti;

        }

        /// <summary>
        /// Builds one row per track of the target for one shop. Each row holds the raw and weighted
        /// activations, the shop's threshold, and a projection to the end of the period. The
        /// working-day counts used for the projection are the same in every row.
        /// </summary>
        public DataTable dammi_attivazioni(string id_target, string id_negozio)
        {

            //-----------------------------DATI TARGET---------------------
            DataTable dati = new DataTable();

            // One-row table holding only the shop code; it is passed on as the shop list for
            // dammi_elaborazione_pista_target.
            dati.Columns.Add("numcodice");
            dati.Rows.Add();
            dati.Rows[dati.Rows.Count - 1]["numcodice"] = id_negozio;

            //---------------------------------------------------

            DataTable punti_per_pista = new DataTable();
            DataTable dettagli_punti=new DataTable();


            DataTable giorni = new DataTable();
            giorni.Columns.Add("idcentro");
            giorni.Columns.Add("nomecentro");
            giorni.Columns.Add("giorni_apertura");
            giorni.Columns.Add("giorni_lavorati");

            daticentri dati_negozio_vendita=new daticentri(elenco_negozi_tutti);
            dati_negozio_vendita.caricaMagazzinoPercodice(id_negozio);

            DataRow rw = giorni.NewRow();


            target t = new target(ip_server, elenco_negozi, elenco_negozi_tutti);
            t.carica_target_pv(dati_negozio_vendita.codice.ToString() ?? "", id_target);


            rw["idcentro"] = id_negozio;
            rw["nomecentro"] = dati_negozio_vendita.magazzino;

            string inizio = Convert.ToDateTime(t.dal_target).ToString("yyyyMMdd");
            string fine = Convert.ToDateTime(t.al_target).ToString("yyyyMMdd");

            double giorni_apertura=0;
            double giorni_lavorati=0;

            // A positive giorni_lavorativi on the target supplies the open days, and the worked
            // days come from dammi_giorni_lavorati_negozio. Otherwise calendar days are used.
            if (t.giorni_lavorativi > 0)
            {
                rw["giorni_apertura"] = t.giorni_lavorativi;
                giorni_apertura = t.giorni_lavorativi;

                giorni_lavorati = t.dammi_giorni_lavorati_negozio(inizio, fine, dati_negozio_vendita);
                rw["giorni_lavorati"] = giorni_lavorati;
            }
            else
            {
                DateTime a = Convert.ToDateTime(t.dal_target);
                // Period length counts both ends. For example, a period from the 1st to the 30th
                // of a month gives 29 + 1 = 30.
                double diff = Convert.ToDateTime(t.al_target).Subtract(a).Days + 1;

                DateTime b = DateTime.Now;
                // Elapsed days are the whole days since the period start; TimeSpan.Days truncates,
                // so 10.7 days gives 10.
                double diff1 = b.Subtract(a).Days;

                rw["giorni_apertura"] = diff;
                rw["giorni_lavorati"] = diff1;

                giorni_apertura = diff;
                giorni_lavorati = diff1;

            }

            // Both branches set these row cells, so the values are read back from the row, which
            // holds them for every track.
            double g_apertura = Convert.ToDouble(rw["giorni_apertura"]);
            double g_lavorati = Convert.ToDouble(rw["giorni_lavorati"]);

            giorni.Rows.Add(rw);

            DataTable attivazioni_x_pista = new DataTable();

            // The loop below reads idgruppo, totale and valenza from each row of the returned
            // table.
            DataTable punti = t.dammi_elaborazione_pista_target(id_target, dati, t.dal_target, t.al_target, elenco_negozi, false,giorni,ref attivazioni_x_pista);

            DataTable piste=dammi_piste(id_target);

            DataTable tabellaelaborata = new DataTable();
            // Columns added by name only are string columns, so every number written into this
            // table is stored as text.
            tabellaelaborata.Columns.Add("idpista");
            tabellaelaborata.Columns.Add("nomepista");
            tabellaelaborata.Columns.Add("attivazioni");
            tabellaelaborata.Columns.Add("attivazioni_convalenza");
            tabellaelaborata.Columns.Add("giorni_lavorativi");
            tabellaelaborata.Columns.Add("giorni_lavorati");
            tabellaelaborata.Columns.Add("soglia");
            tabellaelaborata.Columns.Add("attivazioni_proiezione");
            tabellaelaborata.Columns.Add("percentuale_proiezione");
            tabellaelaborata.Columns.Add("media_giorno");

            // Every track produces an output row; a track with an empty id adds a row with all
            // cells left empty.
            foreach (DataRow riga in piste.Rows)
            {
                DataRow riga_out = tabellaelaborata.NewRow();
                
                double tot_attivazioni=0;
                double tot_attivazioni_convalenza = 0;

                string nome_pista=riga["gruppo"]?.ToString()??"";
                string id_pista=riga["id"]?.ToString()??"";

                if (!id_pista.Equals(""))
                {
                    DataTable soglie_negozi = t.dammi_soglienegozi_pista(id_pista);

                    riga_out["idpista"] = id_pista;
                    riga_out["nomepista"] = nome_pista;

                    // The track id is pasted into the filter unquoted, so the expression compares
                    // idgruppo with the id's text as written.
                    DataRow[] tabelle_punti_righe = punti.Select("idgruppo=" + id_pista);
                    foreach (DataRow punto in tabelle_punti_righe)
                    {
                        double att = Convert.ToDouble(punto["totale"]);
                        double attcnv = Convert.ToDouble(punto["valenza"]);

                        tot_attivazioni += att;
                        // The weighted total multiplies each row's count by its valenza. Rows
                        // (totale 4, valenza 1.5) and (totale 2, valenza 1) give attivazioni 6 and
                        // attivazioni_convalenza 8.
                        tot_attivazioni_convalenza += att * attcnv;
                    }

                    riga_out["attivazioni"] = tot_attivazioni;
                    riga_out["attivazioni_convalenza"] = tot_attivazioni_convalenza;
                    riga_out["giorni_lavorativi"] = g_apertura;
                    riga_out["giorni_lavorati"] = g_lavorati;

                    //--------SUPPORTO DI SOGLIA---------
                    double soglia = 0;

                    // Only the first row matching both this shop and this track is used; with no
                    // match the threshold stays 0.
                    DataRow[] tabella_soglia = soglie_negozi.Select("idnegozio=" + id_negozio + " and idgruppo=" + id_pista);
                    if (tabella_soglia.Length > 0)
                        soglia = Convert.ToDouble(tabella_soglia[0]["soglia"]);

                    riga_out["soglia"] = soglia;

                    //-------PROIEZIONI----------------
                    double proiez_att = tot_attivazioni_convalenza * 100;
                    // The projection equals weighted total × open days / worked days. With 8
                    // weighted, 10 worked and 25 open, percentuale_atteso is 40 and the projection
                    // is 800 / 40 = 20. With doubles nothing throws: zero worked days gives
                    // Infinity, or NaN when the weighted total is also 0.
                    double percentuale_atteso = (g_lavorati / g_apertura) * 100;

                    double att_proiettate = proiez_att / percentuale_atteso;
                    riga_out["attivazioni_proiezione"] = att_proiettate;

                    if (soglia > 0)
                    {
                        // Continuing the example with a threshold of 16: the forecast is 20 × 100
                        // / 16 = 125 percent. The remainder is 16 − 8 = 8, spread over 25 − 10 =
                        // 15 days, about 0.53 a day. Equal open and worked days make the daily
                        // average infinite or NaN.
                        double perc_prevista = att_proiettate * 100 / soglia;
                        double rimanenze_soglia = soglia - tot_attivazioni_convalenza;

                        double media_giorni = rimanenze_soglia / (g_apertura - g_lavorati);

                        riga_out["percentuale_proiezione"] = perc_prevista;
                        riga_out["media_giorno"] = media_giorni;

                    }
                    else
                    {
                        // Without a threshold no forecast is made and both cells are set to the
                        // text "0".
                        riga_out["percentuale_proiezione"] = "0";
                        riga_out["media_giorno"] = "0";
                    }
                }

                tabellaelaborata.Rows.Add(riga_out);

            }


            return tabellaelaborata;
        }

        /// <summary>
        /// Esegue la verifica se il dato è gia stato inserito a sistema
        /// </summary>
        /// <param name="tipo_dato">imei/sim/ftv</param>
        /// <param name="dato">Valore dato</param>
        /// <param name="numcentro">Codice negozio</param>
        /// <returns></returns>
        public bool dato_gia_inserito(string tipo_dato,string dato,string numcentro)
        {
            // Returns true when at least one non-cancelled detail line in the shop database
            // already has the value in the named column. Documents of every type are counted. The
            // column name is written into the SQL inside backticks, with any backtick doubled so
            // the name stays one identifier; the value itself is passed as a parameter.
            bool gia_inserito = false;

            daticentri dati_negozio_vendita = new daticentri(elenco_negozi_tutti);
            dati_negozio_vendita.caricaMagazzinoPercodice(numcentro);

            //CONTROLLO SE IL DATO SIM,IMEI,FATT GIA' CI SONO
            MySqlConnection conn_new = new Connessione().connect_shop(dati_negozio_vendita.ip, dati_negozio_vendita.nomedb);
            MySqlCommand dbCmd2 = conn_new.CreateCommand();

            string strSQL="select count(*) as conta from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where annullato='NO' and d.`"+tipo_dato.Replace("`","``")+"`=@dato";

            dbCmd2.CommandText=strSQL;
            dbCmd2.Parameters.AddWithValue("@dato", dato);
            MySqlDataReader rdr2=dbCmd2.ExecuteReader();
            int contatore=0;
            while(rdr2.Read())
            {
                // count(*) yields exactly one row, so the loop assigns the count once.
                contatore=Convert.IsDBNull(rdr2["conta"])?0:Convert.ToInt32(rdr2["conta"]);
            }
            rdr2.Close();
            conn_new.Close();

            gia_inserito=contatore>0;


            return gia_inserito;
        }

        /// <summary>
        /// Inserisce la pratica nel pdv e SOLO SE presente e rintracciabile anche sul server
        /// </summary>
        /// <param name="idoperatore">Id operatore</param>
        /// <param name="nomeoperatore">Nome operatore</param>
        /// <param name="numcentro">Numcodice negozio</param>
        /// <param name="magazzino">Nome negozio</param>
        /// <param name="elenco_dettagli">Elenco articoli/caratteristiche presenti nel documento</param>
        /// <returns></returns>
        public bool inserimento_pratica(string idoperatore,string nomeoperatore,string numcentro,string magazzino,List<dettagli_doc> elenco_dettagli,string data_vendita)
        {
            // Writes the document header to the master database at ip_server first. It then writes
            // the same header, with the master's generated id, to the shop database, followed by
            // the detail lines. The method returns true only after every statement has run. No
            // transaction spans the two connections, so an exception after the master insert
            // leaves that header in place, and the exception reaches the caller instead of a false
            // result.
            bool inserimento_effettuato=false;

            daticentri dati_negozio_vendita = new daticentri(elenco_negozi_tutti);
            dati_negozio_vendita.caricaMagazzinoPercodice(numcentro);

            MySqlConnection conn = new Connessione().connect_master(ip_server);
            MySqlCommand dbCmd = conn.CreateCommand();

            MySqlConnection conn_new = new Connessione().connect_shop(dati_negozio_vendita.ip, dati_negozio_vendita.nomedb);

            string data_sist = DateTime.Now.ToString("yyyyMMdd");


            // An empty sale date means today. The time and movement stamp always use the current
            // moment, whichever date is chosen.
            if(!data_vendita.Equals(""))
                data_sist = Convert.ToDateTime(data_vendita).ToString("yyyyMMdd");

            string ora_sist = DateTime.Now.ToString("HH:mm:ss");
            string data_movimento = DateTime.Now.ToString("yyyyMMddHHmmss");

            // Numbering is per shop and per date of 'CO' documents on the master. A maximum of 41
            // gives 42; no rows gives NULL, read as 0, so the first document of a day is 1.
            string strSQL = "select max(numerodoc) as numdoc from carscar where datadoc=@datadoc and documento='CO' and idcentro=@idcentro";
            dbCmd.CommandText = strSQL;
            dbCmd.Parameters.AddWithValue("@datadoc", data_sist);
            dbCmd.Parameters.AddWithValue("@idcentro", numcentro);
            MySqlDataReader rdr = dbCmd.ExecuteReader();
            int numerodoc = 0;

            while (rdr.Read())
            {
                numerodoc = Convert.IsDBNull(rdr["numdoc"]) ? 0 : Convert.ToInt32(rdr["numdoc"]);
            }
            rdr.Close();
            numerodoc++;

            strSQL = "insert into carscar(idcentro,documento,numerodoc,datadoc,magazzino,operatore,ora,data_movimento,idoperatore) values(";
            strSQL += "@idcentro,'CO',@numerodoc,@datadoc,@magazzino";
            strSQL += ",@operatore,@ora,@data_movimento,@idoperatore);select last_insert_id();";

            MySqlCommand dbCmd1 = new MySqlCommand(strSQL, conn);
            dbCmd1.Parameters.AddWithValue("@idcentro", numcentro);
            dbCmd1.Parameters.AddWithValue("@numerodoc", numerodoc);
            dbCmd1.Parameters.AddWithValue("@datadoc", data_sist);
            dbCmd1.Parameters.AddWithValue("@magazzino", dati_negozio_vendita.magazzino);
            dbCmd1.Parameters.AddWithValue("@operatore", nomeoperatore);
            dbCmd1.Parameters.AddWithValue("@ora", ora_sist);
            dbCmd1.Parameters.AddWithValue("@data_movimento", data_movimento);
            dbCmd1.Parameters.AddWithValue("@idoperatore", idoperatore);
            // The batch's only result set comes from last_insert_id(), so ExecuteScalar returns
            // the id the master just generated.
            string progressivo = dbCmd1.ExecuteScalar().ToString();


            strSQL = "insert into carscar(id,idcentro,documento,numerodoc,datadoc,magazzino,operatore,ora,data_movimento,idoperatore) values(";
            strSQL += "@id,@idcentro,'CO',@numerodoc,@datadoc,@magazzino";
            strSQL += ",@operatore,@ora,@data_movimento,@idoperatore);select last_insert_id();";

            MySqlCommand dbCmd2 = new MySqlCommand(strSQL, conn_new);
            // The shop header is given the master's id explicitly, so both databases hold the
            // document under the same id, and detail lines refer to it through CodiceOrdine.
            dbCmd2.Parameters.AddWithValue("@id", progressivo);
            dbCmd2.Parameters.AddWithValue("@idcentro", numcentro);
            dbCmd2.Parameters.AddWithValue("@numerodoc", numerodoc);
            dbCmd2.Parameters.AddWithValue("@datadoc", data_sist);
            dbCmd2.Parameters.AddWithValue("@magazzino", dati_negozio_vendita.magazzino);
            dbCmd2.Parameters.AddWithValue("@operatore", nomeoperatore);
            dbCmd2.Parameters.AddWithValue("@ora", ora_sist);
            dbCmd2.Parameters.AddWithValue("@data_movimento", data_movimento);
            dbCmd2.Parameters.AddWithValue("@idoperatore", idoperatore);
            // The shop batch also selects last_insert_id(), but ExecuteNonQuery discards that
            // result.
            dbCmd2.ExecuteNonQuery();

            int contariga = 0;

            foreach (dettagli_doc r in elenco_dettagli)
            {
                // id_riga numbers the lines from 1 in list order; every line is written with qta
                // 1.
                contariga++;

                strSQL = "insert into dettagli_carscar(idcentro,CodiceOrdine,Codice,qta,id_riga,id_premio,id_sotto_premio,imei,sim,fatturaDS,ntelefono,operatore) values";
                strSQL += " (@idcentro,@codiceordine,@codice,1,@id_riga," + 
                    "@id_premio,@id_sotto_premio,@imei,@sim,@fatturads,@ntelefono,@operatore)";

                dbCmd2.CommandText = strSQL;
                // The command is reused for each line, so the previous parameters must be cleared
                // before the same names are added again.
                dbCmd2.Parameters.Clear();
                // The line's idcentro comes from the item itself, not from numcentro.
                dbCmd2.Parameters.AddWithValue("@idcentro", r.idcentro.ToString());
                dbCmd2.Parameters.AddWithValue("@codiceordine", progressivo);
                dbCmd2.Parameters.AddWithValue("@codice", r.cod_articolo);
                dbCmd2.Parameters.AddWithValue("@id_riga", contariga);
                dbCmd2.Parameters.AddWithValue("@id_premio", r.id_premio);
                dbCmd2.Parameters.AddWithValue("@id_sotto_premio", r.id_sottopremio);
                dbCmd2.Parameters.AddWithValue("@imei", r.imei);
                dbCmd2.Parameters.AddWithValue("@sim", r.sim);
                dbCmd2.Parameters.AddWithValue("@fatturads", r.fatt_ds);
                dbCmd2.Parameters.AddWithValue("@ntelefono", r.numtel);
                dbCmd2.Parameters.AddWithValue("@operatore", r.operatore);
                dbCmd2.ExecuteNonQuery();
            }

            conn_new.Close();
            conn.Close();

            inserimento_effettuato = true;

            return inserimento_effettuato;
        }

     
    }
}
