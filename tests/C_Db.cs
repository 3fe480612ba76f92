using System;

/// <summary>Short reads for the area C tests: a value from the central schema or from a shop schema.</summary>
static class C_Db
{
    public static object Sede(string sql) { return BaseDati.Valore("npuntocassa", sql); }
    public static object N1(string sql) { return BaseDati.Valore("negozio1", sql); }
    public static object N2(string sql) { return BaseDati.Valore("negozio2", sql); }
    public static long Conta(string schema, string da) { return Convert.ToInt64(BaseDati.Valore(schema, "select count(*) from " + da)); }
}
