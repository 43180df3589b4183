using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Log = SingletonLogger.Logger.Log;
using Starksoft.Net.Ftp;
using System.Diagnostics;
using FSM.DotNetSSH;
using Microsoft.Win32;
using System.Management;
using MelviVik.Properties;
using Infragistics.Win.Misc;
using GARRALIA2xxDriverInstallation.Translation;
using MelviVik.Business;
using System.Security.Principal;

namespace MelviVik.TALLALIN
{
    /// <summary>
    /// This class exists in order to create the visual interface in the application, it includes
    /// the FTP protocol and SSH implementation and all the necessary tools to create a connection
    /// and work with firmware updates and device data updates.
    /// </summary>
    public partial class GARRALIA270UserControl : UserControl
    {
        #region Public Enums
        /// <summary>
        /// Enum to identify which kind of device is connected
        /// </summary>
        public enum DeviceTypeDetected
        {
            NoDevice,
            GARRALIA2xx,
            GARRALIA340,
            RAPSODYBOX,
            CHECKER
        }
        #endregion
        #region Private properties
        private FtpConnection ftp;
        /// <summary>
        /// Starts as the GARRALIA2xx address. Detection overwrites it with the found device's
        /// address or the checker COM port setting, and USB mode shows it in txtIPAddress.
        /// </summary>
        private String USB_IP = Settings.Default.Device_GARRALIA2xx_IPAddress;
        private const int GARRALIA_SERIAL_DATA_SIZE = 256;
        string m_MyDocFolder = BusinessLogic.GetAllUsersPublicFolder();
        uint[] ID128 = new uint[4];
        private UpdateChecker checkerUpdater;
        private bool refreshDev = false;
        bool EnableBtnUpdateDevice;
        bool deviceCheckerIsConnected = false;
        /// <summary>
        /// True only while StartUpdateChecker is building the UpdateChecker. It stops
        /// TryDetectDevice from starting a second builder thread and from updating the UI
        /// meanwhile.
        /// </summary>
        bool waitStartChecker = false;
        bool SearchComPort = false;
        #endregion
        #region Public properties/variables
        public String ipAddress;
        public GARRALIA.SharedClasses.GARRALIADeviceInfo m_deviceInfo = null;
        public bool waitUpdate = false;

        DelegateUpdateStatus m_DelegateUpdateStatus;
        private bool closeForm;
        DeviceTypeDetected deviceConnect;
        public DeviceTypeDetected DeviceConnect
        {
            get
            {
                return deviceConnect;
            }
        }

        public UpdateChecker _checkerUpdater
        {
            get
            {
                return checkerUpdater;
            }
        }

        public bool CloseForm
        {
            get { return closeForm; }
        }
        OnlineMode control;
        #endregion

        #region Constructor
        public GARRALIA270UserControl() : this("", null) { }
        /// <summary>
        /// Constructor for the parent class
        /// </summary>
        /// <param name="_ip"></param> IP Address of the device
        /// <param name="_deviceInfo"></param> Complete device information 
        public GARRALIA270UserControl(String _ip, GARRALIA.SharedClasses.GARRALIADeviceInfo _deviceInfo)
        {
                m_deviceInfo = _deviceInfo;
                // Must run before any control is touched below.
                InitializeComponent();
                garraLia2xxDriverCheckPanel1.GetPnlImgGARRALIA2xxDriverTestRetry().Visible = false;
                garraLia2xxDriverCheckPanel1.GetImgGARRALIA2xxDriverTestRetry().Visible = false;

                ftp = new FtpConnection(
                new DelegateUpdateProgressBar(UpdateProgressBar),
                new DelegateSetupProgressBar(SetupProgressBar));

                // A no-op default, so UpdateStatus can call p_DelegateUpdateStatus without a null
                // check.
                p_DelegateUpdateStatus = LocalUpdateHandler;
                btn_Online.Checked = true;
                // An explicit address selects manual mode unless it equals the USB address. An
                // empty one selects USB mode and probes for a device.
                if (_ip != "")
                {
                    txtIPAddress.Text = _ip;
                    if (_ip == USB_IP)
                    {
                        btn_USB.Checked = true;
                        txtIPAddress.Enabled = false;
                    }
                    else
                    {
                        btn_USB.Checked = false;
                        txtIPAddress.Enabled = true;
                    }
                }
                else
                {
                    btn_USB.Checked = true;
                    txtIPAddress.Enabled = false;
                    try
                    {
                        TryDetectDevice();
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.LogMsg("frmUpdate: Error loading default IP from device connectivity file: " + ex.Message, Log.Level.ERROR);
                        MessageBox.Show("Error loading default IP from device connectivity file.");
                    }
                }
        }
        #endregion

        /// <summary>
        /// This function starts the process of detecting if a device has been
        /// connected via COM port
        /// </summary>
        void StartUpdateChecker()
        {
            try
            {
                // Runs on a background thread from TryDetectDevice. Only the first call creates
                // the checker.
                if (checkerUpdater == null)
                {
                    waitStartChecker = true;
                    checkerUpdater = new UpdateChecker(this);
                    waitStartChecker = false;
                }
            }
            catch (Exception)
            {
                waitStartChecker = false;
            }
        }

        /// <summary>
        /// This function confirms a GARRALIAChecker is connected
        /// </summary>
        void CheckerConnected()
        {
            try
            {
                // The searching-then-ready status is shown only on the transition into CHECKER,
                // not on repeated reports.
                if (deviceConnect != DeviceTypeDetected.CHECKER)
                {
                    ThreadDisplayStatusDevice();
                }
                deviceConnect = DeviceTypeDetected.CHECKER;
                // From here the address field shows the checker COM port instead of an IP address.
                USB_IP = Settings.Default.Input_CheckerCOMPort_DefaultValue;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function resets the device status while no checker is running
        /// </summary>
        void RefreshStatus()
        {
            try
            {
                // While a checker exists its state owns the status, so nothing is reset.
                if (checkerUpdater == null)
                {
                    USB_IP = Settings.Default.Device_GARRALIA2xx_IPAddress;
                    deviceConnect = DeviceTypeDetected.NoDevice;
                    EnableBtnUpdateDevice = false;
                    SetEnabledBtnUpdateDevice();
                    SetTxtIPAddress();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This function try to find the parent device, if is not connected starts 
        /// the process of search a COM device via USB
        /// </summary>
        void TryDetectDevice()
        {
            try
            {
                // && binds tighter than ||. Detection is skipped only when the current device is
                // CHECKER and the checker is either absent or has waitUpdateFinish set.
                if (DeviceConnect != DeviceTypeDetected.CHECKER || checkerUpdater != null && !checkerUpdater.waitUpdateFinish)
                {
                    // The three probes run in this fixed order, each as a blocking SSH login with
                    // a 1000 ms connect timeout. With nothing attached this can take about three
                    // seconds or more.
                    if (isDeviceConnected(Settings.Default.Device_GARRALIA2xx_IPAddress, Settings.Default.Device_GARRALIA2xx_SSHPassword, "root"))
                    {
                        USB_IP = Settings.Default.Device_GARRALIA2xx_IPAddress;
                        deviceConnect = DeviceTypeDetected.GARRALIA2xx;
                        EnableBtnUpdateDevice = true;
                    }
                    else if (isDeviceConnected(Settings.Default.Device_GARRALIA340_IPAddress, Settings.Default.Device_GARRALIA340_SSHPassword, "root"))
                    {
                        USB_IP = Settings.Default.Device_GARRALIA340_IPAddress;
                        deviceConnect = DeviceTypeDetected.GARRALIA340;
                        EnableBtnUpdateDevice = true;
                    }
                    else if (isDeviceConnected(Settings.Default.Device_RAPSODYBOX_IPAddress, Settings.Default.Device_RAPSODYBOX_SSHPassword, "pi"))
                    {
                        USB_IP = Settings.Default.Device_RAPSODYBOX_IPAddress;
                        deviceConnect = DeviceTypeDetected.RAPSODYBOX;
                        EnableBtnUpdateDevice = true;
                    }
                    else
                    if (checkerUpdater == null)
                    {
                        if (deviceConnect != DeviceTypeDetected.NoDevice)
                        {
                            RefreshStatus();
                        }
                        if (!waitStartChecker)
                        {
                            Thread a = new Thread(new ThreadStart(StartUpdateChecker)) { IsBackground = true };
                            a.Start();
                        }
                        EnableBtnUpdateDevice = false;
                    }
                    else if (checkerUpdater != null && deviceCheckerIsConnected)
                    {
                        CheckerIsConnected();
                    }
                    else
                    {
                        USB_IP = Settings.Default.Device_GARRALIA2xx_IPAddress;
                        deviceConnect = DeviceTypeDetected.NoDevice;
                        EnableBtnUpdateDevice = false;
                    }
                    // Button, address and label are left alone while the checker is still being
                    // built.
                    if (!waitStartChecker)
                    {
                        SetEnabledBtnUpdateDevice();
                        SetTxtIPAddress();
                        if (deviceConnect != DeviceTypeDetected.NoDevice)
                        {
                            RefreshLabel(Labels.DriverAndDeviceReady);
                        }
                        else
                        {
                            // RefreshLabel("") shows DeviceNotFound, not an empty label.
                            if (SearchComPort)
                            {
                                RefreshLabel(Labels.ComPortSearching);
                            }
                            else
                            {
                                RefreshLabel("");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        void SetEnabledBtnUpdateDevice()
        {
            try
            {
                // Called from the detection and checker threads as well as the UI thread. Invoke
                // runs the change on the thread that owns the button.
                if (control.Btn_UpdateDevice.InvokeRequired)
                {
                    control.Btn_UpdateDevice.Invoke((MethodInvoker)(() => control.Btn_UpdateDevice.Enabled = EnableBtnUpdateDevice));
                }
                else
                {
                    control.Btn_UpdateDevice.Enabled = EnableBtnUpdateDevice;
                }
            }
            catch (Exception)
            { }
        }
        void SetTxtIPAddress()
        {
            try
            {
                if (txtIPAddress.InvokeRequired)
                {
                    txtIPAddress.Invoke((MethodInvoker)(() => txtIPAddress.Text = USB_IP));
                }
                else
                {
                    txtIPAddress.Text = USB_IP;
                }
            }
            catch (Exception)
            {
            }
        }

        void CheckerIsConnected()
        {
            try
            {
                // Order matters: CheckerConnected compares against the old deviceConnect before
                // setting CHECKER.
                CheckerConnected();
                EnableBtnUpdateDevice = true;
                SetEnabledBtnUpdateDevice();
                SetTxtIPAddress();
            }
            catch (Exception)
            {
            }
        }

        void ThreadDisplayStatusDevice()
        {
            // A separate thread keeps the 1.5 s pause in DisplayStatusDevice from blocking the
            // caller.
            Thread a = new Thread(new ThreadStart(DisplayStatusDevice)) { IsBackground = true };
            a.Start();
        }

        /// <summary>
        /// This function displays a searching status and then the ready status of the device
        /// </summary>
        void DisplayStatusDevice()
        {
            try
            {
                // RefreshLabel marshals to the UI thread itself, so this may run on a worker
                // thread.
                RefreshLabel(Labels.DriverAndDeviceSearching);
                Thread.Sleep(1500);
                RefreshLabel(Labels.DriverAndDeviceReady);
            }
            catch (Exception)
            {
            }
        }

        public void CloseForm_(bool b)
        {
            closeForm = b;
        }

        /// <summary>
        /// This event manage the Checked mode option USB and disabled the IP
        /// configuration by hand
        /// </summary>
        private void btn_USB_CheckedChanged(object sender, EventArgs e)
        {
            if (btn_USB.Checked)
            {
                txtIPAddress.Enabled = false;
            }
            else
            {
                txtIPAddress.Enabled = true;
            }
        }

        /// <summary>
        /// This function manage the logic of test the FTP connection using the 
        /// FtpConnection class
        /// </summary>
        /// <param name="result"></param> boolean, true if is successful or false otherwise
        private void TestFTPTransfer(ref Boolean result)
        {
            String FILENAME = "garralia270app.r728";
            String DESTINATION_DIR = "ftpTestFile";
            String SOURCE_DIR = "GARRALIA270Firmware/Issue4";

            try
            {
                // A fresh connection on every call replaces the one held in the field.
                ftp = new FtpConnection(
                    new DelegateUpdateProgressBar(UpdateProgressBar),
                    new DelegateSetupProgressBar(SetupProgressBar));

                ftp.SetupFTPParameters(Settings.Default.FtpTest_Host, "<FTP_USER>", "<FTP_PASSWORD>");
                Log.Instance.LogMsg(string.Format("using timeout {0}ms", ftp.p_Timeout), Log.Level.DEBUG);
                Log.Instance.LogMsg(string.Format("downloading file {0} path {1}.", FILENAME, SOURCE_DIR), Log.Level.DEBUG);

                // Downloads file from ftp server
                ftp.DownloadFile(SOURCE_DIR, DESTINATION_DIR, FILENAME);

                Log.Instance.LogMsg("download complete.", Log.Level.DEBUG);
                // On an exception result is not written, so the caller's initial false stands.
                result = ftp.p_Success;
            }
            catch (Exception ex)
            {
                UpdateStatus("Error during the FTP test process.");
                Log.Instance.LogMsg("Error during the FTP test process: " + ex.Message, Log.Level.DEBUG);
            }
        }

        /// <summary>
        /// Handles the Ctrl+T key combination event in the dialog
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Ctrl+T runs this many downloads one after another on the UI thread. The dialog stays
            // unresponsive until they finish.
            int iterations = 10;
            // If the Ctrl+T key combination is pressed, the test starts
            if (keyData == (Keys.Control | Keys.T))
            {
                Log.Instance.LogMsg("======================= FTP integrity test started =========================.", Log.Level.DEBUG);
                Log.Instance.LogMsg("Using test firmware information, downloading files in loop...", Log.Level.DEBUG);
                UpdateStatus("Using test firmware information, downloading files in loop..");

                int successCounter = 0;
                Stopwatch lowestTime = new Stopwatch();
                Stopwatch highestTime = new Stopwatch();
                // Runs the test in a loop, based in the counter we introduced in the variables
                for (int i = 1; i <= iterations; i++)
                {
                    bool testResult = false;
                    // A new Stopwatch on every pass, so the references kept in lowestTime and
                    // highestTime hold their own elapsed time.
                    Stopwatch stopWatch = new Stopwatch();
                    UpdateStatus(string.Format("FTP download loop {0} of {1}..", i, iterations));
                    stopWatch.Start();
                    TestFTPTransfer(ref testResult);
                    stopWatch.Stop();
                    Log.Instance.LogMsg(string.Format("loop{0} {1} in {2} seconds.", i, testResult, stopWatch.ElapsedMilliseconds / 1000.0), Log.Level.DEBUG);

                    if (testResult)
                    {
                        successCounter++;
                        // The first success seeds both extremes. If no pass succeeds, both report
                        // the unstarted stopwatches, that is 0 seconds.
                        if (successCounter == 1)
                        {
                            lowestTime = stopWatch;
                            highestTime = stopWatch;
                        }
                        if (stopWatch.ElapsedMilliseconds < lowestTime.ElapsedMilliseconds)
                            lowestTime = stopWatch;
                        if (stopWatch.ElapsedMilliseconds > highestTime.ElapsedMilliseconds)
                            highestTime = stopWatch;
                    }
                }

                // Milliseconds divided by 1000.0 give fractional seconds, for example 2350 ms
                // shows as 2.35.
                UpdateStatus(string.Format("{0} of {1} successful transfers (fastest {2}sec - slowest {3}sec).", successCounter, iterations, lowestTime.ElapsedMilliseconds / 1000.0, highestTime.ElapsedMilliseconds / 1000.0));
                Log.Instance.LogMsg(string.Format("{0} of {1} successful transfers (fastest {2}sec - slowest {3}sec).", successCounter, iterations, lowestTime.ElapsedMilliseconds / 1000.0, highestTime.ElapsedMilliseconds / 1000.0), Log.Level.DEBUG);
                Log.Instance.ViewLog();
            }
            // The base handler still runs, so Ctrl+T is not consumed here.
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// This function refresh th UserControl and display connection information
        /// </summary>
        public void refresh_GARRALIAUserControl()
        {
            TryDetectDevice();
            if (deviceConnect != DeviceTypeDetected.NoDevice)
            {
                // A checker has no driver check panel to refresh, so only the label is set.
                if (deviceConnect != DeviceTypeDetected.CHECKER)
                {
                    garraLia2xxDriverCheckPanel1.refresh_GARRALIA2xxDriverCheckPanel();
                }
                else
                {
                    garraLia2xxDriverCheckPanel1._LblGARRALIA2xxDriverTestStatus.Text = Labels.DriverAndDeviceReady;
                }
            }
            else
            {
                garraLia2xxDriverCheckPanel1._LblGARRALIA2xxDriverTestStatus.Text = Labels.DeviceNotFound;
            }
        }

        /// <summary>
        /// This function set the label status text
        /// </summary>
        public void RefreshLabel(string statusText = "")
        {
            try
            {
                // An empty text means no device. Callers pass "" to show DeviceNotFound.
                if (statusText == string.Empty)
                {
                    statusText = Labels.DeviceNotFound;
                }

                if (garraLia2xxDriverCheckPanel1.InvokeRequired)
                {
                    garraLia2xxDriverCheckPanel1._LblGARRALIA2xxDriverTestStatus.Invoke((MethodInvoker)(() => garraLia2xxDriverCheckPanel1._LblGARRALIA2xxDriverTestStatus.Text = statusText));
                }
                else
                {
                    garraLia2xxDriverCheckPanel1._LblGARRALIA2xxDriverTestStatus.Text = statusText;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void btn_Online_CheckedChanged(object sender, EventArgs e)
        {
            switch_Online_Offline_Mode();
        }

        /// <summary>
        /// This function logics the determinate the mode to handle the data, Online or Offline
        /// For the Online mode: It gets the new firmware from the Web server.
        /// For the Offline mode: It get the firmware from a local server configured previously
        /// </summary>
        void switch_Online_Offline_Mode()
        {
            if (btn_Online.Checked)
            {
                // The previous mode view is removed before the new one is added, so the panel
                // holds one view at a time.
                panel1.Controls.Clear();
                // Only the online view is stored in control. SetEnabledBtnUpdateDevice always acts
                // on that view's button.
                control = new OnlineMode(this);
                control.p_DelegateUpdateStatus += UpdateStatus;
                control.p_DelegateUpdateProgressBar += UpdateProgressBar;
                control.p_DelegateSetupProgressBar += SetupProgressBar;
                panel1.Controls.Add(control);
            }
            else
            {
                panel1.Controls.Clear();
                var offControl = new OfflineMode(this);
                offControl.p_DelegateUpdateStatus += UpdateStatus;
                offControl.p_DelegateUpdateProgressBar += UpdateProgressBar;
                offControl.p_DelegateSetupProgressBar += SetupProgressBar;
                panel1.Controls.Add(offControl);
            }
        }

        /// <summary>
        ///  Make sures the IP address field is a valid IP number
        /// </summary>
        public void ValidateIPAddress()
        {
            // Cleared first, so any validation failure leaves ipAddress empty for the caller.
            ipAddress = String.Empty;
            if (btn_USB.Checked)
            {
                // In USB mode the detected address is taken without validation.
                txtIPAddress.Text = USB_IP;
            }
            else
            {
                try
                {
                    string[] fields = txtIPAddress.Text.Split(new char[] { '.' });
                    if (fields.Length == 4)
                    {
                        int i = 1;
                        foreach (string myField in fields)
                        {
                            if (Convert.ToByte(myField) >= 255) //NB this will raise a format exception if the field is not a valid number
                            {
                                throw new Exception(String.Format("IP address field {0} may not exceed 255.", i));
                            }
                            i++;
                        }
                    }
                    else //not 4 fields
                    {
                        throw new Exception("No valid 4 fields seperated by a point");
                    }
                }
                catch (System.FormatException fe)
                {
                    MessageBox.Show("No correct IP address:" + fe.Message, "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Log.Instance.LogMsg("No correct IP address: " + fe.Message, Log.Level.ERROR);
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("No correct IP address: " + ex.Message, "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Log.Instance.LogMsg("No correct IP address: " + ex.Message, Log.Level.ERROR);
                    return;
                }
            }
            ipAddress = txtIPAddress.Text;
        }

        /// <summary>
        /// This function gets the device type in function of the information detected
        /// </summary>
        /// <param name="refresh"></param>
        /// <returns></returns>
        public DeviceTypeDetected GetDeviceConnect(bool refresh = false)
        {
            refreshDev = refresh;
            // Runs the full detection, so this call can block on the SSH probes.
            TryDetectDevice();
            if (refreshDev)
            {
                refreshDev = false;
            }
            return deviceConnect;
        }

        /// <summary>
        /// This function notify if a CheckerGARRALIA is connected
        /// </summary>
        /// <param name="isConnected"></param>
        public void CheckerConnected(bool isConnected)
        {
            try
            {
                deviceCheckerIsConnected = isConnected;
                // A checker is promoted only when nothing else is detected. Otherwise the flag
                // waits for the next TryDetectDevice.
                if (deviceConnect == DeviceTypeDetected.NoDevice && deviceCheckerIsConnected)
                {
                    CheckerIsConnected();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This function display a COM port searching
        /// </summary>
        /// <param name="search"></param>
        public void SearchingComPort(bool search)
        {
            // TryDetectDevice reads this flag to choose between the searching and not-found
            // labels.
            SearchComPort = search;
            Thread.Sleep(50);
            RefreshLabel(search ? Labels.ComPortSearching : "");
        }

        /// <summary>
        /// This function is in charge of listing the device briefly
        /// Sends a Linux command and if the error is null is because the device is connected
        /// to the network and we can start using SSH and FTP protocol.
        /// Disconnect from the device
        /// </summary>
        /// <param name="host"></param> ip address of the device
        /// <param name="pwd"></param> password of the sshSession
        /// <param name="userName"></param> username of the sshSession
        /// <returns></returns>
        public bool isDeviceConnected(string host, string pwd, string userName = "root")
        {
            // True only when an SSH login with these credentials completes within 1000 ms. Any
            // exception counts as not connected.
            bool isConnect = false;
            FSM.DotNetSSH.jsch.Session sshSession = null;
            try
            {
                sshSession = new FSM.DotNetSSH.jsch.JSch().getSession(userName, host);
                FSM.DotNetSSH.java.util.Hashtable config = new FSM.DotNetSSH.java.util.Hashtable();
                config.put("StrictHostKeyChecking", "no");
                try
                {
                    sshSession.setConfig(config);
                    sshSession.setPassword(pwd);
                    sshSession.connect(1000);
                    isConnect = sshSession.isConnected();
                }
                catch
                {
                    isConnect = false;
                }
            }
            catch
            {
                isConnect = false;
            }
            finally
            {
                // The session exists only for the probe and is closed whether or not the login
                // succeeded.
                if (sshSession != null)
                    sshSession.disconnect();
            }
            return isConnect;
        }

        /// <summary>
        /// Default status handler, it does nothing
        /// </summary>
        /// <param name="status"></param> Status message
        public void LocalUpdateHandler(object status)
        {
        }

        /// <summary>
        /// Common update status function. Ajusts to invokes using WinForms delgate method
        /// </summary>
        /// <param name="status"></param> Message to be set in the status label
        delegate void UpdateStatusCallback(object status);
        public void UpdateStatus(object status)
        {
            if (lbl_UpdateStatus.InvokeRequired)
            {
                // Invoke is synchronous. This call re-enters UpdateStatus on the UI thread and
                // returns only after that finishes.
                Invoke(new LocalDelegateUpdateStatus(UpdateStatus), new object[] { status });
                return;
            }
            // A non-string status leaves the label unchanged, but the handler is still called,
            // with null.
            string myStatus = status as string;
            if (myStatus != null)
            {
                lbl_UpdateStatus.Text = myStatus;
                lbl_UpdateStatus.Invalidate();
            }
            p_DelegateUpdateStatus(myStatus);
        }

        // Handle Start callback
        public void sshCp_OnTransferStart(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            //From the library, we set the transferred, total lenght and total size in bytes, from the size bytes
            //file the progress bar takes the value
            SetupProgressBar(transferredBytes, totalBytes, transferredBytes);
        }

        // Handle Progress callback
        public void sshCp_OnTransferProgress(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            UpdateProgressBar(transferredBytes);
        }

        // Handle End callback
        public void sshCp_OnTransferEnd(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            UpdateProgressBar(transferredBytes);
        }
        public void SetupProgressBar(int min, int max, int value)
        {
            if (progressBar.InvokeRequired)
            {
                SetupProgressBarCallback d = new SetupProgressBarCallback(SetupProgressBar);
                progressBar.Invoke(d, new object[] { min, max, value });
            }
            else
            {
                //Sets the minimum and maximum value of the progress bar
                progressBar.Maximum = max;
                // Maximum and Minimum are set before Value, because ProgressBar rejects a Value
                // outside the current range.
                progressBar.Minimum = min;
                progressBar.Value = value;
            }
        }

        delegate void SetupProgressBarCallback(int min, int max, int value);
        public void UpdateProgressBar(int value)
        {
            if (progressBar.InvokeRequired)
            {
                UpdateProgressBarCallback d = new UpdateProgressBarCallback(UpdateProgressBar);
                progressBar.Invoke(d, new object[] { value });
            }
            else
            {
                // A negative value such as -1 updates only visibility, since it would fall below
                // Minimum.
                if (value >= 0)
                {
                    progressBar.Value = value;
                }
                //if not progress done, hide progressbar
                progressBar.Visible = (value != -1 && value != 0);
                // Pumps pending messages so the bar repaints when a transfer runs on the UI
                // thread.
                Application.DoEvents();
            }
        }
        delegate void UpdateProgressBarCallback(int value);

        //=====================================================
        #region Properties

        public Panel UpdatePanel
        {
            get { return panel1; }
        }

        public DelegateUpdateStatus p_DelegateUpdateStatus
        {
            get { return m_DelegateUpdateStatus; }
            set { m_DelegateUpdateStatus = value; }
        }
        #endregion
    }
}
