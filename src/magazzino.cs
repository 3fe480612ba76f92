/*
 * Keeps per-article stock counters in a MySQL `magazzino` table up to date, and builds stock
 * reports from the movement records. An instance is bound to a server address, two shop lists and
 * one warehouse record. Each method either opens its own connection (central via `connect_master`,
 * per shop via `connect_shop`) or reuses the connection of a transaction passed in. Counter
 * updates run locally, and the same SQL text is then given to `DB_Utility`, either queued in a
 * script list or written through it at once. The report methods rebuild quantities from the last
 * inventory or reset movement, plus the loads and unloads that follow it.
 */
using System;
using System.Data;
using System.Collections;
using MySql.Data;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Globalization;


using VellevikPcConnection;


namespace AlraLix
{
	/// <summary>
	/// Holds no open connection between calls; only the constructor arguments and the public lookup
	/// fields persist on the instance.
	/// </summary>
	public class magazzino	
	{
		/// <summary>
		/// Server address used for every central connection and passed on to each helper object
		/// built here.
		/// </summary>
		string ip_server="";
		/// <summary>
		/// Passed to each `articolo` helper built in this class.
		/// </summary>
		DataTable elenco_negozi=null;
		/// <summary>
		/// Passed to each `DB_Utility` built for replicating statements.
		/// </summary>
		DataTable elenco_negozi_tutti=null;
        /// <summary>
		/// Construttore
		/// </summary>
        public magazzino(string ip_serv, DataTable elenco_negozi_attivi, DataTable elenco_tutti_negozi, daticentri magazzino)
        {
            ip_server = ip_serv;
            elenco_negozi = elenco_negozi_attivi;
            elenco_negozi_tutti = elenco_tutti_negozi;
			// Warehouse record whose `ip_remoto`, `nomedb` and `codice` are read by the update and
			// replication methods; a null here fails only when one of those methods runs.
			obj_magazzino = magazzino;
        }
        /// <summary>
        /// Lookup key read by `codArt_esistente_magazzino`; it must be set before that call.
        /// </summary>
        public String codice="";
		public string descrizione="";
		public decimal scorta_min=0;
		public decimal scorta_max=0;
		public bool jit=false;
		/// <summary>
		/// Set to true by `codArt_esistente_magazzino` when the code is found, and never set back
		/// to false in this class.
		/// </summary>
		public bool esiste=false;

        daticentri obj_magazzino = null;

		/// <summary>
		/// Normalises a numeric string for direct use in SQL text by parsing with the invariant
		/// culture, so the output always uses '.' as the decimal separator; for example "1e2"
		/// becomes "100" and "2.50" stays "2.50". A comma or any non-numeric text throws
		/// `FormatException`, so only a plain number can be concatenated by the callers.
		/// </summary>
		private static string numero_sql(string valore)
		{
			return decimal.Parse(valore, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns the input unchanged only if every character is an ASCII digit; "12345" passes,
		/// while "12a", "-1", " 1" and null or empty all throw `FormatException`. The journal
		/// methods use it before putting date values straight into SQL.
		/// </summary>
		private static string solo_cifre(string valore)
		{
			if (string.IsNullOrEmpty(valore))
				throw new FormatException();
			foreach (char c in valore)
			{
				if (c < '0' || c > '9')
					throw new FormatException();
			}
			return valore;
		}

		/// <summary>
		/// Returns the latest `data_ricalcolo` in `log_ricalcolomag`, or the fixed fallback date
		/// when the table is empty (MAX yields one NULL row) or when any error occurs, since
		/// exceptions are swallowed.
		/// </summary>
		public DateTime ultimo_ricalcolo_magazzino()
		{ 
			MySqlConnection conn;
			Connessione xx=new Connessione();
			conn=xx.connect_master(ip_server);
			MySqlCommand comm=conn.CreateCommand();

			string sqlQuery="select max(data_ricalcolo) as data_ricalcolo from log_ricalcolomag";
			comm.CommandText=sqlQuery;
			DateTime data_ultimo=Convert.ToDateTime("01/01/2001");
			try
			{
				MySqlDataReader dr= comm.ExecuteReader();
				while(dr.Read())
				{  
					// A DBNull keeps the fallback value instead of failing the conversion.
					data_ultimo= Convert.IsDBNull(dr["data_ricalcolo"])?data_ultimo:Convert.ToDateTime(dr["data_ricalcolo"]);

				}
				dr.Close();
				conn.Close();
			}
			catch (Exception) { }
			return data_ultimo;
		}
	

		


		/// <summary>
		/// Reads back the staging rows that `crea_inventario_al` stored for one operator, renaming
		/// the generic `v`/`d` columns. `val_cu` is computed in SQL as quantity times unit cost, so
		/// 4 units at 2.50 give 10.00. Errors are swallowed, so a failure yields an empty or partly
		/// filled table.
		/// </summary>
		public DataTable  estrai_inventario_al_datmptable(string operatore)
		{
			DataTable elenco_articoli=new DataTable();
			MySqlConnection conn=null;
			Connessione xx=new Connessione();
			conn=xx.connect_master(ip_server);
			try
			{
				string sqlquery="select v1 as codice,v2 as descrizione,v3 as imei,d1 as dispo,d2 as costo_ultimo,d1*d2 as val_cu from tmp_table where operatore=@operatore";
				MySqlDataAdapter da=new MySqlDataAdapter(sqlquery, conn);
				da.SelectCommand.Parameters.AddWithValue("@operatore", operatore);
				da.Fill(elenco_articoli);
			}
			catch (Exception) { }
			conn.Close();
			return elenco_articoli;
		}



		/// <summary>
		/// Computes each listed article's stock at date `al` for one shop. The starting point is
		/// the article's latest inventory (or a later reset, which restarts from zero); loads up to
		/// `al` are added and unloads subtracted. IMEI codes of units still in stock are tracked
		/// along the way. One staging row per article is written under `operatore` and the rows are
		/// then read back. `percentuale` and the label are updated for every article so a caller
		/// can show progress.
		/// </summary>
		public DataTable crea_inventario_al(daticentri obj_mag,string al,string operatore,DataTable elenco_articoli,ref int percentuale,ref Label label1_progressbar)
		{
			
			//inizializzo
			MySqlConnection connessione_centrale;
			Connessione xx1=new Connessione();
			connessione_centrale=xx1.connect_master(ip_server);
			Utility_lib utility_lb=new Utility_lib(ip_server);
			// Clears this operator's earlier staging rows first, so the read-back at the end holds
			// only this run.
			utility_lb.elimina_da_Tmp_Table(operatore);

			//apro connessione x prendere i movimenti del'articolo nel magazzino della rivendita indicata
			Connessione xx=new Connessione();
			// The shop connection serves every per-article movement query in the loop below and is
			// closed at the end or on error.
			MySqlConnection connessione_shop=xx.connect_shop(obj_mag.ip,obj_mag.nomedb);

			//PRENDO I MOVIMENTI DI INVENTARIO E L ULTIMO MOVIMENTO DI AZZERAMENTO PER  E PER OGNUNO DI ESSI  CALCOLO QTA E VALORE PRENDENDO
			articolo art=new articolo(ip_server,elenco_negozi,elenco_negozi_tutti);
			DataTable dtinventario= new DataTable();
			DataTable dtazzeramento= new DataTable();
			// Inventory and reset rows for all articles are fetched once up front; inside the loop
			// each article is only looked up in memory with `Select`.
			art.dammi_ultimo_inventario_azzeramento_articoli(connessione_shop,al,dtinventario,dtazzeramento,"");


			foreach(DataRow articolo in elenco_articoli.Rows)
			{
				//codice del PRODOTTO
				string codice_articolo=articolo["codice"].ToString();
				// Progress is an integer percentage of processed rows; with 10 articles the fifth
				// row gives (5*100)/10 = 50, and the last row always gives 100.
				int nriga=elenco_articoli.Rows.IndexOf(articolo);
				percentuale=((nriga+1)*100)/elenco_articoli.Rows.Count;
				label1_progressbar.Text="ELABORAZIONE ARTICOLI "+(nriga+1).ToString()+" DI "+elenco_articoli.Rows.Count.ToString()+" (" +codice_articolo+")" ;
				string descrizione_articolo=articolo["descrizione"].ToString();

				try
				{
					//dall'INVENTARIO  LEGGO LA QTA
					string imei ="";
					// These values stay at their defaults when the article has neither an
					// inventory nor a reset row, so the baseline is quantity 0 and an empty date.
					decimal costo_ultimo= 0;
					string data_ultimo_inventario="";
					string data_ultimo_azzeramento="";
					int qtainventario=0;
					decimal valoreinventario=0;
					long dataultimoinventario=0;
					
					long dataultimoazzeramento=0;
					// Both dates start equal, so the later "reset is newer" comparison is true
					// only when both were actually read.
					DateTime  datatransazione1=Convert.ToDateTime("01/01/2000");
					DateTime datatransazione2	=Convert.ToDateTime("01/01/2000");
					dataultimoazzeramento=long.Parse(datatransazione2.ToString("yyyyMMddHHmmss"));
					dataultimoinventario=long.Parse(datatransazione1.ToString("yyyyMMddHHmmss"));



					// Apostrophes are doubled so a code such as O'NE still matches inside the
					// `Select` filter expression.
					DataRow[] rows_ultimo_inventario=dtinventario.Select("codice='"+codice_articolo.Replace("'","''")+"'");
					DataRow[] rows_ultimo_azzeramento=dtazzeramento.Select("codice='"+codice_articolo.Replace("'","''")+"'");
					// `data_movimento` must be 14-digit `yyyyMMddHHmmss` text; any other form
					// makes `ParseExact` throw, which reaches the outer catch and stops the whole
					// run.
					if(rows_ultimo_azzeramento.Length!=0)
					{
						data_ultimo_azzeramento=rows_ultimo_azzeramento[0]["data_movimento"].ToString();
						datatransazione2 = DateTime.ParseExact(data_ultimo_azzeramento, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

					}

					// Cost and IMEI list come from the inventory row and are kept even when a
					// newer reset later replaces the baseline quantity.
					if(rows_ultimo_inventario.Length!=0)
					{
						data_ultimo_inventario=rows_ultimo_inventario[0]["data_movimento"].ToString();
						qtainventario=Convert.ToInt32(rows_ultimo_inventario[0]["qta"]);
						valoreinventario=Convert.ToDecimal(rows_ultimo_inventario[0]["valore"]);
						costo_ultimo=Convert.ToDecimal(rows_ultimo_inventario[0]["costo_ultimo"]);
						imei=rows_ultimo_inventario[0]["imei"].ToString();
						datatransazione1 = DateTime.ParseExact(data_ultimo_inventario, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
					}

					// Picks the baseline: if the reset is newer than the inventory, or only a
					// reset exists, counting restarts from the reset date at zero; otherwise the
					// inventory's date and quantity are used. Example: inventory of 10 followed by
					// a later reset means a baseline of 0 from the reset date.
					if(rows_ultimo_inventario.Length!=0 &&  rows_ultimo_azzeramento.Length!=0 && datatransazione2>datatransazione1 )
					{ // se la data di azzeramento è più recente della data di inventario riparto da azzeramento
						data_ultimo_inventario=data_ultimo_azzeramento;
						qtainventario=0;
						valoreinventario=0;
					}
					else
					{
						if(rows_ultimo_inventario.Length==0 && rows_ultimo_azzeramento.Length!=0 )
						{
							data_ultimo_inventario=data_ultimo_azzeramento;
							qtainventario=0;
							valoreinventario=0;
						}
					}


					

					// Loads and unloads are fetched after the baseline date and up to `al`, on the
					// shared shop connection.
					DataTable dt_caricati=art.dammi_elenco_movimenti_art_(codice_articolo, "CARICATI", obj_mag,data_ultimo_inventario, connessione_shop, al);
					DataTable dt_scaricati=art.dammi_elenco_movimenti_art_(codice_articolo, "SCARICATI", obj_mag,data_ultimo_inventario, connessione_shop, al);

					int caricati = 0;
					int scaricati = 0;
					int dispo = 0;

					decimal valore_carichi=0;
					decimal valore_scarichi=0;
					decimal valore_dispo=0;
					decimal prezzo_vendita = 0;

					// Every load appends its IMEI text after a ';' and collapses ";;", so "" then
					// "A1" then "B2" builds ";A1;B2". A row that fails conversion is skipped, but
					// anything already added for it stays.
					foreach(DataRow carico in dt_caricati.Rows)
					{
						try
						{
							string codimei=carico["imei"].ToString();
							if(!codimei.Equals(""))
							{
								imei+=";"+codimei;
								imei=imei.Replace(";;",";");
							}

							// Only the quantity sum `caricati` feeds the final stock; the price
							// kept is the rounded price of the last load row read.
							int qta=Convert.ToInt32(carico["qta"]);
							decimal valore=Convert.ToDecimal(carico["valore"]);
							caricati+=qta;
							valore_carichi=valore_scarichi+(valore*qta);	

								prezzo_vendita=Math.Round(Convert.ToDecimal(carico["prezzo"]),2);

						}

						catch(Exception ex){}
					}
                   
                    // The list is upper-cased once so that unloaded codes, also upper-cased before
                    // `Replace`, match regardless of letter case.
                    imei = imei.ToUpper();
					foreach(DataRow scarico in dt_scaricati.Rows)
					{
						try
						{
							string imei1=scarico["imei"].ToString();
							// An unload row may carry several IMEIs separated by ';', and each one
							// is removed from the running list.
							string []arrayimei=imei1.Split(';');

							foreach(string imeitemp in arrayimei)
							{
								if(!imeitemp.Equals(""))
									imei=imei.Replace(imeitemp.ToUpper(),"");
								
								imei=imei.Replace(";;",";");
							}
							
							int qta=Convert.ToInt32(scarico["qta"]);
							decimal valore=Convert.ToDecimal(scarico["valore"]);
							scaricati+=qta;
							valore_scarichi=valore_scarichi+(valore*qta);
						}
						catch(Exception ex){}
					}

					// Example: baseline 10, loads 5, unloads 3 give 12. The load and unload value
					// totals are not part of the stored row.
					dispo=qtainventario+caricati-scaricati;
					// With no load price (or only prices that round to 0), the inventory row's
					// last cost is used; this is 0 when no inventory row exists.
					if(prezzo_vendita==0)
						prezzo_vendita=costo_ultimo;

					 // One staging row per article is tagged with `operatore` and later read back
					 // by `estrai_inventario_al_datmptable`.
					 utility_lb.insert_in_Tmp_Table(operatore,codice_articolo,descrizione_articolo,imei,"","",dispo,prezzo_vendita,0,0,0,connessione_centrale);


				 }
				catch(Exception er)
				{
					// Any error for one article closes both connections and rethrows, which ends
					// the run. Rows already inserted stay in `tmp_table` until the next run for
					// this operator clears them.
					connessione_centrale.Close();
					connessione_shop.Close();
					throw er;
				}

			}
			
			
			connessione_centrale.Close();
			connessione_shop.Close();
			// The result is re-read from the staging table on a fresh connection, after both
			// connections here have been closed.
			DataTable elenco_finale =estrai_inventario_al_datmptable(operatore);
			return elenco_finale;
		}




		//mentre la procedura aggiorna qta_as opera sulla ldv ldv x query precaricate  
		// mentre aggiorna_magazzino USA LE QUERY DI MOVIMENTO (SE SONO DUE OPERAZIONI DIVERSE)
		public void aggiorna_magazzino(DataRow movimento, string codice,decimal qta,decimal prezzo,MySqlTransaction transazione,MySqlTransaction transazione_principale,bool sblocco_ordine, ref ArrayList elenco_script)
		{
            // Builds a single UPDATE for article `codice` from the movement-type row. Each column
            // of `movimento` is either "=" (leave unchanged) or a sign placed before the quantity.
            // With carico "+" and qta 3 the text becomes `totcaricati=totcaricati++3`, an
            // addition; with "-" it becomes `totcaricati+-3`, a subtraction. Value columns put the
            // sign directly after the column, as in `valcarico=valcarico-12.5`.
            try
            {

                //apro connessione x prendere i movimenti del'articolo nel magazzino della rivendita indicata
                MySqlConnection connessione = null;
                // Runs on the connection of `transazione`, so this update belongs to whatever that
                // connection has open; no commit or rollback happens here.
                connessione = transazione.Connection;
                MySqlCommand comm = connessione.CreateCommand();
                string sqlupdate = "update magazzino set ultimo_aggiornamento=now() ";
                // `Math.Round` on a decimal uses banker's rounding: 3 × 4.995 = 14.985 becomes
                // 14.98.
                decimal valore = prezzo * qta;
                valore = Math.Round(valore, 2);
                // `Replace(",", ".")` turns a culture comma decimal into the dot SQL needs, for
                // example 2,5 into 2.5; `decimal.ToString` adds no group separators.
                if (!movimento["carico"].Equals("="))
                    sqlupdate += " ,totcaricati=totcaricati+" + movimento["carico"] + qta.ToString().Replace(",", ".");

                if (!movimento["scarico"].Equals("="))
                    sqlupdate += " ,totscaricati=totscaricati+" + movimento["scarico"] + qta.ToString().Replace(",", ".");

                if (!movimento["impegno_cliente"].Equals("="))
                    sqlupdate += " ,impegno_cliente=impegno_cliente+" + movimento["impegno_cliente"] + qta.ToString().Replace(",", ".");

                if (!movimento["esistenza"].Equals("="))
                    sqlupdate += " ,esistenza=esistenza+" + movimento["esistenza"] + qta.ToString().Replace(",", ".");

                if (!movimento["dispo"].Equals("="))
                    sqlupdate += " ,disponibilita=disponibilita+" + movimento["dispo"] + qta.ToString().Replace(",", ".");

                // When an order is being released, `arrivo` and `valarrivo` are always reduced,
                // ignoring the movement signs; qta 4 and valore 20 give `arrivo-4` and
                // `valarrivo-20`.
                if (!sblocco_ordine)
                {
                    if (!movimento["arrivo"].Equals("="))
                        sqlupdate += " ,arrivo=arrivo+" + movimento["arrivo"] + qta.ToString().Replace(",", ".");

                    if (!movimento["valarrivo"].Equals("="))
                        sqlupdate += " ,valarrivo=valarrivo" + movimento["valarrivo"] + valore.ToString().Replace(",", ".");
                }
                else
                {

                    sqlupdate += " ,arrivo=arrivo-" + qta.ToString().Replace(",", ".");
                    sqlupdate += " ,valarrivo=valarrivo-" + valore.ToString().Replace(",", ".");


                }

                if (!movimento["valcarico"].Equals("="))
                    sqlupdate += " ,valcarico=valcarico" + movimento["valcarico"] + valore.ToString().Replace(",", ".");


                if (!movimento["valscarico"].Equals("="))
                    sqlupdate += " ,valscarico=valscarico" + movimento["valscarico"] + valore.ToString().Replace(",", ".");

                if (!movimento["valimpegno_cliente"].Equals("="))
                    sqlupdate += " ,valimpegno_cliente=valimpegno_cliente" + movimento["valimpegno_cliente"] + valore.ToString().Replace(",", ".");



                // If no `magazzino` row has this code, the UPDATE changes nothing and raises no
                // error.
                sqlupdate += " where codice='" + codice.Replace("'", "''") + "'";
                comm.CommandText = sqlupdate;
                comm.ExecuteNonQuery();

                DB_Utility utility = new DB_Utility(ip_server,elenco_negozi_tutti);
				// With a script list the statement is only queued, with the warehouse's remote
				// address, for the caller to send later; otherwise it is written at once through
				// `transazione_principale`.
				if(elenco_script!=null)
					elenco_script.Add(new script_sql(sqlupdate,obj_magazzino.ip_remoto));
				else
					utility.scriviInSql(sqlupdate,transazione_principale,obj_magazzino.ip_remoto);

                //aggiorno campo valesistenza
                sqlupdate = "update magazzino set valesistenza=disponibilita*(select articolo.costoultimo from articolo where codice='" + codice.Replace("'", "''")
				+ "') where codice='"+codice.Replace("'","''")+"'";
                // `valesistenza` is recomputed as `disponibilita` × the article's last cost, so it
                // must run after the first update has changed `disponibilita`; 12 units at 3.50
                // give 42.00. When no `articolo` row exists, the subquery yields NULL.
                comm.CommandText = sqlupdate;
                comm.ExecuteNonQuery();

                if(elenco_script!=null)
                    elenco_script.Add(new script_sql(sqlupdate,obj_magazzino.ip_remoto));
                else
                    utility.scriviInSql(sqlupdate,transazione_principale,obj_magazzino.ip_remoto);

            }
            catch (Exception e)
            {
                // Errors propagate to the caller with no rollback here, so the caller's
                // transactions decide what is kept.
                throw e;
            }

		}




		/// <summary>
		/// Returns the weighted average load cost per article and warehouse, using only movement
		/// types whose CARICO is '+'. The formula is sum(qta*(costo-sconto))/sum(qta): 2 units at
		/// 10 less 1 and 3 units at 12 give (18+36)/5 = 10.8. An empty `magazzino` means all
		/// warehouses.
		/// </summary>
		public DataTable dammi_costomedio_articoli(string magazzino,DataTable elenco_articoli)
		{
			DataTable dt_costi = new DataTable();
			MySqlConnection conn;

			try
			{
				Connessione xx=new Connessione();
				conn=xx.connect_master(ip_server);

				string sqlquery = "select magazzino,v.codice,sum(qta*(costo-sconto))/sum(qta) as costo_medio from vendite_elaborazione_dettagli as v join tipo_movimenti as t on v.documento=t.codice ";
				sqlquery += "where t.CARICO='+'";
				// An empty article list leaves `codici` empty, so the `Substring` below throws;
				// the catch then returns an empty table. Any other error also gives an empty
				// table.
				if (!magazzino.Equals(""))
					sqlquery += "and magazzino='" + magazzino.Replace("'", "''") + "'";
				sqlquery += " and v.codice in (";
				string codici = "";
				foreach (DataRow row in elenco_articoli.Rows)
				{
					codici += "'"+row["codice"].ToString().Replace("'", "''")+"',";
				}
				// Drops the trailing comma left by the loop, so "'A','B'," becomes "'A','B'".
				codici=codici.Substring(0,codici.Length-1);
				sqlquery += codici+ ") GROUP BY v.codice,magazzino";

				MySqlDataAdapter da1=new MySqlDataAdapter(sqlquery,conn);
				da1.Fill(dt_costi); 
				conn.Close();
		
   			}
			catch(Exception er) {}
			return dt_costi;
		}



		/// <summary>
		/// Lists stock rows of the database `nomedb` on the server `ip_server`, joined with
		/// `articolo`. Only visible, non-target, non-service, non-JIT articles are included. Each
		/// filter applies only when its argument is non-empty, and every user-supplied text goes in
		/// as a parameter.
		/// </summary>
		public DataTable dammi_magazzino_articolo(string nomedb,string codice,string marca,string gruppo ,string sottogruppo,string dispo,bool sottoscorta,string descrizione)		
		{
			MySqlConnection connessione=null;
			DataTable mag=new DataTable();
			string sql="";

			try
			{
				Connessione xx=new Connessione();
				connessione=xx.connect_shop(ip_server,nomedb);   
				//query in caso di importazione articoli in base al magazzino attivo
				sql="select a.costoultimo as costo_ultimo,a.prezzo,a.codice,a.codiceBarre, a.descrizione,";
                // `tmp_dis` and `dispo` both carry `disponibilita`. `sottoscorta` is the margin
                // over minimum stock: disponibilita 3 with scorta_min 5 gives -2.
                sql += "(disponibilita-0) as tmp_dis, (disponibilita-0) as dispo,";
				sql += "arrivo,disponibilita*a.costoultimo as val_cu,(m.disponibilita-m.scorta_min) as sottoscorta,IMPEGNO_CLIENTE as ImpegnoCli";
				sql+=" from magazzino as m join articolo as a on m.codice=a.codice where a.visibile='1' and a.target='0' and a.artservizio='0' and a.jit='NO'";
				if(!descrizione.Equals(""))
					sql+=" and descrizione like @descrizione";
				// The `sottoscorta` flag only limits results to articles that have a minimum stock
				// set; it does not require them to be below it.
				if(sottoscorta)
					sql += " and scorta_min>0 ";
				if(!codice.Equals(""))
					sql+=" and (a.codice like @codice or a.codicebarre like @codice)";
				if(!marca.Equals(""))
					sql+=" and a.marca=@marca";
				if(!gruppo.Equals(""))
					sql+=" and a.famiglia=@gruppo";
				if(!sottogruppo.Equals(""))
					sql+=" and a.categoria=@sottogruppo";
				// dispo "1" keeps items in stock, "2" keeps items with less than one unit, and any
				// other value applies no stock filter.
				if(dispo.Equals("1"))
				{
					sql+=" and m.disponibilita>0";

				}
				else if(dispo.Equals("2"))
				{
					sql+=" and m.disponibilita<1";
				}
				
				sql+=" order by a.codice";

				MySqlDataAdapter da=new MySqlDataAdapter(sql,connessione);
				// Wildcards give "contains" matching, so "abc" becomes "%abc%". The same `@codice`
				// value is tested against both the article code and the barcode.
				if(!descrizione.Equals(""))
					da.SelectCommand.Parameters.AddWithValue("@descrizione","%"+descrizione+"%");
				if(!codice.Equals(""))
					da.SelectCommand.Parameters.AddWithValue("@codice","%"+codice+"%");
				if(!marca.Equals(""))
					da.SelectCommand.Parameters.AddWithValue("@marca",marca);
				if(!gruppo.Equals(""))
					da.SelectCommand.Parameters.AddWithValue("@gruppo",gruppo);
				if(!sottogruppo.Equals(""))
					da.SelectCommand.Parameters.AddWithValue("@sottogruppo",sottogruppo);
				// An invariant locale on the table makes later `Select` and sort comparisons
				// independent of the machine's culture.
				mag.Locale = System.Globalization.CultureInfo.InvariantCulture;
				da.Fill(mag);
				da.Dispose();
			}
			catch(Exception er)
			{
				// The message is written to standard error and the exception rethrown; the
				// `finally` block still closes the connection.
				Console.Error.WriteLine(er.Message);
				throw er;
			}
			finally
			{
				connessione.Close();
			}

			return mag;
		}



		public void ripristina_magazzino(DataRow movimento, string codice,decimal qta,decimal prezzo,MySqlTransaction transazione,MySqlTransaction transazione_principale,ref ArrayList elenco_Script)
		{
			// Reverses the effect of `aggiorna_magazzino` for the same movement type, by negating
			// the quantity before the same signs are applied. Unlike that method it has no
			// order-release branch, so `arrivo` and `valarrivo` always follow the movement signs.
			try
			{
				//apro connessione x prendere i movimenti del'articolo nel magazzino della rivendita indicata
				MySqlConnection connessione=null;
				connessione=transazione.Connection;  
				MySqlCommand comm=connessione.CreateCommand();
				string sqlupdate="update magazzino set ultimo_aggiornamento=now() ";
				// With carico "+" and qta 3 the text becomes `totcaricati++-3`, removing the 3
				// units earlier added. Price 5 then gives valore -15, so
				// `valcarico=valcarico+-15`.
				qta=qta*-1;
				decimal valore=prezzo*qta;
				valore=Math.Round(valore,2);
				if(!movimento["carico"].Equals("="))
					sqlupdate+=" ,totcaricati=totcaricati+" + movimento["carico"] + qta.ToString().Replace(",",".");

				if(!movimento["scarico"].Equals("="))
					sqlupdate+=" ,totscaricati=totscaricati+" + movimento["scarico"] + qta.ToString().Replace(",",".");
			
				if(!movimento["impegno_cliente"].Equals("="))
					sqlupdate+=" ,impegno_cliente=impegno_cliente+" + movimento["impegno_cliente"] + qta.ToString().Replace(",",".");
			
				if(!movimento["esistenza"].Equals("="))
					sqlupdate+=" ,esistenza=esistenza+" + movimento["esistenza"] + qta.ToString().Replace(",",".");

			
				if(!movimento["dispo"].Equals("="))
					sqlupdate+=" ,disponibilita=disponibilita+" + movimento["dispo"]+qta.ToString().Replace(",",".");

				if(!movimento["arrivo"].Equals("="))
					sqlupdate+=" ,arrivo=arrivo+" + movimento["arrivo"]+qta.ToString().Replace(",",".");
			
				if(!movimento["valcarico"].Equals("="))
					sqlupdate+=" ,valcarico=valcarico" + movimento["valcarico"] + valore.ToString().Replace(",",".");

			
				if(!movimento["valscarico"].Equals("="))
					sqlupdate+=" ,valscarico=valscarico"+movimento["valscarico"]+valore.ToString().Replace(",",".");

				if(!movimento["valimpegno_cliente"].Equals("="))
					sqlupdate+=" ,valimpegno_cliente=valimpegno_cliente"+movimento["valimpegno_cliente"]+valore.ToString().Replace(",",".");

				if(!movimento["valarrivo"].Equals("="))
					sqlupdate+=" ,valarrivo=valarrivo"+movimento["valarrivo"]+valore.ToString().Replace(",",".");
		

				// The article code is quoted with apostrophes doubled; a code with no `magazzino`
				// row updates nothing.
				sqlupdate+=" where codice='"+codice.Replace("'","''")+"'";
				comm.CommandText=sqlupdate;
				comm.ExecuteNonQuery();

				DB_Utility utility = new DB_Utility(ip_server,elenco_negozi_tutti);
				// Same rule as in `aggiorna_magazzino`: the statement is queued in the script list
				// when one is given, or written immediately otherwise.
				if(elenco_Script!=null)
					elenco_Script.Add(new script_sql(sqlupdate,obj_magazzino.ip_remoto));
				else
					utility.scriviInSql(sqlupdate,transazione_principale,obj_magazzino.ip_remoto);

                //aggiorno campo valesistenza
                sqlupdate="update magazzino set valesistenza=disponibilita*(select articolo.costoultimo from articolo where codice='"+codice.Replace("'","''")+"') where codice='"+codice.Replace("'","''")+"'";

                // Stock value is recomputed after the quantity change, as `disponibilita` × the
                // article's last cost.
                comm.CommandText=sqlupdate;

                comm.ExecuteNonQuery();

				if(elenco_Script!=null)
					elenco_Script.Add(new script_sql(sqlupdate,obj_magazzino.ip_remoto));
				else
					utility.scriviInSql(sqlupdate,transazione_principale,obj_magazzino.ip_remoto);

            }
            catch (Exception e)
            {
                // Errors go back to the caller, whose transactions are neither committed nor
                // rolled back here.
                throw e;
            }
		}



		/// <summary>
		/// Rebuilds one article's counters from its movement history. It finds the baseline from
		/// the latest inventory or reset, sums loads, unloads and customer commitments after it,
		/// and passes the totals to `aggiorna_contatori_magazzino`. A shop connection is opened
		/// only when none is given, and only that self-opened one is closed.
		/// </summary>
		public void ricalcolo_magazzino_articolo(string codice_articolo,daticentri obj_mag,MySqlConnection connessione_shop)
		{
			bool close=false;
			//apro connessione x prendere i movimenti del'articolo nel magazzino della rivendita indicata
			if(connessione_shop==null)
			{
				Connessione xx=new Connessione();
				connessione_shop=xx.connect_shop(obj_mag.ip,obj_mag.nomedb);
				close=true;
			}

			articolo art = new articolo(ip_server,elenco_negozi,elenco_negozi_tutti);
			int ordinati=0;
			// The quantity on order is passed through unchanged to the counter update at the end.
			ordinati= art.dammi_inordine(codice_articolo,obj_mag,connessione_shop);

			//1° BLOCCO  LEGGO L'ULTIMO INVENTARIO
			string ultimo_inventario = "";
			string ultimo_azzeramento = "";
			int qtainventario=0;
			decimal valoreinventario=0;
			// These two queries use no date limit; the first row of each is taken as the reference
			// inventory or reset.
			DataTable dt_ultimo_inventario=art.dammi_elenco_movimenti_art_(codice_articolo, "INVENTARIO", obj_mag,"", connessione_shop, "");
			DataTable dt_ultimo_azzeramento=art.dammi_elenco_movimenti_art_(codice_articolo, "AZZERAMENTO", obj_mag,"", connessione_shop, "");
			DateTime  datatransazione1=Convert.ToDateTime("01/01/2000");
			DateTime  datatransazione2=Convert.ToDateTime("01/01/2000");

			if(dt_ultimo_inventario.Rows.Count>0)
			{
				datatransazione1=Convert.ToDateTime(dt_ultimo_inventario.Rows[0]["data_movimento"]);
				ultimo_inventario=datatransazione1.ToString("yyyyMMddHHmmss");
			}
			if(dt_ultimo_azzeramento.Rows.Count>0)
			{
				datatransazione2=Convert.ToDateTime(dt_ultimo_azzeramento.Rows[0]["data_movimento"]);
				ultimo_azzeramento=datatransazione2.ToString("yyyyMMddHHmmss");
			}	
			// Same baseline rule as `crea_inventario_al`: a newer reset, or a reset with no
			// inventory, restarts from zero at the reset date.
			if(dt_ultimo_inventario.Rows.Count>0 &&  dt_ultimo_azzeramento.Rows.Count>0 && datatransazione2>datatransazione1   )
			{ 
				// se la data di azzeramento è più recente della data di inventario riparto da azzeramento
				ultimo_inventario=ultimo_azzeramento;
				qtainventario=0;
				valoreinventario=0;
			}
			else
			{
				if(dt_ultimo_inventario.Rows.Count==0 && dt_ultimo_azzeramento.Rows.Count>0 )
				{
					ultimo_inventario=ultimo_azzeramento;
					qtainventario=0;
					valoreinventario=0;
				}
			}
			
			// Inventory rows are fetched again from the chosen baseline date. Quantity and value
			// come from the first row returned, and stay 0 when nothing comes back.
			dt_ultimo_inventario=art.dammi_elenco_movimenti_art_(codice_articolo, "INVENTARIO", obj_mag,ultimo_inventario, connessione_shop, "");
			if(dt_ultimo_inventario.Rows.Count>0)
			{
				qtainventario= Convert.ToInt32(dt_ultimo_inventario.Rows[0]["qta"]);
				valoreinventario=Convert.ToDecimal(dt_ultimo_inventario.Rows[0]["valore"]);
			}


			//2° BLOCCO
			DataTable dt_caricati=art.dammi_elenco_movimenti_art_(codice_articolo, "CARICATI", obj_mag,ultimo_inventario, connessione_shop, "");
			// Loads, unloads and commitments are all counted from the same baseline date, with no
			// end date.
			DataTable dt_scaricati=art.dammi_elenco_movimenti_art_(codice_articolo, "SCARICATI", obj_mag,ultimo_inventario, connessione_shop, "");
			DataTable dt_impegnati=art.dammi_elenco_movimenti_art_(codice_articolo, "IMPEGNATI", obj_mag,ultimo_inventario, connessione_shop, "");



			int carico = 0;
			int scarico = 0;
			int impegno_cliente = 0;
			decimal valore_carichi=0;
			decimal valore_scarichi=0;
			decimal valore_impnegni=0;
			// `ifnull` gives 0 for a NULL cost, and with no `articolo` row `ExecuteScalar` returns
			// null, which `Convert.ToDecimal` also turns into 0.
			MySqlCommand cmd_costo=new MySqlCommand("select ifnull(costoultimo,0) from articolo where codice=@codice",connessione_shop);
			cmd_costo.Parameters.AddWithValue("@codice",codice_articolo);
			decimal prezzo_ultimo=Convert.ToDecimal(cmd_costo.ExecuteScalar());

			// Row values are summed as stored, not multiplied by quantity; a row that fails
			// conversion is skipped without error.
			foreach(DataRow carica in dt_caricati.Rows)
			{
				try
				{
					int qta=Convert.ToInt32(carica["qta"]);
					decimal valore=Convert.ToDecimal(carica["valore"]);
					carico+=qta;
					valore_carichi=valore_carichi+valore;

				}
				catch(Exception ex){}
			}


			foreach(DataRow scarica in dt_scaricati.Rows)
			{
				try
				{
					int qta=Convert.ToInt32(scarica["qta"]);
					decimal valore=Convert.ToDecimal(scarica["valore"]);
					scarico+=qta;
					valore_scarichi=valore_scarichi+valore;
				}
				catch(Exception ex){}
			}

			foreach(DataRow impegna in dt_impegnati.Rows)
			{
				try
				{
					int qta=Convert.ToInt32(impegna["qta"]);
					decimal valore=Convert.ToDecimal(impegna["valore"]);
					impegno_cliente+=qta;
					valore_impnegni=valore_impnegni+valore;
				}
				catch(Exception ex){}
			}



			//3° AGGIORNO IL MAGAZZINO
			int totinventario=0;
			// Commitments are subtracted as well: baseline 10, loads 5, unloads 3 and commitments
			// 2 give 10.
			totinventario=qtainventario+carico-scarico-impegno_cliente;

			int arrivo=0;
			int impegno_fornitore=0;
			decimal valore_esistenza=0;
			decimal valarrivo = 0;
			// The stock value uses the article's last cost, so 10 units at 2.00 give 20.00.
			valore_esistenza=totinventario*prezzo_ultimo;
			art.aggiorna_contatori_magazzino(codice_articolo,ordinati,carico,scarico,totinventario,valore_carichi,valore_scarichi,valore_esistenza,obj_mag,impegno_cliente,valore_impnegni,true);



			// Closes the connection only if this method opened it; a caller's connection stays
			// open.
			if(close)
				connessione_shop.Close();

		}

        /// <summary>
        /// Overwrites one counter with an absolute value instead of incrementing it. "ORDINATI"
        /// sets only `Arrivo`. Every other type also sets `disponibilita` to `qta_dispo`, even when
        /// the type matches none of the four names. Example: "CARICATI", 7 and 4 give
        /// `,totcaricati=7 ,disponibilita=4`.
        /// </summary>
        public void modifica_art_magazzino(string tipo_movimento, string codice, decimal qta, decimal qta_dispo, decimal totvalore)
        {
            MySqlConnection connessione = null;

            try
            {
                Connessione xx = new Connessione();
                // Connects to the warehouse's database by name on the central server address.
                connessione = xx.connect_shop(ip_server, obj_magazzino.nomedb);

                string sqlupdate = "update magazzino set ultimo_aggiornamento=now() ";
                totvalore = Math.Round(totvalore, 2);
                if (tipo_movimento.Equals("ORDINATI"))
                {
                    sqlupdate += " ,Arrivo=" + qta.ToString().Replace(",", ".");
                }
                else
                {
                    if (tipo_movimento.Equals("CARICATI")) sqlupdate += " ,totcaricati=" + qta.ToString().Replace(",", ".");
                    if (tipo_movimento.Equals("SCARICATI")) sqlupdate += " ,totscaricati=" + qta.ToString().Replace(",", ".");
                    if (tipo_movimento.Equals("INVENTARIO")) sqlupdate += " ,inventario=" + qta.ToString().Replace(",", ".");
                    if (tipo_movimento.Equals("IMPEGNATI")) sqlupdate += " ,impegno_cliente=" + qta.ToString().Replace(",", ".");
                    sqlupdate += " ,disponibilita=" + qta_dispo.ToString().Replace(",", ".");
                }
                sqlupdate += " where codice='" + codice.Replace("'", "''") + "'";
                MySqlCommand comm=new MySqlCommand(sqlupdate,connessione);
                comm.ExecuteNonQuery();

                DB_Utility utility = new DB_Utility(ip_server,elenco_negozi_tutti);
                // After the local update, the same SQL is passed on with the warehouse code as its
                // target.
                utility.scriviInSql(sqlupdate,obj_magazzino.codice.ToString());
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                connessione.Close();
            }
		}





		/// <summary>
		/// Inserts an empty stock row for `codice` on the central database and returns the number
		/// of affected rows. Only when a row was inserted is the same INSERT also sent through
		/// `scriviSqlInLocale`. A duplicate or any other error is written to standard error and
		/// returns 0 with nothing replicated.
		/// </summary>
		public int inserNuovoArticoloMagazzino(string codice)
		{
			MySqlConnection connessione=null;
			string sql="";
			bool sincronizza=false;
			int righeaggiornate=0;
			try
			{
				DataTable tabella_negozi=elenco_negozi_tutti;
				Connessione xx=new Connessione();
				connessione=xx.connect_master(ip_server);    

				sql = "insert into magazzino(codice) values ('" + codice.Replace("'", "''") + "')";
				MySqlCommand comm=new MySqlCommand(sql,connessione);
				righeaggiornate=comm.ExecuteNonQuery();
				if(righeaggiornate!=0)
				{
					sincronizza=true;
				}
				comm.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                connessione.Close();
            }
            // The statement is rebuilt after the connection is closed, because replication runs
            // outside the try block.
            if(sincronizza)
			{
				sql="insert into magazzino(codice) values ('"+codice.Replace("'","''")+"')";
				DB_Utility utilitysql=new DB_Utility(ip_server,elenco_negozi_tutti);
				utilitysql.scriviSqlInLocale(sql);
			}
			return righeaggiornate;
		}

		/// <summary>
		/// Adds `qta` to `Arrivo` centrally and, only if a row changed, replicates the same
		/// statement for `idcentro`. It returns whether a row changed.
		/// </summary>
		public bool incrementaArt_InArrivo(string codice,string qta,string idcentro)
		{
			MySqlConnection connessione=null;
			string sql="";
			int righeaggiornate=0;
			bool sincronizza=false;
			try
			{
				Connessione xx=new Connessione();
				connessione=xx.connect_master(ip_server);    

				// `numero_sql` normalises the number first; text such as "abc" throws here, is
				// logged by the catch, and the method returns false with nothing updated.
				qta=numero_sql(qta);
				sql="update magazzino set Arrivo= Arrivo + "+qta+" where codice='"+codice.Replace("'","''")+"'";
				MySqlCommand comm=new MySqlCommand(sql,connessione);
				righeaggiornate=comm.ExecuteNonQuery();
				if(righeaggiornate>0)
				{
					sincronizza=true;
				}
				comm.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                connessione.Close();
            }
            if (sincronizza)
            {
                sql = "update magazzino set Arrivo= Arrivo + " + qta + " where codice='" + codice.Replace("'", "''") + "'";
                // Reuses the normalised `qta`, so the replicated SQL matches the one run locally.
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql, idcentro);
            }
            return sincronizza;
		}

		/// <summary>
		/// Same pattern as `incrementaArt_InArrivo`, but on `Disponibilita`, and it returns the
		/// affected row count. A negative amount such as "-2" yields `Disponibilita +-2`, which
		/// lowers stock.
		/// </summary>
		public int updateDispo_articoloJit(string idCentro, string codart, string qta)
		{
			MySqlConnection connessione=null;
			string sql="";
			bool sincronizza=false;
			int righeaggiornate=0;
			try
			{
				Connessione xx=new Connessione();
				connessione=xx.connect_master(ip_server);    

				qta=numero_sql(qta);
				// Only the normalised number is concatenated; the code is quoted with apostrophes
				// doubled.
				sql="update magazzino set Disponibilita=Disponibilita +"+qta+" where codice='"+codart.Replace("'","''")+"'";
				MySqlCommand comm=new MySqlCommand(sql,connessione);
				righeaggiornate =comm.ExecuteNonQuery();
				if(righeaggiornate!=0)
				{
					sincronizza=true;
				}
				comm.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                connessione.Close();
            }
            if (sincronizza)
            {
                sql = "update magazzino set Disponibilita=Disponibilita +" + qta + " where codice='" + codart.Replace("'", "''") + "'";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql, idCentro);
            }
            return righeaggiornate;
		}

		/// <summary>
		/// Stores an invoice date as quoted text on `articolo`, then replicates it for `idCentro`
		/// only when a row changed. The date format is whatever the caller passes, with apostrophes
		/// doubled.
		/// </summary>
		public int updateDataUltimaFattura_articoloJit(string idCentro, string codart, string datafatt)
		{
			MySqlConnection connessione=null;
			string sql="";
			bool sincronizza=false;
			int righeaggiornate=0;
			try
			{
				Connessione xx=new Connessione();
				connessione=xx.connect_master(ip_server);    
				sql="update articolo set data_ultima_fattura='"+datafatt.Replace("'","''")+"' where codice='"+codart.Replace("'","''")+"'";
				MySqlCommand comm=new MySqlCommand(sql,connessione);
				righeaggiornate =comm.ExecuteNonQuery();
				if(righeaggiornate!=0)
				{
					sincronizza=true;
				}
				comm.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                connessione.Close();
            }
            if (sincronizza)
            {
                sql = "update articolo set data_ultima_fattura='" + datafatt.Replace("'", "''") + "' where codice='" + codart.Replace("'", "''") + "'";
                new DB_Utility(ip_server, elenco_negozi_tutti).scriviSqlInLocale(sql, idCentro);
            }
            return righeaggiornate;
		}

		/// <summary>
		/// Checks whether the public field `codice` has a `magazzino` row, using a parameterised
		/// query. On success it sets `esiste` and returns true. Errors are rethrown, and the
		/// connection is closed in `finally` either way.
		/// </summary>
		public bool codArt_esistente_magazzino()
		{
			MySqlConnection conn=null;
			string sql="";
			bool esistecodice=false;
			try
			{
				Connessione xx=new Connessione();
				conn=xx.connect_master(ip_server);
				sql="select * from magazzino where Codice=@codice";
				MySqlCommand comm=new MySqlCommand(sql,conn);
				comm.Parameters.AddWithValue("@codice",codice);
				MySqlDataReader dr=comm.ExecuteReader();
				// `HasRows` is enough here; no row is read.
				if(dr.HasRows)
				{
					esiste=true;
					esistecodice=true;
				}
			}
			catch(Exception er)
			{
				throw er;
			}
			finally
			{
				conn.Close();
			}
			
			return esistecodice;
		}

		/// <summary>
		/// For a reset date, recomputes the stock of managed articles at that date and adds missing
		/// lines to that day's reset document. Articles with nonzero stock and no line in an
		/// existing reset detail get a new line. The inventory run and the inserted lines use this
		/// instance's warehouse record, while the detail query uses the `objmagazzino` argument.
		/// </summary>
		public void sistema_azzeramento_magazzino(string data,daticentri objmagazzino)
		{
			try
			{
				// creo una tabella che contiene solo gli articoli utilizzabili
				DataTable dt = new DataTable();
				DataTable dtaz = new DataTable();

				MySqlConnection mysqlconn = new Connessione().connect_master(ip_server);

				// Candidate codes are the distinct non-target codes in the movement table, each
				// starting marked to keep.
				string sqlquery = "select codice,1 as mantenere,descrizione from vendite_elaborazione_dettagli where  target=0 group by codice";
				MySqlDataAdapter da1 = new MySqlDataAdapter(sqlquery, mysqlconn);
				da1.Fill(dtaz);
				// The managed-article filter: stock checked, non-target, non-JIT and non-service.
				// Codes missing from this list are marked 0 below.
				sqlquery = "select * from articolo where check_dispo = 1 and target = 0 and jit = 'NO' and artservizio = 0";
				da1 = new MySqlDataAdapter(sqlquery, mysqlconn);
				da1.Fill(dt);

				foreach (DataRow dr in dtaz.Rows)
				{
					string cod = dr["codice"].ToString();
					DataRow[] rows = dt.Select("codice='" + cod + "'");
					if (rows.Length == 0)
						dr["mantenere"] = "0";
				}

				// `CopyToDataTable` throws when no row is kept; that reaches the outer catch and
				// is rethrown.
				DataTable dtlogmateriali= dtaz.Select("mantenere='1'").CopyToDataTable();

				int percentualeprogressbar=0;
				// A throwaway label satisfies the `ref` parameter of `crea_inventario_al`; the
				// progress values are not used.
				Label labbel1=new Label();
				DataTable dtinventario=crea_inventario_al(obj_magazzino,data,"AUTOMATICO",dtlogmateriali,ref percentualeprogressbar,ref labbel1);

				// Adding a column with a default fills every existing row with "1", so each row
				// starts as kept.
				DataColumn col_mantenere = new DataColumn("mantenere", typeof(string));
				col_mantenere.DefaultValue = "1";
				dtinventario.Columns.Add(col_mantenere);

				// Only articles with stock different from zero can need a reset line.
				DataRow[] rt1 = dtinventario.Select("dispo<>0");
				if (rt1.Length != 0)
					dtinventario = rt1.CopyToDataTable();
				else
					dtinventario = new DataTable();


				if (dtinventario.Rows.Count > 0)
				{
					//nel caso la riga di inventario di azzeramento non abbia l'ultimo movimento
					//cerco nei dettagli la riga che ha l'ultimo movimento
					sqlquery = "select d.codiceordine,d.idcentro,d.codice,d.qta,id_riga from carscar as c join " + objmagazzino.nomedb + ".dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro";
					// The date is converted with the current culture and compared as a `yyyyMMdd`
					// number. The rows are ordered by `id_riga`, so after the loop `riga`, `id`
					// and `idcentro` hold the values of the highest existing line.
					sqlquery += " where c.documento='AZZ' and datadoc=" + Convert.ToDateTime(data).ToString("yyyyMMdd") + " order by id_riga asc";
					DataTable dtdettcarscar = new DataTable();
					da1 = new MySqlDataAdapter(sqlquery, mysqlconn);
					da1.Fill(dtdettcarscar);

					

					int riga = 0;
					string id = "";
					string idcentro = "";
					// The new untyped column starts as DBNull, which `ToString` turns into "",
					// meaning no existing line.
					dtinventario.Columns.Add("id_riga");


					foreach (DataRow dr in dtdettcarscar.Rows)
					{
						string cod = dr["codice"].ToString();
						int qta = Convert.ToInt32(dr["qta"]);
						id =  dr["codiceordine"].ToString();
						idcentro = dr["idcentro"].ToString();
						
						riga =Convert.ToInt32(dr["id_riga"]);
						DataRow[] rows = dtinventario.Select("codice='" + cod + "'");
						if (rows.Length != 0)
						{
							int dispo = Convert.ToInt32(rows[0]["dispo"]);
							// Matching quantity (5 and 5) drops the article. A different quantity
							// (5 and 3) records the line number, which keeps the row out of the
							// inserts below because only rows with an empty `id_riga` are
							// inserted.
							if(dispo==qta)
								rows[0]["mantenere"] = "0";
							else if(dispo!=qta)
								rows[0]["id_riga"] = riga;
						}
					}

					// Of the rows still marked to keep, only those with no existing reset line
					// become inserts.
					DataRow[] rt = dtinventario.Select("mantenere='1'");

					MySqlConnection connessione_shop = new Connessione().connect_shop(objmagazzino.ip, objmagazzino.nomedb);

					DB_Utility utility = new DB_Utility(ip_server,elenco_negozi_tutti);


					foreach (DataRow dr in rt)
					{

						string id_rig=dr["id_riga"].ToString();
						int dispo = Convert.ToInt32(dr["dispo"]);
						string cod = dr["codice"].ToString();
						string costoultimo = dr["costo_ultimo"].ToString();
						if (id_rig.Equals(""))
						{
							// New lines are numbered after the last existing one; if the highest
							// existing line is 12, new lines get 13, 14 and so on. They are
							// attached to the same document id and centre as that line.
							riga++;
							// The cost text has any comma turned into a dot, and the note marks
							// the line as added by the recalculation.
							string sql = "insert into dettagli_carscar(codice,qta,codiceordine,idcentro,id_riga,costo_ultimo,note) values('" + cod.Replace("'", "''") + "','" + dispo.ToString() + "'," + id + "," + idcentro + "," + riga.ToString() + ","+costoultimo.Replace(",",".")+",'RICALCOLO(I)')";
							utility.scriviSqlInLocale(sql, obj_magazzino);
						}

					}
					connessione_shop.Close();
				}
				mysqlconn.Close();

			}
			
			catch(Exception er)
			{
				throw er;
			}

		}


		/// <summary>
		/// Fills work tables that compare opening inventory, net journal movement and closing
		/// inventory per article. The journal rows are copied, then the INV quantities of the day
		/// before `dal` and of `al` are loaded, and all three are merged into `gm_finale` with
		/// missing values set to 0. Existing contents of the work tables are deleted first, so each
		/// call replaces the last comparison.
		/// </summary>
		public void salva_confronto_giornalemagazzino(DataTable dtgiornale, DateTime dal, DateTime al, daticentri obj_magazzino)
		{
            // The opening snapshot is the day before the period, so movements on `dal` itself fall
            // into the journal sum.
            string data1 = dal.AddDays(-1).ToString("yyyyMMdd");
			string data2 = al.ToString("yyyyMMdd");

			MySqlConnection mysqlconn = new Connessione().connect_master(ip_server);
			MySqlCommand mysqlcmd = mysqlconn.CreateCommand();
			string q = "delete from gm_giornalemagazzino";
			mysqlcmd.CommandText =q;
			mysqlcmd.ExecuteNonQuery();

            foreach (DataRow row in dtgiornale.Rows)
            {
                string cod = row["codice"].ToString();
                string qta_car = row["qta_carichi"].ToString();
                string qta_scar = row["qta_scarichi"].ToString();
                // Blank quantity cells become "0" so the INSERT text stays valid.
                if (qta_car.Equals(""))
                    qta_car = "0";
                if (qta_scar.Equals(""))
                    qta_scar = "0";
                mysqlcmd.CommandText = "insert into gm_giornalemagazzino(codice,qta_carichi,qta_scarichi) values('" + cod.Replace("'", "''") + "'," + qta_car + "," + qta_scar + ")";
                mysqlcmd.ExecuteNonQuery();


            }

            // Three DELETE statements are sent in a single command.
            q = "delete from gm_inventario2022;delete from gm_inventario2023;delete from gm_finale";
            mysqlcmd.CommandText = q;
            mysqlcmd.ExecuteNonQuery();

            // The date values are `yyyyMMdd` numbers; the warehouse name comes from the record
            // passed in.
            string sqlQuery = "insert into gm_inventario2022(codice,qta) select codice,qta from vendite_elaborazione_dettagli where documento='INV' and datadoc=" + data1;
            sqlQuery += " and magazzino='" + obj_magazzino.magazzino + "'";
            mysqlcmd.CommandText = sqlQuery;
            mysqlcmd.ExecuteNonQuery();
            sqlQuery = "insert into gm_inventario2023(codice,qta) select codice,qta from vendite_elaborazione_dettagli where documento='INV' and datadoc=" + data2;
            sqlQuery += " and magazzino='" + obj_magazzino.magazzino + "'";
            mysqlcmd.CommandText = sqlQuery;
            mysqlcmd.ExecuteNonQuery();
			
			string sqlQuery2 ="";

            // Order matters: opening codes go in first with their quantity, then journal codes not
            // in the opening snapshot, then closing codes not yet present.
            sqlQuery2 = "insert into gm_finale(codice, i2022) select codice, gm_inventario2022.qta from gm_inventario2022;";
            mysqlcmd.CommandText = sqlQuery2;
            mysqlcmd.ExecuteNonQuery();

            // Codes added here start with no opening quantity; the NULL updates below set it to 0.
            sqlQuery2 = "insert into gm_finale(codice) select distinct codice from gm_giornalemagazzino where codice not in (select codice from gm_inventario2022);";
            mysqlcmd.CommandText = sqlQuery2;
            mysqlcmd.ExecuteNonQuery();

			// After this insert, every code that appears in any of the three sources has a row.
			sqlQuery2 = "insert into gm_finale(codice) select distinct codice from gm_inventario2023 where codice not in (select codice from gm_finale);";
			mysqlcmd.CommandText = sqlQuery2;
			mysqlcmd.ExecuteNonQuery();

			sqlQuery2 = "update gm_finale as g join gm_inventario2023 as i on g.codice = i.codice set g.i2023 = i.qta;";
			mysqlcmd.CommandText = sqlQuery2;
			mysqlcmd.ExecuteNonQuery();

			// Net journal movement is the sum of loads minus unloads per code; loads 5 and unloads
			// 3 give 2.
			sqlQuery2 = "update gm_finale as g join(select codice, sum(ifnull(qta_carichi, 0) - ifnull(qta_scarichi, 0)) as qta from gm_giornalemagazzino GROUP BY codice) as i on g.codice = i.codice set g.giornale = i.qta;";
			mysqlcmd.CommandText = sqlQuery2;
			mysqlcmd.ExecuteNonQuery();

			// NULLs become 0 so that the opening, journal and closing columns can be compared as
			// numbers.
			sqlQuery2 = "update gm_finale set i2022 = 0 where i2022 is null;";
			mysqlcmd.CommandText = sqlQuery2;
			mysqlcmd.ExecuteNonQuery();

			sqlQuery2 = "update gm_finale set giornale = 0 where giornale is null";
			mysqlcmd.CommandText = sqlQuery2;
			mysqlcmd.ExecuteNonQuery();

			sqlQuery2 = "update gm_finale set i2023 = 0 where i2023 is null;";
			mysqlcmd.CommandText = sqlQuery2;
			mysqlcmd.ExecuteNonQuery();

			// Drops articles outside the managed set: not stock checked, target, JIT or service.
			sqlQuery2 = "delete from gm_finale where codice in (select codice from articolo where check_dispo = 0 or target = 1 or jit = 'SI' or artservizio = 1)";
			mysqlcmd.CommandText = sqlQuery2;
			mysqlcmd.ExecuteNonQuery();
			mysqlconn.Close();
			
		}


		/// <summary>
		/// Returns the stock journal of one warehouse between `da` and `a`, in chronological order
		/// and numbered from 1. It keeps only movements of managed articles and skips INV/AZZ
		/// documents listed as system-generated. It then nets each INV line against the matching
		/// reset line and adds the leftover reset lines as inventory adjustments.
		/// </summary>
		public DataTable dammi_giornale_magazzino(string da,string a,daticentri obj_centro)
		{
			DataTable art= new DataTable();
			MySqlConnection connessione_shop=null;
			try
			{
				// Both bounds must be digits only, because they are concatenated straight into the
				// SQL below.
				da = solo_cifre(da);
				a = solo_cifre(a);
				DataTable dtcarscarsistema= new DataTable();
				Connessione xx=new Connessione();
				connessione_shop=xx.connect_master(ip_server);    

				// INV or AZZ documents with `idCarscar_doc` set form the system list used to
				// filter both movements and reset lines.
				string sqlselect="select idCarscar_doc as id,idcentroCarscar_doc as idcentro from carscar where (documento='INV' or documento='AZZ')  " ;
				sqlselect+="  and idCarscar_doc is not null ";


				MySqlDataAdapter a1=new MySqlDataAdapter(sqlselect,connessione_shop);
				a1.Fill(dtcarscarsistema);

				//prendo l' elenco dei documenti presenti nella finestra temporale richiesta  sia in entrata che in uscita
				sqlselect="select 0 as numriga,art.*,0 as mantenere from (";
				// Incoming transfer rows are relabelled 'TRASFERIMENTO'. The linked warehouse is
				// the destination when the origin centre's code equals this centre's `codpas`,
				// otherwise the origin.
				sqlselect+="select  datamovimento_estesa,data_registrazione, codice, descrizione, documento,if (qta_carichi > 0 and tr = 1,'TRASFERIMENTO',descrizione_documento) as descrizione_documento,qta_carichi,qta_scarichi,id,idcentro,mag_da,mag_a,'"+ obj_centro.magazzino + "' as magazzino,d.numcodice as idcentro_da,d2.numcodice as idcentro_a,tr,if (tr and d.numcodice = "+ obj_centro.codpas + ",d2.numcodice,d.numcodice) as mag_collegato from";
				// The signed quantity is split into two text columns: -4 gives carichi '' and
				// scarichi '4', while 6 gives carichi '6' and scarichi ''.
				sqlselect+="(select \"\" +DATE_FORMAT(v.data_movimento, '%Y%m%d%H%i%s') AS datamovimento_estesa,v.data_movimento as data_registrazione, v.codice, v.descrizione, v.documento,cast(if (Qta < 0,'',qta) as char) as qta_carichi,cast(if(Qta<0,ABS(Qta),'') as char) as qta_scarichi,tr,t.descrizione as descrizione_documento,c.id,c.idcentro,c.mag_da,c.mag_A from vendite_elaborazione_dettagli as v join tipo_movimenti as t on v.documento = t.codice join carscar as c on v.id = c.id and v.idcentro = c.idcentro";
				
				// Appending 235959 to `a` makes the upper bound the last second of that day. Only
				// movement types that change availability, plus INV, are included.
				sqlselect+=" where v.data_movimento >= " + da+ " and v.data_movimento <= "+a+"235959  and v.magazzino = '" + obj_centro.magazzino + "' and (t.dispo<>'=' or t.codice='INV') order by v.datadoc,v.data_movimento asc) as tutto left join daticentri as d  on mag_da = d.nomecentro left join daticentri as d2 on mag_a = d2.nomecentro";
				sqlselect+=") as art ";

				MySqlDataAdapter a2=new MySqlDataAdapter(sqlselect,connessione_shop);

				a2.Fill(art);

				// The whole article table is loaded once so the filter below can look each code up
				// in memory.
				sqlselect= "select * from articolo  ";
				DataTable artic = new DataTable();
				MySqlDataAdapter a3 = new MySqlDataAdapter(sqlselect, connessione_shop);

				a3.Fill(artic);

				//tengo solo i movimenti non generati dal sistema e degli articoli gestiti a magazzino
				foreach (DataRow riga in art.Rows)
				{
					string id_doc = riga["id"].ToString();
					string idcentro_doc = riga["idcentro"].ToString();
					string documento = riga["documento"].ToString();
					bool da_valutare = false;
					// INV and AZZ rows are kept only when they are not in the system list; other
					// documents always go on to the article check.
					if (documento.Equals("AZZ") || documento.Equals("INV"))
					{
						DataRow[] rows_sistema = dtcarscarsistema.Select("id='" + id_doc + "' and idcentro='" + idcentro_doc + "'");
						if (rows_sistema.Length == 0)
							da_valutare = true;
					}
					else
						da_valutare = true;

					if (da_valutare)
					{
						string cod_art = riga["codice"].ToString();
						DataRow[] rows_articolo = artic.Select("codice='" + cod_art + "'");
						if (rows_articolo.Length != 0)
						{
							string check_dispo = rows_articolo[0]["check_dispo"].ToString();
							string target = rows_articolo[0]["target"].ToString();
							string art_jit = rows_articolo[0]["jit"].ToString();
							string artservizio = rows_articolo[0]["artservizio"].ToString();
							// Only managed articles stay; a code missing from `articolo` is
							// dropped.
							if (check_dispo.Equals("1") && target.Equals("0") && art_jit.Equals("NO") && artservizio.Equals("0"))
								riga["mantenere"] = 1;
						}
					}
				}

				// `CopyToDataTable` throws on an empty selection, so an empty result clears the
				// rows instead.
				if (art.Select("mantenere='1'").Length != 0)
					art = art.Select("mantenere='1'").CopyToDataTable();
				else
					art.Rows.Clear();

				//prendo le righe dei documenti di azzeramento del periodo
				DataTable dtazzeramenti = new DataTable();
				// Reset lines in the period, all starting marked to keep, with a text timestamp
				// that sorts together with the movement rows.
				sqlselect = "select \"\" +DATE_FORMAT(c.data_movimento, '%Y%m%d%H%i%s') AS datamovimento_estesa,d.codiceordine,d.idcentro,d.codice,d.qta,a.descrizione,datadoc as data_registrazione,1 as mantenere from carscar as c join " + obj_centro.nomedb + ".dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro ";
				sqlselect += "join articolo as a on d.codice=a.codice where documento='AZZ' and datadoc>=" + da + " and datadoc<=" + a;
				MySqlDataAdapter a4 = new MySqlDataAdapter(sqlselect, connessione_shop);
				a4.Fill(dtazzeramenti);

				// Removes reset lines that belong to system-generated documents.
				foreach (DataRow doc_sistema in dtcarscarsistema.Rows)
				{
					string id_sistema = doc_sistema["id"].ToString();
					string idcentro_sistema = doc_sistema["idcentro"].ToString();
					DataRow[] righe_sistema = dtazzeramenti.Select("codiceordine='" + id_sistema + "' and idcentro='" + idcentro_sistema + "'");
					foreach (DataRow riga_sistema in righe_sistema)
						riga_sistema["mantenere"] = "0";
				}

				if (dtazzeramenti.Select("mantenere='1'").Length != 0)
					dtazzeramenti = dtazzeramenti.Select("mantenere='1'").CopyToDataTable();
				else
					dtazzeramenti.Rows.Clear();
				
				// An INV document with id N is paired with the reset line whose document id is N-1
				// and whose code is the same.
				DataRow[] innext = art.Select("documento='INV'");
				foreach (DataRow dr in innext)
				{
					//prendo codice ed id  del INV
					string cod = dr["codice"].ToString();
					int id = Convert.ToInt32(dr["id"]);
					int qta = Convert.ToInt32(dr["qta_carichi"]);
					//prendo il documento di azzeramento e vedo se contiene che coincide con l'inventario
					DataRow[] rows = dtazzeramenti.Select("codiceordine=" + (id-1).ToString() + " and codice='"+cod+"'");
					if (rows.Length != 0)
					{
						// Marking the reset line -1 stops it from being added again as a separate
						// adjustment below.
						rows[0]["codiceordine"] = "-1";
						int qtaaz= Convert.ToInt32(rows[0]["qta"]);
						// INV 8 against reset 5 shows a load of 3; INV 5 against reset 8 shows an
						// unload of 3; equal quantities hide the row through `numriga` -1.
						int qtafin= qta-qtaaz;
						if (qtafin == 0)
							dr["numriga"] = "-1";  //se quantiità INv=quantità Azz non lo mostro
						else if(qtafin >0)
						{
							dr["qta_carichi"] = qtafin;
							dr["descrizione_documento"] = "RETTIFICHE INVENTARIO";
						}
						else
						{
							dr["qta_carichi"] = "";
							dr["qta_scarichi"] = Math.Abs(qtafin);
							dr["descrizione_documento"] = "RETTIFICHE INVENTARIO";
						}

					}
					else dr["descrizione_documento"] = "RETTIFICHE INVENTARIO";
				}


				connessione_shop.Close();

				//now creo il log con i documenti annui non gestiti
				DataTable log = new DataTable();
				// Reset lines with no matching INV stay positive and each becomes its own
				// adjustment row.
				if(dtazzeramenti.Select("codiceordine>0").Length != 0)
					log = dtazzeramenti.Select("codiceordine>0").CopyToDataTable();


				foreach (DataRow row in log.Rows)
				{
					DataRow nelemento=art.NewRow();
					nelemento["numriga"] = "0";
					nelemento["data_registrazione"] = row["data_registrazione"];
					nelemento["codice"] = row["codice"];
					nelemento["descrizione"] = row["descrizione"];
					//prendo la quantita
					int qq= Convert.ToInt32(row["qta"]);
					// A positive reset quantity is shown as an unload (4 gives scarichi 4), and a
					// negative one as a load of its absolute value (-2 gives carichi 2).
					if (qq > 0)
					{
						nelemento["qta_carichi"] = "";
						nelemento["qta_scarichi"] = row["qta"];
					}
					else
					{
						nelemento["qta_carichi"] = Math.Abs(qq);
						nelemento["qta_scarichi"] = "";
					}

					nelemento["descrizione_documento"] = "RETTIFICA INVENTARIO ";
					nelemento["documento"] = "AZZ";
					nelemento["magazzino"] = obj_centro.magazzino;
					nelemento["datamovimento_estesa"] = row["datamovimento_estesa"];
					art.Rows.Add(nelemento);

				}

				
				// Keeps rows with `numriga` 0, which drops the rows hidden with -1.
				if (art.Select("numriga='0'").Length != 0)
					art = art.Select("numriga='0'").CopyToDataTable();
				else
					art.Rows.Clear();

				//metto in ordine
				art.DefaultView.Sort = "datamovimento_estesa ASC";
				// `yyyyMMddHHmmss` text sorts in time order, so sorting the string gives a
				// chronological list, which is then numbered from 1.
				art = art.DefaultView.ToTable();
				int nu = 0;
				for (int j = 0; j < art.Rows.Count; j++)
				{
					nu = nu + 1;
					art.Rows[j]["numriga"] = nu;
				}
			}

			catch (Exception ex)
			{
				// The connection is closed and the exception rethrown with its original stack.
				string a11 = "";
				if (connessione_shop != null)
					connessione_shop.Close();
				throw;
			}
			return art;

		}





		/// <summary>
		/// Journal variant with no managed-article or system-document filter. Its SQL numbers rows
		/// with a user variable, and its upper bound `a` has no end-of-day suffix. Errors are
		/// swallowed, so on failure it returns whatever had been filled.
		/// </summary>
		public DataTable dammi_giornale_magazzino_old(string da, string a,daticentri obj_centro)
		{
			DataTable art = new DataTable();
			MySqlConnection connessione = null;


			try
			{
				
				Connessione xx = new Connessione();
				da = solo_cifre(da);
				a = solo_cifre(a);
				// Dates are checked to be digits only before the connection is opened.
				connessione = xx.connect_master(ip_server);
					
				//prendo l' elenco dei documenti presenti nella finestra temporale richiesta  sia in entrata che in uscita
				string	sqlselect = "SET @rank=0;select numriga, data_registrazione, codice, descrizione, documento,if (qta_carichi > 0 and tr = 1,'TRASFERIMENTO',descrizione_documento) as descrizione_documento,qta_carichi,qta_scarichi,id,idcentro,mag_da,mag_a,'"+ obj_centro.magazzino + "' as magazzino,d.numcodice as idcentro_da,d2.numcodice as idcentro_a,tr,if (tr and d.numcodice = "+ obj_centro.codpas + ",d2.numcodice,d.numcodice) as mag_collegato from";
				// `SET @rank=0` is sent in the same command as the SELECT, so the numbering starts
				// at 1 for each call.
				sqlselect += "(select @rank:= @rank + 1 AS numriga, v.datadoc as data_registrazione, v.codice, v.descrizione, v.documento,cast(if (Qta < 0,'',qta) as char) as qta_carichi,cast(if(Qta<0,ABS(Qta),'') as char) as qta_scarichi,tr,t.descrizione as descrizione_documento,c.id,c.idcentro,c.mag_da,c.mag_A from vendite_elaborazione_dettagli as v join tipo_movimenti as t on v.documento = t.codice join carscar as c on v.id = c.id and v.idcentro = c.idcentro";

				sqlselect += " where v.data_movimento >= " + da + " and v.data_movimento <= " + a + "  and v.magazzino = '" + obj_centro.magazzino + "'  order by v.datadoc,v.data_movimento asc) as tutto left join daticentri as d  on mag_da = d.nomecentro left join daticentri as d2 on mag_a = d2.nomecentro";

				MySqlDataAdapter da1 = new MySqlDataAdapter(sqlselect, connessione);

				da1.Fill(art);

				DataTable cs = new DataTable();
				sqlselect = "select \"\" +DATE_FORMAT(c.data_movimento, '%Y%m%d%H%i%s') AS datamovimento_estesa,d.codiceordine,d.idcentro,d.codice,d.qta,a.descrizione,datadoc as data_registrazione from carscar as c join "+obj_centro.nomedb+".dettagli_carscar as d on c.id=d.codiceordine and c.idcentro=d.idcentro ";
				sqlselect += "join articolo as a on d.codice=a.codice where documento='AZZ' and datadoc>=" + da + " and datadoc<=" + a;
				da1 = new MySqlDataAdapter(sqlselect, connessione);
				da1.Fill(cs);
				DataRow[] rows = art.Select("documento='INV'");


				foreach (DataRow row in rows)
				{
					string cod = row["codice"].ToString();
					int id = Convert.ToInt32(row["id"]);
					int qta = Convert.ToInt32(row["qta_carichi"]);

					// Same pairing as the current journal: INV id N against the reset line with
					// document id N-1 and the same code.
					DataRow[] rowsins = cs.Select("codiceordine=" + (id-1).ToString() + " and codice='" + cod + "'");
					if (rowsins.Length != 0)
					{
						rowsins[0]["codiceordine"] = "-1";
						int qtaaz = Convert.ToInt32(rowsins[0]["qta"]);
						int q = qta - qtaaz;
						if (q == 0)
							row["numriga"] = "-1";
						else if (q > 0)
						{
							row["qta_carichi"] = q;
							row["descrizione_documento"] = "RETTIFICHE INVENTARIO";
						}
						else
						{
							row["qta_carichi"] = "";
							// The difference is stored as computed, so INV 5 against reset 8
							// writes -3.
							row["qta_scarichi"] = q;
							row["descrizione_documento"] = "RETTIFICHE INVENTARIO";
						}

					}
					else row["descrizione_documento"] = "RETTIFICHE INVENTARIO";
				}
							
				connessione.Close();


				DataTable log = new DataTable();
				if (cs.Select("codiceordine>0").Length != 0)
					log = cs.Select("codiceordine>0").CopyToDataTable();
				

				// Each unmatched reset line is always added as an unload of its raw quantity.
				foreach (DataRow dr in log.Rows)
				{
					DataRow dr1 = art.NewRow();
					dr1["numriga"] = "0";
					dr1["data_registrazione"] = dr["data_registrazione"];
					dr1["codice"] = dr["codice"];
					dr1["descrizione"] = dr["descrizione"];
					dr1["qta_carichi"] = "";
					dr1["qta_scarichi"] = dr["qta"];
					dr1["descrizione_documento"] = "RETTIFICHE INVENTARIO";
					dr1["documento"] = "AZZ";
					dr1["magazzino"] = obj_centro.magazzino;
					dr1["datamovimento_estesa"]= dr["datamovimento_estesa"];
					art.Rows.Add(dr1);
				}

				// Rows hidden with -1 are dropped, and an empty selection clears the table instead
				// of calling `CopyToDataTable`.
				if (art.Select("numriga<>'-1'").Length != 0)
					art = art.Select("numriga<>'-1'").CopyToDataTable();
				else
					art.Rows.Clear();

				//metto in ordine
				art.DefaultView.Sort = "datamovimento_estesa ASC";
				art = art.DefaultView.ToTable();
				int nu = 0;
				for (int j = 0; j < art.Rows.Count; j++)
				{
					nu = nu + 1;
					art.Rows[j]["numriga"] = nu;
				}
			}
			catch (Exception dfds)
			{
				// The exception is discarded and the method returns the table as it stands.
				string a11 = "";
			}
			return art;

		}
	}
}
