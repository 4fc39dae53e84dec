// ReSharper disable CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    public static class AttributeTypeDataTypeExtensions
    {
        /// <summary>
        /// Returns whether the data type is a select list, whose values must
        /// not contain duplicate values. You can see the list of all attribute types <see cref="AttributeTypeDataType"/>
        /// </summary>
        public static bool IsSelectList(this AttributeTypeDataType dataType)
        {
            // Only the single and multi select list types count; every other data type returns
            // false.
            return dataType == AttributeTypeDataType.SingleSelectList ||
                   dataType == AttributeTypeDataType.MultiSelectList;
        }

        public static bool IncludeInOutput(this AttributeTypeDataType dataType)
        {
            // Every type except Information is included, so any newly added type is included by
            // default.
            return dataType != AttributeTypeDataType.Information;
        }
    }
}
