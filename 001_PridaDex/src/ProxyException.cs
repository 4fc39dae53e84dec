/*
 * Exception that CreateSocket and ExecuteCommand throw. It provides the usual constructors,
 * including the protected serialization constructor used with [Serializable].
 */
using System;
using System.Runtime.Serialization;
namespace PridaDex {
	[Serializable]
	public class ProxyException : Exception {
		public ProxyException() {
		}

		public ProxyException(string message) : base(message) {
		}

		public ProxyException(string message, Exception cause) : base(message, cause) {
		}

		protected ProxyException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
