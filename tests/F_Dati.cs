using System;
using System.Globalization;
using System.Threading;

/// <summary>Rows and look-ups shared by the area-F tests (shop till, zalrovia_pdv).</summary>
static class F_Dati
{
    /// <summary>The tills run with Italian settings: dates dd/MM/yyyy, decimal comma.</summary>
    public static void Italiano()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
    }

    public static void Magazzino(string db, string codice, int disponibilita, int totscaricati = 0, int arrivo = 0, int totcaricati = 0)
    {
        BaseDati.Esegui(db, "insert into magazzino set codice='" + codice + "',disponibilita=" + disponibilita + ",totscaricati=" + totscaricati +
            ",arrivo=" + arrivo + ",totcaricati=" + totcaricati);
    }

    public static string Stock(string db, string codice)
    {
        var r = BaseDati.Leggi(db, "select disponibilita,totscaricati,arrivo,totcaricati from magazzino where codice='" + codice + "'").Rows[0];
        return "disp=" + r[0] + " scar=" + r[1] + " arr=" + r[2] + " car=" + r[3];
    }

    /// <summary>Outbox rows (shop table sql) whose text contains the given piece.</summary>
    public static int Outbox(string db, string pezzo)
    {
        return Convert.ToInt32(BaseDati.Valore(db, "select count(*) from `sql` where eseguito='NO' and `sql` like '%" + pezzo.Replace("'", "''") + "%'"));
    }

    public static int Conta(string db, string sql)
    {
        return Convert.ToInt32(BaseDati.Valore(db, sql));
    }
}
