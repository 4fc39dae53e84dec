using System;
using System.IO;
using System.Runtime.InteropServices;
using EngineGS1Encoder = Silhouette.Gs1Barcode.Engine.GS1Encoder;

namespace Silhouette.Gs1Barcode
{
    /// <summary>
    /// Uses the Silhouette.Gs1Barcode.Engine.GS1Encoder functions to generate
    /// a barcode image.
    /// </summary>
    public sealed class Gs1BarcodeGenerator : IGs1BarcodeGenerator
    {
        /// <summary>
        /// The Windows LoadLibrary function.
        /// </summary>
        /// <param name="dllToLoad">The path to the DLL that is about to be loaded into the process.</param>
        /// <returns>A handle to the DLL, or an empty pointer if the function call failed.</returns>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Static constructor.
        /// </summary>
        static Gs1BarcodeGenerator()
        {
            // The native encoder library is loaded explicitly from the architecture-specific
            // folder beside this assembly, so that later calls into it resolve to that copy.

            // Get the filepath to this DLL
            var codeBase = typeof(Gs1BarcodeGenerator).Assembly.CodeBase;
            var uri = new Uri(codeBase);
            var dllPath = uri.LocalPath;

            // The folder must match the process bitness, because a 32-bit process cannot load a
            // 64-bit native library, nor the reverse.
            var arch = Environment.Is64BitProcess ? "x64" : "x86";
            var path = Path.Combine(Path.GetDirectoryName(dllPath), arch, "gs1encoders.dll");
            // The returned handle is not checked, so a missing library shows up only later, when
            // the encoder is first called.
            LoadLibrary(path);
        }
        
        /// <inheritdoc />
        public Gs1BarcodeResult GenerateBarcode(Gs1BarcodeParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The scale is checked before the element string is built, so a bad multiplier is
            // reported even when the serial number is also invalid.
            if (parameters.PixelMultiplier < 1 || parameters.PixelMultiplier > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(parameters.PixelMultiplier), parameters.PixelMultiplier, 
                    "Pixel multiplier must be between 1 and 100");
            }
            
            var aiString = ApplicationIdentifiers.CreateAIString(parameters);
            // Input is taken from AIdataStr rather than a file, and the image is kept in memory
            // instead of being written out, which is why GetBuffer can be read back afterwards.
            var encoder = new EngineGS1Encoder
            {
                FileInputFlag = false,
                OutFile = string.Empty,
                Format = 0,
                PixMult = parameters.PixelMultiplier,
                Sym = 13,
                AIdataStr = aiString,
            };
            
            encoder.Encode();

            // The engine marks FNC1 separators with '^'; they are spelled out so the encoded
            // string can be read as text.
            var encodedString = encoder.DataStr.Replace("^", "FNC1");
            
            // Build the final result object.
            return new Gs1BarcodeResult(encoder.GetBuffer(), encodedString, 
                encoder.HRI, encoder.AIdataStr);
        }
    }
}
