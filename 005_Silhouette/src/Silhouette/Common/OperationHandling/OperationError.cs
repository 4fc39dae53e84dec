namespace Silhouette.Common.OperationHandling
{
    /// <summary>
    /// An error attached to an <see cref="IOperationResult"/>: the field (or input) it concerns and an end user message.
    /// </summary>
    public class OperationError
    {
        public OperationError(string field, string message)
            : this(field, message, null)
        {
        }

        public OperationError(string field, string message, object data)
        {
            this.Field = field;
            this.Message = message;
            this.Data = data;
        }

        /// <summary>
        /// The name of the field or input the error concerns. May be empty.
        /// </summary>
        public string Field { get; }

        /// <summary>
        /// An end user message describing the error.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The offending value, if any.
        /// </summary>
        public object Data { get; }
    }
}
