/*
 * Reads, checks, deletes and adjusts stock for outgoing-movement documents kept in the carscar
 * table and their dettagli_carscar lines. It works against a master database and a per-store shop
 * database, chosen through db_magazzino or a store code. Most methods open their own connection,
 * run one parameterized query and return a DataTable, logging errors and returning whatever was
 * filled. The write paths change the magazzino table of the shop database inside a transaction and
 * pass each statement to DB_Utility.scriviInSql, either after their own commit or under a master
 * transaction the caller commits. Callers set id, id_centro, cod_magazzino, db_magazzino and the
 * update flags before calling the loading, deleting or stock methods.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data;
using System.Globalization;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Holds one document's header fields, its current lines in dettagli, and the settings that
    /// decide which databases and stock columns the write methods touch.
    /// </summary>
    public class documento_scarico
    {

        //definizione variabili
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Server address given to every Connessione and DB_Utility call, for the master database
        /// and for the shop databases alike.
        /// </summary>
        String ip_server = "";

        /// <summary>
        /// Narrows the deletes in cancellaDocumento and cancellaDett to one centre's rows, in
        /// addition to the document id.
        /// </summary>
        public int id_centro = 0;
        /// <summary>
        /// Store code copied onto the detail loaders and, when bAggiornaTutti is false, passed to
        /// scriviInSql with each forwarded stock statement.
        /// </summary>
        public string cod_magazzino = "";

        /// <summary>
        /// Key of the carscar row. caricaDocumento, cancellaDocumento and cancellaDett all select
        /// by it, so it must be set before they run.
        /// </summary>
        public Int64 id = 0;
        public String tipo = "";
        public String numero = "";
        /// <summary>
        /// Document date as text, with two-digit day and month and a four-digit year as
        /// caricaDocumento writes it, or empty when the column is null.
        /// </summary>
        public String data = "";

        public String piva = "";
        public String cf = "";
        public String magazzino = "";
        public String note = "";

        /// <summary>
        /// The three totals come from the TotLordo, Totnetto and totiva columns, and a null column
        /// is read as 0.
        /// </summary>
        public Double TotLordo = 0;
        public Double TotNetto = 0;
        public Double iva = 0;

        public DataRow dtr_tipoMov = null;
        /// <summary>
        /// Kept as text, unlike sconto_valore, so an empty string stands for a null scontoP column.
        /// </summary>
        public String sconto_percentuale = "";
        public Double sconto_valore = 0;

        public string codice_pagamento="";
        public Double spese_trasporto = 0;
        public String causale_trasporto = "";
        public String vettore = "";
        public String aspetto_beni = "";
        /// <summary>
        /// Transport start with its time of day, in the form dd/MM/yyyy HH:mm:ss, or empty when the
        /// column is null.
        /// </summary>
        public String data_iniziotrasporto = "";
        public String colli = "";
        public String peso = "";
        public String porto = "";

        public bool bOperazioniMaga = true;
        /// <summary>
        /// aggiornaScaricati and aggiornaDispo pick which magazzino columns the stock methods
        /// change. With both set, TotScaricati and Disponibilita change together. With one set,
        /// only its column changes. With neither set, the loops build no statement.
        /// </summary>
        public bool aggiornaScaricati = false;
        public bool aggiornaDispo = false;
        /// <summary>
        /// Name of the shop database that cancellaDocumento, operazioniMagazzino and the list
        /// overload of ripristinaMagazzino connect to.
        /// </summary>
        public string db_magazzino = "";

        /// <summary>
        /// Current lines of the document. caricaDocumento fills it, and operazioniMagazzino applies
        /// it to stock after reversing the original lines.
        /// </summary>
        public List<dettagli_doc_scar> dettagli = new List<dettagli_doc_scar>();
        /// <summary>
        /// Chooses the scriviInSql overload for forwarded statements: false passes cod_magazzino
        /// with each statement, true uses the one-argument form.
        /// </summary>
        public bool bAggiornaTutti = false;
        /// <summary>
        /// Its ip_remoto goes to scriviInSql in cancellaDocumento, cancellaDett and the transaction
        /// overload of ripristinaMagazzino, so it must be non-null before those run.
        /// </summary>
        public daticentri obj_magazzino = null;
        /// <summary>
        /// Stores only the server and the store lists. obj_magazzino stays null here, so it has to
        /// be assigned before any path that reads ip_remoto.
        /// </summary>
        public documento_scarico(String ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi_tutti = elenco_tutti_negozi;
            elenco_negozi = elenco_negozi_attivi;

        }

        /// <summary>
        /// Also stores obj_magazzino, whose ip_remoto the transaction-based delete and restore
        /// paths pass on.
        /// </summary>
        public documento_scarico(String ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi, daticentri magazzino)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
            obj_magazzino = magazzino;
        }

        /// <summary>
        /// Resets the header, totals, discount, transport fields and db_magazzino, and gives
        /// dettagli a new empty list, so any outside reference to the old list keeps its items.
        /// id_centro, cod_magazzino, dtr_tipoMov, obj_magazzino and the update flags keep their
        /// values.
        /// </summary>
        public void svuota()
        {
            id = 0;
            tipo = "";
            numero = "";
            data = "";

            piva = "";
            cf = "";
            magazzino = "";
            note = "";

            TotLordo = 0;
            TotNetto = 0;
            iva = 0;
            sconto_percentuale = "";
            sconto_valore = 0;
            db_magazzino = "";

            codice_pagamento = "";
            spese_trasporto = 0;
            causale_trasporto = "";
            vettore = "";
            aspetto_beni = "";
            data_iniziotrasporto = "";
            colli = "";
            peso = "";
            porto = "";

            dettagli = new List<dettagli_doc_scar>();
            bAggiornaTutti = false;
        }

        /// <summary>
        /// Loads the header of the carscar row whose id equals this.id, then its lines. Only the
        /// first row is read. When no row matches, every field keeps its earlier value, so svuota
        /// is needed first if stale data matters. Errors are logged and rethrown.
        /// </summary>
        public void caricaDocumento()
        {
            MySqlConnection conn = null;
            MySqlDataReader rdr;
            DataTable dt = new DataTable();
            String cmd_text = "";
                
            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                // id is an Int64, so the text becomes its decimal digits; id 42 gives where id=42.
                cmd_text = "Select * from carscar where id=" + this.id;

                MySqlCommand cmd = new MySqlCommand(cmd_text, conn);
                rdr = cmd.ExecuteReader();
                // HasRows is checked first, so Read is only called when a row exists.
                if (rdr.HasRows == true)
                {
                    rdr.Read();
                    // Every text column becomes an empty string on null and every numeric column
                    // becomes 0, so after loading no string field is null.
                    this.tipo = (Convert.IsDBNull(rdr["documento"])) ? "" : Convert.ToString(rdr["documento"].ToString());
                    this.numero = (Convert.IsDBNull(rdr["numerodoc"])) ? "" : Convert.ToString(rdr["numerodoc"].ToString());
                    this.data = (Convert.IsDBNull(rdr["datadoc"])) ? "" : Convert.ToDateTime(rdr["datadoc"]).ToString("dd/MM/yyyy");

                    this.piva = (Convert.IsDBNull(rdr["pi"])) ? "" : Convert.ToString(rdr["pi"].ToString());
                    this.cf = (Convert.IsDBNull(rdr["cf"])) ? "" : Convert.ToString(rdr["cf"].ToString());
                    this.magazzino = (Convert.IsDBNull(rdr["magazzino"])) ? "" : Convert.ToString(rdr["magazzino"].ToString());
                    this.note = (Convert.IsDBNull(rdr["note"])) ? "" : Convert.ToString(rdr["note"].ToString());

                    this.TotLordo = (Convert.IsDBNull(rdr["TotLordo"])) ? 0 : Convert.ToDouble(rdr["TotLordo"]);
                    // The column is spelled Totnetto here, while the field is TotNetto.
                    this.TotNetto = (Convert.IsDBNull(rdr["Totnetto"])) ? 0 : Convert.ToDouble(rdr["Totnetto"]);
                    this.iva = (Convert.IsDBNull(rdr["totiva"])) ? 0 : Convert.ToDouble(rdr["totiva"]);

                    this.sconto_percentuale = (Convert.IsDBNull(rdr["scontoP"])) ? "" : Convert.ToString(rdr["scontoP"].ToString());
                    this.sconto_valore = (Convert.IsDBNull(rdr["scontoV"])) ? 0 : Convert.ToDouble(rdr["scontoV"]);

                    this.codice_pagamento = (Convert.IsDBNull(rdr["codice_pagamento"])) ? "" : Convert.ToString(rdr["codice_pagamento"].ToString());
                    this.spese_trasporto = (Convert.IsDBNull(rdr["spese_trasporto"])) ? 0 : Convert.ToDouble(rdr["spese_trasporto"]);
                    this.causale_trasporto = (Convert.IsDBNull(rdr["causale_trasporto"])) ? "" : Convert.ToString(rdr["causale_trasporto"].ToString());
                    this.vettore = (Convert.IsDBNull(rdr["vettore"])) ? "" : Convert.ToString(rdr["vettore"].ToString());
                    this.aspetto_beni = (Convert.IsDBNull(rdr["aspetto_beni"])) ? "" : Convert.ToString(rdr["aspetto_beni"].ToString());
                    this.data_iniziotrasporto = (Convert.IsDBNull(rdr["data_iniziotrasporto"])) ? "" : Convert.ToDateTime(rdr["data_iniziotrasporto"]).ToString("dd/MM/yyyy HH:mm:ss");
                    this.colli = (Convert.IsDBNull(rdr["colli"])) ? "" : Convert.ToString(rdr["colli"].ToString());
                    this.peso = (Convert.IsDBNull(rdr["peso"])) ? "" : Convert.ToString(rdr["peso"].ToString());
                    this.porto = (Convert.IsDBNull(rdr["porto"])) ? "" : Convert.ToString(rdr["porto"].ToString());

                    // Lines come from a dettagli_doc_scar built with the same server and store
                    // list, keyed on this.id and using cod_magazzino. Both must be set before this
                    // point, and the result replaces dettagli.
                    dettagli_doc_scar dett = new dettagli_doc_scar(this.ip_server, this.elenco_negozi);
                    dett.idDocumento = this.id;
                    dett.cod_magazzino = this.cod_magazzino;
                    this.dettagli = dett.getListDettDoc();


                    rdr.Close();
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }


        /// <summary>
        /// Returns the whole carscar row for the given id as a table, with zero rows if none
        /// matches. Unlike the lookups below, a failure is logged and then rethrown.
        /// </summary>
        public DataTable caricaDTDocumento(string strIdDoc)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select * from carscar where id=@id";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@id", strIdDoc);
                // An invariant locale keeps sorting, filtering and searching on the table
                // independent of the machine's regional settings.
                dt.Locale = CultureInfo.InvariantCulture;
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
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Lists each company and business-name pair once among centres marked aperto='SI', sorted
        /// by business name. On error it logs and returns the table as filled, so an empty result
        /// means either no data or a failed query.
        /// </summary>
        public DataTable caricaDtAziende()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select distinct azienda,ragionesociale from daticentri where aperto='SI' order by ragionesociale";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Finds clients whose code equals strCod or whose business name contains it. A value like
        /// 100 matches code 100 and any name containing 100. An empty strCod makes the pattern %%
        /// and matches every client with a non-null name.
        /// </summary>
        public DataTable getClienteByCodice(string strCod)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select codice,ragioneSociale,pi,cf,distributore from anagrafica where (codice=@cod or ragioneSociale like concat('%', @cod, '%')) and tipo='CLIENTE'";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@cod", strCod);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Looks up centres by exact NomeCentro and returns code, name, company and business name.
        /// More than one row comes back if a name repeats.
        /// </summary>
        public DataTable getMagazzinoAziendaByNome(string strMag)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select numcodice,NomeCentro,azienda,ragionesociale from daticentri where NomeCentro=@mag";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@mag", strMag);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Searches articles in one store's own database. dammi_dati_centro resolves strCodMag to a
        /// row whose nomedb names that database, and code-or-description matching then works as in
        /// getClienteByCodice. An unknown store makes Rows[0] throw, which is logged, and an empty
        /// table is returned.
        /// </summary>
        public DataTable getArticoloByCod(string strCod, string strCodMag)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                DB_Utility dbUt_mag = new DB_Utility(ip_server, elenco_negozi);
                DataTable dt_mag = dbUt_mag.dammi_dati_centro(strCodMag);

                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_shop(ip_server, dt_mag.Rows[0]["nomedb"].ToString());

                cmd_text = "Select codice,descrizione,costoultimo,iva,prezzo,iva_acquisto from articolo where Codice=@cod or descrizione like concat('%', @cod, '%')";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@cod", strCod);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns code and name of a company's centres marked attivo='SI', sorted by name. This
        /// filter reads attivo, while caricaDtAziende reads aperto.
        /// </summary>
        public DataTable getMagazziniAzienda(string strCodAz)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select numcodice,NomeCentro from daticentri where azienda=@az and attivo='SI' order by NomeCentro";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@az", strCodAz);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns every field definition in tabella_campi_articolo. getCampoByCod reads a single
        /// description from the same table.
        /// </summary>
        public DataTable getDtCampiArticolo()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select * from tabella_campi_articolo";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the lines of one document from dettagli_carscar, matched on codiceordine, with
        /// code, last cost, order discounts, quantity, VAT and price.
        /// </summary>
        public DataTable getDettDoc(string strIdDoc)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select dettagli_carscar.Codice,dettagli_carscar.costo_ultimo,dettagli_carscar.scontop_ordine,dettagli_carscar.scontov_ordine,dettagli_carscar.qta,dettagli_carscar.iva,dettagli_carscar.prezzo from dettagli_carscar where codiceordine=@idDoc";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@idDoc", strIdDoc);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the extra field values of one line, matched on document, article code and
        /// id_riga, each with its description. The inner join drops values whose codice_campo has
        /// no entry in tabella_campi_articolo. Parameters are bound by name, so the order they are
        /// added in does not matter.
        /// </summary>
        public DataTable getDettCampiDoc(string strIdDoc, string strIdR, string strIdCodA)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select dettagli_carscar_campi.*,tabella_campi_articolo.descrizione from dettagli_carscar_campi inner join tabella_campi_articolo on dettagli_carscar_campi.codice_campo=tabella_campi_articolo.codice where dettagli_carscar_campi.codiceordine=@idDoc and dettagli_carscar_campi.codice=@codice and dettagli_carscar_campi.id_riga=@idRiga";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@idDoc", strIdDoc);
                da.SelectCommand.Parameters.AddWithValue("@codice", strIdCodA);
                da.SelectCommand.Parameters.AddWithValue("@idRiga", strIdR);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Deletes the document header and puts its quantities back into stock. The original lines
        /// are read through dettagli_doc before the delete. The same delete then runs on the master
        /// and the shop connection and is passed to scriviInSql, and ripristinaMagazzino reverses
        /// each line. Any exception rolls both transactions back and is rethrown, so the method
        /// either returns true or throws. Lines in dettagli_carscar are removed by cancellaDett,
        /// not here.
        /// </summary>
        public bool cancellaDocumento()
        {
            DB_Utility dbUt_mag = new DB_Utility(ip_server, elenco_negozi);

            MySqlConnection conn = null;
            MySqlConnection conn_sql = null;
            string qry;
            int rifa;
            bool fEsito = false;
            MySqlTransaction trans = null;
            MySqlTransaction trans_magazzino = null;

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);
                // The two transactions are separate, one per connection, and are committed one
                // after the other below, master first.
                trans = conn.BeginTransaction();

                conn_sql = conn_obj.connect_shop(ip_server, db_magazzino);
                trans_magazzino = conn_sql.BeginTransaction();

                // dettagli_doc is also given idcentro and obj_magazzino, unlike the
                // dettagli_doc_scar loader used in caricaDocumento.
                dettagli_doc dett = new dettagli_doc(elenco_negozi, ip_server);
                dett.ip_server=ip_server;                
                dett.idDocumento = this.id;
                dett.idcentro = this.id_centro;
                dett.obj_magazzino=obj_magazzino;

                List<dettagli_doc> dettDoc = new List<dettagli_doc>();
                dett.cod_magazzino = this.cod_magazzino;
                dettDoc = dett.getListDettDoc();
              
                // Both id and id_centro must match. A wrong id_centro deletes nothing and leaves
                // rifa at 0, while the steps after it still run.
                qry = "delete from carscar where id=" + this.id.ToString()+" and idcentro="+id_centro.ToString();
                MySqlCommand cmd_= new MySqlCommand(qry, conn);
                rifa = cmd_.ExecuteNonQuery();

                // The same text runs on the shop connection, so that database holds its own
                // carscar table with id and idcentro columns.
                MySqlCommand cmd_mag = new MySqlCommand(qry, conn_sql);
                cmd_mag.ExecuteNonQuery();
                
                // The delete text goes to scriviInSql with the master transaction and
                // obj_magazzino.ip_remoto, so obj_magazzino must be non-null here.
                dbUt_mag.scriviInSql(qry, trans,obj_magazzino.ip_remoto);

                // Restoring runs before either commit. It uses the shop transaction's connection
                // for the updates and the master transaction for forwarding.
                this.ripristinaMagazzino(dettDoc, trans_magazzino, trans);
                trans.Commit();
                trans_magazzino.Commit();

                cmd_.Dispose();
                cmd_mag.Dispose();
                fEsito = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                trans.Rollback();
                trans_magazzino.Rollback();
                conn.Close();
                conn_sql.Close();
                throw e;
            }
            finally
            {
                conn.Close();
                conn_sql.Close();
            }
            return fEsito;
        }

        /// <summary>
        /// Reverses the lines of a deleted document. For each line with a non-empty article code it
        /// lowers TotScaricati and raises Disponibilita and Esistenza by QTA. For example, QTA 4
        /// takes TotScaricati from 10 to 6, Disponibilita from 2 to 6 and Esistenza from 5 to 9.
        /// Each statement is passed to scriviInSql under the master transaction. It neither commits
        /// nor closes; the caller owns both transactions.
        /// </summary>
        public void ripristinaMagazzino(List<dettagli_doc> listDettOrig, MySqlTransaction MyTran_magazzino, MySqlTransaction MyTran_principale)
        {
            DB_Utility dbUt = new DB_Utility(ip_server, elenco_negozi);
            String qry = "";
            int rifa = 0;
            bool fEsito = false;
            MySqlConnection conn = null;

            try
            {
                // Commands run on the connection behind the shop transaction, so the caller must
                // keep it open until it commits.
                conn = MyTran_magazzino.Connection;
                MySqlCommand MyCom = new MySqlCommand();
                MyCom.Connection = conn;

                try
                {
                    foreach (dettagli_doc dett in listDettOrig)
                    {
                        // Lines with an empty article code are skipped, so they change no stock
                        // and forward nothing.
                        if (!dett.cod_articolo.Equals(""))
                        {
                            // The article code is escaped with MySqlHelper.EscapeString before it
                            // is placed between quotes.
                            qry = "update magazzino set TotScaricati=TotScaricati-" + dett.QTA.ToString() + ",Disponibilita=Disponibilita+" + dett.QTA.ToString() + ",Esistenza=Esistenza+" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();
                            // Each update is passed on right after it runs locally, under the
                            // master transaction and with obj_magazzino.ip_remoto.
                            dbUt.scriviInSql(qry, MyTran_principale, obj_magazzino.ip_remoto);
                        }
                    }
                   
                }
                catch (Exception e)
                {
                    throw e;
                }

                MyCom.Dispose();
                fEsito = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Finds the centre of a document by joining carscar.magazzino to daticentri.nomecentro. It
        /// adds Nomedb, the shop database name, to the fields getMagazzinoAziendaByNome returns.
        /// </summary>
        public DataTable getMagazzinoByIdDoc(string strIdDoc)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select numcodice,NomeCentro,azienda,ragionesociale,Nomedb from daticentri inner join carscar on carscar.magazzino=daticentri.nomecentro where id=@idDoc";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@idDoc", strIdDoc);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the description of one field code, or an empty string when no row matches or the
        /// query fails.
        /// </summary>
        public string getCampoByCod(string strCodCampo)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";
            string strRes="";
            
            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select descrizione from tabella_campi_articolo where codice=@codCampo";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@codCampo", strCodCampo);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

                if (dt.Rows.Count > 0)
                {
                    strRes = dt.Rows[0]["descrizione"].ToString();
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return strRes;
        }

        /// <summary>
        /// Returns the Nomedb of a centre code, the same kind of name connect_shop receives. It
        /// returns an empty string when no row matches or the query fails.
        /// </summary>
        public string getDBMagazzinoByCod(string strCodMag)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";
            string strRes = "";

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                cmd_text = "Select Nomedb from daticentri where numcodice=@codMag";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@codMag", strCodMag);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

                if (dt.Rows.Count > 0)
                {
                    strRes = dt.Rows[0]["Nomedb"].ToString();
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return strRes;
        }

        /// <summary>
        /// Moves stock from a document's old lines to its current ones in the shop database. Every
        /// line of listDettOrig is reversed, then every line of dettagli is applied, all in one
        /// transaction. With both flags set, old QTA 3 and new QTA 5 leave TotScaricati up by 2 and
        /// Disponibilita down by 2. Any failure rolls back, is logged and rethrown, and nothing is
        /// forwarded.
        /// </summary>
        public void operazioniMagazzino(List<dettagli_doc_scar> listDettOrig)
        {
            MySqlConnection conn = null;
            String qry = "";
            int rifa = 0;
            bool fEsito = false;
            List<string> elenco_qry = new List<string>();

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_shop(ip_server, db_magazzino);

                MySqlTransaction MyTran = conn.BeginTransaction();
                MySqlCommand MyCom = new MySqlCommand();
                MyCom.Connection = conn;

                try
                {
                    foreach (dettagli_doc_scar dett in listDettOrig)
                    {
                        // The flags are tested for each line, but they do not change during the
                        // loop, so every line gets the same column choice.
                        if (aggiornaScaricati && aggiornaDispo)
                        {
                            // Reversal: TotScaricati falls and Disponibilita rises by QTA, undoing
                            // what the loop over dettagli below applies.
                            qry = "update magazzino set TotScaricati=TotScaricati-" + dett.QTA.ToString() + ",Disponibilita=Disponibilita+" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();

                        }
                        else if (aggiornaScaricati)
                        {
                            qry = "update magazzino set TotScaricati=TotScaricati-" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();
                        }
                        else if (aggiornaDispo)
                        {
                            qry = "update magazzino set Disponibilita=Disponibilita+" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();
                        }
                        // qry keeps its value across iterations, but whenever a flag is set each
                        // branch overwrites it, so each line adds exactly one statement.
                        if (!qry.Equals("")) elenco_qry.Add(qry);
                    }

                    // Current lines are applied with the opposite signs to the reversal above. An
                    // article present only in dettagli is fully applied, and one only in
                    // listDettOrig is fully reversed.
                    foreach (dettagli_doc_scar dett in this.dettagli)
                    {
                        if (aggiornaScaricati && aggiornaDispo)
                        {
                            qry = "update magazzino set TotScaricati=TotScaricati+" + dett.QTA.ToString() + ",Disponibilita=Disponibilita-" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();

                        }
                        else if (aggiornaScaricati)
                        {
                            qry = "update magazzino set TotScaricati=TotScaricati+" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();
                        }
                        else if (aggiornaDispo)
                        {
                            qry = "update magazzino set Disponibilita=Disponibilita-" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();
                        }
                        if (!qry.Equals("")) elenco_qry.Add(qry);
                    }


                    // The commit follows both loops, so a failure on any line leaves stock in the
                    // shop database as it was.
                    MyTran.Commit();
                }
                catch (Exception e)
                {
                    MyTran.Rollback();
                    throw e;
                }

                MyCom.Dispose();
                fEsito = true;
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

            // Statements are passed on only after the local commit succeeded, one for each line
            // updated. None is built when both lists are empty or no flag is set, and then nothing
            // is sent.
            if (fEsito)
            {
                if (!bAggiornaTutti)
                {
                    // A new DB_Utility is built for each statement, and the statements are sent in
                    // the order they ran locally.
                    foreach (string q in elenco_qry) new DB_Utility(ip_server, elenco_negozi).scriviInSql(q, cod_magazzino);
                }
                else
                {
                    foreach (string q in elenco_qry) new DB_Utility(ip_server, elenco_negozi).scriviInSql(q);
                }
            }
        }

        /// <summary>
        /// Does only the reversal, as the first loop of operazioniMagazzino does, with the same
        /// flags and the same forwarding. Unlike the transaction overload, it leaves Esistenza
        /// alone, does not skip lines with an empty article code, and opens and commits its own
        /// transaction on db_magazzino.
        /// </summary>
        public void ripristinaMagazzino(List<dettagli_doc_scar> listDettOrig)
        {
            MySqlConnection conn = null;
            String qry = "";
            int rifa = 0;
            bool fEsito = false;
            List<string> elenco_qry = new List<string>();

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_shop(ip_server, db_magazzino);

                MySqlTransaction MyTran = conn.BeginTransaction();
                MySqlCommand MyCom = new MySqlCommand();
                MyCom.Connection = conn;

                try
                {
                    foreach (dettagli_doc_scar dett in listDettOrig)
                    {
                        if (aggiornaScaricati && aggiornaDispo)
                        {
                            qry = "update magazzino set TotScaricati=TotScaricati-" + dett.QTA.ToString() + ",Disponibilita=Disponibilita+" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();

                        }
                        else if (aggiornaScaricati)
                        {
                            qry = "update magazzino set TotScaricati=TotScaricati-" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();
                        }
                        else if (aggiornaDispo)
                        {
                            qry = "update magazzino set Disponibilita=Disponibilita+" + dett.QTA.ToString() + " where Codice='" + MySqlHelper.EscapeString(dett.cod_articolo) + "'";
                            MyCom.CommandText = qry;
                            rifa = MyCom.ExecuteNonQuery();
                        }
                        if (!qry.Equals("")) elenco_qry.Add(qry);
                    }

                    // The commit comes before forwarding, so statements from a rolled-back run are
                    // never sent.
                    MyTran.Commit();
                }
                catch (Exception e)
                {
                    MyTran.Rollback();
                    throw e;
                }

                MyCom.Dispose();
                fEsito = true;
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

            // As in operazioniMagazzino, forwarding follows the local commit and sends every
            // statement built.
            if (fEsito)
            {
                if (!bAggiornaTutti)
                {
                    foreach (string q in elenco_qry) new DB_Utility(ip_server, elenco_negozi).scriviInSql(q, cod_magazzino);
                }
                else
                {
                    foreach (string q in elenco_qry) new DB_Utility(ip_server, elenco_negozi).scriviInSql(q);
                }
            }
        }

        /// <summary>
        /// Deletes all lines whose CodiceOrdine and idcentro match this document, on the connection
        /// of the shop transaction. It then passes the same statement to scriviInSql under the
        /// master transaction, which needs obj_magazzino set. It neither commits nor closes, so the
        /// caller commits or rolls back both transactions afterwards.
        /// </summary>
        public void cancellaDett(MySqlTransaction trans, MySqlTransaction trans_magazzino)
        {
            DB_Utility DbUtil = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection conn = null;
            MySqlConnection conn_magaz = null;
            String qry = "";
            int rifa = 0;
            bool fEsito = false;
            try
            {

                conn_magaz = trans_magazzino.Connection;

                qry = "delete from dettagli_carscar where CodiceOrdine=" + this.id.ToString()+" and idcentro="+this.id_centro.ToString();
                MySqlCommand cmd = new MySqlCommand(qry, conn_magaz);
                cmd.ExecuteNonQuery(); 
                
                conn = trans.Connection;
                DbUtil.scriviInSql(qry, trans,obj_magazzino.ip_remoto);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Reports whether carscar already holds a document with the same type and number, dated in
        /// the same year as data, and with the same piva or the same cf. A document that is already
        /// stored finds its own row and gives true. An empty piva or cf matches stored rows with
        /// the same empty value. Failures are logged and give false.
        /// </summary>
        public bool controllaDocEsistente()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String cmd_text = "";

            bool fEsito = false;

            try
            {
                Connessione conn_obj = new Connessione();
                conn = conn_obj.connect_master(ip_server);

                // year(datadoc) compares only the year, so the same number in a different year
                // does not count as a duplicate.
                cmd_text = "Select id from carscar where Documento=@tipo and numerodoc=@numero and year(datadoc)=@anno and (pi=@piva or cf=@cf)";

                MySqlDataAdapter da = new MySqlDataAdapter(cmd_text, conn);
                da.SelectCommand.Parameters.AddWithValue("@tipo", this.tipo);
                da.SelectCommand.Parameters.AddWithValue("@numero", this.numero);
                // data is dd/MM/yyyy, as caricaDocumento gives it. A date that does not parse
                // throws, and that is caught and gives false.
                da.SelectCommand.Parameters.AddWithValue("@anno", Convert.ToDateTime(this.data).Year);
                da.SelectCommand.Parameters.AddWithValue("@piva", this.piva);
                da.SelectCommand.Parameters.AddWithValue("@cf", this.cf);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    fEsito = true;
                }

                da.Dispose();

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }

            return fEsito;
        }

    }
}
