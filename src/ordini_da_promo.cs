/*
 * Builds promotion data for stock ordering, reading from a master database and from each active
 * shop's database. caricaPromo lists the current promotions for selection, caricaDettPromo returns
 * the article codes of one promotion, and creDtMag queries each shop for those articles to build
 * one wide table with per-shop stock, incoming and pre-order figures plus running totals. The
 * constructor's server address and shop table are the only shared state, and creDtMag expects that
 * shop table to have "iplocal" and "nomedb" columns.
 */
using System;
using System.Data;
using System.Globalization;

namespace AlraLix {
	public class ordini_da_promo {
		private string ip_server = "";
		/// <summary>
		/// One row per shop, read by creDtMag. Each row's position j becomes the numeric suffix of
		/// that shop's columns.
		/// </summary>
		private DataTable elenco_negozi = null;

		public ordini_da_promo(string ip_ser,DataTable elenco_negozi_attivi){
			ip_server=ip_ser;
			elenco_negozi=elenco_negozi_attivi;
		}
		#region estraggo elenco promo attive
		/// <summary>
		/// Returns promotions with target 0 that are flagged visible or whose date range covers
		/// today, newest id first. A placeholder row with id 0 and title "---" is put in front. On
		/// any error the message goes to standard error and the table is returned as it stands,
		/// possibly empty.
		/// </summary>
		public DataTable caricaPromo(){
			MySql.Data.MySqlClient.MySqlConnection myConn=null;
			DataTable dt=new DataTable();
			string sql="";
			try{
				VodaPcConnection.Connessione myobjconn=new VodaPcConnection.Connessione();
                myConn = myobjconn.connect_master(ip_server);

				// Today is written as yyyyMMdd text, so the date columns are compared as strings
				// in that layout.
				sql="select id,titolo from premi where target=0 " +
					"and (visibile='SI' or (data_dal<='" + DateTime.Now.ToString("yyyyMMdd") + "' and data_al>='" + DateTime.Now.ToString("yyyyMMdd") + "')) order by id desc";
				MySql.Data.MySqlClient.MySqlDataAdapter mtAdapter=new MySql.Data.MySqlClient.MySqlDataAdapter(sql,myConn);
				dt.Locale = CultureInfo.InvariantCulture;
				mtAdapter.Fill(dt);
				mtAdapter.Dispose();

				DataRow dr=dt.NewRow();
				dr["id"]=0;
				dr["titolo"]="---";
				dt.Rows.InsertAt(dr,0);
			}catch (Exception e1) {
				Console.Error.WriteLine(e1.Message);
			}finally{
				if (myConn != null) { myConn.Close(); }
			}
			return dt;
		}
		#endregion
		#region estraggo articoli della promo
		/// <summary>
		/// Returns one row per article code linked to the promotion with id_premio_target '0',
		/// together with its description. The grouping on code removes duplicate links. An error is
		/// logged and yields an empty or partial table.
		/// </summary>
		public DataTable caricaDettPromo(string strIdPromo){
			MySql.Data.MySqlClient.MySqlConnection myConn=null;
			DataTable dt=new DataTable();
			string sql="";
			try{
				VodaPcConnection.Connessione myobjconn=new VodaPcConnection.Connessione();
                myConn = myobjconn.connect_master(ip_server);
				sql="select articoli_premi.codice,articolo.Descrizione " +
					"from articoli_premi " +
					"inner JOIN articolo on articoli_premi.codice=articolo.Codice where " +
					"articoli_premi.id_premio=@idPromo " +
					"and articoli_premi.id_premio_target='0' group by articoli_premi.codice";

				MySql.Data.MySqlClient.MySqlDataAdapter mtAdapter=new MySql.Data.MySqlClient.MySqlDataAdapter(sql,myConn);
				mtAdapter.SelectCommand.Parameters.AddWithValue("@idPromo",strIdPromo);
				dt.Locale = CultureInfo.InvariantCulture;
				mtAdapter.Fill(dt);
				mtAdapter.Dispose();

			}catch (Exception e1) {
				Console.Error.WriteLine(e1.Message);
			}finally{
				if (myConn != null) { myConn.Close(); }
			}
			return dt;
		}
		#endregion
		#region creazione datatable magazzino
		/// <summary>
		/// Rows follow the order of the promotion's articles: row i belongs to article i for every
		/// shop. Each shop j adds five columns ending in j; of these, this method fills only
		/// giacenza, inordine and preordine. The tot columns add up the values across shops.
		/// </summary>
		public DataTable creDtMag(string strIdPromo){
			DataTable dtmag=new DataTable();
			try{
				DataRow dr;
				DataTable dtprom=caricaDettPromo(strIdPromo);
				DataTable dtNeg=this.elenco_negozi;
				dtmag.Columns.Add("codArt");
				dtmag.Columns.Add("articolo");
				dtmag.Columns.Add("totGiac");
				dtmag.Columns.Add("totInOrd");
				dtmag.Columns.Add("totPreOrd");
            
				// Each shop has its own connection and try block, so a shop that fails is logged
				// and skipped and the next shop is still processed.
				for(int j=0;j<dtNeg.Rows.Count;j++){
					dtmag.Columns.Add("centro" + j.ToString());
					dtmag.Columns.Add("giacenza" + j.ToString());
					dtmag.Columns.Add("inordine" + j.ToString());
					dtmag.Columns.Add("preordine" + j.ToString());
					dtmag.Columns.Add("daordinare" + j.ToString());

					MySql.Data.MySqlClient.MySqlConnection myConn=null;
					string sql="";
					try{
						VodaPcConnection.Connessione myobjconn=new VodaPcConnection.Connessione();
                        myConn = myobjconn.connect_shop(dtNeg.Rows[j]["iplocal"].ToString(),dtNeg.Rows[j]["nomedb"].ToString());

						for(int i=0;i<dtprom.Rows.Count;i++){
							DataTable dtx=new DataTable();
							sql="select articolo.codice,articolo.descrizione,magazzino.disponibilita,magazzino.arrivo " +
								"from magazzino inner join articolo on articolo.codice=magazzino.codice where magazzino.codice=@codice";

							MySql.Data.MySqlClient.MySqlDataAdapter mtAdapter=new MySql.Data.MySqlClient.MySqlDataAdapter(sql,myConn);
							mtAdapter.SelectCommand.Parameters.AddWithValue("@codice",dtprom.Rows[i]["codice"].ToString());
							dtx.Locale = CultureInfo.InvariantCulture;
							mtAdapter.Fill(dtx);
							mtAdapter.Dispose();

							// Rows are created during the first pass that reaches index i, with
							// every existing column set to "". Columns added for later shops start
							// as null, which ToString turns into "".
							if(!(dtmag.Rows.Count>i)){
								dr=dtmag.NewRow();
                                for (int wt = 0; wt < dtmag.Columns.Count; wt++)
                                {
                                    dr[wt] = "";
                                }
								dtmag.Rows.Add(dr);
							}

							// If the article is missing from this shop's warehouse, row i keeps
							// its earlier values and this shop's columns stay blank.
							if(dtx.Rows.Count>0){
								dtmag.Rows[i]["codArt"] = dtx.Rows[0]["codice"].ToString();
								dtmag.Rows[i]["articolo"] = dtx.Rows[0]["descrizione"].ToString();
								dtmag.Rows[i]["giacenza" + j.ToString()] = dtx.Rows[0]["disponibilita"].ToString();
								dtmag.Rows[i]["inordine" + j.ToString()] = dtx.Rows[0]["arrivo"].ToString();
								dtmag.Rows[i]["preordine" + j.ToString()] = "0";
								long lngTot=0;
								try{
									DataTable dtCPreord=new DataTable();
									// Adds up the quantities on lines of orders that are neither
									// concluded nor cancelled. With no matches the sum is null,
									// the text is "", and lngTot stays 0.
									sql="select sum(qta) as qta from dettagli_ordine where idordine in(select id from ordine where concluso='NO' and annullato='NO') and codice=@codice";
									mtAdapter=new MySql.Data.MySqlClient.MySqlDataAdapter(sql,myConn);
									mtAdapter.SelectCommand.Parameters.AddWithValue("@codice",dtx.Rows[0]["codice"].ToString());
									dtCPreord.Locale = CultureInfo.InvariantCulture;
									mtAdapter.Fill(dtCPreord);
									mtAdapter.Dispose();

									if(dtCPreord.Rows.Count>0){
										try{
											if(!dtCPreord.Rows[0]["qta"].ToString().Equals("")){
												lngTot=long.Parse(dtCPreord.Rows[0]["qta"].ToString());
											}
										}catch(Exception){}
										dtmag.Rows[i]["preordine" + j.ToString()] = lngTot;
									}

								}catch(Exception){}
							
								long valmag=0;
								long valarr=0;
								long lngtot1=0;
								try{
									if(!dtx.Rows[0]["disponibilita"].ToString().Equals("")){
										valmag=long.Parse(dtx.Rows[0]["disponibilita"].ToString());
									}
								}catch(Exception){}
								try{
									if(!dtx.Rows[0]["arrivo"].ToString().Equals("")){
										valarr=long.Parse(dtx.Rows[0]["arrivo"].ToString());
									}
								}catch(Exception){}
								try{
									if(!dtmag.Rows[i]["totGiac"].ToString().Equals("")){
										lngtot1=long.Parse(dtmag.Rows[i]["totGiac"].ToString());
									}
								}catch(Exception){}
								// Running total across shops. For example, if shop 0 has
								// disponibilita 5, the empty totGiac counts as 0 and becomes 5. If
								// shop 1 then has 3, it becomes 8.
								dtmag.Rows[i]["totGiac"]=lngtot1 + valmag;
								try{
									if(!dtmag.Rows[i]["totInOrd"].ToString().Equals("")){
										lngtot1=long.Parse(dtmag.Rows[i]["totInOrd"].ToString());
									}
								}catch(Exception){}
								dtmag.Rows[i]["totInOrd"]=lngtot1 + valarr;
								try{
									if(!dtmag.Rows[i]["totPreOrd"].ToString().Equals("")){
										lngtot1=long.Parse(dtmag.Rows[i]["totPreOrd"].ToString());
									}
								}catch(Exception){}
								dtmag.Rows[i]["totPreOrd"]=lngtot1 + lngTot;
							}
						}
					}catch (Exception e1) {
						Console.Error.WriteLine(e1.Message);
					}finally{
						// Closes the connection only if it is still open, so a failed connect does
						// not lead to a second failure here.
						if (myConn != null && myConn.State == System.Data.ConnectionState.Open) { myConn.Close(); } 
					}
				}
			}catch (Exception e1) {
				Console.Error.WriteLine(e1.Message);
			}
			return dtmag;
		}
		#endregion
	}
}
