using System;
using System.IO;
using System.Reflection;
using MelviVik.Business;

namespace MelviVik.Helpers
{
    /// <summary>
    /// Helpers shared by the update screens.
    /// </summary>
    static class General
    {
        /// <summary>
        /// The program's version as one number: major * 10000 + minor * 100 + build.
        /// </summary>
        public static int GetAppVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major * 10000 + version.Minor * 100 + version.Build;
        }

        /// <summary>
        /// The folder where CHECKER firmware images are downloaded to.
        /// </summary>
        public static string GetCheckerUpdateFolder()
        {
            return Path.Combine(BusinessLogic.p_UpdateFolder, "GARRALIAChecker");
        }

        public static void CreateCheckerUpdateFolder()
        {
            Directory.CreateDirectory(GetCheckerUpdateFolder());
        }
    }
}
