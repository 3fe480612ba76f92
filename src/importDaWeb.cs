/*
 * Turns supplier web pages into ADO.NET tables for a price-list import and for order imports. Some
 * methods walk the page's HtmlElementCollection with a counter that assigns each element's text to
 * the next field slot. Another cuts fields out of raw HTML text by fixed markers and line
 * positions. The Orma path reads the browser body HTML, builds a table from its header and rows in
 * elabora_html_wind3_orma, then normalizes the amounts. Each order method checks every article
 * code against the catalogue through an articolo built on the stored server address and flags
 * unknown codes as new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlraLix;
using System.Data.OleDb;
using System.Windows.Forms;

namespace AlraLix
{
    /// <summary>
    /// Keeps only the server address; each call builds its own tables and returns them.
    /// </summary>
    public class importDaWeb
    {
        /// <summary>
        /// Passed as the first argument to every articolo created by the order imports.
        /// </summary>
        private string ip_server = "";
        public importDaWeb(string ip_ser)
        {
            this.ip_server = ip_ser;
        }
        /// <summary>
        /// Returns a DataSet with two tables of identical columns: first the rows whose list price
        /// parsed as a number, then the rows whose price did not.
        /// </summary>
        public DataSet importa_listini_systemaitalia(HtmlElementCollection codice)
        {
            bool compara = false;
            bool trovato = false;
            bool trovatoAri = false;
            // Field slot counter: 1 code, 2 description, 3 EAN, 4 cost, 5 list price. It is reset
            // to 1 by each start marker.
            int conta0 = 1;
            string cod = "";
            string descrizione = "";
            string costo = "";
            string a = "";//solo per volut 1
            string imei = "";
            string ean = "";
            // Receives rows whose list price is null or not numeric; ndt2 below receives the
            // numeric ones.
            DataTable ndt = new DataTable();
            ndt.Columns.Add("Codice");
            ndt.Columns.Add("Descrizione");
            ndt.Columns.Add("Costo");
            ndt.Columns.Add("Prezzo");
            ndt.Columns.Add("Prezzo_scontato");
            ndt.Columns.Add("Categoria");
            ndt.Columns.Add("barcode");
            ndt.Columns.Add("ean");
            DataTable ndt2 = new DataTable();
            ndt2.Columns.Add("Codice");
            ndt2.Columns.Add("Descrizione");
            ndt2.Columns.Add("Costo");
            ndt2.Columns.Add("Prezzo");
            ndt2.Columns.Add("Prezzo_scontato");
            ndt2.Columns.Add("Categoria");
            ndt2.Columns.Add("barcode");
            ndt2.Columns.Add("ean");
            foreach (HtmlElement he in codice)
            {
                string D = he.TagName;
                string TD = he.InnerText;
                string he_str = he.OuterHtml;
                // Once the table marker is seen, compara stays true for the rest of the
                // collection.
                if (he.GetAttribute("className").Equals("order-table"))
                {
                    //Il punto da dove parte il marketing online
                    compara = true;
                    conta0 = 1;
                }

                if (compara)
                {
                    // A bold element starts a product. Its own InnerText becomes the code, because
                    // the slot test below runs for this same element while conta0 is 1.
                    if (he.GetAttribute("classname").Equals("bold"))
                    {
                        trovato = true;
                        conta0 = 1;
                    }
                }
                if (trovato)
                {
                    if (conta0 == 1)
                    {
                        cod = TD;
                    }
                    else if (conta0 == 2)
                    {
                        // Only the literal text NOVITA' is removed; surrounding spaces stay.
                        descrizione = TD.Replace("NOVITA'", "");
                    }
                    else if (conta0 == 3)
                    {
                        ean = TD;
                    }
                    else if (conta0 == 4) costo = TD;
                    else if (conta0 == 5)
                    {
                        // The fifth slot completes a product, so the row is built here.
                        string listino = TD;
                        DataRow dr = null;
                        bool vai_su_ari = false;
                            // Clearing trovato makes the following elements be ignored until the
                            // next bold element starts a product.
                            trovato = false;
                        try
                        {
                            if (TD != null)
                            {
                                double d = Convert.ToDouble(listino);
                                vai_su_ari = false;
                                dr = ndt2.NewRow();
                            }
                            else
                            {
                                vai_su_ari = true;
                                dr = ndt.NewRow();
                            }
                        }
                        catch
                        {
                            vai_su_ari = true;
                            dr = ndt.NewRow();
                        }

                        // DataRow name lookups match "codice" to the column "Codice" because
                        // ADO.NET column lookup falls back to a case-insensitive match.
                        dr["codice"] = cod;
                        dr["descrizione"] = descrizione;
                        dr["costo"] = costo;
                        // The same scanned EAN text fills both barcode and ean.
                        dr["barcode"] = ean;
                        dr["ean"] = ean;
                        // Prezzo and Prezzo_scontato both get the unparsed list price text.
                        dr["prezzo"] = listino;
                        dr["prezzo_scontato"] = listino;
                        dr["categoria"] = "ACCESSORI SYSTEMAITALIA";
                        if (vai_su_ari)
                        {
                            ndt.Rows.Add(dr);
                        }
                        else
                        {
                            ndt2.Rows.Add(dr);
                        }
                    }
                    // SPAN elements do not advance the slot, so a span nested inside a cell does
                    // not take the next field's place. After slot 5 the counter still advances to
                    // 6, which matches no slot until a reset.
                    if (!D.ToUpper().Equals("SPAN")) conta0++;
                }

            }
            // Callers receive the numeric table at index 0 and the non-numeric one at index 1.
            DataSet ds = new DataSet();
            ds.Tables.Add(ndt2);
            ds.Tables.Add(ndt);
           return ds;
        }

        /// <summary>
        /// Returns two tables, order lines at index 0 and a one-row header (number, date, company,
        /// shop) at index 1. Any failure while scanning is rethrown as a generic exception without
        /// the original.
        /// </summary>
        public List<DataTable> importa_ordini_systemitalia(HtmlElementCollection codice)
        {
            bool compara = false;
            bool trovato = false;
            int conta0 = 1;
            string cod = "";
            string descrizione = "";
            string qta = "";
            string cunit = "";
            string tot = "";
            string evaso = "";
            string prezzo_pubblico = "";
            DataTable ndt = new DataTable();
            ndt.Columns.Add("numero");
            ndt.Columns.Add("data");
            ndt.Columns.Add("ragsoc");
            ndt.Columns.Add("negozio");
            // The single header row is filled as its markers are met and is added after the loop
            // even if no marker was found.
            DataRow dr1 = ndt.NewRow();
            DataTable ndt2 = new DataTable();

            ndt2.Columns.Add("codice");
            ndt2.Columns.Add("descrizione");
            ndt2.Columns.Add("qta");
            ndt2.Columns.Add("cunit");
            ndt2.Columns.Add("tot");
            ndt2.Columns.Add("evaso");
            ndt2.Columns.Add("iva");
            ndt2.Columns.Add("aliquota_iva");
            ndt2.Columns.Add("nuovo");
            ndt2.Columns.Add("prezzo_pubblico");
            // One articolo instance is reused for every line lookup.
            articolo art_da_catalogo = new articolo(ip_server, null, null);
            try
            {
                bool ho_trovato_uno_sconto = false;
                foreach (HtmlElement he in codice)
                {
                    string D = he.TagName;
                    string TD = he.InnerText;
                    string he_str = he.OuterHtml;
                    // Slot machine for one product line. It is tested before the start-marker
                    // check below, so the element that switches compara on is not itself parsed.
                    // The else-if order puts state 6 before 3 to 5, but only one branch runs per
                    // element.
                    if (compara)
                    {
                        // A null text in state 1 leaves the counter at 1 and waits for the next
                        // element.
                        if (TD != null && conta0 == 1)
                        {
                            int pos1 = TD.IndexOf(" - ");
                            cod = TD.Substring(0, pos1).Trim();
                            // Splits on the first " - ": "ABC12 - Cover nera" gives pos1 5, cod
                            // "ABC12" and, after skipping " -" and trimming, "Cover nera". Without
                            // " - " pos1 is -1, Substring throws and the whole import fails.
                            descrizione = TD.Substring(pos1 + 2, TD.Length - pos1 - 2).TrimStart().TrimEnd();
                            conta0++;
                        }
                        else if (conta0 == 2)
                        {
                            qta = TD.TrimEnd().TrimStart();
                            conta0++;
                        }
                        else if (conta0 == 6)
                        {
                            DataRow dr2 = ndt2.NewRow();
                            dr2["codice"] = cod;
                            dr2["descrizione"] = descrizione;
                            dr2["qta"] = qta;
                            dr2["cunit"] = cunit;
                            dr2["tot"] = tot;
                            dr2["evaso"] = evaso;
                            dr2["prezzo_pubblico"] = prezzo_pubblico;
                            // Known codes take their purchase VAT and nuovo false. An unknown code
                            // or any lookup exception only marks the line as new and leaves iva
                            // empty.
                            try
                            {
                                art_da_catalogo.getArticolo(cod);
                                if (art_da_catalogo.esiste)
                                {

                                    dr2["iva"] = art_da_catalogo.iva_acquisto;
                                    dr2["nuovo"] = false;
                                }
                                else
                                {
                                    dr2["nuovo"] = true;
                                }
                            }
                            catch (Exception)
                            {
                                dr2["nuovo"] = true;
                            }


                            ndt2.Rows.Add(dr2);
                            // Parsing stops until the next product-name cell switches compara back
                            // on.
                            compara = false;
                            conta0 = 1;
                        }
                        else if (conta0 == 3)
                        {
                            string iva_riga = "0";
                            // Only the euro sign and outer spaces are removed; the separator is
                            // left as the page shows it.
                            cunit = TD.Replace("€", "").TrimStart().TrimEnd();
                            conta0++;
                        }
                        else if (conta0 == 4)
                        {
                            // A SPAN whose whole text is OMAGGIO or SOSTITUZIONE advances to state
                            // 5 without touching tot, which an earlier element may already have
                            // set to 0.
                            if (D.ToUpper().Equals("SPAN") && (TD.ToUpper().Equals("OMAGGIO") || TD.ToUpper().Equals("SOSTITUZIONE")))
                                conta0++;
                            else
                            {
                                string subtot = "0";
                                // A cell containing one of those words makes the total "0" and
                                // keeps the counter at 4, so the next element, for example the
                                // span, decides the advance.
                                if (TD.ToUpper().Contains("OMAGGIO") || TD.ToUpper().Contains("SOSTITUZIONE"))
                                {
                                    TD = "0";
                                    ho_trovato_uno_sconto = true;
                                }
                                else conta0++;
                                tot = TD.Replace("€", "").TrimStart().TrimEnd();
                            }

                        }
                        else if (conta0 == 5)
                        {
                            prezzo_pubblico = TD.Replace("€", "").TrimStart().TrimEnd();
                            // Empty or non-numeric public prices are stored as "0". The parse
                            // follows the current culture.
                            if (prezzo_pubblico.Equals("")) prezzo_pubblico = "0";
                            try
                            {
                                double ppb= Convert.ToDouble(prezzo_pubblico);
                            }
                            catch (Exception)
                            {
                                prezzo_pubblico = "0";
                            }
                                conta0++;
                        }
                    }
                    // A td whose outer HTML contains "nome prodotto" starts a line; the next
                    // element becomes the code in state 1.
                    if (D.ToLower().Equals("td") && he.OuterHtml.Contains("nome prodotto"))//Trova.. in accessori CLASS="NOME PRODOTTO"

                    {
                        //Il punto da dove parte il marketing online
                        compara = true;
                    }

                    // With a header such as "Ordine 123 del dd-mm-yyyy", removing the words and
                    // trimming leaves "123  dd-mm-yyyy". Splitting on one space gives ["123", "",
                    // "dd-mm-yyyy"], so index 2 is the date, stored as dd/mm/yyyy.
                    if (D.ToUpper().Equals("H2") && he.InnerText.Contains("Ordine"))//NUM ORDINE ARIBASE
                    {
                        string num_ordine = he.InnerText;
                        num_ordine = num_ordine.Replace("Ordine", "");
                        num_ordine = num_ordine.Replace("del", "");
                        num_ordine = num_ordine.TrimStart().TrimEnd();
                        string[] arordine = num_ordine.Split(' ');
                        dr1["numero"] = arordine[0];
                        dr1["data"] = arordine[2].Replace("-", "/");
                    }
                    if (D.ToLower().Equals("td") && he.OuterHtml.Contains("GALROTRO ONE"))//intestazioni intestazione ditta e negozio
                    {
                        string intestaz = he.OuterText;
                        string[] arintestaz = intestaz.Split('\r');
                        string azidenda = arintestaz[1];
                        dr1["ragsoc"] = azidenda.Substring(1);
                        string punto = arintestaz[2];
                        punto = punto.Substring(1);
                         string[] arpunto = punto.Split('-');
                         punto = arpunto[0];

                        dr1["negozio"] = punto;
                    }


                }
            }
            catch (Exception ex)
            {
                throw new Exception("ERRORE NEL CARICAMENTO DEI DATI");
            }
            ndt.Rows.Add(dr1);
            List<DataTable> ldt = new List<DataTable>();
            ldt.Add(ndt2);
            ldt.Add(ndt);
            return ldt;
        }

        /// <summary>
        /// Reads an order page by fixed element ids: the number, the date and the lines grid. It
        /// returns lines at index 0 and a one-row header at index 1, with ragsoc and negozio left
        /// unset.
        /// </summary>
        public List<DataTable> importa_ordini_tre(HtmlElementCollection codice)
        {
            bool compara = false;
            bool trovato = false;
            string cod = "";
            string descrizione = "";
            string qta = "";
            string cunit = "";
            string tot = "";
            string evaso = "";
            DataTable ndt = new DataTable();
            ndt.Columns.Add("numero");
            ndt.Columns.Add("data");
            ndt.Columns.Add("ragsoc");
            ndt.Columns.Add("negozio");
            DataRow dr1 = ndt.NewRow();
            DataTable ndt2 = new DataTable();

            ndt2.Columns.Add("codice");
            ndt2.Columns.Add("descrizione");
            ndt2.Columns.Add("qta");
            ndt2.Columns.Add("cunit");
            ndt2.Columns.Add("tot");
            ndt2.Columns.Add("evaso");
            ndt2.Columns.Add("iva");
            ndt2.Columns.Add("aliquota_iva");
            ndt2.Columns.Add("nuovo");
            articolo art_da_catalogo = new articolo(ip_server, null, null);
            foreach (HtmlElement he in codice)
            {
                string D = he.TagName;

                if (he.Id != null && he.Id.Equals("ctl00_MainContentPlaceHolder_tcTabs_TabPanelHeader_HeaderControl_fldNumOrdine"))// num ordine arisfaction
                {
                    string strin = he.OuterText;
                    dr1["numero"] = strin;
                }
                else if (he.Id != null && he.Id.Equals("ctl00_MainContentPlaceHolder_tcTabs_TabPanelHeader_HeaderControl_fldDataOrdine"))//data ordine
                {
                    string strin = he.OuterHtml;
                    int pos1 = strin.IndexOf("</SPAN>");
                    int pos2 = pos1 - 10;
                    string str3 = strin.Substring(pos2, 10);
                    dr1["data"] = str3;
                }
                else if (he.Id != null && he.Id.Equals("ctl00_MainContentPlaceHolder_tcTabs_TabPanelProdotti_DetailsControl_GVLineeOrdine"))
                {
                    try
                    {
                        string strin = he.OuterHtml;
                        string strin2 = he.OuterText;
                        string[] ar = strin.Split('\n');
                        for (int i = 0, y = 0; y < ar.Length; y++)
                        {
                            // i counts <TD lines since the last emitted row; the first cell of
                            // each row is skipped.
                            if (ar[y].Contains("<TD"))
                            {
                                i++;
                                string ste1 = "";
                                if (i == 1)
                                {

                                }
                                else if (i == 2)
                                {
                                    ste1 = ar[y];

                                    // Takes the text between the first '>' and </TD>. For "<TD
                                    // class=x>ABC</TD>" that gives start 12, end 15, length 3, so
                                    // "ABC".
                                    int posInizio = ste1.IndexOf(">") + 1;
                                    int posFine = ste1.IndexOf("</TD>");
                                    int lunghezzaStringa = posFine - posInizio;

                                    cod = ste1.Substring(posInizio, lunghezzaStringa);


                                    y++;
                                    ste1 = ar[y];
                                    posInizio = ste1.IndexOf(">") + 1;
                                    posFine = ste1.IndexOf("</TD>");
                                    lunghezzaStringa = posFine - posInizio;

                                    descrizione = ste1.Substring(posInizio, lunghezzaStringa);
                                    y++;
                                    ste1 = ar[y];

                                    posInizio = ste1.IndexOf(">") + 1;
                                    posFine = ste1.IndexOf("</TD>");
                                    lunghezzaStringa = posFine - posInizio;
                                    qta = ste1.Substring(posInizio, lunghezzaStringa);
                                    // Two increments skip one line between quantity and unit
                                    // price.
                                    y++;
                                    y++;
                                    ste1 = ar[y];

                                    // 18 is the length of "_unitSellingPrice>", so the value
                                    // starts right after it.
                                    posInizio = ste1.IndexOf("_unitSellingPrice>") + 18;
                                    // The -1 drops the one character just before </SPAN> from both
                                    // prices.
                                    posFine = ste1.IndexOf("</SPAN>") - 1;
                                    lunghezzaStringa = posFine - posInizio;
                                    cunit = ste1.Substring(posInizio, lunghezzaStringa);
                                    y++;
                                    ste1 = ar[y];

                                    // 11 is the length of "TotalPrice>".
                                    posInizio = ste1.IndexOf("TotalPrice>") + 11;
                                    posFine = ste1.IndexOf("</SPAN>") - 1;
                                    lunghezzaStringa = posFine - posInizio;
                                    tot = ste1.Substring(posInizio, lunghezzaStringa);
                                    // Together with the loop's own increment, this skips four
                                    // lines past the total before looking for the next <TD.
                                    y += 4;

                                    DataRow dr2 = ndt2.NewRow();
                                    dr2["codice"] = cod;
                                    dr2["descrizione"] = descrizione;
                                    dr2["qta"] = qta;
                                    dr2["cunit"] = cunit;
                                    dr2["tot"] = tot;
                                    dr2["evaso"] = evaso;
                                    try
                                    {
                                        art_da_catalogo.getArticolo(cod);
                                        if (art_da_catalogo.esiste)
                                        {

                                            dr2["iva"] = art_da_catalogo.iva_acquisto;
                                            dr2["nuovo"] = false;
                                        }
                                        else
                                        {
                                            dr2["nuovo"] = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        dr2["nuovo"] = true;
                                    }


                                    ndt2.Rows.Add(dr2);
                                    compara = false;
                                    // Resetting i makes the next row's first <TD the skipped cell
                                    // again.
                                    i = 0;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw new Exception("ERRORE NEL CARICAMENTO DEI DATI");
                    }
                }
            }
            ndt.Rows.Add(dr1);
            List<DataTable> ldt = new List<DataTable>();
            ldt.Add(ndt2);
            ldt.Add(ndt);
            return ldt;
        }
        /// <summary>
        /// Builds lines and a one-row header from the browser's current document via
        /// elabora_html_wind3_orma, and passes the page's request total back through
        /// totale_richiesta as raw text.
        /// </summary>
        public List<DataTable> importa_ordini_windtre_orma(WebBrowser webBrowser,ref string totale_richiesta)
        {

            string cod = "";
            string descrizione = "";
            string qta = "";
            string cunit = "";
            string Sconto = "";
            string tot = "";
            string evaso = "";
            DataTable ndt = new DataTable();
            ndt.Columns.Add("numero");
            ndt.Columns.Add("data");
            ndt.Columns.Add("ragsoc");
            ndt.Columns.Add("negozio");
            DataRow dr1 = ndt.NewRow();
            DataTable ndt2 = new DataTable();
            ndt2.Columns.Add("codice");
            ndt2.Columns.Add("descrizione");
            ndt2.Columns.Add("qta");
            ndt2.Columns.Add("cunit");
            ndt2.Columns.Add("sconto");
            ndt2.Columns.Add("tot");
            ndt2.Columns.Add("evaso");
            ndt2.Columns.Add("iva");
            ndt2.Columns.Add("aliquota_iva");
            ndt2.Columns.Add("nuovo");
            articolo art_da_catalogo = new articolo(ip_server, null, null);
            HtmlDocument D=webBrowser.Document;
            // Only the body's inner HTML is parsed; marker searches run on this string.
            string inner_body=D.Body.InnerHtml;

            string num_ordine = "";
            string data_richiesta = "";
            // The row table's columns are named after the page's header cells, so the lookups
            // below need those exact header texts. A missing column makes the indexer throw.
            DataTable righeOrdine = elabora_html_wind3_orma(inner_body,ref data_richiesta,ref num_ordine, ref totale_richiesta);
            dr1["numero"] = num_ordine;
            dr1["data"] = data_richiesta;
            foreach (DataRow dr in righeOrdine.Rows)
            {
                //pezzi obbligatori
                cod = dr["cod."]?.ToString() ?? "";
                descrizione = dr["descrizione"]?.ToString() ?? "";
                qta = dr["qta ord"]?.ToString() ?? "";
                string tota = dr["Costo totale"]?.ToString()??"";
                // Prices have the euro sign and spaces removed, and '.' becomes ',' to match the
                // comma decimal separator used elsewhere. When both '.' and ',' appear, the
                // thousands separator is dropped first.
                tota = normalizza_importo(tota);                    
                tot = tota;

                string indiv = dr["Prezzo sing."]?.ToString() ?? "";
                indiv = normalizza_importo(indiv);
                cunit = indiv;
     
                // The discount column is optional. Without it Sconto stays the empty string for
                // every line.
                if(righeOrdine.Columns.Contains("Sconto"))
                {
                    
                    string scont = dr["Sconto"]?.ToString() ?? "";
                    scont = normalizza_importo(scont);
                    Sconto = scont;
                }
                
                DataRow dr2 = ndt2.NewRow();
                dr2["codice"] = cod;
                dr2["descrizione"] = descrizione;
                dr2["qta"] = qta;
                dr2["cunit"] = cunit;
                dr2["tot"] = tot;
                dr2["sconto"] = Sconto;
                // Same catalogue rule as the other order imports: known codes get the purchase
                // VAT, unknown codes or a failed lookup are marked new.
                try
                {
                    art_da_catalogo.getArticolo(cod);
                    if (art_da_catalogo.esiste)
                    {

                        dr2["iva"] = art_da_catalogo.iva_acquisto;
                        dr2["nuovo"] = false;
                    }
                    else
                    {
                        dr2["nuovo"] = true;
                    }
                }
                catch (Exception)
                {
                    dr2["nuovo"] = true;
                }


                ndt2.Rows.Add(dr2);
            }
            ndt.Rows.Add(dr1);
            List<DataTable> ldt = new List<DataTable>();
            ldt.Add(ndt2);
            ldt.Add(ndt);
            return ldt;
        }

        /// <summary>
        /// Examples: "1.234,56 €" loses the euro sign and space; the last '.' (1) comes before the
        /// last ',' (5), so dots are dropped, giving "1234,56". "1,234.56" drops the comma, then
        /// the dot becomes a comma: "1234,56". "12.50" becomes "12,50".
        /// </summary>
        private static string normalizza_importo(string s)
        {
            s = s.Replace("€", "").Replace(" ", "");
            int lastDot = s.LastIndexOf('.');
            int lastComma = s.LastIndexOf(',');
            // With only one kind of separator nothing is dropped, so "1,234" stays "1,234" and is
            // read as a decimal comma.
            if (lastDot != -1 && lastComma != -1)
            {
                if (lastDot > lastComma) s = s.Replace(",", "");
                else s = s.Replace(".", "");
            }
            return s.Replace(".", ",");
        }

        /// <summary>
        /// Cuts the date, order number and request total out of raw HTML into the ref parameters.
        /// It returns a table with one column per non-empty header cell and one row per body row,
        /// all as text.
        /// </summary>
        public DataTable elabora_html_wind3_orma(string codice_html, ref string data_richiesta, ref string numero_ordine, ref string totale_richiesta)
        {
            string pos_DataKeY = "Data: ";
            int pos_data = codice_html.IndexOf(pos_DataKeY);
            // The date is taken as the 10 characters right after "Data: ".
            string datax = codice_html.Substring(pos_data + pos_DataKeY.Length, 10);
            data_richiesta = datax;
            string pos_numOrd = "ng-reflect-router-link=\"/display/orders/" ;
            //Solo se No Credito
            int numero_ordine1 = codice_html.IndexOf(pos_numOrd);
           
            // Without the order router link the page is taken as a credit request, and its number
            // gets an "R" prefix.
            if (numero_ordine1 == -1)//Credito
            {
                string pos_K_Credito = "Richiesta - n.";
                int numero_esimo = codice_html.IndexOf(pos_K_Credito);
                // Substring with length 100 throws if fewer than 100 characters follow the marker.
                // The same holds for the other 100-character windows.
                string porzione_testo_dove_cercare = codice_html.Substring(numero_esimo, 100);
                int posi2 = porzione_testo_dove_cercare.IndexOf("\"");
                string numero_ordinex1 = porzione_testo_dove_cercare.Substring(0, posi2);
                numero_ordinex1 = numero_ordinex1.Replace(pos_K_Credito,"");
                numero_ordinex1 = numero_ordinex1.Replace(" ", "").Replace("\"", "");
                // For a window starting 'Richiesta - n. 456"', cutting at the first quote and
                // removing the marker and spaces gives "456", stored as "R456".
                numero_ordine = "R" + numero_ordinex1;
            }

            else//NON Credito
            {
                string porzione_testo_dove_cercare = codice_html.Substring(numero_ordine1, 100);
                int posi2 = porzione_testo_dove_cercare.IndexOf("</a>");
                int lunghezza = posi2 - pos_numOrd.Length;

                string numero_ordinex1 = porzione_testo_dove_cercare.Substring(pos_numOrd.Length, lunghezza);
                // From 'ng-reflect-router-link="/display/orders/789" _ngcontent-c5=""> 789 </a>',
                // removing the link prefix and cutting at </a> leaves '789" _ngcontent-c5=""> 789
                // '. Cutting from "_ngcontent-c", then from '>', and stripping spaces, quotes and
                // '>' gives "789".
                numero_ordine1 = numero_ordinex1.IndexOf("_ngcontent-c");
                numero_ordinex1 = numero_ordinex1.Substring(numero_ordine1);
                numero_ordine1 = numero_ordinex1.IndexOf(">");
                numero_ordinex1 = numero_ordinex1.Substring(numero_ordine1);
                numero_ordinex1 = numero_ordinex1.Replace(" ", "").Replace("\"", "").Replace(">","");
                numero_ordine = numero_ordinex1;
                
            }
            string pos_k2 = "Totale richiesta: €";
            int posone = codice_html.IndexOf(pos_k2);
            string porzione_testo_dove_cercarex = codice_html.Substring(posone, 100);
            int posidi = porzione_testo_dove_cercarex.IndexOf("</h1>");
            int lunghezj = posidi - pos_k2.Length;
            string totale_richiesta1 = porzione_testo_dove_cercarex.Substring(pos_k2.Length, lunghezj);
            // The chain removes closing-tag fragments, spaces and '<'. It also removes every
            // letter h. The remaining amount is returned without normalization.
            totale_richiesta1 = totale_richiesta1.Replace("</h1>", "").Replace("</h1", "").Replace("</h","").Replace("</","").Replace("h","").Replace(" ","").Replace("<","");
            totale_richiesta = totale_richiesta1;
            DataTable dt = new DataTable();
            // Header names come from the first "table class=" onward, between the first "<th " and
            // </thead>. "<thead>" does not match "<th " because the character after "th" differs.
            int pos_HTML_CODE = codice_html.IndexOf("table class=");

            string total_codice_html_code_html = codice_html.Substring(pos_HTML_CODE);
            int t1 = total_codice_html_code_html.IndexOf("<th ");
            int t2 = total_codice_html_code_html.IndexOf("</thead>");

            int len = t2 - t1;
            string sub_total_codice_html_code_html = total_codice_html_code_html.Substring(t1, len);
            // Each piece ends with a header cell's text, taken after its last '>'. For '<th
            // class="c">Prezzo sing.' that is "Prezzo sing.". A repeated name makes Columns.Add
            // throw.
            string[] split_1 = System.Text.RegularExpressions.Regex.Split(sub_total_codice_html_code_html, "</th>");
            foreach (string x1 in split_1)
            {
                int pos_richiesta = x1.LastIndexOf(">");
                string str_colon = x1.Substring(pos_richiesta+1);
                // Empty header texts are skipped, yet cells below are written by position, so the
                // page must have no blank header cells for values to land in the right column.
                if (!str_colon.Equals(""))
                {
                    dt.Columns.Add(str_colon);
                }
            }
            // Rows are cut from the first "<tr class" to the first "</tbody" and split on </tr>.
            int posttab = codice_html.IndexOf("<tr class");
            string posttab1 = codice_html.Substring(posttab);
            int posttab2 = posttab1.IndexOf("</tbody");
            
            string posttab_s1=posttab1.Substring(0, posttab2);
            string[] split3 = System.Text.RegularExpressions.Regex.Split(posttab_s1,"</tr>");
           
            foreach (string xx in split3)
            {
                if (xx.Length > 0)
                {
                    string[] split4 = System.Text.RegularExpressions.Regex.Split(xx, "</td>");
                    int cnt = 0;
                    DataRow dr = dt.NewRow();
                    foreach (string x in split4)
                    {
                        // A cell's value is the text after its last '">' up to the next '<'. For
                        // '<td class="x">5<' that is "5". Cells without '">' give an empty value.
                        int pos = x.LastIndexOf("\">");
                        string val = "";
                        if (pos != -1)
                        {
                            val = x.Substring(pos + 2);
                        }
                        int pos2 = val.IndexOf("<");
                        if (pos2 != -1)
                        {
                             val = val.Substring(0,pos2);
                        }
                        // cnt advances for every piece, written or not, so a cell's value goes to
                        // the column at the same position.
                        if (!val.Equals(""))
                        {
                            dr[cnt] = val;
                        }
                        cnt++;
                    }
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }
    }
}
