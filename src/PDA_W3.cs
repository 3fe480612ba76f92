/*
 * Plain data holder whose public string fields start empty and whose two boolean flags start
 * false, so unset values read as "" or false, never null.
 */
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using AlraLix;
namespace AlraLix
{
    /// <summary>
    /// Has no constructor or methods; callers set and read the fields directly.
    /// </summary>
    public class PDA_W3
    {
        public string nome = "";
        public string cognome = "";
        public string cellulare = "";
        public string codice_fiscale = "";
        public string email = "";
        public string pi = "";
        public bool fisso = false;
        public bool cliente_partiva_iva = false;
        public string codice_contratto = "";
        public string seriale_sim = "";
        public string numero_linea = "";
        public string ragionesociale = "";
    }
}
