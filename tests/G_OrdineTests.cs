/*
 * Checks a load document that fills part of an order. The load must mark the order as partly
 * filled in both the head-office and shop databases and link the two in documenti_ordini.
 * Cancelling the document must undo both effects. TipoCarico supplies the movement-type row the
 * documento needs, and G_UtilityLibTests reuses it.
 */
using System;
using AlraLix;
using Xunit;

/// <summary>A stock document that fills an order: link in documenti_ordini and order state (ordine).</summary>
[Collection("db")]
public class G_OrdineTests
{
    readonly BaseDati fx;
    public G_OrdineTests(BaseDati fx) { this.fx = fx; E_Dati.Italiano(); }

    internal static System.Data.DataRow TipoCarico()
    {
        // The insert runs only when code G97C is missing, so repeated calls and other test classes
        // all share one row.
        BaseDati.Esegui("npuntocassa", "insert into tipo_movimenti(codice,descrizione,tipo,schermata,carico,esistenza,dispo,valcarico) select 'G97C','Carico','C','C','+','+','+','+' from dual where not exists (select 1 from tipo_movimenti where codice='G97C')");
        return BaseDati.Leggi("npuntocassa", "select * from tipo_movimenti where codice='G97C'").Rows[0];
    }

    [Fact]
    public void Carico_che_evade_parte_di_un_ordine_e_sua_cancellazione()
    {
        foreach (string s in new[] { "npuntocassa", "negozio1" })
        {
            BaseDati.Esegui(s, "insert into carscar(id,idcentro,documento,numerodoc,datadoc,magazzino,concluso) values (97501,0,'OF','97501','2061-07-01','NEGOZIO1','NO')");
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione) values ('G97501','TABLET')");
            BaseDati.Esegui(s, "insert into magazzino(codice,disponibilita,esistenza) values ('G97501',0,0)");
        }
        // The order line asks for 5 pieces with 0 arrived, and exists only in negozio1.
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice,qta,qtaarr) values (97501,0,1,'G97501',5,0)");
        // id_ordine_sbloccato ties the new document to order 97501.
        documento d = new documento(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { tipo = "G97C", numero = "97502", data = "20610705", operatore = "mario", idoperatore = "3", dtr_tipoMov = TipoCarico(), id_ordine_sbloccato = 97501 };
        d.dettagli.Add(new dettagli_doc(fx.negozi, BaseDati.ip) { cod_articolo = "G97501", QTA = 2, costo_ultimo = 100, prezzo_acq = 100, codice_iva = "22", iva = 22, IDRIGA = 1 });

        d.inserisciDocumento(null, null, false);

        // Loading 2 of the 5 ordered pieces must leave the order PARZIALE in both databases.
        Assert.Equal("PARZIALE|PARZIALE", BaseDati.Valore("npuntocassa", "select concluso from carscar where id=97501") + "|" + BaseDati.Valore("negozio1", "select concluso from carscar where id=97501"));
        // count(*) comes back from MySQL as a long, hence the 1L.
        Assert.Equal(1L, BaseDati.Valore("negozio1", "select count(*) from documenti_ordini where iddocmaster=97501 and iddoccentro=" + d.id));

        // A new documento holding only the id, centre 0 and the movement type is enough to cancel
        // the load.
        documento c = new documento(BaseDati.ip, fx.negozi, fx.negozi, fx.negozio1) { id = d.id, id_centro = 0, dtr_tipoMov = TipoCarico() };
        Assert.True(c.cancellaDocumento("mario", "3", "errato"));

        // After the cancellation the order is NO again in both databases, and npuntocassa keeps no
        // link row.
        Assert.Equal("NO|NO", BaseDati.Valore("npuntocassa", "select concluso from carscar where id=97501") + "|" + BaseDati.Valore("negozio1", "select concluso from carscar where id=97501"));
        Assert.Equal(0L, BaseDati.Valore("npuntocassa", "select count(*) from documenti_ordini where iddocmaster=97501"));
    }
}
