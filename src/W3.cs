/*
 * Turns contract PDFs and an HTML customer page into customer fields, and records incoming
 * supplier documents of type BF in MySQL databases. import_pda joins the text of every PDF page
 * and picks a parser by the phrases it finds. Each parser fills a PDA_W3 by slicing lines at fixed
 * labels and offsets; when slicing fails, it mails the error and throws a fixed message.
 * carica_packing_list builds an article table from an Excel packing list. The carica_documento
 * methods refuse a number already in carscar for the same supplier key and year, then insert the
 * document. The remaining methods set or test the invio_angelia flag and the export_doc setting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;
using AlraLix.zalrovia_pdv;
using System.Net.Mail;
using MySql.Data;
using MySql.Data.MySqlClient;

namespace AlraLix
{
    /// <summary>
    /// Holds only the server address and the store list; methods that query MySQL directly open a
    /// new connection on each call.
    /// </summary>
    public class W3
    {
        /// <summary>
        /// Supplier key: matched against the pi column when looking up the supplier in anagrafica
        /// and when checking carscar for duplicates, and written as the new document's supplier pi.
        /// </summary>
        string pi_w3 = "13378520152";
        /// <summary>
        /// Server address for master and shop connections, also passed to the helper classes; a
        /// store's own address comes from elenco_negozi instead.
        /// </summary>
        string ip_server = "";
        /// <summary>
        /// Store list, filtered by nomecentro; the code reads its iplocal, nomedb, numcodice and
        /// credenziali_sbs columns and hands the whole table to helper classes.
        /// </summary>
        System.Data.DataTable elenco_negozi = null;
        /// <summary>
        /// Keeps both arguments for later calls; nothing is connected or read until a method runs.
        /// </summary>
        public W3(string ip, System.Data.DataTable elenco_negozi)
        {
            ip_server = ip;
            this.elenco_negozi = elenco_negozi;
        }

        /// <summary>
        /// Reads the PDF with Spire.Pdf and returns the result of one format-specific parser, or
        /// null when none of the known phrases is found. Exceptions from loading or from a parser
        /// reach the caller.
        /// </summary>
        public PDA_W3 import_pda(string filename, string cliente)
        {
            Spire.Pdf.PdfDocument pdf = new Spire.Pdf.PdfDocument();
            pdf.LoadFromFile(filename);

            StringBuilder builder = new StringBuilder();
            // Page texts are appended back to back with nothing added between them, so the parsers
            // see one continuous text.
            foreach (Spire.Pdf.PdfPageBase page in pdf.Pages)
            {
                builder.Append(page.ExtractText());
            }
            string testo_pda = builder.ToString();
            // The first marker counts only near the top of the text: a match at index 150 selects
            // pda_mobileverymobile, while one at 250 falls through to the other checks. Contains
            // is tested too because IndexOf returns -1 when the phrase is absent, which is also
            // below 200.
            int order = testo_pda.ToUpper().IndexOf("VERY MOBILE");
            if ((testo_pda.ToUpper().Contains("VERY MOBILE") && order < 200))
            {
                return this.pda_mobileverymobile(testo_pda, cliente, filename);
            }
            else
            {
                // Order matters. A text holding both the transfer-proposal phrase and codice
                // contratto goes to pda_mobilecb_new. Numero contratto texts are split by whether
                // the company-data phrase is present (pda_partitaiva) or not (pda_fisso).
                if (testo_pda.ToLower().Contains("proposta di contratto passa a"))
                    return this.pda_mobilecb_new(testo_pda, cliente, filename);
                else if (testo_pda.ToLower().Contains("codice contratto"))
                    return this.pda_mobile(testo_pda, cliente, filename);
                else if (testo_pda.ToLower().Contains("numero contratto") && !testo_pda.ToLower().Contains("dati dell'azienda"))
                    return this.pda_fisso(testo_pda, cliente, filename);
                else if (testo_pda.ToLower().Contains("numero contratto") && testo_pda.ToLower().Contains("dati dell'azienda"))
                    return this.pda_partitaiva(testo_pda, cliente, filename);
                else
                    return null;
            }
        }

        /// <summary>
        /// Parses the texts import_pda routes here in one pass over at most the first 45 lines.
        /// Section headings switch flags that stay on for the rest of the pass, and each field is
        /// sliced from the line that carries its label. A later matching line overwrites an earlier
        /// value unless the branch checks that the field is still empty.
        /// </summary>
        private PDA_W3 pda_fisso(string testo_pda, string cliente, string filename)
        {
            // Section flags: fisso turns on at the line-location heading, personali at the
            // personal-data heading, trovato_telefono at the shipping heading; none is ever reset.
            bool fisso = false;
            bool personali = false;
            bool trovato_telefono = false;
            PDA_W3 w3 = new PDA_W3();
            try
            {
                int nr = 0;
                // Everything is uppercased first, so the labels below are matched in capitals and
                // the returned values, email included, are in capitals too.
                testo_pda = testo_pda.ToUpper();
                // Only Environment.NewLine separates lines; text broken by any other line ending
                // stays in a single line, and the labels are then searched within it.
                string[] lista_righe = testo_pda.Split(new string[1] { Environment.NewLine }, StringSplitOptions.None);
                foreach (string riga in lista_righe)
                {
                    nr++;
                    if (nr > 45) return w3;
                    if (riga.Contains("DETTAGLIO DELL'UBICAZIONE DELLA LINEA"))
                        fisso = true;
                    if (riga.Contains("DATI PERSONALI (INTESTATARIO CONTRATTO)"))
                        personali = true;
                    if (riga.Contains("INDIRIZZO SPEDIZIONE CONTO TELEFONICO"))
                        trovato_telefono = true;
                    if (riga.Contains("NUMERO CONTRATTO"))
                    {
                        // 16 is the length of the label, so the value is the rest of the line:
                        // NUMERO CONTRATTO 1234 gives inizio 16 and, after Trim, 1234.
                        int inizio = riga.IndexOf("NUMERO CONTRATTO") + 16;
                        string codice_contratto = riga.Substring(inizio, riga.Length - inizio).Trim();
                        w3.codice_contratto = codice_contratto;
                    }
                    // Takes the phone only after the line-location heading and before the
                    // personal-data heading, and only once, because the branch checks that
                    // cellulare is still empty.
                    if (riga.Contains("RECAPITO:") & fisso && !personali)
                    {
                        if (w3.cellulare.Equals(""))
                        {
                            // 9 skips RECAPITO:. When more than 15 characters follow, only the
                            // next 15 are kept and trimmed, so text after the number on the same
                            // line is cut off; otherwise the rest of the line is used.
                            int inizio = riga.IndexOf("RECAPITO:") + 9;
                            //prende al massimo 15 caratteri se dopo il telefono c'è altro testo
                            if (inizio + 15 < riga.Length)
                            {
                                String telefono = riga.Substring(inizio, 15).Trim();
                                w3.cellulare = telefono;
                            }
                            else
                            {
                                String telefonoT = riga.Substring(inizio, riga.Length - inizio).Trim();
                                w3.cellulare = telefonoT;
                            }
                        }
                    }
                    // The surname runs from after COGNOME: to just before NOME:, and the first
                    // name from after NOME: to six characters before SESSO:. For COGNOME: AAA
                    // NOME: BBB with SESSO: at index 30, inizio is 8 and inizio_nome 18. The
                    // surname slice is 5 characters, trimmed to AAA, and the name slice is 6
                    // characters, trimmed to BBB. Fewer than six characters between the name and
                    // SESSO: gives a negative length, and the exception lands in the catch.
                    if (riga.Contains("COGNOME:") & personali)
                    {
                        int inizio = riga.IndexOf("COGNOME:") + 8;
                        int inizio_nome = riga.IndexOf(" NOME:") + 6;
                        int fine = riga.IndexOf("SESSO:");
                        string cognome = riga.Substring(inizio, inizio_nome - inizio - 5).Trim();
                        string nome = riga.Substring(inizio_nome, fine - inizio_nome - 6).Trim();
                        w3.cognome = cognome;
                        w3.nome = nome;
                    }
                    //bisognerebbe aggiungere "recapiti" nonostante sia minuscolo nel documento c'è stato un errore nel "cognome:"
                    //altimenti il testo precedente veniva riportato sul campo cognome "SESSO:"
                    if (riga.Contains("RECAPITI:") & personali && w3.cellulare.Equals(""))
                    {
                        int inizio = riga.IndexOf("COGNOME:") + 8;
                        int inizio_nome = riga.IndexOf(" NOME:") + 6;
                        int fine = riga.IndexOf("SESSO:");
                        string cognome = riga.Substring(inizio, inizio_nome - inizio - 5).Trim();
                        string nome = riga.Substring(inizio_nome, fine - inizio_nome - 6).Trim();
                        w3.cognome = cognome;
                        w3.nome = nome;
                    }
                    // 23 skips the label. The line number is set only when at least 15 characters
                    // follow, and exactly those 15 are kept, so a shorter tail leaves numero_linea
                    // as it was.
                    if (riga.Contains("SUL NUMERO DI TELEFONO:"))
                    {
                        int inizio = riga.IndexOf("SUL NUMERO DI TELEFONO:") + 23;
                        if (riga.Length >= inizio + 15)
                        {
                            String telefono = riga.Substring(inizio, 15).Trim();
                            w3.numero_linea = telefono;
                        }
                    }
                    // Expects CODICE FISCALE: and then EMAIL: on the same line, and skips the
                    // table heading that names COGNOME NOME. inizio_email lands one past EMAIL:
                    // and its space, so the code slice ends where EMAIL: starts. For CODICE
                    // FISCALE: XXXX EMAIL: VALORE, inizio is 15 and inizio_email 28; the slice is
                    // 6 characters trimmed to XXXX, and the email is VALORE.
                    if (riga.Contains("CODICE FISCALE:") && !riga.Contains("COGNOME NOME"))
                    {
                        int inizio = riga.IndexOf("CODICE FISCALE:") + 15;
                        int inizio_email = riga.IndexOf("EMAIL:") + 7;
                        String cf = riga.Substring(inizio, inizio_email - inizio - 7).Trim();
                        w3.codice_fiscale = cf;
                        // Covers EMAIL: sitting at the very end of the line, which puts
                        // inizio_email one past the end; the email is then left unchanged.
                        if (inizio_email <= riga.Length)
                        {
                            String email = riga.Substring(inizio_email, riga.Length - inizio_email).Trim();
                            w3.email = email;
                        }
                    }
                    // Fallback email taken after the INDIRIZZO SPEDIZIONE CONTO TELEFONICO
                    // heading, only while no email was found above. The space before MAIL: keeps a
                    // plain EMAIL: label from matching here.
                    if (riga.Contains(" MAIL:") && trovato_telefono && w3.email.Equals(""))
                    {
                        int inizio_email = riga.IndexOf("MAIL:") + 5;
                        if (inizio_email <= riga.Length)
                        {
                            String email = riga.Substring(inizio_email, riga.Length - inizio_email).Trim();
                            w3.email = email;
                        }
                    }
                }
            }
            catch (Exception pex)
            {
                new email().sendMail("software@softwarehouse.example", cliente, "software@softwarehouse.example",
                   "ERRORE IMPORTAZIONE PDA W3 " + cliente, "ECCEZIONE " + pex.Message, null, filename);
                throw new Exception("ERRORE IMPORTAZIONE PDA");
            }
            return w3;
        }
        /// <summary>
        /// Same one-pass, 45-line scheme as pda_fisso, for texts that also contain the company-data
        /// phrase. It sets cliente_partiva_iva, reads company name and tax number, and takes the
        /// person's names only after the DATI DEL LEGALE RAPPRESENTANTE heading.
        /// </summary>
        private PDA_W3 pda_partitaiva(string testo_pda, string cliente, string filename)
        {
            // legale turns on at the legal-representative heading and email_fonte at the shipping
            // heading; both stay on for the rest of the pass.
            bool fisso = false;
            bool legale = false;
            bool trovato_telefono = false;
            bool email_fonte = false;
            PDA_W3 w3 = new PDA_W3();
            w3.cliente_partiva_iva = true;
            testo_pda = testo_pda.ToUpper();
            try
            {
                string[] lista_righe = testo_pda.Split(new string[1] { Environment.NewLine }, StringSplitOptions.None);
                int count = 0;
                foreach (string riga in lista_righe)
                {
                    count++;
                    if (count > 45) return w3;
                    if (riga.Contains("DETTAGLIO DELL'UBICAZIONE DELLA LINEA"))
                        fisso = true;
                    if (riga.Contains("DATI DEL LEGALE RAPPRESENTANTE"))
                        legale = true;
                    if (riga.Contains("INDIRIZZO SPEDIZIONE CONTO TELEFONICO"))
                        email_fonte = true;
                    if (riga.Contains("NUMERO CONTRATTO"))
                    {
                        int inizio = riga.IndexOf("NUMERO CONTRATTO") + 16;
                        string codice_contratto = riga.Substring(inizio, riga.Length - inizio).Trim();
                        w3.codice_contratto = codice_contratto;
                    }
                    // Unlike pda_fisso, every RECAPITO: line with at least 15 characters after the
                    // label overwrites cellulare, so the last one within the first 45 lines wins.
                    if (riga.Contains("RECAPITO:"))
                    {
                        int inizio = riga.IndexOf("RECAPITO:") + 9;
                        if (riga.Length >= inizio + 15)
                        {
                            String telefono = riga.Substring(inizio, 15).Trim();
                            w3.cellulare = telefono;
                        }
                    }
                    // All three labels must be on one line in this order. 16 and 32 are the
                    // lengths of RAGIONE SOCIALE: and PARTITA IVA/COD.FISCALE AZIENDA:, so the
                    // company name runs up to the tax-number label and the tax number runs up to
                    // FORMA GIURIDICA.
                    if (riga.Contains("RAGIONE SOCIALE:"))
                    {
                        int inizio = riga.IndexOf("RAGIONE SOCIALE:") + 16;
                        int inizio_partita = riga.IndexOf("PARTITA IVA/COD.FISCALE AZIENDA:");
                        string ragione_sociale = riga.Substring(inizio, inizio_partita - inizio).Trim();
                        w3.ragionesociale = ragione_sociale;
                        inizio_partita = inizio_partita + 32;
                        int inizio_forma = riga.IndexOf("FORMA GIURIDICA");
                        string partita_iva = riga.Substring(inizio_partita, inizio_forma - inizio_partita).Trim();
                        w3.pi = partita_iva;
                    }
                    // Uses the same offsets as pda_fisso, including the six-character margin
                    // before SESSO:.
                    if (riga.Contains("COGNOME:") & legale)
                    {
                        int inizio = riga.IndexOf("COGNOME:") + 8;
                        int inizio_nome = riga.IndexOf(" NOME:") + 6;
                        int fine = riga.IndexOf("SESSO:");
                        string cognome = riga.Substring(inizio, inizio_nome - inizio - 5).Trim();
                        string nome = riga.Substring(inizio_nome, fine - inizio_nome - 6).Trim();
                        w3.cognome = cognome;
                        w3.nome = nome;
                    }
                    //bisognerebbe aggiungere "recapiti" nonostante sia minuscolo nel documento c'è stato un errore nel "cognome:"
                    //altimenti il testo precedente veniva riportato sul campo cognome "SESSO:"
                    if (riga.Contains("RECAPITI:") & legale && w3.cellulare.Equals(""))
                    {
                        int inizio = riga.IndexOf("COGNOME:") + 8;
                        int inizio_nome = riga.IndexOf(" NOME:") + 6;
                        int fine = riga.IndexOf("SESSO:");
                        string cognome = riga.Substring(inizio, inizio_nome - inizio - 5).Trim();
                        string nome = riga.Substring(inizio_nome, fine - inizio_nome - 6).Trim();
                        w3.cognome = cognome;
                        w3.nome = nome;
                    }
                    if (riga.Contains("SUL NUMERO DI TELEFONO:"))
                    {
                        int inizio = riga.IndexOf("SUL NUMERO DI TELEFONO:") + 23;
                        if (riga.Length >= inizio + 15)
                        {
                            String telefono = riga.Substring(inizio, 15).Trim();
                            w3.numero_linea = telefono;
                        }
                    }
                    if (riga.Contains("CODICE FISCALE:") && !riga.Contains("COGNOME NOME"))
                    {
                        int inizio = riga.IndexOf("CODICE FISCALE:") + 15;
                        int inizio_email = riga.IndexOf("EMAIL:") + 7;
                        String cf = riga.Substring(inizio, inizio_email - inizio - 7).Trim();
                        w3.codice_fiscale = cf;
                        if (inizio_email <= riga.Length)
                        {
                            String email = riga.Substring(inizio_email, riga.Length - inizio_email).Trim();
                            w3.email = email;
                        }
                    }
                    // After the shipping heading, every line with a separate MAIL: label replaces
                    // the email found so far, unlike pda_fisso, which fills it only when it is
                    // empty.
                    if (riga.Contains(" MAIL:") && email_fonte)
                    {
                        int inizio_email = riga.IndexOf("MAIL:") + 5;
                        if (inizio_email <= riga.Length)
                        {
                            String email = riga.Substring(inizio_email, riga.Length - inizio_email).Trim();
                            w3.email = email;
                        }
                    }
                }
            }
            catch (Exception pex)
            {
                new email().sendMail("software@softwarehouse.example", cliente, "software@softwarehouse.example",
                   "ERRORE IMPORTAZIONE PDA W3 " + cliente, "ECCEZIONE " + pex.Message, null, filename);
                throw new Exception("ERRORE IMPORTAZIONE PDA");
            }
            return w3;
        }
        /// <summary>
        /// One pass over the first 45 lines, read with two sets of labels. Before the DATI DEL
        /// CLIENTE heading, the name ends at DATA DI NASCITA and the tax code sits with PARTITA
        /// IVA: and CAP:. After it, the name ends at SESSO and the tax number follows the company
        /// label.
        /// </summary>
        private PDA_W3 pda_mobilecb(string testo_pda, string cliente, string filename)
        {
            bool firma_elettronica = false;
            bool personali = false;
            bool sim = false;
            PDA_W3 w3 = new PDA_W3();
            try
            {
                testo_pda = testo_pda.ToUpper();
                string[] lista_righe = testo_pda.Split(new string[1] { Environment.NewLine }, StringSplitOptions.None);
                int count = 0;
                foreach (string riga in lista_righe)
                {
                    count++;
                    if (count > 45) return w3;
                    // 17 is the length of CODICE CONTRATTO:; the value is the rest of the line.
                    if (riga.Contains("CODICE CONTRATTO"))
                    {
                        int inizio = riga.IndexOf("CODICE CONTRATTO:") + 17;
                        string codice_contratto = riga.Substring(inizio, riga.Length - inizio).Trim();
                        w3.codice_contratto = codice_contratto;
                    }
                    if (riga.Contains("COGNOME:") && !personali)
                    {
                        int inizio = riga.IndexOf("COGNOME:") + 8;
                        int inizio_nome = riga.IndexOf(" NOME:") + 6;
                        // In this section the first name ends six characters before DATA DI
                        // NASCITA: instead of SESSO:.
                        int fine = riga.IndexOf("DATA DI NASCITA:");
                        string cognome = riga.Substring(inizio, inizio_nome - inizio - 5).Trim();
                        string nome = riga.Substring(inizio_nome, fine - inizio_nome - 6).Trim();
                        w3.cognome = cognome;
                        w3.nome = nome;
                    }
                    // The tax code runs from after CODICE FISCALE: to PARTITA IVA:, and the tax
                    // number from after that 12-character label to CAP:, so all three labels must
                    // appear in that order on the line.
                    if (riga.Contains("CODICE FISCALE:") && !personali && riga.Contains("PARTITA IVA:"))
                    {
                        int inizio = riga.IndexOf("CODICE FISCALE:") + 15;
                        int fine_codice = riga.IndexOf("PARTITA IVA:");
                        int fine_piva = riga.IndexOf("CAP:");
                        string codice_fiscale = riga.Substring(inizio, fine_codice - inizio).Trim();
                        fine_codice = fine_codice + 12;
                        string partita_iva = riga.Substring(fine_codice, fine_piva - fine_codice).Trim();
                        w3.pi = partita_iva;
                        w3.codice_fiscale = codice_fiscale;
                    }
                    // The email line is recognised by DATA RILASCIO on the same line. The value is
                    // everything after EMAIL:, so EMAIL: must be the last label on it.
                    if (riga.Contains("EMAIL:") && !personali && riga.Contains("DATA RILASCIO"))
                    {
                        int inizio_email = riga.IndexOf("EMAIL:") + 6;
                        string email = riga.Substring(inizio_email, riga.Length - inizio_email).Trim();
                        w3.email = email;
                    }
                    if (riga.Contains("COGNOME:") & personali)
                    {
                        int inizio = riga.IndexOf("COGNOME:") + 8;
                        int inizio_nome = riga.IndexOf(" NOME:") + 6;
                        int fine = riga.IndexOf("SESSO:");
                        string cognome = riga.Substring(inizio, inizio_nome - inizio - 5).Trim();
                        string nome = riga.Substring(inizio_nome, fine - inizio_nome - 6).Trim();
                        w3.cognome = cognome;
                        w3.nome = nome;
                    }
                    // After the client heading the tax number follows the company label and runs
                    // to the end of the line.
                    if (riga.Contains("CODICE FISCALE:") & personali)
                    {
                        int inizio = riga.IndexOf("CODICE FISCALE:") + 15;
                        int fine_codice = riga.IndexOf("PARTITA IVA/COD.FISCALE AZIENDA:");
                        string codice_fiscale = riga.Substring(inizio, fine_codice - inizio).Trim();
                        fine_codice = fine_codice + 32;
                        string partita_iva = riga.Substring(fine_codice, riga.Length - fine_codice).Trim();
                        w3.codice_fiscale = codice_fiscale;
                        w3.pi = partita_iva;
                    }
                    if (riga.Contains("DATI FIRMA ELETTRONICA"))
                        firma_elettronica = true;
                    if (riga.Contains("DATI DELLA SIM WINDTRE"))
                        sim = true;
                    // personali is switched on only after this line's field checks, so the heading
                    // line itself is still read with the earlier rules.
                    if (riga.Contains("DATI DEL CLIENTE"))
                        personali = true;
                    // EMAIL: must precede the phone label: subtracting 19 from inizio_numero makes
                    // the email end where NUMERO DI TELEFONO: starts. The phone is the rest of the
                    // line with every +39 removed.
                    if ((riga.Contains("NUMERO DI TELEFONO") && riga.Contains("EMAIL")) && personali)
                    {
                        int inizio_email = riga.IndexOf(" EMAIL:") + 7;
                        int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:") + 19;
                        string email = riga.Substring(inizio_email, inizio_numero - 19 - inizio_email).Trim();
                        string numero = riga.Substring(inizio_numero, riga.Length - inizio_numero).Trim();
                        numero = numero.Replace("+39", "");
                        w3.email = email;
                        w3.cellulare = numero;
                    }
                    // 30 and 21 are the lengths of NUMERO DI TELEFONO DA PORTARE: and of SERIALE
                    // SIM (ICCID): with its leading space. The number therefore ends at the space
                    // before SERIALE, and the serial is the rest of the line. The number also
                    // becomes cellulare when none was found.
                    if (riga.Contains("NUMERO DI TELEFONO DA PORTARE") && riga.Contains("SERIALE"))
                    {
                        int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO DA PORTARE:") + 30;
                        int inizio_seriale = riga.IndexOf(" SERIALE SIM (ICCID):") + 21;
                        string numero = riga.Substring(inizio_numero, inizio_seriale - inizio_numero - 21).Trim();
                        numero = numero.Replace("+39", "");
                        string seriale = riga.Substring(inizio_seriale, riga.Length - inizio_seriale).Trim();
                        w3.numero_linea = numero;
                        w3.seriale_sim = seriale;
                        if (w3.cellulare.Equals(""))
                            w3.cellulare = w3.numero_linea;
                    }
                }
            }
            catch (Exception pex)
            {
                new email().sendMail("software@softwarehouse.example", cliente, "software@softwarehouse.example",
                   "ERRORE IMPORTAZIONE PDA W3 " + cliente, "ECCEZIONE " + pex.Message, null, filename);
                throw new Exception("ERRORE IMPORTAZIONE PDA");
            }
            return w3;
        }
        /// <summary>
        /// Jumps to section headings instead of walking the text once. Array.FindIndex finds the
        /// first line holding each heading, and a short window after it is searched: 5 lines, or 10
        /// for the client block. Later sections fill cellulare only when it is still empty. A
        /// window that runs past the last line before its loop stops throws, and the catch treats
        /// it like any other parse error.
        /// </summary>
        private PDA_W3 pda_mobilecb_new(string testo_pda, string cliente, string filename)
        {
            bool firma_elettronica = false;
            bool personali = false;
            bool sim = false;
            PDA_W3 w3 = new PDA_W3();
            try
            {
                testo_pda = testo_pda.ToUpper();
                string[] lista_righe = testo_pda.Split(new string[1] { Environment.NewLine }, StringSplitOptions.None);
                int count = 0;
                #region Codice Contratto
                var index = Array.FindIndex(lista_righe, str => str.Contains("CODICE CONTRATTO"));
                if (index >= 0)
                {
                    // Only the first line with CODICE CONTRATTO is used; 17 skips the label with
                    // its colon.
                    int inizio = lista_righe[index].IndexOf("CODICE CONTRATTO:") + 17;
                    string codice_contratto = lista_righe[index].Substring(inizio, lista_righe[index].Length - inizio).Trim();
                    w3.codice_contratto = codice_contratto;
                }
                #endregion
                #region Firma Eletronica
                var index_lista_righe_firma_elettronica = Array.FindIndex(lista_righe, str => str.Contains("DATI FIRMA ELETTRONICA"));
                // Skipped when either cellulare or email already has a value.
                if (index_lista_righe_firma_elettronica >= 0 && w3.cellulare.Equals("") && w3.email.Equals(""))
                {
                    for (int i = index_lista_righe_firma_elettronica; i < index_lista_righe_firma_elettronica + 5; i++)
                    {
                        var riga = lista_righe[i];
                        if (lista_righe[i].Contains("NUMERO DI TELEFONO") && lista_righe[i].Contains("EMAIL"))
                        {
                            // In this block the phone label comes before the email label. The
                            // number is sliced up to EMAIL: and cleared of +39, then the email is
                            // the rest of the line after the 6-character label.
                            int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:") + 19;
                            int inizio_email = riga.IndexOf("EMAIL:");
                            string numero = riga.Substring(inizio_numero, inizio_email - inizio_numero).Trim();
                            inizio_email = inizio_email + 6;
                            numero = numero.Replace("+39", "");
                            string email = riga.Substring(inizio_email, riga.Length - inizio_email).Trim();
                            w3.cellulare = numero;
                            w3.email = email;
                            break;
                        }
                    }
                }
                #endregion
                // Found once and used for names, tax codes and the email/phone fallback; -1 skips
                // the whole block.
                var index_lista_righe = Array.FindIndex(lista_righe, str => str.Contains("DATI DEL CLIENTE"));
                #region Cognome e Nome
                if (index_lista_righe >= 0 && w3.cognome.Equals(""))
                {
                    for (int i = index_lista_righe; i < index_lista_righe + 10; i++)
                    {
                        var riga = lista_righe[i];
                        if (riga.Contains("COGNOME:") && riga.Contains("NOME"))
                        {
                            int inizio = riga.IndexOf("COGNOME:") + 8;
                            // Here the slices end exactly at the next label. For COGNOME: AAA
                            // NOME: BBB SESSO: M, inizio is 8 and the space-prefixed NOME: starts
                            // at 12, so the surname slice is 4 characters, trimmed to AAA. Adding
                            // 7 then skips the label and one space to 19. The name is the 4
                            // characters before SESSO: at 23, trimmed to BBB.
                            int inizio_nome = riga.IndexOf(" NOME:");
                            string cognome = riga.Substring(inizio, inizio_nome - inizio).Trim();

                            inizio_nome += 7;
                            int fine = riga.IndexOf("SESSO:");
                            string nome = riga.Substring(inizio_nome, fine - inizio_nome).Trim();
                            w3.cognome = cognome;
                            w3.nome = nome;
                        }
                        // Three shapes are handled. When the company label follows, the code runs
                        // up to it. Otherwise, when at least 18 characters follow the colon,
                        // exactly 17 are taken without trimming, room for one space and a
                        // 16-character code. A shorter tail is taken whole and trimmed.
                        if (riga.Contains("CODICE FISCALE:"))
                        {
                            var _cf = "";
                            int inizio = riga.IndexOf("CODICE FISCALE:") + 15;
                            int fine = riga.IndexOf("PARTITA IVA/COD.FISCALE AZIENDA:");
                            if (fine > inizio)
                                _cf = riga.Substring(inizio, fine - inizio).Trim(); //Imposta il codice fiscale
                            else if ((riga.Length - inizio) >= 18)
                                _cf = riga.Substring(inizio, 17);
                            else
                                _cf = riga.Substring(inizio, riga.Length - inizio).Trim(); //Imposta il codice fiscale
                            w3.codice_fiscale = _cf;

                            // fine is above zero when the company label is present; 32 skips that
                            // label, and the rest of the line is the tax number.
                            if (fine > 0)
                            {
                                fine = fine + 32;
                                string piva = riga.Substring(fine, riga.Length - fine).Trim(); //imposta la partita iva 
                                w3.pi = piva;
                            }
                        }
                        // Here EMAIL: precedes the phone label. Each value is written only if
                        // still empty, and the break ends the client window at this line, so name
                        // or tax-code lines after it are not read.
                        if (riga.Contains("EMAIL") && riga.Contains("NUMERO DI TELEFONO") && (w3.email.Equals("") || w3.cellulare.Contains("")))
                        {
                            int inizio_email = riga.IndexOf("EMAIL:") + 6;
                            int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:");

                            if (w3.email.Equals(""))
                                w3.email = riga.Substring(inizio_email, inizio_numero - inizio_email).Trim();

                            if (w3.cellulare.Equals(""))
                                w3.cellulare = riga.Substring(inizio_numero + 19, riga.Length - inizio_numero - 19).Trim().Replace("+39", "");
                            break;

                        }

                    }
                }
                #endregion
                #region Sim
                // DATI DELLA SIM also matches longer headings that start with it. When the line is
                // found, the number replaces numero_linea. 20 is the length of SERIALE SIM
                // (ICCID):, and the serial is the rest of the line.
                var index_lista_righe_sim = Array.FindIndex(lista_righe, str => str.Contains("DATI DELLA SIM"));
                if (index_lista_righe_sim >= 0)
                {
                    for (int i = index_lista_righe_sim; i < index_lista_righe_sim + 5; i++)
                    {
                        var riga = lista_righe[i];
                        if (lista_righe[i].Contains("NUMERO DI TELEFONO:") && lista_righe[i].Contains("SERIALE SIM (ICCID):"))
                        {
                            int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:") + 19;
                            int inizio_seriale = riga.IndexOf("SERIALE SIM (ICCID):");
                            string numero = riga.Substring(inizio_numero, inizio_seriale - inizio_numero).Trim();
                            numero = numero.Replace("+39", "");
                            w3.numero_linea = numero;
                            if (w3.cellulare.Equals(""))
                                w3.cellulare = numero;
                            inizio_seriale = inizio_seriale + 20;

                            string seriale = riga.Substring(inizio_seriale, riga.Length - inizio_seriale).Trim();
                            w3.seriale_sim = seriale;
                            break;
                        }
                    }
                }
                #endregion
                #region Sim proposta di cessione
                //verifica se ci sono anche i dati per la proposta di cessione, solo se il seriale sim non è stato trovato precedentemente
                if (w3.seriale_sim.Equals("") && w3.numero_linea.Equals("") && testo_pda.Contains("PROPOSTA DI CESSIONE DEL CONTRATTO"))
                {
                    // Searches the whole text rather than a window, for the first line with both
                    // the serial and the phone labels; the slicing matches the SIM block above.
                    index_lista_righe_sim = Array.FindIndex(lista_righe, str => str.Contains("SERIALE SIM (ICCID)") && str.Contains("NUMERO DI TELEFONO:"));
                    if (index_lista_righe_sim >= 0)
                    {
                        var riga = lista_righe[index_lista_righe_sim];
                        if (lista_righe[index_lista_righe_sim].Contains("NUMERO DI TELEFONO:") && lista_righe[index_lista_righe_sim].Contains("SERIALE SIM (ICCID):"))
                        {
                            int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:") + 19;
                            int inizio_seriale = riga.IndexOf("SERIALE SIM (ICCID):");
                            string numero = riga.Substring(inizio_numero, inizio_seriale - inizio_numero).Trim();
                            numero = numero.Replace("+39", "");
                            w3.numero_linea = numero;
                            if (w3.cellulare.Equals(""))
                                w3.cellulare = numero;
                            inizio_seriale = inizio_seriale + 20;
                            string seriale = riga.Substring(inizio_seriale, riga.Length - inizio_seriale).Trim();
                            w3.seriale_sim = seriale;
                        }
                    }
                }
                #endregion
            }
            catch (Exception pex)
            {
                // As in the other parsers, the error details go out through sendMail and the
                // caller gets a fixed message.
                new email().sendMail("software@softwarehouse.example", cliente, "software@softwarehouse.example",
                   "ERRORE IMPORTAZIONE PDA W3 " + cliente, "ECCEZIONE " + pex.Message, null, filename);
                throw new Exception("ERRORE IMPORTAZIONE PDA");
            }
            return w3;
        }
        /// <summary>
        /// One pass over the first 45 lines. Name and tax-code lines are read wherever they appear,
        /// while phone/email and SIM lines count only after their headings. A heading sets its flag
        /// before the checks on the same line run.
        /// </summary>
        private PDA_W3 pda_mobile(string testo_pda, string cliente, string filename)
        {
            bool firma_elettronica = false;
            bool sim = false;
            PDA_W3 w3 = new PDA_W3();
            try
            {
                testo_pda = testo_pda.ToUpper();
                string[] lista_righe = testo_pda.Split(new string[1] { Environment.NewLine }, StringSplitOptions.None);
                int count = 0;
                foreach (string riga in lista_righe)
                {
                    count++;
                    if (count > 45) return w3;
                    if (riga.Contains("CODICE CONTRATTO"))
                    {
                        int inizio = riga.IndexOf("CODICE CONTRATTO:") + 17;
                        string codice_contratto = riga.Substring(inizio, riga.Length - inizio).Trim();
                        w3.codice_contratto = codice_contratto;
                    }
                    if (riga.Contains("COGNOME:"))
                    {
                        int inizio = riga.IndexOf("COGNOME:") + 8;
                        int inizio_nome = riga.IndexOf(" NOME:") + 6;
                        int fine = riga.IndexOf("SESSO:");
                        string cognome = riga.Substring(inizio, inizio_nome - inizio - 5).Trim();
                        string nome = riga.Substring(inizio_nome, fine - inizio_nome - 6).Trim();
                        w3.cognome = cognome;
                        w3.nome = nome;
                    }
                    // The tax code is the whole rest of the line, so the label must be last on it;
                    // a later CODICE FISCALE: line overwrites an earlier one.
                    if (riga.Contains("CODICE FISCALE:"))
                    {
                        int inizio = riga.IndexOf("CODICE FISCALE:") + 15;
                        string codice_fiscale = riga.Substring(inizio, riga.Length - inizio).Trim();
                        w3.codice_fiscale = codice_fiscale;
                    }
                    if (riga.Contains("DATI FIRMA ELETTRONICA"))
                        firma_elettronica = true;
                    if (riga.Contains("DATI DELLA SIM WINDTRE"))
                        sim = true;
                    // Phone label first, then email. inizio_email is one past the space-prefixed
                    // EMAIL: label and its space, so subtracting 6 makes the number end at the
                    // space before EMAIL:, which Trim removes.
                    if ((riga.Contains("NUMERO DI TELEFONO") && riga.Contains("EMAIL")) & firma_elettronica)
                    {
                        int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:") + 19;
                        int inizio_email = riga.IndexOf(" EMAIL:") + 7;
                        string numero = riga.Substring(inizio_numero, inizio_email - inizio_numero - 6).Trim();
                        numero = numero.Replace("+39", "");
                        string email = riga.Substring(inizio_email, riga.Length - inizio_email).Trim();
                        w3.cellulare = numero;
                        w3.email = email;
                    }
                    // The number ends at the space before SERIALE (21 characters counting that
                    // space), and the serial is the rest of the line. With +39 stripped, the
                    // number goes to numero_linea, leaving cellulare untouched.
                    if ((riga.Contains("NUMERO DI TELEFONO") && riga.Contains("SERIALE")) & sim)
                    {
                        int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:") + 19;
                        int inizio_seriale = riga.IndexOf(" SERIALE SIM (ICCID):") + 21;
                        string numero = riga.Substring(inizio_numero, inizio_seriale - inizio_numero - 21).Trim();
                        numero = numero.Replace("+39", "");
                        string seriale = riga.Substring(inizio_seriale, riga.Length - inizio_seriale).Trim();
                        w3.numero_linea = numero;
                        w3.seriale_sim = seriale;
                    }
                }
            }
            catch (Exception pex)
            {
                new email().sendMail("software@softwarehouse.example", cliente, "software@softwarehouse.example",
                   "ERRORE IMPORTAZIONE PDA W3 " + cliente, "ECCEZIONE " + pex.Message, null, filename);
                throw new Exception("ERRORE IMPORTAZIONE PDA");
            }
            return w3;
        }
        /// <summary>
        /// Same single-pass scheme for texts with the first marker near the top, but it reads only
        /// 30 lines and recognises lines by an extra label. Names need SESSO on the line, phone and
        /// email need RILASCIATO DA, and the SIM line uses CODICE ICCID.
        /// </summary>
        private PDA_W3 pda_mobileverymobile(string testo_pda, string cliente, string filename)
        {
            bool firma_elettronica = false;
            bool sim = false;
            PDA_W3 w3 = new PDA_W3();
            try
            {
                testo_pda = testo_pda.ToUpper();
                string[] lista_righe = testo_pda.Split(new string[1] { Environment.NewLine }, StringSplitOptions.None);
                int count = 0;
                foreach (string riga in lista_righe)
                {
                    count++;
                    if (count > 30) return w3;
                    if (riga.Contains("CODICE CONTRATTO"))
                    {
                        int inizio = riga.IndexOf("CODICE CONTRATTO:") + 17;
                        string codice_contratto = riga.Substring(inizio, riga.Length - inizio).Trim();
                        w3.codice_contratto = codice_contratto;
                    }
                    if (riga.Contains("COGNOME:") && riga.Contains("SESSO"))
                    {
                        int inizio = riga.IndexOf("COGNOME:") + 8;
                        int inizio_nome = riga.IndexOf(" NOME:") + 6;
                        int fine = riga.IndexOf("SESSO:");
                        string cognome = riga.Substring(inizio, inizio_nome - inizio - 5).Trim();
                        string nome = riga.Substring(inizio_nome, fine - inizio_nome - 6).Trim();
                        w3.cognome = cognome;
                        w3.nome = nome;
                    }
                    if (riga.Contains("CODICE FISCALE:"))
                    {
                        int inizio = riga.IndexOf("CODICE FISCALE:") + 15;
                        string codice_fiscale = riga.Substring(inizio, riga.Length - inizio).Trim();
                        w3.codice_fiscale = codice_fiscale;
                    }

                    if (riga.Contains("DATI FIRMA ELETTRONICA"))
                        firma_elettronica = true;
                    if (riga.Contains("DATI DELLA SIM"))
                        sim = true;
                    // Email comes before the phone label here: subtracting 19 from inizio_numero
                    // brings the end of the email back to the start of NUMERO DI TELEFONO:.
                    if (riga.Contains("NUMERO DI TELEFONO") && riga.Contains("EMAIL") && riga.Contains("RILASCIATO DA"))
                    {
                        int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:") + 19;
                        int inizio_email = riga.IndexOf(" EMAIL:") + 7;
                        string email = riga.Substring(inizio_email, inizio_numero - inizio_email - 19).Trim();
                        string numero = riga.Substring(inizio_numero, riga.Length - inizio_numero).Trim();
                        numero = numero.Replace("+39", "");
                        w3.cellulare = numero;
                        w3.email = email;
                    }
                    // 14 is the length of the space-prefixed CODICE ICCID: label, so the number
                    // stops at that space and the serial is the rest of the line.
                    if ((riga.Contains("NUMERO DI TELEFONO") && riga.Contains("ICCID")) & sim)
                    {
                        int inizio_numero = riga.IndexOf("NUMERO DI TELEFONO:") + 19;
                        int inizio_seriale = riga.IndexOf(" CODICE ICCID:") + 14;
                        string numero = riga.Substring(inizio_numero, inizio_seriale - inizio_numero - 14).Trim();
                        numero = numero.Replace("+39", "");
                        string seriale = riga.Substring(inizio_seriale, riga.Length - inizio_seriale).Trim();
                        w3.numero_linea = numero;
                        w3.seriale_sim = seriale;
                    }
                }
            }
            catch (Exception pex)
            {
                // Unlike the other parsers, the mail subject here does not include cliente.
                new email().sendMail("software@softwarehouse.example", cliente, "software@softwarehouse.example",
                   "ERRORE IMPORTAZIONE PDA W3 ", "ECCEZIONE " + pex.Message, null, filename);
                throw new Exception("ERRORE IMPORTAZIONE PDA");
            }
            return w3;
        }
        /// <summary>
        /// Scrapes customer fields from an HTML page and returns them through the ref arguments.
        /// Each value is cut from the text between one label's closing div and the next label, then
        /// taken from the inner div content after its last &gt;. The outer try swallows any error.
        /// Fields reached before a failure keep their new values, and the rest keep what the caller
        /// passed.
        /// </summary>
        public void elabora_pagina_invoice(string webtext, ref string cognome, ref string nome, ref string telefono, ref string cf)
        {
            string cap = "";
            string cod = "";
            string cmata = "";

            try
            {
                try
                {
                    // 26 is the length of Identificativo Anagrafica:. The value is taken up to the
                    // next </div><span, then after its last >, and kept as telefono only if it
                    // parses as a 64-bit integer. Anything else is ignored by the empty catch, and
                    // telefono is left unchanged.
                    string val = webtext.Substring(webtext.IndexOf("Identificativo Anagrafica:")+26, webtext.IndexOf("</div><span", webtext.IndexOf("Identificativo Anagrafica:")+26) -  webtext.IndexOf("Identificativo Anagrafica:") - 26);
                    val = val.Substring(val.LastIndexOf(">") + 1, val.Length - val.LastIndexOf(">") -1);
                    long chk = Convert.ToInt64(val);
                    telefono = val;
                }
                catch (Exception ex)
                { }
                // When a COD CLIENTE field exists it ends the CAP slice; otherwise CAP runs up to
                // the CODICE FISCALE label.
                if (webtext.Contains("COD CLIENTE</div>"))
                {
                    // Pattern used for every field: cut between two labels, then from after <div
                    // class= (11 characters) to the next </div, then after the last >. For a slice
                    // containing <div class="v">12345</div>, the middle step leaves "v">12345 and
                    // the last step leaves 12345.
                    string capx = webtext.Substring(webtext.IndexOf("CAP</div>") + 10, webtext.IndexOf("COD CLIENTE</div>") - webtext.IndexOf("CAP</div>") - 10);
                    capx = capx.Substring(capx.IndexOf("<div class=") + 11, capx.IndexOf("</div") - capx.IndexOf("<div class=") - 11);
                    cap = capx.Substring(capx.LastIndexOf(">") + 1, capx.Length - capx.LastIndexOf(">") - 1);
                    string codx = webtext.Substring(webtext.IndexOf("COD CLIENTE</div>") + 17, webtext.IndexOf("CODICE FISCALE</div>") - webtext.IndexOf("COD CLIENTE</div>") - 17);
                    codx = codx.Substring(codx.IndexOf("<div class=") + 11, codx.IndexOf("</div") - codx.IndexOf("<div class=") - 11);
                    cod = codx.Substring(codx.LastIndexOf(">") + 1, codx.Length - codx.LastIndexOf(">") - 1);
                }
                else
                {
                    string capx = webtext.Substring(webtext.IndexOf("CAP</div>") + 10, webtext.IndexOf("CODICE FISCALE</div>") - webtext.IndexOf("CAP</div>") - 10);
                    capx = capx.Substring(capx.IndexOf("<div class=") + 11, capx.IndexOf("</div") - capx.IndexOf("<div class=") - 11);
                    cap = capx.Substring(capx.LastIndexOf(">") + 1, capx.Length - capx.LastIndexOf(">") - 1); 
                }
                // The tax code runs from the CODICE FISCALE label to the COGNOME label; an
                // exception here or in the surname step skips every later field.
                string cfx = webtext.Substring(webtext.IndexOf("CODICE FISCALE</div>") + 20, webtext.IndexOf("COGNOME</div>") - webtext.IndexOf("CODICE FISCALE</div>") - 20);
                cfx = cfx.Substring(cfx.IndexOf("<div class=") + 11, cfx.IndexOf("</div") - cfx.IndexOf("<div class=") - 11);
                cf = cfx.Substring(cfx.LastIndexOf(">") + 1, cfx.Length - cfx.LastIndexOf(">") - 1);
                
                
                string cognomex = webtext.Substring(webtext.IndexOf("COGNOME</div>") + 13, webtext.IndexOf("COMUNE</div>") - webtext.IndexOf("COGNOME</div>") - 13);
                cognomex = cognomex.Substring(cognomex.IndexOf("<div class=") + 11, cognomex.IndexOf("</div") - cognomex.IndexOf("<div class=") - 11);
                cognome = cognomex.Substring(cognomex.LastIndexOf(">") + 1, cognomex.Length - cognomex.LastIndexOf(">") - 1);
                try
                {
                    // The leading > in >NOME</div> keeps the search from matching the end of
                    // COGNOME</div>. A failure in this step is swallowed locally, so parsing goes
                    // on to the phone and name fields.
                    string cmatax = webtext.Substring(webtext.IndexOf("COMUNE</div>") + 12, webtext.IndexOf(">NOME</div>") - webtext.IndexOf("COMUNE</div>") - 12);
                    cmatax = cmatax.Substring(cmatax.IndexOf("<div class=") + 11, cmatax.IndexOf("</div") - cmatax.IndexOf("<div class=") - 11);
                    cmata = cmatax.Substring(cmatax.LastIndexOf(">") + 1, cmatax.Length - cmatax.LastIndexOf(">") - 1); 
                }
                catch (Exception ex )
                { }
                // Falls back to the MOB1 field only when neither the caller nor the numeric
                // identifier supplied a phone.
                if (telefono.Equals(""))
                {
                    string mob1 = webtext.Substring(webtext.IndexOf("MOB1</div>") + 10, webtext.IndexOf(">NOME</div>") - webtext.IndexOf("MOB1</div>") - 10);
                    mob1 = mob1.Substring(mob1.IndexOf("<div class=") + 11, mob1.IndexOf("</div") - mob1.IndexOf("<div class=") - 11);
                    telefono = mob1.Substring(mob1.LastIndexOf(">") + 1, mob1.Length - mob1.LastIndexOf(">") - 1);
                }
                // The first name ends at the POS label when the page has one, otherwise at
                // PROVINCIA.
                if (webtext.Contains("POS</div>"))
                {
                    string posx = webtext.Substring(webtext.IndexOf(">NOME</div>") + 11, webtext.IndexOf("POS</div>") - webtext.IndexOf(">NOME</div>") - 11);
                    posx = posx.Substring(posx.IndexOf("<div class=") + 11, posx.IndexOf("</div") - posx.IndexOf("<div class=") - 11);
                    nome = posx.Substring(posx.LastIndexOf(">") + 1, posx.Length - posx.LastIndexOf(">") - 1);
                }
                else
                {
                    string posx = webtext.Substring(webtext.IndexOf(">NOME</div>") + 11, webtext.IndexOf("PROVINCIA</div>") - webtext.IndexOf(">NOME</div>") - 11);
                    posx = posx.Substring(posx.IndexOf("<div class=") + 11, posx.IndexOf("</div") - posx.IndexOf("<div class=") - 11);
                    nome = posx.Substring(posx.LastIndexOf(">") + 1, posx.Length - posx.LastIndexOf(">") - 1);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Inserts a type BF document for the supplier key into one shop database. It returns an
        /// empty string on success, or a message when the number already exists or the supplier is
        /// missing. Each row of elenco_articoli becomes a detail line, and id receives the new
        /// document's id only on success. An unparsable datadoc, idcentro, idoper, cost or quantity
        /// throws out of the method.
        /// </summary>
        public string carica_documento_pdv(string idcentro, string nomecentro, string nomedb, string numerodoc,
            string datadoc, DataTable elenco_articoli, string idoper, string oper,
            DataTable tipo_movimenti, bool install_locale, ref string id)
        {
            string risultato = "";
            documento_ordine dord = new documento_ordine();
            VodaPcConnection.Connessione conn = new VodaPcConnection.Connessione();
            MySql.Data.MySqlClient.MySqlConnection conn_sql = conn.connect_shop(ip_server, nomedb);
            System.Data.DataTable d = new System.Data.DataTable();

            // Quotes become " - ", slashes become '-', and apostrophes are doubled before
            // checking and storing, so the duplicate check compares against the stored value.
            // For example, 12/A'B is stored as 12-A''B.
            numerodoc = numerodoc.Replace("\"", " - ");
            numerodoc = numerodoc.Replace("/", "-");
            numerodoc = numerodoc.Replace("'", "''");
            // Duplicate check: same number, same supplier key and same calendar year of datadoc,
            // so a number may repeat in another year. The number goes in as a parameter, and
            // datadoc must parse as a date or this line throws.
            string sSQL = "select * from carscar where numerodoc=@numerodoc and pi='" + pi_w3 + "' and year(datadoc)=" +
                Convert.ToDateTime(datadoc).Year.ToString();
            MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sSQL, conn_sql);
            da.SelectCommand.Parameters.AddWithValue("@numerodoc", numerodoc);
            d = new System.Data.DataTable();
            da.Fill(d);

            if (d.Rows.Count > 0)
            {
                risultato = "IMPOSSIBILE CONTINUARE - DOCUMENTO GIA' PRESENTE";
            }
            else
            {
                dord.c_codice_cliente = "";
                // When several supplier rows share the key, the last one read wins; no row leaves
                // c_codice_cliente empty and stops the import.
                sSQL = "select codice,id,ragionesociale,pi from anagrafica where tipo='FORNITORE' and (pi='" + pi_w3 + "')";
                MySql.Data.MySqlClient.MySqlCommand myCommand = conn_sql.CreateCommand();
                myCommand.CommandText = sSQL;
                MySql.Data.MySqlClient.MySqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    dord.id_cliente = myReader["id"]?.ToString() ?? "";
                    dord.c_codice_cliente = myReader["codice"]?.ToString() ?? "";
                    dord.ragionesociale = myReader["ragionesociale"]?.ToString() ?? "";
                }
                myReader.Close();
                if (dord.c_codice_cliente.Equals(""))
                {
                    risultato = "IMPOSSIBILE CONTINUARE - FORNITORE W3 MANCANTE";
                }
                else
                {
                    // idcentro and idoper must be integer strings or Convert throws before
                    // anything is inserted.
                    dord.idcentro = Convert.ToInt32(idcentro);
                    dord.magazzino = nomecentro;
                    dord.numero_documento = numerodoc;
                    dord.pi_fornitore = pi_w3;
                    dord.data_documento = datadoc;
                    dord.documento = "BF";
                    dord.concluso = "SI";
                    dord.idoperatore = Convert.ToInt32(idoper);
                    dord.operatore = oper;
                    List<dettaglio_documento_ordine> dt_ord = new List<dettaglio_documento_ordine>();
                    int count = 0;
                    // Each article row becomes a detail, with id_riga counting from 1. costo is
                    // parsed with decimal.Parse under the current culture and qta with
                    // Convert.ToInt32; a blank or null value becomes an empty string and throws.
                    foreach (System.Data.DataRow dr in elenco_articoli.Rows)
                    {
                        count++;
                        dettaglio_documento_ordine dtl = new dettaglio_documento_ordine();
                        dtl.codice = dr["codice"]?.ToString() ?? "";
                        dtl.codiceiva = dr["iva_acquisto"]?.ToString() ?? "";
                        dtl.costo = decimal.Parse(dr["costo"]?.ToString() ?? "");
                        dtl.id_riga = count;
                        dtl.operatore = oper;
                        dtl.qta = Convert.ToInt32(dr["qta"]?.ToString() ?? "");
                        string str_imei = dr["imei"]?.ToString() ?? "";
                        List<string> l_imei = new List<string>();
                        // The imei column holds codes separated by semicolons, and empty pieces
                        // are dropped, so 111;222; gives two serials, 111 and 222.
                        if (!str_imei.Equals(""))
                        {
                            string[] imeis = str_imei.Split(new char[] { ';' });
                            foreach (string _imei in imeis)
                            {
                                if (!_imei.Equals(""))
                                {
                                    l_imei.Add(_imei);
                                }

                            }
                        }
                        dtl.seriali = l_imei;
                        dt_ord.Add(dtl);
                    }
                    dord.dettagli = dt_ord;
                    try
                    {
                        // Insertion is delegated to ordine_pdv.inserisci_documento_carico; dord.id
                        // is read after it returns and passed back through id.
                        ordine_pdv op = new ordine_pdv(ip_server, nomedb);
                        op.inserisci_documento_carico(0, 0, dord, install_locale);
                        risultato = "";
                        id = dord.id.ToString() ?? "";
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
            return risultato;
        }
        /// <summary>
        /// Inserts a type BF document for the supplier key through the documento class, using the
        /// master database for lookups and the store named by magazzino for the warehouse. It
        /// returns an empty string on success, or a message when the supplier is missing or the
        /// number already exists. id and idcentro_new receive the new document's ids. magazzino
        /// must match a nomecentro in the store list, since the first match is read without a
        /// check.
        /// </summary>
        public string carica_documento_gest(string magazzino,
          string numerodoc, string datadoc, DataTable elenco_articoli, ref string id, ref string idcentro_new)
        {
            string risultato = "";
            // The apostrophe is doubled so the name can sit inside the quoted DataTable filter
            // string.
            System.Data.DataRow[] dr_cu = this.elenco_negozi.Select("nomecentro='" + magazzino.Replace("'", "''") + "'");
            VodaPcConnection.Connessione conn = new VodaPcConnection.Connessione();
            MySql.Data.MySqlClient.MySqlConnection connmaster =
                conn.connect_master(ip_server);
            MySql.Data.MySqlClient.MySqlConnection connlocale =
                 conn.connect_shop(dr_cu[0]["iplocal"]?.ToString() ?? "", dr_cu[0]["nomedb"]?.ToString() ?? "");

            System.Data.DataTable dt_tipomov = new System.Data.DataTable();
            System.Data.DataTable tabella_iva = new System.Data.DataTable();
            string sSQL = "select * from tipo_movimenti";
            MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(sSQL, connmaster);
            da.Fill(dt_tipomov);

            // Supplier lookup on master by the fixed key. The last row read supplies code, id and
            // name, and no row ends the import with the missing-supplier message.
            sSQL = "select codice,id,ragionesociale,pi from anagrafica where tipo='FORNITORE' and (pi='" + pi_w3 + "')";
            MySql.Data.MySqlClient.MySqlCommand myCommand = connmaster.CreateCommand();
            myCommand.CommandText = sSQL;
            MySql.Data.MySqlClient.MySqlDataReader myReader = myCommand.ExecuteReader();
            string cod = "";
            string id_anag = "";
            string ragione_sociale = "";
            while (myReader.Read())
            {
                cod = myReader["codice"]?.ToString() ?? "";
                id_anag = myReader["id"]?.ToString() ?? "";
                ragione_sociale = myReader["ragionesociale"]?.ToString() ?? "";
            }
            myReader.Close();
            if (!cod.Equals(""))
            {
                sSQL = "select  * from tabella_iva";
                da = new MySql.Data.MySqlClient.MySqlDataAdapter(sSQL, connmaster);
                da.Fill(tabella_iva);
                System.Data.DataTable d = new System.Data.DataTable();
                // Duplicate check on the master carscar by number, supplier key and year; unlike
                // carica_documento_pdv, numerodoc is used as passed, with no character
                // replacement.
                sSQL = "select * from carscar where numerodoc=@numerodoc and pi='" + pi_w3 + "' and year(datadoc)=" +
                    Convert.ToDateTime(datadoc).Year.ToString();
                da = new MySql.Data.MySqlClient.MySqlDataAdapter(sSQL, connmaster);
                da.SelectCommand.Parameters.AddWithValue("@numerodoc", numerodoc);
                d = new System.Data.DataTable();
                da.Fill(d);
                if (d.Rows.Count == 0)
                {
                    // ta, tol and iva end up in TotLordo, TotNetto and iva. For a row of 2 at 10
                    // with 22 percent and a row of 1 at 5 with 0 percent, tol ends at 25, iva at
                    // 4.4 and ta at 29.4.
                    double ta = 0;
                    double tol = 0;
                    double iva = 0;
                    documento doc = new documento(ip_server, this.elenco_negozi, this.elenco_negozi);
                    daticentri dt = new daticentri(elenco_negozi);
                    string numcodice = dr_cu[0]["numcodice"]?.ToString() ?? "";
                    string nomecentro = dr_cu[0]["nomecentro"]?.ToString() ?? "";
                    // Loads the store's warehouse data by numcodice; the same object is set on
                    // every detail and on the document.
                    dt.caricaMagazzinoPercodice(numcodice);
                    List<dettagli_doc> l_dettagli = new List<dettagli_doc>();
                    int count = 0;
                    // costo is parsed as a double under the current culture and qta as an integer.
                    // qta also fills qta_arrivata, and the raw imei string goes to both imei
                    // fields.
                    foreach (System.Data.DataRow _dr in elenco_articoli.Rows)
                    {
                        count++;
                        dettagli_doc dd = new dettagli_doc(this.elenco_negozi, ip_server);
                        dd.AggiornaTutti = false;
                        dd.IsOrdine = false;
                        dd.cod_magazzino = nomecentro;
                        dd.obj_magazzino = dt;
                        dd.idDocumento = doc.id;
                        dd.cod_articolo = _dr["codice"]?.ToString() ?? "";
                        dd.costo_ultimo = double.Parse(_dr["costo"]?.ToString() ?? "");
                        dd.descrizione = _dr["descrizione"]?.ToString() ?? "";
                        dd.codice_iva = _dr["iva_acquisto"]?.ToString() ?? "";
                        int qta = Convert.ToInt32(_dr["qta"]?.ToString() ?? "");
                        dd.QTA = qta;
                        dd.qta_arrivata = qta;
                        dd.imei = _dr["imei"]?.ToString() ?? "";
                        dd.imei_caricati = _dr["imei"]?.ToString() ?? "";
                        dd.AggiornaPrezzo = false;
                        dd.IDRIGA = count;
                        l_dettagli.Add(dd);
                        tol = tol + (dd.costo_ultimo * dd.QTA);
                        // iva_acquisto must exist in tabella_iva, because the first match is read
                        // unchecked; aliquota is a percentage, hence the 0.01.
                        var iva_elem = tabella_iva.Select("codice='" + dd.codice_iva.Replace("'", "''") + "'");
                        double iva_p = Convert.ToDouble(iva_elem[0]["aliquota"]);
                        // ta is recomputed after every row as the net plus the tax so far, so
                        // after the loop it equals tol + iva, including 0 when there are no rows.
                        if (iva_p > 0)
                        {
                            double _iva = dd.costo_ultimo * dd.QTA * (iva_p * 0.01);
                            iva = iva + _iva;
                            ta = tol + iva;
                        }
                        else
                            ta = tol + iva;
                    }
                    doc.dettagli = l_dettagli;

                    doc.obj_magazzino = dt;
                    doc.tipo = "BF";
                    // dtr_tipoMov is set only when tipo_movimenti has a row with code BF.
                    var tipo = dt_tipomov.Select("codice='" + doc.tipo + "'");
                    if (tipo.Length > 0)
                        doc.dtr_tipoMov = tipo[0];
                    doc.numero = numerodoc;
                    // The date is stored as eight digits: year, then month, then day.
                    doc.data = Convert.ToDateTime(datadoc).ToString("yyyyMMdd");
                    doc.piva = pi_w3;
                    doc.magazzino = nomecentro;
                    doc.TotLordo = ta;
                    doc.TotNetto = tol;
                    doc.iva = iva;
                    // The try around this assignment swallows any exception from setting id_anag.
                    try
                    {
                        doc.id_anag = id_anag;
                    }
                    catch (Exception ex)
                    { }
                    doc.codice_anagrafica = cod;
                    doc.tipo_anagrafica = "FORNITORE";
                    doc.stato = "CHIUSO";
                    doc.concluso = "SI";
                    doc.idoperatore = "0";
                    doc.operatore = "IMPORT WEB";
                    doc.codice_cliente = cod;
                    doc.ragione_sociale = ragione_sociale;
                    // Insertion is handled by documento.inserisciDocumento; the new ids are read
                    // from doc afterwards.
                    doc.inserisciDocumento(null, null, false);
                    risultato = "";
                    id = doc.id.ToString() ?? "";
                    idcentro_new = doc.id_centro.ToString() ?? "";
                }
                else
                    return "IMPOSSIBILE CONTINUARE - DOCUMENTO GIA' PRESENTE";
            }
            else
                return "IMPOSSIBILE CONTINUARE - FORNITORE W3 MANCANTE";
            return risultato;
        }
        /// <summary>
        /// Sets invio_angelia to 1 in the master carscar, then has DB_Utility run the same
        /// statement on the database of the store named by magazzino. id and idcentro are converted
        /// to Int64 before going into the SQL, so non-numeric values throw. Every exception is
        /// swallowed, so a caller cannot tell whether either update happened.
        /// </summary>
        public void chiudi_importazione_caricoangelia_gest(string id, string idcentro, string magazzino)
        {
            try
            {
                VodaPcConnection.Connessione conn = new VodaPcConnection.Connessione();
                MySqlConnection conn_sql = conn.connect_master(ip_server);
                string sSQL = "update carscar set invio_angelia=1 where id=" + Convert.ToInt64(id) + " and idcentro=" + Convert.ToInt64(idcentro);
                MySql.Data.MySqlClient.MySqlCommand myCommand = conn_sql.CreateCommand();
                myCommand.CommandText = sSQL;
                myCommand.ExecuteNonQuery();
                daticentri dc = new daticentri(elenco_negozi);
                dc.caricaMagazzinoBynome(magazzino);
                DB_Utility dbutil = new DB_Utility(ip_server, elenco_negozi);
                dbutil.scriviSqlInLocale(sSQL, dc);
                conn_sql.Close();

            }


            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Sets invio_angelia to 1 on one shop database, in its own carscar and in
        /// npuntocassa.carscar. The first update runs here directly. With inLocale the second runs
        /// on the same connection; otherwise both statements go to db_utility_pdv.insert_sql
        /// together with the command. Errors are written to standard error and not rethrown, and
        /// the connection is closed in finally.
        /// </summary>
        public void chiudi_importazione_caricoangelia_pdv(string id, string idcentro, string nomedb, bool inLocale)
        {
            MySqlConnection conn_sql = null;
            try
            {
                string sSQL = "";
                string p_sql = "";
                VodaPcConnection.Connessione conn = new VodaPcConnection.Connessione();
                conn_sql = conn.connect_shop(ip_server, nomedb);
                // Converting first means the statements contain only the numeric values; a
                // non-numeric id throws into the catch.
                long id_num = Convert.ToInt64(id);
                long idcentro_num = Convert.ToInt64(idcentro);
                sSQL = "update carscar set invio_angelia=1 where id=" + id_num + " and idcentro=" + idcentro_num;
                MySql.Data.MySqlClient.MySqlCommand myCommand = new MySql.Data.MySqlClient.MySqlCommand(sSQL, conn_sql);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                p_sql = "update npuntocassa.carscar set invio_angelia=1 where id=" + id_num + " and idcentro=" + idcentro_num;
                if (inLocale)
                {
                    myCommand = new MySql.Data.MySqlClient.MySqlCommand(p_sql, conn_sql);
                    myCommand.ExecuteNonQuery();
                }
                else
                {
                    new zalrovia_pdv.db_utility_pdv().insert_sql(sSQL, myCommand);
                    new zalrovia_pdv.db_utility_pdv().insert_sql(p_sql, myCommand);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                conn_sql.Close();
            }
        }

        /// <summary>
        /// Returns true when the carscar row with this id and idcentro is already flagged
        /// invio_angelia, or has a data_movimento earlier than last_data_doc in the configuration
        /// row with id 2. It returns false when no row matches. An empty nomedb means the store's
        /// own server and database are looked up by nomemagazzino; otherwise ip_server and nomedb
        /// are used. Errors are logged to standard error and rethrown.
        /// </summary>
        public bool isInviato_isAntecedente_Angelia(string id, string idcentro, string nomemagazzino, string nomedb)
        {
            Boolean esito = false;
            MySqlConnection conn_sql = null;
            try
            {
                VodaPcConnection.Connessione conn = new VodaPcConnection.Connessione();
                string sSQL = "";
                if (nomedb.Equals(""))
                {
                    daticentri d = new daticentri(this.elenco_negozi);
                    d.caricaMagazzinoBynome(nomemagazzino);
                    conn_sql = conn.connect_shop(d.ip, d.nomedb);
                }
                else
                {
                    conn_sql = conn.connect_shop(ip_server, nomedb);
                }
                // A missing or NULL last_data_doc makes the date comparison not true in SQL, so
                // only the flag can then select the row.
                sSQL = "select * from carscar where id=@id and idcentro=@idcentro and  (invio_angelia='1' or data_movimento < (select last_data_doc from tabella_config_importlistini where id=2))";
                MySql.Data.MySqlClient.MySqlCommand myCommand = new MySql.Data.MySqlClient.MySqlCommand(sSQL, conn_sql);
                myCommand.Parameters.AddWithValue("@id", id);
                myCommand.Parameters.AddWithValue("@idcentro", idcentro);
                MySql.Data.MySqlClient.MySqlDataReader myReader = myCommand.ExecuteReader();
                // HasRows alone decides the result; the values in the row are not used.
                if (myReader.HasRows)
                {
                    myReader.Read();
                    esito = true;//Documento già inviato ad Angelia
                }
                else
                {
                    esito = false;

                }
                myReader.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }
            finally
            {
                conn_sql.Close();
            }
            return esito;
        }
        /// <summary>
        /// Reads an .xlsx packing list. It returns an empty string with the article table in
        /// dt_articoli_documento, or a message and no table. Each distinct value in column F3
        /// becomes one row, with its quantity equal to the number of sheet rows carrying that code.
        /// Codes are matched against the store's articles by codice or codicebarre, then through
        /// equivalents by ean. Any unmatched code is listed in the message, and the table is then
        /// not handed back.
        /// </summary>
        public string carica_packing_list(string nomefile, string magazzino, string nomedb, ref string numero_ddt, ref string data_ddt, ref System.Data.DataTable dt_articoli_documento)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();
            string mess = "";
            // A file passes only if the name is non-empty, the file exists and the name contains
            // .xlsx anywhere in it.
            if (!nomefile.Equals("") && System.IO.File.Exists(nomefile) && nomefile.Contains(".xlsx"))
            {
                System.Data.DataTable d = new System.Data.DataTable();
                System.Data.DataTable data_excel = new System.Data.DataTable();
                try
                {
                    // Any failure opening the workbook is reported as the file possibly being open
                    // already.
                    data_excel = new import_excel().importa_da_excel(nomefile, "");
                }
                catch (Exception ex)
                {
                    return "IMPOSSIBILE APRIRE IL FILE EXCEL - CONTROLLARE CHE NON SIA GIA' APERTO";
                }
                try
                {
                    // The DDT number and date come from the second column of the second and third
                    // sheet rows, and only when the caller passed no number; a caller-supplied
                    // number keeps both ref values as they are.
                    if (numero_ddt.Equals(""))
                    {
                        numero_ddt = data_excel.Rows[1][1]?.ToString() ?? "";
                        data_ddt = data_excel.Rows[2][1]?.ToString() ?? "";
                    }
                    // More than one non-empty F3 row is required; values containing CODICE are
                    // skipped further down.
                    if (data_excel.Select("F3<>''").Length > 1)
                    {
                        d = data_excel.Select("F3<>''", "").CopyToDataTable();

                        imei imei_fun = new imei(this.elenco_negozi, this.elenco_negozi, ip_server);
                        System.Data.DataTable dt_imei_attivi = imei_fun.dammi_imei_attivi_negozio(magazzino, nomedb);
                        articolo ar = new articolo(ip_server, this.elenco_negozi, this.elenco_negozi);
                        System.Data.DataRow[] dr_negozi = null;
                        string numcode = "";
                        // With no nomedb, the store's numcodice is looked up by name. With a
                        // nomedb, numcode stays empty and the article queries receive the database
                        // name instead.
                        if (nomedb.Equals(""))
                        {
                            dr_negozi =
                              this.elenco_negozi.Select("nomecentro='" + magazzino.Replace("'", "''") + "'");
                            numcode = dr_negozi[0]["numcodice"]?.ToString() ?? "";
                        }

                        if (!nomedb.Equals("") || dr_negozi.Length > 0)
                        {
                            System.Data.DataTable dt_articoli_mag = ar.getArticoliPV(numcode, nomedb);
                            System.Data.DataTable dt_eauivalenti = ar.getArticoli_Equivalenti_PV(numcode, nomedb);
                            System.Data.DataView view = new System.Data.DataView(d);

                            // ToTable with distinct set to true keeps each F3 value once.
                            System.Data.DataTable tabella_righe = view.ToTable(true, "F3");
                            dataTable.Columns.Add("CODICE");
                            dataTable.Columns.Add("DESCRIZIONE");
                            dataTable.Columns.Add("QTA");
                            dataTable.Columns.Add("QTA_originaria");
                            dataTable.Columns.Add("IMEI");
                            dataTable.Columns.Add("COSTO");
                            dataTable.Columns.Add("PREZZO");
                            dataTable.Columns.Add("IVA_ACQUISTO");
                            dataTable.Columns.Add("IVA_VENDITA");
                            dataTable.Columns.Add("ID_RIGA");

                            int count = 0;

                            for (int i = 0; i < tabella_righe.Rows.Count; i++)
                            {


                                string codice_estratto = tabella_righe.Rows[i][0]?.ToString() ?? "";

                                if (!codice_estratto.ToUpper().Contains("CODICE"))
                                {
                                    System.Data.DataRow[] dr_codice_estratto = null;
                                    string filtro_codice = codice_estratto.Replace("'", "''");
                                    // Every sheet row with this code counts toward qta, and the
                                    // non-empty values of column 6 are joined with semicolons: a
                                    // code on 3 rows with IMEIs 111, 222 and blank gives qta 3 and
                                    // IMEI 111;222;.
                                    dr_codice_estratto = d.Select("F3='" + filtro_codice + "'");


                                    int qta = dr_codice_estratto.Length;
                                    string str_imei = "";

                                    foreach (System.Data.DataRow dr in dr_codice_estratto)
                                    {
                                        string imei = dr[6]?.ToString() ?? "";

                                        if (!imei.Equals(""))
                                            str_imei += imei + ";";

                                    }
                                    // The code is looked up as an article code or barcode. If that
                                    // fails and the code appears as an ean among the equivalents,
                                    // the linked article code is looked up the same way.
                                    var res = dt_articoli_mag.Select("codice='" + filtro_codice + "' or codicebarre='" + filtro_codice + "'");
                                    if (res.Length == 0)
                                    { //Se non l'ha trovato fra gli aarticoli, cerca per codice fra equivalenti
                                        if (dt_eauivalenti.Rows.Count > 0)
                                        {
                                            var res_intermedio = dt_eauivalenti.Select("ean='" + filtro_codice + "'");
                                            if (res_intermedio.Length > 0)
                                            {
                                                string cod_art = res_intermedio[0]["codice"]?.ToString() ?? "";
                                                if (!cod_art.Equals(""))
                                                    res = dt_articoli_mag.Select("codice='" + cod_art.Replace("'", "''") + "' or codicebarre='" + cod_art.Replace("'", "''") + "'");
                                            }
                                        }

                                    }
                                    if (res.Length > 0)
                                    {
                                        // ID_RIGA counts only matched codes, so it runs from 1
                                        // without gaps even when some codes are missing. COSTO and
                                        // the VAT columns come from the store's article row, not
                                        // from the sheet.
                                        count++;
                                        string codice = res[0]["codice"]?.ToString() ?? "";
                                        string desc = res[0]["descrizione"]?.ToString() ?? "";
                                        string costo = res[0]["costoultimo"]?.ToString() ?? "";
                                        string prezzo = res[0]["prezzo"]?.ToString() ?? "";
                                        string iva = res[0]["iva"]?.ToString() ?? "";
                                        string iva_acquisto = res[0]["iva_acquisto"]?.ToString() ?? "";

                                        System.Data.DataRow dr_temp = dataTable.NewRow();
                                        dr_temp["CODICE"] = codice;
                                        dr_temp["DESCRIZIONE"] = desc;
                                        dr_temp["QTA"] = qta;
                                        dr_temp["QTA_originaria"] = qta;
                                        dr_temp["IMEI"] = str_imei;
                                        dr_temp["COSTO"] = costo;
                                        dr_temp["IVA_ACQUISTO"] = iva_acquisto;
                                        dr_temp["IVA_VENDITA"] = iva;
                                        dr_temp["ID_RIGA"] = count;
                                        dataTable.Rows.Add(dr_temp);

                                    }
                                    else
                                    {
                                        // Missing codes are collected into one message, one line
                                        // each, so all of them are reported together.
                                        if (mess.Equals(""))
                                            mess = "IMPORTAZIONE NON EFFETTUATA PER ARTICOLI MANCANTI " + Environment.NewLine + " - CODICE : " + codice_estratto + Environment.NewLine;
                                        else
                                            mess += " - CODICE : " + codice_estratto + Environment.NewLine;
                                    }
                                }
                            }

                        }
                        else
                            mess = "IMPOSSIBILE CONTINUARE.CODICE MAGAZZINO NON TROVATO";
                    }
                    else
                        mess = "IMPOSSIBILE CONTINUARE. NEL FILE MANCANO LE RIGHE DI DETTAGLIO";
                }
                catch (Exception ex)
                {
                    // Any other error while processing the sheet becomes this generic message.
                    mess = "IMPOSSIBILE CONTINUARE.ERRORE ELABORAZIONE PACKING LIST";
                }
            }
            else
            {
                // An .xlsx name whose file does not exist gets the last message; a name without
                // .xlsx gets the first.
                if (!nomefile.Contains(".xlsx"))
                    return "INSERIRE UN FILE EXCEL VALIDO";
                else if (nomefile.Equals(""))
                    return "INSERIRE UN FILE VALIDO";
                else if (!System.IO.File.Exists(nomefile))
                    return "IL FILE NON ESISTE";
            }
            // The caller's table is replaced only when no message was produced.
            if (mess.Equals(""))
            {
                dt_articoli_documento = dataTable;
            }
            return mess;
        }
        /// <summary>
        /// Per il verificare le autorizzazioni per l'invio in Angelia dell'evasione ordini effettuata dal magazzino
        /// </summary>
        /// <param name="magazzino"></param>
        /// <returns>Identificativo dell'esito</returns>
        public bool controlla_possibilità_invioangelia(string id, string idcentro, string magazzino, ref string credenziali)
        {
            bool esito = false;
            try
            {
                System.Data.DataRow[] dr_cu =
                        elenco_negozi.Select("nomecentro='" + magazzino.Replace("'", "''") + "'");
                if (dr_cu.Length > 0)
                {
                    string cred = dr_cu[0]["credenziali_sbs"]?.ToString() ?? "";
                    //Verifico credenziali sbs caricate per il centro
                    if (!cred.Equals(""))
                    {
                        credenziali = cred;
                        listini l = new listini(this.ip_server, null, null);
                        System.Data.DataTable associa_art_dt_associa_listini = l.operatori_config_importlistini_automatici("");
                        System.Data.DataRow[] dr2 = associa_art_dt_associa_listini.Select("id=2");
                        if (dr2.Length > 0)
                        {
                            string export_doc = dr2[0]["export_doc"]?.ToString() ?? "";
                            if (export_doc.Equals("1"))
                                esito = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                esito = false;
            }
            return esito;
        }
        /// <summary>
        /// Same test for a shop database: a non-empty credenziali_sbs plus export_doc 1 in the
        /// configuration row with id 2 read for nomedb; any exception gives false.
        /// </summary>
        public bool controlla_possibilità_invioangelia_pdv(string nomedb, string credenziali_sbs)
        {
            bool esito = false;
            try
            {
                if (!credenziali_sbs.Equals(""))
                {
                    listini l = new listini(this.ip_server, null, null);
                    System.Data.DataTable associa_art_dt_associa_listini = l.operatori_config_importlistini_automatici(nomedb);
                    System.Data.DataRow[] dr2 = associa_art_dt_associa_listini.Select("id=2");
                    if (dr2.Length > 0)
                    {
                        string export_doc = dr2[0]["export_doc"]?.ToString() ?? "";
                        if (export_doc.Equals("1"))
                            esito = true;
                    }
                }
            }
            catch (Exception ex)
            {
                esito = false;
            }
            return esito;
        }
    }
}
