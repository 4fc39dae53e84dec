/*
 * Adds the editable surface of a patient-attribute user list: name and staff-user properties that
 * pass straight through to the row, a fixed note source, a query for all lists under one patient
 * attribute, and a factory for new, unsaved lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NodaTime;

using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using System.Security.Claims;
using Silhouette.AuditLog;

namespace Silhouette.DataAccess.Domain
{
    public partial class PatientAttributeUserList : IDomainObject, IUserListAttribute, ISoftDeletableDomainObject, IVersioned
    {
        public string Name
        {
            get { return Row.name; }
            set
            {
                Row.name = value;
            }
        }

        public Guid? StaffUserId
        {
            get { return Row.staffUserFk; }
            set { Row.staffUserFk = value; }
        }

        public AssessmentType.Type NoteSource
        {
            // Constant; the same value is returned whatever the row holds.
            get { return AssessmentType.Type.PatientNotes; }
        }
    }

    public partial class PatientAttributeUserList
    {
        public static IReadOnlyList<PatientAttributeUserList> GetByPatientAttributeId(Guid patientAttributeId)
        {
            // Each row is wrapped through Load, so every returned object starts with a snapshot
            // and is not dirty.
            return Database.Instance.PatientAttributeUserList.GetByPatientAttributeId(patientAttributeId).Select(Load).ToList();
        }

        public static PatientAttributeUserList Create(
            Guid patientAttributeId,
            string name,
            Guid? staffUserId)
        {
            PatientAttributeUserList_rowdata newRow = new PatientAttributeUserList_rowdata
            {
                staffUserFk = staffUserId,
                name = name,
                patientAttributeFk = patientAttributeId
            };
            // Sets the backing field directly with IsNew true, so no snapshot exists and the first
            // Save inserts the row and logs every field.
            return new PatientAttributeUserList { IsNew = true, row = newRow };
        }
    }
}
