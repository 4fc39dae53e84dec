using System;
using Dapper;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// Row class Attribute
	/// </summary>
	public class EncounterAttribute_rowdata : IAttributeRowData
	{
		/// <summary>
		/// Property for id
		/// </summary>
		public Guid id { get; set; }

		/// <summary>
		/// Write-only setter so a raw database value of any type can be assigned; it parses the
		/// value's text, so a null value throws rather than leaving id empty.
		/// </summary>
		[SelectIgnore]
		public object Id
		{
			set { id = Guid.Parse(value.ToString()); }
		}

		/// <summary>
		/// Property for serverChangeDate
		/// </summary>
		public Instant serverChangeDate { get; set; }

		[SelectIgnore]
		public object ServerChangeDate
		{
			// The stored DateTime is relabelled as UTC without shifting it, so the column must
			// already hold UTC; a null value fails the cast.
			set { serverChangeDate = Instant.FromDateTimeUtc(DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc)); }
		}

		/// <summary>
		/// Property for modSyncState
		/// </summary>
		public string modSyncState { get; set; }

		/// <summary>
		/// Property for isDeleted
		/// </summary>
		public bool isDeleted { get; set; }

		[SelectIgnore]
		public object IsDeleted
		{
			// Accepts whatever type the database returns for the flag, such as bool or an integer,
			// where any non-zero number reads as true.
			set { isDeleted = Convert.ToBoolean(value); }
		}

		/// <summary>
		/// Property for encounterFk
		/// </summary>
		public Guid encounterFk { get; set; }

		/// <summary>
		/// Property for attributeTypeFk
		/// </summary>
		public Guid attributeTypeFk { get; set; }

		/// <summary>
		/// Property for value
		/// </summary>
		public string value { get; set; }
	}
}
