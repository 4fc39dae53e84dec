/*
 * The fields orders sort by; ScheduledDate is zero, the default.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum OrderSortField
    {
        ScheduledDate = 0,
        OrderId = 1,
        EncounterDomainId = 2
    }

}
