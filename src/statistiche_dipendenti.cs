/*
 * Computes per-employee sales statistics from one store's MySQL database. Each method finds the
 * store, either by name through daticentri over the all-stores table or by an ip and database name
 * passed in, and opens a connection with Connessione.connect_shop. It then fills DataTables from
 * carscar rows joined to dettagli_carscar on id = codiceordine and matching idcentro. The rows are
 * limited to documento CO, annullato NO and datadoc between the two bounds converted to yyyyMMdd.
 * The date bounds and the store code are written into the SQL text, while the store name, operator
 * id, group ids and the inservizio value are bound as parameters.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;
namespace AlraLix
{
    public class statistiche_dipendenti
    {
        private DataTable elenco_negozi = null;
        /// <summary>
        /// Table used by caricaMagazzinoBynome to turn a store name into its ip, database name and
        /// code.
        /// </summary>
        private DataTable elenco_negozi_tutti=null;
        private string ip_server = "";
        public statistiche_dipendenti(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }
        /// <summary>
        /// Lists one operator's sale lines in the range for articles of group idreparto with
        /// target=0, each tagged with the store name as pdv.
        /// </summary>
        public DataTable dammi_dettaglio_venditereaparto(string id_operatore,string negozio,string dal,string al,string reparto,string idreparto)
        {
            DataTable tabella = new DataTable();
            // Convert.ToDateTime runs before the try, so an unparsable date throws to the caller
            // before any connection is opened.
            string dal_in = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string al_in = Convert.ToDateTime(al).ToString("yyyyMMdd");
            daticentri dp = new daticentri(elenco_negozi_tutti);
            dp.caricaMagazzinoBynome(negozio);
            MySqlConnection conn;
            MySqlConnection conn1 = new Connessione().connect_shop(dp.ip,dp.nomedb);
            try
            {
                // The inner query keeps the operator's CO lines in the range; the outer join to
                // articolo adds description, famiglia, categoria and marca.
                String query1 = "select @negozio as pdv,d.*,a.descrizione,famiglia,categoria,marca from (select d.totale,codiceordine,d.idcentro,id_riga,datadoc,numerodoc,codice,qta,prezzo,d.sconto  from dettagli_carscar as d join  carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where idoperatore=@id_operatore and documento='CO' and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "' and annullato='NO') as d";
                query1 += " join articolo as a on d.codice=a.codice where a.idgruppo=@idreparto and a.target=0";
                conn = conn1;
                
                MySqlDataAdapter ad = new MySqlDataAdapter(query1,conn);
                ad.SelectCommand.Parameters.AddWithValue("@negozio", negozio);
                ad.SelectCommand.Parameters.AddWithValue("@id_operatore", id_operatore);
                ad.SelectCommand.Parameters.AddWithValue("@idreparto", idreparto);
                // If the query throws, the empty catch leaves tabella as it was, and the caller
                // gets an empty table instead of an error.
                ad.Fill(tabella);
           }
            catch (Exception ey)
            { }
            // Placed after the catch, so the connection is closed whether or not the query failed.
            conn1.Close();
            return tabella; 
        }
        /// <summary>
        /// Lists one operator's sale lines for target=1 articles, valued through contributo_premio
        /// rather than the sale price.
        /// </summary>
        public DataTable dammi_dettaglio_pista(string id_operatore, string negozio, string dal, string al, string id_pista)
        {
            DataTable tabella = new DataTable();
            string dal_in = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string al_in = Convert.ToDateTime(al).ToString("yyyyMMdd");

            daticentri dp = new daticentri(elenco_negozi_tutti);
            dp.caricaMagazzinoBynome(negozio);
            MySqlConnection conn1 = new Connessione().connect_shop(dp.ip, dp.nomedb);

            try
            {
                // totale is qta times valenza: 3 pieces with valenza 2 give 6.
                String query1 = "select @negozio as pdv,codiceordine,d.idcentro,id_riga,datadoc,numerodoc,codice,qta,id_sotto_premio,c.titolo as descrizione,c.valenza as prezzo,qta*c.valenza as totale,c.idgruppo from ";
                query1 += " (select d.* from (select codiceordine,d.idcentro,id_riga,datadoc,numerodoc,codice,qta,id_premio,id_sotto_premio  from dettagli_carscar as d join  carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where idoperatore=@id_operatore and documento='CO' and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "' and annullato='NO')";
                // A line is kept when its idgruppo equals id_pista or belongs to a gruppi_target
                // row whose id_gruppo_padre is id_pista, so one level of child groups is included.
                query1 += " as d join articolo as a on d.codice=a.codice where a.target=1)as d join contributo_premio as c on (d.id_sotto_premio=c.id) where idgruppo in (select id from gruppi_target where id_gruppo_padre=@id_pista) or idgruppo=@id_pista";
                MySqlConnection conn = conn1;
                
                MySqlDataAdapter ad = new MySqlDataAdapter(query1, conn);
                ad.SelectCommand.Parameters.AddWithValue("@negozio", negozio);
                ad.SelectCommand.Parameters.AddWithValue("@id_operatore", id_operatore);
                ad.SelectCommand.Parameters.AddWithValue("@id_pista", id_pista);
                ad.Fill(tabella);
            }
            catch (Exception)
            { }
            conn1.Close();
            return tabella;
        }
        /// <summary>
        /// Returns a DataSet with OPERAZIONI, REPARTI, SALVADANAI and TARGET, all read over one
        /// connection; there is no try block, so an exception from any of the four queries reaches
        /// the caller.
        /// </summary>
        public DataSet dammi_statistichevenditenegozio_perdipendente(string negozio, string dal, string al,string idOperatore)
        {
            DataSet dt = new DataSet();
            DataTable operazioni = new DataTable();
            DataTable reparti = new DataTable();
            DataTable salvadanai = new DataTable();
            DataTable target = new DataTable();
            string dal_in = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string al_in = Convert.ToDateTime(al).ToString("yyyyMMdd");
            daticentri dp = new daticentri(elenco_negozi_tutti);
            dp.caricaMagazzinoBynome(negozio);
            MySqlConnection conn;
            MySqlConnection conn1 = new Connessione().connect_shop(dp.ip, dp.nomedb);

            //dammi elenco operazioni effettuate x operatori
            string query1 = "select @negozio as negozio," + dp.codice.ToString() + " as codice_negozio,idoperatore,count(*) as totoperazioni,sum(totlordo) as val_scontrinato,avg(totlordo) as scontrino_medio from carscar where " +
                    " documento='CO' and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "' and annullato='NO' ";
            // The operator filter is added only for a non-empty idOperatore; @idoperatore is bound
            // in every case, and an empty value groups all operators. Each row counts documents
            // and gives the sum and average of totlordo.
            if(idOperatore!="") query1+=" and idoperatore=@idoperatore";
            query1 +=" group by idoperatore";
            conn = conn1;
          
            MySqlDataAdapter ad = new MySqlDataAdapter(query1,conn1);
            ad.SelectCommand.Parameters.AddWithValue("@negozio", negozio);
            ad.SelectCommand.Parameters.AddWithValue("@idoperatore", idOperatore);
            operazioni.TableName = "OPERAZIONI";
            ad.Fill(operazioni);

            //avanti elenco reparti venduto x operatori
            query1 = "select @negozio as negozio," + dp.codice.ToString() + " as codice_negozio,idoperatore,sum(vendutocodice) as vendutofamiglia,sum(costivenduto) as costifamiglia,famiglia,sum(totpezzi) as totpezzi,idgruppo from (select codice,sum(qta) as totpezzi,sum(totale) as vendutocodice,sum(costo_ultimo) as costivenduto,idoperatore";
            query1 += " from dettagli_carscar as d join  carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where documento='CO' and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "' and annullato='NO'  group by idOperatore,codice) as vend ";
            query1 += " join articolo as a on vend.codice=a.codice where a.target=0";
            // Appended after the target=0 condition, so it narrows the outer WHERE with and.
            if (idOperatore != "") query1 += " and idoperatore=@idoperatore";
            query1 += " group by idoperatore,idgruppo";
            conn = conn1;
            
            ad = new MySqlDataAdapter(query1, conn1);
            ad.SelectCommand.Parameters.AddWithValue("@negozio", negozio);
            ad.SelectCommand.Parameters.AddWithValue("@idoperatore", idOperatore);
            reparti.TableName = "REPARTI";
            ad.Fill(reparti);

            //avanti salvadanai venduti x operatori
            query1 = "select @negozio as negozio," + dp.codice.ToString() + " as codice_negozio,idoperatore,CONCAT(t.valore,1)*totvalore as totsalv,id_salvadanaio,titolo,conta from (select vend.idoperatore,sum(valore) as totvalore,id_salvadanaio,count(*) as conta from salvadanai_vendite as s join ";
            query1 += " (select  count(*) as conta,CodiceOrdine,d.idcentro,id_riga,idoperatore from dettagli_carscar as d join  carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where d.reso='NO' and documento='CO' ";
            query1+= " and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "' and annullato='NO'";
            // Here the operator filter sits inside the innermost subquery, before the grouping.
            if (idOperatore != "") query1 += " and idoperatore=@idoperatore";
            query1 += " group by idOperatore,CodiceOrdine,idCentro,id_riga) as vend  on (s.codiceordine=vend.codiceordine) and (s.idcentro=vend.idcentro) ";
            query1 += " and (s.id_riga=vend.id_riga) group by idoperatore,id_salvadanaio) as v join tabella_salvadanai as t on v.id_salvadanaio=t.id";
            conn = conn1;
           
            ad = new MySqlDataAdapter(query1, conn1);
            ad.SelectCommand.Parameters.AddWithValue("@negozio", negozio);
            ad.SelectCommand.Parameters.AddWithValue("@idoperatore", idOperatore);
            salvadanai.TableName = "SALVADANAI";
            ad.Fill(salvadanai);

            //avanti elenco goal venduti x operatori
            query1 = "select *,@negozio as negozio,"+dp.codice.ToString()+" as codice_negozio from (select c.idoperatore,idgruppo as id_sotto_premio,c.codice,c.descrizione,c.gruppo as gruppo_padre,g.id_gruppo_padre,c.att,c.num_att from(select d.*,c.gruppo,c.idgruppo,sum(conta*valenza) as att,sum(conta) as num_att ";
            query1 += " from (select sum(qta) as conta,c.idOperatore,d.id_premio,d.id_sotto_premio,d.codice,d.descrizione from carscar as c join (select d.*,art.descrizione from (select * from articolo as a where target=1) as art join dettagli_carscar as d on art.codice=d.codice) as d";
            query1 += " on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where documento='co' and annullato='NO' and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "'  group by idOperatore,id_premio,id_sotto_premio)";
            query1+=" as d join contributo_premio as c on (d.id_premio=c.id_premio) and (d.id_sotto_premio=c.id)";
            // In the first branch the operator filter is joined into the ON clause of the
            // contributo_premio join.
            if (idOperatore != "") query1 += " and idoperatore=@idoperatore";
            query1+=" group by idoperatore,idgruppo order by idoperatore,idgruppo) as c ";
            query1+=" join gruppi_target as g on c.idgruppo=g.id where id_gruppo_padre=0 union";
            query1+=" select c.idoperatore,c.id_gruppo_padre as id_sotto_premio,c.codice,c.descrizione,g.gruppo as gruppo_padre,g.id as id_gruppo_padre,sum(c.att) as att ,sum(num_att) as num_att from";
            query1+=" (select c.idoperatore,id_sotto_premio,c.codice,c.descrizione,c.gruppo,g.id_gruppo_padre,c.att,c.num_att from(select d.*,c.gruppo,c.idgruppo,sum(conta*valenza) as att,sum(conta) as num_att from (select sum(qta) as conta,c.idOperatore,d.id_premio,d.id_sotto_premio,d.codice,d.descrizione from carscar as c join (select d.*,art.descrizione from (select * from articolo as a where target=1) as art join dettagli_carscar as d on art.codice=d.codice) as d";
            query1 += " on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where documento='co' and annullato='NO' and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "'  group by idOperatore,id_premio,id_sotto_premio)";
            query1 += " as d join contributo_premio as c on (d.id_premio=c.id_premio) and (d.id_sotto_premio=c.id) group by idoperatore,idgruppo order by idoperatore,idgruppo) as c ";
            query1 += " join gruppi_target as g on c.idgruppo=g.id where id_gruppo_padre<>0) as c join gruppi_target as g on c.id_gruppo_padre=g.id";
            // In the second branch the operator filter is joined into the ON clause of the join to
            // the parent gruppi_target row.
            if (idOperatore != "") query1 += " and idoperatore=@idoperatore";
            query1 += " group by idoperatore,c.id_gruppo_padre) as tutto";
            // The combined rows are ordered by operator and then by id_sotto_premio, so parent
            // totals and top-level groups interleave by id.
            query1+=" order by idoperatore,id_sotto_premio asc";
            conn = conn1;
           
            ad = new MySqlDataAdapter(query1, conn1);
            ad.SelectCommand.Parameters.AddWithValue("@negozio", negozio);
            ad.SelectCommand.Parameters.AddWithValue("@idoperatore", idOperatore);
            target.TableName = "TARGET";
            ad.Fill(target);

            dt.Tables.Add(operazioni);
            dt.Tables.Add(reparti);
            dt.Tables.Add(salvadanai);
            dt.Tables.Add(target);
            conn1.Close();
            return dt; 
        }
        /// <summary>
        /// Takes the database by ip and name directly, runs two queries per operator, and joins
        /// their results in memory to add document count and average value; any failure leaves
        /// whatever was filled so far.
        /// </summary>
        public DataTable get_mediaScontrino_dipendenti(string dal, string al, string dip_attivi, string ip, string nomedb)
        {
            DataTable tabella = new DataTable();
            string dal_in = Convert.ToDateTime(dal).ToString("yyyyMMdd");
            string al_in = Convert.ToDateTime(al).ToString("yyyyMMdd");
            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            try
            {
                // qtascontrini and mediascontrini come out as constant '0' columns so that the
                // loop below has fields to fill. fatturato is the rounded sum of qta × prezzo
                // minus the sum of sconto, over lines with a positive totale.
                String query1 = " select vend.* from (select magazzino as pdv, round(sum(d.qta*d.prezzo)-sum(d.sconto), 2) as fatturato, SUM(qta) as qtaPezzi, c.idOperatore as id_dip, c.Operatore as dip,'0' as qtascontrini, '0' as mediascontrini from ";
                query1 += " carscar as c join dettagli_carscar as d on c.id = d.CodiceOrdine and c.idcentro = d.idcentro where d.totale>0 and documento='CO' and annullato='NO' and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "' group by c.idOperatore)";
                query1 += " as vend join (select * from operatori where software=0";
                // Both queries keep only operatori with software=0, and add the inservizio filter
                // only when dip_attivi is non-empty.
                if (!dip_attivi.Equals("")) query1+=" and inservizio=@dip_attivi";
                query1 += " ) as o on vend.id_dip=o.idDip";

                MySqlDataAdapter ad = new MySqlDataAdapter(query1, conn);
                ad.SelectCommand.Parameters.AddWithValue("@dip_attivi", dip_attivi);
                ad.Fill(tabella);
 
               //recupero il numero delle operazioni di vendita x negozio

                string query2 = "select vend.* from (select magazzino as pdv ,count(*) as qtaoperazioni, c.idOperatore as id_dip,c.Operatore from carscar as c  where Totlordo>0 and documento='CO' and annullato='NO' and datadoc>='" + dal_in + "' and datadoc<='" + al_in + "' group by c.idOperatore)";
                query2 += " as vend join (select * from operatori where software=0 ";
                if (!dip_attivi.Equals("")) query2 += " and inservizio=@dip_attivi";
                query2 += " ) as o on vend.id_dip=o.idDip";
                DataTable tabops = new DataTable();
                ad = new MySqlDataAdapter(query2, conn);
                ad.SelectCommand.Parameters.AddWithValue("@dip_attivi", dip_attivi);
                ad.Fill(tabops);

                // Each row starts at "0" and "0,00" and keeps those values when no count row
                // matches or when its conversion throws inside the inner catch.
                foreach (DataRow dr in tabella.Rows)
                {
                    dr["qtascontrini"] = "0";
                    dr["mediascontrini"] = "0,00";
                    try
                    {
                        string desc_negozio=dr["pdv"].ToString();
                        string id_dip = dr["id_dip"].ToString();
                        double f = Convert.ToDouble(dr["fatturato"]);
                        // Single quotes in the operator id and store name are doubled so that the
                        // DataTable.Select filter text stays valid.
                        DataRow[] ropr = tabops.Select("id_dip='" + id_dip.Replace("'", "''") + "' and pdv='" + desc_negozio.Replace("'", "''") + "'");
                        if (ropr.Length > 0)
                        {
                            int tot_sc = Convert.ToInt32(ropr[0]["qtaoperazioni"]);
                            // The check keeps a zero count from being used as a divisor: 150 over
                            // 6 documents gives 25, written with N2 in the current culture.
                            if (tot_sc > 0)
                            {
                                double sc_med = f / tot_sc;
                                dr["qtascontrini"] = tot_sc.ToString();
                                dr["mediascontrini"] = sc_med.ToString("N2");
                            }
                        }
                    }catch(Exception ie){}
                }
            }
            catch (Exception)
            { 
            }
            finally
            {
                // The finally block closes the connection on every path that reaches the try,
                // including after the empty catch.
                conn.Close();
            }
            return tabella; 
        }

    }
}
