// Stand-in for RazorEngine (package not served): turns a Razor template into a template class. The
// Razor parser of Microsoft.AspNet.Razor generates the class, deriving from TemplateBase<model type>,
// and the framework's C# compiler (CodeDom; on Mono, mcs) compiles it against the assemblies loaded.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Razor;
using Microsoft.CSharp;

namespace RazorEngine.Compilation
{
    internal static class RazorCompiler
    {
        internal const string TemplateNamespace = "RazorEngine.Dynamic";

        internal static Type Compile(string templateSource, Type modelType)
        {
            var className = "Template_" + Guid.NewGuid().ToString("N");
            var host = new TemplateHost(TypeNames.CSharpName(modelType));
            var engine = new RazorTemplateEngine(host);

            GeneratorResults generated;
            using (var reader = new StringReader(templateSource))
            {
                generated = engine.GenerateCode(reader, className, TemplateNamespace, null);
            }

            if (!generated.Success)
            {
                throw new InvalidOperationException(
                    "Unable to parse the template: "
                    + string.Join(Environment.NewLine, generated.ParserErrors.Select(e => $"line {e.Location.LineIndex + 1}: {e.Message}")));
            }

            var parameters = new CompilerParameters
            {
                GenerateInMemory = true,
                GenerateExecutable = false,
                IncludeDebugInformation = false
            };
            parameters.ReferencedAssemblies.AddRange(References(modelType).ToArray());

            using (var provider = new CSharpCodeProvider())
            {
                var compiled = provider.CompileAssemblyFromDom(parameters, generated.GeneratedCode);
                compiled.TempFiles.Delete();
                var errors = compiled.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                if (errors.Any())
                {
                    throw new InvalidOperationException(
                        "Unable to compile the template: "
                        + string.Join(Environment.NewLine, errors.Select(e => e.ErrorNumber + ": " + e.ErrorText)));
                }

                return compiled.CompiledAssembly.GetType(TemplateNamespace + "." + className, true);
            }
        }

        /// <summary>
        /// The template may use any type of the model's assembly, the assemblies it references and those
        /// already loaded, one file per assembly name.
        /// </summary>
        private static IEnumerable<string> References(Type modelType)
        {
            var assemblies = new List<Assembly> { typeof(RazorCompiler).Assembly, modelType.Assembly };
            foreach (var name in modelType.Assembly.GetReferencedAssemblies())
            {
                try
                {
                    assemblies.Add(Assembly.Load(name));
                }
                catch (IOException)
                {
                    // A reference that can't be found can't be used by the template either.
                }
            }

            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());

            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in assemblies)
            {
                if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location) || !names.Add(assembly.GetName().Name))
                {
                    continue;
                }

                yield return assembly.Location;
            }
        }
    }
}
