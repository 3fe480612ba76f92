using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using AlraLix;
using Xunit;

[Collection("db")]
public class M_TargetStatisticheTests
{
    readonly BaseDati fx;

    public M_TargetStatisticheTests(BaseDati fx)
    {
        this.fx = fx;
        E_Dati.Italiano();
    }

    [Fact]
    public void Avanzamento_aziendale_con_fasce_di_soglia_e_premio_su_salvadanaio()
    {
        // company target 83101 (thresholds type A), track 83111, service 83121: NEGOZIO1 sells 3 in March 2024
        D_Dati.Ovunque("insert into premi(id,titolo,codice_target,target,visibile,tipo_soglia,data_dal,data_al,visibile_pdv) values (83101,'TARGET M1','M83101',1,'SI','A','2024-03-01','2024-03-31',1)");
        D_Dati.Ovunque("insert into gruppi_target(id,id_target,gruppo,tipo,raggruppamento) values (83111,83101,'PISTA M1','P',0)");
        D_Dati.Ovunque("insert into contributo_premio(id,id_premio,idgruppo,titolo,valenza,valenza_compenso,visibile) values (83121,83101,83111,'SIM M1',1,'1',1)");
        D_Dati.Vendita("negozio1", 1, 83131, "2024-03-05", 83141, 83101, 83121, 83121, 83121);
        // band 1 from 1 to 2 pays 10 each, band 2 from 3 pays 20 each
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(id,idgruppo,gruppo,min,max,premio,azienda) values (83161,83111,'PISTA M1',1,2,'10','AZIENDA'),(83162,83111,'PISTA M1',3,9999,'20','AZIENDA')");
        // track 83112 pays 5% of savings pot 83151 once its band (1 to 2) is full: 2 lines put 100 each in the pot
        D_Dati.Ovunque("insert into gruppi_target(id,id_target,gruppo,tipo,raggruppamento,id_salvadanaio) values (83112,83101,'PISTA M2','P',0,'83151')");
        D_Dati.Ovunque("insert into contributo_premio(id,id_premio,idgruppo,titolo,valenza,valenza_compenso,visibile) values (83122,83101,83112,'ADSL M2',1,'1',1)");
        D_Dati.Vendita("negozio1", 1, 83132, "2024-03-06", 83141, 83101, 83122, 83122);
        BaseDati.Esegui("negozio1", "insert into salvadanai_vendite(codiceordine,idcentro,id_riga,id_salvadanaio,valore) values (83132,1,1,83151,100),(83132,1,2,83151,100)");
        BaseDati.Esegui("npuntocassa", "insert into soglie_target_new(id,idgruppo,gruppo,min,max,premio,azienda) values (83163,83112,'PISTA M2',1,2,'5','AZIENDA')");
        target_statistiche ts = new target_statistiche(BaseDati.ip, fx.negozi, fx.negozi);
        int avanzamento = 0;
        Label etichetta = new Label();

        ts.avvia_elaborazione_manuale("", "01/03/2024", "31/03/2024", fx.negozi, "83101", ref avanzamento, ref etichetta);

        // 2 activations fill band 1 (2 x 10), the third is in band 2 (1 x 20); the period is over, projection = actual
        DataRow r = ts.ds_risultati.Tables["AZIENDA"].Select("idgruppo=83111")[0];
        Assert.Equal("2|3,00|40", r["soglia"] + "|" + r["proiezione"] + "|" + r["totalepista_number"]);
        Assert.Equal("2,00|LightGreen|83161;1,00|Yellow|83162", r["ATTSOGLIA1"] + ";" + r["ATTSOGLIA2"]);
        Assert.Equal(40m, ts.ds_risultati_finetarget.Tables["AZIENDA"].Select("idgruppo=83111")[0]["totalepista_number"]);
        // track M2: band full, 5% of the 200 in the pot
        Assert.Equal(10m, ts.ds_risultati.Tables["AZIENDA"].Select("idgruppo=83112")[0]["totalepista_number"]);
    }
}
