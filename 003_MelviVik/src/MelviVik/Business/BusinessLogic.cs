using System;


namespace NormeDex.Business
{
    static class BusinessLogic
    {
        public static string m_DynamicUpdateFolder = BusinessLogic.GetAllUsersPublicFolder() + @"\Documents\GARRALIA\MelviVik";
        private static string m_UpdateFolder = BusinessLogic.GetAllUsersPublicFolder() + @"\Documents\GARRALIA\MelviVik\Update";
        private static string m_LoggerFolder = BusinessLogic.GetAllUsersPublicFolder() + @"\Documents\GARRALIA\MelviVik\Log";
        private static string m_ProxySettingFileName = BusinessLogic.GetAllUsersPublicFolder() + @"\Documents\GARRALIA\MelviVik\ProxyConfig.xml";

        public static string GetAllUsersPublicFolder()
        {
            if (Environment.OSVersion.Version.Major > 5)
            {
                return System.Environment.ExpandEnvironmentVariables("%PUBLIC%");
            }
            else
            {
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

        public static string p_LoggerFolder
        {
            get { return m_LoggerFolder; }
        }

        public static string p_ProxySettingFileName
        {
            get { return m_ProxySettingFileName; }
        }
    }
}
