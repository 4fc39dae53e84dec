/*
 * Finds a lookup type row by its name through the base class's standard select, with
 * includeDeleted set to false. The optional clock is passed on to the base class unchanged.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Data;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using NodaTime;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class LookupType_server_dataAccess : LookupType_dataAccess, ILookupType_dataAccess
    {
        public LookupType_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }

        public LookupType_rowdata GetByName(string lookupTypeName)
        {
            var sql = GetStandardSelect(false, "name=@lookupTypeName");

            using (var cmd = GetCommand(sql))
            {
                // The name is sent as a parameter, so it is matched as a value and never becomes
                // part of the SQL text.
                cmd.AddParameterWithValue("@lookupTypeName", DbType.String, lookupTypeName);

                return doSelectOneQuery(cmd);
            }
        }
    }
}
