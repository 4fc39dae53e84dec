/*
 * License update outcomes. Zero is ClientCodeUsedTooManyTimes, so an unset value reads as that
 * outcome, not as LicenseFileUpdated.
 */
namespace Silhouette.DataAccess
{
    public enum LicenseUpdateStatus
    {
        ClientCodeUsedTooManyTimes = 0,
        ClientNotFound = 1,
        ExistingLicenseIsLatest = 2,
        LicenseFileUpdated = 3,
        OutsideLicensePeriod = 4,
        LicenseFileNotForThisDevice = 5,
        LicenseFileTamperedWith = 6,
        GenericError = 7
    }
}
