// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is not served: the options a
// result set is asked for with.
namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 1,
        Scrollable = 2
    }
}
