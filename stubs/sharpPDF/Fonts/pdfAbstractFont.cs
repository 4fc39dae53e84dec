// Stand-in for sharpPDF.Fonts.pdfAbstractFont (sharpPDF is on no registry): one of the Helvetica
// faces, drawn with the system's sans serif font through PDFsharp (see SystemFontResolver). Its
// metric table covers the Latin-1 characters the PDF text encoding (WinAnsi) can carry.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using sharpPDF.Enumerators;

namespace sharpPDF.Fonts
{
    public class pdfAbstractFont
    {
        private const double MetricSize = 1000;

        private static readonly Dictionary<predefinedFont, pdfFontDefinition> Definitions = new Dictionary<predefinedFont, pdfFontDefinition>();

        private readonly pdfFontDefinition _fontDefinition;
        private readonly Dictionary<int, XFont> fonts = new Dictionary<int, XFont>();

        internal pdfAbstractFont(predefinedFont font)
        {
            SystemFontResolver.Register();
            Font = font;
            Style = GetStyle(font);

            lock (Definitions)
            {
                if (!Definitions.TryGetValue(font, out _fontDefinition))
                {
                    _fontDefinition = CreateDefinition(font.ToString(), Style);
                    Definitions.Add(font, _fontDefinition);
                }
            }
        }

        public predefinedFont Font { get; }

        internal XFontStyleEx Style { get; }

        /// <summary>
        /// Width of the text at the given size, from the metric table; characters outside it add nothing.
        /// </summary>
        public int getWordWidth(string text, int fontSize)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            long total = 0;
            foreach (char c in text)
            {
                if (c < _fontDefinition.fontMetrics.Length && _fontDefinition.fontMetrics[c] != null)
                {
                    total += _fontDefinition.fontMetrics[c].Width;
                }
            }

            return (int)Math.Ceiling(total * fontSize / MetricSize);
        }

        internal XFont GetXFont(int size)
        {
            if (!fonts.TryGetValue(size, out XFont font))
            {
                font = CreateXFont(size, Style);
                fonts.Add(size, font);
            }

            return font;
        }

        private static XFont CreateXFont(double size, XFontStyleEx style)
        {
            return new XFont(SystemFontResolver.FamilyName, size, style, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
        }

        private static XFontStyleEx GetStyle(predefinedFont font)
        {
            switch (font)
            {
                case predefinedFont.Helvetica_Bold:
                    return XFontStyleEx.Bold;
                case predefinedFont.Helvetica_Oblique:
                    return XFontStyleEx.Italic;
                case predefinedFont.Helvetica_BoldOblique:
                    return XFontStyleEx.BoldItalic;
                default:
                    return XFontStyleEx.Regular;
            }
        }

        private static pdfFontDefinition CreateDefinition(string name, XFontStyleEx style)
        {
            XFont font = CreateXFont(MetricSize, style);
            XFontMetrics metrics = font.Metrics;
            pdfCharacterMetric[] table = new pdfCharacterMetric[256];

            XGraphics measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
            for (int code = 32; code < 256; code++)
            {
                // Control characters and the unassigned 127-159 range are not printable in WinAnsi.
                if (code >= 127 && code < 160)
                {
                    continue;
                }

                char c = (char)code;
                double width = measure.MeasureString(c.ToString(), font).Width;
                table[code] = new pdfCharacterMetric(c, (int)Math.Round(width));
            }

            return new pdfFontDefinition
            {
                fontName = name,
                ascender = (int)Math.Round(metrics.Ascent * MetricSize / metrics.UnitsPerEm),
                descender = -(int)Math.Round(metrics.Descent * MetricSize / metrics.UnitsPerEm),
                fontMetrics = table
            };
        }
    }
}
