/*
 * Xunit tests that seed the shop databases (negozio1, negozio2) and the central npuntocassa, then
 * call one vendite method and check what it returns or writes. Methods that edit data are checked
 * on both the shop and central copies. Some are also checked in the `sql` table of npuntocassa,
 * which keeps the text of each replicated statement. Every test builds a new vendite with the
 * fixture's address and shop list after the it-IT culture is set. The methods take dates in
 * whichever format each test passes: yyyyMMdd, yyyy-MM-dd or dd/MM/yyyy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlraLix;
using Xunit;

[Collection("db")]
public class E_VenditeTests
{
    readonly BaseDati fx;
    /// <summary>
    /// Each test gets its own instance, built in the constructor.
    /// </summary>
    readonly vendite v;

    /// <summary>
    /// The culture is set before vendite is built, so any culture-dependent formatting inside it
    /// sees it-IT.
    /// </summary>
    public E_VenditeTests(BaseDati fx)
    {
        this.fx = fx;
        E_Dati.Italiano();
        v = new vendite(BaseDati.ip, fx.negozi);
    }

    [Fact]
    public void Incasso_del_giorno_per_la_chiusura_cassa()
    {
        E_Dati.Articolo("negozio1", "E501", "COVER", "famiglia='COVER',idgruppo=51");
        // E502 is marked target=1, and its line below is expected to stay out of the group totals.
        E_Dati.Articolo("negozio1", "E502", "SIM", "target=1");
        E_Dati.Testata("negozio1", 501, 1, "CO", "2024-01-05");
        E_Dati.Riga("negozio1", 501, 1, 1, "E501", 2, 10, 1, "scontrino='SI'");
        E_Dati.Riga("negozio1", 501, 1, 2, "E502", 1, 100, 0, "scontrino='NO'");
        // Receipt 502 is voided, so its 50 must not reach the total.
        E_Dati.Testata("negozio1", 502, 1, "CO", "2024-01-05", "annullato='SI'");
        E_Dati.Riga("negozio1", 502, 1, 1, "E501", 1, 50, 0, "scontrino='SI'");
        E_Dati.Testata("negozio1", 503, 1, "CO", "2024-01-05");
        E_Dati.Riga("negozio1", 503, 1, 1, "E501", 1, 30, 0, "scontrino='NO'");

        // the target line and the voided receipt are left out: 2*10-1 + 30
        DataRow r = Assert.Single(v.getincassatogiorno_pergruppoesottogruppo("20240105", fx.negozio1).Rows.Cast<DataRow>());
        // All counted lines are of article E501, so they collapse into one COVER row.
        Assert.Equal("COVER", r["famiglia"]);
        Assert.Equal(49.0, Convert.ToDouble(r["totale"]), 2);
        // The quantity adds the 2 pieces of receipt 501 and the 1 piece of receipt 503.
        Assert.Equal(3.0, Convert.ToDouble(r["qta"]));
        // Receipt 501 is the only non-voided receipt with a line marked scontrino='SI'; receipt
        // 502 also has one but is voided.
        Assert.Equal(1, v.dammi_scontrini_fiscali("20240105", fx.negozio1));
    }

    [Fact]
    public void Conto_galrotro_del_giorno()
    {
        E_Dati.Articolo("negozio1", "E2401", "COVER", "scontrino='SI'");
        E_Dati.Testata("negozio1", 2401, 1, "CO", "2024-01-24", "ora='10:30'");
        E_Dati.Riga("negozio1", 2401, 1, 1, "E2401", 1, 15, 0, "scontrino='NO',operatore='ANNA'");
        E_Dati.Testata("negozio1", 2402, 1, "CO", "2024-01-25");
        E_Dati.Riga("negozio1", 2402, 1, 1, "E2401", 1, 20, 0, "scontrino='NO'");

        // This method takes its date as yyyy-MM-dd, and receipt 2402 of the next day must not
        // appear.
        DataRow r = Assert.Single(v.getVendite_contogalrotro_dettagli("2024-01-24", fx.negozio1).Rows.Cast<DataRow>());
        // numerodoc is a string, because Testata stores it as the quoted id.
        Assert.Equal("2401", r["numerodoc"]);
        // The header date and its ora column are merged into a single dd/MM/yyyy HH:mm string.
        Assert.Equal("24/01/2024 10:30", r["datadoc"]);
        // The operator comes from the receipt line, since Testata sets none on the header.
        Assert.Equal("ANNA", r["operatore"]);
    }

    [Fact]
    public void Vendite_del_giorno_con_il_cliente()
    {
        BaseDati.Esegui("npuntocassa", "insert into contatti set id=601,idcentro=1,nome='MARIO',cognome='ROSSI',cf='RSSMRA'");
        E_Dati.Testata("negozio1", 601, 1, "CO", "2024-01-06", "idcontatto=601,idcentro_contatto=1,totlordo=40");
        E_Dati.Testata("negozio1", 602, 1, "RC", "2024-01-06", "totlordo=-5");
        E_Dati.Testata("negozio1", 603, 1, "DDT", "2024-01-06");

        // Only sale 601 has a contact, 602 is a return and 603 is a delivery note.
        DataTable dt = v.get_vendite_giorno("20240106", fx.negozio1, "desc");

        // The ids are sorted here, so the "desc" argument is not checked. The DDT document is
        // expected to be left out.
        Assert.Equal(new[] { "601", "602" }, dt.Rows.Cast<DataRow>().Select(r => r["id"].ToString()).OrderBy(x => x).ToArray());
        Assert.Equal("ROSSI", dt.Select("id=601")[0]["cognome"]);
        // A receipt without a contact still appears, with a null surname.
        Assert.Equal(DBNull.Value, dt.Select("id=602")[0]["cognome"]);
    }

    [Fact]
    public void Tracciamento_imei_su_tutti_i_negozi()
    {
        BaseDati.Esegui("npuntocassa", "insert into contatti set id=701,idcentro=2,nome='LUCA',cognome='BIANCHI',cf='BNCLCU'");
        E_Dati.Articolo("negozio2", "E701", "SMARTPHONE");
        // The contact has idcentro 2, matching the shop of the sale, so the customer lookup joins
        // on both id and centre.
        E_Dati.Testata("negozio2", 701, 2, "CO", "2024-01-07", "idcontatto=701,idcentro_contatto=2");
        E_Dati.Riga("negozio2", 701, 2, 1, "E701", 1, 300, 0, "imei='E7IMEI0001',operatore='ANNA'");
        // The voided receipt 702 carries the same IMEI and must not be returned.
        E_Dati.Testata("negozio2", 702, 2, "CO", "2024-01-07", "annullato='SI'");
        E_Dati.Riga("negozio2", 702, 2, 1, "E701", 1, 300, 0, "imei='E7IMEI0001'");

        // Only the IMEI argument is filled in, and the empty strings leave the other filters
        // unset. No shop is named, so the search covers every shop in the list.
        DataTable dt = v.getImei_vendite("", "E7IMEI0001", "", "", "", "", "", "", "", "");

        DataRow r = Assert.Single(dt.Rows.Cast<DataRow>());
        // The shop is reported as its uppercase magazzino name.
        Assert.Equal("NEGOZIO2", r["puntovendita"]);
        Assert.Equal("SMARTPHONE", r["descrizione"]);
        Assert.Equal("BIANCHI", r["cognome"]);
        Assert.Equal("ANNA", r["operatore"]);
    }

    [Fact]
    public void Correzione_di_una_riga_venduta_replicata_in_centrale()
    {
        E_Dati.Testata("negozio1", 801, 1, "CO", "2024-01-08");
        E_Dati.Riga("negozio1", 801, 1, 1, "E801", 1, 20, 0, "imei='OLD'");

        // The arguments are receipt id, centre, line and magazzino, followed by the new values.
        // The new article code comes last.
        int n = v.modificaDettaglioCarscar("801", "1", "1", "NEGOZIO1", "E8IMEI", "E8SIM", "8008", "3330000008", "9009", "4", "5", "SIM VOCE", "E802");

        // The returned count is the number of shop rows changed: one line.
        Assert.Equal(1, n);
        DataRow r = BaseDati.Leggi("negozio1", "select * from dettagli_carscar where codiceordine=801").Rows[0];
        // The new values, in argument order, land in these columns, with the trailing article code
        // going into codice.
        Assert.Equal("E802|E8IMEI|E8SIM|8008|3330000008|9009|4|5|SIM VOCE",
            string.Join("|", new[] { "codice", "imei", "sim", "fatturads", "ntelefono", "clientepda", "id_premio", "id_sotto_premio", "desc_articolo" }.Select(c => r[c].ToString())));
        // The same update is logged in npuntocassa under this machine's address, with codiceordine
        // written as a quoted string.
        Assert.Equal(1L, BaseDati.Valore("npuntocassa", "select count(*) from `sql` where ip='127.0.0.1' and `sql` like '%E8IMEI%codiceordine=''801''%'"));
        // The read-back shows desc_articolo under the name descr_art.
        DataRow letta = v.getArticoloVenduto("801", "1", "1", "NEGOZIO1").Rows[0];
        Assert.Equal("E8IMEI", letta["imei"]);
        Assert.Equal("SIM VOCE", letta["descr_art"]);
    }

    [Fact]
    public void Correzione_pagamenti_aggiorna_la_cassa_del_giorno()
    {
        // Receipt 901 exists in both the shop and the central database, so both copies can be
        // checked.
        E_Dati.Testata("negozio1", 901, 1, "CO", "2024-01-09", "pagamento='contanti',totalepag=50,totlordo=50");
        E_Dati.Testata("npuntocassa", 901, 1, "CO", "2024-01-09", "pagamento='contanti',totalepag=50,totlordo=50");
        // Receipt 902 exists only in the shop, and its 20 in cash feeds the day's cash total along
        // with 901.
        E_Dati.Testata("negozio1", 902, 1, "CO", "2024-01-09", "pagamento='contanti',totalepag=20,totlordo=20");
        // importoPC starts at 70, the 50 plus 20 paid in cash that day.
        BaseDati.Esegui("negozio1", "insert into cassaeffettiva set id=901,data='2024-01-09',importo=0,importoPC=70");

        // Amounts are passed in Italian format with a decimal comma. 901's 50 becomes 30 by debit
        // card plus 20 in cash.
        int n = v.modificaPagamenti("901", "1", "", "NEGOZIO1", "30,00", "bancomat", "20,00", "contanti", "2024-01-09", "");

        Assert.Equal(1, n);
        // Both copies of the header must hold the new payment split.
        foreach (string db in new[] { "negozio1", "npuntocassa" })
            Assert.Equal("bancomat 30 contanti 20", BaseDati.Valore(db, "select concat(pagamento,' ',round(totalepag),' ',pagamento2,' ',round(totalepag2)) from carscar where id=901"));
        // cash of the day: 50+20 before, 20 (second payment of 901) + 20 after
        Assert.Equal(40.0, Convert.ToDouble(BaseDati.Valore("negozio1", "select importoPC from cassaeffettiva where id=901")));
    }

    [Fact]
    public void Registro_dei_cambi_di_pagamento()
    {
        E_Dati.Testata("negozio2", 1001, 2, "CO", "2024-01-10", "pagamento='bancomat',totalepag=15");

        // Records a change of receipt 1001 from the old 15,00 in cash. The call returns the new
        // log id, which must not be empty.
        string id = v.salvaLogModificaPagamento("NEGOZIO2", "1001", "15,00", "contanti", "0", "", "", "ANNA", "7", "2024-01-10 10:00:00");

        Assert.NotEqual("", id);
        // The list takes a dd/MM/yyyy range and spans shops, so the row is found by its receipt
        // id.
        DataRow r = v.elenco_cambio_pagamenti_new("10/01/2024", "11/01/2024").Rows.Cast<DataRow>().Single(x => x["id_carscar"].ToString() == "1001");
        Assert.Equal("NEGOZIO2", r["puntovendita"]);
        // "da" shows the logged old payment, and "a" shows the payment now on the header. The two
        // are separated by Environment.NewLine, with amounts using a decimal comma.
        Assert.Equal("da 15,00 contanti" + Environment.NewLine + "a 15,00 bancomat", r["pagamento"]);
        Assert.Equal("ANNA", r["Operatore"]);

        // a change logged with no date is listed without one
        E_Dati.Testata("negozio2", 1002, 2, "CO", "2024-01-10", "pagamento='bancomat',totalepag=15");
        BaseDati.Esegui("negozio2", "insert into modificapagamento set id_carscar=1002,id_centro=2,data=null,valorePagamento=15,pagamento='contanti'");
        // Empty range strings are accepted, and the undated row 1002 is still returned.
        Assert.True(v.elenco_cambio_pagamenti_new("", "").Rows.Cast<DataRow>().Single(x => x["id_carscar"].ToString() == "1002").IsNull("datamod"));
    }

    [Fact]
    public void Elenco_buoni_e_annullamento_di_un_buono()
    {
        // The voucher is valid, dated 11 January, and linked to receipt 1101.
        BaseDati.Esegui("negozio1", "insert into rc set id=1101,idcarscar=1101,cbuono='BUONO1101',buonovalido='SI',databuono='2024-01-11',totbuono=25,nomeCognome='MARIO ROSSI',cf='RSSMRA'");
        BaseDati.Esegui("negozio1", "insert into configurazione_buoni set id=11,msg='PROMO NATALE'");
        // This link row ties the voucher to promotion configuration 11, which supplies its
        // message.
        BaseDati.Esegui("negozio1", "insert into buoni_promozioni set id_carscar=1101,id_buono=1101,tipo_promozione=11");

        // The arguments are magazzino, database, centre, state filter and a yyyy-MM-dd range. The
        // state filter is "VALIDI" here and "NON VALIDI" below.
        DataRow r = v.getElencoBuoni("NEGOZIO1", "negozio1", "1", "VALIDI", "2024-01-11", "2024-01-11").Rows.Cast<DataRow>().Single(x => x["cbuono"].ToString() == "BUONO1101");
        Assert.Equal("PROMO NATALE", r["mess_configBuono"]);
        // totbuono is read as a decimal, so the expected value is 25m.
        Assert.Equal(25m, r["totbuono"]);

        // The arguments are voucher id, magazzino, operator id and name, and the reason stored as
        // the invalidation note.
        v.invalida_buono("1101", "NEGOZIO1", "7", "ANNA", "SCADUTO");

        Assert.Empty(v.getElencoBuoni("NEGOZIO1", "negozio1", "1", "VALIDI", "2024-01-11", "2024-01-11").Rows);
        DataRow inv = v.getElencoBuoni("NEGOZIO1", "negozio1", "1", "NON VALIDI", "2024-01-11", "2024-01-11").Rows[0];
        Assert.Equal("SCADUTO", inv["invalidato_note"]);
        // The invalidated voucher carries "-2" as the receipt of its invalidation.
        Assert.Equal("-2", inv["invalidato_idCarscar"]);
        // The update that sets buonovalido to NO is also logged centrally, with the voucher id
        // quoted.
        Assert.Equal(1L, BaseDati.Valore("npuntocassa", "select count(*) from `sql` where `sql` like '%update rc set buonovalido=''NO''%where id=''1101''%'"));
    }

    [Fact]
    public void Dati_di_vendita_per_lo_spesometro()
    {
        E_Dati.Articolo("negozio1", "E1201", "CUSTODIA");
        // The target=1 SIM line must stay out of the sales data.
        E_Dati.Articolo("negozio1", "E1202", "SIM", "target=1");
        E_Dati.Testata("negozio1", 1201, 1, "CO", "2024-01-12");
        // 2 pieces at 61 give a line total of 122, with VAT 22 and a last cost of 20 each.
        E_Dati.Riga("negozio1", 1201, 1, 1, "E1201", 2, 61, 0, "iva=22,costo_ultimo=20,scontrino='SI'");
        E_Dati.Riga("negozio1", 1201, 1, 2, "E1202", 1, 10, 0);

        DataRow r = Assert.Single(v.getVenduto_perFormSpese("2024-01-12", "2024-01-12", "NEGOZIO1").Rows.Cast<DataRow>());
        // net of VAT 122/1.22 = 100, less cost 2*20
        Assert.Equal(60.0, Convert.ToDouble(r["margine"]), 2);
    }

    [Fact]
    public void Venduto_per_negozio_dalle_vendite_elaborate()
    {
        // Lines with this configured deposit code are left out of the totals.
        BaseDati.Esegui("npuntocassa", "insert into configurazioni set cod_acconto_ordine='ACCONTO'");
        // Each row holds idcentro, document, code, qty, price, discount and total. Sales carry
        // negative quantities.
        foreach (string riga in new[] { "1,'CO','E1301',-2,10,1,19", "1,'RC','E1301',1,10,0,1", "1,'CO','ACCONTO',-1,100,0,100", "2,'CO','E1301',-1,7,0,7", "2,'DDT','E1301',-5,7,0,35" })
            BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli(idcentro,documento,codice,qta,prezzo,sconto,totale,datadoc,magazzino,target) values(" + riga + ",'2024-01-13','X',0)");

        DataTable dt = v.get_totalevenduto_negozi(fx.negozi, "13/01/2024", "13/01/2024");

        // sale 2*10-1, less the return of 10; the deposit code is left out
        Assert.Equal(9.0, Convert.ToDouble(dt.Select("idcentro=1")[0]["totale"]), 2);
        // Shop 2 counts only its 7 sale; the 35 DDT line is left out.
        Assert.Equal(7.0, Convert.ToDouble(dt.Select("idcentro=2")[0]["totale"]), 2);
        // All three rows of shop 1 for the day come back here, the return and the deposit
        // included.
        Assert.Equal(3, v.dammi_movimenti_elaborati_periodo("13/01/2024", "13/01/2024", new List<int> { 1 }).Rows.Count);
        // the central server out of reach is an error, not a period without movements
        Assert.ThrowsAny<Exception>(() => new vendite("127.0.0.1:1", fx.negozi).dammi_movimenti_elaborati_periodo("13/01/2024", "13/01/2024", new List<int> { 1 }));
        // The single-movement lookup must also fail on the unreachable port instead of returning
        // nothing.
        Assert.ThrowsAny<Exception>(() => new vendite("127.0.0.1:1", fx.negozi).dammi_movimento_daVenditeElaborate("1", "1"));
    }

    [Fact]
    public void Movimenti_non_gestore_per_il_conto_economico()
    {
        // This money-box is flagged galrotro, so sale lines linked to it stay out of the result.
        BaseDati.Esegui("negozio1", "insert into tabella_salvadanai set id=1401,titolo='GALROTRO',galrotro=1,valore='-'");
        E_Dati.Articolo("negozio1", "E1401", "CARICABATTERIE");
        E_Dati.Testata("negozio1", 1401, 1, "CO", "2024-01-14", "operatore='ANNA'");
        E_Dati.Riga("negozio1", 1401, 1, 1, "E1401", 1, 122, 0, "iva=22,scontrino='SI',costo_ultimo=50");
        E_Dati.Riga("negozio1", 1401, 1, 2, "E1401", 1, 40, 0, "iva=22,scontrino='NO'");
        E_Dati.Riga("negozio1", 1401, 1, 3, "E1401", 1, 99, 0, "iva=22,scontrino='SI'");
        BaseDati.Esegui("negozio1", "insert into salvadanai_vendite set codiceordine=1401,idcentro=1,id_riga=3,id_salvadanaio=1401,valore=99");

        // The arguments are a yyyyMMdd range, an empty string and centre "1".
        DataTable dt = v.movimenti_vendita_nonGestore_contoEconomico("20240114", "20240114", "", "1");

        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal(100.0, Convert.ToDouble(dt.Select("id_riga=1")[0]["totale"]), 2);
        Assert.Equal(40.0, Convert.ToDouble(dt.Select("id_riga=2")[0]["totale"]), 2);
        Assert.Equal("NEGOZIO1", dt.Rows[0]["negozio"]);
    }

    [Fact]
    public void Note_di_credito_del_gestore()
    {
        // The supplier's VAT number is the key that gives the credit note its company name.
        BaseDati.Esegui("npuntocassa", "insert into anagrafica set tipo='FORNITORE',pi='01234567890',ragionesociale='GALROTRO SPA'");
        E_Dati.Testata("npuntocassa", 1501, 1, "DK", "2024-01-15", "pi='01234567890',totnetto=250");
        // The DKD document must not be returned.
        E_Dati.Testata("npuntocassa", 1502, 1, "DKD", "2024-01-15", "totnetto=80");

        // Dates are dd/MM/yyyy. The "AVERE" and true arguments select credit notes here.
        DataTable dt = v.get_FattureGalrotro("", "", "15/01/2024", "15/01/2024", "AVERE", true);

        DataRow r = Assert.Single(dt.Rows.Cast<DataRow>());
        Assert.Equal("GALROTRO SPA", r["ragionesociale"]);
        Assert.Equal(250.0, Convert.ToDouble(r["totnetto"]));
    }

    [Fact]
    public void Annulli_e_resi_del_giorno_dal_registro_rt()
    {
        // Each row holds time, type (A void, R return) and amount. The void on the 17th falls
        // outside the day.
        foreach (string r in new[] { "'2024-01-16 09:00:00','A',40", "'2024-01-16 10:00:00','R',15", "'2024-01-16 11:00:00','R',5", "'2024-01-17 09:00:00','A',99" })
            BaseDati.Esegui("negozio2", "insert into log_annulliresi(data_movimento,tipo,totale) values(" + r + ")");
        // Both start at -1, so the assertions prove the method overwrote them.
        double annulli = -1, resi = -1;

        v.dammi_annulli_resi_rt(fx.negozio2, "16/01/2024", ref annulli, ref resi);

        Assert.Equal(40.0, annulli);
        // The two returns of the day add up to 15 + 5.
        Assert.Equal(20.0, resi);
    }

    [Fact]
    public void Ristampe_e_riemissioni_nel_periodo()
    {
        E_Dati.Testata("negozio1", 1701, 1, "CO", "2024-01-17");
        E_Dati.Testata("negozio1", 1702, 1, "CO", "2024-02-20");
        // The reprint of 1702 is dated February, outside the range.
        BaseDati.Esegui("negozio1", "insert into log_ristampa_scontrino(data_ristampa,id_carscar,idcentro_carscar,idoperatore,operatore) values('2024-01-17 12:00:00',1701,1,'7','ANNA'),('2024-02-20 12:00:00',1702,1,'7','ANNA')");
        BaseDati.Esegui("negozio1", "insert into log_emissione_scontrino(data_emissione,id_carscar,idcentro_carscar,idoperatore,operatore) values('2024-01-17 13:00:00',1701,1,'7','ANNA')");

        DataTable dt = v.elencoLogScontrino("17/01/2024", "17/01/2024");

        // Reissues come before reprints for the same receipt, and one row is expected for each log
        // entry.
        Assert.Equal(new[] { "RIEMISSIONE 1701", "RISTAMPA 1701" }, dt.Rows.Cast<DataRow>().Select(r => r["tipo"] + " " + r["id_carscar"]).ToArray());
        Assert.Equal("NEGOZIO1", dt.Rows[0]["puntovendita"]);

        // a reprint with no time is listed without it
        E_Dati.Testata("negozio1", 1703, 1, "CO", "2024-01-19");
        BaseDati.Esegui("negozio1", "insert into log_ristampa_scontrino(data_ristampa,id_carscar,idcentro_carscar,idoperatore,operatore) values(null,1703,1,'7','ANNA')");
        // The undated reprint is still returned for 19/01/2024, the date of receipt 1703.
        Assert.Equal(DBNull.Value, Assert.Single(v.elencoLogScontrino("19/01/2024", "19/01/2024").Rows.Cast<DataRow>())["dataoperazione"]);
    }

    [Fact]
    public void Vendite_del_giorno_per_l_app()
    {
        // The operator is in service for NEGOZIO1, and the app list is expected to show them by
        // full name.
        BaseDati.Esegui("npuntocassa", "insert into operatori set iddip=1801,nome='ADA',cognome='BLU',mansione='AMMINISTRATORE',software=0,inservizio='si',magazzino='NEGOZIO1'");
        E_Dati.Articolo("negozio1", "E1801", "PELLICOLA");
        E_Dati.Testata("negozio1", 1801, 1, "CO", "2024-01-18", "ora='10:30',operatore='ADA',pagamento='contanti',totalepag=12,totlordo=12,fattura='0'");
        E_Dati.Riga("negozio1", 1801, 1, 1, "E1801", 1, 12, 0);

        // The date comes as dd/MM/yyyy with centre 1. The result is a DataSet holding the VENDITE
        // and OPERATORI tables.
        DataSet ds = v.dammi_vendite_perapp("18/01/2024", 1, "1801");

        DataTable t = ds.Tables["VENDITE"];
        // The first row is the receipt header as display strings: number, time, payment with
        // amount, and total. Amounts use € and a decimal comma.
        Assert.Equal("Vendita n° 1801|Ora 10:30|contanti € 12,00|Totale € 12,00", t.Rows[0][0] + "|" + t.Rows[0][1] + "|" + t.Rows[0][4] + "|" + t.Rows[0][7]);
        // The receipt's article line follows its header row.
        Assert.Equal("E1801|PELLICOLA|Totale € 12,00", t.Rows[1][0] + "|" + t.Rows[1][1] + "|" + t.Rows[1][6]);
        // The OPERATORI cognome column holds name and surname together.
        Assert.Contains(ds.Tables["OPERATORI"].Rows.Cast<DataRow>(), r => r["cognome"].ToString() == "ADA BLU");
    }

    [Fact]
    public void Cambio_operatore_di_una_vendita()
    {
        // Only the central copy has an id_elaborazione, and the change must clear it.
        E_Dati.Testata("npuntocassa", 1901, 1, "CO", "2024-01-19", "idoperatore='3',operatore='ROSSI',id_elaborazione=5");
        E_Dati.Testata("negozio1", 1901, 1, "CO", "2024-01-19", "idoperatore='3',operatore='ROSSI'");
        E_Dati.Riga("negozio1", 1901, 1, 1, "E1901", 1, 10, 0, "operatore='ROSSI'");
        BaseDati.Esegui("npuntocassa", "insert into vendite_elaborazione_dettagli set id=1901,idcentro=1,id_riga=1,documento='CO',codice='E1901'");

        // The arguments are centre, receipt id, the old operator id and name, the new ones, and
        // the id and name of whoever makes the change.
        v.modifica_operatore_vendita("1", "1901", "3", "ROSSI", "4", "BIANCHI", "9", "ADMIN");

        // ifnull turns the cleared id_elaborazione into '', so the value ends right after the new
        // name.
        Assert.Equal("4 BIANCHI", BaseDati.Valore("npuntocassa", "select concat(idoperatore,' ',operatore,ifnull(id_elaborazione,'')) from carscar where id=1901"));
        // Both the shop's header and its line take the new operator.
        Assert.Equal("4 BIANCHI BIANCHI", BaseDati.Valore("negozio1", "select concat(c.idoperatore,' ',c.operatore,' ',d.operatore) from carscar c join dettagli_carscar d on d.codiceordine=c.id where c.id=1901"));
        // The shop logs the old and new operator and who changed them.
        Assert.Equal("ROSSI>BIANCHI by ADMIN", BaseDati.Valore("negozio1", "select concat(operatore_old,'>',operatore_new,' by ',operatore_modifica) from log_modifica_operatore where codiceordine=1901"));
        // The central pre-processed rows of the sale are deleted, so that sale has no
        // pre-processed rows left.
        Assert.Equal(0L, BaseDati.Valore("npuntocassa", "select count(*) from vendite_elaborazione_dettagli where id=1901"));
    }

    [Fact]
    public void Articoli_piu_venduti_per_gruppo()
    {
        // The family with homepage=1 and id 2201 is the group that the ranking is read under.
        BaseDati.Esegui("npuntocassa", "insert into famiglia set id=2201,famiglia='SMARTWATCH',homepage=1");
        foreach (string db in new[] { "negozio1", "negozio2" })
        {
            E_Dati.Articolo(db, "E2201", "OROLOGIO A", "famiglia='SMARTWATCH',idgruppo=2201");
            E_Dati.Articolo(db, "E2202", "OROLOGIO B", "famiglia='SMARTWATCH',idgruppo=2201");
        }
        // The receipts use today's date; the method itself takes no dates.
        string oggi = DateTime.Now.ToString("yyyy-MM-dd");
        E_Dati.Testata("negozio1", 2201, 1, "CO", oggi);
        E_Dati.Riga("negozio1", 2201, 1, 1, "E2201", 3, 99, 0);
        E_Dati.Riga("negozio1", 2201, 1, 2, "E2202", 1, 99, 0);
        E_Dati.Testata("negozio2", 2201, 2, "CO", oggi);
        E_Dati.Riga("negozio2", 2201, 2, 1, "E2202", 5, 99, 0);

        DataTable dt = v.dammi_migliori_articoli_vendite(true, false, 5, 2, "22", 10);

        // E2202 adds 1 from shop 1 and 5 from shop 2 across shops, so it ranks first with 6, ahead
        // of E2201 with 3.
        Assert.Equal(new[] { "1 E2202 6", "2 E2201 3" }, dt.Select("id_grupposottogruppo='2201'").Select(r => r["posizione"] + " " + r["codice"] + " " + Convert.ToDouble(r["tot"])).ToArray());
    }

    [Fact]
    public void Contatti_dei_clienti_delle_vendite_dal_giorno()
    {
        E_Dati.Testata("npuntocassa", 2301, 1, "CO", "2030-01-23", "idcontatto=2301,idcentro_contatto=1");
        // Voided, so left out although its date is in range.
        E_Dati.Testata("npuntocassa", 2302, 2, "CO", "2030-01-24", "idcontatto=2302,idcentro_contatto=2,annullato='SI'");
        // Dated 20 January, before the given start day of 21/01/2030.
        E_Dati.Testata("npuntocassa", 2303, 2, "CO", "2030-01-20", "idcontatto=2303,idcentro_contatto=2");

        // Takes only a start day in dd/MM/yyyy, and the result carries contact id and contact
        // centre.
        DataTable dt = v.dammi_ContattiVendite_Periodo("21/01/2030");

        Assert.Equal(new[] { "2301/1" }, dt.Rows.Cast<DataRow>().Select(r => r["idcontatto"] + "/" + r["idcentro_contatto"]).ToArray());
    }
}
