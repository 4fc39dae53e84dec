/*
 * Defines the base of every layout element: shared settings such as id, bookmark, visibility
 * expression, alignment and background, plus abstract drawing and measuring that subclasses
 * implement against an IDrawingContext. Align places a measured size within the context bounds
 * according to the alignment settings, and Border uses it to position its framed box.
 */
using System;
using System.Drawing;
using Silhouette.Reports.Framework.Renderer;

namespace Silhouette.Reports.Framework.Layout.Elements
{
	public abstract class Element
	{
		protected Element()
		{
			VerticalAlignment = VerticalAlignment.Top;
			HorizontalAlignment = HorizontalAlignment.Left;
			Background = Color.Empty;
			KeepWithNext = false;
		}

		public string Id { get; set; }
		public string Bookmark { get; set; }
		public bool KeepWithNext { get; set; }
		public string VisibleIf { get; set; }
		public bool AllowBreakAfter { get; set; }

		public HorizontalAlignment HorizontalAlignment { get; set; }
		public VerticalAlignment VerticalAlignment { get; set; }

		public virtual bool DrawingComplete { get; protected set; }
		public Color Background { get; set; }
		public bool BoxFixed { get; set; }

		public abstract void Draw(IDrawingContext context);
		public abstract Size CalculateMinimumSize(IDrawingContext context, Size max);
		public abstract Size CalculateActualSize(IDrawingContext context, Size max);

		public virtual Element FindElementByName(string name)
		{
			return null;
		}

		/// <summary>
		/// Does nothing by default; TemplateCollection calls it with the bound data before applying
		/// attributes.
		/// </summary>
		public virtual void SetData(object data)
		{
		}

		public virtual Size CalculateMinimumSizeWithoutBreaks(IDrawingContext context, Size max)
		{
			return CalculateMinimumSize(context, max);
		}

		/// <summary>
		/// Clamps the size to the bounds first, so an oversize element is cut to fit. E.g. bounds X
		/// 10 width 100 with width 40 centred give X 40 width 40, since (100-40)/2 is 30; odd
		/// leftovers round down.
		/// </summary>
		protected Rectangle Align(IDrawingContext context, Size size)
		{
			Rectangle rect = context.Bounds;

			size.Width = Math.Min(rect.Width, size.Width);
			size.Height = Math.Min(rect.Height, size.Height);

			switch (HorizontalAlignment)
			{
				case HorizontalAlignment.Left:
					rect.Width = size.Width;
					break;

				case HorizontalAlignment.Right:
					rect.X = rect.Right - size.Width;
					rect.Width = size.Width;
					break;

				case HorizontalAlignment.Center:
					rect.X = rect.X + (rect.Width - size.Width) / 2;
					rect.Width = size.Width;
					break;

				default:
					throw new NotSupportedException();
			}


			switch (VerticalAlignment)
			{
				case VerticalAlignment.Top:
					rect.Height = size.Height;
					break;

				case VerticalAlignment.Middle:
					rect.Y = rect.Y + (rect.Height - size.Height) / 2;
					rect.Height = size.Height;
					break;

				case VerticalAlignment.Bottom:
					rect.Y = rect.Bottom - size.Height;
					rect.Height = size.Height;
					break;

				default:
					throw new NotSupportedException();
			}

			return rect;
		}
	}
}
