/*
 * Progress and error log for a data archive run, created for an output path and disposable.
 */
using System;

namespace Silhouette.Api.DataArchive
{
    public interface IDataArchiveTaskLogger : IDisposable
    {
        void Create(string outputPath, string dataArchiveName);
        void LogProgress(string message);
        void LogError(string error);
    }
}
