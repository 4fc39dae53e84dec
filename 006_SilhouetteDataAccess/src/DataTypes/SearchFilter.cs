/*
 * Pairs an attribute type key with from and to string values for searching.
 */
using System;

namespace Silhouette.DataAccess.DataTypes
{
    public class SearchFilter
    {
        public Guid AttributeTypeKey { get; set; }

        public string ValueFrom { get; set; }

        public string ValueTo { get; set; }
    }
}
