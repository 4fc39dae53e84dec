// Stand-in for sharpPDF's bookmark destinations (sharpPDF is on no registry): where a bookmark takes
// the reader, either the whole page or the page width from a given height.
namespace sharpPDF.Bookmarks
{
    public class pdfDestination
    {
        internal pdfDestination(bool fitWidth, int top)
        {
            FitWidth = fitWidth;
            Top = top;
        }

        /// <summary>True to fit the page width with Top at the top of the window; false to fit the whole page.</summary>
        public bool FitWidth { get; }

        /// <summary>Height on the page (PDF units from the bottom) shown at the top of the window.</summary>
        public int Top { get; }
    }
}
