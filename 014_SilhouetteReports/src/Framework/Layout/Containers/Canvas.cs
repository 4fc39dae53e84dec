/*
 * Draws each child at an offset read from per-element left and top stores, sized to the child's
 * own minimum size. Its minimum size is the furthest right and bottom edge reached by any child.
 * Unlike Box, it draws and measures every child, whether complete or not.
 */
namespace Silhouette.Reports.Framework.Layout.Containers
{
    using Silhouette.Reports.Framework.Layout.Elements;
    using Silhouette.Reports.Framework.Renderer;

    public class Canvas : Container
    {
        public Canvas()
        {
        }

        /// <summary>
        /// Static, so one pair of offset stores serves every Canvas; an element with no stored
        /// offset sits at 0.
        /// </summary>
        private static BoundProperty<int> left = new BoundProperty<int>(0);

        private static BoundProperty<int> top = new BoundProperty<int>(0);

        public override void Draw(IDrawingContext context)
        {
            context.DrawRectangle(context.Bounds, this.Background, System.Drawing.Color.Empty, 0);
            
            int count = this.Children.Count;
            for (int i = 0; i < count; ++i)
            {
                var child = this.Children[i];
                // The child is measured against the whole canvas bounds, not the room left after
                // its offset.
                var childSize = child.CalculateMinimumSize(context, context.Bounds.Size);

                int childLeft = left.Get(child);
                int childTop = top.Get(child);

                using (var ctx = context.CreateDrawingContext(new System.Drawing.Rectangle(childLeft, childTop, childSize.Width, childSize.Height), child.Bookmark))
                {
                    child.Draw(ctx);
                }
            }
        }

        public override System.Drawing.Size CalculateActualSize(IDrawingContext context, System.Drawing.Size max)
        {
            return max;
        }

        public override System.Drawing.Size CalculateMinimumSize(IDrawingContext context, System.Drawing.Size max)
        {
            int calculatedWidth = 0;
            int calculatedHeight = 0;

            foreach (var child in this.Children)
            {
                var size = child.CalculateMinimumSize(context, max);
                int childLeft = left.Get(child);
                int childTop = top.Get(child);

                // Example: a child at left 10 with width 50 reaches 60.
                calculatedWidth = System.Math.Max(calculatedWidth, childLeft + size.Width);
                calculatedHeight = System.Math.Max(calculatedHeight, childTop + size.Height);
            }

            return new System.Drawing.Size(calculatedWidth, calculatedHeight);
        }
    }
}
