/*
 * Builds the attribute rows for a patient, attached to a patient note, using the assessment type
 * version that the note names. MapPatientToAttributes loads that version once and resolves each of
 * fifteen patient attribute keys to a type id through a local function. It then wraps the matching
 * patient row field in a row. A key absent from the version is logged at debug level and resolves
 * to Guid.Empty. The mappers treat Guid.Empty, like an empty value, as a signal to skip the row,
 * so missing attributes never throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.AttributeData
{
    public class PatientToPatientAttributeMapper : IPatientToPatientAttributeMapper
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        public PatientToPatientAttributeMapper(IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            // A null loader fails here, at construction, instead of on the first mapping.
            this.assessmentTypeDataLoader = assessmentTypeDataLoader
                                            ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        public IReadOnlyCollection<PatientAttribute_rowdata> MapPatientToAttributes(Patient patient, PatientNote patientNote)
        {
            if (patient is null)
            {
                // A null patient gives an empty array even when the note is also null, because the
                // note is checked only after this.
                return Array.Empty<PatientAttribute_rowdata>();
            }

            if (patientNote is null)
            {
                // Once a patient is present the note is required: its id owns every row, and its
                // version supplies the attribute types.
                throw new ArgumentNullException(nameof(patientNote));
            }
            
            // The local function below captures definition, so definition must be assigned before
            // the array calls that function.
            var definition = assessmentTypeDataLoader.Get(patientNote.AssessmentTypeVersionId);

            // Each entry resolves its key when the array is built. Rows keep this order with the
            // nulls removed, so there are at most fifteen rows.
            var attributeDefinitions = new[]
                                       {
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.PatientId), patient.Row.domainId),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.Unit), patient.Row.unitFk.ToString()),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.FirstName), patient.Row.firstName),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.LastName), patient.Row.lastName),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.MiddleName), patient.Row.middleName),
                                           MapDateOfBirth(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.DateOfBirth), patient.Row.dateOfBirth),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.State), patient.Row.addressState),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.Street), patient.Row.addressStreet),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.City), patient.Row.addressCity),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.Country), patient.Row.addressCountry),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.Suburb), patient.Row.addressSuburb),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.PostCode), patient.Row.addressPostcode),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.WorkPhone), patient.Row.workPhone),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.HomePhone), patient.Row.homePhone),
                                           MapAttribute(patientNote.Id, GetAttributeTypeIdFromKey(PatientAttributeTypes.MobilePhone), patient.Row.mobilePhone)
                                       }
                                       .Where(x => x != null)
                                       .ToArray();

            // The local function declared after this return is still in scope for the calls in the
            // array above.
            return attributeDefinitions;

            #region Local Functions

            // Returns the version's attribute type id for the key. If the version lacks the key,
            // it logs and returns Guid.Empty, which both mappers test as the marker for no such
            // attribute.
            Guid GetAttributeTypeIdFromKey(Guid attributeTypeKey)
            {
                if (!definition.TryGetAttributeTypeByAttributeTypeKey(attributeTypeKey, out var attributeType))
                {
                    Log.DebugFormat("PatientTable attribute with key'{0}' does not exist in AssessmentTypeVersion '{1}'",
                                    attributeTypeKey,
                                    definition.AssessmentTypeVersion.Id);
                    return Guid.Empty;
                }

                return attributeType.Id;
            }

            #endregion
        }

        /// <summary>
        /// Returns null at once for an unknown attribute type. Otherwise it formats a present date,
        /// or leaves a null date as a null value that MapAttribute drops.
        /// </summary>
        private static PatientAttribute_rowdata MapDateOfBirth(Guid patientNoteId, Guid attributeTypeId, DateTime? value)
        {
            // MapAttribute makes the same check; returning here avoids formatting a date that
            // would be thrown away.
            if (attributeTypeId == Guid.Empty)
            {
                return null;
            }

            string attributeValue = null;
            if (value.HasValue)
            {
                // The invariant culture gives year/month/day with 24-hour time. The DateTime is
                // written as held, with no UTC conversion as in the order mapper.
                attributeValue = value.Value.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            return MapAttribute(patientNoteId, attributeTypeId, attributeValue);
        }

        /// <summary>
        /// Returns null when the value is null or empty, or when the attribute type is Guid.Empty,
        /// so either case drops out of the caller's filter. Otherwise it returns a row with an
        /// empty id that links the note to the attribute type.
        /// </summary>
        private static PatientAttribute_rowdata MapAttribute(Guid patientNoteId, Guid attributeTypeId, string value)
        {
            if (string.IsNullOrEmpty(value) || attributeTypeId == Guid.Empty)
            {
                return null;
            }

            return new PatientAttribute_rowdata
                   {
                       attributeTypeFk = attributeTypeId,
                       id = Guid.Empty,
                       patientNoteFk = patientNoteId,
                       value = value
                   };
        }

        #region Fields

        /// <summary>
        /// A static logger shared by every instance; in this class it only records attribute keys
        /// that the version lacks.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(PatientToPatientAttributeMapper));

        #endregion
    }
}
