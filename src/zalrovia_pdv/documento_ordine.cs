/*
 * Data holder for an order document header: ids, number and date, supplier and warehouse codes,
 * operator, causale, totals, customer address and the line list. Totals change through
 * aggiorna_totali or by writing the public fields directly.
 */
using System;
using System.Collections.Generic;

namespace AlraLix.zalrovia_pdv
{
    public class documento_ordine
    {
        public int id = 0;
        public int idcentro = 0;
        public string documento = "";
        public string numero_documento = "";
        public string data_documento = "";
        public string pi_fornitore = "";
        public string magazzino = "";
        public string magazzino_mittente = "";
        public int idoperatore = 0;
        public string operatore = "";
        public string causale = "";
        public string concluso = "";

        private DateTime data_inizio_trasporto = new DateTime();
        private DateTime data_movimento = new DateTime();

        public decimal totlordo = 0;
        public decimal totnetto = 0;
        public decimal totiva = 0;
        private decimal sconto = 0;

        public string id_cliente = "";
        public string c_codice_cliente = "";
        public string ragionesociale = "";
        public string indirizzo = "";
        public string cap = "";
        public string prov = "";
        public string localita = "";
        public string nazione = "";

        /// <summary>
        /// The constructor leaves this null, so a caller must assign a list before anything
        /// iterates it.
        /// </summary>
        public List<dettaglio_documento_ordine> dettagli;

        /// <summary>
        /// Overwrites the three totals with the given values; it does not recompute them or check
        /// that totlordo equals totnetto plus totiva.
        /// </summary>
        public void aggiorna_totali(decimal totlordo, decimal totnetto, decimal totiva)
        {
            this.totlordo = totlordo;
            this.totnetto = totnetto;
            this.totiva = totiva;
        }

        public documento_ordine()
        {

        }
    }
}
