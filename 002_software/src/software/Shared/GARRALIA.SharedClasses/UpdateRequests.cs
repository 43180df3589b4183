/*
 * Defines two UpdateRequest kinds, each exposing a software code that is not serialized to XML.
 */
using GARRALIA.SharedClasses.Enums;

namespace GARRALIA.SharedClasses
{
    public class HardwareUpdateRequest : UpdateRequest
    {
        #region local variables

        private GARRALIADeviceInfo                                           m_deviceInfo;
        private SoftwareInfo                                            m_updatingSoftwareInfo;

        #endregion

        #region constructor
        
        /// <summary>
        /// Creates the updating software info but leaves deviceInfo null until it is assigned, so
        /// softwareCode throws NullReferenceException if read before then.
        /// </summary>
        public HardwareUpdateRequest()
        {
            m_updatingSoftwareInfo = new SoftwareInfo();
        }

        #endregion
        #region property setter/getter

        /// <summary>
        /// The Order values make deviceInfo serialize before updatingSoftwareInfo.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( Order = 0 )]
        public GARRALIADeviceInfo deviceInfo { get { return m_deviceInfo; } set { m_deviceInfo = value; } }

        [System.Xml.Serialization.XmlElementAttribute( Order = 1 )]
        public SoftwareInfo updatingSoftwareInfo { get { return m_updatingSoftwareInfo; } set { m_updatingSoftwareInfo = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public SoftwareCode softwareCode { get { return m_deviceInfo.softwareCode; } }

        #endregion
    }

    public class SoftwareUpdateRequest : UpdateRequest
    {
        /// <summary>
        /// Reads the code through the inherited requestingSoftwareInfo, so it throws if that is
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public SoftwareCode softwareCode { get { return requestingSoftwareInfo.softwareCode; } }
    }
}
