/*
 * Builds the ordered list of columns for an assessment clinical export. A fixed set of standard
 * columns comes first, then the patient note columns, then the exported and retired data columns
 * that the helper returns for one assessment type version. The standard columns come from a lazy
 * iterator. While it is enumerated, it looks up the active patient details assessment type to name
 * the unit column. The wound number column formats its values with the organisation's wound label
 * format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.ClinicalExport
{
    using Wound = Silhouette.DataAccess.Domain.Wound;

    /// <summary>
    /// Serves the Assessment export type. Column order here is the order in which columns are
    /// exported, so reordering yields or concatenations changes the file layout.
    /// </summary>
    public class AssessmentClinicalExportCsvColumns : IClinicalExportCsvColumns
    {
        private readonly IMemoizedAnatomyDescription anatomyDescription;
        private readonly IClinicalExportCsvColumnsHelper columnsHelper;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly OrganisationSettings organisationSettings;
        public ClinicalExportType ExportType => ClinicalExportType.Assessment;

        public AssessmentClinicalExportCsvColumns(OrganisationSettings organisationSettings, IMemoizedAnatomyDescription anatomyDescription, IClinicalExportCsvColumnsHelper columnsHelper, IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            // Every dependency is required. A null argument throws here rather than on the first
            // GetColumns call.
            this.organisationSettings = organisationSettings ?? throw new ArgumentNullException(nameof(organisationSettings));
            this.anatomyDescription = anatomyDescription ?? throw new ArgumentNullException(nameof(anatomyDescription));
            this.columnsHelper = columnsHelper ?? throw new ArgumentNullException(nameof(columnsHelper));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        /// <summary>
        /// Returns exportable columns in the order that they should be exported.
        /// </summary>
        public IReadOnlyList<IClinicalExportColumn> GetColumns(Guid assessmentTypeVersionId)
        {
            // GetStandardColumns is an iterator, so none of its code runs yet. The loader call
            // inside it runs while the concatenation at the end of this method is enumerated,
            // which still happens within this call.
            IEnumerable<IClinicalExportColumn> standardColumns = GetStandardColumns();
            IReadOnlyList<IClinicalExportColumn> patientNoteColumns = columnsHelper.GetPatientNoteColumns();
            // The helper splits the version's columns into current ones and retired ones. Retired
            // columns are kept and exported after all current ones.
            ExportedColumnsResult assessmentDataColumns = columnsHelper.GetColumns(assessmentTypeVersionId);
            // ToList forces enumeration and fixes the order: standard, patient note, exported,
            // retired. Each call builds new column objects, so any ordinal a generic column caches
            // on first read starts fresh per call.
            return Enumerable.ToList<IClinicalExportColumn>(Enumerable.Concat<IClinicalExportColumn>(Enumerable.Concat<IClinicalExportColumn>(Enumerable.Concat<IClinicalExportColumn>(standardColumns, patientNoteColumns), assessmentDataColumns.ExportedColumns), assessmentDataColumns.RetiredColumns));
        }

        private string GetCreatedInUnitColumnName()
        {
            // Returns null when the details assessment type has no active version. That case falls
            // back to the default header below.
            AssessmentTypeData detailsAssessmentTypeData = assessmentTypeDataLoader.GetActiveOrNull(PatientDetailsIds.DetailsAssessmentTypeId);
            if (detailsAssessmentTypeData == null)
            {
                // Default header when no active details type exists.
                return "Created in Unit";
            }
            AttributeType attributeType;
            if (!detailsAssessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(PatientAttributeTypes.Unit, out attributeType))
            {
                // Default header when the details type defines no unit attribute.
                return "Created in Unit";
            }
            // Uses the configured attribute name. For example, a unit attribute named "Ward" gives
            // the header "Created in Ward".
            return "Created in " + attributeType.Name;
        }

        /// <summary>
        /// Gets the standard columns.
        /// Creates them all since we need to run the same code when retrieving all patient data types
        /// </summary>
        private IEnumerable<IClinicalExportColumn> GetStandardColumns()
        {
            // Each column takes the database column name first and the export header second. The
            // database name is resolved to an ordinal against the data reader when the column is
            // read.
            yield return ClinicalExportColumn.Guid("PatientID", "Patient ID"); // *
            yield return ClinicalExportColumn.String("PatientFamilyName", "Patient Family Name");
            yield return ClinicalExportColumn.String("PatientGivenName", "Patient Given Name");
            yield return ClinicalExportColumn.String("PatientMiddleName", "Patient Middle Name");
            yield return ClinicalExportColumn.String("PatientTitle", "Patient Title");
            yield return ClinicalExportColumn.String("PatientSuffix", "Patient Suffix");
            yield return ClinicalExportColumn.String("PatientIdentifier", "Patient Identifier");
            yield return ClinicalExportColumn.String("WoundIdentifierAlias", "Wound Name"); // external
            yield return ClinicalExportColumn.String("DepartmentNumber", "Department Number"); // *
            // Overrides the default invariant integer text with the organisation's wound label, so
            // the raw number is not exported as is.
            yield return ClinicalExportColumn.Int("WoundNumber", "Wound Number", x => GetWoundLabel(x)); // *
            yield return ClinicalExportColumn.Int("WoundNumberExternal", "Wound Number External"); // *
            yield return ClinicalExportColumn.Guid("WoundID", "Wound ID"); // *
            yield return ClinicalExportColumn.Int("AssessmentTypeID", "Assessment Type ID"); // *
            yield return ClinicalExportColumn.Guid("AssessmentTypeVersionID", "Assessment Type Version ID"); // *
            yield return ClinicalExportColumn.Guid("AssessmentGroupID", "Assessment Group ID"); // *
            yield return ClinicalExportColumn.String("AssessmentName", "Assessment Name");
            yield return ClinicalExportColumn.Guid("PatientNoteID", "Patient Note ID"); // *
            // With no converter given, DateTimeOffset columns are written using the invariant "G"
            // pattern of OffsetDateTime.
            yield return ClinicalExportColumn.DateTimeOffset("PatientNoteCreateDateAndTime", "Assessment Enter Date and Time"); // *
            yield return ClinicalExportColumn.String("TimeZoneID", "Time Zone ID"); // *
            // With no converter given, date columns are written as yyyy-MM-dd.
            yield return ClinicalExportColumn.Date("AssessmentDate", "Assessment Date"); // *
            yield return ClinicalExportColumn.DateTimeOffset("AssessmentDateAndTime", "Assessment Date and Time"); // *
            yield return ClinicalExportColumn.Guid("AssessmentID", "Assessment ID"); // *
            yield return ClinicalExportColumn.String("AssessorName", "Assessor Name"); // *
            yield return ClinicalExportColumn.String("AssessorLicence", "Assessor Licence");
            yield return ClinicalExportColumn.String("AssessorGivenNames", "Assessor Given Name");
            yield return ClinicalExportColumn.String("AssessorFamilyName", "Assessor Family Name");
            yield return ClinicalExportColumn.Guid("AssessorPersonID", "Assessor Person ID"); // *
            yield return ClinicalExportColumn.DateTimeOffset("AssessmentClosedDateAndTime", "Assessment Closed Date and Time"); // *
            // With no converter given, boolean columns are written as the invariant "True" or
            // "False".
            yield return ClinicalExportColumn.Boolean("AssessmentClosed", "Assessment Closed"); // *
            yield return ClinicalExportColumn.DateTimeOffset("AssessmentDeleteDateAndTime", "Assessment Deleted Date and Time");
            yield return ClinicalExportColumn.Boolean("AssessmentDeleted", "Assessment Deleted"); // *
            yield return ClinicalExportColumn.Date("WoundAcquiredDate", "Wound Acquired Date");
            // The header is computed while the iterator runs, which calls the assessment type
            // loader each time standard columns are built.
            yield return ClinicalExportColumn.String("LocationName", GetCreatedInUnitColumnName()); // *
            yield return ClinicalExportColumn.Guid("AssessmentTypeVersionIDCurrent", "Archived From (Current) Assessment Type Version ID");
            yield return ClinicalExportColumn.Guid("AssessmentTypeVersionIDCopiedFrom", "Archived From (Copied From) Assessment Type Version ID");
            yield return ClinicalExportColumn.Guid("ExportGroupID", "Export Group ID");
            yield return ClinicalExportColumn.Guid("ImageUniqueKey", "Photo ID");
            yield return ClinicalExportColumn.Guid("PhotoSessionID", "Photo Session ID");
            yield return ClinicalExportColumn.String("SplitScreen", "Split Screen");
            yield return ClinicalExportColumn.DateTimeOffset("PhotoDateAndTime", "Photo Date and Time");
            yield return ClinicalExportColumn.DateTimeOffset("UploadDateAndTime", "Upload Date and Time");
            yield return ClinicalExportColumn.String("UploadDateTimeZoneID", "Upload Time Zone ID");
            yield return ClinicalExportColumn.Boolean("AssessmentRetired", "Assessment Retired");
            yield return ClinicalExportColumn.Boolean("AssessmentUpdateInPlace", "Assessment Updated in Place");
            yield return ClinicalExportColumn.DateTimeOffset("CreateDateAndTime", "Date and Time Patient Created");
            yield return ClinicalExportColumn.Boolean("Research", "Research");
            yield return ClinicalExportColumn.String("ResearchGroup", "Research Group");
            yield return ClinicalExportColumn.DateTimeOffset("LastBackupDateAndTime", "Last Backup Date and Time");
            yield return ClinicalExportColumn.String("LastBackupHash", "Last Backup Hash");
            yield return ClinicalExportColumn.Date("HealedDate", "Wound Healed Date");
            yield return ClinicalExportColumn.String("UnitArea", "Unit Area");
            yield return ClinicalExportColumn.String("BedSpace", "Bed Space");
            yield return ClinicalExportColumn.String("Ward", "Ward");
            yield return ClinicalExportColumn.String("Facility", "Facility");
            yield return ClinicalExportColumn.Boolean("IMPORTANT!_NOTE", "IMPORTANT! Note");
            yield return ClinicalExportColumn.Boolean("IMPORTANT!_MILESTONE_NOTE", "IMPORTANT! Healing Note");
        }

        /// <summary>
        /// Reads organisationSettings.WoundLabelFormat on every value converted, not once when the
        /// column is created.
        /// </summary>
        private string GetWoundLabel(int x) { return Wound.GetWoundLabel(x, organisationSettings.WoundLabelFormat); }
    }
}
