/*
 * Numbers the kinds of files moved by sync. Values are explicit, grouped below 100 and from 101
 * upward, and 2 and 106 are unused. CustomFile takes 7 even though it is declared last. Each alias
 * shares its original's value, so ToString of a shared value may give either name.
 */
namespace Silhouette.Common.Sync
{
    public enum FileTransferType
    {
        Unknown = 0,
        OrganisationalSettings = 1,
        ProtocolFile = 3,
        SingleAssessmentReportTemplate = 4,
        PrivacyStatementFile = 5,
        SupportStatementFile = 6,
        Images = 101,
        CalibrationImages = 102,
        Reports = 103,
        Database = 104,
        SDR = 105,
        LogFile = 107,
        CustomerLogo = 108,
        ConnectUpgrade = 109,
        AttributeFile = 110,
        OutlineModelFile = 111,

        /// <summary>A custom file, found by its key.</summary>
        CustomFile = 7,

        // Other names the callers use for these types.
        OrganisationSetting = OrganisationalSettings,
        AssessmentReportTemplate = SingleAssessmentReportTemplate,
        SupportStatement = SupportStatementFile,
        Image = Images,
        DatabaseBackup = Database,
        CompanyLogo = CustomerLogo,
        OutlineModel = OutlineModelFile,
    }
}
