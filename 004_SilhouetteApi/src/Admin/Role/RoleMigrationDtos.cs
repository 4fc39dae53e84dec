/*
 * Groups the CSV columns for one role record: the common columns plus either the clinical or the
 * home user permission columns, with one class for each user type.
 */
namespace Silhouette.Api.Admin.Role
{
    public class ClinicalUserRoleRecordCsv
    {
        public CommonColumnsCsv CommonColumnsCsv { get; set; }
        public ClinicalUserRolePermissionsColumnsCsv ClinicalUserRolePermissionsColumnsCsv { get; set; }
    }
    
    public class HomeUserRoleRecordCsv
    {
        public CommonColumnsCsv CommonColumnsCsv { get; set; }
        public HomeUserRolePermissionsColumnsCsv HomeUserRolePermissionsColumnsCsv { get; set; }
    }
}
