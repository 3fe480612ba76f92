using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class B_JitTests
{
    readonly BaseDati fx;
    public B_JitTests(BaseDati fx) { this.fx = fx; }

    [Fact]
    public void Fattura_jit_registrata_cercata_e_cambiata_di_stato()
    {
        fattura_jit f = new fattura_jit(BaseDati.ip, fx.negozi);
        string id = f.inserisciFatturaJit("1", "FJ100", "2040-07-31", "2040-07-01", "2040-07-31", "NEGOZIO1", "1.234,50", "fj100.pdf", "OPERATORE SPA");
        Assert.Equal("CHIUSO...?", BaseDati.Valore("npuntocassa", "select stato from fatture_jit where id=" + id));
        Assert.Equal("CHIUSO", BaseDati.Valore("negozio1", "select stato from fatture_jit where id=" + id));
        Assert.True(f.controllaFatturaEsistente("FJ100", "2040", "OPERATORE SPA"));
        Assert.False(f.controllaFatturaEsistente("FJ100", "2041", "OPERATORE SPA"));
        Assert.True(f.controllaFatturaEsistentePeriodo("2040-07-01", "2040-07-31", "OPERATORE SPA"));

        DataRow r = f.getFattureJit("", "FJ100", DateTime.Now, false, DateTime.Now, false, "OPERATORE SPA", "", "TUTTI").Rows[0];
        Assert.Equal("01/07/2040 - 31/07/2040", r["periodo"]);
        Assert.Equal(1234.50, Convert.ToDouble(BaseDati.Valore("npuntocassa", "select totale from fatture_jit where id=" + id)));
        Assert.Equal("20400731", r["al"]);

        Assert.Equal(1, f.modificaStatoFatturaJit(id, "1", "PAGATO", ""));
        Assert.Single(f.getFattureJit("", "FJ100", new DateTime(2040, 7, 1), true, new DateTime(2040, 8, 1), true, "", "", "PAGATO").Rows);
        Assert.Equal("PAGATO", BaseDati.Valore("negozio1", "select stato from fatture_jit where id=" + id));

        Assert.Equal(1, f.inserimentoDettagliFattureJit("1", "55", "1", "RIC10", "3", "30", "3"));
        Assert.Equal(1L, BaseDati.Valore("negozio1", "select count(*) from dettagli_fatture_jit where codiceordine=55 and codice='RIC10'"));
    }

    [Fact]
    public void Fattura_jit_in_revisione_se_il_negozio_ha_scarichi_nel_periodo()
    {
        BaseDati.Esegui("negozio2", "insert into articolo(codice,descrizione) values ('RIC20','Ricarica 20')");
        BaseDati.Esegui("negozio2", "insert into carscar(id,idcentro,documento,datadoc,annullato) values (4501,0,'SC','2041-03-10','NO')");
        BaseDati.Esegui("negozio2", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,operatore) values (4501,0,1,'RIC20',2,'mario')");
        Assert.Single(new ordini(BaseDati.ip, false, fx.negozi).caricaDettOrdine("2", "2041-03-01", "2041-03-31").Rows);
        string id = new fattura_jit(BaseDati.ip, fx.negozi).inserisciFatturaJit("2", "FJ200", "2041-03-31", "2041-03-01", "2041-03-31", "NEGOZIO2", "20", "", "OPERATORE SPA");
        Assert.Equal("REVISIONE", BaseDati.Valore("npuntocassa", "select stato from fatture_jit where id=" + id));
    }
}
