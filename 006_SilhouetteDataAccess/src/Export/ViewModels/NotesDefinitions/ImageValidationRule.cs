/*
 * Describes one image validation rule and turns its nullable limits into English sentences for the
 * export template. The image count, outline and ruler descriptions share one pattern. An equal
 * minimum and maximum gives an exact count. Otherwise the sentence gives a range, where a null
 * minimum reads as 0 and a null maximum reads as unlimited.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Silhouette.DataAccess.Export.ViewModels.NotesDefinitions
{
    public class ImageValidationRule
    {
        public bool AllowOutlines { get; set; }

        public bool AllowRulers { get; set; }

        public string ImageCountRuleDescription
        {
            get
            {
                // Exact-count branch: min 3 and max 3 with outlines off give "Capture 3 reference
                // images." A null minimum counts as 0, so min null with max 0 also matches this
                // branch.
                if (ImageMax != null && (ImageMin ?? 0) == ImageMax)
                {
                    return ImageMax == 1
                        ? $"Capture {ImageMax} {ImageType} image."
                        : $"Capture {ImageMax} {ImageType} images.";
                }
                // Range branch: min null and max null give "Capture between 0 and unlimited
                // reference images."
                return $"Capture between {ImageMin ?? 0} and {(ImageMax != null ? ImageMax.Value.ToString(CultureInfo.InvariantCulture) : "unlimited")} {ImageType} images.";
            }
        }

        public int? ImageMax { get; set; }

        public int? ImageMin { get; set; }

        /// <summary>
        /// OutlineMin &gt; 0 is false for a null minimum, so allowing outlines without a positive
        /// minimum gives "outlined or reference".
        /// </summary>
        public string ImageType => AllowOutlines ? (OutlineMin > 0 ? "outlined" : "outlined or reference") : "reference";

        public int? OutlineMax { get; set; }

        public int? OutlineMin { get; set; }

        public string OutlineRuleDescription
        {
            get
            {
                if (AllowOutlines)
                {
                    if (OutlineMax != null && (OutlineMin ?? 0) == OutlineMax)
                    {
                        return OutlineMax == 1
                            ? $"Each image must have {OutlineMax} outline."
                            : $"Each image must have {OutlineMax} outlines.";
                    }
                    return
                        $"Each image must have between {OutlineMin ?? 0} and {(OutlineMax != null ? OutlineMax.Value.ToString(CultureInfo.InvariantCulture) : "unlimited")} outlines.";
                }
                return "No outlines permitted.";
            }
        }

        public int? RulerMax { get; set; }

        public int? RulerMin { get; set; }

        public string RulerRuleDescription
        {
            get
            {
                if (AllowRulers)
                {
                    // RulerMin 0 and RulerMax 1 fall through to the range branch: "Each image must
                    // have between 0 and 1 rulers."
                    if (RulerMax != null && (RulerMin ?? 0) == RulerMax)
                    {
                        return RulerMax == 1
                            ? $"Each image must have {RulerMax} ruler."
                            : $"Each image must have {RulerMax} rulers.";
                    }
                    return
                        $"Each image must have between {RulerMin ?? 0} and {(RulerMax != null ? RulerMax.Value.ToString(CultureInfo.InvariantCulture) : "unlimited")} rulers.";
                }
                return "No rulers permitted.";
            }
        }

        /// <summary>
        /// Yields the three sentences lazily in a fixed order (image count, outlines, rulers), each
        /// recomputed from the current property values.
        /// </summary>
        public IEnumerable<string> RuleDescriptions
        {
            get
            {
                yield return ImageCountRuleDescription;
                yield return OutlineRuleDescription;
                yield return RulerRuleDescription;
            }
        }
    }
}
