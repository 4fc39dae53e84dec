/*
 * Describes a managed type that transitions can copy and interpolate between a start and an end
 * value by percentage.
 */
using System;

namespace Silhouette.Connect.UI.Transitions;

internal interface IManagedType
{
    Type getManagedType();
    object copy(object o);
    object getIntermediateValue(object start, object end, double dPercentage);
}
