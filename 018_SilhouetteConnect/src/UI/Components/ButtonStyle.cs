/*
 * Declares the visual style choices for buttons and for the shapes of panel edges.
 */
namespace Silhouette.Connect.UI.Components;

public enum ButtonStyle
{
    Grey,
    Blue,
    Disabled,
    Orb
}

public enum PanelStyle
{
    Rounded,
    VerticalLeft,
    VerticalRight,
    HorizontalTop,
    HorizontalBottom
}
