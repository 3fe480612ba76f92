/*
 * Covers price lists end to end through listini, listini_promo, template_listini and
 * import_listino. The tests create lists, add detail rows, search, rename, delete, move old lists
 * of the same type to the _old tables and read shop availability. listini takes dates as yyyyMMdd
 * strings, while import_listino takes yyyy-MM-dd, and amounts are passed as comma-decimal strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class B_ListiniTests : B_Base
{
    public B_ListiniTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Builds one detail row per code for list idlist. For example, "LE1" gets EAN "80LE1", old
    /// price "1", VAT-included price "19,90" and description "Articolo LE1".
    /// </summary>
    static DataTable Righe(string idlist, params string[] codici)
    {
        DataTable dt = new DataTable();
        foreach (string c in new[] { "idlist", "codice_kit", "codice_ean", "prezzo_old", "prezzo_ivato", "descrizione" }) dt.Columns.Add(c);
        foreach (string c in codici) dt.Rows.Add(idlist, c, "80" + c, "1", "19,90", "Articolo " + c);
        return dt;
    }

    [Fact]
    public void Listino_manuale_creato_cercato_modificato_e_cancellato()
    {
        listini l = new listini(BaseDati.ip, fx.negozi, fx.negozi);
        // The new list id comes back as a string and is used in every later call and query.
        string id = l.inserisciListino("LISTINO ESTATE", "20350601", "", "SI", true, "ESTATE", false, false, "", "1;2;");
        // Writing the two rows returns 0 here, after which both rows can be read back.
        Assert.Equal(0, l.inserisciDettListino(Righe(id, "LE1", "LE2"), false));
        Assert.Equal(2, l.caricaDettListino(id).Rows.Count);
        // "19,90" is read back as the decimal 19.90.
        Assert.Equal(19.90m, Convert.ToDecimal(l.caricaDettListino(id, "LE2").Rows[0]["prezzo_ivato"]));
        // The lookup goes by EAN, so "80LE1" leads back to the list's title.
        Assert.Equal("LISTINO ESTATE", l.articoli_inlistino_dacodice("80LE1").Rows[0]["titolo"]);
        Assert.Single(l.caricaListini().Select("id=" + id));
        Assert.Single(l.cercaListini("ESTATE", "", "", "SI", "", "ESTATE").Rows);

        Assert.True(l.modificaListino(id, "NO", "LISTINO ESTATE 2", false));
        // The rename and the ordinabile change are checked in negozio2, and the deletion in
        // negozio1.
        Assert.Equal("LISTINO ESTATE 2", BaseDati.Valore("negozio2", "select nome from listino where id=" + id));
        Assert.Equal("NO", BaseDati.Valore("negozio2", "select ordinabile from listino where id=" + id));
        // Deleting returns 2 here, and no dett_listino rows for the id remain in negozio1.
        Assert.Equal(2, l.cancellaListino(id));
        Assert.Equal(0L, BaseDati.Valore("negozio1", "select count(*) from dett_listino where idlist=" + id));
    }

    [Fact]
    public void Listino_nuovo_sposta_i_vecchi_dello_stesso_tipo_e_ricerca_per_periodo()
    {
        listini l = new listini(BaseDati.ip, fx.negozi, fx.negozi);
        string vecchio = l.inserisciListino("AUTUNNO A", "20360901", "", "SI", true, "AUTUNNO", false, false, "", "");
        l.inserisciDettListino(Righe(vecchio, "LA1"), false);
        string altro = l.inserisciListino("ALTRO B", "20360905", "", "NO", true, "ALTRO", false, false, "", "");
        // Both lists get the end date 20361231. The period search with "SI" then returns just one
        // of them, since altro was inserted with "NO".
        BaseDati.Esegui("npuntocassa", "update listino set al='20361231' where id in (" + vecchio + "," + altro + ")");
        Assert.Single(l.cercaListini("", "20360801", "20361001", "SI", "", "").Rows);

        string nuovo = l.inserisciListino("AUTUNNO B", "20361001", "", "SI", true, "AUTUNNO", false, false, "", "");
        // After nuovo of the same type exists, vecchio leaves the active lists. Its header and its
        // one detail row turn up in listino_old and dett_listino_old.
        l.cancella_vecchi_listini(nuovo, "AUTUNNO");
        Assert.Empty(l.cercaListini("", "", "", "", vecchio, "").Rows);
        Assert.Equal("AUTUNNO A", BaseDati.Valore("npuntocassa", "select nome from listino_old where id=" + vecchio));
        Assert.Equal(1L, BaseDati.Valore("npuntocassa", "select count(*) from dett_listino_old where idlist=" + vecchio));
    }

    [Fact]
    public void Listino_disponibilita_del_negozio_e_messaggio_letto()
    {
        listini l = new listini(BaseDati.ip, fx.negozi, fx.negozi);
        string id = l.inserisciListino("LISTINO DISPO", "20370101", "", "SI", true, "DISPO", false, false, "", "");
        l.inserisciDettListino(Righe(id, "LD1", "LD2"), false);
        BaseDati.Esegui("negozio2", "insert into articolo(codice,descrizione,prezzo) values ('LD1','Dispo uno',5),('LD2','Dispo due',6)");
        // LD1 has 3 in stock and LD2 has 0, so the available quantity for the list is 3 and the
        // availability table keeps a single article.
        BaseDati.Esegui("negozio2", "insert into magazzino(codice,disponibilita) values ('LD1',3),('LD2',0)");
        Assert.Equal(3, l.dammi_qta_dispo_perlistino(id, "negozio2", BaseDati.ip));
        // a list with no stock rows has nothing available
        Assert.Equal(0, l.dammi_qta_dispo_perlistino("-1", "negozio2", BaseDati.ip));
        DataTable dispo = l.dammi_elenco_articoli_dispo_listino(id, "negozio2", BaseDati.ip);
        Assert.Single(dispo.Rows);

        // The list counts as read for operator "5" only after a msg_letti row of type LISTINO
        // exists for that id.
        Assert.False(l.messListino_segnato_comeLetto(id, "5"));
        BaseDati.Esegui("npuntocassa", "insert into msg_letti(id,operatore,tipo) values (" + id + ",'5','LISTINO')");
        Assert.True(l.messListino_segnato_comeLetto(id, "5"));
    }

    [Fact]
    public void Listino_configurazione_import_automatico()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_config_importlistini(id,operatore) values (61,'W3')");
        listini l = new listini(BaseDati.ip, fx.negozi, fx.negozi);
        // Config row 61 is updated, and last_id_operatore then reads "7", the fourth argument.
        Assert.True(l.aggiorna_config_import_automatico_prodotti("61", true, false, "7", "8"));
        Assert.Equal("7", BaseDati.Valore("npuntocassa", "select last_id_operatore from tabella_config_importlistini where id=61").ToString());
    }

    [Fact]
    public void Template_di_importazione_salvato_con_le_colonne()
    {
        listini l = new listini(BaseDati.ip, fx.negozi, fx.negozi);
        template_listini t = new template_listini(BaseDati.ip);
        // template_listini instances double as column mappings: file column 0 goes to codice_kit
        // and column 1 to prezzo_ivato. The template id is then read back by its name.
        t.inserimento_template("TPL LISTINI", new List<template_listini> { new template_listini(BaseDati.ip) { colonna_file = 0, campo_tabella = "codice_kit" }, new template_listini(BaseDati.ip) { colonna_file = 1, campo_tabella = "prezzo_ivato" } });
        string idt = BaseDati.Valore("npuntocassa", "select id from tabella_template_import where nome_template='TPL LISTINI'").ToString();
        Assert.Equal(2, l.dammi_campi_tipo_import_(idt).Rows.Count);
    }

    [Fact]
    public void Offerta_abbonamento_da_aggiornare_se_piu_recente()
    {
        // The stored promo date for 55055 is 2053-05-05, and the dates passed in are dd/MM/yyyy
        // strings.
        BaseDati.Esegui("npuntocassa", "insert into contributo_premio(id_sottopromo_web,data_promo_web) values (55055,'2053-05-05')");
        listini_promo lp = new listini_promo(BaseDati.ip, fx.negozi, fx.negozi);
        // A later date (06/05) means the list needs updating, while the same date does not. An id
        // with no stored row, 55056, also answers true.
        Assert.True(lp.listino_da_aggiornare("55055", "06/05/2053"));
        Assert.False(lp.listino_da_aggiornare("55055", "05/05/2053"));
        Assert.True(lp.listino_da_aggiornare("55056", "05/05/2053"));
    }
}

[Collection("db")]
public class B_ImportListinoTests : B_Base
{
    public B_ImportListinoTests(BaseDati fx) : base(fx) { }

    /// <summary>
    /// Builds an import_listino in memory: a header, a template mapping file column A to
    /// codice_kit, and one detail per code at 12.5 with VAT "22". importaListino then writes it,
    /// and the id is taken from the first row of a search by name.
    /// </summary>
    static long Importa(BaseDati fx, string nome, string tipo, string dal, params string[] codici)
    {
        import_listino il = new import_listino(BaseDati.ip, fx.negozi) { nome = nome, dal = dal, visibile = "SI", ordinabile = "SI", tipo = tipo };
        il.template = new template { nome_template = "TPL " + nome };
        il.template.dettagli.Add(new dettaglio_template { colonna_file = "A", campo_tabella = "codice_kit", visibile_centro = 1 });
        foreach (string c in codici) il.dettagli.Add(new dettaglio_listino { descrizione = "Art " + c, codice_kit = c, codice_prodotto = c, codice_ean = "80" + c, prezzo_ivato = 12.5, iva = "22" });
        il.importaListino();
        return Convert.ToInt64(il.cercaListini(nome, "", "", "", false).Rows[0]["id"]);
    }

    [Fact]
    public void Listino_importato_con_template_caricato_e_modificato()
    {
        long id = Importa(fx, "IMPORT MARE", "MARE", "2038-01-10", "IM1", "IM2");
        import_listino il = new import_listino(BaseDati.ip, fx.negozi) { id = id };
        // caricaListino fills the name, template and details from the id alone.
        il.caricaListino();
        Assert.Equal("IMPORT MARE", il.nome);
        Assert.Equal("TPL IMPORT MARE", il.template.nome_template);
        Assert.Equal(12.5, il.dettagli[0].prezzo_ivato);
        Assert.Equal(2, il.cercaDettagliListini(id.ToString()).Rows.Count);
        // The import leaves at least one statement naming the list in the central `sql` table.
        Assert.True(BaseDati.Valore("npuntocassa", "select count(*) from `sql` where `sql` like '%IMPORT MARE%'").ToString() != "0");

        il.nome = "IMPORT MARE 2"; il.visibile = "NO"; il.dal = "2038-02-01";
        Assert.True(il.modificaListino());
        Assert.Equal("IMPORT MARE 2", BaseDati.Valore("npuntocassa", "select nome from listino where id=" + id));
    }

    [Fact]
    public void Listino_importato_cancellato_ripristina_il_precedente_dello_stesso_tipo()
    {
        long vecchio = Importa(fx, "IMPORT NEVE A", "NEVE", "2039-01-01", "IN1");
        // Called with "0" and type NEVE before nuovo exists. The later name search with false
        // still returns vecchio.
        new listini(BaseDati.ip, fx.negozi, fx.negozi).cancella_vecchi_listini("0", "NEVE");
        long nuovo = Importa(fx, "IMPORT NEVE B", "NEVE", "2039-02-01", "IN2", "IN3");
        Assert.Single(new import_listino(BaseDati.ip, fx.negozi).cercaListini("IMPORT NEVE", "", "", "", false).Select("id=" + vecchio));

        import_listino il = new import_listino(BaseDati.ip, fx.negozi) { id = nuovo };
        il.caricaListino();
        il.tipo = "NEVE";
        // Deleting nuovo, with tipo set to NEVE, leaves "IMPORT NEVE A" as the NEVE list in
        // listino, together with its single detail IN1.
        Assert.True(il.cancellaListino());
        Assert.Equal("IMPORT NEVE A", BaseDati.Valore("npuntocassa", "select nome from listino where tipo='NEVE'"));
        Assert.Equal("IN1", BaseDati.Valore("npuntocassa", "select group_concat(codice_kit) from dett_listino where idlist=" + vecchio));
    }
}
