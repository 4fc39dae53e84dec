/*
 * Pairs an attribute type key with an assessment id, both Guids.
 */
using System;

// ReSharper disable CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    public class AttributeTypeAssessment
    {
        public Guid AttributeTypeKey { get; set; }
        public Guid AssessmentId { get; set; }
    }
}
