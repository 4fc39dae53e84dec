/*
 * One migration step from a SqlCeConnection into a SqlClient SqlConnection.
 */
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace Silhouette.DataAccess.Framework
{
    public interface IMigrateData
    {
        void MigrateDataToSqlExpress(SqlCeConnection ceConnection, SqlConnection expressDbConnection);
    }
}
