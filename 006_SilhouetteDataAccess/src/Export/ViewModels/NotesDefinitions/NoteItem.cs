/*
 * Describes one attribute definition for the notes export and turns its settings into display
 * text. The builder fills the plain settable properties from an attribute row. The computed
 * properties derive display strings from them: a type label with an optional unit, extra
 * description lines chosen by data type, and flags that decide whether a details row is rendered.
 * The list items are kept in a fixed list that callers append to.
 */
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Export.ViewModels.NotesDefinitions
{
    public class NoteItem
    {
        public bool Active { get; set; }
        public IEnumerable<string> AdditionalDescriptions
        {
            get
            {
                // Integer and Decimal share the numeric-bounds lines, and Text gets the length
                // lines. Each read returns a new lazy sequence.
                switch (DataType)
                {
                    case AttributeTypeDataType.Integer:
                    case AttributeTypeDataType.Decimal:
                        return AdditionalDescriptionsIntegerDecimal;

                    case AttributeTypeDataType.Text:
                        return AdditionalDescriptionsText;
                }
                // All other data types give null, which HasAdditionalDescriptions reports as
                // false.
                return null;
            }
        }
        public AttributeTypeDataType DataType { get; set; }
        public string DataTypeString
        {
            get
            {
                string ret;
                switch (DataType)
                {
                    case AttributeTypeDataType.Integer: ret = "Integer"; break;
                    case AttributeTypeDataType.Date: ret = "Date"; break;
                    case AttributeTypeDataType.DateTime: ret = "Date and Time"; break;
                    case AttributeTypeDataType.Boolean: ret = "Boolean"; break;
                    case AttributeTypeDataType.Decimal: ret = "Decimal"; break;
                    case AttributeTypeDataType.Text: ret = "Text"; break;
                    case AttributeTypeDataType.SingleSelectList: ret = "List (single selection)"; break;
                    case AttributeTypeDataType.MultiSelectList: ret = "List (multiple selection)"; break;
                    case AttributeTypeDataType.ImageCapture: ret = "Image Capture"; break;
                    case AttributeTypeDataType.Unit: ret = "Unit"; break;

                    default:
                        // Enum values without an explicit label fall back to the GetReadName
                        // extension.
                        ret = DataType.GetReadName();
                        break;
                }

                // When a unit is set, it is appended in parentheses. Example: Decimal with
                // UnitString "mm" gives "Decimal (mm)".
                return !string.IsNullOrEmpty(UnitString) ? string.Format("{0} ({1})", ret, UnitString) : ret;
            }
        }
        /// <summary>
        /// This is true for numeric types even when their sequence turns out empty because no
        /// bounds are set.
        /// </summary>
        public bool HasAdditionalDescriptions { get { return AdditionalDescriptions != null; } }
        public bool HasImageValidation => ImageValidation != null;
        public bool HasListItems => ListItems.Any();
        public ImageValidation ImageValidation { get; set; }
        public List<string> ListItems => listItems;
        public decimal? MaxValue { get; set; }
        public decimal? MinValue { get; set; }
        public bool MultiLine { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// When the details row is shown, the name cell spans two rows so it sits beside that row.
        /// </summary>
        public int NameRowSpan { get { return ShowDetailsRow ? 2 : 1; } }
        public bool Persistent { get; set; }
        public bool Required { get; set; }
        /// <summary>
        /// A details row is shown for image-capture attributes, or for any attribute that has list
        /// items.
        /// </summary>
        public bool ShowDetailsRow { get { return DataType == AttributeTypeDataType.ImageCapture || ListItems.Any(); } }
        public decimal? Step { get; set; }
        public string UnitString { get; set; }
        public string ValidationErrorMessage { get; set; }
        public string VariableName { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// The list is created with the item and never replaced, so ListItems and HasListItems
        /// never see null.
        /// </summary>
        private readonly List<string> listItems = new List<string>();

        private IEnumerable<string> AdditionalDescriptionsIntegerDecimal
        {
            get
            {
                // When both bounds are set, one line is produced. With only one bound set, that
                // bound is printed as the raw decimal with default formatting. With neither set,
                // nothing is produced.
                if (MinValue.HasValue && MaxValue.HasValue)
                {
                    // A step takes priority over the bounds. Example: Min 0, Max 10, Step 0.5
                    // gives only "Interval: 0.5", while a null Step gives "Range: 0 to 10".
                    if (Step.HasValue)
                        yield return string.Format("Interval: {0:G}", (double)Step.Value, UnitString);
                    else
                        yield return string.Format("Range: {0:G} to {1:G}", (double)MinValue.Value, (double)MaxValue.Value, UnitString);
                }
                else if (MinValue.HasValue)
                    yield return string.Format("Min Value: {0}", MinValue, UnitString);
                else if (MaxValue.HasValue)
                    yield return string.Format("Max Value: {0}", MaxValue, UnitString);
            }
        }

        private IEnumerable<string> AdditionalDescriptionsText
        {
            get
            {
                // For text, MinValue and MaxValue are read as lengths with no decimals, so 5.0
                // prints as "5".
                if (MinValue.HasValue)
                    yield return string.Format("Min Length: {0:N0}", MinValue);
                if (MaxValue.HasValue)
                    yield return string.Format("Max Length: {0:N0}", MaxValue);
                // The Multi-Line line is always produced, so the text sequence is never empty.
                yield return string.Format("Multi-Line: {0}", MultiLine ? "Yes" : "No");
            }
        }
    }
}
