/*
 * Holds one license record as nine string values: five license numbers, a serial number, a
 * hardware code, a user name and a company. Each property reads and writes its own backing field
 * directly, with no checks or conversion, so any value that was never set stays null.
 */
using System;

namespace NormeDex.License
{
    /// <summary>
    /// Has no access modifier, so it is internal and can be used only inside this assembly.
    /// </summary>
    class LicenseInfo
    {
        /// <summary>
        /// Each field is written only through its matching p_ property, so the property and its
        /// field always hold the same value.
        /// </summary>
        private String m_UpdateLicenseNr;
        private String m_StaticLicenseNr;
        private String m_DynamicLicenseNr;
        private String m_DevelopmentLicenseNr;
        private String m_NetworkLicenseNr;
        private String m_SerialNr;
        private String m_HardwareCode;
        private String m_Username;
        private String m_Company;

        public string p_UpdateLicenseNr
        {
            get { return m_UpdateLicenseNr; }
            set { m_UpdateLicenseNr = value; }
        }

        public string p_StaticLicenseNr
        {
            get { return m_StaticLicenseNr; }
            set { m_StaticLicenseNr = value; }
        }

        public string p_DynamicLicenseNr
        {
            get { return m_DynamicLicenseNr; }
            set { m_DynamicLicenseNr = value; }
        }

        public string p_NetworkLicenseNr
        {
            get { return m_NetworkLicenseNr; }
            set { m_NetworkLicenseNr = value; }
        }

        public string p_DevelopmentLicenseNr
        {
            get { return m_DevelopmentLicenseNr; }
            set { m_DevelopmentLicenseNr = value; }
        }

        public string p_SerialNr
        {
            get { return m_SerialNr; }
            set { m_SerialNr = value; }
        }

        public string p_HardwareCode
        {
            get { return m_HardwareCode; }
            set { m_HardwareCode = value; }
        }

        public string p_Username
        {
            get { return m_Username; }
            set { m_Username = value; }
        }

        public string p_Company
        {
            get { return m_Company; }
            set { m_Company = value; }
        }
    }
}
