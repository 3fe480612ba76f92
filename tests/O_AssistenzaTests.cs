/*
 * Checks the assistenza class on service forms, repair states and assistance centres, whose rows
 * exist both at head office and in the shop schemas. Form visibility is limited to one shop before
 * the form is cancelled. State and centre edits are then expected in the shops as well.
 */
using System;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class O_AssistenzaTests
{
    readonly BaseDati fx;
    public O_AssistenzaTests(BaseDati fx) { this.fx = fx; }

    [Fact]
    public void Modulo_visibile_in_un_solo_negozio_poi_cancellato()
    {
        assistenza a = new assistenza(ip, fx.negozi, fx.negozi);
        string id = a.inserisci_moduloassistenza("O MODULO", "");
        // Visibility is given to fx.negozio2 only, so getCentriVisualizzanoModulo returns a single
        // centre, NEGOZIO2.
        a.update_moduloassistenza_(id, "O MODULO", "", 1, fx.negozio2, false);
        Assert.Single(a.getElencoModuliAssistenza().Select("id=" + id));
        DataRow centro = Assert.Single(a.getCentriVisualizzanoModulo(fx.negozi, id).Rows.Cast<DataRow>());
        Assert.Equal("NEGOZIO2", centro["puntovendita"]);
        a.cancella_moduloassistenza(id);
        // After cancellation the form row is gone from negozio2 as well.
        Assert.Equal(0L, Conta("negozio2", "moduli_assistenze where id=" + id));
    }

    [Fact]
    public void Stato_e_centro_di_assistenza_modificati_anche_nei_negozi()
    {
        // State and centre rows are seeded with the same ids in every schema, so each update has a
        // row to change in each of them.
        foreach (string s in schemi)
        {
            Esegui(s, "insert into tabella_stati(id,stato,sw,visibile) values (85171,'O ATTESA','LAB',1)");
            Esegui(s, "insert into centri_assistenza(id,titolo,tipo,visibile,id_fornitore) values (85172,'O CENTRO','E',1,'')");
        }
        assistenza a = new assistenza(ip, fx.negozi, fx.negozi);
        a.update_stato_Assistenza("85171", "O IN ATTESA RICAMBI", "LAB", 1, 0, 0, "", "", "");
        // The new email address passed last is expected in the emailcat column.
        a.update_centro_Assistenza("85172", "O CENTRO NORD", "E", 0, "", "nord@example.org");
        Assert.Equal("O IN ATTESA RICAMBI", N2("select stato from tabella_stati where id=85171"));
        Assert.Equal("nord@example.org", N1("select emailcat from centri_assistenza where id=85172"));
    }
}
