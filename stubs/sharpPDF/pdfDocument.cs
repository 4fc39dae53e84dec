// Stand-in for sharpPDF.pdfDocument (sharpPDF is on no registry): a PDF under construction with its
// pages, fonts, images and outline, written out by PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp;
using PdfSharp.Pdf;
using sharpPDF.Bookmarks;
using sharpPDF.Elements;
using sharpPDF.Enumerators;
using sharpPDF.Fonts;

namespace sharpPDF
{
    public class pdfDocument : IDisposable
    {
        private readonly PdfDocument document;
        private readonly List<pdfPage> pages = new List<pdfPage>();
        private readonly List<pdfBookmarkNode> bookmarks = new List<pdfBookmarkNode>();
        private readonly Dictionary<predefinedFont, pdfAbstractFont> fonts = new Dictionary<predefinedFont, pdfAbstractFont>();
        private readonly Dictionary<string, pdfImageReference> images = new Dictionary<string, pdfImageReference>();

        public pdfDocument(string title, string author, bool flateCompression)
        {
            document = new PdfDocument();
            document.Info.Title = title;
            document.Info.Author = author;

            // Mono's DeflateStream leaves the last block of a compressed stream unwritten, so under
            // Mono the document is written uncompressed.
            bool mono = Type.GetType("Mono.Runtime") != null;
            document.Options.CompressContentStreams = flateCompression && !mono;
            document.Options.NoCompression = mono;
        }

        public pdfPage addPage(predefinedPageSize pageSize)
        {
            PdfPage page = document.AddPage();
            page.Size = pageSize == predefinedPageSize.A4 ? PageSize.A4 : PageSize.Letter;
            pdfPage result = new pdfPage(page);
            pages.Add(result);
            return result;
        }

        public void addBookmark(pdfBookmarkNode bookmark)
        {
            bookmarks.Add(bookmark);
        }

        public pdfAbstractFont getFontReference(predefinedFont font)
        {
            if (!fonts.TryGetValue(font, out pdfAbstractFont reference))
            {
                reference = new pdfAbstractFont(font);
                fonts.Add(font, reference);
            }

            return reference;
        }

        /// <summary>
        /// Registers the image file under the name; a name already registered keeps its first image.
        /// </summary>
        public void addImageReference(string fileName, string name)
        {
            if (!images.ContainsKey(name))
            {
                images.Add(name, pdfImageReference.FromFile(name, fileName));
            }
        }

        public void addImageReference(System.Drawing.Image image, string name)
        {
            if (!images.ContainsKey(name))
            {
                images.Add(name, pdfImageReference.FromImage(name, image));
            }
        }

        public pdfImageReference getImageReference(string name)
        {
            return images[name];
        }

        /// <summary>
        /// Closes every page and writes the whole document to the stream.
        /// </summary>
        public void createPDF(Stream output)
        {
            foreach (pdfPage page in pages)
            {
                page.Close();
            }

            foreach (pdfBookmarkNode bookmark in bookmarks)
            {
                bookmark.WriteTo(document.Outlines);
            }

            if (bookmarks.Count > 0)
            {
                document.PageMode = PdfPageMode.UseOutlines;
            }

            document.Save(output, false);
        }

        public void Dispose()
        {
            foreach (pdfImageReference image in images.Values)
            {
                image.Dispose();
            }

            images.Clear();
            document.Dispose();
        }
    }
}
