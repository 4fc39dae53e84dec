/*
 * Owner-drawn list box that paints each item as a filled rounded shape, with a triangular pointer
 * on the selected item, and lets DrawItem subscribers draw content inside it. Items are grouped by
 * ids from the GenerateGroupIdForItem event, and by default every index is its own group.
 * Consecutive items that share an id are joined with square corners and overlapping edges. Each
 * group's fill comes from GenerateGroupBrushForItem or, failing that, BorderBrush.
 * currentSelectedIndex tracks which item carries the pointer so the old one can be repainted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Silhouette.Connect.UI.Components
{
    public class NinePatchListBox : ListBox
    {
        ArrowDirection arrowDirection;
        bool isGrouped;
        /// <summary>
        /// Border stroke width: half of it insets the shape and the content, and twice it is the
        /// corner radius and the pointer depth.
        /// </summary>
        int borderWidth = 6;
        Brush borderBrush = GaltetecTheme.HighlightBlueBrush;
        Color textColor = Color.White;
        /// <summary>
        /// Index drawn with the pointer and selected fill, or -1 for none; kept in step with
        /// SelectedIndex so a deselected item can still be found and redrawn.
        /// </summary>
        int currentSelectedIndex = -1;

        public NinePatchListBox()
        {
            BorderStyle = BorderStyle.FixedSingle;
            IntegralHeight = false;
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        public ArrowDirection ArrowDirection
        {
            get { return arrowDirection; }
            set
            {
                // Repaints only on a real change, as does IsGrouped.
                if (arrowDirection != value)
                {
                    arrowDirection = value;
                    Invalidate();
                }
            }
        }

        public bool IsGrouped
        {
            get { return isGrouped; }
            set
            {
                if (isGrouped != value)
                {
                    isGrouped = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Fallback fill for groups when GenerateGroupBrushForItem gives no brush; setting it does
        /// not repaint.
        /// </summary>
        public Brush BorderBrush
        {
            get { return borderBrush; }
            set { borderBrush = value; }
        }

        /// <summary>
        /// Label colour used by DrawBasicItem; setting it does not repaint.
        /// </summary>
        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            currentSelectedIndex = SelectedIndex;
        }
        public int BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; }
        }

        /// <summary>
        /// Left empty so the background is not erased before items repaint; each item fills its own
        /// area white.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Index -1 is passed when there are no items, and nothing is drawn then.
            if (e.Index < 0)
            {
                return;
            }
            var borderedRectangle = new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height);
            // Runs for the newly selected item and for the still-tracked one: newIndex is this
            // item if it is selected, else -1, so drawing a deselected tracked item clears the
            // tracking.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected || e.Index == currentSelectedIndex)
            {
                int newIndex = (e.State & DrawItemState.Selected) == DrawItemState.Selected ? e.Index : -1;

                // When another item held the pointer and is still in the list, its rectangle is
                // invalidated and repainted at once so its pointer and selected fill go away.
                if (currentSelectedIndex != -1 && currentSelectedIndex != newIndex && currentSelectedIndex < this.Items.Count)
                {
                    var rect = this.GetItemRectangle(currentSelectedIndex);
                    Invalidate(rect);
                    Update();
                }

                currentSelectedIndex = newIndex;
            }
            using (var b = new Bitmap(borderedRectangle.Width, borderedRectangle.Height))
            {
                using (var offscreenGraphics = Graphics.FromImage(b))
                {
                    offscreenGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    offscreenGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    offscreenGraphics.FillRectangle(Brushes.White, borderedRectangle);
                            
                    var drawArrow = currentSelectedIndex == e.Index;
                    var groupId = this.GetGroupId(e.Index);
                    var topOfGroup = this.IsTopOfGroup(e.Index, groupId);
                    var bottomOfGroup = this.IsBottomOfGroup(e.Index, groupId);

                    var rectWithArrow = borderedRectangle;
                    // Half the border width of margin around the shape, using integer division, so
                    // the default 6 gives 3.
                    rectWithArrow.Inflate(-borderWidth / 2, -borderWidth / 2);
                    var isSelected = currentSelectedIndex == e.Index;
                    var contentClientArea = this.DrawBackground(offscreenGraphics, rectWithArrow, isSelected, isSelected, topOfGroup, bottomOfGroup, e.Index);
                    // Example with borderWidth 6 and a Right pointer on a 300 by 60 item: shape
                    // rect (3,3,294,54), AdjustedBounds gives (9,9,270,42), and this further inset
                    // leaves content (12,12,264,36).
                    contentClientArea.Inflate(-borderWidth / 2, -borderWidth / 2);

                    var itemEvent = new DrawItemEventArgs(offscreenGraphics, e.Font, contentClientArea, e.Index, e.State, e.ForeColor, e.BackColor);
                    // Subscribers draw into the bitmap, with contentClientArea as their bounds.
                    base.OnDrawItem(itemEvent);
                    e.Graphics.DrawImageUnscaled(b, e.Bounds.X, e.Bounds.Y);
                }
            }
        }

        /// <summary>
        /// Outlines an item's content area: inflating by half the border width undoes the content
        /// inset, and the width and height lose 1 so the pen stays within the area. Items in the
        /// selected item's group take their group brush, or highlight blue if the list is grouped
        /// and the item is selected; other items take their group brush when IsGrouped is set, else
        /// white. With canSelect false an item is never treated as selected.
        /// </summary>
        public void DrawContentBorder(Graphics g, Rectangle clientBounds, int index, bool canSelect = true)
        {
            clientBounds.Inflate(borderWidth / 2, borderWidth / 2);
            clientBounds.Width -= 1;
            clientBounds.Height -= 1;
            var selectedGroupId = this.GetSelectedGroupId();
            var topOfGroup = this.IsTopOfGroup(index, selectedGroupId);
            var middleOfGroup = this.IsMiddleOfGroup(index, selectedGroupId);
            var bottomOfGroup = this.IsBottomOfGroup(index, selectedGroupId);
            var isPartOfGroup = topOfGroup | bottomOfGroup | middleOfGroup;
            var isSelected = this.SelectedIndex == index && canSelect;
            Brush borderBrush = null;
            if (isPartOfGroup)
            {
                if (this.IsGrouped & isSelected)
                {
                    borderBrush = GaltetecTheme.HighlightBlueBrush;
                }
                else
                {
                    borderBrush = this.GetGroupBackgroundBrush(index);
                }
            }
            else if (this.IsGrouped)
            {
                borderBrush = this.GetGroupBackgroundBrush(index);
            }
            else
            {
                borderBrush = Brushes.White;
            }
            using (var p = new Pen(borderBrush, this.borderWidth))
            {
                // Radius 2*borderWidth matches the corner radius of the filled shape.
                g.DrawPath(p, GraphicsExtensions.GetRoundRect(clientBounds, 2 * borderWidth));
            }
        }

        /// <summary>
        /// Simple painter for DrawItem subscribers: grey fill, icon centred in a 48-wide left
        /// column, label left-aligned and vertically centred in the rest, then the content outline.
        /// Example: a 32-wide icon starts 8 from the left edge.
        /// </summary>
        public void DrawBasicItem(DrawItemEventArgs e, string label, Image icon)
        {
            e.Graphics.FillRectangle(Brushes.Gray, e.Bounds);
            var format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            using (var textBrush = new SolidBrush(TextColor))
            {
                int width = 48;
                e.Graphics.DrawImage(icon, e.Bounds.X + (width - icon.Width) / 2, e.Bounds.Y + (e.Bounds.Height - icon.Height) / 2);
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString(label, GaltetecTheme.NormalFont, textBrush, new Rectangle(e.Bounds.X + width, e.Bounds.Y, e.Bounds.Width - width, e.Bounds.Height), format);
            }

            this.DrawContentBorder(e.Graphics, e.Bounds, e.Index);
        }

        /// <summary>
        /// Removes the pointer column, 2*borderWidth wide on the pointer side, which matches the
        /// pointer depth drawn with radius 2*borderWidth, then insets by borderWidth. Directions
        /// other than Left and Right only get the inset.
        /// </summary>
        public Rectangle AdjustedBounds(Rectangle bounds)
        {
            if (this.ArrowDirection == ArrowDirection.Left)
            {
                bounds.X += 2 * borderWidth;
                bounds.Width -= 2 * borderWidth;
            }
            else if (this.ArrowDirection == ArrowDirection.Right)
            {
                bounds.Width -= 2 * borderWidth;
            }
            bounds.Inflate(-borderWidth, -borderWidth);
            return bounds;
        }

        private Rectangle DrawBackground(Graphics g, Rectangle bounds, bool selected, bool drawArrow, bool topOfGroup, bool bottomOfGroup, int index)
        {
            Brush borderBrush;
            // Grouped lists and the selected item use the group brush; an ungrouped, unselected
            // item is filled white, the same as the bitmap background.
            if (isGrouped | selected)
            {
                borderBrush = GetGroupBackgroundBrush(index);
            }
            else
            {
                borderBrush = Brushes.White;
            }
            g.FillPath(borderBrush, GraphicsExtensions.GetRoundRectWithArrow(bounds, 2 * borderWidth, this.ArrowDirection, drawArrow, topOfGroup, bottomOfGroup));
            bounds = AdjustedBounds(bounds);
            return bounds;
        }

        /// <summary>
        /// With no tracked item an all-F id is used; the default per-index ids are made only of
        /// decimal digits, so they never match it.
        /// </summary>
        private Guid GetSelectedGroupId()
        {
            var selected = currentSelectedIndex == -1 ? new Guid("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF") : GetGroupId(currentSelectedIndex);
            return selected;
        }

        /// <summary>
        /// True when the item is in groupId and either is first in the list or follows an item of
        /// another group.
        /// </summary>
        private bool IsTopOfGroup(int idx, Guid groupId)
        {
            var thisItem = GetGroupId(idx);
            var result = groupId == thisItem;
            if (result)
            {
                if (idx > 0)
                {
                    var previous = GetGroupId(idx - 1);
                    result = previous != thisItem;
                }
            }
            return result;
        }

        /// <summary>
        /// First and last items are never middle; otherwise the item and both neighbours must share
        /// groupId.
        /// </summary>
        private bool IsMiddleOfGroup(int idx, Guid groupId)
        {
            if (idx > 0 && idx < Items.Count - 1)
            {
                var thisItem = GetGroupId(idx);
                var previous = GetGroupId(idx - 1);
                var following = GetGroupId(idx + 1);
                return groupId == thisItem && thisItem == previous && thisItem == following;
            }
            return false;
        }

        /// <summary>
        /// True when the item is in groupId and either is last or precedes an item of another
        /// group.
        /// </summary>
        private bool IsBottomOfGroup(int idx, Guid groupId)
        {
            var thisItem = GetGroupId(idx);
            var result = groupId == thisItem;
            if (result)
            {
                if (idx < Items.Count - 1)
                {
                    var following = GetGroupId(idx + 1);
                    result = following != thisItem;
                }
            }
            return result;
        }

        private Guid GetGroupId(int idx)
        {
            // Default id: the index as 32 zero-padded decimal digits read as a hex Guid, so index
            // 5 gives 00000000-0000-0000-0000-000000000005 and each index forms its own group. A
            // subscribed handler replaces it, and with several handlers the last one's result is
            // used.
            Guid groupId = new Guid(idx.ToString("D32"));
            if (this.GenerateGroupIdForItem != null)
            {
                groupId = this.GenerateGroupIdForItem(idx);
            }
            return groupId;
        }
        /// <summary>
        /// A null result from the handler, or no handler, falls back to BorderBrush.
        /// </summary>
        private Brush GetGroupBackgroundBrush(int idx)
        {
            Brush groupBackground = null;
            if (this.GenerateGroupBrushForItem != null)
            {
                groupBackground = this.GenerateGroupBrushForItem(idx);
            }
            if (groupBackground == null)
            {
                groupBackground = this.borderBrush;
            }
            return groupBackground;
        }

        /// <summary>
        /// Optional per-index callbacks: a group id that decides which neighbours are joined, and a
        /// fill brush for the item's group.
        /// </summary>
        public event GenerateGroupIdForItemHandler GenerateGroupIdForItem;
        public delegate Guid GenerateGroupIdForItemHandler(int idx);
        public event GenerateGroupBrushForItemHandler GenerateGroupBrushForItem;
        public delegate Brush GenerateGroupBrushForItemHandler(int idx);
    }
}
