namespace Silhouette.Common.Sync
{
    /// <summary>
    /// These names are fixed; renaming one breaks matching with any file already saved under the
    /// old name.
    /// </summary>
    public static class SystemFilenames
    {
        /// <summary> The name of the customer logo file.</summary>
        public const string CustomerLogoFileName = "customer-logo.png";

        /// <summary>The name of the privacy text file.</summary>
        public const string PrivacyStatementTextFileName = "privacy.txt";

        /// <summary>The name of the support text file.</summary>
        public const string SupportStatementTextFileName = "support.txt";

        /// <summary>The name of the Report-SingleAssessment.</summary>
        public const string SingleAssessmentReportTemplateFileName = "Report-SingleAssessment.xml";

        /// <summary> The name of the orgsettings file. </summary>
        public const string OrgSettingsFileName = "OrganisationSettings.xml";

        /// <summary> The name of the machine settings file. </summary>
        public const string MachineSettings = "MachineSettings.xml";

        public const string SilhouetteConnectUpgrade = "SilhouetteConnect.zip";
    }
}
