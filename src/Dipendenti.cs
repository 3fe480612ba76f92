/*
 * Builds attendance reports from the reg_presenze and operatori tables of one shop database, whose
 * server and database name the constructor stores for the public methods. Clock records are paired
 * in order: an Entrata row sets the entry time, any other tipo sets the exit time, and once both
 * are set their difference in minutes is counted and both are cleared. creaDtControlloOrari_
 * compares planned weekly minutes from a sheet table with actual minutes totalled by the private
 * weekday helper. controllaOrariDipendetiInCentri totals one employee's day, and dtOrariDip lists
 * each pair with its duration. Errors go to standard error, and the partly built table or total is
 * returned.
 */
using System;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using VellevikPcConnection;


namespace AlraLix
{
    /// <summary>
    /// Each public method opens its own connection from the stored fields and closes it in finally,
    /// so an instance holds no open connection between calls.
    /// </summary>
    public class Dipendenti
    {        
        
        /// <summary>
        /// Totals the minutes of each weekday and of all clock rows in dtO, which needs data, tipo
        /// and ora columns sorted by date and then by record order; the result is a table with a
        /// single row keyed by Italian weekday names.
        /// </summary>
        private System.Data.DataTable controllaOrariDipendeti(System.Data.DataTable dtO)
        {
            DataTable dtTotDip = new DataTable();

            DataRow dr;
            int i = 0;


            try
            {
                dtTotDip.Columns.Add("lunedì");
                dtTotDip.Columns.Add("martedì");
                dtTotDip.Columns.Add("mercoledì");
                dtTotDip.Columns.Add("giovedì");
                dtTotDip.Columns.Add("venerdì");
                dtTotDip.Columns.Add("sabato");
                dtTotDip.Columns.Add("domenica");
                dtTotDip.Columns.Add("totale");



                // The single row starts at "0" everywhere, so days with no complete pair keep a
                // zero and the caller can read Rows[0] even when dtO is empty.
                dr = dtTotDip.NewRow();
                dr["lunedì"] = "0";
                dr["martedì"] = "0";
                dr["mercoledì"] = "0";
                dr["giovedì"] = "0";
                dr["venerdì"] = "0";
                dr["sabato"] = "0";
                dr["domenica"] = "0";
                dr["totale"] = "0";

                dtTotDip.Rows.Add(dr);

                string data_prec = "";
                string ora_entrata = "";
                string ora_uscita = "";

                DateTime dtmSettimacorrente;
                string strGiornoSettimana = "";

                double totSettimana = 0;
                double totGiorno = 0;



                for (i = 0; i < dtO.Rows.Count; i++)
                {
                    // A new date resets the day total and any half-finished pair, so an entry
                    // without its exit is dropped instead of being paired with the next day's
                    // exit.
                    if (data_prec.Equals(dtO.Rows[i]["data"].ToString()) == false)
                    {
                        dtmSettimacorrente = System.DateTime.Parse(dtO.Rows[i]["data"].ToString());
                        // The weekday name comes from the current culture and is later used as a
                        // column name, so it matches only when that culture yields these lowercase
                        // Italian names; a missing column throws and lands in the catch.
                        strGiornoSettimana = dtmSettimacorrente.ToString("dddd");
                        totGiorno = 0;
                        ora_entrata = "";
                        ora_uscita = "";

                    }

                    // Any tipo other than Entrata counts as an exit.
                    if (dtO.Rows[i]["tipo"].ToString().Equals("Entrata") == true)
                    {
                        ora_entrata = dtO.Rows[i]["ora"].ToString();


                    }
                    else
                    {
                        ora_uscita = dtO.Rows[i]["ora"].ToString();

                    }

                    // Both times set means a pair is complete. Example: Entrata 08:30 and Uscita
                    // 12:45 give 510 and 765 minutes, so 255 is added; a second pair 14:00 to
                    // 18:00 adds 240, making the day 495.
                    if ((ora_entrata.Equals("") == false) & (ora_uscita.Equals("") == false))
                    {
                        TimeSpan t1 = TimeSpan.Parse(ora_entrata);
                        TimeSpan t2 = TimeSpan.Parse(ora_uscita);

                        int int_ora_e = (int)t1.TotalMinutes;
                        int int_ora_u = (int)t2.TotalMinutes;

                        int int_ore = int_ora_u - int_ora_e;





                        totGiorno = totGiorno + int_ore;
                        // If the rows span two dates with the same weekday, the later date's
                        // running total replaces the earlier one in that cell, while totSettimana
                        // still includes both.
                        dr[strGiornoSettimana] = totGiorno;

                        //***totale settimana
                        totSettimana = totSettimana + int_ore;

                        ora_entrata = "";
                        ora_uscita = "";

                    }


                    // Remembering the previous date is what lets the next row detect a date
                    // change.
                    data_prec = dtO.Rows[i]["data"].ToString();
                }

                dr["totale"] = totSettimana;


            }
            catch (Exception ex)
            {
                // On error the table is returned as built so far, with whatever totals were
                // written before the failure.
                Console.Error.WriteLine(ex.Message);
            }

            return dtTotDip;
        }
        /// <summary>
        /// Server address and database name that the public methods pass to connect_shop.
        /// </summary>
        private string ip_centro = "";
        private string nomeDbCentro = "";

        public Dipendenti(string ip_c, string ndb)
        {
            ip_centro = ip_c;
            nomeDbCentro = ndb;


        }

        /// <summary>
        /// Metodo che converte le ore dei turni e li mostra in minuti
        /// </summary>
        /// <param name="ore"></param>
        /// <returns></returns>
        public int converti_inminuti_daexcel(Decimal ore)
        {
            // Turns decimal hours into whole minutes: the integer part times 60, plus the fraction
            // times 3000/50, which is the fraction times 60. Example: 7.75 gives 420 + 2250/50 =
            // 465; 7.33 gives 420 + 990/50 = 439.
            int minuti = 0;
            int ore1;

            // The cast truncates toward zero, so negative input splits the same way: -1.5 gives
            // -60 and -30, that is -90.
            ore1 = (int)ore;

            minuti = ore1 * 60;

            Decimal temp = ore - ore1;
            Decimal tempore = temp * 3000 / 50;

            // The product is cast to int before dividing, so this is integer division and any part
            // of a minute is discarded, as the 0.8 is for 7.33.
            int minuti2 = (int)(temp * 3000) / 50;

            minuti = minuti + minuti2;

            return minuti;

        }


        /// <summary>
        /// Returns four rows per active employee of the shop named strNomeC: planned minutes from
        /// dtFoglio, actual minutes from reg_presenze for centre strIdCentro, their difference, and
        /// a blank separator. dtFoglio must hold column F1 with the employee id, column 1#0 with
        /// each day's hours, and dates in column F3 of its second and third rows bounding the
        /// period.
        /// </summary>
        public System.Data.DataTable creaDtControlloOrari_(System.Data.DataTable dtFoglio, string strNomeC, string strIdCentro)
        {
            MySqlConnection conn = null;

            DataTable dt = new DataTable();
            DataTable dtD = new DataTable();

            try
            {
                dt.Columns.Add("idDip");
                dt.Columns.Add("dipendente");
                dt.Columns.Add("tipo");
                dt.Columns.Add("lunedi");
                dt.Columns.Add("martedi");
                dt.Columns.Add("mercoledi");
                dt.Columns.Add("giovedi");
                dt.Columns.Add("venerdi");
                dt.Columns.Add("sabato");
                dt.Columns.Add("domenica");
                dt.Columns.Add("totale");




                // One connection serves the employee query and every per-employee attendance
                // query, and is closed in finally.
                conn = new Connessione().connect_shop(ip_centro, nomeDbCentro);
                // Only employees with inservizio='SI' at this magazzino are listed, in name order,
                // which sets the order of the report.
                string strSql = "select IDdip,matricola,concat(nome,' ',cognome) as dipendente from" +
                    " operatori where inservizio='SI' and magazzino=@magazzino order by " +
                        "nome,cognome";

                MySqlDataAdapter dadip = new MySqlDataAdapter(strSql, conn);
                dadip.SelectCommand.Parameters.AddWithValue("@magazzino", strNomeC);
                dtD.Locale = System.Globalization.CultureInfo.InvariantCulture;
                dadip.Fill(dtD);
                dadip.Dispose();


                for (int j = 0; j < dtD.Rows.Count; j++)
                {
                    double totaleorari = 0;

                    // The id is placed inside quotes in the filter expression, so F1 is compared
                    // as text with the IDdip value.
                    DataRow[] dr = dtFoglio.Select("F1='" + dtD.Rows[j]["IDdip"].ToString() + "'");
                    DataRow drC = dt.NewRow();
                    // The matched sheet rows are read by position as Monday through Sunday, so a
                    // matched employee needs at least seven rows; fewer throws
                    // IndexOutOfRangeException, the catch ends the whole loop, and the report
                    // stops at the rows already added.
                    if (dr.Length > 0)
                    {
                        drC["idDip"] = dtD.Rows[j]["IDdip"].ToString();
                        drC["dipendente"] = dtD.Rows[j]["dipendente"].ToString();
                        drC["tipo"] = "TotOre Turni";

                        //******************lunedi
                        string or = dr[0]["1#0"].ToString();
                        // Each day's hours go through converti_inminuti_daexcel, so the planned
                        // row and its totale are in minutes like the actual row; Convert.ToDecimal
                        // reads the text with the current culture's decimal separator.
                        int int_orea = converti_inminuti_daexcel(Convert.ToDecimal(or));
                        drC["lunedi"] = int_orea;
                        totaleorari = totaleorari + int_orea;

                        //******************martedi
                        or = dr[1]["1#0"].ToString();
                        int_orea = converti_inminuti_daexcel(Convert.ToDecimal(or));
                        drC["martedi"] = int_orea;
                        totaleorari = totaleorari + int_orea;

                        //******************mercoledi
                        or = dr[2]["1#0"].ToString();
                        int_orea = converti_inminuti_daexcel(Convert.ToDecimal(or));
                        drC["mercoledi"] = int_orea;
                        totaleorari = totaleorari + int_orea;

                        //******************giovedi
                        or = dr[3]["1#0"].ToString();
                        int_orea = converti_inminuti_daexcel(Convert.ToDecimal(or));
                        drC["giovedi"] = int_orea;
                        totaleorari = totaleorari + int_orea;
                        //******************venerdi
                        or = dr[4]["1#0"].ToString();
                        int_orea = converti_inminuti_daexcel(Convert.ToDecimal(or));
                        drC["venerdi"] = int_orea;
                        totaleorari = totaleorari + int_orea;
                        //******************sabato
                        or = dr[5]["1#0"].ToString();
                        int_orea = converti_inminuti_daexcel(Convert.ToDecimal(or));
                        drC["sabato"] = int_orea;
                        totaleorari = totaleorari + int_orea;
                        //******************domenica
                        or = dr[6]["1#0"].ToString();
                        int_orea = converti_inminuti_daexcel(Convert.ToDecimal(or));
                        drC["domenica"] = int_orea;
                        totaleorari = totaleorari + int_orea;
                        drC["totale"] = totaleorari;

                    }
                    else
                    {
                        // Employees without sheet rows still get a planned row of zeros, so the
                        // difference row below has a planned total to subtract.
                        drC["idDip"] = dtD.Rows[j]["IDdip"].ToString();
                        drC["dipendente"] = dtD.Rows[j]["dipendente"].ToString();
                        drC["tipo"] = "TotOre Turni";
                        drC["lunedi"] = "0";
                        drC["martedi"] = "0";
                        drC["mercoledi"] = "0";
                        drC["giovedi"] = "0";
                        drC["venerdi"] = "0";
                        drC["sabato"] = "0";
                        drC["domenica"] = "0";
                        drC["totale"] = "0";
                    }


                    // This row must be added before the actual row, because the difference step
                    // reads the last two rows by position.
                    dt.Rows.Add(drC);

                    // The period comes from the sheet's second and third rows and is parsed again
                    // for every employee; the query below includes both end dates.
                    string data1 = dtFoglio.Rows[1]["F3"].ToString();
                    string data2 = dtFoglio.Rows[2]["F3"].ToString();

                    DateTime d1 = System.DateTime.Parse(data1);
                    DateTime d2 = System.DateTime.Parse(data2);

                    // Dates are inlined in yyyyMMdd form while the centre and employee ids are
                    // bound as parameters; order by data,id gives the weekday helper the
                    // date-then-sequence order its pairing needs.
                    strSql = "select tipo,data,ora from reg_presenze where idCentro=@idCentro  and IdDip=@idDip" +
                        " and data>='" + d1.ToString("yyyyMMdd") + "' and data<='" + d2.ToString("yyyyMMdd") +
                        "' order by data,id";

                    MySqlDataAdapter da = null;

                    DataTable dtO = null;

                    dtO = new DataTable();
                    da = new MySqlDataAdapter(strSql, conn);
                    da.SelectCommand.Parameters.AddWithValue("@idCentro", strIdCentro);
                    da.SelectCommand.Parameters.AddWithValue("@idDip", dtD.Rows[j]["IDdip"].ToString());
                    dtO.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    da.Fill(dtO);
                    da.Dispose();


                    // The helper returns a one-row table keyed by accented weekday names, copied
                    // below into this table's unaccented columns.
                    dtO = controllaOrariDipendeti(dtO);

                    drC = dt.NewRow();


                    // The helper's row normally exists because it is added before its loop; the
                    // zero branch covers a helper table left empty.
                    if (dtO.Rows.Count > 0)
                    {
                        drC["idDip"] = "effettive";
                        drC["dipendente"] = "";
                        drC["tipo"] = "TotOre Effettive";

                        drC["lunedi"] = dtO.Rows[0]["lunedì"];
                        drC["martedi"] = dtO.Rows[0]["martedì"];
                        drC["mercoledi"] = dtO.Rows[0]["mercoledì"];
                        drC["giovedi"] = dtO.Rows[0]["giovedì"];
                        drC["venerdi"] = dtO.Rows[0]["venerdì"];
                        drC["sabato"] = dtO.Rows[0]["sabato"];
                        drC["domenica"] = dtO.Rows[0]["domenica"];
                        drC["totale"] = dtO.Rows[0]["totale"];
                    }

                    else
                    {

                        drC["idDip"] = "effettive";
                        drC["dipendente"] = "";
                        drC["tipo"] = "TotOre Effettive";
                        drC["lunedi"] = "0";
                        drC["martedi"] = "0";
                        drC["mercoledi"] = "0";
                        drC["giovedi"] = "0";
                        drC["venerdi"] = "0";
                        drC["sabato"] = "0";
                        drC["domenica"] = "0";
                        drC["totale"] = "0";


                    }

                    dt.Rows.Add(drC);


                    //**differenza

                    drC = dt.NewRow();

                    drC["idDip"] = "differenza";
                    drC["dipendente"] = "";
                    drC["tipo"] = "";
                    drC["lunedi"] = "";
                    drC["martedi"] = "";
                    drC["mercoledi"] = "";
                    drC["giovedi"] = "";
                    drC["venerdi"] = "";
                    drC["sabato"] = "";
                    // The label sits in the domenica column so that it reads next to the totale
                    // value.
                    drC["domenica"] = "Differenza";
                    // stt is the actual total just added and sto the planned total before it.
                    // Example: planned 2400 and actual 2340 minutes give -60, so a negative
                    // difference means fewer minutes worked than planned.
                    string stt = dt.Rows[dt.Rows.Count - 1]["totale"].ToString();
                    string sto = dt.Rows[dt.Rows.Count - 2]["totale"].ToString();
                    // Both totals were written as text from numbers in the same culture, so
                    // double.Parse reads them back consistently.
                    drC["totale"] = Math.Round((double.Parse(stt) - double.Parse(sto)), 2);






                    dt.Rows.Add(drC);

                    // A blank row separates one employee's block of four rows from the next.
                    drC = dt.NewRow();
                    drC["idDip"] = "";
                    drC["dipendente"] = "";
                    drC["tipo"] = "";
                    drC["lunedi"] = "";
                    drC["martedi"] = "";
                    drC["mercoledi"] = "";
                    drC["giovedi"] = "";
                    drC["venerdi"] = "";
                    drC["sabato"] = "";
                    drC["domenica"] = "";
                    drC["totale"] = "";




                    dt.Rows.Add(drC);



                }





            }






            catch (Exception ex)
            {
                // An exception stops all remaining employees; the rows added so far are still
                // returned.
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                // conn stays null if connect_shop throws, so Close is called only when a
                // connection was obtained.
                if (conn != null) conn.Close();
            }



            return dt;

        }

        /// <summary>
        /// Returns minutes worked by employee dtIdD on date strData, summed over complete entry and
        /// exit pairs.
        /// </summary>
        public double controllaOrariDipendetiInCentri(string strIdCentro, string dtIdD, string strData)
        {
            MySqlConnection conn = null;
            double orelavorate = 0;
            int i = 0;


            try
            {

                DataTable dt = new DataTable();



                conn = new Connessione().connect_shop(ip_centro, nomeDbCentro);
                // order by id keeps the records in id order so each Entrata pairs with the exit
                // that follows it.
                string strSql = "select tipo,ora from reg_presenze where IdDip=@idDip and " +
                    "data=@data order by id";


                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                da.SelectCommand.Parameters.AddWithValue("@idDip", dtIdD);
                da.SelectCommand.Parameters.AddWithValue("@data", strData);
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dt);
                da.Dispose();

                string ora_entrata = "";
                string ora_uscita = "";

                for (i = 0; i < dt.Rows.Count; i++)
                {


                    if (dt.Rows[i]["tipo"].ToString().Equals("Entrata") == true)
                    {
                        ora_entrata = dt.Rows[i]["ora"].ToString();


                    }
                    else
                    {
                        ora_uscita = dt.Rows[i]["ora"].ToString();

                    }

                    // Example: Entrata 09:00, Uscita 13:00, Entrata 14:00, Uscita 17:30 add 240
                    // and 210, returning 450; a trailing entry with no exit adds nothing.
                    if ((ora_entrata.Equals("") == false) & (ora_uscita.Equals("") == false))
                    {
                        TimeSpan t1 = TimeSpan.Parse(ora_entrata);
                        TimeSpan t2 = TimeSpan.Parse(ora_uscita);

                        int int_ora_e = (int)t1.TotalMinutes;
                        int int_ora_u = (int)t2.TotalMinutes;

                        int int_ore = int_ora_u - int_ora_e;

                        orelavorate = orelavorate + int_ore;

                        ora_entrata = "";
                        ora_uscita = "";

                    }

                }






            }
            catch (Exception ex)
            {
                // On failure the minutes counted so far are returned, or 0 if the query did not
                // run.
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return orelavorate;

        }



        /// <summary>
        /// Lists attendance pairs per employee between dataDa and dataA inclusive: a header row
        /// with idD and Dip, one row per pair with the date shown only on the first pair of each
        /// date, and the period total in totale_date of the header row. strIdD "0" means every
        /// employee with records in the range.
        /// </summary>
        public DataTable dtOrariDip(DateTime dataDa, DateTime dataA, string strIdD)
        {
            MySqlConnection conn = null;
            DataTable dtOrari = new DataTable();
            DataTable dtD = new DataTable();
            DataTable dtOrariDip = new DataTable();
            DataRow dr = null;
            string strSql = "";
            try
            {
                dtOrari.Columns.Add("idD");
                dtOrari.Columns.Add("Dip");
                dtOrari.Columns.Add("dataO");
                dtOrari.Columns.Add("oraE");
                dtOrari.Columns.Add("oraU");
                dtOrari.Columns.Add("totale");
                dtOrari.Columns.Add("totale_date");

                conn = new Connessione().connect_shop(ip_centro, nomeDbCentro);

                // Distinct employee ids with any record in the range, joined to operatori for the
                // display name; ids with no operatori row are left out by the inner join.
                strSql = "select distinct reg_presenze.idDip,concat(operatori.nome,' ',operatori.cognome) as dipendente from reg_presenze " +
                     "inner join operatori on operatori.IdDip=reg_presenze.IdDip where reg_presenze.data>='" + dataDa.ToString("yyyyMMdd") +
                     "' and reg_presenze.data<='" + dataA.ToString("yyyyMMdd") + "'";

                // The filter clause here and its parameter below are added under the same
                // condition, so both must stay in step.
                if (strIdD != "0")
                {
                    strSql = strSql + " and reg_presenze.idDip=@idDip";
                }


                strSql = strSql + " order by operatori.nome,operatori.cognome";






                MySqlDataAdapter da = new MySqlDataAdapter(strSql, conn);
                if (strIdD != "0")
                {
                    da.SelectCommand.Parameters.AddWithValue("@idDip", strIdD);
                }
                dtD.Locale = System.Globalization.CultureInfo.InvariantCulture;
                da.Fill(dtD);
                da.Dispose();

                for (int i = 0; i < dtD.Rows.Count; i++)
                {



                    // Only rows with cambio='0' are paired, so an employee found above whose
                    // records all have other cambio values gets no rows and no header.
                    strSql = "select * from reg_presenze where idDip=@idDip and data>='" + dataDa.ToString("yyyyMMdd") +
                    "' and data<='" + dataA.ToString("yyyyMMdd") + "' and cambio='0' order by data,id";

                    da = new MySqlDataAdapter(strSql, conn);
                    da.SelectCommand.Parameters.AddWithValue("@idDip", dtD.Rows[i]["idDip"].ToString());

                    dtOrariDip = new DataTable();
                    dtOrariDip.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    da.Fill(dtOrariDip);
                    da.Dispose();

                    // -1 marks that no header row was added for this employee, which skips writing
                    // totale_date.
                    int int_idP = -1;


                    TimeSpan t_d = new TimeSpan();
                    if (dtOrariDip.Rows.Count > 0)
                    {

                        dr = dtOrari.NewRow();

                        dr["idD"] = dtD.Rows[i]["idDip"];
                        dr["Dip"] = dtD.Rows[i]["dipendente"];
                        dr["dataO"] = "";
                        dr["oraE"] = "";
                        dr["oraU"] = "";
                        dr["totale"] = "";
                        dtOrari.Rows.Add(dr);
                        //add perche la @ posizione della prima riga passata al datatable viene salvata altrimenti serve x sottrarre il totale
                        int_idP = dtOrari.Rows.Count - 1;

                        // pausa records that the current row already holds a complete pair, and
                        // primadata that the header row is still free to take the first date.
                        bool pausa = false;
                        bool primadata = true;

                        String data_p = "";

                        string strOE = "";
                        string strOU = "";




                        for (int j = 0; j < dtOrariDip.Rows.Count; j++)
                        {
                            if (data_p.Equals(dtOrariDip.Rows[j]["data"].ToString()) == false)
                            {
                                // The first date is written onto the header row itself; every
                                // later date starts a new row.
                                if (primadata == false)
                                {
                                    dr = dtOrari.NewRow();

                                    dr["idD"] = "";
                                    dr["Dip"] = "";
                                    dr["dataO"] = "";
                                    dr["oraE"] = "";
                                    dr["oraU"] = "";
                                    dr["totale"] = "";

                                    dtOrari.Rows.Add(dr);
                                }

                                primadata = false;
                                pausa = false;

                                // dr is whichever row is current, so the date lands on the header
                                // row or on the row just added.
                                dr["dataO"] = System.DateTime.Parse(dtOrariDip.Rows[j]["data"].ToString()).ToShortDateString();
                                strOE = "";
                                strOU = "";
                            }
                            else
                            {
                                // A second pair on the same date gets its own row only after the
                                // first pair completed; until then the exit is written into the
                                // same row as its entry.
                                if (pausa == true)
                                {
                                    dr = dtOrari.NewRow();

                                    dr["idD"] = "";
                                    dr["Dip"] = "";
                                    dr["dataO"] = "";
                                    dr["oraE"] = "";
                                    dr["oraU"] = "";
                                    dr["totale"] = "";

                                    dtOrari.Rows.Add(dr);
                                    pausa = false;
                                }

                            }

                            if (dtOrariDip.Rows[j]["tipo"].ToString().Equals("Entrata") == true)
                            {
                                strOE = dtOrariDip.Rows[j]["ora"].ToString();
                                // Displayed times are parsed as DateTime and formatted with the
                                // current culture's short time pattern, while strOE keeps the raw
                                // text for the arithmetic.
                                dr["oraE"] = System.DateTime.Parse(dtOrariDip.Rows[j]["ora"].ToString()).ToShortTimeString();
                            }
                            else
                            {
                                strOU = dtOrariDip.Rows[j]["ora"].ToString();
                                dr["oraU"] = System.DateTime.Parse(dtOrariDip.Rows[j]["ora"].ToString()).ToShortTimeString();
                            }


                            if ((strOE.Equals("") == false) & (strOU.Equals("") == false))
                            {
                                TimeSpan t1 = TimeSpan.Parse(strOE);
                                TimeSpan t2 = TimeSpan.Parse(strOU);

                                int int_ora_e = (int)t1.TotalMinutes;
                                int int_ora_u = (int)t2.TotalMinutes;

                                int int_ore = int_ora_u - int_ora_e;

                                // Only positive durations add to the period total; zero or
                                // negative pairs show 00:00 and are left out of it.
                                if (int_ore > 0)
                                {
                                    TimeSpan t_ore = TimeSpan.FromMinutes(int_ore);


                                    t_d = t_d.Add(t_ore);

                                    // The TimeSpan text is parsed as a time of day and
                                    // reformatted, so a 255-minute pair shows as 04:15 under a
                                    // 24-hour short time pattern.
                                    dr["totale"] = System.DateTime.Parse(t_ore.ToString()).ToShortTimeString();
                                }
                                else
                                {
                                    dr["totale"] = "00:00";
                                }


                                pausa = true;
                                strOE = "";
                                strOU = "";

                            }

                            data_p = dtOrariDip.Rows[j]["data"].ToString();

                        }
                    }
                    // TotalHours lets totals beyond a day keep counting hours, and minutes are not
                    // zero-padded: 510 minutes give 8:30, while 485 give 8:5.
                    string strtot_dat = (int)t_d.TotalHours + ":" + (int)t_d.Minutes;

                    if (int_idP >= 0)
                    {
                        dtOrari.Rows[int_idP]["totale_date"] = strtot_dat;
                    }

                    dtOrariDip = null;











                }
            }



            catch (Exception ex)
            {
                // An exception ends the listing and returns the rows built so far.
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                if (conn != null) conn.Close();
            }

            return dtOrari;
        }



    }
}
