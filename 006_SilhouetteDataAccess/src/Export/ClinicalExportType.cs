/*
 * Two export kinds; the other three names are aliases sharing their values.
 */
namespace Silhouette.DataAccess.Export
{
    public enum ClinicalExportType
    {
        Assessment,
        Wound,
        AssessmentType = Assessment,
        AssessmentNote = Assessment,
        WoundState = Wound
    }
}
