/*
 * Maps raw license feature strings to display text. A raw feature has the form name or name:value.
 * GetDescription switches on the name to pick a fixed description, then builds a suffix from the
 * value: first as a numeric limit, then as a date in LicenseFeatureDateFormat, and otherwise as
 * the text itself. Names must match the constants declared here exactly, and each name constant is
 * paired with a description constant. The caller supplies the date formatting, so dates in the
 * output follow whatever format it passes in.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Silhouette.License
{
    public static class FeatureConstants
    {
        /// <summary>
        /// Exact format for date values in feature strings, parsed with the invariant culture,
        /// where the slash stays a literal slash; GetDateTimeFeature in License uses it as well.
        /// </summary>
        public const string LicenseFeatureDateFormat = "yyyy/MM/dd";

        /// <summary>
        /// Feature names are the part before the colon, so none of them may contain a colon, or
        /// GetDescription and the License accessors would split them in the wrong place.
        /// </summary>
        public const string ProtocolsLicenseFeatureName = "Protocols";
        public const string ProtocolsLicenseFeatureNameDescription = "Protocols";
        public const string LDAPLicenseFeatureName = "LDAPSync";
        public const string LDAPLicenseFeatureNameDescription = "LDAP Integration";
        public const string ExportAllPatients = "CanExportAllPatients";
        public const string ExportAllPatientsDescription = "Export All Patients (Only for versions prior to 3.9)";
        public const string SilhouetteReporting = "SilhouetteReporting";
        public const string SilhouetteReportingDescription = "Population Reporting";
        public const string ProtocolEditor = "ProtocolEditor";
        public const string ProtocolEditorDescription = "Protocol Editor";
        /// <summary>
        /// Common prefix of the four SilhouetteLink feature names below.
        /// </summary>
        public const string SilhouetteLinkFeaturePrefix = "SilhouetteLink-";
        public const string SilhouetteLinkHL7Interface = "SilhouetteLink-HL7Interface";
        public const string SilhouetteLinkHL7InterfaceLicenseFeatureNameDescription = "SilhouetteLink - HL7 Interface";
        public const string SilhouetteLinkDicomInterface = "SilhouetteLink-DICOMInterface";
        public const string SilhouetteLinkDicomInterfaceLicenseFeatureNameDescription = "SilhouetteLink - DICOM Interface";
        public const string SilhouetteLinkTargetedEmailerTask = "SilhouetteLink-TargetedEmailerTask";
        public const string SilhouetteLinkTargetedEmailerTaskLicenseFeatureNameDescription = "SilhouetteLink - Targeted Emailer";
        public const string SilhouetteLinkDatabaseExport = "SilhouetteLink-DatabaseExport";
        public const string SilhouetteLinkDatabaseExportLicenseFeatureNameDescription = "SilhouetteLink - Database Export";
        /// <summary>
        /// Some names are free text with spaces or punctuation; they must match the license text
        /// character for character, since a string switch compares with ordinal, case-sensitive
        /// equality.
        /// </summary>
        public const string SilhouetteImportMedicalPractice = "General medical practice support";
        public const string SilhouetteImportMedicalPracticeFeatureNameDescription = "General Medical Practice Support";
        public const string SilhouetteWinDipFileIntegration = "File integration-WinDIP";
        public const string SilhouetteWinDipFileIntegrationFeatureNameDescription = "File Integration - WinDIP";
        public const string SilhouetteLiteSupport = "SilhouetteLite";
        public const string SilhouetteLiteSupportFeatureNameDescriptiobn = "SilhouetteLite support";
        public const string SilhouetteLitePlusSupport = "SilhouetteLite+";
        public const string SilhouetteLitePlusSupportFeatureNameDescriptiobn = "SilhouetteLite+ support";
        public const string AssessmentEmailActions = "Assessment Email Actions";
        public const string AssessmentEmailActionsDescription = "Assessment Email Actions";
        public const string ClinicalDataExport = "Clinical Data Export";
        public const string ClinicalDataExportDescription = "Clinical Data Export";
        public const string Integration = "Integration";
        public const string IntegrationDescription = "Silhouette Integration Interface";
        public const string HomeUserAccess = "Home User Access";
        public const string HomeUserAccessDescription = "Home User Access";
        public const string SSOIntegration = "SSO Integration";
        public const string SSOIntegrationDescription = "Silhouette Token Service Single Sign On Integration";
        public const string Imaging2D = "2D Imaging Feature";
        public const string Imaging2DDescription = "2D Imaging Feature";
        public const string Imaging3D = "3D Imaging Feature";
        public const string Imaging3DDescription = "3D Imaging Feature";
        public const string DashboardFeature = "Dashboard Feature";
        public const string DashboardFeatureDescription = "Dashboard Feature";
        public const string SourceListFeature = "Source List Feature";
        public const string SourceListDescription = "Source List Feature";
        public const string PatientBarcodeFeature = "Patient Barcode Feature";
        public const string PatientBarcodeFeatureDescription = "Patient Barcode Feature";

        /// <summary>
        /// Builds the display text for one raw feature string; for example "SilhouetteReporting:5"
        /// yields "Population Reporting (limit: 5)". Only the first two colon-separated segments
        /// are used, and anything after a second colon is ignored. toOrganisationDateString is
        /// called only when the value parses as a date.
        /// </summary>
        public static string GetDescription(string constant, Func<DateTime, string> toOrganisationDateString)
        {
            // Without a colon the array holds just the name, and no suffix is added.
            string[] featureSplit = constant.Split(':');

            StringBuilder sb = new StringBuilder();

            // first, decide the feature name to output
            switch (featureSplit[0])
            {
                // Appends the same text that ProtocolsLicenseFeatureNameDescription holds.
                case ProtocolsLicenseFeatureName:
                    sb.Append("Protocols");
                    break;

                case LDAPLicenseFeatureName:
                    sb.Append(LDAPLicenseFeatureNameDescription);
                    break;

                case ExportAllPatients:
                    sb.Append(ExportAllPatientsDescription);
                    break;

                case SilhouetteReporting:
                    sb.Append(SilhouetteReportingDescription);
                    break;

                case ProtocolEditor:
                    sb.Append(ProtocolEditorDescription);
                    break;

                case SilhouetteLinkHL7Interface:
                    sb.Append(SilhouetteLinkHL7InterfaceLicenseFeatureNameDescription);
                    break;

                case SilhouetteLinkDicomInterface:
                    sb.Append(SilhouetteLinkDicomInterfaceLicenseFeatureNameDescription);
                    break;

                case SilhouetteLinkTargetedEmailerTask:
                    sb.Append(SilhouetteLinkTargetedEmailerTaskLicenseFeatureNameDescription);
                    break;

                case SilhouetteLinkDatabaseExport:
                    sb.Append(SilhouetteLinkDatabaseExportLicenseFeatureNameDescription);
                    break;

                case SilhouetteImportMedicalPractice:
                    sb.Append(SilhouetteImportMedicalPracticeFeatureNameDescription);
                    break;

                case SilhouetteWinDipFileIntegration:
                    sb.Append(SilhouetteWinDipFileIntegrationFeatureNameDescription);
                    break;

                case SilhouetteLiteSupport:
                    sb.Append(SilhouetteLiteSupportFeatureNameDescriptiobn);
                    break;

                case SilhouetteLitePlusSupport:
                    sb.Append(SilhouetteLitePlusSupportFeatureNameDescriptiobn);
                    break;

                case AssessmentEmailActions:
                    sb.Append(AssessmentEmailActionsDescription);
                    break;

                case ClinicalDataExport:
                    sb.Append(ClinicalDataExportDescription);
                    break;

                case Integration:
                    sb.Append(IntegrationDescription);
                    break;
                    
                case HomeUserAccess:
                    sb.Append(HomeUserAccessDescription);
                    break;

                case SSOIntegration:
                    sb.Append(SSOIntegrationDescription);
                    break;

                case Imaging2D:
                    sb.Append(Imaging2DDescription);
                    break;

                case Imaging3D:
                    sb.Append(Imaging3DDescription);
                    break;

                case DashboardFeature:
                    sb.Append(DashboardFeatureDescription);
                    break;

                case SourceListFeature:
                    sb.Append(SourceListDescription);
                    break;

                case PatientBarcodeFeature:
                    sb.Append(PatientBarcodeFeatureDescription);
                    break;

                // These names are recognised but hidden: an empty string is returned at once, with
                // no suffix even if a value follows.
                case "InternalSupportTools":
                case "DICOMProcessing":
                case "Hl7Processing":
                    return string.Empty;

                // Unrecognised names also return at once, so their value part is never shown.
                default:
                    return "Unknown Feature";
            }

            // Any value after the colon adds a suffix, even an empty one: "Protocols:" gives
            // "Protocols ()", because an empty string is neither an integer nor a date.
            if (featureSplit.Length > 1)
            {
                // now work out what we need to bolt on the end of it, for extra information
                int integerVal;

                // The integer test comes first, so a value made only of digits is always shown as
                // a limit and never as a date or raw text; "Protocols:10" gives "Protocols (limit:
                // 10)".
                if (int.TryParse(featureSplit[1], out integerVal))
                {
                    sb.AppendFormat(" (limit: {0})", integerVal);
                }
                else
                {
                    // Reached only when the value is not an integer. If it is not a date either,
                    // the raw value is shown in brackets; for example "Integration:Site A" becomes
                    // "Silhouette Integration Interface (Site A)".
                    DateTime dateValue;

                    // Accepts only a four-digit year, two-digit month and two-digit day separated
                    // by slashes; any other shape, including a date with a time, fails here.
                    if (DateTime.TryParseExact(featureSplit[1], LicenseFeatureDateFormat, CultureInfo.InvariantCulture,
                                                     DateTimeStyles.None, out dateValue))
                    {
                        // The parsed date is at midnight, so on the day itself the comparison with
                        // the current local time already gives "expired"; only dates after today
                        // show "expires".
                        string format = dateValue >= DateTime.Now ? " (expires {0})" : " (expired {0})";
                        sb.AppendFormat(format, toOrganisationDateString(dateValue));
                    }
                    else
                    {
                        // fail - just dump whatever's there (everything after the colon)
                        sb.AppendFormat(" ({0})", featureSplit[1]);
                    }
                }
            }

            return sb.ToString();
        }
    }
}
