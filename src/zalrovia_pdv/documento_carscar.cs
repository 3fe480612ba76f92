/*
 * Saves, edits, deletes and reads carscar documents: a header row in carscar plus line rows in
 * dettagli_carscar, with stock quantities adjusted in the magazzino table. Callers build the
 * object with a server address and database name, fill the public header fields and the dettagli
 * list, then call one write method. Each write method opens its own connection and transaction
 * through Connessione.connect_shop, and either commits everything it did or rolls it all back.
 * Header statements are mirrored to npuntocassa.carscar, at once when installazione_locale is
 * true, otherwise queued and passed with the transaction-bound command to
 * db_utility_pdv.insert_sql before commit. The id and idcentro pair selects the document's header
 * and line rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using LanneVanConnection;

namespace AlraLix.zalrovia_pdv
{
    public class documento_carscar
    {
        /// <summary>
        /// Lines to write. It must be assigned before insert_documento_carscar or
        /// modifica_documento_co, which both read its Count. getListDettDoc returns a separate list
        /// and does not fill this one.
        /// </summary>
        public List<dettaglio_carscar> dettagli;
        /// <summary>
        /// Server address and database name from the constructor, passed to
        /// Connessione.connect_shop on every call.
        /// </summary>
        private String ip = "";
        private String nomedb = "";

        /// <summary>
        /// Zero or less means the document is not saved yet: insert_documento_carscar then creates
        /// the header and stores the new key here. The other write methods use this value in their
        /// WHERE clauses.
        /// </summary>
        public int id = 0;
        public int idcentro = 0;
        public String documento = "";
        public String numero_documento = "";
        public String data_documento = "";
        public String magazzino = "";
        /// <summary>
        /// Kept as text but handed to Statement with type Int32; the default is "0".
        /// </summary>
        public String idoperatore = "0";
        public String operatore = "";
        public String misuratore = "";
        public decimal totale = 0;
        /// <summary>
        /// Text flags defaulting to NO; concluso and reso are written only on insert, docStampato
        /// only by documento_co_setStampato.
        /// </summary>
        public String concluso = "NO";
        public String docStampato = "NO";
        public String noteInterne = "";
        public string reso = "NO";
        public string note = "";

        public documento_carscar(String ip, String nomedb)
        {
            this.ip = ip;
            this.nomedb = nomedb;
        }

        /// <summary>
        /// Creates a document, header first to obtain its generated id, then one dettagli_carscar
        /// row per line, all in one transaction. The header is written only when dettagli has lines
        /// and id is 0 or less. When id is already positive, only the lines are inserted under that
        /// id. With an empty list no row is inserted, yet the empty queue is still handed on when
        /// not local.
        /// </summary>
        public void insert_documento_carscar(Boolean installazione_locale)
        {
            String Ordine = "";
            List<String> sql = new List<String>();

            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            // Connection and transaction live only for this call; every command below is bound to
            // this transaction.
            MySqlTransaction trans = conn.BeginTransaction();

            MySqlCommand cmd = conn.CreateCommand();
            cmd.Transaction = trans;
            try
            {
                if (dettagli.Count > 0)
                {
                    //inserimento testata documento
                    List<Statement> parametri = new List<Statement>();
                    parametri.Add(new Statement(idcentro.ToString() ?? "", "idcentro", typeof(Int32)));
                    parametri.Add(new Statement(documento ?? "", "documento", typeof(String)));
                    parametri.Add(new Statement(numero_documento ?? "", "numerodoc", typeof(String)));
                    parametri.Add(new Statement(concluso ?? "", "concluso", typeof(String)));
                    parametri.Add(new Statement(reso ?? "", "reso", typeof(String)));
                    parametri.Add(new Statement(note ?? "", "note", typeof(String)));
                    parametri.Add(new Statement(noteInterne ?? "", "note_interne", typeof(String)));
                    parametri.Add(new Statement(data_documento ?? "", "datadoc", typeof(DateTime)));
                    parametri.Add(new Statement(magazzino ?? "", "magazzino", typeof(String)));
                    parametri.Add(new Statement(idoperatore ?? "", "idoperatore", typeof(Int32)));
                    parametri.Add(new Statement(operatore ?? "", "operatore", typeof(String)));
                    parametri.Add(new Statement(misuratore ?? "", "misuratore", typeof(String)));
                    parametri.Add(new Statement(totale.ToString() ?? "", "TotLordo", typeof(decimal)));
                    parametri.Add(new Statement("now()", "data_iniziotrasporto", typeof(DateTime)));
                    parametri.Add(new Statement("now()", "ora", typeof(DateTime)));
                    parametri.Add(new Statement("now()", "data_movimento", typeof(DateTime)));

                    if (id <= 0)
                    {
                        // The insert and select last_insert_id() run as one batch on one
                        // connection, so ExecuteScalar returns the key generated by this insert.
                        Ordine = new Statement().crea_insert("carscar", parametri);
                        Ordine += ";select last_insert_id()";
                        cmd.CommandText = Ordine;

                        String key = cmd.ExecuteScalar()?.ToString() ?? "";
                        // Example: a scalar of "57" sets id to 57, which every line below uses as
                        // codiceordine. A null scalar becomes an empty string, Convert.ToInt32
                        // throws, and the catch rolls back.
                        id = Convert.ToInt32(key);

                        parametri.Add(new Statement(id.ToString() ?? "", "id", typeof(Int32)));

                        // The insert is rebuilt with the explicit id, so the mirrored and queued
                        // copies carry the same key as the local row.
                        Ordine = new Statement().crea_insert("carscar", parametri);
                        if (!installazione_locale)
                        {
                            // Both the plain carscar insert and its npuntocassa copy are queued;
                            // the local carscar row already exists from the batch above.
                            sql.Add(Ordine);
                            sql.Add(Ordine.Replace("carscar", "npuntocassa.carscar"));
                        }
                        else
                        {
                            // Local installation: the copy goes straight into npuntocassa.carscar
                            // inside the same transaction.
                            Ordine = Ordine.Replace("carscar", "npuntocassa.carscar");
                            cmd.CommandText = Ordine;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // This loop runs even when the header block was skipped, so the lines use whatever
                // id currently holds.
                foreach (dettaglio_carscar line in dettagli)
                {
                    List<Statement> parametri2 = new List<Statement>();
                    // codiceordine ties each line to the header key, and idcentro to the
                    // document's center.
                    parametri2.Add(new Statement(id.ToString() ?? "", "codiceordine", typeof(Int32)));
                    parametri2.Add(new Statement(idcentro.ToString() ?? "", "idcentro", typeof(Int32)));
                    parametri2.Add(new Statement(line.id_riga.ToString() ?? "", "id_riga", typeof(Int32)));
                    parametri2.Add(new Statement(line.codice ?? "", "codice", typeof(String)));
                    parametri2.Add(new Statement(line.descrizione ?? "", "desc_articolo", typeof(String)));
                    parametri2.Add(new Statement(line.note ?? "", "note", typeof(String)));
                    parametri2.Add(new Statement(line.qta.ToString() ?? "", "qta", typeof(Int32)));
                    parametri2.Add(new Statement(line.prezzo.ToString() ?? "", "prezzo", typeof(decimal)));
                    parametri2.Add(new Statement(line.totRiga.ToString() ?? "", "totale", typeof(decimal)));
                    parametri2.Add(new Statement(line.iva.ToString() ?? "", "iva", typeof(String)));
                    parametri2.Add(new Statement(line.codice_iva ?? "", "codice_iva", typeof(String)));
                    parametri2.Add(new Statement(operatore , "operatore", typeof(String)));


                    String query = new Statement().crea_insert("dettagli_carscar", parametri2);
                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                    // The query is queued even in local mode, but the queue is read only when
                    // installazione_locale is false.
                    sql.Add(query);
                }
                if (!installazione_locale)
                {
                    // The queue is sent before Commit, so a failure inside insert_sql also rolls
                    // back the local rows.
                    new db_utility_pdv().insert_sql(sql, cmd);
                }
                trans.Commit();
                conn.Close();
            }
            catch (Exception e2)
            {
                // Undoes every statement run on cmd, closes the connection and rethrows. The id
                // field may still hold a key whose row was rolled back.
                trans.Rollback();
                conn.Close();
                throw e2;
            }
        }

        /// <summary>
        /// Replaces a document's lines and keeps stock in step. It reads the stored lines, updates
        /// the header, gives back the stock of each old line, deletes the old lines, then charges
        /// stock for each current line and inserts it. Example: a code stored with qta 3 and resent
        /// with qta 5 gets disponibilita +3 then -5, a net -2, and totscaricati a net +2. With an
        /// empty dettagli list no header update, restore or delete happens.
        /// </summary>
        public void modifica_documento_co(Boolean installazione_locale)
        {
            String sql_tmp = "";
            List<String> sql = new List<String>();

            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            MySqlTransaction trans = conn.BeginTransaction();

            MySqlCommand cmd = conn.CreateCommand();
            cmd.Transaction = trans;

            
            DataTable dettagliTable = new DataTable();
            try
            {
                //prima di eliminare tutto rimetto le quantità a posto
                if (id > 0)
                {
                    String dettaglioTmp = "";
                    // Snapshot of the stored lines, taken before anything is deleted. With id 0 or
                    // less the table stays empty and no stock is restored.
                    dettaglioTmp = "select * from dettagli_carscar where codiceordine=" + id.ToString() + " and idcentro=" + idcentro.ToString();
                    MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(dettaglioTmp, conn);
                    myDataAdapter.Fill(dettagliTable);
                }


                //aggiorno sql
                if (dettagli.Count > 0)
                {

                    List<Statement> parametri = new List<Statement>();
                    parametri.Add(new Statement(documento ?? "", "documento", typeof(String)));
                    parametri.Add(new Statement(numero_documento ?? "", "numerodoc", typeof(String)));
                    parametri.Add(new Statement(data_documento ?? "", "datadoc", typeof(DateTime)));
                    parametri.Add(new Statement(magazzino ?? "", "magazzino", typeof(String)));
                    parametri.Add(new Statement(idoperatore ?? "", "idoperatore", typeof(Int32)));
                    parametri.Add(new Statement(operatore ?? "", "operatore", typeof(String)));
                    parametri.Add(new Statement("now()", "data_iniziotrasporto", typeof(DateTime)));
                    // The update covers only document type, number, date, warehouse, operator and
                    // data_iniziotrasporto; totals, notes and flags are not part of it.
                    sql_tmp = new Statement().crea_update("carscar", parametri);
                    sql_tmp = sql_tmp + " where id=" + id.ToString() + " and idcentro=" + idcentro.ToString();

                    cmd.CommandText = sql_tmp;
                    // The plain carscar update always runs locally first; the npuntocassa copy
                    // then either runs at once or is queued.
                    cmd.ExecuteNonQuery();
                    if (!installazione_locale)
                    {
                        sql.Add(sql_tmp);
                        sql.Add(sql_tmp.Replace("carscar", "npuntocassa.carscar"));
                    }
                    else
                    {
                        sql_tmp = sql_tmp.Replace("carscar", "npuntocassa.carscar");
                        cmd.CommandText = sql_tmp;
                        cmd.ExecuteNonQuery();
                    }
                    foreach (DataRow dr in dettagliTable.Rows)
                    {
                        String codice_tmp = dr["codice"]?.ToString() ?? "";
                        // Each stored line needs a numeric qta. A NULL becomes an empty string,
                        // which Convert.ToInt32 rejects, and the whole change rolls back.
                        int q = Convert.ToInt32(dr["qta"]?.ToString() ?? "");
                        // Reverses the earlier charge: totscaricati goes down by q and
                        // disponibilita up by q, matched by codice only. Quotes in the code are
                        // doubled for the SQL literal.
                        sql_tmp = "update magazzino set  totscaricati=totscaricati-" + q.ToString() + ",disponibilita=disponibilita+" + q.ToString() + " where codice='" + codice_tmp.Replace("'", "''") + "'";
                        cmd.CommandText = sql_tmp;
                        cmd.ExecuteNonQuery();
                        if (!installazione_locale)
                            sql.Add(sql_tmp);
                    }
                    // Removes every stored line of the document so the loop below can reinsert the
                    // current list; without this the new lines would sit beside the old ones.
                    String dettaglioTmp2 = "delete from dettagli_carscar where codiceordine=" + id.ToString() + " and idcentro=" + idcentro.ToString();
                    cmd.CommandText = dettaglioTmp2;
                    cmd.ExecuteNonQuery();
                    if (!installazione_locale)
                        sql.Add(dettaglioTmp2);
                }
                foreach (dettaglio_carscar line in dettagli)
                {
                    int q = line.qta;
                    // A line with qta 0 leaves stock untouched but is still inserted; a negative
                    // qta raises disponibilita.
                    if (q != 0)
                    {
                        sql_tmp = "update magazzino set  totscaricati=totscaricati+" + q.ToString() + ",disponibilita=disponibilita-" + q.ToString() + " where codice='" + (line.codice ?? "").Replace("'", "''") + "'";
                        cmd.CommandText = sql_tmp;
                        cmd.ExecuteNonQuery();
                        if (!installazione_locale)
                            sql.Add(sql_tmp);
                    }
                    // The line is rewritten with the same columns used at insert.
                    List<Statement> parametri2 = new List<Statement>();
                    parametri2.Add(new Statement(id.ToString() ?? "", "codiceordine", typeof(Int32)));
                    parametri2.Add(new Statement(idcentro.ToString() ?? "", "idcentro", typeof(Int32)));
                    parametri2.Add(new Statement(line.id_riga.ToString() ?? "", "id_riga", typeof(Int32)));
                    parametri2.Add(new Statement(line.codice ?? "", "codice", typeof(String)));
                    parametri2.Add(new Statement(line.descrizione ?? "", "desc_articolo", typeof(String)));
                    parametri2.Add(new Statement(line.note ?? "", "note", typeof(String)));
                    parametri2.Add(new Statement(line.qta.ToString() ?? "", "qta", typeof(Int32)));
                    parametri2.Add(new Statement(line.prezzo.ToString() ?? "", "prezzo", typeof(decimal)));
                    parametri2.Add(new Statement(line.totRiga.ToString() ?? "", "totale", typeof(decimal)));
                    parametri2.Add(new Statement(line.iva.ToString() ?? "", "iva", typeof(String)));
                    parametri2.Add(new Statement(line.codice_iva ?? "", "codice_iva", typeof(String)));
                    parametri2.Add(new Statement(operatore , "operatore", typeof(String)));


                    String query = new Statement().crea_insert("dettagli_carscar", parametri2);
                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                    if(!installazione_locale)
                       sql.Add(query);
                }
                if (!installazione_locale)
                {
                    new db_utility_pdv().insert_sql(sql,cmd);
                }
                trans.Commit();
                conn.Close();
            }
            catch (Exception e2)
            {
                // A failure at any step, including the stock updates, rolls back the header update
                // and the line changes together.
                trans.Rollback();
                conn.Close();
                throw e2;
            }

        }

        /// <summary>
        /// Deletes a document header, both here and in npuntocassa.carscar, and gives back the
        /// stock of the lines stored for it, in one transaction.
        /// </summary>
        public void elimina_documento_co(Boolean installazione_locale)
        {
            String sql_tmp = "";
            List<String> sql = new List<String>();
            
            DataTable dettagliCo = new DataTable();

            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            MySqlTransaction trans = conn.BeginTransaction();

            MySqlCommand cmd = conn.CreateCommand();
            cmd.Transaction = trans;

            

            try
            {
                String dettaglioTmp = "";
                // The lines are loaded into memory first; the restore loop below works only from
                // this snapshot.
                dettaglioTmp = "select * from dettagli_carscar where codiceordine="+id.ToString() + " and idcentro="+idcentro.ToString();
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(dettaglioTmp, conn);
                myDataAdapter.Fill(dettagliCo);
                
                //elimino il documento
                String query = "delete from carscar where id=" + id.ToString() + " and idcentro="+idcentro.ToString();
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                // The plain delete is always added to the queue, but the queue is used only when
                // not local.
                sql.Add(query);
                if (installazione_locale)
                {
                    query = query.Replace("carscar", "npuntocassa.carscar");
                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                }
                else
                    sql.Add(query.Replace("carscar", "npuntocassa.carscar"));
                //ripristino la giacenza dei pezzi
                foreach (DataRow dr in dettagliCo.Rows)
                {
                    String codice_tmp = dr["codice"]?.ToString() ?? "";
                    // A NULL qta makes Convert.ToInt32 throw and rolls back the delete; a qta of 0
                    // is skipped.
                    int q = Convert.ToInt32(dr["qta"]);
                    if (q != 0)
                    {
                        // Same restore as in modifica_documento_co: totscaricati minus q and
                        // disponibilita plus q for the matching codice.
                        sql_tmp = "update magazzino set  totscaricati=totscaricati-" + q.ToString() + ",disponibilita=disponibilita+" + q.ToString() + " where codice='" + codice_tmp.Replace("'", "''") + "'";
                        cmd.CommandText = sql_tmp;
                        cmd.ExecuteNonQuery();
                        sql.Add(sql_tmp);
                    }
                }
                if (!installazione_locale)
                {
                    new db_utility_pdv().insert_sql(sql,cmd);
                }
                trans.Commit();
                conn.Close();
            }
            catch (Exception e2)
            {
                trans.Rollback();
                conn.Close();
                throw e2;
            }
        }
        
        /// <summary>
        /// Writes only DocStampato and note on the header chosen by id and idcentro, here and in
        /// npuntocassa.carscar or its queue. Lines and stock are untouched. When no row matches,
        /// nothing changes and the transaction still commits.
        /// </summary>
        public void documento_co_setStampato(Boolean installazione_locale)
        {
            String sql_tmp = "";
            List<String> sql = new List<String>();

            MySqlConnection conn = new Connessione().connect_shop(ip, nomedb);
            MySqlTransaction trans = conn.BeginTransaction();

            MySqlCommand cmd = conn.CreateCommand();
            cmd.Transaction = trans;
            try
            {
                //modifico documento
                List<Statement> parametri = new List<Statement>();
                parametri.Add(new Statement(docStampato ?? "", "DocStampato", typeof(String)));
                parametri.Add(new Statement(note ?? "", "note", typeof(String)));
                sql_tmp = new Statement().crea_update("carscar", parametri);
                sql_tmp = sql_tmp + " where id=" + id.ToString() + " and idcentro=" + idcentro.ToString();
                cmd.CommandText = sql_tmp;
                cmd.ExecuteNonQuery();
                if (!installazione_locale)
                {
                    sql.Add(sql_tmp);
                    sql.Add(sql_tmp.Replace("carscar", "npuntocassa.carscar"));
                }
                else
                {
                    sql_tmp = sql_tmp.Replace("carscar", "npuntocassa.carscar");
                    cmd.CommandText = sql_tmp;
                    cmd.ExecuteNonQuery();
                }
                if (!installazione_locale)
                {
                    new db_utility_pdv().insert_sql(sql,cmd);
                }
                trans.Commit();
                conn.Close();
            }
            catch (Exception e2)
            {
                trans.Rollback();
                conn.Close();
                throw e2;
            }
        }

        /// <summary>
        /// Reads a document's lines using its arguments, not the object's id and idcentro fields;
        /// the idcentro argument hides the field of the same name. Only id_riga, codice,
        /// descrizione and qta are copied into the returned objects, and the other selected columns
        /// are ignored.
        /// </summary>
        public List<dettaglio_carscar> getListDettDoc(string idDocumento,string idcentro)
        {
            MySqlConnection conn = null;
            conn = new Connessione().connect_shop(ip, nomedb);
            
            String sql = "";
            List<dettaglio_carscar> tmp_list = new List<dettaglio_carscar>();
            
            try
            {
                // First half: a line with its own description keeps it, and the left join keeps
                // lines whose code has no articolo row.
                sql = "select * from (Select codice_iva,qtaarr,idcentro,id_riga,d.codice,a.CodiceBarre as ean,desc_articolo as descrizione,descrizione_scontrino as etichetta_scontrino,costo_ultimo,scontop_ordine,scontov_ordine,sconto,qta,d.iva,d.prezzo,d.imei,d.sim,d.fatturaDS,d.clientepda,d.ntelefono,id_premio,id_sotto_premio,d.scontrino,d.note,a.imei as articolo_conimei,a.sim as articolo_consim,d.note_stato from dettagli_carscar as d left join articolo as a on d.codice=a.codice where codiceordine=@idDocumento and idcentro=@idcentro and desc_articolo<>''";
                // Second half: a line with an empty or NULL description takes the articolo
                // description, and this inner join drops such lines when no articolo row matches.
                // UNION merges identical rows, and the outer order by id_riga puts the lines back
                // in row order.
                sql = sql + " union Select d.codice_iva,d.qtaarr,idcentro,id_riga,d.codice,a.CodiceBarre as ean,a.descrizione,a.etichetta_scontrino,d.costo_ultimo,scontop_ordine,scontov_ordine,sconto,qta,d.iva,d.prezzo,d.imei,d.sim,d.fatturaDS,d.clientepda,d.ntelefono,d.id_premio,d.id_sotto_premio,d.scontrino,d.note,a.imei as articolo_conimei,a.sim as articolo_consim,d.note_stato from dettagli_carscar as d join articolo as a on d.codice=a.codice where codiceordine=@idDocumento and idcentro=@idcentro and (d.desc_articolo='' or d.desc_articolo is null)) as tutto order by id_riga asc ";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@idDocumento", idDocumento ?? "");
                cmd.Parameters.AddWithValue("@idcentro", idcentro ?? "");
                MySqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    dettaglio_carscar d_tmp = new dettaglio_carscar();
                    // A DBNull column falls back to 0 or an empty string instead of throwing.
                    d_tmp.id_riga = Convert.IsDBNull(dr["id_riga"]) ? 0 : Convert.ToInt32(dr["id_riga"]);
                    d_tmp.codice = Convert.IsDBNull(dr["Codice"]) ? "" : Convert.ToString(dr["Codice"]?.ToString() ?? "");
                    d_tmp.descrizione = Convert.IsDBNull(dr["descrizione"]) ? "" : Convert.ToString(dr["descrizione"]?.ToString() ?? "");
                    d_tmp.qta = Convert.IsDBNull(dr["qta"]) ? 0 : Convert.ToInt32(dr["qta"]);
                    tmp_list.Add(d_tmp);
                }
            }
            catch (Exception e)
            {
                // Errors are only written to standard error. The caller receives whatever lines
                // were read before the failure, possibly none.
                System.Console.Error.WriteLine(e.Message);
            }
            finally {
                conn.Close();
            }
            return tmp_list;
        }
    }
}
