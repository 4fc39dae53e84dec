/*
 * Holds one software version row: an id, version and cabName strings, an install date, a device
 * type, a fileHash string and the sync fields modSyncState and serverChangeDate. The default
 * constructor gives a new Guid id, sync state 2 and Instant.MinValue. Equals compares the six
 * non-sync fields, with strings compared ordinally and two nulls counted as equal. GetHashCode
 * XORs exactly those six, so rows that differ only in sync state or server change date are equal
 * and hash alike.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
using System.Linq;
using System.Text;

#pragma warning disable CS1591

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class SoftwareVersion_rowdata : RowDataBase
    {
        public System.Guid id { get; set; }

        public string version { get; set; }

        public string cabName { get; set; }

        public System.DateTime dateInstalled { get; set; }

        public int modSyncState { get; set; }

        public NodaTime.Instant serverChangeDate { get; set; }

        public int deviceType { get; set; }

        public string fileHash { get; set; }



        /// <summary>
        /// The string members start out null and dateInstalled starts at default(DateTime) until a
        /// caller sets them.
        /// </summary>
        public SoftwareVersion_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {}

        public SoftwareVersion_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            
        }



        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            // String members use ?. so that a null appends only the label.
            sb.Append(" version:").Append(version?.ToString());
            sb.Append(" cabName:").Append(cabName?.ToString());
            sb.Append(" dateInstalled:").Append(dateInstalled.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            sb.Append(" deviceType:").Append(deviceType.ToString());
            sb.Append(" fileHash:").Append(fileHash?.ToString());
            return sb.ToString();
        }

        public SoftwareVersion_rowdata Clone(bool shallow)
        {
            // Shallow uses MemberwiseClone. The deep path copies all eight properties onto a new
            // row and replaces its fresh id, so the copy Equals the source either way.
            if(shallow)
                return (SoftwareVersion_rowdata)this.MemberwiseClone();
            SoftwareVersion_rowdata rd = new SoftwareVersion_rowdata();
            
            rd.id = this.id;
            rd.version = this.version;
            rd.cabName = this.cabName;
            rd.dateInstalled = this.dateInstalled;
            rd.modSyncState = this.modSyncState;
            rd.serverChangeDate = this.serverChangeDate;
            rd.deviceType = this.deviceType;
            rd.fileHash = this.fileHash;
            return rd;
        }

        public override bool Equals(object obj)
        {
            SoftwareVersion_rowdata theOther = obj as SoftwareVersion_rowdata;
            // A null or differently typed argument goes to the base class's Equals in the else
            // branch.
            if(theOther != null)
            {
                if(this.id != theOther.id)
                    return false;
                // The static String.Equals is ordinal and handles null: two nulls match, but a
                // null and an empty string do not.
                if(!String.Equals(this.version, theOther.version))
                    return false;
                if(!String.Equals(this.cabName, theOther.cabName))
                    return false;
                if(this.dateInstalled != theOther.dateInstalled)
                    return false;
                if(this.deviceType != theOther.deviceType)
                    return false;
                if(!String.Equals(this.fileHash, theOther.fileHash))
                    return false;
                return true;
            } 
            else 
                return base.Equals(obj);
        } 

        public override int GetHashCode()
        {
            int hc = 0;
            hc ^= this.id.GetHashCode();
            // A null string is skipped and adds nothing to the XOR, which is consistent with
            // Equals treating two nulls as equal.
            if(this.version != null)
                hc ^= this.version.GetHashCode();
            if(this.cabName != null)
                hc ^= this.cabName.GetHashCode();
            hc ^= this.dateInstalled.GetHashCode();
            hc ^= this.deviceType.GetHashCode();
            if(this.fileHash != null)
                hc ^= this.fileHash.GetHashCode();
            return hc;
        }


    }

}


#pragma warning restore CS1591
