// Stand-in for the price-list and target server of the operators' price lists (LISTINI_ZALROVIA.asmx,
// AlraLix.ws_target), price-list half: the lists of each operator with their lines, and the operators'
// offers with their articles and savings values, read with parameterised SQL from the stand-in's own
// schema listini_zalrovia (listini_zalrovia.sql beside this file) on this machine's database (appSettings
// ip_server of web.config). Every answer is a DataSet compressed with the library's CompressData, as the
// library decompresses it; the web targets are in TargetWeb.cs.
using System;
using System.Configuration;
using System.Data;
using System.Web.Services;
using MySql.Data.MySqlClient;
using VodaPcConnection;

namespace Servizi
{
    [WebService(Namespace = "http://tempuri.org/")]
    public partial class LISTINI_ZALROVIA : WebService
    {
        const string listini = "select id,tipo,titolo,valido_dal,operatore from listini_zalrovia.listini where operatore=@p0 order by id";
        const string dettagli = "select Codice,ean,Descrizione,costo,Prezzo,street_price,famiglia,Categoria,marca,scontrino,imei,jit,iva_vendita,iva_acquisto,altri_codici,codice_fatturazione" +
            " from listini_zalrovia.dettagli_listini where id_listino=@p1 and id_listino in (select id from listini_zalrovia.listini where operatore=@p0)";
        const string offerte = "select id,id_promo,titolo_promo,titolo,dal_promo,al_promo,sempre_attiva,data_aggiornamento,visibile,forza_flag,emetti_ddt,pagamenti_Tre" +
            " from listini_zalrovia.offerte where operatore=@p0 and data_aggiornamento>@p1 and (sempre_attiva=1 or al_promo>=curdate()) order by id";
        const string articoli = "select id,codice,tipo,step,principale,imei,scontrino,sim,fatturads,richiedi_sempre_dati,tel,premio,cliente_pda,sconto,upfront,prezzo,prezzo_dinamico,vendita,is_opzione,min_step,max_step,titolo_step,classificazioni_opzione" +
            " from listini_zalrovia.articoli_offerte where id_offerta=@p1 and id_offerta in (select id from listini_zalrovia.offerte where operatore=@p0) order by id;" +
            "select s.id_artpremio,s.idsalvadanaio,s.valore,s.codice from listini_zalrovia.salvadanai_articoli as s join listini_zalrovia.articoli_offerte as a on a.id=s.id_artpremio" +
            " where a.id_offerta=@p1 and a.id_offerta in (select id from listini_zalrovia.offerte where operatore=@p0)";

        [WebMethod] public byte[] get_listini() { return Dati(listini, "GALROTRO"); }
        [WebMethod] public byte[] get_listini_tim() { return Dati(listini, "TIM"); }
        [WebMethod] public byte[] get_listini_wind3() { return Dati(listini, "WIND3"); }
        [WebMethod] public byte[] get_listini_fastweb() { return Dati(listini, "FASTWEB"); }
        [WebMethod] public byte[] get_listini_systemaitalia() { return Dati(listini, "SYSTEMAITALIA"); }
        [WebMethod] public byte[] get_listini_sbsangelia() { return Dati(listini, "SBS ANGELIA"); }

        [WebMethod] public byte[] get_dettagli_listini(string id) { return Dati(dettagli, "GALROTRO", id); }
        [WebMethod] public byte[] get_dettagli_listini_tim(string id) { return Dati(dettagli, "TIM", id); }
        [WebMethod] public byte[] get_dettagli_listini_wind3(string id) { return Dati(dettagli, "WIND3", id); }
        [WebMethod] public byte[] get_dettagli_listini_fastweb(string id) { return Dati(dettagli, "FASTWEB", id); }
        [WebMethod] public byte[] get_dettagli_listini_systemaitala(string id) { return Dati(dettagli, "SYSTEMAITALIA", id); }
        [WebMethod] public byte[] get_dettagli_listini_sbsangelia(string id) { return Dati(dettagli, "SBS ANGELIA", id); }

        /// <summary>The server's clock: the offers changed after it come with the next download.</summary>
        [WebMethod] public string get_syncro_time() { return DateTime.Now.ToString("yyyyMMddHHmmss"); }

        [WebMethod] public byte[] get_listinipromo_attivi_galrotro_sudata(string last_update) { return Dati(offerte, "GALROTRO", DateTime.ParseExact(last_update, "yyyyMMddHHmmss", null)); }
        [WebMethod] public byte[] get_listinipromo_attivi_tim_sudata(string last_update) { return Dati(offerte, "TIM", DateTime.ParseExact(last_update, "yyyyMMddHHmmss", null)); }
        [WebMethod] public byte[] get_listinipromo_attivi_wind3_sudata(string last_update) { return Dati(offerte, "WIND3", DateTime.ParseExact(last_update, "yyyyMMddHHmmss", null)); }
        [WebMethod] public byte[] get_listinipromo_attivi_fastweb_sudata(string last_update) { return Dati(offerte, "FASTWEB", DateTime.ParseExact(last_update, "yyyyMMddHHmmss", null)); }

        [WebMethod] public byte[] get_articoli_listino(string idlistino) { return Dati(articoli, "GALROTRO", idlistino); }
        [WebMethod] public byte[] get_articoli_listino_tim(string idlistino) { return Dati(articoli, "TIM", idlistino); }
        [WebMethod] public byte[] get_articoli_listino_wind3(string idlistino) { return Dati(articoli, "WIND3", idlistino); }
        [WebMethod] public byte[] get_articoli_listino_fastweb(string idlistino) { return Dati(articoli, "FASTWEB", idlistino); }

        /// <summary>The tables of the query (one a select) with values @p0, @p1, compressed.</summary>
        byte[] Dati(string sql, string operatore, object valore = null)
        {
            DataSet ds = new DataSet("listini");
            using (MySqlConnection cn = new Connessione().connect_master(ConfigurationManager.AppSettings["ip_server"]))
            {
                MySqlDataAdapter adapt = new MySqlDataAdapter(sql, cn);
                adapt.SelectCommand.Parameters.AddWithValue("@p0", operatore);
                adapt.SelectCommand.Parameters.AddWithValue("@p1", valore);
                adapt.Fill(ds);
            }
            return CompressData.CompressData.CompressDataset(ds);
        }
    }
}
