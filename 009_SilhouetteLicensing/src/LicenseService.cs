using System;
using System.IO;
using System.Linq;
using System.Net;
using Silhouette.Common;
using Silhouette.Common.Threading;
using Silhouette.Licensing.DataTypes;
using Silhouette.License;

namespace Silhouette.Licensing
{
	/// <summary>
	/// The pending result, async handle and cancel flag live in fields, so each instance may run
	/// only one request at a time.
	/// </summary>
	public class LicenseService : ILicenseProviderService
	{
		private readonly LicenseProtocol licenseProtocol;
		private readonly CancelFlag cancelFlag;
		private LicenseResponseMessage serviceResult;
		private IAsyncResult iAsyncResult;

		public LicenseService(string serviceUrl, string proxyUrl)
		{
			licenseProtocol = new LicenseProtocol(serviceUrl, proxyUrl);
			cancelFlag = new CancelFlag();
		}

		public string ErrorMessage { get; protected set; }

		public LicenseRequestResult FetchUpdatedLicense(ILicenseProviderServiceHost host, LicenseRequestData licenseData)
		{
			try
			{
				host.ProgressMonitor.TaskStarted(Resources.Relicensing);
				host.ProgressMonitor.TaskUpdate(Resources.Relicensing, Resources.LicenseUpdateConnecting);

				// Read before the request so the installed licence can be compared with the
				// downloaded one later.
				var license = host.GetCurrentLicense();

                //generate the xml request
                var xmlRequest = GenerateLicenseRequest(host, licenseData);

                //perform the request
                bool userCancel;
				var serverResponse = RequestNewLicense(host, xmlRequest, out userCancel);

				// A null response covers cancellation, transport failure and a reply that could
				// not be deserialised.
				if (serverResponse == null || serverResponse.ErrorCode != 0)
				{
					if (serverResponse != null)
					{
						// Error codes without a case here, such as DeviceNotFound or
						// InvalidProductType, fall to RequestError.
						switch ((LicenseRequestErrorCode) serverResponse.ErrorCode)
						{
							case LicenseRequestErrorCode.ClientNotFound:
								ErrorMessage = serverResponse.ErrorMessage;
								return LicenseRequestResult.ClientNotFound;

							case LicenseRequestErrorCode.OutsideLicensePeriod:
								ErrorMessage = serverResponse.ErrorMessage;
								return LicenseRequestResult.OutsideLicensePeriod;

							case LicenseRequestErrorCode.ClientCodeUsedTooManyTimes:
								ErrorMessage = serverResponse.ErrorMessage;
								return LicenseRequestResult.ClientCodeUsedTooManyTimes;

							default:
								ErrorMessage = serverResponse.ErrorMessage;
								return LicenseRequestResult.RequestError;
						}
					}
					// Cancellation is only reported when no response arrived; a response that did
					// arrive takes precedence.
					if (userCancel)
					{
						ErrorMessage = string.Empty;
						return LicenseRequestResult.UserCancel;
					}
					ErrorMessage = Resources.LicensingCommunicationError;
					return LicenseRequestResult.RequestError;
				}
                // A default-constructed response has an empty LicenseUrl, so a reply without that
                // element also lands here.
                if (string.IsNullOrEmpty(serverResponse.LicenseUrl))
				{
					// If the licence url is empty then current the license is up to date
					return LicenseRequestResult.ExistingLicenseIsLatest;
				}

				host.ProgressMonitor.TaskUpdate(Resources.Relicensing, Resources.LicenseUpdateDownloading);

				string filePath;
				try
				{
					// Only a WebException becomes DownloadError; file errors while writing the
					// temp copy propagate after the finally block runs.
					filePath = DownloadLicense(serverResponse.LicenseUrl, serverResponse.LicenseFileName);
				}
				catch (WebException)
				{
					return LicenseRequestResult.DownloadError;
				}
			
				host.ProgressMonitor.TaskUpdate(Resources.Relicensing, Resources.LicenseUpdateUpdating);

                var newLicense = host.LoadLicense(filePath);

                // If the existing license is valid and the new license is not newer than it,
                // keep the existing license.
                if (license.Validity == LicenseState.Valid && !LicenseIsNewerThanExisting(license, newLicense))
                {
                    return LicenseRequestResult.ExistingLicenseIsLatest;
                }

                // if the new license is invalid, report accordingly
                switch (newLicense.Validity)
                {
                    // A Valid licence goes on to install the new file.
                    case LicenseState.Expired: return LicenseRequestResult.OutsideLicensePeriod;
                    case LicenseState.NotForThisDevice:
                    case LicenseState.TamperedWith:
                        return LicenseRequestResult.DownloadError;
                }

                // Backup the existing license and copy the new license file into the application data folder
                host.UpdateLicense(filePath);
                
				// TaskStopped in the finally block still runs on every early return and exception.
				host.ProgressMonitor.TaskUpdate(Resources.LicenseUpdateCompleted);
			}
			finally
			{
				host.ProgressMonitor.TaskStopped();
			}

			// Reached only after UpdateLicense has returned.
			return LicenseRequestResult.LicenseFileUpdated;
		}

        public LicenseRequestFile GenerateLicenseRequestFile(ILicenseProviderServiceHost host, LicenseRequestData licenseData)
        {
            var requestXml = GenerateLicenseRequest(host, licenseData);

            return LicenseRequestFile.CreateFromLicenseRequestXml(requestXml);
        }

        public string GenerateLicenseRequest(ILicenseProviderServiceHost host, LicenseRequestData licenseData)
        {
            var existingLicense = host.GetCurrentLicense();

            DateTime? existingDate = null;
            // A trial or invalid licence sends no existing date, which is written as an empty dt
            // element.
            if (!existingLicense.IsTrial && existingLicense.Validity == LicenseState.Valid)
            {
                existingDate = existingLicense.Created;
            }

            // RequestDateUtc rejects a DateTime that is not UTC, which DateTime.UtcNow satisfies.
            var requestMessage = new LicenseMessage
            {
                ProductType = licenseData.ProductType?.Value,
                DeviceId = licenseData.DeviceId,
                DeviceLabel = licenseData.DeviceLabel,
                ClientCode = licenseData.ClientCode,
                ExistingDate = existingDate,
                RequestDateUtc = DateTime.UtcNow,
                SoftwareVersion = licenseData.VersionNumber,
                Serial = licenseData.UdiSeriaNumber,
                UsageMetrics = licenseData.UsageMetrics?.ToList()
            };

            return requestMessage.Serialise();
        }

		private LicenseResponseMessage RequestNewLicense(ILicenseProviderServiceHost host, string xmlRequest, out bool userCancel)
		{
			// Get file or check status of any current download.
			userCancel = false;
			// Both resets must happen before the call starts: if ProcessFinished were cleared
			// afterwards, a fast callback's true could be overwritten and the wait would never
			// end.
			serviceResult = null;
			cancelFlag.ProcessFinished = false;
			iAsyncResult = licenseProtocol.BeginGenerateLicense(
				xmlRequest, ServiceCallback, this);

			// Check for the process being completed and watch for cancellation
			if (!host.ProgressMonitor.WaitForAsyncProcessToComplete(cancelFlag))
			{
				// Only an unfinished call is aborted; a completed one has already set its result.
				if (iAsyncResult != null && !iAsyncResult.IsCompleted)
				{
					// abort
					licenseProtocol.Abort();
				}
            
				// Set whenever the wait reports false, even if a result arrived; the caller checks
				// the response first.
				userCancel = true;
			}
            return serviceResult;
		}

		/// <summary>
		/// Any failure leaves serviceResult null, which the caller reports as a communication
		/// error. ProcessFinished is set in finally so the wait ends either way.
		/// </summary>
		private void ServiceCallback(IAsyncResult ar)
		{
			try
			{
				var resultString = licenseProtocol.EndProcess(iAsyncResult);
                serviceResult = LicenseResponseMessage.Deserialise(resultString);
			}
			catch (Exception)
			{
				// suppress the exception as it is handled a level up and only used to detect the return of the web service call
			}
			finally
			{
				cancelFlag.ProcessFinished = true;
			}
		}
        
        // The method returns the path to the temp file.
		private string DownloadLicense(string licenseFolder, string licenseFileName)
		{
			string licenseText;
			var url = new Uri(licenseProtocol.Url);
			// Resolved relative to the service URL, so base path /svc/License.asmx with folder lic
			// and file a.lic gives /svc/lic/a.lic.
			var licenseUrl = new Uri(url, licenseFolder + "/" + licenseFileName);
			var request = (HttpWebRequest)WebRequest.Create(licenseUrl.ToString());
			request.UseDefaultCredentials = true;
			using (var response = (HttpWebResponse)request.GetResponse())
			{
				using (var stream = response.GetResponseStream())
				{
					using (var streamReader = new StreamReader(stream))
					{
						// The body is decoded as text and later written back with StreamWriter's
						// default UTF-8 encoding, not copied as raw bytes.
						licenseText = streamReader.ReadToEnd();
					}
				}
			}

			// The caller receives this temp path and passes it to LoadLicense and UpdateLicense.
			var filePath = FileUtil.GetTempFileName();

			using (var fs = File.Open(filePath, FileMode.Create))
			{
				using (var writer = new StreamWriter(fs))
				{
					writer.Write(licenseText);
				}
			}

			return filePath;
		}

        /// <summary>
        /// This method checks whether the new license is newer than the current license.
        /// </summary>
        /// <remarks>
        /// NOTE: This is NOT a comprehensive validation - it simply checks the dates of the 
        /// licenses to determine whether the new license is newer.
        /// </remarks>
        /// <param name="currentLicense">Current license</param>
        /// <param name="newLicense">New license</param>
        /// <returns>True if the new license is newer or false otherwise</returns>
        private static bool LicenseIsNewerThanExisting(SilhouetteLicense currentLicense, SilhouetteLicense newLicense)
        {
            // If the current license is not assigned or is a trial license
            if (currentLicense == null || currentLicense.IsTrial)
            {
                // A missing or trial licence is always replaced.
                return true;
            }

            // Equal creation times count as not newer, so downloading the same licence again keeps
            // the installed one.
            return newLicense.Created > currentLicense.Created;
        }
	}
}
