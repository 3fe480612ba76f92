/*
 * Checks the operatori class: lookup by phone with enabled companies and shops, the password clash
 * check, deletion, CRM logout and an administrator's dashboard shops. Several methods report
 * through fields on the instance, such as id, esiste and negozi_abilitati, so each call has to run
 * before its field is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;
using static BaseDati;
using static C_Db;

[Collection("db")]
public class O_OperatoriTests
{
    readonly BaseDati fx;
    public O_OperatoriTests(BaseDati fx) { this.fx = fx; }

    operatori Nuovo() { return new operatori(ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Operatore_trovato_dal_telefono_con_aziende_e_negozi_assegnati()
    {
        Esegui("npuntocassa", "insert into operatori(idDip,nome,cognome,matricola,mansione) values (85081,'TEL','O','3338508100','VENDITORE')");
        operatori op = Nuovo();
        // The operator gets company AZIENDA with shop 2 here and shop 1 through inserisciPDV.
        // Together they give the 2 enabled shops expected below.
        op.inserisci_aziende_pdv_operatore("85081", new List<string> { "AZIENDA" }, new List<string> { "2" });
        op.inserisciPDV("85081", "1");
        // The number is stored in matricola. The call fills op.id and op.negozi_abilitati instead
        // of returning them.
        op.getOperatoreBynumtel("3338508100");
        Assert.Equal("85081", op.id);
        Assert.Equal(2, op.negozi_abilitati.Rows.Count);
        Assert.Equal("AZIENDA", op.caricaAziendeAbilitate("85081").Rows[0]["cod_azienda"]);
    }

    [Fact]
    public void Password_gia_usata_da_un_altro_operatore()
    {
        Esegui("npuntocassa", "insert into operatori(idDip,nome,cognome,password,mansione) values (85082,'PW','O','pw-o-85082','AMMINISTRATORE')");
        operatori altro = Nuovo();
        altro.id = "85083"; altro.password = "pw-o-85082";
        // 85083 asks for the password already held by 85082, so esiste becomes true.
        altro.pwdExist();
        Assert.True(altro.esiste);
        operatori stesso = Nuovo();
        stesso.id = "85082"; stesso.password = "pw-o-85082";
        // An operator keeping its own password is not a clash.
        stesso.pwdExist();
        Assert.False(stesso.esiste);
        Assert.True(stesso.superAdminExist());
    }

    [Fact]
    public void Operatore_cancellato_solo_in_sede()
    {
        foreach (string s in schemi) Esegui(s, "insert into operatori(idDip,nome,cognome) values (85084,'VIA','O')");
        operatori op = Nuovo();
        op.id = "85084";
        // cancellaOperatore returns 1 for the row removed. Only head office loses it, and negozio1
        // keeps its copy.
        Assert.Equal(1L, op.cancellaOperatore());
        Assert.Equal(0L, Conta("npuntocassa", "operatori where idDip=85084"));
        Assert.Equal(1L, Conta("negozio1", "operatori where idDip=85084"));
    }

    [Fact]
    public void Uscita_dal_crm()
    {
        operatori op = Nuovo();
        // login_operatore_crm returns the new session id, which logout takes as a string.
        int id = op.login_operatore_crm("85085", "OPERATORE O");
        op.logout_operatore_crm(id.ToString(), "OPERATORE O");
        Assert.Empty(op.dammi_operatori_loggati_crm().Select("id=" + id));
    }

    [Fact]
    public void Aziende_dell_amministratore_e_negozi_della_dashboard()
    {
        operatori op = Nuovo();
        DataRow az = Assert.Single(op.caricaAziendeAmministratore("85086", false).Rows.Cast<DataRow>());
        Assert.Equal("AZIENDA", az["cod_azienda"]);
        // Two dashboard rows are expected for operator 85086.
        op.inserisci_storevisibili_daoperatore("85086");
        Assert.Equal(2L, Conta("npuntocassa", "dashboard_utenti_negozi where id_operatore=85086"));
    }
}
