/*
 * Tests how a Text layout element computes its minimum size when it wraps, clips or is re-measured
 * against a PDF drawing context. Each test measures its reference strings with the same context,
 * so expected widths follow the font metrics rather than fixed numbers. Every expected height is a
 * whole multiple of the 8 font size.
 */
using System.Collections.Generic;
using System.Drawing;
using PdfSharp.Pdf;
using Silhouette.Reports.Framework.Layout.Elements;
using Silhouette.Reports.Framework.Renderer;
using sharpPDF;
using sharpPDF.Bookmarks;
using Xunit;

namespace Silhouette.Reports.Tests
{
    public class TextTests
    {
        private static IDrawingContext Context(pdfDocument doc)
        {
            // Builds a context over a 500 by 500 rectangle and leaves its other inputs null or
            // empty; these tests only measure text.
            return new PDFRenderer.PdfDrawingContext(null, doc, null, new List<pdfBookmarkNode>(), new Rectangle(0, 0, 500, 500), new List<PdfRectangle>());
        }

        [Fact]
        public void CalculateMinimumSize_LineRewoundToEarlierBreak_IsAsWideAsTheKeptWords()
        {
            using (var doc = new pdfDocument("t", "a", true))
            {
                var context = Context(doc);
                var twoWords = context.MeasureText("aaa bbb", 8, FontStyle.Regular).Width;

                // The width fits "aaa bbb" exactly, so "ccc" wraps to a second line: two lines of
                // 8 give a height of 16.
                var size = new Text("aaa bbb ccc", 8, FontStyle.Regular, true).CalculateMinimumSize(context, new Size(twoWords, 100));

                Assert.Equal(new Size(twoWords, 16), size);
            }
        }

        [Fact]
        public void CalculateMinimumSize_ClippedTextMeasuredNarrowThenWide_KeepsTheWholeText()
        {
            using (var doc = new pdfDocument("t", "a", true))
            {
                var context = Context(doc);
                var text = new Text("aaa bbb ccc") { ClipToBounds = true };
                var whole = context.MeasureText("aaa bbb ccc", 8, FontStyle.Regular).Width;

                // This narrow first pass must not leave shortened content behind for the wider
                // pass that follows.
                text.CalculateMinimumSize(context, new Size(whole / 2, 100));

                Assert.Equal(whole, text.CalculateMinimumSize(context, new Size(whole, 100)).Width);
            }
        }

        [Fact]
        public void CalculateMinimumSize_ContentEmptiedThenMeasuredTwice_IsOneEmptyLine()
        {
            using (var doc = new pdfDocument("t", "a", true))
            {
                var context = Context(doc);
                var text = new Text("aaa bbb");
                text.CalculateMinimumSize(context, new Size(100, 100));
                text.Content = string.Empty;
                // Measuring twice after clearing the content checks that no earlier line layout
                // survives; empty text still takes up one line.
                text.CalculateMinimumSize(context, new Size(100, 100));

                Assert.Equal(new Size(0, 8), text.CalculateMinimumSize(context, new Size(100, 100)));
            }
        }

        [Fact]
        public void CalculateMinimumSize_BlankLineAndWrapAtSemicolon_KeepsBothInTheLayout()
        {
            using (var doc = new pdfDocument("t", "a", true))
            {
                var context = Context(doc);
                var firstLine = context.MeasureText("aaa;", 8, FontStyle.Regular).Width;

                // The width fits "aaa;" exactly, so the text breaks after the semicolon. The lines
                // "aaa;", "bbb", the blank line and "ccc" make four lines, and 4 × 8 = 32.
                var size = new Text("aaa;bbb\n\nccc", 8, FontStyle.Regular, true).CalculateMinimumSize(context, new Size(firstLine, 100));

                Assert.Equal(new Size(firstLine, 32), size);
            }
        }
    }
}
