/*
 * Lets a view compute its desired size within a given maximum client area.
 */
using System.Drawing;

namespace Silhouette.Connect.UI;

public interface IResizeableShellView
{
    Size CalculateDesiredSize(Size maxClientArea);
}
