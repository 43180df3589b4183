/*
 * Builds, once when the class is first used, the set of folder and file paths the application uses
 * for updates, backups, logs and its proxy and options XML files. Every path sits under one base
 * folder inside the shared public profile, and read-only properties hand each path out.
 */
using System;
using System.IO;


namespace MelviVik.Business
{
    static class BusinessLogic
    {
        /// <summary>
        /// Static field initializers run in the order they are written, so this base must stay
        /// above the paths combined from it. It is public and not readonly, but assigning it later
        /// does not change the paths already combined below.
        /// </summary>
        public static string m_DynamicUpdateFolder = Path.Combine(BusinessLogic.GetAllUsersPublicFolder(), "Documents", "GARRALIA", "MelviVik");
        private static string m_UpdateFolder = Path.Combine(m_DynamicUpdateFolder, "Update");
        private static string m_BackupFolder = Path.Combine(m_DynamicUpdateFolder, "Backup");
        private static string m_LoggerFolder = Path.Combine(m_DynamicUpdateFolder, "Log");
        private static string m_ProxySettingFileName = Path.Combine(m_DynamicUpdateFolder, "ProxyConfig.xml");
        private static string m_OptionsSettingFileName = Path.Combine(m_DynamicUpdateFolder, "OptionsConfig.xml");

        public static string GetAllUsersPublicFolder()
        {
            // A major version above 5 means Vista or later. There the PUBLIC variable is used, and
            // the current user's profile is used when PUBLIC is unset.
            if (Environment.OSVersion.Version.Major > 5)
            {
                return System.Environment.GetEnvironmentVariable("PUBLIC") ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            }
            else
            {
                // On older systems the all-users profile variable is expanded instead; if it is
                // undefined, ExpandEnvironmentVariables returns the text unchanged.
                return System.Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%");
            }
        }

        public static string p_DynamicUpdateFolder
        {
            get { return m_DynamicUpdateFolder; }
        }

        public static string p_UpdateFolder
        {
            get { return m_UpdateFolder; }
        }

        public static string p_BackupFolder
        {
            get { return m_BackupFolder; }
        }

        public static string p_LoggerFolder
        {
            get { return m_LoggerFolder; }
        }

        public static string p_ProxySettingFileName
        {
            get { return m_ProxySettingFileName; }
        }

        public static string p_OptionsSettingFileName
        {
            get { return m_OptionsSettingFileName; }
        }
    }
}
