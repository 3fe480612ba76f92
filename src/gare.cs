/*
 * Creates, lists and deletes competitions in the gare table and records their recipients in
 * gare_destinatari. Each write runs on the master first. Inserts read back the generated id and
 * rebuild the row with that explicit id, while the delete reuses its own statement; in both cases
 * DB_Utility.scriviSqlInLocale then passes the SQL on with the full shop list. The public fields
 * describe one competition to insert, and inserisci_gara stores the master id in Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlraLix
{
    public class gare
    {
        string ip_server = "";
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Set by inserisci_gara to the master id. It stays -1 if the insert does not return a
        /// positive value.
        /// </summary>
        public int Id = -1;
        public string nome_gara = "";
        public string tipo_destinatari = "";
        /// <summary>
        /// An empty valida_dal or valida_al leaves the dal or al column out of the insert. A
        /// non-empty value is pasted into the SQL without quotes or escaping, so it must already be
        /// a complete SQL value, e.g. a quoted date literal.
        /// </summary>
        public string valida_dal = "";
        public string valida_al = "";
        /// <summary>
        /// Written as it is into tutti_destinatari; the default is 1.
        /// </summary>
        public int tuttiDestinatari_gara = 1;
        /// <summary>
        /// Neither lista_id_destinatari nor lista_obiettivi is used by this class's methods.
        /// </summary>
        public List<int> lista_id_destinatari = null;
        public string operatore_obiettivi = "";
        public string compenso = "";
        public List<gara_obiettivi> lista_obiettivi = null;

        public gare(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }
        private static string esc(string valore)
        {
            return valore == null ? "" : MySql.Data.MySqlClient.MySqlHelper.EscapeString(valore);
        }
        public void inserisci_gara()
        {
            try
            {
                VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
                MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
                MySql.Data.MySqlClient.MySqlCommand Comando = Conn.CreateCommand();

                // The optional dal and al columns are added under the same conditions as their
                // values below, which keeps column and value positions aligned.
                string sqlstring = "insert into gare(nome,tipo";
                if (!valida_dal.Equals(""))
                    sqlstring += ",dal";
                if (!valida_al.Equals(""))
                    sqlstring += ",al";
                sqlstring += ",compenso,tutti_destinatari,operatore_obiettivi) ";
                sqlstring += "values('" + esc(nome_gara.Replace("'", "")) + "','" + esc(tipo_destinatari) + "'";
                if (!valida_dal.Equals(""))
                    sqlstring += "," + valida_dal;
                if (!valida_al.Equals(""))
                    sqlstring += "," + valida_al;
                sqlstring += ",'" + esc(compenso) + "','" + tuttiDestinatari_gara.ToString() + "','" + esc(operatore_obiettivi) + "');select last_insert_id()";
                Comando.CommandText = sqlstring;
                Id = Convert.ToInt32(Comando.ExecuteScalar());
                // Only a positive id leads to the mirror insert, which repeats the same column
                // logic with the id placed first.
                if (Id > 0)
                {
                    //scrivo in locale
                    sqlstring = "insert into gare(id,nome,tipo";
                    if (!valida_dal.Equals(""))
                        sqlstring += ",dal";
                    if (!valida_al.Equals(""))
                        sqlstring += ",al";
                    sqlstring += ",compenso,tutti_destinatari,operatore_obiettivi) ";
                    sqlstring += "values('" + Id.ToString() + "','" + esc(nome_gara.Replace("'", "")) + "','" + esc(tipo_destinatari) + "'";
                    if (!valida_dal.Equals(""))
                        sqlstring += "," + valida_dal;
                    if (!valida_al.Equals(""))
                        sqlstring += "," + valida_al;
                    sqlstring += ",'" + esc(compenso) + "','" + tuttiDestinatari_gara.ToString() + "','" + esc(operatore_obiettivi) + "');";
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sqlstring);
                    //chiudo le connessioni
                    Conn.Close();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Adds one recipient to a competition on the master, then mirrors the row with the same
        /// id. Both ids are written exactly as given.
        /// </summary>
        public void inserisci_destinatari(int id_gara, int id_destinatario)
        {
            try
            {
                VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
                MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
                MySql.Data.MySqlClient.MySqlCommand Comando = Conn.CreateCommand();

                string sqlstring = "insert into gare_destinatari(id_gara,id_destinatario ) ";
                sqlstring += "values('" + id_gara.ToString() + "','" + id_destinatario.ToString() + "');select last_insert_id()";
                Comando.CommandText = sqlstring;
                int id_dest = Convert.ToInt32(Comando.ExecuteScalar());
                if (id_dest > 0)
                {
                    //scrivo in locale
                    sqlstring = "insert into gare_destinatari(id,id_gara,id_destinatario ) ";
                    sqlstring += "values('" + id_dest.ToString() + "','" + id_gara.ToString() + "','" + id_destinatario.ToString() + "')";
                    new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sqlstring);
                    //chiudo le connessioni
                    Conn.Close();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Returns all competitions, newest id first.
        /// </summary>
        public DataTable dammi_gare()
        {
            DataTable Table = new DataTable();
            VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
            MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
            string sqlstring = "select * from gare order by id desc";
            MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sqlstring, Conn);
            da.Fill(Table);
            Conn.Close();
            return Table;
        }
        public DataTable dammi_destinatari_gara(string idgara)
        {
            DataTable Table = new DataTable();
            VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
            MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
            string sqlstring = "select * from gare_destinatari where id_gara=@idgara ";
            MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sqlstring, Conn);
            da.SelectCommand.Parameters.AddWithValue("@idgara", idgara);
            da.Fill(Table);
            Conn.Close();
            return Table;
        }
        /// <summary>
        /// Returns the number of rows deleted on the master. A result of 0 means nothing matched,
        /// and in that case nothing is sent to the shops.
        /// </summary>
        public int elimina_gara(int idgara)
        {
            MySql.Data.MySqlClient.MySqlConnection Conn = null;
            string sqlstring = "";
            bool is_ok = false;
            int ris = 0;
            try
            {
                VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
                Conn = c.connect_master(ip_server);

                //cancello il record corrente, in modo che faccio eseguire *******IL DELETE IN CASCADE*****  anche nei negozi/////
                //cosi anche il negozio svuota le tabelle figlie
                sqlstring = "delete from gare where id='" + idgara.ToString() + "';";
                // Only the parent row is deleted by this statement, and the same text is reused
                // below for the mirrors.
                MySql.Data.MySqlClient.MySqlCommand myCommand = new MySql.Data.MySqlClient.MySqlCommand(sqlstring, Conn);
                ris = myCommand.ExecuteNonQuery();
                if (ris != 0)
                {
                    is_ok = true;
                }
                myCommand.Dispose();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {
                Conn.Close();
            }
            //se lo cancello dalla tabella gare allora devo cancellarlo anche dai database locali
            if (is_ok)
            {
                // This runs after the finally block, so the master connection is already closed.
                // An exception here reaches the caller after the master delete has already taken
                // effect.
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sqlstring);
            }
            return ris;
        }
    }
}
