using System;
using System.Configuration;
using MySql.Data.MySqlClient;

namespace VodaPcConnection
{
    /// <summary>
    /// Apre le connessioni al server MySQL: connect_master sullo schema centrale npuntocassa,
    /// connect_shop sullo schema di un negozio. ip puo' essere "", un host oppure host:porta.
    /// Utente, password e porta predefinita vengono dalla configurazione dell'applicazione
    /// (appSettings: mysql_user, mysql_password, mysql_port).
    /// La connessione viene restituita gia' aperta; in caso di errore viene sollevata l'eccezione.
    /// </summary>
    public class Connessione
    {
        public const string db_centrale = "npuntocassa";

        public MySqlConnection connect_master(string ip)
        {
            return connect_shop(ip, db_centrale);
        }

        public MySqlConnection connect_shop(string ip, string nomedb)
        {
            string host = String.IsNullOrEmpty(ip) ? "localhost" : ip;
            string porta = ConfigurationManager.AppSettings["mysql_port"] ?? "3306";
            int pos = host.LastIndexOf(':');
            if (pos > 0)
            {
                porta = host.Substring(pos + 1);
                host = host.Substring(0, pos);
            }

            MySqlConnectionStringBuilder sb = new MySqlConnectionStringBuilder();
            sb.Server = host;
            sb.Port = Convert.ToUInt32(porta);
            sb.Database = nomedb;
            sb.UserID = ConfigurationManager.AppSettings["mysql_user"] ?? "root";
            sb.Password = ConfigurationManager.AppSettings["mysql_password"] ?? "";
            sb.AllowUserVariables = true;
            // Una connessione ripresa dal pool riparte pulita: alcuni lavori lasciano SET AUTOCOMMIT=0.
            sb.ConnectionReset = true;
            sb.SslMode = MySqlSslMode.None;

            MySqlConnection conn = new MySqlConnection(sb.ConnectionString);
            conn.Open();
            return conn;
        }
    }
}

namespace VellevikPcConnection
{
    /// <summary>La stessa connessione di VodaPcConnection.Connessione.</summary>
    public class Connessione : VodaPcConnection.Connessione
    {
    }
}

namespace LanneVanConnection
{
    /// <summary>La stessa connessione di VodaPcConnection.Connessione.</summary>
    public class Connessione : VodaPcConnection.Connessione
    {
    }
}
