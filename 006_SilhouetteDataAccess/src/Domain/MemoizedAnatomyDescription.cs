/*
 * Caches anatomy display texts by id for the lifetime of one instance, loading each through
 * Anatomy.GetAnatomy on its first request. An id with no anatomy returns an empty string and is
 * not cached, so it is looked up again on every request.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess.Domain
{
    public class MemoizedAnatomyDescription : IMemoizedAnatomyDescription
    {
        private readonly Dictionary<Guid, string> descriptions = new Dictionary<Guid, string>();

        public string GetDescription(Guid anatomyId)
        {
            if (!descriptions.TryGetValue(anatomyId, out var description))
            {
                var anatomy = Anatomy.GetAnatomy(anatomyId, false);
                if (anatomy != null)
                {
                    description = anatomy.displayText;
                    descriptions[anatomyId] = description;
                }
                else
                {
                    return string.Empty;
                }
            }
            return description;
        }
    }
}
