/*
 * Order search result rows holding the order, encounter and patient ids. Note values are kept by
 * attribute type as raw database strings, in a list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess.DataTypes
{
    public class OrderSearchResultRow
    {
        public Guid OrderId { get; set; }

        public Guid EncounterId { get; set; }

        public Guid PatientId { get; set; }

        public List<AttributeValue> Notes { get; } = new List<AttributeValue>();
    }

    public class AttributeValue
    {
        public Guid AttributeTypeId { get; set; }

        public string DbValue { get; set; }
    }
}
