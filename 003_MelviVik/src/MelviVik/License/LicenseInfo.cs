/*
 * Holds the licence fields read from the XML document as strings. LicenseLogic has XMLLicenseInfo
 * fill one instance and then parses the serial, hardware code and update licence number as ints.
 */
namespace MelviVik.License
{
	class LicenseInfo
	{
		private string m_UpdateLicenseNr;

		public string p_UpdateLicenseNr
		{
			get { return m_UpdateLicenseNr; }
			set { m_UpdateLicenseNr = value; }
		}

		private string m_StaticLicenseNr;

		public string p_StaticLicenseNr
		{
			get { return m_StaticLicenseNr; }
			set { m_StaticLicenseNr = value; }
		}

		private string m_DynamicLicenseNr;

		public string p_DynamicLicenseNr
		{
			get { return m_DynamicLicenseNr; }
			set { m_DynamicLicenseNr = value; }
		}

		private string m_NetworkLicenseNr;

		public string p_NetworkLicenseNr
		{
			get { return m_NetworkLicenseNr; }
			set { m_NetworkLicenseNr = value; }
		}

		private string m_DevelopmentLicenseNr;

		public string p_DevelopmentLicenseNr
		{
			get { return m_DevelopmentLicenseNr; }
			set { m_DevelopmentLicenseNr = value; }
		}

		private string m_SerialNr;

		/// <summary>
		/// Must hold decimal digits that fit in an int, because the licence check converts it with
		/// Convert.ToInt32. Fewer than six characters fails the check.
		/// </summary>
		public string p_SerialNr
		{
			get { return m_SerialNr; }
			set { m_SerialNr = value; }
		}

		private string m_HardwareCode;

		public string p_HardwareCode
		{
			get { return m_HardwareCode; }
			set { m_HardwareCode = value; }
		}

		private string m_Username;

		public string p_Username
		{
			get { return m_Username; }
			set { m_Username = value; }
		}

		private string m_Company;

		public string p_Company
		{
			get { return m_Company; }
			set { m_Company = value; }
		}
	}
}
