/*
 * Manages recipient groups and their staff membership rows. Create and update check their
 * arguments first. They then save the group and its StaffUserRecipientGroup rows inside a
 * ReadCommitted transaction and return the group freshly loaded from storage. Update compares the
 * requested member ids with the current rows through DetermineRecipientGroupMemberChanges. Member
 * removal and group deletion are soft deletes. The paged queries pair a total count with one page
 * of rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Repositories
{
    public class RecipientGroupRepository : IRecipientGroupRepository
    {
        public RecipientGroup GetRecipientGroup(Guid recipientGroupId)
        {
            return RecipientGroup.Load(recipientGroupId);
        }

        public RecipientGroup GetRecipientGroup(string recipientGroupName)
        {
            return RecipientGroup.LoadByName(recipientGroupName);
        }

        public IList<AssessmentAction> GetAssessmentActions(Guid recipientGroupId, bool includeDeleted = false)
        {
            return AssessmentAction.SelectByRecipientGroup(recipientGroupId, includeDeleted);
        }

        public IList<AssessmentActionOutputEmail> GetAssessmentActionOutputEmails(Guid recipientGroupId)
        {
            return AssessmentActionOutputEmail.SelectByRecipientGroup(recipientGroupId);
        }

        public IList<string> GetRecipientAddresses(Guid recipientGroupId)
        {
            return RecipientGroup.SelectGroupAddresses(recipientGroupId);
        }

        /// <summary>
        /// name must not be blank, while description may be empty but not null. A null or empty
        /// memberIds creates a group with no members, and an id listed twice gets one membership
        /// row for each occurrence.
        /// </summary>
        public RecipientGroup CreateRecipientGroup(string name, string description, List<Guid> memberIds)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (description == null)
            {
                throw new ArgumentNullException("description");
            }

            // Wrap in a DB transaction so as not to have a partially created recipient group in case any of the inner saves fail.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                var recipientGroup = RecipientGroup.CreateNew(name, description);
                recipientGroup.Save();

                if (memberIds != null && memberIds.Any())
                {
                    foreach (Guid memberId in memberIds)
                    {
                        var recipient = StaffUserRecipientGroup.CreateNew(memberId, recipientGroup.Id);
                        recipient.Save();
                    }
                }

                transaction.Commit();
                // The group is reloaded after Commit, so the caller gets the stored state rather
                // than the in-memory object.
                return GetRecipientGroup(recipientGroup.Id);
            }
        }

        /// <summary>
        /// An empty id, a blank name, a null description or an unknown id throws before any
        /// transaction is opened.
        /// </summary>
        public RecipientGroup UpdateRecipientGroup(Guid recipientGroupId, string name, string description, List<Guid> memberIds)
        {
            if (recipientGroupId == Guid.Empty)
            {
                throw new ArgumentException("A recipient group Id is required.", "recipientGroupId");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (description == null)
            {
                throw new ArgumentNullException("description");
            }

            var recipientGroup = GetRecipientGroup(recipientGroupId);
            if (recipientGroup == null)
            {
                throw new InvalidOperationException(string.Format("Unknown recipient group id {0}", recipientGroupId));
            }

            // Wrap in a DB transaction so as not to have a partially updated recipient group in case any of the inner saves fail.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                recipientGroup.Name = name;
                recipientGroup.Description = description;

                List<StaffUserRecipientGroup> usersToAdd;
                List<StaffUserRecipientGroup> usersToRemove;
                // Works out which membership rows must be inserted and which existing rows must be
                // soft-deleted.
                DetermineRecipientGroupMemberChanges(recipientGroup, memberIds, out usersToAdd, out usersToRemove);

                foreach (StaffUserRecipientGroup addedUser in usersToAdd)
                {
                    addedUser.Save();
                }

                foreach (StaffUserRecipientGroup removedUser in usersToRemove)
                {
                    removedUser.Delete(hardDelete: false);
                }

                // The group row is saved after its membership changes, in the same transaction, so
                // a failure in any save leaves no commit.
                recipientGroup.Save();

                transaction.Commit();
            }

            return GetRecipientGroup(recipientGroup.Id);
        }

        public int GetRecipientGroupMembersCount(Guid recipientGroupId)
        {
            return RecipientGroup.CountStaffUsersInGroup(recipientGroupId);
        }

        public int GetRecipientGroupCountForStaffUser(Guid staffUserId)
        {
            return StaffUserRecipientGroup.CountRecipientGroupsByStaffUser(staffUserId);
        }

        /// <summary>
        /// count is the total across all pages and is read in a separate query from the page
        /// itself.
        /// </summary>
        public PaginatedDataset<StaffUser> GetRecipientGroupMembers(Guid recipientGroupId, int offset, int fetch)
        {
            var count = RecipientGroup.CountStaffUsersInGroup(recipientGroupId);
            var dataset = RecipientGroup.SelectStaffUsersInGroup(recipientGroupId, offset, fetch);
            return new PaginatedDataset<StaffUser>(dataset, count);
        }

        public IReadOnlyList<StaffUser> GetAllRecipientGroupMembers(Guid recipientGroupId)
        {
            // Null offset and fetch request every member without paging.
            return RecipientGroup.SelectStaffUsersInGroup(recipientGroupId, null, null);
        }

        public PaginatedDataset<RecipientGroup> GetRecipientGroups(int offset, int fetch)
        {
            var count = RecipientGroup.CountRecipientGroups();
            var dataset = RecipientGroup.SelectRecipientGroups(offset, fetch);
            return new PaginatedDataset<RecipientGroup>(dataset, count);
        }

        /// <summary>
        /// An unknown id throws before the transaction starts. Member rows are soft-deleted first,
        /// then the group, and both are committed together.
        /// </summary>
        public void DeleteRecipientGroup(Guid recipientGroupId)
        {
            RecipientGroup recipientGroup = RecipientGroup.Load(recipientGroupId);
            if (recipientGroup == null)
            {
                throw new InvalidOperationException(string.Format("Unknown recipient group Id {0}", recipientGroupId));
            }

            // Wrap in a DB transaction to avoid last row issues if we can't decouple the two deletes
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                List<StaffUserRecipientGroup> members = StaffUserRecipientGroup.SelectByRecipientGroupId(recipientGroupId);
                if (members != null && members.Any())
                {
                    foreach (StaffUserRecipientGroup member in members)
                    {
                        member.Delete(hardDelete: false);
                    }
                }

                recipientGroup.Delete(hardDelete: false);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Every current row starts as a removal candidate. Each requested id that matches a
        /// candidate is kept by taking it off that list, and the other ids become new rows.
        /// Example: current {A,B} and requested {B,C} give add C and remove A. A null or empty list
        /// removes all current members and adds none.
        /// </summary>
        private void DetermineRecipientGroupMemberChanges(RecipientGroup recipientGroup, List<Guid> staffUserIds, 
            out List<StaffUserRecipientGroup> usersToAdd, out List<StaffUserRecipientGroup> usersToRemove)
        {
            usersToAdd = new List<StaffUserRecipientGroup>();
            usersToRemove = StaffUserRecipientGroup.SelectByRecipientGroupId(recipientGroup.Id);

            if (staffUserIds == null || !staffUserIds.Any())
            {
                return;
            }

            foreach (Guid staffUserId in staffUserIds)
            {
                // SingleOrDefault throws if two current rows share a staff user. If a requested id
                // repeats, the first match consumes the existing row and the second occurrence
                // adds a new one.
                StaffUserRecipientGroup existingRecord = usersToRemove.SingleOrDefault(staffUserRecipientGroup => staffUserRecipientGroup.Row.staffUserFk == staffUserId);
                if (existingRecord != null)
                {
                    usersToRemove.Remove(existingRecord);
                    continue;
                }

                existingRecord = StaffUserRecipientGroup.CreateNew(staffUserId, recipientGroup.Id);
                usersToAdd.Add(existingRecord);
            }
        }
    }
}
