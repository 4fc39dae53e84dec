namespace Silhouette.DataAccess.DataTypes
{
    /// <summary>
    /// Numeric values are sparse and may be persisted, so existing numbers must not be renumbered.
    /// </summary>
    public enum AttributeTypeDataType
    {
        File = 1,
        UserList = 2,
        CalculatedValue = 3,
        Information = 4,
        SourceList = 5,
        Integer = 56,
        DateTime = 58,
        Date = 61,
        Boolean = 104,
        Decimal = 106,
        Text = 231,
        SingleSelectList = 1000,
        MultiSelectList = 1001,
        ImageCapture = 1004,
        Unit = 1005
    }
}
