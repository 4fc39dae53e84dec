namespace Silhouette.Connect.Services
{
    /// <summary>
    /// The outcome of <see cref="IClinicalDataHelper.DeleteClinicalData"/>.
    /// </summary>
    public enum DeleteClinicalDataResult
    {
        Success,
        ErrorDeletingDatabase,
        ErrorDeletingClinicalData,
        ErrorDeletingClinicalDataArchive,
    }
}
