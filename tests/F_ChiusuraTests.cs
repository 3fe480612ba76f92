/*
 * Exercises the till-closing class chiusura on rows written into NEGOZIO2's database. Vendita and
 * Riga write a sale header in carscar and its lines in dettagli_carscar. Chiusura adds the
 * articles, an operator account and a voucher, then loads March through carica_dativendite. Calls
 * such as annulla_vendita and modifica_pagamento act on that loaded object, so they come after the
 * load. Each test uses its own ids and year, so rows left by one test fall outside another's
 * period.
 */
using System;
using AlraLix.zalrovia_pdv;
using Xunit;

/// <summary>Till closing (Z report) of a shop over a period, computed in memory by chiusura.</summary>
[Collection("db")]
public class F_ChiusuraTests
{
    /// <summary>
    /// Shared database fixture of the "db" collection; it supplies the shop whose database is used
    /// here.
    /// </summary>
    readonly BaseDati fx;
    readonly string db;

    public F_ChiusuraTests(BaseDati fx)
    {
        this.fx = fx;
        // Every row below goes into NEGOZIO2's database, whose sales carry idcentro=2.
        db = fx.negozio2.nomedb;
        // Italian culture makes decimals read back from the database print with a comma, as "12,5"
        // and "122,00" below.
        F_Dati.Italiano();
    }

    /// <summary>
    /// Inserts a concluded, not cancelled receipt (document CO) with up to two payments; the gross
    /// total is their sum, so 50 cash plus 30 VISA gives totlordo 80. extra is appended raw and
    /// must start with a comma, as in ",idcarscar_doc=95150".
    /// </summary>
    static void Vendita(string db, int id, string data, string pag1, double imp1, string pag2, double imp2, string fattura = "0", string extra = "")
    {
        // Doubles are concatenated with the current culture, which is Italian here, so the amounts
        // passed are kept whole to keep a decimal comma out of the SQL.
        BaseDati.Esegui(db, "insert into carscar set id=" + id + ",idcentro=2,documento='CO',concluso='SI',fattura='" + fattura + "',annullato='NO',datadoc='" + data +
            "',data_movimento='" + data + " 10:00:00',numerodoc='" + id + "',pagamento='" + pag1 + "',totalepag=" + imp1 + ",pagamento2='" + pag2 +
            "',totalepag2=" + imp2 + ",totlordo=" + (imp1 + imp2) + extra);
    }

    static void Riga(string db, int id, int riga, string codice, int qta, double prezzo, string scontrino = "SI")
    {
        // The line total is qta times prezzo at 22% VAT; scontrino NO marks a line left out of the
        // receipted VAT figures, as the 15 service line shows.
        BaseDati.Esegui(db, "insert into dettagli_carscar set codiceordine=" + id + ",idcentro=2,id_riga=" + riga + ",codice='" + codice + "',qta=" + qta +
            ",prezzo=" + prezzo + ",sconto=0,totale=" + qta * prezzo + ",codice_iva='22',iva=22,scontrino='" + scontrino + "'");
    }

    /// <summary>March of the given year at NEGOZIO2: two receipted sales of one article, an operator-account service, a
    /// sale outside the period, a voucher issued for a return.</summary>
    chiusura Chiusura(int base_id, int anno)
    {
        // Article codes carry base_id, so each call writes its own articles.
        string art = "F-Z" + base_id;
        BaseDati.Esegui(db, "insert into articolo set codice='" + art + "',descrizione='CUSTODIA',target=0,artservizio=0,scontrino='SI'");
        // Service article tied through salvadanaio to the account inserted next; its sale counts
        // as operator-account income.
        BaseDati.Esegui(db, "insert into articolo set codice='" + art + "S',descrizione='RICARICA',target=0,artservizio=1,salvadanaio=" + base_id + ",escludi_da_vendita=0");
        BaseDati.Esegui(db, "insert into tabella_salvadanai set id=" + base_id + ",titolo='CONTO OPERATORE',galrotro=1");
        // Sale of 80 for two pieces at 40: 50 in cash and 30 by VISA.
        Vendita(db, base_id + 1, anno + "-03-10", "CONTANTI", 50, "VISA", 30);
        Riga(db, base_id + 1, 1, art, 2, 40);
        // Sale of 20 by debit card; the second test cancels it.
        Vendita(db, base_id + 2, anno + "-03-11", "BANCOMAT", 20, "", 0);
        Riga(db, base_id + 2, 1, art, 1, 20);
        // Cash sale of 15 of the service article, with a line that is not receipted.
        Vendita(db, base_id + 3, anno + "-03-12", "CONTANTI", 15, "", 0);
        Riga(db, base_id + 3, 1, art + "S", 1, 15, "NO");
        // Dated April 1, outside the loaded period, so its 99 must appear in no total.
        Vendita(db, base_id + 4, anno + "-04-01", "CONTANTI", 99, "", 0);
        Riga(db, base_id + 4, 1, art, 1, 99);
        BaseDati.Esegui(db, "insert into rc set numbuono='" + art + "',dataBuono='" + anno + "-03-11',tipoBuono='',totBuono=10");

        chiusura z = new chiusura(BaseDati.ip, db, false, false, "", "", "it-IT");
        // Loads March 1 to March 31 into the object's totals and tables.
        z.carica_dativendite(anno + "-03-01", anno + "-03-31", false);
        return z;
    }

    [Fact]
    public void Chiusura_del_periodo_somma_incassi_iva_e_conto_operatore()
    {
        chiusura z = Chiusura(93000, 2033);

        // Cash 50+15=65, VISA 30, debit 20; collected 80+20+15=115.
        Assert.Equal("contanti=65 visa=30 bancomat=20 incassato=115", "contanti=" + z.contanti + " visa=" + z.visa + " bancomat=" + z.bancomat + " incassato=" + z.totaleincassato);
        Assert.Equal(115, z.totalevendite___);
        Assert.Equal(15, z.totalecontoperatore);
        // Receipted VAT 22% totals 80+20=100, without the 15 service line.
        Assert.Equal("22=100", z.dt_scontrinati.Rows[0]["iva"] + "=" + z.dt_scontrinati.Rows[0]["totale"]);
        // The article's two receipted lines grouped: 2+1=3 pieces for 80+20=100.
        Assert.Equal("F-Z93000:3:100", z.dettagli_scontrinati_raggruppati.Rows[0]["codice"] + ":" + z.dettagli_scontrinati_raggruppati.Rows[0]["qta"] + ":" + z.dettagli_scontrinati_raggruppati.Rows[0]["tot"]);
        Assert.Equal("10/10", z.totale_buoni_emessi + "/" + z.totale_buoni_emessi_reso);
    }

    [Fact]
    public void Vendita_annullata_e_pagamento_cambiato_ricalcolano_la_chiusura()
    {
        chiusura z = Chiusura(94000, 2034);

        // Cancels sale 94002 of shop 2, worth 20; the totals are expected to change in place, with
        // no reload.
        z.annulla_vendita("94002", "2", 20, false);
        // Debit drops 20 to 0 and collected 115 to 95; one cancelled sale of 20, counted as fiscal
        // as well.
        Assert.Equal("bancomat=0 incassato=95 annullate=1 annullato=20 fiscale=20", "bancomat=" + z.bancomat + " incassato=" + z.totaleincassato +
            " annullate=" + z.totalevendite_annullate + " annullato=" + z.totaleannullato + " fiscale=" + z.totaleannullato_fiscale);
        // VAT 22% falls from 100 to 80.
        Assert.Equal("22=80", z.dt_scontrinati.Rows[0]["iva"] + "=" + z.dt_scontrinati.Rows[0]["totale"]);

        // Moves all 80 of sale 94001 to cash: cash becomes 80+15=95 and VISA 0, while collected
        // stays 95.
        z.modifica_pagamento("94001", "2", "CONTANTI", "80", "", "0");
        Assert.Equal("contanti=95 visa=0 incassato=95", "contanti=" + z.contanti + " visa=" + z.visa + " incassato=" + z.totaleincassato);
    }

    [Fact]
    public void Elenco_fatture_della_chiusura_resta_uno_per_fattura_dopo_il_ricalcolo()
    {
        BaseDati.Esegui(db, "insert into articolo set codice='F-ZF1',descrizione='TABLET',target=0,artservizio=0,scontrino='SI'");
        // Invoice header F-77 (document FC); the 122 receipt below points to it through
        // idcarscar_doc and has fattura=1.
        BaseDati.Esegui(db, "insert into carscar set id=95150,idcentro=2,documento='FC',numerodoc='F-77',datadoc='2035-03-20',c_ragionesociale='ROSSI SRL',pi='01234567890'");
        Vendita(db, 95101, "2035-03-20", "CONTANTI", 122, "", 0, "1", ",idcarscar_doc=95150");
        Riga(db, 95101, 1, "F-ZF1", 1, 122);
        // A plain sale that is cancelled after the load, forcing a recalculation.
        Vendita(db, 95102, "2035-03-21", "BANCOMAT", 20, "", 0);
        Riga(db, 95102, 1, "F-ZF1", 1, 20);
        chiusura z = new chiusura(BaseDati.ip, db, false, false, "", "", "it-IT");
        z.carica_dativendite("2035-03-01", "2035-03-31", false);

        z.annulla_vendita("95102", "2", 20, false);

        // one block per invoice: header, its lines, its total
        Assert.Equal(3, z.dt_elenco_fatture.Rows.Count);
        Assert.Contains("F-77", z.dt_elenco_fatture.Rows[0]["codice"].ToString());
        // The second row is the invoiced line, the third the total with two decimals and a comma.
        Assert.Equal("F-ZF1|122,00", z.dt_elenco_fatture.Rows[1]["codice"] + "|" + z.dt_elenco_fatture.Rows[2]["tot"]);
        // The period's first and last invoice are both F-77, with 122 at 22% VAT.
        Assert.Equal("F-77|F-77|22=122", z.dal_fattura + "|" + z.al_fattura + "|" + z.dt_fatture.Rows[0]["iva"] + "=" + z.dt_fatture.Rows[0]["totale"]);
    }

    [Fact]
    public void Acconto_incassato_per_un_ordine_di_piu_articoli()
    {
        BaseDati.Esegui(db, "insert into articolo set codice='F-ZACC',descrizione='ACCONTO',target=0,artservizio=0,scontrino='SI'");
        // Customer order OC-1 worth 300+20=320; the 50 cash sale below links to it through
        // idcarscar_doc.
        BaseDati.Esegui(db, "insert into carscar set id=96150,idcentro=2,documento='OC',numerodoc='OC-1',datadoc='2036-03-05',annullato='NO'");
        Riga(db, 96150, 1, "F-ZOC1", 1, 300);
        Riga(db, 96150, 2, "F-ZOC2", 1, 20);
        Vendita(db, 96101, "2036-03-05", "CONTANTI", 50, "", 0, "0", ",idcarscar_doc=96150");
        Riga(db, 96101, 1, "F-ZACC", 1, 50);
        // The fifth argument is F-ZACC, the article on the only line of sale 96101.
        chiusura z = new chiusura(BaseDati.ip, db, false, false, "", "F-ZACC", "it-IT");
        z.carica_dativendite("2036-03-01", "2036-03-31", false);

        Assert.Equal(50, z.totaleacconti_ricevuti);
    }

    [Fact]
    public void Annullo_registrato_nel_log_e_in_coda()
    {
        chiusura z = new chiusura(BaseDati.ip, db, false, false, "", "", "it-IT");
        // Records a return (R) of 12.5 for receipt 95001 of shop 2, with no period loaded.
        z.inserisci_log_annulloreso("R", "95001", "2", 12.5, false, "2025-03-15", "5", "MARIO");

        var r = BaseDati.Leggi(db, "select tipo,totale,datadoc,operatore from log_annulliresi where id_carscar=95001").Rows[0];
        // The total reads back as 12,5 under the Italian culture; the date is reformatted to
        // dd/MM/yyyy.
        Assert.Equal("R|12,5|15/03/2025|MARIO", r["tipo"] + "|" + r["totale"] + "|" + Convert.ToDateTime(r["datadoc"]).ToString("dd/MM/yyyy") + "|" + r["operatore"]);
        // Exactly one unexecuted outbox row carries the same insert, with the amount written with
        // a dot.
        Assert.Equal(1, F_Dati.Outbox(db, "INSERT INTO log_annulliresi%,'95001','2',12.5,"));
    }
}
