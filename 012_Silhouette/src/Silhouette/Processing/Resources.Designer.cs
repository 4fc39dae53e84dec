using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Silhouette.Processing
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    var temp = new ResourceManager("Silhouette.Processing.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string GaltetecCameraUnknownMarketingName
        {
            get { return ResourceManager.GetString("GaltetecCameraUnknownMarketingName", resourceCulture); }
        }

        internal static string GaltetecStarCamera3MPMarketingName
        {
            get { return ResourceManager.GetString("GaltetecStarCamera3MPMarketingName", resourceCulture); }
        }

        internal static string GaltetecStarCamera5MPMarketingName
        {
            get { return ResourceManager.GetString("GaltetecStarCamera5MPMarketingName", resourceCulture); }
        }

        internal static string GaltetecStarCameraM2MarketingName
        {
            get { return ResourceManager.GetString("GaltetecStarCameraM2MarketingName", resourceCulture); }
        }
    }
}
