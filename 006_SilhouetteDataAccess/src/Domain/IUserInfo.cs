/*
 * Declares a user's id and type on top of their permissions, and a slimmer view of user-list
 * attributes.
 */
using System;
using Silhouette.Shared;

namespace Silhouette.DataAccess.Domain
{
    using RowClasses;

    public interface IUserInfo: IUserPermissions
    {
        Guid Id { get; }
        UserType Type { get; }
    }

    /// <summary>
    /// Simplified user list interface to AbstractAttribute
    /// </summary>
    public interface IUserListAttribute
    {
        Guid Id { get; }
        string Name { get; }
        Guid? StaffUserId { get; }
        /// <summary>
        /// Uses the Type enum declared inside AssessmentType.
        /// </summary>
        AssessmentType.Type NoteSource { get; }
    }
}
