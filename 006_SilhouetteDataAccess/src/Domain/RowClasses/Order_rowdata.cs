/*
 * Holds one order row as a mutable set of properties on RowDataBase, with value equality, hashing,
 * cloning and a text dump. The constructors set id, modSyncState, serverChangeDate and isDeleted,
 * and every other property starts at its type default. Equals and GetHashCode read the same eleven
 * properties and skip modSyncState and serverChangeDate, so two rows that differ only in those two
 * compare equal and hash alike. Every property is a struct, a nullable struct or a string, so the
 * shallow and the manual clone produce rows with identical values.
 */
using System;
using System.Data.Common;
using System.Text;
using NodaTime;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
  public class Order_rowdata : RowDataBase
  {
    /// <summary>
    /// A new row gets a fresh random Guid, a modSyncState of 2 and Instant.MinValue as
    /// serverChangeDate, then goes through the three-argument constructor.
    /// </summary>
    public Order_rowdata() : this (Guid.NewGuid(), 2, Instant.MinValue)
    {
    }

    /// <summary>
    /// Sets only the three given values and clears isDeleted. The foreign keys stay Guid.Empty and
    /// the two DateTime properties stay DateTime.MinValue until they are assigned.
    /// </summary>
    public Order_rowdata(Guid id, int modSyncState, Instant serverChangeDate) 
    {
      this.id = id;
      this.modSyncState = modSyncState;
      this.serverChangeDate = serverChangeDate;
      this.isDeleted = false;
    }

    /// <summary>
    /// Emits space-led name:value pairs for all thirteen properties. A null orderId or description
    /// leaves its label with nothing after it, and an unset nullable property prints as an empty
    /// string.
    /// </summary>
    public override string ToString()
    {
      StringBuilder str = new StringBuilder();      
      str.Append(" id:").Append(id.ToString());
      str.Append(" encounterFk:").Append(encounterFk.ToString());
      str.Append(" modSyncState:").Append(modSyncState.ToString());
      str.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
      str.Append(" lastCentralChangeDate:").Append(lastCentralChangeDate.ToString());
      str.Append(" orderId:").Append(orderId?.ToString());
      str.Append(" scheduledDateUtc:").Append(scheduledDateUtc.ToString());
      str.Append(" status:").Append(status.ToString());
      str.Append(" description:").Append(description?.ToString());
      str.Append(" expectedAssessmentTypeFk:").Append(expectedAssessmentTypeFk.ToString());
      str.Append(" maxAssessments:").Append(maxAssessments.ToString());
      str.Append(" isDeleted:").Append(isDeleted.ToString());
      str.Append(" assessmentTypeVersionFk:").Append(assessmentTypeVersionFk.ToString());
      return str.ToString();
    }

    /// <summary>
    /// With shallow set, MemberwiseClone copies every field in one step. Otherwise each property is
    /// copied by hand, so any property added to the class must also be added to this list, or the
    /// copy keeps the default value.
    /// </summary>
    public Order_rowdata Clone(bool shallow)
    {
      if (shallow)
      {
        return (Order_rowdata) this.MemberwiseClone();
      }
      // The parameterless constructor draws a fresh Guid here, and the next line overwrites it
      // with the source id.
      Order_rowdata newObject = new Order_rowdata();
      newObject.id = this.id;
      newObject.encounterFk = this.encounterFk;
      newObject.modSyncState = this.modSyncState;
      newObject.serverChangeDate = this.serverChangeDate;
      newObject.lastCentralChangeDate = this.lastCentralChangeDate;
      newObject.orderId = this.orderId;
      newObject.scheduledDateUtc = this.scheduledDateUtc;
      newObject.status = this.status;
      newObject.description = this.description;
      newObject.expectedAssessmentTypeFk = this.expectedAssessmentTypeFk;
      newObject.maxAssessments = this.maxAssessments;
      newObject.isDeleted = this.isDeleted;
      newObject.assessmentTypeVersionFk = this.assessmentTypeVersionFk;
return newObject;
    }

    public override bool Equals(Object obj)
    {
      // The as cast also accepts subclass instances, which are then compared field by field. A
      // null obj, or one of another type, goes to RowDataBase.Equals instead.
      Order_rowdata theObj = obj as Order_rowdata;

      if (theObj != null)
      {
        // Checks run in order and return at the first difference, so a row with a different id is
        // rejected before any other field is read.
        if (!id.Equals(theObj.id)) { return false; }
        if (!encounterFk.Equals(theObj.encounterFk)) { return false; }
        if (!lastCentralChangeDate.Equals(theObj.lastCentralChangeDate)) { return false; }
        if (!string.Equals(orderId, theObj.orderId)) { return false; }
        if (!scheduledDateUtc.Equals(theObj.scheduledDateUtc)) { return false; }
        if (!status.Equals(theObj.status)) { return false; }
        if (!string.Equals(description, theObj.description)) { return false; }
        // Two unset values pass, one unset and one set fails on the HasValue test, and two set
        // values must hold the same Guid.
        if (expectedAssessmentTypeFk.HasValue != theObj.expectedAssessmentTypeFk.HasValue ||
            (expectedAssessmentTypeFk.HasValue && theObj.expectedAssessmentTypeFk.HasValue &&
             !expectedAssessmentTypeFk.Equals(theObj.expectedAssessmentTypeFk))) { return false; }
        if (maxAssessments.HasValue != theObj.maxAssessments.HasValue ||
            (maxAssessments.HasValue && theObj.maxAssessments.HasValue &&
             !maxAssessments.Equals(theObj.maxAssessments))) { return false; }
        if (!isDeleted.Equals(theObj.isDeleted)) { return false; }
        if (!assessmentTypeVersionFk.Equals(theObj.assessmentTypeVersionFk)) { return false; }

        return true;
      }
      else
      {
        return base.Equals(obj);
      }
    }

    public override int GetHashCode()
    {
      // Starts from 0 and XORs in each field's hash, so the result does not depend on field order.
      // Any field added to Equals must also be added here so that equal rows keep equal hashes.
      int   hash = 0;
      hash ^= id.GetHashCode();
      hash ^= encounterFk.GetHashCode();
      hash ^= lastCentralChangeDate.GetHashCode();
      if (orderId != null) hash ^= orderId.GetHashCode();
      hash ^= scheduledDateUtc.GetHashCode();
      hash ^= status.GetHashCode();
      if (description != null) hash ^= description.GetHashCode();
      // A nullable is folded in only when it has a value, so an unset one adds nothing, just like
      // a null orderId or description.
      if (expectedAssessmentTypeFk.HasValue) hash ^= expectedAssessmentTypeFk.GetHashCode();
      if (maxAssessments.HasValue) hash ^= maxAssessments.GetHashCode();
      hash ^= isDeleted.GetHashCode();
      hash ^= assessmentTypeVersionFk.GetHashCode();

      return hash;
    }

    public Guid id { get; set; }
    public Guid encounterFk { get; set; }
    public int modSyncState { get; set; }
    public Instant serverChangeDate { get; set; }
    public DateTime lastCentralChangeDate { get; set; }
    public string orderId { get; set; }
    public DateTime scheduledDateUtc { get; set; }
    public int status { get; set; }
    public string description { get; set; }
    public Guid? expectedAssessmentTypeFk { get; set; }
    public int? maxAssessments { get; set; }
    public bool isDeleted { get; set; }
    public Guid assessmentTypeVersionFk { get; set; }
  }

}
