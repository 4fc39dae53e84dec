/*
 * Narrows the units that a staff user's clinical export may cover to the units that user can see
 * clinically. When no units are requested, a user with clinical access to all units gets an
 * unrestricted result and anyone else gets every unit visible to them. When units are requested,
 * they are intersected with the visible set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportUnitFilter : IClinicalExportUnitFilter
    {
        private readonly IStaffUserRepository staffUserRepository;
        private readonly IUnitRepository unitRepository;

        public ClinicalExportUnitFilter(IStaffUserRepository staffUserRepository, IUnitRepository unitRepository)
        {
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
        }

        public ClinicalExportUnitFilterResult FilterUnits(Guid staffUserId, IReadOnlyList<Guid> unitIds)
        {
            var user = staffUserRepository.Get(staffUserId, false);

            // An unknown staff user raises an exception rather than producing an empty result.
            if (user == null)
                throw new InvalidOperationException($"Cannot filter by staffUser that does not exist: '{staffUserId}'");

            bool noUnitsProvided = unitIds == null || unitIds.Count == 0;

            if (noUnitsProvided)
            {
                // clinical users which are allowed access to all units get a no filter
                if (staffUserRepository.HasClinicalAccessToAllUnits(staffUserId))
                    return ClinicalExportUnitFilterResult.All();

                // return the required units for clinical access
                var info = SilhouetteUserInfo.CreateForClinicalUser(staffUserId);
                var units = this.unitRepository.GetClinicallyVisibleToUser(info);

                return ClinicalExportUnitFilterResult.Limited(units.Select(x => x.Id).ToArray());
            }

            {
                var info = SilhouetteUserInfo.CreateForClinicalUser(staffUserId);
                var units = this.unitRepository.GetClinicallyVisibleToUser(info);
                var accessibleUnitIds = new HashSet<Guid>(units.Select(x => x.Id));

                // Example: requesting A and B when B and C are visible leaves B. Request order and
                // duplicates are kept, and if nothing matches the result is Limited with no units,
                // which is distinct from All. The all-units check is not applied on this path.
                unitIds = unitIds.Where(u => accessibleUnitIds.Contains(u)).ToArray();
            }

            return ClinicalExportUnitFilterResult.Limited(unitIds);
        }
    }
}
