/*
 * Reads stock data for an article from MySQL: the quantity still open on supplier orders, the
 * latest inventory and reset rows up to a date, movement lists chosen by a type keyword, the
 * available IMEIs with their revalued cost, and checks for whether the article exists in the
 * catalogue or appears in any shop's documents. dammi_inordine and dammi_elenco_movimenti_art_
 * take an optional connection; when it is null they open a shop connection from obj_magazzino and
 * close only that one. Other methods open their own master or shop connection on each call. The
 * existence checks use the fields codice, esiste and ip_server and the shop list
 * elenco_negozi_tutti, which are declared elsewhere in the partial class.
 */
using System;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using AlraLix;
using VodaPcConnection;

namespace AlraLix
{
    public partial class articolo
    {

        /// <summary>
        /// metodo che dà in ordine un determinato articolo
        /// </summary>
        /// <param name="codice"></param>
        /// <returns></returns>
        public int dammi_inordine(string codice, daticentri obj_magazzino, MySqlConnection connessione)
        {
            // connessione_esterna is true only when the caller passed a connection. In that case
            // the connection is left open for the caller, and only a connection opened here is
            // closed at the end.
            bool connessione_esterna=false;

            // With a null connection, obj_magazzino must be non-null, because its ip and nomedb
            // choose the shop database.
            if (connessione==null)
                   connessione = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
               else
                   connessione_esterna = true;

            
                    MySqlCommand cmd = connessione.CreateCommand();
                    // Sums the quantity of every detail row of 'OF' documents for this code.
                    // Headers and details are joined on the pair (id = codiceordine, idcentro),
                    // which is the key used throughout this class.
                    string elenco = "  select sum(qta) as qta from dettagli_carscar as d join carscar as c on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where documento='OF' and codice=@codice";
                    cmd.CommandText = elenco;
                    cmd.Parameters.AddWithValue("@codice", codice);
                    

                    MySqlDataReader r3 = cmd.ExecuteReader();
                    int qtaord = 0;
                    // The aggregate returns one row. SUM over no rows gives NULL, which becomes 0,
                    // so an article that was never ordered skips the second query.
                    while (r3.Read())
                    {
                        qtaord = Convert.IsDBNull(r3["qta"]) ? 0 : Convert.ToInt32(r3["qta"]);
                    }
                    // The reader must be closed before cmd runs again, since one connection cannot
                    // have two open readers.
                    r3.Close();

                    if (qtaord > 0)
                    {
                        // Sums the quantities already delivered against those orders.
                        // documenti_ordini links each order (iddocmaster, idmaster) to the
                        // documents that loaded it (iddoccentro, idcentro), and only detail rows
                        // of those documents with the same code are counted.
                        elenco = "select sum(qta) as qta from dettagli_carscar as d join (select iddoccentro, idcentro from documenti_ordini where (iddocmaster, idmaster) in (select c.id, c.idcentro from carscar as c ";
                        elenco = elenco + " join dettagli_carscar as d on (c.id = d.codiceordine) and(c.idcentro = d.idcentro)  where c.documento = 'OF' and d.codice = @codice) ) as c on(c.iddoccentro = d.codiceordine) and(c.idcentro = d.idcentro) ";
                        elenco = elenco + " and codice = @codice";
                        // cmd is reused without clearing its parameters, so the @codice value
                        // bound for the first query also serves this one.
                        cmd.CommandText = elenco;
                        r3 = cmd.ExecuteReader();
                        int qtaca = 0;
                        while (r3.Read())
                        {
                            qtaca = Convert.IsDBNull(r3["qta"]) ? 0 : Convert.ToInt32(r3["qta"]);
                        }
                        // The result is ordered minus delivered: 10 ordered and 4 delivered return
                        // 6. The value is not clamped, so it goes negative if more was delivered
                        // than ordered.
                        qtaord = qtaord - qtaca;
                        r3.Close();
                    }

                // Only a connection opened in this method is closed here; a caller's connection is
                // left open.
                if (connessione_esterna==false)
                    connessione.Close();

                return qtaord;
        }
        /// <summary>
        /// metodo che dà gli ultimi inventari e gli ultimi azzeramenti fino ad una certa data
        /// </summary>
        public void dammi_ultimo_inventario_azzeramento_articoli(MySqlConnection connessione, String data_al, DataTable dt_inventari, DataTable dt_azzeramenti, String codice){

            // An empty date means up to today. The date string is later parsed with
            // Convert.ToDateTime, so it must be in a form that call accepts.
            if (data_al.Equals(""))
                data_al = DateTime.Now.ToString("dd/MM/yyyy");

            // Subquery a lists every detail row of 'INV' documents, with the timestamp also turned
            // into a yyyyMMddHHmmss string. Subquery b gets each code's latest timestamp in the
            // same string form. Joining on code and that string keeps only the rows of each code's
            // most recent inventory, and every row of that movement is kept.
            String query = "select a.* from (select codice,data_movimento as data_inventario,  \"\" + date_format(data_movimento, '%Y%m%d%H%i%s') as data_movimento, qta, costo_ultimo, imei, qta * costo_ultimo as valore from carscar as c join dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro "+
" where Documento = 'INV' and ";

            // The code filter is applied only to subquery a. Subquery b still groups every code,
            // but the join on codice drops the others.
            if (!codice.Equals(""))
                    query = query + " d.codice=@codice and ";

           // The upper bound is the date formatted as yyyyMMdd followed by the literal 235958, and
           // it is written into the SQL without quotes. Movements up to 23:59:58 of that day are
           // included.
           query = query + " data_movimento <= " + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + ") as a join (select codice, max(data_movimento), \"\" + date_format(max(data_movimento), '%Y%m%d%H%i%s') as data_movimento from carscar as c join dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro "+
" where Documento = 'INV' and data_movimento <= " + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + " GROUP BY codice) as b on a.codice = b.codice and a.data_movimento = b.data_movimento";

                    MySqlDataAdapter da_inv = new MySqlDataAdapter(query, connessione);
                    // @codice is bound even when the filter was not added; an unused parameter
                    // leaves the query unchanged.
                    da_inv.SelectCommand.Parameters.AddWithValue("@codice", codice);
                    // Rows are appended to the caller's tables, which are not cleared first. This
                    // method never opens a connection, so connessione must not be null.
                    da_inv.Fill(dt_inventari);

                // Same structure as the inventory query, for 'AZZ' documents, with the column
                // renamed data_azzeramento.
                query = "select a.* from (select codice,data_movimento as data_azzeramento,  \"\" + date_format(data_movimento, '%Y%m%d%H%i%s') as data_movimento, qta, costo_ultimo, imei, qta * costo_ultimo as valore from carscar as c join dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro "+
" where Documento = 'AZZ' and ";

            if (!codice.Equals(""))
                    query = query + " d.codice=@codice and ";

            query = query + "data_movimento <= " + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + ") as a join (select codice, max(data_movimento), \"\" + date_format(max(data_movimento), '%Y%m%d%H%i%s') as data_movimento from carscar as c join dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro "+
" where Documento = 'AZZ' and data_movimento <= " + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + " GROUP BY codice) as b on a.codice = b.codice and a.data_movimento = b.data_movimento";

                    // A new adapter is needed because the SQL text changed. The same code value is
                    // bound again.
                    da_inv = new MySqlDataAdapter(query, connessione);
                    da_inv.SelectCommand.Parameters.AddWithValue("@codice", codice);
                    da_inv.Fill(dt_azzeramenti);

        }
        /// <summary>
        /// metodo che dà tutti i movimenti dell'articolo
        /// </summary>
        /// <param name="codice"></param>
        /// <param name="tipo_mov"></param>
        /// <param name="obj_magazzino"></param>
        /// <param name="data_inventario"></param>
        /// <returns></returns>
        public DataTable dammi_elenco_movimenti_art_(string codice, string tipo_mov, daticentri obj_magazzino, string data_inventario, MySqlConnection connessione,String data_al)
        {
            // The returned table holds whatever columns the chosen branch selects, and those
            // columns differ from branch to branch.
            DataTable dt = new DataTable();
            string elenco = "";
            bool connessione_esterna = false;

            // A connection passed by the caller is not closed here. See connessione_esterna.
            try
            {
                if (connessione == null)
                    connessione = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                else
                    connessione_esterna = true;
                
                // tipo_mov is compared case-sensitively with fixed keywords. If it matches none,
                // elenco stays empty.
                if (tipo_mov.Equals("INVENTARIO"))
                {
                    if (data_al.Equals(""))
                        data_al = DateTime.Now.ToString("dd/MM/yyyy");

                    // Latest-inventory rows for display: unit cost and value are rounded to 2
                    // decimals and Fornitore is the fixed label INVENTARIO. Here data_inventario
                    // holds the formatted timestamp string, not the data_inventario argument.
                    elenco = "select a.* from (select c.operatore,c.note,costo_ultimo as prezzo,datadoc,data_movimento,codice,  \"\" + date_format(data_movimento, '%Y%m%d%H%i%s') as  data_inventario,numerodoc,causale,documento as tipodoc,qta, Round(costo_ultimo,2) as costo_ultimo, imei, Round(qta * costo_ultimo,2) as valore,\"INVENTARIO\" as Fornitore from carscar as c join dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro "+
" where Documento = 'INV' and ";

                    if (!codice.Equals(""))
                        elenco = elenco + " d.codice=@codice and ";

                    // The bound is the date followed by 235958, as in
                    // dammi_ultimo_inventario_azzeramento_articoli. The join compares the
                    // formatted data_inventario string with the maximum timestamp formatted the
                    // same way.
                    elenco = elenco + " data_movimento <= " + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + ") as a join (select codice, max(data_movimento), \"\" + date_format(max(data_movimento), '%Y%m%d%H%i%s') as data_movimento from carscar as c join dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro "+
" where Documento = 'INV' and data_movimento <= " + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + " GROUP BY codice) as b on a.codice = b.codice and a.data_inventario = b.data_movimento";
                }
                else
                    if (tipo_mov.Equals("AZZERAMENTO"))
                    {
                        // Same as the INVENTARIO branch, built on 'AZZ' documents with the label
                        // AZZERAMENTO.
                        if (data_al.Equals(""))
                            data_al = DateTime.Now.ToString("dd/MM/yyyy");

                         elenco = "select a.* from (select c.operatore,c.note,costo_ultimo as prezzo,datadoc,data_movimento,codice,  \"\" + date_format(data_movimento, '%Y%m%d%H%i%s') as  data_inventario,numerodoc,causale,documento as tipodoc,qta, Round(costo_ultimo,2) as costo_ultimo, imei, Round(qta * costo_ultimo,2) as valore,\"AZZERAMENTO\" as Fornitore from carscar as c join dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro "+
" where Documento = 'AZZ' and ";

                            if (!codice.Equals(""))
                                    elenco = elenco + " d.codice=@codice and ";

                             elenco = elenco + " data_movimento <= " + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + ") as a join (select codice, max(data_movimento), \"\" + date_format(max(data_movimento), '%Y%m%d%H%i%s') as data_movimento from carscar as c join dettagli_carscar as d on c.id = d.codiceordine and c.idcentro = d.idcentro "+
" where Documento = 'AZZ' and data_movimento <= " + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + " GROUP BY codice) as b on a.codice = b.codice and a.data_inventario = b.data_movimento";
                    }
                else
                    if (tipo_mov.Equals("ORDINATI"))
                    {
                        // Open supplier orders, one row per 'OF' document. qta is the amount
                        // ordered minus IFNULL(amount delivered, 0), and only documents with a
                        // positive remainder are kept. For example, 10 ordered and 3 delivered
                        // give qta 7 and valore 7 × costo_ultimo. The supplier name comes from
                        // anagrafica through pi. data_al and data_inventario are ignored.
                        elenco = "select \"\" as imei,doc.*,a.ragionesociale as Fornitore from ( select idcentro,pi,id,tipodoc,numerodoc,datadoc,ordinati-IFNULL(caricati,0) as qta,(ordinati-IFNULL(caricati,0))*costo_ultimo as valore,costo_ultimo as prezzo,note,causale,operatore from  ";
                        elenco += " (select pi,costo_ultimo,datadoc,tipodoc,numerodoc,note,causale,operatore,ordini.id,ordini.idcentro,ordini.qta as ordinati from "; 
                        elenco += " (select pi,d.costo_ultimo,datadoc,documento as tipodoc,numerodoc,c.note,causale,c.operatore,id,c.idcentro,sum(qta) as qta from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) ";
                        // The caricati subquery joins documenti_ordini to every document holding
                        // this code and sums per master order, so (iddocmaster, idmaster) can be
                        // matched to the order's (id, idcentro).
                        elenco = elenco + " and  (c.idcentro=d.idcentro) where c.documento='OF' and d.codice=@codice group by c.id,c.idcentro) as ordini) as ordini left join (select iddocmaster,idmaster,sum(qta) as caricati from documenti_ordini as d join (select id,c.idcentro,qta from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where codice=@codice ) as tutti  on (d.IDDocCentro=tutti.id) and (d.idcentro=tutti.idcentro) group by IDDocMaster,idmaster ) ";
                        elenco += " as caricati on (caricati.iddocmaster=ordini.id) and (caricati.idmaster=ordini.idcentro) where (ordinati-IFNULL(caricati,0))>0 ) as doc left join (select * from anagrafica  where tipo='FORNITORE') as a on doc.pi=a.PI";
                    }
                else
                    if (tipo_mov.Equals("IMPEGNATI"))
                    {
                                // Same remainder logic as ORDINATI, but over customer orders 'OC'
                                // or 'OCW' that are not cancelled and whose concluso is not
                                // 'PARZIALE'. The customer is matched on the (pi, cf) pair, and
                                // anagrafica is grouped by that pair so that one row is kept per
                                // customer.
                                elenco = "select \"\" as imei,doc.*,a.ragionesociale as Fornitore from ( select idcentro,pi,cf,id,tipodoc,numerodoc,datadoc,ordinati-IFNULL(caricati,0) as qta,(ordinati-IFNULL(caricati,0))*costo_ultimo as valore,costo_ultimo as prezzo,note,causale,operatore from  ";
                        elenco += " (select pi,cf,costo_ultimo,datadoc,tipodoc,numerodoc,note,causale,operatore,ordini.id,ordini.idcentro,ordini.qta as ordinati from ";
                        elenco += " (select pi,cf,d.costo_ultimo,datadoc,documento as tipodoc,numerodoc,c.note,causale,c.operatore,id,c.idcentro,sum(qta) as qta from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) ";
                        elenco = elenco + " and  (c.idcentro=d.idcentro) where c.annullato='NO' and (c.documento='OC' or c.documento='OCW')  and concluso<>'PARZIALE' and d.codice=@codice group by c.id,c.idcentro) as ordini) as ordini left join (select iddocmaster,idmaster,sum(qta) as caricati from documenti_ordini as d join (select id,c.idcentro,qta from carscar as c join dettagli_carscar as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) where codice=@codice ) as tutti  on (d.IDDocCentro=tutti.id) and (d.idcentro=tutti.idcentro) group by IDDocMaster,idmaster ) ";
                        elenco += " as caricati on (caricati.iddocmaster=ordini.id) and (caricati.idmaster=ordini.idcentro) where (ordinati-IFNULL(caricati,0))>0 ) as doc left join (select * from anagrafica  where tipo='CLIENTE' group by pi,cf)as a on (doc.pi, doc.cf) = (a.PI,a.cf)  ";
                    }
                else
                        if (tipo_mov.Equals("CARICATI"))
                        {
                            // A null obj_magazzino selects the query on carscar, and a
                            // caller-supplied connection is then required. Otherwise the query
                            // reads npuntocassa.vendite_elaborazione_dettagli, limited to that
                            // warehouse.
                            if (obj_magazzino == null)
                            {
                                elenco = "  select imei,b.idcentro,b.id,tipodoc,numerodoc,datadoc,qta,valore,prezzo,a.RagioneSociale as Fornitore,note,causale,operatore from ";
                                // Only movement types whose carico is not '=' are included. The
                                // carico character is put in front of the quantity, so '-' and 5
                                // give the text '-5'. qta is therefore a string column. Unit price
                                // is costo_ultimo minus scontov_ordine, and valore is the raw qta
                                // times that price.
                                elenco += "(select  d.imei,c.idcentro,c.id,documento as tipodoc,numerodoc,datadoc,c.operatore,Convert(concat(segno,qta) ,char) as qta,(qta*(costo_ultimo-scontov_ordine)) as valore,(costo_ultimo-scontov_ordine) as prezzo,pi,c.note,c.causale from (select  c.*,t.carico as segno from carscar as c join"; 
                                elenco += " (select * from tipo_movimenti where carico<>'=') as t on c.documento=t.codice) as c ";
                                elenco += " join dettagli_carscar as d on" ;               
                                elenco += " (c.id=d.codiceordine) and (c.idcentro=d.idcentro)" ;
                                elenco+= " where  codice=@codice" ;
                                // The lower bound is the data_inventario parameter. The upper
                                // bound is a quoted literal yyyyMMdd235958 built from data_al.
                                // Each bound is added only when its argument is non-empty.
                                if (!data_inventario.Equals(""))
                                    elenco+= " and data_movimento>=@data_inventario" ;
                                  if (!data_al.Equals(""))
                                    elenco+= " and data_movimento<='"+Convert.ToDateTime(data_al).ToString("yyyyMMdd235958")+"'" ;

                                // Rows are ordered by movement time inside the derived table, then
                                // joined to anagrafica so that the supplier name is added.
                                elenco+=" order by data_movimento asc) as b";
                                elenco+=" left join (select * from anagrafica  where tipo='FORNITORE') as a on b.pi=a.PI" ;
                            }
                            else
                            {
                                // Warehouse branch: valore is qta times (costo − sconto), with the
                                // same exclusion of carico '='. @magazzino is bound at the end
                                // from obj_magazzino.magazzino.
                                elenco = "select imei,id,idcentro,documento as tipodoc,numerodoc,datadoc, qta,(qta*(costo-sconto)) as valore,(costo-sconto) as prezzo from npuntocassa.vendite_elaborazione_dettagli as v join npuntocassa.tipo_movimenti as t on v.documento=t.codice where t.carico <> '=' and v.codice = @codice ";
                                if (!data_inventario.Equals(""))
                                    elenco += " and data_movimento>=@data_inventario";
                                if (!data_al.Equals(""))
                                    elenco += " and data_movimento<='" + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + "'";
                                elenco +=" and magazzino = @magazzino order by data_movimento asc";
                                // Only when no end date is given, the rows are joined to carscar
                                // to add note, causale, operatore and pi, and then the supplier
                                // name. The inner join drops rows that have no matching carscar
                                // header. With an end date, those columns are absent.
                                if (data_al.Equals(""))
                                {
                                    elenco = "select tutto.*,a.ragionesociale as fornitore from (select tutto.*,c.note,c.causale,c.operatore,c.pi from (" + elenco + ") as tutto join carscar as c on tutto.id = c.id and tutto.idcentro = c.idcentro) as tutto left join (select * from anagrafica where tipo='FORNITORE') as a on tutto.pi=a.pi ";
                                }
                            }
                        }
                    else
                            if (tipo_mov.Equals("SCARICATI"))
                            {
                                // Without a warehouse, outgoing movements come from carscar
                                // headers whose type has scarico other than '='. They are limited
                                // by the optional dates and joined to this code's detail rows.
                                if (obj_magazzino == null)
                                {

                                    elenco = "select  d.imei,c.docstampato,c.idcentro,c.id,documento as tipodoc,numerodoc,datadoc,";
                                    // The signed quantity is the scarico character followed by the
                                    // quantity, so '-' and 3 give -3. The exception is an 'RC' row
                                    // that already has a negative quantity at a centre other than
                                    // 0, which keeps its quantity unchanged.
                                    elenco += " IF( documento ='RC' AND qta<0 and c.idcentro<>0, qta, convert(concat(c.scarico,qta),signed integer )) AS qta ,";
                                    // The unit price spreads the line discount over the quantity.
                                    // For example, prezzo 10, sconto 2 and qta 4 give 9.5, and
                                    // with scarico '-' the valore is -38.
                                    elenco += " round(((concat(c.scarico,qta))*(prezzo-(d.sconto/qta))),2) as valore,round((prezzo-(d.sconto/qta)),2) as prezzo, c.note,c.causale from";
                                    elenco += " (select c.id,c.idcentro,c.annullato,c.datadoc,c.data_movimento,c.docstampato,c.documento,c.numerodoc,c.note,c.causale,t.scarico from carscar as c join tipo_movimenti as t on c.documento=t.codice where t.scarico<>'='";
                                    if (!data_inventario.Equals(""))
                                        elenco += " and data_movimento>=@data_inventario";
                                    if (!data_al.Equals(""))
                                        elenco += " and data_movimento<='" + Convert.ToDateTime(data_al).ToString("yyyyMMdd235958") + "'";

                                    elenco += ") as c ";
                                    elenco += " join (select codice,imei,qta,prezzo,sconto,codiceordine,idcentro from dettagli_carscar where codice=@codice) as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro)";
                                    // Rows are kept if they belong to centre '0', are negative
                                    // 'RC' rows whose document is listed in rc, are positive 'CO'
                                    // rows that are not cancelled, are 'DDT' rows with causale
                                    // 'AS', or are any 'ST' row. They are sorted newest first.
                                    elenco+=" where (  c.idcentro='0' or (documento ='RC' AND qta < 0 and  codiceordine in (select idcarscar from rc )) or (documento = 'CO' and annullato = 'NO' and qta>0) or (documento = 'DDT' and causale = 'AS') or (documento = 'ST') ";
                                    elenco +=   ") order by datadoc desc";
                                }
                                else
                                {
                                    // Warehouse branch: 'RC' rows are always negative and other
                                    // types take the scarico sign. The LEFT JOIN together with the
                                    // explicit 'CO' or 'RC' test keeps those documents even
                                    // without a matching type. The discount is divided by
                                    // abs(qta), so the unit price does not flip sign.
                                    elenco = "select id,idcentro,tipodoc,numerodoc,datadoc,imei,qta,round((prezzo-(sconto/abs(qta))),2) as prezzo,round((qta*(prezzo-(sconto/abs(qta)))),2) as valore from (select id, idcentro, documento as tipodoc, numerodoc, datadoc, imei,if (documento = 'RC',concat('-', abs(qta)),concat(t.scarico, abs(qta))) as qta,v.prezzo,v.sconto from npuntocassa.vendite_elaborazione_dettagli as v LEFT JOIN npuntocassa.tipo_movimenti as t on v.documento = t.codice where(documento = 'CO' or documento = 'RC' or t.SCARICO <> '=') and v.codice = @codice and magazzino = @magazzino";
                                    if (!data_inventario.Equals(""))
                                            elenco += " and data_movimento>= @data_inventario";
                                    if (!data_al.Equals(""))
                                            elenco += " and data_movimento<= '" + Convert.ToDateTime(data_al).ToString("yyyyMMdd235959") + "'";
                                   elenco += ") as tutto";
                                   // As in CARICATI, without an end date the rows are enriched
                                   // from carscar with DocStampato, note and causale, and rows
                                   // with no header are dropped.
                                   if (data_al.Equals(""))
                                   {
                                       elenco = "select tutto.*,c.DocStampato,c.note,c.causale from (" + elenco + ") as tutto join carscar as c on tutto.id = c.id and tutto.idcentro = c.idcentro";
                                   }
                                }

                            }

                MySqlDataAdapter da = new MySqlDataAdapter(elenco, connessione);
                // @codice and @data_inventario are always bound, even when a branch does not use
                // them. @magazzino is bound only with a warehouse, which matches the branches that
                // reference it.
                da.SelectCommand.Parameters.AddWithValue("@codice", codice);
                da.SelectCommand.Parameters.AddWithValue("@data_inventario", data_inventario);
                if (obj_magazzino != null)
                    da.SelectCommand.Parameters.AddWithValue("@magazzino", obj_magazzino.magazzino);
                    da.Fill(dt);
                // Only a connection opened in this method is closed; a caller's connection stays
                // open.
                if (connessione_esterna==false)
                    connessione.Close();

                } catch (Exception ex) { Console.Error.WriteLine(ex.Message);throw ex;}

            return dt;
        }
        /// <summary>
        /// metodo che dà la lista di imei disponibili
        /// </summary>
        /// <param name="codart"></param>
        /// <param name="obj_magazzino"></param>
        /// <returns></returns>
        public DataTable dammi_elenco_imei_dispo(string codart, daticentri obj_magazzino) {
            DataTable dt = new DataTable();
            string elenco = "";


            try
            {
                // Opens a dedicated shop connection from obj_magazzino, which is closed after the
                // fill.
                MySqlConnection con = new Connessione().connect_shop(obj_magazzino.ip, obj_magazzino.nomedb);
                MySqlCommand cmd = con.CreateCommand();
                // Inner part: distinct IMEIs in imei_caricati with stato '1' for this code, whose
                // loading document (id_doc_carico, idcentro_carico, codice) matches a detail row
                // of an 'INV' document or of a type with carico '+' or scarico '-'.
                elenco = "select d.*,IFNULL(i.importo,0) as rivalutazione,(d.costo_ultimo+IFNULL(i.importo,0)) as costofinale from  (select distinct i.imei,d.costo_ultimo,d.codice from imei_caricati as i join (select d.* from carscar as c join dettagli_carscar  as d on (c.id=d.codiceordine) and (c.idcentro=d.idcentro) ";
                elenco = elenco + " where documento='INV' or documento in (select codice FROM tipo_movimenti where (carico='+' or scarico='-') and d.codice=@codart)";
                elenco = elenco + " )as d on (i.id_doc_carico=d.CodiceOrdine) and (i.idcentro_carico=d.idcentro) and (i.codice=d.codice) where stato='1'  and i.codice=@codart"; 

                    // Revaluations are added with a left join. rivalutazione is 0 when there is
                    // none, and costofinale is cost plus revaluation, so 100 and 15 give 115.
                    // Grouping by imei returns one row per IMEI.
                    elenco+= " ) as d left join imei_rivalutati as i on d.codice=i.codice and d.imei=i.imei group by imei";
                MySqlDataAdapter da = new MySqlDataAdapter(elenco, con);
                da.SelectCommand.Parameters.AddWithValue("@codart", codart);
                da.Fill(dt);
                con.Close();
            
            } catch (Exception ex) { Console.Error.WriteLine(ex.Message);throw ex;}

            return dt;
        }
        /// <summary>
        /// metodo che controlla se l'articolo esiste
        /// </summary>
        /// <returns></returns>
        public bool articolo_esistente() {

            MySqlConnection con = null;
         
              


            string elenco = "";
            bool ritorno = false;
            try
            {

                // Looks the article up in the master database at ip_server, not in a shop
                // database.
                con = new Connessione().connect_master(ip_server);


                // Three lookups run in order, and each later one runs only while nothing has been
                // found: exact Codice, then CodiceBarre matched with LIKE, then an EAN in
                // ean_articoli. Because LIKE is used, wildcard characters in codice act as
                // patterns.
                elenco = "select * from articolo where Codice=@codice";

                MySqlCommand cmd = new MySqlCommand(elenco, con);
                cmd.Parameters.AddWithValue("@codice", codice);
                MySqlDataReader r3 = cmd.ExecuteReader();

                while (r3.Read())
                {
                    // A hit sets both the esiste field and the return value. The method never sets
                    // esiste to false, so if it is already true the fallback lookups are skipped.
                    esiste = true;
                    ritorno = true;
                }


                if (!esiste)
                {
                    // The previous reader is closed before a new command runs on the same
                    // connection.
                    r3.Close();
                    elenco = "select * from articolo where CodiceBarre like @codice";
                    cmd = new MySqlCommand(elenco, con);
                    cmd.Parameters.AddWithValue("@codice", codice);
                    r3 = cmd.ExecuteReader();

                    if (r3.HasRows)
                    {
                        esiste = true;
                        ritorno = true;
                    }
                    else
                    {
                        r3.Close();
                        elenco = "select * from articolo as a join ean_articoli as e on a.codice=e.codice where e.ean=@codice";
                        cmd = new MySqlCommand(elenco, con);
                        cmd.Parameters.AddWithValue("@codice", codice);
                        r3 = cmd.ExecuteReader();

                        if (r3.HasRows)
                        {
                            esiste = true;
                            ritorno = true;
                        }
                    }
                }
                    // Closes the reader of whichever lookup ran last, then the master connection.
                    r3.Close();
                    con.Close();


            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return ritorno;
        }

        /// <summary>
        /// metodo che cerca l'articolo associato a un codice o a un codice a barre (aggiunge eventualmente il codice a barre)
        /// </summary>
        /// <param name="codice"></param>
        /// <param name="codicebarre"></param>
        /// <param name="aggiungi_codice"></param>
        /// <returns></returns>
        public string articolo_associato_acodice(string codice,string codicebarre,bool aggiungi_codice) {

            // Returns an empty string when neither argument matches any article.
            string codiceprincipale = "";


            MySqlConnection con = new Connessione().connect_master(ip_server);
            MySqlCommand cmd = con.CreateCommand();


            // codice is matched only against an article's CodiceBarre or its extra EANs, never
            // against the article code itself. If several rows match, the last one read wins.
            if (!codice.Equals(""))
            {

                string elenco = "select a.codice as codice_principale from articolo as a left join ean_articoli as e on a.codice=e.codice where a.codicebarre=@codice or ";
                elenco = elenco + "  e.ean=@codice";
                cmd.CommandText = elenco;
                // The command is reused, so old parameters are cleared before each lookup binds
                // its own.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@codice", codice);

                MySqlDataReader r3 = cmd.ExecuteReader();

                while (r3.Read())
                {
                    codiceprincipale = Convert.IsDBNull(r3["codice_principale"]) ? "" : Convert.ToString(r3["codice_principale"]);
                }

                r3.Close();

                // When a main code is found and aggiungi_codice is true, aggiungi_ean is called
                // with that main code and the searched value. The connection is still open at that
                // point.
                if (!codiceprincipale.Equals("") & aggiungi_codice)
                {
                    aggiungi_ean(codiceprincipale,codice);
                }

            }

            // The barcode lookup runs second. When it finds a row it overwrites the result of the
            // codice lookup. When it finds nothing, the earlier result is kept.
            if (!codicebarre.Equals(""))
            {

                string elenco = "select a.codice as codice_principale from articolo as a left join ean_articoli as e on a.codice=e.codice where a.codicebarre=@codicebarre or ";
                elenco = elenco + " e.ean=@codicebarre";
                cmd.CommandText = elenco;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@codicebarre", codicebarre);
                MySqlDataReader r3 = cmd.ExecuteReader();

                while (r3.Read())
                {
                    codiceprincipale = Convert.IsDBNull(r3["codice_principale"]) ? "" : Convert.ToString(r3["codice_principale"]);
                }

                r3.Close();
                if (!codiceprincipale.Equals("") & aggiungi_codice)
                {
                    aggiungi_ean(codiceprincipale, codicebarre);
                }

            }


           con.Close();
            return codiceprincipale;
        }

        /// <summary>
        /// metodo che chiude la connessione di un articolo
        /// </summary>
        public void destroy_articolo() {
            // Closes the connessione_magazzino field.
            connessione_magazzino.Close();
        }

        /// <summary>
        /// Tells whether any shop in elenco_negozi_tutti has at least one detail row for this
        /// article's codice.
        /// </summary>
        public bool vendita_articolo_esistente()
        {
            DataTable elenco_utility = new DataTable();
            MySqlConnection con = null;
            string query = "";
            bool ritorno = false;
            elenco_utility = elenco_negozi_tutti;

            // Each row gives a shop's iplocal and Nomedb. Setting i to Rows.Count after a hit ends
            // the loop at the first shop that has the code.
            for (int i = 0; i < elenco_utility.Rows.Count; i++)
            {
                try
                {
                    con = new Connessione().connect_shop(elenco_utility.Rows[i]["iplocal"].ToString(), elenco_utility.Rows[i]["Nomedb"].ToString());


                    query = "select * from dettagli_carscar where Codice=@codice";

                    MySqlCommand cmd = new MySqlCommand(query, con);
                    cmd.Parameters.AddWithValue("@codice", codice);
                    MySqlDataReader r3 = cmd.ExecuteReader();
                    // Only the presence of a row matters, so the reader is never read.
                    if (r3.HasRows)
                    {
                        ritorno = true;
                        i = elenco_utility.Rows.Count;
                    }
                }
                catch (Exception ex)
                {
                    // An error from any shop stops the scan and reaches the caller.
                    throw ex;
                }
                finally
                {

                    // Each shop's connection is closed before the next shop is tried, including
                    // after a hit.
                    if (con.State == System.Data.ConnectionState.Open)
                    {
                        con.Close();
                    }
                }

            }
            return ritorno;

        }
    }
}
