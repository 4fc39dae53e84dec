/*
 * Keeps a value per Element, keyed by the element reference: Get returns the stored value or, for
 * an element never passed to Set, the default given to the constructor; Set replaces any earlier
 * value.
 */
namespace Silhouette.Reports.Framework.Layout.Containers
{
    using System.Collections.Generic;
    using Silhouette.Reports.Framework.Layout.Elements;

    public class BoundProperty<T>
    {
        private T defaultValue;

        private Dictionary<Element, T> values = new Dictionary<Element, T>();

        public BoundProperty(T defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        public T Get(Element e)
        {
            if (this.values.ContainsKey(e))
            {
                return this.values[e];
            }

            return this.defaultValue;
        }

        public void Set(Element e, T value)
        {
            this.values[e] = value;
        }
    }
}
