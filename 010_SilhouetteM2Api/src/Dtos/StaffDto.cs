using System;

namespace Silhouette.M2.Api.Dtos
{
    /// <summary>
    /// DTO class for transfering staff user information
    /// </summary>
    public class StaffDto
    {
        /// <summary>
        /// Gets or sets <cref name="StaffUserFirstname"/> instance property associated with the staff user.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets <cref name="StaffUserLastname"/> instance property associated with the staff user.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets <cref name="StaffUserLogin"/> instance property associated with the staff user.
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Staff user id, matching the staffUserId given to IM2APIPersistence.LoadStaffUser.
        /// </summary>
        public Guid Id { get; set; }
    }
}
