/*
 * Captures screen images into a static Bitmap that CapturedScreenshot exposes: the bounding box of
 * all visible forms, the active form, or every monitor. The two window variants copy a screen
 * area, clip out the form rectangles and paint everything else Gainsboro. Every completed capture
 * then runs ImageQuantizer on the bitmap. Each capture replaces the previous bitmap, and a call
 * that returns early keeps the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace PridaDex.Debugging
{
    /// <summary>
    /// Class to make screenshot (when error happened).
    /// </summary>
    public static class Screenshot
    {
        #region Fields
        /// <summary>
        /// Latest capture, returned by CapturedScreenshot; null until a capture completes.
        /// </summary>
        private static Bitmap bmpScreenshot;

        /// <summary>
        /// Draws on bmpScreenshot during a capture.
        /// </summary>
        private static Graphics gfxScreenshot;
        #endregion

        #region Properties

        /// <summary>
        /// Get captured screenshot.
        /// </summary>
        public static Bitmap CapturedScreenshot
        {
            get { return bmpScreenshot; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create screenshot of all windows.
        /// </summary>
        public static void CreateAllWinsowsScreenShot()
        {
            int left = 0;
            int top = 0;
            int right = 0;
            int bottom = 0;
            int newLeft = 0;
            int newTop = 0;
            // Becomes true once the first qualifying form has seeded the bounding box.
            bool isEmptyRect = false;
            bool isOpenForms = false;
            GraphicsPath gpRects = new GraphicsPath();
            List<Rectangle> rectangles = new List<Rectangle>();

            foreach (Form frm in Application.OpenForms)
            {
                // Minimized and hidden forms are skipped and do not widen the box.
                if (frm.WindowState != FormWindowState.Minimized && frm.Visible)
                {
                    isOpenForms = true;
                    frm.Refresh();

                    if (!isEmptyRect)
                    {
                        left = frm.Left;
                        top = frm.Top;
                        bottom = frm.Bottom;
                        right = frm.Right;
                        isEmptyRect = true;
                    }
                    else
                    {
                        // Grows the box to include this form; forms at (100,50)-(600,450) and
                        // (400,300)-(900,700) give left 100, top 50, right 900, bottom 700.
                        if (left > frm.Left)
                            left = frm.Left;
                        if (top > frm.Top)
                            top = frm.Top;
                        if (bottom < frm.Bottom)
                            bottom = frm.Bottom;
                        if (right < frm.Right)
                            right = frm.Right;
                    }
                    // A negative left or top is clamped to 0, and its magnitude is kept in newLeft
                    // or newTop, which reduces the width or height recorded for this form and
                    // later ones.
                    if (left < 0)
                    {
                        newLeft = Math.Abs(left);
                        left = 0;
                    }
                    if (top < 0)
                    {
                        newTop = Math.Abs(top);
                        top = 0;
                    }
                    // Right and bottom are limited to this form's screen working area, but only
                    // when this form set that edge.
                    if (right > Screen.FromControl(frm).WorkingArea.Right && right == frm.Right)
                    {
                        right = Screen.FromControl(frm).WorkingArea.Right;
                    }
                    if (bottom > Screen.FromControl(frm).WorkingArea.Bottom && bottom == frm.Bottom)
                        bottom = Screen.FromControl(frm).WorkingArea.Bottom;
                    rectangles.Add(new Rectangle(frm.Left, frm.Top, frm.Width - newLeft, frm.Height - newTop));
                }
            }

            // With no visible, non-minimized form nothing is captured.
            if (!isOpenForms)
                return;

            int newLeft2 = 0;
            int newTop2 = 0;

            foreach (Rectangle rect in rectangles)
            {
                // Moves each form rectangle into bitmap coordinates relative to the box's
                // top-left, clamping negative offsets to 0; in the example the second form lands
                // at (300,250).
                newLeft2 = rect.X - left;
                newTop2 = rect.Y - top;
                if (newLeft2 < 0)
                    newLeft2 = 0;
                if (newTop2 < 0)
                    newTop2 = 0;
                gpRects.AddRectangle(new Rectangle(newLeft2, newTop2, rect.Width, rect.Height));
            }
            // Winding fill makes overlapping form rectangles combine into one region.
            gpRects.FillMode = FillMode.Winding;

            //--Make the Screenshot
            bmpScreenshot = new Bitmap(right - left, bottom - top, PixelFormat.Format32bppArgb);

            gfxScreenshot = Graphics.FromImage(bmpScreenshot);

            // In the example this gives an 800 by 650 area.
            Size area = new Size(right - left, bottom - top);

            //--Capture Screenshot
            gfxScreenshot.CopyFromScreen(left, top, 0, 0, area, CopyPixelOperation.SourceCopy);

            // Set after the copy, so they affect only the following fill.
            gfxScreenshot.CompositingQuality = CompositingQuality.HighQuality;
            gfxScreenshot.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // Excluding the forms' region means the fill covers only the area outside the forms
            // with Gainsboro.
            gfxScreenshot.ExcludeClip(new Region(gpRects));
            gfxScreenshot.FillRectangle(Brushes.Gainsboro, 0, 0, bmpScreenshot.Width, bmpScreenshot.Height);

            ImageQuantizer q = new ImageQuantizer(255, 8);
            q.Quantize(bmpScreenshot);

            // Only the Graphics is disposed; the bitmap stays in bmpScreenshot.
            gfxScreenshot.Dispose();
        }

        /// <summary>
        /// Create screenshot of the active window.
        /// </summary>
        public static void CreateCurrentWindowScreenShot()
        {
            int left = 0;
            int top = 0;
            int right = 0;
            int bottom = 0;
            GraphicsPath gpRects = new GraphicsPath();
            Rectangle rectangles = Rectangle.Empty;

            Form frm = Form.ActiveForm;

            // When the application has no active form, this falls back to capturing all open
            // forms.
            if (frm == null)
            {
                CreateAllWinsowsScreenShot();
                return;
            }

            // A minimized active form returns without capturing and keeps the previous bitmap.
            if (frm.WindowState == FormWindowState.Minimized)
                return;

            frm.Refresh();

            left = frm.Left;
            top = frm.Top;
            right = frm.Right;
            bottom = frm.Bottom;

            rectangles = new Rectangle(frm.Left, frm.Top, frm.Width, frm.Height);


            int newLeft = 0;
            int newTop = 0;

            // The rectangle starts at the form's own position, so these offsets are always 0 and
            // the excluded region spans the whole bitmap.
            newLeft = rectangles.X - left;
            newTop = rectangles.Y - top;
            if (newLeft < 0)
                newLeft = 0;
            if (newTop < 0)
                newTop = 0;
            gpRects.AddRectangle(new Rectangle(newLeft, newTop, rectangles.Width, rectangles.Height));
            gpRects.FillMode = FillMode.Winding;

            //--Make the Screenshot
            bmpScreenshot = new Bitmap(right - left, bottom - top, PixelFormat.Format32bppArgb);

            gfxScreenshot = Graphics.FromImage(bmpScreenshot);

            Size area = new Size(right - left, bottom - top);

            //--Capture Screenshot
            gfxScreenshot.CopyFromScreen(left, top, 0, 0, area, CopyPixelOperation.SourceCopy);

            gfxScreenshot.CompositingQuality = CompositingQuality.HighQuality;
            gfxScreenshot.InterpolationMode = InterpolationMode.HighQualityBicubic;

            gfxScreenshot.ExcludeClip(new Region(gpRects));
            gfxScreenshot.FillRectangle(Brushes.Gainsboro, 0, 0, bmpScreenshot.Width, bmpScreenshot.Height);

            ImageQuantizer q = new ImageQuantizer(255, 8);
            q.Quantize(bmpScreenshot);
        }
        /// <summary>
        /// Create the screenshot of all monitors.
        /// </summary>
        public static void CreateFullScreenShot()
        {
            int mntWidth = 0;
            int mntHeight = 0;
            Rectangle mntBounds = Rectangle.Empty;

            // The union spans every monitor, including ones at negative coordinates; 1920x1080 at
            // (0,0) plus 1280x1024 at (-1280,0) give 3200x1080 starting at x -1280.
            foreach (Screen scrMnt in Screen.AllScreens)
            {
                mntBounds = Rectangle.Union(mntBounds, scrMnt.Bounds);
            }
            mntWidth = mntBounds.Width;
            mntHeight = mntBounds.Height;

            Size area = new Size(mntWidth, mntHeight);

            bmpScreenshot = new Bitmap(mntWidth, mntHeight, PixelFormat.Format32bppArgb);

            gfxScreenshot = Graphics.FromImage(bmpScreenshot);

            // Copying starts at the union's top-left, so screens at negative coordinates are
            // included.
            gfxScreenshot.CopyFromScreen(mntBounds.X,
                                            mntBounds.Y, 0, 0, area,
                                            CopyPixelOperation.SourceCopy);

            ImageQuantizer q = new ImageQuantizer(255, 8);
            q.Quantize(bmpScreenshot);

            gfxScreenshot.Dispose();
        }

        /// <summary>
        /// Linear search of the installed encoders for an exact MIME type match, such as
        /// "image/png"; returns null when none matches.
        /// </summary>
        private static ImageCodecInfo GetCodecInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
        #endregion
    }
}
