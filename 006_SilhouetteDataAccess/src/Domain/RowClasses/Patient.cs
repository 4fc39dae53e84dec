/*
 * Holds one patient row as mutable properties (names, birth date, postal address, three phone
 * numbers, unit key, domainId, accessCode and sync fields) so the data-access layer can log, copy
 * and compare it. A row built without arguments gets a fresh Guid id, modSyncState 2 and
 * Instant.MinValue as serverChangeDate; the three-argument constructor lets the caller supply
 * those instead. Equals and GetHashCode cover the same 20 of the 22 properties, leaving out
 * modSyncState and serverChangeDate, so two rows differing only in those compare equal and hash
 * alike. Clone returns either a memberwise copy or one rebuilt property by property, and ToString
 * prints all 22 properties as name:value pairs.
 */
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class
    Patient_rowdata : RowDataBase
    {
        /// <summary>
        /// The parameterless constructor fills this with Guid.NewGuid(), so a row built without
        /// arguments already has a key; Equals checks it first and GetHashCode starts from it.
        /// </summary>
        public Guid id { get; set; }
        public string firstName { get; set; }
        public string middleName { get; set; }
        public string lastName { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// Nullable, unlike the other DateTime properties: an unset birth date prints nothing after
        /// its label, adds nothing to the hash and only equals another unset birth date.
        /// </summary>
        public DateTime? dateOfBirth { get; set; }
        public string addressStreet { get; set; }
        public string addressSuburb { get; set; }
        public string addressCity { get; set; }
        public string addressState { get; set; }
        public string addressPostcode { get; set; }
        public string addressCountry { get; set; }
        public string workPhone { get; set; }
        public string homePhone { get; set; }
        public string mobilePhone { get; set; }
        /// <summary>
        /// Printed and cloned but ignored by Equals and GetHashCode, as is serverChangeDate, so
        /// changing either does not change equality or the hash.
        /// </summary>
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public Guid unitFk { get; set; }
        public string domainId { get; set; }
        /// <summary>
        /// Neither constructor sets this or assignedToUnitDate, so a new row holds the DateTime
        /// default (DateTime.MinValue) until assigned; unlike serverChangeDate, both take part in
        /// Equals and GetHashCode.
        /// </summary>
        public DateTime lastCentralChangeDate { get; set; }
        public string accessCode { get; set; }
        public DateTime assignedToUnitDate { get; set; }

        /// <summary>
        /// Chains to the three-argument constructor with a newly generated Guid, modSyncState 2 and
        /// Instant.MinValue.
        /// </summary>
        public Patient_rowdata()
            :this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        {
        }

        /// <summary>
        /// Only id, modSyncState and serverChangeDate come from the caller; strings stay null,
        /// unitFk stays Guid.Empty and the DateTime properties stay at their default until set.
        /// </summary>
        public Patient_rowdata(
            Guid id,
            int modSyncState,
            NodaTime.Instant serverChangeDate
            )
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            isDeleted = false;
        }

        /// <summary>
        /// Every pair begins with a space, so the text starts with one; a null string adds nothing
        /// after its colon (a null firstName gives " firstName:"), and DateTime values use the
        /// current culture's default format.
        /// </summary>
        public override string ToString(){
            var str = new System.Text.StringBuilder();
            str.Append(" id:" + this.id.ToString());
            str.Append(" firstName:" + (this.firstName?.ToString()));
            str.Append(" middleName:" + (this.middleName?.ToString()));
            str.Append(" lastName:" + (this.lastName?.ToString()));
            str.Append(" isDeleted:" + this.isDeleted.ToString());
            str.Append(" dateOfBirth:" + (this.dateOfBirth == null ? null : this.dateOfBirth.Value.ToString()));
            str.Append(" addressStreet:" + (this.addressStreet?.ToString()));
            str.Append(" addressSuburb:" + (this.addressSuburb?.ToString()));
            str.Append(" addressCity:" + (this.addressCity?.ToString()));
            str.Append(" addressState:" + (this.addressState?.ToString()));
            str.Append(" addressPostcode:" + (this.addressPostcode?.ToString()));
            str.Append(" addressCountry:" + (this.addressCountry?.ToString()));
            str.Append(" workPhone:" + (this.workPhone?.ToString()));
            str.Append(" homePhone:" + (this.homePhone?.ToString()));
            str.Append(" mobilePhone:" + (this.mobilePhone?.ToString()));
            str.Append(" modSyncState:" + this.modSyncState.ToString());
            str.Append(" serverChangeDate:" + this.serverChangeDate.ToString());
            str.Append(" unitFk:" + this.unitFk.ToString());
            str.Append(" domainId:" + (this.domainId?.ToString()));
            str.Append(" lastCentralChangeDate:" + this.lastCentralChangeDate.ToString());
            str.Append(" accessCode:" + (this.accessCode?.ToString()));
            str.Append(" assignedToUnitDate:" + this.assignedToUnitDate.ToString());
            return str.ToString();
        }

        /// <summary>
        /// With shallow true, MemberwiseClone copies every field of the object, including any
        /// declared in RowDataBase. Otherwise a new row is built through the parameterless
        /// constructor, whose generated Guid is then overwritten by id, and each property declared
        /// here is assigned. All these properties are value types or immutable strings, so both
        /// paths give the same property values.
        /// </summary>
        public Patient_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (Patient_rowdata)MemberwiseClone();
            }

            var res = new Patient_rowdata();
            res.id = id;
            res.firstName = firstName;
            res.middleName = middleName;
            res.lastName = lastName;
            res.isDeleted = isDeleted;
            res.dateOfBirth = dateOfBirth;
            res.addressStreet = addressStreet;
            res.addressSuburb = addressSuburb;
            res.addressCity = addressCity;
            res.addressState = addressState;
            res.addressPostcode = addressPostcode;
            res.addressCountry = addressCountry;
            res.workPhone = workPhone;
            res.homePhone = homePhone;
            res.mobilePhone = mobilePhone;
            res.modSyncState = modSyncState;
            res.serverChangeDate = serverChangeDate;
            res.unitFk = unitFk;
            res.domainId = domainId;
            res.lastCentralChangeDate = lastCentralChangeDate;
            res.accessCode = accessCode;
            res.assignedToUnitDate = assignedToUnitDate;
            return res;
        }

        /// <summary>
        /// A Patient_rowdata (or subclass) is compared property by property, returning false at the
        /// first difference; any other argument, null included, goes to the base class's Equals.
        /// Strings compare ordinally and case-sensitively, two nulls are equal, and null versus ""
        /// is a difference.
        /// </summary>
        public override bool Equals(object obj)
        {
            var val = obj as Patient_rowdata;
            if (val != null)
            {
                if (!this.id.Equals(val.id))
                {
                    return false;
                }
                if (!String.Equals(this.firstName, val.firstName, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.middleName, val.middleName, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.lastName, val.lastName, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!this.isDeleted.Equals(val.isDeleted))
                {
                    return false;
                }
                // A set and an unset birth date differ; two unset ones fall through to the next
                // property.
                if (this.dateOfBirth.HasValue != val.dateOfBirth.HasValue)
                {
                    return false;
                }
                if (this.dateOfBirth.HasValue && val.dateOfBirth.HasValue)
                {
                    if (!this.dateOfBirth.Equals(val.dateOfBirth))
                    {
                        return false;
                    }
                }
                if (!String.Equals(this.addressStreet, val.addressStreet, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.addressSuburb, val.addressSuburb, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.addressCity, val.addressCity, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.addressState, val.addressState, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.addressPostcode, val.addressPostcode, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.addressCountry, val.addressCountry, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.workPhone, val.workPhone, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.homePhone, val.homePhone, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!String.Equals(this.mobilePhone, val.mobilePhone, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!this.unitFk.Equals(val.unitFk))
                {
                    return false;
                }
                if (!String.Equals(this.domainId, val.domainId, StringComparison.Ordinal))
                {
                    return false;
                }
                // DateTime.Equals compares ticks only, so two values with the same ticks but a
                // different Kind count as equal here.
                if (!this.lastCentralChangeDate.Equals(val.lastCentralChangeDate))
                {
                    return false;
                }
                if (!String.Equals(this.accessCode, val.accessCode, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!this.assignedToUnitDate.Equals(val.assignedToUnitDate))
                {
                    return false;
                }
                return true;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// XORs the hash of each property Equals compares, so equal rows hash alike. Null strings
        /// and an unset dateOfBirth are skipped, leaving the running value unchanged. XOR ignores
        /// order and equal hashes cancel, so a firstName and lastName holding the same string add
        /// nothing together. Every hashed property has a public setter, so changing one after the
        /// row is placed in a hash-based set or dictionary leaves it stored under its old hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode = hashCode ^ id.GetHashCode();
            if (firstName != null)
            {
                hashCode = hashCode ^ firstName.GetHashCode();
            }
            if (middleName != null)
            {
                hashCode = hashCode ^ middleName.GetHashCode();
            }
            if (lastName != null)
            {
                hashCode = hashCode ^ lastName.GetHashCode();
            }
            // Boolean.GetHashCode gives 1 for true and 0 for false, so a deleted row only flips
            // the lowest bit.
            hashCode = hashCode ^ isDeleted.GetHashCode();
            if (dateOfBirth.HasValue)
            {
                hashCode = hashCode ^ dateOfBirth.GetHashCode();
            }
            if (addressStreet != null)
            {
                hashCode = hashCode ^ addressStreet.GetHashCode();
            }
            if (addressSuburb != null)
            {
                hashCode = hashCode ^ addressSuburb.GetHashCode();
            }
            if (addressCity != null)
            {
                hashCode = hashCode ^ addressCity.GetHashCode();
            }
            if (addressState != null)
            {
                hashCode = hashCode ^ addressState.GetHashCode();
            }
            if (addressPostcode != null)
            {
                hashCode = hashCode ^ addressPostcode.GetHashCode();
            }
            if (addressCountry != null)
            {
                hashCode = hashCode ^ addressCountry.GetHashCode();
            }
            if (workPhone != null)
            {
                hashCode = hashCode ^ workPhone.GetHashCode();
            }
            if (homePhone != null)
            {
                hashCode = hashCode ^ homePhone.GetHashCode();
            }
            if (mobilePhone != null)
            {
                hashCode = hashCode ^ mobilePhone.GetHashCode();
            }
            hashCode = hashCode ^ unitFk.GetHashCode();
            if (domainId != null)
            {
                hashCode = hashCode ^ domainId.GetHashCode();
            }
            hashCode = hashCode ^ lastCentralChangeDate.GetHashCode();
            if (accessCode != null)
            {
                hashCode = hashCode ^ accessCode.GetHashCode();
            }
            hashCode = hashCode ^ assignedToUnitDate.GetHashCode();
            return hashCode;
        }
    }
}
