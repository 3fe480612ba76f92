/*
 * Creates a contest (gara) with its header, two recipient shops, one objective and one objective
 * detail, checks that each part reads back and is copied to the shop schemas, then deletes the
 * contest and checks that no trace is left in any schema. The objects must be created in order,
 * because `gara_obiettivi` takes the contest `Id` and the detail takes the objective's `id` once
 * they are inserted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class D_GareTests
{
    private readonly BaseDati fx;
    public D_GareTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Turns any single value into a string, so counts and ids compare as text in every schema.
    /// </summary>
    private static string Val(string schema, string sql) { return Convert.ToString(BaseDati.Valore(schema, sql)); }

    [Fact]
    public void Gara_con_destinatari_obiettivi_e_dettagli_creata_ed_eliminata()
    {
        gare g = new gare(BaseDati.ip, fx.negozi, fx.negozi);
        // The apostrophe in the name is expected to be dropped ("Gara D60"), and the yyyyMMdd end
        // date is expected to read back as a date.
        g.nome_gara = "Gara D'60"; g.tipo_destinatari = "PDV"; g.valida_dal = "20260101"; g.valida_al = "20260131";
        g.compenso = "100"; g.operatore_obiettivi = "AND";
        g.inserisci_gara();
        Assert.True(g.Id > 0);
        g.inserisci_destinatari(g.Id, 1);
        g.inserisci_destinatari(g.Id, 2);
        gara_obiettivi o = new gara_obiettivi(BaseDati.ip, fx.negozi, fx.negozi);
        o.id_gara = g.Id; o.id_riga = 1; o.tipo_obiettivo = "TARGET"; o.titolo_obiettivo = "SIM";
        o.inserisci_obiettivo();
        dettagli_obiettivo_gara d = new dettagli_obiettivo_gara(BaseDati.ip, fx.negozi, fx.negozi);
        d.id_obiettivo = o.id; d.id_target = "606"; d.id_servizi = "1,2"; d.numero_contatti = "3"; d.obiettivo = "10";
        d.inserisci_dettagli_obiettivi(new List<dettagli_obiettivo_gara> { d });

        DataRow gara = g.dammi_gare().Select("id=" + g.Id)[0];
        Assert.Equal("Gara D60", gara["nome"].ToString());
        Assert.Equal(new DateTime(2026, 1, 31), Convert.ToDateTime(gara["al"]));
        Assert.Equal(2, g.dammi_destinatari_gara(g.Id.ToString()).Rows.Count);
        Assert.Equal("SIM", o.dammi_obiettivi_gara(g.Id.ToString()).Rows[0]["titolo_obiettivo"].ToString());
        DataTable det = d.dammi_dettagli_obiettivi_gara(o.id.ToString());
        Assert.Equal("3", det.Rows[0]["numero_contatti"].ToString());
        // `percentuale_contatti` was never set, so it is expected to stay NULL while
        // `numero_contatti` keeps "3".
        Assert.Equal(DBNull.Value, det.Rows[0]["percentuale_contatti"]);
        Assert.Equal("1,2", Val("negozio2", "select id_servizi from gare_obiettivi_dettagli where id=" + d.id));
        Assert.Equal("2", Val("negozio1", "select count(*) from gare_destinatari where id_gara=" + g.Id));

        // Deletion reports 1 and must remove the header, recipients and details from the central
        // schema and both shops.
        Assert.Equal(1, g.elimina_gara(g.Id));
        foreach (string s in D_Dati.tutti)
        {
            Assert.Equal("0", Val(s, "select count(*) from gare where id=" + g.Id));
            Assert.Equal("0", Val(s, "select count(*) from gare_destinatari where id_gara=" + g.Id));
            Assert.Equal("0", Val(s, "select count(*) from gare_obiettivi_dettagli where id=" + d.id));
        }
    }
}
