using System;
using System.Text;

using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Represents a row in the AttributeFiles table.
    /// </summary>
    public class AttributeFile_rowdata
        : Framework.RowDataBase
    {
        /// <summary>
        /// A new row's id comes from Guid.NewGuid in the parameterless constructor, so a row read
        /// from storage must have its id set after construction.
        /// </summary>
        public System.Guid id { get; set; }
        public string fileName { get; set; }
        public int fileType { get; set; }
        public string mimeType { get; set; }
        public System.DateTime uploadedDate { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// modSyncState and serverChangeDate are carried and cloned but are left out of Equals and
        /// GetHashCode.
        /// </summary>
        public int modSyncState { get; set; }
        public NodaTime.Instant serverChangeDate { get; set; }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeFile_rowdata"/>.
        /// </summary>
        public AttributeFile_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeFile_rowdata"/>.
        /// </summary>
        public AttributeFile_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            // isDeleted always starts false here, whatever the caller passes, so a deleted row
            // must have the flag set afterwards.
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
            // Each field is written as " name:value" with a leading space, so the result starts
            // with a space.
            var sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" fileName:").Append(this.fileName);
            sb.Append(" fileType:").Append(this.fileType.ToString());
            sb.Append(" mimeType:").Append(this.mimeType);
            sb.Append(" uploadedDate:").Append(this.uploadedDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Copy the data of the current instance into a new instance.
        /// </summary>
        /// <param name="shallow">Set to <see langword="true"/> to shallow copy, <see
        /// langword="false"/> to deep copy.</param>
        public AttributeFile_rowdata Clone(bool shallow)
        {
            // A shallow copy shares the same string references; strings are immutable, so the two
            // instances cannot affect each other through them.
            if (shallow)
            {
                return (AttributeFile_rowdata)this.MemberwiseClone();
            }
            else
            {
                // The deep copy starts from the parameterless constructor, so it gets a new Guid
                // and default sync state first; every field is then overwritten from this
                // instance.
                var c = new AttributeFile_rowdata();
                // value type
                c.id = this.id;
                // When the source string is null the copy keeps the null it already has from
                // construction, so the result is the same as copying the value directly.
                if (this.fileName != null)
                {
                    c.fileName = this.fileName;
                }
                // value type
                c.fileType = this.fileType;
                if (this.mimeType != null)
                {
                    c.mimeType = this.mimeType;
                }
                // value type
                c.uploadedDate = this.uploadedDate;
                // value type
                c.isDeleted = this.isDeleted;
                // value type
                c.modSyncState = this.modSyncState;
                // value type
                c.serverChangeDate = this.serverChangeDate;

                return c;
            }
        }

        /// <summary>
        /// Compare the data of the current instance with <paramref name="obj"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null or a different type falls through to the base comparison; only a row of this
            // exact type or a subclass is compared field by field.
            var other = obj as AttributeFile_rowdata;
            if (other != null)
            {
                // Sync state and server change time are not compared, so a row that differs only
                // in how far it has been synced still counts as equal.
                if (!this.id.Equals(other.id))
                    return false;
                if (!String.Equals(this.fileName, other.fileName, StringComparison.Ordinal))
                    return false;
                if (!this.fileType.Equals(other.fileType))
                    return false;
                if (!String.Equals(this.mimeType, other.mimeType, StringComparison.Ordinal))
                    return false;
                if (!this.uploadedDate.Equals(other.uploadedDate))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;
                return true;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Return the hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            // Fields are combined with XOR, and a null string adds nothing. Hashing covers the
            // same fields Equals compares, so equal rows always get equal hashes.
            var hash = 0;
            hash ^= this.id.GetHashCode();
            if (this.fileName != null)
                hash ^= this.fileName.GetHashCode();
            hash ^= this.fileType.GetHashCode();
            if (this.mimeType != null)
                hash ^= this.mimeType.GetHashCode();
            hash ^= this.uploadedDate.GetHashCode();
            hash ^= this.isDeleted.GetHashCode();
            return hash;
        }
    }
}
