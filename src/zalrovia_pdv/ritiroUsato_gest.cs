/*
 * Reporting queries that pair loads and sales of items by IMEI, read from
 * vendite_elaborazione_dettagli through the master connection for the stored ip. Each method
 * concatenates its SQL, fills a DataTable and returns it. Any exception is swallowed, so an empty
 * or partly filled table comes back. Date bounds are strings parsed with Convert.ToDateTime and
 * written as yyyyMMdd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;

namespace AlraLix.zalrovia_pdv
{
    public class ritiroUsato_gest
    {
        /// <summary>
        /// Server address given to connect_master by both queries.
        /// </summary>
        private string ip = "";
        private string nomedb = "";

        public ritiroUsato_gest(string ip, string nomedb)
        {
            this.ip = ip;
            this.nomedb = nomedb;
        }

        /// <summary>
        /// Returns load rows whose movement type has carico other than '=' and whose VAT code has
        /// usato=1. Each row carries the contact name, the article VAT rates and any
        /// usato_info_aggiuntive payment data. A LEFT JOIN adds the matching sale columns (suffix
        /// _v) by IMEI, which are NULL when no sale matches.
        /// </summary>
        public DataTable get_usato_acq_vend_(string dal, string al, List<int> idcentri_selezionati)
        {
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection conn = new VellevikPcConnection.Connessione().connect_master(ip);
                string select_sql = "select * from ";
                // REPLACE removes every ';' from the stored imei so the value can equal the sale
                // row's imei_v in the final join.
                select_sql += "(select ru_c.id, ru_c.idcentro, ru_c.magazzino, ru_c.documento, ru_c.numerodoc, ru_c.datadoc, ru_c.idoperatore, ru_c.operatore, ru_c.idcontatto, ru_c.idcentro_contatto, ru_c.codice, ru_c.descrizione,ru_c.pagamento,ru_c.iban, REPLACE(ru_c.imei, ';', '') as imei, ru_c.costo, CONCAT(ru_c.nome, ' ', ru_c.cognome) as cliente, a.iva_acquisto, a.iva";
                select_sql += " from ( select ru.*, c.nome, c.cognome from(select v.*,u.pagamento,u.iban from \tvendite_elaborazione_dettagli as v join tabella_iva as t on v.codiva=t.codice join tipo_movimenti as t2 on v.documento = t2.codice left join usato_info_aggiuntive as u on v.id=u.id_carscar and v.idcentro=u.idcentro_carscar WHERE tr=0 and (t2.carico <> '=' and t.usato = 1) ";
                if (!dal.Equals(""))
                    select_sql += " and datadoc>='" + Convert.ToDateTime(dal).ToString("yyyyMMdd") + "' ";
                if (!al.Equals(""))
                    select_sql += " and datadoc<='" + Convert.ToDateTime(al).ToString("yyyyMMdd") + "' ";
                // Starting with idcentro=0 keeps centre 0 in every result. For example, centres
                // [3,5] give "and (idcentro=0 or idcentro='3' or idcentro='5' ) ", and an empty
                // list gives "and (idcentro=0 ) ".
                String idcentriTemp = "and (idcentro=0 ";
                for (int i = 0; i < idcentri_selezionati.Count; i++)
                {
                    if (idcentriTemp.Equals(""))
                        idcentriTemp = "and (idcentro='" + idcentri_selezionati[i].ToString() + "' ";
                    else
                        idcentriTemp += "or idcentro='" + idcentri_selezionati[i].ToString() + "' ";
                }
                // idcentriTemp starts non-empty, so the centre clause is always appended here.
                if (!idcentriTemp.Equals(""))
                    select_sql += idcentriTemp + ") ";
                
                select_sql += ") as ru left join contatti as c on (ru.idcontatto = c.id and ru.idcentro_contatto = c.idcentro)";
                select_sql += ") as ru_c join articolo as a on ru_c.codice = a.codice) as acq ";
                select_sql += "LEFT JOIN";
                // Sale side: movement types with scarico other than '=' and usato VAT codes,
                // limited to rows with a non-empty imei and to the same centre clause.
                select_sql += " (select id as id_v, idcentro as idcentro_v, magazzino as magazzino_v,documento as documento_v,numerodoc as numerodoc_v,datadoc as datadoc_v,idoperatore as idoperatore_v,operatore as operatore_v, imei as imei_v,v.prezzo as prezzo_v from vendite_elaborazione_dettagli  as v join tabella_iva as t on v.codiva=t.codice join tipo_movimenti as t2 on v.documento = t2.codice WHERE tr=0 and (t2.scarico <> '=' and t.usato = 1) ";
                select_sql += " and imei<>'' ";
                // Only the lower date bound applies to sales, so a sale dated after al still pairs
                // with a load inside the range.
                if (!dal.Equals(""))
                    select_sql += " and datadoc>=" + Convert.ToDateTime(dal).ToString("yyyyMMdd") + " ";
                if (!idcentriTemp.Equals(""))
                    select_sql += idcentriTemp + ") ";
                select_sql += " ) as vend on acq.imei = vend.imei_v";

                MySqlDataAdapter da = new MySqlDataAdapter(select_sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex) { }

            return dt;
        }

        /// <summary>
        /// Starts from sales: rows with documento 'CO' and a non-empty imei within the dates and
        /// centres. These are inner-joined by IMEI to all usato load rows regardless of date or
        /// centre, so a sale with no matching load is dropped.
        /// </summary>
        public DataTable get_usato_vend_acq(string dal, string al, List<int> idcentri_selezionati)
        {
            DataTable dt = new DataTable();

            try
            {
                MySqlConnection conn = new VellevikPcConnection.Connessione().connect_master(ip);
                string select_sql = "select * from ";
                select_sql += " (select id as id_v, idcentro as idcentro_v, magazzino as magazzino_v,documento as documento_v,numerodoc as numerodoc_v,datadoc as datadoc_v,idoperatore as idoperatore_v,operatore as operatore_v, imei as imei_v,prezzo as prezzo_v from vendite_elaborazione_dettagli where documento = 'CO'";
                select_sql += " and imei<>'' ";
                if (!dal.Equals(""))
                    select_sql += " and datadoc>=" + Convert.ToDateTime(dal).ToString("yyyyMMdd") + " ";
                if (!al.Equals(""))
                    select_sql += " and datadoc<='" + Convert.ToDateTime(al).ToString("yyyyMMdd") + "' ";
                // Starts empty: [3,5] gives "and (idcentro='3' or idcentro='5' )", and an empty
                // list adds no centre filter at all.
                String idcentriTemp = "";
                for (int i = 0; i < idcentri_selezionati.Count; i++)
                {
                    if (idcentriTemp.Equals(""))
                        idcentriTemp = "and (idcentro='" + idcentri_selezionati[i].ToString() + "' ";
                    else
                        idcentriTemp += "or idcentro='" + idcentri_selezionati[i].ToString() + "' ";
                }
                if (!idcentriTemp.Equals(""))
                    select_sql += idcentriTemp + ")";
                select_sql += ") as vend ";
                select_sql += "JOIN";
                select_sql += "(select ru_c.id, ru_c.idcentro, ru_c.magazzino, ru_c.documento, ru_c.numerodoc, ru_c.datadoc, ru_c.idoperatore, ru_c.operatore, ru_c.idcontatto, ru_c.idcentro_contatto, ru_c.codice, ru_c.descrizione, REPLACE(ru_c.imei, ';', '') as imei, ru_c.costo, CONCAT(ru_c.nome, ' ', ru_c.cognome) as cliente, a.iva_acquisto, a.iva";
                select_sql += " from (select ru.*, c.nome, c.cognome from";
                // Unlike get_usato_acq_vend_, this load side carries no pagamento/iban columns and
                // has no date or centre filter.
                select_sql += " (select v.* from vendite_elaborazione_dettagli as v join tabella_iva as t on v.codiva=t.codice join tipo_movimenti as t2 on v.documento = t2.codice WHERE tr=0 and (t2.carico <> '=' and t.usato = 1) ) as ru";
                select_sql += " left join contatti as c on (ru.idcontatto = c.id and ru.idcentro_contatto = c.idcentro)";
                select_sql += ") as ru_c join articolo as a on ru_c.codice = a.codice) as acq ";
                select_sql += "on acq.imei = vend.imei_v";

                MySqlDataAdapter da = new MySqlDataAdapter(select_sql, conn);
                da.Fill(dt);
                conn.Close();
            }
            catch (Exception ex) { }

            return dt;
        }
    }
}
