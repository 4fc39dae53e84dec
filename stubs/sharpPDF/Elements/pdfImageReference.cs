// Stand-in for sharpPDF.Elements.pdfImageReference (sharpPDF is on no registry): an image registered
// once in a document under a name and drawn on its pages.
using System;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;

namespace sharpPDF.Elements
{
    public class pdfImageReference : IDisposable
    {
        internal pdfImageReference(string name, XImage image)
        {
            Name = name;
            Image = image;
            Width = image.PixelWidth;
            Height = image.PixelHeight;
        }

        public string Name { get; }

        public int Width { get; }

        public int Height { get; }

        internal XImage Image { get; }

        internal static pdfImageReference FromFile(string name, string fileName)
        {
            return new pdfImageReference(name, XImage.FromFile(fileName));
        }

        internal static pdfImageReference FromImage(string name, System.Drawing.Image image)
        {
            // The image is handed on as PNG, which keeps it lossless.
            MemoryStream ms = new MemoryStream();
            image.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            return new pdfImageReference(name, XImage.FromStream(ms));
        }

        public void Dispose()
        {
            Image.Dispose();
        }
    }
}
