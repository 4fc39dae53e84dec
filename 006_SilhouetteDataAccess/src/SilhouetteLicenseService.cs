/*
 * Fronts the license provider for the data layer. It requests updated licenses from the remote
 * license service, builds offline license request files, installs manually uploaded license files,
 * answers feature checks and describes the current license. Both remote paths create a fresh
 * LicenseService and send it request data built from configuration, device identity, the UDI
 * serial number and usage metrics. Licensing outcomes are translated into LicenseUpdateStatus
 * values, with GenericError as the fallback. CurrentLicense turns the provider's license into a
 * LicenseDto, adding a feature list parsed from raw feature strings and a user-facing state
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Audit;
using Silhouette.Licensing;
using Silhouette.Licensing.DataTypes;
using Silhouette.License;
using Silhouette.Shared;
using Silhouette.Shared.UDI;
using Silhouette.Shared.Util;
using log4net;
using NodaTime;

namespace Silhouette.DataAccess
{
  public class SilhouetteLicenseService : ILicenseService
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(SilhouetteLicenseService));

    private readonly ILicenseServiceConfiguration licenseServiceConfiguration;
    private readonly ILicenseProviderServiceHost licenserProvider;
    private readonly IUDISerialNumberRepository serialNumberRepository;
    private readonly IUsageMetricService usageMetricService;

    public SilhouetteLicenseService(ILicenseServiceConfiguration licenseServiceConfiguration, ILicenseProviderServiceHost licenserProvider, IUDISerialNumberRepository serialNumberRepository, IUsageMetricService usageMetricService)
    {
      this.licenseServiceConfiguration = licenseServiceConfiguration ?? throw new ArgumentNullException("licenseServiceConfiguration");
      this.licenserProvider = licenserProvider ?? throw new ArgumentNullException("licenserProvider");
      this.serialNumberRepository = serialNumberRepository ?? throw new ArgumentNullException("serialNumberRepository");
      this.usageMetricService = usageMetricService ?? throw new ArgumentNullException("usageMetricService");
    }

    public LicenseUpdateResult PerformAutomaticLicenseUpdate(string clientCode)
    {
      Log.InfoFormat("Performing automatic license update request with client code '{0}'", clientCode);

      var logic = CreateLicenseService();
      // GenericError stays when the fetch returns none of the five mapped results; exceptions from
      // the fetch are not caught here and reach the caller.
      var status = new LicenseUpdateResult { Status = LicenseUpdateStatus.GenericError };
      var request = CreateLicenseRequestData(clientCode);

      var result = logic.FetchUpdatedLicense(licenserProvider, request);

      switch (result)
      {
        case LicenseRequestResult.ClientCodeUsedTooManyTimes:
          status = new LicenseUpdateResult { Status = LicenseUpdateStatus.ClientCodeUsedTooManyTimes };
          break;

        case LicenseRequestResult.ClientNotFound:
          status = new LicenseUpdateResult { Status = LicenseUpdateStatus.ClientNotFound };
          break;

        case LicenseRequestResult.ExistingLicenseIsLatest:
          status = new LicenseUpdateResult { Status = LicenseUpdateStatus.ExistingLicenseIsLatest };
          break;

        case LicenseRequestResult.LicenseFileUpdated:
          status = new LicenseUpdateResult { Status = LicenseUpdateStatus.LicenseFileUpdated };
          break;

        case LicenseRequestResult.OutsideLicensePeriod:
          status = new LicenseUpdateResult { Status = LicenseUpdateStatus.OutsideLicensePeriod };
          break;
      }

      Log.InfoFormat("Automatic license update request result: {0}", status.Status);
      return status;
    }

    public OperationResult<LicenseRequestFile> GenerateLicenseRequest(string clientCode)
    {
      var license = licenserProvider.GetCurrentLicense();
      // Trial licenses take the client code from the caller and fail with ArgumentNull when it is
      // null or empty; any other license replaces the argument with its own stored client code.
      if (license.IsTrial)
      {
        if (String.IsNullOrEmpty(clientCode))
        {
          return OperationResult<LicenseRequestFile>.Error(OperationStatus.ArgumentNull, "ClientCode is required for new licenses");
        }
      }
      else
      {
        clientCode = license.ClientCode;
      }

      var logic = CreateLicenseService();
      var request = CreateLicenseRequestData(clientCode);

      var result = logic.GenerateLicenseRequestFile(licenserProvider, request);
      // Reports Ok whenever generation returns; failures inside GenerateLicenseRequestFile surface
      // as exceptions, not as an error result.
      return OperationResult<LicenseRequestFile>.Ok(result);
    }

    public LicenseUpdateResult PerformManualLicenseUpdate(byte[] newLicense)
    {
      Log.Info("Performing manual license update request");
      var status = new LicenseUpdateResult { Status = LicenseUpdateStatus.GenericError };

      try
      {
        // The provider loads licenses from a path, so the uploaded bytes are written to a
        // temporary file first, and that same file is the one installed when it proves valid.
        var tempLic = FileUtil.GetTempFileName();
        File.WriteAllBytes(tempLic, newLicense);

        var license = licenserProvider.LoadLicense(tempLic);
        // Only a Valid license is installed; Expired maps to OutsideLicensePeriod, and any state
        // not listed leaves GenericError.
        switch (license.Validity)
        {
          case LicenseState.Expired:
            status = new LicenseUpdateResult { Status = LicenseUpdateStatus.OutsideLicensePeriod };
            break;

          case LicenseState.NotForThisDevice:
            status = new LicenseUpdateResult { Status = LicenseUpdateStatus.LicenseFileNotForThisDevice };
            break;

          case LicenseState.TamperedWith:
            status = new LicenseUpdateResult { Status = LicenseUpdateStatus.LicenseFileTamperedWith };
            break;

          case LicenseState.Valid:
            licenserProvider.UpdateLicense(tempLic);
            status = new LicenseUpdateResult { Status = LicenseUpdateStatus.LicenseFileUpdated };
            break;
        }
      }
      catch (Exception ex)
      {
        // Any failure while writing, loading or installing is logged and reported as GenericError
        // instead of being thrown.
        Log.Error("Failed to process manual license update", ex);
        status = new LicenseUpdateResult { Status = LicenseUpdateStatus.GenericError };
      }
        
      Log.InfoFormat("Manual license update request result: {0}", status.Status);
      return status;
    }

    public bool HasLicensedFeature(LicensedFeature feature)
    {
      var license = licenserProvider.GetCurrentLicense();

      // Maps each enum value to the name of a boolean feature in the current license; an unmapped
      // value throws ArgumentOutOfRangeException.
      switch (feature)
      {
        case LicensedFeature.AssessmentEmailActions:
          return license.GetBooleanFeature("Assessment Email Actions");

        case LicensedFeature.ClinicalDataExport:
          return license.GetBooleanFeature("Clinical Data Export");

        case LicensedFeature.Integration:
          return license.GetBooleanFeature("Integration");

        case LicensedFeature.HomeUser:
          return license.GetBooleanFeature("Home User Access");

        case LicensedFeature.Imaging3D:
          return license.GetBooleanFeature("3D Imaging Feature");

        case LicensedFeature.Imaging2D:
          return license.GetBooleanFeature("2D Imaging Feature");

        case LicensedFeature.DashboardFeature:
          return license.GetBooleanFeature("Dashboard Feature");

        case LicensedFeature.SourceListFeature: 
          return license.GetBooleanFeature("Source List Feature");

        case LicensedFeature.PatientBarcodeFeature:
          return license.GetBooleanFeature("Patient Barcode Feature");

        default:
          throw new ArgumentOutOfRangeException("feature", feature, "Unknown license feature");
      }
    }

    private LicenseService CreateLicenseService()
    {
      // A new client is built on every call, pointing at the configured service URL.
      var logic = new LicenseService(licenseServiceConfiguration.ServiceUrl, null);
      return logic;
    }

    private LicenseRequestData CreateLicenseRequestData(string clientCode)
    {
      // Reads the serial number and usage metrics afresh on each call, alongside the client code,
      // device label and id, product type and a fixed version string.
      var request = new LicenseRequestData
      {
        ClientCode = clientCode,
        DeviceLabel = licenseServiceConfiguration.DeviceLabel,
        DeviceId = LicenseHelper.DeviceId,
        ProductType = licenseServiceConfiguration.ProductType,
        UdiSeriaNumber = serialNumberRepository.GetSerialNumber(),
        UsageMetrics = usageMetricService.Get(),
        VersionNumber = "4.20.28.0"
      };

      return request;
    }

    private LicenseFeatureDto[] GenerateLicenseFeatureDetails(List<string> features)
    {
      var result = new List<LicenseFeatureDto>();

      foreach (var raw in features)
      {
        //
        // Separate the name of the feature from the value (if there is actually a value).
        //
        string key;
        string value;

        // Splits at the first colon only: "A:5" gives name "A" and value "5", "A:5:6" gives value
        // "5:6", and a bare "A" gets value "true".
        var index = raw.IndexOf(':');
        if (index == -1)
        {
          key = raw;
          value = "true";
        }
        else
        {
          key = raw.Substring(0, index);
          value = raw.Substring(index + 1);
        }

        // The description is looked up from the whole raw string, with dates formatted for the
        // organisation; features with a null or empty description are left out of the result.
        var description = FeatureConstants.GetDescription(raw, x => x.ToOrganisationDateString());

        if (!String.IsNullOrEmpty(description))
        {
          result.Add(new LicenseFeatureDto { Name = key, Value = value, Description = description });
        }
      }

      return result.ToArray();
    }

    private string GenerateLicenseStateMessage(SilhouetteLicense license)
    {
      // Current UTC time as a DateTime, so it can be subtracted from the license's DateTime
      // fields.
      var now = SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc();

      switch (license.Validity)
      {
        case LicenseState.Expired:
          // Whole days since expiry, truncated: expiring 1.7 days ago gives 1 and the singular
          // "day", while 0.5 days ago gives 0 "days".
          var days = (int) (now - license.Expires.Value).TotalDays;
          return String.Format(
            "Your {0} license expired {1} {2} ago ({3}).",
            license.ProductName,
            days,
            days == 1 ? "day" : "days",
            license.Expires.Value.ToOrganisationDateString());

        case LicenseState.NotForThisDevice:
          return "Your " + license.ProductName + " license file is not intended for this device.";

        case LicenseState.TamperedWith:
          return "Your " + license.ProductName + " license file has been tampered with.";

        case LicenseState.Valid:
          // Whole days left, truncated and never negative; with no expiry date
          // GetValueOrDefault(now) makes the span zero, so this is 0.
          var actualDays = Math.Max((int) (license.Expires.GetValueOrDefault(now) - now).TotalDays, 0);

          if (license.IsTrial)
          {
            // Full trial length from creation to expiry; a license created 30 days before it
            // expires reports a 30 day trial.
            var days2 = (int) (license.Expires.Value - license.Created).TotalDays;
            return String.Format("{0} is not licensed. You have {1} days of the {2} day trial period remaining.", license.ProductName, actualDays, days2);
          }

          // Non-trial licenses warn only when an expiry exists and 30 or fewer whole days remain:
          // 30.9 days left truncates to 30 and warns, while 31.2 gives 31 and no message.
          if (license.Expires.HasValue && actualDays <= 30)
          {
            //
            // Under 30 days, show an alert message to advise the user.
            //
            var s = actualDays == 1 ? String.Empty : "s";
            return String.Format("Your {0} license will expire in {1} day{2}.", license.ProductName, actualDays, s);
          }

          // A valid license needing no warning falls through to return null, meaning there is no
          // message to show.
          break;

        default:
          // Any state other than the four handled above throws.
          throw new NotImplementedException();
      }

      return null;
    }

    #region ILicenseService Members

    public LicenseDto CurrentLicense
    {
      get
      {
        // The provider is asked for the license on every read, so the result reflects any license
        // installed since the last read.
        var license = licenserProvider.GetCurrentLicense();

        var result = new LicenseDto
        {
          ClientCode = license.ClientCode,
          Customer = license.Customer,
          Created = license.Created.ToInstantFromUtc(),
          Expires = license.Expires?.ToInstantFromUtc()
        };

        result.Features = GenerateLicenseFeatureDetails(license.GetRawFeatures());
        result.IsTrial = license.IsTrial;
        result.Message = GenerateLicenseStateMessage(license);
        result.State = license.Validity;
        // Hardware identifiers come from LicenseHelper, not from the license object.
        result.HddSerial = LicenseHelper.GetHardDriveSerialNumber();
        result.MacAddress = LicenseHelper.GetMacAddress();
        result.ProcessorId = LicenseHelper.GetProcessorId();

        return result;
      }
    }

    #endregion
  }
}
