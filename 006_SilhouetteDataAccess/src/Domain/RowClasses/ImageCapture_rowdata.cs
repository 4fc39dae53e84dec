/*
 * Holds one image capture row: who captured it, for which patient, in which image format, with
 * optional links to a wound attribute, a device and a source capture, plus optional size and flag
 * values. filename is derived from id, so it always follows the current id. Equality compares the
 * identity, date, deletion, staff, patient, format and traceable fields and the optional values,
 * but not modSyncState or serverChangeDate. The optional values match only when both are null or
 * both are equal, and GetHashCode folds in the same fields with XOR, skipping null ones.
 */
using System;
using NodaTime;

using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class ImageCapture_rowdata : RowDataBase
    {
        /// <summary>
        /// Guid's default format gives 32 hex digits and four hyphens, so the name is 36 characters
        /// plus ".sdr", 40 in all. The name is not stored, cloned or compared by itself, but a
        /// clone yields the same name because it copies id.
        /// </summary>
        public string filename => $"{id}.sdr";

        // public properties
        public Guid id { get; set; }
        /// <summary>
        /// date is a DateTime, unlike serverChangeDate, which is a NodaTime Instant.
        /// DateTime.Equals in Equals compares ticks only, so two dates with the same ticks but
        /// different Kind still match.
        /// </summary>
        public DateTime date { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        /// <summary>
        /// isDeleted takes part in both equality and hashing, so two rows that differ only in
        /// deletion are not equal.
        /// </summary>
        public bool isDeleted { get; set; }
        public Guid capturedByStaffUserFk { get; set; }
        public Guid patientFk { get; set; }
        public Guid imageFormatFk { get; set; }
        public bool isTraceable { get; set; }
        public Guid? woundAttributeFk { get; set; }
        /// <summary>
        /// Unlike the non-nullable flag of the same name on the image format row, showInBucket here
        /// is a nullable bool, so a capture can leave it unset.
        /// </summary>
        public bool? showInBucket { get; set; }
        /// <summary>
        /// width and height are separate nullables, so a row may carry one without the other.
        /// </summary>
        public int? width { get; set; }
        public int? height { get; set; }
        public Guid? deviceFk { get; set; }
        public Guid? sourceImageCaptureFk { get; set; }
        
        // public default constructor
        //
        public ImageCapture_rowdata ()
            : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        public ImageCapture_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
            // DateTime.ToString uses the current culture, so the printed date can differ from one
            // machine to another.
            sb.Append(" date:").Append(date.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(isDeleted.ToString());
            sb.Append(" capturedByStaffUserFk:").Append(capturedByStaffUserFk.ToString());
            sb.Append(" patientFk:").Append(patientFk.ToString());
            sb.Append(" imageFormatFk:").Append(imageFormatFk.ToString());
            sb.Append(" isTraceable:").Append(isTraceable.ToString());
            // A null nullable appends nothing, so an unset link or size shows only its label.
            sb.Append(" woundAttributeFk:").Append(woundAttributeFk);
            sb.Append(" showInBucket:").Append(showInBucket);
            sb.Append(" width:").Append(width);
            sb.Append(" height:").Append(height);
            sb.Append(" deviceFk:").Append(deviceFk);
            sb.Append(" sourceImageCaptureFk:").Append(sourceImageCaptureFk);

            return sb.ToString();
        } // ToString

        // public Clone() method
        //
        public ImageCapture_rowdata Clone(bool shallow)
        {
            // A shallow copy also carries any fields held in RowDataBase, while the deep path
            // copies only the fifteen listed properties.
            if (shallow) return (ImageCapture_rowdata)this.MemberwiseClone();
            // The Guid that the default constructor draws here is overwritten by the source id on
            // the next line.
            ImageCapture_rowdata clone=new ImageCapture_rowdata();
            clone.id=this.id;
            clone.date=this.date;
            clone.modSyncState=this.modSyncState;
            clone.serverChangeDate=this.serverChangeDate;
            clone.isDeleted=this.isDeleted;
            clone.capturedByStaffUserFk=this.capturedByStaffUserFk;
            clone.patientFk=this.patientFk;
            clone.imageFormatFk=this.imageFormatFk;
            clone.isTraceable=this.isTraceable;
            clone.woundAttributeFk=this.woundAttributeFk;
            clone.showInBucket=this.showInBucket;
            clone.width=this.width;
            clone.height=this.height;
            clone.deviceFk=this.deviceFk;
            clone.sourceImageCaptureFk=this.sourceImageCaptureFk;
            return clone;
        } // Clone method

        //
        // Equals and GetHashCode overrides
        //

        public override bool Equals(Object obj)
        {
            if (!(obj is ImageCapture_rowdata objToCompare))
                return base.Equals (obj);

            // retval holds the non-nullable comparisons, and any of the six nullable checks below
            // may return false before retval is used.
            bool retval=id.Equals(objToCompare.id) &&
                date.Equals(objToCompare.date) &&
                isDeleted.Equals(objToCompare.isDeleted) &&
                capturedByStaffUserFk.Equals(objToCompare.capturedByStaffUserFk) &&
                patientFk.Equals(objToCompare.patientFk) &&
                imageFormatFk.Equals(objToCompare.imageFormatFk) &&
                isTraceable.Equals(objToCompare.isTraceable);
            // For example, if woundAttributeFk is null on one row and set on the other, Equals
            // returns false here even when every other field matches.
            if (woundAttributeFk.HasValue != objToCompare.woundAttributeFk.HasValue 
                || (woundAttributeFk.HasValue && objToCompare.woundAttributeFk.HasValue
            && !woundAttributeFk.Equals(objToCompare.woundAttributeFk)))
                return false;
            if (showInBucket.HasValue != objToCompare.showInBucket.HasValue 
                || (showInBucket.HasValue && objToCompare.showInBucket.HasValue
            && !showInBucket.Equals(objToCompare.showInBucket)))
                return false;
            if (width.HasValue != objToCompare.width.HasValue 
                || (width.HasValue && objToCompare.width.HasValue
            && !width.Equals(objToCompare.width)))
                return false;
            if (height.HasValue != objToCompare.height.HasValue 
                || (height.HasValue && objToCompare.height.HasValue
            && !height.Equals(objToCompare.height)))
                return false;
            if (deviceFk.HasValue != objToCompare.deviceFk.HasValue 
                || (deviceFk.HasValue && objToCompare.deviceFk.HasValue
            && !deviceFk.Equals(objToCompare.deviceFk)))
                return false;
            if (sourceImageCaptureFk.HasValue != objToCompare.sourceImageCaptureFk.HasValue 
                || (sourceImageCaptureFk.HasValue && objToCompare.sourceImageCaptureFk.HasValue
            && !sourceImageCaptureFk.Equals(objToCompare.sourceImageCaptureFk)))
                return false;
            return retval;
        } // Equals method

        public override int GetHashCode()
        {
            // Each of the seven non-nullable fields is always folded in, and each of the six
            // nullables only when it holds a value.
            Int32 hashCode=0;
            hashCode ^= id.GetHashCode();
            hashCode ^= date.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            hashCode ^= capturedByStaffUserFk.GetHashCode();
            hashCode ^= patientFk.GetHashCode();
            hashCode ^= imageFormatFk.GetHashCode();
            hashCode ^= isTraceable.GetHashCode();
            if (woundAttributeFk.HasValue) hashCode ^= woundAttributeFk.GetHashCode();
            if (showInBucket.HasValue) hashCode ^= showInBucket.GetHashCode();
            if (width.HasValue) hashCode ^= width.GetHashCode();
            if (height.HasValue) hashCode ^= height.GetHashCode();
            if (deviceFk.HasValue) hashCode ^= deviceFk.GetHashCode();
            if (sourceImageCaptureFk.HasValue) hashCode ^= sourceImageCaptureFk.GetHashCode();
            
            return hashCode;
        } // GetHashCode method
    } // ImageCapture_rowdata
} // namespace Silhouette.DataAccess.Domain.RowClasses
