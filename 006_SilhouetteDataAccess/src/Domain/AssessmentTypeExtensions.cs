/*
 * Extension helpers on AssessmentType.Type that map it to the matching AttributeSetType and
 * classify it as a system type or an assessment.
 */
using System;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	public static class AssessmentTypeExtensions
	{
		/// <summary>
		/// Maps seven members one to one by name; any other value throws
		/// ArgumentOutOfRangeException, so a newly added type must be given a case here.
		/// </summary>
		public static AttributeSetType MapToAttributeSetType(this AssessmentType.Type assessmentTypeType)
		{
			switch (assessmentTypeType)
			{
				case AssessmentType.Type.PatientNotes: return AttributeSetType.PatientNotes;
				case AssessmentType.Type.Patient: return AttributeSetType.Patient;
				case AssessmentType.Type.Wound: return AttributeSetType.Wound;
				case AssessmentType.Type.WoundState: return AttributeSetType.WoundState;
				case AssessmentType.Type.Order: return AttributeSetType.Order;
				case AssessmentType.Type.Encounter: return AttributeSetType.Encounter;
				case AssessmentType.Type.Message: return AttributeSetType.Message;
				default:
					throw new ArgumentOutOfRangeException("assessmentTypeType", assessmentTypeType, null);
			}
		}

		/// <summary>
		/// True only for WoundState, Order and Encounter.
		/// </summary>
		public static bool IsSystemAssessmentType(this AssessmentType.Type type)
		{
			return type == AssessmentType.Type.WoundState
			       || type == AssessmentType.Type.Order
			       || type == AssessmentType.Type.Encounter;
		}

		/// <summary>
		/// True only for Wound and Patient.
		/// </summary>
		public static bool IsAssessment(this AssessmentType.Type type)
		{
			return type == AssessmentType.Type.Wound || type == AssessmentType.Type.Patient;
		}
	}
}
