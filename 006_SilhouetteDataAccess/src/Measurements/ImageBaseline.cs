using System;
using NodaTime;

namespace Silhouette.DataAccess.Measurements
{
    /// <summary>
    /// Represents the baseline for a wound as this is recorded in images as the attribute.
    /// </summary>
    public class ImageBaseline
    {
        /// <summary>
        /// attribute type key
        /// </summary>
        public Guid AttributeTypeKey { get; set; }

        /// <summary>
        /// wound id
        /// </summary>
        public Guid WoundId { get; set; }

        /// <summary>
        /// Baseline Date and Time.
        /// </summary>
        public DateTimeOffset WoundBaselineDateTimeOffset { get; set; }

        /// <summary>
        /// Wound Baseline TimeZone
        /// </summary>
        public string WoundBaselineTimeZone { get; set; }

        /// <summary>
        /// Assessment Id associated to the area baseline
        /// </summary>
        public Guid? AssessmentId { get; set; }

        /// <summary>
        /// Assessment Date and time.
        /// </summary>
        public DateTimeOffset? AssessmentDateTimeOffset { get; set; }

        /// <summary>
        /// Assessment timezone
        /// </summary>
        public string AssessmentTimeZone { get; set; }

        /// <summary>
        /// Baseline area
        /// </summary>
        public double? Area { get; set; }

        /// <summary>
        /// Caches the zoned baseline time so the conversion runs only once.
        /// </summary>
        private ZonedDateTime? woundBaselineDate;
        /// <summary>
        /// Wound Baseline Date and time - getter will convert the encoded baseline date and time to a date time zone.
        /// </summary>
        public ZonedDateTime WoundBaselineDate
        {
            get
            {
                // The cache is filled from the offset and zone when first read. Later changes to
                // those two properties are not reflected, because the cached value wins.
                return woundBaselineDate ?? (woundBaselineDate = DateHelper.FromDatabase(DateTimeZoneProviders.Tzdb, WoundBaselineDateTimeOffset, WoundBaselineTimeZone)).Value;
            }
            set
            {
                // The setter keeps the offset and zone in step with the zoned value, so storage
                // and cache agree.
                woundBaselineDate = value;
                WoundBaselineDateTimeOffset = value.ToDateTimeOffset();
                WoundBaselineTimeZone = value.Zone.Id;
            }
        }

        private ZonedDateTime? assessmentDate;
        /// <summary>
        /// Assessment Date and time - getter will convert the encoded baseline date and time to a date time zone.
        /// </summary>
        public ZonedDateTime? AssessmentDate
        {
            // Gives null, and caches nothing, unless both an offset and a non-empty zone exist.
            get => assessmentDate != null ? assessmentDate : (AssessmentDateTimeOffset.HasValue && !string.IsNullOrEmpty(AssessmentTimeZone)) ? (assessmentDate = DateHelper.FromDatabase(DateTimeZoneProviders.Tzdb, AssessmentDateTimeOffset.Value, AssessmentTimeZone)) : (ZonedDateTime?)null;
            set
            {
                assessmentDate = value;

                // Setting null clears the cache but leaves the stored offset and zone as they
                // were, so the next read rebuilds the date from them.
                if (!value.HasValue)
                    return;

                AssessmentDateTimeOffset = value.Value.ToDateTimeOffset();
                AssessmentTimeZone = value.Value.Zone.Id;
            }
        }
    }
}
