/*
 * Lets the transition engine animate double properties: copy unboxes and reboxes the value, and
 * getIntermediateValue passes the start value, end value and progress to Utility.interpolate.
 */
namespace Silhouette.Connect.UI.Transitions
{
    class ManagedType_Double : IManagedType
    {
        public System.Type getManagedType()
        {
            return typeof(double);
        }

        public object copy(object o)
        {
            double dStart = (double)o;
            return dStart;
        }

        public object getIntermediateValue(object start, object end, double dPercentage)
        {
            double dStart = (double)start;
            double dEnd = (double)end;

            return Utility.interpolate(dStart, dEnd, dPercentage);
        }
    }

}
