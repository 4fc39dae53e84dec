using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace Galtetec.Scanner
{
    /// <summary>
    /// User control that scales an image to fit its client area while keeping the image's aspect
    /// ratio, leaving bars of BackColor on the unused sides, and paints through an off-screen
    /// buffer.
    /// </summary>
    public class AspectRatioPictureBox : UserControl
    {
        public enum HorizontalImageAlignment
        {
            Left,
            Centre,
            Right
        }

        public enum VerticalImageAlignment
        {
            Top,
            Centre,
            Bottom
        }

        private HorizontalImageAlignment horizontalAlignment = HorizontalImageAlignment.Centre;

        private VerticalImageAlignment verticalAlignment = VerticalImageAlignment.Centre;

        /// <summary>
        /// Off-screen surface the size of the control; recreated on each size change and null while
        /// the control has zero width or height, in which case OnPaint draws nothing of its own.
        /// </summary>
        private Bitmap backBuffer;
        private double controlAspectRatio;
        private Rectangle destRect;
        private Image image;
        private double imageAspectRatio;
        private int imageHeight;
        private int imageLeft;
        private int imageTop;
        private int imageWidth;
        private Size previousSize;
        private Rectangle srcRect;
        private IContainer components;
        /// <summary>
        /// Raised while painting, with a Graphics that targets the back buffer, so handlers can
        /// draw overlays on top of the image before it reaches the screen.
        /// </summary>
        public event PaintEventHandler DoubleBufferedPaint;

        // ReSharper disable once InconsistentNaming
        private static readonly ILog Log = LogManager.GetLogger(typeof(AspectRatioPictureBox));

        /// <summary>
        /// Both ratios start at 1.0 because there is no image yet; the back buffer is only created
        /// by the first OnResize that sees a real size.
        /// </summary>
        public AspectRatioPictureBox()
        {
            InitializeComponent();

            SetImageAspectRatio();
            SetControlAspectRatio();
        }

        /// <summary>
        /// Gets or sets the horizontal alignment for the displayed image.
        /// </summary>
        public HorizontalImageAlignment HorizontalAlignment
        {
            get
            {
                return horizontalAlignment;
            }
            set
            {
                horizontalAlignment = value;
                // Alignment changes only move the image within the control, so the layout is
                // recomputed here; no repaint is requested until the next invalidation.
                SetImageLeftTopWidthAndHeight();
            }
        }

        /// <summary>
        /// Gets the image to display in the picture box.
        /// </summary>
        public Image Image
        {
            get
            {
                return image;
            }
        }

        /// <summary>
        /// Gets the height (in pixels) where the image is currently being
        /// presented.  The height excludes any bars used for letter- or pillar-boxing.
        /// </summary>
        public int ImageHeight
        {
            get
            {
                return imageHeight;
            }
            protected set
            {
                imageHeight = value;
            }
        }

        /// <summary>
        /// Gets the starting x co-ordinate where the image is currently being
        /// presented.  The left co-ordinate excludes any bar used for pillar-boxing.
        /// </summary>
        public int ImageLeft
        {
            get
            {
                return imageLeft;
            }
            protected set
            {
                imageLeft = value;
            }
        }

        /// <summary>
        /// Gets the width and height (in pixels) of the image being
        /// presented to the user.
        /// </summary>
        public Size ImageSize
        {
            get
            {
                return new Size(imageWidth, imageHeight);
            }
        }

        /// <summary>
        /// Gets the starting y co-ordinate where the image is currently being
        /// presented.  The top co-ordinate excludes any bar used for letter-boxing.
        /// </summary>
        public int ImageTop
        {
            get
            {
                return imageTop;
            }
            protected set
            {
                imageTop = value;
            }
        }

        /// <summary>
        /// Gets the width (in pixels) where the image is currently being
        /// presented.  The width excludes any bars used for pillar-boxing.
        /// </summary>
        public int ImageWidth
        {
            get
            {
                return imageWidth;
            }
            protected set
            {
                imageWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the Vertical alignment for the displayed image.
        /// </summary>
        public VerticalImageAlignment VerticalAlignment
        {
            get
            {
                return verticalAlignment;
            }
            set
            {
                verticalAlignment = value;
                SetImageLeftTopWidthAndHeight();
            }
        }

        /// <summary>
        /// Gets the aspect ratio of the current control.
        /// </summary>
        protected double ControlAspectRatio
        {
            get
            {
                return controlAspectRatio;
            }
        }

        /// <summary>
        /// Gets the destination rectangle in which the image will be displayed.
        /// </summary>
        protected Rectangle DestinationRectangle
        {
            get
            {
                return destRect;
            }
            set
            {
                destRect = value;
            }
        }

        /// <summary>
        /// Gets the aspect ratio of the currently displayed image.
        /// </summary>
        protected double ImageAspectRatio
        {
            get
            {
                return imageAspectRatio;
            }
        }

        /// <summary>
        /// Gets the source rectangle containing the image to display.
        /// </summary>
        protected Rectangle SourceRectangle
        {
            get
            {
                return srcRect;
            }
            set
            {
                srcRect = value;
            }
        }

        /// <summary>
        /// Calculates the maximum width of an image at a given set of available
        /// screen dimensions. This is used for sizing the control based on
        /// the maximum height of the control.
        /// </summary>
        /// <returns>The desired width (in pixels).
        /// </returns>
        public int CalculateDesiredWidth(int availableWidth, int availableHeight)
        {
            // Worked example: available 800x400 gives a ratio of 2.0; a 4:3 image (about 1.333) is
            // narrower, so the width is 400 * 1.333 = 533. A zero height makes the ratio infinite
            // and the result falls back to the full available width.
            double aspectRatio = availableWidth / (double)availableHeight;
            double imageWidth = 0;
            if (image != null)
            {
                if (imageAspectRatio > aspectRatio)
                {
                    // The image is relatively wider than the area, so it is limited by width and
                    // fills it.
                    imageWidth = availableWidth;
                }
                else if (imageAspectRatio < aspectRatio)
                {
                    imageWidth = availableHeight * imageAspectRatio;
                }
                else
                {
                    imageWidth = availableWidth;
                }
            }

            // Returns 0 when no image is set; the fraction is truncated, not rounded.
            return (int)imageWidth;
        }

        /// <summary>
        /// Sets the image to be displayed in the control.
        /// </summary>
        /// <param name="image">Image to be displayed.</param>
        /// <param name="disposePreviousImage">Set to true if you wish to call
        /// Dispose on the existing Image before it is replaced.  Set to false if
        /// you wish the previous Image to remain value.</param>
        public virtual void SetImage(Image image, bool disposePreviousImage)
        {
            // Reading Size or RawFormat throws on a bitmap that is disposed or invalid; such an
            // image is rejected before anything is changed, so the previous image stays on screen
            // and is not disposed.
            if (image != null)
            {
                try
                {
                    Log.DebugFormat("Preview bitmap: Width: {0} Height: {1} Format: {2}", image.Size.Width, image.Size.Height, image.RawFormat);
                }
                catch (Exception ex)
                {
                    Log.Error("Invalid preview bitmap. Ignoring", ex);
                    return;
                }
            }

            // With disposePreviousImage false, the caller keeps ownership of the old image and
            // must dispose it.
            if (disposePreviousImage)
            {
                if (this.image != null)
                {
                    this.image.Dispose();
                    this.image = null;
                }
            }

            this.image = image;
            // Order matters: the aspect ratio must be updated before the layout, because the
            // layout reads imageAspectRatio.
            SetImageAspectRatio();
            SetImageLeftTopWidthAndHeight();
            InvalidateMe();
        }

        /// <summary>
        /// Override to implement a double buffered paint method to perform the
        /// drawing.
        /// </summary>
        /// <param name="e">PaintEventArgs containing the graphics surface to draw onto.</param>
        protected virtual void OnDoubleBufferedPaint(PaintEventArgs e)
        {
            if (DoubleBufferedPaint != null)
            {
                DoubleBufferedPaint(this, e);
            }
        }

        /// <summary>
        /// Overrides the WM_PAINT method of the user control.
        /// </summary>
        /// <param name="e">Contains the graphics surface on which to draw.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (backBuffer != null)
            {
                // A zero-sized layout (no image, or a control too small to fit it) clears the
                // screen to black directly instead of using the back buffer.
                if (imageHeight == 0 || imageWidth == 0)
                {
                    e.Graphics.Clear(Color.Black);
                }
                else
                {
                    using (Graphics imageGraphics = Graphics.FromImage(backBuffer))
                    {
                        // The whole buffer is cleared first so that the letter- or pillar-box bars
                        // show BackColor and not the previous frame.
                        imageGraphics.Clear(BackColor);

                        if (image != null)
                        {
                            // The image can be replaced and disposed by SetImage while a paint is
                            // under way; that single frame is skipped, and the next invalidation
                            // redraws it.
                            try
                            {
                                // Draw the image
                                imageGraphics.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
                            }
                            catch (ObjectDisposedException)
                            {
                                // We can safely ignore this exception; the image has been updated and the cover will be back shortly.
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Draw error", ex);
                                Log.ErrorFormat("Fatal bitmap: height {0} width {1}", image.Size.Height, image.Size);
                                // Other drawing errors are logged together with the bitmap size
                                // and then rethrown to the caller.
                                throw;
                            }
                        }

                        // Overlays are drawn after the image and before the buffer is copied to
                        // the screen, so they appear on top without flicker.
                        OnDoubleBufferedPaint(new PaintEventArgs(imageGraphics, e.ClipRectangle));
                    }

                    e.Graphics.DrawImage(backBuffer, 0, 0);
                }
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Leaving this empty stops the default background erase, which would otherwise flash
        /// before OnPaint copies the buffer over the whole control.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Just leave it alone and let us handle the OnPaint method
            // for the control.
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The buffer is rebuilt only when the size really changes, because OnResize can fire
            // again with the same size.
            if (!previousSize.Equals(Size))
            {
                if (backBuffer != null)
                {
                    backBuffer.Dispose();
                    backBuffer = null;
                }

                // mitigate a race condition when the application is shutting down.
                if (Width <= 0 || Height <= 0)
                {
                    previousSize = Size;
                    return;
                }

                // A Bitmap cannot be created with a zero or negative size, so the check above has
                // to come first.
                backBuffer = new Bitmap(Width, Height);
                // The control ratio must be recomputed before the layout, because the layout
                // compares it with the image ratio.
                SetControlAspectRatio();
                SetImageLeftTopWidthAndHeight();
                InvalidateMe();
            }

            previousSize = Size;
        }

        /// <summary>
        /// Sets the starting x,y co-ordinates (top left of the image) for
        /// displaying the image. Also sets the actual drawing width and
        /// height of the image.
        /// Override to use your own image alignment algorithm.
        /// </summary>
        protected virtual void SetImageLeftTopWidthAndHeight()
        {
            if (image != null)
            {
                // Worked example: a 1600x900 image (ratio 1.78) in a 400x400 control (ratio 1.0)
                // is limited by width, giving 400x225; with Centre alignment its top is (400 -
                // 225) / 2 = 87.
                if (imageAspectRatio > controlAspectRatio)
                {
                    // Image wider than the control (relative to heights).
                    imageWidth = Width;
                    imageHeight = (int)(imageWidth / imageAspectRatio);
                }
                else if (imageAspectRatio < controlAspectRatio)
                {
                    // Control wider than the image (relative to heights).
                    imageHeight = Height;
                    imageWidth = (int)(imageHeight * imageAspectRatio);
                }
                else
                {
                    imageWidth = Width;
                    imageHeight = Height;
                }

                // Re-calculate the top-left starting position based on the
                // specified alignment for the user control.
                switch (horizontalAlignment)
                {
                    case HorizontalImageAlignment.Left:
                        imageLeft = 0;
                        break;
                    case HorizontalImageAlignment.Right:
                        imageLeft = Width - imageWidth;
                        break;
                    case HorizontalImageAlignment.Centre:
                        imageLeft = (Width - imageWidth) / 2;
                        break;
                    default:
                        imageLeft = (Width - imageWidth) / 2;
                        break;
                }

                switch (verticalAlignment)
                {
                    case VerticalImageAlignment.Top:
                        imageTop = 0;
                        break;
                    case VerticalImageAlignment.Bottom:
                        imageTop = Height - imageHeight;
                        break;
                    case VerticalImageAlignment.Centre:
                        imageTop = (Height - imageHeight) / 2;
                        break;
                    default:
                        imageTop = (Height - imageHeight) / 2;
                        break;
                }
            }
            else
            {
                imageLeft = 0;
                imageTop = 0;
                imageWidth = 0;
                imageHeight = 0;
            }

            // Without an image, destRect and srcRect keep their previous values; OnPaint does not
            // draw the image in that case, so they are not used.
            if (image != null)
            {
                destRect = new Rectangle(imageLeft, imageTop, imageWidth, imageHeight);
                // The whole image is always the source; cropping can only be done by setting
                // SourceRectangle in a subclass.
                srcRect = new Rectangle(0, 0, image.Width, image.Height);
            }
        }

        /// <summary>
        /// Temporary method for adding lines to see layout at run time.
        /// </summary>
        /// <param name="g">Surface on which to draw the additional debugging lines
        /// over-the-top of the image.</param>
        [Conditional("DEBUG")]
        private void AddDebugLines(Graphics g)
        {
            g.DrawRectangle(Pens.Red, destRect);
            g.DrawLine(Pens.Red, 0, 0, Width, Height);
            g.DrawLine(Pens.Red, Width, 0, 0, Height);
            g.DrawLine(Pens.Green, imageLeft, imageTop, imageLeft + imageWidth, imageTop + imageHeight);
            g.DrawLine(Pens.Green, imageLeft + imageWidth, imageTop, imageLeft, imageTop + imageHeight);
        }

        private void InvalidateMe()
        {
            Invalidate();
        }

        private void SetControlAspectRatio()
        {
            // A zero height would divide by zero, so 1.0 (square) is used instead.
            controlAspectRatio = Height != 0 ?
                Width / (double)Height : 1.0;
        }

        private void SetImageAspectRatio()
        {
            // 1.0 is used when there is no image or it has zero height, which avoids dividing by
            // zero.
            imageAspectRatio = image != null && image.Height != 0 ?
                image.Width / (double)image.Height : 1.0;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The control owns whatever image it holds at disposal and disposes it, even one
                // passed in with disposePreviousImage false.
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }

                if (backBuffer != null)
                {
                    backBuffer.Dispose();
                }
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // AspectRatioPictureBox
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Window;
            Name = "AspectRatioPictureBox";
            Size = new Size(240, 200);
            ResumeLayout(false);
        }
        #endregion
    }
}
