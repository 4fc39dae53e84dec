using Silhouette.Synchronisation.DataTypes;
using Xunit;

namespace Silhouette.Synchronisation.Tests
{
    public class TransportErrorsTests
    {
        [Fact]
        public void GetErrorMessage_gives_each_codes_text_and_empty_for_codes_without_one()
        {
            Assert.Equal("Password or Log On incorrect", TransportErrors.GetErrorMessage(TransportErrors.ErrorCode.IncorrectLogin));
            Assert.Equal("The user account has been locked", TransportErrors.GetErrorMessage(TransportErrors.ErrorCode.AccountLocked));
            // Codes without a text give an empty string, not an exception.
            Assert.Equal(string.Empty, TransportErrors.GetErrorMessage(TransportErrors.ErrorCode.Ok));
            Assert.Equal(string.Empty, TransportErrors.GetErrorMessage(TransportErrors.ErrorCode.DatabaseCorrupt));
        }
    }
}
