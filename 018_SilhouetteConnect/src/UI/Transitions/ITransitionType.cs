/*
 * On each timer call, reports the percentage reached for the given time and whether the transition
 * has completed.
 */
namespace Silhouette.Connect.UI.Transitions;

public interface ITransitionType
{
    void onTimer(int iTime, out double dPercentage, out bool bCompleted);
}
