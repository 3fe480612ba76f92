/*
 * Reads and writes shipping addresses in the indirizzi_spedizione table on the server named by
 * ip_server, mapping one row onto the public string fields. Callers fill those fields, or load
 * them by id with carica_indirizzo, then call insertNuovoIndirizzo, modifica_indirizzo or
 * elimina_indirizzo. Each write runs a parameterized command on the connection from
 * connect_master. Only when a row was affected does it build the same statement as literal SQL
 * text and pass it to DB_Utility.scriviSqlInLocale together with the full shop table. The two get
 * methods return DataTables for a customer code and do not touch the fields.
 */
using System;
using System.Linq;
using System.Data;

namespace AlraLix
{
    public class indirizzo_spedizione
    {
        string ip_server = "";
        public string id = "";
        public string tipo_anagrafica = "";
        public string cod = "";
        public string indirizzo = "";
        public string cap = "";
        public string localita = "";
        public string provincia = "";
        public string note = "";

        /// <summary>
        /// Both tables come from the constructor. Only elenco_negozi_tutti is passed on, to
        /// DB_Utility after a successful write.
        /// </summary>
        System.Data.DataTable elenco_negozi = null;
        System.Data.DataTable elenco_negozi_tutti = null;


        public indirizzo_spedizione(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi) {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }

        /// <summary>
        /// Copies the matching row's columns into the fields, turning DBNull into "". If no row
        /// matches, the fields keep their earlier values, and if several match, the last one read
        /// wins. tipo_anagrafica is never set here.
        /// </summary>
        public void carica_indirizzo(string id) {
            try {
                LanneVanConnection.Connessione GESTIONE_CONNESSIONE = new LanneVanConnection.Connessione();
                MySql.Data.MySqlClient.MySqlConnection connessione = GESTIONE_CONNESSIONE.connect_master(this.ip_server);

                string sqlQuery = "select * from indirizzi_spedizione where id=@id";
                MySql.Data.MySqlClient.MySqlCommand cmd = connessione.CreateCommand();
                cmd.CommandText = sqlQuery;
                // A null id is sent as "", so the query still runs instead of failing on the
                // parameter.
                cmd.Parameters.AddWithValue("@id", id ?? "");
                MySql.Data.MySqlClient.MySqlDataReader reader = cmd.ExecuteReader();

                // A column that throws partway through stops the copy. Fields assigned before the
                // error keep their new values, and the catch below hides the error from the
                // caller.
                while (reader.Read())
                {
                    this.id = Convert.ToString(reader["id"]);
                    this.cod = (reader["cod_anag"] == System.DBNull.Value) ? "" : Convert.ToString(reader["cod_anag"]);
                    this.note = (reader["note"] == System.DBNull.Value) ? "" : Convert.ToString(reader["note"]);
                    indirizzo = (reader["indirizzo"] == System.DBNull.Value) ? "" : Convert.ToString(reader["indirizzo"]);
                    cap = (reader["cap"] == System.DBNull.Value) ? "" : Convert.ToString(reader["cap"]);
                    localita = (reader["localita"] == System.DBNull.Value) ? "" : Convert.ToString(reader["localita"]);
                    provincia = (reader["prov"] == System.DBNull.Value) ? "" : Convert.ToString(reader["prov"]);
                }
                reader.Close();


                connessione.Close();
            } catch (Exception ex_load) {
                
            }

        }


        /// <summary>
        /// Returns every column of the rows whose cod_anag equals codice. On any error it returns
        /// the table as filled so far, which may be empty with no columns.
        /// </summary>
        public DataTable getIndirizziSpedizione(string codice) {
            DataTable tabella = new DataTable();
            try {
                LanneVanConnection.Connessione GESTIONE_CONNESSIONE = new LanneVanConnection.Connessione();
                MySql.Data.MySqlClient.MySqlConnection connessione = GESTIONE_CONNESSIONE.connect_master(this.ip_server);
                string sqlQuery = "select * from indirizzi_spedizione where cod_anag=@codice";
                MySql.Data.MySqlClient.MySqlDataAdapter mySqlDataAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(sqlQuery, connessione);
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("@codice", codice ?? "");
                mySqlDataAdapter.Fill(tabella);
                connessione.Close();
            } catch (Exception ex_load) {}
            return tabella;
        }

        /// <summary>
        /// Builds a two-column id/indirizzo list, with a fixed row (0, 'idem') first. Each real
        /// address follows as one string; for example indirizzo "Via Roma 1", cap "00100", localita
        /// "Roma", prov "RM" gives "Via Roma 1 - 00100 - Roma (RM)".
        /// </summary>
        public DataTable getIndirizziSpedizione_percombobox(string codice) {
            DataTable tabella = new DataTable();
            try {
                LanneVanConnection.Connessione GESTIONE_CONNESSIONE = new LanneVanConnection.Connessione();
                MySql.Data.MySqlClient.MySqlConnection connessione = GESTIONE_CONNESSIONE.connect_master(this.ip_server);
                // MySQL's CONCAT returns NULL if any part is NULL, so an address missing its cap
                // or prov shows as an empty text. UNION also drops duplicate id/text pairs.
                string sqlQuery = " select 0 as id, 'idem' as indirizzo union " +
                                  "   select id,CONCAT(indirizzo,' - ',cap,' - ',localita,' (',prov,')') as indirizzo from indirizzi_spedizione where cod_anag=@codice";
                MySql.Data.MySqlClient.MySqlDataAdapter mySqlDataAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(sqlQuery, connessione);
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("@codice", codice ?? "");
                mySqlDataAdapter.Fill(tabella);
                connessione.Close();
            } catch (Exception ex_load) { }
            return tabella;
        }


        /// <summary>
        /// Inserts the fields as a new row and returns the generated id, or 0 if the scalar was not
        /// positive. cod, indirizzo, cap, localita, provincia and note should be set first. The id
        /// field itself is not updated.
        /// </summary>
        public int insertNuovoIndirizzo() {

            string sqlScalar = "";
            MySql.Data.MySqlClient.MySqlConnection connessione = null;

            string sqlInsert = "";
            int salva_id = 0;
            bool stato_post = false;
            try {
                connessione = new LanneVanConnection.Connessione().connect_master(this.ip_server);
                // Both statements run in one command, so ExecuteScalar returns the value of
                // last_insert_id() on this same connection, which is the new row's key.
                sqlInsert = "insert into indirizzi_spedizione(cod_anag,Indirizzo,cap,localita,prov,note) values (@cod,@indirizzo,@cap,@localita,@prov,@note);select last_insert_id();";
                MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand(sqlInsert, connessione);
                command.Parameters.AddWithValue("@cod", cod);
                command.Parameters.AddWithValue("@indirizzo", indirizzo);
                command.Parameters.AddWithValue("@cap", cap);
                command.Parameters.AddWithValue("@localita", localita);
                command.Parameters.AddWithValue("@prov", provincia);
                command.Parameters.AddWithValue("@note", note);
                sqlScalar = command.ExecuteScalar().ToString();
                // A non-numeric result makes int.Parse throw. That exception is logged to stderr
                // and rethrown by the catch.
                if (int.Parse(sqlScalar) > 0) {
                    salva_id = int.Parse(sqlScalar);
                    stato_post = true;
                }
                command.Dispose();
                if (stato_post) {
                    // This copy names the id column explicitly with the value just generated, so
                    // the text handed on describes the same row with the same key. Every value is
                    // escaped because it is inlined rather than bound as a parameter.
                    sqlInsert = "insert into indirizzi_spedizione(id,cod_anag,Indirizzo,cap,localita,prov,note) values ('" + sqlScalar + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(cod) + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(indirizzo) + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(cap) + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(localita) + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(provincia) + "','" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(note) + "')";
                    DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi_tutti);
                    dbu.scriviSqlInLocale(sqlInsert);
                }
            } catch (Exception Ex_00) {
                System.Console.Error.WriteLine(Ex_00.Message);
                throw Ex_00;
            } finally {
                connessione.Close();
            }
            return salva_id;
        }


        /// <summary>
        /// Deletes the row whose key equals the id field and returns the number of rows removed,
        /// with 0 if none matched.
        /// </summary>
        public int elimina_indirizzo() {
            MySql.Data.MySqlClient.MySqlConnection connessione = null;
            string sqlScalar = "";
            bool stato_post = false;
            int salva_id = 0;
            try {
                connessione = new LanneVanConnection.Connessione().connect_master(this.ip_server);
                // The literal text is built before the delete runs, but it is only sent on when
                // the delete removed at least one row.
                sqlScalar = " delete from indirizzi_spedizione where id='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(id) + "'";
                MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand("delete from indirizzi_spedizione where id=@id", connessione);
                command.Parameters.AddWithValue("@id", id);
                salva_id = command.ExecuteNonQuery();
                if (salva_id != 0) {
                    stato_post = true;
                }
                command.Dispose();
            } catch (Exception Ex_00) {
                System.Console.Error.WriteLine(Ex_00.Message);
                throw Ex_00;
            } finally {
                connessione.Close();
            }
            // This is checked after the finally block, so scriviSqlInLocale runs only once the
            // master connection has been closed.
            if (stato_post)
            {
                DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi_tutti);
                dbu.scriviSqlInLocale(sqlScalar);
            }
            return salva_id;
        }

        /// <summary>
        /// Overwrites indirizzo, cap, localita, prov and note on the row with the id field and
        /// returns true when ExecuteNonQuery reports more than zero rows. cod_anag is not changed.
        /// </summary>
        public Boolean modifica_indirizzo() {
            MySql.Data.MySqlClient.MySqlConnection connessione = null;
            string sqlScalar = "";
            int salva_id = 0;
            bool stato_post = false;
            try {
                connessione = new LanneVanConnection.Connessione().connect_master(this.ip_server);
                // This is the escaped literal twin of the parameterized UPDATE below, and it sets
                // the same five columns for the same id.
                sqlScalar = "update indirizzi_spedizione set indirizzo='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(indirizzo) + "',cap='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(cap) + "',localita='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(localita) + "',prov='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(provincia) + "',note='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(note) + "'  where id='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(id) + "'";
                MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand("update indirizzi_spedizione set indirizzo=@indirizzo,cap=@cap,localita=@localita,prov=@prov,note=@note  where id=@id", connessione);
                command.Parameters.AddWithValue("@indirizzo", indirizzo);
                command.Parameters.AddWithValue("@cap", cap);
                command.Parameters.AddWithValue("@localita", localita);
                command.Parameters.AddWithValue("@prov", provincia);
                command.Parameters.AddWithValue("@note", note);
                command.Parameters.AddWithValue("@id", id);
                salva_id = command.ExecuteNonQuery();
                if (salva_id > 0) {
                    stato_post = true;
                }
                command.Dispose();
                // Unlike elimina_indirizzo, this hands off the SQL while still inside the try. An
                // error from scriviSqlInLocale therefore goes through the logging catch and is
                // rethrown even though the master row was already updated.
                if (stato_post) {
                    DB_Utility dbu = new DB_Utility(ip_server, elenco_negozi_tutti);
                    dbu.scriviSqlInLocale(sqlScalar);
                }
            } catch (Exception Ex_00) {
                System.Console.Error.WriteLine(Ex_00.Message);
                throw Ex_00;
            } finally {
                connessione.Close();
            }
            return stato_post;
        }

    }
}
