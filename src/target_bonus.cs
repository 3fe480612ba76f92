/*
 * Reads and writes bonus configuration rows in MySQL: active bonus types per operator from
 * tabella_target_bonus, and per-prize configurations in target_bonus joined to their type. Every
 * method opens its own connection through Connessione.connect_master with the stored server
 * address, runs one parameterised statement, and closes the connection in a finally block. Queries
 * return a DataTable filled by MySqlDataAdapter. Writes return true once the statement has run.
 * Errors are written to standard error and rethrown, so callers see exceptions rather than a false
 * result. Null string arguments are bound as empty strings.
 */
using System;
using VellevikPcConnection;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data;

namespace AlraLix
{
    public class target_bonus
    {
        /// <summary>
        /// Server address passed to connect_master on each call; since each method opens and closes
        /// its own connection, an instance keeps no connection open between calls and calls do not
        /// depend on one another.
        /// </summary>
        private string ip_server="";

        public target_bonus(string ip_server)
        {
            this.ip_server = ip_server;
        }

        /// <summary>
        /// Returns all columns of the rows in tabella_target_bonus that belong to the given
        /// operator and have attivo='1'. If none match, the returned table has its columns but no
        /// rows.
        /// </summary>
        public DataTable verifica_bonus_operatore(string id_operatore)
        {
            DataTable ret = new DataTable();

            MySqlConnection cn = null;

            string sql = "";

            try
            {
                cn = new Connessione().connect_master(ip_server);

                sql = "SELECT * FROM tabella_target_bonus where attivo='1' and id_operatore=@id_operatore";

                MySqlDataAdapter a = new MySqlDataAdapter(sql, cn);
                // A null operator id is bound as an empty string instead of SQL NULL, so the
                // comparison still runs against a string value.
                a.SelectCommand.Parameters.AddWithValue("@id_operatore", id_operatore ?? "");
                a.Fill(ret);
            }
            catch (Exception ex)
            {
                // The message is logged before the exception is rethrown, so ret is never returned
                // when the query fails.
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                cn.Close();
            }

            return ret;

        }

        /// <summary>
        /// Lists the configurations stored in target_bonus for one prize, each joined with its
        /// bonus type. Only rows that satisfy attivo='1' are kept. The type fields come first in
        /// each row, followed by every target_bonus column.
        /// </summary>
        public DataTable dammi_target_bonus(string id_premio)
        {
            DataTable ret = new DataTable();

            MySqlConnection cn = null;

            string sql = "";

            try
            {
                cn = new Connessione().connect_master(ip_server);

                // The type's id and titolo are renamed idbonus and titolobonus because tb.* also
                // supplies id and titolo columns, and the DataTable would otherwise hold two
                // columns with the same name. The inner join drops configurations whose
                // id_tipo_bonus has no matching type row.
                sql = "SELECT ttb.id as idbonus, ttb.titolo as titolobonus,ttb.tipo_calcolo,ttb.ordine_calcolo,ttb.p1,ttb.p2,ttb.p3,ttb.p4,ttb.p5, tb.* FROM tabella_target_bonus as ttb " +
                      "join (select * from target_bonus where id_premio=@id_premio) as tb on ttb.id=tb.id_tipo_bonus where attivo='1'";

                MySqlDataAdapter a = new MySqlDataAdapter(sql, cn);
                a.SelectCommand.Parameters.AddWithValue("@id_premio", id_premio ?? "");
                a.Fill(ret);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                cn.Close();
            }

            return ret;

        }
        /// <summary>
        /// Inserts one configuration row for a prize: its title, configuration text, the ten s and
        /// ten c values, the bonus type, and either a point-of-sale code or a company. Returns true
        /// after the insert runs; any failure is rethrown.
        /// </summary>
        public bool salva_configurazione(bool pdv, string azienda_o_numcodice, string idpremio, string id_tipo_bonus, string titolo, string configurazione,
                                  string s1, string s2, string s3, string s4, string s5, string s6, string s7, string s8, string s9, string s10,
                                  string c1, string c2, string c3, string c4, string c5, string c6, string c7, string c8, string c9, string c10)
        {
            bool ret = false;

            MySqlConnection cn = null;

            string sql = "";

            try
            {
                cn = new Connessione().connect_master(ip_server);

                MySqlCommand cmd = cn.CreateCommand();

                sql = "insert into target_bonus(id_premio,titolo,configurazione,s1,s2,s3,s4,s5,s6,s7,s8,s9,s10,c1,c2,c3,c4,c5,c6,c7,c8,c9,c10,id_tipo_bonus";

                // pdv chooses only the column name. Both branches bind the same
                // @azienda_o_numcodice parameter, so for pdv=true the value is stored in numcodice
                // and otherwise in azienda.
                if (pdv)
                    sql += ",numcodice";
                else
                    sql += ",azienda";

                // The value list must follow the column list in the same order. id_tipo_bonus and
                // then the chosen azienda/numcodice column come last in both lists, so adding a
                // column means adding it at the same position in each.
                sql += ") values (";

                sql += "@idpremio,";
                sql += "@titolo,";
                sql += "@configurazione,";
                sql += "@s1,";
                sql += "@s2,";
                sql += "@s3,";
                sql += "@s4,";
                sql += "@s5,";
                sql += "@s6,";
                sql += "@s7,";
                sql += "@s8,";
                sql += "@s9,";
                sql += "@s10,";
                sql += "@c1,";
                sql += "@c2,";
                sql += "@c3,";
                sql += "@c4,";
                sql += "@c5,";
                sql += "@c6,";
                sql += "@c7,";
                sql += "@c8,";
                sql += "@c9,";
                sql += "@c10,";
                sql += "@id_tipo_bonus,";
                sql += "@azienda_o_numcodice";
                sql += " )";

                cmd.CommandText = sql;
                // Each argument is bound with a ?? "" fallback, so a null argument is stored as an
                // empty string rather than NULL.
                cmd.Parameters.AddWithValue("@idpremio", idpremio ?? "");
                cmd.Parameters.AddWithValue("@titolo", titolo ?? "");
                cmd.Parameters.AddWithValue("@configurazione", configurazione ?? "");
                cmd.Parameters.AddWithValue("@s1", s1 ?? "");
                cmd.Parameters.AddWithValue("@s2", s2 ?? "");
                cmd.Parameters.AddWithValue("@s3", s3 ?? "");
                cmd.Parameters.AddWithValue("@s4", s4 ?? "");
                cmd.Parameters.AddWithValue("@s5", s5 ?? "");
                cmd.Parameters.AddWithValue("@s6", s6 ?? "");
                cmd.Parameters.AddWithValue("@s7", s7 ?? "");
                cmd.Parameters.AddWithValue("@s8", s8 ?? "");
                cmd.Parameters.AddWithValue("@s9", s9 ?? "");
                cmd.Parameters.AddWithValue("@s10", s10 ?? "");
                cmd.Parameters.AddWithValue("@c1", c1 ?? "");
                cmd.Parameters.AddWithValue("@c2", c2 ?? "");
                cmd.Parameters.AddWithValue("@c3", c3 ?? "");
                cmd.Parameters.AddWithValue("@c4", c4 ?? "");
                cmd.Parameters.AddWithValue("@c5", c5 ?? "");
                cmd.Parameters.AddWithValue("@c6", c6 ?? "");
                cmd.Parameters.AddWithValue("@c7", c7 ?? "");
                cmd.Parameters.AddWithValue("@c8", c8 ?? "");
                cmd.Parameters.AddWithValue("@c9", c9 ?? "");
                cmd.Parameters.AddWithValue("@c10", c10 ?? "");
                cmd.Parameters.AddWithValue("@id_tipo_bonus", id_tipo_bonus ?? "");
                cmd.Parameters.AddWithValue("@azienda_o_numcodice", azienda_o_numcodice ?? "");
                cmd.ExecuteNonQuery();

                // ret is set only after ExecuteNonQuery returns without throwing; the inserted row
                // count is not checked.
                ret = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                cn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Overwrites s1–s10, c1–c10 and configurazione of the target_bonus row with the given id.
        /// The title, prize, bonus type and azienda/numcodice stay as they were inserted.
        /// </summary>
        public bool update_configurazione(string id,string configurazione,
                                          string s1, string s2, string s3, string s4, string s5, string s6, string s7, string s8, string s9, string s10,
                                          string c1, string c2, string c3, string c4, string c5, string c6, string c7, string c8, string c9, string c10)
        {
            bool ret = false;

            MySqlConnection cn = null;

            string sql = "";

            try
            {
                cn = new Connessione().connect_master(ip_server);

                MySqlCommand cmd = cn.CreateCommand();

                // The SET list is built as column=@parameter pairs, and the parameter names below
                // must match these placeholders exactly, because MySqlCommand binds by name.
                sql = "update target_bonus set s1=";

                sql += "@s1,";

                sql += "s2=";
                sql += "@s2,";

                sql += "s3=";
                sql += "@s3,";

                sql += "s4=";
                sql += "@s4,";

                sql += "s5=";
                sql += "@s5,";

                sql += "s6=";
                sql += "@s6,";

                sql += "s7=";
                sql += "@s7,";

                sql += "s8=";
                sql += "@s8,";

                sql += "s9=";
                sql += "@s9,";

                sql += "s10=";
                sql += "@s10,";

                sql += "c1=";
                sql += "@c1,";

                sql += "c2=";
                sql += "@c2,";

                sql += "c3=";
                sql += "@c3,";

                sql += "c4=";
                sql += "@c4,";

                sql += "c5=";
                sql += "@c5,";

                sql += "c6=";
                sql += "@c6,";

                sql += "c7=";
                sql += "@c7,";

                sql += "c8=";
                sql += "@c8,";

                sql += "c9=";
                sql += "@c9,";

                sql += "c10=";
                sql += "@c10,";

                sql += "configurazione=";
                sql += "@configurazione ";

                // The id is bound as a string; a null id becomes an empty string.
                sql += " where id =@id";

                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@s1", s1 ?? "");
                cmd.Parameters.AddWithValue("@s2", s2 ?? "");
                cmd.Parameters.AddWithValue("@s3", s3 ?? "");
                cmd.Parameters.AddWithValue("@s4", s4 ?? "");
                cmd.Parameters.AddWithValue("@s5", s5 ?? "");
                cmd.Parameters.AddWithValue("@s6", s6 ?? "");
                cmd.Parameters.AddWithValue("@s7", s7 ?? "");
                cmd.Parameters.AddWithValue("@s8", s8 ?? "");
                cmd.Parameters.AddWithValue("@s9", s9 ?? "");
                cmd.Parameters.AddWithValue("@s10", s10 ?? "");
                cmd.Parameters.AddWithValue("@c1", c1 ?? "");
                cmd.Parameters.AddWithValue("@c2", c2 ?? "");
                cmd.Parameters.AddWithValue("@c3", c3 ?? "");
                cmd.Parameters.AddWithValue("@c4", c4 ?? "");
                cmd.Parameters.AddWithValue("@c5", c5 ?? "");
                cmd.Parameters.AddWithValue("@c6", c6 ?? "");
                cmd.Parameters.AddWithValue("@c7", c7 ?? "");
                cmd.Parameters.AddWithValue("@c8", c8 ?? "");
                cmd.Parameters.AddWithValue("@c9", c9 ?? "");
                cmd.Parameters.AddWithValue("@c10", c10 ?? "");
                cmd.Parameters.AddWithValue("@configurazione", configurazione ?? "");
                cmd.Parameters.AddWithValue("@id", id ?? "");
                // The affected-row count is discarded, so an id that matches no row still makes
                // the method return true.
                cmd.ExecuteNonQuery();

                ret = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                cn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Deletes the target_bonus row with the given id. It returns true even when no row
        /// matched, since only an exception signals failure.
        /// </summary>
        public bool elimina_configurazione(string id)
        {
            bool ret = false;

            MySqlConnection cn = null;

            try
            {
                cn = new Connessione().connect_master(ip_server);

                MySqlCommand cmd = cn.CreateCommand();

                string sql = "delete from target_bonus where id=@id";

                cmd = cn.CreateCommand();

                cmd.CommandText = sql;
                // A null id is bound as an empty string, so the delete still runs but matches on
                // that value.
                cmd.Parameters.AddWithValue("@id", id ?? "");
                cmd.ExecuteNonQuery();

                ret = true;

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                cn.Close();
            }

            return ret;
        }
    }
}
