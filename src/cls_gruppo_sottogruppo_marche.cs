/*
 * Maintains product groups (famiglia), their subgroups (categorie), brands (marche), article sets
 * (insiemi with insiemi_articoli) and the web records of groups and subgroups (famiglia_web,
 * categoria_web) in a MySQL database reached through Connessione.connect_master(ip_server). Each
 * method opens its own connection, runs parameterized commands and closes the connection in
 * finally; no connection or transaction is shared between calls. Reads return DataTables and
 * existence checks return bools. Most writes that change the central data are then sent again as
 * literal SQL text, with values passed through valore_sql and generated ids embedded, to
 * DB_Utility.scriviSqlInLocale, built from ip_server and the table held in elenco_negozi_tutti.
 * Most failures are written to standard error and rethrown, but dammi_id_gruppo swallows them and
 * insertSottoGruppo replaces them with its own message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using VellevikPcConnection;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Globalization;

namespace AlraLix
{
    public class cls_gruppo_sottogruppo_marche
    {
        /// <summary>
        /// Server address handed to connect_master on every call and to every DB_Utility this class
        /// creates; it is set only by the constructor.
        /// </summary>
        string ip_server = "";
        DataTable elenco_negozi = null;
        /// <summary>
        /// Table passed, together with ip_server, to every DB_Utility. The constructor stores the
        /// caller's reference, so changes the caller later makes to that table are seen by
        /// DB_Utility objects created afterwards.
        /// </summary>
        DataTable elenco_negozi_tutti = null;
        public cls_gruppo_sottogruppo_marche(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
        }
        /// <summary>
        /// Escapes a value before it is placed between single quotes in the SQL text that is sent
        /// to DB_Utility. A null becomes an empty string, so the concatenated statements never
        /// contain the word null.
        /// </summary>
        private static string valore_sql(string valore)
        {
            return MySqlHelper.EscapeString(valore ?? "");
        }
        /// <summary>
        /// Looks up the id of the group whose famiglia equals the given name exactly. If several
        /// rows match, the id of the last row read wins. No match, a DBNull id or any exception all
        /// yield "", because the catch block swallows every error.
        /// </summary>
        public string dammi_id_gruppo(string gruppo)
        {
            string id = "";
            try
            {
                MySqlConnection conn = null;
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                string query = "select id from famiglia where famiglia=@famiglia";

                MySqlCommand command = conn.CreateCommand();
                command.CommandText = query;
                command.Parameters.AddWithValue("@famiglia", gruppo);
                MySqlDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    // A DBNull id gives "" instead of the text that DBNull converts to.
                    id = (Convert.IsDBNull(dr["id"])) ? "" : Convert.ToString(dr["id"].ToString());
                }
                dr.Close();
                conn.Close();
            }
            catch (Exception)
            {
            }
            return id;
        }
        /// <summary>
        /// Returns every group with id, famiglia and homepage, sorted by name on the server. The
        /// invariant Locale is set before Fill, so string comparisons made later on the table, such
        /// as Select filters, do not depend on the user's culture.
        /// </summary>
        public DataTable gruppi()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String query = "";
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select id,famiglia,homepage from famiglia order by famiglia asc";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Returns every famiglia_web column for the rows whose idfamiglia matches. The table is
        /// empty when the group has no web record, which is how a caller can tell an insert from an
        /// update.
        /// </summary>
        public DataTable dammi_gruppo_web(string id_gruppo)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String query = "";
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select * from famiglia_web where idfamiglia=@idfamiglia";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                da.SelectCommand.Parameters.AddWithValue("@idfamiglia", id_gruppo);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Same as dammi_gruppo_web, but for categoria_web rows keyed by idcategoria.
        /// </summary>
        public DataTable dammi_sottogruppo_web(string id_sottogruppo)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String query = "";
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select * from categoria_web where idcategoria=@idcategoria";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                da.SelectCommand.Parameters.AddWithValue("@idcategoria", id_sottogruppo);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Adds a web record for a group. The result is true whenever the method returns, because a
        /// failing insert is rethrown instead of leaving false. Unlike the famiglia methods,
        /// nothing here is sent to DB_Utility.
        /// </summary>
        public bool insertGruppoWeb(string titolo, string idgruppo, string idweb)
        {
            MySqlConnection conn = null;
            string query = "";
            bool operazione_riuscita = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "insert into famiglia_web(nome,idfamiglia,idweb) values (@nome,@idfamiglia,@idweb);";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@nome", titolo);
                cmd.Parameters.AddWithValue("@idfamiglia", idgruppo);
                cmd.Parameters.AddWithValue("@idweb", idweb);
                cmd.ExecuteNonQuery();
                operazione_riuscita = true;
                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return operazione_riuscita;
        }
        /// <summary>
        /// Updates name and idweb of every famiglia_web row of the group. The affected count is not
        /// checked, so an update that matched no row still returns true; only dammi_gruppo_web
        /// shows whether a row existed.
        /// </summary>
        public bool updateGruppoWeb(string titolo, string idgruppo, string idweb)
        {
            MySqlConnection conn = null;
            string query = "";
            bool operazione_riuscita = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "update famiglia_web set nome=@nome,idweb=@idweb where idfamiglia=@idfamiglia;";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@nome", titolo);
                cmd.Parameters.AddWithValue("@idweb", idweb);
                cmd.Parameters.AddWithValue("@idfamiglia", idgruppo);
                cmd.ExecuteNonQuery();
                operazione_riuscita = true;
                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return operazione_riuscita;
        }
        /// <summary>
        /// Subgroup counterpart of insertGruppoWeb, writing to categoria_web; it is not sent to
        /// DB_Utility either.
        /// </summary>
        public bool insertSottogruppoWeb(string titolo, string idsottogruppo, string idweb)
        {
            MySqlConnection conn = null;
            string query = "";
            bool operazione_riuscita = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "insert into categoria_web(nome,idcategoria,idweb) values (@nome,@idcategoria,@idweb);";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@nome", titolo);
                cmd.Parameters.AddWithValue("@idcategoria", idsottogruppo);
                cmd.Parameters.AddWithValue("@idweb", idweb);
                cmd.ExecuteNonQuery();
                operazione_riuscita = true;
                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return operazione_riuscita;
        }
        /// <summary>
        /// Like updateGruppoWeb, but for categoria_web; true even when no row had that idcategoria.
        /// </summary>
        public bool updateSottogruppoWeb(string titolo, string idsottogruppo, string idweb)
        {
            MySqlConnection conn = null;
            string query = "";
            bool operazione_riuscita = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "update categoria_web set nome=@nome,idweb=@idweb where idcategoria=@idcategoria;";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@nome", titolo);
                cmd.Parameters.AddWithValue("@idweb", idweb);
                cmd.Parameters.AddWithValue("@idcategoria", idsottogruppo);
                cmd.ExecuteNonQuery();
                operazione_riuscita = true;
                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return operazione_riuscita;
        }
        /// <summary>
        /// Returns one row per set and article pair, with titolo, id_insieme and codart. The inner
        /// join leaves out sets that have no article. This method has no catch or finally, so a
        /// failing Fill propagates without being logged to standard error.
        /// </summary>
        public DataTable dammi_insiemi_articoli()
        {
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            DataTable dt = new DataTable();
            String query = "select * from (select titolo,id_insieme,codart from insiemi as i join insiemi_articoli as a on i.id=a.id_insieme) as i";
            MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
            da.Fill(dt);
            conn.Close();
            return dt;
        }
        /// <summary>
        /// Returns the subgroups of one group sorted by name, with an extra blank row inserted at
        /// index 0 (id 0, categoria empty, homepage DBNull). For example, a group with 3 categories
        /// yields 4 rows, and code that reads real subgroups must skip row 0.
        /// </summary>
        public DataTable sottoGruppi(string id_gruppo)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String query = "";
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select id,Categoria,homepage from Categorie where id_famiglia=@id_famiglia order by Categoria asc";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                da.SelectCommand.Parameters.AddWithValue("@id_famiglia", id_gruppo);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
                DataRow r = dt.NewRow();
                r["id"] = 0;
                // The query returns the column as Categoria; the DataRow indexer still finds it
                // under categoria, because a DataTable falls back to a case-insensitive column
                // match when there is no exact match.
                r["categoria"] = "";
                dt.Rows.InsertAt(r, 0);
            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Returns every subgroup with all its columns, plus the group name as gruppo. Because of
        /// the inner join, a category whose id_famiglia matches no famiglia row is left out. As in
        /// the overload above, a blank row with id 0 is placed first.
        /// </summary>
        public DataTable sottoGruppi()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String query = "";
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
	 query = "select C.* , g.famiglia as gruppo from Categorie  AS C join famiglia as g on c.id_famiglia=g.id  order by categoria asc  ";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
                DataRow r = dt.NewRow();
                r["id"] = 0;
                r["categoria"] = "";
                dt.Rows.InsertAt(r, 0);
            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Returns only the marca column, sorted; brands have no id here, and the other brand
        /// methods identify a brand by its name.
        /// </summary>
        public DataTable marche()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String query = "";
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select marca from marche order by marca asc";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Returns every column of every set, sorted by titolo.
        /// </summary>
        public DataTable get_insiemi()
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String query = "";
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select * from insiemi order by titolo asc";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Returns codice and descrizione of the articles in one set. The inner join with articolo
        /// drops any codart that no longer has a matching article.
        /// </summary>
        public DataTable getArticoliInsieme(string id_insieme)
        {
            MySqlConnection conn = null;
            DataTable dt = new DataTable();
            String query = "";
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select codice,descrizione from insiemi_articoli as i join articolo as a on i.codart=a.codice  where id_insieme=@id_insieme";
                MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
                da.SelectCommand.Parameters.AddWithValue("@id_insieme", id_insieme);
                dt.Locale = CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Reports whether a group with exactly this name exists. When it does, id receives the id
        /// of the last matching row; when it does not, id keeps the value the caller passed in, so
        /// callers should not rely on it being cleared.
        /// </summary>
        public bool gruppoEsistente(string titolo,ref string id)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select * from famiglia where famiglia=@famiglia";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@famiglia", titolo);
                MySqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {

                    id = (Convert.IsDBNull(dr["id"])) ? "" : Convert.ToString(dr["id"]);
                    esiste = true;
                }
                dr.Close();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return esiste;
        }
        /// <summary>
        /// A match needs both the name and the group id, so a subgroup with the same name under
        /// another group is not found and its id is not returned.
        /// </summary>
        public bool sottogruppoEsistente(string titolo, string id_fam, ref string id_sottogruppo_esistente)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select * from categorie where Categoria=@categoria and id_famiglia=@id_famiglia";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@categoria", titolo);
                cmd.Parameters.AddWithValue("@id_famiglia", id_fam);
                MySqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {

                    id_sottogruppo_esistente = (Convert.IsDBNull(dr["id"])) ? "" : Convert.ToString(dr["id"]);
                    esiste = true;
                }
                dr.Close();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return esiste;
        }
        /// <summary>
        /// True when at least one marche row has exactly this name; the rows themselves are not
        /// read.
        /// </summary>
        public bool marcaEsistente(string titolo)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select * from marche where marca=@marca";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@marca", titolo);
                MySqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                    esiste = true;


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return esiste;
        }
        /// <summary>
        /// True when at least one set has exactly this titolo.
        /// </summary>
        public bool insiemeEsistente(string titolo)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = "select * from insiemi where titolo=@titolo";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@titolo", titolo);
                MySqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                    esiste = true;


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return esiste;
        }
        /// <summary>
        /// Tells whether any dettagli_carscar row refers to an article of the group. The match is
        /// on the articolo.famiglia text, not on idgruppo, so titolo must be the group name as
        /// stored in the articles.
        /// </summary>
        public bool gruppo_movimentoCarscar_esistente(string titolo)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            try
            {
                
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = " select * from dettagli_carscar where codice in (select codice from articolo where famiglia=@famiglia)";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@famiglia", titolo);
                MySqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                    esiste = true;


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return esiste;
        }
        /// <summary>
        /// Same check as the group version, matching articles on their categoria text.
        /// </summary>
        public bool sottogruppo_movimentoCarscar_esistente(string titolo)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            try
            {

                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = " select * from dettagli_carscar where codice in (select codice from articolo where categoria=@categoria)";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@categoria", titolo);
                MySqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                    esiste = true;


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return esiste;
        }
        /// <summary>
        /// Same check, matching articles on their marca text.
        /// </summary>
        public bool marca_movimentoCarscar_esistente(string titolo)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            try
            {

                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                query = " select * from dettagli_carscar where codice in (select codice from articolo where marca=@marca)";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@marca", titolo);
                MySqlDataReader dr = cmd.ExecuteReader();

                if (dr.HasRows)
                    esiste = true;


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            return esiste;
        }
        /// <summary>
        /// Inserts a group and returns its new id. The id is sent along in the replayed insert, so
        /// the copy written through DB_Utility gets the same id as the central row. For example, id
        /// 57 and the name Bici give insert into famiglia(id,famiglia) values ('57','Bici').
        /// homepage is not part of the replayed statement.
        /// </summary>
        public int insertGruppo(string titolo, bool homepage)
        {
            MySqlConnection conn = null;
            string query = "";
            int id_inserito = 0;
            bool esiste = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                // The two statements run as one batch on the same connection. ExecuteScalar
                // returns the value of select last_insert_id(), which is the auto-increment id
                // this insert just assigned.
                query = "insert into famiglia(famiglia,homepage) values (@famiglia,@homepage); select last_insert_id()";

               
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@famiglia", titolo);
                cmd.Parameters.AddWithValue("@homepage", homepage);
                id_inserito = int.Parse(cmd.ExecuteScalar().ToString());
                if (id_inserito > 0)
                    esiste = true;

                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            // This runs after the connection is closed and outside the try, so a failure in
            // DB_Utility propagates without the standard-error log and leaves the central row in
            // place.
            if (esiste)
            {
                query = "insert into famiglia(id,famiglia) values ('" + id_inserito.ToString() + "','" + valore_sql(titolo) + "')";
                DB_Utility db_util = new DB_Utility(this.ip_server,this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }
            return id_inserito;
        }
        /// <summary>
        /// Inserts a subgroup under idgruppo and returns its new id. The replayed insert carries
        /// id, Categoria and id_famiglia, but not homepage.
        /// </summary>
        public int insertSottoGruppo(string titolo, string idgruppo,bool homepage)
        {
            MySqlConnection conn = null;
            string query = "";
            int id_inserito = 0;
            bool esiste = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "insert into categorie(Categoria,id_famiglia,homepage) values (@categoria,@id_famiglia,@homepage); select last_insert_id()";

               
                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@categoria", titolo);
                cmd.Parameters.AddWithValue("@id_famiglia", idgruppo);
                cmd.Parameters.AddWithValue("@homepage", homepage);
                id_inserito = int.Parse(cmd.ExecuteScalar().ToString());
                if (id_inserito > 0)
                    esiste = true;

                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                // The original exception is only written to standard error; the caller receives a
                // new exception whose message holds just the subgroup name.
                throw new Exception("IMPOSSIBILE AGGIUNGERE IL SOTTOGRUPPO " + titolo);
            }
            finally
            {

                conn.Close();
            }
            if (esiste)
            {
                query = "insert into categorie(id,Categoria,id_famiglia) values ('" + id_inserito.ToString() + "','" + valore_sql(titolo) + "','" + valore_sql(idgruppo) + "')";
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }
            return id_inserito;
        }
        /// <summary>
        /// Lists every group together with its subgroups. The left join keeps groups without
        /// subgroups as one row whose categoria and id_categoria are DBNull. For example, a group
        /// with 3 subgroups gives 3 rows, and an empty group gives 1 row.
        /// </summary>
        public DataTable dammi_tabella_classificazione()
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            String query = "select f.famiglia,f.id as id_famiglia,categoria,c.id as id_categoria from famiglia as f left join categorie as c on f.id=c.id_famiglia";
            MySqlDataAdapter da = new MySqlDataAdapter(query, conn);
            da.Fill(dt);
            conn.Dispose();
            return dt;
        }
        /// <summary>
        /// Adds a brand. id_inserito actually holds the affected-row count (1 for a successful
        /// insert), so the replay runs whenever a row was written. Unlike the other inserts, the
        /// replay happens inside the try while the connection is still open, so a DB_Utility
        /// failure is logged and rethrown, but the central row is still kept.
        /// </summary>
        public void insertMarca(string titolo)
        {
            MySqlConnection conn = null;
            string query = "";
            int id_inserito = 0;
            bool esiste = false;

            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "insert into marche(Marca) values (@marca)";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@marca", titolo);
                id_inserito = cmd.ExecuteNonQuery();
                if (id_inserito != 0)
                    esiste = true;
                cmd.Dispose();
                if (esiste)
                {
                    query = "insert into marche(Marca) values ('" + valore_sql(titolo) + "')";

                    DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                    db_util.scriviSqlInLocale(query);
                }

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

        }
        /// <summary>
        /// Inserts a set and replays it with the id from last_insert_id, as insertGruppo does. The
        /// new id is not returned, so callers find it again through get_insiemi.
        /// </summary>
        public void insertInsieme(string titolo)
        {
            MySqlConnection conn = null;
            string query = "";
            int id_inserito = 0;
            bool esiste = false;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "insert into insiemi(titolo) values (@titolo); select last_insert_id()";


                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@titolo", titolo);
                id_inserito = int.Parse(cmd.ExecuteScalar().ToString());
                if (id_inserito > 0)
                    esiste = true;
                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

            if (esiste)
            {
                query = "insert into insiemi(id,titolo) values ('" + id_inserito.ToString() + "','" + valore_sql(titolo) + "')";
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

        }
        /// <summary>
        /// Renames a group and sets its homepage flag, and returns the affected-row count; 0 means
        /// no row had that id, and then nothing is replayed. The replayed update changes only
        /// famiglia, not homepage.
        /// </summary>
        public int updateGruppo(string titolo,string id,bool homepage)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            int operazione_riuscita = 0;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "update famiglia set homepage=@homepage,famiglia=@famiglia where id=@id";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@homepage", homepage);
                cmd.Parameters.AddWithValue("@famiglia", titolo);
                cmd.Parameters.AddWithValue("@id", id);
                operazione_riuscita = cmd.ExecuteNonQuery();
                if (operazione_riuscita != 0)
                    esiste = true;
                cmd.Dispose();
                

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

            if (esiste)
            {
                query = "update famiglia set famiglia='" + valore_sql(titolo) + "' where id='" + valore_sql(id) + "'";
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

            return operazione_riuscita;
        }
        /// <summary>
        /// Updates name, homepage and parent group of a subgroup, so it can also move a subgroup
        /// under another group. The replay carries Categoria and id_famiglia, but not homepage.
        /// </summary>
        public int updateSottoGruppo(string titolo, string id_fam, string id,bool homepage)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            int operazione_riuscita = 0;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "update categorie set  homepage=@homepage,Categoria=@categoria,id_famiglia=@id_famiglia where id=@id";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@homepage", homepage);
                cmd.Parameters.AddWithValue("@categoria", titolo);
                cmd.Parameters.AddWithValue("@id_famiglia", id_fam);
                cmd.Parameters.AddWithValue("@id", id);
                operazione_riuscita = cmd.ExecuteNonQuery();
                if (operazione_riuscita != 0)
                    esiste = true;
                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

            if (esiste)
            {
                query = "update categorie set Categoria='" + valore_sql(titolo) + "',id_famiglia='" + valore_sql(id_fam) + "' where id='" + valore_sql(id) + "'";
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

            return operazione_riuscita;
        }
        /// <summary>
        /// Renames a brand by matching its old name, so every marche row with titolo_old is
        /// renamed. Articles whose marca text still holds the old name are not changed by this
        /// method.
        /// </summary>
        public int updateMarca(string titolo, string titolo_old)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            int operazione_riuscita = 0;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "update marche set marca=@marca where marca=@marca_old";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@marca", titolo);
                cmd.Parameters.AddWithValue("@marca_old", titolo_old);
                // The command has already taken its text, so it still runs the parameterized
                // update. The query variable now holds the literal version that is replayed after
                // a non-zero count.
                query = "update marche set marca='" + valore_sql(titolo) + "' where marca='" + valore_sql(titolo_old) + "'";
                operazione_riuscita = cmd.ExecuteNonQuery();
                if (operazione_riuscita != 0)
                    esiste = true;
                cmd.Dispose();
               

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

            if (esiste)
            {
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

            return operazione_riuscita;
        }
        /// <summary>
        /// Renames a set by id; it is replayed only when the central update reported a changed row.
        /// </summary>
        public int updateInsieme(string titolo, string id)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            int operazione_riuscita = 0;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = "update insiemi set titolo=@titolo where id=@id";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@titolo", titolo);
                cmd.Parameters.AddWithValue("@id", id);
                operazione_riuscita = cmd.ExecuteNonQuery();
                if (operazione_riuscita != 0)
                    esiste = true;
                cmd.Dispose();


            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

            if (esiste)
            {
                query = "update insiemi set titolo='" + valore_sql(titolo) + "' where id='" + valore_sql(id) + "'";
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

            return operazione_riuscita;
        }

        /// <summary>
        /// Deletes a group and, in the same batch, clears famiglia, categoria, idgruppo and
        /// idsottogruppo of every article in that group. The group's categorie rows are not deleted
        /// here. Replication depends on the count that ExecuteNonQuery reports for the whole batch.
        /// </summary>
        public int deleteGruppo(string id)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            int operazione_riuscita = 0;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = " delete from famiglia  where id=@id;update articolo set famiglia='',categoria='',idgruppo=0,idsottogruppo=0 where idgruppo=@id";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@id", id);
                // The literal copy is built before execution from the same id, so both sides run
                // the same two statements.
                query = " delete from famiglia  where id='" + valore_sql(id) + "';update articolo set famiglia='',categoria='',idgruppo=0,idsottogruppo=0 where idgruppo='" + valore_sql(id) + "'";
                operazione_riuscita = cmd.ExecuteNonQuery();
                if (operazione_riuscita != 0)
                    esiste = true;
                cmd.Dispose();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

            if (esiste)
            {
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

            return operazione_riuscita;
        }
        /// <summary>
        /// Deletes a subgroup and clears only the category fields of its articles; their group
        /// fields stay set.
        /// </summary>
        public int deleteSottoGruppo(string id)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            int operazione_riuscita = 0;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = " delete from categorie  where id=@id;update articolo set categoria='',idsottogruppo=0 where idsottogruppo=@id";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@id", id);
                query = " delete from categorie  where id='" + valore_sql(id) + "';update articolo set categoria='',idsottogruppo=0 where idsottogruppo='" + valore_sql(id) + "'";
                operazione_riuscita = cmd.ExecuteNonQuery();
                if (operazione_riuscita != 0)
                    esiste = true;
                cmd.Dispose();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

            if (esiste)
            {
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

            return operazione_riuscita;
        }
        /// <summary>
        /// Deletes only the insiemi row; this method does not touch the set's insiemi_articoli
        /// rows.
        /// </summary>
        public int deleteInsieme(string id)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            int operazione_riuscita = 0;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = " delete from insiemi  where id=@id";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@id", id);
                query = " delete from insiemi  where id='" + valore_sql(id) + "'";
                operazione_riuscita = cmd.ExecuteNonQuery();
                if (operazione_riuscita != 0)
                    esiste = true;
                cmd.Dispose();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }

            if (esiste)
            {
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

            return operazione_riuscita;
        }
        /// <summary>
        /// Deletes brands by exact name; the articolo.marca values that use that name are left as
        /// they are.
        /// </summary>
        public int deleteMarca(string marca)
        {
            MySqlConnection conn = null;
            string query = "";
            bool esiste = false;
            int operazione_riuscita = 0;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);

                query = " delete from marche where Marca=@marca";

                MySqlCommand cmd = new MySqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@marca", marca);
                query = " delete from marche where Marca='" + valore_sql(marca) + "'";
                operazione_riuscita = cmd.ExecuteNonQuery();
                if (operazione_riuscita != 0)
                    esiste = true;
                cmd.Dispose();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                throw exc;
            }
            finally
            {

                conn.Close();
            }
            if (esiste)
            {
                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);
                db_util.scriviSqlInLocale(query);
            }

            return operazione_riuscita;
        }
        /// <summary>
        /// Replaces the full article list of a set. It deletes all current pairs, inserts one row
        /// for each article, reads back the new rows with their central ids, and sends deletes and
        /// inserts to DB_Utility. An empty list leaves the set with no articles, and a code that
        /// appears twice in the list gives two rows.
        /// </summary>
        public void inserisciArticoliInsiemi(string id_ins,List<articolo> articoli)
        {
            MySqlConnection conn = null;
            string query = "";
            int operazione_riuscita = 0;
            MySqlTransaction myTrans3 = null;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                // The central statements run inside this transaction, which is committed only
                // after every step, including the DB_Utility calls, has succeeded.
                myTrans3 = conn.BeginTransaction();

                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);

                MySqlCommand cmd = new MySqlCommand();
                query = "delete from insiemi_articoli where id_insieme=@id_insieme";
                cmd.Connection = conn;
                cmd.CommandText = query;
                cmd.Parameters.AddWithValue("@id_insieme", id_ins);
                operazione_riuscita = cmd.ExecuteNonQuery();
                query = "delete from insiemi_articoli where id_insieme='" + valore_sql(id_ins) + "'";
                // The delete is sent right away, before the central commit; the Rollback in the
                // catch only undoes the central side.
                db_util.scriviSqlInLocale(query);



                foreach (articolo a in articoli)
                {
                    query = "insert into insiemi_articoli(id_insieme,codart) values (@id_insieme,@codart)";
                    cmd.Connection = conn;
                    // A new command is created for each article, so parameters from the delete or
                    // from the previous article are not carried over.
                    cmd = new MySqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@id_insieme", id_ins);
                    cmd.Parameters.AddWithValue("@codart", a.codice);
                    cmd.ExecuteNonQuery();
               }
                // Reading the rows back after the inserts gives the ids the central server
                // assigned, which the replayed statements reuse.
                DataTable dt = new DataTable();
                String query2 = "select id,id_insieme,codart from insiemi_articoli where id_insieme=@id_insieme";
                MySqlDataAdapter da = new MySqlDataAdapter(query2, conn);
                da.SelectCommand.Parameters.AddWithValue("@id_insieme", id_ins);
                da.Fill(dt);
                // The central id is selected too, so the shop rows keep the central ids. Any shop
                // row already holding one of those ids is deleted first, as in the single-article path.
                List<string> lista_s = new Statement().crea_insert_datatable(dt, "insiemi_articoli");
                ArrayList al_statement = new System.Collections.ArrayList();
                foreach (DataRow r in dt.Rows)
                    al_statement.Add("delete from insiemi_articoli where id='" + valore_sql(Convert.ToString(r["id"])) + "'");
                al_statement.AddRange(lista_s);
                // Deletes and inserts go in one call, in the order they were added to the list.
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(al_statement);
               
                    
                
                cmd.Dispose();
                myTrans3.Commit();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                myTrans3.Rollback();
                throw exc;
            }
            finally
            {

                conn.Close();
            }

        }
        /// <summary>
        /// Adds one article to each listed set. The existing pair is deleted first, so running this
        /// again does not create a duplicate. For each set the delete is sent to DB_Utility right
        /// away, while the inserts, with their central ids, are collected and sent together at the
        /// end.
        /// </summary>
        public void inserisciArticoloInsiemi(List<string> elenco_insiemi,string cod_art)
        {
            MySqlConnection conn = null;
            string query = "";
            int operazione_riuscita = 0;
            MySqlTransaction myTrans3 = null;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                myTrans3 = conn.BeginTransaction();

                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);

                MySqlCommand cmd = new MySqlCommand();
               
                Int32 v = 0;
                ArrayList al = new ArrayList();
                foreach (string s in elenco_insiemi)
                {
                    query = "delete from insiemi_articoli where id_insieme=@id_insieme and codart=@codart";
                    cmd.Connection = conn;
                    cmd.CommandText = query;
                    // From the second set on, cmd is the insert command from the previous pass,
                    // still holding its @id_insieme and @codart, so they are cleared before being
                    // added again.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id_insieme", s);
                    cmd.Parameters.AddWithValue("@codart", cod_art);
                    operazione_riuscita = cmd.ExecuteNonQuery();
                    query = "delete from insiemi_articoli where id_insieme='" + valore_sql(s) + "' and codart='" + valore_sql(cod_art) + "'";
                    db_util.scriviSqlInLocale(query);

                    query = "insert into insiemi_articoli(id_insieme,codart) values (@id_insieme,@codart);select last_insert_id()";
                    cmd.Connection = conn;
                    cmd = new MySqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@id_insieme", s);
                    cmd.Parameters.AddWithValue("@codart", cod_art);
                     // The id of the row just inserted, read with last_insert_id on this
                     // connection.
                     v = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                     // For example, set 4, article A1 and new id 120 give delete from
                     // insiemi_articoli where id=120;insert into
                     // insiemi_articoli(id,id_insieme,codart) values ('120','4','A1'); so a row
                     // that already holds id 120 is replaced.
                     query = "delete from insiemi_articoli where id=" + v.ToString() + ";insert into insiemi_articoli(id,id_insieme,codart) values ('" + v.ToString() + "','" + valore_sql(s) + "','" + valore_sql(cod_art)+"');";
                     al.Add(query);
                }
                db_util.scriviSqlInLocale(al);
                cmd.Dispose();
                myTrans3.Commit();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                myTrans3.Rollback();
                throw exc;
            }
            finally
            {

                conn.Close();
            }

        }
        /// <summary>
        /// Removes one article from each listed set inside a central transaction. An empty list
        /// changes nothing, and only an empty batch is sent.
        /// </summary>
        public void rimuoviArticoloInsiemi(List<string> elenco_insiemi, string cod_art)
        {
            MySqlConnection conn = null;
            string query = "";
            int operazione_riuscita = 0;
            MySqlTransaction myTrans3 = null;
            try
            {
                Connessione conne = new Connessione();
                conn = conne.connect_master(ip_server);
                myTrans3 = conn.BeginTransaction();

                DB_Utility db_util = new DB_Utility(this.ip_server, this.elenco_negozi_tutti);

                MySqlCommand cmd = new MySqlCommand();
                ArrayList al = new ArrayList();
               
                foreach (string s in elenco_insiemi)
                {
                    query = "delete from insiemi_articoli where id_insieme=@id_insieme and codart=@codart";
                    cmd.Connection = conn;
                    cmd.CommandText = query;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id_insieme", s);
                    cmd.Parameters.AddWithValue("@codart", cod_art);
                    operazione_riuscita = cmd.ExecuteNonQuery();
                    query = "delete from insiemi_articoli where id_insieme='" + valore_sql(s) + "' and codart='" + valore_sql(cod_art) + "'";
                    // This delete is sent at once, and the same text is added to the batch below,
                    // so the copy receives each delete twice; the second delete finds no row to
                    // remove.
                    db_util.scriviSqlInLocale(query);

                    
                    query = "delete from insiemi_articoli where id_insieme='" + valore_sql(s) + "' and codart='" + valore_sql(cod_art) + "'";
                    al.Add(query);
                }
                db_util.scriviSqlInLocale(al);
                cmd.Dispose();
                // Commit comes only after both DB_Utility calls have returned without error.
                myTrans3.Commit();

            }
            catch (Exception exc)
            {
                System.Console.Error.WriteLine(exc.Message);
                myTrans3.Rollback();
                throw exc;
            }
            finally
            {

                conn.Close();
            }

        }
       

    }
}
