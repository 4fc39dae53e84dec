/*
 * Exception that carries a validation message and, optionally, the field and data it refers to.
 * The message-only constructor leaves Field and Data null.
 */
using System;

namespace Silhouette.Api
{
    public class ValidationException:Exception
    {
        public ValidationException(string message):base(message)
        {
            
        }

        public ValidationException(string field, string message, object data = null):base(message)
        {
            Field = field;
            Data = data;
        }

        public string Field { get; set; }

        /// <summary>
        /// This Data hides the inherited Exception.Data dictionary, so code that holds the object
        /// as Exception reads the base dictionary instead.
        /// </summary>
        public object Data { get; set; }
    }
}
