/*
 * Loads article records from MySQL into this partial articolo object and returns article-related
 * tables. It reads either a store's own database or the master database reached through
 * connect_master; when a store's database name is not supplied, it is looked up through
 * DB_Utility.dammi_dati_centro. Lookups by code fall back to barcode and EAN matches, and the
 * matching row's columns are copied into instance fields, with NULLs mostly mapped to empty
 * strings, "0" or zero. getArticolo branches on obj_magazzino: without it, EANs and sets are read
 * from the master database; with it, the inventory baseline and stock data are loaded afterwards.
 * NEW_dammi_datimagazzino_articolo works out a stock baseline from the latest inventory and
 * zeroing records before reading magazzino totals, and most methods write failures to standard
 * error and rethrow them.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace AlraLix
{
    public partial class articolo
    {
        /// <summary>
        /// Finds an article in the store database for strCodMag and copies its columns into this
        /// object, setting esiste to report whether anything matched. The database name comes from
        /// the first row returned by dammi_dati_centro, so an unknown store code makes Rows[0]
        /// throw before any connection exists.
        /// </summary>
        public void getArticoloPV(string strCod_,string strCodMag)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string strSql = "";
            try
            {
                DB_Utility db = new DB_Utility(ip_server,elenco_negozi_tutti);
                DataTable dtPV = db.dammi_dati_centro(strCodMag);
                conn = new VellevikPcConnection.Connessione().connect_shop(ip_server, dtPV.Rows[0]["nomedb"].ToString());

                //RIPULITURA STRINGA INPUT (TOGLIE SPAZI)
                string strCod = strCod_.Trim();

                //LEGGE PER CODICE
                strSql = "select * from articolo where Codice like @cod";
                // LIKE gets no wildcards added, so it matches the code exactly unless the input
                // itself contains % or _; for example "AB%" would match every code starting with
                // AB.
                MySqlCommand cmd = new MySqlCommand(strSql, conn);
                cmd.Parameters.AddWithValue("@cod", strCod);
                MySqlDataReader dr = cmd.ExecuteReader();

                //LEGGE PER CODICE A BARRE
                if (!dr.HasRows)
                {
                    // The first reader must be closed before another command runs, since a
                    // MySqlConnection allows only one open reader at a time.
                    dr.Close();
                    // Runs only when the code found nothing. One query matches CodiceBarre, any
                    // EAN listed for an article in ean_articoli, or codice_fatturazione, with the
                    // single @cod parameter used in all three places.
                    strSql = "select * from articolo where CodiceBarre like @cod or codice in (select codice from ean_articoli where ean=@cod) or codice_fatturazione=@cod";
                    cmd = new MySqlCommand(strSql, conn);
                    cmd.Parameters.AddWithValue("@cod", strCod);
                    dr = cmd.ExecuteReader();
                    //PROVA LEGGENDO ANCHE CODICE FATTURAZIONE
                }

                //ASSEGNA VALORI A OGGETTO ARTICOLO
                if (dr.HasRows)
                {
                    // Every matching row is read in turn and overwrites the same fields, so when
                    // several articles match, the values left are those of the last row returned.
                    while (dr.Read())
                    {
                        DataRow dr_r = dt.NewRow();
                        
                        this.esiste = true;
                        // NULL-checked columns fall back to "" for text, "0" for the two VAT
                        // strings, and 0 or false for numbers and flags.
                        this.codice_fatturazione = Convert.IsDBNull(dr["codice_fatturazione"]) ? "" : Convert.ToString(dr["codice_fatturazione"]);
                        this.codice = Convert.IsDBNull(dr["codice"]) ? "" : Convert.ToString(dr["codice"]);
                        this.descrizione = Convert.IsDBNull(dr["Descrizione"]) ? "" : Convert.ToString(dr["Descrizione"]);
                        this.codice_barre = Convert.IsDBNull(dr["CodiceBarre"]) ? "" : Convert.ToString(dr["CodiceBarre"]);
                        this.descrizione_etichetta = Convert.IsDBNull(dr["etichetta_scontrino"]) ? "" : Convert.ToString(dr["etichetta_scontrino"]);
                        this.gruppo = Convert.IsDBNull(dr["famiglia"]) ? "" : Convert.ToString(dr["famiglia"]);
                        this.sottogruppo = Convert.IsDBNull(dr["categoria"]) ? "" : Convert.ToString(dr["categoria"]);
                        this.marca = Convert.IsDBNull(dr["marca"]) ? "" : Convert.ToString(dr["marca"]);
                        this.iva_vendita = Convert.IsDBNull(dr["iva"]) ? "0" : Convert.ToString(dr["iva"]);
                        this.iva_acquisto = Convert.IsDBNull(dr["iva_acquisto"]) ? "0" : Convert.ToString(dr["iva_acquisto"]);
                        this.um = Convert.IsDBNull(dr["um"]) ? "" : Convert.ToString(dr["um"]);
                        this.link = Convert.IsDBNull(dr["link"]) ? "" : Convert.ToString(dr["link"]);
                        this.note = Convert.IsDBNull(dr["note"]) ? "" : Convert.ToString(dr["note"]);
                        // These seven columns are cast directly rather than NULL-checked, so a
                        // NULL or a differently typed value throws InvalidCastException, which the
                        // catch below logs and rethrows.
                        this.GaranziaEU = (string)dr["garanziae"];
                        this.GaranziaITA = (string)dr["garanziai"];
                        this.vendita = (string)dr["vendita"];
                        this.scontrino = (string)dr["scontrino"];
                        this.visibile = (int)dr["visibile"];
                        this.jit = (string)dr["jit"];
                        this.blocca_cambio_prezzo_daListino = (string)dr["blocca_cambio_prezzo"];
                        // Convert.ToBoolean turns a numeric column value of 0 into false and any
                        // non-zero value into true.
                        this.imei = Convert.IsDBNull(dr["imei"]) ? false : Convert.ToBoolean(dr["imei"]);

                        this.web = Convert.IsDBNull(dr["web"]) ? 0 : Convert.ToInt32(dr["web"]);
                        this.prezzo_vendita = Convert.IsDBNull(dr["prezzo"]) ? 0 : Convert.ToDouble(dr["prezzo"]);
                        this.costo_ultimo = Convert.IsDBNull(dr["costoultimo"]) ? 0 : Convert.ToDouble(dr["costoultimo"]);
                        
                        this.tipoPaystore = Convert.IsDBNull(dr["paystore"]) ? 0 : Convert.ToInt32(dr["paystore"]);
                        this.visibileWeb = Convert.IsDBNull(dr["visibile_web"]) ? 0 : Convert.ToInt32(dr["visibile_web"]);
                        this.esportaWeb = Convert.IsDBNull(dr["esporta_web"]) ? 0 : Convert.ToInt32(dr["esporta_web"]);
                        this.imgPrincipale = Convert.IsDBNull(dr["foto_principale"]) ? "" : Convert.ToString(dr["foto_principale"]);
                        this.id_online_imgPrincipale = Convert.IsDBNull(dr["serial"]) ? 0 : Convert.ToInt32(dr["serial"]);
                        this.prezzoWeb = Convert.IsDBNull(dr["prezzo_web"]) ? 0 : Convert.ToDouble(dr["prezzo_web"]);
                        this.descrizioneWeb = Convert.IsDBNull(dr["descrizione_web"]) ? "" : Convert.ToString(dr["descrizione_web"]);
                        this.giftCard = Convert.IsDBNull(dr["gift_Card"]) ? 0 : Convert.ToInt32(dr["gift_Card"]);
                    }
                }
                else
                {
                    // When nothing matches, every field other than esiste keeps the value it had
                    // before the call.
                    this.esiste = false;
                }
                dr.Close();

                return;
            }
            catch (Exception e)
            {
                // Only the message goes to standard error; the exception itself still reaches the
                // caller.
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                // If an exception is thrown before conn is assigned, conn is still null here, so
                // the call is skipped and the original exception propagates.
                conn?.Close();
            }
        }


        /// <summary>
        /// Returns every row of the articolo table of a store database. A non-empty nomedb is used
        /// as given and skips the lookup; an empty string resolves the name from strCodMag, and a
        /// null nomedb throws at Equals.
        /// </summary>
        public DataTable getArticoliPV(string strCodMag,string nomedb)
        {


            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string strSql = "";
            try
            {
                if (nomedb.Equals(""))
                {
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    DataTable dtPV = db.dammi_dati_centro(strCodMag);
                    nomedb = dtPV.Rows[0]["nomedb"].ToString();
                }

                conn = new VellevikPcConnection.Connessione().connect_shop(ip_server,nomedb);
            

   
                strSql = "select * from articolo";
                MySqlDataAdapter de = new MySqlDataAdapter(strSql, conn);
                // Fill builds the DataTable's columns from the result schema, so the table, empty
                // until now, ends up with exactly the articolo columns.
                de.Fill(dt);
                conn.Close();
                return dt;
            }
          catch (Exception ed)
            {
                Console.Error.WriteLine(ed.Message);
                throw ed;
            }
        }

        /// <summary>
        /// Same pattern and same database-name rule as getArticoliPV, but returns the whole
        /// ean_articoli table, the rows that link EAN values to article codes as the lookups in
        /// this file join them.
        /// </summary>
        public DataTable getArticoli_Equivalenti_PV(string strCodMag, string nomedb)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string strSql = "";
            try
            {
                if (nomedb.Equals(""))
                {
                    DB_Utility db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    DataTable dtPV = db.dammi_dati_centro(strCodMag);
                    nomedb = dtPV.Rows[0]["nomedb"].ToString();
                }
                conn = new VellevikPcConnection.Connessione().connect_shop(ip_server, nomedb);
                strSql = "select * from ean_articoli";
                MySqlDataAdapter de = new MySqlDataAdapter(strSql, conn);
                de.Fill(dt);
                conn.Close();
                return dt;
            }
            catch (Exception ed)
            {
                Console.Error.WriteLine(ed.Message);
                throw ed;
            }
        }

        /// <summary>
        /// Reads from the master database the id and titolo of every insieme whose insiemi_articoli
        /// link names the given article code, and adds them to this.elenco_insiemi. An empty code
        /// does nothing, and Fill adds rows to the existing table rather than clearing it first.
        /// </summary>
        public void getInsiemiArticolo(string strCod)
        {
            if (!strCod.Equals(""))
            {
                MySqlConnection conn = null;
                DataTable dt = new DataTable();
                string strSql = "";
                try
                {
                    conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
                    strSql = "select i.id,i.titolo from insiemi as i join insiemi_articoli as ia on i.id=ia.id_insieme where ia.codart=@cod";
                    MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                    da.SelectCommand.Parameters.AddWithValue("@cod", strCod);
                    // elenco_insiemi must already be a DataTable; Fill cannot load into null.
                    da.Fill(this.elenco_insiemi);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    throw e;
                }
                finally
                {
                    conn?.Close();
                }
            }



        }
        /// <summary>
        /// Works out the stock baseline for one article in the given store, then loads its
        /// magazzino totals and article prices into this object.
        /// dammi_ultimo_inventario_azzeramento_articoli is given two empty tables; the code then
        /// reads inventory columns from dt and zeroing columns from dt_a_z, using only the first
        /// row of each.
        /// </summary>
        public void NEW_dammi_datimagazzino_articolo(string codice_articolo, daticentri obj_mag)
        {
            DataTable dt= new DataTable() ;
            DataTable dt_a_z = new DataTable();
            MySqlConnection conn = new VellevikPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
            // The command is created up front on the same connection that the inventory call below
            // also uses.
            MySqlCommand command_magazzino = conn.CreateCommand();
            

            dammi_ultimo_inventario_azzeramento_articoli(conn, "", dt, dt_a_z, codice_articolo);

            // Inventory date, quantity and value all come from the first row only.
            if (dt.Rows.Count > 0)
            {
                data_ultimo_inventario = dt.Rows[0]["data_inventario"]?.ToString() ?? "";
                data_ultimo_inventario_estesa = Convert.ToDateTime(data_ultimo_inventario);

                qta_inventario = Convert.ToDecimal(dt.Rows[0]["qta"]);
                valore_inventario = Convert.ToDecimal(dt.Rows[0]["valore"]);
            }

            // With no inventory row and no zeroing row, quantity and value drop to 0, while both
            // date fields keep their current values.
            if (dt_a_z.Rows.Count > 0)
            {
                data_ultimo_azzeramento = dt_a_z.Rows[0]["data_azzeramento"]?.ToString() ?? "";
                data_ultimo_azzeramento_estesa = Convert.ToDateTime(data_ultimo_azzeramento);
            }
            else if( dt.Rows.Count == 0 )
            {
                valore_inventario = 0;
                qta_inventario = 0;
            }

            // Example: an inventory on day 10 with qty 5 and value 50, and a zeroing on day 20.
            // The zeroing is later, so the baseline date becomes day 20 and qty and value become
            // 0. With a zeroing on day 5 the inventory figures stand, and a tie also keeps them
            // because the test is strictly greater.
            if (data_ultimo_azzeramento_estesa > data_ultimo_inventario_estesa)
            {
                data_ultimo_inventario = data_ultimo_azzeramento;
                data_ultimo_inventario_estesa = data_ultimo_azzeramento_estesa;

                qta_inventario = 0;
                valore_inventario = 0;
            }

            // The join on codice brings the magazzino counters and the article's load date, price
            // and last cost together in one row.
            string strSql = "Select m.*,a.datacarico,a.prezzo,a.costoultimo from magazzino as m join articolo as a on m.codice=a.codice where m.codice=@codice";
            command_magazzino.CommandText = strSql;
            command_magazzino.Parameters.AddWithValue("@codice", codice_articolo);
            MySqlDataReader dr = command_magazzino.ExecuteReader();
            // Each returned row overwrites the same fields, so if one code has several magazzino
            // rows, the last one wins.
            while (dr.Read())
            { 
                try
                {
                    this.esiste = true;
                    this.tot_caricato = Convert.IsDBNull(dr["totcaricati"]) ? 0 : Convert.ToDecimal(dr["totcaricati"]);
                    this.tot_scaricati = Convert.IsDBNull(dr["totscaricati"]) ? 0 : Convert.ToDecimal(dr["totscaricati"]);
                    this.esistenza = Convert.IsDBNull(dr["disponibilita"]) ? 0 : Convert.ToDecimal(dr["disponibilita"]);
                    this.in_ordine = Convert.IsDBNull(dr["arrivo"]) ? 0 : Convert.ToDecimal(dr["arrivo"]);
                    // IMPEGNO_CLIENTE goes through ToInt16, so a value outside -32768..32767
                    // raises OverflowException.
                    this.impegnato = Convert.IsDBNull(dr["IMPEGNO_CLIENTE"]) ? 0 : Convert.ToInt16(dr["IMPEGNO_CLIENTE"]);
                    this.scorta_min = Convert.IsDBNull(dr["scorta_min"]) ? 0 : Convert.ToDecimal(dr["scorta_min"]);
                    this.scorta_max = Convert.IsDBNull(dr["scorta_max"]) ? 0 : Convert.ToDecimal(dr["scorta_max"]);
                    this.valore_carico = Convert.IsDBNull(dr["valcarico"]) ? 0 : Convert.ToDecimal(dr["valcarico"]);
                    this.valore_scarico = Convert.IsDBNull(dr["valscarico"]) ? 0 : Convert.ToDecimal(dr["valscarico"]);
                    this.prezzo_vendita = Convert.IsDBNull(dr["prezzo"]) ? 0 : Convert.ToDouble(dr["prezzo"]);
                    this.costo_ultimo = Convert.IsDBNull(dr["costoultimo"]) ? 0 : Convert.ToDouble(dr["costoultimo"]);
                    // A missing load date becomes the text "non presente". Otherwise the date is
                    // formatted day, month, year with two-digit day and month, and the / in the
                    // pattern becomes the current culture's date separator.
                    this.data_ultimo_carico = Convert.IsDBNull(dr["datacarico"]) ? "non presente" : Convert.ToDateTime(dr["datacarico"]).ToString("dd/MM/yyyy");
                }
                catch(Exception ex)
                {
                   
                    throw ex;
                }
            }

            dr.Close();
            conn.Dispose();
        }

        /// <summary>
        /// Loads the full article for a code, barcode or EAN, from the master database when
        /// obj_magazzino is null and from that store's database otherwise. An empty code does
        /// nothing.
        /// </summary>
        public void getArticolo(string strCod)
        {
            if (!strCod.Equals(""))
            {
                MySqlConnection conn = null;
                DataTable dt = new DataTable();
                string strSql = "";
                try
                {
                    if (obj_magazzino == null) conn = new VellevikPcConnection.Connessione().connect_master(ip_server); else
                    {
                        // A second connection to the same store is kept in connessione_magazzino,
                        // with a command in command_magazzino; both outlive this method, since the
                        // finally block closes only conn.
                        conn  = new VellevikPcConnection.Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                        connessione_magazzino = new VellevikPcConnection.Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                        command_magazzino = connessione_magazzino.CreateCommand();
                    }

                    //LEGGE PER CODICE
                    strSql = "select * from articolo where Codice like @cod";
                    MySqlCommand cmd = new MySqlCommand(strSql, conn);
                    cmd.Parameters.AddWithValue("@cod", strCod);
                    // The lookup tries the exact code, then CodiceBarre, then an EAN in
                    // ean_articoli. Each step runs only if the previous reader had no rows, and
                    // each reader is closed before the next command.
                    MySqlDataReader dr = cmd.ExecuteReader();

                    //LEGGE PER CODICE A BARRE
                    if (!dr.HasRows)
                    {
                        dr.Close();
                        strSql = "select * from articolo where CodiceBarre like @cod";
                        cmd = new MySqlCommand(strSql, conn);
                        cmd.Parameters.AddWithValue("@cod", strCod);
                        dr = cmd.ExecuteReader();
                        if (!dr.HasRows)
                        {
                            dr.Close();
                            // Unlike the two LIKE steps, the EAN must equal the input exactly.
                            strSql = "select * from articolo as a join ean_articoli as e on a.codice=e.codice where e.ean=@cod";
                            cmd = new MySqlCommand(strSql, conn);
                            cmd.Parameters.AddWithValue("@cod", strCod);
                            dr = cmd.ExecuteReader();
                        }
                    }

                    //ASSEGNA VALORI A OGGETTO ARTICOLO
                    if (dr.HasRows)                    {
                        // Only the first row is read, so if several articles share a code or
                        // barcode, which one is loaded depends on the row order MySQL returns.
                        dr.Read();
                        this.esiste = true;
                        try
                        {
                            // Uses the same NULL fallbacks as getArticoloPV, over a wider set of
                            // columns.
                            this.codice = Convert.IsDBNull(dr["codice"]) ? "" : Convert.ToString(dr["codice"]);
                            this.descrizione = Convert.IsDBNull(dr["Descrizione"]) ? "" : Convert.ToString(dr["Descrizione"]);
                            this.codice_barre = Convert.IsDBNull(dr["CodiceBarre"]) ? "" : Convert.ToString(dr["CodiceBarre"]);
                            this.descrizione_etichetta = Convert.IsDBNull(dr["etichetta_scontrino"]) ? "" : Convert.ToString(dr["etichetta_scontrino"]);
                            this.gruppo = Convert.IsDBNull(dr["famiglia"]) ? "" : Convert.ToString(dr["famiglia"]);
                            this.sottogruppo = Convert.IsDBNull(dr["categoria"]) ? "" : Convert.ToString(dr["categoria"]);
                            this.idgruppo = Convert.IsDBNull(dr["idgruppo"]) ? "" : Convert.ToString(dr["idgruppo"]);
                            this.idsottogruppo = Convert.IsDBNull(dr["idsottogruppo"]) ? "" : Convert.ToString(dr["idsottogruppo"]);
                            this.marca = Convert.IsDBNull(dr["marca"]) ? "" : Convert.ToString(dr["marca"]);
                            this.iva_vendita = Convert.IsDBNull(dr["iva"]) ? "0" : Convert.ToString(dr["iva"]);
                            this.iva_acquisto = Convert.IsDBNull(dr["iva_acquisto"]) ? "0" : Convert.ToString(dr["iva_acquisto"]);
                            this.um = Convert.IsDBNull(dr["um"]) ? "" : Convert.ToString(dr["um"]);
                            this.link = Convert.IsDBNull(dr["link"]) ? "" : Convert.ToString(dr["link"]);
                            this.note = Convert.IsDBNull(dr["note"]) ? "" : Convert.ToString(dr["note"]);
                            this.codice_fatturazione = Convert.IsDBNull(dr["codice_fatturazione"]) ? "" : Convert.ToString(dr["codice_fatturazione"]);
                            // As in getArticoloPV, these columns are cast directly, so a NULL
                            // throws InvalidCastException.
                            this.GaranziaEU = (string)dr["garanziae"];
                            this.GaranziaITA = (string)dr["garanziai"];
                            this.vendita = (string)dr["vendita"];
                            this.scontrino = (string)dr["scontrino"];
                            this.visibile = (int)dr["visibile"];
                            this.jit = (string)dr["jit"];
                            this.blocca_cambio_prezzo_daListino = (string)dr["blocca_cambio_prezzo"];
                            this.tipoPaystore = Convert.IsDBNull(dr["paystore"]) ? 0 : Convert.ToInt32(dr["paystore"]);
                            this.web = Convert.IsDBNull(dr["web"]) ? 0 : Convert.ToInt32(dr["web"]);
                            this.prezzo_vendita = Convert.IsDBNull(dr["prezzo"]) ? 0 : Convert.ToDouble(dr["prezzo"]);
                            this.costo_ultimo = Convert.IsDBNull(dr["costoultimo"]) ? 0 : Convert.ToDouble(dr["costoultimo"]);
                            // Gives an empty string when there is no load date, unlike the "non
                            // presente" text set in NEW_dammi_datimagazzino_articolo.
                            this.data_ultimo_carico = Convert.IsDBNull(dr["datacarico"]) ? "" : Convert.ToDateTime(dr["datacarico"]).ToString("dd/MM/yyyy");

                            // target has no NULL check, and Convert.ToBoolean throws
                            // InvalidCastException on DBNull.
                            this.target = Convert.ToBoolean(dr["target"]);

                            this.visibileWeb = Convert.IsDBNull(dr["visibile_web"]) ? 0 : Convert.ToInt32(dr["visibile_web"]);
                            this.esportaWeb = Convert.IsDBNull(dr["esporta_web"]) ? 0 : Convert.ToInt32(dr["esporta_web"]);
                            this.imgPrincipale = Convert.IsDBNull(dr["foto_principale"]) ? "" : Convert.ToString(dr["foto_principale"]);
                            this.id_online_imgPrincipale = Convert.IsDBNull(dr["serial"]) ? 0 : Convert.ToInt32(dr["serial"]);
                            this.prezzoWeb = Convert.IsDBNull(dr["prezzo_web"]) ? 0 : Convert.ToDouble(dr["prezzo_web"]);
                            this.descrizioneWeb = Convert.IsDBNull(dr["descrizione_web"]) ? "" : Convert.ToString(dr["descrizione_web"]);

                            this.imei = Convert.IsDBNull(dr["imei"]) ? false : Convert.ToBoolean(dr["imei"]);
                            this.sim = Convert.IsDBNull(dr["sim"]) ? false : Convert.ToBoolean(dr["sim"]);
                            this.check_dispo = Convert.IsDBNull(dr["check_dispo"]) ? false : Convert.ToBoolean(dr["check_dispo"]);
                            this.prezzo_obblig = Convert.IsDBNull(dr["prezzo_obblig"]) ? 0 : Convert.ToInt32(dr["prezzo_obblig"]);
                            this.artServizio = Convert.IsDBNull(dr["artservizio"]) ? 0 : Convert.ToInt32(dr["artservizio"]);
                            this.fatt_ds = Convert.IsDBNull(dr["fatturads"]) ? 0 : Convert.ToInt32(dr["fatturads"]);
                            this.clientepda = Convert.IsDBNull(dr["clientepda"]) ? 0 : Convert.ToInt32(dr["clientepda"]);

                            this.id_Salvadanaio1 = Convert.IsDBNull(dr["salvadanaio"]) ? 0 : Convert.ToInt32(dr["salvadanaio"]);
                            this.id_Salvadanaio2 = Convert.IsDBNull(dr["salvadanaio2"]) ? 0 : Convert.ToInt32(dr["salvadanaio2"]);

                            // numtelefono must fit in Int32; a larger value raises
                            // OverflowException.
                            this.telefono = Convert.IsDBNull(dr["numtelefono"]) ? 0 : Convert.ToInt32(dr["numtelefono"]);

                            this.consenti_cambio_prezzo_vendita = Convert.IsDBNull(dr["consentiCambioPrezzoVendita"]) ? 0 : Convert.ToInt32(dr["consentiCambioPrezzoVendita"]);
                            this.blocca_cambio_prezzo_vendita = Convert.IsDBNull(dr["blocca_prezzo_vendita"]) ? 0 : Convert.ToInt32(dr["blocca_prezzo_vendita"]);
                            this.escludi_da_vendita = Convert.IsDBNull(dr["escludi_da_vendita"]) ? 0 : Convert.ToInt32(dr["escludi_da_vendita"]);

                            this.street_price = Convert.IsDBNull(dr["street_price"]) ? 0 : Convert.ToDouble(dr["street_price"]);

                            this.formula1 = Convert.IsDBNull(dr["formula"]) ? "" : Convert.ToString(dr["formula"]);
                            this.formula2 = Convert.IsDBNull(dr["formula2"]) ? "" : Convert.ToString(dr["formula2"]);

                            this.valesempre_salv1 = Convert.IsDBNull(dr["valesempre_salv1"]) ? 0 : Convert.ToInt32(dr["valesempre_salv1"]);
                            this.valesempre_salv2 = Convert.IsDBNull(dr["valesempre_salv2"]) ? 0 : Convert.ToInt32(dr["valesempre_salv2"]);

                            this.giftCard = Convert.IsDBNull(dr["gift_Card"]) ? 0 : Convert.ToInt32(dr["gift_Card"]);
                        }
                        catch (Exception)
                        {
                            // Rethrows unchanged, so the outer handler logs the message and passes
                            // the exception on.
                            throw;
                        }
                    }
                    else
                    {
                        // As in getArticoloPV, every other field keeps its prior value.
                        this.esiste = false;
                    }
                    dr.Close();


                    if (obj_magazzino == null)
                    {
                        // If nothing matched, this.codice still holds whatever it held before the
                        // call, and the EAN and set lookups use that value.
                        getean_articolo(this.codice);
                        //RITORNA INSIEMI ASSOCIATI AD ARTICOLO
                        strSql = "select i.id,i.titolo from insiemi as i join insiemi_articoli as ia on i.id=ia.id_insieme where ia.codart=@cod";
                        MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                        da.SelectCommand.Parameters.AddWithValue("@cod", this.codice);
                        // Same query and append behaviour as getInsiemiArticolo, run on the
                        // already open master connection.
                        da.Fill(this.elenco_insiemi);
                    }


                    if (obj_magazzino != null)
                    {
                        // getData_ultimo_inventario must run first so that
                        // data_ultimo_inventario_estesa is current when it is formatted for the
                        // next call.
                        getData_ultimo_inventario(this.codice);

                        // The baseline is passed as a 14-character yyyyMMddHHmmss string; for
                        // example, 14:30:05 on day 7 of month 3 becomes the four-digit year
                        // followed by 0307143005.
                        getDati_MagazzinoArticolo_raffeo(this.codice, this.data_ultimo_inventario_estesa.ToString("yyyyMMddHHmmss"));
                    }



                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    throw e;
                }
                finally
                {
                    conn?.Close();
                }
            }
        }

        /// <summary>
        /// Deletes every ean_Articoli row with the given ean from the master database, then passes
        /// the same SQL text to DB_Utility.scriviSqlInLocale. A null ean becomes an empty string,
        /// which matches rows whose ean is empty.
        /// </summary>
        public void elimina_ean(string ean)
        {
             MySqlConnection conn = new VellevikPcConnection.Connessione().connect_master(ip_server);
             try
             {
                 MySqlCommand commandCancella = conn.CreateCommand();
                 // The value is escaped with MySqlHelper.EscapeString and written into the
                 // statement as a literal, so the SQL text is complete on its own when it is
                 // passed on below.
                 string strSql = "delete from ean_Articoli where ean='" + MySqlHelper.EscapeString(ean ?? "") + "'";
                 commandCancella.CommandText = strSql;
                 commandCancella.ExecuteNonQuery();

                 DB_Utility db_u = new DB_Utility(ip_server,elenco_negozi_tutti);
                 // Reached only after the master delete returned without throwing.
                 db_u.scriviSqlInLocale(strSql);
            

             }
             catch (Exception e)
             {
                 throw e;
             }

            // The connection is closed here only when no exception was thrown.
            conn.Close();
        }
    }
}
