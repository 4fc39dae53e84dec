// Stand-in for sharpPDF's destination factory (sharpPDF is on no registry): makes the two
// destinations the reports' bookmarks use.
namespace sharpPDF.Bookmarks
{
    public static class pdfDestinationFactory
    {
        public static pdfDestination createPdfDestinationFit()
        {
            return new pdfDestination(false, 0);
        }

        public static pdfDestination createPdfDestinationFitH(int top)
        {
            return new pdfDestination(true, top);
        }
    }
}
