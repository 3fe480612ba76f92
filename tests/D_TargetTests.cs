/*
 * Integration tests for the target class, which works with targets (premi rows with target=1),
 * their groups in gruppi_target, service entries in contributo_premio, thresholds, constraints and
 * weights. The tests check these rows in the master and in the shops. Each test creates its own
 * target, either with D_Dati.Target or through target itself, and drives one area of the class
 * through a new instance. Several methods read ids set on the instance beforehand (idtarget,
 * idpista, idsoglia, idvoceServizio). Numbers often go in as text with a comma decimal, and the
 * asserts check how they are stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class D_TargetTests
{
    private readonly BaseDati fx;
    public D_TargetTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Each call builds a new target instance on the fixture's ip and passes the shop table twice,
    /// so no state carries over between checks.
    /// </summary>
    private target Nuovo() { return new target(BaseDati.ip, fx.negozi, fx.negozi); }

    private static string Val(string schema, string sql) { return Convert.ToString(BaseDati.Valore(schema, sql)); }

    [Fact]
    public void Testata_target_creata_modificata_cancellata_anche_nei_negozi()
    {
        target t = Nuovo();
        // inserisci_target reads the header from fields. The apostrophe in the title must survive
        // into the shop rows.
        t.codice_target = "TGD01"; t.titolo_target = "Target D'uno"; t.dal_target = "2026-01-01"; t.al_target = "2026-01-31";
        t.idOperatoreTelefonico = "3"; t.mail = true; t.homepage = true;
        t.inserisci_target();
        // The new id is looked up by code in the master and then used in the shops, where target=1
        // marks the row as a target.
        string id = Val("npuntocassa", "select id from premi where codice_target='TGD01'");
        Assert.Equal("Target D'uno", Val("negozio1", "select titolo from premi where target=1 and id=" + id));
        // The operator id and the homepage flag (true stored as 1) must reach negozio2.
        Assert.Equal("3|1", Val("negozio2", "select concat(id_operatore,'|',homepage) from premi where id=" + id));

        // The matching article is seeded by hand so that update_target's change to its Descrizione
        // can be checked.
        BaseDati.Esegui("npuntocassa", "insert into articolo(Codice,Descrizione,target) values ('TGD01','Target D''uno',1)");
        t.idtarget = id; t.titolo_target = "Target due";
        // update_target acts on idtarget and returns 1 for the single header it updates.
        Assert.Equal(1, t.update_target());
        Assert.Equal("Target due", Val("negozio2", "select titolo from premi where id=" + id));
        Assert.Equal("Target due", Val("npuntocassa", "select Descrizione from articolo where Codice='TGD01'"));

        // cancella_target removes the header from the master and the shops, and also removes the
        // target's article.
        t.cancella_target();
        Assert.Equal("0", Val("npuntocassa", "select count(*) from premi where id=" + id));
        Assert.Equal("0", Val("negozio1", "select count(*) from premi where id=" + id));
        Assert.Equal("0", Val("npuntocassa", "select count(*) from articolo where Codice='TGD01'"));

        // a recipient and a code with an apostrophe
        t = Nuovo();
        t.codice_target = "TGD'03"; t.titolo_target = "Target tre"; t.dal_target = "2026-01-01"; t.al_target = "2026-01-31";
        t.idOperatoreTelefonico = "3"; t.destinatari_email_ = "o'neil@example.it";
        t.inserisci_target();
        // The code contains an apostrophe, so the lookup doubles it inside the SQL literal.
        id = Val("npuntocassa", "select id from premi where codice_target='TGD''03'");
        Assert.Equal("o'neil@example.it", Val("negozio1", "select destinatari_email from premi where id=" + id));
        BaseDati.Esegui("npuntocassa", "insert into articolo(Codice,Descrizione,target) values ('TGD''03','Target tre',1)");
        t.idtarget = id; t.titolo_target = "Target quattro";
        Assert.Equal(1, t.update_target());
        Assert.Equal("Target quattro", Val("npuntocassa", "select Descrizione from articolo where Codice='TGD''03'"));

        // an insert that the server refuses (no telephone operator given) reaches the caller
        t = Nuovo();
        t.codice_target = "TGD05"; t.titolo_target = "Target cinque"; t.dal_target = "2026-01-01"; t.al_target = "2026-01-31";
        Assert.ThrowsAny<MySql.Data.MySqlClient.MySqlException>(() => t.inserisci_target());
    }

    [Fact]
    public void Elenco_target_divide_attivi_da_scaduti()
    {
        // Dates taken relative to today keep the first target current on whatever day the test
        // runs.
        string ieri = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), domani = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        int attivo = D_Dati.Target("TGD02A", ieri, domani);
        int scaduto = D_Dati.Target("TGD02S", "2020-01-01", "2020-01-31");
        // getTarget_3 returns three tables: the current target is in table 1, and the expired one
        // is in table 2 and also in table 0.
        DataSet ds = Nuovo().getTarget_3();
        Assert.Single(ds.Tables[1].Select("id=" + attivo));
        Assert.Empty(ds.Tables[1].Select("id=" + scaduto));
        Assert.Single(ds.Tables[2].Select("id=" + scaduto));
        Assert.Single(ds.Tables[0].Select("id=" + scaduto));
        Assert.Single(Nuovo().get_target_attivi().Select("id='" + attivo + "'"));
    }

    [Fact]
    public void Visibilita_e_giorni_lavorativi_del_target_nel_negozio()
    {
        int id = D_Dati.Target("TGD03", "2026-02-01", "2026-02-28");
        BaseDati.Esegui("negozio1", "update premi set visibile='NO' where id=" + id);
        target t = Nuovo();
        // pdv_visualizzato_target takes the shop's name rather than its id. With the target hidden
        // in negozio1, the result is false.
        Assert.False(t.pdv_visualizzato_target(id.ToString(), "NEGOZIO1"));
        // Saving with "SI" and "21,5" working days makes the target visible there.
        // carica_target_pv then reads 21.5 for centre 1.
        t.salva_visualizzazione_pdv_target_new(id.ToString(), "NEGOZIO1", "21,5", "SI");
        Assert.True(t.pdv_visualizzato_target(id.ToString(), "NEGOZIO1"));
        t.carica_target_pv("1", id.ToString());
        Assert.Equal(21.5, t.giorni_lavorativi);
        Assert.True(t.visualizzato);
        Assert.Equal(new DateTime(2026, 2, 1), Convert.ToDateTime(t.dal_target));
        // negozio2 keeps 0, so only the named shop changes. The master's sql table must hold the
        // update, with a dot decimal and a quoted id.
        Assert.Equal("0", Val("negozio2", "select giorni_lavorativi from premi where id=" + id));
        Assert.Equal("1", Val("npuntocassa", "select count(*) from `sql` where `sql` like '%giorni_lavorativi=''21.5''%where id=''" + id + "''%'"));
    }

    [Fact]
    public void Piste_create_e_raggruppate()
    {
        int id = D_Dati.Target("TGD04", "2026-01-01", "2026-01-31");
        target t = Nuovo();
        // Both groups come from the same instance, changing only the title and raggruppamento: 1
        // makes a grouping and 0 makes a plain group.
        t.idtarget = id.ToString(); t.tipo_pista = "N"; t.tipologia = 2;
        t.titolo_pista = "GRUPPO D04"; t.raggruppamento = "1"; t.inserisci_pista();
        t.titolo_pista = "PISTA D04"; t.raggruppamento = "0"; t.inserisci_pista();
        string gruppo = Val("npuntocassa", "select id from gruppi_target where gruppo='GRUPPO D04'");
        string pista = Val("npuntocassa", "select id from gruppi_target where gruppo='PISTA D04'");
        // The shop copy of the group keeps the master's id.
        Assert.Equal(pista, Val("negozio2", "select id from gruppi_target where gruppo='PISTA D04'"));
        // A threshold on the grouping, which the group must inherit when it joins.
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda) values (" + gruppo + ",'GRUPPO D04',1,10,'50','AZIENDA')");

        Assert.Single(t.dammi_piste_associabili_agruppo(gruppo).Select("id=" + pista));
        // Joining sets id_gruppo_padre in the shops and gives the group the grouping's threshold
        // (max 10) in the master.
        t.aggiungi_pista_agruppo(pista, gruppo, "GRUPPO D04", "PISTA D04");
        Assert.Single(t.dammi_piste_associate_agruppo(gruppo).Select("id=" + pista));
        Assert.Equal(gruppo, Val("negozio1", "select id_gruppo_padre from gruppi_target where id=" + pista));
        Assert.Equal(10m, Convert.ToDecimal(BaseDati.Valore("npuntocassa", "select max from soglie_target_new where idgruppo=" + pista)));

        // Leaving reverses both changes: the group loses its thresholds and gruppo_padre is empty
        // in negozio1.
        t.rimuovi_pista_dagruppo(pista);
        Assert.Empty(t.dammi_piste_associate_agruppo(gruppo).Rows);
        Assert.Equal("0", Val("npuntocassa", "select count(*) from soglie_target_new where idgruppo=" + pista));
        Assert.Equal("", Val("negozio1", "select gruppo_padre from gruppi_target where id=" + pista));
    }

    [Fact]
    public void Voce_servizio_inserita_modificata_e_cancellata()
    {
        int id = D_Dati.Target("TGD05", "2026-01-01", "2026-01-31");
        int pista = D_Dati.Pista(id, "PISTA D05", 0);
        target t = Nuovo();
        t.titolo_voceServizio = "SIM D05"; t.valore_voceServizio = "10"; t.id_premio_voceServizio = id.ToString();
        t.id_gruppo_voceServizio = pista.ToString(); t.gruppo_voceServizio = "PISTA D05"; t.soglia_voceServizio = "0";
        // The text "1,5" for punti is read back as 1.5 below.
        t.valenza = "2"; t.valenza_compenso = "1"; t.peso_percentuale = "0"; t.punti = "1,5"; t.punti_dipendente = "1";
        // Returns the new entry's id, which must be above 0.
        int voce = t.inserisci_voceServizio();
        Assert.True(voce > 0);
        Assert.Equal("SIM D05", Val("negozio1", "select titolo from contributo_premio where id=" + voce));

        // update_voce acts on idvoceServizio. valore_canoneServizio is a double that must land in
        // the shop's canone column.
        t.idvoceServizio = voce.ToString(); t.titolo_voceServizio = "SIM D05 NUOVA"; t.valore_canoneServizio = 9.5;
        Assert.NotEqual(0, t.update_voce());
        DataTable voci = t.getVoci(id.ToString(), pista.ToString());
        Assert.Single(voci.Rows);
        Assert.Equal("SIM D05 NUOVA", voci.Rows[0]["titolo"].ToString());
        Assert.Equal(1.5m, Convert.ToDecimal(voci.Rows[0]["punti"]));
        Assert.Equal(9.5m, Convert.ToDecimal(BaseDati.Valore("negozio2", "select canone from contributo_premio where id=" + voce)));

        t.idvoceServizio = voce.ToString();
        // Deleting returns 1 for the one entry and removes it from negozio2 as well.
        Assert.Equal(1, t.cancella_voceServizio());
        Assert.Equal("0", Val("negozio2", "select count(*) from contributo_premio where id=" + voce));
    }

    [Fact]
    public void Soglie_di_una_pista_passano_alle_piste_del_gruppo()
    {
        int id = D_Dati.Target("TGD06", "2026-01-01", "2026-01-31");
        int gruppo = D_Dati.Pista(id, "GRUPPO D06", 1);
        int figlia = D_Dati.Pista(id, "FIGLIA D06", 0);
        // Setting id_gruppo_padre makes the child group a member of the grouping.
        BaseDati.Esegui("npuntocassa", "update gruppi_target set id_gruppo_padre=" + gruppo + " where id=" + figlia);
        target t = Nuovo();
        t.azienda = "AZIENDA"; t.idpista = gruppo.ToString(); t.titolo_pista = "GRUPPO D06";
        t.sogliaMin = "10"; t.sogliaMax = "20,5"; t.premio = "100"; t.premio_secondario = "5"; t.fte = "1";
        // Inserting on the grouping (idpista) also creates the child's threshold, linked to the
        // grouping's new row through id_soglia_raggruppamento.
        t.inserisci_Soglie();
        DataTable madre = t.getSoglie(gruppo.ToString(), "GRUPPO D06", "AZIENDA", false, "");
        Assert.Single(madre.Rows);
        Assert.Equal(20.5m, Convert.ToDecimal(madre.Rows[0]["max"]));
        string id_soglia = madre.Rows[0]["id"].ToString();
        Assert.Equal(id_soglia, Val("npuntocassa", "select id_soglia_raggruppamento from soglie_target_new where idgruppo=" + figlia));

        // The update is keyed on idsoglia. The child is expected to take min 12 but keep premio
        // 100.
        t.idsoglia = id_soglia; t.sogliaMin = "12"; t.premio = "150";
        t.update_soglie(false);
        DataTable figlie = t.getSoglie(figlia.ToString(), "FIGLIA D06", "AZIENDA", true, gruppo.ToString());
        Assert.Single(figlie.Rows);
        Assert.Equal(12m, Convert.ToDecimal(figlie.Rows[0]["min"]));
        Assert.Equal("100", figlie.Rows[0]["premio"].ToString());

        // cancella_soglie uses the same idsoglia and must remove both the grouping's row and the
        // child's.
        t.cancella_soglie();
        Assert.Equal("0", Val("npuntocassa", "select count(*) from soglie_target_new where idgruppo in (" + gruppo + "," + figlia + ")"));
    }

    [Fact]
    public void Soglie_di_un_negozio_copiate_su_un_altro()
    {
        int id = D_Dati.Target("TGD061", "2026-01-01", "2026-01-31");
        int gruppo = D_Dati.Pista(id, "GRUPPO D061", 1);
        int figlia = D_Dati.Pista(id, "FIGLIA D061", 0);
        // The grouping has one threshold for centre 1 ($PDV$1) and one for centre 2 that the copy
        // must replace. The child's centre-1 row points at the grouping's centre-1 row.
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda) values (" + gruppo + ",'GRUPPO D061',1,5,'40','$PDV$1'),(" + gruppo + ",'GRUPPO D061',9,9,'9','$PDV$2')");
        string madre = Val("npuntocassa", "select id from soglie_target_new where idgruppo=" + gruppo + " and azienda='$PDV$1'");
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda,id_soglia_raggruppamento) values (" + figlia + ",'FIGLIA D061',1,5,'7','$PDV$1'," + madre + ")");
        // Copying from centre 1 to centre 2 leaves centre 2 with one row, max 5, with its child
        // row linked to that new id. Both of centre 1's rows stay in place.
        Nuovo().copia_soglie("1", "2", gruppo.ToString());
        DataTable copia = BaseDati.Leggi("npuntocassa", "select * from soglie_target_new where azienda='$PDV$2' and idgruppo=" + gruppo);
        Assert.Single(copia.Rows);
        Assert.Equal(5m, Convert.ToDecimal(copia.Rows[0]["max"]));
        Assert.Equal(copia.Rows[0]["id"].ToString(), Val("npuntocassa", "select id_soglia_raggruppamento from soglie_target_new where azienda='$PDV$2' and idgruppo=" + figlia));
        Assert.Equal("2", Val("npuntocassa", "select count(*) from soglie_target_new where azienda='$PDV$1' and idgruppo in (" + gruppo + "," + figlia + ")"));
    }

    [Fact]
    public void Soglie_per_negozio_e_per_servizio()
    {
        int id = D_Dati.Target("TGD07", "2026-01-01", "2026-01-31");
        int pista = D_Dati.Pista(id, "PISTA D07", 0);
        int servizio = D_Dati.Servizio(id, pista, "SERV D07", "1");
        target t = Nuovo();
        // Two calls for the same group and centre leave one row, holding the later value 35.5.
        t.aggiorna_soglia_negozio(pista.ToString(), "1", 30, 0);
        t.aggiorna_soglia_negozio(pista.ToString(), "1", 35.5m, 1);
        DataTable sn = t.dammi_soglie_negozi(pista.ToString(), "");
        Assert.Single(sn.Rows);
        Assert.Equal("NEGOZIO1", sn.Rows[0]["nomecentro"].ToString());
        Assert.Equal(35.5m, Convert.ToDecimal(sn.Rows[0]["soglia"]));
        // With an empty group and a target id, the listing covers the target's groups and names
        // each one in the pista column.
        Assert.Single(t.dammi_soglie_negozi("", id.ToString()).Select("pista='PISTA D07'"));

        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(idgruppo,gruppo,min,max,premio,azienda) values (" + pista + ",'PISTA D07',1,10,'50','AZIENDA')");
        string soglia = Val("npuntocassa", "select id from soglie_target_new where idgruppo=" + pista);
        DataTable valori = new DataTable();
        valori.Columns.Add("valore"); valori.Columns.Add("idservizio"); valori.Columns.Add("idsoglia");
        // Each row needs valore, idservizio and idsoglia, with valore written with a comma
        // decimal.
        valori.Rows.Add("0,75", servizio.ToString(), soglia);
        t.salva_soglie_servizi(valori);
        valori.Rows[0]["valore"] = "1,25";
        // The second save for the same service and threshold overwrites the value, leaving a
        // single row of 1.25.
        t.salva_soglie_servizi(valori);
        DataTable ss = t.dammi_soglie_servizi(pista.ToString(), "AZIENDA");
        Assert.Single(ss.Rows);
        Assert.Equal(1.25m, Convert.ToDecimal(ss.Rows[0]["valore"]));
    }

    [Fact]
    public void Vincoli_di_una_soglia()
    {
        target t = Nuovo();
        // The arguments end with the threshold id and the constraint name. Both rows for threshold
        // 910 must also reach negozio1.
        t.inserisci_vincoli_soglia("908", "909", "910", "PISTA", "[A]+[B]", "1", "5", "81");
        t.inserisci_vincoli_soglia("908", "909", "910", "PISTA", "[C]", "2", "2", "82");
        DataTable v = t.dammi_vincoli_soglia("910");
        Assert.Equal(2, v.Rows.Count);
        Assert.Equal("2", Val("negozio1", "select count(*) from target_vincoli where id_soglia=910"));
        // Deleting by row id removes one constraint; deleting by threshold id removes the rest, in
        // the shops as well.
        t.cancella_vincolo_soglia(v.Select("nome_vincolo=81")[0]["id"].ToString());
        Assert.Equal("82", Val("npuntocassa", "select group_concat(nome_vincolo) from target_vincoli where id_soglia=910"));
        t.cancella_vincoli_soglia("910");
        Assert.Empty(t.dammi_vincoli_soglia("910").Rows);
        Assert.Equal("0", Val("negozio1", "select count(*) from target_vincoli where id_soglia=910"));
    }

    [Fact]
    public void Valenze_servizio_per_negozio_e_per_periodo()
    {
        int id = D_Dati.Target("TGD09", "2026-01-01", "2026-01-31");
        int servizio = D_Dati.Servizio(id, 0, "SERV D09", "1");
        target t = Nuovo();
        // Each entry has the form service;centre;value with a comma decimal. The second save
        // changes centre 1 to 2 and leaves centre 2 at 3, so two rows remain.
        t.salva_valenzeservizio_pernegozio(new List<string> { servizio + ";1;1,5", servizio + ";2;3" });
        t.salva_valenzeservizio_pernegozio(new List<string> { servizio + ";1;2" });
        DataTable v = t.dammi_valenzeservizio_pernegozio(servizio.ToString());
        Assert.Equal(2, v.Rows.Count);
        Assert.Equal(2m, Convert.ToDecimal(v.Select("idcentro=1")[0]["valenza"]));
        Assert.Equal(2m, Convert.ToDecimal(BaseDati.Valore("negozio1", "select valenza from target_valenzaservizi where idcontributo=" + servizio + " and idcentro=1")));

        // A dated weight covering part of the month. The listing joins in the service title.
        t.inserisci_valenza_servizio_sudata(id.ToString(), servizio.ToString(), "2026-01-10", "2026-01-20", "0,5");
        DataTable sd = t.dammi_valenzaservizi_sudata(id.ToString());
        Assert.Single(sd.Rows);
        Assert.Equal("SERV D09", sd.Rows[0]["titolo"].ToString());
        Assert.Equal(new DateTime(2026, 1, 20), Convert.ToDateTime(sd.Rows[0]["al"]));
        // Deletion takes a list of row ids.
        t.elimina_valenza_servizi_sudata(new List<string> { sd.Rows[0]["id"].ToString() });
        Assert.Empty(t.dammi_valenzaservizi_sudata(id.ToString()).Rows);
    }

    [Fact]
    public void Avanzamento_pista_somma_le_vendite_con_la_valenza_del_negozio()
    {
        int id = D_Dati.Target("TGD10", "2026-03-01", "2026-03-31");
        int pista = D_Dati.Pista(id, "PISTA D10", 0);
        int sim = D_Dati.Servizio(id, pista, "SIM D10", "1");
        int adsl = D_Dati.Servizio(id, pista, "ADSL D10", "3");
        BaseDati.Esegui("negozio1", "insert into operatori(IDdip,nome,cognome) values (9010,'Mario','Rossi')");
        // A shop weight of 2 for sim at centre 1 is expected in place of sim's own "1", while adsl
        // keeps its "3".
        BaseDati.Esegui("npuntocassa", "insert into target_valenzaservizi(idcontributo,idcentro,valenza) values (" + sim + ",1,2)");
        D_Dati.Vendita("negozio1", 1, 91001, "2026-03-05", 9010, id, sim, sim, adsl);
        D_Dati.Vendita("negozio1", 1, 91002, "2026-04-05", 9010, id, sim);
        // Document 91003 is cancelled (annullato SI) and 91002 falls after the period. The
        // expected totals count neither of them.
        BaseDati.Esegui("negozio1", "insert into carscar(id,idCentro,documento,datadoc,idoperatore,annullato) values (91003,1,'CO','2026-03-06','9010','SI')");
        BaseDati.Esegui("negozio1", "insert into dettagli_carscar(CodiceOrdine,idCentro,id_riga,qta,id_premio,id_sotto_premio) values (91003,1,1,1," + id + "," + sim + ")");

        DataTable altri = new DataTable();
        // The same centre table is passed twice, and the ref table altri is not checked.
        DataTable dt = Nuovo().dammi_elaborazione_pista_target(id.ToString(), D_Dati.Centri(1, 20), "2026-03-01", "2026-03-31", fx.negozi, false, D_Dati.Centri(1, 20), ref altri);
        DataRow r = dt.Select("id_sotto_premio=" + sim)[0];
        Assert.Equal(2, Convert.ToInt32(r["totale"]));
        Assert.Equal(2m, Convert.ToDecimal(r["valenza"]));
        Assert.Equal("Mario Rossi", r["dipendente"].ToString());
        Assert.Equal(20, Convert.ToInt32(r["giorni_scarico"]));
        Assert.Equal("AZIENDA", r["azienda"].ToString());
        DataRow a = dt.Select("id_sotto_premio=" + adsl)[0];
        Assert.Equal(1, Convert.ToInt32(a["totale"]));
        Assert.Equal(3m, Convert.ToDecimal(a["valenza"]));
    }

    [Fact]
    public void Cambio_stato_pratica_di_una_vendita()
    {
        D_Dati.Vendita("negozio2", 2, 91101, "2026-03-05", 1, 1, 1);
        // The shop's lines for order 91101 at centre 2 take the state, the target state and the
        // note. A row with the statement must reach the master's sql table.
        Nuovo().cambia_stato_pratica("91101", "2", "1", "4", 1, fx.negozio2, "KO ufficio");
        DataTable r = BaseDati.Leggi("negozio2", "select * from dettagli_carscar where CodiceOrdine=91101");
        Assert.Equal("4", r.Rows[0]["stato_pratiche"].ToString());
        Assert.Equal("1", r.Rows[0]["stato_target_pratica"].ToString());
        Assert.Equal("KO ufficio", r.Rows[0]["note_stato"].ToString());
        Assert.Equal("1", Val("npuntocassa", "select count(*) from `sql` where ip='127.0.0.1' and `sql` like '%stato_pratiche=''4''%codiceordine=''91101''%'"));
    }

    [Fact]
    public void Configurazione_soglie_target_web()
    {
        int id = D_Dati.Target("TGD12", "2026-01-01", "2026-01-31");
        int gruppo = D_Dati.Pista(id, "GRUPPO D12", 1);
        int figlia = D_Dati.Pista(id, "FIGLIA D12", 0);
        BaseDati.Esegui("npuntocassa", "update gruppi_target set id_gruppo_padre=" + gruppo + " where id=" + figlia);
        target t = Nuovo();
        // Saving on the grouping returns true and also writes the child. The test expects min to
        // read back as 11 from the 10 given, and premio as 7,5 on the grouping but 0 on the child.
        Assert.True(t.salva_config_soglie_targetweb(id.ToString(), gruppo.ToString(), "77", "1", "10", "20", "7.5", "3", "0", "0", "0", "0"));
        DataTable s = t.dammi_configurazioni_soglie_targetWeb(gruppo.ToString());
        Assert.Single(s.Rows);
        Assert.Equal("11", s.Rows[0]["min"].ToString());
        Assert.Equal("7,5", s.Rows[0]["premio"].ToString());
        Assert.Equal("0", t.dammi_configurazioni_soglie_targetWeb(figlia.ToString()).Rows[0]["premio"].ToString());

        // Raising max to 25,5 with the flag set to true reaches the child, where it reads 25.5,
        // while the grouping shows 25,5.
        t.modifica_configurazione_soglie_targetWeb(s.Rows[0]["id"].ToString(), "12", "25,5", "9", true, gruppo.ToString(), "1", "77", "3", "0", "0", "0", "0");
        Assert.Equal("25.5", t.dammi_configurazioni_soglie_targetWeb(figlia.ToString()).Rows[0]["max"].ToString());
        Assert.Equal("25,5", t.dammi_configurazioni_soglie_targetWeb(gruppo.ToString()).Rows[0]["max"].ToString());

        // Deleting by grouping removes the grouping's rows and its children's rows.
        t.elimina_configurazione_soglie_targetWeb_padre_e_figli(gruppo.ToString(), "3", "0", "0", "0", "0", "1", "77");
        Assert.Empty(t.dammi_configurazioni_soglie_targetWeb(gruppo.ToString()).Rows);
        Assert.Empty(t.dammi_configurazioni_soglie_targetWeb(figlia.ToString()).Rows);
    }

    [Fact]
    public void Tipologia_target_web_letta_per_id()
    {
        BaseDati.Esegui("npuntocassa", "insert into tabella_operatoritelefonici(id,operatore) values (913,'OPERATORE D13')");
        BaseDati.Esegui("npuntocassa", "insert into tabella_targetweb_tipologie(id,tipologia,id_operatore) values (9131,'CONSUMER',913)");
        // Looked up by id, the row carries the joined operator name. An empty id lists every type,
        // this one included.
        DataTable t = Nuovo().get_targetweb_tipologia("9131");
        Assert.Single(t.Rows);
        Assert.Equal("OPERATORE D13", t.Rows[0]["operatore"].ToString());
        Assert.Single(Nuovo().get_targetweb_tipologia("").Select("id='9131'"));
    }
}
