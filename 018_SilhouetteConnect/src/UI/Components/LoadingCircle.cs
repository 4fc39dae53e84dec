using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// A busy spinner: spokes around the centre, one highlighted spoke moving round while Active is set.
    /// </summary>
    public class LoadingCircle : Control
    {
        private readonly Timer timer;
        private int innerCircleRadius = 8;
        private int outerCircleRadius = 10;
        /// <summary>
        /// The NumberSpoke setter keeps this at least 1, since the tick and the fade both divide by
        /// it.
        /// </summary>
        private int numberSpoke = 10;
        private int spokeThickness = 4;
        private int progressSpoke;
        private Color color = Color.DarkGray;

        public LoadingCircle()
        {
            // Double buffering avoids flicker at each tick. ResizeRedraw repaints on resize so the
            // centre follows the size. A transparent BackColor needs SupportsTransparentBackColor.
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            // A Windows Forms timer, so ticks and Invalidate run on the UI thread. With 100 ms and
            // 10 spokes, the highlight goes round once a second.
            timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Wraps so the value stays between 0 and numberSpoke - 1.
                progressSpoke = (progressSpoke + 1) % numberSpoke;
                Invalidate();
            };
        }

        public enum StylePresets
        {
            MacOSX,
            Firefox,
            IE7,
            Custom,
        }

        public StylePresets StylePreset { get; set; } = StylePresets.Custom;

        public int InnerCircleRadius
        {
            get => innerCircleRadius;
            set { innerCircleRadius = value; Invalidate(); }
        }

        public int OuterCircleRadius
        {
            get => outerCircleRadius;
            set { outerCircleRadius = value; Invalidate(); }
        }

        public int NumberSpoke
        {
            get => numberSpoke;
            // progressSpoke is wrapped so it still names a spoke after the count shrinks. For
            // example, 7 with 5 spokes becomes 2.
            set { numberSpoke = Math.Max(1, value); progressSpoke %= numberSpoke; Invalidate(); }
        }

        public int SpokeThickness
        {
            get => spokeThickness;
            set { spokeThickness = value; Invalidate(); }
        }

        /// <summary>
        /// Milliseconds between steps of the highlighted spoke.
        /// </summary>
        public int RotationSpeed
        {
            get => timer.Interval;
            // The timer rejects intervals below 1, so smaller values are raised to 1.
            set => timer.Interval = Math.Max(1, value);
        }

        public bool Active
        {
            get => timer.Enabled;
            set { timer.Enabled = value; Invalidate(); }
        }

        public Color Color
        {
            get => color;
            set { color = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var centre = new PointF(Width / 2f, Height / 2f);
            for (int i = 0; i < numberSpoke; i++)
            {
                // Spoke 0 points right, and the angle grows clockwise because screen y grows
                // downward.
                double angle = 2 * Math.PI * i / numberSpoke;
                var inner = new PointF(centre.X + (float)(innerCircleRadius * Math.Cos(angle)), centre.Y + (float)(innerCircleRadius * Math.Sin(angle)));
                var outer = new PointF(centre.X + (float)(outerCircleRadius * Math.Cos(angle)), centre.Y + (float)(outerCircleRadius * Math.Sin(angle)));
                // Spokes fade with their distance behind the highlighted one.
                int age = (progressSpoke - i + numberSpoke) % numberSpoke;
                // With 10 spokes, the highlighted spoke (age 0) gets alpha 255, the one behind it
                // 235, and the oldest (age 9) 75. When inactive, every spoke gets 80.
                int alpha = Active ? 255 - age * 200 / numberSpoke : 80;
                using (var pen = new Pen(Color.FromArgb(alpha, color), spokeThickness) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    e.Graphics.DrawLine(pen, inner, outer);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposed with the control, so no tick invalidates it afterwards.
                timer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
