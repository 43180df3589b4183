/*
 * Drives a device update from a single button. It reads the IP address from the owning
 * GARRALIA270UserControl and pulls an info file off the device through a TransferForm. It parses
 * that file with XMLDeviceInfo and asks the update server, via WebConnection, which of three parts
 * need replacing: firmware, FPGA bitstream and kernel. Every needed part is first downloaded over
 * FTP with retries, and only then is each one uploaded to a ".update" staging name on the device
 * and copied over the live file. Status text goes through p_DelegateUpdateStatus, and FTP progress
 * goes to main's progress-bar methods. An exception anywhere ends in one catch that reports its
 * message.
 */
using System;
using System.Windows.Forms;
using SingletonLogger.Logger;
using NormeDex.TALLALIN.Synchronisation;
using NormeDex.XML;
using NormeDex.Business;
using NormeDex.GARRALIA;
using NormeDex.TCP;
using System.Timers;

namespace NormeDex.TALLALIN
{
    public partial class OnlineMode : UserControl
    {
        private DelegateSetupProgressBar m_DelegateSetupProgressBar;
        private DelegateUpdateProgressBar m_DelegateUpdateProgressBar;
        private DelegateUpdateStatus m_DelegateUpdateStatus;
        private DelegateThreadFinished m_DelegateThreadFinished;
        /// <summary>
        /// Each click replaces web, and ftp is replaced on every retry, so these fields always hold
        /// the most recent connection.
        /// </summary>
        private WebConnection web;
        private FtpConnection ftp;
        /// <summary>
        /// The owning control supplies the IP address and the progress-bar callbacks used by the
        /// FTP downloads.
        /// </summary>
        private GARRALIA270UserControl main;

        public OnlineMode(GARRALIA270UserControl main)
        {
            // InitializeComponent wires btn_UpdateDevice.Click to the handler below, so the button
            // does nothing until this runs.
            InitializeComponent();
            this.main = main;
        }

        private void btn_UpdateDevice_Click(object sender, EventArgs e)
        {
            try
            {
                // ValidateIPAddress runs before ipAddress is read. An empty result ends the click
                // silently, with no message and no log entry.
                main.ValidateIPAddress();
                if (main.ipAddress == String.Empty) { return; }
                
                // This local copy is used for every transfer and is stored at the end of the
                // update.
                string ipAddress = main.ipAddress;
                // The status delegate is called directly, so p_DelegateUpdateStatus must be
                // assigned before the button can be clicked.
                p_DelegateUpdateStatus("Getting device information.");
                Log.Instance.LogMsg("Loading device information from device " + main.ipAddress, Log.Level.INFORMATION);
                TransferForm transferForm;
                // Any failure here, including a transfer whose p_result is false, is turned into
                // the same "Could not connect" message followed by a return, so the outer catch
                // never sees it.
                try
                {
                    transferForm = new TransferForm(ipAddress, false);
                    transferForm.AddDownloadFile(BusinessLogic.p_DynamicUpdateFolder + "\\device.xml", "/var/lock/garralia270appInfo.xml");
                    transferForm.ShowDialog();
                    if (transferForm.p_result == false) { throw new Exception("Transfer timeout."); }
                }
                catch (Exception ex)
                {
                    Log.Instance.LogMsg("Error transferring identification file from device at address " + ipAddress + " exception: " + ex.Message, Log.Level.ERROR);
                    MessageBox.Show("Could not connect to device. Is the device powered on?");
                    return;
                }
                // The device info is parsed only after the transfer has succeeded. OpenDocument is
                // called before LoadDeviceInfo.
                XMLDeviceInfo deviceInfo = new XMLDeviceInfo();
                deviceInfo.OpenDocument();
                deviceInfo.LoadDeviceInfo();
                Log.Instance.LogMsg("Loaded device parameters " + deviceInfo.ToString(), Log.Level.INFORMATION);

                p_DelegateUpdateStatus("Trying to access update server.");
                web = new WebConnection(deviceInfo);

                // GetXMLFile must run before ParseXMLParameters, which fills the server,
                // credential, filename and path properties read below.
                web.GetXMLFile();
                Log.Instance.LogMsg("Got XML response " + web.p_XMLResponse, Log.Level.INFORMATION);

                web.ParseXMLParameters();
                // A null filename means that part needs no update. When all three are null,
                // nothing is downloaded, but the customer message and the IP storage further down
                // still run.
                if (web.p_FirmwareFilename == null && web.p_FpgaFilename == null && web.p_KernelFilename == null)
                {
                    p_DelegateUpdateStatus("Retrieved update firmware information, eveything up to date.");
                    MessageBox.Show("No new updates available. Device is up to date.");
                }
                else
                {
                    // The loops run while i <= retry, so retry = 3 gives four attempts: i = 0 is
                    // the first try and i = 1, 2, 3 are the retries shown in the status text.
                    int retry = 3;
                    p_DelegateUpdateStatus("Retrieved update firmware information, downloading files..");
                    //downloading files section
                    ftp = new FtpConnection(new DelegateUpdateProgressBar(main.UpdateProgressBar), new DelegateSetupProgressBar(main.SetupProgressBar));
                    ftp.SetupFTPParameters(web.p_Server, web.p_Username, web.p_Password);

                    // One TransferForm is reused for every device-side step. ClearFiles is called
                    // between steps so that a task already queued is not run again by the next
                    // ShowDialog.
                    TransferForm form = new TransferForm(ipAddress, false);

                    if (web.p_FirmwareFilename != null)
                    {
                        // All downloads finish before any upload starts, so a download that fails
                        // on its last attempt aborts while the device is still untouched.
                        for (int i = 0; i <= retry; i++)
                        {
                            Log.Instance.LogMsg("Downloading firmware.", Log.Level.INFORMATION);
                            if (i == 0) { p_DelegateUpdateStatus("Downloading firmware."); }
                            else 
                            {
                                p_DelegateUpdateStatus(String.Format("Downloading firmware (retry {0}).", i));
                                // On a retry a new FtpConnection is built and set up again. The
                                // first attempt uses the connection created above.
                                ftp = new FtpConnection(new DelegateUpdateProgressBar(main.UpdateProgressBar), new DelegateSetupProgressBar(main.SetupProgressBar));
                                ftp.SetupFTPParameters(web.p_Server, web.p_Username, web.p_Password);
                            }

                            // The local file name is fixed, and the upload step later reads from
                            // this exact path.
                            ftp.DownloadFile(web.p_FirmwarePath, BusinessLogic.p_UpdateFolder + "\\firmware.tallalin", web.p_FirmwareFilename);
                            if (ftp.p_Success == true) 
                            {
                                Log.Instance.LogMsg(String.Format("file {0} path {1} downloaded.", web.p_FirmwareFilename, web.p_FirmwarePath), Log.Level.INFORMATION); 
                                break; 
                            }
                            else 
                            { 
                                // Only the last attempt (i == retry) reports the failure and
                                // returns. Earlier failures simply loop to the next attempt.
                                if (i == retry) 
                                { 
                                    MessageBox.Show("Could not download the firmware from the FTP server, aborting update process."); 
                                    return; 
                                } 
                            }
                        }
                    }
                    if (web.p_FpgaFilename != null)
                    {
                        // Same four-attempt pattern as the firmware, writing the bitstream to a
                        // fixed local name.
                        for (int i = 0; i <= retry; i++)
                        {
                            Log.Instance.LogMsg("Downloading bitstream.", Log.Level.INFORMATION);
                            if (i == 0) { p_DelegateUpdateStatus("Downloading bitstream."); }
                            else
                            {
                                p_DelegateUpdateStatus(String.Format("Downloading bitstream (retry {0}).", i));
                                ftp = new FtpConnection(new DelegateUpdateProgressBar(main.UpdateProgressBar), new DelegateSetupProgressBar(main.SetupProgressBar));
                                ftp.SetupFTPParameters(web.p_Server, web.p_Username, web.p_Password);
                            }
                            ftp.DownloadFile(web.p_FpgaPath, BusinessLogic.p_UpdateFolder + "\\tallalin.bit", web.p_FpgaFilename);
                            if (ftp.p_Success == true) 
                            { 
                                Log.Instance.LogMsg(String.Format("file {0} path {1} downloaded.", web.p_FpgaFilename, web.p_FpgaPath), Log.Level.INFORMATION); 
                                break; 
                            }
                            else { if (i == retry) { MessageBox.Show("Could not download the bitstream from the FTP server, aborting update process."); return; } }
                        }
                    }
                    if (web.p_KernelFilename != null)
                    {
                        // Same four-attempt pattern again, writing the kernel image to a fixed
                        // local name.
                        for (int i = 0; i <= retry; i++)
                        {
                            Log.Instance.LogMsg("Downloading kernel.", Log.Level.INFORMATION);
                            if (i == 0) { p_DelegateUpdateStatus("Downloading kernel."); }
                            else
                            {
                                p_DelegateUpdateStatus(String.Format("Downloading kernel (retry {0}).", i));
                                ftp = new FtpConnection(new DelegateUpdateProgressBar(main.UpdateProgressBar), new DelegateSetupProgressBar(main.SetupProgressBar));
                                ftp.SetupFTPParameters(web.p_Server, web.p_Username, web.p_Password);
                            }
                            ftp.DownloadFile(web.p_KernelPath, BusinessLogic.p_UpdateFolder + "\\uImage", web.p_KernelFilename);
                            if (ftp.p_Success == true) 
                            { 
                                Log.Instance.LogMsg(String.Format("file {0} path {1} downloaded.", web.p_KernelFilename, web.p_KernelPath), Log.Level.INFORMATION); 
                                break; 
                            }
                            else { if (i == retry) { MessageBox.Show("Could not download the kernel from the FTP server, aborting update process."); return; } }
                        }
                    }
                    
                    //upload files section
                    if (web.p_FirmwareFilename != null)
                    {
                        Log.Instance.LogMsg("Updating firmware.", Log.Level.INFORMATION);

                        //stop app
                        p_DelegateUpdateStatus("Stopping process.");
                        // The device process is stopped before its binary is replaced. If stopping
                        // fails, the update aborts before anything has been uploaded.
                        form.AddProcess("garralia270app");
                        form.ShowDialog();
                        if (form.p_result == false) 
                        { 
                            Log.Instance.LogMsg("Error stopping process, aborting update process.", Log.Level.ERROR);
                            MessageBox.Show("Error stopping process, aborting update process."); 
                            return; 
                        }
                        Log.Instance.LogMsg("Stopped process.", Log.Level.INFORMATION);
                        // Clears the stop-process task so it is not run again along with the
                        // upload.
                        form.ClearFiles();

                        //upload file section
                        p_DelegateUpdateStatus("Uploading firmware.");
                        // The firmware goes to a ".update" name first. A failed upload leaves the
                        // live binary in place.
                        form.AddUploadFile(BusinessLogic.p_UpdateFolder + "\\firmware.tallalin", "/sbin/garralia270app.update");
                        form.ShowDialog();
                        Log.Instance.LogMsg("Uploaded firmware.", Log.Level.INFORMATION);
                        if (form.p_result == false) 

                        { 
                            Log.Instance.LogMsg("Error uploading firmware, aborting update process.", Log.Level.ERROR);
                            // On failure the process that was stopped is started again, because
                            // the live binary has not been changed yet. The result of that restart
                            // is not checked.
                            form.ClearFiles();
                            form.AddCommand("garralia270app &");
                            form.ShowDialog();

                            MessageBox.Show("Error uploading firmware, aborting update process."); 
                            return; 
                        }
                        form.ClearFiles();

                        p_DelegateUpdateStatus("Copying firmware.");
                        // The copy over the live binary happens only after the whole upload has
                        // succeeded.
                        form.AddCopyTask("/sbin/garralia270app.update", "/sbin/garralia270app");
                        form.ShowDialog();
                        if (form.p_result == false) 
                        {
                            Log.Instance.LogMsg("Error copying firmware, aborting update process.", Log.Level.ERROR);
                            // Same restart-on-failure step as after a failed upload, so the device
                            // is not left with its process stopped.
                            form.ClearFiles();
                            form.AddCommand("garralia270app &");
                            form.ShowDialog();
                            MessageBox.Show("Error copying firmware, aborting update process."); 
                            return; 
                        }
                        Log.Instance.LogMsg("Copied firmware.", Log.Level.INFORMATION);
                        form.ClearFiles();

                        //start app
                        p_DelegateUpdateStatus("Starting process.");
                        // The trailing "&" starts the process in the background on the device.
                        form.AddCommand("garralia270app &");
                        form.ShowDialog();
                        if (form.p_result == false) 
                        {
                            Log.Instance.LogMsg("Error starting process, aborting update process.", Log.Level.ERROR);
                            MessageBox.Show("Error starting process, aborting update process."); 
                            return; 
                        }
                        Log.Instance.LogMsg("Started process.", Log.Level.INFORMATION);
                        form.ClearFiles();
                    }
                    // The bitstream is replaced without stopping any process, using the same
                    // pattern of upload to a staging name and then copy over the live file.
                    if (web.p_FpgaFilename != null)
                    {
                        Log.Instance.LogMsg("Updating bitstream.", Log.Level.INFORMATION);
                        p_DelegateUpdateStatus("Uploading FPGA bitstream.");
                        form.AddUploadFile(BusinessLogic.p_UpdateFolder + "\\tallalin.bit", "/uboot/tallalin.bit.update");
                        form.ShowDialog();
                        if (form.p_result == false) 
                        { 
                            Log.Instance.LogMsg("Error uploading bitstream, aborting update process.", Log.Level.ERROR);
                            MessageBox.Show("Error uploading bitstream, aborting update process."); 
                            return; 
                        }
                        Log.Instance.LogMsg("Uploaded FPGA bitstream.", Log.Level.INFORMATION);
                        form.ClearFiles();

                        p_DelegateUpdateStatus("Copying bitstream.");
                        form.AddCopyTask("/uboot/tallalin.bit.update", "/uboot/tallalin.bit");
                        form.ShowDialog();
                        if (form.p_result == false) 
                        { 
                            Log.Instance.LogMsg("Error copying bitstream, aborting update process.", Log.Level.ERROR);
                            MessageBox.Show("Error copying bitstream, aborting update process."); 
                            return; 
                        }
                        Log.Instance.LogMsg("Copied bitstream.", Log.Level.INFORMATION);
                        form.ClearFiles();
                    }
                    // The kernel follows the same upload-then-copy pattern. A failure at either
                    // step aborts with nothing restarted.
                    if (web.p_KernelFilename != null)
                    {
                        Log.Instance.LogMsg("Updating kernel.", Log.Level.INFORMATION);
                        p_DelegateUpdateStatus("Uploading kernel.");
                        form.AddUploadFile(BusinessLogic.p_UpdateFolder + "\\uImage", "/uboot/uImage.update");
                        form.ShowDialog();
                        if (form.p_result == false)
                        { 
                            Log.Instance.LogMsg("Error uploading kernel, aborting update process.", Log.Level.ERROR);
                            MessageBox.Show("Error uploading kernel, aborting update process."); 
                            return; 
                        }
                        Log.Instance.LogMsg("Copying kernel.", Log.Level.INFORMATION);
                        form.ClearFiles();

                        p_DelegateUpdateStatus("Copying kernel.");
                        form.AddCopyTask("/uboot/uImage.update", "/uboot/uImage");
                        form.ShowDialog();
                        if (form.p_result == false) 
                        { 
                            Log.Instance.LogMsg("Error copying kernel, aborting update process.", Log.Level.ERROR);
                            MessageBox.Show("Error copying kernel, aborting update process."); 
                            return; 
                        }
                        Log.Instance.LogMsg("Copied kernel.", Log.Level.INFORMATION);
                        form.ClearFiles();
                    }

                    p_DelegateUpdateStatus("Update complete.");
                    Log.Instance.LogMsg("Update complete.", Log.Level.INFORMATION);
                    // A restart is requested only when the kernel or the bitstream changed. A
                    // firmware-only update has already restarted the process above.
                    if (web.p_KernelFilename != null || web.p_FpgaFilename != null) { MessageBox.Show("Update completed, please restart your device."); }
                    else { MessageBox.Show("Update completed."); }
                }
                
                // The server's customer message is shown whenever it is non-empty, whether or not
                // anything was updated.
                if (web.p_customerMsg != null && web.p_customerMsg != String.Empty) { MessageBox.Show(web.p_customerMsg, "Information"); }

                // This point is reached only after a completed update or an "up to date" result.
                // Every early return skips it, so an address is stored only when the flow runs to
                // the end.
                Log.Instance.LogMsg("Update process done, storing custom IP address to XML " + ipAddress, Log.Level.INFORMATION);
                XMLDeviceConnection deviceConnection = new XMLDeviceConnection();
                deviceConnection.StoreGARRALIA270IP(ipAddress);
            }
            catch (Exception ex)
            {
                // Every exception not handled inside the try ends here: the status is set, the
                // error is logged, and the raw exception message is shown to the user.
                p_DelegateUpdateStatus("Error during the update process.");
                Log.Instance.LogMsg("Error during the update process: " + ex.Message, Log.Level.ERROR);
                MessageBox.Show(ex.Message);
            }
        }

        public void ThreadFinished(string msg, int code)
        {
        }

        /// <summary>
        /// Only string messages are logged, at INFORMATION level. A null or non-string argument is
        /// ignored.
        /// </summary>
        public void UpdateStatus(Object msg)
        {
            string msg1 = msg as string;
            if (msg1 != null)
                Log.Instance.LogMsg(msg1, Log.Level.INFORMATION);
        }

        public void UpdateProgressBar(int value)
        {
        }

        public void SetupProgressBar(int min, int max, int value)
        {
        }

        public DelegateSetupProgressBar p_DelegateSetupProgressBar { get { return m_DelegateSetupProgressBar; } set { m_DelegateSetupProgressBar = value; } }
        public DelegateUpdateProgressBar p_DelegateUpdateProgressBar { get { return m_DelegateUpdateProgressBar; } set { m_DelegateUpdateProgressBar = value; } }
        /// <summary>
        /// The click handler calls this delegate directly at each step, so it has to be set before
        /// use.
        /// </summary>
        public DelegateUpdateStatus p_DelegateUpdateStatus { get { return m_DelegateUpdateStatus; } set { m_DelegateUpdateStatus = value; } }
        public DelegateThreadFinished p_DelegateThreadFinished { get { return m_DelegateThreadFinished; } set { m_DelegateThreadFinished = value; } }
    }
}
