/*
 * Builds MySQL INSERT and UPDATE statement text by joining strings from lists of Statement
 * objects, each holding a column name, its value as text and a .NET type that picks how the value
 * is written as a SQL literal. crea_update and crea_insert turn one list into a single statement.
 * crea_insert_datatable turns each DataTable row into a list, optionally filling the table from a
 * query first, and hands every list to crea_insert_multiplo, which packs the rows into multi-row
 * INSERT strings. crea_query_negozi writes one column of a DataTable as a parenthesized list. The
 * only SQL run here is the fill query.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlraLix
{
    public class Statement
    {
        /// <summary>
        /// Value as text; crea_update and crea_insert treat the literal text "null" as SQL NULL for
        /// strings, while crea_insert_multiplo treats a C# null as SQL NULL.
        /// </summary>
        public string valore = "";
        public string campo = "";
        /// <summary>
        /// Compared with typeof(...) in each builder to choose quoting and conversion of valore.
        /// </summary>
        public Type tipo = null;

        public Statement(string valore_,string campo_,Type tipo_)
        {
            campo = campo_;
            valore = valore_;
            tipo = tipo_;
        }
        public Statement()
        {

        }

        /// <summary>
        /// Returns "UPDATE tabella SET a=...,b=..." with no WHERE clause. For example, the pairs
        /// (nome, O'Neil, string) and (qta, 3, int) give UPDATE t SET nome='O''Neil',qta=3.
        /// </summary>
        public string crea_update(string tabella,List<Statement> elenco_statement)
        {
            string comando_di_risposta = "";

            string statement = "UPDATE "+tabella+" SET ";
            
            foreach (Statement listelem in elenco_statement)
            {
                // Reset on every element so it carries only the current value, which is appended
                // to statement at the end of the iteration.
                comando_di_risposta = "";
               
                statement = statement +listelem.campo+"=";
                
                if (listelem.tipo == typeof(string)) 
                {
                  
                    // valore must be non-null here, since Equals is called on it.
                    if(listelem.valore.Equals("null"))
                    {
                        comando_di_risposta = comando_di_risposta + "null,";
                    }
                    else
                    {
                        
                        // Single quotes are doubled first, then backslashes are doubled, so a'b\c
                        // becomes 'a''b\\c'.
                        comando_di_risposta = comando_di_risposta + "'" + listelem.valore.Replace("'", "''").Replace("\\", "\\\\") + "',";
                    }
                }
                else
                  if (listelem.tipo == typeof(decimal))
                {
                    string valore_finale = "";
                    if (listelem.valore.Equals(""))
                        valore_finale="0";
                    else
                        valore_finale= listelem.valore;

                    // Parsing and printing both use the current culture; swapping the comma for a
                    // dot then gives the SQL decimal point, so "3,5" under a comma-decimal culture
                    // is written as 3.5.
                    valore_finale = Convert.ToDecimal(valore_finale).ToString();
                    valore_finale = valore_finale.Replace(",", ".");
                        comando_di_risposta = comando_di_risposta + valore_finale + ",";
                }
                else
                  if (listelem.tipo == typeof(bool))
                {
                    // Convert.ToBoolean accepts only "True" or "False" (any case) and throws
                    // FormatException otherwise; the result is written back into the element, so
                    // the caller's list holds "1" or "0" afterwards.
                    if (Convert.ToBoolean(listelem.valore))
                        listelem.valore="1";
                    else
                        listelem.valore = "0";

                        comando_di_risposta = comando_di_risposta + listelem.valore +",";
                }
                else
                  if (listelem.tipo == typeof(int))
                {
                    // An empty value becomes 0 and is stored back in the element; any other text
                    // is written unquoted as it is.
                    if (listelem.valore.Equals(""))
                        listelem.valore = "0";
                   
                    comando_di_risposta = comando_di_risposta + listelem.valore+",";
                }
                else
                   if (listelem.tipo == typeof(DateTime))
                {
                    // Empty becomes NULL, "now()" passes through as the SQL function, and any
                    // other text is parsed and written as 'yyyyMMdd', dropping the time part; the
                    // result replaces valore in the caller's element.
                    if (listelem.valore.Equals(""))
                        listelem.valore = "null";
                    else
                       if (!listelem.valore.Equals("now()"))
                        listelem.valore = "'" + Convert.ToDateTime(listelem.valore).ToString("yyyyMMdd") + "'";

                        comando_di_risposta = comando_di_risposta + listelem.valore + ",";
                }
                statement = statement + comando_di_risposta;
            }
            // Cuts at the last comma to drop the one after the final value. An empty list leaves
            // no comma, so LastIndexOf returns -1 and Substring throws.
            statement = statement.Substring(0, statement.LastIndexOf(","))?? "";
            return statement;
        }

        /// <summary>
        /// Builds the column list and the VALUES list side by side and joins them, e.g. INSERT INTO
        /// t(`a`,`b`) VALUES ('x',1). Unlike crea_update, it leaves each element's valore
        /// unchanged.
        /// </summary>
        public string crea_insert(string tabella,List<Statement> elenco_statement)
        {
            string statement = "INSERT INTO "+tabella+"(";
            string valuess = " VALUES (";
            foreach (Statement listelem in elenco_statement)
            {
                // Column names are wrapped in backticks here, so callers pass bare names.
                statement = statement +"`"+ listelem.campo +"`,";
                if (listelem.tipo == typeof(string))
                {
                    if (listelem.valore.Equals("null"))
                    {
                        valuess = valuess + "null,";
                    }
                    else
                    {
                        valuess = valuess + "'" + listelem.valore.Replace("'", "''").Replace("\\", "\\\\") + "',";
                    }
                }
                else
                  if (listelem.tipo == typeof(decimal))
                {
                    string valore_finale = "";
                    if (listelem.valore.Equals(""))
                        valore_finale = "0";
                    else
                        valore_finale = listelem.valore;

                    valore_finale = Convert.ToDecimal(valore_finale).ToString();
                    valore_finale = valore_finale.Replace(",", ".");
                    valuess = valuess + valore_finale + ",";
                }
                else
                  if (listelem.tipo == typeof(bool))
                {
                    string valore_finale = "";
                    if (Convert.ToBoolean(listelem.valore))
                    valore_finale = "1";
                    else
                        valore_finale = "0";
                    valuess = valuess + valore_finale + ",";
                }
                else
                  if (listelem.tipo == typeof(int))
                {
                    string valore_finale = "";
                    if (listelem.valore.Equals(""))
                    valore_finale = "0";
                    else
                        valore_finale = listelem.valore;

                      
                    valuess = valuess + valore_finale + ",";
                }
                else
                    if (listelem.tipo == typeof(DateTime))
                {
                    string valore_finale = "";
                    // Besides empty text, "00/00/0000" is also written as NULL; "now()" is kept as
                    // the function call.
                    if (listelem.valore.Equals(""))
                        valore_finale = "null";
                    else if (listelem.valore.Equals("00/00/0000"))
                      valore_finale = "null";
                    else
                       if (!listelem.valore.Equals("now()"))
                        valore_finale = "'" + Convert.ToDateTime(listelem.valore).ToString("yyyyMMdd") + "'";
                    else
                        valore_finale = listelem.valore;

                    valuess = valuess + valore_finale + ",";
                }
                
            }
            // Both lists lose their trailing comma and get a closing parenthesis; an empty list
            // throws here for the same reason as in crea_update.
            statement = statement.Substring(0, statement.LastIndexOf(","))+")";
            valuess = valuess.Substring(0, valuess.LastIndexOf(","))+")";
            statement = statement + " " + valuess;
            return statement;
        }

        /// <summary>
        /// MySqlDataAdapter.Fill runs the query and loads the rows. A result with no rows gives an
        /// empty list, with no call to the overload below.
        /// </summary>
        public List<string> crea_insert_datatable(MySqlConnection connessione,string query,string nometabella)
        {
            DataTable dt = new DataTable();
            MySqlDataAdapter dtm = new MySqlDataAdapter(query, connessione);
            dtm.Fill(dt);

            if(dt.Rows.Count > 0)
            {
                return crea_insert_datatable(dt, nometabella);
            }
            else
            return new List<string>();
        }

        /// <summary>
        /// Each row becomes a list of Statements in column order, all passed in one call to
        /// crea_insert_multiplo.
        /// </summary>
        public List<string> crea_insert_datatable(DataTable dt, string nometabella)
        {
            List<List<Statement>> list_elementi_tutti = new List<List<Statement>>();
            List<string> system_table_res = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                List<Statement> list_elementi = new List<Statement>();

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string col_name = dt.Columns[i].ColumnName;

                    // Backticks are added here because crea_insert_multiplo writes campo as given.
                    col_name = "`" + col_name + "`";

                    // DBNull becomes a C# null, which crea_insert_multiplo writes as NULL; other
                    // values use ToString in the current culture, which the later Convert calls
                    // parse back under that same culture. The column's DataType becomes tipo.
                    list_elementi.Add(new Statement(dr[dt.Columns[i].ColumnName] is DBNull ? null : dr[dt.Columns[i].ColumnName].ToString(), col_name, dt.Columns[i].DataType));
                }
                list_elementi_tutti.Add(list_elementi);

            }//fine foreach

            system_table_res = new List<string>();
            // A new instance is enough because crea_insert_multiplo reads none of the instance
            // fields.
            system_table_res = new Statement().crea_insert_multiplo(nometabella, list_elementi_tutti);
            return system_table_res;
        }

        /// <summary>
        /// i_tot counts rows from 1. Row 1 opens a full INSERT, and later rows append only their
        /// value tuple. At every multiple of 200 the text built so far is stored and that row opens
        /// a new INSERT. So 450 rows give three statements of 199, 200 and 51 rows. Each statement
        /// takes its column list from its first row, so all rows must share the same columns in the
        /// same order.
        /// </summary>
        public List<string> crea_insert_multiplo(string tabella, List<List<Statement>> lista_statement)
        {
            int i_tot = 0;
            List<string> queries_multiple_insert = new List<string>();
            string contenuto_insert = "";

            foreach (List<Statement> elenco_statement in lista_statement)
            {
                i_tot++;

                string statement1 = "INSERT INTO " + tabella + "(";
                string valuess = " VALUES (";

                foreach (Statement listelem in elenco_statement)
                {
                    statement1 = statement1 + listelem.campo  +",";

                    // A null is handled before the type checks, so the branches below can call
                    // Equals on valore.
                    if (listelem.valore == null)
                        valuess = valuess + "null,";
                    else if (listelem.tipo == typeof(string))
                    {
                        valuess = valuess + "'" + listelem.valore.Replace("'", "''").Replace("\\", "\\\\") + "',";

                    }
                    else if (listelem.tipo == typeof(decimal) || listelem.tipo == typeof(float) || listelem.tipo == typeof(double))
                    {
                        string valore_finale = "";
                        if (listelem.valore.Equals(""))
                            valore_finale = "0";
                        else
                            valore_finale = listelem.valore;

                        valore_finale = Convert.ToDecimal(valore_finale).ToString();
                        valore_finale = valore_finale.Replace(",", ".");
                        valuess = valuess + valore_finale + ",";
                    }
                    else if (listelem.tipo == typeof(bool))
                    {
                        string valore_finale = "";
                        if (Convert.ToBoolean(listelem.valore))
                            valore_finale = "1";
                        else
                            valore_finale = "0";


                        valuess = valuess + valore_finale + ",";
                    }
                    else if (listelem.tipo == typeof(long) || listelem.tipo == typeof(Int64) || listelem.tipo == typeof(int) || listelem.tipo == typeof(short) || listelem.tipo == typeof(sbyte) || listelem.tipo == typeof(byte) || listelem.tipo == typeof(ushort) || listelem.tipo == typeof(uint) || listelem.tipo == typeof(ulong))
                    {
                        string valore_finale = "";
                        if (listelem.valore.Equals(""))
                            valore_finale = "0";
                        else
                            valore_finale = "'"+listelem.valore+"'";

                        valuess = valuess + valore_finale + ",";
                    }
                    else if (listelem.tipo == typeof(DateTime))
                    {
                        

                        string valore_finale = "";
                        if (listelem.valore.Equals(""))
                            valore_finale = "null";
                        else
                       if (listelem.valore.Equals("00/00/0000"))
                            valore_finale = "null";
                        else
                           if (!listelem.valore.Equals("now()"))
                            valore_finale = "'" + Convert.ToDateTime(listelem.valore).ToString("yyyyMMddHHmmss") + "'";
                        else
                            valore_finale = listelem.valore;

                      

                        valuess = valuess + valore_finale + ",";
                    }
                    else if (listelem.tipo == typeof(MySql.Data.Types.MySqlDateTime))
                    {
                        string valore_finale = "";
                        if (listelem.valore.Equals(""))
                            valore_finale = "null";
                        else
                       if (listelem.valore.Equals("00/00/0000"))
                            valore_finale = "null";
                        else
                           if (!listelem.valore.Equals("now()"))
                            valore_finale = "'" + Convert.ToDateTime(listelem.valore).ToString("yyyyMMddHHmmss") + "'";
                        else
                            valore_finale = listelem.valore;



                        valuess = valuess + valore_finale + ",";
                    }
                }
                statement1 = statement1.Substring(0, statement1.LastIndexOf(","))+")";
                valuess = valuess.Substring(0, valuess.LastIndexOf(","))+")";
                    if (i_tot == 1 || i_tot % 200 == 0)
                    {
                        // When i_tot is above 1, a block of rows is complete, so it is stored
                        // before the new INSERT starts.
                        if (i_tot > 1)
                        {
                            queries_multiple_insert.Add(contenuto_insert);
                            contenuto_insert = "";
                        }
                        contenuto_insert = statement1 + " " + valuess;
                    }
                    else
                    {
                        // Removing "VALUES" leaves only the parenthesized tuple, which is joined
                        // to the running statement after a comma.
                        contenuto_insert = contenuto_insert +"," + valuess.Replace("VALUES","");
                    }
                // The last row stores whatever block is still open. An empty outer list never
                // enters the loop and returns an empty list.
                if (i_tot == lista_statement.Count)
                    if (!contenuto_insert.Equals(""))
                        queries_multiple_insert.Add(contenuto_insert);
            }// fine foreach

            return queries_multiple_insert;
        }

        /// <summary>
        /// With nomenegozio true, the nomecentro values are written quoted and escaped; otherwise
        /// the numcodice values are written unquoted, so rows 4 and 7 give "(4,7)".
        /// </summary>
        public string crea_query_negozi(DataTable elenco_negozi, bool nomenegozio)
        {
            string elenco_negozi_id = "(";
            foreach (DataRow dr in elenco_negozi.Rows)
            {
                if(nomenegozio)
                elenco_negozi_id = elenco_negozi_id + "'" + dr["nomecentro"]?.ToString().Replace("'", "''").Replace("\\", "\\\\") + "',";
                else
                    elenco_negozi_id = elenco_negozi_id + dr["numcodice"]?.ToString() + ",";
            }
            // Drops the final character, normally the trailing comma; with no rows it drops the
            // "(" itself and returns ")".
            elenco_negozi_id = elenco_negozi_id.Substring(0, elenco_negozi_id.Length - 1) + ")";
            return elenco_negozi_id;
        }
    }

}
