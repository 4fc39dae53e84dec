using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// CreateAssessmentIdTable must be called first on the same connection; the other methods read
    /// that temporary table and key their results by assessment id.
    /// </summary>
    public interface IAssessmentBulkLoadRepository
    {
        /// <summary>
        /// Create a temporary table containing a given set of assessment ids.
        /// This will be consumed when each of the other methods is run.
        /// </summary>
        /// <param name="assessmentIds">
        /// The set of ids to insert into the temporary table.
        /// </param>
        void CreateAssessmentIdTable(IEnumerable<Guid> assessmentIds);

        Dictionary<Guid, AssessmentSignature> GetAssessmentSignatures();

        /// <summary>
        /// Lookups can hold several items per assessment, while the dictionaries hold at most one.
        /// </summary>
        ILookup<Guid, Order> GetOrders();

        ILookup<Guid, WoundAttribute> GetWoundAttributes();

        Dictionary<Guid, WoundState> GetWoundStates();

        ILookup<Guid, WoundStateAttribute> GetWoundStateAttributes();
    }
}
