using System.Linq;
using Silhouette.DataAccess.DataTypes;
using Xunit;

namespace Silhouette.Reports.Tests
{
    public class ReportNoteDataAccessTests
    {
        [Fact]
        public void GetAssessmentNotes_FullNotes_ListsEveryNoteOfEachSetInOrder()
        {
            using (var world = new ReportWorld())
            {
                var exudate = world.AddAttributeType("Wound Bed", "Exudate", AttributeTypeDataType.Text);
                world.AddAttributeType("Wound Bed", "Odour", AttributeTypeDataType.Text);
                var pain = world.AddAttributeType("Pain", "Pain Score", AttributeTypeDataType.Integer);
                // The pain note is added first. The sets still follow attribute type order, not
                // note order.
                world.AddNote(pain, "3");
                world.AddNote(exudate, "Moderate");

                var sets = world.Notes.GetAssessmentNotes(world.Series, ReportWorld.Zone);

                var woundBed = sets.Single(s => s.Title == "Wound Bed");
                Assert.Equal(new[] { "Exudate", "Odour" }, woundBed.Data.Select(n => n.Label));
                Assert.Equal("Moderate", woundBed.Data[0].Value);
                // Odour has no note, but it is listed with a null value while all notes are
                // included.
                Assert.Null(woundBed.Data[1].Value);
                Assert.Equal("3", sets.Single(s => s.Title == "Pain").Data.Single().Value);
            }
        }

        [Fact]
        public void GetAssessmentNotes_AnnotatedNotesOnly_LeavesOutNotesWithoutValueAndEmptySets()
        {
            using (var world = new ReportWorld())
            {
                // False switches the version to annotated notes only.
                world.VersionRow.IsAllNotesIncluded = false;
                var exudate = world.AddAttributeType("Wound Bed", "Exudate", AttributeTypeDataType.Text);
                world.AddAttributeType("Wound Bed", "Odour", AttributeTypeDataType.Text);
                world.AddAttributeType("Pain", "Pain Score", AttributeTypeDataType.Integer);
                world.AddNote(exudate, "Moderate");

                var sets = world.Notes.GetAssessmentNotes(world.Series, ReportWorld.Zone);

                // Pain has no note at all, so its set disappears.
                Assert.Equal(new[] { "Wound Bed" }, sets.Select(s => s.Title));
                Assert.Equal(new[] { "Exudate" }, sets[0].Data.Select(n => n.Label));
            }
        }

        [Fact]
        public void GetAssessmentNotes_LeavesOutNotesWhoseVisibilityExpressionIsFalse()
        {
            using (var world = new ReportWorld())
            {
                var pain = world.AddAttributeType("Pain", "Pain Score", AttributeTypeDataType.Integer);
                // "[painscore]" is the variable name AddAttributeType derives from "Pain Score".
                // With a pain score of 3, "Worst Pain" (> 5) is hidden and "Cause" (> 2) is shown.
                var worst = world.AddAttributeType("Pain", "Worst Pain", AttributeTypeDataType.Text, visibilityExpression: "[painscore] > 5");
                var cause = world.AddAttributeType("Pain", "Cause", AttributeTypeDataType.Text, visibilityExpression: "[painscore] > 2");
                world.AddNote(pain, "3");
                world.AddNote(worst, "at night");
                world.AddNote(cause, "dressing change");

                var sets = world.Notes.GetAssessmentNotes(world.Series, ReportWorld.Zone);

                Assert.Equal(new[] { "Pain Score", "Cause" }, sets.Single(s => s.Title == "Pain").Data.Select(n => n.Label));
            }
        }
    }
}
