/*
 * Runs AssessmentActionRepository.Update against a data access layer faked per method name and
 * checks which unit link rows it deletes. The static database retriever is pointed at a Database
 * built on the fake and restored afterwards.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class AssessmentActionRepositoryTests
    {
        [Fact]
        public void UpdateOfAnActionLinkedTwiceToOneUnitUnlinksBothCopiesWhenTheUnitIsLeftOut()
        {
            var actionId = Guid.NewGuid();
            var unitId = Guid.NewGuid();
            // Both link rows join the same action to the same unit.
            var links = new[]
            {
                new AssessmentActionUnit_rowdata { assessmentActionFk = actionId, unitFk = unitId },
                new AssessmentActionUnit_rowdata { assessmentActionFk = actionId, unitFk = unitId }
            };
            var deleted = new List<Guid>();
            // The keys name interface members, and properties are matched by their get_ accessor
            // names. The link fake returns a fresh copy of the rows on each call and records the
            // id passed to each delete.
            var dal = Answering<IDataAccess>.Create(new Dictionary<string, Func<object[], object>>
            {
                ["get_AssessmentAction"] = args => Answering<IAssessmentAction_dataAccess>.Create(new Dictionary<string, Func<object[], object>> { ["select"] = a => new AssessmentAction_rowdata { id = actionId } }),
                ["get_AssessmentActionUnit"] = args => Answering<IAssessmentActionUnit_dataAccess>.Create(new Dictionary<string, Func<object[], object>>
                {
                    ["SelectByAssessmentAction"] = a => new List<AssessmentActionUnit_rowdata>(links),
                    ["delete"] = a => { deleted.Add((Guid)a[0]); return null; }
                }),
                ["get_AuditLog"] = args => Answering<IAuditLog_dataAccess>.Create(new Dictionary<string, Func<object[], object>>())
            });
            var previous = Database.DatabaseInstanceRetriever;
            var database = new Database(dal);
            try
            {
                // The repository is expected to reach its database through this static retriever.
                // It is swapped here and restored in finally so that other tests are unaffected.
                Database.DatabaseInstanceRetriever = () => database;

                // The empty id array leaves the unit out of the update, so both of its links must
                // go.
                new AssessmentActionRepository().Update(actionId, "Action", null, default, default, default, null, false, null, new Guid[0], null, null);

                // Both duplicate link ids are deleted, in the order the rows were returned.
                Assert.Equal(new[] { links[0].id, links[1].id }, deleted);
            }
            finally
            {
                Database.DatabaseInstanceRetriever = previous;
            }
        }
    }
}
