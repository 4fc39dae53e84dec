// Stand-in for sharpPDF.pdfColor (sharpPDF is on no registry): an RGB colour, or none.
using PdfSharp.Drawing;

namespace sharpPDF
{
    public class pdfColor
    {
        public static readonly pdfColor NoColor = new pdfColor();
        public static readonly pdfColor Black = new pdfColor(0, 0, 0);
        public static readonly pdfColor White = new pdfColor(255, 255, 255);

        private pdfColor()
        {
            IsNone = true;
        }

        public pdfColor(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public int Red { get; }
        public int Green { get; }
        public int Blue { get; }

        internal bool IsNone { get; }

        internal XColor ToXColor()
        {
            return XColor.FromArgb(Red, Green, Blue);
        }
    }
}
