/*
 * Keeps article records and their related rows in MySQL up to date and reads stock and movement
 * history for one article. Each method opens its own connection, either to the master database
 * through connect_master(ip_server) or to one shop database through connect_shop. It builds the
 * SQL text, runs it, and closes the connection. Most write methods that change at least one row
 * then hand the same SQL text to DB_Utility, together with ip_server and one of the shop lists
 * (elenco_negozi_tutti or elenco_negozi). The instance fields (ip_server, the shop lists, codice,
 * the prices, the flags, scorta_min and scorta_max) are shared state and must be set before a
 * method is called. Errors are rethrown to the caller, and most methods first write the message to
 * standard error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VodaPcConnection;
using System.Data;
using MySql.Data.MySqlClient;

namespace AlraLix
{
    public partial class articolo
    {
        /// <summary>
        /// Returns null for null input, so the null concatenates as an empty string and the column
        /// receives ''. Any other value goes through MySqlHelper.EscapeString, which
        /// backslash-escapes quotes and other special characters so the value can sit inside single
        /// quotes.
        /// </summary>
        private static string escapeSqlMySql(string valore)
        {
            return valore == null ? null : MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// Builds one batch of statements and runs it in a single ExecuteNonQuery call. The batch
        /// holds the articolo insert, the magazzino insert and, when needed, two updates that fill
        /// the group ids. The return value is the affected-row count the connector reports for the
        /// whole batch. descrizione, descrizione_etichetta, gruppo, sottogruppo, marca and
        /// imgPrincipale must not be null, because Replace is called on them directly.
        /// </summary>
        public int insertNuovoArticolo(bool salva_prezzo_costo)
        {

            DateTime today = DateTime.Today;
            // data_creazione is stored as eight-digit year, month, day text with no separators.
            string data_oggi = today.ToString("yyyyMMdd");

            MySqlConnection conn = null;
            string strsql = "";
            bool scrivi_sql = false;
            int righe = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                //aggiunti campi gestione prezzoobbligatorio e articolo che può essere venduto solo con video escludi_da_vendita=0
                strsql = " insert into articolo(blocca_prezzo_vendita,idgruppo,idsottogruppo,valesempre_salv1,valesempre_salv2,codice_fatturazione,check_dispo,imei,sim,target,codice,codiceBarre,descrizione,etichetta_scontrino,famiglia,categoria,marca,um,costoultimo,prezzo,iva,iva_acquisto,link,note,garanziai,garanziae,vendita,scontrino,visibile,jit,consentiCambioPrezzoVendita,blocca_cambio_prezzo,data_creazione,web,esporta_web,visibile_web,foto_principale,prezzo_web,descrizione_web,artservizio,prezzo_obblig,fatturads,clientepda,formula,formula2,salvadanaio,salvadanaio2,numtelefono,escludi_da_vendita,street_price,paystore,gift_card)";

                // Unquoted booleans render as True or False through ToString. In descrizione, the
                // label text, gruppo, sottogruppo and marca, apostrophes are removed before
                // escaping, so they are stored without them. codice and codice_barre keep theirs
                // through escaping alone.
                strsql = strsql + " values (" + blocca_cambio_prezzo_vendita.ToString() + ", '" + escapeSqlMySql(idgruppo) + "','" + escapeSqlMySql(idsottogruppo) + "'," + valesempre_salv1.ToString() + "," + valesempre_salv2.ToString() + ",'" + escapeSqlMySql(codice_fatturazione) + "'," + check_dispo.ToString() + "," + imei.ToString() + "," + sim.ToString() + "," + target.ToString() + ",'" + escapeSqlMySql(codice) + "','" + escapeSqlMySql(codice_barre) + "','" + escapeSqlMySql(descrizione.Replace("'", "")) + "', '" + escapeSqlMySql(descrizione_etichetta.Replace("'", "")) + "','" + escapeSqlMySql(gruppo.Replace("'", "")) + "','" + escapeSqlMySql(sottogruppo.Replace("'", "")) + "','" + escapeSqlMySql(marca.Replace("'", "")) + "','" + escapeSqlMySql(um) + "',";

                // When salva_prezzo_costo is false, costoultimo and prezzo are written as '0'.
                // Otherwise the decimals are formatted with the current culture and the comma is
                // swapped for a dot, so 12,50 under an Italian culture becomes '12.50'.
                if(salva_prezzo_costo)
                    strsql = strsql  + "'" + costo_ultimo.ToString().Replace(",", ".") + "','" + prezzo_vendita.ToString().Replace(",", ".") + "',";
                else
                    strsql += "'0','0',";

                strsql = strsql + "'" + iva_vendita + "','" + iva_acquisto + "','" + escapeSqlMySql(link) + "','" + escapeSqlMySql(note) + "','" + GaranziaITA + "','" + GaranziaEU + "','" + vendita + "','" + scontrino + "','" + visibile.ToString() + "','" + jit + "',";
                //AGGIUNTO CAMPO blocca_prezzo_vendi, visibile web,esporta web,foto principale web,prezzo web  che ho aggiunto in artcolo nei vari data base sia master che slave
                //aggiunto campo articlo_servizio
                //aggiunto campo per gestione visibilità o meno dell'articolo sul sito web,aggiunto anche in updatearticolo                                 
                strsql = strsql + "'" + consenti_cambio_prezzo_vendita.ToString() + "','" + blocca_cambio_prezzo_daListino + "','" + data_oggi.ToString() + "','" + web.ToString() + "','" + esportaWeb.ToString() + "','" + visibileWeb.ToString() + "', '" + escapeSqlMySql(imgPrincipale.Replace("'", "")) + "','" + prezzoWeb.ToString().Replace(",", ".") + "', '" + escapeSqlMySql(descrizioneWeb) + "',";
                //AGGIUNTO ARTICOLO SERVIZIO E FATTURADS,PREZZ_OBLIG
                strsql = strsql + "'" + artServizio.ToString() + "','" + prezzo_obblig.ToString() + "','" + fatt_ds.ToString() + "','" + clientepda.ToString() + "','" + escapeSqlMySql(formula1) + "','" + escapeSqlMySql(formula2) + "','" + id_Salvadanaio1.ToString() + "','" + id_Salvadanaio2.ToString() + "','" + telefono.ToString() + "','" + escludi_da_vendita.ToString() + "','" + street_price.ToString().Replace(",", ".") + "','" + tipoPaystore.ToString() + "','" + giftCard.ToString() + "')";

                // The stock row is keyed by the same codice, so it appears in the same batch as
                // the article row with the given minimum and maximum stock.
                strsql = strsql + ";insert into magazzino(codice,scorta_min,scorta_max) values('" + escapeSqlMySql(codice) + "','" + scorta_min.ToString() + "','" + scorta_max.ToString() + "');";

                //SE è STATO INSERITO IL NOME DEL GRUPPO E DEL SOTTOGRUPPO MA I CODICI SONO MANCANTI JOINT DI AGGIORNAMENTO
                bool scrivi_gruppi_articolo = false;
                // A group name with a missing id (empty or "0") triggers the extra updates. For
                // example, gruppo "X" with idgruppo "0" sets the flag even when the subgroup ids
                // are already present.
                if (!gruppo.Equals("") && (idgruppo.Equals("") || idgruppo.Equals("0")))
                    scrivi_gruppi_articolo = true;

                if (!sottogruppo.Equals("") && (idsottogruppo.Equals("") || idsottogruppo.Equals("0")))
                    scrivi_gruppi_articolo = true;

                if (scrivi_gruppi_articolo)
                {
                    // These two updates must stay in this order. The first resolves idgruppo from
                    // famiglia by name, and the second matches categorie on both the name and that
                    // idgruppo and only runs where idgruppo > 0.
                    strsql = strsql + "update articolo as a join famiglia as f on a.famiglia=f.famiglia set a.idgruppo=f.id where a.famiglia<>'' and a.codice='" + escapeSqlMySql(codice) + "';";
                    strsql = strsql + "update articolo as a join categorie as c on a.categoria = c.categoria and a.idgruppo = c.id_famiglia set a.idsottogruppo = c.id where a.idgruppo > 0 and a.categoria <> '' and a.codice='" + escapeSqlMySql(codice) + "';";
                }

                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();
                // Any non-zero count marks the batch for replay, and the replay sends the whole
                // batch text, including the group-id updates.
                if (righe != 0)
                {
                    scrivi_sql = true;


                }
                myCmd.Dispose();
                if (scrivi_sql)
                {
                    // The exact text executed on the master is passed on with the full shop list.
                    DB_Utility oggetto_utility = new DB_Utility(ip_server, elenco_negozi_tutti);
                    oggetto_utility.scriviSqlInLocale(strsql);
                }

            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn.Close();
            }
            return righe;

        }
        //inserisce i premi in articoli premi quando si inserisce un contributo passopremi
        public int insertArticoloPremi(string id_contr, string id_premio, string cod, int principale, bool imei, bool tel, bool sim, bool fatturads, bool visib, bool raccogli_documenti, string codice_articolo, bool raccogli_canone, bool gestione_stato, bool cliente_pda, bool richiedi_dati, bool dropshipping)
        {
            // Inserts one articoli_premi row. cod and codice_articolo are quoted by doubling
            // apostrophes instead of by escapeSqlMySql, so both must be non-null. The bool flags
            // are written unquoted as True or False.
            MySqlConnection conn = null;
            string strsql = "";
            bool scrivi_sql = false;
            int righe = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                /*gestione_stato,cliente_pda,richiedi_sempre_dati*/
                strsql = " insert into articoli_premi(id_contributo,id_premio,codice,principale,imei,sim,fatturads,tel,visibile_servizio,documenti,codice_articolo,raccogli_canone,gestione_stato,cliente_pda,richiedi_sempre_dati,dropshipping) values ('" + escapeSqlMySql(id_contr) + "','" + escapeSqlMySql(id_premio) + "','" + cod.Replace("'", "''") + "'," + principale.ToString() + "," + imei.ToString() + "," + sim.ToString() + "," + fatturads.ToString() + "," + tel.ToString() + "," + visib.ToString() + "," + raccogli_documenti.ToString() + ",'" + codice_articolo.Replace("'", "''") + "'," + raccogli_canone.ToString() + "," + gestione_stato.ToString() + "," + cliente_pda.ToString() + "," + richiedi_dati.ToString() + "," + dropshipping.ToString() + ")";
                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    scrivi_sql = true;
                }
                myCmd.Dispose();
                if (scrivi_sql)
                {

                    // The insert is passed on only when the master reported at least one inserted
                    // row.
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strsql);

                }

            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn.Close();
            }
            return righe;
        }
        //una volta assegnato ad un contributo fisso bisogna impostare l'articolo salvadanaio come usato togliendolo dalla visibilità dell'elenco articoli da associare al contributo o ad un contributo fisso sul pv
        //disimp salv= se l'articolo da associare è di servizio salvadanaio=0 visibile non si può togliere
        public int update_visibil_art_salvad(string visibile, string idSalv)
        {
            MySqlConnection conn = null;
            string strsql = "";
            bool scrivi_sql = false;
            int righe = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);

                // Changes visibility for every service article (artservizio='1') linked to the
                // given salvadanaio id, not for a single code. visibile is written as text, so the
                // caller decides the stored value.
                strsql = "update articolo set visibile='" + escapeSqlMySql(visibile) + "' where artservizio='1' and salvadanaio='" + escapeSqlMySql(idSalv) + "' ";
                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    scrivi_sql = true;


                }
                myCmd.Dispose();
                if (scrivi_sql)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strsql);   
                }
                
            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn.Close();
            }
             return righe;
        }
        //esporta articoli di servizio disponibili x l'asosciazione a_sales dei contributi fissi ,se visib è vuoto esporta tutti gli articoli anche quelli non visibile da select x pdv
        public DataTable getElencoArticoliServ_Salv(string id_salv, string visib)
        {
            MySqlConnection conn = null;
            DataTable myDataTable = new DataTable();
            string strsql = "";
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Parameterized query. An empty visib means no visibility filter, so visible and
                // hidden service articles are both returned. visib must not be null, because
                // Equals is called on it.
                strsql = " select codice, Descrizione from articolo where artservizio='1' and salvadanaio=@id_salv";
                if (!visib.Equals(""))
                    strsql += " and visibile=@visib";

                MySqlDataAdapter myCommand = new MySqlDataAdapter(strsql, conn);
                // A null id_salv is bound as an empty string rather than as SQL NULL.
                myCommand.SelectCommand.Parameters.AddWithValue("@id_salv", id_salv ?? "");
                if (!visib.Equals(""))
                    myCommand.SelectCommand.Parameters.AddWithValue("@visib", visib);
                // Setting the invariant locale keeps the table's string comparisons and sorting
                // independent of the machine culture.
                myDataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
                myCommand.Fill(myDataTable);
                myCommand.Dispose();
            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn.Close();
            }
            return myDataTable;
        }
        public int updateArticoloPremi(string id_contr, string id_premio, string cod, int principale, bool imei, bool tel, bool sim, bool fatturads, bool visib, bool raccogli_documenti, string codice_articolo, bool raccogli_canone, bool gestione_stato, bool cliente_pda, bool richiedi_sempre_dati, bool dropshipping)
        {

            MySqlConnection conn = null;
            string strsql = "";
            bool scrivi_sql = false;
            int righe = 0;
            try
            {
                conn = new Connessione().connect_master(ip_server);
                // The row is identified by the triple id_contributo, id_premio and codice. If no
                // row matches, righe is 0 and nothing is passed on.
                strsql = "update articoli_premi set imei=" + imei.ToString() + ",tel=" + tel.ToString() + ",fatturads=" + fatturads.ToString() + ",cliente_pda=" + cliente_pda.ToString() + ",sim=" + sim.ToString() + ",visibile_servizio=" + visib.ToString() + ",richiedi_sempre_dati=" + richiedi_sempre_dati.ToString() + ", documenti=" + raccogli_documenti.ToString() + ",raccogli_canone=" + raccogli_canone.ToString() + ",gestione_stato=" + gestione_stato.ToString() + ",codice_articolo='" + escapeSqlMySql(codice_articolo) + "',dropshipping=" + dropshipping.ToString() + " where id_contributo='" + escapeSqlMySql(id_contr) + "' and id_premio='" + escapeSqlMySql(id_premio) + "' and codice='" + escapeSqlMySql(cod) + "'";
                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    scrivi_sql = true;


                }
                myCmd.Dispose();
                if (scrivi_sql)
                {

                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strsql);

                }
            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn.Close();
            }
            return righe;
        }

        //IN MULTIPLI CONTRIBUTI STESSO PREMIO DOPPIO
        public int updateArticoloPremi_multiplo(List<string> elenco_id_contr, string tipo_check, bool attivo)
        {

            MySqlConnection conn = null;
            string strsql = "";
            bool scrivi_sql = false;
            // Starts at 1 so an empty id list returns 1. Otherwise the method returns the count
            // from the last update only: with ids A (3 rows) and B (0 rows) it returns 0.
            int righe = 1;
            ArrayList elenco_scritture = new ArrayList();
            try
            {
                conn = new Connessione().connect_master(ip_server);
                foreach (string id_art_premi in elenco_id_contr)
                {
                    strsql = "update articoli_premi set ";
                    // tipo_check selects the one column to set: "1" documenti, "2" gestione_stato,
                    // "3" tel, "4" sim, "5" imei, "6" fatturads, "7" visibile_servizio, "8"
                    // raccogli_canone, "9" cliente_pda, "10" richiedi_sempre_dati. The value is
                    // the same on every pass, so an unknown one returns 0 on the first pass,
                    // before any statement runs or is passed on.
                    switch (tipo_check)
                    {
                        case "1":
                            strsql += "documenti=" + attivo.ToString();
                            break;
                        case "2":
                            strsql += "gestione_stato=" + attivo.ToString();
                            break;
                        case "3":
                            strsql += "tel=" + attivo.ToString();
                            break;
                        case "4":
                            strsql += "sim=" + attivo.ToString();
                            break;
                        case "5":
                            strsql += "imei=" + attivo.ToString();
                            break;
                        case "6":
                            strsql += "fatturads=" + attivo.ToString();
                            break;
                        case "7":
                            strsql += "visibile_servizio=" + attivo.ToString();
                            break;
                        case "8":
                            strsql += "raccogli_canone=" + attivo.ToString();
                            break;
                        case "9":
                            strsql += "cliente_pda=" + attivo.ToString();
                            break;
                        case "10":
                            strsql += "richiedi_sempre_dati=" + attivo.ToString();
                            break;
                        default:
                            return 0;
                    }
                    // The filter is only on id_contributo, so every articoli_premi row of that
                    // contribution is changed, whatever the prize or code.
                    strsql += " where id_contributo='" + escapeSqlMySql(id_art_premi) + "'";
                    MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                    righe = myCmd.ExecuteNonQuery();
                    if (righe != 0)
                    {
                        // Only statements that changed rows are collected, and they are passed on
                        // together in list order after the loop.
                        elenco_scritture.Add(strsql);
                    }
                }

                if (elenco_scritture.Count > 0)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(elenco_scritture);
                }


            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                // On failure, the statements already executed on the master are still passed on
                // before the exception is rethrown, so the shops receive the same partial set of
                // changes.
                if (elenco_scritture.Count > 0)
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(elenco_scritture);
                throw ee;
            }
            finally
            {
                conn.Close();
            }
            return righe;
        }
        public int updateVisibilitaArticoloPremi(string id_contr, string id_premio, bool visib)
        {
            MySqlConnection conn = null;
            string strsql = "";
            bool scrivi_sql = false;
            int righe = 0;

            try
            {
                conn = new Connessione().connect_master(ip_server);
                // Without a codice filter this sets visibility on every article of the given
                // contribution and prize pair.
                strsql = "update articoli_premi set visibile_servizio=" + visib.ToString() + " where id_contributo='" + escapeSqlMySql(id_contr) + "' and id_premio='" + escapeSqlMySql(id_premio) + "'";
                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    scrivi_sql = true;
                }
                myCmd.Dispose();
                if (scrivi_sql)
                {
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strsql);
                }
            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn.Close();
            }
            return righe;
        }

        //aggiorna i contatori del magazzino
        //ho disabilitato l'update di acqUnita,uncui la logica di aggiornamento ma non ha mai funzionato
        public void aggiorna_contatori_magazzino(string codice, int arrivo, int totcaricati, int totscaricati, int esistenza, decimal valore_carico, decimal valore_scarito, decimal valore_esistenza, daticentri obj_magazzino, int impegnati_cliente, decimal valore_impegnati, bool scrivi_sql)
        {
            try
            {
                // Writes to the shop database named by obj_magazzino, not to the master.
                MySqlConnection oConn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb); //OpenCon
                MySqlCommand oCmd = oConn.CreateCommand();
                // disponibilita is set equal to esistenza, so any earlier availability is
                // overwritten. Decimals have their comma replaced by a dot so MySQL reads them as
                // numbers.
                string strsql = "update magazzino set impegno_cliente=" + impegnati_cliente.ToString() + ",valimpegno_cliente='" + valore_impegnati.ToString().Replace(",", ".") + "', arrivo=" + arrivo.ToString() + ",totcaricati=" + totcaricati.ToString() + ",totscaricati=" + totscaricati.ToString() + ",esistenza=" + esistenza.ToString() + ",disponibilita=" + esistenza.ToString() + ",";
                strsql = strsql + " valcarico=" + valore_carico.ToString().Replace(",", ".") + ",valscarico=" + valore_scarito.ToString().Replace(",", ".") + ",valesistenza=" + valore_esistenza.ToString().Replace(",", ".") + "  where codice='" + codice.Replace("'", "''") + "'";
                oCmd.CommandText = strsql;
                oCmd.ExecuteNonQuery();

                // Passing the statement on is decided by the caller's scrivi_sql flag, not by the
                // affected-row count, and it goes through scriviInSql with the target shop.
                if (scrivi_sql)
                {
                    DB_Utility oggetto_utility = new DB_Utility(ip_server, elenco_negozi_tutti);
                    oggetto_utility.scriviInSql(strsql, obj_magazzino);
                }

                oConn.Close(); //CloseCon
            }
            catch (Exception ee)
            {
                throw ee;
            }
        }
        //dati magazzino di un singolo articolo
        public DataTable dammi_dati_magazzino(daticentri obj_magazzino, string codice)
        {
            DataTable myDataTable = new DataTable();
            try
            {
                MySqlConnection oConn = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb); //OpenCon
                // The innermost query takes the article's cost, price and load date. It left-joins
                // every detail line for that code, then inner-joins documents whose type has
                // CARICO='+' on the pair (codiceordine, idcentro) against (id, idcentro). The rows
                // are grouped by codice to take the latest data_movimento and joined to magazzino.
                // An article with no such document, or no magazzino row, gives an empty table. The
                // esistenza column is actually magazzino.disponibilita under that alias.
                string strsql = "select m.totcaricati,m.totscaricati,m.disponibilita as esistenza,m.arrivo,a.costoultimo as costo_ultimo,a.prezzo as prvendita,a.datacarico,a.numerodoc as numerodoccarico,a.documento,a.suffisso_numero_doc from ";
                strsql += "(select codice,max(data_movimento) as data_movimento ,numerodoc,documento,datacarico,costoultimo,prezzo,suffisso_numero_doc from ";
                strsql = strsql + "(select a.*,dt.codiceordine,dt.idcentro from (select codice,costoultimo,prezzo,datacarico from articolo where codice='" + codice.Replace("'", "''") + "') as a LEFT JOIN ";
                strsql += "(select codiceordine, idcentro, codice from dettagli_carscar) as dt  on dt.codice=a.codice) as dett JOIN ";
                strsql += "(select id,idcentro,documento,numerodoc,data_movimento,suffisso_numero_doc from carscar JOIN (select  codice from tipo_movimenti where CARICO='+') as tipodoc on Documento=tipodoc.codice) as c ";
                strsql = strsql + "on (dett.CodiceOrdine,dett.idcentro) = (c.id, c.idcentro) GROUP BY  codice) as a join magazzino as m on a.codice=m.codice where a.codice='" + codice.Replace("'", "''") + "'";

                MySqlDataAdapter myCommand = new MySqlDataAdapter(strsql, oConn);
                myCommand.Fill(myDataTable);
                oConn.Close(); //CloseCon
            }
            catch (Exception ee)
            {
                throw ee;
            }
            return myDataTable;
        }
        //senza ordini,comanda entro solo in carico
        //NON SI CAPISCE LO SCOPO DI CODICECLIENTE,QUINDI HO AGGIUSTATO L'AGGIUSTABILE

        public DataTable dammi_movimenti_vendita_articolo(daticentri objmagazzino, string codice, string codice_cliente)
        {
            DataTable myDataTable = new DataTable();
            try
            {
                MySqlConnection oConn = new Connessione().connect_shop(objmagazzino.ip, objmagazzino.nomedb); //OpenCon

                string strsql = "";
                // With an empty codice_cliente, anagrafica is left-joined, so a sale whose pi has
                // no registry match still comes back with a null RagioneSociale. With a customer
                // code, the inner join keeps only rows whose pi belongs to that customer. Both
                // branches end with limit 1, so at most one row comes back, and codice_cliente
                // must not be null.
                if (codice_cliente.Equals(""))
                {
                    // Only documents whose type in npuntocassa.tipo_movimenti has schermata='S'
                    // are considered. The returned price is prezzo minus scontov_ordine, so for
                    // example 100 with 15 off gives 85.
                    strsql = "select documento,numerodoc,suffisso_numero_doc,datadoc,doc.pi,(prezzo-scontov_ordine) as prezzo ,RagioneSociale from (select numerodoc,suffisso_numero_doc,documento,datadoc,pi,prezzo,scontov_ordine from carscar ";
                    strsql = strsql + " as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where d.codice='" + codice.Replace("'", "''") + "' and c.documento in (select codice from npuntocassa.tipo_movimenti where schermata='S') order by datadoc desc,id desc) as doc ";
                    strsql += " left join anagrafica as an on doc.pi=an.PI limit 1";

                }
                else
                {
                    strsql = strsql + " select documento,numerodoc,suffisso_numero_doc,datadoc,doc.pi,(prezzo-scontov_ordine) as prezzo ,RagioneSociale from (select numerodoc,suffisso_numero_doc,documento,datadoc,pi,prezzo,scontov_ordine from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where d.codice='" + codice.Replace("'", "''") + "' and c.documento in (select codice from npuntocassa.tipo_movimenti where schermata='S') order by datadoc desc,id desc) as doc ";
                    strsql = strsql + " join (select * from anagrafica where codice=@codice_cliente) as an on doc.pi=an.PI limit 1";
                }
                MySqlDataAdapter myCommand = new MySqlDataAdapter(strsql, oConn);
                if (!codice_cliente.Equals(""))
                    myCommand.SelectCommand.Parameters.AddWithValue("@codice_cliente", codice_cliente);
                myCommand.Fill(myDataTable);
                oConn.Close(); //CloseCon

            }
            catch (Exception ee)
            {
                throw ee;
            }
            return myDataTable;
        }
        public DataTable dammi_ultimo_ordine_articolo(daticentri objmagazzino, string codice)
        {
            DataTable myDataTable = new DataTable();
            try
            {
                MySqlConnection oConn = new Connessione().connect_shop(objmagazzino.ip, objmagazzino.nomedb); //OpenCon

                string strsql = "";

                // Same shape as the sales lookup, but it filters on types with schermata='C' and
                // tipo='O', uses costo_ultimo for the price and adds the concluso column.
                strsql = "select concluso,documento,numerodoc,suffisso_numero_doc,datadoc,doc.pi,(costo_ultimo-scontov_ordine) as prezzo ,RagioneSociale from (select concluso,numerodoc,suffisso_numero_doc,documento,datadoc,pi,costo_ultimo,scontov_ordine from carscar ";
                strsql = strsql + " as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where d.codice='" + codice.Replace("'", "''") + "' and c.documento in (select codice from npuntocassa.tipo_movimenti where schermata='C' and tipo='O') order by datadoc desc,id desc) as doc ";
                strsql += " left join anagrafica as an on doc.pi=an.PI limit 1";
                MySqlDataAdapter myCommand = new MySqlDataAdapter(strsql, oConn);
                myCommand.Fill(myDataTable);
                oConn.Close(); //CloseCon


            }
            catch (Exception ee)
            {
                throw ee;
            }
            return myDataTable;
        }
        public DataTable dammi_movimenti_acquisti_articolo(daticentri objmagazzino, string codice, string codice_fornitore)
        {
            DataTable myDataTable = new DataTable();
            try
            {
                MySqlConnection oConn = new Connessione().connect_shop(objmagazzino.ip, objmagazzino.nomedb); //OpenCon

                string strsql = "";
                // Same branching as the sales lookup. An empty supplier code left-joins
                // anagrafica, and a non-empty one restricts the result to that supplier's pi. The
                // document types here are schermata='C' and tipo='C'.
                if (codice_fornitore.Equals(""))
                {
                    strsql = "select documento,numerodoc,suffisso_numero_doc,datadoc,doc.pi,(costo_ultimo-scontov_ordine) as prezzo ,RagioneSociale from (select numerodoc,suffisso_numero_doc,documento,datadoc,pi,costo_ultimo,scontov_ordine from carscar ";
                    strsql = strsql + " as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where d.codice='" + codice.Replace("'", "''") + "' and c.documento in (select codice from npuntocassa.tipo_movimenti where (schermata='C' and tipo='C')) order by datadoc desc,id desc) as doc ";
                    strsql += " left join anagrafica as an on doc.pi=an.PI limit 1";
                }
                else
                {
                    strsql = strsql + " select documento,numerodoc,suffisso_numero_doc,datadoc,doc.pi,(costo_ultimo-scontov_ordine) as prezzo ,RagioneSociale from (select numerodoc,suffisso_numero_doc,documento,datadoc,pi,costo_ultimo,scontov_ordine from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where d.codice='" + codice.Replace("'", "''") + "' and c.documento in (select codice from npuntocassa.tipo_movimenti where schermata='C' and tipo='C') order by datadoc desc,id desc) as doc ";
                    strsql = strsql + " join (select * from anagrafica where codice=@codice_fornitore) as an on doc.pi=an.PI limit 1";
                }

                MySqlDataAdapter myCommand = new MySqlDataAdapter(strsql, oConn);
                if (!codice_fornitore.Equals(""))
                    myCommand.SelectCommand.Parameters.AddWithValue("@codice_fornitore", codice_fornitore);
                myCommand.Fill(myDataTable);
                oConn.Close(); //CloseCon

            }
            catch (Exception ee)
            {
                throw ee;
            }
            return myDataTable;
        }
        public DataTable dammi_ultimo_scontrino_articoli(daticentri objmagazzino, string codice)
        {
            DataTable myDataTable = new DataTable();
            try
            {
                MySqlConnection oConn = new Connessione().connect_shop(objmagazzino.ip, objmagazzino.nomedb); //OpenCon

                string strsql = "";

                // Unlike the other history queries this one has no limit. It returns every
                // matching line of types with schermata='P' and tipo='S', newest date first and
                // then highest id.
                strsql = "select documento,datadoc,(prezzo-scontov_ordine) as prezzo from carscar ";
                strsql = strsql + " as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idCentro=d.idcentro) where d.codice='" + codice.Replace("'", "''") + "' and c.documento in (select codice from npuntocassa.tipo_movimenti where schermata='P' and tipo='S') order by datadoc desc,id desc";

                MySqlDataAdapter myCommand = new MySqlDataAdapter(strsql, oConn);
                myCommand.Fill(myDataTable);
                oConn.Close(); //CloseCon


            }
            catch (Exception ee)
            {
                throw ee;
            }
            return myDataTable;
        }

        public int insertNuovoArticoloWeb()
        {

            MySqlConnection conn = null;
            bool scrivi_sql = false;
            string strsql = "";
            int righe = 0;
            try
            {
                // This modifies the field itself, so the doubled quotes stay on the object after
                // the call. The insert below then strips every apostrophe anyway: "l'uno" becomes
                // "l''uno" in the field and "luno" in the table.
                this.descrizioneWeb = this.descrizioneWeb.Replace("'", "''");

                conn = new Connessione().connect_master(ip_server);
                // imgPrincipale and descrizioneWeb must not be null. Apart from codice, which is
                // escaped, these values are only cleared of apostrophes.
                strsql = " insert into articolo_web(codice,esporta_web,visibile_web,foto_principale,prezzo_web,descrizione_web) values ('" + escapeSqlMySql(this.codice) + "','" + this.esportaWeb.ToString() + "','" + this.visibileWeb.ToString() + "', '" + this.imgPrincipale.Replace("'", "") + "','" + this.prezzoWeb.ToString().Replace(",", ".") + "', '" + this.descrizioneWeb.Replace("'", "") + "')";
                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();

                if (righe != 0)
                {
                    scrivi_sql = true;

                }

                myCmd.Dispose();

            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn.Close();
            }
            // The replay runs after the connection is closed and outside the try, so an error
            // raised here is not written to standard error by this method.
            if (scrivi_sql)
            {

                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strsql);

            }
            return righe;

        }
        /// <summary>
        /// Inserts one extra photo for the current codice on the master only. Unlike the other
        /// inserts it passes nothing on, and the photo name is stored without apostrophes.
        /// </summary>
        public int insertAltreFotoNuovoArticolo(string foto)
        {
            MySqlConnection conn = null;
            string strsql = "";
            int righe = 0;

            try
            {
                conn = new Connessione().connect_master(ip_server);
                strsql = " insert into articolo_foto(codice,foto) values ('" + this.codice.Replace("'", "''") + "', '" + foto.Replace("'", "") + "')";
                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();

                myCmd.Dispose();


            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn.Close();
            }

            return righe;
        }
        //AGGIORNA SOLO DISPONIBILA DA QUANTITA JIT INSERIRE SCONTO %QUANTITA'
        //CnJit.get_consumo e sommare a esistenza 
        public int updateDispo_articoloJit(string idCentro, string codart, string qta, string dal)
        {

            MySqlConnection conn = null;
            string strsql = "";
            bool scrivi_sql = false;
            int righe = 0;
            // The consumption is read before the try, so a failure in getConsumo reaches the
            // caller without being written to standard error here.
            Jit jit = new Jit(ip_server, elenco_negozi, elenco_negozi);
            int consumo = jit.getConsumo(idCentro, codart, dal);
            try
            {
                DataTable tabella = new DataTable();
                // The shop address and database name come from the first row of dammi_dati_centro.
                // An unknown idCentro gives no row, and Rows[0] then throws inside the try.
                tabella = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(idCentro);
                string ip_centro = tabella.Rows[0]["iplocal"].ToString();
                string db_centro = tabella.Rows[0]["nomedb"].ToString();
                conn = new Connessione().connect_shop(ip_centro, db_centro);
                // Availability is recomputed from stock on hand: Esistenza 10 with consumo 3 gives
                // Disponibilita 7.
                strsql = "update magazzino set Disponibilita=Esistenza-" + consumo.ToString() + " where codice='" + codart.Replace("'", "''") + "'";
                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    scrivi_sql = true;
                }
                myCmd.Dispose();

            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                // The null-conditional close covers failures that happen before the shop
                // connection exists.
                conn?.Close();
            }
            if (scrivi_sql)
            {

                // The same statement is rebuilt and passed on for the one shop idCentro only,
                // using elenco_negozi rather than the full list.
                strsql = "update magazzino set Disponibilita=Esistenza-" + consumo.ToString() + " where codice='" + codart.Replace("'", "''") + "'";
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(strsql, idCentro);
            }
            return righe;

        }
        /// <summary>
        /// Writes the instance's scorta_min and scorta_max for the instance's codice into the given
        /// shop's magazzino. codice must be set and non-null before the call.
        /// </summary>
        public int updateScorteMinMaxArticolo(string idCentro)
        {
            MySqlConnection conn = null;
            string strsql = "";
            bool scrivi_sql = false;
            int righe = 0;
            try
            {
                DataTable tabella = new DataTable();
                tabella = new DB_Utility(ip_server, elenco_negozi_tutti).dammi_dati_centro(idCentro);
                string ip_centro = tabella.Rows[0]["iplocal"].ToString();
                string db_centro = tabella.Rows[0]["nomedb"].ToString();
                conn = new Connessione().connect_shop(ip_centro, db_centro);
                strsql = "update magazzino set scorta_min=" + scorta_min.ToString() + ",scorta_max=" + scorta_max.ToString() + " where codice='" + codice.Replace("'", "''") + "'";
                MySqlCommand myCmd = new MySqlCommand(strsql, conn);
                righe = myCmd.ExecuteNonQuery();
                if (righe != 0)
                {
                    scrivi_sql = true;
                }
                myCmd.Dispose();

            }
            catch (Exception ee)
            {
                Console.Error.WriteLine(ee.Message);
                throw ee;
            }
            finally
            {
                conn?.Close();
            }
            if (scrivi_sql)
            {

                // The rebuilt text is identical to the executed one and is passed on only to
                // idCentro, this time through the full shop list.
                strsql = "update magazzino set scorta_min=" + scorta_min.ToString() + ",scorta_max=" + scorta_max.ToString() + " where codice='" + codice.Replace("'", "''") + "'";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(strsql, idCentro);
            }
            return righe;
        }


    }
}
