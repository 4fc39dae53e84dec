/*
 * Carries the options for one single-assessment report run: template and logo paths, progress-note
 * mode, creation time, first page number and birth-date label.
 */
namespace Silhouette.Reports.SingleAssessment
{
    using NodaTime;

    public class ReportSettings
    {
        public string CustomerLogoPath { get; set; }

        public string ReportTemplatePath { get; set; }

        public bool ProgressNoteMode { get; set; }

        public ZonedDateTime CreationDateTime { get; set; }

        public int StartingPageNumber { get; set; }

        public string DateOfBirthLabel { get; set; }
    }
}
