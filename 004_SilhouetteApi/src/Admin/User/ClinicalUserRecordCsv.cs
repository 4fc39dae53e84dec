/*
 * Holds one CSV row for a clinical user: shared user columns, medical credentials, access groups,
 * unit-access columns and role-permission columns. The Name attributes set the CsvHelper header
 * text.
 */
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.User
{
    public class ClinicalUserRecordCsv
    {
        public UserRecordCommonColumnsCsv UserRecordCommon { get; set; }

        [Name("Medical Credentials")]
        public string MedicalCredentials { get; set; }

        [Name("Access Group(s)")]
        public string AccessGroups { get; set; }

        public UnitsAccessColumnsCsv UnitsAccessColumns { get; set; }

        public ClinicalUserRolePermissionsColumnsCsv ClinicalUserRolePermissions { get; set; }
    }
}
