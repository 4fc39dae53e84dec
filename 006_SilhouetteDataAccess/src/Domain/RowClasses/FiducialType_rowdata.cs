/*
 * Represents a fiducial type row: brand and supplier text, a decimal diameter, short name,
 * purchasing details, enabled and system-default flags, plus sync and soft-delete fields. The
 * constructors fill id and the sync values and clear isDeleted. ToString, Clone, Equals and
 * GetHashCode each handle the same list of row properties. Equality ignores modSyncState and
 * serverChangeDate.
 */
using Silhouette.DataAccess.Framework;
using System;
using NodaTime;
namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class FiducialType_rowdata : RowDataBase
    {
        public Boolean IsUsed { get; set; }
		public Guid id { get; set; }
		public string brand { get; set; }
		public string supplierDescription { get; set; }
		public decimal diameter { get; set; }
		public int modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		public string shortName { get; set; }
		public string purchasingDetails { get; set; }
		public bool enabled { get; set; }
		public bool isSystemDefault { get; set; }
		
		/// <summary>
		/// A new random id, modSyncState 2 and Instant.MinValue, and every other property at its
		/// type default.
		/// </summary>
		public FiducialType_rowdata() : this(Guid.NewGuid(), 2, Instant.MinValue) {}

		public FiducialType_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
            this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			// ?.ToString() on a null string gives null, and Append(null) adds nothing, so a null
			// brand prints as " brand:" with no value after it.
			sb.Append(" brand:").Append(brand?.ToString());
			sb.Append(" supplierDescription:").Append(supplierDescription?.ToString());
			// decimal.ToString keeps the stored scale and uses the current culture, so 2.50m
			// prints as 2.50, or 2,50 under a comma-decimal culture.
			sb.Append(" diameter:").Append(diameter.ToString());
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			sb.Append(" shortName:").Append(shortName?.ToString());
			sb.Append(" purchasingDetails:").Append(purchasingDetails?.ToString());
			sb.Append(" enabled:").Append(enabled.ToString());
			sb.Append(" isSystemDefault:").Append(isSystemDefault.ToString());
			return sb.ToString();
		}
		
		/// <summary>
		/// The shallow path copies every field. The other path copies the eleven listed properties
		/// onto a default-built instance, whose random id is replaced.
		/// </summary>
		public FiducialType_rowdata Clone(bool shallow)
		{
		    if (shallow)
		    {
		        return (FiducialType_rowdata) MemberwiseClone();
		    }

			FiducialType_rowdata clone = new FiducialType_rowdata();
			clone.id = id;
			clone.brand = brand;
			clone.supplierDescription = supplierDescription;
			clone.diameter = diameter;
			clone.modSyncState = modSyncState;
			clone.serverChangeDate = serverChangeDate;
			clone.isDeleted = isDeleted;
			clone.shortName = shortName;
			clone.purchasingDetails = purchasingDetails;
			clone.enabled = enabled;
			clone.isSystemDefault = isSystemDefault;
			return clone;
		}

		public override bool Equals(object obj)
		{
			var that = obj as FiducialType_rowdata;
			// Null or a different type is passed to the base class's Equals.
			if(that == null) return base.Equals(obj);
			if(!id.Equals(that.id)) return false;
			if(!string.Equals(brand, that.brand, System.StringComparison.Ordinal)) return false;
			if(!string.Equals(supplierDescription, that.supplierDescription, System.StringComparison.Ordinal)) return false;
			// Decimal equality is numeric, so diameters 2.5m and 2.50m are equal. Their hash codes
			// also match, which keeps GetHashCode in step with this check.
			if(!diameter.Equals(that.diameter)) return false;
			if(!isDeleted.Equals(that.isDeleted)) return false;
			if(!string.Equals(shortName, that.shortName, System.StringComparison.Ordinal)) return false;
			if(!string.Equals(purchasingDetails, that.purchasingDetails, System.StringComparison.Ordinal)) return false;
			if(!enabled.Equals(that.enabled)) return false;
			if(!isSystemDefault.Equals(that.isSystemDefault)) return false;
			return true;
		}
		
		/// <summary>
		/// XOR over the fields Equals uses, with null strings skipped. enabled and isSystemDefault
		/// each add 1 when true and 0 when false, so both true cancel back to the same low bit as
		/// both false.
		/// </summary>
		public override int GetHashCode()
		{
		    var result = 0;
			result = result ^ id.GetHashCode();
			if (brand != null)
				result = result ^ brand.GetHashCode();
			if (supplierDescription != null)
				result = result ^ supplierDescription.GetHashCode();
			result = result ^ diameter.GetHashCode();
			result = result ^ isDeleted.GetHashCode();
			if (shortName != null)
				result = result ^ shortName.GetHashCode();
			if (purchasingDetails != null)
				result = result ^ purchasingDetails.GetHashCode();
			result = result ^ enabled.GetHashCode();
			result = result ^ isSystemDefault.GetHashCode();
			return result;
		}

    }
}
