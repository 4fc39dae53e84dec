/*
 * Holds a usage count for one month, keyed by a UsageMetricType's integer value and serialized as
 * the XML attributes k, v and p. Period stores the year and month as a yyyyMM string. SetDate
 * builds it, and Year and Month parse it back after a length check. A fixed array of metric types,
 * with an extension method over it, tells whether a type is in the SilhouetteConnect set.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Silhouette.Licensing.DataTypes
{
    /// <summary>
    /// Support basic serialisation for usage metrics as it is only used
    /// in generating a licensing request that 
    /// is sent to the SilhouetteCentral server.
    /// </summary>
    [Serializable]
    public sealed class UsageMetric
    {
        [XmlAttribute("k")] 
        public int Key { get; set; }

        [XmlAttribute("v")]
        public int Value { get; set; }

        [XmlAttribute("p")]
        public string Period { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// deserializing.
        /// </summary>
        public UsageMetric()
        {
        }

        public UsageMetric(UsageMetricType key, int value, int year, int month)
        {
            Key = (int)key;
            Value = value;
            SetDate(year, month);
        }

        /// <summary>
        /// Year is zero-padded to four digits and month to two. For example, year 7 and month 3
        /// give "000703". A year above 9999 or a negative year gives a Period of another length,
        /// which the Year and Month getters later reject.
        /// </summary>
        public void SetDate(int year, int month)
        {
            if (month < 1 || month > 12)
            {
                throw new ArgumentOutOfRangeException(nameof(month), "Must be 1 to 12");
            }
            Period = $"{year:D4}{month:D2}";
        }

        [XmlIgnore]
        public int Month
        {
            get
            {
                ValidatePeriod();
                // Takes the last two characters, so "000703" gives 3.
                return int.Parse(Period.Substring(4));
            }
        }

        [XmlIgnore]
        public int Year
        {
            get
            {
                ValidatePeriod();
                return int.Parse(Period.Substring(0, 4));
            }
        }

        private void ValidatePeriod()
        {
            // Only the length is checked. A six-character Period containing non-digits passes here
            // and then makes int.Parse throw FormatException.
            if (string.IsNullOrEmpty(Period) || Period.Length != 6)
            {
                throw new InvalidOperationException("Period value is invalid. Expect yyyyMM format.");
            }
        }

        /// <summary>
        /// Lists eight types: values 21, 20, 23, 0, 51, 32, 30 and 31.
        /// </summary>
        public static readonly UsageMetricType[] SilhouetteConnectUsageMetrics = 
        {
            UsageMetricType.AssessmentReportsGenerated,
            UsageMetricType.AssessmentsCreated,
            UsageMetricType.ImagesTraced,
            UsageMetricType.SilhouetteStarCaptures,
            UsageMetricType.UserLoginsConnect,
            UsageMetricType.UsersWhoCapturedStarImage,
            UsageMetricType.UsersWhoCreatedAnAssessment,
            UsageMetricType.UsersWhoTracedAnImage
        };
    }

    public static class UsageMetricExtensions
    {
        /// <summary>
        /// Checks the type against SilhouetteConnectUsageMetrics with a linear search.
        /// </summary>
        public static bool RecordForSilhouetteConnect(this UsageMetricType type)
        {
            return UsageMetric.SilhouetteConnectUsageMetrics.Contains(type);
        }
    }
}
