/*
 * Loads, lists, saves and deletes extra-race rules kept in target_extragara, together with their
 * detail rows in target_extragara_dettagli. carica_extragara fills this object's public fields and
 * its dettagli list from the database. inserisci_extragara saves a rule by deleting any existing
 * copy, inserting it again, and then handing its details to target_extragara_dettagli. Each write
 * is also passed as SQL text to DB_Utility.scriviSqlInLocale, using the same server address and
 * shop table. Every method opens its own connection through connect_master.
 */
using System;
using System.Collections.Generic;
using MySql.Data;
using MySql.Data.MySqlClient;
using VellevikPcConnection;
using System.Data;

namespace AlraLix
{
    public class target_extragara
    {
        private string ip_server = "";

        /// <summary>
        /// Shop list taken at construction. This class only forwards it, to DB_Utility and to each
        /// target_extragara_dettagli object it creates.
        /// </summary>
        DataTable elenco_negozi = null;

        /// <summary>
        /// Public mirror of one target_extragara row. The fields are set by carica_extragara and
        /// start as empty strings until a row is loaded.
        /// </summary>
        public string id = "";
        public string id_target = "";
        public string titolo = "";
        public string valore = "";
        public string id_salvadanaio = "";
        public string valore_salvadanaio_effetto = "";
        public string operatore1 = "";
        public string valore1 = "";
        public string operatore2 = "";
        public string valore2 = "";
        public string logical_op = "";
        public string formula_salvadanaio_effetto = "";
        public string id_pista_compensobase = "";
        public string valore_compensobase_effetto = "";
        public string formula_compensobase_effetto = "";
        public string id_pista_premio = "";
        public string valore_premio_effetto = "";
        public string formula_premio_effetto = "";
        public string id_pista_totalepista = "";
        public string valore_totalepista_effetto = "";
        public string formula_totalepista_effetto = "";
        public string id_pista_attivazioni = "";
        public string valore_attivazioni_effetto = "";
        public string formula_attivazioni_effetto = "";

        /// <summary>
        /// One flag per kind of effect, loaded from the matching effetto_* columns; a NULL column
        /// loads as false.
        /// </summary>
        public bool effetto_valore = false;
        public bool effetto_salvadanaio = false;
        public bool effetto_compensobase = false;
        public bool effetto_premio = false;
        public bool effetto_totalepista = false;
        public bool effetto_attivazioni = false;

        /// <summary>
        /// Detail rows of the loaded rule, in id_riga order; carica_extragara replaces this list on
        /// each call.
        /// </summary>
        public List<target_extragara_dettagli> dettagli = new List<target_extragara_dettagli>();


        public target_extragara(string ip_server,DataTable elenco_negozi)
        {
            this.ip_server = ip_server;
            this.elenco_negozi = elenco_negozi;

        }

        /// <summary>
        /// Loads the rule with the given id into the fields, then loads its detail rows into
        /// dettagli. Both queries use one connection and one command.
        /// </summary>
        public void carica_extragara(string id_extragara)
        {
            MySqlConnection cn = new Connessione().connect_master(ip_server);

            string sql = "select * from target_extragara where id=@id_extragara";

            MySqlCommand cmd = cn.CreateCommand();

            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@id_extragara", id_extragara ?? "");

            MySqlDataReader rdr = cmd.ExecuteReader();
            // Each row read overwrites all fields. If several rows match, the last one wins; if
            // none match, the fields keep their earlier values.
            while (rdr.Read())
            {
                id_target = (Convert.IsDBNull(rdr["id_target"])) ? "" : Convert.ToString(rdr["id_target"]);
                titolo = (Convert.IsDBNull(rdr["titolo"])) ? "" : Convert.ToString(rdr["titolo"]);
                // Convert.ToBoolean works on the value the connector returns for the column, for
                // example a numeric 0/1.
                effetto_valore = (Convert.IsDBNull(rdr["effetto_valore"])) ? false : Convert.ToBoolean(rdr["effetto_valore"]);
                valore = (Convert.IsDBNull(rdr["valore"])) ? "" : Convert.ToString(rdr["valore"]);
                effetto_salvadanaio = (Convert.IsDBNull(rdr["effetto_salvadanaio"])) ? false : Convert.ToBoolean(rdr["effetto_salvadanaio"]);
                id_salvadanaio = (Convert.IsDBNull(rdr["id_salvadanaio"])) ? "" : Convert.ToString(rdr["id_salvadanaio"]);
                valore_salvadanaio_effetto = (Convert.IsDBNull(rdr["valore_salvadanaio_effetto"])) ? "" : Convert.ToString(rdr["valore_salvadanaio_effetto"]);
                operatore1 = (Convert.IsDBNull(rdr["operatore1"])) ? "" : Convert.ToString(rdr["operatore1"]);
                valore1 = (Convert.IsDBNull(rdr["valore1"])) ? "" : Convert.ToString(rdr["valore1"]);
                operatore2 = (Convert.IsDBNull(rdr["operatore2"])) ? "" : Convert.ToString(rdr["operatore2"]);
                valore2 = (Convert.IsDBNull(rdr["valore2"])) ? "" : Convert.ToString(rdr["valore2"]);
                logical_op = (Convert.IsDBNull(rdr["logical_op"])) ? "" : Convert.ToString(rdr["logical_op"]);
                formula_salvadanaio_effetto = (Convert.IsDBNull(rdr["formula_salvadanaio_effetto"])) ? "" : Convert.ToString(rdr["formula_salvadanaio_effetto"]);
                id_pista_compensobase = (Convert.IsDBNull(rdr["id_pista_compensobase"])) ? "" : Convert.ToString(rdr["id_pista_compensobase"]);
                valore_compensobase_effetto = (Convert.IsDBNull(rdr["valore_compensobase_effetto"])) ? "" : Convert.ToString(rdr["valore_compensobase_effetto"]);
                formula_compensobase_effetto = (Convert.IsDBNull(rdr["formula_compensobase_effetto"])) ? "" : Convert.ToString(rdr["formula_compensobase_effetto"]);
                effetto_compensobase = (Convert.IsDBNull(rdr["effetto_compensobase"])) ? false : Convert.ToBoolean(rdr["effetto_compensobase"]);
                id_pista_premio = (Convert.IsDBNull(rdr["id_pista_premio"])) ? "" : Convert.ToString(rdr["id_pista_premio"]);
                valore_premio_effetto = (Convert.IsDBNull(rdr["valore_premio_effetto"])) ? "" : Convert.ToString(rdr["valore_premio_effetto"]);
                formula_premio_effetto = (Convert.IsDBNull(rdr["formula_premio_effetto"])) ? "" : Convert.ToString(rdr["formula_premio_effetto"]);
                effetto_premio = (Convert.IsDBNull(rdr["effetto_premio"])) ? false : Convert.ToBoolean(rdr["effetto_premio"]);
                id_pista_totalepista = (Convert.IsDBNull(rdr["id_pista_totalepista"])) ? "" : Convert.ToString(rdr["id_pista_totalepista"]);
                valore_totalepista_effetto = (Convert.IsDBNull(rdr["valore_totalepista_effetto"])) ? "" : Convert.ToString(rdr["valore_totalepista_effetto"]);
                formula_totalepista_effetto = (Convert.IsDBNull(rdr["formula_totalepista_effetto"])) ? "" : Convert.ToString(rdr["formula_totalepista_effetto"]);
                effetto_totalepista = (Convert.IsDBNull(rdr["effetto_totalepista"])) ? false : Convert.ToBoolean(rdr["effetto_totalepista"]);
                id_pista_attivazioni = (Convert.IsDBNull(rdr["id_pista_attivazioni"])) ? "" : Convert.ToString(rdr["id_pista_attivazioni"]);
                valore_attivazioni_effetto = (Convert.IsDBNull(rdr["valore_attivazioni_effetto"])) ? "" : Convert.ToString(rdr["valore_attivazioni_effetto"]);
                formula_attivazioni_effetto = (Convert.IsDBNull(rdr["formula_attivazioni_effetto"])) ? "" : Convert.ToString(rdr["formula_attivazioni_effetto"]);
                effetto_attivazioni = (Convert.IsDBNull(rdr["effetto_attivazioni"])) ? false : Convert.ToBoolean(rdr["effetto_attivazioni"]);

            }
            // The first reader must be closed before ExecuteReader is called again, because a
            // MySQL connection allows only one open reader at a time.
            rdr.Close();

            //------------- carico i dettagli
            dettagli = new List<target_extragara_dettagli>();
            // The command keeps its @id_extragara parameter from the first query, so the new text
            // can use it without binding it again.
            sql = "select * from target_extragara_dettagli where id_extragara=@id_extragara order by id_riga asc";
            cmd.CommandText = sql;
            rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                // Each detail gets the same server address and shop list as this rule.
                target_extragara_dettagli d = new target_extragara_dettagli(ip_server,elenco_negozi);
                d.id = (Convert.IsDBNull(rdr["id"])) ? "" : Convert.ToString(rdr["id"]);
                // The rule id comes from the argument rather than from the row.
                d.id_extragara = id_extragara;
                d.id_riga = (Convert.IsDBNull(rdr["id_riga"])) ? "" : Convert.ToString(rdr["id_riga"]);
                d.tipo = (Convert.IsDBNull(rdr["id_riga"])) ? "" : Convert.ToString(rdr["tipo"]);
                d.id_target = (Convert.IsDBNull(rdr["id_target"])) ? "" : Convert.ToString(rdr["id_target"]);
                d.id_pista = (Convert.IsDBNull(rdr["id_pista"])) ? "" : Convert.ToString(rdr["id_pista"]);
                d.id_servizio = (Convert.IsDBNull(rdr["id_servizio"])) ? "" : Convert.ToString(rdr["id_servizio"]);
                d.operazione1 = (Convert.IsDBNull(rdr["operazione1"])) ? "" : Convert.ToString(rdr["operazione1"]);
                d.valore1 = (Convert.IsDBNull(rdr["valore1"])) ? "" : Convert.ToString(rdr["valore1"]);
                d.operazione_concatenazione = (Convert.IsDBNull(rdr["operazione_concatenazione"])) ? "" : Convert.ToString(rdr["operazione_concatenazione"]);
                d.operazione2 = (Convert.IsDBNull(rdr["operazione2"])) ? "" : Convert.ToString(rdr["operazione2"]);
                d.valore2 = (Convert.IsDBNull(rdr["valore2"])) ? "" : Convert.ToString(rdr["valore2"]);
                d.logical_op = (Convert.IsDBNull(rdr["logical_op"])) ? "" : Convert.ToString(rdr["logical_op"]);
                d.alias = (Convert.IsDBNull(rdr["alias"])) ? "" : Convert.ToString(rdr["alias"]);

                dettagli.Add(d);
                
            }
            rdr.Close();

            cn.Close();


        }

        /// <summary>
        /// Returns all rules of one target that belong to one company; if none match, the table has
        /// no rows.
        /// </summary>
        public DataTable dammi_extragare(string id_target,string azienda)
        {
            DataTable tab = new DataTable();

            MySqlConnection cn = new Connessione().connect_master(ip_server);

            string sql = "select * from target_extragara where id_target=@id_target and azienda=@azienda";

            MySqlDataAdapter a = new MySqlDataAdapter(sql, cn);
            a.SelectCommand.Parameters.AddWithValue("@id_target", id_target ?? "");
            a.SelectCommand.Parameters.AddWithValue("@azienda", azienda ?? "");
            a.Fill(tab);

            cn.Close();

            return tab;
        }

        /// <summary>
        /// Returns the raw detail rows of one rule. Unlike carica_extragara, no ORDER BY is
        /// applied.
        /// </summary>
        public DataTable dammi_dettagli_extragara(string id_extragara)
        {
            DataTable tab = new DataTable();

            MySqlConnection cn = new Connessione().connect_master(ip_server);

            string sql = "select * from target_extragara_dettagli where id_extragara=@id_extragara";

            MySqlDataAdapter a = new MySqlDataAdapter(sql, cn);
            a.SelectCommand.Parameters.AddWithValue("@id_extragara", id_extragara ?? "");
            a.Fill(tab);

            cn.Close();

            return tab;
        }

        /// <summary>
        /// Saves a rule and its details. A non-empty id other than "0" means an existing rule: it
        /// is deleted together with its details and then inserted again under the same id. For
        /// example, "12" deletes id 12 and inserts the rule with id=12, and the details are saved
        /// under "12". With "" or "0" the database assigns the id, for example 57, and the details
        /// are saved under "57". id_extragara_selezionato must not be null, because Equals is
        /// called on it.
        /// </summary>
        public void inserisci_extragara(string azienda, string id_extragara_selezionato, string id_target, string titolo, bool effetto_valore, string valore, bool effetto_salvadanaio, string id_salvadanaio, string valore_salvadanaio_effetto, string formula_salvadanaio_effetto, string operatore1, string valore1, string operatore2, string valore2, string logical_op, bool effetto_compensobase, string id_pista_compensobase, string valore_compensobase_effetto, string formula_compensobase_effetto, List<target_extragara_dettagli> dettagli, bool effetto_premio, string id_pista_premio, string valore_premio_effetto, string formula_premio_effetto, bool effetto_totalepista, string id_pista_totalepista, string valore_totalepista_effetto, string formula_totalepista_effetto, bool effetto_attivazioni, string id_pista_attivazioni, string valore_attivazioni_effetto, string formula_attivazioni_effetto)
        {
            MySqlConnection cn = new Connessione().connect_master(ip_server);

            MySqlCommand cmd = cn.CreateCommand();

            // The id is converted to int before it is put into the delete text, so a non-numeric
            // id throws FormatException before anything is deleted.
            if (!id_extragara_selezionato.Equals("") && !id_extragara_selezionato.Equals("0"))
            {
                int id_da_eliminare = Convert.ToInt32(id_extragara_selezionato);

                string sql = "delete from target_extragara where id=" + id_da_eliminare.ToString();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                // Each delete runs on the master first, and its exact SQL text is then passed to
                // scriviSqlInLocale.
                new DB_Utility(ip_server,elenco_negozi).scriviSqlInLocale(sql);

                sql = "delete from target_extragara_dettagli where id_extragara=" + id_da_eliminare.ToString();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);

            }

            //------------ inserimento target extra gara
            int idinserted = -1;

            // Each Statement pairs a value with its column name and a type. crea_insert turns the
            // whole list into one insert for target_extragara.
            List<Statement> elenco = new List<Statement>();
            bool chiave = false;
            // As at the delete step above, "0" means a new rule, so no key is written.
            if (!id_extragara_selezionato.Equals("") && !id_extragara_selezionato.Equals("0"))
            {
                elenco.Add(new Statement(id_extragara_selezionato, "id", typeof(string)));
                chiave = true;
            }
                
            elenco.Add(new Statement(azienda, "azienda", typeof(string)));
            elenco.Add(new Statement(id_target, "id_target", typeof(string)));
            elenco.Add(new Statement(titolo, "titolo", typeof(string)));

            // Flags are passed as bool.ToString() text ("True"/"False"), tagged with
            // typeof(Boolean).
            elenco.Add(new Statement(effetto_valore.ToString(), "effetto_valore", typeof(Boolean)));
            elenco.Add(new Statement(valore, "valore", typeof(string)));

            elenco.Add(new Statement(effetto_salvadanaio.ToString(), "effetto_salvadanaio", typeof(Boolean)));
            elenco.Add(new Statement(id_salvadanaio, "id_salvadanaio", typeof(string)));
            elenco.Add(new Statement(valore_salvadanaio_effetto, "valore_salvadanaio_effetto", typeof(string)));
            elenco.Add(new Statement(formula_salvadanaio_effetto, "formula_salvadanaio_effetto", typeof(string)));

            elenco.Add(new Statement(operatore1, "operatore1", typeof(string)));
            elenco.Add(new Statement(operatore2, "operatore2", typeof(string)));
            elenco.Add(new Statement(valore2, "valore2", typeof(string)));
            elenco.Add(new Statement(valore1, "valore1", typeof(string)));
            elenco.Add(new Statement(logical_op, "logical_op", typeof(string)));

            elenco.Add(new Statement(effetto_compensobase.ToString(), "effetto_compensobase", typeof(Boolean)));
            elenco.Add(new Statement(id_pista_compensobase, "id_pista_compensobase", typeof(string)));
            elenco.Add(new Statement(valore_compensobase_effetto, "valore_compensobase_effetto", typeof(string)));
            elenco.Add(new Statement(formula_compensobase_effetto, "formula_compensobase_effetto", typeof(string)));

            elenco.Add(new Statement(effetto_premio.ToString(), "effetto_premio", typeof(Boolean)));
            elenco.Add(new Statement(id_pista_premio, "id_pista_premio", typeof(string)));
            elenco.Add(new Statement(valore_premio_effetto, "valore_premio_effetto", typeof(string)));
            elenco.Add(new Statement(formula_premio_effetto, "formula_premio_effetto", typeof(string)));

            elenco.Add(new Statement(effetto_totalepista.ToString(), "effetto_totalepista", typeof(Boolean)));
            elenco.Add(new Statement(id_pista_totalepista, "id_pista_totalepista", typeof(string)));
            elenco.Add(new Statement(valore_totalepista_effetto, "valore_totalepista_effetto", typeof(string)));
            elenco.Add(new Statement(formula_totalepista_effetto, "formula_totalepista_effetto", typeof(string)));


            elenco.Add(new Statement(effetto_attivazioni.ToString(), "effetto_attivazioni", typeof(Boolean)));
            elenco.Add(new Statement(id_pista_attivazioni, "id_pista_attivazioni", typeof(string)));
            elenco.Add(new Statement(valore_attivazioni_effetto, "valore_attivazioni_effetto", typeof(string)));
            elenco.Add(new Statement(formula_attivazioni_effetto, "formula_attivazioni_effetto", typeof(string)));

            string sql2 = new Statement().crea_insert("target_extragara", elenco);

            // The insert and select last_insert_id() are sent as one command text, and
            // ExecuteScalar returns the id the database assigned to the new row.
            cmd.CommandText = sql2+ ";select last_insert_id()";

            idinserted = Convert.ToInt32(cmd.ExecuteScalar());

            // When the rule already had an id, that id is used instead of the value read back from
            // the database.
            if (!id_extragara_selezionato.Equals("") && !id_extragara_selezionato.Equals("0"))
                idinserted = Convert.ToInt32(id_extragara_selezionato);

            if (!chiave)
                elenco.Add(new Statement(idinserted.ToString(), "id", typeof(string))); //se non avevo un id ---- se avevo un id non ne ho bisogno

            // The insert is built again so that the text passed to scriviSqlInLocale has an
            // explicit id when one was assigned, and that copy then refers to the same id as the
            // master row.
            sql2 = new Statement().crea_insert("target_extragara", elenco);

            new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql2);

            cn.Close();

            //------------ inserimento dettagli extra gara
            target_extragara_dettagli e = new target_extragara_dettagli(ip_server, elenco_negozi);

            // The details are saved only after the rule's id is known and the rule's connection
            // has been closed. They are linked through the string form of idinserted.
            e.inserisci_extragara_dettagli(dettagli, idinserted.ToString());
            
        }

        /// <summary>
        /// Deletes the target_extragara row with the given id on the master, then passes the same
        /// SQL text to scriviSqlInLocale.
        /// </summary>
        public void delete_extragara(string id)
        {
            MySqlConnection cn = new Connessione().connect_master(ip_server);

            MySqlCommand cmd = cn.CreateCommand();

            // A null or non-numeric id throws here, before any SQL is sent.
            int id_da_eliminare = Convert.ToInt32(id);

            string sql = "delete from target_extragara where id=" + id_da_eliminare.ToString();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();

            new DB_Utility(ip_server, elenco_negozi).scriviSqlInLocale(sql);

            cn.Close();

        }
        
    }
}
