namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Marks an attribute row class whose key, change date and deletion flag can also be set from
    /// raw database values.
    /// </summary>
    public interface IAttributeRowData
    {
    }
}
