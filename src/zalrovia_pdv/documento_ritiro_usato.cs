/*
 * Header of a ritiro-usato document as ritiroUsato_pdv consumes it. Identity, totals and contact
 * fields go to carscar. The docAnag, accessori, condizioni_prodotto, payment, delivery and
 * warranty fields go to usato_info_aggiuntive. dettagli holds the lines.
 */
using System;
using System.Collections.Generic;

namespace AlraLix.zalrovia_pdv
{
    public class documento_ritiro_usato
    {
        /// <summary>
        /// Zero or negative means the document is not stored yet; the insert replaces it with the
        /// id that last_insert_id() returns.
        /// </summary>
        public int id = 0;
        public int idcentro = 0;
        public string documento = "";
        public string numero_documento = "";
        /// <summary>
        /// Written to the suffisso_numero_doc column next to numero_documento.
        /// </summary>
        public string suffisso_documento = "";
        public string data_documento = "";
        public string magazzino = "";
        public string magazzino_mittente = "";
        public int idoperatore = 0;
        public string operatore = "";
        public string causale = "";

        private DateTime data_inizio_trasporto = new DateTime();
        private DateTime data_movimento = new DateTime();

        /// <summary>
        /// calcola_totali_documento_ritiroUsato fills these just before insertion whenever there
        /// are lines, overwriting any values a caller set.
        /// </summary>
        public decimal totlordo = 0;
        public decimal totnetto = 0;
        public decimal totiva = 0;
        private decimal sconto = 0;

        public string id_cliente = "";
        public string c_codice_cliente = "";
        public string idcontatto = "";
        public string idcentro_contatto = "";
        public string pi = "";
        public string cf = "";
        /// <summary>
        /// Stored in the c_ragionesociale, c_nome, c_cognome and address columns of the carscar
        /// header.
        /// </summary>
        public string ragionesociale_c = "";
        public string nome_c = "";
        public string cognome_c = "";
        public string localita_c = "";
        public string prov_c = "";
        public string indirizzo_c = "";
        public string cap_c = "";
        public string nazione_c = "";

        public string docAnag = "";
        public string docAnag_num = "";
        public string docAnag_rilasciato_da = "";
        public string accessori = "";
        public string condizioni_prodotto = "";
        public string iban = "";
        public string pagamento = "";
        public string consegna = "";

        /// <summary>
        /// Both warranty fields are written only when numdoc_garanzia is non-empty;
        /// datadoc_garanzia is then tagged as a DateTime value.
        /// </summary>
        public string numdoc_garanzia = "";
        public string datadoc_garanzia = "";

        /// <summary>
        /// Must be non-null: the insert iterates it even when the header step is skipped.
        /// </summary>
        public List<dettaglio_documento_ritiroUsato> dettagli;

        public void aggiorna_totali(decimal totlordo,decimal totnetto,decimal totiva)
        {
            this.totlordo = totlordo;
            this.totnetto = totnetto;
            this.totiva = totiva;
        }

        public documento_ritiro_usato()
        {

        }
    }
}
