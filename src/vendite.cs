/*
 * Reads and edits sales data kept in per-shop MySQL databases and in a master database. Each
 * shop's host and schema come from a daticentri object built from the shop table passed to the
 * constructor. Each method opens its own connections: one returns daily void and return totals,
 * one rewrites the fiscal cash figure for a day, one looks for sales documents numbered more than
 * once and mails them, and one builds a per-operator filter in the master tmp_table that is then
 * joined against every selected shop's sales lines.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using VellevikPcConnection;
using System.IO;

namespace AlraLix
{   public partial class vendite
    {  
        /// <summary>
        /// Master server address, used by connect_master and handed on to DB_Utility and
        /// Utility_lib.
        /// </summary>
        string ip_server = "";
        /// <summary>
        /// Table of active shops; each method turns it into a daticentri to find a shop's ip and
        /// nomedb, and dammi_vendite_duplicate reads its azienda and nomedb columns directly.
        /// </summary>
        DataTable elenco_negozi = null;
        public vendite(string ip_serv,DataTable elenco_negozi_attivi)
        {   ip_server = ip_serv;
            elenco_negozi=elenco_negozi_attivi;

        }
        /// <summary>
        /// Sums log_annulliresi for one day on the shop's own database and returns the result
        /// through the two ref arguments, which are set to zero first so a day without rows gives 0
        /// and 0.
        /// </summary>
        public void dammi_annulli_resi_rt(daticentri obj_mag,string data, ref double annulli, ref double resi)
        { annulli = 0; resi = 0;
            MySqlConnection conn = new Connessione().connect_shop(obj_mag.ip,obj_mag.nomedb);
            MySqlCommand cmd = conn.CreateCommand();
            // The caller's date string is parsed and rewritten as yyyyMMdd so it can be compared
            // with MySQL's date() result.
            data = Convert.ToDateTime(data).ToString("yyyyMMdd");

            string s = "select tipo,sum(totale) as totale from log_annulliresi where date(data_movimento)='" + data + "' group by tipo";
              
            cmd.CommandText = s;
            MySqlDataReader dr = cmd.ExecuteReader();
            while(dr.Read())
            {   string tipo=dr["tipo"]?.ToString()??"";
                double tot = Convert.ToDouble(dr["totale"]);
                // Only tipo "A" counts as annulli; every other tipo is written to resi, so if
                // several non-A types exist, the one read last wins.
                if (tipo.Equals("A"))
                    annulli = tot;
                else
                    resi = tot;

            }
            dr.Close();
            conn.Close();
        }

        /// <summary>
        /// Looks up the shop by name, then overwrites fiscale_cassa in cassaeffettiva for the given
        /// day and records who made the change, when, and the old and new values.
        /// </summary>
        public void update_fiscale_cassa(string negozio,string data,string vecchio,string nuovo,string operatore)
        {   daticentri obj_mag = new daticentri(elenco_negozi);
            obj_mag.caricaMagazzinoBynome(negozio);
            MySqlConnection conn = new Connessione().connect_shop(obj_mag.ip, obj_mag.nomedb);
            MySqlCommand cmd = conn.CreateCommand();
            // The WHERE clause compares data with this yyyyMMdd text left unquoted.
            data = Convert.ToDateTime(data).ToString("yyyyMMdd");
              // Commas in the new value become dots before it is stored in fiscale_cassa, so
              // "12,50" is saved as 12.50; the audit text keeps the value exactly as entered.
              string s = "update cassaeffettiva set modifica_fiscale_cassa='MODIFICA EFFETTUATA DA " + operatore.Replace("'", "''") + " IL " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + " - VECCHIO=" + MySqlHelper.EscapeString(vecchio) + " - NUOVO=" + MySqlHelper.EscapeString(nuovo) + "', fiscale_cassa='"+ MySqlHelper.EscapeString(nuovo.Replace(",",".")) + "' where data=" + data;   
            cmd.CommandText = s;
            cmd.ExecuteNonQuery();
            // The same UPDATE text already run on the shop is passed to scriviInSql together with
            // the shop object, after the shop update has succeeded.
            DB_Utility db_utility = new DB_Utility(ip_server, elenco_negozi);
            db_utility.scriviInSql(s, obj_mag);
            conn.Close();
        }
        /// <summary>
        /// Runs only while the marker file is absent; the file is created only when duplicates were
        /// found and mailed, so a run with no findings repeats on the next call.
        /// </summary>
        public void dammi_vendite_duplicate()
        {   if(System.IO.File.Exists(@"c:\tordevan\gestmobile\check_1203.txt")==false)
            { string righe = "";
              int verificati = 0;
                MySqlConnection conn = new Connessione().connect_master(ip_server);
             
                string  nomeazienda="";
                MySqlCommand cmd = conn.CreateCommand();
                foreach (DataRow term in elenco_negozi.Rows)
                {
                   // The company name is taken from the first shop row whose azienda is not empty
                   // and is used in the mail body.
                   if(nomeazienda.Equals(""))
                    nomeazienda = term["azienda"]?.ToString() ?? "";  
                    string nomedb = term["nomedb"]?.ToString() ?? "";
                    string codnum = "";
                    DataTable dati = new DataTable();
                    // Reads that shop's non-voided CO documents for one fixed date from the master
                    // connection by naming the shop schema; ordering by id descending puts the
                    // highest id of each document number first.
                    string sql = "select * from " + nomedb + ".carscar where documento='CO' and annullato='NO' and datadoc='20190312' order by id desc";
               
                    MySqlDataAdapter da = new MySqlDataAdapter(sql, conn);
                    da.Fill(dati);
                    foreach(DataRow row in dati.Rows)
                    {   string numdoc = row["numerodoc"]?.ToString() ?? "";
                        int id = Convert.ToInt32(row["id"]?.ToString() ?? "");
                        int idcentro = Convert.ToInt32(row["idcentro"]?.ToString() ?? "");
                        // codnum holds the previous row's number, so rows that repeat it directly
                        // after it are skipped and each number is checked once per run of equal
                        // values.
                        if (!codnum.Equals(numdoc))
                        {
                            codnum = numdoc;
                            // Every row of the day that shares this numerodoc; two or more means
                            // the number was issued more than once.
                            var results = dati.Select("numerodoc='"+ numdoc + "'");
                            if (results.Length >= 2)
                            {   verificati++;
                                foreach (DataRow t in results)
                                {
                                    int id1 = Convert.ToInt32(t["id"]?.ToString() ?? "");
                                    int idcentro1 = Convert.ToInt32(t["idcentro"]?.ToString() ?? "");
                                    // The current row has the highest id for its number, so every
                                    // other copy has a smaller id and adds one line. Example: ids
                                    // 12 and 9 with number 500 in shop schema x give one line "x
                                    // 500***".
                                    if (id1 < id)
                                    {
                                        righe = righe + nomedb + " " + numdoc + "***" + Environment.NewLine;
                                    }
                                }
                            }
                        }
                    }
                     
                }
                conn.Close();
                // verificati counts document numbers found more than once across all shops, not
                // extra copies.
                if(verificati>0)
                {
                    email ee = new email();
                    ee.sendMail("info@gestionale.example", "TORDEVAN", "software@gestionale.example", "VENDITE DUPLICATE", nomeazienda + " " + righe,null,"");
                    // Writing an empty file creates the marker that stops later runs.
                    StreamWriter sr = new StreamWriter(@"c:\tordevan\gestmobile\check_1203.txt");
                    sr.Close();
                }
                          
               
            
             }
        
        }
       /// <summary>
       /// Returns sales lines with their contact data for each selected shop. When the filter built
       /// in tmp_table for this operator is not empty, only lines matching an article, service,
       /// target or group in it are returned.
       /// </summary>
       public DataTable dammi_contatti_vendite(DataTable dtcentrisel,DataTable elenco_classificazioni,DataTable elenco_articoli,DataTable elenco_servizi,string dal,string al,string idoperatore,bool solotelefono)
        {
            DataTable dtcons = new DataTable();
            Utility_lib lib = new Utility_lib(ip_server);
            // Old tmp_table rows for this operator are removed first so filters from an earlier
            // call are not mixed in.
            lib.elimina_da_Tmp_Table(idoperatore);
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = conn.CreateCommand();
            // The parameter is added once and reused by every CommandText set on this command
            // below.
            cmd.Parameters.AddWithValue("@idoperatore", idoperatore);
            foreach(DataRow row in elenco_classificazioni.Rows)
            {   string sql = "";
                int idi = 0; int idg = 0; int ids = 0;int dd = 0;
                string insieme= row["id_insieme"]?.ToString() ?? "";
                string gruppo = row["id_gruppo"]?.ToString() ?? "";
                string sottogruppo = row["id_sottogruppo"]?.ToString() ?? "";
                string marca= row["marca"]?.ToString() ?? "";
                if (!insieme.Equals(""))
                    idi = Convert.ToInt32(insieme);
                else
                    idi = 0;
                if (!gruppo.Equals(""))
                    idg = Convert.ToInt32(gruppo);
                else
                    idg = 0;
                if (!sottogruppo.Equals(""))
                    ids = Convert.ToInt32(sottogruppo);
                else
                    ids = 0;
                // An insieme takes priority over a gruppo: with an insieme, the row's group and
                // subgroup are ignored and only marca narrows the set; with neither, the row adds
                // nothing.
                if (idi>0) {
                    sql = "insert into tmp_table(operatore,d1,v2,v1) select @idoperatore,1,'A',codice from articolo as a join (select * from insiemi_articoli where id_insieme=" + idi.ToString() + ") as i on a.codice=i.codart ";
                    if (!marca.Equals(""))
                        sql = sql + " where a.marca='" + marca.Replace("'", "''") + "'";
                }
                else if (idg>0) {
                    // Articles of the group, optionally limited to one subgroup; marca is not used
                    // on this path.
                    sql = "insert into tmp_table(operatore,d1,v2,v1) select @idoperatore,1,'A',codice from articolo where idgruppo=" + idg.ToString();
                if (ids > 0) sql = sql + " and idsottogruppo=" + ids.ToString(); 
                }
                if (!sql.Equals(""))
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            // Articles picked one by one are added as d1=1, v2='A' rows, like the classification
            // results.
            foreach(DataRow row in elenco_articoli.Rows)
            {   string codart= row["codice_articolo"]?.ToString() ?? "";
                string sql = "insert into tmp_table(operatore,d1,v2,v1) select @idoperatore,1,'A','"+codart.Replace("'", "''")+"'";
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
           
         // Copies the distinct article codes to d1=2 and deletes the d1=1 rows, so an article
         // reached through several classifications ends up once in the set the queries below join
         // on.
         string    sql1 = "insert into tmp_table(v1,operatore,d1,v2) select distinct v1,operatore,2,'A' from tmp_table where operatore=@idoperatore and d1=1 and v2='A';";
                sql1 = sql1 + "delete from tmp_table where operatore=@idoperatore and d1=1 and v2='A';";
            cmd.CommandText = sql1;
            cmd.ExecuteNonQuery();

            // Each service row adds at most one d1=1 row, using the most specific id given:
            // servizio ('S') before pista ('P') before target ('T'); a row with all three empty
            // adds nothing.
            foreach (DataRow row in elenco_servizi.Rows)
            {
                string sqlserv = ""; int gt = 0; int tp = 0; int ts = 0;
                string target = row["id_target"]?.ToString() ?? "";
                string pista = row["id_pista"]?.ToString() ?? "";
                string servizio = row["id_servizio"]?.ToString() ?? "";
                if (!target.Equals(""))
                    gt = Convert.ToInt32(target);
                else
                    gt = 0;
                if (!pista.Equals(""))
                    tp = Convert.ToInt32(pista);
                else
                    tp = 0;
                if (!servizio.Equals(""))
                    ts = Convert.ToInt32(servizio);
                else
                    ts = 0;
                string tipo="";
                    if (ts > 0)
                    sqlserv = "insert into tmp_table(operatore,d1,v1,v2) values(@idoperatore,1," + ts.ToString() + ",'S')";
                else if (tp > 0)
                    sqlserv = "insert into tmp_table(operatore,d1,v1,v2) values(@idoperatore,1," + tp.ToString() + ",'P')";
             else if (gt > 0)
                    sqlserv = "insert into tmp_table(operatore,d1,v1,v2) values(@idoperatore,1," + gt.ToString() + ",'T')";
            if(!sqlserv.Equals(""))
                { cmd.CommandText = sqlserv;
                    cmd.ExecuteNonQuery();
                }
            }
            conn.Close();
           

            // Empty dates are kept as empty, and the date filter below is applied only when both
            // are present.
            if (dal != "") dal = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            if (al != "") al = Convert.ToDateTime(al).ToString("yyyyMMdd");
            DataTable dttotale = new DataTable();
            foreach (DataRow term in dtcentrisel.Rows)
            {
                DataTable dt = new DataTable();
                string codice_negozio = term["numcodice"]?.ToString() ?? "";

                daticentri dati_centro = new daticentri(elenco_negozi);
                dati_centro.caricaMagazzinoPercodice(codice_negozio);
                MySqlConnection conn3 = new Connessione().connect_shop(dati_centro.ip, dati_centro.nomedb);
               
                // Decides between the unfiltered query and the four filtered ones; if it returns
                // no rows, every sale line of the shop is returned.
                DataTable dt2 = lib.dammi_dati_tmptable(idoperatore,conn);
                // Unfiltered case: every non-voided CO line of the shop, with check1..check5 shown
                // as SI/NO and data_nascita cast to text as data_dinascita.
                if (dt2.Rows.Count == 0)
                { sql1 = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5 " +
                    "from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                  // Without solotelefono only lines tied to a contact (idcontatto>0) are kept and
                  // the contact join below is an inner join; with it, lines without a contact stay
                  // and get empty contact columns through the LEFT join.
                  if (!solotelefono)
                    sql1 = sql1+" idcontatto>0 and ";
                    sql1 = sql1 + " c.documento='CO'";
                     if (dal != "" && al != "")
                    sql1 = sql1 + " and c.datadoc>='" + dal + "' and c.datadoc<='" + al + "'";
                sql1 = sql1 + " and annullato='NO') as d )as d ";
                if (solotelefono)
                    sql1 = sql1 + " LEFT ";
                sql1 = sql1 + " JOIN npuntocassa.contatti as c on d.idcontatto=c.id  and d.idcentro_contatto=c.idcentro";
                MySqlDataAdapter da = new MySqlDataAdapter(sql1, conn3);

                    da.Fill(dt);
                    dttotale.Merge(dt);
                }
                else
                {
                    // Filtered case: four queries fill the same dt, one per kind of filter row;
                    // Fill appends, so dt collects the results of all four before being merged.
                    // Here the contact join is always LEFT, whatever solotelefono is.
                    sql1 = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5 " +
                    " from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                    if (!solotelefono)
                        sql1 = sql1 + " idcontatto>0 and ";
                    sql1 = sql1 + " c.documento='CO'";
                     if (dal != "" && al != "")
                    sql1 = sql1 + " and c.datadoc>='" + dal + "' and c.datadoc<='" + al + "'";
                // Article filter: joins the line's codice to the deduplicated d1=2 article codes
                // in the master tmp_table, named with its schema because the query runs on the
                // shop connection.
                sql1 = sql1 + " and annullato='NO') as d join (select v1 from npuntocassa.tmp_table where operatore=@idoperatore and v2='A' and d1=2) as t " +
                    " on d.codice=t.v1";   sql1 = sql1 + " )as d LEFT JOIN npuntocassa.contatti as c on d.idcontatto=c.id   and d.idcentro_contatto=c.idcentro";
                    MySqlDataAdapter da = new MySqlDataAdapter(sql1, conn3);
                    da.SelectCommand.Parameters.AddWithValue("@idoperatore", idoperatore);

                    da.Fill(dt);

                      sql1 = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5 " +
                  " from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                    if (!solotelefono)
                        sql1 = sql1 + " idcontatto>0 and ";
                    sql1 = sql1 + " c.documento='CO'";
                     if (dal != "" && al != "")
                    sql1 = sql1 + " and c.datadoc>='" + dal + "' and c.datadoc<='" + al + "'";
                // Service filter: lines whose id_sotto_premio is one of the 'S' ids.
                sql1 = sql1 + " and annullato='NO') as d join (select v1 from npuntocassa.tmp_table where operatore=@idoperatore and v2='S') as t " +
                    " on d.id_sotto_premio=t.v1";

                sql1 = sql1 + " )as d LEFT JOIN npuntocassa.contatti as c on d.idcontatto=c.id   and d.idcentro_contatto=c.idcentro";
                MySqlDataAdapter da1 = new MySqlDataAdapter(sql1, conn3);
                    da1.SelectCommand.Parameters.AddWithValue("@idoperatore", idoperatore);

                    da1.Fill(dt);

                    sql1 = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5 " +
                   " from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                    if(!solotelefono)
                    sql1 = sql1 + " idcontatto>0 and ";
                    sql1 = sql1 + " c.documento='CO'";
                     if (dal != "" && al != "")
                    sql1 = sql1 + " and c.datadoc>='" + dal + "' and c.datadoc<='" + al + "'";
                // Target filter: lines whose id_premio is one of the 'T' ids.
                sql1 = sql1 + " and annullato='NO') as d join (select v1 from npuntocassa.tmp_table where operatore=@idoperatore and v2='T') as t " +
                    " on d.id_premio=t.v1";
                    sql1 = sql1 + " )as d LEFT JOIN npuntocassa.contatti as c on d.idcontatto=c.id   and d.idcentro_contatto=c.idcentro";
                    da1 = new MySqlDataAdapter(sql1, conn3);
                    da1.SelectCommand.Parameters.AddWithValue("@idoperatore", idoperatore);

                    da1.Fill(dt);
                    sql1 = "select d.*,c.*,cast(data_nascita as char) as data_dinascita,if(check1>0,'SI','NO') as ck1,if(check2>0,'SI','NO') as ck2,if(check3>0,'SI','NO') as ck3,if(check4>0,'SI','NO') as ck4,if(check5>0,'SI','NO') as ck5 " +
                  " from (select d.* from (select c.idcentro_contatto,c.idcontatto,c.idoperatore,d.* from carscar as c join dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro where ";
                    if (!solotelefono)
                        sql1 = sql1 + " idcontatto>0 and ";
                    sql1 = sql1 + " c.documento='CO'";
                     if (dal != "" && al != "")
                    sql1 = sql1 + " and c.datadoc>='" + dal + "' and c.datadoc<='" + al + "'";
                    sql1 = sql1 + " and annullato='NO') as d join ";
                    // Pista filter: collects contributo_premio ids whose group is a 'P' id or a
                    // gruppi_target group whose parent is a 'P' id, then keeps lines whose
                    // id_sotto_premio is among them.
                    sql1 = sql1 + "(select id from contributo_premio c join ( select v1 from npuntocassa.tmp_table where operatore=@idoperatore and v2='P') as t on c.idgruppo=t.v1 union ";
                    sql1 = sql1 + "select c.id from contributo_premio as c join (select g.id from gruppi_target as g join  ( select v1 from npuntocassa.tmp_table where operatore=@idoperatore and v2='P') as t on id_gruppo_padre=t.v1) as g on c.idgruppo=g.id) as c " +
                    "   on d.id_sotto_premio=c.id";
                    sql1 = sql1 + " )as d LEFT JOIN npuntocassa.contatti as c on d.idcontatto=c.id and d.idcentro_contatto=c.idcentro";
                    da1 = new MySqlDataAdapter(sql1, conn3);
                    da1.SelectCommand.Parameters.AddWithValue("@idoperatore", idoperatore);

                    da1.Fill(dt);
                    // dttotale collects the rows of every shop; Merge adds the columns of the
                    // first table it receives to the empty dttotale.
                    dttotale.Merge(dt);
                }

            }
            // Returns an empty table with no columns when dtcentrisel has no rows.
            return dttotale;
        }
    }
}
