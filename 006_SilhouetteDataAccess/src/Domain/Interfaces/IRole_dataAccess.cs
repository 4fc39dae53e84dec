/*
 * Declares data access for roles, with lookups by name and by staff user, plus the assignable
 * clinical roles for a user and the home user roles.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IRole_dataAccess : IDataAccessBase<Role_rowdata>
    {
        Role_rowdata SelectByName(String name);

        List<Role_rowdata> SelectByUserId(Guid staffUserId);

        List<Role_rowdata> GetAssignableClinicalRolesByUser(Guid staffUserId);

        List<Role_rowdata> GetHomeUserRoles();
    }
}
