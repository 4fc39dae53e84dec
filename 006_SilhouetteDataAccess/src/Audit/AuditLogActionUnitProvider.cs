/*
 * Resolves the unit id stored on an audit log entry from an AuditActionUnit. Unit ids pass
 * straight through, while patient and wound ids are resolved by looking up the owning patient.
 */
using System;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.DataAccess.Audit
{
    public class AuditLogActionUnitProvider : IAuditLogActionUnitProvider
    {
        private readonly IAuthorizationRepository authorizationRepository;
        private readonly IPatientRepository patientRepository;

        public AuditLogActionUnitProvider(
            IPatientRepository patientRepository,
            IAuthorizationRepository authorizationRepository)
        {
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.authorizationRepository = authorizationRepository ?? throw new ArgumentNullException(nameof(authorizationRepository));
        }

        public Guid? GetUnitIdForAction(AuditActionUnit actionUnit)
        {
            if (actionUnit == null)
            {
                throw new ArgumentNullException(nameof(actionUnit));
            }
            switch (actionUnit.Type)
            {
                // None gives no unit. A patient or wound that cannot be found also gives null
                // rather than an exception.
                case AuditActionUnitType.None:
                    return null;
                case AuditActionUnitType.UnitId:
                    return actionUnit.Id;
                case AuditActionUnitType.PatientId:
                    return GetUnitIdForPatient(actionUnit.Id);
                case AuditActionUnitType.WoundId:
                    return GetUnitIdForWound(actionUnit.Id);
                default:
                    // This branch is reached only by an enum value that has no case here, so a new
                    // AuditActionUnitType needs its own branch.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Guid? GetUnitIdForWound(Guid woundId)
        {
            // A wound is resolved through the authorization repository, which returns the wound's
            // patient; the unit is then read from that patient.
            var patient = authorizationRepository.GetPatientByWound(woundId);
            return patient?.UnitId;
        }

        private Guid? GetUnitIdForPatient(Guid patientId)
        {
            // includeDeleted lets actions on deleted patients still be attributed to their unit.
            var patient = patientRepository.Get(patientId, includeDeleted: true);
            return patient?.UnitId;
        }
    }
}
