/*
 * Hosts the single update dialog that finds, downloads and installs a new setup package.
 * GetInstance hands out one shared form together with a static response, and the instance is
 * cleared when the form closes so the next call builds a fresh one. The Update button uses the
 * supplied response or asks the extranet service for one. It downloads the first listed image
 * through FtpConnection with retries, then starts msiexec on the saved package and exits the
 * application. FtpConnection calls SetupProgressBar and UpdateProgressBar back on the UI thread,
 * and those callbacks fill the size, rate and time labels from m_Start, m_Count and m_Size.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using MelviVik.Business;
using Starksoft.Net.Ftp;
using System.Diagnostics;
using GARRALIA.SharedClasses;
using MelviVik.TALLALIN;
using WebserviceInterface;
using System.Reflection;
using System.Resources;
using SingletonLogger.Logger;
using MelviVik.Base_Classes;
using System.Security.Permissions;

namespace MelviVik.Update
{
    public partial class UpdateForm : Form
    {
        /// <summary>
        /// A new connection replaces this one on each retry, and the closing and Cancel handlers
        /// abort whichever connection is current.
        /// </summary>
        TALLALIN.FtpConnection ftp;
        ExtranetProxyClient m_Extranet;
        /// <summary>
        /// Folder for the downloaded package. It is created on demand before the download starts.
        /// </summary>
        string m_UpdateImageFolder = BusinessLogic.p_UpdateFolder;
        ResourceManager _ResManager = new ResourceManager("UltraWave_Suite.UASUpdate.UpdateStrings", Assembly.GetExecutingAssembly());
        
        string m_UpdateImageFile;
        /// <summary>
        /// Tick count at the start of the current attempt, or -1 before any attempt, which keeps
        /// the rate label empty.
        /// </summary>
        long m_Start;
        /// <summary>
        /// Bytes counted as downloaded. UpdateProgressBar rebuilds this value from the percentage
        /// rather than from real byte counts.
        /// </summary>
        long m_Count;
        long m_Size;
        /// <summary>
        /// Set by the Cancel button so that FormClosing does not ask for confirmation again.
        /// </summary>
        bool m_CancelButtonClicked;
        /// <summary>
        /// Set before a close that the code starts itself, so FormClosing skips the prompt and only
        /// aborts a live connection.
        /// </summary>
        bool m_forceExit;

        /// <summary>
        /// Shared by every caller of GetInstance, and each call replaces it, including with null.
        /// </summary>
        private static UpdateRequestResponse m_updateResponse;
        private static UpdateForm instance;

        #region Constructor
        private UpdateForm()
        {
            InitializeComponent();
            m_CancelButtonClicked = false;
            m_forceExit = false;

            //make the form unresizable
            this.MinimumSize = this.Size;
            this.MaximumSize = this.MinimumSize;
            // The package path is fixed to MelviVikSetup.msi inside the update folder, so each
            // download targets the same file.
            m_UpdateImageFile = Path.Combine(m_UpdateImageFolder, "MelviVikSetup.msi");
            m_Extranet = new ExtranetProxyClient("", "");
        }

        public static UpdateForm GetInstance()
        {
            //the real update response will be retrieved later on...
            return GetInstance(null);
        }

        /// <summary>
        /// Each call stores its response even when a form already exists, so the latest caller's
        /// response is the one the Update button uses. A null response makes the button fetch one
        /// itself.
        /// </summary>
        public static UpdateForm GetInstance(UpdateRequestResponse updateResponse)
        {
			m_updateResponse = updateResponse;
			if (instance == null)
            {
				instance = new UpdateForm();
				instance.FormClosed += new FormClosedEventHandler(remover);
			}
            return instance;
        }

        public static UpdateForm p_Instance
        {
            get { return instance;  }
        }

        /// <summary>
        /// Detaches itself and clears the static reference after the form closes, so that
        /// GetInstance builds a new form next time instead of returning the closed one.
        /// </summary>
        private static void remover(object sender, FormClosedEventArgs e)
        {
            instance.FormClosed -= new FormClosedEventHandler(remover);
            instance = null;
        }
        #endregion

        #region Progressbar Delegates

        /// <summary>
        /// This method will be called from the FtpConnection class to setup 
        /// the main update progress bar properties.
        /// </summary>
        /// <param name="min">Progres bar minumum value</param>
        /// <param name="max">Progress bar maximum value</param>
        /// <param name="value">Current value set to progress bar</param>
        public void SetupProgressBar(int min, int max, int value)
        {

            progressBar.Maximum = max;
            progressBar.Minimum = min;
            // Value is set last, so it is checked against the new range.
            progressBar.Value = value;
        }

        /// <summary>
        /// This method will be called from the FtpConnection class to update the
        /// progress bar properties.
        /// </summary>
        /// <param name="value">Progres bar maximum value</param>
        public void UpdateProgressBar(int value)
        {
            int percent = value;
            progressBar.Value = percent;
            // The size is read from the connection on every call, and the byte count is rebuilt
            // from the percentage: a 2,000,000-byte file at 25 gives m_Count 500,000.
            m_Size = ftp.p_Filesize;
            m_Count = m_Size * value / 100;

            this.Text = percent.ToString() + "% Downloading ";
            lbl_DownloadStatus.Text = "Download Status: Downloaded " + GetFileSize(m_Count) + " out of "
                                        + GetFileSize(m_Size) + " (" + percent.ToString() + "%)";
            lbl_TransferRate.Text = "Transfer Rate: " + getTransferRate();
            lbl_TimeRemaining.Text = "Time Remaining: " + getTimeRemaining();
            lbl_DownloadStatus.Invalidate();
            lbl_TransferRate.Invalidate();
            lbl_TimeRemaining.Invalidate();

        }

        /// <summary>
        /// This method will be called from the FtpConnection class to update the
        /// progress bar properties.
        /// </summary>
        /// <param name="e">Delegate custom object that contain all the progress bar required properties.</param>
        public void UpdateProgressBar_old(DownloadProgressChangedArgs e)
        {
            progressBar.Maximum = Convert.ToInt32(e.TotalBytes);                    
            progressBar.Value = Convert.ToInt32(e.BytesDownloaded);
            m_Count = e.BytesDownloaded;
            m_Size = e.TotalBytes;

            int percent = Convert.ToInt32((Convert.ToInt64(
                                           progressBar.Value * 100)
                                           / e.TotalBytes));
            this.Text = percent.ToString() + "% Downloading ";
            lbl_DownloadStatus.Text = "Download Status: Downloaded " + GetFileSize(e.BytesDownloaded) + " out of "
                                        + GetFileSize(e.TotalBytes) + " (" + percent.ToString() + "%)";
            lbl_TransferRate.Text = "Transfer Rate: " + getTransferRate();
            lbl_TimeRemaining.Text = "Time Remaining: " + getTimeRemaining();
        }
        #endregion

        #region Event handlers & Helpers
        /// <summary>
        /// The flag is set before Close so that FormClosing does not prompt, and the connection is
        /// aborted only if it is still open.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            m_CancelButtonClicked = true;
            if (ftp != null && ftp.p_Connected)
            {
                ftp.Abort();
            }

            this.Close();
        }

        private void btn_Update_Click(object sender, EventArgs e)
        {
            try
            {
                // The button stays disabled while the work runs. It is re-enabled on every path
                // except the install-and-exit one.
                btn_Update.Enabled = false;
                m_Size = 0;
                m_Count = 0;
                // -1 marks that no attempt has started, which keeps the rate label empty until the
                // first download begins.
                m_Start = -1;

                lbl_UpdateStatus.Text = _ResManager.GetString("String5", BLShared.CurrentUICulture); //"Checking for updates...";
                Log.Instance.LogMsg(lbl_UpdateStatus.Text, Log.Level.Information);
                lbl_UpdateStatus.Invalidate();

                //check if an updateResponse has been set by another form.
                if (m_updateResponse == null || m_updateResponse.updateImages.Count == 0)
                {

                    // The service is asked only when no response with images was supplied through
                    // GetInstance or the updateResponse property.
                    m_updateResponse = m_Extranet.CreateSoftwareUpdateRequest(GARRALIA.SharedClasses.Enums.Environment.PRODUCTION);
                    
                }
                // if there is a message
                if (updateResponse.friendlyMessage != null && m_updateResponse.friendlyMessage != string.Empty)
                {
                    MessageBox.Show(m_updateResponse.friendlyMessage,_ResManager.GetString("String18", BLShared.CurrentUICulture)); //Message from Software Update
                }
                //if there are no updates
                if (m_updateResponse.updateImages.Count == 0)
                {
                    lbl_UpdateStatus.Text = _ResManager.GetString("String6", BLShared.CurrentUICulture);  //"No updates available.";
                    MessageBox.Show(_ResManager.GetString("String7", BLShared.CurrentUICulture));//"No updates available at this time");
                }
                else
                {
                    // The loop runs from 0 to maximumTries inclusive, so 3 gives a first attempt
                    // plus three retries, four in all.
                    int maximumTries = 3;
                    //Create the folder to save the update
                    if (!Directory.Exists(m_UpdateImageFolder))
                    {
                        Directory.CreateDirectory(m_UpdateImageFolder);
                    }

                    //First erase the file if it exist
                    if (File.Exists(m_UpdateImageFile))
                    {
                        // Removing an old package first means the later File.Exists check can only
                        // find a file written by this run.
                        File.Delete(m_UpdateImageFile);
                    }

                    lbl_UpdateStatus.Text = _ResManager.GetString("String8", BLShared.CurrentUICulture);  //"Looking for the software at server...";
                    lbl_UpdateStatus.Invalidate();

                    // Only the first listed image is downloaded.
                    UpdateImage updateImage = m_updateResponse.updateImages[0];
                    
                    if (updateImage.fileName != null)
                    {
                        //Delegate this functionality to FtpConnection class                    
                        ftp = new TALLALIN.FtpConnection(new TALLALIN.DelegateUpdateProgressBar(this.UpdateProgressBar),
                                              new TALLALIN.DelegateSetupProgressBar(this.SetupProgressBar));
                        ftp.SetupFTPParameters(updateImage.ftpHost, updateImage.ftpUserName, updateImage.ftpPassword);
                        // retry download a set number of times
                        for (int i = 0; i <= maximumTries; i++)
                        {
                            Log.Instance.LogMsg("Downloading setup.", Log.Level.Information);
                            if (i == 0)
                            {
                                lbl_UpdateStatus.Text = _ResManager.GetString("String9", BLShared.CurrentUICulture);  //"Downloading setup...";
                            }
                            else
                            {
                                lbl_UpdateStatus.Text = String.Format(_ResManager.GetString("String10", BLShared.CurrentUICulture), updateImage.fileName, i);// "Re-Downloading setup...Attempt #" + i.ToString();
                                ftp = new TALLALIN.FtpConnection(new TALLALIN.DelegateUpdateProgressBar(this.UpdateProgressBar),
                                      new TALLALIN.DelegateSetupProgressBar(this.SetupProgressBar));	// make a new connection, some firewalls / network / proxy servers seem to kill the transfer if a user "resumes"
                                ftp.SetupFTPParameters(updateImage.ftpHost, updateImage.ftpUserName, updateImage.ftpPassword);

                            }
                            lbl_UpdateStatus.Invalidate();
                            // Reset on each attempt, so rate and time remaining describe only the
                            // current attempt.
                            m_Start = DateTime.Now.Ticks;
                            // An exception thrown here leaves the loop for the outer catch without
                            // further tries. Only an attempt that ends without an exception but
                            // short of the full size is repeated.
                            ftp.DownloadFile(updateImage.filePath, m_UpdateImageFile, updateImage.fileName);
                            if (ftp.p_Success)
                            {
                                Log.Instance.LogMsg(String.Format("file {0} path {1} downloaded.",updateImage.fileName,updateImage.filePath), Log.Level.Information);
                                break;   // the download succeded
                            }							
                            // After Cancel or a confirmed close the abort flag is set, so the user
                            // gets a message and no retry follows.
                            if (ftp.p_Abort)
                            {
                                MessageBox.Show(_ResManager.GetString("String20", BLShared.CurrentUICulture), _ResManager.GetString("String9", BLShared.CurrentUICulture), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                btn_Update.Enabled = true;
                                return;
                            }								
                            if (i == maximumTries)
                            {
                                MessageBox.Show(_ResManager.GetString("String11", BLShared.CurrentUICulture));// "Error while downloading!"
                                btn_Update.Enabled = true;
                                return;
                            }
                        }

                        //Update the update status msg
                        lbl_UpdateStatus.Text = _ResManager.GetString("String12", BLShared.CurrentUICulture);//"Download MelviVik Setup complete!";
                        lbl_UpdateStatus.Invalidate();
                        Log.Instance.LogMsg("Download complete.", Log.Level.Information);

                        MessageBox.Show(_ResManager.GetString("String13", BLShared.CurrentUICulture));//"Download Complete, install on exit of the application.");                    
                    }

                    // When fileName is null the download is skipped. Because any old package was
                    // deleted above, this check then falls through to the missing-file message.
                    if (File.Exists(m_UpdateImageFile))
                    {
                        Process oProcess = new Process();
                        oProcess.StartInfo.FileName = "msiexec.exe";
                        // The path is quoted so that a folder containing spaces reaches msiexec as
                        // one argument, and /i asks msiexec to install the package.
                        oProcess.StartInfo.Arguments = "/i \"" + m_UpdateImageFile + "\"";

						oProcess.Start();
                        //Kill the process so that the MSI can update the files...
                        if (Application.MessageLoop)
                        {
							// Closes all application forms
                            m_forceExit = true;
							// m_forceExit is set before Application.Exit, so FormClosing on this
							// form closes without the confirmation prompt.
							Application.Exit();
							Application.DoEvents();
                        }
                        else
                        {
                            m_forceExit = true;
							// Console application
							SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
							// The demand throws if unmanaged code permission is not granted, and
							// the outer catch then reports that exception.
							sp.Demand();
							Environment.Exit(1);
						}
						return;

                    }
                    else
                    {
                        MessageBox.Show(_ResManager.GetString("String15", BLShared.CurrentUICulture)); //setup.exe doesn't exist!");
                    }
                }
                btn_Update.Enabled = true;
				// Closing here also counts as a forced exit, so no cancel prompt appears.
				m_forceExit = true;
				Close();            
            }
            catch(Exception ex)
            {
                lbl_UpdateStatus.Text = _ResManager.GetString("String19", BLShared.CurrentUICulture); //"Error during the update process!";
                Log.Instance.LogMsg("Error during the update process: " + ex.Message, Log.Level.Error);

                // Errors from the service, the file operations and FtpConnection all end here. The
                // exception text is shown under a resource caption whose two-character backslash-n
                // sequences are turned into real line breaks.
                string caption = _ResManager.GetString("z_msgInternetProblem", BLShared.CurrentUICulture).Replace("\\n", "\n"); //Use Internet problems...
                MessageBox.Show(ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                btn_Update.Enabled = true;
            }
        }

        /// <summary>
        /// Picks the largest unit the count reaches: 1,536 gives 1.5 KB and 5,242,880 gives 5.00
        /// MB. Zero or negative counts give 0 Bytes.
        /// </summary>
        private string GetFileSize(double byteCount)
        {
            string size = "0 Bytes";
            if (byteCount >= 1073741824.0)
                size = String.Format("{0:##.##}", byteCount / 1073741824.0) + " GB";
            else if (byteCount >= 1048576.0)
                size = String.Format("{0:#0.00}", byteCount / 1048576.0) + " MB";
            else if (byteCount >= 1024.0)
                size = String.Format("{0:##.##}", byteCount / 1024.0) + " KB";
            else if (byteCount > 0 && byteCount < 1024.0)
                size = byteCount.ToString() + " Bytes";
            return size;
        }

        private string getTransferRate()
        {
            if (m_Start < 0)
                return "";
            long rate = 0;
            // Rate is m_Count times ticks per second divided by elapsed ticks. For example,
            // 2,097,152 bytes after 20,000,000 ticks (2 s) gives 1,048,576, which is not above the
            // MB threshold and shows as 1024.0 KBps.
            long delta = DateTime.Now.Ticks - m_Start;
            
            if (delta > 0)
                //Ticks are 100 nanoseconds, so the Ticks Per Second is 10000000.0
                rate = (m_Count * TimeSpan.TicksPerSecond) / (delta);
            if (rate > 0)
            {
                if (rate > 1048576)
                {
                    return (rate / 1048576.0).ToString("0.0") + " MBps";
                }
                else if (rate > 1000)
                {
                    // Rates from 1,001 up to 1,048,576 are shown in KB, so 1,010 Bps reads as 1.0
                    // KBps.
                    return (rate / 1024.0).ToString("0.0") + " KBps";
                }
                else
                {
                    return Convert.ToString(rate) + " Bps";
                }
            }
            return "";
        }

        private string getTimeRemaining()
        {


            // Nothing is shown until the size is known, time has passed and the rate is at least 1
            // byte per second.
            if (m_Size < 1)
                return "";

            long delta = DateTime.Now.Ticks - m_Start;

            if (delta < 1)
                return "";

            long rate = (m_Count * TimeSpan.TicksPerSecond) / (delta);

            if (rate < 1)
                return "";

            // Seconds left are the remaining bytes divided by the rate. For example, a
            // 10,485,760-byte file with 5,242,880 done at 1,048,576 Bps gives 5 Seconds. Above
            // 3,600 the value switches to hours and above 60 to minutes, rounded by the 0 format.
            long remaining = (m_Size - m_Count) / rate;

            // Clamped because the rebuilt count can pass the size when the percentage runs ahead.
            if (remaining < 0)
                remaining = 0;

            if (remaining > 3600)
            {
                return ((remaining) / 3600.0).ToString("0") + " Hours";
            }
            else if (remaining > 60)
            {
                return (remaining / 60.0).ToString("0") + " Minutes";
            }

            return remaining.ToString("0") + " Seconds";
        }
        #endregion

        /// <summary>
        /// A close started by the user asks for confirmation: Yes aborts a connected download and
        /// lets the form close, while No cancels the close. Closes started by Cancel or by the code
        /// skip the prompt, and a forced close still aborts a live connection.
        /// </summary>
        private void UpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_CancelButtonClicked && !m_forceExit)
            {
                string message = _ResManager.GetString("z_msgCancelUpdateDL", BLShared.CurrentUICulture).Replace("\\n", "\n");  //Are you sure you'd like to cancel the update download?\n\nYour firmware will remain unchanged.";
                string caption = _ResManager.GetString("z_capCancelUpdateDL", BLShared.CurrentUICulture).Replace("\\n", "\n");  //Firmware Update: Cancel download?"
                if (MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    if (ftp != null && ftp.p_Connected)
                    {
                        ftp.Abort();
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
            //kill the ftp connection if the AMS is quitting before finishing...
            else if (m_forceExit == true && ftp != null && ftp.p_Connected)
            {
                ftp.Abort();
            }
        }

        /// <summary>
        /// Lets another form set the shared response directly. The field is static, so the value
        /// persists after a closed form is replaced by a new instance.
        /// </summary>
        public UpdateRequestResponse updateResponse
        {
            get { return m_updateResponse; }
            set { m_updateResponse = value;  }
        }
    }
}
