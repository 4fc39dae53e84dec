/*
 * Error body with a message and a read-only collection of operation errors. Under DataContract,
 * only the two DataMember properties are serialized.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Web.Http;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api
{
    [DataContract]
    public class ErrorResult
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public IReadOnlyCollection<OperationError> Errors { get; set; }
    }
}
