using System;
using System.Security.Cryptography;
using System.Text;

namespace Silhouette.AuditLog
{
    /// <summary>
    /// Derives the id of an AuditLogControl row from its object type and property name, so the
    /// same pair always maps to the same id on every database (a name-based, version 5 Guid).
    /// </summary>
    public static class AuditLogControlId
    {
        /// <summary>
        /// Namespace of the derived ids. Changing it changes every id.
        /// </summary>
        private static readonly Guid IdNamespace = new Guid("6B1F3C52-8E0A-4D7B-9C61-2F4A0E5D7B13");

        public static Guid Get(string objectType, string objectProperty)
        {
            if (objectType == null) throw new ArgumentNullException(nameof(objectType));
            if (objectProperty == null) throw new ArgumentNullException(nameof(objectProperty));

            byte[] namespaceBytes = ToNetworkOrder(IdNamespace.ToByteArray());
            byte[] nameBytes = Encoding.UTF8.GetBytes(objectType + "." + objectProperty);

            byte[] hash;
            using (var sha1 = SHA1.Create())
            {
                var input = new byte[namespaceBytes.Length + nameBytes.Length];
                Buffer.BlockCopy(namespaceBytes, 0, input, 0, namespaceBytes.Length);
                Buffer.BlockCopy(nameBytes, 0, input, namespaceBytes.Length, nameBytes.Length);
                hash = sha1.ComputeHash(input);
            }

            var id = new byte[16];
            Array.Copy(hash, id, 16);
            id[6] = (byte)((id[6] & 0x0F) | 0x50);
            id[8] = (byte)((id[8] & 0x3F) | 0x80);

            return new Guid(ToNetworkOrder(id));
        }

        /// <summary>
        /// Swaps the first three fields between Guid's little-endian layout and network order.
        /// </summary>
        private static byte[] ToNetworkOrder(byte[] b)
        {
            Array.Reverse(b, 0, 4);
            Array.Reverse(b, 4, 2);
            Array.Reverse(b, 6, 2);
            return b;
        }
    }
}
