/*
 * Verifies data across two IDbConnections; row checks default to off.
 */
using System.Data;

namespace Silhouette.DataAccess.Framework
{
    public interface IVerifyMigrations
    {
        void VerifyData(IDbConnection sqlCompactConnection, IDbConnection sqlExpressDbInstanceConnection, bool verifyRows = false);
    }
}
