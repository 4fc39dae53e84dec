/*
 * Re-types an operation result to a new result type while keeping its status, errors, message or
 * ETag. A converter runs on the payload only when the status carries one.
 */
using Silhouette.Common.OperationHandling;
using System;
using System.Linq;

namespace Silhouette.Api
{
    public static class OperationResultExtensions
    {
        private static readonly OperationStatus[] StatusesRequiringConversion = { OperationStatus.Conflict, OperationStatus.Ok };

        /// <summary>
        /// Ok and Conflict results need a converter and throw ArgumentNullException without one. Ok
        /// and Conflict rebuild their payload, and NotModified keeps only the ETag. Every other
        /// status becomes an Error that carries the original errors when there are any, and
        /// otherwise the original message.
        /// </summary>
        public static IOperationResult<TNew> Convert<TOrig, TNew>(this IOperationResult<TOrig> original, Func<TOrig, TNew> resultConverter = null)
        {
            if (original == null)
            {
                throw new ArgumentNullException(nameof(original));
            }

            if (resultConverter == null && NeedsConverter(original))
            {
                throw new ArgumentNullException(nameof(resultConverter));
            }

            // Written as a local function so the converter runs only in the branches that use the
            // payload.
            TNew ConvertResult() => resultConverter == null ? default(TNew) : resultConverter(original.Result);

            switch (original.Status)
            {
                case OperationStatus.Ok:
                    return OperationResult<TNew>.Ok(ConvertResult());
                case OperationStatus.NotModified:
                    return OperationResult<TNew>.NotModified(original.ETag);
                case OperationStatus.Conflict:
                    return OperationResult<TNew>.Conflict(ConvertResult(), original.Errors?.ToArray() ?? Array.Empty<OperationError>());
            }

            return original.Errors?.Any() ?? false
                ? OperationResult<TNew>.Error(original.Status, original.Errors.ToArray())
                : OperationResult<TNew>.Error(original.Status, original.Message);
        }

        private static bool NeedsConverter(IOperationResult original)
        {
            return StatusesRequiringConversion.Contains(original.Status);
        }
    }
}
