/*
 * Groups elements as a container; TemplateCollection creates one around each bookmarked Repeat and
 * passes the outer parent through it. Calling any of its layout methods throws
 * NotSupportedException.
 */
using System.Drawing;
using Silhouette.Reports.Framework.Layout.Containers;
using Silhouette.Reports.Framework.Renderer;

namespace Silhouette.Reports.Framework.Layout.Markers
{
	internal class Section : Container
	{
		public override void Draw(IDrawingContext context) {
			throw new System.NotSupportedException();
		}

		public override Size CalculateMinimumSize(IDrawingContext context, Size max) {
			throw new System.NotSupportedException();
		}

		public override Size CalculateActualSize(IDrawingContext context, Size max) {
			throw new System.NotSupportedException();
		}
	}
}
