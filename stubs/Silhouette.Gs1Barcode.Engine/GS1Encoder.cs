// Stand-in for Silhouette.Gs1Barcode.Engine.GS1Encoder, the wrapper around the native gs1encoders library (which
// can't be had here). It has only the members Gs1BarcodeGenerator calls: it parses the bracketed AI element string,
// builds the FNC1 data string and the human-readable lines, and hands the GS1 DataMatrix symbol and the BMP image
// on to ZXing.Net.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Common;
using ZXing.Datamatrix.Encoder;
using ZXing.Rendering;

namespace Silhouette.Gs1Barcode.Engine
{
    /// <summary>
    /// Encodes a GS1 element string as a barcode image held in memory.
    /// </summary>
    public class GS1Encoder
    {
        /// <summary>The symbology number of GS1 DataMatrix.</summary>
        private const int SymDataMatrix = 13;

        /// <summary>The output format number of a BMP image.</summary>
        private const int FormatBmp = 0;

        /// <summary>Codeword FNC1 in DataMatrix ASCII encodation.</summary>
        private const char Fnc1Codeword = (char)232;

        /// <summary>Codeword that pads the data up to the symbol's capacity.</summary>
        private const int PadCodeword = 129;

        /// <summary>
        /// The two-digit AI prefixes whose data has a predefined length (GS1 General Specifications), with that
        /// length; an element that starts with one of these needs no FNC1 after it.
        /// </summary>
        private static readonly Dictionary<string, int> PredefinedLengths = new Dictionary<string, int>
        {
            { "00", 18 }, { "01", 14 }, { "02", 14 }, { "03", 14 }, { "04", 16 },
            { "11", 6 }, { "12", 6 }, { "13", 6 }, { "14", 6 }, { "15", 6 }, { "16", 6 }, { "17", 6 }, { "18", 6 }, { "19", 6 },
            { "20", 2 }, { "31", 6 }, { "32", 6 }, { "33", 6 }, { "34", 6 }, { "35", 6 }, { "36", 6 }, { "41", 13 },
        };

        private static readonly Regex AiElement = new Regex(@"\((\d{2,4})\)([^(]*)");

        private string aiDataStr = string.Empty;
        private byte[] buffer = new byte[0];

        /// <summary>True to read the input from a file; only in-memory input is handled here.</summary>
        public bool FileInputFlag { get; set; }

        /// <summary>The output file; empty keeps the image in memory for <see cref="GetBuffer"/>.</summary>
        public string OutFile { get; set; } = string.Empty;

        /// <summary>The image format; 0 is BMP.</summary>
        public int Format { get; set; }

        /// <summary>Pixels per module.</summary>
        public int PixMult { get; set; } = 1;

        /// <summary>The symbology; 13 is GS1 DataMatrix.</summary>
        public int Sym { get; set; } = -1;

        /// <summary>
        /// The data as encoded: '^' stands for FNC1, first at the start and then after each element whose AI has
        /// no predefined length (except the last).
        /// </summary>
        public string DataStr { get; private set; } = string.Empty;

        /// <summary>The human-readable interpretation: one "(AI) value" line per element.</summary>
        public string[] HRI { get; private set; } = new string[0];

        /// <summary>
        /// The bracketed AI element string, e.g. "(01)09420071400034(21)ABC123". Setting it parses it into
        /// <see cref="DataStr"/> and <see cref="HRI"/>, and refuses a malformed string.
        /// </summary>
        public string AIdataStr
        {
            get => aiDataStr;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("The AI element string is empty.", nameof(AIdataStr));
                }

                var data = new StringBuilder("^");
                var hri = new List<string>();
                var position = 0;
                var separatorDue = false;
                var match = AiElement.Match(value);
                while (match.Success)
                {
                    if (match.Index != position)
                    {
                        throw new ArgumentException($"Unexpected text at position {position} of the AI element string.", nameof(AIdataStr));
                    }
                    var ai = match.Groups[1].Value;
                    var element = match.Groups[2].Value;
                    if (element.Length == 0)
                    {
                        throw new ArgumentException($"AI ({ai}) has no data.", nameof(AIdataStr));
                    }

                    var predefined = PredefinedLengths.TryGetValue(ai.Substring(0, 2), out var length);
                    if (predefined && (element.Length != length || !Regex.IsMatch(element, "^[0-9]+$")))
                    {
                        throw new ArgumentException($"AI ({ai}) takes {length} digits.", nameof(AIdataStr));
                    }

                    if (separatorDue)
                    {
                        data.Append('^');
                    }
                    data.Append(ai).Append(element);
                    separatorDue = !predefined;
                    hri.Add($"({ai}) {element}");
                    position = match.Index + match.Length;
                    match = match.NextMatch();
                }

                if (hri.Count == 0 || position != value.Length)
                {
                    throw new ArgumentException("The AI element string is not in the form (AI)value(AI)value...", nameof(AIdataStr));
                }

                aiDataStr = value;
                DataStr = data.ToString();
                HRI = hri.ToArray();
            }
        }

        /// <summary>
        /// Builds the symbol for <see cref="DataStr"/> and renders it into the buffer.
        /// </summary>
        public void Encode()
        {
            if (FileInputFlag || !string.IsNullOrEmpty(OutFile))
            {
                throw new NotSupportedException("Only in-memory input and output are handled.");
            }
            if (Sym != SymDataMatrix)
            {
                throw new NotSupportedException($"Symbology {Sym} is not handled; only GS1 DataMatrix ({SymDataMatrix}) is.");
            }
            if (Format != FormatBmp)
            {
                throw new NotSupportedException($"Format {Format} is not handled; only BMP ({FormatBmp}) is.");
            }
            if (PixMult < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(PixMult), PixMult, "Pixels per module must be at least 1.");
            }
            if (DataStr.Length == 0)
            {
                throw new InvalidOperationException("No data to encode.");
            }

            var modules = EncodeDataMatrix(DataStr);
            var image = new BitMatrix(modules.Width * PixMult, modules.Height * PixMult);
            for (var y = 0; y < modules.Height; y++)
            {
                for (var x = 0; x < modules.Width; x++)
                {
                    if (modules[x, y])
                    {
                        image.setRegion(x * PixMult, y * PixMult, PixMult, PixMult);
                    }
                }
            }

            using (var bitmap = new BitmapRenderer().Render(image, BarcodeFormat.DATA_MATRIX, DataStr))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                buffer = stream.ToArray();
            }
        }

        /// <summary>
        /// The image made by the last <see cref="Encode"/>.
        /// </summary>
        public byte[] GetBuffer()
        {
            return buffer;
        }

        /// <summary>
        /// ASCII-encodes the data with FNC1 codewords, pads it to the smallest square symbol, and lets ZXing.Net add
        /// the error correction and place the modules.
        /// </summary>
        private static BitMatrix EncodeDataMatrix(string dataStr)
        {
            var codewords = new StringBuilder();
            for (var i = 0; i < dataStr.Length; i++)
            {
                var c = dataStr[i];
                if (c == '^')
                {
                    codewords.Append(Fnc1Codeword);
                }
                else if (char.IsDigit(c) && i + 1 < dataStr.Length && char.IsDigit(dataStr[i + 1]))
                {
                    codewords.Append((char)(130 + (c - '0') * 10 + (dataStr[i + 1] - '0')));
                    i++;
                }
                else if (c < 128)
                {
                    codewords.Append((char)(c + 1));
                }
                else
                {
                    throw new ArgumentException($"Character '{c}' can't be encoded.", nameof(dataStr));
                }
            }

            var symbol = SymbolInfo.lookup(codewords.Length, SymbolShapeHint.FORCE_SQUARE);
            var dataCapacity = 0;
            for (var block = 1; block <= symbol.getInterleavedBlockCount(); block++)
            {
                dataCapacity += symbol.getDataLengthForInterleavedBlock(block);
            }
            if (codewords.Length < dataCapacity)
            {
                codewords.Append((char)PadCodeword);
            }
            while (codewords.Length < dataCapacity)
            {
                // 253-state randomising of the remaining pads, by 1-based codeword position.
                var pseudoRandom = ((149 * (codewords.Length + 1)) % 253) + 1;
                var pad = PadCodeword + pseudoRandom;
                codewords.Append((char)(pad <= 254 ? pad : pad - 254));
            }

            var withCorrection = ErrorCorrection.encodeECC200(codewords.ToString(), symbol);
            var placement = new DefaultPlacement(withCorrection, symbol.getSymbolDataWidth(), symbol.getSymbolDataHeight());
            placement.place();
            return PlaceModules(placement, symbol);
        }

        /// <summary>
        /// Lays the placed data regions out with their finder and timing patterns.
        /// </summary>
        private static BitMatrix PlaceModules(DefaultPlacement placement, SymbolInfo symbol)
        {
            var matrix = new BitMatrix(symbol.getSymbolWidth(), symbol.getSymbolHeight());
            var matrixY = 0;
            for (var y = 0; y < symbol.getSymbolDataHeight(); y++)
            {
                int matrixX;
                if (y % symbol.matrixHeight == 0)
                {
                    // Timing pattern along the top of the region.
                    for (matrixX = 0; matrixX < symbol.getSymbolWidth(); matrixX++)
                    {
                        matrix[matrixX, matrixY] = matrixX % 2 == 0;
                    }
                    matrixY++;
                }

                matrixX = 0;
                for (var x = 0; x < symbol.getSymbolDataWidth(); x++)
                {
                    if (x % symbol.matrixWidth == 0)
                    {
                        // Solid finder line down the left of the region.
                        matrix[matrixX++, matrixY] = true;
                    }
                    matrix[matrixX++, matrixY] = placement.getBit(x, y);
                    if (x % symbol.matrixWidth == symbol.matrixWidth - 1)
                    {
                        // Timing pattern down the right of the region.
                        matrix[matrixX++, matrixY] = y % 2 == 0;
                    }
                }
                matrixY++;

                if (y % symbol.matrixHeight == symbol.matrixHeight - 1)
                {
                    // Solid finder line along the bottom of the region.
                    for (matrixX = 0; matrixX < symbol.getSymbolWidth(); matrixX++)
                    {
                        matrix[matrixX, matrixY] = true;
                    }
                    matrixY++;
                }
            }
            return matrix;
        }
    }
}
