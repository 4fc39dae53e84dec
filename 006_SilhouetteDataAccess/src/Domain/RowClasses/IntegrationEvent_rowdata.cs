/*
 * Holds one integration event row: event data text, a type and status code, a creation time, a
 * link to a system event, and optional retry scheduling fields. Unlike the sibling row classes it
 * has no modSyncState, so its constructors take only an id and serverChangeDate, with a new Guid
 * and Instant.MinValue as defaults. Equality covers every field except serverChangeDate, and the
 * retry fields match only when both are null or both are equal. GetHashCode XORs the same set of
 * fields and skips null values.
 */
using System;
using NodaTime;

using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class IntegrationEvent_rowdata : RowDataBase
    {
        // public properties
        public Guid id { get; set; }
        public string eventData { get; set; }
        public int eventType { get; set; }
        public DateTime created { get; set; }
        public Guid systemEventFk { get; set; }
        public int status { get; set; }
        public bool isDeleted { get; set; }
        public Instant serverChangeDate { get; set; }
        /// <summary>
        /// retryFrequency, nextRetryDate and lastRetryDate are separate nullables, and each may be
        /// set or null on its own.
        /// </summary>
        public int? retryFrequency { get; set; }
        public DateTime? nextRetryDate { get; set; }
        public DateTime? lastRetryDate { get; set; }
        
        // public default constructor
        //
        public IntegrationEvent_rowdata ()
            : this(Guid.NewGuid(), NodaTime.Instant.MinValue)
        { }

        public IntegrationEvent_rowdata(Guid id, Instant serverChangeDate)
        {
            this.id=id;
            // Fields not set here keep their type defaults: created is DateTime.MinValue,
            // eventType and status are 0, and the retry fields are null.
            this.serverChangeDate=serverChangeDate; this.isDeleted=false;
        } // constructor

        // public ToString() override
        //
        public override string ToString ()
        {
            System.Text.StringBuilder sb=new System.Text.StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            // A null eventData, which is its value after construction, appends nothing.
            sb.Append(" eventData:").Append(eventData);
            sb.Append(" eventType:").Append(eventType.ToString());
            // DateTime.ToString uses the current culture, so the created text can differ from one
            // machine to another.
            sb.Append(" created:").Append(created.ToString());
            sb.Append(" systemEventFk:").Append(systemEventFk.ToString());
            sb.Append(" status:").Append(status.ToString());
            sb.Append(" isDeleted:").Append(isDeleted.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            // Retry fields that are null print only their labels, since appending a null nullable
            // adds nothing.
            sb.Append(" retryFrequency:").Append(retryFrequency);
            sb.Append(" nextRetryDate:").Append(nextRetryDate);
            sb.Append(" lastRetryDate:").Append(lastRetryDate);

            return sb.ToString();
        } // ToString

        // public Clone() method
        //
        public IntegrationEvent_rowdata Clone(bool shallow)
        {
            // A shallow copy also carries any fields held in RowDataBase, while the deep path
            // copies only the eleven listed properties.
            if (shallow) return (IntegrationEvent_rowdata)this.MemberwiseClone();
            // The Guid that the default constructor draws here is overwritten by the source id on
            // the next line.
            IntegrationEvent_rowdata clone=new IntegrationEvent_rowdata();
            clone.id=this.id;
            clone.eventData=this.eventData;
            clone.eventType=this.eventType;
            clone.created=this.created;
            clone.systemEventFk=this.systemEventFk;
            clone.status=this.status;
            clone.isDeleted=this.isDeleted;
            clone.serverChangeDate=this.serverChangeDate;
            clone.retryFrequency=this.retryFrequency;
            clone.nextRetryDate=this.nextRetryDate;
            clone.lastRetryDate=this.lastRetryDate;
            return clone;
        } // Clone method

        //
        // Equals and GetHashCode overrides
        //

        public override bool Equals(Object obj)
        {
            if (!(obj is IntegrationEvent_rowdata objToCompare))
                return base.Equals (obj);

            // eventData is compared with the static String.Equals, so two null payloads count as
            // equal and no separate null check is needed.
            bool retval=id.Equals(objToCompare.id) &&
                String.Equals(eventData, objToCompare.eventData) &&
                eventType.Equals(objToCompare.eventType) &&
                created.Equals(objToCompare.created) &&
                systemEventFk.Equals(objToCompare.systemEventFk) &&
                status.Equals(objToCompare.status) &&
                isDeleted.Equals(objToCompare.isDeleted);
            if (retryFrequency.HasValue != objToCompare.retryFrequency.HasValue 
                || (retryFrequency.HasValue && objToCompare.retryFrequency.HasValue
            && !retryFrequency.Equals(objToCompare.retryFrequency)))
                return false;
            // For example, if nextRetryDate holds the same DateTime on both rows the check passes,
            // but if it is set on one row and null on the other Equals returns false.
            if (nextRetryDate.HasValue != objToCompare.nextRetryDate.HasValue 
                || (nextRetryDate.HasValue && objToCompare.nextRetryDate.HasValue
            && !nextRetryDate.Equals(objToCompare.nextRetryDate)))
                return false;
            if (lastRetryDate.HasValue != objToCompare.lastRetryDate.HasValue 
                || (lastRetryDate.HasValue && objToCompare.lastRetryDate.HasValue
            && !lastRetryDate.Equals(objToCompare.lastRetryDate)))
                return false;
            return retval;
        } // Equals method

        public override int GetHashCode()
        {
            Int32 hashCode=0;
            hashCode ^= id.GetHashCode();
            // eventData is skipped when null, so the call cannot throw and a null payload adds
            // nothing to the XOR.
            if (eventData!=null) hashCode ^= eventData.GetHashCode();
            hashCode ^= eventType.GetHashCode();
            hashCode ^= created.GetHashCode();
            hashCode ^= systemEventFk.GetHashCode();
            hashCode ^= status.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            if (retryFrequency.HasValue) hashCode ^= retryFrequency.GetHashCode();
            if (nextRetryDate.HasValue) hashCode ^= nextRetryDate.GetHashCode();
            if (lastRetryDate.HasValue) hashCode ^= lastRetryDate.GetHashCode();
            
            return hashCode;
        } // GetHashCode method
    } // IntegrationEvent_rowdata
} // namespace Silhouette.DataAccess.Domain.RowClasses
