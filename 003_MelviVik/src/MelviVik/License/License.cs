/*
 * Decides whether an update licence is active. It reads the licence parameters from an XML
 * document, compares the stored hardware code with one computed on this machine, and verifies the
 * update licence number against the serial and hardware code. The result, serial and accepted
 * licence number go into static fields, so all instances and the static properties share the
 * outcome of the latest check. Constructors can run the check at once, and CheckActiveLicence then
 * returns the stored result without reading the document again.
 */
using System;
using SingletonLogger.Logger;
using MelviVik.XML;
namespace MelviVik.License
{

	public class LicenseLogic
	{
		#region Member Vars
		private static int m_serial;
		/// <summary>
		/// Result of the most recent CheckForValidLicence call, shared by all instances; it can
		/// also be overwritten from outside through p_UpdateLicence.
		/// </summary>
		private static bool m_updateLicence;
		private static System.String m_serialNumber;
		private static System.String m_updateLicenceNumber;
		/// <summary>
		/// Per-instance document path; while it stays empty, XMLLicenseInfo is built with its
		/// parameterless constructor.
		/// </summary>
		private System.String m_fullFileName = System.String.Empty;
		#endregion

		#region Properties
		public static bool p_UpdateLicence
		{
			get
			{
				return m_updateLicence;
			}
			set
			{
				m_updateLicence = value;
			}
		}

		public static int p_Serial
		{
			get
			{
				return m_serial;
			}
		}

		public static System.String p_SerialNumber
		{
			get
			{
				return m_serialNumber;
			}
		}

		public static System.String p_UpdateLicenceNumber
		{
			get
			{
				return m_updateLicenceNumber;
			}
		}
		#endregion

		#region Public functions

		/// <summary>
		/// Passing false skips the check, so the static state from any earlier check stays as it
		/// was.
		/// </summary>
		public LicenseLogic(bool checkLicence)
		{

			if (checkLicence == true)
				CheckForValidLicence();
		}


		public LicenseLogic(string fullFileName)
		{
			m_fullFileName = fullFileName;
			CheckForValidLicence();
		}

		public LicenseLogic()
		{
			CheckForValidLicence();
		}

		/// <summary>
		/// This function is used to return the earlier determined status of the license file.
		/// </summary>
		/// <returns></returns>
		public bool CheckActiveLicence()
		{
			return m_updateLicence;
		}

		public bool CheckForValidLicence()
		{
			// Cleared first so that every early return or caught exception leaves the result
			// false.
			m_updateLicence = false;

			try
			{
				int numSerial = 0;
				int numHardwareCode = 0;
				int numGARRALIAOneLicence;
				int numHardwarecode;
				LicenseEncrypt YLE = new LicenseEncrypt();
				LicenseInfo LI = new LicenseInfo();
				XMLLicenseInfo XMLLI;

				if (m_fullFileName != System.String.Empty)
				{
					XMLLI = new XMLLicenseInfo(m_fullFileName);
				}
				else
				{
					XMLLI = new XMLLicenseInfo();
				}
				XMLLI.OpenDocument();

				XMLLI.LoadLicenceParameters(ref LI);

				// The two conditions together reduce to a length below six, so a shorter hardware
				// code fails here without a log entry. A null value throws instead, and the outer
				// catch logs that exception.
				if (LI.p_HardwareCode.Length < 6 && LI.p_HardwareCode.Length <= 9)
				{
					return false;
				}
				else
				{
					if (LI.p_SerialNr.Length < 6 && LI.p_SerialNr.Length <= 9)
					{
						return false;
					}
					else
					{
						// Convert.ToInt32 throws on text that is not an int, which leads to the
						// outer catch and a false result. The serial is stored before the hardware
						// comparison, so it is set even when the hardware code later does not
						// match.
						numSerial = Convert.ToInt32(LI.p_SerialNr);
						m_serial = numSerial;
						m_serialNumber = numSerial.ToString();
						numHardwareCode = Convert.ToInt32(LI.p_HardwareCode);

						LicenseEncrypt LE = new LicenseEncrypt();
						LE.GenerateHardwareCode(out numHardwarecode);

						// A mismatch leaves the result false and writes nothing to the log.
						if (numHardwarecode == numHardwareCode)
						{
							// Exceptions from reading or parsing the update licence are swallowed
							// here, so an absent or malformed update licence just leaves the
							// result false.
							try
							{
								XMLLI.LoadUpdateLicenceParameters(ref LI);

								numGARRALIAOneLicence = Convert.ToInt32(LI.p_UpdateLicenseNr);
								m_updateLicence = YLE.VerifyUpdateLicenceCode(numSerial, numHardwareCode, numGARRALIAOneLicence);

								if (m_updateLicence == true)
								{
									m_updateLicenceNumber = numGARRALIAOneLicence.ToString();
								}
							}
							catch
							{
							}
						}
					}
				}
			}
			catch (Exception E)
			{
				Log.Instance.LogMsg("Error during license check: " + E.Message, Log.Level.CRITICAL);
				Log.Instance.LogMsg("Unknown license", Log.Level.INFO);
			}
			if (m_updateLicence == true)
			{
				Log.Instance.LogMsg("Update license", Log.Level.INFO);
			}

			return m_updateLicence;
		}

		/// <summary>
		/// There is no exception handling here, so errors from opening or reading the document
		/// reach the caller.
		/// </summary>
		public void LoadUserInfo(ref string username, ref string company)
		{
			XMLLicenseInfo XMLLI = new XMLLicenseInfo();
			LicenseInfo LI = new LicenseInfo();
			XMLLI.OpenDocument();
			XMLLI.LoadLicenceParameters(ref LI);

			username = LI.p_Username;
			company = LI.p_Company;

		}

		public System.String LoadUserLicenceString()
		{
			System.String licenceString = System.String.Empty;
			try
			{
				XMLLicenseInfo XMLLI = new XMLLicenseInfo();
				LicenseInfo LI = new LicenseInfo();
				XMLLI.OpenDocument();
				XMLLI.LoadLicenceParameters(ref LI);

				// The company takes precedence over the username. A null field throws and is
				// logged as a warning, and then the empty string is returned.
				if (LI.p_Company.Length > 0)
				{
					return LI.p_Company;
				}
				else if (LI.p_Username.Length > 0)
				{
					return LI.p_Username;
				}
			}
			catch (Exception ex)
			{
				Log.Instance.LogMsg("Could not load user licence information: " + ex.Message, Log.Level.WARNING);
			}
			return licenceString;
		}
		#endregion //Public functions


	}
}
