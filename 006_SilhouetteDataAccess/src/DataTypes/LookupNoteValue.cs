using System;
using System.Linq;
using log4net;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    /// <summary>
    /// Serialization class for LookupNoteValue[] arrays. 
    /// Code and Description properties are serialized and stored in a json format
    /// as opposed to a standard csv text separated list format.
    /// Example of conversion to database value:
    /// [Code = "Code2ndAttribute", Description = "Do you mean this one?"], [Code=Code first attribute"] returns
    /// [{"Code":"Code2ndAttribute","Description":"Do you mean this one?"},{"Code":"Code first attribute"}]
    /// </summary>
    public class LookupNoteValue
    {
        public string Code { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Get a display string for a LookupNoteValue object
        /// </summary>
        public string GetDisplayString()
        {
            // Null or empty Description yields just the Code, for example "A1". Otherwise it
            // yields "A1 - text".
            if (!string.IsNullOrEmpty(Description))
            {
                return Code + " - " + Description;
            }
            return Code;
        }

        /// <summary>
        /// Convert a LookupNoteValue array to be stored in the underlying database
        /// </summary>
        public static string ToDatabaseValue(LookupNoteValue[] value)
        {
            //if the supplied LookupNoteValue array is empty we should store the same. 
            //The last selected item was removed from the combobox and we still want to annotate that in the database, 
            //since we only record the selected item
            if (value != null && !value.Any()) return string.Empty;

            // A null array reaches here and is serialized by Json.NET as the text "null".
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Convert a json representation of a LookupNoteValue object 
        /// to the a LookupNoteValue array to be used by Silhouette
        /// </summary>
        public static LookupNoteValue[] FromDatabaseValue(string dbValue)
        {
            // Null or empty text maps to null, so an empty array written by ToDatabaseValue reads
            // back as null, not as an empty array.
            if (string.IsNullOrEmpty(dbValue)) return null;
            try
            {
                // Malformed JSON is logged and returns null instead of throwing, so callers must
                // handle null.
                return JsonConvert.DeserializeObject<LookupNoteValue[]>(dbValue);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(LookupNoteValue)).Error("Error deserializing LookupNoteValue[]", ex);
            }
            return null;
        }
    }
}
