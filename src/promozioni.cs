/*
 * Reads and writes promotions (premi), their sub-promotions (contributo_premio), the article rows
 * inside them (articoli_premi) and the related link, threshold and salvadanai tables in MySQL.
 * Most writes run first on the master database reached through ip_server. Once that statement has
 * succeeded, the same SQL text goes to DB_Utility for the shop databases; inserts take the new id
 * from last_insert_id and replicate an insert carrying that id, so the master and the shops share
 * ids. The public fields act as the current promotion: callers set them before inserisciPromo,
 * modificaPromo, eliminaPromo or getPromo, while getPromozioneCentro and promo_contienetarget fill
 * them in. The duplication methods copy rows on the master and collect statement lists that are
 * later replayed on a shop or sent as one block, and associazione_target_duplicati records the
 * old-to-new id pairs that aggiusta_target_promozioni and getServiziEliminati read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;
using VodaPcConnection;
using AlraLix;

namespace AlraLix
{


    /// <summary>
    /// An instance carries the server address and the two shop tables given at construction. Its
    /// public fields hold one promotion's values: the insert, update and delete methods read them,
    /// and getPromozioneCentro and promo_contienetarget overwrite them. Using one instance for two
    /// promotions at once therefore mixes their values.
    /// </summary>
    public class promozioni
    {
        public DataTable target_in_promo = new DataTable();
        /// <summary>
        /// Every shop. The replicating write methods pass this table to DB_Utility, and
        /// esiste_vendita_promo_sottopromo scans it shop by shop.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Active shops only. getPromozioneCentro uses it to look up one shop's connection data,
        /// and aggiusta_target_promozioni uses it to mirror updates.
        /// </summary>
        DataTable elenco_negozi = null;
        /// <summary>
        /// Master server address. Every connect_master call in this class uses it, and each
        /// DB_Utility built here receives it as well.
        /// </summary>
        string ip_server = "";

        /// <summary>
        /// Written as an integer literal by inserisciPromo. modificaPromo does not include it in
        /// its update, so the stored value stays as first inserted.
        /// </summary>
        public int id_promo_web = 0;
        /// <summary>
        /// Holds the promotion id for getPromozioneCentro, modificaPromo and eliminaPromo, but
        /// salvadanaiStandard reads it as a sub-promotion id (idcontributo). The write paths pass
        /// it through id_numerico, so it must parse as an integer there.
        /// </summary>
        public string id = "";
        public string titolo = "";
        /// <summary>
        /// Stored in the premi.visibile column by inserisciPromo and modificaPromo. The filters
        /// elsewhere compare that column with 'SI' and 'NO'.
        /// </summary>
        public string attivo = "";
        /// <summary>
        /// inserisciPromo and modificaPromo write this into SQL exactly as given.
        /// getPromozioneCentro fills it in dd/MM/yyyy form.
        /// </summary>
        public string data_dal = "";
        public string data_al = "";
        public string target = "";
        /// <summary>
        /// When empty, inserisciPromo leaves ngiorni and data_inizio out of the insert. In the same
        /// case modificaPromo writes an empty Ngiorni and does not touch data_inizio.
        /// </summary>
        public string nGiorni = "";
        /// <summary>
        /// getPromo reads this field. 'SI' keeps promotions that are visible or current today, 'NO'
        /// keeps hidden ones outside their window, and any other value adds no date filter.
        /// </summary>
        public string attive = "";//NO OGNI RIFERIMENTO è SU PROMO NON ATTIVE
        public string data_inizio = "";
        /// <summary>
        /// Set by getPromozioneCentro to 1 when the shop row says 'SI', and to 0 for anything else,
        /// including NULL.
        /// </summary>
        public int visibile = 0;
        public int visualizzato = 0; //hai la visualizzazione
        /// <summary>
        /// Rows with codcentro and visualizzato columns. inserisciPromo and modificaPromo walk
        /// these rows after the main write to set visualizzato shop by shop, so this must be
        /// assigned before either call.
        /// </summary>
        public DataTable visibil_centri = null;
        /// <summary>
        /// When not empty, getPromo returns only promotions that have an articoli_premi row with
        /// this code. The code is sent as a parameter.
        /// </summary>
        public string cod_art_inPromo = "";
        public int mod2_windtre = 0;
        public int disattiva_scontrino = 0;
        public string aliquotaiva_scontrino = "";
        /// <summary>
        /// Filled by promo_contienetarget from the first row returned by whichever of its queries
        /// matches. It is reset to empty when the first query finds nothing.
        /// </summary>
        public string codice_target = "";
        public string titolo_target = "";
        public string ragione_sociale = "";//rg sociale del punto vendita ove è maturato il vecchio target....ove avessi premi maturati
        public string punto_vendita = "";//punto vendita ove è maturato il vecchio target....ove avessi premi maturati
        public int fidelity_ = 0;

        /// <summary>
        /// Keeps the given tables by reference, so later changes the caller makes to them are seen
        /// here. getCentriVisualizzanoPromo passes the same references on to its helper instance.
        /// </summary>
        public promozioni(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;

        }
        /// <summary>
        /// Builds a statement list for one promotion without executing it. For each table, it first
        /// appends a delete for that id and then the statements that crea_insert_datatable derives
        /// from the rows currently read through connessione. With is_target true, the list also
        /// covers thresholds, service weights, extra-competition rows and constraints. Replaying
        /// the list in order on another database replaces that database's rows for this promotion
        /// with statements built from the rows read here.
        /// </summary>
        public void genera_insert_dapremio(MySqlConnection connessione, string id_premio, bool is_target, ref List<string> statement_daeseguire_new)
        {
            try
            {
                string query = "";
                Statement obj1 = new Statement();
                // The id is normalised to plain digits before it is concatenated. A non-integer id
                // raises FormatException here, before anything is added to the list.
                id_premio = id_numerico(id_premio);

                // The base deletes come before any regenerated statement, so on replay the old
                // rows are gone before new ones are written. The fourth delete removes
                // articoli_premi_salvadanai rows whose articoli_premi parent no longer exists,
                // which after the previous delete includes this promotion's rows.
                statement_daeseguire_new.Add("delete from gruppi_target where  id_target=" + id_premio);
                statement_daeseguire_new.Add("delete from contributo_premio where id_premio=" + id_premio);
                statement_daeseguire_new.Add("delete from articoli_premi where id_premio=" + id_premio);
                statement_daeseguire_new.Add("delete from articoli_premi_salvadanai where id_artpremio not in (select id from articoli_premi)");
                query = "select * from gruppi_target where id_target=" + id_premio;
                var lista_gruppi = obj1.crea_insert_datatable(connessione, query, "gruppi_target");
                // Concat followed by ToList builds a new list. Because the parameter is ref, the
                // caller's variable ends up pointing at the new list rather than the one it passed
                // in.
                statement_daeseguire_new = statement_daeseguire_new.Concat(lista_gruppi).ToList();

                query = "select * from contributo_premio where id_premio=" + id_premio;
                var lista_sottopromo = obj1.crea_insert_datatable(connessione, query, "contributo_premio");
                statement_daeseguire_new = statement_daeseguire_new.Concat(lista_sottopromo).ToList();

                query = "select * from articoli_premi where id_premio=" + id_premio;
                var lista_artpremi = obj1.crea_insert_datatable(connessione, query, "articoli_premi");
                statement_daeseguire_new = statement_daeseguire_new.Concat(lista_artpremi).ToList();

                // articoli_premi_salvadanai rows carry no id_premio of their own, so they are
                // reached through the contributo_premio row named in idcontributo.
                query = "SELECT a.* FROM articoli_premi_salvadanai as a join contributo_premio as c on a.idcontributo=c.id where c.id_premio=" + id_premio;
                var lista_salvadanai = obj1.crea_insert_datatable(connessione, query, "articoli_premi_salvadanai");
                statement_daeseguire_new = statement_daeseguire_new.Concat(lista_salvadanai).ToList();
                if (is_target)
                {
                    // These deletes are appended after the gruppi_target and contributo_premio
                    // statements. At replay time, their subqueries therefore resolve against the
                    // group and contribution rows that those earlier statements left in place.
                    statement_daeseguire_new.Add("delete from soglie_target_new where idgruppo in (select id from gruppi_target where id_target=" + id_premio + ")");
                    statement_daeseguire_new.Add("delete from target_valenzaservizi where idcontributo in (select id from contributo_premio where id_premio=" + id_premio + ")");
                    statement_daeseguire_new.Add("delete from target_extragara where id_target=" + id_premio);
                    // The 'not in' deletes remove detail and service-threshold rows whose parent
                    // row no longer exists. That is how rows hanging under this target's deleted
                    // parents get cleared.
                    statement_daeseguire_new.Add("delete from target_extragara_dettagli where id_extragara not in (select id from target_extragara)");
                    statement_daeseguire_new.Add("delete from soglie_target_servizi where id_contributo not in (select id from contributo_premio)");
                    statement_daeseguire_new.Add("delete from soglie_target_negozio where idgruppo in (select id from gruppi_target where id_target=" + id_premio + ")");
                    statement_daeseguire_new.Add("delete from target_vincoli where id_target=" + id_premio);

                    // Thresholds hang off groups, so joining through this target's gruppi_target
                    // ids selects exactly its threshold rows.
                    query = "SELECT s.* FROM soglie_target_new as s join (select id from gruppi_target where id_target=" + id_premio + ")  as g on s.idgruppo=g.id;";
                    var lista_soglie = obj1.crea_insert_datatable(connessione, query, "soglie_target_new");
                    statement_daeseguire_new = statement_daeseguire_new.Concat(lista_soglie).ToList();


                    query = "select t.* from target_valenzaservizi as t join contributo_premio as c on t.idcontributo = c.id where c.id_premio =" + id_premio;
                    var lista_valenzaservizi = obj1.crea_insert_datatable(connessione, query, "target_valenzaservizi");
                    statement_daeseguire_new = statement_daeseguire_new.Concat(lista_valenzaservizi).ToList();


                    query = "select * from target_extragara where id_target=" + id_premio;
                    var lista_extragara = obj1.crea_insert_datatable(connessione, query, "target_extragara");
                    statement_daeseguire_new = statement_daeseguire_new.Concat(lista_extragara).ToList();


                    query = "select t.* from target_extragara_dettagli as t join target_extragara as x on t.id_extragara=x.id where x.id_target=" + id_premio;
                    var lista_extragaradettagli = obj1.crea_insert_datatable(connessione, query, "target_extragara_dettagli");
                    statement_daeseguire_new = statement_daeseguire_new.Concat(lista_extragaradettagli).ToList();





                    query = "select * from target_vincoli where id_target=" + id_premio;
                    var lista_vincoli = obj1.crea_insert_datatable(connessione, query, "target_vincoli");
                    statement_daeseguire_new = statement_daeseguire_new.Concat(lista_vincoli).ToList();


                    query = "SELECT s.* FROM soglie_target_negozio as s join (select id from gruppi_target where id_target=" + id_premio + ")  as g on s.idgruppo=g.id";
                    var lista_sogliene = obj1.crea_insert_datatable(connessione, query, "soglie_target_negozio");
                    statement_daeseguire_new = statement_daeseguire_new.Concat(lista_sogliene).ToList();
                    query = "SELECT s.* FROM soglie_target_servizi as s join (select id from contributo_premio where id_premio=" + id_premio + ")  as g on s.id_contributo=g.id";
                    var lista_soglieneserv = obj1.crea_insert_datatable(connessione, query, "soglie_target_servizi");
                    statement_daeseguire_new = statement_daeseguire_new.Concat(lista_soglieneserv).ToList();


                }
            }
            catch(Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Finds the target a promotion refers to and stores its code and title in codice_target
        /// and titolo_target; elenco_artpremi is replaced by a new table holding the matches. The
        /// first query looks for articoli_premi rows whose code is an article flagged target=1,
        /// with titles taken through id_premio_target. If that finds nothing, the second query
        /// looks for package rows (tipo 'P') whose code is a gruppi_target id and takes that
        /// group's promotion.
        /// </summary>
        public void promo_contienetarget(string id_promo,ref DataTable elenco_artpremi)
        {
            MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand commChiusuraRiga = connessione.CreateCommand();
            // Grouping by codice gives one row per distinct target article, even when several
            // sub-promotions of the promotion include it.
            string sql = "select a.*,p.titolo from (select id_premio_target as id,codice from articoli_premi where id_premio=@id_promo and (codice in (select codice from articolo where target=1))  group by codice) ";
            sql += " as a join premi as p on a.id = p.id";

            elenco_artpremi = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter(sql, connessione);
            adapter.SelectCommand.Parameters.AddWithValue("@id_promo", id_promo);
            adapter.Fill(elenco_artpremi);
            if (elenco_artpremi.Rows.Count > 0)
            {
                codice_target = elenco_artpremi.Rows[0]["codice"].ToString();
                titolo_target = elenco_artpremi.Rows[0]["titolo"].ToString();
            }
            else
            {
                // The second Fill goes into the same table, still empty at this point, and adds
                // the columns this query returns that the first one did not.
                sql= "select p.id,p.codice_target,p.titolo from gruppi_target as g join premi as p on g.id_target=p.id where g.id in (select codice from articoli_premi where id_premio=@id_promo and tipo='P' group by codice_target)";
                adapter = new MySqlDataAdapter(sql, connessione);
                adapter.SelectCommand.Parameters.AddWithValue("@id_promo", id_promo);
                adapter.Fill(elenco_artpremi);
                // Only codice_target is reset. If this query also finds nothing, titolo_target
                // keeps whatever value it held before the call.
                codice_target = "";
                if (elenco_artpremi.Rows.Count > 0)
                {
                    codice_target = elenco_artpremi.Rows[0]["codice_target"].ToString();
                    titolo_target = elenco_artpremi.Rows[0]["titolo"].ToString();
                }
            }
            connessione.Close();
        }
        /// <summary>
        /// Returns non-target promotions joined with each of their sub-promotions, one row per
        /// sub-promotion. It covers promotions marked 'SI' and those marked 'NO' whose window
        /// includes today or starts later. A non-empty sottopromo_dascartare drops that single
        /// sub-promotion. Any exception is swallowed, and the table is returned as far as it was
        /// filled, possibly empty.
        /// </summary>
        public DataTable dammi_promozioni_attiveodaattivare(string sottopromo_dascartare)
        {
            DataTable tabella = new DataTable();
            try
            {
                MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);

                // Today as yyyyMMdd. Here it is spliced into the SQL without quotes, whereas
                // dammi_promozioniattive_cliente and getPromo wrap the same value in quotes.
                string datetime = DateTime.Now.ToString("yyyyMMdd");
                string select = "select p.*,c.id as id_sottopromo,c.titolo as titolo_sottopromo,c.visibile as visibile_sottopromo from (select id as id_promo, titolo as titolo_promo, data_dal, data_al, visibile from premi where target = 0 and visibile = 'SI' or(visibile = 'NO' and((data_dal <= " + datetime + " and data_al >= " + datetime + ") or data_dal >= " + datetime + "))) ";
                select += " as p join contributo_premio as c on p.id_promo = c.id_premio";
                // The condition is appended after the join, so it filters on the sub-promotion id,
                // not the promotion id. The parameter is added only in this case, so the text and
                // the parameter list stay in step.
                if (!sottopromo_dascartare.Equals(""))
                    select += " where c.id<>@sottopromo_dascartare";
                MySqlDataAdapter adapter = new MySqlDataAdapter(select, connessione);
                if (!sottopromo_dascartare.Equals(""))
                    adapter.SelectCommand.Parameters.AddWithValue("@sottopromo_dascartare", sottopromo_dascartare);
                adapter.Fill(tabella);

                connessione.Close();

            }
            catch (Exception exc)
            {
            }
            return tabella;
        }
        /// <summary>
        /// Collects the promotions that apply to one contact through three routes joined with
        /// UNION: the contact belongs to a list linked to the promotion, a ck flag of the promotion
        /// matches the same-numbered check flag of the contact, or the contact's fidelity card is
        /// listed for the promotion. UNION also removes duplicates, so a promotion that qualifies
        /// by two routes appears once. Only non-target 'SI' promotions, or 'NO' ones whose window
        /// contains today, are considered. Errors are swallowed and an empty or partial table is
        /// returned.
        /// </summary>
        public DataTable dammi_promozioniattive_cliente(string idcontatto,string idcentro_contatto, string idCentro, string ip,string nomedb)
        {
            DataTable tabella = new DataTable();
            try
            {
                MySqlConnection connessione = null;
                // An empty idCentro reads from the master database; otherwise the given shop's
                // database is used. ip and nomedb matter only in that second case.
                if (idCentro.Equals(""))
                {
                    connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                }
                else
                {
                    connessione = new VodaPcConnection.Connessione().connect_shop(ip, nomedb);
                }
                string datetime = DateTime.Now.ToString("yyyyMMdd");
                string select = "select p.* from (select * from premi as p where target = 0 and visibile = 'SI' or (visibile = 'NO' and((data_dal <= '" + datetime + "' and data_al >= '" + datetime + "' )))) as p";
                select += " join (select id_premio from premi_liste as p join liste_contatti_estrazioni as l on p.id_lista = l.id_lista where l.id_contatto = @idcontatto and l.idcentro_contatto = @idcentro_contatto) as l on p.id = l.id_premio";
                //UNION
                string select2 = "select p.* from (select * from (select * from premi as p where target = 0 and visibile = 'SI' or (visibile = 'NO' and((data_dal <= '" + datetime + "' and data_al >= '" + datetime + "' ))))as p where ck1=1 or ck2=1 or ck3=1 or ck4=1 or ck5=1) as p ";
                // Example: a promotion with ck2=1 and ck4=0 reaches a contact with check2=1
                // whatever the contact's check4 is. A flag set only on the contact, or only on the
                // promotion, never produces a match.
                select2 += " join (select * from contatti where id=@idcontatto and idcentro=@idcentro_contatto and (check1=1 or check2=1 or check3=1 or check4=1 or check5=1)) as c WHERE (p.ck1=1 and c.check1=1) or (p.ck2=1 and c.check2=1) or (p.ck3=1 and c.check3=1) or (p.ck4=1 and c.check4=1) or (p.ck5=1 and c.check5=1)";


                string select3 = "select p.* from (select * from premi as p where target = 0 and visibile = 'SI' or (visibile = 'NO' and((data_dal <= '" + datetime + "' and data_al >= '" + datetime + "' )))) as p";
                select3 += " join (select l.* from (select * from contatti where id=@idcontatto and idcentro=@idcentro_contatto ) as c join liste_fidelity_promo as l on c.fidelity_card = l.fidelity) as l on p.id = l.id_promo";
                string query = select + " UNION " + select2 + " UNION "+ select3;
                MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
                adapter.SelectCommand.Parameters.AddWithValue("@idcontatto", idcontatto);
                adapter.SelectCommand.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto);
                tabella.TableName = "CONTATTI";
                adapter.Fill(tabella);
                connessione.Close();

            }
            catch (Exception exc)
            {
            }
            return tabella;
        }
        /// <summary>
        /// Lists non-target promotions that include the given code in any of their articoli_premi
        /// rows. On error the empty table is returned.
        /// </summary>
        public  DataTable dammi_promozioni_target(string codice_target)
        {
            DataTable tabella = new DataTable();
            try
            {
                MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                
                string select = "select * from premi where id in (select id_premio from articoli_premi where codice=@codice_target) and target=0";
                
                MySqlDataAdapter adapter = new MySqlDataAdapter(select, connessione);
                adapter.SelectCommand.Parameters.AddWithValue("@codice_target", codice_target);
                adapter.Fill(tabella);

                connessione.Close();

            }
            catch (Exception exc)
            {
            }
            return tabella;
        }
        /// <summary>
        /// Replaces the links whose parent is id_contributo with the rows of elenco: one delete,
        /// then one insert per row. Each statement runs on the master and is then handed, as the
        /// same text, to scriviSqlInLocale, so an empty elenco just clears the links. Each row
        /// needs an integer id_sottopromo, an obbligatorio that parses as int, and titolo_step. A
        /// bad value throws partway through, leaving the rows written so far in place.
        /// </summary>
        public void inserisci_sottopromocollegate(string id_contributo, DataTable elenco)
        {
            MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand commChiusuraRiga = connessione.CreateCommand();
            id_contributo = id_numerico(id_contributo);
            string query_delete = "delete from contributi_premio_collegati where id_padre=" + id_contributo;
            commChiusuraRiga.CommandText = query_delete;
            commChiusuraRiga.ExecuteNonQuery();
            // The delete is replicated before any insert, so replaying in the same order leaves
            // each copy with exactly the new set of links.
            new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query_delete);
            foreach (DataRow dr in elenco.Rows)
            {
                string id_sottopromo = id_numerico(dr["id_sottopromo"]);
                // Parsing to int and back lets only a number reach the SQL text: '1' and '0' pass
                // unchanged, while 'x' throws FormatException.
                int obbligatorio = Convert.ToInt32(dr["obbligatorio"].ToString());
                string titolo_collegamento = sql_testo(dr["titolo_step"].ToString());
                string query_ = "insert into contributi_premio_collegati(id_padre,id_figlio,obbligatorio,titolo) values(";
                query_ += id_contributo + "," + id_sottopromo +","+obbligatorio.ToString() + ",'"+ titolo_collegamento + "')";

                commChiusuraRiga.CommandText = query_;
                commChiusuraRiga.ExecuteNonQuery();
                DB_Utility da = new DB_Utility(ip_server, elenco_negozi_tutti);
                da.scriviSqlInLocale(query_);

            }
            connessione.Close();
        }
        /// <summary>
        /// Restituisce i sotto premi collegati ad un dato id contributo specificato in ingresso
        /// </summary>
        /// <param name="id_contributo">id contributo</param>
        /// <returns></returns>
        public DataTable dammi_sottopromo_collegate(string id_contributo)
        {
            DataTable tabella = new DataTable();
            MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            try
            {
                // The inner select reads the link rows of this parent and takes each child's
                // contributo_premio row; the outer join adds the promotion each child belongs to.
                // The result carries id_sottopromo, obbligatorio and titolo_step, the same columns
                // inserisci_sottopromocollegate reads.
                string select = "select p.id as id_premio,p.titolo as titolo_promo,c.id as id_sottopromo,c.titolo_sottopromo,c.obbligatorio,c.titolo_step from premi as p JOIN (SELECT c1.obbligatorio,c1.titolo as titolo_step, c2.id,c2.titolo as titolo_sottopromo,c2.id_premio ";
                select += " FROM contributi_premio_collegati as c1 join contributo_premio as c2 on c1.id_figlio=c2.id where c1.id_padre=@id_contributo) as c on p.id = c.id_premio";
            
                MySqlDataAdapter adapter = new MySqlDataAdapter(select, connessione);
                adapter.SelectCommand.Parameters.AddWithValue("@id_contributo", id_contributo);
                adapter.Fill(tabella);

                connessione.Close();

            }
            catch (Exception exc)
            {
            }
            // On failure the empty table is returned, which looks the same as a parent with no
            // links.
            return tabella;
        }
        /// <summary>
        /// Serve per aggippare i target non modificati multitarget. Si aggancia il nuovo target ai premi presenti in promozione
        /// </summary>
        /// <param name="da">data dal promozione nel formato yyyymmdd</param>
        /// <param name="a">data al promozione nel formato yyyymmdd</param>
        /// <param name="target_vecchio">codice articolo target old</param>
        /// <param name="target_nuovo">codice articolo target new</param>
        /// <param name="obj_magazzino"></param>
        public void aggiusta_target_promozioni(string da,string a,string target_vecchio,string target_nuovo,daticentri obj_magazzino)
        {
            // Built with the active shops only, and used solely to mirror updates to
            // obj_magazzino.ip_remoto.
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi);
            MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            DataTable tabella = new DataTable();

            // Reads and updates run against the shop database when obj_magazzino is given, and
            // against the master otherwise. Only in the shop case are the updates also passed to
            // scriviInSql.
            MySqlConnection connessione_locale = null;
            if (obj_magazzino != null)
                connessione_locale = new VodaPcConnection.Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
            else
                connessione_locale = connessione;

            MySqlCommand commChiusuraRiga_loc = connessione_locale.CreateCommand();
            //NEGLI AGGIUSTAMENTI AL NEGOZIO C'è UNA RIFERIMENTO ALLE ID DI DETTAGLI_CARSCAR...QUESTE ID POSSONO CAMBIARE SE RINSERITE IN ALTRI NEGOZI
            //QUINDI SI RIPRENDE DALLA TABELLA DI MEZZO NEL PV L'ID ARTOLO TARGET E L'ID SOTTOPROMO
            string select = "select id,codice,id_contributo_target,id_premio_target from articoli_premi where id_contributo in "
                + "(select id from contributo_premio where id_premio in (select id from premi where data_dal>=@da and data_al<=@a and codice_target='')) and codice=@target_vecchio";
            // Phase one selects articoli_premi rows that point at the old target code. They must
            // sit in promotions whose window lies within da..a and which have no codice_target of
            // their own.
            MySqlDataAdapter adapter = new MySqlDataAdapter(select, connessione_locale);
            adapter.SelectCommand.Parameters.AddWithValue("@da", da);
            adapter.SelectCommand.Parameters.AddWithValue("@a", a);
            adapter.SelectCommand.Parameters.AddWithValue("@target_vecchio", target_vecchio);
            adapter.Fill(tabella);
            foreach (DataRow dr in tabella.Rows)
            {
                string idpremio_new_del_target = "";
                string idcontributo_new_del_target = "";
                string id_tabella = dr["id"].ToString();
                string codice_articolo_target_old = dr["codice"].ToString();
                string id_contributo_old = dr["id_contributo_target"].ToString();
                string id_premio_old= dr["id_premio_target"].ToString();

                // The association table maps each duplicated target promotion and sub-promotion to
                // its copy; if several rows match, the reader keeps the last one. The query runs
                // on the shop connection with the npuntocassa schema named explicitly.
                select = "select id_premio,id_contributo from npuntocassa.associazione_target_duplicati where id_premio_old=" + id_premio_old + " and id_contributo_old=" + id_contributo_old;
                commChiusuraRiga_loc.CommandText = select;
                MySqlDataReader ireader = commChiusuraRiga_loc.ExecuteReader();
                while (ireader.Read())
                {
                    idpremio_new_del_target = ireader["id_premio"].ToString();
                    idcontributo_new_del_target = ireader["id_contributo"].ToString();
                }
                ireader.Close();
                // Rows with no mapping are left untouched. A match rewrites the code and both
                // target ids together: for example, id_premio_target 12 and id_contributo_target
                // 30, mapped to 45 and 88, become 45 and 88, with codice set to target_nuovo.
                if(!idpremio_new_del_target.Equals("") && !idcontributo_new_del_target.Equals(""))
                {
                    string update = "update articoli_premi set codice='" + sql_testo(target_nuovo) + "', id_premio_target=" + idpremio_new_del_target + ",id_contributo_target=" + idcontributo_new_del_target + " where id=" + id_tabella;
                    commChiusuraRiga_loc.CommandText = update;
                    commChiusuraRiga_loc.ExecuteNonQuery();
                    if (obj_magazzino != null)
                        obj_db.scriviInSql(update, connessione, obj_magazzino.ip_remoto);
                }
            }

            // Phase two handles package rows (tipo 'P') whose codice holds a gruppi_target id. The
            // join keeps those whose group belongs to a premi row with codice_target equal to the
            // old target.
            tabella = new DataTable();

            select = " select p.*,g.codice_target from (select id,codice,id_contributo_target,id_premio_target from articoli_premi where id_contributo in ";
            select += " (select id from contributo_premio where id_premio in (select id from premi where data_dal >= @da and data_al <= @a and codice_target = '')) ";
            select += " and tipo = 'P') as p join  (select p.codice_target, g.id from premi as p join (select id, id_target from gruppi_target )as g on p.id = g.id_target) as g on p.codice = g.id where g.codice_target=@target_vecchio";
            adapter = new MySqlDataAdapter(select, connessione_locale);
            adapter.SelectCommand.Parameters.AddWithValue("@da", da);
            adapter.SelectCommand.Parameters.AddWithValue("@a", a);
            adapter.SelectCommand.Parameters.AddWithValue("@target_vecchio", target_vecchio);
            adapter.Fill(tabella);

            // tabella2 pairs the idgruppo of each old sub-promotion with the idgruppo of its copy.
            // GROUP BY keeps one row per old group.
            select= "select a.*,c.idgruppo as idgruppo_new from(select a.*, c.idgruppo as idgruppo_old from associazione_target_duplicati as a join contributo_premio as c on a.id_contributo_old = c.id) ";
            select += " as a join contributo_premio as c on a.id_contributo = c.id GROUP BY idgruppo_old";

            DataTable tabella2 = new DataTable();
            adapter = new MySqlDataAdapter(select, connessione_locale);
            adapter.Fill(tabella2);
            foreach(DataRow dr in tabella.Rows)
            {
                string id_pacchetto = dr["id"].ToString();
                string idgruppo_old = dr["codice"].ToString();
                // Example: a package row with codice '57' and a tabella2 row with idgruppo_old 57
                // and idgruppo_new 91 gets codice '91'. Rows with no match, or with an empty new
                // group, keep their code.
                DataRow[] righe = tabella2.Select("idgruppo_old='" + idgruppo_old + "'");
                if (righe.Length > 0)
                {
                    string idgruppo_new = righe[0]["idgruppo_new"].ToString();
                    if (!idgruppo_new.Equals(""))
                    {
                        string update = "update articoli_premi set codice='" + idgruppo_new + "' where id=" + id_pacchetto ;
                        commChiusuraRiga_loc.CommandText = update;
                        commChiusuraRiga_loc.ExecuteNonQuery();
                        if (obj_magazzino != null)
                            obj_db.scriviInSql(update, connessione, obj_magazzino.ip_remoto);
                    }
                }
            }
            connessione_locale.Close();
            connessione.Close();
        }
        /// <summary>
        /// Returns the shops in centri whose own premi row for id_promo has visualizzato 1. A
        /// helper instance does the per-shop lookups, so this object's fields are not overwritten.
        /// centri must supply numcodice, ragionesociale and NomeCentro, and a shop unknown to
        /// dammi_dati_centro makes getPromozioneCentro throw.
        /// </summary>
        public DataTable getCentriVisualizzanoPromo(DataTable centri, string id_promo)
        {
            DataTable elenco = new DataTable();
            elenco.Columns.Add("id_promo");
            elenco.Columns.Add("ragionesociale");
            elenco.Columns.Add("numcodice");
            elenco.Columns.Add("puntovendita");
            promozioni pr = new promozioni(ip_server, elenco_negozi, elenco_negozi_tutti);
            pr.id = id_promo;
            for (int j = 0; j < centri.Rows.Count; j++)
            {
                // getPromozioneCentro changes visualizzato only when the promotion exists in that
                // shop. Without this reset, a previous shop's 1 would carry over to the next shop.
                pr.visualizzato = 0;
                pr.getPromozioneCentro(centri.Rows[j]["numcodice"].ToString());
                if ((pr.visualizzato == 1))
                {
                    DataRow dr = elenco.NewRow();
                    dr["id_promo"] = pr.id;
                    dr["ragionesociale"] = centri.Rows[j]["ragionesociale"].ToString();
                    dr["numcodice"] = centri.Rows[j]["numcodice"].ToString();
                    dr["puntovendita"] = centri.Rows[j]["NomeCentro"].ToString();
                    // Inserting at index 0 lists the matching shops in reverse order of centri.
                    elenco.Rows.InsertAt(dr, 0);
                }
            }
            return elenco;
        }
        /// <summary>
        /// Lists non-target promotions from the master, newest data_dal first, filtered by the
        /// attive and cod_art_inPromo fields set beforehand. Errors are written to standard error
        /// and rethrown.
        /// </summary>
        public DataTable getPromo()
        {
            MySqlConnection connessione = null;
            DataTable tabella = new DataTable();
            string query = "";
            try
            {
                  connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                  query = "Select id,titolo,visibile,data_dal,data_al,NGiorni,data_inizio,target,id_promo_web,mod_vendita_wind3,disattiva_scontrino,iva_vendita,fidelity from premi where target=0";

                    if (attive.Equals("SI"))
                    {
                        DateTime now = DateTime.Today;
                        string datetime = now.ToString("yyyyMMdd");
                        // 'SI' keeps promotions marked visible plus any whose data_dal..data_al
                        // range contains today. The dates are compared as quoted yyyyMMdd text.
                        query += " and (visibile='SI' or (data_dal<='" + datetime + "' and data_al>='" + datetime + "'))";
                    }
                    else if (attive.Equals("NO"))
                    {
                        DateTime now = DateTime.Today;
                        string datetime = now.ToString("yyyyMMdd");
                        // 'NO' keeps hidden promotions whose window does not contain today, the
                        // opposite of the date test in the 'SI' branch.
                        query += " and (visibile='NO' and (data_dal>'" + datetime + "' or data_al<'" + datetime + "'))";
                    }

                    if (!cod_art_inPromo.Equals(""))
                    {
                        query += " and id in (select id_premio from articoli_premi where codice=@cod_art_inPromo)";
                    }
                query += " order by data_dal DESC";
                
                MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
                if (!cod_art_inPromo.Equals(""))
                    adapter.SelectCommand.Parameters.AddWithValue("@cod_art_inPromo", cod_art_inPromo);
                // The invariant culture makes later Select, sort and string comparisons on this
                // table independent of the machine's regional settings.
                tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(tabella);
                adapter.Dispose();
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }
            return tabella;
        }
        /// <summary>
        /// Returns the sub-promotions of promotion idp that have an articoli_premi row with article
        /// code codArt. codArt is escaped through sql_testo, and idp is an int, so both go straight
        /// into the text.
        /// </summary>
        public DataTable getSottoPromo_by_ArtEPromo(string codArt,int idp)
        {
              DataTable dt = new DataTable();
            MySqlConnection connessione = null;
            DataTable tabella = new DataTable();
            string query = "";
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                query = "Select * from contributo_premio  where id in "
                    +"(Select id_contributo from articoli_premi  where codice='"+sql_testo(codArt)+"' and id_premio='"+idp.ToString()+"')";

                MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
                tabella.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(tabella);
                adapter.Dispose();
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }
            return tabella;

        }
        /// <summary>
        /// Builds a display table of one article's sales in one promotion, read from the given
        /// shop. It takes non-cancelled documents, optionally limited by dal and al, and sums them
        /// per document date and sub-promotion. Rows come ordered by sub-promotion title, then
        /// date. Each time id_sotto_premio changes, a header row holding only the title in datadoc
        /// is inserted before that group's date rows.
        /// </summary>
        public DataTable getArticoloPromozioneVenduto(daticentri obj_magazzino, string codart, string idpremio, string dal, string al)
        {
            MySqlConnection connessione = null;
            string query = "";
            DataTable tabella = new DataTable();
            tabella.Columns.Add("datadoc");
            tabella.Columns.Add("qta");
            tabella.Columns.Add("id_sotto_premio");
            string id_sotto_premio_old = "";

            try
            {
                connessione = new VodaPcConnection.Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);

                query = " SELECT datadoc,qta,id_sotto_premio,titolo FROM ";
                // qta is summed per document date and sub-promotion, so several sales on the same
                // date collapse into one row.
                query += " (Select datadoc,sum(qta) as qta,id_sotto_premio from carscar as c join dettagli_carscar as d on c.id=d.codiceordine where annullato='NO' ";
                if(!dal.Equals(""))
                    query += " and datadoc>=@dal";
                if(!al.Equals(""))
                    query += " and datadoc<=@al";
                query += "  and codice=@codart and id_premio=@idpremio GROUP BY datadoc,id_sotto_premio) AS vend ";
                query += " join contributo_premio as cp on vend.id_sotto_premio=cp.id order by titolo,datadoc";
                MySqlCommand Comand = new MySqlCommand(query, connessione);
                if (!dal.Equals(""))
                    Comand.Parameters.AddWithValue("@dal", dal);
                if (!al.Equals(""))
                    Comand.Parameters.AddWithValue("@al", al);
                Comand.Parameters.AddWithValue("@codart", codart);
                Comand.Parameters.AddWithValue("@idpremio", idpremio);
                MySqlDataReader Reader = Comand.ExecuteReader();
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        string id_Sottopremio_new = Convert.IsDBNull(Reader["id_sotto_premio"]) ? "" : Convert.ToString(Reader["id_sotto_premio"]).ToString();
                        // Example: rows (A, d1, 2), (A, d2, 1), (B, d1, 5) give header A, then d1
                        // 2, d2 1, then header B, then d1 5. Since id_sotto_premio_old starts
                        // empty, the first row opens a header unless its own id is empty.
                        if (!id_sotto_premio_old.Equals(id_Sottopremio_new))
                        {
                            id_sotto_premio_old = id_Sottopremio_new;
                            DataRow dr = tabella.NewRow();
                            dr["datadoc"] = Convert.IsDBNull(Reader["titolo"]) ? "" : Convert.ToString(Reader["titolo"]).ToString();
                            tabella.Rows.InsertAt(dr, tabella.Rows.Count);

                            dr = tabella.NewRow();
                            dr["datadoc"] = Convert.IsDBNull(Reader["datadoc"]) ? "" : Convert.ToDateTime(Reader["datadoc"]).ToString("dd/MM/yyyy");
                            // The int goes into a column created without a type, so it is stored
                            // as text.
                            dr["qta"] = Convert.IsDBNull(Reader["qta"]) ? 0 : Convert.ToInt32(Reader["qta"]);
                            dr["id_sotto_premio"] = id_sotto_premio_old;
                            tabella.Rows.InsertAt(dr, tabella.Rows.Count);
                        }
                        else
                        {
                            DataRow dr = tabella.NewRow();
                            dr["datadoc"] = Convert.IsDBNull(Reader["datadoc"]) ? "" : Convert.ToDateTime(Reader["datadoc"]).ToString("dd/MM/yyyy");
                            dr["qta"] = Convert.IsDBNull(Reader["qta"]) ? 0 : Convert.ToInt32(Reader["qta"]);
                            dr["id_sotto_premio"] = id_sotto_premio_old;
                            tabella.Rows.InsertAt(dr, tabella.Rows.Count);
                        }
                    }
                    Reader.Close();
                }
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }

            return tabella;
        }
        /// <summary>
        /// Counts, per document date, the non-cancelled 'CO' documents in the given shop that have
        /// at least one line for this sub-promotion and promotion. dal and al are optional bounds.
        /// Unlike getArticoloPromozioneVenduto, qta here counts documents rather than summing
        /// quantities.
        /// </summary>
        public DataTable getSottoPromo_PromozioneVenduto(daticentri obj_magazzino, string idsottopremio, string idpremio, string dal, string al)
        {
            MySqlConnection connessione = null;
            string query = "";
            DataTable tabella = new DataTable();
            tabella.Columns.Add("datadoc");
            tabella.Columns.Add("qta");

            try
            {
                connessione = new VodaPcConnection.Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                query += "select count(*) as qta,datadoc from carscar where (id,idcentro) in  (";
                // DISTINCT on order and shop pairs makes a document with several matching lines
                // count once. The tuple IN then limits carscar to those documents.
                query += "select DISTINCT codiceordine,idcentro from dettagli_carscar where id_sotto_premio=@idsottopremio and id_premio=@idpremio";
                query += " and (codiceordine,idcentro)  in (select id,idcentro from carscar where documento='CO'";
                if(!dal.Equals(""))
                    query += " and datadoc>=@dal";
                if(!al.Equals(""))
                    query += " and datadoc<=@al";
                query += "  and annullato='NO'))";
                query += "group by datadoc";

                MySqlCommand Comand = new MySqlCommand(query, connessione);
                Comand.Parameters.AddWithValue("@idsottopremio", idsottopremio);
                Comand.Parameters.AddWithValue("@idpremio", idpremio);
                if (!dal.Equals(""))
                    Comand.Parameters.AddWithValue("@dal", dal);
                if (!al.Equals(""))
                    Comand.Parameters.AddWithValue("@al", al);
                MySqlDataReader Reader = Comand.ExecuteReader();
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        DataRow dr = tabella.NewRow();
                        dr["datadoc"] = Convert.IsDBNull(Reader["datadoc"]) ? "" : Convert.ToDateTime(Reader["datadoc"]).ToString("dd/MM/yyyy");
                        dr["qta"] = Convert.IsDBNull(Reader["qta"]) ? "0" : Convert.ToString(Reader["qta"]).ToString();
                        tabella.Rows.InsertAt(dr, tabella.Rows.Count);
                    }
                    Reader.Close();
                }
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }

            return tabella;
        }
        /// <summary>
        /// Loads promotion id from one shop's database into the instance fields. dammi_dati_centro
        /// supplies that shop's local ip and database name and must return at least one row,
        /// otherwise Rows[0] throws. If the shop has no such promotion, the fields stay as they
        /// were.
        /// </summary>
        public void getPromozioneCentro(string idcentro)
        {
            MySqlConnection connessione = null;
            DataTable tabella = new DataTable();
            string query = "";
            try
            {
                DataTable dati_centro = new DataTable();
                dati_centro = new DB_Utility(ip_server, elenco_negozi).dammi_dati_centro(idcentro);
                string new_ip = dati_centro.Rows[0]["iplocal"].ToString();
                string new_dbname = dati_centro.Rows[0]["nomedb"].ToString();

                connessione = new VodaPcConnection.Connessione().connect_shop(new_ip, new_dbname);
                query = "Select id,titolo,visibile,data_dal,data_al,NGiorni,data_inizio,visualizzato,target,fidelity from premi where id=@id";
                MySqlCommand Comand = new MySqlCommand(query, connessione);
                Comand.Parameters.AddWithValue("@id", id);
                MySqlDataReader Reader = Comand.ExecuteReader();
                if (Reader.HasRows)
                {
                    Reader.Read();
                    id = Convert.IsDBNull(Reader["id"]) ? "" : Convert.ToString(Reader["id"]).ToString();
                    titolo = Convert.IsDBNull(Reader["titolo"]) ? "" : Convert.ToString(Reader["titolo"]).ToString();
                    // Dates come back formatted as dd/MM/yyyy, not in the yyyyMMdd form that the
                    // filters in this class build.
                    data_dal = Convert.IsDBNull(Reader["data_dal"]) ? "" : Convert.ToDateTime(Reader["data_dal"]).ToString("dd/MM/yyyy");
                    data_al = Convert.IsDBNull(Reader["data_al"]) ? "" : Convert.ToDateTime(Reader["data_al"]).ToString("dd/MM/yyyy");
                    string visibile_ = Convert.IsDBNull(Reader["visibile"]) ? "" : Convert.ToString(Reader["visibile"]).ToString();
                    if (visibile_.Equals("SI")) visibile = 1;
                    else visibile = 0;
                    // NULL gives "0" here, whereas the other text fields become empty strings.
                    nGiorni = Convert.IsDBNull(Reader["nGiorni"]) ? "0" : Convert.ToString(Reader["nGiorni"]).ToString();
                    data_inizio = Convert.IsDBNull(Reader["data_inizio"]) ? "" : Convert.ToDateTime(Reader["data_inizio"]).ToString("dd/MM/yyyy");
                    visualizzato = Convert.IsDBNull(Reader["visualizzato"]) ? 0 : Convert.ToInt32(Reader["visualizzato"]);
                    target = Convert.IsDBNull(Reader["target"]) ? "" : Convert.ToString(Reader["target"]).ToString();
                    fidelity_ = Convert.IsDBNull(Reader["fidelity"]) ? 0 : Convert.ToInt32(Reader["fidelity"]);
                }
               
                Reader.Close();
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }
        }
        /// <summary>
        /// Inserts the promotion held in the fields on the master and reads the new id through
        /// 'select last_insert_id()' in the same command. It then replicates an insert with that
        /// explicit id to the shops, sets visualizzato per shop from visibil_centri, and returns
        /// the new id as text.
        /// </summary>
        public string inserisciPromo()
        {
                   MySqlConnection connessione = null;
                   string risultato = "";
                   string query = "";
                   string id_promo = "";
                   bool fatto = false;
                   try
                   {
                    connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                    // With nGiorni empty, ngiorni and data_inizio are left out of the insert, so
                    // their column defaults apply.
                    if (nGiorni.Equals(""))
                    {
                        query = "insert into premi(titolo,visibile,data_dal,data_al,id_promo_web,mod_vendita_wind3,disattiva_scontrino,iva_vendita,fidelity) values ('"+sql_testo(titolo)+"','"+sql_testo(attivo)+"','"+sql_testo(data_dal)+"','"+sql_testo(data_al)+"',"+id_promo_web.ToString() + "," + mod2_windtre.ToString() + "," + disattiva_scontrino.ToString() + ",'" + sql_testo(aliquotaiva_scontrino) + "'," + fidelity_.ToString() + "); select last_insert_id()";
                    }
                    else
                    {
                        query = "insert into premi(titolo,visibile,data_dal,data_al,ngiorni,data_inizio,id_promo_web,mod_vendita_wind3,disattiva_scontrino,iva_vendita,fidelity) values ('" + sql_testo(titolo) + "','" + sql_testo(attivo) + "','" + sql_testo(data_dal) + "','" + sql_testo(data_al) + "','" + sql_testo(nGiorni)+"','"+sql_testo(data_inizio)+"'," +id_promo_web.ToString() + "," + mod2_windtre.ToString() + "," + disattiva_scontrino.ToString() + ",'" + sql_testo(aliquotaiva_scontrino) + "'," + fidelity_.ToString() + "); select last_insert_id()";
                    }
                    MySqlCommand comm = new MySqlCommand(query, connessione);
                    // ExecuteScalar returns the first column of the first row of the first result
                    // set. The insert yields none, so the value comes from last_insert_id.
                    id_promo=comm.ExecuteScalar().ToString();
                    comm.Dispose();
                    fatto = true;
                   }
                   catch (Exception e2)
                   {
                       Console.Error.WriteLine(e2.Message);
                       throw e2;
                   }
            finally
            {
                connessione.Dispose();
            }
            if (fatto)
            {
                // The shop insert carries the same columns as the master insert, with its id.
                if (nGiorni.Equals(""))
                    query = "insert into premi(id,titolo,visibile,data_dal,data_al,id_promo_web,mod_vendita_wind3,disattiva_scontrino,iva_vendita,fidelity) values ('" + id_promo + "','" + sql_testo(titolo) + "','" + sql_testo(attivo) + "','" + sql_testo(data_dal) + "','" + sql_testo(data_al) + "'," + id_promo_web.ToString() + "," + mod2_windtre.ToString() + "," + disattiva_scontrino.ToString() + ",'" + sql_testo(aliquotaiva_scontrino) + "'," + fidelity_.ToString() + ")";
                else
                    query = "insert into premi(id,titolo,visibile,data_dal,data_al,ngiorni,data_inizio,id_promo_web,mod_vendita_wind3,disattiva_scontrino,iva_vendita,fidelity) values ('" + id_promo + "','" + sql_testo(titolo) + "','" + sql_testo(attivo) + "','" + sql_testo(data_dal) + "','" + sql_testo(data_al) + "','" + sql_testo(nGiorni) + "','" + sql_testo(data_inizio) + "'," + id_promo_web.ToString() + "," + mod2_windtre.ToString() + "," + disattiva_scontrino.ToString() + ",'" + sql_testo(aliquotaiva_scontrino) + "'," + fidelity_.ToString() + ")";
                // The explicit-id insert goes through a DB_Utility built on elenco_negozi_tutti.
                // The loop below then calls the overload that also takes each row's codcentro.
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                // Each row sets visualizzato in the copy named by its codcentro, so shops can
                // differ in whether the promotion is shown. visibil_centri must not be null at
                // this point.
                for (int k = 0; k < visibil_centri.Rows.Count; k++)
                {
                    string codcentro = visibil_centri.Rows[k]["codcentro"].ToString();
                    string visualizzato = visibil_centri.Rows[k]["visualizzato"].ToString();
                    string query2 = "update premi set visualizzato='" + sql_testo(visualizzato) + "' where id=" + id_promo;
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query2, codcentro);
                }
                return id_promo;
            }
            return "-1";
        }
        /// <summary>
        /// Updates the master premi row for id from the fields, then replays the same update text
        /// and the per-shop visualizzato updates the way inserisciPromo does. id_promo_web is not
        /// part of this update.
        /// </summary>
        public void modificaPromo()
        {
            MySqlConnection connessione = null;
            string query = "";
            int n_righe = 0;
            bool fatto = false;
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                if (nGiorni.Equals(""))
                {
                    // With nGiorni empty, Ngiorni is written as '' and data_inizio is left as it
                    // was.
                    query = "update premi set titolo='"+sql_testo(titolo)+"',visibile='"+sql_testo(attivo)+"',data_dal='"+sql_testo(data_dal)+"',data_al='"+sql_testo(data_al)+"',Ngiorni='"+sql_testo(nGiorni)+"',mod_vendita_wind3='"+mod2_windtre.ToString() + "',disattiva_scontrino=" + disattiva_scontrino.ToString() + ",iva_vendita='" + sql_testo(aliquotaiva_scontrino) + "',fidelity=" + fidelity_.ToString() + " where id=" + id_numerico(id);
                }
                else
                {
                    query = "update premi set titolo='" + sql_testo(titolo) + "',visibile='" + sql_testo(attivo) + "',data_dal='" + sql_testo(data_dal) + "',data_al='" + sql_testo(data_al) + "',Ngiorni='" + sql_testo(nGiorni) + "',data_inizio='"+sql_testo(data_inizio)+"',mod_vendita_wind3='"+mod2_windtre.ToString() + "',disattiva_scontrino=" + disattiva_scontrino.ToString() + ",iva_vendita='" + sql_testo(aliquotaiva_scontrino) + "',fidelity=" + fidelity_.ToString() + " where id=" + id_numerico(id);
                }
                MySqlCommand comm = new MySqlCommand(query, connessione);
                n_righe = comm.ExecuteNonQuery();
                comm.Dispose();
	            fatto=true;
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Dispose();
            }
            if (fatto)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
                for (int k = 0; k < visibil_centri.Rows.Count; k++)
                {
                    string codcentro = visibil_centri.Rows[k]["codcentro"].ToString();
                    string visualizzato = visibil_centri.Rows[k]["visualizzato"].ToString();
                    string query2 = "update premi set visualizzato='" + sql_testo(visualizzato) + "' where id=" + id_numerico(id);
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query2, codcentro);
                }
            }
        }
        /// <summary>
        /// Inserts a sub-promotion on the master and takes its id from last_insert_id. Once the
        /// master insert succeeds, it replicates an insert carrying that same id and returns the id
        /// as text.
        /// </summary>
        public string inserisciSottoPromo(sottopromozione sp)
        {
            MySqlConnection connessione = null;
            string query = "";
            int n_righe = 0;
            string id_sottopromo="";
            Boolean fatto=false;
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                // A data_web holding the text "null" goes in as SQL NULL; any other value is
                // escaped and quoted. The change is made on sp itself, so after the call
                // sp.data_web holds the quoted form.
                if (!sp.data_web.Equals("null")) sp.data_web = "'" + sql_testo(sp.data_web) + "'";
                query = "insert into contributo_premio(id_premio,titolo,visibile,id_sottopromo_web,data_promo_web,emetti_ddt,pagamento_tre,abilita_serv_collegato,abilita_art_collegato) values ('" + sql_testo(sp.id_promo) + "','" + sql_testo(sp.titolo) + "','" + sp.visibile.ToString() + "','" + sql_testo(sp.id_web) + "'," + sp.data_web + ",'" + sp.emetti_ddt.ToString() + "','" + sql_testo(sp.pagamenti_tre) + "','" + sp.abilita_serv_collegato.ToString()+"','"+sp.abilita_art_collegato.ToString()+ "'); select last_insert_id()";
                MySqlCommand comm = new MySqlCommand(query, connessione);
                id_sottopromo=comm.ExecuteScalar().ToString();
                comm.Dispose();
	            fatto=true;
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Dispose();
            }
            if (fatto)
            {
                query = "insert into contributo_premio(id,id_premio,titolo,visibile,id_sottopromo_web,data_promo_web,emetti_ddt,pagamento_tre,abilita_serv_collegato,abilita_art_collegato) values ('" + id_sottopromo + "','" + sql_testo(sp.id_promo) + "','" + sql_testo(sp.titolo) + "','" + sp.visibile.ToString() + "','" + sql_testo(sp.id_web) + "'," + sp.data_web + ",'" + sp.emetti_ddt.ToString() + "','" + sql_testo(sp.pagamenti_tre) + "','" + sp.abilita_serv_collegato.ToString() + "','"+sp.abilita_art_collegato.ToString()+"')";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
            return id_sottopromo;
        }
        /// <summary>
        /// Updates an existing sub-promotion on the master, then replicates the same text. With
        /// daImportListino true, emetti_ddt is left unchanged.
        /// </summary>
        public void modificaSottoPromo(sottopromozione sp,bool daImportListino)
        {
            MySqlConnection connessione = null;
            string query = "";
            int n_righe = 0;
            Boolean fatto = false;
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                // An empty id_web becomes "0". Because of this, the id_web check below is true on
                // every call, so data_promo_web is rewritten each time.
                if (sp.id_web.Equals("")) sp.id_web = "0";
                // The same in-place rewrite as in inserisciSottoPromo: "null" becomes SQL NULL,
                // and anything else is stored back on sp quoted.
                if (!sp.data_web.Equals("null")) sp.data_web = "'" + sql_testo(sp.data_web) + "'";
                query = "update contributo_premio set id_sottopromo_web='" + sql_testo(sp.id_web) + "', abilita_art_collegato='"+sp.abilita_art_collegato.ToString()+"',abilita_serv_collegato='"+sp.abilita_serv_collegato.ToString()+"',pagamento_tre='"+sql_testo(sp.pagamenti_tre)+"', visibile='" + sp.visibile.ToString() + "',titolo='" + sql_testo(sp.titolo) + "'";
                if (!sp.id_web.Equals(""))
                    query += " ,id_sottopromo_web='" + sql_testo(sp.id_web) + "',data_promo_web=" + sp.data_web;
                if (!daImportListino)
                    query += " ,emetti_ddt=" + sp.emetti_ddt.ToString();
                query += " where id=" + id_numerico(sp.id);
                MySqlCommand comm = new MySqlCommand(query, connessione);
                n_righe = comm.ExecuteNonQuery();
                comm.Dispose();
	            fatto=true;
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Dispose();
            }
            if (fatto)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
        }
        /// <summary>
        /// Returns promotion and sub-promotion title pairs. Either id may be empty to skip that
        /// filter, so two empty ids list every pair.
        /// </summary>
        public DataTable getTitoliPromoSottopromo(string idP, string idsp)
        {
            DataTable tabella = new DataTable();
            tabella.Columns.Add("id_promo");
            tabella.Columns.Add("promo");
            tabella.Columns.Add("id_sottopromo");
            tabella.Columns.Add("sottopromo");
            MySqlConnection connessione = null;
            string query = "";
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                // 'where 1=1' lets each optional condition be appended starting with ' and'.
                query = "Select p.id as id_promo, p.titolo as promo, cp.id as id_sottopromo, cp.titolo as sottopromo  from premi as p join contributo_premio as cp on p.id=cp.id_premio where 1=1";
                if (!idP.Equals(""))
                {
                    query += " and p.id=@idP";
                }
                if (!idsp.Equals(""))
                {
                    query += " and cp.id=@idsp";
                }
                MySqlCommand Comand = new MySqlCommand(query, connessione);
                if (!idP.Equals(""))
                    Comand.Parameters.AddWithValue("@idP", idP);
                if (!idsp.Equals(""))
                    Comand.Parameters.AddWithValue("@idsp", idsp);
                MySqlDataReader Reader = Comand.ExecuteReader();
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        DataRow dr = tabella.NewRow();
                        dr["id_promo"] = Convert.IsDBNull(Reader["id_promo"]) ? "" : Convert.ToString(Reader["id_promo"]).ToString();
                        dr["promo"] = Convert.IsDBNull(Reader["promo"]) ? "" : Convert.ToString(Reader["promo"]).ToString();
                        dr["id_sottopromo"] = Convert.IsDBNull(Reader["id_sottopromo"]) ? "" : Convert.ToString(Reader["id_sottopromo"]).ToString();
                        dr["sottopromo"] = Convert.IsDBNull(Reader["sottopromo"]) ? "" : Convert.ToString(Reader["sottopromo"]).ToString();
                        tabella.Rows.InsertAt(dr, tabella.Rows.Count);
                    }
                    Reader.Close();
                }
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }
            return tabella;
        }
        /// <summary>
        /// Sets titolo_web and pagamento_tre on the master only. Unlike the other write methods, it
        /// passes nothing to DB_Utility.
        /// </summary>
        public void aggiorna_contributo_premio(string id, string pagamento_tre, string titolo_web)
        {
            MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand commChiusuraRiga = connessione.CreateCommand();
            commChiusuraRiga.CommandText = "update contributo_premio set titolo_web=@titolo_web,pagamento_tre=@pagamento_tre where id=@id";
            commChiusuraRiga.Parameters.AddWithValue("@titolo_web", titolo_web);
            commChiusuraRiga.Parameters.AddWithValue("@pagamento_tre", pagamento_tre);
            commChiusuraRiga.Parameters.AddWithValue("@id", id);
            commChiusuraRiga.ExecuteNonQuery();
            connessione.Close();
        }
        /// <summary>
        /// Lists a promotion's sub-promotions ordered by title, keeping only visible ones when
        /// visibile is true. Flags 1 and 0 are shown as SI and NO, and NULL counts as 1; a value
        /// that is neither leaves the cell empty. emetti_ddt is copied without that mapping.
        /// </summary>
        public DataTable getSottoPromo(string idP,bool visibile)
        {
            DataTable tabella = new DataTable();
            tabella.Columns.Add("id");
            tabella.Columns.Add("id_premio");
            tabella.Columns.Add("titolo");
            tabella.Columns.Add("visibile");
            tabella.Columns.Add("emetti_ddt");
            tabella.Columns.Add("abilita_serv_collegato");
            tabella.Columns.Add("abilita_art_collegato");
            tabella.Columns.Add("id_sottopromo_web");
            tabella.Columns.Add("data_promo_web");
            tabella.Columns.Add("pagamento_tre");
            tabella.Columns.Add("titolo_web");
            MySqlConnection connessione = null;
            string query = "";
            try
            {

                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                query = "Select pagamento_tre,id,id_premio,titolo,visibile,emetti_ddt,abilita_serv_collegato,abilita_art_collegato,id_sottopromo_web,data_promo_web,titolo_web from contributo_premio where id_premio=@idP ";
                if (visibile)
                {
                    query += " and visibile=1";
                }
                query += " order by titolo asc";
                
                MySqlCommand Comand = new MySqlCommand(query, connessione);
                Comand.Parameters.AddWithValue("@idP", idP);
                MySqlDataReader Reader = Comand.ExecuteReader();
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        DataRow dr = tabella.NewRow();
                        dr["id"] = Convert.IsDBNull(Reader["id"]) ? "" : Convert.ToString(Reader["id"]).ToString();
                        dr["id_premio"] = Convert.IsDBNull(Reader["id_premio"]) ? "" :Convert.ToString(Reader["id_premio"]).ToString();
                        dr["titolo"] = Convert.IsDBNull(Reader["titolo"]) ? "" : Convert.ToString(Reader["titolo"]).ToString();
                        string visibile1 = Convert.IsDBNull(Reader["visibile"]) ? "1" : Convert.ToString(Reader["visibile"]).ToString();
                        if (visibile1.Equals("1")) dr["visibile"] = "SI";
                        else if (visibile1.Equals("0")) dr["visibile"] = "NO";
                        string emetti_ddt = Convert.IsDBNull(Reader["emetti_ddt"]) ? "1" : Convert.ToString(Reader["emetti_ddt"]).ToString();
                        dr["emetti_ddt"]= emetti_ddt;
                        string abilita_collegato = Convert.IsDBNull(Reader["abilita_serv_collegato"]) ? "1" : Convert.ToString(Reader["abilita_serv_collegato"]).ToString();
                        if (abilita_collegato.Equals("1")) dr["abilita_serv_collegato"] = "SI";
                        else if (abilita_collegato.Equals("0")) dr["abilita_serv_collegato"] = "NO";

                        string abilita_art_collegato = Convert.IsDBNull(Reader["abilita_art_collegato"]) ? "1" : Convert.ToString(Reader["abilita_art_collegato"]).ToString();
                        if (abilita_art_collegato.Equals("1")) dr["abilita_art_collegato"] = "SI";
                        else if (abilita_art_collegato.Equals("0")) dr["abilita_art_collegato"] = "NO";

                        dr["id_sottopromo_web"] = Convert.IsDBNull(Reader["id_sottopromo_web"]) ? "" : Convert.ToString(Reader["id_sottopromo_web"]).ToString();
                        dr["data_promo_web"] = Convert.IsDBNull(Reader["data_promo_web"]) ? "" : Convert.ToString(Reader["data_promo_web"]).ToString();
                        dr["pagamento_tre"] = Convert.IsDBNull(Reader["pagamento_tre"]) ? "" : Convert.ToString(Reader["pagamento_tre"]).ToString();
                        dr["titolo_web"] = Convert.IsDBNull(Reader["titolo"]) ? "" : Convert.ToString(Reader["titolo_web"]).ToString();
                        tabella.Rows.InsertAt(dr, tabella.Rows.Count);
                    }
                    Reader.Close();
                }
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }
            return tabella;
        }
        /// <summary>
        /// Finds association rows for sub-promotions of the old promotion idP_old that its
        /// articoli_premi rows point at as targets, and whose copy in promotion idtg_new no longer
        /// exists in contributo_premio. Each result row gives both the old and the new ids of such
        /// a pair.
        /// </summary>
        public DataTable getServiziEliminati(string idP_old,string idtg_new)
        {
            DataTable tabella = new DataTable();
            tabella.Columns.Add("id_premio_old");
            tabella.Columns.Add("id_contributo_old");
            tabella.Columns.Add("id_premio");
            tabella.Columns.Add("id_contributo");
            MySqlConnection connessione = null;
            string query = "";
            try
            {

                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                query = "select id_premio_old,id_contributo_old,id_premio,id_contributo from associazione_target_duplicati where id_contributo_old in (select id_contributo_target from articoli_premi where id_contributo_target>0 and id_premio=@idP_old)";
                query += "and id_premio=@idtg_new and id_contributo not in (select id from contributo_premio where id_premio=@idtg_new)";
                
                MySqlCommand Comand = new MySqlCommand(query, connessione);
                Comand.Parameters.AddWithValue("@idP_old", idP_old);
                Comand.Parameters.AddWithValue("@idtg_new", idtg_new);
                MySqlDataReader Reader = Comand.ExecuteReader();
                if (Reader.HasRows)
                {
                    while (Reader.Read())
                    {
                        DataRow dr = tabella.NewRow();
                        dr["id_premio_old"] = Convert.IsDBNull(Reader["id_premio_old"]) ? "" : Convert.ToString(Reader["id_premio_old"]).ToString();
                        dr["id_contributo_old"] = Convert.IsDBNull(Reader["id_contributo_old"]) ? "" : Convert.ToString(Reader["id_contributo_old"]).ToString();
                        dr["id_premio"] = Convert.IsDBNull(Reader["id_premio"]) ? "" : Convert.ToString(Reader["id_premio"]).ToString();
                        dr["id_contributo"] = Convert.IsDBNull(Reader["id_contributo"]) ? "" : Convert.ToString(Reader["id_contributo"]).ToString();
                        tabella.Rows.InsertAt(dr, tabella.Rows.Count);
                    }
                    Reader.Close();
                }
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }
            return tabella;
        }
        /// <summary>
        /// Checks shop by shop, in the order of elenco_negozi_tutti, whether any sale line refers
        /// to the promotion, or to the given sub-promotion when id_sottop is not empty. It stops at
        /// the first shop with a match, and returns false when the table has no shops.
        /// </summary>
        public bool esiste_vendita_promo_sottopromo(string id_p, string id_sottop)
        {
            bool esiste = false;
            MySqlConnection connessione = null;
            string query = "select * from dettagli_carscar where id_premio=@id_p";
            if(!id_sottop.Equals(""))
                query += " and id_sotto_premio=@id_sottop";
            for (int i = 0; i < elenco_negozi_tutti.Rows.Count; i++)
            {
                string new_ip = elenco_negozi_tutti.Rows[i]["iplocal"].ToString();
                string new_dbname = elenco_negozi_tutti.Rows[i]["nomedb"].ToString();

                connessione = new VodaPcConnection.Connessione().connect_shop(new_ip, new_dbname);
                MySqlCommand Comand = new MySqlCommand(query, connessione);
                Comand.Parameters.AddWithValue("@id_p", id_p);
                if (!id_sottop.Equals(""))
                    Comand.Parameters.AddWithValue("@id_sottop", id_sottop);
                MySqlDataReader Reader = Comand.ExecuteReader();
                if (Reader.HasRows)
                {
                    esiste = true;
                    // Setting i to the row count ends the loop once this iteration has closed its
                    // reader and connection.
                    i = elenco_negozi_tutti.Rows.Count; //esci dal ciclo
                }
                Reader.Close();
                connessione.Close();
            }
            return esiste;
        }
        /// <summary>
        /// Deletes the premi row for id on the master and, once that has succeeded, replays the
        /// same delete through DB_Utility. The statement names only the premi table.
        /// </summary>
        public void eliminaPromo()
        {
            MySqlConnection connessione = null;
            string query = "";
            int n_righe = 0;
            bool fatto = false;
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                query = "delete from premi where id=" + id_numerico(id);
                MySqlCommand comm = new MySqlCommand(query, connessione);
                n_righe = comm.ExecuteNonQuery();
                comm.Dispose();
	            fatto=true;
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }
            if (fatto)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
        }
        /// <summary>
        /// Deletes one contributo_premio row by sp.id on the master, then replays the same delete
        /// through DB_Utility.
        /// </summary>
        public void eliminaSottopromo(sottopromozione sp)
        {
            MySqlConnection connessione = null;
            string query = "";
            int n_righe = 0;
            Boolean fatto=false;
            try
            {
                connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
                query = "delete from contributo_premio where id=" + id_numerico(sp.id);
                MySqlCommand comm = new MySqlCommand(query, connessione);
                n_righe = comm.ExecuteNonQuery();
                comm.Dispose();
	            fatto=true;
            }
            catch (Exception e2)
            {
                Console.Error.WriteLine(e2.Message);
                throw e2;
            }
            finally
            {
                connessione.Close();
            }
            if (fatto)
            {
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(query);
            }
        }

        /// <summary>
        /// In both cases visibile is set to 'NO', and visualizzato to 1 or 0 according to the flag.
        /// The first update runs on the master connection but names obj_magazzino.nomedb as its
        /// schema. The second, with no schema, is passed to scriviInSql for
        /// obj_magazzino.ip_remoto.
        /// </summary>
        public void update_visualizzazione_premio(daticentri obj_magazzino, string idpremio, bool visibile)
        {
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi_tutti);
            MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand commChiusuraRiga = connessione.CreateCommand();
            string visibil = "";
            string visualizzato = "";
            if (visibile)
            {
                visibil = "NO";
                visualizzato = "1";
            }
            else
            {

                visibil = "NO";
                visualizzato = "0";
            }
            string update = " update " + obj_magazzino.nomedb + ".premi set visibile='" + visibil + "',visualizzato='" + visualizzato + "' where id=" + id_numerico(idpremio);
            commChiusuraRiga.CommandText = update;
            commChiusuraRiga.ExecuteNonQuery();
            update = " update premi set visibile='" + visibil + "',visualizzato='" + visualizzato + "' where id=" + id_numerico(idpremio);
            obj_db.scriviInSql(update, connessione, obj_magazzino.ip_remoto);
            connessione.Close();
            
        }
        /// <summary>
        /// Copies promotion id under a new title, dates and visibility using the duplicazione_premi
        /// helper, then copies each of its sub-promotions, their articoli_premi rows, those rows'
        /// articoli_premi_salvadanai entries and the links between sub-promotions. Each copied
        /// article adds an old-to-new mapping to associazione_target_duplicati. When the helper has
        /// queued more than one statement, the full rows of the new promotion are added through
        /// genera_insert_dapremio and sent as one block. Returns the new promotion id.
        /// </summary>
        public int duplicapromo_raffeo_new(string id, string titolo, string dal, string al, bool visibile, daticentri obj_magazzino,Label msg)
        {
             DataTable tabella_associazioni_target = new DataTable();
             tabella_associazioni_target.Columns.Add("idpremio_old");
             tabella_associazioni_target.Columns.Add("idpremio_new");
             tabella_associazioni_target.Columns.Add("idarticolo_old");
             tabella_associazioni_target.Columns.Add("idarticolo_new");
             List<string> statement_daeseguire = new List<string>();
             DB_Utility obj_dbutility = new DB_Utility(ip_server, elenco_negozi_tutti);
             MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
             MySqlCommand commChiusuraRiga = connessione.CreateCommand();
            string statement = "";
            try
            {
                string query_tab1 = "";
                id = id_numerico(id);
                query_tab1 = "select * from contributo_premio where id_premio=" + id;
                MySqlDataAdapter adapter_p = new MySqlDataAdapter(query_tab1, connessione);
                DataTable tabella_contributi = new DataTable();
                adapter_p.Fill(tabella_contributi);
                string vis = "";
                if (visibile) vis = "SI"; else vis = "NO";
                duplicazione_premi obj_duplicazione = new duplicazione_premi();
                
                // The helper returns the new promotion id as text and may add statements to
                // statement_daeseguire. That id is reused as the parent of every copied
                // sub-promotion.
                statement = obj_duplicazione.duplicazione_tabella_premi(commChiusuraRiga, id, titolo, dal, al, "", vis,ref statement_daeseguire);
                foreach (DataRow dr_contributi in tabella_contributi.Rows)
                {


                    DataTable tabella_articolipremi = new DataTable();
                    string id_contributo = dr_contributi["id"].ToString();
                    string titolo_contributo = dr_contributi["titolo"].ToString();
                    query_tab1 = "select * from articoli_premi where id_contributo=" + id_contributo;

                    adapter_p = new MySqlDataAdapter(query_tab1, connessione);
                    adapter_p.Fill(tabella_articolipremi);
                    // statement_contributo is the id of the copied sub-promotion, and becomes the
                    // parent of the copied article rows.
                    string statement_contributo = obj_duplicazione.duplica_tabellacontributi(commChiusuraRiga, id_contributo, statement, "", "");
                    
                    foreach (DataRow dr_articoli in tabella_articolipremi.Rows)
                    {
                        string id_articolopremio_old = dr_articoli["id"].ToString();
                        string new_id_articolopremio = obj_duplicazione.duplica_tabellaarticolipremi(commChiusuraRiga, id_articolopremio_old, statement_contributo,statement, "");
                        obj_duplicazione.duplica_tabellaarticolipremi_salvadanai(commChiusuraRiga, id_articolopremio_old, id_contributo, statement_contributo, new_id_articolopremio);
                        // Each row maps old promotion and old sub-promotion id to their new ids.
                        // Later target re-linking reads this map from
                        // associazione_target_duplicati.
                        DataRow dr_target = tabella_associazioni_target.NewRow();
                        dr_target["idpremio_old"] = id ?? "";
                        dr_target["idpremio_new"] = statement ?? "";
                        dr_target["idarticolo_old"] = id_contributo ?? "";
                        dr_target["idarticolo_new"] = statement_contributo ?? "";
                        tabella_associazioni_target.Rows.Add(dr_target);
                    }

                    string values_target = "";
                    int j = 0;
                    foreach (DataRow dr in tabella_associazioni_target.Rows)
                    {
                        j++;
                        // The pending mappings become one multi-row insert: the first row opens
                        // 'insert ... values (...)' and each further row appends ', (...)'. It
                        // runs when j reaches the row count, so three mappings produce one
                        // statement with three value groups, and no mappings run nothing.
                        if (j == 1)
                            values_target = "insert into associazione_target_duplicati(id_premio_old,id_premio,id_contributo_old,id_contributo) values ("+dr["idpremio_old"].ToString()+"," + dr["idpremio_new"].ToString() + "," + dr["idarticolo_old"].ToString() + ","+dr["idarticolo_new"].ToString()+")";
                        else
                            values_target += ", (" + dr["idpremio_old"].ToString() + "," + dr["idpremio_new"].ToString() + "," + dr["idarticolo_old"].ToString() + "," + dr["idarticolo_new"].ToString() + ")";
                        if (j == tabella_associazioni_target.Rows.Count)
                        {
                            commChiusuraRiga.CommandText = values_target;
                            commChiusuraRiga.ExecuteNonQuery();
                        }
                    }
                    obj_duplicazione.duplica_tabellacontributi_collegati(commChiusuraRiga, id_contributo, statement_contributo);
                }

                if (statement_daeseguire.Count > 1)
                {
                    // The new promotion id goes in with is_target false, so the block carries
                    // deletes plus regenerated rows for the new promotion's groups,
                    // sub-promotions, articles and salvadanai rows. The marker string wraps that
                    // id.
                    genera_insert_dapremio(connessione, statement,false,ref statement_daeseguire);
                    DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi_tutti);
                    obj_db.scrivi_blocco_sqlcodificato(statement_daeseguire,"$PROMO_DUPLICATA;"+statement+"$","PROMO_DUPLICATA",statement);

                    // Convert.ToInt32 throws FormatException if the helper returned non-numeric
                    // text.
                    return Convert.ToInt32(statement);

                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return Convert.ToInt32(statement);

        }
        /// <summary>
        /// Funzione per duplicare i sottopromo e i relativi articoli
        /// </summary>
        /// <param name="idpromo_old">id del promo</param>
        /// <param name="idsottopromo_old">id del sotto promo</param>
        /// <param name="nuovo_titolo">Titolo del sotto promo</param>
        /// <param name="vis">SI o NO</param>
        /// <param name="obj_magazzino">Tipo di negozio daticentri</param>
        /// <param name="new_id_sottop">Il nuovo id del sotto promo, se 0 si usa idsottopromo_old</param>
        /// <returns></returns>
        public int duplicasottopromo(string idpromo_old, string idsottopromo_old,string nuovo_titolo, string vis, daticentri obj_magazzino, int new_id_sottop,Label msg,ref List<string> statement)
        {
            // Id of the last copied sub-promotion. It stays empty when no source row is found, and
            // the final Convert.ToInt32 then throws FormatException.
            string idcontributo = "";
            DB_Utility obj_db = new DB_Utility(ip_server, elenco_negozi_tutti);
            MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand commChiusuraRiga = connessione.CreateCommand();
                
            try
            {
                string query_tab1 = "";
                idpromo_old = id_numerico(idpromo_old);
                // When new_id_sottop is 0 the source is selected by idsottopromo_old, otherwise by
                // new_id_sottop. Either way the row must belong to idpromo_old.
                if (new_id_sottop == 0)
                    query_tab1 = "select * from contributo_premio where id_premio=" + idpromo_old + " and id='" + sql_testo(idsottopromo_old) + "'";
                else
                    query_tab1 = "select * from  contributo_premio where id_premio=" + idpromo_old + " and id='" + new_id_sottop.ToString() + "'";
                MySqlDataAdapter adapter_p = new MySqlDataAdapter(query_tab1, connessione);
                DataTable tabella_contributi = new DataTable();
                adapter_p.Fill(tabella_contributi);
                // Replay mode: when a shop is given, nothing is duplicated. Each statement already
                // in the list runs on that shop's database and is mirrored through scriviInSql to
                // its ip_remoto, then 0 is returned. The list is the one that a call with
                // obj_magazzino null fills.
                if (obj_magazzino != null)
                {
                    MySqlConnection connessione_loc = new VodaPcConnection.Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                    MySqlCommand commChiusuraRiga_loc = connessione_loc.CreateCommand();
                    foreach (string nuova_selezione in statement)
                    {
                        commChiusuraRiga_loc.CommandText = nuova_selezione;
                        commChiusuraRiga_loc.ExecuteNonQuery();
                        obj_db.scriviInSql(nuova_selezione, connessione, obj_magazzino.ip_remoto);
                    }
                    return 0;
                }
                string query = "";
                foreach (DataRow dr_contributi in tabella_contributi.Rows)
                {
                    DataTable tabella_articolipremi = new DataTable();
                    string id_contributo = dr_contributi["id"].ToString();
                    query_tab1 = "select * from articoli_premi where id_contributo=" + id_contributo;
                    adapter_p = new MySqlDataAdapter(query_tab1, connessione);
                    adapter_p.Fill(tabella_articolipremi);

                    // The copy stays in the same promotion, idpromo_old, under the new title. vis
                    // is placed into the text exactly as passed.
                    query = "insert into contributo_premio(id_premio,titolo,valore,soglia,gruppo,idgruppo,visibile,valenza,id_sottopromo_web,data_promo_web,canone,valenza_compenso,emetti_ddt,abilita_serv_collegato,abilita_art_collegato) select " + idpromo_old+ ",'" + sql_testo(nuovo_titolo) + "',valore,soglia,gruppo,idgruppo," + vis + ",valenza,id_sottopromo_web,data_promo_web,canone,valenza_compenso,emetti_ddt,abilita_serv_collegato,abilita_art_collegato from contributo_premio where id=" + id_contributo + ";select last_insert_id()";

                   commChiusuraRiga.CommandText = query;
                    idcontributo = commChiusuraRiga.ExecuteScalar().ToString();
                    // The queued statement deletes any row with the new id and re-inserts the copy
                    // with that explicit id, selecting from the source row. Replaying it on a shop
                    // therefore gives the copy the master's id, provided that shop holds the
                    // source sub-promotion.
                    query = "delete from contributo_premio where id="+idcontributo+";insert into contributo_premio(id,id_premio,titolo,valore,soglia,gruppo,idgruppo,visibile,valenza,id_sottopromo_web,data_promo_web,canone,valenza_compenso,emetti_ddt,abilita_serv_collegato,abilita_art_collegato) select " + idcontributo + ","+  idpromo_old + ",'" + sql_testo(nuovo_titolo) + "',valore,soglia,gruppo,idgruppo," + vis + ",valenza,id_sottopromo_web,data_promo_web,canone,valenza_compenso,emetti_ddt,abilita_serv_collegato,abilita_art_collegato from contributo_premio where id=" + id_contributo + ";";
                    
                    statement.Add(query);

                    foreach (DataRow dr_articoli in tabella_articolipremi.Rows)
                    {
                        string id_articolopremio_old = dr_articoli["id"].ToString();
                        query = "insert into articoli_premi(id_contributo,id_premio,codice,taggy,principale,sconto,upfront,scontrino,imei,sim,fattura_ds,fatturads,tel,cliente_pda,vendita,id_contributo_target,id_premio_target,da_scaricare,premio,prezzo,visibile_servizio,prezzo_dinamico,is_opzione,step,min_step,max_step,titolo_step,tipo,documenti,codice_articolo,somma_canone) ";
                        query += " select " + idcontributo + "," + idpromo_old + ",codice,taggy,principale,sconto,upfront,scontrino,imei,sim,fattura_ds,fatturads,tel,cliente_pda,vendita,id_contributo_target,id_premio_target,da_scaricare,premio,prezzo,visibile_servizio,prezzo_dinamico,is_opzione,step,min_step,max_step,titolo_step,tipo,documenti,codice_articolo,somma_canone from articoli_premi where id=" + id_articolopremio_old + ";select last_insert_id()";
                        
                        commChiusuraRiga.CommandText = query;
                        string idarticolo_new = commChiusuraRiga.ExecuteScalar().ToString();
                        // Same pattern for each article: the master copy supplies the id, and the
                        // queued text deletes and re-inserts it with that id, copied from the
                        // source article row.
                        query = "delete from articoli_premi where id=" + idarticolo_new + ";insert into articoli_premi(id,id_contributo,id_premio,codice,taggy,principale,sconto,upfront,scontrino,imei,sim,fattura_ds,fatturads,tel,cliente_pda,vendita,id_contributo_target,id_premio_target,da_scaricare,premio,prezzo,visibile_servizio,prezzo_dinamico,is_opzione,step,min_step,max_step,titolo_step,tipo,documenti,codice_articolo,somma_canone) ";
                        query += " select " + idarticolo_new + "," + idcontributo + "," + idpromo_old + ",codice,taggy,principale,sconto,upfront,scontrino,imei,sim,fattura_ds,fatturads,tel,cliente_pda,vendita,id_contributo_target,id_premio_target,da_scaricare,premio,prezzo,visibile_servizio,prezzo_dinamico,is_opzione,step,min_step,max_step,titolo_step,tipo,documenti,codice_articolo,somma_canone from articoli_premi where id=" + id_articolopremio_old + ";";
                        statement.Add(query);

                        // These rows are executed on the master and queued as the same text, since
                        // the statement already names the new ids explicitly.
                        query = "insert into articoli_premi_salvadanai(codice,idsalvadanaio,idcontributo,valore,id_artpremio) select codice,idsalvadanaio,";
                        query += idcontributo+",valore," + idarticolo_new + " from articoli_premi_salvadanai where idcontributo=" + id_contributo + " and id_artpremio=" + id_articolopremio_old;
                        statement.Add(query);
                        commChiusuraRiga.CommandText = query;
                        commChiusuraRiga.ExecuteNonQuery();
                    }
                    // Copies the child links of the source sub-promotion under the new one. Links
                    // in which the source appears as a child are not copied.
                    query = "insert into contributi_premio_collegati(id_padre,id_figlio,titolo,obbligatorio) select " + idcontributo + ",id_figlio,titolo,obbligatorio from contributi_premio_collegati where id_padre=" + id_contributo;
                    commChiusuraRiga.CommandText = query;
                    commChiusuraRiga.ExecuteNonQuery();
                    statement.Add(query);
                }
                
                return Convert.ToInt32(idcontributo);
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }
        /// <summary>
        /// Dammi i contributi premio sulla base dell'idcontributo
        /// </summary>
        /// <param name="id_contributo">Può essere vuoto si prendono tutti</param>
        /// <returns></returns>
        public DataTable dammi_contributi_premio(string id_contributo)
        {
            DataTable tabella = new DataTable();
            MySqlConnection connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            // An empty id_contributo returns every contributo_premio row. The trailing space lets
            // the where clause be appended directly.
            string query = "select * from contributo_premio ";
            if (!id_contributo.Equals(""))
             query +="where id=@id_contributo";
            MySqlDataAdapter adapter = new MySqlDataAdapter(query, connessione);
            if (!id_contributo.Equals(""))
                adapter.SelectCommand.Parameters.AddWithValue("@id_contributo", id_contributo);
            adapter.Fill(tabella);
            connessione.Close();
            return tabella;
        }
    
        /// <summary>
        /// Escapes text for use inside a quoted SQL literal; for example, l'offerta becomes
        /// l\'offerta, and null becomes an empty string. Callers add the surrounding quotes
        /// themselves.
        /// </summary>
        private static string sql_testo(object valore)
        {
            return MySqlHelper.EscapeString(Convert.ToString(valore));
        }
        /// <summary>
        /// Produces canonical integer text for ids that are concatenated into SQL. Surrounding
        /// spaces and a sign are accepted and leading zeros are dropped, so " 0042 " gives "42".
        /// Empty, null or non-digit input throws FormatException, and values beyond the long range
        /// throw OverflowException.
        /// </summary>
        private static string id_numerico(object valore)
        {
            return long.Parse(Convert.ToString(valore), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    /// <summary>
    /// Replaces the contributo_salvadanai rows of the sub-promotion held in id with the given
    /// salvadanaio ids, inside a transaction on the master: one delete, then one insert per
    /// selected id. Each statement is handed to scriviSqlInLocale right after it runs. An empty
    /// list just clears the rows. On error the transaction is rolled back and the exception
    /// rethrown.
    /// </summary>
    public void salvadanaiStandard(List<string> arrSelezionati)
    { 
            MySqlConnection connessione = null;
        string query="";
        int n_righe = 0;
        bool fatto = false;
        MySqlTransaction myTrans=null;
        try
        {
            connessione = new VodaPcConnection.Connessione().connect_master(ip_server);
            myTrans = connessione.BeginTransaction();
           DB_Utility obj = new DB_Utility(ip_server,elenco_negozi_tutti);
           MySqlCommand command = new MySqlCommand();
           command.Connection = connessione;
            query="delete from contributo_salvadanai where idcontributo="+id_numerico(this.id);
            command.CommandText = query;
            n_righe = command.ExecuteNonQuery();
            obj.scriviSqlInLocale(query);
            for (int i = 0; i < arrSelezionati.Count; i++)
            {
                query = "insert into contributo_salvadanai(idcontributo,idsalvadanaio) values ('" + sql_testo(this.id) + "','" + sql_testo(arrSelezionati[i]) + "')";
                command.CommandText = query;
                n_righe = command.ExecuteNonQuery();
                obj.scriviSqlInLocale(query);
            }
            command.Dispose();
	        myTrans.Commit();
	        fatto=true;
        }
        catch (Exception e2)
        {
            myTrans.Rollback();
            Console.Error.WriteLine(e2.Message);
            throw e2;
        }
        finally
        {
            connessione.Close();
        }
    }
    }
}
