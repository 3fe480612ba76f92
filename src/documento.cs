/*
 * Holds one stock or sales document as public fields plus a list of dettagli_doc lines, and moves
 * it between those fields and the carscar and dettagli_carscar tables. Writes go to two places: a
 * master database reached through ip_server and the shop database of obj_magazzino, usually in
 * paired transactions. Shop statements are also queued as script_sql entries, which
 * DB_Utility.scriviInSql receives after the commits. caricaDocumento fills the fields and the
 * original lines that modificaDocumento, cancellaDocumento and copia_documento build on.
 * dtr_tipoMov, the row matched from the movement-type table, steers stock updates, order links and
 * prima nota entries. Several write methods double apostrophes in the fields in place.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using VodaPcConnection;

namespace AlraLix
{

    /// <summary>
    /// Implements ICloneable through MemberwiseClone. A clone gets its own copy of the field values
    /// but shares the same dettagli lists, DataTables, dtr_tipoMov row and obj_magazzino with the
    /// original, so changing a line object in one changes it in the other.
    /// </summary>
    public class documento : ICloneable
    {
        /// <summary>
        /// Active shop list handed to DB_Utility, articolo, dettagli_doc and the other helpers
        /// built here. elenco_negozi_tutti below is the wider list, used for daticentri lookups by
        /// name and for sending the queued script_sql entries once the transactions have committed.
        /// </summary>
        private DataTable elenco_negozi=null;
        private DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Server address given to connect_master for every master-database call, and passed on to
        /// each helper constructed inside this class.
        /// </summary>
        private String ip_server = "";
        /// <summary>
        /// Row from the movement-type table whose codice equals tipo. Its tipo, valcarico,
        /// schermata and causale columns drive stock updates, order handling and prima nota.
        /// Several methods read it without a null check, so it must be set before they run.
        /// inserisciDocumento and modificaDocumento fill it when it is still null while walking the
        /// lines, and aggiungiDettaglioDocumento_ fills it before inserting its line.
        /// </summary>
        public DataRow dtr_tipoMov = null;
        /// <summary>
        /// When true, inserisciDocumento also calls scarico_imei_magazzino on every line, inside
        /// the same transactions as the line inserts.
        /// </summary>
        public bool scarico_imei_pellevia = false;
        /// <summary>
        /// Centre code as text. dammi_numero_documento passes it to dammi_dati_centro and reads the
        /// first row without a check, so it must match a known centre before numbering is
        /// requested.
        /// </summary>
        public String cod_magazzino = "";
        /// <summary>
        /// Document key together with id_centro. inserisciDocumento replaces it with the value from
        /// last_insert_id, and sets it back to 0 when the insert fails, so a caller can tell the
        /// two outcomes apart.
        /// </summary>
        public long id=0;
        public int id_riga = -1;
        /// <summary>
        /// Second half of the (id, idcentro) key used in carscar, dettagli_carscar and
        /// documenti_ordini. inserisciDocumento forces it to 0 for every document type except CO
        /// before writing.
        /// </summary>
        public int id_centro=0;
        public String tipo="";        
        public string numero="";
        public string causale_doc = "";
        public string suffisso_numero_doc = "";
        /// <summary>
        /// Document date as text, and its format depends on who set it last. caricaDocumento writes
        /// dd/MM/yyyy. Insert, modify and controllaDocEsistente read it as yyyyMMdd and slice year,
        /// month and day by position. copia_documento converts from the first form to the second
        /// before inserting.
        /// </summary>
        public string data="";
        public string ora="";
        public String codice_anagrafica = "";
        public String tipo_anagrafica = "";
        public string piva="";
        public String id_anag = "";
        public String cod_contatto = "";
        public string idoperatore="";
        public string operatore="";
        public string magazzino="";
        public string note="";
        public string note_interne="";
        public double TotLordo=0;
        public double TotNetto = 0;
        public double iva = 0;
        /// <summary>
        /// Filled by caricaDocumento from the concluso column. SI becomes CHIUSO, NO becomes
        /// APERTO, and any other value is copied through unchanged.
        /// </summary>
        public string stato="";
        public string sconto_percentuale="";
        public double sconto_valore = 0;
        public string pagamento1="";
        public double TotPag1 = 0;
        public string pagamento2="";
        public double TotPag2 = 0;
        public String codice_pagamento = "", codice_pagamento1_fe="";
        /// <summary>
        /// Written as text into split_payment by insert and modify; caricaDocumento reads it back
        /// with Convert.ToInt16.
        /// </summary>
        public int SplitPayment = 0;
        public string SplitPay_doc = "";
        public string SplitPay_num = "";
        /// <summary>
        /// Insert and modify turn this into an SQL literal for direct concatenation. An empty value
        /// becomes the bare word null; anything else is wrapped in quotes unless it already starts
        /// with one.
        /// </summary>
        public string SplitPay_data = "";
        public string SplitPay_cig = "";
        public string SplitPay_cup = "";
        public string SplitPay_comm_conv = "";
        public double bollo_assolto = 0;
        public double spese_trasporto=0;
        public string causale_trasporto = "";
        public string vettore="";
        public string porto="";
        public string aspetto_beni="";
        public string data_iniziotrasporto="";
        public string data_movimento = "";
        public string colli = "";
        public string peso="";
        public bool IsOrdine = false;
        public string cf = "";
        /// <summary>
        /// Written verbatim into carscar.concluso by insert and modify. caricaDocumento does not
        /// read the column back into this field; it maps it into stato instead.
        /// </summary>
        public string concluso = "NO";
        public string causale="";
        public string mag_Da="";
        public string mag_A="";
        public string idcarscar_doc = "";
        public string idcentrocarscar_doc = "";
        public daticentri fc_doc = null;
        /// <summary>
        /// Per-VAT-code summary rebuilt by caricaFC, with one row per codice_iva and the columns
        /// iva, imponibile and imposta.
        /// </summary>
        public DataTable riep_iva_fc;
        /// <summary>
        /// Lines as last read from the database. modificaDocumento gives their quantities back to
        /// stock before re-inserting dettagli, so this list must reflect what is actually stored,
        /// or stock drifts by the difference.
        /// </summary>
        public List<dettagli_doc> dettagli_originali = new List<dettagli_doc>();
        /// <summary>
        /// Current lines. Insert and modify write these, and operazioniMagazzino applies them to
        /// stock.
        /// </summary>
        public List<dettagli_doc> dettagli = new List<dettagli_doc>();
        public List<dettagli_doc> dettagli_articoli_sbloccati = new List<dettagli_doc>();
        /// <summary>
        /// Holds one row per single IMEI found in the document's lines. caricaDocumento builds it,
        /// and modificaDocumento hands it to every line as imei_vecchi_documento.
        /// </summary>
        public DataTable imei_documento = new DataTable();
        /// <summary>
        /// Payment schedule rows. When the table has rows, insert and modify store them through
        /// scadenzario. When it is empty, inserisciDocumento may post a payment entry instead,
        /// according to the payment code's settings.
        /// </summary>
        public DataTable scadenziario = new DataTable();
        public bool bAggiornaTutti = false;
        public daticentri obj_magazzino = null;
        /// <summary>
        /// Key of a linked order, read from documenti_ordini by carica_dati_ordine_sbloccato. A
        /// non-zero value makes insert, modify and delete update that order's lines, association
        /// row and state.
        /// </summary>
        public int id_ordine_sbloccato = 0;
        public int id_centro_ordine_sbloccato = 0;
        public bool scrivi_in_npuntocassa = false;
        /// <summary>
        /// This value and the four after it are copied to and from carscar unchanged; no method in
        /// this class computes them.
        /// </summary>
        public string codice_causale_ritenuta_acconto = "";
        public double perc_imponibile_ritenuta = 0;
        public double perc_ritenuta = 0;
        public double ritenuta = 0;
        public double imponibile_ritenuta = 0;
        public double TotNetto_pagare = 0;
        public int inLavorazione = 0;
        /// <summary>
        /// 1 is written to docstampato as SI and any other value as NO. caricaDocumento sets 1 only
        /// when the column reads SI.
        /// </summary>
        public int isStampato = 0;
        public string misuratore = "";
        /// <summary>
        /// Key used by caricaFC, both to read the fc row and as codiceOrdine when summing receipt
        /// lines for riep_iva_fc.
        /// </summary>
        public int idFC = 0;
        public string numscontrino = "";
        public string indirizzo_fc = "";
        public string cap_fc = "";
        public string citta_fc = "";
        public string provincia_fc = "";
        public string pi_fc = "";
        public string cf_fc = "";
        public string tipologia="";
        public string ragione_sociale = "";
        public string cognome = "";
        public string nome = "", codice_cliente = "";
        public string nazione = "";
        public string indirizzo = "";
        public string localita = "";
        public string cap = "";
        public string prov = "";
        public string indirizzo_spedizione = "";
        public string localita_spedizione = "";
        public string cap_spedizione = "";
        public string prov_spedizione = "";
        public string codice_sdi = "";
        public string pec = "";
        public string codice_tipologia_anagrafica = "";
        public string codice_riconciliazione = "";
        public string totPezzi_ = "0";
        public string idangelia = "";
        /// <summary>
        /// Set by caricaDocumento to true only when the invio_angelia column reads exactly 1.
        /// </summary>
        public bool invio_angelia = false;
       
        /// <summary>
        /// Leaves obj_magazzino null. Methods that reach the shop database through obj_magazzino
        /// then need it assigned first. caricaDocumento, caricaFC and carica_dati_ordine_sbloccato
        /// fall back to the master connection in that case.
        /// </summary>
        public documento(string ip_serv,DataTable elenco_negozi_attivi,DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }
        public object Clone()
        {
            return MemberwiseClone();
        }


        /// <summary>
        /// Same as the first constructor but also binds the shop. magazzino must not be null,
        /// because its codice is read at once into cod_magazzino.
        /// </summary>
        public documento(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi,daticentri magazzino)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
            obj_magazzino = magazzino;
            cod_magazzino = magazzino.codice.ToString();
        }
        /// <summary>
        /// Resets only the header totals, identity, a few text fields and the line list. Customer
        /// address, payments, id_centro, dettagli_originali, scadenziario, dtr_tipoMov and
        /// obj_magazzino keep their values, so a reused object still carries them into the next
        /// insert.
        /// </summary>
        public void svuota()
        {
            this.id=0;
            this.tipo="";
            this.numero="";
            this.data="";
            this.piva="";
            this.magazzino="";
            this.note="";
            this.TotLordo=0;
            this.TotNetto = 0;
            this.iva = 0;
            this.sconto_percentuale="";
            this.sconto_valore = 0;
            this.IsOrdine = false;
            this.id_anag = "";
            this.cod_contatto = "";
            this.dettagli=new List<dettagli_doc>();
            this.bAggiornaTutti = false;
        }

        /// <summary>
        /// The result depends only on whether the text contains PUBBLICO. ENTE PUBBLICO gives
        /// FPA12, while AZIENDA, PRIVATO or any unlisted value gives FPR12. The exact-match cases
        /// that follow assign the same code the first test already chose. A null argument throws on
        /// Contains.
        /// </summary>
        public string converti_tipologia_cliente(string tipocliente)
        {
            string tipologia = "";
            if (tipocliente.Contains("PUBBLICO")) tipologia = "FPA12";
            else tipologia = "FPR12";
            if (tipocliente.Equals("PRIVATO"))
            {
                tipologia = "FPR12";
            }
            else if (tipocliente.Equals("AZIENDA"))
            {
                tipologia = "FPR12";
              
            }
            else if (tipocliente.Equals("DITTA INDIVIDUALE"))
            {
                tipologia = "FPR12";
               
            }
            else if (tipocliente.Equals("CLIENTE LIBERO"))
            {
                tipologia = "FPR12";
             
            }
            else if (tipocliente.Equals("ENTE PUBBLICO"))
            {
                tipologia = "FPA12";
              
            }
            return tipologia;
        }

        /// <summary>
        /// Creates a new document from an existing one. It loads the source by id and idcentro into
        /// this object and replaces type, number, suffix and customer data from obj_cliente. It
        /// then reprices every line and inserts everything as a new document, using transactions
        /// that inserisciDocumento opens itself. Finally it passes the source lines' IMEIs, keyed
        /// by line, to imei.scarica_imei_da_gest for the new id.
        /// </summary>
        public void copia_documento(string id, string idcentro, string tipodoc, DataTable elenco_tipo_movimenti, DataTable aliquoteIva_vendita, cliente obj_cliente, string numerodocumento,string suffissodocumento, string magazzino) 
        {
            this.id = Convert.ToInt64(id);
            this.id_centro = Convert.ToInt32(idcentro);
            // The shop is resolved by name before caricaDocumento runs, so the source document is
            // read from that shop's database rather than from the master.
            daticentri dc = new daticentri(elenco_negozi_tutti);
            dc.caricaMagazzinoBynome(magazzino);
            obj_magazzino = dc;
            caricaDocumento();
            this.tipo = tipodoc;
            this.numero = numerodocumento;
            this.suffisso_numero_doc = suffissodocumento;
            this.piva = obj_cliente.pi;
            this.cf = obj_cliente.cf;
            this.id_anag = obj_cliente.id_anagrafica;
            this.codice_anagrafica = obj_cliente.codice_cliente;
            this.ragione_sociale = obj_cliente.ragioneSociale;
            this.cognome = obj_cliente.cognome;
            this.nome = obj_cliente.nome;
            this.nazione = obj_cliente.nazione;
            this.indirizzo = obj_cliente.indirizzo;
            this.cap = obj_cliente.cap;
            this.localita = obj_cliente.localita;
            this.prov = obj_cliente.provincia;
            this.codice_sdi = obj_cliente.codice_sdi;
            // caricaDocumento left data as dd/MM/yyyy. It is parsed here with the current culture
            // and rewritten as yyyyMMdd, the form the insert and its prima nota date slicing
            // expect.
            this.data = Convert.ToDateTime(data).ToString("yyyyMMdd");
            this.pec = obj_cliente.pec;
            this.codice_tipologia_anagrafica = converti_tipologia_cliente(obj_cliente.tipologia);
            // Totals restart at zero and are rebuilt only from lines whose article exists and
            // whose price and quantity are both positive. Other lines are still inserted, but they
            // add nothing to the totals.
            this.TotLordo = 0;
            this.iva = 0;
            this.TotNetto = 0;
            DataTable dtimeiperriga = new DataTable();
            dtimeiperriga.Columns.Add("imei");
            dtimeiperriga.Columns.Add("id_riga",typeof(int));
            foreach (dettagli_doc dett in this.dettagli)
            {
                string cod_articolo = dett.cod_articolo ?? "";
                if (!cod_articolo.Equals(""))
                {
                    articolo art = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                    art.getArticolo(cod_articolo);
                    if (art.esiste)
                    {
                        // The copy is priced at the line's last cost, not at the source document's
                        // sale price.
                        dett.prezzo_vendita = dett.costo_ultimo;
                        if (dett.prezzo_vendita > 0 && dett.QTA > 0)
                        {
                            double aliquotaIva = 0;
                            DataRow[] dtr_aliquote = aliquoteIva_vendita.Select("codice='" + art.iva_vendita + "'");
                            if (dtr_aliquote.Length > 0) aliquotaIva = Convert.ToDouble(dtr_aliquote[0]["aliquota"].ToString());
                            double imponibile = 0;
                            double imponibile_totale = 0;
                            // Turns a VAT-inclusive price into the taxable unit amount. A price of
                            // 122 at rate 22 gives 122 / 1.22 = 100, and with QTA 2
                            // imponibile_totale becomes 200.
                            if (aliquotaIva > 0) imponibile = dett.prezzo_vendita / ((aliquotaIva / 100) + 1);
                            imponibile_totale = imponibile * dett.QTA;
                            double totale_prodotto = 0;
                            double imposta = 0;
                            // Non-distributor customers get the article's sale VAT code and rate
                            // on the line, and the total is gross price times quantity: 122 x 2 =
                            // 244, with imposta 44. Distributors keep the rate already on the
                            // line. With dett.iva 10, the same line totals (100 + 10) x 2 = 220,
                            // with imposta 20.
                            if (obj_cliente.distributore == 0)
                            {
                                dett.iva = Convert.ToInt32(dtr_aliquote[0]["aliquota"].ToString());
                                dett.codice_iva = art.iva_vendita;
                                totale_prodotto = dett.prezzo_vendita * dett.QTA;
                                imposta = totale_prodotto - imponibile_totale;
                            }
                            else
                            {
                                totale_prodotto = (imponibile + imponibile * dett.iva / 100) * dett.QTA;
                                imposta = totale_prodotto - imponibile_totale;
                            }
                            // From here on the line carries the net unit price, which is the value
                            // inserisciDocumento writes.
                            dett.prezzo_vendita = imponibile;
                            dett.descrizione_scontrino = art.descrizione_etichetta;
                            this.TotLordo += totale_prodotto;
                            this.iva += imposta;
                            this.TotNetto += imponibile_totale;
                        }
                    }
                }
                // A line's IMEIs are a semicolon-separated list. Each non-empty piece becomes one
                // row tagged with the line's IDRIGA, so a value such as a;b; yields two rows.
                if (!dett.imei.Equals(""))
                {
                    string[] imeiArr = dett.imei.Split(';');
                    foreach (string imei in imeiArr)
                    {
                        if (!imei.Equals(""))
                        {
                            DataRow dtr_imeiperriga = dtimeiperriga.NewRow();
                            dtr_imeiperriga["imei"] = imei ?? "";
                            dtr_imeiperriga["id_riga"] = dett.IDRIGA.ToString() ?? "";
                            dtimeiperriga.Rows.Add(dtr_imeiperriga);
                        }
                    }
                }
            }

            // The movement type is set before the insert because inserisciDocumento reads its
            // causale and tipo columns after writing the lines.
            DataRow[] dtr = elenco_tipo_movimenti.Select("codice='" + this.tipo + "'");
            if (dtr.Length > 0) dtr_tipoMov = dtr[0];
            // Null transactions make inserisciDocumento open, commit and close its own. On return,
            // this.id holds the new document id.
            this.inserisciDocumento(null, null,false);
            // Runs after the insert so the new id is available. dt_sendangelia is created empty
            // and passed along as given.
            if (dtimeiperriga.Rows.Count>0)
            {
                DataTable dt_sendangelia = new DataTable();
                imei im = new imei(elenco_negozi, elenco_negozi_tutti, ip_server);
                im.scarica_imei_da_gest(dtimeiperriga, dc.codice.ToString() ?? "", this.id.ToString() ?? "", dt_sendangelia);
            }
        }

        public DataTable dammi_docapert_docdifferito_new(string codice_anagrafica, string docraggruppare)
        {
            DataTable dtdocaperti = new DataTable();
            try
            {
                MySqlConnection Conn = new Connessione().connect_master(ip_server);
                MySqlCommand cmd = Conn.CreateCommand();
                string strsql = "select carscar.*,'false' as chiuso from carscar where 1=1 ";
                if (!docraggruppare.Equals(""))
                {
                    string[] doc = docraggruppare.Split(';');
                    strsql += " and (";
                    for (int i = 0; i < doc.Length;i++)
                    {
                        if (i > 0) strsql += " or ";
                        strsql += " documento=@doc" + i.ToString();
                        cmd.Parameters.AddWithValue("@doc" + i.ToString(), doc[i]);
                    }
                    strsql += " )";
                }
                // (id, idcentro) is compared with (iddocmaster, idmaster), so a document already
                // used as the master of a grouping is excluded from the result.
                strsql += " and c_codice_cliente=@codice_anagrafica and (id,idcentro) not in (select iddocmaster,idmaster from documenti_ordini)";
                cmd.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                cmd.CommandText = strsql;
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                da.Fill(dtdocaperti);
                Conn.Close();
            }
            catch (Exception)
            {
            }
            return dtdocaperti;
        }

        /// <summary>
        /// Deletes every imei_Caricati row of the given load document on the shop database. It then
        /// passes the same statement, with the master connection and the shop's ip_remoto, to
        /// scriviInSql. Both connections are opened here, and any exception is rethrown to the
        /// caller.
        /// </summary>
        public void cancella_imei_associati_aldoc_carico(string id, string idcentro)
        {
            try
            {
                MySqlConnection cn_m = new Connessione().connect_master(ip_server);
                DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                MySqlConnection cn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                MySqlCommand cmdx = cn.CreateCommand();
                string sql = "delete from imei_Caricati where id_doc_carico=" + id + " and idcentro_carico=" + idcentro;
                cmdx.CommandText = sql;
                cmdx.ExecuteNonQuery();
                db.scriviInSql(sql, cn_m, obj_magazzino.ip_remoto);
                cn.Close();
                cn_m.Close();
            }
            catch (Exception r)
            {
                throw r;
            }
        }

        /// <summary>
        /// Sets IMEIs that are assigned to document id back to stato 1 and points id_doc at their
        /// load document again. An empty imei applies this to every IMEI of that document;
        /// otherwise only the matching one changes.
        /// </summary>
        public void ricarica_imei_associati_aldoc(string id, string imei)
        {
            try
            {
                MySqlConnection cn_m = new Connessione().connect_master(ip_server);
                DB_Utility db = new DB_Utility(ip_server, elenco_negozi);
                MySqlConnection cn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                MySqlCommand cmdx = cn.CreateCommand();
                string sql = "UPDATE imei_Caricati set stato=1 , id_doc=id_doc_carico where id_doc='" + id + "'";
                if (!imei.Equals(""))
                {
                    sql += " and imei='" + imei + "'";
                }
                cmdx.CommandText = sql;
                cmdx.ExecuteNonQuery();
                db.scriviInSql(sql, cn_m, obj_magazzino.ip_remoto);
                cn.Close();
                cn_m.Close();
            }
            catch (Exception r)
            {
                throw r;
            }
        }

        /// <summary>
        /// Counts the load document's IMEIs on the shop database. Any non-empty stato adds the
        /// fixed filter stato=0, whatever its text, and a non-empty codice restricts the count to
        /// one article. Errors go to standard error and 0 is returned, so a failure looks the same
        /// as having no IMEIs.
        /// </summary>
        public int imei_associati_aldoc_carico(string id, string idcentro, string codice, string stato)
        {
            int ritorno = 0;                                                
            try
            {
                MySqlConnection cn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                string strsql = "select count(*) as conta from imei_Caricati where id_doc_carico=@id and idcentro_carico=@idcentro";
                if(!stato.Equals(""))strsql+=" and stato=0";
                if (!codice.Equals("")) strsql += " and codice=@codice";
                MySqlCommand Comando = cn.CreateCommand();
                Comando.CommandText = strsql;
                Comando.Parameters.AddWithValue("@id", id);
                Comando.Parameters.AddWithValue("@idcentro", idcentro);
                Comando.Parameters.AddWithValue("@codice", codice);
                MySqlDataReader Reader = Comando.ExecuteReader();
                int num_doc = 0;
                while (Reader.Read())
                {
                    // count(*) yields exactly one row; the loop keeps its value, and DBNull maps
                    // to 0.
                    num_doc = Convert.IsDBNull(Reader["conta"]) ? 0 : Convert.ToInt32(Reader["conta"]);
                }
                Reader.Close();
                cn.Close();
                ritorno = num_doc;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return ritorno;
        }

        /// <summary>
        /// Same count as imei_associati_aldoc_carico, but over giftcard_caricate, with the same 0
        /// result when the query fails.
        /// </summary>
        public int giftcard_associate_aldoc_carico(string id, string idcentro)
        {
            int ritorno = 0;
            try
            {
                MySqlConnection cn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                string strsql = "select count(*) as conta from giftcard_caricate where id_doc_carico=@id and idcentro_carico=@idcentro";
                MySqlCommand Comando = cn.CreateCommand();
                Comando.CommandText = strsql;
                Comando.Parameters.AddWithValue("@id", id);
                Comando.Parameters.AddWithValue("@idcentro", idcentro);
                MySqlDataReader Reader = Comando.ExecuteReader();
                int num_doc = 0;
                while (Reader.Read())
                {
                    num_doc = Convert.IsDBNull(Reader["conta"]) ? 0 : Convert.ToInt32(Reader["conta"]);
                }
                Reader.Close();
                cn.Close();
                ritorno = num_doc;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return ritorno;
        }

        /// <summary>
        /// Returns the load document's IMEI rows, matching the centre on the idcentro column,
        /// optionally limited to one article. An error gives an empty table.
        /// </summary>
        public DataTable dammi_imei_documento(string id, string idcentro, string codice)
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection cn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                string strsql = "select * from imei_Caricati where id_doc_carico=@id and idcentro=@idcentro ";
                if (!codice.Equals("")) strsql += " and codice=@codice";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql,cn);
                da.SelectCommand.Parameters.AddWithValue("@id", id);
                da.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
                da.SelectCommand.Parameters.AddWithValue("@codice", codice);
                da.Fill(dt);
                cn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Collects codice, imei and stato of the IMEIs loaded by every document that
        /// documenti_ordini links to the given idmaster and idcentro, optionally for one article
        /// only.
        /// </summary>
        public DataTable dammi_imei_documento_differito(string id, string idcentro, string codice)
        {
            DataTable dt = new DataTable();
            try
            {
                MySqlConnection cn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                string strsql = "select codice,imei,stato from imei_Caricati where (id_doc_carico,idcentro) in (select iddocmaster,iddoccentro from documenti_ordini where idmaster=@id and idcentro=@idcentro)";
                if (!codice.Equals("")) strsql += " and codice=@codice";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, cn);
                da.SelectCommand.Parameters.AddWithValue("@id", id);
                da.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
                da.SelectCommand.Parameters.AddWithValue("@codice", codice);
                da.Fill(dt);
                cn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Proposes the next document number: the highest numerodoc, cast to unsigned, among
        /// tipodoc and the extra types in tipidoc_seguinum for the year, plus one. With an empty
        /// azienda and the shop included, it searches that shop's database. Otherwise it searches
        /// the master, where a non-empty azienda also limits magazzino to that company's centres
        /// unless escludi_magazzino is set.
        /// </summary>
        public int dammi_numero_documento(string tipodoc,string tipidoc_seguinum,int anno,string azienda,bool escludi_magazzino)
        {
            int num_doc=0;
            try
            {
                // cod_magazzino must match a centre, since the first row of dammi_dati_centro is
                // read without a row check.
                DataTable dt = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(cod_magazzino);
                string nomedb = dt.Rows[0]["Nomedb"].ToString();
                string ipdb = dt.Rows[0]["iplocal"].ToString();
                MySqlConnection Conn=null;
                if (azienda.Equals("") && !escludi_magazzino)
                    Conn = new Connessione().connect_shop(ipdb, nomedb);
                else 
                    Conn = new Connessione().connect_master(ip_server);
                MySqlCommand comando = Conn.CreateCommand();
                // The cast compares numbers numerically, so 9 and 10 are ordered as numbers rather
                // than as text.
                string strsql = "select max(cast(numerodoc as UNSIGNED)) as num_doc from carscar where (documento=@tipodoc";
                comando.Parameters.AddWithValue("@tipodoc", tipodoc);
                if (!tipidoc_seguinum.Equals(""))
                {
                    string[] doc = tipidoc_seguinum.Split(';');
                    for (int i = 0; i < doc.Length; i++)
                    {
                        // Extra types share the same numbering sequence. With tipidoc_seguinum
                        // A;B, the condition becomes documento=@tipodoc or documento=@doc0 or
                        // documento=@doc1.
                        strsql += " or documento=@doc" + i.ToString();
                        comando.Parameters.AddWithValue("@doc" + i.ToString(), doc[i]);
                    }
                }
                strsql+=") and year(datadoc)="+anno.ToString();
                if (!azienda.Equals("") && !escludi_magazzino)
                {
                    strsql += " and magazzino in (select nomecentro from daticentri where azienda=@azienda)";
                    comando.Parameters.AddWithValue("@azienda", azienda);
                }
                comando.CommandText = strsql;
                MySqlDataReader reader = comando.ExecuteReader();
                try
                {
                    // max() returns one row even when nothing matches. Its NULL makes
                    // Convert.ToInt32 throw, the inner catch sets 0, and the method returns 1. A
                    // highest stored number of 41 gives 42.
                    if (reader.HasRows)
                    {
                        while(reader.Read())
                        {
                            num_doc= Convert.ToInt32(reader["num_doc"]);
                        }
                    }
                    else
                    {
                        num_doc= 0;
                    }
                }
                catch (Exception)
                {
                    num_doc = 0;
                }
                reader.Close();
                comando.Dispose();
                Conn.Close();
                num_doc++;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return num_doc;
        }

        /// <summary>
        /// Next number for OF documents of one supplier pi in the year, computed as max + 1 on the
        /// master. When no earlier document exists, it returns 1 through the same NULL path as
        /// dammi_numero_documento.
        /// </summary>
        public int dammi_numero_of_new(int anno,string fornitore)
        {
            int num_doc = 0;
            try
            {
                MySqlConnection Conn = new Connessione().connect_master(ip_server);
                string strsql = "select max(cast(numerodoc as UNSIGNED)) as num_doc from carscar where documento='OF' and year(datadoc)=" + anno.ToString()+" and pi=@fornitore";
                MySqlCommand comando = Conn.CreateCommand();
                comando.CommandText = strsql;
                comando.Parameters.AddWithValue("@fornitore", fornitore);
                MySqlDataReader reader = comando.ExecuteReader();
                try
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            num_doc = Convert.ToInt32(reader["num_doc"]);
                        }
                    }
                    else
                    {
                        num_doc = 0;
                    }
                }
                catch (Exception)
                {
                    num_doc = 0;
                }
                reader.Close();
                comando.Dispose();
                Conn.Close();
                num_doc++;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return num_doc;
        }

        /// <summary>
        /// Returns true when the master already holds an OF document with this number in the year,
        /// for the given pi or, with an empty fornitore, for any supplier. Any error, including a
        /// failed connection, returns false.
        /// </summary>
        public bool esiste_numeroOF(string num,int anno,string fornitore)
        {
            bool esiste;
            try
            {                        
                MySqlConnection Conn = new Connessione().connect_master(ip_server);
                string strsql = "select * from carscar where numerodoc=@num and documento='OF' and year(datadoc)="+anno.ToString();
                if (!fornitore.Equals("")) strsql = strsql+" and pi=@fornitore";
                MySqlCommand comando = Conn.CreateCommand();
                comando.CommandText = strsql;
                comando.Parameters.AddWithValue("@num", num);
                comando.Parameters.AddWithValue("@fornitore", fornitore);
                MySqlDataReader reader = comando.ExecuteReader();
                try
                {
                    if (reader.HasRows)
                    {
                        esiste= true;
                    }
                    else
                    {
                        esiste= false;
                    }
                }
                catch (Exception)
                {
                    esiste = false;
                }
                reader.Close();
                comando.Dispose();
                Conn.Close();
            }
            catch (Exception)
            {
                esiste = false;
            }
            return esiste;
        }

        /// <summary>
        /// Checks on the master whether the number, type, year and suffisso_numero_doc are already
        /// taken within the centres of azienda. If the company has no centres, no magazzino filter
        /// is added and every centre counts. Errors return false.
        /// </summary>
        public bool esiste_numeroDoc(string tipodoc, int anno, string num,string sezionale,string azienda)
        {
            bool esiste;
            try
            {
                DataTable dt_negozi = new DataTable();
                DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
                dt_negozi = dbu.dammi_elenco_negozi_ByCodAzienda_old(azienda);

                MySqlConnection Conn = new Connessione().connect_master(ip_server);
                string strsql = "select * from carscar where numerodoc=@num and documento=@tipodoc and year(datadoc)=" + anno.ToString()+" and suffisso_numero_doc=@sezionale";
                // Builds an OR list of the company's centre names; two centres named A and B give
                // and (magazzino='A' or magazzino='B').
                if(dt_negozi.Rows.Count>0)
                {
                    strsql += " and (magazzino='"+dt_negozi.Rows[0]["nomecentro"].ToString()+"'";
                    for(int y=1;y<dt_negozi.Rows.Count;y++)
                    {
                        strsql += " or magazzino='" + dt_negozi.Rows[y]["nomecentro"].ToString() + "'";
                    }
                    strsql +=")";
                }
                MySqlCommand comando = Conn.CreateCommand();
                comando.CommandText = strsql;
                comando.Parameters.AddWithValue("@num", num);
                comando.Parameters.AddWithValue("@tipodoc", tipodoc);
                comando.Parameters.AddWithValue("@sezionale", sezionale);
                MySqlDataReader reader = comando.ExecuteReader();
                try
                {
                    if (reader.HasRows)
                    {
                        esiste = true;
                    }
                    else
                    {
                        esiste = false;
                    }
                }
                catch (Exception)
                {
                    esiste = false;
                }
                reader.Close();
                comando.Dispose();
                Conn.Close();
            }
            catch (Exception)
            {
                esiste = false;
            }
            return esiste;
        }

        /// <summary>
        /// Looks on the shop database for a row with this type and id and idcentro 0, the centre
        /// value inserisciDocumento stores for non-CO types. Needs obj_magazzino to be set. Errors
        /// are logged and rethrown.
        /// </summary>
        public bool esiste_doc()
        {
            bool esiste = false;
            MySqlConnection Conn = null;
            try
            {
                Conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                MySqlCommand comando = Conn.CreateCommand();
                string strsql = "select * from carscar where documento='" + tipo + "' and id='" + this.id.ToString() + "' and idcentro='0'" ;
                comando.CommandText = strsql;
                comando.ExecuteNonQuery();
                MySqlDataReader reader = comando.ExecuteReader();
                while (reader.Read())
                {
                    esiste = true;
                }
                comando.Dispose();
                Conn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            return esiste;
        }
        /// <summary>
        /// Returns the log_fatturazione rows of one document from the master; a query error leaves
        /// an empty table.
        /// </summary>
        public DataTable dammi_logFatturazione_documento(string idcarscar, string idcentro)
        {

            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string strsql = "";
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "select * from log_fatturazione where idcarscar=@idcarscar  and idcentro=@idcentro";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                da.SelectCommand.Parameters.AddWithValue("@idcarscar", idcarscar);
                da.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
                Conn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);                                
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Reads documenti_ordini for links in which this document is the child (iddoccentro,
        /// idcentro), and copies the parent key into id_ordine_sbloccato and
        /// id_centro_ordine_sbloccato. With several links, the last row read wins. With none, both
        /// fields keep whatever they held before. Uses the shop database when obj_magazzino is set,
        /// otherwise the master.
        /// </summary>
        public void carica_dati_ordine_sbloccato()
        {
            MySqlConnection Conn=null;
            try
            {
                MySqlCommand comando;
                MySqlDataReader reader;
                string strsql="";
                if (obj_magazzino != null)
                    Conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                else
                    Conn = new Connessione().connect_master(ip_server);
                strsql = "select iddocmaster,idmaster from documenti_ordini where iddoccentro=" + id.ToString() + " and idcentro=" + id_centro.ToString();
                comando = new MySqlCommand(strsql, Conn);
                reader = comando.ExecuteReader();

                while (reader.Read())
                {
                    this.id_ordine_sbloccato = Convert.ToInt32(reader["iddocmaster"]);
                    this.id_centro_ordine_sbloccato = Convert.ToInt32(reader["idmaster"]);          
                }
                reader.Close();
                Conn.Close();
            }
            catch(Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Fills the object from carscar by id and id_centro, reading the shop database when
        /// obj_magazzino is set and the master otherwise. It also reloads dettagli,
        /// dettagli_originali, the schedule, the linked order key and the IMEI table. When no row
        /// matches, the header fields keep their old values, while the order key and IMEI table are
        /// still refreshed. Errors are logged and rethrown.
        /// </summary>
        public void caricaDocumento()   
        {  
            MySqlConnection Conn = null;
            try
            {
                string strsql = "";
                MySqlCommand comando;
                MySqlDataReader reader;
                if (obj_magazzino != null)
                    Conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                else
                    Conn = new Connessione().connect_master(ip_server);
                strsql = "Select * from carscar where id=" + this.id.ToString()+" and idcentro="+this.id_centro.ToString();                
                comando = new MySqlCommand(strsql, Conn);
                reader = comando.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    this.id_centro = Convert.IsDBNull(reader["idcentro"]) ? 0 : Convert.ToInt32(reader["idcentro"]);
                    this.tipo = Convert.IsDBNull(reader["documento"]) ? "" : Convert.ToString(reader["documento"] ?? "");
                    this.numero = Convert.IsDBNull(reader["numerodoc"]) ? "" : Convert.ToString(reader["numerodoc"] ?? "");
                    // Dates come back as dd/MM/yyyy text, not the yyyyMMdd form insert expects.
                    // copia_documento and cancellaDocumento convert the value before using it.
                    this.data = Convert.IsDBNull(reader["datadoc"]) ? "" : Convert.ToDateTime(reader["datadoc"]).ToString("dd/MM/yyyy");
                    this.ora = Convert.IsDBNull(reader["ora"]) ? "" : Convert.ToString(reader["ora"] ?? "");
                    this.piva = Convert.IsDBNull(reader["pi"]) ? "" : Convert.ToString(reader["pi"] ?? "");
                    this.cf = Convert.IsDBNull(reader["cf"]) ? "" : Convert.ToString(reader["cf"] ?? "");
                    this.causale_doc = Convert.IsDBNull(reader["causale_doc"]) ? "" : Convert.ToString(reader["causale_doc"] ?? "");
                    this.id_anag = Convert.IsDBNull(reader["id_cliente"]) ? "" : Convert.ToString(reader["id_cliente"] ?? "");
                    this.cod_contatto = Convert.IsDBNull(reader["idcontatto"]) ? "" : Convert.ToString(reader["idcontatto"] ?? "");
                    this.codice_anagrafica= Convert.IsDBNull(reader["C_codice_cliente"]) ? "" : Convert.ToString(reader["C_codice_cliente"] ?? "");
                    this.magazzino = Convert.IsDBNull(reader["magazzino"]) ? "" : Convert.ToString(reader["magazzino"] ?? "");
                    this.note = Convert.IsDBNull(reader["note"]) ? "" : Convert.ToString(reader["note"] ?? "");
                    this.note_interne = Convert.IsDBNull(reader["note_interne"]) ? "" : Convert.ToString(reader["note_interne"] ?? "");
                    this.perc_ritenuta = Convert.IsDBNull(reader["perc_ritenuta"]) ? 0 : Convert.ToDouble(reader["perc_ritenuta"]);
                    this.perc_imponibile_ritenuta = Convert.IsDBNull(reader["perc_imponibile_ritenuta"]) ? 0 : Convert.ToDouble(reader["perc_imponibile_ritenuta"]);
                    this.ritenuta = Convert.IsDBNull(reader["ritenuta"]) ? 0 : Convert.ToDouble(reader["ritenuta"]);
                    this.imponibile_ritenuta = Convert.IsDBNull(reader["imponibile_ritenuta"]) ? 0 : Convert.ToDouble(reader["imponibile_ritenuta"]);
                    this.TotNetto_pagare = Convert.IsDBNull(reader["tot_pagare"]) ? 0 : Convert.ToDouble(reader["tot_pagare"]);
                    this.TotLordo = Convert.IsDBNull(reader["TotLordo"]) ? 0 : Convert.ToDouble(reader["TotLordo"]);
                    this.TotNetto = Convert.IsDBNull(reader["Totnetto"]) ? 0 : Convert.ToDouble(reader["Totnetto"]);
                    this.iva = Convert.IsDBNull(reader["totiva"]) ? 0 : Convert.ToDouble(reader["totiva"]);
                    this.sconto_percentuale = Convert.IsDBNull(reader["scontoP"]) ? "" : Convert.ToString(reader["scontoP"] ?? "");
                    this.sconto_valore = Convert.IsDBNull(reader["scontoV"]) ? 0 : Convert.ToDouble(reader["scontoV"]);
                    this.ragione_sociale = Convert.IsDBNull(reader["C_ragionesociale"]) ? "" : Convert.ToString(reader["C_ragionesociale"] ?? "");
                    this.cognome = Convert.IsDBNull(reader["C_cognome"]) ? "" : Convert.ToString(reader["C_cognome"] ?? "");
                    this.nome = Convert.IsDBNull(reader["C_nome"]) ? "" : Convert.ToString(reader["C_nome"] ?? "");
                    this.nazione = Convert.IsDBNull(reader["C_nazione"]) ? "" : Convert.ToString(reader["C_nazione"] ?? "");
                    this.indirizzo = Convert.IsDBNull(reader["indirizzo"]) ? "" : Convert.ToString(reader["indirizzo"] ?? "");
                    this.cap= Convert.IsDBNull(reader["cap"]) ? "" : Convert.ToString(reader["cap"] ?? "");
                    this.prov = Convert.IsDBNull(reader["prov"]) ? "" : Convert.ToString(reader["prov"] ?? "");
                    this.localita = Convert.IsDBNull(reader["localita"]) ? "" : Convert.ToString(reader["localita"] ?? "");
                    this.indirizzo_spedizione = Convert.IsDBNull(reader["indirizzo_spedizione"]) ? "" : Convert.ToString(reader["indirizzo_spedizione"] ?? "");
                    this.cap_spedizione = Convert.IsDBNull(reader["cap_spedizione"]) ? "" : Convert.ToString(reader["cap_spedizione"] ?? "");
                    this.localita_spedizione = Convert.IsDBNull(reader["localita_spedizione"]) ? "" : Convert.ToString(reader["localita_spedizione"] ?? "");
                    this.prov_spedizione = Convert.IsDBNull(reader["prov_spedizione"]) ? "" : Convert.ToString(reader["prov_spedizione"] ?? "");
                    this.operatore = Convert.IsDBNull(reader["operatore"]) ? "" : Convert.ToString(reader["operatore"] ?? "");
                    this.pagamento1 = Convert.IsDBNull(reader["pagamento"]) ? "" : Convert.ToString(reader["pagamento"] ?? "");
                    this.TotPag1 = Convert.IsDBNull(reader["TotalePag"]) ? 0 : Convert.ToDouble(reader["TotalePag"]);
                    this.pagamento2 = Convert.IsDBNull(reader["pagamento2"]) ? "" : Convert.ToString(reader["pagamento2"] ?? "");
                    this.TotPag2 = Convert.IsDBNull(reader["TotalePag2"]) ? 0 : Convert.ToDouble(reader["TotalePag2"]);                    
                    this.causale = Convert.IsDBNull(reader["causale"]) ? "" : Convert.ToString(reader["causale"] ?? "");
                    this.mag_Da = Convert.IsDBNull(reader["mag_Da"]) ? "" : Convert.ToString(reader["mag_Da"] ?? "");
                    this.mag_A = Convert.IsDBNull(reader["mag_A"]) ? "" : Convert.ToString(reader["mag_A"] ?? "");                    
                    this.codice_pagamento = Convert.IsDBNull(reader["codice_pagamento"]) ? "" : Convert.ToString(reader["codice_pagamento"] ?? "");
                    this.codice_pagamento1_fe= Convert.IsDBNull(reader["codice_pagamento1_fe"]) ? "" : Convert.ToString(reader["codice_pagamento1_fe"] ?? "");
                    this.spese_trasporto = Convert.IsDBNull(reader["spese_trasporto"]) ? 0 : Convert.ToDouble(reader["spese_trasporto"]);
                    this.causale_trasporto = Convert.IsDBNull(reader["causale_trasporto"]) ? "" : Convert.ToString(reader["causale_trasporto"] ?? "");
                    this.vettore = Convert.IsDBNull(reader["vettore"]) ? "" : Convert.ToString(reader["vettore"] ?? "");
                    this.aspetto_beni = Convert.IsDBNull(reader["aspetto_beni"]) ? "" : Convert.ToString(reader["aspetto_beni"] ?? "");
                    this.suffisso_numero_doc = Convert.IsDBNull(reader["suffisso_numero_doc"]) ? "" : Convert.ToString(reader["suffisso_numero_doc"] ?? "");
                    // Any $ characters stored with the suffix are stripped from it.
                    if(!suffisso_numero_doc.Equals(""))suffisso_numero_doc = suffisso_numero_doc.Replace("$", "");
                    // The transport and movement timestamps are converted in their own try blocks.
                    // A value Convert.ToDateTime rejects leaves that field empty instead of
                    // aborting the whole load.
                    try
                    {
                        this.data_iniziotrasporto = Convert.IsDBNull(reader["data_iniziotrasporto"]) ? "" : Convert.ToDateTime(reader["data_iniziotrasporto"]).ToString("dd/MM/yyyy HH:mm:ss");
                    }
                    catch (Exception)
                    {
                        this.data_iniziotrasporto = "";
                    }
                    try
                    {
                        this.data_movimento = Convert.IsDBNull(reader["data_movimento"]) ? "" : Convert.ToDateTime(reader["data_movimento"]).ToString("dd/MM/yyyy HH:mm:ss");
                    }
                    catch (Exception)
                    {
                        this.data_movimento = "";
                    }
                    this.colli = Convert.IsDBNull(reader["colli"]) ? "" : Convert.ToString(reader["colli"] ?? "");
                    this.peso = Convert.IsDBNull(reader["peso"]) ? "" : Convert.ToString(reader["peso"] ?? "");
                    this.porto = Convert.IsDBNull(reader["porto"]) ? "" : Convert.ToString(reader["porto"] ?? "");
                    this.cf= Convert.IsDBNull(reader["cf"]) ? "" : Convert.ToString(reader["cf"] ?? "");
                    // concluso is reported through stato; the concluso field on this object is
                    // left untouched.
                    string concl = Convert.IsDBNull(reader["concluso"]) ? "" : Convert.ToString(reader["concluso"] ?? "");
                    if (concl.Equals("SI")) this.stato = "CHIUSO";
                    else if (concl.Equals("NO")) this.stato = "APERTO";
                    else this.stato= concl;
                    this.inLavorazione = Convert.IsDBNull(reader["inlavorazione"]) ? 0 : Convert.ToInt32(reader["inlavorazione"]);
                    string stampato = Convert.IsDBNull(reader["DocStampato"]) ? "" : Convert.ToString(reader["DocStampato"] ?? "");
                    if (stampato.Equals("SI")) isStampato = 1; else isStampato = 0;
                    this.misuratore= reader["misuratore"]?.ToString()?? "";
                    this.idcarscar_doc = Convert.IsDBNull(reader["idcarscar_doc"]) ? "" : Convert.ToString(reader["idcarscar_doc"] ?? "");
                    this.idcentrocarscar_doc= Convert.IsDBNull(reader["idcentrocarscar_doc"]) ? "" : Convert.ToString(reader["idcentrocarscar_doc"] ?? "");
                    this.codice_sdi = Convert.IsDBNull(reader["codice_sdi"]) ? "" : Convert.ToString(reader["codice_sdi"] ?? ""); ;
                    this.pec = Convert.IsDBNull(reader["pec"]) ? "" : Convert.ToString(reader["pec"] ?? ""); ;
                    this.codice_tipologia_anagrafica = Convert.IsDBNull(reader["codice_tipologia_anagrafica"]) ? "" : Convert.ToString(reader["codice_tipologia_anagrafica"] ?? ""); ;
                    this.codice_riconciliazione = Convert.IsDBNull(reader["codice_riconciliazione"]) ? "" : Convert.ToString(reader["codice_riconciliazione"] ?? ""); ;
                    this.invio_angelia = (reader["invio_angelia"]?.ToString() ?? "")=="1"?true:false ;
                    // Lines are read with the current dtr_tipoMov and IsOrdine. The getter is
                    // called once for dettagli and once for dettagli_originali rather than sharing
                    // one list. Causale AS uses the getListDettDocAssistenza variant.
                    dettagli_doc dd = new dettagli_doc(elenco_negozi, ip_server, obj_magazzino,dtr_tipoMov);
                    dd.idDocumento = id;
                    dd.idcentro = id_centro;
                    dd.IsOrdine = IsOrdine;
                    if (this.causale == "AS")
                    {
                        this.dettagli = dd.getListDettDocAssistenza();
                        this.dettagli_originali = dd.getListDettDocAssistenza();
                    }
                    else
                    {
                        this.dettagli = dd.getListDettDoc();
                        this.dettagli_originali = dd.getListDettDoc();
                    }
                    scadenzario scad = new scadenzario(ip_server);
                    // The schedule is requested with the document id and centre 0.
                    this.scadenziario = scad.getScadenziarioDoc(id, 0);
                    this.codice_causale_ritenuta_acconto = Convert.IsDBNull(reader["codice_causale_ritenuta_acconto"]) ? "" : Convert.ToString(reader["codice_causale_ritenuta_acconto"] ?? "");
                    SplitPayment = Convert.IsDBNull(reader["split_payment"]) ? 0: Convert.ToInt16(reader["split_payment"]);
                    try
                    {
                        this.SplitPay_data = Convert.IsDBNull(reader["splitpayment_data"]) ? "" : Convert.ToDateTime(reader["splitpayment_data"]).ToString("dd/MM/yyyy");
                    }
                    catch(Exception)
                    {
                        this.SplitPay_data = "";
                    }
                    SplitPay_doc = Convert.IsDBNull(reader["splitpayment_doc"]) ? "" : Convert.ToString(reader["splitpayment_doc"] ?? "");
                    SplitPay_num= Convert.IsDBNull(reader["splitpayment_num"]) ? "" : Convert.ToString(reader["splitpayment_num"] ?? "");
                    SplitPay_cig = Convert.IsDBNull(reader["splitpayment_cig"]) ? "" : Convert.ToString(reader["splitpayment_cig"] ?? "");
                    SplitPay_cup = Convert.IsDBNull(reader["splitpayment_cup"]) ? "" : Convert.ToString(reader["splitpayment_cup"] ?? "");
                    SplitPay_comm_conv = Convert.IsDBNull(reader["splitpayment_comm_conv"]) ? "" : Convert.ToString(reader["splitpayment_comm_conv"] ?? "");
                    bollo_assolto = Convert.IsDBNull(reader["bollo_assolto"]) ? 0 : Convert.ToDouble(reader["bollo_assolto"]);
                }
                reader.Close();
                // Runs after the reader is closed; carica_dati_ordine_sbloccato opens its own
                // connection.
                carica_dati_ordine_sbloccato();
                imei_documento = new DataTable();                
                imei_documento.Columns.Add("codice");
                imei_documento.Columns.Add("descrizione");
                imei_documento.Columns.Add("imei");
                imei_documento.Columns.Add("stato");
                imei_documento.Columns.Add("id_inventario");
                imei_documento.Columns.Add("id_doccarico");
                // Builds imei_documento from the document's lines that have a non-empty imei,
                // joined to articolo for the description. Each line's semicolon list is split, and
                // every piece is looked up in the full imei_caricati table loaded into dt1 to get
                // its stato, inventory id and load document. An IMEI absent from that table keeps
                // those three columns empty.
                strsql = "select d.*,a.descrizione as desc_articolo from (select codice,imei from dettagli_Carscar where codiceordine='" + id.ToString() + "' and idcentro='" + this.id_centro.ToString() + "' and imei<>'') as d join articolo as a on d.codice=a.codice";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                DataTable dt = new DataTable();
                da.Fill(dt);
                strsql = "select imei,stato,id_inventario,id_doc_carico from imei_caricati";
                da = new MySqlDataAdapter(strsql, Conn);
                DataTable dt1 = new DataTable();
                da.Fill(dt1);
                foreach (DataRow dtr in dt.Rows)
                {
                    string imei = dtr["imei"]?.ToString() ?? "";
                    string[] imei_arr = imei.Split(';');
                    foreach (string imei_a in imei_arr)
                    {
                        if (!imei_a.Equals(""))
                        {
                            DataRow dtr_ins = imei_documento.NewRow();
                            dtr_ins["codice"] = dtr["codice"]?.ToString() ?? "";
                            dtr_ins["descrizione"] = dtr["desc_articolo"]?.ToString() ?? "";
                            dtr_ins["imei"] = imei_a;

                            // If an IMEI appears more than once in dt1, only the first matching
                            // row is used.
                            DataRow[] dtr_imeis = dt1.Select("imei='" + imei_a + "'");
                            if (dtr_imeis.Length > 0)
                            {
                                dtr_ins["stato"] = dtr_imeis[0]["stato"];
                                dtr_ins["id_inventario"] = dtr_imeis[0]["id_inventario"]?.ToString() ?? "";
                                dtr_ins["id_doccarico"] = dtr_imeis[0]["id_doc_carico"]?.ToString() ?? "";
                            }
                            imei_documento.Rows.Add(dtr_ins);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;

            }
            finally
            {
                Conn.Close();
            }
         }

        /// <summary>
        /// Loads the receipt referenced by idFC and rebuilds riep_iva_fc. For documents dated up to
        /// a fixed cutoff, name, address and tax codes come from the fc row. For later documents,
        /// the document's own address and tax fields are copied into the *_fc fields and misuratore
        /// is cleared. data must parse with the current culture.
        /// </summary>
        public void caricaFC() 
        {
            MySqlConnection Conn = null;
            try
            {
                string strsql = "";
                MySqlCommand comando;
                MySqlDataReader reader;
                if (obj_magazzino != null)
                    Conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                else
                    Conn = new Connessione().connect_master(ip_server);
                comando = new MySqlCommand(strsql, Conn);
                // The cutoff is also parsed from text with the current culture, so both sides of
                // the comparison use the same date format.
                if (Convert.ToDateTime(data) <= Convert.ToDateTime("31/12/2019"))
                {
                    strsql = "Select * from fc where idfc=" + this.idFC.ToString();
                    comando.CommandText = strsql;
                    reader = comando.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        this.numscontrino = Convert.IsDBNull(reader["scontrino"]) ? "" : Convert.ToString(reader["scontrino"] ?? "");
                        this.ragione_sociale = Convert.IsDBNull(reader["ragione_sociale"]) ? "" : Convert.ToString(reader["ragione_sociale"] ?? "");
                        this.tipologia = Convert.IsDBNull(reader["tipologia"]) ? "" : Convert.ToString(reader["tipologia"] ?? "");

                        this.cognome = Convert.IsDBNull(reader["cognome"]) ? "" : Convert.ToString(reader["cognome"] ?? "");
                        this.nome = Convert.IsDBNull(reader["nome"]) ? "" : Convert.ToString(reader["nome"] ?? "");
                        this.indirizzo_fc = Convert.IsDBNull(reader["indirizzo"]) ? "" : Convert.ToString(reader["indirizzo"] ?? "");

                        this.cap_fc = Convert.IsDBNull(reader["cap"]) ? "" : Convert.ToString(reader["cap"] ?? "");
                        this.citta_fc = Convert.IsDBNull(reader["citta"]) ? "" : Convert.ToString(reader["citta"] ?? "");
                        this.provincia_fc = Convert.IsDBNull(reader["provincia"]) ? "" : Convert.ToString(reader["provincia"] ?? "");

                        this.pi_fc = Convert.IsDBNull(reader["pi"]) ? "" : Convert.ToString(reader["pi"] ?? "");
                        this.cf_fc = Convert.IsDBNull(reader["cf"]) ? "" : Convert.ToString(reader["cf"] ?? "");
                    }
                    reader.Close();
                }
                else
                {
                    this.misuratore = "";
                    this.indirizzo_fc = this.indirizzo;
                    this.cap_fc = this.cap;
                    this.citta_fc = this.localita;
                    this.provincia_fc = this.prov;

                    this.cf_fc = this.cf;
                    this.pi_fc = this.piva;
                    
                }
                // Groups the lines by codice_iva. The taxable amount is the VAT-inclusive line
                // total divided by 1 + rate/100, and the tax is the difference. For example,
                // prezzo 61, sconto 0 and qta 2 at iva 22 give a total of 122, imponibile 100 and
                // imposta 22. Only rows flagged scontrino SI with a positive qta count.
                strsql = "select codice_iva as iva,sum(((prezzo-sconto)*qta)/(1+iva/100))as imponibile,sum(((prezzo-sconto)*qta)-(((prezzo-sconto)*qta)/(1+iva/100)))as imposta from dettagli_carscar where ";
                strsql += " scontrino='SI' and ";
                strsql += " codiceOrdine='" + this.idFC.ToString() + "' and qta>0 and idCentro=" + this.id_centro.ToString() + " group by codice_iva";
                riep_iva_fc = new DataTable();
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                da.Fill(riep_iva_fc);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;

            }
            finally
            {
                Conn.Close();
            }
        }

        public void caricaFatturaGalrotro()
        {
        }

        /// <summary>
        /// Filters on id alone, so rows with that id from different centres all come back together.
        /// Errors are logged and rethrown.
        /// </summary>
        public DataTable caricaDTDocumento(string strIdDoc)
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string strsql = "";
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "Select * from carscar where id=@id";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                da.SelectCommand.Parameters.AddWithValue("@id", strIdDoc);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the whole causali_ritenuta table from the master; a query error leaves an empty
        /// table.
        /// </summary>
        public DataTable getCausaliRitenuta()
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string strsql = "";
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "Select * from causali_ritenuta";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);                
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the description of one code, or an empty string when the code is unknown or the
        /// query fails.
        /// </summary>
        public string getCausaleRitenutaByCod(string strCod)
        {
            MySqlConnection Conn = null;
            string strsql = "";
            string descr = "";
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "Select * from causali_ritenuta where codice=@codice";
                MySqlCommand cmd = new MySqlCommand(strsql, Conn);
                cmd.Parameters.AddWithValue("@codice", strCod);
                MySqlDataReader dtr = cmd.ExecuteReader();
                if (dtr.HasRows)
                {
                    dtr.Read();
                    descr = Convert.IsDBNull(dtr["descrizione"]) ? "" : Convert.ToString(dtr["Descrizione"] ?? "");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                Conn.Close();
            }
            return descr;
        }

        /// <summary>
        /// Inserts the header on the master first, to get the id from last_insert_id. It then
        /// inserts the same row with that id on the shop, followed by every line, the IMEI unloads,
        /// stock movements, schedule, prima nota and order links. With MyTran null, it opens its
        /// own master transaction and, unless escludi_magazzino is set, a shop one, and it commits,
        /// rolls back and closes them itself. Transactions passed in are only used; the caller
        /// commits them.
        /// </summary>
        public void inserisciDocumento(MySqlTransaction MyTran, MySqlTransaction MyTran_magazzino,bool escludi_magazzino)
        {
            ArrayList al = new ArrayList();
            bool is_mysqltransaction=false;
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            configurazioni conf = new configurazioni(ip_server, elenco_negozi, elenco_negozi_tutti);
            scadenzario scadenz = new scadenzario(ip_server);      
            MySqlConnection Conn = null;
            MySqlConnection Conn_magazzino = null;
            string strsql = "";
            string incrementaNumeratoreSoloCheck="";
            string sql_numerario_magazzino = "";
            string incrementaNumeratoreSoloCheck_magazzino ="";            
            bool aggReso = false;
            // The field is rewritten in place with its apostrophes doubled for the concatenated
            // SQL, so the object keeps the escaped text after the call: d'oro becomes d''oro.
            operatore = operatore.Replace("'", "''");
            if (MyTran == null)
            {
                Conn = new Connessione().connect_master(ip_server);
                MyTran = Conn.BeginTransaction();
                if (!escludi_magazzino)
                {
                    Conn_magazzino = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                    MyTran_magazzino = Conn_magazzino.BeginTransaction();
                }
                is_mysqltransaction = true;
            }
            else
            {
                // Reuses the caller's connections; MyTran_magazzino must be non-null here unless
                // escludi_magazzino is set.
                Conn = MyTran.Connection;
                if(!escludi_magazzino)Conn_magazzino = MyTran_magazzino.Connection;
            }
            
            try
            {                
                // An empty magazzino is taken from obj_magazzino together with its code. The
                // centre code set here is then overridden by the CO rule a few lines below.
                if (this.magazzino.Equals("") && !escludi_magazzino)
                {
                    this.magazzino = this.obj_magazzino.magazzino;
                    this.cod_magazzino = this.obj_magazzino.codice.ToString();
                    this.id_centro= this.obj_magazzino.codice;
                }
                //sistemazione per l'apostrofo nei vari campi presi da varie tabelle
                ragione_sociale = ragione_sociale.Replace("'", "''");
                cognome = cognome.Replace("'", "''");
                nome = nome.Replace("'", "''");
                nazione = nazione.Replace("'", "''");
                indirizzo = indirizzo.Replace("'", "''");
                cap = cap.Replace("'", "''");
                localita = localita.Replace("'", "''");
                prov = prov.Replace("'", "''");
                piva = piva.Replace("'", "''");
                indirizzo_spedizione = indirizzo_spedizione.Replace("'", "''");
                cap_spedizione = cap_spedizione.Replace("'", "''");
                localita_spedizione = localita_spedizione.Replace("'", "''");
                prov_spedizione = prov_spedizione.Replace("'", "''");
                // Turned into an SQL literal for direct concatenation. An empty value, or one
                // containing null, becomes the bare word null; anything else is wrapped in quotes.
                if (data_iniziotrasporto.Equals("") || data_iniziotrasporto.Contains("null")) data_iniziotrasporto = "null";
                else data_iniziotrasporto = "'" + data_iniziotrasporto + "'";

                // The leading-quote check keeps a value already prepared by an earlier call from
                // being wrapped a second time.
                if (SplitPay_data.Equals("") || SplitPay_data.Contains("null")) SplitPay_data = "null";                
                else if (!SplitPay_data.StartsWith("'")) SplitPay_data = "'" + SplitPay_data + "'";
                // Only CO documents keep a centre code. Every other type is stored with idcentro
                // 0, which is the key esiste_doc and cancella_documentidk search for.
                if (!tipo.Equals("CO"))
                {
                    id_centro = 0;
                }
                string stmpato = "NO";
                if (isStampato == 1) stmpato = "SI";
                // Numbers go in through ToString with commas replaced by dots, so 12,5 in a
                // comma-decimal culture becomes 12.5. The id column is left out so the master
                // assigns it.
                strsql = "insert into carscar(docstampato,id_angelia,data_movimento,indirizzo,cap,localita,prov,c_ragionesociale,c_cognome,c_nome,c_nazione,indirizzo_spedizione,cap_spedizione,localita_spedizione,prov_spedizione,suffisso_numero_doc,cf,Documento,numerodoc,datadoc,pi,Magazzino,note,Totlordo,Totnetto,totiva,scontop,scontov,operatore,codice_pagamento,Pagamento,codice_pagamento1_fe,spese_trasporto,causale_trasporto,vettore,aspetto_beni,data_iniziotrasporto,colli,peso,porto,causale,mag_Da,mag_A,idcentro,concluso,perc_ritenuta,perc_imponibile_ritenuta,ritenuta,tot_pagare,imponibile_ritenuta,id_cliente,c_codice_cliente,codice_causale_ritenuta_acconto,codice_sdi,pec,codice_tipologia_anagrafica,codice_riconciliazione,causale_doc,split_payment,splitpayment_doc,splitpayment_num,splitpayment_data,splitpayment_cig,splitpayment_cup,splitpayment_comm_conv,bollo_assolto,idoperatore) values ('" + stmpato + "','" + this.idangelia + "',now(),'";
                strsql += indirizzo + "','" + cap + "','" + localita + "','" + prov + "','" + ragione_sociale + "','" + cognome + "','" + nome + "','" +
                 nazione + "','" + indirizzo_spedizione + "','" + cap_spedizione + "','" + localita_spedizione + "','" + prov_spedizione + "','" + suffisso_numero_doc + "','" + cf + "','" + tipo + "','" + numero + "','" + data + "','" + piva + "','" + this.magazzino.Replace("'", "''") + "','" + note.Replace("'", "''") + "','" +
                TotLordo.ToString().Replace(",", ".") + "','" + TotNetto.ToString().Replace(",", ".") + "','" + iva.ToString().Replace(",", ".") + "','" + sconto_percentuale + "','" + sconto_valore.ToString().Replace(",", ".") + "','" + operatore + "','" + codice_pagamento + "','" + pagamento1 + "','" + codice_pagamento1_fe + "','" + spese_trasporto.ToString().Replace(",", ".") + "','" + causale_trasporto.Replace("'", "''") + "','" + vettore.Replace("'", "''") + "','" + aspetto_beni.Replace("'", "''") + "'," +
                 data_iniziotrasporto + ",'" + colli.Replace("'", "") + "','" + peso.Replace("'", "") + "','" + porto.Replace("'", "''") + "','" + causale.Replace("'", "''") + "','" + mag_Da.Replace("'", "''") + "','" + mag_A.Replace("'", "''") + "'," + this.id_centro.ToString() + ",'" + concluso.Replace("'", "''") + "','" + this.perc_ritenuta.ToString().Replace(",", ".") + "','" +
                 this.perc_imponibile_ritenuta.ToString().Replace(",", ".") + "','" + this.ritenuta.ToString().Replace(",", ".") + "','" + this.TotNetto_pagare.ToString().Replace(",", ".") + "','" + this.imponibile_ritenuta.ToString().Replace(",", ".") + "','" + this.id_anag.ToString() + "','" + this.codice_anagrafica.ToString() + "','" + this.codice_causale_ritenuta_acconto.ToString() + "','"+this.codice_sdi+"','"+this.pec+"','"+this.codice_tipologia_anagrafica+"','"+this.codice_riconciliazione+"','"+this.causale_doc+"'";
                strsql += ",'" + SplitPayment.ToString() + "','" + SplitPay_doc + "','" + SplitPay_num + "'," + SplitPay_data + ",'" + SplitPay_cig + "','" + SplitPay_cup + "','" + SplitPay_comm_conv + "','" + bollo_assolto.ToString().Replace(",",".") + "','" + this.idoperatore+"'";
                strsql += ");select last_insert_id()";                
                MySqlCommand Comando = new MySqlCommand(strsql, Conn);
                MySqlCommand Comando_magazzino = null;
                // The insert produces no result set, so ExecuteScalar returns the new id from the
                // trailing select last_insert_id().
                string id_ = Comando.ExecuteScalar().ToString();
                                
                // The new id is stored at once because the shop insert, the lines and the order
                // links all use it.
                this.id = Convert.ToInt32(id_);
                if (!escludi_magazzino)
                {
                    // The shop copy lists id and idcentro explicitly, so both databases hold the
                    // row under the same key.
                    strsql = "insert into carscar(docstampato,id_angelia,data_movimento,indirizzo,cap,localita,prov,c_ragionesociale,c_cognome,c_nome,c_nazione,indirizzo_spedizione,cap_spedizione,localita_spedizione,prov_spedizione,suffisso_numero_doc,id,idcentro,cf,Documento,numerodoc,datadoc,pi,Magazzino,note,Totlordo,Totnetto,totiva,scontop,scontov,operatore,codice_pagamento,Pagamento,codice_pagamento1_fe,spese_trasporto,causale_trasporto,vettore,aspetto_beni,data_iniziotrasporto,colli,peso,porto,causale,mag_Da,mag_A,concluso,perc_ritenuta,perc_imponibile_ritenuta,ritenuta,tot_pagare,imponibile_ritenuta,id_cliente,c_codice_cliente,codice_causale_ritenuta_acconto,codice_sdi,pec,codice_tipologia_anagrafica,codice_riconciliazione,causale_doc,split_payment,splitpayment_doc,splitpayment_num,splitpayment_data,splitpayment_cig,splitpayment_cup,splitpayment_comm_conv,bollo_assolto,idoperatore) values ('" + stmpato + "','" + this.idangelia + "',now(),'";
                    strsql += indirizzo + "','" + cap + "','" + localita + "','" + prov + "','" + ragione_sociale + "','" + cognome + "','" + nome + "','" + nazione + "','" +
                     indirizzo_spedizione + "','" + cap_spedizione + "','" + localita_spedizione + "','" + prov_spedizione + "','" + suffisso_numero_doc + "'," + id_ + "," + id_centro.ToString() + ",'" + cf + "','" + tipo + "','" + numero + "','" + data + "','" + piva + "','" + this.magazzino.Replace("'", "''") + "','" + note.Replace("'", "''") + "','" +
                     TotLordo.ToString().Replace(",", ".") + "','" + TotNetto.ToString().Replace(",", ".") + "','" + iva.ToString().Replace(",", ".") + "','" + sconto_percentuale + "','" + sconto_valore.ToString().Replace(",", ".") + "','" + operatore + "','" + codice_pagamento + "','" + pagamento1 + "','" + codice_pagamento1_fe + "','" + spese_trasporto.ToString().Replace(",", ".") + "','" + causale_trasporto.Replace("'", "''") + "','" + vettore.Replace("'", "''") + "','" + aspetto_beni.Replace("'", "''") + "'," +
                     data_iniziotrasporto + ",'" + colli.Replace("'", "") + "','" + peso.Replace("'", "") + "','" + porto.Replace("'", "''") + "','" + causale.Replace("'", "''") + "','" + mag_Da.Replace("'", "''") + "','" + mag_A.Replace("'", "''") + "','" + concluso.Replace("'", "''") + "','" + this.perc_ritenuta.ToString().Replace(",", ".") + "','" +
                     this.perc_imponibile_ritenuta.ToString().Replace(",", ".") + "','" + this.ritenuta.ToString().Replace(",", ".") + "','" + this.TotNetto_pagare.ToString().Replace(",", ".") + "','" + this.imponibile_ritenuta.ToString().Replace(",", ".") + "','" + this.id_anag.ToString() + "','" + this.codice_anagrafica.ToString() + "','" + this.codice_causale_ritenuta_acconto.ToString() + "','"+this.codice_sdi+"','"+this.pec+"','"+this.codice_tipologia_anagrafica+"','"+this.codice_riconciliazione+ "','" + this.causale_doc + "'";
                    strsql += ",'" + SplitPayment.ToString() + "','" + SplitPay_doc + "','" + SplitPay_num + "'," + SplitPay_data + ",'" + SplitPay_cig + "','" + SplitPay_cup + "','" + SplitPay_comm_conv + "','" + bollo_assolto.ToString().Replace(",", ".") + "','" + this.idoperatore+"'";
                    strsql += ")";
                    Comando_magazzino = new MySqlCommand(strsql, Conn_magazzino);
                    Comando_magazzino.ExecuteNonQuery();
                    if (al != null) al.Add(new script_sql(strsql, obj_magazzino.ip_remoto));
                    else dbu.scriviInSql(strsql, Conn, obj_magazzino.ip_remoto);
                }
                this.id = Convert.ToInt32(id_);
                // A non-positive id is treated as a failure and thrown, which sends control to the
                // rollback path.
                if (int.Parse(id_) > 0)
                {                    
                    foreach (dettagli_doc dett in this.dettagli)
                    {                        
                        // Each line is bound to this document's id, centre and shop before it is
                        // written.
                        dett.obj_magazzino = obj_magazzino;
                        dett.idDocumento = long.Parse(id_);
                        dett.idcentro = this.id_centro;
                        // The movement type is fetched on the first line if no caller has set it;
                        // after that the null check fails and the lookup is skipped.
                        if (this.dtr_tipoMov == null)
                        {
                            DataTable dt_causali = new DataTable();
                            dt_causali = new configurazioni(ip_server, null, null).carica_tipi_movimento_();
                            DataRow[] dtr = dt_causali.Select("codice='" + tipo + "'");
                            if (dtr.Length > 0) this.dtr_tipoMov = dtr[0];
                        }
                        dett.inserisciDettagliDocumento(MyTran, MyTran_magazzino,escludi_magazzino, ref al,dtr_tipoMov);

                        // The IMEI unload runs with the same transactions and script list as the
                        // line insert.
                        if (scarico_imei_pellevia)dett.scarico_imei_magazzino(MyTran, MyTran_magazzino,escludi_magazzino, ref al);

                        //aggiorno l'ordinato del dettaglio del documeno per via che i documenti dalla nuova versione avranno l'id_riga,idriga_ordine e id_documento per fare richieste di sblocco ordine per quanrtiità variate                        
                        if (id_ordine_sbloccato != 0)
                        {
                            // With a linked order, the line's idDocumento and idcentro are
                            // switched to the order's key before update_dettagliodoc_sbloccoordine
                            // runs with true. After the loop, these line objects point at the
                            // order, not at the new document.
                            dett.idDocumento = id_ordine_sbloccato;
                            dett.idcentro = id_centro_ordine_sbloccato;
                            dett.update_dettagliodoc_sbloccoordine(MyTran, MyTran_magazzino, true, ref al);
                        }
                    }
                    // Stock changes only when the shop is included. The movement description
                    // records type, number and shop name.
                    if (!escludi_magazzino)
                    {
                        string descrizione_movimento = "DOCUMENTO " + this.tipo + " " + this.numero + " " + this.magazzino;
                        operazioniMagazzino(MyTran_magazzino, MyTran, descrizione_movimento, ref al);
                    }

                    //salvo le scadenze
                    if(scadenziario.Rows.Count > 0) scadenz.inserisci_scadenziario_documento_(this.obj_magazzino.ragionesociale,this.piva,this.codice_anagrafica,scadenziario,this.id,this.id_centro,MyTran,MyTran_magazzino);

                    //prima nota

                    string caus = dtr_tipoMov["causale"].ToString();
                    // dtr_tipoMov must be set by now, even for a document without lines. Its
                    // causale is looked up among the prima nota causals, and an empty or =
                    // effetto_contabile posts nothing.
                    string effetto_contabile = "";
                    if (!caus.Equals(""))
                    {
                        DataTable dtprnota = new configurazioni(ip_server, null, null).carica_causali_primanota();
                        DataRow[] dtr = dtprnota.Select("codice='" + caus + "'");
                        if (dtr.Length > 0)
                        {
                            effetto_contabile = dtr[0]["effetto_contabile"]?.ToString() ?? "";
                        }
                    }
                    if(!effetto_contabile.Equals("=") && !effetto_contabile.Equals(""))
                    {
                        prima_nota prima = new prima_nota(ip_server);
                        // data must be in yyyyMMdd form. Characters 6-7, 4-5 and 0-3 are joined as
                        // day-month-year with dashes. A shorter value makes Substring throw, which
                        // rolls back the whole insert when the transactions were opened here.
                        string data_ = this.data.Substring(6, 2) + "-" + this.data.Substring(4, 2) + "-" + this.data.Substring(0, 4);
                        
                        prima.inserisci_documento(dtr_tipoMov["causale"].ToString(), this.data, this.tipo + " " + this.numero + " del " + data_, this.numero,"","","", idoperatore, this.tipo_anagrafica, this.codice_anagrafica, this.piva, this.TotLordo, this.TotLordo - this.TotNetto, "", this.obj_magazzino.ragionesociale,"", id.ToString(), null, this.obj_magazzino.magazzino, effetto_contabile,data_);                        

                        // Without a schedule, a payment code whose salda_documento is 1 posts a
                        // second entry, with causal PA, on that payment's id_conto_predefinito
                        // account for the gross total.
                        if (scadenziario.Rows.Count == 0)
                        {
                            DataTable dtpag = conf.carica_pagamenti();
                            DataRow[] dtr = dtpag.Select("codice='" + this.codice_pagamento + "'" );
                            
                            DataRow dtrpag = null;
                            if (dtr.Length > 0)
                            {
                                dtrpag = dtr[0];
                                if (dtrpag["salda_documento"].ToString() == "1") prima.inserisci_documento("PA", this.data, this.tipo + " " + this.numero + " del " + this.data, "", this.data, "", dtrpag["id_conto_predefinito"].ToString(), this.operatore, this.tipo_anagrafica, this.codice_anagrafica, this.piva, this.TotLordo, 0, "", this.obj_magazzino.ragionesociale, this.codice_pagamento, id.ToString(), null, "" ,"",data_);
                            }                            
                        }
                    }
                    
                    // A linked order gets an association row and a recomputed state. Otherwise, a
                    // document whose movement tipo is O has its own order state computed.
                    if (id_ordine_sbloccato != 0)
                    {
                        this.id = Convert.ToInt32(id_);
                        ordine ord = new ordine(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino, this);
                        ord.inserisci_associazione_ordine_documento(MyTran, MyTran_magazzino,ref al);
                        ord.calcola_stato_ordine(id_ordine_sbloccato.ToString(),id_centro_ordine_sbloccato.ToString(),MyTran, MyTran_magazzino, ref al);
                    }
                    else
                    {
                        string tipo_ = dtr_tipoMov["tipo"].ToString();
                        if(tipo_.Equals("O"))
                        {
                            ordine ord = new ordine(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino, this);                          
                            ord.calcola_stato_ordine(this.id.ToString(), this.id_centro.ToString(), MyTran, MyTran_magazzino, ref al);
                        }
                    }                    
                    
                }
                else
                {
                    throw new Exception("Errore generico inserimento!");                    
                }
                
                // The master transaction commits before the shop one, and only transactions opened
                // by this call are committed.
                if (is_mysqltransaction)
                {
                    MyTran.Commit();
                    Comando.Dispose();
                    if (!escludi_magazzino)
                    {
                        MyTran_magazzino.Commit();
                        Comando_magazzino.Dispose();
                    }
                }
                // Queued shop statements are handed over only after the commits, so a failure
                // before this point sends none of them.
                if (al.Count > 0)
                {                    
                    DB_Utility dbu_tutti_negozi = new DB_Utility(ip_server, elenco_negozi_tutti);
                    dbu_tutti_negozi.scriviInSql(al);
                }
            }
            catch (Exception ex)
            {
                // id returns to 0 so callers can see that the insert did not happen. Only
                // transactions opened here are rolled back, and the exception is rethrown.
                this.id = 0;
                Console.Error.WriteLine(ex.Message);

                if (is_mysqltransaction)
                {
                    MyTran.Rollback();
                    if (!escludi_magazzino) MyTran_magazzino.Rollback();
                    
                }
                throw ex;
            }

            finally
            {
                // Closes only the connections this call opened; the caller's connections stay
                // open.
                if (is_mysqltransaction)
                {
                    Conn.Close();
                    if (!escludi_magazzino) Conn_magazzino.Close();
                }
            }
        }
         /// <summary>
         /// Replaces the link between a child document and its master in documenti_ordini with a
         /// delete followed by an insert, so repeating the call still leaves one row. It then marks
         /// the master concluso SI. All three statements run on the master without a transaction
         /// and are sent together, joined by semicolons, to scriviSqlInLocale.
         /// </summary>
         public void inserisci_associazione_documento_differito(string iddocmaster, string iddoccentro, string idmaster,string idcentro)
         {
            MySqlConnection Conn = null;
            Conn = new Connessione().connect_master(ip_server);
            MySqlCommand comando = Conn.CreateCommand();
            string script = "";
            string strsql = "delete from documenti_ordini where iddocmaster="+iddocmaster+" and iddoccentro="+iddoccentro+" and idmaster=" + idmaster+" and idcentro="+idcentro;
            comando.CommandText = strsql;
            comando.ExecuteNonQuery();
            script = strsql + ";";

            strsql = "insert into documenti_ordini(iddocmaster,iddoccentro,idmaster,idcentro) values(" + iddocmaster+ "," + iddoccentro + "," + idmaster + "," + idcentro + ")";
            comando.CommandText = strsql;
            comando.ExecuteNonQuery();
            script = script + strsql+";";

            strsql = "update carscar set concluso='SI' where id=" + iddocmaster + " and idcentro=" + idmaster;
            comando.CommandText = strsql;
            comando.ExecuteNonQuery();
            script = script + strsql+";";

            DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
            db.scriviSqlInLocale(script);     
        }

        /// <summary>
        /// Returns distinct company code and name pairs of centres with aperto SI, ordered by name.
        /// Errors give an empty table.
        /// </summary>
        public DataTable caricaDtAziende()
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string strsql = "";
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "Select distinct azienda,ragionesociale from daticentri where aperto='SI' order by ragionesociale";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Returns every row of tabella_campi_articolo from the master; errors give an empty table.
        /// </summary>
        public DataTable getDtCampiArticolo()
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string strsql = "";
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "Select * from tabella_campi_articolo";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Adds one line to a document already stored, in its own master and shop transactions,
        /// with the shop part always included. Only idcentro is set on the line here, so its
        /// idDocumento must already hold the document id. Stock is changed only by whatever
        /// inserisciDettagliDocumento does itself, and the queued statements go out after both
        /// commits.
        /// </summary>
        public void aggiungiDettaglioDocumento_(dettagli_doc dett)
        {   
            ArrayList al = new ArrayList();
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection Conn_magazzino = null;
            MySqlConnection Conn = null;
            MySqlTransaction Mytran = null;
            MySqlTransaction Mytran_magazzino = null;           
            try
            {
                operatore = operatore.Replace("'", "''");
                Conn = new Connessione().connect_master(ip_server);
                Mytran = Conn.BeginTransaction();
                Conn_magazzino = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                Mytran_magazzino = Conn_magazzino.BeginTransaction();
                ragione_sociale = ragione_sociale.Replace("'", "''");
                cognome = cognome.Replace("'", "''");
                nome = nome.Replace("'", "''");
                nazione = nazione.Replace("'", "''");
                indirizzo = indirizzo.Replace("'", "''");
                cap= cap.Replace("'", "''");
                localita = localita.Replace("'", "''");
                prov = prov.Replace("'", "''");
                indirizzo_spedizione = indirizzo_spedizione.Replace("'", "''");
                cap_spedizione = cap_spedizione.Replace("'", "''");
                localita_spedizione = localita_spedizione.Replace("'", "''");
                prov_spedizione = prov_spedizione.Replace("'", "''");
                // Same literal preparation as in inserisciDocumento, but only an empty value
                // becomes null here.
                if (data_iniziotrasporto.Equals("")) data_iniziotrasporto = "null";
                else data_iniziotrasporto = "'" + data_iniziotrasporto + "'";
                if (dtr_tipoMov == null)
                {
                    DataTable dt_causali = new DataTable();
                    dt_causali = new configurazioni(ip_server, null, null).carica_tipi_movimento_();
                    DataRow[] dtr = dt_causali.Select("codice='" + tipo + "'");
                    if (dtr.Length > 0) dtr_tipoMov = dtr[0];
                }
                dett.idcentro = this.id_centro;
                dett.inserisciDettagliDocumento(Mytran,Mytran_magazzino,false, ref al,dtr_tipoMov);
                Mytran.Commit();
                Mytran_magazzino.Commit();

                if (al.Count > 0)
                {
                    DB_Utility dbu_tutti_negozi = new DB_Utility(ip_server, elenco_negozi_tutti);
                    dbu_tutti_negozi.scriviInSql(al);
                }
            }
            catch (Exception ex)
            {                
                Console.Error.WriteLine(ex.Message);
                Mytran.Rollback();
                Mytran_magazzino.Rollback();
                Conn.Close();
                Conn_magazzino.Close();
                throw ex;
            }
            finally
            {
                Conn.Close();
                Conn_magazzino.Close();
            }
         }

        /// <summary>
        /// Updates the electronic-invoicing and identity fields of the stored document on the
        /// master and on obj_magazzino's shop. It then hands the statement to scriviInSql for
        /// obj_mag, which may be a different shop. No transaction spans the two updates.
        /// </summary>
        public void modifica_documento_datifatturazioneelettronica(daticentri obj_mag)
        {
            MySqlConnection Conn = null;
            MySqlConnection Conn1 = null;
            Conn = new Connessione().connect_master(ip_server);
            Conn1 = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);

            this.ragione_sociale = ragione_sociale.Replace("'", "''");
            this.cognome = cognome.Replace("'", "''");
            this.nome = nome.Replace("'", "''");

            string strsql = "update carscar set codice_sdi='" + codice_sdi + "',pec='" + pec + "',codice_riconciliazione='" + codice_riconciliazione + "',codice_tipologia_anagrafica='" + codice_tipologia_anagrafica + "',cf='"+cf+"',c_ragionesociale='" + ragione_sociale + "',c_cognome='" + cognome + "',c_nome='" + nome + "',";
            strsql += "pi='" + piva
                + "' where id=" + this.id.ToString() + " and idcentro=" + this.id_centro;

            MySqlCommand cmd = new MySqlCommand(strsql, Conn);
            cmd.ExecuteNonQuery();
            MySqlCommand cmd1 = new MySqlCommand(strsql, Conn1);
            cmd1.ExecuteNonQuery();

            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            dbu.scriviInSql(strsql, obj_mag);

            Conn.Close();
            Conn1.Close();
        }

        /// <summary>
        /// Rewrites a stored document within one pair of transactions. It updates the header on
        /// both databases, deletes the lines on the shop, and gives back stock for
        /// dettagli_originali. It then re-inserts dettagli, applies their stock, deletes the listed
        /// IMEIs, refreshes order links and schedule, and commits. With an original quantity of 5
        /// and a new one of 3, stock first gets 5 back and then loses 3.
        /// </summary>
        public void modificaDocumento(ArrayList imei_da_eliminare, bool escludi_magazzino)
        {
            ArrayList al = new ArrayList();
           DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
           scadenzario scadenz=new scadenzario(ip_server);
            MySqlConnection Conn = null;
            MySqlConnection Conn_magazzino = null;
            string strsql = "";
            int m = 0;
            MySqlTransaction Mytran = null;
            MySqlTransaction Mytran_magazzino = null;            
            try
            {
                operatore = operatore.Replace("'", "''");
                Conn = new Connessione().connect_master(ip_server);
                Mytran = Conn.BeginTransaction();
                Conn_magazzino = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                Mytran_magazzino = Conn_magazzino.BeginTransaction();

                ragione_sociale = ragione_sociale.Replace("'", "''");
                cognome = cognome.Replace("'", "''");
                nome = nome.Replace("'", "''");
                nazione = nazione.Replace("'", "''");
                indirizzo = indirizzo.Replace("'", "''");
                cap = cap.Replace("'", "''");
                localita = localita.Replace("'", "''");
                prov = prov.Replace("'", "''");

                indirizzo_spedizione = indirizzo_spedizione.Replace("'", "''");
                cap_spedizione = cap_spedizione.Replace("'", "''");
                localita_spedizione = localita_spedizione.Replace("'", "''");
                prov_spedizione = prov_spedizione.Replace("'", "''");

                if (data_iniziotrasporto.Equals("")) data_iniziotrasporto = "null";
                else data_iniziotrasporto = "'" + data_iniziotrasporto + "'";
                string stmpato = "NO";
                if (isStampato == 1) stmpato = "SI";
                // A value that is already null or already quoted is kept as is; anything else is
                // wrapped in quotes.
                if (SplitPay_data.Equals("")) SplitPay_data = "null";            
                else if (!SplitPay_data.Equals("null") && !SplitPay_data.StartsWith("'")) SplitPay_data = "'" + SplitPay_data + "'";
                strsql = "update carscar set causale_doc='"+causale_doc+"',codice_sdi='" + codice_sdi + "',pec='" + pec + "',codice_riconciliazione='" + codice_riconciliazione + "',codice_tipologia_anagrafica='" + codice_tipologia_anagrafica + "',cf='"+cf+"', docstampato='"+stmpato+"',c_ragionesociale='" + ragione_sociale + "',c_cognome='" + cognome + "',c_nome='" + nome + "',c_nazione='" +nazione + "', indirizzo='" + indirizzo + "',cap='" + cap + "',localita='" + localita + "',prov='" + prov + "',indirizzo_spedizione='" + this.indirizzo_spedizione + "',cap_spedizione='" + cap_spedizione + "',localita_spedizione='" + localita_spedizione + "',prov_spedizione='" + prov_spedizione + "'," ;
                strsql+=" suffisso_numero_doc='"+suffisso_numero_doc+"', Documento='" + tipo + "',numerodoc='" + numero + "',concluso='"+concluso+"',datadoc='" + data + "',pi='" + this.piva + "',Magazzino='" + this.magazzino.Replace("'", "''") + "',note='" + note.Replace("'", "''") + "',Totlordo='" + TotLordo.ToString().Replace(",", ".") + "',"  ;
                strsql+=" Totnetto ='" + TotNetto.ToString().Replace(",", ".") + "',totiva='" + iva.ToString().Replace(",", ".") + "',scontop='" + sconto_percentuale + "',scontov='" + sconto_valore.ToString().Replace(",", ".") + "',codice_pagamento='" + this.codice_pagamento + "',Pagamento='" + this.pagamento1 + "',codice_pagamento1_fe='"+ this.codice_pagamento1_fe + "',spese_trasporto='" + spese_trasporto.ToString().Replace(",", ".") + "',"  ;
                strsql+=" causale_trasporto ='" + causale_trasporto.Replace("'", "''") + "',vettore='" + vettore.Replace("'", "''") + "',aspetto_beni='" + aspetto_beni.Replace("'", "''") + "',data_iniziotrasporto=" + data_iniziotrasporto + ",colli='" + colli.Replace("'", "") + "',peso='" + peso.Replace("'", "") + "',id_cliente='" + this.id_anag + "',porto='" + porto.Replace("'", "''") + "',c_codice_cliente='"+codice_anagrafica.Replace("'","''")+"'," ;
                strsql+=" idoperatore='" + idoperatore+ "', operatore ='" + operatore +  "',perc_ritenuta='" + this.perc_ritenuta.ToString().Replace(",", ".") + "',perc_imponibile_ritenuta='" + this.perc_imponibile_ritenuta.ToString().Replace(",", ".") + "',ritenuta='" + this.ritenuta.ToString().Replace(",", ".") + "',imponibile_ritenuta='" + this.imponibile_ritenuta.ToString().Replace(",", ".") + "',tot_pagare='" + this.TotNetto_pagare.ToString().Replace(",", ".") + "',codice_causale_ritenuta_acconto='" + this.codice_causale_ritenuta_acconto.ToString().Replace(",", ".") + "'," ;
                strsql += " split_payment ='" + SplitPayment.ToString() + "',splitpayment_doc='" + SplitPay_doc + "',splitpayment_num='" + SplitPay_num.Replace("'","''") + "',splitpayment_data=" + SplitPay_data + ",splitpayment_cig='" + SplitPay_cig + "',splitpayment_cup='" + SplitPay_cup + "',splitpayment_comm_conv='" + SplitPay_comm_conv+ "',bollo_assolto='" + this.bollo_assolto.ToString().Replace(",", ".") + "'";
                // The update targets the current id and id_centro, so both must still match the
                // stored row.
                strsql+=" where id=" + this.id.ToString()+" and idcentro="+this.id_centro.ToString();

                MySqlCommand Comando = new MySqlCommand(strsql, Conn);
                m = Comando.ExecuteNonQuery();
                MySqlCommand Comando_magazzino = new MySqlCommand(strsql, Conn_magazzino);
                Comando_magazzino.ExecuteNonQuery();

                if (al != null)al.Add(new script_sql(strsql, obj_magazzino.ip_remoto));
                else dbu.scriviInSql(strsql, Mytran, obj_magazzino.ip_remoto);
               
                //elimino e inserisco i dettagli del documento
                cancellaDett(Mytran, Mytran_magazzino, ref al);
                //reintegro il magazzino
                ripristinaMagazzino(this.dettagli_originali, Mytran_magazzino, Mytran, ref al);
                int i_p = 0;
                int i_s = 0;

                // Every line receives the IMEIs loaded with the document, so
                // inserisciDettagliDocumento has the old set at hand. escludi_magazzino is passed
                // only to these inserts; the shop transaction is opened regardless.
                foreach (dettagli_doc dett in this.dettagli)
                {
                    i_s++;
                    dett.idcentro = this.id_centro;
                    dett.imei_vecchi_documento = this.imei_documento;
                    if (this.dtr_tipoMov == null)
                    {
                        DataTable dt_causali = new DataTable();
                        dt_causali = new configurazioni(ip_server, null, null).carica_tipi_movimento_();
                        DataRow[] dtr = dt_causali.Select("codice='" + tipo + "'");
                        if (dtr.Length > 0) this.dtr_tipoMov = dtr[0];
                    }
                   dett.inserisciDettagliDocumento(Mytran, Mytran_magazzino, escludi_magazzino, ref al,dtr_tipoMov);
                }
                string descrizione_movimento = "MODIFICA DOCUMENTO "+ this.tipo + " " + this.numero + " " + this.magazzino;
                operazioniMagazzino(Mytran_magazzino, Mytran, descrizione_movimento, ref al);
                
                //elimino eventuali imei assegnati togliendoli dalla tabella imei_caricati
                foreach (string imei in imei_da_eliminare)
                {
                    // Each IMEI is trimmed, removed from imei_caricati on the shop, and the
                    // statement is queued with the others.
                    string sqldelete_imei = "delete from imei_caricati where imei='" + imei.Trim() + "'";
                    Comando_magazzino.CommandText = sqldelete_imei;
                    Comando_magazzino.ExecuteNonQuery();
                    if (al != null) al.Add(new script_sql(sqldelete_imei, obj_magazzino.ip_remoto));
                    else dbu.scriviInSql(sqldelete_imei, Mytran, obj_magazzino.ip_remoto);
                }

                if (id_ordine_sbloccato != 0)
                {
                    ordine ord = new ordine(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino, this);
                    ord.inserisci_associazione_ordine_documento(Mytran, Mytran_magazzino, ref al);
                    ord.calcola_stato_ordine(id_ordine_sbloccato.ToString(), id_centro_ordine_sbloccato.ToString(), Mytran, Mytran_magazzino, ref al);
                }
                else
                {
                    string tipo_ = dtr_tipoMov["tipo"].ToString();
                    if (tipo_.Equals("O"))
                    {
                        ordine ord = new ordine(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino, this);                     
                        ord.calcola_stato_ordine(this.id.ToString(), this.id_centro.ToString() , Mytran, Mytran_magazzino, ref al);
                    }
                }

                // The stored schedule is deleted first, and the current one, if it has rows, is
                // inserted in its place.
                scadenz.elimina_scadenziario_documento_dadoc(scadenziario, this.id, this.id_centro, Mytran, Mytran_magazzino);
                //salvo le scadenze
                if (scadenziario.Rows.Count > 0) scadenz.inserisci_scadenziario_documento_(this.obj_magazzino.ragionesociale, this.piva, this.codice_anagrafica, scadenziario, this.id, this.id_centro, Mytran, Mytran_magazzino);
                Mytran.Commit();
                Mytran_magazzino.Commit();
                Comando.Dispose();
                Comando_magazzino.Dispose();

                if (al.Count > 0)new DB_Utility(ip_server, elenco_negozi_tutti).scriviInSql(al);

                // Runs after the commit, so the prima nota update is not part of the committed
                // transactions. data is sliced as yyyyMMdd, the same way as in the insert.
                prima_nota prima = new prima_nota(ip_server);                
                string caus = dtr_tipoMov["causale"].ToString();
                string effetto_contabile = "";
                if (!caus.Equals(""))
                {
                    DataTable dtprnota = new configurazioni(ip_server, null, null).carica_causali_primanota();
                    DataRow[] dtr = dtprnota.Select("codice='" + caus + "'");
                    if (dtr.Length > 0)
                    {
                        effetto_contabile = dtr[0]["effetto_contabile"]?.ToString() ?? "";
                    }
                }
                
				if(!effetto_contabile.Equals("=") && !effetto_contabile.Equals(""))
				{
                    string data_ = this.data.Substring(6, 2) + "-" + this.data.Substring(4, 2) + "-" + this.data.Substring(0, 4);
                    prima.update_documento(0, dtr_tipoMov["causale"].ToString(), this.data, this.tipo + " " + this.numero + " del " + data_, this.numero,"","", "0", this.idoperatore, this.tipo_anagrafica, this.codice_anagrafica, this.piva, this.TotLordo, this.TotLordo - this.TotNetto, "", this.obj_magazzino.ragionesociale,"", id.ToString(), null, this.obj_magazzino.magazzino, this.data, effetto_contabile);
                }

               
                Conn.Close();
                Conn_magazzino.Close();               
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Mytran.Rollback();
                Mytran_magazzino.Rollback();
                Conn.Close();
                Conn_magazzino.Close();
                throw ex;
            }
        }



        /// <summary>
        /// Deletes a stored document. It first reloads it with caricaDocumento, which discards
        /// in-memory edits, and copies a summary into doc_cancellati. It then removes the header
        /// and imei_rivalutati rows and clears references in mag_assistenza, salvadanai_vendite and
        /// documenti_ordini. It also gives back the lines' stock, reverts the linked order's lines,
        /// and deletes prima nota and schedule entries. The shop side is skipped when obj_magazzino
        /// is null.
        /// </summary>
        public bool cancellaDocumento(string operatore,string idoperatore,string note)
        {
            ArrayList al = new ArrayList();
            DB_Utility dbu = new DB_Utility(ip_server, this.elenco_negozi);
            string strsql = "";
            MySqlConnection Conn_magazzino = null;
            MySqlConnection Conn = null;
            int i = 0;
            MySqlTransaction Mytran = null;
            MySqlTransaction Mytran_magazzino = null;            
                        
           
            try
            {                
                caricaDocumento();
                Conn = new Connessione().connect_master(ip_server);
                Mytran = Conn.BeginTransaction();

                if (this.obj_magazzino != null)
                {
                    Conn_magazzino = new Connessione().connect_shop(this.obj_magazzino.ip, this.obj_magazzino.nomedb);
                    Mytran_magazzino = Conn_magazzino.BeginTransaction();                    
                }
               
                dettagli_doc dett_doc = new dettagli_doc(this.elenco_negozi, this.ip_server, this.obj_magazzino, this.dtr_tipoMov);
                dett_doc.ip_server = this.ip_server;                

                dett_doc.idDocumento = this.id;
                dett_doc.idcentro = this.id_centro;
                dett_doc.obj_magazzino = this.obj_magazzino;
                dett_doc.IsOrdine = this.IsOrdine;
                List<dettagli_doc> dettagli_originali = new List<dettagli_doc>();
                if (this.obj_magazzino != null) dett_doc.cod_magazzino = this.obj_magazzino.codice.ToString();
                dettagli_originali = dett_doc.getListDettDoc();

                // operatore and note are escaped here, while idoperatore goes in unquoted, so it
                // must be numeric text.
                strsql = "insert into doc_cancellati(id,idcentro,documento,numerodoc,pi,datadoc,totale,id_cliente,cancellato_da,idoperatore,data_cancellazione,magazzino,note) select id,idcentro,documento,numerodoc,pi,datadoc,totlordo,id_cliente,'" + operatore.Replace("'", "''") +"',"+idoperatore+",now(),magazzino,'"+note.Replace("'","''")+"' from carscar where id=" + this.id.ToString()+" and idcentro="+this.id_centro.ToString();
                MySqlCommand Comando = new MySqlCommand(strsql, Conn);
                i = Comando.ExecuteNonQuery();
                // The same statement batch is run again on the shop connection further down.
                strsql = "delete from carscar where id=" + this.id.ToString()+" and idcentro="+this.id_centro.ToString()+";delete from imei_rivalutati where codiceordine="+this.id.ToString()+" and idcentro="+this.id_centro.ToString();
                if (this.causale == "AS")
                {
                    strsql += ";update mag_assistenza set id_carscar_master=null where id_carscar_master=" + this.id.ToString();
                }
                Comando = new MySqlCommand(strsql, Conn);
                i = Comando.ExecuteNonQuery();

                MySqlCommand Comando_Secondaria=null;
                if (this.obj_magazzino != null)
                {
                    Comando_Secondaria = new MySqlCommand(strsql, Conn_magazzino);
                    Comando_Secondaria.ExecuteNonQuery();
                    if (al != null)al.Add(new script_sql(strsql, this.obj_magazzino.ip_remoto));
                    else dbu.scriviInSql(strsql, Mytran, this.obj_magazzino.ip_remoto);
                }
                // Removes the links in which this document is the child.
                strsql = "delete from documenti_ordini where iddoccentro=" + this.id.ToString() + " and idcentro=" + this.id_centro.ToString()+";";
                Comando = new MySqlCommand(strsql, Conn);
                i = Comando.ExecuteNonQuery();
                if (this.obj_magazzino != null)
                {
                    Comando_Secondaria = new MySqlCommand(strsql, Conn_magazzino);
                    Comando_Secondaria.ExecuteNonQuery();
                    if (al != null) al.Add(new script_sql(strsql, this.obj_magazzino.ip_remoto));
                    else dbu.scriviInSql(strsql, Mytran, this.obj_magazzino.ip_remoto);
                    // Stock is given back from the lines just read from the database, not from
                    // this.dettagli.
                    this.ripristinaMagazzino(dettagli_originali, Mytran_magazzino, Mytran, ref al);
                }
                // salvadanai_vendite rows that point at this document through id_notacredito are
                // released by setting that column to null.
                if (this.obj_magazzino != null)
                {
                    strsql = "update salvadanai_vendite set id_notacredito=null where id_notacredito=" + this.id.ToString();
                    Comando_Secondaria = new MySqlCommand(strsql, Conn_magazzino);
                    i = Comando_Secondaria.ExecuteNonQuery();                    
                    if (al != null) al.Add(new script_sql(strsql, this.obj_magazzino.ip_remoto));
                    else dbu.scriviInSql(strsql, Mytran, this.obj_magazzino.ip_remoto);
                }
                if(this.causale.Equals("AS") && this.obj_magazzino != null)
                {
                    strsql = "update mag_assistenza set id_carscar_docinvio='',id_riga_docinvio=0 where id_carscar_docinvio="+this.id.ToString();
                    Comando_Secondaria = new MySqlCommand(strsql, Conn_magazzino);
                    i = Comando_Secondaria.ExecuteNonQuery();
                    if (al != null) al.Add(new script_sql(strsql, this.obj_magazzino.ip_remoto));
                    else dbu.scriviInSql(strsql, Mytran, this.obj_magazzino.ip_remoto);
                }
                
                // Each original line is re-pointed at the linked order and updated with false,
                // undoing what the insert did with true. The order state is then recomputed, and
                // its link to this document is removed.
                if (this.id_ordine_sbloccato > 0)
                {
                    //tolgo quello che ho evaso dell'ordine
                    foreach (dettagli_doc dett in dettagli_originali)
                    {
                        dett.idDocumento = this.id_ordine_sbloccato;
                        dett.idcentro = this.id_centro_ordine_sbloccato;
                        dett.obj_magazzino = this.obj_magazzino;
                        dett.update_dettagliodoc_sbloccoordine(Mytran, Mytran_magazzino, false, ref al);
                    }
                    ordine ord = new ordine(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino, this);
                    ord.calcola_stato_ordine(id_ordine_sbloccato.ToString(), id_centro_ordine_sbloccato.ToString(), Mytran, Mytran_magazzino, ref al);
                    ord.cancella_associazione_ordine_documento(this.id.ToString(), this.id_centro.ToString(), Mytran, Mytran_magazzino, ref al);
                }
                                
                prima_nota prima = new prima_nota(ip_server);
                // After caricaDocumento, data is in dd/MM/yyyy form; it is parsed with the current
                // culture and passed on as yyyyMMdd.
                prima.elimina_documento_dadoc("", this.id, 0, Convert.ToDateTime(this.data).ToString("yyyyMMdd"), this.obj_magazzino?.ragionesociale ?? "", Mytran, Mytran_magazzino, this.idoperatore);

                scadenzario scad = new scadenzario(ip_server);
                scad.elimina_scadenziario_documento_dadoc(null, this.id, this.id_centro, Mytran, Mytran_magazzino);

                Mytran.Commit();
                Comando.Dispose();
                if (this.obj_magazzino != null)
                {
                    Mytran_magazzino.Commit();
                    Comando_Secondaria.Dispose();                  
                }

                if (al.Count > 0)
                {                    
                    DB_Utility dbu_tutti_negozi = new DB_Utility(ip_server, elenco_negozi_tutti);
                    dbu_tutti_negozi.scriviInSql(al);
                }                

                return true;
            
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Mytran.Rollback();
                if (Mytran_magazzino != null) Mytran_magazzino.Rollback();
                Conn.Close();
                if (Conn_magazzino != null) Conn_magazzino.Close();
                throw ex;
            }
            finally
            {
                // The finally block runs after success and after failure. Line references pointing
                // at this document are therefore cleared in both cases, on the master only and
                // outside the transaction, and the statement also goes to scriviSqlInLocale.
                strsql = "update dettagli_carscar set id_documento=null,idcentro_documento=null where id_documento="+this.id.ToString()+" and idcentro_documento="+this.id_centro.ToString();
                MySqlCommand Comando = new MySqlCommand(strsql, Conn);
                i = Comando.ExecuteNonQuery();
                dbu.scriviSqlInLocale(strsql);

                Conn.Close();
                if (this.obj_magazzino != null) Conn_magazzino.Close();                
            }
        }

        /// <summary>
        /// Marks the document annullato SI on both databases instead of deleting it, then gives
        /// back the stock of its lines as read from the database. With a non-zero centre, it also
        /// inserts into prelievi the gross total of the document that caricaDocumento loaded into
        /// idcarscar_doc and idcentrocarscar_doc. That step uses the shop connection, so it needs
        /// obj_magazzino.
        /// </summary>
        public bool annulla_OC(string operatore, string idoperatore)
        {
            ArrayList al = new ArrayList();
            DB_Utility dbu = new DB_Utility(ip_server, this.elenco_negozi);
            string strsql = "";
            MySqlConnection Conn_magazzino = null;
            MySqlConnection Conn = null;
            int i = 0;
            MySqlTransaction Mytran = null;
            MySqlTransaction Mytran_magazzino = null;


            try
            {
                caricaDocumento();
                Conn = new Connessione().connect_master(ip_server);
                Mytran = Conn.BeginTransaction();

                if (this.obj_magazzino != null)
                {
                    Conn_magazzino = new Connessione().connect_shop(this.obj_magazzino.ip, this.obj_magazzino.nomedb);
                    Mytran_magazzino = Conn_magazzino.BeginTransaction();
                }

                strsql = "UPDATE carscar SET annullato='SI' where id=" + this.id.ToString() + " and idcentro=" + this.id_centro.ToString();
                MySqlCommand Comando = new MySqlCommand(strsql, Conn);
                i = Comando.ExecuteNonQuery();                

                MySqlCommand Comando_Secondaria = null;
                if (this.obj_magazzino != null)
                {
                    Comando_Secondaria = new MySqlCommand(strsql, Conn_magazzino);
                    Comando_Secondaria.ExecuteNonQuery();
                    if (al != null) al.Add(new script_sql(strsql, this.obj_magazzino.ip_remoto));
                    else dbu.scriviInSql(strsql, Mytran, this.obj_magazzino.ip_remoto);                  
                }
                if (id_centro > 0)
                {
                    string strprel = "PRELIEVO PER ANNULLO ORDINE CLIENTE n° " + this.numero;
                    strsql = "insert into prelievi(operatore, data, importo, note, idCassaEffettiva, misuratore, postazione, numfattura) select '" + operatore + "',now(), totlordo, '" + strprel + "','', '', '','' from carscar where id="+idcarscar_doc+" and idcentro="+idcentrocarscar_doc;
                    Comando_Secondaria = new MySqlCommand(strsql, Conn_magazzino);
                    i = Comando_Secondaria.ExecuteNonQuery();
                    if (al != null) al.Add(new script_sql(strsql, this.obj_magazzino.ip_remoto));
                    else dbu.scriviInSql(strsql, Mytran, this.obj_magazzino.ip_remoto);
                }
                    dettagli_doc dett_doc = new dettagli_doc(this.elenco_negozi, this.ip_server, this.obj_magazzino,this.dtr_tipoMov);
                dett_doc.ip_server = this.ip_server;
                
                dett_doc.idDocumento = this.id;
                dett_doc.idcentro = this.id_centro;
                dett_doc.obj_magazzino = this.obj_magazzino;
                dett_doc.IsOrdine = this.IsOrdine;
                List<dettagli_doc> dett = new List<dettagli_doc>();
                if (this.obj_magazzino != null) dett_doc.cod_magazzino = this.obj_magazzino.codice.ToString();
                dett = dett_doc.getListDettDoc();
                if (this.obj_magazzino != null)
                {
                    //reinserisco le giacenze di ogni dettaglio
                    this.ripristinaMagazzino(dett, Mytran_magazzino, Mytran, ref al);
                }
                Mytran.Commit();
                Comando.Dispose();
                if (this.obj_magazzino != null)
                {
                    Mytran_magazzino.Commit();
                    Comando_Secondaria.Dispose();
                }

                if (al.Count > 0)
                {
                    DB_Utility dbu_tutti_negozi = new DB_Utility(ip_server, elenco_negozi_tutti);
                    dbu_tutti_negozi.scriviInSql(al);
                }

                return true;

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Mytran.Rollback();
                if (Mytran_magazzino != null) Mytran_magazzino.Rollback();
                Conn.Close();
                if (Conn_magazzino != null) Conn_magazzino.Close();
                throw ex;
            }                      
        }

        /// <summary>
        /// Lists INV documents, newest id first, with optional date bounds. strMagazzino is
        /// appended verbatim as raw SQL, so it must be a complete condition that starts with a
        /// connector such as and.
        /// </summary>
        public DataTable cercaInventari(string strDataDa,string strDataA,string strMagazzino)
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string strsql = "";
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "select * from carscar where documento='INV'";
                if (!strDataDa.Equals(""))
                {
                    strsql += "and  datadoc>=@datada";
                }
                if (!strDataA.Equals(""))
                {
                    strsql += " and  datadoc<=@dataa";
                }
                if (!strMagazzino.Equals(""))
                {
                    strsql += strMagazzino;
                }
                strsql += " order by id desc";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                da.SelectCommand.Parameters.AddWithValue("@datada", strDataDa);
                da.SelectCommand.Parameters.AddWithValue("@dataa", strDataA);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
               
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Compares an inventory with the id_azz document of the same shop. The LEFT JOIN keeps
        /// every article of id_azz, with its inventory quantity or 0. The UNION adds articles found
        /// only in the inventory, with qta_azz 0. Values are quantity times last cost: 2 at 5 in
        /// id_azz and 3 at 5 in the inventory give valore_azz 10 and valore 15.
        /// </summary>
        public DataTable cercaDettInventario(string id_inv, string id_azz, string strMagazzino,string idcentroinv,string idcentro_azz)
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string strsql = "";
            try
            {
                daticentri dc = new daticentri(elenco_negozi_tutti);
                dc.caricaMagazzinoBynome(strMagazzino);
                Conn = new Connessione().connect_shop(dc.ip, dc.nomedb);
                strsql = "select da_inv.*,(da_inv.qta_azz*da_inv.costo_ultimo_azz) as valore_azz,(da_inv.qta*da_inv.costo_ultimo) as valore,articolo.Descrizione,articolo.famiglia as gruppo,articolo.categoria as sottogruppo,marca from (";
                strsql += "select azzer.codice,azzer.qta as qta_azz,azzer.costo_ultimo as costo_ultimo_azz,azzer.imei as imei_azz,IFNULL(inven.qta, 0) as qta,";
                strsql += "IFNULL(inven.costo_ultimo, 0) as costo_ultimo,IFNULL(inven.imei, '') as imei from ";
                strsql += "(select * from dettagli_carscar where codiceordine = @id_azz and idCentro =@idcentro_azz) as azzer LEFT JOIN ";
                strsql += "(select * from dettagli_carscar where codiceordine = @id_inv and idCentro =@idcentroinv) as inven ";
                strsql += "on azzer.codice = inven.codice UNION select codice,0 as qta_azz,0 as costo_ultimo_azz,'' as imei_azz,IFNULL(qta, 0) as qta,";
                strsql += "IFNULL(costo_ultimo, 0) as costo_ultimo,IFNULL(imei, '') as imei ";
                strsql += "from dettagli_carscar where codiceordine = @id_inv and idCentro = @idcentroinv and";
                strsql+=" codice not in (select codice from dettagli_carscar where codiceordine =@id_azz and idCentro = @idcentro_azz)";
                strsql += " ) as da_inv LEFT JOIN articolo on da_inv.codice=articolo.codice ";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                da.SelectCommand.Parameters.AddWithValue("@id_azz", id_azz);
                da.SelectCommand.Parameters.AddWithValue("@idcentro_azz", idcentro_azz);
                da.SelectCommand.Parameters.AddWithValue("@id_inv", id_inv);
                da.SelectCommand.Parameters.AddWithValue("@idcentroinv", idcentroinv);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }
        
        /// <summary>
        /// Returns the highest id of an AZZ document below id_inv in that shop. When none exists,
        /// it returns an empty string, because Convert.ToString turns the NULL max into an empty
        /// string.
        /// </summary>
        public string cercaaIdAzzeramentoInventario(string id_inv,string strMagazzino)
        {
            string id = "";
            MySqlConnection Conn = null;
            MySqlDataReader Dtr = null;
            DataTable dt = new DataTable();
            string strsql = "";
            try
            {
                daticentri dc = new daticentri(elenco_negozi_tutti);
                dc.caricaMagazzinoBynome(strMagazzino);
                Conn = new Connessione().connect_shop(dc.ip, dc.nomedb);
                MySqlCommand comando = Conn.CreateCommand();
                strsql = "select MAX(id) as idazz from carscar where Documento='AZZ' AND id<@id_inv";
                comando.CommandText = strsql;
                comando.Parameters.AddWithValue("@id_inv", id_inv);
                Dtr = comando.ExecuteReader();
                while(Dtr.Read())
                {
                    id = Convert.ToString(Dtr["idazz"]);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                Dtr.Close();
                Conn.Close();
            }
            return id;
        }
        
        public string getCampoByCod(string strCodCampo)
        {
            MySqlConnection Conn = null;
            string strsql = "";
            string descr = "";
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "Select descrizione from tabella_campi_articolo where codice=@codice";
                MySqlCommand cmd = new MySqlCommand(strsql, Conn);
                cmd.Parameters.AddWithValue("@codice", strCodCampo);
                MySqlDataReader dtr = cmd.ExecuteReader();
                if (dtr.HasRows)
                {
                    dtr.Read();
                    descr = Convert.IsDBNull(dtr["descrizione"]) ? "" : Convert.ToString(dtr["Descrizione"] ?? "");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                Conn.Close();
            }
            return descr;
        }       

        /// <summary>
        /// Applies this.dettagli to stock inside the caller's shop transaction. For each line,
        /// prezzo_acq becomes costo_ultimo minus sconto_valore (50 - 5 = 45). The article's last
        /// cost is updated when valcarico is + and that price is positive. datacarico is stamped on
        /// every line, stock moves through magazzino.aggiorna_magazzino, and the sale price is
        /// updated when the line asks for it.
        /// </summary>
        public void operazioniMagazzino(MySqlTransaction MyTran_magazzino, MySqlTransaction Mytran_principale,string descrizione_movimento,ref ArrayList elenco_script)
        {
            MySqlConnection Conn_magazzino = null;
            String strSql = "";
            String idcentro = "";
            String num = "";
            String comp = "";
            String stat = "";
            int i = 0;
            bool comp1 = false;
            string strsql_modif = "";
            try
            {
                DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
                Conn_magazzino = MyTran_magazzino.Connection;
                MySqlCommand Comando = new MySqlCommand();
                Comando.Connection = Conn_magazzino;
                try
                {
                    string tipomov = dtr_tipoMov["tipo"].ToString();
                    string val_carico = dtr_tipoMov["valcarico"].ToString();

                    foreach (dettagli_doc dtd in dettagli)
                    {                        
                        magazzino mag = new magazzino(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino);
                        //prezzo acquisto dell'articolo
                        dtd.prezzo_acq = dtd.costo_ultimo-dtd.sconto_valore;
                        // The text is extended on every line and never reset, so the description
                        // passed for the third line also carries the prices of the first two.
                        descrizione_movimento = descrizione_movimento + " PREZZO ACQ=" + dtd.prezzo_acq.ToString()+" COSTO="+dtd.costo_ultimo.ToString()+" PREZZO VENDITA="+dtd.prezzo_vendita.ToString()+" PR.VECCHIO"+dtd.prezzo_vendita_vecchio.ToString()+" PR NO IVA="+dtd.prezzo_vendita_noiva.ToString();
                        if (val_carico.Equals("+") && dtd.prezzo_acq>0)
                        {
                            strsql_modif = "update articolo set costoultimo=" + dtd.prezzo_acq.ToString().Replace(",", ".") + " where Codice='" + dtd.cod_articolo.Replace("'", "''") + "'";
                            Comando.CommandText = strsql_modif;
                            i = Comando.ExecuteNonQuery();

                            if (elenco_script != null) elenco_script.Add(new script_sql(strsql_modif, obj_magazzino.ip_remoto));
                            else dbu.scriviInSql(strsql_modif, Mytran_principale, obj_magazzino.ip_remoto);
                        }
                        strsql_modif = "update articolo set datacarico=now() where Codice='" + dtd.cod_articolo.Replace("'", "''") + "'";
                        Comando.CommandText = strsql_modif;
                        i = Comando.ExecuteNonQuery();
                        if (elenco_script != null) elenco_script.Add(new script_sql(strsql_modif, obj_magazzino.ip_remoto));
                        else dbu.scriviInSql(strsql_modif, Mytran_principale, obj_magazzino.ip_remoto);
                        // Movement tipo S values stock at the sale price minus the discount; any
                        // other type values it at prezzo_acq.
                        if (tipomov.Equals("S"))
                        {
                            decimal prezzo = Convert.ToDecimal(dtd.prezzo_vendita-dtd.sconto_valore);

                            mag.aggiorna_magazzino(dtr_tipoMov, dtd.cod_articolo, dtd.QTA, prezzo, MyTran_magazzino, Mytran_principale, false,ref elenco_script);
                        }
                        else
                        {
                            decimal prezzo = Convert.ToDecimal(dtd.prezzo_acq);
                            mag.aggiorna_magazzino(dtr_tipoMov, dtd.cod_articolo, dtd.QTA, prezzo, MyTran_magazzino, Mytran_principale, false, ref elenco_script);
                        }

                        //se il flag AggiornaPrezzo del dettaglio è a 1 aggiorno il prezzo dell'articolo
                        if (dtd.AggiornaPrezzo && dtd.prezzo_vendita>0 && dtd.prezzo_vendita!=dtd.prezzo_vendita_vecchio)
                        {
                            // The price is written only when the flag is set, the new price is
                            // positive and it differs from prezzo_vendita_vecchio.
                            articolo art_ = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);
                            //aggiorno il prezzo
                            art_.updatePrezzo_articolo(this.obj_magazzino, dtd.cod_articolo, dtd.prezzo_vendita.ToString(), dtd.prezzo_vendita_vecchio.ToString(), Mytran_principale, MyTran_magazzino, true,false, descrizione_movimento, ref elenco_script);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                comp1 = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Gives back stock for a list of lines, such as the originals of a document being changed
        /// or removed. The price comes from the schermata column of dtr_tipoMov: S uses
        /// prezzo_vendita minus sconto_valore, anything else costo_ultimo minus sconto_valore.
        /// operazioniMagazzino chooses by the tipo column instead.
        /// </summary>
        public void ripristinaMagazzino(List<dettagli_doc> listDettOrig, MySqlTransaction MyTran_magazzino, MySqlTransaction MyTran_principale,ref ArrayList elenco_Script)
        {
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            magazzino mag = new magazzino(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino);
            string strSql = "";
            int i = 0;
            bool comp = false;
            MySqlConnection Conn_magazzino = null;
            try
            {
                Conn_magazzino = MyTran_magazzino.Connection;
                MySqlCommand Comando = new MySqlCommand();
                Comando.Connection = Conn_magazzino;                           
                string schermata = dtr_tipoMov["schermata"].ToString();
                try
                {
                    foreach (dettagli_doc dett in listDettOrig)
                    {                        
                        decimal prezzo;
                        prezzo = 0;
                        if (schermata.Equals("S")) prezzo = Convert.ToDecimal(dett.prezzo_vendita-dett.sconto_valore);
                        else prezzo = Convert.ToDecimal(dett.costo_ultimo-dett.sconto_valore);
                        mag.ripristina_magazzino(dtr_tipoMov, dett.cod_articolo, dett.QTA, prezzo, MyTran_magazzino, MyTran_principale,ref elenco_Script);
                    }                    
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                Comando.Dispose();
                comp = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the document's rows in dettagli_carscar and dettagli_carscar_campi on the shop,
        /// through the shop transaction's connection, and queues both statements. Nothing here runs
        /// a delete on the master connection.
        /// </summary>
        public void cancellaDett(MySqlTransaction trans, MySqlTransaction trans_magazzino,ref ArrayList elenco_Script)
        {
            MySqlConnection Conn_magazzino = null;
            String strsql = "";
            int i = 0;
            bool comp = false;
            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            try
            {
                Conn_magazzino = trans_magazzino.Connection;
                // Uses this.id and this.id_centro, so they must identify the stored document
                // before the call.
                strsql = "delete from dettagli_carscar where CodiceOrdine=" + this.id.ToString()+" and idcentro="+this.id_centro.ToString();
                MySqlCommand Comando_Secondaria = new MySqlCommand(strsql, Conn_magazzino);
                Comando_Secondaria.ExecuteNonQuery();
                if (elenco_Script != null) elenco_Script.Add(new script_sql(strsql, obj_magazzino.ip_remoto));
                else dbu.scriviInSql(strsql, trans, obj_magazzino.ip_remoto);

                strsql = "delete from dettagli_carscar_campi where codiceordine=" + this.id.ToString() + " and idcentro=" + this.id_centro.ToString() + "";
                Comando_Secondaria = new MySqlCommand(strsql, Conn_magazzino);
                Comando_Secondaria.ExecuteNonQuery();
                if (elenco_Script != null) elenco_Script.Add(new script_sql(strsql, obj_magazzino.ip_remoto));
                else dbu.scriviInSql(strsql, trans, obj_magazzino.ip_remoto);    
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Builds its filter only from the non-empty fields among tipo, numero, year of data and
        /// piva. With all four empty, any stored document makes the result true. data is read as
        /// yyyyMMdd, with the first four characters taken as the year. Errors return false.
        /// </summary>
        public bool controllaDocEsistente()
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            string strsql = "";
            bool esiste = false;
            try
            {
                Conn = new Connessione().connect_master(ip_server);
                strsql = "Select id from carscar where 1=1";
                if (!this.tipo.Equals(""))
                {
                    strsql += " and Documento='" + this.tipo + "'";
                }
                if (!this.numero.Equals(""))
                {
                    strsql += " and numerodoc='" + this.numero + "'";
                }
                if (!this.data.Equals(""))
                {
                    strsql += " and year(datadoc)=" + this.data.Substring(0, 4);
                }
                if (!this.piva.Equals(""))
                {
                    strsql += " and pi='" + this.piva + "'";
                }
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    esiste = true;
                }
                da.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                Conn.Close();
            }
            return esiste;
        }

        /// <summary>
        /// Deletes the listed documents with idcentro 0 from the master in one multi-statement
        /// command, resets matching salvadanai_vendite references to 0, and sends the same text to
        /// scriviSqlInLocale. Progress is capped at 70 while building: with 4 ids it reads 25, 50,
        /// 70, 70. It becomes 90 after execution and 100 at the end. label_progress may be null.
        /// </summary>
        public void cancella_documentidk(List<string> documenti_dacancellare,ref int progresspercentage,ref Label label_progress)
        {
            daticentri dc = new daticentri(elenco_negozi);
            MySqlConnection cn = new Connessione().connect_master(ip_server);
            MySqlCommand cmd_cn = cn.CreateCommand();
            string strsql = "";
            int index_doc = 1;
            foreach (string id_doc in documenti_dacancellare)
            {
                // Each id appends its own pair of statements to one string, which is executed once
                // after the loop.
                strsql += "delete from carscar where id=" + id_doc + " and idcentro=0;update salvadanai_vendite set id_notacredito=0 where id_notacredito=" + id_doc + ";";
                progresspercentage = (index_doc * 100) /documenti_dacancellare.Count;
                if (progresspercentage > 70) progresspercentage = 70;
                if (label_progress != null) label_progress.Text = "ELIMINAZIONE DOCUMENTO " + index_doc.ToString() + " DI " + documenti_dacancellare.Count.ToString();
                index_doc++;
            }
            if (label_progress != null) label_progress.Text = "ELIMINAZIONE IN CORSO......";
            cmd_cn.CommandText = strsql;
            cmd_cn.ExecuteNonQuery();
            progresspercentage = 90;
            new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strsql);
            cn.Close();
            if (label_progress != null) label_progress.Text = "ELIMINAZIONE COMPLETATA";
            progresspercentage = 100;
        }

        /// <summary>
        /// Inserts a document built from external rows on the master and, when magazzino is set, on
        /// its shop with the same id; the lines go only to the shop. TotLordo must be set
        /// beforehand. With a movement type, VAT is summed per row and subtracted: TotLordo 122
        /// with one row of prezzo 100 at iva 22 gives iva 22 and TotNetto 100. No transaction is
        /// used.
        /// </summary>
        public void inserisciDocumento_DK(DataTable dett_selez,string file_associato,DataTable dettagli_documento, DataRow tipo_movimento,string codice_fornitore,ref DataTable dt_nonsalvati, DataTable dt_scadenzario)
        {
            this.scadenziario = dt_scadenzario;
            MySqlConnection Conn = null;
            string strsql = "";
            string num = "";
            bool comp = false;
            try
            {
                double iva=0;
                if (tipo_movimento != null)
                {
                    foreach (DataRow rw in dettagli_documento.Rows)
                    {
                        double totale = Convert.ToDouble(rw["prezzo"]);
                        double aliquota = Convert.ToDouble(rw["iva"]);
                        iva += (totale * aliquota) / 100;
                    }
                    this.TotNetto = this.TotLordo - iva;
                }
                else this.TotNetto = this.TotLordo;
                Conn = new Connessione().connect_master(ip_server);                                            
                this.tipo_anagrafica = "FORNITORE";
                this.codice_anagrafica = codice_fornitore;
                if(dett_selez.Rows.Count>0) this.magazzino= dett_selez.Rows[0]["puntovendita_"].ToString();
                this.obj_magazzino = new daticentri(elenco_negozi);
                this.obj_magazzino.caricaMagazzinoBynome(this.magazzino);

                // Types containing DK, and NCV, skip the duplicate check and are always inserted.
                // Every other type is inserted only when controllaDocEsistente finds no match;
                // otherwise its number is added to dt_nonsalvati.
                if (!(!tipo.Contains("DK") && !tipo.Equals("NCV")) || !controllaDocEsistente())
                {
                    // The master insert appends select last_insert_id(), so ExecuteScalar returns
                    // the new id.
                    strsql = "insert into carscar(Documento,numerodoc,datadoc,pi,Totnetto,totiva,totlordo,Magazzino,Operatore,file_associato,idcentro) values ('" + this.tipo + "','" + this.numero + "','" + this.data + "','" + this.piva + "','" + this.TotNetto.ToString().Replace(",", ".") + "','" + iva.ToString().Replace(",", ".") + "','" + this.TotLordo.ToString().Replace(",", ".") + "','" + this.magazzino + "','" + this.operatore.ToString().Replace("'", "''") + "','" + file_associato + "',0); select last_insert_id()";
                    MySqlCommand Comando = new MySqlCommand(strsql, Conn);
                    String id_ = Comando.ExecuteScalar().ToString();

                    // The shop copy reuses the master id, so both rows share the same key.
                    string strsql_mag = "insert into carscar(id,Documento,numerodoc,datadoc,pi,Totnetto,totiva,totlordo,Magazzino,Operatore,file_associato,idcentro) values (" + id_ + ",'" + this.tipo + "','" + this.numero + "','" + this.data + "','" + this.piva + "','" + this.TotNetto.ToString().Replace(",", ".") + "','" + iva.ToString().Replace(",", ".") + "','" + this.TotLordo.ToString().Replace(",", ".") + "','" + this.magazzino + "','" + this.operatore.ToString().Replace("'", "''") + "','" + file_associato + "',0); select last_insert_id()";
                    MySqlConnection Conn_mag = null;
                    MySqlCommand Comando_mag = null;
                    if (!this.magazzino.Equals(""))
                    {
                        daticentri dc = new daticentri(elenco_negozi_tutti);
                        dc.caricaMagazzinoBynome(this.magazzino);
                        Conn_mag = new Connessione().connect_shop(dc.ip, dc.nomedb);
                        Comando_mag = new MySqlCommand(strsql_mag, Conn_mag);
                        Comando_mag.ExecuteNonQuery();
                    }

                    if (int.Parse(id_) > 0)
                    {
                        Comando.Dispose();
                        // Lines are written through Comando_mag, so magazzino must be non-empty
                        // whenever dettagli_documento has rows. The same value fills both
                        // costo_ultimo and prezzo.
                        foreach (DataRow dr_det in dettagli_documento.Rows)
                        {
                            string prezzo = dr_det["prezzo"].ToString().Replace(",", ".") ?? "";
                            strsql_mag = "insert into dettagli_carscar (codiceordine,idcentro,codice,codice_iva,iva,costo_ultimo,prezzo,qta,id_riga,imei,desc_articolo) values(" + id_ + ",0,'" + dr_det["codice"]?.ToString() + "','" + dr_det["codice_iva"]?.ToString () + "','" +dr_det["iva"]?.ToString() + "','" + prezzo + "','" + prezzo + "'," + dr_det["qta"]?.ToString() + "," + dr_det["id_riga"]?.ToString() + ",'" + dr_det["imei"]?.ToString() + "','" + dr_det["descrizione"].ToString().Replace("'", "''") + "')";
                            Comando_mag.CommandText = strsql_mag;
                            Comando_mag.ExecuteNonQuery();
                        }
                        this.id = int.Parse(id_);
                        this.id_centro = 0;
                       dettagli_doc dett_doc = new dettagli_doc(this.elenco_negozi, this.ip_server);
                        dett_doc.update_Dett_Documento_DK(dett_selez, id_);

                        if(Conn_mag!=null)Conn_mag.Close();
                        
                        if (tipo_movimento != null)
                        {
                            string caus = tipo_movimento["causale"].ToString();
                            string effetto_contabile = "";
                            if (!caus.Equals(""))
                            {
                                DataTable dtprnota = new configurazioni(ip_server,null,null).carica_causali_primanota();
                                DataRow[] dtr = dtprnota.Select("codice='" + caus + "'");
                                if (dtr.Length > 0)
                                {
                                    effetto_contabile = dtr[0]["effetto_contabile"]?.ToString() ?? "";
                                }
                            }
                            // Unlike inserisciDocumento, an empty effetto_contabile still posts
                            // here; only = is skipped. data is used as given in the description
                            // text.
                            if (!effetto_contabile.Equals("="))
                            {
                                configurazioni conf = new configurazioni(ip_server, elenco_negozi, elenco_negozi_tutti);
                                prima_nota prima = new prima_nota(ip_server);
                                string data = this.data;                                
                                prima.inserisci_documento(tipo_movimento["causale"].ToString(), this.data, this.tipo + " " + this.numero + " del " + data, this.numero,"","","", this.idoperatore, this.tipo_anagrafica, this.codice_anagrafica, this.piva, this.TotLordo, this.TotLordo - this.TotNetto, "", this.obj_magazzino.ragionesociale,"", id_.ToString(), null, this.obj_magazzino.magazzino, effetto_contabile, this.data);

                                if (scadenziario.Rows.Count == 0)
                                {
                                    DataTable dtpag = conf.carica_pagamenti();
                                    DataRow[] dtr = dtpag.Select("codice='" + this.codice_pagamento + "'");
                                    
                                    DataRow dtrpag = null;
                                    if (dtr.Length > 0)
                                    {
                                        dtrpag = dtr[0];
                                        if (dtrpag["salda_documento"].ToString() == "1") prima.inserisci_documento("PA", this.data, this.tipo + " " + this.numero + " del " + this.data, "", this.data, "", dtrpag["id_conto_predefinito"].ToString(), this.operatore, this.tipo_anagrafica, this.codice_anagrafica, this.piva, this.TotLordo, this.TotLordo - this.TotNetto, "", this.obj_magazzino.ragionesociale, this.codice_pagamento, id.ToString(), null, "","",data);
                                    }

                                }
                                else
                                {
                                    // A non-empty schedule is stored with null transactions,
                                    // outside any transaction of this method.
                                    scadenzario scadenz = new scadenzario(ip_server);
                                    scadenz.inserisci_scadenziario_documento_(this.obj_magazzino.ragionesociale, this.piva, this.codice_anagrafica, scadenziario, this.id, this.id_centro, null, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    DataRow dtr = dt_nonsalvati.NewRow();
                    dtr[0] = this.numero;
                    dt_nonsalvati.Rows.Add(dtr);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                Conn.Close();
            }
        }

        /// <summary>
        /// Builds a report of IMEI-tracked lines in a date range in npuntocassa.tmp_table, keyed by
        /// idoperatore. It clears that operator's rows. In every selected shop, it then inserts
        /// lines of the chosen document types and articles, plus lines of master documents linked
        /// through documenti_ordini, joined to imei_caricati and articolo. A second pass fills v6
        /// and v7 from CO documents carrying the same IMEI, where a later shop overwrites an
        /// earlier one.
        /// </summary>
        public DataTable dammi_art_rivalutazione_tim(DataTable dtcentrisel,DataTable elenco_doc, DataTable elenco_articoli, string dal, string al,string idoperatore)
        {
            DataTable dt = new DataTable();
            // Both bounds are parsed with the current culture and compared as yyyyMMdd text
            // against datadoc.
            dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            al= Convert.ToDateTime(al).ToString("yyyyMMdd");
            string strsql = "";
            strsql += " and (  ";
            // Document types become an OR list, so two types A and B give and ( documento='A' or
            // documento='B'); the article codes below are joined the same way on d.codice.
            for (int i = 0; i < elenco_doc.Rows.Count; i++)
            {
                string doc = elenco_doc.Rows[i]["tipo_doc"]?.ToString() ?? "";
                strsql = strsql + "documento='"+doc+"'";
                if (i < elenco_doc.Rows.Count - 1) strsql += " or ";
            }
            strsql += ")";
            string strsql1 = "";
            strsql1 += " and ( ";
            for (int i = 0; i < elenco_articoli.Rows.Count; i++)
            {
                string codice_articolo = elenco_articoli.Rows[i]["codice_articolo"]?.ToString() ?? "";
                strsql1 = strsql1 + "d.codice= '" + codice_articolo + "'";
                if (i < elenco_articoli.Rows.Count - 1) strsql1 += " or ";
            }
            strsql1 += ")";

            Utility_lib dbu = new Utility_lib(ip_server);

            dbu.elimina_da_Tmp_Table(idoperatore);

            // Rows in the range are selected directly. Through the union, the lines of master
            // documents that documenti_ordini links to documents in the range are added too, and
            // both parts reuse the article filter.
            string sql = "insert into npuntocassa.tmp_table(operatore,v1,v3,v4,v5,d1,d2,d3,d5) select " + idoperatore + ",Concat(documento,' N° ',numerodoc,' del ',cast(DATE_FORMAT(d.datadoc, '%d/%m/%Y') as char)),d.codice,a.descrizione,d.imei,codiceordine,idcentro,costo_ultimo,0 from (select d.*,i.imei from (select c.documento,c.numerodoc,c.datadoc,d.codiceordine,d.idcentro,d.codice,d.costo_ultimo from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro)  where c.datadoc>='" + dal + "' and c.datadoc<='" + al + "' ";
            sql += strsql;
            sql += strsql1;
            sql += " union ";            
            sql += " select c.documento,c.numerodoc,c.datadoc,d.codiceordine,d.idcentro,d.codice,d.costo_ultimo from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro)  where (c.id,c.idCentro) in (select IDDocMaster,d.idmaster from npuntocassa.documenti_ordini as d JOIN ";
            sql += " (select c.id,c.idcentro from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro)  where c.datadoc>='" + dal + "' and c.datadoc<='" + al + "' ";
            sql += strsql;
            sql += strsql1;
            sql += ") as c on d.IDDocCentro=c.id and d.idcentro=c.idcentro) ";
            sql += strsql1;
            sql += " ) as d join imei_caricati as i on (d.codiceordine=i.id_doc_carico) and (d.idcentro=i.idcentro_carico) and (d.codice=i.codice)) as d join articolo as a on d.codice=a.codice order by descrizione";

            foreach (DataRow dar in dtcentrisel.Rows)
            {
                string codice = dar["numcodice"]?.ToString() ?? "";
                daticentri dc = new daticentri(elenco_negozi);
                dc.caricaMagazzinoPercodice(codice);
                MySqlConnection cn_shop = new Connessione().connect_shop(dc.ip,dc.nomedb);
                MySqlCommand cmd_cn_shop = cn_shop.CreateCommand();
                cmd_cn_shop.CommandText = sql;
                int i = cmd_cn_shop.ExecuteNonQuery();
                cn_shop.Close();
            }
            // Runs only after every shop has inserted, so each shop's update sees the rows written
            // from all shops for this operator.
            foreach (DataRow dar in dtcentrisel.Rows)
            {
                string codice = dar["numcodice"]?.ToString() ?? "";
                daticentri dc = new daticentri(elenco_negozi);
                dc.caricaMagazzinoPercodice(codice);
                MySqlConnection cn_shop = new Connessione().connect_shop(dc.ip, dc.nomedb);
                MySqlCommand cmd_cn_shop = cn_shop.CreateCommand();
                string sqlupdate = "update npuntocassa.tmp_table as t join (select datadoc,imei from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where ";
                sqlupdate += "c.datadoc>='" + dal + "' and c.documento='CO' and c.annullato='NO' and d.imei<>'') as d on t.v5=d.imei set t.v6=d.datadoc,t.v7='" + dc.magazzino + "' where operatore="+idoperatore;
                cmd_cn_shop.CommandText = sqlupdate;
                cmd_cn_shop.ExecuteNonQuery();
                cn_shop.Close();                    
            }            
            MySqlConnection cn = new Connessione().connect_master(ip_server);
            // Columns are renamed back: v1 is the document label, v3 the code, v4 the description,
            // v5 the IMEI, v6 the date, v7 the shop, d1 and d2 the line key, and d3 the last cost.
            sql = "select v1 as documento,v3 as codice,v4 as descrizione,v5 as imei,v6 as datadoc,v7 as pdv, d1 as codiceordine,d2 as idcentro,d3 as costo_ultimo from tmp_table where operatore=" + idoperatore;
            MySqlDataAdapter da = new MySqlDataAdapter(sql, cn);
            da.Fill(dt);

            return dt;
        }

        /// <summary>
        /// Sums qta per id_riga over the lines of every document that documenti_ordini links to
        /// master idof and idcentro, giving the quantity already arrived for each line of that
        /// master. Errors give an empty table.
        /// </summary>
        public DataTable dammi_arrivati_bf(string idof,string idcentro)
        {
            MySqlConnection Conn = null;
            DataTable dt = new DataTable();
            try
            {
                
                Conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb );
                string strsql = "select codice,id_riga, SUM(qta) as arrivati from dettagli_carscar as dc join (select * from documenti_ordini where IDDocMaster=@idof and idMaster=@idcentro) as doc_ord on (dc.CodiceOrdine,dc.idCentro)=(doc_ord.iddoccentro,doc_ord.idcentro)  GROUP BY id_riga ";
                MySqlDataAdapter da = new MySqlDataAdapter(strsql, Conn);
                da.SelectCommand.Parameters.AddWithValue("@idof", idof);
                da.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);                
            }
            finally
            {
                Conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Sets qtaArr on one line in the shop database and sends the statement to scriviInSql for
        /// obj_magazzino. It then recomputes that article's stock over the same connection. Errors
        /// are only logged, so the caller cannot tell whether the change was stored.
        /// </summary>
        public void modifica_qta_arr(string id, string idcentro, string id_riga, int qta,string codart)
        {

            MySqlConnection Conn = null;
            try
            {
                
                Conn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb );
                MySqlCommand cmd = Conn.CreateCommand();
                string strcmd = "update dettagli_carscar set qtaArr=" + qta.ToString() + " where codiceordine=" + id + " and idcentro=" + idcentro + " and id_riga=" + id_riga + ";";
                cmd.CommandText = strcmd;                
                cmd.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviInSql(strcmd, obj_magazzino);
                magazzino mag = new magazzino(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino);
                mag.ricalcolo_magazzino_articolo(codart,obj_magazzino,Conn);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);                
            }
            finally
            {
                if (Conn != null) Conn.Close();
            }
        }

        /// <summary>
        /// Links the document to a contact and blanks id_cliente and c_codice_cliente, on the
        /// master and on obj_mag's shop. The statement is then handed to scriviInSql for obj_mag.
        /// No transaction spans the two updates.
        /// </summary>
        public void modifica_contattoVendita(string id, string idcentro,string id_contatto,string idcentro_contatto, daticentri obj_mag)
        {
            MySqlConnection Conn = null;
            MySqlConnection Conn1 = null;
            Conn = new Connessione().connect_master(ip_server);
            Conn1 = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);            
            string strsql = "update carscar set idcontatto='"+id_contatto+"',idcentro_contatto='"+idcentro_contatto+"',id_cliente='',c_codice_cliente=''" ;
                        
            strsql+= " where id='" + id + "' and idcentro='" + idcentro + "';";

            MySqlCommand cmd = new MySqlCommand(strsql, Conn);
            cmd.ExecuteNonQuery();
            MySqlCommand cmd1 = new MySqlCommand(strsql, Conn1);
            cmd1.ExecuteNonQuery();

            DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi);
            dbu.scriviInSql(strsql, obj_mag);

            Conn.Close();
            Conn1.Close();
        }
    }
}
