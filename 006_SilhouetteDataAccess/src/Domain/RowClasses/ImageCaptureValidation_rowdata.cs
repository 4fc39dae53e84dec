/*
 * Holds a validation row tied to an attribute type through attributeTypeFk, with optional min and
 * max values for image, ruler and outline, any of which may be null. Construction, cloning and
 * display follow the same pattern as the sibling row classes, with a new Guid, modSyncState 2 and
 * Instant.MinValue as defaults. In Equals, a pair of bounds matches only when both are null or
 * both hold the same number, and modSyncState and serverChangeDate are ignored. GetHashCode draws
 * on exactly the fields that Equals checks, so hashed collections stay consistent.
 */
using System;
using NodaTime;

using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class ImageCaptureValidation_rowdata : RowDataBase
    {
        // public properties
        public Guid id { get; set; }
        public Guid attributeTypeFk { get; set; }
        /// <summary>
        /// Each bound may be null independently of its partner, and this class does not check one
        /// against the other.
        /// </summary>
        public int? imageMin { get; set; }
        public int? imageMax { get; set; }
        public int? rulerMin { get; set; }
        public int? rulerMax { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public int? outlineMin { get; set; }
        public int? outlineMax { get; set; }
        
        // public default constructor
        //
        public ImageCaptureValidation_rowdata ()
            : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        public ImageCaptureValidation_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
            sb.Append(" attributeTypeFk:").Append(attributeTypeFk.ToString());
            // Appending a null int? adds nothing, so an unset bound shows only its label. For
            // example, with imageMin null and imageMax 5 the text reads " imageMin: imageMax:5".
            sb.Append(" imageMin:").Append(imageMin);
            sb.Append(" imageMax:").Append(imageMax);
            sb.Append(" rulerMin:").Append(rulerMin);
            sb.Append(" rulerMax:").Append(rulerMax);
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            // outlineMin and outlineMax print after the sync fields, in the same order as the
            // properties are declared.
            sb.Append(" outlineMin:").Append(outlineMin);
            sb.Append(" outlineMax:").Append(outlineMax);

            return sb.ToString();
        } // ToString

        // public Clone() method
        //
        public ImageCaptureValidation_rowdata Clone(bool shallow)
        {
            // A shallow copy also carries any fields held in RowDataBase, while the deep path
            // copies only the properties listed below.
            if (shallow) return (ImageCaptureValidation_rowdata)this.MemberwiseClone();
            // The Guid that the default constructor draws here is replaced by the source id on the
            // next line.
            ImageCaptureValidation_rowdata clone=new ImageCaptureValidation_rowdata();
            clone.id=this.id;
            clone.attributeTypeFk=this.attributeTypeFk;
            clone.imageMin=this.imageMin;
            clone.imageMax=this.imageMax;
            clone.rulerMin=this.rulerMin;
            clone.rulerMax=this.rulerMax;
            clone.modSyncState=this.modSyncState;
            clone.serverChangeDate=this.serverChangeDate;
            clone.outlineMin=this.outlineMin;
            clone.outlineMax=this.outlineMax;
            return clone;
        } // Clone method

        //
        // Equals and GetHashCode overrides
        //

        public override bool Equals(Object obj)
        {
            if (!(obj is ImageCaptureValidation_rowdata objToCompare))
                return base.Equals (obj);

            // retval is computed first but returned only after every nullable pair has passed,
            // because a mismatch in any pair returns false at once.
            bool retval=id.Equals(objToCompare.id) &&
                attributeTypeFk.Equals(objToCompare.attributeTypeFk);
            // A pair mismatches when one side is null and the other is not, or when both hold
            // different values. For example, imageMin null against 0 returns false, while null
            // against null passes.
            if (imageMin.HasValue != objToCompare.imageMin.HasValue 
                || (imageMin.HasValue && objToCompare.imageMin.HasValue
            && !imageMin.Equals(objToCompare.imageMin)))
                return false;
            if (imageMax.HasValue != objToCompare.imageMax.HasValue 
                || (imageMax.HasValue && objToCompare.imageMax.HasValue
            && !imageMax.Equals(objToCompare.imageMax)))
                return false;
            if (rulerMin.HasValue != objToCompare.rulerMin.HasValue 
                || (rulerMin.HasValue && objToCompare.rulerMin.HasValue
            && !rulerMin.Equals(objToCompare.rulerMin)))
                return false;
            if (rulerMax.HasValue != objToCompare.rulerMax.HasValue 
                || (rulerMax.HasValue && objToCompare.rulerMax.HasValue
            && !rulerMax.Equals(objToCompare.rulerMax)))
                return false;
            if (outlineMin.HasValue != objToCompare.outlineMin.HasValue 
                || (outlineMin.HasValue && objToCompare.outlineMin.HasValue
            && !outlineMin.Equals(objToCompare.outlineMin)))
                return false;
            if (outlineMax.HasValue != objToCompare.outlineMax.HasValue 
                || (outlineMax.HasValue && objToCompare.outlineMax.HasValue
            && !outlineMax.Equals(objToCompare.outlineMax)))
                return false;
            return retval;
        } // Equals method

        public override int GetHashCode()
        {
            // A null bound is skipped. A row with every bound null therefore hashes from id and
            // attributeTypeFk alone, just as Equals then compares only those two and the nulls.
            Int32 hashCode=0;
            hashCode ^= id.GetHashCode();
            hashCode ^= attributeTypeFk.GetHashCode();
            if (imageMin.HasValue) hashCode ^= imageMin.GetHashCode();
            if (imageMax.HasValue) hashCode ^= imageMax.GetHashCode();
            if (rulerMin.HasValue) hashCode ^= rulerMin.GetHashCode();
            if (rulerMax.HasValue) hashCode ^= rulerMax.GetHashCode();
            if (outlineMin.HasValue) hashCode ^= outlineMin.GetHashCode();
            if (outlineMax.HasValue) hashCode ^= outlineMax.GetHashCode();
            
            return hashCode;
        } // GetHashCode method
    } // ImageCaptureValidation_rowdata
} // namespace Silhouette.DataAccess.Domain.RowClasses
