/*
 * Carries one entry of a user-list note, a display name and an optional staff user id, and defines
 * value equality over that pair for comparing entries.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Note
{
    public sealed class UserListNoteValue
    {
        public Guid? StaffUserId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Copies the two fields from a stored user-list row; NoteValue uses it when it reloads
        /// user lists.
        /// </summary>
        public static UserListNoteValue Create(IUserListAttribute dbValue)
        {
            return new UserListNoteValue
            {
                Name = dbValue.Name, 
                StaffUserId = dbValue.StaffUserId
            };
        }
    }


    public class UserListNoteValueComparer : IEqualityComparer<UserListNoteValue>
    {
        /// <summary>
        /// Two entries are equal only when both StaffUserId and Name match, so entries with the
        /// same name but different or missing ids stay distinct.
        /// </summary>
        public bool Equals(UserListNoteValue x, UserListNoteValue y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (ReferenceEquals(x, null))
            {
                return false;
            }
            if (ReferenceEquals(y, null))
            {
                return false;
            }
            if (x.GetType() != y.GetType())
            {
                return false;
            }

            return x.StaffUserId == y.StaffUserId && x.Name == y.Name;
        }

        /// <summary>
        /// Combines the same two fields that Equals compares, so equal entries hash alike.
        /// </summary>
        public int GetHashCode(UserListNoteValue obj)
        {
            return HashCode.Combine(obj.StaffUserId, obj.Name);
        }
    }
}
