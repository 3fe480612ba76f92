/*
 * Checks two till-slip jobs of stampe_cassa against a FiscalPrinter whose Calls list holds each
 * command sent, written as its name followed by its arguments joined by '|'. The first test
 * expects a non-fiscal slip for a return voucher, opened and closed around its lines. The second
 * expects one commercial-document return command and nothing else.
 */
using System.Collections.Generic;
using System.Linq;
using AlraLix.zalrovia_pdv;
using MiraOposDll;
using Xunit;

/// <summary>Till slips of a goods return on the fiscal printer (stampe_cassa).</summary>
public class L_StampeTests
{
    [Fact]
    public void Coupon_del_reso_stampato_sulla_stampante_fiscale()
    {
        FiscalPrinter stampante = new FiscalPrinter();

        // stampa_coupon_reso is expected to return 1. Amount, date and barcode are passed as
        // already formatted strings and appear unchanged in the recorded lines.
        Assert.Equal(1, new stampe_cassa().stampa_coupon_reso("25,50", "03/04/2046", "LR82001", ref stampante));

        Assert.Equal("comincia_scontrino_nonfiscale", stampante.Calls.First());
        // Only the opening, the heading line and the closing are pinned to a position. The other
        // lines are checked with Contains, so their order may change. The three trailing flags are
        // compared in their string form.
        Assert.Equal("stampa_testo_semplice_nonfiscale|Buono emesso per reso merce.|True|False|False", stampante.Calls[1]);
        Assert.Contains("stampa_testo_semplice_nonfiscale|Buono dell'importo di 25,50 euro.|True|False|False", stampante.Calls);
        Assert.Contains("stampa_codice_barre|LR82001", stampante.Calls);
        Assert.Contains("stampa_testo_semplice_nonfiscale|Reso effettuato il 03/04/2046|False|False|False", stampante.Calls);
        Assert.Equal("chiudi_scontrino_nonfiscale", stampante.Calls.Last());
    }

    [Fact]
    public void Reso_di_uno_scontrino_precedente_mandato_alla_stampante()
    {
        FiscalPrinter stampante = new FiscalPrinter();

        // The null second argument appears as an empty field between two pipes in the recorded
        // command, and the list of codes is joined with commas.
        Assert.True(new stampe_cassa().reso_preZalrovia("82", null, "03/04/2046", new List<string> { "LRA1", "LRA2" }, "99MEX012345", ref stampante));

        // Comparing the whole Calls list means the return sends exactly one command and opens no
        // non-fiscal slip.
        Assert.Equal(new[] { "reso_documento_commerciale|03/04/2046|82||LRA1,LRA2|99MEX012345" }, stampante.Calls);
    }
}
