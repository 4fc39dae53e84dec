using System;
using System.Text;

using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Represents a row in the AttributeSetAssessmentTypeVersions table.
    /// </summary>
    public class AttributeSetAssessmentTypeVersion_rowdata
        : Framework.RowDataBase
    {
        /// <summary>
        /// This row joins an attribute set to an assessment type version; orderIndex takes part in
        /// equality.
        /// </summary>
        public System.Guid id { get; set; }
        public System.Guid attributeSetFk { get; set; }
        public System.Guid assessmentTypeVersionFk { get; set; }
        public int orderIndex { get; set; }
        public int modSyncState { get; set; }
        public NodaTime.Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeSetAssessmentTypeVersion_rowdata"/>.
        /// </summary>
        public AttributeSetAssessmentTypeVersion_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        /// <summary>
        /// Initialises a new instance of <see cref="AttributeSetAssessmentTypeVersion_rowdata"/>.
        /// </summary>
        public AttributeSetAssessmentTypeVersion_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            // isDeleted is reset to false on every construction, including inside the deep clone,
            // before the source value is copied over it.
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
            var sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" attributeSetFk:").Append(this.attributeSetFk.ToString());
            sb.Append(" assessmentTypeVersionFk:").Append(this.assessmentTypeVersionFk.ToString());
            sb.Append(" orderIndex:").Append(this.orderIndex.ToString());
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
        public AttributeSetAssessmentTypeVersion_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                // Every field is a value type, so a shallow and a deep copy hold the same data.
                return (AttributeSetAssessmentTypeVersion_rowdata)this.MemberwiseClone();
            }
            else
            {
                // The deep path still takes a new Guid from the constructor before copying id over
                // it.
                var c = new AttributeSetAssessmentTypeVersion_rowdata();
                // value type
                c.id = this.id;
                // value type
                c.attributeSetFk = this.attributeSetFk;
                // value type
                c.assessmentTypeVersionFk = this.assessmentTypeVersionFk;
                // value type
                c.orderIndex = this.orderIndex;
                // value type
                c.modSyncState = this.modSyncState;
                // value type
                c.serverChangeDate = this.serverChangeDate;
                // value type
                c.isDeleted = this.isDeleted;

                return c;
            }
        }

        /// <summary>
        /// Compare the data of the current instance with <paramref name="obj"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AttributeSetAssessmentTypeVersion_rowdata;
            if (other != null)
            {
                // Sync state and server change time are deliberately outside this comparison, so
                // sync bookkeeping does not make two links unequal.
                if (!this.id.Equals(other.id))
                    return false;
                if (!this.attributeSetFk.Equals(other.attributeSetFk))
                    return false;
                if (!this.assessmentTypeVersionFk.Equals(other.assessmentTypeVersionFk))
                    return false;
                if (!this.orderIndex.Equals(other.orderIndex))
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
            // XOR of the two foreign keys is symmetric: swapping attributeSetFk and
            // assessmentTypeVersionFk gives the same hash, though Equals still tells them apart.
            var hash = 0;
            hash ^= this.id.GetHashCode();
            hash ^= this.attributeSetFk.GetHashCode();
            hash ^= this.assessmentTypeVersionFk.GetHashCode();
            hash ^= this.orderIndex.GetHashCode();
            hash ^= this.isDeleted.GetHashCode();
            return hash;
        }
    }
}
