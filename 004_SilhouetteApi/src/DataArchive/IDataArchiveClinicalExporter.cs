/*
 * Exports assessment-type clinical data for a data archive, limited to the given unit ids and
 * assessment type versions. It runs asynchronously and can be cancelled, and it returns a
 * read-only collection of strings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.DataArchive
{
    public interface IDataArchiveClinicalExporter
    {
        Task<IReadOnlyCollection<string>> ExportAssessmentTypes(DataAccess.Domain.DataArchive dataArchive, List<Guid> unitIds,
            IReadOnlyList<AssessmentTypeVersion> assessmentTypeVersions, CancellationToken cancellationToken);
    }
}
