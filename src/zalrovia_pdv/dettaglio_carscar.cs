/*
 * Plain data holder for one line of a carscar document: item code, description, note, price,
 * quantity, line total, VAT code and rate, row number.
 */
using System;

namespace AlraLix.zalrovia_pdv
{
    public class dettaglio_carscar
    {
        public String codice = "";
        public String descrizione = "";
        public String note = "";
        public decimal prezzo = 0;
        public int qta = 0;
        public decimal totRiga = 0;
        public String codice_iva = "";
        public int iva = 0;
        public String reso = "NO";
        public int codice_ordine = 0;
        public int idcentro = 0;

        public int id_riga = 0;
    }
}
