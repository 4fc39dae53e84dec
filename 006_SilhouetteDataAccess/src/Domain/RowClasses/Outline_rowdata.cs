/*
 * Holds one outline row on RowDataBase: a byte-array point payload with its count, optional
 * measurements as nullable doubles, two byte-array axis locations, an island flag, a soft-delete
 * flag and an image capture key. Equals walks the fields in turn and returns false at the first
 * mismatch. It uses SequenceEqual for the arrays and HasValue checks for the nullables, and it
 * ignores modSyncState and serverChangeDate. GetHashCode XORs hashes of the same sixteen fields,
 * folding the array bytes and skipping any null or unset value. Both clone modes carry all
 * eighteen properties over and share the array instances with the source.
 */
using System;
using System.Data.Common;
using System.Text;
using NodaTime;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
  public class Outline_rowdata : RowDataBase
  {
    /// <summary>
    /// A new row gets a random id, a modSyncState of 2 and Instant.MinValue. Every nullable
    /// measurement starts unset and every array starts null.
    /// </summary>
    public Outline_rowdata() : this (Guid.NewGuid(), 2, Instant.MinValue)
    {
    }

    /// <summary>
    /// pointCount starts at 0 and is not derived from points. The two are set independently, and
    /// Equals checks each one on its own.
    /// </summary>
    public Outline_rowdata(Guid id, int modSyncState, Instant serverChangeDate) 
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
      // Byte-array properties print their type name rather than their contents, and a null one
      // prints nothing. A nullable double with no value also prints as an empty string.
      str.Append(" points:").Append(points?.ToString());
      str.Append(" pointCount:").Append(pointCount.ToString());
      str.Append(" area:").Append(area.ToString());
      str.Append(" perimeter:").Append(perimeter.ToString());
      str.Append(" lengthAxis_length:").Append(lengthAxis_length.ToString());
      str.Append(" lengthAxis_location:").Append(lengthAxis_location?.ToString());
      str.Append(" widthAxis_length:").Append(widthAxis_length.ToString());
      str.Append(" widthAxis_location:").Append(widthAxis_location?.ToString());
      str.Append(" island:").Append(island.ToString());
      str.Append(" modSyncState:").Append(modSyncState.ToString());
      str.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
      str.Append(" isDeleted:").Append(isDeleted.ToString());
      str.Append(" imageCaptureFk:").Append(imageCaptureFk.ToString());
      str.Append(" maxDepth:").Append(maxDepth.ToString());
      str.Append(" avgDepth:").Append(avgDepth.ToString());
      str.Append(" volume:").Append(volume.ToString());
      str.Append(" axisExtentMethod:").Append(axisExtentMethod.ToString());
      return str.ToString();
    }

    /// <summary>
    /// MemberwiseClone copies every field, including any added later. The manual path copies only
    /// the properties listed below, so a new property must be added there too. Both paths leave
    /// points and the two location arrays shared with the source.
    /// </summary>
    public Outline_rowdata Clone(bool shallow)
    {
      if (shallow)
      {
        return (Outline_rowdata) this.MemberwiseClone();
      }
      Outline_rowdata newObject = new Outline_rowdata();
      newObject.id = this.id;
      newObject.points = this.points;
      newObject.pointCount = this.pointCount;
      newObject.area = this.area;
      newObject.perimeter = this.perimeter;
      newObject.lengthAxis_length = this.lengthAxis_length;
      newObject.lengthAxis_location = this.lengthAxis_location;
      newObject.widthAxis_length = this.widthAxis_length;
      newObject.widthAxis_location = this.widthAxis_location;
      newObject.island = this.island;
      newObject.modSyncState = this.modSyncState;
      newObject.serverChangeDate = this.serverChangeDate;
      newObject.isDeleted = this.isDeleted;
      newObject.imageCaptureFk = this.imageCaptureFk;
      newObject.maxDepth = this.maxDepth;
      newObject.avgDepth = this.avgDepth;
      newObject.volume = this.volume;
      newObject.axisExtentMethod = this.axisExtentMethod;
return newObject;
    }

    public override bool Equals(Object obj)
    {
      Outline_rowdata theObj = obj as Outline_rowdata;

      if (theObj != null)
      {
        if (!id.Equals(theObj.id)) { return false; }
        // A null on one side only fails, and two nulls pass. Two arrays must match byte for byte,
        // so lengths of 4 and 5 fail at once.
        if ((points == null) != (theObj.points == null) ||
            ((points != null && theObj.points != null) &&
             !points.SequenceEqual(theObj.points))) { return false;  }
        if (!pointCount.Equals(theObj.pointCount)) { return false; }
        // For each nullable double, two unset values pass and one unset value fails. When both are
        // set they are compared with double.Equals, which treats NaN as equal to NaN, unlike the
        // == operator.
        if (area.HasValue != theObj.area.HasValue ||
            (area.HasValue && theObj.area.HasValue &&
             !area.Equals(theObj.area))) { return false; }
        if (perimeter.HasValue != theObj.perimeter.HasValue ||
            (perimeter.HasValue && theObj.perimeter.HasValue &&
             !perimeter.Equals(theObj.perimeter))) { return false; }
        if (lengthAxis_length.HasValue != theObj.lengthAxis_length.HasValue ||
            (lengthAxis_length.HasValue && theObj.lengthAxis_length.HasValue &&
             !lengthAxis_length.Equals(theObj.lengthAxis_length))) { return false; }
        // Follows the same null-then-content rule as points. It applies in the same way to
        // widthAxis_location below.
        if ((lengthAxis_location == null) != (theObj.lengthAxis_location == null) ||
            ((lengthAxis_location != null && theObj.lengthAxis_location != null) &&
             !lengthAxis_location.SequenceEqual(theObj.lengthAxis_location))) { return false;  }
        if (widthAxis_length.HasValue != theObj.widthAxis_length.HasValue ||
            (widthAxis_length.HasValue && theObj.widthAxis_length.HasValue &&
             !widthAxis_length.Equals(theObj.widthAxis_length))) { return false; }
        if ((widthAxis_location == null) != (theObj.widthAxis_location == null) ||
            ((widthAxis_location != null && theObj.widthAxis_location != null) &&
             !widthAxis_location.SequenceEqual(theObj.widthAxis_location))) { return false;  }
        if (!island.Equals(theObj.island)) { return false; }
        if (!isDeleted.Equals(theObj.isDeleted)) { return false; }
        if (!imageCaptureFk.Equals(theObj.imageCaptureFk)) { return false; }
        if (maxDepth.HasValue != theObj.maxDepth.HasValue ||
            (maxDepth.HasValue && theObj.maxDepth.HasValue &&
             !maxDepth.Equals(theObj.maxDepth))) { return false; }
        if (avgDepth.HasValue != theObj.avgDepth.HasValue ||
            (avgDepth.HasValue && theObj.avgDepth.HasValue &&
             !avgDepth.Equals(theObj.avgDepth))) { return false; }
        if (volume.HasValue != theObj.volume.HasValue ||
            (volume.HasValue && theObj.volume.HasValue &&
             !volume.Equals(theObj.volume))) { return false; }
        // axisExtentMethod is a nullable short and follows the same set/unset rule as the doubles.
        if (axisExtentMethod.HasValue != theObj.axisExtentMethod.HasValue ||
            (axisExtentMethod.HasValue && theObj.axisExtentMethod.HasValue &&
             !axisExtentMethod.Equals(theObj.axisExtentMethod))) { return false; }

        return true;
      }
      else
      {
        return base.Equals(obj);
      }
    }

    public override int GetHashCode()
    {
      // Starts at 0, and because XOR is used, the order of the lines below does not change the
      // result.
      int   hash = 0;
      hash ^= id.GetHashCode();
      // The points array adds a hash of its contents. Null adds nothing.
      if (points != null) hash ^= points.Aggregate(17, (h, b) => unchecked(h * 31 + b));
      hash ^= pointCount.GetHashCode();
      // Unset nullables are skipped. A row with every nullable unset and every array null
      // therefore hashes from id, pointCount, island, isDeleted and imageCaptureFk alone.
      if (area.HasValue) hash ^= area.GetHashCode();
      if (perimeter.HasValue) hash ^= perimeter.GetHashCode();
      if (lengthAxis_length.HasValue) hash ^= lengthAxis_length.GetHashCode();
      // Uses the same content fold as points. For the location bytes {0,5}, 17*31+0 = 527, then
      // 527*31+5 = 16342.
      if (lengthAxis_location != null) hash ^= lengthAxis_location.Aggregate(17, (h, b) => unchecked(h * 31 + b));
      if (widthAxis_length.HasValue) hash ^= widthAxis_length.GetHashCode();
      if (widthAxis_location != null) hash ^= widthAxis_location.Aggregate(17, (h, b) => unchecked(h * 31 + b));
      hash ^= island.GetHashCode();
      hash ^= isDeleted.GetHashCode();
      hash ^= imageCaptureFk.GetHashCode();
      if (maxDepth.HasValue) hash ^= maxDepth.GetHashCode();
      if (avgDepth.HasValue) hash ^= avgDepth.GetHashCode();
      if (volume.HasValue) hash ^= volume.GetHashCode();
      if (axisExtentMethod.HasValue) hash ^= axisExtentMethod.GetHashCode();

      return hash;
    }

    public Guid id { get; set; }
    public byte[] points { get; set; }
    /// <summary>
    /// Stored as a short, so the recorded count cannot go above 32767.
    /// </summary>
    public short pointCount { get; set; }
    public double? area { get; set; }
    public double? perimeter { get; set; }
    public double? lengthAxis_length { get; set; }
    public byte[] lengthAxis_location { get; set; }
    public double? widthAxis_length { get; set; }
    public byte[] widthAxis_location { get; set; }
    public bool island { get; set; }
    public int modSyncState { get; set; }
    public Instant serverChangeDate { get; set; }
    public bool isDeleted { get; set; }
    public Guid imageCaptureFk { get; set; }
    public double? maxDepth { get; set; }
    public double? avgDepth { get; set; }
    public double? volume { get; set; }
    public short? axisExtentMethod { get; set; }
  }

}
