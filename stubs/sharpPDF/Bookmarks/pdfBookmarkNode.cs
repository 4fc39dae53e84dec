// Stand-in for sharpPDF.Bookmarks.pdfBookmarkNode (sharpPDF is on no registry): one entry of the
// document outline with its child entries; written out as PDFsharp outlines.
using System.Collections.Generic;
using PdfSharp.Pdf;

namespace sharpPDF.Bookmarks
{
    public class pdfBookmarkNode
    {
        private readonly List<pdfBookmarkNode> children = new List<pdfBookmarkNode>();

        public pdfBookmarkNode(string title, pdfPage page, bool open, pdfDestination destination)
        {
            Title = title;
            Page = page;
            Open = open;
            Destination = destination;
        }

        public string Title { get; }

        public pdfPage Page { get; }

        public bool Open { get; }

        public pdfDestination Destination { get; }

        public IReadOnlyList<pdfBookmarkNode> Children => children;

        public void addChildNode(pdfBookmarkNode node)
        {
            children.Add(node);
        }

        internal void WriteTo(PdfOutlineCollection outlines)
        {
            PdfOutline outline = outlines.Add(Title, Page.PdfPage, Open);
            if (Destination.FitWidth)
            {
                outline.PageDestinationType = PdfPageDestinationType.FitH;
                outline.Top = Destination.Top;
            }
            else
            {
                outline.PageDestinationType = PdfPageDestinationType.Fit;
            }

            foreach (pdfBookmarkNode child in children)
            {
                child.WriteTo(outline.Outlines);
            }
        }
    }
}
