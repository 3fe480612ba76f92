/*
 * Reads and updates article records in a MySQL master database and in per-shop databases, using
 * the article's instance fields (codice, descrizione, gruppo, prices, flags) both as values to
 * write and as search filters. The read methods either query the master or loop over
 * elenco_negozi, opening one shop connection per row, and collect the results into a DataTable of
 * text columns. The update methods build UPDATE text by concatenation and run it on the master.
 * Only when the master article row is matched is the same SQL text handed to
 * DB_Utility.scriviSqlInLocale to replay on the shops. The search methods gather "and ..."
 * fragments into a string and append it after "where 1=1", and most close their connection in a
 * finally block and rethrow errors.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;
using BarcodeLib;
using TenTec.Windows.iGridLib;
using System.Collections;
using Spire.Pdf;
using VellevikPcConnection;
using System.Data.Odbc;
using System.Linq;
using System.Globalization;

namespace AlraLix
{
    public partial class articolo
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. l'albero
        /// becomes l''albero. A null input is returned as null, and concatenating null adds no
        /// text.
        /// </summary>
        private static string escapeSql(string valore)
        {
            return valore == null ? null : valore.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in backticks for use as a MySQL database or table name and doubles any
        /// backtick inside, e.g. my`db becomes `my``db`, so the name cannot close the quoting
        /// early.
        /// </summary>
        private static string quoteIdentifier(string nome)
        {
            return "`" + (nome ?? "").Replace("`", "``") + "`";
        }

        // metodo per recuperare il costo ultimo nei vari negozi
        public DataTable getCostoArtCentri()
        { 
            // Lists the last cost of the current codice in each shop, one row per shop where the
            // article exists, labelled with the shop's Nomecentro.
            MySqlConnection connessione = null;
            DataTable dt = new DataTable();
            try
            {
                // Columns are added without a type, so they hold strings and the costs are stored
                // already formatted.
                dt.Columns.Add("puntovendita");
                dt.Columns.Add("costoultimo");
                dt.Columns.Add("costo2");

                // The master connection is opened first so the finally block has something to
                // close even when elenco_negozi has no rows; the first loop pass closes it again.
                connessione = new Connessione().connect_master(ip_server);
                DataTable tabella_id = elenco_negozi;
                for (int i = 0; i < tabella_id.Rows.Count; i++)
                {
                    // Closes the previous connection (the master on the first pass, then the
                    // previous shop) before opening the next, so only one connection is open at a
                    // time.
                    connessione.Close();
                    connessione = new Connessione().connect_shop(
                        tabella_id.Rows[i]["iplocal"].ToString(),
                        tabella_id.Rows[i]["nomedb"].ToString()
                        );
                    // A shop whose articolo table lacks this code returns no rows and so adds no
                    // line to the result.
                    string sql_select = "SELECT costoultimo from articolo where codice='" + codice.Replace("'","''") + "'";
                    MySqlCommand cmd_select = new MySqlCommand(sql_select, connessione);
                    MySqlDataReader rd = cmd_select.ExecuteReader();
                    while (rd.Read())
                    {
                       
                        DataRow row = dt.NewRow();
                        row["puntovendita"] = tabella_id.Rows[i]["Nomecentro"].ToString();
                        // A NULL cost counts as 0. N2 formats with the current culture and two
                        // decimals, e.g. 1234.5 gives "1.234,50" under an Italian culture and
                        // "1,234.50" under en-US.
                        double costo = rd["costoultimo"] == DBNull.Value ? 0 : Convert.ToDouble(rd["costoultimo"]);
                        row["costoultimo"] = string.Format("{0:N2}",costo); 
                        // costo2 starts as a copy of the same formatted cost.
                        row["costo2"] = string.Format("{0:N2}", costo); 
                        dt.Rows.Add(row);
                       
                    }
                    rd.Close();
                }
            }
            catch (Exception ex)
            {              
                throw ex;
            }
            finally
            {
                // Closes whichever connection is current when the loop ends or fails: the last
                // shop's, or the master's if no shop was opened.
                connessione.Close();
            }
            return dt;
        }

        // metodo per recuperare il limiti scorte  nei vari negozi
        public DataTable getLimitiScorteArtCentri()
        {
            MySqlConnection connessione = null;
            DataTable dt = new DataTable();
            try
            {
                dt.Columns.Add("puntovendita");
                dt.Columns.Add("scorta_min");
                dt.Columns.Add("scorta_max");

                connessione = new Connessione().connect_master(ip_server);
                DataTable tabella_id = elenco_negozi;
                for (int i = 0; i < tabella_id.Rows.Count; i++)
                {
                    connessione.Close();
                    connessione = new Connessione().connect_shop(
                        tabella_id.Rows[i]["iplocal"].ToString(),
                        tabella_id.Rows[i]["nomedb"].ToString()
                        );
                    string sql_select = "SELECT scorta_min,scorta_max from magazzino where codice='" + codice.Replace("'","''") + "'";
                    MySqlCommand cmd_select = new MySqlCommand(sql_select, connessione);
                    MySqlDataReader rd = cmd_select.ExecuteReader();
                    while (rd.Read())
                    {
                        DataRow row = dt.NewRow();
                        row["puntovendita"] = tabella_id.Rows[i]["Nomecentro"].ToString();
                        // NULL limits become empty text rather than 0, so an unset limit can be
                        // told apart from a zero one.
                        row["scorta_min"] = Convert.IsDBNull(rd["scorta_min"]) ? "" : Convert.ToString(rd["scorta_min"]?.ToString() ?? "");
                        row["scorta_max"] = Convert.IsDBNull(rd["scorta_max"]) ? "" : Convert.ToString(rd["scorta_max"]?.ToString() ?? "");
                        dt.Rows.Add(row);
                    }
                    rd.Close();
                }
            }
            catch (Exception ex)
            {              
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return dt;
        }
        /// <summary>
        /// Writes the article's instance fields to the master articolo row and the stock limits to
        /// magazzino. If the master row matched, it replays the same statements on every shop in
        /// elenco_negozi_tutti and calls elimina_log_ecommerce_Articolo. Returns true only in that
        /// case.
        /// </summary>
        public bool modificaArticolo(bool aggiorna_prezzo, bool aggiorna_costo_ultimo, DataTable centriselezionati)
        {
            MySqlConnection connessione = null;
            string sql = "";
            int righeInteressateMaster = 0;
            bool isRigaOk=false;
            try
            {
                connessione = new Connessione().connect_master(ip_server);
                
                // Field values are concatenated straight into the statement. Text fields pass
                // through escapeSql or a quote-doubling Replace, while the numeric and flag fields
                // are written as their ToString text.
                sql = "update articolo set blocca_prezzo_vendita=" + blocca_cambio_prezzo_vendita + ", idgruppo='" + escapeSql(idgruppo) + "',idsottogruppo='" + escapeSql(idsottogruppo) + "',valesempre_salv1="+valesempre_salv1+",valesempre_salv2="+valesempre_salv2+",codice_fatturazione='"+escapeSql(codice_fatturazione)+"',check_dispo="+check_dispo.ToString()+",sim="+sim.ToString()+",imei="+imei.ToString()+",target="+target.ToString()+",codicebarre='" + codice_barre.ToString().Replace("'","''") + "',descrizione='" + descrizione.ToString().Replace("'","''") + "',";
                sql += "etichetta_scontrino='" + descrizione_etichetta.ToString().Replace("'", "''") + "',famiglia='" + gruppo.ToString().Replace("'","''") + "',";
                sql += "categoria='" + sottogruppo.ToString().Replace("'", "''") + "',marca='" + marca.ToString().Replace("'", "''") + "',um='" + escapeSql(um) + "',";
                sql += "iva='" + iva_vendita + "',iva_acquisto='" + iva_acquisto + "',link='" + escapeSql(link) + "',note='" + escapeSql(note) + "',garanziai='" + escapeSql(GaranziaITA) + "',";
                sql += "garanziae='" + escapeSql(GaranziaEU) + "',vendita='" + escapeSql(Convert.ToString(vendita)) + "',scontrino='" + escapeSql(Convert.ToString(scontrino)) + "',visibile='" + visibile.ToString() + "',jit='" + escapeSql(jit) + "',paystore='" + tipoPaystore.ToString() + "',";
                sql += "blocca_cambio_prezzo='" + escapeSql(blocca_cambio_prezzo_daListino) + "',consentiCambioPrezzoVendita='" + consenti_cambio_prezzo_vendita + "',web='" + web + "',esporta_web='" + esportaWeb + "',visibile_web='" + visibileWeb + "',";
                sql += "foto_principale='" + imgPrincipale.ToString().Replace("'","''") + "',prezzo_web='" + prezzoWeb.ToString().Replace(",", ".") + "',descrizione_web='" + descrizioneWeb.Replace("'","''") + "',";
                sql += "serial='" + id_online_imgPrincipale + "',";
                sql += "artservizio='" + artServizio + "',prezzo_obblig='" + prezzo_obblig.ToString() + "',fatturads='" + fatt_ds.ToString() + "',clientepda='" + clientepda.ToString() + "',formula='" + escapeSql(formula1) + "',formula2='" + escapeSql(formula2) + "',salvadanaio='" + id_Salvadanaio1+ "',salvadanaio2='" + id_Salvadanaio2 + "',numtelefono='" + telefono.ToString() + "',escludi_da_vendita='"+escludi_da_vendita.ToString()+"',street_price='" + street_price.ToString().Replace(",", ".") + "',gift_card='"+giftCard+"'";
                // The last cost is written only on request. The decimal comma is swapped for a dot
                // so MySQL reads "12,50" as 12.50.
                if (aggiorna_costo_ultimo) 
                  sql+=", costoultimo='" + costo_ultimo.ToString().Replace(",",".") + "'";
                // The selling price goes into this statement only when no shop selection table is
                // passed. With a selection, this method leaves prezzo untouched.
                if (aggiorna_prezzo && centriselezionati == null)
                    sql+=", prezzo='" + prezzo_vendita.ToString().Replace(",",".") + "'";
                sql += " where codice='" + codice.Replace("'","''") + "'";
                MySqlCommand cmd = new MySqlCommand(sql, connessione);
                // The affected-row count of the article update alone decides whether shops are
                // updated and what the method returns.
                righeInteressateMaster = cmd.ExecuteNonQuery();

                string sql_update_qta = "update magazzino set ";
                sql_update_qta+="scorta_min='"+scorta_min.ToString()+"', scorta_max='"+scorta_max.ToString()+"',";
                // Stock value is recomputed as disponibilita times the article's costoultimo. It
                // must run after the article update so the subquery sees the new cost, e.g.
                // disponibilita 4 and costoultimo 12.50 give 50.
                sql_update_qta+="valesistenza=disponibilita*(select articolo.costoultimo from articolo where codice='"+codice.Replace("'","''")+"') where codice='" + codice.Replace("'", "''") + "'";
                cmd.CommandText = sql_update_qta;
                cmd.ExecuteNonQuery();
                // When no master row has this codice, isRigaOk stays false, nothing is sent to the
                // shops and the method returns false.
                if (righeInteressateMaster > 0)
                {
                  
                    isRigaOk = true;
                }
                
                //SCRIZIONE NEI NEGOZI DEL'UPDATE  
                if (isRigaOk)
                {
                    // Both statements are joined with ';' into one batch so each shop updates its
                    // articolo row before recomputing its own stock value.
                    sql = sql + ";" + sql_update_qta+";";

                    bool verifica_categoria = false;
                    // A group or subgroup name without a usable id (empty or "0") triggers an id
                    // lookup by name in the famiglia and categorie tables.
                    if (!gruppo.Equals("") && (idgruppo.Equals("") || idgruppo.Equals("0")))
                      verifica_categoria = true;
                    
                    if (!sottogruppo.Equals("") && (idsottogruppo.Equals("") || idsottogruppo.Equals("0")))
                      verifica_categoria = true;

                    if (verifica_categoria)
                    {
                        // The first statement sets idgruppo from famiglia by name. The second
                        // matches categorie on both name and that idgruppo, so the order of the
                        // two is required.
                        sql_update_qta = "update articolo as a join famiglia as f on a.famiglia=f.famiglia set a.idgruppo=f.id where a.famiglia<>'' and a.codice='" + codice.Replace("'", "''") + "';";
                        sql_update_qta += "update articolo as a join categorie as c on a.categoria = c.categoria and a.idgruppo = c.id_famiglia set a.idsottogruppo = c.id where a.idgruppo > 0 and a.categoria <> '' and a.codice='" + codice.Replace("'", "''") + "';";

                        cmd.CommandText = sql_update_qta;
                        cmd.ExecuteNonQuery();

                        // Appended to the shop batch so each shop resolves the ids against its own
                        // famiglia and categorie tables.
                        sql += sql_update_qta;
                    }

                    // Uses elenco_negozi_tutti as the shop list, unlike the cost-only update,
                    // which uses elenco_negozi.
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql);
                    // The e-commerce log entry for this code is deleted only after the shops have
                    // been sent the update.
                    elimina_log_ecommerce_Articolo(codice);

                }
                cmd.Dispose();
            }
            catch (Exception ex)
            { 
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return isRigaOk;
        }

        /// <summary>
        /// Bulk-edits the articles listed in codart through the caller's command, so it uses the
        /// caller's connection. Each text argument left empty means "leave that column unchanged".
        /// Returns the SQL it ran so the caller can replay it elsewhere.
        /// </summary>
        public string modifica_info_Articoli_(string codart, string vendita, string visibile, string scontrino, string jit,string scariconegativo,string imei,string sim,string tel,string cambioPrzV,string cambioPrzVListino,bool modif_salv_1, string formula_salv_1, int idSalv_1, int vale_s_1, bool modif_salv_2, string formula_salv_2, int idSalv_2, int vale_s_2,MySqlCommand command_master,string bloccacambioprezzo)
        {
            string sql = "";
            try
            {
                //codice articolo        
                sql = "update articolo set codice=codice";

                //condizioni            
                if (!vendita.Equals(""))
                {
                    sql += ",vendita='" + escapeSql(vendita)  + "'";
                }

                if (!visibile.Equals(""))
                {
                    // Only "NO" hides the article; any other non-empty value sets visibile to 1.
                    if (visibile.Equals("NO"))
                        visibile="0";
                    else visibile="1";

                    sql += ", visibile='" + visibile + "'";
                }

                if(!scontrino.Equals(""))
                  sql += ", scontrino='" + escapeSql(scontrino) + "'";

                if(!jit.Equals(""))
                  sql += ", jit='" + escapeSql(jit) + "'";

                if (!scariconegativo.Equals(""))
                {
                    // The mapping is inverted: "SI" (negative unloading allowed) stores
                    // check_dispo 0, and any other value stores 1.
                    if (scariconegativo.Equals("SI"))
                        scariconegativo="0";
                    else scariconegativo="1";

                    sql += ", check_dispo='" + scariconegativo + "'";
                }

                if (!imei.Equals(""))
                {
                    // "SI" stores 1 and any other non-empty value stores 0; the sim, tel,
                    // cambioPrzV and bloccacambioprezzo flags below follow the same rule.
                    if (imei.Equals("SI"))
                        imei="1";
                    else
                        imei="0";

                    sql += ", imei='" + imei+ "'";
                }

                if (!sim.Equals(""))
                {
                    if (sim.Equals("SI"))
                        sim="1";
                    else
                        sim="0";

                    sql += ", sim='" + sim + "'";
                }

                if (!tel.Equals(""))
                {
                    if (tel.Equals("SI"))
                        tel="1";
                    else
                        tel="0";

                    sql += ", numtelefono='" + tel + "'";
                }

                // The list-price lock is stored as given (for example SI/NO), not converted to
                // 0/1.
                if (!cambioPrzVListino.Equals(""))                 
                      sql += ", blocca_cambio_prezzo='" + escapeSql(cambioPrzVListino) + "'";

                if (!cambioPrzV.Equals(""))
                {
                    if (cambioPrzV.Equals("SI"))
                        cambioPrzV="1";
                    else
                        cambioPrzV="0";

                    sql += ", consentiCambioPrezzoVendita='" + cambioPrzV + "'";
                }

                if (!bloccacambioprezzo.Equals(""))
                {
                    if (bloccacambioprezzo.Equals("SI"))
                        bloccacambioprezzo="1";
                    else
                        bloccacambioprezzo="0";

                    sql += ", blocca_prezzo_vendita='" + bloccacambioprezzo + "'";
                }

                // The formula, piggy-bank id and always-valid flag for the first piggy bank are
                // written together, and only when modif_salv_1 is set; the second piggy bank works
                // the same way.
                if (modif_salv_1)
                {
                    sql += ",formula = '" + escapeSql(formula_salv_1) + "'";
                    sql += ",salvadanaio = '" + idSalv_1.ToString() + "'";
                    sql += ",valesempre_salv1=" + vale_s_1.ToString();

                }
                if (modif_salv_2)
                {
                    sql += ",formula2 = '" + escapeSql(formula_salv_2) + "'";
                    sql += ",salvadanaio2 = '" + idSalv_2.ToString() + "'";
                    sql += ",valesempre_salv2=" + vale_s_2.ToString();
                }
                // codart is appended as it stands, so it must already be a parenthesised SQL list
                // such as ('A1','B2').
                sql += " where codice in " + codart ;

                command_master.CommandText=sql;
                command_master.ExecuteNonQuery();

                return sql;
            }
            catch (Exception ex)
            {             
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally { }
        }

        /// <summary>
        /// Updates only the last cost on the master, then recomputes the stock value from it. If
        /// the article row matched, it replays both statements on the shops in elenco_negozi.
        /// </summary>
        public bool modificaCostoUltimoArticolo()
        {
            MySqlConnection connessione = null;
            string sql = "";
            int righeInteressateMaster = 0;
            bool isRigaOk = false;
            try
            {
                connessione = new Connessione().connect_master(ip_server);

                // The decimal comma is swapped for a dot, e.g. 7,30 is written as '7.30'.
                sql = "update articolo set costoultimo='" + costo_ultimo.ToString().Replace(",", ".") + "'";
                sql += " where codice='" + codice.Replace("'", "''") + "'";
                MySqlCommand cmd = new MySqlCommand(sql, connessione);
                righeInteressateMaster = cmd.ExecuteNonQuery();
                // Runs after the cost update so the subquery multiplies disponibilita by the new
                // cost.
                string sql_mov = "update magazzino set valesistenza=disponibilita*(select articolo.costoultimo from articolo where codice='" + codice.Replace("'", "''") + "') where codice='" + codice.Replace("'", "''") + "'";
                cmd.CommandText = sql_mov;
                cmd.ExecuteNonQuery();
                if (righeInteressateMaster > 0)
                {
                    
                    isRigaOk = true;
                }
                cmd.Dispose();

                if (isRigaOk)
                {
                    // The cost statement is sent before the stock-value statement so each shop
                    // computes valesistenza from its updated cost.
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);
                    new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql_mov);
                }
            }
            catch (Exception ex)
            {              
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return isRigaOk;
        }

        // metodo per visulizzare la tabella articoli per la modifica in lotto
        public DataTable dammi_tuttiarticoli()
        {
            // Loads every column of every article from the master for batch editing. The
            // connection is closed right after the fill.
            MySqlConnection connessione = new Connessione().connect_master(ip_server);

            DataTable dt = new DataTable();
            string sql = "select * from articolo as a ";
            MySqlDataAdapter dad = new MySqlDataAdapter(sql, connessione);
            dad.Fill(dt);
            connessione.Close();
            return dt;
        }

        // metodo per interrogare elenco articoli per ricerca
        public DataTable getElencoArticoli(string insieme, string mag_da = "",string mag_a = "")
        {
            // Searches master articles with the instance fields as filters and returns the
            // matches. If nothing is found it retries with the code matched against the barcode,
            // then against ean_articoli. When both mag_da and mag_a are given, it returns only
            // articles in stock in mag_da, together with the stock in both warehouses.
            MySqlConnection connessione = null;
            DataTable dt = new DataTable();
           
            string m = "";
            string sql = "";
            try
            {
                connessione = new Connessione().connect_master(ip_server);

                // Each filter adds an " and ..." fragment to m, which is later placed after "where
                // 1=1".
                if (!descrizione.Equals(""))
                {
                    m = m + " and a.descrizione like '%" +  descrizione.Replace("'","''")+ "%'";
                }

                // Both "---" and empty mean no filter on group, subgroup or brand.
                if (!gruppo.Equals("---") && !gruppo.Equals(""))
                {
                    m = m + " and a.famiglia ='" +  gruppo.Replace("'","''") + "'";
                }

                if (!sottogruppo.Equals("---") && !sottogruppo.Equals(""))
                {
                    m = m + " and a.categoria='" + sottogruppo.Replace("'","''") + "'";
                }

                if (!marca.Equals("---") && !marca.Equals(""))
                {
                    m = m + " and marca ='" + marca.Replace("'","''") + "'";
                }

                //altri filtri
                if (visibile == 0 || visibile == 1)
                {
                    if (visibile == 1)
                    {
                        m += " and a.visibile='1'";
                    }
                    else
                	{
                        m += " and a.visibile='0'";
                	}
                        
                }
                if(!jit.Equals(""))
                {
                    // "SI" filters jit='SI' and any other non-empty value filters jit='NO'.
                    if (jit.Equals("SI"))
                    {
                        m += " and jit='SI'";
                    }
                    else
                        m += " and jit='NO'";
                }

                if (!blocca_cambio_prezzo_daListino.Equals(""))
                {
                    if (blocca_cambio_prezzo_daListino.Equals("SI"))
                    {
                        m += " and blocca_cambio_prezzo='SI'";
                    }
                    else
                        m += " and blocca_cambio_prezzo='NO'";

                }
                if (artServizio == 0 || artServizio == 1)
                {
                    if (artServizio == 1)
                    {
                        m+=" and artservizio='1'";                      
                    }
                    else
                        m+=" and artservizio='0'";
                }
                if (isTarget == 0 || isTarget == 1)
                {
                    if (isTarget == 1)
                    {
                        m += " and target='1'";
                    }
                    else
                        m += " and target='0'";
                }
                if (consenti_cambio_prezzo_vendita == 0 || consenti_cambio_prezzo_vendita == 1)
                {
                    if (consenti_cambio_prezzo_vendita == 1)
                    {
                        m += " and consentiCambioPrezzoVendita='1'";
                    }
                    else
                        m += " and consentiCambioPrezzoVendita='0'";
                }
                // Scarico negativo
                if (!scarico_negativo_ricerca.Equals(""))
                {
                    // The comparison ignores case, and "SI" maps to check_dispo 0, matching how
                    // the bulk edit stores this flag.
                    if (scarico_negativo_ricerca.Equals("SI",StringComparison.OrdinalIgnoreCase))
                    {
                        m += " and check_dispo='0'";
                    }
                    else
                        m += " and check_dispo='1'";

                }
                // fine altri filtri

                string t = "";
                // The code is matched as a substring unless ricerca_esatta asks for an exact
                // match.
                if (!codice.Equals("") && !ricerca_esatta)
                {
                    t = " and a.codice like '%" + codice.Replace("'","''") + "%'";                  
                }
                else if (!codice.Equals(""))
                {
                    t = " and a.codice = '" + codice.Replace("'", "''") + "'";                   
                }

                // Without warehouse names it returns a fixed list of columns. With them, the inner
                // query keeps articles with positive Disponibilita in mag_da as dispo_da, and the
                // outer join adds mag_a's Disponibilita as dispo_a.
                if (mag_da.Equals("") && mag_a.Equals(""))
                {
                    sql = "select codice_fatturazione,codice,codicebarre,descrizione,costoultimo,famiglia,categoria,marca,iva_acquisto,iva,jit from articolo as a";
                }
                else
                    sql = "select a.*,m.Disponibilita as dispo_a from (select a.*,m.Disponibilita as dispo_da from articolo as a join " + quoteIdentifier(mag_da) + ".magazzino as m on a.codice=m.codice where m.Disponibilita>0) as a join " + quoteIdentifier(mag_a) + ".magazzino as m on a.codice=m.codice";
                
                // insieme must be numeric text or empty, since Convert.ToInt32 throws on other
                // text. A value above 0 keeps only articles in that set.
                if (!insieme.Equals("") && Convert.ToInt32(insieme)>0)
                  sql+=" join (select * from insiemi_articoli where id_insieme=" + Convert.ToInt32(insieme) + ") as i on a.codice=i.codart";
                
                 sql += " where 1=1 " + m + " " + t+ " order by codice,descrizione";              
                
                MySqlDataAdapter dad = new MySqlDataAdapter(sql, connessione);
                // The invariant culture keeps any later string comparisons or formatting done on
                // the table independent of the user's regional settings.
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                dad.Fill(dt);
                // First fallback: the code is retried as a barcode substring. The retry does not
                // join insiemi_articoli, so the set filter no longer applies.
                if (!(dt.Rows.Count >0))
                {
                    if (!codice.Equals(""))
                        t = " and codiceBarre like '%" + codice.Replace("'","''")  + "%'";

                    if (mag_da.Equals("") && mag_a.Equals(""))
                    {
                        sql = "select codice_fatturazione,codice,codicebarre,descrizione,costoultimo,famiglia,categoria,marca,iva_acquisto,iva,jit from articolo as a where 1=1 " + m + " " + t + " order by codice,descrizione";
                    }
                    else
                        sql = "select a.*,m.Disponibilita as dispo_a from (select a.*,m.Disponibilita as dispo_da from articolo as a join " + quoteIdentifier(mag_da) + ".magazzino as m on a.codice=m.codice where m.Disponibilita>0) as a join " + quoteIdentifier(mag_a) + ".magazzino as m on a.codice=m.codice where 1=1 " + m + " " + t + " order by codice,descrizione";

                    
                    dad = new MySqlDataAdapter(sql, connessione);
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    dad.Fill(dt);
                }
                // Second fallback: looks up the code in ean_articoli. The m fragment starts with "
                // and", so it can follow the LIKE directly. The code and set filters are not
                // reapplied here.
                if (dt.Rows.Count<=0 && !codice.Equals(""))
                {   
                    //recupero il codice articolo da eancomposite
                    if (mag_da.Equals("") && mag_a.Equals(""))
                    {
                        sql = "select a.codice_fatturazione,a.codice,codicebarre,descrizione,costoultimo,famiglia,categoria,marca,iva_acquisto,iva,jit from articolo as a join ean_articoli as e on a.codice=e.codice where e.ean like '%" + codice.Replace("'","''") + "%'" + m + " order by codice,descrizione";
                    }
                    else
                        sql = "select a.*,m.Disponibilita as dispo_a from (select a.*,m.Disponibilita as dispo_da from articolo as a join " + quoteIdentifier(mag_da) + ".magazzino as m on a.codice=m.codice where m.Disponibilita>0) as a join " + quoteIdentifier(mag_a) + ".magazzino as m on a.codice=m.codice join ean_articoli as e on a.codice=e.codice where e.ean like '%" + codice.Replace("'","''") + "%'" + m + " order by codice,descrizione";                   
                    
                    dad = new MySqlDataAdapter(sql, connessione);
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    dad.Fill(dt);
                }
                dad.Dispose();
            }
            catch (Exception ex)
            {    
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return dt;
        }
        //filtro articoli per App Mobile
        public DataTable getElencoArticoli_ricerca(string art_classif_zalrovia)
        {
            // Lists master articles for the mobile app, with flags turned into SI/NO text and the
            // titles of both piggy banks attached. The only filters are classification, service
            // and target.
            MySqlConnection connessione = null;
            DataTable dt = new DataTable();

            string m = "";
            string sql = "";
            try
            {
                connessione = new Connessione().connect_master(ip_server);
                
                #region filtri 
                // "SI" keeps rows whose idgruppo compares below '0', "NO" keeps the rest, and any
                // other value applies no classification filter.
                if (art_classif_zalrovia.Equals("SI"))
                {
                    // m is built without a leading "and", so the joiner is added only when a
                    // condition is already present and a WHERE is emitted only when m is not
                    // empty.
                    if (!m.Equals("")) m += " and ";
                    m += "a.idgruppo <'0'";
                }
                else if (art_classif_zalrovia.Equals("NO"))
                {
                    if (!m.Equals("")) m += " and ";
                    m += "a.idgruppo >='0'";
                }
                if (artServizio == 0 || artServizio == 1)
                {
                    if (artServizio == 1)
                    {
                        if (!m.Equals("")) m += " and ";
                        m += "artservizio='1'";
                    }
                    else
                    {
                        if (!m.Equals("")) m += " and ";
                        m += "artservizio='0'";
                    }
                }
                if (isTarget == 0 || isTarget == 1)
                {
                    if (isTarget == 1)
                    {
                        if (!m.Equals("")) m += " and ";
                        m += "target='1'";
                    }
                    else
                    {
                        if (!m.Equals("")) m += " and ";
                        m += "target='0'";
                    }

                }
                #endregion

                sql = "select* from(";
                sql += " select elenco2.*,s2.titolo as salvadanaio_2 from (";
                sql += " select elenco.*, s1.titolo as salvadanaio_1 from (";
                // scaricoNegativo is the inverse of check_dispo, e.g. check_dispo 1 shows 'NO',
                // consistent with how the bulk edit stores the flag.
                sql += " select codice, codicebarre, codice_fatturazione, descrizione, costoultimo, prezzo, famiglia, categoria, marca, idgruppo, idsottogruppo, visibile,if (web = 1,'SI','NO') as web,descrizione_web,prezzo_web,visibile_web,jit,artservizio,iva,iva_acquisto,if (imei = 1,'SI','NO') as imei,if (sim = 1,'SI','NO') as sim,if (numtelefono = 1,'SI','NO') as numtelefono,if (fatturads = 1,'SI','NO') as fatturads,salvadanaio,formula,salvadanaio2,formula2,if (check_dispo = 1,'NO','SI') as scaricoNegativo,if(blocca_prezzo_vendita=1,'SI','NO') as bloccaprezzovendita,if(consentiCambioPrezzoVendita=1,'SI','NO') as consentiCambioPrezzoVendita ";
                sql += " from articolo as a ";
                if (!m.Equals("")) sql = sql + " where " + m;
                sql += " ) as elenco";
                // The left joins keep articles with no matching piggy bank and give them a null
                // title in salvadanaio_1 or salvadanaio_2.
                sql += " left join(select id, titolo from tabella_salvadanai) as s1 on s1.id = elenco.salvadanaio) as elenco2";
                sql += " left join(select id, titolo from tabella_salvadanai) as s2 on s2.id = elenco2.salvadanaio2) as elenco3";
                 sql += " order by codice,descrizione";

                MySqlDataAdapter dad = new MySqlDataAdapter(sql, connessione);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                dad.Fill(dt);
               
                dad.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                connessione.Close();
            }
            return dt;
        }

        //filtro articoli per giacenze

        public DataTable dammi_articolimovimentati_filtri_multipli(ArrayList elenco_filtri, daticentri magazzino,MySqlConnection connessione,
            string movimentati_dal, string movimentati_al)
        {
            DataTable dt = new DataTable();
            // Each element of elenco_filtri is a ready SQL condition, and the elements are
            // combined with OR, e.g. two filters give "(f1) or (f2)". The caller owns the
            // connection, which stays open.
            string sql = " select a.* from (select * from articolo where ";
            int i = 1;
            foreach (string m in elenco_filtri)
            {
                if (i == 1) sql += "(" + m + ")";
                else if (i > 1) sql += " or (" + m + ")";
                i++;
            }
            // With no start date, any article that appears in dettagli_carscar qualifies.
            // Otherwise it must appear in a document dated within the range, with header and
            // detail matched on both id and centre.
            if (movimentati_dal.Equals(""))
                sql += ") as a join (select distinct codice from dettagli_carscar) as d on a.codice=d.codice";
            else
                 sql += ") as a join (select distinct codice from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where c.datadoc>='"
                     + Convert.ToDateTime(movimentati_dal).ToString("yyyyMMdd") + "' and c.datadoc<='" +
                     Convert.ToDateTime(movimentati_al).ToString("yyyyMMdd") + "') as d on a.codice=d.codice";

            MySqlDataAdapter dad = new MySqlDataAdapter(sql, connessione);
            dad.Fill(dt);
            return dt;
        }

        /// <summary>
        /// Lists articles for the stock report from the master when obj_mag is null, or from that
        /// shop's database otherwise. In a shop, only articles that appear in its dettagli_carscar
        /// are kept.
        /// </summary>
        public DataTable getElencoArticoli_for_giacenze(string insieme, daticentri obj_mag)
        {
            MySqlConnection connessione = null;
            DataTable dt = new DataTable();
            string m = "";
            string sql = "";
            try
            {
                #region connessione
                if (obj_mag == null)
                   connessione = new Connessione().connect_master(ip_server); 
                else
                    connessione = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
               
              
                #endregion
                #region filtri
                if (!codice.Equals(""))
                {
                    // A code filter matches either the article code or the barcode as a substring.
                    m = m + " and (codice like '%" + codice.Replace("'", "''") + "%' or codicebarre like '%" + codice.Replace("'", "''") + "%')";
                }
                if (!descrizione.Equals(""))
                {
                    m = m + " and descrizione like '%" + descrizione.Replace("'", "''") + "%'";
                }

                if (!gruppo.Equals("---") && !gruppo.Equals(""))
                {
                    m = m + " and famiglia ='" + gruppo.Replace("'", "''") + "'";
                }

                if (!sottogruppo.Equals("---") && !sottogruppo.Equals(""))
                {
                    m = m + " and categoria='" + sottogruppo.Replace("'", "''") + "'";
                }

                if (!marca.Equals("---") && !marca.Equals(""))
                {
                    m = m + " and marca ='" + marca.Replace("'", "''") + "'";
                }

                //altri filtri
                if (visibile == 0 || visibile == 1)
                {
                    if (visibile == 1)
                    {
                        m += " and visibile='1'";
                    }
                    else
                    {
                        m += " and visibile='0'";
                    }

                }
                if (!jit.Equals(""))
                {
                    if (jit.Equals("SI"))
                    {
                        m += " and jit='SI'";
                    }
                    else
                        m += " and jit='NO'";
                }

                if (!blocca_cambio_prezzo_daListino.Equals(""))
                {
                    if (blocca_cambio_prezzo_daListino.Equals("SI"))
                    {
                        m += " and blocca_cambio_prezzo='SI'";
                    }
                    else
                        m += " and blocca_cambio_prezzo='NO'";

                }
                if (artServizio == 0 || artServizio == 1)
                {
                    if (artServizio == 1)
                    {
                        m += " and artservizio='1'";
                    }
                    else
                        m += " and artservizio='0'";
                }
                if (isTarget == 0 || isTarget == 1)
                {
                    if (isTarget == 1)
                    {
                        m += " and target='1'";
                    }
                    else
                        m += "and target='0'";
                }
               
                #endregion

                if (obj_mag != null)
                {
                    // 'vis'='0' compares two different strings and so yields a constant 0 column
                    // named vis.
                    sql = "select a.* from (select iva_acquisto,iva,codice,codiceBarre,descrizione,'vis'='0' as vis,famiglia,categoria,marca from articolo ";
                    if (!insieme.Equals("") && Convert.ToInt32(insieme) > 0)
                        sql += " join (select * from insiemi_articoli where id_insieme=" + Convert.ToInt32(insieme) + ") as i on articolo.codice=i.codart";
                    sql += " where 1=1 " + m + "  order by codice,descrizione) as a join(select distinct codice from dettagli_carscar) as dett on a.codice = dett.codice";
                }
                else
                {
                    sql = "select iva_acquisto,iva,codice,codiceBarre,descrizione,'vis'='0' as vis,famiglia,categoria,marca from articolo ";
                    if (!insieme.Equals("") && Convert.ToInt32(insieme) > 0)
                        sql += " join (select * from insiemi_articoli where id_insieme=" + Convert.ToInt32(insieme) + ") as i on articolo.codice=i.codart";
                    sql += " where 1=1 " + m + "  order by codice,descrizione";
                }

                MySqlDataAdapter dad = new MySqlDataAdapter(sql, connessione);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                dad.Fill(dt);
                dad.Dispose();
            }
            catch (Exception ex)
            {             
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                // The connection is closed and disposed here whether the query succeeded or not.
                connessione.Close();
                connessione.Dispose();
            }
            return dt;
        }
    }
}
