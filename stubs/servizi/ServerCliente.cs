// Stand-in for the server of the company (Service_ZalroVia_Server.asmx) that the shops call: each
// method runs the library's own server-side code, or the same SQL the shop mirrors, on this machine's
// database (appSettings ip_server of web.config): the reservations kept on the server side are those of
// the central schema npuntocassa.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Web.Services;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace Servizi
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class Service1 : WebService
    {
        string ip_server = ConfigurationManager.AppSettings["ip_server"];

        DataTable negozi()
        {
            return new daticentri().dammi_elenco_negozi(ip_server);
        }

        [WebMethod]
        public DataTable dammi_jit_daaltripdv(string dal, string al, int codice_negozio)
        {
            DataTable dt = new Jit(ip_server, negozi(), negozi()).dammi_jit_daaltripdv(dal, al, codice_negozio);
            dt.TableName = "jit";
            return dt;
        }

        [WebMethod]
        public bool blocca_imei(string idcentro, string imei, string codice, string id_operatore, string operatore, string id_prenotazione)
        {
            return esegui("insert into prenotazione_imei(id,data_prenotazione,imei_prenotato,idcentro_prenota,idoperatore_prenota,codice,operatore) values(@id,now(),@imei,@idcentro,@idoperatore,@codice,@operatore);" +
                "update imei_caricati set stato=-1,prenotato=1,data_prenotazione=now(),id_prenotazione=@id where imei=@imei", idcentro, imei, codice, id_operatore, operatore, id_prenotazione);
        }

        [WebMethod]
        public bool sblocca_imei(string idcentro, string imei, string codice, string id_operatore, string operatore, string id_prenotazione)
        {
            return esegui("update prenotazione_imei set operatore_sblocca=@operatore,prenotazione_sbloccata=1,data_sblocco=now(),idoperatore_sblocca=@idoperatore where id=@id;" +
                "update imei_caricati set stato=1,id_prenotazione=null where imei=@imei", idcentro, imei, codice, id_operatore, operatore, id_prenotazione);
        }

        [WebMethod]
        public int trasferimento_vendita_altropdv(string id, string idcentro, string[] elenco_articoli, string idcentro_altropdv, string idoperatore, string operatore, string codice_iva, string tipodoc)
        {
            return new UtilityServer(ip_server, negozi(), negozi()).trasferimento_Vendita_altropdv(id, idcentro, new List<string>(elenco_articoli), idcentro_altropdv, idoperatore, operatore, codice_iva, tipodoc);
        }

        bool esegui(string sql, string idcentro, string imei, string codice, string id_operatore, string operatore, string id_prenotazione)
        {
            using (MySqlConnection cn = new Connessione().connect_master(ip_server))
            {
                MySqlCommand cm = new MySqlCommand(sql, cn);
                cm.Parameters.AddWithValue("@id", id_prenotazione);
                cm.Parameters.AddWithValue("@imei", imei);
                cm.Parameters.AddWithValue("@idcentro", idcentro);
                cm.Parameters.AddWithValue("@idoperatore", id_operatore);
                cm.Parameters.AddWithValue("@codice", codice);
                cm.Parameters.AddWithValue("@operatore", operatore);
                return cm.ExecuteNonQuery() > 0;
            }
        }
    }
}
