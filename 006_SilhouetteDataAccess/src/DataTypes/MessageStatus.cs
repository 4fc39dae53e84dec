/*
 * The state of a message; a default value is Active, which is zero.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum MessageStatus
    {
        Active = 0,   
        Acknowledged = 1
    }
}
