/*
 * Pairs a user id with the status to set for that user.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.Dtos
{
    public class UpdateUserStatusDto
    {
        public Guid Id { get; set; }

        public StaffUserStatus Status { get; set; }
    }
}
