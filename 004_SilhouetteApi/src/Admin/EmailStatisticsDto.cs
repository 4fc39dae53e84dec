using AutoMapper;
using System.ComponentModel.DataAnnotations;
using Silhouette.DataAccess;

namespace Silhouette.Api.Admin
{
    /// <summary>
    /// Counts of emails by status for a date range.
    /// </summary>
    public class EmailStatisticsDto
    {
        /// <summary>
        /// The total number of emails sent i.e. all pending, failed, fatal &amp; sent emails.
        /// </summary>
        public int TotalEmailsSent { get; set; }

        /// <summary>
        /// The total number of all the system events generated.
        /// </summary>        
        public int TotalSystemEvents { get; set; }
        
        /// <summary>
        /// The number of pending emails i.e processing has not begun but will be attempted.
        /// </summary>
        public int PendingEmails { get; set; }
        
        /// <summary>
        /// The number of emails that failed to send due to recoverable error(s).
        /// </summary>
        public int FailedEmails { get; set; }
        
        /// <summary>
        /// The number of emails that failed to send due to unrecoverable error(s).
        /// </summary>
        public int FatalEmails { get; set; }
        
        /// <summary>
        /// The number of sent emails.
        /// </summary>
        public int SentEmails { get; set; }
    }
}
