/*
 * Frames one optional child with coloured bands whose widths come from Thickness. Measuring gives
 * the child the space left after subtracting the bands, then adds the bands back to the child's
 * size. Drawing repeats that measurement, aligns the framed box in the context, draws the child in
 * the inner area through its own child context, then paints the four bands. Drawing is complete
 * when the child is, or at once when there is no child.
 */
using System.Drawing;
using Silhouette.Reports.Framework.Layout.Containers;
using Silhouette.Reports.Framework.Renderer;

namespace Silhouette.Reports.Framework.Layout.Elements
{
	public class Border : Element
	{
		public Border()
		{
			// Replaces Element's top-left default with centred alignment.
			Stroke = Color.LightGray;
			HorizontalAlignment = HorizontalAlignment.Center;
			VerticalAlignment = VerticalAlignment.Middle;
		}

		public Element Child { get; set; }
		public Thickness Thickness { get; set; }
		public Color Stroke { get; set; }

		public override bool DrawingComplete
		{
			get { return Child?.DrawingComplete ?? true; }
			protected set { }
		}

		public override void Draw(IDrawingContext context)
		{
			Size available = new Size(context.Width - Thickness.Left - Thickness.Right,
				context.Height - Thickness.Top - Thickness.Bottom);

			Size size = Size.Empty;

			if (Child != null)
				size = Child.CalculateActualSize(context, available);

			// E.g. a 50x20 child with every side 2 gives a 54x24 framed box.
			Size d = new Size(size.Width + Thickness.Left + Thickness.Right,
				size.Height + Thickness.Top + Thickness.Bottom);

			Rectangle area = Align(context, d);

			// Shrinks the aligned box to the inner area for the child; the steps after the child
			// draws undo this, so the bands use the outer box.
			area.Offset(Thickness.Left, Thickness.Top);
			area.Width -= Thickness.Left + Thickness.Right;
			area.Height -= Thickness.Top + Thickness.Bottom;

			if (Child != null)
			{
				using (IDrawingContext childContext = context.CreateDrawingContext(area, Child.Bookmark))
					Child.Draw(childContext);
			}

			area.Width += Thickness.Left + Thickness.Right;
			area.Height += Thickness.Top + Thickness.Bottom;
			area.Offset(-Thickness.Left, -Thickness.Top);

			// Top and bottom bands span the full width and side bands the full height, so the
			// corners are painted twice in Stroke.
			if (Thickness.Top > 0)
				context.DrawRectangle(new Rectangle(area.Left, area.Top, area.Width, Thickness.Top), Stroke, Color.Empty, 0);

			if (Thickness.Bottom > 0)
				context.DrawRectangle(new Rectangle(area.Left, area.Bottom - Thickness.Bottom, area.Width, Thickness.Bottom), Stroke, Color.Empty, 0);

			if (Thickness.Left > 0)
				context.DrawRectangle(new Rectangle(area.Left, area.Top, Thickness.Left, area.Height), Stroke, Color.Empty, 0);

			if (Thickness.Right > 0)
				context.DrawRectangle(new Rectangle(area.Right - Thickness.Right, area.Top, Thickness.Right, area.Height), Stroke, Color.Empty, 0);
		}

		public override Size CalculateActualSize(IDrawingContext context, Size max)
		{
			Size available = new Size(max.Width - Thickness.Left - Thickness.Right,
				max.Height - Thickness.Top - Thickness.Bottom);

			Size size = new Size(0, 0);

			if (Child != null)
				size = Child.CalculateActualSize(context, available);

			return new Size(size.Width + Thickness.Left + Thickness.Right,
				size.Height + Thickness.Top + Thickness.Bottom);
		}

		public override Size CalculateMinimumSize(IDrawingContext context, Size max)
		{
			Size size = new Size(0, 0);

			if (Child != null)
				size = Child.CalculateMinimumSize(context, max);

			return new Size(size.Width + Thickness.Left + Thickness.Right,
				size.Height + Thickness.Top + Thickness.Bottom);
		}
	}
}
