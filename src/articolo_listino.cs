/*
 * A plain data holder for one price-list item: public fields with empty-string, zero or false
 * defaults and no methods, so callers fill and read the fields directly.
 */
using MySql.Data.MySqlClient;
using System.Windows.Forms;

namespace AlraLix
{
    public class articolo_listino
    {
        public string id_listino = "";
        public string codice = "";
        public string descrizione = "";
        public string descrizione_scontrino = "";
        public string ean = "";
        /// <summary>
        /// prezzo, costo and street_price are decimals, while sconto and both iva fields are
        /// strings, so arithmetic on those needs a parse first.
        /// </summary>
        public decimal prezzo = 0;
        public decimal costo = 0;
        public string sconto = "";
        public string iva_acquisto = "";
        public string iva_vendita = "";
        public string codici_articoli = "";
        public decimal street_price = 0;
        public bool scontrino = false;
        public bool jit = false;
        public bool articolo_servizio = false;
        public bool imei = false;
        public string codice_fatturazione = "";
        public string gruppo = "";
        public string sottogruppo = "";
        public string marca = "";
        public int scorta_min = 0;
        public int scorta_max = 0;
        public int paystore = 0;
        public int velocè = 0;
        public int categoria_velocè = 0;
        public string link = "";
        public string descrizione_web_ = "";

    }
}
