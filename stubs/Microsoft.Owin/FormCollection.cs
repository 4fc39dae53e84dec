// Stand-in for Microsoft.Owin (package not served): the values of a url-encoded request body.
using System.Collections.Generic;

namespace Microsoft.Owin
{
    public class FormCollection : ReadableStringCollection, IFormCollection
    {
        public FormCollection(IDictionary<string, string[]> store)
            : base(store)
        {
        }
    }
}
