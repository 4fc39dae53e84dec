using System;
using System.Linq;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Reports.SingleAssessment;
using Silhouette.Reports.SingleAssessment.Model;
using Xunit;

namespace Silhouette.Reports.Tests
{
    public class ModelGeneratorTests
    {
        [Fact]
        public void CreateReportModel_MapsTheAssessmentPatientAndReportSettings()
        {
            using (var world = new ReportWorld())
            {
                var settings = new ReportSettings { CreationDateTime = new LocalDateTime(2026, 3, 5, 9, 0).InZoneLeniently(ReportWorld.Zone), DateOfBirthLabel = "Born" };
                var notes = new[] { new ReportNoteSet { Title = "Wound Bed", Data = new[] { new ReportNote { Label = "Exudate", Value = "Moderate", VariableName = "Exudate" } } } };

                var model = world.ModelGenerator.CreateReportModel(
                    Patient.Load(world.PatientRow), null, world.Series, null, null, new ReportNoteSet[0], notes, null, ReportWorld.Zone, null, settings);

                Assert.Equal("Wound Assessment Report", model.Report.Title);
                Assert.Equal("Report", model.Report.Context);
                Assert.Equal(new DateTime(2026, 3, 5, 9, 0, 0), model.Report.Created);
                Assert.EndsWith("(Europe/London)", model.Report.TimeZone);
                Assert.Equal(new DateTime(2026, 3, 4, 10, 30, 0), model.Assessment.Date);
                Assert.Same(notes, model.Assessment.Notes);
                Assert.Equal("Jane", model.Patient.FirstName);
                Assert.Equal("MRN-4711", model.Patient.Id);
                Assert.Equal("Hospital Number", model.Patient.IdLabel);
                Assert.Equal("Born", model.DateOfBirthLabel);
                // Millimetre depths are reported in centimetres.
                Assert.Equal(MeasurementUnit.cm, model.MeasurementUnits.DepthUnits);
                // The text template context knows the patient and the notes.
                Assert.Equal("Smith Moderate", model.Context.ExpandSingleString("{patient,lastname} {notes,exudate}"));
            }
        }

        [Fact]
        public void CreateReportModel_ForACoverPage_ListsPatientNotesThenEachAssessment()
        {
            using (var world = new ReportWorld())
            {
                var second = world.NewAssessment(new LocalDateTime(2026, 3, 11, 9, 15));
                var revision = ProgressNoteRevision.Load(new ProgressNoteRevision_rowdata { id = Guid.NewGuid(), revision = 3, GeneratedDate = new LocalDateTime(2026, 3, 12, 8, 0).InZoneLeniently(ReportWorld.Zone) });
                var settings = new ReportSettings { CreationDateTime = revision.GeneratedDate };

                var model = world.ModelGenerator.CreateReportModel(
                    Patient.Load(world.PatientRow), new ReportNoteSet[0], settings, ReportWorld.Zone, revision, new[] { world.Series, Series.Load(second) }, Unit.Load(world.UnitRow));

                var cover = Assert.IsType<CoverReport>(model.Report);
                Assert.Equal("Progress Note", cover.Title);
                Assert.Equal(3, cover.ProgressNote.Revision);
                Assert.Equal(new[] { "Patient Notes", "Wound Assessment Report", "Wound Assessment Report" }, cover.ReportTitles.Single().Data.Select(n => n.Label));
                Assert.Equal(new[] { false, true, true }, cover.ReportTitles.Single().Data.Select(n => n.IsAssessment));
                Assert.Equal("Ward 7", model.Unit.Name);
            }
        }
    }
}
