/*
 * Holds plain settings classes for integrations, archiving, login, e-signature, help links,
 * barcodes, synchronization and assessment filtering, plus extension methods that read named
 * values from DataAccess Configuration records. A lookup by name falls back to the caller's
 * default when the name is absent or its value is null or empty. The generic overloads then parse
 * the stored text with the target type's TypeDescriptor converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Silhouette.DataAccess;

namespace Silhouette.Api.Admin.Configuration
{
	public class IntegrationConfiguration
	{
		public bool Enabled { get; set; }
		public string HostUrl { get; set; }

		public int? HostPort { get; set; }
		/// <summary>
		/// Starts from HostUrl and replaces the port only when HostPort has a value; otherwise the
		/// port written in HostUrl, or the scheme's default, is kept.
		/// </summary>
		public string GetQualifiedUrl()
		{
			var uri = new UriBuilder(HostUrl);
			if(HostPort.HasValue) {
				uri.Port = HostPort.Value;
			}

			return uri.Uri.ToString();
		}

		public ConfigurationConstants.IntegrationAuthorizationType AuthorizationType { get; set; }
		public string AuthorizationBasicUsername { get; set; }
		public string AuthorizationBasicPassword { get; set; }

		public bool AuthorizationBasicPasswordHasBeenSet { get; set; }
		public bool CreateOnUpdateIfNotFound { get; set; }
	}

	public class DataArchiveConfiguration
	{
		public bool Enabled { get; set; }
	}

	public class LoginConfiguration
	{
		public int SilhouetteConnectMaximumOfflineTime { get; set; }
		public int CentralIdleSessionTimeoutMinutes { get; set; }

		public string ProductIdentification { get; set; }
		public string LoginBanner { get; set; }

		public HelpUrlConfiguration HelpUrl { get; set; }
		public AboutScreenConfiguration AboutScreen { get; set; }
	}

	public class ESignatureConfiguration
	{
		public bool AllowExternalUsers { get; set; }
		public string InfoDescription { get; set; }
		public string InfoTitle { get; set; }
	}


	public class HelpUrlConfiguration
	{
		public bool Enabled { get; set; }
		public string Url { get; set; }
	}

	public class BarcodeConfiguration
	{
		public bool Enabled { get; set; }
		public string RegularExpression { get; set; }
		public string RegularExpressionReplacement { get; set; }
	}

	public class SynchronizationConfiguration
	{
		public bool CustomUpgradeMessageEnabled { get; set; }
		public string CustomUpgradeMessage { get; set; }
		public int DaysForDownloadNonPinnedPatientImages { get; set; }
		public int DaysForDownloadPinnedPatientImages { get; set; }
		public bool DownloadImagesForInactiveWounds { get; set; }
		public bool AlwaysDownloadBaselineImages { get; set; }
	}

	public class AssessmentFilterConfiguration
	{
		public string AssessmentFilter { get; set; }
	}

	#region Configure Extension Methods

	public static class ConfigurationExtensions
	{
		public static string GetConfigurationValue(this IEnumerable<Silhouette.DataAccess.Domain.Configuration> configurations, string name, string defaultValue = "")
		{
			// SingleOrDefault throws if two records share the name, so names must be unique. A
			// missing name gives null through ?. and so the default. This overload does not check
			// for a null sequence itself.
			var value = configurations.SingleOrDefault(cfg => cfg.Name == name)?.Value;
			if(string.IsNullOrEmpty(value)) {
				return defaultValue;
			}

			return value;
		}

		public static T GetConfigurationValue<T>(this IEnumerable<Silhouette.DataAccess.Domain.Configuration> configurations, string name, T defaultValue = default(T))
		{
			// Returns the default for a null sequence instead of letting the lookup below be
			// called on it.
			if(configurations == null) {
				return defaultValue;
			}

			// Passing an empty default makes a missing name come back empty, so the typed default
			// below is used.
			var value = configurations.GetConfigurationValue(name, "");

			if(string.IsNullOrEmpty(value)) {
				return defaultValue;
			}

			return Convert<T>(value, defaultValue);
		}

		public static T GetConfigurationValue<T>(this Silhouette.DataAccess.Domain.Configuration configuration, T defaultValue = default(T))
		{
			if(configuration == null || string.IsNullOrEmpty(configuration.Value)) {
				return defaultValue;
			}

			return Convert<T>(configuration.Value, defaultValue);
		}

		/// <summary>
		/// Only NotSupportedException is turned into the default; other exceptions from parsing
		/// reach the caller.
		/// </summary>
		private static T Convert<T>(string input, T defaultValue)
		{
			try {
				var converter = TypeDescriptor.GetConverter(typeof(T));
				// The invariant culture makes "1.5" parse as 1.5 whatever the server's locale, and
				// "true" as bool gives true.
				return (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, input);
			}
			catch(NotSupportedException) {
				return defaultValue;
			}
		}
	}

	#endregion

}
