// Stand-in for RazorEngine (package not served): the Razor host that names the template class's base
// (TemplateBase<model type>), the methods the generated code calls, and the model directive.
using System.Web.Razor;
using System.Web.Razor.Generator;
using System.Web.Razor.Parser;

namespace RazorEngine.Compilation
{
    internal class TemplateHost : RazorEngineHost
    {
        internal TemplateHost(string modelTypeName)
            : base(new CSharpRazorCodeLanguage())
        {
            this.DefaultBaseClass = ModelTypeCodeGenerator.BaseClassFor(modelTypeName);
            this.GeneratedClassContext = new GeneratedClassContext("Execute", "Write", "WriteLiteral", "WriteTo", "WriteLiteralTo", null)
            {
                WriteAttributeMethodName = "WriteAttribute",
                WriteAttributeToMethodName = "WriteAttributeTo",
                ResolveUrlMethodName = "ResolveUrl"
            };
            this.NamespaceImports.Add("System");
            this.NamespaceImports.Add("System.Collections.Generic");
            this.NamespaceImports.Add("System.Linq");
        }

        public override ParserBase DecorateCodeParser(ParserBase incomingCodeParser)
        {
            return incomingCodeParser is CSharpCodeParser ? new ModelCodeParser() : incomingCodeParser;
        }
    }

    /// <summary>
    /// A C# parser that also reads "@model TypeName", making the template's base TemplateBase of that type.
    /// </summary>
    internal class ModelCodeParser : CSharpCodeParser
    {
        private const string ModelKeyword = "model";

        internal ModelCodeParser()
        {
            this.MapDirectives(this.ModelDirective, ModelKeyword);
        }

        private void ModelDirective()
        {
            this.AssertDirective(ModelKeyword);
            this.AcceptAndMoveNext();
            this.BaseTypeDirective(
                "The 'model' keyword must be followed by a type name on the same line.",
                typeName => new ModelTypeCodeGenerator(typeName));
        }
    }

    internal class ModelTypeCodeGenerator : SetBaseTypeCodeGenerator
    {
        internal ModelTypeCodeGenerator(string modelTypeName)
            : base(modelTypeName)
        {
        }

        internal static string BaseClassFor(string modelTypeName)
        {
            return "RazorEngine.Templating.TemplateBase<" + modelTypeName + ">";
        }

        protected override string ResolveType(CodeGeneratorContext context, string baseType)
        {
            return BaseClassFor(baseType.Trim());
        }
    }
}
