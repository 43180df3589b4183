/*
 * Carries the requesting software's information for an update request. The constructor fills it
 * with a new SoftwareInfo, so the property is never null unless a caller assigns null.
 */
namespace GARRALIA.SharedClasses
{
    public class UpdateRequest
    {
        #region local variables

        private SoftwareInfo m_requestingSoftwareInfo;

        #endregion

        #region constructor

        public UpdateRequest()
        {
            m_requestingSoftwareInfo = new SoftwareInfo();
        }

        #endregion

        #region property setter/getter

        public SoftwareInfo requestingSoftwareInfo { get { return m_requestingSoftwareInfo; } set { m_requestingSoftwareInfo = value; } }

        #endregion
    }
}
