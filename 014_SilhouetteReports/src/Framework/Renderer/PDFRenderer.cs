using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using JetBrains.Annotations;
using log4net;
using Silhouette.Common;
using Silhouette.Reports.Framework.Layout;
using Silhouette.Shared.Settings;
using sharpPDF;
using sharpPDF.Bookmarks;
using sharpPDF.Elements;
using sharpPDF.Enumerators;
using sharpPDF.Fonts;
using Image = System.Drawing.Image;

namespace Silhouette.Reports.Framework.Renderer;

/// <summary>
/// PDF renderer.
/// </summary>
public class PDFRenderer : Renderer
{
    private pdfDocument doc;
    private readonly ReportPaperSize reportPaperSize;
    private readonly List<pdfBookmarkNode> bookmarks = [];
    private pdfPage page;
    private readonly Stream output;
    private IDrawingContext ctx;

    /// <summary>
    /// Gets or sets the rectangles used in the Tables of Contents.
    /// </summary>
    /// <value>The rectangles used in the Tables of Contents.</value>
    public List<PdfSharp.Pdf.PdfRectangle> TocRectangles { get; set; } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="PDFRenderer"/> class.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="output">The output.</param>
    /// <param name="templateData">The template data.</param>
    /// <param name="dateFormatString">The date format string.</param>
    /// <param name="dateTimeFormatString">The date time format string.</param>
    /// <param name="lengthUnits">The length units.</param>
    /// <param name="areaUnits">The area units.</param>
    /// <param name="depthUnits">The depth units.</param>
    /// <param name="volumeUnits">The volume units.</param>
    /// <param name="reportPaperSize">The PaperSize of the report.</param>
    /// <param name="dynamicImages">The images to be used in the template engine.</param>
    public PDFRenderer([NotNull] object data, [NotNull] Stream output, [NotNull] Stream templateData, string dateFormatString, string dateTimeFormatString, MeasurementUnit lengthUnits, MeasurementUnit areaUnits, MeasurementUnit depthUnits, MeasurementUnit volumeUnits, ReportPaperSize reportPaperSize, Dictionary<string, Bitmap> dynamicImages)
        : base(data, templateData, dateFormatString, dateTimeFormatString, lengthUnits, areaUnits, depthUnits, volumeUnits, dynamicImages)
    {
        // The document is created once here and reused for every page; CreatePdf writes it to the
        // output stream and Dispose releases it.
        doc = new pdfDocument(@"title", @"author", true);
        this.output = output;
        this.reportPaperSize = reportPaperSize;
    }

    /// <summary>
    /// Creates the PDF.
    /// </summary>
    public void CreatePdf()
    {
        // Only the root node is added to the document. Every later bookmark hangs under it as a
        // child, so it reaches the PDF through this root.
        if (bookmarks.Count > 0)
        {
            doc.addBookmark(bookmarks[0]);
        }

        doc.createPDF(output);
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        doc.Dispose();
        base.Dispose();
    }

    /// <inheritdoc />
    protected override IDrawingContext OnBeginPage()
    {
        switch (reportPaperSize)
        {
            case ReportPaperSize.Letter:
                page = doc.addPage(predefinedPageSize.letter);
                break;

            case ReportPaperSize.A4:
                page = doc.addPage(predefinedPageSize.A4);
                break;

            default:
                throw new InvalidOperationException(String.Format("Invalid paper size \"{0}\"", reportPaperSize));
        }

        // The root "Report" bookmark is created on the first page only and stays at index 0 of the
        // stack while pushes and pops stay balanced.
        if (bookmarks.Count == 0)
        {
            bookmarks.Add(new pdfBookmarkNode(@"Report", page, true, pdfDestinationFactory.createPdfDestinationFit()));
        }

        // The region starts as the full page, measured in PDF units.
        Rectangle r = new Rectangle(0, 0, page.width, page.height);

        // Adjust for margin
        r.X += 20;
        // Margins are 20 on the left and right and 15 on the top and bottom. For a 612 by 792 page
        // the drawable region is x 20, y 15, 572 by 762.
        r.Y += 15;
        r.Width -= (20 * 2);
        r.Height -= (15 * 2);

        // Every context made for this page shares the same bookmark stack and TOC list, so
        // bookmarks and links gather across all pages.
        ctx = new PdfDrawingContext(Templates, doc, page, bookmarks, r, TocRectangles);

        return ctx;
    }

    /// <summary>
    /// Class that encompassasses the methods needed for a PDF drawing context.
    /// </summary>
    public class PdfDrawingContext : IDrawingContext
    {
        /// <summary>
        /// Font references are cached per context, so each style is looked up in the document only
        /// once per context.
        /// </summary>
        private readonly Dictionary<predefinedFont, pdfAbstractFont> cachedFonts = new Dictionary<predefinedFont, pdfAbstractFont>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfDrawingContext"/> class.
        /// </summary>
        /// <param name="templates">The templates.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="page">The page.</param>
        /// <param name="bookmarks">The bookmarks.</param>
        /// <param name="region">The region.</param>
        /// <param name="tocRectangles">The TOC rectangles.</param>
        /// <param name="bookmark">The bookmark.</param>
        public PdfDrawingContext(TemplateCollection templates, pdfDocument doc, pdfPage page, List<pdfBookmarkNode> bookmarks, Rectangle region, List<PdfSharp.Pdf.PdfRectangle> tocRectangles, string bookmark = @"")
        {
            Templates = templates;
            Document = doc;
            Page = page;
            Region = region;
            Bookmarks = bookmarks;
            Bookmark = bookmark;
            TocRectangles = tocRectangles;

            // A named context opens a bookmark for its lifetime, and Dispose closes it. Contexts
            // must therefore be disposed in reverse order of creation to keep the stack nesting
            // right.
            if (!String.IsNullOrEmpty(Bookmark))
            {
                PushBookmark(Bookmark);
            }
        }

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        /// <value></value>
        public pdfDocument Document { get; set; }

        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        /// <value></value>
        public pdfPage Page { get; set; }

        /// <summary>
        /// Gets or sets the drawing region.
        /// </summary>
        /// <value></value>
        public Rectangle Region { get; set; }

        /// <summary>
        /// Gets the width of the region.
        /// </summary>
        public int Width => Region.Width;

        /// <summary>
        /// Gets the height of the region.
        /// </summary>
        public int Height => Region.Height;

        /// <summary>
        /// Gets the size of the region.
        /// </summary>
        public Size Size => new(Width, Height);

        /// <summary>
        /// Gets the bounds of the region.
        /// </summary>
        public Rectangle Bounds => new(0, 0, Width, Height);

        /// <summary>
        /// Gets or sets the templates.
        /// </summary>
        /// <value>The templates.</value>
        public TemplateCollection Templates { get; set; }

        /// <summary>
        /// Gets or sets the TOC rectangles.
        /// </summary>
        /// <value>The TOC rectangles.</value>
        private List<PdfSharp.Pdf.PdfRectangle> TocRectangles { get; set; }

        /// <summary>
        /// Gets or sets the bookmark.
        /// </summary>
        /// <value>The bookmark.</value>
        protected string Bookmark { get; set; }

        /// <summary>
        /// Gets the bookmarks.
        /// </summary>
        /// <value>The bookmarks.</value>
        protected List<pdfBookmarkNode> Bookmarks { get; private set; }

        /// <summary>
        /// Gets a resource, such as an image or box element.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <returns></returns>
        public object GetResource(string resourceName)
        {
            if (Templates is null)
            {
                return null;
            }

            return Templates.GetImage(resourceName);
        }

        /// <summary>
        /// Draws a rectangle.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="fill">The fill.</param>
        /// <param name="stroke">The stroke.</param>
        /// <param name="strokeWidth">Width of the stroke.</param>
        public void DrawRectangle(Rectangle bounds, Color fill, Color stroke, int strokeWidth)
        {
            // With no stroke colour, the fill colour is also used as the edge and the border pass
            // below is skipped.
            if (stroke == Color.Empty)
            {
                stroke = fill;
                strokeWidth = 0;
            }

            // PDF y grows upward from the page bottom, so every y is flipped as page height minus
            // (region top plus y).
            if (fill != Color.Empty)
            {
                Page.drawRectangle(Region.Left + bounds.Left, Page.height - (Region.Top + bounds.Top), Region.Left + bounds.Right, Page.height - (Region.Top + bounds.Bottom), stroke.ToPdfColor(), fill.ToPdfColor());
            }

            // The border is drawn as four filled strips inside the bounds, each strokeWidth thick.
            // With bounds 0,0,100,50 and width 2, the top strip covers rows 0 to 2 and the left
            // strip covers columns 0 to 2.
            if (stroke != Color.Empty && strokeWidth > 0)
            {
                Page.drawRectangle(Region.Left + bounds.Left, Page.height - (Region.Top + bounds.Top), Region.Left + bounds.Right, Page.height - (Region.Top + bounds.Top + strokeWidth), pdfColor.NoColor, stroke.ToPdfColor());
                Page.drawRectangle(Region.Left + bounds.Left, Page.height - (Region.Top + bounds.Bottom), Region.Left + bounds.Right, Page.height - (Region.Top + bounds.Bottom - strokeWidth), pdfColor.NoColor, stroke.ToPdfColor());
                Page.drawRectangle(Region.Left + bounds.Left, Page.height - (Region.Top + bounds.Top), Region.Left + bounds.Left + strokeWidth, Page.height - (Region.Top + bounds.Bottom), pdfColor.NoColor, stroke.ToPdfColor());
                Page.drawRectangle(Region.Left + bounds.Right, Page.height - (Region.Top + bounds.Top), Region.Left + bounds.Right - strokeWidth, Page.height - (Region.Top + bounds.Bottom), pdfColor.NoColor, stroke.ToPdfColor());
            }
        }

        /// <summary>
        /// Draws a line.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="outline">The outline.</param>
        /// <param name="outlineThickness">The outline thickness.</param>
        public void DrawLine(Point start, Point end, Color outline, int outlineThickness)
        {
            Page.drawLine(Region.Left + start.X, Page.height - (Region.Top + start.Y), Region.Left + end.X, Page.height - (Region.Top + end.Y), outline.ToPdfColor(), outlineThickness);
        }

        private void DrawMissingImage(Rectangle bounds)
        {
            Page.drawRectangle(Region.Left + bounds.Left, Page.height - (Region.Top + bounds.Top), Region.Left + bounds.Right, Page.height - (Region.Top + bounds.Bottom), pdfColor.Black, pdfColor.White, 1);
            string text = @"Image Not Available";
            pdfAbstractFont font = Document.getFontReference(predefinedFont.Helvetica);
            int size = 10;
            int width = font.getWordWidth(text, size);
            // The placeholder text is centred in the bounds using the Helvetica width at size 10.
            // Its height is taken as the font size.
            DrawText(new Rectangle((bounds.X + (bounds.Width / 2)) - (width / 2), (bounds.Y + (bounds.Height / 2)) - (size / 2), width, size), text, size, FontStyle.Regular, false);
        }

        /// <summary>
        /// Draws an image (from file).
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="showMissingImage">Set to <see langword="true"/> to show a image missing image, <see langword="false"/> otherwise.</param>
        public void DrawImage(Rectangle bounds, string filename, bool showMissingImage)
        {
            if (File.Exists(filename))
            {
                // The file path is used both as the source and as the reference name in the
                // document.
                Document.addImageReference(filename, filename);

                pdfImageReference image = Document.getImageReference(filename);
                // The y passed to addImage is the bottom edge of the image: the flipped top minus
                // the bounds height.
                Page.addImage(image, Region.Left + bounds.Left, Page.height - (Region.Top + bounds.Top) - bounds.Height, bounds.Height, bounds.Width);
            }
            else if (showMissingImage)
            {
                DrawMissingImage(bounds);
            }
        }

        /// <summary>
        /// Draws an image (from Image object).
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="image">The image.</param>
        /// <param name="showMissingImage">Set to <see langword="true"/> to show a image missing image, <see langword="false"/> otherwise.</param>
        public void DrawImage(Rectangle bounds, Image image, bool showMissingImage)
        {
            if (image != null)
            {
                // Every call registers a new uniquely named reference. Drawing the same Image
                // object twice therefore adds it to the document twice.
                string reference = Guid.NewGuid().ToString();
                Document.addImageReference(image, reference);

                pdfImageReference pdfImage = Document.getImageReference(reference);
                Page.addImage(pdfImage, Region.Left + bounds.Left, Page.height - (Region.Top + bounds.Top) - bounds.Height, bounds.Height, bounds.Width);
            }
            else if (showMissingImage)
            {
                DrawMissingImage(bounds);
            }
        }

        /// <summary>
        /// Draws the text.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="text">The text.</param>
        /// <param name="size">The size.</param>
        /// <param name="style">The style.</param>
        /// <param name="isTocItem">if set to <c>true</c> [is toc item].</param>
        public void DrawText(Rectangle bounds, string text, int size, FontStyle style, bool isTocItem)
        {
            DrawText(bounds, text, size, style, Color.Black, isTocItem);
        }

        /// <summary>
        /// Draws text.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="text">The text.</param>
        /// <param name="size">The size.</param>
        /// <param name="style">The style.</param>
        /// <param name="color">The color.</param>
        /// <param name="isTocItem">if set to <c>true</c> [is toc item].</param>
        public void DrawText(Rectangle bounds, string text, int size, FontStyle style, Color color, bool isTocItem)
        {
            pdfAbstractFont font = GetFont(style);

            int x1 = Region.Left + bounds.Left;
            int y1 = Page.height - (Region.Top + bounds.Top);
            int x2 = Region.Left + bounds.Right;
            int y2 = Page.height - (Region.Top + bounds.Bottom);

            pdfFontDefinition fdef = PdfTextHelper.GetFontDefinition(font);
            // The descender is given in thousandths of the font size and is negative. For size 10
            // and descender -207 the offset is ceil(2.07) = 3, which lifts the baseline so
            // descenders stay inside the bounds.
            int yoffset = Convert.ToInt32(Math.Ceiling(size * (-fdef.descender / 1000d)));

            // The recorded rectangle makes this text area clickable as a table-of-contents link.
            // Its coordinates are page units with y flipped.
            if (isTocItem)
            {
                // Calculate the TOC rectange for linking.
                PdfSharp.Pdf.PdfRectangle r = new PdfSharp.Pdf.PdfRectangle(new PdfSharp.Drawing.XPoint(x1 + yoffset, y1), new PdfSharp.Drawing.XPoint(x2, y2));
                TocRectangles.Add(r);
            }

            // The text baseline sits at the bottom of the bounds, raised by the descender offset.
            Page.addText(text, x1, y1 - bounds.Height + yoffset, font, size, color.ToPdfColor());
        }

        /// <summary>
        /// Strips the invalid characters.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="style">The style.</param>
        /// <returns>The text with all invalid characters removed.</returns>
        public string StripInvalidCharacters(string text, FontStyle style)
        {
            pdfAbstractFont font = GetFont(style);
            return StripInvalidCharacters(text, font);
        }

        private string StripInvalidCharacters(string text, pdfAbstractFont font)
        {
            // Null or empty text is returned unchanged, without looking up a font.
            if (!String.IsNullOrEmpty(text))
            {
                return PdfTextHelper.StripInvalidCharacters(text, font);
            }

            return text;
        }

        /// <summary>
        /// Measures the text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="size">The size.</param>
        /// <param name="style">The style.</param>
        /// <returns>The size of the text.</returns>
        public Size MeasureText(string text, int size, FontStyle style)
        {
            // Null or empty text measures as zero wide and one line high without touching the font.
            if (String.IsNullOrEmpty(text))
            {
                return new Size(0, size);
            }

            pdfAbstractFont font = GetFont(style);

            try
            {
                // The height is the font size itself, not the measured glyph height.
                int width = font.getWordWidth(text, size);
                return new Size(width, size);
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so callers still see the failure.
                log4net.LogManager.GetLogger(GetType()).Error("Unable to calculate width of text.", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the font.
        /// </summary>
        /// <param name="style">The style.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        protected pdfAbstractFont GetFont(FontStyle style)
        {
            predefinedFont font;

            // Only these four style combinations are supported. Any other flag, such as Underline
            // or Strikeout, throws NotSupportedException.
            if (style == FontStyle.Regular)
            {
                font = predefinedFont.Helvetica;
            }
            else if (style == FontStyle.Bold)
            {
                font = predefinedFont.Helvetica_Bold;
            }
            else if (style == FontStyle.Italic)
            {
                font = predefinedFont.Helvetica_Oblique;
            }
            else if (style == (FontStyle.Bold | FontStyle.Italic))
            {
                font = predefinedFont.Helvetica_BoldOblique;
            }
            else
            {
                throw new NotSupportedException();
            }

            if (!cachedFonts.ContainsKey(font))
            {
                cachedFonts.Add(font, Document.getFontReference(font));
            }

            return cachedFonts[font];
        }

        /// <summary>
        /// Creates a drawing context for a sub-region of the current drawing context.
        /// </summary>
        /// <param name="bounds">The bounds of the new context.</param>
        /// <returns>The new drawing context.</returns>
        public IDrawingContext CreateDrawingContext(Rectangle bounds)
        {
            return CreateDrawingContext(bounds, String.Empty);
        }

        /// <summary>
        /// Creates a drawing context for a sub-region of the current drawing context.
        /// </summary>
        /// <param name="bounds">The bounds of the new context.</param>
        /// <param name="bookmark">The bookmark.</param>
        /// <returns>The new drawing context.</returns>
        public IDrawingContext CreateDrawingContext(Rectangle bounds, string bookmark)
        {
            // The bounds are relative to this context's region, so nested contexts add up their
            // offsets into page coordinates.
            Rectangle newRegion = new Rectangle(Region.Left + bounds.Left, Region.Top + bounds.Top, bounds.Width, bounds.Height);
            return new PdfDrawingContext(Templates, Document, Page, Bookmarks, newRegion, TocRectangles, bookmark);
        }

        /// <summary>
        /// Pushes a bookmark onto the stack (for navigation purposes).
        /// </summary>
        /// <param name="bookmark">The bookmark.</param>
        public void PushBookmark(string bookmark)
        {
            // The destination scrolls to the top of this region on the current page and fits the
            // page width there.
            pdfBookmarkNode newBookmark = new pdfBookmarkNode(bookmark, Page, false, pdfDestinationFactory.createPdfDestinationFitH(Page.height - Region.Top));
            Debug.IndentLevel++;

            // Bookmarks works as a stack. The new node becomes a child of the node currently on
            // top, then becomes the top itself.
            if (Bookmarks.Count > 0)
            {
                Bookmarks[Bookmarks.Count - 1].addChildNode(newBookmark);
            }

            Bookmarks.Add(newBookmark);
        }

        /// <summary>
        /// Pops a bookmark from the stack.
        /// </summary>
        public void PopBookmark()
        {
            Debug.IndentLevel--;
            // This removes the node from the stack only. It stays in the tree under its parent.
            Bookmarks.RemoveAt(Bookmarks.Count - 1);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // A pop happens only when the constructor pushed a bookmark, which keeps push and pop
            // paired.
            if (!String.IsNullOrEmpty(Bookmark))
            {
                PopBookmark();
            }
        }
    }
}
