/*
 * Tests for pre-orders (preordine) and the older transfer class (trasferimento_old) on store
 * schemas. The Articolo helper seeds an article and its stock. A pre-order is inserted, reloaded,
 * edited, closed, flagged to operators, annulled and deleted. A suspended transfer seeded in
 * negozio1 is read, listed, annulled and closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class B_PreordiniTests : B_Base
{
    public B_PreordiniTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// The article gets VAT 22, cost 10, price 20 and the given availability. The insert is not
    /// guarded, so each code can be used only once per schema.
    /// </summary>
    static void Articolo(string schema, string codice, string descrizione, int disponibilita)
    {
        BaseDati.Esegui(schema, "insert into articolo(codice,descrizione,iva,costoultimo,prezzo) values ('" + codice + "','" + descrizione + "',22,10,20)");
        BaseDati.Esegui(schema, "insert into magazzino(codice,disponibilita,arrivo) values ('" + codice + "'," + disponibilita + ",1)");
    }

    [Fact]
    public void Preordine_creato_letto_modificato_e_chiuso()
    {
        Articolo("negozio1", "PRE1", "Cover", 4);
        Articolo("negozio1", "PRE2", "Vetro", 0);
        preordine p = new preordine(BaseDati.ip, "1", fx.negozi) { data = "2024-05-02", operatore = "mario", ora = "10:15" };
        p.dettagli = new List<dettagli_doc> { new dettagli_doc(fx.negozi, BaseDati.ip) { cod_articolo = "PRE1", QTA = 3 }, new dettagli_doc(fx.negozi, BaseDati.ip) { cod_articolo = "PRE2", QTA = 1 } };
        // inserisci_preordine returns the new id as a string, which is parsed to reload the
        // pre-order.
        string id = p.inserisci_preordine();

        preordine letto = new preordine(BaseDati.ip, "1", fx.negozi) { id = long.Parse(id) };
        letto.carica();
        // The date saved as "2024-05-02" comes back as dd/MM/yyyy.
        Assert.Equal("02/05/2024", letto.data);
        DataTable righe = letto.getDettDoc();
        Assert.Equal(2, righe.Rows.Count);
        // Each line carries the current availability of its article, 4 for PRE1.
        Assert.Equal(4, Convert.ToInt32(righe.Select("codice='PRE1'")[0]["dispo"]));

        DataTable modifiche = new DataTable();
        modifiche.Columns.Add("codice"); modifiche.Columns.Add("qta");
        modifiche.Rows.Add("PRE1", "5"); modifiche.Rows.Add("PRE2", "0");
        letto.aggiorna_preordine(modifiche);
        DataTable dettagli = letto.getDettagli();
        Assert.Single(dettagli.Rows);
        Assert.Equal(5, Convert.ToInt32(dettagli.Rows[0]["qta"]));

        Assert.True(letto.chiudiPreordine());
        // getPreordini appends the given SQL fragment to its filter.
        Assert.Equal("SI", letto.getPreordini(" and id=" + id, new DataTable()).Rows[0]["concluso"]);
    }

    [Fact]
    public void Preordine_da_segnalare_annullato_e_cancellato()
    {
        preordine p = new preordine(BaseDati.ip, "2", fx.negozi) { data = "2024-05-03", operatore = "anna", ora = "11:00", dettagli = new List<dettagli_doc>() };
        long id = long.Parse(p.inserisci_preordine());
        operatori op = new operatori { id = "9" };
        // A new pre-order is listed for operator 9 until a msg_letti row with its id, centre 2,
        // operator '9' and type PREORDINE marks it as read.
        Assert.Single(p.getPreordini_daSegnalare(new DataTable(), op).Select("id=" + id));
        BaseDati.Esegui("npuntocassa", "insert into msg_letti(id,id_centro,operatore,tipo) values (" + id + ",2,'9','PREORDINE')");
        Assert.Empty(p.getPreordini_daSegnalare(new DataTable(), op).Select("id=" + id));

        // Annulling only sets annullato to 'SI' in the store's ordine table. cancellaPreordine
        // then deletes the row.
        Assert.True(p.annullaPreordine());
        Assert.Equal("SI", BaseDati.Valore("negozio2", "select annullato from ordine where id=" + id));
        Assert.True(p.cancellaPreordine());
        Assert.Equal(0L, BaseDati.Valore("negozio2", "select count(*) from ordine where id=" + id));
    }

    [Fact]
    public void Trasferimento_vecchio_letto_elencato_annullato_e_chiuso()
    {
        Articolo("negozio1", "TRO1", "Caricatore", 2);
        BaseDati.Esegui("negozio1", "insert into documenti_sospesi(id,idcentro,idcentrodestinazione,datadoc,ora,stato,colli,porto,trasporto,peso,trasferito) values (64661,1,2,'2024-06-01','09:30','APERTO','2','FRANCO','MITTENTE','3','NO')");
        BaseDati.Esegui("negozio1", "insert into dettagli_docsospesi(codiceordine,idcentro,codice,qta) values (64661,1,'TRO1',2)");
        trasferimento_old t = new trasferimento_old(BaseDati.ip, "1", fx.negozi) { id = 64661 };
        t.carica();
        Assert.Equal("01/06/2024", t.data);
        // The destination store name is resolved from idcentrodestinazione 2.
        Assert.Equal("NEGOZIO2", t.magazzino_dest);
        Assert.Single(t.getTrasferimenti(" and id=64661", new DataTable()).Rows);
        DataTable righe = t.getDettTrasferimento();
        // The description is joined from the store's articolo table.
        Assert.Equal("Caricatore", righe.Rows[0]["descrizione"]);

        Assert.True(t.annullaTrasferimento());
        Assert.Equal("ANNULLATO", BaseDati.Valore("negozio1", "select stato from documenti_sospesi where id=64661"));
        // Closing is accepted even after annulment and overwrites the state with CHIUSO.
        Assert.True(t.chiudiTrasferimento());
        Assert.Equal("CHIUSO", BaseDati.Valore("negozio1", "select stato from documenti_sospesi where id=64661"));
    }
}
