using System;
using System.Collections;
using System.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace AlraLix
{
    /// <summary>
    /// Legame tra un ordine e il documento che lo evade (documenti_ordini: iddocmaster/idmaster =
    /// ordine, iddoccentro/idcentro = documento) e stato dell'ordine in carscar.concluso, con le
    /// stesse regole di zalrovia_pdv.ordine_pdv. Lavora sulle transazioni del documento: trans sul
    /// centrale, trans_magazzino sul negozio (null per un documento escluso dal magazzino: allora
    /// si lavora solo sul centrale); le istruzioni del negozio vanno in elenco_script (o in sql
    /// quando elenco_script e' null) per il negozio remoto.
    /// </summary>
    public class ordine
    {
        string ip_server = "";
        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        daticentri obj_magazzino = null;
        documento obj_documento = null;

        public ordine(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi, daticentri magazzino, documento doc)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
            obj_magazzino = magazzino;
            obj_documento = doc;
        }

        /// <summary>
        /// Lega il documento all'ordine che ha sbloccato (id_ordine_sbloccato, id_centro_ordine_sbloccato).
        /// </summary>
        public void inserisci_associazione_ordine_documento(MySqlTransaction trans, MySqlTransaction trans_magazzino, ref ArrayList elenco_script)
        {
            string sql = "insert into documenti_ordini(iddocmaster,iddoccentro,idmaster,idcentro) values(" + obj_documento.id_ordine_sbloccato.ToString() +
                "," + obj_documento.id.ToString() + "," + obj_documento.id_centro_ordine_sbloccato.ToString() + "," + obj_documento.id_centro.ToString() + ")";
            esegui_centrale_e_negozio(sql, trans, trans_magazzino, ref elenco_script);
        }

        /// <summary>
        /// Stato dell'ordine dalle sue righe nel negozio (nel centrale senza negozio): SI se ogni riga e' arrivata (qtaarr >= qta),
        /// NO se non e' arrivato niente, altrimenti PARZIALE.
        /// </summary>
        public void calcola_stato_ordine(string id, string idcentro, MySqlTransaction trans, MySqlTransaction trans_magazzino, ref ArrayList elenco_script)
        {
            MySqlTransaction trans_righe = trans_magazzino ?? trans;
            MySqlCommand command_magazzino = new MySqlCommand();
            command_magazzino.Connection = trans_righe.Connection;
            command_magazzino.Transaction = trans_righe;
            command_magazzino.CommandText = "select qta,qtaarr from dettagli_carscar where codiceordine=@id and idcentro=@idcentro";
            command_magazzino.Parameters.AddWithValue("@id", id);
            command_magazzino.Parameters.AddWithValue("@idcentro", idcentro);
            int caricati = 0;
            bool righe_aperte = false;
            MySqlDataReader dr = command_magazzino.ExecuteReader();
            while (dr.Read())
            {
                int qta = Convert.IsDBNull(dr["qta"]) ? 0 : Convert.ToInt32(dr["qta"]);
                int qta_arr = Convert.IsDBNull(dr["qtaarr"]) ? 0 : Convert.ToInt32(dr["qtaarr"]);
                caricati += qta_arr;
                if (qta > qta_arr)
                    righe_aperte = true;
            }
            dr.Close();

            string concluso = "SI";
            if (righe_aperte && caricati == 0)
                concluso = "NO";
            else if (righe_aperte && caricati > 0)
                concluso = "PARZIALE";
            string sql = "update carscar set concluso='" + concluso + "' where id=" + Convert.ToInt64(id).ToString() + " and idcentro=" + Convert.ToInt32(idcentro).ToString();
            esegui_centrale_e_negozio(sql, trans, trans_magazzino, ref elenco_script);
        }

        /// <summary>
        /// Toglie il legame tra il documento (id, idcentro) e l'ordine che aveva sbloccato.
        /// </summary>
        public void cancella_associazione_ordine_documento(string id, string idcentro, MySqlTransaction trans, MySqlTransaction trans_magazzino, ref ArrayList elenco_script)
        {
            string sql = "delete from documenti_ordini where iddocmaster=" + obj_documento.id_ordine_sbloccato.ToString() + " and iddoccentro=" + Convert.ToInt64(id).ToString() +
                " and idmaster=" + obj_documento.id_centro_ordine_sbloccato.ToString() + " and idcentro=" + Convert.ToInt32(idcentro).ToString();
            esegui_centrale_e_negozio(sql, trans, trans_magazzino, ref elenco_script);
        }

        private void esegui_centrale_e_negozio(string sql, MySqlTransaction trans, MySqlTransaction trans_magazzino, ref ArrayList elenco_script)
        {
            MySqlCommand command = new MySqlCommand(sql, trans.Connection, trans);
            command.ExecuteNonQuery();

            if (trans_magazzino == null)
                return;
            MySqlCommand command_magazzino = new MySqlCommand(sql, trans_magazzino.Connection, trans_magazzino);
            command_magazzino.ExecuteNonQuery();
            if (elenco_script != null)
                elenco_script.Add(new script_sql(sql, obj_magazzino.ip_remoto));
            else
                new DB_Utility(ip_server, elenco_negozi).scriviInSql(sql, trans, obj_magazzino.ip_remoto);
        }
    }
}
