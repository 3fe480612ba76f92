// Stand-in host for the outside servers: serves the .asmx stand-ins of this folder through Mono's own
// System.Web (an HttpWorkerRequest over HttpListener) on http://127.0.0.1:PORT/, and a small SMTP
// server on 127.0.0.1:SMTPPORT that keeps every message received as a .eml file.
// Usage: mono Servizi.exe PORT SMTPPORT FOLDER  (FOLDER keeps the syncro blocks and the mail).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Servizi
{
    public static class Program
    {
        public static void Main(string[] a)
        {
            Directory.CreateDirectory(a[2]);
            new Thread(() => Smtp.Ascolta(int.Parse(a[1]), a[2])) { IsBackground = true }.Start();
            Ospite o = (Ospite)ApplicationHost.CreateApplicationHost(typeof(Ospite), "/", AppDomain.CurrentDomain.BaseDirectory);
            o.Ascolta("http://127.0.0.1:" + a[0] + "/", a[2]);
        }
    }

    /// <summary>Runs inside the ASP.NET application domain and hands each request to HttpRuntime.</summary>
    public class Ospite : MarshalByRefObject
    {
        public static string cartella;

        public void Ascolta(string prefisso, string cartella_dati)
        {
            cartella = cartella_dati;
            HttpListener l = new HttpListener();
            l.Prefixes.Add(prefisso);
            l.Start();
            Console.WriteLine("servizi in ascolto su " + prefisso);
            while (true)
            {
                HttpListenerContext c = l.GetContext();
                MemoryStream ms = new MemoryStream();
                StreamWriter sw = new StreamWriter(ms);
                HttpRuntime.ProcessRequest(new Richiesta(c, c.Request.Url.AbsolutePath.TrimStart('/'), c.Request.Url.Query.TrimStart('?'), sw));
                sw.Flush();
                c.Response.ContentLength64 = ms.Length;
                ms.WriteTo(c.Response.OutputStream);
                c.Response.Close();
            }
        }
    }

    /// <summary>One HTTP request (verb, headers and body of the listener) as ASP.NET reads it.</summary>
    public class Richiesta : SimpleWorkerRequest
    {
        HttpListenerContext ctx;
        byte[] corpo;

        public Richiesta(HttpListenerContext c, string pagina, string query, TextWriter tw) : base(pagina, query, tw)
        {
            ctx = c;
            corpo = new BinaryReader(c.Request.InputStream).ReadBytes((int)Math.Max(0, c.Request.ContentLength64));
        }

        public override string GetHttpVerbName() { return ctx.Request.HttpMethod; }
        public override string GetKnownRequestHeader(int i) { return ctx.Request.Headers[GetKnownRequestHeaderName(i)]; }
        public override string GetUnknownRequestHeader(string n) { return ctx.Request.Headers[n]; }
        public override byte[] GetPreloadedEntityBody() { return corpo; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override void SendStatus(int code, string desc) { ctx.Response.StatusCode = code; }
        public override void SendKnownResponseHeader(int i, string v) { if (i != HeaderContentLength) ctx.Response.Headers[GetKnownResponseHeaderName(i)] = v; }
        public override void SendUnknownResponseHeader(string n, string v) { ctx.Response.Headers[n] = v; }
    }

    /// <summary>SMTP without authentication or TLS: each message is written to FOLDER/posta_N.eml.</summary>
    public static class Smtp
    {
        public static void Ascolta(int porta, string cartella)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, porta);
            l.Start();
            while (true)
            {
                using (TcpClient c = l.AcceptTcpClient())
                {
                    NetworkStream ns = c.GetStream();
                    StreamReader r = new StreamReader(ns, Encoding.ASCII);
                    StreamWriter w = new StreamWriter(ns, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    w.WriteLine("220 localhost");
                    StringBuilder msg = new StringBuilder();
                    string riga;
                    while ((riga = r.ReadLine()) != null)
                    {
                        string cmd = riga.ToUpperInvariant();
                        // Apart from EHLO/HELO, DATA and QUIT, this stub answers 250 OK to every
                        // command, including MAIL FROM, RCPT TO and unknown ones, so the saved
                        // .eml holds only the DATA text and no envelope. A standard SMTP server
                        // replies 500 to a command it does not recognise.
                        if (cmd.StartsWith("EHLO") || cmd.StartsWith("HELO")) w.WriteLine("250 localhost");
                        else if (cmd == "DATA")
                        {
                            w.WriteLine("354 fine con <CRLF>.<CRLF>");
                            while ((riga = r.ReadLine()) != null && riga != ".") msg.AppendLine(riga.StartsWith("..") ? riga.Substring(1) : riga);
                            File.WriteAllText(Path.Combine(cartella, "posta_" + DateTime.Now.Ticks + ".eml"), msg.ToString());
                            msg.Clear();
                            w.WriteLine("250 OK");
                        }
                        else if (cmd == "QUIT") { w.WriteLine("221 ciao"); break; }
                        else w.WriteLine("250 OK");
                    }
                }
            }
        }
    }
}
