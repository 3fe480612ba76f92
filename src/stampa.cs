/*
 * Declares an internal class whose only member is an empty constructor.
 */
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Drawing.Printing;
using System.Data.Sql;

namespace AlraLix
{
    class stampa
    {
        public stampa()
        {
        }
    }
}
