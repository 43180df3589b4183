/*
 * Holds a software code enum and three long numbers for serial, license and version as get/set
 * properties. HardwareUpdateRequest creates one for its updating software, and
 * SoftwareUpdateRequest reads the code from its requesting software info.
 */
using GARRALIA.SharedClasses.Enums;


namespace GARRALIA.SharedClasses
{
    public class SoftwareInfo
    {
        #region member variables
        private SoftwareCode m_softwareCode;
        private long m_serialNo;
        private long m_licenseNo;
        private long m_versionNo;
        #endregion

        #region member properties

        public SoftwareCode softwareCode { get { return m_softwareCode; } set { m_softwareCode = value; } }
        public long serialNo { get { return m_serialNo; } set { m_serialNo = value; } }
        public long licenseNo { get { return m_licenseNo; } set { m_licenseNo = value; } }
        public long versionNo { get { return m_versionNo; } set { m_versionNo = value; } }

        #endregion
    }
}
