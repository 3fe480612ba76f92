/*
 * Checks jobs that go through Utility_lib. These are sold articles collected into an
 * operator-keyed tmp_table, barcode images for digital loyalty cards, and a pot recalculated when
 * a sold IMEI is loaded again at a new cost. Each test seeds its own rows with distinct ids,
 * because the db collection is shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AlraLix;
using Xunit;

/// <summary>Jobs that go through Utility_lib: the operator's tmp_table, price formulas, column types, digital loyalty cards.</summary>
[Collection("db")]
public class G_UtilityLibTests
{
    readonly BaseDati fx;
    public G_UtilityLibTests(BaseDati fx) { this.fx = fx; E_Dati.Italiano(); }

    [Fact]
    public void Venduto_del_periodo_raccolto_nella_tabella_dell_operatore()
    {
        E_Dati.Articolo("negozio1", "G97001", "COVER", "marca='GMARCA',target=0");
        E_Dati.Testata("negozio1", 97001, 1, "CO", "2061-03-05");
        E_Dati.Riga("negozio1", 97001, 1, 1, "G97001", 2, 12.2, 0);
        Utility_lib util = new Utility_lib(BaseDati.ip);
        // Clears G97OP's rows first, so a rerun finds no leftovers and Assert.Single can hold.
        util.elimina_da_Tmp_Table("G97OP");
        vendite v = new vendite(BaseDati.ip, fx.negozi);

        // The job fills G97OP's rows with the codes the listed shops sold in the period.
        // dammi_dettagli_vendite_periodo reads them back as columns v1 to v6.
        v.carica_codici_venduti_periodo(new ArrayList { fx.negozio1 }, "01/03/2061", "31/03/2061", util, "G97OP");

        DataRow r = Assert.Single(v.dammi_dettagli_vendite_periodo("", "G97OP").Rows.Cast<DataRow>());
        Assert.Equal("G97001|COVER|NEGOZIO1|GMARCA", r["v1"] + "|" + r["v2"] + "|" + r["v3"] + "|" + r["v6"]);
    }

    [Fact]
    public void Fidelity_digitali_salvate_come_immagini_del_codice_a_barre()
    {
        fidelity f = new fidelity(BaseDati.ip, fx.negozi, fx.negozi);
        // One card is generated, and its code names the image file.
        List<string> carte = f.genera_FidelityDigitali(1, "97");
        // la cartella del server (C:\tordevan\ws_server) qui e' relativa: si lavora in una cartella temporanea
        string cwd = Directory.GetCurrentDirectory();
        // The current directory is process-wide state, so the finally block restores it even when
        // an assert fails.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "G_fidelity")).FullName);
        try
        {
            // The single card is expected to produce exactly one file.
            Assert.Equal(1, f.genera_file_fidelity(carte));
            Assert.True(new FileInfo(Path.Combine("C:\\tordevan\\ws_server", "fidelity", carte[0] + ".png")).Length > 0);
        }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    [Fact]
    public void Costo_nuovo_di_un_imei_gia_venduto_ricalcola_il_salvadanaio_della_vendita()
    {
        foreach (string s in new[] { "npuntocassa", "negozio1" })
        {
            E_Dati.Articolo(s, "G97701", "SMARTPHONE", "imei=1");
            BaseDati.Esegui(s, "insert into magazzino(codice,disponibilita,esistenza) values ('G97701',0,0)");
        }
        E_Dati.Testata("negozio1", 97701, 1, "CO", "2061-09-01");
        // The IMEI phone is sold at 300 with a cost of 100.
        E_Dati.Riga("negozio1", 97701, 1, 1, "G97701", 1, 300, 0, "costo_ultimo=100,imei='G97IMEI701'");
        BaseDati.Esegui("negozio1", "insert into imei_caricati(codice,imei,stato,id_doc,idcentro) values ('G97701','G97IMEI701',0,97701,1)");
        // Formula P-C gives 300-100=200, the value stored before the new load.
        BaseDati.Esegui("negozio1", "insert into salvadanai_vendite set codiceordine=97701,idcentro=1,id_riga=1,id_salvadanaio=97701,formula='P-C',valore=200");
        documento d = new documento(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { tipo = "G97C", numero = "97702", data = "20610902", operatore = "mario", idoperatore = "3", dtr_tipoMov = G_OrdineTests.TipoCarico() };
        d.dettagli.Add(new dettagli_doc(fx.negozi, BaseDati.ip) { cod_articolo = "G97701", QTA = 1, costo_ultimo = 150, prezzo_acq = 150, codice_iva = "22", iva = 22, imei_caricati = "G97IMEI701", IDRIGA = 1 });

        d.inserisciDocumento(null, null, false);

        // Loading the same IMEI at cost 150 recalculates the pot to 300-150=150.
        Assert.Equal(150m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select valore from salvadanai_vendite where codiceordine=97701")));
    }
}
