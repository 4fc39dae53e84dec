using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace Silhouette.Reports.Tests
{
    /// <summary>
    /// Reads a PDF back with PDFsharp: its pages' text (the strings of the text operators) and its outline titles.
    /// </summary>
    internal sealed class PdfText
    {
        public PdfText(byte[] pdf)
        {
            // Import mode is enough here because the document is only read and never saved.
            using (var doc = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
            {
                Pages = doc.Pages.Cast<PdfPage>().Select(ReadPage).ToList();
                // A page without an /XObject resource dictionary counts as 0.
                ImageCounts = doc.Pages.Cast<PdfPage>().Select(p => p.Resources.Elements.GetDictionary("/XObject")?.Elements.Count ?? 0).ToList();
                Outlines = doc.Outlines.SelectMany(Flatten).ToList();
            }
        }

        public IReadOnlyList<string> Pages { get; }

        public IReadOnlyList<string> Outlines { get; }

        /// <summary>The number of images (XObjects) each page draws.</summary>
        public IReadOnlyList<int> ImageCounts { get; }

        public string All => string.Join("\n", Pages);

        /// <summary>
        /// Depth first: each title comes before the titles of its children.
        /// </summary>
        private static IEnumerable<string> Flatten(PdfOutline outline)
        {
            yield return outline.Title;
            foreach (var child in outline.Outlines.SelectMany(Flatten))
            {
                yield return child;
            }
        }

        private static string ReadPage(PdfPage page)
        {
            var text = new StringBuilder();
            Collect(ContentReader.ReadContent(page), text);
            return text.ToString();
        }

        private static void Collect(CObject obj, StringBuilder text)
        {
            switch (obj)
            {
                // Each Tj or TJ operator ends a line. Other objects are skipped, such as the
                // kerning numbers in a TJ array and the operands of other operators.
                case COperator op when op.OpCode.Name == "Tj" || op.OpCode.Name == "TJ":
                    foreach (var operand in op.Operands)
                    {
                        Collect(operand, text);
                    }

                    text.Append('\n');
                    break;
                case CString s:
                    text.Append(s.Value);
                    break;
                // The page content and a TJ array both arrive as sequences, so the walk recurses
                // into them.
                case CSequence seq:
                    foreach (var item in seq)
                    {
                        Collect(item, text);
                    }

                    break;
            }
        }
    }
}
