/*
 * Builds MySQL SELECT text from the public filter fields and runs it on the server given to the
 * constructor, returning sales detail rows as a DataTable. Callers set the fields first and then
 * call one of the dammi_ methods. Each method reads the fields when it is called, so one instance
 * can be reused after changing them. dammi_vendite nests a base query on
 * vendite_elaborazione_dettagli inside optional joins with articolo, contatti and carscar. The
 * other three methods run fixed queries narrowed only by dates and, in two of them, store ids;
 * string values are passed through MySqlHelper.EscapeString before being placed in the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using System.Data;

namespace AlraLix.vendite_precalcolate
{
    /// <summary>
    /// Holds one search. An empty string or empty list means no filter on that field, and each
    /// like_ flag switches its field from an exact match to a '%value%' substring match.
    /// </summary>
    public class vendite_ricerca
    {
        DataTable elenco_negozi_tutti = new DataTable();
        /// <summary>
        /// Passed to connect_master each time a query runs.
        /// </summary>
        string ip_server = "";

        /// <summary>
        /// da and a go through Convert.ToDateTime, so a non-empty value that does not parse throws
        /// before any query is sent.
        /// </summary>
        public string da = "";
        public string a = "";
        /// <summary>
        /// negozi is matched by name against magazzino in dammi_vendite, while idnegozi is matched
        /// against idcentro in the two methods that use it.
        /// </summary>
        public List<string> negozi = new List<string>();
        public List<int> idnegozi = new List<int>();

        /// <summary>
        /// Read only by dammi_vendite: 1 keeps rows with target=0, 2 keeps unloading movement types
        /// and skips the carscar join, and 3 keeps loading movement types.
        /// </summary>
        public int tipo_ricerca = 0;

        public List<string> codici_articolo = new List<string>();
        public bool like_codici = false;

        /// <summary>
        /// Codes CO and FC, in any case, are handled specially by dammi_vendite; any other code is
        /// matched against documento directly.
        /// </summary>
        public List<string> documenti = new List<string>();
        public bool like_documento=false;

        public string descrizione = "";
        public bool like_descrizione = false;

        public string target = "";
        public bool like_target = false;

        public string servizio_target = "";
        public bool like_serviziotarget = false;

        public string pista_target = "";
        public bool like_pistatarget = false;

        public string promozione = "";
        public bool like_promozioni = false;

        public string sottopromozione = "";
        public bool like_sottopromozioni = false;

        /// <summary>
        /// These five fields have no like_ flag; each non-empty one is always a substring match.
        /// </summary>
        public string imei = "";
        public string sim = "";
        public string numtel = "";
        public string fatturads = "";
        public string clientepda = "";

        public string note = "";
        public bool ricerca_note = false;

        /// <summary>
        /// Any non-empty entry in these three lists wraps the base query in a join with articolo.
        /// </summary>
        public List<int> gruppi = new List<int>();
        public List<int> sottogruppi = new List<int>();
        public List<string> marche = new List<string>();

        /// <summary>
        /// Used only in the carscar subquery, so it has no effect when tipo_ricerca is 2 or
        /// solovendite is true.
        /// </summary>
        public string fornitore = "";
        public bool like_fornitore = false;

        public string cliente = "";
        public bool like_cliente = false;

        public string codice_fiscale = "";

        /// <summary>
        /// Operator ids are numbers, so they are appended without quotes or escaping.
        /// </summary>
        public List<int> operatori = new List<int>();

        public vendite_ricerca(string ipserver,DataTable negozi_tutti)
        {
            ip_server = ipserver;
            elenco_negozi_tutti = negozi_tutti;
        }

        /// <summary>
        /// Accumulates " and ..." clauses in parziale and strips the first "and" to form the base
        /// query. It then wraps that query in up to three joins, from the innermost out: articolo,
        /// contatti, carscar. dt_tipo_movimenti is read only for tipo_ricerca 2 and 3 and must then
        /// have the columns scarico, carico and codice.
        /// </summary>
        public DataTable dammi_vendite(bool solovendite, DataTable dt_tipo_movimenti)
        {
            // The trailing "where " is removed at the end when no clause is added.
            string prem = "select * from vendite_elaborazione_dettagli where ";
            string parziale = "";
            string select = "";

            // ToString("yyyyMMdd") yields an eight-digit value that is placed unquoted and
            // compared with datadoc.
            if (!da.Equals(""))
                parziale +=" and datadoc>=" + Convert.ToDateTime(da).ToString("yyyyMMdd");

            if (!a.Equals(""))
                parziale += " and datadoc<=" + Convert.ToDateTime(a).ToString("yyyyMMdd");

            // For example, negozi ["A","B"] gives " and (magazzino='A' or magazzino='B')". The
            // parenthesis opens at i == 0 and closes after the last entry, so an empty list adds
            // nothing.
            for (int i = 0; i < negozi.Count; i++)
            {
                if (i == 0)
                    parziale += " and (magazzino='" + MySqlHelper.EscapeString(negozi[i]) + "'";
                else
                    parziale += " or magazzino='" + MySqlHelper.EscapeString(negozi[i]) + "'";

                if ((i + 1) == negozi.Count)
                    parziale += ")";
            }

            for (int i = 0; i < operatori.Count; i++)
            {
                if (i == 0)
                    parziale += " and (idoperatore=" + operatori[i].ToString();
                else
                    parziale += " or idoperatore="+operatori[i].ToString();

                if ((i + 1) == operatori.Count)
                    parziale += ")";
            }

            // "target=0" is added once, together with the opening parenthesis at i == 0, so every
            // code match is limited to target=0 rows.
            for (int i = 0; i < codici_articolo.Count; i++)
            {
                if (like_codici)
                {
                    if (i == 0)
                        parziale += " and target=0 and (codice like '%" + MySqlHelper.EscapeString(codici_articolo[i]) + "%'";
                    else
                        parziale += " or codice like '%" + MySqlHelper.EscapeString(codici_articolo[i]) + "%'";

                    if ((i + 1) == codici_articolo.Count)
                        parziale += ")";
                }
                else
                {
                    if (i == 0)
                        parziale += " and target=0 and (codice='" + MySqlHelper.EscapeString(codici_articolo[i]) + "'";
                    else
                        parziale += " or codice='" + MySqlHelper.EscapeString(codici_articolo[i]) + "'";

                    if ((i + 1) == codici_articolo.Count)
                        parziale += ")";
                }
            }

            for (int i = 0; i < documenti.Count; i++)
            {
                // CO and FC become a documento plus fattura pair. Each branch tests i == 0 and the
                // last index itself, so mixed lists still share one parenthesised OR group.
                if (!documenti[i].Equals("CO", StringComparison.OrdinalIgnoreCase) && !documenti[i].Equals("FC", StringComparison.OrdinalIgnoreCase))
                {
                    if (like_documento)
                    {
                        if (i == 0)
                            parziale += " and (documento like '%" + MySqlHelper.EscapeString(documenti[i]) + "%'";
                        else
                            parziale += " or documento like '%" + MySqlHelper.EscapeString(documenti[i]) + "%'";

                        if ((i + 1) == documenti.Count)
                            parziale += ")";
                    }
                    else
                    {
                        if (i == 0)
                            parziale += " and (documento='" + MySqlHelper.EscapeString(documenti[i]) + "'";
                        else
                            parziale += " or documento='" + MySqlHelper.EscapeString(documenti[i]) + "'";

                        if ((i + 1) == documenti.Count)
                            parziale += ")";
                    }
                }
                else
                {
                    // FC is stored as documento CO with fattura=1, and plain CO means fattura=0.
                    // For example, ["CO","FC"] gives " and ((documento='CO' and fattura=0) or
                    // (documento='CO' and fattura=1))". The entry in the caller's list is
                    // rewritten to CO.
                    int tipo = 0;
                    if (documenti[i].Equals("FC", StringComparison.OrdinalIgnoreCase))
                    {
                        tipo = 1;
                        documenti[i] = "CO";
                    }

                    if (i == 0)
                        parziale += " and ((documento='" + MySqlHelper.EscapeString(documenti[i]) + "' and fattura=" + tipo.ToString()+ ")";
                    else
                        parziale += " or (documento='" + MySqlHelper.EscapeString(documenti[i]) + "' and fattura=" + tipo.ToString()+ ")";

                    if ((i + 1) == documenti.Count)
                        parziale += ")";
                }
            }

            // descrizione searches the descrizione column of target=0 rows, while target below
            // searches the same column of target=1 rows.
            if(!descrizione.Equals("") && like_descrizione)
                parziale += " and target=0 and descrizione like '%" + MySqlHelper.EscapeString(descrizione) + "%'";
            else if (!descrizione.Equals("") && !like_descrizione)
                parziale += " and target=0 and descrizione = '" + MySqlHelper.EscapeString(descrizione) + "'";

            if (!target.Equals("") && like_target)
                parziale += " and target=1 and descrizione like '%" + MySqlHelper.EscapeString(target) + "%'";
            else if (!target.Equals("") && !like_target)
                parziale += " and target=1 and descrizione = '" + MySqlHelper.EscapeString(target) + "'";

            // servizio_target and pista_target also add target=1, so combining them with a
            // target=0 filter gives contradictory conditions.
            if (!servizio_target.Equals("") && like_serviziotarget)
                parziale += " and target=1 and servizio_target like '%" + MySqlHelper.EscapeString(servizio_target) + "%'";
            else if (!servizio_target.Equals("") && !like_serviziotarget)
                parziale += " and target=1 and servizio_target = '" + MySqlHelper.EscapeString(servizio_target) + "'";

            if (!pista_target.Equals("") && like_pistatarget)
                parziale += " and target=1 and gruppo_target like '%" + MySqlHelper.EscapeString(pista_target) + "%'";
            else if (!pista_target.Equals("") && !like_pistatarget)
                parziale += " and target=1 and gruppo_target = '" + MySqlHelper.EscapeString(pista_target) + "'";

            if (!promozione.Equals("") && like_promozioni)
                parziale += " and promozione like '%" + MySqlHelper.EscapeString(promozione) + "%'";
            else if (!promozione.Equals("") && !like_promozioni)
                parziale += " and promozione = '" + MySqlHelper.EscapeString(promozione) + "'";

            if (!sottopromozione.Equals("") && like_sottopromozioni)
                parziale += " and sottopromozione like '%" + MySqlHelper.EscapeString(sottopromozione) + "%'";
            else if (!sottopromozione.Equals("") && !like_sottopromozioni)
                parziale += " and sottopromozione = '" + MySqlHelper.EscapeString(sottopromozione) + "'";

            // Group, subgroup and brand filters apply to articolo rows, so the base query is also
            // limited to target=0.
            if (marche.Count > 0 || gruppi.Count > 0 || sottogruppi.Count > 0)
                parziale += " and target=0";

            if (!imei.Equals(""))
                parziale += " and imei like '%" + MySqlHelper.EscapeString(imei) + "%'";

            // The SIM value is searched in both the sim and imei columns.
            if (!sim.Equals(""))
                parziale += " and (sim like '%" + MySqlHelper.EscapeString(sim) + "%' or imei like '%" + MySqlHelper.EscapeString(sim) + "%')";

            if (!numtel.Equals(""))
                parziale += " and numtel like '%" + MySqlHelper.EscapeString(numtel) + "%'";

            if (!fatturads.Equals(""))
                parziale += " and fatturads like '%" + MySqlHelper.EscapeString(fatturads) + "%'";

            if (!clientepda.Equals(""))
                parziale += " and clientepda like '%" + MySqlHelper.EscapeString(clientepda) + "%'";

            if (!note.Equals(""))
                parziale += " and note_riga like '%" + MySqlHelper.EscapeString(note) + "%'";

            if (tipo_ricerca == 1)
            {
                parziale += " and target=0";
            }
            else if (tipo_ricerca == 2)
            {
                // DataTable.Select filters the in-memory table with its own expression syntax, not
                // SQL. Each matching row's codice becomes an entry in the IN list, together with
                // tr=0.
                System.Data.DataRow[] righeSelected = dt_tipo_movimenti.Select("scarico='+' or scarico='-'");
                // If no movement type matches, no document restriction is added at all.
                if (righeSelected.Length > 0)
                {
                    parziale += " and tr=0 and documento in (";
                    for (int i = 0; i < righeSelected.Length; i++)
                    {
                        parziale += "'" + MySqlHelper.EscapeString(righeSelected[i]["codice"].ToString()) + "'";
                        if ((i+1) < righeSelected.Length)
                            parziale += ",";
                    }
                    parziale += ")";
                }
            }
            else if (tipo_ricerca == 3)
            {
                // Same construction as case 2, but for codes whose carico is '+', limited to
                // target=0.
                System.Data.DataRow[] righeSelected = dt_tipo_movimenti.Select("carico='+'");
                if (righeSelected.Length > 0)
                {
                    parziale += " and target=0 and documento in (";
                    for (int i = 0; i < righeSelected.Length; i++)
                    {
                        parziale += "'" + MySqlHelper.EscapeString(righeSelected[i]["codice"].ToString()) + "'";
                        if ((i + 1) < righeSelected.Length)
                            parziale += ",";
                    }
                    parziale += ")";
                }
            }
            

            select = "";
            if (parziale.Equals(""))
            {
                // With no filters, "select * from vendite_elaborazione_dettagli where " becomes
                // the same text without "where".
                select = prem.Replace("where","");
            }
            else
            {
                // Trim removes the leading space and Remove(0, 3) drops the first "and". For
                // example, " and datadoc>=X and idoperatore=5" becomes " datadoc>=X and
                // idoperatore=5".
                parziale = parziale.Trim().Remove(0, 3);
                select = prem + parziale;
            }

            string sel = "";
            // The base query becomes the inner v of a join with articolo on codice, and the result
            // gains the article's famiglia, categoria and marca as gruppo, sottogruppo and marca.
            if (!(gruppi.Count <= 0 && sottogruppi.Count <= 0 && marche.Count<=0))
            {
                string logico="";
                sel = "select v.*,a.famiglia as gruppo,a.categoria as sottogruppo,a.marca from (select * from articolo where ";
                // Groups, subgroups and brands each form one OR group, and the groups are ANDed
                // together.
                for (int i = 0; i < gruppi.Count; i++)
                {
                    if (i == 0)
                        logico += " and (idgruppo=" + gruppi[i].ToString();
                    else
                        logico += " or idgruppo=" + gruppi[i].ToString();
                        
                }

                if (gruppi.Count > 0)
                    logico += ")";

                for (int i = 0; i < sottogruppi.Count; i++)
                {
                    // This clause has no leading space, but Trim at the strip step makes both
                    // forms lose their first three characters.
                    if (i == 0)
                        logico += "and (idsottogruppo=" + sottogruppi[i].ToString();
                    else
                        logico += " or idsottogruppo=" + sottogruppi[i].ToString();
                }

                if (sottogruppi.Count > 0)
                    logico += ")";

                for (int i = 0; i < marche.Count; i++)
                {
                    if (i == 0)
                        logico += " and (marca='" + MySqlHelper.EscapeString(marche[i]) + "'";
                    else
                        logico += " or marca='" + MySqlHelper.EscapeString(marche[i]) + "'";
                }

                if (marche.Count > 0)
                    logico += ")";

                // At least one list is non-empty here, so logico always starts with "and" before
                // the strip.
                logico = logico.Trim().Remove(0, 3);
                // For example, gruppi [4] gives "... from (select * from articolo where
                // (idgruppo=4)) as a join (base query) as v on a.codice=v.codice".
                sel += logico + ") as a join ("+ select + ") as v on a.codice=v.codice";
            }
            else
                sel = select;

            // Wraps the current query in a join with contatti on idcontatto and idcentro_contatto.
            // Name and tax code are both required when both are set.
            if (!cliente.Equals("") || !codice_fiscale.Equals(""))
            {
                string selcontatti = "select c.cliente,c.cf as cf_contatto,c.pi as pi_contatto,c.cellulare as cellulare_contatto,v.* from (select concat(nome,' ',cognome) as cliente,cf,pi,cellulare,id,idcentro from contatti where ";
                if(!cliente.Equals(""))
                {
                    // The name match runs on "nome cognome" joined by a space, so a value like
                    // "Rossi Mario" does not match the reversed order.
                    selcontatti += " concat(nome,' ',cognome) like '%" + MySqlHelper.EscapeString(cliente) + "%'";
                    if(!codice_fiscale.Equals(""))
                        selcontatti += " and ";
                }

                if (!codice_fiscale.Equals(""))
                {
                    // codice_fiscale is matched against either the cf or the pi column.
                    selcontatti += " (cf like '%" + MySqlHelper.EscapeString(codice_fiscale) + "%' or pi like '%" + MySqlHelper.EscapeString(codice_fiscale) + "%')";
                }
                selcontatti += ") as c ";

                sel = selcontatti + " join (" + sel + ") as v on v.idcontatto=c.id and v.idcentro_contatto=c.idcentro";
            }

            // The outermost join adds carscar header fields (causale, mag_da, mag_a,
            // c_ragionesociale) keyed by id and idcentro. It repeats the date, shop and document
            // filters on carscar itself.
            if (tipo_ricerca != 2&& !solovendite)
            {
                string selcarscar = " (select id,idcentro,causale,mag_da,mag_a,c_ragionesociale from carscar where ";
                string lcarscar = "";
                if (!fornitore.Equals(""))
                {
                    // Exact mode compares the supplier code, and like mode searches the company
                    // name instead.
                    if (!like_fornitore)
                        lcarscar += "and c_codice_cliente='" + MySqlHelper.EscapeString(fornitore) + "'";
                    else
                        lcarscar += "and  c_ragionesociale like '%" + MySqlHelper.EscapeString(fornitore) + "%'";
                }

                if (!da.Equals(""))
                    lcarscar+=" and datadoc>=" + Convert.ToDateTime(da).ToString("yyyyMMdd");

                if (!a.Equals(""))
                    lcarscar += " and datadoc<=" + Convert.ToDateTime(a).ToString("yyyyMMdd");

                for (int i = 0; i < negozi.Count; i++)
                {
                    if (i == 0)
                        lcarscar += " and (magazzino='" + MySqlHelper.EscapeString(negozi[i]) + "'";
                    else
                        lcarscar += " or magazzino='" + MySqlHelper.EscapeString(negozi[i]) + "'";

                    if ((i + 1) == negozi.Count)
                        lcarscar += ")";
                }

                // FC entries have already been rewritten to CO above and there is no fattura split
                // here, so FC and CO both match documento='CO' in carscar.
                for (int i = 0; i < documenti.Count; i++)
                {
                    if (like_documento)
                    {
                        if (i == 0)
                            lcarscar += " and (documento like '%" + MySqlHelper.EscapeString(documenti[i]) + "%'";
                        else
                            lcarscar += " or documento like '%" + MySqlHelper.EscapeString(documenti[i]) + "%'";

                        if ((i + 1) == documenti.Count)
                            lcarscar += ")";
                    }
                    else
                    {
                        if (i == 0)
                            lcarscar += " and (documento='" + MySqlHelper.EscapeString(documenti[i]) + "'";
                        else
                            lcarscar += " or documento='" + MySqlHelper.EscapeString(documenti[i]) + "'";

                        if ((i + 1) == documenti.Count)
                            lcarscar += ")";
                    }
                }

                // With no carscar filters, the subquery is just "select ... from carscar" with
                // "where" removed.
                if (lcarscar.Equals(""))
                {
                    selcarscar = selcarscar.Replace("where", "");
                }
                else
                {
                    lcarscar = lcarscar.Trim().Remove(0, 3);
                }
                // The closing parenthesis ends the derived table opened at the start of
                // selcarscar.
                selcarscar += lcarscar + ")";


                // v.*,c.* returns id and idcentro from both sides.
                sel = "select v.*,c.* from " + selcarscar + " as c join (" + sel + ") as v on c.id=v.id and c.idcentro=v.idcentro";    
            }

            // Appended once to the outermost query, whichever joins were added; data_movimento
            // must therefore be a column of the final result.
            sel += " order by data_movimento ASC";

            // MySqlDataAdapter.Fill opens the connection if it is closed and closes it again
            // afterwards.
            MySqlConnection con = new VodaPcConnection.Connessione().connect_master(ip_server);
            DataTable dt_risultato = new DataTable();
            MySqlDataAdapter da_l = new MySqlDataAdapter(sel, con);
            da_l.Fill(dt_risultato);

            //correggo i record che prima erano delle CO (e riconosciuti come datadoc=FC) e li metto a FC
            System.Data.DataRow[] righeSelectFC = dt_risultato.Select("fattura=1 and documento='CO'");
            // This runs after Fill, so the FC relabelling changes only the returned table; nothing
            // is written back to the database.
            foreach (System.Data.DataRow riga in righeSelectFC)
            {
                riga["documento"] = "FC";
            }

            // The imei column can hold several codes separated by ';'. When an IMEI filter is set,
            // each row keeps only the matching codes, compared without regard to case. For
            // example, "AB12;CD34;AB56" filtered by "ab" becomes "AB12;AB56". TrimEnd drops the
            // trailing ';'.
            if (!imei.Equals(""))
            { 
                foreach (System.Data.DataRow riga in dt_risultato.Rows)
                {
                    string imeitotale = "";
                    // A DBNull imei gives an empty string, which splits into one empty entry that
                    // never matches a non-empty filter, so the cell becomes "".
                    string[] lista = (riga["imei"]?.ToString() ?? "").Split(';');
                    foreach (string im in lista)
                    {
                        if(im.ToUpper().Contains(imei.ToUpper()))
                        {
                            imeitotale += im + ";";
                        }
                    }

                    riga["imei"] = imeitotale.TrimEnd(';');
                }
            }

            return dt_risultato;
        }

        /// <summary>
        /// Lists CO sale lines of selected articles, with the outcome of their sending taken from
        /// log_angelia_inviovendite. Only da, a and idnegozi are read.
        /// </summary>
        public DataTable dammi_esiti_invii_angelia()
        {
            
            // qta is negated. inviato is SI when a log row exists (a null l.id fails l.id>0).
            // stato_invio is OK when the log row has neither avviso nor errore, KO when it has
            // either, and a blank space when nothing was logged.
            string select = "select v.magazzino,v.codice,v.descrizione,v.documento,v.numerodoc,v.datadoc,v.data_movimento,v.idoperatore,v.operatore,v.qta*-1 as qta,v.imei,v.id,v.idcentro,v.id_riga,l.avviso,l.errore,if(l.id>0,'SI','NO') as inviato,if(l.id>0,if ((l.avviso is null or l.avviso='') and (l.errore is null or l.errore=''),'OK','KO'),' ') as stato_invio";
            select += " from (select v.* from vendite_elaborazione_dettagli as v join";
            // Only articles with jit='NO', artservizio='0' and one of the two listed families are
            // included.
            select += " (select * from articolo where jit='NO' and artservizio='0' and (famiglia='LISTINO SBS' or famiglia='LISTINO WIND3')) as a";
            select+=  " on v.codice=a.codice where documento='CO' and v.target=0";
            if (!da.Equals(""))
                select+=" and datadoc>=" + Convert.ToDateTime(da).ToString("yyyyMMdd");

            if (!a.Equals(""))
                select+=" and datadoc<=" + Convert.ToDateTime(a).ToString("yyyyMMdd");

            // Store ids are compared as quoted values, for example " and (idcentro='3' or
            // idcentro='7')".
            for (int i = 0; i < idnegozi.Count; i++)
            {
                if (i == 0)
                    select += " and (idcentro='" + idnegozi[i].ToString() + "'";
                else
                    select += " or idcentro='" + idnegozi[i].ToString() + "'";

                if ((i + 1) == idnegozi.Count)
                    select += ")";
            }
            select += " ) as v left join log_angelia_inviovendite as l on v.id = l.id and v.idcentro = l.idcentro and v.id_riga = l.id_riga";
            MySqlConnection con = new VodaPcConnection.Connessione().connect_master(ip_server);
            DataTable dt_risultato = new DataTable();
            MySqlDataAdapter da_l = new MySqlDataAdapter(select, con);
            da_l.Fill(dt_risultato);

            return dt_risultato;
        }

        /// <summary>
        /// Same selection as dammi_esiti_invii_angelia but for articles outside the two families,
        /// with group and subgroup columns and no log join.
        /// </summary>
        public DataTable dammi_articoliVenduti_NONinviati()
        {
            string select = "select v.famiglia as gruppo,v.categoria as sottogruppo,v.magazzino,v.codice,v.descrizione,v.documento,v.numerodoc,v.datadoc,v.data_movimento,v.idoperatore,v.operatore,v.qta*-1 as qta,v.imei,v.id,v.idcentro,v.id_riga";
            select += " from (select v.*,a.famiglia,a.categoria from vendite_elaborazione_dettagli as v join";
            // famiglia must differ from both names, which is the complement of the family filter
            // in dammi_esiti_invii_angelia.
            select += " (select * from articolo where jit='NO' and artservizio='0' and (famiglia<>'LISTINO SBS' and famiglia<>'LISTINO WIND3')) as a";
            select += " on v.codice=a.codice where documento='CO' and v.target=0";
            if (!da.Equals(""))
                select += " and datadoc>=" + Convert.ToDateTime(da).ToString("yyyyMMdd");

            if (!a.Equals(""))
                select += " and datadoc<=" + Convert.ToDateTime(a).ToString("yyyyMMdd");

            for (int i = 0; i < idnegozi.Count; i++)
            {
                if (i == 0)
                    select += " and (idcentro='" + idnegozi[i].ToString() + "'";
                else
                    select += " or idcentro='" + idnegozi[i].ToString() + "'";

                if ((i + 1) == idnegozi.Count)
                    select += ")";
            }
            select += " ) as v";
            MySqlConnection con = new VodaPcConnection.Connessione().connect_master(ip_server);
            DataTable dt_risultato = new DataTable();
            MySqlDataAdapter da_l = new MySqlDataAdapter(select, con);
            da_l.Fill(dt_risultato);

            return dt_risultato;
        }

        /// <summary>
        /// Returns CO lines that have a non-empty note, filtered only by da and a, newest datadoc
        /// first; every other field is ignored.
        /// </summary>
        public DataTable dammi_vendite_conNote()
        {
            // note_riga<>'' is never true for NULL, so lines with no note are excluded.
            string select = "select * from vendite_elaborazione_dettagli where documento='CO' and note_riga<>''";
            if (!da.Equals(""))
                select += " and datadoc>=" + Convert.ToDateTime(da).ToString("yyyyMMdd");

            if (!a.Equals(""))
                select += " and datadoc<=" + Convert.ToDateTime(a).ToString("yyyyMMdd");

            select += " order by datadoc desc";

            MySqlConnection con = new VodaPcConnection.Connessione().connect_master(ip_server);
            DataTable dt_risultato = new DataTable();
            MySqlDataAdapter da_l = new MySqlDataAdapter(select, con);
            da_l.Fill(dt_risultato);

            return dt_risultato;
        }
    }
}
