/*
 * Lists the animation choices for IShell.MoveToView, covering scrolls, slides, shrinking and
 * growing.
 */
namespace Silhouette.Connect.UI;

public enum TransitionEffect
{
    None,
    ScrollLeft,
    ScrollRight,
    ScrollUp,
    ScrollDown,
    SlideUp,
    SlideDown,
    Shrink,
	Grow
}
