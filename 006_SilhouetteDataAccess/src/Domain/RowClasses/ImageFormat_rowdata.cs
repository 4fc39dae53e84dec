/*
 * Holds one image format row: a numeric format code, flags for tracing, laser detection and bucket
 * display, a description and a deletion flag. Instances start with a new Guid, modSyncState 2 and
 * Instant.MinValue unless a caller passes its own values to the three-argument constructor. Equals
 * compares every field except modSyncState and serverChangeDate, including description by string
 * value. GetHashCode combines the same fields with XOR, so equal rows hash equally.
 */
using System;
using NodaTime;

using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class ImageFormat_rowdata : RowDataBase
    {
        // public properties
        public Guid id { get; set; }
        /// <summary>
        /// format is stored and compared as a plain int, and this class attaches no rule to its
        /// range.
        /// </summary>
        public int format { get; set; }
        public bool allowTracing { get; set; }
        public bool hasLaserDetection { get; set; }
        public bool showInBucket { get; set; }
        public string description { get; set; }
        public int modSyncState { get; set; }
        public bool isDeleted { get; set; }
        public Instant serverChangeDate { get; set; }
        
        // public default constructor
        //
        public ImageFormat_rowdata ()
            : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        /// <summary>
        /// description starts as null. ToString shows it as empty until a value is set.
        /// </summary>
        public ImageFormat_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id=id;
            // Besides the three given values, the constructor also sets isDeleted to false
            // explicitly.
            this.modSyncState=modSyncState; this.serverChangeDate=serverChangeDate; this.isDeleted=false;
        } // constructor

        // public ToString() override
        //
        public override string ToString ()
        {
            System.Text.StringBuilder sb=new System.Text.StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            sb.Append(" format:").Append(format.ToString());
            sb.Append(" allowTracing:").Append(allowTracing.ToString());
            sb.Append(" hasLaserDetection:").Append(hasLaserDetection.ToString());
            sb.Append(" showInBucket:").Append(showInBucket.ToString());
            // A null description is appended as empty text.
            sb.Append(" description:").Append(description);
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" isDeleted:").Append(isDeleted.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());

            return sb.ToString();
        } // ToString

        // public Clone() method
        //
        public ImageFormat_rowdata Clone(bool shallow)
        {
            // The shallow copy also carries any fields held in RowDataBase, and both copies then
            // refer to the same description string, as they also do on the deep path.
            if (shallow) return (ImageFormat_rowdata)this.MemberwiseClone();
            // The Guid that the default constructor draws here is replaced by the source id on the
            // next line.
            ImageFormat_rowdata clone=new ImageFormat_rowdata();
            clone.id=this.id;
            clone.format=this.format;
            clone.allowTracing=this.allowTracing;
            clone.hasLaserDetection=this.hasLaserDetection;
            clone.showInBucket=this.showInBucket;
            clone.description=this.description;
            clone.modSyncState=this.modSyncState;
            clone.isDeleted=this.isDeleted;
            clone.serverChangeDate=this.serverChangeDate;
            return clone;
        } // Clone method

        //
        // Equals and GetHashCode overrides
        //

        public override bool Equals(Object obj)
        {
            if (!(obj is ImageFormat_rowdata objToCompare))
                return base.Equals (obj);

            // The static String.Equals accepts null on either side: two null descriptions compare
            // equal, while null against empty text does not.
            bool retval=id.Equals(objToCompare.id) &&
                format.Equals(objToCompare.format) &&
                allowTracing.Equals(objToCompare.allowTracing) &&
                hasLaserDetection.Equals(objToCompare.hasLaserDetection) &&
                showInBucket.Equals(objToCompare.showInBucket) &&
                String.Equals(description, objToCompare.description) &&
                isDeleted.Equals(objToCompare.isDeleted);
            return retval;
        } // Equals method

        public override int GetHashCode()
        {
            Int32 hashCode=0;
            hashCode ^= id.GetHashCode();
            hashCode ^= format.GetHashCode();
            hashCode ^= allowTracing.GetHashCode();
            hashCode ^= hasLaserDetection.GetHashCode();
            hashCode ^= showInBucket.GetHashCode();
            // The null check keeps GetHashCode from throwing on a row whose description was never
            // set, and a null description adds nothing to the hash.
            if (description!=null) hashCode ^= description.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            
            return hashCode;
        } // GetHashCode method
    } // ImageFormat_rowdata
} // namespace Silhouette.DataAccess.Domain.RowClasses
