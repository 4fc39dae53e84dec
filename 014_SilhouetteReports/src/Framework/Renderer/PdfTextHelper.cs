/*
 * Replaces characters that a sharpPDF font cannot render with spaces. The font's definition is
 * read from its non-public field by reflection, and its metrics array is indexed by character
 * code. A character counts as renderable only when its code falls inside that array and the entry
 * there is not null. StripInvalidCharacters scans the text first and builds a new string only when
 * it finds such a character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using sharpPDF.Fonts;

namespace Silhouette.Reports.Framework.Renderer;

/// <summary>
/// Class that encompassasses the methods needed for PDF text.
/// </summary>
public static class PdfTextHelper
{
    /// <summary>
    /// The field is looked up once, on first use, and then reused for every font.
    /// </summary>
    private static readonly Lazy<FieldInfo> FontDefinitionFieldInfo = new Lazy<FieldInfo>(() =>
    {
        return typeof(pdfAbstractFont).GetField(@"_fontDefinition", BindingFlags.NonPublic | BindingFlags.Instance);
    });

    /// <summary>
    /// Gets the font definition for the specified font.
    /// </summary>
    /// <param name="font">The font.</param>
    /// <returns>The font definition.</returns>
    public static pdfFontDefinition GetFontDefinition(pdfAbstractFont font)
    {
        if (font is null)
        {
            throw new ArgumentNullException(nameof(font));
        }

        return (pdfFontDefinition)FontDefinitionFieldInfo.Value.GetValue(font);
    }

    /// <summary>
    /// Strips invalid characters from the specified text.
    /// </summary>
    /// <param name="input">The text.</param>
    /// <param name="font">The font.</param>
    /// <returns>The text with invalid characters stripped.</returns>
    public static string StripInvalidCharacters(string input, pdfAbstractFont font)
    {
        if (font is null)
        {
            throw new ArgumentNullException(nameof(font));
        }

        if (String.IsNullOrEmpty(input))
        {
            return input;
        }

        // Text that only has characters the font can render comes back as the same string, with no
        // new string built.
        if (!HasInvalidCharacters(input, font))
        {
            return input;
        }

        return ReplaceInvalidCharacters(input, font);
    }

    private static bool HasInvalidCharacters(string input, pdfAbstractFont font)
    {
        foreach (char ch in input)
        {
            object metric = GetCharacterMetric(font, Convert.ToInt32(ch));

            if (metric is null)
            {
                return true;
            }
        }

        return false;
    }

    private static string ReplaceInvalidCharacters(string input, pdfAbstractFont font)
    {
        IEnumerable<char> chars = input.Select(c => ReplaceInvalidChar(c, font));
        return String.Concat(chars);
    }

    /// <summary>
    /// Keeps the output the same length as the input; for example "a?b", where the middle code has
    /// no metric, becomes "a b".
    /// </summary>
    private static char ReplaceInvalidChar(char c, pdfAbstractFont font)
    {
        object metric = GetCharacterMetric(font, Convert.ToInt32(c));

        if (metric != null)
        {
            return c;
        }

        return ' ';
    }

    private static object GetCharacterMetric(pdfAbstractFont font, int index)
    {
        pdfFontDefinition definition = GetFontDefinition(font);

        // A code outside the array is treated like a null entry, so indexing never goes past the
        // bounds of the array.
        if (index < 0 || index >= ((object[])definition.fontMetrics).Length)
        {
            return null;
        }

        return ((object[])definition.fontMetrics)[index];
    }
}
