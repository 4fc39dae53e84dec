/*
 * Lays out the not-yet-complete children of a container in one row or one column and draws each
 * into its own sub-context. Children marked Fixed get their measured size, and the rest split the
 * leftover space evenly, with rounding remainders settled on the last non-fixed child. In a
 * column, Draw stops after the first fixed child that overflows the available height. When any
 * child allows a break after it, fixed children are held back until a break point that still fits.
 * The two public minimum-size methods share CalculateMinimumSizeImpl and differ only in the
 * ignoreBreaks flag and the child measurement they pass.
 */
namespace Silhouette.Reports.Framework.Layout.Containers
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Silhouette.Reports.Framework.Layout.Elements;
    using Silhouette.Reports.Framework.Renderer;

    public class Box : Container
    {
        public Box()
        {
            this.Orientation = Orientation.Vertical;
        }

        // Set if this child, should not expand
        public static BoxFixedProperty<bool> Fixed { get; } = new BoxFixedProperty<bool>();

        public Orientation Orientation { get; set; }

        /// <summary>
        /// Lower bound on the cross-axis of the minimum size: CalculateMinimumSizeImpl applies it
        /// to the width of a vertical box but to the height of a horizontal one.
        /// </summary>
        public int MinimumWidth { get; set; }

        public override void Draw(IDrawingContext context)
        {
            // The background is filled across the whole bounds before any child draws, so children
            // paint over it.
            context.DrawRectangle(context.Bounds, this.Background, System.Drawing.Color.Empty, 0);

            // Only children whose DrawingComplete is still false are counted, laid out or drawn
            // here, so a repeat call handles just the children left unfinished.
            int numChildren = this.Children.Count(x => !x.DrawingComplete);
            int numFixed = this.Children.Count(x => !x.DrawingComplete && Fixed.Get(x));

            // Revert back to the standard layout manager mode if no items are fixed size
            if (numFixed == numChildren)
            {
                // With every remaining child fixed, zeroing numFixed keeps the divisor numChildren
                // - numFixed at numChildren instead of zero when fixed children are measured in a
                // row.
                numFixed = 0;
            }

            if (this.Orientation == Orientation.Horizontal)
            {
                var childSize = new Dictionary<Element, Size>();

                int numNonFixed = 0;
                int usedWidth = 0;
                Element lastNonFixedChild = null;

                foreach (var child in this.Children.Where(x => !x.DrawingComplete))
                {
                    if (Fixed.Get(child))
                    {
                        // A fixed child in a row is measured against an equal share of the width:
                        // 300 wide with 3 remaining children and 1 fixed gives each a cap of 150,
                        // while 3 fixed gives 100.
                        var max = new Size(context.Width / (numChildren - numFixed), context.Height);
                        var minsz = child.CalculateMinimumSize(context, max);
                        childSize[child] = minsz;
                        usedWidth += minsz.Width;
                    }
                    else
                    {
                        lastNonFixedChild = child;
                        numNonFixed++;
                    }
                }

                int nonFixedChildWidth = 0;
                int nonFixedExtra = 0;
                int gap = 0;

                if (numNonFixed > 0)
                {
                    // The leftover width is divided evenly, and nonFixedExtra is the integer
                    // remainder.
                    nonFixedChildWidth = (context.Width - usedWidth) / numNonFixed;
                    nonFixedExtra = (context.Width - usedWidth) - (nonFixedChildWidth * numNonFixed);

                    gap = 0;

                    // These are the number of gaps between child items
                    if (numNonFixed > 1)
                    {
                        gap = nonFixedExtra / (numNonFixed - 1);
                    }

                    // Every non-fixed child later gets gap added and the last one also gets
                    // nonFixedExtra, so subtracting gap per child keeps the total equal to the
                    // leftover. Example: 205 left over for 2 children gives 102 each, remainder 1,
                    // gap 1, extra -1, so the widths are 103 and 102.
                    nonFixedExtra -= gap * numNonFixed;
                }

                // Children are placed left to right from x 0, each at the full context height, and
                // X advances by the width actually used.
                var childRegion = new Rectangle(0, 0, 0, context.Height);

                foreach (var child in this.Children.Where(x => !x.DrawingComplete))
                {
                    if (Fixed.Get(child))
                    {
                        var size = childSize[child];
                        childRegion.Width = size.Width;
                    }
                    else
                    {
                        childRegion.Width = nonFixedChildWidth;
                    }

                    // lastNonFixedChild is null when every child is fixed, so in that case no
                    // child takes the remainder.
                    if (child == lastNonFixedChild)
                    {
                        childRegion.Width += nonFixedExtra;
                    }

                    if (!Fixed.Get(child))
                    {
                        childRegion.Width += gap;
                    }

                    // Each child draws into a context created for its own region with its
                    // bookmark, and that context is disposed as soon as the child has drawn.
                    using (var ctx = context.CreateDrawingContext(childRegion, child.Bookmark))
                    {
                        child.Draw(ctx);
                    }

                    childRegion.X += childRegion.Width;
                }
            }
            else
            {
                int numNonFixed = 0;
                int usedHeight = 0;
                Element lastNonFixedChild = null;
                // Checks every child, including ones already complete, so a completed child with
                // AllowBreakAfter still switches on the cached path below.
                bool allowBreakElementsPresent = this.Children.Any(x => x.AllowBreakAfter);
                // childrenToDraw is what this call draws. cachedChildren holds fixed children that
                // fit but must wait for a break point before they may be drawn.
                List<Element> childrenToDraw = new List<Element>();
                List<Element> cachedChildren = new List<Element>();
                Dictionary<Element, Size> childSize = new Dictionary<Element, Size>();
                bool performingWordWrap = false;

                foreach (var child in this.Children.Where(x => !x.DrawingComplete))
                {
                    if (Fixed.Get(child))
                    {
                        // A fixed child is first measured in full against the whole bounds,
                        // ignoring its own break points.
                        var sz = child.CalculateMinimumSizeWithoutBreaks(context, context.Bounds.Size);

                        int totalHeight = usedHeight + sz.Height;
                        if (totalHeight > context.Height)
                        {
                            // we exceeed available vertical space
                            // for this portion of the page so we
                            // need to perform word wrapping
                            var minsz = child.CalculateMinimumSize(context, context.Bounds.Size);
                            // The child gets whichever is larger, the remaining space or its
                            // smallest height with breaks honoured, at full width. Example: height
                            // 500 with 420 used leaves 80, so a minimum of 60 gives 80 and a
                            // minimum of 120 gives 120.
                            int remainingVerticalSpace = context.Height - usedHeight;
                            int minChildHeightRequired = Math.Max(remainingVerticalSpace, minsz.Height);

                            sz = new Size(context.Width, minChildHeightRequired);
                            // Set once and never cleared, so the loop ends after this child and
                            // later children are not drawn in this call.
                            performingWordWrap = true;
                        }

                        childSize[child] = sz;
                        usedHeight += sz.Height;

                        // With break points in play, a fixed child is cached. The cache is flushed
                        // into childrenToDraw only at a child that allows a break after it and
                        // whose bottom still fits.
                        if (allowBreakElementsPresent)
                        {
                            cachedChildren.Add(child);
                            if (child.AllowBreakAfter && usedHeight <= context.Height)
                            {
                                // We allow a page break after this child and this child will fit on the current
                                // portion of the page, so we can output items up to this current point
                                childrenToDraw.AddRange(cachedChildren);
                                cachedChildren.Clear();
                            }
                        }
                        else
                        {
                            childrenToDraw.Add(child);
                        }

                        if (performingWordWrap)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Non-fixed children go straight to childrenToDraw and take a share of
                        // whatever height the fixed children leave.
                        lastNonFixedChild = child;
                        numNonFixed++;
                        childrenToDraw.Add(child);
                    }
                }

                // If there is anything left in the cached list then add it to the list of elements
                // to draw
                if (cachedChildren.Any() && usedHeight <= context.Height)
                {
                    childrenToDraw.AddRange(cachedChildren);
                    cachedChildren.Clear();
                }

                int nonFixedChildHeight = 0;
                int nonFixedExtra = 0;

                if (numNonFixed > 0)
                {
                    // Example: height 500 with 321 used and 3 non-fixed children gives 59 each,
                    // and the remainder of 2 goes to the last one. Unlike the row layout, no gap
                    // is spread between children.
                    nonFixedChildHeight = (context.Height - usedHeight) / numNonFixed;
                    nonFixedExtra = (context.Height - usedHeight) - (nonFixedChildHeight * numNonFixed);
                }

                var childRegion = new Rectangle(0, 0, context.Width, 0);

                foreach (var child in childrenToDraw)
                {
                    if (Fixed.Get(child))
                    {
                        childRegion.Height = childSize[child].Height;
                    }
                    else
                    {
                        childRegion.Height = nonFixedChildHeight;
                    }

                    if (child == lastNonFixedChild)
                    {
                        childRegion.Height += nonFixedExtra;
                    }

                    using (var ctx = context.CreateDrawingContext(childRegion, child.Bookmark))
                    {
                        child.Draw(ctx);
                    }

                    childRegion.Y += childRegion.Height;
                }
            }
        }

        public override System.Drawing.Size CalculateActualSize(IDrawingContext context, System.Drawing.Size max)
        {
            return max;
        }

        public override Size CalculateMinimumSize(IDrawingContext context, Size max)
        {
            // Measures children with their break points honoured. The false flag also stops the
            // box's all-fixed pass after the first child that allows a break after it.
            return this.CalculateMinimumSizeImpl(context, max, false, (child, ctx, m) => child.CalculateMinimumSize(ctx, m));
        }

        public override Size CalculateMinimumSizeWithoutBreaks(IDrawingContext context, Size max)
        {
            return this.CalculateMinimumSizeImpl(context, max, true, (child, ctx, m) => child.CalculateMinimumSizeWithoutBreaks(ctx, m));
        }

        /// <summary>
        /// childElementSize is the per-child measurement chosen by the caller. totalReserved is
        /// only changed in the all-fixed pass, so in the mixed pass below it stays zero.
        /// </summary>
        private Size CalculateMinimumSizeImpl(IDrawingContext context, Size max, bool ignoreBreaks, Func<Element, IDrawingContext, Size, Size> childElementSize)
        {
            var totalReserved = new Size(0, 0);
            int maximumWidth = 0;
            int maximumHeight = 0;

            int numChildren = this.Children.Count(x => !x.DrawingComplete);
            int numFixed = this.Children.Count(x => !x.DrawingComplete && Fixed.Get(x));

            // All-fixed pass: each child is measured against the full max, and widths and heights
            // are both summed and maximised. The result takes the sum along the layout axis and
            // the largest value across it.
            if (numFixed == numChildren)
            {
                for (int i = 0; i < this.Children.Count; ++i)
                {
                    var child = this.Children[i];
                    if (child.DrawingComplete)
                    {
                        continue;
                    }

                    var size = childElementSize(child, context, max);

                    totalReserved.Width += size.Width;
                    totalReserved.Height += size.Height;

                    if (size.Width > maximumWidth)
                    {
                        maximumWidth = size.Width;
                    }

                    if (size.Height > maximumHeight)
                    {
                        maximumHeight = size.Height;
                    }

                    // Stopping here makes the size cover only the children up to and including the
                    // first break point.
                    if (!ignoreBreaks && child.AllowBreakAfter)
                    {
                        break;
                    }
                }

                // Example: a row of fixed children 40x10 and 60x20 gives 100x20, or 100x30 when
                // MinimumWidth is 30.
                if (this.Orientation == Orientation.Horizontal)
                {
                    if (maximumHeight < this.MinimumWidth)
                    {
                        maximumHeight = this.MinimumWidth;
                    }

                    return new Size(totalReserved.Width, maximumHeight);
                }
                else
                {
                    if (maximumWidth < this.MinimumWidth)
                    {
                        maximumWidth = this.MinimumWidth;
                    }

                    return new Size(maximumWidth, totalReserved.Height);
                }
            }
            else
            {
                // Mixed pass: a box holding any non-fixed child may not contain AllowBreakAfter
                // children, completed ones included.
                if (this.Children.Any(x => x.AllowBreakAfter))
                {
                    throw new ApplicationException("If the AllowBreakAfter property is set then all siblings must be fixed");
                }

                /* Start by trying to just say "you can have the entire range" but that
                   will return us a bigger number than we need when there are some Non-Fixed
                   members in the container. So instead calculate the remaining space and tell
                   them they can have that portion.
                   */
                if (this.Orientation == Orientation.Horizontal)
                {
                    int totalWidth = 0;

                    for (int i = 0; i < this.Children.Count; ++i)
                    {
                        var child = this.Children[i];
                        if (child.DrawingComplete)
                        {
                            continue;
                        }

                        // Every remaining child, fixed or not, is offered an equal share of max.
                        // Example: width 400 with 4 remaining children and 1 fixed offers each a
                        // width of 133 at full height.
                        var nonFixedChildSize = new Size((max.Width - totalReserved.Width) / (numChildren - numFixed), max.Height);

                        var size = childElementSize(child, context, nonFixedChildSize);

                        totalWidth += size.Width;

                        if (size.Height > maximumHeight)
                        {
                            maximumHeight = size.Height;
                        }
                    }

                    if (maximumHeight < this.MinimumWidth)
                    {
                        maximumHeight = this.MinimumWidth;
                    }

                    return new Size(totalWidth, maximumHeight);
                }
                else
                {
                    int totalHeight = 0;

                    for (int i = 0; i < this.Children.Count; ++i)
                    {
                        var child = this.Children[i];
                        if (child.DrawingComplete)
                        {
                            continue;
                        }

                        // The same equal share applies along the height: a height of 600 with 3
                        // remaining children and 1 fixed offers each 300.
                        var nonFixedChildSize = new Size(max.Width, (max.Height - totalReserved.Height) / (numChildren - numFixed));

                        var size = childElementSize(child, context, nonFixedChildSize);

                        totalHeight += size.Height;

                        if (size.Width > maximumWidth)
                        {
                            maximumWidth = size.Width;
                        }
                    }

                    if (maximumWidth < this.MinimumWidth)
                    {
                        maximumWidth = this.MinimumWidth;
                    }

                    return new Size(maximumWidth, totalHeight);
                }
            }
        }
    }
}
