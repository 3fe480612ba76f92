// Stands in for the MiraOpos fiscal printer driver (MiraOposDll.FiscalPrinter), a device: it prints
// nothing and records every call, with its arguments, in Calls.
using System.Collections.Generic;

namespace MiraOposDll
{
    public class FiscalPrinter
    {
        /// <summary>One line per call: the method name, then its arguments separated by '|'.</summary>
        public List<string> Calls { get; } = new List<string>();

        private void Record(params object[] call) => Calls.Add(string.Join("|", call));

        public void comincia_scontrino_nonfiscale() => Record("comincia_scontrino_nonfiscale");

        public void stampa_testo_semplice_nonfiscale(string testo, bool flag1, bool flag2, bool flag3) =>
            Record("stampa_testo_semplice_nonfiscale", testo, flag1, flag2, flag3);

        public void line_feed_n(int righe) => Record("line_feed_n", righe);

        public void stampa_codice_barre(string codice) => Record("stampa_codice_barre", codice);

        public void chiudi_scontrino_nonfiscale() => Record("chiudi_scontrino_nonfiscale");

        /// <summary>Records the return and reports it accepted.</summary>
        public bool reso_documento_commerciale(string data, string num_scontrino, string num_chiusura, List<string> articoli, string matricola)
        {
            Record("reso_documento_commerciale", data, num_scontrino, num_chiusura, string.Join(",", articoli), matricola);
            return true;
        }
    }
}
