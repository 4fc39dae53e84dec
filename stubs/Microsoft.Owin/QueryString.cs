// Stand-in for Microsoft.Owin (package not served): the escaped query string without its leading '?'.
namespace Microsoft.Owin
{
    public struct QueryString
    {
        public QueryString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        public string ToUriComponent()
        {
            return HasValue ? "?" + Value : string.Empty;
        }

        public override string ToString()
        {
            return ToUriComponent();
        }
    }
}
