/*
 * Exercises Lista_Contatti on duplicating and emptying contact lists, bulk work records moved
 * between lists, appointments handled in a shop, CRM settings and list messages. Tests seed rows
 * directly, call one or two methods, and read results back from head office and shop schemas with
 * Sede and Conta.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class O_ListeContattiTests
{
    readonly BaseDati fx;
    public O_ListeContattiTests(BaseDati fx) { this.fx = fx; }

    Lista_Contatti Nuova() { return new Lista_Contatti(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Lista_duplicata_con_i_contatti_poi_svuotata()
    {
        // totale_estrazioni 2 matches the two extraction rows below. One came from a file
        // (importato_dafile 1) and one did not.
        Esegui("npuntocassa", "insert into liste_contatti(id,nome,totale_estrazioni) values (85101,'O LISTA',2)");
        Esegui("npuntocassa", "insert into liste_contatti_estrazioni(id_lista,id_contatto,idcentro_contatto,num_tel,importato_dafile) values (85101,85101,1,'3478510101',1),(85101,85102,1,'3478510102',0)");
        // The list is authorised for centre '1' with type R.
        Esegui("npuntocassa", "insert into liste_contatti_config_pdvoperatori(idLista,lista,idcentri_abilitati,tipo_autorizzazione) values (85101,'O LISTA','1','R')");
        Lista_Contatti lc = Nuova();
        // The copy's id is not returned, so the test takes the highest id among lists named O
        // COPIA.
        lc.duplica_lista_contatti(new List<string> { "85101" }, new List<string> { "O COPIA" }, "5", "MARIO", false, "", "");
        long id = Convert.ToInt64(Sede("select max(id) from liste_contatti where nome='O COPIA'"));
        Assert.Equal("O COPIA", lc.getNomeLista(id));
        Assert.Equal(2L, Conta("npuntocassa", "liste_contatti_estrazioni where id_lista=" + id));
        // The copy's shop permissions are expected in negozio2 too.
        Assert.Equal(1L, Conta("negozio2", "liste_contatti_config_pdvoperatori where idLista=" + id));

        // With true, the first remaining number of the copy is the file-imported one. svuotaLista
        // then has to remove every extraction that is left.
        Assert.True(lc.elimina_estrazioni_lista(id.ToString(), true));
        Assert.Equal("3478510101", Sede("select num_tel from liste_contatti_estrazioni where id_lista=" + id));
        lc.svuotaLista(id.ToString(), "5", "MARIO");
        Assert.Equal(0L, Conta("npuntocassa", "liste_contatti_estrazioni where id_lista=" + id));
    }

    [Fact]
    public void Lavorazione_registrata_in_blocco_spostata_di_lista_e_tolta()
    {
        Lista_Contatti lc = Nuova();
        // The last argument is a recall time in dd/MM/yyyy HH:mm, while the two timestamps before
        // it use yyyy-MM-dd HH:mm:ss. The recall time is stored in da_richiamare as the same
        // moment.
        int id = lc.insert_lavorazione_massiva("85111", "O VECCHIA", "85111", "1", "5", "MARIO", "2085-03-01 10:00:00", "2085-03-01 10:02:00", "120", "3", "RICHIAMARE", "10/03/2085 09:30");
        Assert.Equal(new DateTime(2085, 3, 10, 9, 30, 0), Convert.ToDateTime(Sede("select da_richiamare from crm_contatti_lavorazione where id=" + id)));
        DataTable contatti = new DataTable();
        contatti.Columns.Add("idcontatto"); contatti.Columns.Add("idcentro");
        contatti.Rows.Add("85111", "1");
        // contatti only needs the idcontatto and idcentro columns. Its row for contact 85111 at
        // centre 1 moves the work record from list 85111 to list 85112, O NUOVA.
        lc.modifica_Lista_suLavorazioni("85111", contatti, "85112", "O NUOVA");
        Assert.Equal("O NUOVA", Sede("select lista from crm_contatti_lavorazione where id=" + id));
        Assert.True(lc.delete_lavorazione(id));
        Assert.Equal(0L, Conta("npuntocassa", "crm_contatti_lavorazione where id=" + id));
    }

    [Fact]
    public void Appuntamento_gestito_e_rinviato_dal_negozio()
    {
        // The appointment exists at head office and in negozio1, so both copies can be updated.
        foreach (string s in new[] { "npuntocassa", "negozio1" })
            Esegui(s, "insert into crm_appuntamenti(id,data_appuntamento,idcentro_appuntamento) values (85121,'2085-03-02 10:00:00',1)");
        Lista_Contatti lc = Nuova();
        // The last argument names the shop schema. The call returns 1, and the operator name is
        // expected in operatore_gestione.
        Assert.Equal(1, lc.salva_gestione_appuntamento_pdv("85121", "85122", "1", "3", "VENUTO", "5", "MARIO", true, "negozio1"));
        Assert.Equal("MARIO", Sede("select operatore_gestione from crm_appuntamenti where id=85121"));
        Assert.Equal(3, Convert.ToInt32(N1("select id_stato_gestione from crm_appuntamenti where id=85121")));

        Assert.Equal(1, lc.salva_rinvio_appuntamento_pdv("85121", "2085-03-09 11:00:00", "RINVIATO", "5", "MARIO", false, "negozio1"));
        Assert.Equal(new DateTime(2085, 3, 9, 11, 0, 0), Convert.ToDateTime(N1("select data_appuntamento from crm_appuntamenti where id=85121")));
        // Two rows of negozio1's `sql` table must carry the rescheduling statement. The single
        // quotes around the time are doubled inside the like pattern.
        Assert.Equal(2L, Conta("negozio1", "`sql` where `sql` like '%crm_appuntamenti set data_appuntamento =''2085-03-09 11:00:00''%'"));
    }

    [Fact]
    public void Configurazione_crm_anche_nei_negozi()
    {
        Esegui("negozio2", "insert into configurazioni(tipo_prezzo) select '' from dual where not exists (select * from configurazioni)");
        // The link and the per-contact limit of 4 are read back from the shop's configurazioni
        // row.
        Nuova().salva_config_crm("https://pbx.example.org/O", 4);
        Assert.Equal("https://pbx.example.org/O", N2("select link_3cx from configurazioni limit 1"));
        Assert.Equal(4, Convert.ToInt32(N2("select crm_max_lavorazioni_per_contatto from configurazioni limit 1")));
    }

    [Fact]
    public void Messaggio_di_lista_modificato_anche_nei_negozi()
    {
        // The message is seeded in every schema with the same id. After the edit head office still
        // holds one row, so the edit changes the row in place.
        foreach (string s in schemi) Esegui(s, "insert into crm_messaggi(id,id_lista,titolo,messaggio) values (85131,85131,'O CIAO','vecchio')");
        Nuova().modifica_messaggio_lista("85131", "85131", "O CIAO", "Passa in negozio", "");
        Assert.Equal("Passa in negozio", N2("select messaggio from crm_messaggi where id=85131"));
        Assert.Equal(1L, Conta("npuntocassa", "crm_messaggi where id=85131"));
    }
}
