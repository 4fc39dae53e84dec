using Silhouette.Common.OperationHandling;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class OperationHandlingTests
    {
        [Fact]
        public void OperationError_ToResult_fails_with_the_errors_status_and_carries_the_error()
        {
            var error = new OperationError(OperationStatus.NoDataExists, "ImageId not found");
            var result = error.ToResult();

            // NoDataExists maps to the NotFound result status.
            Assert.Equal(OperationStatus.NotFound, result.Status);
            Assert.True(result.IsNotOk);
            Assert.Same(error, Assert.Single(result.Errors));

            // The field-and-message constructor gives ServerError.
            Assert.Equal(OperationStatus.ServerError, new OperationError("field", "message").ToResult().Status);
        }
    }
}
