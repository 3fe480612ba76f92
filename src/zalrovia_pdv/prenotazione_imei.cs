/*
 * Manages IMEI reservations in a MySQL shop database. It lists reservations filtered by state,
 * reserves and releases an IMEI, loads one reservation's details into public fields, and sends a
 * sale's qualifying lines to another point of sale through the ws_servercliente service. Every
 * method opens its own connection through connect_shop, using the iplocal and nomedb given to the
 * constructor. Reserving and releasing first write prenotazione_imei and then imei_caricati
 * locally. After that, the service is notified, or the same SQL text is handed to
 * db_utility_pdv.insert_sql or DB_Utility.scriviInSql. The three public fields are assigned only
 * by dammi_datiprenotazione, so callers read them after calling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Globalization;

namespace AlraLix.zalrovia_pdv
{
    public class prenotazione_imei
    {
        /// <summary>
        /// Shop table passed to DB_Utility and daticentri when sblocca_imei writes without a
        /// service URL. It stays null with the three-argument constructor.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        string iplocal = "";
        string nomedb = "";
        bool installazione_locale=false;
        /// <summary>
        /// Starts as the construction time. It keeps that value until dammi_datiprenotazione finds
        /// a matching row.
        /// </summary>
        public DateTime data_prenotazione = DateTime.Now;
        public string operatore_prenotazione = "";
        public string idoperatore_prenotazione = "";

        /// <summary>
        /// Leaves elenco_negozi_tutti null, and that null is what sblocca_imei's no-URL branch then
        /// passes on.
        /// </summary>
        public prenotazione_imei(string iplocal, string nomedb,bool installazione_locale)
        {
            this.iplocal = iplocal;
            this.nomedb = nomedb;
            this.installazione_locale = installazione_locale;
        }

        public prenotazione_imei(string iplocal, string nomedb, bool installazione_locale,DataTable elenco_negozi_tutti)
        {
            this.iplocal = iplocal;
            this.nomedb = nomedb;
            this.installazione_locale = installazione_locale;
            this.elenco_negozi_tutti = (elenco_negozi_tutti);
        }

        /// <summary>
        /// Lets only integer text into concatenated SQL by parsing it as a long and printing it
        /// back. For example, " 42 " becomes "42" and "-7" stays "-7". "4a" throws FormatException,
        /// a value beyond the long range throws OverflowException, and null throws
        /// ArgumentNullException.
        /// </summary>
        private static string numero_sql(string valore)
        {
            return long.Parse(valore, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Each true flag appends its own AND condition, so flags combine by intersection. With
        /// bloccati and sbloccati both true, prenotazione_sbloccata must be 0 and 1 at once, so no
        /// rows come back. With all flags false, nothing is filtered. On any error the message goes
        /// to standard error and the table is returned as filled so far, often empty.
        /// </summary>
        public DataTable dammi_imei_prenotazione(bool bloccati,bool sbloccati,bool venduti)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new MySqlConnection();
            try
            {
                VodaPcConnection.Connessione obj_con = new VodaPcConnection.Connessione();
                cn = obj_con.connect_shop(iplocal, nomedb);
                // The inner join drops reservations whose IMEI is not in imei_caricati. The left
                // joins keep rows that have no document or no shop name, with those columns null.
                string query = "select p.* from (select p.*,c.documento,c.numerodoc,c.datadoc,d.NomeCentro from (SELECT p.*,id_doc,idcentro,stato,p.id as id_prenotazione FROM `prenotazione_imei` as p join imei_caricati as i on p.imei_prenotato=i.imei) as p left JOIN carscar as c on p.id_doc = c.id and p.idcentro = c.idcentro  left join daticentri as d on p.idcentro_prenota=d.numcodice where 1=1";
                if (bloccati == true)
                {
                    query = query + " and prenotazione_sbloccata=0 and stato=-1";
                }
                if(sbloccati == true)
                {
                    query = query + " and prenotazione_sbloccata=1 and stato>=0";
                }
                if (venduti == true)
                {
                    query = query + " and stato=0 and prenotazione_sbloccata=0 and id_doc<>0";
                }
                // Keeps only the row whose id is the highest for its imei_prenotato. The filters
                // run before this join, so an IMEI whose newest reservation fails a filter
                // disappears entirely, even if an older reservation would match.
                query = query + ") as p join (select max(id) as id from prenotazione_imei group by imei_prenotato) as p2 on p.id = p2.id";
                MySqlDataAdapter ad = new MySqlDataAdapter(query, cn);
                ad.Fill(dt);
                ad.Dispose();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                // If connect_shop threw, cn is still the blank connection from the start of the
                // method, and it is closed that way.
                cn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns true as soon as both local updates have run. The service outcome and the
        /// replication step never turn that back to false. If url_servercliente is null, Equals
        /// throws after the flag is set, so the outer catch logs the error and true is still
        /// returned.
        /// </summary>
        public bool sblocca_imei(string id_prenotazione,string imei,string id_operatore,string operatore,string idcentro,string codice, string url_servercliente)
        {
            bool bool_blocca = false;
            MySqlConnection cn = new MySqlConnection();
            try
            {
                VodaPcConnection.Connessione obj_con = new VodaPcConnection.Connessione();
                cn = obj_con.connect_shop(iplocal, nomedb);
                MySqlCommand cm = cn.CreateCommand();
                // Backslashes and single quotes are doubled so the text values stay inside their
                // MySQL literals. id_operatore must pass numero_sql, otherwise nothing is updated.
                string query = "update prenotazione_imei set operatore_sblocca='" + operatore.Replace("\\", "\\\\").Replace("'", "''") + "',prenotazione_sbloccata=1,data_sblocco=now(),idoperatore_sblocca=" + numero_sql(id_operatore) + " where id='" + id_prenotazione.Replace("\\", "\\\\").Replace("'", "''") + "'";
                cm.CommandText = query;
                cm.ExecuteNonQuery();
                // Runs after the reservation update. If it fails, the reservation stays released
                // while the IMEI keeps its old state, and the method returns false.
                string query_imei = "update imei_caricati set stato=1,id_prenotazione=null where imei='" + imei.Replace("\\", "\\\\").Replace("'", "''") + "'";
                cm.CommandText = query_imei;
                cm.ExecuteNonQuery();
                cm.Dispose();
                bool_blocca = true;
                // With a URL, the service is told about the release. If it answers false or
                // throws, both SQL strings are queued through insert_sql on the still-open
                // command.
                if (url_servercliente.Equals("")==false)
                {
                    try
                    {
                        AlraLix.ws_servercliente.Service1 obj_wsmypos = new AlraLix.ws_servercliente.Service1();
                        obj_wsmypos.Url = url_servercliente;
                        if (obj_wsmypos.sblocca_imei(idcentro, imei, codice, id_operatore, operatore, id_prenotazione) == true)
                        {
                            bool_blocca = true;
                        }
                        else
                        {
                            db_utility_pdv obj_dbutility_pdvloc = new db_utility_pdv();
                            obj_dbutility_pdvloc.insert_sql(query, cm);
                            obj_dbutility_pdvloc.insert_sql(query_imei, cm);
                        }
                        // The finally block closes cn again after this early close.
                        cn.Close();
                    }
                    catch (Exception)
                    {
                        db_utility_pdv obj_dbutility_pdvloc = new db_utility_pdv();
                        obj_dbutility_pdvloc.insert_sql(query, cm);
                        obj_dbutility_pdvloc.insert_sql(query_imei, cm);
                    }
                }
                else
                {
                    try
                    {
                        // Without a URL, both statements go to the shop that
                        // caricaMagazzinoPercodice loads for idcentro. Any exception here is
                        // ignored.
                        DB_Utility obj_dbutility = new DB_Utility(iplocal, elenco_negozi_tutti);
                        daticentri obj_magazzini = new daticentri(elenco_negozi_tutti);
                        obj_magazzini.caricaMagazzinoPercodice(idcentro);
                        obj_dbutility.scriviInSql(query, obj_magazzini);
                        obj_dbutility.scriviInSql(query_imei, obj_magazzini);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                cn.Close();
            }
            return bool_blocca;
        }

        /// <summary>
        /// Has no catch, so connection and query errors reach the caller. If no row matches, the
        /// fields keep their previous values. If several rows match, the last one read wins.
        /// </summary>
        public void dammi_datiprenotazione(string id_prenotazione)
        {
            VodaPcConnection.Connessione obj_con = new VodaPcConnection.Connessione();
            MySqlConnection cn = obj_con.connect_shop(iplocal, nomedb);
            MySqlCommand cm = cn.CreateCommand();
            string query = "select data_prenotazione,idoperatore_prenota,operatore from prenotazione_imei where id=@id_prenotazione";
            cm.CommandText = query;
            cm.Parameters.AddWithValue("@id_prenotazione", id_prenotazione);
            MySqlDataReader dr = cm.ExecuteReader();
            while (dr.Read())
            {
                // A null date becomes 1 January 2000, whether the current culture reads the text
                // day-first or month-first.
                data_prenotazione = Convert.IsDBNull(dr["data_prenotazione"]) == true ? Convert.ToDateTime("01/01/2000") : Convert.ToDateTime(dr["data_prenotazione"]);
                // A SQL NULL arrives as DBNull rather than null, and its ToString is empty, so the
                // field still becomes "".
                idoperatore_prenotazione = dr["idoperatore_prenota"] == null ? "" : dr["idoperatore_prenota"].ToString();
                operatore_prenotazione = dr["operatore"] == null ? "" : dr["operatore"].ToString();
            }
            dr.Close();
            cn.Close();
        }

        /// <summary>
        /// Collects the lines of sale id at idcentro that have a nonzero salvadanai_vendite value
        /// linked to a tabella_salvadanai row with galrotro = 1. It sends them to the service only
        /// when there is at least one. A positive service result marks carscar.tr_altropdv = 1
        /// locally and queues the same update through insert_sql. Errors are not caught.
        /// </summary>
        public void trasferisci_vendita_altropdv(string id,string idcentro,string idcentro_altropdv,string idoperatore,string operatore, string url_wscliente,string iva_traltropdv,string doc_venditaaltropdv)
        {
            VodaPcConnection.Connessione obj_con = new VodaPcConnection.Connessione();
            MySqlConnection cn = obj_con.connect_shop(iplocal, nomedb);
            MySqlCommand cm = cn.CreateCommand();
            // Flips the sign when the linked tabella_salvadanai.valore is '-'. For example, a line
            // value of 50 is sent as -50.
            string query = "select d.imei,d.codice_iva,d.codice,d.desc_articolo, if (t.valore='-',d.valore*-1,d.valore) as valore from (select d.imei,d.codice_iva,d.codice,d.desc_articolo,s.valore,s.id_salvadanaio from dettagli_carscar as d join salvadanai_vendite as s on ";
            query = query + "d.CodiceOrdine=s.codiceordine and d.idcentro=s.idcentro and d.id_riga=s.id_riga where d.codiceordine=@id and d.idcentro=@idcentro and s.valore<>0) as d join tabella_salvadanai as t on d.id_salvadanaio = t.id where t.galrotro = 1";
            cm.CommandText = query;
            cm.Parameters.AddWithValue("@id", id);
            cm.Parameters.AddWithValue("@idcentro", idcentro);
            List<string> lista_articoli = new List<string>();
            MySqlDataReader dr = cm.ExecuteReader();
                while(dr.Read())
                {
                    // Each line is packed as "codice;desc_articolo;valore;codice_iva;imei", and
                    // the service receives these strings as an array.
                    lista_articoli.Add((dr["codice"] == null ? "" : dr["codice"].ToString()) + ";" +
                        (dr["desc_articolo"] == null ? "" : dr["desc_articolo"].ToString()) + ";" +
                        (dr["valore"] == null ? "" : dr["valore"].ToString()) + ";" +
                        (dr["codice_iva"] == null ? "" : dr["codice_iva"].ToString()) + ";" +
                        (dr["imei"] == null ? "" : dr["imei"].ToString()));
                }
            dr.Close();
            // Clears @id and @idcentro so the reused command carries only the update text that
            // follows.
            cm.Parameters.Clear();
            if(lista_articoli.Count>0)
            {
                AlraLix.ws_servercliente.Service1 obj_ws = new AlraLix.ws_servercliente.Service1();
                    obj_ws.Url = url_wscliente;
                    int esito_trasferimento = obj_ws.trasferimento_vendita_altropdv(id, idcentro, lista_articoli.ToArray(), idcentro_altropdv,idoperatore,operatore,iva_traltropdv,doc_venditaaltropdv);
                    if(esito_trasferimento>0)
                    {
                        // id and idcentro must be integer text here. Otherwise numero_sql throws
                        // after the service has already accepted the transfer.
                        query = "update carscar set tr_altropdv=1 where id=" + numero_sql(id) + " and idcentro=" + numero_sql(idcentro);
                        cm.CommandText = query;
                        cm.ExecuteNonQuery();
                        db_utility_pdv obj_dblocal = new db_utility_pdv();
                        obj_dblocal.insert_sql(query, cm);
                    }

            }
            cn.Close();
        }

        /// <summary>
        /// Local reservations use negative ids. The new id is one below the smallest negative id,
        /// or -1 when there is none. For example, with ids -1 and -4 present, the new id is -5.
        /// After the two local writes, the result is true in every branch. tipo_prenotazione 1
        /// notifies the service, 2 only queues the SQL, and any other value stops after the local
        /// writes.
        /// </summary>
        public bool prenota_imei_locale (string idcentro,string codice,string imei,string id_operatore,string operatore, string url_servercliente,int tipo_prenotazione)
        {
            bool bool_blocca = false;
            int id_prenotazioneloc = 0;
            try
            {
                VodaPcConnection.Connessione obj_con = new VodaPcConnection.Connessione();
                MySqlConnection cn = obj_con.connect_shop(iplocal, nomedb);
                MySqlCommand cm = cn.CreateCommand();
                // min over no rows yields NULL, which the loop below turns into -1.
                string query = "select min(id)-1 as min from prenotazione_imei where id<0";
                cm.CommandText = query;
                MySqlDataReader dr = cm.ExecuteReader();
                while (dr.Read())
                {
                    id_prenotazioneloc = Convert.IsDBNull(dr["min"]) == true ? -1 : Convert.ToInt32(dr["min"]);
                }
                dr.Close();
                string query_insertpren = "insert into prenotazione_imei(id,data_prenotazione,imei_prenotato,idcentro_prenota,idoperatore_prenota,codice,operatore) values(" + id_prenotazioneloc.ToString() + ",now(),'" + imei.Replace("\\", "\\\\").Replace("'", "''") + "'," + numero_sql(idcentro) + "," + numero_sql(id_operatore) + ",'" + codice.Replace("\\", "\\\\").Replace("'", "''") + "','" + operatore.Replace("\\", "\\\\").Replace("'", "''") + "')";
                cm.CommandText = query_insertpren;
                cm.ExecuteNonQuery();
                string query_update = "update imei_caricati set stato=-1,prenotato=1,data_prenotazione=now(),id_prenotazione=" + id_prenotazioneloc.ToString() + " where imei='" + imei.Replace("\\", "\\\\").Replace("'", "''") + "'";
                cm.CommandText = query_update;
                cm.ExecuteNonQuery();
                bool_blocca = true;
                if (tipo_prenotazione == 1)
                {
                    try
                    {
                        AlraLix.ws_servercliente.Service1 obj_wsmypos = new AlraLix.ws_servercliente.Service1();
                        obj_wsmypos.Url = url_servercliente;
                        // The service gets the local negative id as the reservation id.
                        if (obj_wsmypos.blocca_imei(idcentro, imei, codice, id_operatore, operatore, id_prenotazioneloc.ToString()) == true)
                            bool_blocca = true;
                        else
                        {
                            db_utility_pdv obj_dbutility_pdvloc = new db_utility_pdv();
                            // The queued delete removes any row with the same id before the queued
                            // insert is replayed. The update that links the IMEI then follows.
                            obj_dbutility_pdvloc.insert_sql("delete from prenotazione_imei where id=" + id_prenotazioneloc.ToString(), cm);
                            obj_dbutility_pdvloc.insert_sql(query_insertpren, cm);
                            obj_dbutility_pdvloc.insert_sql(query_update, cm);
                        }
                        cn.Close();
                    }
                    catch (Exception)
                    {
                        db_utility_pdv obj_dbutility_pdvloc = new db_utility_pdv();
                        obj_dbutility_pdvloc.insert_sql("delete from prenotazione_imei where id=" + id_prenotazioneloc.ToString(), cm);
                        obj_dbutility_pdvloc.insert_sql(query_insertpren, cm);
                        obj_dbutility_pdvloc.insert_sql(query_update, cm);
                        cn.Close();
                        id_prenotazioneloc = 0;
                    }
                }
                else
                {
                    if(tipo_prenotazione == 2)
                    {
                        bool_blocca = true;
                        db_utility_pdv obj_dbutility_pdvloc = new db_utility_pdv();
                        // Queues the same three statements without contacting the service.
                        obj_dbutility_pdvloc.insert_sql("delete from prenotazione_imei where id=" + id_prenotazioneloc.ToString(), cm);
                        obj_dbutility_pdvloc.insert_sql(query_insertpren, cm);
                        obj_dbutility_pdvloc.insert_sql(query_update, cm);
                        cn.Close();
                        id_prenotazioneloc = 0;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return bool_blocca;
        }

        /// <summary>
        /// Behaves like prenota_imei_locale with tipo_prenotazione 1: the service is always called.
        /// If it answers false or throws, the delete, insert and update are queued.
        /// </summary>
        public bool prenota_imei_locale_old(string idcentro, string codice, string imei, string id_operatore, string operatore, string url_servercliente)
        {
            bool bool_blocca = false;
            int id_prenotazioneloc = 0;
            try
            {
                VodaPcConnection.Connessione obj_con = new VodaPcConnection.Connessione();
                MySqlConnection cn = obj_con.connect_shop(iplocal, nomedb);
                MySqlCommand cm = cn.CreateCommand();
                // Computes the same next negative local id, with -1 when none exists yet.
                string query = "select min(id)-1 as min from prenotazione_imei where id<0";
                cm.CommandText = query;
                MySqlDataReader dr = cm.ExecuteReader();
                while(dr.Read())
                {
                    id_prenotazioneloc = Convert.IsDBNull(dr["min"]) == true ? -1 : Convert.ToInt32(dr["min"]);
                }
                dr.Close();
                string query_insertpren = "insert into prenotazione_imei(id,data_prenotazione,imei_prenotato,idcentro_prenota,idoperatore_prenota,codice,operatore) values(" + id_prenotazioneloc.ToString() + ",now(),'" + imei.Replace("\\", "\\\\").Replace("'", "''") + "'," + numero_sql(idcentro) + "," + numero_sql(id_operatore) + ",'" + codice.Replace("\\", "\\\\").Replace("'","''") + "','" + operatore.Replace("\\", "\\\\").Replace("'","''") + "')";
                cm.CommandText = query_insertpren;
                cm.ExecuteNonQuery();
                string query_update = "update imei_caricati set stato=-1,prenotato=1,data_prenotazione=now(),id_prenotazione=" + id_prenotazioneloc.ToString() + " where imei='" + imei.Replace("\\", "\\\\").Replace("'", "''") + "'";
                cm.CommandText = query_update;
                cm.ExecuteNonQuery();
                bool_blocca = true;
                try
                {
                    AlraLix.ws_servercliente.Service1 obj_wsmypos = new AlraLix.ws_servercliente.Service1();
                    obj_wsmypos.Url = url_servercliente;
                    if (obj_wsmypos.blocca_imei(idcentro,imei,codice,id_operatore,operatore,id_prenotazioneloc.ToString()) == true)
                        bool_blocca = true;
                else
                    {
                        db_utility_pdv obj_dbutility_pdvloc = new db_utility_pdv();
                        obj_dbutility_pdvloc.insert_sql("delete from prenotazione_imei where id=" + id_prenotazioneloc.ToString(), cm);
                        obj_dbutility_pdvloc.insert_sql(query_insertpren, cm);
                        obj_dbutility_pdvloc.insert_sql(query_update, cm);
                    }
                    cn.Close();
                }
                catch(Exception)
                {
                    db_utility_pdv obj_dbutility_pdvloc = new db_utility_pdv();
                    obj_dbutility_pdvloc.insert_sql("delete from prenotazione_imei where id=" + id_prenotazioneloc.ToString(), cm);
                    obj_dbutility_pdvloc.insert_sql(query_insertpren, cm);
                    obj_dbutility_pdvloc.insert_sql(query_update, cm);
                    cn.Close();
                    id_prenotazioneloc = 0;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return bool_blocca;
        }
    }
}
