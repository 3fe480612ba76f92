/*
 * Queues SQL text for later execution: each statement becomes a row of the `sql` table marked
 * eseguito='NO'. It runs on the caller's command, so the rows join whatever transaction that
 * command carries.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using VellevikPcConnection;
using System.Windows.Forms;

namespace AlraLix.zalrovia_pdv
{
    public class db_utility_pdv
    {
        /// <summary>
        /// Writes one row per list entry, in list order; an empty list writes nothing.
        /// </summary>
        public void insert_sql(List<string> statement_sql, MySqlCommand command)
        {
            foreach (string statement in statement_sql)
            {
                string sql_sql = "INSERT INTO `sql`(`sql`,eseguito) values(@sql,'NO')";
                command.CommandText = sql_sql;
                // Clearing before and after the insert leaves the shared command free of stale
                // @sql parameters for the caller's next query.
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@sql", statement);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }           
        }

        public void insert_sql(string statement_sql, MySqlCommand command)
        {
            string sql_sql = "INSERT INTO `sql`(`sql`,eseguito) values(@sql,'NO')";
            command.CommandText = sql_sql;
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@sql", statement_sql);
            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }
    }
}
