/*
 * Holds one link row on RowDataBase that ties a patient attribute key to an attribute file key,
 * with a soft-delete flag. Equals compares id, both keys and isDeleted and ignores modSyncState
 * and serverChangeDate. GetHashCode XORs the hashes of the same four fields. Every property is a
 * value type, so shallow and manual clones hold identical data.
 */
using System;
using System.Data.Common;
using System.Text;
using NodaTime;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
  public class PatientAttributeAttributeFile_rowdata : RowDataBase
  {
    /// <summary>
    /// A new link gets a random id, a modSyncState of 2 and Instant.MinValue. Both keys stay
    /// Guid.Empty until they are assigned.
    /// </summary>
    public PatientAttributeAttributeFile_rowdata() : this (Guid.NewGuid(), 2, Instant.MinValue)
    {
    }

    public PatientAttributeAttributeFile_rowdata(Guid id, int modSyncState, Instant serverChangeDate) 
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
      str.Append(" attributeFileFk:").Append(attributeFileFk.ToString());
      str.Append(" isDeleted:").Append(isDeleted.ToString());
      str.Append(" modSyncState:").Append(modSyncState.ToString());
      str.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
      return str.ToString();
    }

    /// <summary>
    /// The manual path must list every property by hand, whereas MemberwiseClone picks up all
    /// fields automatically.
    /// </summary>
    public PatientAttributeAttributeFile_rowdata Clone(bool shallow)
    {
      if (shallow)
      {
        return (PatientAttributeAttributeFile_rowdata) this.MemberwiseClone();
      }
      PatientAttributeAttributeFile_rowdata newObject = new PatientAttributeAttributeFile_rowdata();
      newObject.id = this.id;
      newObject.patientAttributeFk = this.patientAttributeFk;
      newObject.attributeFileFk = this.attributeFileFk;
      newObject.isDeleted = this.isDeleted;
      newObject.modSyncState = this.modSyncState;
      newObject.serverChangeDate = this.serverChangeDate;
return newObject;
    }

    public override bool Equals(Object obj)
    {
      PatientAttributeAttributeFile_rowdata theObj = obj as PatientAttributeAttributeFile_rowdata;

      if (theObj != null)
      {
        // Checks run in order and stop at the first difference, so rows with different ids never
        // reach the key checks.
        if (!id.Equals(theObj.id)) { return false; }
        if (!patientAttributeFk.Equals(theObj.patientAttributeFk)) { return false; }
        if (!attributeFileFk.Equals(theObj.attributeFileFk)) { return false; }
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
      // Starts at 0 and XORs in each hash. isDeleted hashes to 1 when true and 0 when false, so
      // toggling it flips only the lowest bit of the result.
      int   hash = 0;
      hash ^= id.GetHashCode();
      hash ^= patientAttributeFk.GetHashCode();
      hash ^= attributeFileFk.GetHashCode();
      hash ^= isDeleted.GetHashCode();

      return hash;
    }

    public Guid id { get; set; }
    public Guid patientAttributeFk { get; set; }
    public Guid attributeFileFk { get; set; }
    public bool isDeleted { get; set; }
    public int modSyncState { get; set; }
    public Instant serverChangeDate { get; set; }
  }

}
