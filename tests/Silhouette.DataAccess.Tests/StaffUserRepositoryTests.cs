/*
 * Checks that deleting invalid group-type data for a home user removes the user's recipient-group
 * and access-group links in that order, and keeps its patient link. The data layer is faked with
 * Answering proxies built from maps of member names to handlers. Each link table answers its
 * select with one fixed row, and every delete lands in one shared list. For the length of the
 * test, Database.DatabaseInstanceRetriever points at a Database over this fake.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class StaffUserRepositoryTests
    {
        [Fact]
        public void DeleteInvalidGroupTypeDataForAHomeUserDeletesItsGroupLinksAndKeepsItsPatientLinks()
        {
            var userId = Guid.NewGuid();
            var patientLink = Guid.NewGuid();
            var accessGroupLink = Guid.NewGuid();
            var recipientGroupLink = Guid.NewGuid();
            var deleted = new List<Guid>();
            // All three link tables share this handler, so the list records the id from each
            // delete's first argument in the order the repository issues them.
            Func<object[], object> delete = args => { deleted.Add((Guid)args[0]); return null; };
            // The user row has type HomeUser. Each link table's select returns one row pointing at
            // that user, and the settings and audit-log tables get empty handler maps.
            var dal = Answering<IDataAccess>.Create(new Dictionary<string, Func<object[], object>>
            {
                ["get_StaffUser"] = args => Answering<IStaffUser_dataAccess>.Create(new Dictionary<string, Func<object[], object>> { ["select"] = a => new StaffUser_rowdata { id = userId, type = (short)UserType.HomeUser } }),
                ["get_StaffUserPatient"] = args => Answering<IStaffUserPatient_dataAccess>.Create(new Dictionary<string, Func<object[], object>>
                {
                    ["SelectByUserId"] = a => new List<StaffUserPatient_rowdata> { new StaffUserPatient_rowdata { id = patientLink, staffUserFk = userId } },
                    ["delete"] = delete
                }),
                ["get_StaffUserAccessGroup"] = args => Answering<IStaffUserAccessGroup_dataAccess>.Create(new Dictionary<string, Func<object[], object>>
                {
                    ["SelectByUserId"] = a => new List<StaffUserAccessGroup_rowdata> { new StaffUserAccessGroup_rowdata { id = accessGroupLink, staffUserFk = userId } },
                    ["delete"] = delete
                }),
                ["get_StaffUserRecipientGroup"] = args => Answering<IStaffUserRecipientGroup_dataAccess>.Create(new Dictionary<string, Func<object[], object>>
                {
                    ["SelectByStaffUserId"] = a => new List<StaffUserRecipientGroup_rowdata> { new StaffUserRecipientGroup_rowdata { id = recipientGroupLink, staffUserFk = userId } },
                    ["delete"] = delete
                }),
                ["get_StaffUserSettings"] = args => Answering<IStaffUserSettings_dataAccess>.Create(new Dictionary<string, Func<object[], object>>()),
                ["get_AuditLog"] = args => Answering<IAuditLog_dataAccess>.Create(new Dictionary<string, Func<object[], object>>())
            });
            var previous = Database.DatabaseInstanceRetriever;
            var database = new Database(dal);
            try
            {
                // This is set inside try so that the finally block always restores the previous
                // global retriever and the fake cannot leak into other tests.
                Database.DatabaseInstanceRetriever = () => database;

                new StaffUserRepository().DeleteInvalidGroupTypeData(userId);

                // Comparing sequences checks both order and content: the recipient-group link
                // comes first, the access-group link second, and the patient link's id must not
                // appear.
                Assert.Equal(new[] { recipientGroupLink, accessGroupLink }, deleted);
            }
            finally
            {
                Database.DatabaseInstanceRetriever = previous;
            }
        }
    }
}
