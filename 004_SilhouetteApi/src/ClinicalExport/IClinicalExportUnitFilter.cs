/*
 * Filters a staff user's requested unit ids, returning a ClinicalExportUnitFilterResult.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.ClinicalExport
{
    public interface IClinicalExportUnitFilter
    {
        ClinicalExportUnitFilterResult FilterUnits(Guid staffUserId, IReadOnlyList<Guid> unitIds);
    }
}
