/*
 * Checks documento.dammi_art_rivalutazione_tim against a purchase and a later sale of one IMEI. A
 * BF document (81101) loads article KTIM1 at cost 210.5. A CO document (81102) sells the same IMEI
 * at cost 0. imei_caricati ties that IMEI back to the loading document through id_doc_carico.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class K_DocumentoTests : B_Base
{
    public K_DocumentoTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Builds a one-row, one-column table, the shape the method takes for its document-type and
    /// article filters.
    /// </summary>
    static DataTable Tabella(string colonna, string valore)
    {
        DataTable t = new DataTable();
        t.Columns.Add(colonna);
        t.Rows.Add(valore);
        return t;
    }

    [Fact]
    public void Rivalutazione_tim_elenca_gli_imei_caricati_e_venduti()
    {
        BaseDati.Esegui("negozio1", "insert into articolo(codice,descrizione) values ('KTIM1','Smartphone K')");
        BaseDati.Esegui("negozio1", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,annullato) values (81101,0,'BF','81101','2044-04-05','NO'),(81102,0,'CO','81102','2044-04-20','NO')");
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,costo_ultimo,imei) values (81101,0,1,'KTIM1',1,210.5,''),(81102,0,1,'KTIM1',1,0,'IMKTIM1')");
        BaseDati.Esegui("negozio1", "insert into imei_caricati(codice,imei,stato,id_doc_carico,idcentro_carico) values ('KTIM1','IMKTIM1',0,81101,0)");

        // The shop table is cut to NEGOZIO1 with Select and CopyToDataTable, which throws if no
        // row matches. The dates are passed as dd/MM/yyyy strings that enclose 05/04/2044.
        DataTable dt = new documento(BaseDati.ip, fx.negozi, fx.negozi).dammi_art_rivalutazione_tim(fx.negozi.Select("nomecentro='NEGOZIO1'").CopyToDataTable(), Tabella("tipo_doc", "BF"), Tabella("codice_articolo", "KTIM1"), "01/04/2044", "30/04/2044", "81101");
        DataRow r = (DataRow)Assert.Single(dt.Rows);
        Assert.Equal("BF N° 81101 del 05/04/2044", r["documento"]);
        Assert.Equal("IMKTIM1", r["imei"]);
        Assert.Equal("NEGOZIO1", r["pdv"]);
        // The expected 210.5 comes from the BF loading row, not the 0 of the sale row, so the cost
        // must be read from the document that loaded the IMEI.
        Assert.Equal(210.5m, Convert.ToDecimal(r["costo_ultimo"]));
    }
}
