/*
 * Reads and writes rows of the target_extragara_dettagli table, each instance carrying one row's
 * column values as public strings. The server address and store table given to the constructor are
 * shared by both methods: each opens a master connection from ip_server and then hands the exact
 * SQL text it ran to DB_Utility.scriviSqlInLocale. Deleting works by row id, while inserting
 * writes a whole list of details under one extragara id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Data.Odbc;
using VodaPcConnection;
using System.Data;
using System.Net.Mail;
using TenTec.Windows.iGridLib;
using BarcodeLib;
using System.Web.Services;
using Spire.Pdf;
using System.Web.Services.Discovery;
using System.Xml.Serialization;

namespace AlraLix
{
    public  class target_extragara_dettagli
    {
        /// <summary>
        /// Server address for every master connection and DB_Utility call made by this instance.
        /// </summary>
        string ip_server = "";
        DataTable elenco_negozi = null;

        public string id = "";
        public string id_pista = "";
        public string id_servizio = "";
        public string operazione1 = "";
        public string valore1 = "";
        public string operazione2 = "";
        public string valore2 = "";
        public string logical_op = "";
        public string operazione_concatenazione = "";
        /// <summary>
        /// Not read by the insert method, which takes the extragara id as a parameter instead.
        /// </summary>
        public string id_extragara = "";
        public string id_riga = "";
        public string tipo = "";
        public string id_target = "";
        public string alias = "";

        public target_extragara_dettagli(string ip_server,DataTable elenco_negozi)
        {
            this.ip_server = ip_server;
            this.elenco_negozi = elenco_negozi;
        }

        /// <summary>
        /// Removes one detail row on the master, then passes the same query text to the local
        /// replay.
        /// </summary>
        public void delete_extragara_dettaglio(string id_dettaglio)
        {
            MySqlConnection conn_master = new Connessione().connect_master(ip_server);
            MySqlCommand command_master = conn_master.CreateCommand();
            // A null id is escaped as an empty string, so the query then matches only rows whose
            // id is ''.
            string query_elimina = "delete from target_extragara_dettagli where id='" + MySqlHelper.EscapeString(id_dettaglio ?? "") + "'";
            command_master.CommandText = query_elimina;
            command_master.ExecuteNonQuery();
            new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query_elimina);

            conn_master.Close();
        }

        /// <summary>
        /// Each detail is written as its own INSERT on one shared connection; an empty list opens
        /// and closes the connection without writing anything.
        /// </summary>
        public void inserisci_extragara_dettagli(List<target_extragara_dettagli> dettagli,string id_extra_gara)
        {
            MySqlConnection conn1 = new Connessione().connect_master(ip_server);
            foreach (var dettaglio in dettagli)
            {
                List<Statement> stt = new List<Statement>();
                // The id_extra_gara argument takes the place of each detail's own id_extragara
                // field, so every row in the list is linked to the same parent.
                stt.Add(new Statement(id_extra_gara, "id_extragara", typeof(string)));
                stt.Add(new Statement(dettaglio.id_riga, "id_riga", typeof(string)));
                stt.Add(new Statement(dettaglio.tipo, "tipo", typeof(string)));
                stt.Add(new Statement(dettaglio.id_target, "id_target", typeof(string)));
                stt.Add(new Statement(dettaglio.id_pista, "id_pista", typeof(string)));
                stt.Add(new Statement(dettaglio.id_servizio, "id_servizio", typeof(string)));
                stt.Add(new Statement(dettaglio.operazione1, "operazione1", typeof(string)));
                stt.Add(new Statement(dettaglio.valore1, "valore1", typeof(string)));
                stt.Add(new Statement(dettaglio.operazione_concatenazione, "operazione_concatenazione", typeof(string)));
                stt.Add(new Statement(dettaglio.operazione2, "operazione2", typeof(string)));
                stt.Add(new Statement(dettaglio.valore2, "valore2", typeof(string)));
                stt.Add(new Statement(dettaglio.logical_op, "logical_op", typeof(string)));
                stt.Add(new Statement(dettaglio.alias, "alias", typeof(string)));
                
                MySqlCommand command_master1 = conn1.CreateCommand();
                // Statement.crea_insert builds the INSERT text from the column list above, and
                // that same text is then replayed locally.
                string query_seleziona1 = new Statement().crea_insert("target_extragara_dettagli", stt);
                command_master1.CommandText = query_seleziona1;
                command_master1.ExecuteNonQuery();
                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(query_seleziona1);
            }
            conn1.Close();
        }
    }
}
