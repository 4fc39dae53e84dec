using System;
using Silhouette.Reports.Framework.Layout.Containers;

namespace Silhouette.Reports.Framework.Renderer;

/// <summary>
/// Event arguments for end page event.
/// </summary>
public class PageCompletedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the contents.
    /// </summary>
    public Container Contents { get; }

    /// <summary>
    /// Gets the page number.
    /// </summary>
    public int PageNumber { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PageCompletedEventArgs"/> class.
    /// </summary>
    /// <param name="contents">The contents.</param>
    /// <param name="pageNumber">The page number.</param>
    public PageCompletedEventArgs(Container contents, int pageNumber)
    {
        // Contents holds the elements placed on the completed page. PageNumber is the value passed
        // in by the renderer.
        Contents = contents;
        PageNumber = pageNumber;
    }
}
