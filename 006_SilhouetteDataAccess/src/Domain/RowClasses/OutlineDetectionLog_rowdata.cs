/*
 * Holds one outline-detection log row on RowDataBase, pairing an image capture key with two
 * byte-array payloads, a status, a settings string and a method code. Equals compares the arrays
 * by content through SequenceEqual and treats null as different from an empty array. GetHashCode
 * matches this by folding each array's bytes into its own hash. modSyncState and serverChangeDate
 * take no part in either method.
 */
using System;
using System.Data.Common;
using System.Text;
using NodaTime;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
  public class OutlineDetectionLog_rowdata : RowDataBase
  {
    /// <summary>
    /// A new row gets a random id, a modSyncState of 2 and Instant.MinValue. Both byte arrays and
    /// settings start null.
    /// </summary>
    public OutlineDetectionLog_rowdata() : this (Guid.NewGuid(), 2, Instant.MinValue)
    {
    }

    public OutlineDetectionLog_rowdata(Guid id, int modSyncState, Instant serverChangeDate) 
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
      str.Append(" imageCaptureFk:").Append(imageCaptureFk.ToString());
      // A byte[] prints its type name rather than its bytes, because arrays do not override
      // ToString. A null array prints nothing after its label, and the same holds for outline.
      str.Append(" regionOfInterest:").Append(regionOfInterest?.ToString());
      str.Append(" outputStatus:").Append(outputStatus.ToString());
      str.Append(" outline:").Append(outline?.ToString());
      str.Append(" settings:").Append(settings?.ToString());
      str.Append(" modSyncState:").Append(modSyncState.ToString());
      str.Append(" isDeleted:").Append(isDeleted.ToString());
      str.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
      str.Append(" boundaryDetectionMethod:").Append(boundaryDetectionMethod.ToString());
      return str.ToString();
    }

    /// <summary>
    /// Either way, the copy holds the same regionOfInterest and outline array instances as the
    /// source, not copies of their bytes.
    /// </summary>
    public OutlineDetectionLog_rowdata Clone(bool shallow)
    {
      if (shallow)
      {
        return (OutlineDetectionLog_rowdata) this.MemberwiseClone();
      }
      OutlineDetectionLog_rowdata newObject = new OutlineDetectionLog_rowdata();
      newObject.id = this.id;
      newObject.imageCaptureFk = this.imageCaptureFk;
      // Only the reference is copied, so a write into the clone's array also changes the source's
      // array.
      newObject.regionOfInterest = this.regionOfInterest;
      newObject.outputStatus = this.outputStatus;
      newObject.outline = this.outline;
      newObject.settings = this.settings;
      newObject.modSyncState = this.modSyncState;
      newObject.isDeleted = this.isDeleted;
      newObject.serverChangeDate = this.serverChangeDate;
      newObject.boundaryDetectionMethod = this.boundaryDetectionMethod;
return newObject;
    }

    public override bool Equals(Object obj)
    {
      OutlineDetectionLog_rowdata theObj = obj as OutlineDetectionLog_rowdata;

      if (theObj != null)
      {
        if (!id.Equals(theObj.id)) { return false; }
        if (!imageCaptureFk.Equals(theObj.imageCaptureFk)) { return false; }
        // Fails when exactly one side is null. When both are set, SequenceEqual checks the length
        // and then each byte in order. For example, {1,2} against {1,2} passes, {1,2} against
        // {2,1} fails, and null against an empty array fails.
        if ((regionOfInterest == null) != (theObj.regionOfInterest == null) ||
            ((regionOfInterest != null && theObj.regionOfInterest != null) &&
             !regionOfInterest.SequenceEqual(theObj.regionOfInterest))) { return false;  }
        if (!outputStatus.Equals(theObj.outputStatus)) { return false; }
        if ((outline == null) != (theObj.outline == null) ||
            ((outline != null && theObj.outline != null) &&
             !outline.SequenceEqual(theObj.outline))) { return false;  }
        // The static string.Equals compares ordinally and is case-sensitive, and it treats two
        // null settings as equal.
        if (!string.Equals(settings, theObj.settings)) { return false; }
        if (!isDeleted.Equals(theObj.isDeleted)) { return false; }
        if (!boundaryDetectionMethod.Equals(theObj.boundaryDetectionMethod)) { return false; }

        return true;
      }
      else
      {
        return base.Equals(obj);
      }
    }

    /// <summary>
    /// Array fields feed in a hash of their content. Null fields add nothing.
    /// </summary>
    public override int GetHashCode()
    {
      // Includes exactly the eight fields that Equals checks, so the two lists must change
      // together.
      int   hash = 0;
      hash ^= id.GetHashCode();
      hash ^= imageCaptureFk.GetHashCode();
      // For the bytes {1,2} the fold gives 17*31+1 = 528, then 528*31+2 = 16370. An empty array
      // yields 17, which keeps it apart from null, as Equals does. The unchecked keyword lets long
      // arrays wrap around instead of throwing in checked builds.
      if (regionOfInterest != null) hash ^= regionOfInterest.Aggregate(17, (h, b) => unchecked(h * 31 + b));
      hash ^= outputStatus.GetHashCode();
      if (outline != null) hash ^= outline.Aggregate(17, (h, b) => unchecked(h * 31 + b));
      if (settings != null) hash ^= settings.GetHashCode();
      hash ^= isDeleted.GetHashCode();
      hash ^= boundaryDetectionMethod.GetHashCode();

      return hash;
    }

    public Guid id { get; set; }
    public Guid imageCaptureFk { get; set; }
    public byte[] regionOfInterest { get; set; }
    public int outputStatus { get; set; }
    public byte[] outline { get; set; }
    public string settings { get; set; }
    public int modSyncState { get; set; }
    public bool isDeleted { get; set; }
    public Instant serverChangeDate { get; set; }
    public short boundaryDetectionMethod { get; set; }
  }

}
