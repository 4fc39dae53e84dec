/*
 * Holds the data model that a single-assessment report is rendered from: a root object that
 * gathers the report, patient, wound, assessment, encounter, order and unit sections, most of them
 * carrying sets of labelled notes. Each section's HasNoteData flag is derived from its note sets,
 * which in turn check their notes for values. ReportNoteSet splits its notes into runs of ordinary
 * notes and single image-capture notes for layout. Graph entries carry per-series measurements and
 * convert series dates into the report's time zone.
 */
namespace Silhouette.Reports.SingleAssessment.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Silhouette.Common;
    using Silhouette.Common.Util;
    using DataAccess.DataTypes;
    using DataAccess.Domain;
    using NodaTime;
    using SingleAssessment;
    using Framework.Graphs;

    public class ReportModel
    {
        public ReportGeneral Report { get; set; }
        
        public ReportMeasurementUnits MeasurementUnits { get; set; }

        public ReportPatient Patient { get; set; }

        public ReportWound Wound { get; set; }

        public ReportAssessment Assessment { get; set; }

        public ReportEncounter Encounter { get; set; }

        public ReportOrder Order { get; set; }

        public string DateOfBirthLabel { get; set; }

        public TextTemplateContext Context { get; set; }

        public ReportUnit Unit { get; set; }
    }

    public class ReportAssessment
    {
        public DateTime Date { get; set; }
        
        public IReadOnlyCollection<ReportNoteSet> Notes { get; set; }
        /// <summary>
        /// True only when Notes is non-null and at least one set holds a note with a value; a null
        /// or empty collection gives false because the null-conditional result is compared to true.
        /// </summary>
        public bool HasNoteData => this.Notes?.Any(set => set.HasNoteData) == true;

        public AssessmentSignatureReport Signature { get; set; }
    }

    public class AssessmentSignatureReport
    {
        public DateTime SignedDate { get; set; }

        public string SignedBy { get; set; }
    }

    public class ReportEncounter
    {
        public string EncounterId { get; set; }

        public string EncounterIdLabel { get; set; }
        
        public IReadOnlyCollection<ReportNoteSet> Notes { get; set; }
        public bool HasNoteData => this.Notes?.Any(set => set.HasNoteData) == true;
    }

    public class ReportGeneral
    {
        public string Title { get; set; }

        public DateTime Created { get; set; }
        
        public string CreatedTimeZoneId { get; set; }

        /// <summary>
        /// Holds a reference to a counter object; SingleSessionReport assigns its own counter here
        /// and increments Value on each completed page, so anything reading this property sees the
        /// current page.
        /// </summary>
        public Mutable<int> PageNumber { get; set; }

        public string TimeZone { get; set; }

        public string Context { get; set; }
    }

    public class CoverReport : ReportGeneral
    {
        public Silhouette.Reports.ProgressNote.ProgressNoteReportDto ProgressNote { get; set; }

        public ReportNoteSet[] ReportTitles { get; set; }
    }

    public class ReportGraph
    {
        public Guid CurrentAssessment { get; set; }

        public DateTimeZone ReportTimeZone { get; set; }

        public string DateFormat { get; set; }

        /// <summary>
        /// One entry per series; each entry reads its values from the measurement record it wraps.
        /// </summary>
        public List<GraphMeasurements> Measurements { get; set; }

        public ReportGraphType Type { get; set; }

        public MeasurementUnit Units { get; set; }

        /// <summary>
        /// Converts the zoned date to an instant, views it in ReportTimeZone and drops the offset.
        /// For example, 09:00 at UTC+0 becomes 19:00 when the report zone is UTC+10. ReportTimeZone
        /// must be set before this is called.
        /// </summary>
        public DateTime GetAssessmentDateInReportTimeZone(ZonedDateTime assessmentDate)
        {
            return assessmentDate.ToInstant().InZone(ReportTimeZone).ToDateTimeUnspecified();
        }
    }

    public class ReportGraphGroup
    {
        public IReadOnlyCollection<ReportGraph> Graphs { get; set; }
    }

    public class ReportImage
    {
        public Guid Id { get; set; }

        public DateTime Date { get; set; }

        public double? Area { get; set; }
        public double? IslandArea { get; set; }
        public double? Perimeter { get; set; }
        public double? Volume { get; set; }
        public double? AverageDepth { get; set; }
        public double? MaximumDepth { get; set; }

        public IReadOnlyCollection<AxisMeasurement> AxisRulers { get; set; }
        public IReadOnlyCollection<object> CustomRulers { get; set; }

        public bool ShowArea { get; set; }
        public bool ShowIslandArea { get; set; }
        public bool ShowPerimeter { get; set; }
        public bool ShowVolume { get; set; }
        public bool ShowMeanDepth { get; set; }
        public bool ShowMaxDepth { get; set; }
        
        public bool ShowAxes { get; set; }
        public bool ShowRulers { get; set; }
    }

    public class ReportImageGroup
    {
        public IReadOnlyCollection<ReportImage> Images { get; set; }
    }

    public class ReportMeasurementUnits
    {
        public MeasurementUnit AreaUnits { get; set; }
        public MeasurementUnit DepthUnits { get; set; }
        public MeasurementUnit LengthUnits { get; set; }
        public MeasurementUnit VolumeUnits { get; set; }
    }

    public class ReportNote
    {
        public Guid AttributeTypeId { get; set; }

        public string Label { get; set; }

        public object Value { get; set; }
        /// <summary>
        /// A note counts as having data whenever Value is non-null, so an empty string or a zero
        /// still counts.
        /// </summary>
        public bool HasValue => this.Value != null;

        public string VariableName { get; set; }

        public AttributeTypeDataType Type { get; set; }

        public ReportNoteMeasurementSummary Measurements { get; set; }

        public IReadOnlyCollection<ReportGraphGroup> GraphGroups { get; set; }

        public IReadOnlyCollection<ReportImageGroup> ImageGroups { get; set; }

        public bool IsAssessment { get; set; }
    }

    public class ReportNoteGroup
    {
        public ReportNote[] Data { get; }
        public bool Image { get; }
        public bool NotImage => !this.Image;

        public ReportNoteGroup(ReportNote[] data, bool image)
        {
            // A null array is replaced by an empty one, so Data is never null.
            this.Data = data ?? new ReportNote[] { };
            this.Image = image;
        }
    }

    public class ReportNoteMeasurementSummary
    {
        public double? Area { get; set; }
        public double? AreaReductionPercent { get; set; }
        public int? AreaReductionDays { get; set; }
        public bool IsReduction { get; set; }
        public bool IsBaseline { get; set; }
        public double? IslandArea { get; set; }
        public double? Perimeter { get; set; }
        public double? Volume { get; set; }
        public double? MeanDepth { get; set; }
        public double? MaxDepth { get; set; }
        public double? Length { get; set; }
        public double? Width { get; set; }
        public double? Ruler { get; set; }

        public bool ShowArea { get; set; }

        public bool ShowAreaReduction { get; set; }

        public bool ShowIslandArea { get; set; }

        public bool ShowPerimeter { get; set; }

        public bool ShowVolume { get; set; }

        public bool ShowMeanDepth { get; set; }

        public bool ShowMaxDepth { get; set; }

        public bool ShowAxes { get; set; }

        public bool ShowRulers { get; set; }
    }

    public class ReportNoteSet
    {
        /// <summary>
        /// False when Data is null or when no note has a value.
        /// </summary>
        public bool HasNoteData => this.Data?.Any(note => note.HasValue) == true;

        public ReportNote[] Data { get; set; }

        /// <summary>
        /// Computed again on every read, starting at index 0 with a fresh accumulator; a null Data
        /// is treated as empty and yields no groups.
        /// </summary>
        public ReportNoteGroup[] GroupedData => this.GroupData(this.Data ?? new ReportNote[] { }, 0, new List<ReportNoteGroup>());

        public string Title { get; set; }

        /// <summary>
        /// Scans from current for the next image-capture note. The notes before it, if any, form
        /// one group, the image note forms its own group, and the method recurses just past the
        /// image. When no image remains, the rest form a final group and the recursion ends.
        /// Example: [text A, text B, image C, text D] yields [A, B], [C], [D]; two adjacent images
        /// each get their own group, and an empty input yields no groups.
        /// </summary>
        private ReportNoteGroup[] GroupData(ReportNote[] input, int current, List<ReportNoteGroup> accumulator)
        {
            if (current == -1 || current >= input.Length)
            {
                return accumulator.ToArray();
            }

            for (int i = current; i < input.Length; i++)
            {
                var inputNote = input[i];
                if (inputNote.Type == AttributeTypeDataType.ImageCapture)
                {
                    // Takes the notes between current and the image; none of them is an image,
                    // because the loop would have stopped on it earlier.
                    var nonImageNotes = input.Skip(current).Take(i - current).ToArray();
                    if (nonImageNotes.Any())
                    {
                        accumulator.Add(new ReportNoteGroup(nonImageNotes, nonImageNotes[0].Type == AttributeTypeDataType.ImageCapture));
                    }

                    // Add the image note as a group of 1
                    accumulator.Add(new ReportNoteGroup(new[] { inputNote }, image: true));
                    return this.GroupData(input, i + 1, accumulator);
                }
            }

            // Reached only when no image note lies at or after current, and current is below
            // input.Length, so group has at least one element and group[0] can be read.
            var group = current == 0 ? input : input.Skip(current).ToArray();
            var isImage = group[0].Type == AttributeTypeDataType.ImageCapture;
            accumulator.Add(new ReportNoteGroup(group, isImage));

            // Passing input.Length makes the next call meet the end condition and return the
            // accumulated groups.
            return this.GroupData(input, input.Length, accumulator);
        }
    }

    public class ReportOrder
    {
        public string OrderId { get; set; }
        public string Description { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime ScheduledDate { get; set; }
        public int? MaxAssessments { get; set; }

        public IReadOnlyCollection<ReportNoteSet> Notes { get; set; }
        public bool HasNoteData => this.Notes?.Any(set => set.HasNoteData) == true;
    }

    public class ReportPatient
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string LongName { get; set; }
        public string IdLabel { get; set; }
        public string Id { get; set; }
        public string DateOfBirth { get; set; }

        public IReadOnlyCollection<ReportNoteSet> Notes { get; set; }
        public bool HasNoteData => this.Notes?.Any(set => set.HasNoteData) == true;
    }

    public class ReportUnit
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public sealed class ReportWound
    {
        public string Label { get; set; }
        public string Description { get; set; }

        public IReadOnlyCollection<ReportNoteSet> Notes { get; set; }
        public bool HasNoteData => this.Notes?.Any(set => set.HasNoteData) == true;
    }
}
