/*
 * Adds attribute values to a caller's variables dictionary: plain values as strings, and image
 * captures through an image count, outlines and rulers.
 */
using System.Collections.Generic;

namespace Silhouette.DataAccess.Domain
{
    public interface IAttributeExpressionMapper
    {
        void Add(IDictionary<string, object> variables, AttributeType attributeType, string value);
        
        void AddImageCapture(IDictionary<string, object> variables, AttributeType attributeType, int imageCount, IReadOnlyList<Outline> outlines, IReadOnlyList<Ruler> rulers);
    }
}
