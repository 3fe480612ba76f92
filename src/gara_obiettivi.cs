/*
 * Inserts and reads the targets of a competition in gare_obiettivi. A target is first inserted on
 * the master to get its id through last_insert_id(), and that id is stored in the id field. The
 * same row, with that explicit id, is then passed to DB_Utility.scriviSqlInLocale with the full
 * shop list. Reads are parameterised queries on the master.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlraLix
{
    public class gara_obiettivi
    {
        string ip_server = "";
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        /// <summary>
        /// Stays -1 until inserisci_obiettivo gets a positive id from the master.
        /// </summary>
        public int id = -1;
        public int id_gara = -1;
        public int id_riga = -1;
        public string titolo_obiettivo = "";
        public string tipo_obiettivo = "";
        /// <summary>
        /// Holds this target's detail rows. This class neither reads nor writes it; callers fill it
        /// and pass it to dettagli_obiettivo_gara.
        /// </summary>
        public List<dettagli_obiettivo_gara> lista_dettagli_obiettivo = null;

        public gara_obiettivi(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;
            this.elenco_negozi_tutti = elenco_tutti_negozi;
        }
        private static string esc(string valore)
        {
            return valore == null ? "" : MySql.Data.MySqlClient.MySqlHelper.EscapeString(valore);
        }
        public void inserisci_obiettivo()
        {
            try
            {
                VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
                MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
                MySql.Data.MySqlClient.MySqlCommand Comando = Conn.CreateCommand();

                string sqlstring = "insert into gare_obiettivi(id_gara,id_riga,tipo_obiettivo,titolo_obiettivo) ";
                // Apostrophes are removed from the type and title before escaping, so e.g. "Gara
                // d'estate" is stored as "Gara destate" on both the master and the mirrors.
                sqlstring += "values('" + id_gara.ToString() + "','" + id_riga.ToString() + "','" + esc(tipo_obiettivo.Replace("'", "")) + "','" + esc(titolo_obiettivo.Replace("'", "")) + "');select last_insert_id()";
                Comando.CommandText = sqlstring;
                id = Convert.ToInt32(Comando.ExecuteScalar());
                // The mirror insert is sent only when the master returned a positive id.
                if (id > 0)
                {
                    //scrivo in locale
                    sqlstring = "insert into gare_obiettivi(id,id_gara,id_riga,tipo_obiettivo,titolo_obiettivo) ";
                    sqlstring += "values('" + id.ToString() + "','" + id_gara.ToString() + "','" + id_riga.ToString() + "','" + esc(tipo_obiettivo.Replace("'", "")) + "','" + esc(titolo_obiettivo.Replace("'", "")) + "')";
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
        /// Returns every target of the given competition, filtered by id_gara.
        /// </summary>
        public DataTable dammi_obiettivi_gara(string idgara)
        {
            DataTable Table = new DataTable();
            VodaPcConnection.Connessione c = new VodaPcConnection.Connessione();
            MySql.Data.MySqlClient.MySqlConnection Conn = c.connect_master(ip_server);
            string sqlstring = "select * from gare_obiettivi where id_gara=@idgara ";
            MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sqlstring, Conn);
            da.SelectCommand.Parameters.AddWithValue("@idgara", idgara);
            da.Fill(Table);
            Conn.Close();
            return Table;
        }

    }
}
