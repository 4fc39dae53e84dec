using System.Drawing;
using System.Windows.Forms;

namespace PridaDex.Dialogs.Main.MsStyle
{
    /// <summary>
    /// A panel that draws a one-pixel line of BorderColor around its edge.
    /// </summary>
    public class BorderPanel : Panel
    {
        private Color _borderColor = Color.Black;

        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                // Repaints so the new colour shows at once.
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(_borderColor))
            {
                // Width and height are one less because the outline covers one pixel beyond the
                // given size; without this the right and bottom lines fall outside the client
                // area.
                e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            }
        }
    }
}
