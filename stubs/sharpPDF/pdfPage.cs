// Stand-in for sharpPDF.pdfPage (sharpPDF is on no registry): one page of a pdfDocument. Coordinates
// are PDF units with y growing up from the bottom edge; drawing is handed on to PDFsharp's XGraphics.
using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using sharpPDF.Elements;
using sharpPDF.Fonts;

namespace sharpPDF
{
    public class pdfPage
    {
        private XGraphics graphics;

        internal pdfPage(PdfPage page)
        {
            PdfPage = page;
            width = (int)Math.Round(page.Width.Point);
            height = (int)Math.Round(page.Height.Point);
        }

        public int width { get; }

        public int height { get; }

        internal PdfPage PdfPage { get; }

        private XGraphics Graphics => graphics ??= XGraphics.FromPdfPage(PdfPage);

        public void drawLine(int x1, int y1, int x2, int y2, pdfColor color, int lineWidth)
        {
            if (color.IsNone)
            {
                return;
            }

            Graphics.DrawLine(new XPen(color.ToXColor(), lineWidth), x1, height - y1, x2, height - y2);
        }

        public void drawRectangle(int x1, int y1, int x2, int y2, pdfColor strokeColor, pdfColor fillColor)
        {
            drawRectangle(x1, y1, x2, y2, strokeColor, fillColor, 1);
        }

        public void drawRectangle(int x1, int y1, int x2, int y2, pdfColor strokeColor, pdfColor fillColor, int lineWidth)
        {
            XRect rect = new XRect(Math.Min(x1, x2), height - Math.Max(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
            XPen pen = strokeColor.IsNone || lineWidth <= 0 ? null : new XPen(strokeColor.ToXColor(), lineWidth);
            XBrush brush = fillColor.IsNone ? null : new XSolidBrush(fillColor.ToXColor());

            if (pen != null && brush != null)
            {
                Graphics.DrawRectangle(pen, brush, rect);
            }
            else if (brush != null)
            {
                Graphics.DrawRectangle(brush, rect);
            }
            else if (pen != null)
            {
                Graphics.DrawRectangle(pen, rect);
            }
        }

        public void drawCircle(int x, int y, int radius, pdfColor strokeColor, pdfColor fillColor)
        {
            XRect rect = new XRect(x - radius, height - y - radius, radius * 2, radius * 2);
            XPen pen = strokeColor.IsNone ? null : new XPen(strokeColor.ToXColor(), 1);
            XBrush brush = fillColor.IsNone ? null : new XSolidBrush(fillColor.ToXColor());

            if (pen != null && brush != null)
            {
                Graphics.DrawEllipse(pen, brush, rect);
            }
            else if (brush != null)
            {
                Graphics.DrawEllipse(brush, rect);
            }
            else if (pen != null)
            {
                Graphics.DrawEllipse(pen, rect);
            }
        }

        /// <summary>
        /// Writes text with its baseline starting at (x, y).
        /// </summary>
        public void addText(string text, int x, int y, pdfAbstractFont font, int fontSize, pdfColor color)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            XBrush brush = new XSolidBrush(color.IsNone ? XColors.Black : color.ToXColor());
            Graphics.DrawString(text, font.GetXFont(fontSize), brush, x, height - y, XStringFormats.BaseLineLeft);
        }

        /// <summary>
        /// Draws the image with its lower left corner at (x, y), scaled to the given size.
        /// </summary>
        public void addImage(pdfImageReference image, int x, int y, int imageHeight, int imageWidth)
        {
            Graphics.DrawImage(image.Image, x, height - y - imageHeight, imageWidth, imageHeight);
        }

        internal void Close()
        {
            graphics?.Dispose();
            graphics = null;
        }
    }
}
