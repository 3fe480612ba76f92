// Stand-in for the web-target half of the price-list and target server (LISTINI_ZALROVIA.asmx, the
// library's AlraLix.ws_target): ricevi_target keeps each target data set it receives as
// FOLDER/target_N.xml (the data set with its schema, N the new web id) with one more table WEB (web id,
// id of the target, id of the target it replaces, versione_web = how many sets of that target were
// received so far, id_operatore, id_tipologia, soglie_fisse, title and end date); dammi_target_attivi,
// dammi_target and dammi_soglie_target answer from those files, in the form target_web reads. Every
// method refuses a password other than the one the library sends.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.Services;

namespace Servizi
{
    public partial class LISTINI_ZALROVIA : WebService
    {
        const string pwd_target = "WS_PASSWORD_PLACEHOLDER";

        static void controlla_pwd_target(string pwd)
        {
            if (pwd != pwd_target)
                throw new UnauthorizedAccessException("password errata");
        }

        static string file_target(string id) { return Path.Combine(Ospite.cartella, "target_" + id + ".xml"); }

        /// <summary>A kept data set (empty when there is no such file).</summary>
        static DataSet leggi_target(string file)
        {
            DataSet ds = new DataSet();
            if (File.Exists(file))
                ds.ReadXml(file, XmlReadMode.ReadSchema);
            return ds;
        }

        /// <summary>The kept data sets, each with its WEB row.</summary>
        static List<DataSet> target_ricevuti()
        {
            List<DataSet> elenco = new List<DataSet>();
            foreach (string f in Directory.GetFiles(Ospite.cartella, "target_*.xml"))
                elenco.Add(leggi_target(f));
            return elenco;
        }

        [WebMethod]
        public string ricevi_target(string pwd, byte[] target, string id_operatore, string id_tipologia, bool soglie_fisse)
        {
            controlla_pwd_target(pwd);
            DataSet ds = CompressData.CompressData.DecompressData(target);
            if (ds.Tables["PREMI"] == null)
                return "";
            DataRow[] premio = ds.Tables["PREMI"].Select("codice_target<>''");
            if (premio.Length == 0)
                return "";
            string id_premio = premio[0]["id"].ToString();
            List<DataSet> ricevuti = target_ricevuti();
            string id_premio_old = "";
            if (ds.Tables["ASSOCIAZIONE_TARGET"] != null)
                foreach (DataRow r in ds.Tables["ASSOCIAZIONE_TARGET"].Select("id_premio='" + id_premio + "'"))
                    id_premio_old = r["id_premio_old"].ToString();

            DataTable web = new DataTable("WEB");
            foreach (string c in new[] { "id", "id_premio", "id_premio_old", "versione_web", "id_operatore", "id_tipologia", "soglie_fisse", "titolo", "data_al" })
                web.Columns.Add(c);
            string id = (ricevuti.Count + 1).ToString();
            int versione = ricevuti.Count(r => r.Tables["WEB"].Rows[0]["id_premio"].ToString() == id_premio) + 1;
            web.Rows.Add(id, id_premio, id_premio_old, versione.ToString(), id_operatore, id_tipologia, soglie_fisse.ToString(),
                premio[0]["titolo"].ToString(), premio[0]["data_al"].ToString());
            ds.Tables.Add(web);
            ds.WriteXml(file_target(id), XmlWriteMode.WriteSchema);
            return id;
        }

        /// <summary>The last version of each target received (of that type; 0 = all types); with
        /// solo_attivi only those whose period has not ended.</summary>
        [WebMethod]
        public DataTable dammi_target_attivi(int id_tipologia, bool solo_attivi, string pwd)
        {
            controlla_pwd_target(pwd);
            DataTable dt = new DataTable("TARGET_ATTIVI");
            foreach (string c in new[] { "id", "id_premio", "id_premio_old", "versione_web", "id_tipologia", "titolo" })
                dt.Columns.Add(c);
            List<DataRow> ultimi = target_ricevuti().Select(r => r.Tables["WEB"].Rows[0])
                .GroupBy(r => r["id_premio"].ToString())
                .Select(g => g.OrderBy(r => Convert.ToInt32(r["versione_web"])).Last()).ToList();
            foreach (DataRow r in ultimi.OrderBy(r => Convert.ToInt32(r["id"])))
            {
                if (id_tipologia != 0 && r["id_tipologia"].ToString() != id_tipologia.ToString())
                    continue;
                if (solo_attivi && r["data_al"].ToString() != "" && Convert.ToDateTime(r["data_al"]) < DateTime.Today)
                    continue;
                dt.Rows.Add(r["id"], r["id_premio"], r["id_premio_old"], r["versione_web"], r["id_tipologia"], r["titolo"]);
            }
            return dt;
        }

        /// <summary>The kept set N with the names the receiver reads, versione_web and soglie_fisse on
        /// its PREMI rows, and the piggy banks its rows name (SALVADANAI_TARGET).</summary>
        [WebMethod]
        public byte[] dammi_target(string pwd, string id_target)
        {
            controlla_pwd_target(pwd);
            DataSet ds = leggi_target(file_target(id_target));
            if (ds.Tables["WEB"] == null)
                return CompressData.CompressData.CompressDataset(ds);
            DataRow web = ds.Tables["WEB"].Rows[0];
            ds.Tables.Remove("WEB");
            foreach (string[] nomi in new[] { new[] { "CONTRIBUTO_PREMIO", "CONTRIBUTO_PREMI" }, new[] { "SOGLIE_TARGET_WEB", "SOGLIE_TARGET_NEW" },
                new[] { "VALENZA_SERVIZI_TARGET_WEB", "VALENZA_SERVIZI_NEW" } })
                if (ds.Tables[nomi[0]] != null)
                    ds.Tables[nomi[0]].TableName = nomi[1];
            foreach (string nome in new[] { "PREMI", "GRUPPI_TARGET", "CONTRIBUTO_PREMI", "ARTICOLI_PREMI", "ARTICOLI_PREMI_SALVADANAI", "SOGLIE_TARGET",
                "SOGLIE_TARGET_NEW", "CLASSIFICAZIONI_SOGLIE", "VALENZA_SERVIZI", "VALENZA_SERVIZI_NEW", "EXTRAGARA", "EXTRAGARA_DETTAGLI", "ASSOCIAZIONE_TARGET" })
                if (ds.Tables[nome] == null)
                    ds.Tables.Add(nome);

            DataTable premi = ds.Tables["PREMI"];
            foreach (string c in new[] { "versione_web", "soglie_fisse", "id_promo_web" })
                if (!premi.Columns.Contains(c))
                    premi.Columns.Add(c);
            foreach (DataRow r in premi.Rows)
            {
                r["versione_web"] = web["versione_web"];
                r["soglie_fisse"] = Convert.ToBoolean(web["soglie_fisse"]);
                r["id_promo_web"] = r["id"];
            }

            DataTable salvadanai = ds.Tables.Add("SALVADANAI_TARGET");
            salvadanai.Columns.Add("salvadanaio");
            List<string> usati = new List<string>();
            if (ds.Tables["ARTICOLI_PREMI_SALVADANAI"].Columns.Contains("idsalvadanaio"))
                usati.AddRange(ds.Tables["ARTICOLI_PREMI_SALVADANAI"].Rows.Cast<DataRow>().Select(r => r["idsalvadanaio"].ToString()));
            if (ds.Tables["GRUPPI_TARGET"].Columns.Contains("id_salvadanaio"))
                usati.AddRange(ds.Tables["GRUPPI_TARGET"].Rows.Cast<DataRow>().Select(r => r["id_salvadanaio"].ToString()));
            foreach (string s in usati.Where(s => s != "" && s != "0" && s != "$F$").Distinct())
                salvadanai.Rows.Add(s);
            return CompressData.CompressData.CompressDataset(ds);
        }

        /// <summary>The web-model thresholds (SOGLIE_TARGET_WEB) kept with set N.</summary>
        [WebMethod]
        public DataTable dammi_soglie_target(string pwd, string id_target)
        {
            controlla_pwd_target(pwd);
            DataTable dt = new DataTable();
            DataSet ds = leggi_target(file_target(id_target));
            if (ds.Tables["SOGLIE_TARGET_WEB"] != null)
                dt = ds.Tables["SOGLIE_TARGET_WEB"].Copy();
            dt.TableName = "SOGLIE_TARGET";
            return dt;
        }
    }
}
