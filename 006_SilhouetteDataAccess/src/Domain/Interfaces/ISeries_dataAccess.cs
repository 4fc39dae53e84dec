using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for series, which are the assessment records of a patient or a wound.
    /// </summary>
    public interface ISeries_dataAccess : IDataAccessBase<Series_rowdata>
    {
        /// <summary>
        /// Returns all assessments for a wound, without paging.
        /// </summary>
        List<Series_rowdata> SelectByWound(Guid woundId);

        /// <summary>
        /// Returns one cursor-paged page of a wound's assessments, capped at limit rows and
        /// narrowed by timelineFilter.
        /// </summary>
        List<Series_rowdata> SelectByWound(Guid woundId, CursorPagedRequest<AssessmentCursor> request, int limit, TimelineFilter timelineFilter);

        /// <summary>
        /// Returns the assessments linked to an order.
        /// </summary>
        List<Series_rowdata> SelectByOrder(Guid orderId);

        /// <summary>
        /// Returns the patient's most recent assessment.
        /// </summary>
        Series_rowdata SelectLatestByPatient(Guid patient);

        /// <summary>
        /// Returns all assessments for a patient.
        /// </summary>
        List<Series_rowdata> SelectByPatient(Guid patient);

        /// <summary>
        /// Returns true if any series belongs to the given unit.
        /// </summary>
        bool ExistsInUnit(Guid unitId);

        /// <summary>
        /// Counts the series that use an assessment type.
        /// </summary>
        int CountByAssessmentType(Guid assessmentTypeId);

        (int assessmentCount, int signatureCount) CountAssessments(Guid patientId, Guid? woundId);

        /// <summary>
        /// Returns the series for a patient, or for one wound when woundId is given, that use an
        /// attribute type.
        /// </summary>
        List<Series_rowdata> SelectByAttributeTypeAndSubject(Guid attributeTypeId, Guid patientId, Guid? woundId);

        /// <summary>
        /// Cursor-paged patient assessments; wound assessments are added only when
        /// includeWoundAssessments is true.
        /// </summary>
        List<Series_rowdata> SelectPatientAssessments(
            Guid patientId,
            CursorPagedRequest<AssessmentCursor> request,
            int limit,
            bool includeWoundAssessments,
            TimelineFilter timelineFilter = null);

        /// <summary>
        /// Returns the wound-level assessments for a patient.
        /// </summary>
        List<Series_rowdata> SelectWoundAssessments(Guid patientId);

        /// <summary>
        /// Bulk lookup of series by ID.
        /// </summary>
        List<Series_rowdata> SelectByIds(IReadOnlyCollection<Guid> assessmentIds);

        /// <summary>
        /// Counts the number of assessments that can be linked to an order. These are
        /// the patient's wound / patient assessments that are:
        /// completed,
        /// visible to the user,
        /// from a clinical unit at which the patient has been accessed in the past 7 days
        /// </summary>
        int CountLinkableToOrder(Guid orderId);

        /// <summary>
        /// Selects the assessments that can be linked to an order. These are
        /// the patient's wound / patient assessments that are:
        /// completed,
        /// visible to the user,
        /// from a clinical unit at which the patient has been accessed in the past 7 days
        /// </summary>
        List<Series_rowdata> SelectLinkableToOrder(Guid orderId, int offset, int fetch);

        /// <summary>
        /// Returns a generated ID value for an attribute type.
        /// </summary>
        string GetGeneratedId(Guid attributeTypeId);
    }
}
