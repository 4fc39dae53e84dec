/*
 * Lets the transition engine animate int properties: copy reboxes the value, and
 * getIntermediateValue uses Utility.interpolate on the two unboxed ints.
 */
namespace Silhouette.Connect.UI.Transitions
{
    class ManagedType_Int : IManagedType
    {
        public System.Type getManagedType()
        {
            return typeof(int);
        }

        public object copy(object o)
        {
            var iStart = (int)o;
            return iStart;
        }

        public object getIntermediateValue(object start, object end, double dPercentage)
        {
            var iStart = (int)start;
            var iEnd = (int)end;

            return Utility.interpolate(iStart, iEnd, dPercentage);
        }
    }

}
