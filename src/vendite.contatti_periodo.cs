/*
 * Builds contact lists, best-seller rankings and period sales listings by querying each shop's
 * database, often staging intermediate rows in the master's tmp_table under an operator value.
 * dammi_contatti_vendite_new first stages the chosen articles and services in tmp_table, then runs
 * per-shop queries that join against those staged rows and merges every result into one table.
 * dammi_migliori_articoli_vendite writes per-shop quantity totals into tmp_table and then ranks
 * them on the master for each homepage category. dammi_dettagli_vendite_periodo sums one
 * operator's tmp_table rows per code and shop. The other methods read batch-processing detail rows
 * from the master or collect sales lines from the shops of one company.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Windows.Forms;
using VodaPcConnection;

namespace AlraLix
{
    public partial class vendite
    {
        /// <summary>
        /// Returns sale lines with their contacts for the shops in dtcentrisel, or quick contacts
        /// from the master when contatto_veloce is set. Otherwise articles are staged with v2='A',
        /// then services with v2 'S', 'P' or 'T'. Each shop is queried once with no article filter
        /// when nothing is staged, or four times (articles, S, T, P) when something is. Every
        /// result is appended to dati_export with Merge.
        /// </summary>
        public DataTable dammi_contatti_vendite_new(string data_ricontatto,bool contatto_veloce,DataTable dtcentrisel ,DataTable elenco_classificazioni, DataTable elenco_articoli, DataTable elenco_servizi, string dal, string al,string idoperatore,bool solotelefono,string nome,string cognome,string numtel)
        {
            DataTable gruppi_padre = new DataTable();
            Utility_lib utility_lib = new Utility_lib(ip_server);
            // Comes before any staging insert below; every later tmp_table insert, delete and read
            // uses the same operator value.
            utility_lib.elimina_da_Tmp_Table(idoperatore);
            MySqlConnection conn_cliente = new Connessione().connect_master(ip_server);
            MySqlCommand objCommand_tmp = conn_cliente.CreateCommand();
            // Escaped and quoted once, then reused as a SQL literal in every tmp_table statement;
            // a null operator becomes ''.
            string operatore_sql = "'" + MySqlHelper.EscapeString(idoperatore ?? "") + "'";
            if (!contatto_veloce)
            {
                foreach (DataRow element in elenco_classificazioni.Rows)
                {
                    string query_articoli_su_classificazione = "";
                    int id_insieme = 0;
                    int id_gruppo = 0;
                    int id_sottogruppo = 0;
                    int id_marca = 0;
                    // A DBNull cell turns into "" through ToString, so missing ids count as 0 and
                    // an empty brand is skipped.
                    string insieme = element["id_insieme"]?.ToString() ?? "";
                    string gruppo = element["id_gruppo"]?.ToString() ?? "";
                    string sottogruppo = element["id_sottogruppo"]?.ToString() ?? "";
                    string marca = element["marca"]?.ToString() ?? "";
                    // Convert.ToInt32 throws FormatException on non-numeric text, which ends the
                    // whole call.
                    if (!insieme.Equals("")) id_insieme = System.Convert.ToInt32(insieme);
                    else id_insieme  =0;
                    if (!gruppo.Equals(""))  id_gruppo = System.Convert.ToInt32(gruppo);
                    else id_gruppo  =0;
                    if (!sottogruppo.Equals("")) id_sottogruppo = System.Convert.ToInt32(sottogruppo);
                    else id_sottogruppo  =0;
                    // Precedence is insieme, then group, then brand alone. Example: insieme 0,
                    // gruppo 5, sottogruppo 3, marca "X" stages articles with idgruppo 5,
                    // idsottogruppo 3 and brand X.
                    if (id_insieme > 0)
                    {
                        // Articles are staged with d1=1, v2='A' and the code in v1. With an
                        // insieme the brand still narrows the list, while group and subgroup are
                        // ignored.
                        query_articoli_su_classificazione = "insert into tmp_table(operatore,d1,v2,v1) select " + operatore_sql + ",1,'A',codice from (select * from articolo where 1=1";
                        if(!marca.Equals(""))
                            query_articoli_su_classificazione += " and marca='"+marca.Replace("'","''")+"'"; 
                        query_articoli_su_classificazione += ") as a join (select * from insiemi_articoli where id_insieme='" + id_insieme.ToString() + "') as i on a.codice=i.codart ";
                    }
                    else if (id_gruppo > 0)
                    {
                        query_articoli_su_classificazione = "insert into tmp_table(operatore,d1,v2,v1) select " + operatore_sql + ",1,'A',codice from articolo where idgruppo='" + id_gruppo.ToString() + "'";
                        // A subgroup only narrows a chosen group; a row with a subgroup but no
                        // group and no brand stages nothing.
                        if (id_sottogruppo > 0)
                            query_articoli_su_classificazione += " and idsottogruppo='" + id_sottogruppo.ToString() + "'";
                        if (!marca.Equals(""))
                            query_articoli_su_classificazione += " and marca='" + marca.Replace("'", "''") + "'"; 
                    }
                    else if (!marca.Equals(""))
                    {
                        query_articoli_su_classificazione = "insert into tmp_table(operatore,d1,v2,v1) select " + operatore_sql + ",1,'A',codice from articolo where marca='" + marca.Replace("'","''") + "'";
                    }
                    // Rows with no usable key produce no statement and are skipped.
                    if (query_articoli_su_classificazione.Equals("")) continue;
                    objCommand_tmp.CommandText = query_articoli_su_classificazione;
                    objCommand_tmp.ExecuteNonQuery(); 
                }
                
                foreach (DataRow element in elenco_articoli.Rows)
                {
                    string codice_articolo = element["codice_articolo"]?.ToString() ?? "";
                    // Each chosen code is staged as given, even if a classification above already
                    // added it; the next step removes such duplicates.
                    string query_articoli_su_classificazione = "insert into tmp_table(operatore,d1,v2,v1) select " + operatore_sql + ",1,'A','" + MySqlHelper.EscapeString(codice_articolo) + "'";
                    objCommand_tmp.CommandText = query_articoli_su_classificazione;
                    objCommand_tmp.ExecuteNonQuery();
                }

                // Collapses the staged articles into distinct d1=2 rows and drops the d1=1 rows.
                // Example: code X staged by an insieme and again by the article list gives two
                // d1=1 rows and one d1=2 row. Both statements run as one command, and the insert
                // must come first or nothing would be left to copy.
                string query_gruppi_padri = "insert into tmp_table(v1,operatore,d1,v2) select distinct v1,operatore,2,'A' from tmp_table where operatore=" + operatore_sql + " and d1=1 and v2='A';";
                query_gruppi_padri += "delete from tmp_table where operatore=" + operatore_sql + " and d1=1 and v2='A';";
                objCommand_tmp.CommandText = query_gruppi_padri;
                objCommand_tmp.ExecuteNonQuery();

                // Services are staged after the dedup step, so they keep d1=1. Per row the
                // precedence is servizio ('S'), then pista ('P'), then target ('T'), with the
                // numeric id in v1.
                foreach (DataRow element in elenco_servizi.Rows)
                {
                    string query_articoli_su_classificazione = "";
                    int id_target = 0;
                    int id_pista = 0;
                    int id_servizio = 0;
                    string target = element["id_target"]?.ToString() ?? "";
                    string pista = element["id_pista"]?.ToString() ?? "";
                    string servizio = element["id_servizio"]?.ToString() ?? "";
                    if (!target.Equals(""))
                        id_target = System.Convert.ToInt32(target);
                    else id_target = 0;
                    if (!pista.Equals(""))
                        id_pista = System.Convert.ToInt32(pista);
                    else id_pista = 0;
                    if (!servizio.Equals(""))
                        id_servizio = System.Convert.ToInt32(servizio);
                    else
                        id_servizio = 0;
                    string query = "";
                    if (id_servizio > 0)
                        query_articoli_su_classificazione = "insert into tmp_table(operatore,d1,v1,v2) values(" + operatore_sql + ",1," + id_servizio.ToString() + ",'S')";
                    else if (id_pista > 0)
                        query_articoli_su_classificazione = "insert into tmp_table(operatore,d1,v1,v2) values(" + operatore_sql + ",1," + id_pista.ToString() + ",'P')";
                    else if(id_target>0)
                        query_articoli_su_classificazione = "insert into tmp_table(operatore,d1,v1,v2) values(" + operatore_sql + ",1," + id_target.ToString() + ",'T')";
                    if (!query_articoli_su_classificazione.Equals(""))
                    {
                        objCommand_tmp.CommandText = query_articoli_su_classificazione;
                        objCommand_tmp.ExecuteNonQuery();
                    }
                }
                conn_cliente.Close();

                // Both bounds become yyyyMMdd text and are later compared quoted with datadoc;
                // Convert.ToDateTime parses with the current culture. The quick-contact query
                // never uses them.
                if (dal != "") dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
                if (al != "") al = Convert.ToDateTime(al).ToString("yyyyMMdd");


            }

            DataTable dati_export = new DataTable();
            if (contatto_veloce)
            {
                // Quick contacts come only from npuntocassa.contatti with contatto_rapido=1. The
                // check flags become SI or NO, and data_ricontatto becomes dd/MM/yyyy or "".
                string query = "select c.*,c.id as idcontatto,c.telefono as ntelefono,c.data_nascita as data_dinascita,c.idcentro as idcentro_contatto,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5,cast(if(data_ricontatto is null,'',DATE_FORMAT(data_ricontatto,\"%d/%m/%Y\")) as char(10)) as daricontattare  from  npuntocassa.contatti as c  where contatto_rapido=1 ";
                // The date is compared as an unquoted yyyyMMdd number; contacts whose
                // data_ricontatto is NULL fail the comparison and are left out.
                if (!data_ricontatto.Equals(""))
                    query += " and data_ricontatto<=" + System.Convert.ToDateTime(data_ricontatto).ToString("yyyyMMdd");
                MySqlDataAdapter adp = new MySqlDataAdapter(query, conn_cliente);
                adp.Fill(dati_export);
            }
            else
            {
                foreach (DataRow element in dtcentrisel.Rows)
                {
                    DataTable dati_export_tmp = new DataTable();
                    // Each selected shop is found by its numcodice, and its ip and database name
                    // come from elenco_negozi.
                    string idcentro = element["numcodice"]?.ToString() ?? "";
                    daticentri dati = new daticentri(elenco_negozi);
                    dati.caricaMagazzinoPercodice(idcentro);
                    MySqlConnection mySqlConnection = new Connessione().connect_shop(dati.ip, dati.nomedb);
                    DataTable elenco_tmp_table = utility_lib.dammi_dati_tmptable(idoperatore, conn_cliente);
                    // With no staged rows for this operator, sales are not narrowed by article or
                    // service.
                    if (elenco_tmp_table.Rows.Count == 0)
                    {
                       
                        // Reads detail lines of non-cancelled 'CO' documents, optionally within
                        // datadoc bounds, and attaches the contact found by idcontatto and
                        // idcentro_contatto.
                        string query = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5,cast(if(data_ricontatto is null,'',DATE_FORMAT(data_ricontatto,\"%d/%m/%Y\")) as char(10)) as daricontattare  from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                        // Without solotelefono, only sales linked to a contact (idcontatto>0) are
                        // read and the join is inner, so every row has contact fields.
                        if(!solotelefono) query += " idcontatto>0 and ";
                        query += " c.documento='CO'";
                       
                            if (dal != "") query += " and c.datadoc>='" + dal + "'";
                            if (al != "") query += "  and c.datadoc<='" + al + "'";
                        
                        query += " and annullato='NO') as d )as d ";
                        // With solotelefono the contact join is LEFT, so sales with no contact are
                        // kept with NULL contact columns.
                        if (solotelefono) query += " LEFT ";
                        query+= " JOIN npuntocassa.contatti as c on d.idcontatto=c.id  and d.idcentro_contatto=c.idcentro where 1=1 ";

                        // Name, surname and number are matched as substrings on contact fields. In
                        // solotelefono mode only the number is matched, against the sale's
                        // ntelefono.
                        if(!solotelefono)
                       {
                        if (!nome.Equals("")) query += " and c.nome like '%" +MySqlHelper.EscapeString(nome)+"%' ";
                        if (!cognome.Equals("")) query += " and c.cognome like '%" + MySqlHelper.EscapeString(cognome) + "%' ";
                        if (!numtel.Equals("")) query += " and (c.cellulare like '%" + MySqlHelper.EscapeString(numtel) + "%' or c.telefono like '%" + MySqlHelper.EscapeString(numtel) + "%')";
                       }else
                        {
                            if (!numtel.Equals("")) query += " and d.ntelefono like '%" + MySqlHelper.EscapeString(numtel) + "%'";
                        }
                     


                            // In solotelefono mode, rows without a joined contact have NULL
                            // data_ricontatto and are dropped whenever this date is given.
                            if (!data_ricontatto.Equals(""))
                                query += " and data_ricontatto<=" + System.Convert.ToDateTime(data_ricontatto).ToString("yyyyMMdd");

                        MySqlDataAdapter adp = new MySqlDataAdapter(query, mySqlConnection);
                        adp.Fill(dati_export_tmp);
                        // Merge appends rows (the tables have no primary key), so the same line
                        // can come back from several shops' queries.
                        dati_export.Merge(dati_export_tmp);
                    }
                    else
                    {
                       
                        // Article filter: only lines whose codice matches a deduplicated d1=2 'A'
                        // row are read. The contact join is always LEFT in the filtered queries,
                        // but idcontatto>0 still applies without solotelefono.
                        string query = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5 ,cast(if(data_ricontatto is null,'',DATE_FORMAT(data_ricontatto,\"%d/%m/%Y\")) as char(10)) as daricontattare   from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                        if(!solotelefono) query += " idcontatto>0 and ";
                        query += " c.documento='CO'";
                       
                            if (dal != "") query += " and c.datadoc>='" + dal + "'";
                            if (al != "") query += "  and c.datadoc<='" + al + "'";
                        
                        query+= " and annullato='NO') as d join (select v1 from npuntocassa.tmp_table where operatore=" + operatore_sql + " and v2='A' and d1=2) as t  on d.codice=t.v1";
                        query += " )as d LEFT JOIN npuntocassa.contatti as c on d.idcontatto=c.id   and d.idcentro_contatto=c.idcentro where 1=1 ";

                       if(!solotelefono)
                       {
                        if (!nome.Equals("")) query += " and c.nome like '%" +MySqlHelper.EscapeString(nome)+"%' ";
                        if (!cognome.Equals("")) query += " and c.cognome like '%" + MySqlHelper.EscapeString(cognome) + "%' ";
                        if (!numtel.Equals("")) query += " and (c.cellulare like '%" + MySqlHelper.EscapeString(numtel) + "%' or c.telefono like '%" + MySqlHelper.EscapeString(numtel) + "%')";
                       }else
                        {
                            if (!numtel.Equals("")) query += " and d.ntelefono like '%" + MySqlHelper.EscapeString(numtel) + "%'";
                        }


                        if (!data_ricontatto.Equals(""))
                            query += " and data_ricontatto<=" + System.Convert.ToDateTime(data_ricontatto).ToString("yyyyMMdd");
                        MySqlDataAdapter adp = new MySqlDataAdapter(query, mySqlConnection);

                        adp.Fill(dati_export_tmp);
                        dati_export.Merge(dati_export_tmp);
                         // Service filter: lines whose id_sotto_premio equals a staged 'S' id. A
                         // line that also matched the article query is added a second time.
                         query = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5,cast(if(data_ricontatto is null,'',DATE_FORMAT(data_ricontatto,\"%d/%m/%Y\")) as char(10)) as daricontattare   from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                         if(!solotelefono) query += " idcontatto>0 and ";
                        query += " c.documento='CO'";
                        if (dal != "") query += " and c.datadoc>='" + dal + "'";
                        if (al != "") query += "  and c.datadoc<='" + al + "'";
                      query+=  " and annullato='NO') as d join (select v1 from npuntocassa.tmp_table where operatore=" + operatore_sql + " and v2='S') as t  on d.id_sotto_premio=t.v1";
                       query += " )as d LEFT JOIN npuntocassa.contatti as c on d.idcontatto=c.id   and d.idcentro_contatto=c.idcentro where 1=1 ";

                        if(!solotelefono)
                       {
                        if (!nome.Equals("")) query += " and c.nome like '%" +MySqlHelper.EscapeString(nome)+"%' ";
                        if (!cognome.Equals("")) query += " and c.cognome like '%" + MySqlHelper.EscapeString(cognome) + "%' ";
                        if (!numtel.Equals("")) query += " and (c.cellulare like '%" + MySqlHelper.EscapeString(numtel) + "%' or c.telefono like '%" + MySqlHelper.EscapeString(numtel) + "%')";
                       }else
                        {
                            if (!numtel.Equals("")) query += " and d.ntelefono like '%" + MySqlHelper.EscapeString(numtel) + "%'";
                        }


                        if (!data_ricontatto.Equals(""))
                            query += " and data_ricontatto<=" + System.Convert.ToDateTime(data_ricontatto).ToString("yyyyMMdd");

                        adp = new MySqlDataAdapter(query, mySqlConnection);
                        // Cleared before each refill so that rows already merged are not merged
                        // again; the columns stay.
                        dati_export_tmp.Clear();
                         adp.Fill(dati_export_tmp);
                        dati_export.Merge(dati_export_tmp);

                        // Target filter: lines whose id_premio equals a staged 'T' id.
                        query = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5,cast(if(data_ricontatto is null,'',DATE_FORMAT(data_ricontatto,\"%d/%m/%Y\")) as char(10)) as daricontattare    from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                        if (!solotelefono) query += " idcontatto>0 and ";
                        query += " c.documento='CO'";
                       
                            if (dal != "") query += " and c.datadoc>='" + dal + "'";
                            if (al != "") query += "  and c.datadoc<='" + al + "'";
                        
                        query+= " and annullato='NO') as d join (select v1 from npuntocassa.tmp_table where operatore=" + operatore_sql + " and v2='T') as t  on d.id_premio=t.v1";
                        query += " )as d LEFT JOIN npuntocassa.contatti as c on d.idcontatto=c.id   and d.idcentro_contatto=c.idcentro where 1=1 ";

                        if(!solotelefono)
                       {
                        if (!nome.Equals("")) query += " and c.nome like '%" +MySqlHelper.EscapeString(nome)+"%' ";
                        if (!cognome.Equals("")) query += " and c.cognome like '%" + MySqlHelper.EscapeString(cognome) + "%' ";
                        if (!numtel.Equals("")) query += " and (c.cellulare like '%" + MySqlHelper.EscapeString(numtel) + "%' or c.telefono like '%" + MySqlHelper.EscapeString(numtel) + "%')";
                       }else
                        {
                            if (!numtel.Equals("")) query += " and d.ntelefono like '%" + MySqlHelper.EscapeString(numtel) + "%'";
                        }


                        if (!data_ricontatto.Equals(""))
                            query += " and data_ricontatto<=" + System.Convert.ToDateTime(data_ricontatto).ToString("yyyyMMdd");

                        adp = new MySqlDataAdapter(query, mySqlConnection);
                        dati_export_tmp.Clear();
                        adp.Fill(dati_export_tmp);
                        dati_export.Merge(dati_export_tmp);

                        // Pista filter: lines whose id_sotto_premio is a contributo_premio id
                        // belonging to a staged group or to a direct child group of it.
                        query = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5,cast(if(data_ricontatto is null,'',DATE_FORMAT(data_ricontatto,\"%d/%m/%Y\")) as char(10)) as daricontattare    from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                        if (!solotelefono) query += " idcontatto>0 and ";
                        query += " c.documento='CO'";
                       
                            if (dal != "") query += " and c.datadoc>='" + dal + "'";
                            if (al != "") query += "  and c.datadoc<='" + al + "'";
                      query+=  " and annullato='NO') as d join ";

                        // The first half takes contributo_premio rows whose idgruppo is staged;
                        // the second takes those whose group has a staged id_gruppo_padre. Only
                        // one level below the staged group is reached, and UNION removes ids found
                        // by both.
                        query += "(select id from contributo_premio c join ( select v1 from npuntocassa.tmp_table where operatore=" + operatore_sql + " and v2='P') as t on c.idgruppo=t.v1 union ";
                        query += "select c.id from contributo_premio as c join (select g.id from gruppi_target as g join  ( select v1 from npuntocassa.tmp_table where operatore=" + operatore_sql + " and v2='P') as t on id_gruppo_padre=t.v1) as g on c.idgruppo=g.id) as c ";

                          query+=   "   on d.id_sotto_premio=c.id";
                       query += " )as d LEFT JOIN npuntocassa.contatti as c on d.idcontatto=c.id and d.idcentro_contatto=c.idcentro where 1=1 ";

                        if(!solotelefono)
                       {
                        if (!nome.Equals("")) query += " and c.nome like '%" +MySqlHelper.EscapeString(nome)+"%' ";
                        if (!cognome.Equals("")) query += " and c.cognome like '%" + MySqlHelper.EscapeString(cognome) + "%' ";
                        if (!numtel.Equals("")) query += " and (c.cellulare like '%" + MySqlHelper.EscapeString(numtel) + "%' or c.telefono like '%" + MySqlHelper.EscapeString(numtel) + "%')";
                       }else
                        {
                            if (!numtel.Equals("")) query += " and d.ntelefono like '%" + MySqlHelper.EscapeString(numtel) + "%'";
                        }


                        if (!data_ricontatto.Equals(""))
                            query += " and data_ricontatto<=" + System.Convert.ToDateTime(data_ricontatto).ToString("yyyyMMdd");


                        adp = new MySqlDataAdapter(query, mySqlConnection);
                        dati_export_tmp.Clear();
                         adp.Fill(dati_export_tmp);
                        dati_export.Merge(dati_export_tmp);
                    }
                    mySqlConnection.Close();
                }
            }
            return dati_export;
        }
        
        /// <summary>
        /// Returns, for up to numcolonne homepage groups or subgroups, the quanti best-selling
        /// codes by quantity over the last giorni_fa days, summed across all shops. Results come in
        /// blocks by category, each block ranked from position 1.
        /// </summary>
        public DataTable dammi_migliori_articoli_vendite(bool gruppo,bool sottogruppo,int quanti,int giorni_fa,string idoperatore,int numcolonne)
        {
            // The prefix keeps this staging apart from the operator's other tmp_table rows; gruppo
            // wins when both flags are set.
            if (gruppo)
                idoperatore = "HOMEGRUPPO" + idoperatore;
            else if (sottogruppo)
                idoperatore = "HOMESOTTO" + idoperatore;

            DataTable res = null;
            Utility_lib utility_lib = new Utility_lib(ip_server);
            utility_lib.elimina_da_Tmp_Table(idoperatore??"");
            foreach (DataRow element in elenco_negozi.Rows)
            {
                string numcodice = element["numcodice"]?.ToString() ?? "";
                daticentri dati = new daticentri(elenco_negozi);
                dati.caricaMagazzinoPercodice(numcodice);
                MySqlConnection mySqlConnection = new Connessione().connect_shop(dati.ip,dati.nomedb);
                string dal,query;
                MySqlCommand objCommand;
                DateTime dataoggi = DateTime.Now;
                // The start date is giorni_fa+1 days back. Example: giorni_fa 7 on the 10th gives
                // the 2nd, written as yyyyMMdd and compared unquoted with datadoc.
                dataoggi = dataoggi.AddDays(-1*giorni_fa-1);
                dal = dataoggi.ToString("yyyyMMdd");
                // Runs on each shop's connection but writes to npuntocassa.tmp_table. For each
                // code of a homepage group or subgroup it stores the summed quantity in d1 and the
                // group id in v5, so a code can appear once per shop.
                query = "insert into npuntocassa.tmp_table(operatore,v1,v2,v3,v4,v5,d1) select '"+MySqlHelper.EscapeString(idoperatore ?? "")+"',f.codice,f.descrizione," +
                    "f.famiglia,f.categoria,f.idraggr,d.tot from (select codice,descrizione,a.famiglia,a.categoria,f.id as idraggr from articolo as a join ";
                if (gruppo)
                {
                    query += " npuntocassa.famiglia as f on a.idgruppo=f.id where f.homepage=1) as f ";
                }else if(sottogruppo)
                {
                    query += " npuntocassa.categorie as f on a.idsottogruppo=f.id where f.homepage=1) as f ";
                }
                query += "join (select codice,sum(qta) as tot from carscar as c join dettagli_carscar as d on (c.id=d.CodiceOrdine) and c.idCentro=d.idcentro where c.documento='CO' ";
                query += " and c.annullato='NO' and c.datadoc>=" + dal + " group by codice) as d on f.codice=d.codice";
                objCommand = mySqlConnection.CreateCommand();
                objCommand.CommandText = query;
                objCommand.ExecuteNonQuery();
                mySqlConnection.Close();
            }
            DataTable  categorie = new DataTable();
            MySqlConnection conn_master = new Connessione().connect_master(ip_server);
            // Categories are read from the master: famiglia for groups, categorie otherwise.
            if (gruppo)
            {
                string query_cat = "select * from famiglia where homepage=1";
                MySqlDataAdapter adp = new MySqlDataAdapter(query_cat, conn_master);
                adp.Fill(categorie);
            }else
            {
                string query_cat = "select * from categorie where homepage=1";
                MySqlDataAdapter adp = new MySqlDataAdapter(query_cat, conn_master);
                adp.Fill(categorie);
            }
            // Caps the column count at the number of homepage categories. Example: numcolonne 4
            // with 3 categories gives 3.
            int numero = numcolonne;
            if (categorie.Rows.Count < numcolonne)
                numero = categorie.Rows.Count;

            for (int g = 0; g < numero; g++)
            {
                string id_gruppo = categorie.Rows[g]["id"]?.ToString() ?? "";
                // Sums d1 per code across shops, keeps the top quanti, and numbers them through
                // the @row variable, which the cross join with (SELECT @row := 0) resets for each
                // query.
                string query_migliori = "select  @row := @row + 1 as posizione,c.* from (select  v1 as codice,v2 as descrizione,v3 as famiglia,v4 as categoria,sum(d1) as tot,v5 as id_grupposottogruppo from tmp_table where operatore='" + MySqlHelper.EscapeString(idoperatore ?? "") + "' and v5='" + id_gruppo + "' group by codice order by tot desc limit " + quanti.ToString() + ") as c,";
                query_migliori += " (SELECT @row := 0) r        ";
                MySqlDataAdapter adp_query_migliori = new MySqlDataAdapter(query_migliori, conn_master);
                DataTable tmp_res = new DataTable();
            
                adp_query_migliori.Fill(tmp_res);


                    // The schema is cloned from the first result. With no homepage category or
                    // numcolonne 0 the loop never runs and null is returned.
                    if (res == null)
                        res = tmp_res.Clone();
                    foreach(DataRow element in tmp_res.Rows)
                    {
                        res.ImportRow(element);
                    }
                
            }
            conn_master.Close();
            return res;


        }
  
        /// <summary>
        /// For each shop, finds the distinct target=0 codes sold on non-cancelled 'CO' documents
        /// between dal and al. Each code's sales figures come from
        /// articolo.get_dati_vendita_articolo and are passed to obj_util.insert_in_Tmp_Table
        /// together with the shop's magazzino.
        /// </summary>
        public void carica_codici_venduti_periodo(System.Collections.ArrayList negozi,string dal,string al,Utility_lib obj_util,string operatore)
        {

            

            try
            {
                // Both bounds are required: an empty or unparsable string throws before any shop
                // is read.
                dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
                al = Convert.ToDateTime(al).ToString("yyyyMMdd");
                // The foreach casts each ArrayList element to daticentri, so any other element
                // type throws InvalidCastException.
                foreach (daticentri daticentri in negozi)
                {
                    MySqlConnection conn_negozio = new Connessione().connect_shop(daticentri.ip, daticentri.nomedb);

                    string query = "select distinct d.codice,a.descrizione,a.famiglia,a.categoria,a.marca from dettagli_carscar as d join articolo as a on d.codice=a.codice " +
                " where (codiceordine,idcentro) in (select id,idcentro from carscar where documento='CO' and annullato='NO' and datadoc>='" + dal + "' and datadoc<='" + al + "') and "+
                " a.target=0";
                    MySqlCommand objCommand = conn_negozio.CreateCommand();
                    objCommand.CommandText = query;

                   
                    DataTable ricerca_articoli = new DataTable();
                    MySqlDataAdapter adp_objRdr = new MySqlDataAdapter(query, conn_negozio);
                    adp_objRdr.Fill(ricerca_articoli);
                    
                    foreach (DataRow dr in ricerca_articoli.Rows)
                    {
                        articolo articolo_obj = new articolo(ip_server, conn_negozio);
                        string codice = dr["codice"].ToString();
                        string descrizione = dr["descrizione"].ToString();
                        string famiglia = dr["famiglia"].ToString();
                        string categoria = dr["categoria"].ToString();
                        string marca = dr["marca"].ToString();
                        // Must run before the insert, which reads the totals this call leaves on
                        // articolo_obj.
                        articolo_obj.get_dati_vendita_articolo(codice, dal, al);
                        obj_util.insert_in_Tmp_Table(operatore, codice,
                         descrizione, daticentri.magazzino, famiglia, categoria, (decimal)articolo_obj.totale_prezzo, (decimal)articolo_obj.totale_prezzo_noiva,
                         (decimal)articolo_obj.totale_costo, (decimal)articolo_obj.totale_qta_vendute,
                         (decimal)articolo_obj.salvadanai_tutti,marca);
                    }
                    conn_negozio.Close();
                }
         }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Sums d1 to d5 of one operator's tmp_table rows. Without pdv it gives one row per code
        /// and v3 value, ordered by v3 then v2; with pdv it keeps only rows whose v3 equals pdv and
        /// groups by code.
        /// </summary>
        public DataTable dammi_dettagli_vendite_periodo(string pdv,string operatore)
        {
            DataTable res = new DataTable();
            MySqlConnection conn_master = new Connessione().connect_master(ip_server);
            string query = "select v1,v2,v3,v4,v5,v6,sum(d1) as d1,sum(d2) as d2,sum(d3) as d3,sum(d4) as d4,sum(d5) as d5 from tmp_table where operatore='"+MySqlHelper.EscapeString(operatore ?? "")+"'group by v3,v1 order by v3,v2 asc";
            if(!pdv.Equals(""))
            query = "select v1,v2,v3,v4,v5,v6,sum(d1) as d1,sum(d2) as d2,sum(d3) as d3,sum(d4) as d4,sum(d5) as d5 from tmp_table where operatore='"+MySqlHelper.EscapeString(operatore ?? "")+"' and v3='"+pdv.Replace("'","''")+"' group by v1 order by v1 asc";
            MySqlDataAdapter adp = new MySqlDataAdapter(query, conn_master);
            adp.Fill(res);
            conn_master.Close();
            return res;

        }
        
        public DataTable dammi_movimenti_elaborati_periodo(string dal, string al,List<int> idcentro_selezionati)
        {
            DataTable movimenti_vendite = new DataTable();
            MySqlConnection conn_master = null;
            try
            {
                conn_master = new Connessione().connect_master(ip_server);

                // Only 'CO' and 'RC' documents of target=0 articles in the chosen centres are
                // returned.
                string strsql = "select * from vendite_elaborazione_dettagli where  (documento='CO' or documento='RC') and target=0 and idcentro in ";
                // Builds the IN list. Example: [3, 7] gives "(,3,7)", and the Replace turns it
                // into "(3,7)". An empty list leaves "()", which MySQL does not accept, so the
                // fill throws.
                string temp_centri_selezionati = "(";
                for (int i = 0; i < idcentro_selezionati.Count; i++)
                {
                    temp_centri_selezionati = temp_centri_selezionati + "," + idcentro_selezionati[i].ToString();
                }
                temp_centri_selezionati += ")";
                temp_centri_selezionati = temp_centri_selezionati.Replace("(,", "(").Replace(",)", ")");
                strsql += temp_centri_selezionati;
                // Each bound is optional, converted to yyyyMMdd and compared unquoted with
                // datadoc.
                if (!dal.Equals(""))
                    strsql += " and datadoc>=" + Convert.ToDateTime(dal).ToString("yyyyMMdd");

                if (!al.Equals(""))
                    strsql += " and datadoc<=" + Convert.ToDateTime(al).ToString("yyyyMMdd");
                MySqlDataAdapter adp = new MySqlDataAdapter(strsql, conn_master);
                adp.Fill(movimenti_vendite);
                conn_master.Close();
            }
            catch(Exception)
            {
                // The connection is closed before the exception is rethrown with its original
                // stack.
                conn_master?.Close();
                throw;
            }
            return movimenti_vendite;
        }

        public DataTable dammi_movimento_daVenditeElaborate(string idcarscar,string idcentro)
        {
            DataTable movimenti_vendite = new DataTable(); 
            MySqlConnection conn_master = null;
            try
                {
                    conn_master = new Connessione().connect_master(ip_server);
                
                // Returns every batch detail row for one sale and centre pair; an unknown pair
                // gives an empty table.
                string strsql = "select * from vendite_elaborazione_dettagli where id='"+MySqlHelper.EscapeString(idcarscar ?? "")+"' and idcentro='"+MySqlHelper.EscapeString(idcentro ?? "")+"'";
              
                MySqlDataAdapter adp = new MySqlDataAdapter(strsql, conn_master);
                adp.Fill(movimenti_vendite);
                conn_master.Close();
                }
            catch(Exception)
            {
                conn_master?.Close();
                throw;
            }
            return movimenti_vendite;
        }
       
        /// <summary>
        /// Collects, for each shop of the company or for the single shop idcentro, sale lines of
        /// non-cancelled 'CO' documents that either lack a receipt or are tied to a salvadanaio
        /// with galrotro=1. Each shop's rows are appended with its name in the negozio column.
        /// </summary>
        public  DataTable movimenti_vendita_gestore_contoEconomico(string dal,string al,string azienda,string idcentro)
        {
            DataTable dati_export = new DataTable();
            DataTable elenco_negozi_gestore = new DataTable();
            // With no idcentro the shop list is filtered by azienda; otherwise every shop is
            // listed and then narrowed to the one numcodice.
            if(idcentro.Equals(""))
            elenco_negozi_gestore = new DB_Utility(ip_server,elenco_negozi).dammi_elenco_negozi_ByRagsoc(azienda,elenco_negozi);
            else
            {
               
                elenco_negozi_gestore = new DB_Utility(ip_server, elenco_negozi).dammi_elenco_negozi_ByRagsoc("",elenco_negozi);
                // CopyToDataTable throws InvalidOperationException when no shop has that
                // numcodice.
                elenco_negozi_gestore = elenco_negozi_gestore.Select("numcodice='" + idcentro.Trim() + "'").CopyToDataTable();
            }
            for (int i = 0; i < elenco_negozi_gestore.Rows.Count; i++)
            {
                string nomedb = elenco_negozi_gestore.Rows[i]["nomedb"].ToString();
                // This method connects through the iplocal column of the shop list.
                string iplocal = elenco_negozi_gestore.Rows[i]["iplocal"].ToString();
                string nomecentro = elenco_negozi_gestore.Rows[i]["nomecentro"].ToString();
                MySqlConnection conn_shop = new Connessione().connect_shop(iplocal,nomedb);
                
                string query = "";
                // totale is qta*prezzo minus sconto and costoultimo is costo_ultimo*qta. Example:
                // qta 2, prezzo 10, sconto 3 gives totale 17.
                query = "select '"+MySqlHelper.EscapeString(nomecentro)+"' as negozio,vendite.operatore,vendite.datadoc,vendite.numerodoc,vendite.iva, vendite.prezzo,vendite.sconto,vendite.qta,a.descrizione,vendite.codiceordine,vendite.idcentro,vendite.id_riga,vendite.codice,(vendite.qta*vendite.prezzo)-vendite.sconto as totale,(vendite.costo_ultimo*qta)";
                query += " as costoultimo from (select c.numerodoc,c.datadoc,d.* from carscar as c join dettagli_carscar as d  on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) ";
                query+="where documento='CO' and annullato='NO' ";
                // dal and al are escaped and compared as given, without the yyyyMMdd conversion
                // used elsewhere in this class.
                if (!dal.Equals(""))
                    query += " and datadoc>='" + MySqlHelper.EscapeString(dal) + "'";
                if (!al.Equals(""))
                    query += " and datadoc<='" + MySqlHelper.EscapeString(al) + "'";
                // First part: lines without a receipt whose article has scontrino='SI', or lines
                // without a receipt linked to a salvadanaio with galrotro=1.
                query += " ) as vendite join articolo as a on (vendite.codice=a.codice) where (vendite.scontrino='NO' and a.scontrino='SI') or (vendite.scontrino='NO' ";
                query += " and  (vendite.codiceordine,vendite.idcentro,vendite.id_riga) in (select codiceordine,idcentro,id_riga from salvadanai_vendite where ";
                query += " id_salvadanaio in (select id from tabella_salvadanai where galrotro=1)))";
                // UNION removes rows that are identical in both parts.
                query += " UNION ";
                query += "select '"+MySqlHelper.EscapeString(nomecentro)+"' as negozio,vendite.operatore,vendite.datadoc,vendite.numerodoc,vendite.iva, vendite.prezzo,vendite.sconto,vendite.qta,vendite.descrizione,vendite.codiceordine,vendite.idcentro,";
                query += " vendite.id_riga,vendite.codice,(vendite.qta * vendite.prezzo) - vendite.sconto as totale,(vendite.costo_ultimo * qta) as costoultimo " ;
                // Second part: receipt lines (scontrino='SI') joined to each of their
                // salvadanai_vendite rows whose salvadanaio has galrotro=1.
                query += " from(select d.*, a.descrizione from(select c.numerodoc, c.datadoc, d.* from carscar as c join dettagli_carscar as d on (c.id = d.codiceordine) and(c.idcentro = d.idcentro) where documento = 'CO' and scontrino = 'SI' and annullato = 'NO'  ";
                if (!dal.Equals(""))
                    query += " and datadoc>='" + MySqlHelper.EscapeString(dal) + "'";
                if (!al.Equals(""))
                    query += " and datadoc<='" + MySqlHelper.EscapeString(al) + "'";
                query+=") as d join articolo as a on d.codice = a.codice) as vendite join salvadanai_vendite as s on vendite.codiceordine = s.codiceordine and vendite.idcentro = s.idcentro and s.id_riga = vendite.id_riga";
                query+=" where id_salvadanaio in (select id from tabella_salvadanai where galrotro = 1)";

                MySqlDataAdapter dad = new MySqlDataAdapter(query, conn_shop);
                DataTable dati_export_tmp = new DataTable();
                dad.Fill(dati_export_tmp);
                // Merge appends each shop's rows; the negozio column tells the shops apart.
                dati_export.Merge(dati_export_tmp);
                dad.Dispose();
                conn_shop.Close();
            }
            return dati_export;
        }
    }
}
