/*
 * Attribute data types keyed by their stored number. The fifteen base members use sparse values: 1
 * to 5, then 56, 58, 61, 104, 106 and 231, then 1000 onwards. The aliases reuse those numbers, so
 * an alias cannot be told apart from its base name once stored. A switch also cannot have case
 * labels for both.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum AttributeTypeDataType
    {
        File = 1,
        UserList = 2,
        CalculatedValue = 3,
        Information = 4,
        SourceList = 5,
        /// <summary>
        /// Values jump from 5 to 56 here. Because the numbers are stored, renumbering would change
        /// the meaning of existing data.
        /// </summary>
        Integer = 56,
        DateTime = 58,
        Date = 61,
        Boolean = 104,
        Decimal = 106,
        Text = 231,
        SingleSelectList = 1000,
        MultiSelectList = 1001,
        ImageCapture = 1004,
        Unit = 1005,

        // Other names the callers use for the types above: one stored number each.
        AttributeFile = File,
        /// <summary>
        /// AttributeFileList has the same value as a single AttributeFile, so list and single
        /// cannot be told apart by type.
        /// </summary>
        AttributeFileList = File,
        BinaryData = File,
        FILE = File,
        Calculation = CalculatedValue,
        Heading = Information,
        InfoNote = Information,
        Lookup = SourceList,
        NoteSource = SourceList,
        WoundAttributeDateTime = DateTime,
        WoundAttributeDate = Date,
        NoteDate = Date,
        WoundAttributeBool = Boolean,
        NoteBoolean = Boolean,
        NumberWithTenthsPrecision = Decimal,
        WoundAttributeNumeric = Decimal,
        Quantity = Decimal,
        ShortText = Text,
        LookupList = SingleSelectList,
        LookupMultiList = MultiSelectList,
        Image = ImageCapture,
        ImageList = ImageCapture,
        ImageCaptureType = ImageCapture,
        PatientImageCapture = ImageCapture,
        /// <summary>
        /// Number takes Unit's 1005, not Integer's 56 or Decimal's 106, so a value saved as Number
        /// reads back as Unit.
        /// </summary>
        Number = Unit,
        MedicalosUnit = Unit,
        UnitListType = Unit,

        // Types the callers name that stand apart from every type above.
        String = 1006,
        LongString = 1007,
        LongerString = 1008,
        WoundAttributeSentence = 1009,
        WoundAttributeShortSentence = 1010,
        WoundAttributeTime = 1011,
        RichText = 1012,
        Note = 1013,
        ImageNote = 1014,
        LookupRecommendation = 1015
    }
}
