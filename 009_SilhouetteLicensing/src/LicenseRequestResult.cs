namespace Silhouette.Licensing
{
	/// <summary>
	/// The result of a <see cref="ILicenseProviderService.FetchUpdatedLicense"/> call.
	/// </summary>
	public enum LicenseRequestResult
	{
		/// <summary>
		/// The service could not find a matching account for the supplied client code
		/// </summary>
		ClientNotFound,

		/// <summary>
		/// Attempt to fetch a new license occurred outside the license period
		/// </summary>
		OutsideLicensePeriod,

		/// <summary>
		/// The client code was used too many times
		/// </summary>
		ClientCodeUsedTooManyTimes,

		/// <summary>
		/// A general, unrecognised error occurred when fetching the new license
		/// </summary>
		RequestError,

		/// <summary>
		/// An error occurred when downloading the license
		/// </summary>
		DownloadError,

		/// <summary>
		/// User cancelled an update check/downloading
		/// </summary>
		UserCancel,

		/// <summary>
		/// Successfully downloaded new license and stored it in the application folder
		/// </summary>
		LicenseFileUpdated,

		/// <summary>
		/// There is no new license to be updated
		/// </summary>
		ExistingLicenseIsLatest,
	};
}
