// Stand-in for the head-office sync web service (io_zalrovia.asmx), a server that commands the shops:
// it does not run the blocks, it keeps each one as FOLDER/blocco_N.sql (first line: tipo, id, ip and
// message; then one statement a line) and answers "OK" as DB_Utility and listini expect.
using System;
using System.IO;
using System.Linq;
using System.Web.Services;

namespace Servizi
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class IO_ZALROVIA : WebService
    {
        [WebMethod]
        public string server_send_sqlcodif(string msg, string tipo, string id, int num_statement, string[] elenco_statement, string ip)
        {
            if (elenco_statement == null || elenco_statement.Length != num_statement)
                return "false";
            File.WriteAllLines(Path.Combine(Ospite.cartella, "blocco_" + DateTime.Now.Ticks + ".sql"),
                new[] { "-- " + tipo + ";" + id + ";" + ip + ";" + msg }.Concat(elenco_statement));
            return "OK";
        }
    }
}
