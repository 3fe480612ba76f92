/*
 * Checks that ordini creates supplier orders from in-memory header and row tables, writes them to
 * the shop and central schemas, and supports printing, existence checks, renumbering, document
 * search and cumulative orders charged to a central warehouse. A last test checks that
 * ordini_da_list builds an order proposal carrying stock and open orders from each shop.
 */
using System;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class B_OrdiniTests : B_Base
{
    public B_OrdiniTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Takes values in (idCentro, nomeCentro) pairs and steps by two, so ("1", "NEGOZIO1") gives
    /// one header with totals 122/100/22. An odd count would index past the array.
    /// </summary>
    static DataTable Testate(params object[] righe)
    {
        DataTable dt = new DataTable();
        foreach (string c in new[] { "noprocess", "idCentro", "nomeCentro", "totLordo", "totNetto", "totIva" }) dt.Columns.Add(c);
        for (int i = 0; i < righe.Length; i += 2) dt.Rows.Add("false", righe[i], righe[i + 1], "122", "100", "22");
        return dt;
    }

    /// <summary>
    /// Builds a single order row, with unit cost "12,50" and row total "25,00", for warehouse
    /// NEGOZIO1.
    /// </summary>
    static DataTable Righe(string idcentro, string codice, string qta)
    {
        DataTable dt = new DataTable();
        foreach (string c in new[] { "idCentro", "codice", "magazzino", "qta", "costo_ultimo", "iva", "tot_riga" }) dt.Columns.Add(c);
        dt.Rows.Add(idcentro, codice, "NEGOZIO1", qta, "12,50", "22", "25,00");
        return dt;
    }

    [Fact]
    public void Ordini_fornitore_generati_dal_listino_nel_negozio()
    {
        BaseDati.Esegui("npuntocassa", "insert into articolo(codice,descrizione) values ('OL1','Cuffie')");
        BaseDati.Esegui("npuntocassa", "insert into magazzino(codice,arrivo) values ('OL1',1)");
        BaseDati.Esegui("negozio1", "insert into magazzino(codice,arrivo) values ('OL1',1)");
        ordini o = new ordini(BaseDati.ip, true, fx.negozi);
        // The returned table carries the new order id in idOrd.
        DataTable creati = o.ordiniListini(Testate("1", "NEGOZIO1"), Righe("1", "OL1", "2"), false);
        string id = creati.Rows[0]["idOrd"].ToString();

        DataRow testata = o.caricaOrdineStampa(id).Rows[0];
        Assert.Equal("NEGOZIO1", testata["centro"]);
        Assert.Equal("08539010010", testata["pi_forn"]);
        Assert.Equal("Cuffie", o.caricaDettOrdineStampa(id).Rows[0]["descrizione"]);
        Assert.Equal("OF", BaseDati.Valore("negozio1", "select documento from carscar where id=" + id));
        Assert.Equal(12.5m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select prezzo from dettagli_carscar where codiceordine=" + id)));
        // The arrivo for OL1 in negozio1 goes from 1 to 3, the ordered quantity of 2 added to it.
        Assert.Equal(3, Convert.ToInt32(BaseDati.Valore("negozio1", "select arrivo from magazzino where codice='OL1'")));
        string numero = testata["numero"].ToString();
        // The check runs under the current year, the year the order was just created in.
        Assert.True(o.controllaOrdineEsistente(numero, DateTime.Now.Year.ToString(), "08539010010"));
        Assert.Equal("NEGOZIO1", BaseDati.Valore("npuntocassa", "select centro from ordini_listino where numero='" + numero + "'"));

        // Renumbering to "77" reaches numerodoc in negozio1 and the central ordini_listino row.
        Assert.True(o.modificaOrdine("NEGOZIO1", numero, id, "77", "20430101") > 0);
        Assert.Equal("77", BaseDati.Valore("negozio1", "select numerodoc from carscar where id=" + id));
        Assert.Equal(1L, BaseDati.Valore("npuntocassa", "select count(*) from ordini_listino where numero='77'"));

        // a failure on the way (here the central server out of reach) reaches the caller
        Assert.ThrowsAny<Exception>(() => new ordini("127.0.0.1:1", true, fx.negozi).ordiniListini(Testate("1", "NEGOZIO1"), Righe("1", "OL1", "1"), false));
    }

    [Fact]
    public void Ordini_cumulativi_intestati_al_magazzino_centrale()
    {
        // Registers centre 90 on negozio2 and rereads the shop list so it is included. The finally
        // block removes the centre so later tests see only the two fixture shops.
        BaseDati.Esegui("npuntocassa", "insert into daticentri(NomeCentro,numcodice,Nomedb,ip,iplocal,aperto,attivo,azienda) values ('MAGAZZINO CENTRALE',90,'negozio2','127.0.0.1','127.0.0.1','SI','SI','AZIENDA')");
        try
        {
            ordini o = new ordini(BaseDati.ip, true, new daticentri().dammi_elenco_negozi(BaseDati.ip));
            // With true as the last argument, the central order is recorded under centre 90.
            DataTable creati = o.ordiniListini(Testate("1", "NEGOZIO1"), Righe("1", "OL2", "1"), true);
            string numero = o.caricaOrdineStampa(creati.Rows[0]["idOrd"].ToString()).Rows[0]["numero"].ToString();
            DataRow ord = BaseDati.Leggi("npuntocassa", "select idcentro,centro from ordini_listino where numero='" + numero + "'").Rows[0];
            Assert.Equal("90", ord["idcentro"].ToString());
            Assert.Equal("MAGAZZINO CENTRALE", ord["centro"]);
        }
        finally { BaseDati.Esegui("npuntocassa", "delete from daticentri where numcodice=90"); }
    }

    [Fact]
    public void Ricerca_documenti_per_tipo_stato_e_data()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_pagamenti(codice,pagamento) values ('RB','RIBA')");
        // Two DDT documents: 64701 not concluded and 64702 concluded. Payment code RB resolves to
        // RIBA through tabella_pagamenti.
        BaseDati.Esegui("npuntocassa", "insert into carscar(id,idcentro,documento,numerodoc,datadoc,magazzino,c_ragionesociale,concluso,codice_pagamento) values (64701,1,'DDT','5','2044-02-02','NEGOZIO1','ROSSI SRL','NO','RB'),(64702,1,'DDT','6','2044-02-03','NEGOZIO1','BIANCHI SRL','SI','RB')");
        BaseDati.Esegui("npuntocassa", "insert into tipo_movimenti(codice,schermata) values ('DDT','S')");
        ordini o = new ordini(BaseDati.ip, true, fx.negozi);
        // "APERTO" returns only the unconcluded ROSSI SRL document, while an empty state returns
        // both.
        DataTable aperti = o.cercaOrdini_new("", "20440101", "20441231", "APERTO", "", "", "Documento='DDT'");
        Assert.Single(aperti.Rows);
        Assert.Equal("ROSSI SRL", aperti.Rows[0]["RagioneSociale"]);
        Assert.Equal("RIBA", aperti.Rows[0]["pagamento"]);
        Assert.Equal(2, o.cercaOrdini_new("", "20440101", "20441231", "", "", "", "Documento='DDT'").Rows.Count);
        Assert.Single(o.getDtTipiDoc().Select("codice='DDT'"));
    }


    [Fact]
    public void Proposta_ordine_da_listino_con_giacenze_di_ogni_negozio()
    {
        // PO1 has stock 2 in negozio1 and 5 in negozio2, so totGiac is 7. The open order of 3 in
        // negozio2 shows as preordine2, the suffix matching that shop.
        BaseDati.Esegui("npuntocassa", "insert into listino(id,nome) values (64801,'PROPOSTA');insert into dett_listino(idlist,codice_kit,prezzo_no_iva) values (64801,'PO1',8)");
        foreach (string s in new[] { "negozio1", "negozio2" }) BaseDati.Esegui(s, "insert into articolo(codice,descrizione) values ('PO1','Cavo');insert into magazzino(codice,disponibilita,arrivo) values ('PO1'," + (s == "negozio1" ? 2 : 5) + ",1)");
        BaseDati.Esegui("negozio2", "insert into ordine(id,concluso,annullato) values (64802,'NO','NO');insert into dettagli_ordine(idordine,codice,qta) values (64802,'PO1',3)");
        DataRow r = new ordini_da_list(BaseDati.ip, fx.negozi, fx.negozi).creDtMag("64801").Rows[0];
        Assert.Equal("Cavo", r["articolo"]);
        Assert.Equal("7", r["totGiac"].ToString());
        Assert.Equal("5", r["giacenza2"].ToString());
        Assert.Equal("3", r["preordine2"].ToString());
    }}
