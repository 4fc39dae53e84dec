// Stand-in for sharpPDF.Enumerators.predefinedPageSize (sharpPDF is on no registry): the paper sizes
// the reports ask for.
namespace sharpPDF.Enumerators
{
    public enum predefinedPageSize
    {
        letter,
        A4
    }
}
