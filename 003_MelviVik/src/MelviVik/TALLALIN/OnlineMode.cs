/*
 * A user control that updates a connected measuring device over the network: it reads the device's
 * identity files, checks a software license, gets a list of update images from an update server or
 * from a caller-supplied offline list, downloads them by FTP, uploads and installs them on the
 * device, and then restarts, powers off or resumes the device firmware. One TransferForm, held in
 * tf, carries every SCP transfer and remote command, each as queue, ShowDialog, check p_result,
 * ClearFiles. The update flow reports through the progress and status delegate properties and the
 * shared m_Progress counter, so a host must set p_DelegateUpdateProgressBar before any update
 * runs. TestFlash separately uploads a firmware copy many times and checks each copy after reading
 * it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Text;
using MelviVik.TALLALIN.Synchronisation;
using MelviVik.Business;
using MelviVik.XML;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Enums;
using Starksoft.Net.Ftp;
using FSM.DotNetSSH;
using DraroLia;
using MelviVik.SystemConfig;
using MisaRel.Communication.TALLALIN;
using MisaRel.Communication.TALLALIN.Messages;
using MelviVik.License;
using SingletonLogger.Logger;
using WebserviceInterface;

namespace MelviVik.TALLALIN
{
    public partial class OnlineMode : UserControl
    {
        #region Fields

        /// <summary>
        /// Each delegate below is invoked directly without a null check, so any that the update
        /// path calls must be assigned by the host first.
        /// </summary>
        private DelegateSetupProgressBar m_DelegateSetupProgressBar;
        private DelegateUpdateProgressBar m_DelegateUpdateProgressBar;
        private DelegateUpdateStatus m_DelegateUpdateStatus;
        private DelegateThreadFinished m_DelegateThreadFinished;
        /// <summary>
        /// Host control that supplies the IP address, device detection, transfer callbacks, the
        /// status sink for tf and the checker updater.
        /// </summary>
        private GARRALIA270UserControl main;
        private bool m_DisableUsbOnReboot;
        /// <summary>
        /// When true, the update request asks for forced images, and 340 update packages are run
        /// with the extra argument 1.
        /// </summary>
        private bool m_ForceUpdate;
        private bool m_ForceUpdateDb;
        /// <summary>
        /// Inclusive version range; if the device database version falls inside it, a database
        /// update is forced even when ForceUpdateDb is false.
        /// </summary>
        private GARRALIA.SharedClasses.Range m_ForceUpdateDbIfVersionBetween;
        private bool m_UpdateDb;
        private bool m_DbUpdated;
        /// <summary>
        /// Shared transfer dialog; UpdateDevice creates a fresh one per run, while GetDeviceInfo
        /// and TestFlash create one only when none exists.
        /// </summary>
        private TransferForm tf;
        private GARRALIA.SharedClasses.Enums.Environment m_Environment;
        /// <summary>
        /// Holds the last exception caught by UpdateDevice; it is exposed read-only through the
        /// Exception property.
        /// </summary>
        private Exception m_Exception;
        private bool m_EnableUpdateImageFtpCaching;
        /// <summary>
        /// A non-empty list switches UpdateDevice into offline mode, where the update server and
        /// FTP download are skipped.
        /// </summary>
        private List<UpdateImage> m_OfflineUpdateImages;
        private bool m_IgnoreInvalidLicense;
        /// <summary>
        /// Running progress value shared by all steps; some steps set fixed values and the download
        /// and upload loops add to it.
        /// </summary>
        private int m_Progress;
        /// <summary>
        /// Controls whether LogMe shows message boxes; its negation is also passed to each
        /// TransferForm this class creates.
        /// </summary>
        private bool m_ShowMessageBoxes = true;
        /// <summary>
        /// File name under /home whose database version is compared against
        /// ForceUpdateDbIfVersionBetween.
        /// </summary>
        private string m_FileNameOfDbToCheckVersionOf = "static.db";
        /// <summary>
        /// Remote database paths already downloaded during the current update; UpdateDevice resets
        /// it so each run downloads fresh copies.
        /// </summary>
        private List<string> m_DbCache = new List<string>();
        private bool m_ConfirmDbUpdate = true;
        /// <summary>
        /// Extra FTP attempts after the first; with 3, each image is tried up to four times.
        /// </summary>
        private int m_retries = 3;
        /// <summary>
        /// Passed to both LicenseLogic and ExtranetProxyClient.
        /// </summary>
        private string m_CustomLicenseFilePath = "";

        #endregion

        /// <summary>
        /// Exposes the update button so the host can change its state or text.
        /// </summary>
        public Button Btn_UpdateDevice
        {
            get
            {
                return btn_UpdateDevice;
            }
        }

        #region Properties

        /// <summary>
        /// Delegate to setup the progressbar min, max and current values.
        /// </summary>
        public DelegateSetupProgressBar p_DelegateSetupProgressBar
        {
            get { return m_DelegateSetupProgressBar; }
            set { m_DelegateSetupProgressBar = value; }
        }

        /// <summary>
        /// Delegate to update the progressbar.
        /// </summary>
        public DelegateUpdateProgressBar p_DelegateUpdateProgressBar
        {
            get { return m_DelegateUpdateProgressBar; }
            set { m_DelegateUpdateProgressBar = value; }
        }

        /// <summary>
        /// Delegate to update update status.
        /// </summary>
        public DelegateUpdateStatus p_DelegateUpdateStatus
        {
            get { return m_DelegateUpdateStatus; }
            set { m_DelegateUpdateStatus = value; }
        }
        
        /// <summary>
        /// Delegate to respond to normal termination of the worker thread.
        /// </summary>
        public DelegateThreadFinished p_DelegateThreadFinished
        {
            get { return m_DelegateThreadFinished; }
            set { m_DelegateThreadFinished = value; }
        }

        public bool ShowMessageBoxes
        {
            get { return m_ShowMessageBoxes; }
            set { m_ShowMessageBoxes = value; }
        }

        public bool DisableUsbOnReboot
        {
            get { return m_DisableUsbOnReboot; }
            set { m_DisableUsbOnReboot = value; }
        }

        public GARRALIA.SharedClasses.Enums.Environment Environment
        {
            get { return m_Environment; }
            set { m_Environment = value; }
        }

        public bool ForceUpdate
        {
            get { return m_ForceUpdate; }
            set { m_ForceUpdate = value; }
        }

        public bool ForceUpdateDb
        {
            get { return m_ForceUpdateDb; }
            set { m_ForceUpdateDb = value; }
        }

        public GARRALIA.SharedClasses.Range ForceUpdateDbIfVersionBetween
        {
            get { return m_ForceUpdateDbIfVersionBetween; }
            set { m_ForceUpdateDbIfVersionBetween = value; }
        }

        public string FileNameOfDbToCheckVersionOf
        {
            get { return m_FileNameOfDbToCheckVersionOf; }
            set { m_FileNameOfDbToCheckVersionOf = value; }
        }

        /// <summary>
        /// Read-only; only UpdateDevice's catch block sets the value.
        /// </summary>
        public Exception Exception
        {
            get { return m_Exception; }
        }

        public bool UpdateDb
        {
            get { return m_UpdateDb; }
            set { m_UpdateDb = value; }
        }

        public bool DbUpdated
        {
            get { return m_DbUpdated; }
            set { m_DbUpdated = value; }
        }

        public bool ConfirmDbUpdate
        {
            get { return m_ConfirmDbUpdate; }
            set { m_ConfirmDbUpdate = value; }
        }

        public bool EnableUpdateImageFtpCaching
        {
            get { return m_EnableUpdateImageFtpCaching; }
            set { m_EnableUpdateImageFtpCaching = value; }
        }

        public List<UpdateImage> OfflineUpdateImages
        {
            get { return m_OfflineUpdateImages; }
            set { m_OfflineUpdateImages = value; }
        }

        public string CustomLicenseFilePath
        {
            get { return m_CustomLicenseFilePath; }
            set { m_CustomLicenseFilePath = value; }
        }

        public bool IgnoreInvalidLicense
        {
            get { return m_IgnoreInvalidLicense; }
            set { m_IgnoreInvalidLicense = value; }
        }
        #endregion

        /// <summary>
        /// Prepares the backup, update and logger folders so later downloads and backups can write
        /// into them without checking first.
        /// </summary>
        public OnlineMode(GARRALIA270UserControl main)
        {
            InitializeComponent();
            this.main = main;
            // The default status handler does nothing, so status messages are dropped until a host
            // assigns its own delegate.
            p_DelegateUpdateStatus = LocalUpdateHandler;

            if (!Directory.Exists(BusinessLogic.p_BackupFolder))
            {
                Directory.CreateDirectory(BusinessLogic.p_BackupFolder);
            }

            if (!Directory.Exists(BusinessLogic.p_UpdateFolder))
            {
                Directory.CreateDirectory(BusinessLogic.p_UpdateFolder);
            }

            if (!Directory.Exists(BusinessLogic.p_LoggerFolder))
            {
                Directory.CreateDirectory(BusinessLogic.p_LoggerFolder);
            }
        }

        /// <summary>
        /// Runs on every button click and copies the single ForceUpdate option into both
        /// ForceUpdateDb and UpdateDb, overwriting any values the host set through those
        /// properties.
        /// </summary>
        private void LoadDefaultSettings()
        {
            // With no options loaded, the current values of both flags stay as they are.
            if (_ConfigManager.OptionsSetting != null)
            {
                ForceUpdateDb = _ConfigManager.OptionsSetting.ForceUpdate;
                UpdateDb = _ConfigManager.OptionsSetting.ForceUpdate;
            }
        }

        /// <summary>
        /// Source of the stored option settings read by LoadDefaultSettings.
        /// </summary>
        private SysConfigBusinessLogic _ConfigManager = new SysConfigBusinessLogic();

        /// <summary>
        /// Looks up localized message and caption texts by key; the texts store line breaks as the
        /// two characters backslash-n, which callers turn into real newlines.
        /// </summary>
        private ResourceManager _ResManager = new ResourceManager("MelviVik.TALLALIN.DeviceStrings", Assembly.GetExecutingAssembly());
        
        /// <summary>
        /// Checker devices go to the host's checker updater; every other detected type takes the
        /// update path in this class.
        /// </summary>
        private void btn_UpdateDevice_Click(object sender, EventArgs e)
        {
            LoadDefaultSettings();

            if (main.DeviceConnect != GARRALIA270UserControl.DeviceTypeDetected.CHECKER)
            {
                UpdateDevice();
            }
            else
            {
                // Nothing happens when no checker updater exists or it does not report a checker
                // device.
                if (main._checkerUpdater != null && main._checkerUpdater.DeviceChecker)
                    main._checkerUpdater.UpdateFirmware(true, this);
            }
        }

        /// <summary>
        /// Sets the controls of the GUI window enabled or disabled.
        /// </summary>
        public void EnableControls(bool enable)
        {
            // The progress delegate receives -2 when enabling and -1 when disabling rather than a
            // progress value; the receiving delegate decides what they mean.
            p_DelegateUpdateProgressBar(enable ? -2 : -1);
            btn_UpdateDevice.Enabled = enable;

            if (enable)
            {
                Cursor.Current = Cursors.Default;
            }
            else
            {
                Cursor.Current = Cursors.WaitCursor;
            }

            // Pumps pending window messages so the disabled button and wait cursor are drawn
            // before the long update blocks the UI thread.
            Application.DoEvents();
        }

        /// <summary>
        /// Updates the Flash/SRAM software.
        /// </summary>
        /// <returns>Device updated</returns>
        public bool UpdateDevice()
        {
            // ValidateIPAddress is expected to leave ipAddress empty when no usable address is
            // known; in that case no update starts.
            main.ValidateIPAddress();

            if (main.ipAddress == string.Empty)
                return false;

            return UpdateDevice(false);
        }

        /// <summary>
        /// Returns true only in the branch where restart-type images were uploaded to a non-340
        /// device; a successful update without such images, a 340 update, a declined prompt, a
        /// missing license or any error all return false.
        /// </summary>
        public bool UpdateDevice(bool debugLoop)
        {
            bool returnValue = false;

            try
            {
                // Everything below runs inside try/finally, so early returns and exceptions still
                // re-enable the controls and reset progress to 0.
                EnableControls(false);
                p_DelegateUpdateProgressBar(m_Progress = 0);

                // Clears the database download cache so this run fetches device databases again
                // instead of reusing older backups.
                m_DbCache = new List<string>();

                string _ipAddress = main.ipAddress;

                // A new transfer form per run, bound to the current address and with its status
                // messages routed to the host's status handler.
                tf = new TransferForm(_ipAddress, !m_ShowMessageBoxes, main.sshCp_OnTransferStart, main.sshCp_OnTransferProgress, main.sshCp_OnTransferEnd);
                tf.p_DelegateUpdateStatus += new DelegateUpdateStatus(main.UpdateStatus);

                p_DelegateUpdateStatus("Checking DynamicUpdate software license.");
                p_DelegateUpdateProgressBar(m_Progress = 5);
                LicenseLogic licenceLogic = new LicenseLogic(m_CustomLicenseFilePath);    //prepare license file to check


                // The first result is not used here; only CheckActiveLicence below decides, unless
                // IgnoreInvalidLicense bypasses it.
                licenceLogic.CheckForValidLicence();

                if (!IgnoreInvalidLicense && !licenceLogic.CheckActiveLicence())
                {
                    p_DelegateUpdateStatus("No valid DynamicUpdate software license! Device will not be updated.");
                    return returnValue;
                }

                // Throws a localized "could not connect" error if the device information cannot be
                // transferred, which ends the run in the catch block.
                GARRALIADeviceInfo deviceInfo = GetDeviceInfo(_ipAddress);

                // The version check runs only when a range is configured and a database update is
                // not already forced.
                if (!ForceUpdateDb && ForceUpdateDbIfVersionBetween != null)
                {
                    p_DelegateUpdateStatus("Checking version of current database (" + m_FileNameOfDbToCheckVersionOf + ").");
                    p_DelegateUpdateProgressBar(m_Progress = 10);

                    // Downloads the device database into the backup folder, or returns an empty
                    // string if the file is missing or the download fails.
                    string deviceDb = GetDeviceDb("/home/" + m_FileNameOfDbToCheckVersionOf);

                    if (deviceDb != "")
                    {
                        using (DraroLia.DraroLia dal = new DraroLia.DraroLia(deviceDb))
                        {
                            try
                            {
                                int version = dal.GetGarraliaDatabaseVersion();
                                // Inclusive at both ends: with min 3 and max 5, versions 3, 4 and
                                // 5 force the update, while 2 or 6 do not.
                                ForceUpdateDb = (version >= ForceUpdateDbIfVersionBetween.min && version <= ForceUpdateDbIfVersionBetween.max);
                                if (ForceUpdateDb)
                                {
                                    p_DelegateUpdateStatus("Old SD/DD database detected (version " + version + "). Forcing device update.");
                                }
                                else
                                {
                                    p_DelegateUpdateStatus("SD/DD database verified (version " + version + "). No forced device update needed.");
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure while reading the version forces the database update
                                // instead of aborting.
                                ForceUpdateDb = true;
                                p_DelegateUpdateStatus("Database version could not be determined. Forcing device update.");
                            }
                        }
                    }
                    else
                    {
                        // A database that is missing on the device is also treated as needing the
                        // update.
                        ForceUpdateDb = true;
                        p_DelegateUpdateStatus("Database was not found. Forcing device update.");
                    }
                }

                UpdateRequestResponse updateResponse = null;
                p_DelegateUpdateProgressBar(m_Progress = 20);

                bool _offlineUpdate;

                List<UpdateImage> _updateImages;

                // An empty offline list counts the same as none, so the update server is
                // contacted.
                if (OfflineUpdateImages == null || OfflineUpdateImages.Count == 0)
                {
                    _offlineUpdate = false;

                    p_DelegateUpdateStatus("Trying to access update server.");

                    ExtranetProxyClient client = new ExtranetProxyClient("", "", m_CustomLicenseFilePath);
                    // A forced database update is sent to the server as a forced update request,
                    // so the server can return images even when versions match.
                    updateResponse = client.CreateDeviceUpdateRequest(deviceInfo, Environment, ForceUpdate || ForceUpdateDb);
                    _updateImages = updateResponse.updateImages;
                    p_DelegateUpdateStatus(updateResponse.friendlyMessage);
                }
                else
                {
                    // updateResponse stays null here; the download call below is skipped through
                    // short-circuit evaluation and never receives it.
                    _offlineUpdate = true;
                    _updateImages = OfflineUpdateImages;
                }

                p_DelegateUpdateProgressBar(m_Progress = 25);

                // An empty image list ends the run with no transfers and a false result.
                if (_updateImages.Count > 0)
                {

                    bool _proceed = true;

                    // The confirmation applies only when database images will be written, because
                    // uploads skip database images unless UpdateDb is set.
                    if (UpdateDb && ConfirmDbUpdate)
                    {
                        if (_updateImages.Exists(m => m.imageType == UpdateImageType.DataBaseFile))
                        {
                            string q = _ResManager.GetString("z_msgUpdateDeviceDb", CultureInfo.CurrentUICulture).Replace("\\n", "\n") + "\n\n";
                            bool dbEmpty = true;

                            // Each database image's target is downloaded and checked until one is
                            // found with measurements; after that dbEmpty stays false and later
                            // images are not checked.
                            foreach (UpdateImage updateImage in _updateImages.Where(m => m.imageType == UpdateImageType.DataBaseFile))
                            {
                                if (dbEmpty)
                                {
                                    string deviceDb = GetDeviceDb(updateImage.fullTargetFilePath);

                                    if (deviceDb != "")
                                    {
                                        using (DraroLia.DraroLia dal = new DraroLia.DraroLia(deviceDb))
                                        {
                                            dbEmpty = !dal.ContainsMeasurements();
                                        }
                                    }
                                }
                            }

                            // The extra warning about losing measurements is added only if some
                            // device database that was found holds measurements.
                            if (!dbEmpty)
                            {
                                q += _ResManager.GetString("z_msgWarningLoseMeasurements", CultureInfo.CurrentUICulture).Replace("\\n", "\n") + "\n\n";
                            }

                            q += "\n" + _ResManager.GetString("z_msgContinueUpdate", CultureInfo.CurrentUICulture).Replace("\\n", "\n");
                            string caption = _ResManager.GetString("z_capUpdateDeviceDb", CultureInfo.CurrentUICulture);

                            // This prompt is shown whatever ShowMessageBoxes says; answering No
                            // skips the whole upload.
                            _proceed = (MessageBox.Show(q, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
                        }
                    }

                    if (!_proceed)
                    {
                        LogMe("Device update skipped.", Log.Level.WARNING);
                    }
                    else
                    {
                        p_DelegateUpdateProgressBar(m_Progress = 28);

                        // Progress goes 28, then plus 1 for each downloaded image, and is reset to
                        // 60 once all downloads succeed.
                        if (_offlineUpdate || DownloadUpdateImages(updateResponse))
                        {
                            p_DelegateUpdateProgressBar(m_Progress = 60);

                            // UploadUpdateImages returns true or throws, so a failed upload
                            // reaches the catch block rather than the else path.
                            if (UploadUpdateImages(_updateImages, _offlineUpdate))
                            {
                                p_DelegateUpdateProgressBar(m_Progress = 90);

                                // Deferred LINQ query, evaluated again at each Count or Any call;
                                // these image types need the device to restart or power off before
                                // they take effect.
                                var restartUpdateImages = _updateImages.Where(delegate(UpdateImage updateImage)
                                {
                                    return (updateImage.imageType == UpdateImageType.FPGA
                                        || updateImage.imageType == UpdateImageType.KERNEL
                                        || updateImage.imageType == UpdateImageType.Webservice
                                        || updateImage.imageType == UpdateImageType.EthernetFirmware);
                                });

                                // 340 devices skip the restart handling and IP storage and only
                                // get the completion check.
                                if (deviceInfo.p_DeviceType != DeviceType.GARRALIA340_RND) // jump out if its GARRALIA340
                                {
                                    // With no restart needed, the firmware is started again,
                                    // because uploading an ELF image stops it first.
                                    if (restartUpdateImages.Count() == 0)
                                    {
                                        StartProcess("garralia270app", true);
                                    }

                                    p_DelegateUpdateProgressBar(m_Progress = 100);
                                    p_DelegateUpdateStatus("Update completed.");
                                    Log.Instance.LogMsg("Update completed.", Log.Level.DEBUG);

                                    if (restartUpdateImages.Count() > 0)
                                    {
                                        bool poweredOff = false;

                                        // Power-off replaces restart only when an FPGA image was
                                        // uploaded to a board with PCB issue 9 or higher; for
                                        // example, issue 8 with an FPGA image takes the restart
                                        // path.
                                        if (restartUpdateImages.Any(i => ((i.imageType == UpdateImageType.FPGA) && (deviceInfo.p_PcbIssue >= 9))))
                                        {
                                            Log.Instance.LogMsg("FPGA was updated, device will be powered off.", Log.Level.DEBUG);
                                            poweredOff = PoweroffDevice();
                                        }
                                        else
                                        {
                                            Log.Instance.LogMsg("Device will be restarted.", Log.Level.DEBUG);
                                            RestartDevice();
                                        }

                                        // Runs after the restart or power-off command so the
                                        // host's USB network connection to the device is disabled;
                                        // a failure here is only reported.
                                        if (DisableUsbOnReboot)
                                        {
                                            try
                                            {
                                                LogMe("Disabling USB network connection", Log.Level.DEBUG);
                                                ToggleUSB(false);
                                            }
                                            catch (Exception ex)
                                            {
                                                p_DelegateUpdateStatus("USB connection could not be disabled (error=" + ex.Message + ")");
                                            }
                                        }

                                        // poweredOff is true only when the power-off command
                                        // succeeded, so a failed power-off shows the restart
                                        // message.
                                        if (poweredOff)
                                        {
                                            LogMe("", "z_msgUpdateCompletedPoweredOff", "z_capUpdateCompleted", Log.Level.DEBUG, MessageBoxIcon.Warning);
                                        }
                                        else
                                        {
                                            LogMe("", "z_msgUpdateCompletedRestart", "z_capUpdateCompletedRestart", Log.Level.DEBUG, MessageBoxIcon.Warning);
                                        }

                                        returnValue = true;
                                    }
                                    else
                                    {
                                        LogMe("", "z_msgUpdateCompleted", "z_capUpdateCompleted", Log.Level.DEBUG, MessageBoxIcon.Information);
                                    }
                                    // The address used for this update is saved so later sessions
                                    // can reuse it.
                                    Log.Instance.LogMsg("Update process done, storing custom IP address to XML " + _ipAddress, Log.Level.INFORMATION);
                                    XMLDeviceConnection xml = new XMLDeviceConnection();
                                    xml.StoreGARRALIA270IP(_ipAddress);
                                }
                                else
                                {
                                    GARRALIA340DeviceUpdateComplete();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the localized device-update error with the exception text appended, and
                // keeps the exception for the host.
                LogMe(ex.Message, "z_msgDeviceUpdateError", "z_capDeviceUpdateError", MessageBoxIcon.Error);
                m_Exception = ex;
            }
            finally
            {
                EnableControls(true);
                p_DelegateUpdateProgressBar(m_Progress = 0);
            }

            return returnValue;
        }

        /// <summary>
        /// Logs in as root over SSH, makes the uploaded package executable and runs it; the result
        /// follows the run command, because chmod failure is only logged and the package is run
        /// anyway.
        /// </summary>
        private bool GARRALIA340DeviceUpdate(UpdateImage updateImage)
        {
            bool returnValue = false;

            SshExec ssh = new SshExec(main.ipAddress, "root", Properties.Settings.Default.Device_GARRALIA340_RootPassword);
            try
            {
                ssh.Connect();
                if (ssh.Connected)
                {
                    string file_to_update = updateImage.targetFilePath + updateImage.targetFileName;
                    string stdoutput = string.Empty;
                    string stderror = string.Empty;

                    // The path is single-quoted so spaces or shell characters in the image paths
                    // are passed as one argument.
                    int ret = ssh.RunCommand("chmod 777 " + QuoteShellArgument(file_to_update), ref stdoutput, ref stderror);

                    if (ret == 0)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        Log.Instance.LogMsg(stderror, Log.Level.ERROR);
                    }

                    stdoutput = string.Empty;
                    stderror = string.Empty;

                    p_DelegateUpdateStatus(String.Format("Run update package (v{0})", updateImage.version));
                    Log.Instance.LogMsg("run update package !", Log.Level.DEBUG);
                    // Forced updates add the argument 1 to the package command line.
                    if (m_ForceUpdate)
                    {
                        ret = ssh.RunCommand(QuoteShellArgument(file_to_update) + " 1", ref stdoutput, ref stderror);
                    }
                    else
                    {
                        ret = ssh.RunCommand(QuoteShellArgument(file_to_update), ref stdoutput, ref stderror);
                    }

                    if (ret == 0)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                        Log.Instance.LogMsg(stderror, Log.Level.ERROR);
                    }
                    ssh.Close();


                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown; the caller treats a false result as an
                // install error.
                Log.Instance.LogMsg(e.Message, Log.Level.ERROR);
                if (ssh.Connected)
                    ssh.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Wraps the text in single quotes and turns each embedded quote into '\'' so a POSIX shell
        /// reads it as one literal word; for example, a'b becomes 'a'\''b' and null becomes ''.
        /// </summary>
        private static string QuoteShellArgument(string argument)
        {
            return "'" + (argument ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Waits 200 ms, then tries to reach the 340 device; if it is unreachable, the status asks
        /// the user to power it on.
        /// </summary>
        private void GARRALIA340DeviceUpdateComplete()
        {
            Thread.Sleep(200);
            if (!main.isDeviceConnected(Properties.Settings.Default.Device_GARRALIA340_IPAddress, Properties.Settings.Default.Device_GARRALIA340_RootPassword, "root"))
            {
                p_DelegateUpdateStatus("GARRALIA340 update completed! Power ON the device.");
            }
            else
            {
                p_DelegateUpdateStatus("GARRALIA340 update completed!");
            }

            Log.Instance.LogMsg("GARRALIA340 update completed !", Log.Level.DEBUG);
        }

        /// <summary>
        /// The device type is chosen by comparing the current address with the configured 340
        /// address, which decides which info file path is read.
        /// </summary>
        private string GetDeviceXmlPath()
        {
            if (main.ipAddress == Properties.Settings.Default.Device_GARRALIA340_IPAddress)
            {
                return "/var/garralia280info/sdtappInfo.xml";
            }
            else
            {
                return "/var/lock/garralia270appInfo.xml";
            }
        }

        /// <summary>
        /// Returns the device's update package version as one integer, 0 when the version file is
        /// missing or not in the expected form, and throws a localized connection error on any
        /// failure.
        /// </summary>
        private int GetDeviceUpdatePackageVersion(string ipAddress)
        {
            try
            {
                string updatePackageVersionFilePath = "/var/garralia280info/Log/updatePackageVersion.log";

                if (tf.FileExistsOnLinux(updatePackageVersionFilePath))
                {
                    string targetPath = Path.Combine(BusinessLogic.p_DynamicUpdateFolder, "updatePackageVersion.log");
                    tf.AddDownloadScpFile(targetPath, updatePackageVersionFilePath);
                    // ShowDialog runs the queued transfer; p_result tells whether it succeeded,
                    // and the queue is cleared on both paths.
                    tf.ShowDialog();

                    if (!tf.p_result)
                    {
                        if (tf != null)
                            tf.ClearFiles();
                        throw new Exception("Transfer timeout.");
                    }

                    else
                    {
                        if (tf != null)
                            tf.ClearFiles();
                    }

                    // The file is expected to hold exactly two parts separated by '#', with the
                    // version after the '#'.
                    string[] updatePackageVersion = File.ReadAllText(targetPath).Split('#');
                    if (updatePackageVersion.Length == 2)
                    {
                        Version t = new Version(updatePackageVersion[1]);
                        // Joins major, minor and build digits as text: version 1.2.3 becomes 123
                        // and 2.10.4 becomes 2104.
                        return int.Parse(string.Format("{0}{1}{2}", t.Major, t.Minor, t.Build));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error transferring update packge version file from device at address " + ipAddress + " exception: " + ex.Message, Log.Level.ERROR);
                // Every failure, including the transfer timeout above, is logged and rethrown as
                // the same localized connection message.
                throw new Exception(_ResManager.GetString("z_msgErrorCouldNotConnectToDevice", CultureInfo.CurrentUICulture).Replace("\\n", "\n") + "\n\n");
            }
            finally
            {
                // Sets the shared progress to 15 whether or not the read succeeded.
                p_DelegateUpdateProgressBar(m_Progress = 15);
            }

            return 0;
        }

        /// <summary>
        /// Counts down once per second and stops early when tsc completes; if it reaches zero it
        /// completes tscTimer with true. For example, 3 gives about three seconds; 0 is decremented
        /// past zero and wraps to uint.MaxValue.
        /// </summary>
        private void WaitTimeout(uint second, TaskCompletionSource<bool> tsc, TaskCompletionSource<bool> tscTimer)
        {
            // Local copy because the countdown changes it and logs the remaining seconds.
            uint sec = second;
            while (Thread.CurrentThread.IsAlive)
            {
                if (tsc.Task.IsCompleted)
                {
                    Console.WriteLine("WaitTimeout: break on tsc task " + sec);
                    break;
                }

                Thread.Sleep(1000);
                sec--;
                if (sec == 0)
                {
                    if (tscTimer != null)
                        tscTimer.TrySetResult(true);

                    Console.WriteLine("WaitTimeout: break on tscTimer task " + sec);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the device poller and the timer on two threads and spins until either completion
        /// source finishes; returns true only if the device answered before the timer expired.
        /// </summary>
        private bool waitForDevicePowerOn(uint timeout)
        {
            TaskCompletionSource<bool> tsc = new TaskCompletionSource<bool>();
            TaskCompletionSource<bool> tscTimer = new TaskCompletionSource<bool>();
            // Both threads share the two completion sources, which carry the signal between them:
            // tsc for "device found", tscTimer for "time expired".
            Thread timerThread = new Thread(() => WaitTimeout(timeout, tsc, tscTimer));
            Thread waitdeviceThread = new Thread(() => _waitForDevice(tsc, tscTimer));

            waitdeviceThread.Start();
            timerThread.Start();

            // An empty loop keeps the calling thread busy until one of the two sources completes.
            do
            {
            } while (tsc.Task.IsCompleted == false && tscTimer.Task.IsCompleted == false);

            return tsc.Task.IsCompleted && tsc.Task.Result;
        }

        /// <summary>
        /// Polls the 340 device every 500 ms until it answers or the timer source completes;
        /// exceptions from the check are printed and polling continues.
        /// </summary>
        private void _waitForDevice(TaskCompletionSource<bool> tsc, TaskCompletionSource<bool> tscTimer)
        {
            // The current thread is always alive while it runs, so the loop ends only through the
            // break statements.
            while (Thread.CurrentThread.IsAlive)
            {
                try
                {

                    // On success, tsc gets true and tscTimer is completed with false, so the
                    // waiting thread sees a device hit rather than a timeout.
                    if (main.isDeviceConnected(Properties.Settings.Default.Device_GARRALIA340_IPAddress, Properties.Settings.Default.Device_GARRALIA340_RootPassword, "root"))
                    {
                        if (tsc != null)
                            tsc.SetResult(true);
                        if (tscTimer != null)
                            tscTimer.TrySetResult(false);
                        break;
                    }
                    else
                    {
                        if (tscTimer.Task.IsCompleted)
                            break;
                        Thread.Sleep(500);
                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Builds the device description used for the update request: it downloads the device's
        /// info XML, asks the device webservice for its version, applies the host's live device
        /// info, and converts the text values to numbers.
        /// </summary>
        public GARRALIADeviceInfo GetDeviceInfo(string ipAddress)
        {
            // Reuses the current transfer form when UpdateDevice already made one; otherwise it
            // creates one for this address.
            if (tf == null)
            {
                tf = new TransferForm(ipAddress, !m_ShowMessageBoxes, main.sshCp_OnTransferStart, main.sshCp_OnTransferProgress, main.sshCp_OnTransferEnd);
            }

            p_DelegateUpdateStatus("Getting device information.");
            Log.Instance.LogMsg("Loading device information from device " + ipAddress, Log.Level.DEBUG);
            p_DelegateUpdateProgressBar(m_Progress = 10);

            bool fileExistsOnLinux;

            try
            {
                string deviceInfoFile = GetDeviceXmlPath();
                // Whether the info file exists decides below between loading the downloaded values
                // and using fixed defaults.
                fileExistsOnLinux = tf.FileExistsOnLinux(deviceInfoFile);

                if (fileExistsOnLinux)
                {
                    string targetPath = Path.Combine(BusinessLogic.p_DynamicUpdateFolder, "device.xml");
                    tf.AddDownloadScpFile(targetPath, deviceInfoFile);
                    tf.ShowDialog();

                    if (!tf.p_result)
                    {
                        if (tf != null)
                            tf.ClearFiles();
                        throw new Exception("Transfer timeout.");
                    }
                    else
                    {
                        if (tf != null)
                            tf.ClearFiles();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error transferring identification file from device at address " + ipAddress + " exception: " + ex.Message, Log.Level.ERROR);
                // Any transfer error aborts with the localized connection message; the finally
                // block still sets progress to 15.
                throw new Exception(_ResManager.GetString("z_msgErrorCouldNotConnectToDevice", CultureInfo.CurrentUICulture).Replace("\\n", "\n") + "\n\n");
            }
            finally
            {
                p_DelegateUpdateProgressBar(m_Progress = 15);
            }

            // Stays -1 when the webservice does not answer with 200 OK or the version check
            // throws.
            int webserviceVersion = -1;

            try
            {
                if (checkWsStatus(main.ipAddress))
                {
                    webserviceVersion = getWsVersion(main.ipAddress);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error checking webservice version: " + ex.Message, Log.Level.ERROR);
            }


            // When the file was found, its values are loaded through XMLDeviceInfo and the
            // webservice version is added.
            XMLDeviceInfo xdi = new XMLDeviceInfo();

            if (fileExistsOnLinux)
            {
                xdi.OpenDocument();
                xdi.LoadDeviceInfo();
                xdi.p_webserviceVersion = webserviceVersion.ToString();
                if (!ShowMessageBoxes)
                {
                    LogMe("Loaded device parameters " +
                        "[eqNr=" + xdi.p_eqNr +
                        ",pcbNr=" + xdi.p_PCBNr +
                        ",pcbIssue=" + xdi.p_PCBIssue +
                        ",firmware=" + xdi.p_firmwareVersion +
                        ",fpga=" + xdi.p_fpgaVersion +
                        ",infoVersion=" + xdi.p_infoVersion +
                        ",kernel=" + xdi.p_kernelVersion +
                        ",uboot=" + xdi.p_ubootVersion +
                         ",webservice=" + xdi.p_webserviceVersion +
                    "]", Log.Level.DEBUG);
                }
            }
            else
            {
                //device info file not yet on box
                xdi.p_eqNr = "1";
                xdi.p_PCBSerialId = "1";
                xdi.p_PCBNr = "1";
                xdi.p_PCBIssue = "5";
                xdi.p_firmwareVersion = "905";
                xdi.p_fpgaVersion = "372";
                xdi.p_infoVersion = "100";
                xdi.p_kernelVersion = "906";
                xdi.p_webserviceVersion = "0";
                xdi.p_ubootVersion = "1";
            }

            // Values from the host's live device info replace the equipment number, PCB serial id
            // and PCB number read from the file.
            if (main.m_deviceInfo != null)
            {
                //Use ExtraInfo from device, because wrong format on device
                xdi.p_eqNr = main.m_deviceInfo.p_DeviceNr.ToString();
                xdi.p_PCBSerialId = main.m_deviceInfo.p_PcbSerialId.ToString();
                xdi.p_PCBNr = main.m_deviceInfo.p_PcbNr.ToString();
            }

            GARRALIADeviceInfo deviceInfo = new GARRALIADeviceInfo();
            int i;
            // Each value is copied only if it parses as an integer; text that does not parse
            // leaves that property of GARRALIADeviceInfo as it was.
            if (int.TryParse(xdi.p_PCBNr, out i))
            {
                deviceInfo.p_PcbNr = i;
            }
            if (int.TryParse(xdi.p_eqNr, out i))
            {
                deviceInfo.p_DeviceNr = i;
            }
            deviceInfo.p_PcbSerialId = xdi.p_PCBSerialId;
            if (int.TryParse(xdi.p_PCBIssue, out i))
            {
                deviceInfo.p_PcbIssue = i;
            }
            if (int.TryParse(xdi.p_kernelVersion, out i))
            {
                deviceInfo.kernelVersionNo = i;
            }
            if (int.TryParse(xdi.p_fpgaVersion, out i))
            {
                deviceInfo.fpgaVersionNo = i;
            }
            if (int.TryParse(xdi.p_firmwareVersion, out i))
            {
                deviceInfo.firmwareVersionNo = i;
            }
            if (int.TryParse(xdi.p_webserviceVersion, out i))
            {
                deviceInfo.webserviceVersionNo = i;
            }
            if (int.TryParse(xdi.p_ubootVersion, out i))
            {
                deviceInfo.ubootVersionNo = i;
            }

            // A match with the configured 340 address marks the device as 340 and also reads its
            // update package version, which can throw.
            if (ipAddress == Properties.Settings.Default.Device_GARRALIA340_IPAddress)
            {
                deviceInfo.p_DeviceType = DeviceType.GARRALIA340_RND;
                deviceInfo.updatePackageVersionNo = GetDeviceUpdatePackageVersion(ipAddress);
            }

            return deviceInfo;
        }

        /// <summary>
        /// Returns the local backup path of a device database, downloading it at most once per
        /// update run, or an empty string if the file is missing on the device or could not be
        /// downloaded.
        /// </summary>
        private string GetDeviceDb(string _fullTargetFilePath)
        {
            string backupFullPath = "";

            // Cached paths are not checked on disk again; the earlier download is assumed to still
            // be at its backup path.
            if (m_DbCache.Contains(_fullTargetFilePath))
            {
                backupFullPath = GetBackupFullPath(_fullTargetFilePath);
            }
            else
            {
                if (tf.FileExistsOnLinux(_fullTargetFilePath))

                {
                    backupFullPath = DownloadDeviceDb(_fullTargetFilePath);

                    // Only successful downloads are cached, so a failed one is retried on the next
                    // call.
                    if (backupFullPath != "")
                    {
                        m_DbCache.Add(_fullTargetFilePath);
                    }
                }
            }

            return backupFullPath;
        }

        /// <summary>
        /// Backups are keyed by file name only, so two remote paths with the same file name share
        /// one local backup file.
        /// </summary>
        private string DownloadDeviceDb(string _fullTargetFilePath)
        {
            string backupFullPath = GetBackupFullPath(_fullTargetFilePath);

            // Creates the backup folder if needed, or removes an older backup so the download
            // writes a fresh copy.
            if (!Directory.Exists(BusinessLogic.p_BackupFolder))
            {
                Directory.CreateDirectory(BusinessLogic.p_BackupFolder);
            }
            else if (File.Exists(backupFullPath))
            {
                File.Delete(backupFullPath);
            }

            tf.AddDownloadScpFile(backupFullPath, _fullTargetFilePath);
            tf.ShowDialog();
            tf.ClearFiles();

            // ClearFiles above does not affect this check; p_result still holds the outcome of the
            // last ShowDialog.
            if (!tf.p_result)
            {
                LogMe("Could not download device database (" + Path.GetFileName(_fullTargetFilePath) + ")", "z_msgCloseProcessError", "z_capCloseProcessError", MessageBoxIcon.Error);
                
                return "";
            }

            return backupFullPath;
        }

        /// <summary>
        /// Stops the firmware, then reboots; both commands run in one transfer dialog, in the order
        /// queued.
        /// </summary>
        private bool RestartDevice()
        {
            p_DelegateUpdateStatus("Device will be restarted.");
            tf.AddSystemCommandScp("/sbin/garralia270stop", false);
            tf.AddSystemCommandScp("/sbin/reboot", false);
            tf.ShowDialog();

            if (!tf.p_result)
            {
                tf.ClearFiles();
                LogMe("", "z_msgStartProcessError", "z_capStartProcessError", MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as RestartDevice, but ends with poweroff; the return value decides which
        /// completion message UpdateDevice shows.
        /// </summary>
        private bool PoweroffDevice()
        {
            p_DelegateUpdateStatus("Device will be powered off.");
            tf.AddSystemCommandScp("/sbin/garralia270stop", false);
            tf.AddSystemCommandScp("/sbin/poweroff", false);
            tf.ShowDialog();

            if (!tf.p_result)
            {
                tf.ClearFiles();
                LogMe("", "z_msgPowerOffError", "z_capPowerOffError", MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Queues the form's own firmware stop command; on failure the error is shown and false
        /// returned, but callers do not check it.
        /// </summary>
        private bool StopGARRALIA270app()
        {
            p_DelegateUpdateStatus("Stopping firmware .");

            tf.AddGARRALIA270StopCommand();
            tf.ShowDialog();

            if (!tf.p_result)
            {
                tf.ClearFiles();
                LogMe("", "z_msgCloseProcessError", "z_capCloseProcessError", MessageBoxIcon.Error);

                return false;
            }

            Log.Instance.LogMsg("Firmware stopped.", Log.Level.DEBUG);
            tf.ClearFiles();
            return true;
        }

        /// <summary>
        /// Stops the named process on the device before its executable is replaced.
        /// </summary>
        private bool StopProcess(string _processName)
        {
            p_DelegateUpdateStatus("Stopping process.");

            tf.AddProcessScp(_processName);
            tf.ShowDialog();

            if (!tf.p_result)
            {
                tf.ClearFiles();
                LogMe("", "z_msgCloseProcessError", "z_capCloseProcessError", MessageBoxIcon.Error);

                return false;
            }
            Log.Instance.LogMsg("Stopped process.", Log.Level.DEBUG);
            tf.ClearFiles();
            return true;
        }

        private bool StartProcess(string _processName, bool suppressLoggingOutput)
        {
            p_DelegateUpdateStatus("Starting process.");
            // The process is started in the way the true argument selects; the last argument
            // controls whether its output is logged.
            tf.AddCommandScp(_processName, true, suppressLoggingOutput);
            tf.ShowDialog();


            if (!tf.p_result)
            {
                tf.ClearFiles();
                LogMe("", "z_msgStartProcessError", "z_capStartProcessError", MessageBoxIcon.Error);

                return false;
            }

            Log.Instance.LogMsg("Started process.", Log.Level.DEBUG);
            tf.ClearFiles();
            return true;
        }

        /// <summary>
        /// Downloads update images.
        /// </summary>
        /// <param name="updateResponse">UpdateRequestResponse.</param>
        /// <returns>Result of the download</returns>
        public bool DownloadUpdateImages(UpdateRequestResponse updateResponse, string updateImageLocalPath = "")
        {
            // Turns false on the first image that fails all attempts; later images are then
            // skipped, but the loop still finishes.
            bool returnValue = true;

            p_DelegateUpdateStatus("Retrieved update firmware information, downloading files..");

            foreach (UpdateImage updateImage in updateResponse.updateImages)
            {
                if (returnValue)
                {
                    // Database images are downloaded only when UpdateDb is set, matching the same
                    // rule in UploadUpdateImages.
                    if (updateImage.imageType != UpdateImageType.DataBaseFile || UpdateDb)
                    {
                        // By default each image goes into a folder named after its id under the
                        // update folder, which is where UploadUpdateImages looks for online
                        // images.
                        string imageLocalPath = updateImageLocalPath;
                        if (imageLocalPath == string.Empty)
                            imageLocalPath = Path.Combine(BusinessLogic.p_UpdateFolder, updateImage.id.ToString());

                        string fullUpdateImagePath = Path.Combine(imageLocalPath, updateImage.fileName);

                        // With caching on, an existing local file is reused without checking its
                        // version or content.
                        if (EnableUpdateImageFtpCaching && File.Exists(fullUpdateImagePath))
                        {
                            p_DelegateUpdateStatus(String.Format("File {0}/{1} (v{2}) fetched from local cache.", updateImage.filePath, updateImage.fileName, updateImage.version));
                        }
                        else
                        {
                            if (!Directory.Exists(imageLocalPath))
                            {
                                Directory.CreateDirectory(imageLocalPath);
                            }

                            // Each image can name its own FTP host and account, so a connection is
                            // set up for each image.
                            FtpConnection ftpConnection = new FtpConnection(m_DelegateUpdateProgressBar, m_DelegateSetupProgressBar);
                            ftpConnection.SetupFTPParameters(updateImage.ftpHost, updateImage.ftpUserName, updateImage.ftpPassword);

                            // i runs from 0 to m_retries inclusive: with 3 there is one first try
                            // and up to three retries.
                            for (int i = 0; i <= m_retries; i++)
                            {
                                Log.Instance.LogMsg("Downloading " + updateImage.imageDescription + " (v" + updateImage.version + ")", Log.Level.DEBUG);

                                if (i == 0)
                                {
                                    p_DelegateUpdateStatus("Downloading " + updateImage.imageDescription);
                                }
                                else
                                {
                                    p_DelegateUpdateStatus(String.Format("Downloading " + updateImage.imageDescription + " (retry {0}).", i));

                                    // A retry gets a brand-new connection rather than reusing the
                                    // failed one.
                                    ftpConnection = new FtpConnection(m_DelegateUpdateProgressBar, m_DelegateSetupProgressBar);
                                    ftpConnection.SetupFTPParameters(updateImage.ftpHost, updateImage.ftpUserName, updateImage.ftpPassword);
                                }

                                ftpConnection.DownloadFile(updateImage.filePath, fullUpdateImagePath, updateImage.fileName);

                                if (ftpConnection.p_Success)
                                {
                                    Log.Instance.LogMsg(String.Format("File {0}/{1} (v{2}) downloaded.", updateImage.filePath, updateImage.fileName, updateImage.version), Log.Level.DEBUG);

                                    break;
                                }
                                else if (i == m_retries)
                                {
                                    // Reported only after the last attempt fails.
                                    LogMe("Could not download the " + updateImage.imageDescription + " from the FTP server, aborting update process.", "", "z_msgDeviceUpdateError", MessageBoxIcon.Error);

                                    returnValue = false;
                                }
                            }
                        }
                        // One progress step per handled image, including cached ones and ones
                        // whose download failed.
                        p_DelegateUpdateProgressBar(m_Progress += 1);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Uploads each image to a temporary name, moves it over the target when the names differ,
        /// and then installs webservice, script and 340 images; it returns true or throws on the
        /// first failure.
        /// </summary>
        private bool UploadUpdateImages(List<UpdateImage> updateImages, bool isOfflineUpdate)
        {
            p_DelegateUpdateStatus("Files retrieved, uploading to device..");

            foreach (UpdateImage updateImage in updateImages)
            {
                string fullUpdateImagePath;

                // Progress rises by 2 for each image, once here and once at the end of the loop.
                p_DelegateUpdateProgressBar(m_Progress += 1);

                if (!isOfflineUpdate)
                {
                    fullUpdateImagePath = Path.Combine(BusinessLogic.p_UpdateFolder, updateImage.id.ToString());
                }
                else
                {
                    // Offline images are read from their own filePath; online ones from the id
                    // folder filled by DownloadUpdateImages.
                    fullUpdateImagePath = updateImage.filePath;
                }

                string fileName = Path.Combine(fullUpdateImagePath, updateImage.fileName);

                // The firmware or network process is stopped before its file is replaced; ELF
                // firmware is started again only by UpdateDevice or by the failure paths below.
                if (updateImage.imageType == UpdateImageType.ELF)
                {
                    StopGARRALIA270app();
                }
                else if (updateImage.imageType == UpdateImageType.NetworkInterface)
                {
                    StopProcess(updateImage.targetFileName);
                }

                // Database images are skipped unless UpdateDb is set, so DbUpdated stays false for
                // them.
                if (updateImage.imageType != UpdateImageType.DataBaseFile || UpdateDb)
                {
                    Log.Instance.LogMsg(String.Format("Uploading {0} (v{1})", updateImage.imageDescription, updateImage.version), Log.Level.DEBUG);
                    p_DelegateUpdateStatus(String.Format("Uploading {0} (v{1})", updateImage.imageDescription, updateImage.version));

                    // Uploads to a temporary name first, so a failed transfer does not leave a
                    // broken target file.
                    tf.AddUploadScpFile(fileName, updateImage.targetFilePath + updateImage.tempFileName);
                    tf.ShowDialog();
                    tf.ClearFiles();

                    // On failure, stopped firmware is started again before the exception ends the
                    // update.
                    if (!tf.p_result)
                    {
                        if (updateImage.imageType == UpdateImageType.ELF)
                            StartProcess("garralia270app", true); // the firmware was stopped for this upload
                        throw new Exception(String.Format("Error uploading {0}", updateImage.imageDescription));
                    }

                    Log.Instance.LogMsg(String.Format("Uploaded {0} (v{1}).", updateImage.imageDescription, updateImage.version), Log.Level.DEBUG);

                    // 340 packages are run from their uploaded name by SSH and are never copied to
                    // a target name.
                    if (updateImage.imageType != UpdateImageType.GARRALIA340_RND &&
                        updateImage.tempFileName != updateImage.targetFileName)
                    {
                        Log.Instance.LogMsg("Replacing " + updateImage.imageTypeDisplayName + ".", Log.Level.DEBUG);
                        p_DelegateUpdateStatus("Replacing " + updateImage.imageTypeDisplayName + ".");

                        tf.AddCopyScpTask(updateImage.targetFilePath + updateImage.tempFileName, updateImage.targetFilePath + updateImage.targetFileName);
                        tf.ShowDialog();
                        tf.ClearFiles();

                        if (!tf.p_result)
                        {
                            if (updateImage.imageType == UpdateImageType.ELF)
                                StartProcess("garralia270app", true); // the firmware was stopped for this upload
                            throw new Exception("Error copying " + updateImage.imageTypeDisplayName + ", aborting update process.");
                        }

                        Log.Instance.LogMsg(updateImage.imageTypeDisplayName + " replaced.", Log.Level.DEBUG);
                    }

                    // DbUpdated tells the host that a database image was written to the device.
                    if (updateImage.imageType == UpdateImageType.DataBaseFile)
                    {
                        DbUpdated = true;
                    }
                    else if (updateImage.imageType == UpdateImageType.Webservice || updateImage.imageType == UpdateImageType.Scripts)
                    {
                        Log.Instance.LogMsg("Installing " + updateImage.imageTypeDisplayName + " (v" + updateImage.version + ").", Log.Level.DEBUG);
                        tf.ClearFiles();
                        p_DelegateUpdateStatus("Installing " + updateImage.imageTypeDisplayName + " (v" + updateImage.version + ").");

                        if (updateImage.imageType == UpdateImageType.Webservice)
                        {
                            // The webservice is installed through a fixed script path, not the
                            // image's own target path.
                            tf.AddSystemCommandScp("./../home/webservice.update", false);
                        }
                        else
                        {
                            // Script images run their own uploaded file as the install command.
                            tf.AddSystemCommandScp(updateImage.fullTargetFilePath, false);
                        }

                        tf.ShowDialog();
                        tf.ClearFiles();

                        if (!tf.p_result)
                        {
                            throw new Exception("Error Installing " + updateImage.imageTypeDisplayName + ", aborting update process.");
                        }

                        Log.Instance.LogMsg(updateImage.imageTypeDisplayName + " Installed.", Log.Level.DEBUG);
                    }
                    else if (updateImage.imageType == UpdateImageType.GARRALIA340_RND)
                    {
                        p_DelegateUpdateStatus(("Installing " + updateImage.imageTypeDisplayName + " (v" + updateImage.version + ")."));
                        // A false result from the SSH install aborts the update.
                        if (!GARRALIA340DeviceUpdate(updateImage))
                        {
                            throw new Exception("Error Installing " + updateImage.imageTypeDisplayName + ", aborting update process.");
                        }
                    }
                }

                p_DelegateUpdateProgressBar(m_Progress += 1);
            }

            // Reached only when no step threw.
            return true;
        }

        /// <summary>
        /// Runs the flash test with 30 copies.
        /// </summary>
        public bool TestFlash()
        {
            return TestFlash(30);
        }
        /// <summary>
        /// Tests file transfer to the device: it uploads the local firmware file noOfTests times,
        /// downloads each copy back, compares it byte by byte, and finally deletes the test copies.
        /// </summary>
        public bool TestFlash(int noOfTests)
        {
            bool returnValue = true;
            string firmwareFileToFlash = BusinessLogic.p_UpdateFolder + "//firmware.tallalin";

            main.ValidateIPAddress();

            if (main.ipAddress == string.Empty)
                return false;

            if (tf == null)
                tf = new TransferForm(main.ipAddress, !m_ShowMessageBoxes, main.sshCp_OnTransferStart, main.sshCp_OnTransferProgress, main.sshCp_OnTransferEnd);

            // Copy names use a three-digit counter, so i = 7 gives /home/garralia270app.007; a
            // failed upload marks the test failed but the loop goes on.
            for (int i = 1; i <= noOfTests; i++)
            {
                string newfilename = "/home/garralia270app." + i.ToString().PadLeft(3, '0');

                LogMe("Uploading firmware (" + i.ToString() + ")");

                tf.AddUploadScpFile(firmwareFileToFlash, newfilename);
                tf.ShowDialog();

                LogMe("Firmware uploaded.", Log.Level.DEBUG);

                if (!tf.p_result)
                {
                    tf.ClearFiles();
                    LogMe("Error uploading firmware!!", Log.Level.ERROR);
                    returnValue = false;
                }
                tf.ClearFiles();
            }

            // The read-back phase runs only if every upload succeeded.
            if (returnValue)
            {
                for (int i = 1; i <= noOfTests; i++)
                {
                    string savepath = Path.Combine(BusinessLogic.p_DynamicUpdateFolder, "garralia270app." + i.ToString().PadLeft(3, '0'));
                    string pathName = "/home/garralia270app." + i.ToString().PadLeft(3, '0');

                    LogMe("Downloading firmware from device (" + i.ToString() + ")");

                    tf.AddDownloadScpFile(savepath, pathName);
                    tf.ShowDialog();

                    LogMe("Firmware downloaded.", Log.Level.DEBUG);

                    if (!tf.p_result)
                    {
                        tf.ClearFiles();
                        LogMe("Error downloading firmware!!", Log.Level.ERROR);
                        returnValue = false;
                    }
                    else
                    {
                        tf.ClearFiles();

                        // Each downloaded copy is compared with the original local file.
                        if (FileCompare(savepath, firmwareFileToFlash))
                        {
                            LogMe("Compare: file copy " + i.ToString() + " OK", Log.Level.DEBUG);
                        }
                        else
                        {
                            LogMe("Compare: file copy " + i.ToString() + " NOT OK!!!!", Log.Level.DEBUG);
                            returnValue = false;
                        }
                    }
                }
            }

            // Cleanup runs whatever the result, removing every test copy with one wildcard
            // command.
            LogMe("Clean up: remove test files from tallalin.");
            tf.AddCommand("rm /home/garralia270app.*");
            tf.ShowDialog();

            // A failed cleanup returns false even if every copy compared equal.
            if (!tf.p_result)
            {
                tf.ClearFiles();
                LogMe("Error cleaning up", Log.Level.ERROR);
                return false;
            }

            tf.ClearFiles();
            LogMe("Clean up OK.");

            return returnValue;
        }

        /// <summary>
        /// Returns true for two paths that are the same string; otherwise opens both files and
        /// compares them byte by byte.
        /// </summary>
        private bool FileCompare(string file1, string file2)
        {
            if (file1 == file2)
                return true;

            int file1byte;
            int file2byte;

            // Both streams are opened with FileMode.Open, so a missing file throws
            // FileNotFoundException to the caller.
            using (FileStream fs1 = new FileStream(file1, FileMode.Open))
            using (FileStream fs2 = new FileStream(file2, FileMode.Open))
            {
                // Kontrollerar filens längd
                if (fs1.Length != fs2.Length)
                {
                    // Files of different length are unequal without reading any byte.
                    return false;
                }

                // Reads until bytes differ or both reach the end, where ReadByte returns -1 for
                // both; with equal lengths, the last bytes read are then equal only if every byte
                // matched.
                do
                {
                    file1byte = fs1.ReadByte();
                    file2byte = fs2.ReadByte();
                }
                while ((file1byte == file2byte) && (file1byte != -1));
            }

            // For example, files 01 02 and 01 03 stop at 02 against 03 and give false; equal files
            // end at -1 minus -1, which is 0 and gives true.
            return ((file1byte - file2byte) == 0);
        }

        /// <summary>
        /// Runs devcon.exe from the resources folder to enable or disable every USB device whose
        /// hardware id starts with the given vendor prefix.
        /// </summary>
        private void ToggleUSB(bool _enable)
        {
            Process p = new Process();
            string ourVendorId = "Vid_0525";

            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.FileName = @"resources\devcon.exe";

            // The @ prefix and trailing * make devcon match all USB instance ids that start with
            // this vendor id.
            if (_enable)
                p.StartInfo.Arguments = "enable @USB\\" + ourVendorId + "*";
            else
                p.StartInfo.Arguments = "disable @USB\\" + ourVendorId + "*";

            p.Start();
            // Standard output is read fully before waiting, so the child process cannot block on a
            // full output pipe.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
        }

        /// <summary>
        /// Handle log and write errors to MessageBox
        /// </summary>
        private void LogMe(string _extraErrorMsg)
        {
            // Logs at ERROR level with an error icon, including the progress texts TestFlash
            // passes.
            LogMe(_extraErrorMsg, "", "", Log.Level.ERROR, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Handle log and write errors to MessageBox
        /// </summary>
        private void LogMe(string _extraErrorMsg, Log.Level _logLevel)
        {
            // Maps WARNING and ERROR to matching icons; every other level, such as DEBUG, gets the
            // information icon.
            MessageBoxIcon msgIcon;

            switch (_logLevel)
            {
                case Log.Level.WARNING:
                    msgIcon = MessageBoxIcon.Warning;
                    break;

                case Log.Level.ERROR:
                    msgIcon = MessageBoxIcon.Error;
                    break;

                default:
                    msgIcon = MessageBoxIcon.Information;
                    break;
            }

            // No resource label is passed, so any message box from this overload is a plain box
            // without caption or icon.
            LogMe(_extraErrorMsg, "", "", _logLevel, msgIcon);
        }

        /// <summary>
        /// Handle log and write errors to MessageBox
        /// </summary>
        private void LogMe(string _extraErrorMsg, string _errorLabel, MessageBoxIcon _msgIcon)
        {
            // No caption label is passed, so a message box here looks up the caption under an
            // empty key.
            LogMe(_extraErrorMsg, _errorLabel, "", Log.Level.ERROR, _msgIcon);
        }

        /// <summary>
        /// Handle log and write errors to MessageBox
        /// </summary>
        private void LogMe(string _extraErrorMsg, string _errorLabel, string _captionLabel, MessageBoxIcon _msgIcon)
        {
            LogMe(_extraErrorMsg, _errorLabel, _captionLabel, Log.Level.ERROR, _msgIcon);
        }

        /// <summary>
        /// Handle log and write errors to MessageBox
        /// </summary>
        private void LogMe(string _extraErrorMsg, string _errorLabel, string _captionLabel, Log.Level _logLevel, MessageBoxIcon _msgIcon)
        {
            // Central logger: builds the text from an optional localized label plus extra text,
            // shows it when message boxes are on, and always sends it to the status delegate and
            // to the log.
            string errorMsg = "";

            if (_errorLabel != "")
            {
                errorMsg = _ResManager.GetString(_errorLabel, CultureInfo.CurrentUICulture).Replace("\\n", "\n");
            }

            // The label text is trimmed and joined to the extra text by one space; label "Error."
            // with extra "x" gives "Error. x", and no label gives " x".
            string completeExMsg = (errorMsg + " ").Trim() + " " + _extraErrorMsg;

            if (ShowMessageBoxes)
            {
                // Without a label there is no caption key either, so a plain box is shown.
                if (_errorLabel == "")
                {
                    MessageBox.Show(completeExMsg);
                }
                else
                {
                    string caption = _ResManager.GetString(_captionLabel, CultureInfo.CurrentUICulture).Replace("\\n", "\n");
                    MessageBox.Show(completeExMsg, caption, MessageBoxButtons.OK, _msgIcon);
                }
            }

            // Sent to the status delegate and the log even when no message box is shown.
            p_DelegateUpdateStatus(completeExMsg);
            Log.Instance.LogMsg(completeExMsg, _logLevel);
        }

        /// <summary>
        /// Matches the thread-finished delegate signature and does nothing.
        /// </summary>
        public void ThreadFinished(string msg, int code)
        {
        }

        /// <summary>
        /// Default status handler set by the constructor; it ignores all messages.
        /// </summary>
        public void LocalUpdateHandler(object msg)
        {
        }

        /// <summary>
        /// Logs string messages at DEBUG level; messages of any other type are ignored.
        /// </summary>
        public void UpdateStatus(object msg)
        {
            string txt = msg as String;
            if (txt != null)
            {
                Log.Instance.LogMsg(txt, Log.Level.DEBUG);
            }
        }

        public void UpdateProgressBar(int value)
        {
        }

        public void SetupProgressBar(int min, int max, int value)
        {
        }

        /// <summary>
        /// Maps a remote path to the backup folder by file name only; for example, /home/static.db
        /// becomes static.db inside the backup folder.
        /// </summary>
        private static string GetBackupFullPath(string _fullTargetFilePath)
        {
            return Path.Combine(BusinessLogic.p_BackupFolder, Path.GetFileName(_fullTargetFilePath));
        }

        /// <summary>
        /// Reads the key bit table from the configured 2xx address and shows the value at index 20;
        /// errors are shown as device-update errors.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                KeyBitInfo ki = new KeyBitInfo();
                // Uses the configured 2xx address, not the address the host validated.
                DigitalMessageTransfer dMt = new DigitalMessageTransfer(Properties.Settings.Default.Device_GARRALIA2xx_IPAddress);
                dMt.ReadKeyBitInformation(ki);
                MessageBox.Show(ki.p_KeyBit[20].ToString(), "Webservice key enabled");


            }
            catch (Exception ex)
            {
                LogMe(ex.Message, "z_msgDeviceUpdateError", "z_capDeviceUpdateError", MessageBoxIcon.Error);
                LogMe("Webservice check failed.", Log.Level.DEBUG);
            }
        }



        /// <summary>
        /// Returns true only when the device's xmlservice CGI answers 200 OK; any exception,
        /// including the WebException that GetResponse throws for error status codes, gives false.
        /// </summary>
        public bool checkWsStatus(string ipAddress)
        {
            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/cgi-bin/xmlservice.cgi", ipAddress));
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK) //Webserive is running on device
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the xmlservice CGI for its version and reads /envelope/body/version; exceptions
        /// from the request or XML parsing reach the caller.
        /// </summary>
        public int getWsVersion(string ipAddress)
        {
            // -1 stays only when the response is not 200 OK; once the XML loads, TryParse sets it
            // to 0 if the text is not an integer.
            int retVal = -1;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/cgi-bin/xmlservice.cgi?action=getversion", ipAddress));
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode == HttpStatusCode.OK) //Webserive is running on device
                {
                    var xmlDocument = new XmlDocument();
                    // With no resolver, the XML document does not fetch external entities or DTDs
                    // while loading the device response.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(response.GetResponseStream());
                    // Get version
                    int.TryParse(xmlDocument.DocumentElement.SelectSingleNode("/envelope/body/version").InnerText, out retVal);

                }
            }
            return retVal;
        }
    }
}
