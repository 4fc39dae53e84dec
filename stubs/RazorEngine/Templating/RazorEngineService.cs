// Stand-in for RazorEngine (package not served): parses a Razor template with the Razor parser of
// Microsoft.AspNet.Razor, compiles the generated class with the framework's C# compiler (CodeDom) and
// runs it on the model.
using System;
using RazorEngine.Compilation;

namespace RazorEngine.Templating
{
    public class RazorEngineService : IRazorEngineService
    {
        private RazorEngineService()
        {
        }

        public static IRazorEngineService Create()
        {
            return new RazorEngineService();
        }

        public string RunCompile(string templateSource, string name, Type modelType, object model)
        {
            if (templateSource == null)
            {
                throw new ArgumentNullException(nameof(templateSource));
            }

            var templateType = RazorCompiler.Compile(templateSource, modelType ?? typeof(object));
            var template = (TemplateBase)Activator.CreateInstance(templateType);
            return template.Run(model);
        }

        public void Dispose()
        {
        }
    }
}
