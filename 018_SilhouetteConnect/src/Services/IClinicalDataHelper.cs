namespace Silhouette.Connect.Services
{
    /// <summary>
    /// Archives, deletes and cleans up the clinical data and resets the system settings.
    /// </summary>
    public interface IClinicalDataHelper
    {
        bool ResetSystemSettingsToDefault(bool deleteLicense, bool resetMachineSettings = false);

        DeleteClinicalDataResult DeleteClinicalData();

        ArchiveClinicalDataResult ArchiveClinicalData();

        void CleanUpExportedClinicalData();

        void CleanUpOldInstanceData();
    }
}
