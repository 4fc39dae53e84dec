/*
 * Minimal patient record: id, identifier, first and last name, an optional birth date and an
 * optional staff user access status.
 */
using NodaTime;
using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.Api.Patient.Dtos
{
    public class PatientBasicDataDto
    {
        public Guid Id { get; set; }

        public string Identifier { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
        
        public LocalDate? DateOfBirth { get; set; }

        public StaffUserPatientAccessStatus? AccessStatus { get; set; }
    }
}
