using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Reports.SingleAssessment.Model;

namespace Silhouette.Reports.SingleAssessment
{
    public partial class ReportNoteDataAccess
    {
        /// <summary>
        /// Builds one note set per attribute set, in the order given, from the attribute values.
        /// </summary>
        /// <param name="series"> The series reported on; image notes get their images and graphs only when it is given.</param>
        /// <param name="assessmentTimeZone"> The assessment time zone.</param>
        /// <param name="sets"> The attribute sets.</param>
        /// <param name="attributeValues"> The values of the notes.</param>
        /// <param name="dateFormat"> The date format.</param>
        /// <param name="fullNotes"> True to list every visible note, false for only the notes that have a value.</param>
        /// <param name="keepImageCapturesAsListOfIds"> True to show an image note's value as its capture ids rather than a count.</param>
        /// <param name="woundId"> The wound whose anatomy variables the visibility expressions may use (the series' wound when not given).</param>
        /// <param name="allNotesFlagDict"> When given, the full notes flag of each set's patient note assessment type, in place of <paramref name="fullNotes"/>.</param>
        /// <returns> The note sets that have at least one note.</returns>
        private List<ReportNoteSet> GetAttributeData<T>(
            Series series,
            DateTimeZone assessmentTimeZone,
            IReadOnlyList<AttributeSet> sets,
            List<T> attributeValues,
            string dateFormat,
            bool fullNotes,
            bool keepImageCapturesAsListOfIds = false,
            Guid? woundId = null,
            IDictionary<Guid, bool> allNotesFlagDict = null)
            where T : IAttribute
        {
            var result = new List<ReportNoteSet>();
            IReadOnlyList<(string VariableName, string Value)> anatomyVariables = this.GetAnatomyVariables(woundId ?? (series != null && series.HasWound ? series.WoundFk : (Guid?)null));

            foreach (AttributeSet set in sets)
            {
                bool setFullNotes = allNotesFlagDict != null
                    ? this.GetFullNotesFlag(set.PatientNoteAssessmentTypeId ?? Guid.Empty, allNotesFlagDict)
                    : fullNotes;

                List<AttributeType> attributeTypes = (set.AttributeTypes ?? new AttributeType[0])
                    .Where(attributeType => attributeType.IsVisible)
                    .OrderBy(attributeType => attributeType.OrderIndex)
                    .ToList();

                // Anatomy variables go in first; the set's own notes override a name they share.
                var variables = new Dictionary<string, object>();
                foreach (var (variableName, value) in anatomyVariables)
                {
                    variables[variableName] = value;
                }

                foreach (KeyValuePair<string, object> variable in this.GetNotesAsVariables(set.Id, attributeTypes, attributeValues))
                {
                    variables[variable.Key] = variable.Value;
                }

                var notes = new List<ReportNote>();
                foreach (AttributeType attributeType in attributeTypes)
                {
                    T attribute = attributeValues.FirstOrDefault(value => value.attributeTypeFk == attributeType.Id);

                    if (attribute == null && !setFullNotes)
                    {
                        continue;
                    }

                    if (!IsNoteVisible(attributeType.VisibilityExpression, variables))
                    {
                        continue;
                    }

                    ReportNote note = CreateReportNote(attributeType, attribute?.FormatValue(attributeType.Row, dateFormat, keepImageCapturesAsListOfIds));

                    if (attribute != null && series != null && attributeType.DataType == AttributeTypeDataType.ImageCapture)
                    {
                        this.AddImageDataToNote(series, note, attribute, assessmentTimeZone, dateFormat);
                    }

                    notes.Add(note);
                }

                if (notes.Count > 0)
                {
                    result.Add(new ReportNoteSet { Title = set.Name, Data = notes.ToArray() });
                }
            }

            return result;
        }

        private IReadOnlyList<(string VariableName, string Value)> GetAnatomyVariables(Guid? woundId)
        {
            Wound wound = woundId.HasValue ? Wound.Load(woundId.Value) : null;
            return wound != null
                ? this.anatomyRepository.GetAnatomyVariables(wound.AnatomyId)
                : Array.Empty<(string, string)>();
        }
    }
}
