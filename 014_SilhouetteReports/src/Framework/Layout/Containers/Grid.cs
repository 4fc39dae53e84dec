using System;
using System.Drawing;
using System.Windows.Forms;
using Debug = System.Diagnostics.Debug;

using Silhouette.Reports.Framework.Renderer;

namespace Silhouette.Reports.Framework.Layout.Containers
{
    /// <summary>
    /// Displays a collection of other elements in a grid formation.
    /// </summary>
    public class Grid : Container
    {
        /*============================================================================
        ** Public properties
        ============================================================================*/

        /// <summary>
        /// Gets or sets a value indicating whether or not items are aligned by 
        /// rows or columns.
        /// </summary>
        /// <value>
        /// Indication of how to align the items.
        /// </value>
        public Orientation Orientation { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of items to put together by rows or columns.
        /// This setting can be used to control the number of rows or columns in a grid.
        /// </summary>
        /// <value>
        /// The maximum number of items to put together by rows or columns.
        /// </value>
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets the amount of space to put between cells in the grid.
        /// </summary>
        /// <value>
        /// The amount of space to put between cells in the grid.
        /// </value>
        public int Gap { get; set; }

        /*============================================================================
        ** Constructors
        ============================================================================*/

        /// <summary>
        /// Initializes a new instance of the <see cref="Grid"/> class.
        /// </summary>
        public Grid()
            : this(Orientation.Horizontal, 2, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Grid"/> class.
        /// </summary>
        /// <param name="orientation">The alignment of the items.</param>
        public Grid(Orientation orientation)
            : this(orientation, 2, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Grid"/> class.
        /// </summary>
        /// <param name="orientation">The alignment of the items.</param>
        /// <param name="length">The maximum number of items in each row or column.</param>
        public Grid(Orientation orientation, int length)
            : this(orientation, length, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Grid"/> class.
        /// </summary>
        /// <param name="orientation">The alignment of the items.</param>
        /// <param name="length">The maximum number of items in each row or column.</param>
        /// <param name="gap">The amount of blank space between cells of the grid.</param>
        public Grid(Orientation orientation, int length, int gap)
        {
            // Length is used as a divisor in both Draw and CalculateMinimumSize, so it must be
            // positive.
            Orientation = orientation;
            Length = length;
            Gap = gap;
        }

        /*============================================================================
        ** Public methods
        ============================================================================*/

        /// <summary>
        /// Draws all elements within the container.
        /// </summary>
        /// <param name="context">The context used to draw the container.</param>
        public override void Draw(IDrawingContext context)
        {
            /* Clear the entire area. */
            context.DrawRectangle(context.Bounds, Background, Color.Empty, 0);

            /* Calculate how big to make the cells. */
            int numGroups = (Children.Count + Length - 1) / Length;
            // Ceiling division: 5 children with Length 2 give 3 groups. With no children there is
            // nothing to lay out beyond clearing the background.
            if (numGroups == 0)
                return;

            // Horizontal fills each row left to right, Length cells per row, and sizes rows to
            // their content. Vertical fills each column top to bottom and splits the area evenly.
            if (Orientation == Orientation.Horizontal)
            {
                /* Children will be arranged horizontally by groups of Length. */

                /* Calculate the largest height necessary for each group's width. */
                var childRegion = new Rectangle(0, 0, (context.Width - (Length - 1) * Gap) / Length, 0);
                // Cell width is fixed for the whole grid: a width of 500 with Length 2 and Gap 10
                // gives (500 - 10) / 2 = 245.
                for (int group = 0; group < numGroups; ++group)
                {
                    // Each row is measured on its own, so a tall cell only stretches its own row.
                    childRegion.Height = 0;
                    for (int col = 0; col < Length; ++col)
                    {
                        int index = group * Length + col;
                        // The last group may be short, so slots past the end of Children are
                        // skipped.
                        if (index < Children.Count)
                        {
                            var child = Children[index];
                            var size = child.CalculateMinimumSize(context, 
                                new Size(childRegion.Width, context.Bounds.Height));
                            // The row height is the tallest child's minimum height at the cell
                            // width, so every cell in the row shares that height.
                            childRegion.Height = Math.Max(childRegion.Height, size.Height);
                        }
                    }

                    /* The size of this row has been determined.  Draw the children. */
                    for (int col = 0; col < Length; ++col)
                    {
                        int index = group * Length + col;
                        if (index < Children.Count)
                        {
                            var child = Children[index];
                            // Children are drawn only after the whole row is measured, so every
                            // cell in the row gets the final height.
                            using (IDrawingContext childContext = context.CreateDrawingContext(childRegion, child.Bookmark))
                                child.Draw(childContext);
                        }
                        // X advances even for empty slots, so a short last row stays aligned with
                        // the columns above it.
                        childRegion.X += childRegion.Width + Gap;
                    }

                    // Rows are stacked with no Gap between them; Gap applies only between cells in
                    // a row.
                    childRegion.Y += childRegion.Height;
                    childRegion.X = 0;
                }
            }
            else
            {
                /* Children will be arranged vertically by groups of Length. */
                var childRegion = new Rectangle(0, 0, context.Width / numGroups, context.Height / Length);
                // Columns get Width / numGroups and cells get Height / Length, with no Gap. Child
                // minimum sizes are not consulted, so content may be clipped to the cell.
                for (int row = 0; row < numGroups; ++row)
                {
                    for (int col = 0; col < Length; ++col)
                    {
                        int index = row * Length + col;
                        if (index < Children.Count)
                        {
                            var child = Children[index];
                            using (IDrawingContext childContext = context.CreateDrawingContext(childRegion, child.Bookmark))
                                child.Draw(childContext);
                        }
                        // Y advances even for empty slots, which only matters in the last, short
                        // column.
                        childRegion.Y += childRegion.Height;
                    }

                    childRegion.X += childRegion.Width;
                    childRegion.Y = 0;
                }
            }
        }

        /// <summary>
        /// Calculates the size of the element considering the given drawing context and 
        /// constraints. The element should be sized to draw to its maximum when possible.
        /// This method can be called many times.
        /// </summary>
        /// <returns>The actual size of the element.</returns>
        /// <param name="context">The context used to draw the container.</param>
        /// <param name="max">The maximum size for the element.</param>
        public override Size CalculateActualSize(IDrawingContext context, Size max)
        {
            /* This is a container so expand more and more. */
            return max;
        }

        /// <summary>
        /// Calculates the minimum size of the element considering the given 
        /// constraints.  The element should be sized to draw to its maximum when possible.  
        /// This method can be called many times.
        /// </summary>
        /// <returns>The minimum size of the element.</returns>
        /// <param name="context">The context used to draw the container.</param>
        /// <param name="max">The maximum size for the element.</param>
        public override Size CalculateMinimumSize(IDrawingContext context, Size max)
        {
            int width = 0;
            int height = 0;

            // Uses the same ceiling division as Draw, so Length must be positive here too.
            int numGroups = (Children.Count + Length - 1) / Length;
            if (Orientation == Orientation.Horizontal)
            {
                /* We will need enough width or height to accommodate numGroups
                 * groups.  Within each group, the children are placed side by
                 * side horizontally.  The width for the element is the combined
                 * width of the widest row.  The height for the element is the combined
                 * height of all rows. */
                for (int group = 0; group < numGroups; ++group)
                {
                    /* Calculate the height necessary to fit the children horizontally. */
                    int curHeight = 0;
                    int curWidth = 0;
                    for (int groupIndex = 0; groupIndex < Length; ++groupIndex)
                    {
                        int index = group * Length + groupIndex;
                        var childSize = new Size(0, 0);
                        // Empty slots in a short last group add zero width and height.
                        if (index < Children.Count)
                        {
                            var child = Children[index];
                            // Each child is measured at an equal share of the width, without
                            // subtracting Gap.
                            childSize = child.CalculateMinimumSize(context, new Size(max.Width / Length, max.Height));
                        }
                        // Width adds up the children in this row; the widest row is kept below.
                        curWidth += childSize.Width;
                        if (childSize.Height > curHeight)
                            curHeight = childSize.Height;
                    }
                    width = Math.Max(width, curWidth);
                    // Height is the sum of the tallest child in each row.
                    height += curHeight;
                }
            }
            else
            {
                /* The children are placed on top of each other.  The width for
                 * the element is the maximum width of all children.  The height
                 * for the element is the combined height of all children. */
                int curWidth = 0;
                int curHeight = 0;
                foreach (var child in Children)
                {
                    // Every child is measured against the full max size, and Length plays no part
                    // in this branch.
                    Size childSize = child.CalculateMinimumSize(context, max);
                    curHeight += childSize.Height;
                    if (childSize.Width > curWidth)
                        curWidth = childSize.Width;
                }

                width = curWidth;
                height = curHeight;
            }

            return new Size(width, height);
        }
    }
}
