/*
 * Builds the HTML bodies of stock notification e-mails and sends e-mails over SMTP with the CDO
 * COM library. The three dammi_testo methods follow one pattern: read an optional footer file,
 * write a heading and the document header, add one table row per detail line of the documento,
 * close the table with a closing line, then append the footer. The two send methods set a CDO
 * message's configuration field by field, commit it, fill in the message and send it.
 * sendMail_test uses settings from the caller and returns the error text, while sendMail uses
 * fixed settings and only logs failures. Both skip sending when a fixed marker file exists on
 * disk.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace AlraLix
{
    /// <summary>
    /// Holds no state, so its methods can be called in any order on any instance.
    /// </summary>
    public class email
    {
        /// <summary>
        /// Builds the text for an outgoing transfer. The destination store obj_doc.mag_A appears in
        /// both the heading and the transfer line. It is followed by the document type and number
        /// and a table of code, description and quantity.
        /// </summary>
        public string dammi_testo_mail_trasferimento_uscita(documento obj_doc, string num_trasf)
        {
            string footer = "";
            // The footer file is read from the process's current working directory. If it is
            // missing or cannot be read, the exception is swallowed and the message ends without a
            // footer.
            try
            {
                footer = File.ReadAllText("Zalrovia_footer.html");
            }
            catch (Exception ex) { }
                
            // The table is opened here and left open, because the detail rows are appended before
            // it is closed.
            string msg = "<h2>ZALROVIA - TRASFERIMENTO MERCE IN USCITA PER IL PUNTO VENDITA DI " + obj_doc.mag_A + " </h2>" + "<br>" +
                   "<br>TRASFERIMENTO <b>N° " + num_trasf + " </b> PER <b>" + obj_doc.mag_A + "</b><br><br>" +
                   obj_doc.tipo + " N°  <b>" + obj_doc.numero + "</b><br><br>" +
                   "<table width=400 border=1>" +
                   "<tr><td><b>CODICE</B></TD><TD><B>DESCRIZIONE</B></TD><TD><B>Q.TA'</B></TD></tr>";


            string dettagli = "";
            // An empty dettagli list gives a table with only the header row.
            foreach (dettagli_doc obj_det in obj_doc.dettagli)
            {
                dettagli = dettagli + "<tr><td>" + obj_det.cod_articolo + "</TD><TD>" + obj_det.descrizione + "</TD><TD>" + obj_det.QTA.ToString() + "</TD></tr>";
            }
                // Closes the table, then adds the instruction to print the transport document and
                // unload any IMEI or SIM codes, then the footer.
                msg = msg + dettagli + "</table><br><br>Per concludere il trasferimento procedere alla stampa del documento di trasporto e allo scarico di eventuali imei/sim ove richiesto." + "<br><br>" + footer;
                return msg;
                
        }


        /// <summary>
        /// Receiving-side version of the outgoing text. It uses the source store obj_doc.mag_Da in
        /// the heading and the transfer line, and ends by asking to unlock the order once the goods
        /// arrive.
        /// </summary>
        public string dammi_testo_mail_trasferimento_ingresso(documento obj_doc, string num_trasf)
        {
            string footer = "";
            try
            {
                footer = File.ReadAllText("Zalrovia_footer.html");
            }
            catch (Exception ex) { }

            string msg = "<h2>ZALROVIA - TRASFERIMENTO MERCE IN ENTRATA DAL PUNTO VENDITA DI " + obj_doc.mag_Da + " </h2>" + "<br>" +
                   "<br>TRASFERIMENTO <b>N° " + num_trasf + " </b> PER <b>" + obj_doc.mag_Da + "</b><br><br>" +
                   obj_doc.tipo + " N°  <b>" + obj_doc.numero + "</b><br><br>" +
                   "<table width=400 border=1>" +
                   "<tr><td><b>CODICE</B></TD><TD><B>DESCRIZIONE</B></TD><TD><B>Q.TA'</B></TD></tr>";

            string dettagli = "";
            foreach (dettagli_doc obj_det in obj_doc.dettagli)
            {
                dettagli = dettagli + "<tr><td>" + obj_det.cod_articolo + "</TD><TD>" + obj_det.descrizione + "</TD><TD>" + obj_det.QTA.ToString() + "</TD></tr>"; 
            }
            msg = msg + dettagli + "</table><br><br>Per concludere il trasferimento, una volta ricevuta la merce, procedere con lo sblocco dell'ordine." + "<br><br>" + footer;
                return msg;

        }

        /// <summary>
        /// Supplier order version. The heading names no store, the document number sits next to the
        /// supplier name passed in, and no document type is written.
        /// </summary>
        public string dammi_testo_mail_ordinefornitore(documento obj_doc, string fornitore)
        {
            string footer = "";
            try
            {
                footer = File.ReadAllText("Zalrovia_footer.html");
            }
            catch (Exception ex) { }

            string msg = "<h2>ZALROVIA - ORDINE MERCE FORNITORE IN ARRIVO  </h2>" + "<br>" +
                   "<br>ORDINE MERCE <b>N° " + obj_doc.numero + " </b> FORNITORE <b>" + fornitore + "</b><br><br>" +
                  
                   "<table width=400 border=1>" +
                   "<tr><td><b>CODICE</B></TD><TD><B>DESCRIZIONE</B></TD><TD><B>Q.TA'</B></TD></tr>";


            string dettagli = "";
            foreach (dettagli_doc obj_det in obj_doc.dettagli)
            {
                dettagli = dettagli + "<tr><td>" + obj_det.cod_articolo + "</TD><TD>" + obj_det.descrizione + "</TD><TD>" + obj_det.QTA.ToString() + "</TD></tr>";
            }
            // No instruction line here, so the table is followed directly by the footer.
            msg = msg + dettagli + "</table><br><br>" + footer;
            return msg;

        }
        /// <summary>
        /// Sends a test message from the given address to that same address using the caller's SMTP
        /// settings, so a working setup shows up as mail in that mailbox. Returns an empty string
        /// on success and also when sending is skipped. Otherwise it returns the exception message.
        /// </summary>
        public string sendMail_test(string indirizzo, string password, string porta, string nomeutente, string smtp, bool ssl, string allegato)
        {
            string esito = "";
            try
            {
                // When the marker file exists, nothing is sent and an empty result is returned.
                if (!File.Exists(@"C:\tordevan\zalrovia\test_file.txt"))
                {
                    CDO.Message oMessage = new CDO.Message();

                    CDO.IConfiguration iConf;
                    iConf = oMessage.Configuration;

                    // Each CDO setting is addressed by its schema URI in the configuration's
                    // Fields collection. The values only take effect after Fields.Update.
                    ADODB.Fields oFields = iConf.Fields;
                    ADODB.Field oField;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/smtpserver"];
                    oField.Value = smtp;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"];
                    oField.Value = porta;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/sendusing"];
                    // cdoSendUsingPort makes CDO speak SMTP over the network to the server and
                    // port set above.
                    oField.Value = CDO.CdoSendUsing.cdoSendUsingPort;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"];
                    // Basic authentication uses the user name and password set in the next two
                    // fields.
                    oField.Value = CDO.CdoProtocolsAuthentication.cdoBasic;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/sendusername"];
                    oField.Value = nomeutente;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/sendpassword"];
                    oField.Value = password;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"];
                    oField.Value = ssl;

                    // Commits every field change; it has to run after the last field is set and
                    // before Send.
                    oFields.Update();


                    oMessage.From = indirizzo;
                    oMessage.To = indirizzo;
                    oMessage.Subject = "TEST CONFIGURAZIONE E-MAIL";
                    // The body carries the current local date and time, so repeated tests can be
                    // told apart.
                    oMessage.HTMLBody = "TEST EMAIL CONFIGURAZIONE DEL : " + DateTime.Now.ToString();
                        // An empty allegato means no attachment. A null allegato throws here, and
                        // the catch below returns that error text.
                        if (!allegato.Equals(""))
                            oMessage.AddAttachment(allegato, null, null);


                    Console.WriteLine(string.Format("Attempting to connect to remote server...", new object[0]));

                    // Send runs synchronously, so connection, authentication or SSL failures
                    // arrive as exceptions in the catch below.
                    oMessage.Send();
                    Console.WriteLine("Inviato");
                }
            }
            catch (Exception ex)
            {
                esito = ex.Message;
                System.Console.WriteLine("Error " + ex.Message);
            }
            return esito;
        }
        /// <summary>
        /// Sends testo as the HTML body from indir_mitt to indir_destinatari through a fixed SMTP
        /// account on port 465 with SSL. If allegato is not empty, it is attached as a file path.
        /// </summary>
        public void sendMail(string indir_mitt, string display_mitt, string indir_destinatari, string oggetto, string testo, string[] indiriz_ccn, string allegato)
        {
            try
            {
                // As in sendMail_test, the marker file turns sending off without any error.
                if (!File.Exists(@"C:\tordevan\zalrovia\test_file.txt"))
                {
                    CDO.Message oMessage = new CDO.Message();

                    CDO.IConfiguration iConf;
                    iConf = oMessage.Configuration;

                    ADODB.Fields oFields = iConf.Fields;
                    ADODB.Field oField;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/smtpserver"];
                    oField.Value = "smtps.aruba.it";

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"];
                    oField.Value = 465;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/sendusing"];
                    oField.Value = CDO.CdoSendUsing.cdoSendUsingPort;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"];
                    oField.Value = CDO.CdoProtocolsAuthentication.cdoBasic;

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/sendusername"];
                    oField.Value = "smtp_suite@mailer.example";

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/sendpassword"];
                    oField.Value = "<SMTP_PASSWORD>";

                    oField = oFields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"];
                    oField.Value = "true";

                    // Commits the configuration before the message is filled in and sent.
                    oFields.Update();


                    oMessage.From = indir_mitt;
                    oMessage.To = indir_destinatari;
                    oMessage.Subject = oggetto;
                    oMessage.HTMLBody = testo;
                    // allegato must not be null; an empty string means no attachment.
                    if (!allegato.Equals(""))
                        oMessage.AddAttachment(allegato, null, null);


                    Console.WriteLine(string.Format("Attempting to connect to remote server...", new object[0]));

                    oMessage.Send();
                    Console.WriteLine("Inviato");
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console and the method returns normally, so
                // callers cannot tell whether the message went out.
                System.Console.WriteLine("Error " + ex.Message);
            }
        }   
    }
}
