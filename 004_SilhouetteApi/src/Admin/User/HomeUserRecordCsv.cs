/*
 * Describes one CSV row for a home user: shared user columns, role permission columns and a
 * Patient Access column.
 */
using CsvHelper.Configuration.Attributes;

namespace Silhouette.Api.Admin.User
{
    public class HomeUserRecordCsv
    {
        public UserRecordCommonColumnsCsv UserRecordCommon { get; set; }

        public HomeUserRolePermissionsColumnsCsv HomeUserRolePermissions { get; set; }

        [Name("Patient Access")]
        public string PatientAccess { get; set; }
    }
}
