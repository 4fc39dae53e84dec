/*
 * Carries one selectable lookup option for an attribute, filled by AttributeMapper from an
 * AttributeLookup, including its display order and key.
 */
using System;

namespace Silhouette.Api.AssessmentDefinitions.Dtos
{
    public class AttributeLookupDto
    {
        public Guid Id { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
        public int OrderIndex { get; set; }
        public string Code { get; set; }
        public Guid AttributeLookupKey { get; set; }
        public bool IsActiveWoundState { get; set; }
    }
}
