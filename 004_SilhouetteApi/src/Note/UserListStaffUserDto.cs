/*
 * Carries a staff user's id and the name returned by GetName(true). Create fills both fields from
 * a StaffUser.
 */
using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.Api.Note
{

    public class UserListStaffUserDto
    {
        public static UserListStaffUserDto Create(StaffUser staffUser)
        {

            return new UserListStaffUserDto()
            {
                StaffUserId = staffUser.Id,
                Name = staffUser.GetName(true)
            };
        }

        public Guid StaffUserId { get; set; }

        public string Name { get; set; }

    }
}
