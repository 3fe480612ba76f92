using System;
using System.Data;
using System.Configuration;
using System.IO;
using System.Reflection;
using MySql.Data.MySqlClient;
using VodaPcConnection;
using AlraLix;
using Xunit;

/// <summary>
/// Fresh central schema npuntocassa and two shop schemas (negozio1, negozio2) from db/*.sql on the
/// server of db/server.sh, and the stand-ins' schemas from stubs/**/*.sql; the two shops are registered in daticentri with ip and iplocal on this machine.
/// </summary>
public class BaseDati
{
    public const string ip = "127.0.0.1";
    public static readonly string[] schemi = { "npuntocassa", "negozio1", "negozio2" };
    public DataTable negozi;
    public daticentri negozio1, negozio2;

    public BaseDati()
    {
        // Under Mono the first SOAP proxy hands ConfigurationManager over to System.Web's configuration,
        // which in the test host (it has no entry assembly) no longer reads this assembly's config:
        // let that happen once here, then put the test configuration back.
        FieldInfo sistema = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        object config = sistema.GetValue(null);
        new AlraLix.syncro.IO_ZALROVIA();
        sistema.SetValue(null, config);
        // Mono's settings provider reads the entry assembly's config too: copy the web-service URLs of this
        // config into the library's settings, as a program's own config would give them.
        SettingsBase impostazioni = (SettingsBase)typeof(daticentri).Assembly.GetType("AlraLix.Properties.Settings").GetProperty("Default").GetValue(null);
        foreach (SettingElement e in ((ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/AlraLix.Properties.Settings")).Settings)
            impostazioni[e.Name] = e.Value.ValueXml.InnerText;

        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "db"))) dir = Path.GetDirectoryName(dir);
        string[] file = Directory.GetFiles(Path.Combine(dir, "db"), "*.sql");
        Array.Sort(file, StringComparer.Ordinal);
        foreach (string schema in schemi)
        {
            Esegui("mysql", "drop database if exists " + schema + "; create database " + schema + " default charset latin1");
            foreach (string f in file) new MySqlScript(new Connessione().connect_shop(ip, schema), File.ReadAllText(f)).Execute();
        }
        // The stand-ins' own schemas (stubs/): each file creates its schema anew.
        foreach (string f in Directory.GetFiles(Path.Combine(dir, "stubs"), "*.sql", SearchOption.AllDirectories))
            new MySqlScript(new Connessione().connect_master(ip), File.ReadAllText(f)).Execute();
        for (int i = 1; i <= 2; i++)
        {
            string riga = "insert into daticentri (NomeCentro,numcodice,codpas,carScarKey,Nomedb,ip,iplocal,azienda,ragionesociale,denominazioneFattura,cod_part_doc)" +
                " values ('NEGOZIO" + i + "'," + i + ",'" + i + "','" + i + "','negozio" + i + "','" + ip + "','" + ip + "','AZIENDA','NEGOZIO " + i + " SRL','NEGOZIO " + i + "','N" + i + "')";
            Esegui("npuntocassa", riga);
            Esegui("negozio" + i, riga);
        }
        negozi = new daticentri().dammi_elenco_negozi(ip);
        negozio1 = new daticentri(negozi);
        negozio1.caricaMagazzinoBynome("NEGOZIO1");
        negozio2 = new daticentri(negozi);
        negozio2.caricaMagazzinoBynome("NEGOZIO2");
    }

    public static void Esegui(string schema, string sql)
    {
        using (MySqlConnection conn = new Connessione().connect_shop(ip, schema))
            new MySqlCommand(sql, conn).ExecuteNonQuery();
    }

    public static DataTable Leggi(string schema, string sql)
    {
        DataTable dt = new DataTable();
        using (MySqlConnection conn = new Connessione().connect_shop(ip, schema))
            new MySqlDataAdapter(sql, conn).Fill(dt);
        return dt;
    }

    public static object Valore(string schema, string sql)
    {
        using (MySqlConnection conn = new Connessione().connect_shop(ip, schema))
            return new MySqlCommand(sql, conn).ExecuteScalar();
    }
}

[CollectionDefinition("db")]
public class DbCollection : ICollectionFixture<BaseDati> { }
