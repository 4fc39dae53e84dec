using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.DataAccess.Repositories
{
	/// <summary>
	/// This strategy implementation just labels the wound according to the Patient's next Wound Index.
	/// </summary>
	public class SequentialWoundLabeler : IWoundLabeler
	{
		/// <summary>
		/// Returns the patient's next wound index as the label, so wounds are numbered in order per
		/// patient; the result may be null.
		/// </summary>
		public virtual int? GenerateLabelForWound(Wound wound)
		{
			int? labelIndex = Wound.GetNextWoundIndex(wound.Row.patientFk);
			return labelIndex;
		}
	}
}
