/*
 * Wraps several store-management helpers behind one object whose only configuration is the server
 * address in ip_server. Most methods first call elenco_pdv to get an operator's store table, then
 * hand it to a helper such as trasferimento, vendite or salvadanai, which finds each store's ip
 * and database through daticentri.caricaMagazzinoPercodice. The multi-store reports loop over the
 * store rows and query each store in turn. They tag each row with MAGAZZINO and IDCENTRO and merge
 * the per-store results into tables with fixed names. login_operatore and dammi_incasso overwrite
 * the public elenco_negozi field, so its content reflects whichever of them ran last.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace AlraLix
{
    /// <summary>
    /// One store's id and name pair, filled by login_operatore from the numcodice and nomecentro
    /// columns; both default to an empty string.
    /// </summary>
    public class negozi
    {
        public string nomecentro = "";
        public string idcentro = "";
        public negozi()
        {

        }
    }
    public class Zalrovia_APP
    {
        /// <summary>
        /// Stays null until login_operatore succeeds or dammi_incasso runs; the report methods that
        /// take a parameter with the same name read the parameter, not this field.
        /// </summary>
        public DataTable elenco_negozi = null;
        private string ip_server = "localhost";
        /// <summary>
        /// Only port affects ip_server: a port of "3307" gives "localhost:3307", and an empty port
        /// keeps "localhost"; port must not be null because Equals is called on it.
        /// </summary>
        public Zalrovia_APP(string ip_server, string port)
        {
            if (!port.Equals(""))
                this.ip_server = "localhost:" + port;
        }
        /// <summary>
        /// Any exception from the contact helper is turned into a null return, so callers must test
        /// for null as well as for an empty table.
        /// </summary>
        public DataTable dammi_appuntamenti_negozio(string idCentro, string dal, string al,string idcontatto,string idcentro_contatto,int lavorati)
        {
            DataTable lista = new DataTable();
            try
            {
                lista = new Lista_Contatti(ip_server, null, null).dammi_appuntamenti_negozio(idCentro, dal, al,idcontatto,idcentro_contatto, lavorati);
            }
            catch (Exception)
            {
                return null;
            }
            return lista;
        }
        public operatori login_operatore(string user,string password)
        {
            operatori operatore = new operatori(ip_server,(DataTable)null,(DataTable)null);
            // loginOperatore fills operatore.id; an empty id means the login failed.
            operatore.loginOperatore(user, password);
            if (!operatore.id.Equals(""))
            {
                DataTable ss = new DataTable();
                // The ref table ss is not read after this call.
                elenco_negozi=operatore.carica_tabella_daticentri_abilitati(operatore.id, false, ref ss);
            }
            else
                return operatore;
            elenco_negozi.TableName = "ELENCO NEGOZI";
            // A fresh list is built on each login, with one negozi entry per store row.
            operatore.negozi_abilitati_new = new List<negozi>();
            foreach (DataRow dr in elenco_negozi.Rows)
            {
                negozi nuovo;
                nuovo = new negozi();
                nuovo.idcentro = dr["numcodice"].ToString();
                nuovo.nomecentro = dr["nomecentro"].ToString();
                operatore.negozi_abilitati_new.Add(nuovo);
            }
            // The same DataTable instance now sits both in the field and on the operator, so a
            // change through one is seen through the other.
            operatore.negozi_abilitati = elenco_negozi;
            return operatore;
        }
        /// <summary>
        /// Loads the enabled stores for any operator id without a login and names the table like
        /// login_operatore does.
        /// </summary>
        public DataTable elenco_pdv(string idOperatore)
        {
            operatori op = new operatori(ip_server, (DataTable)null,(DataTable)null);
            DataTable e = new DataTable();
            DataTable tab= op.carica_tabella_daticentri_abilitati(idOperatore, false, ref e);
            tab.TableName = "ELENCO NEGOZI";
            return tab;
        }
        /// <summary>
        /// Returns the string "True" when annulla_trasferimento completes and the exception message
        /// otherwise, so callers compare the text to tell success from failure.
        /// </summary>
        public string annulla_richiesta_trasferimento(string id, string idcentro, string idoperatore)
        {                                        
            bool bab = true;
            DataTable elenconegozi = new DataTable();
            try
            {
                elenconegozi = elenco_pdv(idoperatore);
                trasferimento trasf = new trasferimento(ip_server, elenconegozi, null,null);
                trasf.annulla_trasferimento(id, idcentro);
            }
            catch (Exception epc)
            {
                return epc.Message;
            }
            return bab.ToString()??"";
        }
        /// <summary>
        /// Unlike annulla_richiesta_trasferimento, any exception is rethrown to the caller
        /// unchanged.
        /// </summary>
        public Boolean sblocca_richiesta_trasferimento(string idrichiesta, string idcentro, string idoperatore, string operatore, string note)
        {
            DataTable elenconegozi = new DataTable();
            try
            {
                elenconegozi = elenco_pdv(idoperatore);
                trasferimento trasf = new trasferimento(ip_server, elenconegozi, null,null);
                return trasf.sblocco_richiesta_trasferimento(idrichiesta, idcentro, operatore, note);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public DataTable dammi_richieste_trasferimento(string idoperatore)
        {
            DataTable elenconegozi = new DataTable();
            DataTable tabella = new DataTable();
            elenconegozi = elenco_pdv(idoperatore);
            trasferimento richtrasf = new trasferimento(ip_server, elenconegozi, null,null);
            // The stato filter is set before the query, so only requests in state "APERTO" are
            // listed; both arguments of the call are empty strings.
            richtrasf.stato = "APERTO";
            tabella = richtrasf.getRichiesteTrasferimenti("","");
            tabella.TableName = "RICHIESTE";
            return tabella;
        }
        public DataTable dammi_dettagli_richiestatrasferimento(string idrichiesta,string idoperatore,string idcentro,string idcentro_destinazione)
        {
            DataTable tabella = new DataTable();
            DataTable elenconegozi = new DataTable();
            elenconegozi = elenco_pdv(idoperatore);
            trasferimento dettagliorichiesta = new trasferimento(ip_server, elenconegozi,null,null);
            // Origin and destination are loaded from the operator's own store table, so either id
            // must be among that operator's stores.
            daticentri orig = new daticentri(elenconegozi);
            orig.caricaMagazzinoPercodice(idcentro);

            daticentri dest = new daticentri(elenconegozi);
            dest.caricaMagazzinoPercodice(idcentro_destinazione);

            // Only the origin's ip is passed, together with both database names.
            tabella = dettagliorichiesta.getDettagli_RichiestaTrasferimento(idrichiesta, orig.ip, orig.nomedb, dest.nomedb);
            tabella.TableName = "DETTAGLI";
            
            return tabella;
        }
        /// <summary>
        /// For each store row, loads that store, asks salvadanai for totals and details, and merges
        /// them into TOTALI and DETTAGLI; with no store rows both tables come back empty with no
        /// columns.
        /// </summary>
        public DataSet dammi_salvadanaivendite(string dal, string al, DataTable elenco_negozi)
        {
            DataSet tabelle = new DataSet();
            DataTable totali = new DataTable();
            totali.TableName = "TOTALI";
            DataTable dettagli = new DataTable();
            dettagli.TableName = "DETTAGLI";
            DataTable temporanea = new DataTable();

            foreach (DataRow dr in elenco_negozi.Rows)
            {
                daticentri magazzino = new daticentri(elenco_negozi);
                magazzino.caricaMagazzinoPercodice(dr["numcodice"].ToString());


                // Totals get yyyyMMdd strings, while getDettagliSalvadanai further down receives
                // the raw dal and al.
                string dal1 = Convert.ToDateTime(dal).ToString("yyyyMMdd");
                string al1 = Convert.ToDateTime(al).ToString("yyyyMMdd");
                // A one-row table holding this store's ip, database name and code is passed to
                // getDettagliSalvadanai as its store list.
                temporanea = new DataTable();
                temporanea.Columns.Add("iplocal");
                temporanea.Columns.Add("nomedb");
                temporanea.Columns.Add("numcodice");
                DataRow newrow = temporanea.NewRow();
                newrow["iplocal"] = magazzino.ip;
                newrow["nomedb"] = magazzino.nomedb;
                newrow["numcodice"] = magazzino.codice;
                temporanea.Rows.Add(newrow);


                // A new salvadanai object is made per store, and obj_magazzino must be set before
                // the queries run.
                salvadanai sal = new salvadanai(ip_server, elenco_negozi, elenco_negozi);
                sal.obj_magazzino = magazzino;
                DataTable tot = sal.getSalvadanaiMovimCentro(dal1, al1);
                // The columns are added in upper case but written with lower-case names; DataRow
                // lookup by name falls back to a case-insensitive match, so the same columns are
                // filled.
                tot.Columns.Add("MAGAZZINO");
                tot.Columns.Add("IDCENTRO");
                foreach (DataRow dr1 in tot.Rows)
                {
                    dr1["magazzino"] = magazzino.magazzino;
                    dr1["idcentro"] = magazzino.codice;
                }
                // The first merge gives totali its schema; later merges append rows, since no
                // primary key is set for matching.
                totali.Merge(tot);

                DataTable det = sal.getDettagliSalvadanai(dal, al, temporanea, "", false, "", "","");
                dettagli.Merge(det);
            }
            tabelle.Tables.Add(totali);
            tabelle.Tables.Add(dettagli);
            return tabelle;
        }
        public DataSet dammi_incassato_negozi_perclassificazione(DataTable elenco_negozi, string data)
        {
            DataSet tabelle = new DataSet();
            DataTable totali = new DataTable();
            totali.TableName = "TOTALI";
            DataTable dettagli = new DataTable();
            dettagli.TableName = "DETTAGLI";

            // One vendite object serves every store; the store is passed per call instead.
            vendite vendite = new vendite(ip_server, elenco_negozi);
            foreach (DataRow dr in elenco_negozi.Rows)
            {
                daticentri magazzino = new daticentri(elenco_negozi);
                magazzino.caricaMagazzinoPercodice(dr["numcodice"].ToString());
                
                
                string datarif=Convert.ToDateTime(data).ToString("yyyyMMdd");

              
               
                // Totals by group and subgroup and the per-line detail below are both tagged with
                // the store before merging.
                DataTable tot=vendite.getincassatogiorno_pergruppoesottogruppo(datarif, magazzino);
                tot.Columns.Add("MAGAZZINO");
                tot.Columns.Add("IDCENTRO");
                foreach (DataRow dr1 in tot.Rows)
                {
                    dr1["magazzino"] = magazzino.magazzino;
                    dr1["idcentro"] = magazzino.codice;
                }
                totali.Merge(tot);

                DataTable tabella = vendite.getdettaglioincassatogiorno_congruppoesottogruppo(datarif, magazzino);
                tabella.Columns.Add("MAGAZZINO");
                tabella.Columns.Add("IDCENTRO");
                foreach (DataRow dr1 in tabella.Rows)
                {
                    dr1["magazzino"] = magazzino.magazzino;
                    dr1["idcentro"] = magazzino.codice;
                }
                dettagli.Merge(tabella);
            }
            tabelle.Tables.Add(totali);
            tabelle.Tables.Add(dettagli);
            return tabelle;
        }
        public DataTable dammi_incasso(string idoperatore, string data)
        {
            // Overwrites the public elenco_negozi field with this operator's stores.
            elenco_negozi = elenco_pdv(idoperatore);
            DataTable incassato = new DataTable();
            vendite vend = new vendite(ip_server, elenco_negozi);
            foreach (DataRow dr in elenco_negozi.Rows)
            {
                daticentri magazzino = new daticentri(elenco_negozi);
                magazzino.caricaMagazzinoPercodice(dr["numcodice"].ToString());
                string datarif=Convert.ToDateTime(data).ToString("yyyyMMdd");
                // Each store's day total is merged into one table named INCASSATO; with no stores
                // it has no columns.
                DataTable temp = vend.get_totalevendutogiorno(datarif, magazzino);
                incassato.Merge(temp);
            }
            incassato.TableName = "INCASSATO";
            return incassato;
        }
    }
}
