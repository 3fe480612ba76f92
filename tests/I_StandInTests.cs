/*
 * Runs jobs end to end against the test schemas and checks their effects: a contract read from a
 * generated PDF, a target and a promotion duplicated with their children, articles never sold
 * deleted, and extra-gara rules of a target scored. The duplication and deletion jobs are also
 * checked for the text blocks they write as blocco_*.sql files in a fixed folder, each starting
 * with a header that names the job. Results are read back through Val, one scalar at a time, from
 * the central schema npuntocassa and the shop schemas.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AlraLix;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

/// <summary>Jobs that stand on the stand-ins (stubs/ and stubs/servizi) and had no test yet.</summary>
[Collection("db")]
public class I_StandInTests
{
    /// <summary>
    /// Folder of the written blocks; it also keeps blocks from earlier tests, so the assertions
    /// look for a matching block with Contains.
    /// </summary>
    const string cartella = "/tmp/alralix-servizi";
    BaseDati fx;
    public I_StandInTests(BaseDati f) { fx = f; E_Dati.Italiano(); }

    /// <summary>
    /// Reads the text of every blocco_*.sql file in the folder.
    /// </summary>
    static string[] blocchi() { return Directory.GetFiles(cartella, "blocco_*.sql").Select(File.ReadAllText).ToArray(); }

    /// <summary>
    /// Convert.ToString turns a null or DBNull result into an empty string, so a missing row fails
    /// an assertion instead of throwing.
    /// </summary>
    static string Val(string schema, string sql) { return Convert.ToString(BaseDati.Valore(schema, sql)); }

    [Fact]
    public void Pda_di_linea_fissa_letta_dal_pdf()
    {
        // Builds a one-page A4 PDF in memory holding the labelled lines of a contract form, so
        // import_pda reads real text.
        PdfDocumentBuilder pdf = new PdfDocumentBuilder();
        PdfPageBuilder pagina = pdf.AddPage(PageSize.A4);
        PdfDocumentBuilder.AddedFont font = pdf.AddStandard14Font(Standard14Font.Helvetica);
        string[] righe = { "Numero contratto I99001", "Dettaglio dell'ubicazione della linea", "Recapito: 3479900001",
            "Attivazione sul numero di telefono: +39 0699000001", "Dati personali (intestatario contratto)",
            "Cognome: ROSSI Nome: MARIO       Sesso: M", "Codice fiscale: RSSMRA80A01H501U Email: mario.rossi@prova.test" };
        // Each line at 10pt, 20 points below the previous one, starting at y=780.
        for (int i = 0; i < righe.Length; i++)
            pagina.AddText(righe[i], 10, new PdfPoint(40, 780 - 20 * i), font);
        string file = Path.Combine(Path.GetTempPath(), "I_pda_99001.pdf");
        File.WriteAllBytes(file, pdf.Build());

        PDA_W3 pda = new W3(BaseDati.ip, fx.negozi).import_pda(file, "negozio@prova.test");

        // Contract code, contact number and line number are the text after their labels.
        Assert.Equal("I99001|3479900001|+39 0699000001", pda.codice_contratto + "|" + pda.cellulare + "|" + pda.numero_linea);
        // Surname and name come from one shared line, and the email comes back upper-cased.
        Assert.Equal("ROSSI|MARIO|RSSMRA80A01H501U|MARIO.ROSSI@PROVA.TEST", pda.cognome + "|" + pda.nome + "|" + pda.codice_fiscale + "|" + pda.email);
        Assert.False(pda.cliente_partiva_iva);
    }

    [Fact]
    public void Target_duplicato_con_piste_e_servizi_anche_nei_negozi()
    {
        // A target with one group and one contribution under that group.
        BaseDati.Esegui("npuntocassa", "insert into premi(id,titolo,target,tipo_soglia,visibile,data_dal,data_al) values (99101,'TARGET I1',1,'A','SI','2026-06-01','2026-06-30')");
        BaseDati.Esegui("npuntocassa", "insert into gruppi_target(id,id_target,gruppo) values (99102,99101,'MOBILE I1')");
        BaseDati.Esegui("npuntocassa", "insert into contributo_premio(id,id_premio,idgruppo,titolo) values (99103,99101,99102,'SIM I1')");
        List<string> istruzioni = new List<string>();

        // Copies target 99101 to July under a title containing an apostrophe and code I99101; the
        // new premi id is returned.
        int id = new target(BaseDati.ip, fx.negozi, fx.negozi).duplicatarget_raffeo("99101", "TARGET I1 D'AUTUNNO COPIA", "2026-07-01", "2026-07-31", true, fx.negozio1, "I99101", ref istruzioni);

        Assert.Equal("TARGET I1 D'AUTUNNO COPIA|I99101", Val("npuntocassa", "select concat(titolo,'|',codice_target) from premi where id=" + id));
        Assert.Equal("SIM I1", Val("npuntocassa", "select c.titolo from contributo_premio as c join gruppi_target as g on g.id=c.idgruppo where g.gruppo='MOBILE I1' and c.id_premio=" + id));
        // The copy also appears as an article named after the title in negozio2 and as a premi row
        // in negozio1.
        Assert.Equal("TARGET I1 D'AUTUNNO COPIA", Val("negozio2", "select descrizione from articolo where codice='I99101'"));
        Assert.Equal("TARGET I1 D'AUTUNNO COPIA", Val("negozio1", "select titolo from premi where id=" + id));
        // A block headed by the job name and the new id carries the new code.
        Assert.Contains(blocchi(), b => b.StartsWith("-- TARGET_DUPLICATO;" + id + ";127.0.0.1;$TARGET_DUPLICATO;" + id + "$") && b.Contains("I99101"));
    }

    [Fact]
    public void Promozione_duplicata_con_sottopromozioni_e_articoli_anche_nei_negozi()
    {
        // A promotion (target 0) with one sub-promotion holding article I99203.
        BaseDati.Esegui("npuntocassa", "insert into premi(id,titolo,target,visibile,data_dal,data_al) values (99201,'PROMO I2',0,'SI','2026-06-01','2026-06-30')");
        BaseDati.Esegui("npuntocassa", "insert into contributo_premio(id,id_premio,titolo) values (99202,99201,'SOTTO I2')");
        BaseDati.Esegui("npuntocassa", "insert into articoli_premi(id,id_contributo,id_premio,codice) values (99203,99202,99201,'I99203')");

        // With visible false the copy is expected hidden, visibile NO, in every schema.
        int id = new promozioni(BaseDati.ip, fx.negozi, fx.negozi).duplicapromo_raffeo_new("99201", "PROMO I2 D'INVERNO COPIA", "2026-07-01", "2026-07-31", false, fx.negozio1, null);

        foreach (string s in BaseDati.schemi)
        {
            Assert.Equal("PROMO I2 D'INVERNO COPIA|NO", Val(s, "select concat(titolo,'|',visibile) from premi where id=" + id));
            Assert.Equal("SOTTO I2|I99203", Val(s, "select concat(c.titolo,'|',a.codice) from contributo_premio as c join articoli_premi as a on a.id_contributo=c.id where c.id_premio=" + id));
        }
        // the map for re-linking targets pairs the old sub-promotion with the new one
        Assert.Equal("99202|" + Val("npuntocassa", "select id from contributo_premio where id_premio=" + id), Val("npuntocassa", "select concat(id_contributo_old,'|',id_contributo) from associazione_target_duplicati where id_premio=" + id));
        Assert.Contains(blocchi(), b => b.StartsWith("-- PROMO_DUPLICATA;" + id + ";127.0.0.1;$PROMO_DUPLICATA;" + id + "$"));
    }

    [Fact]
    public void Articoli_mai_venduti_cancellati_ovunque()
    {
        // Both articles go into every schema; only I99302 gets a sale line, and only in negozio2.
        foreach (string s in BaseDati.schemi)
            BaseDati.Esegui(s, "insert into articolo(codice,descrizione) values ('I99301','MAI VENDUTO'),('I99302','VENDUTO')");
        BaseDati.Esegui("negozio2", "insert into dettagli_carscar(codiceordine,idcentro,id_riga,codice) values (99301,2,1,'I99302')");
        Directory.CreateDirectory("C:/mirasolutions/gestmobile"); // the job logs to C:\mirasolutions\gestmobile: under the working directory with MONO_IOMAP

        // I99301 is expected gone everywhere, while I99302 stays in every schema although only
        // negozio2 sold it.
        new articolo(BaseDati.ip, fx.negozi, fx.negozi).cancella_articoli_superflui();

        foreach (string s in BaseDati.schemi)
            Assert.Equal("I99302", Val(s, "select group_concat(codice) from articolo where codice like 'I993%'"));
        // The deletion is also written as a LISTINO block holding the delete statement.
        Assert.Contains(blocchi(), b => b.StartsWith("-- LISTINO;") && b.Contains("$DELETEARTICOLI;") && b.Contains("delete from articolo where codice='I99301'"));
    }

    /// <summary>
    /// One attivazioni condition on the counter SIM: two comparisons joined by logical_op, E or O.
    /// </summary>
    static target_extragara_dettagli Condizione(string operazione1, string valore1, string logical_op, string operazione2, string valore2)
    {
        target_extragara_dettagli d = new target_extragara_dettagli(BaseDati.ip, null);
        d.id_riga = "1"; d.tipo = "attivazioni"; d.id_target = "99401"; d.id_pista = "99402"; d.id_servizio = "0"; d.alias = "SIM";
        d.operazione1 = operazione1; d.valore1 = valore1; d.logical_op = logical_op; d.operazione2 = operazione2; d.valore2 = valore2;
        return d;
    }

    [Fact]
    public void Regola_extra_gara_superata_o_no_come_dice_la_formula()
    {
        BaseDati.Esegui("npuntocassa", "insert into premi(id,titolo,target,tipo_soglia,data_dal,data_al) values (99401,'TARGET I4',1,'A','2026-06-01','2026-06-30')");
        target_extragara e = new target_extragara(BaseDati.ip, fx.negozi);
        // Adds two rules worth 50 each, ">=3 E <10" and ">5 O =7".
        foreach (target_extragara_dettagli d in new[] { Condizione(">=", "3", "E", "<", "10"), Condizione(">", "5", "O", "=", "7") })
            e.inserisci_extragara("AZIENDA", "", "99401", "REGOLA " + d.operazione1, true, "50", false, "", "", "", "", "", "", "", "",
                false, "", "", "", new List<target_extragara_dettagli> { d }, false, "", "", "", false, "", "", "", false, "", "", "");
        target_statistiche ts = new target_statistiche(BaseDati.ip, fx.negozi, fx.negozi);
        // The per-track totals elabora_target reads are built by hand: one row giving track 99402
        // of target 99401 a total of 4.
        foreach (string c in new[] { "idcentro", "azienda", "id_premio", "idgruppo", "id_gruppo_padre", "id_sotto_premio", "totale", "valenza" })
            ts.totali_piste.Columns.Add(c);
        ts.totali_piste.Rows.Add("1", "AZIENDA", "99401", "99402", "0", "99403", "4", "1");
        string azienda = "AZIENDA";

        // With SIM at 4 the first rule holds (4>=3 and 4<10) and the second fails (4>5 and 4=7 are
        // both false).
        ts.elabora_target("99401", "01/06/2026", "30/06/2026", "A", false, ref azienda);

        // Keeps the rule rows, whose idpista starts with ex, highest payout first, so the passed
        // rule comes first.
        DataRow[] regole = ts.ds_risultati.Tables[0].Select("idpista like 'ex%'", "totalepista_number desc");
        // LightGreen marks the passed rule and Red the failed one; the text shows the formula with
        // SIM replaced by 4.
        Assert.Equal(new[] { "LightGreen|REGOLA >=|((SIM(4)>=3))", "Red|REGOLA >|((SIM(4)>5))" },
            regole.Select(r => r["idpista"].ToString().Split('|')[1] + "|" + r["pista"].ToString().Replace("|LightSalmon|", "")).ToArray());
        // Only the passed rule pays its 50.
        Assert.Equal(50m, regole[0]["totalepista_number"]);
    }
}
