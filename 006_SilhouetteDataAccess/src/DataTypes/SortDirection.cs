/*
 * Ascending is zero, so a direction that is never set sorts ascending.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum SortDirection
    {
        Ascending = 0,
        Descending = 1
    }
}
