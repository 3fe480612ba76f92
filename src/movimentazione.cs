/*
 * Builds MySQL report queries as text and runs them against a shop database, then fills the
 * results into DataTables. They cover sales, purchases, stock, salvadanai amounts and last sale
 * dates for the articles listed per operatore in npuntocassa.tmp_table, plus lookup lists. String
 * inputs go through escape_sql, and period dates become yyyyMMdd numbers. Some methods open and
 * close their own connection from daticentri's ip and nomedb; others use a connection the caller
 * supplies and leave it open. The lookup methods use the master database or strCodMag's shop
 * database, depending on which constructor built the instance.
 */
using System;
using System.Linq;
using System.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// State is fixed at construction. The dammi_* methods take their connection data from
    /// parameters; getMovimentazione and the lookup methods use ip_server.
    /// </summary>
    public class movimentazione
    {
        private string ip_server = "";
        private string strCodMag = "";
        /// <summary>
        /// True only after the two-argument constructor; the lookup methods then connect with
        /// connect_master instead of resolving strCodMag.
        /// </summary>
        private Boolean master = false;
        /// <summary>
        /// Passed to DB_Utility and daticentri so they can resolve strCodMag into a shop's database
        /// details.
        /// </summary>
        private DataTable elenco_negozi = null;

        /// <summary>
        /// Master instance: strCodMag stays empty, so getCodiceMag returns an empty string.
        /// </summary>
        public movimentazione(string ip_serv, DataTable elenco_negozi_attivi)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.master = true;
        }

        /// <summary>
        /// Shop instance: master stays false, so the lookup methods resolve strCodM through
        /// DB_Utility before connecting.
        /// </summary>
        public movimentazione(string ip_serv, DataTable elenco_negozi_attivi, string strCodM)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.strCodMag = strCodM;

        }

        /// <summary>
        /// Null becomes an empty string; otherwise MySqlHelper.EscapeString escapes quotes and
        /// backslashes. Every value that this class places between single quotes in its SQL passes
        /// through here.
        /// </summary>
        private static string escape_sql(string valore)
        {
            if (valore == null)
                return "";
            return MySqlHelper.EscapeString(valore);
        }

        /// <summary>
        /// Per-operator sales totals for CO documents that are not cancelled, limited to the
        /// articles tmp_table lists for operatore. Opens its own connection from objmag's ip and
        /// nomedb and closes it after the fill.
        /// </summary>
        public DataTable dammi_statisticheoperatori_articolitmptable(daticentri objmag, string operatore, string dal, string al, bool escludi_conto_gestore, bool solocontoeconomico)
        {
            // Convert.ToDateTime parses with the current culture and throws on text it cannot
            // read. The yyyyMMdd result is inserted unquoted, so datadoc is compared with an
            // eight-digit number and both ends of the period are included.
            string dalok = System.Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string alok = System.Convert.ToDateTime(al).ToString("yyyyMMdd");

            DataTable dt = new DataTable();
            MySqlConnection connessione_mag = new VodaPcConnection.Connessione().connect_shop(objmag.ip, objmag.nomedb);


            // totvenduto removes VAT per line: (qta*prezzo - sconto)/(1+iva/100). For example, qta
            // 2, prezzo 61, sconto 0 and iva 22 give 122/1.22 = 100. totsalvadanaio adds each
            // line's salvadanai total, with IFNULL counting lines without one as 0.
            string query = "select sum(qta) as totpezzi,sum(((qta*prezzo)-d.sconto)/(1+iva/100)) as totvenduto,sum(((qta*prezzo)-d.sconto)/(1+iva/100))+sum(IFNULL(s.totsalvadanaio,0)) as totsalvadanaio,operatore,idoperatore from ";
            query += " (select c.idOperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idCentro=d.idCentro where ";
            query += " documento='CO' and annullato='NO' and datadoc>=" + dalok + " and datadoc<=" + alok + " and d.codice in (select v1 from npuntocassa.tmp_table where operatore='" + escape_sql(operatore) + "')";

            // Drops lines linked to a salvadanaio with galrotro=1, and lines whose detail has
            // scontrino='NO' while the article has scontrino='SI'. The same pair of filters recurs
            // in the other sales methods.
            if (escludi_conto_gestore)
            {
                query += " and (codiceordine,d.idcentro,id_riga) not in (select codiceordine,idcentro,id_riga from salvadanai_vendite as s join tabella_salvadanai as t on s.id_salvadanaio=t.id where galrotro=1)";
                query += " and (CodiceOrdine,d.idcentro,id_riga) not in (select codiceordine,idCentro,id_riga from dettagli_carscar as d join articolo as a on d.codice=a.codice where d.scontrino='NO' and a.scontrino='SI')";
            }

            query += ") as d left join ";

            // Sums salvadanai values per order line. CONCAT(t.valore,'1') turns t.valore into a
            // numeric factor, so when t.valore is a sign such as '-', the amount counts as
            // negative.
            query += " (select codiceordine,idcentro,id_riga,sum(s.valore*CONCAT(t.valore,'1')) as totsalvadanaio from salvadanai_vendite as s join tabella_salvadanai as t on s.id_salvadanaio=t.id ";
            // With solocontoeconomico, only salvadanai with visibile_inconto=1 are summed. The
            // left join still keeps sales lines that have none.
            if (solocontoeconomico)
            {
                query += " where t.visibile_inconto=1 ";
            }
            query += " group by codiceordine,idcentro,id_riga) as s on ";
            // Lines are matched on order, centre and row, then grouped into one result row per
            // idoperatore.
            query += " d.codiceordine=s.codiceordine and d.idcentro=s.idcentro and d.id_riga=s.id_riga group by idoperatore";

            MySqlDataAdapter adapt = new MySqlDataAdapter(query, connessione_mag);
            adapt.Fill(dt);
            connessione_mag.Close();

            return dt;


        }

        /// <summary>
        /// Latest sale date per article among operatore's tmp_table articles. Only non-cancelled
        /// documents whose type has scarico='+' and schermata='P' count. Runs on the caller's
        /// connection and leaves it open, so the caller opens it before and closes it after.
        /// </summary>
        public DataTable dammi_ultimedatevendite_articolitmptable(daticentri objmag, string operatore, bool escludi_conto_gestore, MySqlConnection connessione_mag)
        {
            DataTable dt = new DataTable();

            string query = "";


            query = "select codice,max(Datadoc) as dataultimavendita from (select c.datadoc,c.id,c.idcentro from carscar as c join tipo_movimenti as t on c.documento=t.codice where c.annullato='NO' and scarico='+' and schermata='P') as c ";
            query += " join (select d.codice,d.codiceordine,d.idcentro from dettagli_carscar as d join npuntocassa.tmp_table as t on d.codice=t.v1 where t.operatore='" + escape_sql(operatore) + "'";
            if (escludi_conto_gestore)
            {
                query += " and (codiceordine,d.idcentro,id_riga) not in (select codiceordine,idcentro,id_riga from salvadanai_vendite as s join tabella_salvadanai as t on s.id_salvadanaio=t.id where galrotro=1)";
                query += " and (CodiceOrdine,d.idcentro,id_riga) not in (select codiceordine,idCentro,id_riga from dettagli_carscar as d join articolo as a on d.codice=a.codice where d.scontrino='NO' and a.scontrino='SI')";
            }
            // Order headers and lines are paired on both id and idcentro, as everywhere in this
            // class.
            query += ") as d on (c.id=d.codiceordine ) and (c.idcentro=d.idcentro) ";
            query += " group by codice";

            MySqlDataAdapter adapt = new MySqlDataAdapter(query, connessione_mag);
            adapt.Fill(dt);



            return dt;

        }

        /// <summary>
        /// Sales in the period per article, with cost from costo_ultimo and VAT-free revenue. Also
        /// builds the same query grouped by imei and hands it back through query_estrazione_imei.
        /// Only the per-codice query runs here, on the caller's connection, which stays open.
        /// </summary>
        public DataTable dammi_venditeperiodo_articolitmptable(daticentri objmag, string operatore, string dal, string al, string conto_gestore, MySqlConnection connessione_mag, ref string query_estrazione_imei, Boolean solo_corrispettivi)
        {
            string dalok = System.Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string alok = System.Convert.ToDateTime(al).ToString("yyyyMMdd");

            DataTable dt = new DataTable();
            string query = "select codice,sum(tot) as tot, sum(totcosti) as totcosti, sum(totvendite) as totvendite,imei,descrizione,doc_vendita,data_vendita from (select c.datadoc as data_vendita,Concat(c.documento,' n ',c.numerodoc,' del ',DATE_FORMAT(c.datadoc,'%d/%m/%Y')) as doc_vendita,d.v2 as descrizione,d.imei,d.Codice,ifnull(sum(qta),0) as tot,sum(qta*costo_ultimo) as totcosti, ";
            query += " sum(((qta*d.prezzo)-d.sconto)/(1+iva/100)) as totvendite from (select c.* from carscar as c join tipo_movimenti as t on c.documento=t.codice where SCARICO='+' ";
            // solo_corrispettivi limits documents to schermata='P'; otherwise every type with
            // SCARICO='+' counts.
            if (solo_corrispettivi) query += " and schermata='P'  ";
            query += " and datadoc>=" + dalok + " and datadoc<=" + alok + " and c.annullato='NO' ) as c ";
            query += "  JOIN (select d.*,t.v2 from dettagli_carscar as d join npuntocassa.tmp_table as t on d.codice=t.v1 where t.operatore='" + escape_sql(operatore) + "' ) as d on c.id=d.codiceordine and c.idcentro=d.idcentro ";
            // 'NO' excludes the galrotro=1 and scontrino-mismatch lines, and 'SI' keeps only those
            // lines. Any other value, including empty, adds no filter, and null throws on Equals.
            // The conditions extend the JOIN's ON clause.
            if (!conto_gestore.Equals("") && conto_gestore.Equals("NO"))
            {
                query += " and (codiceordine,d.idcentro,id_riga) not in (select codiceordine,idcentro,id_riga from salvadanai_vendite as s join tabella_salvadanai as t on s.id_salvadanaio=t.id where galrotro=1)";
                query += " and (CodiceOrdine,d.idcentro,id_riga) not in (select codiceordine,idCentro,id_riga from dettagli_carscar as d join articolo as a on d.codice=a.codice where d.scontrino='NO' and a.scontrino='SI')";
            }
            else if (!conto_gestore.Equals("") && conto_gestore.Equals("SI"))
            {
                query += " and ((codiceordine,d.idcentro,id_riga) in (select codiceordine,idcentro,id_riga from salvadanai_vendite as s join tabella_salvadanai as t on s.id_salvadanaio=t.id where galrotro=1)";
                query += " or (CodiceOrdine,d.idcentro,id_riga)  in (select codiceordine,idCentro,id_riga from dettagli_carscar as d join articolo as a on d.codice=a.codice where d.scontrino='NO' and a.scontrino='SI'))";
            }

            // Copied before any GROUP BY, so the IMEI query shares every filter. From here the two
            // texts differ only in their grouping key.
            query_estrazione_imei = query;

            // Both the inner and the outer level group by the same key, giving one row per codice,
            // or per imei in the copy. Columns outside the key, such as imei or doc_vendita, take
            // a value from one row of the group.
            query += " group by codice";
            query_estrazione_imei += " group by imei";
            query += " ) as s group by codice";
            query_estrazione_imei += " ) as s group by imei";


            MySqlDataAdapter adapt = new MySqlDataAdapter(query, connessione_mag);
            adapt.Fill(dt);


            return dt;

        }

        /// <summary>
        /// Signed salvadanai total per article for sales in the period on documents with
        /// SCARICO='+' and schermata='P', run on the caller's connection.
        /// </summary>
        public DataTable dammi_salvadanai_venditeperiodo_articolitmptable(daticentri objmag, string operatore, string dal, string al, bool solocontoeconomico, bool escludi_conto_gestore, MySqlConnection connessione_mag)
        {
            string dalok = System.Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string alok = System.Convert.ToDateTime(al).ToString("yyyyMMdd");

            DataTable dt = new DataTable();

            // v.valore comes from salvadanai_vendite and is multiplied by the factor built from
            // tabella_salvadanai.valore, the same CONCAT step used for totsalvadanaio.
            string query = "select  codice,sum(v.valore*(CONCAT(t.valore,\"1\"))) as valore  from (select v.codice,s.valore,s.id_salvadanaio from (select codice,CodiceOrdine,d.idcentro,id_riga from carscar as c JOIN dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where datadoc>=" + dalok;
            query += " and datadoc<=" + alok + " and c.annullato='NO'  and Documento in (select codice from tipo_movimenti where SCARICO='+' and schermata='P') and codice in (select v1 from npuntocassa.tmp_table where operatore='" + escape_sql(operatore) + "') ";

            if (escludi_conto_gestore)
            {
                query += " and (codiceordine,d.idcentro,id_riga) not in (select codiceordine,idcentro,id_riga from salvadanai_vendite as s join tabella_salvadanai as t on s.id_salvadanaio=t.id where galrotro=1)";
                query += " and (CodiceOrdine,d.idcentro,id_riga) not in (select codiceordine,idCentro,id_riga from dettagli_carscar as d join articolo as a on d.codice=a.codice where d.scontrino='NO' and a.scontrino='SI')";
            }

            // Every join here is an inner join, so an article with no salvadanai entry in the
            // period gets no row rather than a zero.
            query += ") as v join salvadanai_vendite as s on (v.CodiceOrdine=s.codiceordine) and (v.idcentro =s.idcentro) and (v.id_riga=s.id_riga)) as v join (select * from tabella_salvadanai ";
            // solocontoeconomico restricts the joined salvadanai types to visibile_inconto=1.
            if (solocontoeconomico) query += " where visibile_inconto=1";
            query += ") as t on v.id_salvadanaio=t.id group by codice";

            MySqlDataAdapter adapt = new MySqlDataAdapter(query, connessione_mag);
            adapt.Fill(dt);
            return dt;


        }

        /// <summary>
        /// Runs the query text exactly as given on obj_mag's shop database, opening and closing its
        /// own connection. Text returned through query_estrazione_imei or query_acquistati_imei can
        /// be passed here.
        /// </summary>
        public DataTable dammi_dati_daquery(daticentri obj_mag, string query)
        {
            DataTable dt = new DataTable();

            MySqlConnection connessione_mag = new VodaPcConnection.Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);

            MySqlDataAdapter adapt = new MySqlDataAdapter(query, connessione_mag);
            adapt.Fill(dt);

            connessione_mag.Close();

            return dt;

        }

        /// <summary>
        /// Purchase totals per article in the period, from documents whose type has CARICO='+' and
        /// schermata='C'. It also writes a per-IMEI purchase query into query_acquistati_imei, but
        /// only the totals query runs, on the caller's connection.
        /// </summary>
        public DataTable dammi_acquistiperiodo_articolitmptable(daticentri objmag, string operatore, string dal, string al, string pi_fornitore, MySqlConnection connessione_mag, ref string query_acquistati_imei, Boolean trasferimenti)
        {
            string dalok = System.Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string alok = System.Convert.ToDateTime(al).ToString("yyyyMMdd");

            DataTable dt = new DataTable();

            string query = "select Codice,ifnull(sum(qta),0) as tot,sum(qta*costo_ultimo) as totvalore from carscar as c JOIN dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where datadoc>=" + dalok + " and datadoc<=" + alok + " and c.annullato='NO' ";

            // An empty pi_fornitore means every supplier; null would throw on Equals.
            if (!pi_fornitore.Equals(""))
                query += " and pi='" + escape_sql(pi_fornitore) + "' ";

            // Lines with causale 'TRA' are left out unless trasferimenti is true.
            if (!trasferimenti)
                query += "and causale<>'TRA' ";

            query += " and Documento in (select codice from tipo_movimenti where CARICO='+' and schermata='C') and codice in (select v1 from npuntocassa.tmp_table where operatore='" + escape_sql(operatore) + "') group by codice";

            // Read inside out: purchase lines are summed per document id and codice (alias pippo),
            // then joined to imei_caricati on document, centre and article, then to articolo for
            // the description. totvalore here is the unit costo_ultimo, not multiplied by qta.
            query_acquistati_imei = "select c.*,a.descrizione from (select c.*,i.imei,i.stato from (";
            query_acquistati_imei += "select data_acquisto,doc_acquisto,id,idcentro,codice,totvalore, SUM(tot) as tot from (select c.data_movimento as data_acquisto,Concat(c.documento,' n ',c.numerodoc,' del ',DATE_FORMAT(c.datadoc,'%d/%m/%Y')) as doc_acquisto,c.id,c.idcentro,Codice,ifnull((qta),0) as tot,costo_ultimo as totvalore from carscar as c JOIN dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where datadoc>=" + dalok + " and datadoc<=" + alok + " and c.annullato='NO' ";

            if (!pi_fornitore.Equals(""))
                query_acquistati_imei += " and pi='" + escape_sql(pi_fornitore) + "' ";

            if (!trasferimenti)
                query_acquistati_imei += "and causale<>'TRA' ";

            query_acquistati_imei += " and Documento in (select codice from tipo_movimenti where CARICO='+' and schermata='C') and codice in (select v1 from npuntocassa.tmp_table where operatore='" + escape_sql(operatore) + "')) as pippo GROUP BY id,codice";

            query_acquistati_imei += ") as c join imei_caricati as i on c.id=i.id_doc_carico and c.idcentro=i.idcentro_carico and c.codice=i.codice) as c join articolo as a on c.codice=a.codice";

            MySqlDataAdapter adapt = new MySqlDataAdapter(query, connessione_mag);
            adapt.Fill(dt);


            return dt;
        }

        /// <summary>
        /// Stock and its value at costoultimo for operatore's tmp_table articles, run on the
        /// caller's connection. For example, disponibilita 3 at costoultimo 10 gives valdispo 30.
        /// </summary>
        public DataTable dammi_magazzino_articolitmptable(daticentri objmag, string operatore, MySqlConnection connessione)
        {
            DataTable dt = new DataTable();

            // Grouping by codice collapses duplicate v1 rows in tmp_table for the same article
            // into one result row.
            string query = "select m.* from (select m.codice,disponibilita,arrivo,totscaricati,(disponibilita*costoultimo) as valdispo,(arrivo*costoultimo) as valarrivo,IMPEGNO_CLIENTE AS ImpegnoCli from magazzino as m join articolo as a on m.codice=a.codice) as m join (select * from npuntocassa.tmp_table where operatore='" + escape_sql(operatore) + "') as t on m.codice=t.v1 group by codice";

            MySqlDataAdapter adapt = new MySqlDataAdapter(query, connessione);
            adapt.Fill(dt);


            return dt;
        }

        /// <summary>
        /// Articles in nomedb on ip_server with stock, incoming quantity and last sale date.
        /// Optional filters cover code, brand, group, subgroup, availability and the last-sale
        /// range, and an empty string disables each one. Errors are written to standard error and
        /// rethrown; the connection is closed in finally either way.
        /// </summary>
        public System.Data.DataTable getMovimentazione(string nomedb, string codice, string marca,string gruppo,string sottogruppo,string dispo, string dal, string al)
        {
            MySqlConnection conn = null;
            System.Data.DataTable dt_imp = new System.Data.DataTable();
            string strQuery = "";


            try
            {
                conn = new Connessione().connect_shop(ip_server, nomedb);
                strQuery = "Select DISTINCT am.Codice,am.Disponibilita as dispo,am.arrivo,DataMax as dataUltimaVend from ";
                // 'where 1=1' lets each optional filter be appended with a leading 'and'.
                strQuery += "(select m.* from articolo as a join magazzino as m on m.codice=a.codice where 1=1";
                if (!codice.Equals(""))
                    strQuery += " and a.codice='" + escape_sql(codice) + "'";
                if(!marca.Equals(""))
                    strQuery += " and a.marca='" + escape_sql(marca) + "'";
                if(!gruppo.Equals(""))
                    strQuery += " and a.famiglia='" + escape_sql(gruppo) + "'";
                if (!sottogruppo.Equals(""))
                    strQuery += " and a.categoria='" + escape_sql(sottogruppo) + "'";
                // Any dispo other than the two labels applies no stock filter. 'NON DISPONIBILI'
                // uses <1, so both zero and negative stock match.
                if (dispo.Equals("DISPONIBILI"))
                    strQuery += " and m.disponibilita>0";
                else if (dispo.Equals("NON DISPONIBILI"))
                    strQuery += " and m.disponibilita<1";
                // The inner JOIN with dc drops articles with no sale on a SCARICO='+',
                // schermata='P' document.
                strQuery += ") as am JOIN ";
                strQuery += "(select Codice,max(datadoc) as dataMax from carscar as c JOIN dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where c.annullato='NO' ";
                if (!codice.Equals(""))
                    strQuery += " and d.codice='" + escape_sql(codice) + "'";
                strQuery += " and Documento in (select codice from tipo_movimenti where SCARICO='+' and schermata='P') GROUP BY codice) as dc ";
                strQuery += "on am.Codice=dc.Codice where 1=1 ";

                // With only dal, the last sale must be on or before dal. With both, it must fall
                // from dal inclusive to al exclusive. With only al, no date filter applies. Dates
                // are compared as quoted text, so they must be in a form MySQL reads as a date.
                if (!dal.Equals("") && al.Equals(""))
                {
                    strQuery += " and dc.dataMax<='" + escape_sql(dal) + "'";
                }
                else if (!dal.Equals("") && !al.Equals(""))
                {
                    strQuery += "and dc.dataMax>='" + escape_sql(dal) + "' and dc.dataMax<'" + escape_sql(al) + "'";
                }
                strQuery += " order by codice";

                MySqlDataAdapter daImp = new MySqlDataAdapter(strQuery, conn);
                // InvariantCulture fixes how the DataTable compares and sorts strings, whatever
                // the machine's culture.
                dt_imp.Locale = System.Globalization.CultureInfo.InvariantCulture;
                daImp.Fill(dt_imp);

                daImp.Dispose();



            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return dt_imp;
        }

        /// <summary>
        /// Appends to dtP the articles of warehouse strCodMag that match strCond, then fills in
        /// each one's most recent movement price and margin. strCond is appended as raw SQL after
        /// 'where 1=1', so it must be empty or start with ' and'. dtP must already have every
        /// column written here, and it is returned with the new rows.
        /// </summary>
        public DataTable getMovimentazione_OLD(string strCond, string strPI, string nonVendDal, string dal, string al, DataTable dtP)
        {

            MySqlConnection conn = null;

            string strQuery = "";
            System.Data.DataTable dt_sel = new System.Data.DataTable();
            daticentri objmag = new daticentri(this.elenco_negozi);

            

            try
            {
                // Loads the shop data for strCodMag into objmag; its nomedb, azienda and magazzino
                // are read next.
                objmag.caricaMagazzinoPercodice(strCodMag);
                conn = new Connessione().connect_shop(ip_server, objmag.nomedb);
                // numcodice, ragionesociale and magazzino repeat on every row. ultima_v,
                // prezzo_u_v and margine start as placeholders ('' and 'NC') and are overwritten
                // below when a movement is found.
                strQuery = "Select ('" + escape_sql(strCodMag) + "') as numcodice,('" + escape_sql(objmag.azienda) + "') as ragionesociale,('" + escape_sql(objmag.magazzino) + "') as magazzino,articolo.codice,descrizione,Disponibilita,prezzo,('') as ultima_v,('') as prezzo_u_v,costoultimo,('NC') as margine from articolo inner join magazzino on magazzino.codice=articolo.codice where 1=1" + strCond + " order by descrizione";

                MySqlDataAdapter da = new MySqlDataAdapter(strQuery, conn);
                dt_sel.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt_sel);
                da.Dispose();


                for (int i = 0; i < dt_sel.Rows.Count; i++)
                {
                    // The row count before Add is the index the new row will get; it is used to
                    // update that row after the movement lookup.
                    int newRow = dtP.Rows.Count;
                    DataRow riga = dtP.NewRow();
                    riga["numcodice"] = (dt_sel.Rows[i]["numcodice"]).ToString();
                    riga["ragionesociale"] = (dt_sel.Rows[i]["ragionesociale"]).ToString();
                    riga["magazzino"] = (dt_sel.Rows[i]["magazzino"]).ToString();
                    riga["codice"] = (dt_sel.Rows[i]["codice"]).ToString();
                    riga["descrizione"] = (dt_sel.Rows[i]["descrizione"]).ToString();
                    riga["Disponibilita"] = (dt_sel.Rows[i]["Disponibilita"]).ToString();

                    // An empty price becomes '0,00', and Convert.ToDecimal reads it with the
                    // current culture. N2 then prints two decimals using that culture's
                    // separators.
                    string numstr = dt_sel.Rows[i]["prezzo"].ToString();
                    if (numstr.Equals(""))
                        numstr = "0,00";
                    decimal numero = System.Convert.ToDecimal(numstr);

                    riga["prezzo"] = numero.ToString("N2");

                    riga["ultima_v"] = (dt_sel.Rows[i]["ultima_v"]).ToString();

                    numstr = dt_sel.Rows[i]["prezzo_u_v"].ToString();
                    if (numstr.Equals(""))
                        numstr = "0,00";
                    numero = System.Convert.ToDecimal(numstr);

                    riga["prezzo_u_v"] = numero.ToString("N2");


                    numstr = dt_sel.Rows[i]["costoultimo"].ToString();
                    if (numstr.Equals(""))
                        numstr = "0,00";
                    numero = System.Convert.ToDecimal(numstr);
                    riga["costoultimo"] = numero.ToString("N2");
                    riga["margine"] = (dt_sel.Rows[i]["margine"]).ToString();

                    dtP.Rows.Add(riga);

                    System.Data.DataTable dtImp = new System.Data.DataTable();
                    // Reads every detail line of this article, of any document type, newest first;
                    // only the first row is used. strPI narrows the lines by pi, and dal with al
                    // (both required) narrows them to an inclusive date range.
                    strQuery = "select carscar.datadoc,dettagli_carscar.prezzo from dettagli_carscar inner join carscar on  carscar.id=dettagli_carscar.codiceordine and carscar.idcentro=dettagli_carscar.idcentro where dettagli_carscar.codice='" + escape_sql(dt_sel.Rows[i]["codice"].ToString()) + "'";
                    if (!strPI.Equals(""))
                    {
                        strQuery = strQuery + " and pi='" + escape_sql(strPI) + "'";
                    }
                    if (!dal.Equals("") && !al.Equals(""))
                    {
                        strQuery = strQuery + " and datadoc>='" + escape_sql(dal) + "' and datadoc<='" + escape_sql(al) + "'";
                    }

                    strQuery += " order by carscar.datadoc desc";

                    da = new MySqlDataAdapter(strQuery, conn);
                    dtImp.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    da.Fill(dtImp);
                    da.Dispose();

                    // With no movement found, the row keeps its placeholders.
                    if (dtImp.Rows.Count > 0)
                    {
                        DateTime dataVend = DateTime.Parse(dtImp.Rows[0]["datadoc"].ToString());

                        // With nonVendDal set, the row is filled only when the newest movement is
                        // earlier than nonVendDal; otherwise the placeholders stay.
                        if (!nonVendDal.Equals(""))
                        {
                            if (dataVend < DateTime.Parse(nonVendDal))
                            {
                                dtP.Rows[newRow]["ultima_v"] = DateTime.Parse(dtImp.Rows[0]["datadoc"].ToString()).ToShortDateString();

                                numstr = dtImp.Rows[0]["prezzo"].ToString();
                                if (numstr.Equals(""))
                                    numstr = "0,00";
                                numero = System.Convert.ToDecimal(numstr);

                                dtP.Rows[newRow]["prezzo_u_v"] = numero.ToString("N2");

                                // Margin is a percentage of the price. Price 100 and costoultimo
                                // 80 give TP 20, MG 0.2 and margine 20. A zero or negative price
                                // skips the division and leaves 'NC'.
                                if (double.Parse(dtImp.Rows[0]["prezzo"].ToString()) > 0)
                                {
                                    double TP = double.Parse(dtImp.Rows[0]["prezzo"].ToString()) - double.Parse(dt_sel.Rows[i]["costoultimo"].ToString());//utile

                                    double MG = TP / double.Parse(dtImp.Rows[0]["prezzo"].ToString());
                                    dtP.Rows[newRow]["margine"] = Math.Round(MG * 100, 2);
                                }
                            }
                        }
                        else //se è nullo
                        {
                            // Without nonVendDal, the newest movement's date, price and margin are
                            // always written.
                            dtP.Rows[newRow]["ultima_v"] = DateTime.Parse(dtImp.Rows[0]["datadoc"].ToString()).ToShortDateString();

                            numstr = dtImp.Rows[0]["prezzo"].ToString();
                            if (numstr.Equals(""))
                                numstr = "0,00";
                            numero = System.Convert.ToDecimal(numstr);

                            dtP.Rows[newRow]["prezzo_u_v"] = numero.ToString("N2");

                            if (double.Parse(dtImp.Rows[0]["prezzo"].ToString()) > 0)
                            {
                                double TP = double.Parse(dtImp.Rows[0]["prezzo"].ToString()) - double.Parse(dt_sel.Rows[i]["costoultimo"].ToString());//utile
                                
                                double MG = TP / double.Parse(dtImp.Rows[0]["prezzo"].ToString());
                                dtP.Rows[newRow]["margine"] = Math.Round(MG * 100, 2);
                            }
                        }
                    }


                }

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                throw e;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return dtP;
        }

        /// <summary>
        /// Resolves strCodMag through DB_Utility and returns the azienda of the first row. Any
        /// failure, including an empty result, yields an empty string.
        /// </summary>
        public string getCodiceAzienda()
        {
            DataTable dt_sel = new System.Data.DataTable();
            string strAz = "";

            try
            {
                DataTable datiCentro = new DB_Utility(ip_server, this.elenco_negozi).dammi_dati_centro(this.strCodMag);
                strAz = datiCentro.Rows[0]["azienda"].ToString();
            }
            catch (Exception)
            {

            }

            return strAz;
        }

        /// <summary>
        /// Returns strCodMag, which is empty for a master instance.
        /// </summary>
        public string getCodiceMag()
        {
            DataTable dt_sel = new System.Data.DataTable();
            string strAz = "";


            try
            {
                strAz = this.strCodMag;
            }
            catch (Exception)
            {

            }

            return strAz;
        }

        /// <summary>
        /// Brand list from the master database when master is true, otherwise from strCodMag's shop
        /// database. Errors go to standard error and are swallowed, so callers get an empty table
        /// instead of an exception. getGruppo, getSottogruppo, getFornitori and getArticoloByCod
        /// follow the same pattern.
        /// </summary>
        public DataTable getMarche()
        {
            MySqlConnection conn = null;

            string strQuery = "";
            System.Data.DataTable dt_sel = new System.Data.DataTable();
            DataTable datiCentro = new DataTable();

            try
            {
                if (master)
                {
                    conn = new Connessione().connect_master(ip_server);
                }
                else
                {

                    datiCentro = new DB_Utility(ip_server, this.elenco_negozi).dammi_dati_centro(this.strCodMag);
                    // nomedb comes from the first row DB_Utility returns. An empty result throws
                    // here and ends in the catch below.
                    conn = new Connessione().connect_shop(ip_server, datiCentro.Rows[0]["nomedb"].ToString());

                }

                strQuery = "Select * from marche order by marca ";

                MySqlDataAdapter da = new MySqlDataAdapter(strQuery, conn);
                dt_sel.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt_sel);
                da.Dispose();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return dt_sel;
        }


        /// <summary>
        /// Group list from the famiglia table, ordered by famiglia, with the same connection choice
        /// and error handling as getMarche.
        /// </summary>
        public DataTable getGruppo()
        {
            MySqlConnection conn = null;

            string strQuery = "";
            System.Data.DataTable dt_sel = new System.Data.DataTable();
            DataTable datiCentro = new DataTable();

            try
            {
                if (master)
                {
                    conn = new Connessione().connect_master(ip_server);
                }
                else
                {

                    datiCentro = new DB_Utility(ip_server, this.elenco_negozi).dammi_dati_centro(this.strCodMag);
                    conn = new Connessione().connect_shop(ip_server, datiCentro.Rows[0]["nomedb"].ToString());

                }

                strQuery = "Select * from famiglia order by famiglia ";

                MySqlDataAdapter da = new MySqlDataAdapter(strQuery, conn);
                dt_sel.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt_sel);
                da.Dispose();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return dt_sel;
        }

        /// <summary>
        /// Subgroups from categorie whose id_famiglia equals idGr, ordered by categoria.
        /// </summary>
        public DataTable getSottogruppo(string idGr)
        {
            MySqlConnection conn = null;

            string strQuery = "";
            System.Data.DataTable dt_sel = new System.Data.DataTable();
            DataTable datiCentro = new DataTable();

            try
            {
                if (master)
                {
                    conn = new Connessione().connect_master(ip_server);
                }
                else
                {

                    datiCentro = new DB_Utility(ip_server, this.elenco_negozi).dammi_dati_centro(this.strCodMag);
                    conn = new Connessione().connect_shop(ip_server, datiCentro.Rows[0]["nomedb"].ToString());

                }

                strQuery = "Select * from categorie where id_famiglia='" + escape_sql(idGr) + "' order by categoria ";

                MySqlDataAdapter da = new MySqlDataAdapter(strQuery, conn);
                dt_sel.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt_sel);
                da.Dispose();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return dt_sel;
        }

        /// <summary>
        /// Only anagrafica rows with tipo='fornitore', returning pi and ragionesociale ordered by
        /// name.
        /// </summary>
        public DataTable getFornitori()
        {
            MySqlConnection conn = null;

            string strQuery = "";
            System.Data.DataTable dt_sel = new System.Data.DataTable();
            DataTable datiCentro = new DataTable();

            try
            {
                if (master)
                {
                    conn = new Connessione().connect_master(ip_server);
                }
                else
                {

                    datiCentro = new DB_Utility(ip_server, this.elenco_negozi).dammi_dati_centro(this.strCodMag);
                    conn = new Connessione().connect_shop(ip_server, datiCentro.Rows[0]["nomedb"].ToString());

                }

                strQuery = "Select pi,ragionesociale from anagrafica where tipo='fornitore' order by ragionesociale ";

                MySqlDataAdapter da = new MySqlDataAdapter(strQuery, conn);
                dt_sel.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt_sel);
                da.Dispose();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return dt_sel;
        }

        /// <summary>
        /// Code and description of one article. An unknown code gives an empty table, as does any
        /// error.
        /// </summary>
        public DataTable getArticoloByCod(string strCod)
        {

            MySqlConnection conn = null;

            string strQuery = "";
            System.Data.DataTable dt_sel = new System.Data.DataTable();
            DataTable datiCentro = new DataTable();

            try
            {
                if (master)
                {
                    conn = new Connessione().connect_master(ip_server);
                }
                else
                {

                    datiCentro = new DB_Utility(ip_server, this.elenco_negozi).dammi_dati_centro(this.strCodMag);
                    conn = new Connessione().connect_shop(ip_server, datiCentro.Rows[0]["nomedb"].ToString());

                }

                strQuery = "Select codice,descrizione from articolo where Codice='" + escape_sql(strCod) + "'";

                MySqlDataAdapter da = new MySqlDataAdapter(strQuery, conn);
                dt_sel.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt_sel);
                da.Dispose();

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return dt_sel;
        }
    }
}
