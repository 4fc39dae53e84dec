/*
 * Defines six row classes derived from RowDataBase. Each holds one record as public settable
 * properties, with a Guid id, a modSyncState integer and a NodaTime Instant serverChangeDate.
 * Every class follows one pattern: a parameterless constructor that makes a new id and passes it
 * to a three-argument constructor, a ToString that lists properties as name:value pairs, a Clone
 * with a shallow path and a copy-by-property path, and an Equals/GetHashCode pair. In every class,
 * Equals and GetHashCode read the same properties and leave out modSyncState and serverChangeDate,
 * so two rows that differ only in those two are equal and hash alike. A null on one side and a
 * value on the other never compare equal, whether the property is a nullable struct, a string or a
 * byte array.
 */
using System;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;
using System.Linq;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Links one staffUserFk to one roleFk. isDeleted is an ordinary flag, so a row marked deleted
    /// still exists and still takes part in Equals and GetHashCode like any other.
    /// </summary>
    public class	StaffUserRole_rowdata : RowDataBase
    {
        public Guid	id { get; set; }
        public Guid	staffUserFk { get; set; }
        public Guid	roleFk { get; set; }
        /// <summary>
        /// Stored as an int; the parameterless constructor casts ModSyncState.New into it.
        /// Comparison and hashing skip it.
        /// </summary>
        public int	modSyncState { get; set; }
        public Instant	serverChangeDate { get; set; }
        public bool	isDeleted { get; set; }

        /// <summary>
        /// A new row gets a fresh id, starts in ModSyncState.New and has the earliest possible
        /// Instant as its server change time. That marks a row whose server change time has not
        /// been set yet.
        /// </summary>
        public StaffUserRole_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue)
        {}

        /// <summary>
        /// Sets only id, sync state and server change time. staffUserFk and roleFk keep their
        /// default values until the caller assigns them.
        /// </summary>
        public StaffUserRole_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;

        }

        /// <summary>
        /// Writes each property as a space-led name:value pair, so the result starts with a space,
        /// as in " id:&lt;guid&gt; staffUserFk:&lt;guid&gt; ...".
        /// </summary>
        public override  string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(" id:").Append((this.id).ToString());
            sb.Append(" staffUserFk:").Append((this.staffUserFk).ToString());
            sb.Append(" roleFk:").Append((this.roleFk).ToString());
            sb.Append(" modSyncState:").Append((this.modSyncState).ToString());
            sb.Append(" serverChangeDate:").Append((this.serverChangeDate).ToString());
            sb.Append(" isDeleted:").Append((this.isDeleted).ToString());
            return sb.ToString();

        }

        /// <summary>
        /// With shallow true, MemberwiseClone copies every field in one step; otherwise a new row
        /// is built and each property is copied by hand. All properties here are value types, so
        /// both paths give the same values. The copy path first makes a new Guid in the
        /// constructor, and the copy of id then overwrites it.
        /// </summary>
        public	StaffUserRole_rowdata Clone(bool  shallow)
        {
            if (shallow)
                return (StaffUserRole_rowdata)this.MemberwiseClone();
            else
            {
                StaffUserRole_rowdata clone = new StaffUserRole_rowdata();

                clone.id = this.id;
                clone.staffUserFk = this.staffUserFk;
                clone.roleFk = this.roleFk;
                clone.modSyncState = this.modSyncState;
                clone.serverChangeDate = this.serverChangeDate;
                clone.isDeleted = this.isDeleted;
                return clone;
            }
        }

        /// <summary>
        /// Checks id first, then staffUserFk, roleFk and isDeleted, and returns false at the first
        /// difference. A null argument, or one that is not this type, goes to RowDataBase's Equals
        /// instead.
        /// </summary>
        public override bool Equals(object  obj)
        {
            StaffUserRole_rowdata  other = obj as StaffUserRole_rowdata;

            if (other != null)
            {
                // compare Key fields.
                if (!this.id.Equals(other.id))
                    return false;

                // compare non-Key fields
                if (!this.staffUserFk.Equals(other.staffUserFk))
                    return false;
                if (!this.roleFk.Equals(other.roleFk))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;

                return true;
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// XORs, starting from zero, the hashes of the four properties that Equals checks, so rows
        /// equal under Equals get equal hashes. XOR ignores order, so swapping the staffUserFk and
        /// roleFk values leaves the hash unchanged. The properties are settable, so changing one
        /// after the row is placed in a hashed collection changes its hash there.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= this.id.GetHashCode();
            hashCode ^= this.staffUserFk.GetHashCode();
            hashCode ^= this.roleFk.GetHashCode();
            hashCode ^= this.isDeleted.GetHashCode();

            return hashCode;

        }
    }

    /// <summary>
    /// Per-user settings row keyed by id and tied to a staffUserFk. Three of its references or
    /// times are nullable, and it is the only class here without an isDeleted property.
    /// </summary>
    public class	StaffUserSettings_rowdata : RowDataBase
    {
        public Guid	id { get; set; }
        public Guid	staffUserFk { get; set; }
        public Guid? lastNetworkFk { get; set; }
        /// <summary>
        /// DateTimeOffset equality compares points in time, so 10:00 at +00:00 and 12:00 at +02:00
        /// count as the same value in Equals.
        /// </summary>
        public DateTimeOffset? lastQueuedWelcomeEmailDate { get; set; }
        public bool	showMobile2DFirstUse { get; set; }
        public bool	showMobile3DFirstUse { get; set; }
        public Instant	serverChangeDate { get; set; }
        public Guid? defaultFiducialTypeFk { get; set; }
        /// <summary>
        /// Held as an int like in the other classes. Equals and GetHashCode ignore it, as they do
        /// serverChangeDate.
        /// </summary>
        public int	modSyncState { get; set; }

        public StaffUserSettings_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue)
        {}

        /// <summary>
        /// Unlike the sibling constructors there is no isDeleted to reset. The bool flags start
        /// false and the nullable properties start null.
        /// </summary>
        public StaffUserSettings_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;

        }

        public override  string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(" id:").Append((this.id).ToString());
            sb.Append(" staffUserFk:").Append((this.staffUserFk).ToString());
            // For an unset nullable Guid, ?.ToString() yields null, and Append of a null string
            // adds nothing, so the output reads " lastNetworkFk:" with nothing after it.
            sb.Append(" lastNetworkFk:").Append((this.lastNetworkFk)?.ToString());
            sb.Append(" lastQueuedWelcomeEmailDate:").Append((this.lastQueuedWelcomeEmailDate)?.ToString());
            sb.Append(" showMobile2DFirstUse:").Append((this.showMobile2DFirstUse).ToString());
            sb.Append(" showMobile3DFirstUse:").Append((this.showMobile3DFirstUse).ToString());
            sb.Append(" serverChangeDate:").Append((this.serverChangeDate).ToString());
            sb.Append(" defaultFiducialTypeFk:").Append((this.defaultFiducialTypeFk)?.ToString());
            sb.Append(" modSyncState:").Append((this.modSyncState).ToString());
            return sb.ToString();

        }

        /// <summary>
        /// Every property is a value type or a nullable value type, so the shallow and by-property
        /// paths produce rows with identical values.
        /// </summary>
        public	StaffUserSettings_rowdata Clone(bool  shallow)
        {
            if (shallow)
                return (StaffUserSettings_rowdata)this.MemberwiseClone();
            else
            {
                StaffUserSettings_rowdata clone = new StaffUserSettings_rowdata();

                clone.id = this.id;
                clone.staffUserFk = this.staffUserFk;
                clone.lastNetworkFk = this.lastNetworkFk;
                clone.lastQueuedWelcomeEmailDate = this.lastQueuedWelcomeEmailDate;
                clone.showMobile2DFirstUse = this.showMobile2DFirstUse;
                clone.showMobile3DFirstUse = this.showMobile3DFirstUse;
                clone.serverChangeDate = this.serverChangeDate;
                clone.defaultFiducialTypeFk = this.defaultFiducialTypeFk;
                clone.modSyncState = this.modSyncState;
                return clone;
            }
        }

        public override bool Equals(object  obj)
        {
            StaffUserSettings_rowdata  other = obj as StaffUserSettings_rowdata;

            // Properties are compared in declaration order after the key. Both bool flags use
            // plain value equality.
            if (other != null)
            {
                // compare Key fields.
                if (!this.id.Equals(other.id))
                    return false;

                // compare non-Key fields
                if (!this.staffUserFk.Equals(other.staffUserFk))
                    return false;
                // Unequal HasValue flags mean one side is null and the other is set, which gives
                // false. Both null passes. Both set falls through to comparing the values. For
                // example, null against any Guid returns false at the first test.
                if (this.lastNetworkFk.HasValue != other.lastNetworkFk.HasValue || this.lastNetworkFk.HasValue && other.lastNetworkFk.HasValue && !this.lastNetworkFk.Equals(other.lastNetworkFk))
                    return false;
                // Uses the same null rule as lastNetworkFk; when both sides are set, the values
                // are compared as DateTimeOffset points in time.
                if (this.lastQueuedWelcomeEmailDate.HasValue != other.lastQueuedWelcomeEmailDate.HasValue || this.lastQueuedWelcomeEmailDate.HasValue && other.lastQueuedWelcomeEmailDate.HasValue && !this.lastQueuedWelcomeEmailDate.Equals(other.lastQueuedWelcomeEmailDate))
                    return false;
                if (!this.showMobile2DFirstUse.Equals(other.showMobile2DFirstUse))
                    return false;
                if (!this.showMobile3DFirstUse.Equals(other.showMobile3DFirstUse))
                    return false;
                // Uses the same null pattern again, so a row with no default fiducial type never
                // equals one that has one.
                if (this.defaultFiducialTypeFk.HasValue != other.defaultFiducialTypeFk.HasValue || this.defaultFiducialTypeFk.HasValue && other.defaultFiducialTypeFk.HasValue && !this.defaultFiducialTypeFk.Equals(other.defaultFiducialTypeFk))
                    return false;

                return true;
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// A null nullable property is skipped and adds nothing to the XOR, which matches Equals
        /// treating two nulls as equal.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= this.id.GetHashCode();
            hashCode ^= this.staffUserFk.GetHashCode();
            // HasValue is tested before hashing so that absent values contribute nothing rather
            // than some placeholder hash.
            if (this.lastNetworkFk.HasValue)
                hashCode ^= this.lastNetworkFk.GetHashCode();
            if (this.lastQueuedWelcomeEmailDate.HasValue)
                hashCode ^= this.lastQueuedWelcomeEmailDate.GetHashCode();
            hashCode ^= this.showMobile2DFirstUse.GetHashCode();
            hashCode ^= this.showMobile3DFirstUse.GetHashCode();
            if (this.defaultFiducialTypeFk.HasValue)
                hashCode ^= this.defaultFiducialTypeFk.GetHashCode();

            return hashCode;

        }
    }

    /// <summary>
    /// Staff account row. Its server change time is a NodaTime Instant, while statusChangeDate and
    /// detailsChangeDate are DateTime values that Equals and GetHashCode do compare.
    /// </summary>
    public class	StaffUser_rowdata : RowDataBase
    {
        public Guid	id { get; set; }
        public string	login { get; set; }
        public Instant	serverChangeDate { get; set; }
        public int	modSyncState { get; set; }
        public bool	isDeleted { get; set; }
        public int	status { get; set; }
        /// <summary>
        /// DateTime equality compares ticks only and ignores Kind, so the same tick count marked
        /// Utc and marked Local counts as equal here.
        /// </summary>
        public DateTime	statusChangeDate { get; set; }
        public string	email { get; set; }
        public string	phone { get; set; }
        public string	middleName { get; set; }
        public string	firstName { get; set; }
        public string	lastName { get; set; }
        public DateTime	detailsChangeDate { get; set; }
        public Guid? externalAuthenticationProviderFk { get; set; }
        /// <summary>
        /// A short whose meaning is not set in this code; it is compared and hashed as a plain
        /// number.
        /// </summary>
        public short type { get; set; }
        public string	medicalCredentials { get; set; }

        public StaffUser_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue)
        {}

        /// <summary>
        /// Leaves the strings null, the numeric fields zero and both DateTime fields at their
        /// default until the caller assigns them.
        /// </summary>
        public StaffUser_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;

        }

        /// <summary>
        /// Writes all sixteen properties, so the text carries the login, email, phone, name parts
        /// and medicalCredentials exactly as stored. A null string shows as an empty value after
        /// its label.
        /// </summary>
        public override  string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(" id:").Append((this.id).ToString());
            sb.Append(" login:").Append((this.login)?.ToString());
            sb.Append(" serverChangeDate:").Append((this.serverChangeDate).ToString());
            sb.Append(" modSyncState:").Append((this.modSyncState).ToString());
            sb.Append(" isDeleted:").Append((this.isDeleted).ToString());
            sb.Append(" status:").Append((this.status).ToString());
            sb.Append(" statusChangeDate:").Append((this.statusChangeDate).ToString());
            sb.Append(" email:").Append((this.email)?.ToString());
            sb.Append(" phone:").Append((this.phone)?.ToString());
            sb.Append(" middleName:").Append((this.middleName)?.ToString());
            sb.Append(" firstName:").Append((this.firstName)?.ToString());
            sb.Append(" lastName:").Append((this.lastName)?.ToString());
            sb.Append(" detailsChangeDate:").Append((this.detailsChangeDate).ToString());
            sb.Append(" externalAuthenticationProviderFk:").Append((this.externalAuthenticationProviderFk)?.ToString());
            sb.Append(" type:").Append((this.type).ToString());
            sb.Append(" medicalCredentials:").Append((this.medicalCredentials)?.ToString());
            return sb.ToString();

        }

        /// <summary>
        /// Strings are copied by reference. Strings are immutable, so the copy behaves
        /// independently even though it shares the same string objects.
        /// </summary>
        public	StaffUser_rowdata Clone(bool  shallow)
        {
            if (shallow)
                return (StaffUser_rowdata)this.MemberwiseClone();
            else
            {
                StaffUser_rowdata clone = new StaffUser_rowdata();

                clone.id = this.id;
                clone.login = this.login;
                clone.serverChangeDate = this.serverChangeDate;
                clone.modSyncState = this.modSyncState;
                clone.isDeleted = this.isDeleted;
                clone.status = this.status;
                clone.statusChangeDate = this.statusChangeDate;
                clone.email = this.email;
                clone.phone = this.phone;
                clone.middleName = this.middleName;
                clone.firstName = this.firstName;
                clone.lastName = this.lastName;
                clone.detailsChangeDate = this.detailsChangeDate;
                clone.externalAuthenticationProviderFk = this.externalAuthenticationProviderFk;
                clone.type = this.type;
                clone.medicalCredentials = this.medicalCredentials;
                return clone;
            }
        }

        /// <summary>
        /// Runs through the key and the thirteen compared properties in declaration order and stops
        /// at the first mismatch.
        /// </summary>
        public override bool Equals(object  obj)
        {
            StaffUser_rowdata  other = obj as StaffUser_rowdata;

            if (other != null)
            {
                // compare Key fields.
                if (!this.id.Equals(other.id))
                    return false;

                // compare non-Key fields
                if (!String.Equals(this.login, other.login, StringComparison.Ordinal))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;
                if (!this.status.Equals(other.status))
                    return false;
                if (!this.statusChangeDate.Equals(other.statusChangeDate))
                    return false;
                if (!String.Equals(this.email, other.email, StringComparison.Ordinal))
                    return false;
                if (!String.Equals(this.phone, other.phone, StringComparison.Ordinal))
                    return false;
                if (!String.Equals(this.middleName, other.middleName, StringComparison.Ordinal))
                    return false;
                if (!String.Equals(this.firstName, other.firstName, StringComparison.Ordinal))
                    return false;
                if (!String.Equals(this.lastName, other.lastName, StringComparison.Ordinal))
                    return false;
                if (!this.detailsChangeDate.Equals(other.detailsChangeDate))
                    return false;
                // Follows the nullable rule used elsewhere here: a HasValue mismatch is unequal,
                // and when both are set the Guids are compared.
                if (this.externalAuthenticationProviderFk.HasValue != other.externalAuthenticationProviderFk.HasValue || this.externalAuthenticationProviderFk.HasValue && other.externalAuthenticationProviderFk.HasValue && !this.externalAuthenticationProviderFk.Equals(other.externalAuthenticationProviderFk))
                    return false;
                if (!this.type.Equals(other.type))
                    return false;
                if (!String.Equals(this.medicalCredentials, other.medicalCredentials, StringComparison.Ordinal))
                    return false;

                return true;
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Null strings and an unset provider Guid are skipped, so they add nothing to the XOR. The
        /// two DateTime hashes are taken from ticks, like their equality.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= this.id.GetHashCode();
            // The null guard comes first because calling GetHashCode on a null string would throw;
            // Equals already treats two nulls as equal.
            if (this.login != null)
                hashCode ^= this.login.GetHashCode();
            hashCode ^= this.isDeleted.GetHashCode();
            hashCode ^= this.status.GetHashCode();
            hashCode ^= this.statusChangeDate.GetHashCode();
            if (this.email != null)
                hashCode ^= this.email.GetHashCode();
            if (this.phone != null)
                hashCode ^= this.phone.GetHashCode();
            if (this.middleName != null)
                hashCode ^= this.middleName.GetHashCode();
            if (this.firstName != null)
                hashCode ^= this.firstName.GetHashCode();
            if (this.lastName != null)
                hashCode ^= this.lastName.GetHashCode();
            hashCode ^= this.detailsChangeDate.GetHashCode();
            if (this.externalAuthenticationProviderFk.HasValue)
                hashCode ^= this.externalAuthenticationProviderFk.GetHashCode();
            hashCode ^= this.type.GetHashCode();
            if (this.medicalCredentials != null)
                hashCode ^= this.medicalCredentials.GetHashCode();

            return hashCode;

        }
    }

    /// <summary>
    /// Row for a set of images that belongs to a surface model version. It carries processing
    /// output in the processResult byte array and a nullable processResultCode.
    /// </summary>
    public class	SurfaceModelImageSet_rowdata : RowDataBase
    {
        public Guid	id { get; set; }
        public int	state { get; set; }
        public Guid? mainImageFk { get; set; }
        public Guid	surfaceModelVersionFk { get; set; }
        public Guid	fiducialTypeFk { get; set; }
        public string	overridenParameters { get; set; }
        /// <summary>
        /// Equals and GetHashCode compare this array by content. Clone, on both paths, hands the
        /// same array reference to the copy.
        /// </summary>
        public byte[]	processResult { get; set; }
        public string	errorLog { get; set; }
        public int	modSyncState { get; set; }
        public Instant	serverChangeDate { get; set; }
        public bool	isDeleted { get; set; }
        public int? processResultCode { get; set; }
        public bool	acceptedByUser { get; set; }
        public short	mainImageRotation { get; set; }
        public string	featureMatchingJobId { get; set; }

        public SurfaceModelImageSet_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue)
        {}

        /// <summary>
        /// Leaves the nullable fields, the strings and the array null, and the flags false, until
        /// the caller assigns them.
        /// </summary>
        public SurfaceModelImageSet_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;

        }

        public override  string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(" id:").Append((this.id).ToString());
            sb.Append(" state:").Append((this.state).ToString());
            sb.Append(" mainImageFk:").Append((this.mainImageFk)?.ToString());
            sb.Append(" surfaceModelVersionFk:").Append((this.surfaceModelVersionFk).ToString());
            sb.Append(" fiducialTypeFk:").Append((this.fiducialTypeFk).ToString());
            sb.Append(" overridenParameters:").Append((this.overridenParameters)?.ToString());
            // Calling ToString on a byte array gives its type name rather than its bytes, so the
            // log line shows no content for this field.
            sb.Append(" processResult:").Append((this.processResult)?.ToString());
            sb.Append(" errorLog:").Append((this.errorLog)?.ToString());
            sb.Append(" modSyncState:").Append((this.modSyncState).ToString());
            sb.Append(" serverChangeDate:").Append((this.serverChangeDate).ToString());
            sb.Append(" isDeleted:").Append((this.isDeleted).ToString());
            sb.Append(" processResultCode:").Append((this.processResultCode)?.ToString());
            sb.Append(" acceptedByUser:").Append((this.acceptedByUser).ToString());
            sb.Append(" mainImageRotation:").Append((this.mainImageRotation).ToString());
            sb.Append(" featureMatchingJobId:").Append((this.featureMatchingJobId)?.ToString());
            return sb.ToString();

        }

        /// <summary>
        /// Both paths hand the same processResult array to the copy, so writing into its bytes
        /// through one row is seen through the other. Strings and nullable fields are copied as
        /// values or immutable references.
        /// </summary>
        public	SurfaceModelImageSet_rowdata Clone(bool  shallow)
        {
            if (shallow)
                return (SurfaceModelImageSet_rowdata)this.MemberwiseClone();
            else
            {
                SurfaceModelImageSet_rowdata clone = new SurfaceModelImageSet_rowdata();

                clone.id = this.id;
                clone.state = this.state;
                clone.mainImageFk = this.mainImageFk;
                clone.surfaceModelVersionFk = this.surfaceModelVersionFk;
                clone.fiducialTypeFk = this.fiducialTypeFk;
                clone.overridenParameters = this.overridenParameters;
                clone.processResult = this.processResult;
                clone.errorLog = this.errorLog;
                clone.modSyncState = this.modSyncState;
                clone.serverChangeDate = this.serverChangeDate;
                clone.isDeleted = this.isDeleted;
                clone.processResultCode = this.processResultCode;
                clone.acceptedByUser = this.acceptedByUser;
                clone.mainImageRotation = this.mainImageRotation;
                clone.featureMatchingJobId = this.featureMatchingJobId;
                return clone;
            }
        }

        public override bool Equals(object  obj)
        {
            SurfaceModelImageSet_rowdata  other = obj as SurfaceModelImageSet_rowdata;

            // The checks run in declaration order and stop at the first mismatch. The array checks
            // are the only ones whose cost grows with the size of the data.
            if (other != null)
            {
                // compare Key fields.
                if (!this.id.Equals(other.id))
                    return false;

                // compare non-Key fields
                if (!this.state.Equals(other.state))
                    return false;
                if (this.mainImageFk.HasValue != other.mainImageFk.HasValue || this.mainImageFk.HasValue && other.mainImageFk.HasValue && !this.mainImageFk.Equals(other.mainImageFk))
                    return false;
                if (!this.surfaceModelVersionFk.Equals(other.surfaceModelVersionFk))
                    return false;
                if (!this.fiducialTypeFk.Equals(other.fiducialTypeFk))
                    return false;
                if (!String.Equals(this.overridenParameters, other.overridenParameters, StringComparison.Ordinal))
                    return false;
                // A null array on exactly one side makes the rows unequal. This also keeps null
                // and an empty array apart.
                if (this.processResult == null != (other.processResult == null))
                    return false;
                // When both arrays are present, SequenceEqual compares them byte by byte, and
                // length counts: {1,2} against {1,2,0} is unequal, while two empty arrays are
                // equal.
                if (this.processResult != null && other.processResult != null && !this.processResult.SequenceEqual(other.processResult))
                    return false;
                if (!String.Equals(this.errorLog, other.errorLog, StringComparison.Ordinal))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;
                // Nullable int rule: a mismatch in HasValue is unequal; when both are set, the
                // codes are compared.
                if (this.processResultCode.HasValue != other.processResultCode.HasValue || this.processResultCode.HasValue && other.processResultCode.HasValue && !this.processResultCode.Equals(other.processResultCode))
                    return false;
                if (!this.acceptedByUser.Equals(other.acceptedByUser))
                    return false;
                if (!this.mainImageRotation.Equals(other.mainImageRotation))
                    return false;
                if (!String.Equals(this.featureMatchingJobId, other.featureMatchingJobId, StringComparison.Ordinal))
                    return false;

                return true;
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// XORs the same fields Equals reads. Null references and unset nullables are skipped, and
        /// the array is hashed by content so that equal arrays give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= this.id.GetHashCode();
            hashCode ^= this.state.GetHashCode();
            if (this.mainImageFk.HasValue)
                hashCode ^= this.mainImageFk.GetHashCode();
            hashCode ^= this.surfaceModelVersionFk.GetHashCode();
            hashCode ^= this.fiducialTypeFk.GetHashCode();
            if (this.overridenParameters != null)
                hashCode ^= this.overridenParameters.GetHashCode();
            // Rolling hash seeded with 17: for each byte, h = h*31 + b. For {1,2}: 17*31+1 = 528,
            // then 528*31+2 = 16370. An empty array gives 17, unlike null, which adds nothing.
            // unchecked lets large arrays wrap instead of throwing in a checked build.
            if (this.processResult != null)
                hashCode ^= this.processResult.Aggregate(17, (h, b) => unchecked(h * 31 + b));
            if (this.errorLog != null)
                hashCode ^= this.errorLog.GetHashCode();
            hashCode ^= this.isDeleted.GetHashCode();
            if (this.processResultCode.HasValue)
                hashCode ^= this.processResultCode.GetHashCode();
            hashCode ^= this.acceptedByUser.GetHashCode();
            hashCode ^= this.mainImageRotation.GetHashCode();
            if (this.featureMatchingJobId != null)
                hashCode ^= this.featureMatchingJobId.GetHashCode();

            return hashCode;

        }
    }

    /// <summary>
    /// Row for one image inside an image set, placed by surfaceModelImageSetFk and imageIndex. It
    /// has its own state, processResult bytes and error log.
    /// </summary>
    public class	SurfaceModelImage_rowdata : RowDataBase
    {
        public Guid	id { get; set; }
        public Guid	surfaceModelImageSetFk { get; set; }
        /// <summary>
        /// Plain int with no range check here; Equals and GetHashCode compare it like the other
        /// fields.
        /// </summary>
        public int	imageIndex { get; set; }
        public int	state { get; set; }
        public string	overridenParameters { get; set; }
        public byte[]	processResult { get; set; }
        public string	errorLog { get; set; }
        public int	modSyncState { get; set; }
        public Instant	serverChangeDate { get; set; }
        public bool	isDeleted { get; set; }
        public string featureExtractionJobId { get; set; }


        public SurfaceModelImage_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue)
        {}

        /// <summary>
        /// The foreign key, index and state are left at their defaults and must be assigned before
        /// the row refers to a real set.
        /// </summary>
        public SurfaceModelImage_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;

        }

        public override  string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(" id:").Append((this.id).ToString());
            sb.Append(" surfaceModelImageSetFk:").Append((this.surfaceModelImageSetFk).ToString());
            sb.Append(" imageIndex:").Append((this.imageIndex).ToString());
            sb.Append(" state:").Append((this.state).ToString());
            sb.Append(" overridenParameters:").Append((this.overridenParameters)?.ToString());
            // As in the image set row, this prints the array's type name, not its bytes.
            sb.Append(" processResult:").Append((this.processResult)?.ToString());
            sb.Append(" errorLog:").Append((this.errorLog)?.ToString());
            sb.Append(" modSyncState:").Append((this.modSyncState).ToString());
            sb.Append(" serverChangeDate:").Append((this.serverChangeDate).ToString());
            sb.Append(" isDeleted:").Append((this.isDeleted).ToString());
            sb.Append(" featureExtractionJobId:").Append((this.featureExtractionJobId)?.ToString());
            return sb.ToString();

        }

        /// <summary>
        /// The processResult array reference is shared by the original and the copy on both paths.
        /// </summary>
        public	SurfaceModelImage_rowdata Clone(bool  shallow)
        {
            if (shallow)
                return (SurfaceModelImage_rowdata)this.MemberwiseClone();
            else
            {
                SurfaceModelImage_rowdata clone = new SurfaceModelImage_rowdata();

                clone.id = this.id;
                clone.surfaceModelImageSetFk = this.surfaceModelImageSetFk;
                clone.imageIndex = this.imageIndex;
                clone.state = this.state;
                clone.overridenParameters = this.overridenParameters;
                clone.processResult = this.processResult;
                clone.errorLog = this.errorLog;
                clone.modSyncState = this.modSyncState;
                clone.serverChangeDate = this.serverChangeDate;
                clone.isDeleted = this.isDeleted;
                clone.featureExtractionJobId = this.featureExtractionJobId;
                return clone;
            }
        }

        public override bool Equals(object  obj)
        {
            SurfaceModelImage_rowdata  other = obj as SurfaceModelImage_rowdata;

            // Compares the set key and index before the text fields and arrays, so the cheap
            // mismatches return first.
            if (other != null)
            {
                // compare Key fields.
                if (!this.id.Equals(other.id))
                    return false;

                // compare non-Key fields
                if (!this.surfaceModelImageSetFk.Equals(other.surfaceModelImageSetFk))
                    return false;
                if (!this.imageIndex.Equals(other.imageIndex))
                    return false;
                if (!this.state.Equals(other.state))
                    return false;
                if (!String.Equals(this.overridenParameters, other.overridenParameters, StringComparison.Ordinal))
                    return false;
                // The byte array has the same two-step rule as the image set: a null on one side
                // only is unequal, and two present arrays must match byte for byte.
                if (this.processResult == null != (other.processResult == null))
                    return false;
                if (this.processResult != null && other.processResult != null && !this.processResult.SequenceEqual(other.processResult))
                    return false;
                if (!String.Equals(this.errorLog, other.errorLog, StringComparison.Ordinal))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;
                // featureExtractionJobId is compared ordinally; two nulls are equal, and null
                // against an empty string is not.
                if (!String.Equals(this.featureExtractionJobId, other.featureExtractionJobId, StringComparison.Ordinal))
                    return false;

                return true;
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Same XOR scheme as the image set. The byte array gets the 17/31 rolling hash, and null
        /// fields contribute nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= this.id.GetHashCode();
            hashCode ^= this.surfaceModelImageSetFk.GetHashCode();
            hashCode ^= this.imageIndex.GetHashCode();
            hashCode ^= this.state.GetHashCode();
            if (this.overridenParameters != null)
                hashCode ^= this.overridenParameters.GetHashCode();
            if (this.processResult != null)
                hashCode ^= this.processResult.Aggregate(17, (h, b) => unchecked(h * 31 + b));
            if (this.errorLog != null)
                hashCode ^= this.errorLog.GetHashCode();
            hashCode ^= this.isDeleted.GetHashCode();
            if (this.featureExtractionJobId != null)
                hashCode ^= this.featureExtractionJobId.GetHashCode();

            return hashCode;

        }
    }

    /// <summary>
    /// Matching result for an image set, holding camera and pointCloud as strings alongside the
    /// usual key, sync and deletion fields.
    /// </summary>
    public class	SurfaceModelMatchingResults_rowdata : RowDataBase
    {
        public Guid	id { get; set; }
        public Guid	surfaceModelImageSetFk { get; set; }
        public string	camera { get; set; }
        /// <summary>
        /// Compared and hashed in full as a string, so a long value makes Equals and GetHashCode
        /// cost time in proportion to its length.
        /// </summary>
        public string	pointCloud { get; set; }
        public int	modSyncState { get; set; }
        public Instant	serverChangeDate { get; set; }
        public bool	isDeleted { get; set; }

        public SurfaceModelMatchingResults_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue)
        {}

        /// <summary>
        /// camera and pointCloud start null and surfaceModelImageSetFk starts at its default.
        /// </summary>
        public SurfaceModelMatchingResults_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;

        }

        public override  string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(" id:").Append((this.id).ToString());
            sb.Append(" surfaceModelImageSetFk:").Append((this.surfaceModelImageSetFk).ToString());
            sb.Append(" camera:").Append((this.camera)?.ToString());
            sb.Append(" pointCloud:").Append((this.pointCloud)?.ToString());
            sb.Append(" modSyncState:").Append((this.modSyncState).ToString());
            sb.Append(" serverChangeDate:").Append((this.serverChangeDate).ToString());
            sb.Append(" isDeleted:").Append((this.isDeleted).ToString());
            return sb.ToString();

        }

        public	SurfaceModelMatchingResults_rowdata Clone(bool  shallow)
        {
            if (shallow)
                return (SurfaceModelMatchingResults_rowdata)this.MemberwiseClone();
            else
            {
                // All properties are value types or strings, so this copy holds the same values as
                // a MemberwiseClone would.
                SurfaceModelMatchingResults_rowdata clone = new SurfaceModelMatchingResults_rowdata();

                clone.id = this.id;
                clone.surfaceModelImageSetFk = this.surfaceModelImageSetFk;
                clone.camera = this.camera;
                clone.pointCloud = this.pointCloud;
                clone.modSyncState = this.modSyncState;
                clone.serverChangeDate = this.serverChangeDate;
                clone.isDeleted = this.isDeleted;
                return clone;
            }
        }

        /// <summary>
        /// Key first, then the set reference, the two strings compared ordinally, and isDeleted;
        /// the first mismatch returns false.
        /// </summary>
        public override bool Equals(object  obj)
        {
            SurfaceModelMatchingResults_rowdata  other = obj as SurfaceModelMatchingResults_rowdata;

            if (other != null)
            {
                // compare Key fields.
                if (!this.id.Equals(other.id))
                    return false;

                // compare non-Key fields
                if (!this.surfaceModelImageSetFk.Equals(other.surfaceModelImageSetFk))
                    return false;
                if (!String.Equals(this.camera, other.camera, StringComparison.Ordinal))
                    return false;
                if (!String.Equals(this.pointCloud, other.pointCloud, StringComparison.Ordinal))
                    return false;
                if (!this.isDeleted.Equals(other.isDeleted))
                    return false;

                return true;
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// A null camera or pointCloud is skipped, which agrees with Equals treating two nulls as
        /// equal.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= this.id.GetHashCode();
            hashCode ^= this.surfaceModelImageSetFk.GetHashCode();
            if (this.camera != null)
                hashCode ^= this.camera.GetHashCode();
            if (this.pointCloud != null)
                hashCode ^= this.pointCloud.GetHashCode();
            hashCode ^= this.isDeleted.GetHashCode();

            return hashCode;

        }
    }

}
