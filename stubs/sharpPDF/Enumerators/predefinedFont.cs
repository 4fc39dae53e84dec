// Stand-in for sharpPDF.Enumerators.predefinedFont (sharpPDF is on no registry): the Helvetica faces
// the reports draw text in.
namespace sharpPDF.Enumerators
{
    public enum predefinedFont
    {
        Helvetica,
        Helvetica_Bold,
        Helvetica_Oblique,
        Helvetica_BoldOblique
    }
}
