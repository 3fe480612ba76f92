/*
 * Records stock transfers between shops. Each transfer produces an outgoing document in the
 * sender's shop database, a matching incoming document in the receiver's shop database, and a row
 * in table tr on the master server and on both shops. The entry points
 * sblocco_richiesta_trasferimento, genera_trasferimenti_vendita_altropdv and
 * genera_trasferimento_daprenotazione each build a list of dettagli_trasferimento lines and hand
 * it to genera_trasferimento. genera_trasferimento opens three transactions (master, sender shop,
 * receiver shop). It then runs salva_documento_mittente, which calls salva_documento_destinatario,
 * then inserimentoTrasferimento, and commits. The public fields are shared state: the document
 * step fills document ids and transport data that the tr insert reads, and the list queries read
 * warehouse names and centre codes that callers set beforehand. The rest of the class loads,
 * lists, trims and deletes transfers and their requests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using System.Drawing.Drawing2D;
using TenTec.Windows.iGridLib;
using System.Globalization;
using System.Windows.Forms;
using VodaPcConnection;

namespace AlraLix
{
    public class trasferimento
    {
        /// <summary>
        /// Shop list handed to every daticentri, documento, cliente, articolo and DB_Utility
        /// created here. Only the constructor sets it.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Master server address. It is passed to connect_master and to the helper objects built by
        /// the methods.
        /// </summary>
        string ip_server = "";
        /// <summary>
        /// Transfer number. inserimentoTrasferimento overwrites it with the id generated for the
        /// new tr row, and getNumTrasferimento sets it to the next yearly number. elimina_tr and
        /// elimina_tr_new delete by it, and the notification mails include it.
        /// </summary>
        public string numero = "0";

        /// <summary>
        /// Sender centre code. genera_trasferimento fills it from the loaded sender descriptor and
        /// carica_trasferimento from tr. The list queries use it as a filter only when
        /// magazzino_mitt is non-empty.
        /// </summary>
        public string id_centro_mitt = "0";
        /// <summary>
        /// Receiver centre code, counterpart of id_centro_mitt. elimina_tr and elimina_tr_new also
        /// use both codes to choose where a delete is replicated.
        /// </summary>
        public string id_centro_dest = "0";
        /// <summary>
        /// Id of the outgoing document. salva_documento_mittente sets it after inserting, and
        /// inserimentoTrasferimento writes it into tr and uses it to update the document notes.
        /// </summary>
        public string id_doc_partenza = "0";
        /// <summary>
        /// Centre of the outgoing document. genera_trasferimento keeps it at "0" until the
        /// documents are saved, then sets it to the sender's code.
        /// </summary>
        public string idcentro_doc_partenza = "0";
        /// <summary>
        /// Id of the incoming document, set by salva_documento_destinatario after its insert.
        /// </summary>
        public string id_ordine_arrivo = "0";
        public string idcentro_ordine_arrivo = "0";
        /// <summary>
        /// Filled only by carica_trasferimento. On insert, the tr columns centro_partenza and
        /// centro_arrivo receive magazzino_mitt and magazzino_dest instead.
        /// </summary>
        public string centro_partenza = "";
        public string centro_arrivo = "";
        /// <summary>
        /// Sender warehouse name. genera_trasferimento sets it from its da argument. In
        /// getRichiesteTrasferimenti and getTrasferimenti_* a non-empty value switches on the
        /// filter by id_centro_mitt.
        /// </summary>
        public string magazzino_mitt = "";
        public string magazzino_dest = "";
        /// <summary>
        /// Transfer date. salva_documento_mittente writes it in yyyyMMdd form for the tr insert,
        /// while carica_trasferimento stores it as dd/MM/yyyy.
        /// </summary>
        public string data_tra = "";
        /// <summary>
        /// colli, porto, trasporto and peso are copied from the outgoing document after it is
        /// inserted and end up in the tr row.
        /// </summary>
        public string colli = "";
        public string porto = "";
        public string trasporto = "";
        public string peso = "";
        /// <summary>
        /// Sale id and centre of an automatic transfer. Both are empty unless genera_trasferimento
        /// receives them, and they are written into tr.
        /// </summary>
        public string id_vendita_automatico = "";
        public string idcentro_vendita_automatico = "";
        /// <summary>
        /// Optional status filter used only by getRichiesteTrasferimenti.
        /// </summary>
        public string stato = "";
        /// <summary>
        /// Shared sender and receiver shop descriptors. The entry points replace them with fresh
        /// objects, and genera_trasferimento reloads them by warehouse name. Several helpers also
        /// read them, so they must be loaded before those helpers run.
        /// </summary>
        public daticentri obj_magazzino_mitt = null;
        public daticentri obj_magazzino_dest = null;
        /// <summary>
        /// Outgoing document of the last successful genera_trasferimento. inserisci_imei_mittente
        /// reads its id, so that method must run after a transfer on the same instance.
        /// </summary>
        documento documento_delmittente = null;
        /// <summary>
        /// Only stores references. No connection is opened until a method runs.
        /// </summary>
        public trasferimento(string ip_serv,DataTable elenco_negozi_attivi, daticentri obj_mitt, daticentri obj_dest)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.obj_magazzino_mitt=obj_mitt;
            this.obj_magazzino_dest = obj_dest;
        }
        /// <summary>
        /// Turns an open request in documenti_sospesi into a transfer. It reads the request header
        /// on the master, then the request lines from the shop database of the requesting centre,
        /// then calls genera_trasferimento with the request id so the request is set to CHIUSO
        /// inside the same transactions. It returns false without transferring when either centre
        /// code is empty, for example when no header row matches. Exceptions from
        /// genera_trasferimento propagate.
        /// </summary>
        public bool sblocco_richiesta_trasferimento(string idrichiesta, string idcentro_richiesta, string operatore, string note)
        {
            bool ret = false;
            // Fresh descriptors, so nothing loaded by an earlier call on this instance is reused.
            obj_magazzino_dest = new daticentri(elenco_negozi);
            obj_magazzino_mitt = new daticentri(elenco_negozi);

            MySqlConnection indirizzoconnection = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = indirizzoconnection.CreateCommand();
            string sql = "SELECT * from documenti_sospesi where id=@id and idcentro=@idcentro";
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@id", idrichiesta);
            cmd.Parameters.AddWithValue("@idcentro", idcentro_richiesta);
            MySqlDataReader dr = cmd.ExecuteReader();
            string idcentro_destinatario = "";
            string idcentro_mittente = "";
            // When several rows match, the last row's values are kept.
            while (dr.Read())
            {
                idcentro_destinatario = Convert.IsDBNull(dr["idcentrodestinazione"]) ? "" : Convert.ToString(dr["idcentrodestinazione"]);
                idcentro_mittente = Convert.IsDBNull(dr["idcentro"]) ? "" : Convert.ToString(dr["idcentro"]);
            }

            dr.Close();
            indirizzoconnection.Close();
            Console.WriteLine("ID MITTENTE=" + idcentro_destinatario + " ID DESTINATARIO=" + idcentro_mittente);

            // The request's own centre is loaded so that its ip and nomedb address the shop
            // database holding dettagli_docsospesi.
            obj_magazzino_dest.caricaMagazzinoPercodice(idcentro_richiesta);

            MySqlConnection myConnection = new Connessione().connect_shop(obj_magazzino_dest.ip,obj_magazzino_dest.nomedb);
            sql = "select * from dettagli_docsospesi where codiceordine=@codiceordine and idcentro=@idcentro";
            cmd = myConnection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@codiceordine", idrichiesta);
            // The line filter uses the codice of the loaded descriptor rather than the raw
            // idcentro_richiesta string.
            cmd.Parameters.AddWithValue("@idcentro", obj_magazzino_dest.codice.ToString());
            dr = cmd.ExecuteReader();
            List<dettagli_trasferimento> dettaglitr = new List<dettagli_trasferimento>();
            
            while (dr.Read())
            {
                dettagli_trasferimento det = new dettagli_trasferimento();
                // A missing codice becomes an empty string. qta goes through Convert.ToInt32,
                // which throws on DBNull.
                det.codice = dr["codice"]?.ToString() ?? "";
                det.qta = Convert.ToInt32(dr["qta"]);
                dettaglitr.Add(det);
            }
            dr.Close();
            myConnection.Close();
           

            // Both centre codes are required. The lines have already been read even when this
            // check fails.
            if (!idcentro_destinatario.Equals("") && !idcentro_mittente.Equals(""))
            {
            
                    try
                    {

                        daticentri objmag_mittente = new daticentri(elenco_negozi);
                        daticentri objmag_destinatario = new daticentri(elenco_negozi);
                        // The sending shop is loaded from the request's idcentrodestinazione, and
                        // the receiving shop from the centre that created the request.
                        obj_magazzino_mitt.caricaMagazzinoPercodice(idcentro_destinatario);
                        objmag_destinatario.caricaMagazzinoPercodice(idcentro_mittente);
                        Console.WriteLine("VADO A GENERARE IL TRASFERIMENTO ");
                    // Warehouse names are passed, and genera_trasferimento reloads both
                    // descriptors by name. A non-empty idrichiesta with prenotazione_imei false
                    // makes it close the request, and the empty sale arguments select the normal
                    // pricing path.
                    genera_trasferimento(obj_magazzino_mitt.magazzino, objmag_destinatario.magazzino, dettaglitr, operatore, note, idrichiesta, false,"","","");
                   



                    }
                    catch (Exception)
                    {
                        throw;
                    }


                    // Reached only when genera_trasferimento returned without throwing.
                    ret = true;
               
              
                return ret;
            }
            else
                return false;

        }
        /// <summary>
        /// Books a sale that involved another shop's goods. Each article string is
        /// "codice;descrizione;costo;iva". The first transfer goes from idcentro to
        /// idcentro_altropdv and carries the lines with a positive cost. The second goes back from
        /// idcentro_altropdv to idcentro and carries the negative-cost lines with their sign
        /// flipped. For "A;Phone;50;22" and "B;Case;-10;22", A moves out at 50 and B moves back at
        /// 10; lines costing 0 are in neither transfer. Both calls pass id and idcentro as the
        /// sale, so each line becomes a free-text row priced at its cost.
        /// </summary>
        public bool genera_trasferimenti_vendita_altropdv(string id,string idcentro, List<string> articoli, string idcentro_altropdv, string idoperatore, string operatore, string codice_iva)
        {
            bool ret = false;
            obj_magazzino_dest = new daticentri(elenco_negozi);
            obj_magazzino_mitt = new daticentri(elenco_negozi);

            List<dettagli_trasferimento> dettaglitr = new List<dettagli_trasferimento>();

            foreach (string k in articoli)
            {
                dettagli_trasferimento det = new dettagli_trasferimento();
                string[] art = k.Split(';');
                det.codice = art[0];
                det.descrizione = art[1];
                det.iva_vendita = art[3];
                det.qta = 1;
                double costo = Convert.ToDouble(art[2]);
                det.costo_calcolato = costo;
                // Only positive costs go into the first transfer.
                if(costo>0)
                dettaglitr.Add(det);
            }
            string idcentro_destinatario = idcentro;
            string idcentro_mittente = idcentro_altropdv;
                
            if (!idcentro_destinatario.Equals("") && !idcentro_mittente.Equals(""))
            {

                try
                {

                    daticentri objmag_mittente = new daticentri(elenco_negozi);
                    daticentri objmag_destinatario = new daticentri(elenco_negozi);
                    // Sender is idcentro and receiver is idcentro_altropdv for this first
                    // transfer.
                    obj_magazzino_mitt.caricaMagazzinoPercodice(idcentro_destinatario);
                    objmag_destinatario.caricaMagazzinoPercodice(idcentro_mittente);
                    genera_trasferimento(obj_magazzino_mitt.magazzino, objmag_destinatario.magazzino, dettaglitr, operatore, "TRASFERIMENTO DA VENDITA ALTRO PDV", "", false,id,idcentro,codice_iva);

                }
                catch (Exception)
                {
                    throw;
                }
                // The article list is parsed again from scratch for the return leg.
                dettaglitr = new List<dettagli_trasferimento>();
                foreach (string k in articoli)
                {
                    dettagli_trasferimento det = new dettagli_trasferimento();
                    string[] art = k.Split(';');
                    det.codice = art[0];
                    det.descrizione = art[1];
                    det.iva_vendita = art[3];

                    det.qta = 1;
                    double costo = Convert.ToDouble(art[2]);
                    det.costo_calcolato = costo;
                    // Negative costs are made positive. For example, -10 becomes 10 before the
                    // line is added.
                    if (costo<0)
                    {
                        det.costo_calcolato *= -1;
                        dettaglitr.Add(det);
                    }
                }
                // Roles swap for the return leg: idcentro_altropdv sends and idcentro receives.
                idcentro_destinatario = idcentro_altropdv;
                idcentro_mittente = idcentro;


                try
                {

                    daticentri objmag_mittente = new daticentri(elenco_negozi);
                    daticentri objmag_destinatario = new daticentri(elenco_negozi);
                    obj_magazzino_mitt.caricaMagazzinoPercodice(idcentro_destinatario);
                    objmag_destinatario.caricaMagazzinoPercodice(idcentro_mittente);
                    // Each genera_trasferimento call commits its own transactions. If the second
                    // one throws, the first transfer is already committed. The second call also
                    // runs when no negative lines exist, with an empty list.
                    genera_trasferimento(obj_magazzino_mitt.magazzino, objmag_destinatario.magazzino, dettaglitr, operatore, "TRASFERIMENTO DA VENDITA ALTRO PDV", "", false, id, idcentro, codice_iva);

                }
                catch (Exception)
                {
                    throw;
                }

                ret = true;


                return ret;
            }
            else
                return false;

        }
        /// <summary>
        /// Creates a one-piece transfer for an IMEI reservation read from prenotazione_imei on the
        /// master. The goods go from the reservation's idcentro_destinazione to the booking centre
        /// idcentro_prenota. The line carries the reserved imei and quantity 1. Passing
        /// prenotazione_imei true has three effects: the outgoing document is marked PARZIALE, the
        /// incoming document type comes from docprenotazione_imei, and the reservation id is not
        /// used to close a request.
        /// </summary>
        public bool genera_trasferimento_daprenotazione(string idprenotazione)
        {
            bool ret = false;
            obj_magazzino_dest = new daticentri(elenco_negozi);
            obj_magazzino_mitt = new daticentri(elenco_negozi);

            MySqlConnection indirizzoconnection = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = indirizzoconnection.CreateCommand();
            string sql = "SELECT * from prenotazione_imei where id=@id";
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@id", idprenotazione);
            MySqlDataReader dr = cmd.ExecuteReader();
            string idcentro_destinatario = "";
            string idcentro_mittente = "";
            string codicearticolo = "";
            string imei_prenotato = "";
            string idoperatore_prenota = "";
            string operatore_prenota = "";
            // When several reservation rows match, the last row's values are kept.
            while (dr.Read())
            {
                idcentro_destinatario = Convert.IsDBNull(dr["idcentro_destinazione"]) ? "" : Convert.ToString(dr["idcentro_destinazione"]);
                idcentro_mittente = Convert.IsDBNull(dr["idcentro_prenota"]) ? "" : Convert.ToString(dr["idcentro_prenota"]);
                codicearticolo = Convert.IsDBNull(dr["codice"]) ? "" : Convert.ToString(dr["codice"]);
                idoperatore_prenota = Convert.IsDBNull(dr["idoperatore_prenota"]) ? "" : Convert.ToString(dr["idoperatore_prenota"]);
                operatore_prenota= Convert.IsDBNull(dr["operatore"]) ? "" : Convert.ToString(dr["operatore"]);
                imei_prenotato = Convert.IsDBNull(dr["imei_prenotato"]) ? "" : Convert.ToString(dr["imei_prenotato"]);
            }

            dr.Close();
            indirizzoconnection.Close();

            // The single line is built even when no row was found. The check below then returns
            // false.
            List<dettagli_trasferimento> dettaglitr = new List<dettagli_trasferimento>();
            dettagli_trasferimento det = new dettagli_trasferimento();
            det.codice = codicearticolo;
            det.qta = 1;
            det.imei = imei_prenotato;
            dettaglitr.Add(det);

            if (!idcentro_destinatario.Equals("") && !idcentro_mittente.Equals(""))
            {

                try
                {

                    daticentri objmag_mittente = new daticentri(elenco_negozi);
                    daticentri objmag_destinatario = new daticentri(elenco_negozi);
                    obj_magazzino_mitt.caricaMagazzinoPercodice(idcentro_destinatario);
                    objmag_destinatario.caricaMagazzinoPercodice(idcentro_mittente);

                    // The reservation's own operator is recorded on the documents, not a
                    // caller-supplied one.
                    genera_trasferimento(obj_magazzino_mitt.magazzino, objmag_destinatario.magazzino, dettaglitr, operatore_prenota, "TRASFERIMENTO DA PRENOTAZIONE IMEI", idprenotazione, true,"","","");





                }
                catch (Exception)
                {
                    throw;
                }


                ret = true;


                return ret;
            }
            else
                return false;

        }
        /// <summary>
        /// Marks a request ANNULLATO through setStatoRichiestaTr, both on the master and in the
        /// shop database of idcentro. Each side has its own transaction, and the master commits
        /// first. Any exception rolls both back and is rethrown.
        /// </summary>
        public void annulla_trasferimento(string id, string idcentro)
        {
            obj_magazzino_mitt = new daticentri(elenco_negozi);
            obj_magazzino_mitt.caricaMagazzinoPercodice(idcentro);
            MySqlConnection myconnection = new Connessione().connect_master(ip_server);
            MySqlTransaction myTrans = myconnection.BeginTransaction();
            MySqlConnection myconnection_mag = new Connessione().connect_shop(obj_magazzino_mitt.ip,obj_magazzino_mitt.nomedb);
            MySqlTransaction myTrans_mag = myconnection_mag.BeginTransaction();

            try
            {
                setStatoRichiestaTr(myTrans, myTrans_mag, id, idcentro, "ANNULLATO");

                myTrans.Commit();
                myTrans_mag.Commit();
                myconnection.Close();
                myconnection_mag.Close();
            }
            catch (Exception ex)
            {
                myTrans_mag.Rollback();
                myTrans.Rollback();
                throw ex;
            }

        }
        /// <summary>
        /// Core of every transfer; da and a are warehouse names. It loads the shared descriptors by
        /// name and opens one transaction each on the master, the sender shop and the receiver
        /// shop. It then saves both documents, inserts the tr rows and, for a plain request, closes
        /// it, all before committing. Mail is sent after the commits, and mail failures are only
        /// logged. Any exception before that point rolls all three back and is rethrown, and the
        /// finally block closes the connections either way.
        /// </summary>
        public void genera_trasferimento(string da, string a, List<dettagli_trasferimento> dettagli, string operatore, string note, string idrichiesta,bool prenotazione_imei,string id_vendita_automatica,string idcentro_vendita_automatica,string codice_iva)
        {
            obj_magazzino_mitt.caricaMagazzinoBynome(da);
            obj_magazzino_dest.caricaMagazzinoBynome(a);
            
            MySqlConnection myconnection = new Connessione().connect_master(ip_server);
            MySqlTransaction myTrans = myconnection.BeginTransaction();
            MySqlConnection myconnection_mag = new Connessione().connect_shop(obj_magazzino_mitt.ip, obj_magazzino_mitt.nomedb);
            MySqlTransaction myTrans_mag = myconnection_mag.BeginTransaction();
            MySqlConnection myconnection_mag_dest = new Connessione().connect_shop(obj_magazzino_dest.ip, obj_magazzino_dest.nomedb);
            MySqlTransaction myTrans_mag_dest = myconnection_mag_dest.BeginTransaction();
            try
            {

                
               
                // These codes are written into tr later by inserimentoTrasferimento.
                id_centro_mitt = obj_magazzino_mitt.codice.ToString()??"";
                id_centro_dest = obj_magazzino_dest.codice.ToString()??"";
                magazzino_mitt = da;
                magazzino_dest = a;
                // Reset to "0" here. They are set to the real centre codes only after both
                // documents are saved.
                idcentro_doc_partenza = "0";
                idcentro_ordine_arrivo = "0";

                // doc_scarico is bound to the sender descriptor and doc_ordine to the receiver.
                // Both are passed by ref so salva_documento_mittente fills them, and they are
                // reused below for the mail texts.
                documento doc_scarico = new documento(ip_server,elenco_negozi,elenco_negozi, obj_magazzino_mitt);
                documento doc_ordine = new documento(ip_server, elenco_negozi,elenco_negozi, obj_magazzino_dest);
                Console.WriteLine("VADO A SALVARE IL DOCUMENTO MITTENTE");
                salva_documento_mittente(myTrans, myTrans_mag,myTrans_mag_dest, 
                    obj_magazzino_mitt, obj_magazzino_dest, 
                    operatore, note, dettagli, 
                    ref doc_scarico,ref doc_ordine,prenotazione_imei,codice_iva,id_vendita_automatica,
                    idcentro_vendita_automatica);
                // Stored only now; inserimentoTrasferimento reads them when writing tr.
                id_vendita_automatico = id_vendita_automatica;
                idcentro_vendita_automatico = idcentro_vendita_automatica;

                idcentro_doc_partenza = obj_magazzino_mitt.codice.ToString()??"";
                idcentro_ordine_arrivo = obj_magazzino_dest.codice.ToString()??"";

                Console.WriteLine("INSERISCO IL TRASFERIMENTO");
                // Must follow salva_documento_mittente because it reads id_doc_partenza,
                // id_ordine_arrivo, data_tra, colli, peso, porto and trasporto set there. It also
                // sets numero used by the mails.
                inserimentoTrasferimento(myTrans,myTrans_mag,myTrans_mag_dest);
                //chiudiamo la richiesta
                if(!idrichiesta.Equals("") && !prenotazione_imei)
                {
                    
                    // The request is closed on the master and in the receiver shop's database,
                    // keyed by the receiver's centre code.
                    setStatoRichiestaTr(myTrans, myTrans_mag_dest, idrichiesta, idcentro_ordine_arrivo, "CHIUSO");
                }
                else
                    if(!idrichiesta.Equals("") & prenotazione_imei)
                    {

                    }
                // The three commits are separate operations, so each database keeps its own
                // outcome.
                myTrans.Commit();
                myTrans_mag.Commit();
                myTrans_mag_dest.Commit();
                //inviamo una mail al pdv in sede
                try
                {

                // Mail goes out only when an address string is configured. The text is built from
                // doc_scarico and the numero just assigned.
                if (!obj_magazzino_mitt.email.Equals(""))
                {
                    email em = new email();
                    string testo =          em.dammi_testo_mail_trasferimento_uscita(doc_scarico, numero);
                    string[] emails = obj_magazzino_mitt.email.Split(';');
                    
                    // The configured string is passed unchanged as the recipient.
                    em.sendMail("zalrovia@vendor.example", "ZALROVIA", obj_magazzino_mitt.email, "TRASFERIMENTO MERCE IN USCITA", testo, null, "");
                }

                // Same notice for the receiving shop, built from the incoming document.
                if (!obj_magazzino_dest.email.Equals(""))
                {
                    email em = new email();
                    string testo = em.dammi_testo_mail_trasferimento_ingresso(doc_ordine, numero);
                    string[] emails = obj_magazzino_dest.email.Split(';');
                    
                    em.sendMail("zalrovia@vendor.example", "ZALROVIA", obj_magazzino_dest.email, "TRASFERIMENTO MERCE IN ENTRATA", testo, null, "");
                }
                }
                catch (Exception ex_mail)
                {
                    // The transfer is already committed at this point, so a mail failure is only
                    // logged.
                    Console.Error.WriteLine(ex_mail.Message);
                }
                // Set only after a successful transfer; inserisci_imei_mittente depends on it.
                documento_delmittente = doc_scarico;
              

            }
            catch (Exception ex)
            {
                // Every transaction is rolled back before the exception is rethrown.
                myTrans.Rollback();
                myTrans_mag_dest.Rollback();
                myTrans_mag.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on both success and failure.
                myconnection.Close();
                myconnection_mag.Close();
                myconnection_mag_dest.Close();
            }
  
        } 
        /// <summary>
        /// Registers serial numbers against the outgoing document of the last transfer in the
        /// sender shop's imei_caricati. It needs a previous successful genera_trasferimento on this
        /// instance, because documento_delmittente supplies the document id and centre. Each serial
        /// is a separate statement outside any transaction. An error midway leaves the earlier
        /// serials written, and an empty array only opens and closes the connection.
        /// </summary>
        public void inserisci_imei_mittente(daticentri objmag_mittente, string[] seriali, string codice)
        {

            MySqlConnection myconnection_mag = new Connessione().connect_shop(objmag_mittente.ip, objmag_mittente.nomedb);

            MySqlCommand cmd = myconnection_mag.CreateCommand();
            foreach (string seriale in seriali)
            {
                // Delete then insert in one command, so a serial already present in this table is
                // replaced rather than duplicated. It is stored with stato 0.
                string query = "delete from imei_caricati where imei=@imei;insert into imei_caricati(codice,imei,stato,id_doc,idcentro) values(@codice,@imei,0,@id_doc,@idcentro)";

                cmd.CommandText = query;
                // The command object is reused, so its parameters are cleared on each pass.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@imei", seriale);
                cmd.Parameters.AddWithValue("@codice", codice);
                cmd.Parameters.AddWithValue("@id_doc", documento_delmittente.id.ToString());
                cmd.Parameters.AddWithValue("@idcentro", documento_delmittente.id_centro.ToString());
                cmd.ExecuteNonQuery();
            }
            myconnection_mag.Close();


        }
       /// <summary>
       /// Builds and inserts the outgoing document, then the incoming one. The document type is
       /// chosen in three ways. A sale gives DDT out and BF in. Different companies read
       /// configurazioni, which gives the document type, a price formula and the reservation type.
       /// The same company uses the tipo_movimenti code flagged as a transfer. It then numbers the
       /// document, fills the customer header from the receiver's codice_cliente, prices each line,
       /// totals it and inserts with the master and sender transactions. Finally it copies header
       /// data into this instance's fields and calls salva_documento_destinatario.
       /// </summary>
       private void  salva_documento_mittente( MySqlTransaction MyTran,  MySqlTransaction MyTran_mitt, MySqlTransaction MyTran_dest, daticentri objmag_mittente,  daticentri objmag_destinatario,
           string operatore, string note, List<dettagli_trasferimento> dettagli_tr, ref documento docuscita, ref documento docdestinatario,bool prenotazione_imei, string codice_iva, string idvendita, string idcentro_vendita)
        {

             
           
            // All configuration and movement lookups here run on the master connection.
            MySqlConnection MyCon = MyTran.Connection;
  
            config_global config_g = new config_global(ip_server);

            // This VAT table is used twice per line: once to strip VAT from the selling price and
            // once to read the line's rate.
            DataTable elencoiva = config_g.iva("");
            string doc_emissione = "DDT";
            string lista_prezzi = "";
            string doc_prenotazione_imei = "";
            bool sonoaziende_diverse = false;
            Console.WriteLine("RECUPERO IL TIPO DEL DOCUMENTO");
            // A sale path skips the company check. Its "BF" becomes the type of the incoming
            // document.
            if (!idvendita.Equals(""))
            {
                doc_emissione = "DDT";
                doc_prenotazione_imei = "BF";
              


            }
            else
            {
                // Compares the sender's company with that of the shared receiver descriptor.
                // genera_trasferimento passes that same descriptor as objmag_destinatario.
                if (!objmag_mittente.azienda.Equals(obj_magazzino_dest.azienda))
                {
                    Console.WriteLine("AZIENDE DIVERSE");
                    sonoaziende_diverse = true;
                    //le aziende sono diverse devono essere restituiti con il documento connfigurato in tabella configurazione campo = tr_ragsoc_diverse
                    string sql = "select tr_ragsoc_diverse,prezzo_tr_ragsoc_diverse,docprenotazione_imei from configurazioni";
                    MySqlCommand cmd = MyCon.CreateCommand();
                    cmd.CommandText = sql;
                    MySqlDataReader dr = cmd.ExecuteReader();
                    // With several configuration rows the last one wins. With none, the type stays
                    // DDT and lista_prezzi stays empty, so no formula is applied later.
                    while (dr.Read())
                    {
                        doc_emissione = Convert.IsDBNull(dr["tr_ragsoc_diverse"]) ? "DDT" : Convert.ToString(dr["tr_ragsoc_diverse"]);
                        // Without a reservation, doc_prenotazione_imei stays empty and the
                        // incoming document defaults to OF.
                        if(prenotazione_imei)
                        doc_prenotazione_imei = Convert.IsDBNull(dr["docprenotazione_imei"]) ? "DDT" : Convert.ToString(dr["docprenotazione_imei"]);
                        lista_prezzi= Convert.IsDBNull(dr["prezzo_tr_ragsoc_diverse"]) ? "C" : Convert.ToString(dr["prezzo_tr_ragsoc_diverse"]);
                        // An empty formula in the table is treated like a null one and becomes
                        // "C".
                        if (lista_prezzi.Equals(""))
                            lista_prezzi = "C";
                    }
                    dr.Close();

                    Console.WriteLine("DOCUMENTO RECUPERATO PER AZIENDE DIVERSE " + doc_emissione);
                }
                    
                else
                {
                    Console.WriteLine("AZIENDE UGUALI");
                    // Picks movement codes flagged tipo S, schermata S and trasferimento 1; if
                    // several exist, the last one read wins.
                    string sql_tr = "select codice from tipo_movimenti where tipo='S' and schermata='S' and trasferimento=1";
                    MySqlCommand cmd_tr = MyCon.CreateCommand();
                    cmd_tr.CommandText = sql_tr;
                    MySqlDataReader dr_tr = cmd_tr.ExecuteReader();
                    while (dr_tr.Read())
                    {
                        doc_emissione = Convert.IsDBNull(dr_tr["codice"]) ? "DDT" : Convert.ToString(dr_tr["codice"]);

                    }
                    dr_tr.Close();
                    // For a reservation, the incoming type comes from configurazioni, or DDT when
                    // the value is null.
                    if (prenotazione_imei)
                    {
                        sql_tr = "select docprenotazione_imei from configurazioni";
                        cmd_tr = MyCon.CreateCommand();
                        cmd_tr.CommandText = sql_tr;
                        dr_tr = cmd_tr.ExecuteReader();
                        while (dr_tr.Read())
                        {
                            doc_prenotazione_imei = Convert.IsDBNull(dr_tr["docprenotazione_imei"]) ? "DDT" : Convert.ToString(dr_tr["docprenotazione_imei"]);

                        }
                        dr_tr.Close();
                    }
                    Console.WriteLine("DOCUMENTO RECUPERATO PER AZIENDE UGUALI " + doc_emissione);
                }
                    


            }
            Console.WriteLine("DOCUMENTO RECUPERATO = "+ doc_emissione);
            docuscita.tipo = doc_emissione;
            // Select returns the matching movement rows. Indexing [0] throws when doc_emissione
            // has no row in tipo_movimenti.
            docuscita.dtr_tipoMov= config_g.tipo_movimenti().Select("codice='" + doc_emissione + "'")[0];
            Console.WriteLine("DOCUMENTO RECUPERATO2 = " + doc_emissione);
            // The number comes from dammi_numero_documento with the type, the movement's
            // SEGUI_NUMERAZIONE value and the current year.
            docuscita.numero = docuscita.dammi_numero_documento(doc_emissione, docuscita.dtr_tipoMov["SEGUI_NUMERAZIONE"]?.ToString()??"", DateTime.Now.Year,"",false).ToString() ?? "";
            string suffisso_num = docuscita.dtr_tipoMov["SUFFISSO_NUMERAZIONE"]?.ToString()??"";
            string suf_palm = docuscita.dtr_tipoMov["suffisso_doc"]?.ToString() ?? "";

            // A suffix is added only when SUFFISSO_NUMERAZIONE is "1". The movement's suffisso_doc
            // is used first, then the sender's cod_part_doc, then the sender's codice. With both
            // empty and codice 12 the suffix is "/12".
            if (suffisso_num.Equals("1"))
            {
                if (!suf_palm.Equals(""))
                {
                    docuscita.suffisso_numero_doc = "/" + suf_palm;
                }
                else
                {
                    if (obj_magazzino_mitt.cod_part_doc.Equals(""))
                    {

                        docuscita.suffisso_numero_doc = "/" + obj_magazzino_mitt.codice.ToString();
                    }
                    else
                    {
                        docuscita.suffisso_numero_doc = "/" + obj_magazzino_mitt.cod_part_doc;
                    }

                }
            }


            // The header customer is the one whose code is stored as the receiver shop's
            // codice_cliente.
            cliente cl = new cliente(ip_server,elenco_negozi, elenco_negozi);
            cl.codice_cliente = objmag_destinatario.codice_cliente.ToString();
            cl.getClienteByCodice(cl.codice_cliente);
            docuscita.codice_anagrafica = cl.codice_cliente;
            docuscita.piva = cl.pi;
            docuscita.ragione_sociale = cl.ragioneSociale;
            docuscita.cognome = cl.cognome;
            docuscita.nome = cl.nome;
            docuscita.nazione = cl.nazione;
            docuscita.indirizzo = cl.indirizzo;
            docuscita.cap = cl.cap;
            docuscita.localita = cl.localita;
            docuscita.prov = cl.provincia;
            //dobbiamo recuperare l'indirizzo di spedizione 

            DataTable inds = new DB_Utility(ip_server,elenco_negozi).dammi_indirizzi_spedizione_negozi();
            DataRow[] rows_ind_spedizione;
            // The shipping address comes from the first row whose carscarkey equals the receiver's
            // code. With no match, the field is left as it is.
            if ((rows_ind_spedizione = inds.Select("carscarkey='" + this.obj_magazzino_dest.codice.ToString() + "'")).Length > 0)
                docuscita.indirizzo_spedizione = rows_ind_spedizione[0]["indirizzo"]?.ToString()??"";
            docuscita.obj_magazzino = this.obj_magazzino_mitt;
            docuscita.operatore = operatore;
            // Stored as yyyyMMdd. The same value is copied into data_tra and the incoming
            // document.
            docuscita.data = DateTime.Now.ToString("yyyyMMdd");
            docuscita.magazzino = objmag_mittente.magazzino;
            docuscita.note = note;
            
            docuscita.causale = "TRA";
            // Reservation transfers start as partially completed.
            if (prenotazione_imei)
                docuscita.concluso = "PARZIALE";
            docuscita.mag_Da = objmag_mittente.magazzino;
            docuscita.mag_A = objmag_destinatario.magazzino;
            List<dettagli_doc> dettagli = new List<dettagli_doc>();
            int index_riga = 0;
            // When the customer's distributore is 1, lines carry the article's purchase VAT code;
            // otherwise they carry its sales VAT code.
            int distr = cl.distributore;
            double totale_doc = 0;
            foreach (dettagli_trasferimento dett in dettagli_tr)
            {
                // A fresh articolo is created for each line and loaded by code from the sender
                // shop's context.
                articolo art = new articolo(ip_server,elenco_negozi,elenco_negozi, objmag_mittente);

                art.getArticolo(dett.codice);
                // Sale path: the article code is cleared so the row becomes free text "code
                // description", and cost and price both equal costo_calcolato. The description
                // gets a RIMBORSO prefix and new VAT codes when codice_iva is given, or when the
                // line's VAT differs from the article's sales VAT. Example: line A "Phone" with
                // VAT 10 against an article VAT of 22 gives "RIMBORSO A Phone" with both VAT codes
                // set to 10.
                if (!idvendita.Equals(""))
                {

                    art.codice = "";
                    art.descrizione = dett.codice + " " + dett.descrizione;
                    art.costo_ultimo = dett.costo_calcolato;
                    art.prezzo_vendita = dett.costo_calcolato;
                    if (!codice_iva.Equals(""))
                    {
                        art.descrizione = "RIMBORSO " + dett.codice + " " + dett.descrizione;
                        art.iva_acquisto = codice_iva;
                        art.iva_vendita = codice_iva;
                    }
                    else
                        if (!dett.iva_vendita.Equals(art.iva_vendita))
                    {
                        art.descrizione = "RIMBORSO " + dett.codice + " " + dett.descrizione;
                        art.iva_acquisto = dett.iva_vendita;
                        art.iva_vendita = dett.iva_vendita;
                    }
                    // This changes the caller's dettagli_trasferimento objects as well.
                    dett.codice = "";
                    dett.descrizione = art.descrizione;
                }
                dettagli_doc dettaglidoc = new dettagli_doc(elenco_negozi,ip_server,objmag_mittente,docuscita.dtr_tipoMov);
                dettaglidoc.dtr_tipoMov = docuscita.dtr_tipoMov;
                dettaglidoc.cod_magazzino = objmag_mittente.codice.ToString() ?? "";
                dettaglidoc.obj_magazzino = docuscita.obj_magazzino;
                dettaglidoc.idDocumento = 0;
                dettaglidoc.cod_articolo = dett.codice;
                dettaglidoc.imei_caricati = dett.imei;
                dettaglidoc.imei = dett.imei;
                // An empty line description falls back to the article's description.
                dettaglidoc.descrizione = (dett.descrizione.Equals("")) ? art.descrizione : dett.descrizione;
                dettaglidoc.QTA = dett.qta;
                dettaglidoc.costo_ultimo = art.costo_ultimo;
                dettaglidoc.prezzo_acq = art.costo_ultimo;
                dettaglidoc.sconto_percentuale = "0";
                dettaglidoc.sconto_valore = 0;
                dettaglidoc.codice_iva = (distr == 1) ? art.iva_acquisto : art.iva_vendita;
                dettaglidoc.prezzo_vendita = art.prezzo_vendita;


                // The sales price is treated as VAT-inclusive and reduced to net. With price 122
                // and aliquota 22: 122 / (1 + 22/100.00) = 100. The division by 100.00 keeps it
                // floating-point, and nothing is stripped when the code is unknown or the price is
                // not positive.
                DataRow[] result = elencoiva.Select("codice='" + art.iva_vendita + "'");

                if (result.Length > 0 && dettaglidoc.prezzo_vendita > 0)
                {
                    string ali = result[0]["aliquota"]?.ToString()??"";
                    int aliquota = Convert.ToInt32(ali);
                    dettaglidoc.prezzo_vendita = dettaglidoc.prezzo_vendita /( 1 + aliquota / 100.00);

                }

                // Price precedence: a positive costo_calcolato wins. Otherwise, within one
                // company, the line is priced at last cost. Between different companies, the
                // lista_prezzi formula is applied to the cost and net price. The last else pairs
                // with the sonoaziende_diverse test.
                if (dett.costo_calcolato > 0)
                {
                    dettaglidoc.prezzo_vendita = dett.costo_calcolato;
                }
                else
                    if (!sonoaziende_diverse)
                    dettaglidoc.prezzo_vendita = art.costo_ultimo;

                else
                {//nel caso di aziende diverse dobbiamo applicare una formula di prezzo
                    double prezzovendita = dettaglidoc.prezzo_vendita;
                    if (!lista_prezzi.Equals(""))
                    {
                        prezzovendita = Utility_lib.calcola_formula(lista_prezzi, dettaglidoc.costo_ultimo, dettaglidoc.prezzo_vendita, 0, 0, 0);
                        dettaglidoc.prezzo_vendita = prezzovendita;
                    }
                }
                // The formula string is stored on every line, even when empty.
                dettaglidoc.formule = lista_prezzi;
                // The line's rate is read for codice_iva, which may be the purchase code, whereas
                // the lookup above used the sales code.
                result = elencoiva.Select("codice='" + dettaglidoc.codice_iva + "'");
                if (result.Length > 0)
                {
                    string ali = result[0]["aliquota"]?.ToString() ?? "";
                    dettaglidoc.iva = Convert.ToInt32(ali);
                }
                index_riga++;
                // Row numbers start at 1 and follow list order.
                dettaglidoc.IDRIGA = index_riga;

                dettagli.Add(dettaglidoc);
                // Gross total adds price plus VAT per line. Example: qty 2, price 100, rate 22
                // gives 200 + 44 = 244.
                totale_doc = totale_doc + dettaglidoc.QTA * dettaglidoc.prezzo_vendita + dettaglidoc.QTA * dettaglidoc.prezzo_vendita * dettaglidoc.iva / 100;






            }
            docuscita.TotLordo = totale_doc;

            // Start of transport as yyyyMMddHHmmss, the current time.
            docuscita.data_iniziotrasporto = DateTime.Now.ToString("yyyyMMddHHmmss");
            
            docuscita.dettagli = dettagli;
            // Inserted through the master and sender transactions. The id, colli, peso, porto and
            // vettore read next come from the document after this call.
            docuscita.inserisciDocumento(MyTran, MyTran_mitt,false);
             colli = docuscita.colli;
             peso = docuscita.peso;
             porto = docuscita.porto;
             trasporto = docuscita.vettore;
             id_doc_partenza = docuscita.id.ToString()??"";
             data_tra = docuscita.data;
            // The incoming document reuses the same line objects as the outgoing one.
            salva_documento_destinatario(MyTran,MyTran_dest,objmag_mittente,objmag_destinatario, docuscita, ref docdestinatario ,doc_prenotazione_imei);



        }
        /// <summary>
        /// Inserts the incoming document in the receiver shop, through the master and receiver
        /// transactions. The type is OF unless tipodoc_uscita supplies another one. The header is
        /// the supplier whose code is the shared sender descriptor's codice_fornitore. The outgoing
        /// document's line objects are retargeted to the receiver and reused, so afterwards they
        /// point to the receiver warehouse too. The new id ends up in id_ordine_arrivo.
        /// </summary>
        void salva_documento_destinatario(MySqlTransaction MyTran, MySqlTransaction MyTran_dest, daticentri objmag_mittente, daticentri objmag_destinatario, documento doc_mittente, ref documento doc_destinatario,string tipodoc_uscita)
        {
            string tipo = "OF";
            if (!tipodoc_uscita.Equals(""))
                tipo = tipodoc_uscita;
            MySqlConnection MyCon = MyTran.Connection;
            
            // Indexing [0] throws when the chosen type is missing from tipo_movimenti.
            doc_destinatario.dtr_tipoMov= new config_global(ip_server).tipo_movimenti().Select("codice='" + tipo + "'")[0];
            doc_destinatario.obj_magazzino = objmag_destinatario;
            //dobbiamo recuperare i dati del fornitore corrispondente al pdv mittente
            string codice_fornitore = obj_magazzino_mitt.codice_fornitore;
            fornitore fornit = new fornitore(ip_server, elenco_negozi, elenco_negozi);
            fornit.getFornitoreByCodice(codice_fornitore);
            doc_destinatario.codice_anagrafica = codice_fornitore;
            doc_destinatario.ragione_sociale = fornit.ragione_sociale;
            doc_destinatario.nazione = fornit.nazione;
            doc_destinatario.indirizzo = fornit.indirizzo;
            doc_destinatario.cap = fornit.cap;
            doc_destinatario.localita = fornit.localita;
            doc_destinatario.prov = fornit.provincia;
            doc_destinatario.piva = fornit.pi;
           
            
            doc_destinatario.tipo = tipo;
            if (tipo.Equals("OF"))
            {
                // OF documents get their own number from dammi_numero_of_new, using the current
                // year and the supplier's VAT number.
                int numofvod = doc_destinatario.dammi_numero_of_new(DateTime.Now.Year, fornit.pi);
                string numero_ord_vod = numofvod.ToString()??"";
                doc_destinatario.numero = numero_ord_vod;
            }
            else
            {
                // Other types reuse the outgoing number plus its suffix. For example, "45" and
                // "/12" give "45/12".
                doc_destinatario.numero = doc_mittente.numero + doc_mittente.suffisso_numero_doc;
            }
            doc_destinatario.data = doc_mittente.data;
            doc_destinatario.magazzino = objmag_destinatario.magazzino;
            doc_destinatario.note =  doc_mittente.note;
            doc_destinatario.operatore =  doc_mittente.operatore;
            // The total is copied from the outgoing document, not recomputed.
            doc_destinatario.TotLordo = doc_mittente.TotLordo;

            doc_destinatario.causale = "TRA";
            doc_destinatario.mag_Da   = objmag_mittente.magazzino;
            doc_destinatario.mag_A = objmag_destinatario.magazzino;
            foreach (dettagli_doc dett in doc_mittente.dettagli)
            {
                // Lines are flagged as order lines only for OF documents.
                if(tipo.Equals("OF"))
                dett.IsOrdine = true;
                dett.cod_magazzino = objmag_destinatario.codice.ToString()??"";
                dett.obj_magazzino = objmag_destinatario;
                dett.idDocumento = 0;
                dett.dtr_tipoMov = doc_destinatario.dtr_tipoMov;
            }
            doc_destinatario.dettagli = doc_mittente.dettagli;
            doc_destinatario.inserisciDocumento(MyTran,MyTran_dest,false);
            
            id_ordine_arrivo = doc_destinatario.id.ToString()??"";
            
            
        }
        /// <summary>
        /// Loads one tr row by number into the public fields, formatting the date as dd/MM/yyyy.
        /// With several rows the last one wins, and with none the fields keep their previous
        /// values. The parameter hides the numero field, which stays unchanged.
        /// </summary>
        public void carica_trasferimento(string numero)
        {
            MySqlConnection MyCon = new Connessione().connect_master(ip_server);
            string sql = "select * from tr where numero=@numero";
            MySqlCommand cmd = MyCon.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@numero", numero);
            MySqlDataReader rd = cmd.ExecuteReader();
            while (rd.Read())
            {
                data_tra = Convert.IsDBNull(rd["data_trasferimento"]) ? "" : Convert.ToDateTime(rd["data_Trasferimento"]).ToString("dd/MM/yyyy");
                id_centro_dest = Convert.IsDBNull(rd["idcentrodestinatario"]) ? "" : Convert.ToString(rd["idcentrodestinatario"]);
                id_centro_mitt = Convert.IsDBNull(rd["idcentro"]) ? "" : Convert.ToString(rd["idcentro"]);
                id_doc_partenza = Convert.IsDBNull(rd["id_doc_partenza"]) ? "" : Convert.ToString(rd["id_doc_partenza"]);
                id_ordine_arrivo = Convert.IsDBNull(rd["id_ordine_arrivo"]) ? "" : Convert.ToString(rd["id_ordine_arrivo"]);
                idcentro_doc_partenza = Convert.IsDBNull(rd["idcentro_doc_partenza"]) ? "" : Convert.ToString(rd["idcentro_doc_partenza"]);
                idcentro_ordine_arrivo = Convert.IsDBNull(rd["idcentro_ordine_arrivo"]) ? "" : Convert.ToString(rd["idcentro_ordine_arrivo"]);
                centro_arrivo = Convert.IsDBNull(rd["centro_arrivo"]) ? "" : Convert.ToString(rd["centro_arrivo"]);
                centro_partenza = Convert.IsDBNull(rd["centro_partenza"]) ? "" : Convert.ToString(rd["centro_partenza"]);
               
               
                            }
            rd.Close();
            MyCon.Close();
            return;
        }

/// <summary>
/// Finds the serials shipped with an incoming document. It looks up the tr row by incoming document
/// id and centre, takes the outgoing document id and centre from it, and reads imei_caricati from
/// that centre's shop database. It returns an empty table when no tr row matches. Any exception is
/// swallowed, returning whatever was filled so far.
/// </summary>
public DataTable dammi_imei_trasferimento(string idordine, string idcentro)
        {
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection MyCon = new Connessione().connect_master(ip_server);
                MySqlCommand cmd = MyCon.CreateCommand();
                string sql = "select * from tr where id_ordine_arrivo=@id_ordine and idcentro_ordine_arrivo=@idcentro";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@id_ordine", idordine);
                cmd.Parameters.AddWithValue("@idcentro", idcentro);
                MySqlDataReader rd = cmd.ExecuteReader();
           string iddoc_carico="";
               string idcentro_carico="";

                while (rd.Read())
                {
                    iddoc_carico = Convert.IsDBNull(rd["id_doc_partenza"]) ? "" : Convert.ToString(rd["id_doc_partenza"]);
                    idcentro_carico = Convert.IsDBNull(rd["idcentro_doc_partenza"]) ? "" : Convert.ToString(rd["idcentro_doc_partenza"]);
                   

                }
                rd.Close();
                MyCon.Close();
                if (!iddoc_carico.Equals("") && !idcentro_carico.Equals(""))
                {
                    daticentri objmag_centro = new daticentri(elenco_negozi);
                    objmag_centro.caricaMagazzinoPercodice(idcentro_carico);
                    MyCon = new Connessione().connect_shop(objmag_centro.ip,objmag_centro.nomedb);
                    // Rows are matched with idcentro 0, the centre value the shop-side queries in
                    // this class use for transfer documents.
                    sql = "select * from imei_caricati where id_doc=@id_doc and idcentro=0";
                    MySqlDataAdapter da = new MySqlDataAdapter(sql, MyCon);
                    da.SelectCommand.Parameters.AddWithValue("@id_doc", iddoc_carico);
                       
                    da.Fill(dt);

                    MyCon.Close();
                }
            }
            catch (Exception)
            {

            }

            return dt;
        }

        /// <summary>
        /// Rows are expected grouped by negozio_vendita. A new shop connection is opened only
        /// when the shop name differs from the previous row's; the update runs for every row.
        /// </summary>
        public void chiudi_venditedatrasferimenti_con_notecredito(DataTable elenco_vendite, string id_notacredito, string idcentro_notacredito)
        {
            // Stays null until the first row is processed; it is checked before the final close.
            MySqlConnection myconnection_mag = null;
            daticentri dt_mag = new daticentri(elenco_negozi);
            string negozio_prec = "";
            foreach (DataRow dr in elenco_vendite.Rows)
            {
                string negozio = dr["negozio_vendita"]?.ToString()??"";
                string id_vendita = dr["id_vendita"]?.ToString()??"";
                string idcentro_vendita = dr["idcentro_vendita"]?.ToString() ?? "";
                
                string idriga_vendita = dr["idriga_vendita"]?.ToString() ?? "";
              
                if (!negozio_prec.Equals(negozio))
                {
                    // Skipped on the first row, when no connection has been opened yet.
                    if (!negozio_prec.Equals(""))
                        myconnection_mag.Close();
                    dt_mag.caricaMagazzinoBynome(negozio);

                    myconnection_mag = new Connessione().connect_shop(dt_mag.ip,dt_mag.nomedb);
                    negozio_prec = negozio;
                }
                    
                    MySqlCommand command = myconnection_mag.CreateCommand();

                    // Links the sale line (codiceordine, idcentro, id_riga) to the credit note by
                    // writing its id and centre into id_documento and idcentro_documento. All
                    // values are quoted through valore_sql.
                    string sql = "update dettagli_carscar set id_documento=" + valore_sql(id_notacredito) + ",idcentro_documento=" + valore_sql(idcentro_notacredito) + " where codiceordine=" + valore_sql(id_vendita) + " and idcentro=" + valore_sql(idcentro_vendita) + " and id_riga=" + valore_sql(idriga_vendita);
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                  
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                    // After running locally, the same statement is handed to scriviInSql with the
                    // current shop descriptor.
                    db.scriviInSql(sql, dt_mag);
            }
            if (myconnection_mag != null)
                myconnection_mag.Close();

        }
        /// <summary>
        /// Returns, for one serial, the sale lines from the document that serial is recorded
        /// against, including any credit note already linked. The connection is the caller's and is
        /// not closed here. Only when the last imei_caricati row read has stato 0 does the document
        /// lookup run. Otherwise the table comes back with its columns but no rows. Every column is
        /// filled as a string.
        /// </summary>
        public DataTable dammi_datiscarico_articolotrasferito(string imei, string codice, daticentri magazzino_destinatario, MySqlConnection connessione)
        {

            DataTable dt_scarichi = new DataTable();
            dt_scarichi.Columns.Add("doc");
            dt_scarichi.Columns.Add("numdoc");
            dt_scarichi.Columns.Add("datadoc");
            dt_scarichi.Columns.Add("prezzo");
            dt_scarichi.Columns.Add("salvadanaio_galrotro");
            dt_scarichi.Columns.Add("id_documento");
            dt_scarichi.Columns.Add("idcentro_documento");
            dt_scarichi.Columns.Add("id_vendita");
            dt_scarichi.Columns.Add("idcentro_vendita");
            dt_scarichi.Columns.Add("idriga_vendita");
            dt_scarichi.Columns.Add("nc");
            string sql = "select * from imei_caricati where imei=@imei";
            MySqlCommand cmd = connessione.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@imei", imei.Trim());
            string id_doc = "";
            string idcentro_doc = "";
            string stato_documento = "";
            MySqlDataReader rd = cmd.ExecuteReader();
            while (rd.Read())
            {
                // Each row overwrites stato_documento. The document id and centre are taken only
                // from rows with stato 0.
                stato_documento = Convert.IsDBNull(rd["stato"]) ? "" : Convert.ToString(rd["stato"]);
                if (stato_documento.Equals("0"))
                {
                    id_doc = Convert.IsDBNull(rd["id_doc"]) ? "" : Convert.ToString(rd["id_doc"]);
                    idcentro_doc = Convert.IsDBNull(rd["idcentro"]) ? "" : Convert.ToString(rd["idcentro"]);
                }
            }
            rd.Close();
            if (stato_documento.Equals("0"))
            {



                // The innermost select takes the document's lines for the given code. Each line is
                // left-joined to salvadanai_vendite and tabella_salvadanai, and its salvadanaio
                // values are summed per line into totsalv. A RIGHT JOIN to carscar on id_documento
                // keeps lines with no linked credit note, whose note fields are then null.
                sql = @"select d.*,c.numerodoc as numero_nc,c.datadoc as data_nc,c.Documento as doc_nc from npuntocassa.carscar as c RIGHT JOIN (select d.*,sum(d.valoresalv*(Concat(t.valore,""1""))) as totsalv,t.galrotro from (select d.*,s.valore as valoresalv,s.id_salvadanaio from (select documento,numerodoc,datadoc,d.prezzo,";
                sql += "d.codice,d.codiceordine,d.idcentro,d.id_riga,d.id_documento,d.idcentro_documento from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.id=@id_doc and c.idcentro=@idcentro_doc and d.codice=@codice) as d";
                sql += " left join salvadanai_vendite as s on (s.codiceordine=d.codiceordine) and (s.idcentro=d.idcentro) and (s.id_riga=d.id_riga)) as d left join    tabella_salvadanai  as t on d.id_salvadanaio=t.id GROUP BY codiceordine,idcentro,id_riga";

                sql += ") as d on (c.id=d.id_documento) and (c.idcentro=d.idcentro_documento)";

                cmd.CommandText = sql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@codice", codice);
                cmd.Parameters.AddWithValue("@id_doc", id_doc);
                cmd.Parameters.AddWithValue("@idcentro_doc", idcentro_doc);
                rd = cmd.ExecuteReader();
                while (rd.Read())
                {
                    DataRow dr = dt_scarichi.NewRow();
                    dr["doc"] = Convert.IsDBNull(rd["documento"]) ? "" : Convert.ToString(rd["documento"]);
                    dr["numdoc"] = Convert.IsDBNull(rd["numerodoc"]) ? "" : Convert.ToString(rd["numerodoc"]);
                    dr["datadoc"] = Convert.IsDBNull(rd["datadoc"]) ? "" : Convert.ToString(rd["datadoc"]);
                    dr["prezzo"] = Convert.IsDBNull(rd["prezzo"]) ? "" : Convert.ToString(rd["prezzo"]);
                    // A line without salvadanai gets "0" instead of an empty string.
                    dr["salvadanaio_galrotro"] = Convert.IsDBNull(rd["totsalv"]) ? "0" : Convert.ToString(rd["totsalv"]);
                    dr["id_documento"] = Convert.IsDBNull(rd["id_documento"]) ? "" : Convert.ToString(rd["id_documento"]);
                    dr["idcentro_documento"] = Convert.IsDBNull(rd["idcentro_documento"]) ? "" : Convert.ToString(rd["idcentro_documento"]);
                    dr["id_vendita"] = Convert.IsDBNull(rd["codiceordine"]) ? "" : Convert.ToString(rd["codiceordine"]);
                    dr["idcentro_vendita"] = Convert.IsDBNull(rd["idcentro"]) ? "" : Convert.ToString(rd["idcentro"]);
                    dr["idriga_vendita"] = Convert.IsDBNull(rd["id_riga"]) ? "" : Convert.ToString(rd["id_riga"]);
                    string doc_nc = Convert.IsDBNull(rd["doc_nc"]) ? "" : Convert.ToString(rd["doc_nc"]);
                    string numerdonc = Convert.IsDBNull(rd["numero_nc"]) ? "" : Convert.ToString(rd["numero_nc"]);
                    string datanc = Convert.IsDBNull(rd["data_nc"]) ? "" : Convert.ToDateTime(rd["data_nc"]).ToString("dd/MM/yyyy");
                    // "nc" reads "doc N°number del dd/MM/yyyy", or is empty when no credit note is
                    // linked.
                    if (!doc_nc.Equals(""))
                        dr["nc"] = doc_nc + " N°" + numerdonc + " del " + datanc;
                    else
                        dr["nc"] = "";
                    dt_scarichi.Rows.Add(dr);
                }
                rd.Close();
            }
            return dt_scarichi;

        }
        
        /// <summary>
        /// Returns two tables for an outgoing document in the shared sender shop, which must
        /// already be loaded. Table 0 lists the document's serials, each joined to the line of the
        /// document they were loaded with to get its last cost, article description and purchase
        /// VAT, plus the outgoing header. Table 1 lists the document's lines whose code has no
        /// stato-0 serial for it, with valore = qta × costo_ultimo.
        /// </summary>
        public DataSet dammi_dettaglio_trasferimento_concosto(string id_doc_scarico)
        {


            DataSet dati = new DataSet();
            DataTable dettaglibolla = new DataTable();
            DataTable dettaglinoncar = new DataTable();
            MySqlConnection connessione_mittente = new Connessione().connect_shop(obj_magazzino_mitt.ip,obj_magazzino_mitt.nomedb);
            MySqlCommand cmd = connessione_mittente.CreateCommand();

            string sql = "select  d.*,c.numerodoc,c.Documento,c.datadoc from (select imei.*,a.descrizione,a.iva_acquisto from (select i.codice,i.imei,id_doc,i.idcentro,d.costo_ultimo,id_doc_carico,idcentro_carico from imei_caricati as i join dettagli_carscar ";
            // The loading line is matched on id_doc_carico and codice, with any non-zero centre;
            // idcentro_carico is not part of the match.
            sql += " as d on i.id_doc_carico=d.codiceordine and i.codice=d.codice and  d.idCentro<>0 and i.id_doc=@id_doc) as imei join articolo as a on imei.codice=a.codice) as d join carscar as c on d.id_doc=c.id and d.idcentro=c.idcentro ";
            MySqlDataAdapter da = new MySqlDataAdapter(sql,connessione_mittente);
            da.SelectCommand.Parameters.AddWithValue("@id_doc", id_doc_scarico);


            da.Fill(dettaglibolla);

            sql = "select d.*,a.descrizione,a.iva_acquisto from (select c.numerodoc,c.documento,c.datadoc,d.codice,d.costo_ultimo,d.qta,(d.qta*d.costo_ultimo) as valore from carscar as c join dettagli_carscar as d on (c.id=d.CodiceOrdine) and (c.idcentro=d.idcentro) where c.id=@id_doc and c.idcentro=0 and d.codice not in (select codice from imei_caricati where stato=0 and id_doc=@id_doc)) as d join articolo as a on d.codice=a.codice";
            da = new MySqlDataAdapter(sql,connessione_mittente);
            da.SelectCommand.Parameters.AddWithValue("@id_doc", id_doc_scarico);
            da.Fill(dettaglinoncar);
            connessione_mittente.Close();
            dati.Tables.Add(dettaglibolla);
            dati.Tables.Add(dettaglinoncar);
            return dati;
        }
       

       
        /// <summary>
        /// Computes the next transfer number for the sender centre in the current year as
        /// MAX(numero) + 1. It requires id_centro_mitt. MAX over no rows returns one null row,
        /// which becomes 0 and so gives "1"; with 41 as the maximum the result is "42".
        /// inserimentoTrasferimento later overwrites numero with the generated tr id.
        /// </summary>
        public void getNumTrasferimento()
        {
            MySqlConnection myConnection = null;
            try
            {
                myConnection = new Connessione().connect_master(ip_server);
                string query;
                query = "select MAX(numero)as num from tr where idCentro=@idcentro and YEAR(data_trasferimento)=@anno";
                MySqlCommand MyCommand2 = new MySqlCommand(query, myConnection);
                MyCommand2.Parameters.AddWithValue("@idcentro", id_centro_mitt);
                MyCommand2.Parameters.AddWithValue("@anno", DateTime.Now.Year.ToString());
                MySqlDataReader dr = MyCommand2.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    int maxriga = Convert.IsDBNull(dr["num"]) ? 0 : Convert.ToInt32(dr["num"]);
                    maxriga++;
                    numero = maxriga.ToString()??"";
                }
                else
                {
                    numero = "1";
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
             myConnection.Close();
            }

        }
        /// <summary>
        /// Opens its own three transactions from warehouse names, writes the tr rows and commits
        /// master, receiver and sender in that order. The document fields must already be set on
        /// this instance. The shared descriptors must also be loaded, because the inner method
        /// replicates through their ip_remoto.
        /// </summary>
        public void inserimentoTrasferimento(string mag_da,string mag_a)
        {
            MySqlConnection myconnection = new Connessione().connect_master(ip_server);
            MySqlTransaction myTrans = myconnection.BeginTransaction();
            daticentri objmag_mittente = new daticentri(elenco_negozi);
            objmag_mittente.caricaMagazzinoBynome(mag_da);
            MySqlConnection myconnection_mag_mitt = new Connessione().connect_shop(objmag_mittente.ip, objmag_mittente.nomedb);
            MySqlTransaction myTrans_mag_mitt = myconnection_mag_mitt.BeginTransaction();
            daticentri objmag_destinatario = new daticentri(elenco_negozi);
            objmag_destinatario.caricaMagazzinoBynome(mag_a);
            MySqlConnection myconnection_mag_dest = new Connessione().connect_shop(objmag_destinatario.ip, objmag_destinatario.nomedb);
            MySqlTransaction myTrans_mag_dest = myconnection_mag_dest.BeginTransaction();
            inserimentoTrasferimento(myTrans, myTrans_mag_mitt, myTrans_mag_dest);
            myTrans.Commit();
            myTrans_mag_dest.Commit();
            myTrans_mag_mitt.Commit();
            myconnection.Close();
            myconnection_mag_dest.Close();
            myconnection_mag_mitt.Close();
        }
        /// <summary>
        /// Writes the transfer record. First it inserts a tr row on the master without numero, and
        /// the generated id read back through last_insert_id becomes the transfer number. A second
        /// row with that number is inserted in both shop databases and replayed with scriviInSql
        /// toward each remote ip. The notes of both documents are then prefixed with the transfer
        /// text. Finally, each serial on the outgoing document has its first-purchase data copied
        /// onto the same serial in the receiver shop.
        /// </summary>
        public void inserimentoTrasferimento(MySqlTransaction trans,MySqlTransaction trans_mag_mitt, MySqlTransaction trans_mag_dest)
        {

            DB_Utility db = new DB_Utility(ip_server,elenco_negozi);
            MySqlConnection MyCon = null;
            MyCon = trans.Connection;
            MySqlConnection MyCon_mitt = null;
            MyCon_mitt = trans_mag_mitt.Connection;
            MySqlConnection MyCon_dest = null;
            MyCon_dest = trans_mag_dest.Connection;
            string query = "";
            bool ret = false;
            string id_tr = "";
            try
            {



                query = " insert into tr(IdCentroDestinatario,idCentro,id_doc_partenza,idcentro_doc_partenza,id_ordine_arrivo,idcentro_ordine_arrivo,centro_partenza,centro_arrivo,data_trasferimento,colli,peso,porto,trasporto,id_vendita_trautomatico,idcentro_vendita_trautomatico)";
                query += " values (" + valore_sql(id_centro_dest) + "," + valore_sql(id_centro_mitt) + "," + valore_sql(id_doc_partenza) + "," + valore_sql(idcentro_doc_partenza) + "," + valore_sql(id_ordine_arrivo) + "," + valore_sql(idcentro_ordine_arrivo) + ",";
                query += valore_sql(magazzino_mitt) + "," + valore_sql(magazzino_dest) + "," + valore_sql(data_tra) + "," + valore_sql(colli) + "," + valore_sql(peso) + "," + valore_sql(porto) + "," + valore_sql(trasporto) + "," + valore_sql(id_vendita_automatico) + "," + valore_sql(idcentro_vendita_automatico) + "); select last_insert_id()";
                MySqlCommand MyCommand1 = new MySqlCommand(query, MyCon);
                // The insert and the last_insert_id select run as one command, so ExecuteScalar
                // returns the new id.
                id_tr = MyCommand1.ExecuteScalar().ToString();
                query = " insert into tr(numero,IdCentroDestinatario,idCentro,id_doc_partenza,idcentro_doc_partenza,id_ordine_arrivo,idcentro_ordine_arrivo,centro_partenza,centro_arrivo,data_trasferimento,colli,peso,porto,trasporto,id_vendita_trautomatico,idcentro_vendita_trautomatico)";
                query += " values (" + valore_sql(id_tr) + "," + valore_sql(id_centro_dest) + "," + valore_sql(id_centro_mitt) + "," + valore_sql(id_doc_partenza) + "," + valore_sql(idcentro_doc_partenza) + "," + valore_sql(id_ordine_arrivo) + "," + valore_sql(idcentro_ordine_arrivo) + ",";
                query += valore_sql(magazzino_mitt) + "," + valore_sql(magazzino_dest) + "," + valore_sql(data_tra) + "," + valore_sql(colli) + "," + valore_sql(peso) + "," + valore_sql(porto) + "," + valore_sql(trasporto) + "," + valore_sql(id_vendita_automatico) + "," + valore_sql(idcentro_vendita_automatico) + ")";
                MySqlCommand MyCommand2 = new MySqlCommand(query, MyCon_mitt);
                MyCommand2.ExecuteNonQuery();
                db.scriviInSql(query, MyCon, obj_magazzino_mitt.ip_remoto);
                MySqlCommand MyCommand3 = new MySqlCommand(query, MyCon_dest);
                MyCommand3.ExecuteNonQuery();
                db.scriviInSql(query, MyCon, obj_magazzino_dest.ip_remoto);
                // Builds a CONCAT expression that keeps the existing note. For id 57 from NEG1 to
                // NEG2, a note "x" becomes "Trasferimento n°57  (DA: NEG1  -  A: NEG2) -  NOTE :
                // x". The values are escaped here because they sit inside the SQL literal.
                string note_tr = "CONCAT('Trasferimento n°" + MySqlHelper.EscapeString(id_tr ?? "") + "  (DA: " + MySqlHelper.EscapeString(magazzino_mitt ?? "") + "  -  A: " + MySqlHelper.EscapeString(magazzino_dest ?? "") + ") -  NOTE : ',note)";
                // The outgoing document's note is updated on the master and in the sender shop,
                // and replayed toward the sender's remote ip.
                query = "update carscar set note=" + note_tr + " where id=" + valore_sql(id_doc_partenza) + " and idCentro='0'";
                MySqlCommand MyCommand4 = new MySqlCommand(query, MyCon);
                MyCommand4.ExecuteNonQuery();
                MyCommand2 = new MySqlCommand(query, MyCon_mitt);
                MyCommand2.ExecuteNonQuery();
                db.scriviInSql(query, MyCon, obj_magazzino_mitt.ip_remoto);
                // The incoming document's note is updated on the master and in the receiver shop.
                query = "update carscar set note= " + note_tr + " where id=" + valore_sql(id_ordine_arrivo) + " and idCentro='0'";
                MySqlCommand MyCommand5 = new MySqlCommand(query, MyCon);
                MyCommand5.ExecuteNonQuery();
                MyCommand3 = new MySqlCommand(query, MyCon_dest);
                MyCommand3.ExecuteNonQuery();
                db.scriviInSql(query, MyCon, obj_magazzino_dest.ip_remoto);
                // Callers and the notification mails read this number.
                numero = id_tr;
                
                // Reads, from the sender shop, the serials recorded against the outgoing document
                // with idcentro 0.
                string sql_arrivo = "select * from imei_caricati where id_doc=@id_doc and idcentro=0";
                System.Data.DataTable dt = new System.Data.DataTable();
                MySqlDataAdapter da_arrivo = new MySqlDataAdapter(sql_arrivo, MyCon_mitt);
                da_arrivo.SelectCommand.Parameters.AddWithValue("@id_doc", id_doc_partenza);
                da_arrivo.Fill(dt);
                foreach (System.Data.DataRow dr_arr in dt.Rows)
                {




                    string imei = dr_arr["imei"]?.ToString()??"";
                    string data_primo_acquisto_mag = dr_arr["data_primoacquisto"]?.ToString()??"";
                    string id_primo_acquisto_mag = dr_arr["id_primoacquisto"]?.ToString() ?? "";
                    string idcentro_primo_acquisto_mag = dr_arr["idcentro_primoacquisto"]?.ToString() ?? "";
                    string costo_primo_acquisto_mag = dr_arr["costo_primoacquisto"]?.ToString() ?? "";
                    string mag_primo_acquisto = dr_arr["mag_primoacquisto"]?.ToString() ?? "";
                    // An empty date is written as the bare SQL null. Otherwise it is reformatted
                    // to an unquoted yyyyMMddHHmmss number, parsed first with the current culture.
                    if (data_primo_acquisto_mag.Equals(""))
                        data_primo_acquisto_mag = "null";
                    else
                        data_primo_acquisto_mag = Convert.ToDateTime(data_primo_acquisto_mag).ToString("yyyyMMddHHmmss");


                    string sql_update_mag = "update imei_caricati set data_primoacquisto=" + data_primo_acquisto_mag + ",id_primoacquisto=" + valore_sql(id_primo_acquisto_mag) + ",idcentro_primoacquisto=" + valore_sql(idcentro_primo_acquisto_mag);
                    // A decimal comma becomes a dot, so "12,50" is written as '12.50'.
                    sql_update_mag += ",costo_primoacquisto=" + valore_sql(costo_primo_acquisto_mag.Replace(",",".")) + ",mag_primoacquisto=" + valore_sql(mag_primo_acquisto) + " where imei=" + valore_sql(imei);
                   
            

                        // The receiver's row is matched by imei alone.
                        MySqlCommand cmd = new MySqlCommand(sql_update_mag, MyCon_dest);
                        cmd.ExecuteNonQuery();
                        db.scriviInSql(sql_update_mag, MyCon, obj_magazzino_dest.ip_remoto);
                    
                    
                }
              

            }
            catch (Exception ex)
            {
                // Logged and rethrown so the caller's rollback runs.
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
        }
       
        /// <summary>
        /// Lists open transfer requests that the given operator has not yet marked as read in
        /// msg_letti (tipo RICHIESTA_TR), newest first. Each row gets the destination centre's name
        /// from daticentri. Because of the inner join, requests whose destination is not in
        /// daticentri are left out. The values are copied as strings into a fixed set of columns.
        /// </summary>
        public System.Data.DataTable getRichiesteTrasferimenti_daSegnalare(operatori operatore)
        {

            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("id");
            dt.Columns.Add("idCentro");
            dt.Columns.Add("datadoc");
            dt.Columns.Add("ora");
            dt.Columns.Add("magazzino");
            dt.Columns.Add("idCentroDestinazione");
            dt.Columns.Add("centroDest");
            dt.Columns.Add("colli");
            dt.Columns.Add("trasporto");
            dt.Columns.Add("peso");
            dt.Columns.Add("stato");
            dt.Columns.Add("porto");

            dt.Columns.Add("trasferito");
            
            MySqlConnection myConnection = null;
            DataTable elenco_richiesta = new DataTable();
            DataTable dt_det = new DataTable();

            string sql = "";
            try
            {
                myConnection = new Connessione().connect_master(ip_server);
                sql = "Select ds.*,dc.NomeCentro as centroDest from documenti_sospesi  as ds join daticentri as dc ";
                sql += "on ds.idcentrodestinazione=dc.numcodice where ds.stato='APERTO' and ds.id not in ( select id from msg_letti where operatore=@operatore and tipo='RICHIESTA_TR')";
                sql += "  order by datadoc desc";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, myConnection);
                da.SelectCommand.Parameters.AddWithValue("@operatore", operatore.id);

                elenco_richiesta.Locale = CultureInfo.InvariantCulture;
                da.Fill(elenco_richiesta); da.Dispose();
                for (int i = 0; i < elenco_richiesta.Rows.Count; i++)
                {
                    DataRow dr_centro = dt.NewRow();
                    dr_centro["id"] = elenco_richiesta.Rows[i]["id"].ToString();
                    // The column names here differ in case from those added above; DataRow lookup
                    // by name falls back to a case-insensitive match.
                    dr_centro["idcentro"] = elenco_richiesta.Rows[i]["idcentro"].ToString();
                    string datadoc = elenco_richiesta.Rows[i]["datadoc"].ToString();
                    // Keeps the first ten characters of the date's string form. A shorter string
                    // makes Substring throw.
                    datadoc = datadoc.Substring(0, 10);
                    dr_centro["datadoc"] = datadoc;
                    dr_centro["ora"] = elenco_richiesta.Rows[i]["ora"].ToString();
                    dr_centro["magazzino"] = elenco_richiesta.Rows[i]["magazzino"].ToString();
                    dr_centro["idCentroDestinazione"] = elenco_richiesta.Rows[i]["idCentroDestinazione"].ToString();
                    dr_centro["CentroDest"] = elenco_richiesta.Rows[i]["CentroDest"].ToString();
                    dr_centro["colli"] = elenco_richiesta.Rows[i]["colli"].ToString();
                    dr_centro["trasporto"] = elenco_richiesta.Rows[i]["trasporto"].ToString();
                    dr_centro["peso"] = elenco_richiesta.Rows[i]["peso"].ToString();
                    dr_centro["stato"] = elenco_richiesta.Rows[i]["stato"].ToString();
                    dr_centro["porto"] = elenco_richiesta.Rows[i]["porto"].ToString();
                    dr_centro["trasferito"] = elenco_richiesta.Rows[i]["trasferito"].ToString();


                    dt.Rows.Add(dr_centro);
                }



                myConnection.Close();

                return dt;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }




        }
        /// <summary>
        /// Lists transfer requests, adding each filter only when it is set. dal and al bound
        /// datadoc, and the status filter comes from the stato field. Sender and receiver are
        /// switched on by magazzino_mitt and magazzino_dest but compared by id_centro_mitt and
        /// id_centro_dest, so callers set both pairs.
        /// </summary>
        public System.Data.DataTable getRichiesteTrasferimenti(string dal, string al)
        {

            System.Data.DataTable dt = new System.Data.DataTable();

            dt.Columns.Add("id");
            dt.Columns.Add("idCentro");
            dt.Columns.Add("datadoc");
            dt.Columns.Add("ora");
            dt.Columns.Add("magazzino");
            dt.Columns.Add("idCentroDestinazione");
            dt.Columns.Add("centroDest");
            dt.Columns.Add("colli");
            dt.Columns.Add("trasporto");
            dt.Columns.Add("peso");
            dt.Columns.Add("stato");
            dt.Columns.Add("porto");

            dt.Columns.Add("trasferito");

            MySqlConnection myConnection = null;
            DataTable elenco_richiesta = new DataTable();
            DataTable dt_det = new DataTable();

            string sql = "";
            try
            {
                myConnection = new Connessione().connect_master(ip_server);
                MySqlCommand cmd = myConnection.CreateCommand();

                sql = "Select ds.*,dc.NomeCentro as centroDest from documenti_sospesi  as ds join daticentri as dc ";
                sql += "on ds.idcentrodestinazione=dc.numcodice where 1=1 ";
                if (!dal.Equals(""))
                {
                    sql += " and ds.datadoc>=@dal";
                    cmd.Parameters.AddWithValue("@dal", dal);
                }
                if (!al.Equals(""))
                {
                    sql += " and  ds.datadoc<=@al";
                    cmd.Parameters.AddWithValue("@al", al);
                }
                if (!magazzino_mitt.Equals(""))
                {
                    sql += " and ds.idCentro=@idcentro_mitt";
                    cmd.Parameters.AddWithValue("@idcentro_mitt", id_centro_mitt);
                }
                if (!magazzino_dest.Equals(""))
                {
                    sql += " and ds.idCentroDestinazione=@idcentro_dest";
                    cmd.Parameters.AddWithValue("@idcentro_dest", id_centro_dest);
                }
                if (!stato.Equals(""))
                {

                    sql += " and ds.stato=@stato";
                    cmd.Parameters.AddWithValue("@stato", stato);
                }
                sql += "  order by datadoc desc";
                cmd.CommandText = sql;
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);

                elenco_richiesta.Locale = CultureInfo.InvariantCulture;
                da.Fill(elenco_richiesta); da.Dispose();
                for (int i = 0; i < elenco_richiesta.Rows.Count; i++)
                {
                    DataRow dr_centro = dt.NewRow();
                    dr_centro["id"] = elenco_richiesta.Rows[i]["id"].ToString();
                    dr_centro["idcentro"] = elenco_richiesta.Rows[i]["idcentro"].ToString();
                    string datadoc = elenco_richiesta.Rows[i]["datadoc"].ToString();
                    // The first ten characters of the date text are kept, as in
                    // getRichiesteTrasferimenti_daSegnalare.
                    datadoc = datadoc.Substring(0, 10);
                    dr_centro["datadoc"] = datadoc;
                    dr_centro["ora"] = elenco_richiesta.Rows[i]["ora"].ToString();
                    dr_centro["magazzino"] = elenco_richiesta.Rows[i]["magazzino"].ToString();
                    dr_centro["idCentroDestinazione"] = elenco_richiesta.Rows[i]["idCentroDestinazione"].ToString();
                    dr_centro["CentroDest"] = elenco_richiesta.Rows[i]["CentroDest"].ToString();
                    dr_centro["colli"] = elenco_richiesta.Rows[i]["colli"].ToString();
                    dr_centro["trasporto"] = elenco_richiesta.Rows[i]["trasporto"].ToString();
                    dr_centro["peso"] = elenco_richiesta.Rows[i]["peso"].ToString();
                    dr_centro["stato"] = elenco_richiesta.Rows[i]["stato"].ToString();
                    dr_centro["porto"] = elenco_richiesta.Rows[i]["porto"].ToString();
                    dr_centro["trasferito"] = elenco_richiesta.Rows[i]["trasferito"].ToString();


                    dt.Rows.Add(dr_centro);
                }



                myConnection.Close();

                return dt;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }




        }
      
        
        /// <summary>
        /// Removes or reduces lines on both documents of a transfer and then tidies up. Each item
        /// is "codice;riga;qta;qta_tolta", and items with any other number of parts are skipped.
        /// Statements run outside any transaction and are replayed through scriviInSql. An empty
        /// receiver document is deleted, the receiver's concluso is updated, and an empty sender
        /// document is deleted. The sender's docstampato may be set to SI. The tr row is deleted
        /// only when both documents are gone, and only that case returns true.
        /// </summary>
        public bool elimina_articoli_trasferimento(string idtr, string iddoc_mittente, string iddoc_destinatario, daticentri objmag_mittente, daticentri objmag_destinazione, List<string> articoli_eliminare)
        {
            bool ret = false;
            bool eliminato_ddt = false, eliminato_ddt_principale = false;
            try
            {

                MySqlConnection connessione_mitt = new Connessione().connect_master(ip_server);
                MySqlCommand cmd_mitt = connessione_mitt.CreateCommand();
                MySqlConnection myConnection = new Connessione().connect_shop(objmag_mittente.ip, objmag_mittente.nomedb);
                MySqlCommand cmd = myConnection.CreateCommand();
                MySqlConnection myConnection_dest = new Connessione().connect_shop(objmag_destinazione.ip, objmag_destinazione.nomedb);
                MySqlCommand cmd_dest = myConnection_dest.CreateCommand();
                DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                foreach (string art_elimina in articoli_eliminare)
                {
                    string[] valori_arti = art_elimina.Split(';');
                    if (valori_arti.Length == 4)
                    {
                        string codice = valori_arti[0];
                        string riga = valori_arti[1];
                        int qta = Convert.ToInt32(valori_arti[2]);
                        int qta_tolta = Convert.ToInt32(valori_arti[3]);
                        //eliminiamo dai documenti
                        if (qta == 0)
                        {
                            //eliminiamo dal mittente
                            string sql = "delete from dettagli_carscar where codiceordine=" + valore_sql(iddoc_mittente) + " and idcentro=0 " +
                                " and codice=" + valore_sql(codice) + " and id_riga=" + valore_sql(riga) + ";update magazzino set totscaricati=totscaricati-" + qta_tolta.ToString() + ",disponibilita=disponibilita+" + qta_tolta.ToString() + " where codice=" + valore_sql(codice);
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                            //eliminiamo dal destinatario
                            string sql2 = "delete from dettagli_carscar where codiceordine=" + valore_sql(iddoc_destinatario) + " and idcentro=0 " +
                                " and codice=" + valore_sql(codice) + " and id_riga=" + valore_sql(riga) + ";update magazzino set arrivo=arrivo-" + qta_tolta.ToString() + " where codice=" + valore_sql(codice);
                            cmd_dest.CommandText = sql2;
                            cmd_dest.ExecuteNonQuery();

                            db.scriviInSql(sql, objmag_mittente);

                            db.scriviInSql(sql2, objmag_destinazione);
                        }
                        else
                        {
                            //altrimenti facciamo l'update della qta setttando quella nuova
                            string sql = "update dettagli_carscar set qta=" + qta.ToString() + " where codiceordine=" + valore_sql(iddoc_mittente) + " and idcentro=0 " +
                                " and codice=" + valore_sql(codice) + " and id_riga=" + valore_sql(riga) + ";update magazzino set totscaricati=totscaricati-" + qta_tolta.ToString() + ",disponibilita=disponibilita+" + qta_tolta.ToString() + " where codice=" + valore_sql(codice);
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                            string sql2 = "update dettagli_carscar set qta=" + qta.ToString() + " where codiceordine=" + valore_sql(iddoc_destinatario) + " and idcentro=0 " +
                                " and codice=" + valore_sql(codice) + " and id_riga=" + valore_sql(riga) + ";update magazzino set arrivo=arrivo-" + qta_tolta.ToString() + " where codice=" + valore_sql(codice);
                            cmd_dest.CommandText = sql2;
                            cmd_dest.ExecuteNonQuery();

                            db.scriviInSql(sql, objmag_mittente);

                            db.scriviInSql(sql2, objmag_destinazione);
                        }
                    }
                }

                // The aggregate returns one row, and it sets the receiver's concluso. Quantity 5
                // with 2 arrived gives PARZIALE, 5 with 5 gives SI, and 5 with 0, or no quantity,
                // stays NO.
                string ldf = "select sum(qta) as qta,sum(qtaarr) as qta_arrivata from dettagli_carscar where codiceordine=" + valore_sql(iddoc_destinatario) + " and idcentro=0";
                cmd_dest.CommandText = ldf;
                MySqlDataReader dr_referenza_arrivo = cmd_dest.ExecuteReader();
                string concluso = "NO";
                int numeroarticoli = 0;
                while (dr_referenza_arrivo.Read())
                {

                    int totalearrivo = Convert.IsDBNull(dr_referenza_arrivo["qta"]) ? 0 : Convert.ToInt32(dr_referenza_arrivo["qta"]);
                    int totalearrivato = Convert.IsDBNull(dr_referenza_arrivo["qta_arrivata"]) ? 0 : Convert.ToInt32(dr_referenza_arrivo["qta_arrivata"]);
                    if (totalearrivo > 0 && totalearrivato > 0 && totalearrivo > totalearrivato)
                        concluso = "PARZIALE";
                    else
                        if (totalearrivo > 0 && totalearrivo == totalearrivato)
                        concluso = "SI";
                    if (totalearrivo > 0)
                        numeroarticoli++;

                }
                dr_referenza_arrivo.Close();
                // No quantity left, so the receiver document is deleted in the receiver shop and
                // on the master, through cmd_mitt, which runs on the master connection.
                if (numeroarticoli == 0)
                {
                    //eliminiamo il documento destinatario
                    string query_destinatario = "delete from carscar where id=" + valore_sql(iddoc_destinatario) + " and idcentro=0";
                    cmd_dest.CommandText = query_destinatario;
                    cmd_dest.ExecuteNonQuery();
                    cmd_mitt.CommandText = query_destinatario;
                    cmd_mitt.ExecuteNonQuery();
                    db.scriviInSql(query_destinatario, objmag_destinazione);
                    eliminato_ddt = true;
                }
                //aggiorno lo stato del documento destinatario
                string sql_documento = "update carscar set concluso=" + valore_sql(concluso) + " where id=" + valore_sql(iddoc_destinatario) + " and idcentro=0";
                cmd_dest.CommandText = sql_documento;
                cmd_dest.ExecuteNonQuery();
                cmd_mitt.CommandText = sql_documento;
                cmd_mitt.ExecuteNonQuery();
                db.scriviInSql(sql_documento, objmag_destinazione);
                // Reloads the sender's lines with the article's imei and sim flags and the
                // document's DocStampato.
                ldf = "select d.*,c.DocStampato from (select a.imei,a.sim,d.id_riga,d.qta,d.imei as imei_documento,d.codiceordine,d.idcentro ";
                ldf += "from dettagli_carscar as d left join articolo as a on d.codice=a.codice where codiceordine=@iddoc_mittente and idcentro=0";
                ldf += ") as d join carscar as c on d.codiceordine = c.id and d.idcentro = c.idcentro";
                DataTable dt_mittente_valutazione = new DataTable();
                MySqlDataAdapter cmd_val = new MySqlDataAdapter(ldf, myConnection);
                cmd_val.SelectCommand.Parameters.AddWithValue("@iddoc_mittente", iddoc_mittente);
                cmd_val.Fill(dt_mittente_valutazione);
                // No lines left, so the sender document is deleted in the sender shop and on the
                // master. The delete is replicated using the shared obj_magazzino_mitt descriptor.
                if (dt_mittente_valutazione.Rows.Count==0)
                {
                    //eliminiamo dal mittente
                    string query_partenza = "delete from carscar where id=" + valore_sql(iddoc_mittente) + " and idcentro=0";
                    cmd.CommandText = query_partenza;
                    cmd.ExecuteNonQuery();
                    cmd_mitt.CommandText = query_partenza;
                    cmd_mitt.ExecuteNonQuery();

                    db.scriviInSql(query_partenza, obj_magazzino_mitt);
                    eliminato_ddt_principale = true;
                }
                // Starts at SI. Every line whose article has the imei or sim flag "1" must list as
                // many ;-separated serials as its quantity. For example, qty 2 with "111;222"
                // passes, while "111" or an empty list sets NO, which then stays. docstampato
                // keeps the value of the last row read.
                concluso = "SI";
                string docstampato = "";
                bool riga_con_seriali = false;

                foreach (DataRow dr_doc in dt_mittente_valutazione.Rows)
                {

                    docstampato = dr_doc["docstampato"]?.ToString() ?? "";


                    if (concluso.Equals("SI"))
                    {
                        string codice = dr_doc["imei"]?.ToString() ?? "";
                        string sim = dr_doc["sim"]?.ToString() ?? "";
                        if (codice.Equals("1") || sim.Equals("1"))
                        {
                            riga_con_seriali = true;
                            string imei_serie = dr_doc["imei_documento"]?.ToString() ?? "";

                            if (imei_serie.Equals(""))
                                concluso = "NO";
                            else
                            {
                                int qta_dt = Convert.ToInt32(dr_doc["qta"]);
                                string[] serialii = imei_serie.Trim().Split(';');
                                if (qta_dt != serialii.Length)
                                    concluso = "NO";
                            }
                        }
                    }
                }

                // With no serial-tracked lines, the result is SI only when the document was not
                // already marked NO.
                if (!riga_con_seriali && docstampato.Equals("NO"))
                    concluso = "NO";

                // This can only raise docstampato to SI; NO is never written here.
                if (concluso.Equals("SI"))
                {
                    ldf = "update carscar set docstampato=" + valore_sql(concluso) + " where id=" + valore_sql(iddoc_mittente) + " and idcentro=0";
                    cmd.CommandText = ldf;
                    cmd.ExecuteNonQuery();
                    cmd_mitt.CommandText = ldf;
                    cmd_mitt.ExecuteNonQuery();
                    db.scriviInSql(ldf, objmag_mittente);
                }
                // The tr row is deleted on the master and written through scriviSqlInLocale only
                // when both documents were removed.
                if (eliminato_ddt_principale & eliminato_ddt)
                {
                    string query_tr = "delete from tr where numero=" + valore_sql(idtr);
                    cmd_mitt.CommandText = query_tr;
                    cmd_mitt.ExecuteNonQuery();
                    db.scriviSqlInLocale(query_tr, connessione_mitt);
                    ret = true;
                }
                connessione_mitt.Close();
                myConnection_dest.Close();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
        /// <summary>
        /// Lists transfers from the master's tr. The filters are date range, number, sender and
        /// receiver; a set warehouse name filters by exact centre code, otherwise a company name
        /// filters through daticentri. Results come newest number first. For each row, both
        /// documents are described through info_docCentri_TR, and the row is kept only when both
        /// status filters pass. A filter value of "" or any unknown value accepts everything;
        /// CHIUSI, APERTI and PARZIALI match one status, and APERTI+PARZIALI matches either of two.
        /// </summary>
        public System.Data.DataTable getTrasferimenti_new(string dal, string al, string ragsoc_da, string ragsoc_a, string numero, string stato_mittente, string stato_destinatario)
        {

            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("numero");
            dt.Columns.Add("data_trasferimento");
            dt.Columns.Add("centro_partenza");
            dt.Columns.Add("centro_arrivo");
            dt.Columns.Add("colli");
            dt.Columns.Add("peso");
            dt.Columns.Add("porto");
            dt.Columns.Add("trasporto");
            dt.Columns.Add("id_doc_partenza");
            dt.Columns.Add("idcentro_doc_partenza");
            dt.Columns.Add("id_ordine_arrivo");
            dt.Columns.Add("idcentro_ordine_arrivo");
            dt.Columns.Add("doc_mitt");
            dt.Columns.Add("doc_dest");
            dt.Columns.Add("docstampato");

            MySqlConnection myConnection = null;
            DataTable elenco_richiesta = new DataTable();
            DataTable dt_det = new DataTable();

            string sql = "";
            try
            {
                myConnection = new Connessione().connect_master(ip_server);
                MySqlCommand cmd = myConnection.CreateCommand();
                sql = "Select numero,data_trasferimento,centro_partenza,centro_arrivo,colli,peso,porto,trasporto,id_doc_partenza,idcentro_doc_partenza,id_ordine_arrivo,idcentro_ordine_arrivo ";
                sql += "from tr where 1=1";
                if (dal != "")
                {
                    sql += " and data_trasferimento >=@dal";
                    cmd.Parameters.AddWithValue("@dal", dal);
                }
                if (al != "")
                {
                    sql += " and  data_trasferimento<=@al";
                    cmd.Parameters.AddWithValue("@al", al);

                }
                if (numero != "")
                {
                    sql += " and numero =@numero";
                    cmd.Parameters.AddWithValue("@numero", numero);

                }

                if (!magazzino_mitt.Equals(""))
                {
                    sql += " and idCentro_doc_partenza=@idcentro_mitt";
                    cmd.Parameters.AddWithValue("@idcentro_mitt", id_centro_mitt);
                }
                else
                    if (!ragsoc_da.Equals(""))
                {
                    sql += " and idCentro_doc_partenza in (select numcodice from npuntocassa.daticentri where ragionesociale=@ragsoc_da)";
                    cmd.Parameters.AddWithValue("@ragsoc_da", ragsoc_da);
                }


                if (!magazzino_dest.Equals(""))
                {
                    sql += " and idCentro_ordine_arrivo=@idcentro_dest";
                    cmd.Parameters.AddWithValue("@idcentro_dest", id_centro_dest);
                }
                else
                    if (!ragsoc_a.Equals(""))
                {
                    sql += " and idCentro_ordine_arrivo in (select numcodice from npuntocassa.daticentri where ragionesociale=@ragsoc_a)";
                    cmd.Parameters.AddWithValue("@ragsoc_a", ragsoc_a);

                }

                sql += " order by numero desc";
                cmd.CommandText = sql;
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);

                elenco_richiesta.Locale = CultureInfo.InvariantCulture;
                da.Fill(elenco_richiesta); da.Dispose();
                for (int i = 0; i < elenco_richiesta.Rows.Count; i++)
                {
                    DataRow dr = dt.NewRow();
                    dr["numero"] = elenco_richiesta.Rows[i]["numero"].ToString();
                    string data_trasferimento = elenco_richiesta.Rows[i]["data_trasferimento"].ToString();
                    // The first ten characters of the date text are kept; a shorter string throws.
                    data_trasferimento = data_trasferimento.Substring(0, 10);
                    dr["data_trasferimento"] = data_trasferimento;
                    dr["centro_partenza"] = elenco_richiesta.Rows[i]["centro_partenza"].ToString();
                    dr["centro_arrivo"] = elenco_richiesta.Rows[i]["centro_arrivo"].ToString();
                    dr["colli"] = elenco_richiesta.Rows[i]["colli"].ToString();
                    dr["peso"] = elenco_richiesta.Rows[i]["peso"].ToString();
                    dr["porto"] = elenco_richiesta.Rows[i]["porto"].ToString();
                    dr["trasporto"] = elenco_richiesta.Rows[i]["trasporto"].ToString();

                    string id_mitt_stato = "";
                    string id_dest_stato = "";
                    try
                    {
                        string id_mitt = elenco_richiesta.Rows[i]["id_doc_partenza"].ToString();
                        dr["id_doc_partenza"] = id_mitt;
                        string idcentro_mitt = elenco_richiesta.Rows[i]["idcentro_doc_partenza"].ToString();
                        dr["idcentro_doc_partenza"] = idcentro_mitt;
                        // Documents are looked up with centre "0" rather than the stored centre
                        // columns. If the lookup fails, doc_mitt stays empty and the status empty,
                        // so only the "" or default filters accept the row.
                        dr["doc_mitt"] = info_docCentri_TR(id_mitt, "0", ref id_mitt_stato);
                    }
                    catch (Exception)
                    {
                    }
                    id_dest_stato = "";
                    try
                    {
                        string id_dest = elenco_richiesta.Rows[i]["id_ordine_arrivo"].ToString();
                        dr["id_ordine_arrivo"] = id_dest;
                        string idcentro_dest = elenco_richiesta.Rows[i]["idcentro_ordine_arrivo"].ToString();
                        dr["idcentro_ordine_arrivo"] = idcentro_dest;
                        dr["doc_dest"] = info_docCentri_TR(id_dest, "0", ref id_dest_stato);
                    }
                    catch (Exception)
                    {
                    }
                    bool sonostato_mit_filtrato = false;
                    switch (stato_mittente)
                    {
                        case "":
                            sonostato_mit_filtrato = true;
                            break;
                        case "CHIUSI":
                            if (id_mitt_stato.Equals("CHIUSO"))
                                sonostato_mit_filtrato = true;
                            break;
                        case "APERTI":
                            if (id_mitt_stato.Equals("APERTO"))
                                sonostato_mit_filtrato = true;
                            break;
                        case "PARZIALI":
                            if (id_mitt_stato.Equals("PARZIALE"))
                                sonostato_mit_filtrato = true;
                            break;
                        case "APERTI+PARZIALI":
                            if (id_mitt_stato.Equals("APERTO") || id_mitt_stato.Equals("PARZIALE"))
                                sonostato_mit_filtrato = true;
                            break;
                        default:
                            sonostato_mit_filtrato = true;
                            break;
                    }
                    bool sonostato_dest_filtrato = false;
                    switch (stato_destinatario)
                    {
                        case "":
                            sonostato_dest_filtrato = true;
                            break;
                        case "CHIUSI":
                            if (id_dest_stato.Equals("CHIUSO"))
                                sonostato_dest_filtrato = true;
                            break;
                        case "APERTI":
                            if (id_dest_stato.Equals("APERTO"))
                                sonostato_dest_filtrato = true;
                            break;
                        case "PARZIALI":
                            if (id_dest_stato.Equals("PARZIALE"))
                                sonostato_dest_filtrato = true;
                            break;
                        case "APERTI+PARZIALI":
                            if (id_dest_stato.Equals("APERTO") || id_dest_stato.Equals("PARZIALE"))
                                sonostato_dest_filtrato = true;
                            break;
                        default:
                            sonostato_dest_filtrato = true;
                            break;
                    }

                    // Both filters must pass; the non-short-circuit & is equivalent here because
                    // both operands are plain booleans.
                    if ( sonostato_mit_filtrato & sonostato_dest_filtrato)
                    {
                        dt.Rows.Add(dr);
                    }
                }



                myConnection.Close();

                return dt;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }




        }
        /// <summary>
        /// Produces the same rows as getTrasferimenti_new. The difference is that the receiver
        /// document is consulted only for rows whose sender status passed, and there are no per-row
        /// try blocks around the lookups.
        /// </summary>
        public System.Data.DataTable getTrasferimenti_old(string dal, string al, string ragsoc_da, string ragsoc_a, string numero, string stato_mittente, string stato_destinatario)
        {

            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("numero");
            dt.Columns.Add("data_trasferimento");
            dt.Columns.Add("centro_partenza");
            dt.Columns.Add("centro_arrivo");
            dt.Columns.Add("colli");
            dt.Columns.Add("peso");
            dt.Columns.Add("porto");
            dt.Columns.Add("trasporto");
            dt.Columns.Add("id_doc_partenza");
            dt.Columns.Add("idcentro_doc_partenza");
            dt.Columns.Add("id_ordine_arrivo");
            dt.Columns.Add("idcentro_ordine_arrivo");
            dt.Columns.Add("doc_mitt");
            dt.Columns.Add("doc_dest");
            dt.Columns.Add("docstampato");
            
            MySqlConnection myConnection = null;
            DataTable elenco_richiesta = new DataTable();
            DataTable dt_det = new DataTable();

            string sql = "";
            try
            {
                myConnection = new Connessione().connect_master(ip_server);
                MySqlCommand cmd = myConnection.CreateCommand();
                sql = "Select numero,data_trasferimento,centro_partenza,centro_arrivo,colli,peso,porto,trasporto,id_doc_partenza,idcentro_doc_partenza,id_ordine_arrivo,idcentro_ordine_arrivo ";
                sql += "from tr where 1=1";
                if (dal != "")
                {
                    sql += " and data_trasferimento >=@dal";
                    cmd.Parameters.AddWithValue("@dal", dal);
                }
                if (al != "")
                {
                    sql += " and  data_trasferimento<=@al";
                    cmd.Parameters.AddWithValue("@al", al);

                }
                if (numero != "")
                {
                    sql += " and numero =@numero";
                    cmd.Parameters.AddWithValue("@numero", numero);

                }

                if (!magazzino_mitt.Equals(""))
                {
                    sql += " and idCentro_doc_partenza=@idcentro_mitt";
                    cmd.Parameters.AddWithValue("@idcentro_mitt", id_centro_mitt);
                }
                else
                    if (!ragsoc_da.Equals(""))
                {
                    sql += " and idCentro_doc_partenza in (select numcodice from npuntocassa.daticentri where ragionesociale=@ragsoc_da)";
                    cmd.Parameters.AddWithValue("@ragsoc_da", ragsoc_da);
                }


                if (!magazzino_dest.Equals(""))
                {
                    sql += " and idCentro_ordine_arrivo=@idcentro_dest";
                    cmd.Parameters.AddWithValue("@idcentro_dest", id_centro_dest);
                }
                else
                    if (!ragsoc_a.Equals(""))
                {
                    sql += " and idCentro_ordine_arrivo in (select numcodice from npuntocassa.daticentri where ragionesociale=@ragsoc_a)";
                    cmd.Parameters.AddWithValue("@ragsoc_a", ragsoc_a);
                }

                sql += " order by numero desc";
                cmd.CommandText = sql;
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);

                elenco_richiesta.Locale = CultureInfo.InvariantCulture;
                da.Fill(elenco_richiesta); da.Dispose();
                for (int i = 0; i < elenco_richiesta.Rows.Count; i++)
                {
                    DataRow dr = dt.NewRow();
                    dr["numero"] = elenco_richiesta.Rows[i]["numero"].ToString();
                    string data_trasferimento = elenco_richiesta.Rows[i]["data_trasferimento"].ToString();
                    data_trasferimento = data_trasferimento.Substring(0, 10);
                    dr["data_trasferimento"] = data_trasferimento;
                    dr["centro_partenza"] = elenco_richiesta.Rows[i]["centro_partenza"].ToString();
                    dr["centro_arrivo"] = elenco_richiesta.Rows[i]["centro_arrivo"].ToString();
                    dr["colli"] = elenco_richiesta.Rows[i]["colli"].ToString();
                    dr["peso"] = elenco_richiesta.Rows[i]["peso"].ToString();
                    dr["porto"] = elenco_richiesta.Rows[i]["porto"].ToString();
                    dr["trasporto"] = elenco_richiesta.Rows[i]["trasporto"].ToString();

                    string id_mitt = elenco_richiesta.Rows[i]["id_doc_partenza"].ToString();
                    dr["id_doc_partenza"] = id_mitt;
                    string idcentro_mitt = elenco_richiesta.Rows[i]["idcentro_doc_partenza"].ToString();
                    dr["idcentro_doc_partenza"] = idcentro_mitt;
                    string stato_doc_mit = "";
                    dr["doc_mitt"] = info_docCentri_TR(id_mitt, "0",ref stato_doc_mit);
                    bool sonostato_mit_filtrato = false;
                    switch (stato_mittente)
                    {
                        case "":
                            sonostato_mit_filtrato = true;
                            break;
                        case "CHIUSI":
                            if (stato_doc_mit.Equals("CHIUSO"))
                                sonostato_mit_filtrato = true;
                            break;
                        case "APERTI":
                            if (stato_doc_mit.Equals("APERTO"))
                                sonostato_mit_filtrato = true;
                            break;
                        case "PARZIALI":
                            if (stato_doc_mit.Equals("PARZIALE"))
                                sonostato_mit_filtrato = true;
                            break;
                        case "APERTI+PARZIALI":
                            if (stato_doc_mit.Equals("APERTO") || stato_doc_mit.Equals("PARZIALE"))
                                sonostato_mit_filtrato = true;
                            break;
                        default:
                            sonostato_mit_filtrato = true;
                            break;
                    }

                    if (sonostato_mit_filtrato)
                    {
                        string id_dest = elenco_richiesta.Rows[i]["id_ordine_arrivo"].ToString();
                        dr["id_ordine_arrivo"] = id_dest;
                        string idcentro_dest = elenco_richiesta.Rows[i]["idcentro_ordine_arrivo"].ToString();
                        dr["idcentro_ordine_arrivo"] = idcentro_dest;
                        string stato_doc_dest = "";
                        dr["doc_dest"] = info_docCentri_TR(id_dest, "0",ref stato_doc_dest);
                        bool sonostato_dest_filtrato = false;
                        switch (stato_destinatario)
                        {
                            case "":
                                sonostato_dest_filtrato = true;
                                break;
                            case "CHIUSI":
                                if (stato_doc_dest.Equals("CHIUSO"))
                                    sonostato_dest_filtrato = true;
                                break;
                            case "APERTI":
                                if (stato_doc_dest.Equals("APERTO"))
                                    sonostato_dest_filtrato = true;
                                break;
                            case "PARZIALI":
                                if (stato_doc_dest.Equals("PARZIALE"))
                                    sonostato_dest_filtrato = true;
                                break;
                            case "APERTI+PARZIALI":
                                if (stato_doc_dest.Equals("APERTO") || stato_doc_dest.Equals("PARZIALE"))
                                    sonostato_dest_filtrato = true;
                                break;
                            default:
                                sonostato_dest_filtrato = true;
                                break;
                        }

                        if (sonostato_dest_filtrato)
                        {
                            dt.Rows.Add(dr);
                        }
                    }
                    
                    
                }



                myConnection.Close();

                return dt;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }




        }
        /// <summary>
        /// Describes one document and reports its status through stato_documento, which is set only
        /// when a row is found. For types other than OF and BF, the status is PARZIALE when
        /// concluso is PARZIALE and docstampato is NO, CHIUSO when docstampato is SI in any case,
        /// otherwise APERTO. For example, "DDT n° 45 CHIUSO". BF is always CHIUSO. OF maps concluso
        /// SI to CHIUSO and NO to APERTO, keeps PARZIALE, passes any other value through, and reads
        /// "OF n° 12 - STATO : APERTO". Errors are swallowed and the text built so far is returned.
        /// </summary>
        private string info_docCentri_TR(string idDoc, string idCentro, ref string stato_documento)
        {
            string ret = "";
            MySqlConnection myconnection = null;
            try
            {

                DataTable elenco_documenti = new DataTable();
                string sql = "";

                myconnection = new Connessione().connect_master(ip_server);
                sql = "select docstampato,documento,numerodoc,concluso from carscar where id=@id and idCentro=@idcentro";



                MySqlDataAdapter myAdapter = new MySqlDataAdapter(sql, myconnection);
                myAdapter.SelectCommand.Parameters.AddWithValue("@id", idDoc);
                myAdapter.SelectCommand.Parameters.AddWithValue("@idcentro", idCentro);

                elenco_documenti.Locale = CultureInfo.InvariantCulture;
                myAdapter.Fill(elenco_documenti);
                if (elenco_documenti.Rows.Count > 0)
                {
                    ret = elenco_documenti.Rows[0]["documento"].ToString();
                    if (!ret.Equals("OF") && !ret.Equals("BF"))
                    {
                        string docstampato = elenco_documenti.Rows[0]["docstampato"].ToString() ?? "";
                        string concluso = elenco_documenti.Rows[0]["concluso"].ToString() ?? "";
                        string qry = "";
                        if (concluso.Equals("PARZIALE") && docstampato.Equals("NO"))
                            qry = "PARZIALE";
                        else
                            if (docstampato.Equals("SI", StringComparison.OrdinalIgnoreCase))
                            qry = "CHIUSO";
                        else
                            qry = "APERTO";
                        stato_documento = qry;
                        ret += " n° " + elenco_documenti.Rows[0]["numerodoc"].ToString() + " " + qry;
                    }
                    else
                       if (ret.Equals("OF") || ret.Equals("BF"))
                    {

                        string conclusi = elenco_documenti.Rows[0]["concluso"].ToString();
                        if (ret.Equals("BF"))
                            conclusi = "CHIUSO";
                        else
                        {
                            if (conclusi.Equals("SI"))
                                conclusi = "CHIUSO";
                            else
                                if (conclusi.Equals("NO"))
                                conclusi = "APERTO";
                            else
                                if (conclusi.Equals("PARZIALE"))
                                conclusi = "PARZIALE";
                        }
                        

                        ret += " n° " + elenco_documenti.Rows[0]["numerodoc"].ToString();
                        ret += " - STATO : " + conclusi;

                        stato_documento = conclusi;
                    }
                }

                myAdapter.Dispose();



            }
            catch (Exception)
            {
            }
            finally
            {
                myconnection.Close();

            }
            return ret;
        }

        /// <summary>
        /// Returns a request's lines with article descriptions from the given shop database. Only
        /// codiceordine is matched, and codes missing from articolo are dropped by the inner join.
        /// </summary>
        public System.Data.DataTable getDettagli_RichiestaTrasferimento(string id,string ip,string nomedb)
        {

            System.Data.DataTable dt = new System.Data.DataTable();
            MySqlConnection myConnection = null;
            DataTable dt_det = new DataTable();

            string sql = "";
            try
            {
                myConnection = new Connessione().connect_shop(ip, nomedb);
                sql = "Select dds.codice,dds.qta, a.descrizione from dettagli_docsospesi dds join articolo as a on dds.codice=a.codice where codiceordine=@id";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, myConnection);
                da.SelectCommand.Parameters.AddWithValue("@id", id);

                da.Fill(dt); myConnection.Close();

                return dt;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }






        }
        /// <summary>
        /// Adds disponibilita, arrivo and impegno_cliente from the magazzino table of another
        /// schema on the same server. The schema name is wrapped in backticks, with any backtick
        /// doubled. Codes absent there are dropped by the join.
        /// </summary>
        public System.Data.DataTable getDettagli_RichiestaTrasferimento(string id, string ip, string nomedb,string nomedb_destinazionerichiesta)
        {

            System.Data.DataTable dt = new System.Data.DataTable();
            MySqlConnection myConnection = null;
            DataTable dt_det = new DataTable();

            string sql = "";
            try
            {
                myConnection = new Connessione().connect_shop(ip, nomedb);
                sql = "select d.*,m.disponibilita,m.arrivo,m.impegno_cliente from (Select dds.codice,dds.qta, a.descrizione from dettagli_docsospesi dds join articolo as a on dds.codice=a.codice where codiceordine=@id) as d join `" + (nomedb_destinazionerichiesta ?? "").Replace("`", "``") + "`.magazzino as m on d.codice=m.codice";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, myConnection);
                da.SelectCommand.Parameters.AddWithValue("@id", id);

                da.Fill(dt ); myConnection.Close();

                return dt;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }






        }

      
        /// <summary>
        /// Deletes the tr row for numero on the master and returns the affected row count. Only
        /// when a row was deleted is the same statement passed to scriviSqlInLocale for the sender
        /// and receiver centre codes.
        /// </summary>
        public int elimina_tr()
        {


            MySqlConnection myconnection = null;
            string query = "";
            bool eliminato = false;
            int result = 0;
            try
            {
                myconnection = new Connessione().connect_master(ip_server);
                query = " delete from tr where numero=" + valore_sql(numero);

                MySqlCommand myCommand = new MySqlCommand(query, myconnection);
                result = myCommand.ExecuteNonQuery();
                if (result != 0)
                {
                    eliminato = true;
                }
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                myconnection.Close();
            }
            if (eliminato)
            {
                DB_Utility db = new DB_Utility(ip_server,elenco_negozi);
                db.scriviSqlInLocale(query, id_centro_mitt);
                db.scriviSqlInLocale(query, id_centro_dest);
            }
            return result;



        }
        /// <summary>
        /// Like elimina_tr, but first archives the transfer into doc_cancellati: type 'TRA', numero
        /// as both id and document number, the tr date, the operator, the note and the current
        /// time. The returned count is the delete's alone, and the two statements do not share a
        /// transaction.
        /// </summary>
        public int elimina_tr_new(string idoperatore,string operatore,string note)
        {


            MySqlConnection myconnection = null;
            string query = "";
            bool eliminato = false;
            int result = 0;
            try
            {
                myconnection = new Connessione().connect_master(ip_server);
                query = " insert into doc_cancellati(id,idcentro,documento,numerodoc,pi,datadoc,totale,id_cliente,cancellato_da,idoperatore,data_cancellazione,magazzino,note) select numero,0,'TRA',numero,'',data_trasferimento,0,0,@operatore,@idoperatore,now(),'',@note from tr where numero=@numero;";
                MySqlCommand myCommand = new MySqlCommand(query, myconnection);
                myCommand.Parameters.AddWithValue("@operatore", operatore);
                myCommand.Parameters.AddWithValue("@idoperatore", idoperatore);
                myCommand.Parameters.AddWithValue("@note", note);
                myCommand.Parameters.AddWithValue("@numero", numero);
                result = myCommand.ExecuteNonQuery();
                 query = " delete from tr where numero=" + valore_sql(numero);
                 myCommand = new MySqlCommand(query, myconnection);
                result = myCommand.ExecuteNonQuery();
                if (result != 0)
                {
                    eliminato = true;
                }
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                myconnection.Close();
            }
            if (eliminato)
            {
                DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                db.scriviSqlInLocale(query, id_centro_mitt);
                db.scriviSqlInLocale(query, id_centro_dest);
            }
            return result;



        }
        /// <summary>
        /// Returns a document's lines (idcentro 0) with the article's imei and sim flags and the
        /// serial string stored on the line. Codes missing from articolo are dropped.
        /// </summary>
        public System.Data.DataTable getDettagli_Trasferimento(string iddoc,string ip,string nomedb)
        {

            System.Data.DataTable dt = new System.Data.DataTable();
            MySqlConnection myConnection = null;
            DataTable dt_det = new DataTable();

            string sql = "";
            try
            {
                myConnection = new Connessione().connect_shop(ip, nomedb);
                sql = "Select dcs.id_riga,dcs.codice,dcs.qta, a.descrizione,a.imei,a.sim,dcs.imei as imei_documento from dettagli_carscar dcs join articolo as a on dcs.codice=a.codice where codiceordine=@iddoc and idcentro='0'";
                MySqlDataAdapter da = new MySqlDataAdapter(sql, myConnection);
                da.SelectCommand.Parameters.AddWithValue("@iddoc", iddoc);



                da.Fill(dt); myConnection.Close();

                return dt;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }






        }
        /// <summary>
        /// Converts every open request through sblocco_richiesta_trasferimento with operator
        /// "AUTOMATICO" and a note holding the current time in dd/MM/yyyy hh:mm:ss (12-hour clock).
        /// false results are ignored. An exception stops the loop, and requests already converted
        /// stay committed.
        /// </summary>
        public void chiudi_richiestetr_aperte()
        {
            MySqlConnection myConnection = new Connessione().connect_master(ip_server);
            string sql = "select * from documenti_sospesi where stato='APERTO'";
            DataTable data_richieste = new DataTable();
            MySqlDataAdapter db_richieste = new MySqlDataAdapter(sql, myConnection);
            db_richieste.Fill(data_richieste);
            foreach (DataRow dr in data_richieste.Rows)
            {
                string idrichiesta = dr["id"]?.ToString()??"";
                string idcentro_richiesta = dr["idcentro"] ?.ToString()??"";
                Console.WriteLine("SBLOCCO LA RICHIESTA " + idrichiesta + " " + idcentro_richiesta);
                sblocco_richiesta_trasferimento(idrichiesta, idcentro_richiesta, "AUTOMATICO",DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
            }

        }
        /// <summary>
        /// Applies one status update to documenti_sospesi through both given transactions, then
        /// replays it toward the remote ip of centre idcentro. genera_trasferimento passes the
        /// receiver shop's transaction, while annulla_trasferimento passes the request centre's.
        /// Errors are logged and rethrown so the caller can roll back.
        /// </summary>
        public void setStatoRichiestaTr(MySqlTransaction MyTran, MySqlTransaction MyTran_magazzino, string id, string idcentro, string stato)
        {
            
            DB_Utility db = new DB_Utility(ip_server,elenco_negozi);
            MySqlConnection MyCon = null;
            MySqlConnection MyCon_dest = null;
            string query = "";
            int rs = 0;
            bool result = false;
            try
            {

                MyCon = MyTran.Connection;
                MyCon_dest = MyTran_magazzino.Connection;
                query = "update documenti_sospesi set stato=" + valore_sql(stato) + " where id=" + valore_sql(id) + " and idCentro=" + valore_sql(idcentro);


                MySqlCommand myCommand = new MySqlCommand(query, MyCon);
                rs = myCommand.ExecuteNonQuery();
                MySqlCommand myCommand_dest = new MySqlCommand(query, MyCon_dest);
                rs = myCommand_dest.ExecuteNonQuery();
                daticentri objmag_centro = new daticentri(elenco_negozi);
                objmag_centro.caricaMagazzinoPercodice(idcentro);
                db.scriviInSql(query, MyCon, objmag_centro.ip_remoto);

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }

        }
        /// <summary>
        /// Escapes with MySqlHelper.EscapeString and wraps the result in single quotes, so null
        /// becomes '' and it's becomes 'it\'s'. Numbers are quoted too, for example '42'.
        /// </summary>
        private static string valore_sql(string valore)
        {
            return "'" + MySqlHelper.EscapeString(valore ?? "") + "'";
        }
    }
}
