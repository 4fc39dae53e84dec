namespace Silhouette.Processing.BoundaryDetection.Logging
{
    /// <summary>
    /// The logger the boundary detection classes write to.
    /// </summary>
    public interface ILog
    {
        void Info(string message);

        void Warn(string message);

        void DebugFormat(string format, params object[] args);

        void InfoFormat(string format, params object[] args);
    }
}
