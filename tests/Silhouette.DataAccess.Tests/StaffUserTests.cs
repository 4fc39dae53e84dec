/*
 * Checks that turning the forced-password-change flag on and then off again before saving leaves a
 * loaded staff user not forced. The password, user and settings tables are faked through Answering
 * proxies. They are reached through a Database that replaces the global retriever only while the
 * test runs.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class StaffUserTests
    {
        [Fact]
        public void AForcedPasswordChangeSetBackToTheStoredValueBeforeSavingIsNotForced()
        {
            // Only the password table answers a call: lookup by staff user id returns a row with a
            // last change date. The user and settings tables get empty handler maps.
            var passwords = Answering<IStaffUserPassword_dataAccess>.Create(new Dictionary<string, Func<object[], object>> { ["GetByStaffUserId"] = args => new StaffUserPassword_rowdata { lastPasswordChangeDate = new DateTime(2024, 1, 2) } });
            var users = Answering<IStaffUser_dataAccess>.Create(new Dictionary<string, Func<object[], object>>());
            var settings = Answering<IStaffUserSettings_dataAccess>.Create(new Dictionary<string, Func<object[], object>>());
            var previous = Database.DatabaseInstanceRetriever;
            var database = new Database(Answering<IDataAccess>.Create(new Dictionary<string, Func<object[], object>>
            {
                ["get_StaffUserPassword"] = args => passwords, ["get_StaffUser"] = args => users, ["get_StaffUserSettings"] = args => settings
            }));
            try
            {
                Database.DatabaseInstanceRetriever = () => database;
                var user = StaffUser.Load(new StaffUser_rowdata { login = "ann", firstName = "Ann", lastName = "Lee" });

                // The second call returns the flag to the value it had after loading, so Save sees
                // no net change and ForcePasswordChange must read false afterwards.
                user.SetForcePasswordChangeOnNextLoginStatus(true);
                user.SetForcePasswordChangeOnNextLoginStatus(false);
                user.Save(false);

                Assert.False(user.ForcePasswordChange);
            }
            finally
            {
                Database.DatabaseInstanceRetriever = previous;
            }
        }
    }
}
