/*
 * Finds the patient that owns a given record by running one of several fixed SQL queries that join
 * from the record's table to dbo.Patient. Each public method picks its query and passes it, with
 * the record id, to GetPatient, which runs it as a scalar command and loads the patient from the
 * returned id. Every query requires each row along its join path to be not deleted. So a deleted
 * record, a deleted intermediate row, a deleted patient or an unknown id all lead to null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Repositories
{
    public class AuthorizationRepository : IAuthorizationRepository
    {
        private const string GetPatientByWoundIdQuery = @"
      SELECT    p.id
      FROM      dbo.Wound w
      INNER JOIN  dbo.Patient p ON w.patientFk = p.id
      WHERE     w.id = @id
                AND w.isDeleted = 0
                AND p.isDeleted = 0";

        /// <summary>
        /// Wound states reach the patient only through their wound, so the wound must also be not
        /// deleted.
        /// </summary>
        private const string GetPatientByWoundStateIdQuery = @"
      SELECT    p.id
      FROM      dbo.WoundState ws
      INNER JOIN  dbo.Wound w ON ws.woundFk = w.id
      INNER JOIN  dbo.Patient p ON w.patientFk = p.id
      WHERE     ws.id = @id
                AND ws.isDeleted = 0
                AND w.isDeleted = 0
                AND p.isDeleted = 0";

        /// <summary>
        /// Assessment ids are matched against dbo.Series rows, which carry patientFk directly.
        /// </summary>
        private const string GetPatientByAssessmentIdQuery = @"
      SELECT    p.id
      FROM      dbo.Series s
      INNER JOIN  dbo.Patient p ON s.patientFk = p.id
      WHERE     s.id = @id
                AND s.isDeleted = 0
                AND p.isDeleted = 0";

        private const string GetPatientByEncounterIdQuery = @"
      SELECT    p.id
      FROM      dbo.Encounter e
      INNER JOIN  dbo.Patient p ON e.patientFk = p.id
      WHERE     e.id = @id
                AND e.isDeleted = 0
                AND p.isDeleted = 0";

        /// <summary>
        /// Order is bracketed because ORDER is a reserved word in SQL Server. Orders reach the
        /// patient only through their encounter, so a deleted encounter hides the order's patient.
        /// </summary>
        private const string GetPatientByOrderIdQuery = @"
      SELECT    p.id
      FROM      dbo.[Order] o
      INNER JOIN  dbo.Encounter e ON o.encounterFk = e.id
      INNER JOIN  dbo.Patient p ON e.patientFk = p.id
      WHERE     o.id = @id
                AND o.isDeleted = 0
                AND e.isDeleted = 0
                AND p.isDeleted = 0";

        private const string GetPatientByImageIdQuery = @"
      SELECT    p.id
      FROM      dbo.ImageCapture ic
      INNER JOIN  dbo.Patient p ON ic.patientFk = p.id
      WHERE     ic.id = @id
                AND ic.isDeleted = 0
                AND p.isDeleted = 0";

        /// <summary>
        /// An image set is tied to its patient only through its main image capture,
        /// smis.mainImageFk, so no other image in the set affects the result.
        /// </summary>
        private const string GetPatientByImageSetIdQuery = @"
      SELECT    p.id
      FROM      dbo.SurfaceModelImageSet smis
      INNER JOIN  dbo.ImageCapture ic ON ic.id = smis.mainImageFk
      INNER JOIN  dbo.Patient p ON ic.patientFk = p.id
      WHERE     smis.id = @id
                AND smis.isDeleted = 0
                AND ic.isDeleted = 0
                AND p.isDeleted = 0";

        /// <summary>
        /// Mobile 2D image data reaches the patient through its image capture row, which must also
        /// be not deleted.
        /// </summary>
        private const string GetPatientByMobile2DImageDataIdQuery = @"
      SELECT    p.id
      FROM      dbo.Mobile2DImageData m2d
      INNER JOIN  dbo.ImageCapture ic ON ic.id = m2d.imageCaptureFk
      INNER JOIN  dbo.Patient p ON ic.patientFk = p.id
      WHERE     m2d.id = @id
                AND m2d.isDeleted = 0
                AND ic.isDeleted = 0
                AND p.isDeleted = 0";

        private const string GetPatientByProgressNoteIdQuery = @"
      SELECT    p.id
      FROM      dbo.ProgressNote pn
      INNER JOIN  dbo.Patient p ON pn.patientFk = p.id
      WHERE     pn.id = @id
                AND pn.isDeleted = 0
                AND p.isDeleted = 0";

        private const string GetPatientByMessageIdQuery = @"
      SELECT    p.id
      FROM      dbo.Message msg
      INNER JOIN  dbo.Patient p ON msg.patientFk = p.id
      WHERE     msg.id = @id
                AND msg.isDeleted = 0
                AND p.isDeleted = 0";

        public Patient GetPatientByWound(Guid woundId)
        {
            return GetPatient(GetPatientByWoundIdQuery, woundId);
        }

        public Patient GetPatientByWoundState(Guid woundStateId)
        {
            return GetPatient(GetPatientByWoundStateIdQuery, woundStateId);
        }

        public Patient GetPatientByAssessment(Guid assessmentId)
        {
            return GetPatient(GetPatientByAssessmentIdQuery, assessmentId);
        }

        public Patient GetPatientByEncounter(Guid encounterId)
        {
            return GetPatient(GetPatientByEncounterIdQuery, encounterId);
        }

        public Patient GetPatientByOrder(Guid orderId)
        {
            return GetPatient(GetPatientByOrderIdQuery, orderId);
        }

        public Patient GetPatientByImage(Guid imageId)
        {
            return GetPatient(GetPatientByImageIdQuery, imageId);
        }

        public Patient GetPatientByImageSet(Guid imageSetId)
        {
            return GetPatient(GetPatientByImageSetIdQuery, imageSetId);
        }

        public Patient GetPatientByMobile2DImageData(Guid imageDataId)
        {
            return GetPatient(GetPatientByMobile2DImageDataIdQuery, imageDataId);
        }

        public Patient GetPatientByProgressNote(Guid progressNoteId)
        {
            return GetPatient(GetPatientByProgressNoteIdQuery, progressNoteId);
        }

        public Patient GetPatientByMessage(Guid messageId)
        {
            return GetPatient(GetPatientByMessageIdQuery, messageId);
        }

        /// <summary>
        /// Shared by all the public methods; only the SQL text differs between them.
        /// </summary>
        private static Patient GetPatient(string query, Guid resourceId)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;
                // The id is bound as a typed Guid parameter rather than pasted into the query
                // text.
                cmd.AddParameterWithValue("@id", DbType.Guid, resourceId);
                object val = Database.Instance.ExecuteScalar(cmd);
                // The type test means that any result which is not a Guid, such as no matching
                // row, gives null without calling Patient.Load.
                return (val is Guid) ? Patient.Load((Guid)val) : null;
            }
        }
    }
}
