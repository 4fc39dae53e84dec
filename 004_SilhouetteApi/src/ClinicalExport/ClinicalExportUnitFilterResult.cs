/*
 * Describes the outcome of unit filtering: All() means no restriction and comes with an empty
 * UnitIds list, while Limited() carries specific ids. Because both can hold an empty list,
 * AllUnits has to be checked to tell them apart. UnitIds is never null.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportUnitFilterResult
    {
        public bool AllUnits { get; }

        public IReadOnlyList<Guid> UnitIds { get; }

        public static ClinicalExportUnitFilterResult All()
        {
            return new ClinicalExportUnitFilterResult(true, new Guid[0]);
        }

        public static ClinicalExportUnitFilterResult Limited(IReadOnlyList<Guid> unitIds)
        {
            return new ClinicalExportUnitFilterResult(false, unitIds ?? new Guid[0]);
        }

        private ClinicalExportUnitFilterResult(bool allUnits, IReadOnlyList<Guid> unitIds)
        {
            this.AllUnits = allUnits;
            this.UnitIds = unitIds ?? throw new ArgumentNullException(nameof(unitIds));
        }
    }
}
