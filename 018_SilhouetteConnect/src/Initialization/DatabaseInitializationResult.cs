namespace Silhouette.Connect.Initialization
{
    /// <summary>
    /// The outcome of <see cref="IDatabaseInitialization.Run"/>.
    /// </summary>
    public enum DatabaseInitializationResult
    {
        Success,
        SyncDatabaseRestored,
        PreconditionNeedsSatisfying,
        PreconditionFailedUnknown,
        PreconditionFailedUnitTimezoneMapping,
        PreconditionFailedPatientIdentitfierMapping,
        UpgradeFailed,
        MobileDataFound,
        TissueTypeDataFound,
        SqlInstanceUnavailable,
        DatabaseUnusable,
        ErrorMovingToLocalDb,
    }
}
