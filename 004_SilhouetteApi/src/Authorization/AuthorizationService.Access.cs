using System;
using System.Security.Claims;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Authorization
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    public partial class AuthorizationService
    {
        /// <summary>
        /// The rights of the current principal; a system client holds every right.
        /// </summary>
        public bool HasRights<T>(T requiredRights) where T : Enum
        {
            // The authorization attributes hold their rights as Enum; the claim is named after the
            // value's own rights enum, so the check runs on that type.
            if (typeof(T) == typeof(Enum))
            {
                return (bool)typeof(ClaimsPrincipalExtensions)
                    .GetMethod(nameof(ClaimsPrincipalExtensions.HasRights))
                    .MakeGenericMethod(requiredRights.GetType())
                    .Invoke(null, new object[] { claimsPrincipalProvider.CurrentClaimsPrincipal, requiredRights });
            }

            return claimsPrincipalProvider.CurrentClaimsPrincipal.HasRights(requiredRights);
        }

        /// <summary>
        /// A system client may access every resource. A home user may access the patients linked
        /// to them with accepted access, a clinical user the patients of the units they have
        /// clinical access to. A patient resource that cannot be found is refused.
        /// </summary>
        public bool HasAccessToResource(ResourceType type, Guid resourceId)
        {
            ClaimsPrincipal principal = claimsPrincipalProvider.CurrentClaimsPrincipal;

            if (principal.IsSystemClient())
            {
                return true;
            }

            Guid? staffUserId = principal.GetStaffUserId();
            if (!staffUserId.HasValue)
            {
                return false;
            }

            if (!IsPatientResource(type))
            {
                return principal.IsClinicalUser();
            }

            Patient patient = GetPatient(type, resourceId);
            if (patient == null)
            {
                return false;
            }

            if (principal.IsHomeUser())
            {
                return EvaluateHomeUserAccess(patient, staffUserId.Value);
            }

            return staffUserRepository.HasClinicalAccessToUnit(staffUserId.Value, patient.UnitId);
        }
    }
}
