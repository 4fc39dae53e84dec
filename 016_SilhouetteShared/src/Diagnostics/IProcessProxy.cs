/*
 * Abstracts starting a process from a file name, so callers can substitute the launcher.
 */
namespace Silhouette.Shared.Diagnostics
{
    using System.Diagnostics;

    public interface IProcessProxy
    {
        Process Start(string filename);
    }
}
