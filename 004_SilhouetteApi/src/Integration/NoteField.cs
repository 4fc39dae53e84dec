/*
 * One field of an integration note: metadata copied from an attribute type, a string Value, an
 * optional unit id and lookup options. A new field starts with an empty Lookups list, so code
 * adding options right after construction needs no null check.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.Integration
{
    public class NoteField
    {
        public NoteField()
        {
            Lookups = new List<NoteFieldLookup>();
        }
        public Guid AttributeTypeId { get; set; }
        public Guid AttributeTypeKey { get; set; }
        public string Name { get; set; }
        public string Variable { get; set; }
        public AttributeTypeDataType Type { get; set; }
        public bool IsRequired { get; set; }
        public bool IsIdentifier { get; set; }
        public decimal? MinLength { get; set; }
        public decimal? MaxLength { get; set; }
        public string Value { get; set; }

        public Guid? UnitId { get; set; }
        public List<NoteFieldLookup> Lookups { get; set; }
    }
}
