/*
 * Measures and draws a block of text split into lines that fit a width. PerformWordWrap does the
 * splitting for both measuring and drawing, and it caches its last result keyed only by the
 * content and the width. Without WordWrap the text stays on one line, unless ClipToBounds is set
 * and the line is too wide; in that case the wrapping loop runs and only its first line is kept.
 * Draw stacks the lines downward inside the region returned by Align.
 */
namespace Silhouette.Reports.Framework.Layout.Elements
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Silhouette.Reports.Framework.Renderer;

    public class Text : Element
    {
        /// <summary>
        /// Space, semicolon and newline end a candidate line; only newline forces one.
        /// </summary>
        private static char[] allBreakingCharacters = { ' ', ';', '\n' };
        private static char[] hardBreakingCharacters = { '\n' };

        public string Content { get; set; }

        public int? Width { get; set; }

        public int FontSize { get; set; }

        public FontStyle FontStyle { get; set; }

        public bool WordWrap { get; set; }

        public bool ClipToBounds { get; set; }

        public Color FontColor { get; set; }

        public bool IsTocItem { get; set; }

        private WordWrapInfo cachedWordWrapInfo;
        private string cachedText;
        private int cachedMaxWidth;

        /// <summary>
        /// Constructors chain to the six-argument form, defaulting to font size 8, regular style,
        /// no word wrap, black and IsTocItem false.
        /// </summary>
        public Text()
            : this(string.Empty)
        {
        }

        public Text(string content)
            : this(content, 8, FontStyle.Regular)
        {
        }

        public Text(string content, int fontSize, FontStyle fontStyle)
            : this(content, fontSize, fontStyle, false)
        {
        }

        public Text(string content, int fontSize, FontStyle fontStyle, bool wordWrap)
            : this(content, fontSize, fontStyle, wordWrap, Color.Black, false)
        {
        }

        public Text(string content, int fontSize, FontStyle fontStyle, bool wordWrap, Color fontColor, bool isTocItem)
        {
            this.Content = content;
            this.FontSize = fontSize;
            this.FontStyle = fontStyle;
            this.WordWrap = wordWrap;
            this.FontColor = fontColor;
            this.IsTocItem = isTocItem;
        }

        // Given a string of text which is known to be too big and a maximum width
        // find the index in the array that will give a string t
        private int FindBreakInsideWord(IDrawingContext context, string text, int maxWidth)
        {
            // Grows the prefix one character at a time and returns the length of the longest
            // prefix that fits. Example: with every character 5 wide and maxWidth 17, the
            // 4-character prefix measures 20, so 3 is returned. A first character wider than
            // maxWidth returns 0. Text that fits whole reaches the throw, so callers pass only
            // text already known to be too wide.
            for (int i = 1; i <= text.Length; ++i)
            {
                var substring = text.Substring(0, i);
                var size = context.MeasureText(substring, this.FontSize, this.FontStyle);
                if (size.Width > maxWidth)
                {
                    return i - 1;
                }
            }

            throw new ApplicationException("Error could find a way to break the string into something less than " + maxWidth + " pixels wide");
        }

        private WordWrapInfo PerformWordWrap(IDrawingContext context, int maxWidth)
        {
            string text = this.Content;

            if (this.cachedWordWrapInfo != null && text.Equals(this.cachedText) && maxWidth == this.cachedMaxWidth)
            {
                return this.cachedWordWrapInfo;
            }

            // The key is stored before computing, so every return below leaves its result cached
            // under this content and width.
            this.cachedText = text;
            this.cachedMaxWidth = maxWidth;

            if (string.IsNullOrEmpty(text))
            {
                // Empty text still reports one font size of height.
                return this.cachedWordWrapInfo = new WordWrapInfo(string.Empty, new Size(0, this.FontSize));
            }

            // Handle no wordwrapping as special case
            if (!this.WordWrap)
            {
                // Invalid characters are stripped before measuring, and the stripped text is what
                // gets drawn. When clipping is on and the text is too wide, execution falls
                // through to the loop.
                string strippedText = context.StripInvalidCharacters(text, this.FontStyle);
                var sizeOfWholeText = context.MeasureText(strippedText, this.FontSize, this.FontStyle);
                if (!this.ClipToBounds || maxWidth >= sizeOfWholeText.Width)
                {
                    this.cachedWordWrapInfo = new WordWrapInfo(strippedText, sizeOfWholeText);
                    return this.cachedWordWrapInfo;
                }
            }

            var lineInfo = new List<WordWrapLine>();

            int index = 0;
            int totalWidth = 0;
            int totalHeight = 0;

            // Carriage returns are removed so a CRLF pair breaks once, on its newline.
            text = text.Replace("\r", string.Empty);
            // -1 means no break point has been recorded yet on the current line.
            int previousBreakingCharacter = -1;

            while (text.Length > 0)
            {
                // The search starts one past the previous break so the same break character is not
                // found again; at the start of a line it starts at the first character.
                int breakingCharacter = text.IndexOfAny(allBreakingCharacters, previousBreakingCharacter + 1);
                if (breakingCharacter == -1)
                {
                    breakingCharacter = text.Length;
                }
                else if (text[breakingCharacter] == ';')
                {
                    // A semicolon stays on the end of the line it closes
                    ++breakingCharacter;
                }

                // The candidate line runs from the start of the remaining text up to this break,
                // so earlier break points on the same line stay inside it.
                string substring = text.Substring(0, breakingCharacter);
                substring = context.StripInvalidCharacters(substring, this.FontStyle);

                // Check the selected character is not too big for the space
                var size = context.MeasureText(substring, this.FontSize, this.FontStyle);
                bool wordTooBigForSpace = size.Width > maxWidth;

                // Also check if this is a quaranteed break (eg newline)
                bool forcedBreak = breakingCharacter < text.Length && Array.IndexOf(hardBreakingCharacters, text[breakingCharacter]) != -1;

                // Also treat the end of string as a forced break
                bool isEndOfLine = breakingCharacter == text.Length;

                // A candidate that fits and reaches neither a newline nor the end only records its
                // break, and the next search extends the line. Example with room for 'the quick'
                // but not 'the quick brown': breaks at 3 and 9 are recorded, the whole string at
                // 15 is too wide, so the line rewinds to 9 and 'brown' starts the next line.
                if (wordTooBigForSpace || forcedBreak || isEndOfLine)
                {
                    if (wordTooBigForSpace)
                    {
                        // Try rewinding to the last breaking character, otherwise just start chopping the line up
                        breakingCharacter = previousBreakingCharacter > 0 ? previousBreakingCharacter : this.FindBreakInsideWord(context, substring, maxWidth);
                        // A result of 0 means not even one character fits within maxWidth.
                        if (breakingCharacter == 0)
                        {
                            throw new ApplicationException("Current line is too wide for space, but is unable to be shortened");
                        }

                        // The shortened line is measured again so the stored size and the totals
                        // match what remains.
                        substring = substring.Substring(0, breakingCharacter);
                        size = context.MeasureText(substring, this.FontSize, this.FontStyle);
                    }

                    lineInfo.Add(new WordWrapLine(substring, size));
                    text = text.Substring(breakingCharacter);

                    // Remove starting spaces and the one newline that ended the line, so blank lines
                    // are kept.
                    text = text.TrimStart(' ');
                    // Example: 'a', two newlines, then 'b' yields the lines 'a', an empty line,
                    // and 'b'.
                    text = text.Length > 0 && text[0] == '\n' ? text.Substring(1).TrimStart(' ') : text;

                    // Start a new line
                    previousBreakingCharacter = -1;

                    totalWidth = Math.Max(totalWidth, size.Width);
                    totalHeight += size.Height;
                }
                else
                {
                    // remember where the last break was
                    previousBreakingCharacter = breakingCharacter;
                }

                // In clipping mode only the first line is kept.
                if (!this.WordWrap && lineInfo.Count == 1)
                {
                    var line = lineInfo[0];
                    this.cachedWordWrapInfo = new WordWrapInfo(line.Text, line.Size);
                    return this.cachedWordWrapInfo;
                }
            }

            return this.cachedWordWrapInfo = new WordWrapInfo(lineInfo, new Size(totalWidth, totalHeight));
        }

        public override void Draw(IDrawingContext context)
        {
            context.DrawRectangle(context.Bounds, this.Background, System.Drawing.Color.Empty, 0);

            // Draw wraps to the width of its bounds, not to the Width property used by
            // CalculateMinimumSize.
            var info = this.PerformWordWrap(context, context.Bounds.Size.Width);
            // Lines is empty when the content consists only of carriage returns; empty content
            // still yields one empty line. Returning here leaves DrawingComplete unset.
            if (info.Lines.Count == 0)
            {
                return;
            }

            var spaceRequired = info.TotalSize;

            var region = this.Align(context, spaceRequired);

            int left = region.Left;
            int top = region.Top;
            int lineCount = info.Lines.Count;

            for (int i = 0; i < lineCount; ++i)
            {
                spaceRequired = info.Lines[i].Size;
                // top advances before drawing, so each line's rectangle ends at the new top.
                // Example: region top 100 and line heights 10 and 12 draw at y 100 and 110.
                top += spaceRequired.Height;

                context.DrawText(new Rectangle(left, top - spaceRequired.Height, spaceRequired.Width, spaceRequired.Height), info.Lines[i].Text, this.FontSize, this.FontStyle, this.FontColor, this.IsTocItem);
            }

            // All lines are drawn in one call, so text is never continued across calls.
            this.DrawingComplete = true;
        }

        public override Size CalculateActualSize(IDrawingContext context, Size max)
        {
            return this.CalculateMinimumSize(context, max);
        }

        public override Size CalculateMinimumSize(IDrawingContext context, Size max)
        {
            if (this.Width.HasValue)
            {
                var size = this.PerformWordWrap(context, this.Width.Value).TotalSize;
                size.Width = this.Width.Value;
                return size;
            }

            return this.PerformWordWrap(context, max.Width).TotalSize;
        }

        private struct WordWrapLine
        {
            private Size size;
            private string text;

            public WordWrapLine(string text, Size size)
            {
                this.text = text;
                this.size = size;
            }

            public Size Size => this.size;

            public string Text => this.text;
        }

        /// <summary>
        /// Wrapping result: the lines in order and the size of the whole block. The list
        /// constructor keeps the given list rather than copying it.
        /// </summary>
        private class WordWrapInfo
        {
            public WordWrapInfo()
            {
                this.TotalSize = Size.Empty;
                this.Lines = new List<WordWrapLine>(0);
            }

            public WordWrapInfo(string text, Size size)
            {
                this.TotalSize = size;
                this.Lines = new List<WordWrapLine>(1);
                this.Lines.Add(new WordWrapLine(text, size));
            }

            public WordWrapInfo(List<WordWrapLine> lines, Size totalSize)
            {
                this.TotalSize = totalSize;
                this.Lines = lines;
            }

            public Size TotalSize { get; private set; }

            public List<WordWrapLine> Lines { get; private set; }
        }
    }
}
