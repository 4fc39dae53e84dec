/*
 * Checks an admin configuration update and returns every problem found as field-keyed errors,
 * rather than stopping at the first one. CanUpdate visits each section only when it is present:
 * help URL, barcode expression, integration (also only when enabled), pattern hiding, login,
 * Mobile 3D and synchronization. It hands the Mobile 3D section to CanUpdateMobile3D, which can
 * also be called on its own. Both methods send URL checks through ValidateUrl. An empty list means
 * no rule was broken.
 */
using System;
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;
using System.Security.Cryptography;
using Silhouette.DataAccess;
using Silhouette.Security.Cryptography;

namespace Silhouette.Api.Admin.Configuration
{
    public class ConfigurationValidator : IConfigurationValidator
    {
        public IReadOnlyList<OperationError> CanUpdate(ConfigurationDto configuration)
        {
            var errors = new List<OperationError>();

            if (configuration == null)
            {
                errors.Add(new OperationError("configuration", "A configuration dto is required."));
                // A null dto returns at once with a single error, because every later check reads
                // from it.
                return errors;
            }

            // Help URL validation
            if (configuration.HelpUrl != null)
            {
                // A disabled help URL must have no text at all; IsNullOrEmpty means even
                // whitespace is rejected here, unlike the barcode checks below. An enabled one
                // must pass the absolute-URL checks.
                if (!configuration.HelpUrl.Enabled)
                {
                    if (!string.IsNullOrEmpty(configuration.HelpUrl.Url))
                    {
                        errors.Add(new OperationError("Url", "The Help URL should be blank."));
                    }
                }
                else
                {
                    errors.AddRange(ValidateUrl(configuration.HelpUrl.Url, UriKind.Absolute));
                }
            }

            // Patient Barcode Regular Expression validation
            if (configuration.BarcodeRegularExpression != null)
            {
                // When the barcode expression is disabled, both the expression and its replacement
                // must be blank, with whitespace-only counted as blank. When it is enabled, only
                // the expression is required and the replacement may stay blank.
                if (!configuration.BarcodeRegularExpression.Enabled
                    && !string.IsNullOrWhiteSpace(configuration.BarcodeRegularExpression.RegularExpression))
                {
                    errors.Add(new OperationError(
                        "RegularExpression",
                        "The Patient Barcode Regular Expression should be blank when disabled."));
                }

                if (!configuration.BarcodeRegularExpression.Enabled
                    && !string.IsNullOrWhiteSpace(configuration.BarcodeRegularExpression.RegularExpressionReplacement))
                {
                    errors.Add(new OperationError(
                        "RegularExpressionReplacement",
                        "The Patient Barcode Regular Expression Replacement should be blank when disabled."));
                }

                if (configuration.BarcodeRegularExpression.Enabled
                    && string.IsNullOrWhiteSpace(configuration.BarcodeRegularExpression.RegularExpression))
                {
                    errors.Add(new OperationError(
                        "RegularExpression",
                        "The Patient Barcode Regular Expression is required."));
                }
            }

            // Integration validation
            if (configuration.Integration != null && configuration.Integration.Enabled)
            {
                // Runs only for enabled integration; disabled integration settings are accepted
                // whatever they hold.
                errors.AddRange(ValidateUrl(configuration.Integration.HostUrl, UriKind.Absolute));
                // The port must be 1 to 65535 inclusive. Null, 0 and 70000 fail, while 8080
                // passes.
                if (configuration.Integration.HostPort is null or < 1 or > 65535)
                {
                    errors.Add(new OperationError(
                        "HostPort",
                        "The integration host port must be a valid number between 1 and 65535."));
                }

                if (configuration.Integration.AuthorizationType
                    == ConfigurationConstants.IntegrationAuthorizationType.Basic)
                {
                    if (string.IsNullOrWhiteSpace(configuration.Integration.AuthorizationBasicUsername))
                    {
                        errors.Add(new OperationError(
                            "AuthorizationBasicUsername",
                            "The integration authorization username is required."));
                    }

                    // A blank password is accepted when one has already been set, so other
                    // integration fields can be edited without re-entering it.
                    if (!configuration.Integration.AuthorizationBasicPasswordHasBeenSet &&
                        string.IsNullOrWhiteSpace(configuration.Integration.AuthorizationBasicPassword))
                    {
                        errors.Add(new OperationError(
                            "AuthorizationBasicPassword",
                            "An integration authorization password is required."));
                    }
                }
            }

            // PatternHiding validation
            if (configuration.PatternHiding != null
                && (configuration.PatternHiding.TimeoutMinutes < 1
                    || configuration.PatternHiding.TimeoutMinutes > 30))
            {
                // TimeoutMinutes must be 1 to 30 inclusive; for example, 0 or 31 yields an error
                // whose text embeds the provided value. The error key comes from nameof, so it
                // follows the property name.
                const string message = "The value indicated for display hiding timout is invalid. " +
                    "Valid range: 1 - 30 minutes. Provided value: {0}";
                var error = string.Format(message, configuration.PatternHiding.TimeoutMinutes);
                errors.Add(new OperationError(nameof(PatternHidingConfiguration.TimeoutMinutes), error));
            }

            // Login validation
            if (configuration.Login != null)
            {
                // Validate SilhouetteConnectMaximumOfflineTime
                if (configuration.Login.SilhouetteConnectMaximumOfflineTime < 0
                    || configuration.Login.SilhouetteConnectMaximumOfflineTime > 744)
                {
                    // The offline time is in hours, 0 to 744 inclusive. 744 is 31 × 24, so 744
                    // passes and 745 fails.
                    const string message =
                        "The value indicated for maximum offline time for SilhouetteConnect is invalid. " +
                        "Valid range: 0 - 744 hours (31 days). Provided value: {0}";

                    var error = string.Format(message, configuration.Login.SilhouetteConnectMaximumOfflineTime);

                    errors.Add(new OperationError(nameof(LoginConfiguration.SilhouetteConnectMaximumOfflineTime), error));
                }

                // Zero is accepted on its own. Any other value must be 5 to 120, so 3 fails and 60
                // passes.
                if (configuration.Login.CentralIdleSessionTimeoutMinutes != 0
                    && configuration.Login.CentralIdleSessionTimeoutMinutes is < 5 or > 120)
                {
                    errors.Add(new OperationError(
                        nameof(LoginConfiguration.CentralIdleSessionTimeoutMinutes),
                        "The idle session timeout for SilhouetteCentral must be between 5 and 120 minutes (2 hours)."));
                }

                // Whitespace-only product identification counts as missing.
                if (string.IsNullOrWhiteSpace(configuration.Login.ProductIdentification))
                {
                    errors.Add(new OperationError(
                        nameof(LoginConfiguration.ProductIdentification), "The product identification is required."));
                }
            }

            // Mobile 3D validation
            if (configuration.Mobile3D != null)
            {
                // Mobile 3D errors are added to the same list, so one call reports all sections
                // together.
                errors.AddRange(CanUpdateMobile3D(configuration.Mobile3D));
            }

            // Sync validation
            if (configuration.Synchronization != null)
            {
                // Each download-days setting must be 1 to 10,000 inclusive. They are checked
                // separately, so both can report in one pass.
                if (configuration.Synchronization.DaysForDownloadNonPinnedPatientImages < 1
                    || configuration.Synchronization.DaysForDownloadNonPinnedPatientImages > 10_000)
                {
                    errors.Add(new OperationError(
                        nameof(SynchronizationConfiguration.DaysForDownloadNonPinnedPatientImages),
                        "The value for Download Images for Non-Pinned Patients Days must be between 1 and 10,000 days"
                    ));
                }

                if (configuration.Synchronization.DaysForDownloadPinnedPatientImages < 1
                    || configuration.Synchronization.DaysForDownloadPinnedPatientImages > 10_000)
                {
                    errors.Add(new OperationError(
                        nameof(SynchronizationConfiguration.DaysForDownloadPinnedPatientImages),
                        "The value for Download Images for Pinned Patients Days must be between 1 and 10,000 days"
                    ));
                }
            }

            return errors;
        }

        public IReadOnlyList<OperationError> CanUpdateMobile3D(Mobile3DConfiguration configuration)
        {
            var errors = new List<OperationError>();

            if (configuration == null)
            {
                errors.Add(new OperationError("configuration", "A configuration dto is required."));
                return errors;
            }

            // Enabling certificate reminder emails requires a recipient group. This check runs
            // before the General early return, so it applies to every edit group.
            if (configuration.CertificateExpiryAlertEmailEnabled
                && !configuration.CertificateExpiryAlertEmailGroup.HasValue)
            {
                errors.Add(new OperationError(
                    nameof(Mobile3DConfiguration.CertificateExpiryAlertEmailGroup),
                    "An email group to receive emails must be selected " +
                    "when certificate reminder emails are enabled."));
            }

            // The General edit group stops here and skips the service URL, authority URL, token
            // scope and client id checks.
            if (configuration.EditGroup is Mobile2d3dEditGroup.General)
            {
                return errors;
            }

            errors.AddRange(ValidateUrl(configuration.ProcessingServiceUrl, UriKind.Absolute));
            errors.AddRange(ValidateUrl(configuration.AuthorityUrl, UriKind.Absolute));

            if (string.IsNullOrWhiteSpace(configuration.TokenScope))
            {
                errors.Add(new OperationError(
                    nameof(Mobile3DConfiguration.TokenScope), "A token scope is required."));
            }

            // A null ClientId and Guid.Empty both count as missing.
            if (configuration.ClientId == null || configuration.ClientId == Guid.Empty)
            {
                errors.Add(new OperationError(
                    nameof(Mobile3DConfiguration.ClientId),
                    "SilhouetteCentral's Client ID as registered in Azure AD is required."));
            }

            return errors;
        }

        /// <summary>
        /// Returns zero to three errors, all under the key url, whichever field was checked. A null
        /// or blank URL also fails IsWellFormedUriString, so it gets both the required and the
        /// format errors. Lengths over 500 add the length error.
        /// </summary>
        private static IReadOnlyList<OperationError> ValidateUrl(string url, UriKind kind)
        {
            var errors = new List<OperationError>();

            if (string.IsNullOrWhiteSpace(url))
            {
                errors.Add(new OperationError("url", "The URL is required."));
            }

            if (url?.Length > 500)
            {
                errors.Add(new OperationError("url", "The URL length must be less than 500 characters."));
            }

            if (!Uri.IsWellFormedUriString(url, kind))
            {
                errors.Add(new OperationError("url", "The URL format is invalid."));
            }

            return errors;
        }
    }
}
