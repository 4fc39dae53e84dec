namespace Silhouette.Api.Sync
{
    /// <summary>
    /// Receives patient view logs collected on mobile devices and returns nothing to the caller.
    /// </summary>
    public interface IApiSynchronisationService
    {
        /// <summary>
        /// Syncs logs of the patients views on mobile device.
        /// </summary>
        /// <param name="logs">List of <see cref="PatientViewLogDto"/> logs</param>
        void SyncPatientViewLogs(PatientViewLogsDto logs);
    }
}
