/*
 * Holds one fiducial mark found in an image capture: two edge points, a center point as doubles,
 * an opaque byte array of points, a sync state, a soft-delete flag and a server change instant.
 * Equals checks the id, the capture key, all six coordinates, the points bytes and isDeleted, and
 * skips modSyncState and serverChangeDate. GetHashCode mixes the same set, folding the byte array
 * by content, so rows holding separate arrays with equal bytes stay equal and hash alike. Clone
 * offers a memberwise copy or a property copy through the parameterless constructor.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class DetectedFiducial_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public System.Guid imageCaptureFk { get; set; }
		public System.Double edge1X { get; set; }
		public System.Double edge1Y { get; set; }
		public System.Double edge2X { get; set; }
		public System.Double edge2Y { get; set; }
		public System.Double centerX { get; set; }
		public System.Double centerY { get; set; }
		/// <summary>
		/// The bytes are kept as given and never parsed here; null and an empty array are different
		/// states to Equals and to the hash.
		/// </summary>
		public System.Byte[] points { get; set; }
		public System.Int32 modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public System.Boolean isDeleted { get; set; }

		/// <summary>
		/// Defaults to modSyncState 2, a new id and Instant.MinValue; all coordinates start at 0.0
		/// and points starts null.
		/// </summary>
		public DetectedFiducial_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
		{
			return;
		}

		public DetectedFiducial_rowdata(System.Guid id, System.Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			
			isDeleted = false;
		}

		/// <summary>
		/// points is printed via Array.ToString, which shows the type name rather than the bytes;
		/// a null points appends nothing.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" imageCaptureFk:").Append(this.imageCaptureFk.ToString());
			// Double.ToString uses the current culture, so on some settings 1.5 prints as "1,5".
			buffer.Append(" edge1X:").Append(this.edge1X.ToString());
			buffer.Append(" edge1Y:").Append(this.edge1Y.ToString());
			buffer.Append(" edge2X:").Append(this.edge2X.ToString());
			buffer.Append(" edge2Y:").Append(this.edge2Y.ToString());
			buffer.Append(" centerX:").Append(this.centerX.ToString());
			buffer.Append(" centerY:").Append(this.centerY.ToString());
			buffer.Append(" points:").Append(this.points?.ToString());
			buffer.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buffer.Append(" isDeleted:").Append(this.isDeleted.ToString());
			
			return buffer.ToString();
		}

		public DetectedFiducial_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (DetectedFiducial_rowdata)this.MemberwiseClone();
			}
			
			DetectedFiducial_rowdata clone = new DetectedFiducial_rowdata();
			
			clone.id = this.id;
			clone.imageCaptureFk = this.imageCaptureFk;
			clone.edge1X = this.edge1X;
			clone.edge1Y = this.edge1Y;
			clone.edge2X = this.edge2X;
			clone.edge2Y = this.edge2Y;
			clone.centerX = this.centerX;
			clone.centerY = this.centerY;
			// Only the array reference is assigned, so the clone and this row hold the same array,
			// and writing a byte through one is seen through the other.
			clone.points = this.points;
			clone.modSyncState = this.modSyncState;
			clone.serverChangeDate = this.serverChangeDate;
			clone.isDeleted = this.isDeleted;
			
			return clone;
		}

		public override bool Equals(object obj)
		{
			if(obj is DetectedFiducial_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			DetectedFiducial_rowdata target = (DetectedFiducial_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			if(this.imageCaptureFk.Equals(target.imageCaptureFk) == false)
				return false;
			
			// Double.Equals treats NaN as equal to NaN, unlike ==, so two rows with a NaN
			// coordinate in the same place still compare equal.
			if(this.edge1X.Equals(target.edge1X) == false)
				return false;
			
			if(this.edge1Y.Equals(target.edge1Y) == false)
				return false;
			
			if(this.edge2X.Equals(target.edge2X) == false)
				return false;
			
			if(this.edge2Y.Equals(target.edge2Y) == false)
				return false;
			
			if(this.centerX.Equals(target.centerX) == false)
				return false;
			
			if(this.centerY.Equals(target.centerY) == false)
				return false;
			
			// Null on one side only is a mismatch; with both null the check passes; with both set
			// SequenceEqual compares length and each byte in order.
			if((this.points == null) != (target.points == null))	
				return false;
			else if(this.points != null && target.points != null &&
					this.points.SequenceEqual(target.points) == false)
				return false;
			
			if(this.isDeleted.Equals(target.isDeleted) == false)
				return false;
			
			return true;
		}

		/// <summary>
		/// The points hash uses the array contents, so two rows with equal bytes in different
		/// arrays compare equal and hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 0;
			
			hash ^= this.id.GetHashCode();
			hash ^= this.imageCaptureFk.GetHashCode();
			hash ^= this.edge1X.GetHashCode();
			hash ^= this.edge1Y.GetHashCode();
			hash ^= this.edge2X.GetHashCode();
			hash ^= this.edge2Y.GetHashCode();
			hash ^= this.centerX.GetHashCode();
			hash ^= this.centerY.GetHashCode();
			if(this.points != null)
				hash ^= this.points.Aggregate(17, (h, b) => unchecked(h * 31 + b));
			hash ^= this.isDeleted.GetHashCode();
			
			return hash;
		}
	}
}
