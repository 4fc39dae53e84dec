/*
 * Reads the external authentication provider role keys attached to one role.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DataAccess.Framework;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class ExternalAuthenticationProviderRoleKey_server_dataAccess : ExternalAuthenticationProviderRoleKey_dataAccess,
                                                                             IExternalAuthenticationProviderRoleKey_dataAccess
    {
        public ExternalAuthenticationProviderRoleKey_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

        public IReadOnlyList<ExternalAuthenticationProviderRoleKey_rowdata> GetByRole(Guid roleId)
        {
            // False is passed as includeDeleted and there is no parameter to change it, so
            // soft-deleted keys are never requested here. The result is exposed as a read-only
            // list.
            var sql = GetStandardSelect(false, "roleFk = @RoleId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@RoleId", DbType.Guid, roleId);

                return doSelectQuery(cmd);
            }
        }
    }
}
