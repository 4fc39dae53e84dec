/*
 * Stored as a short; Draft equals DraftModified, which is 4, and no member has the value zero.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum AttributeSetVersionType : short
    {
        Published = 2,
        DraftNotModified = 3,
        DraftModified = 4,
        Draft = DraftModified
    }
}
