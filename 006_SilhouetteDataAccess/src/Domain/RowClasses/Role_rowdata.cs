using System;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Row for a role. It holds a name, a description, a type and one rights value per area.
    /// patientRights is an int, while the other rights fields are shorts.
    /// </summary>
    public class Role_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public short productRights { get; set; }
        public int patientRights { get; set; }
        public short userRights { get; set; }
        public short organizationRights { get; set; }
        public short unitRights { get; set; }
        public Instant serverChangeDate { get; set; }
        public int modSyncState { get; set; }
        public bool isDeleted { get; set; }
        public bool forcePasswordReset { get; set; }
        public short woundRights { get; set; }
        public short assessmentRights { get; set; }
        public short orderRights { get; set; }
        public short type { get; set; }
        public short imagingRights { get; set; }

        /// <summary>
        /// A new row gets a fresh id, sync state 2 and Instant.MinValue as its server change time.
        /// isDeleted starts false, and every rights field starts at zero.
        /// </summary>
        public Role_rowdata()
            : this(Guid.NewGuid(), 2, Instant.MinValue)
        { }

        public Role_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;

            this.isDeleted = false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" name:").Append(this.name);
            sb.Append(" description:").Append(this.description);
            sb.Append(" productRights:").Append(this.productRights.ToString());
            sb.Append(" patientRights:").Append(this.patientRights.ToString());
            sb.Append(" userRights:").Append(this.userRights.ToString());
            sb.Append(" organizationRights:").Append(this.organizationRights.ToString());
            sb.Append(" unitRights:").Append(this.unitRights.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" forcePasswordReset:").Append(this.forcePasswordReset.ToString());
            sb.Append(" woundRights:").Append(this.woundRights.ToString());
            sb.Append(" assessmentRights:").Append(this.assessmentRights.ToString());
            sb.Append(" orderRights:").Append(this.orderRights.ToString());
            sb.Append(" type:").Append(this.type.ToString());
            sb.Append(" imagingRights:").Append(this.imagingRights.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// A non-shallow clone starts from the default constructor and then overwrites the id and
        /// every listed field. When a field is added to this class, it must also be added here, to
        /// Equals and to GetHashCode.
        /// </summary>
        public Role_rowdata Clone(bool shallow)
        {
            if (shallow) return (Role_rowdata)this.MemberwiseClone();

            var c = new Role_rowdata();
            c.id = this.id;
            c.name = this.name;
            c.description = this.description;
            c.productRights = this.productRights;
            c.patientRights = this.patientRights;
            c.userRights = this.userRights;
            c.organizationRights = this.organizationRights;
            c.unitRights = this.unitRights;
            c.serverChangeDate = this.serverChangeDate;
            c.modSyncState = this.modSyncState;
            c.isDeleted = this.isDeleted;
            c.forcePasswordReset = this.forcePasswordReset;
            c.woundRights = this.woundRights;
            c.assessmentRights = this.assessmentRights;
            c.orderRights = this.orderRights;
            c.type = this.type;
            c.imagingRights = this.imagingRights;
            return c;
        }

        /// <summary>
        /// Every content field is compared: the strings ordinally, and the rights fields, the
        /// password flag and the type by value. Sync state and server change time are ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var that = obj as Role_rowdata;
            if (that == null) return base.Equals(obj);

            if (!this.id.Equals(that.id)) return false;
            if (!String.Equals(this.name, that.name, StringComparison.Ordinal)) return false;
            if (!String.Equals(this.description, that.description, StringComparison.Ordinal)) return false;
            if (!this.productRights.Equals(that.productRights)) return false;
            if (!this.patientRights.Equals(that.patientRights)) return false;
            if (!this.userRights.Equals(that.userRights)) return false;
            if (!this.organizationRights.Equals(that.organizationRights)) return false;
            if (!this.unitRights.Equals(that.unitRights)) return false;
            if (!this.isDeleted.Equals(that.isDeleted)) return false;
            if (!this.forcePasswordReset.Equals(that.forcePasswordReset)) return false;
            if (!this.woundRights.Equals(that.woundRights)) return false;
            if (!this.assessmentRights.Equals(that.assessmentRights)) return false;
            if (!this.orderRights.Equals(that.orderRights)) return false;
            if (!this.type.Equals(that.type)) return false;
            if (!this.imagingRights.Equals(that.imagingRights)) return false;
            return true;
        }

        /// <summary>
        /// XORs the same fields that Equals checks and skips null strings. Values that are equal
        /// produce equal hash contributions, so hashing stays consistent with equality.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= id.GetHashCode();
            if (name != null) hashCode ^= name.GetHashCode();
            if (description != null) hashCode ^= description.GetHashCode();
            hashCode ^= productRights.GetHashCode();
            hashCode ^= patientRights.GetHashCode();
            hashCode ^= userRights.GetHashCode();
            hashCode ^= organizationRights.GetHashCode();
            hashCode ^= unitRights.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            hashCode ^= forcePasswordReset.GetHashCode();
            hashCode ^= woundRights.GetHashCode();
            hashCode ^= assessmentRights.GetHashCode();
            hashCode ^= orderRights.GetHashCode();
            hashCode ^= type.GetHashCode();
            hashCode ^= imagingRights.GetHashCode();
            return hashCode;
        }
    }
}
