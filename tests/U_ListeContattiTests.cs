/*
 * Tests three read-back queries of Lista_Contatti against seeded central-schema rows with ids in
 * the 94000s. These are a list with its counts of outcomes, a list's contacts with their assigned
 * operator and blacklist match, and the calls logged in the chiamate table of the 3cx schema for
 * one number in a date range. Italian culture is set per test and restored in Dispose. Nuova
 * builds a fresh instance on each call.
 */
using System;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;
using static BaseDati;

/// <summary>Contact lists read back: lists with their call results, a list's contacts with their operator, the phone system's calls to a contact.</summary>
[Collection("db")]
public class U_ListeContattiTests : IDisposable
{
    readonly BaseDati fx;
    readonly System.Globalization.CultureInfo cultura = System.Globalization.CultureInfo.CurrentCulture;
    public U_ListeContattiTests(BaseDati fx) { this.fx = fx; System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT"); }
    public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = cultura; }

    /// <summary>
    /// Builds a fresh instance each time, so no state carries between calls.
    /// </summary>
    Lista_Contatti Nuova() { return new Lista_Contatti(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void U_Liste_con_esiti_delle_lavorazioni()
    {
        Esegui("npuntocassa", "insert into liste_contatti(id,nome,visibile) values (94001,'U LISTA LAVORATA',1)");
        // Three contacts are extracted into list 94001: 94001, 94002 and 94003.
        Esegui("npuntocassa", "insert into liste_contatti_estrazioni(id_lista,id_contatto,idcentro_contatto) values (94001,94001,1),(94001,94002,1),(94001,94003,1)");
        // State 94001 is marked lavorato 1 and state 94002 lavorato 2; the two values sort
        // outcomes into esito_ok and esito_ko.
        Esegui("npuntocassa", "insert into crm_stati_lavorazione(id,stato,lavorato) values (94001,'U VENDUTO',1),(94002,'U NON INTERESSATO',2)");
        // the last call of 94001 counts (ok), not the earlier refusal
        Esegui("npuntocassa", "insert into crm_contatti_lavorazione(id,id_lista,lista,id_contatto,idcentro_contatto,id_stato) values (94001,94001,'U LISTA LAVORATA',94001,1,94002),(94002,94001,'U LISTA LAVORATA',94001,1,94001),(94003,94001,'U LISTA LAVORATA',94002,1,94002)");
        // Worked counts: three extracted contacts. Contact 94001 ends on state 94001 (one ok),
        // contact 94002 on state 94002 (one ko), and contact 94003 has no call (one still to
        // work).
        DataRow r = Nuova().getListe_conInfoLavorazione().Select("id=94001").Single();
        Assert.Equal(3, Convert.ToInt32(r["totale_estrazioni"]));
        Assert.Equal(1, Convert.ToInt32(r["esito_ok"]));
        Assert.Equal(1, Convert.ToInt32(r["esito_ko"]));
        Assert.Equal(1, Convert.ToInt32(r["dalavorare"]));
    }

    [Fact]
    public void U_Contatti_di_una_lista_con_operatore_e_blacklist()
    {
        Esegui("npuntocassa", "insert into contatti(id,idcentro,nome,cellulare) values (94011,1,'U ASSEGNATO','3479401101'),(94012,1,'U BLOCCATO','3479401102')");
        Esegui("npuntocassa", "insert into liste_contatti_estrazioni(id_lista,id_contatto,idcentro_contatto,num_tel) values (94011,94011,1,'3479401101'),(94011,94012,1,'3479401102')");
        // Contact 94012 is assigned only under list 94012, so for list 94011 it shows no operator.
        Esegui("npuntocassa", "insert into contatti_assegnati_operatore(id_contatto,idcentro_contatto,idoperatore,operatore,id_lista,lista) values (94011,1,94011,'U OPERATORE',94011,'U LISTA'),(94012,1,94012,'ALTRA LISTA',94012,'U ALTRA')");
        // Contact 94012's number is on the blacklist.
        Esegui("npuntocassa", "insert into contatti_blacklist(ntelefono,operatore) values ('3479401102','MARIO')");
        DataTable dt = Nuova().getContatti_lista_conAssegnazioneOperatore("94011");
        Assert.Equal(2, dt.Rows.Count);
        DataRow a = dt.Select("id=94011").Single(), b = dt.Select("id=94012").Single();
        Assert.Equal("U OPERATORE", a["operatore_ass"]);
        // A contact not on the blacklist gets an empty string rather than DBNull.
        Assert.Equal("", a["contatto_blacklist"]);
        Assert.Equal(DBNull.Value, b["operatore_ass"]);
        // The checked number comes back in telefono_corretto and matches the blacklisted one.
        Assert.Equal("3479401102", b["telefono_corretto"]);
        Assert.Equal("3479401102", b["contatto_blacklist"]);
    }

    [Fact]
    public void U_Chiamate_del_centralino_a_un_contatto()
    {
        // Operator 94021 is found through extension 94021 and named by first name and surname in
        // addetto.
        Esegui("npuntocassa", "insert into operatori(idDip,nome,cognome,interno) values (94021,'UGO','CENTRALINO','94021')");
        Esegui("npuntocassa", "insert into contatti(id,idcentro,nome,cognome,cellulare) values (94021,1,'ALDO','CHIAMATO','3479402101')");
        // Five calls: three to the contact in March with tipo2 1, 2 and 3, one to the contact in
        // April, and one in March to another number.
        Esegui("npuntocassa", "insert into 3cx.chiamate(numero,interno,data_chiamata,tipo2) values ('3479402101','94021','2094-03-01 10:00:00',1),('3479402101','94021','2094-03-02 11:00:00',2),"
            + "('3479402101','94021','2094-03-02 12:00:00',3),('3479402101','94021','2094-04-01 09:00:00',1),('3479402199','94021','2094-03-01 10:00:00',1)");
        // The range covers all of March, so the April call and the other number drop out.
        DataTable dt = Nuova().getChiamate_3cx_Lavorazioni("2094-03-01 00:00:00", "2094-03-31 23:59:59", "3479402101");
        // Only two rows come back out of the three March calls, in this order, with the call type
        // given as text.
        Assert.Equal(new[] { "NON RISPOSTA", "EFFETTUATA" }, dt.Rows.Cast<DataRow>().Select(r => r["TIPO_CHIAMATA"].ToString()));
        Assert.Equal("UGO CENTRALINO", dt.Rows[0]["addetto"]);
        Assert.Equal("ALDO CHIAMATO", dt.Rows[0]["contatto"]);
    }
}
