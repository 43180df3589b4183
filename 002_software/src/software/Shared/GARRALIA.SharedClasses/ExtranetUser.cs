/*
 * Holds one extranet user account as plain get/set properties: an id, a user group enum, username,
 * password and a debug flag. ExtranetContact.LoadFromExtranetXml fills only the id, username and
 * group, so the password and debug flag keep their defaults of null and false unless set
 * elsewhere.
 */
using GARRALIA.SharedClasses.Enums;

namespace GARRALIA.SharedClasses
{
    public class ExtranetUser
    {
        #region constructor

        public ExtranetUser()
        {

        }

        #endregion

        #region local member variables

        private int m_Id;
        ExtranetUserGroup m_UserGroup;
        string m_Username;
        string m_Password;
        bool m_CanDebug;

        #endregion


        #region getter/setter

        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public ExtranetUserGroup UserGroup
        {
            get { return m_UserGroup; }
            set { m_UserGroup = value; }
        }

        public string Username
        {
            get { return m_Username; }
            set { m_Username = value; }
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public bool CanDebug
        {
            get { return m_CanDebug; }
            set { m_CanDebug = value; }
        }

        #endregion
    }
}
