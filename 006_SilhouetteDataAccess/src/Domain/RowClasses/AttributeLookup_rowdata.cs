/*
 * Holds one AttributeLookups row as plain settable properties and gives it value semantics for
 * logging, copying and comparison. A new row gets a fresh Guid id, modSyncState 2,
 * serverChangeDate at Instant.MinValue and isDeleted false, unless the caller passes its own id,
 * state and date. Equals and GetHashCode read the same set of fields and leave out modSyncState
 * and serverChangeDate, so two rows that differ only in those two compare equal and hash alike.
 * Clone either copies the whole object at once or copies the declared properties one by one into a
 * freshly constructed row.
 */
using System;
using System.Text;

using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Represents a row in the AttributeLookups table.
    /// </summary>
    public class AttributeLookup_rowdata
        : Framework.RowDataBase
    {
        public System.Guid id { get; set; }
        public System.Guid attributeTypeFk { get; set; }
        public string text { get; set; }
        public int orderIndex { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// modSyncState and serverChangeDate are printed by ToString and copied by Clone, but they
        /// take no part in Equals or GetHashCode.
        /// </summary>
        public int modSyncState { get; set; }
        public NodaTime.Instant serverChangeDate { get; set; }
        public string value { get; set; }
        public string code { get; set; }
        public System.Guid attributeLookupKey { get; set; }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeLookup_rowdata"/>.
        /// </summary>
        public AttributeLookup_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeLookup_rowdata"/>.
        /// </summary>
        public AttributeLookup_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            // Only these four are set; text, value and code start null, attributeTypeFk and
            // attributeLookupKey start as Guid.Empty and orderIndex starts at 0.
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }

        /// <summary>
        /// Gets a string representation of the instance.
        /// </summary>
        public override string ToString()
        {
            // text, value and code use ?. and append nothing when null.
            var sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" attributeTypeFk:").Append(this.attributeTypeFk.ToString());
            sb.Append(" text:").Append(this.text?.ToString());
            sb.Append(" orderIndex:").Append(this.orderIndex.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" value:").Append(this.value?.ToString());
            sb.Append(" code:").Append(this.code?.ToString());
            sb.Append(" attributeLookupKey:").Append(this.attributeLookupKey.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Copy the data of the current instance into a new instance.
        /// </summary>
        /// <param name="shallow">Set to <see langword="true"/> to shallow copy, <see
        /// langword="false"/> to deep copy.</param>
        public AttributeLookup_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                // MemberwiseClone copies every field of the object, including any declared in the
                // base class, without running a constructor.
                return (AttributeLookup_rowdata)this.MemberwiseClone();
            }
            else
            {
                // The parameterless constructor draws a new Guid here, which the next assignment
                // replaces with this row's id.
                var c = new AttributeLookup_rowdata();
                // value type
                c.id = this.id;
                // value type
                c.attributeTypeFk = this.attributeTypeFk;
                // Strings are immutable, so sharing the reference is enough; when the source is
                // null the clone keeps its default null, which gives the same result as assigning
                // it.
                if (this.text != null)
                {
                    c.text = this.text;
                }
                // value type
                c.orderIndex = this.orderIndex;
                // value type
                c.isDeleted = this.isDeleted;
                // value type
                c.modSyncState = this.modSyncState;
                // value type
                c.serverChangeDate = this.serverChangeDate;
                if (this.value != null)
                {
                    c.value = this.value;
                }
                if (this.code != null)
                {
                    c.code = this.code;
                }
                // value type
                c.attributeLookupKey = this.attributeLookupKey;

                // Only the properties declared in this class are carried over; nothing set on the
                // base class is copied on this path.
                return c;
            }
        }

        /// <summary>
        /// Compare the data of the current instance with <paramref name="obj"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            // as yields null both for a null argument and for any other type, and either case goes
            // to the base-class comparison below.
            var other = obj as AttributeLookup_rowdata;
            if (other != null)
            {
                if (!this.id.Equals(other.id))
                    return false;
                if (!this.attributeTypeFk.Equals(other.attributeTypeFk))
                    return false;
                // Ordinal comparison matches code unit by code unit, so case and culture are not
                // folded; two null strings count as equal, but null against a value does not.
                if (!String.Equals(this.text, other.text, StringComparison.Ordinal))
                    return false;
                if (!this.orderIndex.Equals(other.orderIndex))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;
                if (!String.Equals(this.value, other.value, StringComparison.Ordinal))
                    return false;
                if (!String.Equals(this.code, other.code, StringComparison.Ordinal))
                    return false;
                if (!this.attributeLookupKey.Equals(other.attributeLookupKey))
                    return false;
                return true;
            }
            else
            {
                // Reached for null and for objects that are not AttributeLookup_rowdata, so the
                // result depends on RowDataBase.
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Return the hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            // XORs the hashes of exactly the fields Equals checks, so rows that are equal always
            // hash alike. XOR ignores order: if id hashes to a and attributeTypeFk to b, swapping
            // the two Guids still gives a ^ b.
            var hash = 0;
            hash ^= this.id.GetHashCode();
            hash ^= this.attributeTypeFk.GetHashCode();
            // A null string is skipped and leaves the hash unchanged, which agrees with Equals
            // treating two nulls as equal.
            if (this.text != null)
                hash ^= this.text.GetHashCode();
            hash ^= this.orderIndex.GetHashCode();
            hash ^= this.isDeleted.GetHashCode();
            if (this.value != null)
                hash ^= this.value.GetHashCode();
            if (this.code != null)
                hash ^= this.code.GetHashCode();
            hash ^= this.attributeLookupKey.GetHashCode();
            return hash;
        }
    }
}
