// Stands in for the ReportViewer's LocalReport (Microsoft.Reporting.WinForms), a report renderer: it
// renders nothing. It records each Render call (format, report path, parameters) in Renders and hands
// the callback one stream holding a blank EMF page (a header and an end-of-file record).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    public class ReportParameter
    {
        public ReportParameter(string name, string value) { Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; }
    }

    public class Warning { }

    public class LocalReport
    {
        public string ReportPath { get; set; }
        public bool EnableExternalImages { get; set; }
        /// <summary>The parameters set so far; a later one replaces an earlier one of the same name.</summary>
        public List<ReportParameter> Parameters { get; } = new List<ReportParameter>();
        /// <summary>One line per Render call: "format report-path name=value;name=value".</summary>
        public List<string> Renders { get; } = new List<string>();

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (ReportParameter p in parameters)
            {
                Parameters.RemoveAll(q => q.Name == p.Name);
                Parameters.Add(p);
            }
        }

        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            Renders.Add(format + " " + ReportPath + " " + string.Join(";", Parameters.Select(p => p.Name + "=" + p.Value)));
            Stream pagina = createStream(Path.GetFileNameWithoutExtension(ReportPath), "emf", Encoding.UTF8, "image/emf", true);
            foreach (int n in new[] { 1, 88, 0, 0, 99, 99, 0, 0, 2540, 2540, 0x464D4520, 0x10000, 108, 2, 1, 0, 0, 0, 100, 100, 25, 25, 14, 20, 0, 16, 20 })
                pagina.Write(BitConverter.GetBytes(n), 0, 4);
            warnings = new Warning[0];
        }
    }
}
