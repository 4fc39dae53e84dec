/*
 * Lets the transition engine animate float properties the same way. Start and end must be boxed
 * floats, because unboxing a boxed double as float throws.
 */
namespace Silhouette.Connect.UI.Transitions
{
    class ManagedType_Float : IManagedType
    {
        public System.Type getManagedType()
        {
            return typeof(float);
        }

        public object copy(object o)
        {
            float fStart = (float)o;
            return fStart;
        }

        public object getIntermediateValue(object start, object end, double dPercentage)
        {
            float fStart = (float)start;
            float fEnd = (float)end;

            return Utility.interpolate(fStart, fEnd, dPercentage);
        }
    }

}
