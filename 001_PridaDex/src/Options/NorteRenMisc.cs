using System;
using System.IO;
using System.Web;

namespace PridaDex.Options
{
    /// <summary>
    /// Where the settings and data files live, for desktop and ASP.NET applications.
    /// </summary>
    public static class NorteRenMisc
    {
        /// <summary>
        /// True when running inside an ASP.NET application domain.
        /// </summary>
        public static bool IsAspNetApp()
        {
            return HttpRuntime.AppDomainAppId != null;
        }

        /// <summary>
        /// The physical root folder of the ASP.NET application.
        /// </summary>
        public static string AspNetAppRoot()
        {
            return HttpRuntime.AppDomainAppPath;
        }

        /// <summary>
        /// The user's data folder, ending with a separator so file names can be appended.
        /// </summary>
        public static string GetNorteRenDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorteRen") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The full path of a data file kept in the data folder; the folder is created when missing.
        /// </summary>
        public static string GetRealFileName(string fileName)
        {
            string folder = GetNorteRenDataFolder();
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch
            {
            }
            return folder + fileName;
        }
    }
}
