/*
 * The kind of search definition: Patient, which is zero and the default, or Order.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum SearchDefinitionType
    {
        Patient = 0,
        Order = 1
    }
}
