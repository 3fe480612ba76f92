using System.Globalization;
using System.Threading;

/// <summary>Rows of sales used by the area-E tests (receipt header, lines, articles).</summary>
static class E_Dati
{
    /// <summary>The shops run with Italian settings: dates dd/MM/yyyy, decimal comma.</summary>
    public static void Italiano()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
    }

    public static void Articolo(string db, string codice, string descr, string extra = "")
    {
        BaseDati.Esegui(db, "insert into articolo set codice='" + codice + "',descrizione='" + descr + "'" + (extra == "" ? "" : "," + extra));
    }

    /// <summary>Receipt header carscar (id, idcentro 1 or 2 as the shop's numcodice).</summary>
    public static void Testata(string db, int id, int idcentro, string documento, string data, string extra = "")
    {
        BaseDati.Esegui(db, "insert into carscar set id=" + id + ",idcentro=" + idcentro + ",documento='" + documento + "',datadoc='" + data +
            "',numerodoc='" + id + "',magazzino='NEGOZIO" + idcentro + "'" + (extra == "" ? "" : "," + extra));
    }

    /// <summary>Receipt line dettagli_carscar.</summary>
    public static void Riga(string db, int id, int idcentro, int riga, string codice, double qta, double prezzo, double sconto, string extra = "")
    {
        BaseDati.Esegui(db, "insert into dettagli_carscar set codiceordine=" + id + ",idcentro=" + idcentro + ",id_riga=" + riga + ",codice='" + codice +
            "',qta=" + qta.ToString(CultureInfo.InvariantCulture) + ",prezzo=" + prezzo.ToString(CultureInfo.InvariantCulture) +
            ",sconto=" + sconto.ToString(CultureInfo.InvariantCulture) + ",totale=" + (qta * prezzo - sconto).ToString(CultureInfo.InvariantCulture) +
            (extra == "" ? "" : "," + extra));
    }
}
