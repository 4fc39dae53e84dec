/*
 * Loads Spark template files compiled into this assembly as manifest resources and returns their
 * raw bytes. The resource name is the Export.Templates namespace prefix plus the ExportType's
 * template name.
 */
using System.IO;
using System.Reflection;

namespace Silhouette.DataAccess.Export
{
    public static class EmbeddedTemplates
    {
        public static byte[] GetTemplateContents(ExportType path)
        {
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("Silhouette.DataAccess.Export.Templates." + path))
            {
                // Returns null when no resource of that name exists, because
                // GetManifestResourceStream yields null in that case.
                return resource?.ReadFully();
            }
        }

        private static byte[] ReadFully(this Stream resource)
        {
            const int bufferSize = 16 * 1024; // 16KB
            var buffer = new byte[bufferSize];
            using (var memoryStream = new MemoryStream())
            {
                int count;
                while ((count = resource.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memoryStream.Write(buffer, 0, count);
                }
                return memoryStream.ToArray();
            }
        }
    }
}
