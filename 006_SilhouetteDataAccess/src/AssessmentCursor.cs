/*
 * Packs an assessment's id and date into one opaque Base64 string for cursor paging, and unpacks
 * it again. Encode Base64-encodes the id's 16 bytes, joins them to the date's Unix seconds with a
 * pipe, then Base64-encodes that UTF-8 text. Decode reverses the steps and throws on bad input,
 * while TryDecode reports bad input as false.
 */
using System;
using System.Text;
namespace Silhouette.DataAccess
{
    public class AssessmentCursor
    {
        public Guid Id { get; }

        public DateTimeOffset Date { get; }

        public AssessmentCursor(Guid id, DateTimeOffset date)
        {
            Id = id;
            Date = date;
        }

        public static string Encode(AssessmentCursor cursor)
        {
            // The Base64 alphabet has no '|', so the separator splits the text unambiguously.
            var idString = Convert.ToBase64String(cursor.Id.ToByteArray());
            // Only whole seconds are kept, and the offset is dropped, so a decoded Date comes back
            // at offset zero.
            var dateString = cursor.Date.ToUnixTimeSeconds().ToString();
            var combined = idString + "|" + dateString;
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(combined));

            return encoded;
        }

        public static AssessmentCursor Decode(string base64Cursor)
        {
            var decodedBytes = Convert.FromBase64String(base64Cursor);
            var decoded = Encoding.UTF8.GetString(decodedBytes);
            var parts = decoded.Split('|');

            var id = new Guid(Convert.FromBase64String(parts[0]));
            var date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(parts[1]));

            return new AssessmentCursor(id, date);
        }

        public static bool TryDecode(string base64Cursor, out AssessmentCursor cursor)
        {
            cursor = null;

            try
            {
                var decodedBytes = Convert.FromBase64String(base64Cursor);
                var decoded = Encoding.UTF8.GetString(decodedBytes);
                var parts = decoded.Split('|');

                if (parts.Length != 2)
                    return false;

                // A Guid built from bytes needs exactly 16 of them; any other length throws and
                // ends in the catch below, as a bad Base64 or number format does.
                var id = new Guid(Convert.FromBase64String(parts[0]));
                var date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(parts[1]));

                cursor = new AssessmentCursor(id, date);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
