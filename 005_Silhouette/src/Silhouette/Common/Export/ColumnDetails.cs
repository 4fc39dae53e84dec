/*
 * Describes one export column by title, data type, optional description, text length and decimal
 * places, all fixed at construction. A DecimalPlaces value of -1 means none were given, and the
 * exporters choose their own default.
 */
using System;

namespace Silhouette.Common.Export
{
	public struct ColumnDetails
	{
		public const int NoLength = 0;

		public string Title { get; private set; }

		public string Description { get; private set; }

		public ColumnDataType DataType { get; private set; }

		public int DecimalPlaces { get; private set; }

		public int Length { get; private set; }

		public ColumnDetails(string title, ColumnDataType dataType, string description = null, int length = NoLength)
			: this()
		{
			if (length < 0)
				throw new ArgumentOutOfRangeException("length");

			Title = title;
			DataType = dataType;
			DecimalPlaces = -1;
			Description = description;
			Length = length;
		}

		/// <summary>
		/// This overload leaves Length at NoLength and does no range check on decimalPlaces.
		/// </summary>
		public ColumnDetails(string title, ColumnDataType dataType, int decimalPlaces, string description)
			: this()
		{
			Title = title;
			DataType = dataType;
			DecimalPlaces = decimalPlaces;
			Description = description;
		}
	}
}
