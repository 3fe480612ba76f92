/*
 * Pairs an SQL text with a magazzino value, both set by the constructor.
 */
namespace AlraLix
{
    public class script_sql
    {
        public string sql = "";
        public string magazzino = "";

        public script_sql(string sql, string magazzino)
        {
            this.sql = sql;
            this.magazzino = magazzino;
        }
    }
}
