// Stand-in for the Spark view engine (package not served): makes a view of the page base type
// for a template read from the view folder. The view renders the plain template language that
// SparkTemplate describes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Spark.FileSystem;

namespace Spark
{
    public class SparkViewEngine
    {
        private static ModuleBuilder module;
        private readonly SparkSettings settings;

        public SparkViewEngine(SparkSettings settings)
        {
            this.settings = settings ?? new SparkSettings();
        }

        public IViewFolder ViewFolder { get; set; }

        public object CreateInstance(SparkViewDescriptor descriptor)
        {
            if (descriptor == null) throw new ArgumentNullException(nameof(descriptor));
            if (ViewFolder == null) throw new InvalidOperationException("No view folder is set.");

            string templateName = descriptor.Templates.FirstOrDefault()
                ?? throw new ArgumentException("The descriptor names no template.", nameof(descriptor));
            IViewFile file = ViewFolder.GetViewSource(templateName);

            string source;
            using (var reader = new StreamReader(file.OpenViewStream(), Encoding.UTF8))
            {
                source = reader.ReadToEnd();
            }

            var view = (AbstractSparkView)Activator.CreateInstance(ConcreteType(settings.PageBaseType));
            view.Template = SparkTemplate.Parse(source);
            view.AutomaticEncoding = settings.AutomaticEncoding;
            return view;
        }

        /// <summary>
        /// The page base type may be abstract, as a compiled view's base is: a type derived from
        /// it with nothing added is made to instantiate it.
        /// </summary>
        private static Type ConcreteType(Type pageBaseType)
        {
            if (!typeof(AbstractSparkView).IsAssignableFrom(pageBaseType))
            {
                throw new InvalidOperationException("The page base type must derive from AbstractSparkView.");
            }

            if (!pageBaseType.IsAbstract)
            {
                return pageBaseType;
            }

            lock (typeof(SparkViewEngine))
            {
                if (module == null)
                {
                    AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("SparkViews"), AssemblyBuilderAccess.Run);
                    module = assembly.DefineDynamicModule("SparkViews");
                }

                TypeBuilder type = module.DefineType("View_" + Guid.NewGuid().ToString("N"), TypeAttributes.Public | TypeAttributes.Class, pageBaseType);
                type.DefineDefaultConstructor(MethodAttributes.Public);
                return type.CreateType();
            }
        }
    }
}
