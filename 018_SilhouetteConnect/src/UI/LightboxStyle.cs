/*
 * Lists the style choices passed to IShell.ShowLightbox when a view is shown.
 */
namespace Silhouette.Connect.UI;

public enum LightboxStyle
{
    Query,
    Task,
    TaskWithLeftBleed,
    FullScreen
}
