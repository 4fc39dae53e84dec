namespace Silhouette.DataAccess
{
    /// <summary>
    /// Features a license can enable, as checked by HasLicensedFeature.
    /// </summary>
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
        PatientBarcodeFeature = 8
    }
}
