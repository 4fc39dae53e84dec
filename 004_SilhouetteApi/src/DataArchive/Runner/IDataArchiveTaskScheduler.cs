/*
 * Starts background work for a data archive, returning a string.
 */
using System;

namespace Silhouette.Api.DataArchive.Runner
{
    public interface IDataArchiveTaskScheduler
    {
        string Start(Guid dataArchiveId);
    }
}
