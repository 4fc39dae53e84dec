/*
 * Declares saving and per-user lookup of a default unit filter, along with a cleanup of duplicate
 * entries.
 */
using System;
using Silhouette.DataAccess.Domain;
using NodaTime;
using NodaTime.Extensions;

namespace Silhouette.DataAccess.Repositories
{
    public interface IDefaultUnitFilterRepository
    {
        /// <summary>
        /// The date of birth is optional and is passed as null when omitted.
        /// </summary>
        void SaveDefaultUnitFilter(Guid userId, Guid[] unitIds, bool applyShortlistFilter, LocalDate? dob = null);
        
        DefaultUnitFilter GetByUserId(Guid userId);

        void RemoveDuplicates();
    }
}
