/*
 * Saves a target computation run to MySQL and loads it back into this class's shared tables and
 * data sets. salva_elaborazione_target inserts a header row into target_elaborazione and gets its
 * new id. It then writes each result table under that id. The id_elaborazione column links the
 * two. carica_target reads every saved run of a target and rebuilds ds_risultati,
 * ds_risultati_finetarget, the pista totals and the threshold lists, using the smaller loader
 * methods. A table's name carries its centre: a number for a store, or a negative index for a
 * company. Saving and loading must agree on this naming.
 */
using System;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace AlraLix
{
    public partial class target_statistiche
    {
        #region ELABORAZIONE TARGET
        /// <summary>
        /// Writes a new run and all its detail rows through one connection. Detail rows are stored
        /// as strings produced by Statement, under the id returned by the header insert. At the
        /// end, the still-open connection and the new id are passed on to
        /// esportazione_produzione_target.
        /// </summary>
        private void salva_elaborazione_target(string azienda, string pdv,bool ultima_elaborazione_target)
        {
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            MySqlCommand cmd = cn.CreateCommand();
            List<Statement> listint = new List<Statement>();
            listint.Add(new Statement("now()", "ultima_elaborazione", typeof(DateTime)));
            listint.Add(new Statement(azienda, "azienda", typeof(string)));
            listint.Add(new Statement(pdv, "pdv", typeof(string)));
            listint.Add(new Statement(id_target_selezionato, "id_premio", typeof(string)));
            string cd = new Statement().crea_insert("target_elaborazione", listint);
            // last_insert_id is tracked per connection in MySQL, so the select has to run on the
            // same command and connection as the insert it follows.
            cd += ";select last_insert_id()";
            cmd.CommandText = cd;
            // If the scalar comes back null, ultimo_id becomes an empty string, and every detail
            // row below is written with that empty id.
            string ultimo_id = cmd.ExecuteScalar()?.ToString() ?? "";
            // salvataggio elenco pdv
            List<List<Statement>> lelenco = new List<List<Statement>>();
            List<string> lstringcmd = new List<string>();
            // Each table in ds_risultati holds one centre's rows, and the table's name identifies
            // that centre. carica_target names the tables this way when it loads a run.
            foreach (DataTable dt in ds_risultati.Tables)
            {
                int idcentro_elenco = 0;
                // With both azienda and pdv set, a numeric table name is a store code. Any other
                // name is looked up among the '|'-separated companies. With only pdv set, the name
                // must be numeric. In every other case idcentro stays 0.
                if (!azienda.Equals("") && !pdv.Equals(""))
                {
                    string[] aziende = azienda.Split(new char[] { '|' });
                    // When the name does not parse, TryParse sets idcentro_elenco to 0. It keeps
                    // that value if no company matches either.
                    bool isanumber = int.TryParse(dt.TableName, out idcentro_elenco);
                    if (!isanumber)
                    {
                        for (int i = 0; i < aziende.Length; i++)
                        {
                            if (aziende[i].Equals(dt.TableName))
                            {
                                // Companies become negative ids by position. With azienda "A|B"
                                // and a table named "B", i is 1, so idcentro is -2. carica_target
                                // reverses this with (i + 1) * -1.
                                idcentro_elenco = (i + 1) * -1;
                                break;
                            }
                        }
                    }
                }
                else if (azienda.Equals("") && !pdv.Equals(""))
                    idcentro_elenco = Convert.ToInt32(dt.TableName);

                lelenco = new List<List<Statement>>();
                foreach (DataRow itemr in dt.Rows)
                {
                    listint = new List<Statement>();
                    // idcentro and id_elaborazione are placed ahead of the table's own columns.
                    // carica_target strips them from loaded tables, together with id, so tables
                    // reloaded and saved again do not carry them twice.
                    listint.Add(new Statement(idcentro_elenco.ToString() ?? "", "idcentro", typeof(string)));
                    listint.Add(new Statement(ultimo_id, "id_elaborazione", typeof(string)));
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // A DBNull cell becomes an empty string, because DBNull's ToString returns
                        // "". The column's own DataType is passed along with the value.
                        listint.Add(new Statement(itemr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName, dc.DataType));
                    }
                    lelenco.Add(listint);
                }
                // crea_insert_multiplo returns a list of statements for one table's rows, and they
                // are run in order. An empty table still goes through this call.
                lstringcmd = new Statement().crea_insert_multiplo("target_elaborazione_dtcalcolo", lelenco);
                foreach (string stringcmd in lstringcmd)
                {
                    cmd.CommandText = stringcmd;
                    cmd.ExecuteNonQuery();
                }
            }
            // Same centre encoding and row layout as the loop above, applied to the projection
            // results and written to the _proiezione table.
            foreach (DataTable dt in ds_risultati_finetarget.Tables)
            {
                int idcentro_elenco = 0;
                if (!azienda.Equals("") && !pdv.Equals(""))
                {
                    string[] aziende = azienda.Split(new char[] { '|' });
                    bool isanumber = int.TryParse(dt.TableName, out idcentro_elenco);
                    if (!isanumber)
                    {
                        for (int i = 0; i < aziende.Length; i++)
                        {
                            if (aziende[i].Equals(dt.TableName))
                            {
                                idcentro_elenco = (i + 1) * -1;
                                break;
                            }
                        }
                    }
                }
                else if (azienda.Equals("") && !pdv.Equals(""))
                    idcentro_elenco = Convert.ToInt32(dt.TableName);

                lelenco = new List<List<Statement>>();
                foreach (DataRow itemr in dt.Rows)
                {
                    listint = new List<Statement>();
                    listint.Add(new Statement(idcentro_elenco.ToString() ?? "", "idcentro", typeof(string)));
                    listint.Add(new Statement(ultimo_id, "id_elaborazione", typeof(string)));
                    foreach (DataColumn dc in dt.Columns)
                    {
                        listint.Add(new Statement(itemr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName, dc.DataType));
                    }
                    lelenco.Add(listint);
                }
                lstringcmd = new Statement().crea_insert_multiplo("target_elaborazione_dtcalcolo_proiezione", lelenco);
                foreach (string stringcmd in lstringcmd)
                {
                    cmd.CommandText = stringcmd;
                    cmd.ExecuteNonQuery();
                }
            }
            // Projection index rows belong to the run as a whole, so they get only id_elaborazione
            // and no idcentro.
            lelenco = new List<List<Statement>>();
            foreach (DataRow itemr in elenco_indiceproiezione.Rows)
            {
                listint = new List<Statement>();
                listint.Add(new Statement(ultimo_id, "id_elaborazione", typeof(string)));
                foreach (DataColumn dc in elenco_indiceproiezione.Columns)
                {
                    listint.Add(new Statement(itemr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName, dc.DataType));
                }
                lelenco.Add(listint);
            }
            lstringcmd = new Statement().crea_insert_multiplo("target_elaborazione_indiceproiezione", lelenco);
            foreach (string stringcmd in lstringcmd)
            {
                cmd.CommandText = stringcmd;
                cmd.ExecuteNonQuery();
            }
            lelenco = new List<List<Statement>>();
            // Unlike the result tables, every pista total column is declared as typeof(string),
            // whatever its DataType.
            foreach (DataRow itemr in totali_piste.Rows)
            {
                listint = new List<Statement>();
                listint.Add(new Statement(ultimo_id, "id_elaborazione", typeof(string)));
                foreach (DataColumn dc in totali_piste.Columns)
                {
                    listint.Add(new Statement(itemr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName,typeof(string)));
                }
                lelenco.Add(listint);
            }
            lstringcmd = new Statement().crea_insert_multiplo("target_elaborazione_totalipiste", lelenco);
            foreach (string stringcmd in lstringcmd)
            {
                cmd.CommandText = stringcmd;
                cmd.ExecuteNonQuery();
            }
            lelenco = new List<List<Statement>>();
            foreach (DataRow itemr in totali_piste_finetarget.Rows)
            {
                listint = new List<Statement>();
                listint.Add(new Statement(ultimo_id, "id_elaborazione", typeof(string)));
                foreach (DataColumn dc in totali_piste_finetarget.Columns)
                {
                    listint.Add(new Statement(itemr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName, typeof(string)));
                }
                lelenco.Add(listint);
            }
            lstringcmd = new Statement().crea_insert_multiplo("target_elaborazione_totalipiste_proiezione", lelenco);
            foreach (string stringcmd in lstringcmd)
            {
                cmd.CommandText = stringcmd;
                cmd.ExecuteNonQuery();
            }
            lelenco = new List<List<Statement>>();
            // Per-store threshold rows keep their columns' DataType, like the result tables.
            foreach (DataRow itemr in elenco_soglie_negozi.Rows)
            {
                listint = new List<Statement>();
                listint.Add(new Statement(ultimo_id, "id_elaborazione", typeof(string)));
                foreach (DataColumn dc in elenco_soglie_negozi.Columns)
                {
                    listint.Add(new Statement(itemr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName,dc.DataType));
                }
                lelenco.Add(listint);
            }
            lstringcmd = new Statement().crea_insert_multiplo("target_elaborazione_soglienegozi", lelenco);
            foreach (string stringcmd in lstringcmd)
            {
                cmd.CommandText = stringcmd;
                cmd.ExecuteNonQuery();
            }
            // The store list and the other-pdv sales are written with one single-row insert per
            // DataRow, not in a batch.
            foreach (DataRow itemr in elenconegozio_congiorniapertura_new.Rows)
            {
                listint = new List<Statement>();
                listint.Add(new Statement(ultimo_id, "id_elaborazione", typeof(string)));
                foreach (DataColumn dc in elenconegozio_congiorniapertura_new.Columns)
                {
                    listint.Add(new Statement(itemr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName, typeof(string)));
                }
                cd = new Statement().crea_insert("target_elaborazione_elenconegozi", listint);
                cmd.CommandText = cd;
                cmd.ExecuteNonQuery();
            }
            foreach (DataRow itemr in elencovendite_altropdv.Rows)
            {
                listint = new List<Statement>();
                listint.Add(new Statement(ultimo_id, "id_elaborazione", typeof(string)));
                foreach (DataColumn dc in elencovendite_altropdv.Columns)
                {
                    listint.Add(new Statement(itemr[dc.ColumnName]?.ToString() ?? "", dc.ColumnName,typeof(string)));
                }
                cd = new Statement().crea_insert("target_elaborazione_venditealtripdv", listint);
                cmd.CommandText = cd;
                cmd.ExecuteNonQuery();
            }
            // The open connection and the new run id are handed on. The ultima_elaborazione_target
            // flag is not used here, only forwarded.
            esportazione_produzione_target(cn, id_target_selezionato, ultimo_id, ultima_elaborazione_target);
        }
        /// <summary>
        /// Returns the saved result rows of one run, from the normal or the projection table chosen
        /// by proiezione. Also returns totale_pista, which is totalepista with the euro sign
        /// removed. grafico adds the target's title and run time. An empty idcentro returns every
        /// centre.
        /// </summary>
        public DataTable carica_datatable_elaborazione(string id_elaborazione, string idcentro,bool proiezione,bool grafico)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string tabella = "target_elaborazione_dtcalcolo";
            if (proiezione)
                tabella = "target_elaborazione_dtcalcolo_proiezione";
            string sql = "";
            if (!grafico)
                sql = "select *,(REPLACE(REPLACE(totalepista,' €','') , '€ ','')) as totale_pista from " + tabella + " where id_elaborazione=@id_elaborazione";
            else
                sql = "select tes.*,te.titolo,te.ultima_elaborazione,(REPLACE(REPLACE(totalepista,' €','') , '€ ','')) as totale_pista from " + tabella + " as tes left join (select te.*,p.titolo from  target_elaborazione as te join premi as p on te.id_premio=p.id) as te on tes.id_elaborazione=te.id where tes.id_elaborazione=@id_elaborazione";
            if (!idcentro.Equals(""))
                sql += " and idcentro=@idcentro";
            MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
            myda.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            // @idcentro is always bound, even when the filter clause above was not added.
            myda.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
            myda.Fill(dt);
            // The adapter fills from the connection returned by connect_master, which is closed
            // again before the table is returned.
            cn.Close();
            return dt;
        }
        /// <summary>
        /// Loads per-store thresholds either for one run, when id_elaborazione is set, or otherwise
        /// for every run saved under target id_target.
        /// </summary>
        private DataTable carica_datatable_soglie_negozi(string id_elaborazione, string id_target)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "";

            if (!id_elaborazione.Equals(""))
                sql = "select * from target_elaborazione_soglienegozi where id_elaborazione=@id_elaborazione";
            else
                sql = "select t1.* from target_elaborazione_soglienegozi as t1 join target_elaborazione as t2 on t1.id_elaborazione=t2.id where t2.id_premio=@id_target";

            MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
            myda.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            myda.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            myda.Fill(dt);
            cn.Close();
            return dt;
        }
        /// <summary>
        /// Returns the threshold rows of one run. In grafico mode, each row is joined to its
        /// gruppi_target group and only rows with non-empty attivazioni are kept.
        /// </summary>
        public DataTable carica_elaborazione_soglienegozi(string id_elaborazione, string idcentro,bool grafico)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "";
            if (!grafico)
                sql = "select * from target_elaborazione_soglienegozi where id_elaborazione=@id_elaborazione";
            else
                sql = "select t.*,g.* from (select tes.*,te.ultima_elaborazione from target_elaborazione_soglienegozi as tes left join target_elaborazione as te on tes.id_elaborazione=te.id) as t join gruppi_target as g on t.idgruppo=g.id where t.id_elaborazione=@id_elaborazione and (g.raggruppamento=1 or (g.raggruppamento=0 and g.id_gruppo_padre=0)) and t.attivazioni<>''";
            // Unlike the other loaders, the appended clause ends with a semicolon.
            if(!idcentro.Equals(""))
                sql+=" and idcentro=@idcentro;";
            MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
            myda.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            myda.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
            myda.Fill(dt);
            cn.Close();
            return dt;
        }
        /// <summary>
        /// Returns one run's result rows that belong to a group but are not group rows themselves
        /// (is_gruppo empty). Company and run time are added, and rows are ordered by idgruppo.
        /// </summary>
        public DataTable carica_elaborazione_macro_target(string id_elaborazione, string idcentro)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "SELECT tedt.*,te.ultima_elaborazione,te.azienda FROM target_elaborazione_dtcalcolo as tedt left join target_elaborazione as te on tedt.id_elaborazione=te.id where id_elaborazione=@id_elaborazione and is_gruppo='' and idgruppo<>''";
            if (!idcentro.Equals(""))
                sql += " and idcentro=@idcentro";
            sql += " ORDER BY idgruppo asc";
            MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
            myda.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            myda.SelectCommand.Parameters.AddWithValue("@idcentro", idcentro);
            myda.Fill(dt);
            cn.Close();
            return dt;
        }
        /// <summary>
        /// Totals one group, and the pistas whose parent is that group, per centre. valenza 0 sums
        /// counts as attivazioni; valenza 1 weights each total by valenza_servizio.
        /// </summary>
        public DataTable carica_pdv_macro_target(string id_elaborazione, string idgruppo, int valenza)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "";
            if (valenza == 0)
            {
                sql = "SELECT sum(totale) as attivazioni,pdv,idcentro FROM target_elaborazione_totalipiste where id_elaborazione=@id_elaborazione and (id_gruppo_padre=@idgruppo or idgruppo=@idgruppo) group by idcentro";
            }
            else if (valenza == 1)
            {
                // valenza_servizio is stored with a decimal comma, so "1,5" is rewritten as "1.5".
                // A totale of 4 then contributes 6 to valenza.
                sql = "SELECT sum(totale*REPLACE(valenza_servizio,',','.')) as valenza,pdv,idcentro FROM target_elaborazione_totalipiste where id_elaborazione=@id_elaborazione and (id_gruppo_padre=@idgruppo or idgruppo=@idgruppo) group by idcentro";
            }
            MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
            myda.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            myda.SelectCommand.Parameters.AddWithValue("@idgruppo", idgruppo);
            myda.Fill(dt);
            cn.Close();
            return dt;
        }
        /// <summary>
        /// Reads one run's pista totals, from the _proiezione table when proiezione is true.
        /// </summary>
        private DataTable carica_datatable_totalipiste(string id_elaborazione,bool proiezione)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "select * from target_elaborazione_totalipiste where id_elaborazione=@id_elaborazione";
            if(proiezione)
                sql = "select * from target_elaborazione_totalipiste_proiezione where id_elaborazione=@id_elaborazione";
            MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
            myda.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            myda.Fill(dt);
            cn.Close();
            return dt;
        }
        /// <summary>
        /// Reads the sales made at other points of sale that were saved with the run.
        /// </summary>
        private DataTable carica_datatable_venditealtripdv(string id_elaborazione)
        {
            DataTable dt = new DataTable();
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            string sql = "select * from target_elaborazione_venditealtripdv where id_elaborazione=@id_elaborazione";
            MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
            myda.SelectCommand.Parameters.AddWithValue("@id_elaborazione", id_elaborazione);
            myda.Fill(dt);
            cn.Close();
            return dt;
        }
        #endregion
        /// <summary>
        /// Stores the selection in fields, then rebuilds all shared tables from every saved run of
        /// id_target. The per-run fields (ultima_elaborazione, pdv_elaborazione) end up holding the
        /// values of the last row read. Afterwards it reloads the store list and the activations.
        /// </summary>
        public void carica_target(string id_target, string dal, string al, string tipo_soglia, bool vendita_altripdv, string aziendaselezionata)
        {
            try
            {
                ds_risultati = new DataSet();
                ds_risultati_finetarget = new DataSet();
                // svuota_datatable_iniziali calls Rows.Clear on elencovendite_altropdv, so that
                // table must already exist before it is replaced just below.
                svuota_datatable_iniziali();
                elencovendite_altropdv = new DataTable();
                id_target_selezionato = id_target;
                dal_target_selezionato = dal;
                al_target_selezionato = al;
                tiposoglia_selezionata = tipo_soglia;
                vendita_altri_pdv = vendita_altripdv;
                azienda_selezionata = aziendaselezionata;
                aziende_elaborazione = new List<string>();
                pdv_elaborazione = "";
                ultima_elaborazione = "";
                ds_risultati = new DataSet();
                ds_risultati_finetarget = new DataSet();
                ds_totalipiste = new DataSet();
                elenco_bonus = new DataTable();
                MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
                // elenco_bonus collects only the runs flagged bonus=1. The reader below goes over
                // all runs of the target, bonus or not.
                string sql = "select * from target_elaborazione where id_premio=@id_target and bonus=1";
                MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
                myda.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
                myda.Fill(elenco_bonus);

                MySqlCommand cmd = cn.CreateCommand();
                sql = "select * from target_elaborazione where id_premio=@id_target";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@id_target", id_target);
                ds_risultati = new DataSet();
                // Each helper called inside this loop opens its own connection, so they can query
                // while this reader is still holding cn.
                MySqlDataReader rd = cmd.ExecuteReader();
                while (rd.Read())
                {
                    string ultimo_id = rd["id"]?.ToString() ?? "";
                    // The run time is kept as text in dd/MM/yyyy HH:mm:ss format, or as an empty
                    // string when NULL.
                    ultima_elaborazione = Convert.IsDBNull(rd["ultima_elaborazione"]) ? "" : Convert.ToDateTime(rd["ultima_elaborazione"]).ToString("dd/MM/yyyy HH:mm:ss");
                    pdv_elaborazione = Convert.IsDBNull(rd["pdv"]) ? "" : Convert.ToString(rd["pdv"]);
                    string azienda_elaborazione = Convert.IsDBNull(rd["azienda"]) ? "" : Convert.ToString(rd["azienda"]);
                    // Every non-empty azienda value is collected, so aziende_elaborazione gets one
                    // entry per company run, in reader order.
                    if (!azienda_elaborazione.Equals(""))
                        aziende_elaborazione.Add(azienda_elaborazione);
                    // A run with only stores, or with both companies and stores, is loaded per
                    // centre. A company-only run goes to the else branch.
                    if (azienda_elaborazione.Equals("") || (!azienda_elaborazione.Equals("") && !pdv_elaborazione.Equals("")))
                    {
                        // Having companies in a run with stores turns soglie_invertite on. It is
                        // not set back to false in this method.
                        if(!azienda_elaborazione.Equals(""))
                            soglie_invertite=true;
                        // pdv is a '|'-separated list of centre codes. Each code becomes the name
                        // of its tables, and salva_elaborazione_target later reads that name back
                        // as idcentro.
                        string[] sa = pdv_elaborazione.Split(new char[] { '|' });
                        DataTable dt;
                        foreach (string centro in sa)
                        {
                            dt = carica_datatable_elaborazione(ultimo_id, centro, false,false);
                            dt.TableName = centro;
                            dt.Columns.Remove("id");
                            dt.Columns.Remove("id_elaborazione");
                            dt.Columns.Remove("idcentro");
                            // DataSet.Tables.Add throws on a table name already in the set. Unlike
                            // the else branch, two runs here that share a centre cannot be merged.
                            ds_risultati.Tables.Add(dt);

                            dt = carica_datatable_elaborazione(ultimo_id, centro, true,false);
                            dt.TableName = centro;
                            dt.Columns.Remove("id");
                            dt.Columns.Remove("id_elaborazione");
                            dt.Columns.Remove("idcentro");
                            ds_risultati_finetarget.Tables.Add(dt);
                        }
                        if (soglie_invertite)
                        {
                            string[] aziende = azienda_elaborazione.Split(new char[] { '|' });
                            for (int i = 0; i < aziende.Length; i++)
                            {
                                //carico aziende
                                int f = (i + 1) * -1;
                                // Company rows were saved with idcentro -(i + 1), so the first
                                // company is read with "-1". Its tables are named after the
                                // company, which lets the save step map the name back to the same
                                // negative id.
                                dt = carica_datatable_elaborazione(ultimo_id, f.ToString() ?? "", false,false);
                                dt.TableName = aziende[i];
                                dt.Columns.Remove("id");
                                dt.Columns.Remove("id_elaborazione");
                                dt.Columns.Remove("idcentro");
                                ds_risultati.Tables.Add(dt);

                                dt = carica_datatable_elaborazione(ultimo_id, f.ToString() ?? "", true,false);
                                dt.TableName = aziende[i];
                                dt.Columns.Remove("id");
                                dt.Columns.Remove("id_elaborazione");
                                dt.Columns.Remove("idcentro");
                                ds_risultati_finetarget.Tables.Add(dt);
                            }
                        }

                        dt = carica_datatable_totalipiste(ultimo_id,false);
                        // The pista totals of the whole run are stored as one table, named after
                        // the full pdv string.
                        dt.TableName = pdv_elaborazione;
                        ds_totalipiste.Tables.Add(dt);

                        DataTable dt2;
                        //caricamento lista soglie negozi multiple
                        dt2 = carica_datatable_soglie_negozi(ultimo_id,"");
                        dt2.TableName = "PDV";
                        elenco_soglie_negozi = dt2;

                        dt = carica_datatable_totalipiste(ultimo_id,true);
                        dt.TableName = pdv_elaborazione;
                        ds_totalipiste_finetarget.Tables.Add(dt);

                        elencovendite_altropdv = carica_datatable_venditealtripdv(ultimo_id);
                    }
                    else
                    {
                        // A company-only run is read without a centre filter. accoda_tabella
                        // merges its rows into any table already loaded under the same company
                        // name.
                        DataTable dt = carica_datatable_elaborazione(ultimo_id, "",false,false);
                        dt.TableName = azienda_elaborazione;
                        dt.Columns.Remove("id");
                        dt.Columns.Remove("id_elaborazione");
                        dt.Columns.Remove("idcentro");
                        DataTable dt2;
                        accoda_tabella(ds_risultati, dt);

                        dt = carica_datatable_elaborazione(ultimo_id, "",true,false);
                        dt.TableName = azienda_elaborazione;
                        dt.Columns.Remove("id");
                        dt.Columns.Remove("id_elaborazione");
                        dt.Columns.Remove("idcentro");
                        accoda_tabella(ds_risultati_finetarget, dt);

                        dt2 = carica_datatable_totalipiste(ultimo_id,false);
                        dt2.TableName = azienda_elaborazione;
                        accoda_tabella(ds_totalipiste, dt2);

                        dt2 = carica_datatable_totalipiste(ultimo_id, true);
                        dt2.TableName = azienda_elaborazione;
                        accoda_tabella(ds_totalipiste_finetarget, dt2);

                        // Here the thresholds come from all runs of the selected target, not just
                        // this one.
                        dt2 = carica_datatable_soglie_negozi("", id_target_selezionato);

                        elencovendite_altropdv = carica_datatable_venditealtripdv(ultimo_id);

                        elenco_soglie_negozi = dt2;
                    }
                }
                rd.Close();
                cn.Close();
                ricarica_elenconegozio_congiorniapertura_new();
                // The reloaded store list is replaced by a copy sorted by nomecentro;
                // DefaultView.Sort alone would not reorder the table's rows.
                DataView viewnew = elenconegozio_congiorniapertura_new.DefaultView;
                viewnew.Sort = "nomecentro asc";
                elenconegozio_congiorniapertura_new = viewnew.ToTable();
                carica_attivazioni_constati();
            }
            catch (Exception err)
            {
                // The message goes to standard error, and the same exception is thrown again to
                // the caller.
                Console.Error.WriteLine(err.Message);
                throw err;
            }
        }
        /// <summary>
        /// Resets the working state before a load. Some tables are rebuilt from scratch, while
        /// Rows.Clear keeps the columns of the others. Code that adds rows to them by column name,
        /// such as carica_soglie_negozi, relies on those columns staying in place.
        /// </summary>
        private void svuota_datatable_iniziali()
        {
            elenco_bonus = new DataTable();
            elencovendite_altropdv.Rows.Clear();
            totali_piste.Rows.Clear();
            totali_piste_finetarget.Rows.Clear();
            elenco_soglie.Rows.Clear();
            totali_soglie_servizi.Rows.Clear();
            premi_secondari = new List<string>();
            piste_daricalcolare = new List<string>();
            ds_risultati = new DataSet();
            ds_risultati_finetarget = new DataSet();
            elenco_soglie_negozi.Rows.Clear();
            ds_elenco_soglienegozi = new DataSet();
            ds_totalipiste_finetarget = new DataSet();
            dt_soglie_gate.Rows.Clear();
        }
        /// <summary>
        /// Appends positive store thresholds for target id_target to elenco_soglie_negozi, with
        /// each store's name from daticentri. It does not clear the table first.
        /// </summary>
        private void carica_soglie_negozi(string id_target, string azienda)
        {
            MySqlConnection cn = new VodaPcConnection.Connessione().connect_master(ip_server);
            // Only threshold rows with soglia > 0 are joined. The inner joins drop groups without
            // a store threshold and stores missing from daticentri.
            string sql = "select g.*,d.NomeCentro from (select g.*,s.soglia,s.idnegozio,s.sogliesuvalenza from gruppi_target as g join soglie_target_negozio as s on g.id=s.idgruppo WHERE g.id_target = @id_target  and soglia>0) as g join daticentri as d on g.idnegozio = d.numcodice";
            // The optional company filter is added as the only WHERE of the outer query. @azienda
            // is bound even when the filter is absent.
            if (!azienda.Equals(""))
                sql += " where azienda=@azienda";
            DataTable dt = new DataTable();
            MySqlDataAdapter myda = new MySqlDataAdapter(sql, cn);
            myda.SelectCommand.Parameters.AddWithValue("@id_target", id_target);
            myda.SelectCommand.Parameters.AddWithValue("@azienda", azienda);
            myda.Fill(dt);
            cn.Close();
            foreach (DataRow row in dt.Rows)
            {
                string idnegozio = row["idnegozio"]?.ToString() ?? "";
                // The query returns NomeCentro, and DataRow column lookup ignores case when there
                // is no exact match, so "nomecentro" finds it.
                string negozio = row["nomecentro"]?.ToString() ?? "";
                string soglia = row["soglia"]?.ToString() ?? "";
                string idgruppo = row["id"]?.ToString() ?? "";
                string pista = row["gruppo"]?.ToString() ?? "";
                string livelloraggruppamento = row["raggruppamento"]?.ToString() ?? "";
                string sogliesuvalenza = row["sogliesuvalenza"]?.ToString() ?? "";
                // Source columns are renamed on the way in: idnegozio becomes idcentro, the store
                // name becomes magazzino, the group id becomes idgruppo, and the group name
                // becomes pista.
                DataRow newrow = elenco_soglie_negozi.NewRow();
                newrow["idcentro"] = idnegozio;
                newrow["magazzino"] = negozio;
                newrow["soglia"] = soglia;
                newrow["idgruppo"] = idgruppo;
                newrow["pista"] = pista;
                newrow["raggruppamento"] = livelloraggruppamento;
                newrow["soglie_suvalenza"] = sogliesuvalenza;
                elenco_soglie_negozi.Rows.Add(newrow);
            }
        }

        // Adds the table to the set, or appends its rows to the set's table of the same name.
        private static void accoda_tabella(DataSet ds, DataTable dt)
        {
            // When a table of that name already exists, ImportRow copies each row into it. The
            // incoming table itself is not added in that case, so it never ends up belonging to
            // two data sets.
            if (ds.Tables.Contains(dt.TableName))
            {
                foreach (DataRow itemr2 in dt.Rows)
                    ds.Tables[dt.TableName].ImportRow(itemr2);
            }
            else
                ds.Tables.Add(dt);
        }
    }
}
