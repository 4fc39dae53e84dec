/*
 * Object states, with NotFound as zero, the default. The aliases add no values, so None, Unknown,
 * NotExists and ExistingMissing all equal NotFound.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum DomainObjectStatus
    {
        NotFound = 0,
        Active = 1,
        Inactive = 2,
        Merged = 3,

        // Names the API uses for the states above.
        None = NotFound,
        Unknown = NotFound,
        NotExists = NotFound,
        ExistingMissing = NotFound,
        Deleted = Inactive,
        ExistingDeleted = Inactive,
        ExistingMerged = Merged
    }
}
