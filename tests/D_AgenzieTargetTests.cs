/*
 * Checks the agency/target features: customer contacts linked to shop and operator, which targets,
 * tracks and services a shop can see, activation and point totals with their monthly projection,
 * duplicate-data detection, and recording a practice both centrally and in the shop. Targets,
 * tracks, services and sales come from the `D_Dati` helpers, which give a row the same id in every
 * schema, so the central and shop reads line up. The checks run on rows these tests create, found
 * by their ids or codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlraLix;
using Xunit;

[Collection("db")]
public class D_AgenzieTargetTests
{
    private readonly BaseDati fx;
    public D_AgenzieTargetTests(BaseDati fx) { this.fx = fx; }

    /// <summary>
    /// Fresh `agenzie_target` per call, so no state carries over between steps.
    /// </summary>
    private agenzie_target Nuovo() { return new agenzie_target(BaseDati.ip, fx.negozi, fx.negozi); }

    [Fact]
    public void Contatto_agenzia_registrato_e_letto_con_negozio_e_operatore()
    {
        // The operator must exist centrally for the contact listing to return the surname as
        // `cognome1`, next to shop 2's name and today's date.
        BaseDati.Esegui("npuntocassa", "insert into operatori(IDdip,nome,cognome) values (9201,'Anna','Bianchi')");
        Nuovo().inserisci_contatto("Luca", "Verdi D20", "333", "l@v.it", "idraulico", "offerta", "prezzo", 9201, 2);
        DataRow[] r = Nuovo().dammi_contatti().Select("telefono='333' and motivo_nonvendita='prezzo'");
        Assert.Single(r);
        Assert.Equal("NEGOZIO2", r[0]["nomecentro"].ToString());
        Assert.Equal("Bianchi", r[0]["cognome1"].ToString());
        Assert.Equal(DateTime.Today, Convert.ToDateTime(r[0]["data_contatto"]));
    }

    [Fact]
    public void Target_piste_e_servizi_visibili_al_negozio()
    {
        int visibile = D_Dati.Target("TGD21V", "2026-01-01", "2026-01-31");
        int nascosto = D_Dati.Target("TGD21N", "2026-01-01", "2026-01-31");
        // Hides the second target from shops in the central schema only; `get_target` must then
        // leave it out.
        BaseDati.Esegui("npuntocassa", "update premi set visibile_pdv=0 where id=" + nascosto);
        int pista = D_Dati.Pista(visibile, "PISTA D21", 0);
        // A group with `raggruppamento` 1 is not expected among the tracks, so `dammi_piste`
        // returns just "PISTA D21".
        D_Dati.Pista(visibile, "GRUPPO D21", 1);
        int sim = D_Dati.Servizio(visibile, pista, "SIM D21", "1");
        int adsl = D_Dati.Servizio(visibile, pista, "ADSL D21", "1");
        // `visibile_servizio` 0 on the ADSL link keeps it out of `dammi_servizi`, leaving only the
        // SIM service.
        BaseDati.Esegui("npuntocassa", "insert into articoli_premi(id_contributo,id_premio,codice,visibile_servizio) values (" + sim + "," + visibile + ",'ASIM',1),(" + adsl + "," + visibile + ",'AADSL',0)");

        agenzie_target a = Nuovo();
        DataTable target = a.get_target();
        Assert.Single(target.Select("id='" + visibile + "'"));
        Assert.Empty(target.Select("id='" + nascosto + "'"));
        DataTable piste = a.dammi_piste(visibile.ToString());
        Assert.Single(piste.Rows);
        Assert.Equal("PISTA D21", piste.Rows[0]["gruppo"].ToString());
        DataTable servizi = a.dammi_servizi(visibile.ToString(), pista.ToString());
        Assert.Single(servizi.Rows);
        Assert.Equal("SIM D21", servizi.Rows[0]["titolo"].ToString());
    }

    [Fact]
    public void Attivazioni_e_punti_per_dipendente_pista_e_negozio_con_proiezione()
    {
        int id = D_Dati.Target("TGD22", "2025-05-01", "2025-05-31");
        // 20 working days in the month, set in the `negozio1` copy of the target, drive the
        // projection checked below.
        BaseDati.Esegui("negozio1", "update premi set giorni_lavorativi=20 where id=" + id);
        int pista = D_Dati.Pista(id, "PISTA D22", 0);
        int sim = D_Dati.Servizio(id, pista, "SIM D22", "1");
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_negozio(idgruppo,idnegozio,soglia) values (" + pista + ",1,60)");
        // Employee 9221 sells two SIM lines on one day, and employee 9222 sells one the next day:
        // three activations over two days.
        D_Dati.Vendita("negozio1", 1, 92201, "2025-05-02", 9221, id, sim, sim);
        D_Dati.Vendita("negozio1", 1, 92202, "2025-05-03", 9222, id, sim);

        agenzie_target a = Nuovo();
        DataSet ds = a.dammi_datiattivazioni_dipendente(id.ToString(), "9221", "1");
        DataTable punti = ds.Tables["PUNTI PER PISTA"];
        Assert.Single(punti.Rows);
        // `D_Dati.Servizio` gives each service 2 employee points, so 9221's two lines give 4, with
        // two detail rows.
        Assert.Equal(4m, Convert.ToDecimal(punti.Rows[0]["punti_dipendente"]));
        Assert.Equal(2, ds.Tables["DETTAGLI PUNTI"].Rows.Count);
        Assert.Equal(3, a.dammi_datiattivazioni_pista(id.ToString(), pista.ToString(), "1").Rows.Count);

        DataTable att = a.dammi_attivazioni(id.ToString(), "1");
        DataRow r = att.Select("idpista='" + pista + "'")[0];
        Assert.Equal(3, Convert.ToDouble(r["attivazioni"]));
        Assert.Equal(2, Convert.ToDouble(r["giorni_lavorati"]));
        Assert.Equal(60, Convert.ToDouble(r["soglia"]));
        // Projection is 3 activations / 2 days × 20 days = 30, which is 50% of the threshold of
        // 60; the daily average is (60 − 3) / (20 − 2) = 57/18.
        Assert.Equal(30, Convert.ToDouble(r["attivazioni_proiezione"]), 6);
        Assert.Equal(50, Convert.ToDouble(r["percentuale_proiezione"]), 6);
        Assert.Equal(57.0 / 18, Convert.ToDouble(r["media_giorno"]), 6);
    }

    [Fact]
    public void Dato_gia_inserito_solo_su_vendite_non_annullate()
    {
        D_Dati.Vendita("negozio2", 2, 92301, "2026-03-05", 1, 1, 1);
        BaseDati.Esegui("negozio2", "update dettagli_carscar set sim='SIMD23' where CodiceOrdine=92301");
        agenzie_target a = Nuovo();
        // The SIM code counts as already entered only for the shop that sold it (centre 2), and it
        // stops counting once that receipt is cancelled.
        Assert.True(a.dato_gia_inserito("sim", "SIMD23", "2"));
        Assert.False(a.dato_gia_inserito("sim", "SIMD23", "1"));
        BaseDati.Esegui("negozio2", "update carscar set annullato='SI' where id=92301");
        Assert.False(a.dato_gia_inserito("sim", "SIMD23", "2"));
    }

    [Fact]
    public void Pratica_registrata_in_centrale_e_nel_negozio()
    {
        List<dettagli_doc> righe = new List<dettagli_doc>();
        foreach (string imei in new[] { "IMEID24A", "IMEID24B" })
        {
            dettagli_doc d = new dettagli_doc(fx.negozi, BaseDati.ip);
            d.idcentro = 2; d.cod_articolo = "ARTD24"; d.id_premio = "924"; d.id_sottopremio = "925"; d.imei = imei; d.operatore = "TIM";
            righe.Add(d);
        }
        // Two lines with different IMEIs are recorded for shop 2; the receipt is then found
        // centrally by day, centre and operator, and its id is used to read the shop copy.
        Assert.True(Nuovo().inserimento_pratica("9241", "Mario Rossi", "2", "NEGOZIO2", righe, "2025-07-04"));
        string id = Convert.ToString(BaseDati.Valore("npuntocassa", "select id from carscar where documento='CO' and datadoc='2025-07-04' and idCentro=2 and idoperatore='9241'"));
        DataTable testa = BaseDati.Leggi("negozio2", "select * from carscar where id=" + id);
        Assert.Equal("NEGOZIO2", testa.Rows[0]["Magazzino"].ToString());
        Assert.Equal("1", testa.Rows[0]["numerodoc"].ToString());
        DataTable dett = BaseDati.Leggi("negozio2", "select * from dettagli_carscar where CodiceOrdine=" + id + " order by id_riga");
        Assert.Equal(2, dett.Rows.Count);
        Assert.Equal("IMEID24B", dett.Rows[1]["imei"].ToString());
        Assert.Equal("925", dett.Rows[1]["id_sotto_premio"].ToString());
        Assert.True(Nuovo().dato_gia_inserito("imei", "IMEID24A", "2"));

        Nuovo().inserimento_pratica("9241", "Mario Rossi", "2", "NEGOZIO2", righe.GetRange(0, 1), "2025-07-04");
        // Recording a second practice for the same day and centre raises the highest receipt
        // number to 2.
        Assert.Equal("2", Convert.ToString(BaseDati.Valore("npuntocassa", "select max(numerodoc+0) from carscar where documento='CO' and datadoc='2025-07-04' and idCentro=2")));
    }
}
