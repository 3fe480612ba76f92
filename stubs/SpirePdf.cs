// Stands in for Spire.PDF: PdfDocument.LoadFromFile reads the pages' text through PdfPig. The other
// Spire.Pdf namespaces are only named in `using` lines, so each just has to exist.
using System.Collections.Generic;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        public List<PdfPageBase> Pages { get; } = new List<PdfPageBase>();

        public void LoadFromFile(string filename)
        {
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(filename))
                foreach (var page in pdf.GetPages())
                    Pages.Add(new PdfPageBase(ContentOrderTextExtractor.GetText(page)));
        }
    }

    public class PdfPageBase
    {
        private readonly string text;
        internal PdfPageBase(string text) { this.text = text; }
        public string ExtractText() => text;
    }
}

namespace Spire.Pdf.Graphics { internal static class Namespace { } }
namespace Spire.Pdf.Grid { internal static class Namespace { } }
namespace Spire.Pdf.HtmlConverter { internal static class Namespace { } }
namespace Spire.Pdf.Tables { internal static class Namespace { } }
