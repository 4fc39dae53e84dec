/*
 * Holds one login attempt record: the login text, when the attempt occurred, a numeric reason
 * code, client and provider strings, and an optional staff user link. Instances start with a new
 * Guid, modSyncState 2 and Instant.MinValue by default. Equals compares every field except
 * modSyncState and serverChangeDate, comparing the three strings by value and tolerating null in
 * them. GetHashCode XORs the same fields and skips nulls, so equal records hash alike.
 */
using System;
using NodaTime;

using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class LoginAttemptLog_rowdata : RowDataBase
    {
        // public properties
        public Guid id { get; set; }
        public Guid? staffUserFk { get; set; }
        public string login { get; set; }
        public DateTime dateOccurred { get; set; }
        public int reason { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public string clientId { get; set; }
        public string provider { get; set; }
        
        // public default constructor
        //
        public LoginAttemptLog_rowdata ()
            : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        { }

        public LoginAttemptLog_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
            // A null staffUserFk appends nothing, so only its label appears in the text.
            sb.Append(" staffUserFk:").Append(staffUserFk);
            // login, like clientId and provider below, is guarded, so a null login prints empty.
            sb.Append(" login:").Append(login?.ToString());
            // DateTime.ToString uses the current culture, so the printed dateOccurred can differ
            // from one machine to another.
            sb.Append(" dateOccurred:").Append(dateOccurred.ToString());
            sb.Append(" reason:").Append(reason.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            sb.Append(" clientId:").Append(clientId?.ToString());
            sb.Append(" provider:").Append(provider?.ToString());

            return sb.ToString();
        } // ToString

        // public Clone() method
        //
        public LoginAttemptLog_rowdata Clone(bool shallow)
        {
            // A shallow copy also carries any fields held in RowDataBase, while the deep path
            // copies only the nine listed properties.
            if (shallow) return (LoginAttemptLog_rowdata)this.MemberwiseClone();
            // The Guid that the default constructor draws here is replaced by the source id on the
            // next line.
            LoginAttemptLog_rowdata clone=new LoginAttemptLog_rowdata();
            clone.id=this.id;
            clone.staffUserFk=this.staffUserFk;
            clone.login=this.login;
            clone.dateOccurred=this.dateOccurred;
            clone.reason=this.reason;
            clone.modSyncState=this.modSyncState;
            clone.serverChangeDate=this.serverChangeDate;
            clone.clientId=this.clientId;
            clone.provider=this.provider;
            return clone;
        } // Clone method

        //
        // Equals and GetHashCode overrides
        //

        public override bool Equals(Object obj)
        {
            if (!(obj is LoginAttemptLog_rowdata objToCompare))
                return base.Equals (obj);

            // The static string.Equals treats two null logins, clientIds or providers as equal,
            // and null against any text as unequal.
            bool retval=id.Equals(objToCompare.id) &&
                string.Equals(login, objToCompare.login) &&
                dateOccurred.Equals(objToCompare.dateOccurred) &&
                reason.Equals(objToCompare.reason) &&
                string.Equals(clientId, objToCompare.clientId) &&
                string.Equals(provider, objToCompare.provider);
            // staffUserFk is checked after retval has been computed, and a null on only one side
            // returns false.
            if (staffUserFk.HasValue != objToCompare.staffUserFk.HasValue 
                || (staffUserFk.HasValue && objToCompare.staffUserFk.HasValue
            && !staffUserFk.Equals(objToCompare.staffUserFk)))
                return false;
            return retval;
        } // Equals method

        public override int GetHashCode()
        {
            Int32 hashCode=0;
            hashCode ^= id.GetHashCode();
            if (staffUserFk.HasValue) hashCode ^= staffUserFk.GetHashCode();
            // Each string is folded in only when it is non-null, so GetHashCode cannot throw on a
            // record whose strings are unset.
            if (login!=null) hashCode ^= login.GetHashCode();
            hashCode ^= dateOccurred.GetHashCode();
            hashCode ^= reason.GetHashCode();
            if (clientId!=null) hashCode ^= clientId.GetHashCode();
            if (provider!=null) hashCode ^= provider.GetHashCode();
            
            return hashCode;
        } // GetHashCode method
    } // LoginAttemptLog_rowdata
} // namespace Silhouette.DataAccess.Domain.RowClasses
