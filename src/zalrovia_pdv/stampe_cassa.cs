/*
 * Prints non-fiscal slips on a MiraOposDll FiscalPrinter, and passes a commercial-document return
 * to the same printer. Each coupon method drives the printer in a fixed order: open a non-fiscal
 * receipt, print text lines with line feeds, a barcode of the code, a closing line, then close.
 * Both coupon methods return 1 on success, but they differ on failure: stampa_coupon_buono throws
 * the exception again, while stampa_coupon_reso returns 0.
 */
using System;
using System.Collections.Generic;
using MiraOposDll;

namespace AlraLix.zalrovia_pdv
{
    public class stampe_cassa
    {
        /// <summary>
        /// Amount and dates are printed exactly as passed, with no formatting. Printer errors
        /// propagate, so whenever the method returns, it returns 1.
        /// </summary>
        public int stampa_coupon_buono(string importo, string dataEmissione, string validoDal, string codiceBuono, ref FiscalPrinter obj_fiscalprinter)
        {
            int intres = 0;
            try
            {
                obj_fiscalprinter.comincia_scontrino_nonfiscale();
                string r1 = "Buono dell'importo di " + importo + " euro.";
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, true, false, false);
                obj_fiscalprinter.line_feed_n(1);
                r1 = "Utilizzabile dal " + validoDal;
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, true, false, false);
                obj_fiscalprinter.line_feed_n(1);
                r1 = "presso questo esercizio commerciale.";
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, true, false, false);
                obj_fiscalprinter.line_feed_n(1);
                r1 = "Codice: " + codiceBuono;
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, true,false,false);
                obj_fiscalprinter.line_feed_n(1);
                // The barcode encodes the same code printed on the text line above it.
                obj_fiscalprinter.stampa_codice_barre(codiceBuono);
                obj_fiscalprinter.line_feed_n(2);
                r1 = "Buono emesso il " + dataEmissione;
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, false, false, false);
                obj_fiscalprinter.line_feed_n(1);
                obj_fiscalprinter.chiudi_scontrino_nonfiscale();
                intres = 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return intres;
        }

        /// <summary>
        /// Any printer error is swallowed and 0 is returned. The caller must check the result to
        /// know whether the refund voucher was printed.
        /// </summary>
        public int stampa_coupon_reso(string importo, string dataEmissione, string codiceBuono, ref FiscalPrinter obj_fiscalprinter)
        {
            int intres = 0;
            try
            {
                obj_fiscalprinter.comincia_scontrino_nonfiscale();
                string r1 = "Buono emesso per reso merce.";
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, true, false, false);
                obj_fiscalprinter.line_feed_n(1);
                r1 = "Buono dell'importo di " + importo + " euro.";
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, true, false, false);
                obj_fiscalprinter.line_feed_n(1);
                r1 = "Codice: " + codiceBuono;
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, true, false, false);
                obj_fiscalprinter.line_feed_n(1);
                obj_fiscalprinter.stampa_codice_barre(codiceBuono);
                obj_fiscalprinter.line_feed_n(2);
                r1 = "Reso effettuato il " + dataEmissione;
                obj_fiscalprinter.stampa_testo_semplice_nonfiscale(r1, false, false, false);
                obj_fiscalprinter.line_feed_n(1);
                obj_fiscalprinter.chiudi_scontrino_nonfiscale();
                intres = 1;
            }
            catch (Exception)
            {
            }
            return intres;
        }

        /// <summary>
        /// Null receipt number, closure number or date become empty strings before the call, while
        /// articoli_resi and matricola are passed unchanged. The result is the printer's answer, or
        /// false if it throws.
        /// </summary>
        public bool reso_preZalrovia(string num_scontrino,string num_chiusura,string datascontrino,List<string> articoli_resi,string matricola,ref FiscalPrinter obj_fiscalprinter)
        {
            bool bool_reso = true;
            try
            {
                bool_reso = obj_fiscalprinter.reso_documento_commerciale(datascontrino == null ? "" : datascontrino, num_scontrino == null ? "" : num_scontrino, num_chiusura == null ? "" : num_chiusura, articoli_resi, matricola);
            }
            catch(Exception)
            {
                bool_reso = false;
            }
            return bool_reso;
        }
    }
}
