/*
 * Finds a checker device on the serial ports and keeps watching it. Scan calls FindChecker, which
 * tries the saved COM port and then every listed port through CheckerFindPortCom. That method
 * identifies the device, reads its firmware and stored data, fills m_deviceInfo and the display
 * strings, and looks the PCB and device up on the Extranet. Scan also starts PollConnection on a
 * background thread, which pings the device once a second through ReadUnqId and rescans when the
 * ping fails or no checker is detected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using GARRALIA.SharedClasses;
using System.Management;
using MelviVik.Properties;

namespace MelviVik
{
    public partial class UpdateChecker
    {
        #region Method

        #region Scan/Automatch methods
        //Invoked from GUI
        public UpdateChecker(MelviVik.TALLALIN.GARRALIA270UserControl userCtrl)
        {
            try
            {
                Helpers.General.CreateCheckerUpdateFolder();
                uc = userCtrl;

                m_checkerCommunication = new CheckerCommunication();

                m_Extranet = new WebserviceInterface.ExtranetProxy("", "", APPNAME, true);

                listPortCom = new List<string>();
                // Scan runs synchronously here, probing serial ports on the constructing thread
                // before the constructor returns.
                Scan();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns true once IdentifySensor succeeds on portName, even if a later read or Extranet
        /// lookup throws, because find is set before those steps and the exception is swallowed.
        /// The port name goes into the settings, which only SaveUserSettings persists.
        /// </summary>
        public bool CheckerFindPortCom(string portName)
        {
            bool find = false;
            try
            {
                Console.WriteLine("Trying to open " + portName);
                Application.DoEvents();
                if (OpenCheckerPort(portName) && !find)
                {
                    //After TALLALIN finish rebooting
                    Thread.Sleep(500);

                    Console.WriteLine("Port " + portName + " opened");
                    Application.DoEvents();

                    try
                    {
                        uint[] ids = new uint[4];
                        Thread.Sleep(200);
                        if (m_checkerCommunication.IdentifySensor(ref ids))
                        {
                            Settings.Default.Input_CheckerCOMPort_DefaultValue = m_checkerCommunication.SerialPortName;

                            Int64 devNo = 0;
                            Int32 pcbNo = 0;
                            Int32 batchNo = 0;
                            Int32 year = 0;
                            Int32 month = 0;
                            byte checkerType = 0;

                            find = true;

                            CheckConnection(true);

                            Console.WriteLine("GARRALIA Device found");

                            string major_firmware_version = (m_checkerCommunication.readMajorFirmwareVersion()).ToString();
                            string minor_firmware_version = (m_checkerCommunication.readMinorFirmwareVersion()).ToString();
                            int intBuildVersion = m_checkerCommunication.readFirmwareVersion();
                            string build_firmware_version = intBuildVersion.ToString();
                            // Builds below OLD_UPDATE_FIRMWARE_VERSION report 3.1 whatever major
                            // and minor were read, so build 350 becomes 3.1.350.
                            if (intBuildVersion < OLD_UPDATE_FIRMWARE_VERSION)
                            {
                                major_firmware_version = "3";
                                minor_firmware_version = "1";
                            }
                            // The parts are concatenated as digits rather than added:
                            // "4"+"2"+"512" parses to 42512 and m_firmware becomes "4.2.512". A
                            // result too large for int fails TryParse, leaving firmware "0" and
                            // version 0.
                            if (int.TryParse(major_firmware_version + minor_firmware_version + build_firmware_version, out m_checkerFirmwareVersion))
                            {
                                m_firmware = major_firmware_version + "." +
                                    minor_firmware_version + "." +
                                    build_firmware_version;
                            }
                            else
                            {
                                m_firmware = "0";
                                m_checkerFirmwareVersion = 0;
                            }


                            Thread.Sleep(100);

                            // m_oldFirmware selects the old data layout in ReadAllData, readIssue
                            // and later writes; a version of 0 from a failed parse counts as old.
                            m_oldFirmware = false;
                            if (m_checkerFirmwareVersion < OLD_FIRMWARE_VERSION)
                                m_oldFirmware = true;

                            // Each word is formatted as eight uppercase hex digits, so the PCB
                            // serial ID is always 32 characters; m_serialID holds the same digits
                            // separated by " - " for display.
                            _pcbSerialId = ids[0].ToString("X8") +
                                ids[1].ToString("X8") +
                                ids[2].ToString("X8") +
                                ids[3].ToString("X8");
                            m_serialID = ids[0].ToString("X8") + " - " +
                                ids[1].ToString("X8") + " - " +
                                ids[2].ToString("X8") + " - " +
                                ids[3].ToString("X8");

                            m_checkerCommunication.ReadAllData(ref devNo, ref pcbNo, ref batchNo,
                                                           ref year, ref month, ref checkerType,
                                                          m_oldFirmware);


                            m_issue = m_checkerCommunication.readIssue(m_oldFirmware).ToString();

                            Thread.Sleep(100);

                            // Stored so LookupDeviceInfo can reopen this port to write the device
                            // type.
                            m_checkerCommunication.portName = portName;


                            m_deviceInfo = new GARRALIA.SharedClasses.GARRALIADeviceInfo();

                            m_deviceInfo.p_PcbSerialId = _pcbSerialId;
                            m_deviceInfo.p_DeviceNr = devNo;
                            m_deviceInfo.p_PcbNr = pcbNo;
                            m_deviceInfo.p_PcbIssue = Convert.ToInt32(m_issue);
                            m_deviceInfo.p_BatchNr = batchNo;
                            m_deviceInfo.p_BatchMonth = month;
                            m_deviceInfo.p_BatchYear = year;


                            // Both lookups need m_deviceInfo filled first. Their registered flags
                            // decide below whether the read numbers are copied into the display
                            // strings; an unregistered PCB or device leaves those strings as they
                            // were.
                            LookupPCBInfo();

                            LookupDeviceInfo();

                            if (m_deviceRegistred)
                            {
                                m_eqNum = devNo.ToString();
                            }
                            if (m_pcbRegistred == true)
                            {
                                m_pcbNo = pcbNo.ToString();
                                m_batchNo = batchNo.ToString();
                                m_batchYear = year.ToString();
                                m_batchMonth = month.ToString();
                            }
                        }
                        else
                        {
                            // IdentifySensor failed on an opened port, so the user control is told
                            // the checker is disconnected.
                            CheckConnection(false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return find;
        }

        /// <summary>
        /// Acts only on an opened port: debug mode is switched off between 300 ms pauses before the
        /// port closes, and any error is ignored.
        /// </summary>
        public void CloseCheckerPort()
        {
            try
            {
                if (m_checkerCommunication.p_PortState == CheckerCommunication.PortState.Opened)
                {
                    Thread.Sleep(300);
                    m_checkerCommunication.Disable_Debug();
                    Thread.Sleep(300);
                    m_checkerCommunication.ClosePort();
                }
            }
            catch (Exception)
            {
            }
        }

        public void SaveUserSettings()
        {
            try
            {
                MelviVik.Properties.Settings.Default.Save();
            }
            catch (Exception)
            {
            }
        }

        public void KillThread()
        {
            try
            {
                CloseCheckerPort();
                if (UpdateThread != null && UpdateThread.IsAlive)
                    UpdateThread.Abort();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Runs on the background thread started by Scan until the user control reports CloseForm.
        /// Each pass holds m_pollLock and does nothing while an update or scan is flagged.
        /// Otherwise, for a detected CHECKER or GARRALIA2xx it pings the device, and for anything
        /// else it rescans.
        /// </summary>
        public void PollConnection()
        {
            while (uc.CloseForm == false)
            {
                if (!threadIsStart)
                    threadIsStart = true;

                Monitor.Enter(m_pollLock); // an update waits for the poll in progress
                if (uc.DeviceConnect == MelviVik.TALLALIN.GARRALIA270UserControl.DeviceTypeDetected.CHECKER ||
                    (uc.DeviceConnect == MelviVik.TALLALIN.GARRALIA270UserControl.DeviceTypeDetected.GARRALIA2xx))
                {
                    if (waitUpdateFinish == false && waitScan == false)
                    {
                        //check if device is checker
                        try
                        {
                            // Remembered so the disconnected callback fires only when the checker
                            // was connected at the start of this pass, not on every failed pass.
                            bool checkOldConnection = m_deviceChecker;
                            //Reading Unique ID is also pinging the checker

                            bool checkConnection = m_checkerCommunication.IsOpen();
                            bool readId = ReadUnqId();

                            m_deviceChecker = checkConnection && readId;
                            if (m_deviceChecker == false)
                            {
                                if (checkOldConnection != m_deviceChecker)
                                {
                                    CheckConnection(false);
                                }
                                // Resets the port state before Scan searches again; that scan
                                // still runs under m_pollLock, so UpdateFirmware waits for it.
                                m_checkerCommunication.ModifyPortState(0);
                                Scan();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else if (waitUpdateFinish == false && waitScan == false)
                {
                    Scan(); // no CHECKER yet: look for one again
                }
                Monitor.Exit(m_pollLock);
                // The lock is released before the one-second pause so UpdateFirmware can take it
                // between passes.
                Thread.Sleep(1000);
            }

            CloseCheckerPort();
        }

        /// <summary>
        /// Reopens the saved COM port and reads the unique ID, which doubles as a ping. A
        /// successful read while m_deviceChecker is false reports the checker as connected.
        /// </summary>
        bool ReadUnqId()
        {
            var checkerPortName = Settings.Default.Input_CheckerCOMPort_DefaultValue;
            OpenCheckerPort(checkerPortName);
            uint[] ids = new uint[4];
            bool read = m_checkerCommunication.readUniqueID(ref ids);
            if (read == true && m_deviceChecker == false)
            {
                CheckConnection(true);
            }
            return read;
        }

        /// <summary>
        /// Sets m_deviceChecker and passes the same state to the user control's CheckerConnected;
        /// errors from the callback are swallowed, but the flag is already set.
        /// </summary>
        void CheckConnection(bool connected)
        {
            try
            {
                m_deviceChecker = connected;
                connectionChecker = new Connection(uc.CheckerConnected);
                connectionChecker(connected);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// waitScan stays true for the whole search so PollConnection skips its pass, and the
        /// finally clears it even on error.
        /// </summary>
        private void Scan(bool refresh = false)
        {
            try
            {
                waitScan = true;
                listPortCom.Clear();

                int portChecker = FindChecker();
                // FindChecker returns -1 when no port answered, otherwise the index of the
                // answering port in RS232.ListComPort, which is turned back into its name.
                m_deviceChecker = portChecker == -1 ? false : true;


                if (m_deviceChecker)
                {
                    Settings.Default.Input_CheckerCOMPort_DefaultValue = RS232.ListComPort[portChecker];
                }

                // With no checker found, a port still connected on the saved name is closed and
                // its state reset.
                if (m_deviceChecker == false)
                {
                    if (m_checkerCommunication.IsConnected(Settings.Default.Input_CheckerCOMPort_DefaultValue))
                    {
                        m_checkerCommunication.ClosePort_();
                        m_checkerCommunication.ModifyPortState(0);
                    }
                }
                // threadIsStart is set inside PollConnection, so Scans made from the poll loop
                // itself do not start another thread.
                if (!threadIsStart)
                {
                    Thread checkConnection = new Thread(PollConnection) { IsBackground = true };
                    checkConnection.Start();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                waitScan = false;
            }
        }

        /// <summary>
        /// Refreshes listPortCom from RS232.ListComPort and returns the first index equal to
        /// portCom, or -1 when the name is absent or an error occurs.
        /// </summary>
        private int FindStringInList(string portCom)
        {
            int result = -1;
            try
            {
                listPortCom = new List<string>((RS232.ListComPort));

                bool found = false;
                for (int i = 0; i < listPortCom.Count && !found; i++)
                {
                    if (listPortCom[i] == portCom)
                    {
                        found = true;
                        result = i;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// Tries the saved port first, then every listed port in order, stopping at the first
        /// answer or when the form closes. On success the result is the found port's index: with
        /// COM1, COM3 and COM4 and the checker on COM3, COM1 fails, port becomes 1, and
        /// RS232.ListComPort[1] is COM3. With no answer it returns -1.
        /// </summary>
        private int FindChecker()
        {
            bool find = false;
            int port = 0;

            Console.WriteLine("GARRALIA Device identification");


            int savedPortIndex = -1;
            if (Settings.Default.Input_CheckerCOMPort_DefaultValue != "")
            {
                savedPortIndex = FindStringInList(Settings.Default.Input_CheckerCOMPort_DefaultValue);
            }
            if (savedPortIndex > -1)
            {
                port = savedPortIndex;
                find = CheckerFindPortCom(Settings.Default.Input_CheckerCOMPort_DefaultValue);
            }
            if (!find)
            {
                port = 0;
                foreach (string v in RS232.ListComPort)
                {
                    if (find == false && !uc.CloseForm)
                    {
                        find = CheckerFindPortCom(v);
                        if (!find)
                        {
                            port++;

                            uc.SearchingComPort(true);
                        }
                    }
                }
            }
            if (!find)
            {
                port = -1;
                uc.SearchingComPort(false);
                Console.WriteLine("GARRALIA Device not found");
            }
            return port;
        }
        #endregion
        #endregion
    }
}
