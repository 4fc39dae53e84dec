// Part of the sharpPDF stand-in (sharpPDF is on no registry): PDFsharp's .NET Standard build finds
// no fonts by itself under Mono, so this resolver hands it the system's sans serif TrueType font
// (Liberation Sans, DejaVu Sans or Arial, whichever is installed) for every family name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace sharpPDF.Fonts
{
    internal sealed class SystemFontResolver : IFontResolver
    {
        internal const string FamilyName = "Helvetica";

        private static readonly object Sync = new object();
        private static bool registered;

        // Regular, bold, italic, bold italic file names of each candidate family, best first.
        private static readonly string[][] Candidates =
        {
            new[] { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf", "LiberationSans-Italic.ttf", "LiberationSans-BoldItalic.ttf" },
            new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf" },
            new[] { "arial.ttf", "arialbd.ttf", "ariali.ttf", "arialbi.ttf" },
        };

        private readonly string[] faces;
        private readonly bool[] found;

        private SystemFontResolver(string[] faces, bool[] found)
        {
            this.faces = faces;
            this.found = found;
        }

        internal static void Register()
        {
            lock (Sync)
            {
                if (registered)
                {
                    return;
                }

                if (GlobalFontSettings.FontResolver == null)
                {
                    string[] faces = FindFaces(out bool[] found);
                    GlobalFontSettings.FontResolver = new SystemFontResolver(faces, found);
                }

                registered = true;
            }
        }

        private static string[] FindFaces(out bool[] found)
        {
            Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string dir in FontDirectories().Where(Directory.Exists))
            {
                foreach (string file in SafeEnumerate(dir))
                {
                    string name = Path.GetFileName(file);
                    if (!files.ContainsKey(name))
                    {
                        files.Add(name, file);
                    }
                }
            }

            foreach (string[] family in Candidates)
            {
                if (files.TryGetValue(family[0], out string regular))
                {
                    // A missing style falls back to the regular face, made bold or slanted by PDFsharp.
                    found = family.Select(f => files.ContainsKey(f)).ToArray();
                    return family.Select(f => files.TryGetValue(f, out string path) ? path : regular).ToArray();
                }
            }

            throw new InvalidOperationException("No sans serif TrueType font (Liberation Sans, DejaVu Sans or Arial) was found for PDF text.");
        }

        private static IEnumerable<string> FontDirectories()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts");
            yield return "/usr/share/fonts";
            yield return "/usr/local/share/fonts";
            yield return "/Library/Fonts";
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts");
        }

        private static IEnumerable<string> SafeEnumerate(string dir)
        {
            try
            {
                return Directory.GetFiles(dir, "*.ttf", SearchOption.AllDirectories);
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            int index = (isBold ? 1 : 0) + (isItalic ? 2 : 0);
            if (found[index])
            {
                return new FontResolverInfo("face" + index);
            }

            return new FontResolverInfo("face0", isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            int index = int.Parse(faceName.Substring(4));
            return File.ReadAllBytes(faces[index]);
        }
    }
}
