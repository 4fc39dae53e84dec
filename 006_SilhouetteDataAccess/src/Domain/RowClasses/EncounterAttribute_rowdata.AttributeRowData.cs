/*
 * Adds write-only setters on the row that take loosely typed object values and convert them into
 * the typed id, serverChangeDate and isDeleted fields; the setters are marked SelectIgnore.
 */
using System;
using Dapper;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// Row class Attribute
	/// </summary>
	public partial class EncounterAttribute_rowdata : IAttributeRowData
	{
		[SelectIgnore]
		public object Id
		{
			set { id = Guid.Parse(value.ToString()); }
		}

		[SelectIgnore]
		public object ServerChangeDate
		{
			// The DateTime's Kind is forced to Utc without shifting the clock value, so a local
			// time is read as if it were already UTC.
			set { serverChangeDate = Instant.FromDateTimeUtc(DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc)); }
		}

		[SelectIgnore]
		public object IsDeleted
		{
			set { isDeleted = Convert.ToBoolean(value); }
		}

	}
}
