using System;
using System.Data;

/// <summary>Rows that the area D tests set up in the central schema and in both shops.</summary>
static class D_Dati
{
    public static readonly string[] tutti = { "npuntocassa", "negozio1", "negozio2" };

    /// <summary>Runs the same statement on the central schema and on both shops.</summary>
    public static void Ovunque(string sql)
    {
        foreach (string s in tutti) BaseDati.Esegui(s, sql);
    }

    /// <summary>Inserts a row in the central schema and copies it, same id, to both shops.</summary>
    public static int Inserisci(string tabella, string colonne, string valori)
    {
        int id = 1;
        foreach (string s in tutti)
            id = Math.Max(id, Convert.ToInt32(BaseDati.Valore(s, "select ifnull(max(id),0)+1 from " + tabella)));
        Ovunque("insert into " + tabella + "(id," + colonne + ") values (" + id + "," + valori + ")");
        return id;
    }

    public static int Target(string codice, string dal, string al)
    {
        return Inserisci("premi", "titolo,codice_target,target,visibile,data_dal,data_al,visibile_pdv",
            "'TARGET " + codice + "','" + codice + "',1,'SI','" + dal + "','" + al + "',1");
    }

    public static int Pista(int id_target, string gruppo, int raggruppamento)
    {
        return Inserisci("gruppi_target", "id_target,gruppo,raggruppamento", id_target + ",'" + gruppo + "'," + raggruppamento);
    }

    public static int Servizio(int id_premio, int idgruppo, string titolo, string valenza)
    {
        return Inserisci("contributo_premio", "id_premio,idgruppo,titolo,valenza,punti,punti_dipendente,visibile",
            id_premio + "," + idgruppo + ",'" + titolo + "'," + valenza + ",1,2,1");
    }

    /// <summary>A receipt ('CO') with one line of qta 1 per service given, in a shop schema.</summary>
    public static void Vendita(string negozio, int idcentro, int id, string data, int idoperatore, int id_premio, params int[] servizi)
    {
        BaseDati.Esegui(negozio, "insert into carscar(id,idCentro,documento,numerodoc,datadoc,idoperatore,operatore,annullato,idcentro_altropdv) values (" +
            id + "," + idcentro + ",'CO','" + id + "','" + data + "','" + idoperatore + "','OP','NO',0)");
        for (int i = 0; i < servizi.Length; i++)
            BaseDati.Esegui(negozio, "insert into dettagli_carscar(CodiceOrdine,idCentro,id_riga,codice,qta,id_premio,id_sotto_premio,imei) values (" +
                id + "," + idcentro + "," + (i + 1) + ",'ART'," + "1," + id_premio + "," + servizi[i] + ",'IMEI" + id + "_" + i + "')");
    }

    public static DataTable Centri(int numcodice, int giorni)
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("numcodice");
        dt.Columns.Add("idcentro");
        dt.Columns.Add("giorni_apertura");
        dt.Rows.Add(numcodice.ToString(), numcodice.ToString(), giorni.ToString());
        return dt;
    }
}
