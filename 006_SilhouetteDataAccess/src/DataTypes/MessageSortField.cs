/*
 * The field a message list sorts by; CreatedDate is zero, the default.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum MessageSortField
    {
        CreatedDate = 0,
        MessageId = 1
    }
}
