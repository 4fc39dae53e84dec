/*
 * Bounds three idle and sleep timers with inclusive ranges; a breach produces messages like "Value
 * for IdleTimeNoImagesSeconds must be between 60 and 1200."
 */
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Admin.Dtos
{
    public class Star2TimersDto
    {
        [Required]
        [Range(60,
            1200, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int IdleTimeNoImagesSeconds { get; set; }

        [Required]
        [Range(1,
            10, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int IdleTimeoutWithImagesCount { get; set; }

        /// <summary>
        /// 3600 seconds caps the wait before turning off at one hour, while the idle limit above
        /// tops out at 1200 seconds, which is 20 minutes.
        /// </summary>
        [Required]
        [Range(60,
            3600, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int SleepTimeBeforeTurnOffSeconds { get; set; }
    }
}
