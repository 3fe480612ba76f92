/*
 * Stores and looks up links between fidelity card codes and contacts in liste_fidelity_contatti,
 * and reads the contact lists a contact belongs to. Write methods open their own connection and
 * transaction through Connessione.connect_shop, using the constructor's address and database. Each
 * write runs on the local table and on its npuntocassa copy, at once when installazione_locale is
 * true, or by queueing the copy for db_utility_pdv.insert_sql before commit. Read methods bind
 * their filters as parameters and return a DataTable with invariant locale. On failure they return
 * an empty or partial table instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using LanneVanConnection;

namespace AlraLix.zalrovia_pdv
{
    public class fidelity
    {
        private String ip = "";
        private String nomedb = "";

        //dichiarazioni
        public long id = 0;
        public String fidelityCard = "";
        /// <summary>
        /// Contact id and contact center are kept as text, default "0", and sent to Statement typed
        /// Int32. The delete method compares them as quoted strings instead.
        /// </summary>
        public String id_contatto = "0";
        public String idcentro_contatto = "0";
        public String data_operazione = "";
        /// <summary>
        /// The center doing the operation, stored as text and sent typed Int32, next to the
        /// warehouse and operator.
        /// </summary>
        public String idcentro = "0";
        public String magazzino = "";
        public String operatore = "";

        public fidelity(String ip, String nomedb)
        {
            this.ip = ip;
            this.nomedb = nomedb;
        }

        /// <summary>
        /// Inserts one link per entry of Listafid in a single transaction and writes each generated
        /// key back into that entry's id. If any insert fails, everything rolls back, but entries
        /// handled earlier keep the ids they were given. An empty list commits with nothing
        /// inserted.
        /// </summary>
        public void salva_associazione_elencofidelity_clienteProfessi(Boolean installazione_locale, List<fidelity> Listafid)
        {

            List<String> tmp_sql = new List<String>();
           

            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            MySqlTransaction trans = conn.BeginTransaction();

            MySqlCommand cmd = conn.CreateCommand();
            cmd.Transaction = trans;
           
            try
            {
                String sql = "";
                foreach (fidelity tmp_fid in Listafid)
                {
                    List<Statement> parametri = new List<Statement>();
                    parametri.Add(new Statement(tmp_fid.idcentro_contatto ?? "", "idcentro_contatto", typeof(Int32)));
                    parametri.Add(new Statement(tmp_fid.id_contatto ?? "", "idcontatto", typeof(Int32)));
                    parametri.Add(new Statement(tmp_fid.fidelityCard ?? "", "fidelity", typeof(String)));
                    parametri.Add(new Statement(tmp_fid.idcentro ?? "", "idcentro", typeof(Int32)));
                    parametri.Add(new Statement(tmp_fid.magazzino ?? "", "magazzino", typeof(String)));
                    parametri.Add(new Statement(tmp_fid.operatore ?? "", "operatore", typeof(String)));
                    parametri.Add(new Statement("now()", "data_operazione", typeof(DateTime)));
                    // The insert and last_insert_id() share one batch, so ExecuteScalar yields
                    // this row's key.
                    sql = new Statement().crea_insert("liste_fidelity_contatti", parametri);
                    sql += ";select last_insert_id()";

                    cmd.CommandText = sql;
                    String key = cmd.ExecuteScalar()?.ToString() ?? "";

                    // An empty or non-numeric scalar makes Convert.ToInt64 throw, which rolls back
                    // the whole list.
                    tmp_fid.id = Convert.ToInt64(key);

                    parametri.Add(new Statement(tmp_fid.id.ToString()?? "", "id", typeof(Int32)));

                    // Rebuilt with the explicit key so the queued and npuntocassa copies carry the
                    // same id as the local row.
                    sql = new Statement().crea_insert("liste_fidelity_contatti", parametri);
                    if (!installazione_locale)
                    {
                        // Both the plain insert, whose row already exists locally, and the
                        // npuntocassa copy are queued.
                        tmp_sql.Add(sql);
                        tmp_sql.Add(sql.Replace("liste_fidelity_contatti", "npuntocassa.liste_fidelity_contatti"));
                    }
                    else
                    {
                        sql = sql.Replace("liste_fidelity_contatti", "npuntocassa.liste_fidelity_contatti");
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!installazione_locale)
                {
                    // Called once after the loop, with every entry's statements, on the same
                    // transaction-bound command.
                    new db_utility_pdv().insert_sql(tmp_sql,cmd);
                }
                trans.Commit();
                conn.Close();
            }
            catch (Exception e2)
            {
                trans.Rollback();
                conn.Close();
                throw e2;
            }
        }

        /// <summary>
        /// Single-entry form of the list method: the same insert, the same key write-back into
        /// tmp_fid.id and the same mirroring.
        /// </summary>
        public void salva_associazione_fidelity_clienteProfessi(Boolean installazione_locale,fidelity tmp_fid)
        {
            List<String> tmp_sql = new List<String>();
          

            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            MySqlTransaction trans = conn.BeginTransaction();

            MySqlCommand cmd = conn.CreateCommand();
            cmd.Transaction = trans;

            try
            {
                String sql = "";

                List<Statement> parametri = new List<Statement>();
                parametri.Add(new Statement(tmp_fid.idcentro_contatto ?? "", "idcentro_contatto", typeof(Int32)));
                parametri.Add(new Statement(tmp_fid.id_contatto ?? "", "idcontatto", typeof(Int32)));
                parametri.Add(new Statement(tmp_fid.fidelityCard ?? "", "fidelity", typeof(String)));
                parametri.Add(new Statement(tmp_fid.idcentro ?? "", "idcentro", typeof(Int32)));
                parametri.Add(new Statement(tmp_fid.magazzino ?? "", "magazzino", typeof(String)));
                parametri.Add(new Statement(tmp_fid.operatore ?? "", "operatore", typeof(String)));
                parametri.Add(new Statement("now()", "data_operazione", typeof(DateTime)));
                sql = new Statement().crea_insert("liste_fidelity_contatti", parametri);
                sql += ";select last_insert_id()";

                cmd.CommandText = sql;
                String key = cmd.ExecuteScalar()?.ToString() ?? "";

                // The caller's object receives the new key even if a later step fails and the row
                // is rolled back.
                tmp_fid.id = Convert.ToInt64(key);

                parametri.Add(new Statement(tmp_fid.id.ToString()?? "", "id", typeof(Int32)));

                sql = new Statement().crea_insert("liste_fidelity_contatti", parametri);
                if (!installazione_locale)
                {
                    tmp_sql.Add(sql);
                    tmp_sql.Add(sql.Replace("liste_fidelity_contatti", "npuntocassa.liste_fidelity_contatti"));
                }
                else
                {
                    sql = sql.Replace("liste_fidelity_contatti", "npuntocassa.liste_fidelity_contatti");
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                if (!installazione_locale)
                {
                    new db_utility_pdv().insert_sql(tmp_sql,cmd);
                }
                trans.Commit();
                conn.Close();
            }
            catch (Exception e2)
            {
                trans.Rollback();
                conn.Close();
                throw e2;
            }
        }

        /// <summary>
        /// Removes every link matching card code, contact id and contact center, whatever its
        /// idcentro, both here and in npuntocassa.
        /// </summary>
        public void elimina_associazione_fidelity_clienteProfessi(Boolean installazione_locale, fidelity tmp_fid)
        {
            List<String> tmp_sql = new List<String>();
            

            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            MySqlTransaction trans = conn.BeginTransaction();

            MySqlCommand cmd = conn.CreateCommand();
            cmd.Transaction = trans;

            try
            {
                // Each value is escaped with MySqlHelper.EscapeString before it goes inside
                // quotes. When nothing matches, no row is deleted and the transaction still
                // commits.
                String sql = "delete from liste_fidelity_contatti where fidelity='" + MySqlHelper.EscapeString(tmp_fid.fidelityCard ?? "") + "' and  idcontatto='" + MySqlHelper.EscapeString(tmp_fid.id_contatto ?? "") + "' and idcentro_contatto='" + MySqlHelper.EscapeString(tmp_fid.idcentro_contatto ?? "") + "'";

                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                // Added even in local mode, where the queue is never handed on.
                tmp_sql.Add(sql);
                if (installazione_locale)
                {
                    sql = sql.Replace("liste_fidelity_contatti", "npuntocassa.liste_fidelity_contatti");
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                else
                    tmp_sql.Add(sql.Replace("liste_fidelity_contatti", "npuntocassa.liste_fidelity_contatti"));
                if (!installazione_locale)
                {
                    new db_utility_pdv().insert_sql(tmp_sql,cmd);
                }
                trans.Commit();
                conn.Close();
            }
            catch (Exception e2)
            {
                trans.Rollback();
                conn.Close();
                throw e2;
            }
        }

        /// <summary>
        /// Returns every link of one contact. On failure the message goes to standard error and an
        /// empty or partial table is returned.
        /// </summary>
        public DataTable get_associazione_fidelity_clienteProfessi(String id_contatto,String idcentro_contatto)
        {

            MySqlConnection conn = null;
            DataTable tmp = new DataTable();
            String sql = "";
            try
            {
                conn = new Connessione().connect_shop(ip, nomedb);

                sql = "select * from liste_fidelity_contatti where idcontatto=@idcontatto and idcentro_contatto=@idcentro_contatto";
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sql, conn);
                myDataAdapter.SelectCommand.Parameters.AddWithValue("@idcontatto", id_contatto ?? "");
                myDataAdapter.SelectCommand.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto ?? "");
                // The invariant locale keeps string comparison and sorting on the table
                // independent of the machine's culture.
                tmp.Locale = System.Globalization.CultureInfo.InvariantCulture;
                myDataAdapter.Fill(tmp);
                myDataAdapter.Dispose();
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine(e.Message);
            }
            finally {
                // If connect_shop throws, conn is still null here and there is nothing to close.
                conn?.Close();
            }
            return tmp;
        }

        /// <summary>
        /// Runs the same query as get_lista_by_cliente against the instance's database, but sets no
        /// table name and discards any error silently.
        /// </summary>
        public DataTable get_lista_by_cliente_old(String id_contatto, String idcentro_contatto)
        {

            MySqlConnection conn = null;
            DataTable tmp = new DataTable();
            String sql = "";
            try
            {
                conn = new Connessione().connect_shop(ip, nomedb);

                // Joins the contact's list memberships to the list rows by id_lista; select *
                // returns the columns of both tables.
                sql = "select * from liste_contatti_estrazioni as lfe join liste_contatti as lc on lfe.id_lista=lc.id where (id_contatto=@id_contatto and idcentro_contatto=@idcentro_contatto)";
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sql, conn);
                myDataAdapter.SelectCommand.Parameters.AddWithValue("@id_contatto", id_contatto ?? "");
                myDataAdapter.SelectCommand.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto ?? "");
                tmp.Locale = System.Globalization.CultureInfo.InvariantCulture;
                myDataAdapter.Fill(tmp);
                myDataAdapter.Dispose();
            }
            catch (Exception)
            {

            }
            finally {
                conn?.Close();
            }
            return tmp;
        }

        /// <summary>
        /// The ip and nomedb arguments hide the fields. When both are empty strings, the master
        /// database at the field ip is used through connect_master; otherwise the shop database
        /// they name is used. A null ip makes Equals throw, the exception is swallowed, and an
        /// empty table is returned.
        /// </summary>
        public DataTable get_lista_by_cliente(String id_contatto, String idcentro_contatto,String ip,String nomedb)
        {

            MySqlConnection conn = null;
            DataTable tmp = new DataTable();
            String sql = "";
            try
            {
                if (ip.Equals("") && nomedb.Equals(""))
                    conn = new Connessione().connect_master(this.ip);
                else
                    conn = new Connessione().connect_shop(ip, nomedb);

                sql = "select * from liste_contatti_estrazioni as lfe join liste_contatti as lc on lfe.id_lista=lc.id where (id_contatto=@id_contatto and idcentro_contatto=@idcentro_contatto)";
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sql, conn);
                myDataAdapter.SelectCommand.Parameters.AddWithValue("@id_contatto", id_contatto ?? "");
                myDataAdapter.SelectCommand.Parameters.AddWithValue("@idcentro_contatto", idcentro_contatto ?? "");
                tmp.Locale = System.Globalization.CultureInfo.InvariantCulture;
                myDataAdapter.Fill(tmp);
                // The name LISTECONTATTI is set only after a successful Fill, so a failed call
                // returns an unnamed table.
                tmp.TableName = "LISTECONTATTI";
                myDataAdapter.Dispose();
            }
            catch (Exception)
            {

            }
            finally
            {
                conn?.Close();
            }
            return tmp;
        }

        /// <summary>
        /// Finds links by card code alone, across all contacts and centers. Errors are discarded
        /// and produce an empty table.
        /// </summary>
        public DataTable get_fidelityContattiPro_byFidelity(String fidelity) {
            MySqlConnection conn = null;
            DataTable tmp = new DataTable();
            String sql = "";
            try
            {
                conn = new Connessione().connect_shop(ip, nomedb);

                sql = "select * from liste_fidelity_contatti where fidelity=@fidelity";
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sql, conn);
                myDataAdapter.SelectCommand.Parameters.AddWithValue("@fidelity", fidelity ?? "");
                tmp.Locale = System.Globalization.CultureInfo.InvariantCulture;
                myDataAdapter.Fill(tmp);
                myDataAdapter.Dispose();
            }
            catch (Exception)
            {

            }
            finally
            {
                conn?.Close();
            }
            return tmp;
        }
    }
}
