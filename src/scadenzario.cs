/*
 * Reads and maintains instalment rows in the scadenzario table on the master server whose address
 * is given to the constructor. dammi_scadenzario builds a filtered list of rows with an
 * outstanding residuo, joining customer, payment, document and primanota data and signing each
 * amount. getScadenziarioDoc and dammi_pagamenti_documento return the rows of one document or
 * primanota entry. update_riga overwrites a row's residuo, the two inserisci overloads turn a
 * DataTable of instalments into rows, and the two elimina methods delete rows that no primanota
 * row points at. Only the overloads that take transactions can share a caller's connection.
 */
using System;
using System.Linq;
using VodaPcConnection;
using MySql.Data.MySqlClient;
using System.Data;

namespace AlraLix
{
    public class scadenzario
    {
        string ip_server = "";
        public scadenzario(string ip_ser)
        {
            this.ip_server = ip_ser;
        }
        /// <summary>
        /// An empty string skips its filter; each non-empty one adds the same parameterised
        /// condition to both branches of a UNION. Errors are written to standard error, and the
        /// table, possibly empty, is still returned.
        /// </summary>
        public DataTable dammi_scadenzario(string ragionesociale, string tipo, string codice_anagrafica, string pagamento, string dal,string al, string iddoc)
        {
            MySqlConnection cn_scadenzario = null;
            DataTable dt_scadenzario = new DataTable();
            string sql = "";
            string sql_union = "";
            try
            {
                Connessione cs=new Connessione();
                cn_scadenzario = cs.connect_master(ip_server);
                // Two copies of one query are built side by side. They differ only in the sign
                // column read (effetto_contabile or effetto_scadenzario) and in how the document
                // type is joined to tabella_causali_conti.
                sql = "select  magazzino,id, idDoc,idPrimanota,documento,datadoc,numerodoc,tutto.tipo,RagioneSociale,pi,codice_anagrafica,concat(t.effetto_contabile,";
                sql_union = "select  magazzino,id, idDoc,idPrimanota,documento,datadoc,numerodoc,tutto.tipo,RagioneSociale,pi,codice_anagrafica,concat(t.effetto_scadenzario,";
                // The amount is concat(effect,1)*importo. If the effect column holds '-', the
                // string '-1' multiplies to a negative amount, so residuo 100 becomes -100.
                sql += "1)*";
                sql_union += "1)*";
                if (tipo.Equals("FORNITORE"))
                {
                    // For FORNITORE the expression becomes concat(...,1)*-importo, which flips
                    // every sign, so the same '-' effect on 100 now yields 100.
                    sql += "-";
                    sql_union += "-";
                }
                sql += "importo as importo,importo_rata,scadenza,pagamento,";
                sql_union += "importo as importo,importo_rata,scadenza,pagamento,";
                sql += "idpagamento,tipo_pagamento from (";
                sql_union += "idpagamento,tipo_pagamento from (";
                // Rows come either from a document (idDoc joined to carscar on id and idcentro) or
                // from a primanota entry (isPrimanota). ifnull takes the document's fields first
                // and falls back to the primanota's.
                sql += "select c.magazzino as magazzino,a.id,ifnull(a.idDoc,0) as idDoc,ifnull(a.isPrimanota,0) as idPrimanota,ifnull(documento,e.tipo_movimento) as documento,ifnull(c.datadoc,e.data_movimento) as datadoc,ifnull(c.numerodoc,e.numerodoc) as numerodoc,b.tipo,";
                sql_union += "select c.magazzino as magazzino,a.id,ifnull(a.idDoc,0) as idDoc,ifnull(a.isPrimanota,0) as idPrimanota,ifnull(documento,e.tipo_movimento) as documento,ifnull(c.datadoc,e.data_movimento) as datadoc,ifnull(c.numerodoc,e.numerodoc) as numerodoc,b.tipo,";
                sql += "b.RagioneSociale,a.pi,a.codice_anagrafica,residuo as importo,importo_rata,data_rata as scadenza,d.pagamento,a.idpagamento,d.tipo as tipo_pagamento from scadenzario as a join anagrafica as b ";
                sql_union += "b.RagioneSociale,a.pi,a.codice_anagrafica,residuo as importo,importo_rata,data_rata as scadenza,d.pagamento,a.idpagamento,d.tipo as tipo_pagamento from scadenzario as a join anagrafica as b ";
                sql += "on a.codice_anagrafica=b.Codice left join carscar as c on (a.idDoc=c.id) and (a.idcentro=c.idcentro) join tabella_pagamenti as d on a.idpagamento=d.codice left join primanota as e on a.isPrimanota=e.id";
                sql_union += "on a.codice_anagrafica=b.Codice left join carscar as c on (a.idDoc=c.id) and (a.idcentro=c.idcentro) join tabella_pagamenti as d on a.idpagamento=d.codice left join primanota as e on a.isPrimanota=e.id";
                // Only rows with a positive residuo are listed.
                sql += " where residuo>0";
                sql_union += " where residuo>0";
                if (ragionesociale != "")
                {
                    sql += " and a.ragionesociale=@ragionesociale";
                    sql_union += " and a.ragionesociale=@ragionesociale";
                }
                if (tipo != "")
                {
                    sql += " and b.tipo=@tipo";
                    sql_union += " and b.tipo=@tipo";
                }

                if (codice_anagrafica != "")
                {
                    sql += " and a.codice_anagrafica=@codice_anagrafica";
                    sql_union += " and a.codice_anagrafica=@codice_anagrafica";
                }
                if (pagamento != "")
                {
                    sql += " and a.idpagamento=@pagamento";
                    sql_union += " and a.idpagamento=@pagamento";
                }

                if (dal != "")
                {
                    sql += " and data_rata>=@dal";
                    sql_union += " and data_rata>=@dal";
                }

                if (al != "")
                {
                    sql += " and data_rata<=@al";
                    sql_union += " and data_rata<=@al";
                }

                if (iddoc != "")
                {
                    sql += " and iddoc=@iddoc";
                    sql_union += " and iddoc=@iddoc";
                }
               


                sql += " order by scadenza asc,RagioneSociale asc";
                sql_union += " order by scadenza asc,RagioneSociale asc";

                // The first branch finds the document's causale through tipo_movimenti.codice. The
                // second matches the document code directly to tabella_causali_conti.codice.
                sql += ") as tutto join (select t.codice,t.effetto_contabile,tm.codice as codicedoc from tabella_causali_conti as t join tipo_movimenti as tm on t.codice=tm.causale) as t on tutto.documento=t.CODICEdoc";
                sql_union += ") as tutto join tabella_causali_conti as t on tutto.documento=t.CODICE";

                // UNION without ALL drops rows that both branches return identically, so a row
                // matching both joins with the same sign appears once.
                sql = sql + " union " + sql_union;

                MySqlDataAdapter da_scadenzario = new MySqlDataAdapter(sql, cn_scadenzario);
                // All seven parameters are added even when their condition was skipped and the
                // placeholder is absent from the text.
                da_scadenzario.SelectCommand.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                da_scadenzario.SelectCommand.Parameters.AddWithValue("@tipo", tipo);
                da_scadenzario.SelectCommand.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                da_scadenzario.SelectCommand.Parameters.AddWithValue("@pagamento", pagamento);
                da_scadenzario.SelectCommand.Parameters.AddWithValue("@dal", dal);
                da_scadenzario.SelectCommand.Parameters.AddWithValue("@al", al);
                da_scadenzario.SelectCommand.Parameters.AddWithValue("@iddoc", iddoc);
                // Invariant culture fixes the rules for string comparison and sorting in later
                // Select or sort calls on this table, whatever the machine's locale.
                dt_scadenzario.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da_scadenzario.Fill(dt_scadenzario);
                da_scadenzario.Dispose();
                cn_scadenzario.Close();


            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                cn_scadenzario.Close();

            }
            return dt_scadenzario;


        }


        /// <summary>
        /// A negative id leaves out its filter, so -1 for both returns every scadenzario row. For
        /// example, iddoc 15 with idprimanota -1 gives 'where 1=1 and idDoc=15'. The connection is
        /// made before the try, so a connect failure reaches the caller.
        /// </summary>
        public DataTable getScadenziarioDoc(long iddoc,long idprimanota) {
            DataTable dtscadenziario=new DataTable();
            MySqlConnection cn_scadenzario = null;
            Connessione cs = new Connessione();
            cn_scadenzario = cs.connect_master(ip_server);
     
         
            string sql = "";
            try
            {
                // where 1=1 lets each optional filter be appended starting with ' and'.
                sql = "select a.*,b.pagamento as desc_pagamento from scadenzario as a left join tabella_pagamenti as b on a.idpagamento=b.codice where 1=1";
                if (iddoc >= 0)
                {
                    sql += " and idDoc="+iddoc.ToString();
                }
                if (idprimanota >= 0)
                {
                    sql += " and isprimanota=" + idprimanota.ToString();
                }
                MySqlDataAdapter da_scadenzario = new MySqlDataAdapter(sql, cn_scadenzario);
                dtscadenziario.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da_scadenzario.Fill(dtscadenziario);
                da_scadenzario.Dispose();
              



            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);

            }
            finally {
                 cn_scadenzario.Close();

            }
            return dtscadenziario;
        }

        /// <summary>
        /// Returns the document-based rows (isprimanota=0) for iddoc whose residuo no longer equals
        /// importo_rata.
        /// </summary>
        public DataTable dammi_pagamenti_documento(string iddoc){
            MySqlConnection cn_scadenzario = null;
            DataTable dt_scadenzario = new DataTable();
            string sql = "";
            try
            {
                Connessione cs = new Connessione();
                cn_scadenzario = cs.connect_master(ip_server);

                sql = "select * from scadenzario where idDoc=@iddoc  and isprimanota=0 and importo_rata<>residuo";
                MySqlDataAdapter da_scadenzario = new MySqlDataAdapter(sql, cn_scadenzario);
                da_scadenzario.SelectCommand.Parameters.AddWithValue("@iddoc", iddoc);
                dt_scadenzario.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da_scadenzario.Fill(dt_scadenzario);
                da_scadenzario.Dispose();
                cn_scadenzario.Close();


            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                cn_scadenzario.Close();

            }
            return dt_scadenzario;
        }

        /// <summary>
        /// importo_pagato is stored as the new residuo as given, not subtracted: passing 30 sets
        /// residuo to 30 whatever it held before. Errors are logged and rethrown with throw ex,
        /// which restarts the stack trace here.
        /// </summary>
        public void update_riga(string id,double importo_pagato) {
            MySqlConnection cn = null;
            string sql = "";
            int result = 0;
            try { 
           Connessione cs=new Connessione();
                    cn = cs.connect_master(ip_server);
                    sql = "update scadenzario set residuo=@residuo where id=@id";
                    MySqlCommand cmd = cn.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("@residuo", importo_pagato);
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                    cn.Close();
              
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Inserts one scadenzario row for each scad row whose importo_rata exactly equals dapagare
        /// (a double comparison); other rows are skipped. residuo starts equal to importo_rata.
        /// scad must have codicepagamento_fe, importo_rata, dapagare, data_rata, pagamento and
        /// idpagamento columns. Rows are tied to a primanota entry through isPrimanota.
        /// </summary>
        public void inserisci_scadenziario_documento_(string ragionesociale, string pi, string codice_anagrafica, DataTable scad, long iddoc,int idprimanota)
        {
            MySqlConnection cn = null;
             Connessione cs=new Connessione();
             cn = cs.connect_master(ip_server);
            MySqlCommand cmd = cn.CreateCommand();

            foreach (DataRow dr in scad.Rows)
            {                
                string codice_pagamento_fe = dr["codicepagamento_fe"].ToString();
                double importo_rata = Convert.ToDouble(dr["importo_rata"]);
                double dapagare = Convert.ToDouble(dr["dapagare"]);
                // Written as yyyyMMdd digits with no separators, which MySQL accepts as a date
                // literal.
                string data_rata = Convert.ToDateTime(dr["data_rata"]).ToString("yyyyMMdd");

                if (importo_rata == dapagare)
                {
                    // Amounts use the current culture's ToString and any comma becomes a dot, so
                    // under a comma-decimal culture 1234,5 is written '1234.5'. Text fields go
                    // through parameters.
                    string sql = "insert into scadenzario(isPrimanota,idDoc,importo_rata,data_rata,residuo,ragionesociale," +
                               "pagamento,idpagamento,pi,codice_anagrafica,codice_pagamento_fe) values(" + idprimanota.ToString() + "," + iddoc.ToString() + "," +
                               "'" + importo_rata.ToString().Replace(",",".") + "','" + data_rata + "','" + importo_rata.ToString().Replace(",", ".") +
                               "',@ragionesociale,@pagamento,@idpagamento," +
                               "@pi,@codice_anagrafica,@codice_pagamento_fe)";
                    cmd.CommandText = sql;
                    // One command is reused for every row, so the previous row's parameters must
                    // be cleared before this row's are added.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                    cmd.Parameters.AddWithValue("@pagamento", dr["pagamento"].ToString());
                    cmd.Parameters.AddWithValue("@idpagamento", dr["idpagamento"].ToString());
                    cmd.Parameters.AddWithValue("@pi", pi);
                    cmd.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                    cmd.Parameters.AddWithValue("@codice_pagamento_fe", codice_pagamento_fe);
                    cmd.ExecuteNonQuery();
                }

            }
            cn.Close();
        }


        /// <summary>
        /// Same insertion, keyed by idDoc and idCentro instead of isPrimanota. With
        /// transazione_principale, its connection is used and left open for the caller. Without it,
        /// a master connection is opened here and closed at the end.
        /// </summary>
        public void inserisci_scadenziario_documento_(string ragionesociale, string pi, string codice_anagrafica, DataTable scad, long iddoc, int idcentro, 
            MySqlTransaction transazione_principale,MySqlTransaction transazione_magazzino)
        {
            MySqlConnection cn = null;
            if (transazione_principale != null)
            {
                cn = transazione_principale.Connection;
            }
            else
            {
                 Connessione cs=new Connessione();
                 cn = cs.connect_master(ip_server);
            }
            MySqlCommand cmd = cn.CreateCommand();

            foreach (DataRow dr in scad.Rows)
            {
                string codice_pagamento_fe = dr["codicepagamento_fe"].ToString();
                double importo_rata = Convert.ToDouble(dr["importo_rata"]);
                double dapagare = Convert.ToDouble(dr["dapagare"]);
                string data_rata = Convert.ToDateTime(dr["data_rata"]).ToString("yyyyMMdd");

                if (importo_rata == dapagare)
                {
                    string sql = "insert into scadenzario(idDoc,idCentro,importo_rata,data_rata,residuo,ragionesociale," +
                               "pagamento,idpagamento,pi,codice_anagrafica,codice_pagamento_fe) values(" + iddoc.ToString() + "," + idcentro.ToString() + "," +
                               "'" + importo_rata.ToString().Replace(",",".") + "','" + data_rata + "','" + importo_rata.ToString().Replace(",", ".") +
                               "',@ragionesociale,@pagamento,@idpagamento," +
                               "@pi,@codice_anagrafica,@codice_pagamento_fe)";
                    cmd.CommandText = sql;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                    cmd.Parameters.AddWithValue("@pagamento", dr["pagamento"].ToString());
                    cmd.Parameters.AddWithValue("@idpagamento", dr["idpagamento"].ToString());
                    cmd.Parameters.AddWithValue("@pi", pi);
                    cmd.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                    cmd.Parameters.AddWithValue("@codice_pagamento_fe", codice_pagamento_fe);
                    cmd.ExecuteNonQuery();
                }

            }
            if (transazione_principale == null)
            {
                cn.Close();
            }

        }

        /// <summary>
        /// transazione_principale must not be null, since its Connection is taken directly. The
        /// connection is left open for the caller.
        /// </summary>
        public void elimina_scadenziario_documento_dadoc(DataTable scad, long iddoc, int idcentro,
         MySqlTransaction transazione_principale, MySqlTransaction transazione_magazzino)
        {
            MySqlConnection cn = null;
            cn = transazione_principale.Connection;

            MySqlCommand cmd = cn.CreateCommand();

            // Rows still referenced by primanota.id_scadenzario are kept. If that column holds any
            // NULL, NOT IN is never true and nothing is deleted.
            string sql = "delete from scadenzario where idDoc=" + iddoc.ToString() + " and idCentro=" + idcentro.ToString() + " and id not in(select id_scadenzario from primanota)";
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Same deletion for rows tied to one primanota entry, on a master connection opened and
        /// closed here.
        /// </summary>
        public void elimina_scadenziario_documento_(int idprimanota)
        {
            MySqlConnection cn = null;
            Connessione cs=new Connessione();
            cn = cs.connect_master(ip_server);
          
            MySqlCommand cmd = cn.CreateCommand();
            string sql = "delete from scadenzario where isPrimanota=" + idprimanota.ToString() + " and id not in(select id_scadenzario from primanota)";
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
            cn.Close();
        
        }
   
     
    }
}
