/*
 * Works out which patient a protected resource belongs to and whether a staff user has been
 * granted access to that patient, using injected repositories for every lookup. A resource type
 * first passes IsPatientResource, GetPatient then resolves a patient-owned resource to its
 * Patient, and EvaluateHomeUserAccess checks the staff user's link to that patient. The static
 * GetAuthorizationService property is a settable factory delegate that stays null until something
 * assigns it.
 */
using System;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Authorization
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    public partial class AuthorizationService : IAuthorizationService
    {
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IPatientRepository patientRepository;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly IRoleRepository roleRepository;
        private readonly IAuthorizationRepository authorizationRepository;

        public static Func<IAuthorizationService> GetAuthorizationService { get; set; }

        public AuthorizationService(IClaimsPrincipalProvider claimsPrincipalProvider, IPatientRepository patientRepository, IStaffUserRepository staffUserRepository, IRoleRepository roleRepository, IAuthorizationRepository authorizationRepository)
        {
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.roleRepository = roleRepository ?? throw new ArgumentNullException(nameof(roleRepository));
            this.authorizationRepository = authorizationRepository ?? throw new ArgumentNullException(nameof(authorizationRepository));
        }

        /// <summary>
        /// Only the two role-priority encounter types count as non-patient. Every other value
        /// returns true, including any value that has no case in GetPatient, and such a type then
        /// throws ArgumentOutOfRangeException there.
        /// </summary>
        private static bool IsPatientResource(ResourceType type)
        {
            if (type == ResourceType.RolePriorityEncounterNotesTab || type == ResourceType.RolePriorityEncounterVideoCalling)
                return false;

            return true;
        }

        /// <summary>
        /// A Patient id goes straight to the patient repository, while each other listed type is
        /// resolved through the authorization repository from the resource's own id. What comes
        /// back for an id that does not exist is up to the repository.
        /// </summary>
        private Patient GetPatient(ResourceType type, Guid resourceId)
        {
            switch (type)
            {
                case ResourceType.Patient:
                    return patientRepository.Get(resourceId, false);

                case ResourceType.Wound:
                    return authorizationRepository.GetPatientByWound(resourceId);

                case ResourceType.WoundState:
                    return authorizationRepository.GetPatientByWoundState(resourceId);

                case ResourceType.Assessment:
                    return authorizationRepository.GetPatientByAssessment(resourceId);

                case ResourceType.Encounter:
                    return authorizationRepository.GetPatientByEncounter(resourceId);

                case ResourceType.Order:
                    return authorizationRepository.GetPatientByOrder(resourceId);

                case ResourceType.Image:
                    return authorizationRepository.GetPatientByImage(resourceId);

                case ResourceType.ImageSet:
                    return authorizationRepository.GetPatientByImageSet(resourceId);

                case ResourceType.Mobile2DImageData:
                    return authorizationRepository.GetPatientByMobile2DImageData(resourceId);

                case ResourceType.ProgressNote:
                    return authorizationRepository.GetPatientByProgressNote(resourceId);

                case ResourceType.Message:
                    return authorizationRepository.GetPatientByMessage(resourceId);

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Access requires an existing StaffUserPatient link whose AccessStatus is Granted; no
        /// link, or a link in any other status, denies access. The patient must not be null,
        /// because its Id is read before the lookup.
        /// </summary>
        private bool EvaluateHomeUserAccess(Patient patient, Guid staffUserId)
        {
            StaffUserPatient item = staffUserRepository.GetStaffUserPatient(staffUserId, patient.Id);

            if (item == null) { return false; }

            return item.AccessStatus == StaffUserPatientAccessStatus.Granted;
        }
    }
}
