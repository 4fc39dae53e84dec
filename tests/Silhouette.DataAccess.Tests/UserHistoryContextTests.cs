using System;
using Silhouette.DataAccess.Domain;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class UserHistoryContextTests
    {
        /// <summary>
        /// Disposing the inner context must bring back the outer one with both of its ids, not
        /// clear Current. Disposing the outer one leaves Current null.
        /// </summary>
        [Fact]
        public void ANestedScopeGivesWayToTheOuterOneWhenDisposed()
        {
            Guid user = Guid.NewGuid(), admin = Guid.NewGuid(), other = Guid.NewGuid();

            using (new UserHistoryContext(user, admin))
            {
                using (new UserHistoryContext(other, other))
                {
                    Assert.Equal(other, UserHistoryContext.Current.StaffUserId);
                }

                Assert.Equal(user, UserHistoryContext.Current.StaffUserId);
                Assert.Equal(admin, UserHistoryContext.Current.ChangedByStaffUserId);
            }

            Assert.Null(UserHistoryContext.Current);
        }
    }
}
