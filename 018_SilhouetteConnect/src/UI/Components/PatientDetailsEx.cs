using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.Synchronisation.DataTypes;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// A patient as listed for patient management, from this device's database or from the sync server's search.
    /// Two entries for the same patient id are equal, so one patient never shows twice.
    /// </summary>
    public sealed class PatientDetailsEx : IEquatable<PatientDetailsEx>
    {
        public PatientDetailsEx(PatientDetails patientDetails, bool canManage)
        {
            if (patientDetails == null) throw new ArgumentNullException(nameof(patientDetails));

            Id = patientDetails.Id;
            FirstName = patientDetails.FirstName;
            MiddleName = patientDetails.MiddleName;
            LastName = patientDetails.LastName;
            DomainId = patientDetails.DomainId;
            UnitName = patientDetails.UnitName;
            DateOfBirth = patientDetails.DateOfBirth;
            CanManage = canManage;
        }

        public PatientDetailsEx(Patient patient, IReadOnlyDictionary<Guid, string> unitNames, bool canManage)
        {
            if (patient == null) throw new ArgumentNullException(nameof(patient));
            if (unitNames == null) throw new ArgumentNullException(nameof(unitNames));

            Id = patient.Id;
            FirstName = patient.FirstName;
            MiddleName = patient.MiddleName;
            LastName = patient.LastName;
            DomainId = patient.DomainId;
            UnitName = unitNames.TryGetValue(patient.UnitId, out var unitName) ? unitName : string.Empty;
            DateOfBirth = patient.DateOfBirth?.ToDateTimeUnspecified();
            CanManage = canManage;
        }

        public Guid Id { get; }

        public string FirstName { get; }

        public string MiddleName { get; }

        public string LastName { get; }

        public string DomainId { get; }

        public string UnitName { get; }

        public DateTime? DateOfBirth { get; }

        /// <summary>
        /// Whether the signed-in user may move this patient between the lists.
        /// </summary>
        public bool CanManage { get; }

        /// <summary>
        /// "Last, First Middle".
        /// </summary>
        public string DisplayName => $"{LastName}, {FirstName} {MiddleName}".Trim().TrimEnd(',');

        public bool Equals(PatientDetailsEx other) => other != null && other.Id == Id;

        public override bool Equals(object obj) => Equals(obj as PatientDetailsEx);

        public override int GetHashCode() => Id.GetHashCode();
    }
}
