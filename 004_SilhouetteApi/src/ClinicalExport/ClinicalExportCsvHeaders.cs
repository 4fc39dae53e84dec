/*
 * Holds the fixed header texts of the clinical export CSV columns. The nested ImageSuffix class
 * holds the header texts for image measurements.
 */
namespace Silhouette.Api.ClinicalExport;

/// <summary>
/// Because these are const, their strings are copied into calling code at compile time, so changing
/// a value means rebuilding the code that uses it.
/// </summary>
public static class ClinicalExportCsvHeaders
{
    /// <summary>
    /// Several constant names differ from their header text, so match columns by the text that is
    /// written, not by the field name.
    /// </summary>
    public const string PatientId = "PatientId";
    public const string AssessmentId = "AssessmentId";
    public const string AssessmentType = "Assessment Type";
    public const string WoundId = "WoundId";
    public const string AnatomyId = "AnatomyId";
    public const string AssessmentDate = "Assessment Date";
    public const string AssessmentTimeZone = "Assessment Time Zone";
    public const string AssessmentSignedBy = "Signed By";
    public const string AssessmentSignedDate = "Signed Date";
    /// <summary>
    /// The field is named StaffUserId, but the header it writes is SignedByUserId, the id that goes
    /// with the Signed By column.
    /// </summary>
    public const string StaffUserId = "SignedByUserId";
    public const string WoundLabel = "Wound Label";
    public const string WoundAnatomicalSite = "Wound Anatomical Site";
    public const string WoundAuxText = "Wound Auxiliary Text";
    public const string WoundBaseline = "Wound Baseline Date";
    public const string WoundBaselineTimezone = "Wound Baseline Timezone";
    public const string UnitId = "UnitId";
    /// <summary>
    /// Wound state columns appear in the file as Observation Date and Observation Timezone.
    /// </summary>
    public const string WoundStateDate = "Observation Date";
    public const string WoundStateTimeZoneId = "Observation Timezone";
    /// <summary>
    /// The id column and the name column below share the Created in Unit wording; only the name
    /// column is named as a default.
    /// </summary>
    public const string CreatedInUnitId = "Created in UnitId";
    public const string CreatedInUnitNameDefault = "Created in Unit";

    /// <summary>
    /// Header texts for image measurements, kept apart from the fixed per-row headers above.
    /// </summary>
    public static class ImageSuffix
    {
        public const string ImageCount = "Image Count";
        public const string ImageWithOutlineCount = "Image with Outline Count";
        public const string WoundFragmentCount = "Wound Fragment Count";
        public const string Area = "Area";
        public const string Perimeter = "Perimeter";
        public const string IslandCount = "Island Count";
        public const string IslandArea = "Island Area";
        public const string IslandPerimeter = "Island Perimeter";
        public const string Length = "Length";
        public const string Width = "Width";
        public const string MaxDepth = "Max Depth";
        public const string MeanDepth = "Mean Depth";
        public const string Volume = "Volume";
        public const string RulerCount = "Ruler Count";
        public const string RulerLength = "Ruler Length";
        /// <summary>
        /// These four entries and Area Reduction are the header texts for the baseline area
        /// columns.
        /// </summary>
        public const string IsBaselineAreaMeasurement = "Is Baseline Area Measurement";
        public const string BaselineAreaMeasurementDate = "Baseline Area Measurement Date";
        public const string BaselineAreaTimezone = "Baseline Area Timezone";
        public const string AreaReduction = "Area Reduction";
        public const string BaselineAreaAssessmentId = "Baseline Area AssessmentId";
    }
}
