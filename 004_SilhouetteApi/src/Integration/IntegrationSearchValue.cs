/*
 * Holds one identifier search term: an attribute type key and a text value.
 */
using System;

namespace Silhouette.Api.Integration
{
    public sealed class IntegrationSearchValue
    {
        public Guid AttributeTypeKey { get; set; }

        public string Value { get; set; }
    }
}
