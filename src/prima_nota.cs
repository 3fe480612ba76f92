/*
 * Reads and writes rows of the primanota table on a MySQL server and keeps the per-year
 * progressive number id_anno in step with data_movimento order. Each data method gets its
 * connection from connect_master using the address given to the constructor, except the two
 * overloads that take MySqlTransaction objects and reuse the connection of transazione_principale.
 * Insert, update and delete methods end by calling ricalcola_numerazione for the year in the first
 * four characters of data_movimento. Inserts also pass schedule tables to the scadenzario class
 * and record paid documents in primanota_documenti_pagamento, which elimina_documento later reads
 * to add amounts back to scadenzario.residuo. The dammi_ methods and ricalcola_numerazione log
 * errors and still return their DataTable, esiste_documento returns false, and the loading and
 * writing methods log and rethrow.
 */
using System;
using MySql.Data.MySqlClient;
using MySql.Data;
using System.Data;

namespace AlraLix
{
    /// <summary>
    /// Holds one primanota row in its public fields after caricaDocumento, plus a total from
    /// caricaDareAvere; every other method works directly on the database and reads no public
    /// field, only ip_server.
    /// </summary>
    public class prima_nota
    {
        /// <summary>
        /// Written by caricaDocumento as dd/MM/yyyy text, or an empty string when the column is
        /// NULL.
        /// </summary>
        public string data_movimento;
        
        /// <summary>
        /// Comes from the datadoc column; like data_pagamento it holds dd/MM/yyyy text or an empty
        /// string for NULL.
        /// </summary>
        public string data_documento;
        public string data_pagamento;

        /// <summary>
        /// Set by caricaDocumento to the table returned by getScadenziarioDoc for the loaded row;
        /// it stays null until that call succeeds.
        /// </summary>
        public DataTable scadenzario;
       
        /// <summary>
        /// Address passed to connect_master by each method that opens its own connection; set once
        /// by the constructor.
        /// </summary>
        string ip_server="";
        /////////////////////  Dati da caricare ////////////////////////////

        public int id_anno = 0;
        /// <summary>
        /// Matched against tabella_causali_conti.codice in the list queries; the value "PA" changes
        /// how amounts are split on insert and how list queries order their amount columns.
        /// </summary>
        public string tipo_movimento = "";
        public string descrizione_movimento = "";
        public string numerodoc = "";
        /// <summary>
        /// Loaded from the primanota column that the insert methods fill from their id_pagamento
        /// argument, the code they look up in the payment configuration.
        /// </summary>
        public string id_pagamento = "";
        public int id_scadenzario = 0;
        /// <summary>
        /// A value of 0 means the row is not tied to a document: dammi_primanota keeps only
        /// id_carscar=0 and the chiusuraautomatica list only id_carscar&gt;0.
        /// </summary>
        public int id_carscar = 0;
        /// <summary>
        /// Matched against tabella_conti.id in the list queries to get the account description.
        /// </summary>
        public int conto_pagamento = 0;
        /// <summary>
        /// Matched against operatori.IDdip to build nome_operatore in the list queries.
        /// </summary>
        public int operatore = 0;
        public string codice_anagrafica = "";
        public string partita_iva = "";
        /// <summary>
        /// The four amount fields are read as double; a NULL column gives 0.
        /// </summary>
        public double importo_dare = 0; 
        public double iva_dare = 0;
        public double importo_avere = 0;
        public double iva_avere = 0;
        public string note = "";
        /// <summary>
        /// Every list query restricts its rows to a single ragionesociale value.
        /// </summary>
        public string ragionesociale = "";
        /// <summary>
        /// Written only by caricaDareAvere; an anagrafica with no scadenzario rows yields 0.
        /// </summary>
        public double totale_dare = 0;
        public double totale_avere = 0;


        /// <summary>
        /// Only stores the address; no connection is opened until a method runs.
        /// </summary>
        public prima_nota(string ip_ser)
        {
            ip_server = ip_ser;
        }

        /// <summary>
        /// Sums importo_rata minus residuo over every scadenzario row of the given
        /// codice_anagrafica into totale_dare. Rows (importo_rata 100, residuo 40) and (50, 50)
        /// give 60 + 0 = 60. The parameter hides the field of the same name, so that field is
        /// neither read nor changed.
        /// </summary>
        public void caricaDareAvere(string codice_anagrafica)
        {
            MySqlConnection conn = null;
            MySqlCommand cmd;
            MySqlDataReader dr;
            string sql = "";

            try
            {
                // The finally block closes this connection whether the query succeeds or throws.
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);

                sql = "select sum(importo_rata-residuo)as totale from scadenzario where codice_anagrafica=@codice_anagrafica";

                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                dr = cmd.ExecuteReader();
                // An aggregate query returns one row even when nothing matches, so the NULL check
                // below is what handles an anagrafica without scadenzario rows: SUM over no rows
                // is NULL and becomes 0.
                if (dr.HasRows)
                {
                    dr.Read();
                    totale_dare = Convert.IsDBNull(dr["totale"]) ? 0 : Convert.ToDouble(dr["totale"]);
                }
                dr.Close();

            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so the caller sees the failure while the
                // finally block still closes the connection.
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn.Close();
            }

        }


            /// <summary>
            /// Copies the primanota row with the given id into the public fields and loads its
            /// schedule into scadenzario. NULL columns become 0 or an empty string, and dates
            /// become text. If no row matches, every field keeps whatever value it held before the
            /// call.
            /// </summary>
            public void caricaDocumento(int id)
            {
                MySqlConnection conn = null;
                MySqlCommand cmd;
                MySqlDataReader dr;
                string sql = "";

                try
                {
                    conn = new LanneVanConnection.Connessione().connect_master(ip_server);

                    sql = "Select * from primanota where id=" + id.ToString();

                    cmd = new MySqlCommand(sql, conn);
                    dr = cmd.ExecuteReader();
                    // With no matching id, HasRows is false and no field is assigned.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        // id_anno is the per-year progressive that ricalcola_numerazione rewrites
                        // after each insert, update or delete.
                        id_anno = Convert.IsDBNull(dr["id_anno"]) ? 0 : Convert.ToInt32(dr["id_anno"]);
                        tipo_movimento = Convert.IsDBNull(dr["tipo_movimento"]) ? "" : Convert.ToString(dr["tipo_movimento"]);
                        // The '/' in the dd/MM/yyyy format is replaced by the current culture's
                        // date separator, so the stored text depends on the culture the process
                        // runs under; the same holds for the other two date fields.
                        data_movimento=Convert.IsDBNull(dr["data_movimento"]) ? "" : Convert.ToDateTime(dr["data_movimento"]).ToString("dd/MM/yyyy"); ;
                        data_pagamento = Convert.IsDBNull(dr["data_pagamento"]) ? "" : Convert.ToDateTime(dr["data_pagamento"]).ToString("dd/MM/yyyy");
                        descrizione_movimento = Convert.IsDBNull(dr["descrizione_movimento"]) ? "" : Convert.ToString(dr["descrizione_movimento"]);
                        numerodoc = Convert.IsDBNull(dr["numerodoc"]) ? "" : Convert.ToString(dr["numerodoc"]);
                        data_documento = Convert.IsDBNull(dr["datadoc"]) ? "" : Convert.ToDateTime(dr["datadoc"]).ToString("dd/MM/yyyy");
                        id_pagamento = Convert.IsDBNull(dr["id_pagamento"]) ? "" : Convert.ToString(dr["id_pagamento"]);
                        id_scadenzario = Convert.IsDBNull(dr["id_scadenzario"]) ? 0 : Convert.ToInt32(dr["id_scadenzario"]);
                        id_carscar = Convert.IsDBNull(dr["id_carscar"]) ? 0 : Convert.ToInt32(dr["id_carscar"]);

                        conto_pagamento = Convert.IsDBNull(dr["conto_pagamento"]) ? 0 : Convert.ToInt32(dr["conto_pagamento"]);
                        operatore = Convert.IsDBNull(dr["operatore"]) ? 0 : Convert.ToInt32(dr["operatore"]);
                        codice_anagrafica = Convert.IsDBNull(dr["codice_anagrafica"]) ? "" : Convert.ToString(dr["codice_anagrafica"]);
                        partita_iva = Convert.IsDBNull(dr["partita_iva"]) ? "" : Convert.ToString(dr["partita_iva"]);
                        importo_dare = Convert.IsDBNull(dr["importo_dare"]) ? 0 : Convert.ToDouble(dr["importo_dare"]);
                        iva_dare = Convert.IsDBNull(dr["iva_dare"]) ? 0 : Convert.ToDouble(dr["iva_dare"]);
                        importo_avere = Convert.IsDBNull(dr["importo_avere"]) ? 0 : Convert.ToDouble(dr["importo_avere"]);
                        iva_avere = Convert.IsDBNull(dr["iva_avere"]) ? 0 : Convert.ToDouble(dr["iva_avere"]);
                        note = Convert.IsDBNull(dr["note"]) ? "" : Convert.ToString(dr["note"]);
                        ragionesociale = Convert.IsDBNull(dr["ragionesociale"]) ? "" : Convert.ToString(dr["ragionesociale"]);

                        // The schedule object is built from ip_server alone, so it is not given
                        // conn or the reader still open on it; its first argument here is 0 and
                        // the second the primanota id.
                        scadenzario = new scadenzario(ip_server).getScadenziarioDoc(0, id);

                    }
                    dr.Close();

                }
                catch (Exception ex)
                {
                    // Logged and rethrown; the finally block closes the connection.
                    Console.Error.WriteLine(ex.Message);
                    throw ex;
                }
                finally
                {
                    conn.Close();
                }

            }




        /// <summary>
        /// Returns movements of one ragionesociale with id_carscar=0, joined to anagrafica,
        /// causali, operatori and tabella_conti for display names, newest id_anno first. Each
        /// string filter is applied only when it is not empty; stato accepts "SALDATI" or "NON
        /// SALDATI", and any other value adds no condition.
        /// </summary>
        public DataTable dammi_primanota(string ragionesociale, string descrizione, string dal, string al, string conto, string codice_anagrafica,string tipodoc,string anno,string stato)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";
            
            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                // The IF expressions turn a NULL amount into 0 while keeping positive and negative
                // values, because NULL is neither >0 nor <0: importo_dare NULL gives 0, -3 gives
                // -3. conto shows the anagrafica's ragionesociale when one matches, otherwise the
                // tabella_conti description. The causali join is inner, so a row whose
                // tipo_movimento has no causale is dropped. data_rata is just data_pagamento and
                // idscadenzario is always 0 here.
                sql = @"select 0 as idscadenzario,data_pagamento as data_rata,anno,a.id,a.codice_anagrafica,descrizione_movimento,id_scadenzario,id_carscar,a.magazzino,id_anno,numerodoc,datadoc,tipo_movimento,data_movimento,
                    data_pagamento,concat(descrizione_movimento,' ',replace(note,'\r\n','')) as descrizione_movimento1,
                    replace(note,'\r\n','') as note,conto_pagamento,IF (importo_dare >0 or importo_dare <0,importo_dare,0) AS importo_dare,IF (importo_avere >0 or importo_avere <0,importo_avere,0) AS importo_avere,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip 
                    left join tabella_conti as e on a.conto_pagamento=e.id
                    where a.ragionesociale=@ragionesociale";


                // With an account filter the query becomes a UNION of non-PA rows and PA rows
                // wrapped in derived table c. The PA branch lists importo_avere before
                // importo_dare, and UNION takes its column names from the first branch, so a PA
                // row's avere amount appears under importo_dare and its dare under importo_avere;
                // the PA branch also returns NULL amounts unchanged. The trailing where 1=1 lets
                // every later clause start with and, whichever form the query has.
                if (conto!="")
                {
                    sql = @"select * from((" + sql + @" and tipo_movimento<>'PA') union (
                    select 0 as idscadenzario,data_pagamento as data_rata,anno,a.id,a.codice_anagrafica,descrizione_movimento,id_scadenzario,id_carscar,a.magazzino,id_anno,numerodoc,datadoc,tipo_movimento,data_movimento,
                    data_pagamento,concat(descrizione_movimento,' ',replace(note,'\r\n','')) as descrizione_movimento1,
                    replace(note,'\r\n','') as note,conto_pagamento,importo_avere,importo_dare,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip
                    left join tabella_conti as e on a.conto_pagamento=e.id
                    where a.ragionesociale=@ragionesociale";
                   
                    sql += " and tipo_movimento='PA')) as c where 1=1 ";
                }

                // The bound value is wrapped in % signs further down, so "abc" is sent as "%abc%"
                // and matches any description containing it.
                if (descrizione!="")
                {
                    sql = sql + " and descrizione_movimento like @descrizione";
                }

                // dal and al are bound as strings and compared with data_pagamento; a row whose
                // data_pagamento is NULL fails either comparison, so it drops out as soon as one
                // bound is given.
                if (dal!="")
                {
                    sql = sql + " and data_pagamento>=@dal";
                }
                
                if (al!="")
                {
                    sql = sql + " and data_pagamento<=@al";
                }

                // On the wrapped query this condition narrows the combined result of both UNION
                // branches at once.
                if (conto!="")
                {
                    sql = sql + " and conto_pagamento=@conto";
                }
                if(codice_anagrafica!="")
                {
                    sql = sql + " and codice_anagrafica=@codice_anagrafica";
                }

                // anno is compared with the string exactly as passed in.
                if(anno!="")
                {
                    sql = sql + " and anno=@anno";
                }

                // SALDATI keeps rows that have a data_pagamento, NON SALDATI only rows without
                // one; any other value, including empty, adds nothing.
                if (stato == "SALDATI")
                {
                    sql += " and ISNULL(data_pagamento)=false";
                }

                if (stato == "NON SALDATI")
                {
                    sql += " and ISNULL(data_pagamento)";
                }

                // A null tipodoc throws NullReferenceException here, which the catch logs; the
                // other filters treat null as non-empty, since null != "" is true.
                if (!tipodoc.Equals(""))
                {
                    sql = sql + " and tipo_movimento=@tipodoc";
                }
                // Appended after every optional filter and just before the ordering, so the
                // restriction to id_carscar=0 applies to both the bare and the wrapped query.
                sql += " and id_carscar=0 " + " order by id_anno desc";
                 // Each parameter is bound regardless of which clauses were appended above.
                 MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                    adapter.SelectCommand.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                    adapter.SelectCommand.Parameters.AddWithValue("@descrizione", "%" + descrizione + "%");
                    adapter.SelectCommand.Parameters.AddWithValue("@dal", dal);
                    adapter.SelectCommand.Parameters.AddWithValue("@al", al);
                    adapter.SelectCommand.Parameters.AddWithValue("@conto", conto);
                    adapter.SelectCommand.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                    adapter.SelectCommand.Parameters.AddWithValue("@anno", anno);
                    adapter.SelectCommand.Parameters.AddWithValue("@tipodoc", tipodoc);
                    // The table's Locale governs its own string comparisons in later Select or
                    // sort operations, independent of the thread culture.
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    adapter.Fill(dt);
                    adapter.Dispose();

                conn.Close();
            }
            catch (Exception ex)
            {
                // The error is only logged; the caller receives the table as it stands, which is
                // empty when the failure came before Fill.
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
               conn.Close();
            }

            return dt;

        }



        /// <summary>
        /// Same joins, UNION wrapping and filters as dammi_primanota; only the closing clause
        /// differs, keeping rows with id_carscar&gt;0 and conto_pagamento&gt;0 instead of
        /// id_carscar=0.
        /// </summary>
        public DataTable dammi_primanota_chiusuraautomatica_dadoc(string ragionesociale, string descrizione, string dal, string al, string conto, string codice_anagrafica, string tipodoc, string anno, string stato)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                sql = @"select 0 as idscadenzario,data_pagamento as data_rata,anno,a.id,a.codice_anagrafica,descrizione_movimento,id_scadenzario,id_carscar,a.magazzino,id_anno,numerodoc,datadoc,tipo_movimento,data_movimento,
                    data_pagamento,concat(descrizione_movimento,' ',replace(note,'\r\n','')) as descrizione_movimento1,
                    replace(note,'\r\n','') as note,conto_pagamento,IF (importo_dare >0 or importo_dare <0,importo_dare,0) AS importo_dare,IF (importo_avere >0 or importo_avere <0,importo_avere,0) AS importo_avere,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip 
                    left join tabella_conti as e on a.conto_pagamento=e.id
                    where a.ragionesociale=@ragionesociale";


                if (conto != "")
                {
                    // As in dammi_primanota, PA rows show their amounts swapped by column
                    // position, and the where 1=1 lets the later clauses append with and.
                    sql = @"select * from((" + sql + @" and tipo_movimento<>'PA') union (
                    select 0 as idscadenzario,data_pagamento as data_rata,anno,a.id,a.codice_anagrafica,descrizione_movimento,id_scadenzario,id_carscar,a.magazzino,id_anno,numerodoc,datadoc,tipo_movimento,data_movimento,
                    data_pagamento,concat(descrizione_movimento,' ',replace(note,'\r\n','')) as descrizione_movimento1,
                    replace(note,'\r\n','') as note,conto_pagamento,importo_avere,importo_dare,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip
                    left join tabella_conti as e on a.conto_pagamento=e.id
                    where a.ragionesociale=@ragionesociale";

                    sql += " and tipo_movimento='PA')) as c where 1=1 ";
                }

                if (descrizione != "")
                {
                    sql = sql + " and descrizione_movimento like @descrizione";
                }

                if (dal != "")
                {
                    sql = sql + " and data_pagamento>=@dal";
                }

                if (al != "")
                {
                    sql = sql + " and data_pagamento<=@al";
                }

                if (conto != "")
                {
                    sql = sql + " and conto_pagamento=@conto";
                }
                if (codice_anagrafica != "")
                {
                    sql = sql + " and codice_anagrafica=@codice_anagrafica";
                }

                if (anno != "")
                {
                    sql = sql + " and anno=@anno";
                }

                if (stato == "SALDATI")
                {
                    sql += " and ISNULL(data_pagamento)=false";
                }

                if (stato == "NON SALDATI")
                {
                    sql += " and ISNULL(data_pagamento)";
                }

                if (!tipodoc.Equals(""))
                {
                    sql = sql + " and tipo_movimento=@tipodoc";
                }
                // The single difference from dammi_primanota: rows must carry a positive
                // id_carscar and a positive conto_pagamento.
                sql += " and id_carscar>0 and conto_pagamento>0 " + " order by id_anno desc";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                adapter.SelectCommand.Parameters.AddWithValue("@descrizione", "%" + descrizione + "%");
                adapter.SelectCommand.Parameters.AddWithValue("@dal", dal);
                adapter.SelectCommand.Parameters.AddWithValue("@al", al);
                adapter.SelectCommand.Parameters.AddWithValue("@conto", conto);
                adapter.SelectCommand.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                adapter.SelectCommand.Parameters.AddWithValue("@anno", anno);
                adapter.SelectCommand.Parameters.AddWithValue("@tipodoc", tipodoc);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose();

                conn.Close();
            }
            catch (Exception ex)
            {
                // Logged only; the caller gets an empty or partly filled table.
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }

            return dt;

        }


        /// <summary>
        /// Lists open installments of document movements: each primanota row is joined to the
        /// scadenzario rows whose idDoc equals its id_carscar, and only installments with 0 &lt;
        /// residuo &lt;= importo_rata are kept. A movement yields one output row per such
        /// installment, with idscadenzario set to the scadenzario id and data_rata taken from the
        /// installment.
        /// </summary>
        public DataTable dammi_primanota_doc(string ragionesociale, string descrizione, string dal, string al, string conto, string codice_anagrafica, string tipodoc, string anno, string stato)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                // The amounts are replaced by the installment residuo on the opposite side:
                // importo_dare 100 with residuo 40 comes out as importo_avere 40 and importo_dare
                // 0, while a positive importo_avere puts residuo under importo_dare. A row with
                // neither amount positive shows 0 on both sides.
                sql = @"select scadenzario.id as idscadenzario,data_rata,anno,a.id,a.codice_anagrafica,descrizione_movimento,id_scadenzario,id_carscar,a.magazzino,id_anno,numerodoc,datadoc,tipo_movimento,data_movimento,
                    data_pagamento,concat(descrizione_movimento,' ',replace(note,'\r\n','')) as descrizione_movimento1,
                    replace(note,'\r\n','') as note,conto_pagamento,IF (importo_dare >0,residuo,0) as importo_avere,IF (importo_avere >0,residuo,0) as importo_dare,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip 
                    left join tabella_conti as e on a.conto_pagamento=e.id join scadenzario on a.id_carscar=scadenzario.idDoc where scadenzario.residuo<=scadenzario.importo_rata and scadenzario.residuo>0 and id_carscar>0
                   
                    and a.ragionesociale=@ragionesociale";

                if (conto != "")
                {
                    // In the PA branch the scadenzario join carries no residuo conditions and the
                    // stored amounts are listed avere then dare, so under the first branch's
                    // column names PA rows show their raw amounts swapped, for installments of any
                    // residuo.
                    sql = @"select * from((" + sql + @" and tipo_movimento<>'PA') union (
                    select scadenzario.id as idscadenzario,data_rata,anno,a.id,a.codice_anagrafica,descrizione_movimento,id_scadenzario,id_carscar,a.magazzino,id_anno,numerodoc,datadoc,tipo_movimento,data_movimento,
                    data_pagamento,concat(descrizione_movimento,' ',replace(note,'\r\n','')) as descrizione_movimento1,
                    replace(note,'\r\n','') as note,conto_pagamento,importo_avere,importo_dare,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip
                    left join tabella_conti as e on a.conto_pagamento=e.id join scadenzario on a.id_carscar=scadenzario.idDoc
                    where a.ragionesociale=@ragionesociale";
                   
                    sql += " and tipo_movimento='PA')) as c where 1=1 ";
                }

                if (descrizione != "")
                {
                    sql = sql + " and descrizione_movimento like @descrizione";
                }

                if (dal != "")
                {
                    sql = sql + " and data_pagamento>=@dal";
                }

                if (al != "")
                {
                    sql = sql + " and data_pagamento<=@al";
                }

                if (conto != "")
                {
                    sql = sql + " and conto_pagamento=@conto";
                }
                // After wrapping, c has a single codice_anagrafica column; on the bare join the
                // name must be qualified as a.codice_anagrafica because scadenzario also has a
                // codice_anagrafica column, as the query in caricaDareAvere shows.
                if (codice_anagrafica != "")
                {
                    sql = sql + (conto != "" ? " and codice_anagrafica=@codice_anagrafica" : " and a.codice_anagrafica=@codice_anagrafica");
                }

                if (!tipodoc.Equals(""))
                {
                    sql = sql + " and tipo_movimento=@tipodoc";
                }

                if (anno != "")
                {
                    sql = sql + " and anno=@anno";
                }

                if (stato == "SALDATI")
                {
                    sql += " and ISNULL(data_pagamento)=false";
                }

                if (stato == "NON SALDATI")
                {
                    sql += " and ISNULL(data_pagamento)";
                }
                // No id_carscar clause is added at the end; the first branch already requires
                // id_carscar>0 and both branches join through it.
                sql += " order by id_anno desc";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                adapter.SelectCommand.Parameters.AddWithValue("@descrizione", "%" + descrizione + "%");
                adapter.SelectCommand.Parameters.AddWithValue("@dal", dal);
                adapter.SelectCommand.Parameters.AddWithValue("@al", al);
                adapter.SelectCommand.Parameters.AddWithValue("@conto", conto);
                adapter.SelectCommand.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                adapter.SelectCommand.Parameters.AddWithValue("@anno", anno);
                adapter.SelectCommand.Parameters.AddWithValue("@tipodoc", tipodoc);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose(); 

                conn.Close();
            }
            catch (Exception ex)
            {
                // Logged only; the returned table is empty when the failure came before Fill.
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }

            return dt;

        }

        /// <summary>
        /// Like dammi_primanota_doc, but installments are found through scadenzario.isprimanota
        /// matching the primanota id instead of id_carscar, and residuo is shown on the same side
        /// as the original amount: importo_dare 100 with residuo 40 gives importo_dare 40 and
        /// importo_avere 0.
        /// </summary>
        public DataTable dammi_primanota_docPrimanota(string ragionesociale, string descrizione, string dal, string al, string conto, string codice_anagrafica, string tipodoc, string anno, string stato)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                // There is no id_carscar condition, so movements with or without a document appear
                // as long as an open installment points at their id.
                sql = @"select scadenzario.id as idscadenzario,data_rata,anno,a.id,a.codice_anagrafica,descrizione_movimento,id_scadenzario,id_carscar,a.magazzino,id_anno,numerodoc,datadoc,tipo_movimento,data_movimento,
                    data_pagamento,concat(descrizione_movimento,' ',replace(note,'\r\n','')) as descrizione_movimento1,
                    replace(note,'\r\n','') as note,conto_pagamento,IF (importo_dare >0,residuo,0) as importo_dare,IF (importo_avere >0,residuo,0) as importo_avere,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip 
                    left join tabella_conti as e on a.conto_pagamento=e.id join scadenzario on a.id=scadenzario.isprimanota where scadenzario.residuo<=scadenzario.importo_rata and scadenzario.residuo>0 and a.ragionesociale=@ragionesociale";

                if (conto != "")
                {
                    // The PA branch again has no residuo limits and lists importo_avere before
                    // importo_dare, so PA amounts appear swapped under the first branch's column
                    // names.
                    sql = @"select * from((" + sql + @" and tipo_movimento<>'PA') union (
                    select scadenzario.id as idscadenzario,data_rata,anno,a.id,a.codice_anagrafica,descrizione_movimento,id_scadenzario,id_carscar,a.magazzino,id_anno,numerodoc,datadoc,tipo_movimento,data_movimento,
                    data_pagamento,concat(descrizione_movimento,' ',replace(note,'\r\n','')) as descrizione_movimento1,
                    replace(note,'\r\n','') as note,conto_pagamento,importo_avere,importo_dare,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip
                    left join tabella_conti as e on a.conto_pagamento=e.id join scadenzario on a.id=scadenzario.isprimanota
                    where a.ragionesociale=@ragionesociale";
                  
                    sql += " and tipo_movimento='PA')) as c where 1=1 ";
                }

                if (descrizione != "")
                {
                    sql = sql + " and descrizione_movimento like @descrizione";
                }

                if (dal != "")
                {
                    sql = sql + " and data_pagamento>=@dal";
                }

                if (al != "")
                {
                    sql = sql + " and data_pagamento<=@al";
                }

                if (conto != "")
                {
                    sql = sql + " and conto_pagamento=@conto";
                }
                if (codice_anagrafica != "")
                {
                    // Same qualification rule as in dammi_primanota_doc: the bare join needs
                    // a.codice_anagrafica because scadenzario shares the column name.
                    sql = sql + (conto != "" ? " and codice_anagrafica=@codice_anagrafica" : " and a.codice_anagrafica=@codice_anagrafica");
                }

                if (anno != "")
                {
                    sql = sql + " and anno=@anno";
                }

                if (!tipodoc.Equals(""))
                {
                    sql = sql + " and tipo_movimento=@tipodoc";
                }

                if (stato == "SALDATI")
                {
                    sql += " and ISNULL(data_pagamento)=false";
                }

                if (stato == "NON SALDATI")
                {
                    sql += " and ISNULL(data_pagamento)";
                }
                sql += "  order by id_anno desc";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                adapter.SelectCommand.Parameters.AddWithValue("@descrizione", "%" + descrizione + "%");
                adapter.SelectCommand.Parameters.AddWithValue("@dal", dal);
                adapter.SelectCommand.Parameters.AddWithValue("@al", al);
                adapter.SelectCommand.Parameters.AddWithValue("@conto", conto);
                adapter.SelectCommand.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                adapter.SelectCommand.Parameters.AddWithValue("@anno", anno);
                adapter.SelectCommand.Parameters.AddWithValue("@tipodoc", tipodoc);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose(); 

                conn.Close();
            }
            catch (Exception ex)
            {
                // Logged only; the caller receives the table in whatever state it reached.
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }

            return dt;

        }


        /// <summary>
        /// Returns all primanota columns plus display names for rows of one ragionesociale with a
        /// positive iva_dare or iva_avere, optionally limited by data_movimento, newest id_anno
        /// first.
        /// </summary>
        public DataTable dammi_RiepilogoIva(string ragionesociale, string dal, string al)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                sql = @"select a.*,
                    IFNULL(b.ragionesociale,e.descrizione) as conto,e.descrizione,concat(d.Cognome,' ',d.nome) as nome_operatore,c.descrizione as desc_movimento from primanota as a 
                    left join anagrafica as b on a.codice_anagrafica=b.codice 
                    join tabella_causali_conti as c on a.tipo_movimento=c.codice 
                    left join operatori as d on a.operatore=d.IDdip 
                    left join tabella_conti as e on a.conto_pagamento=e.id where a.ragionesociale=@ragionesociale and (iva_dare>0 or iva_avere>0)";

                // dal and al are parsed by Convert.ToDateTime under the current culture and
                // written into the SQL as eight-digit yyyyMMdd text; an unparsable value throws
                // FormatException, which the catch logs, leaving the table empty.
                if(dal!="")
                {
                    sql = sql + " and data_movimento>='"+Convert.ToDateTime(dal).ToString("yyyyMMdd")+"'";
                }

                if (al != "")
                {
                    sql = sql + " and data_movimento<='" + Convert.ToDateTime(al).ToString("yyyyMMdd")+"'";
                }

                // With neither bound, the list is limited to the current year of the local clock
                // through the anno column; giving only one bound removes the year limit.
                if(dal.Equals("") && al.Equals(""))
                {
                    sql = sql + " and anno="+DateTime.Now.Year.ToString();
                }

                sql += " order by id_anno desc";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                // Only @ragionesociale is a parameter; the date bounds and the year are part of
                // the SQL text.
                adapter.SelectCommand.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose(); 

                conn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }

            return dt;

        }

        /// <summary>
        /// Renumbers id_anno from 1 upward for every row of one anno and ragionesociale, in
        /// data_movimento order, with one UPDATE per row: three rows get 1, 2 and 3 whatever
        /// numbers they held. Rows sharing a data_movimento are numbered in whatever order the
        /// server returns them. The returned table holds the rows as read before the updates, so
        /// its id_anno column shows the old numbers.
        /// </summary>
        public DataTable ricalcola_numerazione(string anno, string ragionesociale)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                // Each ragionesociale keeps its own sequence within a year; rows of other values
                // are not touched.
                sql = "select * from primanota where anno=@anno and ragionesociale=@ragionesociale order by data_movimento asc";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@anno", anno);
                adapter.SelectCommand.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose();

                // progressivo advances once per row, so the last row ends up numbered with the row
                // count.
                int progressivo = 1;
                foreach (DataRow row in dt.Rows)
                {
                    string id_primanota = Convert.ToString(row["id"]);
                    sql = "update primanota set id_anno=" + progressivo.ToString() +" where id="+id_primanota;

                    MySqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    progressivo++;
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                // An error ends the loop part way; rows already updated keep their new numbers and
                // the caller still receives the table.
                Console.Error.WriteLine(ex.Message);

            }
            finally
            {
                conn.Close();
            }

            return dt;

        }

        /// <summary>
        /// Same renumbering, run on the connection of transazione_principale; the connection is not
        /// closed here, so it stays available for the caller's remaining statements. Errors are
        /// logged and not rethrown, so the caller carries on after a failed renumbering.
        /// </summary>
        public DataTable ricalcola_numerazione(string anno, string ragionesociale, MySqlTransaction transazione_principale,MySqlTransaction transazione_magazzino)
        {
            MySqlConnection conn = null;
            conn = transazione_principale.Connection;
            // One command object serves every UPDATE; it carries no parameters, so changing
            // CommandText per row is enough.
            MySqlCommand t = conn.CreateCommand();

            DataTable dt = new DataTable();
            string sql = "";

            try
            {
          
                sql = "select * from primanota where anno=@anno and ragionesociale=@ragionesociale order by data_movimento asc";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@anno", anno);
                adapter.SelectCommand.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose();

                int progressivo = 1;
                foreach (DataRow row in dt.Rows)
                {
                    string id_primanota = Convert.ToString(row["id"]);
                    sql = "update primanota set id_anno=" + progressivo.ToString() + " where id=" + id_primanota;

                   
                    t.CommandText = sql;
                    t.ExecuteNonQuery();
                    progressivo++;
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);

            }
           

            return dt;

        }


        /// <summary>
        /// Inserts one primanota movement and returns its new id. importo and iva are placed on the
        /// dare or avere side, id_anno is stored as 0 and the closing ricalcola_numerazione assigns
        /// the real number. Depending on the inputs it also stores a schedule, inserts a matching
        /// "PA" payment movement and records the documents that the payment settles.
        /// </summary>
        public int inserisci_documento(string tipo_movimento, string data_movimento, string descrizione_movimento, string numero_documento, string data_pagamento, string id_scadenzario, string conto_pagamento, string operatore, string tipo_cliente, string codice_anagrafica, string partita_iva, double importo, double iva, string note, string ragionesociale, string id_pagamento, string id_carscar,DataTable scadenzario,string magazzino
            , string effetto_contabile, string datadocumento, DataTable elenco_doc = null)
        {
            // co is used only for the payment configuration lookup further down.
            configurazioni co = new configurazioni(ip_server, null, null);
            MySqlConnection conn = null;
            int idinserito=0;
            int a = 0;

            try
            {
                // Values longer than 8 characters are parsed and rewritten as yyyyMMdd; shorter
                // non-empty values pass through as given, so an 8-character yyyyMMdd string is
                // kept unchanged; an empty value becomes the text "null", which is later bound as
                // DBNull.
                string dt = "null";
                
                if (data_pagamento != "" && data_pagamento.Length > 8)
                {
                    dt = Convert.ToDateTime(data_pagamento).ToString("yyyyMMdd");
                }
                else 
                {
                    dt = data_pagamento; 
                    if (dt == "") dt = "null";
                }

                // datadocumento is treated differently: only values longer than 8 characters are
                // kept, so an empty or 8-character value is stored as NULL.
                string datad = "null";
                if (datadocumento != "" && datadocumento.Length > 8)
                {
                    datad = Convert.ToDateTime(datadocumento).ToString("yyyyMMdd");
                }

                double imp_dare = 0;
                double imp_avere = 0;
                double iv_dare = 0;
                double iv_avere = 0;

                // For "CLIENTE", effetto_contabile "-" puts the amounts in avere and anything else
                // in dare, and a "PA" movement always goes to avere. For any other non-empty
                // tipo_cliente, "+" gives dare, anything else avere, and "PA" always goes to dare.
                // With importo 100, iva 22, "CLIENTE", "+" and a non-PA movement, the row gets
                // importo_dare 100 and iva_dare 22 with both avere columns at 0.
                if (tipo_cliente != "")
                {
                    if (tipo_cliente == "CLIENTE")
                    {
                        if (effetto_contabile.Equals("-"))
                        {
                            imp_avere = importo;
                            iv_avere = iva;
                        }
                        else
                        {
                            imp_dare = importo;
                            iv_dare = iva;
                        }
                        if (tipo_movimento == "PA")
                        {
                            imp_dare = 0; iv_dare = 0;
                            imp_avere = importo;
                            iv_avere = iva;
                        }
                    }
                    else
                    {
                        if (effetto_contabile.Equals("+"))
                        {
                            imp_dare = importo;
                            iv_dare = iva;
                        }
                        else
                        {
                            imp_avere = importo;
                            iv_avere = iva;
                        }
                        if (tipo_movimento == "PA")
                        {
                            imp_avere = 0; iv_avere = 0;
                            imp_dare = importo;
                            iv_dare = iva;
                        }
                    }
                }
                else
                {
                    // With no tipo_cliente only effetto_contabile decides, and "PA" gets no fixed
                    // side.
                    if (effetto_contabile.Equals("-"))
                    {
                        imp_avere = importo;
                        iv_avere = iva;
                    }
                    else
                    {
                        imp_dare = importo;
                        iv_dare = iva;
                    }
                }

                    conn = new LanneVanConnection.Connessione().connect_master(ip_server);


                // The four amounts are written into the SQL as text with commas turned into dots,
                // so a culture that prints 12,5 still yields 12.5; every other value is a
                // parameter. The trailing select last_insert_id() makes ExecuteScalar return the
                // id generated for this row.
                string sql = "insert into primanota(id_anno,anno,tipo_movimento,data_movimento,descrizione_movimento,"+
                    "numerodoc,data_pagamento,id_scadenzario,conto_pagamento,operatore,codice_anagrafica,"+
                    "partita_iva,importo_dare,importo_avere,iva_dare,iva_avere,note,ragionesociale,id_pagamento,id_carscar,magazzino,datadoc)" +
                    " values('0',@anno,@tipo_movimento,@data_movimento,@descrizione_movimento,"+
                    "@numerodoc,@data_pagamento,@id_scadenzario,@conto_pagamento,@operatore,@codice_anagrafica,"+
                    "@partita_iva,'"+imp_dare.ToString().Replace(",",".")+"','"+imp_avere.ToString().Replace(",",".")+"','"+iv_dare.ToString().Replace(",",".")+"',"+
                    "'" + iv_avere.ToString().Replace(",", ".") + "',@note,@ragionesociale,"+
                    "@id_pagamento,@id_carscar,@magazzino,@datadoc); select last_insert_id()";

                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                // anno is the first four characters of data_movimento, so data_movimento must
                // start with the year, as in yyyyMMdd; a string shorter than four characters
                // throws here.
                cmd.Parameters.AddWithValue("@anno", data_movimento.Substring(0, 4));
                cmd.Parameters.AddWithValue("@tipo_movimento", tipo_movimento);
                cmd.Parameters.AddWithValue("@data_movimento", data_movimento);
                cmd.Parameters.AddWithValue("@descrizione_movimento", descrizione_movimento);
                cmd.Parameters.AddWithValue("@numerodoc", numero_documento);
                cmd.Parameters.AddWithValue("@data_pagamento", dt == "null" ? (object)DBNull.Value : dt);
                cmd.Parameters.AddWithValue("@id_scadenzario", id_scadenzario);
                cmd.Parameters.AddWithValue("@conto_pagamento", conto_pagamento);
                cmd.Parameters.AddWithValue("@operatore", operatore);
                cmd.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                cmd.Parameters.AddWithValue("@partita_iva", partita_iva);
                cmd.Parameters.AddWithValue("@note", note);
                cmd.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                cmd.Parameters.AddWithValue("@id_pagamento", id_pagamento);
                cmd.Parameters.AddWithValue("@id_carscar", id_carscar);
                cmd.Parameters.AddWithValue("@magazzino", magazzino);
                cmd.Parameters.AddWithValue("@datadoc", datad == "null" ? (object)DBNull.Value : datad);
                // idinserito keys the schedule, the payment update and the linked-document rows
                // below.
                idinserito = Convert.ToInt32(cmd.ExecuteScalar());

                // A schedule is stored only for movements without id_carscar and only when the
                // table has rows, under the new primanota id.
                if(scadenzario!=null && id_carscar=="") //AGGIUNTO ID_CARSCAR
                {
                    if(scadenzario.Rows.Count>0)   
                    {
                        scadenzario s = new scadenzario(ip_server);
                        s.inserisci_scadenziario_documento_(ragionesociale, partita_iva, codice_anagrafica, scadenzario, 0, idinserito);
                    }

                }

                //OGGIUNTO 26/08/2020 SE SELEZIONATO TIPO DEL FOGNOLO E' DI TIPOLOGIA CONTANTE DOBBIAMO INSERIRE IL PAGAMENTO IN MANIERA INDIPENDENTE IN MODO DA CHIUDERE LA RATA
                              if (id_carscar == "" && tipo_movimento!="PA") //AGGIUNTO ID_CARSCAR
                                      {
                            // Looks up the payment configuration whose codice equals id_pagamento.
                            // If its salda_documento is "1", a "PA" movement for the same importo
                            // and iva is inserted on the configured id_conto_predefinito account,
                            // and this row's data_pagamento is set to the same date. The nested
                            // call has tipo_movimento "PA", so it skips this block and the
                            // recursion stops after one level.
                            DataRow[] pag = co.carica_pagamenti().Select("codice='" + id_pagamento + "'");
                            DataRow pagamento = null;
                                     if (pag.Length != 0)
                                                   {
                                                   pagamento = pag[0];
                    
                                                      if (pagamento["salda_documento"].ToString() == "1")
                                                     {
                                                     // Both an empty date and the "null" text fall back
                                                     // to data_movimento, so the payment always gets a
                                                     // date.
                                                     if (dt == "" || dt=="null") dt = data_movimento;
                                                     // The nested call opens and closes its own
                                                     // connection and runs its own renumbering before the
                                                     // final one of this method.
                                                     inserisci_documento("PA", data_movimento, descrizione_movimento.Replace("'", "''"), "", dt, "", pagamento["id_conto_predefinito"].ToString(), operatore, tipo_cliente, codice_anagrafica, partita_iva, importo, iva, "", ragionesociale, id_pagamento, "", null, "", "", "", null);
                                                     sql = "update primanota set data_pagamento=@data_pagamento where id='" + idinserito.ToString() + "'";
                                                     cmd.CommandText = sql;
                                                     // Only @data_pagamento changes; the other insert
                                                     // parameters stay bound, but the UPDATE refers to
                                                     // none of them.
                                                     cmd.Parameters["@data_pagamento"].Value = dt;
                                                     cmd.ExecuteNonQuery();
                        }
                    }
                }

                //INSERISCO I DOCUMENTI LEGATI AL PAGAMENTO 
                if (elenco_doc != null)
                {
                    // Each settled document gets a row holding the absolute value of its importo,
                    // so -50.5 is stored as 50.5; elimina_documento later adds exactly these
                    // amounts back to scadenzario.residuo. Parameters are cleared first so only
                    // @id_documento is bound, and a DBNull ID becomes an empty string through
                    // ToString.
                    foreach(DataRow r in elenco_doc.Rows)
                    {

                        string id = r["ID"]?.ToString() ?? "";
                        decimal imp = Convert.ToDecimal(r["importo"]);
                        imp = Math.Abs(imp);
                        sql = "insert into primanota_documenti_pagamento(id_primanota,id_documento,importo) values('" + idinserito.ToString() + "',@id_documento,'" + imp.ToString().Replace(",", ".") + "')";
                        cmd.CommandText = sql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@id_documento", id);
                        cmd.ExecuteNonQuery();

                    }
                }


                // ricalcola_numerazione opens a connection of its own, so this one can be closed
                // first.
                conn.Close();

                ricalcola_numerazione(data_movimento.Substring(0, 4), ragionesociale);
                return idinserito;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                // Logged and rethrown, so the caller sees the failure.
                throw ex;
            }
           
        }

        /// <summary>
        /// Inserts a movement and then always a "PA" movement on the same conto_pagamento for the
        /// same importo and iva, returning the id of the first. Unlike inserisci_documento,
        /// data_pagamento is kept only when longer than 8 characters, it is forced to NULL when
        /// codice_anagrafica is empty, and with no tipo_cliente the amounts always go to dare
        /// whatever effetto_contabile says.
        /// </summary>
        public int inserisci_documentoConPagamento(string tipo_movimento, string data_movimento, string descrizione_movimento, string numero_documento, string data_pagamento, string id_scadenzario, string conto_pagamento, string operatore, string tipo_cliente, string codice_anagrafica, string partita_iva, double importo, double iva, string note, string ragionesociale, string id_pagamento, string id_carscar, DataTable scadenzario, string magazzino
            , string effetto_contabile, string datadocumento, DataTable elenco_doc)
        {
            configurazioni co = new configurazioni(ip_server, null, null);
            MySqlConnection conn = null;
            int idinserito = 0;
            int a = 0;

            try
            {
                string dt = "null";

                if (data_pagamento != "" && data_pagamento.Length > 8)
                {
                    dt = Convert.ToDateTime(data_pagamento).ToString("yyyyMMdd");
                }

                // Clearing dt here also clears the date handed to the "PA" movement below.
                if (codice_anagrafica == "")
                {
                    dt = "null";
                }

                string datad = "null";
                if (datadocumento != "" && datadocumento.Length > 8)
                {
                    datad = Convert.ToDateTime(datadocumento).ToString("yyyyMMdd");
                }
                if (codice_anagrafica == "")
                {
                    dt = "null";
                }

                double imp_dare = 0;
                double imp_avere = 0;
                double iv_dare = 0;
                double iv_avere = 0;

                // With a tipo_cliente, the sides follow the same rules as in inserisci_documento,
                // including the fixed side for "PA".
                if (tipo_cliente != "")
                {
                    if (tipo_cliente == "CLIENTE")
                    {
                        if (effetto_contabile.Equals("-"))
                        {
                            imp_avere = importo;
                            iv_avere = iva;
                        }
                        else
                        {
                            imp_dare = importo;
                            iv_dare = iva;
                        }
                        if (tipo_movimento == "PA")
                        {
                            imp_dare = 0; iv_dare = 0;
                            imp_avere = importo;
                            iv_avere = iva;
                        }
                    }
                    else
                    {
                        if (effetto_contabile.Equals("+"))
                        {
                            imp_dare = importo;
                            iv_dare = iva;
                        }
                        else
                        {
                            imp_avere = importo;
                            iv_avere = iva;
                        }
                        if (tipo_movimento == "PA")
                        {
                            imp_avere = 0; iv_avere = 0;
                            imp_dare = importo;
                            iv_dare = iva;
                        }
                    }
                }
                else
                {
                    imp_dare = importo;
                    iv_dare = iva;
                }

                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                string sql = "insert into primanota(id_anno,anno,tipo_movimento,data_movimento,descrizione_movimento," +
                   "numerodoc,data_pagamento,id_scadenzario,conto_pagamento,operatore,codice_anagrafica," +
                   "partita_iva,importo_dare,importo_avere,iva_dare,iva_avere,note,ragionesociale,id_pagamento,id_carscar,magazzino,datadoc)" +
                   " values('0',@anno,@tipo_movimento,@data_movimento,@descrizione_movimento," +
                   "@numerodoc,@data_pagamento,@id_scadenzario,@conto_pagamento,@operatore,@codice_anagrafica," +
                   "@partita_iva,'" + imp_dare.ToString().Replace(",", ".") + "','" + imp_avere.ToString().Replace(",", ".") + "','" + iv_dare.ToString().Replace(",", ".") + "'," +
                   "'" + iv_avere.ToString().Replace(",", ".") + "',@note,@ragionesociale," +
                   "@id_pagamento,@id_carscar,@magazzino,@datadoc); select last_insert_id()";

                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@anno", data_movimento.Substring(0, 4));
                cmd.Parameters.AddWithValue("@tipo_movimento", tipo_movimento);
                cmd.Parameters.AddWithValue("@data_movimento", data_movimento);
                cmd.Parameters.AddWithValue("@descrizione_movimento", descrizione_movimento);
                cmd.Parameters.AddWithValue("@numerodoc", numero_documento);
                cmd.Parameters.AddWithValue("@data_pagamento", dt == "null" ? (object)DBNull.Value : dt);
                cmd.Parameters.AddWithValue("@id_scadenzario", id_scadenzario);
                cmd.Parameters.AddWithValue("@conto_pagamento", conto_pagamento);
                cmd.Parameters.AddWithValue("@operatore", operatore);
                cmd.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                cmd.Parameters.AddWithValue("@partita_iva", partita_iva);
                cmd.Parameters.AddWithValue("@note", note);
                cmd.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                cmd.Parameters.AddWithValue("@id_pagamento", id_pagamento);
                cmd.Parameters.AddWithValue("@id_carscar", id_carscar);
                cmd.Parameters.AddWithValue("@magazzino", magazzino);
                cmd.Parameters.AddWithValue("@datadoc", datad == "null" ? (object)DBNull.Value : datad);
                // The new id keys the schedule and the linked-document rows and is the return
                // value.
                idinserito = Convert.ToInt32(cmd.ExecuteScalar());

                // A schedule is stored only for movements without id_carscar and with at least one
                // row.
                if (scadenzario != null && id_carscar == "") //AGGIUNTO ID_CARSCAR
                {
                    if (scadenzario.Rows.Count > 0)
                    {
                        scadenzario s = new scadenzario(ip_server);
                        s.inserisci_scadenziario_documento_(ragionesociale, partita_iva, codice_anagrafica, scadenzario, 0, idinserito);
                    }

                }


                // When no date was kept, dt arrives as the text "null"; inserisci_documento sees 4
                // characters, copies it unchanged and binds DBNull. The nested call has
                // tipo_movimento "PA" and no id_carscar, so it runs no automatic payment of its
                // own, and this method does not update the first row's data_pagamento afterwards.
                inserisci_documento("PA", data_movimento, descrizione_movimento.Replace("'", "''"), "", dt, "", conto_pagamento, operatore, tipo_cliente, codice_anagrafica, partita_iva, importo, iva, "", ragionesociale, id_pagamento, "", null, "", "", "", null);



                //INSERISCO I DOCUMENTI LEGATI AL PAGAMENTO 
                if (elenco_doc != null)
                {
                    // Same recording of settled documents as in inserisci_documento, storing
                    // absolute amounts.
                    foreach (DataRow r in elenco_doc.Rows)
                    {

                        string id = r["ID"]?.ToString() ?? "";
                        decimal imp = Convert.ToDecimal(r["importo"]);
                        imp = Math.Abs(imp);
                        sql = "insert into primanota_documenti_pagamento(id_primanota,id_documento,importo) values('" + idinserito.ToString() + "',@id_documento,'" + imp.ToString().Replace(",", ".") + "')";
                        cmd.CommandText = sql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@id_documento", id);
                        cmd.ExecuteNonQuery();

                    }
                }


                conn.Close();

                // Renumbers the year in the first four characters of data_movimento after the
                // connection is closed.
                ricalcola_numerazione(data_movimento.Substring(0, 4), ragionesociale);
                return idinserito;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
                                      }

        /// <summary>
        /// Checks for a movement with the given anno, tipo_movimento, codice_anagrafica and
        /// numerodoc. ExecuteScalar returns the first id, or null when nothing matches, and
        /// Convert.ToInt32(null) gives 0, so no match yields false. Any error is logged and also
        /// yields false.
        /// </summary>
        public bool esiste_documento(int anno,string tipomov,string codicefornitore,string numerodoc)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                sql = @"select id
                            from primanota
                            where anno=" + anno.ToString() + " and tipo_movimento=@tipomov and codice_anagrafica=@codicefornitore and numerodoc=@numerodoc";
                
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@tipomov", tipomov);
                cmd.Parameters.AddWithValue("@codicefornitore", codicefornitore);
                cmd.Parameters.AddWithValue("@numerodoc", numerodoc);

                int t = Convert.ToInt32(cmd.ExecuteScalar());
                cmd = null;

                conn.Close();

                if (t != 0) return true;
                return false;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }


        /// <summary>
        /// Replaces a movement by deleting it and inserting a fresh row, so the movement ends up
        /// with a new id, which is not returned. The delete targets id_primanota, or every row with
        /// the given id_carscar when id_primanota is 0. Amounts are split by the same rules as
        /// inserisci_documento.
        /// </summary>
        public void update_documento(int id_primanota,string tipo_movimento, string data_movimento, string descrizione_movimento, string numero_documento, string data_pagamento, string id_scadenzario, string conto_pagamento, string operatore, string tipo_cliente, string codice_anagrafica, string partita_iva, double importo, double iva, string note, string ragionesociale, string id_pagamento, string id_carscar,DataTable scadenzario,string magazzino
            , string datadoc, string effetto_contabile)
        {
            MySqlConnection conn = null;
            int idinserito=0;
            try
            {
                double imp_dare = 0;
                double imp_avere = 0;
                double iv_dare = 0;
                double iv_avere = 0;

                if (tipo_cliente != "")
                {
                    if (tipo_cliente == "CLIENTE")
                    {
                        if(effetto_contabile.Equals("-")) 
                        {
                            imp_avere = importo;
                            iv_avere = iva;
                        }
                        else
                        {
                          imp_dare = importo;
                          iv_dare = iva;
                        }
                        if (tipo_movimento == "PA")
                        {imp_dare = 0; iv_dare = 0;
                        imp_avere = importo;
                        iv_avere = iva; }
                    }
                    else
                    {
                        if(effetto_contabile.Equals("+")) 
                        {
                            imp_dare = importo;
                            iv_dare = iva;
                        }
                        else
                        {
                        imp_avere = importo;
                        iv_avere = iva;
                        }
                        if (tipo_movimento == "PA")
                        {imp_avere = 0; iv_avere = 0;
                        imp_dare = importo;
                        iv_dare = iva; }
                    }
                }
                else
                {
                    if(effetto_contabile.Equals("-")) 
                    {
                        imp_avere = importo;
                        iv_avere = iva;
                    }
                    else
                    {
                      imp_dare = importo;
                      iv_dare = iva;
                    }
                }

                // Longer values are rewritten as yyyyMMdd and shorter non-empty ones kept as
                // given; an empty value becomes the text "null" and is bound as DBNull.
                string dt = "null";
                if (data_pagamento != "")
                {
                    if (data_pagamento.Length > 8)
                      {  dt=Convert.ToDateTime(data_pagamento).ToString("yyyyMMdd");}
                    else dt = data_pagamento;
                }


                // Unlike inserisci_documento, a short non-empty datadoc is kept here as given, the
                // same way data_pagamento is.
                string datad = "null";
                if (datadoc != "")
                {
                    if (datadoc.Length > 8)
                    { datad = Convert.ToDateTime(datadoc).ToString("yyyyMMdd"); }
                    else datad = datadoc;
                }

                // Normalizing data_movimento to yyyyMMdd lets the Substring(0, 4) calls below take
                // the year from it.
                if (data_movimento.Length > 8)
                {
                 data_movimento = Convert.ToDateTime(data_movimento).ToString("yyyyMMdd");
                }

                conn = new LanneVanConnection.Connessione().connect_master(ip_server);


                string sql = "delete from primanota where ";
                // id_primanota 0 switches to deleting by id_carscar, which removes every row
                // carrying that document id.
                if(id_primanota!=0)
                {
                    sql= sql+" id='" +id_primanota.ToString()+"'";
                }
                else
                {
                    sql=sql+" id_carscar=@id_carscar";
                }
                
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                // @id_carscar is bound even when the delete uses the id; the same command is
                // reused by the insert, whose id_carscar=@id_carscar relies on this binding still
                // being in place.
                cmd.Parameters.AddWithValue("@id_carscar", id_carscar);
                int idinserito1 = cmd.ExecuteNonQuery();



                 // No id_anno is set by this insert; ricalcola_numerazione at the end numbers the
                 // new row together with the rest of its year.
                 sql = "insert into primanota set datadoc=@datadoc,magazzino=@magazzino,anno=@anno,tipo_movimento=@tipo_movimento,data_movimento=@data_movimento" +
                    ",descrizione_movimento=@descrizione_movimento,numerodoc=@numerodoc" +
                    ",data_pagamento=@data_pagamento,id_scadenzario=@id_scadenzario" +
                    ",conto_pagamento=@conto_pagamento" +
                    ",operatore=@operatore,codice_anagrafica=@codice_anagrafica" +
                    ",partita_iva=@partita_iva,importo_dare='" + imp_dare.ToString().Replace(",", ".") +
                    "',importo_avere='" + imp_avere.ToString().Replace(",", ".") + "',iva_dare='" + iv_dare.ToString().Replace(",", ".") +
                    "',iva_avere='" + iv_avere.ToString().Replace(",", ".") + "',note=@note" +
                    ",ragionesociale=@ragionesociale,id_pagamento=@id_pagamento,id_carscar=@id_carscar; select last_insert_id()";

                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("@datadoc", datad == "null" ? (object)DBNull.Value : datad);
                    cmd.Parameters.AddWithValue("@magazzino", magazzino);
                    cmd.Parameters.AddWithValue("@anno", data_movimento.Substring(0, 4));
                    cmd.Parameters.AddWithValue("@tipo_movimento", tipo_movimento);
                    cmd.Parameters.AddWithValue("@data_movimento", data_movimento);
                    cmd.Parameters.AddWithValue("@descrizione_movimento", descrizione_movimento);
                    cmd.Parameters.AddWithValue("@numerodoc", numero_documento);
                    cmd.Parameters.AddWithValue("@data_pagamento", dt == "null" ? (object)DBNull.Value : dt);
                    cmd.Parameters.AddWithValue("@id_scadenzario", id_scadenzario);
                    cmd.Parameters.AddWithValue("@conto_pagamento", conto_pagamento);
                    cmd.Parameters.AddWithValue("@operatore", operatore);
                    cmd.Parameters.AddWithValue("@codice_anagrafica", codice_anagrafica);
                    cmd.Parameters.AddWithValue("@partita_iva", partita_iva);
                    cmd.Parameters.AddWithValue("@note", note);
                    cmd.Parameters.AddWithValue("@ragionesociale", ragionesociale);
                    cmd.Parameters.AddWithValue("@id_pagamento", id_pagamento);
                    // The new row's id, used to store the schedule below.
                    idinserito = Convert.ToInt32(cmd.ExecuteScalar());




                // elimina_scadenziario_documento_ is called with the old id and
                // inserisci_scadenziario_documento_ with the new one, the latter only when the
                // table has rows; this happens only for movements without id_carscar.
                if (scadenzario!=null && id_carscar=="") //AGGIUNTO ID_CARSCAR
                {
                    scadenzario s = new scadenzario(ip_server);
                    s.elimina_scadenziario_documento_(id_primanota);

                    if (scadenzario.Rows.Count > 0)
                    {
                        s.inserisci_scadenziario_documento_(ragionesociale, partita_iva, codice_anagrafica, scadenzario, 0, idinserito);
                    }

                }
                conn.Close();
                // Only the year of the new data_movimento is renumbered.
                ricalcola_numerazione(data_movimento.Substring(0, 4), ragionesociale);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// Archives a movement, deletes it, adds its amounts back to schedule residuals and
        /// renumbers the year of data_movimento.
        /// </summary>
        public void elimina_documento(string id_primanota,int idscadenzario,double importo,string data_movimento,string ragionesociale,string operatore)
        {
            MySqlConnection conn = null;
            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);

                // The archive copy has to come first because it selects from primanota; it appends
                // a yyyyMMddHHmmss timestamp, written into the SQL as a number, and the operator
                // after all primanota columns, so primanota_cancellazioni must have those two
                // extra trailing columns.
                string sql = "insert into primanota_cancellazioni select *," + DateTime.Now.ToString("yyyyMMddHHmmss") + ",@operatore from primanota where id=@id_primanota";
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@operatore", operatore);
                cmd.Parameters.AddWithValue("@id_primanota", id_primanota);
                cmd.ExecuteNonQuery();

                sql = "delete from primanota where id=@id_primanota";
                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@id_primanota", id_primanota);
                cmd.ExecuteNonQuery();



                // A positive idscadenzario gets importo added back to its residuo: residuo 10 with
                // importo 30 becomes 40. Zero or a negative value skips this step.
                if (idscadenzario > 0)
                {
                    sql = "update scadenzario set residuo=residuo+" + importo.ToString().Replace(",",".") + " where id='" + idscadenzario.ToString() + "'";
                    MySqlCommand cmd1 = conn.CreateCommand();
                    cmd1.CommandText = sql;
                    cmd1.ExecuteNonQuery();
                }


                // Runs before the link rows are deleted because it reads them: each scadenzario
                // row named by id_documento gets its stored importo added back. It reuses the
                // delete's command, so @id_primanota is still bound.
                sql = "update scadenzario as s join (select * from primanota_documenti_pagamento where id_primanota=@id_primanota) as p on s.id=p.id_documento set residuo=residuo+p.importo";
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();


                sql = "delete from primanota_documenti_pagamento where id_primanota=@id_primanota";
                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@id_primanota", id_primanota);
                cmd.ExecuteNonQuery();

                conn.Close();
                // data_movimento must start with the year; that year is the one renumbered.
                ricalcola_numerazione(data_movimento.Substring(0, 4), ragionesociale);
            }
            catch (Exception ex)
            {
                // Logged and rethrown; statements that already ran before the error are not undone
                // here.
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// Archives and deletes every primanota row whose id_carscar equals iddocumento, on the
        /// connection of transazione_principale, then renumbers through the transaction overload.
        /// The connection is left open for the caller, and no scadenzario residuo is changed here.
        /// </summary>
        public void elimina_documento_dadoc(string id_primanota, long iddocumento, double importo, string data_movimento, string ragionesociale, MySqlTransaction transazione_principale, MySqlTransaction transazione_magazzino, string operatore)
        {
            MySqlConnection conn = null;
            conn = transazione_principale.Connection;
            MySqlCommand cmd = conn.CreateCommand();
            try
            {
                // The archive copy is taken before the delete because it selects the same rows
                // from primanota.
                string sql = "insert into primanota_cancellazioni select *," + DateTime.Now.ToString("yyyyMMddHHmmss") + ",@operatore from primanota where id_carscar='" + iddocumento.ToString() + "'";
               
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@operatore", operatore);
                cmd.ExecuteNonQuery();


                sql = "delete from primanota where id_carscar='" + iddocumento.ToString() + "'";
                
                // The same command runs the delete; @operatore stays bound, but the delete does
                // not refer to it.
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();


                // Errors inside this renumbering are logged by the overload and do not reach the
                // catch below.
                ricalcola_numerazione(data_movimento.Substring(0, 4), ragionesociale, transazione_principale, transazione_magazzino);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }

        }


        /// <summary>
        /// Returns every row of tabella_conti, or an empty table after a logged error.
        /// </summary>
        public DataTable dammi_conti()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                sql = "select * from tabella_conti";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose(); 

                conn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns every causale ordered by descrizione, or an empty table after a logged error.
        /// </summary>
        public DataTable dammi_causali()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                sql = "select * from tabella_causali_conti order by descrizione asc";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose(); 

                conn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns each distinct anno found in primanota, newest first, across all ragionesociale
        /// values.
        /// </summary>
        public DataTable dammi_anni()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();

            string sql = "";

            try
            {
                conn = new LanneVanConnection.Connessione().connect_master(ip_server);
                sql = "select DISTINCT(anno) from primanota order by anno desc";
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                adapter.Fill(dt);
                adapter.Dispose(); 

                conn.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }
    }
} //fine namespace
