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
    public class ProgressNoteReportGeneratorTests
    {
        [Fact]
        public void Generate_WritesCoverPagesWithLinkedContentsThenEachAssessmentReport()
        {
            var directory = Path.Combine(Path.GetTempPath(), "progress-notes-" + Guid.NewGuid());
            try
            {
                using (var world = new ReportWorld())
                {
                    var second = world.NewAssessment(new LocalDateTime(2026, 3, 11, 9, 15));
                    var revision = ProgressNoteRevision.Load(new ProgressNoteRevision_rowdata
                    {
                        id = Guid.NewGuid(), PatientId = world.PatientRow.id, CreatedInUnitId = world.UnitRow.id, revision = 2,
                        GeneratedDate = new LocalDateTime(2026, 3, 12, 8, 0).InZoneLeniently(ReportWorld.Zone), signedByName = "Dr Who"
                    });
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

                    // Given newest first; the report lists them by date.
                    Assert.True(generator.Generate(revision, patientNoteTypes, new[] { Series.Load(second), world.Series }));

                    var file = Directory.GetFiles(directory, revision.Id + ".pdf", SearchOption.AllDirectories).Single();
                    var pdf = new PdfText(File.ReadAllBytes(file));
                    Assert.Equal(3, pdf.Pages.Count);
                    Assert.Contains("Table of Contents", pdf.Pages[0]);
                    Assert.Contains("Patient Notes", pdf.Pages[0]);
                    Assert.Contains("Signed by Dr Who", pdf.Pages[0]);
                    Assert.Contains("Progress Note created 12/03/2026 08:00   Page 1", pdf.Pages[0]);
                    Assert.Contains("Assessment 04/03/2026", pdf.Pages[1]);
                    Assert.Contains("Assessment 11/03/2026", pdf.Pages[2]);
                    Assert.Equal(new[] { "Progress Note", "Wound Assessment Report", "Wound Assessment Report" }, pdf.Outlines.Where(o => !o.StartsWith("Report")).Take(3));

                    using (var doc = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                    {
                        // One contents link for the patient notes and one per assessment.
                        Assert.Equal(3, doc.Pages[0].Annotations.Count);
                    }
                }
            }
            finally
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }

        [Fact]
        public void Generate_LinksEachContentsEntryToTheFirstPageOfItsReport()
        {
            var directory = Path.Combine(Path.GetTempPath(), "progress-notes-" + Guid.NewGuid());
            try
            {
                using (var world = new ReportWorld())
                {
                    // Enough notes that the assessment report takes more than one page.
                    for (var i = 0; i < 80; i++)
                    {
                        world.AddNote(world.AddAttributeType("Wound Bed", "Note " + i, Silhouette.DataAccess.DataTypes.AttributeTypeDataType.Text), "Value " + i);
                    }

                    var revision = ProgressNoteRevision.Load(new ProgressNoteRevision_rowdata
                    {
                        id = Guid.NewGuid(), PatientId = world.PatientRow.id, CreatedInUnitId = world.UnitRow.id, revision = 1,
                        GeneratedDate = new LocalDateTime(2026, 3, 12, 8, 0).InZoneLeniently(ReportWorld.Zone)
                    });
                    var directories = Stub.Of<IDirectoryManager>(
                        ("GetProgressNotesDirectory", a => directory),
                        ("GetCustomCoverTemplatePath", a => Path.Combine(directory, "none.xml")),
                        ("GetCustomerLogoPath", a => Path.Combine(directory, "none.png")));
                    var coverPages = new CoverPageCreator(world.Notes, world.ModelGenerator, DateTimeZoneProviders.Tzdb, Stub.Of<IUnitRepository>(("Get", a => Unit.Load(world.UnitRow))));
                    var generator = new ProgressNoteReportGenerator(
                        new SingleAssessmentReportCreator(world.Notes, world.Calculator, world.Loader, world.ModelGenerator),
                        directories, Stub.Of<IWoundRepository>(), world.Loader, new System.IO.Abstractions.FileSystem(), coverPages);

                    generator.Generate(revision, new[] { AssessmentType.Load(new AssessmentType_rowdata { id = Guid.NewGuid() }) }, new[] { world.Series });

                    var file = Directory.GetFiles(directory, revision.Id + ".pdf", SearchOption.AllDirectories).Single();
                    using (var doc = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                    {
                        Assert.True(doc.Pages.Count > 2, "pages: " + doc.Pages.Count);
                        var link = doc.Pages[0].Annotations[1].Elements.GetArray("/Dest").Elements[0];
                        Assert.Same(doc.Pages[1].Reference, link);
                    }
                }
            }
            finally
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
