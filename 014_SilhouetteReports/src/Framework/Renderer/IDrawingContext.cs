using System;
using System.Drawing;

namespace Silhouette.Reports.Framework.Renderer
{
    /// <summary>
    ///     The IDrawingContext interface provides implementations with a mechanism to draw layout elements.
    /// </summary>
    /// <remarks>
    ///     In this context, an element describes something like a rectangle or text - a drawing which can be generated
    ///     from one of the <see cref="IDrawingContext">draw</see> methods in this interface.
    /// </remarks>
    public interface IDrawingContext : IDisposable
    {
        /// <summary>
        ///     Gets the width of the drawing context.
        /// </summary>
        int Width { get; }

        /// <summary>
        ///     Gets the height of the drawing context.
        /// </summary>
        int Height { get; }

        /// <summary>
        ///     Gets the size of the drawing context.
        /// </summary>
        Size Size { get; }

        /// <summary>
        ///     Gets the bounding rectangle of the drawing context.
        /// </summary>
        Rectangle Bounds { get; }

        /// <summary>
        ///     Gets a named resource from the PDF resource collection. This could be an image or a font or something else.
        /// </summary>
        /// <param name="resourceName">
        ///     The name of the resource to retrieve.
        /// </param>
        /// <returns>
        ///     The required resource, or null if no such resource exists.
        /// </returns>
        object GetResource(string resourceName);

        /// <summary>
        ///     Draws a rectangle on the rendering surface.
        /// </summary>
        /// <param name="bounds">
        ///     The dimensions of the rectangle to draw.
        /// </param>
        /// <param name="fill">
        ///     The colour to fill the rectangle with.
        /// </param>
        /// <param name="outline">
        ///     The colour of the rectangle outline.
        /// </param>
        /// <param name="outlineThickness">
        ///     The thickness of the rectangle outline.
        /// </param>
        void DrawRectangle(Rectangle bounds, Color fill, Color outline, int outlineThickness);

        /// <summary>
        ///     Draws an image on the rendering surface.
        /// </summary>
        /// <param name="bounds">
        ///     The bounding rectangle to draw the image in.
        /// </param>
        /// <param name="filename">
        ///     Name of file containing the image data.
        /// </param>
        /// <param name="showMissingImage">
        ///     Indicates whether a placeholder image should be drawn in the specified bounds if the image
        ///     referenced by the file <paramref name="filename"/> cannot be drawn.
        /// </param>
        void DrawImage(Rectangle bounds, string filename, bool showMissingImage);

        /// <summary>
        ///     Draws an image on the rendering surface.
        /// </summary>
        /// <param name="bounds">
        ///     The bounding rectangle to draw the image in.
        /// </param>
        /// <param name="image">
        ///     A reference to the image to display.
        /// </param>
        /// <param name="showMissingImage">
        ///     Indicates whether a placeholder image should be drawn in the specified bounds if
        ///     <paramref name="image">the image</paramref> cannot be drawn.
        /// </param>
        void DrawImage(Rectangle bounds, Image image, bool showMissingImage);

        /// <summary>
        ///     Draws text at a specific location in the context.
        /// </summary>
        /// <param name="bounds">
        ///     The bounding rectangle of the text to draw.
        /// </param>
        /// <param name="text">
        ///     The text to draw.
        /// </param>
        /// <param name="size">
        ///     The size of the font to render the text in.
        /// </param>
        /// <param name="color">
        ///     The colour of the text to draw.
        /// </param>
        /// <param name="style">
        ///     The style of the text to draw.
        /// </param>
        /// <remarks>Font size unit is 'point' (e.g. 12 is 12pt).</remarks>
        void DrawText(Rectangle bounds, string text, int size, FontStyle style, Color color, bool isTocItem);

        /// <summary>
        ///     Remove non-basic ascii character from the string.
        /// </summary>
        /// <remarks>Brute-force hack to solve an issue related to
        /// https://bugs.eclipse.org/bugs/show_bug.cgi?id=568464</remarks>
        /// <param name="text">
        ///     The text to replace the characters on.
        /// </param>
        /// <param name="style">
        ///     The font style to use when drawing the printable characters once the text has been cleared up.
        /// </param>
        /// <returns>The text, with all (non Basic Latin (and U+00B0 to U+00B9)) characters removed.</returns>
        string StripInvalidCharacters(string text, FontStyle style);

        /// <summary>
        ///     Returns the size of the specified text if it were to be drawn in the specified style at the specified size.
        /// </summary>
        /// <param name="text">
        ///     The text to measure.
        /// </param>
        /// <param name="size">
        ///     The size of the font to measure the text in.
        /// </param>
        /// <param name="style">
        ///     The font style to measure the text in.
        /// </param>
        /// <returns>
        ///     The size of specified text when rendered.
        /// </returns>
        Size MeasureText(string text, int size, FontStyle style);

        /// <summary>
        /// Adds a bookmark to the drawing context which points to the top of this element.
        /// </summary>
        /// <param name="bookmark">Bookmark name.</param>
        /// <remarks>When generating the actual PDF file, a TOC element is generated for each bookmark.
        /// The only way to remove a bookmark from the stack is by calling <see cref="PopBookmark"/> - otherwise,
        /// all other elements drawn on the PDF page will also be bookmarked.</remarks>
        void PushBookmark(string bookmark);

        /// <summary>
        /// Removes the first bookmark from the bookmark stack, so that any the current element is not hyperlinked.
        /// </summary>
        /// <remarks>If the current element being drawn contains a child element, this must also
        /// be bookmarked by calling <see cref="PushBookmark"/>.</remarks>
        void PopBookmark();

        /// <summary>
        /// Creates a sub drawing context.
        /// </summary>
        /// <param name="bounds">Bounds for the sub drawing context.</param>
        /// <returns>A sub drawing context.</returns>
        IDrawingContext CreateDrawingContext(Rectangle bounds);

        /// <summary>
        /// Creates a sub drawing context.
        /// </summary>
        /// <param name="bounds">Bounds of the drawing context.</param>
        /// <param name="bookmark">Bookmark associated with the drawing context.</param>
        /// <returns>A sub drawing context.</returns>
        /// <remarks>The <paramref name="bookmark"/> prefixed with a #.</remarks>
        IDrawingContext CreateDrawingContext(Rectangle bounds, string bookmark);
    }
}
