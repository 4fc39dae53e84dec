/*
 * Assembles a progress note PDF from a rendered cover section followed by one single-assessment
 * report per series, then writes it under the progress notes directory, named after the revision
 * id. Assessments are sorted first: those without a wound come first by date, then each wound's
 * assessments grouped in wound-index order and by date within each wound. Each part renders to a
 * memory stream with its starting page number set so numbering runs on across parts. Its pages are
 * copied into one PdfDocument with an outline entry and linked from the cover's table-of-contents
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NodaTime;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Silhouette.Common.Util;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Reports.SingleAssessment;
using Silhouette.Shared;

namespace Silhouette.Reports.ProgressNote
{
    public class ProgressNoteReportGenerator : IProgressNoteReportGenerator
    {
        private readonly ISingleAssessmentReportCreator singleAssessmentReportCreator;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IDirectoryManager directoryManager;
        private readonly IWoundRepository woundRepository;
        private readonly System.IO.Abstractions.IFileSystem fileSystem;
        private readonly ICoverPageCreator coverPageCreator;

        public ProgressNoteReportGenerator(ISingleAssessmentReportCreator reportCreator, IDirectoryManager directoryManager, IWoundRepository woundRepository, IAssessmentTypeDataLoader assessmentTypeDataLoader, System.IO.Abstractions.IFileSystem fileSystem, ICoverPageCreator coverPageCreator)
        {
            this.singleAssessmentReportCreator = reportCreator ?? throw new ArgumentNullException(nameof(reportCreator));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.coverPageCreator = coverPageCreator ?? throw new ArgumentNullException(nameof(coverPageCreator));
        }

        /// <summary>
        /// Returns true once the file is written; null arguments throw before any work starts.
        /// </summary>
        public bool Generate(ProgressNoteRevision progressNote, IReadOnlyList<AssessmentType> patientNoteTypes, IReadOnlyList<Series> assessments)
        {
            if (progressNote == null)
            {
                throw new ArgumentNullException(nameof(progressNote));
            }
            if (patientNoteTypes == null)
            {
                throw new ArgumentNullException(nameof(patientNoteTypes));
            }
            if (assessments == null)
            {
                throw new ArgumentNullException(nameof(assessments));
            }

            // Each wound is fetched once, via Distinct on the foreign key, and ordered by its
            // index; this list sets the group order the comparer follows.
            var wounds = assessments
                .Where(a => a.HasWound)
                .Select(a => a.WoundFk)
                .Distinct()
                .Select(a => woundRepository.Get(a, true))
                .OrderBy(w => w.Row.woundIndex)
                .ToList();
            var sortedAssessments = assessments.ToList();
            // List.Sort is not stable, so series the comparer rates equal (same wound or both
            // without a wound, same instant) may end up in either order.
            sortedAssessments.Sort(new ProgressNoteAssessmentComparer(wounds));

            //For each sorted assessment, regenerate the report and append to the new file.
            using (var progressNoteReport = new PdfDocument())
            {
                // The returned count is the number of cover pages, which is also the last page
                // number used so far.
                var (pageNumberForNextReport, coverPageResult) = this.GenerateCoverPage(progressNoteReport, patientNoteTypes, progressNote, sortedAssessments);

                var tocRectangles = coverPageResult.TocRectangles;
                var bookmarkPageNumbers = coverPageResult.BookmarksPageNumbers;

                // These are the pages the cover recorded for the two bookmark names; tocpage is
                // 1-based, hence the tocpage - 1 page index below.
                bookmarkPageNumbers.TryGetValue("Table of Contents", out var tocpage);
                bookmarkPageNumbers.TryGetValue("Patient Notes", out var patientNotesPage);

                // Links are added only when there are assessments: tocRectangles[0] is the Patient
                // Notes entry and tocRectangles[i + 1] belongs to the i-th sorted assessment.
                if (assessments.Count > 0)
                {
                    progressNoteReport.Pages[tocpage - 1].AddDocumentLink(tocRectangles[0], patientNotesPage);
                    for (var i = 0; i < sortedAssessments.Count; i++)
                    {
                        // Each report is numbered to start on the page after those already
                        // appended; that first page is the link target, and the sum then gives
                        // that report's last page.
                        var reportFirstPage = pageNumberForNextReport + 1;
                        // With a 3-page cover the first report starts on page 4; if that report
                        // has 2 pages the total becomes 5, so the next report starts on page 6.
                        pageNumberForNextReport += this.GenerateAssessmentReport(progressNoteReport, sortedAssessments[i], reportFirstPage, progressNote.GeneratedDate);
                        progressNoteReport.Pages[tocpage - 1].AddDocumentLink(tocRectangles[i + 1], reportFirstPage);
                    }
                }

                //Save the new progress note report.
                this.SaveReport(progressNote, progressNoteReport);
            }

            return true;
        }

        /// <summary>
        /// The target folder is derived from the progress notes directory and the revision id, and
        /// it is created when absent; an existing file of the same name is overwritten.
        /// </summary>
        private void SaveReport(ProgressNoteRevision progressNoteRevision, PdfDocument progressNoteReport)
        {
            var dir = DirectoryUtil.GetDirectoryFromFilename(directoryManager.GetProgressNotesDirectory(), progressNoteRevision.Id.ToString());
            if (!this.fileSystem.Directory.Exists(dir))
            {
                this.fileSystem.Directory.CreateDirectory(dir);
            }

            var pathToOutputReport = this.fileSystem.Path.Combine(dir, $"{progressNoteRevision.Id}.pdf");
            
            using (var ms = new MemoryStream())
            {
                // The document is saved to memory and then written in one call through the
                // injected file system rather than through System.IO directly.
                progressNoteReport.Save(ms);

                this.fileSystem.File.WriteAllBytes(pathToOutputReport, ms.ToArray());
            }
        }

        /// <summary>
        /// Renders the cover with page numbering starting at 1, appends it to the document, and
        /// returns its page count together with the cover's link data.
        /// </summary>
        private (int, ProgressNoteCoverPage.CoverPageResult) GenerateCoverPage(PdfDocument progressNoteReport, IReadOnlyList<AssessmentType> patientNoteTypes, ProgressNoteRevision progressNote, IReadOnlyList<Series> assessments)
        {
            var directoryCoverPath = this.directoryManager.GetCustomCoverTemplatePath();

            // A missing custom cover file becomes null, which makes the cover page fall back to
            // its embedded template.
            string pnCoverTemplate = File.Exists(directoryCoverPath) ? directoryCoverPath : null;

            var dobLabel = "Date of Birth";
            // patientNoteTypes must hold at least one entry, because the first type supplies the
            // attribute whose name replaces the default date-of-birth label.
            var patientTypeData = this.assessmentTypeDataLoader.GetActiveOrNull(patientNoteTypes[0].Id);
            if (patientTypeData != null && patientTypeData.TryGetAttributeTypeByAttributeTypeKey(PatientAttributeTypes.DateOfBirth, out var attributeType))
            {
                dobLabel = attributeType.Name;
            }

            var reportSettings = new ReportSettings
            {
                CustomerLogoPath = directoryManager.GetCustomerLogoPath(),
                ReportTemplatePath = pnCoverTemplate,
                ProgressNoteMode = true,
                CreationDateTime = progressNote.GeneratedDate,
                DateOfBirthLabel = dobLabel,
                StartingPageNumber = 1
            };

            using (var ms = new MemoryStream())
            {
                var coverPageResult = coverPageCreator.Create(progressNote, patientNoteTypes, assessments, reportSettings, ms);
                // Rewinding is needed before PdfReader can read what the cover page just wrote.
                ms.Seek(0, SeekOrigin.Begin);

                int numberOfPages = AppendReport(progressNoteReport, ms, "Progress Note");
                return (numberOfPages, coverPageResult);
            }
        }

        /// <summary>
        /// Renders one series with its version's template and the given starting page, appends it
        /// under a wound-prefixed title, and returns its page count.
        /// </summary>
        private int GenerateAssessmentReport(PdfDocument progressNoteReport, Series assessment, int startingPageNumber, ZonedDateTime reportCreationDateTime)
        {
            var assessmentData = this.assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);

            // Check for report template to use
            Guid? templateId = assessmentData.AssessmentTypeVersion.ReportTemplateId;
            string templatePath = null;
            // Without a template id, templatePath stays null and the report creator is left to its
            // own default.
            if (templateId.HasValue)
            {
                templatePath = directoryManager.GetAssessmentReportTemplatePath(templateId.Value);
            }

            var reportSettings = new ReportSettings()
            {
                CustomerLogoPath = directoryManager.GetCustomerLogoPath(),
                ReportTemplatePath = templatePath,
                ProgressNoteMode = true,
                CreationDateTime = reportCreationDateTime,
                StartingPageNumber = startingPageNumber
            };

            using (var ms = new MemoryStream())
            {
                //generate report with specified settings to a stream (memory stream)
                this.singleAssessmentReportCreator.Create(assessment, assessment.Row.CreationDate.Zone, reportSettings, ms);
                ms.Seek(0, SeekOrigin.Begin);

                // Append this report to the main report including the correct wound prefix to the report name
                var wound = Wound.Load(assessment.WoundFk);
                // A null prefix interpolates as an empty string, so a series without a wound gets
                // just the type name followed by " Report".
                var woundPrefix = wound != null ? $"{wound.LabelWithPrefix}: " : null;
                var typeVersion = AssessmentTypeVersion.Load(assessment.Row.assessmentTypeVersionFk);
                var reportTitle = $"{woundPrefix}{typeVersion.Row.name} Report";

                return AppendReport(progressNoteReport, ms, reportTitle);
            }
        }

        private static int AppendReport(PdfDocument progressNoteReport, Stream ms, string title)
        {
            // Import mode is required by PdfSharp for copying pages into another document with
            // AddPage.
            using (var assessmentReport = PdfReader.Open(ms, PdfDocumentOpenMode.Import))
            {
                // re-assign the numbers for the assessment reports
                // copy the pages we want from the outputDocument it will be renumbered in the output file too, so no further changes needed
                var numberOfPages = assessmentReport.PageCount;
                for (var j = 0; j < numberOfPages; j++)
                {
                    var page = assessmentReport.Pages[j];
                    var addedPage = progressNoteReport.AddPage(page);

                    //append report title as a bookmark to the first page
                    if (j == 0)
                    {
                        // Only the first copied page gets the outline entry, so each part appears
                        // once in the PDF bookmarks.
                        progressNoteReport.Outlines.Add(title, addedPage);
                    }
                }

                // A report with no pages adds no outline entry and contributes 0 to the running
                // page total.
                return numberOfPages;
            }
        }

        /// <summary>
        /// Orders series without a wound before those with one. Series with a wound follow the
        /// order of the wounds list, and ties within a group are broken by the series date
        /// converted to an instant.
        /// </summary>
        public class ProgressNoteAssessmentComparer : IComparer<Series>
        {
            private readonly IReadOnlyList<Wound> wounds;

            public ProgressNoteAssessmentComparer(IReadOnlyList<Wound> wounds)
            {
                this.wounds = wounds;
            }

            public int Compare(Series x, Series y)
            {
                if (!x.HasWound && !y.HasWound)
                {
                    return x.Date.ToInstant().CompareTo(y.Date.ToInstant());
                }
                if (!x.HasWound && y.HasWound)
                {
                    return -1;
                }
                if (x.HasWound && !y.HasWound)
                {
                    return 1;
                }
                // The first wound in the list that matches either series decides the order, so an
                // earlier wound's series sort ahead.
                foreach (var wound in wounds)
                {
                    if (x.WoundFk == wound.Id && y.WoundFk != wound.Id)
                    {
                        return -1;
                    }
                    if (x.WoundFk != wound.Id && y.WoundFk == wound.Id)
                    {
                        return 1;
                    }
                    if (x.WoundFk == wound.Id && y.WoundFk == wound.Id)
                    {
                        return x.Date.ToInstant().CompareTo(y.Date.ToInstant());
                    }
                }
                
                // Reached only when neither series' wound id is present in the list.
                throw new ApplicationException($"Unable to find wound corresponding to wound ids {x.WoundFk} and {y.WoundFk}");
            }
        }
    }
}
