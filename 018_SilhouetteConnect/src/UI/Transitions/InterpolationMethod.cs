/*
 * Lists the interpolation curves: linear, accelerating, decelerating, or easing at both ends.
 */
namespace Silhouette.Connect.UI.Transitions;

public enum InterpolationMethod
{
    Linear,
    Accleration,
    Deceleration,
    EaseInEaseOut
}
