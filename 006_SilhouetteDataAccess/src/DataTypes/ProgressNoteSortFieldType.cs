/*
 * The progress note sort fields; GeneratedDate is zero, the default.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum ProgressNoteSortFieldType
    {
        GeneratedDate = 0,
        PatientId = 1,
        FirstName = 2,
        LastName = 3
    }
}
