/*
 * Holds one user-list row on RowDataBase that names a list under a patient attribute, with an
 * optional staff user key and a soft-delete flag. Equals compares id, patientAttributeFk,
 * staffUserFk, name and isDeleted, and GetHashCode combines the same five fields. modSyncState and
 * serverChangeDate are stored, printed and copied but never compared.
 */
using System;
using System.Data.Common;
using System.Text;
using NodaTime;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
  public class PatientAttributeUserList_rowdata : RowDataBase
  {
    /// <summary>
    /// A new row gets a random id, a modSyncState of 2 and Instant.MinValue. staffUserFk and name
    /// start null.
    /// </summary>
    public PatientAttributeUserList_rowdata() : this (Guid.NewGuid(), 2, Instant.MinValue)
    {
    }

    public PatientAttributeUserList_rowdata(Guid id, int modSyncState, Instant serverChangeDate) 
    {
      this.id = id;
      this.modSyncState = modSyncState;
      this.serverChangeDate = serverChangeDate;
      this.isDeleted = false;
    }

    public override string ToString()
    {
      StringBuilder str = new StringBuilder();      
      str.Append(" id:").Append(id.ToString());
      str.Append(" patientAttributeFk:").Append(patientAttributeFk.ToString());
      str.Append(" staffUserFk:").Append(staffUserFk.ToString());
      // A null name leaves only its label, and an unset staffUserFk on the line above likewise
      // prints as an empty string.
      str.Append(" name:").Append(name?.ToString());
      str.Append(" isDeleted:").Append(isDeleted.ToString());
      str.Append(" modSyncState:").Append(modSyncState.ToString());
      str.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
      return str.ToString();
    }

    /// <summary>
    /// Every property is a struct, a nullable struct or a string, so both paths give rows with
    /// equal values. A property added to the class must also be copied by hand below.
    /// </summary>
    public PatientAttributeUserList_rowdata Clone(bool shallow)
    {
      if (shallow)
      {
        return (PatientAttributeUserList_rowdata) this.MemberwiseClone();
      }
      PatientAttributeUserList_rowdata newObject = new PatientAttributeUserList_rowdata();
      newObject.id = this.id;
      newObject.patientAttributeFk = this.patientAttributeFk;
      newObject.staffUserFk = this.staffUserFk;
      newObject.name = this.name;
      newObject.isDeleted = this.isDeleted;
      newObject.modSyncState = this.modSyncState;
      newObject.serverChangeDate = this.serverChangeDate;
return newObject;
    }

    public override bool Equals(Object obj)
    {
      PatientAttributeUserList_rowdata theObj = obj as PatientAttributeUserList_rowdata;

      if (theObj != null)
      {
        if (!id.Equals(theObj.id)) { return false; }
        if (!patientAttributeFk.Equals(theObj.patientAttributeFk)) { return false; }
        // An unset staffUserFk equals only another unset one, and two set keys are compared by
        // their Guid value.
        if (staffUserFk.HasValue != theObj.staffUserFk.HasValue ||
            (staffUserFk.HasValue && theObj.staffUserFk.HasValue &&
             !staffUserFk.Equals(theObj.staffUserFk))) { return false; }
        // The comparison is ordinal and case-sensitive, so "Ward" and "ward" differ, while two
        // null names match.
        if (!string.Equals(name, theObj.name)) { return false; }
        if (!isDeleted.Equals(theObj.isDeleted)) { return false; }

        return true;
      }
      else
      {
        return base.Equals(obj);
      }
    }

    public override int GetHashCode()
    {
      int   hash = 0;
      hash ^= id.GetHashCode();
      hash ^= patientAttributeFk.GetHashCode();
      // Unset keys and null names add nothing, so a row without them hashes from id,
      // patientAttributeFk and isDeleted only.
      if (staffUserFk.HasValue) hash ^= staffUserFk.GetHashCode();
      if (name != null) hash ^= name.GetHashCode();
      hash ^= isDeleted.GetHashCode();

      return hash;
    }

    public Guid id { get; set; }
    public Guid patientAttributeFk { get; set; }
    public Guid? staffUserFk { get; set; }
    public string name { get; set; }
    public bool isDeleted { get; set; }
    public int modSyncState { get; set; }
    public Instant serverChangeDate { get; set; }
  }

}
