/*
 * Integration tests for several record classes of AlraLix: the ticket class kept in a shop schema,
 * costs and incomes written to the central and shop schemas, shipping addresses, and the Statement
 * helper that builds insert and update SQL and copies rows between schemas. Each test saves
 * through a library object and reads back through BaseDati. Every test runs under the it-IT
 * culture that B_Base sets and restores, so decimal commas and dd/MM/yyyy dates in the string
 * arguments parse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

/// <summary>Area B tests run under the shops' Italian culture, restored after each test.</summary>
public abstract class B_Base : IDisposable
{
    protected readonly BaseDati fx;
    /// <summary>
    /// The field initializer reads this before the base constructor body switches to it-IT, so
    /// Dispose, which xUnit calls after each test, restores the earlier culture.
    /// </summary>
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    protected B_Base(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }
}

[Collection("db")]
public class B_AnagraficheTests : B_Base
{
    public B_AnagraficheTests(BaseDati fx) : base(fx) { }

    [Fact]
    public void Ticket_salvato_letto_e_aggiornato_dal_server()
    {
        ticket t = new ticket { id = 501, oggetto = "Cassa", testo = "Non stampa", contatto = "Rossi", da_leggere = 1, id_stato = 1, operatore = "mario", data_ultimoaggiornamento = new DateTime(2024, 3, 5, 14, 7, 9) };
        Assert.True(t.inserisci_ticket_locale(BaseDati.ip, "negozio1"));
        // The value read back is data_ultimoaggiornamento in yyyyMMddHHmmss form.
        Assert.Equal("20240305140709", t.dammi_data_ultimaelaborazione(BaseDati.ip, "negozio1"));
        Assert.True(t.segna_ticket_letto(BaseDati.ip, "negozio1", 501));
        // Once marked read, id 501 no longer appears in dammi_tabella_ticket.
        Assert.Equal(0, t.dammi_tabella_ticket(BaseDati.ip, "negozio1").Select("id=501").Length);

        DataTable risposte = new DataTable();
        foreach (string c in new[] { "data_inserimento", "id", "id_ticket", "risposta", "id_stato" }) risposte.Columns.Add(c);
        // One reply row with state 6; every column holds strings, because the columns were added
        // without types.
        risposte.Rows.Add("2024-03-06 09:00:00", "77", "501", "Risolto", "6");
        Assert.True(t.aggiorna_stato_ticket(BaseDati.ip, "negozio1", risposte));
        // After the reply the record is listed again, with the reply text as
        // testo_ultimoaggiornamento and priorita 1.
        DataRow r = t.dammi_tabella_ticket(BaseDati.ip, "negozio1").Select("id=501")[0];
        Assert.Equal("Risolto", r["testo_ultimoaggiornamento"].ToString());
        Assert.Equal("1", r["priorita"].ToString());
        // Clone copies the columns but no rows, and an empty reply table makes the method return
        // false.
        Assert.False(t.aggiorna_stato_ticket(BaseDati.ip, "negozio1", risposte.Clone()));
    }

    [Fact]
    public void Costi_inseriti_modificati_letti_ed_eliminati_su_centrale_e_negozi()
    {
        costi c = new costi(BaseDati.ip, fx.negozi, fx.negozi);
        // The recurrence id ties the first cost to the elimina_costo call at the end.
        int ric = c.ricavaIdRicorrenza();
        // The amount "500,50" is parsed with the Italian decimal comma, giving 500.50.
        string id = c.insert_costo("20240110", "1", "NEGOZIO1", "Affitto", "500,50", "MENSILE", ric.ToString(), true);
        // The last argument false is what marks id2 as an income, stored as incasso 1.
        string id2 = c.insert_costo("20240210", "1", "NEGOZIO1", "Incasso extra", "80", "NO", "0", false);
        Assert.Equal(500.50m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select importo from costi where id=" + id)));
        Assert.Equal(1, Convert.ToInt32(BaseDati.Valore("negozio1", "select incasso from costi where id=" + id2)));

        // With true, only costs in the range are listed, so the income id2 is excluded.
        DataTable spese = c.get_costi(new List<string> { "NEGOZIO1" }, "20240101", "20240131", true);
        Assert.Single(spese.Select("id=" + id));
        Assert.Empty(spese.Select("id=" + id2));
        // With false and empty dates, incomes come back too, labelled INCASSO in tipo.
        Assert.Equal("INCASSO", c.get_costi(new List<string> { "NEGOZIO1" }, "", "", false).Select("id=" + id2)[0]["tipo"]);

        c.modifica_costo(id, "20240115", "1", "NEGOZIO1", "Affitto gennaio", "600", "MENSILE", true);
        // The edit reaches negozio2 as well, not only NEGOZIO1.
        Assert.Equal("Affitto gennaio", BaseDati.Valore("negozio2", "select descrizione from costi where id=" + id));
        // Passing true turns id2 back into a cost, incasso 0.
        c.modifica_costo(id2, "20240210", "1", "NEGOZIO1", "Incasso extra", "80", "NO", true);
        Assert.Equal(0, Convert.ToInt32(BaseDati.Valore("negozio2", "select incasso from costi where id=" + id2)));
        // Deleting by recurrence id with an empty id removes the row from npuntocassa; count(*)
        // comes back as a long, hence 0L.
        Assert.True(c.elimina_costo("", ric.ToString()));
        Assert.Equal(0L, BaseDati.Valore("npuntocassa", "select count(*) from costi where id=" + id));
    }

    [Fact]
    public void Indirizzi_spedizione_creati_modificati_ed_eliminati()
    {
        indirizzo_spedizione ind = new indirizzo_spedizione(BaseDati.ip, fx.negozi, fx.negozi) { cod = "CLI900", indirizzo = "Via Roma 1", cap = "10100", localita = "Torino", provincia = "TO" };
        // Returns the new row's id, which is used below to load the address.
        int id = ind.insertNuovoIndirizzo();
        DataTable combo = ind.getIndirizziSpedizione_percombobox("CLI900");
        // Row 0 precedes the saved address; the combo text joins indirizzo, cap and localita with
        // dashes and puts the provincia in brackets.
        Assert.Equal("Via Roma 1 - 10100 - Torino (TO)", combo.Rows[1]["indirizzo"].ToString());

        indirizzo_spedizione letto = new indirizzo_spedizione(BaseDati.ip, fx.negozi, fx.negozi);
        letto.carica_indirizzo(id.ToString());
        Assert.Equal("Torino", letto.localita);
        Assert.Equal("CLI900", letto.cod);
        letto.localita = "Milano";
        // The change is written to negozio1.
        Assert.True(letto.modifica_indirizzo());
        Assert.Equal("Milano", BaseDati.Valore("negozio1", "select localita from indirizzi_spedizione where id=" + id));
        // Returns 1 deleted row, after which the client has no addresses.
        Assert.Equal(1, letto.elimina_indirizzo());
        Assert.Empty(letto.getIndirizziSpedizione("CLI900").Rows);
    }

    [Fact]
    public void Statement_costruisce_insert_update_e_copia_righe_nel_negozio()
    {
        // Each Statement pairs a value string, a column and a type; the decimal "12,5" and the
        // dd/MM/yyyy date rely on it-IT, and the apostrophe must survive quoting.
        List<Statement> campi = new List<Statement> { new Statement("64531", "id", typeof(int)), new Statement("Cena dell'anno", "descrizione", typeof(string)), new Statement("12,5", "importo", typeof(decimal)), new Statement("31/12/2030", "data_spesa", typeof(DateTime)) };
        BaseDati.Esegui("npuntocassa", new Statement().crea_insert("costi", campi));
        // crea_update emits no where clause, so the test appends one; the bool "True" is stored as
        // 1.
        BaseDati.Esegui("npuntocassa", new Statement().crea_update("costi", new List<Statement> { new Statement("True", "incasso", typeof(bool)) }) + " where id=64531");
        // the copy keeps the time of day
        BaseDati.Esegui("npuntocassa", "update costi set data_spesa='2030-12-31 18:45:10' where id=64531");
        using (MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(BaseDati.ip))
            foreach (string sql in new Statement().crea_insert_datatable(conn, "select cast(id as unsigned) as id,descrizione,importo,data_spesa,incasso from costi where id=64531", "costi"))
                BaseDati.Esegui("negozio2", sql);
        DataRow r = BaseDati.Leggi("negozio2", "select * from costi where id=64531").Rows[0];
        Assert.Equal("Cena dell'anno", r["descrizione"]);
        Assert.Equal(12.5m, Convert.ToDecimal(r["importo"]));
        Assert.Equal(new DateTime(2030, 12, 31, 18, 45, 10), Convert.ToDateTime(r["data_spesa"]));
        Assert.Equal("1", r["incasso"].ToString());
        // a NULL stays NULL in the copy
        BaseDati.Esegui("npuntocassa", "insert into costi(id,descrizione,importo) values (64532,null,null)");
        using (MySql.Data.MySqlClient.MySqlConnection conn = new VodaPcConnection.Connessione().connect_master(BaseDati.ip))
            foreach (string sql in new Statement().crea_insert_datatable(conn, "select cast(id as unsigned) as id,descrizione,importo from costi where id=64532", "costi"))
                BaseDati.Esegui("negozio2", sql);
        // Concatenating the two is-null tests gives "11" only if both columns are NULL in the
        // copy.
        Assert.Equal("11", BaseDati.Valore("negozio2", "select concat(descrizione is null,importo is null) from costi where id=64532"));

        // the list of shops by name, one name with an apostrophe
        DataTable elenco = fx.negozi.Copy();
        elenco.Rows[0]["nomecentro"] = "BAR D'ANGOLO";
        // The IN list must still be valid SQL with the apostrophe in a name, and it must match
        // exactly one daticentri row.
        Assert.Equal(1L, Convert.ToInt64(BaseDati.Valore("npuntocassa", "select count(*) from daticentri where nomecentro in " + new Statement().crea_query_negozi(elenco, true))));
    }
}
