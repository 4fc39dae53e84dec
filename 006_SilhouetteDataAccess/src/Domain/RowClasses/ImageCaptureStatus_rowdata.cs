/*
 * Holds one status row linked to an image capture through imageCaptureFk, with a short state code
 * and the modSyncState and serverChangeDate fields that the other row classes also carry. The
 * default constructor gives a new row a fresh Guid, modSyncState 2 and Instant.MinValue, and the
 * three-argument constructor lets a caller supply these values instead. Equality and hashing look
 * only at id, imageCaptureFk and state, so two copies that differ only in their sync fields
 * compare equal and hash alike.
 */
using System;
using NodaTime;

using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class ImageCaptureStatus_rowdata : RowDataBase
    {
        // public properties
        public Guid id { get; set; }
        public Guid imageCaptureFk { get; set; }
        public short state { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        
        // public default constructor
        //
        public ImageCaptureStatus_rowdata ()
            : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        public ImageCaptureStatus_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id=id;
            this.modSyncState=modSyncState; this.serverChangeDate=serverChangeDate; 
        } // constructor

        // public ToString() override
        //
        public override string ToString ()
        {
            System.Text.StringBuilder sb=new System.Text.StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            sb.Append(" imageCaptureFk:").Append(imageCaptureFk.ToString());
            sb.Append(" state:").Append(state.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());

            return sb.ToString();
        } // ToString

        // public Clone() method
        //
        public ImageCaptureStatus_rowdata Clone(bool shallow)
        {
            // The shallow path copies every field of the object, including any held in
            // RowDataBase. The path below copies only the five listed properties, so base-class
            // fields keep whatever a new instance's default constructor gives them.
            if (shallow) return (ImageCaptureStatus_rowdata)this.MemberwiseClone();
            // The default constructor draws a new Guid here, and the next line overwrites it, so
            // the clone keeps the source id.
            ImageCaptureStatus_rowdata clone=new ImageCaptureStatus_rowdata();
            clone.id=this.id;
            clone.imageCaptureFk=this.imageCaptureFk;
            clone.state=this.state;
            clone.modSyncState=this.modSyncState;
            clone.serverChangeDate=this.serverChangeDate;
            return clone;
        } // Clone method

        //
        // Equals and GetHashCode overrides
        //

        public override bool Equals(Object obj)
        {
            // A null argument, or an object of any other type, fails the pattern and is handed to
            // the base class Equals.
            if (!(obj is ImageCaptureStatus_rowdata objToCompare))
                return base.Equals (obj);

            bool retval=id.Equals(objToCompare.id) &&
                imageCaptureFk.Equals(objToCompare.imageCaptureFk) &&
                state.Equals(objToCompare.state);
            return retval;
        } // Equals method

        public override int GetHashCode()
        {
            // XOR folds in exactly the three fields that Equals compares, so equal rows always get
            // equal hashes, and the result does not depend on the order of the folds.
            Int32 hashCode=0;
            hashCode ^= id.GetHashCode();
            hashCode ^= imageCaptureFk.GetHashCode();
            hashCode ^= state.GetHashCode();
            
            return hashCode;
        } // GetHashCode method
    } // ImageCaptureStatus_rowdata
} // namespace Silhouette.DataAccess.Domain.RowClasses
