/*
 * Holds one Anatomy row. The row has an optional parentId alongside text, abbreviation, level,
 * sortOrder, allowText, optional x and y coordinates, code and displayText, plus the modSyncState,
 * serverChangeDate and isDeleted fields shared with the other row classes. Construction, ToString,
 * Clone, Equals and GetHashCode follow the same pattern as those classes, with the nullable Guid
 * and ints handled through null and HasValue checks. Equality and hashing cover every field except
 * modSyncState and serverChangeDate, so rows that differ only in those two fields are equal.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using NodaTime;
    using Silhouette.DataAccess.Framework;

	public class Anatomy_rowdata : RowDataBase
	{
		public Guid id { get; set; }
		public Guid? parentId { get; set; }
		public string text { get; set; }
		public string abbreviation { get; set; }
		public int level { get; set; }
		public int sortOrder { get; set; }
		public bool allowText { get; set; }
        public int modSyncState {get ; set; }
	    public Instant serverChangeDate { get; set; }
	    public bool isDeleted {get ; set; }
		public int? xCoordinate {get; set;}
		public int? yCoordinate {get; set;}
		public string code {get; set; }
		public string displayText {get; set; }

		/// <summary>
		/// The defaults are a fresh Guid, ModSyncState.New, Instant.MinValue and isDeleted false.
		/// Every other field stays at its type default (null, 0 or false) until it is set.
		/// </summary>
		public Anatomy_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue) {}
		public Anatomy_rowdata(Guid id, int modSyncState, Instant serverChangeDate) : base()
		{
			this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
	        isDeleted = false;

		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			// Nullable and string fields use ?. so that an unset parentId or text prints an empty
			// value after its label instead of throwing.
			sb.Append(" parentId:").Append(parentId?.ToString());
			sb.Append(" text:").Append(text?.ToString());
			sb.Append(" abbreviation:").Append(abbreviation?.ToString());
			sb.Append(" level:").Append(level.ToString());
			sb.Append(" sortOrder:").Append(sortOrder.ToString());
			sb.Append(" allowText:").Append(allowText.ToString());
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());			sb.Append(" xCoordinate:").Append(xCoordinate?.ToString());
			sb.Append(" yCoordinate:").Append(yCoordinate?.ToString());			sb.Append(" code:").Append(code?.ToString());
			sb.Append(" displayText:").Append(displayText?.ToString());
			return sb.ToString();
		}

		/// <summary>
		/// Every field is a struct, a nullable struct or an immutable string, so the shallow and
		/// deep paths produce rows with the same values.
		/// </summary>
		public Anatomy_rowdata Clone(bool shallow)
		{
			if (shallow){
				return (Anatomy_rowdata)this.MemberwiseClone();}
			var result = new Anatomy_rowdata();
			result.id = id;
			result.parentId = parentId;
			result.text = text;
			result.abbreviation = abbreviation;
			result.level = level;
			result.sortOrder = sortOrder;
			result.allowText = allowText;
	        result.modSyncState = modSyncState;
	        result.serverChangeDate = serverChangeDate;
	        result.isDeleted = isDeleted;			result.xCoordinate = xCoordinate;
			result.yCoordinate = yCoordinate;			result.code = code;
			result.displayText = displayText;
			return result;
		}

        public override bool Equals(object obj)
        {
            var row = obj as Anatomy_rowdata;
            if (row == null) { return base.Equals(obj); }
            if (!this.id.Equals(row.id)) { return false; }
            // If exactly one parentId is null the rows differ. If both are null the check passes,
            // and if both have values they must be equal Guids.
            if (((this.parentId == null) != (row.parentId == null)) 
				    || this.parentId.HasValue && row.parentId.HasValue && !this.parentId.Equals(row.parentId)) { return false; }
            if (!string.Equals(this.text,row.text, StringComparison.Ordinal)) { return false; }
            if (!string.Equals(this.abbreviation,row.abbreviation, StringComparison.Ordinal)) { return false; }
            if (!this.level.Equals(row.level)) { return false; }
            if (!this.sortOrder.Equals(row.sortOrder)) { return false; }
            if (!this.allowText.Equals(row.allowText)) { return false; }
            // The coordinates use the same three-way rule: null against null passes, null against
            // 10 fails, and 10 against 12 fails.
            if (!this.isDeleted.Equals(row.isDeleted)) { return false; }            if (((xCoordinate == null) != (row.xCoordinate == null)) 				    || xCoordinate.HasValue && row.xCoordinate.HasValue && !xCoordinate.Equals(row.xCoordinate)) { return false; }
            if (((yCoordinate == null) != (row.yCoordinate == null)) 				    || yCoordinate.HasValue && row.yCoordinate.HasValue && !yCoordinate.Equals(row.yCoordinate)) { return false; }
            if (!string.Equals(this.code,row.code, StringComparison.Ordinal)) { return false; }
            if (!string.Equals(this.displayText,row.displayText, StringComparison.Ordinal)) { return false; }
            return true;
        }

		public override int GetHashCode()
		{
			int result = 0;
            result ^= this.id.GetHashCode();
			// Optional fields join the XOR only when present, so a missing value contributes the
			// same as zero. This matches Equals treating two missing values as equal.
			if (parentId.HasValue) { result ^= parentId.GetHashCode(); };
			if (text != null) { result ^= this.text.GetHashCode(); }
			if (abbreviation != null) { result ^= this.abbreviation.GetHashCode(); }
            result ^= this.level.GetHashCode();
            result ^= this.sortOrder.GetHashCode();
            result ^= this.allowText.GetHashCode();
            result ^= this.isDeleted.GetHashCode();			if (xCoordinate.HasValue) {result ^= xCoordinate.GetHashCode(); };			if (yCoordinate.HasValue) { result ^= yCoordinate.GetHashCode(); };			if (code != null) { result ^= this.code.GetHashCode(); }
			if (displayText != null) { result ^= this.displayText.GetHashCode(); }
			return result;
		}

	}
}
