// Stand-in for RazorEngine (package not served): the template service the callers create, run and dispose.
using System;

namespace RazorEngine.Templating
{
    public interface IRazorEngineService : IDisposable
    {
        /// <summary>
        /// Compiles the Razor template for the given model type and runs it on the model, returning the text it writes.
        /// </summary>
        string RunCompile(string templateSource, string name, Type modelType, object model);
    }
}
