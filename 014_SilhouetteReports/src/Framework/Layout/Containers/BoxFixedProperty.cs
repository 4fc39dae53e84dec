namespace Silhouette.Reports.Framework.Layout.Containers
{
    using Silhouette.Reports.Framework.Layout.Elements;

    // This is a syntactic sugar class, this class is referenced in the
    // Box class, and child object will reference the 'Fixed' property which
    // will route through the BoxFixedProperty.Get and BoxFixedProperty.Set methods
    // within this class
    public class BoxFixedProperty<T>
    {
        /// <summary>
        /// Stores the flag on the element itself, so the type parameter has no effect.
        /// </summary>
        public bool Get(Element e)
        {
            return e.BoxFixed;
        }

        public void Set(Element e, bool value)
        {
            e.BoxFixed = value;
        }
    }
}
