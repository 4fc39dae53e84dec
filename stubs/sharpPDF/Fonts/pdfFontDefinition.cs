// Stand-in for sharpPDF.Fonts.pdfFontDefinition (sharpPDF is on no registry): a font's metrics in
// thousandths of the font size; fontMetrics is indexed by character code and holds null for a
// character the font does not draw.
namespace sharpPDF.Fonts
{
    public class pdfFontDefinition
    {
        public string fontName;
        public int ascender;
        public int descender;
        public pdfCharacterMetric[] fontMetrics;
    }
}
