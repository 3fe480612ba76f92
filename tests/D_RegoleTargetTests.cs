/*
 * Integration tests for target_bonus, target_dipendenti and target_extragara, run against the
 * master schema and the shop schemas. Seeds go in through raw SQL or D_Dati.Target, the class
 * under test saves or reads, and values are checked in npuntocassa, negozio1 or negozio2. Two
 * helpers build extra-game rules and their detail rows. The last tests save the same rule again to
 * check how ids and details are replaced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class D_RegoleTargetTests
{
    private readonly BaseDati fx;
    public D_RegoleTargetTests(BaseDati fx) { this.fx = fx; }

    private static string Val(string schema, string sql) { return Convert.ToString(BaseDati.Valore(schema, sql)); }

    [Fact]
    public void Bonus_di_un_target_configurato_modificato_eliminato()
    {
        // Bonus 9301 belongs to operator 930, which verifica_bonus_operatore must find as a single
        // row.
        BaseDati.Esegui("npuntocassa", "insert into tabella_target_bonus(id,titolo,tipo_calcolo,attivo,id_operatore) values (9301,'BONUS D30','SOMMA','1',930)");
        target_bonus b = new target_bonus(BaseDati.ip);
        Assert.Single(b.verifica_bonus_operatore("930").Rows);
        // The twenty trailing strings form two blocks of ten: the second value of the first block
        // reads back as s2, and the second of the next block as c2. 9302 is the key later given to
        // dammi_target_bonus, and 9301 is the bonus whose title is joined in.
        Assert.True(b.salva_configurazione(false, "AZIENDA", "9302", "9301", "Bonus pista", "cfg1",
            "10", "20", "", "", "", "", "", "", "", "", "5", "15", "", "", "", "", "", "", "", ""));
        DataTable t = b.dammi_target_bonus("9302");
        Assert.Single(t.Rows);
        Assert.Equal("BONUS D30", t.Rows[0]["titolobonus"].ToString());
        Assert.Equal("AZIENDA", t.Rows[0]["azienda"].ToString());
        Assert.Equal("15", t.Rows[0]["c2"].ToString());
        string id = t.Rows[0]["id"].ToString();

        // The call takes the row id found above and the same two blocks of ten, here with s2
        // raised to 21.
        b.update_configurazione(id, "cfg2", "11", "21", "", "", "", "", "", "", "", "", "6", "16", "", "", "", "", "", "", "", "");
        Assert.Equal("cfg2", b.dammi_target_bonus("9302").Rows[0]["configurazione"].ToString());
        Assert.Equal("21", b.dammi_target_bonus("9302").Rows[0]["s2"].ToString());
        b.elimina_configurazione(id);
        Assert.Empty(b.dammi_target_bonus("9302").Rows);
    }

    [Fact]
    public void Risultati_elaborazione_target_dipendenti_mensile_o_del_giorno()
    {
        int id = D_Dati.Target("TGD31", "2026-01-01", "2026-01-31");
        BaseDati.Esegui("npuntocassa", "insert into target_dipendenti_elaborazione(id,id_target) values (9311," + id + ")");
        // Three monthly rows (pista B with service 0, pista A with service 0, pista A with service
        // 55) must come back as two rows, pista A first, each with the target's title. Passing
        // false reads the daily table instead.
        BaseDati.Esegui("npuntocassa", "insert into target_dipendenti_pisteservizi(id_elaborazione,pista,id_servizio,dipendente) values (9311,'B','0','MESE'),(9311,'A','0','MESE'),(9311,'A','55','MESE')");
        BaseDati.Esegui("npuntocassa", "insert into target_dipendenti_pisteservizi_oggi(id_elaborazione,pista,id_servizio,dipendente) values (9311,'A','0','OGGI')");
        target_dipendenti td = new target_dipendenti(BaseDati.ip);
        DataTable mese = td.dammi_dati_elaborazione(id.ToString(), true);
        Assert.Equal(2, mese.Rows.Count);
        Assert.Equal("A", mese.Rows[0]["pista"].ToString());
        Assert.Equal("TARGET TGD31", mese.Rows[0]["titolo"].ToString());
        DataTable oggi = td.dammi_dati_elaborazione(id.ToString(), false);
        Assert.Equal("OGGI", oggi.Rows[0]["dipendente"].ToString());
    }

    /// <summary>
    /// Builds one detail per alias, numbered from 1 through id_riga, all of type PISTA on group 77
    /// with the condition &gt; 10. The alias order fixes the order in which details are read back.
    /// </summary>
    private static List<target_extragara_dettagli> Dettagli(DataTable negozi, int id_target, params string[] alias)
    {
        List<target_extragara_dettagli> l = new List<target_extragara_dettagli>();
        for (int i = 0; i < alias.Length; i++)
        {
            target_extragara_dettagli d = new target_extragara_dettagli(BaseDati.ip, negozi);
            d.id_riga = (i + 1).ToString(); d.tipo = "PISTA"; d.id_target = id_target.ToString(); d.id_pista = "77";
            d.operazione1 = ">"; d.valore1 = "10"; d.alias = alias[i];
            l.Add(d);
        }
        return l;
    }

    /// <summary>
    /// Saves a rule with fixed settings. The tests expect an id of "" or "0" to insert a new rule
    /// and an existing id to update it.
    /// </summary>
    private static void Salva(target_extragara e, string id, int id_target, string titolo, List<target_extragara_dettagli> dettagli)
    {
        e.inserisci_extragara("AZIENDA", id, id_target.ToString(), titolo, true, "5", false, "", "", "", ">", "10", "", "", "AND",
            false, "", "", "", dettagli, true, "77", "2", "[P]*2", false, "", "", "", false, "", "", "");
    }

    [Fact]
    public void Regola_extra_gara_salvata_e_riletta_con_i_dettagli()
    {
        int id_target = D_Dati.Target("TGD32", "2026-01-01", "2026-01-31");
        target_extragara e = new target_extragara(BaseDati.ip, fx.negozi);
        Salva(e, "", id_target, "Regola D32", Dettagli(fx.negozi, id_target, "X", "Y"));
        DataTable regole = e.dammi_extragare(id_target.ToString(), "AZIENDA");
        Assert.Single(regole.Rows);
        string id = regole.Rows[0]["id"].ToString();
        // The rule and both of its details must reach the shops.
        Assert.Equal("Regola D32", Val("negozio2", "select titolo from target_extragara where id=" + id));
        Assert.Equal("2", Val("negozio1", "select count(*) from target_extragara_dettagli where id_extragara=" + id));

        target_extragara letta = new target_extragara(BaseDati.ip, fx.negozi);
        // carica_extragara fills the object's fields and its dettagli list in detail order, so
        // index 1 holds alias Y.
        letta.carica_extragara(id);
        Assert.Equal("Regola D32", letta.titolo);
        Assert.True(letta.effetto_valore);
        Assert.True(letta.effetto_premio);
        Assert.Equal("[P]*2", letta.formula_premio_effetto);
        Assert.Equal(2, letta.dettagli.Count);
        Assert.Equal("Y", letta.dettagli[1].alias);

        // A detail is deleted by its own id, and the rule keeps its other detail.
        letta.dettagli[0].delete_extragara_dettaglio(letta.dettagli[0].id);
        Assert.Single(e.dammi_dettagli_extragara(id).Rows);
        e.delete_extragara(id);
        Assert.Empty(e.dammi_extragare(id_target.ToString(), "AZIENDA").Rows);
        Assert.Equal("0", Val("negozio1", "select count(*) from target_extragara where id=" + id));
    }

    [Fact]
    public void Regola_extra_gara_risalvata_sostituisce_i_dettagli()
    {
        int id_target = D_Dati.Target("TGD33", "2026-01-01", "2026-01-31");
        target_extragara e = new target_extragara(BaseDati.ip, fx.negozi);
        Salva(e, "", id_target, "Regola D33", Dettagli(fx.negozi, id_target, "X", "Y"));
        string id = e.dammi_extragare(id_target.ToString(), "AZIENDA").Rows[0]["id"].ToString();
        // Saving again with the existing id renames the rule and leaves only the new detail Z, in
        // the master and in negozio2.
        Salva(e, id, id_target, "Regola D33 bis", Dettagli(fx.negozi, id_target, "Z"));
        Assert.Equal("Regola D33 bis", e.dammi_extragare(id_target.ToString(), "AZIENDA").Rows[0]["titolo"].ToString());
        DataTable d = e.dammi_dettagli_extragara(id);
        Assert.Single(d.Rows);
        Assert.Equal("Z", d.Rows[0]["alias"].ToString());
        Assert.Equal("1", Val("negozio2", "select count(*) from target_extragara_dettagli where id_extragara=" + id));

        // "0" is a new rule as well: the shops keep the id that the master gave it
        BaseDati.Esegui("npuntocassa", "alter table target_extragara auto_increment=95000");
        Salva(e, "0", id_target, "Regola D33 nuova", Dettagli(fx.negozi, id_target, "W"));
        string nuova = Val("npuntocassa", "select id from target_extragara where titolo='Regola D33 nuova'");
        Assert.Equal("Regola D33 nuova", Val("negozio1", "select titolo from target_extragara where id=" + nuova));
    }
}
