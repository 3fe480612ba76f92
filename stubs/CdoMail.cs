// Stands in for the CDO and ADODB COM objects that email.cs uses: the message and its configuration
// fields, sent by SMTP through MailKit. The appSettings keys smtp_server and smtp_port, when present,
// replace the server and port of the fields (and then no SSL is used), so a run can point the mail at
// a local test server.
using System;
using System.Collections.Generic;
using System.Configuration;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace ADODB
{
    public class Field
    {
        internal object Saved;
        public object Value { get; set; }
    }

    public class Fields
    {
        private readonly Dictionary<string, Field> fields = new Dictionary<string, Field>();

        public Field this[object Index]
        {
            get
            {
                if (!fields.TryGetValue((string)Index, out Field field))
                    fields[(string)Index] = field = new Field();
                return field;
            }
        }

        /// <summary>Commits the values set so far; only committed values are used.</summary>
        public void Update()
        {
            foreach (Field field in fields.Values)
                field.Saved = field.Value;
        }
    }
}

namespace CDO
{
    public enum CdoSendUsing { cdoSendUsingPort = 2 }

    public enum CdoProtocolsAuthentication { cdoBasic = 1 }

    public interface IConfiguration
    {
        ADODB.Fields Fields { get; }
    }

    internal class Configuration : IConfiguration
    {
        public ADODB.Fields Fields { get; } = new ADODB.Fields();
    }

    public class Message
    {
        private readonly List<string> attachments = new List<string>();

        public IConfiguration Configuration { get; } = new Configuration();
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string HTMLBody { get; set; }

        public void AddAttachment(string URL, string UserName, string Password) => attachments.Add(URL);

        public void Send()
        {
            Func<string, object> setting = name => Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/" + name].Saved;
            string server = ConfigurationManager.AppSettings["smtp_server"];
            bool ssl = server == null && Convert.ToBoolean(setting("smtpusessl") ?? false);
            int port = Convert.ToInt32(ConfigurationManager.AppSettings["smtp_port"] ?? setting("smtpserverport") ?? 25);

            var message = new MimeMessage();
            message.From.AddRange(InternetAddressList.Parse(From));
            message.To.AddRange(InternetAddressList.Parse(To.Replace(';', ',')));
            message.Subject = Subject;
            var body = new BodyBuilder { HtmlBody = HTMLBody };
            foreach (string file in attachments)
                body.Attachments.Add(file);
            message.Body = body.ToMessageBody();

            using (var client = new SmtpClient())
            {
                client.Connect(server ?? (string)setting("smtpserver"), port, ssl ? SecureSocketOptions.Auto : SecureSocketOptions.None);
                if (Convert.ToInt32(setting("smtpauthenticate") ?? 0) == (int)CdoProtocolsAuthentication.cdoBasic
                    && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                    client.Authenticate((string)setting("sendusername"), (string)setting("sendpassword"));
                client.Send(message);
                client.Disconnect(true);
            }
        }
    }
}
