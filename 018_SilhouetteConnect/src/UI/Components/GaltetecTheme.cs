using System.Drawing;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// Defines colors, fonts, etc. used in the Silhouette Retail colour
    /// scheme.
    /// </summary>
    public static class GaltetecTheme
    {
        /// <summary>
        /// Colour for strong grey text
        /// </summary>
        public static readonly Color StrongGrey = Color.FromArgb(60, 60, 60);

        /// <summary>
        /// Colour for disabled grey text
        /// </summary>
        public static readonly Color DisabledGrey = Color.FromArgb(160, 160, 160);

        /// <summary>
        /// Colour for the delete command button
        /// </summary>
        public static readonly Color VerbRed = Color.FromArgb(160, 0, 0);

        /// <summary>
        /// Colour for the open command button
        /// </summary>
        public static readonly Color VerbGreen = Color.FromArgb(0, 128, 0);

        /// <summary>
        /// Colour for the zoom command button
        /// </summary>
        public static readonly Color VerbBlue = Color.FromArgb(0, 0, 255);

        /// <summary>
        /// Colour for menu entry highlighted text
        /// </summary>
        public static readonly Color HighlightBlue = Color.FromArgb(51, 153, 255);

        /// <summary>
        /// Colour for form background
        /// </summary>
        public static readonly Color BackgroundGrey = Color.FromArgb(240, 240, 240);

        /// <summary>
        /// Colour for a field that has a validation error
        /// </summary>
        public static readonly Color FieldValidationRed = Color.FromArgb(255, 170, 170);

        /// <summary>
        /// Colour for error message text
        /// </summary>
        public static readonly Color ErrorRed = Color.FromArgb(255, 0, 0);

        /// <summary>
        /// Colour for positive confirmation lights
        /// </summary>
        public static readonly Color TickGreen = Color.FromArgb(0, 255, 0);

        /// <summary>
        /// Colour for information boxes
        /// </summary>
        public static readonly Color InfoYellow = Color.FromArgb(247, 255, 21);

        /// <summary>
        /// Colour for warning boxes
        /// </summary>
        public static readonly Color WarningOrange = Color.FromArgb(255, 127, 0);

        /// <summary>
        /// Brush for use in highlighting lines in a listview
        /// </summary>
        public static readonly Brush HighlightBlueBrush = new SolidBrush( Color.FromArgb(51, 153, 255));

        /// <summary>
        /// Major heading font to use on a form
        /// </summary>
        public static readonly Font MajorHeadingFont = new Font("Verdana", 32, FontStyle.Bold);

        /// <summary>
        /// Normal heading font to use on a form
        /// </summary>
        public static readonly Font MainHeadingFont = new Font("Verdana", 29, FontStyle.Bold);

        /// <summary>
        /// Slightly smaller than the main heading font
        /// </summary>
        public static readonly Font SubMainHeadingFont = new Font("Verdana", 26, FontStyle.Bold);

        /// <summary>
        /// Sub headings on a form
        /// </summary>
        public static readonly Font SubHeadingFont = new Font("Verdana", 22, FontStyle.Bold);

        /// <summary>
        /// Font to use for individual details
        /// </summary>
        public static readonly Font CaptionFont = new Font("Verdana", 20, FontStyle.Bold);

        /// <summary>
        /// Font to use for normal text
        /// </summary>
        public static readonly Font NormalFont = new Font("Verdana", 11);

        /// <summary>
        /// Small font for text
        /// </summary>
        public static readonly Font SmallFont = new Font("Verdana", 10);

        /// <summary>
        /// Tiny font for text
        /// </summary>
        public static readonly Font TinyFont = new Font("Verdana", 8);

        /// <summary>
        /// Super tiny font for text
        /// </summary>
        public static readonly Font SuperTinyFont = new Font("Verdana", 7);

        /// <summary>
        /// Bold version of normal text
        /// </summary>
        public static readonly Font EmphasisFont = new Font("Verdana", 11, FontStyle.Bold);
    }
}
