/*
 * Holds one shop's takings for one day, split by payment type, in public fields. The constructor
 * copies its thirteen arguments into the fields of the same name, with no checks and no derived
 * values.
 */
using System;
using System.Data;

namespace AlraLix
{
    /// <summary>
    /// Incassi di un giorno di un negozio divisi per tipo di pagamento
    /// (configurazioni.crea_oggetto_pagamento). altri_pagamenti_dettaglio ha una riga per
    /// ogni pagamento visibile al punto vendita (colonne pagamento, totale).
    /// </summary>
    public class pagamenti
    {
        public string nome_centro = "";
        public DateTime data;
        public float bancomat = 0;
        public float contanti = 0;
        public float cartecredito = 0;
        public float finanziamenti = 0;
        public float crediti = 0;
        public float buoni = 0;
        public float altri_pagamenti = 0;
        public float accontiRicevuti = 0;
        public float assegni = 0;
        /// <summary>
        /// This stays null if the caller passes null, so readers should not assume a table is
        /// present.
        /// </summary>
        public DataTable altri_pagamenti_dettaglio = null;
        /// <summary>
        /// totincassi is stored as passed, not computed, so nothing here keeps it equal to the sum
        /// of the other amounts. Every amount is a float, which holds about seven significant
        /// digits.
        /// </summary>
        public float totincassi = 0;

        public pagamenti(string nome_centro, DateTime data, float bancomat, float contanti, float cartecredito, float finanziamenti,
            float crediti, float buoni, float altri_pagamenti, float accontiRicevuti, float assegni, DataTable altri_pagamenti_dettaglio, float totincassi)
        {
            this.nome_centro = nome_centro;
            this.data = data;
            this.bancomat = bancomat;
            this.contanti = contanti;
            this.cartecredito = cartecredito;
            this.finanziamenti = finanziamenti;
            this.crediti = crediti;
            this.buoni = buoni;
            this.altri_pagamenti = altri_pagamenti;
            this.accontiRicevuti = accontiRicevuti;
            this.assegni = assegni;
            this.altri_pagamenti_dettaglio = altri_pagamenti_dettaglio;
            this.totincassi = totincassi;
        }
    }
}
