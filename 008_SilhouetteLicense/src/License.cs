/*
 * Base type for licenses. Subclasses supply raw feature text through GetRawFeature, and the
 * Get*Feature accessors here interpret it. A raw value is expected as name:value, and the typed
 * accessors take only the second colon-separated segment. Validity is a plain property kept
 * separate from the protected Validate method.
 */
using Silhouette.License.Properties;
using System;
using System.Globalization;

namespace Silhouette.License
{
    public abstract class License
    {
        protected abstract string SignatureData { get; }

        public abstract string ProductName { get; }

        public LicenseState Validity
        {
            get;
            set;
        }

        public abstract string LicenseStateDescription { get; }

        public bool GetBooleanFeature(string featureName)
        {
            // Any non-blank raw value counts as enabled whatever follows the colon, so
            // "Name:false" is still true; null or whitespace means off.
            return !String.IsNullOrWhiteSpace(GetRawFeature(featureName));
        }

        public DateTime? GetDateTimeFeature(string featureName)
        {
            var value = GetRawFeature(featureName);

            if (value == null)
            {
                return null;
            }

            // Requires a colon in the raw value, since element 1 of the split is read.
            string dateText = value.Split(':')[1];
            DateTime dateValue;
            // Tries the yyyy/MM/dd format first, then falls back to DateTime.Parse with the
            // current culture, which throws FormatException if that also fails.
            return DateTime.TryParseExact(dateText, FeatureConstants.LicenseFeatureDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue) ? dateValue : DateTime.Parse(dateText);
        }

        public int? GetIntegerFeature(string featureName)
        {
            var value = GetRawFeature(featureName);

            if (value == null)
            {
                return null;
            }

            // Int32.Parse throws on text that is not a whole number within range; there is no
            // fallback here.
            return Int32.Parse(value.Split(':')[1]);
        }

        public string GetTextFeature(string featureName)
        {
            var value = GetRawFeature(featureName);

            if (value != null)
            {
                return value.Split(':')[1];
            }

            return null;
        }

        public abstract string Customer { get; set; }

        public abstract DateTime Created { get; set; }

        public abstract DateTime? Expires { get; set; }

        public abstract DateTime? WarrantyExpires { get; set; }

        public abstract string ClientCode { get; set; }

        protected abstract LicenseState Validate();

        public abstract string GetRawFeature(string featureName);
    }
}
