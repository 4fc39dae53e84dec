/*
 * Holds one loaded assessment type version together with its attribute sets and timeline
 * summaries, and finds attribute types across every set. The flat list of attribute types is built
 * from Sets once, on first access, and reused after that. If a set's AttributeTypes is replaced
 * after that first read, the flat list does not pick up the change.
 */
#pragma warning disable

namespace Silhouette.DataAccess.AttributeData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using DataTypes;
    using Domain;
    using log4net;
    using Repositories;

    public class AssessmentTypeData
    {
        /// <summary>
        /// Backing for AttributeTypes. It is filled on first read with all sets' attribute types,
        /// in Sets order and then each set's own order.
        /// </summary>
        private readonly Lazy<List<AttributeType>> attributeTypes;

        public AssessmentTypeVersion AssessmentTypeVersion { get; }
        public IReadOnlyList<AttributeSet> Sets { get; }
        public IReadOnlyList<TimelineSummary> TimelineSummaries { get; }

        public IReadOnlyList<AttributeType> AttributeTypes => attributeTypes.Value;

        /// <summary>
        /// Each Try method scans the flat list in order and returns the first match. A duplicate id
        /// or key therefore resolves to the one in the earliest set.
        /// </summary>
        public bool TryGetAttributeType(Guid attributeTypeId, out AttributeType attributeType)
        {
            attributeType = AttributeTypes.FirstOrDefault(t => t.Id == attributeTypeId);
            return attributeType != null;
        }

        public bool TryGetAttributeTypeByAttributeTypeKey(Guid attributeTypeKey, out AttributeType attributeType)
        {
            attributeType = AttributeTypes.FirstOrDefault(t => t.AttributeTypeKey == attributeTypeKey);
            return attributeType != null;
        }

        public bool TryGetAttributeTypeByVariableName(string variableName, out AttributeType attributeType)
        {
            // Uses an ordinal, case-insensitive comparison, so "Weight" matches an attribute type
            // whose VariableName is "WEIGHT".
            attributeType = AttributeTypes.FirstOrDefault(t => string.Equals(t.VariableName, variableName, StringComparison.OrdinalIgnoreCase));
            return attributeType != null;
        }

        public AssessmentTypeData(AssessmentTypeVersion assessmentType, IReadOnlyList<AttributeSet> sets, IReadOnlyList<TimelineSummary> timelineSummaries)
        {
            AssessmentTypeVersion = assessmentType ?? throw new ArgumentNullException(nameof(assessmentType));
            Sets = sets ?? throw new ArgumentNullException(nameof(sets));
            TimelineSummaries = timelineSummaries ?? throw new ArgumentNullException(nameof(timelineSummaries));
            // The Lazy delegate reads Sets only when AttributeTypes is first used. That first read
            // fixes the flattened contents.
            attributeTypes = new Lazy<List<AttributeType>>(() => Sets.SelectMany(set => set.AttributeTypes).ToList());
        }
    }
}
