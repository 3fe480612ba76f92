/*
 * Handles three kinds of back-office work against a master MySQL server and the per-shop
 * databases. A flag row in the master's version table gates the target processing run:
 * controlla_elaboratarget_avviato takes or clears the flag, and termina_elaborazione_target
 * releases it. trasferimento_Vendita_altropdv resolves two shop codes and passes the sale to
 * genera_trasferimenti_vendita_altropdv. That method splits the item strings by the sign of their
 * total and calls salva_documento_Venditaaltropdv for each non-empty direction, under one master
 * transaction plus a transaction on the sending shop. prepara_html_chiusure collects the day's
 * takings of open shops through get_testate_vendite_giorno and inserimento_valori_delGiorno, then
 * appends per-shop detail from html_dettagli_scontrini or html_dati_vendite. The server address
 * and shop tables given to the constructor are the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using System.Collections;
using System.Data;

namespace AlraLix
{
    /// <summary>
    /// Holds only the master address and the two shop tables. Methods open their own connections as
    /// needed, so one instance can serve several calls in sequence.
    /// </summary>
    public class UtilityServer
    {
         /// <summary>
         /// Address of the master server, passed to Connessione.connect_master and to every helper
         /// object built in this class.
         /// </summary>
         private string ip_server="";
         /// <summary>
         /// Shop table searched by numcodice, nomecentro and aperto; the reads here expect the
         /// columns numcodice, ragionesociale, aperto, iplocal, nomedb and nomecentro.
         /// </summary>
         private DataTable elenco_negozi = null;
         /// <summary>
         /// Wider shop table, handed only to puntiVendita and salvadanai.
         /// </summary>
         private DataTable elenco_negozi_tutti = null;
        public UtilityServer(string ip_ser,DataTable elenco_pv,DataTable elenco_pv_tutti) { 
            elenco_negozi = elenco_pv;
            elenco_negozi_tutti = elenco_pv_tutti; 
            ip_server = ip_ser;
        }
        #region Utility Target
        /// <summary>
        /// Builds nothing from the data set; the result is the empty string.
        /// </summary>
        public string prepara_html_target(DataSet target)
        {
            string html = "";
            return html;
        }
        /// <summary>
        /// Releases the flag that controlla_elaboratarget_avviato takes. With vendite false the
        /// start time is also reset to now, so the 60-minute staleness check counts from this
        /// release; with vendite true the stored start time is kept.
        /// </summary>
        public void termina_elaborazione_target(bool vendite) {
            MySqlConnection m = new Connessione().connect_master(ip_server);
            string sql = "update version set inlavorazione_elaboratarget=0,start_elaboratarget=now()";
            if (vendite)
                sql = "update version set inlavorazione_elaboratarget=0";
            MySqlCommand cmd = m.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
            m.Close();
        }
        /// <summary>
        /// Works as a try-acquire on the flag: true means the caller may proceed, false means it
        /// may not. Errors are caught, so the method reports failure by returning false instead of
        /// throwing.
        /// </summary>
        public bool controlla_elaboratarget_avviato(string cliente,bool vendite)
        {
            bool ritorno = false;
            try
            {
                MySqlConnection m = new Connessione().connect_master(ip_server  );
                string sql = "select  inlavorazione_elaboratarget,start_elaboratarget from version";
                MySqlCommand cmd = m.CreateCommand();
                cmd.CommandText = sql;
                MySqlDataReader dbreader = cmd.ExecuteReader();
                string val = "";
                DateTime start = DateTime.Now;
                // If the version table holds several rows, the last one read wins. If it holds
                // none, val stays empty, so neither "0" branch matches, and start stays at now,
                // which keeps the staleness branch from firing.
                while (dbreader.Read())
                {
                    // A null flag counts as free ("0"). A null start counts as now, which makes
                    // the run look just started.
                    val = Convert.IsDBNull(dbreader["inlavorazione_elaboratarget"]) ? "0" : Convert.ToString(dbreader["inlavorazione_elaboratarget"]);
                    start  = Convert.IsDBNull(dbreader["start_elaboratarget"])?DateTime.Now:Convert.ToDateTime(dbreader["start_elaboratarget"]);
                }
                    dbreader.Close();
                    // Free flag on a normal run: the flag is taken and the start time used by the
                    // staleness check below is stamped.
                    if (val.Equals("0") && !vendite)
                {
                    cmd.CommandText = "update version set inlavorazione_elaboratarget=1,start_elaboratarget=now()";
                    cmd.ExecuteNonQuery();
                    ritorno = true;
                }
                else if (val.Equals("0") & vendite)
                {
                    cmd.CommandText = "update version set inlavorazione_elaboratarget=1";
                    cmd.ExecuteNonQuery();
                    ritorno = true;
                }
                else if (DateTime.Now.Hour == 8 && DateTime.Now.Minute >= 25 && DateTime.Now.Minute <= 59){
                    cmd.CommandText = "update version set inlavorazione_elaboratarget=0";
                    cmd.ExecuteNonQuery();
                    ritorno = true;
                }
                else
                {
                    // Stale run: more than 60 minutes since start, with the hour at 0 or between 9
                    // and 23. At 10:30 with start 09:15 (75 minutes) the flag is cleared, true is
                    // returned and a mail names the customer and the start time. At 03:00 the same
                    // age gives false.
                    if (DateTime.Now.Subtract(start).TotalMinutes > 60 &&(DateTime.Now.Hour <1 || DateTime.Now.Hour > 8))
                    {
                        cmd.CommandText = "update version set inlavorazione_elaboratarget=0";
                        cmd.ExecuteNonQuery();
                        ritorno = true;
                        new email().sendMail("zalrovia@vendor.example", "ZALROVIA ", "software@vendor.example", "CONTROLLO ELABORA TARGET  " + cliente, "ELABORA TARGET DEL CLIENTE " + cliente + " RIAVVIATO PERCHE' FERMO DA " + start.ToString(), null, "");
                    }
                }
                m.Close();
            }
            catch (Exception ex)
            {
                // Any exception leads to a false result; the error mail carrying the exception
                // message is sent only outside 01:00–08:59.
                if(DateTime.Now.Hour<1 || DateTime.Now.Hour>8)
                   new email().sendMail("zalrovia@vendor.example", "ZALROVIA ", "software@vendor.example", "ERRORE CONTROLLO ELABORA TARGET  " + cliente, "ERRORE CONTROLLO ELABORA TARGET  " + cliente +" "+ex.Message, null, "");
            }
            return ritorno;
        }
        #endregion
        #region Utility Vendite
        /// <summary>
        /// Returns 2 when both centres resolve to the same ragionesociale, 1 when the documents
        /// were generated, and -1 when a centre is unknown or generation returned false. Exceptions
        /// from generation reach the caller.
        /// </summary>
        public int trasferimento_Vendita_altropdv(string id, string idcentro,List<string> elenco_articoli,string     idcentro_altropdv,string idoperatore,string operatore,string codice_iva,string tipodoc )
        {
            int id_ritorno = -1;
            string pdv_ori = "";
            string pdv_destinazione  = "";
            // Only the first matching shop row supplies the name; an unknown code leaves the name
            // empty.
            DataRow[] row = elenco_negozi.Select("numcodice='" + idcentro + "'");
            if (row.Length != 0)
                pdv_ori = row[0]["ragionesociale"]?.ToString() ?? "";
            DataRow[] row2 = elenco_negozi.Select("numcodice='" + idcentro_altropdv + "'");
            if (row2.Length != 0)
                pdv_destinazione = row2[0]["ragionesociale"]?.ToString() ?? "";
            // Because unknown codes give empty names, two unknown codes compare equal and also
            // yield 2.
            if (pdv_ori.Equals(pdv_destinazione))
                id_ritorno = 2;
            else if (!pdv_ori.Equals("") && !pdv_destinazione.Equals(""))
            {
                trasferimento objtr = new trasferimento(ip_server,elenco_negozi, null, null);

                if (genera_trasferimenti_vendita_altropdv(id, idcentro, elenco_articoli, idcentro_altropdv, idoperatore, operatore, codice_iva,  tipodoc))
                    id_ritorno = 1;
            }
            else
                id_ritorno = -1;
           return id_ritorno;
        }
        /// <summary>
        /// Items arrive as "code;description;total;vat[;imei]". Positive-total lines move from
        /// idcentro to idcentro_altropdv, negative-total lines (made positive) move back the other
        /// way, and zero lines are dropped. Returns false only when a centre code is empty;
        /// failures are rethrown.
        /// </summary>
        private bool genera_trasferimenti_vendita_altropdv(string id, string idcentro,List<string> articoli,string      idcentro_altropdv, string idoperatore,string operatore,string codice_iva,string tipodoc_venditaaltropdv)
        {
            bool risultato = false;
            MySqlConnection myc = new Connessione().connect_master(ip_server);
            List<dettagli_trasferimento> elenco_articoli = new List<dettagli_trasferimento>();
            // First pass keeps positive totals, each at quantity 1 with the total as cost.
            // Example: "X1;Phone;150;22;3561" gives description "Phone(3561)", IMEI 3561 and cost
            // 150. Strings with fewer than four fields throw IndexOutOfRangeException, and totals
            // parse with the current culture.
            foreach (string s in articoli)
            {
               dettagli_trasferimento dtr = new dettagli_trasferimento();
                //0 - CODICE   - 1 - descrizione  - 2- totale riga  3 - IVA - 4 IMEI
                string[] sarr = s.Split(new char[]{';'});
              dtr.codice = sarr[0];
              dtr.descrizione = sarr[1];
              dtr.iva_vendita = sarr[3];
              if (sarr.Length > 4)
              {
                  dtr.imei = sarr[4];
                  dtr.descrizione = dtr.descrizione + "(" + dtr.imei + ")";
              }
              dtr.qta = 1;
              double costo=Convert.ToDouble(sarr[2]);
              dtr.costo_calcolato=costo;
              if (costo> 0)
                  elenco_articoli.Add(dtr);
            }
            string mag_ori = idcentro  ;
            string mag_dest = idcentro_altropdv ;
   
            if(!mag_ori.Equals("") && !mag_dest.Equals(""))
            {
                try
                {
                // Each daticentri turns a centre code into the shop's ip and nomedb plus the
                // magazzino, codice and codice_cliente that the document header and lines use.
                daticentri objmag = new daticentri(elenco_negozi);
                daticentri objmag_dest = new daticentri(elenco_negozi);
                objmag.caricaMagazzinoPercodice (mag_ori );
                objmag_dest.caricaMagazzinoPercodice( mag_dest );

                    // The master transaction stays open across both passes and commits only at the
                    // end, so the master-side writes of both documents commit together.
                    MySqlTransaction MyTran_magazzino = myc.BeginTransaction();

                    // Shop-side writes go through a transaction on the sending shop's own
                    // database.
                    MySqlConnection Conn = new Connessione().connect_shop (objmag.ip,objmag.nomedb);
                    MySqlTransaction MyTran_magazzino_mittente = Conn.BeginTransaction();
                try
                {
                    // With no positive lines no document is written, but the empty shop
                    // transaction is still committed.
                    if (elenco_articoli.Count > 0)
                    {
                        //genera bolla trasferimento  dal punto vendita originale al magazzino
                        salva_documento_Venditaaltropdv(MyTran_magazzino,MyTran_magazzino_mittente, objmag, objmag_dest, operatore, "", elenco_articoli, codice_iva, id, idcentro, tipodoc_venditaaltropdv);
                    }

                    // The first shop transaction commits here, before the second pass begins. A
                    // later failure rolls back the master transaction and the current shop
                    // transaction, but this commit stays.
                    MyTran_magazzino_mittente.Commit();
                    Conn.Close();

                    // Re-parsing gives fresh item objects, untouched by the changes
                    // salva_documento_Venditaaltropdv makes to codice and descrizione of the first
                    // list.
                    elenco_articoli = new List<dettagli_trasferimento>();
                    foreach (string s in articoli)
                    {
                        dettagli_trasferimento dtr = new dettagli_trasferimento();
                        //0 - CODICE   - 1 - descrizione  - 2- totale riga  3 - IVA - 4 IMEI
                        string[] sarr = s.Split(new char[]{';'});
                        dtr.codice = sarr[0];
                        dtr.descrizione = sarr[1];
                        dtr.iva_vendita = sarr[3];
                        if (sarr.Length > 4)
                        {
                            dtr.imei = sarr[4];
                            dtr.descrizione = dtr.descrizione + "(" + dtr.imei + ")";
                        }
                        dtr.qta = 1;
                        double costo = Convert.ToDouble(sarr[2]);
                        dtr.costo_calcolato = costo;
                        // Only negative totals qualify, and the sign is flipped so the document
                        // carries a positive amount; for example, a total of -20 is moved back at
                        // cost 20.
                        if (costo < 0)
                        {
                            dtr.costo_calcolato *= -1;
                            elenco_articoli.Add(dtr);
                        }
                    }
                    // Roles swap: the other shop becomes the sender, so the shop transaction below
                    // opens on its database, and the original shop receives.
                    mag_ori = idcentro_altropdv;
                    mag_dest = idcentro;
                    objmag = new daticentri(elenco_negozi);
                    objmag_dest = new daticentri(elenco_negozi);
                    objmag.caricaMagazzinoPercodice(mag_ori);
                    objmag_dest.caricaMagazzinoPercodice(mag_dest);

                    Conn = new Connessione().connect_shop(objmag.ip, objmag.nomedb);
                    MyTran_magazzino_mittente = Conn.BeginTransaction();
                    if (elenco_articoli.Count > 0)
                    {
                        // The same sale id and idcentro are passed as in the first pass, so both
                        // documents refer to the originating sale.
                        salva_documento_Venditaaltropdv(MyTran_magazzino, MyTran_magazzino_mittente, objmag, objmag_dest, operatore, "", elenco_articoli, codice_iva, id, idcentro, tipodoc_venditaaltropdv);
                    }
                    
                    
                    MyTran_magazzino_mittente.Commit();
                    Conn.Close();

                    // The master commits last, only after both shop transactions have committed.
                    MyTran_magazzino.Commit();
                    myc.Close();
                    risultato = true;
                }catch(Exception e)
                {
                    // Both transactions are rolled back and the exception is rethrown, so callers
                    // see the failure rather than a false result.
                    MyTran_magazzino.Rollback();
                    MyTran_magazzino_mittente.Rollback();
                    throw e;
                }
                }catch(Exception e)
                {
                    throw e;
                }
            }
            else
                return false;
            return risultato;
        }
        /// <summary>
        /// Builds and inserts one transfer document. The header comes from the document-type
        /// configuration and the receiving shop's customer record; there is one line per item plus
        /// the gross total. inserisciDocumento writes it through both transactions.
        /// </summary>
        private void salva_documento_Venditaaltropdv(MySqlTransaction MyTran, MySqlTransaction MyTran_mitt, daticentri objmag_mittente, daticentri objmag_destinatario, string operatore, string note, List<dettagli_trasferimento> dettagli_tr, string codice_iva, string idvendita, string idcentro_vendita, string tipodocumento)
        {
            MySqlConnection Conn = MyTran.Connection;

            // The VAT table is loaded once and searched per line by code to obtain the rate.
            DataTable ivati = new config_global(ip_server).iva("");
            bool scarico = false;
          
            documento obj_documenti = new documento(ip_server,elenco_negozi,  elenco_negozi, objmag_mittente);
                obj_documenti.tipo = tipodocumento;
               // Requires a tipo_movimenti row whose codice equals tipodocumento; with none, the
               // [0] index throws IndexOutOfRangeException.
               obj_documenti.dtr_tipoMov =  new config_global(ip_server).tipo_movimenti().Select("codice='" + tipodocumento + "'")[0];
                // The number comes from the numbering of this document type for the current
                // calendar year, following the type's SEGUI_NUMERAZIONE setting.
                obj_documenti.numero = obj_documenti.dammi_numero_documento(tipodocumento, obj_documenti.dtr_tipoMov["SEGUI_NUMERAZIONE"]?.ToString() ?? "", DateTime.Now.Year, "", false).ToString() ?? "";
                string suffisso_numero = obj_documenti.dtr_tipoMov["SUFFISSO_NUMERAZIONE"].ToString() ?? "";
                string suffisso_doc_selezionato = obj_documenti.dtr_tipoMov["suffisso_doc"].ToString() ?? "";
                // When SUFFISSO_NUMERAZIONE is "1", the suffix comes from suffisso_doc, else from
                // cod_part_doc, else from the sender's code. For example, with both empty and
                // sender code 12 the suffix is "/12".
                if (suffisso_numero.Equals("1"))
                {
                    if (!suffisso_doc_selezionato.Equals(""))
                    {
                        obj_documenti.suffisso_numero_doc = "/" + suffisso_doc_selezionato;
                    }
                    else
                    {
                        if (objmag_mittente.cod_part_doc .Equals(""))
                        {
                            obj_documenti.suffisso_numero_doc = "/" + objmag_mittente.codice  ;
                        }
                        else
                        {
                            obj_documenti.suffisso_numero_doc = "/" + objmag_mittente.cod_part_doc ;
                        }
                    }
                }
                cliente obj_cliente = new cliente(ip_server,elenco_negozi,  elenco_negozi  );
                // The customer placed on the document is the receiving shop's own customer code.
                obj_cliente.codice_cliente = objmag_destinatario.codice_cliente.ToString();
                obj_cliente.getClienteByCodice(obj_cliente.codice_cliente );
                obj_documenti.codice_anagrafica = obj_cliente.codice_cliente;
                obj_documenti.piva = obj_cliente.pi;
                obj_documenti.ragione_sociale = obj_cliente.ragioneSociale;
                obj_documenti.cognome = obj_cliente.cognome;
                obj_documenti.nome = obj_cliente.nome;
                obj_documenti.nazione = obj_cliente.nazione;
                obj_documenti.indirizzo = obj_cliente.indirizzo;
                obj_documenti.cap = obj_cliente.cap;
                obj_documenti.localita = obj_cliente.localita;
                obj_documenti.prov = obj_cliente.provincia;

               DataTable dt_indirizzi_spedizione = new DB_Utility(ip_server, elenco_negozi).dammi_indirizzi_spedizione_negozi(  );
               DataRow[] cercapuntovendita = null;
               // A shipping address is set only when a row matches the receiver's code in
               // carscarkey; otherwise the documento default stays.
               if ((cercapuntovendita = dt_indirizzi_spedizione.Select("carscarkey='" +objmag_destinatario.codice.ToString() + "'")).Length != 0)
                   obj_documenti.indirizzo_spedizione = cercapuntovendita[0]["indirizzo"]?.ToString() ?? "";
                obj_documenti.obj_magazzino = objmag_mittente;
                obj_documenti.operatore = operatore;
               obj_documenti.data = System.DateTime.Now.ToString("yyyyMMdd");
                obj_documenti.magazzino = objmag_mittente.magazzino ;
                obj_documenti.note = note;
                // Causale is fixed to VAP; mag_Da is the sender's warehouse and mag_A the
                // receiver's.
                obj_documenti.causale = "VAP";
                obj_documenti.mag_Da = objmag_mittente.magazzino;
                obj_documenti.mag_A = objmag_destinatario.magazzino;
               
                List<dettagli_doc> detDoc = new List<dettagli_doc>();
                int index_riga = 0;
                double TotLordo = 0;
              
                foreach (dettagli_trasferimento dt in dettagli_tr)
                {
                    articolo ar = new articolo(ip_server,elenco_negozi,  elenco_negozi, objmag_mittente);
                    ar.getArticolo(dt.codice );


                    // With a sale id, each line becomes free text: the article code is cleared and
                    // the description becomes "code description", with cost and price equal to the
                    // moved amount. For example, code X1 with "Phone(3561)" at 150 gives "X1
                    // Phone(3561)" at 150.
                    if (!idvendita.Equals(""))
                    {
                        ar.codice = "";
                        ar.descrizione = dt.codice + " " + dt.descrizione ;
                        ar.costo_ultimo = dt.costo_calcolato;
                        ar.prezzo_vendita = dt.costo_calcolato;
                        // An explicit codice_iva overrides both VAT codes and prefixes RIMBORSO.
                        // Without one, the same happens only when the line's VAT code differs from
                        // the article's.
                        if (!codice_iva.Equals(""))
                        {
                            ar.descrizione = "RIMBORSO " + dt.codice + " " + dt.descrizione ;
                            ar.iva_acquisto = codice_iva;
                            ar.iva_vendita = codice_iva;
                        }
                        else
                        {
                            if (!dt.iva_vendita.Equals(ar.iva_vendita))
                            {
                                ar.descrizione = "RIMBORSO " + dt.codice + " " + dt.descrizione ;
                                ar.iva_acquisto = dt.iva_vendita;
                                ar.iva_vendita = dt.iva_vendita;
                            }
                        }
                        // Writes back into the caller's item, so the line built below uses the
                        // adjusted description and no article code.
                        dt.codice = "";
                        dt.descrizione = ar.descrizione;

                    }

                    dettagli_doc obj_dettagli_doc = new dettagli_doc(elenco_negozi ,ip_server, objmag_mittente, obj_documenti.dtr_tipoMov);
                    obj_dettagli_doc.dtr_tipoMov = obj_documenti.dtr_tipoMov ;
                    obj_dettagli_doc.cod_magazzino = objmag_mittente.codice.ToString() ?? "";
                    obj_dettagli_doc.obj_magazzino = obj_documenti.obj_magazzino;
                    obj_dettagli_doc.idDocumento = 0; ;
                    obj_dettagli_doc.cod_articolo = dt.codice ;
                    obj_dettagli_doc.imei_caricati = dt.imei;
                    // An empty item description falls back to the article's description.
                    if (dt.descrizione.Equals(""))
                        obj_dettagli_doc.descrizione = ar.descrizione;
                    else
                    obj_dettagli_doc.descrizione = dt.descrizione;
                    obj_dettagli_doc.QTA = (dt.qta) ;
                    obj_dettagli_doc.costo_ultimo = ar.costo_ultimo ;
                    obj_dettagli_doc.prezzo_acq = ar.costo_ultimo ;
                    obj_dettagli_doc.sconto_percentuale = "0";
                    obj_dettagli_doc.sconto_valore = 0;
                    obj_dettagli_doc.imei = dt.imei;
                    obj_dettagli_doc.imei_caricati = dt.imei;
                    // Distributor customers get the purchase VAT code; all other customers get the
                    // sales VAT code.
                    if (obj_cliente.distributore == 1)
                        obj_dettagli_doc.codice_iva = ar.iva_acquisto ;
                    else
                        obj_dettagli_doc.codice_iva = ar.iva_vendita ;
                    //prezzo vendita
                    if (dt.costo_calcolato > 0)
                    {
                        obj_dettagli_doc.prezzo_vendita = dt.costo_calcolato;
                    }
                    //aliquota iva
                    DataRow[] righe = ivati.Select("codice='" + obj_dettagli_doc.codice_iva + "'");
                    if (righe.Length != 0)
                    {
                        string aliquota_iva = righe[0]["aliquota"]?.ToString() ?? "";
                        obj_dettagli_doc.iva = Convert.ToInt32(aliquota_iva);
                    }
                    // IDRIGA numbers the lines from 1 in list order.
                    index_riga = index_riga + 1;
                    obj_dettagli_doc.IDRIGA = index_riga;
                    detDoc.Add(obj_dettagli_doc);
                    //totale lordo
                    TotLordo = TotLordo + obj_dettagli_doc.QTA * obj_dettagli_doc.prezzo_vendita + obj_dettagli_doc.QTA * obj_dettagli_doc.prezzo_vendita * obj_dettagli_doc.iva / 100;
                }
                obj_documenti.TotLordo = TotLordo;

               bool campo_iva = false;

                obj_documenti.data_iniziotrasporto = System.DateTime.Now.ToString("yyyyMMddHHmmss");

                obj_documenti.dettagli = detDoc;
                obj_documenti.inserisciDocumento(MyTran, MyTran_mitt,scarico );
        }
        

        #endregion
        #region Utility chiusure viste            

        /// <summary>
        /// Report for one day, with one block per open shop: a totals table, then the cash box
        /// table when visual_salvadanai is true, then detail chosen by tipo_dettaglio (1 =
        /// receipts, 2 = item summary, any other value = none).
        /// </summary>
        public string prepara_html_chiusure(DateTime data, int tipo_dettaglio,bool visual_salvadanai) { 
            string html = "";
                    DataTable dt = get_testate_vendite_giorno(data);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Column positions follow get_testate_vendite_giorno: 0 centre, 1 date,
                        // 2–5 counts, 6–10 amounts, and 11 onward the cash boxes.
                        string centro=dt.Rows[i][0].ToString () ;
                        string data_chiusura=dt.Rows[i][1].ToString();
                        html = html + "<font color='red' size='+2'><b>" + centro + "   " + data_chiusura + "</b></font> <br>\n";
                        html+="<br>\n";
                        html+="TOTALI \n";
                        html+="<br>\n";
                        html+="<table border='1'>\n";
                        html+="<tr bgcolor='#FFFFCC'>\n";
                        // Headers cover the nine fixed columns, 2 to 10, in the same order as the
                        // values row below.
                        for (int j = 2; j < 11; j++)
                        {
                            string nome_colonna="";
                            if (j == 2) nome_colonna="Q.TA'";
                            else if (j == 3) nome_colonna="Q.TA' ANNULLATI";
                            else if (j == 4) nome_colonna="Q.TA' RESI";
                            else if (j == 5) nome_colonna="Q.TA' MANUALI";
                            else if (j == 6) nome_colonna="TOT. INCASSI";
                            else if (j == 7) nome_colonna="CONTANTI";
                            else if (j == 8) nome_colonna="BANCOMAT";
                            else if (j == 9) nome_colonna="CARTE CREDITO";
                            else if (j == 10) nome_colonna="FINANZIAMENTI";
                            html = html + "<td><strong> " +nome_colonna+ "</strong></td>\n";
                        }
                        html = html + "</tr>\n";
                        html = html + "<tr>\n ";

                           for (int j = 2; j < 11; j++)
                        {
                            string valore = dt.Rows[i][j].ToString();
                            // Amounts (columns 6–10) are formatted with N2 in the current culture;
                            // counts are shown as stored.
                            if (j > 5)
                            {
                                valore = (Convert.IsDBNull(valore) ? 0 : Convert.ToDouble(valore)).ToString("N2") ?? "";                            }
                        html = html + "<td  align='right'> " + valore + "</td>\n";
                            }
                        html = html + "</tr>\n";
                        html = html + "</table>\n";
                        html += "<br>\n";
                        html += "<br>\n";
                        if (visual_salvadanai)
                        {
                        html = html + "SALVADANAI \n";
                        html+="<br>\n";
                        html+="<table border='1'>\n";
                        html = html + "<tr bgcolor='#FFFFCC'>\n";

                        // Cash box columns take their headers from the column names, which are the
                        // box titles.
                        for (int j = 11; j < dt.Columns.Count; j++)
                        {
                            string colonna="";
                            colonna=dt.Columns[j].ToString() ;
                            html = html + "<td><strong> " +colonna+ "</strong></td>\n";
                        }
                        html = html + "</tr>\n";
                        html = html + "<tr>\n ";

                        for (int j = 11; j < dt.Columns.Count; j++)
                        {
                            string valore = dt.Rows[i][j].ToString();
                            valore = (Convert.IsDBNull(valore) ? 0 : Convert.ToDouble(valore)).ToString("N2") ?? "";                            
                            html = html + "<td  align='right'> " +        valore         + "</td>\n";
                        }
                        html = html + "</tr>\n";
                        html=html+"</table>\n";
                    }
                    html = html + "<br>\n";
                    html = html + "<font color='red'>DETTAGLI </font> <br>\n";

                    // Detail is fetched by the shop name held in the centro column.
                    if (tipo_dettaglio == 1)
                    {
                        string punto_vendita = dt.Rows[i]["centro"].ToString();
                        html = html + html_dettagli_scontrini(data, punto_vendita);
                    }
                    else if (tipo_dettaglio == 2)
                    {
                        string punto_vendita = dt.Rows[i]["centro"].ToString();
                        html = html + html_dati_vendite(data, punto_vendita);
                    }
                    html = html + "<br>\n";
                    html = html + "<br>\n";
                    html = html + "<br>\n";
                    html = html + "<br>\n";
                }
                return html;
        }
        /// <summary>
        /// Item summary for one shop and day. The shop is looked up by name, and with no match
        /// Rows[0] throws IndexOutOfRangeException.
        /// </summary>
        private string html_dati_vendite(DateTime data, string centro)
        {
           DataTable dtmagazzino = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centroByNome (centro);
            string nomedb_remoto = dtmagazzino.Rows[0]["Nomedb"].ToString();
            string ip = dtmagazzino.Rows[0]["iplocal"].ToString();
            string str_nome_magazzino = dtmagazzino.Rows[0]["NomeCentro"].ToString();
            string codCentro = dtmagazzino.Rows[0]["numCodice"].ToString();
            Connessione obj_sql_negozio = new Connessione();
            MySqlConnection Conn = obj_sql_negozio.connect_shop(ip, nomedb_remoto);
            puntiVendita ins_punti_vendita = new puntiVendita(ip_server, elenco_negozi, elenco_negozi_tutti);
            string giorno_ricerca = Convert.ToDateTime(data).ToString("yyyyMMdd");
            DataTable dt = ins_punti_vendita.get_dati_vendite(giorno_ricerca, Conn);
            // A row with jit 'SI' and serv '1' appears in both the JIT and services tables; rows
            // with other values appear in none of the three.
            DataRow[] articoliJit = dt.Select("jit='SI'");
            DataRow[] articoliServizi = dt.Select("serv='1'");
            DataRow[] articoli = dt.Select("jit='NO' and serv='0'");
            string html = ""; 
            // The three tables sit side by side as cells of a single row of a borderless outer
            // table.
            html+="<table border='0'>\n";
            html+="<tr>\n";
            html+="<td style='vertical-align:top'>\n";
            html+="<table border='1'>\n";
            html+="<tr bgcolor='#FFFFCC'>\n";
            html+="<td colspan='5' align='center'><strong>ARTICOLI </strong></td>\n";
            html+="</tr>\n";
            html+="<tr bgcolor='#FFFFCC'>\n";
            html+="<td><strong>  CODICE </strong></td>\n";
            html+="<td><strong>  DESCRIZIONE </strong></td>\n";
            html+="<td><strong>  Q.TA' </strong></td>\n";
            html+="<td><strong>  TOTALE </strong></td>\n";
            html+="<td><strong>  TOTALE CU </strong></td>\n";
            html+="</tr>\n";

            int qta_totale=0;
            double tot_tot = 0;
            double tot_totcu = 0;
            
            // Empty qta, totale or totcu count as 0, and qta must hold an integer. For example,
            // rows with qta 2 and 3 and totals 10 and 15 give a totals row of 5 and 25.00.
            for (int i = 0; i < articoli.Length; i++)
            {  
                DataRow  dr = articoli[i];
                string codice = dr["codice"].ToString();
                string descrizione = dr["descrizione"].ToString();
                string qta = dr["qta"].ToString();
                int qta_intero = string.IsNullOrEmpty(qta) ? 0 : Convert.ToInt32(qta);
                qta = qta_intero.ToString("N0") ?? "";
                qta_totale = qta_totale + qta_intero;
                string totale = dr["totale"].ToString();
                double totale_double = string.IsNullOrEmpty(totale) ? 0 : Convert.ToDouble(totale);
                totale = totale_double.ToString("N2") ?? "";
                tot_tot = tot_tot + totale_double;
                string totaleCU = dr["totcu"].ToString();
                double totaleCU_double = string.IsNullOrEmpty(totaleCU) ? 0 : Convert.ToDouble(totaleCU);
                totaleCU = totaleCU_double.ToString("N2") ?? "";
                tot_totcu = tot_totcu + totaleCU_double;
                html=html + "<tr>\n ";
                html=html +  "<td> " + codice + "</td>\n";
                html=html +  "<td> " + descrizione + "</td>\n";
                html=html +  "<td  align='right'> " + qta + "</td>\n";
                html=html +  "<td  align='right'> " + totale + "</td>\n";
                html=html +  "<td  align='right'> " + totaleCU + "</td>\n";
                html=html + "</tr>\n";
            }
            string QtaTot=qta_totale.ToString ("N0");
            string totaleTot = tot_tot.ToString("N2");
            string totaleCUTot = tot_totcu.ToString("N2");
            html = html + "<tr bgcolor='#CCCCCC'>\n ";
            html = html +  "<td colspan='2' align='center'><b>  TOTALI </b></td>\n";
            html = html +  "<td  align='right'><b> " + QtaTot + "</b></td>\n";
            html = html +  "<td  align='right'><b> " + totaleTot + "</b></td>\n";
            html = html +  "<td  align='right'><b> " + totaleCUTot + "</b></td>\n";
            html = html + "</tr>\n";
            html=html+"</table>\n";
            html=html+"</td>\n";


            html=html+"<td style='vertical-align:top'>\n";
            html=html+"<table border='1'>\n";
            html=html+"<tr bgcolor='#FFFFCC'>\n";
            html=html+"<td colspan='5' align='center'><strong>ARTICOLI JIT</strong></td>\n";
            html=html+"</tr>\n";

            html=html+"<tr bgcolor='#FFFFCC'>\n";
            html=html+"<td><strong>  CODICE </strong></td>\n";
            html=html+"<td><strong>  DESCRIZIONE </strong></td>\n";
            html=html+"<td><strong>  Q.TA' </strong></td>\n";
            html=html+"<td><strong>  TOTALE </strong></td>\n";
            html=html+"<td><strong>  TOTALE CU </strong></td>\n";
            html=html+"</tr>\n";

            int qta_totale_jit=0;
            double tot_tot_jit = 0;
            double tot_totcu_jit = 0;

            // Same accumulation as the plain articles, kept in separate JIT totals.
            for (int i = 0; i < articoliJit.Length; i++)
            {    DataRow dr = articoliJit[i];
                string codice = dr["codice"].ToString();
                string descrizione = dr["descrizione"].ToString();
                string qta = dr["qta"].ToString();
                int qta_intero = string.IsNullOrEmpty(qta) ? 0 : Convert.ToInt32(qta);
                qta = qta_intero.ToString("N0") ?? "";
                qta_totale_jit = qta_totale_jit + qta_intero;
                string totale = dr["totale"].ToString();
                double totale_double = string.IsNullOrEmpty(totale) ? 0 : Convert.ToDouble(totale);
                totale = totale_double.ToString("N2") ?? "";
                tot_tot_jit = tot_tot_jit + totale_double;

                string totaleCU = dr["totcu"].ToString();
                double totaleCU_double = string.IsNullOrEmpty(totaleCU) ? 0 : Convert.ToDouble(totaleCU);
                totaleCU = totaleCU_double.ToString("N2") ?? "";
                tot_totcu_jit = tot_totcu_jit + totaleCU_double;
                html=html + "<tr>\n ";
                html=html +  "<td> " + codice + "</td>\n";
                html=html +  "<td> " + descrizione + "</td>\n";
                html=html +  "<td  align='right'> " + qta + "</td>\n";
                html=html +  "<td  align='right'> " + totale + "</td>\n";
                html=html +  "<td  align='right'> " + totaleCU + "</td>\n";
                html=html + "</tr>\n";
            }
            string QtaTot_jit=qta_totale_jit.ToString ("N0");
            string totaleTot_jit = tot_tot_jit.ToString("N2");
            string totaleCUTot_jit = tot_totcu_jit.ToString("N2");
            html=html + "<tr  bgcolor='#CCCCCC'>\n ";
            html=html +  "<td colspan='2' align='center'><b>  TOTALI </b></td>\n";
            html=html +  "<td  align='right'><b> " + QtaTot_jit + "</b></td>\n";
            html=html +  "<td  align='right'><b> " + totaleTot_jit + "</b></td>\n";
            html=html +  "<td  align='right'><b> " + totaleCUTot_jit + "</b></td>\n";
            html=html + "</tr>\n";
            html=html+"</table>\n";
            html=html+"</td>\n";

            html=html+"<td style='vertical-align:top'>\n";
            html=html+"<table border='1'>\n";
            html=html+"<tr bgcolor='#FFFFCC'>\n";
            html=html+"<td colspan='5' align='center'><strong>ARTICOLI SERVIZI</strong></td>\n";
            html=html+"</tr>\n";

            html=html+"<tr bgcolor='#FFFFCC'>\n";
            html=html+"<td><strong>  CODICE </strong></td>\n";
            html=html+"<td><strong>  DESCRIZIONE </strong></td>\n";
            html=html+"<td><strong>  Q.TA' </strong></td>\n";
            html=html+"<td><strong>  TOTALE </strong></td>\n";
            html=html+"<td><strong>  TOTALE CU </strong></td>\n";
            html=html+"</tr>\n";
            

            int qta_totale_serv=0;
            double tot_tot_serv = 0;
            double tot_totcu_serv = 0;

            // Same accumulation again, for the services rows.
            for (int i = 0; i < articoliServizi.Length; i++)
            {
                DataRow  dr = articoliServizi[i];
                string codice = dr["codice"].ToString();
                string descrizione = dr["descrizione"].ToString();
                string qta = dr["qta"].ToString();
                int qta_intero = string.IsNullOrEmpty(qta) ? 0 : Convert.ToInt32(qta);
                qta = qta_intero.ToString("N0") ?? "";
                qta_totale_serv = qta_totale_serv + qta_intero;
                string totale = dr["totale"].ToString();
                double totale_double = string.IsNullOrEmpty(totale) ? 0 : Convert.ToDouble(totale);
                totale = totale_double.ToString("N2") ?? "";
                tot_tot_serv = tot_tot_serv + totale_double;

                string totaleCU = dr["totcu"].ToString();
                double totaleCU_double = string.IsNullOrEmpty(totaleCU) ? 0 : Convert.ToDouble(totaleCU);
                totaleCU = totaleCU_double.ToString("N2") ?? "";
                tot_totcu_serv = tot_totcu_serv + totaleCU_double;
                html=html + "<tr>\n ";
                html=html +  "<td> " + codice + "</td>\n";
                html=html +  "<td> " + descrizione + "</td>\n";
                html=html +  "<td  align='right'> " + qta + "</td>\n";
                html=html +  "<td  align='right'> " + totale + "</td>\n";
                html=html +  "<td  align='right'> " + totaleCU + "</td>\n";
                html=html + "</tr>\n";
            }
            string QtaTot_serv=qta_totale_serv.ToString ("N0");
            string totaleTot_serv = tot_tot_serv.ToString("N2");
            string totaleCUTot_serv = tot_totcu_serv.ToString("N2");
            html=html + "<tr  bgcolor='#CCCCCC'>\n ";
            html=html +  "<td colspan='2' align='center'><b>  TOTALI </b></td>\n";
            html=html +  "<td  align='right'><b>" + QtaTot_serv + "</b></td>\n";
            html=html +  "<td  align='right'><b> " + totaleTot_serv + "</b></td>\n";
            html=html +  "<td  align='right'><b> " + totaleCUTot_serv + "</b></td>\n";
            html=html + "</tr>\n";
            html=html+"</table>\n";
            html=html+"</td>\n";

            // Closes the outer row and table that hold the three tables.
            html=html+"</tr>\n";
            html=html+"</table>\n";
            return html ;
        
        }
        /// <summary>
        /// One HTML row per row of get_dettagli_vendite_giorno. Sale header rows, recognised by
        /// "Vendita n" in the first cell, get a red background.
        /// </summary>
        private string html_dettagli_scontrini(DateTime data, string centro) { 
            string html = "";
            html=html+"<table border='1'>\n";
            DataTable dt = get_dettagli_vendite_giorno(data, centro) ;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string cella = dt.Rows[i][0].ToString() ;
                if (cella.Contains("Vendita n"))
                {
                    html=html + "<tr bgcolor='red'>\n ";
                }
                else
                {
                    html=html + "<tr>\n ";
                }
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    string valore = dt.Rows[i][j].ToString();
                    // On item rows the first cell is blanked, so the target value that
                    // ricerca_scontrini_giorno stores there is not shown.
                    if(j==0 && !valore.Contains ("Vendita n"))
                         valore = "";
                    html=html +  "<td> " + valore + "</td>\n";
                }
                html=html + "</tr>\n";
            }
             html=html+"</table>\n";
            return html;
        }
        /// <summary>
        /// Adds a row for one shop only when get_corrispettivi_del_giorno returns data. The counts
        /// are read from puntiVendita properties that this call sets, so they must be read after
        /// it.
        /// </summary>
        private void inserimento_valori_delGiorno(DateTime data, string ip, string nomedb,string nome_centro, DataTable dt,DataTable dtsalvad)
        {
            try
            {
                double valore = 0;
                DB_Utility obj_db_utility = new DB_Utility (ip_server,elenco_negozi);
                puntiVendita obj_puntivendita = new puntiVendita(ip_server, elenco_negozi, elenco_negozi_tutti);
                ArrayList dati = obj_puntivendita.get_corrispettivi_del_giorno(data, ip, nomedb,nome_centro,dtsalvad);
                // A shop with no takings data is left out of the report.
                if (dati.Count > 0)
                {
                    DataRow dr = dt.NewRow();
                    dr["centro"] = nome_centro;
                    dr["data"] = data.ToShortDateString();
                    dr["qta"] = obj_puntivendita.qta_co_giorno.ToString() ?? "";
                    dr["qta_annullati"] = obj_puntivendita.qta_co_annullati_giorno.ToString() ?? "";
                    dr["qta_resi"] = obj_puntivendita.qta_co_resi_giorno.ToString() ?? "";
                    dr["qta_manuali"] = obj_puntivendita.qta_co_manuali_giorno.ToString () ?? "";
                    // Amounts come from indices 0, 1, 2, 4 and 5 and pass through importo; indices
                    // 3, 6 and 7 are not read here.
                    valore = Convert.ToDouble(dati[0]);
                    dr["totincassi"] = obj_db_utility.importo(valore);
                    valore = Convert.ToDouble(dati[1]);
                    dr["contanti"] = obj_db_utility.importo(valore);
                    valore = Convert.ToDouble(dati[2]);
                    dr["bancomat"] = obj_db_utility.importo(valore);
                    valore = Convert.ToDouble(dati[4]);
                    dr["cartecredito"] = obj_db_utility.importo(valore);
                    valore = Convert.ToDouble(dati[5]);
                    dr["finanziamenti"] = obj_db_utility.importo(valore);
                    int pos = 11;
                    // The cash boxes follow the 8 fixed entries of get_corrispettivi_del_giorno: with 3
                    // cash boxes, dati[8..10] go to columns 11..13.
                    for (int i = 8; i < dtsalvad.Rows.Count + 8; i++)
                    {
                        dr[pos] = dati[i];
                        pos++;
                    }
                    dt.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                // Rethrows, so one failing shop aborts the whole report.
                throw ex;
            }
        }
        /// <summary>
        /// The cash box columns are appended in the order of the getSalvadanai rows. The same table
        /// goes to inserimento_valori_delGiorno, so entry 8+k of the takings lands in column 11+k.
        /// A duplicate titolo makes Columns.Add throw DuplicateNameException.
        /// </summary>
        private DataTable get_testate_vendite_giorno(DateTime data)
        {
            salvadanai objsav=new salvadanai(ip_server,elenco_negozi,elenco_negozi_tutti );
            DataTable dtris = new DataTable();
            dtris.Columns.Add("centro");
            dtris.Columns.Add("data");
            dtris.Columns.Add("qta");
            dtris.Columns.Add("qta_annullati");
            dtris.Columns.Add("qta_resi");
             dtris.Columns.Add("qta_manuali");
            dtris.Columns.Add("totincassi",typeof(double ));
            dtris.Columns.Add("contanti",typeof(double));
            dtris.Columns.Add("bancomat",typeof(double));
            dtris.Columns.Add("cartecredito",typeof(double));
            dtris.Columns.Add("finanziamenti",typeof(double));
            DataTable dtall = objsav.getSalvadanai ();
            for (int i = 0; i < dtall.Rows.Count; i++)
            {
                string colonna = dtall.Rows[i]["titolo"].ToString ();
                dtris.Columns.Add(colonna,typeof(double));
            }

            // Only shops whose aperto column is "SI" are queried.
            for (int i = 0; i < elenco_negozi.Rows.Count; i++)
            {
                string aperto = elenco_negozi.Rows[i]["aperto"].ToString();
                if (aperto.Equals("SI"))
                {
                    // This local hides the field of the same name and holds the shop's local
                    // address; inserimento_valori_delGiorno still reads the field for master
                    // access.
                    string ip_server = elenco_negozi.Rows[i]["iplocal"].ToString();
                    string mydb = elenco_negozi.Rows[i]["nomedb"].ToString();
                    string nomecentro = elenco_negozi.Rows[i]["nomecentro"].ToString();
                    inserimento_valori_delGiorno(data, ip_server, mydb,nomecentro, dtris,dtall);
                }
            }
            return dtris;
        }
        /// <summary>
        /// Nine generic columns, "1" to "9", filled by position, because header rows and item rows
        /// share them with different meanings.
        /// </summary>
        private System.Data.DataTable get_dettagli_vendite_giorno(DateTime data, string nome_centro)
        {
            salvadanai objsav = new salvadanai(ip_server,elenco_negozi, elenco_negozi_tutti);
            DataTable dtris = new DataTable();
            dtris.Columns.Add("1");
            dtris.Columns.Add("2");
            dtris.Columns.Add("3");
            dtris.Columns.Add("4");
            dtris.Columns.Add("5");
            dtris.Columns.Add("6");
            dtris.Columns.Add("7");
            dtris.Columns.Add("8");
            dtris.Columns.Add("9");
            ricerca_scontrini_giorno(data, nome_centro, dtris);
            return dtris;
        }
        /// <summary>
        /// For each sale of the day, in ascending order, adds one header row followed by one row
        /// per sold item.
        /// </summary>
        private void ricerca_scontrini_giorno(DateTime data, string nome_centro,DataTable dt )
        {
            vendite objvendite = new vendite(ip_server,elenco_negozi );
            daticentri objmag = new daticentri( elenco_negozi );
            objmag.caricaMagazzinoBynome(nome_centro);
            string centro = objmag.magazzino;
            int iddcentro = objmag.codice;
            string giorno_ricerca = Convert.ToDateTime(data).ToString("yyyyMMdd");
            DataTable testate = objvendite.get_vendite_giorno(giorno_ricerca,objmag,"asc");
            for (int i = 0; i < testate.Rows.Count; i++)
            {
                //variabili per dettaglio vendita
                string id = testate.Rows[i]["id"].ToString();
                string idcentro= testate.Rows[i]["idCentro"].ToString();
                string num_scontrino = testate.Rows[i]["numerodoc"].ToString();
                string ora = testate.Rows[i]["ora"].ToString();
                // Payment and total amounts are parsed from their string form, so an empty value
                // throws FormatException.
                double totpagamento = Convert.ToDouble((testate.Rows[i]["TotalePag"].ToString()));
                string tipopagamento = testate.Rows[i]["Pagamento"].ToString() + " € " + totpagamento.ToString("N2");
                double totpagamento2 = Convert.ToDouble((testate.Rows[i]["TotalePag2"].ToString()));
                string tipopagamento2 = testate.Rows[i]["Pagamento2"].ToString();
                string strpagamenti = "";
                // The second payment is shown only when Pagamento2 is non-empty.
                if (!tipopagamento2.Equals(""))
                    strpagamenti = tipopagamento2 + " € " + totpagamento2.ToString("N2");

                double totlordo = Convert.ToDouble((testate.Rows[i]["Totlordo"].ToString()));
                string totalevendita = totlordo.ToString("N2");
                string operatore = testate.Rows[i]["operatore"].ToString();
                string annullato = testate.Rows[i]["annullato"].ToString();
                string reso = testate.Rows[i]["reso"].ToString();
                string manuale= testate.Rows[i]["manuale"].ToString();

                // Header layout: 1 "Vendita n°" plus the number (which html_dettagli_scontrini
                // matches), 2 time, 3 operator, 7 and 8 payments, 9 sale total.
                DataRow dr = dt.NewRow();
                dr["1"] = "Vendita n° " + num_scontrino;
                dr["2"] = "Ora " + ora;
                dr["3"] = "Operatore " + operatore;
                dr["4"] = "";
                dr["5"] = "";
                dr["6"] = "";               
                dr["7"] = tipopagamento;
                dr["8"] = strpagamenti;
                dr["9"] = "Totale € " + totalevendita;
                dt.Rows.Add(dr);
                // A new shop connection is opened for each sale and closed after its detail rows
                // are read.
                MySqlConnection MyConn = new Connessione().connect_shop (objmag.ip,objmag.nomedb);
                DataTable dettagli = objvendite.get_dett_Vendite_giorno(MyConn, id,idcentro);
                for (int j = 0; j < dettagli.Rows.Count; j++)
                {
                    string codice = dettagli.Rows[j]["codice"].ToString();
                    string descrizione = dettagli.Rows[j]["descrizione"].ToString();
                    string titolo = dettagli.Rows[j]["titolo"].ToString();
                    // Notes join the non-empty fields in the order NOTE, IMEI, SIM, PDA/DOC, NUM.
                    // TEL.
                    string strnote = "";
                    string note = dettagli.Rows[j]["note"].ToString();
                    if (!note.Equals("")) strnote = "NOTE:  " + note + "\n  ";
                    string imei = dettagli.Rows[j]["imei"].ToString();
                    if (!imei.Equals("")) strnote = strnote + "IMEI  " + imei + "  ";
                    string sim = dettagli.Rows[j]["sim"].ToString();
                    if (!sim.Equals("")) strnote = strnote + "SIM  " + sim + "  ";
                    string pda_doc= dettagli.Rows[j]["fatturaDs"].ToString();
                    if (!pda_doc.Equals("")) strnote = strnote + "PDA/DOC  " + pda_doc + "  ";
                    string numtelefono = dettagli.Rows[j]["ntelefono"].ToString();
                    if (!numtelefono.Equals("")) strnote = strnote + "NUM. TEL. " + numtelefono;
                    string qta = dettagli.Rows[j]["qta"].ToString();
                    double prezzo = Convert.ToDouble((dettagli.Rows[j]["prezzo"].ToString()));
                    string strprezzo = prezzo.ToString("N2");
                    prezzo = Convert.ToDouble((dettagli.Rows[j]["sconto"].ToString()));
                    string strsconto = prezzo.ToString("N2");
                    prezzo = Convert.ToDouble((dettagli.Rows[j]["totale"].ToString()));
                    string strtotarticolo = prezzo.ToString("N2");
                    string target = dettagli.Rows[j]["target"].ToString();
                    string id_riga = dettagli.Rows[j]["id_riga"].ToString();
                   
                    // Item layout: 1 target, 2 code, 3 description, 4 title, 5 notes, 6 quantity,
                    // 7 price, 8 discount, 9 line total.
                    dr = dt.NewRow();
                    dr["1"] = target;
                    dr["2"] = codice;
                    dr["3"] = descrizione;
                    dr["4"] = titolo;
                    dr["5"] = strnote;
                    dr["6"] = "Q.tà " + qta;
                    dr["7"] = "Prezzo € " + strprezzo;
                    dr["8"] = "Sconto € " + strsconto;
                    dr["9"] = "Totale € " + strtotarticolo;
                    dt.Rows.Add(dr);
                }
                MyConn.Close();
            }
           
        }
        #endregion
    }
}
