/*
 * Evaluates the extragara rules configured for the selected target and adds one result row per
 * rule to the calculation table. It also adds secondary prizes to rows already in that table.
 * elaborazione_extragara_new2 reads each rule's detail rows and builds either a summed group
 * evaluated with DataTable.Compute or a boolean formula evaluated by an RPN parser. When the rule
 * holds, it adds up the effects configured for it. Those effects use valuta_espressione to apply a
 * one-variable formula and calcola_operazione_logica to compare numbers. calcolo_postelaborazione
 * consumes the piste_daricalcolare and premi_secondari lists shared with the rest of the class and
 * empties them when done, so they must be filled before it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Globalization;
using Microsoft.Win32;
using System.Linq;
using TenTec.Windows.iGridLib;

namespace AlraLix
{
    public partial class target_statistiche
    {
        /// <summary>
        /// Adds one dt_calcolo row per extragara rule configured for the selected target.
        /// num_negozio 0 means the selected company, and a positive value means one store, whose
        /// row is taken from elenco_negozi. The rule's outcome sets the row's colour, and the
        /// summed effect amount goes into totalepista and totalepista_number.
        /// </summary>
        private void elaborazione_extragara_new2(DataTable dt_calcolo, int num_negozio)
        {
            // With num_negozio 0, dt_pdv stays an empty table without columns, so the single-store
            // narrowing of the piste totals further down is skipped.
            DataTable dt_pdv = new DataTable();
            if (num_negozio > 0)
                dt_pdv = elenco_negozi.Select(" numcodice='" + num_negozio.ToString() + "'").CopyToDataTable();

            target_extragara target_extragare= new target_extragara(ip_server, elenco_negozi_tutti);
            String cod_negozio = "";
            // The rule lookup key is the company code for the whole company, or "$PDV$" followed
            // by the store number for one store, e.g. store 12 gives "$PDV$12".
            if (num_negozio == 0)
                cod_negozio = this.azienda_selezionata;
            else
                cod_negozio = "$PDV$" + num_negozio.ToString();
            // The rules configured for the selected target and this key drive the loop; with no
            // rules, nothing is added to dt_calcolo.
            DataTable target_extragare_configurate_dt = target_extragare.dammi_extragare(id_target_selezionato, cod_negozio);
            if (target_extragare_configurate_dt.Rows.Count > 0)
            {
                foreach (DataRow myrowextragara in target_extragare_configurate_dt.Rows)
                {
                    // formula_logica collects the boolean expression given to the RPN parser, and
                    // formula_espressa a readable version shown in the result row. Both open with
                    // a parenthesis that is closed after the last detail row.
                    string formula_logica = "(";
                    String formula_espressa = "(";
                    // State for '+' groups: apreformulaconcatenata is true while a sum of
                    // consecutive '+' rows is built in formula_concatenata.
                    // chiuciformulaconcatenata marks a group that was just closed and still needs
                    // evaluating. precedente_concatenazione turns true at the first non-'+' row.
                    string formula_concatenata = "";
                    bool apreformulaconcatenata = false;
                    bool chiuciformulaconcatenata = false;
                    bool precedente_concatenazione = false;

                    string id_obiettivo_s = myrowextragara["id"]?.ToString() ?? "";

                    string campo_valore1 = myrowextragara["valore1"]?.ToString() ?? "";
                    string campo_valore2 = myrowextragara["valore2"]?.ToString() ?? "";
                    string campo_operatore1 = myrowextragara["operatore1"]?.ToString() ?? "";
                    string campo_operatore2 = myrowextragara["operatore2"]?.ToString() ?? "";
                    string campo_logical_op = myrowextragara["logical_op"]?.ToString() ?? "";

                    string campo_titolo = myrowextragara["titolo"]?.ToString() ?? "";
                    // valore_expr_extra sums the amounts of the effects applied when the rule
                    // holds. controllo_extragara stays false unless an evaluation below returns
                    // true.
                    Double valore_expr_extra = 0.0;
                    Boolean controllo_extragara = false;
                    
                    // A rule with no detail rows skips evaluation and effects, yet a red row with
                    // amount zero is still added at the end.
                    DataTable target_extragara_dt = target_extragare.dammi_dettagli_extragara(id_obiettivo_s);
                    if (target_extragara_dt.Rows.Count > 0)
                    {
                        String tipoform = "";
                        // i and riga advance together. i is the current row's index until it is
                        // incremented near the end of the body, where it detects the last row.
                        for (Int32 i = 0, riga = 0; riga < target_extragara_dt.Rows.Count; riga++)
                        {
                            DataRow myrow2 = target_extragara_dt.Rows[riga];

                            tipoform = myrow2["alias"]?.ToString() ?? "";
                            string tipo = myrow2["tipo"]?.ToString() ?? "";
                            string id_target = myrow2["id_target"]?.ToString() ?? "";
                            string id_pista = myrow2["id_pista"]?.ToString() ?? "";
                            string id_servizio = myrow2["id_servizio"]?.ToString() ?? "";
                            String operazione1 = myrow2["operazione1"]?.ToString() ?? "";
                            String operazione2 = myrow2["operazione2"]?.ToString() ?? "";
                            string valore1 = myrow2["valore1"]?.ToString() ?? "";
                            string valore2 = myrow2["valore2"]?.ToString() ?? "";
                            string logical_op = myrow2["logical_op"]?.ToString() ?? "";
                            string operazione_concatenazione = myrow2["operazione_concatenazione"]?.ToString() ?? "";

                            Double valore_expr = 0.0;
                            Double valore_expr2 = 0.0;
                            string valore_expr_string = "";
                            // A '+' in operazione_concatenazione means this row's value is summed
                            // with the following rows. The first '+' after a closed or absent
                            // group resets formula_concatenata to a fresh "(".
                            if (operazione_concatenazione.Equals("+"))
                            {
                                if (!apreformulaconcatenata)
                                    formula_concatenata = "(";
                                apreformulaconcatenata = true;
                            }
                            else
                            {
                                // The first non-'+' row after a run of '+' rows supplies the last
                                // term of the sum: its value is appended and the group closed,
                                // e.g. A(+), B(+), C(AND) gives "(vA+vB+vC)".
                                if (apreformulaconcatenata)
                                {
                                    this.elaborazione_extragara_target(dt_pdv, tipo, id_target, id_pista, id_servizio, ref valore_expr, ref valore_expr2);
                                    // valore_expr is used for tipo attivazioni and valore_expr2
                                    // for valenza; any other tipo leaves the value string empty.
                                    if (tipo.Equals("attivazioni", StringComparison.OrdinalIgnoreCase))
                                        valore_expr_string = valore_expr.ToString() ?? "";
                                    else if (tipo.Equals("valenza", StringComparison.OrdinalIgnoreCase))
                                        valore_expr_string = valore_expr2.ToString() ?? "";

                                    chiuciformulaconcatenata = true;
                                    formula_concatenata = formula_concatenata + valore_expr_string + ")";
                                    apreformulaconcatenata = false;

                                }
                                else
                                    chiuciformulaconcatenata = false;

                                precedente_concatenazione = true;
                            }

                            // The row's value is computed here for every row. For a row that has
                            // just closed a group it is not used further, because the group's sum
                            // takes its place.
                            this.elaborazione_extragara_target(dt_pdv, tipo, id_target, id_pista, id_servizio, ref valore_expr, ref valore_expr2);
                            if (tipo.Equals("attivazioni", StringComparison.OrdinalIgnoreCase))
                                valore_expr_string = valore_expr.ToString() ?? "";
                            else if (tipo.Equals("valenza", StringComparison.OrdinalIgnoreCase))
                                valore_expr_string = valore_expr2.ToString() ?? "";

                            // Rows inside an open group only extend the sum with a trailing '+'
                            // and add nothing to formula_logica.
                            if (apreformulaconcatenata)
                            {                   
                                formula_concatenata = formula_concatenata+ valore_expr_string + "+";
                            }
                            else
                            {
                                // Every row reaching this point has set precedente_concatenazione
                                // in the non-'+' branch above, so each non-'+' row adds one
                                // comparison clause.
                                if (precedente_concatenazione)
                                {
                                    Double valore_expr_finale = 0.0;
                                    // A just-closed group is evaluated here and its flag cleared,
                                    // so it is not evaluated again after the loop.
                                    if (chiuciformulaconcatenata)
                                    {
                                        DataTable dtformula = new DataTable();

                                        // The values were written with the current culture's
                                        // ToString, so decimal commas become dots before
                                        // DataTable.Compute, e.g. "(1,5+2)" becomes "(1.5+2)" and
                                        // yields 3.5.
                                        formula_concatenata = formula_concatenata.Replace(",", ".");
                                        object valore_formula_concatenata = dtformula.Compute(formula_concatenata, "");

                                        valore_expr_finale = Convert.ToDouble(valore_formula_concatenata);
                                        chiuciformulaconcatenata = false;
                                    }
                                    else
                                    {
                                        // Without a group, the row's own value string is parsed;
                                        // an empty or unparsable string leaves valore_expr_finale
                                        // at 0.
                                        Double.TryParse(valore_expr_string, out valore_expr_finale);
                                    }
                                    // The clause uses invariant formatting so the RPN parser sees
                                    // a dot decimal separator, e.g. value 120 with ">=" and "100"
                                    // appends "(120>=100".
                                    formula_logica = formula_logica + "(" + valore_expr_finale.ToString(CultureInfo.InvariantCulture) + operazione1 + valore1;
                                    // The displayed formula wraps the value in the row's alias and
                                    // uses the current culture, so it may show a decimal comma.
                                    formula_espressa = formula_espressa + "(" + tipoform + "(" + valore_expr_finale.ToString() + ")" + operazione1 + valore1;
                                    // A second comparison is joined with && for "E" and || for
                                    // "O", and only when both operazione2 and valore2 are filled;
                                    // other logical_op values add nothing.
                                    if (!logical_op.Equals(""))
                                    {
                                        if (logical_op.Equals("E") && !operazione2.Equals("") && !valore2.Equals(""))
                                            formula_logica = formula_logica + " && " + valore_expr_finale.ToString(CultureInfo.InvariantCulture) + operazione2 + valore2;
                                        else if (logical_op.Equals("O") && !operazione2.Equals("") && !valore2.Equals(""))
                                            formula_logica = formula_logica + " || " + valore_expr_finale.ToString(CultureInfo.InvariantCulture) + operazione2 + valore2;
                                    }
                                    formula_logica += ")";
                                    formula_espressa += ")";
                                    // The joining operator comes from this row's
                                    // operazione_concatenazione and is left out on the last row,
                                    // e.g. two rows give "((120>=100) &&(5<10))" once the outer
                                    // parenthesis is closed.
                                    if (i < target_extragara_dt.Rows.Count - 1)
                                    {
                                        if (operazione_concatenazione.Equals("AND"))
                                        {
                                            formula_logica = formula_logica + " &&";
                                            formula_espressa += " AND ";
                                        }
                                        else if (operazione_concatenazione.Equals("OR"))
                                        {
                                            formula_logica = formula_logica + " ||";
                                            formula_espressa += " OR";
                                        }                                       
                                    }
                                }
                            }

                            // After this increment, i equals the row count exactly on the last
                            // detail row.
                            i++;
                            if (i == target_extragara_dt.Rows.Count)
                            {
                                // A group still open at the end ends with '+', so a "0" is
                                // appended before its closing parenthesis to keep the sum valid,
                                // e.g. "(vA+vB+" becomes "(vA+vB+0)".
                                if (apreformulaconcatenata && operazione_concatenazione.Equals("+"))
                                    formula_concatenata += "0";
                                else if (apreformulaconcatenata)
                                    formula_concatenata += "+0";
                                
                                if (apreformulaconcatenata)
                                    formula_concatenata += ")";
                                else
                                {
                                    // Otherwise the outer parenthesis opened at the start of both
                                    // formulas is closed.
                                    formula_logica += ")";
                                    formula_espressa += ")";
                                }                                    
                            }
                        }

                        // Groups closed inside the loop are already evaluated there and their flag
                        // reset, so this branch runs when the last detail row leaves a '+' group
                        // open. The rule is then judged on that sum against the rule-level
                        // operators and values instead of formula_logica.
                        if (chiuciformulaconcatenata | apreformulaconcatenata)
                        {
                        
                            Double valore_formula_logica = 0;

                            DataTable dt = new DataTable();

                            formula_concatenata = formula_concatenata.Replace(",", ".");
                            object valore_formula_logica_o = dt.Compute(formula_concatenata, "");

                            valore_formula_logica = Convert.ToDouble(valore_formula_logica_o);

                            // The sum is compared with the rule's operatore1/valore1 and
                            // optionally operatore2/valore2. An empty comparison counts as met,
                            // and a logical_op other than AND, OR or empty leaves the rule false.
                            if (campo_logical_op.Equals("AND", StringComparison.OrdinalIgnoreCase))
                            {
                                controllo_extragara = calcola_operazione_logica(valore_formula_logica.ToString() ?? "", campo_operatore1, campo_valore1) && calcola_operazione_logica(valore_formula_logica.ToString() ?? "", campo_operatore2, campo_valore2);
                            }
                            else if (campo_logical_op.Equals("OR", StringComparison.OrdinalIgnoreCase))
                            {
                                controllo_extragara = calcola_operazione_logica(valore_formula_logica.ToString() ?? "", campo_operatore1, campo_valore1) || calcola_operazione_logica(valore_formula_logica.ToString() ?? "", campo_operatore2, campo_valore2);
                            }
                            else if (campo_logical_op.Equals(""))
                            {
                                controllo_extragara = calcola_operazione_logica(valore_formula_logica.ToString() ?? "", campo_operatore1, campo_valore1);
                            }


                        }
                        else {
                            // formula_logica is turned into postfix form with Decimal operands and
                            // evaluated to a boolean. Any exception, such as one from a malformed
                            // formula, is swallowed and leaves the rule false.
                            try
                            {
                                ExpressionParser.RPNParser parser = new ExpressionParser.RPNParser();
                                ArrayList postfixnot = parser.GetPostFixNotation(formula_logica, Type.GetType("System.Decimal"), false);
                                string ris = parser.Convert2String(postfixnot);
                                controllo_extragara = (bool)parser.EvaluateRPN(postfixnot, Type.GetType("System.Decimal"), null);
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                        // Effects apply only when the rule holds. effetto_valore assigns the
                        // amount first, and every other enabled effect adds to it.
                        if(controllo_extragara)
                        {
                            Boolean effetto_valore = Convert.ToBoolean(myrowextragara["effetto_valore"]);
                            Boolean effetto_salvadanaio = Convert.ToBoolean(myrowextragara["effetto_salvadanaio"]);
                            Boolean effetto_compensobase = Convert.ToBoolean(myrowextragara["effetto_compensobase"]);
                            Boolean effetto_premio = Convert.ToBoolean(myrowextragara["effetto_premio"]);
                            Boolean effetto_totalepista = Convert.ToBoolean(myrowextragara["effetto_totalepista"]);
                            Boolean effetto_attivazioni = Convert.ToBoolean(myrowextragara["effetto_attivazioni"]);

                            if (effetto_valore)
                            {
                                String valore = myrowextragara["valore"]?.ToString() ?? "";
                                // The fixed value is converted with the current culture; an empty
                                // value leaves the amount at 0.
                                if (!valore.Equals(""))
                                    valore_expr_extra = Convert.ToDouble(valore);
                            }

                            if (effetto_salvadanaio)
                            {
                                String formula_salvadanaio = myrowextragara["formula_salvadanaio_effetto"]?.ToString() ?? "";

                                string id_salvadanaio = myrowextragara["id_salvadanaio"]?.ToString() ?? "";
                                Int32 int_id_salvadanaio = 0;
                                // A missing or non-numeric id_salvadanaio becomes 0, which skips
                                // this effect.
                                try
                                {
                                    int_id_salvadanaio = Convert.ToInt32(id_salvadanaio);
                                }
                                catch (Exception ex)
                                {

                                }
                                if (int_id_salvadanaio > 0)
                                {
                                    // The salvadanaio total for the target's period and the
                                    // current store scope is read from the first returned row. It
                                    // is passed to the effect formula as the variable S followed
                                    // by the id, e.g. S7 for id 7.
                                    salvadanai salvadanai_risorsa = new salvadanai(this.ip_server, this.elenco_negozi, this.elenco_negozi_tutti);
                                    DataTable dt_valvadanaio = salvadanai_risorsa.getElencoValoreSalvadanai(this.dal_target_selezionato, this.al_target_selezionato,
                                        dt_pdv, id_salvadanaio, "", "", "", this.vendita_altri_pdv, this.elenco_negozi_tutti);
                                    if (dt_valvadanaio.Rows.Count > 0)
                                    {
                                        Double valore_salvadanaio = Convert.ToDouble(dt_valvadanaio.Rows[0]["totval"]?.ToString() ?? "");
                                        Double valore_formula_valore_salvadanaio = this.valuta_espressione(formula_salvadanaio, "S" + id_salvadanaio, valore_salvadanaio);
                                        valore_expr_extra += valore_formula_valore_salvadanaio;
                                    }
                                }
                                
                            }

                            // Only one of these four effects is applied, chosen in the order
                            // compensobase, premio, totalepista, attivazioni, both for the pista
                            // to match and for the formula.
                            if (effetto_compensobase | effetto_premio | effetto_totalepista | effetto_attivazioni)
                            {
                                DataTable totali_piste_diparttimento = new DataTable();

                                // For a single store, the piste totals are narrowed to that
                                // store's idcentro; for the whole company, dt_pdv has no rows and
                                // all totals are kept.
                                if (dt_pdv.Rows.Count == 1)
                                {
                                    string codice_negozio = dt_pdv.Rows[0]["numcodice"]?.ToString() ?? "";
                                    if (this.totali_piste.Select("idcentro='" + codice_negozio + "'").Length > 0)
                                        totali_piste_diparttimento = this.totali_piste.Select("idcentro='" + codice_negozio + "'").CopyToDataTable();
                                    else
                                        totali_piste_diparttimento = new DataTable();
                                }
                                else
                                {
                                    totali_piste_diparttimento = this.totali_piste;
                                }                                    

                                string id_pista_compensobase = myrowextragara["id_pista_compensobase"]?.ToString() ?? "";
                                string id_pista_premio = myrowextragara["id_pista_premio"]?.ToString() ?? "";
                                string id_pista_totalepista = myrowextragara["id_pista_totalepista"]?.ToString() ?? "";
                                string id_pista_attivazioni = myrowextragara["id_pista_attivazioni"]?.ToString() ?? "";

                                string formula_compensobase_effetto = myrowextragara["formula_compensobase_effetto"]?.ToString() ?? "";
                                string valore_compensobase_effetto = myrowextragara["valore_compensobase_effetto"]?.ToString() ?? "";
                                string formula_premio_effetto = myrowextragara["formula_premio_effetto"]?.ToString() ?? "";
                                string valore_premio_effetto = myrowextragara["valore_premio_effetto"]?.ToString() ?? "";
                                string formula_totalepista_effetto = myrowextragara["formula_totalepista_effetto"]?.ToString() ?? "";
                                string valore_totalepista_effetto = myrowextragara["valore_totalepista_effetto"]?.ToString() ?? "";
                                string formula_attivazioni_effetto = myrowextragara["formula_attivazioni_effetto"]?.ToString() ?? "";
                                string valore_attivazioni_effetto = myrowextragara["valore_attivazioni_effetto"]?.ToString() ?? "";

                                Double compenso = 0.0;
                                Double premio = 0.0;
                                Double totalepista = 0.0;
                                Double attivazioni = 0.0;

                                // dt_calcolo rows whose idgruppo equals the chosen pista id supply
                                // the base figures. compenso and premio take the values of the
                                // last matching row, while attivazioni is summed over all matches.
                                foreach (DataRow item in dt_calcolo.Rows)
                                {                                   
                                    string item_idgruppo = item["idgruppo"]?.ToString() ?? "";

                                    string comppareggio = "";
                                    if (effetto_compensobase)
                                        comppareggio = id_pista_compensobase;
                                    else if (effetto_premio)
                                        comppareggio = id_pista_premio;
                                    else if(effetto_totalepista)
                                        comppareggio = id_pista_totalepista;
                                    else if(effetto_attivazioni)
                                        comppareggio = id_pista_attivazioni;

                                    if (item_idgruppo.Equals(comppareggio))
                                    {
                                        // These columns hold currency text, so the euro sign is
                                        // stripped before converting with the current culture.
                                        compenso = Convert.ToDouble(item["totalebase"].ToString().Replace("€", "").Trim());
                                        premio = Convert.ToDouble(item["premio"].ToString().Replace("€", "").Trim());
                                        attivazioni += Convert.ToDouble( item["attivazioni"]);
                                    }
                                }

                                Double pareggio_extragara = 0.0;
                                // The chosen formula is evaluated with one variable: C for
                                // compenso, P for premio, T for their sum and A for attivazioni,
                                // e.g. "T*0,1" with premio 300 and compenso 200 gives 50.
                                if (effetto_compensobase)
                                    pareggio_extragara = valuta_espressione(valore_compensobase_effetto.ToUpper(), "C", compenso);
                                else if (effetto_premio)
                                    pareggio_extragara = valuta_espressione(valore_premio_effetto.ToUpper(), "P", premio);
                                else if (effetto_totalepista)
                                {
                                    totalepista = premio + compenso;
                                    pareggio_extragara = valuta_espressione(valore_totalepista_effetto.ToUpper(), "T", totalepista);
                                }
                                else if (effetto_attivazioni)
                                {
                                    pareggio_extragara = valuta_espressione(valore_attivazioni_effetto.ToUpper(), "A", attivazioni);
                                }
                                    

                                // The effect amount is added to any fixed value or salvadanaio
                                // amount already summed for this rule.
                                valore_expr_extra += pareggio_extragara;

                            }
                        }

                    }

                    //Salvataggio dati
                    DataRow myrownuova = dt_calcolo.NewRow();

                    // idpista holds the rule id prefixed with "ex" and, after '|', a colour for
                    // the outcome, e.g. "ex5|LightGreen" for rule 5 when it holds.
                    if (controllo_extragara)
                        myrownuova["idpista"] = "ex" + id_obiettivo_s + "|LightGreen";
                    else
                        myrownuova["idpista"] = "ex" + id_obiettivo_s + "|Red";
                    // The pista cell holds the title, a colour and, after "||", the readable
                    // formula.
                    myrownuova["pista"] = campo_titolo + "|LightSalmon||" + formula_espressa;
                    // The amount is stored both as currency text for display and as a number.
                    myrownuova["totalepista"] = valore_expr_extra.ToString("C2");
                    myrownuova["totalepista_number"] = valore_expr_extra;
                    dt_calcolo.Rows.Add(myrownuova);

                }
            }

        }
        /// <summary>
        /// Evaluates a formula in which variabile1 stands for valore_variabile. It returns 0 when
        /// the formula cannot be parsed or gives NaN or an infinity.
        /// </summary>
        private Double valuta_espressione(string espressione, string variabile1,Double valore_variabile)
        {
            Double risultato = 0.0;
            // Decimal commas become dots and the text is upper-cased, so the variable name matches
            // regardless of case, e.g. "c*0,2" with C=150 gives 30.
            espressione = espressione.Replace(",", ".");
            espressione = espressione.ToUpper();

            // Every named constant the grammar starts with is removed, so the one added variable
            // is the only name the parser resolves.
            MathParser.Parser parser = new MathParser.Parser();
            ((List<MathParser.NamedConstant>)parser.Grammar.NamedConstants).RemoveRange(0, ((List<MathParser.NamedConstant>)parser.Grammar.NamedConstants).Count);
            parser.Grammar.AddNamedConstant(variabile1.ToUpper(), valore_variabile);

            try
            {
                MathParser.ParsingResult root = parser.Parse(espressione.ToUpper());
                Double k = parser.Evaluate(espressione);
                // Non-finite results are reported as 0 instead of being passed on to the caller's
                // sums.
                if (double.IsInfinity(k) || double.IsNaN(k) || double.IsNegativeInfinity(k) || double.IsPositiveInfinity(k))
                    risultato = 0.0;
                else
                    risultato = k;
            }
            catch (MathParser.ParserException ex)
            {
            }
            return risultato;
        }
        /// <summary>
        /// Compares two numeric strings with the given operator. If any of the three strings is
        /// empty, the condition counts as met and true is returned, so an unset comparison never
        /// blocks a rule.
        /// </summary>
        private Boolean calcola_operazione_logica(string valore1, string operatore, string valore2)
        {
            Boolean ritorno = false;
            if (!valore1.Equals("") && !valore2.Equals("") && !operatore.Equals(""))
            {
                // Both values are parsed with the current culture, which matches the culture the
                // caller used to turn its number into a string.
                Double d_valore1 = Convert.ToDouble(valore1);
                Double d_valore2 = Convert.ToDouble(valore2);
                // Only >, >=, =, < and <= are recognised, and = is exact floating-point equality.
                // Any other operator gives false, e.g. ("120", ">=", "100") is true and ("120",
                // "<>", "100") is false.
                switch (operatore)
                {
                    case ">":
                        ritorno = d_valore1 > d_valore2 ? true : false;
                        break;
                    case ">=":
                        ritorno = d_valore1 >= d_valore2 ? true : false;
                        break;
                    case "=":
                        ritorno = d_valore1 == d_valore2 ? true : false;
                        break;
                    case "<":
                        ritorno = d_valore1 < d_valore2 ? true : false;
                        break;
                    case "<=":
                        ritorno = d_valore1 <= d_valore2 ? true : false;
                        break;
                    default:
                        ritorno = false;
                        break;
                }
            }
            else
                ritorno = true;
            return ritorno;
        }
        /// <summary>
        /// Adds secondary prizes to the rows listed in piste_daricalcolare, then empties both
        /// shared lists, so each pending entry is applied once per fill.
        /// </summary>
        private void calcolo_postelaborazione(DataTable dt_calcolo)
        {
            foreach (string item in this.piste_daricalcolare)
            {
                // Each entry is ';'-separated: field 1 is the dt_calcolo row index, field 2 the
                // threshold number and field 3 the pista whose secondary prize applies. An
                // optional field 4 gives the index of a second row that gets the same amount.
                string[] interi = item.Split(new char[] { ';' });
                if (interi.Length > 0)
                {
                    int row_index = Convert.ToInt32(interi[1]);
                    string num_soglia = interi[2];
                    string pista_applicazione_famiglia = interi[3];//se piena abbiamo l'id di una pista
                    string pista_appl_totalebase = "";
                    if (interi.Length > 4)
                        pista_appl_totalebase = interi[4];

                    // The threshold formula is read from the SOGLIA column for that number, e.g.
                    // SOGLIA2, with '$' signs removed.
                    string formula_soglia = (dt_calcolo.Rows[row_index]["SOGLIA" + num_soglia]?.ToString()??"").Replace("$", "");

                    // premi_secondari entries have the form "id;total", and every entry whose id
                    // equals field 3 adds its prize to the row.
                    foreach (string pista_n in this.premi_secondari)
                    {
                        string[] lista = pista_n.Split(new char[] { ';' });
                        if (lista.Length > 0)
                        {
                            string idpremiosecondario = lista[0];
                            string totpremiosecondario = lista[1];

                            if (pista_applicazione_famiglia.Equals(idpremiosecondario))
                            {                                
                                // The threshold formula is evaluated by calcola_formula_target
                                // with the secondary total as its last argument. The result is
                                // multiplied by the ATTSOGLIA value for the same threshold.
                                Double calcolo_ric_perseveranza = calcola_formula_target(formula_soglia, 0.0, 0.0, 0.0, Convert.ToDouble(totpremiosecondario));
                                Double att_raggsogliapers = Convert.ToDouble(dt_calcolo.Rows[row_index]["ATTSOGLIA" + num_soglia]);
                                Double prsecondario = calcolo_ric_perseveranza * att_raggsogliapers;
                                
                                Double premio_ric_pers = 0.0;
                                Double premio_base = 0.0;
                                // PREMIO and TOTALEBASE hold currency text in the current culture;
                                // text that fails to parse counts as 0.
                                Double.TryParse(dt_calcolo.Rows[row_index]["PREMIO"]?.ToString() ?? "", NumberStyles.Currency, CultureInfo.CurrentCulture.NumberFormat, out premio_ric_pers);
                                Double.TryParse(dt_calcolo.Rows[row_index]["TOTALEBASE"]?.ToString() ?? "", NumberStyles.Currency, CultureInfo.CurrentCulture.NumberFormat, out premio_base);

                                // Worked example: formula result 20 and ATTSOGLIA 3 give 60. With
                                // PREMIO 100 and TOTALEBASE 40, the row gets PREMIO 160 and
                                // TOTALEPISTA 200, and with attivazioni_percompenso 10 it gets
                                // PREMIOMEDIO 20.
                                premio_ric_pers += prsecondario;

                                dt_calcolo.Rows[row_index]["PREMIO"] = premio_ric_pers.ToString("C2");

                                premio_ric_pers += premio_base;

                                dt_calcolo.Rows[row_index]["TOTALEPISTA"] = premio_ric_pers.ToString("C2");
                                dt_calcolo.Rows[row_index]["totalepista_number"] = premio_ric_pers;
                                
                                // The SOGLIA cell is rewritten as display text holding the
                                // computed amount, a colour and the formula with its PS input.
                                dt_calcolo.Rows[row_index]["SOGLIA" + num_soglia] = " (" + calcolo_ric_perseveranza.ToString("C2") + ")|LightSalmon||PREMIO= " + formula_soglia + " (PS=" + totpremiosecondario + ")";

                                Double.TryParse(dt_calcolo.Rows[row_index]["attivazioni_percompenso"]?.ToString() ?? "", NumberStyles.Currency, CultureInfo.CurrentCulture.NumberFormat, out double attivazioni);
                                // The average is the new total divided by attivazioni_percompenso,
                                // which is also read as currency text.
                                double premiommedio = premio_ric_pers / attivazioni;
                                dt_calcolo.Rows[row_index]["PREMIOMEDIO"] = premiommedio.ToString("C2");
                                
                                // When field 4 is present, the same secondary amount is also added
                                // to that second row, and its PREMIO, TOTALEPISTA and PREMIOMEDIO
                                // are recomputed from its own values.
                                if (!pista_appl_totalebase.Equals(""))
                                {


                                    int pp = Convert.ToInt32(pista_appl_totalebase);

                                    Double.TryParse(dt_calcolo.Rows[pp]["PREMIO"]?.ToString() ?? "", NumberStyles.Currency, CultureInfo.CurrentCulture.NumberFormat, out premio_ric_pers);
                                            
                                    premio_ric_pers += prsecondario;

                                    dt_calcolo.Rows[pp]["PREMIO"] = premio_ric_pers.ToString("C2");

                                    Double.TryParse(dt_calcolo.Rows[pp]["TOTALEBASE"]?.ToString() ?? "", NumberStyles.Currency, CultureInfo.CurrentCulture.NumberFormat, out premio_base);
                                    premio_ric_pers += premio_base;

                                    dt_calcolo.Rows[pp]["TOTALEPISTA"] = premio_ric_pers.ToString("C2");
                                    dt_calcolo.Rows[pp]["totalepista_number"] = premio_ric_pers;

                                    Double.TryParse(dt_calcolo.Rows[pp]["attivazioni_percompenso"]?.ToString() ?? "", NumberStyles.Currency, CultureInfo.CurrentCulture.NumberFormat, out attivazioni);
                                    premiommedio = premio_ric_pers / attivazioni;
                                    dt_calcolo.Rows[pp]["PREMIOMEDIO"] = premiommedio.ToString("C2");
                                }

                            }

                        }

                    }

                }

            }

            // Both lists are replaced with empty ones so the next calculation starts with no
            // pending recalculations.
            piste_daricalcolare = new List<string>();
            premi_secondari = new List<string>();
        }
    }
}
