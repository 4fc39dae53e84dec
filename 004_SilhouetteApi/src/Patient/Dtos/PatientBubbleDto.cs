/*
 * Patient summary for display: id, identifier, a single name field, an optional birth date,
 * wounds, an optional staff access status and a pinned flag.
 */
using NodaTime;
using Silhouette.Api.Wound.Dto;
using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.Api.Patient.Dtos
{
    public class PatientBubbleDto
    {
        public Guid Id { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }

        public LocalDate? DateOfBirth { get; set; }

        public WoundDto[] Wounds { get; set; }

        public StaffUserPatientAccessStatus? AccessStatus { get; set; }

        public bool IsPinned { get; set; }
    }
}
