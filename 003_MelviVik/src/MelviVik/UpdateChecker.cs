/*
 * Holds the state of UpdateChecker, which finds a checker device on a serial port, keeps polling
 * it, looks its PCB and device up on the Extranet and flashes new firmware. The fields are shared
 * by all the class's methods. Scanning fills m_deviceInfo and the identity strings. The polling
 * thread and UpdateFirmware coordinate through m_pollLock, waitUpdateFinish and waitScan.
 * ChangeProgressBar reports progress to whatever OnlineMode is held in online.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace MelviVik
{
    public partial class UpdateChecker
    {
        #region Constants
        private const int CURRENT_CENTURY = 2000;
        /// <summary>
        /// A concatenated firmware number below this marks the device as old firmware, which
        /// selects the old data layout for reads and writes.
        /// </summary>
        private const int OLD_FIRMWARE_VERSION = 400;
        /// <summary>
        /// For builds below this, the read major and minor versions are replaced by 3 and 1 before
        /// the version is composed.
        /// </summary>
        private const int OLD_UPDATE_FIRMWARE_VERSION = 480;
        /// <summary>
        /// Equipment number that LookupDeviceInfo treats as an unregistered factory placeholder.
        /// </summary>
        private const int FACTORY_EQUIPMENT_NO = 549999999;
        #endregion


        #region Private members
        private GARRALIA.SharedClasses.GARRALIADeviceInfo m_deviceInfo;
        private GARRALIA.SharedClasses.GARRALIADeviceInfo m_devInfoExtranet;

        private WebserviceInterface.ExtranetProxy m_Extranet;
        private GARRALIA.SharedClasses.ExtranetResponse m_deviceInfoExtranetResponse = null;

        CheckerCommunication m_checkerCommunication;

        private bool m_oldFirmware;
        private bool m_pcbRegistred;
        private bool m_deviceRegistred;
        private bool m_deviceChecker = false;
        #endregion

        #region Public members
        /// <summary>
        /// True while the checker is identified and its last ping succeeded; Scan, PollConnection
        /// and CheckConnection set it.
        /// </summary>
        public bool DeviceChecker { get { return m_deviceChecker;} }

        #endregion
    }
    public partial class UpdateChecker
    {
        #region Private Members
        private int m_checkerFirmwareVersion = 0;

        private string m_firmware;
        private string m_batchNo;
        private string m_batchMonth;
        private string m_batchYear;
        private string m_pcbNo;
        private string _pcbSerialId;
        private string m_serialID;
        private string m_issue;
        private string m_eqNum;
        private string m_assignedCompanyID;
        private string m_deviceComment;
        private string m_dealerPoNo;
        private string m_GARRALIAOrderNo;

        List<string> listPortCom;
        Thread UpdateThread;
        private int m_Progress;
        #endregion

        #region Method
        private string APPNAME = "NormeDex";
        private string m_CustomLicenseFilePath = "";

        public delegate void Connection(bool isConnected);
        #endregion
    }
 
    public partial class UpdateChecker
    {
        #region Private members
        MelviVik.TALLALIN.OnlineMode online = null;
        MelviVik.TALLALIN.GARRALIA270UserControl uc;
        Connection connectionChecker = null;

        private bool threadIsStart = false;
        /// <summary>
        /// Held for one polling pass at a time, so UpdateFirmware can only set waitUpdateFinish
        /// between passes.
        /// </summary>
        private readonly object m_pollLock = new object();
        #endregion

        #region Public members
        /// <summary>
        /// Set by UpdateFirmware for the whole update, so PollConnection neither pings nor rescans
        /// meanwhile.
        /// </summary>
        public bool waitUpdateFinish = false;
        public int valueProgressbar = 0;
        private bool waitScan = false;
        #endregion
    }

    public partial class UpdateChecker
    {
        #region Method

        /// <summary>
        /// Shows msg in the OnlineMode status and moves its progress bar. A nonzero value adds a
        /// percentage prefix, so ("Updating", 8) shows "8% Updating." while 0 shows msg alone.
        /// Errors are swallowed, and window messages are pumped in every case, including when
        /// online is null.
        /// </summary>
        public void ChangeProgressBar(string msg, int progressValue)
        {
            try
            {
                if (online != null)
                {
                    if (progressValue != 0)
                        online.p_DelegateUpdateStatus(progressValue + "% " + msg + ".");
                    else
                        online.p_DelegateUpdateStatus(msg);
                    online.p_DelegateUpdateProgressBar(m_Progress = progressValue);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Application.DoEvents();
            }
        }
        #endregion
    }
}
