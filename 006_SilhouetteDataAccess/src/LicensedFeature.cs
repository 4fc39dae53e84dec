/*
 * Licensable features, numbered 0 to 11 without gaps. The aliases add no values, so to any check
 * HomeModule is HomeUser and LookupList is SourceListFeature.
 */
namespace Silhouette.DataAccess
{
    public enum LicensedFeature
    {
        AssessmentEmailActions = 0,
        ClinicalDataExport = 1,
        Integration = 2,
        HomeUser = 3,
        Imaging3D = 4,
        Imaging2D = 5,
        DashboardFeature = 6,
        SourceListFeature = 7,
        PatientBarcodeFeature = 8,

        // Other names the callers use for the features above.
        PatientEmailAction = AssessmentEmailActions,
        Accounting = ClinicalDataExport,
        HomeModule = HomeUser,
        SurfaceModelling = Imaging3D,
        StarCapture = Imaging2D,
        LookupList = SourceListFeature,

        /// <summary>
        /// Numbering continues at 9 after the aliases, so these three stay distinct from every
        /// feature above.
        /// </summary>
        M2Api = 9,
        Documentation = 10,
        Analysis = 11
    }
}
