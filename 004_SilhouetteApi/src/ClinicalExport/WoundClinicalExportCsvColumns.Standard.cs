using System.Collections.Generic;

namespace Silhouette.Api.ClinicalExport
{
    /// <summary>
    /// The fixed columns of the wound export, in the order of the assessment export's patient and
    /// wound columns, then the wound state's own id and date (the columns the wound export query
    /// orders by).
    /// </summary>
    public partial class WoundClinicalExportCsvColumns
    {
        /// <summary>
        /// Each first argument must match a column name in the export data record, because the
        /// value is read by ordinal.
        /// </summary>
        private IEnumerable<IClinicalExportColumn> GetStandardColumns()
        {
            yield return ClinicalExportColumn.Guid("PatientID", "Patient ID");
            yield return ClinicalExportColumn.String("PatientFamilyName", "Patient Family Name");
            yield return ClinicalExportColumn.String("PatientGivenName", "Patient Given Name");
            yield return ClinicalExportColumn.String("PatientMiddleName", "Patient Middle Name");
            yield return ClinicalExportColumn.String("PatientTitle", "Patient Title");
            yield return ClinicalExportColumn.String("PatientSuffix", "Patient Suffix");
            yield return ClinicalExportColumn.String("PatientIdentifier", "Patient Identifier");
            yield return ClinicalExportColumn.String("WoundIdentifierAlias", "Wound Name");
            // The number is written through the organisation's wound label format rather than as a
            // plain integer.
            yield return ClinicalExportColumn.Int("WoundNumber", "Wound Number", FormatWoundLabel);
            yield return ClinicalExportColumn.Int("WoundNumberExternal", "Wound Number External");
            yield return ClinicalExportColumn.Guid("WoundID", "Wound ID");
            yield return ClinicalExportColumn.Date("WoundAcquiredDate", "Wound Acquired Date");
            yield return ClinicalExportColumn.Date("HealedDate", "Wound Healed Date");
            yield return ClinicalExportColumn.Guid("WoundStateID", "Wound State ID");
            yield return ClinicalExportColumn.DateTimeOffset("WoundStateDate", "Wound State Date and Time");
        }
    }
}
