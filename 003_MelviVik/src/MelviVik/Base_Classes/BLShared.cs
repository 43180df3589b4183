/*
 * Keeps the program-wide culture choices in static fields and passes the public folder lookup
 * through to BusinessLogic.
 */
using System.Globalization;
using MelviVik.Business;

namespace MelviVik.Base_Classes
{
    /// <summary>
    /// Settings shared by the business logic of all screens.
    /// </summary>
    static class BLShared
    {
        /// <summary>
        /// Both fields are captured once, when the class is first used. Later changes to the
        /// thread's cultures do not reach them, and the setters do not change the thread's
        /// cultures.
        /// </summary>
        private static CultureInfo m_CurrentCulture = CultureInfo.CurrentCulture;
        private static CultureInfo m_CurrentUICulture = CultureInfo.CurrentUICulture;

        public static CultureInfo DefaultCulture
        {
            // This value is read fresh on each call. It is the installed UI culture and does not
            // depend on the two settable values.
            get { return CultureInfo.InstalledUICulture; }
        }

        public static CultureInfo CurrentCulture
        {
            get { return m_CurrentCulture; }
            set { m_CurrentCulture = value; }
        }

        public static CultureInfo CurrentUICulture
        {
            get { return m_CurrentUICulture; }
            set { m_CurrentUICulture = value; }
        }

        public static string GetAllUsersPublicFolder()
        {
            return BusinessLogic.GetAllUsersPublicFolder();
        }
    }
}
