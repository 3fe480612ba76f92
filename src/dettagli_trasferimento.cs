/*
 * Holds one transfer line as plain fields: item code, quantity, computed cost, description, IMEI
 * and VAT rates, with no behavior.
 */
namespace AlraLix
{
    public class dettagli_trasferimento
    {
        public string codice = "";
        public int qta = 0;
        public double costo_calcolato = 0;
        public string descrizione = "";
        public string imei = "";
        string iva_acquisto = "";
        public string iva_vendita = "";
        decimal aliquota_acquisto = 0;
        decimal aliquota_vendita = 0;
        decimal costo = 0;
        decimal prezzo = 0;
       


    }
}
