/*
 * Holds one AttributeSets row, with its name, description, key, version and type codes, an
 * optional assessment-type key, an optional publish date and two info strings, and gives it value
 * semantics. Construction sets id, modSyncState and serverChangeDate, defaulting to a new Guid, 2
 * and Instant.MinValue, and clears isDeleted. Equals and GetHashCode use the same fields, leaving
 * out modSyncState and serverChangeDate, so rows that differ only in sync bookkeeping are equal
 * and hash alike. Clone either copies the object at once with MemberwiseClone or builds a new row
 * and assigns each declared property.
 */
using System;
using System.Text;

using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Represents a row in the AttributeSets table.
    /// </summary>
    public class AttributeSet_rowdata
        : Framework.RowDataBase
    {
        public System.Guid id { get; set; }
        public string name { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// Printed and cloned, but ignored by Equals and GetHashCode together with
        /// serverChangeDate.
        /// </summary>
        public int modSyncState { get; set; }
        public NodaTime.Instant serverChangeDate { get; set; }
        public string description { get; set; }
        public System.Guid attributeSetKey { get; set; }
        public short versionType { get; set; }
        public short type { get; set; }
        /// <summary>
        /// This key and publishDate are optional. Equality treats two missing values as a match and
        /// a missing value against a present one as a difference, and hashing skips a missing
        /// value.
        /// </summary>
        public System.Nullable<System.Guid> patientNoteAssessmentTypeFk { get; set; }
        public System.Nullable<System.DateTime> publishDate { get; set; }
        public string viewerInfo { get; set; }
        public string editorInfo { get; set; }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeSet_rowdata"/>.
        /// </summary>
        public AttributeSet_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeSet_rowdata"/>.
        /// </summary>
        public AttributeSet_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            // Every other property starts at its type default: null strings, attributeSetKey as
            // Guid.Empty, versionType and type 0, and both optional values empty.
            this.isDeleted = false;
        }

        /// <summary>
        /// Gets a string representation of the instance.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            // name, description, the optional keys and the info strings use ?. and append nothing
            // when null.
            sb.Append(" name:").Append(this.name?.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" description:").Append(this.description?.ToString());
            sb.Append(" attributeSetKey:").Append(this.attributeSetKey.ToString());
            sb.Append(" versionType:").Append(this.versionType.ToString());
            sb.Append(" type:").Append(this.type.ToString());
            sb.Append(" patientNoteAssessmentTypeFk:").Append(this.patientNoteAssessmentTypeFk?.ToString());
            // A set publishDate is formatted by DateTime.ToString with the current culture, so the
            // text can differ between machines.
            sb.Append(" publishDate:").Append(this.publishDate?.ToString());
            sb.Append(" viewerInfo:").Append(this.viewerInfo?.ToString());
            sb.Append(" editorInfo:").Append(this.editorInfo?.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Copy the data of the current instance into a new instance.
        /// </summary>
        /// <param name="shallow">Set to <see langword="true"/> to shallow copy, <see
        /// langword="false"/> to deep copy.</param>
        public AttributeSet_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                // MemberwiseClone copies every field, including base-class fields, without running
                // a constructor.
                return (AttributeSet_rowdata)this.MemberwiseClone();
            }
            else
            {
                // The Guid generated by this constructor is replaced straight away by this row's
                // id.
                var c = new AttributeSet_rowdata();
                // value type
                c.id = this.id;
                // Strings are immutable, so the reference is shared; a null source leaves the
                // clone's null default, which is the same outcome as copying it.
                if (this.name != null)
                {
                    c.name = this.name;
                }
                // value type
                c.isDeleted = this.isDeleted;
                // value type
                c.modSyncState = this.modSyncState;
                // value type
                c.serverChangeDate = this.serverChangeDate;
                if (this.description != null)
                {
                    c.description = this.description;
                }
                // value type
                c.attributeSetKey = this.attributeSetKey;
                // value type
                c.versionType = this.versionType;
                // value type
                c.type = this.type;
                // value type
                c.patientNoteAssessmentTypeFk = this.patientNoteAssessmentTypeFk;
                // value type
                c.publishDate = this.publishDate;
                // The same null guard as for name applies to viewerInfo and editorInfo; the result
                // matches a plain assignment.
                if (this.viewerInfo != null)
                {
                    c.viewerInfo = this.viewerInfo;
                }
                if (this.editorInfo != null)
                {
                    c.editorInfo = this.editorInfo;
                }

                // Only this class's properties are copied; state held in the base class is
                // whatever the constructor left.
                return c;
            }
        }

        /// <summary>
        /// Compare the data of the current instance with <paramref name="obj"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            // null or another type fails the cast and goes to the base-class comparison.
            var other = obj as AttributeSet_rowdata;
            if (other != null)
            {
                if (!this.id.Equals(other.id))
                    return false;
                // Ordinal comparison, with no case folding; null equals null but not an empty
                // string.
                if (!String.Equals(this.name, other.name, StringComparison.Ordinal))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;
                if (!String.Equals(this.description, other.description, StringComparison.Ordinal))
                    return false;
                if (!this.attributeSetKey.Equals(other.attributeSetKey))
                    return false;
                if (!this.versionType.Equals(other.versionType))
                    return false;
                if (!this.type.Equals(other.type))
                    return false;
                // False when exactly one side has a key, or both have keys that differ; both empty
                // passes.
                if (this.patientNoteAssessmentTypeFk.HasValue != other.patientNoteAssessmentTypeFk.HasValue || (this.patientNoteAssessmentTypeFk.HasValue && other.patientNoteAssessmentTypeFk.HasValue && !this.patientNoteAssessmentTypeFk.Equals(other.patientNoteAssessmentTypeFk)))
                    return false;
                // Same pattern as the key above. DateTime equality compares ticks only, so two
                // dates with equal ticks but different Kind are treated as equal.
                if (this.publishDate.HasValue != other.publishDate.HasValue || (this.publishDate.HasValue && other.publishDate.HasValue && !this.publishDate.Equals(other.publishDate)))
                    return false;
                if (!String.Equals(this.viewerInfo, other.viewerInfo, StringComparison.Ordinal))
                    return false;
                if (!String.Equals(this.editorInfo, other.editorInfo, StringComparison.Ordinal))
                    return false;
                return true;
            }
            else
            {
                // Covers null and non-matching types; the result depends on RowDataBase.
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Return the hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR of the hashes of the fields Equals checks, so equal rows always hash alike. The
            // short values versionType and type feed in directly alongside the Guids.
            var hash = 0;
            hash ^= this.id.GetHashCode();
            if (this.name != null)
                hash ^= this.name.GetHashCode();
            hash ^= this.isDeleted.GetHashCode();
            if (this.description != null)
                hash ^= this.description.GetHashCode();
            hash ^= this.attributeSetKey.GetHashCode();
            hash ^= this.versionType.GetHashCode();
            hash ^= this.type.GetHashCode();
            // Skipping a missing optional value keeps the hash consistent with Equals, where two
            // missing values match.
            if (this.patientNoteAssessmentTypeFk.HasValue)
                hash ^= this.patientNoteAssessmentTypeFk.GetHashCode();
            if (this.publishDate.HasValue)
                hash ^= this.publishDate.GetHashCode();
            if (this.viewerInfo != null)
                hash ^= this.viewerInfo.GetHashCode();
            if (this.editorInfo != null)
                hash ^= this.editorInfo.GetHashCode();
            return hash;
        }
    }
}
