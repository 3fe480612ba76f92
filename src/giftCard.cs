/*
 * Manages gift cards held in the giftcard_caricate and giftcard_movimenti tables on the master
 * server. It reads balances and state, activates cards and cancels activation, spends and restores
 * credit, deletes cards, and generates new ids that end in a check digit. Most database methods
 * open their own connection through Connessione.connect_master, run their statements and close it,
 * so calls share no connection; get_giftCard_byID instead uses connect_shop with the database name
 * from the two-argument constructor. The stato column drives the flow: giftcard_vendibile treats 1
 * as sellable, attiva_giftcard sets 0, only stato 0 cards can be spent, and
 * annulla_attivazione_giftcard sets 1 again. salva_carico_giftcard builds and inserts a CG load
 * document for a list of serials, while operazioniMagazzino_GC applies an already filled
 * document's rows to stock inside caller-supplied transactions.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using System.Windows.Forms;
using System.Data;
using MySql.Data.MySqlClient;
using LanneVanConnection;

namespace AlraLix
{ 
    public class giftCard
    {

        public string idGiftCard = "";

        public string codice = "";
        public string descrizione = "";
        
        public string iva_acquisto = "";
        public string iva_vendita = "";
        public decimal aliquota_acquisto = 0;
        public decimal aliquota_vendita = 0;
        public decimal costo = 0;
        public decimal importo = 0;

        /// <summary>
        /// Public result holder; no method here fills it, so it stays null unless the caller
        /// assigns it.
        /// </summary>
        public System.Data.DataTable elenco_vendite = null;

        /// <summary>
        /// Store list given to DB_Utility, daticentri, documento, fornitore and articolo;
        /// genera_idGiftCard needs it to look up the store's database name.
        /// </summary>
        private System.Data.DataTable elenco_negozi = null;
        /// <summary>
        /// Full store list, used for the post-delete step in elenco_da_giftcardCaricate and for the
        /// magazzino and articolo objects in operazioniMagazzino_GC.
        /// </summary>
        private System.Data.DataTable elenco_negozi_tutti = null;

        //=======================================================
        //STRINGA DI CONNESSIONE AL DB prodotti
        //=======================================================
        private string ip_server = "";
        /// <summary>
        /// Only the two-argument constructor sets this, and only get_giftCard_byID reads it, so
        /// that method needs an instance built with that constructor.
        /// </summary>
        private string db_user = "";

        //TIPO MOVIMENTO
        public System.Data.DataRow dtr_tipoMov = null;
        /// <summary>
        /// Store passed to magazzino and updatePrezzo_articolo in operazioniMagazzino_GC; its
        /// ip_remoto goes with every statement that method records, so it must be set before that
        /// call.
        /// </summary>
        public daticentri obj_magazzino = null;

        //DATI DOCUMENTO
        public long id = 0;
        /// <summary>
        /// Document header fields; controllaDoc_CaricoGC_Esistente filters on tipo, numero, data
        /// and piva, and treats an empty string as "no filter".
        /// </summary>
        public int id_centro = 0;
        public string magazzino = "";
        public string cod_magazzino = "";
        public string tipo = "";
        public string numero = "";
        public string suffisso_numero_doc = "";
        /// <summary>
        /// Expected as yyyyMMdd (the format salva_carico_giftcard writes), because
        /// controllaDoc_CaricoGC_Esistente takes its first four characters as the year.
        /// </summary>
        public string data = "";
        public string ora = "";
        public string piva = "";
        public string cf = "";
        public string idoperatore = "";
        public string operatore = "";
        //------------------
        //  ANAGRAFICA
        //------------------
        public string id_anag = "";
        /// <summary>
        /// Counterpart data for the document; no method in this class reads these fields, so they
        /// only carry values the caller sets.
        /// </summary>
        public string codice_anagrafica = "";
        public string ragione_sociale = "";
        public string cognome = "";
        public string nome = "";
        public string codice_cliente = "";
        public string nazione = "";
        public string indirizzo = "";
        public string localita = "";
        public string cap = "";
        public string prov = "";
        //------------------
        //  RIGHE DETTAGLIO
        //------------------
        public List<dettagli_doc> dettagli = new List<dettagli_doc>();

        /// <summary>
        /// COSTRUTTORE
        /// </summary>
        public giftCard(string ip_serv, System.Data.DataTable elenco_negozi_attivi,  System.Data.DataTable elenco_tutti_negozi)
        {
            // Sets only the server and the two store lists, leaving db_user empty, so
            // get_giftCard_byID cannot reach a shop database on an instance built this way.
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// The only constructor that sets db_user; both store lists stay null, so methods that pass
        /// them on (deletion, id generation, loading) get null lists.
        /// </summary>
        public giftCard(string ip_serv, string db)
        {
            ip_server = ip_serv;
            db_user = db;
        }

        /// <summary>
        /// Sets the same three fields as the first constructor; the obj_mitt argument is not stored
        /// in obj_magazzino.
        /// </summary>
        public giftCard(string ip_serv, System.Data.DataTable elenco_negozi_attivi,  System.Data.DataTable elenco_tutti_negozi, daticentri obj_mitt)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// METODO CHE RITORNA IL SALDO RESIDUO DI UNA GIFTCARD
        /// </summary>
        /// <param name="giftcard"></param>
        /// <returns></returns>
        public decimal dammi_saldo_giftcard(string giftcard)
        {
            // Gets the card's residual value with three sentinels: -1 when no row matches or
            // valore_residuo is NULL, -3 when stato is 1, else the stored balance. If several rows
            // share the id, the last one read wins. Example: stato 0 with a residual of 25.50
            // returns 25.50; the same card with stato 1 returns -3 whatever its balance.
            int stato = 0;
            decimal valore = -1;
            //connessione al server MASTER
            Connessione conn_dati = new Connessione();
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
            MySqlCommand myCommand_magazzino = conn_magazzino.CreateCommand();

            string Mysql = "select * from giftcard_caricate where idgiftcard=@idgiftcard";


            myCommand_magazzino.CommandText = Mysql;
            myCommand_magazzino.Parameters.AddWithValue("@idgiftcard", giftcard);
            MySqlDataReader Reader;
            Reader = myCommand_magazzino.ExecuteReader();
           

            while (Reader.Read())
            {
                valore = Convert.IsDBNull(Reader["valore_residuo"]) ? -1 : Convert.ToDecimal(Reader["valore_residuo"]);
                stato = Convert.IsDBNull(Reader["stato"]) ? 0  : Convert.ToInt32(Reader["stato"]);
            }
            Reader.Close();
            conn_magazzino.Close();

            // The stato check comes after the read, so a card in stato 1 returns -3 even when its
            // balance is positive.
            if (stato == 1)
                return -3;
            else 
                return valore;
        }


        /// <summary>
        /// Returns every card loaded by one load document in one store, as a table named
        /// CARD_DOCCARICO, with all giftcard_caricate columns; the result is empty when nothing
        /// matches.
        /// </summary>
        public System.Data.DataTable dammi_giftcard_docCarico(string iddoc_carico, string idcentro)
        {
            DataTable dati = new DataTable();
            //connessione al server MASTER
            Connessione conn_dati = new Connessione();
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
            string Mysql = "select * from giftcard_caricate where id_doc_carico=@iddoc_carico and idCentro_carico=@idcentro";

            MySqlDataAdapter Adapter = new MySqlDataAdapter(Mysql, conn_magazzino);
            Adapter.SelectCommand.Parameters.AddWithValue("@iddoc_carico", iddoc_carico);
            Adapter.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
            Adapter.Fill(dati);
            dati.TableName = "CARD_DOCCARICO";
            conn_magazzino.Close();
            return dati;
        }


        /// <summary>
        /// METODO CHE INDICA SE UNA GIFTCARD è VENDIBILE
        /// </summary>
        /// <param name="idgiftcard"></param>
        /// <returns></returns>
        public bool giftcard_vendibile(string idgiftcard)
        {
            // Returns true only when the card's row has stato 1; a missing card or a NULL stato
            // leaves stato at 0 and gives false. Once attiva_giftcard has run, the card reads as
            // not sellable.
            int stato = 0;
            //connessione al server MASTER
            Connessione conn_dati = new Connessione();
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
            MySqlCommand myCommand_magazzino = conn_magazzino.CreateCommand();

            string Mysql = "select * from giftcard_caricate where idgiftcard=@idgiftcard";


            myCommand_magazzino.CommandText = Mysql;
            myCommand_magazzino.Parameters.AddWithValue("@idgiftcard", idgiftcard);
            MySqlDataReader Reader;
            Reader = myCommand_magazzino.ExecuteReader();
           

            while (Reader.Read())
            {
                stato = Convert.IsDBNull(Reader["stato"]) ? 0 : Convert.ToInt32(Reader["stato"]);
            }

            Reader.Close();
            conn_magazzino.Close();

            return (stato == 1);
        }

        /// <summary>
        /// METODO CHE ATTIVA UNA GIFTCARD
        /// </summary>
        /// <param name="idgiftcard"></param>
        /// <param name="id"></param>
        /// <param name="idcentro"></param>
        /// <returns></returns>
        public bool attiva_giftcard(string idgiftcard, int id, int idcentro)
        {
            // Sets stato to 0 and records the activation time, document id and store, which moves
            // the card out of the state giftcard_vendibile accepts and into the one
            // spendi_giftcard requires. Returns true when at least one row changed. Any exception,
            // including a failed connection, is swallowed and reported as false.
            int result = 0;
            try
            {
                //connessione al server MASTER
                Connessione conn_dati = new Connessione();
                MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
                MySqlCommand myCommand_magazzino = conn_magazzino.CreateCommand();


                // id and idcentro are ints, so their text can only hold digits and a sign; the
                // card id goes through a parameter.
                string Mysql = "update giftcard_caricate set stato=0,data_attivazione=now(),id_attivazione=" + id.ToString() + ",idcentro_attivazione=" + idcentro.ToString() + " where idgiftcard=@idgiftcard";

                myCommand_magazzino.CommandText = Mysql;
                myCommand_magazzino.Parameters.AddWithValue("@idgiftcard", idgiftcard);
                result = myCommand_magazzino.ExecuteNonQuery();

                conn_magazzino.Close();
                
                
            }
            catch (Exception ex) 
            {
                result = 0;
            }
            return result>0;
        }

        /// <summary>
        /// METODO CHE RIPRISTINA IL VALORE DI UNA GIFTCARD
        /// </summary>
        /// <param name="idgiftcard"></param>
        /// <returns></returns>
        public bool ripristino_credito_giftcard(string idgiftcard, int id, int idcentro)
        {
            // Gives back credit spent by one sale document in one store: it marks that sale's
            // movements annullato=1, reads the value of the annulled movements and adds it back to
            // valore_residuo. Returns false on any exception, and otherwise true when rows were
            // marked, a matching annulled movement was read, or the balance update changed a row.
            int result = 0;
            try 
            {
                //connessione al server MASTER
                Connessione conn_dati = new Connessione();
                MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
                MySqlCommand myCommand_magazzino = conn_magazzino.CreateCommand();
                // The parameter is added once and kept by the command across the three CommandText
                // changes below, so every statement reuses the same card id.
                myCommand_magazzino.Parameters.AddWithValue("@idgiftcard", idgiftcard);


                string Mysql = "update giftcard_movimenti set annullato=1 where idgiftcard=@idgiftcard and id_doc_scarico='" + id.ToString() + "' and idcentro_scarico='" + idcentro.ToString() + "';";

                myCommand_magazzino.CommandText = Mysql;
                result = myCommand_magazzino.ExecuteNonQuery();
                
                // Reads back the rows just annulled; because the loop keeps only the last valore
                // read, a sale with several movements for the same card restores only the last
                // one's amount.
                Mysql = "select valore   from giftcard_movimenti where idgiftcard=@idgiftcard and id_doc_scarico='" + id.ToString() + "' and idcentro_scarico='" + idcentro.ToString() + "' and annullato=1";

                myCommand_magazzino.CommandText = Mysql;

                MySqlDataReader Reader;
                Reader = myCommand_magazzino.ExecuteReader();
                decimal valore = 0;

                while (Reader.Read())
                {
                    result = 1;
                    valore = Convert.IsDBNull(Reader["valore"]) ? 0 : Convert.ToDecimal(Reader["valore"]);

                }
                Reader.Close();

                // A zero or missing value skips the balance update, so the result then only shows
                // whether movements were found.
                if (valore>0)
                {
                    // The decimal is inlined as text, and the comma swap makes a culture that
                    // writes 12,50 produce the SQL literal 12.50.
                    Mysql = "update giftcard_caricate set valore_residuo=valore_residuo+" + valore.ToString().Replace(",", ".") + "  where idgiftcard=@idgiftcard ;";

                    myCommand_magazzino.CommandText = Mysql;
                    result = myCommand_magazzino.ExecuteNonQuery();

                }

                
                conn_magazzino.Close();                
            }
            catch (Exception ex) 
            {
                result = 0;
            }

            return result>0;

        }


        /// <summary>
        /// METODO CHE ANNULLA L'ATTIVAZIONE DI UNA GIFTCARD
        /// </summary>
        /// <param name="idgiftcard"></param>
        /// <returns></returns>
        public bool annulla_attivazione_giftcard(string idgiftcard, int idoperatore, string operatore)
        {
            // Sets stato back to 1 and records who cancelled the activation and when, which makes
            // dammi_saldo_giftcard return -3 and giftcard_vendibile return true for the card
            // again. Returns true when a row changed, and false on no match or on any exception.
            int result = 0;
            try
            {
                //connessione al server MASTER
                Connessione conn_dati = new Connessione();
                MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
                MySqlCommand myCommand_magazzino = conn_magazzino.CreateCommand();

                string Mysql = "update giftcard_caricate set stato=1,data_annullo_attivazione=now(),idoperatore_annullo=" + idoperatore.ToString() + ",operatore_annullo=@operatore where idgiftcard=@idgiftcard";
                myCommand_magazzino.CommandText = Mysql;
                myCommand_magazzino.Parameters.AddWithValue("@operatore", operatore);
                myCommand_magazzino.Parameters.AddWithValue("@idgiftcard", idgiftcard);
                result = myCommand_magazzino.ExecuteNonQuery();

                conn_magazzino.Close();


            }
            catch (Exception ex)
            {
                result = 0;
            }
            return result > 0;

        }

        /// <summary>
        /// METODO CHE RITORNA I MOVIMENTI DI UNA GIFTCARD
        /// </summary>
        /// <param name="giftcard"></param>
        /// <returns></returns>
        public System.Data.DataTable dammi_movimenti(string giftcard)
        {
            // Lists a card's spending movements with the date, number and store of the linked
            // document, as a table named MOVIMENTI.
            DataTable dati = new DataTable();
            //connessione al server MASTER
            Connessione conn_dati = new Connessione();
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
            // Inner join: a movement shows up only when its idcentro_scarico and id_doc_scarico
            // match a carscar row. Until aggiorna_vendita_giftcard sets id_doc_scarico, a movement
            // from spendi_giftcard may not be listed.
            string Mysql = "select c.datadoc,c.numerodoc,c.magazzino,g.valore,g.annullato from giftcard_movimenti as g join carscar as c on g.idcentro_scarico=c.idcentro and g.id_doc_scarico=c.id where idgiftcard=@idgiftcard";

            MySqlDataAdapter Adapter = new MySqlDataAdapter(Mysql, conn_magazzino);
            Adapter.SelectCommand.Parameters.AddWithValue("@idgiftcard", giftcard);
            Adapter.Fill(dati);
            dati.TableName = "MOVIMENTI";
            conn_magazzino.Close();
            return dati;

        }

        /// <summary>
        /// METODO CHE AGGIORNA L'ID VENDITA A CUI è LEGATO UTILIZZO DELLA GIFTCARD
        /// </summary>
        /// <param name="idgiftcard"></param>
        /// <param name="idmovimento"></param>
        /// <param name="idvendita"></param>
        /// <returns></returns>
        public int aggiorna_vendita_giftcard(string idgiftcard, int idmovimento, int idvendita)
        {
            // Links an existing movement (by its id and card) to a sale document by writing
            // id_doc_scarico. Errors are not raised to the caller but appended to log_exgift.txt
            // in the process's working directory, and the int returned is not set from the
            // update's row count.
            int result = 0;
            //connessione al server MASTER
            Connessione conn_dati = new Connessione();
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
            MySqlCommand myCommand_magazzino = conn_magazzino.CreateCommand();

            try
            {
                

                // Both ids are ints, so concatenating them keeps digits only; the WHERE clause
                // includes the card id, so a movement id that belongs to another card changes
                // nothing.
                string Mysql = "update giftcard_movimenti set id_doc_scarico='" + idvendita.ToString() + "' where id='" + idmovimento.ToString() + "' and idgiftcard=@idgiftcard";
                myCommand_magazzino.CommandText = Mysql;
                myCommand_magazzino.Parameters.AddWithValue("@idgiftcard", idgiftcard);
                myCommand_magazzino.ExecuteNonQuery();

                conn_magazzino.Close();

            }
            catch (Exception ex)
            {
                // The log is opened in append mode, which keeps earlier entries from this and
                // spendi_giftcard.
                System.IO.StreamWriter sw = new System.IO.StreamWriter("log_exgift.txt", true);

                sw.WriteLine("************************");
                sw.WriteLine("AGGIORNA VENDITA GIFTCARD");
                sw.WriteLine(System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + " " + idgiftcard + " - " + idmovimento.ToString() + " " + idvendita.ToString());
                sw.WriteLine(ex.Message);
                sw.Close();

            }
            return result;

        }

        /// <summary>
        /// METODO CHE INSERISCE UN MOVIMENTO PER SPENDITA GIFTCARD E  AGGIORNA IL SALDO DELLA GIFTCARD
        /// </summary>
        /// <param name="idgiftcard"></param>
        /// <param name="valore"></param>
        /// <returns></returns>
        public int spendi_giftcard(string idgiftcard, decimal valore, int idcentro)
        {
            // Spends valore from an activated card: it reads the balance of the stato 0 row, and
            // if it covers the amount it writes the rounded new balance, inserts a movement for
            // the store and returns that movement's new id. Example: a balance of 50.00 and valore
            // 12.35 store 37.65 and return the inserted id. A short balance returns -3.
            decimal saldo= Convert.ToDecimal(0);
            
            //connessione al server MASTER
            Connessione conn_dati = new Connessione();
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = conn_dati.connect_master(ip_server);
            MySqlCommand myCommand_magazzino = conn_magazzino.CreateCommand();
            // Added before any CommandText, so the select, the update and the insert below all
            // bind this same parameter.
            myCommand_magazzino.Parameters.AddWithValue("@idgiftcard", idgiftcard);

            // Only stato 0 (activated) cards match. With no match saldo stays 0, so any positive
            // amount is refused with -3; a NULL balance reads as -1 and is refused too.
            string Mysql = "select * from giftcard_caricate where idgiftcard=@idgiftcard and stato=0";


            myCommand_magazzino.CommandText = Mysql;
            MySqlDataReader Reader;
            Reader = myCommand_magazzino.ExecuteReader();
          

            // If several stato 0 rows share the id, the last balance read is the one checked and
            // overwritten.
            while (Reader.Read())
            {
                saldo = Convert.IsDBNull(Reader["valore_residuo"]) ? -1 : Convert.ToDecimal(Reader["valore_residuo"]);
            }
            Reader.Close();

            //1-AGGIORNO IL SALDO RESIDUO DELLA GIFTCARD
            if (saldo>=valore)
            {
                
                string id = "";
                try
                { 
                    // Rounding to two decimals keeps the stored balance in cents.
                    saldo = Math.Round(saldo - valore, 2);
                    // The comma swap turns a balance such as 37,65 from a comma-decimal culture
                    // into the SQL literal 37.65.
                    Mysql = "update giftcard_caricate set valore_residuo='"+saldo.ToString().Replace(",",".") + "' where idgiftcard=@idgiftcard";

                    
                    myCommand_magazzino.CommandText = Mysql;

                    myCommand_magazzino.ExecuteNonQuery();

                    // Both statements go in one command text, so ExecuteScalar returns
                    // last_insert_id() for the movement just inserted on this connection;
                    // id_doc_scarico is not set here and is filled later by
                    // aggiorna_vendita_giftcard.
                    Mysql = "insert into giftcard_movimenti (idgiftcard,idcentro_scarico,valore) values (@idgiftcard," + idcentro.ToString() + ",'" + valore.ToString().Replace(",",".") + "');select last_insert_id();";
                    myCommand_magazzino.CommandText = Mysql;
                    
                    id = myCommand_magazzino.ExecuteScalar().ToString();
             
                    myCommand_magazzino.Dispose();
                    conn_magazzino.Close();
                    
                }
                catch (Exception ex)
                {
                    System.IO.StreamWriter sw = new System.IO.StreamWriter("log_exgift.txt", true);

                    sw.WriteLine("************************");
                    sw.WriteLine("SPENDI GIFTCARD");
                    sw.WriteLine(System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + " " + idgiftcard + " - " +valore.ToString() + " " + idcentro.ToString());
                    sw.WriteLine(ex.Message);
                    sw.Close();

                }
                // The returned value is the movement id from ExecuteScalar, which callers pass on
                // as idmovimento to aggiorna_vendita_giftcard.
                return Convert.ToInt32(id);
            }
            else
            {
                conn_magazzino.Close();
                // Closing here matters because this branch never reaches the close in the try
                // block above.
                return -3;
            }
            
        }



        /// <summary>
        /// Returns every row of giftcard_caricate. The table uses the invariant culture, so later
        /// string operations on its values do not depend on the machine's locale. Errors are
        /// written to standard error and rethrown, and the finally block closes the connection
        /// either way.
        /// </summary>
        public DataTable get_giftCard()
        {          
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = null;
            DataTable articolo = new DataTable();
            string miaQuery = "";
            try
            {
                Connessione conn_dati = new Connessione();
                //connessione al server MASTER
                conn_magazzino = conn_dati.connect_master(ip_server);

                miaQuery = "Select * from giftcard_caricate where 1=1 ";

                MySql.Data.MySqlClient.MySqlDataAdapter MyDataAdaper = new MySql.Data.MySqlClient.MySqlDataAdapter(miaQuery, conn_magazzino);

                articolo.Locale = System.Globalization.CultureInfo.InvariantCulture;

                MyDataAdaper.Fill(articolo);
                MyDataAdaper.Dispose();


            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_magazzino.Close();
             

            }


            return articolo;
        }

        /// <summary>
        /// Returns the cards of one article code, each with the name of the store that loaded it
        /// taken from carscar.Magazzino as nomecentro. The join pairs idcentro_carico and
        /// id_doc_carico with carscar's idcentro and id, so cards without a matching load document
        /// are left out.
        /// </summary>
        public DataTable get_giftCard(string codart)
        {
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = null;
            DataTable articolo = new DataTable();
            string miaQuery = "";
            try
            {
                Connessione conn_dati = new Connessione();
                //connessione al server MASTER
                conn_magazzino = conn_dati.connect_master(ip_server);

                miaQuery = " Select g.*,c.Magazzino as nomecentro from (select * from giftcard_caricate where codart = @codart) as g join carscar as c on(g.idcentro_carico, g.id_doc_carico) = (c.idcentro, c.id) ";

                MySql.Data.MySqlClient.MySqlDataAdapter MyDataAdaper = new MySql.Data.MySqlClient.MySqlDataAdapter(miaQuery, conn_magazzino);
                MyDataAdaper.SelectCommand.Parameters.AddWithValue("@codart", codart);

                articolo.Locale = System.Globalization.CultureInfo.InvariantCulture;

                MyDataAdaper.Fill(articolo);
                MyDataAdaper.Dispose();


            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_magazzino.Close();


            }


            return articolo;
        }

        /// <summary>
        /// Delegates to elimina_da_giftcardCaricate with the card id alone; idDocCarico plays no
        /// part in which rows are deleted.
        /// </summary>
        public Boolean elimina_idGiftCardCaricate(string idGift, string idDocCarico)
        {
            Boolean result = true;

            result = elimina_da_giftcardCaricate(idGift);


            return result;
        }

        /// <summary>
        /// Deletes the card on the master server, then hands the same SQL text to
        /// DB_Utility.scriviSqlInLocale built with the full store list. The second step runs only
        /// when the delete ran without an exception, even if it deleted no rows. The result is
        /// false if either step threw, and true otherwise.
        /// </summary>
        public Boolean elimina_da_giftcardCaricate(string idGift)
        {
            Boolean result = true;

            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = null;
            String MYSQLString = "";

            int num_record_cancellati = 0;
            bool totale_cancellazione = false;

            try
            {
                Connessione conn_dati = new Connessione();
                //connessione al server MASTER
                conn_magazzino = conn_dati.connect_master(ip_server);
                
                //------------------------
                //CANCELLAZIONE GIftCard
                //------------------------

                MYSQLString = "delete from giftcard_caricate where idgiftcard='" + MySqlHelper.EscapeString(idGift) + "'";
                
                // The value is escaped and inlined instead of bound as a parameter because the
                // finished text is passed on as a string to scriviSqlInLocale, where a parameter
                // would not go with it.
                MySql.Data.MySqlClient.MySqlCommand MyCommand_lavorazioni = new MySql.Data.MySqlClient.MySqlCommand(MYSQLString, conn_magazzino);
                num_record_cancellati = MyCommand_lavorazioni.ExecuteNonQuery();
                MyCommand_lavorazioni.Dispose();

                totale_cancellazione = true;

                result = true;


            }
            catch (Exception ex)
            {
                result = false;
               
            }
            finally
            {
                conn_magazzino.Close();
            }

            if (totale_cancellazione == true)
            {
                DB_Utility dbUT = new DB_Utility(ip_server, elenco_negozi_tutti);

                try
                {
                    dbUT.scriviSqlInLocale(MYSQLString);
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }



            return result;
        }

        /// <summary>
        /// Restituisce un'idGiftCard segiuto dai separatori ";"
        /// </summary>
        /// <param name="idcentro"></param>
        /// <returns></returns>
        public string genera_idGiftCard(string idcentro, int qta)
        {
            // Builds qta consecutive new card ids joined by ";", each made of the "99" prefix, the
            // company code padded to 5 digits, a 5-digit serial and a check digit. The return also
            // carries sentinels: "-1" for an empty or longer-than-5 company code, "-2" when the
            // highest serial cannot be read, and "-3" where a check digit fails. With qta 0 or
            // less it returns an empty string.
            string result = "";
            // Fixed 2-digit prefix; together with the 5-digit company code it makes the 7
            // characters that the SUBSTR below skips.
            string BusinessUnit = "99";
            string CodiceAzienda = "";
            string prog = "";
            int progressivo = 0;
            string checkDigit = "";


            try
            {
                //Leggo codice installazione
                config_global conf = new config_global(ip_server);

                DataTable dt_centro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(idcentro);
                // Assumes the lookup returns at least one row; the store's database name is needed
                // to read its installation code.
                string database_locale = dt_centro.Rows[0]["Nomedb"].ToString();
                string iplocale = dt_centro.Rows[0]["iplocal"].ToString();

                CodiceAzienda = conf.leggi_codice_installazione(database_locale);

                if ((CodiceAzienda.Equals("")) ||(CodiceAzienda.Length > 5))
                {
                    result = "-1";
                }
                else
                {
                    // Example: code 12 becomes 00012, so every id for this company starts with
                    // 9900012.
                    CodiceAzienda = CodiceAzienda.PadLeft(5, '0');

                    //connessione al server MASTER
                    MySql.Data.MySqlClient.MySqlConnection conn_magazzino = null;
                    conn_magazzino = new Connessione().connect_master(ip_server);

                    // Takes characters 8 to 12 of each existing id with this prefix (the serial)
                    // and keeps the highest as a number. An aggregate always returns one row,
                    // which holds NULL when no id matches yet.
                    string Mysql = "select max(cast(prog as UNSIGNED)) as progessivo from (select SUBSTR(idgiftcard FROM 8 FOR 5) as prog FROM giftcard_caricate where idgiftcard like '" + BusinessUnit + CodiceAzienda + "%') as a";

                    MySqlCommand myCommand_magazzino = conn_magazzino.CreateCommand();
                    myCommand_magazzino.CommandText = Mysql;
                    MySqlDataReader Reader = myCommand_magazzino.ExecuteReader();
                    try
                    {
                        if (Reader.HasRows)
                        {
                            while (Reader.Read())
                            {
                                // A NULL maximum reads as an empty string and is turned into 0, so
                                // the first batch for a company starts at serial 00001.
                                string temp_nome = Reader["progessivo"].ToString();

                                if (temp_nome.Equals("")) temp_nome = "0";

                                progressivo = Convert.ToInt32(temp_nome);
                            }
                        }
                        else
                        {
                            progressivo = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // -2 marks a read or conversion failure and is turned into the "-2" result
                        // below instead of being used as a serial.
                        progressivo = -2;

                    }

                    Reader.Close();
                    myCommand_magazzino.Dispose();
                    conn_magazzino.Close();

                    if (progressivo == -2)                    
                    {
                        result = "-2";
                    }
                    else
                    {
                        // Example: highest serial 41 and qta 3 give serials 00042, 00043 and
                        // 00044. These numbers are computed from the read above and nothing is
                        // saved here, so they count as used only once the cards are stored.
                        for (int i = 0; i < qta; i++)
                        {
                            progressivo++;
                            prog = progressivo.ToString();
                            prog = prog.PadLeft(5, '0');

                            //Calcolo check digit
                            checkDigit = Calcola_ChecksumDigit(BusinessUnit, CodiceAzienda, prog);

                            if (checkDigit.Equals(""))
                            {
                                result = "-3";
                            }
                            else
                            {
                                // Example: prefix 99, company 00012 and serial 00004 give the key
                                // 990001200004, whose check digit is 7, making the id
                                // 9900012000047.
                                string temp_idGiftCard = BusinessUnit + CodiceAzienda + prog + checkDigit;

                                if (result.Equals("")) result = temp_idGiftCard;
                                else result = result + ";" + temp_idGiftCard;
                            }

                        }

                    }
                }
            }
            catch (Exception esDB)
            {
                throw esDB;
            }



            return result;
        }

       


        /// <summary>
        /// Reads one card joined to its articolo row by codart = codice, using the shop connection
        /// built from ip_server and db_user. It needs an instance made with the two-argument
        /// constructor. Errors go to standard error and are rethrown, and the connection is closed
        /// in finally.
        /// </summary>
        public DataTable get_giftCard_byID(string idcard)
        {
            
            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = null;
            DataTable articolo = new DataTable();
            string miaQuery = "";
            try
            {
                Connessione conn_dati = new Connessione();
                conn_magazzino = conn_dati.connect_shop(ip_server, db_user);

                miaQuery = "Select * from giftcard_caricate as cg join articolo as a on cg.codart=a.codice where idgiftcard=@idgiftcard";

                MySql.Data.MySqlClient.MySqlDataAdapter MyDataAdaper = new MySql.Data.MySqlClient.MySqlDataAdapter(miaQuery, conn_magazzino);
                MyDataAdaper.SelectCommand.Parameters.AddWithValue("@idgiftcard", idcard);

                articolo.Locale = System.Globalization.CultureInfo.InvariantCulture;

                MyDataAdaper.Fill(articolo);
                MyDataAdaper.Dispose();


            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_magazzino.Close();


            }


            return articolo;
        }

        /// <summary>
        /// Computes the check digit of the concatenated key with the EAN weighting: counting
        /// positions from the left starting at 1, even positions count three times and odd
        /// positions once, and the digit is whatever brings the sum up to a multiple of 10. Returns
        /// an empty string when any character is not a digit, because Convert.ToInt32 then throws.
        /// </summary>
        public String Calcola_ChecksumDigit(string CountryCode, string ManufacturerCode, string ProductCode)
        {
            String result = "";

            try
            {
                String key = CountryCode + ManufacturerCode + ProductCode;
                int lunghezza_key = key.Length;
                int checksum = 0;
                int intval = 0;
                // The loop runs from the right, but the weight depends only on the 1-based
                // position i, so the order of summing does not change the result.
                for (int i = lunghezza_key; i >= 1; i--)
                {
                    intval = Convert.ToInt32(key.Substring(i - 1, 1));

                    if ((i % 2) == 0)
                    {
                        checksum += intval * 3;
                    }
                    else
                    {
                        checksum += intval;
                    }
                }

                // The outer modulo maps a sum already divisible by 10 to 0 instead of 10. Example:
                // for 990001200004 the sum is 53, so (10 - 3) % 10 gives 7.
                int remainder = (10 - (checksum % 10)) % 10;
                result = remainder.ToString();
                
            }
            catch (Exception Errm)
            {
                result = "";

            }


            return result;

        }


        /// <summary>
        /// Checks whether carscar already holds a document that matches this instance's tipo,
        /// numero, year of data and piva, adding a filter only for each non-empty field. With all
        /// four empty, any carscar row gives true. Exceptions, such as data shorter than four
        /// characters, are written to standard error and give false.
        /// </summary>
        public Boolean controllaDoc_CaricoGC_Esistente()
        {
            Boolean result = false;

            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = null;
            DataTable dt_giftcards = new DataTable();
            String MYSQLString = "";
            string anno = "";



            try
            {
                Connessione conn_dati = new Connessione();
                //connessione al server MASTER
                conn_magazzino = conn_dati.connect_master(ip_server);

                MYSQLString = "Select id from carscar where 1=1";

                if (!this.tipo.Equals(""))
                {
                    MYSQLString += " and Documento=@tipo";
                }

                if (!this.numero.Equals(""))
                {
                    MYSQLString += " and numerodoc=@numero";
                }

                if (!this.data.Equals(""))
                {
                    // The year is taken as the first four characters, which fits yyyyMMdd dates
                    // such as 20240315 giving 2024.
                    anno = this.data.Substring(0,4);
                    MYSQLString += " and year(datadoc)=@anno";
                }

                if (!this.piva.Equals(""))
                {
                    MYSQLString += " and pi=@piva";
                }

                MySql.Data.MySqlClient.MySqlDataAdapter MyDataAdaper = new MySql.Data.MySqlClient.MySqlDataAdapter(MYSQLString, conn_magazzino);
                // All four parameters are bound whatever filters were added; the query text only
                // refers to those it uses.
                MyDataAdaper.SelectCommand.Parameters.AddWithValue("@tipo", tipo);
                MyDataAdaper.SelectCommand.Parameters.AddWithValue("@numero", numero);
                MyDataAdaper.SelectCommand.Parameters.AddWithValue("@anno", anno);
                MyDataAdaper.SelectCommand.Parameters.AddWithValue("@piva", piva);

                dt_giftcards.Locale = System.Globalization.CultureInfo.InvariantCulture;

                MyDataAdaper.Fill(dt_giftcards);

                if (dt_giftcards.Rows.Count>0)
                {
                    result = true;
                }

                MyDataAdaper.Dispose();


            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn_magazzino.Close();


            }


            return result;



        }


        /// <summary>
        /// Records a gift card load as a CG document in the given store, with a single row for the
        /// article whose quantity is the number of serials. The supplier is the one whose VAT or
        /// tax code equals the store's company VAT number. Numero is a yyyyMMddHHmmss timestamp,
        /// and data is today in yyyyMMdd. The document is then inserted through
        /// documento.inserisciDocumento, and any exception is rethrown.
        /// </summary>
        public void salva_carico_giftcard(string idcentro, string codicearticolo, List<string> seriali, string idoperatore, string operatore)
        {

            try
            {
                documento oggetto_doc = new documento(ip_server, elenco_negozi, elenco_negozi);

                daticentri magazzino_attivo = new daticentri(elenco_negozi);
                magazzino_attivo.caricaMagazzinoPercodice(idcentro);

                // Looks up the supplier by the store's own company VAT number, so the load
                // document names the company as its counterpart.
                fornitore fornitore = new fornitore(ip_server, elenco_negozi, elenco_negozi);
                fornitore.getFornitoreBy_PICF(magazzino_attivo.piva_azienda);

                oggetto_doc.obj_magazzino = magazzino_attivo;

                string data_corrente = DateTime.Now.ToString("yyyyMMddHHmmss");
                string data_doc = DateTime.Now.ToString("yyyyMMdd");
                string piva = fornitore.pi;

                oggetto_doc.tipo = "CG";
                oggetto_doc.numero = data_corrente;
                oggetto_doc.data = data_doc;
                oggetto_doc.piva = piva;

                config_global conglobal = new config_global(ip_server);
                DataTable dt_tipiMovi = conglobal.tipo_movimenti();
                // Picks the movement type with code CG from the configured types; if none exists,
                // dtr_tipoMov on the document is left unset.
                DataRow[] tipomovrow = dt_tipiMovi.Select("codice='" + oggetto_doc.tipo + "'");
                if (tipomovrow.Length > 0) oggetto_doc.dtr_tipoMov = tipomovrow[0];

                // The document's id_centro is set to 0, while the store itself is carried by
                // obj_magazzino and by each row's cod_magazzino.
                oggetto_doc.id_centro = 0;
                oggetto_doc.numero = data_corrente;
                oggetto_doc.piva = piva;
                oggetto_doc.idoperatore = idoperatore;
                oggetto_doc.operatore = operatore;

                oggetto_doc.data = data_doc;

                // Reading id_anagrafica is wrapped on its own so a failure there leaves id_anag
                // unset but does not stop the save.
                try
                {
                    oggetto_doc.id_anag = fornitore.id_anagrafica;
                }
                catch (Exception epar)
                {

                }
                
                oggetto_doc.codice_anagrafica = fornitore.id_fornitore;
                oggetto_doc.codice_cliente = fornitore.id_anagrafica;
                oggetto_doc.ragione_sociale = fornitore.ragione_sociale;
                oggetto_doc.cognome = "";
                oggetto_doc.nome = "";
                oggetto_doc.nazione = fornitore.nazione;
                oggetto_doc.indirizzo = fornitore.indirizzo;
                oggetto_doc.cap = fornitore.cap;
                oggetto_doc.localita = fornitore.localita;
                oggetto_doc.prov = fornitore.provincia;

                //AGGIUNTA ARTICOLO
                int riga = 0;

                List<dettagli_doc> temp_dettagli = new List<dettagli_doc>();

                string codice_articolo = codicearticolo;
                articolo art = new articolo(ip_server, elenco_negozi, elenco_negozi);

                art.codice = codice_articolo;
                art.getArticolo(art.codice);


                // Single detail row: all serials of the load go into this one row, with IDRIGA 0.
                dettagli_doc temp_dettaglio = new dettagli_doc(elenco_negozi, ip_server);

                temp_dettaglio.AggiornaTutti = false;
                temp_dettaglio.cod_magazzino = idcentro;
                temp_dettaglio.obj_magazzino = oggetto_doc.obj_magazzino;

                temp_dettaglio.idDocumento = oggetto_doc.id;
                temp_dettaglio.cod_articolo = art.codice;
                temp_dettaglio.descrizione = art.descrizione;

                temp_dettaglio.sconto_percentuale = "0";
                temp_dettaglio.sconto_valore = 0;
                temp_dettaglio.IDRIGA = riga;
                temp_dettaglio.codice_iva = art.iva_acquisto;
                // The VAT rate is fixed at 22 here, while codice_iva comes from the article's
                // purchase VAT code.
                temp_dettaglio.iva = 22;
                // Both the ordered and the arrived quantity equal the number of serials, so an
                // empty list gives a row with quantity 0.
                temp_dettaglio.QTA = seriali.Count;
                temp_dettaglio.qta_arrivata = seriali.Count;
                // Cost, purchase price and sale price are all set to the article's sale price, so
                // the load is valued at the card's face price.
                temp_dettaglio.costo_ultimo = art.prezzo_vendita;

                temp_dettaglio.prezzo_acq = art.prezzo_vendita;
                temp_dettaglio.prezzo_vendita = art.prezzo_vendita;


                string temp_seriali = "";


                // Each serial is followed by ";", including the last. Example: A1 and A2 give
                // "A1;A2;".
                foreach (string temp_seriale in seriali)
                {
                    temp_seriali += temp_seriale + ";";
                }



                // The same joined string is written to the imei, imei_caricati and idGiftCard
                // fields of the row.
                temp_dettaglio.imei = temp_seriali;
                temp_dettaglio.imei_caricati = temp_seriali;
                temp_dettaglio.idGiftCard = temp_seriali;
                
                temp_dettagli.Add(temp_dettaglio);




                oggetto_doc.dettagli = temp_dettagli;
                oggetto_doc.inserisciDocumento(null, null, false);

            }
            catch (Exception es)
            {
                throw es;
            }



            
        }

        /// <summary>
        /// Applies this instance's detail rows to stock: for each row it sets the purchase price,
        /// updates the article's last cost and load date, moves stock through
        /// magazzino.aggiorna_magazzino and may change the sale price. dtr_tipoMov, obj_magazzino
        /// and dettagli must be set first. Statements run on the connection of MyTran_magazzino.
        /// Errors are written to standard error and rethrown.
        /// </summary>
        public void operazioniMagazzino_GC(MySql.Data.MySqlClient.MySqlTransaction MyTran_magazzino, MySql.Data.MySqlClient.MySqlTransaction Mytran_principale, string descrizione_movimento, ref System.Collections.ArrayList elenco_script)
        {


           

            MySql.Data.MySqlClient.MySqlConnection conn_magazzino = null;
            string Mysql = "";

            string Mysqlupdateclie = "";
            string codice_articolo = "";
            string Mysqlins = "";
            string Mysqlget = "";
            int result = 0;
            bool fine_aggiornamento_magazzino = false;

            try
            {
                //------------------------
                //  aggiornameno magazzino
                //------------------------
                DB_Utility dbUT = new DB_Utility(ip_server, elenco_negozi);
                // Commands run on the transaction's connection, so the caller must pass a
                // transaction whose connection is open.
                conn_magazzino = MyTran_magazzino.Connection;
                MySql.Data.MySqlClient.MySqlCommand myCommand_magazzino = new MySql.Data.MySqlClient.MySqlCommand();
                myCommand_magazzino.Connection = conn_magazzino;



                try
                {
                    // data record è già registrata poichè è nel documento

                    string temp_segnoMOV = dtr_tipoMov["tipo"].ToString();
                    // tipo and valcarico from the movement-type row decide which price drives the
                    // stock update and whether the article's last cost is overwritten.
                    string temp_val = dtr_tipoMov["valcarico"].ToString();



                    // Runs once per detail row; an empty dettagli list changes nothing.
                    foreach (dettagli_doc rigamov in this.dettagli)
                    {

                        // A fresh magazzino object per row, built with both store lists and the
                        // store of this document.
                        magazzino mag_temp = new magazzino(ip_server, elenco_negozi, elenco_negozi_tutti, obj_magazzino);
                        // Example: costo_ultimo 25 and sconto_valore 5 give prezzo_acq 20; the
                        // value is written back to the row itself.
                        rigamov.prezzo_acq = rigamov.costo_ultimo - rigamov.sconto_valore;

                        // The text grows across rows, so later rows pass the prices of all earlier
                        // rows on to updatePrezzo_articolo as well.
                        descrizione_movimento += " PREZZO ACQ=" + rigamov.prezzo_acq.ToString() + " COSTO="
                            + rigamov.costo_ultimo.ToString() +
                            " PREZZO VENDITA=" + rigamov.prezzo_vendita.ToString() + " PR.VECCHIO" + rigamov.prezzo_vendita_vecchio.ToString() + " PR NO IVA=" + rigamov.prezzo_vendita_noiva.ToString();



                        // The last cost is updated only for movement types with valcarico "+" and
                        // a positive purchase price, so a zero-cost row leaves costoultimo as it
                        // is.
                        if ((temp_val.Equals("+")) && (rigamov.prezzo_acq > 0))
                        {
                            Mysql = "update articolo set costoultimo=" + rigamov.prezzo_acq.ToString().Replace(",", ".") + " where Codice='" + MySqlHelper.EscapeString(rigamov.cod_articolo) + "'";

                            myCommand_magazzino.CommandText = Mysql;

                            result = myCommand_magazzino.ExecuteNonQuery();

                            // With a script list the statement is queued together with the store's
                            // remote address; without one it is written at once through
                            // DB_Utility.scriviInSql inside the main transaction.
                            if (elenco_script != null) elenco_script.Add(new script_sql(Mysql, obj_magazzino.ip_remoto)); else dbUT.scriviInSql(Mysql, Mytran_principale, obj_magazzino.ip_remoto);

                        }

                        // The load date is updated for every row, whatever the movement type.
                        Mysql = "update articolo set datacarico=now() where Codice='" + MySqlHelper.EscapeString(rigamov.cod_articolo) + "'";

                        myCommand_magazzino.CommandText = Mysql;

                        result = myCommand_magazzino.ExecuteNonQuery();




                        if (elenco_script != null) elenco_script.Add(new script_sql(Mysql, obj_magazzino.ip_remoto)); else dbUT.scriviInSql(Mysql, Mytran_principale, obj_magazzino.ip_remoto);

                        // For type "S" the stock is valued at the sale price minus the discount
                        // (30 and 5 give 25); for any other type it is valued at the purchase
                        // price computed above.
                        if (temp_segnoMOV.Equals("S"))
                        {


                            decimal prezzo = Convert.ToDecimal(rigamov.prezzo_vendita - rigamov.sconto_valore);

                            mag_temp.aggiorna_magazzino(dtr_tipoMov, rigamov.cod_articolo, rigamov.QTA, prezzo, MyTran_magazzino, Mytran_principale,false ,ref elenco_script);

                        }
                        else
                        {
                            decimal prezzo = Convert.ToDecimal(rigamov.prezzo_acq);

                            mag_temp.aggiorna_magazzino(dtr_tipoMov, rigamov.cod_articolo, rigamov.QTA, prezzo, MyTran_magazzino, Mytran_principale, false, ref elenco_script);

                        }
                        // The sale price changes only when the row asks for it, the new price is
                        // positive and it differs from the old one, so rows with an unchanged
                        // price cause no update.
                        if ((rigamov.AggiornaPrezzo) && (rigamov.prezzo_vendita > 0) && (rigamov.prezzo_vendita != rigamov.prezzo_vendita_vecchio))
                        {

                            articolo articoloobj = new articolo(ip_server, elenco_negozi, elenco_negozi_tutti);

                            //aggiorna_prezzo
                            articoloobj.updatePrezzo_articolo(obj_magazzino, rigamov.cod_articolo, rigamov.prezzo_vendita.ToString(), rigamov.prezzo_vendita_vecchio.ToString(), Mytran_principale, MyTran_magazzino, true, false, descrizione_movimento, ref elenco_script);


                        }




                    }


                }
                catch (Exception ex)
                {
                    // Rethrown to the outer handler, which logs the message before passing the
                    // exception to the caller.
                    throw ex;
                }


                fine_aggiornamento_magazzino = true;
                





            }
            catch (Exception errore)
            {
                Console.Error.WriteLine(errore.Message);
                throw errore;


            }
        }

    }
}
