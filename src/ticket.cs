/*
 * Keeps a local copy of support tickets in the ticket table of a shop database. Each method opens
 * its own connection through connect_shop, runs one statement, closes the connection in finally,
 * and on error writes the message to standard error and returns false, an empty string or an empty
 * table instead of throwing. inserisci_ticket_locale and segna_ticket_letto write from this
 * instance's fields; dammi_data_ultimaelaborazione returns the newest update time of tickets whose
 * state is neither 2 nor 3; dammi_tabella_ticket lists unread tickets; aggiorna_stato_ticket
 * applies a batch of replies and marks those tickets unread again.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using LanneVanConnection;

namespace AlraLix
{
    public class ticket
    {
        public int id;
        public string oggetto;
        public string testo;
        public string contatto;
        public string testo_ultimoaggiornamento;
        public DateTime data_ultimoaggiornamento;
        public int da_leggere;
        public int id_operatore;
        public string operatore = "";
        public int priorita;

        /// <summary>
        /// The queries read and write id_stato; stato_ticket is not used by any method here.
        /// </summary>
        public int stato_ticket;
        public int id_stato;

        public ticket()
        { 
        }


        //inserimento ticket nella tabella locale
        public bool inserisci_ticket_locale(string ip_server,string nomedb)
        {
            // The row id comes from this instance, not from the database.
            bool esito = false;
            // An unconnected object is created first so the finally block can still call Close if
            // connect_shop throws.
            MySqlConnection conn = new MySqlConnection();
            string query = " ";
            try
            {
                conn = new Connessione().connect_shop(ip_server, nomedb);
                // Dates are written with milliseconds ("yyyy-MM-dd HH:mm:ss.fff") so they compare
                // consistently with server timestamps.
                query = "insert into ticket set id=" + this.id.ToString() + ", oggetto=@oggetto, testo = @testo" +
                 ", contatto = @contatto, data_ultimoaggiornamento = '" + this.data_ultimoaggiornamento.ToString("yyyy-MM-dd HH:mm:ss.fff") + "', da_leggere = " + this.da_leggere.ToString() +
                 ", id_operatore = " + this.id_operatore.ToString() + ", id_stato = "+this.id_stato.ToString()+ ", operatore= @operatore";
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@oggetto", this.oggetto);
                cmd.Parameters.AddWithValue("@testo", this.testo);
                cmd.Parameters.AddWithValue("@contatto", this.contatto);
                cmd.Parameters.AddWithValue("@operatore", this.operatore);
                cmd.ExecuteNonQuery();
                esito = true;
            }
            catch (Exception f)
            {
                Console.Error.WriteLine(f.Message);
                esito = false;
            }
            finally
            {
                conn.Close();
            }
            return esito;
        }

        /// <summary>
        /// Clears the unread flag of the ticket chosen by the id argument, not this.id, stamping
        /// this instance's update time and operator; if no row matches, nothing changes and it
        /// still returns true.
        /// </summary>
        public bool segna_ticket_letto(string ip_server, string nomedb, int id)
        {
            bool esito = false;
            MySqlConnection conn = new MySqlConnection();
            string query = " ";
            try
            {
                conn = new Connessione().connect_shop(ip_server, nomedb);
                query = "update ticket set da_leggere=0, data_ultimoaggiornamento = '" + this.data_ultimoaggiornamento.ToString("yyyy-MM-dd HH:mm:ss.fff") + "', id_operatore = " +this.id_operatore.ToString()+ ", operatore= @operatore where id="+id.ToString();
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@operatore", this.operatore);
                cmd.ExecuteNonQuery();
                esito = true;
            }
            catch (Exception f)
            {
                Console.Error.WriteLine(f.Message);
                esito = false;
            }
            finally
            {
                conn.Close();
            }
            return esito;
        }

        /// <summary>
        /// Returns the latest update time in compact yyyyMMddHHmmss form (fourteen digits, no
        /// separators), or an empty string when no ticket qualifies, since MAX then yields NULL, or
        /// when the query fails.
        /// </summary>
        public string dammi_data_ultimaelaborazione(string ip_server, string nomedb)
        {
            MySqlConnection conn = new MySqlConnection();
            string query = " ";
            string data_ult_ag = "";
            try
            {
                conn = new Connessione().connect_shop(ip_server, nomedb);
                query = "select max(data_ultimoaggiornamento) as dataultimo from ticket where id_stato<>2 and id_stato<>3";
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;
                MySqlDataReader rdr = cmd.ExecuteReader();
                // The aggregate query yields a single row, so this loop runs at most once.
                while (rdr.Read())
                {
                    data_ult_ag = Convert.IsDBNull(rdr["dataultimo"])?"": Convert.ToDateTime(rdr["dataultimo"]).ToString("yyyyMMddHHmmss");
                }
                rdr.Close();
            }
            catch (Exception f)
            {
                Console.Error.WriteLine(f.Message);
            }
            finally
            {
                conn.Close();
            }
            return data_ult_ag;
        }        

        public DataTable dammi_tabella_ticket(string ip_server, string nomedb)
        {
            MySqlConnection conn = new MySqlConnection();
            string query = " ";
            DataTable dt_temp = new DataTable();
            MySqlDataAdapter da = new MySqlDataAdapter();
            try
            {
                conn = new Connessione().connect_shop(ip_server, nomedb);
                // Only unread tickets are returned, highest priority first, so tickets given
                // priority 1 by aggiorna_stato_ticket come before the rest.
                query = "select * from ticket where da_leggere=1 ORDER BY priorita desc";
                da = new MySqlDataAdapter(query, conn);
                da.Fill(dt_temp);
            }
            catch (Exception f)
            {
                Console.Error.WriteLine(f.Message);
            }
            finally
            {
                conn.Close();
            }
            return dt_temp;
        }


        /// <summary>
        /// Each row of dt_aggiornamenti must have data_inserimento, id, id_ticket, risposta and
        /// id_stato columns. All rows are concatenated into one multi-statement command that is
        /// executed once, so a single failing statement makes the whole call return false.
        /// </summary>
        public bool aggiorna_stato_ticket(string ip_server, string nomedb,DataTable dt_aggiornamenti)
        {
            bool esito = false;
            MySqlConnection conn = new MySqlConnection();
            string query = "";
            try
            {
                conn = new Connessione().connect_shop(ip_server, nomedb);
                MySqlCommand cmd = new MySqlCommand();
                int n = 0;
                foreach (DataRow r in dt_aggiornamenti.Rows)
                {
                    DateTime data_inserimento = Convert.ToDateTime(r["data_inserimento"].ToString());
                    int priorit = 0;
                    string id = r["id"].ToString();
                    string id_ticket = r["id_ticket"].ToString();
                    string risposta = r["risposta"].ToString();
                    string id_stato = r["id_stato"].ToString();
                    // A state of "6" gives priority 1; every other state gives 0.
                    if (r["id_stato"].ToString().Equals("6"))
                    {
                        priorit = 1;                        

                    }
                    // Parameter names carry the row index (@id0, @risposta0, then @id1,
                    // @risposta1, and so on) so they stay unique across the batched statements.
                    // The local row is found by id_ticket, while the row's own id is saved into
                    // id_server_ticket, and da_leggere=1 puts the ticket back into
                    // dammi_tabella_ticket.
                    query = query + "update ticket set da_leggere=1, id_server_ticket=@id" + n + ",data_ultimoaggiornamento = '" + data_inserimento.ToString("yyyy-MM-dd HH:mm:ss.fff") + "', testo_ultimoaggiornamento = @risposta" + n +
                     ", id_stato = @id_stato" + n + ", priorita = " + priorit + " where id=@id_ticket" + n + ";";
                    cmd.Parameters.AddWithValue("@id" + n, id);
                    cmd.Parameters.AddWithValue("@risposta" + n, risposta);
                    cmd.Parameters.AddWithValue("@id_stato" + n, id_stato);
                    cmd.Parameters.AddWithValue("@id_ticket" + n, id_ticket);
                    n++;
                }
                cmd.CommandText = query;
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();
                    esito = true;
            }
            catch (Exception f)
            {
                Console.Error.WriteLine(f.Message);
                esito = false;
            }
            finally
            {
                conn.Close();
            }
            return esito;
        }
    }
}
