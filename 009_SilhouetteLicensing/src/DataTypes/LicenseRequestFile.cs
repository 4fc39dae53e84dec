using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Silhouette.Licensing.DataTypes
{
    // The license file is a concatenation of the license request SHA-2 hash (44 chars) and
    // the license request XML.
    // This has been introduced to ensure the integrity of the license files being sent via email and
    // to prevent unintentional editing of the license file.
    // Note: SHA-2 (256) hash is used. Length is 44 (from Convert.ToBase64String(Hash(..)))
    
    /// <summary>
    /// License request XML and data bytes to be written to the license request XML wrapped in a 
    /// licensing request file. The <see cref="LicenseRequestXml"/> property is included 
    /// along with the license request download/file so the version number etc can be easily extracted.
    /// </summary>
    public sealed class LicenseRequestFile
    {
        /// <summary>
        /// The Base64 form of a 32-byte SHA-256 digest: 32 bytes make 11 groups of 4 characters, 44
        /// ASCII characters, 44 UTF-8 bytes.
        /// </summary>
        public const int HashLength = 44;
        
        /// <summary>
        /// Gets the license request XML.
        /// </summary>
        public string LicenseRequestXml { get; }

        /// <summary>
        /// Gets the license request file data.
        /// </summary>
        public byte[] LicenseRequestFileData { get; }

        private LicenseRequestFile(string licenseRequestXml, byte[] file)
        {
            LicenseRequestXml = licenseRequestXml;
            LicenseRequestFileData = file;
        }

        public static LicenseRequestFile CreateFromLicenseRequestXml(string licenseRequestXml)
        {
            // An empty string is also rejected as null.
            if (string.IsNullOrEmpty(licenseRequestXml))
            {
                throw new ArgumentNullException(nameof(licenseRequestXml));
            }

            var licenseXmlBytes = Encoding.UTF8.GetBytes(licenseRequestXml);
            var hash = ComputeHash(licenseXmlBytes);
            var data = new byte[licenseXmlBytes.Length + hash.Length];
            
            hash.CopyTo(data, 0);
            // The XML is placed at HashLength, which only lines up because ComputeHash always
            // returns 44 bytes.
            licenseXmlBytes.CopyTo(data, HashLength);
            
            return new LicenseRequestFile(licenseRequestXml, data);
        }

        /// <summary>
        /// Checks whether the file contains a license XML file with a hash prefix. If so, it validates the integrity
        /// of the license. The XML portion of the license can then be extracted via the return value if required.
        /// </summary>
        /// <param name="data">The license request file data</param>
        public static LicenseRequestFile Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Because 44 is at least 5, the five-byte prefix test below never indexes past the
            // end.
            if (data.Length < HashLength)
            {
                throw new InvalidOperationException("Invalid license request file");
            }

            // A file that starts with "<?xml" is taken as a plain request and accepted without any
            // hash check. A UTF-8 BOM before the declaration sends the file down the hashed path.
            var noHash = data[0] == '<' && data[1] == '?' && data[2] == 'x' && data[3] == 'm' && data[4] == 'l';

            if (noHash)
            {
                return ParseLicenseRequestFileWithoutHash(data);
            }

            return ParseLicenseRequestFileWithHash(data);
        }

        private static LicenseRequestFile ParseLicenseRequestFileWithoutHash(byte[] fileData)
        {
            var xml = Encoding.UTF8.GetString(fileData);

            return new LicenseRequestFile(xml, fileData);
        }

        private static LicenseRequestFile ParseLicenseRequestFileWithHash(byte[] fileData)
        {
            var hashFromFile = new byte[HashLength];
            var xmlData = new byte[fileData.Length - HashLength];
            Array.Copy(fileData, hashFromFile, HashLength);
            Array.Copy(fileData, HashLength, xmlData, 0, xmlData.Length);

            var computedHash = ComputeHash(xmlData);

            // Compares the Base64 text bytes, the same form the file stores.
            if (hashFromFile.Length != computedHash.Length || !hashFromFile.SequenceEqual(computedHash))
            {
                throw new InvalidOperationException("Hash does not match");
            }

            var xmlString = Encoding.UTF8.GetString(xmlData);

            // Keeps the full file data, hash prefix included.
            return new LicenseRequestFile(xmlString, fileData);
        }

        /// <summary>
        /// Returns the Base64 text of the digest as UTF-8 bytes, not the raw 32-byte digest,
        /// because that text is the prefix.
        /// </summary>
        private static byte[] ComputeHash(byte[] xmlBytes)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(xmlBytes);
                var base64Hash = Convert.ToBase64String(hash);
                var hashStringBytes = Encoding.UTF8.GetBytes(base64Hash);

                return hashStringBytes;
            }
        }
    }
}
