using NodaTime;

namespace Silhouette.Api.Assessment.Dtos
{
    /// <summary>
    /// Contains the assessment date being changed
    /// </summary>
    public class DateChangeDto
    {
        /// <summary>
        /// Gets or sets the new date
        /// </summary>
        public OffsetDateTime Date { get; set; }
        
        /// <summary>
        /// Gets or sets the time zone the user is operating from
        /// </summary>
        public string TimeZoneId { get; set; }
        
        /// <summary>
        /// Gets or sets the reason for the change
        /// </summary>
        public string Reason { get; set; }
    }
}
