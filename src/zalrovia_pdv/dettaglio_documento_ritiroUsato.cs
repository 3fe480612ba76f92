/*
 * Data holder for one line of a ritiro-usato document; inserisci_documento_caricoRitiroUsato reads
 * its fields to write stock, serial and dettagli_carscar rows.
 */
using System.Collections.Generic;

namespace AlraLix.zalrovia_pdv
{
    public class dettaglio_documento_ritiroUsato
    {
        public string codice_ = "";
        public string descrizione = "";
        public int qta = 0;
        public int id_riga = 0;
        public decimal costo = 0;
        /// <summary>
        /// Each entry is either a bare serial or "serial;date;id;centre;cost;warehouse" carrying
        /// first-purchase data, as the insert method splits it.
        /// </summary>
        public List<string> seriali = new List<string>();
        public string codiceiva = "";
        public int aliquota_iva = 0;
        public string operatore = "";
        public string scontop_ordine = "0";
        public decimal scontov_ordine = 0;

        public dettaglio_documento_ritiroUsato()
        {

        }
    }
}
