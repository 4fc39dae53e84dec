/*
 * An invisible marker whose drawing only changes the context's bookmark stack: a non-empty Text
 * pushes that text, and a null or empty Text pops the current entry. It needs no minimum space but
 * reports all offered space as its actual size.
 */
using System.Drawing;
using Silhouette.Reports.Framework.Layout.Containers;
using Silhouette.Reports.Framework.Layout.Elements;
using Silhouette.Reports.Framework.Renderer;

namespace Silhouette.Reports.Framework.Layout.Markers
{
	internal class Bookmark : Element
	{
		public Bookmark(string text)
		{
			Background = Color.Red;
			Text = text;
			Box.Fixed.Set(this, true);
		}

		public string Text { get; set; }

		public override void Draw(IDrawingContext context)
		{
			if (string.IsNullOrEmpty(Text))
				context.PopBookmark();
			else
				context.PushBookmark(Text);
		}

		public override Size CalculateActualSize(IDrawingContext context, Size max)
		{
			return max;
		}

		public override Size CalculateMinimumSize(IDrawingContext context, Size max)
		{
			return new Size(0, 0);
		}
	}
}
