/*
 * Maps an attribute set type to the assessment type it corresponds to, and decides which set types
 * allow lookup attribute types to be added.
 */
using System;

namespace Silhouette.DataAccess.Domain
{
    public static class AttributeSetTypeExtensions
    {
        /// <summary>
        /// Each of the seven handled members maps to the assessment type with the same name; any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static AssessmentType.Type ToAssessmentTypeType(this AttributeSetType attributeSetType)
        {
            switch (attributeSetType)
            {
                case AttributeSetType.Patient:
                    return AssessmentType.Type.Patient;
                case AttributeSetType.Wound:
                    return AssessmentType.Type.Wound;
                case AttributeSetType.PatientNotes:
                    return AssessmentType.Type.PatientNotes;
                case AttributeSetType.WoundState:
                    return AssessmentType.Type.WoundState;
                case AttributeSetType.Order:
                    return AssessmentType.Type.Order;
                case AttributeSetType.Message:
                    return AssessmentType.Type.Message;
                case AttributeSetType.Encounter:
                    return AssessmentType.Type.Encounter;
                default:
                    throw new ArgumentOutOfRangeException(nameof(attributeSetType), attributeSetType, null);
            }
        }

        /// <summary>
        /// Returns true only for PatientNotes, Wound and Patient; every other set type, including
        /// values not named here, returns false.
        /// </summary>
        public static bool CanAddLookupAttributeType(this AttributeSetType attributeSetType)
        {
            switch (attributeSetType)
            {
                case AttributeSetType.PatientNotes:
                case AttributeSetType.Wound:
                case AttributeSetType.Patient:
                    return true;
                default:
                    return false;
            }
        }
    }
}
