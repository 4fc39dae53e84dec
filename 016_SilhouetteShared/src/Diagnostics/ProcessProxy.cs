/*
 * Starts processes by passing the file name straight to Process.Start.
 */
namespace Silhouette.Shared.Diagnostics
{
    using System.Diagnostics;

    public sealed class ProcessProxy : IProcessProxy
    {
        public Process Start(string filename)
        {
            return Process.Start(filename);
        }
    }
}
