/*
 * Records one view event: which staff user, if any, viewed which patients, the activity type, and
 * when, as a NodaTime Instant.
 */
using System;
using System.Collections.Generic;
using NodaTime;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.Dtos
{
    public class ViewLogDto
    {
        public Guid Id { get; set; }

        public List<Guid> PatientIds { get; set; }

        public Guid? StaffUserId { get; set; }

        public Instant ViewedDate { get; set; }

        public ViewLogActivityType ActivityType { get; set; }
    }
}
