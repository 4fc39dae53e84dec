/*
 * Matches user-list note values against user-list attributes in both directions, using one rule.
 * Entries without a staff user match on a null staff id and an equal name. Entries with a staff
 * user match on staff id alone. Null inputs give false or null rather than throwing.
 */
using Silhouette.DataAccess.Domain;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Note
{
    public static class UserListNoteValueExtensions
    {
        public static bool ContainsUserAttribute(this IEnumerable<UserListNoteValue> notes, IUserListAttribute userListAttribute)
        {
            if (notes == null || 
                userListAttribute == null)
            {
                return false;
            }

            // Non transaction attributes
            if (userListAttribute.StaffUserId == null)
            {
                // Name is compared only here; when the attribute has a staff user, the branch
                // below ignores the name entirely.
                return notes.Any(note =>
                    note.StaffUserId == null &&
                    note.Name == userListAttribute.Name);
            }

            // Transaction attributes
            return notes.Any(note =>
                note.StaffUserId == userListAttribute.StaffUserId);
        }

        public static T FirstOrDefaultUserAttribute<T>(this IEnumerable<T> attributes, UserListNoteValue value)
            where T : class, IUserListAttribute
        {
            if (attributes == null || 
                value == null)
            {
                return null;
            }

            // Non transaction attributes
            if (value.StaffUserId == null)
            {
                // Mirrors ContainsUserAttribute but returns the first matching attribute, or null
                // when none matches.
                return attributes.FirstOrDefault(attribute =>
                    attribute.StaffUserId == null &&
                    attribute.Name == value.Name);
            }

            // Transaction attributes
            return attributes.FirstOrDefault(attribute =>
                attribute.StaffUserId == value.StaffUserId);
        }
    }
}
