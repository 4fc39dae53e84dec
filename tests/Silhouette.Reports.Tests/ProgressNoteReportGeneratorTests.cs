using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NodaTime;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Repositories;
using Silhouette.Reports.ProgressNote;
using Silhouette.Reports.SingleAssessment;
using Silhouette.Shared;
using Xunit;

namespace Silhouette.Reports.Tests
{
    /// <summary>
    /// These tests write real PDF files to disk and read them back with PdfText and PDFsharp.
    /// </summary>
    public class ProgressNoteReportGeneratorTests
    {
        /// <summary>
        /// Generates the progress note of the world's patient with the assessment reports of the series given, into a
        /// temporary directory, and hands the written PDF file to check.
        /// </summary>
        private static void Generate(ReportWorld world, ProgressNoteRevision revision, Series[] series, Action<string> check)
        {
            // A fresh directory for each call keeps tests apart. The finally removes it even when
            // the check or the Generate assert throws.
            var directory = Path.Combine(Path.GetTempPath(), "progress-notes-" + Guid.NewGuid());
            try
            {
                // The template and logo paths point at files that are never written into the
                // directory.
                var directories = Stub.Of<IDirectoryManager>(
                    ("GetProgressNotesDirectory", a => directory),
                    ("GetCustomCoverTemplatePath", a => Path.Combine(directory, "none.xml")),
                    ("GetCustomerLogoPath", a => Path.Combine(directory, "none.png")));
                var modelGenerator = world.ModelGenerator;
                var coverPages = new CoverPageCreator(world.Notes, modelGenerator, DateTimeZoneProviders.Tzdb, Stub.Of<IUnitRepository>(("Get", a => Unit.Load(world.UnitRow))));
                var generator = new ProgressNoteReportGenerator(
                    new SingleAssessmentReportCreator(world.Notes, world.Calculator, world.Loader, modelGenerator),
                    directories, Stub.Of<IWoundRepository>(), world.Loader, new System.IO.Abstractions.FileSystem(), coverPages);
                var patientNoteTypes = new[] { AssessmentType.Load(new AssessmentType_rowdata { id = Guid.NewGuid() }) };

                Assert.True(generator.Generate(revision, patientNoteTypes, series));

                // The file is named by the revision id. Single fails if it is missing or written
                // more than once, and the search covers subfolders.
                check(Directory.GetFiles(directory, revision.Id + ".pdf", SearchOption.AllDirectories).Single());
            }
            finally
            {
                // Generate may throw before the directory is ever created.
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }

        [Fact]
        public void Generate_WritesCoverPagesWithLinkedContentsThenEachAssessmentReport()
        {
            using (var world = new ReportWorld())
            {
                // This one is dated a week after the world's own assessment of 04/03/2026 10:30.
                var second = world.NewAssessment(new LocalDateTime(2026, 3, 11, 9, 15));
                var revision = ProgressNoteRevision.Load(new ProgressNoteRevision_rowdata
                {
                    id = Guid.NewGuid(), PatientId = world.PatientRow.id, CreatedInUnitId = world.UnitRow.id, revision = 2,
                    GeneratedDate = new LocalDateTime(2026, 3, 12, 8, 0).InZoneLeniently(ReportWorld.Zone), signedByName = "Dr Who"
                });

                // Given newest first; the report lists them by date.
                Generate(world, revision, new[] { Series.Load(second), world.Series }, file =>
                {
                    var pdf = new PdfText(File.ReadAllBytes(file));
                    // One cover page, then one page for each of the two assessment reports.
                    Assert.Equal(3, pdf.Pages.Count);
                    Assert.Contains("Table of Contents", pdf.Pages[0]);
                    Assert.Contains("Patient Notes", pdf.Pages[0]);
                    Assert.Contains("Signed by Dr Who", pdf.Pages[0]);
                    // The London time of 12 March 08:00 is printed day first.
                    Assert.Contains("Progress Note created 12/03/2026 08:00   Page 1", pdf.Pages[0]);
                    Assert.Contains("Assessment 04/03/2026", pdf.Pages[1]);
                    Assert.Contains("Assessment 11/03/2026", pdf.Pages[2]);
                    // Titles starting with "Report" are dropped before the first three are
                    // compared.
                    Assert.Equal(new[] { "Progress Note", "Wound Assessment Report", "Wound Assessment Report" }, pdf.Outlines.Where(o => !o.StartsWith("Report")).Take(3));

                    using (var doc = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                    {
                        // One contents link for the patient notes and one per assessment.
                        Assert.Equal(3, doc.Pages[0].Annotations.Count);
                    }
                });
            }
        }

        [Fact]
        public void Generate_LinksEachContentsEntryToTheFirstPageOfItsReport()
        {
            using (var world = new ReportWorld())
            {
                // Enough notes that the assessment report takes more than one page.
                for (var i = 0; i < 80; i++)
                {
                    // Every note goes to the world's own assessment, so its one report grows.
                    world.AddNote(world.AddAttributeType("Wound Bed", "Note " + i, Silhouette.DataAccess.DataTypes.AttributeTypeDataType.Text), "Value " + i);
                }

                var revision = ProgressNoteRevision.Load(new ProgressNoteRevision_rowdata
                {
                    id = Guid.NewGuid(), PatientId = world.PatientRow.id, CreatedInUnitId = world.UnitRow.id, revision = 1,
                    GeneratedDate = new LocalDateTime(2026, 3, 12, 8, 0).InZoneLeniently(ReportWorld.Zone)
                });

                Generate(world, revision, new[] { world.Series }, file =>
                {
                    using (var doc = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                    {
                        // More than two pages means the report runs past one page. A link to any
                        // page but its first would fail.
                        Assert.True(doc.Pages.Count > 2, "pages: " + doc.Pages.Count);
                        // Annotation 0 is the patient notes entry and 1 is the assessment. The
                        // first element of /Dest is the target page.
                        var link = doc.Pages[0].Annotations[1].Elements.GetArray("/Dest").Elements[0];
                        // Assert.Same needs the destination to be the very reference object of
                        // page 1.
                        Assert.Same(doc.Pages[1].Reference, link);
                    }
                });
            }
        }
    }
}
