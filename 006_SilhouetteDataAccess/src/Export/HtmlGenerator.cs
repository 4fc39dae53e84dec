/*
 * Renders a model object to an HTML string through a Spark view engine whose templates come from
 * the in-memory ViewFolder. The engine is built once per generator, on first use. GenerateHtml
 * checks the export type, then ReadSparkFile builds a descriptor from the template name, creates
 * the compiled view, assigns the model and renders into a string.
 */
using System;
using System.IO;
using Spark;
using Spark.FileSystem;
using log4net;

namespace Silhouette.DataAccess.Export
{
    public class HtmlGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HtmlGenerator));
        private SparkViewEngine engine;

        private SparkViewEngine Engine
        {
            get
            {
                if (engine != null) return engine;

                var settings = new SparkSettings()
                    .SetAutomaticEncoding(true)
                    .SetDebug(false)
                    .SetPageBaseType(typeof(SparkView));

                // Constructing ViewFolder here reads both embedded templates, so they are loaded
                // on the first render rather than when the generator is created.
                engine = new SparkViewEngine(settings)
                {
                    ViewFolder = new ViewFolder()
                };
                return engine;
            }
        }

        public string GenerateHtml(object model, ExportType exportType)
        {
            if (exportType == null)
            {
                throw new ArgumentNullException(nameof(exportType));
            }

            Log.InfoFormat("Generating email from template: '{0}'", exportType);
            return this.ReadSparkFile(exportType, model);
        }

        private string ReadSparkFile(ExportType exportType, object model)
        {
            var descriptor = new SparkViewDescriptor().AddTemplate(exportType);
            var siteView = (SparkView)Engine.CreateInstance(descriptor);
            siteView.Model = model;
            using (var writer = new StringWriter())
            {
                siteView.RenderView(writer);
                return writer.ToString();
            }
        }
    }
}
