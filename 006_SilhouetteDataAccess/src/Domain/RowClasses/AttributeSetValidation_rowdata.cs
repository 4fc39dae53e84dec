/*
 * Holds one AttributeSetValidations row as settable properties and gives it value semantics for
 * logging, copying and comparison. Construction sets id, modSyncState and serverChangeDate,
 * defaulting to a new Guid, 2 and Instant.MinValue, and always clears isDeleted. Equals and
 * GetHashCode cover id, attributeSetFk, the two strings, displayAttributeTypeFk, evaluationOrder
 * and isDeleted but not the sync fields, which keeps the two methods consistent. Clone returns
 * either a MemberwiseClone or a new row filled property by property.
 */
using System;
using System.Text;

using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Represents a row in the AttributeSetValidations table.
    /// </summary>
    public class AttributeSetValidation_rowdata
        : Framework.RowDataBase
    {
        public System.Guid id { get; set; }
        public System.Guid attributeSetFk { get; set; }
        public string validationExpression { get; set; }
        public string validationErrorMessage { get; set; }
        /// <summary>
        /// Optional key: in Equals and GetHashCode, having no value is a state of its own and
        /// matches only another row that also has no value.
        /// </summary>
        public System.Nullable<System.Guid> displayAttributeTypeFk { get; set; }
        public int evaluationOrder { get; set; }
        /// <summary>
        /// modSyncState and serverChangeDate are left out of Equals and GetHashCode, so rows that
        /// differ only in these compare equal.
        /// </summary>
        public int modSyncState { get; set; }
        public NodaTime.Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeSetValidation_rowdata"/>.
        /// </summary>
        public AttributeSetValidation_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeSetValidation_rowdata"/>.
        /// </summary>
        public AttributeSetValidation_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            // The other properties start at their type defaults: null strings, attributeSetFk as
            // Guid.Empty, displayAttributeTypeFk with no value and evaluationOrder 0.
            this.isDeleted = false;
        }

        /// <summary>
        /// Gets a string representation of the instance.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" attributeSetFk:").Append(this.attributeSetFk.ToString());
            // validationExpression, validationErrorMessage and displayAttributeTypeFk use ?. and
            // append nothing when they have no value.
            sb.Append(" validationExpression:").Append(this.validationExpression?.ToString());
            sb.Append(" validationErrorMessage:").Append(this.validationErrorMessage?.ToString());
            sb.Append(" displayAttributeTypeFk:").Append(this.displayAttributeTypeFk?.ToString());
            sb.Append(" evaluationOrder:").Append(this.evaluationOrder.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Copy the data of the current instance into a new instance.
        /// </summary>
        /// <param name="shallow">Set to <see langword="true"/> to shallow copy, <see
        /// langword="false"/> to deep copy.</param>
        public AttributeSetValidation_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                // MemberwiseClone copies every field, base-class fields included, without calling
                // a constructor.
                return (AttributeSetValidation_rowdata)this.MemberwiseClone();
            }
            else
            {
                // The new Guid made by the parameterless constructor is overwritten by the next
                // assignment.
                var c = new AttributeSetValidation_rowdata();
                // value type
                c.id = this.id;
                // value type
                c.attributeSetFk = this.attributeSetFk;
                // Sharing an immutable string reference is enough; a null source leaves the
                // clone's default null in place.
                if (this.validationExpression != null)
                {
                    c.validationExpression = this.validationExpression;
                }
                if (this.validationErrorMessage != null)
                {
                    c.validationErrorMessage = this.validationErrorMessage;
                }
                // value type
                c.displayAttributeTypeFk = this.displayAttributeTypeFk;
                // value type
                c.evaluationOrder = this.evaluationOrder;
                // value type
                c.modSyncState = this.modSyncState;
                // value type
                c.serverChangeDate = this.serverChangeDate;
                // value type
                c.isDeleted = this.isDeleted;

                // Only the properties declared here are copied, so any state held by the base
                // class comes from construction, not from this row.
                return c;
            }
        }

        /// <summary>
        /// Compare the data of the current instance with <paramref name="obj"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null argument or one of another type leaves other null and falls through to the
            // base-class comparison.
            var other = obj as AttributeSetValidation_rowdata;
            if (other != null)
            {
                if (!this.id.Equals(other.id))
                    return false;
                if (!this.attributeSetFk.Equals(other.attributeSetFk))
                    return false;
                // Ordinal, culture-free comparison; two nulls are equal, and null against any
                // string, even an empty one, is not.
                if (!String.Equals(this.validationExpression, other.validationExpression, StringComparison.Ordinal))
                    return false;
                if (!String.Equals(this.validationErrorMessage, other.validationErrorMessage, StringComparison.Ordinal))
                    return false;
                // Fails when only one side has a key, or when both have keys that differ. For
                // example, null against a Guid returns false, null against null passes, and the
                // same Guid on both sides passes.
                if (this.displayAttributeTypeFk.HasValue != other.displayAttributeTypeFk.HasValue || (this.displayAttributeTypeFk.HasValue && other.displayAttributeTypeFk.HasValue && !this.displayAttributeTypeFk.Equals(other.displayAttributeTypeFk)))
                    return false;
                if (!this.evaluationOrder.Equals(other.evaluationOrder))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;
                return true;
            }
            else
            {
                // Used for null and for non-matching types; the result depends on RowDataBase.
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Return the hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR of the same fields Equals compares, so equal rows always produce equal hashes,
            // whatever order the fields are combined in.
            var hash = 0;
            hash ^= this.id.GetHashCode();
            hash ^= this.attributeSetFk.GetHashCode();
            if (this.validationExpression != null)
                hash ^= this.validationExpression.GetHashCode();
            if (this.validationErrorMessage != null)
                hash ^= this.validationErrorMessage.GetHashCode();
            // A missing key is skipped rather than hashed, matching Equals, where two missing keys
            // count as equal.
            if (this.displayAttributeTypeFk.HasValue)
                hash ^= this.displayAttributeTypeFk.GetHashCode();
            hash ^= this.evaluationOrder.GetHashCode();
            hash ^= this.isDeleted.GetHashCode();
            return hash;
        }
    }
}
