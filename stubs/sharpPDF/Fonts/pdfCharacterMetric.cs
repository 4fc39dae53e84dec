// Stand-in for sharpPDF.Fonts.pdfCharacterMetric (sharpPDF is on no registry): the advance width of
// one character, in thousandths of the font size.
namespace sharpPDF.Fonts
{
    public class pdfCharacterMetric
    {
        public pdfCharacterMetric(char character, int width)
        {
            Character = character;
            Width = width;
        }

        public char Character { get; }

        public int Width { get; }
    }
}
